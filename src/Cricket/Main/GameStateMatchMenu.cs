/*
 * Presents a three-option match menu: quick match, new game and resume. Each choice animates this
 * menu out and then pushes the next state onto the parent. The option list is built on the first
 * ProcessInput call rather than in the constructor. Going back is handled by ProcessESC and by the
 * header's BACK button through ForceESC.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateMatchMenu : GameStateMenu
	{
		public GameStateMatchMenu ()
		{
			tutorialIndex = new List <int> ();
			tutorialIndex.Add (3);
			tutorialIndex.Add (0);

			tutorialText = new List <string> ();
			tutorialText.Add ("Setup a quick match by picking your format. The teams, venue and umpires will be auto-selected.");
			tutorialText.Add ("Setup an exhibition match or play a series, league or start a career.");
		}


		public override void CreateMenu (bool onlyList = false)
		{
			// If a previous highlight was saved, it is restored once and then reset to -1.
			if (prevIndex != -1)
			{
				_index = prevIndex;
				prevIndex = -1;
			}

			_option = new List <MenuOption> ();
			// Centres three buttons and two gaps in the area of INNER_HEIGHT - 40, offset by 20.
			// With INNER_HEIGHT 480, H 40 and P 10: 20 + 220 - 140/2 = 170.
			int PY = 20 + (OpenGL.INNER_HEIGHT - 40) / 2 - ((UICore.BUTTON_HEIGHT) * 3 + 2 * UICore.BUTTON_PADDING) / 2;

			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "QUICK MATCH", 3));
			PY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "NEW GAME", 0));
			PY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "RESUME", 1));

		}


		public void ProcessNone ()
		{
		}


		public override void ProcessInput (float ms)
		{
			// The first call builds the option list and clears firstRun, so later calls skip this
			// step.
			if (firstRun)
			{
				firstRun = false;
				CreateMenu ();
			}

			// Update optionIndex.
			UpdateOptionIndex ();

			UpdateOptionIndexByKey ();

			// Process back.
			ProcessESC ();

			// Process input.
			if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key (SDL.SDLK_ENTER) && !SDL.OldKey (SDL.SDLK_ENTER)))
			{

				SDL.Clear ();
				switch (_index)
				{
					case 0: // New Game
					{
					
						AnimateOut (ProcessVisual, () => 
						{
							Parent.AddState (new GameStateModeMenu());
						});
						break;
					}

					case 1: // Resume Game
					{
						AnimateOut (ProcessVisual, () => 
						{
							Parent.AddState (new GameStateResumeMenu());
						});
						break;
					}

					// Id 2 runs the same back handling as ESC.
					case 2:
					{
						_ProcessESC ();
						break;
					}

					// The parent's QuickSim and SimulateFromStart flags are cleared before the
					// quick match state is pushed.
					case 3:
					{
						// Quick Match
						Parent.QuickSim = false;
						Parent.SimulateFromStart = false;
						AnimateOut (ProcessVisual, () => 
						{
							Parent.AddState (new GameStateQuickMatch ());
						});
						break;
					}
				}
			}
		}


		public override void ProcessVisual (float ms, float ms2)
		{
			if (IsStateInvalid ())
			{
				Parent.SkipRender ();
				return;
			}

			// Draw background.
			BackgroundManager.Instance.Draw (this);

			// Header.
			UIHeaderManager.Instance.ShowHeader ("SELECT MATCH TYPE", true, "BACK", true, () => ForceESC (), null, false, null, GameState.AnimatingOut);

			// Unlike the main menu, this screen also renders and shows the back button before the
			// cursor.
			RenderBase (ms);
			RenderBack (ms);
			ShowBackButton ();
			RenderCursor ();
			ProcessAnimation ();
			ProcessTutorials ();
		}
	}
}
