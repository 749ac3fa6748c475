using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;
using Cricket.Utility.Maths;
using CricketHeroesAndroid;
using Utility.Input;
using Xunit;

namespace Cricket.Tests
{
    public class BattingTests
    {
        /// <summary>MATCH → QUICK MATCH → SLOG, the player's side batting. The shot stick is tapped as each ball
        /// comes (past the middle of the pitch). First its centre, the defensive shot (its key was also the
        /// BROADCAST camera's, and the tap ended the game): the striker defends off the foot the ball's height
        /// where it reaches him calls for, and the match goes on; there F2, then F1 switch the camera (the camera
        /// history they add to was never created, and a camera key ended the game). Then, ball by ball, the
        /// stroke for the side the ball will pass him (with the default BROADCAST camera: A off side, D leg side,
        /// X straight) until one leaves the bat off its middle.</summary>
        [Fact]
        public void ShotStickStrokeHitsTheBall()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("SLOG", out _));
            // The toss settles itself; then the side batting first is the player's.
            GameInstance game = MainActivity.game.instance;
            TeamManager.Instance.Controls[game.BattingTeam] = TeamManager.Control.HumanKeyboard;

            GameStateDeliver seen = null, played = null, blocked = null;
            Vector3D pass = null;
            string block = null, foot = null;
            int balls = 0, pick = 0, bowlerCamera = -1, broadcastCamera = -1;
            run.Until(() =>
            {
                GameState top = run.Top;
                Ball ball = Ball.Instance(game);
                if (PastScreensBetweenBalls(run, top, ref pick)) { }
                else if (top is GameStateDeliver d && d != played && ball.State == Ball.BallState.Bowled)
                {
                    Player striker = game.Batsman[game.InningStatistics[game.InningNumber].Facing];
                    PlayerDescription.HandType hand = PlayerDescriptionManager.Instance.List[striker.Name].BattingHand;
                    if (d != seen && ball.Position.Y < 75)
                    {
                        seen = d;
                        pass = ball.FindPassPosition(1f, game.InningStatistics[game.InningNumber].Over.Count, hand, striker.Position.Y, game).Copy();
                    }
                    if (d != seen || ball.Position.Y > 0) return false;
                    float across = (pass.X - striker.Position.X) * (hand == PlayerDescription.HandType.Right ? 1 : -1);
                    bool right = hand == PlayerDescription.HandType.Right;
                    run.Do("tap " + (block == null ? "160 356" : across < -6 ? (right ? "100 356" : "220 356") : across > 6 ? (right ? "220 356" : "100 356") : "160 420"));
                    played = d;
                    balls++;
                    if (block == null && run.Until(() => d.battingAux.playedShot, 2000))
                    {
                        block = striker.SubState.ToString();
                        foot = pass.Z < 12f || d.bowlingAux.spin ? "ShotForwardDefensive" : "ShotBackfootDefensive";
                        blocked = d;
                        // A camera key (F2, then F1) switches the camera while the ball is in play.
                        int bowlerKey = CameraConfigManager.Instance.List[1].Key, broadcastKey = CameraConfigManager.Instance.List[0].Key;
                        SDL.key[bowlerKey] = true; run.Do("wait 200"); SDL.key[bowlerKey] = false;
                        bowlerCamera = OptionsManager.Instance.Camera;
                        SDL.key[broadcastKey] = true; run.Do("wait 200"); SDL.key[broadcastKey] = false;
                        broadcastCamera = OptionsManager.Instance.Camera;
                    }
                }
                else run.Do("wait 20");
                return played != blocked && played.battingAux.hit && !played.battingAux.edged && !played.battingAux.insideEdge || balls > 12;
            }, 400000);

            Assert.Equal(foot, block);
            Assert.Equal((1, 0), (bowlerCamera, broadcastCamera));
            Assert.True(played != blocked && played.battingAux.hit && !played.battingAux.edged && !played.battingAux.insideEdge,
                $"a stroke met the ball off the middle of the bat in {balls} balls ({played?.battingAux.shot}, edged {played?.battingAux.edged})");
            // The stroke's power is added to the ball's rebound (0.4 of its speed, never above its speed from the hand).
            Assert.True(played.battingAux.offBat > 0.5f * PlayerDescriptionManager.Instance.List[game.Bowler.Name].ActualSpeed / 40f, "off the bat at " + played.battingAux.offBat);
        }

        /// <summary>MATCH → QUICK MATCH → SLOG, the player's side batting and leaving every ball. Each pace ball the
        /// computer bowls moves only as it chose: a seam ball does not swing, a swing ball does not seam, and a
        /// Normal ball does neither (the unchosen movement is 0 as it leaves the hand, not a full 1). A ball is read
        /// once the delivery has released it: the run-up marks it bowled before the delivery's first frame, still spinning as the last ball did.</summary>
        [Fact]
        public void ACpuPaceBallMovesOnlyAsChosen()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("SLOG", out _));
            GameInstance game = MainActivity.game.instance;
            TeamManager.Instance.Controls[game.BattingTeam] = TeamManager.Control.HumanKeyboard;

            GameStateDeliver seen = null;
            var checkedBalls = new System.Collections.Generic.List<string>();
            int pick = 0;
            run.Until(() =>
            {
                GameState top = run.Top;
                Ball ball = Ball.Instance(game);
                if (PastScreensBetweenBalls(run, top, ref pick)) { }
                else if (top is GameStateDeliver d && d != seen && d.atRelease != null && ball.State == Ball.BallState.Bowled && !ball.Bounced)
                {
                    seen = d;
                    PlayerDescription pd = PlayerDescriptionManager.Instance.ActiveBowlerDescription(game);
                    if (pd.Type != PlayerDescription.BowlerType.LegSpin && pd.Type != PlayerDescription.BowlerType.OffSpin)
                    {
                        PlayerDescription.BallType type = pd.DeliveryType;
                        bool seam = type == PlayerDescription.BallType.SeamLeg || type == PlayerDescription.BallType.SeamOff;
                        bool swing = type == PlayerDescription.BallType.SwingLeg || type == PlayerDescription.BallType.SwingOff;
                        checkedBalls.Add($"{type}: swing {ball.BackSpin}, side spin {ball.SideSpin}");
                        if (!swing) Assert.True(ball.BackSpin == 0, checkedBalls[^1]);
                        if (!seam) Assert.True(ball.SideSpin == 0, checkedBalls[^1]);
                    }
                }
                else run.Do("wait 20");
                return checkedBalls.Count >= 2;
            }, 300000);
            Assert.True(checkedBalls.Count >= 2, "pace balls seen: " + checkedBalls.Count);
        }

        /// <summary>Taps past what stands between two balls: a tutorial or modal, the choice of the next batsman
        /// (a row in turn, then OK), a replay, the versus, fall-of-wicket and run-up screens. False on any other.</summary>
        private static bool PastScreensBetweenBalls(GameRun run, GameState top, ref int pick)
        {
            if (Game.Tutorial.Count > 0 || Game.Modal.Count > 0) run.Do("tap 900 500", "wait 300");
            else if (top is GameStateChooseBatsman) run.Do("wait 700", $"tap 300 {119 + 65 * (pick++ % 7)}", "wait 500", "tap 880 24", "wait 700");
            else if (top is GameStateReplay) run.Do("back", "wait 300");
            else if (top is GameStateVersus || top is GameStateFallOfWicket || top is GameStateRunUp) run.Do("tap 480 270", "wait 300");
            else return false;
            return true;
        }
    }
}
