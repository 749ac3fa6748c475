using System.Collections.Generic;
using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using CricketHeroesAndroid;
using Xunit;

namespace Cricket.Tests
{
    public class QuickMatchTests
    {
        /// <summary>Main menu → MATCH → QUICK MATCH → TWENTY-20 → weather → toss; the computer plays
        /// both sides, the first over ball by ball, then the in-match menu's SIMULATION bowls the rest (10 OVERS in the
        /// first innings, INNING in the second) through the innings break to the end-of-match screen,
        /// whose NEXT leads back to the main menu. The scorecard agrees with the balls, each innings
        /// ends at its 20 overs or all out, and the result with the scores.</summary>
        [Fact]
        public void Twenty20QuickMatchIsPlayedToItsResult()
        {
            using var run = new GameRun();
            // The quick match picked one human side; the computer plays both from the toss on.
            Assert.True(run.QuickMatchPastToss("TWENTY-20", out _));
            GameInstance game = MainActivity.game.instance;
            Assert.Equal(GameInstance.GameMode.T20, game.Mode);

            // The versus screen, each delivery ("Press any key for next delivery") and a wicket wait
            // for a tap, a replay for BACK; once the first over is bowled BACK opens the match menu. The innings break goes on with its header
            // button, the end of the match with NEXT once its summary is complete.
            InningStatistics first = game.InningStatistics[0];
            InningStatistics[] innings = null;
            List<string> summary = null;
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                bool bowled = first.Over.Count >= 1;
                if (Game.Tutorial.Count > 0 || Game.Modal.Count > 0) run.Do("tap 900 500", "wait 300");
                else if (top is GameStateVersus || top is GameStateFallOfWicket) run.Do("tap 480 270", "wait 300");
                else if (top is GameStateRunUp && !game.QuickSim) run.Do(bowled ? "back" : "tap 480 270", "wait 300");
                else if (top is GameStateReplay) run.Do("back", "wait 300");
                else if (top is GameStateGameMenu) run.TapOption<GameStateGameMenu>("MATCH");
                else if (top is GameStateGameMatchMenu) run.TapOption<GameStateGameMatchMenu>("SIMULATION");
                else if (top is GameStateSimulationMenu) run.TapOption<GameStateSimulationMenu>(game.InningNumber == 0 ? "10 OVERS" : "INNING");
                else if (top is GameStateMatchState) run.Do("tap 78 25", "wait 500");
                else if (top is GameStateEndOfMatch && top._option?.LastOrDefault()?.Text.StartsWith("Man of the Match: ") == true)
                {
                    innings ??= game.InningStatistics.ToArray();
                    summary ??= top._option.Select(o => o.Text).ToList();
                    run.Do("tap 882 25", "wait 500");
                }
                return top is GameStateMainMenu;
            }, 400000), $"back at the main menu: {run.Top?.GetType().Name} on top, {game.InningNumber}: {first.Runs}/{first.Wickets} in {first.Over.Count}");

            // The first innings, ball by ball: the over, batters and bowlers add up to its score.
            Assert.Equal(6, first.Over[0].Ball.Count(b => b.Valid));
            Assert.True(first.Over.Count == 20 || first.Wickets == 10, $"{first.Over.Count} overs, {first.Wickets} wickets");
            Assert.Equal(first.Runs, first.Over.Sum(o => o.Runs) + first.CurrentOver.Runs);
            Assert.Equal(first.Wickets, first.Over.Sum(o => o.Wickets) + first.CurrentOver.Wickets);
            Assert.Equal(first.Runs, first.Batsman.Values.Sum(b => b.Runs) + first.Extras);
            Assert.Equal(first.Wickets, first.Batsman.Values.Count(b => !string.IsNullOrEmpty(b.HowOut)));
            Assert.Equal(first.CountValidBalls, first.Bowler.Values.Sum(b => b.Balls));
            Assert.All(first.Bowler.Values, b => Assert.True(b.Balls <= 24, "a bowler bowls at most 4 overs"));

            // The chase, and the result drawn from both scores.
            InningStatistics second = innings[1];
            Assert.Equal(first.Team2, second.Team1);
            Assert.Equal(second.Runs, second.Batsman.Values.Sum(b => b.Runs) + second.Extras);
            Assert.True(second.Runs > first.Runs || second.Wickets == 10 || second.CountValidBalls == 120);
            string winner = second.Runs > first.Runs ? second.Team1 : first.Team1;
            Assert.Contains(summary, s => s.StartsWith(winner + " wins by"));
        }
    }
}
