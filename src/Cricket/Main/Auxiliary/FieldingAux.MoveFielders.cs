/*
 * Runs the fielding side's reaction to the ball each time it is called, using the last frame delta
 * from GameAux. MoveFielders first watches for a fielder close to the ball, then at timed
 * intervals builds an exclusion set, asks PrepareFieldingCache, CanFielderReact and
 * FindBestPosition for an interception point, and sends the chosen fielder, keeper or bowler
 * there. CalculateBestKeeperPosition separately decides whether the keeper slides across or dives,
 * caching pass points in keeperPassPosition and keeperPassPosition2. Shared fields such as
 * nominated, boundaryNominated, DidTrigger, ignore, the keeper and bowler stumps flags and the
 * check timestamps carry the decisions from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cricket.Utility.Maths;
using Cricket.Main.GameObject;

#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 0414
namespace Cricket.Main.Auxiliary
{
	public partial class FieldingAux
	{
		public bool MoveFielders(BattingAux battingAux, BowlingAux bowlingAux, GameStateDeliver caller)
		{
			float delta = GameAux.GetLastDelta();
			Cricket.Main.States.Ingame.BallCollision collision = null;
			bool checkTrigger = false;
			int triggerIndex = -1;
			// Indices 0 to 8 are ordinary fielders, so a valid nominee among them counts as a
			// trigger and stops the proximity scan below.
			if (nominated != -1 && nominated < 9)
			{
				DidTrigger = true;
			}
			if (nominated == -1 && !DidTrigger)
			{
				// The proximity scan is throttled to one pass every 25 ms while nobody is
				// nominated and no trigger has fired.
				if (DateTime.Now.Subtract(LastTriggerCheck).TotalMilliseconds >= 25)
				{
					// The threshold is 180 while the ball is inside the ring and 250 outside it,
					// compared against Length2 of the fielder-to-ball offset.
					float minDist = 180;
					if (!IsInsideRing(Ball.Instance(Parent).Position))
					{
						minDist = 250;
					}
					for (int i = 0; i < Parent.Fielders; i++)
					{
						float dist = ((Vector3D)Parent.Fielder[i].Position).Sub(Ball.Instance(Parent).Position).Length2();
						if (dist < minDist)
						{
							// Lowering minDist on each hit means triggerIndex ends on the nearest
							// fielder under the threshold, not the first one found.
							minDist = dist;
							DidTrigger = true;
							checkTrigger = true;
							triggerIndex = i;
						}
					}
					LastTriggerCheck = DateTime.Now;
				}
			}
			// The search runs on a fresh trigger with no usable nominee, or when an update, two
			// seconds since firstFieldCheckTime or a pad or body hit coincides with RECHECK_TIME
			// having passed since lastFieldCheckTime and a nominee or boundary nominee is still
			// free.
			if ((checkTrigger && (nominated == -1 || nominated > Parent.Fielders - 1)) || ((update || (DateTime.Now - firstFieldCheckTime).TotalMilliseconds >= 2000 || battingAux.hitPad == true || battingAux.hitBody == true) && ((DateTime.Now - lastFieldCheckTime).TotalMilliseconds >= (RECHECK_TIME)) && (boundaryNominated == -1 || nominated == -1)))
			{
				update = false;
				// A nominee outside 0..Fielders-1 is treated as no nominee, so the search is
				// repeated.
				if (nominated == -1 || nominated > Parent.Fielders - 1)
				{ //keep searching until you've got your perfect man
					// prev and ignore are rebuilt from scratch on each search, so exclusions never
					// carry over from an earlier check.
					prev.Clear();
					ignore.Clear();
					for (int i = 0; i < Parent.Fielders; i++)
					{
						if (dazed.Contains(Parent.Fielder[i].Name))
						{
							ignore.Add(i);
						}
						if (battingAux.hitVec != null)
						{
							// The fielder who caused the trigger is never excluded by the
							// geometric rules below.
							if (i != triggerIndex)
							{
								float vel = battingAux.hitVec.Length() * 4 * (1.5f - Game.CalculateNormalizedDistanceFromPitch(Parent.Fielder[i].Position));
								// For a middled shot (no edge, hitVec length between 2.5 and 3.5,
								// ball speed above 2, Z velocity negative), fielders for which
								// IsPointInsideEllipse returns true on the 0.475-scaled boundary
								// ellipse around travelOrigin are excluded.
								if (!battingAux.insideEdge && !battingAux.leadingEdge && !battingAux.bottomEdged && (Ball.Instance(Parent).Velocity.Length() > 2 && battingAux.hitVec.Length() < 3.5f && battingAux.hitVec.Length() > 2.5f) && Ball.Instance(Parent).Velocity.Z < 0 && Resources.Maths.Maths.IsPointInsideEllipse(Parent.Fielder[i].Position.X, Parent.Fielder[i].Position.Y, Parent.PitchDescription.BoundarySizeW * 0.475f, Parent.PitchDescription.BoundarySizeH * 0.475f, travelOrigin.X, travelOrigin.Y) && !update)
								{ //batter large leg hit; fielder is outside circle, cannot intercept
									ignore.Add(i);
								}
								// With no bat, pad or body contact, fielders whose Y is below the
								// pitch origin are excluded.
								if (Parent.Fielder[i].Position.Y < Pitch.Instance(Parent).Position.Y && !battingAux.hitPad && !battingAux.hitBody && !battingAux.hit)
								{ //fielder can't intercept ball that doesn't have to be hit
									ignore.Add(i);
								}
								else if (Ball.Instance(Parent).Position.Y > Pitch.Instance(Parent).Position.Y && Parent.Fielder[i].Position.Y < Parent.Stumps[0].Position.Y - 16 && Math.Abs(Parent.Fielder[i].Position.X - travelOrigin.X) < 60 && !Ball.Instance(Parent).Bounced)
								{ //fielder is behind
									ignore.Add(i);
								}
								// Fielders below the pitch are also dropped while an unbounced
								// ball above it is not moving down in Y faster than 0.1.
								if (Parent.Fielder[i].Position.Y < Pitch.Instance(Parent).Position.Y && Ball.Instance(Parent).Position.Y > Pitch.Instance(Parent).Position.Y && Ball.Instance(Parent).Velocity.Y >= -0.1f && !Ball.Instance(Parent).Bounced)
								{
									ignore.Add(i);
								}
							}
						}
					}

					// In the Beach and HongKongSixes modes every exclusion is discarded, so all
					// fielders are considered.
					if(Parent.Mode==GameInstance.GameMode.Beach
					   ||Parent.Mode==GameInstance.GameMode.HongKongSixes){
						ignore.Clear();
					}

					// The bowler's offset from travelOrigin is scaled by the boundary radii, so lambda is 0
					// at travelOrigin and 1 on the boundary ellipse.
					float bx = (Parent.Bowler.Position.X - travelOrigin.X) / Field.Instance(Parent).BoundaryRadiusW;
					float by = (Parent.Bowler.Position.Y - travelOrigin.Y) / Field.Instance(Parent).BoundaryRadiusH;
					float lambda = (float)Math.Sqrt(bx * bx + by * by);

					// Early in an aerial shot the bowler (index 10) is held out longer the faster
					// the ball is and the nearer he is to travelOrigin. For example, velocity 3 with lambda
					// 0.5 holds him out until Game.timer reaches 90.
					if (Game.timer < Ball.Instance(Parent).Velocity.Length() * 20 * (2 - lambda) //stop igeonFielder from moving straight away from bowler; give him time to see it
						&& Ball.Instance(Parent).InAir && !battingAux.hitPad && !battingAux.hitBody)
					{
						ignore.Add(10);
					}
					// Operator precedence groups this as (ball past pitch-4, unbounced, spin) or
					// (edged and unbounced).
					if (Ball.Instance(Parent).Position.Y > Pitch.Instance(Parent).Position.Y - 4 && !Ball.Instance(Parent).Bounced && bowlingAux.spin || (battingAux.edged && !Ball.Instance(Parent).Bounced))
					{ //allow fielders to adjust positionsfr
						// The ball must lie within the pitch rectangle widened by 10 units on each
						// side for the keeper (index 9) to be excluded.
						if (Ball.Instance(Parent).Position.X >= Pitch.Instance(Parent).Position.X - 10 && Ball.Instance(Parent).Position.X <= Pitch.Instance(Parent).Position.X + PitchDescription
						                                                                                          .PITCH_WIDTH + 10 && Ball.Instance(Parent).Position.Y >= Pitch.Instance(Parent).Position.Y - 10 && Ball.Instance(Parent).Position.Y <= Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH + 10
						  ){
							ignore.Add(9);
						}
					}

					// fielderIndices and fielderPositions are read in step below, so both are
					// expected to be filled by this call.
					PrepareFieldingCache(battingAux, false, false);
					bool doneCalc = false;
					// FindBestPosition is only called if at least one entry can react, which saves
					// the search when nobody can reach the ball.
					for (int i = 0; i < fielderIndices.Count; i++)
					{
						if (triggerIndex == i || CanFielderReact(fielderIndices[i], fielderPositions[i]))
						{
							doneCalc = true;
							break;
						}
					}
					Vector3D v = null;
					if (doneCalc)
					{
						// The ball position is copied so FindBestPosition works on its own vector
						// rather than the live ball.
						v = FindBestPosition(delta, Parent.InningStatistics[Parent.InningNumber].Over.Count, Ball.Instance(Parent).Position.Copy(), false, Parent, false);
					}
					if (v != null)
					{
						collision = new Cricket.Main.States.Ingame.BallCollision();
						// The Z component of the returned point carries the chosen player's index;
						// it is cleared so the point is flat before use.
						collision.Index = (int)v.Z;
						v.Z = 0;
						collision.Point = v;
					}


					// Indices 0 to 10 are accepted; the keeper and bowler skip the attacked check,
					// while fielders 0 to 8 must not already be marked attacked.
					if (collision != null && collision.Index < 11 && collision.Index != -1 && (collision.Index > 8 || (!attacked.ContainsKey(Parent.Fielder[collision.Index].Name) || !attacked[Parent.Fielder[collision.Index].Name])))
					{ //fielding
						sch = false;
						// A diving fielder keeps his dive, and one already marked inPlace is not
						// sent again.
						if (collision.Index < 9 && !Parent.Fielder[collision.Index].Animation.StartsWith("dive"))
						{
							if (!attacked.ContainsKey(Parent.Fielder[collision.Index].Name) || !attacked[Parent.Fielder[collision.Index].Name])
							{
								if (!inPlace.ContainsKey(Parent.Fielder[collision.Index].Name) || !inPlace[Parent.Fielder[collision.Index].Name])
								{
									if (collision != null)
									{
										// Move speed is the player's AdjustedFieldSpeed raised by
										// the level factor; for example 2 with a factor of 0.25
										// gives 2.5.
										Parent.Fielder[collision.Index].MoveTo(delta, collision.Point, PlayerDescriptionManager.Instance.List[Parent.Fielder[collision.Index].Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel), Parent.Mode, Parent);

										nominated = collision.Index;
										if (boundaryNominated == collision.Index)
										{ //chasing stops boundary home
											boundaryNominated = -1;
										}
									}
								}
							}
						}
						else if (collision.Index == 9)
						{
							if (!Parent.WicketKeeper.Animation.StartsWith("dive"))
							{
								// A keeper waiting at his stumps still goes to a ball at rest.
								if (!keeperAtStumps || Ball.Instance(Parent).State == Ball.BallState.AtRest)
								{
									// The keeper moves only once the ball is more than 11 units in
									// front of the stumps, or to a ball at rest. A bowled ball is left alone.
									if (Ball.Instance(Parent).Position.Y < Parent.Stumps[0].Position.Y - 11 || Ball.Instance(Parent).State == Ball.BallState.AtRest)
									{ //ball about to hit stumps? don't move keeper
										// A bowled ball leaves the keeper where he stands.
										if (Ball.Instance(Parent).State != Ball.BallState.Bowled){
											collision.Point.Z = 0;
											// For a fast unbounced edge the keeper keeps his
											// current Y and only shifts sideways.
											if (battingAux.edged && !Ball.Instance(Parent).Bounced && Ball.Instance(Parent).Velocity.Length() > 2)
											{
												collision.Point.Y = Parent.WicketKeeper.Position.Y;
											}

											collision.Point.X -= 8;

											// Clearing keeperToStumps here lets
											// CalculateBestKeeperPosition run again, since it
											// returns early while that flag is set.
											keeperToStumps = false;

											// An edge still far from the keeper and not at rest is left alone, and
											// the window shrinks with Reflexes. For example, with
											// Reflexes 80 the keeper holds while the ball is more
											// than 80 units away.
											if (battingAux.edged && Ball.Instance(Parent).State != Ball.BallState.AtRest && Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y + 100 - 25 * PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].Reflexes / 100)
											{
												//do nothing
											}
											else
											{
												CorrectPoint(Parent.WicketKeeper.Position, collision.Point);
												// The keeper moves at 0.55 of his scaled field
												// speed, slower than outfielders.
												Parent.WicketKeeper.MoveTo(delta, collision.Point, PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel) * 0.55f, Parent.Mode, Parent);
												nominated = collision.Index;
												if (boundaryNominated == collision.Index)
												{ //chasing stops boundary home
													boundaryNominated = -1;
												}
												keeperAtStumps = false;
												keeperToStumps = false;

											}
										}
									}
								}
							}
						}
						else if (collision.Index == 10)
						{ //bowler race onto stumps
							// The bowler runs at 0.75 of his scaled speed, and clearing both
							// stumps flags releases him from the stumps routine.
							collision.Point.Z = 0;
							nominated = collision.Index;
							if (boundaryNominated == collision.Index)
							{ //chasing stops boundary home
								boundaryNominated = -1;
							}
							Parent.Bowler.MoveTo(delta, collision.Point, PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel) * 0.75f, Parent.Mode, Parent);
							bowlerToStumps = false;
							bowlerAtStumps = false;
						}
					}
					else
					{
						// Reached when the chosen fielder is already marked attacked; he is still
						// sent to the point, without the dive and inPlace checks above.
						if (collision != null && collision.Index != -1 && collision.Index < 9)
						{ //fielders not in place; send them there
							Parent.Fielder[collision.Index].MoveTo(delta, collision.Point, PlayerDescriptionManager.Instance.List[Parent.Fielder[collision.Index].Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel), Parent.Mode, Parent);
							nominated = collision.Index;
							if (boundaryNominated == collision.Index)
							{ //chasing stops boundary home
								boundaryNominated = -1;
							}
						}
					}
					// The timestamp is updated only after a search, so RECHECK_TIME counts from
					// the last actual search.
					lastFieldCheckTime = DateTime.Now;

					ignore.Clear();
				}
			}

			// Ball-to-fielder contact is tested on every call, whether or not a search ran this
			// time.
			collision = FindBallFielderCollision(battingAux, delta, false);

			if (collision != null)
			{
				CheckWicket(battingAux, bowlingAux, collision, caller, () =>
				{
					if (isOut)
					{
						// For an edge or faint, a human or managed bowling side gets appealTime
						// set to MAX_TIME before the catch is processed.
						if (battingAux.edged || battingAux.faint)
						{
							if (!TeamManager.Instance.IsCPUBowling(Parent) || TeamManager.Instance.IsManagedBowling(Parent))
							{ //delay the appeal
								appealTime = MAX_TIME;
							}
						}
						// A catch is not credited while a referral is already in progress.
						if (!Game.alreadyReferred)
						{
							WicketCaught(battingAux, collision, caller);
						}
					}
				});
			}
			// The result is always false, so callers learn nothing from it.
			return false;
		}

		public void CalculateBestKeeperPosition(BattingAux battingAux, BowlingAux bowlingAux)
		{
			// A ball more than 8 units below the keeper's Y is left alone.
			if (Ball.Instance(Parent).Position.Y < Parent.WicketKeeper.Position.Y - 8)
			{ //ball about to hit stumps? don't move keeper
				return;
			}
			// A ball more than 16 units beyond the keeper and still moving away in Y is also
			// ignored.
			if (Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y + 16 && Ball.Instance(Parent).Velocity.Y > 0)
			{ //ball flying over keeper
				return;
			}
			if (keeperToStumps || keeperAtStumps || thrownToKeeper)
			{
				return;
			}
			int facingBats = Game.GetOriginalFacingBatsman();
			float delta = GameAux.GetLastDelta();
			if (!Parent.WicketKeeper.Animation.StartsWith("dive"))
			{

				// Work is done only for a ball travelling down in Y between the keeper and 8 units
				// short of the facing batsman, before the keeper has dived.
				if (!wDived && Ball.Instance(Parent).Velocity.Y < 0 && Ball.Instance(Parent).Position.Y < Parent.Batsman[facingBats].Position.Y - 8 && Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y && !didCheckKeeper)
				{
					float ang = (float)Math.Atan2(Ball.Instance(Parent).Position.Y - battingAux.GetBallCollisionPoint(battingAux.hitPadAt).Y, Ball.Instance(Parent).Position.X - battingAux.GetBallCollisionPoint(battingAux.hitPadAt).X); //ang of arrival of ball after hitting pad, to determine front/back foot
					bool skipKeeperCheck = false;
					// After a bounce, any slip the ball is heading straight at suppresses the
					// keeper's pass check.
					if (Ball.Instance(Parent).Bounced)
					{
						for (int j = 0; j < Parent.Fielders; j++)
						{
							if (Parent.Fielder[j].IsSlip() && IsBallGoingStraightToFielder(battingAux, Parent.Fielder[j].Position))
							{
								skipKeeperCheck = true;
								break;
							}
						}
					}
					// The right-hand pass point at the keeper's Y is computed once and reused
					// until the field resets it.
					if (keeperPassPosition == null)
					{
						keeperPassPosition = Ball.Instance(Parent).FindPassPosition(delta, 0, PlayerDescription.HandType.Right, Parent.WicketKeeper.Position.Y, Parent);
					}
					Vector3D p = keeperPassPosition;
					// The W component of the pass point is used as footInsert, the divisor for the
					// dive speed below.
					int footInsert = (int)p.W;
					// Despite its name, this flag comes from the facing batsman's BattingHand.
					bool keeperIsRightHanded = PlayerDescriptionManager.Instance.List[Parent.Batsman[facingBats].Name].BattingHand == PlayerDescription.HandType.Right; //most keepers are right-handers
					float distTime = Math.Max(0, Ball.Instance(Parent).Position.Y - (Parent.WicketKeeper.Position.Y + PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].Height)) / (Ball.Instance(Parent).Velocity.Y * delta);//take into account size of keeper (height)
					float lateralDist = Math.Abs(p.X - Parent.WicketKeeper.Position.X);//distance of keeper from pass point laterally
					// A pass is worth going for only if the ball is faster than 2 and the lateral
					// gap exceeds 10 - 2 × speed; at speed 3 the gap must exceed 4.
					bool goodPass = Ball.Instance(Parent).Velocity.Length() > 2 && lateralDist > 10 - 2 * Ball.Instance(Parent).Velocity.Length() && !bowlingAux.spin;
					// Precedence makes this (goodPass and not skipped) or Z above 2, so a pass
					// higher than 2 always counts.
					goodPass = goodPass && !skipKeeperCheck || p.Z > 2;

					bool isSlip = false;
					bool divedSlip = false;
					// Only the first slip in Fielder order is checked; a pass point beyond him on
					// the slip side cancels the keeper's attempt.
					for (int i = 0; i < Parent.Fielders; i++)
					{
						if (Parent.Fielder[i].FieldPosition.ToLower().IndexOf("slip") != -1)
						{
							if (keeperIsRightHanded && p.X < Parent.Fielder[i].Position.X || (!keeperIsRightHanded && p.X > Parent.Fielder[i].Position.X))
							{ //avoid slips
								goodPass = false;
							}
							isSlip = true;
							break;
						}
					}
					// divedSlip is set when, on an edge, any slip is diving or already listed in
					// dived.
					for (int i = 0; i < Parent.Fielders; i++)
					{
						if (Parent.Fielder[i].FieldPosition.ToLower().IndexOf("slip") != -1 && battingAux.edged)
						{
							if (Parent.Fielder[i].FieldPosition.ToLower().IndexOf("slip") != -1 && Parent.Fielder[i].Animation.StartsWith("div") || dived.Contains(Parent.Fielder[i].Name))
							{
								divedSlip = true;
								break;
							}
						}
					}
					if (!isSlip || !divedSlip)
					{
						// This overrides the earlier goodPass result, and the second pass point is
						// cached using the hand from the flag above.
						if (battingAux.edged || Ball.Instance(Parent).Velocity.Y < 0)
						{ //edge down leg
							goodPass = true;
							if (keeperPassPosition2 == null)
							{
								keeperPassPosition2 = Ball.Instance(Parent).FindPassPosition(delta, 1, keeperIsRightHanded ? PlayerDescription.HandType.Right : PlayerDescription.HandType.Left, Parent.WicketKeeper.Position.Y, Parent);
							}
							Vector3D p2 = keeperPassPosition2;

							// The keeper stays put while the ball is more than 100 units beyond
							// him.
							dontMoveKeeper = Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y + 100;

							for (int i = 0; i < Parent.Fielders; i++)
							{
								if (Parent.Fielder[i].IsSlip())
								{

									if (p2.X >= Parent.Fielder[i].Position.X - (keeperIsRightHanded ? 4 : 4))
									{
										// A slip within 4 units of the pass point in X and 16 in Y
										// takes the catch standing if a roll under the keeper's
										// Accuracy succeeds; the keeper stops and leaves it.
										if (p2.X <= Parent.Fielder[i].Position.X + (keeperIsRightHanded ? 4 : 4) && p2.Y <= Parent.Fielder[i].Position.Y + 16 && Resources.Maths.Random.Rand.NextDouble() < PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].Accuracy / 100f && Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y + 8)
										{ //catch the chance on feet
											dontMoveKeeper = true;
											Parent.WicketKeeper.ForceStop();
											goodPass = false;
											break;
										}
									}

								}
							}
						}
					}
					for (int i = 0; i < Parent.Fielders; i++)
					{
						// The ball's path is extended 1000 velocity steps and tested against each
						// slip's 16×32 box; any hit cancels the dive.
						if (Parent.Fielder[i].IsSlip() && Physics.Physics.DoesLineIntersectBox(Parent.Fielder[i].Position.X, Parent.Fielder[i].Position.Y, 16, 32, Ball.Instance(Parent).Position.X, Ball.Instance(Parent).Position.Y, Ball.Instance(Parent).Position.X + Ball.Instance(Parent).Velocity.X * 1000, Ball.Instance(Parent).Position.Y + Ball.Instance(Parent).Velocity.Y * 1000))
						{ //if a slip is in the way, do not dive (cut it out)
							goodPass = false;
							break;
						}
					}

					if (lateralDist < 140 && !dontMoveKeeper && !wDived && !divedSlip && goodPass && !bowlingAux.spin && Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y - 8)
					{ //added counter for bowling y pos to ensure the ball will go to the batsman

						if (Ball.Instance(Parent).Position.Y < Parent.WicketKeeper.Position.Y + (bowlingAux.spin ? 10 : 100))
						{
							// Setting wDived and listing the keeper in dived keeps him from being
							// sent into a second dive by the check above.
							wDived = true;
							dived.Add(Parent.WicketKeeper.Name);
							Vector3D v = p.Copy();
							// The target is clamped to within 30 units of the keeper in X.
							if (v.X - Parent.WicketKeeper.Position.X < -30)
							{
								v.X = Parent.WicketKeeper.Position.X - 30;
							}
							if (v.X - Parent.WicketKeeper.Position.X > 30)
							{
								v.X = Parent.WicketKeeper.Position.X + 30;
							}
							v.X -= 8;
							v.Y -= 8;
							{
								// For example lateralDist 40 with footInsert 20 gives 2; the
								// result is capped at 3.
								float diveSpeedFactor = Math.Min(3, lateralDist / footInsert);
								// The target is pushed 25 units further in the direction the ball
								// is moving in X.
								if (Ball.Instance(Parent).Velocity.X < 0)
								{
									v.X -= 25;
								}
								else if (Ball.Instance(Parent).Velocity.X > 0)
								{
									v.X += 25;
								}

								float diveDist = Math.Abs(v.X - Parent.WicketKeeper.Position.X);
								int slipIndex = -1;
								int slip2Index = -1;
								for (int i = 0; i < Parent.Fielders; i++)
								{
									if (Parent.Fielder[i].FieldPosition.ToLower().IndexOf("slip") != -1)
									{
										if ((battingAux.edged || battingAux.insideEdge) || Ball.Instance(Parent).Velocity.Y < 0)
										{
											if (!bowlingAux.bounced)
											{ //if bounced we won't mess with it
												// int.Parse on the first character of FieldPosition
												// throws a FormatException if that character is not
												// a digit.
												int ind = int.Parse(Parent.Fielder[i].FieldPosition[0].ToString());
												int dinx = int.MaxValue;
												Vector3D q = Ball.Instance(Parent).FindPassPosition(delta, Parent.Fielder[i].Position, Parent);
												// A null pass point falls back to the ball's current
												// position so the nearest-slip search still has a
												// point to measure from.
												if (q == null)
												{ //edge goes on ground, no need to reassign
													q = Ball.Instance(Parent).Position.Copy();
												}
												for (int j = 0; j < Parent.Fielders; j++)
												{
													if (Parent.Fielder[j].FieldPosition.ToLower().IndexOf("slip") != -1)
													{
														int dx = (int)Math.Abs(q.X - Parent.Fielder[j].Position.X);
														if (dx < dinx)
														{
															dinx = dx;
															ind = j;
														}
													}
												}

												if (ind == i)
												{
													slipIndex = i;
												}

												ind = int.Parse(Parent.Fielder[i].FieldPosition[0].ToString());
												dinx = int.MaxValue;
												q = Ball.Instance(Parent).FindPassPosition(delta, Parent.Fielder[i].Position, Parent);
												if (q == null)
												{ //edge goes on ground, no need to reassign
													q = Ball.Instance(Parent).Position.Copy();
												}
												for (int j = 0; j < Parent.Fielders; j++)
												{
													if (Parent.Fielder[j].FieldPosition.ToLower().IndexOf("slip") != -1)
													{
														int dx = (int)Math.Abs(q.X - Parent.Fielder[j].Position.X);
														if (dx < dinx)
														{
															dinx = dx;
															ind = j;
														}
													}
												}

												if (ind == i)
												{
													slip2Index = i;
												}

											}
										}
									}
								}

								// A dive needs a gap over 4, a speed factor above both 1 and the
								// keeper's level-reduced field speed, and a roll under
								// Reflexes/100.
								if (lateralDist > 4 && (diveSpeedFactor > 1 && diveSpeedFactor > PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].AdjustedFieldSpeed * (1 - GetAdjustedFielderSpeedForLevel)) && Resources.Maths.Random.Rand.NextDouble() < PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].Reflexes / 100f)
								{
									// In career mode, a keeper who is the career player dives only
									// when WillDive is set; other keepers dive as usual.
									if (!Parent.isCareer || ((Parent.FindCareerPlayer() == Parent.WicketKeeper.Name && WillDive) || (Parent.FindCareerPlayer() != Parent.WicketKeeper.Name)))
									{
										v.Y = Parent.WicketKeeper.Position.Y;
										Parent.WicketKeeper.DiveTo(delta, v, PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].AdjustedFieldSpeed * diveSpeedFactor, Parent.Mode, Parent, PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel)); //make sure keeper gets there in time
										// Game time is slowed by FIELDER_DIVE_SLOW for the dive.
										Parent.SlowDown(FIELDER_DIVE_SLOW);
									}
								}
								else if (battingAux.edged || battingAux.faint || (Ball.Instance(Parent).Velocity.Y < 0 && (Math.Abs(Ball.Instance(Parent).Velocity.X) / Math.Abs(Ball.Instance(Parent).Velocity.Y)) <= 0.4f))
								{

									p.Z = 0;
									keeperToStumps = false;

									if (battingAux.edged && !Ball.Instance(Parent).Bounced)
									{
										p.Y = Parent.WicketKeeper.Position.Y;
									}
									// Same Reflexes window as in MoveFielders: with Reflexes 80
									// the keeper holds while the ball is more than 80 units away.
									if (battingAux.edged && Ball.Instance(Parent).Position.Y > Parent.WicketKeeper.Position.Y + 100 - 25 * PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].Reflexes / 100)
									{
										//do nothing
									}
									else
									{
										// Shifts of 4 units or less are skipped.
										if (Math.Abs(p.X - Parent.WicketKeeper.Position.X) > 4)
										{
											CorrectPoint(Parent.WicketKeeper.Position, p);
											Parent.WicketKeeper.MoveTo(delta, p, PlayerDescriptionManager.Instance.List[Parent.WicketKeeper.Name].AdjustedFieldSpeed * (1) * (1 + GetAdjustedFielderSpeedForLevel) * 0.55f, Parent.Mode, Parent);
											keeperToStumps = false;
											keeperAtStumps = false;
										}

									}
								}
							}
						}
					}
				}
			}
		}
		private bool IsBallCloseToBatsman(GameAux gameAux)
		{
			int facingBats = gameAux.GetOriginalFacingBatsman();
			// The offsets shift the centre 8 units in X and 16 in Y from the batsman; for example
			// a ball 40 right and 20 above gives 48 and 36, a distance of 60, which is under the
			// 64 limit.
			float dx = Ball.Instance(Parent).Position.X - Parent.Batsman[facingBats].Position.X + 8;
			float dy = Ball.Instance(Parent).Position.Y - Parent.Batsman[facingBats].Position.Y + 16;
			return Math.Sqrt(dx * dx + dy * dy) < 64;
		}
	}
}
