/*
 * Looks at creatures, a player and an item on the ground, and checks the panel's lines: name,
 * level stars, health, weaknesses, temper, taming, breeding and drops, plus the longer lines shown
 * while the more key is held. Each case is set up through component fields and through values
 * written to the thing's network data. Some cases end by turning a section setting off and
 * checking that its lines are gone.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Hugin.Tests
{
    public class CreatureTests : HostTest
    {
        [Fact]
        public void CreaturePanel_ShowsNameStarsHealthWeaknessesTamingAlertAndDrops()
        {
            Game("Greyling");
            Localization.instance.AddWord("enemy_greyling", "Greyling");
            var trophy = Host.Item("TrophyGreyling", "$item_trophy_greyling", ItemDrop.ItemData.ItemType.Trophie);
            var go = Thing("Greyling", typeof(Character), typeof(BaseAI), typeof(Tameable), typeof(CharacterDrop));
            var c = go.GetComponent<Character>();
            c.m_name = "$enemy_greyling";
            c.m_health = 20f;
            c.m_damageModifiers.m_fire = HitData.DamageModifier.VeryWeak;
            c.m_damageModifiers.m_frost = HitData.DamageModifier.Immune;
            // The network data overrides the component: health 9.5 is expected as 10 against the
            // component's 20, and level 2 as one star.
            Set(go, (ZDOVars.s_health, 9.5f), (ZDOVars.s_level, 2), (ZDOVars.s_tameness, 40), (ZDOVars.s_hungry, true), (ZDOVars.s_alert, true));
            // The first of the game's items (Wood) and the trophy become the two drops.
            go.GetComponent<CharacterDrop>().m_drops.AddRange(new[] { Host.Items.m_items[0], trophy }.Select(p => new CharacterDrop.Drop { m_prefab = p }));

            var text = Look(go);
            // The short form gives each modifier with a two-letter damage name. The long form
            // under the more key spells the damage out and adds "very" for VeryWeak.
            Assert.Contains("<b>Greyling <color=#e8c77e>*</color></b>\n10 / 20\n<color=#9be07a>Weak</color>\nFi\n<color=#ff6f55>Immune</color>\nFr", text);
            Assert.Contains("Taming: 40%, hungry\n<color=#f0b04a>Alerted</color>", text);
            // Hostile is left to the longer panel only.
            Assert.DoesNotContain("Hostile", text);

            var more = Look(go, more: true);
            Assert.Contains("<color=#9be07a>Weak to</color> fire (very)\n<color=#ff6f55>Immune to</color> frost\n<color=#ff6f55>Hostile</color>", more);
            // The trophy is the panel's icon, and drawn again among the drops.
            var trophyIcon = trophy.GetComponent<ItemDrop>().m_itemData.GetIcon().texture;
            Assert.Equal(2, GUI.Drawn.Count(d => d.texture == trophyIcon));
        }

        [Fact]
        public void TemperTameAndBreedingLines_AndTheCreaturesSectionDropsThem()
        {
            Game();
            var types = new[] { typeof(Character), typeof(BaseAI), typeof(Tameable), typeof(Procreation) };
            // Say spawns a fresh Boar with one setup and returns the panel text, so each assertion
            // sees that one change alone.
            string Say(Action<GameObject> setup) => Case("Boar", types, setup);

            Assert.Contains("Runs away", Case("Deer", new[] { typeof(Character), typeof(AnimalAI) }, _ => { }));
            Assert.Contains("<color=#9be07a>Friendly</color>", Say(g => g.GetComponent<Character>().m_faction = Character.Faction.Players));
            Assert.Contains("Neutral until provoked", Say(g => g.GetComponent<BaseAI>().m_aggravatable = true));
            Assert.Contains("Attacks if attacked", Say(g => g.GetComponent<BaseAI>().m_passiveAggresive = true));
            ZoneSystem.instance.m_globalKeys.Add(GlobalKeys.PassiveMobs);
            Assert.Contains("Passive (world setting)", Say(_ => { }));
            // The world key is cleared again so the later Boars are not read as passive.
            ZoneSystem.instance.m_globalKeys.Clear();
            Assert.Contains("Can be tamed", Say(_ => { }));
            // Turned off before the boss case, which then expects a Boss line inside the panel
            // itself.
            Plugin.BossBar.Value = false;
            Assert.Contains("<color=#ff6f55>Boss</color>", Say(g => g.GetComponent<Character>().m_boss = true));

            var tame = Say(g =>
            {
                g.GetComponent<Character>().m_name = "Boar";
                // The pregnancy start is written in ticks 20 game seconds before the stub clock's
                // time, which the panel is expected to turn into "due in 40 s".
                Set(g, (ZDOVars.s_tamed, true), (ZDOVars.s_tamedName, "Snout"), (ZDOVars.s_haveSaddle, true),
                    (ZDOVars.s_readyForProcreation, true), (ZDOVars.s_pregnant, ZNet.instance.GetTime().AddSeconds(-20).Ticks));
            });
            Assert.Contains("<b>Snout <color=#b9ad98>(Boar)</color></b>", tame);
            Assert.Contains("<color=#9be07a>Tamed</color>, fed\nSaddled\nExpecting, due in 40 s", tame);
            // While expecting, no readiness line is shown even with the ready flag set; the next
            // case, tamed and ready without a pregnancy, shows it.
            Assert.DoesNotContain("Ready to breed", tame);
            Assert.Contains("Ready to breed", Say(g => Set(g, (ZDOVars.s_tamed, true), (ZDOVars.s_readyForProcreation, true))));

            // Turning the creatures section off drops the taming line from an otherwise untouched
            // Boar.
            Plugin.ShowCreatures.Value = false;
            Assert.DoesNotContain("Can be tamed", Say(_ => { }));
        }

        [Fact]
        public void PlayerPanel_ShowsOnlyNameAndHealth()
        {
            Game();
            // The player gets a Tameable and a fire weakness too, yet only the name and health
            // lines may appear.
            var other = Thing("Player", typeof(Player), typeof(Tameable));
            other.GetComponent<Player>().m_name = "Bjorn";
            other.GetComponent<Player>().m_damageModifiers.m_fire = HitData.DamageModifier.Weak;
            Look(other);
            Assert.Equal(new[] { "<b>Bjorn</b>", "10 / 10" }, Host.Texts());
        }

        [Fact]
        public void ItemOnTheGround_ShowsNameStackQualityPortalAndUnderTheMoreKeyWeightValueStack()
        {
            Game();
            var go = Thing("Wood", typeof(ItemDrop));
            var data = go.GetComponent<ItemDrop>().m_itemData;
            // Takes the Wood item's shared data, so the name token and icon come from the game's
            // Wood.
            data.m_shared = Host.Items.m_items[0].GetComponent<ItemDrop>().m_itemData.m_shared;
            data.m_stack = 3;
            data.m_quality = 2;
            data.m_shared.m_maxQuality = 3;
            data.m_shared.m_teleportable = false;
            data.m_shared.m_weight = 1.5f;
            data.m_shared.m_value = 10;
            data.m_shared.m_maxStackSize = 20;

            var text = Look(go);
            Assert.Contains("<b>Wood x3</b>\nQuality 2\n<color=#ff6f55>Can't go through portals</color>", text);
            Assert.Contains(GUI.Drawn, d => d.texture == data.GetIcon().texture);
            // Weight and value scale with the stack: 3 × 1.5 = 4.5 and 3 × 10 = 30 coins.
            Assert.Contains("Weight 4.5 (1.5 each)\nSells for 30 coins\nStacks to 20", Look(go, more: true));
        }
    }
}
