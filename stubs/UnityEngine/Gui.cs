// Stand-in for Unity's immediate-mode GUI. The renderer is not rebuilt: each drawing call is kept in
// GUI.Drawn, with its rectangle in screen pixels after GUI.matrix and the open groups, so a host can
// print or read what a frame drew.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { background = other.normal.background };
            border = other.border;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            richText = other.richText;
            alignment = other.alignment;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }

        // Every character advances half the font size; rich-text tags take no room.
        public Vector2 CalcSize(GUIContent content)
        {
            var text = content.text ?? "";
            if (richText) text = Regex.Replace(text, "</?(b|i|color|size)(=[^>]*)?>", "");
            float size = fontSize > 0 ? fontSize : 13;
            return new Vector2(text.Length * size * 0.5f, size * 1.3f);
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        // One drawing call: its text or texture, where it landed on the screen, and in what colour.
        public class Drawing
        {
            public Rect rect, texCoords;
            public string text;
            public Texture texture;
            public GUIStyle style;
            public Color color;
        }

        public static readonly List<Drawing> Drawn = new List<Drawing>();
        private static readonly Stack<Vector2> Groups = new Stack<Vector2>();

        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        internal static void BeginFrame()
        {
            Drawn.Clear();
            Groups.Clear();
            matrix = Matrix4x4.identity;
            color = Color.white;
        }

        /// <summary>
        /// Only the text is recorded, even when the style has a background, which Unity's label
        /// also draws.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Draw(position, text, null, style, default);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Draw(position, content.text, style.normal.background, style, default);
        /// <summary>
        /// The scale mode is ignored and the texture recorded as filling the rectangle; in Unity
        /// ScaleToFit and ScaleAndCrop keep its aspect ratio.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill, bool alphaBlend = true) =>
            Draw(position, null, image, null, new Rect(0f, 0f, 1f, 1f));
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => Draw(position, null, image, null, texCoords);

        /// <summary>
        /// A group only shifts what is drawn inside it; unlike Unity, it clips nothing to its
        /// rectangle.
        /// </summary>
        public static void BeginGroup(Rect position)
        {
            var o = Groups.Count > 0 ? Groups.Peek() : Vector2.zero;
            Groups.Push(new Vector2(o.x + position.x, o.y + position.y));
        }

        public static void EndGroup() => Groups.Pop();

        private static void Draw(Rect r, string text, Texture texture, GUIStyle style, Rect texCoords)
        {
            var o = Groups.Count > 0 ? Groups.Peek() : Vector2.zero;
            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax) })
            {
                Vector2 p = matrix.MultiplyPoint(corner + o);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            Drawn.Add(new Drawing { rect = Rect.MinMaxRect(min.x, min.y, max.x, max.y), text = text, texture = texture, style = style, color = color, texCoords = texCoords });
        }
    }
}
