/*
 * Handles the fielding side's response to a moving ball: FindBestPosition looks for a fielder who
 * can reach the ball, and Throw sends the ball back toward the stumps. FindBestPosition walks the
 * cached ball path from BallPathIndex and asks FindClosestTo for a fielder at each low enough
 * point. Throw reads the thrower's stats and picks a target: a stump end when a run-out is
 * attempted, otherwise the keeper or bowler through FindEnd. It then adds random error, sets arc
 * height and speed, and calls ThrowTo. Index 0–8 means a fielder, 9 the keeper and 10 the bowler;
 * heldBy uses 0 for bowler, 1 for keeper, 2+index for a fielder and -1 while the ball is in
 * flight. Throw, FindEnd and StopAll share the flags heldBy, thrownToBowler, thrownToKeeper,
 * tryRunout and travelOrigin, so their order of calls decides which receiver and state survive.
 */
using System;
using System.Collections.Generic;

using Cricket.Utility.Maths;
using Cricket.Main.GameObject;
using Cricket.Main.Auxiliary;
using Cricket.Resources.Maths;

namespace Cricket.Main.Auxiliary
{
	public partial class FieldingAux
	{
        /// <summary>
        /// Returns the result of FindClosestTo for the first suitable point on the ball's predicted
        /// path, or null when the ball is held or no fielder was found.
        /// </summary>
        public Vector3D FindBestPosition(float ratio, int over, Vector3D bp, bool fallback, GameInstance Parent, bool waitForBoundary = false)
		{
            // A held ball has no path to intercept, so no search is made.
            if (Ball.Instance(Parent).State == Ball.BallState.Held)
            {
                return null;
            }

            // fielderPositions is both the lock object and the fielder-position input to FindClosestTo, so path
            // caching and the search cannot interleave with another caller using the same list.
            lock (fielderPositions)
            {  
                float delta = GameAux.GetLastDelta();

                int iter = 0;

                // Refreshes cachedPath and its matching cachedVel with the last frame delta before
                // scanning. The loop below reads both lists with the same index.
                CachePath(delta);

                // Clamps the scan start into the path. For example, BallPathIndex 50 on a 40-point
                // path starts at 39, and a negative index starts at 0.
                int start = Math.Max(0, Math.Min(BallPathIndex, cachedPath.Count - 1));
                
                for (int i = start; i < cachedPath.Count; i++)
                {
                    var p = cachedPath[i];

                    // iter is 1 at the first scanned point and grows by one per point;
                    // FindClosestTo receives it as its last argument.
                    iter++;

                    // Once the ball is nearly stopped (squared velocity under 0.5) or the path
                    // ends, this point is final. waitForBoundary is forced false and int.MaxValue
                    // is passed, and the result is returned even when it is null.
                    if (cachedVel[i].Length2() < 0.5f || i == cachedVel.Count - 1)
                    {
                        return FindClosestTo(false, fielderPositions, fielderSpeeds, cachedPath[i], fielderIndices, int.MaxValue);
                    }

                    // Only points at height 32 or lower are offered for interception; higher
                    // points are skipped, and a null result moves on to the next point.
                    if (p.Z <= 32f)
                    {
                        var closest = FindClosestTo(waitForBoundary, fielderPositions, fielderSpeeds, cachedPath[i], fielderIndices, iter);
                        if (closest != null)
                        {
                            return closest;
                        }
                    }
                }

                // When no point produced a fielder, the last path point is tried once more. A null
                // result sets NextCheckClosestTo to the current time.
                var res = FindClosestTo(waitForBoundary, fielderPositions, fielderSpeeds, cachedPath[cachedPath.Count - 1], fielderIndices, iter);
                if (res == null) NextCheckClosestTo = DateTime.Now;
                return res;
            }
	    }

        /// <summary>
        /// True when ball b lies in a box around p, from p.X-4 to p.X+24 and from p.Y-4 to p.Y+40.
        /// For example, with p at (100,100), a ball at (120,130) is inside and one at (125,130) is
        /// not.
        /// </summary>
        public bool CanPickup(Vector3D p, Vector3D b)
        {
            return !(b.X < p.X - 4 || b.X > p.X + 20 + 4 ||
                     b.Y < p.Y - 4 || b.Y > p.Y + 36 + 4);
        }

