/*
 * Shows the career options screen: a horizontally centred column of five buttons, each leading to
 * another career screen. The buttons are built on the first ProcessInput call, not in the
 * constructor, through the firstRun flag. Each later input call moves the highlighted option and
 * handles escape. On a click or a fresh Enter press, it plays the exit animation and then pushes
 * the chosen screen onto Parent.State with the same Parent. ProcessVisual draws the screen each
 * frame and skips rendering while the state is invalid.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateGameCareerOptionsMenu : GameStateMenu
    {
        public GameStateGameCareerOptionsMenu() 
            : base()
        {
            firstRun = true;
        }
            
        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>(); 

            // The first button starts at the midpoint of the area below a 20 offset, raised by
            // half of (BUTTON_HEIGHT + BUTTON_PADDING) * 3 + 2 * BUTTON_HEIGHT; with integer
            // division and, say, INNER_HEIGHT 480, BUTTON_HEIGHT 40 and BUTTON_PADDING 10, that is
            // 20 + 230 - 115 = 135.
            int top_y = 20 + (OpenGL.INNER_HEIGHT - 20)/2 - ((UICore.BUTTON_HEIGHT+UICore.BUTTON_PADDING)*3 + 2*UICore.BUTTON_HEIGHT)/2;
            // The last argument is one of the values 1 to 5 that the switch in ProcessInput
            // compares with _index, so these ids and those cases must be changed together.
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, top_y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, top_y + UICore.BUTTON_HEIGHT, "STATS", 1));
            // Each row moves down by one button height plus padding, so the five buttons are
            // stacked with equal gaps.
            top_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, top_y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, top_y + UICore.BUTTON_HEIGHT, "SKILLS", 2));
            top_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, top_y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, top_y + UICore.BUTTON_HEIGHT, "TRAINING", 3));
            top_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, top_y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, top_y + UICore.BUTTON_HEIGHT, "LIFESTYLE", 4));
            top_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, top_y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, top_y + UICore.BUTTON_HEIGHT, "SHOP", 5));
            top_y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
        }

        public override void ProcessInput(float ms)
        {
            // The menu is built here rather than in the constructor, so _option is only filled
            // once ProcessInput has run once.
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

                // A selection is either a left click while an option is highlighted (_index not
                // -1) and keyPressed is not set, or an Enter press on this frame only; comparing
                // Key with OldKey makes a held Enter fire once, not every frame.
                if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear(false);

                    // Only the ids 1 to 5 have cases, so any other _index does nothing.
                    switch (_index)
                    {
                        case 1: // Stats
                            // The next screen is created and pushed only inside the callback given
                            // to AnimateOut, after the exit animation, and fadedOut is cleared on
                            // this screen once the push is done.
                            AnimateOut(ProcessVisual, delegate {
                                GameState state = new GameStateGameCareerRecordsMenu(true);
                                state.Parent = Parent;
                                Parent.State.Push(state);
                                fadedOut = false;
                            });
                            break;
                        case 2: // Skills
                            AnimateOut(ProcessVisual, delegate {
                                GameState state = new GameStateGameCareerSkillsMenu();
                                state.Parent = Parent;
                                Parent.State.Push(state);
                                fadedOut = false;
                            });
                            break;
                        case 3: // Training
                            AnimateOut(ProcessVisual, delegate {
                                GameState state = new GameStateGameCareerTrainingMenu();
                                state.Parent = Parent;
                                Parent.State.Push(state);
                                fadedOut = false;
                            });
                            break;
                        case 4: // Lifestyle
                            AnimateOut(ProcessVisual, delegate {
                                GameState state = new GameStateGameCareerLifestyleMenu();
                                state.Parent = Parent;
                                Parent.State.Push(state);
                                fadedOut = false;
                            });
                            break;
                        case 5: // Shop
                            AnimateOut(ProcessVisual, delegate {
                                GameState state = new GameStateShopOptions();
                                state.Parent = Parent;
                                Parent.State.Push(state);
                                fadedOut = false;
                            });
                            break;
                    }
                }		
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {            
            // Check State Validity
            if (IsStateInvalid())
            {
                // While the state is invalid, the frame is skipped and nothing below is drawn or
                // animated.
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this);

            // The header's BACK callback calls ForceESC(null), so the header button and the escape
            // handling both lead out of this screen.
            UIHeaderManager.Instance.ShowHeader("OPTIONS", true, "BACK", true, delegate { ForceESC(null); }, null, false, null, GameState.AnimatingOut);

            RenderBase(ms);

            RenderBack(ms);

            ShowBackButton();

            RenderCursor();

            ProcessAnimation();
            
            ProcessTutorials();
        }
    }
}
