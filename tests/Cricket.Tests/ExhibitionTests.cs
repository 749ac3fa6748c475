using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using Xunit;

namespace Cricket.Tests
{
    public class ExhibitionTests
    {
        /// <summary>Taps the middle of the top screen's first option that matches until the screen
        /// on top changes (or, with stay, once the tap has landed).</summary>
        static bool Tap<T>(GameRun run, System.Func<MenuOption, bool> which, bool stay = false) where T : GameState
        {
            return run.Until(() =>
            {
                if (!(run.Top is T))
                    return !stay;
                MenuOption o = null;
                try { o = run.Top._option?.FirstOrDefault(which); } catch (System.InvalidOperationException) { }
                if (o == null || GameState.AnimatingOut || Game.Modal.Count > 0)
                    return false;
                run.Do($"tap {(o.X1 + o.X2) / 2} {(o.Y1 + o.Y2) / 2}", "wait 400");
                return stay || !(run.Top is T);
            }, 20000);
        }

        static bool Tap<T>(GameRun run, string text) where T : GameState => Tap<T>(run, o => o.Text == text);

        /// <summary>Main menu → MATCH → NEW GAME → EXHIBITION → TWENTY-20, NIGHT, the third ground,
        /// the weather, the third and fourth sides, both given to the computer; their sides and
        /// umpires are picked for them, the toss is automatic, the match starts with them, and,
        /// each innings simulated from the in-match menu, ends on the end-of-match screen.</summary>
        [Fact]
        public void ExhibitionChoicesReachTheMatchAndItEnds()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            Assert.True(Tap<GameStateMainMenu>(run, "MATCH"));
            Assert.True(Tap<GameStateMatchMenu>(run, "NEW GAME"));
            Assert.True(Tap<GameStateModeMenu>(run, "EXHIBITION"));
            Assert.True(Tap<GameStateFormatMenu>(run, "TWENTY-20"));
            Assert.True(Tap<GameStateTimeMenu>(run, "NIGHT"));

            Assert.True(run.Until(() => run.Top is GameStateVenueSelection));
            string venue = null;
            Assert.True(Tap<GameStateVenueSelection>(run, o => o.Index == 12 && (venue = o.Text) != null, true));
            Assert.True(run.Until(() => { run.Do("tap 880 24", "wait 400"); return !(run.Top is GameStateVenueSelection); }));
            // The weather is shown over the venue screen until a tap (here below the team rows).
            Assert.True(run.Until(() => { run.Do("tap 480 500", "wait 400"); return run.Top is GameStateTeamSelection; }));

            string[] teams = new string[2];
            Assert.True(Tap<GameStateTeamSelection>(run, o => o.Index == 2 && (teams[0] = o.Text) != null, true));
            Assert.True(Tap<GameStateTeamSelection>(run, o => o.Index == 3 && (teams[1] = o.Text) != null, true));
            Assert.True(run.Until(() => { run.Do("tap 880 24", "wait 400"); return run.Top is GameStateControlSelection; }));
            Assert.True(Tap<GameStateControlSelection>(run, o => o.Index == 0, true));
            Assert.True(run.Until(() => TeamManager.Instance.Controls.Values.All(c => c == TeamManager.Control.CPU)));
            Assert.True(run.Until(() => { run.Do("tap 880 24", "wait 400"); return !(run.Top is GameStateControlSelection); }));

            GameInstance game = MainActivity.game.instance;
            Assert.True(run.Until(() => run.Top is GameStateVersus || run.Top is GameStateRunUp || run.Top is GameStateChooseBatsman, 30000));
            Assert.Equal(GameInstance.GameMode.T20, game.Mode);
            Assert.Equal(20, game.MaximumOvers);
            Assert.Equal(1800, game.StartTime);
            Assert.Equal(venue, game.PitchDescription.Name);
            Assert.Equal(teams.OrderBy(t => t), new[] { game.BattingTeam, game.BowlingTeam }.OrderBy(t => t));
            Assert.All(game.OfficiatingUmpires, u => Assert.False(string.IsNullOrEmpty(u)));
            // The picked XI is the side that bats.
            Assert.Equal(game.Expected, TeamManager.Instance.TeamList[game.BattingTeam].Players.Count);
            Assert.Same(TeamManager.Instance.TeamList[game.BattingTeam].Players, game.InningStatistics[0].BattingList);

            // Each innings is simulated from the in-match menu (MATCH → SIMULATION → INNING) at its
            // first ball (a delivery played live waits for a tap).
            int simulated = -1;
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                if (Game.Tutorial.Count > 0)
                    run.Do("tap 480 24", "wait 300");
                else if (Game.Modal.Count > 0 || GameState.StartShowingModalTutorial || GameState.AnimatingOut)
                    run.Do("wait 100");
                else if (top is GameStateRunUp && game.InningNumber != simulated)
                    run.Do("back", "wait 500");
                else if (top is GameStateGameMenu) Tap<GameStateGameMenu>(run, "MATCH");
                else if (top is GameStateGameMatchMenu) Tap<GameStateGameMatchMenu>(run, "SIMULATION");
                else if (top is GameStateSimulationMenu) { simulated = game.InningNumber; Tap<GameStateSimulationMenu>(run, "INNING"); }
                else if (top is GameStateVersus) run.Do("tap 480 270", "wait 300");
                else if (top is GameStateMatchState) run.Do("tap 78 24", "wait 300");   // the innings break goes on from its header
                return top is GameStateEndOfMatch;
            }, 120000));
            InningStatistics first = game.InningStatistics[0], second = game.InningStatistics[1];
            Assert.Equal(teams.OrderBy(t => t), new[] { first.Team1, second.Team1 }.OrderBy(t => t));
            Assert.True(second.Runs > first.Runs || second.Wickets == game.Wickets || second.Over.Count == game.MaximumOvers, "the chase ends with a result");
        }

        /// <summary>The computer's openers walk out before a human bowling side has named its
        /// bowler; the match goes on to the human's bowler choice.</summary>
        [Fact]
        public void ComputerBattingFirstAgainstAHumanAttackReachesTheBowlerChoice()
        {
            using var run = new GameRun();
            // The computer tosses for both sides; once the sides are settled the bowling side is the human's.
            Assert.True(run.QuickMatchPastToss("SLOG", out _));
            GameInstance game = MainActivity.game.instance;
            Assert.True(run.Until(() => run.Top is GameStateVersus));
            Assert.Equal(game.WonToss, TeamManager.Instance.CPUTeam(game));   // the side the toss screen names
            TeamManager.Instance.Controls[game.BowlingTeam] = TeamManager.Control.HumanKeyboard;
            Assert.True(run.Until(() => { if (run.Top is GameStateVersus) run.Do("tap 480 270", "wait 300"); return run.Top is GameStateChooseBowler; }));
            Assert.True(TeamManager.Instance.IsCPUBatting(game));
        }
    }
}
