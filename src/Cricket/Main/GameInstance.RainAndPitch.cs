/*
 * Covers several match-flow jobs of the game instance, all of which work on the shared `state`
 * stack, whose top entry is treated as the active game state. `UpdateOnly` calls `UpdateRain` each
 * tick. `UpdateRain` uses the light level from `Lumels` and the clouds' danger flag to push or pop
 * rain-delay states. When play resumes in a limited-overs game, it also cuts the overs, rescales
 * slog-over and field-restriction ranges, may abandon the match or close the innings, and revises
 * the chase target from Duckworth-Lewis resources. `UpdatePitch` repaints the wear texture of a
 * Test pitch from the `rough` grid. `LookAt` and `Follow` place the camera and choose what it
 * tracks.
 */
using System;
using System.Collections.Generic;
using Resources.Textures;
using Cricket.Main.GameObject;
using Resources.Sprites;
using Cricket.Resources.Strings;
using SkiaSharp;

namespace Cricket.Main
{
	public partial class GameInstance
	{
		public void RemoveAllStates()
		{
			state.Clear();
		}

		/// <summary>
		/// Pops the top state; an empty stack is left alone. Leaving the delivery chooser first
		/// resets the scene objects and stores the chosen elevation, special and speed on the
		/// active bowler. The popped state is kept in `PrevState`, and the state now exposed
		/// replays its entry animation if it has one.
		/// </summary>
		public void RemoveState()
		{
			if (state.Count > 0)
			{
				GameState statePop = state.Peek();
				if (statePop.GetType() == typeof(GameStateChooseDelivery))
				{
					ResetStumps();
					ResetField();
					ResetBowler();
					ResetBall(false);
					ResetKeeper();
					ResetUmpires();
					ResetCamera();
					if (isPracticing != PracticeMode.None)
					{
						ResetBatsman();
					}

					PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).ActualElevation = ((GameStateChooseDelivery)statePop).Elevation;
					PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).ActualSpecial = ((GameStateChooseDelivery)statePop).Special;
					PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).ActualSpeed = ((GameStateChooseDelivery)statePop).Speed;
				}

				PrevState = state.Peek();
				state.Pop();

				GameState peek = State != null && State.Count > 0 ? State.Peek() : null;

