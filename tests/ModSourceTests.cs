/*
 * Checks how an item or object is traced to the mod that added it, through the tooltip's closing
 * line and through ModSource.Of. Vanilla content is checked first, then Jötunn's registry, then
 * prefabs added by the test mod's patches, then asset bundles, then scripts on the object. A name
 * first seen after the snapshot of the game's content gets a generic "Added by a mod" line. Before
 * the snapshot, nothing is named.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Hugin.Tests
{
    public class ModSourceTests : HostTest
    {
        /// <summary>
        /// Calls the game's tooltip with fixed other arguments, so only the item and the appending
        /// flag vary between cases.
        /// </summary>
        private static string Tip(ItemDrop.ItemData item, bool appending = false) => ItemDrop.ItemData.GetTooltip(item, 1, false, 1f, -1, appending);

        [Fact]
        public void TooltipEndsWithTheItemsMod_FoundByDropPrefabOrAnUnambiguousSharedName()
        {
            Game();
            // Two items sharing one name token can't be told apart by it, so neither gets a source
            // line.
            var twins = new[] { Host.Item("TwinA", "$item_twin"), Host.Item("TwinB", "$item_twin") };
            Host.Items.m_items.AddRange(twins);
            var wood = Host.Items.m_items[0].GetComponent<ItemDrop>().m_itemData;
            Assert.EndsWith("\n\n<color=#8ab4f8><i>Valheim</i></color>", Tip(wood));
            Assert.DoesNotContain("<i>", Tip(wood, appending: true));
            Assert.DoesNotContain("<i>", Tip(twins[0].GetComponent<ItemDrop>().m_itemData));
            // The last scene prefab is the one the test mod's ZNetScene.Awake postfix added, so an
            // item dropping it names that mod.
            Assert.EndsWith("\n\n<color=#8ab4f8><i>Test Mod</i></color>", Tip(new ItemDrop.ItemData { m_dropPrefab = ZNetScene.instance.m_prefabs.Last() }));
            var late = Host.Prefab("LatePrefab");
            // A prefab with a network view, added to the scene after start, belongs to no known
            // mod and gets the generic line.
            late.AddComponent<ZNetView>();
            ZNetScene.instance.m_prefabs.Add(late);
            Assert.EndsWith("<i>Added by a mod</i></color>", Tip(new ItemDrop.ItemData { m_dropPrefab = late }));
            Plugin.ShowVanilla.Value = false;
            Assert.DoesNotContain("<i>", Tip(wood));
            Plugin.ShowVanilla.Value = true;
            Plugin.ItemTooltips.Value = false;
            Assert.DoesNotContain("<i>", Tip(wood));
        }

        [Fact]
        public void SourceIsVanillaThenJotunnThenAWatchedPatchThenABundleThenAScript_AndNothingBeforeTheSnapshot()
        {
            Game();
            Assert.EndsWith("<color=#8ab4f8>Test Mod</color>", Look(Thing("ModThing")));
            // Copying another database runs the test mod's CopyOtherDB postfix, which adds
            // ModItem.
            Host.Items.CopyOtherDB(Host.Prefab("OtherDB").AddComponent<ObjectDB>());
            Assert.Equal("Test Mod", ModSource.Of("ModItem", null));
            var bundle = Path.GetTempFileName();
            // The bundle file lists asset paths, one per line. Wood is listed too but must stay
            // Valheim, since vanilla is checked before bundles.
            File.WriteAllText(bundle, "Assets/Things/BundleThing.prefab\nAssets/Things/Wood.prefab\n");
            AssetBundle.LoadFromFile(bundle);
            Assert.Equal("Valheim", ModSource.Of("Wood", null));
            Assert.Equal("Test Mod", ModSource.Of("BundleThing", null));
            Assert.Equal("Test Mod", ModSource.Of("Scripted", Thing("Scripted", typeof(ModScript))));
            // A spawned object with no mod script and no known prefab gets no source at all.
            Assert.Null(ModSource.Of("Stray", Thing("Stray")));
            ZNetScene.instance.m_prefabs.Add(Host.Prefab("Late"));
            Assert.EndsWith("<color=#8ab4f8>Added by a mod</color>", Look(Host.Spawn("Late", new Vector3(2f, 1.6f, 3f))));

            var snapshot = Traverse.Create(typeof(ModSource)).Field("_snapshotTaken");
            // With the snapshot flag reset, even a game item is unnamed; setting it back restores
            // Valheim.
            snapshot.SetValue(false);
            Assert.Null(ModSource.Of("Club", null));
            snapshot.SetValue(true);
            Assert.Equal("Valheim", ModSource.Of("Club", null));

            // Jötunn among the plug-ins starts first, and its ModQuery answers after vanilla.
            UnityEngine.Object.Destroy(Chainloader.ManagerObject);
            Host.StartPlugins(Path.Combine(AppContext.BaseDirectory, "plugins", "Jotunn.dll"), typeof(TestMod).Assembly.Location);
            Assert.True(ModSource.HasJotunn);
            var jotunn = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "Jotunn");
            var manager = jotunn.GetType("Jotunn.Managers.PrefabManager").GetProperty("Instance").GetValue(null);
            // AddPrefab is reached by reflection on the Jötunn assembly loaded from the plug-ins
            // folder.
            var add = (Action<GameObject>)Delegate.CreateDelegate(typeof(Action<GameObject>), manager, "AddPrefab");
            add(Host.Prefab("JotunnThing"));
            // AxeStone registered through Jötunn must still answer Valheim, as vanilla comes
            // first.
            add(Host.Prefab("AxeStone"));
            Assert.Equal("Test Mod", ModSource.Of("JotunnThing", Thing("JotunnThing")));
            Assert.Equal("Valheim", ModSource.Of("AxeStone", null));

            // A script of Jötunn's own names it, but only where nothing earlier does.
            GameObject Scripted(string prefab)
            {
                var go = Thing(prefab);
                go.AddComponent(jotunn.GetType("Jotunn.Main"));
                return go;
            }
            Assert.Equal("Jotunn", ModSource.Of("JotunnScripted", Scripted("JotunnScripted")));
            // The cache is cleared so ModThing and BundleThing are traced afresh with a Jötunn
            // script attached. The test mod's patch and the bundle must still win over that
            // script.
            Traverse.Create(typeof(ModSource)).Field("Cache").Method("Clear").GetValue();
            Assert.Equal("Test Mod", ModSource.Of("ModThing", Scripted("ModThing")));
            Assert.Equal("Test Mod", ModSource.Of("BundleThing", Scripted("BundleThing")));
        }
    }
}
