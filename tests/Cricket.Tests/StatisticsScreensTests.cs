/*
 * Checks end-of-match results, man of the match, rating changes and the simulation menu's
 * five-over choice on matches built from bare scores rather than played ones. Match turns
 * runs-and-wickets pairs into innings that alternate ZZA and ZZB as the batting side, and points
 * InningNumber at the last of them. Tests that add teams or touch the database put back or set up
 * that shared singleton state themselves.
 */
using System.Collections.Generic;
using Cricket.Main;
using Cricket.Main.GameObject;
using Utility.Input;
using Xunit;

namespace Cricket.Tests
{
    public class StatisticsScreensTests
    {
        public StatisticsScreensTests()
        {
            TestGame.Start();
        }

        /// <summary>
        /// Each pair in runsAndWickets is one innings (runs, then wickets): (150, 8, 151, 4) gives
        /// ZZA 150/8 then ZZB 151/4, with InningNumber 1.
        /// </summary>
        private static GameInstance Match(GameInstance.GameMode mode, params int[] runsAndWickets)
        {
            var game = new GameInstance(false);
            game.SetMode(mode);
            game.DuckworthLewisRuns = -1;
            game.BattingTeam = "ZZB";
            game.BowlingTeam = "ZZA";
            // Three or more pairs need the four-innings array of a Test; with three pairs the last
            // slot stays null.
            game.InningStatistics = new InningStatistics[runsAndWickets.Length / 2 > 2 ? 4 : 2];
            for (int i = 0; i < runsAndWickets.Length / 2; i++)
            {
                var inning = new InningStatistics(game);
                inning.Team1 = i % 2 == 0 ? "ZZA" : "ZZB";
                inning.Team2 = i % 2 == 0 ? "ZZB" : "ZZA";
                inning.Runs = runsAndWickets[i * 2];
                inning.Wickets = runsAndWickets[i * 2 + 1];
                game.InningStatistics[i] = inning;
            }
            game.InningNumber = runsAndWickets.Length / 2 - 1;
            return game;
        }

        [Fact]
        public void ResultNamesTheWinnerAndTheMargin()
        {
            // ZZB passes 150 with 4 down, so it wins by 10 - 4 = 6 wickets; in the second case ZZB
            // is all out 11 short, since 150 - 139 = 11.
            Assert.Equal("ZZB wins by 6 wickets", GameStateEndOfMatch.GetWinner(Match(GameInstance.GameMode.T20, 150, 8, 151, 4)));
            Assert.Equal("ZZA wins by 11 runs", GameStateEndOfMatch.GetWinner(Match(GameInstance.GameMode.T20, 150, 8, 139, 10)));
        }

        [Fact]
        public void TestSideBowledOutTwiceBehindLosesByTheMargin()
        {
            // ZZA 150 and 120 all out against ZZB's 400: the match ends after three innings.
            var game = Match(GameInstance.GameMode.Test, 150, 10, 400, 10, 120, 10);
            game.BattingTeam = "ZZA";
            game.BowlingTeam = "ZZB";
            // ZZB's 400 beats ZZA's 150 + 120 = 270 by 130 runs, with no fourth innings needed.
            Assert.Equal("ZZB wins by 130 runs", GameStateEndOfMatch.GetWinner(game));
        }

        [Fact]
        public void ManOfTheMatchWeighsWicketsAndFavoursTheWinners()
        {
            var game = Match(GameInstance.GameMode.T20, 150, 8, 151, 4);
            foreach (string side in new[] { "ZZA", "ZZB" })
            {
                var team = new Team();
                team.Players = new List<string>();
                for (int i = 1; i <= 11; i++)
                    team.Players.Add(side + i);
                TeamManager.Instance.TeamList[side] = team;
            }
            try
            {
                // ZZA1's 62 runs beat ZZB1's three wickets (60) until the winners' 10% is added.
                game.InningStatistics[0].Batsman["ZZA1"] = new BatsmanStatistics { Runs = 62 };
                game.InningStatistics[0].Bowler["ZZB1"] = new BowlerStatistics { Wickets = 3 };
                Assert.Equal("ZZB1", new GameStateEndOfMatch().GetMOM(game));
            }
            finally
            {
                // TeamList is a singleton, so the made-up sides are removed even when the
                // assertion fails, keeping them away from later tests.
                TeamManager.Instance.TeamList.Remove("ZZA");
                TeamManager.Instance.TeamList.Remove("ZZB");
            }
        }

        [Fact]
        public void AWinRaisesTheWinnersRatingAndLowersTheLosers()
        {
            TestGame.SetupDB();
            ProfileManager.Instance.Recreate("Ranking Tester");
            var end = new GameStateEndOfMatch { Parent = Match(GameInstance.GameMode.T20, 150, 8, 151, 4) };
            // CalculateScores is non-public, so the test reaches it through reflection on the
            // instance.
            var calculate = typeof(GameStateEndOfMatch).GetMethod("CalculateScores", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Both start on 1000, at a neutral venue: ZZB gains 20, and ZZA gives 20 less 5% of
            // the gap that opens (20), so 19.
            var scores = (float[])calculate.Invoke(end, new object[] { "ZZB", "ZZA", "", true });
            Assert.Equal(new[] { 1020f, 981f }, scores);
        }

        [Fact]
        public void FiveOversSimulatesToFiveOversAhead()
        {
            var game = Match(GameInstance.GameMode.T20, 40, 1, 0, 0);
            game.InningNumber = 0;
            var menu = new GameStateSimulationMenu();
            menu.Parent = game;
            game.State.Push(menu);
            // The buttons' layout needs the running activity; the choice is made by key instead.
            menu.firstRun = false;
            menu._index = 3;
            menu.keyPressed = true;
            // The held Enter key makes ProcessInput act on the option at _index 3, the five-over
            // choice, without laying out the buttons.
            SDL.key[SDL.SDLK_ENTER] = true;
            menu.ProcessInput(0);

            Assert.True(game.QuickSim);
            // QuickSimEnd is counted in overs from those already bowled: no overs are recorded in
            // this innings, so it ends at 0 + 5.
            Assert.Equal((float)(game.InningStatistics[0].Over.Count + 5), game.QuickSimEnd);
        }
    }
}
