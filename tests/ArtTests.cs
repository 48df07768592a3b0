/*
 * Builds a small atlas of coloured blocks, cuts named sprites from it, then looks at an item and
 * checks that the panel background, the item slot and the key cap drawn on screen come from those
 * sprites. Where a sprite can't be cut, a plain texture is expected instead.
 */
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Hugin.Tests
{
    public class ArtTests : HostTest
    {
        [Fact]
        public void PanelSlotAndKeyCapAreCutFromTheGamesSprites_OrPlainWhereOneCantBe()
        {
            // The art is made once a process: forget it, so this test's sprites are the ones found.
            Traverse.Create(typeof(Ui)).Field("_prepared").SetValue(false);
            Traverse.Create(typeof(GameArt)).Field("_sprites").SetValue(null);
            Color red = new Color(1f, 0f, 0f), blue = new Color(0f, 0f, 1f), green = new Color(0f, 1f, 0f);
            var atlas = new Texture2D(64, 32);
            var pixels = atlas.GetPixels();
            for (var i = 0; i < pixels.Length; i++)
            {
                // Pixels run row by row, 64 wide. Columns 0–31 are red and 32–47 blue. In 48–63
                // only the square x 52–59, y 4–11 is green and the rest is clear, so each cut
                // below carries a colour that shows where its pixels came from.
                int x = i % 64, y = i / 64;
                pixels[i] = x < 32 ? red : x < 48 ? blue : x >= 52 && x < 60 && y >= 4 && y < 12 ? green : Color.clear;
            }
            atlas.SetPixels(pixels);
            Sprite Cut(string name, float x, float size, Vector4 border = default)
            {
                var s = Sprite.Create(atlas, new Rect(x, 0f, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, border);
                s.name = name;
                return s;
            }
            // Unity's sprite border order is left, bottom, right, top, so the skin's box border is
            // expected as left 4, right 2, top 1, bottom 3.
            Cut("woodpanel_trophys", 0f, 32f, new Vector4(4f, 3f, 2f, 1f));
            Cut("item_background", 32f, 16f);
            Cut("item_background_sunken", 48f, 16f);
            var key = Cut("button", 0f, 16f);
            // Packed and rotated 180°, this sprite is the case the test expects to end on the
            // plain texture for the Alt key cap.
            key.packed = true;
            key.packingRotation = SpritePackingRotation.Rotate180;

            Game();
            var go = Thing("Wood", typeof(ItemDrop));
            go.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { Cut("icon", 32f, 16f) };
            Look(go);

            var panel = Ui.Skin.box;
            Assert.Equal("Hugin_woodpanel_trophys", panel.normal.background.name);
            Assert.Equal(red, panel.normal.background.GetPixels()[32 * 32 - 1]);
            Assert.Equal((4, 2, 1, 3), (panel.border.left, panel.border.right, panel.border.top, panel.border.bottom));
            // The slot is the drawing 16 pixels wide. Its corner must show item_background's blue
            // and its centre (8, 8) the sunken sprite's green square, which lies at local x 4–11,
            // y 4–11.
            var slot = (Texture2D)GUI.Drawn.Find(d => d.texture != null && d.texture.width == 16).texture;
            Assert.Equal(blue, slot.GetPixels()[0]);
            Assert.Equal(green, slot.GetPixels()[8 * 16 + 8]);
            Assert.Equal("Hugin_plain", GUI.Drawn.Find(d => d.text == "Alt").texture.name);
            // The icon is drawn straight from the atlas: x 32/64 = 0.5, y 0, width 16/64 = 0.25,
            // height 16/32 = 0.5.
            Assert.Equal(new Rect(0.5f, 0f, 0.25f, 0.5f), GUI.Drawn.Find(d => d.texture == atlas).texCoords);
        }
    }
}
