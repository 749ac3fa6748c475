/*
 * Shows the simulation menu, which offers to skip a set number of overs or the rest of the innings
 * and, when the side is managed, a manage mode. CreateMenu stacks the buttons in a centred column;
 * ProcessInput maps the chosen option id onto the quick-simulation fields of Parent (QuickSim,
 * QuickSimEnd, WasSimulated). After the exit animation it pops several states off Parent's state
 * stack. The menu is first built by ProcessInput, not by the constructor: the constructor sets
 * firstRun and the first input pass calls CreateMenu.
 */
namespace Cricket.Main
{
    using Cricket.Main.UI;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using global::Utility.Graphics;
    using global::Utility.Input;

    /// <summary>
    /// The simulation menu
    /// </summary>
    [Serializable]
    public class GameStateSimulationMenu : GameStateMenu
    {
        /// <summary>
        /// Creates a menu
        /// </summary>
        /// <param name="onlyList">Only list</param>
        public override void CreateMenu(bool onlyList = false)
        {
            // Restores the highlighted option saved in prevIndex and clears prevIndex to -1, so
            // the restore happens only once.
            if (prevIndex != -1)
            {
                _index = prevIndex; prevIndex = -1;
            }

            _option = new List<MenuOption>();

            // count2 is one less than the number of buttons to be built. Test mode has four over
            // buttons plus INNING, other modes three plus INNING, and a managed side adds MANAGE
            // MODE.
            int count2 = Parent.Mode == GameInstance.GameMode.Test ? 4 : 3;

            if (Main.GameObject.TeamManager.Instance.IsManagedBowling(Parent) ||
                Main.GameObject.TeamManager.Instance.IsManagedBatting(Parent))
            {
                count2++;
            }

            // Centres the column inside the inner area between 20 and INNER_HEIGHT-20 by going up
            // half of (count2 + 1) button heights. For example, a non-Test unmanaged game has
            // count2 = 3, so the first button is 2 button heights above the middle; padding is not
            // part of this offset.
            int start = 20 + ((OpenGL.INNER_HEIGHT - 40) / 2) - ((count2 * UICore.BUTTON_HEIGHT) + UICore.BUTTON_HEIGHT) / 2;
            
            _option.Add(new MenuOption(
                (OpenGL.INNER_WIDTH / 2) - UICore.BUTTON_WIDTH / 2,
               start,
                (OpenGL.INNER_WIDTH / 2) + UICore.BUTTON_WIDTH / 2,
               start + UICore.BUTTON_HEIGHT,
                "1 OVER",
                2
            ));
            // Each later button sits one button height plus padding below the one before. Ids 2,
            // 3, 4, 99, 5 and 999 are what ProcessInput switches on.
            start += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(
                (OpenGL.INNER_WIDTH / 2) - UICore.BUTTON_WIDTH / 2,
               start,
                (OpenGL.INNER_WIDTH / 2) + UICore.BUTTON_WIDTH / 2,
               start + UICore.BUTTON_HEIGHT,
                "5 OVERS",
                3
            ));
            start += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(
                (OpenGL.INNER_WIDTH / 2) - UICore.BUTTON_WIDTH / 2,
               start,
                (OpenGL.INNER_WIDTH / 2) + UICore.BUTTON_WIDTH / 2,
               start + UICore.BUTTON_HEIGHT,
                "10 OVERS",
                4
            ));
            // The 30 OVERS button (id 99) exists only in Test mode; other modes skip straight to
            // INNING.
            if (Parent.Mode == GameInstance.GameMode.Test)
            {
                start += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
                _option.Add(new MenuOption(
                    (OpenGL.INNER_WIDTH / 2) - UICore.BUTTON_WIDTH / 2,
                   start,
                    (OpenGL.INNER_WIDTH / 2) + UICore.BUTTON_WIDTH / 2,
                   start + UICore.BUTTON_HEIGHT,
                    "30 OVERS",
                    99
                ));
            }
            start += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(
                (OpenGL.INNER_WIDTH / 2) - UICore.BUTTON_WIDTH / 2,
               start,
                (OpenGL.INNER_WIDTH / 2) + UICore.BUTTON_WIDTH / 2,
               start + UICore.BUTTON_HEIGHT,
                "INNING",
                5
            ));
            // start is moved down before the managed check, so MANAGE MODE lands in the next slot
            // when it is added.
            start += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            if (Main.GameObject.TeamManager.Instance.IsManagedBatting(Parent) ||
                Main.GameObject.TeamManager.Instance.IsManagedBowling(Parent))
            {
                _option.Add(new MenuOption(
                    (OpenGL.INNER_WIDTH / 2) - UICore.BUTTON_WIDTH / 2,
                   start,
                    (OpenGL.INNER_WIDTH / 2) + UICore.BUTTON_WIDTH / 2,
                   start + UICore.BUTTON_HEIGHT,
                    "MANAGE MODE",
                    999
                ));
            }
        }

        /// <summary>
        /// Processes input
        /// </summary>
        /// <param name="ms">Time</param>
        public override void ProcessInput(float ms)
        {
            // The menu is built lazily on the first input pass, using the Parent mode and team
            // state at that moment.
            if (firstRun)
            {
                firstRun = false; CreateMenu();
            }

            UpdateOptionIndex();
            UpdateOptionIndexByKey();
            ProcessESC();

            // A mouse click acts only when an option is highlighted and no key navigation is in
            // progress; Enter acts only on the frame it goes down.
            if ((((SDL.LeftButton && _index != -1 && !keyPressed))) ||
                (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                SDL.Clear();
                // _index holds the id given to each MenuOption, not its position in the list.
                switch (_index)
                {
                    // Id 1 takes the same path as backing out with Escape.
                    case 1:
                        _ProcessESC(); break;
                    case 2:
                        Parent.liveAction = false;
                        Parent.ManagementSim = false;
                        Parent.QuickSim = true;
                        // QuickSimEnd is the over count at which quick simulation stops. For
                        // example, with 7 overs in the current innings it becomes 8 here, and the
                        // +5, +10 and +30 branches give 12, 17 and 37. WasSimulated grows by the
                        // same number of overs.
                        Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 1;
                        Parent.InningStatistics[Parent.InningNumber].WasSimulated++;
                        // The Simulation state's menu is rebuilt before this menu animates out, so
                        // it is up to date when shown.
                        Parent.Simulation.CreateMenu();
                        AnimateOut(new RenderCallback(ProcessVisual), delegate
                        {
                            // After the animation three states are popped. If any remain, the new
                            // top is popped as well and replaced by a new GameStateChooseDelivery
                            // that inherits that state's Parent, so play resumes at delivery
                            // choice.
                            Parent.RemoveState(); Parent.RemoveState();
                            Parent.RemoveState();
                            if (Parent.State.Count > 0)
                            {
                                GameState tmpState = Parent.PeekIntoState;
                                Parent.RemoveState();

                                GameState ss = new GameStateChooseDelivery();
                                ss.Parent = tmpState.Parent;
                                Parent.State.Push(ss);
                            }
                        });
                        break;
                    case 3:
                        Parent.liveAction = false;
                        Parent.ManagementSim = false;
                        Parent.QuickSim = true;
                        Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 5;
                        Parent.InningStatistics[Parent.InningNumber].WasSimulated += 5;
                        Parent.Simulation.CreateMenu();
                        AnimateOut(new RenderCallback(ProcessVisual), delegate
                        {
                            Parent.RemoveState(); Parent.RemoveState();
                            Parent.RemoveState();
                            if (Parent.State.Count > 0)
                            {
                                GameState tmpState = Parent.PeekIntoState;
                                Parent.RemoveState();

                                GameState ss = new GameStateChooseDelivery();
                                ss.Parent = tmpState.Parent;
                                Parent.State.Push(ss);
                            }
                        });
                        break;
                    case 4:
                        Parent.liveAction = false;
                        Parent.ManagementSim = false;
                        Parent.QuickSim = true;
                        Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 10;
                        Parent.InningStatistics[Parent.InningNumber].WasSimulated += 10;
                        Parent.Simulation.CreateMenu();
                        AnimateOut(new RenderCallback(ProcessVisual), delegate
                        {
                            Parent.RemoveState(); Parent.RemoveState();
                            Parent.RemoveState();
                            if (Parent.State.Count > 0)
                            {
                                GameState tmpState = Parent.PeekIntoState;
                                Parent.RemoveState();

                                GameState ss = new GameStateChooseDelivery();
                                ss.Parent = tmpState.Parent;
                                Parent.State.Push(ss);
                            }
                        });
                        break;
                    // Manage mode only sets ManagementSim and pops two states; it leaves QuickSim,
                    // QuickSimEnd and WasSimulated unchanged.
                    case 999:
                        Parent.ManagementSim = true;
                        AnimateOut(new RenderCallback(ProcessVisual), delegate
                        {
                            Parent.RemoveState();
                            Parent.RemoveState();
                        });
                        break;
                    case 99:
                        Parent.liveAction = false;
                        Parent.ManagementSim = false;
                        Parent.QuickSim = true;
                        Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 30;
                        Parent.InningStatistics[Parent.InningNumber].WasSimulated += 30;
                        Parent.Simulation.CreateMenu();
                        AnimateOut(new RenderCallback(ProcessVisual), delegate
                        {
                            Parent.RemoveState(); Parent.RemoveState();
                            Parent.RemoveState();
                            if (Parent.State.Count > 0)
                            {
                                GameState tmpState = Parent.PeekIntoState;
                                Parent.RemoveState();

                                GameState ss = new GameStateChooseDelivery();
                                ss.Parent = tmpState.Parent;
                                Parent.State.Push(ss);
                            }
                        });
                        break;
                    // Whole-innings button. A fresh innings (no balls yet) outside Beach,
                    // HongKongSixes and Test modes can be run through SuperFastSim instead of
                    // ball-by-ball quick simulation.
                    case 5:
                        if (Parent.Mode != GameInstance.GameMode.Beach &&
                            Parent.Mode != GameInstance.GameMode.HongKongSixes &&
                            Parent.Mode != GameInstance.GameMode.Test && Parent.InningStatistics[Parent.InningNumber].Balls == 0)
                        {
                            // The fast path is taken outside career games, or in a career game
                            // where the player can neither bowl nor bat. Otherwise control falls
                            // through to the normal quick simulation below.
                            if (!Parent.IsCareer || (!Parent.CouldBowl && !Parent.CouldBat))
                            {
                                AnimateOut(new RenderCallback(ProcessVisual), delegate
                                {
                                    Parent.RemoveState(); Parent.RemoveState();
                                    Parent.RemoveState();
                                    // SuperFastSim runs after the three pops, and no
                                    // ChooseDelivery state is pushed on this path.
                                    Parent.SuperFastSim(Parent.InningNumber);
                                });
                                break;
                            }
                        }
                        Parent.liveAction = false;
                        Parent.ManagementSim = false;
                        Parent.QuickSim = true;
                        // 1000 is far beyond any innings length these buttons produce, so
                        // simulation carries on until the innings ends by other means;
                        // WasSimulated is raised by 90 for this choice.
                        Parent.QuickSimEnd = 1000;
                        Parent.InningStatistics[Parent.InningNumber].WasSimulated += 90;
                        Parent.Simulation.CreateMenu();
                        AnimateOut(new RenderCallback(ProcessVisual), delegate
                        {
                            Parent.RemoveState(); Parent.RemoveState();
                            Parent.RemoveState();
                            if (Parent.State.Count > 0)
                            {
                                GameState tmpState = Parent.PeekIntoState;
                                Parent.RemoveState();

                                GameState ss = new GameStateChooseDelivery();
                                ss.Parent = tmpState.Parent;
                                Parent.State.Push(ss);
                            }
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Processes visual components
        /// </summary>
        /// <param name="ms">Time</param>
        /// <param name="ms2">Time overlay</param>
        public override void ProcessVisual(float ms, float ms2)
        {
            // When the state is not valid to draw, the frame is skipped entirely.
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            Main.GameObject.BackgroundManager.Instance.Draw(this);

            // The header's Back action calls ForceESC; GameState.AnimatingOut is passed so the
            // header follows this state's exit animation.
            UIHeaderManager.Instance.ShowHeader("SIMULATION", true, "Back",
                true, delegate
                {
                    ForceESC();
                }, null, false, null, GameState.AnimatingOut);

            RenderBase(ms);
            RenderBack(ms);

            ShowBackButton();
            RenderCursor();
            
            // Advances the exit animation started by AnimateOut, whose callback carries out the
            // pending state pops.
            ProcessAnimation();
        }

        public GameStateSimulationMenu() : base()
        {
            // Marks the menu as not yet built, so the first ProcessInput call builds it.
            firstRun = true;
        }
    }
}
