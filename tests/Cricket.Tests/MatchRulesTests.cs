/*
 * Checks the ball-by-ball rules by calling the match screens' own methods on hand-built state
 * rather than playing a match. Most tests start from Match(), which loads the shipped player,
 * team, shot and special data and sets up a T20 first innings with named openers and a bowler.
 * Touch input is fed through SDL.TouchEvent with MotionEvents, and a screen's decision is then
 * read back from its return value, the ball, the striker or the top of the game's state stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Views;
using Cricket.Main;
using Cricket.Main.Auxiliary;
using Cricket.Main.GameObject;
using Cricket.Utility.Maths;
using Utility.Graphics;
using Utility.Input;
using Xunit;

namespace Cricket.Tests
{
    /// <summary>
    /// What the ball-by-ball screens decide: the bowler's approach swipe, the delivery's release,
    /// the CPU striker's stroke and the umpire's signals for a boundary.
    /// </summary>
    public class MatchRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for every test, so TestGame.Start runs again
        /// before each one.
        /// </summary>
        public MatchRulesTests()
        {
            TestGame.Start();
        }

        /// <summary>
        /// A T20 innings between the first two international sides, set up as NewInning does but
        /// without models (a manager instance), striker at the low-Y end.
        /// </summary>
        private static GameInstance Match()
        {
            // The data is loaded before the instance is built because the team and player names
            // used below are looked up in these lists.
            PlayerDescriptionManager.Instance.Load(TestGame.Shipped("data/players.bdb"));
            TeamManager.Instance.Load(TestGame.Shipped("data/teams.bdb"), null, true);
            ShotDescriptionManager.Instance.Load(TestGame.Shipped("data/shots.bdb"));
            OptionsManager.LoadSpecial(TestGame.Shipped("data/special.cfg"));

            var game = new GameInstance(false);
            game.isManager = true;
            // The batting side is the first International team in key order and the bowling side
            // the second; all other team types are skipped. With fewer than two International
            // teams, BowlingTeam would stay empty.
            foreach (string key in TeamManager.Instance.TeamList.Keys)
            {
                if (TeamManager.Instance.TeamList[key].Type != Team.TeamType.International) continue;
                if (string.IsNullOrEmpty(game.BattingTeam)) game.BattingTeam = key;
                else if (string.IsNullOrEmpty(game.BowlingTeam)) game.BowlingTeam = key;
            }
            game.Mode = GameInstance.GameMode.T20;
            game.InningNumber = 0;
            InningStatistics inn = game.InningStatistics[0] = new InningStatistics(game);
            // The openers are the first two names of the batting side's list and the bowler is the
            // eleventh (index 10) of the bowling side's.
            game.Batsman = new Player[] { new Player(), new Player() };
            game.Bowler = new Player();
            inn.Start();
            game.Batsman[0].Name = inn.Batter1 = TeamManager.Instance.TeamList[game.BattingTeam].Players[0];
            game.Batsman[1].Name = inn.Batter2 = TeamManager.Instance.TeamList[game.BattingTeam].Players[1];
            game.Bowler.Name = inn.Bowler1 = TeamManager.Instance.TeamList[game.BowlingTeam].Players[10];
            game.Batsman[0].Role = Player.PlayerRole.Batsman;
            // The striker stands at Y = -80, the low-Y end; the CPU stroke test aims its expected
            // ball at offsets from this point.
            game.Batsman[0].Position = new Vector3D(0, -80, 0);
            return game;
        }

        /// <summary>
        /// A swipe here is one Down, exactly one Move and one Up, so the move's point is also where
        /// the finger lifts.
        /// </summary>
        private static void Swipe(int x1, int y1, int x2, int y2)
        {
            SDL.TouchEvent(new MotionEvent(MotionEventActions.Down, x1, y1));
            SDL.TouchEvent(new MotionEvent(MotionEventActions.Move, x2, y2));
            SDL.TouchEvent(new MotionEvent(MotionEventActions.Up, x2, y2));
        }

        [Fact]
        public void ApproachIsSetOnlyByASwipeInsideThePitchBox()
        {
            OpenGL.width = OpenGL.INNER_WIDTH;
            OpenGL.height = OpenGL.INNER_HEIGHT;
            var choose = new GameStateChooseDelivery();
            int cx = OpenGL.INNER_WIDTH / 2, cy = OpenGL.INNER_HEIGHT / 2;

            // From 100 pixels below the centre to 100 above, drifting 20 to the right: this swipe
            // sets the approach.
            Swipe(cx, cy + 100, cx + 20, cy - 100);
            Assert.True(choose.HasSwipedApproach());

            // The queued touches are cleared so that each swipe is judged on its own.
            SDL.Clear();
            // This swipe starts at x = 20, near the left edge, and is rejected even though it ends
            // above the centre.
            Swipe(20, cy, cx, cy - 100);
            Assert.False(choose.HasSwipedApproach());

            SDL.Clear();
            // A 5-pixel sideways move from the centre does not count either, although it starts
            // inside the box.
            Swipe(cx, cy, cx + 5, cy);
            Assert.False(choose.HasSwipedApproach());
        }

        [Fact]
        public void PaceBallLeavesTheHandForItsSpotAtTheChosenSpeed()
        {
            GameInstance game = Match();
            PlayerDescription bowler = PlayerDescriptionManager.Instance.List[game.Bowler.Name];
            bowler.Type = PlayerDescription.BowlerType.Fast;
            bowler.ActualSpeed = 140;
            bowler.ActualPosition = new Vector3D(6, 10, 0);
            bowler.actualSwing = 10;
            bowler.actualSeam = 10;
            // The ball is aimed at the bowler's ActualPosition plus the Circle: (6,10,0) +
            // (2,-4,0) = (8,6,0), starting from the release point (20,150,30).
            game.Circle = new Vector3D(2, -4, 0);
            Ball ball = Ball.Instance(game);
            ball.Position = new Vector3D(20, 150, 30);

            var deliver = new GameStateDeliver(-1) { Parent = game };
            deliver.Release();

            Vector3D aim = new Vector3D(8, 6, 0).Sub(new Vector3D(20, 150, 30)).Normalize();
            Assert.Equal(Ball.BallState.Bowled, ball.State);
            // The speed of 140 divided by 40 gives a velocity length of 3.5.
            Assert.Equal(bowler.ActualSpeed / 40f, ball.Velocity.Length(), 3);
            Assert.Equal(aim.X, ball.Velocity.Normalize().X, 3);
            Assert.Equal(aim.Y, ball.Velocity.Normalize().Y, 3);
            Assert.Equal(aim.Z, ball.Velocity.Normalize().Z, 3);
            // A Fast bowler's release is not flagged as spin.
            Assert.False(deliver.bowlingAux.spin);
        }

        [Fact]
        public void CpuStrikerLeavesWhatNoStrokeReachesAndPlaysOneThatDoes()
        {
            GameInstance game = Match();
            Player striker = game.Batsman[0];
            PlayerDescription pd = PlayerDescriptionManager.Instance.List[striker.Name];
            bool right = pd.BattingHand == PlayerDescription.HandType.Right;
            // The stroke heights scale with the batsman's height: 32 gives 1, and 48 gives 1.5.
            float scale = 1f + (pd.Height - 32f) / 32f;

            var deliver = new GameStateDeliver(-1) { Parent = game };
            deliver.battingAux = new BattingAux(game, new GameAux(game));
            // The ball is expected 200 units to the off side (+X for a right-hander, -X for a
            // left-hander) at height 8, out of reach of any stroke. The striker leaves it, yet
            // playedShot is still set.
            deliver.expectedAt = striker.Position.Add(new Vector3D(right ? 200 : -200, 0, 8));
            deliver.expectedBallTime = 0;
            deliver.ChooseShot(1f);
            Assert.Equal(Player.PlayerSubState.ShotLeave, striker.SubState);
            Assert.True(deliver.battingAux.playedShot);

            // Just outside off stump at knee height: within reach of a front-foot defence at least.
            deliver.battingAux = new BattingAux(game, new GameAux(game));
            // Two units off the stump line at height 8, the chosen stroke's X range (MinX to MinX
            // + Width) must include 2, and its scaled height range, with 1 unit of slack, must
            // include 8.
            deliver.expectedAt = striker.Position.Add(new Vector3D(right ? 2 : -2, 0, 8));
            deliver.ChooseShot(1f);
            Assert.Equal(Player.PlayerState.Hitting, striker.State);
            ShotDescription shot = ShotDescriptionManager.Instance.ShotList[striker.Animation];
            Assert.InRange(2f, shot.MinX, shot.MinX + shot.Width);
            Assert.InRange(8f, shot.MinHeight * scale - 1, shot.MaxHeight * scale + 1);
        }

        [Fact]
        public void SimulatedWicketWithTheOversLastBallCallsTheNextBowler()
        {
            GameInstance game = Match();
            // Fielders are spread 100 units apart at Y = 300 and the keeper stands at Y = 600, all
            // with QuickSim on, before one input frame of the fall-of-wicket screen is run for
            // each OverEnd value.
            game.Fielder = new Player[game.Fielders];
            for (int i = 0; i < game.Fielders; i++) game.Fielder[i] = new Player { Position = new Vector3D(100 * i, 300, 0) };
            game.WicketKeeper = new Player { Position = new Vector3D(0, 600, 0) };
            game.QuickSim = true;
            game.QuickSimEnd = 1000;
            foreach (bool overEnd in new[] { false, true })
            {
                game.InningStatistics[0].OverEnd = overEnd;   // the wicket ball, already scored, was the over's sixth
                var fall = new GameStateFallOfWicket(null, 0, null) { Parent = game };
                game.State.Push(fall);
                fall.ProcessInput(0);
                // When the over has ended, the next screen is the bowler choice; otherwise play
                // goes straight on to the next delivery.
                Assert.IsType(overEnd ? typeof(GameStateChooseBowler) : typeof(GameStateChooseDelivery), game.PeekIntoState);
            }
        }

        [Fact]
        public void UmpireSignalsTheBoundaryBeforeTheExtra()
        {
            var game = new GameInstance(false);
            // Only the Parent matters here: ShowUmpire pushes an umpire animation onto the game's
            // state stack, which the test then peeks at.
            var boundary = new GameStateBoundary(true, false, false, false, 0, null, "", "", false, false, 0, 0, null) { Parent = game };

            var legByeFour = new BallStatistics { Result = BallStatistics.BallResult.LegBye, Runs = 4 };
            boundary.ShowUmpire(legByeFour);
            var umpire = Assert.IsType<GameStateUmpireAnimation>(game.State.Peek());
            // For a leg-bye four, the boundary signal comes first and the leg-bye signal second.
            Assert.Equal(new List<string> { "four_up", "legbye_up" }, umpire.animation);

            var six = new BallStatistics { Result = BallStatistics.BallResult.Default, Runs = 6 };
            boundary.ShowUmpire(six);
            umpire = Assert.IsType<GameStateUmpireAnimation>(game.State.Peek());
            // A six off the bat has no extra to signal, so it gets only the single six animation.
            Assert.Equal(new List<string> { "six_up" }, umpire.animation);
        }

        /// <summary>An hour's innings break gives every player of both sides one stamina point.</summary>
        [Fact]
        public void InningsBreakRestsBothSidesAlike()
        {
            // Every player on both sides starts at a stamina of 5. After one frame of a 60-minute
            // break, each is expected at 6.
            GameInstance game = Match();
            var sides = new[] { game.BattingTeam, game.BowlingTeam };
            foreach (string side in sides)
                foreach (string name in TeamManager.Instance.TeamList[side].Players)
                    PlayerDescriptionManager.Instance.List[name].Stamina = 5f;

            new GameStateInningBreak("INNINGS BREAK", 60) { Parent = game }.ProcessInput(16f);

            foreach (string side in sides)
                foreach (string name in TeamManager.Instance.TeamList[side].Players)
                    Assert.Equal(6f, PlayerDescriptionManager.Instance.List[name].Stamina, 3);
        }
    }
}
