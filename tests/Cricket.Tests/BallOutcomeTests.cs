using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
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

        /// <summary>A new ball asked for (the umpire's menu) on a ball whose every vertex stands 1.2 from its
        /// centre: Fix pulls them back toward the unit sphere until no more than a fifth lie outside, and ends.</summary>
        [Fact]
        public void FixingAMisshapenBallPullsItBackAndEnds()
        {
            Ball ball = new Ball();
            var frame = ball.GetModel(0, GameInstance.GameMode.T20).Base.First;
            for (int i = 0; i < frame.VertexCount; i++)
                for (int k = 0; k < 3; k++) frame.vertexList[i, k] *= 1.2f;
            Assert.Equal(1f, ball.GetOutside(0, GameInstance.GameMode.T20));
            Assert.True(Task.Run(() => ball.Fix(0, GameInstance.GameMode.T20, 0.2f)).Wait(10000), "Fix did not end");
            Assert.True(ball.GetOutside(0, GameInstance.GameMode.T20) <= 0.2f);
            new Ball();   // the cached ball models back as loaded
        }

        /// <summary>A ball that has recorded the same frame twice (the repeat kept as null) and has not
        /// yet bounced is restored into another, which set to the repeated frame by its index shows the
        /// last real one; and a ball hit in the air before it lands is copied for a prediction: each keeps
        /// what the ball had.</summary>
        [Fact]
        public void ARestoredOrCopiedBallKeepsItsStateAsItWas()
        {
            bool doUpdate = GameObjectReplay.DoUpdate;
            GameObjectReplay.DoUpdate = true;
            Ball played = new Ball(true);
            played.AddReplay();
            played.AddReplay();
            GameObjectReplay.DoUpdate = doUpdate;
            Ball restored = new Ball(true);
            restored.Restore(played);
            Assert.Equal(2, restored.Replay.Count);
            Assert.Null(restored.Replay[1]);
            Assert.Null(restored.BouncedAt);
            restored.Position = new Vector3D();
            ((GameObject)restored).SetReplay(1);   // a frame by its index, as any game object's
            Assert.Equal(played.Position.Y, restored.Position.Y);

            Assert.True(new Ball(true) { InAir = true }.Copy().InAir);
        }

        /// <summary>The live ball's wear with no ball model cached (3D off) is none; and a live ball bowled
        /// as it was made (its state never set through State) records its bowl path over the pitch in a
        /// Test match's update as in the others'.</summary>
        [Fact]
        public void ALiveBallWithoutItsModelOrBowlPathStillUpdates()
        {
            OptionsManager.Instance.Use3D = false;
            try
            {
                Assert.Equal(0f, Ball.Instance(game).GetDamage(0, GameInstance.GameMode.T20, game));
            }
            finally
            {
                OptionsManager.Instance.Use3D = true;
            }

            Pitch.Instance(game).Description = new PitchDescription { Temperature = 25, Wind = new Vector3D() };
            Ball ball = Ball.Instance(game);
            ball.Position = new Vector3D(0, 0, 10);
            ball.UpdateTest(true, 1f, 0, 1, PlayerDescription.HandType.Right, null, false, false, 0, game);
            Assert.Single(ball.BowlPath);
        }

        /// <summary>A live ball pitching with side spin: its accuracy, which scales the seam's kick, reads
        /// each vertex round the contact at its own texture place. The test ball (6 vertices, each in 4
        /// faces, all round the contact while it is not yet drawn) with only vertices 4 and 5 at the
        /// texture's middle pitches as with all of them there.</summary>
        [Fact]
        public void PitchingAccuracyReadsEachVertexsOwnTexturePlace()
        {
            Pitch.Instance(game).Description = new PitchDescription { Temperature = 25, Wind = new Vector3D() };
            PlayerDescriptionManager.Instance.ActiveBowlerDescription(game).ActualSpeed = 120;   // the pace the seam kicks most at
            Vector3D Pitched(int middleFrom, bool test)
            {
                Ball ball = new Ball();
                Ball.Set(game, ball);
                var model = ball.GetModel(0, GameInstance.GameMode.T20);
                for (int i = 0; i < model.TextureCoordinateCount; i++)
                    model.textureCoordinateList[i, 0] = i < middleFrom ? 0f : 0.5f;
                ball.SideSpin = 4;
                ball.Position = new Vector3D(0, 0, 0.25f);
                ball.Velocity = new Vector3D(0, -3, -0.5f);
                if (test) ball.UpdateTest(true, 1f, 0, 1, PlayerDescription.HandType.Right, null, false, false, 0, game);
                else ball.Update(true, 1f, 0, PlayerDescription.HandType.Right, null, false, false, 0, GameInstance.GameMode.T20, game);
                return ball.VelocityAfterPitching;
            }
            try
            {
                Assert.Equal(Pitched(0, false).X, Pitched(4, false).X, 5);
                Assert.Equal(Pitched(0, true).X, Pitched(4, true).X, 5);
            }
            finally
            {
                new Ball();   // the cached ball models back as loaded
            }
        }

        /// <summary>The run-up's aiming circle, whose size multiplies a human bowler's error: drawn for a
        /// keyboard bowler it pulses up to about 1.95 and down to 0.125; on a touch screen (not drawn) it
        /// pulses from 1 by 0.1 a frame step (ms 2: 0.2).</summary>
        [Fact]
        public void TheRunUpsAimingCirclePulsesAsItsBowlerSeesIt()
        {
            var cSize = typeof(GameStateRunUp).GetField("cSize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            TeamManager.Control control = TeamManager.Instance.IsCPUBowling(game) ? TeamManager.Control.CPU : TeamManager.Instance.Controls[game.BowlingTeam];
            TeamManager.Instance.Controls[game.BowlingTeam] = TeamManager.Control.HumanKeyboard;
            game.Batsman = new Player[] { new Player { Name = "-" }, new Player { Name = "-" } };   // the drawing below the circle left out
            game.QuickSim = false;
            try
            {
                var touch = new GameStateRunUp { Parent = game };
                game.State.Push(touch);
                touch.ProcessVisual(2f, 1f);
                Assert.Equal(1.2f, (float)cSize.GetValue(touch), 4);

                global::Utility.Input.SDL.UseTouchscreen = false;
                Cricket.Main.GameObject.Config.CameraConfigManager.Instance.Load(TestGame.Shipped("camera.cfg"));   // the run-up's camera
                global::Resources.Sprites.SpritesheetManager.Instance.AddSpriteSheet("textures/set_gui_default.ss");   // and the circle's corners
                var keys = new GameStateRunUp { Parent = game };
                game.State.Push(keys);
                float least = 1f;
                for (int i = 0; i < 100; i++)
                {
                    keys.ProcessVisual(16f, 1f);
                    least = Math.Min(least, (float)cSize.GetValue(keys));
                }
                Assert.Equal(0.125f, least, 4);
            }
            finally
            {
                global::Utility.Input.SDL.UseTouchscreen = true;
                TeamManager.Instance.Controls[game.BowlingTeam] = control;
            }
        }

        /// <summary>The quick simulation's wide (a would-be single turned into a wide the batsmen
        /// run a bye off), then six dot balls: the bowler is charged the wide but not the bye, and
        /// the wide is no ball faced.</summary>
        [Fact]
        public void ASimulatedWideIsTheBowlersAndNoBallFaced()
        {
            game.Mode = GameInstance.GameMode.T20;
            game.PitchDescription = new PitchDescription();   // the over's end wears the pitch
            for (int i = 0; i < 7; i++)
            {
                if (game.PeekIntoState != deliver) game.State.Push(deliver);
                aux.NextBall(new BattingAux(game, aux) { hit = false, runs = i == 0 ? 1 : 0 }, new BowlingAux(game, aux) { isWide = i == 0 },
                    new FieldingAux(game, aux), deliver);
            }
            InningStatistics inning = game.InningStatistics[0];
            Assert.Equal(BallStatistics.BallResult.WideBye, inning.Over[0].Ball[0].Result);
            Assert.Equal(2, inning.Runs);
            Assert.Equal(1, inning.Byes);
            Assert.Equal(1, inning.Bowler[game.Bowler.Name].Runs);
            Assert.Equal(6, inning.Batsman.Values.Sum(b => b.Balls));
        }
    }
}
