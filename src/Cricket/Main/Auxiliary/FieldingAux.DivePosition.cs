/*
 * Decides, on a throttled schedule, which fielders should walk to the ball or dive for it. The
 * single method first filters fielders by quadrant, by distance from travelOrigin, by position
 * type and by the state lists. It then predicts where each remaining fielder could meet the ball
 * using the Ball prediction helpers, and applies distance, timing and random skill gates. Slip and
 * short positions take their own path: one slip is nominated by its X distance to the ball's pass
 * point and may be moved with MoveTo instead of diving. Shared fields such as needToDive, dived,
 * dazed, attacked, bouncePosition, catchPosition, nominated and update are read or written here,
 * and lastFielderDiveCheck is stamped at the end to throttle the next call.
 */
using System;
using Cricket.Main.GameObject;
using static Cricket.Resources.Maths.Random;
using Cricket.Utility.Maths;

namespace Cricket.Main.Auxiliary
{
	public partial class FieldingAux
	{
		/// <summary>
		/// Runs the dive decision for every fielder in one call. Work for a single fielder ends
		/// through continue or by falling out of the nested checks. The effects are calls to MoveTo
		/// or DiveTo, Parent.SlowDown, and writes to nominated, update, catchPosition,
		/// bouncePosition, anySlipDived and dived.
		/// </summary>
		public void CalculateBestFielderDivePosition(BattingAux battingAux)
		{
			// There are two early exits. The first is a squared ball speed below 3 while the ball
			// is inside the ellipse at 0.75 of the boundary size around the pitch centre, or below
			// 2.5 outside it. The second is too little time since the last check, and that wait
			// shrinks with speed: a squared speed of 10 gives 1500 / 10 = 150 ms, and 30 gives 50
			// ms. Because the first test already rejects squared speeds below 2.5, the division
			// never sees zero.
			if (Ball.Instance(Parent).Velocity.Length2() < (Cricket.Resources.Maths.Maths.IsPointInsideEllipse(Ball.Instance(Parent).Position.X, Ball.Instance(Parent).Position.Y, Parent.PitchDescription.BoundarySizeW * .75f, Parent.PitchDescription.BoundarySizeH * .75f, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2) ? 3 : 2.5f) || DateTime.Now.Subtract(lastFielderDiveCheck).TotalMilliseconds < (1500 / Ball.Instance(Parent).Velocity.Length2()))
				return;

			// The facing batsman's index is needed only by FindPassLinePosition2 further down, and
			// delta scales every run and time estimate.
			int facingBatsman = Game.GetOriginalFacingBatsman();
			float delta = GameAux.GetLastDelta();
			// Used in the fielder filter: while a boundary rider is in place, only fielders
			// outside the half-size ellipse pass it.
			bool boundaryRiderInPlace = IsBoundaryRiderInPlace(battingAux);
			bool isWicketKeeperDiving = Parent.WicketKeeper.IsDiving();
			// True when the keeper is already diving or the ball is heading straight at the
			// keeper. In either case needToDive is cleared and no fielder is processed in this
			// call.
			bool hasHitPitch = isWicketKeeperDiving || IsBallGoingStraightToFielder(battingAux, Parent.WicketKeeper.Position);
			// Starts from the current slip state and is set locally once a short fielder passes
			// the dive gate. That blocks any later short fielder in this same loop through the
			// short-position test.
			bool anySlipDived = HasAnySlipDived();

			// This method only ever clears needToDive. While it is still set,
			// DetermineIfDiveNeeded is called before the gate below reads needToDive and
			// toCheckDive again.
			if (!hasHitPitch && needToDive)
				DetermineIfDiveNeeded();
			else
				needToDive = false;

			// All three conditions must hold, so a single failing one skips the whole fielder loop
			// while lastFielderDiveCheck is still stamped.
			if (!hasHitPitch && needToDive && toCheckDive)
			{
				// The sign of the ball's offset from the pitch centre on each axis (-1, 0 or 1)
				// gives its quadrant. A ball exactly on an axis gets 0 and matches only fielders
				// who are also exactly on that axis.
				float ballSideX = (float)Math.Sign(Ball.Instance(Parent).Position.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2));
				float ballSideY = (float)Math.Sign(Ball.Instance(Parent).Position.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2));

				for (int f = 0; f < Parent.Fielders; f++)
				{
					// Fielders whose animation starts with dive, or whose name is in dived, are
					// passed over.
					if (!Parent.Fielder[f].Animation.StartsWith("dive") && !dived.Contains(Parent.Fielder[f].Name))
					{
						float fielderSideX = (float)Math.Sign(Parent.Fielder[f].ActualPosition.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2));
						float fielderSideY = (float)Math.Sign(Parent.Fielder[f].ActualPosition.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2));

