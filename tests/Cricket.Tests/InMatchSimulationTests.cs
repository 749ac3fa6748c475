using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using Xunit;

namespace Cricket.Tests
{
    public class InMatchSimulationTests
    {
        /// <summary>A Twenty20 quick match played by the computer: at its first delivery, Back →
        /// MATCH → SIMULATION → 1 OVER bowls that over without the player and hands play back.</summary>
        [Fact]
        public void OneOverIsSimulatedFromTheInMatchMenu()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("TWENTY-20", out _));
            GameInstance game = MainActivity.game.instance;

            // The versus screen waits for a tap, the first delivery's hint too; then Back pauses.
            Assert.True(run.Until(() =>
            {
                if (run.Top is GameStateVersus || Game.Modal.Count > 0 || Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else if (run.Top is GameStateRunUp) run.Do("back", "wait 500");
                return run.Top is GameStateGameMenu;
            }, 60000));
            InningStatistics inn = game.InningStatistics[game.InningNumber];
            int overs = inn.Over.Count;
            Assert.True(run.TapOption<GameStateGameMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateGameMatchMenu>("SIMULATION"));
            Assert.True(run.TapOption<GameStateSimulationMenu>("1 OVER"));

            // The over is bowled without the player, then the next delivery waits for him again.
            Assert.True(run.Until(() => !game.QuickSim && inn.Over.Count == overs + 1 && run.Top is GameStateRunUp, 60000));
            Assert.Equal(6, inn.Over[overs].Ball.Count(b => b.Valid));
            Assert.Equal(inn.Runs, inn.Batsman.Values.Sum(b => b.Runs) + inn.Extras);
            Assert.Equal(inn.Wickets, inn.Bowler.Values.Sum(b => b.Wickets));
            Assert.Equal(inn.Wickets, inn.Batsman.Values.Count(b => !string.IsNullOrEmpty(b.HowOut)));
            Assert.Equal((overs + 1) * 6, inn.Bowler.Values.Sum(b => b.Balls));
        }

