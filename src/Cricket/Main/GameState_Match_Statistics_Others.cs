/*
 * Three menus that open further screens from a match: statistics charts, batting statistics, and
 * save/load. Each lays out a centred column of equal-sized buttons and tracks the selection from
 * mouse and keys. On a click or a fresh Enter press, it animates out and then adds the chosen
 * screen to Parent with AddState. The two statistics menus build their buttons on the first
 * ProcessInput, because the button set depends on Parent's match mode or innings. The file menu
 * builds its fixed pair in the constructor.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Input;
using Utility.Graphics;

namespace Cricket.Main
{
    /// <summary>
    /// Match statistics menu: RUN RATE and MANHATTAN are always shown, WORM only outside Test mode.
    /// </summary>
    [Serializable]
    public class GameStateGameMatchStatsMenu : GameStateMenu
    {
        public GameStateGameMatchStatsMenu()
        {
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();
            // Centres the column on a block of (BUTTON_HEIGHT + BUTTON_PADDING) per gap plus one
            // BUTTON_HEIGHT. Test mode has one gap (two buttons), other modes two (three buttons).
            // For example, with height 40, padding 10 and INNER_HEIGHT 600, a non-Test block is
            // 140 pixels and sy = 20 + 290 - 70 = 240.
            int sy = 20 + (OpenGL.INNER_HEIGHT - 20) / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * (Parent.Mode == GameInstance.GameMode.Test ? 1 : 2) + UICore.BUTTON_HEIGHT) / 2;
            // Each option has a fixed id, so dropping WORM in Test mode leaves RUN RATE as 1 and
            // MANHATTAN as 3, still matching the switch cases.
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, sy, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, sy + UICore.BUTTON_HEIGHT, "RUN RATE", 1));
            sy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            if (Parent.Mode != GameInstance.GameMode.Test)
            {
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, sy, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, sy + UICore.BUTTON_HEIGHT, "WORM", 2));
                sy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, sy, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, sy + UICore.BUTTON_HEIGHT, "MANHATTAN", 3));
        }

        public override void ProcessInput(float ms)
        {
            // Built on the first input frame rather than in the empty constructor, since the
            // layout reads Parent.Mode.
            if (firstRun)
            {
                firstRun = false;
                CreateMenu(false);
            }
            // Input is handled only while the menu is active and CanInteract allows it;
            // ProcessESC(false) runs before the confirm check on each such frame.
            if (!IsDone && CanInteract())
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();
                ProcessESC(false);
                if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear();
                    // _index is matched against the ids given to the options in CreateMenu, not
                    // their positions.
                    switch (_index)
                    {
                        case 1:
                            // The next screen is added only in the completion callback, after this
                            // menu has finished animating out.
                            AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                            {
                                Parent.AddState(new GameStateRunRateScorecard());
                            });
                            break;
                        case 2:
                            AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                            {
                                Parent.AddState(new GameStateWormScorecard());
                            });
                            break;
                        case 3:
                            AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                            {
                                Parent.AddState(new GameStateManhattanScorecard());
                            });
                            break;
                        case 4:
                            AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                            {
                                Parent.AddState(new GameStateOverSummary());
                            });
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is drawn for an invalid state. Otherwise this draws the background, a header
        /// whose BACK action calls ForceESC, the buttons, a back button, the cursor, and the
        /// running animation.
        /// </summary>
        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }
            BackgroundManager.Instance.Draw(this, true);
            UIHeaderManager.Instance.ShowHeader("MATCH STATISTICS", true, "BACK", true, delegate ()
            {
                ForceESC();
            }, null, false, null, AnimatingOut);

            RenderBase(ms);
            RenderBack(ms);
            ShowBackButton();
            RenderCursor();
            ProcessAnimation();
        }
    }

    /// <summary>
    /// Batting statistics menu. If any recorded inning was simulated, only SCORECARD and
    /// PARTNERSHIPS are offered; otherwise WAGON WHEEL and SPIDER are added.
    /// </summary>
    [Serializable]
    public class GameStateGameBattingStatsMenu : GameStateMenu
    {
        public GameStateGameBattingStatsMenu()
        {
            firstRun = true;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();
            bool simulated = false;
            // Null entries are skipped, and the scan stops at the first simulated inning found.
            for (int i = 0; i < Parent.InningStatistics.Length; i++)
            {
                if (Parent.InningStatistics[i] != null && Parent.InningStatistics[i].Simulated)
                {
                    simulated = true;
                    break;
                }
            }
            // count drives the centring: 4 buttons give three gaps. With the example sizes above,
            // the block is 3 * 50 + 40 = 190 pixels.
            int count = (simulated) ? 2 : 4;
            int sy = 20 + (OpenGL.INNER_HEIGHT - 20) / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * (count - 1) + UICore.BUTTON_HEIGHT) / 2;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, sy, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, sy + UICore.BUTTON_HEIGHT, "SCORECARD", 1));
            sy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, sy, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, sy + UICore.BUTTON_HEIGHT, "PARTNERSHIPS", 2));
            sy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            if (!simulated)
            {
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, sy, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, sy + UICore.BUTTON_HEIGHT, "WAGON WHEEL", 3));
                sy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, sy, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, sy + UICore.BUTTON_HEIGHT, "SPIDER", 4));
            }
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                // The button set depends on Parent's innings, so it is built on the first input
                // frame.
                CreateMenu(false);
                firstRun = false;
            }
            if (!IsDone && CanInteract())
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();
                ProcessESC(false);
                if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear();
                    switch (_index)
                    {
                        case 1:
                            AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                            {
                                Parent.AddState(new GameStateBatsmanScorecard(false, true));
                            });
                            break;
                        case 2:
                            AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                            {
                                Parent.AddState(new GameStatePartnershipScorecard());
                            });
                            break;
                        case 3:
                            AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                            {
                                Parent.AddState(new GameStateWagonWheel());
                            });
                            break;
                        case 4:
                            AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                            {
                                Parent.AddState(new GameStateSpider());
                            });
                            break;
                    }
                }
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }
            BackgroundManager.Instance.Draw(this, true);
            UIHeaderManager.Instance.ShowHeader("BATTING STATISTICS", true, "BACK", true, delegate ()
            {
                ForceESC();
            }, null, false, null, AnimatingOut);

            RenderBase(ms);
            RenderBack(ms);
            ShowBackButton();
            RenderCursor();
            ProcessAnimation();
        }
    }

    /// <summary>
    /// File menu with fixed SAVE and LOAD buttons. Both open GameStateFileMenu, passing true for
    /// save and false for load.
    /// </summary>
    [Serializable]
    public class GameStateGameFileMenu : GameStateMenu
    {
        public GameStateGameFileMenu()
        {
            // CreateMenu reads only screen and UICore sizes, so it can run in the constructor.
            CreateMenu(false);
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();
            // Centres two buttons: the block is two BUTTON_HEIGHTs plus one BUTTON_PADDING, and
            // half of that is taken from the centre line.
            int sy = 20 + (OpenGL.INNER_HEIGHT - 20) / 2 - (UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING + UICore.BUTTON_HEIGHT) / 2;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, sy, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, sy + UICore.BUTTON_HEIGHT, "SAVE", 1));
            sy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, sy, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, sy + UICore.BUTTON_HEIGHT, "LOAD", 2));
        }

        public override void ProcessInput(float ms)
        {
            if (!IsDone && CanInteract())
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();
                ProcessESC(false);
                if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear();
                    switch (_index)
                    {
                        case 1:
                            AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                            {
                                Parent.AddState(new GameStateFileMenu(true));
                                // fadedOut is reset after the file screen is added; the statistics
                                // menus above leave it unchanged.
                                fadedOut = false;
                            });
                            break;
                        case 2:
                            AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                            {
                                Parent.AddState(new GameStateFileMenu(false));
                                fadedOut = false;
                            });
                            break;
                    }
                }
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }
            BackgroundManager.Instance.Draw(this, true);
            UIHeaderManager.Instance.ShowHeader("FILE OPTIONS", true, "BACK", true, delegate ()
            {
                ForceESC();
            }, null, false, null, AnimatingOut);

            RenderBase(ms);
            RenderBack(ms);
            ShowBackButton();
            RenderCursor();
            ProcessAnimation();
        }
    }
}
