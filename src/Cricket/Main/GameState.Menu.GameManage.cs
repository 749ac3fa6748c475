using Cricket.Main.GameObject;
using Cricket.Main.UI;

using System;
using System.Collections.Generic;

using SDL = Utility.Input.SDL;
using OpenGL = Utility.Graphics.OpenGL;

namespace Cricket.Main
{
	
	[System.Serializable]
	public class GameStateGameManageMenu : GameStateMenu
	{
		public GameStateGameManageMenu() { firstRun = true; }
		public static int NumberOfOptions(GameInstance Parent)
		{
			bool performedBowlingActions = true;
			if (Parent.IsCareer)
			{
				PlayerDescription player = PlayerDescriptionManager.Instance.List[Parent.FindCareerPlayer()];
				if (!player.IsCaptain) performedBowlingActions = false;
			}
			if (!performedBowlingActions) return 0;

			int total = 0;
			if ( (Parent.IsCareer && performedBowlingActions ) || (!Parent.IsCareer && !TeamManager.Instance.IsCPUBowling(Parent)) )
			{
				if (Parent.IsInningValid(Parent.InningNumber))
					total ++;
			}
			
			if (Parent.Mode == GameInstance.GameMode.OneDay)
			{
				if (!TeamManager.Instance.IsCPUBatting(Parent))
				if (Parent.CanTakeBattingPowerplay()) 
					total ++;
				
				if (!TeamManager.Instance.IsCPUBowling(Parent))
				if (Parent.CanTakeBowlingPowerplay()) 
					total ++;
			}
			
			if (Parent.Mode == GameInstance.GameMode.Test)
			{
				if (!TeamManager.Instance.IsCPUBatting(Parent))
				{
					total ++;
					if (Parent.InningNumber == 3) total ++;
				}
				if (!TeamManager.Instance.IsCPUBowling(Parent))
				if (Parent.CanTakeNewBall()) 
					total ++;
			}
			
			return total;
		}
		
		public override void CreateMenu(bool onlyList = false)
		{
			
			_option = new List<MenuOption>();
			
			int ybase = 20 + (OpenGL.INNER_HEIGHT - 20)/2 - ( ( (UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * (NumberOfOptions(Parent) - 1) + UICore.BUTTON_HEIGHT)/2);
			bool performedBowlingActions = true;
			if (Parent.IsCareer)
			{
				PlayerDescription player = PlayerDescriptionManager.Instance.List[Parent.FindCareerPlayer()];
				if (!player.IsCaptain) performedBowlingActions = false;
			}
			
			if (performedBowlingActions)
			{
				if ( (Parent.IsCareer && performedBowlingActions ) || (!Parent.IsCareer && !TeamManager.Instance.IsCPUBowling(Parent)) )
				if (Parent.IsInningValid(Parent.InningNumber))
				{
					_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "FIELD SETTING", 1));
					ybase += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				}
			
				if (Parent.Mode == GameInstance.GameMode.OneDay)
				{
					if (!TeamManager.Instance.IsCPUBatting(Parent))
					if (Parent.CanTakeBattingPowerplay()) 
					{
						_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "TAKE BATTING PP", 2));
						ybase += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
					}
				
					if (!TeamManager.Instance.IsCPUBowling(Parent))
					if (Parent.CanTakeBowlingPowerplay()) 
					{
						_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "TAKE BOWLING PP", 3));
						ybase += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
					}
				}
				
				if (Parent.Mode == GameInstance.GameMode.Test)
				{
					if (!TeamManager.Instance.IsCPUBatting(Parent))
					{
						_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "DECLARE", 4));
						ybase += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
						if (Parent.InningNumber == 3)
						{
							_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "OFFER DRAW", 5));
							ybase += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
						}
					}
					if (!TeamManager.Instance.IsCPUBowling(Parent))
					if (Parent.CanTakeNewBall()) 
					{
						_option.Add(new MenuOption(OpenGL.INNER_WIDTH/2 - UICore.BUTTON_WIDTH/2, ybase, OpenGL.INNER_WIDTH/2 + UICore.BUTTON_WIDTH/2, ybase + UICore.BUTTON_HEIGHT, "TAKE NEW BALL", 6));
						ybase += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
					}
				}
			}
			
		}
		
		public override void ProcessInput(float ms)
		{
			if (firstRun) { firstRun = false; CreateMenu(); }
			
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
							AnimateOut(ProcessVisual, delegate () {
								Parent.AddState(new GameStateFieldEditor());
							});
							break;
						
						
						case 2:
							Parent.NextBattingPowerplay();
							CreateMenu(false);
							break;
						case 3:
							Parent.NextBowlingPowerplay();
							CreateMenu(false);
							break;
						case 4:
							Parent.Declare();
							CreateMenu(false);
							break;
							
						case 5:
							if (Parent.WillTakeDraw())
							{
								Game.AddToast(TeamManager.Instance.CPUTeam(Parent) + " has accepted the draw.");
								GameState endOfMatch = new GameStateEndOfMatch();
								endOfMatch.Parent = Parent;
								Parent.RemoveAllStates();
								Parent.State.Push(endOfMatch);
								Parent.DeclinedDraw = false;
							}
							else
							{
								Parent.DeclinedDraw = true;
							}
							CreateMenu(false);
							break;
								
						case 6:
							Parent.TakeNewBall();
							CreateMenu(false);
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
			
			UIHeaderManager.Instance.ShowHeader("MANAGEMENT OPTIONS", true, "BACK", true, delegate() { ForceESC( ); }, null, false, null, GameState.AnimatingOut);
			RenderBase(ms);
			RenderBack(ms);
			ShowBackButton();
			RenderCursor();
			ProcessAnimation();
			
		}
		
		
	}
	
}
