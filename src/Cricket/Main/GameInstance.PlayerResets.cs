/*
 * Puts the players, stumps and ball back in their starting places before a delivery. It also
 * answers match-level questions for Test play: the new ball, draws, declarations and
 * nightwatchmen. The resets share the stumps, the bowler and the current inning's statistics,
 * whose Facing index picks the striker. ResetBatsman calls ResetStumps before it places anyone
 * against stump[0]. ResetBall places the ball on the bowler, so it takes whatever position the
 * bowler last received. Draw and declaration checks combine the score difference from GetStatus
 * with the over count, wickets and time of day.
 */
using System;
using System.Collections.Generic;

using OpenTK.Graphics.ES11;

using Cricket.Utility;
using global::Utility.Graphics;
using Cricket.Utility.Maths;


using Cricket.Main.GameObject;
using Cricket.Resources.Maths;

namespace Cricket.Main
{
    public partial class GameInstance
    {
        #region Methods

        /// <summary>
        /// Moves only the non-striker back to the far crease and restores its waiting pose; the
        /// striker is not touched. The player moved is the one the inning's Facing value does not
        /// index: batsman[1] named Batter2 when Facing is 0, otherwise batsman[0] named Batter1.
        /// Unlike ResetBatsman, it leaves OriginalPosition and the stumps as they are.
        /// </summary>
        public void ResetNonFacing()
        {
            float xStart = 82;
            if (this.inningStatistics[this.inningNumber].Facing == 0)
            {
                // The side follows the bowler's X against stump[0]. Left of it gives 82, more than
                // 7 to the right gives 24, and anything from stump X to stump X + 7 keeps the
                // default 82. Example: with stump X of -5 and bowler X of 10, 10 exceeds 2, so
                // xStart is 24.
                if (this.bowler.Position.X < stump[0].Position.X)
                {
                    xStart = 82;
                }
                else if (this.bowler.Position.X > stump[0].Position.X + 7)
                {
                    xStart = 24;
                }
                // Far-end crease: Y is 170 minus half the pitch length (truncated to int) minus
                // 15, and X is the chosen side less the pitch OFFSET. ResetBatsman uses the same
                // formula for the non-striker.
                this.batsman[1].Position = new Cricket.Utility.Maths.Vector3D(xStart - Cricket.Main.GameObject.PitchDescription.OFFSET, 170 - (int)(Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2) - 15, 0f);
                this.batsman[1].Name = this.inningStatistics[this.inningNumber].Batter2;
                this.batsman[1].Animation = "base2";
                this.batsman[1].State = Player.PlayerState.Waiting2;
                this.batsman[1].RepeatAnimation = false;
                this.batsman[1].AnimationDone = true;
                this.batsman[1].Frame = 0;
                this.batsman[1].Instance = this;
            }
            else
            {
                // Same side choice as the branch above, now applied to batsman[0].
                if (this.bowler.Position.X < stump[0].Position.X)
                {
                    xStart = 82;
                }
                else if (this.bowler.Position.X > stump[0].Position.X + 7)
                {
                    xStart = 24;
                }
                this.batsman[0].Position = new Cricket.Utility.Maths.Vector3D(xStart - Cricket.Main.GameObject.PitchDescription.OFFSET, 170 - (int)(Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2) - 15, 0f);
                this.batsman[0].Name = this.inningStatistics[this.inningNumber].Batter1;
                this.batsman[0].Animation = "base2";
                this.batsman[0].State = Player.PlayerState.Waiting2;
                this.batsman[0].RepeatAnimation = false;
                this.batsman[0].AnimationDone = true;
                this.batsman[0].Frame = 0;
                this.batsman[0].Instance = this;
            }
        }

