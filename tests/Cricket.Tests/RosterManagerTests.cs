/*
 * Checks the roster, options, save-slot and name loaders against the shipped data files. Player
 * and team tables live in the singleton managers shared by all tests, so every test that relies on
 * them reloads them first through LoadRosters. The round-trip tests write through a manager's
 * Save, record its Serialized text, load the written file back from Game.WriteFolder, require the
 * same text again and then delete the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Utility;
using Xunit;

namespace Cricket.Tests
{
    public class RosterManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so TestGame.Start runs before every one.
        /// </summary>
        public RosterManagerTests()
        {
            TestGame.Start();
        }

        /// <summary>
        /// Players load before teams, because the team checks look each listed player, keeper and
        /// captain up in PlayerDescriptionManager.
        /// </summary>
        private static void LoadRosters()
        {
            PlayerDescriptionManager.Instance.Load(TestGame.Shipped("data/players.bdb"));
            TeamManager.Instance.Load(TestGame.Shipped("data/teams.bdb"), null, true);
        }

        [Fact]
        public void ShippedRostersMakeFullSides()
        {
            LoadRosters();
            int international = 0;
            foreach (string key in TeamManager.Instance.TeamList.Keys)
            {
                Team t = TeamManager.Instance.TeamList[key];
                Assert.True(t.Players.Count >= 11, key);
                foreach (string p in t.Players)
                    Assert.True(PlayerDescriptionManager.Instance.List.ContainsKey(p), p);
                // The team's named keeper must be a player flagged as a keeper, not just any squad
                // member.
                Assert.True(PlayerDescriptionManager.Instance.List[t.Keeper].Keeper, key);
                Assert.Contains(t.Captain, t.Players);
                // International sides need at least 15 players and are their own career country;
                // every other team must map to Australia.
                if (t.Type == Team.TeamType.International)
                {
                    international++;
                    Assert.True(t.Players.Count >= 15, key);
                    Assert.Equal(key, TeamManager.Instance.FindCareerCountry(key));
                }
                else
                    Assert.Equal("Australia", TeamManager.Instance.FindCareerCountry(key));
            }
            // The shipped data must hold at least four international sides.
            Assert.True(international >= 4);
            // The career calendar (GameInstance.LoadFTP) names teams that must exist.
            foreach (string key in Game.AssetToLines(TestGame.Shipped("data/ftp.bdb")))
                Assert.True(TeamManager.Instance.TeamList.ContainsKey(key), key);
            // Spot checks that lookups by team key reach real data: India has a spin strength
            // above zero, and the named domestic side is given hemisphere 1.
            Assert.True(TeamManager.Instance.GetBowlingTeamSpinStrength("India") > 0);
            Assert.Equal(1, TeamManager.Instance.GetHemisphere("Northern Harbour Hawks"));
        }

        [Fact]
        public void SaveThenLoadGivesTheSameTables()
        {
            LoadRosters();
            PlayerDescription p = PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList["Pakistan"].Players[0]];
            // Values the shipped data lacks are set, so the save has to carry a relationship, a
            // current career, a career history and an injury with its date and duration.
            p.Relationship["Someone Else"] = 3;
            p.career[GameInstance.GameMode.T20] = new CareerDescription { runs = 120, innings = 4, hundreds = 1 };
            p.careerHistory[GameInstance.GameMode.T20] = new List<CareerDescription> { new CareerDescription { innings = 7, fifties = 2 } };
            p.InjuryHistory.Add("Hamstring");
            p.InjuryDate.Add(new DateTime(2026, 3, 1));
            p.InjuryDuration.Add(14);

            PlayerDescriptionManager.Instance.Save("data/roundtrip_players.bdb");
            TeamManager.Instance.Save("data/roundtrip_teams.bdb");
            // Serialized is read right after saving, so reloading the written files must rebuild
            // exactly the text that was saved.
            string players = PlayerDescriptionManager.Serialized, teams = TeamManager.Serialized;

            PlayerDescriptionManager.Instance.Load(Game.WriteFolder + "roundtrip_players.bdb");
            TeamManager.Instance.Load(Game.WriteFolder + "roundtrip_teams.bdb");
            Assert.Equal(players, PlayerDescriptionManager.Serialized);
            Assert.Equal(teams, TeamManager.Serialized);
            // The career entry has 4 innings and the history entry has 7; the expected 7 rules out
            // both 4 and their sum of 11.
            Assert.Equal(7, PlayerDescriptionManager.Instance.GetInnings(p.Name, GameInstance.GameMode.T20));
            Assert.Equal(2, PlayerDescriptionManager.Instance.GetFifties(p.Name, GameInstance.GameMode.T20));
            File.Delete(Game.WriteFolder + "roundtrip_players.bdb");
            File.Delete(Game.WriteFolder + "roundtrip_teams.bdb");
        }

        [Fact]
        public void SinglePlayerRecordsFollowEachOtherInASave()
        {
            LoadRosters();
            string[] names = { TeamManager.Instance.TeamList["India"].Players[0], TeamManager.Instance.TeamList["India"].Players[1] };
            // Two single-player records are written to one writer, then a sentinel line, so each
            // LoadSingle call must read exactly one record and stop.
            StringWriter w = new StringWriter();
            foreach (string n in names)
                PlayerDescriptionManager.Instance.Save(w, n, null);
            w.WriteLine("next");

            // The list is replaced with an empty one first, so a count of 2 shows that each
            // LoadSingle adds its player.
            PlayerDescriptionManager.Instance.List = new Dictionary<string, PlayerDescription>();
            FastFileReader f = new FastFileReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(w.ToString())));
            foreach (string n in names)
                Assert.Equal(n, PlayerDescriptionManager.Instance.LoadSingle(f, null).Name);
            Assert.Equal("next", f.ReadLine());
            Assert.Equal(2, PlayerDescriptionManager.Instance.List.Count);
        }

        [Fact]
        public void MalformedTableThrowsAndKeepsTheLoadedList()
        {
            LoadRosters();
            int count = PlayerDescriptionManager.Instance.List.Count;
            string[] lines = File.ReadAllLines(TestGame.Shipped("data/players.bdb"));
            // The third line is replaced so the table is malformed; the load must throw
            // FormatException and leave the list loaded before it untouched.
            lines[2] = "old";
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bdb");
            File.WriteAllLines(path, lines);
            Assert.Throws<FormatException>(() => PlayerDescriptionManager.Instance.Load(path));
            Assert.Equal(count, PlayerDescriptionManager.Instance.List.Count);
        }

        [Fact]
        public void OptionsSaveWritesWhatLoadReads()
        {
            OptionsManager o = OptionsManager.Instance;
            o.Load(TestGame.Shipped("data/options.ini"));
            // The options are set, saved and then overwritten with different values, so the reload
            // has to bring back the saved ones.
            o.Level = OptionsManager.DifficultyLevel.Pro;
            o.MusicVolume = 0;
            o.LastProfile = "someone";
            o.SwipeControls = false;
            o.Save("data/roundtrip_options.ini");
            o.Level = OptionsManager.DifficultyLevel.Easy;
            o.MusicVolume = 100;
            o.LastProfile = "";
            o.SwipeControls = true;

            o.Load(Game.WriteFolder + "roundtrip_options.ini");
            Assert.Equal(OptionsManager.DifficultyLevel.Pro, o.Level);
            Assert.Equal(0f, o.MusicVolume);
            Assert.Equal("someone", o.LastProfile);
            Assert.False(o.SwipeControls);
            File.Delete(Game.WriteFolder + "roundtrip_options.ini");

            // In the shipped special settings, ALLOW_REVERSE_REVERSE is 0 and the swing amount is
            // 1 for every game mode.
            OptionsManager.LoadSpecial(TestGame.Shipped("data/special.cfg"));
            Assert.Equal(0f, o.GetSpecial("ALLOW_REVERSE_REVERSE"));
            foreach (GameInstance.GameMode mode in Enum.GetValues(typeof(GameInstance.GameMode)))
                Assert.Equal(1f, o.GetSpecial("SWING_AMOUNT_" + mode));
        }

        [Fact]
        public void CreateSavesKeepsUsedSlots()
        {
            // Slot 1 holds a version line and slot 2 is removed; CreateSaves must keep slot 1 as
            // it is and create slot 2 holding only EMPTY.
            File.WriteAllText(Game.WriteFolder + "save1.sv", "VER3.018\n");
            File.Delete(Game.WriteFolder + "save2.sv");
            ProfileManager.Instance.CreateSaves();
            Assert.Equal("VER3.018", File.ReadAllLines(Game.WriteFolder + "save1.sv")[0]);
            Assert.Equal(new[] { "EMPTY" }, File.ReadAllLines(Game.WriteFolder + "save2.sv"));
        }

        [Fact]
        public void GeneratedNamesComeFromTheCountryPools()
        {
            LoadRosters();
            NameManager.Instance.Load(TestGame.Shipped("data/names.bdb"));
            SurnameManager.Instance.Load(TestGame.Shipped("data/surnames.bdb"));
            // AgeRetirePlayers asks by the country's animation code, Regenerate by its team key.
            Assert.Contains(NameManager.Instance.GenerateName("rsa"), NameManager.Instance.List["south africa"]);
            Assert.Contains(NameManager.Instance.GetSurname("South Africa"), SurnameManager.Instance.List["south africa"]);

            // The generated side must have 16 players, each with a name not already in the player
            // list and an age from 20 to 31.
            Dictionary<string, PlayerDescription> side = TeamManager.Instance.GenerateTeam(PlayerDescriptionManager.Instance.List, new Dictionary<string, List<string>>(), "India", 0.7f, 0.1f, 16, 7, 7, 0, 2, PlayerDescriptionManager.Instance.List, null, 20, 12);
            Assert.Equal(16, side.Count);
            foreach (PlayerDescription p in side.Values)
            {
                Assert.False(PlayerDescriptionManager.Instance.List.ContainsKey(p.Name));
                Assert.InRange(p.Age, 20, 31);
            }
        }
    }
}
