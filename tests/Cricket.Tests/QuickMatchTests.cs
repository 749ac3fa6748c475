using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using CricketHeroesAndroid;
using Xunit;

namespace Cricket.Tests
{
    public class QuickMatchTests
    {
        /// <summary>Taps until the screen on top is no longer the one that was there.</summary>
        static bool TapOn<T>(GameRun run, int x, int y) where T : GameState
        {
            return run.Until(() => { if (run.Top is T) run.Do($"tap {x} {y}", "wait 400"); return !(run.Top is T); }, 20000);
        }

        /// <summary>Main menu → MATCH → QUICK MATCH → SLOG → weather → toss, then the computer plays
        /// both sides ball by ball through the match states until the first over is bowled.</summary>
        [Fact]
        public void SlogQuickMatchBowlsItsFirstOverBallByBall()
        {
            using var run = new GameRun();
            Assert.True(run.Until(() => run.Top is GameStateTitle));
            Assert.True(run.Until(() => { run.Do("tap 480 270", "wait 400"); return run.Top is GameStateMainMenu; }));
            Assert.True(TapOn<GameStateMainMenu>(run, 480, 139), "MATCH");
            Assert.True(TapOn<GameStateMatchMenu>(run, 480, 199), "QUICK MATCH");
            Assert.True(TapOn<GameStateQuickMatch>(run, 480, 89), "SLOG");
            Assert.True(run.Until(() => run.Top is GameStateShowWeather));
            Assert.True(TapOn<GameStateShowWeather>(run, 480, 270), "the weather screen waits for a tap");
            Assert.True(run.Until(() => run.Top is GameStateToss));

            // The quick match picked one human side; the computer plays both from the toss on.
            GameInstance game = MainActivity.game.instance;
            Assert.Equal(GameInstance.GameMode.Slog, game.Mode);
            foreach (string team in new[] { game.BattingTeam, game.BowlingTeam })
                TeamManager.Instance.Controls[team] = TeamManager.Control.CPU;
            Assert.True(TapOn<GameStateToss>(run, 275, 399), "HEADS, then the toss result");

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