        /// <summary>
        /// Resets both batsman at their base
        /// </summary>
        public void ResetBatsman()
        {
            // TOP BATSMEN
            this.batsman[0].Instance = this;

            // BOTTOM BATSMEN
            this.batsman[1].Instance = this;

            // The stumps must exist and be in place first, because the striker's X is copied from
            // Stumps[0] below and the non-striker's side is judged against stump[0].
            this.ResetStumps();

            this.batsman[0].Role = Player.PlayerRole.Batsman;
            this.batsman[1].Role = Player.PlayerRole.Batsman;

            //Set Final Position
            this.batsman[0].Alpha = 1f;
            this.batsman[1].Alpha = 1f;

            this.batsman[0].State = Player.PlayerState.Waiting;
            this.batsman[0].SubState = Player.PlayerSubState.DirectionSouth;
            this.batsman[0].Power = 0f;

            this.batsman[1].State = Player.PlayerState.Waiting;
            this.batsman[1].SubState = Player.PlayerSubState.DirectionSouth;
            this.batsman[1].Power = 0f;

            this.batsman[0].Target = null;
            this.batsman[1].Target = null;

            // Everything after this reads the current inning's statistics. With an out-of-range
            // inningNumber, only the role, alpha, state, power and target fields above are reset,
            // and positions stay as they were.
            bool ok = this.inningNumber > -1 && this.inningNumber < this.inningStatistics.Length;

            if (ok)
            {
                // An empty Batter1 in the partnership marks a new partnership, which is seeded
                // from the inning's current pair of batters.
                if (this.inningStatistics[this.inningNumber].CurrentPartnership.Batter1.Length == 0)
                {
                    this.inningStatistics[this.inningNumber].CurrentPartnership.Batter1 = this.inningStatistics[this.inningNumber].Batter1;
                    this.inningStatistics[this.inningNumber].CurrentPartnership.Batter2 = this.inningStatistics[this.inningNumber].Batter2;
                }

                // Facing 0 puts batsman[0] (Batter1) on strike at the near crease and batsman[1]
                // at the far end. The else branch is the mirror image with the indices swapped.
                if (this.inningStatistics[this.inningNumber].Facing == 0)
                {
                    // The striker stands 5 in front of stump[0] along Y (-PITCH_LENGTH/2 + 5) and
                    // is then shifted in X by batting hand: 6.5 left for a left-hander, 1 left
                    // otherwise. Example: a stump X of -5 gives -11.5 for a left-hander and -6 for
                    // a right-hander.
                    this.batsman[0].Position = new Cricket.Utility.Maths.Vector3D(Stumps[0].Position.X, 0 - (int)(Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2) + 5, 0);
                    if (PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this).BattingHand == PlayerDescription.HandType.Left)
                    {
                        this.batsman[0].Position.X += -6.5f;
                    }
                    else
                    {
                        this.batsman[0].Position.X += -1f;
                    }
                    // OriginalPosition records this starting spot alongside Position.
                    this.batsman[0].OriginalPosition = this.batsman[0].Position.Copy();
                    this.batsman[0].Name = this.inningStatistics[this.inningNumber].Batter1;
                    this.batsman[0].MaxTimer = 10;

                    // Here the non-striker's side comes from the ball's Approach rather than the
                    // bowler position that ResetNonFacing uses. An approach more than 2 left of
                    // stump[0] gives 82, and anything else gives 24.
                    float xStart = 82;
                    if (Cricket.Main.GameObject.Ball.Instance(this).Approach < stump[0].Position.X - 2) {
                        xStart = 82f;
                    }
                    else {
                        xStart = 24f;
                    }
                    this.batsman[1].Position = new Cricket.Utility.Maths.Vector3D(xStart - Cricket.Main.GameObject.PitchDescription.OFFSET, 170 - (int)(Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2) - 15, 0);
                    this.batsman[1].OriginalPosition = this.batsman[1].Position.Copy();
                    this.batsman[1].Name = this.inningStatistics[this.inningNumber].Batter2;
                    // The striker loops "base" while the non-striker plays "base2" once, already
                    // marked done, so only the striker keeps animating while waiting.
                    this.batsman[0].Animation = "base";
                    this.batsman[1].Animation = "base2";
                    this.batsman[0].State = Player.PlayerState.Waiting;
                    this.batsman[1].State = Player.PlayerState.Waiting2;
                    this.batsman[0].RepeatAnimation = true;
                    this.batsman[1].RepeatAnimation = false;
                    this.batsman[0].AnimationDone = false;
                    this.batsman[1].AnimationDone = true;
                    this.batsman[0].Frame = 0;
                    this.batsman[1].Frame = 0;
                }
                else
                {
                    this.batsman[1].Position = new Cricket.Utility.Maths.Vector3D(Stumps[0].Position.X, 0 - (int)(Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2) + 5, 0);
                    if (PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this).BattingHand == PlayerDescription.HandType.Left)
                    {
                        this.batsman[1].Position.X += -6.5f;
                    }
                    else
                    {
                        this.batsman[1].Position.X += -1f;
                    }
                    this.batsman[1].OriginalPosition = this.batsman[1].Position.Copy();
                    this.batsman[1].Name = this.inningStatistics[this.inningNumber].Batter2;
                    this.batsman[1].MaxTimer = 10;

                    float xStart = 82f;
                    if (Cricket.Main.GameObject.Ball.Instance(this).Approach < stump[0].Position.X - 2) {
                        xStart = 82f;
                    }
                    else {
                        xStart = 24f;
                    }
                    this.batsman[0].Position = new Cricket.Utility.Maths.Vector3D(xStart - Cricket.Main.GameObject.PitchDescription.OFFSET, 170 - (int)(Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2) - 15, 0);
                    this.batsman[0].OriginalPosition = this.batsman[0].Position.Copy();
                    this.batsman[0].Name = this.inningStatistics[this.inningNumber].Batter1;

                    this.batsman[1].Animation = "base";
                    this.batsman[0].Animation = "base2";
                    this.batsman[0].State = Player.PlayerState.Waiting2;
                    this.batsman[1].State = Player.PlayerState.Waiting;
                    this.batsman[1].RepeatAnimation = true;
                    this.batsman[0].RepeatAnimation = false;
                    this.batsman[1].AnimationDone = false;
                    this.batsman[0].AnimationDone = true;
                    this.batsman[0].Frame = 0;
                    this.batsman[1].Frame = 0;
                }

                // Hit direction, defence and velocity left from the last delivery are cleared and
                // both players are stopped, so no movement carries into the next ball.
                this.batsman[0].HitDir = null;
                this.batsman[1].HitDir = null;

                this.batsman[0].atDefense = null;
                this.batsman[1].atDefense = null;

                this.batsman[0].Velocity = null;
                this.batsman[1].Velocity = null;

