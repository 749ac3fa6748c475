using System.Linq;
using Cricket.Main;
using Cricket.Main.Auxiliary;
using Cricket.Main.GameObject;
using Cricket.Utility.Maths;
using Xunit;

namespace Cricket.Tests
{
    /// <summary>
    /// Who may take a throw, through FieldingAux.FindBallFielderCollision on a quick-simulated match.
    /// </summary>
    public class ThrowTests
    {
        /// <summary>Two fielders who chased the same ball, 14 apart (as a simulated fixture left them):
        /// the throw is not taken out of the thrower's hand by the one beside him, who would throw it
        /// back for the first to take in turn, the two passing it between them with the ball never dead.</summary>
        [Fact]
        public void AThrowIsNotTakenByTheFielderBesideTheThrower()
        {
            TestGame.Start();
            TestGame.LoadRosters();
            GameInstance game = new GameInstance(false, true);
            var names = TeamManager.Instance.TeamList[game.BowlingTeam].Players;
            game.Fielder = Enumerable.Range(0, 9).Select(i => new Player { Name = names[i], Position = new Vector3D(300, 100 * i, 0) }).ToArray();
            game.WicketKeeper = new Player { Name = names[9], Position = new Vector3D(-5, -130, 0) };
            game.Bowler = new Player { Name = names[10], Position = new Vector3D(20, 90, 0) };
            game.Fielder[4].Position = new Vector3D(-55.6f, -27.5f, 0);
            game.Fielder[8].Position = new Vector3D(-68.2f, -21.5f, 0);
            var fielding = new FieldingAux(game, new GameAux(game)) { thrownBy = 4, thrownFrom = game.Fielder[4].Position.Copy() };
            Ball ball = Ball.Instance(game);
            ball.State = Ball.BallState.Thrown;
            ball.Position = new Vector3D(-46.2f, -5.1f, 25.9f);   // one step out of the thrower's hand

            Assert.Null(fielding.FindBallFielderCollision(new BattingAux(game, fielding.Game), 1f, false));
        }
    }
}
