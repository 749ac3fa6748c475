/*
 * Offers four statistics views, batting, bowling, match and a match-state summary, and opens the
 * chosen one after animating this menu out. Unlike the other menus here, the option list is built
 * in the constructor. This works because its layout reads only screen and button constants, never
 * Parent.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Utility;

using Utility.Input;

using Utility.Graphics;
using OpenTK.Graphics;
using Cricket.Main.UI;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateGameStatsMenu : GameStateMenu
    {
        public GameStateGameStatsMenu()
        {
            CreateMenu();
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            // Centres four buttons with three gaps. With H 40, P 10 and INNER_HEIGHT 480: (150 +
            // 40)/2 = 95, so y = 20 + 230 - 95 = 155.
            int yPos = 20 + (OpenGL.INNER_HEIGHT - 20) / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * 3 + UICore.BUTTON_HEIGHT) / 2;

            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, yPos, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, yPos + UICore.BUTTON_HEIGHT, "BATTING", 1));
            yPos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, yPos, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, yPos + UICore.BUTTON_HEIGHT, "BOWLING", 2));
            yPos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, yPos, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, yPos + UICore.BUTTON_HEIGHT, "MATCH", 3));
            yPos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, yPos, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, yPos + UICore.BUTTON_HEIGHT, "SUMMARY", 4));
        }

        public override void ProcessInput(float ms)
        {
            // There is no firstRun step here, because the list already exists from construction.
            if (!IsDone && CanInteract())
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();
                ProcessESC(false);
                if ((SDL.LeftButton && _index != -1 && !keyPressed) ||
                    (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear();
                    // Ids run from 1 to 4. Any other index, including -1 from Enter with nothing
                    // selected, does nothing.
                    switch (_index)
                    {
                        case 1:
                            AnimateOut(ProcessVisual, () =>
                            {
                                Parent.AddState(new GameStateGameBattingStatsMenu());
                            });
                            break;
                        case 2:
                            AnimateOut(ProcessVisual, () =>
                            {
                                Parent.AddState(new GameStateGameBowlingStatsMenu());
                            });
                            break;
                        case 3:
                            AnimateOut(ProcessVisual, () =>
                            {
                                Parent.AddState(new GameStateGameMatchStatsMenu());
                            });

                            break;

                        case 4:
                            AnimateOut(ProcessVisual, () =>
                            {
                                // The summary opens the match-state screen under its own "MATCH
                                // STATE" title.
                                Parent.AddState(new GameStateMatchState("MATCH STATE", false, true));
                            });
                            break;


                    }
                }
            }
        }

        /// <summary>
        /// Draws the STATISTICS header, whose BACK button runs ForceESC, then the buttons, the back
        /// control and the cursor.
        /// </summary>
        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }
            BackgroundManager.Instance.Draw(this);

            UIHeaderManager.Instance.ShowHeader("STATISTICS", true, "BACK", true, () =>
            {
                ForceESC();
            }, animation: AnimatingOut);

            RenderBase(ms);
            RenderBack(ms);
            ShowBackButton();
            RenderCursor();
            ProcessAnimation();
        }
    }
}
