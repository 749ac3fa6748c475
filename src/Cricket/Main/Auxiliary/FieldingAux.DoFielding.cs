/*
 * Advances the fielding side for one step of a delivery, given the elapsed time ms, and returns
 * the result of MoveFielders. It adds ms to the caller's recheck timers and cancels chases the
 * ball has already passed. It then nominates a boundary fielder, sends attacking fielders toward
 * the ball or its catch point, and moves bowler and keeper to the stumps. For edges it chooses
 * between the nearest slip and the keeper, and it flags fielders whose box lies on the ball's
 * projected path. Fields such as nominated, boundaryNominated, attacked and inPlace, plus one-shot
 * flags and counters, keep their values between calls, so several blocks act only once or a few
 * times.
 */
using Utility.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using Cricket.Resources.Maths;
using static Cricket.Resources.Maths.Random;
using Cricket.Main.GameObject;
using Cricket.Utility.Maths;
using Cricket.Main;
using Cricket.Main.States;
using Cricket.Main.Auxiliary;



namespace Cricket.Main.Auxiliary
{
    public partial class FieldingAux
    {
        public bool DoFielding(float ms, BattingAux battingAux, BowlingAux bowlingAux, GameAux gameAux, GameStateDeliver caller, ref bool update)
        {
            // Throttled by wall-clock time rather than by ms: CheckRunBack runs at most once per
            // RunBackCheck milliseconds, and lastCheck is reset only after the call.
            if (DateTime.Now.Subtract(lastCheck).TotalMilliseconds >= RunBackCheck)
            {
                battingAux.CheckRunBack(this, ms);
                lastCheck = DateTime.Now;
            }


            // Fires once, when the ball's Y first drops below the keeper's Y; the flag is set
            // before the sound so the test does not repeat while the flag stays true.
            if(!checkedKeeperTake && GameObject.Ball.Instance(Parent).Position.Y < Parent.WicketKeeper.Position.Y)
            {
                checkedKeeperTake = true;
                if (battingAux.edged)
                {
                    // The resource name gets a suffix from 1 to the resource count; with a count
                    // of 3, Next() % 3 gives 0 to 2, so suffixes 1 to 3. The last argument falls
                    // in 50 to 99.
                    GameInstance.EnqueueSound("comment_fielding_keeper_catch_missed_0" + (1 + Cricket.Resources.Maths.Random.Rand.Next() % SDL.GetCountOfResources("comment_fielding_keeper_catch_missed_0")), 1f, 50 + Cricket.Resources.Maths.Random.Rand.Next() % 50);
                }
            }


            if (nominated != -1 || boundaryNominated != -1)
            {
                // SprintDown caps this passed-ball test at three runs (values 0, 1 and 2), after
                // which it is skipped while the counter is not reset.
                if (SprintDown < 3)
                {
                    for (int i = 0; i < Parent.Fielders; i++)
                    {
                        // Only the nominated or boundary-nominated fielder is tested, and only
                        // when not diving (no "div" in the animation) and having a velocity.
                        if (!(Parent.Fielder[i].Animation.IndexOf("div") != -1))
                            if (i == nominated || i == boundaryNominated)
                                if (Parent.Fielder[i].Velocity != null)
                                {
                                    // With no previous position the current one is used, so dist
                                    // equals distPrev and the test below treats the fielder as
                                    // standing still.
                                    var distPrev = Parent.Fielder[i].PreviousPosition != null ? Parent.Fielder[i].PreviousPosition.Sub(travelOrigin).Length() : Parent.Fielder[i].Position.Sub(travelOrigin).Length();
                                    var dist = Parent.Fielder[i].Position.Sub(travelOrigin).Length();
                                    var ballDistPrev = Cricket.Main.GameObject.Ball.Instance(Parent).PreviousPosition.Sub(travelOrigin).Length();
                                    var ballDist = Cricket.Main.GameObject.Ball.Instance(Parent).Position.Sub(travelOrigin).Length();
                                    // The fielder is closing on the point travelOrigin or standing still,
                                    // while the ball moves away from travelOrigin and is farther from it
                                    // than the fielder. The ball has gone past, so the chase is
                                    // cancelled and the slot freed for re-nomination.
                                    if (dist <= distPrev && ballDist > ballDistPrev && ballDist > dist)
                                    {
                                        anyCanReact = true;
                                        // If the same index holds both slots, both are cleared.
                                        Parent.Fielder[i].Stop();
                                        if (nominated == i)
                                            nominated = -1;
                                        if (boundaryNominated == i)
                                            boundaryNominated = -1;
                                    }
                                }
                    }
                    SprintDown++;
                }
            }

            // Each accumulator grows by ms per call and is reset to 0 once it passes its
            // threshold; with ms of 16 and a threshold of 100, the flag is raised on the seventh
            // call (112 > 100).
            caller.recheck += ms;
            caller.runRecheck += ms;
            caller.diveRecheck += ms;
            caller.runbackRecheck += ms;

            if (caller.runbackRecheck > caller.RUNBACK_RECHECK_TIME)
            {
                caller.runbackRecheck = 0;
                battingAux.checkRunBack = true;
            }


            // One-shot slow-ball check: while checkedSlow stays true, the cache and nominated are
            // not cleared again here. boundaryNominated is left as it is.
            if (!checkedSlow)
            {
                // The ball counts as slow below speed 2.5 when it is outside an ellipse of 10% of
                // the boundary sizes centred on the pitch centre, or below speed 1 anywhere.
                if ((GameObject.Ball.Instance(Parent).Velocity.Length() < 2.5f
                    && !Cricket.Resources.Maths.Maths.IsPointInsideEllipse(GameObject.Ball.Instance(Parent).Position.X, GameObject.Ball.Instance(Parent).Position.Y, Parent.PitchDescription.BoundarySizeW * 0.1f, Parent.PitchDescription.BoundarySizeH * 0.1f, GameObject.Pitch.Instance(Parent).Position.X + GameObject.PitchDescription.PITCH_WIDTH / 2, GameObject.Pitch.Instance(Parent).Position.Y + GameObject.PitchDescription.PITCH_LENGTH / 2))
                    || (GameObject.Ball.Instance(Parent).Velocity.Length() < 1f))
                {
                    ClearCache();
                    nominated = -1;
                    checkedSlow = true;
                }
            }

            if (caller.diveRecheck > caller.DIVE_RECHECK_TIME)
            {
                caller.diveRecheck = 0;
                toCheckDive = true;
            }

            if (caller.runRecheck > caller.RUN_RECHECK_TIME)
            {
                caller.runRecheck = 0;
                toCheck = true;
            }

            // A new boundary fielder is sought only while no fielder holds that slot.
            if (boundaryNominated == -1)
            {
                // A search needs sch false, update true, and either 250 ms of wall-clock time
                // since the last search or the first call.
                var doSearch = ((!sch) && (update && ((DateTime.Now - lastBoundaryCheckTime).TotalMilliseconds >= 250 || firstBoundCheck))) && boundaryNominated == -1;
                // MoveBoundaryFielders is called on every pass through this block, with doSearch
                // only saying whether to search. firstBoundCheck is cleared whatever the result,
                // and lastBoundaryCheckTime is stamped only after a real search.
                var r = MoveBoundaryFielders(ms, doSearch, battingAux);
                firstBoundCheck = false;
                if (doSearch)
                    lastBoundaryCheckTime = DateTime.Now;

                if (r != null)
                {
                    // The returned vector carries the fielder index in Z, with -1 for none; an
                    // index already held in nominated is skipped.
                    var idx = (int)r.Z;
                    if (idx != -1)
                        if (nominated != idx)
                        {
                            // A fielder with no attacked entry counts as not attacked.
                            if (!attacked.ContainsKey(Parent.Fielder[idx].Name) || !attacked[Parent.Fielder[idx].Name])
                            {
                                // The slot is taken before the dive and inPlace checks, so a
                                // diving or in-place fielder still fills it, without a MoveTo.
                                boundaryNominated = idx;
                                {
                                    if (!(Parent.Fielder[boundaryNominated].Animation.StartsWith("dive")))
                                        if (!inPlace.ContainsKey(Parent.Fielder[boundaryNominated].Name) || !inPlace[Parent.Fielder[boundaryNominated].Name])
                                        {
                                            // The keeper is sent to the stumps only when not
                                            // edged, not already heading there, moving, holding
                                            // neither slot (index 9), and with the ball in the
                                            // ring between the 60% and 70% boundary ellipses.
                                            if (!battingAux.edged && !keeperToStumps && Parent.WicketKeeper.Moving && nominated != 9 && boundaryNominated != 9)
                                                if (Cricket.Resources.Maths.Maths.IsPointInsideEllipse(GameObject.Ball.Instance(Parent).Position.X, GameObject.Ball.Instance(Parent).Position.Y, Parent.PitchDescription.BoundarySizeW * 0.7f, Parent.PitchDescription.BoundarySizeH * 0.7f, GameObject.Pitch.Instance(Parent).Position.X + GameObject.PitchDescription.PITCH_WIDTH / 2, GameObject.Pitch.Instance(Parent).Position.Y + GameObject.PitchDescription.PITCH_LENGTH / 2) &&
                                                    !Cricket.Resources.Maths.Maths.IsPointInsideEllipse(GameObject.Ball.Instance(Parent).Position.X, GameObject.Ball.Instance(Parent).Position.Y, Parent.PitchDescription.BoundarySizeW * 0.6f, Parent.PitchDescription.BoundarySizeH * 0.6f, GameObject.Pitch.Instance(Parent).Position.X + GameObject.PitchDescription.PITCH_WIDTH / 2, GameObject.Pitch.Instance(Parent).Position.Y + GameObject.PitchDescription.PITCH_LENGTH / 2))
                                                {
                                                    Parent.WicketKeeper.Stop();
                                                    MoveKeeperToStumps(battingAux, false);
                                                }
                                            // The target is shifted by half of the 16 by 32 box
                                            // used in the intercept test. Z, which held the index,
                                            // is zeroed to give a ground point.
                                            r.X -= 8;
                                            r.Y -= 16;
                                            r.Z = 0;
                                            // Speed is AdjustedFieldSpeed scaled by 1 plus the
                                            // level bonus; a speed of 5 with a bonus of 0.2 gives
                                            // 6.
                                            Parent.Fielder[boundaryNominated].MoveTo(ms, r, Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[Parent.Fielder[boundaryNominated].Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel), Parent.Mode, Parent);
                                        }
                                }
                            }
                        }
                }
            }


            // Attacking fielders are re-targeted for at most four passes, counted by AttackCount.
            if (AttackCount < 4)
            {
                for (int i = 0; i < Parent.Fielders; i++)
                {
                    if (!Parent.Fielder[i].Animation.StartsWith("dive"))
                        if (attacked.ContainsKey(Parent.Fielder[i].Name))
                            if (attacked[Parent.Fielder[i].Name])
                            {
                                // Each attacked fielder found triggers these checks. The stumps
                                // and thrown flags stop the bowler and keeper from being sent
                                // again.
                                if (!bowlerAtStumps && !bowlerToStumps && !thrownToBowler)
                                {
                                    Parent.Bowler.Stop();
                                    MoveBowlerToStumps(battingAux, false);
                                }
                                if (!keeperAtStumps && !keeperToStumps && nominated != 9 && boundaryNominated != 9 && !thrownToKeeper)
                                {
                                    Parent.WicketKeeper.Stop();
                                    MoveKeeperToStumps(battingAux, false);
                                }
                                // The target is the ball's position, or FindCatchPosition's result
                                // when the ball is above height 8; Z is then zeroed.
                                var boundaryPoint = GameObject.Ball.Instance(Parent).Position.Copy();
                                if (GameObject.Ball.Instance(Parent).Position.Z > 8)
                                {
                                    boundaryPoint = GameObject.Ball.Instance(Parent).FindCatchPosition(ms, Parent.InningStatistics[Parent.InningNumber].Over.Count, Parent);
                                }
                                boundaryPoint.Z = 0;
                                Parent.Fielder[i].MoveTo(ms, boundaryPoint, Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[Parent.Fielder[i].Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel), Parent.Mode, Parent);
                            }
                }
                AttackCount++;
            }

            if (nominated != -1 || boundaryNominated != -1)
            {
                // The bowler goes to the stumps unless a slot holds index 10 or he is diving.
                if (nominated != 10 && boundaryNominated != 10 && Parent.Bowler.Animation.IndexOf("div") == -1)
                {
                    MoveBowlerToStumps(battingAux, true);
                }
            }

            // This runs even when boundaryNominated is 10, so the bowler can be sent here when the
            // block above skipped him, and MoveBowlerToStumps may be called twice in one step.
            if (nominated != -1 && nominated != 10)
                if (!Parent.Bowler.Animation.StartsWith("div"))
                {
                    MoveBowlerToStumps(battingAux, true);
                }

            if (nominated != -1 || boundaryNominated != -1)
            {
                // The keeper is not sent when a slot holds index 9, when he is diving, or after an
                // edge or faint contact.
                if (nominated != 9 && boundaryNominated != 9 && Parent.WicketKeeper.Animation.IndexOf("div") == -1 && !battingAux.edged && !battingAux.faint)
                {
                    MoveKeeperToStumps(battingAux, false);
                }
            }

            if (nominated != -1)
                if (nominated != 9)
                    if (!Parent.WicketKeeper.Animation.StartsWith("div"))
                        if (!battingAux.edged && !battingAux.insideEdge)
                        {
                            // For a clean hit the keeper also returns when the ball moves toward
                            // +Y or is more than 16 below his Y.
                            if (GameObject.Ball.Instance(Parent).Velocity.Y > 0 || GameObject.Ball.Instance(Parent).Position.Y < Parent.WicketKeeper.Position.Y - 16)
                            {
                                MoveKeeperToStumps(battingAux, false);
                            }
                        }

            // Entered on any edge flag, or when the ball travels in -Y at least as fast as
            // sideways; the keeper only reacts while the ball is still above him in Y,
            // approaching, and he is not diving.
            if (battingAux.edged || battingAux.insideEdge || battingAux.bottomEdged ||
                (GameObject.Ball.Instance(Parent).Velocity.Y < 0 && Math.Abs(GameObject.Ball.Instance(Parent).Velocity.Y) >= Math.Abs(GameObject.Ball.Instance(Parent).Velocity.X)))
            {
                if (GameObject.Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y
                    && GameObject.Ball.Instance(Parent).Velocity.Y < 0)
                {
                    if (Parent.WicketKeeper.Animation.ToLower().IndexOf("div") == -1)
                    {


                        bool slipAssigned = false;
                        int s_idx = -1;

                        for (int i = 0; i < Parent.Fielders; i++)
                            if (Parent.Fielder[i].FieldPosition.ToLower().IndexOf("slip") != -1)
                            {
                                slipAssigned = s_idx != -1;
                                // A slip's FieldPosition must start with a digit, or int.Parse
                                // throws. The inner scan always includes fielder i, so this parsed
                                // value is replaced by the index of the slip nearest p in X, with
                                // the first slip winning ties.
                                var idx = int.Parse(Parent.Fielder[i].FieldPosition[0].ToString());
                                var PASS = int.MaxValue;

                                // The edge pass position is computed once, from the first slip
                                // scanned, and reused while it is not null.
                                if (edgePassPosition == null)
                                    if (battingAux.edged)
                                    {
                                        edgePassPosition = GameObject.Ball.Instance(Parent).FindPassPosition(ms, Parent.Fielder[i].Position, Parent);
                                    }


                                var p = edgePassPosition;
                                if (p == null)
                                    p = GameObject.Ball.Instance(Parent).Position.Copy();



                                for (int j = 0; j < Parent.Fielders; j++)
                                {
                                    if (Parent.Fielder[j].FieldPosition.ToLower().IndexOf("slip") != -1)
                                    {
                                        int ttt = (int)Math.Abs(p.X - Parent.Fielder[j].Position.X);
                                        if (ttt < PASS)
                                        {
                                            PASS = ttt;
                                            idx = j;
                                        }
                                    }
                                }

                                // While p stays the same across iterations, every slip picks the
                                // same nearest slip, so s_idx ends as that slip and slipAssigned
                                // ends true.
                                if (idx == i)
                                {
                                    s_idx = i;
                                    slipAssigned = true;
                                }
                            }
                        bool unassignKeeper = false;

                        // The keeper stands aside when the slip's catch point lies within 10 in X
                        // of the pass position and the ball moves sideways toward that point. With
                        // Velocity.X -2, a slip at X 300 and a catch point at 295, the keeper is
                        // unassigned.
                        if (slipAssigned && edgePassPosition != null)
                        {
                            var p = GameObject.Ball.Instance(Parent).FindSlipCatchPosition(Parent.Fielder[s_idx].Position.Y, ms, 1, Parent);
                            if (Math.Abs(p.X - edgePassPosition.X) <= 10)
                            {
                                if ((GameObject.Ball.Instance(Parent).Velocity.X < 0 && p.X < Parent.Fielder[s_idx].Position.X) ||
                                    (GameObject.Ball.Instance(Parent).Velocity.X > 0 && p.X > Parent.Fielder[s_idx].Position.X))
                                {
                                    unassignKeeper = true;
                                }
                            }
                        }

                        if (!unassignKeeper)
                        {
                            // The catch point is the ball's X minus 8. Y stays the keeper's unless
                            // the ball has bounced, in which case it takes the ball's Y.
                            var catchPos = Parent.WicketKeeper.Position.Copy();
                            catchPos.X = GameObject.Ball.Instance(Parent).Position.X - 8;
                            if (battingAux.edged || battingAux.faint)
                                catchPos.Y = Parent.WicketKeeper.Position.Y;

                            if (GameObject.Ball.Instance(Parent).Bounced)
                                catchPos.Y = GameObject.Ball.Instance(Parent).Position.Y;
                            catchPos.Z = 0;

                            // An edged ball is left alone when its Y exceeds the keeper's by more
                            // than 100 - 25 * Reflexes / 100; with Reflexes 80 that limit is 80.
                            if (!battingAux.edged || !(GameObject.Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y + 100f - 25f * GameObject.PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].Reflexes / 100f))
                            {
                                // The keeper moves only if the target is over 4 away in X, at 0.55
                                // of his adjusted speed. Clearing both stumps flags lets later
                                // steps send him back.
                                if (Math.Abs(catchPos.X - Parent.WicketKeeper.Position.X) > 4)
                                {
                                    CorrectPoint(Parent.WicketKeeper.Position, catchPos);
                                    Parent.WicketKeeper.MoveTo(ms, catchPos, Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel) * 0.55f, Parent.Mode, Parent);
                                    keeperAtStumps = false;
                                    keeperToStumps = false;
                                }
                            }
                        }
                    }
                }
            }



