/*
 * Offers a centred two-button menu that opens either the batting or the bowling scorecard.
 * CreateMenu gives the buttons ids 1 and 2, ProcessInput reads the selected id on a click or a
 * fresh Enter press, and the chosen scorecard state is added only after the animate-out finishes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Graphics;
using Utility;
using Utility.Input;
using static Utility.Graphics.OpenGL;

namespace Cricket.Main
{
	[Serializable()]
	public class GameStateGameSimpleStatsMenu : GameStateMenu
	{
		public GameStateGameSimpleStatsMenu() : base()
		{
			CreateMenu();
		}

		public override void CreateMenu(bool onlyList = false)
		{
            _option = new List<MenuOption>();

			// Centres the pair of buttons and the padding between them vertically in the area
			// below the 20-pixel top margin.
			int top = 20 + (INNER_HEIGHT - 20) / 2 - (UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING + UICore.BUTTON_HEIGHT) / 2;

			_option.Add(new MenuOption(INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, top, INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, top+UICore.BUTTON_HEIGHT, "BATTING", 1, false));
			top += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_option.Add(new MenuOption(INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, top, INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, top+UICore.BUTTON_HEIGHT, "BOWLING", 2, false));
		}
			
		public override void ProcessInput(float ms)
		{
			if(!IsDone && CanInteract())
			{
				UpdateOptionIndex ();
				UpdateOptionIndexByKey ();
				ProcessESC(false);

				// Enter counts only on the frame it goes down (down now, up before), so holding it
				// does not fire repeatedly.
				if((SDL.LeftButton && _index != -1 && !keyPressed)
					|| (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER))
				)
				{
					SDL.Clear();
					// Cases match the ids 1 and 2 given to the BATTING and BOWLING buttons; any
					// other index does nothing.
					switch(_index)
					{
						case 1:
							AnimateOut(
								ProcessVisual,
								() => { Parent.AddState(new GameStateBatsmanScorecard(false, true)); }
							);
							break;
						case 2:
							AnimateOut(
								ProcessVisual,
								() => { Parent.AddState(new GameStateBowlerScorecard(false, false, true)); }
							);
							break;
					}
				}
			}
		}

		public override void ProcessVisual (float ms, float ms2)
		{
			if(IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}
			BackgroundManager.Instance.Draw(this);

			UIHeaderManager.Instance.ShowHeader("STATISTICS",
				true, "BACK", true, () => { ForceESC(); }, null, false, null, AnimatingOut
			);

			RenderBase(ms);
			RenderBack(ms);

			ShowBackButton();
			RenderCursor();
			ProcessAnimation();
		}		
	}
}
