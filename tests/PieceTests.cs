/*
 * Checks the hover text shown for each kind of building piece. Each case calls Case with a piece
 * name, a list of component types and a setup action, then asserts on the returned string. Setup
 * actions reach a given state by writing ZDO values through Set, or by setting private fields with
 * Traverse. Each test calls Game with the piece names it uses before any Case. Some tests first
 * add localized words, item prefabs or inventory items to the host, and the cases that follow
 * depend on them.
 */
using System;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Hugin.Tests
{
    public class PieceTests : HostTest
    {
        /// <summary>
        /// Gathers type arguments into an array so each Case call can list its components inline.
        /// </summary>
        private static Type[] Of(params Type[] types) => types;

        [Fact]
        public void Smelter_ShowsQueueFuelBarNextInReadyToTakeAndWhyItStopped()
        {
            Game("smelter");
            // These words resolve the $item tokens, so the expected text reads Coal and Copper
            // ore.
            Localization.instance.AddWord("item_copperore", "Copper ore");
            Localization.instance.AddWord("item_coal", "Coal");
            // CopperOre is registered in the item list so the item name stored in s_item has a
            // prefab to match.
            Host.Items.m_items.Add(Host.Item("CopperOre", "$item_copperore"));
            var coal = Host.Item("Coal", "$item_coal").GetComponent<ItemDrop>();
            var types = Of(typeof(Smelter), typeof(Windmill));
            // Shared smelter state: coal as fuel, three ores queued, 5 fuel, a 12 s bake timer and
            // 2 finished items waiting. The later cases add one blocking condition on top of it.
            void Smelter(GameObject g)
            {
                g.GetComponent<Smelter>().m_fuelItem = coal;
                Set(g, (ZDOVars.s_queued, 3), (ZDOVars.s_fuel, 5f), (ZDOVars.s_bakeTimer, 12f), (ZDOVars.s_item, "CopperOre"), (ZDOVars.s_spawnAmount, 2));
            }

            var text = Case("smelter", types, Smelter);
            Assert.Contains("Coal 5 / 20\nCopper ore: 3 / 10\nNext in 18 s\n<color=#9be07a>2 ready to take</color>", text);
            // The fuel bar is drawn just before its label. The rect two draws back is the track
            // and the one before it is the fill, so the fill is 5 / 20 = 0.25 of the track.
            var i = GUI.Drawn.FindIndex(d => d.text == "Coal 5 / 20");
            Assert.Equal(0.25f, GUI.Drawn[i - 1].rect.width / GUI.Drawn[i - 2].rect.width, 3);

            // m_haveRoof is private, so Traverse sets it. Requiring a roof while lacking one must
            // give the roof reason.
            Assert.Contains("Stopped: needs a roof", Case("smelter", types, g =>
            {
                Smelter(g);
                g.GetComponent<Smelter>().m_requiresRoof = true;
                Traverse.Create(g.GetComponent<Smelter>()).Field("m_haveRoof").SetValue(false);
            }));
            Assert.Contains("Stopped: smoke is blocked", Case("smelter", types, g => { Smelter(g); Traverse.Create(g.GetComponent<Smelter>()).Field("m_blockedSmoke").SetValue(true); }));
            // Pointing m_windmill at the Windmill from the type list is enough here for the
            // smelter to report no wind.
            Assert.Contains("Stopped: no wind", Case("smelter", types, g => { Smelter(g); g.GetComponent<Smelter>().m_windmill = g.GetComponent<Windmill>(); }));
            // With no setup nothing is queued.
            Assert.Contains("Nothing to smelt", Case("smelter", types, _ => { }));
        }

        [Fact]
        public void FiresFermentersHivesAndCookingStations()
        {
            Game("fire", "barrel", "hive", "spit");
            Assert.Contains("Burns forever", Case("fire", Of(typeof(Fireplace)), g => g.GetComponent<Fireplace>().m_infiniteFuel = true));
            // 2.2 fuel is expected to read 3, so the fuel count is rounded up.
            Assert.Contains("Fuel 3 / 10", Case("fire", Of(typeof(Fireplace)), g => Set(g, (ZDOVars.s_fuel, 2.2f))));
            Assert.Contains("Honey 2 / 4", Case("hive", Of(typeof(Beehive)), g => Set(g, (ZDOVars.s_level, 2))));

            var barrel = Of(typeof(Fermenter));
            // Writes a barrel of Mead whose fermentation started 600 s ago. When a field name is
            // given, that private flag is set to true only for m_exposed, so m_hasRoof ends up
            // false.
            void Mead(GameObject g, Fermenter.Status status, string field = null)
            {
                Set(g, (ZDOVars.s_status, (int)status), (ZDOVars.s_content, "Mead"), (ZDOVars.s_startTime, ZNet.instance.GetTime().AddSeconds(-600).Ticks));
                if (field != null) Traverse.Create(g.GetComponent<Fermenter>()).Field(field).SetValue(field == "m_exposed");
            }
            Assert.Contains("Empty", Case("barrel", barrel, _ => { }));
            Assert.Contains("Ready in 30 min\nMead", Case("barrel", barrel, g => Mead(g, Fermenter.Status.Fermenting)));
            // A ready barrel reports Ready to tap even though its roof flag is false.
            Assert.Contains("<color=#9be07a>Ready to tap</color>", Case("barrel", barrel, g => Mead(g, Fermenter.Status.Ready, "m_hasRoof")));
            Assert.Contains("Won't ferment: needs a roof", Case("barrel", barrel, g => Mead(g, Fermenter.Status.Fermenting, "m_hasRoof")));
            Assert.Contains("Won't ferment: too exposed, needs walls", Case("barrel", barrel, g => Mead(g, Fermenter.Status.Fermenting, "m_exposed")));

            var meat = Host.Item("RawMeat", "$item_meat").GetComponent<ItemDrop>();
            // Builds a three-slot station where raw meat cooks in 25 s. Each slot's item, cooked
            // seconds and status are written under the hashed keys slotN, slotN_t and slotN_s.
            void Spit(GameObject g, bool lit, params (float cooked, CookingStation.Status status)[] slots)
            {
                var station = g.GetComponent<CookingStation>();
                station.m_slots = new Transform[3];
                station.m_conversion.Add(new CookingStation.ItemConversion { m_from = meat, m_cookTime = 25f });
                Set(g, (ZDOVars.s_fireLit, lit));
                for (var s = 0; s < slots.Length; s++)
                    Set(g, (("slot" + s).GetStableHashCode(), "RawMeat"), (("slot" + s + "_t").GetStableHashCode(), slots[s].cooked), (("slot" + s + "_s").GetStableHashCode(), (int)slots[s].status));
            }
            var spit = Of(typeof(CookingStation));
            // With the 25 s cook time, the raw slot at 10 s is done in 25 − 10 = 15 s, and the
            // done slot at 30 s is expected to burn in 20 s.
            Assert.Contains("1 cooking, first done in 15 s\n<color=#9be07a>1 done</color><color=#f0b04a>, burns in 20 s</color>\n<color=#ff6f55>1 burnt</color>",
                Case("spit", spit, g => Spit(g, true, (10f, CookingStation.Status.NotDone), (30f, CookingStation.Status.Done), (60f, CookingStation.Status.Burnt))));
            // An unlit fire puts the red stop line above the cooking count.
            Assert.Contains("<color=#ff6f55>Stopped: no fire under it</color>\n1 cooking", Case("spit", spit, g => Spit(g, false, (10f, CookingStation.Status.NotDone))));
            Assert.Contains("Nothing cooking", Case("spit", spit, g => Spit(g, true)));
            // An oven with fuel left keeps its done items cooking toward burnt.
            Assert.Contains("<color=#9be07a>1 done</color><color=#f0b04a>, burns in 20 s</color>", Case("spit", spit, g =>
            {
                // s_fireLit is false here, so only m_useFuel with 5 fuel can keep the burn
                // countdown showing.
                Spit(g, false, (30f, CookingStation.Status.Done));
                g.GetComponent<CookingStation>().m_useFuel = true;
                Set(g, (ZDOVars.s_fuel, 5f));
            }));
        }

        [Fact]
        public void ChestsStationsWardsBedsGravesPortalsAndStands()
        {
            Game("chest", "forge", "ward", "bed", "grave", "portal", "stand", "armor");
            Assert.Contains("Empty", Case("chest", Of(typeof(Container)), _ => { }));
            // One added item against the fixture's ten slots.
            Assert.Contains("1 / 10 slots used", Case("chest", Of(typeof(Container)), g => g.GetComponent<Container>().GetInventory().AddItem(new ItemDrop.ItemData())));
            Assert.Contains("Level 3", Case("forge", Of(typeof(CraftingStation)), g => g.GetComponent<CraftingStation>().m_level = 3));
            // Enabled plus a creator name gives the green Active followed by the owner's
            // possessive.
            Assert.Contains("<color=#9be07a>Active</color>, Ragnar's", Case("ward", Of(typeof(PrivateArea)), g => Set(g, (ZDOVars.s_enabled, true), (ZDOVars.s_creatorName, "Ragnar"))));
            Assert.Contains("Off", Case("ward", Of(typeof(PrivateArea)), _ => { }));
            Assert.Contains("Ragnar's bed", Case("bed", Of(typeof(Bed)), g => Set(g, (ZDOVars.s_ownerName, "Ragnar"))));
            Assert.Contains("No owner", Case("bed", Of(typeof(Bed)), _ => { }));
            Assert.Contains("<b>Ragnar's grave</b>", Case("grave", Of(typeof(TombStone)), g => Set(g, (ZDOVars.s_ownerName, "Ragnar"))));
            Assert.Contains("Tag: home", Case("portal", Of(typeof(TeleportWorld)), g => Set(g, (ZDOVars.s_tag, "home"))));
            Assert.Contains("Holds Wood", Case("stand", Of(typeof(ItemStand)), g => Set(g, (ZDOVars.s_item, "Wood"))));
            Assert.Contains("1 / 3 slots used", Case("armor", Of(typeof(ArmorStand)), g =>
            {
                // Three empty slots are added and only the key 1_item is filled, so one of three
                // counts as used.
                g.GetComponent<ArmorStand>().m_slots.AddRange(new ArmorStand.ArmorStandSlot[3]);
                Set(g, (("1_item").GetStableHashCode(), "Wood"));
            }));
            // With ShowBase off, the crafting station's level line disappears.
            Plugin.ShowBase.Value = false;
            Assert.DoesNotContain("Level", Case("forge", Of(typeof(CraftingStation)), _ => { }));
        }

        [Fact]
        public void PlantsPickablesPiecesTreesAndRocks()
        {
            Game("plant", "bush", "wall", "rock", "tree");
            Localization.instance.AddWord("item_pickaxe_bronze", "Bronze pickaxe");
            // Planted 1500 s, or 25 min, ago. The expected 50% and 25 min left add up to 50 min of
            // growth.
            Assert.Contains("50% grown\nReady in 25 min", Case("plant", Of(typeof(Plant)), g => Set(g, (ZDOVars.s_plantTime, ZNet.instance.GetTime().AddSeconds(-1500).Ticks))));
            // m_status is private; forcing NoSun must yield the red sun reason.
            Assert.Contains("<color=#ff6f55>Won't grow: needs sun</color>", Case("plant", Of(typeof(Plant)), g => Traverse.Create(g.GetComponent<Plant>()).Field("m_status").SetValue(Plant.Status.NoSun)));
            Assert.Contains("<color=#9be07a>Ready to pick</color>", Case("bush", Of(typeof(Pickable)), _ => { }));
            // Respawn takes 30 min and picking was 600 s ago, so 30 − 10 = 20 min remain.
            Assert.Contains("Regrows in 20 min", Case("bush", Of(typeof(Pickable)), g =>
            {
                g.GetComponent<Pickable>().m_respawnTimeMinutes = 30f;
                Set(g, (ZDOVars.s_picked, true), (ZDOVars.s_pickedTime, ZNet.instance.GetTime().AddSeconds(-600).Ticks));
            }));
            // Marked picked without setting a respawn time or a picked time.
            Assert.Contains("Picked", Case("bush", Of(typeof(Pickable)), g => Set(g, (ZDOVars.s_picked, true))));
            // A health value of 25 is expected to read 25%.
            Assert.Contains("25%", Case("wall", Of(typeof(WearNTear)), g => Set(g, (ZDOVars.s_health, 25f))));

            // A rock only a pickaxe breaks: red while no carried tool can, a quiet line once one can.
            var immune = new HitData.DamageModifiers { m_blunt = HitData.DamageModifier.Immune, m_slash = HitData.DamageModifier.Immune, m_pierce = HitData.DamageModifier.Immune, m_chop = HitData.DamageModifier.Immune };
            // Makes the rock immune to blunt, slash, pierce and chop, gives it a minimum tool
            // tier, and sets its health to 40.
            void Rock(GameObject g, int tier)
            {
                var rock = g.GetComponent<MineRock>();
                rock.m_damageModifiers = immune;
                rock.m_minToolTier = tier;
                Set(g, (ZDOVars.s_health, 40f));
            }
            var hurt = Case("rock", Of(typeof(MineRock)), g => Rock(g, 0));
            Assert.Contains("40 / 100\n<color=#ff6f55>Needs a pickaxe</color>", hurt);
            // A carried antler pickaxe satisfies the tier 0 rock, so with more set no Needs line
            // appears.
            Host.Player.GetInventory().AddItem(Host.Items.GetItemPrefab("PickaxeAntler").GetComponent<ItemDrop>().m_itemData);
            Assert.DoesNotContain("Needs", Case("rock", Of(typeof(MineRock)), g => Rock(g, 0), more: true));
            // At tier 2 the carried antler pickaxe is not enough, so the message names bronze and
            // stays red.
            Assert.Contains("<color=#ff6f55>Needs a bronze pickaxe or better</color>", Case("rock", Of(typeof(MineRock)), g => Rock(g, 2)));
            Host.Player.GetInventory().AddItem(Host.Items.GetItemPrefab("PickaxeBronze").GetComponent<ItemDrop>().m_itemData);
            // Carrying a bronze pickaxe keeps the line, but uncolored, directly after a newline.
            Assert.Contains("\nNeeds a bronze pickaxe or better", Case("rock", Of(typeof(MineRock)), g => Rock(g, 2), more: true));
            // Reuses the modifiers for the tree: chop now does normal damage and pickaxe is
            // ignored, so the hint names an axe.
            immune.m_chop = HitData.DamageModifier.Normal;
            immune.m_pickaxe = HitData.DamageModifier.Ignore;
            Assert.Contains("Needs an axe", Case("tree", Of(typeof(TreeBase)), g => g.GetComponent<TreeBase>().m_damageModifiers = immune));
            // A tree with no setup shows no x / 100 health line.
            Assert.DoesNotContain("/ 100", Case("tree", Of(typeof(TreeBase)), _ => { }));
        }
    }
}
