using System.IO;
using Cricket.Main;
using Cricket.Utility;
using Xunit;

namespace Cricket.Tests
{
    public class FastFileReaderTests
    {
        [Fact]
        public void ReadsSaveLinesAndRawMapCharacters()
        {
            // A save writes lines, then map bytes as single chars (GameInstance.MatchStateSerialization.cs),
            // which the loader reads back with Read() (GameInstance.MatchStateReadingAndPowerplays.cs).
            string path = Path.Combine(Path.GetTempPath(), "ffr_save_test.sv");
            using (StreamWriter w = new StreamWriter(path))
            {
                w.WriteLine("VER3.018");
                w.Write("2\r\n");
                w.Write((char)200);
                w.Write((char)7);
                w.WriteLine("");
            }
            FastFileReader r = new FastFileReader(path);
            Assert.Equal("VER3.018", r.ReadLine());
            Assert.Equal(2, int.Parse(r.ReadLine()));
            Assert.Equal(200, (byte)r.Read());
            Assert.Equal(7, (byte)r.Read());
            Assert.Equal("", r.ReadLine());
            Assert.True(r.EndOfStream);
            r.Close();
            File.Delete(path);
        }

        [Fact]
        public void ReadsADataFileFoundTheWayTheGameLooksItUp()
        {
            // A file of the same name in the write folder stands in for the packaged asset.
            TestGame.Start();
            string name = "ffr_lookup_test.bdb";
            File.WriteAllText(Game.WriteFolder + name, "Australia\nIndia\n");
            using (FastFileReader r = new FastFileReader(Game.Asset("data" + Game.PATH_SEPARATOR + name)))
            {
                Assert.Equal("Australia", r.ReadLine());
                Assert.Equal("India", r.ReadLine());
                Assert.True(r.EndOfStream);
            }
            File.Delete(Game.WriteFolder + name);
        }
    }
}
