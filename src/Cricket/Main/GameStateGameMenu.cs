/*
 * Shows the pause menu of a game in progress, with up to six buttons. Some buttons appear only
 * when the current innings is valid or when management options exist. Every choice except quit
 * animates this menu out and adds the matching submenu through Parent.AddState. Quit pushes a
 * confirmation dialog whose confirm handler tears the game down and returns to the main menu. The
 * option list, including the quick-simulation tutorial note, is built on the first input frame.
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
    public class GameStateGameMenu : GameStateMenu
    {
        public GameStateGameMenu()
        {
            firstRun = true;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            // After a quick simulation, a tutorial entry with index 3 explains that statistics are
            // unavailable. The index and text lists are paired by position.
            if (Parent.UsedFastSim)
            {
                tutorialIndex = new List<int> { 3 };
                tutorialText = new List<string> { "Statstics are unavailable as you used the quick simulation." };
            }

            _option = new List<MenuOption>();
            // Management is offered as soon as NumberOfOptions reports at least one option.
            bool manage = GameStateGameManageMenu.NumberOfOptions(Parent) > 0;
            // MATCH and STATISTICS, like MANAGEMENT, need an innings: the tournament view's pause
            // menu has none between matches.
            bool match = Parent.IsInningValid(Parent.InningNumber);
            // Centres 6 buttons (5 gaps) with both, one fewer without management, two fewer
            // without an innings.
            int yPos = 20 + (OpenGL.INNER_HEIGHT - 20) / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * ((manage ? 1 : 0) + (match ? 2 : 0) + 2) + UICore.BUTTON_HEIGHT) / 2;

            // The ids stay fixed at 1 to 6 whatever is shown, so the switch matches ids and never
            // positions. With neither an innings nor management, only OPTIONS, FILE and QUIT
            // appear, centred as three buttons.
            if (match)
            {
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, yPos, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, yPos + UICore.BUTTON_HEIGHT, "MATCH", 1));
                yPos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }
            if (manage)
            {
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, yPos, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, yPos + UICore.BUTTON_HEIGHT, "MANAGEMENT", 2));
                yPos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }
            // STATISTICS shares MATCH's condition but is added after MANAGEMENT, so the order is
            // MATCH, MANAGEMENT, STATISTICS.
            if (match)
            {
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, yPos, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, yPos + UICore.BUTTON_HEIGHT, "STATISTICS", 3));
                yPos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, yPos, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, yPos + UICore.BUTTON_HEIGHT, "OPTIONS", 4));
            yPos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, yPos, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, yPos + UICore.BUTTON_HEIGHT, "FILE", 5));
            yPos += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, yPos, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, yPos + UICore.BUTTON_HEIGHT, "QUIT", 6));
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                CreateMenu();
                firstRun = false;
            }
            if (!IsDone && CanInteract())
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();
                ProcessESC(false);
                // A choice counts on a left click over an option with no key press in progress, or
                // on the single frame Enter goes down.
                if ((SDL.LeftButton && _index != -1 && !keyPressed) ||
                    (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear();
                    // There is no default case. An index of -1, from Enter with nothing selected,
                    // matches no case and does nothing.
                    switch (_index)
                    {
                        case 1:
                            AnimateOut(ProcessVisual, () =>
                            {
                                Parent.AddState(new GameStateGameMatchMenu());
                            });
                            break;
                        case 2:
                            AnimateOut(ProcessVisual, () =>
                            {
                                Parent.AddState(new GameStateGameManageMenu());
                            });
                            break;
                        case 3:
                            AnimateOut(ProcessVisual, () =>
                            {
                                Parent.AddState(new GameStateGameStatsMenu());
                            });
                            break;
                        case 4:
                            AnimateOut(ProcessVisual, () =>
                            {
                                Parent.AddState(new GameStateOptionsMenu());
                            });
                            break;


                        case 5:
                            AnimateOut(ProcessVisual, () =>
                            {
                                Parent.AddState(new GameStateGameFileMenu());
                            });
                            break;
                        case 6:
                            // The dialog goes on top without animating this menu out. Confirm runs
                            // ProcessQuit, and cancel runs the empty ProcessNone.
                            GameState gameState = new GameStateDialog("WARNING!", "Are you sure you want to quit your game?", ProcessQuit, ProcessNone);
                            gameState.Parent = base.Parent;
                            Parent.State.Push(gameState);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Tears the game down in the same order as the tournament options quit, but also resets
        /// the practice mode.
        /// </summary>
        public void ProcessQuit()
        {
            GameObject.OptionsManager.Instance.Simulate = false;
            Parent.Dispose();
            if (Parent.Cloud != null)
            {
                Parent.Cloud.Stop();
            }
            if (Parent.Child.Count > 0)
            {
                for (int i = 0; i < Parent.Child.Count; i++)
                {
                    if (Parent.Child[i].Cloud != null)
                    {
                        Parent.Child[i].Cloud.Stop();
                    }
                }
            }
            Parent.RemoveAllStates();
            Parent.AddState(new GameStateMainMenu());

            Parent.Mode = GameInstance.GameMode.None;
            // Clearing the practice mode means the next game does not start in it.
            Parent.IsPracticing = GameInstance.PracticeMode.None;
        }
        public void ProcessNone()
        {

        }

        /// <summary>
        /// The background and the PAUSED header are drawn first, so the buttons, the back control
        /// and the cursor appear over them.
        /// </summary>
        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }
            BackgroundManager.Instance.Draw(this);

            UIHeaderManager.Instance.ShowHeader("PAUSED", true, "BACK", true, () =>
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
