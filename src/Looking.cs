/*
 * Picks the object the local player is aiming at and builds an Info record describing it for a
 * panel. Find takes the nearest ray hit that isn't part of the player and maps it to its networked
 * object, terrain heightmap or hoverable, then drops it if it is beyond the reach for its kind,
 * though the player's own hover object overrides it. Describe branches on components: terrain gets
 * a biome line, characters get health and status lines, dropped items get title and quality, and
 * everything else goes through DescribeParts for bars and lines. Game internals are reached
 * through reflection delegates built once at type load. Drop-derived icons are cached per prefab
 * name in a static dictionary that is never cleared.
 */
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace Hugin
{
    /// <summary>
    /// Turns whatever is under the cursor into something worth putting on a panel.
    /// </summary>
    internal static class Looking
    {
        /// <summary>
        /// The player's own hover target wins. Otherwise it's the nearest thing the view ray
        /// crosses, as long as it's within the reach for its kind.
        /// </summary>
        internal static GameObject Find(out Vector3 point)
        {
            // point stays at zero when nothing is hit; Describe passes it to the biome lookup for
            // terrain.
            point = Vector3.zero;
            var player = Player.m_localPlayer;
            var eye = GameCamera.instance != null ? GameCamera.instance.transform : null;
            if (player == null || eye == null) return null;

            GameObject hit = null;
            float hitDist = float.MaxValue;
            // The ray runs to the larger reach plus 8 units, and the per-kind cap is applied to
            // the winning hit afterwards. For example, with reaches of 20 and 10 the ray is 28
            // long, and a rock hit 15 units from the player is then discarded.
            var reach = Mathf.Max(Plugin.CreatureRange.Value, Plugin.ObjectRange.Value);
            // All hits, keeping the nearest that isn't part of the player.
            var ray = new Ray(eye.position, eye.forward);
            // ~0 tests every layer, and trigger colliders are ignored.
            foreach (var rh in Physics.RaycastAll(ray, reach + 8f, ~0, QueryTriggerInteraction.Ignore))
            {
                // RaycastAll returns hits unsorted, so hitDist keeps the nearest one. hitDist and
                // point advance even when a hit resolves to no object, so that hit hides anything
                // farther behind it.
                if (rh.distance >= hitDist || rh.collider.transform.IsChildOf(player.transform)) continue;
                hitDist = rh.distance;
                point = rh.point;

                var view = rh.collider.GetComponentInParent<ZNetView>();
                // A location's or dungeon's root stands for the whole site, not the thing hit.
                if (view != null && IsStructure(view.gameObject)) view = null;
                // Terrain is only looked up when the hit has no usable networked object.
                var heightmap = view == null ? rh.collider.GetComponentInParent<Heightmap>() : null;
                hit = view != null ? view.gameObject
                    : heightmap != null ? heightmap.gameObject
                    : rh.collider.GetComponentInParent<Hoverable>() is Component h ? h.gameObject
                    : null;
            }

            if (hit != null)
            {
                // Creatures and everything else each have their own reach.
                var cap = hit.GetComponent<Character>() != null ? Plugin.CreatureRange.Value : Plugin.ObjectRange.Value;
                // The reach is measured from the player's position to the hit point, not from the
                // camera.
                if (Vector3.Distance(player.transform.position, point) > cap) hit = null;
            }

            // The hover object is checked last and replaces the raycast result whenever there is
            // one. It isn't held to the range caps.
            var near = player.GetHoverObject();
            if (near != null)
            {
                var view = near.GetComponentInParent<ZNetView>();
                // The networked object is what gets described, unless it's a whole site.
                if (view != null && IsStructure(view.gameObject)) view = null;
                // With no networked object, or one that is a site root, the hovered object itself
                // is described.
                return view != null ? view.gameObject : near;
            }
            return hit;
        }

        /// <summary>
        /// Roots of locations and dungeons, which stand for a whole site rather than the piece
        /// under the cursor.
        /// </summary>
        private static bool IsStructure(GameObject go)
        {
            // Only the object itself is checked, not its parents or children.
            return go.GetComponent<LocationProxy>() != null || go.GetComponent<Location>() != null
                || go.GetComponent<DungeonGenerator>() != null;
        }

        internal static Info Describe(GameObject go, Vector3 point)
        {
            if (go == null) return null;
            // A ragdoll is what's left of a dying creature - nothing readable on it, so no panel.
            if (go.GetComponent<Ragdoll>() != null) return null;

            // Prefab and Id are set before any branch, so every returned Info carries them.
            var info = new Info { Prefab = PrefabName(go), Id = go.GetInstanceID() };

            if (go.GetComponent<Heightmap>() != null)
            {
                // The ground only gets a panel when asked for.
                if (!Plugin.ShowTerrain.Value) return null;
                info.Title = "Ground";
                // The key is built from the lowercased enum name, so BlackForest becomes
                // "$biome_blackforest". An empty result, or one starting with "$" or "[", falls
                // back to Pretty, which gives "Black forest".
                var biome = Heightmap.FindBiome(point);
                var name = L("$biome_" + biome.ToString().ToLowerInvariant());
                info.Lines.Add(string.IsNullOrEmpty(name) || name.StartsWith("$") || name.StartsWith("[")
                    ? Pretty(biome.ToString()) : name);
                return info;
            }

            // Character takes precedence over ItemDrop, and ItemDrop over the general branch.
            var character = go.GetComponent<Character>();
            var drop = go.GetComponent<ItemDrop>();
            var piece = go.GetComponent<Piece>();

            // Bosses already get a bar at the top of the screen.
            if (character != null && character.IsBoss() && Plugin.BossBar.Value) return null;

            if (character != null) DescribeCharacter(character, info);
            else if (drop != null) DescribeItem(drop, info);
            else
            {
                info.Title = HoverName(go, piece);
                if (piece != null) info.Icon = piece.m_icon;
                DescribeParts(go, info);
            }

            // An untitled object gets its prettified prefab name, so "stone_pile" becomes "Stone
            // pile".
            if (string.IsNullOrEmpty(info.Title)) info.Title = Pretty(info.Prefab);
            // This fallback runs for every branch that set no icon, including characters.
            if (info.Icon == null) info.Icon = DropIcon(go, info.Prefab);

            // Dropped items and players have no drops worth listing.
            if (drop == null && !(character is Player) && Plugin.ShowDrops.Value) Extended.Drops(go, info);
            // The source is looked up last, from the prefab name and the object itself.
            info.Source = ModSource.Of(info.Prefab, go);
            return info;
        }

        private static void DescribeCharacter(Character c, Info info)
        {
            var player = c as Player;
            // Players show their own name; everything else has its m_name localized.
            info.Title = player != null ? player.GetPlayerName() : L(c.m_name);

            // Level 1 has no stars.
            var stars = c.GetLevel() - 1;
            // A level 3 creature gets two gold stars.
            if (stars > 0) info.Title += " <color=#e8c77e>" + new string('*', stars) + "</color>";

            info.Bar = c.GetHealthPercentage();
            info.BarColor = HealthColor;
            // The values are rounded up, so a creature left with 0.4 health reads 1 rather than 0.
            info.BarText = Mathf.CeilToInt(c.GetHealth()) + " / " + Mathf.CeilToInt(c.GetMaxHealth());

            // Players get no more than their health.
            if (player != null) return;

            // Only non-players reach this point.
            if (c.IsBoss()) info.Lines.Add("<color=#ff6f55>Boss</color>");

            if (Plugin.ShowWeaknesses.Value)
            {
                // The modifier groups are kept on the Info and also passed on with it to
                // Extended.Resistances.
                info.Weaknesses = Weakness.Groups(c.m_damageModifiers);
                Extended.Resistances(info.Weaknesses, info);
            }

            // This setting gates taming, alert and creature detail lines, but not the health bar
            // or resistances above it.
            if (!Plugin.ShowCreatures.Value) return;

            var tameable = c.GetComponent<Tameable>();
            if (c.IsTamed())
            {
                var s = "<color=#9be07a>Tamed</color>";
                if (tameable != null) s += tameable.IsHungry() ? ", hungry" : ", fed";
                info.Lines.Add(s);
            }
            else if (tameable != null && Tameness != null)
            {
                // Zero progress reads "Can be tamed"; anything above shows the percentage and
                // feeding state.
                var pct = Tameness(tameable);
                info.Lines.Add(pct > 0 ? "Taming: " + pct + "%" + (tameable.IsHungry() ? ", hungry" : ", fed")
                    : "Can be tamed");
            }

            var ai = c.GetBaseAI();
            // Tamed creatures never show as alerted.
            if (ai != null && !c.IsTamed() && ai.IsAlerted())
                info.Lines.Add("<color=#f0b04a>Alerted</color>");

            Details.Creature(c, info);
        }

        private static void DescribeItem(ItemDrop drop, Info info)
        {
            var data = drop.m_itemData;
            // The stack suffix only appears above one, so a stack of 5 reads "… x5".
            info.Title = L(data.m_shared.m_name) + (data.m_stack > 1 ? " x" + data.m_stack : "");
            info.Icon = data.GetIcon();
            // The quality line only shows for items whose max quality is above one.
            if (data.m_shared.m_maxQuality > 1) info.Lines.Add("Quality " + data.m_quality);

            if (Plugin.ShowItems.Value) Extended.Item(data, info);
        }

        /// <summary>
        /// Everything in the world that isn't a creature or a dropped item: building pieces,
        /// plants, pickables, fires, containers, stations, trees and rocks.
        /// </summary>
        private static void DescribeParts(GameObject go, Info info)
        {
            var view = go.GetComponent<ZNetView>();
            // The ZDO is only read from a valid view. Without it there is no fuel bar, no regrow
            // countdown and no health fallback.
            var data = view != null && view.IsValid() ? view.GetZDO() : null;

            var wear = go.GetComponent<WearNTear>();
            if (wear != null)
            {
                // The colour blends from red at 0% toward green at 100%, and the text rounds, so
                // 0.456 reads "46%".
                var p = wear.GetHealthPercentage();
                info.Bar = p;
                info.BarColor = Color.Lerp(HealthColor, GrowColor, p);
                info.BarText = (p * 100f).ToString("0") + "%";
            }

            var showPlant = Plugin.ShowPlants.Value;
            var showProduction = Plugin.ShowProduction.Value;
            var showBase = Plugin.ShowBase.Value;

            var plant = go.GetComponent<Plant>();
            // Later sections overwrite the bar, so a plant's growth replaces wear and a fire's
            // fuel replaces both. The plant delegates are checked because reflection may not have
            // found them.
            if (showPlant && plant != null && SincePlanted != null && GrowTime != null)
            {
                var total = GrowTime(plant);
                var elapsed = SincePlanted(plant);
                // A zero grow time avoids division and reads 0%. With 1800 elapsed of 3600 the bar
                // is 50%, and the countdown is given 3600 - 1800 = 1800.
                var grown = total > 0f ? Mathf.Clamp01((float)(elapsed / total)) : 0f;
                info.Bar = grown;
                info.BarColor = GrowColor;
                info.BarText = (grown * 100f).ToString("0") + "% grown";

                var status = PlantStatus(plant);
                // A bad status wins over the countdown, and a fully grown healthy plant gets
                // neither line.
                if (status != Plant.Status.Healthy)
                    info.Lines.Add("<color=#ff6f55>Won't grow: " + PlantProblem(status) + "</color>");
                else if (grown < 1f)
                    info.Lines.Add("Ready in " + Details.Time(total - elapsed));
            }

            var pickable = go.GetComponent<Pickable>();
            // The picked item's icon replaces a piece icon. If its prefab has no ItemDrop this
            // yields null, and Describe's fallback runs.
            if (pickable != null && pickable.m_itemPrefab != null)
                info.Icon = pickable.m_itemPrefab.GetComponent<ItemDrop>()?.m_itemData.GetIcon();

            if (showPlant && pickable != null)
            {
                if (pickable.CanBePicked()) info.Lines.Add("<color=#9be07a>Ready to pick</color>");
                else info.Lines.Add(Regrows(pickable, data));
            }

            var fire = go.GetComponent<Fireplace>();
            // Infinite fuel gets a line but no bar; a normal fire needs its ZDO for the fuel bar.
            if (showProduction && fire != null && fire.m_infiniteFuel) info.Lines.Add("Burns forever");
            else if (showProduction && fire != null && data != null)
            {
                var fuel = data.GetFloat(ZDOVars.s_fuel, 0f);
                // Fuel 3 of a max of 10 fills 0.3 and reads "Fuel 3 / 10".
                info.Bar = fire.m_maxFuel > 0f ? Mathf.Clamp01(fuel / fire.m_maxFuel) : 0f;
                info.BarColor = FuelColor;
                info.BarText = "Fuel " + Mathf.CeilToInt(fuel) + " / " + fire.m_maxFuel.ToString("0");
            }

            var container = go.GetComponent<Container>();
            if (showBase && container != null && container.GetInventory() != null)
            {
                var inv = container.GetInventory();
                // Inventory entries are counted against width times height, so 5 entries in a 5 by
                // 4 container read "5 / 20 slots used".
                var shown = inv.GetAllItems().Count;
                var total = inv.GetWidth() * inv.GetHeight();
                if (shown == 0) info.Lines.Add("Empty");
                else info.Lines.Add(shown + " / " + total + " slots used");
            }

            var station = go.GetComponent<CraftingStation>();
            if (showBase && station != null) info.Lines.Add("Level " + station.GetLevel(true));

            if (showProduction) Details.Production(go, data, info);
            if (showBase) Details.Base(go, data, info);

            if (Plugin.ShowTool.Value) Extended.ToolNeed(go, info);

            // This health fallback only applies without WearNTear. A ZDO without stored health
            // defaults to the max, so untouched objects keep whatever bar was set before.
            if (wear == null && data != null)
            {
                var max = MaxHealth(go);
                if (max > 0f)
                {
                    var hp = data.GetFloat(ZDOVars.s_health, max);
                    if (hp < max)
                    {
                        info.Bar = Mathf.Clamp01(hp / max);
                        info.BarColor = HealthColor;
                        // Text reads hp rounded up over max, e.g. 250.3 of 400 gives "251 / 400".
                        info.BarText = Mathf.CeilToInt(hp) + " / " + max.ToString("0");
                    }
                }
            }
        }

        private static string Regrows(Pickable pickable, ZDO zdo)
        {
            // Pickables with no respawn time never come back.
            if (pickable.m_respawnTimeMinutes <= 0f || zdo == null || ZNet.instance == null) return "Picked";
            // Stored values of 0 or 1 give a plain "Picked" with no countdown.
            var picked = zdo.GetLong(ZDOVars.s_pickedTime, 0);
            if (picked <= 1) return "Picked";
            // The stored value is treated as DateTime ticks. With a 60 minute respawn picked 1000
            // seconds ago, 3600 - 1000 leaves 2600 seconds.
            var remaining = pickable.m_respawnTimeMinutes * 60.0 - (ZNet.instance.GetTime() - new System.DateTime(picked)).TotalSeconds;
            return remaining > 0 ? "Regrows in " + Details.Time(remaining) : "Regrowing any moment";
        }

        /// <summary>
        /// Everything that takes damage as a whole keeps its max on a component rather than
        /// in data.
        /// </summary>
        private static float MaxHealth(GameObject go)
        {
            // Components are tried in this order, and the first one present supplies the max.
            if (go.GetComponent<TreeBase>() is TreeBase tree) return tree.m_health;
            if (go.GetComponent<TreeLog>() is TreeLog log) return log.m_health;
            if (go.GetComponent<MineRock>() is MineRock rock) return rock.m_health;
            if (go.GetComponent<Destructible>() is Destructible destructible) return destructible.m_health;
            return 0f;
        }

        private static readonly Color HealthColor = new Color(0.78f, 0.2f, 0.15f);
        private static readonly Color GrowColor = new Color(0.45f, 0.75f, 0.3f);
        private static readonly Color FuelColor = new Color(0.95f, 0.6f, 0.2f);

        /// <summary>
        /// The delegates are built once when the type loads. Describe checks the plant and taming
        /// delegates for null before calling them; PlantStatus is used without a check.
        /// </summary>
        private static readonly AccessTools.FieldRef<Plant, Plant.Status> PlantStatus =
            AccessTools.FieldRefAccess<Plant, Plant.Status>("m_status");
        private static readonly System.Func<Plant, double> SincePlanted =
            AccessTools.MethodDelegate<System.Func<Plant, double>>(AccessTools.Method(typeof(Plant), "TimeSincePlanted"));
        private static readonly System.Func<Plant, float> GrowTime =
            AccessTools.MethodDelegate<System.Func<Plant, float>>(AccessTools.Method(typeof(Plant), "GetGrowTime"));
        private static readonly System.Func<Tameable, int> Tameness =
            AccessTools.MethodDelegate<System.Func<Tameable, int>>(AccessTools.Method(typeof(Tameable), "GetTameness"));

        private static string PlantProblem(Plant.Status status)
        {
            switch (status)
            {
                case Plant.Status.NoSun: return "needs sun";
                case Plant.Status.NoSpace: return "not enough space";
                case Plant.Status.WrongBiome: return "wrong biome";
                case Plant.Status.NotCultivated: return "needs cultivated ground";
                case Plant.Status.NoGroundContact: return "nothing to grow on";
                case Plant.Status.TooHot: return "too hot";
                case Plant.Status.TooCold: return "too cold";
                // Statuses without a phrase show their enum name.
                default: return status.ToString();
            }
        }

        /// <summary>
        /// The object's own hover name first, then its piece name, then the first child whose
        /// hover name reads as a real name.
        /// </summary>
        private static string HoverName(GameObject go, Piece piece)
        {
            // A name still starting with "$" counts as missing at every step.
            var own = NameOf(go.GetComponent<Hoverable>());
            if (own != null) return own;

            var own2 = piece != null ? L(piece.m_name) : null;
            if (!string.IsNullOrEmpty(own2) && !own2.StartsWith("$")) return own2;

            // GetComponentsInChildren includes the object's own components, so its own hoverable
            // is tried again here.
            foreach (var h in go.GetComponentsInChildren<Hoverable>())
            {
                var name = NameOf(h);
                if (name != null) return name;
            }
            return null;
        }

        /// <summary>
        /// A hoverable's localized name without colour tags, or null where it's missing or
        /// still an untranslated token.
        /// </summary>
        private static string NameOf(Hoverable hoverable)
        {
            if (hoverable == null) return null;
            string raw;
            // The result is localized before the "$" check.
            try { raw = L(hoverable.GetHoverName()); }
            catch (System.Exception) { return null; } // some implementors throw outside their usual state
            if (string.IsNullOrEmpty(raw) || raw.StartsWith("$")) return null;
            return Ui.StripColor(raw);
        }

        /// <summary>
        /// The networked prefab's name where there is one, else the object's own prefab name.
        /// </summary>
        private static string PrefabName(GameObject go)
        {
            var data = go.GetComponent<ZNetView>()?.GetZDO();
            // The ZDO's prefab hash is resolved through ZNetScene, with the object's own prefab
            // name as the fallback when either is missing.
            var prefab = data != null && ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(data.GetPrefab()) : null;
            return prefab != null ? prefab.name : Utils.GetPrefabName(go);
        }

        private static readonly Dictionary<string, Sprite> Icons = new Dictionary<string, Sprite>();

        /// <summary>
        /// Creatures, trees and rocks carry no icon of their own, so borrow one from what they
        /// drop. Cached per prefab.
        /// </summary>
        private static Sprite DropIcon(GameObject go, string prefab)
        {
            // Null results are cached too, so a prefab with no icon isn't rescanned.
            if (Icons.TryGetValue(prefab, out var cached)) return cached;
            Sprite icon = null;
            var drops = go.GetComponent<CharacterDrop>();
            if (drops != null)
                foreach (var drop in drops.m_drops)
                {
                    var data = drop.m_prefab != null ? drop.m_prefab.GetComponent<ItemDrop>()?.m_itemData : null;
                    if (data == null) continue;
                    // A creature's trophy is the face of its fight; otherwise its first drop will do.
                    if (icon == null || data.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophie) icon = data.GetIcon();
                    if (data.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophie) break;
                }
            // The tree, log, rock and destruction tables are tried in order, and the first icon
            // found is used.
            if (icon == null)
                icon = FirstDrop(go.GetComponent<TreeBase>()?.m_dropWhenDestroyed)
                    ?? FirstDrop(go.GetComponent<TreeLog>()?.m_dropWhenDestroyed)
                    ?? FirstDrop(go.GetComponent<MineRock>()?.m_dropItems)
                    ?? FirstDrop(go.GetComponent<MineRock5>()?.m_dropItems)
                    ?? FirstDrop(go.GetComponent<DropOnDestroyed>()?.m_dropWhenDestroyed);
            Icons[prefab] = icon;
            return icon;
        }

        private static Sprite FirstDrop(DropTable table)
        {
            // A missing table or drop list gives null, which lets the ?? chain move on.
            if (table?.m_drops == null) return null;
            foreach (var drop in table.m_drops)
            {
                var data = drop.m_item != null ? drop.m_item.GetComponent<ItemDrop>()?.m_itemData : null;
                if (data != null) return data.GetIcon();
            }
            return null;
        }

        internal static string L(string token)
        {
            // An empty token, or no localization instance, returns the token unchanged.
            return !string.IsNullOrEmpty(token) && Localization.instance != null
                ? Localization.instance.Localize(token) : token;
        }

        private static string Pretty(string prefab)
        {
            if (string.IsNullOrEmpty(prefab)) return "?";
            var sb = new StringBuilder();
            for (var i = 0; i < prefab.Length; i++)
            {
                var c = prefab[i];
                if (c == '_') c = ' ';
                else if (i > 0 && char.IsUpper(c) && char.IsLower(prefab[i - 1])) sb.Append(' ');
                sb.Append(i > 0 && char.IsUpper(c) ? char.ToLowerInvariant(c) : c);
            }
            // The Replace collapses one round of doubled spaces from underscores, so "A__B"
            // becomes "A b". An all-underscore name trims to empty and gives "?".
            var text = sb.ToString().Replace("  ", " ").Trim();
            return text.Length > 0 ? char.ToUpperInvariant(text[0]) + text.Substring(1) : "?";
        }
    }
}
