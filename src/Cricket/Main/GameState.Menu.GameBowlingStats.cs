using Cricket.Main.GameObject;
using Cricket.Main.UI;

using System;
using System.Collections.Generic;
using OpenGL = Utility.Graphics.OpenGL;

using SDL = Utility.Input.SDL;

namespace Cricket.Main
{
	
	[System.Serializable]
	public class GameStateGameBowlingStatsMenu : GameStateMenu
	{
		public GameStateGameBowlingStatsMenu() { firstRun = true; }

		
		public override void CreateMenu(bool onlyList = false)
		{
		
			_option = new List<MenuOption>();
			
			bool simulated = false;
			for (int i = 0; i < Parent.InningStatistics.Length; i++) if (Parent.InningStatistics[i] != null && Parent.InningStatistics[i].Simulated) {simulated = true;break;}
			
			int total = simulated ? 1 : 5;
			
			int ybase = 20 + ( OpenGL.INNER_HEIGHT - 20 )/2 - ( ( (UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * (total - 1) + UICore.BUTTON_HEIGHT)/2);
			
			
			_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "SCORECARD", 1));
			ybase += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			if (!simulated)
			{
		
				_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "OVER", 2));
				ybase += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "SPELL SUMMARY", 3));
				ybase += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "PITCH MAP", 4));
				ybase += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "BALL", 5));
			}
			
		}
		
		public override void ProcessInput(float ms)
		{
			if (firstRun) { CreateMenu(); firstRun = false; }
			
			if (!IsDone && CanInteract())
			{
				UpdateOptionIndex();
				UpdateOptionIndexByKey();
				ProcessESC();
				
				#if !SERVER
				if ((SDL.LeftButton && _index != -1 && !keyPressed) || ( SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER) ) )
				{
					SDL.Clear();
					
					switch (_index)
					{
					
						case 1:
							AnimateOut(ProcessVisual, delegate () {Parent.AddState(new GameStateBowlerScorecard(false, true, true)); });
							break;
							
						case 2:
							AnimateOut(ProcessVisual, delegate () {Parent.AddState(new GameStateDeliverySummary()); });
							break;
							
						case 3:
							AnimateOut(ProcessVisual, delegate () {Parent.AddState(new GameStateSpellSummary()); });
							break;
							
						case 4:
							AnimateOut(ProcessVisual, delegate () {Parent.AddState(new GameStatePitchMap()); });
							break;
							
						case 5:
							AnimateOut(ProcessVisual, delegate () {Parent.AddState(new GameStateBallState()); });
							break;
											
					}
				}
				#endif
			
			}
			
		}
		
		
		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid()) { Parent.SkipRender(); return; }
			
			BackgroundManager.Instance.Draw(this);
			
			UIHeaderManager.Instance.ShowHeader("BOWLING STATISTICS", true, "BACK", true, delegate() { ForceESC( ); }, null, false, null, GameState.AnimatingOut);
			RenderBase(ms);
			RenderBack(ms);
			ShowBackButton();
			RenderCursor();
			ProcessAnimation();
			
		}
		
		
	}
	
}
