/*
 * Tracks the batting side's state during a delivery and decides how the batsmen react to it.
 * Public flags such as running, runningBack, forceRun and faint are set here and by other game
 * classes, and each decision method reads them together with the shared GameInstance, Ball, Pitch
 * and player descriptions. GetSettled and IsValidHit shape whether and how a shot connects,
 * GetFaintProb and CheckFaint judge a caught faint, and GetToRunDistance feeds the running logic.
 * TakeRun consults WillRunBack before accepting a run, and CheckRunBack, for a CPU batting side,
 * calls WillRunBack and then RunBack to turn both batsmen around.
 */
using System;
using System.Collections.Generic;
using Cricket.Utility.Maths;
using Cricket.Main.GameObject;
using Cricket.Resources.Maths;
using Resources.Models;
using Random = Cricket.Resources.Maths.Random;

namespace Cricket.Main.Auxiliary {
	/// <summary>
	/// Holds one GameInstance's batting state; an instance is tied to the GameInstance and GameAux
	/// given to the constructor and reads their batsmen, fielders and innings statistics on every
	/// call.
	/// </summary>
	public class BattingAux {

		/// <summary>
		/// Cap on how many swept bat boxes AddBattingBoundingBox keeps; once it is exceeded the
		/// oldest entries are dropped, so only the newest ten remain.
		/// </summary>
		public static int MAX_BAT_BOUNDS = 10;

		public GameInstance Parent;
		public GameAux Game;

		public string battingAid;
		/// <summary>
		/// Animation names that IsShot accepts; a name matches only if String.CompareTo returns 0
		/// for it, so case or spelling variants are rejected.
		/// </summary>
		private string[] KNOWN_SHOTS = new string[] { "defense_back", "drive_off", "drive_straight", "drive_on", "drive_off_back", "drive_straight_back", "drive_on_back", "cut", "upper_cut", "late_cut", "square_drive", "defense_front", "pull", "hook", "sweep", "reverse_sweep", "leg_glance" };

		public bool run;
		public int runs;

		public bool didRun;
		public bool running;
		public DateTime runStart = DateTime.Now;
		/// <summary>
		/// Raised by CheckRunBack for the span of its check and cleared again both there and inside
		/// WillRunBack.
		/// </summary>
		public bool checkRunBack = true;
		public bool forceRun;
		public bool forceRunBack;
		public bool runningBack;
		public bool ranBack;
		public string shot = "";
		public string sshot = "";
		public float offBat;
		public float aggressiveness;
		public bool faint;
		/// <summary>
		/// Together with hitVec, compared in GetFaintProb; only their X and Z components count.
		/// </summary>
		public Vector3D faintVec;
		public Vector3D hitVec;
		/// <summary>
		/// Used by IsValidHit for defensive animations: the X window starts DEFENSE_LEFT_BORDER to
		/// one side of the batsman and is DEFENSE_RIGHT_BORDER wide.
		/// </summary>
		public static int DEFENSE_LEFT_BORDER = 4;
		public static int DEFENSE_RIGHT_BORDER = 10;
		public bool edged;
		public float edgeAmount;
		public float probFaintEdge;
		public bool insideOrBottomEdge;
		public bool bottomEdged;
		public bool leadingEdge;
		public bool topEdged;
		public bool insideEdge;
		public float insideMag;

		public float expectedZ = -1f;
		public bool hit;
		public bool hitPad;
		public bool didHit;
		public bool hitBody;
		public bool hitBatsman;
		public bool backFoot;
		public bool playedShot;
		public bool noShotOffered;
		/// <summary>
		/// Each entry is a two-corner box (min, max) copied in by AddBattingBoundingBox;
		/// UpdateBattingBoundingBox reads only their X values.
		/// </summary>
		public List<Vector3D[]> sweptBatBound = new List<Vector3D[]>();
		public List<string> hitEvent = new List<string>();
		public bool noBounceBeforePad;
		public Vector3D velocityAtPad;
		public int locked;
		public bool back;
		public bool picked;
		public bool selectShot;
		/// <summary>
		/// Filled and returned by GetToRunDistance when it is not called from scratch, so every
		/// caller receives this same array and sees it change on the next call.
		/// </summary>
		public float[] runDistance = new float[2];
		/// <summary>
		/// Fallback point for GetBallCollisionPoint when the ball has no HitPosition.
		/// </summary>
		public Vector3D hitPadAt;
		public bool tookRun;
		public bool close;
		/// <summary>
		/// Timestamp that throttles the later part of WillRunBack; it starts at construction time,
		/// so those checks also wait EXPECTED_RUNBACK_DELAY after the object is created.
		/// </summary>
		public DateTime lastCheckRunback = DateTime.Now;

		/// <summary>
		/// Milliseconds that must pass between two full run-back evaluations in WillRunBack.
		/// </summary>
		public int EXPECTED_RUNBACK_DELAY = 4000;

		/// <summary>
		/// Added to keeper and fielder arrival times in WillRunBack in every mode except Test,
		/// after scaling by the fastest batsman's SpeedAdjust.
		/// </summary>
		public static float ODI_BUFFER = 80f;

		/// <summary>
		/// Test-mode counterpart of ODI_BUFFER; the smaller value makes a turn-back slightly more
		/// likely in Test matches.
		/// </summary>
		public static float TEST_BUFFER = 70f;

		public BattingAux(GameInstance _parent, GameAux _game) {
			this.Parent = _parent;
			this.Game = _game;
		}

