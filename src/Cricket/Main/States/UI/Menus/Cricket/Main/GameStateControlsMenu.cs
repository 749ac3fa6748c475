/*
 * Shows a controls help screen for batting or bowling, chosen by the mode field, drawn either as
 * gamepad or keyboard images. ProcessInput builds the two mode buttons on its first call, then
 * moves the selection by mouse or keys and acts on a click or a fresh Enter press. Selecting
 * BATTING or BOWLING only changes mode and rebuilds the buttons; ProcessVisual reads mode each
 * frame to title the header and choose the layout. Selection 0 fades the screen out, removes this
 * state from its parent and resets the parent's game mode.
 */
using System;
using System.Collections.Generic;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;
using Cricket.Main.UI;
using Cricket.Main.GameObject;

namespace Cricket.Main.States.UI.Menus.Cricket.Main
{
    [Serializable]
    public class GameStateControlsMenu : GameStateMenu
    {
        /// <summary>
        /// 0 shows the batting layout and any other value shows the bowling layout; the default of
        /// 0 opens the screen on batting.
        /// </summary>
        public int mode;

        public GameStateControlsMenu()
        {
            enterAnimate = false;
            firstRun = true;
        }

        /// <summary>
        /// The option list is replaced on every call, so calling it again after a mode switch
        /// leaves exactly the two buttons, at the same positions.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            // Buttons sit 30 units above the small bottom border, measured up from the inner
            // screen height.
            int y = OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - 30;
            // Centres the pair of buttons plus the padding between them: for example, with a width
            // of 1280, buttons 200 wide and padding 20, the pair spans 420, so BATTING starts at
            // 640 - 210 = 430 and BOWLING at 430 + 220 = 650.
            int x = OpenGL.INNER_WIDTH / 2 - (UICore.BUTTON_WIDTH + UICore.BUTTON_PADDING + UICore.BUTTON_WIDTH) / 2;
            _option.Add(new MenuOption(x, y, x + UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "BATTING", 1));
            x += UICore.BUTTON_WIDTH + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(x, y, x + UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "BOWLING", 2));
        }

        public void ProcessNone()
        {
        }

        public override void ProcessInput(float ms)
        {
            // The menu is built on the first input pass rather than in the constructor; the
            // constructor only sets firstRun so this happens once.
            if(firstRun)
            {
                firstRun = false;
                CreateMenu();
            }
            // The hovered option is updated from the mouse and then from the keys before the click
            // test below, so the test uses this frame's selection.
            UpdateOptionIndex();
            UpdateOptionIndexByKey();

            ProcessESC();

            // A click counts only when the pointer is on an option and keyPressed is false; Enter
            // counts only on the frame it goes down (OldKey false), so holding it does not repeat
            // the action.
            if ((SDL.LeftButton && _index != -1 && keyPressed == false) || (SDL.Key(SDL.SDLK_ENTER) && SDL.OldKey(SDL.SDLK_ENTER) == false))
            {
                SDL.Clear(false, 300);

                switch(_index)
                {
                    case 0:
                        // The state is removed and the parent's mode reset only after the fade-out
                        // finishes, in that order.
                        ModalRenderFadeOut(delegate
                        {
                            Parent.RemoveState();
                            Parent.Mode = GameInstance.GameMode.None;
                        });
                        break;
                    // Switching mode needs no other work here: ProcessVisual picks up the new
                    // value for the header and the control images on the next frame.
                    case 1:
                        mode = 0;
                        CreateMenu();
                        break;
                    case 2:
                        mode = 1;
                        CreateMenu();
                        break;
                }
            }
        }

        /// <summary>
        /// Face buttons form a diamond of 100-unit tiles: Y on top (y 100) and A below (y 300),
        /// both at width minus 300, with X to the left at width minus 400 and B to the right at
        /// width minus 200, both at y 200. The two sticks sit lower at y 375, the left at x 200 and
        /// the right at width minus 500.
        /// </summary>
        public void RenderGamepad()
        {
            if (mode == 0)
            {
                UICore.DrawHelpImage(OpenGL.INNER_WIDTH - 100 - 100 - 100, 100, OpenGL.INNER_WIDTH - 100 - 100 - 100 + 100, 200, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_Y.png", "Grounded front foot", 305, 70);
                UICore.DrawHelpImage(OpenGL.INNER_WIDTH - 100 - 100 - 100, 300, OpenGL.INNER_WIDTH - 100 - 100 - 100 + 100, 400, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_A.png", "Grounded back foot", 45, 70);
                UICore.DrawHelpImage(OpenGL.INNER_WIDTH - 100 - 100, 200, OpenGL.INNER_WIDTH - 100 - 100 + 100, 300, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_B.png", "Lofted back foot", 45, 70);
                UICore.DrawHelpImage(OpenGL.INNER_WIDTH - 100 - 100 - 100 - 100, 200, OpenGL.INNER_WIDTH - 100 - 100 - 100 - 100 + 100, 300, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_X.png", "Lofted front foot", 225, 70);
                UICore.DrawHelpImage(200, 375, 300, 475, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_Left_Stick.png", "Move batsman around crease", 225, 70);
                UICore.DrawHelpImage(OpenGL.INNER_WIDTH - 500, 375, OpenGL.INNER_WIDTH - 400, 475, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_Right_Stick.png", "Push stick to play a shot", 225, 70);
            }
            else
            {
                // In bowling only the top button and the two sticks carry labels; A, B and X get
                // empty labels and an extra true argument.
                UICore.DrawHelpImage(OpenGL.INNER_WIDTH - 100 - 100 - 100, 100, OpenGL.INNER_WIDTH - 100 - 100 - 100 + 100, 200, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_Y.png", "Select crease/pitch marker", 305, 70);
                UICore.DrawHelpImage(OpenGL.INNER_WIDTH - 100 - 100 - 100, 300, OpenGL.INNER_WIDTH - 100 - 100 - 100 + 100, 400, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_A.png", "", 45, 70, true);
                UICore.DrawHelpImage(OpenGL.INNER_WIDTH - 100 - 100, 200, OpenGL.INNER_WIDTH - 100 - 100 + 100, 300, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_B.png", "", 45, 70, true);
                UICore.DrawHelpImage(OpenGL.INNER_WIDTH - 100 - 100 - 100 - 100, 200, OpenGL.INNER_WIDTH - 100 - 100 - 100 - 100 + 100, 300, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_X.png", "", 225, 70, true);
                UICore.DrawHelpImage(200, 375, 300, 475, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_Left_Stick.png", "Move crease/pitch marker", 225, 70);
                UICore.DrawHelpImage(OpenGL.INNER_WIDTH - 500, 375, OpenGL.INNER_WIDTH - 400, 475, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "360_Right_Stick.png", "Push stick to adjust bowling pace", 225, 70);
            }
        }

        public void RenderKeyboard()
        {
            if (mode == 0)
            {
                int x = OpenGL.INNER_WIDTH - 100 - 100 - 50;
                int y = 115;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_I.png", "Grounded front foot", 215, 70); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_O.png", "Grounded back foot", 270, 70); x += 100;
                x = OpenGL.INNER_WIDTH - 100 - 100 - 100 - 50 + 25; y += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_K.png", "Lofted front foot", 135, 70); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_L.png", "Lofted back foot", 45, 70); x += 100;
                x = 50; y = 115;
                // Q and W carry no label; the movement label is attached to E alone, for the whole
                // block of keys.
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_Q.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_W.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_E.png", "Move batsman around crease", 305, 70); x += 100;
                x = 125; y += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_A.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_S.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_D.png", "", 0, 0); x += 100;
                x = 150; y += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_Z.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_X.png", "", 0, 0); x += 100;
                // Only C is labelled in the bottom row; in the bowling branch it stays blank.
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_C.png", "Hold to set power and play a shot", 45, 70); x += 100;
            }
            else
            {
                int x = OpenGL.INNER_WIDTH - 100 - 100 - 50;
                int y = 115;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_I.png", "Select crease/pitch marker", 305, 70); 
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_I.png", "Hold to adjust bowling pace", 90, 90); 
                // The left key block uses the same positions as the batting layout, so only the
                // labels differ between the modes.
                x = 50; y = 115;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_Q.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_W.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_E.png", "Move crease/pitch marker", 305, 70); x += 100;
                x = 125; y += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_A.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_S.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_D.png", "", 0, 0); x += 100;
                x = 150; y += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_Z.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_X.png", "", 0, 0); x += 100;
                UICore.DrawHelpImage(x, y, x + 100, y + 100, "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "controls" + Game.PATH_SEPARATOR + "Keyboard_White_C.png", "", 0, 0); x += 100;
            }
        }

        /// <summary>
        /// The choice is made every frame from SDL.useGamepad, so changing the input device
        /// switches the drawing at once.
        /// </summary>
        public void RenderControls()
        {
            if (SDL.useGamepad)
                RenderGamepad();
            else
                RenderKeyboard();
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            // When the state is invalid the parent skips rendering for this frame and nothing
            // below is drawn.
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this);
            
            // The header title follows mode: 0 gives "CONTROLS - BATTING" and any other value
            // gives "CONTROLS - BOWLING".
            UIHeaderManager.Instance.ShowHeader("CONTROLS - " + (mode == 0 ? "BATTING" : "BOWLING"), true, null, false, null, null, false, null, GameState.AnimatingOut);
            // Control images are drawn after the background and header and before the base, back
            // and cursor layers; the cursor is drawn last so it lies on top.
            RenderControls();
            RenderBase(ms);
            RenderBack(ms);
            ShowBackButton();
            RenderCursor();
            ProcessFadeIn();
        }
    }

}
