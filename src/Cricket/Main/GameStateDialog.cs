/*
 * Shows a yes/no confirmation screen with a wrapped message and two buttons, and runs a
 * caller-supplied delegate for the answer. ProcessInput picks a button by click or a fresh Enter
 * press, removes this state from the parent first if popState is set, then invokes the matching
 * delegate. Escape counts as NO. ProcessVisual lays out the message in a centred window each
 * frame.
 */
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using System;
using System.Collections.Generic;
using System.Drawing;
using Utility.Input;
using Utility.Graphics;
using Resources.Models;
using Resources.Sprites;
using Resources.Fonts;
using CricketHeroesAndroid.Resources2.Maths;
using System.Collections.Concurrent;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateDialog : GameStateMenu
	{
		public delegate void ProcessFunction();
		
		private string message;
		private string title;
		/// <summary>
		/// Slot 0 holds the yes delegate and slot 1 the no delegate; either may be null and is then
		/// skipped.
		/// </summary>
		private ProcessFunction[] function;
		public bool done;
		/// <summary>
		/// When true, answering removes this state before the delegate runs, so the delegate sees
		/// the stack without the dialog.
		/// </summary>
		private bool popState = true;
		
		public GameStateDialog(string _title, string _message, ProcessFunction _yes, ProcessFunction _no, bool _popState = true)
		{
			function = new ProcessFunction[] {_yes, _no};
			title = _title;
			message = _message;	
			CreateMenu();
			popState = _popState;
			firstRun = true;
		}
		
		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List <MenuOption>();
			
			int Y = OpenGL.INNER_HEIGHT / 2;
			// Half the width of both buttons plus the gap: with BUTTON_WIDTH 100 and
			// BUTTON_PADDING 20 this is 110, so the pair starts 110 left of centre and ends 110
			// right of it.
			int sum =(UICore.BUTTON_WIDTH * 2 + UICore.BUTTON_PADDING) / 2;
			
			int X = OpenGL.INNER_WIDTH / 2 - sum;

			_option.Add(new MenuOption(X, Y, X + UICore.BUTTON_WIDTH, Y + UICore.BUTTON_HEIGHT, "YES", 0));
			X += UICore.BUTTON_WIDTH + UICore.BUTTON_PADDING;
			_option.Add(new MenuOption(X, Y, X + UICore.BUTTON_WIDTH, Y + UICore.BUTTON_HEIGHT, "NO", 1));
		}
		
		/// <summary>
		/// Runs one frame of this screen from the caller's modal: input, then drawing.
		/// </summary>
		public void Update(float ms, float ratio)
		{
			ProcessInput(ms);
			ProcessVisual(ms, ratio);
		}

		public void ProcessNo()
		{
			if (popState) 
			{
				Parent.RemoveState();
			}
			
			if (function[1] != null) 
			{
				function[1]();
			}

		}
		
		public override void ProcessInput(float ms)
		{
			if (firstRun) 
			{
				SDL.PlaySound("prompt");
				firstRun = false;
			}
			
			UpdateOptionIndex();
			UpdateOptionIndexByKey();
			ProcessESC(true, null, () => ProcessNo());
			
			// Besides a click or a fresh Enter press (down now, not last frame) on a button, a
			// quick simulation with no tutorial entries and QuickSimEnd set also enters here; with
			// _index at -1 neither case runs.
			if ((SDL.LeftButton && _index != -1) || (Game.Tutorial.Count == 0 && Parent.QuickSim && Parent.QuickSimEnd != -1.0f) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER) && _index != -1))
			{
				SDL.Clear();

				switch (_index)
				{
					case 0:
						
						if (popState) 
						{
							Parent.RemoveState();
						}
						
						if (function[0] != null) 
						{
							function[0]();
						}
						
						done = true;
						return;
					case 1:
						ProcessNo();
						return;
				}
			}
		}
		
		public override void ProcessVisual(float ms, float ms2)
		{
			BackgroundManager.Instance.Draw(this);			
			
			// Modal box graphics
			OpenGL.DrawBox(0, 0, OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT, Theme.Darkest);
			UIHeaderManager.Instance.ShowHeader(title, true);
			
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
			
			// Sized to the widest line plus 15 pixels each side and centred 30 pixels above screen
			// centre; two 20-pixel lines give totHeight 44 and a window 54 high.
			UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - max / 2 - 15, OpenGL.INNER_HEIGHT / 2 - 30 - totHeight / 2 - 5, OpenGL.INNER_WIDTH / 2 + max / 2 + 15, OpenGL.INNER_HEIGHT / 2 - 30 + totHeight / 2 + 5);
			
			OpenGL.SetColour(Color.White);
			int yy = -totHeight/2;
			
			for (int i = 0; i < ary.Count; i++) 
			{
				size = f.Measure(ary[i]);
				
				f.Render(OpenGL.INNER_WIDTH / 2 - size.Width / 2, OpenGL.INNER_HEIGHT / 2 + yy + size.Height - 30, ary[i]);
				yy += f.Measure(ary[i]).Height + 2;
			}
				
			RenderBase(ms);
			RenderBack(ms);
			ShowBackButton();
			ProcessFadeIn();
			RenderCursor();
		}
	}
}
