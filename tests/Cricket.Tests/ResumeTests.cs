using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using Xunit;

namespace Cricket.Tests
{
    public class ResumeTests
    {
        static string NewData() => Path.Combine(Path.GetTempPath(), "cricket-resume-" + Guid.NewGuid().ToString("N"));

        /// <summary>Main menu → MATCH → RESUME.</summary>
        static GameStateResumeMenu ToResume(GameRun run)
        {
            Assert.True(run.ToMainMenu());
            Assert.True(run.TapTo<GameStateMatchMenu>(480, 139), "MATCH");
            Assert.True(run.TapTo<GameStateResumeMenu>(480, 339), "RESUME");
            return (GameStateResumeMenu)run.Top;
        }

        /// <summary>Taps the row until it is the choice, then LOAD in the header, until the resume screen goes.</summary>
        static void Load(GameRun run, MenuOption row)
        {
            var menu = (GameStateResumeMenu)run.Top;
            Assert.True(run.Until(() =>
            {
                if (run.Top == menu && !GameStateResumeMenu.Loading)
                {
                    bool chosen = (string)typeof(GameStateResumeMenu).GetField("selected", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu) == (row.Index - 10).ToString();
                    run.TapSettled(chosen ? 880 : 480, chosen ? 24 : row.CenterY);
                }
                return !(run.Top is GameStateResumeMenu);
            }, 60000), "LOAD, error " + menu.error);
        }

        /// <summary>A save file whose version line is not a number is left off the resume list;
        /// the screen still opens with the other saves.</summary>
        [Fact]
        public void SaveWithAnUnreadableVersionIsLeftOut()
        {
            Android.App.Application.Context = new Android.App.Application(NewData(), new System.Drawing.Size(960, 540));
            TestGame.Start();
            MainActivity.Instance = new MainActivity();
            new Android.App.Instrumentation().CallActivityOnCreate(MainActivity.Instance, null);
            string bad = Game.WriteFolder + "resume-" + Guid.NewGuid().ToString("N") + ".sv", good = Game.WriteFolder + "resume-" + Guid.NewGuid().ToString("N") + ".sv";
            try
            {
                File.WriteAllLines(bad, new[] { "VERx", "1", "2", "3", "4", "5", "6", "BROKEN" });
                File.WriteAllLines(good, new[] { "EMPTY" });
                var menu = new GameStateResumeMenu();
                Assert.DoesNotContain(menu._option, o => o.Text == "BROKEN");
                Assert.Contains(menu._option, o => o.Text == "EMPTY");
            }
            finally
            {
                File.Delete(bad);
                File.Delete(good);
            }
        }

        static string Score(GameInstance g)
        {
            InningStatistics s = g.InningStatistics[g.InningNumber];
            return string.Join("|", g.InningNumber, s.Runs, s.Wickets, s.Over.Count, s.CurrentOver.Ball.Count, s.Batter1, s.Batter2, g.Bowler.Name);
        }

        /// <summary>A slog quick match, the computer on both sides, is paused after its first ball
        /// (the autosave) and the program quit; started again, RESUME → AUTO → LOAD brings the match
        /// back at that ball with its ground set up, and it is bowled on.</summary>
        [Fact]
        public void PausedMatchComesBackThroughAuto()
        {
            string data = NewData(), paused;
            using (var run = new GameRun(data))
            {
                Assert.True(run.QuickMatchPastToss("SLOG", out _));
                GameInstance game = MainActivity.game.instance;
                InningStatistics first = game.InningStatistics[0];
                Assert.True(run.Until(() =>
                {
                    if (run.Top is GameStateVersus || (run.Top is GameStateRunUp && first.CurrentOver.Ball.Count < 1)) run.Do("tap 480 270");
                    if (run.Top is GameStateReplay) run.Do("back", "wait 300");
                    return first.CurrentOver.Ball.Count >= 1 && run.Top is GameStateRunUp;
                }, 120000));
                paused = Score(game);
                run.Do("pause");
                Assert.True(File.Exists(Path.Combine(data, ".config", "auto.sv")));
            }
            Field.stadiumCount = 0;   // as in a program started anew
            using (var run = new GameRun(data))
            {
                GameStateResumeMenu menu = ToResume(run);
                Load(run, menu._option.Single(o => o.Text == "AUTO"));
                GameInstance game = MainActivity.game.instance;
                Assert.Equal(paused, Score(game));
                Assert.NotEqual(0, Field.stadiumCount);   // with none, a match the player takes part in swipes "Loading stadium models" in on every frame
                InningStatistics s = game.InningStatistics[game.InningNumber];
                int balls = s.CurrentOver.Ball.Count + s.Over.Count * 6;
                Assert.True(run.Until(() =>
                {
                    if (run.Top is GameStateRunUp) run.Do("tap 480 270");
                    if (run.Top is GameStateReplay) run.Do("back", "wait 300");
                    return s.CurrentOver.Ball.Count + s.Over.Count * 6 > balls;
                }, 120000), "a ball is bowled after the resume");
            }
        }

