using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.States.Ingame;
using Cricket.Resources.Maths;
using Cricket.Utility.Maths;

namespace Cricket.Main.Auxiliary
{
	/// <summary>
	/// Per-delivery fielding state and the helpers the other parts call. Player indices follow the
	/// other parts: 0-8 fielders, 9 the keeper, 10 the bowler, -1 nobody. heldBy uses its own code:
	/// 0 bowler, 1 keeper, 2 + i fielder i, -1 nobody.
	/// </summary>
	public partial class FieldingAux
	{
		public GameInstance Parent;
		public GameAux Game;
		public BattingAux battingAux;
		public BowlingAux bowlingAux;

		public static float FIELDER_DIVE_SLOW = 0.5f;
		public static float FIELDER_LEVEL_SPEED = 0.05f;
		public static int RunBackCheck = 100;
		public static float BALL_RADIUS = 1.5f;
		public static float STUMPS_WIDTH = 6f;
		public static float STUMPS_HEIGHT = 11f;
		public static float WIDE_LINE = 24f;
		public static float WIDE_LINE_TEST = 32f;
		public float MAX_TIME = 360f;

		public int nominated = -1;
		public int boundaryNominated = -1;
		public int lastNominated = -1;
		public int heldBy = -1;
		public int thrownBy = -1;
		public int lastThrown = -1;
		public int lastThrownTo = -1;
		public int throws;
		public int catchIdx = -1;
		public int checkRunout = -1;
		public int notOut = -1;
		public int startField = -1;
		public int fieldTime = -1;
		public int lockField = -1;
		public int AttackCount;
		public int InterceptCheckCount;
		public int SprintDown;
		public int runoutBatsmanIndex = -1;
		public string runoutFielderName;
		public float appealTime;

		public bool thrown, thrownToKeeper, thrownToBowler, tryRunout, readjust, sch, landed, ignoreBound;
		public bool keeperAtStumps, keeperToStumps, bowlerAtStumps, bowlerToStumps;
		public bool update, toCheck, toCheckDive, checkedSlow, checkedKeeperTake, didCheckKeeper, dontMoveKeeper;
		public bool wDived, anyCanReact, toTop, DidTrigger, WillDive, wasOverthrown, dropped, wasCaught, isOut, checkRunOut;
		public bool needToDive = true;
		public bool firstBoundCheck = true;

		public string fieldingAid;
		public string fieldedBy;
		public BallCollision caughtBy;
		public Vector3D travelOrigin, pickedUp, thrownFrom, runoutEnd, ballDst, catchPosition, bouncePosition;
		public Vector3D bestPositionCached, boundaryPassPosition, edgePassPosition, keeperPassPosition, keeperPassPosition2;
		public DateTime pickedUpAt = DateTime.Now;
		public DateTime lastCheck = DateTime.Now;
		public DateTime lastFieldCheckTime = DateTime.MinValue;
		public DateTime lastBoundaryCheckTime = DateTime.MinValue;
		public DateTime lastFielderDiveCheck = DateTime.MinValue;
		public DateTime firstFieldCheckTime = DateTime.Now;
		public DateTime LastTriggerCheck = DateTime.MinValue;
		public DateTime NextCheckClosestTo = DateTime.MinValue;

		public Dictionary<string, bool> attacked = new Dictionary<string, bool>();
		public Dictionary<string, bool> inPlace = new Dictionary<string, bool>();
		public List<string> dived = new List<string>();
		public List<string> dazed = new List<string>();
		public List<DateTime> dazeTime = new List<DateTime>();
		public List<int> ignore = new List<int>();
		public List<Vector3D> prev = new List<Vector3D>();

		// Fielding cache: index, ground position and speed of every player who may chase.
		public List<int> fielderIndices = new List<int>();
		public List<Vector3D> fielderPositions = new List<Vector3D>();
		public List<float> fielderSpeeds = new List<float>();
		// Predicted ball path (one point per frame) and the ball's velocity at each point.
		public List<Vector3D> cachedPath = new List<Vector3D>();
		public List<Vector3D> cachedVel = new List<Vector3D>();
		private int pathIndex;

		private bool started, passedKeeper, judgedWide, ballDone;

		public FieldingAux(GameInstance _parent, GameAux _game)
		{
			Parent = _parent;
			Game = _game;
		}

		/// <summary>
		/// The fielders' speed bonus from the difficulty level: a CPU fielding side gets quicker as
		/// the level rises, a human one slower, 0.05 per level either side of the middle.
		/// </summary>
		public float GetAdjustedFielderSpeedForLevel
		{
			get
			{
				float level = Game.GetLevel() - GameAux.MID_LEVEL;
				if (!TeamManager.Instance.IsCPUBowling(Parent) || TeamManager.Instance.IsManagedBowling(Parent)) level = -level;
				return level * FIELDER_LEVEL_SPEED;
			}
		}

		/// <summary>
		/// Index into cachedPath of the point the live ball has reached; it only moves forward.
		/// </summary>
		public int BallPathIndex
		{
			get
			{
				Vector3D b = Ball.Instance(Parent).Position;
				while (pathIndex + 1 < cachedPath.Count && cachedPath[pathIndex + 1].Sub(b).Length2() <= cachedPath[pathIndex].Sub(b).Length2())
					pathIndex++;
				return pathIndex;
			}
		}

