using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Cricket.Main;
using Cricket.Main.Auxiliary;
using Cricket.Main.GameObject;
using Cricket.Utility.Maths;
using Xunit;

namespace Cricket.Tests
{
    /// <summary>
    /// The umpire's lbw judgement (GameAux) on a set scene: a right-hander's stumps at the origin,
    /// the ball struck on the pad low, 12 in front of them, and travelling on at the stumps. The
    /// stumps are made without their constructor, which loads textures and so needs a GL context.
    /// </summary>
    public class LbwTests
    {
        private readonly GameInstance game;
        private readonly GameAux aux;
        private readonly BattingAux batting;
        private readonly BowlingAux bowling;
        private readonly Ball ball;

        public LbwTests()
        {
            TestGame.Start();
            TestGame.LoadRosters();

            game = new GameInstance(false);
            string striker = TeamManager.Instance.TeamList[game.BattingTeam].Players.Find(p => PlayerDescriptionManager.Instance.List[p].BattingHand == PlayerDescription.HandType.Right);
            game.Batsman = new Player[] { new Player { Name = striker }, new Player { Name = TeamManager.Instance.TeamList[game.BattingTeam].Players.Find(p => p != striker) } };
            game.Bowler = new Player { Name = TeamManager.Instance.TeamList[game.BowlingTeam].Players[0] };
            game.InningStatistics[0] = new InningStatistics(game);
            game.OfficiatingUmpires = new string[2];
            Stumps stumps = (Stumps)RuntimeHelpers.GetUninitializedObject(typeof(Stumps));
            stumps.Position = new Vector3D(0, 0, 0);
            game.Stumps = new Stumps[] { stumps, stumps };

            ball = new Ball(true);
            Ball.Set(game, ball);
            ball.Position = new Vector3D(-2, 12, 1);
            // The delivery passed over the stumps' line on its way down the pitch.
            typeof(Ball).GetField("bowlPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ball, new List<Vector3D> { new Vector3D(2, 30, 5) });

            aux = new GameAux(game);
            batting = new BattingAux(game, aux);
            bowling = new BowlingAux(game, aux);
            batting.hitPadAt = new Vector3D(-2, 12, 1);
            batting.velocityAtPad = new Vector3D(0, -2, 0);
        }

        [Fact]
        public void PitchedInLineAndHittingIsOutInAMatchButNotInPractice()
        {
            ball.BouncedAt = new Vector3D(-2, 60, 0);
            Assert.True(aux.GetLBWProb(batting, bowling) >= 0.5f);
            Assert.True(aux.CheckLBW(batting, bowling));

            aux.checkedLBW = false;
            game.IsPracticing = GameInstance.PracticeMode.Batting;
            Assert.False(aux.CheckLBW(batting, bowling));
        }

        /// <summary>The lbw given is the striker's, who faced the ball: his name goes on the record and
        /// his index to the fall of the wicket.</summary>
        [Fact]
        public void TheLbwGivenDismissesTheStriker()
        {
            game.QuickSim = true;
            typeof(GameInstance).GetField("umpire", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, new Player[] { new Player(), new Player() });
            game.Batsman[0].Animation = game.Batsman[1].Animation = "stance";
            aux.umpireGiveLBW = 0;   // the umpire's wait is over
            Assert.True(aux.WicketLBW(batting, new FieldingAux(game, aux), null));

            var fall = Assert.IsType<GameStateFallOfWicket>(game.PeekIntoState);
            var stat = (BallStatistics)typeof(GameStateFallOfWicket).GetProperty("Stat", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fall);
            Assert.Equal(game.Batsman[0].Name, stat.Batsman);
            Assert.EndsWith(" to " + Cricket.Resources.Strings.Strings.Strip(game.Batsman[0].Name) + ":", stat.Intro);
            Assert.Equal(0, typeof(GameStateFallOfWicket).GetProperty("ofacing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fall));
        }

        /// <summary>A not-out lbw the fielding side could review (GameAux.NextBall) is not reviewed once it
        /// has no referrals left: no review is asked for, and the ball is played on.</summary>
        [Fact]
        public void NoReviewOfANotOutLbwIsMadeWithNoReferralsLeft()
        {
            game.QuickSim = true;
            InningStatistics inning = game.InningStatistics[0];
            inning.Start();
            inning.Batter1 = game.Batsman[0].Name;
            inning.Batter2 = game.Batsman[1].Name;
            inning.Bowler1 = game.Bowler.Name;
            inning.ReferralsLeft[1] = 0;
            aux.allowLBW = true;
            aux.lbwProb = 0.4f;
            aux.ofacing = 0;
            var deliver = new GameStateDeliver(0);
            game.AddState(deliver);

            aux.NextBall(batting, bowling, new FieldingAux(game, aux) { dived = new List<string>() }, deliver);

            Assert.False(aux.alreadyReferred);
        }

        /// <summary>The review (GameAux.CheckUDRS_LBW) draws the ball projected on past the pad; once the
        /// projection ends, the ball is put back where it was for play to go on, and the projection
        /// moves it no further.</summary>
        [Fact]
        public void TheReviewPutsTheBallBackWhereItWas()
        {
            global::Resources.Sprites.SpritesheetManager.Instance.AddSpriteSheet("textures/set_gui_default.ss");   // the verdict boxes
            Stumps stumps = new Stumps { Position = new Vector3D(0, 0, 0) };
            game.Stumps = new Stumps[] { stumps, stumps };
            Ball ball = new Ball { Position = new Vector3D(-2, 12, 1) };   // a ball with its model, which the projection tests against the stumps
            Ball.Set(game, ball);
            typeof(Ball).GetField("bowlPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ball, new List<Vector3D> { new Vector3D(-2, 12, 1) });
            aux.ofacing = 0;
            aux.checkedNoBall = true;
            var screen = global::Utility.Graphics.OpenGL.window;
            global::Utility.Graphics.OpenGL.window = new OpenTK.Platform.Android.AndroidGameView(Android.App.Application.Context);
            try
            {
                aux.CheckUDRS_LBW(batting, bowling, false, null);
                for (int frame = 0; frame < 100 && GameInstance.checkLBW; frame++)
                    Game.Modal[0]();
            }
            finally
            {
                global::Utility.Graphics.OpenGL.window = screen;
            }

            Assert.False(GameInstance.checkLBW);
            Assert.Equal(12f, ball.Position.Y);
        }

        [Fact]
        public void PitchedOutsideLegIsNeverOut()
        {
            ball.BouncedAt = new Vector3D(10, 60, 0);
            Assert.Equal(0f, aux.GetLBWProb(batting, bowling));
            Assert.False(aux.CheckLBW(batting, bowling));
        }
    }
}