        /// <summary>From the weather screen, rain off: the player's side wins the toss and bats, its openers
        /// picked by hand; after byHand balls faced by hand, Back at the run-up opens the pause menu.</summary>
        private static GameInstance BatByHandToThePauseMenu(GameRun run, int byHand = 0)
        {
            run.RainOff();
            Assert.True(run.Until(() => { if (run.Top is GameStateShowWeather) run.Do("tap 480 270", "wait 400"); return run.Top is GameStateToss; }));
            GameInstance game = MainActivity.game.instance;
            foreach (string team in new[] { game.BattingTeam, game.BowlingTeam })
                TeamManager.Instance.Controls[team] = TeamManager.Control.CPU;
            Assert.True(run.TapWhile<GameStateToss>(275, 399), "HEADS");
            TeamManager.Instance.Controls[game.BattingTeam] = TeamManager.Control.HumanKeyboard;

            int pick = 0;
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                if (top is GameStateVersus || Game.Modal.Count > 0 || Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else if (top is GameStateChooseBatsman) run.Do("wait 700", $"tap 300 {119 + 65 * pick++}", "wait 500", "tap 880 24", "wait 700");
                else if (top is GameStateReplay r && r.prevNames.Count > 0) run.Do("tap 77 24", "wait 500");
                else if (top is GameStateRunUp && game.InningStatistics[game.InningNumber].Balls < byHand) run.Do("tap 480 270", "wait 500");
                else if (top is GameStateRunUp) run.Do("back", "wait 500");
                return top is GameStateGameMenu;
            }, 90000));
            return game;
        }

        /// <summary>A Slog quick match the player bats in: the balls faced by hand, then Back → MATCH →
        /// SIMULATION → INNING.</summary>
        private static GameInstance SimulateSlogInningAfterBallsByHand(GameRun run, int byHand)
        {
            Assert.True(run.ToMainMenu());
            Assert.True(run.TapOption<GameStateMainMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateMatchMenu>("QUICK MATCH"));
            Assert.True(run.TapOption<GameStateQuickMatch>("SLOG"));
            GameInstance game = BatByHandToThePauseMenu(run, byHand);
            Assert.True(run.TapOption<GameStateGameMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateGameMatchMenu>("SIMULATION"));
            Assert.True(run.TapOption<GameStateSimulationMenu>("INNING"));
            return game;
        }

        /// <summary>A Twenty20 quick match the player bats in, the openers picked by hand: at the first
        /// delivery Back → MATCH → SIMULATION → 5 OVERS; then the opening partnership names both
        /// openers, the bowlers' runs are the score less its byes and leg byes, the balls faced are
        /// the balls bowled less the wides, and RUN RATE's line runs ball by ball to the score's rate.</summary>
        [Fact]
        public void FiveSimulatedOversAgreeWithTheScoreOnEveryScorecard()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            Assert.True(run.TapOption<GameStateMainMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateMatchMenu>("QUICK MATCH"));
            Assert.True(run.TapOption<GameStateQuickMatch>("TWENTY-20"));
            Assert.True(run.Until(() => run.Top is GameStateShowWeather));
            GameInstance game = BatByHandToThePauseMenu(run);
            InningStatistics inn = game.InningStatistics[game.InningNumber];
            Assert.Empty(inn.Over);
            Assert.True(run.TapOption<GameStateGameMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateGameMatchMenu>("SIMULATION"));
            Assert.True(run.TapOption<GameStateSimulationMenu>("5 OVERS"));
            Assert.True(run.Until(() => !game.QuickSim && inn.Over.Count == 5 && run.Top is GameStateRunUp, 120000));
            Assert.True(run.Until(() =>
            {
                if (Game.Modal.Count > 0 || Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else if (run.Top is GameStateRunUp) run.Do("back", "wait 500");
                return run.Top is GameStateGameMenu;
            }), run.Top?.GetType().Name);

            PartnershipStatistics opening = inn.Partnership.Count > 0 ? inn.Partnership[0] : inn.CurrentPartnership;
            Assert.Equal(inn.BattingOrder.Take(2).OrderBy(n => n), new[] { opening.Batter1, opening.Batter2 }.OrderBy(n => n));
            List<BallStatistics> balls = inn.Over.SelectMany(o => o.Ball).ToList();
            Assert.Equal(inn.Runs - inn.Byes - inn.LegByes, inn.Bowler.Values.Sum(b => b.Runs));
            Assert.Equal(balls.Count(b => b.Result != BallStatistics.BallResult.Wide && b.Result != BallStatistics.BallResult.WideBye
                && b.Result != BallStatistics.BallResult.WideLegBye && b.Result != BallStatistics.BallResult.FourWides), inn.Batsman.Values.Sum(b => b.Balls));

            // The run rate after each valid ball, with the extras bowled up to it.
            var upTo = new OverStatistics();
            var expected = new List<double>();
            foreach (BallStatistics b in balls)
            {
                upTo.Ball.Add(b);
                if (b.Valid) expected.Add(Math.Round(upTo.Runs * 6.0 / (expected.Count + 1), 3));
            }
            Assert.Equal(Math.Round(inn.Runs / 5.0, 3), expected[29]);
            Assert.True(run.TapOption<GameStateGameMenu>("STATISTICS"));
            Assert.True(run.TapOption<GameStateGameStatsMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateGameMatchStatsMenu>("RUN RATE"));
            Assert.True(run.Until(() => run.Top is GameStateRunRateScorecard card && !card.firstRun));
            var line = ((List<List<float>>)typeof(GameStateRunRateScorecard).GetField("rr", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Top))[game.InningNumber];
            Assert.Equal(expected, line.Select(r => Math.Round(r, 3)));
        }

        /// <summary>The second innings of a Twenty20 quick match, the player's side bowling (the first
        /// innings simulated whole by INNING): 1 OVER from the in-match menu at his first delivery
        /// choice bowls that over for him. The first quick sim of the program's run stopped at once
        /// in any second innings (its innings limit started at 0, not at "none").</summary>
        [Fact]
        public void OneOverIsSimulatedInTheSecondInningsWithThePlayerBowling()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("TWENTY-20", out TeamManager.Control human));
            GameInstance game = MainActivity.game.instance;

            // The first innings is simulated whole from its first delivery; at the break the side
            // that fielded goes to the player, who picks its bowler.
            bool chosen = false;
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                if (top is GameStateVersus || Game.Modal.Count > 0 || Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else if ((top is GameStateRunUp || top is GameStateChooseDelivery) && game.InningNumber == 0) run.Do("back", "wait 500");
                else if (top is GameStateGameMenu) run.TapOption<GameStateGameMenu>("MATCH");
                else if (top is GameStateGameMatchMenu) run.TapOption<GameStateGameMatchMenu>("SIMULATION");
                else if (top is GameStateSimulationMenu) chosen = game.InningNumber == 1 & run.TapOption<GameStateSimulationMenu>(game.InningNumber == 0 ? "INNING" : "1 OVER");
                else if (top is GameStateMatchState) { TeamManager.Instance.Controls[game.BowlingTeam] = human; run.Do("tap 78 25", "wait 500"); }
                else if (top is GameStateChooseBowler && top._option?.Count > 3) run.Do("tap 300 509", "wait 800", "tap 880 24", "wait 800");
                else if (top is GameStateChooseDelivery && game.InningNumber == 1) run.Do("back", "wait 500");
                return chosen;
            }, 120000), $"1 OVER chosen in the second innings: {run.Top?.GetType().Name} on top, innings {game.InningNumber}");
            InningStatistics inn = game.InningStatistics[1];
            Assert.True(run.Until(() => inn.Over.Count == 1 && !game.QuickSim, 60000), $"{inn.Over.Count} overs, {inn.Balls} balls, {run.Top?.GetType().Name} on top");
            Assert.Equal(6, inn.Over[0].Ball.Count(b => b.Valid));
        }

        /// <summary>A Slog quick match, the first innings simulated whole by INNING, the player's side
        /// batting in the second: after two live balls the HUD's "TO WIN n (m balls)" counts them
        /// (it read 30 balls until the first over ended). Then Back → MATCH → REPLAY: with the innings
        /// number moved past the last innings, as the ball that ends the match moves it before its replay
        /// plays, the replay still draws its scene (Display returned at its first gate).</summary>
        [Fact]
        public void LiveBallsOfTheSecondInningsCountInTheBallsLeftAndTheirReplayIsDrawnPastTheLastInnings()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("SLOG", out TeamManager.Control human));
            GameInstance game = MainActivity.game.instance;

            int pick = 0;
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                if (top is GameStateVersus || Game.Modal.Count > 0 || Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else if ((top is GameStateRunUp || top is GameStateChooseDelivery) && game.InningNumber == 0) run.Do("back", "wait 500");
                else if (top is GameStateGameMenu) run.TapOption<GameStateGameMenu>("MATCH");
                else if (top is GameStateGameMatchMenu) run.TapOption<GameStateGameMatchMenu>("SIMULATION");
                else if (top is GameStateSimulationMenu) run.TapOption<GameStateSimulationMenu>("INNING");
                else if (top is GameStateMatchState) { TeamManager.Instance.Controls[game.BattingTeam] = human; run.Do("tap 78 25", "wait 500"); }
                else if (top is GameStateChooseBatsman) run.Do("wait 700", $"tap 300 {119 + 65 * pick++}", "wait 500", "tap 880 24", "wait 700");
                else if (top is GameStateReplay r && r.prevNames.Count > 0) run.Do("tap 77 24", "wait 500");
                else if (top is GameStateRunUp && game.InningStatistics[1].CurrentOver.ValidBalls < 2) run.Do("tap 480 270", "wait 500");
                return top is GameStateRunUp && game.InningNumber == 1 && game.InningStatistics[1].CurrentOver.ValidBalls == 2;
            }, 240000), $"{run.Top?.GetType().Name} on top, innings {game.InningNumber}");
            Assert.Empty(game.InningStatistics[1].Over);
            Assert.Equal(game.MaximumOvers * 6 - 2, game.BallsLeft);

            Assert.True(run.Until(() => { if (run.Top is GameStateRunUp) run.Do("back", "wait 500"); return run.Top is GameStateGameMenu; }));
            Assert.True(run.TapOption<GameStateGameMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateGameMatchMenu>("REPLAY"));
            Assert.True(run.Until(() => run.Top is GameStateReplay r && r.prevNames.Count > 0));
            lock (GameInstance.drawLock) game.InningNumber = 2;
            GameInstance.onfield = false;
            Assert.True(run.Until(() => GameInstance.onfield, 10000), "the replay draws its scene");   // however slow the frames
            lock (GameInstance.drawLock) Assert.Equal(2, game.InningNumber);
        }

        /// <summary>A Slog quick match, the first innings simulated whole by INNING from its first ball;
        /// at the second innings' first delivery Back → STATISTICS → BOWLING → SCORECARD, its page for
        /// the first innings keeps the figures the simulation gave: the bowlers' balls make the innings'
        /// overs, their runs and the extras its total, their wickets the batsmen out not run out (every
        /// bowler read 1-1-0-0, counted again from the simulation's blank balls).</summary>
        [Fact]
        public void AFastSimulatedInningsBowlingCardAddsUp()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("SLOG", out _));
            GameInstance game = MainActivity.game.instance;
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                if (top is GameStateVersus || Game.Modal.Count > 0 || Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else if (top is GameStateRunUp || top is GameStateChooseDelivery) run.Do("back", "wait 500");
                else if (top is GameStateGameMenu) run.TapOption<GameStateGameMenu>(game.InningNumber == 0 ? "MATCH" : "STATISTICS");
                else if (top is GameStateGameMatchMenu) run.TapOption<GameStateGameMatchMenu>("SIMULATION");
                else if (top is GameStateSimulationMenu) run.TapOption<GameStateSimulationMenu>("INNING");
                else if (top is GameStateMatchState) run.Do("tap 78 25", "wait 500");
                return top is GameStateGameStatsMenu;
            }, 120000), $"{run.Top?.GetType().Name} on top, innings {game.InningNumber}");
            Assert.True(run.TapOption<GameStateGameStatsMenu>("BOWLING"));
            Assert.True(run.TapOption<GameStateGameBowlingStatsMenu>("SCORECARD"));
            var page = typeof(GameStateBowlerScorecard).GetField("iIdx", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(run.Until(() => { run.Do("tap 172 25", "wait 500"); return run.Top is GameStateBowlerScorecard card && (int)page.GetValue(card) == 0; }));
            run.Do("wait 1000");

            InningStatistics inn = game.InningStatistics[0];
            Assert.True(inn.Simulated && inn.Runs > 0);
            var listed = inn.BowlingOrder.Select(n => inn.Bowler[n]).ToList();
            Assert.Equal(inn.CountValidBalls, listed.Sum(b => b.Balls));
            Assert.Equal(inn.Runs, listed.Sum(b => b.Runs) + inn.Extras - inn.Wides);
            Assert.Equal(inn.Batsman.Values.Count(b => !string.IsNullOrEmpty(b.HowOut) && !b.HowOut.StartsWith("run out")), listed.Sum(b => b.Wickets));
        }

        /// <summary>A Twenty20 quick match played by the computer: at its first delivery Back → MATCH →
        /// SIMULATION → 1 OVER; at the next delivery Back, and a four off the bat is recorded in the over
        /// in progress as a delivery records it; STATISTICS → BOWLING → SCORECARD: the bowlers' runs are
        /// the score less its byes and leg byes (the current bowler's line counted the over in
        /// progress's balls but not its runs).</summary>
        [Fact]
        public void TheOverInProgressAfterASimulatedOverCountsOnTheBowlingCard()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("TWENTY-20", out _));
            GameInstance game = MainActivity.game.instance;
            Func<bool> toMenu = () =>
            {
                if (run.Top is GameStateVersus || Game.Modal.Count > 0 || Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else if (run.Top is GameStateRunUp) run.Do("back", "wait 500");
                return run.Top is GameStateGameMenu;
            };
            Assert.True(run.Until(toMenu, 60000));
            InningStatistics inn = game.InningStatistics[game.InningNumber];
            int overs = inn.Over.Count;
            Assert.True(run.TapOption<GameStateGameMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateGameMatchMenu>("SIMULATION"));
            Assert.True(run.TapOption<GameStateSimulationMenu>("1 OVER"));
            Assert.True(run.Until(() => !game.QuickSim && inn.Over.Count == overs + 1 && run.Top is GameStateRunUp, 60000));
            Assert.True(run.Until(toMenu, 60000));
            var four = new BallStatistics { Result = BallStatistics.BallResult.Default, Runs = 4, Aux = "", Shot = "" };
            four.ID = four.Batsman = inn.Facing == 0 ? inn.Batter1 : inn.Batter2;
            inn.AddBall(four, -1, 0f, game, new GameStateDeliver(0));
            Assert.True(run.TapOption<GameStateGameMenu>("STATISTICS"));
            Assert.True(run.TapOption<GameStateGameStatsMenu>("BOWLING"));
            Assert.True(run.TapOption<GameStateGameBowlingStatsMenu>("SCORECARD"));
            Assert.True(run.Until(() => run.Top is GameStateBowlerScorecard));
            run.Do("wait 1000");

            Assert.True(inn.Simulated);
            Assert.Equal(inn.Runs - inn.Byes - inn.LegByes, inn.Bowler.Values.Sum(b => b.Runs));
        }

        /// <summary>A Slog quick match the player bats in (ball by ball, not statistical): at his
        /// first delivery, once the non-striker walks out, Back → MATCH → SIMULATION → 1 OVER. Every simulated ball leaves the
        /// bowler's hand at the crease; it left from the ground at his mark, behind him, rolled and
        /// could stop there with no one to field it, and the simulation waited for good. A run-out
        /// review of the first simulated ball leaves the non-striker as he was: it replayed the frames
        /// left from the run-up by hand (a quick simulation records none) and left him on their last
        /// one, walking on with no end to his walk, and the ball never ended.</summary>
        [Fact]
        public void SimulatedBallsInSlogLeaveTheBowlersHand()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            Assert.True(run.TapOption<GameStateMainMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateMatchMenu>("QUICK MATCH"));
            Assert.True(run.TapOption<GameStateQuickMatch>("SLOG"));
            GameInstance game = BatByHandToThePauseMenu(run);
            InningStatistics inn = game.InningStatistics[game.InningNumber];
            Player NonStriker() => game.Batsman[(inn.Facing + 1) % 2];
            // Back to the run-up, a tap for its next delivery, until Back finds the non-striker walking out to back up.
            Assert.True(run.Until(() =>
            {
                if (Game.Modal.Count > 0 || Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else if (run.Top is GameStateGameMenu && !NonStriker().Moving) run.Do("back", "wait 100");
                else if (run.Top is GameStateRunUp && NonStriker().Moving) run.Do("back", "wait 300");
                else if (run.Top is GameStateRunUp) run.Do("tap 480 270", "wait 300");
                return run.Top is GameStateGameMenu && NonStriker().Moving;
            }, 60000), $"{run.Top?.GetType().Name} on top, non-striker moving {NonStriker().Moving}, {inn.Balls} balls");
            Assert.True(run.TapOption<GameStateGameMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateGameMatchMenu>("SIMULATION"));
            Assert.True(run.TapOption<GameStateSimulationMenu>("1 OVER"));

            // Where each simulated ball was let go; the first is sent to a run-out review.
            var from = new Dictionary<GameState, Cricket.Utility.Maths.Vector3D>();
            Player nonStriker = null; Cricket.Utility.Maths.Vector3D before = null;
            Assert.True(run.Until(() =>
            {
                lock (GameInstance.drawLock)
                {
                    if (run.Top is GameStateDeliver d && d.bowlingAux != null) from[d] = d.bowlingAux.deliverFrom;
                    if (nonStriker == null && run.Top is GameStateDeliver r && r.fieldingAux != null && Game.Modal.Count == 0)
                    {
                        nonStriker = NonStriker();
                        before = nonStriker.Position.Copy();
                        r.gameAux.CheckUDRS_RunOut(r.fieldingAux, () => { });
                    }
                }
                return nonStriker != null && Game.Modal.Count == 0;
            }, 120000));
            Assert.Equal(before.ToString(), nonStriker.Position.ToString());
            Assert.True(run.Until(() => !game.QuickSim && inn.Over.Count == 1, 120000), $"{inn.Balls} balls, {run.Top?.GetType().Name} on top");
            Assert.NotEmpty(from);
            Assert.All(from.Values, p => Assert.True(p.Z > 0 && p.Y < 170, $"let go at {p.X}, {p.Y}, {p.Z}"));
        }

        /// <summary>A Slog quick match the player bats in: two balls faced by hand, then Back → MATCH →
        /// SIMULATION → INNING plays the rest ball by ball, and the batsmen score off the bat (the
        /// striker waited for the player's shot keys, so no stroke was played and only extras came).</summary>
        [Fact]
        public void SimulatedSlogInningsAfterBallsByHandScoresOffTheBat()
        {
            using var run = new GameRun();
            GameInstance game = SimulateSlogInningAfterBallsByHand(run, 2);
            InningStatistics inn = game.InningStatistics[0];
            Assert.True(run.Until(() => game.InningNumber == 1 || run.Top is GameStateMatchState, 900000), $"{inn.Balls} balls, {run.Top?.GetType().Name} on top");
            Assert.True(inn.Batsman.Values.Sum(b => b.Runs) > 0, $"{inn.Runs}/{inn.Wickets}, extras {inn.Extras}");
            Assert.Equal(inn.Runs, inn.Batsman.Values.Sum(b => b.Runs) + inn.Extras);
        }

        /// <summary>A Slog quick match the player bats in: a ball faced by hand, then Back → MATCH →
        /// SIMULATION → INNING; while the umpire signals the first simulated four or six, the side is
        /// made all out, so that ball ends the innings. The innings break follows with no replay (the
        /// new innings cleared QuickSim before the boundary's replay check, and an empty replay opened
        /// over the break).</summary>
        [Fact]
        public void ASimulatedInningsEndingInABoundaryOpensNoReplay()
        {
            using var run = new GameRun();
            GameInstance game = SimulateSlogInningAfterBallsByHand(run, 1);
            InningStatistics inn = game.InningStatistics[0];

            // The innings ends when the ball is recorded, after the signal.
            GameState under = null;
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                if (top is GameStateUmpireAnimation && under is GameStateBoundary && Game.Modal.Count > 0) inn.Wickets = game.Wickets;
                else if (top != null) under = top;
                return game.InningNumber == 1;
            }, 600000), $"{inn.Balls} balls, {run.Top?.GetType().Name} on top");
            Assert.True(run.Until(() => run.Top is GameStateReplay || run.Top is GameStateMatchState m && !m.firstRun, 60000), run.Top?.GetType().Name);
            Assert.IsType<GameStateMatchState>(run.Top);
        }
    }
}
