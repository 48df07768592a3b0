/*
 * Turns a monster's ten damage multipliers into at most three groups of icons (weak, resists,
 * immune), measures them, wraps them into rows and draws them. Groups builds the groups in a fixed
 * order and gets each icon from DamageIcon, which remembers its result per damage type. Width and
 * Rows measure a group as its label plus its icons, and Draw lays them out left to right from a
 * start point. Names, Shorts, Sources, Cached and Looked are all indexed by the damage-type order
 * of the keys array in Groups, so they must stay aligned with it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Hugin
{
    // A monster's damage multipliers rendered as coloured icon groups, the way an item tooltip
    // lays its damage out.
    internal static class Weakness
    {
        /// <summary>
        /// Size is also the label's height in Draw, which centres the label against whatever icon
        /// size is passed in.
        /// </summary>
        internal const float Size = 20f;
        internal const float PanelSize = 16f;
        private const float Gap = 2f;

        private static readonly string[] Names =
        {
            "blunt", "slash", "pierce", "fire", "frost",
            "lightning", "poison", "spirit", "chop", "pickaxe"
        };

        /// <summary>
        /// A single shared empty list is returned when nothing shows, so callers must not add to
        /// what Groups returns.
        /// </summary>
        private static readonly List<Group> None = new List<Group>();

        // Resolved on first use and remembered.
        private static readonly Sprite[] Cached = new Sprite[10];
        /// <summary>
        /// Looked is set only once ObjectDB exists, so a call made before the database loads tries
        /// again later. A type whose sources all fail stays Looked with a null entry in Cached, and
        /// is never searched again.
        /// </summary>
        private static readonly bool[] Looked = new bool[10];

        // Two letters for when the icon cannot be found.
        private static readonly string[] Shorts =
        {
            "Bl", "Sl", "Pi", "Fi", "Fr", "Li", "Po", "Sp", "Ch", "Mi"
        };

        // Where each damage type's icon lives, tried in order for each one.
        private static readonly string[][] Sources =
        {
            new[] { "item:Club", "item:MaceBronze" }, // Blunt
            new[] { "item:SwordBronze", "item:KnifeFlint" }, // Slash
            new[] { "item:SpearFlint", "item:ArrowFlint" }, // Pierce
            new[] { "se:Burning", "item:ArrowFire" }, // Fire
            new[] { "se:Frost", "item:ArrowFrost", "item:FreezeGland" }, // Frost
            new[] { "se:Lightning", "item:Thunderstone" }, // Lightning
            new[] { "se:Poison", "item:ArrowPoison", "item:Ooze" }, // Poison
            new[] { "se:Spirit", "item:ArrowSilver", "item:Silver" }, // Spirit
            new[] { "item:AxeStone", "item:AxeFlint", "item:AxeBronze" }, // Chop
            new[] { "item:PickaxeAntler", "item:PickaxeBronze" }  // Pickaxe
        };

        internal class Icon
        {
            internal Sprite Sprite;
            internal string Short;
            internal string Name; // damage type, for a tooltip

            // "very" or "slightly" for weak and resistant, null for the plain grade and for immune.
            internal string Amount;
        }

        internal class Group
        {
            internal string Label; // "Weak", "Resists", "Immune"
            internal string Text;  // the same word in full, for the tooltip

            internal readonly List<Icon> Icons = new List<Icon>();
        }

        internal static List<Group> Groups(HitData.DamageModifiers m)
        {
            var weak = new Group { Label = "<color=#9be07a>Weak</color>", Text = "<color=#9be07a>Weak to</color>" };
            var resists = new Group { Label = "<color=#f0b04a>Resists</color>", Text = "<color=#f0b04a>Resists</color>" };
            var immune = new Group { Label = "<color=#ff6f55>Immune</color>", Text = "<color=#ff6f55>Immune to</color>" };

            var keys = new[] { m.m_blunt, m.m_slash, m.m_pierce, m.m_fire, m.m_frost,
                               m.m_lightning, m.m_poison, m.m_spirit, m.m_chop, m.m_pickaxe };

            // Normal, and any value not listed below, matches no case, so that damage type gets no
            // icon at all.
            for (var type = 0; type < keys.Length; type++)
            {
                Group g = null;
                string amount = null;

                switch (keys[type])
                {
                    case HitData.DamageModifier.VeryWeak: g = weak; amount = "very"; break;
                    case HitData.DamageModifier.Weak: g = weak; break;
                    case HitData.DamageModifier.SlightlyWeak: g = weak; amount = "slightly"; break;
                    case HitData.DamageModifier.VeryResistant: g = resists; amount = "very"; break;
                    case HitData.DamageModifier.Resistant: g = resists; break;
                    case HitData.DamageModifier.SlightlyResistant: g = resists; amount = "slightly"; break;
                    case HitData.DamageModifier.Immune:
                    // Ignore is shown the same as Immune.
                    case HitData.DamageModifier.Ignore: g = immune; break;
                }

                if (g != null)
                    g.Icons.Add(new Icon { Sprite = DamageIcon(type), Short = Shorts[type], Name = Names[type], Amount = amount });
            }

            List<Group> groups = null;

            // Weak, then Resists, then Immune, with empty groups dropped. For example, blunt
            // VeryWeak and fire Immune give two groups: Weak holding blunt with "very", then
            // Immune holding fire.
            foreach (var g in new[] { weak, resists, immune })
            {
                if (g.Icons.Count == 0) continue;
                if (groups == null) groups = new List<Group>();
                groups.Add(g);
            }

            return groups ?? None;
        }

        private static float Width(Group g, float size)
        {
            // Label, a 4-unit gap, then each icon and its Gap, less the trailing Gap. A 40-wide
            // label with two 20-unit icons gives 40 + 4 + 2 * 22 - 2 = 86.
            return Ui.LineWidth(g.Label, Ui.Small) + 4f + g.Icons.Count * (size + Gap) - Gap;
        }

        internal static float Width(List<Group> groups, float size)
        {
            if (groups.Count == 0) return 0f;

            // GroupGap goes only between groups, so three groups of 86 give 2 * 10 + 258 = 278.
            var w = (groups.Count - 1) * GroupGap;
            foreach (var g in groups) w += Width(g, size);
            return w;
        }

        // One row per line of icons, in order. A group that does not fit beside the others takes
        // a row of its own rather than being shrunk.
        internal static List<List<Group>> Rows(List<Group> groups, float size, float maxW)
        {
            var rows = new List<List<Group>>();
            List<Group> row = null;
            var width = 0f;

            foreach (var g in groups)
            {
                var w = Width(g, size);

                // The first group always opens a row, even if it is wider than maxW. With maxW
                // 150, groups of 86 and 60 need 86 + 10 + 60 = 156, so the second group starts a
                // new row.
                if (row == null || width + GroupGap + w > maxW)
                {
                    row = new List<Group>();
                    rows.Add(row);
                    width = w;
                }
                else width += GroupGap + w;

                row.Add(g);
            }

            return rows;
        }

        private const float GroupGap = 10f;

        internal static void Draw(List<Group> groups, float x, float y, float size)
        {
            foreach (var g in groups)
            {
                var lw = Ui.LineWidth(g.Label, Ui.Small);
                // Shifts the label by half the difference between the icon size and Size, so a
                // 16-unit icon moves it up by 2.
                Ui.Label(new Rect(x, y + (size - Size) * 0.5f, lw + 4f, Size), g.Label, Ui.Small);
                x += lw + 4f;

                foreach (var i in g.Icons)
                {
                    Ui.Slot(new Rect(x, y, size, size));

                    if (i.Sprite != null)
                        Ui.Icon(new Rect(x + 2f, y + 2f, size - 4f, size - 4f), i.Sprite);
                    else
                        Ui.Label(new Rect(x, y, size, size), i.Short, Ui.SmallCenter);

                    x += size + Gap;
                }

                x += 8f;
            }
        }

        private static Sprite DamageIcon(int type)
        {
            if (Looked[type]) return Cached[type];

            var db = ObjectDB.instance;
            if (db == null) return null;

            Looked[type] = true;

            foreach (var entry in Sources[type])
            {
                // The text before the colon picks the kind of source, and the text after it is the
                // name looked up.
                var name = entry.Substring(entry.IndexOf(':') + 1);

                // "se:" entries read a status effect's icon by the name's stable hash; all others
                // read an item prefab's icon. The first source that yields a sprite is cached and
                // used.
                var sprite = entry.StartsWith("se:")
                    ? db.GetStatusEffect(name.GetStableHashCode())?.m_icon
                    : db.GetItemPrefab(name)?.GetComponent<ItemDrop>()?.m_itemData.GetIcon();

                if (sprite != null)
                    return Cached[type] = sprite;
            }

            return null;
        }
    }
}
