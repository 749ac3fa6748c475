using System.Linq;
using Cricket.Main;
using CricketHeroesAndroid;
using GameSparks.Core;
using Xunit;

namespace Cricket.Tests
{
    public class TournamentJobTests
    {
        // A tap once the screen has settled and any hint over it has been tapped away.
        static void Tap(GameRun run, int x, int y)
        {
            run.Do("wait 700");
            for (int i = 0; i < 10 && (Game.Tutorial.Count > 0 || GameState.AnimatingOut); i++) run.Do("tap 900 500", "wait 500");
            run.Do("tap " + x + " " + y, "wait 400");
        }

        [Fact]
        public void CustomTournamentOfFourIsSimulatedFromItsHubToTheFinalsWinner()
        {
            using var run = new GameRun();
            Assert.True(run.Until(() => run.Top is GameStateTitle));
            Assert.True(run.Until(() => { run.Do("tap 900 500", "wait 400"); return run.Top is GameStateMainMenu; }));
            // Simulating a match the player takes part in is paid for online: sign in, and the
            // test itself gives the account its hero bucks.
            Tap(run, 77, 24); Tap(run, 200, 90);
            Assert.True(run.Until(() => MainActivity.Instance.IsConnected));
            GSLocalBackend.GrantCurrency("hero_bucks", 5);

            // MATCH, NEW GAME, TOURNAMENT, CUSTOM: four teams in two pools, one game each, then the final.
            Tap(run, 480, 140); Assert.True(run.Until(() => run.Top is GameStateMatchMenu));
            Tap(run, 480, 270); Assert.True(run.Until(() => run.Top is GameStateModeMenu));
            Tap(run, 480, 304); Assert.True(run.Until(() => run.Top is GameStateTournamentSelectionMenu));
            Tap(run, 480, 154); Tap(run, 480, 154); Assert.True(run.Until(() => run.Top is GameStateTournamentMenu));
            Tap(run, 65, 230); Tap(run, 65, 230); Tap(run, 895, 370); Tap(run, 65, 510);
            Tap(run, 880, 24); Assert.True(run.Until(() => run.Top is GameStateTournamentTeamSelection));
            foreach (int y in new[] { 90, 155, 220, 285 }) Tap(run, 480, y);
            Tap(run, 880, 24); Assert.True(run.Until(() => run.Top is GameStateTournamentPoolSelection));
            Tap(run, 880, 24); Assert.True(run.Until(() => run.Top is GameStateTournamentControlSelection));
            // Australia is the player's side; its squad is picked on the squad screen.
            Tap(run, 480, 90); Tap(run, 880, 24);
            Assert.True(run.Until(() => Game.Modal.Count > 0));
            Tap(run, 77, 24); Tap(run, 880, 24);
            Assert.True(run.Until(() => run.Top is GameStateTournamentView));

            GameInstance g = MainActivity.game.instance;
            Assert.Equal(new[] { "A", "B" }, g.TournamentFixtures.Keys.OrderBy(k => k));
            // Next simulates the computer sides' fixtures; the player's go through NEXT MATCH → SIMULATE.
            int simulated = 0;
            Assert.True(run.Until(() =>
            {
                if (run.Top is GameStateTournamentView && !g.SimulateUntilGame && Game.Loader.Count == 0 && Game.Modal.Count == 0 && !g.IsTouramentDone)
                    Tap(run, 880, 24);
                // The player's side still names its eleven and, winning the toss, bats or bowls.
                if (run.Top is GameStateLineupSelection || run.Top is GameStateBattingOrder)
                    Tap(run, 880, 24);
                if (run.Top is GameStateChooseBatOrField)
                    Tap(run, 480, 235);
                // The player sees the summary of his simulated match and goes on.
                if (run.Top is GameStateEndOfMatch)
                    Tap(run, 880, 24);
                if (run.Top is GameStateTournamentNextMenu)
                {
                    Tap(run, 480, 314);
                    Assert.True(run.Until(() => !(run.Top is GameStateTournamentNextMenu), 10000));
                    simulated++;
                }
                return g.IsTouramentDone && g.TournamentResult.Count == 3 && run.Top is GameStateTournamentView;
            }, 120000));

            // The pool winners met in the final, whose winner heads its table; each match kept both scorecards.
            string final = g.TournamentFixtures.Keys.Single();
            TournamentFixture f = g.TournamentFixtures[final].Single();
            Assert.Equal(GameInstance.TournamentStages.Finals, g.TournamentStage);
            Assert.Equal(f.Winner, g.GetTopTeams(final)[0]);
            Assert.Contains(f.Winner, new[] { f.Team1, f.Team2 });
            TournamentResult r = g.TeamList[final][f.Winner].Result.Single();
            Assert.Equal(2, r.BattingScorecard.Count(c => c.Count > 0));
            Assert.True(r.Runs[f.Team1] > 0 && r.Runs[f.Team2] > 0);
            Assert.InRange(simulated, 1, 2);
        }
    }
}