        /// <summary>A slog quick match is paused once under way (the autosave); started again, the
        /// first thing done is RESUME → AUTO → LOAD, and the stumps' texture has a GL name.</summary>
        [Fact]
        public void StumpsResumedInANewRunHaveTheirTexture()
        {
            string data = NewData();
            using (var run = new GameRun(data))
            {
                Assert.True(run.QuickMatchPastToss("SLOG", out _));
                Assert.True(run.Until(() => { if (run.Top is GameStateVersus) run.Do("tap 480 270"); return run.Top is GameStateRunUp; }, 60000));
                run.Do("pause");
            }
            global::Resources.Textures.TextureManager.Instance.RemoveTexture("textures\\stump_texture.bmp");   // as in a program started anew
            global::Resources.Textures.TextureManager.Instance.RemoveTexture("textures\\bail_texture.png");
            using (var run = new GameRun(data))
            {
                GameStateResumeMenu menu = ToResume(run);
                Load(run, menu._option.Single(o => o.Text == "AUTO"));
                Assert.NotEqual(0, global::Resources.Textures.TextureManager.Instance.GetTexture("textures\\stump_texture.bmp").IDPtr[0]);
            }
        }

        /// <summary>In one run: a slog quick match is paused after its first ball (the autosave) and
        /// quit to the main menu; RESUME → AUTO → LOAD brings the same sides back, and the fielding
        /// side's textures, freed by the load's new innings, are read again from their files.</summary>
        [Fact]
        public void SidesLoadedAgainInTheSameRunHaveTheirTextures()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("SLOG", out _));
            InningStatistics first = MainActivity.game.instance.InningStatistics[0];
            Assert.True(run.Until(() =>
            {
                if (run.Top is GameStateVersus || (run.Top is GameStateRunUp && first.CurrentOver.Ball.Count < 1)) run.Do("tap 480 270");
                if (run.Top is GameStateReplay) run.Do("back", "wait 300");
                return first.CurrentOver.Ball.Count >= 1 && run.Top is GameStateRunUp;
            }, 120000));
            run.Do("pause", "resume");
            Assert.True(run.Until(() => { if (run.Top is GameStateRunUp) run.Do("back", "wait 700"); return run.Top is GameStateGameMenu; }, 20000));
            Assert.True(run.TapTo<GameStateDialog>(480, 419), "QUIT");
            Assert.True(run.TapTo<GameStateMainMenu>(275, 299), "YES");
            Assert.True(run.TapTo<GameStateMatchMenu>(480, 139), "MATCH");
            Assert.True(run.TapTo<GameStateResumeMenu>(480, 339), "RESUME");
            Load(run, ((GameStateResumeMenu)run.Top)._option.Single(o => o.Text == "AUTO"));
            GameInstance game = MainActivity.game.instance;
            Assert.True(run.Until(() => game.Fielder.Append(game.Bowler).All(p => global::Resources.Textures.TextureManager.Instance.GetTexture(p.TextureName(false)) != null), 30000),
                "the fielders' and bowler's textures are loaded");
        }

        /// <summary>CAREER sets the game's career flag before the career exists; a pause on its
        /// first screen writes no autosave and leaves that screen on top.</summary>
        [Fact]
        public void PauseWhileTheCareerIsMadeLeavesItsScreen()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            run.TapSettled(77, 24); run.TapSettled(200, 90);   // CONNECT: CAREER is open once signed in
            Assert.True(run.Until(() => MainActivity.Instance.IsConnected));
            Assert.True(run.TapTo<GameStateMatchMenu>(480, 140), "MATCH");
            Assert.True(run.TapTo<GameStateModeMenu>(480, 270), "NEW GAME");
            Assert.True(run.TapTo<GameStateCareerMenu>(480, 375), "CAREER");
            GameState career = run.Top;
            Assert.True(MainActivity.game.instance.IsCareer);
            run.Do("pause", "resume", "wait 1000");
            Assert.Same(career, run.Top);
            Assert.False(File.Exists(Path.Combine(run.Data, ".config", "auto.sv")));
        }

        /// <summary>The hub's RECORDS: each listed batter's columns, with his season runs and innings
        /// and the runs and wickets of his seasons in the mode.</summary>
        static Dictionary<string, string> Records(GameRun run)
        {
            Assert.True(run.Until(() => { if (run.Top is GameStateTournamentView) { run.TapSettled(77, 24); run.TapSettled(200, 159); } return run.Top is GameStateGamePlayerBattingRecords; }));
            Assert.True(run.Until(() => run.Top?._option?.OfType<MenuListValueColumns>().Count() > 4), "RECORDS lists the batters");
            GameInstance.GameMode mode = MainActivity.game.instance.Mode;
            var records = run.Top._option.OfType<MenuListValueColumns>().ToDictionary(o => o.Text, o =>
            {
                PlayerDescription p = PlayerDescriptionManager.Instance.List[o.Text];
                List<CareerDescription> seasons = p.careerHistory[mode];
                return string.Join(",", o.ColumnValues) + "|" + p.Runs + "/" + p.Innings + "|" + seasons.Sum(c => c.runs) + "/" + seasons.Sum(c => c.wickets);
            });
            Assert.True(run.TapWhile<GameStateGamePlayerBattingRecords>(77, 24), "BACK");
            return records;
        }

        /// <summary>A custom Twenty20 tournament of four computer sides: NEXT simulates its pool, the
        /// hub's FILE → SAVE writes a slot; started again, RESUME → that slot brings the hub back
        /// named "CUSTOM - T20" with the same RECORDS.</summary>
        [Fact]
        public void SavedTournamentKeepsItsNameAndRecords()
        {
            string data = NewData();
            Dictionary<string, string> records;
            using (var run = new GameRun(data))
            {
                Assert.True(run.ToMainMenu());
                Assert.True(run.ToCustomTournament());
                run.TapSettled(65, 90); run.TapSettled(65, 230); run.TapSettled(65, 230); run.TapSettled(65, 510);
                Assert.True(run.TapTo<GameStateTournamentTeamSelection>(880, 24), "NEXT");
                foreach (int y in new[] { 90, 155, 220, 285 }) run.TapSettled(480, y);
                Assert.True(run.TapTo<GameStateTournamentControlSelection>(880, 24), "NEXT");
                Assert.True(run.TapTo<GameStateTournamentView>(880, 24), "OK");
                GameInstance g = MainActivity.game.instance;
                Assert.Equal("CUSTOM - T20", g.TournamentName);
                run.TapSettled(880, 24);
                Assert.True(run.Until(() => g.TournamentResult.Count == 6 && run.Top is GameStateTournamentView && !g.SimulateUntilGame && Game.Loader.Count == 0, 300000), "the pool is simulated");
                records = Records(run);
                Assert.True(run.Until(() => run.Top is GameStateTournamentView));
                run.TapSettled(77, 24);
                Assert.True(run.TapTo<GameStateGameFileMenu>(200, 229), "FILE");
                Assert.True(run.TapTo<GameStateFileMenu>(480, 245), "SAVE");
                run.TapSettled(480, 90); run.Do("wait 700", "tap 480 90");   // the first slot listed, twice
                Assert.True(run.Until(() => run.Top is GameStateTournamentView, 60000));
            }
            using (var run = new GameRun(data))
            {
                GameStateResumeMenu menu = ToResume(run);
                Load(run, menu._option.Single(o => o.Text.StartsWith("CUSTOM - T20 - ")));
                Assert.True(run.Until(() => run.Top is GameStateTournamentView));
                Assert.Equal("CUSTOM - T20", MainActivity.game.instance.TournamentName);
                Assert.Equal(records, Records(run));
            }
        }
    }
}
