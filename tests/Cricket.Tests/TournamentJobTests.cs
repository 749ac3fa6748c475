using System;
using System.Collections.Generic;
using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using Xunit;

namespace Cricket.Tests
{
    public class TournamentJobTests
    {
        [Fact]
        public void CustomTournamentOfComputerSidesPlaysItsFirstFixtureFromTheHub()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            Assert.True(run.ToCustomTournament());
            // A Slog tournament of four teams in two pools, every side left to the computer.
            run.TapSettled(65, 90); run.TapSettled(65, 90);
            run.TapSettled(65, 230); run.TapSettled(65, 230); run.TapSettled(895, 370); run.TapSettled(65, 510);
            Assert.True(run.TapTo<GameStateTournamentTeamSelection>(880, 24), "NEXT");
            foreach (int y in new[] { 90, 155, 220, 285 }) run.TapSettled(480, y);
            Assert.True(run.TapTo<GameStateTournamentPoolSelection>(880, 24), "NEXT");
            Assert.True(run.TapTo<GameStateTournamentControlSelection>(880, 24), "NEXT");
            Assert.True(run.TapTo<GameStateTournamentView>(880, 24), "OK");

            // NEXT simulates the first fixture on the hub's own game and comes back to the hub with its result;
            // it is played ball by ball at the frame rate (4 to 7 minutes here, more on a slower machine).
            GameInstance g = MainActivity.game.instance;
            Assert.Equal(GameInstance.GameMode.Slog, g.Mode);
            Assert.True(run.TapWhile<GameStateTournamentView>(880, 24), "NEXT");
            Assert.True(run.Until(() => g.TournamentResult.Count == 1 && run.Top is GameStateTournamentView, 1200000), "the first fixture stopped on " + run.Top);
        }

        [Fact]
        public void SquadPickedForThePlayersSideIsWhatItsFixtureOffersForTheXIAndEachXIHoldsItsKeeper()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            Assert.True(run.TapTo<GameStateMatchMenu>(480, 140) && run.TapTo<GameStateModeMenu>(480, 270) && run.TapTo<GameStateTournamentSelectionMenu>(480, 304));
            // Four Nations Cup, Australia the player's side: its squad (AUTO) is 15 of its 16.
            run.TapSettled(480, 89);
            Assert.True(run.TapTo<GameStateTournamentControlSelection>(880, 24));
            run.TapSettled(480, 90); run.TapSettled(880, 24);
            Assert.True(run.Until(() => Game.Modal.Count > 0));
            run.TapSettled(77, 24); run.TapSettled(880, 24);
            Assert.True(run.Until(() => run.Top is GameStateTournamentView));
            List<string> squad = new List<string>(TeamManager.Instance.TeamList["Australia"].Squad);
            Assert.Equal(15, squad.Count);

            // Its first fixture (NEXT, PLAY) reloads the teams before the lineup lists the squad.
            Assert.True(run.TapTo<GameStateTournamentNextMenu>(880, 24));
            run.TapSettled(480, 244);
            Func<bool> listed = () => run.Top is GameStateLineupSelection list && list._option.Count > 0;
            Assert.True(run.Until(() => { if (!listed()) run.TapSettled(480, 70); return listed(); }));
            Assert.Equal(squad.OrderBy(p => p), run.Top._option.OfType<MenuListValueColumns>().Select(o => o.Text.TrimEnd('*')).OrderBy(p => p));

            // South Africa's squad leaves out its named keeper: once both XIs are kept, each side's keeper is a
            // player of its XI, the team the match draws him for (no frame dropped).
            Assert.DoesNotContain("Stefan Mbelethu", TeamManager.Instance.TeamList["South Africa"].Squad);
            Assert.True(run.Until(() =>
            {
                if (listed()) run.TapSettled(880, 24);   // the XI as it stands
                else if (run.Top is GameStateLineupSelection) run.TapSettled(480, 70);   // the weather over it
                else run.SetUpSide();
                return run.Top is GameStateUmpireSelection || run.Top is GameStateToss;
            }), "stopped on " + run.Top);
            foreach (string t in new[] { "Australia", "South Africa" })
            {
                Team side = TeamManager.Instance.TeamList[t];
                Assert.Contains(side.Keeper, side.Players);
                Assert.Equal(t, TeamManager.Instance.FindTeam(side.Keeper, MainActivity.game.instance.BattingTeam, MainActivity.game.instance.BowlingTeam));
            }
        }

        [Fact]
        public void CustomTournamentOfFourIsSimulatedFromItsHubToTheFinalsWinner()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            Assert.True(run.ToCustomTournament());
            // A custom tournament: four teams in two pools, one game each, then the final.
            run.TapSettled(65, 230); run.TapSettled(65, 230); run.TapSettled(895, 370); run.TapSettled(65, 510);
            Assert.True(run.TapTo<GameStateTournamentTeamSelection>(880, 24), "NEXT");
            foreach (int y in new[] { 90, 155, 220, 285 }) run.TapSettled(480, y);
            Assert.True(run.TapTo<GameStateTournamentPoolSelection>(880, 24), "NEXT");
            Assert.True(run.TapTo<GameStateTournamentControlSelection>(880, 24), "NEXT");
            // Australia is the player's side; its squad is picked on the squad screen.
            run.TapSettled(480, 90); run.TapSettled(880, 24);
            Assert.True(run.Until(() => Game.Modal.Count > 0));
            run.TapSettled(77, 24); run.TapSettled(880, 24);
            Assert.True(run.Until(() => run.Top is GameStateTournamentView));

            GameInstance g = MainActivity.game.instance;
            Assert.Equal(new[] { "A", "B" }, g.TournamentFixtures.Keys.OrderBy(k => k));
            // Next simulates the computer sides' fixtures; the player's go through NEXT MATCH → SIMULATE.
            int simulated = 0;
            Assert.True(run.Until(() =>
            {
                if (run.Top is GameStateTournamentView && !g.SimulateUntilGame && Game.Loader.Count == 0 && Game.Modal.Count == 0 && !g.IsTournamentDone)
                    run.TapSettled(880, 24);
                // The player's side still names its eleven and, winning the toss, bats or bowls.
                if (run.Top is GameStateLineupSelection)
                    run.TapSettled(880, 24);
                run.SetUpSide();
                if (run.Top is GameStateChooseBatOrField)
                    run.TapSettled(480, 235);
                // The player sees the summary of his simulated match and goes on.
                if (run.Top is GameStateEndOfMatch)
                    run.TapSettled(880, 24);
                if (run.Top is GameStateTournamentNextMenu)
                {
                    run.TapSettled(480, 314);
                    Assert.True(run.Until(() => !(run.Top is GameStateTournamentNextMenu), 60000));
                    simulated++;
                }
                // A NEXT tapped while the final was being simulated waits for the hub, which then
                // leaves the finished tournament for the main menu.
                return g.IsTournamentDone && g.TournamentResult.Count == 3 && (run.Top is GameStateTournamentView || run.Top is GameStateMainMenu);
            }, 600000), "the tournament stopped on " + run.Top);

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