				if (peek!=null && peek.enterAnimate)
				{
					peek.shouldAnimate = true;
					peek.ResetAnimation();
				}
			}
		}

		public bool ShowStats
		{
			get
			{
				return showStats;
			}
			set
			{
				showStats = value;
			}
		}
	
		public float RunCompleted1
		{
			get
			{
				// Gives progress along the run as a fraction of the 155 units between Y=10 and
				// Y=165, measured from the end this batsman started at. For example, with Facing 0
				// a Y of 87.5 gives (165-87.5)/155 = 0.5.
				if (inningStatistics[inningNumber].Facing == 0)
				{
					return (165 - batsman[0].Position.Y) / 155.0f;
				}
				return (batsman[0].Position.Y - 10) / 155.0f;
			}
		}

		public float RunCompleted2
		{
			get
			{
				// Mirror image of `RunCompleted1`: the second batsman runs the other way, so the
				// formula is swapped for the same `Facing` value.
				if (inningStatistics[inningNumber].Facing == 0)
				{
					return (batsman[1].Position.Y - 10) / 155.0f;
				}
				return (165 - batsman[1].Position.Y) / 155.0f;
			}
		}

		public float[,,] RoughOffset
		{
			get
			{
				return roughOfs;
			}
			set
			{
				roughOfs = value;
			}
		}

		/// <summary>
		/// Eases from x to y along a cosine curve rather than a straight line. a=0 gives x, a=1
		/// gives y, and a=0.5 gives ft=0.5, the midpoint, with slower change near both ends.
		/// </summary>
		public float CosInterpolate(float x, float y, float a)
		{
			float ft = (1.0f - (float)Math.Cos(a * Math.PI)) * 0.5f;
			return x * (1 - ft) + y * ft;
		}

		public float ConeAngle
		{
			get
			{
				return coneAngle;
			}
			set
			{
				coneAngle = value;
			}
		}

		public bool IsUDRS
		{
			get
			{
				return udrs;
			}
			set
			{
				udrs = value;
			}
		}

		public float Lumels
		{
			get
			{
				// Test matches whose StartTime is above 1400 skip the daylight curve and always
				// report 10. That value is above the resume threshold of 9 used by `UpdateRain`,
				// so bad light never stops such a match.
				if (Mode == GameMode.Test)
				{
					if (StartTime > 1400)
					{
						return 10;
					}
				}
				
				float lumels = 0;

				float hr = TimeManager.Instance.Hour(this) + TimeManager.Instance.Minute(this) / 60.0f;
				// Light rises to 9 at hour 5, climbs toward 15 by hour 14, then falls from 15 to 9
				// by hour 19, dropping after that. At hour 10 the value is 12.33. Cloud
				// cover then subtracts twice its value.
				if (hr < 5)
				{
					lumels = (hr) / 5 * 9;
				}
				else if (hr < 14)
				{
					lumels = (hr - 5) / 9 * 6 + 9;
				}
				else if (hr < 19)
				{
					lumels = 15 - (hr - 14) / 5 * 6;
				}
				else
				{
					// Past hour 20 this turns negative (hour 21 gives -9), so late play always
					// counts as bad light.
					lumels = 9 - (hr - 19) * 9;
				}

				float cloudCover = clouds != null ? clouds.CloudCover : 0;

				if (clouds != null)
				{
					lumels -= 2 * cloudCover;
				}

				return lumels;
			}
		}

		/// <summary>
		/// Drives weather interruptions once per tick and returns early while a dialog, the
		/// delivery chooser or a fall of wicket is on top. Bad light is checked first, only in Test
		/// mode with the option on. Below 8 play stops, and it restarts at 9 or above, so a reading
		/// of 8.5 leaves the current situation as it is. After that come cloud rendering, the start
		/// of rain delays, resuming, and finally the revised target.
		/// </summary>
		public void UpdateRain(float ratio)
		{
			if (GameStateModalDialog.Showing || state.Count > 0 && (state.Peek().GetType() == typeof(GameStateChooseDelivery) ||
					state.Peek().GetType() == typeof(GameStateModalDialog) || state.Peek().GetType() == typeof(GameStateFallOfWicket)))
			{
				return;
			}

			if (OptionsManager.Instance.AllowBadLight)
			{
				if (Pitch.Instance(this).Description != null && Mode == GameMode.Test)
				{
					float lumel = Lumels;

					// `pitchFree` is true once the clock has passed the ground's end time from
					// `EndTime` with 1.5 as its second argument. It overrides both the bad-light
					// stop and the resume wait.
					bool pitchFree = TimeManager.Instance.GetTime(this) >= TimeManager.Instance.EndTime(Pitch.Instance(this).Description.Location, 1.5f);

					if (lumel <= 8 && !pitchFree)
					{
						if (state.Count == 0 || (state.Peek().GetType() != typeof(GameStateFallOfWicket) && state.Peek().GetType() != typeof(GameStateRainDelay) &&
												  state.Peek().GetType() != typeof(GameStateChooseDelivery)))
						{
							// Play is only stopped for bad light when the active bowler's type
							// does not contain "spin", compared case-insensitively. A run-up that
							// has already started is popped so the delay replaces it.
							if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).Type.ToString().ToLower().IndexOf("spin") == -1)
							{
								if (state.Count > 0 && state.Peek().GetType() == typeof(GameStateRunUp))
								{
									state.Pop();
								}

								string time = Strings.Pad(TimeManager.Instance.Hour(this), 2, '0') + ":" + Strings.Pad(TimeManager.Instance.Minute(this), 2, '0') + ":" +
											  Strings.Pad(TimeManager.Instance.Second(this), 2, '0');

								GameState gs = new GameStateRainDelay();
								gs.Parent = this;
								state.Push(gs);

								if(TeamManager.Instance.IsCPUBowling(this) && !TeamManager.Instance.IsManagedBowling(this))
								{
									GameStateModalDialog dialog = new GameStateModalDialog("INFO", "The umpires have decided that the light is too poor to continue playing.", false, true);
									dialog.Parent = this;
									dialog.Show(false, null);
								}
							}
						}

						if (state.Count > 0 && state.Count > 0 && state.Peek().GetType() == typeof(GameStateRainDelay))
						{
							clouds.Update(ratio * TimeManager.Instance.Delta(this), this);
						}
						else
						{
							clouds.Update(ratio * TimeManager.Instance.Delta(this), this);
						}

						return;
					}
					else if (((lumel >= 9 && clouds != null && !clouds.IsDangerous && state.Count > 0 && state.Peek().GetType() == typeof(GameStateRainDelay)) | pitchFree))
					{
						if (!pitchFree)
						{
							if (TeamManager.Instance.IsCPUBowling(this) && !TeamManager.Instance.IsManagedBowling(this))
							{
								GameStateModalDialog dialog = new GameStateModalDialog("INFO", "The umpires have decided that the light has improved sufficiently to start playing again.", false, true);
								dialog.Parent = this;
								dialog.Show(false, null);
							}

							string time = Strings.Pad(TimeManager.Instance.Hour(this), 2, '0') + ":" + Strings.Pad(TimeManager.Instance.Minute(this), 2, '0') + ":" +
										  Strings.Pad(TimeManager.Instance.Second(this), 2, '0');
						}

						// If `pitchFree` holds mid-over (ValidBalls above 0), this block is
						// skipped and the over carries on through the general handling below. With
						// the stack emptied, a new delivery chooser is added through `AddState`
						// when the pitch is free, or pushed directly otherwise.
						if(pitchFree == false || InningStatistics[InningNumber].CurrentOver.ValidBalls ==0)
						{ 
							if(state.Count > 0) {
								state.Pop();
							}
		    
							if (state.Count == 0)
							{
								GameState gs = new GameStateChooseDelivery();
								gs.Parent = this;

								if (pitchFree)
								{
									AddState(gs, false);
								}
								else
								{
									state.Push(gs);
								}
							}

							return;
						}
					}
				}
			}

			if (clouds != null && state.Count > 0)
			{
				if ((state.Count > 0 && state.Peek().GetType() == typeof(GameStateRainDelay)) || 
                                    (!state.Peek().GetType().IsSubclassOf(typeof(GameStateMenu)) || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateReplay))))
				{
					// Clouds are only drawn in normal interactive play. Any simulation flag, a
					// non-empty `Child` or an `Index` other than -1 suppresses the render, but the
					// cloud update below still runs.
					if(!OptionsManager.Instance.Simulate && !SimulateFromStart && !SimulateUntilGame && !SimulateUntilNextFormat && !QuickSim && Child.Count == 0 && Index == -1)
						clouds.Render(this);

                    
					if (state.Count > 0 && state.Count > 0 && state.Peek().GetType() == typeof(GameStateRainDelay))
					{
						clouds.Update(ratio * TimeManager.Instance.Delta(this), this);
					}
					else
					{
						clouds.Update(ratio * TimeManager.Instance.Delta(this), this);
					}
				}
			}

			if (clouds != null && clouds.IsDangerous)
			{
				// Dangerous clouds only start a delay between deliveries, meaning with an empty
				// stack or a run-up on top. The run-up is dropped, and no second delay is stacked
				// on an existing one or on the batsman chooser.
				if (state.Count == 0 || (state.Count > 0 && state.Peek().GetType() == typeof(GameStateRunUp)))
				{
					if (state.Count > 0)
					{
						state.Pop();
					}

					if (state.Count == 0 || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateRainDelay) &&
											  state.Count > 0 && state.Peek().GetType() != typeof(GameStateChooseBatsman)))
					{
						GameState childState= new GameStateRainDelay();
						childState.Parent = this;
						state.Push(childState);
					}
				}
			}

			// Ends a rain delay once the clouds are no longer dangerous. In limited-overs play it
			// first records the interruption (overs bowled, wickets, overs available and overs
			// lost), which feeds the target calculation at the end of this method.
			if (clouds != null && !clouds.IsDangerous && state.Count > 0 && state.Peek().GetType() == typeof(GameStateRainDelay))
			{
				if (mode != GameMode.Test)
				{
					inningStatistics[inningNumber].InterruptionOver.Add(inningStatistics[inningNumber].Over.Count);
					inningStatistics[inningNumber].InterruptionWickets.Add(inningStatistics[inningNumber].Wickets);
					inningStatistics[inningNumber].InterruptionLeft.Add(maximumOvers);

					int overLoss = clouds.OversLost;

					maximumOvers = Math.Max(0, maximumOvers - overLoss);

					if (overLoss > 0)
					{
						ModalMessage(overLoss + (overLoss>1 ? " overs" : " over") + " have been lost. Only " + maximumOvers + " overs are now available.", "RAIN DELAY", null);
					}

					inningStatistics[inningNumber].InterruptionTime.Add(overLoss);

					// Rescales each slog-over and field-restriction range from its original value
					// in proportion to the new overs limit, truncating toward zero. For example,
					// an original [0,10] with 50 old overs and 35 new overs becomes [0,7].
					for (int a = 0; a < slogOver.Count; a++)
					{
						slogOver[a][0] = (int)Math.Max(0, (float)(origSlogOver[a][0]) / (float)(oldMaximumOvers) * maximumOvers);
						slogOver[a][1] = (int)Math.Max(0, (float)(origSlogOver[a][1]) / (float)(oldMaximumOvers) * maximumOvers);
					}

					for (int a = 0; a < fieldRestrictions.Count; a++)
					{
						fieldRestrictions[a][0] = (int)Math.Max(0, (float)(origFieldRestrictions[a][0]) / (float)(oldMaximumOvers) * maximumOvers);
						fieldRestrictions[a][1] = (int)Math.Max(0, (float)(origFieldRestrictions[a][1]) / (float)(oldMaximumOvers) * maximumOvers);
					}

					// Too few overs remain for a result in this innings, so the whole stack is
					// cleared and the match ends as abandoned.
					if (maximumOvers < abandonOvers && inningStatistics[inningNumber].Over.Count < abandonOvers)
					{
						int popCount = 0;

						while (state.Count > 0)
						{
							state.Pop();
							popCount++;
						}

						GameStateEndOfMatch gs = new GameStateEndOfMatch();
						gs.Parent = this;
						gs.Abandon = true;
						state.Clear();

						state.Push(gs);
					}
					else if (inningNumber > 0 && maximumOvers < abandonOvers && inningStatistics[inningNumber].Over.Count >= abandonOvers)
					{
						while (state.Count > 0)
						{
							state.Pop();
						}

						GameStateEndOfMatch gs = new GameStateEndOfMatch();
						gs.Parent = this;
						gs.CallOff = true;
						state.Clear();

						state.Push(gs);
					}
					else if (inningStatistics[inningNumber].Over.Count + (inningStatistics[inningNumber].CurrentOver.Ball.Count > 0 ? 1 : 0) > maximumOvers)
					{
						maximumOvers = inningStatistics[inningNumber].Over.Count;

						for (int a = 0; a < TeamManager.Instance.TeamList[BattingTeam].Players.Count; a++)
						{
							string pn = TeamManager.Instance.TeamList[BattingTeam].Players[a];
							PlayerDescription pd = PlayerDescriptionManager.Instance.List[pn];
							// Every player on both teams gains injury equal to (10 - Stamina)/10,
							// so a player with stamina 7 gains 0.3.
							pd.Injury += (10 - pd.Stamina) / 10.0f;
						}

						for (int a = 0; a < TeamManager.Instance.TeamList[BowlingTeam].Players.Count; a++)
						{
							string pn = TeamManager.Instance.TeamList[BowlingTeam].Players[a];
							PlayerDescription pd = PlayerDescriptionManager.Instance.List[pn];
							pd.Injury += (10 - pd.Stamina) / 10.0f;
						}

						// A partly bowled over is committed to the innings and to the bowler's
						// figures before the innings number advances, so those balls are not lost.
						if(InningStatistics[InningNumber].CurrentOver != null && InningStatistics[InningNumber].CurrentOver.Ball.Count > 0)
						{
							InningStatistics[InningNumber].Over.Add(InningStatistics[InningNumber].CurrentOver);
							InningStatistics[InningNumber].Bowler[Bowler.Name].Over.Add(InningStatistics[InningNumber].CurrentOver);
							InningStatistics[InningNumber].Bowler[Bowler.Name].Recalculate();
							InningStatistics[InningNumber].CurrentOver = new OverStatistics();
						}

						inningNumber++;

						if (OptionsManager.Instance.Interval==1 || (OptionsManager.Instance.Interval==0 && Mode != GameMode.Test))
						{
							inningNumberStart = inningNumber;
							overStart = 0;
						}

						if (mode == GameMode.Test)
						{
							TimeManager.Instance.Time(this, TimeManager.Instance.Time(this) + 120);
						}

						bool finish = true;

						// After the first innings the teams swap roles and a fresh innings starts
						// behind an innings break. From the second innings onward the stack is
						// cleared and the match ends.
						if (inningNumber < 2)
						{
							string tmp = BattingTeam;
							BattingTeam = BowlingTeam;
							BowlingTeam = tmp;

							inningStatistics[inningNumber] = new InningStatistics(this);
							inningStatistics[inningNumber].BattingList = TeamManager.Instance.TeamList[BattingTeam].Players;
							inningStatistics[inningNumber].Start();

							state.Clear();
							NewInning();
							finish = false;

							if (TeamManager.Instance.IsManagedBatting(this) || TeamManager.Instance.IsManagedBowling(this))
							{
								CopyManagementOptions();
							}
						}
						else
							state.Clear();

						if (finish)
						{
							GameState gs = new GameStateEndOfMatch();
							gs.Parent = this;
							state.Push(gs);
						}
						else
						{
							GameState gs = new GameStateMatchState("INNINGS BREAK", true, false);
							gs.Parent = this;
							state.Push(gs);
						}
					}
					else
					{
						GameState gs = new GameStateChooseDelivery();
						gs.Parent = this;
						if (state.Peek().GetType() == typeof(GameStateRainDelay))
							state.Pop();
						state.Push(gs);
					}
				}
				else
				{
					// Test matches lose no overs. The rain is switched off and play resumes with a
					// fresh delivery chooser in place of the delay.
					if (clouds != null)
						clouds.raining = false;

					GameState gs = new GameStateChooseDelivery();
					gs.Parent = this;
					if (state.Peek().GetType() == typeof(GameStateRainDelay))
						state.Pop();
					state.Push(gs);
				}
			}

			// Runs every tick while a second or later limited-overs innings has fewer overs than
			// originally set. `inningNumber` is bounds-checked because it may just have been
			// advanced past the last innings.
			if (maximumOvers > 0 && mode!=GameMode.Test && inningNumber > 0 && maximumOvers < oldMaximumOvers && inningNumber < inningStatistics.Length && inningStatistics[inningNumber]!=null)
			{
				float resFirst = TimeManager.Instance.DuckworthLewis[(int)oldMaximumOvers][0];

				float resNumber = 0;
				float resSecond = 0;
				float resSecondTotal = 0;

				//for first innings
				for(int a=0; a<inningStatistics[0].InterruptionOver.Count; a++) {
					// Each interruption costs the difference between the resources available with
					// the overs lost and without them, at the wickets down then. That difference
					// is normally zero or negative, and it lowers the first-innings total.
					float iResFirst = TimeManager.Instance.GetDuckworthLewisResources(inningStatistics[0].InterruptionWickets[a], inningStatistics[0].InterruptionLeft[a]  - inningStatistics[0].InterruptionOver[a]);
					float iResSecond = TimeManager.Instance.GetDuckworthLewisResources(inningStatistics[0].InterruptionWickets[a], inningStatistics[0].InterruptionLeft[a]  - inningStatistics[0].InterruptionOver[a] - inningStatistics[0].InterruptionTime[a]);
					float iLoss = iResSecond - iResFirst;

					resSecondTotal += iLoss;
				}

				resFirst = resFirst + resSecondTotal;
				
				//for second innings
				for(int a=0; a<inningStatistics[inningNumber].InterruptionOver.Count; a++) {
					float iResFirst = TimeManager.Instance.GetDuckworthLewisResources(inningStatistics[inningNumber].InterruptionWickets[a], inningStatistics[inningNumber].InterruptionLeft[a]  - inningStatistics[inningNumber].InterruptionOver[a]);
					float iResSecond = TimeManager.Instance.GetDuckworthLewisResources(inningStatistics[inningNumber].InterruptionWickets[a], inningStatistics[inningNumber].InterruptionLeft[a]  - inningStatistics[inningNumber].InterruptionOver[a] - inningStatistics[inningNumber].InterruptionTime[a]);
					float iLoss = iResSecond - iResFirst;

					resSecondTotal += iLoss;
				}

				// The chasing side's resources come from the full reduced allowance with no
				// wickets lost, adjusted by any interruptions recorded against this innings.
				if (inningStatistics[inningNumber].InterruptionOver.Count > 0)
				{
					resNumber = TimeManager.Instance.GetDuckworthLewisResources(0, maximumOvers) + resSecondTotal;
				}
				else
				{
					resNumber = TimeManager.Instance.GetDuckworthLewisResources(0, maximumOvers);
				}

				resSecond = resNumber;

				int oldScore = dlTargetRuns;

				// If the chasing side has more resources, the target is first-innings runs +
				// 235×difference/100 + 1; otherwise runs are scaled by the resource ratio, plus 1.
				// For example, 250 runs with resources 100 against 80 gives 250×0.8+1 = 201. Equal
				// resources leave the target unchanged.
				if (resSecond > resFirst)
				{
					dlTargetRuns = (int)(inningStatistics[0].Runs + 235 * (resSecond - resFirst) / 100 + 1);
				}
				else if (resFirst > resSecond)
				{
					dlTargetRuns = (int)(inningStatistics[0].Runs * resSecond / resFirst + 1);
				}

				if (oldScore != dlTargetRuns)
				{
					if (inningNumber > 0)
					{
						// An old value of -1 means no revised target has been set yet, so the
						// message quotes the first-innings runs instead.
						ModalMessage((oldScore != -1 ? oldScore : inningStatistics[0].Runs) + " has been revised to " + dlTargetRuns + " from " + maximumOvers + " overs.", "RAIN DELAY", null);
					}
				}
			}
		}

		/// <summary>
		/// Redraws pitch wear into a 256×256 bitmap and uploads it to a GL texture, and only does
		/// this in Test mode. The bitmap and texture are created once on first use. Wrap and linear
		/// filtering are set then, with the storage left empty until the upload at the end.
		/// </summary>
		public void UpdatePitch()
		{
			if(Mode != GameMode.Test)
			{
				return;
			}
            
            if(pitchBmp == null) {
				pitchBmp = new SKBitmap(256, 256, SKColorType.Rgba8888, SKAlphaType.Opaque);
			}
            
            if(pitchId==null) {
				pitchId = new int[1];

				OpenTK.Graphics.ES11.GL.GenTextures(1, pitchId);
				OpenTK.Graphics.ES11.GL.BindTexture(OpenTK.Graphics.ES11.All.Texture2D, pitchId[0]);

				OpenTK.Graphics.ES11.GL.TexParameter(OpenTK.Graphics.ES11.All.Texture2D, OpenTK.Graphics.ES11.All.TextureWrapS, 33071);
				OpenTK.Graphics.ES11.GL.TexParameter(OpenTK.Graphics.ES11.All.Texture2D, OpenTK.Graphics.ES11.All.TextureWrapT, 33071);
				OpenTK.Graphics.ES11.GL.TexParameter(OpenTK.Graphics.ES11.All.Texture2D, OpenTK.Graphics.ES11.All.TextureMagFilter, (int)OpenTK.Graphics.ES11.All.Linear);
				OpenTK.Graphics.ES11.GL.TexParameter(OpenTK.Graphics.ES11.All.Texture2D, OpenTK.Graphics.ES11.All.TextureMinFilter, (int)OpenTK.Graphics.ES11.All.Linear);
				OpenTK.Graphics.ES11.GL.TexImage2D(OpenTK.Graphics.ES11.All.Texture2D, 0, (int)OpenTK.Graphics.ES11.All.Rgba, 256, 256, 0, OpenTK.Graphics.ES11.All.Rgba, OpenTK.Graphics.ES11.All.UnsignedByte, IntPtr.Zero);
			}

			SKCanvas canvas = new SKCanvas(pitchBmp);
			canvas.Clear();


			Spritesheet ss = SpritesheetManager.Instance.GetSpriteSheet("ball");
			Texture txt = TextureManager.Instance.GetTexture(ss.Texture, true, 1);
			SKImage bmp = SKImage.FromBitmap(txt.Bitmap);

			for(int a=0; a<ROUGH_W; a++) {
				for (int b = 0; b < ROUGH_H; b++)
				{
					// Each grid cell is placed proportionally across the pitch's width and length.
					// The per-cell `roughOfs` jitter keeps marks from lining up in rows.
					float w = 0.0f + ((float)a / (float)ROUGH_W) * PitchDescription.PITCH_WIDTH + roughOfs[a, b, 0];
					float h = 0.0f + ((float)b / (float)ROUGH_H) * PitchDescription.PITCH_LENGTH + roughOfs[a, b, 1];
					
					float r = 0;
					float av = 0;

					// Averages the 3×3 neighbourhood, skipping cells outside the grid, so a corner
					// cell averages 4 values, an edge cell 6 and an interior cell 9. When the
					// pitch is flipped, the same averaging is done on the mirrored cell index.
					if(!IsFlipped) {
						for(int ba=-1; ba<=1; ba++) {
							if(ba+b>-1 && ba+b<ROUGH_H) { 
								for(int by=-1; by<=1; by++) {
									if(by+a>-1 && by+a<ROUGH_W) { 
									r = r + rough[by + a, ba + b];
									av++;
									}
								}
							}
						}
					} else {
						for(int ba=-1; ba<=1; ba++) {
							if(ba+ROUGH_H-1-b>-1 && ba+ROUGH_H-1-b<ROUGH_H) {
								for(int by=-1; by<=1; by++) {
									if(by+ROUGH_W-1-a>-1 && by+ROUGH_W-1-a<ROUGH_W) {
									r = r + rough[by + ROUGH_W - 1 - a, ba + ROUGH_H - 1 - b];
									av++;
									}
								}
							}
						}
					}

					if(av>0) { 
						r = r / av;
					}

					// Cells with wear of 0.01 or less are not drawn at all, and nothing is drawn
					// without clouds. The sprite frame is always picked by the mirrored index into
					// `roughImg`.
					if(clouds!=null && r > 0.01f) {
						int imgInd = roughImg[ROUGH_W-1-a, ROUGH_H-1-b];

						SpriteFrame frm = ss.Sprites["ball"].Animations["rough"].Frames[imgInd];

						var paint = new SKPaint();
						// This colour matrix keeps RGB and scales alpha by r×0.5, so fully worn
						// ground (r=1) draws at half opacity.
						paint.ColorFilter = SKColorFilter.CreateColorMatrix(
							new[]	{
							1,0,0,0,0,
							0,1,0,0,0,
							0,0,1,0,0,
							0,0,0,r*0.5f,0,
						});

						// The mark's size grows with wear: r=0 gives PITCH_WIDTH/10 by
						// PITCH_LENGTH/20, and r=1 doubles both dimensions.
						canvas.DrawImage(bmp, new SKRect(frm.X1, frm.Y1, frm.X2, frm.Y2), new SKRect(w, h, w + PitchDescription.PITCH_WIDTH / 10.0f * (0.5f + r*0.5f)*2, h + PitchDescription.PITCH_LENGTH / 20.0f * (0.5f + r*0.5f)*2), paint);
						var filter = paint.ColorFilter;
						paint.Dispose();
						filter.Dispose();
					}
				}
			}

			canvas.Dispose();
			bmp.Dispose();

			OpenTK.Graphics.ES11.GL.BindTexture(OpenTK.Graphics.ES11.All.Texture2D, pitchId[0]);
			OpenTK.Graphics.ES11.GL.TexImage2D(OpenTK.Graphics.ES11.All.Texture2D, 0, (int)OpenTK.Graphics.ES11.All.Rgba, 256, 256, 0, OpenTK.Graphics.ES11.All.Rgba, OpenTK.Graphics.ES11.All.UnsignedByte, pitchBmp.GetPixels());
			OpenTK.Graphics.ES11.GL.BindTexture(OpenTK.Graphics.ES11.All.Texture2D, 0);
		}

		public void UpdateOnly(float ratio)
		{
			// Nothing happens while a message or the end-of-match screen is on top. Rain is only
			// updated when clouds exist and the delivery chooser is not active.
			bool replaying = state.Count > 0 && state.Peek().GetType()==typeof(GameStateReplay);

			if (state.Count > 0 && state.Count > 0 && (state.Peek().GetType() == typeof(GameStateMessage) || state.Peek().GetType() == typeof(GameStateEndOfMatch)))
			{
				return;
			}

			if (state.Count == 0 || (state.Peek().GetType() != typeof(GameStateChooseDelivery)))
			{
				if (clouds != null)
				{
					UpdateRain(ratio);
				}
			}
		}

		/// <summary>
		/// Remembers the previous eye, stores the new camera vectors and sets the view. Screen
		/// shake is applied afterwards as an extra translation on the current matrix, so it must
		/// follow the view setup.
		/// </summary>
		public void LookAt(float ex, float ey, float ez, float tx, float ty, float tz, float ux, float uy, float uz)
		{
			prevEye.X = eye.X;
			prevEye.Y = eye.Y;
			prevEye.Z = eye.Z;

			eye.X = ex;
			eye.Y = ey;
			eye.Z = ez;

			target.X = tx;
			target.Y = ty;
			target.Z = tz;

			up.X = ux;
			up.Y = uy;
			up.Z = uz;

            global::Utility.Graphics.OpenGL.LookAt(ex, ey, ez, tx, ty, tz, ux, uy, uz);


			if (USE_SCREENSHAKE && ScreenShakeTime > 0 && SLOW_DOWN_TIMER <= 0)
			{
				ScreenShakeTime -= lastDelta;

				// Shake strength decays by a quarter each call, for example 1 to 0.75 to 0.5625.
				// Each axis gets a random offset in [-0.5, 0.5) scaled by SHAKE_FORCE and that
				// strength. No shake happens while the slow-down timer is running.
				ScreenShake = ScreenShake * 0.75f;
				
				float x = ((float)r.NextDouble() - 0.5f);
				float y = ((float)r.NextDouble() - 0.5f);
				float z = ((float)r.NextDouble() - 0.5f);

				x *= SHAKE_FORCE * ScreenShake;
				y *= SHAKE_FORCE * ScreenShake;
				z *= SHAKE_FORCE * ScreenShake;

				OpenTK.Graphics.ES11.GL.Translate(x, y, z);
			}
		}

		/// <summary>
		/// Picks the camera target. A replay always follows the ball. After a wicket the camera
		/// follows the dismissed batsman, unless a bowled fall of wicket is on top or the stack is
		/// empty. Otherwise it uses the explicit `follow` target if one is set, and the ball if
		/// not.
		/// </summary>
		public Cricket.Utility.Maths.Vector3D Follow()
		{
			if (state.Count > 0 && state.Peek().GetType() == typeof(GameStateReplay))
			{
				return Ball.Instance(this).Position;
			}

			if (wicketIdx != -1 && !throwup)
			{
				// The && binds tighter than ||, so this is true whenever the top state is not a
				// fall of wicket, or whenever the wicket was not bowled.
				if(state.Count == 0 || (state.Count > 0 && state.Peek().GetType() != typeof(GameStateFallOfWicket) || !((GameStateFallOfWicket)state.Peek()).IsBowled))
				{
                    if (state.Count > 0 && state.Peek().GetType() != typeof(GameStateReplay))
                    {
                        return Batsman[wicketIdx].Position;
                    }
				}
			}

			if (follow != null)
			{
				return follow;
			}

			return Ball.Instance(this).Position;
		}
	}
}
