/*
 * Shows a titled one-line message in a centred window and dismisses it on a click, after 10
 * seconds, or at once in a quick simulation. Dismissal pops this state, or, when a follow-up state
 * was given, clears the parent's stack and pushes that state with the same parent. Drawing defers
 * to the simulation render or is skipped when the base-class checks say so.
 */
using System;
using System.Drawing;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateMessage : GameStateMenu
	{
		private string title;
		private string message;
		private GameState state;
		/// <summary>
		/// Set at construction, so the 10-second timeout counts from when the object was made, not
		/// from the first frame shown.
		/// </summary>
		public DateTime start = DateTime.Now;
		
		public GameStateMessage(string _title, string _message, GameState _state = null)
		{
			title = _title;
			message = _message;
			
			state = _state;
		}
		
		/// <summary>
		/// Runs one frame of this screen from the caller's modal: input, then drawing.
		/// </summary>
		public void Update(float ms, float ratio)
		{
			ProcessInput(ms);
			ProcessVisual(ms, ratio);
		}

		public override void ProcessInput(float ms)
		{
			if (SDL.LeftButton || (DateTime.Now - start).TotalSeconds >= 10 || Parent.quickSim)
			{
				SDL.Clear();
				
				if (state == null) 
				{
					Parent.State.Pop();
				}
				else 
				{
					// The follow-up state takes this state's parent before being pushed, and
					// becomes the only state on the stack.
					state.Parent = Parent;
					
					Parent.State.Clear();
					Parent.State.Push(state);
				}
			}
		}
		
		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateSimulated())
			{
				OpenGL.PushState(Parent.simulation);
				Parent.simulation.Render(ms);
				OpenGL.PopState();
				return;
			}

			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}

			BackgroundManager.Instance.Draw(this);			
			
			// Modal box graphics
			OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, Theme.Darkest);
			UIHeaderManager.Instance.ShowHeader(title, true);
			
			Font f = Theme.DefaultFont;
			
			Size size = f.Measure(message);

			UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - size.Width / 2 - 15, OpenGL.INNER_HEIGHT / 2 - 25, OpenGL.INNER_WIDTH / 2 + size.Width / 2 + 15, OpenGL.INNER_HEIGHT / 2 + 25);
			
			OpenGL.SetColour(System.Drawing.Color.White);
			f.Render(OpenGL.INNER_WIDTH / 2 - size.Width / 2, OpenGL.INNER_HEIGHT / 2 + size.Height / 2, message);
			
			RenderCursor();
		}
	}
}
