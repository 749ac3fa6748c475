/*
 * Checks the game's table managers in three ways: a shipped file is loaded and queried, a table is
 * saved under Game.WriteFolder and loaded back, or a scratch file in the temp folder is loaded.
 * The managers are shared Instance singletons, so each test loads the table it checks before
 * querying it. Saved and scratch files get a random GUID name and are deleted once loaded. The
 * constructor runs TestGame.Start before every test, because xUnit builds a new class instance for
 * each test method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;
using Cricket.Utility.Maths;
using Xunit;

namespace Cricket.Tests
{
    public class DataManagerTests
    {
        public DataManagerTests()
        {
            // Runs before every test method, since xUnit creates one instance of the class per
            // test.
            TestGame.Start();
        }

        private static string Scratch(string text)
        {
            // The GUID in "N" form (32 hex digits, no dashes) keeps repeated or parallel runs from
            // sharing a file. The caller must delete the file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bdb");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ShippedTablesLoad()
        {
            // Every shipped table is loaded before any check, because the asserts below query
            // several managers. A throw from any Load fails the test.
            SeriesDescriptionManager.Instance.Load(TestGame.Shipped("data/series.bdb"));
            PitchDescriptionManager.Instance.Load(TestGame.Shipped("data/pitches.bdb"));
            ShotDescriptionManager.Instance.Load(TestGame.Shipped("data/shots.bdb"));
            FieldSettingManager.Instance.Load(TestGame.Shipped("data/fields.bdb"));
            UmpireManager.Instance.Load(TestGame.Shipped("data/umpires.bdb"));
            DomesticManager.Instance.Load(TestGame.Shipped("data/domestic.bdb"));
            EquipmentDescriptionManager.Instance.Load(TestGame.Shipped("equipment.bdb"));
            SponsorshipDescriptionManager.Instance.Load(TestGame.Shipped("data/sponsors.bdb"));
            RegionalDescriptionManager.Instance.Load(TestGame.Shipped("data/regional.bdb"));
            InjuryDescriptionManager.Instance.Load(TestGame.Shipped("data/injuries.bdb"));
            CameraConfigManager.Instance.Load(TestGame.Shipped("camera.cfg"));
            SettingsManager.Instance.Load(TestGame.Shipped("settings.cfg"));

            // Every shot the batting code knows (BattingAux.KNOWN_SHOTS) has a description.
            foreach (string shot in new[] { "defense_back", "drive_off", "drive_straight", "drive_on", "drive_off_back", "drive_straight_back", "drive_on_back", "cut", "upper_cut", "late_cut", "square_drive", "defense_front", "pull", "hook", "sweep", "reverse_sweep", "leg_glance" })
                Assert.True(ShotDescriptionManager.Instance.ShotList.ContainsKey(shot), shot);
            // The kit a new player is given (PlayerDescription.AddEquipment) is in the shop list.
            Assert.NotNull(EquipmentDescriptionManager.Instance.GetEquipmentByName("Gonn & Moare Purist Pro"));
            // Looks this item up by name and checks that it was filed as a bat.
            Assert.Equal(EquipmentDescription.EQUIPMENT_TYPE.bat, EquipmentDescriptionManager.Instance.GetEquipmentByName("Koukaborra Kahuna Prodigy 40 Junior").Type);
            // A known team code yields a venue collection, while an unknown code yields null
            // rather than throwing.
            Assert.NotNull(PitchDescriptionManager.Instance.GetVenuesByTeam("RSA"));
            Assert.Null(PitchDescriptionManager.Instance.GetVenuesByTeam("XYZ"));
            // The shipped series file holds exactly two series, so adding one to it means updating
            // this count.
            Assert.Equal(2, SeriesDescriptionManager.Instance.Series.Count);
            Assert.Equal(new[] { "League", "Final" }, DomesticManager.Instance.DomesticList["Coastal Cup"].StageSequence);
            // Past the country's top tier the top tier's names are used; domestic team keys follow them.
            Assert.Equal("Northern Harbour Hawks", RegionalDescriptionManager.Instance.GenerateTeamNames("Australia", 5, 1)["Northern"]);
            // Element 1 of Australia's currency entry must be 1.5; it is cast to float before the
            // comparison.
            Assert.Equal(1.5f, (float)RegionalDescriptionManager.Instance.currency["Australia"][1]);
            Assert.True(CameraConfigManager.Instance.List.Count > 1);
            // The first shipped preset holds nine fielder positions.
            Assert.Equal(9, FieldSettingManager.Instance.List[0].Position.Count);
        }

        [Fact]
        public void FieldPresetsSaveAndLoadBack()
        {
            FieldSettingManager fields = FieldSettingManager.Instance;
            fields.Load(TestGame.Shipped("data/fields.bdb"));
            FieldSetting fs = new FieldSetting();
            // The number in the name is the list's count before this preset is added, so it does
            // not clash with the shipped presets.
            fs.Name = "USER-DEFINED" + fields.List.Count;
            fs.Position.Add(new Vector3D(-45.5f, 0.25f, 0));
            fields.List.Add(fs);

            string name = Guid.NewGuid().ToString("N") + ".bdb";
            // Save takes a bare file name, and the file is written into Game.WriteFolder, which is
            // the folder the deletion below targets.
            fields.Save(name);
            // The in-memory first position is overwritten so that the named reload below can be
            // seen to restore it.
            fields.List[0].Position[0] = new Vector3D(1, 1, 0);
            // Loading with the first preset's name brings that preset back from the saved file.
            // Its X returns to 260 rather than the 1 set above.
            fields.Load(name, fields.List[0].Name);
            Assert.Equal(260f, fields.List[0].Position[0].X);

            // The list is cleared first, so the full load must rebuild it from the saved file
            // alone. The user-defined preset should come back last.
            fields.List.Clear();
            fields.Load(name);
            File.Delete(Game.WriteFolder + name);
            Assert.Equal(fs.Name, fields.List[fields.List.Count - 1].Name);
            Assert.Equal(-45.5f, fields.List[fields.List.Count - 1].Position[0].X);
            // The named-position table, keyed by position name, is filled by the same load.
            Assert.Equal(new float[] { 260, 0.16f, 0.6f, 1.0f }, fields.Position["1st slip"]);
        }

        [Fact]
        public void SponsorGearIsSavedWithTheShopList()
        {
            EquipmentDescriptionManager eq = EquipmentDescriptionManager.Instance;
            eq.Load(TestGame.Shipped("equipment.bdb"));
            // A fresh dictionary replaces the spa category, so the added item is the only entry in
            // it.
            eq.List[EquipmentDescription.EQUIPMENT_TYPE.spa] = new Dictionary<string, EquipmentDescription>();
            // A Cost of -1 and a Modifier of 0.75 check that negative and fractional values
            // survive the write and the read.
            eq.List[EquipmentDescription.EQUIPMENT_TYPE.spa].Add("Fizzco OAK Spa Treatment", new EquipmentDescription() { Name = "Fizzco OAK Spa Treatment", Type = EquipmentDescription.EQUIPMENT_TYPE.spa, Cost = -1, Modifier = 0.75f });

            string name = Guid.NewGuid().ToString("N") + ".bdb";
            eq.Save(name);
            // Reads back what Save just wrote, using the same singleton.
            eq.Load(name);
            File.Delete(Game.WriteFolder + name);
            Assert.Equal(-1, eq.GetEquipmentByName("Fizzco OAK Spa Treatment").Cost);
            Assert.Equal(0.75f, eq.GetEquipmentByName("Fizzco OAK Spa Treatment").Modifier);
            // A shipped bat's cost shows that the rest of the shop list was written as well, not
            // only the added category.
            Assert.Equal(1200, eq.List[EquipmentDescription.EQUIPMENT_TYPE.bat]["Groy Legend Max"].Cost);
        }

        [Fact]
        public void SettingsOutliveTheSession()
        {
            string name = Guid.NewGuid().ToString("N") + ".cfg";
            // The shipped settings are copied into the write folder under a random name. The
            // updates below are written to that copy, so the shipped file is left as it is.
            File.Copy(TestGame.Shipped("settings.cfg"), Game.WriteFolder + name);
            SettingsManager.Instance.Load(name);
            // The copied file does not start with this setting set to true.
            Assert.False(SettingsManager.Instance.SettingIs("loaded-stats", "true"));
            // UpdateSetting writes through to the loaded file: the reload below sees the value
            // without any save call.
            SettingsManager.Instance.UpdateSetting("loaded-stats", "true");

            SettingsManager.Instance.Load(name);
            Assert.True(SettingsManager.Instance.SettingIs("loaded-stats", "true"));
            // A setting that was never touched survives the reload unchanged.
            Assert.True(SettingsManager.Instance.SettingIs("skip-swipe", "false"));

            // Clearing (RESET TUTORIALS) forgets the tutorials seen and keeps the database steps done.
            SettingsManager.Instance.UpdateSetting("tutorial-bowl-seam", "true");
            // A reload follows Clear so that the asserts read what ended up in the file, not just
            // what is in memory.
            SettingsManager.Instance.Clear();
            SettingsManager.Instance.Load(name);
            File.Delete(Game.WriteFolder + name);
            Assert.False(SettingsManager.Instance.SettingIs("tutorial-bowl-seam", "true"));
            Assert.True(SettingsManager.Instance.SettingIs("loaded-stats", "true"));
        }

        [Fact]
        public void MalformedRecordStopsTheLoad()
        {
            // A bad number throws, so the staged loader's catch sends it back to the asset check.
            string path = Scratch("Umpire One\nAustralia\n3\nthree\n4\n2\n2\n1\n0\n0\n0\n0\n0\n7\n");
            // The word "three" sits where a number is read, so Load throws FormatException.
            Assert.Throws<FormatException>(() => UmpireManager.Instance.Load(path));
            // Reached only if the throw happened, because Assert.Throws throws when nothing is
            // thrown.
            File.Delete(path);
        }

        /// <summary>An innings of team1 against team2 with the runs given, nothing else set.</summary>
        static InningStatistics Innings(string team1, string team2, int runs)
        {
            // GetUninitializedObject builds the innings without running any constructor, so every
            // field left unset stays zero or null. Only the two team names and the runs are filled
            // in.
            InningStatistics inning = (InningStatistics)RuntimeHelpers.GetUninitializedObject(typeof(InningStatistics));
            inning.Team1 = team1;
            inning.Team2 = team2;
            inning.Runs = runs;
            return inning;
        }

        [Fact]
        public void DomesticPointsRules()
        {
            string path = Scratch("Test League\nAUS\nT20\nnone\n4\n2\n3\n1\n2\nHawks\nSharks\n3\n" +
                "W:>,R,-1,150:1\nDL:<,R,-1,100:-1\nA:>,R,0,0:*,0.01,R-1\n" +
                "1\nLeague\n0\n1\nA\n1\nHawks\nSharks\n");
            // The file is deleted straight after loading, because the parsed table stays in the
            // manager.
            DomesticManager.Instance.Load(path);
            File.Delete(path);
            Domestic d = DomesticManager.Instance.DomesticList["Test League"];

            // CalculatePrimary takes a side and the result text. Here a win gives 4, the loss
            // gives 0 and a tie gives the Sharks 3.
            Assert.Equal(4f, d.CalculatePrimary("Hawks", "Hawks won by 20 runs"));
            Assert.Equal(0f, d.CalculatePrimary("Sharks", "Hawks won by 20 runs"));
            Assert.Equal(3f, d.CalculatePrimary("Sharks", "Match tied"));

            // Hawks 180 against Sharks 90 makes the 90-run margin that the result strings below
            // state.
            InningStatistics hawks = Innings("Hawks", "Sharks", 180);
            InningStatistics sharks = Innings("Sharks", "Hawks", 90);
            InningStatistics[] stats = { hawks, sharks };

            // Winner over 150: 1, plus the stack award 0.01 * 180.
            Assert.Equal(1f + 1.8f, d.CalculateSecondary("Hawks", "Hawks won by 90 runs", 0, stats), 3);
            // Loser under 100: -1; the stack rule only counts innings 0 (runs of the first side above 0).
            Assert.Equal(-1f, d.CalculateSecondary("Sharks", "Hawks won by 90 runs", 1, stats), 3);
        }

        /// <summary>A runs-over-runs bonus goes to the side whose innings beat the other side's,
        /// whichever name sorts first (it was denied when the other side's name sorted first).</summary>
        [Fact]
        public void DomesticRunsOverRunsBonusIgnoresNameOrder()
        {
            // This league has a single bonus row; the assert below shows what it awards.
            string path = Scratch("Run League\nAUS\nT20\nnone\n4\n2\n3\n1\n2\nHawks\nSharks\n1\n" +
                "W:>,0,1:1\n" +
                "1\nLeague\n0\n1\nA\n1\nHawks\nSharks\n");
            DomesticManager.Instance.Load(path);
            File.Delete(path);
            Domestic d = DomesticManager.Instance.DomesticList["Run League"];

            // The Sharks' 180 comes first and beats the Hawks' 90. "Sharks" sorts after "Hawks",
            // which is the name order the bonus must ignore.
            InningStatistics sharks = Innings("Sharks", "Hawks", 180);
            InningStatistics hawks = Innings("Hawks", "Sharks", 90);
            InningStatistics[] stats = { sharks, hawks };

            // With index 0, the Sharks' own innings, the bonus of 1 is awarded.
            Assert.Equal(1f, d.CalculateSecondary("Sharks", "Sharks won by 90 runs", 0, stats), 3);
        }
    }
}
