using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Utility.Maths;
using GameEngine.Resources.Sound;
using OpenTK.Graphics.ES11;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;
using Color = System.Drawing.Color;
using Size = System.Drawing.Size;
using static Cricket.Resources.Maths.Random;

namespace Cricket.Main.Auxiliary
{
	//Game metadata
	public class GameAux 
	{
		public GameInstance Parent;   													//Game instance
		/// <summary>
		/// The levels run from 0 to 4, and GetLevel always clamps to this range.
		/// </summary>
		public static int MIN_LEVEL = 0;												//Minimum game difficulty
		public static int MID_LEVEL = 2;												//Middle game difficulty
		public static int MAX_LEVEL = 4;												//Maximum game difficulty
		public static int SCALE_LEVEL_UP = 3;											//Level is increased by this factor, based on the Bowler
		public static int SCALE_LEVEL_DOWN = -3;										//Level is decreased by this factor, based on the Batsman

		public static int EXPECTED_BOWLING_AVERAGE_LONG = 25;							//Expected bowling average in a long game
		public static int EXPECTED_BOWLING_AVERAGE_SHORT = 30;							//Expected bowling average in a T20|OI game
		public static int EXPECTED_BOWLING_AVERAGE_BLITZ = 15;							//Expected bowling average in a Blitz|Beach cricket game

		public static float EXPECTED_BOWLING_MOD_LONG = 0.27f;							//Applied to expected bowling average in a long game
		public static float EXPECTED_BOWLING_MOD_SHORT = 0.23f;							//Applied to expected bowling average in a T20|OI game
		public static float EXPECTED_BOWLING_MOD_BLITZ = 0.35f;							//Applied to expected bowling average in a Bitz|Beach cricket game

		public static int EXPECTED_BATTING_AVERAGE_LONG = 0;							//Expected batting average in a long game
		public static int EXPECTED_BATTING_AVERAGE_SHORT = 0;							//Expected batting average in a T20|OI game
		public static int EXPECTED_BATTING_AVERAGE_BLITZ = 0;							//Expected batting average in a Blitz|Beach cricket average

		public static float EXPECTED_BATTING_MOD_LONG = 0.5f;							//Applied to expected batting average in a long game
		public static float EXPECTED_BATTING_MOD_SHORT = 0.4f;							//Applied to expected batting average in a T20|OI game
		public static float EXPECTED_BATTING_MOD_BLITZ = 0.25f;							//Applied to expected batting average in a Blitz|Beach cricket game

		public GameAux(GameInstance parent)												//Instantiate
		{
			Parent = parent;															//Assign parent instance
		}
		public bool checkedWicket;														//Is wicket already checked by UmpireAI
		public bool alreadyAppealed;													//Has this delivery already been appealed
		public bool alreadyReferred;													//Has this delivery already been referred
		public bool refer;																//Are we checking a referral?
		public bool referred;															//Has this delivery been sent to review
		public bool wasLBW;                                                                 //Does this delivery end with an LBW with overruled decision
		public bool allowLBW;															//Are we currently checking for an LBW?
		public float lbwProb;															//What is the predetermined LBW probability?
		public bool checkedLBW;                                                         //Has an LBW check already run?
		/// <summary>
		/// -1 means no lbw delay is scheduled. Any other value is the delay in ms.
		/// </summary>
		public int umpireGiveLBW = -1;													//Is the umpire "going to give" the lbw?
		public bool checkedNoBall;														//Has UDRS already verified no ball
		/// <summary>
		/// DateTime.MinValue means the wait has not started.
		/// </summary>
		public DateTime umpireStart = DateTime.MinValue;								//Time that the umpire "gave" the lbw
		public float bowlBias;															//The bowling bias is used by the fielding AI
		public float batBias;															//The batting bias is used by the fielding AI
		public float timer;
		
