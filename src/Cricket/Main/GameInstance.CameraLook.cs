/*
 * Chooses and sets the 3D camera for each frame of the match view. Look first updates the zoom
 * time of camera config entry 1 during a run-up. It then checks the top of the game-state stack
 * and several flags in a fixed order: replay, celebration, umpire animation, fall of wicket, new
 * batsman, run-out check, LBW or catch check, no-ball check, and finally a default that depends on
 * the career or manager action camera and the player's role. Each branch resets the modelview and
 * places the camera with LookAt. Many branches share the waiting and waitTime fields: a fixed view
 * sets waiting, and a later moving view restarts waitTime at 50 and drains it by ratio each frame,
 * blending from the configured view toward one that follows Follow(). Finally the matrices are
 * read back into the modelview and projection fields and X is mirrored.
 */
using System;
using System.Collections.Generic;
using Cricket.Utility.Maths;
using Microsoft.AppCenter.Crashes;
using OpenTK;
using OpenTK.Graphics.ES11;
using Utility.Graphics;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;
using Environment = System.Environment;

namespace Cricket.Main
{
    public partial class GameInstance
    {
        /// <summary>
        /// The ratio parameter is the per-frame step taken off waitTime in the blending branches,
        /// so a ratio of 1 finishes the 50-unit blend in 50 calls and a ratio of 2 finishes it in
        /// 25.
        /// </summary>
        public void Look(float ratio)
        {
            // This flag starts false and nothing in this method sets it, so the InWideFrame and
            // WideFrames reset at the end runs on every call.
            bool hasFoundCameraFovIdx = false;
            // The index is fixed at 1, so the zoom update touches only the second camera config
            // entry, and only when the list has at least two entries.
            int cameraFovIdx = 1;

            // The zoom update runs only while the top state is GameStateRunUp and the bowler has a
            // target.
            if (cameraFovIdx > -1 && cameraFovIdx < CameraConfigManager.Instance.List.Count && state != null &&
                state.Count > 0 && state.Peek().GetType() == typeof(GameStateRunUp) &&
                bowler?.Target != null)
            {
                // This is the fraction of the run-up still to go along Y, clamped to 0..1. For
                // example, with OriginalPosition.Y 0, Target.Y 100 and Position.Y 25, it gives
                // (100-25)/(100-0) = 0.75.
                float zoomLevel = Math.Max(0,
                    Math.Min(1, (bowler.Target.Y - bowler.Position.Y) / (bowler.Target.Y - bowler.OriginalPosition.Y)));

                // A Quadratic speed reshapes the fraction before it is stored; any other speed
                // leaves it linear.
                if (CameraConfigManager.Instance.List[cameraFovIdx].Speed ==
                    CameraConfig.CameraZoomSpeed.Quadratic)
                {
                    // The square root raises values inside (0,1), so Time grows faster early in
                    // the run-up. For example, 0.75 becomes about 0.866, which gives Time 0.134
                    // instead of 0.25.
                    zoomLevel = (float)Math.Pow(zoomLevel, 0.5);
                }

                // Time runs from 0 at the start of the run-up to 1 when the bowler reaches the
                // target.
                CameraConfigManager.Instance.List[cameraFovIdx].Time = 1 - zoomLevel;
            }

            // The projection is set up again every frame before any branch runs. Some
            // action-camera branches below repeat this setup and the modelview reset.
            OpenGL.Init3D(60, 1, 10000);

            // LoadIdentity makes LookAt build the view from scratch rather than compose it with
            // last frame's matrix.
            OpenGL.SetMatrixMode(All.Modelview);
            GL.LoadIdentity();

            // Replays take their camera index from the replay state instead of the user's camera
            // option.
            if (state.Count > 0 &&
                state.Peek().GetType() == typeof(GameStateReplay))
            {
                bool Outside = Follow().X < Pitch.Instance(this).Position.X - 20 ||
                           Follow().X > Pitch.Instance(this).Position.X + PitchDescription.PITCH_WIDTH + 20 ||
                           Follow().Y < Pitch.Instance(this).Position.Y - 20 ||
                           Follow().Y > Pitch.Instance(this).Position.Y + PitchDescription.PITCH_LENGTH + 20;

                // options is an index into CameraConfigManager's list. It supplies From1 and From2
                // (eye and target Y), Height1 and Height2 (eye and target height), Back (the eye's
                // trailing offset) and Dynamic.
                var options = ((GameStateReplay) State.Peek()).Camera;

                // When the config is Dynamic, both the eye and the target slide along Y by
                // Follow().Y, signed like From1. For example, From1 -200 and Follow().Y 30 give
                // follow -30. A static config uses 0.
                float follow =
                    CameraConfigManager.Instance.List[options].Dynamic
                        ? Math.Sign(CameraConfigManager.Instance.List[options].From1) *
                          Follow().Y
                        : 0;

                float timeMax = 50;

                // Setting waitTime to timeMax makes waitTime/timeMax equal 1, so every term
                // weighted by (1 - waitTime/timeMax) drops out. The replay therefore shows the
                // fixed configured view. Because waitTime is a field, this also overwrites the
                // timer the other branches share.
                waitTime = 50;

                // LookAt takes the eye position, then the target position, then the up vector
                // (0,0,1). When the ball is not Thrown, the target height is raised by however far
                // the ball is above 40. For example, a ball at Z 70 lifts Height2 by 30.
                LookAt(0 * waitTime / timeMax - Follow().X * (1 - waitTime / timeMax),
                    (CameraConfigManager.Instance.List[options].From1 + follow) * waitTime / timeMax +
                    (Follow().Y + CameraConfigManager.Instance.List[options].Back) * (1 - waitTime / timeMax),
                    CameraConfigManager.Instance.List[options].Height1,
                    0 * waitTime / timeMax - Follow().X * (1 - waitTime / timeMax),
                    (CameraConfigManager.Instance.List[options].From2 + follow) * waitTime / timeMax +
                    Follow().Y * (1 - waitTime / timeMax),
                    CameraConfigManager.Instance.List[options].Height2 +
                    (Ball.Instance(this).State != Ball.BallState.Thrown
                        ? Math.Max(0, Ball.Instance(this).Position.Z - 40)
                        : 0), 0, 0,
                    1);
            }
            else if (celebrate != -1)
            {
                // celebrate values 0 and 1 pick that batsman; any other value except -1 frames the
                // bowler. The eye stands at the pitch midpoint between the two stumps at height 20
                // and looks at the player at height 32.
                int i = celebrate;

                if (i < 2)
                {
                    LookAt(0f, (Stumps[0].Position.Y + Stumps[1].Position.Y) / 2f, 20f, -Batsman[i].Position.X,
                        Batsman[i].Position.Y, 32f,
                        0f, 0f, 1f);
                }
                else
                {
                    LookAt(0f, (Stumps[0].Position.Y + Stumps[1].Position.Y) / 2f, 20f, -Bowler.Position.X,
                        Bowler.Position.Y, 32f,
                        0f, 0f, 1f);
                }
            }
            else if (state.Count > 0 && state.Count > 0 &&
                     state.Peek().GetType() == typeof(GameStateUmpireAnimation))
            {
                // The umpire animation uses the same mid-pitch eye and looks at the first umpire
                // instead.
                LookAt(0f, (Stumps[0].Position.Y + Stumps[1].Position.Y) / 2f, 20f, -Umpires[0].Position.X, Umpires[0].Position.Y,
                    32f,
                    0f, 0f, 1f);
            }
            else if (state.Count > 0 && state.Count > 0 &&
                     state.Peek().GetType() == typeof(GameStateFallOfWicket) &&
                     IsCareer && wicketIdx != -1 &&
                     Batsman[wicketIdx].Name == FindCareerPlayer())
            {
                // When the career player is the dismissed batsman, the camera sits at the
                // batsman's centre at height 32 and looks along the direction the batsman is
                // moving.
                int i = wicketIdx;
                Vector3D E = Batsman[i].Position;
                E = E.Add(Batsman[i].GetCenter());
                Vector3D v = new Vector3D(Batsman[i].Velocity.X, Batsman[i].Velocity.Y, Batsman[i].Velocity.Z);
                // A batsman who is almost still gets a velocity X of 1 so that the target differs
                // from the eye. LookAt with the same eye and target has no view direction.
                if (v.Length() < 0.1f)
                {
                    v.X = 1;
                }

                // Velocity X is subtracted because all X values passed to LookAt are negated, to
                // match the mirror applied at the end.
                LookAt(-E.X, E.Y, 32f, -E.X - v.X, E.Y + v.Y, 32f, 0f, 0f, 1f);
            }
            else if (state.Count > 0 && state.Peek().GetType() == typeof(GameStateFallOfWicket))
            {
                // Any other fall of wicket views from the bowler's centre at height 32 toward a
                // point 3 units off Stumps[0] at height 6.
                Vector3D v = Bowler.Position;
                v = v.Add(Bowler.GetCenter());
                LookAt(-v.X, v.Y, 32f, -Stumps[0].Position.X + 3,
                    Stumps[0].Position.Y, 6, 0, 0, 1);
            }
            else if (state.Count > 0 && state.Count > 0 &&
                     (state.Peek().GetType() == typeof(GameStateNewBatsman)))
            {
                // When Batsman[0] is moving, the camera frames Batsman[1]; otherwise it frames
                // Batsman[0].
                var facing = Batsman[0].Moving ? 1 : 0;

                bool Outside = Follow().X < Pitch.Instance(this).Position.X - 20 ||
                               Follow().X > Pitch.Instance(this).Position.X + PitchDescription.PITCH_WIDTH + 20 ||
                               Follow().Y < Pitch.Instance(this).Position.Y - 20 ||
                               Follow().Y > Pitch.Instance(this).Position.Y + PitchDescription.PITCH_LENGTH + 20;

                // Outside replays, the camera config index comes from the user's camera option.
                var options = OptionsManager.Instance.Camera;

                float follow =
                    CameraConfigManager.Instance.List[options].Dynamic
                        ? Math.Sign(CameraConfigManager.Instance.List[options].From1) *
                          Follow().Y
                        : 0;

                float timeMax = 50;

                // This is the shared blend timer, repeated in several branches. The first call
                // after a fixed view (waiting true) restarts waitTime at 50. Each call then
                // subtracts ratio and clamps the result at 0. The timer is frozen while a replay
                // is on top of the stack.
                if (state == null || state.Count == 0 || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateReplay)))
                {
                    if (waiting)
                    {
                        waiting = false;
                        waitTime = timeMax;
                    }

                    waitTime -= ratio;

                    if (waitTime < 0)
                    {
                        waitTime = 0;
                    }
                }

