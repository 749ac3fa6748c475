using System.IO;
using Resources.Sprites;
using Resources.Textures;
using Xunit;

namespace Cricket.Tests
{
    public class SpritesheetTests
    {
        // A texture name holding "|" is not loaded, so no GL context is needed. Sheets write
        // paths with "\", read back as "/".
        const string Sheet =
            "<spritesheet name=\"testsheet\">\n" +
            "\t<sprite name=\"gui\">\n" +
            "\t\t<texture name=\"textures\\test|sheet.png\">\n" +
            "\t\t\t<transparent>128,128,128</transparent>\n" +
            "\t\t</texture>\n" +
            "\t\t<animation name=\"marker\">\n" +
            "\t\t\t<frame>\n\t\t\t\t<x>10</x>\n\t\t\t\t<y>5</y>\n\t\t\t\t<w>32</w>\n\t\t\t\t<h>20</h>\n\t\t\t</frame>\n" +
            "\t\t</animation>\n" +
            "\t\t<animation name=\"gen_button_ok(8,4)\">\n" +
            "\t\t\t<frame><x>0</x><y>0</y><w>40</w><h>20</h></frame>\n" +
            "\t\t</animation>\n" +
            "\t</sprite>\n" +
            "</spritesheet>\n";

        [Fact]
        public void SheetIsParsedFoundByItsNameAndDroppedByItsPath()
        {
            // The application context and write folder the host would set up.
            TestGame.Start();
            string path = Path.Combine(Path.GetTempPath(), "set_test.ss");
            File.WriteAllText(path, Sheet);

            SpritesheetManager.Instance.AddSpriteSheet(path);
            Spritesheet sheet = SpritesheetManager.Instance.GetSpriteSheet("testsheet");
            Assert.NotNull(sheet);
            SpriteFrame marker = sheet.Sprites["gui"].Animations["marker"].Frames[0];
            Assert.Equal(10, marker.X1);
            Assert.Equal(42, marker.X2);
            Assert.Equal(25, marker.Y2);
            Assert.Equal(128 / 255f, sheet.TextureDescription.Transparent.Red, 3);

            // A generated button is cut into nine pieces around corners of the size its name gives.
            SpriteFrame corner = sheet.Sprites["gui"].Animations["ok_topleft"].Frames[0];
            Assert.Equal(8, corner.X2);
            Assert.Equal(4, corner.Y2);
            Assert.True(sheet.Sprites["gui"].Animations.ContainsKey("ok_middle"));
            Assert.Same(TextureManager.Instance.GetTexture("textures\\test|sheet.png"), marker.texture);

            SpritesheetManager.Instance.RemoveSpriteSheet(path);
            Assert.False(SpritesheetManager.Instance.FindSpriteSheet("testsheet"));
            Assert.False(TextureManager.Instance.FindTexture("textures/test|sheet.png"));
            File.Delete(path);
        }
    }
}