						// Only fielders in the ball's quadrant go on. For example, a ball at
						// offset (+40, -10) from the centre matches only fielders with a positive
						// X offset and a negative Y offset.
						if (fielderSideX == ballSideX && fielderSideY == ballSideY)
						{
							float d1x = Parent.Fielder[f].ActualPosition.X - travelOrigin.X;
							float d1y = Parent.Fielder[f].ActualPosition.Y - travelOrigin.Y;

							float d2x = Ball.Instance(Parent).Position.X - travelOrigin.X;
							float d2y = Ball.Instance(Parent).Position.Y - travelOrigin.Y;

							float m1 = d1x * d1x + d1y * d1y;
							float m2 = d2x * d2x + d2y * d2y;

							// Squared distances from travelOrigin: the fielder is considered only when the
							// ball is no farther from travelOrigin than the fielder is. Comparing squares
							// avoids a square root.
							if (m2 <= m1)
							{
								if (!dived.Contains(Parent.Fielder[f].Name))
								{
									// Skill against pace, or depth. A fielder passes if no
									// boundary rider is in place and Accuracy / 100 * 5 exceeds
									// ball speed / 5 * 0.8, or if the fielder stands outside the
									// ellipse at half the boundary size. Faster balls therefore
									// leave only the more accurate close fielders, while deep
									// fielders pass on position alone.
									if ((!boundaryRiderInPlace && PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].Accuracy / 100 * 5 > Ball.Instance(Parent).Velocity.Length() / 5 * .8f) || !Cricket.Resources.Maths.Maths.IsPointInsideEllipse(Parent.Fielder[f].ActualPosition.X, Parent.Fielder[f].ActualPosition.Y, Parent.PitchDescription.BoundarySizeW * .5f, Parent.PitchDescription.BoundarySizeH * .5f, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2))
									{
										if (needToDive)
										{
											// Passes unless the fielder is both listed in dived or
											// dazed and already in a dive animation.
											if ((!dived.Contains(Parent.Fielder[f].Name) && !dazed.Contains(Parent.Fielder[f].Name)) || !Parent.Fielder[f].Animation.StartsWith("dive"))
											{
												// Slips are left out entirely while the keeper is
												// diving.
												if (Parent.Fielder[f].FieldPosition.IndexOf("slip") == -1 || !isWicketKeeperDiving)
												{
													// catchingPositionIsShort switches every later check
													// to the short-catch rules: tighter limits and
													// sideways movement only. slipIsFirstLine and
													// isNominatedToCatch decide which slip may step
													// across to the ball instead of diving.
													bool catchingPositionIsShort = false;
													bool slipIsFirstLine = false;
													bool isNominatedToCatch = false;

													// slipsNumber stays -1 for non-slip fielders, so the
													// f == slipsNumber - 1 test below can never match
													// them.
													int slipsNumber = -1;

													if (Parent.Fielder[f].FieldPosition.ToLower().IndexOf("slip") != -1)
													{
														// Slip logic applies only to an edge, an inside edge
														// or a ball moving towards negative Y, and only
														// before the bounce.
														if (battingAux.edged || battingAux.insideEdge || Ball.Instance(Parent).Velocity.Y < 0)
														{
															if (!Ball.Instance(Parent).Bounced)
															{
																catchingPositionIsShort = true;
																slipIsFirstLine = false;

																int closestSlip = -1;

																// Reads the slip number from the first character of
																// FieldPosition for every fielder marked by IsSlip.
																// Those positions must start with a digit, or
																// int.Parse throws a FormatException. slipsNumber
																// ends as the highest such number.
																for (int j = 0; j < Parent.Fielder.Length; j++)
																{
																	if (Parent.Fielder[j].IsSlip())
																	{
																		slipsNumber = Math.Max(slipsNumber, int.Parse(Parent.Fielder[j].FieldPosition[0] + ""));
																		closestSlip = Math.Min(slipsNumber, int.Parse(Parent.Fielder[j].FieldPosition[0] + ""));
																	}
																}

																int tmpDistance = int.MaxValue;
																// Falls back to the ball's current position when no
																// pass position is found, so passPosition is never null
																// below.
																Vector3D passPosition = Ball.Instance(Parent).FindPassPosition(delta, Parent.Fielder[f].Position, Parent);

																if (passPosition == null)
																	passPosition = Ball.Instance(Parent).Position.Copy();

																// Replaces slipsNumber with the 1-based index of the
																// slip fielder nearest, in X only, to the ball's
																// pass position. With pass X = 100, a slip at index
																// 2 with X = 105 and one at index 3 with X = 130,
																// the first gives path 5 and slipsNumber becomes 3.
																// Paths are truncated to integers and the comparison
																// is strict, so a tie keeps the earlier slip.
																for (int s = 0; s < Parent.Fielders; s++)
																{
																	if (Parent.Fielder[s].FieldPosition.ToLower().IndexOf("slip") != -1)
																	{
																		int path = (int)Math.Abs(passPosition.X - Parent.Fielder[s].Position.X);

																		if (path < tmpDistance)
																		{
																			tmpDistance = path;
																			slipsNumber = s + 1;
																		}
																	}
																}

																// Both flags are set when that nearest-slip number
																// equals the digit at the start of this fielder's
																// FieldPosition, for example nearest index 3 and a
																// position beginning with 3.
																if (slipsNumber == int.Parse(Parent.Fielder[f].FieldPosition[0] + ""))
																	slipIsFirstLine = true;

																if (slipsNumber == int.Parse(Parent.Fielder[f].FieldPosition[0] + ""))
																	isNominatedToCatch = true;
															}
														}
													}

													// Any position containing "short" whose fielder
													// stands at a lower Y than Stumps[0] also uses the
													// short-catch rules, but never as the first-line
													// slip.
													if (Parent.Fielder[f].FieldPosition.ToLower().IndexOf("short") != -1 && Parent.Fielder[f].ActualPosition.Y < Parent.Stumps[0].Position.Y)
													{
														catchingPositionIsShort = true;
														slipIsFirstLine = false;
													}

													// Non-short fielders always go on. A short fielder
													// goes on only if no slip has dived yet, its index
													// equals slipsNumber - 1, the ball was edged or
													// travels at least as much along Y as along X, and
													// the ball has not bounced. With slipsNumber 3 from
													// the scan above, only Fielder[2] passes.
													if (!catchingPositionIsShort || (!(hasHitPitch || anySlipDived) && f == slipsNumber - 1 && (battingAux.edged || battingAux.insideOrBottomEdge || battingAux.topEdged || Math.Abs(Ball.Instance(Parent).Velocity.Y) >= Math.Abs(Ball.Instance(Parent).Velocity.X)) && !Ball.Instance(Parent).Bounced))
													{
														// Short fielders also need battingAux.edged.
														if (!catchingPositionIsShort || battingAux.edged)
														{
															// found records whether any non-slip fielder is
															// already diving. If one is, only fielders outside
															// the half-size ellipse go on.
															bool found = false;

															for (int fi = 0; fi < Parent.Fielders; fi++)
															{
																if (Parent.Fielder[fi].FieldPosition.ToLower().IndexOf("slip") == -1 && Parent.Fielder[fi].Animation.StartsWith("dive"))
																	found = true;
															}

															if (!found || !Cricket.Resources.Maths.Maths.IsPointInsideEllipse(Parent.Fielder[f].ActualPosition.X, Parent.Fielder[f].ActualPosition.Y, Parent.PitchDescription.BoundarySizeW * .5f, Parent.PitchDescription.BoundarySizeH * .5f, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2))
															{
																float hx = Ball.Instance(Parent).Velocity.X;
																float hy = Ball.Instance(Parent).Velocity.Y;
																float dx = Parent.Fielder[f].Velocity.X;
																float dy = Parent.Fielder[f].Velocity.Y;
																float rx = Parent.Fielder[f].ActualPosition.X - Ball.Instance(Parent).Position.X;
																float ry = Parent.Fielder[f].ActualPosition.Y - Ball.Instance(Parent).Position.Y;

																bool isBallGoingAwayFromFielderAndOnHisDirection = Math.Sign(hx) != Math.Sign(dx) && Math.Sign(hy) != Math.Sign(dy)
																	&& Math.Sign(rx) == Math.Sign(hx) && Math.Sign(ry) == Math.Sign(hy);

																// Short fielders stop here while the keeper's
																// animation starts with div.
																if (!catchingPositionIsShort || !(Parent.WicketKeeper.Animation.StartsWith("div")))
																{
																	if (!catchingPositionIsShort)
																	{
																		// Non-short fielders within 0.2 of the boundary
																		// radii from the pitch centre are skipped. Offsets
																		// (30, 40) with radii 300 and 400 give (0.1, 0.1), a
																		// length of about 0.14, so that fielder gives up.
																		float fielderOffsetX = Parent.Fielder[f].ActualPosition.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2);
																		float fielderOffsetY = Parent.Fielder[f].ActualPosition.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2);
																		float fielderScaledX = fielderOffsetX / Field.Instance(Parent).BoundaryRadiusW;
																		float fielderScaledY = fielderOffsetY / Field.Instance(Parent).BoundaryRadiusH;
																		float fielderDistanceFromCenter = (float)Math.Sqrt(fielderScaledX * fielderScaledX + fielderScaledY * fielderScaledY);

																		if (fielderDistanceFromCenter < 0.2f)
																			continue;
																	}

																	// Short fielders stop when the ball's Y is more than
																	// 100 beyond their own.
																	if (!catchingPositionIsShort || !(Ball.Instance(Parent).Position.Y > Parent.Fielder[f].Position.Y + 100))
																	{
																		dx = Parent.Fielder[f].ActualPosition.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2);
																		dy = Parent.Fielder[f].ActualPosition.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2);
																		hx = Ball.Instance(Parent).Position.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2);
																		hy = Ball.Instance(Parent).Position.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2);

																		float hypo1 = (float)Math.Sqrt(dx * dx + dy * dy);
																		float hypo2 = (float)Math.Sqrt(hx * hx + hy * hy);
																		float max = (float)Math.Sqrt(Field.Instance(Parent).BoundaryRadiusW * Field.Instance(Parent).BoundaryRadiusW + Field.Instance(Parent).BoundaryRadiusH * Field.Instance(Parent).BoundaryRadiusH);

																		float limit3 = 300 + 50 * Ball.Instance(Parent).Velocity.Length() + (hypo1 / max) * 125;
																		limit3 = Math.Min(600, limit3);

																		// Goes on only for short fielders, or when the ball
																		// is not more than 50 units farther from the pitch
																		// centre than the fielder: hypo2 = 200 and hypo1 =
																		// 160 give 150 > 160, which is false, so it
																		// continues. Inside, limit3 becomes 300, or 100 for
																		// short fielders, and is the limit handed to
																		// FindPassLinePosition2.
																		if (catchingPositionIsShort || !(hypo2 - 50 > hypo1))
																		{
																			limit3 = 300;

																			if (catchingPositionIsShort)
																				limit3 = 100;

																			float ballVelocityX = Ball.Instance(Parent).Velocity.X;
																			float ballVelocityY = Ball.Instance(Parent).Velocity.Y;
																			Vector3D predictedCatchPosition = null;
																			var groundBall = Ball.Instance(Parent).Position.Copy();
																			groundBall.Z = 0;
																			float d2 = groundBall.Sub(Parent.Fielder[f].ActualPosition).Length();

																			// There are three predictions. Short fielders use
																			// FindPassPositionY at their own position. A ball in
																			// the air that has not bounced uses
																			// FindCatchPosition, whose result is also stored in
																			// the catchPosition field. Anything else uses
																			// FindPassLinePosition2 with the fielder, the facing
																			// batsman, the ball velocity and limit3.
																			if (catchingPositionIsShort)
																			{
																				predictedCatchPosition = Ball.Instance(Parent).FindPassPositionY(delta, Parent.Fielder[f].ActualPosition, Parent);
																			}
																			else 
																			if (!Ball.Instance(Parent).Bounced && Ball.Instance(Parent).InAir && hypo1 > 0.25f)
																			{
																				if (catchingPositionIsShort)
																				{
																					predictedCatchPosition = Ball.Instance(Parent).FindSlipCatchPosition(Parent.Fielder[f].ActualPosition.Y, delta, Parent.InningStatistics[Parent.InningNumber].Over.Count, Parent);
																				}
																				else
																				{
																					catchPosition = Ball.Instance(Parent).FindCatchPosition(delta, Parent.InningStatistics[Parent.InningNumber].Over.Count, Parent);
																					predictedCatchPosition = catchPosition;
																				}

																				// An air catch point lower than 1 or higher than 7
																				// is dropped, which leaves this fielder with no
																				// action in this call.
																				if (predictedCatchPosition.Z > 7 || predictedCatchPosition.Z < 1)
																					predictedCatchPosition = null;
																			}
																			else
																			{
																				predictedCatchPosition = Ball.Instance(Parent).FindPassLinePosition2(delta, Parent.Fielder[f].ActualPosition, Parent.Batsman[facingBatsman].ActualPosition, ballVelocityX, ballVelocityY, limit3, Parent);
																			}

																			// ballHeight and initialCatchPosition keep the
																			// prediction as first found, because
																			// predictedCatchPosition is later clamped, stepped
																			// and shifted. The run time, the catch distance and
																			// the past-the-catch test all use this copy.
																			float ballHeight = predictedCatchPosition != null ? predictedCatchPosition.Z : 0;
																			Vector3D initialCatchPosition = predictedCatchPosition != null ? predictedCatchPosition.Copy() : null;

																			if (predictedCatchPosition != null)
																			{
																				float img1x = predictedCatchPosition.X - Parent.Fielder[f].Position.X;
																				float img1y = predictedCatchPosition.Y - Parent.Fielder[f].Position.Y;

																				// For short fielders only the X gap counts, since
																				// they move sideways along their own line.
																				if (catchingPositionIsShort)
																					img1y = 0;

																				float imgDistance1 = (float)Math.Sqrt(img1x * img1x + img1y * img1y);

																				// Near enough to take the ball without diving: the
																				// gap must be under 32 - speed * 4 (or * 1 for short
																				// fielders) and inside the 0.6 ellipse. At speed 3 a
																				// deep fielder needs a gap under 20 and a short one
																				// under 29. A short fielder becomes nominated and
																				// walks to the point, kept on its own Y at ground
																				// level. update is raised in both cases.
																				if (imgDistance1 < 32 - Ball.Instance(Parent).Velocity.Length() * (catchingPositionIsShort?1:4) && Cricket.Resources.Maths.Maths.IsPointInsideEllipse(predictedCatchPosition.X, predictedCatchPosition.Y, Parent.PitchDescription.BoundarySizeW * .6f, Parent.PitchDescription.BoundarySizeH * .6f, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2))
																				{
																					if (catchingPositionIsShort)
																					{
																						nominated = f;
																						predictedCatchPosition.Y = Parent.Fielder[f].Position.Y;
																						predictedCatchPosition.Z = 0;

																						Parent.Fielder[f].MoveTo(delta, predictedCatchPosition, PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedFieldSpeed, Parent.Mode, Parent);
																					}

																					update = true;
																				}
																				else
																				{
																					// Farther fielders face a distance cap and a random
																					// chance that grows with speed. Inside the 0.6
																					// ellipse the gap must be at most 125 and the draw
																					// at most speed / 4, so speed 2 passes about half
																					// the time. Outside it the limits are 250 and speed
																					// / 2.
																					if (!catchingPositionIsShort)
																					{
																						if (Cricket.Resources.Maths.Maths.IsPointInsideEllipse(predictedCatchPosition.X, predictedCatchPosition.Y, Parent.PitchDescription.BoundarySizeW * .6f, Parent.PitchDescription.BoundarySizeH * .6f, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2))
																						{
																							float lDistance2 = predictedCatchPosition.Sub(Parent.Fielder[f].ActualPosition).Length();

																							if (lDistance2 > 125)
																								continue;

																							if (Rand.NextDouble() > Ball.Instance(Parent).Velocity.Length() / 4)
																								continue;
																						}
																						else
																						{
																							float lDistance2 = predictedCatchPosition.Sub(Parent.Fielder[f].ActualPosition).Length();

																							if (lDistance2 > 250 || Rand.NextDouble() > Ball.Instance(Parent).Velocity.Length() / 2)
																								continue;
																						}
																					}

																					if (predictedCatchPosition != null)
																					{
																						// zz marks a prediction outside the 0.9 ellipse.
																						bool zz = !Cricket.Resources.Maths.Maths.IsPointInsideEllipse(predictedCatchPosition.X, predictedCatchPosition.Y, Parent.PitchDescription.BoundarySizeW * .9f, Parent.PitchDescription.BoundarySizeH * .9f, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2);

																						if (zz)
																						{
																							float iniD = Ball.Instance(Parent).Position.Sub(Parent.Fielder[f].ActualPosition).Length();
																							float nowD = Ball.Instance(Parent).Position.Sub(predictedCatchPosition).Length();

																							if (!catchingPositionIsShort && !Ball.Instance(Parent).Bounced)
																							{
																								// For deep, unbounced balls the prediction is pushed
																								// in steps of ball-speed length until it is at least
																								// as far from the ball as the fielder is.
																								while (nowD < iniD)
																								{
																									Vector3D step = Ball.Instance(Parent).Position.Add(predictedCatchPosition).Normalize().Multiply(
																									Ball.Instance(Parent).Velocity.Length());

																									predictedCatchPosition = predictedCatchPosition.Add(step);

																									nowD = Ball.Instance(Parent).Position.Sub(predictedCatchPosition).Length();
																								}
																							}
																						}

																						Vector3D ballGroundPosition = Ball.Instance(Parent).Position.Copy();
																						ballGroundPosition.Z = 0;

																						float ballTimeToCatch = predictedCatchPosition.Sub(ballGroundPosition).Length() / (Ball.Instance(Parent).Velocity.Length() * delta);
																						float fielderTimeToBall = Parent.Fielder[f].ActualPosition.Sub(ballGroundPosition).Length() / (PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedFieldSpeed * delta * (1 + GetAdjustedFielderSpeedForLevel));
																						// catchDistance is measured to the first prediction,
																						// before any shift, and ballDistance to the ball's
																						// ground point.
																						float catchDistance = initialCatchPosition.Sub(Parent.Fielder[f].ActualPosition).Length();
																						float ballDistance = ballGroundPosition.Sub(Parent.Fielder[f].ActualPosition).Length();
																						float fielderRatioX = (Parent.Fielder[f].ActualPosition.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(Parent).BoundaryRadiusW;
																						float fielderRatioY = (Parent.Fielder[f].ActualPosition.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)) / Field.Instance(Parent).BoundaryRadiusH;
																						float fielderCentreRatio = (float)Math.Sqrt(fielderRatioX * fielderRatioX + fielderRatioY * fielderRatioY);

																						// A new limit3 for the catch distance: 150, plus 125
																						// if the prediction lies outside the 0.75 ellipse or
																						// 75 if inside, plus 75 * speed / 4. At speed 4
																						// inside, that is 150 + 75 + 75 = 300. Short
																						// fielders use 150.
																						limit3 = 150 + (!Cricket.Resources.Maths.Maths.IsPointInsideEllipse(predictedCatchPosition.X, predictedCatchPosition.Y, Parent.PitchDescription.BoundarySizeW * .75f, Parent.PitchDescription.BoundarySizeH * .75f, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2) ? 125 : 75) + 75 * Ball.Instance(Parent).Velocity.Length() / 4;

																						if (catchingPositionIsShort)
																							limit3 = 150;

																						if (!(catchDistance > limit3))
																						{
																							bool reachable = true;
																							// The ball must also be within 250 of the fielder,
																							// or 350 when the prediction lies outside the 0.75
																							// ellipse.
																							reachable = reachable && ballDistance < 250 + (!Cricket.Resources.Maths.Maths.IsPointInsideEllipse(predictedCatchPosition.X, predictedCatchPosition.Y, Parent.PitchDescription.BoundarySizeW * .75f, Parent.PitchDescription.BoundarySizeH * .75f, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2) ? 100 : 0);

																							if (reachable)
																							{
																								// Short fielders go on only while the ball's Y is
																								// below that of Stumps[0].
																								if (!catchingPositionIsShort || Ball.Instance(Parent).Position.Y < Parent.Stumps[0].Position.Y)
																								{
																									float runTime = catchDistance / (PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedFieldSpeed * delta * (1 + GetAdjustedFielderSpeedForLevel));
																									// minimumRunSpeed is the oriSpeed that must be
																									// exceeded for a dive.
																									float minimumRunSpeed = 1.25f;

																									// Fielders marked true in attacked are skipped, and
																									// a missing key counts as not marked.
																									if (!attacked.ContainsKey(Parent.Fielder[f].Name) || !attacked[Parent.Fielder[f].Name])
																									{
																										Vector3D runDirection = predictedCatchPosition.Sub(Parent.Fielder[f].ActualPosition).Normalize();
																										float runDistance = predictedCatchPosition.Sub(Parent.Fielder[f].ActualPosition).Length();
																										float slipAllowance = catchingPositionIsShort ? 50 / Math.Max(1, Ball.Instance(Parent).Velocity.Length() - 2) : 0;

																										// A deep fielder within 32 of an airborne, unbounced
																										// ball takes no action here, while short fielders
																										// always go on.
																										if (!Ball.Instance(Parent).InAir || Ball.Instance(Parent).Bounced || !(runDistance < 32) || catchingPositionIsShort)
																										{
																											// A prediction outside the 0.995 ellipse is pulled
																											// back along its direction from the pitch centre to
																											// 0.98 of the boundary radii. A normalised offset of
																											// (1.2, 0) becomes (1, 0), so X is set to the centre
																											// plus 0.98 * BoundaryRadiusW.
																											if (!Cricket.Resources.Maths.Maths.IsPointInsideEllipse(predictedCatchPosition.X, predictedCatchPosition.Y, Parent.PitchDescription.BoundarySizeW * .995f, Parent.PitchDescription.BoundarySizeH * .995f, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2))
																											{
																												float boundaryX = (predictedCatchPosition.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(Parent).BoundaryRadiusW;
																												float boundaryY = (predictedCatchPosition.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)) / Field.Instance(Parent).BoundaryRadiusH;
																												float boundaryLength = (float)Math.Sqrt(boundaryX * boundaryX + boundaryY * boundaryY);

																												boundaryX /= boundaryLength;
																												boundaryY /= boundaryLength;

																												predictedCatchPosition.X = boundaryX * Field.Instance(Parent).BoundaryRadiusW * .98f + (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2);
																												predictedCatchPosition.Y = boundaryY * Field.Instance(Parent).BoundaryRadiusH * .98f + (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2);
																											}

																											Vector3D ballOriginalPlace = Ball.Instance(Parent).Position.Copy();
																											ballOriginalPlace.Z = 0;

																											float distanceToBall = Parent.Fielder[f].ActualPosition.Sub(ballOriginalPlace).Length();
																											Vector3D catchPosition2 = initialCatchPosition.Copy();
																											// time is the number of steps the fielder needs to
																											// reach the first prediction: distance over
																											// AdjustedFieldSpeed * delta * (1 +
																											// GetAdjustedFielderSpeedForLevel). A distance of
																											// 120 at an effective 4 per step gives 30.
																											float time = Parent.Fielder[f].ActualPosition.Sub(initialCatchPosition).Length() / (PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedFieldSpeed * delta * (1 + GetAdjustedFielderSpeedForLevel));
																											var simulatedBall = Ball.Instance(Parent).Copy();

																											for (int t = 0; t < time; t++)
																											{
																												simulatedBall.Update(false, delta, 1, PlayerDescription.HandType.Left, null, false, false, 0, GameInstance.GameMode.None, Parent, true);
																											}

																											Vector3D runTo1 = Ball.Instance(Parent).Position.Copy();
																											runTo1.Z = 0;
																											Vector3D ballVelocity = Ball.Instance(Parent).Velocity.Copy();
																											float divinTime = runTo1.Sub(initialCatchPosition).Length() / (ballVelocity.Length() * delta);
																											bool nullify = false;
																											// oriSpeed starts as AdjustedPitchSpeed and is
																											// replaced below when a dive is still possible. In
																											// the non-slip branch it becomes the dive speed,
																											// capped at 2.125.
																											float oriSpeed = PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedPitchSpeed;
																											bool zzz = false;
																											zzz = false;
																											// runSpeed2 caps the recomputed speed when the
																											// fielder is late: 2.125 if already moving,
																											// otherwise 2.
																											float runSpeed2 = Parent.Fielder[f].Moving ? 2.125f : 2;
																											float c1 = Ball.Instance(Parent).Position.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2);
																											float c2 = Ball.Instance(Parent).Position.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2);
																											float centreBallDistance = (float)Math.Sqrt(c1 * c1 + c2 * c2);

																											c1 = Parent.Fielder[f].ActualPosition.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2);
																											c2 = Parent.Fielder[f].ActualPosition.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2);
																											float centreFielderDistance = (float)Math.Sqrt(c1 * c1 + c2 * c2);

																											// divinTime is taken from the W value of the
																											// prediction, overriding the value computed just
																											// above, and is compared with the fielder's time.
																											divinTime = predictedCatchPosition.W;

																											// A dive stays possible when the fielder would
																											// arrive later than divinTime, or for any short
																											// fielder; otherwise nullify blocks it. The speed is
																											// the distance over divinTime * delta, scaled by
																											// AdjustedFieldSpeed and the level factor. That
																											// distance is to the first prediction when the
																											// fielder is early and to the adjusted one when
																											// late, and a late fielder is capped at runSpeed2.
																											if (time > divinTime || catchingPositionIsShort)
																											{
																												if (time < divinTime)
																													oriSpeed = Parent.Fielder[f].ActualPosition.Sub(initialCatchPosition).Length() / (divinTime * delta)
																													* PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel);
																												else
																													oriSpeed = Parent.Fielder[f].ActualPosition.Sub(predictedCatchPosition).Length() / (divinTime * delta)
																													* PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel);

																												dx = (Parent.Fielder[f].ActualPosition.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(Parent).BoundaryRadiusW;
																												dy = (Parent.Fielder[f].ActualPosition.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)) / Field.Instance(Parent).BoundaryRadiusH;
																												hypo1 = (float)Math.Sqrt(dx * dx + dy * dy);

																												if (time > divinTime && oriSpeed > runSpeed2)
																													oriSpeed = runSpeed2;
																											}
																											else
																												nullify = true;

																											Vector3D ballShortBouncePosition = null;

																											// The bounce check applies to deep fielders while
																											// the ball is in the air, or to inside or leading
																											// edges above height 2. bouncePosition is computed
																											// once and reused while it stays set. If the ball
																											// would bounce outside the boundary ellipse, a draw
																											// below 0.5 blocks the dive.
																											if ((Ball.Instance(Parent).InAir && !catchingPositionIsShort)
																												|| ((battingAux.insideEdge || battingAux.leadingEdge) && Ball.Instance(Parent).Position.Z > 2))
																											{
																												if (bouncePosition == null)
																													bouncePosition = Ball.Instance(Parent).FindBouncePosition(delta, Parent.InningStatistics[Parent.InningNumber].Over.Count, Parent);

																												ballShortBouncePosition = bouncePosition;

																												if (!Cricket.Resources.Maths.Maths.IsPointInsideEllipse(ballShortBouncePosition.X, ballShortBouncePosition.Y, Parent.PitchDescription.BoundarySizeW, Parent.PitchDescription.BoundarySizeH, Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)
																													&& Rand.NextDouble() < .5f)
																												{
																													nullify = true;
																												}
																											}

																											// fielderBoundaryDistance is the fielder's
																											// normalised distance from the pitch centre, so the
																											// deeper the fielder, the less ball speed is needed
																											// below.
																											float fielderScaledX = (Parent.Fielder[f].ActualPosition.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(Parent).BoundaryRadiusW;
																											float fielderScaledY = (Parent.Fielder[f].ActualPosition.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)) / Field.Instance(Parent).BoundaryRadiusH;
																											float fielderBoundaryDistance = (float)Math.Sqrt(fielderScaledX * fielderScaledX + fielderScaledY * fielderScaledY);
																											Vector3D ballGroundNow = Ball.Instance(Parent).Position.Copy();
																											ballGroundNow.Z = 0;

																											// No dive when the ball is already past the catch
																											// point relative to travelOrigin, or is slower than 2.
																											if (ballGroundNow.Sub(travelOrigin).Length() > initialCatchPosition.Sub(travelOrigin).Length()
																												|| Ball.Instance(Parent).Velocity.Length() < 2)
																												nullify = true;

																											// Final gate: no nullify, oriSpeed above 1.25, and
																											// ball speed above 3.5 minus
																											// fielderBoundaryDistance, so a fielder at 0.5 needs
																											// a speed over 3.
																											if (!nullify && oriSpeed > minimumRunSpeed
																												&& Ball.Instance(Parent).Velocity.Length() > 3.5f - fielderBoundaryDistance)
																											{
																												// Unless the ball was edged, a skill roll follows:
																												// the draw must exceed c * (reflexLack + speed / 5 *
																												// (fr + mv)), with c at 0.5 in Test mode and 0.25
																												// otherwise. With reflexLack 0.2, speed 5 and mv 0
																												// outside Test mode, the threshold is 0.25 * 1.2 =
																												// 0.3, so about 70% of draws let the fielder go on.
																												if (!battingAux.edged)
																												{
																													double fieldingProb3 = Rand.NextDouble();
																													float c = Parent.Mode == GameInstance.GameMode.Test ? .5f : .25f;
																													float reflexLack = (1 - PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].Reflexes / 100);
																													float speedFactor = Ball.Instance(Parent).Velocity.Length() / 5;
																													int fr = 1,
																														mv = !Ball.Instance(Parent).Bounced && Parent.Fielder[f].Animation.IndexOf("dive") != -1 ? 1 : 0;

																													if (!(fieldingProb3 > c * (reflexLack + speedFactor * (fr + mv))))
																														continue;
																												}

																												// Records a short-fielder dive so that later short
																												// fielders in this loop fail the anySlipDived test.
																												if (catchingPositionIsShort)
																													anySlipDived = true;

																												float bp1x = (Parent.Fielder[f].ActualPosition.X - battingAux.GetBallCollisionPoint(battingAux.hitPadAt).X);
																												float bp1y = (Parent.Fielder[f].ActualPosition.Y - battingAux.GetBallCollisionPoint(battingAux.hitPadAt).Y);
																												float bp1z = 0;
																												float zzzzz = -1;

																												float ballDistanceFromCentreAngle = (float)Math.Atan2(bp1y, bp1x);
																												float ballAngleFromGround = (float)Math.Atan2(zzzzz, bp1z);

																												// For an unbounced ball in the air, the target
																												// height becomes a fifth of the saved catch height
																												// (height 5 gives 1); otherwise the target is at
																												// ground level.
																												if (!Ball.Instance(Parent).Bounced && Ball.Instance(Parent).InAir)
																													predictedCatchPosition.Z = ballHeight / 5;
																												else
																													predictedCatchPosition.Z = 0;

																												// Shifts the target 25 units farther along the line
																												// from the fielder's Position through it. When the
																												// gap is zero the direction stays at zero and the
																												// target does not move.
																												float g1x = predictedCatchPosition.X - Parent.Fielder[f].Position.X;
																												float g1y = predictedCatchPosition.Y - Parent.Fielder[f].Position.Y;
																												float xyDistance21 = (float)Math.Sqrt(g1x * g1x + g1y * g1y);
																												float dggd = 25;

																												if (dggd > 0)
																												{
																													if (xyDistance21 != 0)
																													{
																														g1x /= xyDistance21;
																														g1y /= xyDistance21;
																													}

																													predictedCatchPosition.X += g1x * dggd;
																													predictedCatchPosition.Y += g1y * dggd;
																												}

																												{
																													// em and ih are the fielder's and the ball's
																													// distances from the pitch centre, each normalised
																													// by the boundary radii, so they can be compared on
																													// one scale.
																													float ei = (Parent.Fielder[f].Position.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2));
																													float ej = (Parent.Fielder[f].Position.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2));
																													float ek = ei / Field.Instance(Parent).BoundaryRadiusW;
																													float el = ej / Field.Instance(Parent).BoundaryRadiusH;
																													float em = (float)Math.Sqrt(ek * ek + el * el);

																													float ic = (Ball.Instance(Parent).Position.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2));
																													float id = (Ball.Instance(Parent).Position.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2));
																													float ie = ic / Field.Instance(Parent).BoundaryRadiusW;
																													float ig = id / Field.Instance(Parent).BoundaryRadiusH;
																													float ih = (float)Math.Sqrt(ie * ie + ig * ig);

																													// && binds tighter than ||. The dive logic runs when
																													// a moving fielder is late, or when ball speed
																													// exceeds 2 minus the normalised gap between ball
																													// and fielder; at ih 0.5 and em 0.6 the ball needs a
																													// speed over 1.9.
																													if (time > divinTime && Parent.Fielder[f].Moving || Ball.Instance(Parent).Velocity.Length() > 2 - Math.Abs(ih - em))
																													{
																														// Slip case: the ball is nearer the centre than the
																														// fielder by less than 0.2, its Y is less than 16
																														// beyond the fielder's, the fielder is a slip, and
																														// WillCatch reports that the bounding box will not
																														// catch it.
																														if (ih < em && Math.Abs(em - ih) < .2f
																															&& Ball.Instance(Parent).Position.Y < Parent.Fielder[f].Position.Y + 16
																															&& Parent.Fielder[f].IsSlip()
																															&& !WillCatch(Parent.Fielder[f].GetBoundingBox(), delta, 1, Parent, null))
																														{
																															// The dive target is the ball's position on the
																															// fielder's Y line. Position.Y is raised by 25 only
																															// for the FindPassPositionY query at half delta and
																															// lowered straight after, so the query must stay
																															// between the two writes or the fielder is left
																															// displaced.
																															Vector3D slipDiveTarget = Ball.Instance(Parent).Position.Copy();

																															if (Parent.Fielder[f].IsSlip())
																															{
																																slipDiveTarget.Y = Parent.Fielder[f].Position.Y;
																																Parent.Fielder[f].Position.Y += 25;
																																predictedCatchPosition = Ball.Instance(Parent).FindPassPositionY(delta / 2, Parent.Fielder[f].Position, Parent);
																																Parent.Fielder[f].Position.Y -= 25;
																																slipDiveTarget.Z = predictedCatchPosition.Z;
																															}

																															// When the prediction lies towards the stumps in X
																															// from the first-line slip, that slip is nominated
																															// and walks to it if within 8. The nominated slip
																															// does the same when the prediction lies away from
																															// the stumps. Beyond 8, neither walks nor dives.
																															if (catchingPositionIsShort && slipIsFirstLine && Math.Sign(Parent.Fielder[f].Position.X - Parent.Stumps[0].Position.X) != Math.Sign(predictedCatchPosition.X - Parent.Fielder[f].Position.X))
																															{
																																if (Math.Abs(Parent.Fielder[f].Position.X - predictedCatchPosition.X) < 8)
																																{
																																	nominated = f;
																																	Parent.Fielder[f].MoveTo(delta, predictedCatchPosition, PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedFieldSpeed, Parent.Mode, Parent);
																																}
																															}
																															else if (catchingPositionIsShort && isNominatedToCatch && Math.Sign(Parent.Fielder[f].Position.X - Parent.Stumps[0].Position.X) == Math.Sign(predictedCatchPosition.X - Parent.Fielder[f].Position.X))
																															{
																																if (Math.Abs(Parent.Fielder[f].Position.X - predictedCatchPosition.X) < 8)
																																{
																																	nominated = f;
																																	Parent.Fielder[f].MoveTo(delta, predictedCatchPosition, PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedFieldSpeed, Parent.Mode, Parent);
																																}
																															}
																															else if (!(Parent.Fielder[f].Position.Y < Parent.Stumps[0].Position.Y && em < .175f && predictedCatchPosition.Y > Parent.Fielder[f].Position.Y)
																																&& (!catchingPositionIsShort || Rand.NextDouble() < 1 - Ball.Instance(Parent).Velocity.Length() / 5 + PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].Reflexes / 100 * .5f)
																																&& (!Parent.IsCareer || ((Parent.FindCareerPlayer() == Parent.Fielder[f].Name && WillDive) || Parent.FindCareerPlayer() != Parent.Fielder[f].Name))
																																)
																															{
																																// Any other slip dives unless it stands at a lower Y
																																// than Stumps[0], within 0.175 of the centre, with
																																// the target at a higher Y. Short fielders also need
																																// a draw below 1 - speed / 5 + Reflexes / 100 * 0.5,
																																// and in a career game the career player dives only
																																// when WillDive is set. Dive speed is half the ball
																																// speed, at most 2.125, and unlike the branch below,
																																// this fielder is not added to dived.
																																Parent.Fielder[f].DiveTo(delta, slipDiveTarget, Math.Min(2.125f, Ball.Instance(Parent).Velocity.Length() / 2), Parent.Mode, Parent,
																																	PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel));

																																Parent.SlowDown(FIELDER_DIVE_SLOW);
																															}
																														}
																														else if (ih < em || !Ball.Instance(Parent).Bounced)
																														{
																															// Non-slip case, for balls nearer the centre than
																															// the fielder or not yet bounced: the ball must be
																															// within 0.2 inside or 0.1 outside the fielder's
																															// distance. With em 0.6, ih 0.52 passes (0.08
																															// inside) and ih 0.72 fails (0.12 outside).
																															if ((ih < em && Math.Abs(em - ih) < .2f)
																																|| (ih > em && Math.Abs(em - ih) < .1f))
																															{
																																// Reflex roll: the draw must fall below Reflexes /
																																// 100, scaled by 0.65 for deep fielders, and
																																// WillCatch must report no catch.
																																if (Rand.NextDouble() < PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].Reflexes / 100 * (catchingPositionIsShort ? 1 : .65f)
																															&& !WillCatch(Parent.Fielder[f].GetBoundingBox(), delta, 1, Parent, null))
																																{
																																	// Slips keep their own Y line and take the height
																																	// from the same temporary 25-unit Y shift used
																																	// above.
																																	if (Parent.Fielder[f].IsSlip())
																																	{
																																		predictedCatchPosition.Y = Parent.Fielder[f].Position.Y;
																																		Parent.Fielder[f].Position.Y += 25;
																																		Vector3D passPosition = Ball.Instance(Parent).FindPassPositionY(delta / 2, Parent.Fielder[f].Position, Parent);
																																		Parent.Fielder[f].Position.Y -= 25;
																																		predictedCatchPosition.Z = passPosition.Z;
																																	}

																																	// Same exclusions as the slip branch, but the
																																	// short-fielder roll here uses speed / 4 instead of
																																	// speed / 5.
																																	if (!(Parent.Fielder[f].Position.Y < Parent.Stumps[0].Position.Y && em < .175f && predictedCatchPosition.Y > Parent.Fielder[f].Position.Y))
																																	{
																																		if (!Parent.IsCareer || ((Parent.FindCareerPlayer() == Parent.Fielder[f].Name && WillDive) || Parent.FindCareerPlayer() != Parent.Fielder[f].Name))
																																		{
																																			if (!catchingPositionIsShort || Rand.NextDouble() < 1 - Ball.Instance(Parent).Velocity.Length() / 4 + PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].Reflexes / 100 * .5f)
																																			{
																																				// Dive speed is oriSpeed capped at 2.125. Adding the
																																				// fielder to dived makes later calls skip it at the
																																				// top of the loop.
																																				Parent.Fielder[f].DiveTo(delta, predictedCatchPosition, Math.Min(2.125f, oriSpeed), Parent.Mode, Parent,
																																					PlayerDescriptionManager.Instance.List[Parent.Fielder[f].Name].AdjustedFieldSpeed * (1 + GetAdjustedFielderSpeedForLevel));

																																				Parent.SlowDown(FIELDER_DIVE_SLOW);

																																				if (!dived.Contains(Parent.Fielder[f].Name))
																																					dived.Add(Parent.Fielder[f].Name);
																																			}
																																		}
																																	}
																																}
																															}
																														}
																													}
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// Stamped after every call that passes the first test, whether or not anyone moved, so
			// the throttle is measured from the last full check.
			lastFielderDiveCheck = DateTime.Now;
		}
	}
}
