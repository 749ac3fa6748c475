/*
 * Screen state that shows the current ball's condition and lets the player inspect, spin, shine or
 * ask for a replacement of it. The first ProcessInput call does one-time setup: it picks the ball
 * model, saves and zeroes the shared ball rotation, chooses a texture by game mode and builds the
 * menu. After that, ProcessInput handles menu choices and seam keys, and ProcessVisual draws the
 * damage bar and the ball every frame. The error field links the two: input sets it, visual shows
 * the matching message, and input ignores everything else until a click or key press clears it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Resources.Textures;
using Resources.Models;
using Utility.Input;
using Utility.Graphics;

using Cricket.Main.GameObject;
using Cricket.Utility.Maths;
using Cricket.Main.UI;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateBallState : GameStateMenu
	{
		private Vector3D lastPos = new Vector3D();
		private Vector3D axis = new Vector3D();
		
		private int lastX = -1;
		private int lastY = -1;
		
		public float angle;
		
		private float oldX;
		private float oldY;
		private float oldZ;
		
		private float pause;
		private int playIdx;
		private float playTime;
		
		/// <summary>
		/// Maps a screen point onto a unit vector on a hemisphere. The screen centre gives (0,0,1).
		/// The corner (0,0) gives X=-1 and Y=1; d=1.414 is clamped to 1, so Z=cos(π/2)≈0, and
		/// normalising gives about (-0.707,0.707,0).
		/// </summary>
		private void trackball_ptov(float x, float y, int width, int height, Vector3D v)
		{
			/* project x,y onto a hemisphere centered within width, height */
			v.X = (2.0f*x - width) / width;
			v.Y = (height - 2.0f*y) / height;
			float d = (float)Math.Sqrt(v.X*v.X + v.Y*v.Y);
			v.Z = (float)Math.Cos(Math.PI/2.0 * ((d < 1.0) ? d : 1.0));
			float a = 1.0F / (float)Math.Sqrt(v.X*v.X + v.Y*v.Y + v.Z*v.Z);
			v.X *= a;
			v.Y *= a;
			v.Z *= a;
		}

		/// <summary>
		/// Seeds lastPos so the next mouseMotion measures its drag from this point rather than from
		/// an older one.
		/// </summary>
		private void resetMotion(float x, float y)
		{
			Vector3D v = new Vector3D();
			trackball_ptov(x, y, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, v);
			lastPos.X = v.X;
			lastPos.Y = v.Y;
			lastPos.Z = v.Z;
		}
	
		/// <summary>
		/// Turns the trackball drag into a rotation about one snapped axis. The drag length times
		/// 90 gives degrees. Each frame, only the ball rotation component whose axis sign is
		/// nonzero changes.
		/// </summary>
		private void mouseMotion(float x, float y)
		{
			Vector3D curPos = new Vector3D();
			trackball_ptov(x, y, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, curPos);
			
			float deltaX = curPos.X - lastPos.X;
			float deltaY = curPos.Y - lastPos.Y;
			float deltaZ = curPos.Z - lastPos.Z;
		
			// lastPos is only advanced when the pointer actually moved, so small steps are not
			// lost.
			if((deltaX != 0) || (deltaY != 0) || (deltaZ != 0))
			{
				angle = 90.0f * (float)Math.Sqrt(deltaX*deltaX + deltaY*deltaY + deltaZ*deltaZ);
				
				axis.X = deltaX;
				axis.Y = deltaY;
				axis.Z = deltaZ;
				
				// Snaps the axis to the largest delta component. Ties favour X, then Y. For
				// example, the delta (0.1,-0.3,0.05) becomes (0,-1,0).
				float cache = Math.Max(Math.Abs(axis.X), Math.Max(Math.Abs(axis.Y), Math.Abs(axis.Z)));
				
				if(cache == Math.Abs(axis.X))
				{
					axis.X = Math.Sign(axis.X);
					axis.Y = 0.0f;
					axis.Z = 0.0f;
				}
				else if(cache == Math.Abs(axis.Y))
				{
					axis.X = 0.0f;
					axis.Y = Math.Sign(axis.Y);
					axis.Z = 0.0f;
				}
				else
				{
					axis.X = 0.0f;
					axis.Y = 0.0f;
					axis.Z = Math.Sign(axis.Z);
				}
				
				// Adds angle×5 degrees converted to radians. A drag length of 0.1 gives angle 9,
				// which adds 45° (≈0.785 rad), signed by the axis.
				Ball.Instance(Parent).rotation.Z += angle * Math.Sign(axis.X) * 5.0f / 360.0f * (float)Math.PI * 2.0f;
				Ball.Instance(Parent).rotation.X += angle * Math.Sign(axis.Y) * 5.0f / 360.0f * (float)Math.PI * 2.0f;
				Ball.Instance(Parent).rotation.Y += angle * Math.Sign(axis.Z) * 5.0f / 360.0f * (float)Math.PI * 2.0f;

				lastPos.X = curPos.X;
				lastPos.Y = curPos.Y;
				lastPos.Z = curPos.Z;
			}
		}
		
		#region Local Vars
		float tolerance = 4.5f;
		float group = 2.5f;
		float scale = 1.5f;
		int offset = 2;
		
		bool playBack = true;
		#endregion
		private float seamPosition;
		private float prevSeamPosition;
		private float tmp;
		private string team = "";

		/// <summary>
		/// firstRun makes the next ProcessInput call run the setup. error -1 means no umpire
		/// message is pending.
		/// </summary>
		public GameStateBallState()
		{
			enterAnimate = false;
			shouldAnimate = false;
			firstRun = true;
			
			error = -1;
			
			pulloutFromLeft = false;

			// tutorialIndex and tutorialText are paired by position, so they must stay the same
			// length.
			tutorialIndex = new List<int>(new int[] { -1 });
			tutorialText = new List<string>(
				new string[] { "You can rotate the ball by swiping left and right. Keep an eye on the shape and shine of the ball." }
			);
		}
		
		public override void CreateMenu(bool onlyList=false)
		{
			// Restores the highlighted entry saved before the menu was rebuilt, then clears it so
			// it is applied only once.
			if(prevIndex != -1)
			{
				_index = prevIndex;
				prevIndex = -1;
			}

			_pullout = new List<MenuOption>();
			// True only when InningNumber lies inside the statistics array and that inning exists.
			// The CHANGE and SHINE handlers index that entry directly.
			bool readyToBowl = Parent.InningNumber < Parent.InningStatistics.Length && Parent.InningStatistics[Parent.InningNumber] != null;
			int yy = 0;

			_pullout.Add(new MenuOption(0,
					yy,
					UI.UICore.BUTTON_WIDTH,
					yy + UI.UICore.BUTTON_HEIGHT,
					"CHANGE", 1,
					(Parent.IsCareer || TeamManager.Instance.IsCPUBowling(Parent) || (!TeamManager.Instance.IsCPUBatting(Parent)) || !readyToBowl)
					));
			yy += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
			
			_pullout.Add(new MenuOption(0,
				yy,
				UI.UICore.BUTTON_WIDTH,
				yy + UI.UICore.BUTTON_HEIGHT,
				"SHINE", 2,
				(Parent.IsCareer && (!Parent.ShouldBowl)) || (TeamManager.Instance.IsCPUBowling(Parent) ||  (!TeamManager.Instance.IsCPUBatting(Parent)) || !readyToBowl)
			));
			yy += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
			
			_option = new List<MenuOption>();
			
			// Centres the options horizontally using a total width of n×100+(n-1)×5. For 3 options
			// that is 310, so xx starts at W/2-155. With the list empty here, the loop does not
			// run.
			int size = ((_option.Count - 1) * 100 + 100) + ((_option.Count - 1) * 5);
			int xx = OpenGL.INNER_WIDTH / 2 - size / 2;
			
			for(int i = 0; i < _option.Count; ++i)
			{
				_option[i].X1 = xx;
				_option[i].X2 = xx + 100;
				
				xx += 100 + 5;
			}
		}
		
		private AnimatedModel _model = null;
		private bool dragging = false;
		
		
		public override void ProcessInput(float ms)
		{
			if(firstRun)
			{
				firstRun = false;
			
				int inning = -1;
				
				// Finds the latest inning that has statistics by scanning from the end.
				for(int i = Parent.InningStatistics.Length - 1; i >= 0; --i)
				{
					if(Parent.InningStatistics[i] != null)
					{
						inning = i;
						break;
					}
				}
				
				if(Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Split)
				{
					// In limited-overs modes, the two ball models alternate with the parity of the
					// over count: even uses _Model and odd uses _Model2.
					_model = Parent.InningStatistics[inning].Over.Count % 2 == 0 ? Ball.Instance(Parent)._Model : Ball.Instance(Parent)._Model2;
				}
				else
				{
					_model = Ball.Instance(Parent)._Model;
				}
				
				// The live ball rotation is saved and then zeroed so the inspection view starts
				// square. Index 0 later writes the saved values back.
				oldX = Ball.Instance(Parent).rotation.X;
				oldY = Ball.Instance(Parent).rotation.Y;
				oldZ = Ball.Instance(Parent).rotation.Z;
				
				Ball.Instance(Parent).rotation.X = 0.0f;
				Ball.Instance(Parent).rotation.Y = 0.0f;
				Ball.Instance(Parent).rotation.Z = 0.0f;

				if(Parent.Mode == GameInstance.GameMode.T20 || Parent.Mode == GameInstance.GameMode.Beach || Parent.Mode == GameInstance.GameMode.HongKongSixes)
				{
					_model.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "slog_ball_texture.bmp", true);
				}
				else if(Parent.Mode == GameInstance.GameMode.Test)
				{
					// Test matches use a different texture when StartTime is above 1400.
					if(Parent.StartTime > 1400)
					{
						_model.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "dn_test_ball_texture.bmp", true);
					}
					else
					{
						_model.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "test_ball_texture.bmp", true);
					}
				}
				else
				{
					_model.Texture = TextureManager.Instance.GetTexture("textures" + Game.PATH_SEPARATOR + "odi_ball_texture.bmp", true);
				}

				CreateMenu();
			}
			
			// While a message is showing, all other input is swallowed. Only a click or key press
			// dismisses it.
			if(error != -1)
			{
				if(SDL.LeftButton || SDL.KeyPressed)
				{
					error = -1;
					
					SDL.Clear(false, 300);
				}
				
				return;
			}
			
			UpdateOptionIndex();
			
			UpdateOptionIndexByKey();
				
			ProcessESC();
			
			// Enter counts only on the frame it goes down, because OldKey is checked, so holding
			// it does not repeat the action.
			if((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
			{
				SDL.Clear(false, 300);
				
				playBack = true;
				playIdx = 0;
				playTime = 0.0f;
				
				switch(_index)
				{
					case 0:
					{
						// Puts back the rotation saved during setup before leaving, so the match
						// continues with the ball as it was.
						Ball.Instance(Parent).rotation.X = oldX;
						Ball.Instance(Parent).rotation.Y = oldY;
						Ball.Instance(Parent).rotation.Z = oldZ;
						
						Parent.RemoveState();
						
						return;
					}
					
					case 1:
					{
						// If the ball's out-of-shape measure for this over exceeds 0.2, it is
						// fixed to 0.2 and message 0 (new ball) is shown. Otherwise message 1 is
						// shown.
						if(Ball.Instance(Parent).GetOutside(Parent.InningStatistics[Parent.InningNumber].Over.Count, Parent.Mode) > 0.2f)
						{
							error = 0;
							
							Ball.Instance(Parent).Fix(Parent.InningStatistics[Parent.InningNumber].Over.Count, Parent.Mode, 0.2f);
						}
						else
						{
							error = 1;
						}
						break;
					}
					
					case 2:
					{
						// The target lies far along -Y, the same side as the (0,-7,0) point passed
						// first to LookAt, so the shine goes to the vertex nearest that side.
						Vector3D target = new Vector3D(0, -1000, 0);
							
						int idx = Ball.Instance(Parent).FindClosestVertex(target, Parent.InningStatistics[Parent.InningNumber].Over.Count, Parent.Mode);
						Ball.Instance(Parent).Shine(idx, 1.0f, Parent.InningStatistics[Parent.InningNumber].Over.Count, Parent.Mode, Parent);
						break;
					}
				}
			}

			SDL.powerStatus = 4;
			if(SDL.Key(OptionsManager.Instance.KeyA))
			{
				prevSeamPosition = seamPosition;
				// seamPosition is used as degrees in ProcessVisual. At ms=16 and power=32, this
				// adds 20 degrees per frame, or 60 on a touchscreen.
				seamPosition += 1.25f * ms * SDL.power / 32.0f * (SDL.UseTouchscreen ? 3 : 1);
			}
			
			if(SDL.Key(OptionsManager.Instance.KeyD))
			{
				prevSeamPosition = seamPosition;
				seamPosition -= 1.25f * ms * SDL.power / 32.0f * (SDL.UseTouchscreen ? 3 : 1);
			}
		}
		/// <summary>
		/// Flips the side menu between animating in and animating out, depending on whether it is
		/// currently shown.
		/// </summary>
		public void TogglePullout()
		{
			if(showPullout)
			{
				AnimateOutPullout();
				return;
			}

			AnimateInPullout();
		}
		
		private float ex = 0.0f, ey = -1.0f;
		private float ez = 10.0f;
		
		private int fidx = -1;
		private int iIdx = -1;
		private int iIdx2 = -1;
		private int iIdx3 = -1;

		public override void ProcessVisual(float ms, float ms2)
		{
			if(IsStateInvalid())
			{
				Parent.SkipRender();
				
				return;
			}
			
			if(fadedOut)
			{
				return;
			}
			
			// When another state is on top of the stack, only a progress display is drawn.
			if(Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateBallState))
			{
				UI.UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim);
				return;
			}
			
			BackgroundManager.Instance.Draw(this, true);
			
			string team = Parent.BowlingTeam;
			global::Resources.Fonts.Font font = UI.Theme.DefaultFont;
			
			UI.UIHeaderManager.Instance.ShowHeader("BALL CONDITION", true, "BACK", true, new Action(
				delegate
				{
					ForceESC();
				}
			), showPullout ? "Hide" : "Menu", true, new System.Action(
				delegate
				{
					TogglePullout();
				}
			), AnimatingOut);
			
			
			Team t = TeamManager.Instance.TeamList[team];
			int inning = -1;
			
			for(int i = Parent.InningStatistics.Length - 1; i >= 0; --i)
			{
				if(Parent.InningStatistics[i] != null)
				{
					inning = i;
					break;
				}
			}
			
			Colour c = new Colour(0.05f, 0.31f, 0.38f, 0.6f);
			// GetDamage is scaled by 1000 and truncated, and the label shows that result as a
			// percentage.
			int damage = (int)(Ball.Instance(Parent).GetDamage(Parent.InningStatistics[inning].Over.Count, Parent.Mode, Parent) * 1000);
			
			string workLabel = damage.ToString() + "% DAMAGE";
			Size workSize = font.Measure(workLabel);
			
			UI.UICore.DrawWindow(50, 55, OpenGL.INNER_WIDTH - 50, 105);
			
			// The fill spans damage% of the inner width W-110, which is the space between the
			// frame's 5-pixel insets. With W=1024 and damage 25, the fill is 228 pixels wide,
			// starting at x=55.
			int cacheSize = (int)((float)damage / 100.0f * (OpenGL.INNER_WIDTH - 100 - 10));
			
			// Skipped at zero damage so that no empty window is drawn.
			if(cacheSize > 0)
			{
				UI.UICore.DrawWindow(55, 60, 55 + cacheSize, 100);
			}
			
			UI.Theme.DefaultFont.Render(OpenGL.INNER_WIDTH / 2 - workSize.Width / 2, 80 + workSize.Height / 2, workLabel);
			
			OpenGL.SetColour(Color.White);
			OpenGL.Init3D(60, 1.0f, 10000.0f, false);
			
			Parent.LookAt(0.0f, -7.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 1.0f);
			
			Ball.Instance(Parent).rotation.X += 50.0f / 360.0f * (float)Math.PI * 2.0f;
			Ball.Instance(Parent).rotation.Z += seamPosition / 360.0f * (float)Math.PI * 2.0f;
			
			Texture cacheTexture = _model.Texture;
			
			_model.Render3D(Parent,
							Ball.Instance(Parent).rotation,
							Vector3D.Zero,
							"base",
							0, false);
			
			Ball.Instance(Parent).rotation.Z -= seamPosition / 360.0f * (float)Math.PI * 2.0f;
			Ball.Instance(Parent).rotation.X -= 50.0f / 360.0f * (float)Math.PI * 2.0f;
			
			// Restores the texture that was cached before Render3D, so the setup choice persists
			// across frames.
			_model.Texture = cacheTexture;
			
			Ball.Instance(Parent).Cache1 = 10000;
			Ball.Instance(Parent).Cache2 = 10000;
			Ball.Instance(Parent).Cache3 = 10000;
			Ball.Instance(Parent).Cache4 = 10000;
			
			OpenGL.Stop3D();
			
			// Shows the outcome that ProcessInput stored after the CHANGE option. The message
			// stays until input clears error.
			if(error != -1)
			{
				switch(error)
				{
					case 0:
						workLabel = "The umpire has decided that the ball has lost its shape. A new ball has been issued.";
						UI.UICore.ShowMessage(workLabel, Color.White, false, true);
						break;
					
					case 1:
						workLabel = "The umpire has decided that the ball has not lost its shape.";
						UI.UICore.ShowMessage(workLabel, Color.White, false, true);
						break;
				}
			}
			
			ShowBackButton();
			
			RenderCursor();
			RenderBase(ms);
			
			RenderBack(ms);
			
			ProcessFadeIn();
			
			ProcessTutorials();
		}
	}
}