                // w = waitTime/50 blends the fixed config view (w=1) into a view that follows the
                // ball (w=0), where the eye trails Follow().Y by Back and targets the chosen
                // batsman. For example, at waitTime 20 (w 0.4) the eye Y is 0.4*(From1+follow) +
                // 0.6*(Follow().Y+Back).
                LookAt(0 * waitTime / timeMax - Follow().X * (1 - waitTime / timeMax),
                    (CameraConfigManager.Instance.List[options].From1 + follow) * waitTime / timeMax +
                    (Follow().Y + CameraConfigManager.Instance.List[options].Back) * (1 - waitTime / timeMax),
                    CameraConfigManager.Instance.List[options].Height1,
                    0 * waitTime / timeMax - Batsman[facing].Position.X * (1 - waitTime / timeMax),
                    (CameraConfigManager.Instance.List[options].From2 + follow) * waitTime / timeMax +
                    Batsman[facing].Position.Y * (1 - waitTime / timeMax),
                    CameraConfigManager.Instance.List[options].Height2, 0, 0,
                    1);
            }
            else if (State.Count > 0 && State.Peek().GetType() == typeof(GameStateDeliver) &&
                     ((GameStateDeliver) State.Peek()).fieldingAux != null &&
                     ((GameStateDeliver) State.Peek()).fieldingAux.checkRunout != -1)
            {
                // checkRunout is used as a stump index, so it picks which end to watch for the
                // run-out.
                int i = ((GameStateDeliver) State.Peek()).fieldingAux.checkRunout;

                // The camera goes 100 units out on the side of Stumps[1] that the bowler last
                // approached from. It sits 50 up and looks down at the stumps at ground level, 26
                // units along Y.
                if (Bowler.LastApproach < Stumps[1].Position.X)
                {
                    LookAt(Stumps[i].Position.X - 100f, Stumps[i].Position.Y - 26, 50f,
                        Stumps[i].Position.X, Stumps[i].Position.Y - 26, 0,
                        0, 0, 1);
                }
                else
                {
                    LookAt(Stumps[i].Position.X + 100f, Stumps[i].Position.Y - 26, 50f,
                        Stumps[i].Position.X, Stumps[i].Position.Y - 26, 0,
                        0, 0, 1);
                }
            }
            else if (checkLBW || checkCatch)
            {
                // For an LBW or catch check, the eye sits on the centre line, a third of the pitch
                // length before Stumps[1] in Y, at height 28, and looks at Stumps[0] at height 16.
                LookAt(0, Stumps[1].Position.Y - PitchDescription.PITCH_LENGTH / 3, 28, 0, Stumps[0].Position.Y, 16, 0, 0, 1);
            }
            else if (checkNoBall)
            {
                // The no-ball view is like the run-out view but closer, 60 units off, and it
                // always watches Stumps[1].
                if (Bowler.LastApproach < Stumps[1].Position.X)
                {
                    LookAt(Stumps[1].Position.X - 60f, Stumps[1].Position.Y - 26, 50f,
                        Stumps[1].Position.X, Stumps[1].Position.Y - 26, 0,
                        0, 0, 1);
                }
                else
                {
                    LookAt(Stumps[1].Position.X + 60f, Stumps[1].Position.Y - 26, 50f,
                        Stumps[1].Position.X, Stumps[1].Position.Y - 26, 0,
                        0, 0, 1);
                }
            }
            else
            {
                float x, y, distance;

                // The ball's offset from the pitch is scaled by the boundary radii, so distance is
                // 1 on the boundary ellipse. For example, x 0.6 and y 0.8 give a distance of 1.
                x = (Ball.Instance(this).Position.X - Pitch.Instance(this).Position.X) / Field.Instance(this).BoundaryRadiusW;
                y = (Ball.Instance(this).Position.Y - Pitch.Instance(this).Position.Y) / Field.Instance(this).BoundaryRadiusH;
                distance = (float) Math.Sqrt(x * x + y * y);

                // The action camera can only be on in career or manager games, where it follows
                // ShouldField.
                if (IsCareer || isManager)
                {
                    actionCam = ShouldField;
                }
                else
                {
                    actionCam = false;
                }

                //3: Actioncamera
                if (actionCam && IsCareer && !quickSim && state.Count > 0 &&
                    (state.Peek().GetType() == typeof(GameStateChooseDelivery) ||
                     state.Peek().GetType() == typeof(GameStateChooseBatsman) ||
                     state.Peek().GetType() == typeof(GameStateChooseBowler) ||
                     state.Peek().GetType() == typeof(GameStateRunUp) ||
                     state.Peek().GetType() == typeof(GameStateDeliver) ||
                     state.Peek().GetType() == typeof(GameStateBoundary) ||
                     state.Peek().GetType() == typeof(GameStateFallOfWicket)))
                {
                    // This branch is taken when the player is neither playing the ball nor batting
                    // off strike.
                    if (!ShouldPlay && !ShouldBatOffStrike)
                    {
                        #region Action Camera

                        // When the player's team is batting, the view is from the X boundary (150
                        // units inside it, at height 50, outside Test mode; on it, at height 300,
                        // in Test). During a run-up the target height is fixed instead of tracking
                        // Follow().Z.
                        if (ShouldBat || BattingTeam == FindPlayerTeam())
                        {
                            OpenGL.Init3D(60, 1, 10000);

                            OpenGL.SetMatrixMode(All.Modelview);
                            GL.LoadIdentity();

                            bool chooseBowlerMode = state.Count > 0 && state.Peek().GetType() == typeof(GameStateRunUp);

                            if (mode != GameMode.Test)
                            {
                                LookAt(-Pitch.Instance(this).Description.BoundarySizeW + 150, 0, 50,
                                    -Follow().X, Follow().Y, chooseBowlerMode ? 32 : Follow().Z,
                                    0, 0, 1);
                            }
                            else
                            {
                                LookAt(-Pitch.Instance(this).Description.BoundarySizeW, 0, 300,
                                    -Follow().X, Follow().Y, chooseBowlerMode ? 0 : Follow().Z,
                                    0, 0, 1);
                            }

                            // The shared timer keeps draining here as in the other branches.
                            float timeMax = 50;

                            if (state == null || state.Count == 0 || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateReplay)))
                            {
                                if (waiting)
                                {
                                    waiting = false;
                                    waitTime = timeMax;
                                }

                                waitTime -= ratio;

                                if (waitTime < 0)
                                {
                                    waitTime = 0;
                                }
                            }

                            float follow = waitTime / timeMax;
                        }
                        else if (WasSelected)
                        {
                            // When the player was selected to field, the view is from the career
                            // player's fielder.
                            bool chooseBowlerMode = state.Count > 0 && state.Peek().GetType() == typeof(GameStateRunUp);

                            bool found = false;

                            // The name comes from FindCareerPlayer only when isCareer is set;
                            // otherwise it is null.
                            string name = isCareer ? FindCareerPlayer() : null;

                            float timeMax = 50;

                            if (state == null || state.Count == 0 || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateReplay)))
                            {
                                if (waiting)
                                {
                                    waiting = false;
                                    waitTime = timeMax;
                                }

                                waitTime -= ratio;

                                if (waitTime < 0)
                                {
                                    waitTime = 0;
                                }
                            }