		public void ClearCache()
		{
			cachedPath.Clear();
			cachedVel.Clear();
			pathIndex = 0;
		}

		/// <summary>
		/// Steps a copy of the ball until it leaves 98% of the boundary or stops, keeping every
		/// point and velocity. The path is built once and kept until ClearCache; a ball at rest is
		/// taken where it lies, which may be off the path predicted for it.
		/// </summary>
		public void CachePath(float delta)
		{
			if (cachedPath.Count > 0 && Ball.Instance(Parent).State != Ball.BallState.AtRest) return;
			ClearCache();
			Vector3D centre = PitchCentre();
			Ball tBall = Ball.Instance(Parent).Copy();
			cachedPath.Add(tBall.Position.Copy());
			cachedVel.Add(tBall.Velocity.Copy());
			for (int i = 0; i < 2000 && tBall.Velocity.Length() > 0.1f &&
				Cricket.Resources.Maths.Maths.IsPointInsideEllipse(tBall.Position.X, tBall.Position.Y, Field.Instance(Parent).BoundaryRadiusW * 0.98f, Field.Instance(Parent).BoundaryRadiusH * 0.98f, centre.X, centre.Y); i++)
			{
				tBall.Update(false, delta, Parent.InningStatistics[Parent.InningNumber].Over.Count, PlayerDescription.HandType.Right, new Vector3D(), false, false, 0, GameInstance.GameMode.None, Parent);
				cachedPath.Add(tBall.Position.Copy());
				cachedVel.Add(tBall.Velocity.Copy());
			}
			pathIndex = 0;
		}

		/// <summary>
		/// Fills fielderIndices/fielderPositions/fielderSpeeds with the players who may chase: the fielders, then the keeper (9) and the
		/// bowler (10), leaving out the ignore list (unless ignoreNone), dazed players and, unless
		/// includeDiving, players in a dive. Speeds are per frame before the delta.
		/// </summary>
		public void PrepareFieldingCache(BattingAux battingAux, bool ignoreNone, bool includeDiving)
		{
			fielderIndices.Clear();
			fielderPositions.Clear();
			fielderSpeeds.Clear();
			float level = 1 + GetAdjustedFielderSpeedForLevel;
			for (int i = 0; i < 11; i++)
			{
				Player player = GetPlayer(i);
				if (player == null) continue;
				if (!ignoreNone && ignore.Contains(i)) continue;
				if (dazed.Contains(player.Name)) continue;
				if (!includeDiving && player.IsDiving()) continue;
				float speed = PlayerDescriptionManager.Instance.List[player.Name].AdjustedFieldSpeed * level;
				// The keeper and bowler chase at the same fractions MoveFielders moves them at.
				if (i == 9) speed *= 0.55f;
				if (i == 10) speed *= 0.75f;
				Vector3D pos = player.Position.Copy();
				pos.Z = 0;
				fielderIndices.Add(i);
				fielderPositions.Add(pos);
				fielderSpeeds.Add(speed);
			}
		}

		/// <summary>
		/// The player who gets to point soonest, if he can be there within iter frames (the frames
		/// the ball needs). The result is the point with the player index in Z and his frames in W,
		/// or null. With waitForBoundary only players outside the ring are considered.
		/// </summary>
		public Vector3D FindClosestTo(bool waitForBoundary, List<Vector3D> fielderPositions, List<float> fielderSpeeds, Vector3D point, List<int> fielderIndices, int iter)
		{
			float delta = Math.Max(0.01f, GameAux.GetLastDelta());
			Vector3D target = point.Copy();
			target.Z = 0;
			float best = float.MaxValue;
			int bestIndex = -1;
			for (int i = 0; i < fielderIndices.Count; i++)
			{
				if (waitForBoundary && IsInsideRing(fielderPositions[i])) continue;
				if (fielderSpeeds[i] <= 0) continue;
				float frames = fielderPositions[i].Sub(target).Length() / (fielderSpeeds[i] * delta);
				if (frames <= iter && frames < best)
				{
					best = frames;
					bestIndex = fielderIndices[i];
				}
			}
			if (bestIndex == -1) return null;
			Vector3D res = point.Copy();
			res.Z = bestIndex;
			res.W = best;
			return res;
		}

		/// <summary>
		/// A player can react while the ball is still further away, in frames, than his reaction
		/// delay: FIELDING_REFLEX_DELAY scaled down by his reflexes, plus the inside or outside
		/// delay for where he stands.
		/// </summary>
		public bool CanFielderReact(int index, Vector3D position)
		{
			Player player = GetPlayer(index);
			if (player == null) return false;
			Ball ball = Ball.Instance(Parent);
			float speed = ball.Velocity.Length() * Math.Max(0.01f, GameAux.GetLastDelta());
			if (speed <= 0.0001f) return true;
			Vector3D b = ball.Position.Copy();
			b.Z = 0;
			float frames = position.Sub(b).Length() / speed;
			float delay = FIELDING_REFLEX_DELAY * (1f - PlayerDescriptionManager.Instance.List[player.Name].Reflexes / 100f)
				+ (IsInsideRing(position) ? FIELDING_INSIDE_DELAY : FIELDING_OUTSIDE_DELAY);
			return frames > delay;
		}

