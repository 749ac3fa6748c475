using Utility.Graphics;
using Xunit;

namespace Cricket.Tests
{
    public class ColourTests
    {
        [Fact]
        public void KitColoursReadAsBytesOrAsFractions()
        {
            var bytes = new Colour("128,0,64");
            Assert.Equal(0.5f, bytes.Red);
            Assert.Equal(0.25f, bytes.Blue);
            Assert.Equal(1.0f, bytes.Alpha);
            Assert.Equal(System.Drawing.Color.FromArgb(255, 127, 0, 63).ToArgb(), bytes.ToColor.ToArgb());
            var fractions = new Colour("0.5,1,0,0.5");
            Assert.Equal(1.0f, fractions.Green);
            Assert.Equal(0.5f, fractions.Alpha);
        }
    }
}
