using System;
using System.IO;
using Cricket.Main;
using Cricket.Main.Auxiliary;
using Cricket.Main.GameObject;
using Cricket.Utility.Maths;
using Xunit;

namespace Cricket.Tests
{
    /// <summary>
    /// How GameAux.NextBall records the end of a ball (runs, byes, leg byes, wides, no-balls) in
    /// a quick-simulated match, where the umpire's signal is not drawn.
    /// </summary>
    public class BallOutcomeTests
    {
        private readonly GameInstance game;
        private readonly GameAux aux;
        private readonly BattingAux batting;
        private readonly BowlingAux bowling;
        private readonly FieldingAux fielding;
        private readonly GameStateDeliver deliver;

        public BallOutcomeTests()
        {
            TestGame.Start();
            TestGame.LoadRosters();

            game = new GameInstance(false, true);
            string striker = TeamManager.Instance.TeamList[game.BattingTeam].Players[0];
            string other = TeamManager.Instance.TeamList[game.BattingTeam].Players[1];
            game.Batsman = new Player[] { new Player { Name = striker }, new Player { Name = other } };
            game.Bowler = new Player { Name = TeamManager.Instance.TeamList[game.BowlingTeam].Players[0] };
            InningStatistics inning = new InningStatistics(game);
            inning.Start();
            inning.Batter1 = striker;
            inning.Batter2 = other;
            inning.Bowler1 = game.Bowler.Name;
            game.InningStatistics[0] = inning;
            Ball.Set(game, new Ball(true));

            deliver = new GameStateDeliver(0);
            game.State.Push(deliver);
            deliver.Parent = game;
            aux = new GameAux(game);
            aux.ofacing = 0;
            batting = new BattingAux(game, aux);
            bowling = new BowlingAux(game, aux);
            fielding = new FieldingAux(game, aux);
        }

        [Fact]
        public void RunsOffThePadAreLegByes()
        {
            batting.hitPad = true;
            batting.runs = 2;
            aux.NextBall(batting, bowling, fielding, deliver);
            Assert.Equal(BallStatistics.BallResult.LegBye, game.InningStatistics[0].LastBall.Result);
            Assert.Equal(2, game.InningStatistics[0].LastBall.Runs);
        }

        [Fact]
        public void ANoBallOffTheBatCountsItsRunsAndGivesAFreeHitOutsideTests()
        {
            game.Mode = GameInstance.GameMode.T20;
            batting.hit = true;
            batting.runs = 1;
            bowling.isNoBall = true;
            aux.NextBall(batting, bowling, fielding, deliver);
            Assert.Equal(BallStatistics.BallResult.NoBall, game.InningStatistics[0].LastBall.Result);
            Assert.Equal(1, game.InningStatistics[0].LastBall.Runs);
            Assert.True(Ball.Instance(game).FreeHit);
        }
    }
}
