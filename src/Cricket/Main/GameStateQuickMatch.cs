/*
 * Shows the quick-match menu of game formats and, once one is picked, builds a whole match with no
 * further choices. CreateMenu lays out a column of mode buttons, locking those not yet owned or
 * registered and adding one unlock hint. ProcessInput maps the chosen button's id to a mode and
 * day count and calls Next. Next chains asynchronous loads and callbacks that reset the match
 * flags on Parent, then run the format, time, venue, team, control, lineup and umpire steps in
 * order through helper states without showing them. Finally it opens the toss state.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources;
using Cricket.Resources.Maths;
using CricketHeroesAndroid;
using Resources.Sprites;
using Utility.Graphics;
using Utility.Input;

#endregion

namespace Cricket.Main
{
    [Serializable]
    public class GameStateQuickMatch : GameStateMenu
    {
        /// <summary>
        /// Rebuilt empty on each CreateMenu; ProcessVisual draws whatever it holds.
        /// </summary>
        private List<MenuSlider> slider;
        /// <summary>
        /// Distinct upper-cased pitch locations, filled only on the first CreateMenu that finds the
        /// list empty.
        /// </summary>
        private List<string> destinations = new List<string>();
        private GameInstance.GameMode mode;
        private Team.TeamType type;
        private int teams;
        /// <summary>
        /// When true, Next turns the match into a quick simulation in which every team is
        /// CPU-controlled.
        /// </summary>
        private bool simulate;

        public GameStateQuickMatch()
        {
            mode = GameInstance.GameMode.OneDay;

            teams = TeamManager.Instance.TeamList.Count;

            tutorialIndex = new List<int>();
            tutorialText = new List<string>();

            firstRun = true;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            // Restores a saved cursor position once and then clears the saved value, so a later
            // rebuild keeps the current index.
            if (prevIndex != -1)
            {
                _index = prevIndex;
                prevIndex = -1;
            }

            _option = new List<MenuOption>();
            slider = new List<MenuSlider>();

            // Duplicate locations differing only in case collapse into one entry because each is
            // upper-cased before the Contains check.
            if (destinations.Count == 0)
                foreach (PitchDescription pitch in PitchDescriptionManager.Instance.List.Values)
                {
                    string nextPitch = pitch.Location.ToUpper();

                    if (!destinations.Contains(nextPitch))
                        destinations.Add(nextPitch);
                }

            // The Count == 0 checks on the next two blocks give each call at most one hint when
            // the list starts empty. The first locked mode in the order Beach, HK6, Test wins. For
            // example, with Beach owned and HK6 locked, index 5 is added and the Test check is
            // skipped.
            if (!MainActivity.Instance.HasMode(GameInstance.GameMode.Beach))
                                {
                                    tutorialIndex.Add(4);
                                    tutorialText.Add("Unlock this mode by earning enough Hero Bucks or buy directly from the shop.");
                                }

                                if (tutorialIndex.Count == 0 && !MainActivity.Instance.HasMode(GameInstance.GameMode.HongKongSixes))
                                {
                                    tutorialIndex.Add(5);
                                    tutorialText.Add("Unlock this mode by earning enough Hero Bucks or buy directly from the shop.");
                                }

                                if (tutorialIndex.Count == 0 && !MainActivity.Instance.HasMode(GameInstance.GameMode.Test))
                                {
                                    tutorialIndex.Add(10);
                                    tutorialText.Add("Unlock this mode by earning enough Hero Bucks or buy directly from the shop.");
                                }

			// Buttons are stacked from y = 60 and centred on the screen; each one moves pos down
			// by BUTTON_HEIGHT + BUTTON_PADDING.
			int pos = 60;

			// The number passed to each option is the id that ProcessInput switches on, so screen
			// order (0, 4, 5, 1, 2, 3, 10, 11, 12) differs from id order. The last argument marks
			// the button as locked.
			_option.Add(
				            new MenuOption(
				                OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, pos, 
				                OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, pos + UICore.BUTTON_HEIGHT, 
				                "SLOG", 0, false));
			pos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// Beach
			_option.Add(
			    new MenuOption(
			        OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, pos, 
			        OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, pos + UICore.BUTTON_HEIGHT, 
			        "BEACH", 4, !MainActivity.Instance.HasMode(GameInstance.GameMode.Beach)));
			pos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// HK6
			_option.Add(
			    new MenuOption(
			        OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, pos, 
			        OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, pos + UICore.BUTTON_HEIGHT, 
			        "HK6", 5, !MainActivity.Instance.HasMode(GameInstance.GameMode.HongKongSixes)));
			pos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// Twenty20
			_option.Add(
			    new MenuOption(
			        OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, pos, 
			        OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, pos + UICore.BUTTON_HEIGHT, 
			        "TWENTY-20", 1, false));
			pos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// 1 day International
			_option.Add(
			    new MenuOption(
			        OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, pos, 
			        OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, pos + UICore.BUTTON_HEIGHT, 
			        "ONE DAY", 2, !GameInstance.IsRegistered));
			// One Day and Test Match are locked by registration rather than by an owned mode.
			pos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// Test match
			_option.Add(
			    new MenuOption(
			        OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, pos, 
			        OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, pos + UICore.BUTTON_HEIGHT, 
			        "TEST MATCH", 3, !GameInstance.IsRegistered));
			pos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// 2 day game
			_option.Add(
			    new MenuOption(
			        OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, pos, 
			        OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, pos + UICore.BUTTON_HEIGHT, 
			        "2 DAY GAME", 10, !MainActivity.Instance.HasMode(GameInstance.GameMode.Test)));
			// All three multi-day games depend on owning the Test mode, because each is launched
			// as a Test with a shorter day limit.
			pos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// 3 day game
			_option.Add(
			    new MenuOption(
			        OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, pos, 
			        OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, pos + UICore.BUTTON_HEIGHT, 
			        "3 DAY GAME", 11, !MainActivity.Instance.HasMode(GameInstance.GameMode.Test)));
			pos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// 4 day game
			_option.Add(
			    new MenuOption(
			        OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, pos, 
			        OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, pos + UICore.BUTTON_HEIGHT, 
			        "4 DAY GAME", 12, !MainActivity.Instance.HasMode(GameInstance.GameMode.Test)));
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                // Cleared on entry; Next later sets it to an empty string before the match is
                // built.
                Parent.DomesticLeague = null;

                CreateMenu();

                firstRun = false;
            }

            UpdateOptionIndex();
            UpdateOptionIndexByKey();
            ProcessESC();

            // A choice is either a left click on a highlighted option while keyPressed is false,
            // or an Enter press on the frame it goes down (not held from the last frame).
            if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                // Clears input so the same press is not handled again by the state that follows.
                SDL.Clear();
                switch (_index)
                {
				                            case 0: // Slog
					                            Next(GameInstance.GameMode.Slog);
					                            break;
				                            case 1: // T20
					                            Next(GameInstance.GameMode.T20);
					                            break;
				                            case 2: // ODI
					                            Next(GameInstance.GameMode.OneDay);
					                            break;
				                            case 3: // TEST
					                            // A full Test is limited to 5 days; ids 10 to 12 use
					                            // the same mode with 2, 3 or 4 days.
					                            Next(GameInstance.GameMode.Test, 5);
					                            break;
				                            case 4: // Beach
					                            Next(GameInstance.GameMode.Beach);
					                            break;
				                            case 5: // HK6
					                            Next(GameInstance.GameMode.HongKongSixes);
					                            break;
                    case 10: // 2 day game
                        Next(GameInstance.GameMode.Test, 2);
                        break;
                    case 11: // 3 day game
                        Next(GameInstance.GameMode.Test, 3);
                        break;
                    case 12: // 4 day game
                        Next(GameInstance.GameMode.Test, 4);
                        break;
                }
            }
        }

        /// <summary>
        /// maxDays is only applied when the mode is Test; every other mode ignores it. Each step
        /// runs in the completion callback of the one before, so the order below is fixed: animate
        /// out, load teams, clear squads, load players, reset squads, configure.
        /// </summary>
        public void Next(GameInstance.GameMode mode, int maxDays = 1)
        {
            AnimateOut(ProcessVisual, () =>
            {
                TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB, () =>
                {
                    TeamManager.Instance.ClearSquads();
                    PlayerDescriptionManager.Instance.Load(Game.APPFOLDER + Game.PlayerBDB, () =>
                    {
                        TeamManager.Instance.ResetSquads();
                        Parent.Mode = mode;

                        // Resets every other match type, so a quick match never carries career,
                        // tournament, series or practice settings from an earlier game.
                        Parent.IsChallenge = false;
                        Parent.IsCareer = false;
                        Parent.SimulateUntilGame = false;
                        Parent.SimulateUntilNextFormat = false;
                        Parent.SimulateFromStart = false;
                        Parent.QuickSim = false;
                        Parent.DomesticLeague = "";
                        Parent.IsTournament = false;
                        Parent.IsSeries = false;
                        Parent.IsPracticing = GameInstance.PracticeMode.None;

                        if (simulate)
                        {
                            OptionsManager.Instance.QuickSimulation = true;

                            Parent.UsedSim = true;
                            Parent.QuickSim = true;
                            Parent.QuickSimEnd = 1000;
                            // A simulated Test covers 4 innings and every other mode 2.
                            Parent.QuickSimInn = Parent.Mode == GameInstance.GameMode.Test ? 4 : 2;
                            Parent.LastSimTime = -1;
                            Parent.LastSimOver = -1;
                            Parent.Simulation.CreateMenu();
                            Parent.SimulateFromStart = true;

                            // The keys are copied first, so the Controls collection is not being
                            // enumerated while its values are overwritten.
                            List<string> temp = new List<string>();
                            foreach (string team in TeamManager.Instance.Controls.Keys) temp.Add(team);
                            foreach (string team in temp) TeamManager.Instance.Controls[team] = TeamManager.Control.CPU;
                        }
                        else
                        {
                            OptionsManager.Instance.QuickSimulation = false;

                            Parent.UsedSim = false;
                            Parent.QuickSim = false;
                            Parent.QuickSimEnd = -1;
                            Parent.SimulateFromStart = false;
                        }

                        // Holds the time options the random pick can use: Test offers only 0, and
                        // other modes 0 or 1. With two entries Rand.Next() % 2 chooses either;
                        // with one it is always 0.
                        List<int> validTime = new List<int>();

                        if (mode == GameInstance.GameMode.Test)
                        {
                            validTime.Add(0);
                        }
                        else
                        {
                            validTime.Add(0);
                            validTime.Add(1);
                        }

                        // Teams are loaded again here, after the squad reset above, before the
                        // selection helpers run.
                        TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB, () =>
                        {
                            // These two teams are set only so that the format and time steps have
                            // teams to work with; the team selection below picks the actual sides.
                            Parent.BattingTeam = "Australia";
                            Parent.BowlingTeam = "India";

                            // Each helper state is used only for its selection logic. It is given
                            // Parent but never added to the state stack.
                            GameStateFormatMenu format = new GameStateFormatMenu();
                            format.Parent = Parent;
                            format.Process(0, (int)mode);

                            GameStateTimeMenu timeMenu = new GameStateTimeMenu();
                            timeMenu.Parent = Parent;
                            timeMenu.Process(0, validTime[Cricket.Resources.Maths.Random.Rand.Next() % validTime.Count]);

                            GameStateVenueSelection venueSelection = new GameStateVenueSelection();
                            venueSelection.Parent = Parent;
                            venueSelection.ChooseRandom();

                            GameStateTeamSelection teamSelection = new GameStateTeamSelection();
                            teamSelection.Parent = Parent;
                            teamSelection.Type = type;

                            // The pitch spritesheet is reloaded before the field is generated and
                            // the pitch and field are rendered for the chosen venue.
                            SpritesheetManager.Instance.ReloadSpritesheet(Game.APPFOLDER + "textures" + Game.PATH_SEPARATOR + "set_pitch.ss");

                            Field.Instance(Parent).Generate(Parent.PitchDescription, true, Parent.Mode);
                            Pitch.Instance(Parent).Render(1, Parent, true);
                            Field.Instance(Parent).Render(1, true, Parent);
                            UICore.ShowMessage("Preparing your match", Color.White, false, true);
                            // Called twice with the same argument, once for each side of the
                            // match.
                            teamSelection.ChooseRandom(.6f);
                            teamSelection.ChooseRandom(.6f);

                            // Both chosen sides start as CPU so the weather preview runs without
                            // player control.
                            TeamManager.Instance.Controls[Parent.BattingTeam] = TeamManager.Control.CPU;
                            TeamManager.Instance.Controls[Parent.BowlingTeam] = TeamManager.Control.CPU;

                            GameStateShowWeather state = new GameStateShowWeather();
                            state.Parent = Parent;

                            // The weather state is pushed so it can run; its completion callback
                            // pops it before the rest of the setup.
                            Parent.state.Push(state);

                            state.Show(false, () =>
                            {
                                Parent.state.Pop();

                                // Squads of both sides are cleared so the lineup step below builds
                                // them again.
                                TeamManager.Instance.TeamList[Parent.BattingTeam].Squad = null;
                                TeamManager.Instance.TeamList[Parent.BowlingTeam].Squad = null;

                                GameStateControlSelection controlSelection = new GameStateControlSelection();
                                controlSelection.Parent = Parent;
                                controlSelection.ChooseRandom();

                                // The random control choice just above can overwrite the earlier
                                // CPU settings, so a simulation forces both sides back to CPU.
                                if (simulate)
                                {
                                    TeamManager.Instance.Controls[Parent.BattingTeam] = TeamManager.Control.CPU;
                                    TeamManager.Instance.Controls[Parent.BowlingTeam] = TeamManager.Control.CPU;
                                }

                                GameStateLineupSelection lineupSelection = new GameStateLineupSelection(true);
                                lineupSelection.Parent = Parent;
                                lineupSelection.ChooseRandom();

                                GameStateUmpireSelection.GlobalAutoSelect(Parent);

                                if (Parent.Mode == GameInstance.GameMode.Test)
                                {
                                    Parent.MaxDays = maxDays;
                                }

                                // The toss state is added as the next state only after lineups,
                                // umpires and MaxDays are set.
                                GameState goto_gamestate = new GameStateToss();
                                goto_gamestate.Parent = Parent;
                                Parent.AddState(goto_gamestate);
                            });
                        });
                    });
                });
            });
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            // If this state is no longer valid, rendering is skipped for this frame and none of
            // the drawing below runs.
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this);
            UIHeaderManager.Instance.ShowHeader("QUICK MATCH", true, "BACK", true, () => ForceESC(), null, false, null, GameState.AnimatingOut);

            RenderBase(ms);
            RenderBack(ms);

            // Passes -1 and the frame time to each slider; CreateMenu leaves the list empty.
            for (int i = 0; i < slider.Count; i++) slider[i].Draw(-1, ms);

            ShowBackButton();
            RenderCursor();
            ProcessAnimation();
            ProcessTutorials();
        }
    }
}
