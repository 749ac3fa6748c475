/*
 * Shows a two-button menu before a tournament match that either starts the match for the player or
 * simulates it. Play closes this state and then calls the tournament view's Play. Simulate first
 * fetches the player's online account inside a modal, may spend one Hero Buck through a server
 * event, and only after that closes the state and calls the view's Simulate. The disabled flag
 * links the input handler and CreateMenu: every rebuild passes it to both buttons, so the menu is
 * rebuilt each time the flag changes.
 */
using System;
using System.Collections.Generic;

using OpenTK.Graphics;

namespace Cricket
{
    namespace Main
    {
        [Serializable]
        public class GameStateTournamentNextMenu : GameStateMenu
        {
            /// <summary>
            /// Keeps the tournament view that receives the final choice. Setting firstRun makes the
            /// first ProcessInput build the option list, so the constructor does not build it.
            /// </summary>
            public GameStateTournamentNextMenu(GameStateTournamentView _view, int _pool)
            {
                firstRun = true;
                pool = _pool;
                view = _view;
            }

            public override void CreateMenu(bool onlyList = false)
            {
                base._option = new List<UI.MenuOption>();
                // Starts below a 20-pixel top strip and centres a block of two buttons and one gap
                // in the remaining height. With INNER_HEIGHT 480, BUTTON_HEIGHT 40 and
                // BUTTON_PADDING 10: 20 + 230 - 45 = 205.
                int y = 20 + (global::Utility.Graphics.OpenGL.INNER_HEIGHT - 20) / 2 - (UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING + UI.UICore.BUTTON_HEIGHT) / 2;
                // Option ids 1 and 2 are the values the switch in ProcessInput matches on. Both
                // buttons take the current disabled flag, so the buttons show whether a choice is
                // pending.
                base._option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, "PLAY", 1, this.disabled));
                y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
                base._option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, "SIMULATE", 2, this.disabled));
                y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
            }

            public override void ProcessInput(float ms)
            {
                if (firstRun)
                {
                    CreateMenu(false);
                    base.firstRun = false;
                }
                // Input is read only while the state is not done and the base class allows
                // interaction.
                if (!IsDone && CanInteract())
                {
                    base.UpdateOptionIndex(null);
                    base.UpdateOptionIndexByKey();
                    base.ProcessESC(false, null, null);
                    // A choice counts on a left click while an option is under the cursor and no
                    // key press is in progress. It also counts on the single frame Enter goes
                    // down, because Key is true there and OldKey is false, so holding Enter fires
                    // only once.
                    if ((global::Utility.Input.SDL.LeftButton && base._index != -1 && !base.keyPressed) || (global::Utility.Input.SDL.Key(global::Utility.Input.SDL.SDLK_ENTER) && !global::Utility.Input.SDL.OldKey(global::Utility.Input.SDL.SDLK_ENTER)))
                    {
                        global::Utility.Input.SDL.Clear(false, 300);
                        int selected = _index;
                        switch (selected)
                        {
                            case 1:
                                // The flag is set and the menu rebuilt before the out-animation,
                                // so the buttons show the pending state while it runs. The state
                                // is removed from its parent before the view is told to play.
                                disabled = true;
                                CreateMenu(false);
                                AnimateOut(ProcessVisual, () =>
                                {
                                    Parent.RemoveState();
                                    view.Play();
                                });
                                return;
                            case 2:
                                {
                                    disabled = true;
                                    // Busy and disabled are both set while the account request is
                                    // outstanding. Each failure path below clears both and
                                    // rebuilds the menu.
                                    Busy = true;
                                    Action modal1 = null;
                                    // modal1 is declared before it is assigned so the modal body
                                    // can capture it and remove its own modal at the end.
                                    modal1 = Game.AddModal(() =>
                                    {
                                        UpdateInModal();
                                        CricketHeroesAndroid.MainActivity.Instance.GameSparkGetAccountDetails((response2) =>
                                        {
                                            // On an error response no currency is spent, the
                                            // buttons come back and a toast tells the player.
                                            if (response2.HasErrors)
                                            {
                                                disabled = false;
                                                Busy = false;

                                                CreateMenu(false);
                                                Game.AddToast("Could not fetch your account details", CricketHeroesAndroid.MainActivity.Emoji("fail"), null, null);
                                                CreateMenu(false);
                                                return;
                                            }
                                            // On an emulator the balance check and the spend are
                                            // skipped, and the match goes straight to simulation.
                                            if (global::Utility.Graphics.OpenGL.IsEmulator)
                                            {
                                                AnimateOut(ProcessVisual, () =>
                                                {
                                                    Parent.RemoveState();
                                                    view.Simulate();
                                                });
                                                return;
                                            }
                                            // Reads the hero_bucks balance and treats a missing
                                            // value as 0, so a missing entry blocks simulation
                                            // whenever charging is on.
                                            int amount = (int)(response2.Currencies.GetLong("hero_bucks") ?? 0);
                                            // With ChargeForSim off, a zero balance still passes,
                                            // and the spend event below is still sent.
                                            if (amount < 1 && Game.ChargeForSim)
                                            {
                                                disabled = false;
                                                Busy = false;

                                                CreateMenu(false);
                                                Game.AddToast("You need at least 1 Hero Buck to simulate your career game", CricketHeroesAndroid.MainActivity.Emoji("fail"), null, null);
                                                CreateMenu(false);
                                                return;
                                            }
                                            // The spend request carries an amount of 1 under
                                            // field_amount.
                                            Dictionary<string, object> _data = new Dictionary<string, object>();
                                            _data.Add("field_amount", 1);
                                            CricketHeroesAndroid.MainActivity.Instance.GameSparkEvent("event_spend", null, null, _data, (response) =>
                                            {
                                                // Simulation starts only after the spend succeeds.
                                                // As with Play, the state is removed before
                                                // view.Simulate is called.
                                                if (!response.HasErrors)
                                                {
                                                    AnimateOut(ProcessVisual, () =>
                                                    {
                                                        Parent.RemoveState();
                                                        view.Simulate();
                                                    });
                                                    return;
                                                }
                                                else
                                                {
                                                    // On a failed spend the buttons are re-enabled.
                                                    disabled = false;
                                                    Busy = false;
                                                    CreateMenu(false);
                                                    return;
                                                }
                                            }, 5);
                                        });

                                        // The modal is removed once GameSparkGetAccountDetails has
                                        // returned.
                                        Game.RemoveModal(modal1);
                                    }, false);
                                    return;
                                }
                            // Any other index does nothing, including -1, which occurs when Enter
                            // is pressed with nothing selected.
                            default:
                                return;
                        }
                    }
                }
            }

            public override void ProcessVisual(float ms, float ms2)
            {
                // When the state is invalid, it asks the parent to skip rendering for this frame
                // instead of drawing.
                if (IsStateInvalid())
                {
                    Parent.SkipRender();
                    return;
                }
                GameObject.BackgroundManager.Instance.Draw(this, true);
                // The header's BACK button goes through ForceESC. AnimatingOut is passed to the
                // header so the header animates together with the menu.
                UI.UIHeaderManager.Instance.ShowHeader("NEXT MATCH", true, "BACK", true, new Action(() =>
                {
                    ForceESC(null);
                }), null, false, null, AnimatingOut);
                // The buttons and the back control are drawn before the cursor, so the cursor is
                // drawn over them. Animation and tutorials are stepped afterwards.
                base.RenderBase(ms);
                base.RenderBack(ms);
                base.ShowBackButton();
                RenderCursor();
                ProcessAnimation();
                ProcessTutorials(-1);
            }

            private int pool;

            private GameStateTournamentView view;

            /// <summary>
            /// This value goes into every MenuOption built by CreateMenu. It stays true from a
            /// choice until a failure path resets it.
            /// </summary>
            private bool disabled = false;
        }
    }
}
