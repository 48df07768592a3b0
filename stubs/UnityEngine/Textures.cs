// Stand-in for Unity's textures and sprites: real pixel buffers (pixel 0 is the bottom-left one),
// render targets, a blit that copies a uv slice, and sprites cut from a texture.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Pixels live in plain Color arrays that Blit, ReadPixels and GetPixels use directly, so Apply
    /// does nothing here, while Unity uploads them to the GPU.
    /// </summary>
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpritePackingRotation { None, FlipHorizontal, FlipVertical, Rotate180, Any = 15 }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        internal Color[] pixels;

        protected Texture(int width, int height) { Resize(width, height); }

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        // The nearest pixel to a uv point, clamped to the edges.
        internal Color Sample(float u, float v)
        {
            // Always the nearest pixel with clamped edges, whatever filterMode and wrapMode say,
            // where Unity filters and repeats as set.
            var x = Math.Min(width - 1, Math.Max(0, (int)Math.Floor(u * width)));
            var y = Math.Min(height - 1, Math.Max(0, (int)Math.Floor(v * height)));
            return pixels[y * width + x];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }
        /// <summary>
        /// Format, mipChain and linear are ignored in this stub, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : base(width, height) { }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, pixels.Length);
        public void Apply() { }

        public bool Reinitialize(int w, int h)
        {
            Resize(w, h);
            return true;
        }

        // Copies from the active render target into this texture.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            for (var y = 0; y < (int)source.height; y++)
                for (var x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height) { }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Always a new texture. Depth, format and read-write are ignored, where Unity pools
        /// temporaries and honours them.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            new RenderTexture(width, height);

        public static void ReleaseTemporary(RenderTexture temp) => Object.Destroy(temp);
    }

    public static class Graphics
    {
        // Fills dest with the source's uv slice that starts at offset and spans scale.
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            for (var y = 0; y < dest.height; y++)
                for (var x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.Sample(offset.x + scale.x * (x + 0.5f) / dest.width, offset.y + scale.y * (y + 0.5f) / dest.height);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2[] uv, vertices;
        public float pixelsPerUnit;
        // x left, y bottom, z right, w top, in pixels.
        public Vector4 border;
        public bool packed;
        public SpritePackingRotation packingRotation;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            var s = new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border };
            s.uv = new Vector2[4];
            s.vertices = new Vector2[4];
            for (var i = 0; i < 4; i++)
            {
                float fx = i % 2, fy = i / 2;
                s.uv[i] = new Vector2((rect.x + fx * rect.width) / texture.width, (rect.y + fy * rect.height) / texture.height);
                s.vertices[i] = new Vector2((fx - pivot.x) * rect.width / pixelsPerUnit, (fy - pivot.y) * rect.height / pixelsPerUnit);
            }
            return s;
        }
    }
}