            // For four frames, fielders not yet flagged and not slips are tested for the ball's
            // projected path (velocity*3000) crossing their 16x32 box. Only fielders beyond 0.2 of
            // the normalised boundary radius are tested. A tested fielder is skipped unless the
            // timer has passed (1 - boundaryRatio)*5 for a bounced ball (*30 otherwise) or the ball is
            // already within 256*boundaryRatio (128*boundaryRatio unbounced). For example, at boundaryRatio = 0.5 on a bounced
            // ball, that is a timer above 2.5 or a distance under 128.
            if (nominated != -1 || boundaryNominated != -1)
            {
                if (InterceptCheckCount < 4)
                {
                    for (int i = 0; i < Parent.Fielders; i++)
                    {
                        if (!attacked.ContainsKey(Parent.Fielder[i].Name))
                            if (!(Parent.Fielder[i].IsSlip()))
                            {
                                // boundaryRatio is the fielder's distance from the pitch centre,
                                // scaled by the boundary radii, so it is 1 on the boundary
                                // ellipse. A fielder 300 to the side, with BoundaryRadiusW 600 and
                                // level with the centre, gets 0.5.
                                var ratioX = ((Parent.Fielder[i].Position.X - (GameObject.Pitch.Instance(Parent).Position.X + GameObject.PitchDescription.PITCH_WIDTH / 2)) / GameObject.Field.Instance(Parent).BoundaryRadiusW);
                                var ratioY = ((Parent.Fielder[i].Position.Y - (GameObject.Pitch.Instance(Parent).Position.Y + GameObject.PitchDescription.PITCH_LENGTH / 2)) / GameObject.Field.Instance(Parent).BoundaryRadiusH);
                                var boundaryRatio = (float)Math.Sqrt(ratioX * ratioX + ratioY * ratioY);
                                float offsetX = ((Parent.Fielder[i].Position.X) - (GameObject.Ball.Instance(Parent).Position.X));
                                float offsetY = ((Parent.Fielder[i].Position.Y) - (GameObject.Ball.Instance(Parent).Position.Y));
                                var distanceToBall = (float)Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
                                if (boundaryRatio > 0.2f)
                                {
                                    if (!(gameAux.timer > (1 - boundaryRatio) * (GameObject.Ball.Instance(Parent).Bounced ? 5 : 30)))
                                        if (!(distanceToBall < ((GameObject.Ball.Instance(Parent).Bounced ? 256 : 128) * (boundaryRatio))))
                                            continue;
                                    if (!(Parent.Fielder[i].Animation.StartsWith("div")))
                                        if (!(Parent.Fielder[i].FieldPosition.ToLower().IndexOf("slip") != -1 && !Cricket.Main.GameObject.Ball.Instance(Parent).Bounced))
                                            if (Physics.Physics.DoesLineIntersectBox(Parent.Fielder[i].Position.X, Parent.Fielder[i].Position.Y, 16, 32, GameObject.Ball.Instance(Parent).Position.X, GameObject.Ball.Instance(Parent).Position.Y, GameObject.Ball.Instance(Parent).Position.X + GameObject.Ball.Instance(Parent).Velocity.X * 3000, GameObject.Ball.Instance(Parent).Position.Y + GameObject.Ball.Instance(Parent).Velocity.Y * 3000))
                                            {
                                                // Flagged fielders are chased by the AttackCount
                                                // block, which only acts while AttackCount is below
                                                // 4.
                                                if (!attacked.ContainsKey(Parent.Fielder[i].Name))
                                                    attacked.Add(Parent.Fielder[i].Name, true);
                                                else
                                                    attacked[Parent.Fielder[i].Name] = true;
                                            }
                                }
                            }
                    }
                    InterceptCheckCount++;
                }
            }



            // Runs on every call, after all nominations and flags above have been updated.
            CalculateBestKeeperPosition(battingAux, bowlingAux);
            CalculateBestFielderDivePosition(battingAux);

            // toCheck and toCheckDive, set above, are not read in this method.
            var CANNY = MoveFielders(battingAux, bowlingAux, caller);

            return CANNY;
        }

    }
}