		/// <summary>
		/// Linear scan over KNOWN_SHOTS; returns true on the first exact match and false when the
		/// list is exhausted.
		/// </summary>
		public bool IsShot(String anim) {

			for(int i=0;i<KNOWN_SHOTS.Length;i++) {
				if(KNOWN_SHOTS[i].CompareTo(anim) == 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns how settled a batsman is, from 0 to 1, for the given index or, with -1, the
		/// facing batsman. It blends pitch bowling help, the batsman's recorded shot probabilities
		/// against each bowler, strike rate, timing, difficulty level, bowler skill, overs used and
		/// ball wear into a number of balls needed to settle, compares that with balls faced, adds
		/// mode and ball bonuses, then lets the batsman's "calc_settled" trait adjust the result.
		/// </summary>
		public float GetSettled(int index=-1) {
			float bowlingSuitability = 0f;

			bowlingSuitability += Pitch.Instance(this.Parent).Description.Spin;
			bowlingSuitability += Pitch.Instance(this.Parent).Description.Seam;
			bowlingSuitability += Pitch.Instance(this.Parent).Description.Swing;

			// Average of spin, seam and swing; it later scales settleBalls, so a pitch offering
			// less to bowlers shortens the settling period.
			bowlingSuitability /= 3f;

			int facing = index==-1?this.Game.GetFacingBatsman():index;

			BatsmanStatistics bs = Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[facing].Name];
			float prob = 0f;
			float pCount = 0f;
		
			// For each bowler, average only the non-negative shot probabilities; bowlers with none
			// are left out, and prob stays 0 if no bowler qualifies.
			foreach(string o in Parent.InningStatistics[Parent.InningNumber].BowlingOrder) {
				float pr = 0f;
				float c = 0f;

				foreach(String s in ShotDescriptionManager.Instance.ShotList.Keys) {
					float p = bs.GetShotProbability(o, s);

					if(p >= 0) {
						pr += p;
						c++;
					}
				}

				if(c > 0) {
					pr /= c;

					prob += pr;
					pCount++;
				}
			}

			if(pCount > 0) {
				prob /= pCount;
			}

			// Strike rate above or below 100 is clamped to 30 either way and scaled to -1..1; for
			// example a default strike rate of 115 gives 15, then 0.5.
			float aggressiveFactor = PlayerDescriptionManager.Instance.List[Parent.Batsman[facing].Name].DefaultStrikeRate(Parent.Mode) - 100f;

			if(aggressiveFactor < -30f)
				aggressiveFactor = -30f;

			if(aggressiveFactor > 30)
				aggressiveFactor = 30;

			aggressiveFactor /= 30;

			float timing = (PlayerDescriptionManager.Instance.List[Parent.Batsman[facing].Name].Timing / 100f);
			timing = Math.Min(timing, 0.95f);

			float tempTiming = timing;

			// prog is 4 for a CPU batting side; for a human side it is (4 - level) / 2, so level 2
			// gives 1.
			float prog = 4f;

			if(!TeamManager.Instance.IsCPUBatting(this.Parent)) {
				prog = 4f-this.Game.GetLevel();
				prog /= 2f;
			}

			float settledFactor = 1f;

			// Outside Test matches the settling period shrinks as overs are used, down to half at
			// the final over; 10 of 20 overs gives 1 - 0.25 = 0.75.
			if(this.Parent.Mode != GameInstance.GameMode.Test)
				settledFactor = 1f - ((float)this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count / (float)this.Parent.MaximumOvers)*0.5f;

			// The cast truncates toward zero, so the factor is 1 only when the level differs from
			// 2 by at least 2 (for example levels 0 and 4) and 0 for levels 1 to 3, which zeroes
			// timing from here on.
			timing *= (int)Math.Abs((2f-this.Game.GetLevel())/2f);

			float bowlerSkill = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(this.Parent).Skill / 100f;
			// Base count for the remaining modes; Test and OneDay below use larger weights.
			// Example for a CPU side (prog 4), timing 0, bowler skill 0.5 and aggressiveFactor
			// 0.5: 0 + 12 * 2.5 - 2 = 28 balls.
			float settleBalls = ((4f-prog)*2f)+((12f*(((2f-timing)+bowlerSkill))))-(aggressiveFactor * prog);

			if(this.Parent.Mode == GameInstance.GameMode.Test) {
				settleBalls = ((4f-prog)*8f)+((28f*(((2f-timing)+bowlerSkill))))-(aggressiveFactor * prog);
			} else if(this.Parent.Mode == GameInstance.GameMode.OneDay) {
				settleBalls = ((4f-prog)*4f)+((20f*(((2f-timing)+bowlerSkill))))-(aggressiveFactor * prog);
			}

			settleBalls *= bowlingSuitability;
			settleBalls *= settledFactor;

			// Progress is balls faced over settleBalls, capped at 1, turned into a percentage,
			// scaled by prob and truncated; with 14 of 28 balls and prob 0.6 this gives 30, which
			// becomes 0.3 and then 0.24 after the 0.8 factor.
			int sMaxPerc = (int)(prob*Math.Max(0f, Math.Min(1f, bs.Balls / settleBalls) * 100f));

			float settled = sMaxPerc/100f;
			settled *= 0.8f;

			// Short-format modes get a flat bonus, capped at 1: 0.1 for Beach, Slog and
			// HongKongSixes, 0.05 for T20, 0.0125 for OneDay, Pro40 and Pro45.
			if(this.Parent.Mode == GameInstance.GameMode.Beach || this.Parent.Mode == GameInstance.GameMode.Slog || this.Parent.Mode == GameInstance.GameMode.HongKongSixes) {
				settled = Math.Min(1f, settled + (0.1f));
			} else if(this.Parent.Mode == GameInstance.GameMode.T20) {
				settled = Math.Min(1f, settled + (0.05f));
			} else if(this.Parent.Mode == GameInstance.GameMode.OneDay || this.Parent.Mode == GameInstance.GameMode.Pro40 || this.Parent.Mode == GameInstance.GameMode.Pro45) {
				settled = Math.Min(1f, settled + (0.0125f));
			}

			// The wear value is multiplied by 1000, truncated and divided by 100, so damagePerc is
			// ten times the raw value; a raw 0.05 becomes 50 and then 0.5.
			int damage = (int)(Ball.Instance(this.Parent).GetDamage(this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count, this.Parent.Mode, this.Parent)*1000);
			float damagePerc = damage/100f;

			settled += 0.1f + (0.1f * ((1f-damagePerc) * timing * 0.2f));
			settled = Math.Min(1f, settled);

			float ttd = settled;

			PlayerDescription pd = PlayerDescriptionManager.Instance.List[Parent.Batsman[facing].Name];

			// The facing batsman's script is prepared, then the other batter of the pair (Batter1
			// is checked first) is prepared before the trait is applied.
			pd.PrepareScript();

			if(Parent.InningStatistics[Parent.InningNumber].Batter1 != Parent.Batsman[facing].Name) {
				PlayerDescription.PrepareOthers(new string[] { Parent.InningStatistics[Parent.InningNumber].Batter1 });
			} else if(Parent.InningStatistics[Parent.InningNumber].Batter2 != Parent.Batsman[facing].Name) {
				PlayerDescription.PrepareOthers(new string[] { Parent.InningStatistics[Parent.InningNumber].Batter2 });
			}
					
			// The trait's output becomes the returned value, so a trait can override the whole
			// calculation above.
			ttd = pd.ApplyTrait(ttd, "calc_settled");

			settled = ttd;

			ttd *= tempTiming;

			return settled;
		}

		/// <summary>
		/// Returns 0 unless a faint is flagged and hitVec is set. Otherwise the score starts at 1
		/// and falls by ten times the horizontal X/Z gap between hitVec and faintVec, scaled up by
		/// bowler skill, then adds the innings appeals ratio; a gap of 0.05 with skill 0.6 gives 1
		/// - 0.5 * 1.6 = 0.2 before that ratio.
		/// </summary>
		public float GetFaintProb() {
			float ffactor = 0f;

			if(faint && hitVec != null) {
				float bskill = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Skill / 100f;
				Vector3D diff = hitVec.Sub(faintVec);

				float len = (float)Math.Sqrt(diff.X * diff.X + diff.Z * diff.Z);

				ffactor = 1f-(len * 10f)*(1f + bskill);

				ffactor += this.Parent.InningStatistics[this.Parent.InningNumber].GetAppealsRatio();
			}

			return ffactor;
		}
		
		/// <summary>
		/// True only when the fielding side recorded a catch, the faint flag is set and a random
		/// draw exceeds GetFaintProb, so a higher score makes this outcome less likely.
		/// </summary>
		public bool CheckFaint(FieldingAux fieldingAI) {
			float faint = GetFaintProb();

			return fieldingAI.wasCaught && this.faint && (Random.Rand.NextDouble() > faint);
		}

		public void AddBattingHitEvent(string text) {
			hitEvent.Add(text);
		}

		/// <summary>
		/// Stores the first two corners of the given box and then trims from the front until at
		/// most MAX_BAT_BOUNDS boxes remain.
		/// </summary>
		public void AddBattingBoundingBox(Vector3D[] bbox) {
			sweptBatBound.Add(new Vector3D[] { bbox[0].Copy(),bbox[1].Copy() });

			while(sweptBatBound.Count > MAX_BAT_BOUNDS) {
				sweptBatBound.RemoveAt(0);
			}
		}

		/// <summary>
		/// Widens batBound in place along X only, so it spans every stored swept box; Y and Z are
		/// left alone, and an empty history leaves it unchanged.
		/// </summary>
		public void UpdateBattingBoundingBox(Vector3D[] batBound) {
			for(int i=0;i<sweptBatBound.Count;i++) {
				batBound[0].X = Math.Min(batBound[0].X, sweptBatBound[i][0].X);
				batBound[1].X = Math.Max(batBound[1].X, sweptBatBound[i][1].X);
			}
		}

		/// <summary>
		/// Tests whether the ball's current position lies inside a hit box built around the facing
		/// batsman from the current shot's description. X, Y and Z are checked in turn, X and Y on
		/// truncated integer values; the box is mirrored for left-handers and its height is scaled
		/// by the batsman's height.
		/// </summary>
		public bool IsValidHit() {
			AnimatedModel anim = ModelCache.FetchModel("batsman");

			int facing = this.Game.GetFacingBatsman();

			float skillH = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing / 80f;
			float skillT = Cricket.Main.GameObject.PlayerDescriptionManager.Instance.List[Parent.Batsman[facing].Name].Timing / 100f;

			float startx = ShotDescriptionManager.Instance.ShotList[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation].MinX;
			float minheight = ShotDescriptionManager.Instance.ShotList[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation].MinHeight;
			float maxheight = ShotDescriptionManager.Instance.ShotList[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation].MaxHeight;
			// The shot width is randomized between half and more than full size. Example: Width
			// 20, Rand 0.5, timing 0.8 and ball speed 0.5 (clamped factor 1.5) give 20 * (0.5 +
			// 0.25 * 0.8 * 1.5) = 16.
			float width = ShotDescriptionManager.Instance.ShotList[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation].Width * (0.50f + (InningStatistics.Rand * 0.5f) * skillT * Math.Min(1.75f, Math.Max(1f, 2f - Ball.Instance(this.Parent).Velocity.Length())));

			float minlngx = ShotDescriptionManager.Instance.ShotList[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation].MinX;

			float pheight = PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Height;
			// Reference height the shot heights are scaled against: a batsman of height 36 scales
			// them by 1 + 4/32 = 1.125.
			float aheight = 32f;

			ShotDescription ss = ShotDescriptionManager.Instance.ShotList[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation];

			float minx = 0;
			float maxx = 0;

			bool rh = PlayerDescriptionManager.Instance.List[Parent.Batsman[facing].Name].BattingHand == PlayerDescription.HandType.Right;

			Vector3D bp = Parent.Batsman[facing].Position.Copy();

			bp.Z = PlayerDescriptionManager.Instance.List[Parent.Batsman[facing].Name].Height / 2;

			Vector3D sd = ss.Direction.Copy();

			Vector3D bballPos = Ball.Instance(Parent).Position.Copy();
			Vector3D bballVel = Ball.Instance(Parent).Velocity.Copy();

			// Defensive shots use fixed borders: a right-hander covers -4..6 from the batsman, a
			// left-hander -6..4.
			if(Parent.Batsman[facing].Animation.StartsWith("defense")) {
				if(rh) {
					minx = - DEFENSE_LEFT_BORDER;
					maxx = minx + DEFENSE_RIGHT_BORDER;
				} else {
					maxx = DEFENSE_LEFT_BORDER;
					minx = maxx - DEFENSE_RIGHT_BORDER;
				}
			} else {
				// Non-defensive shots start at MinX and extend by the randomized width;
				// left-handers use the negated range.
				if(rh) {
					minx = startx;
					maxx = startx + width;
				} else {
					maxx = -startx;
					minx = -startx - width;
				}
			}

			// Guarantees minx <= maxx for the range test below, whatever signs MinX and width
			// have.
			if(minx>maxx) {
				float t = minx;
				minx = maxx;
				maxx = t;
			}

			if((int)bballPos.X >= (int)(bp.X + minx) && (int)bballPos.X <= (int)(bp.X + maxx)) {
				// The Y window starts at the batsman's Y plus his height minus 12 for
				// non-defensive shots whose direction has positive Y, or minus 16 otherwise, and
				// ends 32 past his Y plus up to 4 more for weaker timing.
				if((int)bballPos.Y >= (int)Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Position.Y + PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Height - (!Parent.Batsman[facing].Animation.StartsWith("defense") && sd.Y > 0 ? 12:16) &&
					(int)bballPos.Y <= (int)(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Position.Y + aheight + (4 * (1f-skillT)))) {

					// Shot heights are scaled by the batsman's height relative to 32 and loosened
					// by 1 on each side.
					if(((bballPos.Z >= (minheight * (1f+((pheight-aheight)/aheight))) -1) &&
						(bballPos.Z <= (maxheight * (1f+((pheight-aheight)/aheight))) +1)))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Picks the ball's recorded HitPosition first, then existingPoint, then the facing
		/// batsman's position, and returns that object itself rather than a copy.
		/// </summary>
		public Vector3D GetBallCollisionPoint(Vector3D existingPoint) {
			int facing = this.Game.GetFacingBatsman();

			Vector3D point = null;

			if(Ball.Instance(this.Parent).HitPosition != null) {
				point = Ball.Instance(this.Parent).HitPosition;
			} else if(existingPoint != null) {
				point = existingPoint;
			} else {
				point = this.Parent.Batsman[facing].Position;
			}

			return point;
		}

		/// <summary>
		/// Reciprocal of the larger SpeedAdjust of the two batsmen; dividing a buffer by it
		/// multiplies the buffer by that value, so 80 with SpeedAdjust 1.25 becomes 100.
		/// </summary>
		public float CalculateSpeedAdjustmentForFastestBatsman() {
			return 1f/Math.Max(PlayerDescriptionManager.Instance.List[this.Parent.Batsman[0].Name].SpeedAdjust, PlayerDescriptionManager.Instance.List[this.Parent.Batsman[1].Name].SpeedAdjust);
		}

		public float[] GetToRunDistance(bool fromScratch=false) {
			float batsman0Distance = 0f;
			float batsman1Distance = 0f;

			// From scratch, the batsman with the larger Y is measured to the lower crease and the
			// other to the upper one, then 24 is taken off each; this path does not write
			// runDistance.
			if(fromScratch) {
				float startY = 0 + 24;

				if(this.Parent.Batsman[0].Position.Y > this.Parent.Batsman[1].Position.Y) {
					batsman1Distance = Math.Abs((this.Parent.Batsman[1].Position.Y) - (Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH) + 24);
					batsman0Distance = Math.Abs((this.Parent.Batsman[0].Position.Y) - (Pitch.Instance(this.Parent).Position.Y) - 24);
				} else {
					batsman0Distance = Math.Abs((this.Parent.Batsman[0].Position.Y) - (Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH) + 24);
					batsman1Distance = Math.Abs((this.Parent.Batsman[1].Position.Y) - (Pitch.Instance(this.Parent).Position.Y) - 24);
				}
				
				return new float[2] { batsman0Distance-startY, batsman1Distance-startY };
			}

			// Each batsman is measured to the crease he is moving toward, using ActualPosition;
			// when neither moves along Y, position decides as in the from-scratch case.
			if(this.Parent.Batsman[0].Velocity.Y < 0 || this.Parent.Batsman[1].Velocity.Y > 0) {
				batsman0Distance = Math.Abs((this.Parent.Batsman[0].ActualPosition.Y) - (Pitch.Instance(this.Parent).Position.Y) - 24);
				batsman1Distance = Math.Abs((this.Parent.Batsman[1].ActualPosition.Y) - (Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH) + 24);
			} else if(this.Parent.Batsman[0].Velocity.Y > 0 || this.Parent.Batsman[1].Velocity.Y < 0) {
				batsman0Distance = Math.Abs((this.Parent.Batsman[0].ActualPosition.Y) - (Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH) + 24);
				batsman1Distance = Math.Abs((this.Parent.Batsman[1].ActualPosition.Y) - (Pitch.Instance(this.Parent).Position.Y) - 24);
			} else {
				if(this.Parent.Batsman[0].Position.Y > this.Parent.Batsman[1].Position.Y) {
					batsman1Distance = Math.Abs((this.Parent.Batsman[1].Position.Y) - (Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH) + 24);
					batsman0Distance = Math.Abs((this.Parent.Batsman[0].Position.Y) - (Pitch.Instance(this.Parent).Position.Y) - 24);
				} else {
					batsman0Distance = Math.Abs((this.Parent.Batsman[0].Position.Y) - (Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH) + 24);
					batsman1Distance = Math.Abs((this.Parent.Batsman[1].Position.Y) - (Pitch.Instance(this.Parent).Position.Y) - 24);
				}
			}

			// Same test with Batsman[1]'s velocity checked first, which decides which crease each
			// batsman is measured to when their velocities disagree.
			if(this.Parent.Batsman[1].Velocity.Y < 0 || this.Parent.Batsman[0].Velocity.Y > 0) {
				batsman0Distance = Math.Abs((this.Parent.Batsman[0].ActualPosition.Y) - (Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH) + 24);
				batsman1Distance = Math.Abs((this.Parent.Batsman[1].ActualPosition.Y) - (Pitch.Instance(this.Parent).Position.Y) - 24);
			} else if(this.Parent.Batsman[1].Velocity.Y > 0 || this.Parent.Batsman[0].Velocity.Y < 0) {
				batsman0Distance = Math.Abs((this.Parent.Batsman[0].ActualPosition.Y) - (Pitch.Instance(this.Parent).Position.Y) - 24);
				batsman1Distance = Math.Abs((this.Parent.Batsman[1].ActualPosition.Y) - (Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH) + 24);
			} else {
				if(this.Parent.Batsman[0].Position.Y > this.Parent.Batsman[1].Position.Y) {
					batsman1Distance = Math.Abs((this.Parent.Batsman[1].Position.Y) - (Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH) + 24);
					batsman0Distance = Math.Abs((this.Parent.Batsman[0].Position.Y) - (Pitch.Instance(this.Parent).Position.Y) - 24);
				} else {
					batsman0Distance = Math.Abs((this.Parent.Batsman[0].Position.Y) - (Pitch.Instance(this.Parent).Position.Y + PitchDescription.PITCH_LENGTH) + 24);
					batsman1Distance = Math.Abs((this.Parent.Batsman[1].Position.Y) - (Pitch.Instance(this.Parent).Position.Y) - 24);
				}
			}

			this.runDistance[0] = batsman0Distance;
			this.runDistance[1] = batsman1Distance;

			return runDistance;
		}

		/// <summary>
		/// Decides whether the batsmen set off for a run. It refuses while any running state is
		/// active, while a fielder is picking up or catching, while the ball is held, while a
		/// thrown ball has not yet passed its target, and while the ball is still near the pitch;
		/// otherwise it accepts unless WillRunBack objects, and records the acceptance in didRun.
		/// </summary>
		public bool TakeRun(FieldingAux fieldingAI) {
			if(this.forceRunBack)
				return false;

			if(this.runningBack)
				return false;

			if(this.running)
				return false;

			bool thrown = false;
			for(int i = 0; i < this.Parent.Fielders; i++) {
				if(this.Parent.Fielder[i].Animation.IndexOf("pick") != -1 || this.Parent.Fielder[i].Animation.IndexOf("catch") != -1) {
					return false;
				}
			}

			if(Ball.Instance(this.Parent).State == Ball.BallState.Thrown) {
				// The throw is treated as passed its target once the ball, with Z ignored, is
				// farther from the throw's origin than the target is: the bowler, the keeper, the
				// run-out end, or else the nearer set of stumps.
				Vector3D from = fieldingAI.thrownFrom;
				Vector3D to = null;

				if(fieldingAI.thrownToBowler) {
					to = this.Parent.Bowler.Position.Copy();
				} else if(fieldingAI.thrownToKeeper) {
					to = this.Parent.WicketKeeper.Position.Copy();
				} else if(fieldingAI.tryRunout) {
					to = fieldingAI.runoutEnd.Copy();
				}
				else {
					to = (Ball.Instance(this.Parent).Position.Sub(this.Parent.Stumps[0].Position).Length()) < (Ball.Instance(this.Parent).Position.Sub(this.Parent.Stumps[1].Position).Length()) ? this.Parent.Stumps[0].Position.Copy() : this.Parent.Stumps[1].Position.Copy();
				}

				float td = to.Sub(from).Length();

				Vector3D bsPos = Ball.Instance(this.Parent).Position.Copy();

				bsPos.Z = 0;

				float cd = bsPos.Sub(from).Length();

				thrown = cd > td;
			}

			if(Ball.Instance(this.Parent).State == Ball.BallState.Held || (Ball.Instance(this.Parent).State == Ball.BallState.Thrown && !thrown)) {
				return false;
			}

			// Radius used for the near-the-pitch test; it grows from 100 to 132 when the second
			// set of stumps is broken.
			int batsmanDiff = 100;

			if(this.Parent.Stumps[1].Animation.IndexOf("broken") != -1)
				batsmanDiff = 132;

			if(BallPhysicsAux.IsBallCloseToPitch(this.Parent, batsmanDiff, batsmanDiff)) {
				return false;
			}
			
			bool accepted = !WillRunBack(fieldingAI);

			if(accepted)
				didRun = true;

			return accepted;
		}

		/// <summary>
		/// Decides whether batsmen already running should turn back. It checks quick reasons first
		/// (a batsman nearly home, the ball close in and being fielded), then, at most once per
		/// EXPECTED_RUNBACK_DELAY, compares the time the nearer batsman needs with the time the
		/// bowler, keeper or a fielder needs to reach the stumps. True means turn back.
		/// </summary>
		public bool WillRunBack(FieldingAux fieldingAI, bool isThrown = false) {
			if(!this.running || this.runningBack) {
				return false;
			}

			float ms = GameAux.GetLastDelta();

			int facing = this.Game.GetFacingBatsman();

			this.checkRunBack = false;

			bool s1p = false;
			for(int i = this.Parent.Fielders-1; i >= 0; i--) {
				if(this.Parent.Fielder[i].IsPickingUp()) {
					s1p = true;
				}
			}

			bool s1d = false;
			for(int i = this.Parent.Fielders-1; i >= 0; i--) {
				if(this.Parent.Fielder[i].IsDiving()) {
					s1d = true;
				}
			}

			bool batsmanOut = false;

			// batsmanOut is set when either batsman is moving toward and already within the outer
			// 35% of the pitch at an end; such a run is always completed (false is returned
			// below).
			if((this.Parent.Batsman[0].Velocity.Y <= 0 && this.Parent.Batsman[0].Position.Y < Pitch.Instance(this.Parent).Position.Y + ((PitchDescription.PITCH_LENGTH) * 0.35f)) ||
				(this.Parent.Batsman[1].Velocity.Y >= 0 && this.Parent.Batsman[1].Position.Y > Pitch.Instance(this.Parent).Position.Y + ((PitchDescription.PITCH_LENGTH) * 0.65f))) {
				batsmanOut = true;
			} else if((this.Parent.Batsman[0].Velocity.Y >= 0 && this.Parent.Batsman[0].Position.Y > Pitch.Instance(this.Parent).Position.Y + ((PitchDescription.PITCH_LENGTH) * 0.65f)) ||
				(this.Parent.Batsman[1].Velocity.Y <= 0 && this.Parent.Batsman[1].Position.Y < Pitch.Instance(this.Parent).Position.Y + ((PitchDescription.PITCH_LENGTH) * 0.35f))) {
				batsmanOut = true;
			}

			// Ball distance from the pitch centre as a fraction of the boundary ellipse; under 0.5
			// means inside half the boundary.
			float dx = (Ball.Instance(this.Parent).Position.X - (Pitch.Instance(this.Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(this.Parent).BoundaryRadiusW;
			float dy = (Ball.Instance(this.Parent).Position.Y - (Pitch.Instance(this.Parent).Position.Y + ((PitchDescription.PITCH_LENGTH) / 2))) / Field.Instance(this.Parent).BoundaryRadiusH;

			float dist = (float)Math.Sqrt((dx * dx) + (dy * dy));

			if(batsmanOut) {
				return false;
			}

			if(!batsmanOut && dist < 0.5f) {
				// Close in, turn back if a fielder is picking up, or if the ball is held or thrown
				// while nobody is diving.
				if((s1p || ((Ball.Instance(this.Parent).State == Ball.BallState.Held || Ball.Instance(this.Parent).State == Ball.BallState.Thrown) && !s1d))) {
					return true;
				}
			}

			if((DateTime.Now.Subtract(this.lastCheckRunback).TotalMilliseconds < EXPECTED_RUNBACK_DELAY))
				return false;

			this.lastCheckRunback = DateTime.Now;

			int batsmanDiff = 100;

			if(this.Parent.Stumps[1].Animation.IndexOf("broken") != -1)
				batsmanDiff = 132;

			// With no runs yet and the ball still near the pitch and loose, turn back unless the
			// batsman with more to cover already has under 30% of (PITCH_LENGTH - 52) left, or a
			// fielder is diving.
			if(this.runs == 0 && BallPhysicsAux.IsBallCloseToPitch(this.Parent, batsmanDiff, batsmanDiff) && Ball.Instance(this.Parent).State != Ball.BallState.Thrown && Ball.Instance(this.Parent).State != Ball.BallState.Held && !isThrown) {
				float[] dists = GetToRunDistance();

				if(Math.Max(dists[0], dists[1]) < ((PitchDescription.PITCH_LENGTH - 52) * 0.3f) || s1d)
					return false;

				return true;
			}
			
			bool thrown = false;

			if(Ball.Instance(this.Parent).State == Ball.BallState.Thrown | isThrown) {
				// When isThrown is passed, the throw is measured from the ball's current position
				// instead of the recorded origin; a missing origin leaves thrown false.
				Vector3D from = isThrown ? Ball.Instance(this.Parent).Position.Copy() : fieldingAI.thrownFrom;

				if(from != null) {
					Vector3D to = null;

					if(fieldingAI.thrownToBowler) {
						to = this.Parent.Bowler.Position.Copy();
					} else if(fieldingAI.thrownToKeeper) {
						to = this.Parent.WicketKeeper.Position.Copy();
					} else if(fieldingAI.tryRunout && fieldingAI.runoutEnd != null) {
						to = fieldingAI.runoutEnd.Copy();
					} else {
						to = (Ball.Instance(this.Parent).Position.Sub(this.Parent.Stumps[0].Position).Length()) < (Ball.Instance(this.Parent).Position.Sub(this.Parent.Stumps[1].Position).Length()) ? this.Parent.Stumps[0].Position.Copy() : this.Parent.Stumps[1].Position.Copy();
					}
				
					float td = to.Sub(from).Length();

					Vector3D bsPos = Ball.Instance(this.Parent).Position.Copy();

					bsPos.Z = 0;

					float cd = bsPos.Sub(from).Length();

					thrown = cd > td;
				}
			}

			float[] toRun = GetToRunDistance();

			// Keep running while the loose ball lets both batsmen finish within about half of
			// (PITCH_LENGTH - 52); outside Test, aggressiveness widens that by up to 0.1, for
			// example 150 / 300 * 0.1 = 0.05.
			if(Math.Max(toRun[0], toRun[1]) < ((PitchDescription.PITCH_LENGTH - 52) * 0.5f) + (this.Parent.Mode != GameInstance.GameMode.Test ? 0.1f * Math.Min(1f, this.aggressiveness / 300f):0f) && Ball.Instance(this.Parent).State != Ball.BallState.Thrown && Ball.Instance(this.Parent).State != Ball.BallState.Held && !isThrown && !s1d) {
				return false;
			}

			// With more than half the run left, turn back if the ball is held, thrown but not past
			// its target, or being picked up, provided it is inside half the boundary and nobody
			// is diving; with less left, those same ball states mean keep going.
			if(Math.Max(toRun[0], toRun[1]) > ((PitchDescription.PITCH_LENGTH - 52) * 0.5f)) {
				if(((Ball.Instance(this.Parent).State == Ball.BallState.Thrown | isThrown) && !thrown || Ball.Instance(this.Parent).State == Ball.BallState.Held) || s1p) {
					if(dist < 0.5f && !s1d)
						return true;
				}
			} else {
				if((Ball.Instance(this.Parent).State == Ball.BallState.Thrown | isThrown) && !thrown || Ball.Instance(this.Parent).State == Ball.BallState.Held) {
					return false;
				}
			}

			float ddx = (Ball.Instance(this.Parent).Position.X - (Pitch.Instance(this.Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(this.Parent).BoundaryRadiusW;
			float ddy = (Ball.Instance(this.Parent).Position.Y - (Pitch.Instance(this.Parent).Position.Y + ((PitchDescription.PITCH_LENGTH) / 2))) / Field.Instance(this.Parent).BoundaryRadiusH;

			float ballBoundaryRatio = (float)Math.Sqrt((ddx * ddx) + (ddy * ddy));

			// Speed of the faster batsman: twice his pitch speed, scaled from 0.9 at zero stamina
			// to 1.0 at stamina 10.
			float speed = Math.Max(PlayerDescriptionManager.Instance.GetDescription(this.Parent.Batsman[0].Name).AdjustedPitchSpeed * 2 * ((this.Parent.Batsman[0].Stamina/10f) * 0.1f + 0.9f), PlayerDescriptionManager.Instance.GetDescription(this.Parent.Batsman[1].Name).AdjustedPitchSpeed * 2 * ((this.Parent.Batsman[1].Stamina/10f) * 0.1f + 0.9f));

			float distToCover = Math.Min(toRun[0], toRun[1]);

			float maxDist = speed * ms;

			// Number of last-frame steps the nearer batsman needs; covering 60 at speed 3 with a
			// delta of 2 gives 60 / 6 = 10.
			float safeTime = distToCover / maxDist;

			// For a managed or captained batting side, positive RunningAggression shortens
			// safeTime (50 gives a factor of 0.95), so fielders must be quicker to force a
			// turn-back.
			if(TeamManager.Instance.IsManagedBatting(Parent) || Parent.IsCaptainOf(Parent.BattingTeam)) {
				Parent.InningStatistics[Parent.InningNumber].ManagePlayer = Parent.Batsman[facing].Name;

				if(Parent.InningStatistics[Parent.InningNumber].RunningAggression > 0) {
					safeTime *= 1f - (((0.1f * Parent.InningStatistics[Parent.InningNumber].RunningAggression) / 100f));
				}
			}

			// Direction of the ball from the point where it was struck, used to find fielders
			// standing in its line.
			float ang = (float)Math.Atan2(Ball.Instance(this.Parent).Position.Y - GetBallCollisionPoint(this.hitPadAt).Y, Ball.Instance(this.Parent).Position.X - GetBallCollisionPoint(this.hitPadAt).X);
			float minAngDist = float.MaxValue;
			float ofMinAngDist = float.MaxValue;
			int closestFielder = -1;

			for(int i = 0; i < this.Parent.Fielders; i++) {
				// Only fielders inside 75% of the boundary ellipse and not diving count. Among
				// those within 15 degrees of the ball's line, the one nearest the centre is kept,
				// and minAngDist holds its boundary ratio, not an angle; ofMinAngDist keeps the
				// smallest angular gap of any counted fielder.
				bool crossing = Maths.IsPointInsideEllipse(this.Parent.Fielder[i].Position.X, this.Parent.Fielder[i].Position.Y, this.Parent.PitchDescription.BoundarySizeW * 0.75f, this.Parent.PitchDescription.BoundarySizeH * 0.75f, Pitch.Instance(this.Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(this.Parent).Position.Y + ((PitchDescription.PITCH_LENGTH) / 2));

				if(crossing && !this.Parent.Fielder[i].IsDiving()) {
					float fAng = (float)Math.Atan2(this.Parent.Fielder[i].ActualPosition.Y - GetBallCollisionPoint(this.hitPadAt).Y, this.Parent.Fielder[i].ActualPosition.X - GetBallCollisionPoint(this.hitPadAt).X);

					float ofDist = Maths.DifferenceBetweenRadians(ang, fAng);

					if(ofDist < (float)(Math.PI / 12)) {
						float fDx = (this.Parent.Fielder[i].Position.X - (Pitch.Instance(this.Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(this.Parent).BoundaryRadiusW;
						float fDy = (this.Parent.Fielder[i].Position.Y - (Pitch.Instance(this.Parent).Position.Y + ((PitchDescription.PITCH_LENGTH) / 2))) / Field.Instance(this.Parent).BoundaryRadiusH;

						float fielderBoundaryRatio = (float)Math.Sqrt((fDx * fDx) + (fDy * fDy));

						if(fielderBoundaryRatio < minAngDist) {
							minAngDist = fielderBoundaryRatio;
							closestFielder = i;
						}
					}

					if(ofDist < ofMinAngDist) {
						ofMinAngDist = ofDist;
					}
				}
			}

			// The bowler and wicketkeeper can also narrow the smallest angular gap, but they never
			// become closestFielder.
			float axng = (float)Math.Atan2(this.Parent.Bowler.ActualPosition.Y - GetBallCollisionPoint(this.hitPadAt).Y, this.Parent.Bowler.Position.X - GetBallCollisionPoint(this.hitPadAt).X);

			if(Maths.DifferenceBetweenRadians(ang, axng) < ofMinAngDist) {
				ofMinAngDist = Maths.DifferenceBetweenRadians(ang, axng);
			}

			axng = (float)Math.Atan2(this.Parent.WicketKeeper.ActualPosition.Y - GetBallCollisionPoint(this.hitPadAt).Y, this.Parent.WicketKeeper.Position.X - GetBallCollisionPoint(this.hitPadAt).X);

			if(Maths.DifferenceBetweenRadians(ang, axng) < ofMinAngDist) {
				ofMinAngDist = Maths.DifferenceBetweenRadians(ang, axng);
			}

			// Keep running if the ball has already passed the in-line fielder by more than 0.05
			// while he stands within 0.7 of the boundary, or if nobody is within 15 degrees of the
			// ball's line, unless that closest fielder is diving.
			if((((ballBoundaryRatio) > (minAngDist+0.05f)) && (minAngDist <= 0.7f)) || (ofMinAngDist > (float)(Math.PI / 12))) {
				if(closestFielder == -1 || !this.Parent.Fielder[closestFielder].IsDiving())
					return false;
			}

			// Final timing check, only when both batsmen still have more than 60% of (PITCH_LENGTH
			// - 52) to go and the ball is bowled, hit or at rest; any fielding player who can
			// reach the stumps sooner than safeTime causes a turn-back.
			if(Math.Min(toRun[0], toRun[1]) > ((PitchDescription.PITCH_LENGTH - 52) * 0.6f)) {
				if(Ball.Instance(this.Parent).State == Ball.BallState.Bowled || Ball.Instance(this.Parent).State == Ball.BallState.Hit || Ball.Instance(this.Parent).State == Ball.BallState.AtRest) {
					float bowlerTime = fieldingAI.FindTime(this.Parent.Bowler.Position, PlayerDescriptionManager.Instance.List[this.Parent.Bowler.Name].AdjustedFieldSpeed * (0f + (1f+fieldingAI.GetAdjustedFielderSpeedForLevel)), (int)safeTime, true);

					// The bowler needs no buffer but must not already be at or heading to the
					// stumps.
					if(bowlerTime < safeTime && !fieldingAI.bowlerAtStumps && !fieldingAI.bowlerToStumps) {
						return true;
					}
					
					float keeperTime = fieldingAI.FindTime(this.Parent.WicketKeeper.Position, PlayerDescriptionManager.Instance.List[this.Parent.WicketKeeper.Name].AdjustedFieldSpeed * (0f + (1f+fieldingAI.GetAdjustedFielderSpeedForLevel)), (int)safeTime, true);

					// The keeper must beat safeTime even after the mode buffer scaled by the
					// fastest batsman's SpeedAdjust, and must not already be at or heading to the
					// stumps.
					if(!fieldingAI.keeperAtStumps && !fieldingAI.keeperToStumps && ((keeperTime + (this.Parent.Mode != GameInstance.GameMode.Test ? ODI_BUFFER:TEST_BUFFER)/CalculateSpeedAdjustmentForFastestBatsman()) < safeTime)) {
						return true;
					}

					for(int i = 0; i < this.Parent.Fielders; i++) {
						// Fielders inside half the boundary use FindRingTime; those outside who
						// are moving toward a target use FindChaseTime; diving fielders are
						// skipped, and both cases add the same buffer as the keeper.
						bool crossing = Maths.IsPointInsideEllipse(this.Parent.Fielder[i].Position.X, this.Parent.Fielder[i].Position.Y, this.Parent.PitchDescription.BoundarySizeW * 0.5f, this.Parent.PitchDescription.BoundarySizeH * 0.5f, Pitch.Instance(this.Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(this.Parent).Position.Y + ((PitchDescription.PITCH_LENGTH) / 2));

						if(!this.Parent.Fielder[i].IsDiving()) {
							if(crossing) {
								float fielderTime = fieldingAI.FindRingTime(this.Parent.Fielder[i].Position, PlayerDescriptionManager.Instance.List[this.Parent.Fielder[i].Name].AdjustedFieldSpeed * (0f + (1f+fieldingAI.GetAdjustedFielderSpeedForLevel)), (int)safeTime);

								if(fielderTime + (this.Parent.Mode != GameInstance.GameMode.Test ? ODI_BUFFER : TEST_BUFFER)/CalculateSpeedAdjustmentForFastestBatsman() < safeTime) {
									return true;
								}
							} else if(this.Parent.Fielder[i].Moving && this.Parent.Fielder[i].Target != null) {
								float fielderTime = fieldingAI.FindChaseTime(this.Parent.Fielder[i].Position, this.Parent.Fielder[i].Target, PlayerDescriptionManager.Instance.List[this.Parent.Fielder[i].Name].AdjustedFieldSpeed * (0f + (1f+fieldingAI.GetAdjustedFielderSpeedForLevel)), (int)safeTime);

								if(fielderTime + (this.Parent.Mode != GameInstance.GameMode.Test ? ODI_BUFFER : TEST_BUFFER)/CalculateSpeedAdjustmentForFastestBatsman() < safeTime) {
									return true;
								}
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Turns the batsmen around to regain their creases unless forceRun is set. It raises the
		/// running flags, starts running states and animations, and moves each batsman back toward
		/// a spot beside Stumps[0] at his end of the pitch. ignoreStriker skips the facing
		/// batsman's movement and clears those flags.
		/// </summary>
		public void RunBack(bool ignoreStriker=false) {
			if(this.forceRun)
				return;

			float ms = GameAux.GetLastDelta();

			int facing = this.Game.GetFacingBatsman();

			this.run = true;
			this.running = true;
			this.runningBack = true;
			this.ranBack = true;

			if(ignoreStriker) {
				running = false;
				runningBack = false;
				ranBack = false;
				run = false;
			}

			// A facing batsman already heading toward the low end and within 5 units of it is left
			// where he is.
			if(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Velocity.Y <= 0 && Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Position.Y < 0 - (PitchDescription.PITCH_LENGTH/2)+5) {
				ignoreStriker = true;
			}

			if(facing != 0 || !ignoreStriker) {
				Parent.Batsman[0].SubState = Player.PlayerSubState.DirectionSouth;
				Parent.Batsman[0].State = Player.PlayerState.Running;
				Parent.Batsman[0].RepeatAnimation = true;
			}

			if(facing != 1 || !ignoreStriker) {
				Parent.Batsman[1].SubState = Player.PlayerSubState.DirectionNorth;
				Parent.Batsman[1].State = Player.PlayerState.Running;
				Parent.Batsman[1].RepeatAnimation = true;
			}

			// Facing batsman 0 returns to the low end, 20 inside it less his height, and batsman 1
			// to 24 inside the high end; their X spots fall 24 left and 19 right of Stumps[0],
			// keeping whichever side each one was already on.
			if(this.Parent.InningStatistics[this.Parent.InningNumber].Facing == 0 && !ignoreStriker) {
				Vector3D lbp = Parent.Batsman[0].Position.Copy();
				lbp.Y = 0 - (PitchDescription.PITCH_LENGTH/2)+20 - PlayerDescriptionManager.Instance.List[Parent.Batsman[0].Name].Height;

				Vector3D ubp = Parent.Batsman[1].Position.Copy();
				ubp.Y = (PitchDescription.PITCH_LENGTH/2)-24;

				if(lbp.X > ubp.X) {
					ubp.X = Parent.Stumps[0].Position.X - 24;
					lbp.X = Parent.Stumps[0].Position.X + 19;
				} else {
					lbp.X = Parent.Stumps[0].Position.X - 24;
					ubp.X = Parent.Stumps[0].Position.X + 19;
				}

				// Adds small random jitter to each X spot; with non-negative Next values, lbp
				// moves by 9 down to -4 and ubp by -9 up to 4.
				lbp.X -= Random.Rand.Next() % 5 - Random.Rand.Next() % 10;
				ubp.X += Random.Rand.Next() % 5 - Random.Rand.Next() % 10;

				// Both batsmen use the same stamina-scaled speed formula as WillRunBack.
				Parent.Batsman[0].MoveTo(ms, lbp, 
				                              Cricket.Main.GameObject.PlayerDescriptionManager.Instance.GetDescription(Parent.Batsman[0].Name).AdjustedPitchSpeed * ((Parent.Batsman[0].Stamina / 10f) * 0.1f + 0.9f) * 2, 
				                              GameInstance.GameMode.None, Parent);
				Parent.Batsman[1].MoveTo(ms, ubp, 
				                              Cricket.Main.GameObject.PlayerDescriptionManager.Instance.GetDescription(Parent.Batsman[1].Name).AdjustedPitchSpeed * ((Parent.Batsman[1].Stamina / 10f) * 0.1f + 0.9f) * 2, 
				                              GameInstance.GameMode.None, Parent);
				Parent.Batsman[0].SubState = Player.PlayerSubState.DirectionSouth;
				Parent.Batsman[0].Animation = "run_up";
				Parent.Batsman[0].RepeatAnimation = true;
				Parent.Batsman[1].SubState = Player.PlayerSubState.DirectionNorth;
				Parent.Batsman[1].Animation = "run_down";
				Parent.Batsman[1].RepeatAnimation = true;
			} else if(!ignoreStriker)  {
				Vector3D lbp = Parent.Batsman[0].Position.Copy();
				lbp.Y = (PitchDescription.PITCH_LENGTH/2)-24;

				Vector3D ubp = Parent.Batsman[1].Position.Copy();
				ubp.Y = 0 - (PitchDescription.PITCH_LENGTH/2)+20 - PlayerDescriptionManager.Instance.List[Parent.Batsman[1].Name].Height;

				if(ubp.X > lbp.X) {
					lbp.X = Parent.Stumps[0].Position.X - 24;
					ubp.X = Parent.Stumps[0].Position.X + 19;
				} else {
					ubp.X = Parent.Stumps[0].Position.X - 24;
					lbp.X = Parent.Stumps[0].Position.X + 19;
				}

				ubp.X -= Random.Rand.Next() % 5 - Random.Rand.Next() % 10;
				lbp.X += Random.Rand.Next() % 5 - Random.Rand.Next() % 10;

				Parent.Batsman[0].MoveTo(ms, lbp, 
				                              Cricket.Main.GameObject.PlayerDescriptionManager.Instance.GetDescription(Parent.Batsman[0].Name).AdjustedPitchSpeed * ((Parent.Batsman[0].Stamina / 10f) * 0.1f + 0.9f) * 2, 
				                              GameInstance.GameMode.None, Parent);
				Parent.Batsman[1].MoveTo(ms, ubp, 
				                              Cricket.Main.GameObject.PlayerDescriptionManager.Instance.GetDescription(Parent.Batsman[1].Name).AdjustedPitchSpeed * ((Parent.Batsman[1].Stamina / 10f) * 0.1f + 0.9f) * 2, 
				                              GameInstance.GameMode.None, Parent);
				Parent.Batsman[1].SubState = Player.PlayerSubState.DirectionSouth;
				Parent.Batsman[1].Animation = "run_up";
				Parent.Batsman[1].RepeatAnimation = true;
				Parent.Batsman[0].SubState = Player.PlayerSubState.DirectionNorth;
				Parent.Batsman[0].Animation = "run_down";
				Parent.Batsman[0].RepeatAnimation = true;
			}

			// The first batsman already past 24 units inside the high end plays a single "no_up"
			// animation and the method returns; IgnoreSwitch is raised only while those animation
			// fields are assigned.
			for(int b=0;b<2;b++) {
				if(Parent.Batsman[b].Position.Y > (PitchDescription.PITCH_LENGTH/2) - 24) {
					Parent.Batsman[b].IgnoreSwitch = true;
					Parent.Batsman[b].Animation = "no_up";
					Parent.Batsman[b].RepeatAnimation = false;
					Parent.Batsman[b].AnimationDone = false;
					Parent.Batsman[b].IgnoreSwitch = false;
					return;
				}
			}
		}

		/// <summary>
		/// While the ball has not been hit, the facing batsman regains stamina on each call,
		/// 0.00125 in a defensive pose and 0.0001 otherwise; no cap is applied here.
		/// </summary>
		public void UpdateBatsmanStamina() {
			int facing = this.Game.GetFacingBatsman();

			if(!hit) {
				if(Parent.Batsman[facing].Animation.StartsWith("defense")) {
					Parent.Batsman[facing].Stamina += 0.00125f;
				} else {
					Parent.Batsman[facing].Stamina += 0.0001f;
				}
			}
		}
		
		/// <summary>
		/// Leg side is an X below Stumps[0] for a left-hander and more than 7 past it for a
		/// right-hander; a ball between those X values counts as off side for a right-hander.
		/// </summary>
		public bool IsLegSide(GameAux gameAux) {
			return (((PlayerDescriptionManager.Instance.List[Parent.Batsman[gameAux.ofacing].Name].BattingHand == PlayerDescription.HandType.Left) && (Ball.Instance(Parent).Position.X < Parent.Stumps[0].Position.X)) || 
               				((PlayerDescriptionManager.Instance.List[Parent.Batsman[gameAux.ofacing].Name].BattingHand == PlayerDescription.HandType.Right) && (Ball.Instance(Parent).Position.X > Parent.Stumps[0].Position.X+ 7)));
		}
		
		/// <summary>
		/// Runs only for a CPU batting side; if the batsmen are mid-run and not already turning,
		/// WillRunBack is asked, passing the fielding side's thrown flag, and RunBack(false) is
		/// called when it says yes.
		/// </summary>
		public void CheckRunBack(FieldingAux fieldingAux, float ms) {
			if(!Cricket.Main.GameObject.TeamManager.Instance.IsCPUBatting(Parent))
				return;

			this.checkRunBack = true;

			if(this.running && !this.runningBack && WillRunBack(fieldingAux, fieldingAux.thrown)) {
				RunBack(false);
			}

			this.checkRunBack = false;
		}
	}
}
