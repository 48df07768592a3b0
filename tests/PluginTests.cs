/*
 * Runs the plugin lifecycle against the test host. One test checks that destroying the manager
 * object leaves only other owners' patches, and that starting binds every setting, builds the
 * panel, patches game methods and logs a message. The other test checks that the Insert key
 * toggles and saves the panel setting, and covers the states in which the key is ignored.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Hugin.Tests
{
    public class PluginTests : HostTest
    {
        [Fact]
        public void StartBindsEverySettingAddsThePanelPatchesAndLogs_StopRemovesOnlyItsOwn()
        {
            // After the chainloader's manager object is destroyed, ZNetScene.Awake must keep the
            // test mod's patch but none owned by Hugin, and no Panel may remain.
            var awake = AccessTools.Method(typeof(ZNetScene), "Awake");
            UnityEngine.Object.Destroy(Chainloader.ManagerObject);
            Assert.DoesNotContain("Hugin", Harmony.GetPatchInfo(awake).Owners);
            Assert.Contains("tests.mod", Harmony.GetPatchInfo(awake).Owners);
            Assert.Empty(Resources.FindObjectsOfTypeAll<Panel>());

            // Console output is captured to read the startup message, and the finally block
            // restores it even if startup throws.
            var log = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(log);
            try { Host.StartPlugins(typeof(TestMod).Assembly.Location); }
            finally { System.Console.SetOut(console); }

            Assert.Contains("Hugin is watching.", log.ToString());
            // The number of static non-public ConfigEntry fields on Plugin must match the number
            // of key = value lines in the saved config.
            var settings = typeof(Plugin).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Count(f => f.FieldType.Name.StartsWith("ConfigEntry"));
            Assert.Equal(settings, Config.Split('\n').Count(l => l.Contains(" = ")));
            var panel = Resources.FindObjectsOfTypeAll<Panel>().Single();
            Assert.Equal("Hugin_Panel", panel.gameObject.name);
            Assert.NotNull(panel.GetComponent<BossBar>());
            // After startup, Hugin must own a patch on each of these five methods.
            foreach (var patched in new MethodBase[] { awake, AccessTools.Method(typeof(ObjectDB), "Awake"), AccessTools.Method(typeof(FejdStartup), "Awake"),
                AccessTools.Method(typeof(ItemDrop.ItemData), "GetTooltip"), AccessTools.Method(typeof(AssetBundle), "LoadFromFile") })
                Assert.Contains("Hugin", Harmony.GetPatchInfo(patched).Owners);
        }

        [Fact]
        public void InsertFlipsAndSavesShowPanel_NotWhileTypingNorBeforeAPlayer()
        {
            // This press comes before Game creates a player, so Show panel must still read true
            // afterward.
            Input.Pressed.Add(KeyCode.Insert);
            Host.Frames(1);
            Assert.Contains("Show panel = true", Config);

            Game();
            var chat = new GameObject("Chat").AddComponent<Chat>();
            // Each typing state (chat focus, console, text input) is switched on around one Insert
            // press, and the setting must not change.
            foreach (var typing in new Action<bool>[] { on => chat.m_focus = on, on => global::Console.m_visible = on, on => TextInput.m_visible = on })
            {
                typing(true);
                Input.Pressed.Add(KeyCode.Insert);
                Host.Frames(1);
                typing(false);
                Assert.Contains("Show panel = true", Config);
            }
            // With nothing focused and a player present, the press flips the setting and saves it
            // as false.
            Input.Pressed.Add(KeyCode.Insert);
            Host.Frames(1);
            Assert.Contains("Show panel = false", Config);
        }
    }
}
