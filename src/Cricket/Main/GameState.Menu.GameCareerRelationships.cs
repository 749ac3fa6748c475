using Cricket.Main.GameObject;
using Cricket.Main.UI;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using SDL = Utility.Input.SDL;
using OpenGL = Utility.Graphics.OpenGL;

namespace Cricket.Main
{
	
	[System.Serializable]
	public class GameStateGameCareerRelationshipsMenu : GameStateMenu
	{
		
		private string[] REL_LEVEL = {"BAD", "POOR", "OK", "GOOD", "GREAT"};
		private int skill;
		private PlayerDescription pd;
		private string player;
		
		public GameStateGameCareerRelationshipsMenu() { enterAnimate = false; shouldAnimate = false; firstRun = true; }
		
		public override void CreateMenu(bool onlyList = false)
		{
			tutorialIndex = new List<int> { -1 };
			tutorialText = new List<string> { 
				"Your relationships play a big part in your success. Every relationship has a different effect on your abilities."
			}; 
		
			_option = new List<MenuOption>();
			
			int ybase = 70;
			int xbase = 15;
			
			int padding = OpenGL.INNER_WIDTH/2;
			
			int player_pad = OpenGL.INNER_WIDTH - 5 - 10 - (padding + 10);
			
			foreach (string key in pd.Relationship.Keys)
			{
				AddContentButton(xbase, ybase, xbase + player_pad, ybase + UICore.ROW_HEIGHT, key, REL_LEVEL[Math.Max(0, Math.Min(REL_LEVEL.Length - 1, REL_LEVEL.Length/2 + (int)(pd.Relationship[key]/25f*2)))], null, 9000, null);
				
				PlayerDescription pl = (PlayerDescriptionManager.Instance.List.ContainsKey(key) ? PlayerDescriptionManager.Instance.List[key] : null);
				
				string desc = "";
				if (pd.Relationship[key] > 0)
				{
				
					if (pl != null && pl.OriginalTiming > 40.0f)
					{
						if (pd.OriginalTiming < pl.OriginalTiming)
							desc += (desc.Length > 0 ? " " : "") + "Boosts your batting.";
						else
							desc += (desc.Length > 0 ? " " : "") + "Boosts his batting.";
					}
					
					if (pd.OriginalSkill > 40.0f && pl != null && pl.OriginalSkill > 40.0f)
					{
						if (pd.OriginalSkill < pl.OriginalSkill)
							desc += (desc.Length > 0 ? " " : "") + "Boosts your bowling.";
						else
							desc += (desc.Length > 0 ? " " : "") + "Boosts his bowling.";
					}
					
					if (key.CompareTo("COACH") == 0)
					{
						desc += (desc.Length > 0 ? " " : "") + "Better chance of selection";
					}
				}
				else if (pd.Relationship[key] < 0)
				{
				
					if (pl != null && pl.OriginalTiming > 40.0f)
					{
						if (pd.OriginalTiming < pl.OriginalTiming)
							desc += (desc.Length > 0 ? " " : "") + "Worsens your batting.";
						else
							desc += (desc.Length > 0 ? " " : "") + "Worsens his batting.";
					}
					
					if (pd.OriginalSkill > 40.0f && pl != null && pl.OriginalSkill > 40.0f)
					{
						if (pd.OriginalSkill < pl.OriginalSkill)
							desc += (desc.Length > 0 ? " " : "") + "Worsens your bowling.";
						else
							desc += (desc.Length > 0 ? " " : "") + "Worsens his bowling.";
					}
					
					if (key.CompareTo("COACH") == 0)
					{
						desc += (desc.Length > 0 ? " " : "") + "Worse chance of selection";
					}
				}
				if (desc.Length == 0) desc = "-";
				
				_option.Add (new MenuOption(xbase + player_pad + 5, ybase, xbase + player_pad + 5 + player_pad, ybase + UICore.ROW_HEIGHT, desc, -1, true) {forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White});
				ybase += UICore.ROW_HEIGHT + 5;
				
			}
			
		
		}
		
		public override void ProcessInput(float ms)
		{
			if (firstRun) { player = Parent.FindCareerPlayer(); pd = PlayerDescriptionManager.Instance.List[player]; CreateMenu(); firstRun = false; }
			
			if (!IsDone && CanInteract())
			{
				UpdateOptionIndex();
				UpdateOptionIndexByKey();
				ProcessESC();
				
				#if !SERVER
				if ((SDL.LeftButton && _index != -1 && !keyPressed) || ( SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER) ) )
				{
					SDL.Clear();
					
					CreateMenu();
				}
				#endif
			
			}
			
		}
		
		
		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid()) { Parent.SkipRender(); return; }
			
			BackgroundManager.Instance.Draw(this);
			
			UIHeaderManager.Instance.ShowHeader("RELATIONSHIPS", true, "BACK", true, delegate() { ForceESC( ); }, null, false, null, GameState.AnimatingOut);
			RenderBase(ms);
			RenderBack(ms);
			ShowBackButton();
			RenderCursor();
			ProcessAnimation();
			
			ProcessTutorials();
			
		}
		
		
	}
	
}
