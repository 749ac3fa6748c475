/*
 * Builds the tournament options menu and opens a new state for each choice. Which buttons appear
 * depends on whether the tournament is finished and whether it is a career. The fixtures, records
 * and career screens are pushed straight onto the parent's state stack with their Parent set by
 * hand. The file menu goes through Parent.AddState. Quit first pushes a confirmation dialog, and
 * confirming it runs ProcessQuit, which stops cloud work on the parent and on each child instance,
 * clears every state and returns to the main menu. As in the other menus, the list is built on the
 * first input frame.
 */
using System;
using System.Collections.Generic;

using OpenTK.Graphics;

namespace Cricket
{
    namespace Main
    {
        [Serializable]
        public class GameStateTournamentOptionsMenu : GameStateMenu
        {
            private int pool;
            private GameStateTournamentView view;

            public GameStateTournamentOptionsMenu(GameStateTournamentView _view, int _pool)
            {
                firstRun = true;
                pool = _pool;
                view = _view;
            }

            public override void CreateMenu(bool onlyList = false)
            {
                base._option = new List<UI.MenuOption>();
                // The multiplier is the number of gaps, so the block holds one more button than
                // the multiplier. Example for a running career tournament: 4 gaps gives 5 buttons,
                // and with H 40, P 10 and INNER_HEIGHT 480, y = 20 + 230 - (200 + 40)/2 = 130.
                int y = 20 + (global::Utility.Graphics.OpenGL.INNER_HEIGHT - 20) / 2 - ((UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING) * ((Parent.IsCareer ? 4 : 3) + (Parent.IsTournamentDone ? -1 : 0)) + UI.UICore.BUTTON_HEIGHT) / 2;


                // FIXTURES appears only while the tournament is still running. The option ids stay
                // fixed at 1 to 5 whichever buttons are shown, so the switch matches ids and never
                // positions.
                if (!Parent.IsTournamentDone)
                {
                    base._option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, "FIXTURES", 1, false));
                    y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
                }
                base._option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, "RECORDS", 2, false));
                y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
                // CAREER (id 3) is added only in career mode. It is also the only button whose
                // presence affects the multiplier above by +1.
                if (Parent.IsCareer)
                {
                    base._option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, "CAREER", 3, false));
                    y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
                }
                base._option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, "FILE", 4, false));
                y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
                base._option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, "QUIT", 5, false));
                y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
            }

            public override void ProcessInput(float ms)
            {
                if (firstRun)
                {
                    CreateMenu(false);
                    base.firstRun = false;
                }
                if (!IsDone && CanInteract())
                {
                    base.UpdateOptionIndex(null);
                    UpdateOptionIndexByKey();
                    ProcessESC(false, null, null);
                    if ((global::Utility.Input.SDL.LeftButton && _index != -1 && !base.keyPressed) || (global::Utility.Input.SDL.Key(global::Utility.Input.SDL.SDLK_ENTER) && !global::Utility.Input.SDL.OldKey(global::Utility.Input.SDL.SDLK_ENTER)))
                    {
                        global::Utility.Input.SDL.Clear(false, 300);
                        int selected = _index;
                        switch (selected)
                        {
                            // Parent is set by hand because the new state is pushed onto
                            // Parent.State directly, not through AddState.
                            case 1:
                                {
                                    AnimateOut(ProcessVisual, () =>
                                    {
                                        // The stored pool is passed to the fixtures screen, which
                                        // is its only use in this menu.
                                        GameState gameState = new GameStateTournamentFixtures(pool);
                                        gameState.Parent = base.Parent;
                                        Parent.State.Push(gameState);
                                        base.fadedOut = false;
                                    });
                                    return;
                                }
                            case 2:
                                {
                                    AnimateOut(ProcessVisual, () =>
                                    {
                                        GameState gameState = new GameStateGamePlayerRecordsMenu();
                                        gameState.Parent = base.Parent;
                                        Parent.State.Push(gameState);
                                        base.fadedOut = false;
                                    });
                                    return;
                                }
                            case 3:
                                {
                                    // The career screen opens only in a non-manager career game.
                                    // Otherwise the button is accepted but does nothing.
                                    if (!Parent.isManager && Parent.IsCareer)
                                    {
                                        AnimateOut(ProcessVisual, () =>
                                        {
                                            GameState gameState = new GameStateGameCareerMenu();
                                            gameState.Parent = base.Parent;
                                            Parent.State.Push(gameState);
                                            base.fadedOut = false;
                                        });
                                        return;
                                    }
                                    return;
                                }
                            case 4:
                                {
                                    // The file menu goes through Parent.AddState, unlike the three
                                    // screens above that are pushed by hand.
                                    AnimateOut(ProcessVisual, () =>
                                    {
                                        Parent.AddState(new GameStateGameFileMenu());
                                    });
                                    return;
                                }
                            case 5:
                                // The dialog is pushed without animating this menu out. Confirm
                                // runs ProcessQuit, and cancel runs the empty ProcessNone, so
                                // cancelling changes nothing here.
                                GameState dialog = new GameStateDialog("WARNING!", "Are you sure you want to quit your game?", ProcessQuit, ProcessNone, true);
                                dialog.Parent = base.Parent;
                                Parent.State.Push(dialog);
                                return;
                            default:
                                return;
                        }
                    }
                }
            }

            /// <summary>
            /// Teardown order: simulation is switched off, the parent is disposed, cloud sessions
            /// are stopped, and then the state stack is replaced and the mode reset.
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
                    // Each child instance that has a Cloud is stopped. Children without one are
                    // skipped.
                    for (int i = 0; i < Parent.Child.Count; i++)
                    {
                        if (Parent.Child[i].Cloud != null)
                        {
                            Parent.Child[i].Cloud.Stop();
                        }
                    }
                }
                // Every state is removed before the main menu is added, so nothing from the
                // tournament remains under it.
                Parent.RemoveAllStates();
                Parent.AddState(new GameStateMainMenu());
                Parent.Mode = GameInstance.GameMode.None;
            }

            public void ProcessNone()
            {
            }

            /// <summary>
            /// Uses the same drawing sequence as the other menus, with an OPTIONS header whose BACK
            /// button runs ForceESC.
            /// </summary>
            public override void ProcessVisual(float ms, float ms2)
            {
                if (IsStateInvalid())
                {
                    Parent.SkipRender();
                    return;
                }
                GameObject.BackgroundManager.Instance.Draw(this, true);
                UI.UIHeaderManager.Instance.ShowHeader("OPTIONS", true, "BACK", true, new Action(() =>
                {
                    ForceESC(null);
                }), null, false, null, AnimatingOut);
                base.RenderBase(ms);
                base.RenderBack(ms);
                base.ShowBackButton();
                RenderCursor();
                ProcessAnimation();
                ProcessTutorials(-1);
            }
        }
    }
}