		/// <summary>
		/// Inside the fielding ring: the ellipse at half the boundary size round the pitch centre.
		/// </summary>
		public bool IsInsideRing(Vector3D p)
		{
			Vector3D centre = PitchCentre();
			return Cricket.Resources.Maths.Maths.IsPointInsideEllipse(p.X, p.Y, Parent.PitchDescription.BoundarySizeW * .5f, Parent.PitchDescription.BoundarySizeH * .5f, centre.X, centre.Y);
		}

		/// <summary>
		/// A boundary rider has been sent to cut the ball off and has reached his spot.
		/// </summary>
		public bool IsBoundaryRiderInPlace(BattingAux battingAux)
		{
			if (boundaryNominated < 0 || boundaryNominated > 8 || boundaryNominated >= Parent.Fielders) return false;
			string name = Parent.Fielder[boundaryNominated].Name;
			return inPlace.ContainsKey(name) && inPlace[name];
		}

		/// <summary>
		/// The ball's line from the bat, through where it is now, runs into the player's 16x32 box.
		/// </summary>
		public bool IsBallGoingStraightToFielder(BattingAux battingAux, Vector3D position)
		{
			Ball ball = Ball.Instance(Parent);
			Vector3D from = battingAux.GetBallCollisionPoint(battingAux.hitPadAt);
			Vector3D dir = ball.Position.Sub(from);
			if (dir.X == 0 && dir.Y == 0) dir = ball.Velocity.Copy();
			if (dir.X == 0 && dir.Y == 0) return false;
			return Physics.Physics.DoesLineIntersectBox(position.X, position.Y, 16, 32, from.X, from.Y, from.X + dir.X * 1000, from.Y + dir.Y * 1000);
		}

		public bool HasAnySlipDived()
		{
			for (int i = 0; i < Parent.Fielders; i++)
				if (Parent.Fielder[i].IsSlip() && (Parent.Fielder[i].IsDiving() || dived.Contains(Parent.Fielder[i].Name)))
					return true;
			return false;
		}

		/// <summary>
		/// A dive is needed unless the nominated chaser can reach his mark before the ball does.
		/// A slow ball (under 2) never needs one.
		/// </summary>
		public void DetermineIfDiveNeeded()
		{
			Ball ball = Ball.Instance(Parent);
			float delta = Math.Max(0.01f, GameAux.GetLastDelta());
			needToDive = ball.Velocity.Length() >= 2f;
			if (!needToDive || nominated < 0) return;
			Player player = GetPlayer(nominated);
			if (player == null || player.Target == null) return;
			Vector3D b = ball.Position.Copy();
			b.Z = 0;
			float ballFrames = player.Target.Sub(b).Length() / (ball.Velocity.Length() * delta);
			float playerFrames = player.Position.Sub(player.Target).Length() / (PlayerDescriptionManager.Instance.List[player.Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel) * delta);
			needToDive = playerFrames > ballFrames;
		}

