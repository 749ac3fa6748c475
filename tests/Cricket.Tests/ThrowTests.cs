using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cricket.Main;
using Cricket.Main.Auxiliary;
using Cricket.Main.GameObject;
using Cricket.Utility.Maths;
using Xunit;

namespace Cricket.Tests
{
    /// <summary>
    /// Who may take a throw (FieldingAux.FindBallFielderCollision), and the caught ball, on a quick-simulated match.
    /// </summary>
    public class ThrowTests
    {
        /// <summary>Two fielders who chased the same ball, 14 apart (as a simulated fixture left them):
        /// the throw is not taken out of the thrower's hand by the one beside him, who would throw it
        /// back for the first to take in turn, the two passing it between them with the ball never dead.</summary>
        [Fact]
        public void AThrowIsNotTakenByTheFielderBesideTheThrower()
        {
            GameInstance game = Fielded();
            game.Fielder[4].Position = new Vector3D(-55.6f, -27.5f, 0);
            game.Fielder[8].Position = new Vector3D(-68.2f, -21.5f, 0);
            var fielding = new FieldingAux(game, new GameAux(game)) { thrownBy = 4, thrownFrom = game.Fielder[4].Position.Copy() };
            Ball ball = Ball.Instance(game);
            ball.State = Ball.BallState.Thrown;
            ball.Position = new Vector3D(-46.2f, -5.1f, 25.9f);   // one step out of the thrower's hand

            Assert.Null(fielding.FindBallFielderCollision(new BattingAux(game, fielding.Game), 1f, false));
        }

        /// <summary>A catch stops the ball where it is taken, here in the air (FieldingAux._CheckWicket);
        /// the fall of wicket still moves it each frame, and its place stays finite, so the replay's
        /// camera, which follows the ball, still draws the scene.</summary>
        [Fact]
        public void ABallCaughtInTheAirKeepsAFinitePlaceThroughTheFallOfWicket()
        {
            GameInstance game = Fielded();
            var fielding = new FieldingAux(game, new GameAux(game));
            // A pace bowler's ball: a spinner's gets its dip before the wind, and is never still.
            game.Bowler.Name = TeamManager.Instance.TeamList[game.BowlingTeam].Players.First(n => !PlayerDescriptionManager.Instance.List[n].Type.ToString().EndsWith("Spin"));
            Pitch.Instance(game).Description = new PitchDescription { Wind = new Vector3D(2f, 1f, 0f) };
            Ball ball = Ball.Instance(game);
            ball.State = Ball.BallState.Hit;
            ball.Position = new Vector3D(120f, 260f, 33f);
            ball.Velocity = new Vector3D(1f, 2f, 0.5f);

            fielding._CheckWicket(true, null, null, null, null, null);
            for (int frame = 0; frame < 5; frame++)
                ball.Update(false, 1f, 0f, PlayerDescription.HandType.Right, new Vector3D(), true, false, 0f, GameInstance.GameMode.None, game);

            Assert.Equal(Ball.BallState.Caught, ball.State);
            Assert.True(float.IsFinite(ball.Position.X) && float.IsFinite(ball.Position.Y) && float.IsFinite(ball.Position.Z), $"{ball.Position.X}, {ball.Position.Y}, {ball.Position.Z}");
        }

        /// <summary>After a run out in batting practice (GameAux.WicketRunout) play goes on to the next
        /// delivery, as after a practice lbw; it was left on the run-out delivery.</summary>
        [Fact]
        public void ARunOutInPracticeGoesOnToTheNextDelivery()
        {
            GameInstance game = Fielded();
            game.IsPracticing = GameInstance.PracticeMode.Batting;
            var names = TeamManager.Instance.TeamList[game.BattingTeam].Players;
            game.Batsman = new[] { new Player { Name = names[0] }, new Player { Name = names[1] } };
            game.InningStatistics[0] = new InningStatistics(game);
            typeof(GameInstance).GetField("umpire", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, new Player[] { new Player(), new Player() });
            var aux = new GameAux(game) { ofacing = 0 };
            var fielding = new FieldingAux(game, aux) { dived = new List<string>() };
            var deliver = new GameStateDeliver(0);
            game.AddState(deliver);

            aux.WicketRunout(new BattingAux(game, aux), new BowlingAux(game, aux), fielding, game.Fielder[4].Name, 1, deliver);

            Assert.IsType<GameStateChooseDelivery>(game.PeekIntoState);
        }

        /// <summary>A quick-simulated match with the bowling side's players on the field.</summary>
        private static GameInstance Fielded()
        {
            TestGame.Start();
            TestGame.LoadRosters();
            GameInstance game = new GameInstance(false, true);
            var names = TeamManager.Instance.TeamList[game.BowlingTeam].Players;
            game.Fielder = Enumerable.Range(0, 9).Select(i => new Player { Name = names[i], Position = new Vector3D(300, 100 * i, 0) }).ToArray();
            game.WicketKeeper = new Player { Name = names[9], Position = new Vector3D(-5, -130, 0) };
            game.Bowler = new Player { Name = names[10], Position = new Vector3D(20, 90, 0) };
            return game;
        }
    }
}
