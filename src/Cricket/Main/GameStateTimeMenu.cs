/*
 * Shows a start-time menu with DAY and DAY/NIGHT buttons, plus NIGHT when the mode is not Test,
 * stacked in the middle of the screen. Picking one stores the start time in Parent as hours times
 * 100 plus minutes, sets the clock through TimeManager and animates out to venue selection. Index
 * 3 goes back to the format menu. An override index applies a choice straight away and skips the
 * transition, so the choice can be set without input.
 */
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using System;
using System.Collections.Generic;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateTimeMenu : GameStateMenu
    {
        public GameStateTimeMenu() : base()
        {
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            // Centres the button block in the area between y = 20 and INNER_HEIGHT - 20. The block
            // is n - 1 steps of BUTTON_HEIGHT + BUTTON_PADDING plus one button, where n is 2 in
            // Test mode and 3 otherwise. Half of that height is subtracted from the area's
            // midpoint.
            int middle = 20 + (OpenGL.INNER_HEIGHT - 40) / 2 - ((((Parent.Mode == GameInstance.GameMode.Test) ? (1) : (2)) * (UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) + UICore.BUTTON_HEIGHT) / 2);

            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, middle, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, middle + UICore.BUTTON_HEIGHT, "DAY", 0, false));
            middle += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, middle, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, middle + UICore.BUTTON_HEIGHT, "DAY/NIGHT", 1, false));
            // The NIGHT button, with index 2, exists only outside Test mode, so case 2 below can
            // be chosen by cursor only in other modes.
            if (Parent.Mode != GameInstance.GameMode.Test)
            {
                middle += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, middle, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, middle + UICore.BUTTON_HEIGHT, "NIGHT", 2, false));
            }
        }

        public override void Process(float ms, int overrideIdx)
        {
            // On the first call the menu is built once. In Test mode a tutorial note is attached
            // to option index 1, the DAY/NIGHT button.
            if (firstRun)
            {
                if(Parent.Mode == GameInstance.GameMode.Test)
                {
                    this.tutorialIndex = new List<int>() { 1};
                    this.tutorialText = new List<string>() {"We have day/night tests!" };
                }

                firstRun = false;

                CreateMenu();
            }

            // An override index replaces the cursor and is not updated from the mouse, so the
            // switch below acts on it without a click or key press.
            if (overrideIdx != -1)
                _index = overrideIdx;

            if (SDL.MouseMoved)
            {
                keyPressed = false;
            }

            if (overrideIdx == -1)
                UpdateOptionIndex();

            UpdateOptionIndexByKey();

            ProcessESC(false);

            if (SDL.LeftButton && _index != -1 && !keyPressed ||
                    (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER) || overrideIdx != -1))
            {
                SDL.Clear();

                switch (_index)
                {
                    case 0:
                        {
                            // StartTime encodes 10:30 as 1030, matching the hour and minute passed
                            // to SetTime.
                            Parent.StartTime = 1030;
                            TimeManager.Instance.SetTime(Parent, 10, 30, 0);
                            // Without an override, the menu animates out and venue selection is
                            // pushed. With one, only the time is set.
                            if (overrideIdx == -1)
                            {
                                AnimateOut(ProcessVisual, () =>
                                {
                                    Parent.AddState(new GameStateVenueSelection(), false);
                                });
                            }
                        }
                        break;
                    case 1:
                        {
                            Parent.StartTime = 1430;
                            TimeManager.Instance.SetTime(Parent, 14, 30, 0);
                            if (overrideIdx == -1)
                            {
                                AnimateOut(ProcessVisual, () =>
                                {
                                    Parent.AddState(new GameStateVenueSelection(), false);
                                });
                            }
                        }
                        break;
                    case 2:
                        {
                            Parent.StartTime = 1800;
                            TimeManager.Instance.SetTime(Parent, 18, 00, 0);
                            if (overrideIdx == -1)
                            {
                                AnimateOut(ProcessVisual, () =>
                                {
                                    Parent.AddState(new GameStateVenueSelection(), false);
                                });
                            }
                        }
                        break;
                    // Returns to the format menu. Nothing happens when the index comes from an
                    // override.
                    case 3:
                        {
                            if (overrideIdx == -1)
                            {
                                AnimateOut(ProcessVisual, () =>
                                {
                                    Parent.AddState(new GameStateFormatMenu(), false);
                                });
                            }
                        }
                        break;
                }
            }
        }

        public override void ProcessInput(float ms)
        {
            Process(ms, -1);
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this);
            UIHeaderManager.Instance.ShowHeader("SELECT STARTING TIME", true,
                "BACK", true, new Action(() =>
                {
                    this.ForceESC();
                }), null, false, null, AnimatingOut);

            RenderBase(ms);
            RenderBack(ms);
            ShowBackButton();
            RenderCursor();
            ProcessAnimation();

            // Tutorials are drawn only in Test mode, the only mode where Process sets tutorial
            // text.
            if (Parent.Mode == GameInstance.GameMode.Test)
                ProcessTutorials();
        }
    }
}