                this.batsman[0].Stop();
                this.batsman[1].Stop();
            }
        }

        /// <summary>
        /// Resets the keeper at opposite position to bowler
        /// mirrors batsman position
        /// </summary>
        public void ResetKeeper()
        {
            // Nothing is reset when no keeper object exists.
            if (this.wicketKeeper != null)
            {
                // An animation whose name lacks "idle" is switched to "base" with IgnoreSwitch
                // raised for that one assignment and lowered straight after.
                if (this.wicketKeeper.Animation.IndexOf("idle") == -1)
                {
                    this.wicketKeeper.IgnoreSwitch = true;
                    this.wicketKeeper.Animation = "base";
                    this.wicketKeeper.IgnoreSwitch = false;
                }
                this.wicketKeeper.Sheet = "keeper";
                this.wicketKeeper.Sprite = "keeper";
                this.wicketKeeper.Animation = "base";
                this.wicketKeeper.Frame = 0;
                this.wicketKeeper.Position = new Vector3D(52, -10, 0);
                this.wicketKeeper.Instance = this;

                // Prefers the keeper named on the bowling team.
                this.wicketKeeper.Name = TeamManager.Instance.TeamList[this.BowlingTeam].Keeper;

                // With no named keeper, the team's players are searched from last to first for one
                // whose description has the Keeper flag. The first match is used and also stored
                // on the team, so later resets skip this search. If no player has the flag, the
                // name stays null.
                if (this.wicketKeeper.Name == null)
                {
                    for (int i = TeamManager.Instance.TeamList[this.BowlingTeam].Players.Count - 1; i >= 0; i--)
                    {
                        if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[this.BowlingTeam].Players[i]].Keeper)
                        {
                            this.wicketKeeper.Name = TeamManager.Instance.TeamList[this.BowlingTeam].Players[i];
                            TeamManager.Instance.TeamList[this.BowlingTeam].Keeper = TeamManager.Instance.TeamList[this.BowlingTeam].Players[i];
                            break;
                        }
                    }
                }

                NOPLn("KEEPER: " + this.wicketKeeper.Name);

                this.wicketKeeper.Role = Player.PlayerRole.Keeper;
                this.wicketKeeper.Stop();

                // Depth behind the stumps depends on the active bowler's type. The block is
                // skipped when there is no pitch description or active bowler, which leaves the
                // keeper at the fixed spot set above.
                if (this.wicketKeeper != null && Pitch.Instance(this).Description != null && PlayerDescriptionManager.Instance.ActiveBowler(this) != null)
                {
                    // A bowler type not named in these cases leaves the fixed starting position.
                    switch (PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).Type)
                    {
                        case PlayerDescription.BowlerType.FastMedium:
                        case PlayerDescription.BowlerType.Fast:
                        case PlayerDescription.BowlerType.MediumFast:
                        case PlayerDescription.BowlerType.Medium:
                            // Standing up, and for spinners below, puts the keeper at -25 -
                            // PITCH_LENGTH/2 truncated to int, then 8 further back.
                            if (this.inningStatistics[this.inningNumber].StandUp)
                            {
                                this.wicketKeeper.Position = new Vector3D(52 - Cricket.Main.GameObject.PitchDescription.OFFSET, (int)(-25 - Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2) - 8, 0);
                            }
                            else
                            {
                                // Standing back scales depth by bowler speed: MaxSpeed/130 is
                                // capped at 1, negated, held to at most -0.1 and multiplied by
                                // 145. Example: MaxSpeed 130 gives -145, putting the keeper 145
                                // beyond the -PITCH_LENGTH/2 line, while a very slow bowler still
                                // gets 14.5.
                                this.wicketKeeper.Position = new Vector3D(52 - Cricket.Main.GameObject.PitchDescription.OFFSET, ((Math.Min(-0.1f, -Math.Min(1, PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).MaxSpeed / 130)) * 145) - (int)(Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2)), 0);
                            }
                            break;
                        case PlayerDescription.BowlerType.OffSpin:
                        case PlayerDescription.BowlerType.LegSpin:
                            {
                                this.wicketKeeper.Position = new Vector3D(52 - Cricket.Main.GameObject.PitchDescription.OFFSET, (int)(-25 - Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2) - 8, 0);
                            }
                            break;
                    }

                    bool left = Cricket.Main.GameObject.Ball.Instance(this).Approach > stump[0].Position.X + 5;
                    // lefty is true when the facing batsman bats right-handed, and also when that
                    // batsman has no description. True moves the keeper 4 to the left and false
                    // moves him 4 to the right.
                    bool lefty = (PlayerDescriptionManager.Instance.List.ContainsKey(Batsman[this.InningStatistics[this.InningNumber].Facing].Name) ? PlayerDescriptionManager.Instance.List[Batsman[this.InningStatistics[this.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Right : true);

                    if (lefty)
                    {
                        this.wicketKeeper.Position.X -= 4;
                    }
                    else
                    {
                        this.wicketKeeper.Position.X += 4;
                    }
                }

                // Fielders are relabelled and slips lined up against the keeper's new depth, but
                // only when the bowler has a description.
                if (PlayerDescriptionManager.Instance.List.ContainsKey(Bowler.Name))
                {
                    int c = 0;
                    for (int i = 0; i < Fielders; i++)
                    {
                        // Each fielder's bearing from the pitch centre comes from Atan2, is
                        // wrapped into 0 to 2π and converted to degrees. Distance is scaled by the
                        // boundary half-width and half-height, so 1 means on the boundary ellipse.
                        // Example: dx equal to BoundaryRadiusW with dy 0 gives angle 0 and
                        // distance 1.
                        float dx = Fielder[i].Position.X - Cricket.Main.GameObject.Pitch.Instance(this).Position.X;
                        float dy = Fielder[i].Position.Y - Cricket.Main.GameObject.Pitch.Instance(this).Position.Y;
                        float ang = (float)Math.Atan2(dy, dx);
                        while (ang < 0)
                            ang += (2 * (float)Math.PI);
                        ang = ang / (2 * (float)Math.PI) * 360;
                        float dist = (float)Math.Sqrt(dx / Field.Instance(this).BoundaryRadiusW * dx / Field.Instance(this).BoundaryRadiusW + dy / Field.Instance(this).BoundaryRadiusH * dy / Field.Instance(this).BoundaryRadiusH);
                        // The last argument tells FindPosition whether the previous bowler was a
                        // spinner, judged by "spin" appearing in the lower-cased type name. It is
                        // false when there was no previous bowler or that bowler has no
                        // description.
                        Fielder[i].FieldPosition = this.inningStatistics[this.inningNumber].FindPosition(ang, dist, this, this.inningStatistics[this.inningNumber].prevBowler != null && PlayerDescriptionManager.Instance.List.ContainsKey(this.inningStatistics[this.inningNumber].prevBowler) && PlayerDescriptionManager.Instance.List[this.inningStatistics[this.inningNumber].prevBowler].Type.ToString().ToLower().IndexOf("spin") != -1);
                    }
                    // The first pass counts fielders whose position name contains "slip" in any
                    // case. The second pass spaces them out using that count.
                    for (int i = 0; i < Fielders; i++)
                    {
                        if (Fielder[i].FieldPosition != null && Fielder[i].FieldPosition.ToLower().IndexOf("slip") != -1)
                        {
                            c++;
                        }
                    }
                    int j = 0;
                    for (int i = 0; i < Fielders; i++)
                    {
                        if (Fielder[i].FieldPosition != null && Fielder[i].FieldPosition.ToLower().IndexOf("slip") != -1)
                        {
                            float slipNumber = j;
                            // Slips start 20 per slip behind the keeper's Y and are spaced 10
                            // apart. Example: with 3 slips and keeper Y of K, they go to K - 60, K
                            // - 50 and K - 40. Only Y changes, and OriginalPosition gets the same
                            // Y.
                            Fielder[i].Position.Y = this.wicketKeeper.Position.Y - (c * 20) + (slipNumber * 10);
                            Fielder[i].OriginalPosition.Y = this.wicketKeeper.Position.Y - (c * 20) + (slipNumber * 10);
                            j++;
                        }
                    }
                }

                // Recorded after all the adjustments above, so OriginalPosition includes the depth
                // and the 4-unit side shift.
                this.wicketKeeper.OriginalPosition = this.wicketKeeper.Position.Copy();
                this.wicketKeeper.Animation = "base";
            }
        }

        /// <summary>
        /// Get Umpires
        /// </summary>
        public Player[] Umpires
        {
            get
            {
                return this.umpire;
            }
        }

        /// <summary>
        /// Resets the umpire to default position
        /// </summary>
        public void ResetUmpires()
        {
            this.umpire[0].Name = officiatingUmpires[0];
            this.umpire[1].Name = officiatingUmpires[1];
            if (this.umpire != null)
            {
                // umpire[0] stands behind the far stumps, 4 left of stump[0]'s X and 30 beyond
                // stump[1]'s Y.
                this.umpire[0].Position = new Vector3D(stump[0].Position.X - 4, stump[1].Position.Y + 30, 0);
                this.umpire[0].Animation = "base_up";
                // The square-leg umpire's side follows the active batsman's hand. Right-handed
                // puts umpire[1] at +0.45 of the boundary half-width with "base_left"; otherwise
                // it goes at -0.45 with "base_right". Both spots are level with stump[0].
                if (PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this).BattingHand == PlayerDescription.HandType.Right)
                {
                    this.umpire[1].Position = new Vector3D(Cricket.Main.GameObject.Field.Instance(this).BoundaryRadiusW * 0.45f, stump[0].Position.Y, 0);
                    this.umpire[1].Animation = "base_left";
                }
                else
                {
                    this.umpire[1].Position = new Vector3D(-Cricket.Main.GameObject.Field.Instance(this).BoundaryRadiusW * 0.45f, stump[0].Position.Y, 0);
                    this.umpire[1].Animation = "base_right";
                }
                // Only umpire[0] is set to loop its animation here; umpire[1] keeps whatever
                // repeat setting it had.
                this.umpire[0].RepeatAnimation = true;
                this.umpire[0].AnimationDone = false;
                this.umpire[0].Instance = this;
                this.umpire[1].Instance = this;
                this.umpire[0].Role = Player.PlayerRole.Umpire;
                this.umpire[0].Sheet = "umpire";
                this.umpire[0].Sprite = "umpire";

                this.umpire[1].Role = Player.PlayerRole.Umpire;
                this.umpire[1].Sheet = "umpire";
                this.umpire[1].Sprite = "umpire";
            }
        }

        /// <summary>
        /// Resets the stumps.
        /// </summary>
        public void ResetStumps()
        {
            // The stumps are created on first use, so ResetBatsman can read stump[0] without
            // building them beforehand.
            if (this.stump == null)
            {
                this.stump = new Stumps[2];
                this.stump[0] = new Stumps();
                this.stump[1] = new Stumps();
            }
            if (this.stump != null)
            {
                // stump[0] sits at -PITCH_LENGTH/2, the end where the striker and keeper are
                // placed, and stump[1] at +PITCH_LENGTH/2, both at X -5. PITCH_LENGTH/2 is
                // truncated to int.
                this.stump[0].Position = new Cricket.Utility.Maths.Vector3D(-5, 0 - (int)(Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2), 0);
                this.stump[1].Position = new Cricket.Utility.Maths.Vector3D(-5, (int)(Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2), 0);
                this.stump[0].Instance = this;
                this.stump[1].Instance = this;
                this.stump[0].Reset();
                this.stump[1].Reset();
                this.stump[0].Animation = "base";
                this.stump[1].Animation = "base";
            }
        }

        /// <summary>
        /// Resets the fielders to default position
        /// </summary>
        public void ResetFielder(bool updatePos)
        {
            List<int> indices = new List<int>();
            List<float> hyps = new List<float>();
            List<Vector3D> origs = new List<Vector3D>();

            // Each fielder is reset where it stands and given no new position, except that a null
            // one becomes a new Vector3D. Throw and catch directions are cleared, and the fielder
            // is set to Running and then stopped.
            for (int i = 0; i < this.Fielders; i++)
            {
                indices.Add(i);

                this.fielder[i].Reset();
                this.fielder[i].throwDir = null;
                this.fielder[i].catchDir = null;
                this.fielder[i].Instance = this;

                if (this.fielder[i].Position == null)
                {
                    this.fielder[i].Position = new Vector3D();
                    hyps.Add(0);
                }
                else
                {
                    float hypot = (Pitch.Instance(this).Position.Sub(this.fielder[i].Position)).Length();
                    hyps.Add(hypot);
                }

                origs.Add(this.fielder[i].Position.Copy());

                this.fielder[i].State = Player.PlayerState.Running;
                this.fielder[i].Stop();
                this.fielder[i].Role = Player.PlayerRole.Fielder;

                // About one fielder in four (a random value above 0.75) idles in "pose" and the
                // rest in "base", all looping from frame 0.
                this.fielder[i].Animation = (Cricket.Resources.Maths.Random.Rand.NextDouble() > 0.75 ? "pose" : "base");
                this.fielder[i].AnimationDone = false;
                this.fielder[i].RepeatAnimation = true;
                this.fielder[i].Frame = 0;
            }
        }

        /// <summary>
        /// Resets the ball.
        /// </summary>
        public void ResetBall(bool flush = false)
        {
            Ball.Instance(this).Cache1 = 10000;
            Ball.Instance(this).Cache2 = 10000;
            Ball.Instance(this).Velocity = new Vector3D();
            Ball.Instance(this).Bounced = false;
            Ball.Instance(this).Thrown = false;
            // The ball takes whatever position the bowler has at call time, so calling this after
            // ResetBowler starts it at the new run-up spot.
            Ball.Instance(this).Position = bowler.Position.Copy();
            Ball.Instance(this).PreviousPosition = bowler.Position.Copy();
            Ball.Instance(this).State = Ball.BallState.None;

            // flush also zeroes the three angles and their increments; without it the ball's
            // rotation state carries over.
            if (flush)
            {
                Ball.Instance(this).angle = 0;
                Ball.Instance(this).angle2 = 0;
                Ball.Instance(this).angle3 = 0;
                Ball.Instance(this).AngleInc = 0;
                Ball.Instance(this).AngleInc2 = 0;
                Ball.Instance(this).AngleInc3 = 0;
            }
        }

        /// <summary>
        /// Resets the bowler back to default
        /// </summary>
        public void ResetBowler()
        {
            bowler.Instance = this;

            Ball.Instance(this).Reset();
            bowler.Reset();
            bowler.Role = Player.PlayerRole.Bowler;
            bowler.State = Player.PlayerState.Waiting;
            bowler.Sheet = "bowler";
            bowler.Sprite = "bowler";
            bowler.Animation = "runup_fast";
            bowler.Frame = 0;
            // Default spot at half the inner view height, kept when the bowler type matches no
            // case below.
            bowler.Position = new Vector3D(0, global::Utility.Graphics.OpenGL.INNER_HEIGHT / 2, 0);
            switch (PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).Type)
            {
                case PlayerDescription.BowlerType.FastMedium:
                case PlayerDescription.BowlerType.Fast:
                case PlayerDescription.BowlerType.MediumFast:
                case PlayerDescription.BowlerType.Medium:
                    {
                        bowler.Animation = "runup_fast";
                        // Pace bowlers start further back the faster they are: Y = 140 + 150 ×
                        // MaxSpeed/100 − PITCH_LENGTH/2. Example: MaxSpeed 100 gives 290 −
                        // PITCH_LENGTH/2, against 240 − PITCH_LENGTH/2 for spinners.
                        bowler.Position = new Vector3D(10, 140 + 150 * (PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).MaxSpeed / 100) - Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2, 0);
                        break;
                    }
                case PlayerDescription.BowlerType.OffSpin:
                case PlayerDescription.BowlerType.LegSpin:
                    {
                        bowler.Animation = "runup_slow";
                        bowler.Position = new Vector3D(15, 240 - Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2, 0);
                        break;
                    }
            }
            // The last approach side overrides X. Left of stump[0] puts the bowler on the pitch X,
            // and more than 7 right of it puts him 70 further along. Anything in between keeps the
            // X from the type case, which is 10 or 15.
            if (bowler.LastApproach < stump[0].Position.X)
            {
                bowler.Position.X = Cricket.Main.GameObject.Pitch.Instance(this).Position.X;
            }
            else if (bowler.LastApproach > stump[0].Position.X + 7)
            {
                bowler.Position.X = Cricket.Main.GameObject.Pitch.Instance(this).Position.X + 70f;
            }
            bowler.Frame = 0;
            bowler.RepeatAnimation = true;
            bowler.ForceStop();
        }

        /// <summary>
        /// Gets or sets the fielder.
        /// </summary>
        /// <value>The fielder.</value>
        public Player[] Fielder
        {
            get
            {
                return this.fielder;
            }
            set
            {
                this.fielder = value;
            }
        }

        /// <summary>
        /// Returns bothe batsman at current stumps
        /// </summary>
        /// <value>The batsman.</value>
        public Player[] Batsman
        {
            get
            {
                // The resets name index 0 Batter1 and index 1 Batter2, and the inning's Facing
                // value indexes the striker.
                return this.batsman;
            }
            set
            {
                batsman = value;
            }
        }

        /// <summary>
        /// Gets or sets the bowler.
        /// </summary>
        /// <value>The bowler.</value>
        public Player Bowler
        {
            get
            {
                return this.bowler;
            }
            set
            {
                this.bowler = value;
            }
        }

        /// <summary>
        /// Gets or sets the stumps.
        /// </summary>
        /// <value>The stumps.</value>
        public Stumps[] Stumps
        {
            get
            {
                return this.stump;
            }
            set
            {
                this.stump = value;
            }
        }

        /// <summary>
        /// Gets or set the wicket keeper
        /// </summary>
        /// <value>The keeper.</value>
        public Player WicketKeeper
        {
            get
            {
                return this.wicketKeeper;
            }
            set
            {
                this.wicketKeeper = value;
            }
        }

        /// <summary>
        /// Get or set the inning statistics
        /// </summary>
        /// <value>The inning statistics.</value>
        public InningStatistics[] InningStatistics
        {
            get
            {
                return this.inningStatistics;
            }
            set
            {
                this.inningStatistics = value;
            }
        }

        /// <summary>
        /// True when the given inning has its statistics, so InningStatistics[inning] can be read.
        /// </summary>
        public bool IsInningValid(int inning)
        {
            return this.inningStatistics != null && inning >= 0 && inning < this.inningStatistics.Length && this.inningStatistics[inning] != null;
        }

        /// <summary>
        /// These three read the current inning's statistics, so inningNumber must index into the
        /// array when they are read.
        /// </summary>
        public int RequiredRuns
        {
            get { return this.inningStatistics[this.inningNumber].RequiredRuns(this); }
        }

        public int BallsLeft
        {
            get { return this.inningStatistics[this.inningNumber].BallsLeft(this); }
        }

        public float RequiredRunRate
        {
            get { return this.inningStatistics[this.inningNumber].RequiredRunRate(this); }
        }

        /// <summary>
        /// Draws the objects in list order, which is the draw order. Players, the ball and the
        /// pitch draw through their own forms, which take the match (kit, ball of the over).
        /// </summary>
        public void DrawObjects(float ratio, List<GameObject.GameObject> objects)
        {
            // Each player is a render batch of its own: its draw ends by turning off the colour
            // and normal arrays it turned on, so the 2D drawing after it reads none of them.
            Player.stopCache = true;
            // The ball reads the state on top; with none (between a removal and the next push on
            // another thread) nothing is drawn, as NextStep draws nothing for an empty stack.
            if (PeekIntoState == null)
                return;
            foreach (GameObject.GameObject obj in objects)
            {
                // Player is tested first, and any object that is none of the three types gets the
                // plain Render taking only the ratio.
                if (obj is Player player)
                    player.Render(ratio, Mode == GameMode.Test, this);
                else if (obj is Ball ball)
                    ball.Render(ratio, inningStatistics[inningNumber].Over.Count, bowler, Mode, this);
                else if (obj is Pitch pitch)
                    pitch.Render(ratio, this);
                else
                    obj.Render(ratio);
            }
        }

        public bool IsSummary
        {
            get { return false; }
        }

        public bool CanTakeNewBall()
        {
            // The new ball is available only in Test mode, once ballAge reaches 80.
            return mode == GameMode.Test && ballAge >= 80;
        }

        public void TakeNewBall()
        {
            // Only a computer-run bowling side that is not managed announces the new ball with a
            // dialog; in every other case it is taken silently.
            if (TeamManager.Instance.IsCPUBowling(this) && !TeamManager.Instance.IsManagedBowling(this))
            {
                GameStateModalDialog dialog = new GameStateModalDialog("INFO", BowlingTeam + " has taken the new ball.", false, true);
                dialog.Parent = this;
                dialog.Show(false, null);
            }

            // Both models are cleared before CreateModel, so the ball's model is built again.
            Ball.Instance(this).Model = null;
            Ball.Instance(this).Model2 = null;
            Ball.Instance(this).CreateModel();

            // Wetness tracking restarts with the new ball. aveWet goes to -1, and min and max are
            // set to the opposite extremes so the first new reading replaces both.
            wet = 0;
            aveWet = -1;
            minWet = float.MaxValue;
            maxWet = float.MinValue;
            ballAge = 0;
        }

        /// <summary>
        /// Status of current match (approx Runs)
        /// </summary>
        /// <returns>Current score / runs</returns>
        public int GetStatus()
        {
            // Sums runs per team across innings, taking innings 0's Team1 as the first team. It
            // returns the current batting side's runs minus the other side's.
            string team1 = this.InningStatistics[0].Team1;
            string team2 = this.InningStatistics[0].Team2;
            float runs1 = 0, runs2 = 0;
            int wickets1 = 0, wickets2 = 0;
            if (this.InningNumber >= 0)
            {
                runs1 += this.InningStatistics[0].Runs;
                if (this.InningNumber > 0) { ++wickets1; }
            }
            if (this.InningNumber >= 1)
            {
                runs2 += this.InningStatistics[1].Runs;
                if (this.InningNumber > 1) { ++wickets2; }
            }
            if (this.InningNumber >= 2)
            {
                // From the third innings either side can be batting, so innings 2 and 3 are
                // credited by comparing their Team1 with the first team.
                if (this.InningStatistics[2].Team1.CompareTo(team1) == 0)
                {
                    runs1 += this.InningStatistics[2].Runs;
                    if (this.InningNumber > 2) { ++wickets1; }
                }
                else
                {
                    runs2 += this.InningStatistics[2].Runs;
                    if (this.InningNumber > 2) { ++wickets2; }
                }
            }
            if (this.InningNumber >= 3)
            {
                if (this.InningStatistics[3].Team1.CompareTo(team1) == 0)
                {
                    runs1 += this.InningStatistics[3].Runs;
                    if (this.InningNumber > 3) { ++wickets1; }
                }
                else
                {
                    runs2 += this.InningStatistics[3].Runs;
                    if (this.InningNumber > 3) { ++wickets2; }
                }
            }

            // Example: innings 0 A 300, innings 1 B 250, and current innings 2 A on 100 give runs1
            // 400 and runs2 250; the current Team1 is A, so the result is 150. Level totals before
            // the fourth innings return 0, and InningNumber 0 or below returns -999.
            if (this.InningNumber > 0)
            {
                Single result = (this.InningStatistics[this.InningNumber].Team1 == team1 ? (runs1 - runs2) : (runs2 - runs1));
                if (runs1 == runs2 && this.InningNumber < 3)
                { 
                    return 0;
                }

                return (int)result;
            }

            return -999;
        }

        public bool WillOfferDraw()
        {
            // Once the draw window is open, a GetStatus of -999 means yes. Otherwise the choice
            // depends on whether the computer bats or bowls, and the answer is false when it does
            // neither.
            if (CanOfferDraw())
            {
                int status = GetStatus();
                if (status == -999)
                {
                    return true;
                }
                if (TeamManager.Instance.IsCPUBatting(this))
                {
                    if (InningNumber == 3)
                    {
                        // Batting in the fourth innings, it refuses while status per remaining
                        // over (out of 90) is below 4 + (10 − wickets)/4. Example: 6 wickets down
                        // gives a threshold of 5.
                        float runRate = status / Math.Max(1, 90 - this.over);
                        if (runRate < 4 + (10 - (inningStatistics[inningNumber].Wickets)) / 4)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else if (TeamManager.Instance.IsCPUBowling(this))
                {
                    // Bowling in the fourth innings, or in the third while the batting side
                    // trails, it refuses when remaining overs (90 − over) per wicket in hand is at
                    // most 5. Example: over 70 with 6 down gives 20 / 4 = 5, so the answer is
                    // false.
                    if (this.InningNumber == 3 || (this.InningNumber == 2 && status < 0))
                    {
                        float runsperwicket = (90 - this.over) / (10 - (inningStatistics[inningNumber].Wickets));
                        if (runsperwicket <= 5)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same tests as WillOfferDraw, step for step.
        /// </summary>
        public bool WillTakeDraw()
        {
            if (CanOfferDraw())
            {
                int status = this.GetStatus();
                if (status == -999)
                {
                    return true;
                }
                if (TeamManager.Instance.IsCPUBatting(this))
                {
                    if (InningNumber == 3)
                    {
                        float runRate = status / Math.Max(1, 90 - this.over);
                        if (runRate < 4 + (10 - (inningStatistics[inningNumber].Wickets)) / 4)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else if (TeamManager.Instance.IsCPUBowling(this))
                {
                    if (this.InningNumber == 3 || (this.InningNumber == 2 && status < 0))
                    {
                        float runsperwicket = (90 - this.over) / (10 - (inningStatistics[inningNumber].Wickets));
                        if (runsperwicket <= 5)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        public bool CanOfferDraw()
        {
            // A draw can be offered only if none was declined, the over count has reached 75 in a
            // five-day match (81 otherwise), and the time is no more than 3600 before the end time
            // TimeManager gives for the pitch location.
            if (!this.DeclinedDraw && this.over >= (MaxDays == 5 ? 75 : 81))
            {
                return TimeManager.Instance.GetTime(this) >= TimeManager.Instance.EndTime(Cricket.Main.GameObject.Pitch.Instance(this).Description.Location, 0f) - 3600f;
            }
            return false;
        }

        public String ChooseNightwatchman()
        {
            // Picks the first player in team-list order whose Timing is at most 50 (Timing/100 ≤
            // 0.5) and who either has not batted or is not out and absent from the batting order.
            // Choosing sets UseNightwatchman, which stops ShouldChooseNightwatchman asking again.
            // Returns null when nobody qualifies.
            for (int i = 0; i < TeamManager.Instance.TeamList[battingTeam].Players.Count; ++i)
            {
                String pIndex = TeamManager.Instance.TeamList[battingTeam].Players[i];
                if (!inningStatistics[inningNumber].Batsman.ContainsKey(pIndex) || (String.IsNullOrEmpty(inningStatistics[inningNumber].Batsman[pIndex].HowOut) && !this.InningStatistics[this.InningNumber].BattingOrder.Contains(pIndex)))
                {
                    if (PlayerDescriptionManager.Instance.List[pIndex].Timing / 100f <= 0.5f)
                    {
                        inningStatistics[inningNumber].UseNightwatchman = true;
                        return pIndex;
                    }
                }
            }
            return null;
        }

        public Single NightTimeMod
        {
            // Stays at 1 up to over 80, then falls by 0.1 per 90 overs beyond that: over 125 gives
            // 0.95 and over 170 gives 0.9.
            get { return (1f - 0.1f * (Math.Max(0, (over - 80) / 90f))); }
        }

        public bool ShouldChooseNightwatchman()
        {
            // The answer is no when the option is off, a nightwatchman was already chosen this
            // inning, six or more wickets are down, or no wicket has fallen yet.
            if (OptionsManager.Instance.Nightwatchman != true)
            {
                return false;
            }
            if (inningStatistics[inningNumber].UseNightwatchman) //Already chosen. Don't bother.
            {
                return false;
            }
            if (inningStatistics[inningNumber].Wickets >= 6) //Go at six wickets down, don't bother with nightwatchman
            {
                return false;
            }
            if (inningStatistics[inningNumber].Wickets > 0) 
            {
                // From over 80 the chance is over/90: about 0.9 at over 81, and certain from over
                // 90 on.
                if (over >= 80 && Cricket.Resources.Maths.Random.Rand.NextDouble() < ((((float)over) / 90f))) //Only after 80 over, chance to consider nightwatchman
                {
                    for (int i = 0; i < TeamManager.Instance.TeamList[battingTeam].Players.Count; ++i) //Loop through all possible nightwatchmen (casting a broad net)
                    {
                        String pIndex = TeamManager.Instance.TeamList[battingTeam].Players[i]; //pIndex is name of potential nightwatchman
                        // This candidate test leaves out the batting-order condition that
                        // ChooseNightwatchman adds.
                        if (!inningStatistics[inningNumber].Batsman.ContainsKey(pIndex) || String.IsNullOrEmpty(inningStatistics[inningNumber].Batsman[pIndex].HowOut)) //Haven't managed to get him out yet
                        {
                            if (PlayerDescriptionManager.Instance.List[pIndex].Timing / 100f <= 0.5f) //Timing low enough.
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public bool CanDeclare()
        {
            // No declaration is possible in the fourth innings.
            if (inningNumber == 3){ 
                return false;
            }

            int firstTeamInnings = 0;
            int secondTeamInnings = 0;
            String firstBattingTeam = this.InningStatistics[0].Team1;
            String secondBattingTeam = this.InningStatistics[0].Team2;

            // firstTeamInnings counts innings batted by the team that batted first, including the current one,
            // and secondTeamInnings counts the other team's innings.
            for (int i = 0; i <= inningNumber; i++)
            {
                if (this.InningStatistics[i].Team1.CompareTo(firstBattingTeam) == 0)
                {
                    ++firstTeamInnings;
                }
                else
                {
                    ++secondTeamInnings;
                }
            }

            // Declaring is allowed only in Test mode and only while the batting side is in its
            // first innings. Example: innings 0 A, 1 B, and current 2 A give A two innings, so the
            // answer is false; during innings 1, B has one, so it is true.
            return mode == GameMode.Test && ((this.InningStatistics[this.InningNumber].Team1.CompareTo(firstBattingTeam) == 0 && firstTeamInnings < 2) || (this.InningStatistics[this.InningNumber].Team1.CompareTo(secondBattingTeam) == 0 && secondTeamInnings < 2));
        }
        #endregion
    }
}
