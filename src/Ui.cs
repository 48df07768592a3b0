using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using UnityEngine;

namespace Hugin
{
    // Where text sits inside its panel.
    internal enum Anchor { Left, Centre, Right }

    internal static class ModInfo
    {
        /// <summary>
        /// A const can be used inside attribute arguments.
        /// </summary>
        public const string Version = "1.0.0";
    }

    /// <summary>
    /// The panel's look: the skin and its text styles, drawing at the UI scale, and the frames cut
    /// from the game's own UI sprites, or plain ones where those can't be had.
    /// </summary>
    internal static class Ui
    {
        // The game's sprites the panel, the icon slot and the key cap are cut from.
        private const string PanelSprite = "woodpanel_trophys";
        private const string SlotFrame = "item_background";
        private const string SlotCutout = "item_background_sunken";
        private const string KeySprite = "button";

        internal static readonly GUISkin Skin = new GUISkin();
        internal static readonly GUIStyle Text = new GUIStyle { fontSize = 17, richText = true };
        internal static readonly GUIStyle Small = new GUIStyle { fontSize = 14, richText = true };
        internal static readonly GUIStyle SmallCenter = new GUIStyle(Small) { alignment = TextAnchor.MiddleCenter };

        private static readonly GUIStyle SlotStyle = new GUIStyle();
        private static readonly GUIStyle KeyStyle = new GUIStyle(SmallCenter) { fontSize = 12 };
        private static Texture2D _track, _fill, _line;
        private static bool _prepared;

        /// <summary>
        /// Scales the GUI so one unit is a pixel of a 1080-tall screen times the UI scale, the same
        /// scale BossBar.ToGui divides by. Returns the matrix to restore.
        /// </summary>
        internal static Matrix4x4 BeginScaled(out float screenW, out float screenH)
        {
            Matrix4x4 old = GUI.matrix;
            float scale = Screen.height / 1080f * Plugin.UiScale.Value;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            screenW = Screen.width / scale;
            screenH = Screen.height / scale;
            return old;
        }

        internal static float LineWidth(string text, GUIStyle style) => style.CalcSize(new GUIContent(text)).x;

        internal static void Label(Rect r, string text, GUIStyle style) => GUI.Label(r, text, style);

        internal static void Panel(Rect r) => GUI.Box(r, GUIContent.none, Skin.box);

        internal static void Slot(Rect r) => GUI.Box(r, GUIContent.none, SlotStyle);

        // Only the sprite's own slice of its texture; a sprite that can't be sliced is drawn whole.
        internal static void Icon(Rect r, Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return;
            if (GameArt.UvRect(sprite, out Rect uv)) GUI.DrawTextureWithTexCoords(r, sprite.texture, uv);
            else GUI.DrawTexture(r, sprite.texture);
        }

        // The track, then the filled part of its width in the colour, faded with the panel.
        internal static void Bar(Rect track, float fraction, Color color)
        {
            GUI.DrawTexture(track, _track);
            Color old = GUI.color;
            GUI.color = new Color(color.r, color.g, color.b, color.a * old.a);
            GUI.DrawTexture(new Rect(track.x, track.y, track.width * Mathf.Clamp01(fraction), track.height), _fill);
            GUI.color = old;
        }

        internal static void Divider(float x, float y, float width) => GUI.DrawTexture(new Rect(x, y, width, 1f), _line);

        // The name on the key cap: LeftAlt reads "Alt", and any modifiers come before the key.
        internal static string KeyName(KeyboardShortcut key) =>
            string.Join("+", key.Modifiers.Concat(new[] { key.MainKey }).Select(ShortName));

        private static string ShortName(KeyCode key)
        {
            string name = key.ToString();
            if (key < KeyCode.RightShift || key > KeyCode.LeftAlt) return name;
            return name.Replace("Left", "").Replace("Right", "").Replace("Control", "Ctrl");
        }

        internal static float KeycapWidth(string text) => LineWidth(text, KeyStyle) + 10f;

        internal static void Keycap(Rect r, string text) => GUI.Box(r, new GUIContent(text), KeyStyle);

        internal static string StripColor(string text) => Regex.Replace(text, "</?color[^>]*>", "");

        /// <summary>
        /// The first call, once in the world, cuts the frames from the game's UI sprites; where a
        /// sprite is missing or can't be cut out, a flat colour of our own stands in. Later calls
        /// return at once.
        /// </summary>
        internal static void PrepareArt()
        {
            if (_prepared) return;
            _prepared = true;
            _track = Plain(new Color(0f, 0f, 0f, 0.5f));
            _fill = Plain(Color.white);
            _line = Plain(new Color(1f, 1f, 1f, 0.25f));
            Dress(Skin.box, GameArt.Copy(PanelSprite, out RectOffset border), border, new Color(0.12f, 0.1f, 0.08f, 0.85f));
            Texture2D frame = GameArt.Copy(SlotFrame, out border);
            // The sunken cutout is drawn over the frame, so the icon sits in a hollow.
            Dress(SlotStyle, GameArt.Composite(frame, GameArt.Copy(SlotCutout, out _)) ?? frame, border, new Color(0f, 0f, 0f, 0.45f));
            Dress(KeyStyle, GameArt.Copy(KeySprite, out border), border, new Color(0.75f, 0.72f, 0.65f, 0.9f));
        }

        private static void Dress(GUIStyle style, Texture2D art, RectOffset border, Color plain)
        {
            style.normal.background = art != null ? art : Plain(plain);
            style.border = art != null ? border : new RectOffset();
        }

        private static Texture2D Plain(Color color)
        {
            var texture = new Texture2D(1, 1) { name = "Hugin_plain", hideFlags = HideFlags.HideAndDontSave };
            texture.SetPixels(new[] { color });
            texture.Apply();
            return texture;
        }
    }
}
