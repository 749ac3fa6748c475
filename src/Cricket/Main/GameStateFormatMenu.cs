/*
 * Shows the match-format selection screen and turns a choice into a configured match before moving
 * on. CreateMenu builds a centred column of format buttons and queues one unlock hint,
 * ProcessInput resets tournament and squad state on its first run and then calls Process, and
 * ProcessVisual draws the screen. Process takes the format either from the current selection or
 * from an overrideIdx translated through map, loads player descriptions, and in the load callback
 * sets Parent's mode, day limit and innings statistics. A user choice then animates out to
 * GameStateTimeMenu, while an override returns with no transition.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using Utility.Graphics;
using Utility.Input;
using CricketHeroesAndroid;


namespace Cricket.Main
{
	[Serializable]
    public class GameStateFormatMenu : GameStateMenu
    {
        /// <summary>
        /// Translates an overrideIdx into the _index value that the switch in Process understands.
        /// It is cleared and refilled on each override call, because Dictionary.Add throws on a key
        /// that is already present.
        /// </summary>
        Dictionary<int, int> map = new Dictionary<int, int>();

		bool _short = true;

		public GameStateFormatMenu ()
		{
			// Both lists must exist before CreateMenu runs, since CreateMenu appends hint entries
			// to them.
			tutorialIndex = new List<int>();
			tutorialText = new List<string>();

			CreateMenu();
		}

		public override void CreateMenu(bool onlyList = false)
		{
			// A saved selection is restored once and then reset to -1, so later rebuilds keep the
			// current _index.
			if (prevIndex != -1)
			{
				_index = prevIndex;
				prevIndex = -1;
			}
				
			// Only the first locked mode in the order Beach, Hong Kong Sixes, Test gets a hint on
			// a fresh list, because the later checks need the list to still be empty. For example,
			// with Beach owned and Hong Kong Sixes locked, only entry 12 is added.
			if (!MainActivity.Instance.HasMode (GameInstance.GameMode.Beach)) {
				tutorialIndex.Add (11);
				tutorialText.Add ("Unlock this mode by earning enough Hero Bucks or buy directly from the shop.");
			}

			if (tutorialIndex.Count == 0 && !MainActivity.Instance.HasMode (GameInstance.GameMode.HongKongSixes)) {
				tutorialIndex.Add (12);
				tutorialText.Add ("Unlock this mode by earning enough Hero Bucks or buy directly from the shop.");
			}

			if (tutorialIndex.Count == 0 && !MainActivity.Instance.HasMode (GameInstance.GameMode.Test)) {
				tutorialIndex.Add (7);
				tutorialText.Add ("Unlock this mode by earning enough Hero Bucks or buy directly from the shop.");
			}
				
			_option = new List<MenuOption> ();

			// Buttons are centred horizontally and stacked downward from y = 60. Each step is
			// BUTTON_HEIGHT + BUTTON_PADDING, so the nth button (counting from 0) starts at 60 + n
			// * (BUTTON_HEIGHT + BUTTON_PADDING).
			int _y = 60;
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, _y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, _y + UICore.BUTTON_HEIGHT, "SLOG", 0));
			_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// The trailing flag is true when HasMode reports the mode as not owned. For ONE DAY
			// and TEST MATCH it is true when GameInstance.IsRegistered is false.
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, _y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, _y + UICore.BUTTON_HEIGHT, "BEACH", 11, !MainActivity.Instance.HasMode (GameInstance.GameMode.Beach)));						
			_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, _y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, _y + UICore.BUTTON_HEIGHT, "HONG KONG SIXES", 12, !MainActivity.Instance.HasMode (GameInstance.GameMode.HongKongSixes)));						
			_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;			

			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, _y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, _y + UICore.BUTTON_HEIGHT, "TWENTY-20", 1));			
			_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, _y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, _y + UICore.BUTTON_HEIGHT, "ONE DAY", 2, !GameInstance.IsRegistered));			
			_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, _y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, _y + UICore.BUTTON_HEIGHT, "TEST MATCH", 4, !GameInstance.IsRegistered));				
			_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
							
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, _y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, _y + UICore.BUTTON_HEIGHT, "2 DAY GAME", 7, !MainActivity.Instance.HasMode (GameInstance.GameMode.Test)));						
			_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, _y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, _y + UICore.BUTTON_HEIGHT, "3 DAY GAME", 5, !MainActivity.Instance.HasMode (GameInstance.GameMode.Test)));
			_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, _y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, _y + UICore.BUTTON_HEIGHT, "4 DAY GAME", 6, !MainActivity.Instance.HasMode (GameInstance.GameMode.Test)));
		}
			
        public override void Process(float ms, int overrideIdx)
	    {	        	            
            UpdateOptionIndex();
	        UpdateOptionIndexByKey();

	        ProcessESC();
			
            // With an override the current selection is replaced outright. For example,
            // overrideIdx 11 becomes _index 5, which starts a Test-mode game with MaxDays 3. An
            // overrideIdx that is not a key in map makes the indexer throw KeyNotFoundException.
            if (overrideIdx != -1)
            {
                map.Clear();
                map.Add(0, 0);
                map.Add(13, 11);
                map.Add(14, 12);
                map.Add(1, 1);
                map.Add(2, 2);
                map.Add(7, 8);
                map.Add(8, 9);
                map.Add(9, 10);
                map.Add(3, 4);
                map.Add(10, 7);
                map.Add(11, 5);
                map.Add(12, 6);

                _index = map[overrideIdx];
            }

			// A choice fires on a left click while an option is selected and no key is pressed, on
			// the frame Enter goes down (down now, not down the frame before), or whenever an
			// override is given.
			if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)) || overrideIdx != -1)
            {
				SDL.Clear (false, 300);

                // setup is only written inside the Load callbacks and is read right after the
                // switch. It is therefore true there only if Load has already run the callback
                // before returning.
                bool setup = false;

				switch (_index)
                {
                    case 0:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
							// Limited-overs formats get two innings records, one per side.
							Parent.InningStatistics = new InningStatistics[2];

							for (int i = 0; i < 2; i++)
								Parent.InningStatistics [i] = new InningStatistics (Parent);

							Parent.Mode = GameInstance.GameMode.Slog;
							Parent.UsedSim = false;

							setup = true;
						});

                        break;
                    
                    case 2:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
							Parent.InningStatistics = new InningStatistics[2];

							for (int i = 0; i < 2; i++)
								Parent.InningStatistics [i] = new InningStatistics (Parent);

							Parent.Mode = GameInstance.GameMode.OneDay;
							Parent.UsedSim = false;

							setup = true;
						});
                        break;

                    case 8:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
							Parent.InningStatistics = new InningStatistics[2];

							for (int i = 0; i < 2; i++)
								Parent.InningStatistics [i] = new InningStatistics (Parent);

							Parent.Mode = GameInstance.GameMode.Pro40;
							Parent.UsedSim = false;

							setup = true;
						});
                        break;


                    case 9:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
							Parent.InningStatistics = new InningStatistics[2];

							for (int i = 0; i < 2; i++)
								Parent.InningStatistics [i] = new InningStatistics (Parent);

							Parent.Mode = GameInstance.GameMode.Pro45;
							Parent.UsedSim = false;

							setup = true;
						});
                        break;

                    case 10:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
							Parent.InningStatistics = new InningStatistics[2];

							for (int i = 0; i < 2; i++)
								Parent.InningStatistics [i] = new InningStatistics (Parent);

							Parent.Mode = GameInstance.GameMode.Split;
							Parent.UsedSim = false;

							setup = true;
						});
                        break;
                    
                    // Both 11 (the BEACH button's id) and 13 start Beach mode.
                    case 11:
					case 13:
                        PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
                            Parent.InningStatistics = new InningStatistics[2];

                            for (int i = 0; i < 2; i++)
                                Parent.InningStatistics[i] = new InningStatistics(Parent);

                            Parent.Mode = GameInstance.GameMode.Beach;
                            Parent.UsedSim = false;

                            setup = true;
                        });
                        break;
					case 12:
					case 14:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
							Parent.InningStatistics = new InningStatistics[2];

							for (int i = 0; i < 2; i++)
								Parent.InningStatistics[i] = new InningStatistics(Parent);

							Parent.Mode = GameInstance.GameMode.HongKongSixes;

							Parent.UsedSim = false;

							setup = true;
						});
						break;
                    
					case 1:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
							Parent.InningStatistics = new InningStatistics[2];

							for (int i = 0; i < 2; i++)
								Parent.InningStatistics [i] = new InningStatistics (Parent);

							Parent.Mode = GameInstance.GameMode.T20;
							Parent.UsedSim = false;

							setup = true;
						});

                        break;

                    case 4:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
							// Multi-innings Test formats get four innings records, two per side.
							// The game length is set through MaxDays: 5 here, and 3, 4 and 2 in
							// the cases below.
							Parent.InningStatistics = new InningStatistics[4];

							for (int i = 0; i < 4; i++)
								Parent.InningStatistics [i] = new InningStatistics (Parent);

							Parent.Mode = GameInstance.GameMode.Test;
							Parent.MaxDays = 5;
							Parent.UsedSim = false;

							setup = true;
						});

                        break;

                    case 5:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
							Parent.InningStatistics = new InningStatistics[4];

							for (int i = 0; i < 4; i++)
								Parent.InningStatistics [i] = new InningStatistics (Parent);

							Parent.Mode = GameInstance.GameMode.Test;
							Parent.MaxDays = 3;

							Parent.UsedSim = false;

							setup = true;
						});

                        break;

                    case 6:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB,delegate {
							Parent.InningStatistics = new InningStatistics[4];

							for (int i = 0; i < 4; i++)
								Parent.InningStatistics [i] = new InningStatistics (Parent);

							Parent.Mode = GameInstance.GameMode.Test;
							Parent.MaxDays = 4;

							Parent.UsedSim = false;

							setup = true;
						});

                        break;

                    case 7:
						PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
							Parent.InningStatistics = new InningStatistics[4];

							for (int i = 0; i < 4; i++)
								Parent.InningStatistics [i] = new InningStatistics (Parent);

							Parent.Mode = GameInstance.GameMode.Test;
							Parent.MaxDays = 2;

							Parent.UsedSim = false;

							setup = true;
						});

                        break;

					case 3:
						// With an override this acts like TEST MATCH (5 days). Without one it is
						// the route back: this state is removed and GameStateModeMenu is added
						// once the exit animation finishes. Both paths return early, so the setup
						// handling below is skipped.
						if (overrideIdx != -1)
						{
							PlayerDescriptionManager.Instance.Load (Game.APPFOLDER + Game.PlayerBDB, delegate {
								Parent.InningStatistics = new InningStatistics[4];

								for (int i = 0; i < 4; i++)
									Parent.InningStatistics [i] = new InningStatistics (Parent);

								Parent.Mode = GameInstance.GameMode.Test;
								Parent.MaxDays = 5;

								Parent.UsedSim = false;

								setup = true;
							});
						}

						else
							AnimateOut (ProcessVisual, delegate {
								Parent.RemoveState ();
								Parent.AddState (new GameStateModeMenu ());
							});

						return;

					case 700:
					case 800:
						// Flips _short and rebuilds the whole option list, then returns without
						// starting a match.
						_short = !_short;
						CreateMenu ();
						return;

                    default:
                        break;
                }

				// An override only configures Parent here; it starts no animation and adds no
				// state.
				if (overrideIdx != -1)
					return;
				
                if (setup)
                {
					// Practice mode is cleared before leaving. GameStateTimeMenu is added on top
					// without removing this state, unlike the back path in case 3.
					Parent.IsPracticing = GameInstance.PracticeMode.None;

					AnimateOut(ProcessVisual, delegate
                    {
                        Parent.AddState(new GameStateTimeMenu());
                    });
                }
            }
        }
				
		public override void ProcessInput(float ms)
		{
			// The first call clears tournament, series and simulation flags and sets every team's
			// Squad to null, so the format chosen here starts from a plain single-match setup.
			if (firstRun)
			{
				firstRun = false;

				Parent.IsTournament = false;
				Parent.IsSeries = false;
				Parent.SimulateUntilGame = false;
				Parent.SimulateUntilNextFormat = false;

				foreach (var team in TeamManager.Instance.TeamList.Keys)
					TeamManager.Instance.TeamList [team].Squad = null;
			}
				
			// -1 means no override, so only mouse or Enter input can pick a format.
			Process(ms, -1);
		}
				
		public override void ProcessVisual(float ms, float ms2)
		{
			// An invalid state draws nothing and asks Parent to skip the frame.
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}

			BackgroundManager.Instance.Draw(this, true);
			// The header's BACK action goes through ForceESC(null). The header is passed
			// AnimatingOut so it can follow the exit animation.
			UIHeaderManager.Instance.ShowHeader("SELECT MATCH FORMAT", true, "BACK", true, delegate { ForceESC( null ); }, state: AnimatingOut);
			
			RenderBase (ms);
			RenderBack (ms);

			ShowBackButton ();

			// The cursor, animation and tutorial steps run after the buttons and back button, and
			// ProcessTutorials uses the hints that CreateMenu queued.
			RenderCursor();

			ProcessAnimation();

			ProcessTutorials();
		}
	}
}
