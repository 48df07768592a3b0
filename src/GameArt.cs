using System.Collections.Generic;
using UnityEngine;

namespace Hugin
{
    /// <summary>
    /// Borrows Valheim's own UI graphics, looked up by sprite name. A sprite that can't be
    /// found or cut out cleanly yields null, and the caller falls back to its own art.
    /// </summary>
    internal static class GameArt
    {
        /// <summary>
        /// Filled on the first lookup and never refreshed, so sprites loaded after that call are
        /// never found.
        /// </summary>
        private static Dictionary<string, Sprite> _sprites;

        internal static Sprite Find(string name)
        {
            if (_sprites == null)
            {
                _sprites = new Dictionary<string, Sprite>();
                foreach (var s in Resources.FindObjectsOfTypeAll<Sprite>())
                    if (s != null && !_sprites.ContainsKey(s.name)) _sprites[s.name] = s;
            }
            // A cached sprite that Unity has since destroyed compares equal to null, so it comes
            // back as null rather than as a dead object.
            return _sprites.TryGetValue(name, out var sprite) && sprite != null ? sprite : null;
        }

        /// <summary>
        /// A sprite sometimes sits in a large atlas with other art packed around it. Render just
        /// that slice rather than the whole texture - otherwise we'd paint someone else's pixels.
        /// </summary>
        internal static bool UvRect(Sprite sprite, out Rect uv)
        {
            uv = default;
            if (sprite == null) return false;
            // A cached empty rect marks a sprite already judged unusable, so it fails without
            // being measured again.
            if (UvCache.TryGetValue(sprite, out uv)) return uv.width > 0f;

            var ok = ComputeUvRect(sprite, out uv);
            // Unusable sprites are remembered as an empty rect. If the cache ever does tip over
            // its ceiling, forgetting it all costs one recomputation each.
            if (UvCache.Count > 512) UvCache.Clear();
            // Failures are stored as a zero-width rect, which the lookup above reads as false.
            UvCache[sprite] = ok ? uv : default;
            return ok;
        }

        private static bool ComputeUvRect(Sprite sprite, out Rect uv)
        {
            uv = default;
            if (sprite == null || sprite.texture == null) return false;
            // Packed-and-rotated sprites aren't one rectangle of uv space. Packed alone is
            // normal for game UI, so that alone doesn't rule a sprite out.
            if (sprite.packed && sprite.packingRotation != SpritePackingRotation.None) return false;
            var uvs = sprite.uv;
            if (uvs == null || uvs.Length == 0) return false;

            var min = uvs[0];
            var max = uvs[0];
            foreach (var p in uvs)
            {
                // The uv bounding box covers every vertex; for a sprite whose slice is a plain
                // rectangle this is exactly that slice.
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            uv = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            return uv.width > 0f && uv.height > 0f;
        }

        /// <summary>
        /// A geometry that only partly fills its own rect means the rest of the rect was trimmed
        /// away, and the uv slice wouldn't match the sprite's full size.
        /// </summary>
        private static bool CoversRect(Sprite sprite)
        {
            var verts = sprite.vertices;
            if (verts == null || verts.Length == 0) return false;
            var min = verts[0];
            var max = verts[0];
            foreach (var v in verts)
            {
                min = Vector2.Min(min, v);
                max = Vector2.Max(max, v);
            }
            // Vertex positions are in world units, so multiplying by pixels per unit brings them
            // back to pixels for comparison with the rect.
            var size = (max - min) * sprite.pixelsPerUnit;
            // Allows up to 1.5 pixels of rounding either way; a sprite with trimmed transparent
            // edges falls well outside that.
            return Mathf.Abs(size.x - sprite.rect.width) <= 1.5f
                && Mathf.Abs(size.y - sprite.rect.height) <= 1.5f;
        }

        /// <summary>
        /// The sprite's exact slice, as its own texture, with the 9-slice border that came with
        /// it. Null if the sprite is missing or can't be cut out cleanly - the caller will have
        /// its own plain frame for that.
        /// </summary>
        internal static Texture2D Copy(string name, out RectOffset border)
        {
            border = null;
            var sprite = Find(name);
            if (sprite == null || !UvRect(sprite, out var uv) || !CoversRect(sprite)) return null;

            var w = Mathf.RoundToInt(sprite.rect.width);
            var h = Mathf.RoundToInt(sprite.rect.height);
            // The active render target is saved so the finally block can hand it back to whatever
            // was drawing before.
            var previous = RenderTexture.active;
            var temporary = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            try
            {
                // Scale and offset map the destination onto just the sprite's uv slice, e.g. a
                // slice at (0.25, 0.5) sized 0.1 by 0.2 fills the whole temporary texture.
                Graphics.Blit(sprite.texture, temporary,
                    new Vector2(uv.width, uv.height), new Vector2(uv.x, uv.y));
                // ReadPixels reads from the active render texture, so the blit target has to be
                // made active before reading.
                RenderTexture.active = temporary;

                var texture = new Texture2D(w, h, TextureFormat.RGBA32, false, false)
                {
                    name = "Hugin_" + name,
                    wrapMode = TextureWrapMode.Clamp,
                    hideFlags = HideFlags.HideAndDontSave,
                };
                texture.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                texture.Apply();

                var b = sprite.border; // x left, y bottom, z right, w top
                // RectOffset takes left, right, top, bottom, so z and w are swapped in from the
                // sprite's x, y, z, w order.
                border = new RectOffset(Mathf.RoundToInt(b.x), Mathf.RoundToInt(b.z),
                    Mathf.RoundToInt(b.w), Mathf.RoundToInt(b.y));
                return texture;
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[Hugin] Couldn't copy UI sprite " + name + ": " + e.Message);
                return null;
            }
            finally
            {
                // Runs on success and on failure alike, so the temporary texture is always
                // released and the previous target restored.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temporary);
            }
        }

        /// <summary>
        /// A texture drawn over another by its own alpha - how an icon's cutout shows through
        /// to the frame behind it. Null means either is missing or the two don't line up.
        /// </summary>
        internal static Texture2D Composite(Texture2D bottom, Texture2D top)
        {
            if (bottom == null || top == null
                || bottom.width != top.width || bottom.height != top.height) return null;

            var under = bottom.GetPixels();
            var over = top.GetPixels();
            for (var i = 0; i < under.Length; i++)
            {
                // The top texture's alpha decides the mix: 0 keeps the bottom pixel, 1 replaces
                // it, 0.5 averages the two.
                var a = over[i].a;
                under[i] = new Color(
                    Mathf.Lerp(under[i].r, over[i].r, a),
                    Mathf.Lerp(under[i].g, over[i].g, a),
                    Mathf.Lerp(under[i].b, over[i].b, a),
                    Mathf.Max(under[i].a, a));
            }

            var texture = new Texture2D(bottom.width, bottom.height, TextureFormat.RGBA32, false, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave,
            };
            texture.SetPixels(under);
            texture.Apply();
            return texture;
        }

        private static readonly Dictionary<Sprite, Rect> UvCache = new Dictionary<Sprite, Rect>();
    }
}
