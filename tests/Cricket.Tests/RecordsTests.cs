using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using Xunit;

namespace Cricket.Tests
{
    public class RecordsTests
    {
        /// <summary>A custom Twenty20 tournament with Australia the player's side: its first two
        /// matches are simulated from NEXT MATCH, each ending on the match summary, which writes
        /// the innings, batting and bowling history. The hub's RECORDS then lists every Australian
        /// with the runs and wickets of both matches, as the history has them.</summary>
        [Fact]
        public void RecordsAfterTwoMatchesListWhatTheirHistoryHolds()
        {
            using var run = new GameRun();
            Assert.True(run.ToMainMenu());
            Assert.True(run.ToCustomTournament());
            // A custom tournament: Twenty20, four teams in one pool.
            run.TapSettled(65, 90); run.TapSettled(65, 230); run.TapSettled(65, 230); run.TapSettled(65, 510);
            Assert.True(run.TapTo<GameStateTournamentTeamSelection>(880, 24), "GameStateTournamentTeamSelection");
            foreach (int y in new[] { 90, 155, 220, 285 }) run.TapSettled(480, y);
            Assert.True(run.Until(() => { run.TapSettled(880, 24); return run.Top is GameStateTournamentControlSelection; }));
            run.TapSettled(480, 90); run.TapSettled(880, 24);
            Assert.True(run.Until(() => Game.Modal.Count > 0));
            run.TapSettled(77, 24); run.TapSettled(880, 24);
            Assert.True(run.Until(() => run.Top is GameStateTournamentView));

            GameInstance g = MainActivity.game.instance;
            int summaries = 0;
            GameState last = null;
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                bool idle = !g.SimulateUntilGame && Game.Loader.Count == 0;
                if (top is GameStateTournamentView && idle) { if (summaries == 2) return true; run.TapSettled(880, 24); }
                if (top is GameStateTournamentNextMenu next)
                {
                    MenuOption o = next._option.First(m => m.Text == "SIMULATE");
                    // Once: a second tap would land on the lineup and leave a player out.
                    run.TapSettled(o.CenterX, o.CenterY);
                    Assert.True(run.Until(() => !(run.Top is GameStateTournamentNextMenu)));
                }
                if (top is GameStateLineupSelection) run.TapSettled(880, 24);
                run.SetUpSide();
                if (top is GameStateChooseBatOrField) run.TapSettled(480, 235);
                if (top is GameStateEndOfMatch && idle)
                {
                    if (top != last) summaries++;
                    last = top;
                    run.TapSettled(880, 24);
                }
                return false;
            }, 420000), $"{summaries} match summaries, {run.Top?.GetType().Name} on top");

            // Both matches' innings, and the batting and bowling of each innings, are in the history.
            var db = GameEngine.Database.DatabaseManager.Instance;
            db.SetCaching("main", false);
            var innings = db.ExecuteQuery("main", "select id, team1, team2 from innings_history");
            Assert.Equal(4, innings.Count);
            Assert.Equal(2, innings.Count(r => (string)r[1] == "Australia"));
            Assert.Equal(4L, db.ExecuteQuery("main", "select count(distinct inning_id) from batting_history")[0][0]);
            Assert.Equal(4L, db.ExecuteQuery("main", "select count(distinct inning_id) from bowling_history")[0][0]);

            // Menu → RECORDS: the batting records, a line for each Australian who batted, with his runs
            // from both matches.
            Assert.True(run.Until(() => { if (run.Top is GameStateTournamentView) { run.TapSettled(77, 24); run.TapSettled(200, 159); } return run.Top is GameStateGamePlayerBattingRecords; }));
            Assert.True(run.Until(() => run.Top._option.Count > 4));
            string[] australians = TeamManager.Instance.TeamList["Australia"].Players.ToArray();
            var batting = db.ExecuteQuery("main", "select player, sum(runs), count(*) from batting_history where balls > 0 group by player")
                .Where(r => australians.Contains((string)r[0])).ToList();
            Assert.Contains(batting, r => (long)r[2] == 2);
            var listed = run.Top._option.OfType<MenuListValueColumns>().ToDictionary(o => o.Text, o => o.ColumnValues[0]);
            foreach (var r in batting)
                Assert.Equal(r[1].ToString(), listed[(string)r[0]]);
            Assert.Equal(batting.Count, listed.Keys.Count(australians.Contains));
        }
    }
}
