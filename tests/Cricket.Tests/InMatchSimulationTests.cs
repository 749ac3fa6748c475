using System.Linq;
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
            Assert.True(run.ToMainMenu());
            Assert.True(run.TapOption<GameStateMainMenu>("MATCH"));
            Assert.True(run.TapOption<GameStateMatchMenu>("QUICK MATCH"));
            Assert.True(run.TapOption<GameStateQuickMatch>("TWENTY-20"));
            Assert.True(run.Until(() => run.Top is GameStateShowWeather));
            Assert.True(run.Until(() => { if (run.Top is GameStateShowWeather) run.Do("tap 480 270", "wait 400"); return run.Top is GameStateToss; }));
            GameInstance game = MainActivity.game.instance;
            foreach (string team in new[] { game.BattingTeam, game.BowlingTeam })
                TeamManager.Instance.Controls[team] = TeamManager.Control.CPU;
            Assert.True(run.Until(() => { if (run.Top is GameStateToss) run.Do("tap 275 399", "wait 400"); return !(run.Top is GameStateToss); }), "HEADS");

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
    }
}
