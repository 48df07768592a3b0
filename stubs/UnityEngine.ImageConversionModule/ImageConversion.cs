// Stand-in for Unity's image-conversion module: decodes a PNG or JPEG into a texture, which takes the
// picture's size. The decoding is StbImageSharp's.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            tex.Reinitialize(image.Width, image.Height);
            var pixels = new Color[image.Width * image.Height];
            // The picture's rows run top to bottom, a texture's bottom to top.
            for (var y = 0; y < image.Height; y++)
                for (var x = 0; x < image.Width; x++)
                {
                    var i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    var d = image.Data;
                    pixels[y * image.Width + x] = new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
                }
            tex.SetPixels(pixels);
            tex.Apply();
            return true;
        }
    }
}
