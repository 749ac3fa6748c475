/*
 * Decides whether a delivery ends in a caught dismissal, and runs the review step that can
 * overturn the umpire's call. CatchBall first records the first catch collision that qualifies in
 * caughtBy and catchIdx. Then, for a ball with positive Z that has not bounced and is neither a
 * no-ball nor a free hit, it works out the on-field call from the faint data in battingAux.
 * Depending on whether each side is CPU, managed or human, and on the referrals left, it may open
 * a modal dialog and call Game.CheckUDRS_Caught. The final call goes to _CheckWicket, which sets
 * isOut; when a dialog opens, isOut is set only later, inside its callbacks.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.States.Ingame;
using Cricket.Resources.Maths;
using Cricket.Utility.Maths;

namespace Cricket.Main.Auxiliary
{
    public partial class FieldingAux
    {
        #region Globals

        /// <summary>
        /// These are public static and not readonly, so every FieldingAux instance shares them and
        /// any code can change them at run time.
        /// </summary>
        public static float CREASE = 28f;
        public static float CATCH_HEIGHT = 11f;

        public static float DIVE_DIFFICULTY_FACTOR = 2.5f;
        public static float NORMAL_DIFFICULTY_FACTOR = 1.25f;
        public static float EDGE_DIFFICULTY_FACTOR = 17.5f;
        public static float LEGSIDE_DIFFICULTY_FACTOR = 1.0f;
        public static float MOVED_DIFFICULTY_FACTOR = 0.03125f;
        public static float CLOSEIN_DIFFICULTY_FACTOR = 0.5f;

        public static float FIELDING_REFLEX_DELAY = 2f;
        public static float FIELDING_INSIDE_DELAY = 2.25f;
        public static float FIELDING_OUTSIDE_DELAY = 2.25f;

        public static int RECHECK_TIME = 250;
        public static int FIELD_SURETY_BUFFER = 2;

        #endregion

        public void CatchBall(GameStateDeliver caller, BallCollision bc, System.Action callback)
        {
            // Index of the original facing batsman, used both for the names in the dialog text and
            // for the Timing lookup that sets the CPU review chance.
            int batsIndex = Game.GetOriginalFacingBatsman();

            // Stays 0 when there is no faint, so the pr >= 0 test below passes, pr < 0.175 passes
            // and pr > 0.175 fails.
            float pr = 0f;

            if (battingAux.faint && battingAux.hitVec != null)
            {
                Vector3D v = battingAux.hitVec.Sub(battingAux.faintVec);
                // Horizontal distance only, with Y ignored: for example X = 0.03 and Z = 0.04 give
                // rr = 0.05, so pr = 0.5 minus the innings appeals ratio.
                float rr = (float)Math.Sqrt((v.X * v.X) + (v.Z * v.Z));

                // add the faint
                pr = rr * 10f;
                pr -= Parent.InningStatistics[Parent.InningNumber].GetAppealsRatio();
            }

            // The caughtBy == null test means that once a collision is stored, later collisions
            // leave caughtBy and catchIdx unchanged.
            if (bc.Caught && !dropped && !Ball.Instance(Parent).Bounced && !bowlingAux.isNoBall && !bowlingAux.isFreehit && caughtBy == null)
            {
                // wasCaught is refreshed only when the collision index differs from the stored
                // one; since bc.Caught is true here, it becomes true.
                if (catchIdx != bc.Index)
                {
                    wasCaught = bc.Caught;
                }

                caughtBy = bc;
                catchIdx = bc.Index;
            }

            // This test does not look at caughtBy or bc.Caught, only at the ball's position and
            // the delivery flags; any other case sets isOut to false.
            if (Ball.Instance(Parent).Position.Z > 0 && !Ball.Instance(Parent).Bounced && !bowlingAux.isNoBall && !bowlingAux.isFreehit)
            {
                // With a faint, the call is out only when pr is not negative; a referral already
                // made this ball forces not out. For example, pr = -0.1 gives wicket = false.
                bool wicket = (!battingAux.faint || (pr >= 0f)) && !Game.alreadyReferred;

                // When the bowling side is human or managed, an out call is settled at once with
                // no review offered, so the later out branch runs only for a CPU bowling side.
                if (wicket && (!TeamManager.Instance.IsCPUBowling(Parent) || (TeamManager.Instance.IsManagedBowling(Parent))))
                {
                    // bowling team can't review it or not required to review it
                    // caught dismissal confirmed
                    isOut = _CheckWicket(wicket, bowlingAux, battingAux, bc, caller, callback);
                    return;
                }

                if (!Game.referred && wicket)
                {
                    // originally out

                    if (battingAux.faint)
                    {
                        // Referral slot 0 belongs to the batting side throughout this method; slot
                        // 1 belongs to the bowling side.
                        if (TeamManager.Instance.IsCPUBatting(Parent) && !TeamManager.Instance.IsManagedBatting(Parent) && Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[0] > 0)
                        {
                            // calculate usage
                            float cf = (PlayerDescriptionManager.Instance.List[Parent.Batsman[batsIndex].Name].Timing) / 100.0f;
                            // The chance grows with the batsman's Timing and with wickets down.
                            // For example, Timing 80 with 4 wickets gives 0.8 * (0.5 + 0.2) =
                            // 0.56.
                            float rr = cf * (0.5f + ((float)Parent.InningStatistics[Parent.InningNumber].Wickets / 10f) * 0.5f);

                            // The CPU batting side reviews only when pr is small, below 0.175, and
                            // the random roll falls under rr.
                            if (Cricket.Resources.Maths.Random.Rand.NextDouble() < rr && pr < 0.175f && !Game.alreadyReferred)
                            {
                                // request a review
                                GameStateModalDialog dialog = new GameStateModalDialog("", "The umpire has adjudged " + Parent.Batsman[batsIndex].Name + " to be out caught. " + Parent.BattingTeam + " requests a referral.", false, false);
                                dialog.Parent = Parent;
                                // Show returns before the user dismisses the dialog, so the review
                                // and the wicket decision run in this callback and not on this
                                // call's thread of control.
                                dialog.Show(false, () =>
                                {
                                    // CPU REQUESTED
                                    Game.CheckUDRS_Caught(bowlingAux, battingAux, () =>
                                    {
                                        // A caughtUDRS of true upholds the catch, so the referral
                                        // is spent and counted as failed. A successful review
                                        // keeps its referral and clears the wicket.
                                        if (Game.caughtUDRS)
                                        {
                                            // incorrect call, use up referral
                                            Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[0]--;
                                            Parent.InningStatistics[Parent.InningNumber].ReferralsFailed[0]++;
                                        }
                                        else
                                        {
                                            Parent.InningStatistics[Parent.InningNumber].ReferralsSuccessful[0]++;

                                            wicket = false;
                                        }

                                        // The lambda captured wicket, so the value changed just
                                        // above is the one passed on here.
                                        isOut = _CheckWicket(wicket, bowlingAux, battingAux, bc, caller, callback);
                                        return;
                                    });
                                });
                                // Returning here stops the method from reaching the final
                                // _CheckWicket, which would otherwise decide the ball a second
                                // time before the review finishes.
                                return;
                            }
                        }
                        else if (!TeamManager.Instance.IsCPUBatting(Parent) || (TeamManager.Instance.IsManagedBatting(Parent)))
                        {
                            // With no referrals left, or a referral already made, no dialog is
                            // shown and control falls through to the final _CheckWicket.
                            if (Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[0] > 0 && !Game.alreadyReferred)
                            {
                                // request a review
                                GameStateModalDialog dialog = new GameStateModalDialog("", "The umpire has adjudged " + Parent.Batsman[batsIndex].Name + " to be out caught. " + Parent.BattingTeam + " has " + Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[0] + " referrals left. Would you like to review it?", true, false);
                                dialog.Parent = Parent;
                                // If selected is false, the umpire's call stands and wicket is
                                // passed on unchanged.
                                dialog.Show(false, () =>
                                {
                                    // PLAYER REQUESTED
                                    if (dialog.selected)
                                    {
                                        Game.CheckUDRS_Caught(bowlingAux, battingAux, () =>
                                        {
                                            // The test is the reverse of the one in the CPU
                                            // branch, but the outcome is the same: an overturned
                                            // catch keeps the referral and clears the wicket.
                                            if (!Game.caughtUDRS)
                                            {
                                                Parent.InningStatistics[Parent.InningNumber].ReferralsSuccessful[0]++;
                                                wicket = false;
                                            }
                                            else
                                            {
                                                Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[0]--;
                                                Parent.InningStatistics[Parent.InningNumber].ReferralsFailed[0]++;
                                            }

                                            isOut = _CheckWicket(wicket, bowlingAux, battingAux, bc, caller, callback);
                                            return;
                                        });
                                    }
                                    else
                                    {
                                        isOut = _CheckWicket(wicket, bowlingAux, battingAux, bc, caller, callback);
                                    }
                                });
                                return;
                            }
                        }
                    }
                }
                else if (Game.referred)
                {
                    // originally not out

                    if (TeamManager.Instance.IsCPUBowling(Parent) && !TeamManager.Instance.IsManagedBowling(Parent) && Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[1] > 0)
                    {
                        // calculate usage
                        float cf = (PlayerDescriptionManager.Instance.List[Parent.Batsman[batsIndex].Name].Timing) / 100.0f;
                        float rr = cf * (0.5f + ((float)Parent.InningStatistics[Parent.InningNumber].Wickets / 10f) * 0.5f);

                        // The CPU bowling side reviews only a faint whose pr exceeds 0.175. The
                        // chance uses the same formula, built from the facing batsman's Timing and
                        // the wickets down.
                        if (Cricket.Resources.Maths.Random.Rand.NextDouble() < rr && pr > 0.175f && battingAux.faint && !Game.alreadyReferred)
                        {
                            // request a review
                            GameStateModalDialog dialog = new GameStateModalDialog("", "The umpire has adjudged " + Parent.Batsman[batsIndex].Name + " to be not out caught. " + Parent.BowlingTeam + " requests a referral.", false, false);
                            dialog.Parent = Parent;
                            dialog.Show(false, () =>
                            {
                                // CPU REQUESTED
                                Game.CheckUDRS_Caught(bowlingAux, battingAux, () =>
                                {
                                    // Here a caughtUDRS of false spends the bowling side's
                                    // referral, while true records a success and turns the call
                                    // into out.
                                    if (!Game.caughtUDRS)
                                    {
                                        // incorrect call, use up referral
                                        Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[1]--;
                                        Parent.InningStatistics[Parent.InningNumber].ReferralsFailed[1]++;
                                    }
                                    else
                                    {
                                        Parent.InningStatistics[Parent.InningNumber].ReferralsSuccessful[1]++;
                                        wicket = true;
                                    }

                                    // isOut is set only when this nested callback runs, after both
                                    // the dialog and the review have completed.
                                    isOut = _CheckWicket(wicket, bowlingAux, battingAux, bc, caller, callback);
                                    return;
                                });
                            });
                            return;
                        }
                    }
                    else if (!TeamManager.Instance.IsCPUBowling(Parent) || (TeamManager.Instance.IsManagedBowling(Parent)))
                    {
                        // Slot 1 is checked here, so the bowling side's reviews are limited
                        // separately from the batting side's.
                        if (Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[1] > 0 && !Game.alreadyReferred)
                        {
                            // request a review
                            GameStateModalDialog dialog = new GameStateModalDialog("", "The umpire has adjudged " + Parent.Batsman[batsIndex].Name + " to be not out caught. " + Parent.BowlingTeam + " has " + Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[1] + " referrals left. Would you like to review it?", true, false);
                            dialog.Parent = Parent;
                            dialog.Show(false, () =>
                            {
                                // PLAYER REQUESTED
                                if (dialog.selected)
                                {
                                    // The review runs only if the player chose to review in the
                                    // dialog; otherwise the not-out call goes straight to
                                    // _CheckWicket below.
                                    Game.CheckUDRS_Caught(bowlingAux, battingAux, () =>
                                    {
                                        if (!Game.caughtUDRS)
                                        {
                                            Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[1]--;
                                            Parent.InningStatistics[Parent.InningNumber].ReferralsFailed[1]++;
                                        }
                                        else
                                        {
                                            Parent.InningStatistics[Parent.InningNumber].ReferralsSuccessful[1]++;
                                            wicket = true;
                                        }

                                        // wicket may have been set to true above; _CheckWicket
                                        // receives the reviewed result.
                                        isOut = _CheckWicket(wicket, bowlingAux, battingAux, bc, caller, callback);
                                        return;
                                    });
                                }
                                else
                                {
                                    isOut = _CheckWicket(wicket, bowlingAux, battingAux, bc, caller, callback);
                                }
                            });
                            return;
                        }
                    }
                }

                // no additional referrals
                isOut = _CheckWicket(wicket, bowlingAux, battingAux, bc, caller, callback);
                // Reached when no dialog was opened: no faint, no referrals left, a referral
                // already made, or a CPU side that declined on the random roll or the pr
                // threshold. In each of these cases the call above uses wicket as first computed.
                return;
            }
            else isOut = false;
        }
    }
}