		public static float GetLastDelta()												//The last delta in milliseconds
		{
			return LastMS;																//Return the short
		}
		public int GetOriginalFacingBatsman()											//Attempts to determine which batsman faced the last ball
		{
			return ofacing;																//Return the facing batsman
		}
		public int GetFacingBatsman()													//Find the current facing batsman
		{
			return Parent.InningStatistics[Parent.InningNumber].Facing;					//Return the facing batsman
		}
		public int GetOtherFacingBatsman()												//Find the opposite facing batsman
		{
			return (Parent.InningStatistics[Parent.InningNumber].Facing + 1) % 2;		//Return the non-facing batsman
		}
		public float GetPitchEase()														//Determines the ease of batting on the pitch based on who is bowling
		{	
			// The baseline ease is bounce minus 1. Each of the terms below adds 1 minus the
			// pitch's help for that bowling type, and the sum is averaged. Example for a seamer:
			// bounce 1.2, swing 0.6, seam 0.8 gives (0.2 + 0.4 + 0.2) / 2 = 0.4.
			float ease = Pitch.Instance(Parent).Description.Bounce - 1.0f; int denom = 0;		//Find the baseline ease based on bounce
			//Adjust ease based on whether the bowler is using seam and swing, or spin
			if (PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].Type.ToString().ToLower().IndexOf("spin") == -1)
			{
				ease += (1.0f - Pitch.Instance(Parent).Description.Swing);				//Adjust to account for swing
				denom ++;																//Value is averaged
			}
			if (PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].Type.ToString().ToLower().IndexOf("spin") == -1)
			{
				ease += (1.0f - Pitch.Instance(Parent).Description.Seam);				//Adjust to account for seam
				denom ++;																//Value is averaged
			}
			//Else
			if (PlayerDescriptionManager.Instance.List[Parent.Bowler.Name].Type.ToString().ToLower().IndexOf("spin") != -1)
			{
				ease += (1.0f - Pitch.Instance(Parent).Description.Spin);				//Adjust to account for spin
				denom ++;																//Value is averaged
			}
			// Guards the division. With the checks above denom is at least 1, but the guard keeps
			// a zero count returning 0.
			if (denom <= 0) return 0.0f;												//Prevent /0 errors
			return ease / denom;														//Return the ease
		}
		public float GetLevel()															//Gets the difficulty setting after milieu
		{
			//Level is: ManagedBatting || ManagedBowling ? DifficultyLevel
			//          CPUBatting && CPUBowling ? Expert
			if (TeamManager.Instance.IsCPUBatting(Parent) && TeamManager.Instance.IsCPUBowling(Parent) && !TeamManager.Instance.IsManagedBatting(Parent) && !TeamManager.Instance.IsManagedBowling(Parent))
				return MAX_LEVEL;														//We are not physically playing, so the level is irrelevant.
			float lvl = (int)OptionsManager.Instance.Level;								//Get initial difficulty setting
			// The option can hold values above the scale, so it is capped to MAX_LEVEL before any
			// adjustment.
			lvl = Math.Min(lvl, MAX_LEVEL);												//Ensure difficulty is below maximum
			if (!Parent.QuickSim && Parent.IsCareer || OptionsManager.Instance.Level == OptionsManager.DifficultyLevel.Dynamic)
			{
				if (Parent.ShouldBat || OptionsManager.Instance.Level == OptionsManager.DifficultyLevel.Dynamic && !TeamManager.Instance.IsCPUBatting(Parent))
				{
					//Determine expected performance using predetermined averages
					float exp = 0; 												//256 starts, 0.61 avgscore, 34.65 avgwicket			
																				//256 starts, 0.55 avgscore, 30.72 avgwicket
																				//247 starts 0.55 avgscore, 26.07 avgwicket
					if (Parent.Mode == GameInstance.GameMode.Test) exp = EXPECTED_BATTING_AVERAGE_LONG  + PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing * EXPECTED_BATTING_MOD_LONG;
					else if (Parent.OldMaximumOvers > 19) exp = EXPECTED_BATTING_AVERAGE_SHORT + PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing * EXPECTED_BATTING_MOD_SHORT;
					else exp = EXPECTED_BATTING_AVERAGE_BLITZ + PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing * EXPECTED_BATTING_MOD_BLITZ;
					string cp = Parent.IsCareer ? Parent.FindCareerPlayer() : Parent.Batsman[GetFacingBatsman()].Name;
					
					//Calculate difficulty
					float avg = PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingAverageWithRuns(0, Parent);
					// Dynamic difficulty ignores the chosen option and always starts from the
					// middle level before adjusting.
					if (OptionsManager.Instance.Level == OptionsManager.DifficultyLevel.Dynamic) lvl = MID_LEVEL;
					// An average of -1 or below means no usable record, so the level keeps its
					// starting value.
					if (avg > -1)
					{
						// Worked example: if the expected average is 30 and the player averages
						// 20, exp/avg = 1.5, so the level rises by 1.5. A player averaging better
						// than expected pushes the level down in the same way. The final clamp
						// keeps the result in MIN_LEVEL..MAX_LEVEL.
						if (avg < exp) lvl += Cricket.Resources.Maths.Maths.Clamp(exp/avg, SCALE_LEVEL_DOWN, SCALE_LEVEL_UP);
						else if (avg > exp) lvl -= Cricket.Resources.Maths.Maths.Clamp(avg/exp, SCALE_LEVEL_DOWN, SCALE_LEVEL_UP);
					}
				}
				else if (Parent.ShouldBowl || OptionsManager.Instance.Level == OptionsManager.DifficultyLevel.Dynamic && !TeamManager.Instance.IsCPUBowling(Parent)) 
				{
					//Determine expected performance using predetermined averages
					float exp = 0; 												//256 starts, 0.61 avgscore, 34.65 avgwicket			
																				//256 starts, 0.55 avgscore, 30.72 avgwicket
																				//247 starts 0.55 avgscore, 26.07 avgwicket
					if (Parent.Mode == GameInstance.GameMode.Test) exp = EXPECTED_BOWLING_AVERAGE_LONG  + (1 - PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Skill / 100.0f) * EXPECTED_BOWLING_MOD_LONG;
					else if (Parent.OldMaximumOvers > 19) exp = EXPECTED_BOWLING_AVERAGE_SHORT + (1 - PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Skill / 100.0f) * EXPECTED_BOWLING_MOD_SHORT;
					else exp = EXPECTED_BOWLING_AVERAGE_BLITZ + (1 - PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Skill / 100.0f) * EXPECTED_BOWLING_MOD_BLITZ;
					string cp = Parent.IsCareer ? Parent.FindCareerPlayer() : Parent.Bowler.Name;
				
					//Calculate difficulty
					float avg = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingAverageWithRunsAndWickets(0, 0, Parent);
					if (OptionsManager.Instance.Level == OptionsManager.DifficultyLevel.Dynamic) lvl = MID_LEVEL;
					if (avg > -1)
					{
						if (avg < exp) lvl += Cricket.Resources.Maths.Maths.Clamp(exp/avg, SCALE_LEVEL_DOWN, SCALE_LEVEL_UP);
						else if (avg > exp) lvl -= Cricket.Resources.Maths.Maths.Clamp(avg/exp, SCALE_LEVEL_DOWN, SCALE_LEVEL_UP);
					}
				}
			}
			// Every path ends here, so callers always get a value from 0 to 4.
			return Cricket.Resources.Maths.Maths.Clamp(lvl, MIN_LEVEL, MAX_LEVEL);						//Return expected difficulty
		}
        public bool WicketLBW(BattingAux battingAI, FieldingAux fieldingAI, GameStateDeliver caller)
		{
			if (!alreadyReferred && umpireGiveLBW == -1)
			{
				// Schedules the umpire's slow finger once per delivery: a random delay of 3500 to
				// 6499 ms. A value of -1 means nothing is scheduled yet, so an un-referred
				// delivery picks its delay on the first call only.
				umpireGiveLBW = 3500 + Rand.Next() % 3000;
				umpireStart = DateTime.Now;
			}
			if (umpireGiveLBW > 0)
			{
				// Until the delay has passed this returns false. NextBall keeps calling back each
				// frame, so the out is given only once the wait is over.
				if (DateTime.Now.Subtract(umpireStart).TotalMilliseconds < umpireGiveLBW) return false;
			}
			//Check LBW decision
			if (referred && !wasLBW) return false;
			int facingIdx = GetFacingBatsman();
			int otherIdx = GetOtherFacingBatsman();
		    float delta = GameAux.GetLastDelta();
			// The dismissed batsman fades to 10% opacity while the umpire signals.
			Parent.Batsman[facingIdx].Alpha = 0.1f;
			Parent.InningStatistics[Parent.InningNumber].Facing = facingIdx;
			Parent.Umpires[0].SetAnimation("out_up");
			BallStatistics stat = new BallStatistics ();
			stat.BResult = battingAI.leadingEdge ? BallStatistics.BatResult.LeadingEdged : battingAI.topEdged ? BallStatistics.BatResult.TopEdged : battingAI.bottomEdged ? BallStatistics.BatResult.BottomEdged : battingAI.insideEdge ? BallStatistics.BatResult.InsideEdged : battingAI.edged ? BallStatistics.BatResult.Edged : BallStatistics.BatResult.None;
			stat.SpeedOffBat = battingAI.offBat;
			stat.Batsman = Parent.Batsman[facingIdx].Name;
			stat.Intro = Parent.Bowler.Name + " to " + Resources.Strings.Strings.Strip(Parent.Batsman[facingIdx].Name) + ":";
			stat.Shot = battingAI.sshot;
			UpdateField(battingAI, fieldingAI, battingAI.hitPadAt, ref stat);
			stat.Result = Parent.Mode == GameInstance.GameMode.Beach ? BallStatistics.BallResult.Default : BallStatistics.BallResult.Wicket;
			// In beach mode an lbw costs 5 runs and reduces settledness instead of taking a
			// wicket.
			stat.Runs = Parent.Mode == GameInstance.GameMode.Beach ? -5 : 0;
			if (stat.Runs == -5)
				Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[facingIdx].Name].ReduceSettledness(0.25f);
			stat.ID = Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name;
			stat.Aux = "lbw" + "|" + Resources.Strings.Strings.Strip(Parent.Bowler.Name);
			stat.Speed = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed;
			Vector3D tbab = battingAI.hitPadAt.Copy(); tbab.Z = 0.0f;
			Ball.Instance(Parent).Distance = CalculateDistanceFromPitch(tbab);
			GameInstance.CancelDelayedSounds(0);
			GameInstance.EnqueueSound("comment_out_lbw_0" + (1 + Rand.Next() % SDL.GetCountOfResources("comment_out_lbw_0")), 1.0f, 50 + Rand.Next() % 50);
			ShowUmpire(stat, () => {
				if (battingAI.runs > 0 && !battingAI.edged)
					Ball.Instance(Parent).Solid = true;													
				if (Parent.IsPracticing == GameInstance.PracticeMode.None)							//Not in practice mode
				{
					battingAI.UpdateBatsmanStamina();										//Update how tired the batsman is
					Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Power = 0;	//Exhaust Batsman's powerups
					Parent.Fade = 0;														//Prepare to switch state
					UpdateReplays();														//Record replay frames
					GameState state = new GameStateFallOfWicket(stat, facingIdx, caller);	//Update batsmen
					// Clears the rest of the queued states so the fall-of-wicket state runs next.
					Parent.State.Clear();													//Discard the rest of the queue
					state.Parent = Parent;													//Pass parent over
					Parent.State.Push(state);												//Enqueue state
					return;																	//Enqueue falling wicket according to current inning							
				}																			//Else: we're in practice mode, just choose next delivery

				Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Power = 0;	//Exhaust Batsman's powerups
				Parent.Fade = 0;																//Prepare to switch state
                // In practice the wicket is not recorded, and play goes straight to the next
                // delivery.
                caller.SwitchState(true, new GameStateChooseDelivery());						//Enqueue state
				return;																			//Return to ChooseDelivery state
			});
			return true;																		//An LBW has been marked	
		}
		public void CheckUDRS_NoBall(BowlingAux bowlingAI, int type, Action callback)
		{
			if (checkedNoBall)
			{
				if (callback != null) callback();
				return;
			}
			if (Parent.Cloud != null)
				Parent.Cloud.Ignore = true;
			int start = -1; int stop = -1;
			for (int i = 0; i < Parent.Bowler.Replay.Count; i++)
				if (Parent.Bowler.Replay[i] != null && Parent.Bowler.Replay[i].Animation.IndexOf("bowl") != -1)
				{
					if (start == -1) start = i;
				}
				else if (start != -1 && Parent.Bowler.Replay[i] != null && Parent.Bowler.Replay[i].Animation.IndexOf("bowl") == -1 && stop == -1)
					stop = i;
			int idx3 = start;
			// Walks back from the first "bowl" frame to the nearest frame that has a position. It
			// stops at index 0.
			while (idx3 > 0) { if (Parent.Bowler.Replay[idx3].Position != null) break; idx3 --; }
			// The bowler's front foot, with a 6-unit allowance, is clearly behind the line, so no
			// check is shown. The no ball is cleared and the appeal continues straight away.
			if (Parent.Bowler.Replay[idx3].Position.Y + PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Height - 14 > Pitch.Instance(Parent).Position.Y +  PitchDescription.PITCH_LENGTH - 26 + 6)
			{
				noballUDRS = false;
				if (Parent.Cloud != null) Parent.Cloud.Ignore = false;
				if (callback != null) callback();
				return;
			}
			GameStateModalDialog dialog = new GameStateModalDialog("", "The umpire has given a wicket for " + (type == 0 ? "LBW" : "a catch") + " but wants to check the no ball first.", false, false);
			dialog.Parent = Parent;
			dialog.Show(false, () => {
				if (type == 1) { Ball.Instance(Parent).Velocity = Vector3D.Zero; Ball.Instance(Parent).Position.Z = 0; }
				checkedNoBall = true;                             	                                                		//This method has been checked
				GameInstance.checkNoBall = true;                           													//We're checking a no ball
				// Starts the replay 5 frames before the delivery stride, never before frame 0.
				start = Math.Max(0, start - 5);																				//Give a little time before the delivery starts
				bool noball = false;
				Font defaultFont = UI.Theme.DefaultFont;																	//The font to use for the dialog
				int i = start;																								//Our counter
				//Loop: set ball to position
				Action modal1 = null; modal1 = Game.AddModal(() => {
					// The replay ends 10 frames after the stride ends, or at the end of the
					// recording if that comes first.
					if (i >= Math.Min(Parent.Bowler.Replay.Count, stop + 10))												//End shortly after the delivery stride
					{
						GameInstance.checkNoBall = false;																	//Don't check no ball anymore
						Game.shouldRender = false;																			//Get back into the game
						Game.Sleep(2000, () => { 
							Game.RemoveModal(modal1);																		//Remove the modal
							if (callback != null) callback();															//Perform callback
						});
						return;																								//Exit the function
					}
					Parent.Bowler.SetReplay(i);																				//Set Bowler's position
					Parent.Display(1, false);																				//Render completely
					OpenGL.Init2D();																						//Ensure 2D elements appear				
					OpenGL.SetColour(Color.White);																			//Ensure white renders as expected
					int x = OpenGL.INNER_WIDTH - 50 - 200;
					if (Parent.Bowler.Position.X > Parent.Stumps[1].Position.X) x = 50;										//Determine where to render results
					int y = OpenGL.INNER_HEIGHT / 2 - 15;
					int w = 200; int h = 30;
					Size dim = defaultFont.Measure("NO BALL");
					Color c = noball ? Color.Red : Color.Gray;																//Modal should show current no ball status
					UI.UICore.DrawFrame(x, y, x + w, y + h, new Colour(c));
					OpenGL.SetColour(Color.White);																			//Ensure white renders as expected
					UI.Theme.DefaultFont.Render(x + 5, y + 5 + dim.Height, "NO BALL");										//Render no ball status
					OpenGL.Update();
					OpenGL.Stop2D();
					Game.shouldRender = false;																				//Pause Game
					OpenGL.Post();																							//Display Graphics
					Game.Sleep(200);																						//Wait a little time before next frame
					// Only frames up to the end of the stride are judged, and here the foot must
					// be over the line without the 6-unit allowance used above.
					if (i <= stop && Parent.Bowler.Replay[i] != null && Parent.Bowler.Replay[i].Position.Y + PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Height - 14 < Pitch.Instance(Parent).Position.Y +  PitchDescription.PITCH_LENGTH - 26)
					{
						// Each qualifying frame rolls again. With an umpire whose Noball rating is
						// 2 the chance per frame is 1 - 2/5 = 0.6. With no umpire the chance is 0,
						// so no no ball is ever called.
						double prob = Rand.NextDouble();
						// Over.Count % 2 alternates between the two officiating umpires from over
						// to over.
						double noballProb = Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2] != null ? //Is there an umpire?
							1.0 - (UmpireManager.Instance.UmpireList[Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2]].Noball / 5.0f) : 0.0;
						if (prob < noballProb) noball = true;
					}
					if (noball) 
					{
						GameInstance.checkNoBall = false;
						noballUDRS = true;
						Parent.Umpires[0].SetAnimation("nobal_up");														//Raise arm
						if (!bowlingAI.isNoBall) Parent.UmpireMessage = "NO BALL";										//Raise message
						bowlingAI.isNoBall = true;																		//Add XR to the run
                        // A no ball found on review becomes a free hit only in the limited-overs
                        // modes listed.
                        Ball.Instance(Parent).FreeHit = Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.T20 || Parent.Mode == GameInstance.GameMode.Beach; 																				//Ball is now technically a free hit in limited-overs modes
						Ball.Instance(Parent).Stipple = 0;				                                                //Disable burn trail
						GameStateModalDialog dialog2 = new GameStateModalDialog("", Parent.Bowler.Name + " has delivered a front-foot no ball.", false, false);
						dialog2.Parent = Parent;
						dialog2.Show(false, () => { if (Parent.Cloud != null) Parent.Cloud.Ignore = false; });
						// The callback runs before the modal is removed. It sees noballUDRS set
						// and so skips the catch or lbw review.
						if (callback != null) callback();
						Game.RemoveModal(modal1);
						return;
					}
					i ++;																								//Increment counter
				}, false);
			});
		}
		public void CheckUDRS_Caught(BowlingAux bowlingAI, BattingAux battingAI, Action callback)
		{
			// Type 1 marks a catch. A no ball found first makes the catch void without the edge
			// replay.
			CheckUDRS_NoBall(bowlingAI, 1, () => {
				if (noballUDRS)
				{
					caughtUDRS = false;
					if (callback != null) callback();
					return;
				}
				alreadyReferred = true;
				GameInstance.checkCatch = true;                           													//Checking catch
				Ball.Instance(Parent).Stipple = 1;                                             								//Enable burn trail
				int facingIdx = GetFacingBatsman();
				int idx = -1; int idx2 = -1;
				for (int i = 0; i < Parent.Bowler.Replay.Count - 1; i++)
				{
					if (idx == -1 && Parent.Bowler.Replay[i] != null && Parent.Bowler.Replay[i].Animation.IndexOf("bowl") != -1)
					{
						Parent.Bowler.SetReplay(i);
						idx = i;
					}
					if (idx2 == -1 && Parent.Batsman[facingIdx].Replay[i] != null && battingAI.IsShot(Parent.Batsman[facingIdx].Replay[i].Animation))
					{
						Parent.Batsman[facingIdx].SetReplay(i);
						idx2 = i;
					}
					if (idx != -1 && idx2 != -1) break;
				}
				GameInstance.checkCatch = true;																				//Mark we want to check for a catch
				Font f = UI.Theme.DefaultFont;
				Vector3D obp = Ball.Instance(Parent).Position.Copy(); Vector3D obv = Ball.Instance(Parent).Velocity.Copy(); 
				bool right = PlayerDescriptionManager.Instance.List[Parent.Batsman[facingIdx].Name].BattingHand == PlayerDescription.HandType.Right;
				// A faint edge gives twice its edge probability. Any other delivery gets a random
				// value from 0.25 to 1.0.
				float hitting = battingAI.faint ? battingAI.GetFaintProb() * 2 : 0.25f + (float)(Rand.Next() % 10001 / 10000.0f) * 0.75f;	//Give hitting at least 25% chance of being true
				int[] randValues = new int[50];
				// lim places the peak of the noise spike. With hitting 0.6, lim = 10 and the spike
				// centres on sample 10.
				int lim = (int)(25 * (1 - hitting));
				for (int i = 0; i < 50; i++)
				{
					randValues[i] = -50 + Rand.Next() % 101;
					// mod falls from 1 at i == lim to 0 when i is 25 or more samples away. Each
					// sample is scaled by mod² * (1 - hitting)², so hitting 1.0 gives a flat
					// trace.
					float mod = 1 - Math.Min(1, Math.Abs(i - lim) / ((float)25));
					randValues[i] = (int)(randValues[i] * mod * mod * (1 - hitting) * (1 - hitting));
				}
				int count = 0;
				Colour c2 = new Colour();																					//Ball detection beam
				Colour c1 = new Colour();																					//Beam Deflection area
				c1.Red = c1.Green = c1.Blue = 0.0f; c1.Alpha = 0.5f;														//Make sure it renders correctly
				c2.Red = c2.Blue = 1.0f; c2.Green = 0.0f; c2.Alpha = 0.5f;
				List<Vector3D> tmpPath = new List<Vector3D>();
				for (int i = 0; i < Ball.Instance(Parent).BowlPath.Count; i++)												//Ball Path
					tmpPath.Add(Ball.Instance(Parent).BowlPath[i]);
				for (int i = 0; i < Ball.Instance(Parent).Path.Count; i++)
					tmpPath.Add(Ball.Instance(Parent).Path[i]);
				List<Vector3D> ballTrail = new List<Vector3D>();															//Ball Trail
				List<Vector3D> prevBallTrail = Ball.Instance(Parent).Trail;                                                //Remember prev trail
				int sound = 0; int idx3 = -1;
				//Loop de loop
				int pathIndex = 0;
				Action modal1 = null; modal1 = Game.AddModal(() => {
					// The replay ends when the path runs out or when the beam has drawn 49
					// samples.
					if (pathIndex >= tmpPath.Count || count >= 49)
					{
						Game.shouldRender = false;																			//Get back into the game
						Game.RemoveModal(modal1);
						Game.Sleep(2000, () => {
							// The real trail, position and velocity are put back, so the replay
							// leaves the live ball as it was.
							Ball.Instance(Parent).Trail = prevBallTrail;																							//Set back the trail
							Ball.Instance(Parent).Position = obp.Copy(); Ball.Instance(Parent).Velocity = obv.Copy(); 												//And back the ball
							Ball.Instance(Parent).Stipple = 0;							                                                //Disable burn trail
							GameInstance.checkCatch = false;		
							//Determine accuracy
                            
							if (!battingAI.faint || sound == 0)
							{
								GameStateModalDialog dialog = new GameStateModalDialog("", "The umpire has decided that there is insufficient evidence to award the catch. " + Parent.Batsman[facingIdx].Name + " will continue batting.", false, false);
								dialog.Parent = Parent;
								dialog.Show(false, () => { 
									wasLBW = false;
									if (callback != null) callback();														//Call the necessary callback
								});
								caughtUDRS = false;
							}
							else 
							{
								GameStateModalDialog dialog = new GameStateModalDialog("", "The umpire has decided that there is sufficient evidence to award the catch. " + Parent.Batsman[facingIdx].Name + " has been given out.", false, false);
								dialog.Parent = Parent;
								dialog.Show(false, () => { 
									wasLBW = true;
									if (callback != null) callback();														//Call the necessary callback
								});
                                caughtUDRS = true;
							}
						});
						return;
					}
					ballTrail.Add(tmpPath[pathIndex]);
					Ball.Instance(Parent).Trail = ballTrail;
					Ball.Instance(Parent).Position = tmpPath[pathIndex].Copy();
					// Finds the latest recorded ball frame within 1 unit of this path point. The
					// search resumes after the last match, so the batsman's replay only moves
					// forward.
					for (int i = Math.Max(idx3 + 1, 0); i < Ball.Instance(Parent).Replay.Count; i++)                            //Calculate nearest ball replay
						if (Ball.Instance(Parent).Replay[i] != null)
							if (Ball.Instance(Parent).Replay[i].Position.Sub(tmpPath[pathIndex]).Length() < 1)
								idx3 = i;
					if (idx3 != -1)
					{
						int replayIdx = Math.Min(idx3, Parent.Batsman[facingIdx].Replay.Count);
						while (replayIdx > 0 && Parent.Batsman[facingIdx].Replay[replayIdx] == null) replayIdx --;
						Parent.Batsman[facingIdx].SetReplay(replayIdx);
					}
					Parent.Display(1, false);																				//Render completely
					OpenGL.Init2D();																						//Ensure 2D elements appear	
					OpenGL.SetColour(Color.White);                                                                         	//Ensure white renders as expected
					//Render Calc Diagram
					int x = 50; int y = OpenGL.INNER_HEIGHT / 2 - 100; int x2 = x + 200; int y2 = y + 200; //Region around beam
					int pad = 4;
					OpenGL.SetColour(Color.White);																			//Ensure white renders as expected
					UI.UICore.DrawWindow(x, y, x2, y2, UI.Theme.Darkest);
					OpenGL.DrawBox(x + pad, y + pad, x2 - pad, y2 - pad, c1);
					OpenGL.DrawLine(x + pad, (y + y2) / 2, x2 - pad, (y + y2) / 2, Colour.White);
					GL.Disable(All.Blend);																					//Disable alpha blending for misc. graphics
					// The edge trace is drawn only within 5 path points either side of where the
					// ball passed the bat. It grows by 5 samples per frame.
					if (pathIndex >= ballPassed - 5 && pathIndex <= ballPassed + 5)														//Draw the ball beam
					{
						count += 5;
						// This is integer division: (150 - 8) / 50 = 2, so each sample is 2 pixels
						// wide.
						float w = (150 - pad * 2) / 50;
						float dx = (x2 - pad) - count * w;
						GL.LineWidth(2f);
						for (int i = 0; i < Math.Min(49, count); i++)
						{
							int a = (y + y2) / 2 - randValues[i + 1];
							float x3 = dx + w;
							int b = (y + y2) / 2 + randValues[i + 1];
							// sound keeps the largest deflection drawn, in pixels from the centre
							// line. It decides the catch above.
							sound = Math.Max(sound, Math.Abs(b - (y + y2) / 2));
							OpenGL.DrawLine((int)x3, a, (int)x3, b, Colour.Yellow);													
							dx = x3;
						}
						GL.LineWidth(1f);
					}
					OpenGL.Update();
					OpenGL.Stop2D();
					Game.shouldRender = false;																				//Pause Game
					OpenGL.Post();																							//Display Graphics
					Game.Sleep(200);																						//Wait a little time before next frame
					pathIndex ++;                                                                                                  //Increment counter
				}, false);
			});
		}
		public void CheckUDRS_LBW(BattingAux battingAI, BowlingAux bowlingAI, bool isOut, Action callback)
		{
			CheckUDRS_NoBall(bowlingAI, 0, () => { 
				if (noballUDRS)
				{
					lbwUDRS = false;
					if (callback != null) callback();
					return;
				}
				int prevIdx = GetFacingBatsman();
				// The replay follows the batsman who faced the ball (ofacing), which can differ
				// from the current Facing after runs.
				int facingIdx = ofacing;
				alreadyReferred = true;
				if (Parent.Cloud != null)
					Parent.Cloud.Ignore = true;																				//Don't display cloud
                Ball.Instance(Parent).Detailed = true;                                                                                      //We need it good for this one
				// The status boxes go on the side away from where the ball hit the pad. A spin
				// delivery always uses the default side.
				bool left = battingAI.hitPadAt.X < Parent.Stumps[0].Position.X + 2 && !bowlingAI.spin;						//Determine which side to draw graphics
				Ball.BallState prevState = Ball.Instance(Parent).State;
				// The ball is treated as bowled during the replay. Its real state is saved here
				// and put back when the replay ends.
				Ball.Instance(Parent).state = Ball.BallState.Bowled;
				GameInstance.checkLBW = true;                           													//Checking LBW
				Ball.Instance(Parent).Stipple = 1;                                             								//Enable burn trail
				// Velocity is saved before any projection changes it, and it is restored on both
				// outcomes.
				Vector3D oldV = Ball.Instance(Parent).Velocity.Copy(); 													//Set velocity for unupdated ball
				referred = true;
				int idx = -1; int idx2 = -1;
				int i = 0;																									//Loop counter
				// The stumps replay is recorded on its own timeline, so it is set to its first
				// recorded frame.
				for (i = 0; i < Parent.Stumps[0].Replay.Count; i++)															//Stumps and Ball replays are calculated differently, start at the beginning of the stump replay
					if (Parent.Stumps[0].Replay[i] != null)
					{
						Parent.Stumps[0].SetReplay(i);
						break;
					}
				for (i = 0; i < Parent.Bowler.Replay.Count - 1; i++)
				{
					if (idx == -1 && Parent.Bowler.Replay[i] != null && Parent.Bowler.Replay[i].Animation.IndexOf("bowl") != -1)
					{
						Parent.Bowler.SetReplay(i);
						idx = i;
					}
					if (idx2 == -1 && Parent.Batsman[facingIdx].Replay[i] != null && battingAI.IsShot(Parent.Batsman[facingIdx].Replay[i].Animation))
					{
						Parent.Batsman[facingIdx].SetReplay(i);
						idx2 = i;
					}
					if (idx != -1 && idx2 != -1) break;
				}
				Font f = UI.Theme.DefaultFont;
				Vector3D obp = Ball.Instance(Parent).Position.Copy(); Vector3D obv = Ball.Instance(Parent).Velocity.Copy(); 
				bool pitched = false; bool inline = false; float hitting = -100;
				int lastFrameShown = 0; 
				bool right = PlayerDescriptionManager.Instance.List[Parent.Batsman[facingIdx].Name].BattingHand == PlayerDescription.HandType.Right;
				//First, place the pitch
				Parent.IsUDRS = true;								                                                        //We're rendering specially
				Parent.HitPadReplay = isOut;                             													//Whether the UmpireAI replays hit pad
				// When the ball hit the pad without bouncing, the pad point stands in as the
				// pitching point for the "pitched" test.
				if (battingAI.noBounceBeforePad)
					Ball.Instance(Parent).BouncedAt = battingAI.hitPadAt.Copy();
				List<Vector3D> ballTrail = new List<Vector3D>();															//Ball Trail
				List<Vector3D> prevBallTrail = Ball.Instance(Parent).Trail;                                                //Remember prev trail
				i = 0; float dist = float.MaxValue;
				Color color = Color.Red;																					//Temp color
				Size dim = new Size(0, 0); int w = 0; int h = 0; int sx = 0; int sy = 0;										//Temp vars
				bool done = false;
				//Stage 1: follow the delivery until it pitches
				Action modal1 = null; modal1 = Game.AddModal(() => {
					if (i >= Ball.Instance(Parent).BowlPath.Count) done = true;
					if (done)
					{
						Game.shouldRender = false;																			//Get back into the game
						Game.Sleep(2000, () => {
							// Stage 2 resumes from the last frame Stage 1 drew, not from the start
							// of the path.
							i = lastFrameShown;																							//Resume from the last frame shown
							//Stage 2: follow the delivery to the pad
							Action modal2 = null; modal2 = Game.AddModal(() => {
								if (i >= Ball.Instance(Parent).BowlPath.Count)
								{
									Game.shouldRender = false;																//Get back into the game
									Game.Sleep(2000, () => {
										Game.RemoveModal(modal2);
										// The projection runs on a copy, so the live ball's
										// physics state is left alone. Only its position is
										// mirrored for drawing.
										Ball tmpBall = Ball.Instance(Parent).Copy();												//If it is an arm along the pitch or happens too fast, Ball must not corrupt
										tmpBall.Velocity = battingAI.velocityAtPad.Copy();											//Set the velocity to travel along the pitch (real physics can add up)
										Vector3D[] sbox = Parent.Stumps[0].GetBoundingBox();										//Bounding box of the stumps
										tmpBall.State = Ball.BallState.Hit;
										done = false;																				//Restart the modal
										bool wicket = false;
										//Stage 3: project the ball past the pad
										Action modal3 = null; modal3 = Game.AddModal(() => {										//Separate update from render cycle
											if (done)
											{
												Game.shouldRender = false;															//Get back into the game
												Game.Sleep(2000, () => {
													Game.RemoveModal(modal3);
													Ball.Instance(Parent).Trail = prevBallTrail;																	//Set back the trail
													Ball.Instance(Parent).Position = obp.Copy(); Ball.Instance(Parent).Velocity = oldV; 							//And back the ball and its velocity
													Parent.IsUDRS = false;																							//Stop rendering specially
		                                            Parent.HitPadReplay = false;                                                         							//and don't replay hitpad
													Ball.Instance(Parent).Stipple = 0;							                                                	//Disable burn trail
													GameInstance.checkLBW = false;																					//Finish checking LBW
													Ball.Instance(Parent).State = prevState;																		//Restore ball state
													// The review stays not out if the projection never
													// hit the stumps (hitting < 0), if the ball was not
													// in line, or if it did not pitch in an allowed
													// area. A clipping hit (0.5) also stays not out
													// unless the on-field call was out, like an umpire's
													// call. Example: isOut false with hitting 0.5 stays
													// not out; isOut true with hitting 0.5 is out.
													if (hitting < 0 || (hitting < 1.0f && !isOut || !inline || !pitched))											//Has there been insufficient evidence?
													{
														GameStateModalDialog dialog = new GameStateModalDialog("", "The umpire has decided that there is insufficient evidence to award the lbw decision. " + Parent.Batsman[facingIdx].Name + " will continue batting.", false, false);
														dialog.Parent = Parent;
														dialog.Show(false, () => { 
															lbwUDRS = false;                        													//Whether the wicket stays changes
															facingIdx = prevIdx;                                                                                        //Restore previous facing idx
		                                                    Ball.Instance(Parent).Detailed = false;                                                                         //We don't need it good for performance reasons
		                                                    if (Parent.Cloud != null) 
																Parent.Cloud.Ignore = false;																			//Display cloud
															if (callback != null) callback();																			//Call the necessary callback
														});
														return; 
													}
													Ball.Instance(Parent).Velocity = oldV;                                                                          //Restore pre-deflection velocity
													// Shows the last recorded stumps frame so the broken
													// wicket is visible behind the verdict.
													for (i = Parent.Stumps[0].Replay.Count - 1; i >= 0; i --)                                                                   //Stumps and Ball replays are calculated differently, stop at the end of the stump replay
														if (Parent.Stumps[0].Replay[i] != null)
														{
															Parent.Stumps[0].SetReplay(i);
															break;
														}
													GameStateModalDialog dialog2 = new GameStateModalDialog("", "The umpire has decided that there is sufficient evidence to award the lbw decision. " + Parent.Batsman[facingIdx].Name + " has been given out.", false, false);
													dialog2.Parent = Parent;
													dialog2.Show(false, () => {
														lbwUDRS = true;																								//Whether the wicket stays changes
														wasLBW = true;
														facingIdx = prevIdx;                                                                                            //Restore previous facing idx
		                                                Ball.Instance(Parent).Detailed = false;                                                                         //We don't need it good for performance reasons
		                                                if (Parent.Cloud != null) 
															Parent.Cloud.Ignore = false;																				//Display cloud
														if (callback != null) callback();																				//Call the necessary callback
										    		});
												});
												return;
											}
											tmpBall.Update(Parent.QuickSim, 1.0f, 50, //Doesn't matter, just need trajectory
												PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand, Parent.Stumps[0].Position, true,
												Parent.IsFlipped, Parent.Cloud != null ? Parent.Cloud.CloudCover : 0, Parent.Mode, Parent, false);
											Ball.Instance(Parent).Position = tmpBall.Position.Copy();							                    //Update 'official' one, not extended.
											// Widens the stump box by 0.5 on each side and at the
											// top for this test. It must be put back in both
											// branches, because the same box is reused every
											// frame.
											sbox[0].X -= 0.5f;  sbox[1].X += 0.5f; sbox[1].Z += 0.5f;                                                                                                           //Temporary check for Wicket
											if (IsoModel.Intersects(Ball.Instance(Parent).GetModel(Parent.Mode, Parent.InningStatistics[Parent.InningNumber].Over.Count).GetBoundingBox(tmpBall.Position), sbox)) //Wicket
											{
												sbox[0].X += 0.5f;  sbox[1].X -= 0.5f; sbox[1].Z -= 0.5f;                                                                                                       //Set it back, just in case
												wicket = true;                                                                              //There is a wicket
												// A hit that lands only inside the widened margin
												// counts as clipping (0.5). A hit inside the real
												// box counts as full (1.0).
												if (tmpBall.Position.X < sbox[0].X || tmpBall.Position.X > sbox[1].X || tmpBall.Position.Z > sbox[1].Z) 
													hitting = 0.5f; else hitting = 1.0f;                                                    //Check quantifer
											}
											else { sbox[0].X += 0.5f;  sbox[1].X -= 0.5f; sbox[1].Z -= 0.5f; }                                                                                              //Set it back, just in case
											Parent.Batsman[facingIdx].SetReplay(idx2);
											dist = float.MaxValue;
											for (int j = idx2 + 1; j <  Ball.Instance(Parent).Replay.Count; j ++)                       								//Determine same time
												if (j < Ball.Instance(Parent).Replay.Count && Ball.Instance(Parent).Replay[j] != null && Ball.Instance(Parent).Replay[j].Position != null)
												{
													float frameGap = Ball.Instance(Parent).Replay[j].Position.Sub(tmpBall.Position).Length();
													if (frameGap < dist && frameGap < 5) { dist = frameGap; idx2 = j; }
												}
											if (idx2 > Parent.Batsman[facingIdx].Replay.Count - 1) 
												idx2 = Parent.Batsman[facingIdx].Replay.Count - 1;
											Parent.Display(11, false);																				//Render completely
											OpenGL.Init2D();																						//Ensure 2D elements appear	
											OpenGL.SetColour(Color.White);                                                                         //Ensure white renders as expected
											//Render UmpireAI Diagram
											sx = 50;																								//Determine offset using method from GameStateRender
											if (left) sx = OpenGL.INNER_WIDTH - 50 - 200;
											sy = OpenGL.INNER_HEIGHT / 2 - 55;
											w = 200;																								//Width of Box
											h = 30;																									//Height of Box
											dim = f.Measure("PITCHED");																				//What is the width?
											color = pitched ? Color.Red : Color.Gray;																//Modal should show current UmpireAI status
											UI.UICore.DrawFrame(sx, sy, sx + w, sy + h, new Colour(color));
											OpenGL.SetColour(Color.White);                                                                         	//Ensure white renders as expected
											UI.Theme.DefaultFont.Render(sx + 5, sy + 5 + dim.Height, "PITCHED");												//Render UmpireAI status
											sy += 40;																								//Next box
											dim = f.Measure("IN LINE");																				//What is the width?
											color = inline ? Color.Red : Color.Gray;																//Modal should show current UmpireAI status
											UI.UICore.DrawFrame(sx, sy, sx + w, sy + h, new Colour(color));
											OpenGL.SetColour(Color.White);                                                                         	//Ensure white renders as expected
											UI.Theme.DefaultFont.Render(sx + 5, sy + 5 + dim.Height, "IN LINE");												//Render UmpireAI status
											sy += 40;																								//Next box
											dim = f.Measure("HITTING");																				//What is the width?
											color = Color.Transparent;
											if (wicket)																								//Mark if we're hitting or not
												if (hitting < 0) color = Color.Gray;
												else if (hitting < 1) color = Color.Orange;
												else color = Color.Red;
											if (wicket)
												UI.UICore.DrawFrame(sx, sy, sx + w, sy + h, color == Color.Transparent ? null : new Colour(color));
											else
												UI.UICore.DrawWindow(sx, sy, sx + w, sy + h);
											OpenGL.SetColour(Color.White);                                                                         	//Ensure white renders as expected
											UI.Theme.DefaultFont.Render(sx + 5, sy + 5 + dim.Height, "HITTING");												//Render UmpireAI status
											OpenGL.Update();
											OpenGL.Stop2D();
											// The projection stops once the next step would carry
											// the ball more than 5 units past the stumps.
											done = tmpBall.Position.Y + battingAI.velocityAtPad.Y < Parent.Stumps[0].Position.Y - 5;
											Game.shouldRender = false;																				//Pause Game
											OpenGL.Post();																							//Display Graphics
											Game.Sleep(200);																						//Wait a little time before next frame
										}, false);
									});
									return;
								}
								int idx3 = Ball.Instance(Parent).BowlPath.Count - 1;
								// In line is judged only at the last point of the path, where the
								// ball reached the pad: its X must lie between the stumps' X and X
								// + 6.
								if (idx3 == i && Ball.Instance(Parent).BowlPath[idx3].X >= Parent.Stumps[0].Position.X && Ball.Instance(Parent).BowlPath[idx3].X <= Parent.Stumps[0].Position.X + 6)
									inline = true;
								ballTrail.Add(Ball.Instance(Parent).BowlPath[i]);
								Ball.Instance(Parent).Trail = ballTrail;
								Ball.Instance(Parent).Position = Ball.Instance(Parent).BowlPath[i].Copy();
								Parent.Batsman[facingIdx].SetReplay(idx2);
								dist = float.MaxValue;
								for (int j = idx2 + 1; j <  Ball.Instance(Parent).Replay.Count; j ++)                       					//Determine same time
									if (j < Ball.Instance(Parent).Replay.Count && Ball.Instance(Parent).Replay[j] != null && Ball.Instance(Parent).Replay[j].Position != null)
									{
										float frameGap = Ball.Instance(Parent).Replay[j].Position.Sub(Ball.Instance(Parent).BowlPath[i]).Length();
										if (frameGap < dist && frameGap < 5) { dist = frameGap; idx2 = j; }
									}
								if (idx2 > Parent.Batsman[facingIdx].Replay.Count - 1) 
									idx2 = Parent.Batsman[facingIdx].Replay.Count - 1;
								Parent.Display(10, false);																				//Render completely
								OpenGL.Init2D();																						//Ensure 2D elements appear	
								OpenGL.SetColour(Color.White);                                                                         //Ensure white renders as expected
								//Render UmpireAI Diagram
								sx = 50;																								//Determine offset using method from GameStateRender
								if (left) sx = OpenGL.INNER_WIDTH - 50 - 200;
								sy = OpenGL.INNER_HEIGHT / 2 - 55;
								w = 200;																								//Width of Box
								h = 30;																									//Height of Box
								dim = f.Measure("PITCHED ON");																			//What is the width?
								color = pitched ? Color.Red : Color.Gray;																//Modal should show current UmpireAI status
								UI.UICore.DrawFrame(sx, sy, sx + w, sy + h, new Colour(color));
								OpenGL.SetColour(Color.White);                                                                         	//Ensure white renders as expected
								UI.Theme.DefaultFont.Render(sx + 5, sy + 5 + dim.Height, "PITCHED ON");												//Render UmpireAI status
								sy += 40;																								//Next box
								dim = f.Measure("IN LINE");																				//What is the width?
								color = Color.Transparent;
								if (idx3 == i) color = inline ? Color.Red : Color.Gray;													//Modal should show current UmpireAI status
								UI.UICore.DrawFrame(sx, sy, sx + w, sy + h, color == Color.Transparent ? null : new Colour(color));
								OpenGL.SetColour(Color.White);                                                                         	//Ensure white renders as expected
								UI.Theme.DefaultFont.Render(sx + 5, sy + 5 + dim.Height, "IN LINE");												//Render UmpireAI status
								sy += 40;																								//Next box
								dim = f.Measure("HITTING");																				//What is the width?
								UI.UICore.DrawWindow(sx, sy, sx + w, sy + h);
								OpenGL.SetColour(Color.White);                                                                         	//Ensure white renders as expected
								UI.Theme.DefaultFont.Render(sx + 5, sy + 5 + dim.Height, "HITTING");												//Render UmpireAI status
								OpenGL.Update();
								OpenGL.Stop2D();
								Game.shouldRender = false;																				//Pause Game
								OpenGL.Post();																							//Display Graphics
								Game.Sleep(200);																						//Wait a little time before next frame
								i ++;                                                                                                  //Increment counter
							}, false);
						});
						Game.RemoveModal(modal1);
						return;
					}
					if (i < Ball.Instance(Parent).BowlPath.Count - 1)
					{
						// A right-hander's ball counts as pitched if it bounced no further than 6
						// units past the stumps' X. A left-hander's counts if it bounced at or
						// beyond the stumps' X.
						if (right && Ball.Instance(Parent).BouncedAt.X <= Parent.Stumps[0].Position.X + 6 || !right && Ball.Instance(Parent).BouncedAt.X >= Parent.Stumps[0].Position.X)
							pitched = true;																						//Ball pitched in an allowed area
					}
					lastFrameShown = i;																										//Remember the last frame shown
					Parent.Batsman[facingIdx].SetReplay(idx2);
					dist = float.MaxValue;
					for (int j = idx2 + 1; j <  Ball.Instance(Parent).Replay.Count; j ++)                       					//Determine same time
						if (j < Ball.Instance(Parent).Replay.Count && Ball.Instance(Parent).Replay[j] != null && Ball.Instance(Parent).Replay[j].Position != null)
						{
							float frameGap = Ball.Instance(Parent).Replay[j].Position.Sub(Ball.Instance(Parent).BowlPath[i]).Length();
							if (frameGap < dist && frameGap < 5) { dist = frameGap; idx2 = j; }
						}
					if (idx2 > Parent.Batsman[facingIdx].Replay.Count - 1) 
						idx2 = Parent.Batsman[facingIdx].Replay.Count - 1;
					ballTrail.Add(Ball.Instance(Parent).BowlPath[i]);
					Ball.Instance(Parent).Trail = ballTrail;
					Ball.Instance(Parent).Position = Ball.Instance(Parent).BowlPath[i].Copy();
					Parent.Display(10, false);																				//Render completely
					OpenGL.Init2D();																						//Ensure 2D elements appear	
					OpenGL.SetColour(Color.White);                                                                         //Ensure white renders as expected
					//Render UmpireAI Diagram
					sx = 50;																								//Determine offset using method from GameStateRender
					if (left) sx = OpenGL.INNER_WIDTH - 50 - 200;
					sy = OpenGL.INNER_HEIGHT / 2 - 55;
					w = 200;																								//Width of Box
					h = 30;																									//Height of Box
					dim = f.Measure("PITCHED ON");																			//What is the width?
					color = Color.Gray;
					if ((i == Ball.Instance(Parent).BowlPath.Count - 1 || Ball.Instance(Parent).BowlPath[i].Z <= 1) && pitched)
						color = Color.Red;																					//Modal should show current UmpireAI status
					UI.UICore.DrawFrame(sx, sy, sx + w, sy + h, new Colour(color));
					OpenGL.SetColour(Color.White);                                                                         	//Ensure white renders as expected
					UI.Theme.DefaultFont.Render(sx + 5, sy + 5 + dim.Height, "PITCHED ON");												//Render UmpireAI status
					sy += 40;																								//Next box
					dim = f.Measure("IN LINE");																				//What is the width?
					UI.UICore.DrawWindow(sx, sy, sx + w, sy + h);
					OpenGL.SetColour(Color.White);                                                                         	//Ensure white renders as expected
					UI.Theme.DefaultFont.Render(sx + 5, sy + 5 + dim.Height, "IN LINE");												//Render UmpireAI status
					sy += 40;																								//Next box
					dim = f.Measure("HITTING");																				//What is the width?
					UI.UICore.DrawWindow(sx, sy, sx + w, sy + h);
					OpenGL.SetColour(Color.White);                                                                         	//Ensure white renders as expected
					UI.Theme.DefaultFont.Render(sx + 5, sy + 5 + dim.Height, "HITTING");												//Render UmpireAI status
					OpenGL.Update();
					OpenGL.Stop2D();
					// Stage 1 ends on the frame after the ball first comes down to Z ≤ 1, the
					// point where it pitches.
					if (i > 0 && Ball.Instance(Parent).BowlPath[i - 1].Z <= 1) done = true;								//Ball has reached the ground
					if (i == 0)
					{
						Game.shouldRender = false;																			//Pause Game
						OpenGL.Post();																						//Display Graphics
						// The first frame is held for 2 s so the viewer can see the set-up before
						// the ball moves.
						Game.Sleep(2000);																					//Hold the first frame longer
					}
					else
					{
						Game.shouldRender = false;																			//Pause Game
						OpenGL.Post();																						//Display Graphics
						Game.Sleep(200);																					//Wait a little time before next frame
					}
					i ++;                                                                                                  //Increment counter
				}, false);
			});
		}
		public bool CheckInline()
		{
			int idx3 = Ball.Instance(Parent).BowlPath.Count - 1; bool inline = false;
			// The in-line window widens for weaker lbw umpires by (1 - Lbw) / 5 * 3 on each side.
			// With Lbw 0 and stumps at X = 100, the window is 99.4 to 105.6. With no umpire it is
			// exactly X to X + 5.
			if (Ball.Instance(Parent).BowlPath[idx3].X >= Parent.Stumps[0].Position.X - (Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2] != null ? //Is there an umpire?
				((1 - UmpireManager.Instance.UmpireList[Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2]].Lbw) / 5.0f) * 3.0f : 0.0f))
				if (Ball.Instance(Parent).BowlPath[idx3].X <= Parent.Stumps[0].Position.X + 5.0f + (Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2] != null ? //Is there an umpire?
					((1 - UmpireManager.Instance.UmpireList[Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2]].Lbw) / 5.0f) * 3.0f : 0.0f))
					inline = true;																											//Ball is in line with stumps
			return inline;
		}
		public float GetLBWProb(BattingAux battingAI, BowlingAux bowlingAI)
		{
			int facingIdx = GetFacingBatsman();
			float width = battingAI.velocityAtPad.X; bool right = PlayerDescriptionManager.Instance.List[Parent.Batsman[facingIdx].Name].BattingHand == PlayerDescription.HandType.Right;
			float proxim = right ? Parent.Stumps[0].Position.X - Ball.Instance(Parent).Position.X : Ball.Instance(Parent).Position.X - Parent.Stumps[0].Position.X;	//Determine proximity to stumps
			// Distance from the stumps on the batsman's leg side is capped at 16 and scaled to
			// 0..1.
			float lbwProxim = Math.Min(16, proxim) / 16.0f;                                 							//Proximity scales LBW
			float wid2 = Math.Min(1, 1 - Math.Abs(width));															//Width of ball added to wicket must equal 2
			// Height factor: a pad hit at Z 0 gives 1, at Z 7 gives 0, and at Z 14 or above gives
			// -1.
			float height = Math.Max(-1, Math.Min(1, (7 - battingAI.hitPadAt.Z) / 7.0f));									//Determine factor for LBW based on height
			// Falls from 1 to 0 as the pad contact moves up to 48 units from the top of the stumps
			// along Y.
			float height2 = Math.Min(1, 1 - Math.Abs(Parent.Stumps[0].Position.Y + Parent.Stumps[0].Height - battingAI.hitPadAt.Y) / 48);		//Determine factor for ball/wicketkeeper interference
			bool inline = false;
			Vector3D bb = Ball.Instance(Parent).BouncedAt != null ? Ball.Instance(Parent).BouncedAt.Copy() : battingAI.hitPadAt.Copy();     	//The ball may have not yet bounced outside the stumps, but could be close
			// A bounce past the far edge of the stumps means the ball passed through. That gives
			// no lbw chance.
			if (right && bb.X > Parent.Stumps[0].Position.X + Parent.Stumps[0].Width ||										//Case 1: Right-hander and ball passes through
					!right && bb.X < Parent.Stumps[0].Position.X)															//Case 2: Left-hander and ball passes through
				return 0.0f;																								//Ball stopped too early. Change illusion.
			// A bounce too far on the wrong side (6 units for right-handers, 8 for left-handers)
			// also gives 0.
			if (right && bb.X < Parent.Stumps[0].Position.X - 6 || 															//Ball is at wrongside for right-hander
					!right && bb.X > Parent.Stumps[0].Position.X + 8)														//Ball is at wrongside for left-hander
				return 0.0f;                                                                                                //No chance to be out LBW
			// Any delivery that gets past the two checks above counts as in line here.
			inline = true;																									//Don't evaluate some things if inline
			// The chance is the plain mean of four factors. Example: 0.8 + 0.5 + 0.9 + 0.6 gives
			// 0.7.
			float lbwProb = inline ? (wid2 + height + height2 + lbwProxim) / 4.0f : 0.0f;									//Ball is detected via calculation on velocity at prediction marker
			//Simulate the projection of the ball after the pad for a limited number of steps
			bool simulatesToWicket = false;
			if (inline)
			{
				int i = 0;																						//Must have a limit in case of bad update
				List<Vector3D> afterLBW = new List<Vector3D>();                                                               //Path of LBW
				Vector3D afterLBWBall = battingAI.hitPadAt.Copy();                                                                          //Set initial ball position to be where the ball hit the pad
				// The ball is stepped on from the pad at its pad velocity for at most 100 steps,
				// or until it passes half a pitch length behind.
				for (i = 0; (afterLBWBall.Y > - PitchDescription.PITCH_LENGTH/2) && i < 100; i ++)
				{
					afterLBWBall = afterLBWBall.Add(battingAI.velocityAtPad.Multiply(1.0f));
					// A step counts as hitting the wicket only inside X from stumps - 8 to stumps
					// + 10 and Y from stumps - 5 to stumps + 11.
					if (afterLBWBall.X + 4 < Parent.Stumps[0].Position.X - 4) continue;
					if (afterLBWBall.Y + 5 < Parent.Stumps[0].Position.Y) continue;
					if (afterLBWBall.X > Parent.Stumps[0].Position.X + 10) continue;
					if (afterLBWBall.Y > Parent.Stumps[0].Position.Y + 11) continue;
					simulatesToWicket = true;                                                                           //There is a Wicket
					break;																	//Found it
				}
				if (!simulatesToWicket) lbwProb = 0;																		//No LBW
			}
			return lbwProb;																									//Return LBW probability
		}
		public bool CheckLBW(BattingAux battingAI, BowlingAux bowlingAI)
		{
			if (Parent.IsPracticing != GameInstance.PracticeMode.None) return false;
			if (Parent.Mode == GameInstance.GameMode.Beach) return false;				//No LBW
			
			float lbwProb = GetLBWProb(battingAI, bowlingAI);
			if (Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2] != null) //Is there an umpire?
				lbwProb -= ((UmpireManager.Instance.UmpireList[Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2]].Lbw) / 5.0f) * 0.05f;
			// The more the fielding side has appealed in this innings, the lower the chance of an
			// lbw.
			lbwProb -= Parent.InningStatistics[Parent.InningNumber].GetAppealsRatio();								//Compensate batting side when they overappeal...
			int idx3 = Ball.Instance(Parent).BowlPath.Count - 1; bool inline = false;
			if (Ball.Instance(Parent).BowlPath[idx3].X >= Parent.Stumps[0].Position.X - (Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2] != null ? //Is there an umpire?
				((1 - UmpireManager.Instance.UmpireList[Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2]].Lbw) / 5.0f) * 3.0f : 0.0f))
				if (Ball.Instance(Parent).BowlPath[idx3].X <= Parent.Stumps[0].Position.X + 5.0f + (Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2] != null ? //Is there an umpire?
					((1 - UmpireManager.Instance.UmpireList[Parent.OfficiatingUmpires[Parent.InningStatistics[Parent.InningNumber].Over.Count % 2]].Lbw) / 5.0f) * 3.0f : 0.0f))
					inline = true;																											//Ball is in line with stumps
			
			// Decides at most once per delivery. checkedLBW blocks a second roll until it is
			// reset.
			if (!checkedLBW && (!battingAI.hit || refer) && inline)	                                    //Check LBW decision
			{
				checkedLBW = true;																						//We've already checked the LBW
				float threshold = 0.5f;                                                                                 //If LBW exceeds 0.5, wicket
				bool missed = false;
				// The batsman's timing / 80, capped at 0.95. A timing of 40 gives 0.5.
				float levelModifier = Math.Min(PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing / 80.0f, 0.95f);
				float prev = levelModifier;
				if (!battingAI.running && !battingAI.runningBack && !TeamManager.Instance.IsCPUBatting(Parent))			//If we're not running, some of the batsman's consideration changes
				{
					if (Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation.ToLower().IndexOf("base") != -1 //Is batsman facing down the pitch?
						|| !ShotDescriptionManager.Instance.ShotList.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation)              //Batsman is not initiating shot
							&& Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation.ToLower().IndexOf("run") == -1) //Batsman lies at their own risk
					{		//No shot should be possible.
						// A batsman caught without a shot under way is forced into a leave, or a
						// duck for a high pace ball. The miss test below then judges the leave.
						Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].state = Player.PlayerState.Hitting;	//Update batsman state
						Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].subState = Player.PlayerSubState.ShotLeave;	//Set batsman to leave
						battingAI.noShotOffered = true;																			//No shot should be possible.
						if (Ball.Instance(Parent).Position.Z >= 20 && !bowlingAI.spin)											//Duck will work
							Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation = "duck";
						else																								//Duck will not work
							Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Animation = "leave";
						battingAI.locked = 0;																					//Lock must expire.
					}
					missed = battingAI.IsValidHit();																			//We're using the exact same mechanics as for the hit detection
				}
				if (Parent.Mode != GameInstance.GameMode.Beach && (!battingAI.hit || refer) && !bowlingAI.isNoBall && !bowlingAI.isFreehit 
						&& (lbwProb + bowlBias * 0.1f) >= threshold 										//Do checks for validity
						&& (!missed || Rand.NextDouble() > prev * (0.9f + (battingAI.GetSettled(-1) * 0.1f))))//What is the probability he was out?
				{
					return true;																							//An LBW has been marked
				}
				else
				{
					return false;                                                                                           //An LBW has not been marked
				}
			}
			else
				return false;
		}
		public void CheckUDRS_RunOut(FieldingAux fieldingAI, Action callback)
		{
			// The run-out verdict is already known (0 or 1), so the caller continues without a
			// second replay.
			if (WicketFromRunout != -1) { callback(); return; }
			// A replay is already running. The method returns without calling back, and that
			// replay's own callback carries on.
			if (fieldingAI.checkRunout != -1) return;
			if (Parent.Cloud != null)
				Parent.Cloud.Ignore = true;
			int index = Parent.Stumps[0].Animation.IndexOf("broke") != -1 ? 0 : 1;
			if (Parent.Stumps[index].Animation.IndexOf("broke") == -1)
				index = Ball.Instance(Parent).Position.Sub(Parent.Stumps[0].Position).Length() < Ball.Instance(Parent).Position.Sub(Parent.Stumps[1].Position).Length() ? 0 : 1;
			// Forces one replay frame to be recorded now, then restores the previous recording
			// flag.
			bool replayDelta = GameObjectReplay.DoUpdate;
			GameObjectReplay.DoUpdate = true;
			UpdateReplays();
			GameObjectReplay.DoUpdate = replayDelta;
			/////Factor 0: is anybody near the crease?
			int already = -1;
			Vector3D[] box1 = Parent.Batsman[0].GetBoundingBox(); Vector3D[] box2 = Parent.Batsman[1].GetBoundingBox();
			if (box1 == null || box1[0] == null || box1[1] == null)
				Parent.Batsman[0].UpdateBoundingBox();
			if (box2 == null || box2[0] == null || box2[1] == null)
				Parent.Batsman[1].UpdateBoundingBox();
			if (index == 0)
			{
				// Someone is near crease 0 when they are running toward it (Y decreasing) with the
				// back of their box 27 to 47 units inside the pitch end.
				if (Parent.Batsman[1].Velocity.Y < 0 && Parent.Batsman[1].MinY > -PitchDescription.PITCH_LENGTH / 2 + 27 && Parent.Batsman[1].MinY < -PitchDescription.PITCH_LENGTH / 2 + 27 + 20 && Parent.Batsman[1].MaxY < PitchDescription.PITCH_LENGTH / 2 - 27) already = 0;
				else if (Parent.Batsman[0].Velocity.Y < 0 && Parent.Batsman[0].MinY > -PitchDescription.PITCH_LENGTH / 2 + 27 && Parent.Batsman[0].MinY < -PitchDescription.PITCH_LENGTH / 2 + 27 + 20 && Parent.Batsman[0].MaxY < PitchDescription.PITCH_LENGTH / 2 - 27) already = 0;
			}
			else if (index == 1)
			{
				if (Parent.Batsman[0].Velocity.Y > 0 && Parent.Batsman[0].MaxY < PitchDescription.PITCH_LENGTH / 2 - 24 && Parent.Batsman[0].MaxY > PitchDescription.PITCH_LENGTH / 2 - 24 - 20 && Parent.Batsman[0].MinY > -PitchDescription.PITCH_LENGTH / 2 + 24) already = 1;
				else if (Parent.Batsman[1].Velocity.Y > 0 && Parent.Batsman[1].MaxY < PitchDescription.PITCH_LENGTH / 2 - 24 && Parent.Batsman[1].MaxY > PitchDescription.PITCH_LENGTH / 2 - 24 - 20 && Parent.Batsman[1].MinY > -PitchDescription.PITCH_LENGTH / 2 + 24) already = 1;
			}
			// With no batsman near the crease there is nothing to review, so the verdict is reset
			// to unknown.
			if (already == -1)
			{
				if (Parent.Cloud != null)
					Parent.Cloud.Ignore = false;
				WicketFromRunout = -1;
			}
			fieldingAI.checkRunout = already;
			int idx = -1; int idx2 = -1;
			//Find the frame where the stumps were broken
			int i = 0;
			// Finds the first frame of the stumps' final "broke" run by searching backward for a
			// broken frame whose previous frame was not broken.
			for (i = Parent.Stumps[index].Replay.Count - 1; i >= 1; i--)
				if (Parent.Stumps[index].Replay[i] != null && Parent.Stumps[index].Replay[i].Animation.IndexOf("broke") != -1)
					if (Parent.Stumps[index].Replay[i - 1] == null || Parent.Stumps[index].Replay[i - 1] != null && Parent.Stumps[index].Replay[i - 1].Animation.IndexOf("broke") == -1)
						if (idx == -1) idx = i;
			// Starts 5 frames before the break, not before frame 0.
			idx = Math.Max(0, idx - 5);					//Give a little time before the animation starts
			// The replay runs at least 20 frames past the end of the stumps recording, or to the
			// end of the bowler's recording if that is longer.
			idx2 = Math.Max(Parent.Bowler.Replay.Count, Parent.Stumps[index].Replay.Count + 20);	//Fall for after 20 frames
			bool wicket = false;																						//Only wicket if the bail falls
			Font f = UI.Theme.DefaultFont;																				//Font to use
			Ball.BallState prevState = Ball.Instance(Parent).state;
			i = idx;
			Action modal1 = null; modal1 = Game.AddModal(() => {
				if (i >= idx2)
				{
					Ball.Instance(Parent).state = prevState;
					fieldingAI.checkRunout = -1;
					if (Parent.Cloud != null)
						Parent.Cloud.Ignore = false;
					// 1 means run out and 0 means not out. NextBall and later calls read this
					// cache.
					WicketFromRunout = wicket ? 1 : 0;
					Game.RemoveModal(modal1);
					if (callback != null) callback();
				}
				if (i < Parent.Bowler.Replay.Count)
					Parent.Bowler.SetReplay(i);
				if (i < Parent.Batsman[0].Replay.Count)
					Parent.Batsman[0].SetReplay(i);
				if (i < Parent.Batsman[1].Replay.Count)
					Parent.Batsman[1].SetReplay(i);
				if (i < Parent.WicketKeeper.Replay.Count)
					Parent.WicketKeeper.SetReplay(i);
				if (i < Parent.Stumps[index].Replay.Count)
					Parent.Stumps[index].SetReplay(i);
				if (i < Ball.Instance(Parent).Replay.Count)
					Ball.Instance(Parent).SetReplay(i);
				Parent.Display(10, false);																						//Render completely
				OpenGL.Init2D();																								//Ensure 2D elements appear	
				OpenGL.SetColour(Color.White);                                                                         		//Ensure white renders as expected
				//Render UmpireAI Diagram
				int sx = OpenGL.INNER_WIDTH - 50 - 200;																			//Determine offset using method from GameStateRender
				if (index == 1) sx = 50;
				int sy = OpenGL.INNER_HEIGHT / 2 - 15;
				int w = 200;																									//Width of Box
				int h = 30;																										//Height of Box
				Size dim = f.Measure("RUN OUT");																				//What is the width?
				Color color = wicket ? Color.Red : Color.Gray;																	//Modal should show current UmpireAI status
				UI.UICore.DrawFrame(sx, sy, sx + w, sy + h, new Colour(color));
				OpenGL.SetColour(Color.White);                                                                         		//Ensure white renders as expected
				UI.Theme.DefaultFont.Render(sx + 5, sy + 5 + dim.Height, "RUN OUT");											//Render UmpireAI status
				OpenGL.Update();
				OpenGL.Stop2D();
				if (i <= idx2 && !wicket && Parent.Stumps[index].Animation.IndexOf("broke") != -1)
				{
					// Stumps 0 counts only a batsman heading toward it who is still between the
					// creases.
					if (index == 0)//Stumps[0] is hit -- both batsman have to be already running
					{
						if (Parent.Batsman[1].Velocity.Y < 0 && Parent.Batsman[1].GetBoundingBox()[0].Y > -PitchDescription.PITCH_LENGTH / 2 + 27 && Parent.Batsman[1].GetBoundingBox()[1].Y < PitchDescription.PITCH_LENGTH / 2 - 27) //Batsman[1] is running towards stumps[0]
							wicket = true;
						else if (Parent.Batsman[0].Velocity.Y < 0 && Parent.Batsman[0].GetBoundingBox()[0].Y > -PitchDescription.PITCH_LENGTH / 2 + 27 && Parent.Batsman[0].GetBoundingBox()[1].Y < PitchDescription.PITCH_LENGTH / 2 - 27) //Batsman[0] is running towards stumps[0]
							wicket = true;
					}
					if (index == 1)//Stumps[1] is hit -- both batsman have to be already running
					{
						if (Parent.Batsman[0].Velocity.Y > 0 && Parent.Batsman[0].GetBoundingBox()[1].Y < PitchDescription.PITCH_LENGTH / 2 - 24 && Parent.Batsman[0].GetBoundingBox()[0].Y > -PitchDescription.PITCH_LENGTH / 2 + 24) //Batsman[0] is running towards stumps[1]
							wicket = true;
						else if (Parent.Batsman[1].Velocity.Y > 0 && Parent.Batsman[1].GetBoundingBox()[1].Y < PitchDescription.PITCH_LENGTH / 2 - 24 && Parent.Batsman[1].GetBoundingBox()[0].Y > -PitchDescription.PITCH_LENGTH / 2 + 24) //Batsman[1] is running towards stumps[1]
							wicket = true;
					}
				}
				i ++;                                                                                                  //Increment counter
			}, false);
		}
		public void _WicketRunout(FieldingAux fieldingAI, string ro, int index)
		{
			if (fieldingAI.checkRunOut) return;
			fieldingAI.checkRunOut = true;
			fieldingAI.runoutFielderName = ro; fieldingAI.runoutBatsmanIndex = index;
		}
		public void WicketRunout(BattingAux battingAI, BowlingAux bowlingAI, FieldingAux fieldingAI, string ro, int index, GameStateDeliver caller)
		{
			int facingIdx = GetFacingBatsman();
			bool right = PlayerDescriptionManager.Instance.List[Parent.Batsman[facingIdx].Name].BattingHand == PlayerDescription.HandType.Right;
			// Strike changes before the record is built, so the statistics use ofacing for the
			// striker.
			Parent.InningStatistics[Parent.InningNumber].Facing = (Parent.InningStatistics[Parent.InningNumber].Facing + 1) % 2;
			BallStatistics stat = new BallStatistics ();																	//Statistics of the run out
			stat.wasRunningBack = battingAI.runningBack;
			stat.wasRunning = battingAI.running;
			stat.BResult = battingAI.leadingEdge ? BallStatistics.BatResult.LeadingEdged : battingAI.topEdged ? BallStatistics.BatResult.TopEdged : battingAI.bottomEdged ? BallStatistics.BatResult.BottomEdged : battingAI.insideEdge ? BallStatistics.BatResult.InsideEdged : battingAI.edged ? BallStatistics.BatResult.Edged : BallStatistics.BatResult.None;
			stat.SpeedOffBat = battingAI.offBat;													
			stat.Batsman = Parent.Batsman[ofacing].Name;
			stat.Intro = Parent.Bowler.Name + " to " + Resources.Strings.Strings.Strip(Parent.Batsman[ofacing].Name) + ":";								//Introduction
			UpdateField(battingAI, fieldingAI, fieldingAI.pickedUp != null ? fieldingAI.pickedUp : Ball.Instance(Parent).Position, ref stat);	//Get RunOut information
			stat.Shot = battingAI.sshot;
			// The run in progress does not count: 3 runs attempted records 2, and 0 stays 0.
			stat.Runs = Math.Max(0, battingAI.runs - 1);																	//The run in progress does not count
			// In beach mode a run out costs 5 runs instead of a wicket.
			if (Parent.Mode == GameInstance.GameMode.Beach) stat.Runs -= 5;
			stat.Result = Parent.Mode == GameInstance.GameMode.Beach ? BallStatistics.BallResult.Default : BallStatistics.BallResult.Wicket;
			stat.ID = Parent.Batsman[index].Name;
			PlayerDescriptionManager.Instance.List[ro].Runouts ++;													//Increment amount of run outs effected
			Parent.Umpires[1].Animation = right ? "out_left" : "out_right";
			stat.Aux = "run out" + "|" + "(" + Resources.Strings.Strings.Strip(ro) + ")";									//Assign Aux with formatted string of Run Out
			stat.IsNoBall = bowlingAI.isNoBall;																				//Marking no ball
			stat.Speed = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed;
			Vector3D tabp = fieldingAI.pickedUp; 
			GameInstance.CancelDelayedSounds(0);
			GameInstance.EnqueueSound("comment_out_runout_0" + (1+Rand.Next() % SDL.GetCountOfResources("comment_out_runout_0")), 1.0f, 50 + Rand.Next() % 50);
			ShowUmpire(stat, () => { 
				if (tabp != null) { 
					tabp.Z = 0.0f; Ball.Instance(Parent).Distance = CalculateDistanceFromPitch(tabp); }
				if (battingAI.runs > 0 && !battingAI.edged)
					Ball.Instance(Parent).Solid = true;													//Solid ball after actual travel begs the question why it wasn't
				if (Parent.IsPracticing == GameInstance.PracticeMode.None)							//Not in practice mode
				{
					battingAI.UpdateBatsmanStamina();										//Update how tired the batsman is
					Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Power = 0;	//Exhaust Batsman's powerups
					Parent.Fade = 0;														//Prepare to switch state
					UpdateReplays();														//Record replay frames
					GameState state = new GameStateFallOfWicket(stat, ofacing, caller);   							//Change state
					Parent.State.Clear();													//Clear this animation from the call stack
					state.Parent = Parent;													//Pass parent over
					Parent.State.Push(state);												//Enqueue state
					return;
				}																			//Else: we're in practice mode, just choose next delivery
				Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Power = 0;	//Exhaust Batsman's powerups
				Parent.Fade = 0;																//Prepare to switch state
				caller.SwitchState(true, new GameStateChooseDelivery());						//Return to ChooseDelivery state
				return;																		
			});
		}
		public void NextBall(BattingAux battingAI, BowlingAux bowlingAI, FieldingAux fieldingAI, GameStateDeliver caller)
		{
			//CALCULATE STANDARD STUFF
			if (Game.Modal.Count > 0) return;																			//Umpire is about to make a decision
            if (WicketFromRunout > 0) return;																				//UDRS started?
            if (umpireGiveLBW != -1)
			{
				// Starts the lbw wait now if no start time was recorded. DateTime.MinValue marks
				// "not started".
				if (umpireStart <= DateTime.MinValue) umpireStart = DateTime.Now;
				if (WicketLBW(battingAI, fieldingAI, caller)) return;
				if (DateTime.Now.Subtract(umpireStart).TotalMilliseconds < umpireGiveLBW)
					return;
			}
			int facingIdx = GetOriginalFacingBatsman();			
			int otherIdx = (facingIdx + 1) % 2;
            
            if (fieldingAI.checkRunOut)
            {
                WicketRunout(battingAI, bowlingAI, fieldingAI, fieldingAI.runoutFielderName, fieldingAI.runoutBatsmanIndex, caller);
                return;
            }
            
            if (allowLBW && lbwProb > 0 && Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[1] > 0)
            {
                if (TeamManager.Instance.IsCPUBowling(Parent))
                {
                    // The CPU fielding side asks for a review once per delivery, with no prompt.
                    if (!alreadyReferred)
					{
						alreadyReferred = true;
						GameStateModalDialog referralDialog = new GameStateModalDialog("", "The umpire has adjudged " + Parent.Batsman[facingIdx].Name + " to be not out lbw. " + Parent.BowlingTeam + " requests a referral.", false, false);
                        referralDialog.Parent = Parent;
                        referralDialog.Show(false, () =>
                        {
                            CheckUDRS_LBW(battingAI, bowlingAI, false, () =>
                            {
                                // A failed review uses up one of the fielding side's referrals
                                // (index 1) and counts as failed. A successful one counts as a
                                // success and gives the lbw.
                                if (!lbwUDRS) { wasLBW = false; Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[1] --; Parent.InningStatistics[Parent.InningNumber].ReferralsFailed[1] ++; }
                                else { Parent.InningStatistics[Parent.InningNumber].ReferralsSuccessful[1] ++; WicketLBW(battingAI, fieldingAI, caller); }
                            });
                        });
                        return;
                    }
                }
                else if (!TeamManager.Instance.IsCPUBowling(Parent) || TeamManager.Instance.IsManagedBowling(Parent) || Parent.IsCaptainOf(Parent.BowlingTeam))
                {
                    if (!alreadyReferred)
                    {
                        alreadyReferred = true;
                        GameStateModalDialog dialog = new GameStateModalDialog("", "The umpire has adjudged " + Parent.Batsman[facingIdx].Name + " to be not out lbw. " + Parent.BowlingTeam + " has " + Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[1] + " referrals left. Would you like to review it?", true, false);
                        dialog.Parent = Parent;
                        dialog.Show(false, () =>
                        {
                            if (dialog.selected) CheckUDRS_LBW(battingAI, bowlingAI, false, () =>
                            {
                                if (!lbwUDRS) { wasLBW = false; Parent.InningStatistics[Parent.InningNumber].ReferralsLeft[1] --; Parent.InningStatistics[Parent.InningNumber].ReferralsFailed[1] ++; } //Did not pass referral; decrement
                                else { Parent.InningStatistics[Parent.InningNumber].ReferralsSuccessful[1] ++;  WicketLBW(battingAI, fieldingAI, caller); }
                            });
                        });
                        return;																						//Challenged LBW
                    }
                }
            }
			//UPDATE RUNS FOR TEAM BATTING
			float avgTiming = Ball.Instance(Parent).Timing;
			// Any edge records timing as -1, which drags down every timing split below.
			if (battingAI.insideEdge || battingAI.leadingEdge || battingAI.edged || battingAI.bottomEdged || battingAI.topEdged)
				avgTiming = -1;
			BatsmanStatistics bstats = Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[facingIdx].Name];
			//Timing delta calculation
			if (battingAI.backFoot) bstats.OffBack += avgTiming;
			else bstats.OffFront += avgTiming;															
			if (battingAI.sshot != null && ShotDescriptionManager.Instance.ShotList.ContainsKey(battingAI.sshot))
			{
				if (ShotDescriptionManager.Instance.ShotList[battingAI.sshot].Direction.X <= 0)
					bstats.OnOff += avgTiming;															
				else
					bstats.OnLeg += avgTiming;															
			}
			if (bowlingAI.spin)
				bstats.VersusSpin += avgTiming;															
			else
				bstats.VersusPace += avgTiming;
			//FlushAudio
			if (OptionsManager.Instance.CommentaryVolume > 0.1 && SoundManager.Instance.AnyQueued)
				SoundManager.Instance.ClearQueue();
			if (!Parent.quickSim)
				FieldingAux.ReturnAll(Parent);												//Make sure nobody is still dived before the next delivery
			battingAI.UpdateBatsmanStamina();												//Update how tired the batsman is
			//Dead ball attributes: wides and noballs - fix here:
			if (bowlingAI.isWide && bowlingAI.isNoBall) bowlingAI.isWide = false;			//Do not call for no-ball and wide simultaneously
			//Name
			string[] splits = Parent.Bowler.Name.Split(' ');								                          //Split every whitespace
			string name0 = "";
			if (splits.Length > 1)
			{
				name0 += splits[0][0] + ""; 												                 							//Prefix	
				for (int i = 1; i < splits.Length; i ++)       
					name0 += " " + splits[i];												                    				//Append other splits of space
			}
			else
				name0 = Parent.Bowler.Name;
			splits = Parent.Batsman[facingIdx].Name.Split(' ');
			string name1 = "";
			if (splits.Length > 1)
			{
				name1 += splits[0][0] + ""; 												                 							//Prefix	
				for (int i = 1; i < splits.Length; i ++)       
					name0 += " " + splits[i];												                    				//Append other splits of space
			}
			else
				name1 = Parent.Batsman[facingIdx].Name;
			if (battingAI.sshot != null && (battingAI.sshot.IndexOf("duck") != -1 || battingAI.sshot.IndexOf("leave") != -1))
				GameInstance.ActiveInstance.missedShots ++;
			//Logic
			BallStatistics stat = new BallStatistics ();											                    	//Ball Statistics of the next Ball	
			stat.BResult = battingAI.leadingEdge ? BallStatistics.BatResult.LeadingEdged : battingAI.topEdged ? BallStatistics.BatResult.TopEdged : battingAI.bottomEdged ? BallStatistics.BatResult.BottomEdged : battingAI.insideEdge ? BallStatistics.BatResult.InsideEdged : battingAI.edged ? BallStatistics.BatResult.Edged : BallStatistics.BatResult.None;
			stat.SpeedOffBat = battingAI.offBat;
			stat.Batsman = Parent.Batsman[facingIdx].Name;								                            	//Record the name of the batsman
			stat.Shot = battingAI.sshot;												                            	//Record stroke
			stat.ID = Parent.Batsman[facingIdx].Name;																//Set identifier for add method
			stat.Intro = Parent.Bowler.Name + " to " + Resources.Strings.Strings.Strip(Parent.Batsman[facingIdx].Name) + ":";						//Introductin
			UpdateField(battingAI, fieldingAI, fieldingAI.pickedUp != null ? fieldingAI.pickedUp : Ball.Instance(Parent).Position, ref stat);	//Get Field information
			stat.Speed = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).ActualSpeed;
			if (battingAI.runs > 0 && !battingAI.edged)
				Ball.Instance(Parent).Solid = true;														//Solid ball after actual travel begs the question why it wasn't
			if (battingAI.runs > 0)
			{
				// Runs off the bat are normal runs. Off pad or body they are leg byes. Otherwise
				// they are byes.
				if (battingAI.hit) stat.Result = BallStatistics.BallResult.Default;									//Set ball to how it was played already
				else if (battingAI.hitPad || battingAI.hitBody) stat.Result = BallStatistics.BallResult.LegBye; 		//Runs off the pad or body are leg byes
				else stat.Result = BallStatistics.BallResult.Bye;                                                     	//Place the ball in the respective category of run
				stat.Runs = battingAI.runs;                                                             
			} 
			else																									//Dot balls, obviously...
				stat.Result = BallStatistics.BallResult.Dot;
			if (bowlingAI.isWide)
			{
				if (stat.Result == BallStatistics.BallResult.LegBye) stat.Result = BallStatistics.BallResult.WideLegBye;	//Effectively a wide leg bye
				else if (stat.Result == BallStatistics.BallResult.Bye) stat.Result = BallStatistics.BallResult.WideBye;		//Effectively a wide bye
				else stat.Result = BallStatistics.BallResult.Wide;                                                       	//Wide with no runs
				Ball.Instance(Parent).FreeHit = bowlingAI.isFreehit;													//Ball is now technically a free hit
			}
			// The no ball is applied after the wide, so it takes priority if both were set.
			if (bowlingAI.isNoBall)
			{
				if (stat.Result == BallStatistics.BallResult.LegBye) stat.Result = BallStatistics.BallResult.NoBallLegBye;	//Ball was originally meant to be a leg bye
				else if (stat.Result == BallStatistics.BallResult.Bye) stat.Result = BallStatistics.BallResult.NoBallBye;		//Ball was originally meant to be a bye
				else stat.Result = BallStatistics.BallResult.NoBall;                                                       	//Ball remains a no-ball
				// A no ball gives a free hit outside Tests unless it was waist-high or head-high.
				Ball.Instance(Parent).FreeHit = Parent.Mode != GameInstance.GameMode.Test && !bowlingAI.waistHigh && !bowlingAI.headHigh;															//Ball is now technically a free hit, but NOT in tests
			}
			if (bowlingAI.isWicket)
			{
				// A run out from a non-shot delivery credits a random 0 or 1 runs.
				if (bowlingAI.howOut.IndexOf("run out") != -1) 	stat.Runs = Rand.Next() % 2;				//Random total of runs completed
				stat.Result = BallStatistics.BallResult.Wicket;																//Wicket from non-shot delivery
				stat.Aux = bowlingAI.howOut;	
			}
	
			if (Parent.Mode == GameInstance.GameMode.Test) 
				Ball.Instance(Parent).FreeHit = false;																		//No free hits in tests
			stat.IsNoBall = bowlingAI.isNoBall;																				//Marking no ball
			Vector3D tab = fieldingAI.pickedUp; if (tab != null) { tab.Z = 0.0f; Ball.Instance(Parent).Distance = CalculateDistanceFromPitch(tab); }
			ShowUmpire(stat, () => { 
				// Per ball this adds 0.0001 stamina to the striker and 0.00025 to the non-striker.
				// The non-striker recovers faster.
				Parent.Batsman[facingIdx].Stamina += 0.0001f;										//Temporary boost per ball bowled (10/0.0001 = 100k or 3h15m walkin')
				Parent.Batsman[otherIdx].Stamina += 0.00025f;										//Temporary boost per ball bowled (10/0.00025 = 40k or 1h20m walkin')
				if (battingAI.insideEdge || battingAI.topEdged || battingAI.bottomEdged || battingAI.leadingEdge || battingAI.edged || battingAI.faint)
				{
					if (battingAI.shot != null && battingAI.shot.IndexOf("defense") != -1)	//If not defense, edge speed is so high it shouldn't make a difference how good you are...
						Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[facingIdx].Name].ReduceSettledness(0.9f);
					else
						Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[facingIdx].Name].ReduceSettledness(0.75f);
				}
				if (battingAI.playedShot && !battingAI.hit && battingAI.shot.IndexOf("leave") == -1 && battingAI.shot.IndexOf("duck") == -1)
					Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[facingIdx].Name].ReduceSettledness(0.75f);
				// A wicket on a no ball does not stand, so it follows the normal ball path below.
				if (stat.Result == BallStatistics.BallResult.Wicket && !bowlingAI.isNoBall)																	
				{
					GameState state = new GameStateFallOfWicket(stat, ofacing, caller);								//Wicket using non-shot delivery, but isn't a front foot no ball
					state.Parent = Parent;																			//Pass parent over
					state.ProcessInput(-999);																		//Enqueue state
				}
				else//Only return the ball if there's no wicket 
				{
					if (Parent.IsPracticing == GameInstance.PracticeMode.None)							//Not in practice mode
					{
						UpdateReplays();														        		//Record replay frames
						battingAI.UpdateBatsmanStamina();										//Update how tired the batsman is
						// Each ball counts 1.0 in Tests and 0.5 in other modes, passed to AddBall.
						Parent.InningStatistics[Parent.InningNumber].AddBall(stat, facingIdx, Parent.Mode == GameInstance.GameMode.Test ? 1.0f : 0.5f, Parent, caller);				//Only add after update needed in GameState
						Parent.Batsman[facingIdx].Power = 0;											//Powerups no longer exhausted each ball
						Parent.Fade = 0;												        		//Prepare to switch state
						caller.SwitchState(true, new GameStateChooseDelivery());						//Switch to the ChooseDelivery state immediately
						// A dropped catch queues an automatic replay only when auto replay is on
						// and the game is not simulating.
						if (fieldingAI.dropped && OptionsManager.Instance.AutoReplay && !Parent.QuickSim && !Parent.SimulateFromStart) //Enqueue drop
						{
							GameState state = new GameStateReplay(stat, caller);										//Pass to GameStateReplay
							state.Parent = Parent;																	//Pass parent over
							Parent.State.Push(state);                                                               //Enqueue state
						}
						return;												                    			//Return to ChooseDelivery state
					}																//Else: we're in practice mode, just choose next delivery
					Parent.Batsman[facingIdx].Power = 0;											//Powerups no longer exhausted each ball
					Parent.Fade = 0;												        		//Prepare to switch state
					caller.SwitchState(true, new GameStateChooseDelivery());						//Switch to the ChooseDelivery state immediately
				}
			});
		}
		/// <param name="p">The point of the ball.</param>
		/// <summary>
		/// Determines Normalized Distance From the pitch-center to a ball-point.
		/// </summary>
		/// <returns>The normalized distance from pitch, from 0 to 1.</returns>
		public float CalculateNormalizedDistanceFromPitch(Vector3D p) 
		{
			// Both axes are divided by their boundary radius, so the boundary ellipse maps to 1. A
			// point on the boundary straight along X gives 1.0.
			float x = ((p.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2)) / Field.Instance(Parent).BoundaryRadiusW);
			float y = ((p.Y - (Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2)) / Field.Instance(Parent).BoundaryRadiusH);

			return (float)Math.Sqrt(x * x + y * y);
		}
		/// <param name="bp">The point of the ball.</param>
		/// <summary>
		/// Calculate the normalized distance between the pitch's center and the boundary.
		/// </summary>
		/// <returns>The normalized distance between the pitch and the boundary.</returns>
		public float CalculateDistanceFromPitch(Vector3D bp) {
			
		float x = (bp.X - (Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH / 2));
		float y = (bp.Y -(Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH / 2));
		x /= Field.Instance(Parent).BoundaryRadiusW;
		y /= Field.Instance(Parent).BoundaryRadiusH;
        float normalizedDistance = (float)Math.Sqrt(x * x + y * y);
        return normalizedDistance;
		
		}
		public void ShowUmpire(BallStatistics stat, Action callback)											//Displays the umpire if necessary
		{
			// When simulating, no signal is shown and the callback runs at once.
			if (Parent.QuickSim) { if (callback != null) callback(); return; }						//Don't show gestures when simulating
			List<string> anim = new List<string>();													//List of animations to touch
			switch (stat.Result)																	//See what we'ere doing
			{ 
			case BallStatistics.BallResult.Bye: 													//Byes
				anim.Add("bye_up");
				break;
			case BallStatistics.BallResult.LegBye: 													//Leg Byes
				anim.Add("legbye_up");
				break;
			case BallStatistics.BallResult.Wide: 													//Wides
				anim.Add("wide_up");
				break;
			case BallStatistics.BallResult.NoBall: 													//Front-foot no balls
				anim.Add("noball_up");
				break;
			// Four no balls and four wides show the boundary signal first, then the extra.
			case BallStatistics.BallResult.FourNoBalls:
				anim.Add("four_up");												            	//Four byes
				anim.Add("noball_up");
				break;
			case BallStatistics.BallResult.FourWides:
				anim.Add("four_up");												            	//Four byes
				anim.Add("wide_up");
				break;
			case BallStatistics.BallResult.NoBallBye:
				anim.Add("bye_up");
				break;
			case BallStatistics.BallResult.NoBallLegBye:
				anim.Add("legbye_up");
				break;
			case BallStatistics.BallResult.WideBye:
				anim.Add("bye_up");
				break;
			}
			// Any delivery flagged as a no ball also gets the no-ball signal, whatever its result.
			if (!anim.Contains("noball_up") && stat.IsNoBall) anim.Add("noball_up");
			// With no signal to show, the callback runs at once and no state is pushed.
			if (anim.Count == 0) { if (callback != null) callback(); return; }			//No need to initialize the state
			GameStateUmpireAnimation state = new GameStateUmpireAnimation(anim, null, 1);
			state.Parent = Parent;
			Parent.State.Push(state);
			Action modal1 = null; modal1 = Game.AddModal(() => {
				if (state.IsDone)
				{
					Game.RemoveModal(modal1);
					// The umpire state is popped only if it is still on top, so states pushed
					// since then are left alone.
					if (Parent.PeekIntoState == state) Parent.State.Pop();
					if (callback != null) callback();
					return;
				}
				OpenGL.Init2D();													//Ensure 2D elements actually appear
				if (!Parent.quickSim) OpenGL.Clear();								//Clear screen for good measure
				// A failed animation update is logged, and the modal keeps running.
				try { state.Update(1.0f, 1.0f); } catch (Exception e) { GameInstance.NOPLn(e.StackTrace); }
				if (Parent.Index == -1 && Parent.Child.Count == 0) OpenGL.Update();				//Render Finished Frame
				SDL.Update();														//Update event stack
				OpenGL.Stop2D();													//Important to keep this here, in case consequent events don't render 2D images
			}, false);
		}
		public void UpdateField(BattingAux battingAI, FieldingAux fieldingAI, Vector3D pos, ref BallStatistics result)		//See what the edge of the ball is to aid RNG AI, as well as save the pitch
		{
			if (pos == null) return;
			float dx = pos.X - Pitch.Instance(Parent).Position.X;
			float dy = pos.Y - Pitch.Instance(Parent).Position.Y;
			// The angle is moved into 0..2π. A point up and right at equal distance gives 45
			// degrees.
			float rad = (float)Math.Atan2(dy, dx); if (rad < 0) rad += (float)(2 * Math.PI);
			float degrees = (rad/(float)(Math.PI * 2)) * 360;
			dx /= Field.Instance(Parent).BoundaryRadiusW;
			dy /= Field.Instance(Parent).BoundaryRadiusH;
			float mag = (float)Math.Sqrt(dx * dx + dy * dy);
			// In a quick simulation a defensive shot is recorded at mid-off 75% of the time and
			// mid-on otherwise.
			if (Parent.QuickSim && battingAI.sshot.StartsWith("defense"))
			{
				if (Rand.NextDouble() < 0.75) result.Field = "mid-off";
				else result.Field = "mid-on";
			}
			else
			{
				result.Field = Parent.InningStatistics[Parent.InningNumber].FindPosition(degrees, mag, Parent, Parent.InningStatistics[Parent.InningNumber].prevBowler != null && (PlayerDescriptionManager.Instance.List.ContainsKey(Parent.InningStatistics[Parent.InningNumber].prevBowler) && PlayerDescriptionManager.Instance.List[Parent.InningStatistics[Parent.InningNumber].prevBowler].Type.ToString().ToLower().IndexOf("spin") != -1));
			}
			result.Fielder = fieldingAI.fieldedBy;
			result.Dived = fieldingAI.dived.Contains(fieldingAI.fieldedBy);
		}
		public void UpdateReplays()
		{
			// Nothing is recorded while simulating or when there is no wait-time list.
			if (Parent.QuickSim || Parent.WaitTimes == null) return;
			// Wait times are only logged while replay recording is on, so they stay matched to
			// recorded frames.
			if (GameObjectReplay.DoUpdate) Parent.WaitTimes.Add(Parent.waitTime);
			Ball.Instance(Parent).AddReplay();
			Parent.Stumps[0].AddReplay();
			Parent.Stumps[1].AddReplay();
			Parent.Bowler.AddReplay();
			Parent.WicketKeeper.AddReplay();
			Parent.Batsman[0].AddReplay();
			Parent.Batsman[1].AddReplay();
			Parent.Umpires[0].AddReplay();
			Parent.Umpires[1].AddReplay();
			for (int i = 0; i < Parent.Fielders; i ++)
			{
				Parent.Fielder[i].AddReplay();
			}
		}

        /// <summary>
        /// -1 until a frame time has been set.
        /// </summary>
        public static float LastMS = -1;	//ms between frame changes

        /// <summary>
        /// -1 means no run-out verdict yet, 0 not out, 1 out.
        /// </summary>
        public int WicketFromRunout = -1;
        public int ballPassed = -1;
        public int ofacing = -1;
        public bool noballUDRS = false;
        public bool caughtUDRS = false;
        public bool lbwUDRS = false;
    }
}
