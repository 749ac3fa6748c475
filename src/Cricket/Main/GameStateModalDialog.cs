/*
 * Shows a modal message box that either waits for a yes/no answer or, without options, closes on a
 * click, quick simulation or timeout. Show registers a per-frame closure with Game.AddModal that
 * draws, reads input and updates input and graphics; both that closure and ProcessInput unregister
 * it through the stored action before running callback. Show raises the static Showing flag and
 * the parent's inModal flag, and only the closure's close branch lowers them. selected holds the
 * answer, and CloseFunc runs when a box without options is dismissed through ProcessInput.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Utility.Input;
using Utility.Graphics;
using Resources.Models;
using Resources.Sprites;
using Cricket.Main.UI;
using Resources.Fonts;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateModalDialog : GameStateMenu
	{
		/// <summary>
		/// Shared by all instances: true from Show until the closure's close branch runs.
		/// </summary>
		public static bool Showing;

		private string message;
		private string title;
		public bool selected;
		private bool running = true;
		/// <summary>
		/// Start of the 5-second auto-close for boxes without options; reset in the constructor but
		/// not in Show.
		/// </summary>
		private DateTime time = DateTime.Now;
		private bool options;
		/// <summary>
		/// When true, Render draws the background itself; when false, ProcessVisual first draws the
		/// parent's display underneath.
		/// </summary>
		private bool overlay = true;
		public delegate void OnClose();
		public OnClose CloseFunc;
		public Action callback;
		/// <summary>
		/// Handle returned by Game.AddModal in Show, used to remove that same closure later.
		/// </summary>
		public Action action;

		public GameStateModalDialog(string _title, string _message, bool _options, bool _overlay = true)
		{
			enterAnimate = false; 
			overlay = _overlay;
			time = DateTime.Now;
			options = _options;
			title = _title;
			message = _message;	
			CreateMenu();
			firstRun = true;
		}
		
		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<MenuOption>();
				
			if (options)
			{
				// Wraps to INNER_WIDTH, as Render does, so the buttons line up with the text.
				List <string> ary = UICore.Split(message, OpenGL.INNER_WIDTH - 100);
				
				int totHeight = 0;
				
				for (int i = 0; i < ary.Count; i++) 
				{
					Size s = Theme.DefaultFont.Measure(ary[i]);
					totHeight += s.Height + 2;
				}	
				
				// Puts the buttons under the text: the block is centred 30 pixels above screen
				// centre, so its bottom is INNER_HEIGHT/2 - 30 + totHeight/2, and the buttons
				// start 10 pixels below that.
				int Y = OpenGL.INNER_HEIGHT / 2 + totHeight / 2 + 10 - 30;
				int sum = (UICore.BUTTON_WIDTH * 2 + UICore.BUTTON_PADDING) / 2;
				
				int X = OpenGL.INNER_WIDTH / 2 - sum;

				_option.Add(new MenuOption(X, Y, X + UICore.BUTTON_WIDTH, Y + UICore.BUTTON_HEIGHT, "YES", 0));
				X += UICore.BUTTON_WIDTH + UICore.BUTTON_PADDING;
				_option.Add(new MenuOption(X, Y, X + UICore.BUTTON_WIDTH, Y + UICore.BUTTON_HEIGHT, "NO", 1));
			}
		}
		
		public override void ProcessInput(float ms)
		{
			if (firstRun)
			{
				if (options)
				{
					SDL.PlaySound("prompt");
				}
				
				firstRun = false; 
			}
			
			UpdateOptionIndex();
			UpdateOptionIndexByKey();
			
			// Without options, any click, fresh Enter press or quick simulation closes the box
			// even with nothing highlighted; with options, the click or Enter must land on a
			// button.
			if (((SDL.LeftButton && (_index != -1 || !options)) || (Parent != null && Parent.QuickSim && !options) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER) && (_index != -1 || !options))))
			{
				SDL.Clear();
				
				switch (_index)
				{
					case 0:
						selected = true;
						running = false;
						
						if (callback != null)
						{
							// The closure is removed only while the parent is marked as in a
							// modal, which Show sets.
							if (Parent.inModal)
							{
								Game.RemoveModal(action);
							}
							
							callback();
						}
						
						return;
					case 1:
						selected = false;
						running = false;
					
						if (callback != null)
						{
							if (Parent.inModal)
							{
								Game.RemoveModal(action);
							}
							
							callback();
						}
						
						return;
					// Reached when no button is highlighted, as with a box that has no options.
					default:
						running = false;
						
						if (CloseFunc != null) 
						{
							CloseFunc();
						}
					
						return;
				}
			}
		}
		
		public override void ProcessVisual(float ms, float ms2)
		{
			// Child instances and quick simulations draw the simulation scene instead of the
			// dialog.
			if (IsChildInstance())
			{
				OpenGL.PushState(Parent.simulation);
				Parent.simulation.Render(ms);
				OpenGL.PopState();
				return;
			}

			if (Parent.QuickSim)
			{
				OpenGL.PushState(Parent.simulation);
				Parent.simulation.Render(ms);
				OpenGL.PopState();
				return;
			}

			if (!overlay && Parent != null)
			{
				Parent.Display(ms, false);
			}
			
			Render(ms);
		}

		public void ProcessVisualWithoutOverlay(float ms, float ms2)
		{
			Render(ms);
		}

		public void Render(float ms)
		{
			// Pushes its own state but does not pop it; the closure in Show pops it after drawing.
			OpenGL.Init2D();
			OpenGL.PushState(this);

			if (overlay) 
			{
				BackgroundManager.Instance.Draw(this);			
			}

			// Modal box graphics
			OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, Theme.Darkest);

			if (!String.IsNullOrEmpty(title))
			{
				UIHeaderManager.Instance.ShowHeader(title, true);
			}
			
			Font f = Theme.DefaultFont;
			
			List <string> ary = UICore.Split(message, OpenGL.INNER_WIDTH - 100);
			
			int max = 0;
			int totHeight = 0;
			
			for (int i = 0; i < ary.Count; i++) 
			{
				Size s = f.Measure(ary[i]);
				
				if (s.Width > max) 
				{
					max = s.Width;
				}
				
				totHeight += s.Height + 2;
			}	
			
			Size size = f.Measure(message);
			
			UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - max / 2 - 15, OpenGL.INNER_HEIGHT / 2 - 30 - totHeight / 2 - 5, OpenGL.INNER_WIDTH / 2 + max / 2 + 15, OpenGL.INNER_HEIGHT / 2 - 30 + totHeight / 2 + 5);
			
			OpenGL.SetColour(Color.White);
			int yy = -totHeight/2;
			
			for (int i = 0; i < ary.Count; i++) 
			{
				size = f.Measure(ary[i]);
				
				f.Render(OpenGL.INNER_WIDTH / 2 - size.Width / 2, OpenGL.INNER_HEIGHT / 2 + yy + size.Height - 30, ary[i]);
				yy += f.Measure(ary[i]).Height + 2;
			}

            firstRender = false;
            fadedIn = true;
            RenderBase(ms);
            RenderBack(ms);
			RenderCursor();
            OpenGL.Stop2D();
		}

		/// <summary>
		/// The overlay parameter shadows the field of the same name and only picks the closure's
		/// draw path; the field still decides whether Render draws the background.
		/// </summary>
		public void Show(bool overlay = false, Action callback = null)
		{
			SDL.Clear(true);
			
			this.callback = callback;
			selected = false;
			
			// During a quick simulation a box without options returns here, with no closure
			// registered and callback stored but never run.
			if (Parent != null && Parent.QuickSim && !options) 
			{
				return;
			}

			Parent.inModal = true;

			Showing = true;

			action = Game.AddModal(() =>
			{
				OpenGL.Init2D();

				// Tracks whether Render pushed a state this frame: with overlay it always runs,
				// while without it ProcessVisual skips Render for child instances and quick
				// simulations.
				bool pushed = overlay || !(IsChildInstance() || Parent.QuickSim);
				bool closed = false;

				if (!overlay)
				{
					ProcessVisual(2.0f, 2.0f);
				}
				else 
				{
					ProcessVisualWithoutOverlay(2.0f, 2.0f);
				}

				ProcessInput(2.0f);
                
				SDL.Update();
				OpenGL.Update();

				// A box without options closes 5 seconds after construction; any click closes
				// either kind, including a click that chose a button in ProcessInput this frame.
				if ((!options && DateTime.Now.Subtract(time).TotalMilliseconds > 5000) || SDL.LeftButton)
				{
					running = false;
					Parent.inModal = false;
					// On the closing frame this pop takes the place of the one below.
					if (pushed)
					{
						OpenGL.PopState();
					}
					closed = true;
					Showing = false;
					Game.RemoveModal(action);

					if (callback != null)
					{
						callback();
					}
				}

				OpenGL.Stop2D();
				if (pushed && !closed)
				{
					OpenGL.PopState();
				}
			});
		}
	}
}
