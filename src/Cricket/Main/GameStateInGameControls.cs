/*
 * Lets the player switch the batting team and the bowling team between player and computer
 * control. Each button shows its team's current control as an image list. Choosing a button flips
 * that team's value in TeamManager.Instance.Controls, recomputes the current innings' clone-field
 * setting and rebuilds the menu. Tutorial entries 0 and 1 describe the two buttons.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Utility;

using Utility.Input;

using Utility.Graphics;
using OpenTK.Graphics;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateInGameControls : GameStateMenu
    {

        public GameStateInGameControls()
        {
            // Tutorial texts are paired by position with indices 0 and 1. The first text describes
            // the batting-team button, the second the bowling-team button.
            tutorialIndex = new List<int> { 0, 1 };
            tutorialText = new List<string> { "This is the batting team. Cycle through the control options by tapping this button.", "This is the bowling team. Cycle through the control options by tapping this button." };
        }

        public override void CreateMenu(bool onlyList = false)
        {
            // A saved selection becomes the current one, and prevIndex is reset to -1 so the saved
            // value is applied only once.
            if (prevIndex != -1)
            {
                _index = prevIndex;
                prevIndex = -1;
            }

            _option = new List<UI.MenuOption>();

            // Centres two buttons and one gap below a 20-pixel offset, halving INNER_HEIGHT - 40.
            // With H 40, P 10 and INNER_HEIGHT 480: 20 + 220 - 45 = 195.
            int y = 20 + (OpenGL.INNER_HEIGHT - 40) / 2 - (2 * UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING) / 2;

            // The team's control value, cast to int, picks the entry from the paired image and
            // label arrays: 0 gives "humankeyboard" and "Player", 1 gives "cpu" and "Computer".
            _option.Add(new UI.MenuOptionImageList(OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, Parent.BattingTeam, 0, false, "gui", "gui", new[] { "humankeyboard", "cpu" }, (int)TeamManager.Instance.Controls[Parent.BattingTeam], new[] { "Player", "Computer" }) as UI.MenuOption);
            y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
            _option.Add(new UI.MenuOptionImageList(OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, Parent.BowlingTeam, 1, false, "gui", "gui", new[] { "humankeyboard", "cpu" }, (int)TeamManager.Instance.Controls[Parent.BowlingTeam], new[] { "Player", "Computer" }) as UI.MenuOption);

        }

        /// <summary>
        /// Unlike the other menus, input here is not gated on IsDone or CanInteract.
        /// </summary>
        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                firstRun = false;
                CreateMenu();
            }
            UpdateOptionIndex();
            UpdateOptionIndexByKey();
            ProcessESC(false);
            if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                SDL.Clear();
                switch (_index)
                {
                    case 0:
                        {
                            // Adding 1 modulo 2 toggles between the two control values. For
                            // example, 1 becomes 2 % 2 = 0, and 0 becomes 1.
                            TeamManager.Instance.Controls[Parent.BattingTeam] = (TeamManager.Control)(((int)(TeamManager.Instance.Controls[Parent.BattingTeam] + 1)) % 2);
                            // The clone field is 0 when the CPU bowls without management, and
                            // otherwise takes the user's option value. It is recomputed after
                            // either toggle because both teams' controls feed IsCPUBowling and
                            // IsManagedBowling.
                            Parent.InningStatistics[Parent.InningNumber].CloneField= TeamManager.Instance.IsCPUBowling(Parent) && !TeamManager.Instance.IsManagedBowling(Parent) ? 0 : OptionsManager.Instance.CloneField;
                            // Rebuilding reads the new Controls values, so the button images and
                            // labels update right away.
                            CreateMenu();
                            return;
                        }

                    case 1:
                        {
                            TeamManager.Instance.Controls[Parent.BowlingTeam] = (TeamManager.Control)((((int)TeamManager.Instance.Controls[Parent.BowlingTeam]) + 1) % 2);
                            Parent.InningStatistics[Parent.InningNumber].CloneField = TeamManager.Instance.IsCPUBowling(Parent) && !TeamManager.Instance.IsManagedBowling(Parent) ? 0 : OptionsManager.Instance.CloneField;
                            CreateMenu();
                            return;
                        }

                    case 2:
                        _ProcessESC(false);
                        break;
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
            BackgroundManager.Instance.Draw(this);

            // Only the TEAM CONTROLS title is passed to the header. This screen adds no header
            // back action and does not call ShowBackButton.
            UI.UIHeaderManager.Instance.ShowHeader("TEAM CONTROLS");

            RenderBase(ms);
            RenderBack(ms);
            RenderCursor();
            ProcessAnimation();
            // Tutorials are stepped here, which shows the two button descriptions set in the
            // constructor.
            ProcessTutorials();
        }
    }
}
