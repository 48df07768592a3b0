/*
 * Registers a BepInEx plugin for Valheim that binds its settings, creates one persistent
 * GameObject carrying the Panel and BossBar components, and applies the Harmony patches found in
 * its own assembly. The settings are static config entries, so other classes in the assembly read
 * them directly. Once a local player exists, each frame prepares the UI art and flips the panel
 * setting when the toggle key is pressed, unless the user is typing. Raven loads an embedded
 * picture on first use and draws it with a short head tilt that Curious starts.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Hugin
{
    [BepInPlugin(Guid, "Hugin, What the Hel Is That?", "1.0.0")]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInProcess("valheim.exe")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used both as the plugin id and as the Harmony id, so OnDestroy's UnpatchAll removes only
        /// the patches made under this id.
        /// </summary>
        private const string Guid = "Hugin";

        /// <summary>
        /// Shared with the rest of the assembly and read through Value. Setting Value, as Update
        /// does for ShowPanel, changes it for every reader.
        /// </summary>
        internal static ConfigEntry<bool> ShowPanel;
        internal static ConfigEntry<bool> ShowVanilla;
        internal static ConfigEntry<bool> ShowPrefab;
        internal static ConfigEntry<bool> ShowTerrain;
        internal static ConfigEntry<bool> HideWhileBuilding;
        internal static ConfigEntry<bool> Compact;
        internal static ConfigEntry<bool> ShowHint;
        internal static ConfigEntry<bool> ItemTooltips;
        internal static ConfigEntry<bool> BossBar;
        internal static ConfigEntry<bool> ShowRaven;
        internal static ConfigEntry<KeyboardShortcut> ToggleKey;
        internal static ConfigEntry<KeyboardShortcut> MoreKey;
        internal static ConfigEntry<float> UiScale;
        internal static ConfigEntry<float> CreatureRange;
        internal static ConfigEntry<float> ObjectRange;
        internal static ConfigEntry<float> OffsetY;
        internal static ConfigEntry<float> OffsetX;
        internal static ConfigEntry<Anchor> Position;

        // Which kinds of things to describe at all.
        internal static ConfigEntry<bool> ShowCreatures;
        internal static ConfigEntry<bool> ShowPlants;
        internal static ConfigEntry<bool> ShowProduction;
        internal static ConfigEntry<bool> ShowBase;
        internal static ConfigEntry<bool> ShowTool;
        internal static ConfigEntry<bool> ShowItems;
        internal static ConfigEntry<bool> ShowWeaknesses;
        internal static ConfigEntry<bool> ShowDrops;
        internal static ConfigEntry<bool> WeaknessIconsAlways;

        /// <summary>
        /// Assigned in Awake, so it is null until the plugin has woken; Raven uses it to report a
        /// failed picture load.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;

        private Harmony _harmony;
        private GameObject _panelObject;

        private void Awake()
        {
            Log = Logger;

            ShowPanel = Config.Bind("General", "Show panel", true, "Show the panel for what you're looking at.");
            ToggleKey = Config.Bind("General", "Toggle key", new KeyboardShortcut(KeyCode.Insert), "Shows or hides the panel.");
            // The AcceptableValueRange keeps the setting within 0.5 to 2. The other ranged
            // settings below are bounded the same way.
            UiScale = Config.Bind("General", "UI scale", 1f, new ConfigDescription("Size of the panel.", new AcceptableValueRange<float>(0.5f, 2f)));
            Position = Config.Bind("General", "Position", Anchor.Centre, "Which side of the top of the screen the panel sits on.");
            OffsetX = Config.Bind("General", "Sideways offset", 0f, new ConfigDescription("Moves the panel left (negative) or right (positive) from its position, e.g. to make room for a compass.", new AcceptableValueRange<float>(-1200f, 1200f)));
            OffsetY = Config.Bind("General", "Distance from the top", 12f, new ConfigDescription("How far below the top of the screen the panel sits.", new AcceptableValueRange<float>(0f, 600f)));
            CreatureRange = Config.Bind("General", "Range for creatures", 20f, new ConfigDescription("How far away creatures and players are still shown, in metres.", new AcceptableValueRange<float>(2f, 100f)));
            ObjectRange = Config.Bind("General", "Range for objects", 6f, new ConfigDescription("How far away everything else (rocks, trees, pieces, plants...) is still shown, in metres.", new AcceptableValueRange<float>(2f, 100f)));
            MoreKey = Config.Bind("General", "More details key", new KeyboardShortcut(KeyCode.LeftAlt), "Hold to see more: weaknesses, drops, an item's weight and value, the prefab name.");
            ShowHint = Config.Bind("General", "Show the key hint", true, "Show the \"more details\" key in the corner of the panel when there's more to see.");
            ShowRaven = Config.Bind("General", "Show Hugin", true, "Hugin the raven peeks over the top of the panel, as if he's the one telling you.");
            Compact = Config.Bind("General", "Compact", false, "Only the icon, the name and the mod it comes from: no bars or details.");
            ShowVanilla = Config.Bind("Details", "Name the game for vanilla things", true, "Show \"Valheim\" as the source of the game's own things. Off: only modded things get a source line.");
            WeaknessIconsAlways = Config.Bind("Details", "Weakness icons always shown", true, "Show a creature's weakness icons all the time. Off: only while holding the more key, for the smallest panel.");
            BossBar = Config.Bind("Details", "Bosses use the boss bar", true, "No panel for bosses, since the game's boss bar is in the same spot; their weaknesses go under that bar as small icons instead.");
            ItemTooltips = Config.Bind("Details", "Mod name on item tooltips", true, "Add the mod an item comes from to the end of its tooltip, in the inventory, chests and crafting.");

            ShowCreatures = Config.Bind("Sections", "Creatures", true, "Behaviour, alerted, taming, tame names, saddles and breeding.");
            ShowPlants = Config.Bind("Sections", "Plants and pickables", true, "Growth, why a plant won't grow, ready to pick, when bushes grow back.");
            ShowProduction = Config.Bind("Sections", "Production", true, "Fires' fuel, smelters, kilns, fermenters, cooking stations and beehives.");
            ShowBase = Config.Bind("Sections", "Base", true, "Chests, crafting station levels, wards, beds, graves, portal tags and stands.");
            ShowTool = Config.Bind("Sections", "Tool needed", true, "Which tool a rock or tree needs (in red when you carry nothing that can break it).");
            ShowItems = Config.Bind("Sections", "Item details", true, "Items on the ground: can't go through portals, weight, value and stack size.");
            ShowWeaknesses = Config.Bind("Sections", "Weaknesses", true, "What a creature is weak to, resists or is immune to: a row of icons, and how much with the more key.");
            ShowDrops = Config.Bind("Sections", "Drops", true, "With the more key: what something drops, as icons.");

            ShowPrefab = Config.Bind("Details", "Show prefab name", false, "Show the internal prefab name, handy for console commands and mod configs.");
            ShowTerrain = Config.Bind("Details", "Show the ground", false, "Show a panel for the ground too (biome).");
            HideWhileBuilding = Config.Bind("Details", "Hide while building", true, "Hide the panel while a building piece is selected.");

            // Runs after all settings are bound and before the panel object and the patches exist.
            ModSource.Init();

            _panelObject = new GameObject("Hugin_Panel");
            // Keeps the panel alive across scene loads. It is not a child of the plugin's object,
            // so OnDestroy has to destroy it explicitly.
            DontDestroyOnLoad(_panelObject);
            _panelObject.AddComponent<Panel>();
            _panelObject.AddComponent<BossBar>();

            _harmony = new Harmony(Guid);
            // Applies every Harmony patch class declared in this assembly.
            _harmony.PatchAll(typeof(Plugin).Assembly);

            Logger.LogInfo("Hugin is watching.");
        }

        private void OnDestroy()
        {
            // The null checks cover an Awake that stopped early, before the Harmony instance or
            // the panel object was created.
            _harmony?.UnpatchAll(Guid);
            if (_panelObject != null) Destroy(_panelObject);
        }

        private void Update()
        {
            // Without a local player, for example in the main menu, neither the art preparation
            // nor the toggle key runs.
            if (Player.m_localPlayer == null) return;
            Ui.PrepareArt();

            // IsDown is true only on the frame the shortcut is pressed, so holding the key flips
            // the setting once rather than every frame.
            if (ToggleKey.Value.IsDown() && !IsTyping())
                ShowPanel.Value = !ShowPanel.Value;
        }

        // Don't eat the toggle key while the user is typing (chat, admin console, a map pin name).
        private static bool IsTyping()
        {
            // Each check covers one place where keys are typed: chat, the console, and the game's
            // text input dialog.
            if (Chat.instance != null && Chat.instance.HasFocus()) return true;
            if (Console.IsVisible()) return true;
            return TextInput.IsVisible();
        }
    }

    // Hugin, peeking over the panel, tilting his head towards it.
    internal static class Raven
    {
        /// <summary>
        /// A tilt lasts 0.45 seconds of unscaled time and peaks at 9 degrees halfway through.
        /// </summary>
        private const float TiltTime = 0.45f;
        private const float TiltAngle = 9f;

        private static Texture2D _texture;
        private static bool _loaded;
        /// <summary>
        /// Starting ten seconds in the past keeps the first frames still. At time 0, p is 10 /
        /// 0.45, about 22, which is outside the 0 to 1 window.
        /// </summary>
        private static float _tiltStart = -10f;

        private static Texture2D Texture
        {
            get
            {
                // The flag is set before the attempt, so a missing or undecodable picture is tried
                // once and Texture then stays null instead of reloading every frame.
                if (_loaded) return _texture;
                _loaded = true;
                try
                {
                    using (System.IO.Stream s = typeof(Raven).Assembly.GetManifestResourceStream("Hugin.raven.png"))
                    {
                        if (s == null) return null;
                        // The buffer is sized from the stream length, and a single Read fills it.
                        byte[] bytes = new byte[s.Length];
                        s.Read(bytes, 0, bytes.Length);
                        // The 2 by 2 size is only a starting point; LoadImage resizes the texture
                        // to the decoded image.
                        Texture2D t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        t.filterMode = FilterMode.Bilinear;
                        t.wrapMode = TextureWrapMode.Clamp;
                        // The texture is kept only if decoding reports success. Otherwise _texture
                        // stays null and Available is false.
                        if (LoadImage(t, bytes)) _texture = t;
                    }
                }
                catch (System.IO.IOException e)
                { Plugin.Log.LogWarning("Couldn't load Hugin's picture: " + e.Message); }
                return _texture;
            }
        }

        /// <summary>
        /// Touching this property triggers the one-time load.
        /// </summary>
        internal static bool Available { get { return Texture != null; } }

        // ImageConversion.LoadImage lives in its own module, so reach it by reflection rather
        // than take a reference.
        private static bool LoadImage(Texture2D tex, byte[] bytes)
        {
            // Type.GetType returns null when the module cannot be resolved. The null-conditional
            // calls then leave r null, and the method returns false.
            System.Type it = System.Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
            var m = it?.GetMethod("LoadImage", new System.Type[] { typeof(Texture2D), typeof(byte[]) });
            object r = m?.Invoke(null, new object[] { tex, bytes });
            // The type test also covers a null result, so any failure counts as "not loaded".
            return r is bool && (bool)r;
        }

        // Hovering over him: his head turns towards the panel, the raven way, and turns back.
        internal static void Curious() { _tiltStart = Time.unscaledTime; }

        internal static void Draw(Rect r)
        {
            Texture2D t = Texture;
            // OnGUI also runs for layout and input events. Drawing only on Repaint avoids doing
            // the work for events that draw nothing.
            if (t == null || Event.current.type != EventType.Repaint) return;
            // p is the fraction of the tilt elapsed. For example, 0.225 seconds after Curious
            // gives p = 0.5 and an angle of sin(π/2) × 9 = 9 degrees. From p = 1 onward the angle
            // is 0 and he sits upright.
            float p = (Time.unscaledTime - _tiltStart) / TiltTime;
            float angle = p >= 0f && p < 1f ? Mathf.Sin(p * Mathf.PI) * TiltAngle : 0f;
            Matrix4x4 old = GUI.matrix;
            // He turns around a point on his vertical centre line, EdgeAt of the way down the
            // drawn rectangle.
            Vector3 pivot = new Vector3(r.center.x, r.y + r.height * EdgeAt, 0f);
            // A point is first moved so the pivot sits at the origin, then rotated and moved back,
            // and finally transformed by whatever GUI matrix was already in place. The rotation
            // therefore composes with any existing scaling.
            GUI.matrix = old
                * Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one)
                * Matrix4x4.Translate(-pivot);
            GUI.DrawTexture(r, t, ScaleMode.StretchToFill, true);
            // Restoring the matrix keeps the rotation from leaking into the GUI drawn after him.
            GUI.matrix = old;
        }

        // The proportions of his picture. If his picture is a different shape, retouch these.
        internal const float Aspect = 145f / 232f;
        // The point he tilts around, at this fraction of his height.
        internal const float EdgeAt = 0.64f;
        // The tip of his beak at this fraction of his width.
        internal const float BeakTip = 0.96f;
    }
}