		/// <summary>
		/// Steps a copy of the ball (the live one when ball is null) for frames steps and tells
		/// whether it enters the box grown by 8 on each side, as Ball.CatchTime does.
		/// </summary>
		public bool WillCatch(Vector3D[] box, float delta, int frames, GameInstance instance, Ball ball)
		{
			if (box == null || box[0] == null || box[1] == null) return false;
			Ball tBall = (ball ?? Ball.Instance(instance)).Copy();
			for (int i = 0; i < frames; i++)
			{
				tBall.Update(false, delta, instance.InningStatistics[instance.InningNumber].Over.Count, PlayerDescription.HandType.Right, new Vector3D(), false, false, 0, GameInstance.GameMode.None, instance);
				if (tBall.Position.X >= box[0].X - 8 && tBall.Position.X <= box[1].X + 8 &&
					tBall.Position.Y >= box[0].Y - 8 && tBall.Position.Y <= box[1].Y + 8)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps a run target p inside 98% of the boundary, pulling it back along the line from o.
		/// </summary>
		public void CorrectPoint(Vector3D o, Vector3D p)
		{
			Vector3D centre = PitchCentre();
			float w = Field.Instance(Parent).BoundaryRadiusW * 0.98f;
			float h = Field.Instance(Parent).BoundaryRadiusH * 0.98f;
			for (int i = 0; i < 64 && !Cricket.Resources.Maths.Maths.IsPointInsideEllipse(p.X, p.Y, w, h, centre.X, centre.Y); i++)
			{
				p.X = o.X + (p.X - o.X) * 0.9f;
				p.Y = o.Y + (p.Y - o.Y) * 0.9f;
			}
		}

		/// <summary>
		/// Frames for a player at from, moving speed per frame, to meet the ball on its predicted
		/// path, or maxTime when he cannot within maxTime. With groundOnly only points low enough
		/// to field (32 or lower) count.
		/// </summary>
		public float FindTime(Vector3D from, float speed, int maxTime, bool groundOnly)
		{
			float delta = Math.Max(0.01f, GameAux.GetLastDelta());
			CachePath(delta);
			int start = Math.Max(0, Math.Min(BallPathIndex, cachedPath.Count - 1));
			for (int i = start; i < cachedPath.Count && i - start <= maxTime; i++)
			{
				if (groundOnly && cachedPath[i].Z > 32f) continue;
				Vector3D p = cachedPath[i].Copy();
				p.Z = 0;
				if (from.Sub(p).Length() <= speed * delta * (i - start)) return i - start;
			}
			return maxTime;
		}

		/// <summary>
		/// The same search for a ring fielder, who may take the ball at any height.
		/// </summary>
		public float FindRingTime(Vector3D from, float speed, int maxTime)
		{
			return FindTime(from, speed, maxTime, false);
		}

		/// <summary>
		/// Frames for a player already chasing to reach his target, capped at maxTime.
		/// </summary>
		public float FindChaseTime(Vector3D from, Vector3D target, float speed, int maxTime)
		{
			float delta = Math.Max(0.01f, GameAux.GetLastDelta());
			if (speed <= 0) return maxTime;
			return Math.Min(maxTime, from.Sub(target).Length() / (speed * delta));
		}

		/// <summary>
		/// The player (index 0-10) whose box holds the ball this frame, below his own height unless
		/// ignoreHeight. A
		/// catch is a ball off the bat that has not bounced since; a delivery not yet played is
		/// only taken by the keeper, and a throw is not taken by its thrower, nor by a player within 32
		/// of where it was thrown from.
		/// </summary>
		public BallCollision FindBallFielderCollision(BattingAux battingAux, float delta, bool ignoreHeight)
		{
			Ball ball = Ball.Instance(Parent);
			if (ball.State == Ball.BallState.Held || ball.State == Ball.BallState.Caught || ball.State == Ball.BallState.None) return null;
			Vector3D bp = ball.Position.Copy();
			for (int i = 0; i < 11; i++)
			{
				Player player = GetPlayer(i);
				if (player == null) continue;
				if (ball.State == Ball.BallState.Bowled && i != 9) continue;
				if (dazed.Contains(player.Name)) continue;
				if (ball.State == Ball.BallState.Thrown && (i == thrownBy || player.Position.Sub(thrownFrom).Length() < 32f)) continue;
				if (!ignoreHeight && bp.Z > PlayerDescriptionManager.Instance.List[player.Name].Height) continue;
				if (!DoesCollideWithPoint(player, bp)) continue;
				BallCollision collision = new BallCollision();
				collision.Point = bp;
				collision.Index = i;
				collision.Caught = ball.State == Ball.BallState.Hit && battingAux.hit && !ball.Bounced && !ball.Thrown;
				return collision;
			}
			return null;
		}

		/// <summary>
		/// A player has reached the ball. A catch may go down (the chance falls with the catch's
		/// difficulty and rises with the catcher's reflexes); a taken catch goes to CatchBall for
		/// the verdict, anything else is gathered.
		/// </summary>
		public void CheckWicket(BattingAux battingAux, BowlingAux bowlingAux, BallCollision collision, GameStateDeliver caller, Action callback)
		{
			Player player = GetPlayer(collision.Index);
			if (player == null) return;
			Ball ball = Ball.Instance(Parent);
			this.battingAux = battingAux;
			this.bowlingAux = bowlingAux;
			isOut = false;
			if (collision.Caught)
			{
				float difficulty = NORMAL_DIFFICULTY_FACTOR;
				if (player.IsDiving()) difficulty += DIVE_DIFFICULTY_FACTOR;
				if (battingAux.edged || battingAux.insideEdge || battingAux.topEdged || battingAux.bottomEdged || battingAux.leadingEdge) difficulty += EDGE_DIFFICULTY_FACTOR * battingAux.edgeAmount;
				if (battingAux.IsLegSide(Game)) difficulty += LEGSIDE_DIFFICULTY_FACTOR;
				if (player.OriginalPosition != null) difficulty += MOVED_DIFFICULTY_FACTOR * player.Position.Sub(player.OriginalPosition).Length();
				if (IsInsideRing(player.Position)) difficulty += CLOSEIN_DIFFICULTY_FACTOR;
				float reflexes = PlayerDescriptionManager.Instance.List[player.Name].Reflexes / 100f;
				float drop = difficulty * (ball.Velocity.Length() / 5f) * (1f - reflexes) * 0.25f;
				if (Cricket.Resources.Maths.Random.Rand.NextDouble() < Math.Min(0.95f, drop))
				{
					// Put down: the ball spills off the hands and the catcher needs a moment.
					dropped = true;
					player.State = ball.Position.Z > 8f ? Player.PlayerState.FumbleHigh : Player.PlayerState.FumbleLow;
					ball.Velocity = ball.Velocity.Multiply(-0.2f);
					ball.Velocity.X += (float)(Cricket.Resources.Maths.Random.Rand.NextDouble() - 0.5);
					dazed.Add(player.Name);
					dazeTime.Add(DateTime.Now);
					nominated = -1;
					return;
				}
			}
			Gather(collision.Index, player);
			if (collision.Caught)
			{
				CatchBall(caller, collision, callback);
			}
		}

		/// <summary>
		/// Settles a catch: the verdict goes into isOut before the continuation runs. Out, the ball
		/// is dead in the catcher's hands; not out, he keeps it as gathered.
		/// </summary>
		public bool _CheckWicket(bool wicket, BowlingAux bowlingAux, BattingAux battingAux, BallCollision bc, GameStateDeliver caller, Action callback)
		{
			isOut = wicket;
			if (wicket)
			{
				Ball ball = Ball.Instance(Parent);
				ball.State = Ball.BallState.Caught;
				ball.Velocity = new Vector3D();
				StopAll();
			}
			if (callback != null) callback();
			return wicket;
		}

		/// <summary>
		/// Records the catch as the wicket: "c|catcher|b|bowler" (the keeper's name carries a "+"),
		/// shows the umpire and hands over to the fall of wicket, as the run-out does.
		/// </summary>
		public void WicketCaught(BattingAux battingAI, BallCollision bc, GameStateDeliver caller)
		{
			if (ballDone || bc == null) return;
			ballDone = true;
			Player catcher = GetPlayer(bc.Index);
			int facingIdx = Game.GetOriginalFacingBatsman();
			BallStatistics stat = NewWicketStat(battingAI, facingIdx, bc.Point);
			stat.Aux = "c|" + Cricket.Resources.Strings.Strings.Strip(catcher.Name) + (bc.Index == 9 ? "+" : "") + "|b|" + Cricket.Resources.Strings.Strings.Strip(Parent.Bowler.Name);
			PlayerDescriptionManager.Instance.List[catcher.Name].Catches++;
			Parent.Umpires[0].SetAnimation("out_up");
			FallOfWicket(battingAI, stat, facingIdx, caller);
		}

		/// <summary>
		/// The delivery broke the striker's wicket: "b|bowler".
		/// </summary>
		private void WicketBowled(BattingAux battingAI, GameStateDeliver caller)
		{
			if (ballDone) return;
			ballDone = true;
			int facingIdx = Game.GetOriginalFacingBatsman();
			BallStatistics stat = NewWicketStat(battingAI, facingIdx, Ball.Instance(Parent).Position);
			stat.Aux = "b|" + Cricket.Resources.Strings.Strings.Strip(Parent.Bowler.Name);
			Parent.Umpires[0].SetAnimation("out_up");
			FallOfWicket(battingAI, stat, facingIdx, caller);
		}

		private BallStatistics NewWicketStat(BattingAux battingAI, int facingIdx, Vector3D where)
		{
			BallStatistics stat = new BallStatistics();
			stat.wasRunningBack = battingAI.runningBack;
			stat.wasRunning = battingAI.running;
			stat.BResult = battingAI.leadingEdge ? BallStatistics.BatResult.LeadingEdged : battingAI.topEdged ? BallStatistics.BatResult.TopEdged : battingAI.bottomEdged ? BallStatistics.BatResult.BottomEdged : battingAI.insideEdge ? BallStatistics.BatResult.InsideEdged : battingAI.edged ? BallStatistics.BatResult.Edged : BallStatistics.BatResult.None;
			stat.SpeedOffBat = battingAI.offBat;
			stat.Batsman = Parent.Batsman[facingIdx].Name;
			stat.Intro = Parent.Bowler.Name + " to " + Cricket.Resources.Strings.Strings.Strip(Parent.Batsman[facingIdx].Name) + ":";
			Game.UpdateField(battingAI, this, where, ref stat);
			stat.Shot = battingAI.sshot;
			// As with the run out and lbw, beach cricket takes 5 runs instead of the wicket.
			stat.Runs = Parent.Mode == GameInstance.GameMode.Beach ? -5 : 0;
			stat.Result = Parent.Mode == GameInstance.GameMode.Beach ? BallStatistics.BallResult.Default : BallStatistics.BallResult.Wicket;
			stat.ID = Parent.Batsman[facingIdx].Name;
			stat.IsNoBall = bowlingAux != null && bowlingAux.isNoBall;
			stat.Speed = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed;
			return stat;
		}

		private void FallOfWicket(BattingAux battingAI, BallStatistics stat, int facingIdx, GameStateDeliver caller)
		{
			Game.ShowUmpire(stat, () =>
			{
				battingAI.UpdateBatsmanStamina();
				Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Power = 0;
				Parent.Fade = 0;
				if (Parent.IsPracticing == GameInstance.PracticeMode.None)
				{
					Game.UpdateReplays();
					GameState state = new GameStateFallOfWicket(stat, facingIdx, caller);
					Parent.State.Clear();
					state.Parent = Parent;
					Parent.State.Push(state);
					return;
				}
				// In practice the wicket is not recorded; the next delivery follows.
				caller.SwitchState(true, new GameStateChooseDelivery());
			});
		}

		/// <summary>
		/// The player takes the ball: it is held, he stops, and the pick-up or catch animation
		/// for its height plays.
		/// </summary>
		private void Gather(int index, Player player)
		{
			Ball ball = Ball.Instance(Parent);
			bool caughtInAir = ball.Position.Z > 1f;
			pickedUp = ball.Position.Copy();
			pickedUpAt = DateTime.Now;
			fieldedBy = player.Name;
			if (!player.IsDiving())
			{
				player.Stop();
				if (!caughtInAir) player.State = Player.PlayerState.Pickup;
				else if (ball.Position.Z >= 25f) player.State = Player.PlayerState.CatchReverse;
				else if (ball.Position.Z >= 10f) player.State = Player.PlayerState.CatchOutfield;
				else player.State = index == 9 ? Player.PlayerState.CatchSlip : Player.PlayerState.Catch;
			}
			ball.State = Ball.BallState.Held;
			ball.Thrown = false;
			ball.Velocity = new Vector3D();
			heldBy = index == 10 ? 0 : index == 9 ? 1 : 2 + index;
			thrownToBowler = false;
			thrownToKeeper = false;
			nominated = -1;
			boundaryNominated = -1;
			if (index < 9 && !inPlace.ContainsKey(player.Name)) inPlace.Add(player.Name, true);
			ClearCache();
		}

		/// <summary>
		/// One frame of a live delivery, from GameStateDeliver.DoWork: moves the ball and everyone
		/// on the field, then settles pads, wides, stumps, fielding, throws, runs, the boundary and
		/// the end of the ball.
		/// </summary>
		public void UpdateFielders(float ms, GameAux gameAux, BattingAux battingAux, BowlingAux bowlingAux, FieldingAux fieldingAux, BallPhysicsAux physicsAux, GameStateDeliver caller)
		{
			// The ball is over once it has been handed on, or its state has left the stack.
			if (ballDone || !Parent.State.Contains(caller)) return;
			GameAux.LastMS = ms;
			Game = gameAux;
			this.battingAux = battingAux;
			this.bowlingAux = bowlingAux;
			Ball ball = Ball.Instance(Parent);
			int facing = gameAux.GetFacingBatsman();
			if (!started)
			{
				started = true;
				if (gameAux.ofacing == -1) gameAux.ofacing = facing;
				bowlingAux.isFreehit = ball.FreeHit;
			}

			TimeManager.Instance.Time(Parent, TimeManager.Instance.Time(Parent) + GameInstance.TIME_UPDATE * 40 * (ms / 1000));
			Parent.InningStatistics[Parent.InningNumber].UpdateTime(GameInstance.TIME_UPDATE * 40 * (ms / 1000));

			// The ball flies on unless it is in someone's hands, where it travels with him.
			if (ball.State == Ball.BallState.Held || ball.State == Ball.BallState.Caught)
			{
				Player holder = HolderPlayer();
				if (holder != null)
				{
					ball.Position = holder.ActualPosition.Copy();
					ball.Position.Z = 10f;
				}
			}
			else if (Parent.Mode == GameInstance.GameMode.Test)
				ball.UpdateTest(false, ms, Parent.BallAge, Parent.Day, PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand, Parent.Stumps[0].Position, true, Parent.IsFlipped, Parent.Cloud != null ? Parent.Cloud.CloudCover : 0, Parent);
			else
				ball.Update(false, ms, Parent.InningStatistics[Parent.InningNumber].Over.Count, PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand, Parent.Stumps[0].Position, true, Parent.IsFlipped, Parent.Cloud != null ? Parent.Cloud.CloudCover : 0, Parent.Mode, Parent);

			for (int i = 0; i < Parent.Fielders; i++) Parent.Fielder[i].Update(ms, false);
			Parent.WicketKeeper.Update(ms, false);
			Parent.Bowler.Update(ms, false);
			Parent.Batsman[0].Update(ms, false);
			Parent.Batsman[1].Update(ms, false);
			Parent.Umpires[0].Update(ms, false);
			Parent.Umpires[1].Update(ms, false);
			Parent.Stumps[0].Update(ms, false);
			Parent.Stumps[1].Update(ms, false);

			for (int i = dazed.Count - 1; i >= 0; i--)
			{
				if (DateTime.Now.Subtract(dazeTime[i]).TotalMilliseconds >= caller.DAZED_TIME)
				{
					dazed.RemoveAt(i);
					dazeTime.RemoveAt(i);
				}
			}

			// A chaser who has stopped short of a ball still loose is free to be picked again, and
			// the path he was sent along is dropped: the ball may have stopped off its prediction.
			if (ball.State != Ball.BallState.Held && ball.State != Ball.BallState.Caught)
				for (int i = 0; i < Parent.Fielders; i++)
					if ((i == nominated || i == boundaryNominated) && !Parent.Fielder[i].Moving)
					{
						if (i == nominated) nominated = -1;
						if (i == boundaryNominated) boundaryNominated = -1;
						ClearCache();
					}

			// Pads and body: until something has touched the ball.
			if (!battingAux.hitPad && !battingAux.hitBody && (ball.State == Ball.BallState.Bowled || ball.State == Ball.BallState.Hit) && !ball.Thrown && heldBy == -1
				&& Math.Abs(ball.Position.Y - Parent.Batsman[facing].Position.Y) < 64f)
			{
				// Undrawn (quick simulation), the striker's boxes are brought up to date here.
				if (Parent.QuickSim) Parent.Batsman[gameAux.GetOriginalFacingBatsman()].UpdateBoundingBox();
				if (physicsAux.CheckPad(ms, gameAux, battingAux, bowlingAux, this, caller) && !battingAux.hit)
					physicsAux.CheckResult(gameAux, bowlingAux, battingAux, this, caller, gameAux.CheckLBW(battingAux, bowlingAux));
			}

			bool contact = battingAux.hit || battingAux.hitPad || battingAux.hitBody;
			if (contact && travelOrigin == null) travelOrigin = battingAux.GetBallCollisionPoint(battingAux.hitPadAt).Copy();

			// A delivery that passes the striker untouched is judged for a wide.
			if (!judgedWide && !contact && ball.State == Ball.BallState.Bowled && ball.Position.Y < Parent.Stumps[0].Position.Y)
			{
				judgedWide = true;
				float line = Parent.Mode == GameInstance.GameMode.Test ? WIDE_LINE_TEST : WIDE_LINE;
				float middle = Parent.Stumps[0].Position.X + STUMPS_WIDTH / 2;
				if (!bowlingAux.isNoBall && (Math.Abs(ball.Position.X - middle) > line || (Parent.Mode != GameInstance.GameMode.Test && ball.Position.Z > PlayerDescriptionManager.Instance.List[Parent.Batsman[facing].Name].Height)))
					bowlingAux.isWide = true;
			}

			// The delivery, or the ball off bat or body, breaking the striker's wicket.
			if (!Parent.Stumps[0].IsBroken() && heldBy == -1 && fieldedBy == null && !ball.Thrown && (ball.State == Ball.BallState.Bowled || ball.State == Ball.BallState.Hit) && CrossesStumps(0, ball))
			{
				Parent.Stumps[0].Animation = "broken";
				ball.Velocity = ball.Velocity.Multiply(0.5f);
				if (!bowlingAux.isNoBall && !bowlingAux.isFreehit)
				{
					WicketBowled(battingAux, caller);
					return;
				}
			}

			// A throw hitting either set of stumps directly.
			if (ball.State == Ball.BallState.Thrown)
			{
				for (int end = 0; end < 2; end++)
				{
					if (!Parent.Stumps[end].IsBroken() && CrossesStumps(end, ball))
					{
						Parent.Stumps[end].Animation = "broken";
						ball.Velocity = ball.Velocity.Multiply(0.5f);
						if (battingAux.running || battingAux.runningBack)
							ReviewRunOut(end, thrownBy, battingAux, bowlingAux, caller);
					}
				}
			}

			// The keeper or bowler taking the ball at his stumps with a batsman short of his ground.
			if (ball.State == Ball.BallState.Held && (heldBy == 0 || heldBy == 1) && (battingAux.running || battingAux.runningBack))
			{
				int end = heldBy == 1 ? 0 : 1;
				Player holder = heldBy == 1 ? Parent.WicketKeeper : Parent.Bowler;
				if (!Parent.Stumps[end].IsBroken() && holder.Position.Sub(Parent.Stumps[end].Position).Length() < 24f && IsBatsmanShort(end))
				{
					Parent.Stumps[end].Animation = "broken";
					ReviewRunOut(end, heldBy == 1 ? 9 : 10, battingAux, bowlingAux, caller);
				}
			}
			if (ballDone) return;

			// A delivery the keeper lets through is live for byes.
			if (!contact && !passedKeeper && ball.State == Ball.BallState.Bowled && ball.Position.Y < Parent.WicketKeeper.Position.Y - 16f)
			{
				passedKeeper = true;
				ball.State = Ball.BallState.Hit;
				if (travelOrigin == null) travelOrigin = ball.Position.Copy();   // the fielding reckons from where the ball got by
			}

			if (contact || passedKeeper)
			{
				gameAux.timer += ms;
				if (ball.State == Ball.BallState.Hit || ball.State == Ball.BallState.AtRest || ball.State == Ball.BallState.Thrown)
					DoFielding(ms, battingAux, bowlingAux, gameAux, caller, ref update);
			}
			else if (ball.State == Ball.BallState.Bowled && ball.Position.Y < Parent.Batsman[facing].Position.Y)
			{
				// Past the bat: only the keeper moves, to take it.
				CalculateBestKeeperPosition(battingAux, bowlingAux);
				BallCollision collision = FindBallFielderCollision(battingAux, ms, false);
				if (collision != null) CheckWicket(battingAux, bowlingAux, collision, caller, null);
			}
			if (ballDone) return;

			// The CPU (or a simulated side) decides on its runs every frame the ball is in play.
			if ((contact || passedKeeper) && (TeamManager.Instance.IsCPUBatting(Parent) || OptionsManager.Instance.Simulate || Parent.QuickSim))
				caller.processRun = true;

			// Runs: both batsmen home at the far ends is one run; home after turning back is none.
			if ((battingAux.running || battingAux.runningBack) && IsHome(Parent.Batsman[0]) && IsHome(Parent.Batsman[1]))
			{
				if (!battingAux.runningBack)
				{
					battingAux.runs++;
					Parent.InningStatistics[Parent.InningNumber].Facing = (Parent.InningStatistics[Parent.InningNumber].Facing + 1) % 2;
				}
				battingAux.running = false;
				battingAux.runningBack = false;
				battingAux.run = false;
				Parent.Batsman[0].State = Player.PlayerState.Waiting;
				Parent.Batsman[1].State = Player.PlayerState.Waiting;
				toCheck = true;
			}

			// A ball held by anyone else goes back in: Throw picks the target and waits out the
			// throwing animation, so it is called every frame until the ball leaves the hand.
			if (ball.State == Ball.BallState.Held && heldBy != -1 && DateTime.Now.Subtract(pickedUpAt).TotalMilliseconds >= caller.THROW_DELAY)
			{
				bool atRest = !battingAux.running && !battingAux.runningBack && (heldBy == 0 || heldBy == 1);
				if (!atRest)
					Throw(battingAux, bowlingAux, this, heldBy == 0 ? 10 : heldBy == 1 ? 9 : heldBy - 2, caller);
			}

			// Over the rope.
			if ((contact || passedKeeper) && (ball.State == Ball.BallState.Hit || ball.State == Ball.BallState.Thrown || ball.State == Ball.BallState.AtRest))
			{
				Vector3D centre = PitchCentre();
				if (!Cricket.Resources.Maths.Maths.IsPointInsideEllipse(ball.Position.X, ball.Position.Y, Field.Instance(Parent).BoundaryRadiusW, Field.Instance(Parent).BoundaryRadiusH, centre.X, centre.Y))
				{
					ballDone = true;
					GameStateBoundary boundary = new GameStateBoundary(battingAux.hitPad, battingAux.hitBody, battingAux.edged, battingAux.hit, gameAux.GetOriginalFacingBatsman(),
						battingAux.GetBallCollisionPoint(battingAux.hitPadAt), battingAux.sshot, caller.sshot2, bowlingAux.isWide, bowlingAux.isNoBall, battingAux.offBat, battingAux.runs, caller);
					boundary.Parent = Parent;
					caller.SwitchState(true, boundary);
					return;
				}
			}

			gameAux.UpdateReplays();

			// The ball is dead once the keeper or bowler has it and nobody is running.
			if (ball.State == Ball.BallState.Held && (heldBy == 0 || heldBy == 1) && !battingAux.running && !battingAux.runningBack
				&& !Parent.Batsman[0].Moving && !Parent.Batsman[1].Moving)
				gameAux.NextBall(battingAux, bowlingAux, this, caller);
		}

		/// <summary>
		/// Third-umpire review of broken stumps at end while the batsmen run; out, the run out is
		/// credited to player index by and the ball ends.
		/// </summary>
		private void ReviewRunOut(int end, int by, BattingAux battingAux, BowlingAux bowlingAux, GameStateDeliver caller)
		{
			Player effector = GetPlayer(by) ?? (end == 0 ? Parent.WicketKeeper : Parent.Bowler);
			int batsman = RunnerTo(end);
			Game.CheckUDRS_RunOut(this, () =>
			{
				if (Game.WicketFromRunout == 1 && !ballDone)
				{
					ballDone = true;
					// Recorded at once: NextBall waits while a run-out verdict stands (WicketFromRunout 1).
					Game.WicketRunout(battingAux, bowlingAux, this, effector.Name, batsman, caller);
				}
			});
		}

		/// <summary>
		/// The batsman heading for end (0 the striker's, at low Y), else the nearer one.
		/// </summary>
		private int RunnerTo(int end)
		{
			for (int b = 0; b < 2; b++)
				if (end == 0 ? Parent.Batsman[b].Velocity.Y < 0 : Parent.Batsman[b].Velocity.Y > 0)
					return b;
			float d0 = Parent.Batsman[0].Position.Sub(Parent.Stumps[end].Position).Length();
			float d1 = Parent.Batsman[1].Position.Sub(Parent.Stumps[end].Position).Length();
			return d0 <= d1 ? 0 : 1;
		}

		/// <summary>
		/// A batsman has made his ground: stopped, or over the popping crease (24 in from the end)
		/// he is running to.
		/// </summary>
		private bool IsHome(Player p)
		{
			if (!p.Moving || p.Velocity == null) return true;
			float y = p.ActualPosition.Y;
			if (p.Velocity.Y > 0) return y >= Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH - 24;
			if (p.Velocity.Y < 0) return y <= Pitch.Instance(Parent).Position.Y + 24;
			return true;
		}

		/// <summary>
		/// A batsman running for end is not yet over the crease, by the measure the run-out review
		/// uses.
		/// </summary>
		private bool IsBatsmanShort(int end)
		{
			for (int b = 0; b < 2; b++)
			{
				Player p = Parent.Batsman[b];
				if (p.GetBoundingBox() == null || p.GetBoundingBox()[0] == null || p.GetBoundingBox()[1] == null) p.UpdateBoundingBox();
				if (end == 0 && p.Velocity.Y < 0 && p.MinY > -PitchDescription.PITCH_LENGTH / 2 + 27) return true;
				if (end == 1 && p.Velocity.Y > 0 && p.MaxY < PitchDescription.PITCH_LENGTH / 2 - 24) return true;
			}
			return false;
		}

		/// <summary>
		/// The ball's step this frame passes through the plane of the stumps at end within their
		/// width (plus the ball) and below the bails.
		/// </summary>
		private bool CrossesStumps(int end, Ball ball)
		{
			Vector3D a = ball.PreviousPosition;
			Vector3D b = ball.Position;
			if (a == null) return false;
			float sy = Parent.Stumps[end].Position.Y;
			if ((a.Y - sy) * (b.Y - sy) > 0) return false;
			float t = a.Y == b.Y ? 0 : (sy - a.Y) / (b.Y - a.Y);
			float x = a.X + (b.X - a.X) * t;
			float z = a.Z + (b.Z - a.Z) * t;
			float sx = Parent.Stumps[end].Position.X;
			return x >= sx - BALL_RADIUS && x <= sx + STUMPS_WIDTH + BALL_RADIUS && z <= STUMPS_HEIGHT;
		}

		private Player HolderPlayer()
		{
			if (heldBy == 0) return Parent.Bowler;
			if (heldBy == 1) return Parent.WicketKeeper;
			return heldBy > 1 ? GetPlayer(heldBy - 2) : null;
		}

		private Player GetPlayer(int index)
		{
			if (index == 9) return Parent.WicketKeeper;
			if (index == 10) return Parent.Bowler;
			if (index >= 0 && index < 9 && index < Parent.Fielders) return Parent.Fielder[index];
			return null;
		}

		private Vector3D PitchCentre()
		{
			return new Vector3D(Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2, 0);
		}
	}
}
