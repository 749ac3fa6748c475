using System;
using System.IO;
using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using CricketHeroesAndroid;
using Xunit;

namespace Cricket.Tests
{
    /// <summary>A slog quick match, the computer on both sides, saved through Back → FILE → SAVE
    /// into a slot after its first ball; then the program is quit.</summary>
    public sealed class SavedMatch : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "cricket-save-" + Guid.NewGuid().ToString("N"));
        public readonly string Slot;
        public readonly string State;
        public readonly float[] Field;

        public SavedMatch()
        {
            using var run = new GameRun(Data);
            Assert.True(run.QuickMatchPastToss("SLOG", out _));
            GameInstance game = MainActivity.game.instance;
            // One ball is bowled; Back is taken while the next waits for its run-up.
            InningStatistics first = game.InningStatistics[0];
            Assert.True(run.Until(() =>
            {
                if (run.Top is GameStateVersus || (run.Top is GameStateRunUp && first.CurrentOver.Ball.Count < 1)) run.Do("tap 480 270");
                if (run.Top is GameStateReplay) run.Do("back", "wait 300");
                return first.CurrentOver.Ball.Count >= 1 && run.Top is GameStateRunUp;
            }, 120000));
            Assert.True(run.Until(() => { if (run.Top is GameStateRunUp) run.Do("back", "wait 700"); return run.Top is GameStateGameMenu; }, 20000));
            Assert.True(run.TapWhile<GameStateGameMenu>(480, 349), "FILE");
            Assert.True(run.TapWhile<GameStateGameFileMenu>(480, 245), "SAVE");
            SaveLoadTests.Settle(run);
            State = SaveLoadTests.Snapshot(game);
            Field = SaveLoadTests.Field(game);
            run.Do("tap 480 90", "wait 700", "tap 480 90");   // the first slot listed, twice
            Assert.True(run.Until(() => !(run.Top is GameStateFileMenu), 30000));
            Slot = SaveLoadTests.Slots(Data).First();
            Assert.StartsWith("VER", File.ReadLines(Slot).First());
            // The sky goes beside it where its maps were made (the graphics settings can leave them out).
            Assert.Equal(game.clouds?.map1 != null, File.Exists(Path.ChangeExtension(Slot, ".cloud")));
        }

        public void Dispose() { }
    }

    public class SaveLoadTests : IClassFixture<SavedMatch>
    {
        readonly SavedMatch saved;
        public SaveLoadTests(SavedMatch saved) { this.saved = saved; }

        /// <summary>Lets a screen settle and taps away the hint it shows once.</summary>
        public static void Settle(GameRun run)
        {
            for (int i = 0; i < 6; i++)
            {
                run.Do("wait 500");
                if (Game.Tutorial.Count > 0) run.Do("tap 900 500");
            }
        }

        /// <summary>Main menu → MATCH → the match menu's option at y.</summary>
        public static void ToMenu(GameRun run, int y)
        {
            Assert.True(run.ToMainMenu());
            Assert.True(run.TapWhile<GameStateMainMenu>(480, 139), "MATCH");
            Assert.True(run.TapWhile<GameStateMatchMenu>(480, y));
            Settle(run);
        }

        /// <summary>The slots as the file screens list them (the folder's order).</summary>
        public static string[] Slots(string data)
        {
            return new DirectoryInfo(Path.Combine(data, ".config")).GetFiles()
                .Where(f => f.Extension == ".sv" && !f.Name.Contains("auto")).Select(f => f.FullName).ToArray();
        }

        /// <summary>Score, overs, batsmen, bowler, weather and fielders of the innings under way.</summary>
        public static string Snapshot(GameInstance g)
        {
            InningStatistics s = g.InningStatistics[g.InningNumber];
            return string.Join("|", g.InningNumber, s.Runs, s.Wickets, s.Over.Count, s.CurrentOver.Ball.Count(b => b.Valid), s.Batter1, s.Batter2,
                g.Bowler.Name, g.wet, g.LightLevel, g.PitchDescription.Name, g.PitchDescription.Temperature, g.PitchDescription.Humidity,
                string.Join(";", g.Fielder.Select(f => f.Name)));
        }

        /// <summary>Where each fielder stands (x, y).</summary>
        public static float[] Field(GameInstance g)
        {
            return g.Fielder.SelectMany(f => new[] { f.OriginalPosition.X, f.OriginalPosition.Y }).ToArray();
        }

        /// <summary>The same innings and field; a load lines the slips up again behind the keeper
        /// (ResetKeeper), which moves them a few units.</summary>
        static void AssertResumed(string state, float[] field, GameInstance g)
        {
            Assert.Equal(state, Snapshot(g));
            Assert.All(field.Zip(Field(g)), p => Assert.InRange(p.Second, p.First - 10, p.First + 10));
        }

        /// <summary>Taps the RESUME screen's row for the file (AUTO for the autosave) twice.</summary>
        static void Resume(GameRun run, string file)
        {
            var menu = (GameStateResumeMenu)run.Top;
            int index = file.EndsWith("auto.sv") ? 10 : 11 + Array.IndexOf(Slots(Path.GetDirectoryName(Path.GetDirectoryName(file))), file);
            var row = menu._option.Single(o => o.Index == index);
            run.Do($"tap 480 {row.CenterY}", "wait 700", $"tap 480 {row.CenterY}");
        }

        /// <summary>After a restart the slot resumes the saved match; the computer bowls on, and
        /// `pause` leaves an autosave that, after quit and a new start, RESUME → AUTO continues.</summary>
        [Fact]
        public void SavedSlotAndPauseAutosaveResumeAcrossRestarts()
        {
            string auto = Path.Combine(saved.Data, ".config", "auto.sv");
            string paused;
            float[] pausedField;
            using (var run = new GameRun(saved.Data))
            {
                ToMenu(run, 340);   // RESUME
                Resume(run, saved.Slot);
                Assert.True(run.Until(() => !(run.Top is GameStateResumeMenu), 30000));
                GameInstance game = MainActivity.game.instance;
                AssertResumed(saved.State, saved.Field, game);

                InningStatistics s = game.InningStatistics[game.InningNumber];
                int bowled = s.CurrentOver.Ball.Count;
                Assert.True(run.Until(() =>
                {
                    if (run.Top is GameStateRunUp) run.Do("tap 480 270");
                    if (run.Top is GameStateReplay) run.Do("back", "wait 300");
                    return s.CurrentOver.Ball.Count > bowled && run.Top is GameStateRunUp;
                }, 120000), "a ball is bowled after the resume");
                paused = Snapshot(game);
                pausedField = Field(game);
                Assert.NotEqual(saved.State, paused);
                DateTime before = File.GetLastWriteTimeUtc(auto);
                run.Do("pause");
                Assert.True(File.GetLastWriteTimeUtc(auto) > before, "pause wrote the autosave");
            }
            using (var run = new GameRun(saved.Data))
            {
                ToMenu(run, 340);
                Resume(run, auto);
                Assert.True(run.Until(() => !(run.Top is GameStateResumeMenu), 30000));
                AssertResumed(paused, pausedField, MainActivity.game.instance);
            }
        }

        /// <summary>An empty slot is listed as EMPTY and cannot be picked; a save of an older
        /// version (3.010 had no fast-simulation line) loads by its version; a damaged file
        /// shows the load failure and the game goes on.</summary>
        [Fact]
        public void EmptyOlderAndDamagedSlots()
        {
            string[] slots = Slots(saved.Data);
            // Three slots the screen shows without scrolling.
            string[] others = slots.Where(f => f != saved.Slot).ToArray();
            string older = others[0], damaged = others[1], empty = others[2];
            // The file is edited as written: the cloud maps are raw characters, line breaks among them.
            string text = File.ReadAllText(saved.Slot);
            int at = 0;
            for (int i = 0; i < 15; i++) at = text.IndexOf('\n', at) + 1;   // header and description, start time, no players to move, manager, career, super over
            Assert.StartsWith("0\n", text.Substring(at));                  // the fast-simulation flag
            File.WriteAllText(older, "VER3.010" + text.Substring(text.IndexOf('\n'), at - text.IndexOf('\n')) + text.Substring(at + 2));
            File.WriteAllText(damaged, text.Substring(0, text.Length / 2));
            Assert.Equal("EMPTY", File.ReadLines(empty).First());

            using var run = new GameRun(saved.Data);
            ToMenu(run, 340);
            var menu = (GameStateResumeMenu)run.Top;
            Cricket.Main.UI.MenuOption Row(string f) => menu._option.Single(o => o.Index == 11 + Array.IndexOf(slots, f));
            Assert.True(Row(empty).Disabled);
            Assert.Equal("EMPTY", Row(empty).Text);
            Assert.Equal(Row(saved.Slot).Text, Row(older).Text);

            Resume(run, empty);
            run.Do("wait 1500");
            Assert.Same(menu, run.Top);
            Assert.Equal(0, menu.error);

            Resume(run, damaged);
            Assert.True(run.Until(() => menu.error == 1, 30000), "the load failure is shown");
            Assert.Same(menu, run.Top);
            run.Do("tap 480 270");
            Assert.True(run.Until(() => menu.error == 0, 10000), "a tap dismisses the load failure");

            Resume(run, older);
            Assert.True(run.Until(() => !(run.Top is GameStateResumeMenu), 30000));
            AssertResumed(saved.State, saved.Field, MainActivity.game.instance);
            Assert.False(MainActivity.game.instance.UsedFastSim);
        }
    }
}