        /// <summary>
        /// Runs one throw decision for thrower index. The call may return early, may only start the
        /// throw animation and keep the ball held, may let the bowler or keeper take the ball, or
        /// may launch the ball with ThrowTo.
        /// </summary>
        public void Throw(BattingAux battingAI, BowlingAux bowlingAI, FieldingAux fieldingAI, int index, GameStateDeliver caller)
        {
            ClearCache();

            float delta = GameAux.GetLastDelta();

            battingAI.checkRunBack = true;

            // A CPU batsman who is running forward and, by WillRunBack, should turn is sent back
            // before the throw is resolved.
            if (TeamManager.Instance.IsCPUBatting(Parent) && !Parent.ShouldBat && battingAI.running && !battingAI.runningBack && battingAI.WillRunBack(this, true))
            {
                battingAI.RunBack(false);
            }

            startField = -1;
            fieldTime = startField;

            if (attacked != null) attacked.Clear();

            // If the bowler (heldBy 0) or keeper (heldBy 1) already has the ball within 64 of
            // either stump, the move to the stumps replaces the throw.
            if (Ball.Instance(Parent).State == Ball.BallState.Held && heldBy != -1 && heldBy < 2)
            {
                if (heldBy == 0 && (Parent.Bowler.Position.Sub(Parent.Stumps[0].Position).Length() < 64f || Parent.Bowler.Position.Sub(Parent.Stumps[1].Position).Length() < 64f))
                {
                    MoveBowlerToStumps(battingAI, false);
                    return;
                }
                if (heldBy == 1 && (Parent.WicketKeeper.Position.Sub(Parent.Stumps[0].Position).Length() < 64f || Parent.WicketKeeper.Position.Sub(Parent.Stumps[1].Position).Length() < 64f))
                {
                    MoveKeeperToStumps(battingAI, false);
                    return;
                }
            }

            ignoreBound = false;
            thrown = true;

            needToDive = true;

            attacked = new Dictionary<string, bool>();

            wasOverthrown = false;

            // A thrower still in a pick or catch animation cannot throw yet, so the call ends
            // before any ball or fielder state is reset.
            if (index < 9)
            {
                if (Parent.Fielder[index].Animation.IndexOf("pick") != -1 || Parent.Fielder[index].Animation.IndexOf("catch") != -1) return;
            }
            if (index == 9)
            {
                if (Parent.WicketKeeper.Animation.IndexOf("pick") != -1 || Parent.WicketKeeper.Animation.IndexOf("catch") != -1) return;
            }
            if (index == 10)
            {
                if (Parent.Bowler.Animation.IndexOf("pick") != -1 || Parent.Bowler.Animation.IndexOf("catch") != -1) return;
            }

            Ball.Instance(Parent).ClearPre();
            Ball.Instance(Parent).Trail.Clear();

            // Clears every hit counter, then stops all fielders except those in a dive, so a dive
            // finishes.
            for (int i = 0; i < Parent.Fielders; ++i)
                Parent.Fielder[i].Hit = 0;
            Parent.WicketKeeper.Hit = 0;
            Parent.Bowler.Hit = 0;

            prev.Clear();
            Ball.Instance(Parent).InAir = false;

            prev = new List<Vector3D>();

            sch = true;

            battingAI.ranBack = false;

            for (int i = 0; i < Parent.Fielders; i++)
            {
                if (!Parent.Fielder[i].IsDiving())
                {
                    Parent.Fielder[i].Stop();
                }
            }

            lastCheck = DateTime.Now;
            dazed.Clear();
            dazeTime.Clear();

            Ball.Instance(Parent).AngleInc = 0;
            Vector3D target = null;
            thrownToBowler = false;
            thrownToKeeper = false;

            bool vDirCheck = false;

            float speed = 0;
            float distX = 0, distY = 0;

            // Throw strength, accuracy and three quarters of the height come from the thrower's
            // description, looked up by player name.
            if (index < 9)
            {
                speed = PlayerDescriptionManager.Instance.List[Parent.Fielder[index].Name].ThrowStrength;
            }
            else if (index == 9)
            {
                speed = PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].ThrowStrength;
            }
            else
            {
                speed = PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].ThrowStrength;
            }

            Vector3D position = null;
            Player player = null;

            float accuracy = 0;
            float height = 0;

            tryRunout = false;
            bool standing = false;

