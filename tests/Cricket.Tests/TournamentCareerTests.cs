/*
 * Tests of tournaments, domestic leagues and careers that set a GameInstance up as the selection
 * screens would, generate its fixtures and stand in for played matches by writing each side's
 * tallies directly. The checks cover fixture counts, points and net run rate, the move from pools
 * to semi-finals and a final, the standings screens, squad picking, trait objects and a generated
 * career player. Tournament and PlayPool are the two helpers, and they must be called in order:
 * fixtures are generated first, then PlayPool marks a pool finished, and only then do
 * StartNextGame or CheckDone advance the stage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using CricketHeroesAndroid.Main.GameObject.Career.Traits;
using Xunit;

namespace Cricket.Tests
{
    public class TournamentCareerTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so the shipped player, team and
        /// pitch databases are loaded again before every test.
        /// </summary>
        public TournamentCareerTests()
        {
            TestGame.Start();
            PlayerDescriptionManager.Instance.Load(TestGame.Shipped("data/players.bdb"));
            TeamManager.Instance.Load(TestGame.Shipped("data/teams.bdb"), null, true);
            PitchDescriptionManager.Instance.Load(TestGame.Shipped("data/pitches.bdb"));
        }

        // A tournament set up as the selection screens leave it: teams dealt into pools A, B, ...
        private static GameInstance Tournament(int pools, params string[] teams)
        {
            var g = new GameInstance(false);
            g.IsTournament = true;
            g.IsSeries = false;
            g.Mode = GameInstance.GameMode.T20;
            g.TournamentLocation = "AUS";
            g.TournamentPools = pools;
            g.KnockoutStage = 1;
            g.BestOf = 1;
            g.TournamentTop = -1;
            g.ClearTeam();
            // The pool letter is i * pools / teams.Length, so teams fill the pools in order. With
            // eight teams in two pools, i from 0 to 3 gives 'A' and i from 4 to 7 gives 'B'. With
            // one pool, every quotient is below 1, so all teams go into 'A'.
            for (int i = 0; i < teams.Length; i++)
                g.AddTeam(((char)('A' + i * pools / teams.Length)).ToString(), teams[i], TeamManager.Control.CPU);
            return g;
        }

        // Every fixture of the pool is played: the winners' tallies are set as the end of a match
        // leaves them and the pool's game counter reaches its last fixture.
        private static void PlayPool(GameInstance g, string pool, params string[] winners)
        {
            foreach (TournamentFixture f in g.TournamentFixtures[pool])
            {
                // Team2 wins only when it is listed and Team1 is not. When both sides are listed,
                // or neither is, Team1 wins.
                f.Winner = winners.Contains(f.Team1) || !winners.Contains(f.Team2) ? f.Team1 : f.Team2;
                string loser = f.Winner == f.Team1 ? f.Team2 : f.Team1;
                g.TeamList[pool][f.Winner].Wins++;
                g.TeamList[pool][loser].Losses++;
            }
            // Setting the counter to the fixture count marks the pool's last fixture as reached,
            // so GetNextGame on that pool then returns null.
            g.TournamentGameNumber[pool] = g.TournamentFixtures[pool].Count;
        }

        private static string[] Domestic()
        {
            // Returns the keys of every team that is not International, in the dictionary's own
            // order.
            return TeamManager.Instance.TeamList.Keys.Where(k => TeamManager.Instance.TeamList[k].Type != Team.TeamType.International).ToArray();
        }

        [Fact]
        public void EveryPairMeetsAsOftenAsTheGamesSetting()
        {
            string[] five = new[] { "Australia", "India", "Pakistan", "South Africa", Domestic()[0] };
            GameInstance g = Tournament(1, five);
            // The argument is how many times each pair meets, as the test's name and count check
            // show.
            g.GenerateFixtures(2);

            List<TournamentFixture> list = g.TournamentFixtures["A"];
            // Five teams: ten pairs, each twice; the odd team out of each round has a bye.
            Assert.Equal(20, list.Count);
            // Checking each ordered pair finds both missing meetings and extra ones, whichever
            // side is named Team1.
            foreach (string a in five)
                foreach (string b in five.Where(b => b != a))
                    Assert.Equal(2, list.Count(f => (f.Team1 == a && f.Team2 == b) || (f.Team1 == b && f.Team2 == a)));
            Assert.All(list, f => Assert.False(string.IsNullOrEmpty(f.Venue)));
        }

        [Fact]
        public void StandingsGoByPointsThenNetRunRate()
        {
            GameInstance g = Tournament(1, "Australia", "India", "Pakistan");
            g.MaximumOvers = 20;
            var pool = g.TeamList["A"];
            pool["Australia"].Wins = 1;
            pool["India"].Wins = 2;
            pool["Pakistan"].Wins = 1;
            pool["Pakistan"].Draws = 1;
            // India beat Australia 150/9 (20 overs) to 120 all out (16 overs): all out counts the full 20.
            var r = new TournamentResult
            {
                Runs = new Dictionary<string, float> { { "India", 150 }, { "Australia", 120 } },
                Overs = new Dictionary<string, float> { { "India", 20 }, { "Australia", 16 } },
                Wickets = new Dictionary<string, int> { { "India", 9 }, { "Australia", 10 } },
                Teams = new Dictionary<string, List<string>> { { "India", new List<string>() }, { "Australia", new List<string>() } },
            };
            pool["India"].Result.Add(r);
            pool["Australia"].Result.Add(r);

            // India's two wins give 8 and Pakistan's win plus draw give 5, so a win is worth 4 and
            // a draw 1. Australia's single win gives 4.
            Assert.Equal(8, pool["India"].Points);
            Assert.Equal(5, pool["Pakistan"].Points);
            // India scores 150/20 = 7.5 and concedes 120/20 = 6, because being all out counts the
            // full 20 overs, which gives 1.5.
            Assert.Equal(1.5f, pool["India"].CalculateNRR(20), 3);
            Assert.Equal(new[] { "India", "Pakistan", "Australia" }, g.GetTopTeams("A"));

            // Level on points, the better net run rate goes first.
            pool["Australia"].Draws = 1;
            // Australia's draw lifts it to 5 points, level with Pakistan. This result is added to
            // Pakistan only, so India's rate is unchanged. Pakistan's rate is 100/20 - 100/20 = 0,
            // ahead of Australia's 6 - 7.5 = -1.5.
            pool["Pakistan"].Result.Add(new TournamentResult
            {
                Runs = new Dictionary<string, float> { { "Pakistan", 100 }, { "India", 100 } },
                Overs = new Dictionary<string, float> { { "Pakistan", 20 }, { "India", 20 } },
                Wickets = new Dictionary<string, int> { { "Pakistan", 5 }, { "India", 5 } },
                Teams = new Dictionary<string, List<string>> { { "Pakistan", new List<string>() }, { "India", new List<string>() } },
            });
            Assert.Equal(new[] { "India", "Pakistan", "Australia" }, g.GetTopTeams("A"));
        }

        [Theory]
        [InlineData(4)]   // played: the part-over is closed into Over while ValidBalls still holds its 4 balls
        [InlineData(0)]   // the fast simulation: its short last over is in Over and ValidBalls is 0
        public void ChaseWonMidOverStoresTheOversBowledForTheNetRunRate(int validBalls)
        {
            GameInstance g = Tournament(1, "Australia", "India");
            g.GenerateFixtures(1);
            g.MaximumOvers = 20;
            g.currentFixture = g.TournamentFixtures["A"][0];
            g.BattingTeam = "India";
            g.BowlingTeam = "Australia";
            g.DuckworthLewisRuns = -1;
            // As the hub's NEXT plays a computer-only fixture: its end of match stores the result at once.
            g.SimulateUntilGame = true;
            g.InningStatistics = new InningStatistics[2];
            // Australia 120/9 in 20 overs; India chase it, 121/4 in 18.4 overs.
            for (int i = 0; i < 2; i++)
            {
                var inning = new InningStatistics(g) { Team1 = i == 0 ? "Australia" : "India", Team2 = i == 0 ? "India" : "Australia", Runs = 120 + i, Wickets = 9 - 5 * i };
                // 120 balls make 20 full overs, and 112 balls make 18 overs and 4 balls.
                for (int b = 0; b < (i == 0 ? 120 : 112); b++)
                {
                    // A new over starts on every sixth ball, so the chase's last over holds only 4
                    // balls.
                    if (b % 6 == 0) inning.Over.Add(new OverStatistics());
                    inning.Over[inning.Over.Count - 1].Ball.Add(new BallStatistics());
                }
                g.InningStatistics[i] = inning;
            }
            // The two InlineData cases show that the overs stored must not depend on ValidBalls.
            g.InningStatistics[1].ValidBalls = validBalls;
            g.InningNumber = 1;
            Pitch.Instance(g).Description = new PitchDescription();
            // The result also rates the sides, in the profile's own database.
            TestGame.SetupDB();
            ProfileManager.Instance.Recreate("Tester");
            var end = new GameStateEndOfMatch { Parent = g };
            g.State.Push(end);
            // With SimulateUntilGame set, this one input stores the result straight into the
            // pool's team tallies.
            end.ProcessInput(0);

            // 18 + 4/6 is about 18.667 overs, whichever way the part-over was recorded.
            Assert.Equal(18f + 4f / 6f, g.TeamList["A"]["India"].Result.Single().Overs["India"], 3);
            // 121 / 18.667 is about 6.482, and subtracting 120 / 20 = 6 gives about 0.482.
            Assert.Equal(121f / (18f + 4f / 6f) - 120f / 20f, g.TeamList["A"]["India"].CalculateNRR(20), 3);
        }

        [Fact]
        public void PoolWinnersGoThroughSemisToAFinal()
        {
            string[] d = Domestic();
            // The first four teams go into pool A and the four domestic sides into pool B.
            GameInstance g = Tournament(2, "Australia", "India", "Pakistan", "South Africa", d[0], d[1], d[2], d[3]);
            g.GenerateFixtures(1);
            // Four teams each meeting once make 4 * 3 / 2 = 6 fixtures.
            Assert.Equal(6, g.TournamentFixtures["A"].Count);

            PlayPool(g, "A", "India", "Pakistan");
            PlayPool(g, "B", d[1], d[3]);
            // The pool's counter is at its end, so no fixture is left to play in it.
            Assert.Null(g.GetNextGame("A"));
            g.StartNextGame(g, "A");

            Assert.Equal(GameInstance.TournamentStages.Semis, g.TournamentStage);
            // The pools are replaced by a single semi-final pool, C, which holds the two winners
            // from each pool.
            Assert.Equal(new[] { "C" }, g.TeamList.Keys.ToArray());
            Assert.Equal(new[] { "India", "Pakistan", d[1], d[3] }.OrderBy(t => t), g.TeamList["C"].Keys.OrderBy(t => t));
            Assert.Equal(2, g.TournamentFixtures["C"].Count);
            Assert.IsType<GameStateTournamentView>(g.PeekIntoState);

            // The first-named side wins each semi-final and meets the other winner in the final.
            string[] semiWinners = g.TournamentFixtures["C"].Select(f => f.Team1).ToArray();
            // Under PlayPool's rule, every Team1 in this list wins its semi-final.
            PlayPool(g, "C", semiWinners);
            g.StartNextGame(g, "C");

            Assert.Equal(GameInstance.TournamentStages.Finals, g.TournamentStage);
            // The final is found in the next pool letter, D.
            TournamentFixture final = g.GetNextGame("D");
            Assert.Equal(semiWinners.OrderBy(t => t), new[] { final.Team1, final.Team2 }.OrderBy(t => t));
        }

        [Fact]
        public void StandingsOfASinglePoolOfFourAreListed()
        {
            // The shipped Four Nations Cup: one pool of four, so no pool switcher above the table.
            GameInstance g = Tournament(1, "Australia", "India", "Pakistan", "South Africa");
            g.GenerateFixtures(1);
            // The instance is created only when none exists, so tests that share this static keep
            // the first one.
            if (CricketHeroesAndroid.MainActivity.Instance == null)
                CricketHeroesAndroid.MainActivity.Instance = new CricketHeroesAndroid.MainActivity();
            var view = new GameStateTournamentView() { Parent = g };
            view.CreateMenu();
            // Each team in the one pool gives one row of value columns.
            Assert.Equal(4, view._option.Count(o => o is Cricket.Main.UI.MenuListValueColumns));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void StandingsScreenListsAPoolWithOrWithoutThePoolSwitcher(int pools)
        {
            // A career league is one pool in its pool stage: no switcher, so the table is the first thing listed.
            GameInstance g = Tournament(pools, "Australia", "India", "Pakistan", "South Africa");
            g.GenerateFixtures(1);
            if (CricketHeroesAndroid.MainActivity.Instance == null)
                CricketHeroesAndroid.MainActivity.Instance = new CricketHeroesAndroid.MainActivity();
            var standings = new GameStateTournamentStandings() { Parent = g };
            standings.CreateMenu();
            // With one pool all four rows are listed. With two pools only one pool's table is
            // shown, so there are 4 / 2 = 2 rows.
            Assert.Equal(4 / pools, standings._option.Count(o => o is Cricket.Main.UI.MenuListValueColumns));
            // The points header "P" is present whether or not the pool switcher is shown.
            Assert.Contains(standings._option, o => o.Text == "P");
        }

        [Fact]
        public void DomesticLeagueGoesOnToAFinalOfItsTopTwo()
        {
            // The league as the domestic selection screen starts it (a series of its stages).
            DomesticManager.Instance.Load(TestGame.Shipped("data/domestic.bdb"));
            Domestic cup = DomesticManager.Instance.DomesticList["Coastal Cup"];
            var g = new GameInstance(false) { IsSeries = true, IsTournament = false };
            g.Mode = cup.Type;
            g.DomesticLeague = "Coastal Cup";
            // The number of pools is the number of keys in the first stage's games.
            g.TournamentPools = cup.Games[cup.StageSequence[0]].Keys.Count;
            g.ClearTeam();
            g.GenerateDomesticFixtures();
            Assert.Equal("League", g.DomesticStage);
            // Six fixtures fit four teams meeting once each.
            Assert.Equal(6, g.TournamentFixtures["A"].Count);

            string[] t = cup.Teams.ToArray();
            // By the final asserted below, t[0] and t[2] end first and second, with t[2] winning
            // wherever it plays.
            PlayPool(g, "A", t[2], t[0]);
            // CheckDone is what moves the league stage on; filling in the tallies alone does not.
            g.CheckDone("A");

            // The last league fixture played, the final pairs first against second.
            Assert.Equal("Final", g.DomesticStage);
            Assert.False(g.IsTournamentDone);
            TournamentFixture final = g.TournamentFixtures["F"].Single();
            Assert.Equal(new[] { t[0], t[2] }.OrderBy(x => x), new[] { final.Team1, final.Team2 }.OrderBy(x => x));

            // t[2] is the only winner listed, so t[2] wins the single final.
            PlayPool(g, "F", t[2]);
            g.CheckDone("F");
            Assert.True(g.IsTournamentDone);
        }

        [Fact]
        public void SquadOfTheSetSizeKeepsAKeeper()
        {
            GameInstance g = Tournament(1, "India", "Australia");
            g.SquadSize = 15;
            // The stored squad is emptied first, so the squad that follows must be chosen by
            // ProcessInput.
            TeamManager.Instance.TeamList["India"].Squad.Clear();
            var state = new GameStateSquadSelection(false, "India", "A") { Parent = g };

            // A computer side is picked at once, as the control selection's modal expects.
            state.ProcessInput(1);

            List<string> squad = TeamManager.Instance.TeamList["India"].Squad;
            Assert.True(state.Done);
            // Counting distinct names catches a player picked twice as well as a squad of the
            // wrong size.
            Assert.Equal(15, squad.Distinct().Count());
            Assert.All(squad, p => Assert.Contains(p, TeamManager.Instance.TeamList["India"].Players));
            Assert.Contains(squad, p => PlayerDescriptionManager.Instance.List[p].Keeper);
        }

        [Fact]
        public void EveryTraitTheCareerMenuOffersIsMade()
        {
            foreach (string t in new[] { "death_bowler", "maverick_bowler", "golden_arm_bowler", "nervous_bowler", "new_ball_bowler", "old_ball_bowler", "rhythm_bowler",
                "finisher", "irresponsible", "maverick_batsman", "nervous_starter", "slogger", "stone_waller", "technician" })
            {
                // The factory key is each trait name with the suffix "_attr"; the Assert.NotNull
                // that follows checks each key yields a trait.
                trait made = Factory.Make(t + "_attr");
                Assert.NotNull(made);
                // The trait name is passed as the failure message, so a failing trait can be
                // identified.
                Assert.False(string.IsNullOrEmpty(made.getTitle()), t);
            }
        }

        [Fact]
        public void CareerPlayerJoinsADomesticSideAndHisTraitCounts()
        {
            RegionalDescriptionManager.Instance.Load(TestGame.Shipped("data/regional.bdb"));
            PlayerDescription p = TeamManager.Instance.GeneratePlayer("Test Career", "Australia", 0, 0.6f, 0.05f, true);
            p.Attributes = new List<string> { "slogger" };
            bool done = false;
            // The completion callback sets done, and the assertion after it expects the callback
            // to have run before GenerateCareer returns.
            TeamManager.Instance.GenerateCareer(null, null, "Australia", 0, 0.6f, 0.05f, p, "Test Career", 18, 12, "Northern", () => done = true);

            Assert.True(done);
            string team = TeamManager.Instance.FindTeam("Test Career");
            Assert.Equal(Team.TeamType.Domestic, TeamManager.Instance.TeamList[team].Type);

            PlayerDescription career = PlayerDescriptionManager.Instance.List["Test Career"];
            career.Instance = new GameInstance(false);
            // The cache is cleared so Power is worked out again with traits switched off, which
            // gives the raw value.
            PlayerDescription.ClearTraitCache();
            PlayerDescription.AllowTraits = false;
            float raw = career.Power;
            PlayerDescription.AllowTraits = true;
            // With the slogger trait, Power is expected to be the raw value times 1.15, capped at
            // 100. A raw 90 would give 100, not 103.5.
            Assert.Equal(Math.Min(100f, raw * 1.15f), career.Power, 3);
        }
    }
}
