using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hugin.Tests
{
    // A mod of the tests' own, started beside Hugin. Its patches on ZNetScene.Awake and
    // ObjectDB.CopyOtherDB add a prefab and an item.
    [BepInPlugin("tests.mod", "Test Mod", "1.0.0")]
    public class TestMod : BaseUnityPlugin
    {
        private static bool _patched;

        private void Awake()
        {
            if (_patched) return;
            _patched = true;
            var harmony = new Harmony("tests.mod");
            harmony.Patch(AccessTools.Method(typeof(ZNetScene), "Awake"), postfix: new HarmonyMethod(typeof(TestMod), nameof(AddPrefab)));
            harmony.Patch(AccessTools.Method(typeof(ObjectDB), "CopyOtherDB"), postfix: new HarmonyMethod(typeof(TestMod), nameof(AddItem)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddPrefab(ZNetScene __instance) => __instance.m_prefabs.Add(Host.Prefab("ModThing"));

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddItem(ObjectDB __instance) => __instance.m_items.Add(Host.Prefab("ModItem"));
    }

    // A script of the test mod's.
    public class ModScript : MonoBehaviour { }

    // Each test starts Hugin and the test mod through the loader, with a config file of its own, and
    // ends by destroying every object, which stops the plug-ins.
    public abstract class HostTest : IDisposable
    {
        private readonly string _config = Path.Combine(Path.GetTempPath(), "hugin-tests", Guid.NewGuid().ToString("N"));

        protected HostTest()
        {
            Paths.ConfigPath = _config;
            Host.StartPlugins(typeof(TestMod).Assembly.Location);
        }

        protected string Config => File.ReadAllText(Path.Combine(_config, "Hugin.cfg"));

        // The game, with a few of its own items and prefabs.
        protected static void Game(params string[] prefabs)
        {
            Localization.instance.AddWord("item_wood", "Wood");
            var club = Host.Item("Club", "$item_club", ItemDrop.ItemData.ItemType.OneHandedWeapon);
            var antler = Tool("PickaxeAntler", "$item_pickaxe_antler", 0, pickaxe: true);
            var bronze = Tool("PickaxeBronze", "$item_pickaxe_bronze", 2, pickaxe: true);
            var axe = Tool("AxeStone", "$item_axe_stone", 0, pickaxe: false);
            var items = new[] { Host.Item("Wood", "$item_wood"), club, antler, bronze, axe };
            Host.StartGame(items.Select(i => i.name).Concat(prefabs).Select(Host.Prefab), items);
        }

        private static GameObject Tool(string prefab, string token, int tier, bool pickaxe)
        {
            var go = Host.Item(prefab, token, ItemDrop.ItemData.ItemType.Tool);
            var shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_toolTier = tier;
            if (pickaxe) shared.m_damages.m_pickaxe = 10f;
            else shared.m_damages.m_chop = 10f;
            return go;
        }

        // A thing three metres in front of the player's eye.
        protected static GameObject Thing(string prefab, params Type[] components) =>
            Host.Spawn(prefab, new Vector3(0f, 1.6f, 3f), components);

        // What the panel draws once it has faded in on the thing; with more, while the more key is held.
        protected static string Look(GameObject go, bool more = false)
        {
            Host.LookAt(go);
            Host.Frames(40);
            if (more) Input.Held.Add(KeyCode.LeftAlt);
            Host.Frames(2);
            Input.Held.Clear();
            return string.Join("\n", Host.Texts());
        }

        // Looks at a new thing, set up for one case, and gives what the panel said.
        protected static string Case(string prefab, Type[] components, Action<GameObject> setup, bool more = false)
        {
            var go = Thing(prefab, components);
            setup(go);
            var text = Look(go, more);
            UnityEngine.Object.Destroy(go);
            return text;
        }

        // Sets values in the thing's network data.
        protected static void Set(GameObject go, params (int key, object value)[] values)
        {
            foreach (var (key, value) in values) go.Zdo().Set(key, value);
        }

        protected static GUI.Drawing Background => GUI.Drawn.FirstOrDefault(d => d.style == Ui.Skin.box);

        public void Dispose()
        {
            foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>()) UnityEngine.Object.Destroy(go);
            Player.m_localPlayer = null;
            Hud.m_userHidden = InventoryGui.m_visible = Minimap.m_open = Menu.m_visible = StoreGui.m_visible = false;
            TextInput.m_visible = global::Console.m_visible = false;
            Input.Held.Clear();
        }
    }
}