            if (index < 9)
            {
                player = Parent.Fielder[index];
                position = Parent.Fielder[index].Position.Copy();
                speed = PlayerDescriptionManager.Instance.List[Parent.Fielder[index].Name].ThrowStrength;
                accuracy = PlayerDescriptionManager.Instance.List[Parent.Fielder[index].Name].Accuracy;
                height = PlayerDescriptionManager.Instance.List[Parent.Fielder[index].Name].Height * 0.75f;

                // While the throw animation is still before frame 7, nothing changes; the launch
                // happens on a later call.
                if (Parent.Fielder[index].Animation.IndexOf("throw") != -1 && Parent.Fielder[index].Frame < 7)
                {
                    return;
                }
            }
            else if (index == 9)
            {
                player = Parent.WicketKeeper;
                position = Parent.WicketKeeper.Position.Copy();
                speed = PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].ThrowStrength;
                accuracy = PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].Accuracy;
                height = PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].Height * 0.75f;

                if (Parent.WicketKeeper.Animation.IndexOf("throw") != -1 && Parent.WicketKeeper.Frame < 7)
                {
                    return;
                }
            }
            else if(index == 10)
            {
                player = Parent.Bowler;
                position = Parent.Bowler.Position.Copy();
                speed = PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].ThrowStrength;
                accuracy = PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].Accuracy;
                height = PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].Height * 0.75f;

                if (Parent.Bowler.Animation.IndexOf("throw") != -1 && Parent.Bowler.Frame < 7)
                {
                    return;
                }
            }

            // Batsmen are running, so the throw may go to a stump end for a run-out.
            if (battingAI.running || battingAI.runningBack)
            {
                target = null;
                bool runCheck = false;

                float distanceToRun = 0;
                // result[0] and result[1] are the distances left to each end. The batsman's Y
                // velocity decides which end is the direction of travel (leftToStumps0) and which is behind
                // (leftToStumps1).
                float[] result = battingAI.GetToRunDistance(false);
                var leftForBatsman0 = result[0];
                var leftForBatsman1 = result[1];

                distanceToRun = Math.Min(leftForBatsman0, leftForBatsman1);

                // The sign of the first batsman's Y velocity picks which distance belongs to which
                // end. With velocity Y of -3, leftToStumps0 is result[0]; with +3 the two are
                // swapped.
                var leftToStumps0 = Parent.Batsman[0].Velocity.Y <= 0 ? leftForBatsman0 : leftForBatsman1;
                var leftToStumps1 = Parent.Batsman[0].Velocity.Y <= 0 ? leftForBatsman1 : leftForBatsman0;
                var ballPos = Ball.Instance(Parent).Position.Copy();
                ballPos.Z = 0;

                // Aims at the end with more distance still to run, as long as that distance is
                // over 20, otherwise at the other end if it is over 20. For example, 80 and 15
                // pick Stumps[0] with toTop true. When both are 20 or less, target stays null and
                // runCheck stays false.
                if (leftToStumps0 > leftToStumps1)
                {
                    if (leftToStumps0 > 20)
                    {
                        toTop = true;
                        runCheck = true;
                        target = Parent.Stumps[0].Position.Copy();
                    }
                    else if (leftToStumps1 > 20)
                    {
                        toTop = false;
                        runCheck = true;
                        target = Parent.Stumps[1].Position.Copy();
                    }
                }
                else
                {
                    if (leftToStumps1 > 20)
                    {
                        toTop = false;
                        runCheck = true;
                        target = Parent.Stumps[1].Position.Copy();
                    }
                    else if (leftToStumps0 > 20)
                    {
                        toTop = true;
                        runCheck = true;
                        target = Parent.Stumps[0].Position.Copy();
                    }
                }

                // main is true while the ball is inside the boundary ellipse centred on the middle
                // of the pitch.
                bool main = Maths.IsPointInsideEllipse(Ball.Instance(Parent).Position.X, Ball.Instance(Parent).Position.Y, Parent.PitchDescription.BoundarySizeW * .5f, Parent.PitchDescription.BoundarySizeH * .5f, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2);
                distX = (Ball.Instance(Parent).Position.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(Parent).BoundaryRadiusW;
                distY = (Ball.Instance(Parent).Position.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)) / Field.Instance(Parent).BoundaryRadiusH;

                float destDist = (float)Math.Sqrt(distX * distX + distY * distY);

                // A run-out is tried when the batsmen are running, an end was chosen, the ball is
                // inside the boundary and the nearer end is still more than 30 away.
                if ((throws < 1 && tryRunout) || (((battingAI.running || battingAI.runningBack) && runCheck && main) && distanceToRun > 30f))
                {
                    if (throws < 1) tryRunout = true;

                    // Starting the throw animation sets vDirCheck. The block after these branches
                    // then aims throwDir and keeps the ball with the thrower, so the launch waits
                    // for a call made after frame 7.
                    if (index < 9)
                    {
                        if (Parent.Fielder[index].Animation.IndexOf("throw") == -1)
                        {
                            Parent.Fielder[index].State = Player.PlayerState.Throwing;
                            vDirCheck = true;
                        }
                    }
                    else if (index == 9)
                    {
                        if (Parent.WicketKeeper.Animation.IndexOf("throw") == -1)
                        {
                            Parent.WicketKeeper.State = Player.PlayerState.Throwing;
                            vDirCheck = true;
                        }
                    }
                    else if (index == 10)
                    {
                        if (Parent.Bowler.Animation.IndexOf("throw") == -1)
                        {
                            Parent.Bowler.State = Player.PlayerState.Throwing;
                            vDirCheck = true;
                        }
                    }
                }
                else
                {
                    // No run-out, so the ball goes back to the keeper or the bowler.
                    tryRunout = false;
                    var fieldPos = index < 9 ? Parent.Fielder[index].Position.Copy() : index == 9 ? Parent.WicketKeeper.Position.Copy() : Parent.Bowler.Position.Copy();
                    // travelOrigin is the fielder position last stored by FindEnd, so destDist here measures
                    // from that earlier point.
                    destDist = fieldPos.Sub(travelOrigin).Length();

                    if (index < 9)
                    {
                        float wkdist = fieldPos.Sub(Parent.WicketKeeper.Position).Length();
                        float bwdist = fieldPos.Sub(Parent.Bowler.Position).Length();
                        // A keeper within 100 of the fielder counts as 10 farther than the bowler.
                        // For example, wkdist 80 with bwdist 200 becomes 210, and the bowler is
                        // chosen.
                        if (wkdist < 100) wkdist = bwdist + 10;

                        // The keeper receives only when nearer and not diving. The chosen receiver
                        // is stopped so the ball can reach them.
                        if (wkdist < bwdist && !Parent.WicketKeeper.IsDiving())
                        {
                            target = Parent.WicketKeeper.Position.Copy();
                            thrownToBowler = false;
                            thrownToKeeper = true;
                            Parent.WicketKeeper.Stop();
                        }
                        else
                        {
                            target = Parent.Bowler.Position.Copy();
                            thrownToBowler = true;
                            thrownToKeeper = false;
                            Parent.Bowler.Stop();
                        }

                        tryRunout = false;
                        Ball.Instance(Parent).State = Ball.BallState.Thrown;
                        readjust = false;

                        if (Parent.Fielder[index].Animation.IndexOf("throw") == -1)
                        {
                            Parent.Fielder[index].State = Player.PlayerState.Throwing;
                            vDirCheck = true;
                        }
                    }
                    else
                    {
                        if (index == 9)
                        {
                            if (Parent.WicketKeeper.Animation.IndexOf("throw") == -1)
                            {
                                Parent.WicketKeeper.State = Player.PlayerState.Throwing;
                                vDirCheck = true;
                            }
                        }

                        // The bowler takes the ball as held (heldBy 0), with no throw.
                        if (index == 10)
                        {
                            Ball.Instance(Parent).State = Ball.BallState.Held;
                            heldBy = 0;
                            thrownToBowler = false;
                            thrownToKeeper = false;
                            Ball.Instance(Parent).Trail.Clear();
                            pickedUpAt = DateTime.Now;

                            return;
                        }
                        else if (index == 9)
                        {
                            Ball.Instance(Parent).State = Ball.BallState.Thrown;
                            readjust = false;

                            target = Parent.Bowler.Position.Copy();
                            thrownToBowler = true;
                            thrownToKeeper = false;
                        }
                    }
                }

                Ball.Instance(Parent).State = Ball.BallState.Thrown;
                readjust = false;
            }
            else
            {
                // No run in progress. The bowler, if not diving, is stopped and given CatchReverse
                // when the ball is at height 25 or more, otherwise CatchSlip. The bowler then
                // holds the ball.
                if (index == 10)
                {
                    if (!Parent.Bowler.IsDiving() && Ball.Instance(Parent).Position.Z >= 25f)
                    {
                        Parent.Bowler.Stop();
                        Parent.Bowler.State = Player.PlayerState.CatchReverse;
                    }
                    else if (!Parent.Bowler.IsDiving())
                    {
                        Parent.Bowler.Stop();
                        Parent.Bowler.State = Player.PlayerState.CatchSlip;
                    }
                    else if (!Parent.Bowler.IsDiving() && Ball.Instance(Parent).Position.Z >= 10f)
                    {
                        Parent.Bowler.Stop();
                        Parent.Bowler.State = Player.PlayerState.CatchOutfield;
                    }
                    else if (!Parent.Bowler.IsDiving())
                    {
                        Parent.Bowler.Stop();
                        Parent.Bowler.State = Player.PlayerState.CatchSlip;
                    }

                    Ball.Instance(Parent).State = Ball.BallState.Held;
                    heldBy = 0;
                    thrownToBowler = false;
                    thrownToKeeper = false;
                    Ball.Instance(Parent).Trail.Clear();
                    pickedUpAt = DateTime.Now;

                    return;
                }
                else if (index == 9)
                {
                    // A keeper taking a ball that is not yet held gets the same catch pose choice,
                    // holds it with heldBy 1 and returns. A keeper already holding it throws to
                    // the bowler below.
                    if (Ball.Instance(Parent).State != Ball.BallState.Held)
                    {
                        if (!Parent.WicketKeeper.IsDiving() && Ball.Instance(Parent).Position.Z >= 25f)
                        {
                            Parent.WicketKeeper.Stop();
                            Parent.WicketKeeper.State = Player.PlayerState.CatchReverse;
                        }
                        else if (!Parent.WicketKeeper.IsDiving())
                        {
                            Parent.WicketKeeper.Stop();
                            Parent.WicketKeeper.State = Player.PlayerState.CatchSlip;
                        }
                        else if (!Parent.WicketKeeper.IsDiving() && Ball.Instance(Parent).Position.Z >= 10f)
                        {
                            Parent.WicketKeeper.Stop();
                            Parent.WicketKeeper.State = Player.PlayerState.CatchOutfield;
                        }
                        else if (!Parent.WicketKeeper.IsDiving())
                        {
                            Parent.WicketKeeper.Stop();
                            Parent.WicketKeeper.State = Player.PlayerState.CatchSlip;
                        }


                        Ball.Instance(Parent).State = Ball.BallState.Held;
                        heldBy = 1;
                        thrownToBowler = false;
                        thrownToKeeper = false;
                        Ball.Instance(Parent).Trail.Clear();
                        pickedUpAt = DateTime.Now;

                        return;
                    }

                    if (index == 9)
                    {
                        if (Parent.WicketKeeper.Animation.IndexOf("throw") == -1)
                        {
                            Parent.WicketKeeper.State = Player.PlayerState.Throwing;
                            vDirCheck = true;
                        }
                    }

                    Ball.Instance(Parent).State = Ball.BallState.Thrown;
                    readjust = false;

                    target = Parent.Bowler.Position.Copy();
                    thrownToBowler = true;
                    thrownToKeeper = false;
                }
                else
                {
                    // A fielder with no run on starts the throw animation; the target stays null
                    // and FindEnd picks it later.
                    Ball.Instance(Parent).State = Ball.BallState.Thrown;
                    readjust = false;

                    if (Parent.Fielder[index].Animation.IndexOf("throw") == -1)
                    {
                        Parent.Fielder[index].State = Player.PlayerState.Throwing;
                        vDirCheck = true;
                    }
                }
            }

            // Staging step. throwDir is pointed at the target, found by FindEnd if still null, and
            // the ball stays with the thrower. For example, fielder 3 gives heldBy 5. For the
            // bowler, FindEnd returns null and only sets the ball as held.
            if (Ball.Instance(Parent).State == Ball.BallState.Held || vDirCheck)
            {
                if (vDirCheck)
                {
                    if (target == null)
                    {
                        target = FindEnd(index);
                    }

                    if (target != null)
                    {
                        if (index < 9)
                        {
                            Parent.Fielder[index].throwDir = target.Sub(Parent.Fielder[index].Position).Normalize();
                        }
                        else if (index == 9)
                        {
                            Parent.WicketKeeper.throwDir = target.Sub(Parent.WicketKeeper.Position).Normalize();
                        }
                        else
                        {
                            Parent.Bowler.throwDir = target.Sub(Parent.Bowler.Position).Normalize();
                        }
                    }
                }

                Ball.Instance(Parent).State = Ball.BallState.Held;
                if (index < 9) heldBy = 2 + index;
                else if (index == 9) heldBy = 1;
                else heldBy = 0;

                thrownToBowler = false;
                thrownToKeeper = false;

                return;
            }

            var end = target;
            bool called = false;

            if (end == null)
            {
                // In summary play with no run on and no target, play moves to the next ball,
                // unless the keeper or bowler is still in a catch animation.
                if (!standing && !battingAI.running && Parent.IsSummary)
                {
                    if (Parent.WicketKeeper.Animation.IndexOf("catch") != -1 || Parent.Bowler.Animation.IndexOf("catch") != -1)
                    {
                        return;
                    }
                    Game.NextBall(battingAI, bowlingAI, fieldingAI, caller);
                    return;
                }

                end = FindEnd(index);

                // A target within 16 of the bowler marks the throw as called, which later sets
                // lastThrownTo to 1.
                if (end != null && end.Sub(Parent.Bowler.Position).Length() < 16) called = true;
                if (end == null)
                    return;
            }

            if (thrownToBowler && Ball.Instance(Parent).State != Ball.BallState.Held)
            {
                Parent.Bowler.Stop();
            }
            if (thrownToKeeper)
            {
                Parent.WicketKeeper.Stop();
            }

            float baseSpeed = speed;

            // Run-out throws are 35% faster and aim at ground level.
            if (standing || tryRunout)
            {
                speed = baseSpeed * 1.35f;
                end.Z = 0;
            }
            else
            {
                // Otherwise speed grows with the throw's length, measured in boundary radii: speed
                // = 2 × base × (0.9 + 0.1 × dist). For example, base 10 and dist 0.5 give 19.
                // Keeper-to-bowler and bowler-to-keeper throws keep 75%.
                distX = (player.Position.X - end.X) / Field.Instance(Parent).BoundaryRadiusW;
                distY = (player.Position.Y - end.Y) / Field.Instance(Parent).BoundaryRadiusH;

                float dist = (float)Math.Sqrt(distX * distX + distY * distY);

                speed = (float)(2 * (baseSpeed * (.9f + dist * 0.1f)));

                if (index == 9 && thrownToBowler)
                {
                    speed *= .75f;
                }
                if (index == 10 && thrownToKeeper)
                {
                    speed *= .75f;
                }
            }

            if (tryRunout)
            {
                // Keeps the stump target before the random error is added.
                runoutEnd = end.Copy();
            }

            distX = (player.Position.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(Parent).BoundaryRadiusW;
            distY = (player.Position.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)) / Field.Instance(Parent).BoundaryRadiusH;

            // accuracyBase is 7.5 per boundary radius between the thrower and the centre of the
            // pitch, capped at 15. For example, 1.0 gives 7.5 and 2.5 gives 15. A diving thrower
            // multiplies it by 2, 1.75 or 1.5.
            float accuracyBase = (float)Math.Min(15, Math.Sqrt(distX * distX + distY * distY) * 7.5f);

            if (index < 9 && Parent.Fielder[index].IsDiving())
            {
                accuracyBase *= 2f;
            }
            else if (index == 9 && Parent.WicketKeeper.IsDiving())
            {
                accuracyBase *= 1.75f;
            }
            else if (index == 10 && Parent.Bowler.IsDiving())
            {
                accuracyBase *= 1.5f;
            }

            Ball.Instance(Parent).ClearTrail();
            Ball.Instance(Parent).AngleInc = 0;
            Ball.Instance(Parent).AngleInc2 = 0;
            Ball.Instance(Parent).AngleInc3 = 0;

            // Every throw leaves from height 26.
            Ball.Instance(Parent).Position.Z = 26;

            Parent.Bowler.catchDir = null;
            Parent.WicketKeeper.catchDir = null;
            for (int i = 0; i < Parent.Fielders; ++i)
                Parent.Fielder[i].catchDir = null;

            double baseAngle = InningStatistics.Rand * Math.PI * 2;

            // Error only applies to run-out throws: (100 - accuracy) / 10 + accuracyBase. For
            // example, accuracy 80 with accuracyBase 7.5 gives 9.5.
            float throwError = tryRunout ? ((100 - accuracy) / 10f) + accuracyBase : 0;

            distX = (position.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(Parent).BoundaryRadiusW;
            distY = (position.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)) / Field.Instance(Parent).BoundaryRadiusH;
            // throwerDiff is 15 per boundary radius from the centre, capped at 15, and widens
            // run-out error for throws from far out.
            float throwerDiff = (float)Math.Min(15, Math.Sqrt(distX * distX + distY * distY) * 15);

            if (tryRunout)
            {
                throwError += throwerDiff;
                distX = end.X - Ball.Instance(Parent).Position.X;
                distY = end.Y - Ball.Instance(Parent).Position.Y;
                // An int modulo a float gives a float in [0, 2e), so each axis moves by an amount
                // in [-e, e). For example, e = 17 moves it by -17 up to just under 17. The target
                // then drops to Z -2 and shifts 5 in Y.
                end.Y += -throwError + (Cricket.Resources.Maths.Random.Rand.Next() % (throwError * 2));
                end.X += -throwError + (Cricket.Resources.Maths.Random.Rand.Next() % (throwError * 2));
                end.Z = -2;
                end.Y -= 5;
            }
            else
            {
                throwError *= 0.9f;        

                if (index > 8)
                {
                    throwError = 0;
                }

                distX = end.X - Ball.Instance(Parent).Position.X;
                distY = end.Y - Ball.Instance(Parent).Position.Y;

                // For a mostly sideways throw the error goes on Y, otherwise on X, so it falls
                // across the line of flight. The offset is e × (-1 + 0.2k) for k from 0 to 9.
                if (Math.Abs(distX) > Math.Abs(distY))
                {
                    end.Y += -throwError + ((Cricket.Resources.Maths.Random.Rand.Next() % 10) / 10f) * throwError * 2;
                }
                else
                {
                    end.X += -throwError + ((Cricket.Resources.Maths.Random.Rand.Next() % 10) / 10f) * throwError * 2;
                }
            }

            // Every throw target moves 8 in +Y.
            end.Y += 8;

            // Arc height grows with the square of the throw length in units of 210 × SIZE_RATIO: Z
            // = 21 + 290 d². For example, d = 0.5 gives 93.5.
            if (!standing && !tryRunout)
            {
                distX = (player.Position.X - end.X) / Field.Instance(Parent).BoundaryRadiusW;
                distY = (player.Position.Y - end.Y) / Field.Instance(Parent).BoundaryRadiusH;
                distX /= (210f * PitchDescriptionManager.SIZE_RATIO) / Field.Instance(Parent).BoundaryRadiusW;
                distY /= (210f * PitchDescriptionManager.SIZE_RATIO) / Field.Instance(Parent).BoundaryRadiusH;
                float dist = (float)Math.Sqrt(distX * distX + distY * distY);
                end.Z = 21 + (dist * dist * 290);

                // Bigger grounds add height and speed. With both radii at 150 × SIZE_RATIO, radius
                // is √2 ≈ 1.414, so Test mode at d = 0.5 adds about 10.6 to Z and 0.35 to speed.
                // Other modes use a quarter of that.
                var dx = Field.Instance(Parent).BoundaryRadiusW / (150f * PitchDescriptionManager.SIZE_RATIO);
                var dy = Field.Instance(Parent).BoundaryRadiusH / (150f * PitchDescriptionManager.SIZE_RATIO);
                var radius = (float)Math.Sqrt(dx * dx + dy * dy);

                if (Parent.Mode != GameInstance.GameMode.Test) radius *= .25f;
                end.Z += (radius * 15) * dist;
                speed += radius * dist * 0.5f;
            }

            ballDst = end;

            landed = false;
            // throws counts launches; a count under 1 marks the first throw for the run-out test
            // above.
            throws++;

            if (!tryRunout)
            {
                Ball.Instance(Parent).ThrowTo(end, speed);
            }
            else
            {
                Ball.Instance(Parent).ThrowTo(end, speed);
            }

            Ball.Instance(Parent).history.Clear();

            var posx = position.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2);
            var posy = position.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2);

            Ball.Instance(Parent).State = Ball.BallState.Thrown;
            readjust = false;

            Ball.Instance(Parent).BackSpin = 0;
            Ball.Instance(Parent).SideSpin = 0;
            Ball.Instance(Parent).Thrown = true;

            // Clears the cached best position and the nominations, so the next FindBestPosition
            // search starts over for the new flight.
            firstBoundCheck = true;

            bestPositionCached = null;
            boundaryPassPosition = null;

            nominated = -1;
            boundaryNominated = -1;

            ResetInPlace();

            lastThrown = index;
            thrownBy = lastThrown;

            StopAll();

            // thrownFrom records where the ball left, taken from the thrower's live position.
            if (thrownBy < 9)
            {
                thrownFrom = Parent.Fielder[thrownBy].Position.Copy();
                if (attacked.ContainsKey(Parent.Fielder[thrownBy].Name))
                {
                    attacked[Parent.Fielder[thrownBy].Name] = false;
                }
                if (inPlace.ContainsKey(Parent.Fielder[thrownBy].Name))
                {
                    inPlace[Parent.Fielder[thrownBy].Name] = false;
                }
            }
            else if (thrownBy == 9)
            {
                thrownFrom = Parent.WicketKeeper.Position.Copy();
            }
            else
            {
                thrownFrom = Parent.Bowler.Position.Copy();
            }

            // lastThrownTo is 1 for a throw aimed at the bowler (within 16) and 2 for any other
            // launched throw.
            lastThrownTo = -1;

            if (called)
            {
                lastThrownTo = 1;
            }
            else if (standing)
            {
                lastThrownTo = -1;
            }
            else
            {
                lastThrownTo = 2;
            }

            // -1 means nobody holds the ball while it is in flight.
            heldBy = -1;

            attacked.Clear();
            inPlace.Clear();
        }

        /// <summary>
        /// Picks the receiver for thrower index and sets the shared receiver flags and ball state.
        /// A fielder throws to the keeper only when the keeper is nearer (under the same 100 rule
        /// as in Throw) and within 32 of Stumps[0], otherwise to the bowler. The keeper throws to
        /// the bowler. The bowler keeps the ball: StopAll runs and null is returned. Any other
        /// index returns null and changes nothing.
        /// </summary>
        public Vector3D FindEnd(int index)
        {
            Vector3D target = null;

            var bowlerPos = Parent.Bowler.Position.Copy();
            var wkPos = Parent.WicketKeeper.Position.Copy();

            if (index < 9)
            {
                Player player = Parent.Fielder[index];
                var fielderPos = player.Position.Copy();

                // travelOrigin records the thrower's position here, and Throw measures destDist from it.
                travelOrigin = Parent.Fielder[index].Position.Copy();

                float distKeeper = Parent.WicketKeeper.Position.Sub(fielderPos).Length();
                float distBowler = Parent.Bowler.Position.Sub(fielderPos).Length();
                if (distKeeper < 100) distKeeper = distBowler + 10;

                if (distKeeper < distBowler && Parent.WicketKeeper.Position.Sub(Parent.Stumps[0].Position).Length() < 32)
                {
                    target = Parent.WicketKeeper.Position.Copy();
                    thrownToBowler = false;
                    thrownToKeeper = true;
                    tryRunout = false;
                    Parent.WicketKeeper.Stop();
                    Ball.Instance(Parent).State = Ball.BallState.Thrown;
                }
                else
                {
                    target = Parent.Bowler.Position.Copy();
                    thrownToKeeper = false;
                    thrownToBowler = true;
                    Parent.Bowler.Stop();
                    tryRunout = false;
                    Ball.Instance(Parent).State = Ball.BallState.Thrown;
                }
            }
            else if (index == 9)
            {
                target = Parent.Bowler.Position.Copy();
                thrownToBowler = true;
                thrownToKeeper = false;
                tryRunout = false;
                Parent.Bowler.Stop();
                Ball.Instance(Parent).State = Ball.BallState.Thrown;
            }

            else if (index == 10)
            {
                Ball.Instance(Parent).State = Ball.BallState.Held;

                StopAll();

                heldBy = 0;
                thrownToBowler = false;
                thrownToKeeper = false;

                return null;
            }

            return target;
        }

        /// <summary>
        /// Sets every inPlace entry to false. The keys are copied first so the dictionary is not
        /// written while its Keys are being enumerated.
        /// </summary>
        public void ResetInPlace()
        {
            var keys = new string[inPlace.Keys.Count];
            int i = 0;

            foreach (string key in inPlace.Keys)
            {
                keys[i++] = key;
            }

            for (i = 0; i < keys.Length; i++)
            {
                inPlace[keys[i]] = false;
            }
        }

        /// <summary>
        /// Stops movement and clears the nomination and in-place state between actions. The cache
        /// is cleared first so no path from before the stop is reused.
        /// </summary>
        public void StopAll()
        {
            ClearCache();

            // The receiver flags survive while the ball is Thrown, so a throw in flight keeps its
            // receiver.
            if (Ball.Instance(Parent).State != Ball.BallState.Thrown)
            {
                thrownToBowler = false;
                thrownToKeeper = false;
            }

            // The bowler always stops; the keeper and fielders stop only when they are not diving,
            // so a dive finishes its animation.
            if (!Parent.WicketKeeper.IsDiving()) { Parent.WicketKeeper.Stop(); }
            Parent.Bowler.Stop();

            for (int i = 0; i < Parent.Fielders; ++i)
            {
                if (!Parent.Fielder[i].IsDiving())
                {
                    Parent.Fielder[i].Stop();
                }
            }
            if (attacked != null) attacked.Clear();

            nominated = -1;
            boundaryNominated = -1;

            ResetInPlace();

            bestPositionCached = null;
        }
	}
}
