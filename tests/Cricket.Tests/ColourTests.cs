/*
 * Tests the kit Colour type: strings read as bytes or as fractions, the RGBA order of its array
 * for each constructor, hex output, clamping after a contrast tweak, and that GetContrast leaves
 * its argument as it was. The last test saves a one-pixel kit bitmap to a file and loads it back
 * as a Texture to check its byte order.
 */
using System.IO;
using Cricket.Main;
using Resources.Textures;
using SkiaSharp;
using Utility.Graphics;
using Xunit;

namespace Cricket.Tests
{
    public class ColourTests
    {
        [Fact]
        public void KitColoursReadAsBytesOrAsFractions()
        {
            // A part above 1 makes the string bytes; the asserts divide by 256 (128→0.5, 64→0.25),
            // and ToColor truncates back: 0.5×255=127.5→127, 0.25×255=63.75→63.
            var bytes = new Colour("128,0,64");
            Assert.Equal(0.5f, bytes.Red);
            Assert.Equal(0.25f, bytes.Blue);
            Assert.Equal(1.0f, bytes.Alpha);
            Assert.Equal(System.Drawing.Color.FromArgb(255, 127, 0, 63).ToArgb(), bytes.ToColor.ToArgb());
            // Here the parts stand as fractions, the fourth being alpha.
            var fractions = new Colour("0.5,1,0,0.5");
            Assert.Equal(1.0f, fractions.Green);
            Assert.Equal(0.5f, fractions.Alpha);
        }

        [Fact]
        public void ColourArrayIsRgbaForEveryConstructor()
        {
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 1.0f }, new Colour(0.1f, 0.2f, 0.3f, 1.0f).array);
            // The three-float constructor leaves alpha at 0, not 1.
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.0f }, new Colour(0.1f, 0.2f, 0.3f).array);
            Assert.Equal(new[] { 0.5f, 0.0f, 0.25f, 1.0f }, new Colour("128,0,64").array);
        }

        [Fact]
        public void HexOfWhiteIsFFFFFF()
        {
            Assert.Equal("FFFFFF", new Colour(1.0f, 1.0f, 1.0f, 1.0f).GetHex());
        }

        [Fact]
        public void TweakContrastOnALightColourClampsAtWhite()
        {
            // 0.9 pushed by a contrast of 20 passes 1 and is held at 1.
            var tweaked = Colour.Tweak(new Colour(0.9f, 0.9f, 0.9f, 1.0f), 0.0f, 0.0f, 20.0f);
            Assert.Equal(1.0f, tweaked.Red);
            Assert.Equal(1.0f, tweaked.Blue);
        }

        [Fact]
        public void ContrastOfAGreyLeavesTheGreyAsItWas()
        {
            var white = new Colour(1.0f, 1.0f, 1.0f, 1.0f);
            // The returned colour is ignored; only the argument is checked for change.
            Colour.GetContrast(white, false);
            Assert.Equal(1.0f, white.Red);
            Assert.Equal(1.0f, white.Blue);
        }

        [Fact]
        public void KitReadBackFromItsFileUploadsItsColoursAsRgba()
        {
            // A kit texture is built as Rgba8888 and saved; read back from its file, it is uploaded
            // as GL Rgba, so its bytes must be red, green, blue, alpha as built.
            TestGame.Start();
            string file = Game.WriteFolder + "kit_read_back.png";
            using (var kit = new SKBitmap(1, 1, SKColorType.Rgba8888, SKAlphaType.Opaque))
            {
                kit.SetPixel(0, 0, new SKColor(85, 138, 105));
                Bitmap.Save(kit, file);
            }
            var texture = new Texture(file, new TextureDescription());
            // The bitmap is opaque, so alpha reads 255; any other channel order would not start
            // with 85.
            Assert.Equal(new byte[] { 85, 138, 105, 255 }, texture.Bitmap.Bytes);
            texture.Dispose();
            File.Delete(file);
        }
    }
}
