using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using CricketHeroesAndroid;
using Xunit;

namespace Cricket.Tests
{
    public class QuickMatchTests
    {
        /// <summary>Main menu → MATCH → QUICK MATCH → SLOG → weather → toss, then the computer plays
        /// both sides ball by ball through the match states until the first over is bowled.</summary>
        [Fact]
        public void SlogQuickMatchBowlsItsFirstOverBallByBall()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            Assert.True(run.TapWhile<GameStateMainMenu>(480, 139), "MATCH");
            Assert.True(run.TapWhile<GameStateMatchMenu>(480, 199), "QUICK MATCH");
            Assert.True(run.TapWhile<GameStateQuickMatch>(480, 89), "SLOG");
            Assert.True(run.Until(() => run.Top is GameStateShowWeather));
            Assert.True(run.TapWhile<GameStateShowWeather>(480, 270), "the weather screen waits for a tap");
            Assert.True(run.Until(() => run.Top is GameStateToss));

            // The quick match picked one human side; the computer plays both from the toss on.
            GameInstance game = MainActivity.game.instance;
            Assert.Equal(GameInstance.GameMode.Slog, game.Mode);
            foreach (string team in new[] { game.BattingTeam, game.BowlingTeam })
                TeamManager.Instance.Controls[team] = TeamManager.Control.CPU;
            Assert.True(run.TapWhile<GameStateToss>(275, 399), "HEADS, then the toss result");

            // The versus screen and each delivery wait for a tap ("Press any key for next
            // delivery"); a boundary's replay waits for BACK.
            InningStatistics first = game.InningStatistics[0];
            Assert.True(run.Until(() =>
            {
                if (run.Top is GameStateVersus || run.Top is GameStateRunUp) run.Do("tap 480 270");
                if (run.Top is GameStateReplay) run.Do("back", "wait 300");
                try { return first.Over.Count >= 1 && first.Over[0].Ball.Count(b => b.Valid) >= 6; }
                catch (System.ArgumentException) { return false; }   // the frame thread is adding a ball
            }, 150000), "the first over is bowled");
            Assert.Equal(6, first.Over[0].Ball.Count(b => b.Valid));
            Assert.Equal(5, game.MaximumOvers);
        }
    }
}
