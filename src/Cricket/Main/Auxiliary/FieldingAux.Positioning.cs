/*
 * Moves the bowler and wicket-keeper toward their stumps while the ball is in play, sends fielders
 * back to their set positions, and picks the fielder who should go for the ball. The bowler and
 * keeper methods read and write flags shared across FieldingAux: bowlerAtStumps, bowlerToStumps,
 * keeperAtStumps, keeperToStumps, nominated and boundaryNominated. Each of them tries a move with
 * MoveTo, checks the result, and then puts the saved position back. MoveBoundaryFielders and
 * FindBest both fill the fielding cache with PrepareFieldingCache before calling FindBestPosition,
 * whose result carries the chosen fielder index in Z.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.States.Ingame;
using Cricket.Utility.Maths;
using Resources.Sprites;

namespace Cricket.Main.Auxiliary
{
	public partial class FieldingAux 
	{
		public void MoveBowlerToStumps(BattingAux battingAI, bool runout)
		{
			// The bowler is left alone when the ball travels toward positive Y with a Y speed more
			// than 1.5 times its X speed, and is still less than 8 units past the bowler's Y. For
			// example, velocity (2, 4) qualifies because 4 > 3.
			bool ballComingToBowler = Ball.Instance(Parent).Velocity.Y > 0f && Math.Abs(Ball.Instance(Parent).Velocity.Y) > 1.5f * Math.Abs(Ball.Instance(Parent).Velocity.X);
			ballComingToBowler &= Ball.Instance(Parent).Position.Y < Parent.Bowler.Position.Y + 8f;
			if (ballComingToBowler)
			{
				return;
			}
			if (Ball.Instance(Parent).State == Ball.BallState.Thrown)
			{
				return;
			}
			float lastDelta = GameAux.GetLastDelta();
			// If index 10 was nominated in either list, both nominations are reset to -1 once the
			// bowler heads for the stumps.
			if (nominated == 10 || boundaryNominated == 10)
			{
				nominated = -1;
				boundaryNominated = -1;
			}
			// While a throw to the bowler is pending, he stands still and waits for it.
			if (thrownToBowler)
			{
				Parent.Bowler.Stop();
				return;
			}
			float targetX = 0f;
			float targetY = 0f;
			// With heldBy 0 holding the ball, the target is the stumps themselves. Otherwise it is
			// 10 units past them in Y and 10 units to the side away from the ball in X; a ball at
			// X less than the stumps gives a target at stumps X + 10.
			if (Ball.Instance(Parent).State == Ball.BallState.Held && heldBy == 0)
			{
				targetX = Parent.Stumps[1].Position.X;
				targetY = Parent.Stumps[1].Position.Y;
			}
			else
			{
				targetX = ((!(Ball.Instance(Parent).Position.X < Parent.Stumps[1].Position.X)) ? (Parent.Stumps[1].Position.X - 10f) : (Parent.Stumps[1].Position.X + 10f));
				targetY = ((!(Ball.Instance(Parent).Position.Y < Parent.Stumps[1].Position.Y)) ? (Parent.Stumps[1].Position.Y + 10f) : (Parent.Stumps[1].Position.Y + 10f));
				float offsetX = Parent.Bowler.Position.X - Parent.Stumps[1].Position.X;
				float offsetY = Parent.Bowler.Position.Y - Parent.Stumps[1].Position.Y;
				// The distance is measured to Stumps[1], the same stumps used for the target; within
				// 16 units the bowler counts as arrived.
				if (Math.Sqrt(offsetX * offsetX + offsetY * offsetY) < 16.0)
				{
					bowlerAtStumps = true;
					return;
				}
			}
			Vector3D target = new Vector3D(targetX, targetY, 0f);
			Vector3D destination = null;
			// Speed is 0.75 times AdjustedFieldSpeed, scaled by the level bonus; a field speed of
			// 4 with a bonus of 0.25 gives 3.75.
			if (Parent.Bowler.Position.Sub(target).Length() > 7f)
			{
				bowlerToStumps = true;
				destination = target;
				destination.Z = 0f;
				Vector3D savedPosition = Parent.Bowler.Position.Copy();
				Parent.Bowler.MoveTo(lastDelta, destination, PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].AdjustedFieldSpeed * 0.75f * (1f + GetAdjustedFielderSpeedForLevel), Parent.Mode, Parent);
				Parent.Bowler.Update(1f, false);
				// If MoveTo left him not moving, or one Update step covered less than a full-speed
				// step, he counts as already at the stumps.
				if (!Parent.Bowler.Moving || Parent.Bowler.Position.Sub(savedPosition).Length() < PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].AdjustedFieldSpeed * (1f + GetAdjustedFielderSpeedForLevel))
				{
					bowlerAtStumps = true;
					bowlerToStumps = false;
				}
				// The trial step is undone, so only the flags and the state set by MoveTo remain.
				Parent.Bowler.Position = savedPosition;
			}
			else
			{
				bowlerAtStumps = true;
				bowlerToStumps = false;
				Parent.Bowler.Stop();
			}
		}

		public void MoveKeeperToStumps(BattingAux battingAux, bool runout)
		{
			// The keeper keeps his own movement when the ball is edged, or travels mostly toward
			// negative Y, and is still more than 12 units below his Y on the way in.
			if ((battingAux.edged || (Ball.Instance(Parent).Velocity.Y < 0f && Math.Abs(Ball.Instance(Parent).Velocity.Y) > Math.Abs(Ball.Instance(Parent).Velocity.X))) && Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y - 12f)
			{
				return;
			}
			if (thrownToKeeper)
			{
				return;
			}
			float lastDelta = GameAux.GetLastDelta();
			// Index 9 is the nomination cleared here, just as index 10 is cleared for the bowler.
			if (nominated == 9 || boundaryNominated == 9)
			{
				nominated = -1;
				boundaryNominated = -1;
			}
			// On an edge with nobody nominated and the keeper not diving, he goes to the ball's
			// pass line instead of the stumps. Test mode works this out from ball age and day,
			// other modes from the over count.
			if (battingAux.edged && Ball.Instance(Parent).State == Ball.BallState.Hit && !Parent.WicketKeeper.IsDiving() && nominated == -1 && boundaryNominated == -1)
			{
				Vector3D passPosition = null;
				passPosition = ((Parent.Mode != GameInstance.GameMode.Test) ? Ball.Instance(Parent).FindPassPosition(lastDelta, Parent.InningStatistics[Parent.InningNumber].Over.Count, PlayerDescription.HandType.Right, Parent.WicketKeeper.Position.Y, Parent) : Ball.Instance(Parent).FindPassPositionTest(lastDelta, Parent.BallAge, Parent.Day, PlayerDescription.HandType.Right, Parent.WicketKeeper.Position.Y, Parent));
				passPosition.Z = 0f;
				passPosition.X -= 8f;
				keeperToStumps = false;
				// Inside this branch edged is always true, so he moves only while the ball's Y is
				// at most keeper Y + 100 − 25 × Reflexes / 100. Reflexes of 80 give keeper Y + 80.
				if (!battingAux.edged || !(Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y + 100f - 25f * PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].Reflexes / 100f))
				{
					Parent.WicketKeeper.MoveTo(lastDelta, passPosition, PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].AdjustedFieldSpeed * 1f * (1f + GetAdjustedFielderSpeedForLevel), Parent.Mode, Parent);
				}
				return;
			}
			float targetX = 0f;
			float targetY = 0f;
			if (Ball.Instance(Parent).State == Ball.BallState.Held && heldBy == 1)
			{
				targetX = Parent.Stumps[0].Position.X;
				targetY = Parent.Stumps[0].Position.Y;
			}
			else
			{
				targetX = ((!(Ball.Instance(Parent).Position.X < Parent.Stumps[0].Position.X)) ? (Parent.Stumps[0].Position.X - 10f) : (Parent.Stumps[0].Position.X + 10f));
				// Either way the Y target is 30 units below the stumps.
				targetY = ((!(Ball.Instance(Parent).Position.Y < Parent.Stumps[0].Position.Y) || !battingAux.running || battingAux.runningBack) ? (Parent.Stumps[0].Position.Y - 30f) : (Parent.Stumps[0].Position.Y - 30f));
				float offsetX = Parent.WicketKeeper.Position.X - Parent.Stumps[0].Position.X;
				float offsetY = Parent.WicketKeeper.Position.Y - Parent.Stumps[0].Position.Y;
				if (Math.Sqrt(offsetX * offsetX + offsetY * offsetY) < 16.0)
				{
					keeperAtStumps = true;
					return;
				}
			}
			Vector3D target = new Vector3D(targetX, targetY, 0f);
			Vector3D destination = null;
			// The keeper's attacked entry is cleared before he is repositioned.
			if (attacked.ContainsKey(Parent.WicketKeeper.Name))
			{
				attacked[Parent.WicketKeeper.Name] = false;
			}
			if (Parent.WicketKeeper.Position.Sub(target).Length() > 7f)
			{
				// A new move starts only when the keeper is idle, at half of his level-scaled
				// field speed.
				if (!Parent.WicketKeeper.Moving)
				{
					keeperToStumps = true;
					destination = target;
					destination.Z = 0f;
					Vector3D savedPosition = Parent.WicketKeeper.Position.Copy();
					if (!battingAux.edged || !(Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y + 100f - 25f * PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].Reflexes / 100f))
					{
						Parent.WicketKeeper.MoveTo(lastDelta, destination, PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].AdjustedFieldSpeed * (1f + GetAdjustedFielderSpeedForLevel) * 0.5f, Parent.Mode, Parent);
						if (!Parent.WicketKeeper.Moving || Parent.WicketKeeper.Position.Sub(savedPosition).Length() < PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].AdjustedFieldSpeed * (1f + GetAdjustedFielderSpeedForLevel))
						{
							keeperAtStumps = true;
							keeperToStumps = false;
						}
						// The position is restored after the trial move, as in the bowler method.
						Parent.WicketKeeper.Position = savedPosition;
					}
				}
			}
			else
			{
				keeperToStumps = false;
				keeperAtStumps = true;
				Parent.WicketKeeper.Stop();
			}
		}

		/// <summary>
		/// Each fielder is first snapped back to FromPosition when it is set. A fielder more than
		/// 10 units from OriginalPosition then walks there at speed 1; otherwise he stops.
		/// </summary>
		public static void ShiftAll(GameInstance Parent)
		{
			float lastDelta = GameAux.GetLastDelta();
			for (int i = 0; i < Parent.Fielders; i++)
			{
				if (Parent.Fielder[i].FromPosition != null)
				{
					Parent.Fielder[i].Position = Parent.Fielder[i].FromPosition.Copy();
				}
				if (Parent.Fielder[i].Position.Sub(Parent.Fielder[i].OriginalPosition).Length() > 10f)
				{
					Parent.Fielder[i].MoveTo(lastDelta, Parent.Fielder[i].OriginalPosition.Copy(), 1f, Parent.Mode, Parent);
				}
				else
				{
					Parent.Fielder[i].Stop();
				}
			}
		}

		public static void ReturnAll(GameInstance Parent)
		{
			float lastDelta = GameAux.GetLastDelta();
			for (int i = 0; i < Parent.Fielders; i++)
			{
				// Fielders who are diving, or whose animation name contains "pick" or "catch", are
				// skipped so those actions are not cut short.
				if (!Parent.Fielder[i].IsDiving() && Parent.Fielder[i].Animation.IndexOf("pick") == -1 && Parent.Fielder[i].Animation.IndexOf("catch") == -1)
				{
					Parent.Fielder[i].MoveTo(lastDelta, Parent.Fielder[i].OriginalPosition.Copy(), 1f, Parent.Mode, Parent);
				}
			}
		}

		public Vector3D MoveBoundaryFielders(float ms, bool update, BattingAux battingAux)
		{
			if (!update)
			{
				return null;
			}
			// The nominated fielder and indices 9 and 10 are left out of the cache. The ignore set
			// is cleared straight afterwards so later cache builds are not affected.
			ignore.Add(nominated);
			ignore.Add(9);
			ignore.Add(10);
			PrepareFieldingCache(battingAux, false, false);
			ignore.Clear();
			bool someoneCanReact = false;
			// The search runs only if at least one cached fielder can react to the ball.
			for (int i = 0; i < fielderIndices.Count; i++)
			{
				if (CanFielderReact(fielderIndices[i], fielderPositions[i]))
				{
					someoneCanReact = true;
					break;
				}
			}
			if (!someoneCanReact)
			{
				return null;
			}
			return FindBestPosition(ms, Parent.InningStatistics[Parent.InningNumber].Over.Count, Ball.Instance(Parent).Position.Copy(), false, Parent, true);
		}

		public BallCollision FindBest(BattingAux battingAux, float ms, bool ignore, bool slow = false)
		{
			BallCollision ballCollision = new BallCollision();
			PrepareFieldingCache(battingAux, ignore, false);
			// During a throw the cached best position is reused instead of searching again.
			Vector3D bestPosition = ((Ball.Instance(Parent).State == Ball.BallState.Thrown) ? bestPositionCached : null);
			if (bestPosition == null)
			{
				bestPosition = FindBestPosition(ms, Parent.InningStatistics[Parent.InningNumber].Over.Count, Ball.Instance(Parent).Position.Copy(), false, Parent, false);
			}
			if (bestPosition != null)
			{
				// Z carries the fielder index and is reset to 0 so the point is a plain ground
				// position. Only indices below 9 are looked up in Fielder.
				int index = (int)bestPosition.Z;
				bestPosition.Z = 0f;
				ballCollision.Index = index;
				ballCollision.Point = bestPosition;
				// For a slip fielder on an edge, the catch point keeps his own Y, so he moves only
				// sideways.
				if (index < 9 && Parent.Fielder[index].IsSlip() && battingAux.edged)
				{
					ballCollision.Point.Y = Parent.Fielder[index].Position.Y;
				}
			}
			else
			{
				ballCollision = null;
			}
			return ballCollision;
		}

		private float DistanceRatioFromPitch(Vector3D pos)
		{
			// Offsets from the pitch centre are divided by the boundary radii, giving 1 on the
			// boundary ellipse. A point BoundaryRadiusW to the side of the centre gives 1.
			float ratioX = (pos.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(Parent).BoundaryRadiusW;
			float ratioY = (pos.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)) / Field.Instance(Parent).BoundaryRadiusH;
			return (float)Math.Sqrt(ratioX * ratioX + ratioY * ratioY);
		}

		public static bool DoesCollideWithPoint(Player player, Vector3D tp)
		{
			bool collides = false;
			Vector3D bounds = SpriteFrame.GetBounds(player.Position.X, player.Position.Y, 16f, PlayerDescriptionManager.Instance.List[player.Name].Height, player.Angle);
			if (player.IsDiving())
			{
				// When the player is diving, the sprite bounds are stretched 8 units along each
				// direction of velocity. Moving left with vx < 0, minX drops by 8.
				int minX = (int)bounds.X;
				int minY = (int)bounds.Y;
				int maxX = minX + (int)bounds.Z;
				int maxY = minY + (int)bounds.W;
				Vector3D velocity = player.Velocity;
				if (velocity.X < 0f)
				{
					minX += Math.Sign(velocity.X) * 8;
				}
				if (velocity.X > 0f)
				{
					maxX += Math.Sign(velocity.X) * 8;
				}
				if (velocity.Y < 0f)
				{
					minY += Math.Sign(velocity.Y) * 8;
				}
				if (velocity.Y > 0f)
				{
					maxY += Math.Sign(velocity.Y) * 8;
				}
				collides = !(tp.X < (float)minX) && !(tp.X > (float)maxX) && !(tp.Y < (float)minY) && !(tp.Y > (float)maxY);
			}
			else
			{
				// A player who is not diving uses a fixed box from X − 4 to X + 24 and from Y − 4
				// to Y + 40.
				collides = !(tp.X < player.Position.X - 4f) && !(tp.X > player.Position.X + 24f) && !(tp.Y < player.Position.Y - 4f) && !(tp.Y > player.Position.Y + 36f + 4f);
			}
			return collides;
		}
	}
}
