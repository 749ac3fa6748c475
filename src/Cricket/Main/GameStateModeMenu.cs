/*
 * Offers the game modes: exhibition, series, tournament and career. The constructor builds the
 * option list at once and adds the career tutorial only when there is no connection. Each mode
 * choice animates out, loads the team database, clears the squads, loads the player database,
 * resets the squads, sets the parent's mode flags and then pushes that mode's selection state.
 * These steps run as nested callbacks, so the flags are set only after both loads finish.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Graphics;
using Utility.Input;
using CricketHeroesAndroid;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateModeMenu : GameStateMenu
	{
		public GameStateModeMenu ()
		{
			tutorialIndex = new List <int> ();
			tutorialText = new List <string> ();

			// Tutorial index 10 matches the CAREER option's id.
			if (!MainActivity.Instance.IsConnected)
			{
				tutorialIndex.Add (10);
				tutorialText.Add ("You need to connect to Facebook to get access to career mode.");
			}

			CreateMenu ();
		}


		public override void CreateMenu (bool onlyList = false)
		{
			if (prevIndex != -1)
			{
				_index = prevIndex;
				prevIndex = -1;
			}

			_option = new List <MenuOption> ();
			// Centres four buttons and three gaps. With INNER_HEIGHT 480, H 40 and P 10: 20 + 220
			// - 190/2 = 145.
			int PY = 20 + (OpenGL.INNER_HEIGHT - 40) / 2 - ((4 * UICore.BUTTON_HEIGHT) + (UICore.BUTTON_PADDING * 3)) / 2;

			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "EXHIBITION", 0));
			PY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// The flags for SERIES (id 3) and TOURNAMENT (id 2) depend on
			// GameInstance.IsRegistered. CAREER's flag depends on the connection.
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "SERIES", 3, !GameInstance.IsRegistered));
			PY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "TOURNAMENT", 2, !GameInstance.IsRegistered));
			PY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "CAREER", 10, !MainActivity.Instance.IsConnected));
		}


		/// <summary>
		/// The quick-sim flags are reset on every frame, so any setting left by an earlier state is
		/// cleared while this menu is shown.
		/// </summary>
		public override void ProcessInput (float ms)
		{
			// Reset flags.
			Parent.QuickSim = false;
			Parent.SimulateFromStart = false;
			Parent.QuickSimEnd = -1;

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
					case 0:
					{
						AnimateOut (ProcessVisual, () => 
						{
							// Squads are cleared once the team database has loaded, and reset only
							// after the player database has loaded too.
							TeamManager.Instance.Load (Game.APPFOLDER + Game.TeamBDB, () =>
							{
									TeamManager.Instance.ClearSquads ();
							
									PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, () =>
								{
										TeamManager.Instance.ResetSquads ();

									// For an exhibition, every mode flag is false and
									// DomesticLeague is null.
									Parent.IsHosting = false;
									Parent.IsNetworked = false;
									Parent.IsCareer = false;
									Parent.IsPracticing = GameInstance.PracticeMode.None;

									Parent.IsTournament = false;
									Parent.IsSeries = false;
									Parent.IsChallenge = false;
									Parent.DomesticLeague = null;

									Parent.QuickSim = false;
									Parent.QuickSimEnd = -1;

										// Each mode branch sends its own event name before pushing
										// its state.
										MainActivity.EmitEvent ("mode_EXHIBITION");
									Parent.AddState (new GameStateFormatMenu ());
								});
							}, true);
						});
						break;
					}

					// Id 1 pushes a new match menu state.
					case 1:
					{
						AnimateOut (ProcessVisual, () => 
						{
							Parent.AddState (new GameStateMatchMenu ());
						});
						break;
					}

					case 2:
					{
						AnimateOut (ProcessVisual, () => 
						{
							TeamManager.Instance.Load (Game.APPFOLDER + Game.TeamBDB, () =>
							{
									TeamManager.Instance.ClearSquads ();
							
									PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, () =>
								{
										TeamManager.Instance.ResetSquads ();

									Parent.IsHosting = false;
									Parent.IsNetworked = false;
									Parent.IsCareer = false;
									Parent.IsPracticing = GameInstance.PracticeMode.None;

									// Differs from the exhibition branch only in IsTournament
									// being true and in the state it pushes.
									Parent.IsTournament = true;
									Parent.IsSeries = false;
									Parent.IsChallenge = false;
									Parent.DomesticLeague = null;

									Parent.QuickSim = false;
									Parent.QuickSimEnd = -1;

										MainActivity.EmitEvent ("mode_TOURNAMENT");
									Parent.AddState (new GameStateTournamentSelectionMenu ());
								});
							}, true);
						});
						break;
					}

					case 3:
					{
						AnimateOut (ProcessVisual, () => 
						{
							TeamManager.Instance.Load (Game.APPFOLDER + Game.TeamBDB, () =>
							{
									TeamManager.Instance.ClearSquads ();
							
									PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, () =>
								{
										TeamManager.Instance.ResetSquads ();

									Parent.IsHosting = false;
									Parent.IsNetworked = false;
									Parent.IsCareer = false;
									Parent.IsPracticing = GameInstance.PracticeMode.None;

									Parent.IsTournament = false;
									// For a series, IsSeries is the only mode flag set.
									Parent.IsSeries = true;
									Parent.IsChallenge = false;
									Parent.DomesticLeague = null;

									Parent.QuickSim = false;
									Parent.QuickSimEnd = -1;

										MainActivity.EmitEvent ("mode_SERIES");
									Parent.AddState (new GameStateSeriesSelectionMenu ());
								});
							}, true);
						});
						break;
					}

					// Sets the same flags as the series branch but pushes the domestic selection
					// state and sends no event.
					case 8:
					{
						AnimateOut (ProcessVisual, () => 
						{
							TeamManager.Instance.Load (Game.APPFOLDER + Game.TeamBDB, () =>
							{
									TeamManager.Instance.ClearSquads ();

								PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, () =>
								{
									Parent.IsHosting = false;
										TeamManager.Instance.ResetSquads ();
									
									Parent.IsNetworked = false;
									Parent.IsCareer = false;
									Parent.IsPracticing = GameInstance.PracticeMode.None;

									Parent.IsTournament = false;
									Parent.IsSeries = true;
									Parent.IsChallenge = false;
									Parent.DomesticLeague = null;

									Parent.QuickSim = false;
									Parent.QuickSimEnd = -1;

									Parent.AddState (new GameStateDomesticSelectionMenu ());
								});
							}, true);
						});
						break;
					}

					case 10: // Career
					{
						AnimateOut (ProcessVisual, () => 
						{
							TeamManager.Instance.Load (Game.APPFOLDER + Game.TeamBDB, () =>
							{
									TeamManager.Instance.ClearSquads ();
							
									PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, () =>
								{
										TeamManager.Instance.ResetSquads ();

									Parent.IsHosting = false;
									Parent.IsNetworked = false;
									// Career sets both IsCareer and IsSeries.
									Parent.IsCareer = true;
									Parent.IsPracticing = GameInstance.PracticeMode.None;

									Parent.IsTournament = false;
									Parent.IsSeries = true;
									Parent.IsChallenge = false;
									Parent.DomesticLeague = null;

									Parent.QuickSim = false;
									Parent.QuickSimEnd = -1;

										MainActivity.EmitEvent ("mode_CAREER");
									Parent.AddState (new GameStateCareerMenu ());
								});
							}, true);
						});
						break;
					}


					// Sets IsCareer with IsSeries false, sends no event, and pushes the same
					// career menu.
					case 7:
					{
						AnimateOut (ProcessVisual, () => 
						{
							TeamManager.Instance.Load (Game.APPFOLDER + Game.TeamBDB, () =>
							{
									TeamManager.Instance.ClearSquads ();
							
									PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, () =>
								{
										TeamManager.Instance.ResetSquads ();

									Parent.IsHosting = false;
									Parent.IsNetworked = false;
									Parent.IsCareer = true;
									Parent.IsPracticing = GameInstance.PracticeMode.None;

									Parent.IsTournament = false;
									Parent.IsSeries = false;
									Parent.IsChallenge = false;
									Parent.DomesticLeague = null;

									Parent.QuickSim = false;
									Parent.QuickSimEnd = -1;

									Parent.AddState (new GameStateCareerMenu ());
								});
							}, true);
						});
						break;
					}
				}
			}
		}


		/// <summary>
		/// An invalid state skips rendering. Otherwise it draws the background, header, base menu,
		/// back button and cursor, and then advances the animation.
		/// </summary>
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
			UIHeaderManager.Instance.ShowHeader ("SELECT GAME MODE", true, "BACK", true, () => ForceESC (), null, false, null, GameState.AnimatingOut);

			RenderBase (ms);
			RenderBack (ms);
			ShowBackButton ();
			RenderCursor ();
			ProcessAnimation ();
		}
	}
}
