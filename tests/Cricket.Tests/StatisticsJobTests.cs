using System;
using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using CricketHeroesAndroid;
using Xunit;

namespace Cricket.Tests
{
    public class StatisticsJobTests
    {
        /// <summary>Taps the option of the menu on top until another screen is on top.</summary>
        static bool Tap(GameRun run, string text)
        {
            GameState menu = null;
            return run.Until(() =>
            {
                GameState top = run.Top;
                if (menu == null) menu = top;
                if (top != menu) return true;
                var option = top?._option?.ToList().FirstOrDefault(o => o.Text == text);
                if (Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 400");   // a first-time hint
                else if (option != null) run.Do($"tap {option.CenterX} {option.CenterY}", "wait 400");
                return false;
            }, 30000);
        }

        /// <summary>A Twenty20 quick match, CPU on both sides, two overs simulated through the match
        /// menu (SIMULATION, 1 OVER); then BACK → STATISTICS opens every batting, bowling and match
        /// screen the menus offer on it (a simulated innings has no ball-by-ball pictures).</summary>
        [Fact]
        public void EveryStatisticsScreenOpensOnTheMatchBeingPlayed()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("TWENTY-20", out _));
            GameInstance game = MainActivity.game.instance;

            // Over by over through BACK → MATCH → SIMULATION → 1 OVER; a boundary's replay waits
            // for BACK, a first-time hint or the over's scorecard for a tap.
            InningStatistics first = game.InningStatistics[0];
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                if (first.Over.Count >= 2 && first.Runs > 0 && !game.QuickSim && top is GameStateRunUp) return true;
                if (Game.Tutorial.Count > 0 || Game.Modal.Count > 0) run.Do("tap 900 500");
                else if (top is GameStateVersus) run.Do("tap 480 270", "wait 300");
                else if (top is GameStateRunUp && !game.QuickSim) run.Do("back", "wait 500");
                else if (top is GameStateGameMenu) Tap(run, "MATCH");
                else if (top is GameStateGameMatchMenu) Tap(run, "SIMULATION");
                else if (top is GameStateSimulationMenu) Tap(run, "1 OVER");
                else if (top is GameStateReplay) run.Do("back", "wait 300");
                return false;
            }, 420000), $"two overs bowled: {first.Over.Count} overs, {run.Top?.GetType().Name} on top");
            Assert.True(run.Until(() => { if (run.Top is GameStateRunUp) run.Do("back", "wait 500"); return run.Top is GameStateGameMenu; }));
            Assert.True(Tap(run, "STATISTICS"));
            Assert.IsType<GameStateGameStatsMenu>(run.Top);

            // The figures the screens draw agree with the ball-by-ball record of the innings.
            Assert.Equal(first.Runs, first.Over.Sum(o => o.Runs) + (first.CurrentOver?.Runs ?? 0));
            Assert.Equal(first.Runs, first.Batsman.Values.Sum(b => b.Runs) + first.Extras);
            Assert.Equal(first.Wickets, first.Over.Sum(o => o.Wickets) + (first.CurrentOver?.Wickets ?? 0));
            Assert.Equal(first.Runs, first.Partnership.Sum(p => p.Runs) + first.CurrentPartnership.Runs);

            var opened = new System.Collections.Generic.List<Type>();
            foreach (string menu in new[] { "BATTING", "BOWLING", "MATCH" })
            {
                Assert.True(Tap(run, menu), menu);
                Assert.True(run.Until(() => run.Top is GameStateMenu m && m._option.Count > 0));
                GameState submenu = run.Top;
                string[] options = submenu._option.Select(o => o.Text).ToArray();
                foreach (string option in options)
                {
                    if (run.Top != submenu) Assert.True(Tap(run, menu), menu);
                    Assert.True(Tap(run, option), option);
                    Assert.True(run.Until(() => run.Top != null && !(run.Top is GameStateGameStatsMenu)), option);
                    opened.Add(run.Top.GetType());
                    // BACK, or a tap on a first-time hint that is up, until STATISTICS is on top again.
                    Assert.True(run.Until(() =>
                    {
                        GameState top = run.Top;
                        run.Do(Game.Modal.Count > 0 || Game.Tutorial.Count > 0 ? "tap 900 500" : "back");
                        run.Until(() => run.Top != top, 3000);
                        return run.Top is GameStateGameStatsMenu;
                    }, 30000), option + " back to STATISTICS");
                }
            }
            Assert.Contains(typeof(GameStateBatsmanScorecard), opened);
            Assert.Contains(typeof(GameStatePartnershipScorecard), opened);
            Assert.Contains(typeof(GameStateBowlerScorecard), opened);
            Assert.Contains(typeof(GameStateRunRateScorecard), opened);
            Assert.Contains(typeof(GameStateWormScorecard), opened);
            Assert.Contains(typeof(GameStateManhattanScorecard), opened);
        }
    }

    public class StatisticsRulesTests
    {
        static BallStatistics Ball(BallStatistics.BallResult result, int runs, string aux = "")
        {
            return new BallStatistics { Result = result, Runs = runs, Aux = aux };
        }

        /// <summary>Strike rate, a bowler's economy from his overs (a wide costs a run and no ball),
        /// and the run-rate screen's series: runs and wickets after a given count of valid balls.</summary>
        [Fact]
        public void RatesAndRunRateSeriesCountValidBallsAndAFinishedMatchIsWrittenToHistory()
        {
            TestGame.Start();
            Assert.Equal(150f, new BatsmanStatistics { Runs = 45, Balls = 30 }.StrikeRate);

            var over = new OverStatistics();
            over.Ball.AddRange(new[]
            {
                Ball(BallStatistics.BallResult.Default, 4), Ball(BallStatistics.BallResult.Wide, 0),
                Ball(BallStatistics.BallResult.Dot, 0), Ball(BallStatistics.BallResult.Default, 1),
                Ball(BallStatistics.BallResult.Dot, 0), Ball(BallStatistics.BallResult.Wicket, 0, "bowled"),
                Ball(BallStatistics.BallResult.Default, 2),
            });
            var bowler = new BowlerStatistics();
            bowler.Over.Add(over);
            bowler.Recalculate();
            Assert.Equal(8, bowler.Runs);
            Assert.Equal(1, bowler.Wickets);
            Assert.Equal(8f, bowler.Economy);

            var inning = new InningStatistics(new GameInstance(false));
            inning.Over.Add(over);
            Assert.Equal(new[] { 6, 0 }, inning.GetProgress(0, 3));
            Assert.Equal(new[] { 8, 1 }, inning.GetProgress(1, 0));

            // The end of a match writes each innings, and each batter's and bowler's figures in it,
            // to the history tables the records and the new-batsman card read.
            TestGame.LoadRosters();
            TestGame.SetupDB();
            ProfileManager.Instance.Recreate("Tester");
            string[] sides = TeamManager.Instance.TeamList.Where(t => t.Value.Players.Count >= 11).Select(t => t.Key).Take(2).ToArray();
            var game = new GameInstance(false);
            game.SetMode(GameInstance.GameMode.T20);
            game.DuckworthLewisRuns = -1;
            game.UniqueID = 424242;
            game.InningStatistics = new InningStatistics[2];
            for (int i = 0; i < 2; i++)
            {
                var innings = new InningStatistics(game) { Team1 = sides[i], Team2 = sides[1 - i], Runs = 40 - i * 10, Wickets = 1 };
                // Each side's eleven has a line on both cards, as a played innings has.
                foreach (string player in TeamManager.Instance.TeamList[sides[i]].Players.Take(11))
                    innings.Batsman[player] = new BatsmanStatistics();
                foreach (string player in TeamManager.Instance.TeamList[sides[1 - i]].Players.Take(11))
                    innings.Bowler[player] = new BowlerStatistics();
                string batter = TeamManager.Instance.TeamList[sides[i]].Players[0];
                string bowlerName = TeamManager.Instance.TeamList[sides[1 - i]].Players[10];
                innings.Batsman[batter] = new BatsmanStatistics { Runs = 30 - i * 10, Balls = 20, HowOut = "b " + bowlerName };
                var spell = new BowlerStatistics();
                spell.Over.Add(over);
                spell.Recalculate();
                innings.Bowler[bowlerName] = spell;
                innings.BowlingOrder.Add(bowlerName);
                game.InningStatistics[i] = innings;
            }
            game.InningNumber = 1;
            game.BattingTeam = sides[1];
            game.BowlingTeam = sides[0];
            Pitch.Instance(game).Description = new PitchDescription();
            global::Resources.Sprites.SpritesheetManager.Instance.AddSpriteSheet("textures/set_gui_default.ss");
            var end = new GameStateEndOfMatch { Parent = game };
            game.State.Push(end);
            end.ProcessVisual(0, 0);

            var db = GameEngine.Database.DatabaseManager.Instance;
            db.SetCaching("main", false);
            Assert.Equal(2, db.ExecuteQuery("main", "select runs from innings_history where game_id = 424242").Count);
            var batting = db.ExecuteQuery("main", "select player, runs, balls, not_out from batting_history where match_id = \"424242\" and balls > 0 order by runs desc");
            Assert.Equal(2, batting.Count);
            Assert.Equal(TeamManager.Instance.TeamList[sides[0]].Players[0], batting[0][0]);
            Assert.Equal(new object[] { 30L, 20L, 0L }, batting[0].Skip(1));
            var bowling = db.ExecuteQuery("main", "select balls, runs, wickets, wides from bowling_history where match_id = \"424242\"");
            Assert.Equal(2, bowling.Count);
            Assert.Equal(new object[] { 6L, 8L, 1L, 1L }, bowling[0]);
        }

        /// <summary>A batter's figures written after a recorded shot are read back whole.</summary>
        [Fact]
        public void ABattersFiguresWrittenAfterAShotReadBack()
        {
            var bs = new BatsmanStatistics { Runs = 4, Balls = 2 };
            bs.AddShotInfo("leave", "A Bowler", 0, false, false, null);
            var text = new System.Text.StringBuilder();
            bs.Serialize(text);
            var copy = new BatsmanStatistics();
            copy.Deserialize(new System.IO.StringReader(text.ToString()));
            Assert.Equal(4, copy.Runs);
            Assert.Equal(2, copy.Balls);
        }
    }
}
