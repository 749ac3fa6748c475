using System;
using Cricket.Main.GameObject;
using Cricket.Utility.Maths;

namespace Cricket.Main.Auxiliary
{
	public partial class BallPhysicsAux
	{
		/// <summary>
		/// Share of the bat's half width from its middle past which the ball takes an edge, and
		/// past which that edge is only a faint touch; share of its height for a top or bottom edge.
		/// </summary>
		public static float EDGE_ZONE = 0.75f;
		public static float FAINT_ZONE = 0.95f;
		public static float TOP_EDGE_ZONE = 0.85f;
		public static float BALL_RADIUS = 1.5f;
		public static float LOFT_SPEED = 0.5f;

		/// <summary>
		/// The ball lies within w of the pitch strip across it and within h along it.
		/// </summary>
		public static bool IsBallCloseToPitch(GameInstance instance, int w, int h)
		{
			Vector3D b = Ball.Instance(instance).Position;
			Vector3D p = Pitch.Instance(instance).Position;
			return b.X >= p.X - w && b.X <= p.X + PitchDescription.PITCH_WIDTH + w && b.Y >= p.Y - h && b.Y <= p.Y + PitchDescription.PITCH_LENGTH + h;
		}

		/// <summary>
		/// The bat during a shot: when the ball meets the bat (its box, widened by the swing of
		/// the last frames) or comes into the shot's reach, it leaves the bat. Where it met the bat
		/// and how well the shot was timed decide between a clean hit along the shot's direction
		/// and an outside, faint, inside, top, bottom or leading edge. simAux says whether the
		/// shot was meant to go over the top, and then whether the ball went up in the air.
		/// </summary>
		public void SimulateBatting(GameAux gameAux, BattingAux battingAux, BowlingAux bowlingAux, FieldingAux fieldingAux, SimAux simAux, GameStateDeliver caller)
		{
			Ball ball = Ball.Instance(Parent);
			if (battingAux.hit || ball.State != Ball.BallState.Bowled) return;
			int facing = gameAux.GetFacingBatsman();
			Player batsman = Parent.Batsman[facing];
			if (!ShotDescriptionManager.Instance.ShotList.ContainsKey(batsman.Animation)) return;
			ShotDescription shot = ShotDescriptionManager.Instance.ShotList[batsman.Animation];
			PlayerDescription pd = PlayerDescriptionManager.Instance.List[batsman.Name];
			bool right = pd.BattingHand == PlayerDescription.HandType.Right;
			// The off side is towards lower X for a right-hander (see BattingAux.IsLegSide).
			float offSign = right ? -1f : 1f;

			Vector3D[] raw = batsman.GetBoundingBox("bat");
			Vector3D[] bat = null;
			if (raw != null && raw[0] != null && raw[1] != null)
			{
				battingAux.AddBattingBoundingBox(raw);
				bat = new Vector3D[] { raw[0].Copy(), raw[1].Copy() };
				battingAux.UpdateBattingBoundingBox(bat);
			}
			Vector3D b = ball.Position;
			bool onBat = bat != null && b.X >= bat[0].X - BALL_RADIUS && b.X <= bat[1].X + BALL_RADIUS
				&& b.Y >= bat[0].Y - BALL_RADIUS && b.Y <= bat[1].Y + BALL_RADIUS && b.Z >= bat[0].Z - BALL_RADIUS && b.Z <= bat[1].Z + BALL_RADIUS;
			if (!onBat && !battingAux.IsValidHit()) return;

			// Timing: the swing is best met half way through; the batsman's timing and how settled
			// he is make up the rest.
			float progress = batsman.Frames > 0 ? Math.Min(1f, (float)batsman.Frame / batsman.Frames) : 0.5f;
			float swing = 1f - Math.Abs(progress - 0.5f) * 2f;
			float quality = Math.Max(0f, Math.Min(1f, swing * 0.5f + pd.Timing / 100f * 0.3f + battingAux.GetSettled(-1) * 0.2f));

			// Off the bat's box the ball was met by the shot's reach: taken on the middle, timing decides.
			float across, up;
			if (onBat)
			{
				float half = Math.Max(0.5f, (bat[1].X - bat[0].X) / 2f);
				across = (b.X - (bat[0].X + bat[1].X) / 2f) / half;
				up = (b.Z - bat[0].Z) / Math.Max(1f, bat[1].Z - bat[0].Z);
			}
			else
			{
				across = 0f;
				up = 0.5f;
			}
			// A poorly timed shot finds less of the middle.
			across += (float)((Cricket.Resources.Maths.Random.Rand.NextDouble() * 2 - 1) * (1f - quality) * 0.5f);

			Vector3D inVel = ball.Velocity.Copy();
			float inSpeed = inVel.Length();
			Vector3D dir = shot.Direction.Copy();
			if (!right) dir.X = -dir.X;
			if (dir.Length() < 0.001f) dir = new Vector3D(0, 1, 0);
			dir = dir.Normalize();
			// Late (early in the swing) goes squarer on the off side, early on the leg side.
			dir.X += (0.5f - progress) * 2f * (1f - quality) * offSign;
			// A shot meant to go over the top is played with the face opened upwards.
			if (simAux != null && simAux.lofted) dir.Z += 0.35f;
			dir = dir.Normalize();
			float powerFactor = 0.75f + Math.Min(1f, caller.power / 100f) * 0.5f;
			float outSpeed = inSpeed * 0.4f + shot.Power * (0.5f + 0.5f * quality) * powerFactor;

			float edge = Math.Abs(across);
			battingAux.edgeAmount = Math.Max(0f, edge - EDGE_ZONE) / (1f - EDGE_ZONE);
			Vector3D v;
			if (edge > EDGE_ZONE && Math.Sign(across) == Math.Sign(offSign))
			{
				battingAux.edged = true;
				if (edge > FAINT_ZONE)
				{
					// A feather: the ball carries on almost as bowled.
					battingAux.faint = true;
					battingAux.faintVec = inVel.Copy();
					v = inVel.Multiply(0.95f);
					v.X += offSign * 0.05f;
				}
				else
				{
					v = inVel.Multiply(0.7f);
					v.X += offSign * 0.6f * (1f - Math.Min(1f, battingAux.edgeAmount));
					v.Z = Math.Abs(inVel.Z) * 0.3f + 0.2f;
				}
			}
			else if (edge > EDGE_ZONE)
			{
				battingAux.insideEdge = true;
				battingAux.insideOrBottomEdge = true;
				battingAux.insideMag = edge;
				v = inVel.Multiply(0.5f);
				v.X -= offSign * 0.8f;
				v.Z = -Math.Abs(v.Z) * 0.5f;
			}
			else if (up > TOP_EDGE_ZONE && shot.CanTopEdge != ShotDescription.TopEdgeType.None)
			{
				battingAux.topEdged = true;
				v = dir.Multiply(outSpeed * 0.35f);
				v.Z = Math.Max(v.Z, shot.CanTopEdge == ShotDescription.TopEdgeType.Sky ? 2.5f : 1.5f);
			}
			else if (up < 1f - TOP_EDGE_ZONE)
			{
				battingAux.bottomEdged = true;
				battingAux.insideOrBottomEdge = true;
				v = dir.Multiply(outSpeed * 0.3f);
				v.Z = -0.5f;
			}
			else if (progress < 0.25f && dir.X * offSign < 0)
			{
				// Closing the face too early on a leg-side shot: it spoons off the leading edge.
				battingAux.leadingEdge = true;
				v = new Vector3D(offSign, 0.6f, 0.8f).Normalize().Multiply(outSpeed * 0.4f);
			}
			else
			{
				v = dir.Multiply(outSpeed);
			}

			ball.Velocity = v;
			ball.State = Ball.BallState.Hit;
			// The bounce before the bat does not count: a catch needs the ball off the bat not to
			// have bounced since.
			ball.Bounced = false;
			ball.InAir = ball.Position.Z > 0;
			ball.HitPosition = ball.Position.Copy();
			ball.Timing = quality;
			ball.ClearTrail();
			if (simAux != null) simAux.lofted = v.Z > LOFT_SPEED;

			battingAux.hit = true;
			battingAux.didHit = true;
			battingAux.playedShot = true;
			battingAux.hitVec = v.Copy();
			battingAux.offBat = v.Length();
			battingAux.shot = batsman.Animation;
			if (string.IsNullOrEmpty(battingAux.sshot)) battingAux.sshot = batsman.Animation;
			caller.sshot2 = batsman.SubState.ToString();   // the stroke by name (ShotCoverDrive…), as the boundary's commentary reads it
			battingAux.AddBattingHitEvent(batsman.Animation);
			caller.timeAtHit = DateTime.Now;
			caller.contactPoint = ball.Position.Copy();

			// The field reacts afresh to the ball off the bat.
			gameAux.timer = 0;
			fieldingAux.travelOrigin = ball.Position.Copy();
			fieldingAux.travelOrigin.Z = 0;
			fieldingAux.nominated = -1;
			fieldingAux.boundaryNominated = -1;
			fieldingAux.lastNominated = -1;
			fieldingAux.update = true;
			fieldingAux.firstFieldCheckTime = DateTime.Now;
			fieldingAux.attacked = new System.Collections.Generic.Dictionary<string, bool>();
			fieldingAux.keeperAtStumps = false;
			fieldingAux.bowlerAtStumps = false;
			fieldingAux.keeperToStumps = false;
			fieldingAux.bowlerToStumps = false;
			fieldingAux.ClearCache();
			for (int i = 0; i < Parent.Fielders; i++)
				if (Parent.Fielder[i].Moving) Parent.Fielder[i].Stop();
			Parent.WicketKeeper.ForceStop();
			Parent.Bowler.ForceStop();
		}
	}
}
