/*
 * Resolves contact between the delivered ball and the batsman for one frame of a delivery. The
 * straight path from the ball's previous position to its current one is sampled at fifty points,
 * and each sample is tested against the pad box and then against the body box, with the bands
 * trimmed by batting hand and narrowed after a clean shot. A strike rewinds the ball to the frame
 * start, trims the replay, stops moving fielders, the keeper and the bowler, and records injuries
 * and statistics. It then rebuilds the ball's velocity through a long chain of blending, scaling,
 * floors and caps. Flags on BattingAux (hitPad, hitBody, velocityAtPad) and fields on the calling
 * GameStateDeliver (checkedBouncer, lbbound, timeAtHit, percent) carry state between calls and
 * into other code, and a head blow can push a fall-of-wicket state onto the game's state stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cricket.Main.Auxiliary
{
    public partial class BallPhysicsAux
    {
        /// <summary>
        /// Tests the ball's path this frame against the batsman's pads, then the body, and deflects
        /// it on contact. Returns true only when the pads are struck by a ball the batsman did not
        /// hit and it is not a free hit. A body strike, a pad strike after a shot or on a free hit,
        /// and no contact all return false.
        /// </summary>
        public bool CheckPad(float ms, GameAux gameAux, BattingAux battingAux, BowlingAux bowlingAux, FieldingAux fieldingAux, GameStateDeliver caller)
        {
            // of is the batsman index used for every box, hand, rating, injury and statistics
            // lookup below. Animation and the facing position read the index in InningStatistics'
            // Facing instead, and some settledness and retirement details use gameAux.ofacing, so
            // three separate indices are in play in this method.
            int of = gameAux.GetOriginalFacingBatsman();
            // The short-ball count is taken once per delivery, guarded by caller.checkedBouncer,
            // and is read at the first call. 22.4 is the same height the body check treats as a
            // blow to the head.
            if (!caller.checkedBouncer)
            {
                // The flag is raised before the height test. A ball that is low at the first call
                // is therefore never counted on any later call of the same delivery, even if it
                // rises afterwards.
                caller.checkedBouncer = true;
                // This reads Position, the end point of the current frame, not one of the sampled
                // points below. The count depends on where the ball is when the first call is
                // made, not on where it crosses the batsman.
                if (Cricket.Main.GameObject.Ball.Instance(this.Parent).Position.Z >= 22.4f)
                {
                    // The count goes into the innings at InningNumber, and nothing in this method
                    // decrements it.
                    this.Parent.InningStatistics[this.Parent.InningNumber].shortBalls += 1;
                }
            }


            // Only a ball still in play that has touched neither pad nor body is tested. Because
            // hitPad and hitBody stay set, a later frame cannot deflect the same delivery again.
            if (Cricket.Main.GameObject.Ball.Instance(this.Parent).State != Cricket.Main.GameObject.Ball.BallState.AtRest &&
                Cricket.Main.GameObject.Ball.Instance(this.Parent).State != Cricket.Main.GameObject.Ball.BallState.Caught &&
                Cricket.Main.GameObject.Ball.Instance(this.Parent).State != Cricket.Main.GameObject.Ball.BallState.Thrown &&
                !battingAux.hitPad &&
                !battingAux.hitBody
            )
            {
                // The sweep runs only for a Right or Left batting hand. Any other HandType value
                // skips contact entirely.
                if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].BattingHand == Cricket.Main.GameObject.PlayerDescription.HandType.Right ||
                    Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].BattingHand == Cricket.Main.GameObject.PlayerDescription.HandType.Left)
                {
                    // Contact can only be found at these sample points. With fifty samples, a ball
                    // that moves 10 units in a frame is tested every 0.2 units, and a box narrower
                    // than the step may fall between two samples. Each sample also fetches the
                    // ball's bounding box, so raising the count raises the work done per frame.
                    int STEPS = 50;
                    // One fiftieth of the frame's movement. A ball that moved 10 units in Y
                    // advances 0.2 per sample. i runs 0..49, so samples start at PreviousPosition
                    // and stop one step short of Position.
                    Cricket.Utility.Maths.Vector3D add = Cricket.Main.GameObject.Ball.Instance(this.Parent).Position.Sub(Cricket.Main.GameObject.Ball.Instance(this.Parent).PreviousPosition).Multiply((1f / STEPS));
                    // vel is read before any Calculate call or deflection in this method. The pad
                    // branch scales its length by 0.35 to set the base exit speed, even though
                    // Velocity has been changed by then.
                    Cricket.Utility.Maths.Vector3D vel = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Copy();
                    // facing supplies the Y reference for the pad branch's surf vector, which is
                    // measured 16 beyond this batsman's position.
                    Cricket.Utility.Maths.Vector3D facing = this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].Position.Copy();
                    // bbox is fetched once before the loop with the "pads" part name. The tests
                    // read its corners as [0] the low corner and [1] the high corner in X, Y and
                    // Z.
                    Cricket.Utility.Maths.Vector3D[] bbox = this.Parent.Batsman[of].GetBoundingBox("pads");
                    // start and length are an X interval, low edge and high edge, despite the
                    // second name. Each hand branch below rewrites both before they are used.
                    float start = bbox[0].X;
                    float length = bbox[1].X;
                    float minbound = bbox[1].X - bbox[0].X;
                    // The batsman's full bounding box is captured only on the first call of a
                    // delivery, so caller.lbbound keeps the stance from that moment.
                    if (caller.lbbound == null)
                    {
                        Cricket.Utility.Maths.Vector3D[] batbbox = this.Parent.Batsman[of].GetBoundingBox();
                        caller.lbbound = new Cricket.Utility.Maths.Vector3D[2];
                        caller.lbbound[0] = batbbox[0].Copy();
                        caller.lbbound[1] = batbbox[1].Copy();
                        // caller.set is raised together with lbbound, and this method never lowers
                        // it.
                        caller.set = true;
                    }
                    Cricket.Main.GameObject.PlayerDescription.HandType outh = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].BattingHand;

                    // The pad X range is kept apart because the body test below reuses it for
                    // balls higher than 20.
                    float bapstart = bbox[0].X;
                    float bapend = bbox[1].X;
                    float bapcheck = 10f;

                    // Samples are visited in order from the frame start, so the earliest contact
                    // along the path decides the outcome. An unhit pad strike that is not a free
                    // hit returns true, and any body strike returns false. A pad strike after a
                    // shot or on a free hit moves on to the next sample.
                    for (int i = 0; i < STEPS; i++)
                    {
                        // copy is the sample point: PreviousPosition plus i steps. On contact it
                        // is replaced by PreviousPosition, so every height, line and lift rule
                        // after a strike reads the frame-start point rather than the sample that
                        // touched.
                        Cricket.Utility.Maths.Vector3D copy = Cricket.Main.GameObject.Ball.Instance(this.Parent).PreviousPosition.Add(add.Multiply((float)i));
                        bool BAD = false;

                        int w = 20;
                        int h = 0;

                        float power = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].Timing / 100f;
                        float rashpower = 1f;
                        if (this.Parent.Mode == GameInstance.GameMode.OneDay || this.Parent.Mode == GameInstance.GameMode.Pro40 || this.Parent.Mode == GameInstance.GameMode.Pro45 || this.Parent.Mode == GameInstance.GameMode.Split)
                        {
                            rashpower = 0.95f;
                        }
                        else if (this.Parent.Mode == GameInstance.GameMode.T20)
                        {
                            rashpower = 0.9f;
                        }
                        else if (this.Parent.Mode == GameInstance.GameMode.Test || this.Parent.Mode == GameInstance.GameMode.Beach)
                        {
                            rashpower = 0.85f;
                        }
                        float rash = (float)Math.Pow(Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].Rash, rashpower);
                        h = (int)((4) * Math.Max(0f, 1f + power - rash));

                        // BL and BR stay 0 throughout. They are added to one edge of each overlap
                        // test and so leave the band edges as computed.
                        int BL = 0;
                        int BR = 0;

                        global::Resources.Models.AnimatedModel mm = null;
                        if (this.Parent.Mode == GameInstance.GameMode.OneDay || this.Parent.Mode == GameInstance.GameMode.Pro40 || this.Parent.Mode == GameInstance.GameMode.Pro45 || this.Parent.Mode == GameInstance.GameMode.Split)
                        {
                            mm = (this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count % 2 == 0) ? Cricket.Main.GameObject.Ball.Instance(this.Parent)._Model : Cricket.Main.GameObject.Ball.Instance(this.Parent)._Model2;
                        }
                        else
                        {
                            mm = Cricket.Main.GameObject.Ball.Instance(this.Parent)._Model;
                        }
                        // The ball's box is taken at each sample point, so the overlap tests below
                        // move with the ball.
                        Cricket.Utility.Maths.Vector3D[] ballbbox = Cricket.Main.GameObject.Ball.Instance(this.Parent).GetModel(this.Parent.Mode, this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count).GetBoundingBox(copy);
                        // ballStart and ballEnd are the X edges of the ball's box at this sample.
                        // Their midpoint is the ball centre that both deflection branches use for
                        // the sideways offset z.
                        float ballStart = ballbbox[0].X;
                        float ballEnd = ballbbox[1].X;

                        w = 0;

                        h = 0;

                        // z starts at 0 and only takes on meaning inside a strike, where it holds
                        // the ball's sideways offset from a centre line.
                        float z = 0f;
                        if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].BattingHand == Cricket.Main.GameObject.PlayerDescription.HandType.Right)
                        {
                            // For a right-hander the pad band is trimmed 2 on the low-X side and
                            // 0.5 on the high-X side. The left-hand branch mirrors this. The swap
                            // keeps start <= length when the pad box is narrower than 2.5.
                            start = bbox[0].X + 2f;
                            // Example for a right-hander: a pad box spanning X 10..18 gives a test
                            // band of 12..17.5. A ball box at 17.6..18.6 therefore misses, even
                            // though it overlaps the raw box.
                            length = bbox[1].X - 0.5f;

                            // With a pad box of 10..11 the trimmed band would be 12..10.5. The
                            // swap turns it into 10.5..12, which reaches past the box's high edge.
                            if (start > length)
                            {
                                float swap = start;
                                start = length;
                                length = swap;
                            }
                            // BAD means no contact: no X overlap with the trimmed band, or the
                            // bottom of the ball is above the top of the pad.
                            BAD = ballStart > length || ballEnd < start + BL || ballbbox[0].Z > bbox[1].Z;
                        }
                        else
                        {
                            // Mirrored example for a left-hander: a pad box of 10..18 gives a band
                            // of 10.5..16, with the 2-unit trim on the high-X side.
                            start = bbox[0].X + 0.5f;
                            length = bbox[1].X - 2f;

                            if (start > length)
                            {
                                float swap = start;
                                start = length;
                                length = swap;
                            }
                            BAD = ballStart > length + BR || ballEnd < start || ballbbox[0].Z > bbox[1].Z;
                        }

                        bool ydim = copy.Y > facing.Y + Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this.Parent).Height - h || copy.Y < facing.Y + Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this.Parent).Height - w;
                        bool CPAD = caller.checkPad;
                        bool CBOD = caller.checkBody;
                        // r appears only in the verbose pad log, but it is drawn on every sample.
                        // A sweep with no contact therefore advances the shared random generator
                        // fifty times.
                        float r = (float)Cricket.Resources.Maths.Random.Rand.NextDouble();
                        // The Bouncer flag is set only when the caller asked for body checks and
                        // the ball overlaps the pad band in X at height 8 or more.
                        if (CBOD && !BAD && copy.Z >= 8f)
                        {
                            // This method only ever sets Bouncer and never clears it, so one
                            // qualifying sample is enough to mark it.
                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Bouncer = true;
                        }
                        bool XDIM = false;
                        if (!BAD)
                        {
                            // XDIM is simply the negation of BAD at this point, and the pad test
                            // checks both.
                            XDIM = true;
                        }

                        // Pad contact needs X overlap, Y overlap with the pad box shrunk 7.5 at
                        // its far end and 2 at its near end, and a height of 13 or less.
                        if (!battingAux.hitPad && XDIM && ballbbox[0].Y <= bbox[1].Y - (7.5f) &&
                            ballbbox[1].Y >= bbox[0].Y + 2f && copy.Z <= 13f && !BAD)
                        {
                            // Once a shot has been played, only the inner part of the pad counts,
                            // at least 3 units in from the edge on the batsman's side.
                            if (!battingAux.hit || (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].BattingHand == Cricket.Main.GameObject.PlayerDescription.HandType.Left &&
                                copy.X >= bbox[0].X + 3f) || ((Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].BattingHand == Cricket.Main.GameObject.PlayerDescription.HandType.Right &&
                                copy.X <= bbox[1].X - 3f)))
                            {
                                // velocity holds the ball's velocity as it is after the rewind to
                                // the frame start and before the Calculate calls. It is read once,
                                // near the end, where half its length is used as a speed.
                                Cricket.Utility.Maths.Vector3D velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Copy();

                                // The trimmed band is dropped here. start and length go back to
                                // the raw pad edges, and their midpoint becomes the pad centre for
                                // surf and icenter; a pad box of 10..18 gives a centre of 14.
                                start = bbox[0].X;
                                length = bbox[1].X;

                                if (GameInstance.VERBOSE)
                                {
                                    GameInstance.NOPLn("HIT PAD @ " + copy.Z.ToString() + " WITH P = " + r.ToString());
                                }

                                // startField is set to -1 so that fielding restarts from this
                                // contact.
                                fieldingAux.startField = -1;
                                // fieldTime takes the same -1 value, so both fielding clocks start
                                // from the contact.
                                fieldingAux.fieldTime = fieldingAux.startField;

                                // The ball is rewound to the start of the frame. Replay frames
                                // with Y below that point are dropped, so a replay does not show
                                // the ball passing through the pad.
                                copy = Cricket.Main.GameObject.Ball.Instance(this.Parent).PreviousPosition.Copy();
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Position = copy.Copy();
                                // The loop removes trailing replay frames whose Y is below the
                                // frame start. It stops at the first null entry or at one at or
                                // beyond copy.Y. With trailing Y values 30, 20, 10 and copy.Y of
                                // 15, only the frame at 10 is removed.
                                while (Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay.Count > 0 &&
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay[Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay.Count - 1] != null &&
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay[Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay.Count - 1].Position.Y < copy.Y)
                                {
                                    // RemoveAt drops the last entry on each pass, so only the tail
                                    // of the replay is touched.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay.RemoveAt(Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay.Count - 1);
                                }
                                // Hit is not one of the states the entry test rejects. It is the
                                // hitPad flag, set further down, that keeps later calls out of
                                // this block.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).State = Cricket.Main.GameObject.Ball.BallState.Hit;
                                // Velocity read after this call (tempx, f, s and the speed-based
                                // checks) reflects whatever Calculate leaves. The base deflection
                                // later uses vel, which was captured before the sweep.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Calculate(ms, this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count, Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this.Parent).BattingHand, this.Parent.Stumps[0].Position, true, this.Parent.IsFlipped, (this.Parent.Cloud != null) ? this.Parent.Cloud.CloudCover : 0, this.Parent);
                                this.Parent.WicketKeeper.Stop();
                                this.Parent.Bowler.Stop();
                                // An appeal timer starts only for an unhit ball, only when the
                                // bowling side is not purely CPU-run, and never in Beach mode.
                                if (!battingAux.hit)
                                {
                                    // The test fails only for a CPU-run bowling side that is not
                                    // managed. A human bowling side and a managed CPU side both go
                                    // on to the Beach check.
                                    if (!(Cricket.Main.GameObject.TeamManager.Instance.IsCPUBowling(this.Parent) && !Cricket.Main.GameObject.TeamManager.Instance.IsManagedBowling(this.Parent)))
                                    {
                                        // Beach mode never starts the appeal timer.
                                        if (this.Parent.Mode != GameInstance.GameMode.Beach)
                                        {
                                            fieldingAux.appealTime = fieldingAux.MAX_TIME;
                                        }
                                    }
                                }

                                // The speed at first contact is stored only once. The speed cap
                                // further down divides against it, so it must be set before that
                                // point.
                                if (battingAux.velocityAtPad == null)
                                {
                                    // This runs after the first Calculate call, so velocityAtPad
                                    // holds the velocity that call leaves, which can differ from
                                    // vel. This method sets it only while it is null, so a later
                                    // body strike in the same delivery caps its speed against the
                                    // pad value.
                                    battingAux.velocityAtPad = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Copy();
                                    // hitPadAt stores the rewound frame-start point, not the
                                    // sample that touched.
                                    battingAux.hitPadAt = copy.Copy();
                                }

                                // Injury scales with speed. At speed 5, a low strike (below 9)
                                // adds 0.05 to InjuryLow and 0.01 to Injury; a higher strike adds
                                // the same amounts to InjuryMid.
                                if (Cricket.Main.GameObject.Ball.Instance(this.Parent).Position.Z < 9f)
                                {
                                    // Position.Z is the rewound frame-start height here, because
                                    // Position was just set to copy. At speed 10 the amounts
                                    // double, to 0.1 and 0.02.
                                    Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].InjuryLow += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.05f;
                                    // Injury grows at a fifth of the band rate: 0.01 against 0.05
                                    // at speed 5.
                                    Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].Injury += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.01f;
                                }
                                else
                                {
                                    // Strikes at height 9 or more, measured at the rewound point,
                                    // go to InjuryMid.
                                    Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].InjuryMid += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.05f;
                                    Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].Injury += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.01f;
                                }
                                // right is true only for a Right hand. The entry test lets only
                                // Right or Left through, so false here means Left.
                                bool right = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].BattingHand == Cricket.Main.GameObject.PlayerDescription.HandType.Right;
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).ClearTrail();

                                // This flag counts a delivery with no recorded bounce point as not
                                // having bounced.
                                if (!Cricket.Main.GameObject.Ball.Instance(this.Parent).Bounced || Cricket.Main.GameObject.Ball.Instance(this.Parent).BouncedAt == null)
                                {
                                    // The flag is only ever set here, never cleared. A ball that
                                    // bounced and has a recorded BouncedAt leaves it unchanged.
                                    battingAux.noBounceBeforePad = true;
                                }

                                //FIELDING CHECK TIME @ PAD
                                caller.timeAtHit = DateTime.Now;

                                // hitPad is raised here, before the continue at the end of this
                                // block. The remaining samples of this frame therefore skip the
                                // pad test and can reach only the body test.
                                battingAux.hitPad = true;

                                // didHit keeps the shot state as it was at the moment of pad
                                // contact.
                                battingAux.didHit = battingAux.hit;
                                // firstFieldCheckTime and caller.timeAtHit are both taken from the
                                // clock at contact, within the same call.
                                fieldingAux.firstFieldCheckTime = DateTime.Now.AddMilliseconds(0);
                                // Volume is 0.9 plus a tenth of speed over 5, so speed 5 plays at
                                // 1.0 and speed 10 at 1.1.
                                global::Utility.Input.SDL.PlaySound("hit_pad_01", (0.9f + 0.1f * (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f)));
                                // The field update is skipped for an inside edge.
                                if (!battingAux.insideEdge)
                                {
                                    // The body branch sets update with no edge check. Only this
                                    // pad branch skips it for an inside edge.
                                    fieldingAux.update = true;
                                }
                                // aggressiveness is put back to the value the caller saved in
                                // oldAggro.
                                battingAux.aggressiveness = caller.oldAggro;
                                // A pad strike cancels any wide flag for this delivery.
                                bowlingAux.isWide = false;
                                // All three nomination indices are cleared to -1, the same reset
                                // the body branch performs.
                                fieldingAux.nominated = -1;
                                fieldingAux.boundaryNominated = -1;
                                fieldingAux.lastNominated = -1;
                                // Only fielders flagged as Moving get Stop, up to the Fielders
                                // count.
                                for (int fielderIndex = 0; fielderIndex < this.Parent.Fielders; fielderIndex++)
                                {
                                    if (this.Parent.Fielder[fielderIndex].Moving)
                                    {
                                        this.Parent.Fielder[fielderIndex].Stop();
                                    }
                                }
                                // The keeper and bowler were already given Stop above. ForceStop
                                // follows, and the four stumps flags below are cleared so that
                                // neither is treated as at the stumps or running to them.
                                this.Parent.WicketKeeper.ForceStop();
                                this.Parent.Bowler.ForceStop();
                                fieldingAux.keeperAtStumps = false;
                                fieldingAux.bowlerAtStumps = false;
                                fieldingAux.keeperToStumps = false;
                                fieldingAux.bowlerToStumps = false;

                                // caller.percent is reset to 0 on every contact.
                                caller.percent = 0f;

                                // HitPadReplay is set on the game instance, and this method never
                                // clears it.
                                this.Parent.HitPadReplay = true;

                                // attacked is replaced by a fresh, empty dictionary, so any
                                // entries from before the contact are gone.
                                fieldingAux.attacked = new Dictionary<string, bool>();

                                // Solid is cleared before the second Calculate call. The body
                                // branch clears it only after its deflection and never calls
                                // Calculate.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Solid = false;
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Calculate(ms, this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count, Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this.Parent).BattingHand, this.Parent.Stumps[0].Position, true, this.Parent.IsFlipped, (this.Parent.Cloud != null) ? this.Parent.Cloud.CloudCover : 0, this.Parent);
                                // Spin is zeroed after the second Calculate call, so that call
                                // still runs with the incoming spin.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).BackSpin = 0f;
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).SideSpin = 0f;
                                // INLINE starts false and can only become true through the
                                // pitching test below.
                                bool INLINE = false;
                                // When there was no bounce, the impact point stands in as the
                                // pitching point, so the line test below still has a value.
                                if (Cricket.Main.GameObject.Ball.Instance(this.Parent).BouncedAt == null)
                                {
                                    // After this, BouncedAt is non-null even for a full toss.
                                    // Bounced itself stays false, and that is what the full-toss
                                    // line block below tests.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).BouncedAt = copy.Copy();
                                }
                                // INLINE first checks that the ball pitched on the right side of
                                // the stumps for the batsman's hand, with the stumps spanning X to
                                // X+6. It then checks that the impact itself fell within that
                                // span, widened by 2 on each side.
                                if ((right && Cricket.Main.GameObject.Ball.Instance(this.Parent).BouncedAt.X <= this.Parent.Stumps[0].Position.X + 6f) ||
                                    (!right && Cricket.Main.GameObject.Ball.Instance(this.Parent).BouncedAt.X >= this.Parent.Stumps[0].Position.X)
                                    )
                                {
                                    INLINE = true;
                                }
                                // With stumps at X 100, a right-hander's ball must have pitched at
                                // 106 or less and a left-hander's at 100 or more. The impact must
                                // then lie in 98..108, so copy.X 107 is in line and 109 is not.
                                INLINE = INLINE && ((copy.X + 2f) >= this.Parent.Stumps[0].Position.X && (copy.X - 2f) <= (this.Parent.Stumps[0].Position.X + 6f));
                                // For a full toss, the line is read from the impact X, measured
                                // from the stumps: below +4, above +12, or in between. The off and
                                // leg labels swap with the batting hand, and the length is always
                                // Full.
                                if (!Cricket.Main.GameObject.Ball.Instance(this.Parent).Bounced)
                                {
                                    // With stumps at X 100, a left-hander's full toss at 103 reads
                                    // Leg, at 110 Middle and at 113 Off.
                                    if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.GetDescription(this.Parent.Batsman[of].Name).BattingHand == Cricket.Main.GameObject.PlayerDescription.HandType.Left)
                                    {
                                        if (copy.X < this.Parent.Stumps[0].Position.X + 4f)
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).LastLine = Cricket.Main.GameObject.Ball.LineState.Leg;
                                        else if (copy.X > this.Parent.Stumps[0].Position.X + 12f)
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).LastLine = Cricket.Main.GameObject.Ball.LineState.Off;
                                        else
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).LastLine = Cricket.Main.GameObject.Ball.LineState.Middle;
                                    }
                                    else
                                    {
                                        // Mirrored for a right-hander: 103 reads Off, 110 Middle
                                        // and 113 Leg.
                                        if (copy.X < this.Parent.Stumps[0].Position.X + 4f)
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).LastLine = Cricket.Main.GameObject.Ball.LineState.Off;
                                        else if (copy.X > this.Parent.Stumps[0].Position.X + 12f)
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).LastLine = Cricket.Main.GameObject.Ball.LineState.Leg;
                                        else
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).LastLine = Cricket.Main.GameObject.Ball.LineState.Middle;
                                    }
                                    // LastLine and LastLength are set only for a full toss. A ball
                                    // that bounced keeps the values it already had.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).LastLength = Cricket.Main.GameObject.Ball.LengthState.Full;
                                }
                                // The bowler is put into the celebrating animation on every pad
                                // strike, whether or not the ball was hit.
                                this.Parent.Bowler.Stop();
                                // The celebration starts at frame 0, with the bowler not moving
                                // and the animation not repeating.
                                this.Parent.Bowler.State = Cricket.Main.GameObject.Player.PlayerState.Celebrating;
                                this.Parent.Bowler.Frame = 0;
                                this.Parent.Bowler.Moving = false;
                                this.Parent.Bowler.RepeatAnimation = false;

                                float mass = Cricket.Main.GameObject.Ball.Instance(this.Parent).Description.Mass;
                                float force2 = 5f;
                                // s is the velocity after both Calculate calls. Its Y is cut to an
                                // eighth below, so it mainly carries the X and Z of the incoming
                                // motion into the blend.
                                Cricket.Utility.Maths.Vector3D s = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Copy();
                                Cricket.Utility.Maths.Vector3D surf = null;
                                if (GameInstance.VERBOSE)
                                {
                                    GameInstance.NOPLn("V1: " + vel + " TV1: " + s);
                                }

                                float rspeed = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length();
                                float batX = facing.X + (right ? 4 : 12);
                                surf = new Cricket.Utility.Maths.Vector3D(((ballStart + ballEnd) / 2f - (start + length) / 2f) / 4f, (((facing.Y + 16f) - copy.Y) / 16f), -Math.Abs(copy.Z - Cricket.Main.GameObject.Ball.Instance(this.Parent).PreviousPosition.Z)).Normalize().Multiply(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length());
                                float batPosX = this.Parent.Batsman[of].Position.X;
                                if (right)
                                {
                                    batPosX += 12f;
                                }
                                else
                                {
                                    batPosX += 4f;
                                }
                                float batY = this.Parent.Batsman[of].Position.Y + this.Parent.Batsman[of].Height - 4f;
                                rspeed = rspeed * 0.8f;
                                float intercept = 0.3f;
                                float surface = 0.2f;
                                float trajectory = 0.5f;
                                s.Y = s.Y * 0.125f;
                                // The deflection points from the pad centre (held at height 10)
                                // toward the ball centre, with weight 0.75 against 0.25 for the
                                // incoming motion. The result is scaled to 35% of the frame's
                                // starting speed, so speed 4 gives 1.4.
                                Cricket.Utility.Maths.Vector3D ballCentre = new Cricket.Utility.Maths.Vector3D((ballbbox[0].X + ballbbox[1].X) / 2f, (ballbbox[0].Y + ballbbox[1].Y) / 2f, (ballbbox[0].Z + ballbbox[1].Z) / 2f);
                                // icenter's height is fixed at 10, whatever the pad box's Z range.
                                // Pad X 10..18 and Y 40..50 give a centre of (14, 45, 10).
                                // ballCentre comes from the ball box at the touching sample, not
                                // at the rewound point.
                                Cricket.Utility.Maths.Vector3D icenter = new Cricket.Utility.Maths.Vector3D((start + length) / 2f, (bbox[0].Y + bbox[1].Y) / 2f, 10f);
                                // A ball centred at (16, 45, 10) against that centre gives a
                                // direction of (1, 0, 0), so the intercept term sends it toward
                                // +X.
                                Cricket.Utility.Maths.Vector3D interceptDirection = ballCentre.Sub(icenter).Normalize();
                                Cricket.Utility.Maths.Vector3D surfaceDirection = surf;
                                Cricket.Utility.Maths.Vector3D trajectoryDirection = s;
                                intercept = 0.75f;
                                surface = 0f;
                                trajectory = 0.25f;
                                // tempx and tempz are read before Velocity is replaced. tempx is
                                // later compared with the sideways offset, and tempz restores f.Z.
                                float tempx = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X;
                                float tempz = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z;
                                // f is the incoming velocity, boosted 1.5x in X and Y after a
                                // shot. Z is kept as it was. f later decides sign matches and
                                // scale factors.
                                Cricket.Utility.Maths.Vector3D f = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Copy().Multiply(battingAux.hit ? 1.5f : 1f);
                                f.Z = tempz;
                                // The intercept term is a unit vector weighted 0.75, but s is not
                                // normalised, so the trajectory term grows with the incoming
                                // speed. With s = (0, -1, -1) after the Y cut, the blend before
                                // normalising is (0.75, -0.25, -0.25), and the result is given
                                // 0.35 times the length of vel.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = interceptDirection.Multiply(intercept).Add(surfaceDirection.Multiply(surface).Add(trajectoryDirection.Multiply(trajectory))).Normalize().Multiply(vel.Length() * 0.35f);
                                // Example: after a shot, an impact at height 7.05 with Vz -2
                                // leaves with Vz 2 * 0.05 = 0.1. At height 7.1 or more the factor
                                // stays at 0.1, so Vz -2 becomes 0.2.
                                if (battingAux.hit && copy.Z > 7f && Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z < 0)
                                {
                                    // no shot to be fired through the pitch
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z = Math.Abs(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z) * Math.Min(copy.Z - 7f, 0.1f);
                                }

                                z = ((ballStart + ballEnd) / 2f - (((start + length) / 2f) + (right ? -3 : 3)));
                                // z is the sideways offset of the ball from the pad centre. With a
                                // pad 8 wide and z = 2, sideFactor is 0.5. Y then drops by 2.5 when the X
                                // direction is unchanged, or by 1 when it has reversed.
                                z = (ballStart + ballEnd) / 2f - ((bbox[0].X + bbox[1].X) / 2f);
                                // The width used here is that of the raw pad box read from bbox,
                                // not the trimmed band.
                                float sideFactor = (Math.Abs(z) / (bbox[1].X - bbox[0].X)) * 2f;

                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y -= sideFactor * (Math.Sign(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X) == Math.Sign(f.X) ? 5 : 2);
                                // X gains the raw offset: a ball 2 units toward +X from the pad
                                // centre adds 2 to Vx.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X += z;
                                // Z gains a sixth of the offset's size, so an offset of 3 either
                                // way adds 0.5.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z += (Math.Abs(z) / 6f);
                                // Lift grows with impact height above 4. An impact at height 15
                                // adds 0.5.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z += Math.Max(0, copy.Z - 4f) / 22f;
                                // After a shot, a downward incoming Z is added back ten times
                                // over: f.Z of -0.1 lowers Vz by 1.
                                if (f.Z < 0f && battingAux.hit)
                                {
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z += f.Z * 10f;
                                }
                                // The speed scale runs from 0.75 to 0.95 and reaches its top once
                                // |f| is 1.6 or more.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Multiply(0.75f + Math.Min(0.2f, f.Length() / 8f));
                                // When the sideways offset opposes the incoming X and is small
                                // relative to it, X is turned to point away from the offset side.
                                if (Math.Sign(z) != 0 && Math.Sign(z) != Math.Sign(tempx) && Math.Abs(z / 4f) < Math.Abs(tempx) / 4f)
                                {
                                    // Example: z = 2 and tempx = -3 have opposite signs, and 0.5
                                    // is under 0.75, so Vx becomes -|Vx|.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X = -Math.Sign(z) * Math.Abs(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X);
                                }
                                if (Math.Sign(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X) == Math.Sign(f.X))
                                {
                                    // f.X already carries the 1.5 boost after a shot. An incoming
                                    // Vx of 0.4 gives f.X 0.6, which scales the whole velocity by
                                    // 1.6 when the exit X keeps that sign.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Multiply(1f + Math.Abs(f.X));
                                }
                                // A rising ball is damped. If it moves toward +Y, speed is divided
                                // by 1+Vz. Otherwise speed is scaled by 0.9*Vz, which shrinks it
                                // for Vz under about 1.1.
                                if (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z > 0.1f)
                                {
                                    if (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y > 0f)
                                    {
                                        // Example: Vz 0.5 with Vy positive divides the velocity by
                                        // 1.5.
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Multiply((1f / (1f + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z)));
                                    }
                                    else
                                    {
                                        // Example: Vz 0.5 with Vy zero or negative scales the
                                        // velocity by 0.45, while Vz 2 grows it by 1.8.
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Multiply((Math.Abs(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z) * 0.9f));
                                    }
                                }
                                // A very slow unhit ball is pushed sideways (X divided by 0.3) and
                                // sent downward by 0.3.
                                if (!battingAux.hit && (float)Math.Sqrt(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y) < 1f)
                                {
                                    // Dividing by 0.3 multiplies X by about 3.33, so Vx 0.2
                                    // becomes about 0.67.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X /= (0.3f);
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z -= 0.3f;
                                }
                                else if (battingAux.hit && (float)Math.Sqrt(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y) < 1f)
                                {
                                    // After a shot, speedShortfall is how far horizontal speed falls short
                                    // of 1. The ball is driven down and its horizontal speed
                                    // raised to get it moving.
                                    float speedShortfall = (1f - (float)Math.Sqrt(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y));
                                    // Example: a horizontal speed of 0.6 gives a speedShortfall of
                                    // 0.4 and a factor of 0.87. Z drops by 0.87, and X and Y are
                                    // multiplied by 1.87.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z -= (1f * (1f - speedShortfall * 0.325f));
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X *= (1f + (1f - speedShortfall * 0.325f));
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y *= (1f + (1f - speedShortfall * 0.325f));
                                }
                                // horizontalSpeed is measured after the low-speed adjustments, so
                                // the floor test below sees their result.
                                float horizontalSpeed = (float)Math.Sqrt(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y);
                                // The horizontal speed floor is 1 + min(5,|f|)/8 for an unhit
                                // ball, or 2 + min(5,|f|)/4 after a shot. With |f| = 4 that is 1.5
                                // or 3.
                                float speedFloor = (battingAux.hit) ? (2f + Math.Min(5f, f.Length()) / 4f) : (1f + Math.Min(5f, f.Length()) / 8f);
                                if (horizontalSpeed < speedFloor)
                                {
                                    // X and Y are scaled by the same ratio, which keeps the
                                    // direction and lengthens only the horizontal part: a speed of
                                    // 1 against a floor of 1.5 is multiplied by 1.5. Z is left as
                                    // it is.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X *= speedFloor / horizontalSpeed;
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y *= speedFloor / horizontalSpeed;
                                }
                                // After a shot, a ball heading mostly toward +Y is slowed by
                                // 1/(1+|Vy|).
                                if (battingAux.hit && Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y > 0f && Math.Abs(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y) > Math.Abs(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X))
                                {
                                    // Example: Vy 2 with |Vx| under 2 divides the whole velocity
                                    // by 3.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Multiply(1f / (1f + Math.Abs(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y)));
                                }
                                // A rash batsman's shot carries the ball faster. Rash 0.6 gives
                                // x1.198.
                                if (battingAux.hit)
                                {
                                    float rashness = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].Rash;
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Multiply(1f + rashness * 0.33f);
                                }
                                // Leg or off is read from the exit X direction, and the rule is
                                // mirrored for left-handers.
                                if ((right && Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X >= 0f) ||
                                    (!right && Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X < 0f)
                                    )
                                {
                                    // For a right-hander, Vx of exactly 0 counts as leg. For a
                                    // left-hander it counts as off.
                                    this.Parent.InningStatistics[this.Parent.InningNumber].Batsman[this.Parent.Batsman[of].Name].LegBatPad += 1;
                                }
                                else
                                {
                                    this.Parent.InningStatistics[this.Parent.InningNumber].Batsman[this.Parent.Batsman[of].Name].OffBatPad += 1;
                                }
                                float oldZ = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z;
                                float oldY = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y;
                                Cricket.Utility.Maths.Vector3D oldV = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Copy();
                                bool willHitStump = false;
                                // For an unhit ball in line, a copy of the ball is stepped by its
                                // velocity, at most 100 steps, until it passes -PITCH_LENGTH/2 in
                                // Y. The stumps box used is X-4..X+6, Y+7..Y+11, height 7 or less.
                                if (INLINE && !battingAux.hit)
                                {
                                    int d = 0;
                                    List<Cricket.Utility.Maths.Vector3D> experiment = new List<Cricket.Utility.Maths.Vector3D>();
                                    // impact1 on the caller is written only on this unhit, in-line
                                    // path, and it holds the rewound frame-start point.
                                    caller.impact1 = copy.Copy();
                                    Cricket.Utility.Maths.Vector3D velo = oldV.Copy();
                                    Cricket.Main.GameObject.Ball copies = Cricket.Main.GameObject.Ball.Instance(this.Parent).Copy();
                                    d = 0;
                                    while (copies.Position.Y > 0 - Cricket.Main.GameObject.PitchDescription.PITCH_LENGTH / 2 && d < 100)
                                    {
                                        // Each projection step adds a whole velocity, not one
                                        // scaled by ms.
                                        copies.Position = copies.Position.Add(copies.Velocity.Multiply((1f)));
                                        d++;
                                        if ((copies.Position.X + 4f) < this.Parent.Stumps[0].Position.X || copies.Position.Y < this.Parent.Stumps[0].Position.Y + 7 || copies.Position.X > this.Parent.Stumps[0].Position.X + 6f || copies.Position.Y > this.Parent.Stumps[0].Position.Y + 11 || copies.Position.Z > 7f)
                                        {

                                        }
                                        else
                                        {
                                            willHitStump = true;
                                            break;
                                        }
                                        if (willHitStump)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // Exit speed is capped at a fraction of the speed at first
                                // contact: min(1, 0.4 + 0.3*|v0|/4 + 0.3*|z|/3). With |v0| = 4 and
                                // z = 0 the cap is 0.7*|v0|.
                                if (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() > battingAux.velocityAtPad.Length() * Math.Min(1f, 0.4f + 0.3f * battingAux.velocityAtPad.Length() / 4f + 0.3f * Math.Abs(z) / 3))
                                {
                                    // Further example: |v0| 4 and z 1 give a factor of 0.8, so any
                                    // exit speed above 3.2 is cut to 3.2. With z 0 the factor
                                    // first reaches 1 at |v0| 8.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Normalize().Multiply(battingAux.velocityAtPad.Length() * Math.Min(1f, 0.4f + 0.3f * battingAux.velocityAtPad.Length() / 4f + 0.3f * Math.Abs(z) / 3));
                                }
                                // If the maths above produced NaN, a small random velocity
                                // replaces it, always pointing downward in Z.
                                if (float.IsNaN(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y))
                                {
                                    // The replacement has X in -0.125..0.125, Y in 0..0.125 and Z
                                    // in -0.75..-0.25. Only the Y component is tested for NaN.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = new Cricket.Utility.Maths.Vector3D(-0.125f + (float)Cricket.Resources.Maths.Random.Rand.NextDouble() * 0.25f, (float)Cricket.Resources.Maths.Random.Rand.NextDouble() * 0.125f, -0.25f - (float)Cricket.Resources.Maths.Random.Rand.NextDouble() * 0.5f);
                                    if (GameInstance.VERBOSE)
                                    {
                                        GameInstance.NOPLn("ERROR");
                                    }
                                }
                                // A rising ball loses its upward component from its speed. It is
                                // then scaled by 1 + (1 - min(0.9, horizontal speed)), so slow
                                // balls gain up to about 2x.
                                if (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z > 0)
                                {
                                    // Example: speed 3 with Vz 1 is reduced to length 2, keeping
                                    // its direction.
                                    float speed = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length();
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Normalize().Multiply(speed - Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z);
                                    Cricket.Utility.Maths.Vector3D sbv = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity;
                                    // boost never drops below 0.1, so even a ball with horizontal
                                    // speed of 0.9 or more is scaled by 1.1. A horizontal speed of
                                    // 0.5 gives x1.5.
                                    float boost = (1f - (float)Math.Min(0.9f, Math.Sqrt(sbv.X * sbv.X + sbv.Y * sbv.Y)));
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X *= (1f + (boost));
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y *= (1f + (boost));
                                    // All three components take the same factor, so the direction
                                    // is kept.
                                    Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z *= (1f + (boost));
                                }
                                // X and Y are weighted by their share of |X| + |min(0,Y)|. X = 2,
                                // Y = -2 becomes 1, -1. Any positive Y ends up zero.
                                float vely = Math.Min(0f, Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y);
                                float velx = Math.Abs(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X);
                                float weightSum = Math.Abs(vely) + velx;
                                vely = vely / weightSum;
                                velx = velx / weightSum;
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X * Math.Abs(velx);
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y * Math.Abs(vely);
                                Cricket.Utility.Maths.Vector3D nv = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity;
                                if (Math.Sqrt(nv.X * nv.X + nv.Y * nv.Y) < 1.25)
                                {
                                    if (nv.Z < 0.1f)
                                    {
                                        nv.Z -= (float)(1.25f - Math.Sqrt(nv.X * nv.X + nv.Y * nv.Y));
                                    }
                                    else if (nv.Z >= 0.1f && nv.Z < 0.3f)
                                    {
                                        nv.Z -= (float)(1.25f - Math.Sqrt(nv.X * nv.X + nv.Y * nv.Y)) * nv.Z;
                                    }
                                }
                                else if (nv.Y > 0.1f)
                                {
                                    float realNv = (velocity.Length() * 0.5f);
                                    nv = nv.Normalize().Multiply(realNv);
                                }
                                if (GameInstance.VERBOSE)
                                {
                                    GameInstance.NOPLn("PAD HEIGHT: " + copy.Z.ToString());
                                }
                                if (GameInstance.VERBOSE)
                                {
                                    GameInstance.NOPLn("HIT PAD: " + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.ToString(false, false));
                                }
                                if (GameInstance.VERBOSE)
                                {
                                    GameInstance.NOPLn("INLINE: " + INLINE.ToString() + " HIT: " + battingAux.hit.ToString());
                                }
                                // The flight history and the fielding cache are rebuilt from the
                                // new velocity.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).history.Clear();
                                // The fielding cache is cleared after the final velocity is set,
                                // before the return or the continue.
                                fieldingAux.ClearCache();
                                // After a shot or on a free hit the method does not return. Spin
                                // is cleared and sampling continues, because hitPad is now set, a
                                // later sample can still strike the body in this same frame.
                                if (!battingAux.hit && !bowlingAux.isFreehit)
                                {
                                    // This is the only path in the method that returns true.
                                    return true;
                                }
                                // Spin is cleared again after the deflection, matching the clear
                                // done after the second Calculate call.
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).BackSpin = 0f;
                                Cricket.Main.GameObject.Ball.Instance(this.Parent).SideSpin = 0f;
                                // continue skips the body test for this sample only. The next
                                // sample recomputes its point from PreviousPosition and the step
                                // computed before the loop.
                                continue;
                            }
                        }

                        // HIT BODY
                        bbox = this.Parent.Batsman[of].GetBoundingBox("body");
                        // BAD starts true, but both hand branches overwrite it.
                        BAD = true;
                        if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].BattingHand == Cricket.Main.GameObject.PlayerDescription.HandType.Right)
                        {
                            // For a right-hander, the body X band starts as the raw body box
                            // edges.
                            start = bbox[0].X;
                            length = bbox[1].X;
                            if (copy.Z > 20f)
                            {
                                start = bapstart;
                                length = bapend;
                            }
                            if (battingAux.hit && !battingAux.edged && !battingAux.insideEdge && !battingAux.bottomEdged)
                            {
                                // Example for a right-hander after a clean shot: a body box of
                                // 10..30 narrows to 16..25.
                                length -= 5f;
                                start += 6f;
                            }

                            // With a narrow body box of 10..18, the clean-shot trim gives 16..13,
                            // which the swap turns into 13..16.
                            if (start > length)
                            {
                                float swap = start;
                                start = length;
                                length = swap;
                            }
                            // As in the pad test, the ball misses when it lies wholly outside the
                            // band in X or its bottom is above the body box's top.
                            BAD = ballStart > length || ballEnd < start + BL || ballbbox[0].Z > bbox[1].Z;
                        }
                        else
                        {
                            start = bbox[0].X;
                            length = bbox[1].X;
                            if (copy.Z > 20f)
                            {
                                start = bapstart;
                                length = bapend;
                            }
                            if (battingAux.hit && !battingAux.edged && !battingAux.insideEdge && !battingAux.bottomEdged)
                            {
                                // Mirrored for a left-hander: a body box of 10..30 narrows to
                                // 15..24.
                                start += 5f;
                                length -= 6f;
                            }

                            if (start > length)
                            {
                                float swap = start;
                                start = length;
                                length = swap;
                            }
                            BAD = ballStart > length + BR || ballEnd < start || ballbbox[0].Z > bbox[1].Z;
                        }

                        // A ball moving toward +Y is never taken as hitting the body.
                        if (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y > 0f)
                        {
                            BAD = true;
                        }
                        if (!BAD)
                        {
                            // Body contact needs Y overlap (trimmed 7.5 at the far end) and the
                            // top of the ball between heights 12 and 32.
                            if (ballbbox[0].Y <= bbox[1].Y - 7.5f && ballbbox[1].Y >= bbox[0].Y && ballbbox[1].Z <= 32f && ballbbox[1].Z >= 12f)
                            {
                                // A top edge counts only when the ball is still below 20.
                                if (!battingAux.topEdged || ballbbox[0].Z < 20f)
                                {
                                    // start and length return to the raw body box edges. Their
                                    // midpoint gives icenter's X and the reference for surf's X.
                                    start = bbox[0].X;
                                    length = bbox[1].X;
                                    if (Cricket.Main.GameObject.OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE)
                                    {
                                        // The P(BODY) figure is only printed. Contact has already
                                        // been decided by the box tests above.
                                        GameInstance.NOPLn("P(BODY): " + 0.1f * ((battingAux.insideOrBottomEdge) ? (0.1f * caller.ibeSkill) : (0.05f / ((Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y + 1f) * 2f) * (1f - Math.Min(Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this.Parent).Timing / 80f, 0.95f)))));
                                    }

                                    // At height 22.4 or more the blow is to the head. Sound,
                                    // animation, settledness, helmet-scaled injury and durability
                                    // all scale with speed. At speed 5, Durability[3] falls by 50
                                    // and headDamage rises by 0.3.
                                    if (copy.Z >= 22.4f)
                                    {
                                        // HIT BALL ON HEAD
                                        global::Utility.Input.SDL.PlaySound("hit_ball_helmet_01", (0.25f + 0.25f * (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f)));
                                        // The reaction animation is set on the batsman at the
                                        // Facing index, not on of.
                                        this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].RepeatAnimation = false;
                                        this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].State = Cricket.Main.GameObject.Player.PlayerState.Hitting;
                                        this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].SubState = Cricket.Main.GameObject.Player.PlayerSubState.HitHigh;
                                        // The argument shrinks as speed grows: speed 5 passes 0.2
                                        // and speed 2 passes 0.5.
                                        this.Parent.InningStatistics[this.Parent.InningNumber].Batsman[this.Parent.Batsman[of].Name].ReduceSettledness(1f / Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length());
                                        // InjuryHigh is divided by EffectHelmet(). At speed 5 with
                                        // a return of 2, it rises by 0.025.
                                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].InjuryHigh += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.05f / Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].EffectHelmet();
                                        // Injury rises by the same 0.01 per unit of speed over 5
                                        // as on the pad.
                                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].Injury += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.01f;
                                        // The cast to int truncates, so speed 4.99 takes 49 from
                                        // Durability[3] and speeds under 0.1 take nothing.
                                        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].Durability[3] -= (int)(50f * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f);
                                        this.Parent.InningStatistics[this.Parent.InningNumber].Batsman[this.Parent.Batsman[gameAux.ofacing].Name].ReduceSettledness(0f);
                                        this.Parent.InningStatistics[this.Parent.InningNumber].Batsman[this.Parent.Batsman[of].Name].headDamage += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.3f;
                                        // headDamage builds up over the innings. At speed 5 the
                                        // fourth blow (1.2) takes it past 1 and ends the innings
                                        // of the facing batsman.
                                        if (this.Parent.InningStatistics[this.Parent.InningNumber].Batsman[this.Parent.Batsman[of].Name].headDamage >= 1f)
                                        {
                                            // retiredStat describes the blow as a delivery result.
                                            // It is built even in practice, where it is not
                                            // pushed.
                                            BallStatistics retiredStat = new BallStatistics();
                                            retiredStat.BResult = BallStatistics.BatResult.None;
                                            retiredStat.SpeedOffBat = -1f;
                                            retiredStat.Batsman = this.Parent.Batsman[gameAux.ofacing].Name;
                                            // Batsman and Shot come from the gameAux.ofacing
                                            // batsman and from battingAux.sshot.
                                            retiredStat.Shot = battingAux.sshot;
                                            retiredStat.Intro = this.Parent.Bowler.Name + " to " + Cricket.Resources.Strings.Strings.Strip(this.Parent.Batsman[gameAux.ofacing].Name) + ":";
                                            // Result and Runs are assigned after this call, so
                                            // they end up with the values set below, whatever the
                                            // call left in them.
                                            gameAux.UpdateField(battingAux, fieldingAux, Cricket.Main.GameObject.Ball.Instance(this.Parent).Position, ref retiredStat);
                                            // In Beach mode the event is recorded as a Defend
                                            // costing 5 runs, not a retirement, and settledness
                                            // takes an extra cut.
                                            retiredStat.Result = (this.Parent.Mode == GameInstance.GameMode.Beach) ? BallStatistics.BallResult.Default : BallStatistics.BallResult.Wicket;
                                            // Beach mode records -5 runs, and every other mode
                                            // records 0.
                                            retiredStat.Runs = (this.Parent.Mode == GameInstance.GameMode.Beach) ? -5 : 0;
                                            if (retiredStat.Runs == -5)
                                            {
                                                this.Parent.InningStatistics[this.Parent.InningNumber].Batsman[this.Parent.Batsman[gameAux.ofacing].Name].ReduceSettledness(0.25f);
                                            }
                                            // ID names the batsman at the Facing index, while
                                            // Batsman and Intro use gameAux.ofacing.
                                            retiredStat.ID = this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].Name;
                                            // Aux joins the text "retired hurt" and the stripped
                                            // bowler name with a pipe.
                                            retiredStat.Aux = "retired hurt|" + Cricket.Resources.Strings.Strings.Strip(this.Parent.Bowler.Name);
                                            // Speed is the bowler's ActualSpeed, the same value
                                            // that the body-blow threshold of 115 reads.
                                            retiredStat.Speed = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(this.Parent).ActualSpeed;
                                            // The ball's position is dropped to Z 0 so that the
                                            // distance is measured on the ground.
                                            Cricket.Utility.Maths.Vector3D groundBall = Cricket.Main.GameObject.Ball.Instance(this.Parent).Position.Copy();
                                            groundBall.Z = 0f;
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Distance = gameAux.CalculateDistanceFromPitch(groundBall);
                                            // The fall-of-wicket state runs only outside practice.
                                            // The state stack is cleared first, so this delivery's
                                            // state is dropped.
                                            if (this.Parent.IsPracticing == GameInstance.PracticeMode.None)
                                            {
                                                battingAux.UpdateBatsmanStamina();
                                                // Before the state change, the facing batsman's
                                                // Power and the game's Fade are both reset to 0.
                                                this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].Power = 0f;
                                                this.Parent.Fade = 0f;
                                                gameAux.UpdateReplays();
                                                this.Parent.State.Clear();
                                                // caller is passed into the new state, so it still
                                                // holds this delivery's GameStateDeliver after the
                                                // stack is cleared.
                                                GameState fallOfWicket = new GameStateFallOfWicket(retiredStat, 0, caller);
                                                fallOfWicket.Parent = this.Parent;
                                                // Pushing the new state does not end this call. The
                                                // deflection below still runs, and the method
                                                // returns false afterwards.
                                                this.Parent.State.Push(fallOfWicket);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Mid-body and low-body blows take effect only when the
                                        // bowler's actual speed is over 115.
                                        if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(this.Parent).ActualSpeed > 115f)
                                        {
                                            // Volume is 0.25 plus a quarter of speed over 5, the
                                            // same formula as for the head blow, so speed 5 gives
                                            // 0.5.
                                            global::Utility.Input.SDL.PlaySound("hit_pad_01", (0.25f + 0.25f * (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f)));
                                            // A blow between heights 16 and 22.4 counts as
                                            // mid-body.
                                            if (copy.Z >= 16f)
                                            {
                                                // HIT BALL ON MID BODY
                                                this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].RepeatAnimation = false;
                                                // For a mid-body blow, settledness is reduced twice:
                                                // by 1/speed for of and by 0.9 for the
                                                // gameAux.ofacing batsman.
                                                this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].State = Cricket.Main.GameObject.Player.PlayerState.Hitting;
                                                this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].SubState = Cricket.Main.GameObject.Player.PlayerSubState.HitMid;
                                                this.Parent.InningStatistics[this.Parent.InningNumber].Batsman[this.Parent.Batsman[of].Name].ReduceSettledness(1f / Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length());
                                                // At speed 5, InjuryMid rises by 0.05 and Injury by
                                                // 0.01.
                                                Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].InjuryMid += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.05f;
                                                Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].Injury += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.01f;
                                                this.Parent.InningStatistics[this.Parent.InningNumber].Batsman[this.Parent.Batsman[gameAux.ofacing].Name].ReduceSettledness(0.9f);
                                            }
                                            else if ((ballbbox[0].X >= bbox[0].X && ballbbox[1].X <= bbox[1].X) &&
                                                ballbbox[0].Z <= bbox[1].Z)
                                            {
                                                // A low blow needs the ball box to lie fully inside
                                                // the body box's X span, with its bottom below the
                                                // box's top. A ball under 16 that fails this gets no
                                                // effect, though it is still deflected.
                                                this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].RepeatAnimation = false;
                                                this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].State = Cricket.Main.GameObject.Player.PlayerState.Hitting;
                                                this.Parent.Batsman[this.Parent.InningStatistics[this.Parent.InningNumber].Facing].SubState = Cricket.Main.GameObject.Player.PlayerSubState.HitLow;
                                                // InjuryLow is divided by EffectPads(), just as the
                                                // head case divides by EffectHelmet().
                                                Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].InjuryLow += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.05f / Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].EffectPads();
                                                Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].Injury += (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() / 5f) * 0.01f;
                                                // A low blow cuts settledness by 0.8 for the
                                                // gameAux.ofacing batsman, with no 1/speed cut.
                                                this.Parent.InningStatistics[this.Parent.InningNumber].Batsman[this.Parent.Batsman[gameAux.ofacing].Name].ReduceSettledness(0.8f);
                                            }
                                        }
                                    }

                                    //FIELDING CHECK TIME @ BAT
                                    {
                                        // The stored speed must exist here too, because the speed
                                        // cap below reads it.
                                        if (battingAux.velocityAtPad == null)
                                        {
                                            // The deflection below runs for every body contact,
                                            // including blows at 115 or slower that skipped the
                                            // effects above. After a shot with no earlier pad
                                            // strike, velocityAtPad is first set here, from the
                                            // incoming velocity.
                                            battingAux.velocityAtPad = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Copy();
                                        }
                                        fieldingAux.startField = -1;
                                        fieldingAux.fieldTime = fieldingAux.startField;

                                        // The ball is rewound and the replay trimmed as in the pad
                                        // branch, so the ball does not appear inside the body.
                                        copy = Cricket.Main.GameObject.Ball.Instance(this.Parent).PreviousPosition.Copy();
                                        // Position becomes the frame-start point, as in the pad
                                        // branch.
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Position = copy.Copy();
                                        while (Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay.Count > 0 &&
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay[Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay.Count - 1] != null &&
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay[Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay.Count - 1].Position.Y < copy.Y)
                                        {
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay.RemoveAt(Cricket.Main.GameObject.Ball.Instance(this.Parent).Replay.Count - 1);
                                        }
                                        // update is set for every body strike, with no inside-edge
                                        // check.
                                        fieldingAux.update = true;
                                        fieldingAux.firstFieldCheckTime = DateTime.Now.AddMilliseconds(0);

                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).ClearTrail();
                                        // timeAtHit is taken from the clock here, as on the pad.
                                        caller.timeAtHit = DateTime.Now.AddMilliseconds(0);

                                        // hitBody, like hitPad, makes the entry test fail on later
                                        // calls while it stays set.
                                        battingAux.hitBody = true;
                                        // State becomes Hit as on the pad, but no Calculate call
                                        // follows in this branch.
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).State = Cricket.Main.GameObject.Ball.BallState.Hit;

                                        // aggressiveness is restored from caller.oldAggro, as on
                                        // the pad.
                                        battingAux.aggressiveness = caller.oldAggro;
                                        this.Parent.WicketKeeper.ForceStop();
                                        this.Parent.Bowler.ForceStop();
                                        fieldingAux.keeperAtStumps = false;
                                        fieldingAux.bowlerAtStumps = false;
                                        fieldingAux.keeperToStumps = false;
                                        fieldingAux.bowlerToStumps = false;
                                        bowlingAux.isWide = false;
                                        fieldingAux.nominated = -1;
                                        fieldingAux.boundaryNominated = -1;
                                        fieldingAux.lastNominated = -1;
                                        for (int fielderIndex = 0; fielderIndex < this.Parent.Fielders; fielderIndex++)
                                        {
                                            if (this.Parent.Fielder[fielderIndex].Moving)
                                            {
                                                this.Parent.Fielder[fielderIndex].Stop();
                                            }
                                        }
                                        // After ForceStop, Stop is called again only if the bowler
                                        // or keeper is still flagged as Moving.
                                        if (this.Parent.Bowler.Moving)
                                        {
                                            this.Parent.Bowler.Stop();
                                        }
                                        if (this.Parent.WicketKeeper.Moving)
                                        {
                                            this.Parent.WicketKeeper.Stop();
                                        }
                                        caller.percent = 0f;

                                        bool right = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[this.Parent.Batsman[of].Name].BattingHand == Cricket.Main.GameObject.PlayerDescription.HandType.Right;
                                        Cricket.Utility.Maths.Vector3D bodyVel = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Copy();
                                        Cricket.Utility.Maths.Vector3D surf = null;

                                        // rspeed starts as the incoming speed, before any change
                                        // in this branch.
                                        float rspeed = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length();
                                        float batX = facing.X - (right ? 0 : 16);
                                        // surf's X term is half the offset from the body centre.
                                        // Its Y term is the offset from the body's mid-Y less 4,
                                        // divided by 10, and its Z term is the height above 20
                                        // divided by 8. Here it only chooses how much speed is
                                        // kept, because its weight in the blend is 0.
                                        surf = new Cricket.Utility.Maths.Vector3D(((ballStart + ballEnd) / 2f - (start + length) / 2f) / 2f, (((ballbbox[0].Y + ballbbox[1].Y) / 2f - ((bbox[0].Y + bbox[1].Y - 8f) / 2f)) / 10f), (copy.Z - 20f) / 8f).Normalize().Multiply(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length());
                                        // After a shot, or when the deflection mostly points back
                                        // down -Y, 75% of the speed is kept. Otherwise 50% is
                                        // kept.
                                        if (battingAux.hit || (surf.Y < 0f && Math.Abs(surf.Y) > Math.Abs(surf.X)))
                                        {
                                            // Speed 4 keeps 3 here, or 2 on the other branch.
                                            rspeed = rspeed * 0.75f;
                                        }
                                        else
                                        {
                                            rspeed = rspeed * 0.5f;
                                        }
                                        // The weights are 0.75 toward the intercept, 0 for surf
                                        // and 0.25 for the incoming direction.
                                        float intercept = 0.75f;
                                        float surface = 0f;
                                        float trajectory = 0.25f;
                                        // brays is the whole-batsman box, not the body box, and it
                                        // sets icenter's Y and height.
                                        Cricket.Utility.Maths.Vector3D[] brays = this.Parent.Batsman[of].GetBoundingBox();

                                        // ballCentre is the centre of the ball box at the touching
                                        // sample, not at the rewound point.
                                        Cricket.Utility.Maths.Vector3D ballCentre = new Cricket.Utility.Maths.Vector3D((ballbbox[0].X + ballbbox[1].X) / 2f, (ballbbox[0].Y + ballbbox[1].Y) / 2f, (ballbbox[0].Z + ballbbox[1].Z) / 2f);
                                        // The body pivot point sits a quarter of the way along the
                                        // box in Y and at three quarters of its height.
                                        Cricket.Utility.Maths.Vector3D icenter = new Cricket.Utility.Maths.Vector3D((start + length) / 2f, (brays[0].Y + (brays[1].Y - brays[0].Y) * 0.25f), brays[1].Z * 0.75f);
                                        // Each term is normalised before weighting, so the 0.75
                                        // and 0.25 weights hold as given. In the pad branch the
                                        // trajectory term keeps its magnitude instead.
                                        Cricket.Utility.Maths.Vector3D interceptDirection = ballCentre.Sub(icenter).Normalize().Multiply(intercept);
                                        Cricket.Utility.Maths.Vector3D surfaceDirection = surf.Copy().Normalize().Multiply(surface);
                                        Cricket.Utility.Maths.Vector3D trajectoryDirection = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Copy().Normalize().Multiply(trajectory);
                                        if (Cricket.Main.GameObject.OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE)
                                        {
                                            GameInstance.NOPLn("RATIO: " + rspeed.ToString());
                                        }
                                        // Syy and velP hold the incoming Y and velocity before
                                        // Velocity is replaced. velP feeds the floors, the scale
                                        // and the sign tests below.
                                        float Syy = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y;
                                        Cricket.Utility.Maths.Vector3D velP = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Copy();
                                        // The blend is normalised and given length rspeed, the
                                        // speed kept above.
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = interceptDirection.Add(surfaceDirection).Add(trajectoryDirection).Normalize().Multiply(rspeed);
                                        if (Syy > 0f)
                                        {
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y = Math.Abs(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y);
                                        }
                                        // The body floor reads velP, the incoming velocity, where
                                        // the pad floor reads f.
                                        float horizontalSpeed = (float)Math.Sqrt(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y);
                                        // The floor is 1 + |v|/8 for an unhit ball, or 2 + |v|/4
                                        // after a shot. The horizontalSpeed > 0 test avoids dividing by zero.
                                        float speedFloor = (battingAux.hit) ? (2f + velP.Length() / 4f) : (1f + velP.Length() / 8f);
                                        // Example: |v| 4 gives a floor of 1.5 for an unhit ball,
                                        // or 3 after a shot, so a horizontal speed of 1 is scaled
                                        // by 1.5 or by 3.
                                        if (horizontalSpeed < speedFloor && horizontalSpeed > 0)
                                        {
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X *= speedFloor / horizontalSpeed;
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y *= speedFloor / horizontalSpeed;
                                        }
                                        if (battingAux.hit && Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() < 1f)
                                        {
                                            // Dividing by 0.3 multiplies X by about 3.33. Z drops
                                            // by 0.5 here, against 0.3 on the pad.
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X /= (0.3f);
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z -= 0.5f;
                                        }
                                        // z here is measured from the centre of caller.boundLeft
                                        // and caller.boundRight, not from the body box.
                                        float faster = Math.Min(1f, copy.Z / 50f);
                                        // Example: boundLeft 10 and boundRight 20 give a centre of
                                        // 15, so a ball centred at 17 has z = 2.
                                        z = ((ballStart + ballEnd) / 2f - ((caller.boundLeft + caller.boundRight) / 2f));
                                        // A ball striking low on the body is pushed further in Y,
                                        // by the gap to the body's mid-Y divided by 5.
                                        float lowStrikePush = (((bbox[0].Y + bbox[1].Y) / 2f - ballbbox[1].Y)) / 5f;
                                        // Example: a body mid-Y of 40 and a ball top Y of 30 add 2
                                        // to Vy. A ball whose top lies beyond the mid-Y subtracts
                                        // instead.
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y += lowStrikePush;
                                        // The width here comes from the body box, not from the
                                        // bounds used for z. A body 20 wide with z = 2 gives
                                        // sideFactor 0.2, so Vy drops by 0.6 when X keeps its
                                        // incoming sign, or by 0.2 when it flips.
                                        float sideFactor = (Math.Abs(z) / (bbox[1].X - bbox[0].X)) * 2f;
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y -= sideFactor * (Math.Sign(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X) == Math.Sign(velP.X) ? 3 : 1);
                                        // X takes the offset here and again after the speed scale
                                        // below, so z = 2 adds 2 twice, and only the first
                                        // addition is scaled.
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X += z;
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z += (Math.Abs(z) / 6f);
                                        // Lift starts above height 14 here, against 4 on the pad,
                                        // so an impact at 25 adds 0.5.
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z += Math.Max(0, copy.Z - 14f) / 22f;
                                        // The overall scale is 0.45 + |v|/10, so speed 4 gives
                                        // 0.85.
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Multiply(0.45f + velP.Length() / 10f);
                                        if (Math.Sign(z) != 0)
                                        {
                                            // This second addition of z comes after the scale, so
                                            // it is not reduced.
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X += z;
                                        }
                                        if (Math.Sign(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X) == Math.Sign(velP.X))
                                        {
                                            // velP.X is the unboosted incoming X, so Vx 0.5 scales
                                            // the velocity by 1.5.
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Multiply(1f + Math.Abs(velP.X));
                                        }
                                        float speedShortfall;
                                        if (battingAux.hit && (float)Math.Sqrt(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y) < 1f)
                                        {
                                            // Example: a horizontal speed of 0.6 gives a shortfall
                                            // of 0.4 and a factor of 0.8, so Z drops by 0.8 and X
                                            // and Y grow by 1.8. The pad branch uses 0.325 where
                                            // this uses 0.5.
                                            speedShortfall = (1f - (float)Math.Sqrt(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y));
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z -= (1f * (1f - speedShortfall * 0.5f));
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X *= (1f + (1f - speedShortfall * 0.5f));
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y *= (1f + (1f - speedShortfall * 0.5f));
                                        }
                                        // Lift off the body is capped at 1.25.
                                        if (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z > 1.25f)
                                        {
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z = 1.25f;
                                        }
                                        float horizontalSpeedNow = (float)Math.Sqrt(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y * Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y);
                                        // This floor applies the after-shot formula to every body
                                        // strike, hit or not. With |v| 4, horizontal speed is
                                        // raised to at least 3.
                                        float shotSpeedFloor = (2f + velP.Length() / 4f);
                                        if (horizontalSpeedNow < shotSpeedFloor && horizontalSpeedNow > 0)
                                        {
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X *= shotSpeedFloor / horizontalSpeedNow;
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y *= shotSpeedFloor / horizontalSpeedNow;
                                        }
                                        if (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z > 0)
                                        {
                                            float speed = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length();
                                            // As on the pad, a rising ball loses its upward
                                            // component from its speed, but no boost follows here.
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Normalize().Multiply(speed - Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Z);
                                        }
                                        // The trigger test divides |z| by 15 while the applied cap
                                        // divides it by 3. A ball can therefore pass the test and
                                        // still receive a cap above its current speed.
                                        if (Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Length() > battingAux.velocityAtPad.Length() * Math.Min(1f, 0.4f + 0.3f * battingAux.velocityAtPad.Length() / 5f + 0.3f * Math.Abs(z) / 15))
                                        {
                                            // Example: |v0| 5 and z 0 give a factor of 0.7 in both
                                            // the test and the cap, so an exit speed above 3.5 is
                                            // cut to 3.5.
                                            Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Normalize().Multiply(battingAux.velocityAtPad.Length() * Math.Min(1f, 0.4f + 0.3f * battingAux.velocityAtPad.Length() / 5f + 0.3f * Math.Abs(z) / 3));
                                        }
                                        // This is the same X/Y share weighting as on the pad; any
                                        // positive Y ends up zero.
                                        float vely = Math.Min(0f, Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y);
                                        float velx = Math.Abs(Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X);
                                        float sum = Math.Abs(vely) + velx;
                                        vely = vely / sum;
                                        velx = velx / sum;
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.X * Math.Abs(velx);
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y = Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.Y * Math.Abs(vely);
                                        // No Calculate call follows in this branch. History, the
                                        // fielding cache and Solid are reset only after the final
                                        // velocity is in place.
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).history.Clear();
                                        fieldingAux.ClearCache();
                                        Cricket.Main.GameObject.Ball.Instance(this.Parent).Solid = false;
                                        if (Cricket.Main.GameObject.OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE)
                                        {
                                            GameInstance.NOPLn("HIT BODY: " + Cricket.Main.GameObject.Ball.Instance(this.Parent).Velocity.ToString(false, false));
                                        }
                                        // A body strike always returns false, so no appeal outcome
                                        // depends on it.
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when the ball is not in play, hitPad or hitBody is already set, the hand is
            // neither Right nor Left, or no sample touches. It is also reached when a pad strike
            // after a shot or on a free hit is not followed by a body strike.
            return false;
        }
    }
}
