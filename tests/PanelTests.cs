/*
 * Drives the panel through the host's frame loop and checks where and when it shows. It covers
 * which object it picks, where it sits on a 1920-wide screen, how it fades, what hides it, which
 * lines each setting removes, and how a boss's weaknesses move under the boss bar. Each case looks
 * at a spawned thing and reads the texts and drawings the GUI stub recorded. One setting or screen
 * flag is changed at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Hugin.Tests
{
    public class PanelTests : HostTest
    {
        [Fact]
        public void Ground_IsDescribedByItsBiomeOnlyWhenAskedFor()
        {
            Game();
            var ground = new GameObject("Terrain", typeof(Heightmap), typeof(SphereCollider));
            ground.transform.position = new Vector3(0f, 1.6f, 3f);
            ground.GetComponent<Heightmap>().m_biome = Heightmap.Biome.BlackForest;
            // The ground has a Heightmap but nothing else to describe, so with ShowTerrain at its
            // starting value nothing is drawn.
            Assert.Equal("", Look(ground));
            Plugin.ShowTerrain.Value = true;
            Assert.Contains("<b>Ground</b>\nBlack forest", Look(ground));
            // A translation under biome_swamp takes the place of the panel's own biome name.
            Localization.instance.AddWord("biome_swamp", "The Swamp");
            ground.GetComponent<Heightmap>().m_biome = Heightmap.Biome.Swamp;
            Assert.Contains("<b>Ground</b>\nThe Swamp", Look(ground));
        }

        [Fact]
        public void TheHoverObjectWins_ElseTheNearestInItsRange_SkippingThePlayerSiteRootsAndRagdolls()
        {
            Game();
            var far = Host.Spawn("far", new Vector3(0f, 1.6f, 5f));
            var near = Host.Spawn("near", new Vector3(0f, 1.6f, 4f));
            var shield = new GameObject("Shield", typeof(SphereCollider));
            shield.transform.parent = Host.Player.transform;
            // Far at 5 m and near at 4 m both lie on the line of sight. The shield, a child of the
            // player, sits nearer at 2 m and must be skipped, so the nearest hit is expected to be
            // near.
            shield.transform.position = new Vector3(0f, 1.6f, 2f);
            Assert.Contains("<b>Near</b>", Look(far));
            // A hover object set on the player wins over what the eye hits, even though near is
            // now looked at.
            Host.Player.m_hovering = far;
            Assert.Contains("<b>Far</b>", Look(near));
            Host.Player.m_hovering = null;

            UnityEngine.Object.Destroy(near);
            far.transform.position = new Vector3(0f, 1.6f, 9f);
            // At 9 m a plain thing is out of range, yet once it has a Character it is found, so
            // creatures are expected to be searched farther.
            Assert.Equal("", Look(far));
            far.AddComponent<Character>();
            Assert.Contains("<b>Far</b>", Look(far));

            // A site's root stands for the whole site: the chest hit under it is described instead.
            var site = Host.Spawn("site", new Vector3(0f, 1.6f, 3f), typeof(Location));
            var chest = new GameObject("chest", typeof(SphereCollider), typeof(Container));
            chest.transform.parent = site.transform;
            chest.transform.position = new Vector3(0f, 1.6f, 2.5f);
            chest.GetComponent<Container>().m_name = "Chest";
            Assert.Contains("<b>Chest</b>", Look(site));
            UnityEngine.Object.Destroy(site);
            // A ragdoll in front is skipped, which leaves nothing to describe.
            Assert.Equal("", Look(Thing("dying", typeof(Ragdoll))));
        }

        [Fact]
        public void PanelSitsLeftCentreOrRightWithItsOffsetsAndScale()
        {
            Game();
            var go = Thing("box");
            Look(go);
            var centre = Background.rect;
            // Centred means the middle of the 1920-wide screen, x 960.
            Assert.Equal(960f, centre.center.x, 0);
            Plugin.Position.Value = Anchor.Left;
            Plugin.OffsetX.Value = 100f;
            Look(go);
            // On the left the panel starts at 24 plus the 100 offset, x 124.
            Assert.Equal(124f, Background.rect.x, 0);
            Plugin.Position.Value = Anchor.Right;
            Plugin.OffsetX.Value = 0f;
            Plugin.UiScale.Value = 2f;
            Plugin.OffsetY.Value = 100f;
            Look(go);
            // With scale 2 the right margin doubles from 24 to 48, and the width doubles. The y
            // expected is twice the centred y plus 88.
            Assert.Equal(1920f - 48f, Background.rect.xMax, 0);
            Assert.Equal(2f * centre.width, Background.rect.width, 0);
            Assert.Equal(2f * (centre.y + 88f), Background.rect.y, 0);
        }

        [Fact]
        public void CompactModeMoreKeyHintPrefabNameAndSourceLine()
        {
            Game("Wood");
            var go = Thing("Wood", typeof(ItemDrop));
            go.GetComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_wood";
            // By default the source line and the more key hint follow the name.
            Assert.EndsWith("<b>Wood</b>\n<color=#8ab4f8>Valheim</color>\nAlt", Look(go));
            Assert.Contains("Weight 1", Look(go, more: true));
            // While the key is held, the hint is gone.
            Assert.DoesNotContain("\nAlt", Look(go, more: true));
            Plugin.ShowVanilla.Value = false;
            Plugin.ShowHint.Value = false;
            Plugin.ShowPrefab.Value = true;
            Assert.EndsWith("<b>Wood</b>\n<color=#b9ad98>Wood</color>", Look(go));
            Plugin.Compact.Value = true;
            // Compact mode leaves only the name, even with the more key held.
            Assert.Equal("<b>Wood</b>", Look(go, more: true));
        }

        [Fact]
        public void RavenPeeksOverThePanelTiltingAtANewTarget_AndThePanelFadesInLingersAndFadesOut()
        {
            Game();
            var go = Thing("box");
            Host.LookAt(go);
            Host.Frames(1);
            // One frame in, the background is only partly faded in.
            Assert.InRange(Background.color.a, 0.05f, 0.5f);
            Host.Frames(12);
            // The raven is the one drawing whose texture is 232 pixels wide.
            GUI.Drawing Raven() => GUI.Drawn.Single(d => d.texture != null && d.texture.width == 232);
            var tilted = Raven().rect.width;
            Host.Frames(30);
            Assert.Equal(1f, Background.color.a);
            Assert.True(Raven().rect.y < Background.rect.y && Raven().rect.yMax > Background.rect.y);
            Assert.Equal(96f, Raven().rect.width, 1);
            // While tilting at the new target the raven is drawn wider than 100. Once settled it
            // is 96 wide and straddles the panel's top edge.
            Assert.True(tilted > 100f);

            UnityEngine.Object.Destroy(go);
            Host.Frames(12);
            // With the target gone, the panel lingers at full alpha for at least 12 frames, then
            // has faded out within 30 more.
            Assert.Equal(1f, Background.color.a);
            Host.Frames(30);
            Assert.Null(Background);
        }

        [Fact]
        public void NoPanelWhileTheScreenIsTakenTheHudHiddenThePlayerDeadOrBuilding()
        {
            Game();
            var go = Thing("box");
            // Each hider turns one condition on or off. The panel must vanish with it on and come
            // back with it off, so every flag is reset before the next one is tried.
            var hiders = new Action<bool>[]
            {
                on => Plugin.ShowPanel.Value = !on, on => Hud.m_userHidden = on, on => InventoryGui.m_visible = on, on => Minimap.m_open = on,
                on => Menu.m_visible = on, on => StoreGui.m_visible = on, on => TextInput.m_visible = on, on => global::Console.m_visible = on,
                on => Host.Camera.m_freeFly = on, on => Host.Player.m_health = on ? 0f : 10f, on => Host.Player.m_placeMode = on,
            };
            foreach (var hide in hiders)
            {
                hide(true);
                Assert.Equal("", Look(go));
                hide(false);
                Assert.NotEqual("", Look(go));
            }
            // With HideWhileBuilding off, place mode no longer hides the panel.
            Plugin.HideWhileBuilding.Value = false;
            Host.Player.m_placeMode = true;
            Assert.NotEqual("", Look(go));
        }

        [Fact]
        public void EachSectionSettingDropsItsLines()
        {
            Game();
            // Each case names a section setting, a component, a setup that makes a line appear and
            // a word of that line. The same case run after the setting is turned off must lack
            // that word.
            var cases = new (ConfigEntry<bool> setting, Type type, Action<GameObject> setup, string line, bool more)[]
            {
                (Plugin.ShowItems, typeof(ItemDrop), g => g.GetComponent<ItemDrop>().m_itemData.m_shared.m_teleportable = false, "portals", false),
                (Plugin.ShowWeaknesses, typeof(Character), g => g.GetComponent<Character>().m_damageModifiers.m_fire = HitData.DamageModifier.Weak, "Weak", false),
                (Plugin.ShowDrops, typeof(CharacterDrop), g => g.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = Host.Items.m_items[0] }), "Alt", false),
                (Plugin.ShowPlants, typeof(Pickable), _ => { }, "Ready to pick", false),
                (Plugin.ShowProduction, typeof(Fireplace), g => g.GetComponent<Fireplace>().m_infiniteFuel = true, "Burns forever", false),
                (Plugin.ShowTool, typeof(MineRock), g => g.GetComponent<MineRock>().m_damageModifiers = new HitData.DamageModifiers
                    { m_blunt = HitData.DamageModifier.Immune, m_slash = HitData.DamageModifier.Immune, m_pierce = HitData.DamageModifier.Immune, m_chop = HitData.DamageModifier.Immune }, "Needs", false),
            };
            foreach (var (setting, type, setup, line, more) in cases)
            {
                // Case spawns the thing under its component's name as prefab.
                Assert.Contains(line, Case(type.Name, new[] { type }, setup, more));
                setting.Value = false;
                Assert.DoesNotContain(line, Case(type.Name, new[] { type }, setup, more));
            }
        }

        [Fact]
        public void BossWeaknessesGoUnderTheBossBar_AndThePanelMovesBelowIt()
        {
            Game();
            // The enemy HUD's private map is reached so each boss can get a boss bar of the test's
            // own.
            var huds = Traverse.Create(EnemyHud.instance).Field("m_huds").GetValue<Dictionary<Character, EnemyHud.HudData>>();
            Character Boss(string name, HitData.DamageModifier pierce)
            {
                var boss = Host.Spawn(name, new Vector3(0f, 1.6f, 3f), typeof(Character)).GetComponent<Character>();
                boss.m_boss = true;
                boss.m_damageModifiers.m_pierce = pierce;
                var gui = new GameObject("BossHud", typeof(Canvas));
                var health = new GameObject("Health", typeof(RectTransform));
                health.transform.parent = gui.transform;
                ((RectTransform)health.transform).rect = new Rect(760f, 1010f, 400f, 20f);
                // Clearing first leaves exactly one boss bar in the map.
                huds.Clear();
                huds[boss] = new EnemyHud.HudData { m_gui = gui };
                return boss;
            }

            var plain = Boss("Eikthyr", HitData.DamageModifier.Normal);
            // A boss with no modifiers says so in words; the colour tags are stripped before
            // comparing.
            Assert.Equal("No weaknesses or resistances", Ui.StripColor(Look(plain.gameObject)));
            UnityEngine.Object.Destroy(plain.gameObject);
            var weak = Boss("Elder", HitData.DamageModifier.Weak);
            Host.Frames(1);
            // After a single frame the Elder's weakness line is expected at GUI y 76, under its
            // bar.
            Assert.Equal(76f, GUI.Drawn.Single(d => d.text == "<color=#9be07a>Weak</color>").rect.y, 0);
            weak.transform.position = new Vector3(20f, 0f, 0f);
            Look(Thing("box"));
            // With the boss moved away and a box looked at, the panel's top must sit below y 104,
            // clear of the boss bar.
            Assert.True(Background.rect.y > 104f);
        }
    }
}