                            float follow = waitTime / timeMax;

                            OpenGL.Init3D(60, 1, 10000);

                            OpenGL.SetMatrixMode(All.Modelview);
                            GL.LoadIdentity();

                            // The loop stops at the first fielder whose name matches, so only one
                            // fielder's view is used.
                            for (int i = 0; i < Fielders; i++)
                            {
                                if (Fielder[i].Name == name)
                                {
                                    // Head
                                    Vector3D fielder = Fielder[i].Position.Add(Fielder[i].GetCenter());
                                    // The eye is pushed 23 units from the fielder's head toward
                                    // the followed point. For example, a head at Y 50 and Follow()
                                    // at Y 80 with equal X put the eye at Y 73.
                                    Vector3D look = Follow().Sub(fielder).Normalize().Multiply(23);

                                    // While the ball is held, the fielder's view turns to
                                    // Stumps[1] at height 12.
                                    if (Ball.Instance(this).State == Ball.BallState.Held) // Straight to crease
                                    {
                                        LookAt(-fielder.X - look.X, fielder.Y + look.Y, 32, -Stumps[1].Position.X,
                                            Stumps[1].Position.Y, 12,
                                            0, 0, 1);
                                    }
                                    else
                                    {
                                        // The target height never goes below 16, except during the
                                        // run-up, when it is fixed at 32.
                                        LookAt(-fielder.X - look.X, fielder.Y + look.Y, 32, -Follow().X, Follow().Y, chooseBowlerMode ? 32 : Math.Max(16, Follow().Z),
                                            0, 0, 1);
                                    }

                                    found = true;

                                    break;
                                }
                            }

