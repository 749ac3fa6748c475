/*
 * Draws one frame of a match while holding drawLock and returns whether the frame was handled. It
 * first checks the innings number, the state stack, the mode and that the named players are
 * present. If any check fails it returns false, in some cases after a swipe render. On the
 * on-field path it fills toRender, sets up the camera and draws the 3D scene. It then switches to
 * 2D and layers the score strip, Test clock, timing bar, running map, power and appeal meters,
 * mini-map and touch controls. Those controls write virtual presses into SDL.key and locked-shot
 * choices into the current state. When rendering is skipped it draws the simulation screen
 * instead. ratio scales every timer this method advances, and a negative ratio clears the screen
 * first and forces a full render.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Resources.Strings;
using Cricket.Utility.Maths;
using OpenTK.Graphics.ES11;
using Utility.Graphics;
using Cricket;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;
using Cricket.Main.UI;
using GameEngine.Resources.Sound;
using Resources.Fonts;
using Resources.Models;
using Utility.Input;
using Font = Resources.Fonts.Font;

namespace Cricket.Main
{
	public partial class GameInstance
	{
		/// <summary>
		/// Returns false when nothing match-related could be drawn, and true otherwise. The true
		/// result also covers frames where the stack top is a menu or end-of-match state. Those
		/// frames pass every early check but draw nothing on the field. forceCinematic hides the
		/// mini-map even outside cinematic states.
		/// </summary>
		public bool Display(float ratio, bool forceCinematic = false)
		{
			// Holds drawLock for the whole frame, so the player lists, the state stack and the HUD
			// fields used below stay consistent while they are read and changed here.
			lock (drawLock)
			{
				if (!IsInningValid(inningNumber))
				{
					// The wicket or boundary that ends the match has moved inningNumber past the
					// last innings before its replay plays; the replay draws the innings it came from.
					if (IsInningValid(inningNumber - 1) && state.Count > 0 && state.Peek().GetType() == typeof(GameStateReplay))
					{
						// The recursive call runs with the previous innings number, and the
						// finally block puts the number back even if drawing throws. The replay
						// therefore never leaves inningNumber changed.
						inningNumber--;
						try { return Display(ratio, forceCinematic); }
						finally { inningNumber++; }
					}
					// An invalid innings without a replay on top has nothing to draw.
					return false;
				}
				if (state.Count == 0)
				{
					return false;
				}
				// With no modal open, a top state that OpenGL.IsIngame rejects means the match
				// scene should not be shown this frame.
				if (Cricket.Main.Game.Modal.Count == 0 && state.Count > 0 && !OpenGL.IsIngame(state.Peek()))
				{
					return false;
				}
				if (Mode == GameMode.None)
				{
					return false;
				}
				// Every named role must have a player with a non-empty name before drawing. If one
				// is missing, the swipe transition is rendered in place of the field.
				if (Bowler == null || string.IsNullOrEmpty(Bowler.Name) || Batsman[0] == null || string.IsNullOrEmpty(Batsman[0].Name) || Batsman[1] == null || string.IsNullOrEmpty(Batsman[1].Name) || WicketKeeper == null || string.IsNullOrEmpty(WicketKeeper.Name))
				{
					GameState._RenderSwiped("swipe");
					return false;
				}
				// Each of the Fielders entries needs both a name and a field position, because the
				// mini-map and sprite grouping below read fielder state directly.
				for (int i = 0; i < Fielders; i++)
				{
					if (string.IsNullOrEmpty(Fielder[i].Name) || string.IsNullOrEmpty(Fielder[i].FieldPosition))
					{
						GameState._RenderSwiped("swipe");
						return false;
					}
				}
				// UpdateSheets(true) must succeed for each on-field role, or the frame falls back
				// to the swipe render.
				if (!Bowler.UpdateSheets(true) || !WicketKeeper.UpdateSheets(true) || !Batsman[0].UpdateSheets(true) || !Batsman[1].UpdateSheets(true))
				{
					GameState._RenderSwiped("swipe");
					return false;
				}
				// onfield, Skipped and Total are reset every frame. onfield is set to true only
				// when the on-field branch below is taken.
				onfield = false;
				Skipped = 0;
				Total = 0;
				Font defaultFont = Theme.DefaultFont;
				// isReplay is captured once here, so later checks on the same frame agree on
				// whether a replay is showing.
				bool isReplay = state.Count > 0 && state.Peek().GetType() == typeof(GameStateReplay);
				// Message and player-choice screens draw their own content, so a positive ratio
				// with one of them on top returns before any scene work. A zero or negative ratio
				// still falls through.
				if (state.Count > 0 && ratio > 0f && state.Count > 0 && (state.Peek().GetType() == typeof(GameStateMessage) || state.Peek().GetType() == typeof(GameStateChooseBowler) || state.Peek().GetType() == typeof(GameStateChooseBatsman)))
				{
					return false;
				}
				// The field is drawn outside summaries and menus or the end-of-match screen. Quick
				// simulation normally suppresses it, but a negative ratio overrides that. A replay
				// on top forces the field regardless of the other conditions.
				if ((!IsSummary && ((!OptionsManager.Instance.QuickSimulation || ratio < 0f) && (state.Count > 0 && state.Peek().GetType() != typeof(GameStateEndOfMatch) && !state.Peek().GetType().IsSubclassOf(typeof(GameStateMenu))))) || (state.Count > 0 && state.Peek().GetType() == typeof(GameStateReplay)))
				{
					onfield = true;
					// originalRatio keeps the sign of the caller's value, because ratio is clamped
					// to zero just below and later checks still need to know a forced render was
					// asked for.
					float originalRatio = ratio;
					if (ratio < 0f)
					{
						OpenGL.Clear();
						// After the clear, timers in this frame advance by zero, so a forced
						// redraw does not move HUD animations.
						ratio = 0f;
					}
					// Each camera preset has its own key. While a key is held, that preset becomes
					// the current camera and the options file is saved on every frame the key
					// reads as down.
					for (int i = 0; i < CameraConfigManager.Instance.List.Count; i++)
					{
						if (SDL.Key(CameraConfigManager.Instance.List[i].Key))
						{
							OptionsManager.Instance.Camera = i;
							OptionsManager.Instance.Save(APPFOLDER + Game.OptionsINI);
							// changes only records a camera index when it differs from the last
							// recorded one. For example, holding preset 2 for several frames and
							// then pressing 3 leaves changes ending in 2, 3 rather than 2, 2, 2,
							// 3.
							if (changes.Count == 0 || changes[changes.Count - 1] != i)
							{
								changes.Add(i);
							}
						}
					}
					// Quick simulation skips drawing unless the caller forced it with a negative
					// ratio or a replay is on top. An instance with no Parent but with children
					// also skips, and the simulation screen in the else branch is drawn instead.
					bool skipRender = quickSim && originalRatio >= 0f && state.Count > 0 && state.Peek().GetType() != typeof(GameStateReplay);
					skipRender = skipRender || (Parent == null && Child.Count > 0);
					if (!skipRender)
					{
						// Test matches and super overs allow innings 0 to 3, and other modes allow
						// innings 0 and 1. A frame at or past the limit draws no scene.
						int inningLimit = ((mode == GameMode.Test) ? 4 : (IsSuperOver ? 4 : 2));
						if (started && state.Count > 0 && inningNumber < inningLimit && (!state.Peek().GetType().IsSubclassOf(typeof(GameStateMenu)) | isReplay))
						{
							// crowdLoaded is false when ambient volume is effectively off or the
							// current crowd track cannot be found.
							bool crowdLoaded = OptionsManager.Instance.AmbientVolume > 0.01 && SoundManager.Instance.FindSound("music" + Game.PATH_SEPARATOR + "crowd" + crowdSample + ".ogg") != null;
							// A new random crowd track is started, looping at ambient volume, when
							// none has been chosen, the current one is missing, or it has faded to
							// silence with no fade in progress. A playing crowd loop is therefore
							// never restarted.
							if (OptionsManager.Instance.AmbientVolume > 0.01 && (crowdSample == -1 || !crowdLoaded || (SoundManager.Instance.FindSound("music" + Game.PATH_SEPARATOR + "crowd" + crowdSample + ".ogg").Volume <= 0.01f && (int)SoundManager.Instance.FindSound("music" + Game.PATH_SEPARATOR + "crowd" + crowdSample + ".ogg").Fade == 0)))
							{
								crowdSample = rnd.Next() % CROWD_SOUNDS;
								SoundManager.Instance.PlaySound("music" + Game.PATH_SEPARATOR + "crowd" + crowdSample + ".ogg", OptionsManager.Instance.AmbientVolume, true);
							}
							// Menu music that is still audible starts a slow fade once the match
							// scene is showing.
							if (OptionsManager.Instance.MusicVolume > 0.01 && SoundManager.Instance.FindSound("music" + Game.PATH_SEPARATOR + "menu.ogg") != null && SoundManager.Instance.FindSound("music" + Game.PATH_SEPARATOR + "menu.ogg").Volume > 0.01f)
							{
								SoundManager.Instance.FindSound("music" + Game.PATH_SEPARATOR + "menu.ogg")?.FadeOut(0.00033333333f);
							}
							// Scene contents are rebuilt every frame. Field, pitch and stumps come
							// first, and each later entry is added only when its condition holds
							// this frame.
							if ((mode != GameMode.Test && inningNumber < (IsSuperOver ? 4 : 2)) || (mode == GameMode.Test && inningNumber < 4))
							{
								toRender.Clear();
								toRender.Add(Field.Instance(this));
								toRender.Add(Pitch.Instance(this));
								toRender.Add(stump[0]);
								toRender.Add(stump[1]);
								// The ball is left out while the umpire animation plays.
								if (state.Count > 0 && state.Peek().GetType() != typeof(GameStateUmpireAnimation))
								{
									toRender.Add(Ball.Instance(this));
								}
								if (!checkNoBall)
								{
									// The ratio thresholds thin out the batsmen. Below 9 both are
									// added (the non-striker only outside practice). From 9 up to
									// 11 only the batsman whose index equals Facing is added. At
									// 11 or more neither is added, and nothing is added while
									// checkNoBall is set.
									if (ratio < 9f || (inningStatistics[inningNumber].Facing == 0 && ratio < 11f))
									{
										toRender.Add(batsman[0]);
									}
									if (isPracticing == PracticeMode.None && (ratio < 9f || (inningStatistics[inningNumber].Facing == 1 && ratio < 11f)))
									{
										toRender.Add(batsman[1]);
									}
								}
								if (isPracticing == PracticeMode.None)
								{
									// The keeper, fielders and bowler are only added when ratio is
									// below 9. Practice mode skips them and adds just the bowler
									// in the else branch.
									if (ratio < 9f)
									{
										toRender.Add(wicketKeeper);
										// Fielders are grouped by the concatenated animation name
										// and frame, so fielders showing the same sprite frame are
										// added to toRender next to each other.
										Dictionary<string, List<Player>> fieldersByFrame = new Dictionary<string, List<Player>>();
										for (int j = 0; j < Fielders; j++)
										{
											string frameKey = fielder[j].Animation + fielder[j].Frame;
											if (!fieldersByFrame.ContainsKey(frameKey))
											{
												fieldersByFrame.Add(frameKey, new List<Player>());
											}
											fieldersByFrame[frameKey].Add(fielder[j]);
										}
										foreach (string frameGroup in fieldersByFrame.Keys)
										{
											foreach (Player item in fieldersByFrame[frameGroup])
											{
												toRender.Add(item);
											}
										}
										if (ratio < 9f)
										{
											toRender.Add(bowler);
										}
									}
								}
								else
								{
									toRender.Add(bowler);
								}
								if (isPracticing == PracticeMode.None && ratio < 9f)
								{
									toRender.Add(umpire[0]);
									toRender.Add(umpire[1]);
								}
							}
							// Sheets are refreshed only for entries whose runtime type is exactly
							// Player, so subclasses in the list are not refreshed here.
							for (int j = 0; j < toRender.Count; j++)
							{
								if (toRender[j].GetType() == typeof(Player))
								{
									(toRender[j] as Player).UpdateSheets(true);
								}
							}
							// The camera is positioned first, and then the projection and view
							// matrices are rebuilt. SetFrustum is fed those matrices, so this
							// order has to hold for culling to match the frame.
							Look(ratio);
							OpenGL.UpdateProjectionMatrix();
							OpenGL.UpdateViewMatrix();
							OpenGL.SetFrustum(OpenGL.view, OpenGL.projection);
							// Sky, clouds and scene objects are drawn unless quick simulation is
							// on without a forced render. Practice mode leaves out the sky and
							// clouds.
							if (!QuickSim || originalRatio < 0f)
							{
								if (isPracticing == PracticeMode.None)
								{
									Field.Instance(this).RenderSky();
									Field.Instance(this).RenderClouds();
								}
								GL.Disable(All.Lighting);
								// Lighting is off, and the time-of-day diffuse colour from
								// TimeManager tints the scene objects drawn next.
								OpenGL.SetColour(TimeManager.Instance.Diffuse(this), false);
								if ((mode != GameMode.Test && inningNumber < (IsSuperOver ? 4 : 2)) || (mode == GameMode.Test && inningNumber < 4))
								{
									// Objects are only drawn once the current innings has an over
									// list. The colour is reset to white afterwards so the tint
									// does not leak into later drawing.
									if (inningStatistics[inningNumber].Over != null)
									{
										AnimatedModel.mode = Mode;
										if (toRender != null)
										{
											DrawObjects(ratio, toRender);
										}
										OpenGL.SetColour(Color.White);
									}
								}
							}
							// The weather layer is drawn during a rain delay, a replay or any
							// non-menu state, but never while simulating.
							if (!quickSim && clouds != null && state.Count > 0 && ((state.Count > 0 && state.Peek().GetType() == typeof(GameStateRainDelay)) || (!state.Peek().GetType().IsSubclassOf(typeof(GameStateMenu)) || (state.Count > 0 && state.Peek().GetType() == typeof(GameStateReplay)))) && !OptionsManager.Instance.Simulate && !QuickSim)
							{
								clouds.Render(this);
							}
							OpenGL.SetColour(Colour.White);
							OpenGL.Stop3D();
							if (clouds != null)
							{
								// UpdateRain runs even in quick simulation whenever clouds exist,
								// because it is outside the drawing guard above.
								UpdateRain(ratio);
							}
							// The 2D layer is told which state is on top, or null when the stack
							// is empty, before Init2D switches projection.
							OpenGL.state = ((State.Count > 0) ? PeekIntoState : null);
							OpenGL.Init2D(true);
							// The whole match HUD is left out in practice mode and during
							// rain-delay or celebration states. Practice draws its own panel in
							// the else-if branch further down.
							if (isPracticing == PracticeMode.None && (state.Count == 0 || (state.Peek().GetType() != typeof(GameStateRainDelay) && state.Peek().GetType() != typeof(GameStateCelebrate))))
							{
								bool hudBlocked = false;
								// The HUD is blocked during the new-batsman, new-spell and
								// fall-of-wicket screens.
								if (state.Count > 0 && (state.Peek().GetType() == typeof(GameStateNewBatsman) || state.Peek().GetType() == typeof(GameStateNewSpell) || state.Peek().GetType() == typeof(GameStateFallOfWicket)))
								{
									hudBlocked = true;
								}
								// hudY slides the HUD in only while it is below 48, not paused,
								// and either the bowler is moving in the run-up or a human-bowled
								// delivery choice can animate.
								bool animateHud = !UI.UICore.Paused && state.Count > 0 && ((state.Peek().GetType() == typeof(GameStateRunUp) && Bowler.Moving) || (state.Peek().GetType() == typeof(GameStateChooseDelivery) && !TeamManager.Instance.IsCPUBowling(this) && ((GameStateChooseDelivery)state.Peek()).CanAnimated)) && hudY < 48f;
								bool showScoreBar = state.Count > 0 && (state.Peek().GetType() == typeof(GameStateChooseDelivery) || state.Peek().GetType() == typeof(GameStateRunUp)) && hudY < 48f;
								if (hudY < 48f & animateHud)
								{
									// Speed grows by 1.75 times per frame and position moves a
									// tenth of it, so the slide accelerates. For example, a speed
									// of 1 becomes 1.75 and moves hudY by 0.175, then 3.0625 moves
									// it about 0.306. Because the check happens before the step,
									// hudY can end slightly past 48.
									hudSpeed *= 1.75f;
									hudY += hudSpeed * 0.1f;
								}
								if (!hudBlocked && inningNumber < inningStatistics.Length && inningStatistics[InningNumber] != null && !OptionsManager.Instance.Simulate && !QuickSim)
								{
									bool showMiniMap = true;
									bool showScore = true;
									// The score strip and mini-map are hidden while a modal is
									// open, with an empty stack, and during umpire, replay, spell,
									// new-batsman, wicket and boundary screens.
									if (state.Count == 0 || inModal || state.Peek().GetType() == typeof(GameStateUmpireAnimation) || state.Peek().GetType() == typeof(GameStateReplay) || state.Peek().GetType() == typeof(GameStateNewSpell) || state.Peek().GetType() == typeof(GameStateNewBatsman) || state.Peek().GetType() == typeof(GameStateFallOfWicket) || state.Peek().GetType() == typeof(GameStateBoundary))
									{
										showScore = false;
										showMiniMap = false;
									}
									// The score bar also needs the first batter's entry in the
									// innings batting table.
									showScoreBar = showScoreBar && inningStatistics[inningNumber].Batsman.ContainsKey(inningStatistics[inningNumber].Batter1);
									if (!isReplay && showScore && showScoreBar)
									{
										OpenGL.SetColour(Color.White);
										// In Test mode during delivery, run-up or choice, a clock
										// frame is drawn at the top. It is shifted up by hudY and
										// shifted back after.
										if (Mode == GameMode.Test && (state.Peek().GetType() == typeof(GameStateDeliver) || state.Peek().GetType() == typeof(GameStateRunUp) || state.Peek().GetType() == typeof(GameStateChooseDelivery)))
										{
											GL.Translate(0f, 0f - hudY, 0f);
											bool hideClock = false;
											if (state.Peek().GetType() == typeof(GameStateDeliver))
											{
												GameStateDeliver clockState = (GameStateDeliver)state.Peek();
												// The clock gives way to the running map while a
												// CPU-controlled batting side is running between
												// wickets and the player is not fielding.
												hideClock = clockState.battingAux != null && (clockState.battingAux.running || clockState.battingAux.runningBack) && clockState.battingAux.didRun && !ShouldField && TeamManager.Instance.IsCPUBatting(this);
											}
											if (!hideClock)
											{
												int frameRight = OpenGL.INNER_WIDTH / 2 + 140;
												int frameLeft = frameRight - 282;
												int frameTop = 8;
												int frameBottom = 65;
												UI.UICore.DrawFrame(frameLeft, frameTop, frameRight, frameBottom);
												string clockText = "Day " + day;
												// At an over boundary (balls a multiple of 6) the
												// clock shows the session. Otherwise it shows a
												// padded 12-hour time. For example, hour 14 and
												// minute 5 give "02:05 PM", and hour 12 shows as
												// "12:.. PM".
												if (InningStatistics[inningNumber].Balls % 6 == 0)
												{
													clockText = clockText + ", Session " + (inningBreak + 1);
												}
												else
												{
													clockText = clockText + ", " + Strings.Pad((TimeManager.Instance.Hour(this) > 12) ? (TimeManager.Instance.Hour(this) - 12) : TimeManager.Instance.Hour(this), 2, '0') + ":" + Strings.Pad(TimeManager.Instance.Minute(this), 2, '0') + ((TimeManager.Instance.Hour(this) >= 12) ? " PM" : " AM");
												}
												Size clockSize = Theme.HeaderFont.Measure(clockText);
												OpenGL.SetColour(Colour.White);
												// The text is centred in the frame. Adding half the
												// height places the baseline so the glyphs sit in
												// the vertical middle.
												Theme.HeaderFont.Render((frameLeft + frameRight) / 2 - clockSize.Width / 2, (frameTop + frameBottom) / 2 + clockSize.Height / 2, clockText);
											}
											GL.Translate(0f, hudY, 0f);
										}
										// The score strip is shifted down by hudY, and the
										// matching translate at the end of this block undoes it.
										GL.Translate(0f, hudY, 0f);
										// The team abbreviation gets " (P)" whenever IsPowerplay
										// holds anything other than -1.
										string teamText = TeamManager.Instance.TeamList[inningStatistics[inningNumber].Team1].Abbrev + ((IsPowerplay != -1) ? " (P)" : "");
										string scoreText = " " + inningStatistics[inningNumber].Runs + "-" + inningStatistics[inningNumber].Wickets + " ";
										string statusText = null;
										// Limited-overs innings and the first Test innings show
										// "OVER" with the innings summary. The summary limit is
										// MaximumOvers times 6 balls, or 54000 in Test mode.
										if (Mode != GameMode.Test || inningNumber == 0)
										{
											string label = "OVER";
											string summary = inningStatistics[inningNumber].Summary(((Mode != GameMode.Test) ? (MaximumOvers * 6) : 54000));
											// inningNumber 1 and 3 are chasing innings, so the
											// label becomes "TO WIN" with RequiredRuns and
											// BallsLeft.
											if ((inningNumber + 1) % 2 == 0)
											{
												label = "TO WIN";
												summary = RequiredRuns + " (" + BallsLeft + " balls)";
											}
											statusText = label + " " + summary;
										}
										else
										{
											// Later Test innings total runs per side. Innings 0
											// belongs to the first team and innings 1 to the
											// other. Innings 2 and 3 are credited by comparing
											// their Team1 with the first team, which covers a
											// follow-on.
											string firstTeam = inningStatistics[0].Team1;
											float firstTeamRuns = 0f;
											float secondTeamRuns = 0f;
											if (inningNumber >= 0)
											{
												firstTeamRuns += (float)inningStatistics[0].Runs;
											}
											if (inningNumber >= 1)
											{
												secondTeamRuns += (float)inningStatistics[1].Runs;
											}
											if (inningNumber >= 2)
											{
												if (inningStatistics[2].Team1.CompareTo(firstTeam) == 0)
												{
													firstTeamRuns += (float)inningStatistics[2].Runs;
												}
												else
												{
													secondTeamRuns += (float)inningStatistics[2].Runs;
												}
											}
											if (inningNumber >= 3)
											{
												if (inningStatistics[3].Team1.CompareTo(firstTeam) == 0)
												{
													firstTeamRuns += (float)inningStatistics[3].Runs;
												}
												else
												{
													secondTeamRuns += (float)inningStatistics[3].Runs;
												}
											}
											if (inningNumber > 0)
											{
												// In a one-day-limit match a set dlTargetRuns
												// replaces the first team's total. A value of -1
												// means no target is set.
												if (MaxDays == 1)
												{
													firstTeamRuns = ((dlTargetRuns != -1) ? dlTargetRuns : firstTeamRuns);
												}
												// lead is measured from the side batting now, so a
												// negative value means that side is behind.
												float lead = ((!(inningStatistics[inningNumber].Team1 == firstTeam)) ? (secondTeamRuns - firstTeamRuns) : (firstTeamRuns - secondTeamRuns));
												string leadText = "";
												bool chasing = false;
												// Equal totals read "SCORES LEVEL". In innings 1 and
												// 2 the strip shows lead or trail, and in the last
												// innings "TO WIN". For example, with first team 250
												// + 180 = 430 and second team 300 + 100 = 400, the
												// margin is 30 + 1 = 31 to win.
												if (secondTeamRuns == firstTeamRuns)
												{
													leadText = "SCORES LEVEL";
												}
												else if (mode == GameMode.Test && inningNumber < 3)
												{
													leadText = ((lead < 0f) ? "TRAIL BY" : "LEAD BY");
												}
												else
												{
													leadText = "TO WIN";
													chasing = true;
												}
												string margin = "";
												if (!(secondTeamRuns == firstTeamRuns) | chasing)
												{
													// Chasing adds one run, because levelling the scores
													// is not enough to win.
													float runsNeeded = Math.Abs(secondTeamRuns - firstTeamRuns) + (chasing ? 1 : 0);
													margin = runsNeeded.ToString();
													if (Mode != GameMode.Test)
													{
														// The current over is appended only for the
														// BallsLeft call and removed right after, so the
														// over list is left as it was.
														inningStatistics[inningNumber].Over.Add(inningStatistics[inningNumber].CurrentOver);
														margin = margin + " off " + inningStatistics[inningNumber].BallsLeft(this);
														inningStatistics[inningNumber].Over.Remove(inningStatistics[inningNumber].CurrentOver);
													}
												}
												statusText = leadText + " " + margin;
											}
										}
										OpenGL.SetColour(Color.White);
										UI.UICore.RenderTexture(0f, OpenGL.INNER_HEIGHT - 47, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, "texture://./textures/hud.png");
										OpenGL.SetColour(Color.Gold);
										Theme.DefaultFont.Render(15f, OpenGL.INNER_HEIGHT - 24 + Theme.DefaultFont.Measure("P").Height / 2, teamText);
										OpenGL.SetColour(Theme.Shadow);
										Theme.DefaultFont.Render(262f, OpenGL.INNER_HEIGHT - 24 + Theme.DefaultFont.Measure("P").Height / 2, scoreText);
										OpenGL.SetColour(Color.Gold);
										if (statusText != null)
										{
											Theme.DefaultFont.Render(554f, OpenGL.INNER_HEIGHT - 24 + Theme.DefaultFont.Measure("P").Height / 2, statusText);
										}
										OpenGL.SetColour(Color.White);
										GL.Translate(0f, 0f - hudY, 0f);
									}
									if (state != null && state.Count > 0 && state.Peek().GetType() == typeof(GameStateDeliver))
									{
										GameStateDeliver deliver = (GameStateDeliver)state.Peek();
										if (OptionsManager.Instance.ShowHUD && !TeamManager.Instance.IsCPUBatting(this))
										{
											// The timing bar is hidden while batsmen run between
											// wickets (unless the player is fielding), after it
											// has faded (hide), and for duck or leave shots.
											bool runningBetween = deliver.battingAux != null && (deliver.battingAux.running || deliver.battingAux.runningBack) && !ShouldField;
											bool humanBatsman = PlayerDescriptionManager.Instance.List[Batsman[deliver.facing1].Name].IsPlayer || PlayerDescriptionManager.Instance.List[Batsman[(deliver.facing1 + 1) % 2].Name].IsPlayer;
											// In career mode the bar only shows when the player's
											// own batsman is in and batting is wanted. The
											// TimingBar option is needed only in career mode while
											// fielding.
											if (!runningBetween && !deliver.hide && deliver.battingAux != null && !TeamManager.Instance.IsCPUBatting(this) | humanBatsman && (!IsCareer || (ShouldBat & humanBatsman)) && (deliver.battingAux.sshot == null || (deliver.battingAux.sshot.IndexOf("duck") == -1 && deliver.battingAux.sshot.IndexOf("leave") == -1)) && (OptionsManager.Instance.TimingBar || !IsCareer || (IsCareer && !ShouldField)))
											{
												int barRight = OpenGL.INNER_WIDTH / 2 + 140;
												int barLeft = barRight - 282;
												int barTop = 8;
												int barBottom = 65;
												// The width of the timing zone grows with batting
												// Timing and lower difficulty. The factor is 1 + (4
												// - level) / 3, so level 1 doubles the width and
												// level 4 leaves it at its base size.
												int timingWidth = (int)(PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this).Timing / 100f * (PitchDescription.PITCH_WIDTH / 3) * (1f + (4 - (int)(IsCareer ? (OptionsManager.DifficultyLevel)careerDifficulty : OptionsManager.Instance.Level)) / 3f));
												// Settledness scales the width from 85 percent
												// (GetSettled 0) to 100 percent (GetSettled 1). The
												// result is never allowed below
												// Game.MIN_TIMING_BAR_WIDTH.
												timingWidth = (int)((float)timingWidth * (0.85f + 0.15f * GetSettled()));
												timingWidth = Math.Max(timingWidth, Game.MIN_TIMING_BAR_WIDTH);
												// late is the ball's distance past the batsman's
												// height point along Y, divided by 16, clamped to
												// ±0.5 and negated. For example, a gap of 24 gives
												// 1.5, clamps to 0.5 and is stored as -0.5.
												float late = Ball.Instance(this).Position.Y - (Batsman[deliver.facing1].Position.Y + PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this).Height);
												late /= 16f;
												if (late < -0.5f)
												{
													late = -0.5f;
												}
												if (late > 0.5f)
												{
													late = 0.5f;
												}
												late *= -1f;
												deliver.late = late;
												Vector3D[] boundingBox = Batsman[deliver.facing1].GetBoundingBox();
												// progress maps the ball's height offset over
												// PITCH_LENGTH - 75 into the range 0.25 to 0.75. A
												// zero offset gives 0.5, the centre of the bar.
												float heightOffset = 0f - (boundingBox[1].Y + 8f - Ball.Instance(this).Position.Y);
												float progress = 1f - (0.5f + Math.Max(-0.5f, Math.Min(0.5f, heightOffset / (float)(PitchDescription.PITCH_LENGTH - 75)) * 0.5f));
												// While lockTime is zero or below the marker follows
												// progress. After that it uses lockTiming. The value
												// is multiplied by the inner bar width, which is 274
												// for the 282-wide frame.
												int markerOffset = (int)(Math.Max(0f, (deliver.lockTime <= 0f) ? progress : deliver.lockTiming) * (float)(barRight - barLeft - 8));
												string aid = "";
												string timingAid = null;
												// A verdict from the marker position is only
												// computed while no aid has been stored and a shot
												// has been chosen.
												if (string.IsNullOrEmpty(deliver.battingAux.battingAid) && deliver.battingAux.sshot != null && deliver.battingAux.sshot != "")
												{
													// The marker's right edge before the centred zone
													// gives EARLY, and its left edge past the zone gives
													// LATE. Overlap within the outer 20 percent of the
													// zone gives GOOD on contact. The rest gives PERFECT
													// on contact and sets the ball's Timing to 1 whether
													// or not the ball was hit.
													if (barLeft + 4 + markerOffset + timingWidth < (barLeft + barRight) / 2 - timingWidth / 2)
													{
														aid = "EARLY";
													}
													else if (barLeft + 4 + markerOffset > (barLeft + barRight) / 2 + timingWidth / 2)
													{
														aid = "LATE";
													}
													else if (barLeft + 4 + markerOffset + timingWidth < (barLeft + barRight) / 2 - timingWidth / 2 + 0.2f * (float)timingWidth || barLeft + 4 + markerOffset > (barLeft + barRight) / 2 + timingWidth / 2 - 0.2f * (float)timingWidth)
													{
														if (deliver.battingAux.hit)
														{
															aid = "GOOD";
														}
													}
													else
													{
														if (deliver.battingAux.hit)
														{
															aid = "PERFECT!";
														}
														Ball.Instance(this).Timing = 1f;
													}
													timingAid = aid;
												}
												// previousAid keeps the stored verdict, or the fresh
												// timing one if nothing is stored, so that a change
												// can be detected below.
												string previousAid = string.IsNullOrEmpty(deliver.battingAux.battingAid) ? aid : deliver.battingAux.battingAid;
												// Contact outcomes override timing. A ball past the
												// batsman with no hit, or a pad or body strike,
												// reads MISS unless the aid already contains MISS.
												// After that come bottom, top, inside, plain and
												// leading edges. A top edge on a straight or drive
												// shot is called TOE END.
												if ((Ball.Instance(this).Position.Y < Batsman[deliver.facing1].Position.Y && !deliver.battingAux.hit) || (!deliver.battingAux.hit && (deliver.battingAux.hitPad || deliver.battingAux.hitBody) && (aid == null || aid.IndexOf("MISS") == -1)))
												{
													aid = "MISS!";
												}
												else if (deliver.battingAux.bottomEdged)
												{
													aid = "BOTTOM EDGE";
												}
												else if (deliver.battingAux.topEdged)
												{
													if (deliver.battingAux.sshot == null || (deliver.battingAux.sshot.ToLower().IndexOf("straight") == -1 && deliver.battingAux.sshot.ToLower().IndexOf("drive") == -1))
													{
														aid = "TOP EDGE";
													}
													else
													{
														aid = "TOE END";
													}
												}
												else if (deliver.battingAux.insideEdge)
												{
													aid = "INSIDE EDGE";
												}
												else if (deliver.battingAux.edged && deliver.battingAux.hit)
												{
													aid = "EDGE";
												}
												else if (deliver.battingAux.edged && !deliver.battingAux.hit)
												{
													aid = "NARROW MISS";
												}
												else if (deliver.battingAux.leadingEdge && !deliver.battingAux.edged)
												{
													aid = "LEADING EDGE";
												}
												else
												{
													// With no contact flag set, a leftover EDGE without
													// a real edged hit becomes NARROW MISS. Otherwise
													// the timing verdict from this frame is used.
													if (aid.Equals("EDGE") && (!deliver.battingAux.hit || !deliver.battingAux.edged))
													{
														aid = "NARROW MISS";
													}
													else if (timingAid != null)
													{
														aid = timingAid;
													}
												}
												bool changed = previousAid != aid;
												// A non-empty verdict is stored when it changes or
												// on every hit frame. missedShots therefore counts
												// each stored MISS, not each frame the miss is
												// shown.
												if (aid.Length > 0 && (changed || deliver.battingAux.hit))
												{
													deliver.battingAux.battingAid = aid;
													if (aid == "MISS!")
													{
														missedShots++;
													}
												}
												UI.UICore.DrawFrame(barLeft, barTop, barRight, barBottom);
												UI.UICore.DrawFrame((barLeft + barRight) / 2 - timingWidth / 2, barTop + 4, (barLeft + barRight) / 2 + timingWidth / 2, barBottom - 4, Theme.DarkRed);
												// The marker is clamped only after the verdict was
												// taken, so the verdict uses the unclamped position
												// while the drawn marker stays inside the frame.
												if (barLeft + 4 + markerOffset + timingWidth > barRight)
												{
													markerOffset = barRight - barLeft - 4 - timingWidth;
												}
												UI.UICore.DrawFrame(barLeft + 4 + markerOffset, barTop + 2, barLeft + 4 + markerOffset + timingWidth, barBottom - 2, Theme.DarkGold);
												// lockTime rises by ratio / 30 until it reaches 1,
												// which starts a fadeTime of 10. fadeTime then falls
												// by the same rate until the bar hides. At ratio 1
												// that is 30 calls to lock and 300 more to hide.
												if (deliver.lockTime < 1f && deliver.lastLate > -1f)
												{
													deliver.lockTime += ratio / 30f;
													if (deliver.lockTime > 1f)
													{
														deliver.lockTime = 1f;
														deliver.fadeTime = 10f;
													}
												}
												else if (deliver.lockTime >= 1f)
												{
													deliver.fadeTime -= ratio / 30f;
													if (deliver.fadeTime < 0f)
													{
														deliver.fadeTime = 0f;
														deliver.hide = true;
													}
												}
												if (deliver.battingAux.battingAid != null)
												{
													Size aidSize = Theme.HeaderFont.Measure(deliver.battingAux.battingAid);
													OpenGL.SetColour(Colour.White);
													Theme.HeaderFont.Render((barLeft + barRight) / 2 - aidSize.Width / 2, (barTop + barBottom) / 2 + aidSize.Height / 2, deliver.battingAux.battingAid);
												}
											}
										}
										bool humanRunner = PlayerDescriptionManager.Instance.List[Batsman[deliver.facing1].Name].IsPlayer || PlayerDescriptionManager.Instance.List[Batsman[(deliver.facing1 + 1) % 2].Name].IsPlayer;
										// While batsmen are running and a human side or human
										// batsman is involved, a running map replaces the timing
										// frame. Each batsman is a dot, gold for human players and
										// red for CPU players.
										if (deliver.battingAux != null && (deliver.battingAux.running || deliver.battingAux.runningBack) && deliver.battingAux.didRun && !ShouldField && !TeamManager.Instance.IsCPUBatting(this) | humanRunner)
										{
											int frameRight = OpenGL.INNER_WIDTH / 2 + 140;
											int frameLeft = frameRight - 280;
											int frameTop = 8;
											int frameBottom = 65;
											int dotSize = 18;
											UI.UICore.DrawFrame(frameLeft, frameTop, frameRight, frameBottom);
											OpenGL.SetColour(Color.White);
											float maxY = PitchDescription.PITCH_LENGTH / 2 - 20;
											float minY = 0 - PitchDescription.PITCH_LENGTH / 2 + 20;
											for (int i = 0; i < 2; i++)
											{
												if (PlayerDescriptionManager.Instance.List[Batsman[i].Name].IsPlayer)
												{
													OpenGL.SetColour(Color.Gold);
												}
												else
												{
													OpenGL.SetColour(Color.Red);
												}
												// dotY comes from the sideways offset from the pitch
												// centre across PITCH_WIDTH. dotX comes from the
												// position along the pitch, clamped 20 units inside
												// each end, across PITCH_LENGTH. dotY is then kept a
												// dot size inside the frame.
												int dotY = frameTop + (int)((Batsman[i].Position.X - Pitch.Instance(this).Position.X) / (float)PitchDescription.PITCH_WIDTH * (float)(frameBottom - frameTop) + (float)(dotSize / 2)) + 9;
												int dotX = frameLeft + (int)((Math.Max(minY, Math.Min(maxY, Batsman[i].Position.Y)) - Pitch.Instance(this).Position.Y) / (float)PitchDescription.PITCH_LENGTH * (float)(frameRight - frameLeft)) + dotSize / 2;
												if (dotY - dotSize < frameTop)
												{
													dotY = frameTop + dotSize;
												}
												if (dotY + dotSize > frameBottom)
												{
													dotY = frameBottom - dotSize;
												}
												OpenGL.DrawFilledCircle(dotX, dotY, dotSize, null, 16);
											}
										}
									}
									if (!TeamManager.Instance.IsCPUBatting(this) && state.Count > 0 && state.Peek().GetType() == typeof(GameStateDeliver) && OptionsManager.Instance.SwipeControls)
									{
										GameStateDeliver swipeState = (GameStateDeliver)state.Peek();
										int radius = 65;
										// The swipe power meter shows while the player bats
										// against a CPU bowler, power is active (powerStatus 1)
										// and the ball has not been hit.
										if (swipeState.battingAux != null && SDL.powerStatus == 1 && !swipeState.battingAux.hit && TeamManager.Instance.IsCPUBowling(this))
										{
											OpenGL.DrawFilledCircle(10 + radius, 10 + radius, radius + 4, Theme.TransparentGrey, 32);
											OpenGL.DrawFilledCircle(10 + radius, 10 + radius, radius, Theme.TransparentDarkGreenGrey, 32);
											OpenGL.DrawFilledCircle(10 + radius, 10 + radius, radius / 2, Theme.Red, 32);
											// The segment count is 20 × min(1, SDL.power / 64) ×
											// min(1, revTime / 20). For example, power 32 with
											// revTime at least 20 draws 10 segments.
											float power = SDL.power / 64f * 3000f;
											float angle = 0.43633235f;
											float step = 0.27052602f;
											Colour[] gradient = new Colour[3]
											{
												Colour.Green_,
												Colour.Yellow,
												Colour.Red_
											};
											float centreX = 10 + radius;
											float centreY = 10 + radius;
											for (int i = 0; i < (int)(20f * Math.Min(1f, power / 3000f) * Math.Min(1f, revTime / 20f)); i++)
											{
												// Segment colours blend through the gradient.
												// position is i / 20 × 3, capped at 2. For example,
												// segment 10 gives 1.5, halfway between yellow and
												// red.
												float position = Math.Min(gradient.Length - 1, (float)i / 20f * (float)gradient.Length);
												int index = (int)position;
												float blend = position - (float)index;
												Colour segmentColour = gradient[index].Multiply(1f - blend).Add(gradient[Math.Min(gradient.Length - 1, index + 1)].Multiply(blend));
												// Each segment is a quad from 0.6 of the radius to
												// the full radius, covering the current angle up to
												// angle + step. Advancing angle each pass lays the
												// segments around the dial.
												float innerX1 = centreX + (float)Math.Cos(angle) * (float)radius * 0.6f;
												float innerY1 = centreY + (float)Math.Sin(angle) * (float)radius * 0.6f;
												float outerX1 = centreX + (float)Math.Cos(angle) * (float)radius;
												float outerY1 = centreY + (float)Math.Sin(angle) * (float)radius;
												float outerX2 = centreX + (float)Math.Cos(angle + step) * (float)radius;
												float outerY2 = centreY + (float)Math.Sin(angle + step) * (float)radius;
												float innerX2 = centreX + (float)Math.Cos(angle + step) * (float)radius * 0.6f;
												float innerY2 = centreY + (float)Math.Sin(angle + step) * (float)radius * 0.6f;
												OpenGL.SetColour(segmentColour);
												OpenGL.RenderPolygon(new float[4, 2]
												{
													{
														innerX1,
														innerY1
													},
													{
														outerX1,
														outerY1
													},
													{
														outerX2,
														outerY2
													},
													{
														innerX2,
														innerY2
													}
												});
												angle += step;
											}
											OpenGL.SetColour(Color.White);
											Theme.DefaultFont.Render((int)(centreX - defaultFont.Measure("POWER").Width / 2), (int)(centreY + defaultFont.Measure("P").Height / 2), "POWER");
											// revTime grows by twice ratio and stops at 201. It is
											// the ramp that makes the meter sweep in rather than
											// appear full.
											revTime += ratio * 2f;
											if (revTime > 201f)
											{
												revTime = 201f;
											}
										}
									}
									if (!TeamManager.Instance.IsCPUBowling(this) && state.Count > 0 && state.Peek().GetType() == typeof(GameStateDeliver))
									{
										GameStateDeliver appealState = (GameStateDeliver)state.Peek();
										int radius = 65;
										int left = OpenGL.INNER_WIDTH / 2 - radius;
										int top = OpenGL.INNER_HEIGHT / 2 - radius;
										// The appeal dial is centred on screen while a human side
										// bowls, an appeal is timing and the delivery is not a
										// free hit. It fills in proportion to appealTime / 360.
										if (appealState.fieldingAux != null && appealState.battingAux != null && appealState.fieldingAux.appealTime > 0f && (!TeamManager.Instance.IsCPUBowling(this) || TeamManager.Instance.IsManagedBowling(this)) && !appealState.bowlingAux.isFreehit)
										{
											OpenGL.DrawFilledCircle(left + radius, top + radius, radius + 4, Theme.TransparentGrey, 32);
											OpenGL.DrawFilledCircle(left + radius, top + radius, radius, Theme.TransparentDarkGreenGrey, 32);
											OpenGL.DrawFilledCircle(left + radius, top + radius, radius / 2, Theme.TransparentLightGreenGrey, 32);
											float appealProgress = appealState.fieldingAux.appealTime / 360f * 3000f;
											float angle = 0.43633235f;
											float step = 0.27052602f;
											Colour[] gradient = new Colour[2]
											{
												Theme.Brown,
												Theme.Yellow
											};
											float centreX = left + radius;
											float centreY = top + radius;
											// Setting the shared revTime to 20 makes the ramp
											// factor 1, so the appeal dial draws its full share at
											// once. It also leaves the power meter's ramp at 20.
											revTime = 20f;
											for (int j = 0; j < (int)(20f * Math.Min(1f, appealProgress / 3000f) * Math.Min(1f, revTime / 20f)); j++)
											{
												float position = Math.Min(gradient.Length - 1, (float)j / 20f * (float)gradient.Length);
												int index = (int)position;
												float blend = position - (float)index;
												Colour segmentColour = gradient[index].Multiply(1f - blend).Add(gradient[Math.Min(gradient.Length - 1, index + 1)].Multiply(blend));
												float innerX1 = centreX + (float)Math.Cos(angle) * (float)radius * 0.6f;
												float innerY1 = centreY + (float)Math.Sin(angle) * (float)radius * 0.6f;
												float outerX1 = centreX + (float)Math.Cos(angle) * (float)radius;
												float outerY1 = centreY + (float)Math.Sin(angle) * (float)radius;
												float outerX2 = centreX + (float)Math.Cos(angle + step) * (float)radius;
												float outerY2 = centreY + (float)Math.Sin(angle + step) * (float)radius;
												float innerX2 = centreX + (float)Math.Cos(angle + step) * (float)radius * 0.6f;
												float innerY2 = centreY + (float)Math.Sin(angle + step) * (float)radius * 0.6f;
												OpenGL.SetColour(segmentColour);
												OpenGL.RenderPolygon(new float[4, 2]
												{
													{
														innerX1,
														innerY1
													},
													{
														outerX1,
														outerY1
													},
													{
														outerX2,
														outerY2
													},
													{
														innerX2,
														innerY2
													}
												});
												angle += step;
											}
											OpenGL.SetColour(Color.White);
											Theme.DefaultFont.Render((int)(centreX - defaultFont.Measure("APPEAL").Width / 2), (int)(centreY + defaultFont.Measure("P").Height / 2), "APPEAL");
										}
									}
									// The mini-map is an ellipse in the top-right corner whose
									// width follows the boundary's W/H ratio. Each object is
									// placed by its offset from the pitch divided by the boundary
									// radius. For example, a fielder half a radius to the right
									// sits half mapWidth right of centre.
									float aspect = Field.Instance(this).BoundaryRadiusW / Field.Instance(this).BoundaryRadiusH;
									int mapWidth = (int)(65f * aspect);
									int mapHeight = 65;
									if (showMiniMap && (state.Count == 0 || (!forceCinematic && !state.Peek().GetType().IsSubclassOf(typeof(GameStateCinematic)))))
									{
										OpenGL.DrawFilledEllipse(OpenGL.INNER_WIDTH - 10 - mapWidth, 10 + mapHeight, mapWidth + 2, mapHeight + 2, Theme.TransparentGrey, 32);
										OpenGL.DrawFilledEllipse(OpenGL.INNER_WIDTH - 10 - mapWidth, 10 + mapHeight, mapWidth, mapHeight, Theme.TransparentDarkGreenGrey, 32);
										OpenGL.DrawFilledEllipse(OpenGL.INNER_WIDTH - 10 - mapWidth, 10 + mapHeight, mapWidth / 2, mapHeight / 2, Theme.TransparentLightGreenGrey, 32);
										// The stumps box spans both stump sets, padded 3 units
										// sideways and 2 lengthwise, then widened by 3 pixels on
										// each side after scaling.
										float stumpLeft = Stumps[0].Position.X - 3f - Pitch.Instance(this).Position.X;
										float stumpTop = Stumps[0].Position.Y - 2f - Pitch.Instance(this).Position.Y;
										float stumpRight = Stumps[1].Position.X + 3f - Pitch.Instance(this).Position.X;
										float stumpBottom = Stumps[1].Position.Y + 2f - Pitch.Instance(this).Position.Y;
										stumpLeft = OpenGL.INNER_WIDTH - 10 - mapWidth + (int)(stumpLeft / Field.Instance(this).BoundaryRadiusW * (float)mapWidth) - 3;
										stumpTop = 10 + mapHeight + (int)(stumpTop / Field.Instance(this).BoundaryRadiusH * (float)mapHeight);
										stumpRight = OpenGL.INNER_WIDTH - 10 - mapWidth + (int)(stumpRight / Field.Instance(this).BoundaryRadiusW * (float)mapWidth) + 3;
										stumpBottom = 10 + mapHeight + (int)(stumpBottom / Field.Instance(this).BoundaryRadiusH * (float)mapHeight);
										OpenGL.DrawBox((int)stumpLeft, (int)stumpTop, (int)stumpRight, (int)stumpBottom, Theme.Brown);
										float offsetX = wicketKeeper.Position.X - Pitch.Instance(this).Position.X;
										float offsetY = wicketKeeper.Position.Y - Pitch.Instance(this).Position.Y;
										float mapX = OpenGL.INNER_WIDTH - 10 - mapWidth + (int)(offsetX / Field.Instance(this).BoundaryRadiusW * (float)mapWidth);
										float mapY = 10 + mapHeight + (int)(offsetY / Field.Instance(this).BoundaryRadiusH * (float)mapHeight);
										OpenGL.DrawFilledCircle((int)mapX, (int)mapY, 4f, Theme.Yellow, 12);
										offsetX = bowler.Position.X - Pitch.Instance(this).Position.X;
										offsetY = bowler.Position.Y - Pitch.Instance(this).Position.Y;
										mapX = OpenGL.INNER_WIDTH - 10 - mapWidth + (int)(offsetX / Field.Instance(this).BoundaryRadiusW * (float)mapWidth);
										mapY = 10 + mapHeight + (int)(offsetY / Field.Instance(this).BoundaryRadiusH * (float)mapHeight);
										OpenGL.DrawFilledCircle((int)mapX, (int)mapY, 4f, Theme.Yellow, 12);
										for (int i = 0; i < Fielders; i++)
										{
											offsetX = fielder[i].Position.X - Pitch.Instance(this).Position.X;
											offsetY = fielder[i].Position.Y - Pitch.Instance(this).Position.Y;
											mapX = OpenGL.INNER_WIDTH - 10 - mapWidth + (int)(offsetX / Field.Instance(this).BoundaryRadiusW * (float)mapWidth);
											mapY = 10 + mapHeight + (int)(offsetY / Field.Instance(this).BoundaryRadiusH * (float)mapHeight);
											OpenGL.DrawFilledCircle((int)mapX, (int)mapY, 4f, Theme.DarkGold, 12);
										}
										// The red dot is the ball, but during the run-up it
										// follows the bowler.
										if (state.Count > 0 && state.Peek().GetType() != typeof(GameStateRunUp))
										{
											offsetX = Ball.Instance(this).Position.X - Pitch.Instance(this).Position.X;
											offsetY = Ball.Instance(this).Position.Y - Pitch.Instance(this).Position.Y;
										}
										else
										{
											offsetX = Bowler.Position.X - Pitch.Instance(this).Position.X;
											offsetY = Bowler.Position.Y - Pitch.Instance(this).Position.Y;
										}
										mapX = OpenGL.INNER_WIDTH - 10 - mapWidth + (int)(offsetX / Field.Instance(this).BoundaryRadiusW * (float)mapWidth);
										mapY = 10 + mapHeight + (int)(offsetY / Field.Instance(this).BoundaryRadiusH * (float)mapHeight);
										OpenGL.DrawFilledCircle((int)mapX, (int)mapY, 6f, Theme.Red, 12);
										for (int i = 0; i < 2; i++)
										{
											offsetX = Batsman[i].Position.X - Pitch.Instance(this).Position.X;
											offsetY = Batsman[i].Position.Y - Pitch.Instance(this).Position.Y;
											mapX = OpenGL.INNER_WIDTH - 10 - mapWidth + (int)(offsetX / Field.Instance(this).BoundaryRadiusW * (float)mapWidth);
											mapY = 10 + mapHeight + (int)(offsetY / Field.Instance(this).BoundaryRadiusH * (float)mapHeight);
											OpenGL.DrawFilledCircle((int)mapX, (int)mapY, 4f, Theme.Orange, 12);
										}
									}
									if (OptionsManager.Instance.ShowHUD && !TeamManager.Instance.IsCPUBatting(this) && Ball.Instance(this).State != Ball.BallState.None && Ball.Instance(this).State != Ball.BallState.Bowled && state != null && state.Count > 0 && state.Peek().GetType() == typeof(GameStateDeliver))
									{
										GameStateDeliver shotState = (GameStateDeliver)state.Peek();
										// After a shot is played, RUN and BACK buttons appear. A
										// tap writes the matching key into SDL.key as a virtual
										// press. Tilt controls swap which side each button is on.
										if (shotState.battingAux.playedShot)
										{
											int buttonWidth = 140;
											int buttonHeight = 64;
											int stickSize = 80;
											int buttonX = 20;
											int stickY = OpenGL.INNER_HEIGHT - 20 - buttonHeight - 20 - stickSize;
											int buttonY = stickY + stickSize + 20;
											if (OptionsManager.Instance.TiltControls == 0)
											{
												buttonX = 20;
												if (UI.UICore.DrawImmediateButton(buttonX, buttonY, buttonX + buttonWidth, buttonY + buttonHeight - 8, 0f, "RUN", false, false, true))
												{
													SDL.key[OptionsManager.Instance.KeyB1] = true;
												}
												buttonX = OpenGL.INNER_WIDTH - 20 - buttonWidth;
												if (UI.UICore.DrawImmediateButton(buttonX, buttonY, buttonX + buttonWidth, buttonY + buttonHeight - 8, 0f, "BACK", false, false, true))
												{
													SDL.key[OptionsManager.Instance.KeyB2] = true;
												}
											}
											else
											{
												buttonX = 20;
												if (UI.UICore.DrawImmediateButton(buttonX, buttonY, buttonX + buttonWidth, buttonY + buttonHeight - 8, 0f, "BACK", false, false, true))
												{
													SDL.key[OptionsManager.Instance.KeyB2] = true;
												}
												buttonX = OpenGL.INNER_WIDTH - 20 - buttonWidth;
												if (UI.UICore.DrawImmediateButton(buttonX, buttonY, buttonX + buttonWidth, buttonY + buttonHeight - 8, 0f, "RUN", false, false, true))
												{
													SDL.key[OptionsManager.Instance.KeyB1] = true;
												}
											}
										}
									}
									// Touch batting controls appear before the ball is in play,
									// once the HUD has slid to at least 27 and no modal is open.
									if (OptionsManager.Instance.ShowHUD && !TeamManager.Instance.IsCPUBatting(this) && (Ball.Instance(this).State == Ball.BallState.None || Ball.Instance(this).State == Ball.BallState.Bowled) && state != null && state.Count > 0 && (state.Peek().GetType() == typeof(GameStateDeliver) || state.Peek().GetType() == typeof(GameStateRunUp)) && hudY >= 27f && Cricket.Main.Game.Modal.Count == 0)
									{
										// lengthY moves by a speed that triples each frame in the
										// direction of speedDir. It is clamped to 0 when moving
										// down and to initY when moving up, and speed is zeroed at
										// either limit.
										ySpeed *= 3f;
										lengthY += ySpeed * speedDir;
										if (lengthY > initY && speedDir > 0)
										{
											lengthY = initY;
											ySpeed = 0f;
										}
										if (lengthY < 0f && speedDir < 0)
										{
											lengthY = 0f;
											ySpeed = 0f;
										}
										// The shot lock is read from whichever of the deliver or
										// run-up states is on top, and it is written back to that
										// same state below.
										int lockedShot = -1;
										if (state.Peek().GetType() == typeof(GameStateDeliver))
										{
											GameStateDeliver deliverState = (GameStateDeliver)state.Peek();
											lockedShot = deliverState.locked;
										}
										else
										{
											GameStateRunUp runUpState = (GameStateRunUp)state.Peek();
											lockedShot = runUpState.locked;
										}
										int buttonWidth = 140;
										int buttonHeight = 64;
										int stickSize = 80;
										int buttonX = 20;
										int stickX = 20 + buttonWidth;
										int rightStickX = OpenGL.INNER_WIDTH - 20 - stickSize;
										int stickY = OpenGL.INNER_HEIGHT - 20 - buttonHeight - 20 - stickSize;
										// Two sticks are drawn. With tilt controls off, the left
										// one is Shot and feeds LeftStick. With tilt controls on,
										// the sides swap and the right one moves inward to make
										// room for the buttons.
										float[] stick = UI.UICore.DrawStick(stickX, stickY, stickSize, (OptionsManager.Instance.TiltControls == 0) ? "Shot" : "Move", OptionsManager.Instance.TiltControls == 0);
										if (OptionsManager.Instance.TiltControls == 0)
										{
											PrevLeftStick = LeftStick;
											LeftStick = stick;
										}
										else
										{
											RightStick = stick;
										}
										if (OptionsManager.Instance.TiltControls != 0)
										{
											rightStickX = OpenGL.INNER_WIDTH - 20 - buttonWidth - 5;
										}
										stick = UI.UICore.DrawStick(rightStickX, stickY, stickSize, (OptionsManager.Instance.TiltControls == 0) ? "Move" : "Shot", OptionsManager.Instance.TiltControls != 0);
										if (OptionsManager.Instance.TiltControls == 0)
										{
											RightStick = stick;
										}
										else
										{
											PrevLeftStick = LeftStick;
											LeftStick = stick;
										}
										if (LeftStick != null)
										{
											// LeftStick becomes a direction with a 0.25 dead zone
											// on each axis and is turned into one of nine key
											// presses. Neutral gives KeyS, negative Y gives W/Q/E
											// and positive Y gives X/Z/C. For example, (-0.5, 0.1)
											// gives KeyA.
											int stickDirX = Math.Sign(LeftStick[0]) * ((LeftStick[0] > 0.25f || LeftStick[0] < -0.25f) ? 1 : 0);
											int stickDirY = Math.Sign(LeftStick[1]) * ((LeftStick[1] > 0.25f || LeftStick[1] < -0.25f) ? 1 : 0);
											if (stickDirX == 0)
											{
												if (stickDirY == 0)
												{
													SDL.key[OptionsManager.Instance.KeyS] = true;
												}
												else if (stickDirY < 0)
												{
													SDL.key[OptionsManager.Instance.KeyW] = true;
												}
												else
												{
													SDL.key[OptionsManager.Instance.KeyX] = true;
												}
											}
											else if (stickDirX < 0)
											{
												if (stickDirY == 0)
												{
													SDL.key[OptionsManager.Instance.KeyA] = true;
												}
												else if (stickDirY < 0)
												{
													SDL.key[OptionsManager.Instance.KeyQ] = true;
												}
												else
												{
													SDL.key[OptionsManager.Instance.KeyZ] = true;
												}
											}
											else if (stickDirX > 0)
											{
												if (stickDirY == 0)
												{
													SDL.key[OptionsManager.Instance.KeyD] = true;
												}
												else if (stickDirY < 0)
												{
													SDL.key[OptionsManager.Instance.KeyE] = true;
												}
												else
												{
													SDL.key[OptionsManager.Instance.KeyC] = true;
												}
											}
										}
										// The SAFE and LOFT buttons sit one row below the sticks,
										// moved to the right side under tilt controls. A tap sets
										// lockedShot to 0 or 2, and the highlight shows the
										// current lock.
										stickY += stickSize;
										stickY += 20;
										if (OptionsManager.Instance.TiltControls != 0)
										{
											buttonX = OpenGL.INNER_WIDTH - 20 - buttonWidth - buttonWidth - 10;
										}
										if (UI.UICore.DrawImmediateButton(buttonX, stickY, buttonX + buttonWidth, stickY + buttonHeight - 8, 0f, "SAFE", lockedShot == 0, false, true))
										{
											lockedShot = 0;
										}
										buttonX += buttonWidth + 10;
										if (UI.UICore.DrawImmediateButton(buttonX, stickY, buttonX + buttonWidth, stickY + buttonHeight - 8, 0f, "LOFT", lockedShot == 2, false, true))
										{
											lockedShot = 2;
										}
										if (lockedShot != -1)
										{
											if (state.Peek().GetType() == typeof(GameStateDeliver))
											{
												GameStateDeliver deliverState = (GameStateDeliver)state.Peek();
												deliverState.locked = lockedShot;
											}
											else
											{
												GameStateRunUp runUpState = (GameStateRunUp)state.Peek();
												runUpState.locked = lockedShot;
											}
										}
									}
									GL.LoadIdentity();
									// barsTimer counts down by ratio / 30 per call and stops at
									// zero.
									if (barsTimer > 0f)
									{
										barsTimer = Math.Max(barsTimer - ratio / 30f, 0f);
									}
									GL.Translate(0f, 0f, 0f);
								}
								// While no stadium models are counted, a loading progress screen
								// is shown, and Game.Immediate is called to present it at once.
								if (Field.stadiumCount == 0)
								{
									UI.UICore.ShowProgress(0, 1, "Loading stadium models");
									Cricket.Main.Game.Immediate();
								}
							}
							else if (isPracticing != PracticeMode.None && (state.Count == 0 || state.Peek().GetType() != typeof(GameStateRainDelay)))
							{
								GL.Translate(-5f, -5f, 0f);
								UI.UICore.DrawWindow(10f, 10f, 160f, 60f);
								OpenGL.SetColour(Color.White);
								Theme.DefaultFont.Render(15f, 31f, "TIMED");
								// The practice panel shows shots hit out of shots faced,
								// right-aligned at x 150.
								Theme.DefaultFont.Render(150 - defaultFont.Measure(Batsman[0].Hit + "/" + Batsman[0].Faced).Width, 31f, Batsman[0].Hit + "/" + Batsman[0].Faced);
								string grade = "";
								// The rating is the mean of Score over ScoreCount, or 0 when there
								// are no scores. For example, 7.2 over 10 gives 0.72, which falls
								// between the 0.7 and 0.75 limits, so the grade is B+. Anything
								// 0.55 or below is D.
								float accuracy = ((Batsman[0].ScoreCount > 0) ? (Batsman[0].Score / Batsman[0].ScoreCount) : 0f);
								if (accuracy > 0.85f)
								{
									grade = "A+";
								}
								else if (accuracy > 0.75f)
								{
									grade = "A";
								}
								else if (accuracy > 0.7f)
								{
									grade = "B+";
								}
								else if (accuracy > 0.65f)
								{
									grade = "B";
								}
								else if (accuracy > 0.6f)
								{
									grade = "C+";
								}
								else if (accuracy > 0.55f)
								{
									grade = "C";
								}
								else
								{
									grade = "D";
								}
								Theme.DefaultFont.Render(15f, 55f, "RATING");
								Theme.DefaultFont.Render(150 - defaultFont.Measure(grade).Width, 55f, grade);
								GL.Translate(5f, 5f, 0f);
								// Up to the last six netHistory entries are drawn as 50-pixel
								// boxes, 55 apart and centred at the bottom. Six entries span 5 ×
								// 55 + 50 = 325 pixels. Positive values show as truncated
								// percentages, so 0.876 shows 87%, and the rest show "-".
								int shownCount = Math.Min(6, netHistory.Count);
								if (shownCount > 0)
								{
									int rowWidth = (shownCount - 1) * 55 + 50;
									for (int i = 0; i < shownCount; i++)
									{
										UI.UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - rowWidth / 2 + i * 55, OpenGL.INNER_HEIGHT - 5 - 30, OpenGL.INNER_WIDTH / 2 - rowWidth / 2 + (i + 1) * 55 - 5, OpenGL.INNER_HEIGHT - 5);
										string entry = ((netHistory[netHistory.Count - shownCount + i] > 0f) ? ((int)(netHistory[netHistory.Count - shownCount + i] * 100f) + "%") : "-");
										Size entrySize = defaultFont.Measure(entry);
										Theme.DefaultFont.Render(OpenGL.INNER_WIDTH / 2 - rowWidth / 2 + i * 55 + 25 - entrySize.Width / 2, OpenGL.INNER_HEIGHT - 5 - 15 + entrySize.Height / 2, entry);
									}
								}
							}
							OpenGL.Stop2D();
						}
					}
					else
					{
						// When the scene is skipped, the simulation screen stands in. autoBatting
						// and autoBowling are true when the CPU or simulation picks players,
						// unless a managed side has turned off the innings' auto lineup.
						bool autoBatting = (TeamManager.Instance.IsCPUBatting(this) || QuickSim || OptionsManager.Instance.Simulate) && (!TeamManager.Instance.IsManagedBatting(this) || (InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber].AutoBattingLineup));
						bool autoBowling = (TeamManager.Instance.IsCPUBowling(this) || OptionsManager.Instance.Simulate) && (!TeamManager.Instance.IsManagedBowling(this) || (InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber].AutoBowlingLineup));
						// The simulation screen is blocked by menus, the end-of-match screen,
						// innings breaks, messages, the versus screen and manual lineup or
						// batting-order selection when ManualSelect is on. The bowler and batsman
						// choice screens also block it unless quick simulation or the matching
						// automatic choice applies.
						bool blocked = state.Count != 0 && (state.Peek().GetType().IsSubclassOf(typeof(GameStateMenu)) || (OptionsManager.Instance.ManualSelect && (state.Peek().GetType().IsSubclassOf(typeof(GameStateLineupSelection)) || state.Peek().GetType().IsSubclassOf(typeof(GameStateBattingOrder)))) || state.Peek().GetType() == typeof(GameStateMatchState) || state.Peek().GetType() == typeof(GameStateEndOfMatch) || state.Peek().GetType() == typeof(GameStateInningBreak) || state.Peek().GetType() == typeof(GameStateMessage) || state.Peek().GetType() == typeof(GameStateVersus) || !((state.Peek().GetType() != typeof(GameStateChooseBowler) || quickSim) | autoBowling) || !((state.Peek().GetType() != typeof(GameStateChooseBatsman) || quickSim) | autoBatting));
						if (!blocked && Index == -1)
						{
							// The simulation panel is drawn in 2D with its own state pushed. Input
							// is processed before rendering so the panel reflects this frame's
							// input, and the pop restores the previous state.
							OpenGL.Init2D(true);
							OpenGL.PushState(simulation);
							simulation.ProcessInput(ratio);
							simulation.Render(ratio);
							OpenGL.PopState();
							OpenGL.Stop2D();
						}
					}
				}
			}
			// Reaching here means every early check passed. This includes frames where the top
			// state sent drawing down neither branch.
			return true;
		}
	}
}
