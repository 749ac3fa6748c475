/*
 * Shows the pre-match "versus" screen for the batting and bowling teams, or skips it when a quick
 * or fast simulation is requested. ProcessInput either hands the match to SuperFastSim, or
 * replaces this state with GameStateChooseBatsman after a click, a key press or 10 seconds.
 * ProcessVisual plays a staged animation: the two flags drop in, then the team headers, then the
 * BATTING/BOWLING/FIELDING labels, then each team's three rating sliders slide in. Each stage
 * plays a thud and shakes the screen once. Ratings and sliders are computed on the first frame
 * that needs them and cached in t1v/t2v and t1s/t2s.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK.Graphics.ES11;
using Resources.Fonts;
using Resources.Sprites;
using Resources.Textures;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Input;
using Utility.Graphics;
using Font = Resources.Fonts.Font;

namespace Cricket.Main
{
	[Serializable()]
	public class GameStateVersus : GameStateMenu
	{
		private float sX;
		private float sY;
		private float shake;
		/// <summary>
		/// Animation stage from 0 up to 5. Each stage's timer advances it exactly once, because the
		/// increment is guarded by a check against the current stage number.
		/// </summary>
		private int stage;
		private int pool;
		private float timer1;
		private float[][][] point1;
		private float timer2;
		private float[][][] point2;
		
		private bool synched;
		/// <summary>
		/// Time of creation, reset in the constructor. It drives the 3 second quick-sim delay and
		/// the 10 second auto-advance in ProcessInput.
		/// </summary>
		private DateTime start = DateTime.Now;
		private bool sameScreen;
		public bool faded = true;
		private bool waitForUpdate = true;
		
		/// <summary>
		/// Layout selector for ProcessVisual: 0 draws the animated versus layout, 1 draws the two
		/// squad lists, and any larger value draws nothing.
		/// </summary>
		private int step;
		/// <summary>
		/// Per-stage progress clocks that accumulate ms. time1 and time2 clamp at 25; time3, time4
		/// and time5 clamp at 15.
		/// </summary>
		public float time1;
		public float time2;
		public float time3;
		public float time4;
		public float time5;
		
		public GameStateVersus()
		{
			start = DateTime.Now;			
			// Makes the first ProcessInput pass run the one-off block at its top.
			firstRun = true;
		}
		
		/// <summary>
		/// Team 1's three rating sliders, created once inside ProcessVisual and repositioned every
		/// frame while they slide in.
		/// </summary>
		List<MenuSlider> t1s = new List<MenuSlider>();
		/// <summary>
		/// Team 1 ratings in the order batting (from Timing), bowling (from Skill) and fielding
		/// (from Accuracy). Each player value is divided by 100 before averaging.
		/// </summary>
		List<float> t1v = new List<float>();
		
		List<MenuSlider> t2s = new List<MenuSlider>();
		List<float> t2v = new List<float>();
		DateTime lastCheck = DateTime.Now;
		public override void ProcessInput (float ms)
		{			
			GameState state;
			
			//Android hack
			//And iOs hack
			if(firstRun==true)
			{
				//It's called twice, ignore first run.
				firstRun=false;
				
				//Load flag spritesheets again without stretching
				string t1 = Parent.BattingTeam;
				string t2 = Parent.BowlingTeam;
				
				//Texture id for teams
				string t1st = TeamManager.Instance.TeamList[t1].Animation;
				string t2st = TeamManager.Instance.TeamList[t2].Animation;
				
				bool stretched = false;
				if (stretched) SpritesheetManager.Instance.ReloadSpritesheet("textures" + Game.PATH_SEPARATOR + "set_flags.ss");
					
			}
			
			//Pass IPL20 screen straight to player selection
			if((this.fadedOut && Parent.Child.Count>0) || (Parent.Index != -1 || ( (OptionsManager.Instance.QuickSimulation || Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat || Parent.QuickSim) && (DateTime.Now.Subtract(start).TotalMilliseconds > 3000 || Parent.Index != -1 || Parent.Child.Count > 0))))			
			{
				// Reached when the fade-out has finished with child states present, when
				// Parent.Index is set, or when a quick-sim flag is on and 3 seconds have passed.
				// Once here, the match is marked for quick simulation.
				Parent.QuickSim = true;
				
				// Test matches quick-simulate 4 innings; every other mode simulates 2.
				Parent.QuickSimInn = (Parent.Mode == GameInstance.GameMode.Test) ? 4 : 2;
				Parent.QuickSimEnd = 2000.0f;
				// Clearing the option means the global quick-simulation setting only triggers this
				// skip once.
				OptionsManager.Instance.QuickSimulation = false;
				
				// The three match formats are fast-simulated in full; any other mode goes straight
				// to batsman selection.
				if(Parent.Mode == GameInstance.GameMode.T20 ||
				   Parent.Mode == GameInstance.GameMode.OneDay ||
				   Parent.Mode == GameInstance.GameMode.Test)
				{
					if(Parent.IsCareer || Parent.SimulateUntilGame)
					{
						Parent.SuperFastSim(-1);
					}
					else
					{
						Parent.SuperFastSim(-1);
					}
				}
				else
				{
					SwitchState(true,new GameStateChooseBatsman(false));
				}
			}
			
			else if(Parent.QuickSim == false)
			{
				//Select batsman screen
				if(SDL.LeftButton || SDL.KeyPressed || 
					DateTime.Now.Subtract(start).TotalMilliseconds > 10000)
				{
					SDL.Clear(false, 300);
					
					state = null;
					
					state = new GameStateChooseBatsman( false);
					
					// With no Parent.Index, the swap to batsman selection waits for the fade-out
					// to finish through the callback. Otherwise the state is replaced at once.
					if(Parent.Index==-1)
					{
						ModalRenderFadeOut(new System.Action(
						    ()=> {            	    
						    	//Remove Instance from the stack
						        Parent.RemoveState();
						
						        //Push the state to the stack
						        state.Parent = Parent;
						        Parent.State.Push(state);
						    }), null, false);
					}
					else
					{
						//Remove Instance from the stack
						Parent.RemoveState();
						
						//Push the state to the stack
						state.Parent = Parent;
						Parent.State.Push(state);
					}
					
					// Returns right after the state swap so nothing else runs against the removed
					// state.
					return;
				}
			}
		}
		
		/// <summary>
		/// Draws a team's flag as one textured quad centred on (x1, y1), 32*size wide and half as
		/// tall, and advances the caller's timer by ms. The texture region is the first frame of
		/// the team's animation in the "flags" sheet.
		/// </summary>
		private void RenderFlag(float x1, float y1, int size, ref float[][][] point1, string t1, ref float timer1, float ms)
		{
			int x = (int)x1;
			int y = (int)y1;
			
			//Step 2 - Render Flag
			int w = 32;
			
			float amp = 4.0f;
			float period = 45.0f;
			
			timer1 += ms;
			
			//Set flag stretch frame
			string flag = "flags";
			
			//Sheet and texture to flag instead of sprite
			string sheet = TeamManager.Instance.TeamList[t1].Animation;
			
			OpenGL.SetColour(Color.White, false);
			OpenTK.Graphics.ES11.GL.Enable(All.Texture2D);
			OpenTK.Graphics.ES11.GL.BindTexture(All.Texture2D, TextureManager.Instance.GetTexture(SpritesheetManager.Instance.GetSpriteSheet(flag).Texture, true, 1.0f).ID);
			
			float tX1 = SpritesheetManager.Instance.GetSpriteSheet(flag).Sprites[flag].Animations[sheet].Frames[0].X1;
			float tY1 = SpritesheetManager.Instance.GetSpriteSheet(flag).Sprites[flag].Animations[sheet].Frames[0].Y1;
			float tX2 = SpritesheetManager.Instance.GetSpriteSheet(flag).Sprites[flag].Animations[sheet].Frames[0].X2;
			float tY2 = SpritesheetManager.Instance.GetSpriteSheet(flag).Sprites[flag].Animations[sheet].Frames[0].Y2;
			
			float width = TextureManager.Instance.GetTexture(SpritesheetManager.Instance.GetSpriteSheet(flag).Texture, true, 1.0f).Width;
			float height = TextureManager.Instance.GetTexture(SpritesheetManager.Instance.GetSpriteSheet(flag).Texture, true, 1.0f).Height;
			
			// Example with size 3: the half width is 16*3 = 48, so the quad spans x-48 to x+48.
			// fY1 is y - 24 and fY2 is fY1 + 48, giving a 96 by 48 quad.
			int fX1 = x - w / 2 * size;
			int fY1 = y - w / 2 * size / 2;
			int fX2 = x + w / 2 * size;
			int fY2 = fY1 + w / 2 * size;
			
			// Frame pixel coordinates are divided by the texture's width and height to get
			// normalised texture coordinates.
			OpenGL.RenderQuad(new float[,] {{fX1, fY1},{fX2, fY1},{fX2, fY2},{fX1, fY2}}, new float[,] {{tX1 / width, tY1 / height}, {tX2 / width, tY1 / height}, {tX2 / width, tY2 / height}, {tX1 / width, tY2 / height} });
			
			// Texturing is switched off again once the flag quad has been drawn.
			OpenTK.Graphics.ES11.GL.Disable(All.Texture2D);
		}

		/// <summary>
		/// Draws a window holding centred header text, inset 35 from each side. If the inset window
		/// is narrower than the text plus 50, it is widened equally on both sides.
		/// </summary>
		public static void DrawHeader(string header, int x1, int y1, int x2)
		{
			x1 += 35;
			x2 -= 35;
			Font font = Theme.DefaultFont;
			Size size = font.Measure(header);
			
			//Window is too small...
			if(x2 - x1 + 1 < size.Width + 50)
			{
				// Example: x1=0 and x2=240 become 35 and205, an inner width of 171. A 150 wide
				// text needs 200, so pad is 29 and each side moves out by 14, giving 21 to 219.
				int pad = (size.Width + 50) - (x2 - x1 +1);
				x1 -= pad / 2;
				x2 += pad / 2;
			}
						
			// The window is the text height plus 20, placed below y1 and grown by 5 above and
			// below.
			int h = size.Height + 20;
			int ph = h / 2;
			y1 += ph;
			int yy2 = y1 + ph;
			y1 -= 5;
			yy2 += 5;
			
			UICore.DrawWindow(x1, y1, x2, yy2 , null);
			
			OpenGL.SetColour(Colour.White, false);
			
			font.Render((x1 + x2) / 2 - size.Width / 2, (y1 + yy2) / 2 + size.Height / 2, header, false);
		}		
		/// <summary>
		/// Draws this screen only while it is the active, visible state. Invalid states skip the
		/// render, quick or until-game simulations show the simulation view instead, and a covering
		/// state suppresses drawing.
		/// </summary>
		public override void ProcessVisual (float ms, float ms2)
		{
			if(IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}
			else if(this.fadedOut)
				return;
			
			//Skip batsman selection if the user decides to quicksim
			if(Parent.Child.Count>0 || Parent.Index != -1)
				return;			
			//If quicksim render loading thus skipping render of this state					
			else if(Parent.QuickSim == true)
			{
				Parent.simulation.Show(false);
				return;
			}
			
			if(Parent.SimulateUntilGame==true || Parent.SimulateUntilNextFormat==true)
			{
				Parent.simulation.Show(false);
				return;
			}
			
			// Draws nothing unless this state is the top of the state stack.
			if(Parent.State.Count>0 && Parent.PeekIntoState.GetType()!=typeof(GameStateVersus))
				return;
			
			
			//Fadein to allow sim loading animation
			if(this.step>1)
				return;
			
			BackgroundManager.Instance.Draw(this, true);
			
			Font font = Theme.DefaultFont;
			
			if(step == 0)
			{
				//Set squash and stretch
				string t1 = Parent.BattingTeam;
				string t2 = Parent.BowlingTeam;
				
				int offset = 0;
				
				OpenGL.PushMatrix();
				// The whole animated layout is offset by (sX, sY + 30) and restored by the
				// PopMatrix at the end of this branch.
				OpenTK.Graphics.ES11.GL.Translate(sX, sY + 30.0f, 0.0f);
				
				if(stage >= 0)
				{
					OpenGL.SetColour(Color.White, false);
					
					time1 += ms;
					// When time1 passes 25 it clamps there, and the first time this happens stage
					// moves to 1 with a thud and a shake.
					if(time1 > 25.0f)
					{
						if(stage == 0)
						{
							stage++;
							SDL.PlaySound("thud", 1.0f, 0, -1, 1.0f);
							OpenGL.Shake2D(50.0f, 20.0f);
						}
						
						time1 = 25.0f;
					}
					
					
					// Team 1's flag falls from above the view to its resting height. For example,
					// with INNER_HEIGHT 480, py1 is -190 and py2 is 140, so at time1 = 12.5 y is
					// -190 + 330*0.5 = -25.
					int py1 = -OpenGL.INNER_HEIGHT / 2 + 100 - 50;
					int py2 = OpenGL.INNER_HEIGHT / 2 - 100;
					int y = (int)(py1 + (py2 - py1) * time1 / 25.0f);
					
					//Render Team 1 flag
					RenderFlag(OpenGL.INNER_WIDTH / 4, y, OpenGL.INNER_WIDTH / 3 / 42, ref point1, t1, ref timer1, ms);
				}

				if(stage >= 1)
				{
					OpenGL.SetColour(Color.White, false);
					
					// Team names with more than two words are shortened to their uppercase
					// initials, so "Alpha Beta Gamma" becomes "ABG". Shorter names are only
					// uppercased.
					string init = t1;
					
					if(init.Split(' ').Length > 2)
					{
						init = "";
						for(int i = 0; i < t1.Split(' ').Length; i++)
							init += char.ToUpper(t1.Split(' ')[i][0]).ToString();
					}
					
					DrawHeader(init.ToUpper(), OpenGL.INNER_WIDTH / 4 - 120, 20, OpenGL.INNER_WIDTH / 4 + 120);
					
					time2 += ms;
					if(time2 > 25.0f)
					{
						if(stage == 1)
						{
							stage++;
							SDL.PlaySound("thud", 1.0f, 0, -1, 1.0f);
							OpenGL.Shake2D(50.0f, 20.0f);
						}

						time2 = 25.0f;
					}
					
					
					// Team 2's flag rises from below the bottom edge (INNER_HEIGHT + 50) to the
					// same resting height as team 1's.
					int py1 = OpenGL.INNER_HEIGHT + 50;
					int py2 = OpenGL.INNER_HEIGHT / 2 - 100;
					int y = (int)(py1 + (py2 - py1) * time2 / 25.0f);
					
					RenderFlag(OpenGL.INNER_WIDTH * 3 / 4, y, OpenGL.INNER_WIDTH / 3 / 42, ref point2, t2, ref timer2, ms);
				}

				// Team 1 ratings are computed only once, the first time the list is empty.
				if(t1v.Count == 0)
				{
					t1v.Add(0);
					t1v.Add(0);
					t1v.Add(0);
					
					//Calc Rating
					int TRBCount = 0;
				
					// Two index orders over the squad: oldIndex sorted by Timing descending and
					// oldIndex2 by Skill descending. Both start as the identity order.
					int[] oldIndex = new int[TeamManager.Instance.TeamList[t1].Players.Count];
					int[] oldIndex2 = new int[TeamManager.Instance.TeamList[t1].Players.Count];
					
					for(int i = 0; i < TeamManager.Instance.TeamList[t1].Players.Count; i++)
					{
						oldIndex[i] = i;
						oldIndex2[i] = i;
					}
				
				
                    
					// Selection-style sort: any later player with a higher value is swapped into
					// slot i. p1 and p2 then track the current best, so slot i ends up holding the
					// maximum.
					for(int i = 0; i < TeamManager.Instance.TeamList[t1].Players.Count; i++)
					{
						string p1 = TeamManager.Instance.TeamList[t1].Players[oldIndex[i]];
                        string p2 = TeamManager.Instance.TeamList[t1].Players[oldIndex2[i]];
                       
                       	for(int j = i + 1; j < TeamManager.Instance.TeamList[t1].Players.Count; j++)
						{
							string p3 = TeamManager.Instance.TeamList[t1].Players[oldIndex[j]];
							string p4 = TeamManager.Instance.TeamList[t1].Players[oldIndex2[j]];
							
							if(PlayerDescriptionManager.Instance.List[p3].Timing > PlayerDescriptionManager.Instance.List[p1].Timing)
							{
								int t = oldIndex[i];
								
								oldIndex[i] = oldIndex[j];
								oldIndex[j] = t;
								p1 = p3;
							}
							
							if(PlayerDescriptionManager.Instance.List[p4].Skill > PlayerDescriptionManager.Instance.List[p2].Skill)
							{
								int t = oldIndex2[i];
								
								oldIndex2[i] = oldIndex2[j];
								oldIndex2[j] = t;
								p2 = p4;
							}
						}
					}
					
					for(int i = 0; i < TeamManager.Instance.TeamList[t1].Players.Count; i++)
					{
						string p2 = TeamManager.Instance.TeamList[t1].Players[oldIndex2[i]];
						string p1 = TeamManager.Instance.TeamList[t1].Players[oldIndex[i]];
                        
                        
                       
						// Batting is the sum of the top five timings divided by 100 and then by 5.
						// For example, 80, 70, 60, 50 and 40 give 3.0 / 5 = 0.6, shown as "60".
						if (i < 5)
							t1v[0] += PlayerDescriptionManager.Instance.List[p1].Timing / 100.0f;
						// Bowling averages the top 4 skills in Test matches and the top 5
						// otherwise, with TRBCount holding the divisor. Fielding averages accuracy
						// over the whole squad.
						if (i < ((Parent.Mode == GameInstance.GameMode.Test) ? 4 : 5))
						{
							TRBCount++;
							t1v[1] += PlayerDescriptionManager.Instance.List[p2].Skill / 100.0f;
						}
						t1v[2] += PlayerDescriptionManager.Instance.List[p2].Accuracy / 100.0f;
					}
					
					t1v[0] /= 5.0f;
					t1v[1] /= TRBCount;
					t1v[2] /= TeamManager.Instance.TeamList[t1].Players.Count;
				}
					
				if(t2v.Count == 0)
				{
					t2v.Add(0);
					t2v.Add(0);
					t2v.Add(0);
					
					int TRBCount = 0;
				
					int[] oldIndex = new int[TeamManager.Instance.TeamList[t2].Players.Count];
					int[] oldIndex2 = new int[TeamManager.Instance.TeamList[t2].Players.Count];
		
					for(int i = 0; i < TeamManager.Instance.TeamList[t2].Players.Count; i++)
					{
							oldIndex[i] = i;
							oldIndex2[i] = i;
					}

					// Same computation for team 2. Any exception inside the loops is swallowed,
					// and the divisions below then run on whatever sums were reached.
					try
					{				
						
						for(int i = 0; i < TeamManager.Instance.TeamList[t2].Players.Count; i++)

						{
							string p1 = TeamManager.Instance.TeamList[t2].Players[oldIndex[i]];
	                        string p2 = TeamManager.Instance.TeamList[t2].Players[oldIndex2[i]];
	                       
	                       	for(int j = i + 1; j < TeamManager.Instance.TeamList[t2].Players.Count; j++)
							{
								
								string p3 = TeamManager.Instance.TeamList[t2].Players[oldIndex[j]];
								
								string p4 = TeamManager.Instance.TeamList[t2].Players[oldIndex2[j]];
								
								
								if( 
									PlayerDescriptionManager.Instance.List[p3].Timing > PlayerDescriptionManager.Instance.List[p1].Timing
								)
								{
									int tm = oldIndex[i];
									
									oldIndex[i] = oldIndex[j];
									oldIndex[j] = tm;
									p1 = p3;
								}
								
								if(
									PlayerDescriptionManager.Instance.List[p4].Skill > PlayerDescriptionManager.Instance.List[p2].Skill
								)
								{
									int tm = oldIndex2[i];
									
									oldIndex2[i] = oldIndex2[j];
									oldIndex2[j] = tm;
									p2 = p4;
								}
							}
						}
					
					
						for(int i = 0; i < TeamManager.Instance.TeamList[t2].Players.Count; i++)
						{
							string p2 = TeamManager.Instance.TeamList[t2].Players[oldIndex2[i]];
							string p1 = TeamManager.Instance.TeamList[t2].Players[oldIndex[i]];
	                        
	                        
                           
							
							if (i < 5)
								t2v[0] += PlayerDescriptionManager.Instance.List[p1].Timing / 100.0f;
							
							if (i < ((Parent.Mode == GameInstance.GameMode.Test) ? 4 : 5))
							{
							
								TRBCount++;							
								t2v[1] += PlayerDescriptionManager.Instance.List[p2].Skill / 100.0f;
							}
							
							t2v[2] += PlayerDescriptionManager.Instance.List[p2].Accuracy / 100.0f;
						}
						
						
					}
					catch(Exception)
					{
						
					}
					
					
					
					
					t2v[0] /= 5.0f;
					t2v[1] /= TRBCount;
					t2v[2] /= TeamManager.Instance.TeamList[t2].Players.Count;
				}

				
				// Builds the three sliders once, 65 pixels apart and starting at 3/4 of the height
				// minus 135. They are tinted with the flag's dominant colour and labelled with the
				// rating times 100, truncated.
				if(t1s.Count == 0)
				{
					Colour c1 = SpritesheetManager.Instance.GetSpriteSheet(@"flags").Sprites[@"flags"].Animations[TeamManager.Instance.TeamList[t1].Animation].Frames[0].DominantColour;
					Colour c2 = SpritesheetManager.Instance.GetSpriteSheet(@"flags").Sprites[@"flags"].Animations[TeamManager.Instance.TeamList[t1].Animation].Frames[0].DominantColour.Multiply(1.25f);
					
					
					
					int pad = OpenGL.INNER_HEIGHT * 3 / 4 - 95 - 40;
					Size s = font.Measure("" + (int)(t1v[0] * 100.0f));
					t1s.Add(new MenuSlider(OpenGL.INNER_WIDTH / 4 - 130, pad, OpenGL.INNER_WIDTH / 4 + 130, pad + 60, 0.0f, 1.0f, t1v[0], 0.0f, "", "" + (int)(t1v[0] * 100.0f), c1, false, false, false));
					
					pad += 65;
					t1s.Add(new MenuSlider(OpenGL.INNER_WIDTH / 4 - 130, pad, OpenGL.INNER_WIDTH / 4 + 130, pad + 60, 0.0f, 1.0f, t1v[1], 0.0f, "", "" + (int)(t1v[1] * 100.0f), c1, false, false, false));
					
					pad += 65;
					t1s.Add(new MenuSlider(OpenGL.INNER_WIDTH / 4 - 130, pad, OpenGL.INNER_WIDTH / 4 + 130, pad + 60, 0.0f, 1.0f, t1v[2], 0.0f, "", "" + (int)(t1v[2] * 100.0f), c1, false, false, false));
				}
				
				if(t2s.Count == 0)
				{
					Colour c1 = SpritesheetManager.Instance.GetSpriteSheet(@"flags").Sprites[@"flags"].Animations[TeamManager.Instance.TeamList[t2].Animation].Frames[0].DominantColour;
					Colour c2 = SpritesheetManager.Instance.GetSpriteSheet(@"flags").Sprites[@"flags"].Animations[TeamManager.Instance.TeamList[t2].Animation].Frames[0].DominantColour.Multiply(1.25f);
					
					int pad = OpenGL.INNER_HEIGHT * 3 / 4 - 95 - 40;
					t2s.Add(new MenuSlider(OpenGL.INNER_WIDTH * 3 / 4 - 130, pad, OpenGL.INNER_WIDTH * 3 / 4 + 130, pad + 60, 0.0f, 1.0f, t2v[0], 0.0f, "", "" + (int)(t2v[0] * 100.0f), c1, false, false, false));
					
					pad += 65;
					t2s.Add(new MenuSlider(OpenGL.INNER_WIDTH * 3 / 4 - 130, pad, OpenGL.INNER_WIDTH * 3 / 4 + 130, pad + 60, 0.0f, 1.0f, t2v[1], 0.0f, "", "" + (int)(t2v[1] * 100.0f), c1, false, false, false));
					
					pad += 65;
					t2s.Add(new MenuSlider(OpenGL.INNER_WIDTH * 3 / 4 - 130, pad, OpenGL.INNER_WIDTH * 3 / 4 + 130, pad + 60, 0.0f, 1.0f, t2v[2], 0.0f, "", "" + (int)(t2v[2] * 100.0f), c1, false, false, false));
				}
				
				// After both flags land, team 2's header appears and the three row labels fade in
				// with alpha time3/15.
				if(stage >= 2)
				{
					
					
					
					time3 += ms;
					if(time3 >= 15.0f)
					{
						time3 = 15.0f;
						
						if(stage == 2)
						{
							stage++;
							SDL.PlaySound("thud", 1.0f, 0, -1, 1.0f);
							OpenGL.Shake2D(30.0f, 10.0f);
						}
					}
					
					
					OpenGL.SetColour(Color.White, false);
					
					string init = t2;
					
					if(init.Split(' ').Length > 2)
					{
						init = "";
						for(int i = 0; i < t2.Split(' ').Length; i++)
							init += char.ToUpper(t2.Split(' ')[i][0]).ToString();
					}
					
					DrawHeader(init.ToUpper(), OpenGL.INNER_WIDTH * 3 / 4 - 120, 20, OpenGL.INNER_WIDTH * 3 / 4 + 120);
					
					OpenGL.SetColour(new Colour(Color.White, time3 / 15.0f), false);
					int y = OpenGL.INNER_HEIGHT * 3 / 4 - 95 - 40;
					// Labels are centred on the middle of the screen, between the two slider
					// columns, on the same 65 pixel row spacing.
					font.Render(OpenGL.INNER_WIDTH / 2 - font.Measure("BATTING").Width / 2, (y + 20) + 15 + font.Measure("BATTING").Height / 2, "BATTING", true);
					
					y += 65;
					font.Render(OpenGL.INNER_WIDTH / 2 - font.Measure("BOWLING").Width / 2, (y + 20) + 15 + font.Measure("BOWLING").Height / 2, "BOWLING", true);
					
					y += 65;
					font.Render(OpenGL.INNER_WIDTH / 2 - font.Measure("FIELDING").Width / 2, (y + 20) + 15 + font.Measure("FIELDING").Height / 2, "FIELDING", true);
					
					OpenGL.SetColour(Color.White, false);
				}

				if(stage >= 3)
				{
					
					
					time4 += ms;
					
					if(time4 >= 15.0f)
					{
						time4 = 15.0f;
						
						if(stage == 3)
						{
							stage++;
							SDL.PlaySound("thud", 1.0f, 0, -1, 1.0f);
							OpenGL.Shake2D(30.0f, 10.0f);
						}
					}

					// Team 1's sliders slide in from x = -310 to INNER_WIDTH/4 - 130 and keep a
					// width of 260. With INNER_WIDTH 800 the target is 70, so at time4 = 7.5 x is
					// -310 + 380*0.5 = -120.
					int prey = -310;
					int prex = OpenGL.INNER_WIDTH / 4 - 130;
					
					int y = (int)(prey + (prex - prey) * time4 / 15.0f);
					
					for(int i = 0; i < t1s.Count; i++)
					{
						t1s[i].X1 = y;
						t1s[i].X2 = y + 260;
						
						t1s[i].Draw(-1, ms, false);
					}
				}
				
				if(stage >= 4)
				{
					
					
					time5 += ms;
					
					if(time5 >= 15.0f)
					{
						time5 = 15.0f;
						
						if(stage == 4)
						{
							stage++;
							SDL.PlaySound("thud", 1.0f, 0, -1, 1.0f);
							OpenGL.Shake2D(30.0f, 10.0f);
						}
					}
					
					// Team 2's sliders slide in from beyond the right edge to INNER_WIDTH*3/4 -
					// 130.
					int prey =  OpenGL.INNER_WIDTH +50;
					int prex = OpenGL.INNER_WIDTH * 3 / 4 - 130;
					
					int y = (int)(prey + (prex - prey) * time5 / 15.0f);
					
					
					for(int i = 0; i < t2s.Count; i++)
					{
						t2s[i].X1 = y;
						t2s[i].X2 = y + 260;
						
						t2s[i].Draw(-1, ms, false);
					}
					
				}
				
				OpenGL.PopMatrix();
			}
			else
			{
					// Static layout: both flags at size 3 near the top, with each squad listed in
					// its own column.
					string t1 = Parent.BattingTeam;
					string t2 = Parent.BowlingTeam;
					
					RenderFlag(OpenGL.INNER_WIDTH / 4, 75.0f, 3, ref point1, t1, ref timer1, ms);

					RenderFlag(OpenGL.INNER_WIDTH * 3 / 4, 75.0f, 3, ref point2, t2, ref timer2, ms);
					
					
					// Splits the height from 150 to INNER_HEIGHT - 10 into 11 rows. For example,
					// with height 480, h2 = 330/11 = 30.
					int h2 = (OpenGL.INNER_HEIGHT - 10 - 140) / 11;
					int _X;
					int X;
					
					_X = 0;
					X = 0;
					// Team 2 is indexed with team 1's player index, so team 2 must have at least
					// as many players as team 1.
					for(int i = 0; i < TeamManager.Instance.TeamList[t1].Players.Count; i++)
					{
						string[] split = TeamManager.Instance.TeamList[t1].Players[i].Split(' ');
						
						string s = "";
						
						// Multi-word names keep only the first letter of the first word, so "First
						// Second Third" becomes "F Second Third".
						if(split.Length > 1)
						{
							s += split[0][0];
							
							for(int j = 1; j < split.Length; j++)
								s += " " + split[j];
						}
						else
							s = TeamManager.Instance.TeamList[t1].Players[i];

						
						split = TeamManager.Instance.TeamList[t2].Players[i].Split(' ');
						
						string ss = "";
						
						if(split.Length > 1)
						{
							ss += split[0][0];
							
							for(int j = 1; j < split.Length; j++)
								ss += " " + split[j];
						}
						else
							ss = TeamManager.Instance.TeamList[t2].Players[i];
						
						Size S0 = font.Measure(s);
						if(S0.Width > _X)
							_X = S0.Width;
						
						S0 = font.Measure(ss);
						if(S0.Width > X)
							X = S0.Width;
					}
					
					// Both columns share one width: the widest shortened name from either team
					// plus 50, with 10 more of window padding on each side.
					int W = Math.Max(_X, X) + 50;
					
					OpenGL.SetColour(Color.White, false);
					UICore.DrawWindow(OpenGL.INNER_WIDTH / 4 - W / 2 - 10, 140.0f, OpenGL.INNER_WIDTH / 4 + W / 2 + 10, OpenGL.INNER_HEIGHT - 10, null);
					OpenGL.SetColour(Color.White, false);
					UICore.DrawWindow(OpenGL.INNER_WIDTH * 3 / 4 - W / 2 - 10, 140.0f, OpenGL.INNER_WIDTH * 3 / 4 + W / 2 + 10, OpenGL.INNER_HEIGHT - 10, null);
					
					OpenGL.SetColour(Color.White, false);
					
					Size size = font.Measure("P");
					
					
					
					for(int i = 0; i < TeamManager.Instance.TeamList[t1].Players.Count; i++)
					{
						string[] split = TeamManager.Instance.TeamList[t1].Players[i].Split(' ');
						
						string s = "";
						
						if(split.Length > 1)
						{
							s += split[0][0];
							
							for(int j = 1; j < split.Length; j++)
								s += " " + split[j];
						}
						else
							s = TeamManager.Instance.TeamList[t1].Players[i];

						
						split = TeamManager.Instance.TeamList[t2].Players[i].Split(' ');
						
						string ss = "";
						
						if(split.Length > 1)
						{
							ss += split[0][0];
							
							for(int j = 1; j < split.Length; j++)
								ss += " " + split[j];
						}
						else
							ss = TeamManager.Instance.TeamList[t2].Players[i];
					
						
						
						
						// Each name sits in its own row window, inset 5 from the column. The text
						// baseline is the row top plus the height of "P".
						UICore.DrawWindow(OpenGL.INNER_WIDTH / 4 - W / 2 - 10 + 5, 150 + i * h2 - 2, OpenGL.INNER_WIDTH / 4 + W / 2 + 10 - 5, 150 + i * h2 + size.Height + 2, null);
						OpenGL.SetColour(Color.White, false);
						Theme.DefaultFont.Render(OpenGL.INNER_WIDTH / 4 - font.Measure(s).Width / 2, 150 + i * h2 + size.Height, s, false);
					
						OpenGL.SetColour(Color.White, false);
						UICore.DrawWindow(OpenGL.INNER_WIDTH * 3 / 4 - W / 2 - 10 + 5, 150 + i * h2 - 2, OpenGL.INNER_WIDTH * 3 / 4 + W / 2 + 10 - 5, 150 + i * h2 + size.Height + 2, null);
						OpenGL.SetColour(Color.White, false);
						
						Theme.DefaultFont.Render(OpenGL.INNER_WIDTH * 3 / 4 - font.Measure(ss).Width / 2, 150 + i * h2 + size.Height, ss, false);
						
						OpenGL.SetColour(Color.White, false);
					}
				
			}
			
			OpenGL.SetColour(Color.White, false);
			RenderCursor();
			
			// The fade-in is processed last so that it covers everything drawn this frame.
			ProcessFadeIn();
		}
	}
}