                            // When no fielder matches, the view comes from the wicketkeeper's
                            // head, pushed 20 units toward the followed point.
                            if (!found)
                            {
                                Vector3D keeperHead = WicketKeeper.Position.Add(WicketKeeper.GetCenter());
                                Vector3D keeperLookOffset = Follow().Sub(keeperHead).Normalize().Multiply(20);

                                if (Ball.Instance(this).State == Ball.BallState.Held) // Straight to crease
                                {
                                    LookAt(-keeperHead.X - keeperLookOffset.X, keeperHead.Y + keeperLookOffset.Y, 32,
                                        -Stumps[1].Position.X, Stumps[1].Position.Y,
                                        chooseBowlerMode ? 32 : 16,
                                        0, 0, 1);
                                }
                                else
                                {
                                    LookAt(-keeperHead.X - keeperLookOffset.X, keeperHead.Y + keeperLookOffset.Y, 32,
                                        -Follow().X, Follow().Y, chooseBowlerMode ? 32 : 16,
                                        0, 0, 1);
                                }
                            }
                        }

                        #endregion
                    }
                    else
                    {
                        // && binds tighter than ||, so this is true when the top state is either
                        // ChooseDelivery or RunUp.
                        bool hasBattingCardView = state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseDelivery) ||
                                                 state.Count > 0 && state.Peek().GetType() == typeof(GameStateRunUp);

                        // Inside this region ShouldBatOffStrike is false, so the target stays the
                        // facing batsman, the look length is 5 and frame is the batsman's
                        // velocity.
                        if (ShouldBat && !ShouldBatOffStrike)
                        {
                            #region Top Camera (Behind bowler)

                            // The facing batsman index is read from the current innings
                            // statistics.
                            int target = InningStatistics[InningNumber].Facing;

                            if (ShouldBatOffStrike)
                            {
                                target = (target + 1) % 2;
                            }

                            Vector3D batsman = Batsman[target].Position;
                            batsman = batsman.Add(Batsman[target].GetCenter());

                            // The eye shifts 3 units in X toward the batting hand's side, +3 for
                            // right-handed batsmen and -3 otherwise.
                            bool right = PlayerDescriptionManager.Instance.List[Batsman[target].Name].BattingHand ==
                                         PlayerDescription.HandType.Right;

                            if (right)
                            {
                                batsman.X += 3;
                            }
                            else
                            {
                                batsman.X -= 3;
                            }

                            // midPoint is the position of the non-target batsman at the other end.
                            Vector3D midPoint = Batsman[(target + 1) % 2].Position;

                            // The batsman counts as moving only when the Y speed is over 0.1; X
                            // movement alone does not count.
                            bool moving = Batsman[target].Velocity != null && Math.Abs(Batsman[target].Velocity.Y) > 0.1;

                            Vector3D frame =
                                ShouldBatOffStrike && !moving
                                    ? new Vector3D(0, 1, 0)
                                    : Batsman[target].Velocity;

                            Vector3D look = Follow().Sub(batsman).Normalize().Multiply(ShouldBatOffStrike ? 15 : 5);

                            // If the batsman runs toward the followed point along Y, the eye rides
                            // just in front of the batsman and looks at it. The target height
                            // drops to 0 in card view or once the ball is bowled.
                            if (moving && Math.Sign(Follow().Y - Batsman[target].Position.Y) == Math.Sign(frame.Y))
                            {
                                // Moving With Same Sign
                                LookAt(-batsman.X - look.X, batsman.Y + look.Y, 32, -Follow().X, Follow().Y,
                                    hasBattingCardView || Ball.Instance(this).State == Ball.BallState.Bowled ? 0 : Follow().Z, 0, 0,
                                    1);
                            }
                            else if (moving &&
                                     (Ball.Instance(this).State == Ball.BallState.Hit ||
                                      Ball.Instance(this).State == Ball.BallState.Thrown ||
                                      Ball.Instance(this).State == Ball.BallState.Held))
                            {
                                // Moving With Different Sign Then Ball
                                LookAt(-batsman.X - look.X, batsman.Y + frame.Y * (ShouldBatOffStrike ? 25 : 25), 32,
                                    -(batsman.X + frame.X), batsman.Y + frame.Y * 100, 20, 0, 0, 1);
                            }
                            else if ((hasBattingCardView || Ball.Instance(this).State == Ball.BallState.Bowled) &&
                                     ShouldBatOffStrike)
                            {
                                // Look down the pitch.
                                LookAt(-batsman.X, batsman.Y + Math.Max(5, look.Y), 32,
                                    -midPoint.X, midPoint.Y, 10, 0, 0, 1);
                            }
                            else if (Ball.Instance(this).State == Ball.BallState.None ||
                                     Ball.Instance(this).State == Ball.BallState.Bowled || Ball.Instance(this).State == Ball.BallState.Held)
                            {
                                // With the ball dead, bowled or held, the eye stays at least 25
                                // units ahead of the batsman in Y. In card view the target is the
                                // pitch middle. Otherwise the target Y is the largest of the eye
                                // Y, Stumps[0] Y and Follow().Y, so it never falls behind the eye
                                // along Y.
                                LookAt(-batsman.X, batsman.Y + Math.Max(25, look.Y), 32, -Follow().X,
                                    hasBattingCardView ? (Stumps[0].Position.Y + Stumps[1].Position.Y) / 2 : Math.Max(batsman.Y + Math.Max(25, look.Y), Math.Max(Stumps[0].Position.Y, Follow().Y)),
                                    // Stops
                                    hasBattingCardView || Ball.Instance(this).State == Ball.BallState.Bowled ? 25 : 25, 0, 0, 1);
                            }
                            else
                            {
                                // This is the case of a batsman standing still while the ball is
                                // hit or thrown.
                                float timeMax = 50;

                                if (state == null || state.Count == 0 || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateReplay)))
                                {
                                    if (waiting)
                                    {
                                        waiting = false;
                                        waitTime = timeMax;
                                    }

                                    waitTime -= ratio;

                                    if (waitTime < 0)
                                    {
                                        waitTime = 0;
                                    }
                                }

                                // follow is 1 just after a restart and 0 once the timer drains.
                                float follow = waitTime / timeMax;

                                // Players Stops, Camera Stops
                                // Single Line Looking...
                                LookAt(-batsman.X, batsman.Y + Math.Max(25, look.Y), 32, -Follow().X,
                                    Follow().Y * follow + (1 - follow) * Math.Max(Stumps[0].Position.Y, Follow().Y),
                                    hasBattingCardView || Ball.Instance(this).State == Ball.BallState.Bowled ? 0 : 25, 0, 0, 1);
                            }

                            #endregion
                        }
                        else if (ShouldBat && ShouldBatOffStrike)
                        {
                            #region Under Umpire Following

                            bool Outside = Follow().X < Pitch.Instance(this).Position.X - 20 ||
                                           Follow().X > Pitch.Instance(this).Position.X + PitchDescription.PITCH_WIDTH + 20 ||
                                           Follow().Y < Pitch.Instance(this).Position.Y - 20 ||
                                           Follow().Y > Pitch.Instance(this).Position.Y + PitchDescription.PITCH_LENGTH + 20;

                            // Off-strike batting uses the user's camera option, like the default
                            // umpire-following view below.
                            var options = OptionsManager.Instance.Camera;

                            float follow =
                                CameraConfigManager.Instance.List[options].Dynamic
                                    ? Math.Sign(CameraConfigManager.Instance.List[options].From1) *
                                      Follow().Y
                                    : 0;

                            // The fixed config view holds during the run-up, when the ball is dead
                            // with no wicket, and when a bowled ball is within 32 units of the
                            // keeper in Y.
                            if (State.Count > 0 &&
                                State.Peek().GetType() == typeof(GameStateRunUp) ||
                                (Ball.Instance(this).State == Ball.BallState.None && wicketIdx == -1) ||
                                (Ball.Instance(this).State == Ball.BallState.Bowled &&
                                 Follow().Y > WicketKeeper.Position.Y - 32))
                            {
                                LookAt(0, CameraConfigManager.Instance.List[options].From1 + follow,
                                    CameraConfigManager.Instance.List[options].Height1,
                                    0, CameraConfigManager.Instance.List[options].From2 + follow,
                                    CameraConfigManager.Instance.List[options].Height2, 0, 0, 1);

                                // waiting arms the timer, so the first moving frame afterwards
                                // restarts the blend from 50.
                                waiting = true;
                            }
                            else
                            {
                                // Once play moves away from those cases, the view blends into
                                // ball-following with the shared timer.
                                float timeMax = 50;

                                if (state == null || state.Count == 0 || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateReplay)))
                                {
                                    if (waiting)
                                    {
                                        waiting = false;
                                        waitTime = timeMax;
                                    }

                                    waitTime -= ratio;

                                    if (waitTime < 0)
                                    {
                                        waitTime = 0;
                                    }
                                }

                                LookAt(0 * waitTime / timeMax - Follow().X * (1 - waitTime / timeMax),
                                    (CameraConfigManager.Instance.List[options].From1 + follow) * waitTime / timeMax +
                                    (Follow().Y + CameraConfigManager.Instance.List[options].Back) * (1 - waitTime / timeMax),
                                    CameraConfigManager.Instance.List[options].Height1,
                                    0 * waitTime / timeMax - Follow().X * (1 - waitTime / timeMax),
                                    (CameraConfigManager.Instance.List[options].From2 + follow) * waitTime / timeMax +
                                    Follow().Y * (1 - waitTime / timeMax),
                                    CameraConfigManager.Instance.List[options].Height2, 0, 0,
                                    1);
                            }

                            #endregion
                        }
                        else if (ShouldBowl)
                        {
                            // For the bowler, the card view also covers a bowled ball while the
                            // top state is GameStateDeliver.
                            hasBattingCardView = hasBattingCardView || state.Count > 0 && state.Peek().GetType() == typeof(GameStateDeliver) &&
                                                 Ball.Instance(this).State == Ball.BallState.Bowled;

                            // The bowler's feet height is kept while X and Y come from the centre,
                            // so the eye is at least 32 up, or 32 above Z when the bowler is off
                            // the ground.
                            float position = Bowler.Position.Z;

                            Vector3D v = Bowler.Position.Add(Bowler.GetCenter());
                            v.Z = position;

                            Vector3D stump = Stumps[0].Position;

                            // While choosing a delivery, the eye is moved 30 units along Y.
                            if (state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseDelivery))
                            {
                                v.Y += 30;
                            }

                            // In card view the bowler looks at Stumps[0]. Otherwise the bowler
                            // follows the ball, and the target Y stays on the stumps once the ball
                            // is bowled.
                            LookAt(-v.X, v.Y,
                                state.Count > 0 &&
                                state.Peek().GetType() == typeof(GameStateChooseDelivery)
                                    ? 32
                                    : Math.Max(32, v.Z + 32),
                                hasBattingCardView ? -stump.X : -Follow().X,
                                hasBattingCardView || Ball.Instance(this).State == Ball.BallState.Bowled
                                    ? stump.Y
                                    : Follow().Y,
                                hasBattingCardView ? 32 : Math.Max(32, Follow().Z), 0, 0, 1);

                            if (state.Count > 0 && state.Peek().GetType() == typeof(GameStateChooseDelivery))
                            {
                                v.Y -= 30;
                            }
                        }
                        else if (ShouldKeep)
                        {
                            #region Top Camera (Behind keeper)

                            // For the keeper, the eye is pushed 10 units from the keeper's head
                            // toward the followed point.
                            Vector3D keeperHead = WicketKeeper.Position.Add(WicketKeeper.GetCenter());
                            Vector3D keeperLookOffset = Follow().Sub(keeperHead).Normalize().Multiply(10);

                            // When the offset has no X or Y part, it is set to (1,1) so that the
                            // eye is moved off the keeper's head in X and Y.
                            if (keeperLookOffset.X == 0 && keeperLookOffset.Y == 0)
                            {
                                keeperLookOffset.X = 1;
                                keeperLookOffset.Y = 1;
                            }

                            if (Ball.Instance(this).State == Ball.BallState.Held) // Straight to crease
                            {
                                // While the ball is held, the keeper's view turns to Stumps[1] at
                                // height 12.
                                LookAt(-keeperHead.X - keeperLookOffset.X, keeperHead.Y + keeperLookOffset.Y, 32,
                                    -Stumps[1].Position.X, Stumps[1].Position.Y, 12, 0, 0, 1);
                            }
                            else
                            {
                                LookAt(-keeperHead.X - keeperLookOffset.X, keeperHead.Y + keeperLookOffset.Y, 32, -Follow().X,
                                    Follow().Y, hasBattingCardView ? 32 : Follow().Z,
                                    0, 0, 1);
                            }

                            #endregion
                        }
                        else
                        {
                            #region (First) Under Umpire Following

                            bool Outside = Follow().X < Pitch.Instance(this).Position.X - 20 ||
                                           Follow().X > Pitch.Instance(this).Position.X + PitchDescription.PITCH_WIDTH + 20 ||
                                           Follow().Y < Pitch.Instance(this).Position.Y - 20 ||
                                           Follow().Y > Pitch.Instance(this).Position.Y + PitchDescription.PITCH_LENGTH + 20;

                            // This fallback view is used when the player has no batting, bowling
                            // or keeping role.
                            var options = OptionsManager.Instance.Camera;

                            float follow =
                                CameraConfigManager.Instance.List[options].Dynamic
                                    ? Math.Sign(CameraConfigManager.Instance.List[options].From1) *
                                      Follow().Y
                                    : 0;

                            // Unlike the off-strike view, a dead ball alone keeps the fixed view
                            // here, whatever wicketIdx is. && binds before ||.
                            if (State.Count > 0 &&
                                State.Peek().GetType() == typeof(GameStateRunUp) ||
                                (Ball.Instance(this).State == Ball.BallState.None ||
                                 Ball.Instance(this).State == Ball.BallState.Bowled && Follow().Y > WicketKeeper.Position.Y - 32)) // Bowled, close to keeper
                            {
                                LookAt(0, CameraConfigManager.Instance.List[options].From1 + follow,
                                    CameraConfigManager.Instance.List[options].Height1,
                                    0, CameraConfigManager.Instance.List[options].From2 + follow,
                                    CameraConfigManager.Instance.List[options].Height2, 0, 0, 1);

                                // waiting is set again so that leaving the fixed view restarts the
                                // 50-unit blend.
                                waiting = true;
                            }
                            else
                            {
                                float timeMax = 50;

                                if (state == null || state.Count == 0 || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateReplay)))
                                {
                                    if (waiting)
                                    {
                                        waiting = false;
                                        waitTime = timeMax;
                                    }

                                    waitTime -= ratio;

                                    if (waitTime < 0)
                                    {
                                        waitTime = 0;
                                    }
                                }

                                LookAt(0 * waitTime / timeMax - Follow().X * (1 - waitTime / timeMax),
                                    (CameraConfigManager.Instance.List[options].From1 + follow) * waitTime / timeMax +
                                    (Follow().Y + CameraConfigManager.Instance.List[options].Back) * (1 - waitTime / timeMax),
                                    CameraConfigManager.Instance.List[options].Height1,
                                    0 * waitTime / timeMax - Follow().X * (1 - waitTime / timeMax),
                                    (CameraConfigManager.Instance.List[options].From2 + follow) * waitTime / timeMax +
                                    Follow().Y * (1 - waitTime / timeMax),
                                    CameraConfigManager.Instance.List[options].Height2, 0, 0,
                                    1);
                            }

                            #endregion
                        }
                    }
                }
                else
                {
                    // Without the action camera, the same umpire-following view applies with the
                    // user's camera option.
                    bool Outside = Follow().X < Pitch.Instance(this).Position.X - 20 ||
                                   Follow().X > Pitch.Instance(this).Position.X + PitchDescription.PITCH_WIDTH + 20 ||
                                   Follow().Y < Pitch.Instance(this).Position.Y - 20 ||
                                   Follow().Y > Pitch.Instance(this).Position.Y + PitchDescription.PITCH_LENGTH + 20;

                    var options = OptionsManager.Instance.Camera;

                    float follow =
                        CameraConfigManager.Instance.List[options].Dynamic
                            ? Math.Sign(CameraConfigManager.Instance.List[options].From1) *
                              Follow().Y
                            : 0;

                    // Compared with the branches above, a dead ball also keeps the fixed view
                    // during a replay when throwup is false, even after a wicket.
                    if (State.Count > 0 &&
                        State.Peek().GetType() == typeof(GameStateRunUp) ||
                        (Ball.Instance(this).State == Ball.BallState.None &&
                         (wicketIdx == -1 || (state.Count > 0 && state.Peek().GetType() == typeof(GameStateReplay) && !throwup))) ||
                        (Ball.Instance(this).State == Ball.BallState.Bowled &&
                         Follow().Y > WicketKeeper.Position.Y - 32))
                    {
                        LookAt(0, CameraConfigManager.Instance.List[options].From1 + follow,
                            CameraConfigManager.Instance.List[options].Height1,
                            0, CameraConfigManager.Instance.List[options].From2 + follow,
                            CameraConfigManager.Instance.List[options].Height2, 0, 0, 1);

                        // Arms the blend restart for the first moving frame.
                        waiting = true;
                    }
                    else
                    {
                        float timeMax = 50;

                        if (state == null || state.Count == 0 || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateReplay)))
                        {
                            if (waiting)
                            {
                                waiting = false;
                                waitTime = timeMax;
                            }

                            waitTime -= ratio;

                            if (waitTime < 0)
                            {
                                waitTime = 0;
                            }
                        }

                        // This is the same blend as the new-batsman view, except that the target
                        // follows Follow() and is lifted by the ball's height above 40 unless the
                        // ball is Thrown.
                        LookAt(0 * waitTime / timeMax - Follow().X * (1 - waitTime / timeMax),
                            (CameraConfigManager.Instance.List[options].From1 + follow) * waitTime / timeMax +
                            (Follow().Y + CameraConfigManager.Instance.List[options].Back) * (1 - waitTime / timeMax),
                            CameraConfigManager.Instance.List[options].Height1,
                            0 * waitTime / timeMax - Follow().X * (1 - waitTime / timeMax),
                            (CameraConfigManager.Instance.List[options].From2 + follow) * waitTime / timeMax +
                            Follow().Y * (1 - waitTime / timeMax),
                            CameraConfigManager.Instance.List[options].Height2 +
                            (Ball.Instance(this).State != Ball.BallState.Thrown
                                ? Math.Max(0, Ball.Instance(this).Position.Z - 40)
                                : 0), 0, 0,
                            1);
                    }
                }
            }

            // The matrices are read back before the mirror below, so the stored modelview and
            // projection do not include the X flip.
            GL.GetFloat(All.ModelviewMatrix, modelview);
            GL.GetFloat(All.ProjectionMatrix, projection);

            // The X coordinates passed to LookAt above are negated, and this scale flips X for
            // whatever is drawn after Look returns.
            GL.Scale(-1f, 1f, 1f);

            if (!hasFoundCameraFovIdx)
            {
                // The wide-frame state is cleared whenever the flag is false.
                InWideFrame = false;
                WideFrames = 0;
            }
        }
    }
}
