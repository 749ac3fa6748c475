/*
 * Runs the menu that assigns each of the two teams to a human player or the computer. CreateMenu
 * builds two image lists, batting team first and bowling team second, and each one shows that
 * team's current setting from TeamManager. Process toggles a setting on a click or Enter and
 * rebuilds the menu. Next records the simulate flag on the parent and pushes the lineup selection
 * state. ChooseRandom is a separate path that uses a coin flip to decide which team the computer
 * plays.
 */
using System;
using System.Collections.Generic;
using Utility.Graphics;
using Cricket.Resources.Maths;
using Utility.Input;
using Cricket.Main;
using Cricket.Main.UI;
using Cricket.Resources;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateControlSelection : GameStateMenu
    {
        /// <summary>
        /// Toggled by options 20 and 21 and copied to the parent's SimulateFromStart in Next.
        /// </summary>
        private bool simulate;

        public GameStateControlSelection()
        {
            this.enterAnimate = false;
        }

        public void ChooseRandom()
        {
            MersenneTwister r = Cricket.Resources.Maths.Random.Rand;

            // Controls is cleared first, so only the two teams set below remain.
            TeamManager.Instance.Controls.Clear();

            if (r.NextDouble() < 0.5)
            {
                TeamManager.Instance.Set(Parent.BattingTeam, TeamManager.Control.CPU);
                TeamManager.Instance.Set(Parent.BowlingTeam, TeamManager.Control.HumanKeyboard);
            }
            else
            {
                TeamManager.Instance.Set(Parent.BowlingTeam, TeamManager.Control.CPU);
                TeamManager.Instance.Set(Parent.BattingTeam, TeamManager.Control.HumanKeyboard);
            }
        }

        public override void CreateMenu(bool onlyList = false)
        {
            if (this.prevIndex != -1)
            {
                this._index = this.prevIndex;
                this.prevIndex = -1;
            }

            this._option = new List<MenuOption>();

            // Centres the block of two buttons and one padding gap vertically within the screen,
            // leaving a 20-pixel border on each side.
            int y = 20 + ((OpenGL.INNER_HEIGHT - 40) / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) + UICore.BUTTON_HEIGHT) / 2);

            // The selected image is the team's control value cast to int, so the enum order must
            // match the image and label arrays. Both teams need an entry in Controls before the
            // menu is built.
            this._option.Add(new MenuOptionImageList(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + UICore.BUTTON_HEIGHT, Parent.BattingTeam, 0, false, "gui", "gui", new string[] { "humankeyboard", "cpu" } , (int) TeamManager.Instance.Controls[Parent.BattingTeam], new string[] { "Player", "Computer" }));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            this._option.Add(new MenuOptionImageList(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + UICore.BUTTON_HEIGHT, Parent.BowlingTeam, 1, false, "gui", "gui", new string[] { "humankeyboard", "cpu" } , (int) TeamManager.Instance.Controls[Parent.BowlingTeam], new string[] { "Player", "Computer" }));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
        }

        public override void Process(float ms, int overrideIdx)
        {
            if (this.firstRun)
            {
                this.firstRun = false;
                this.CreateMenu();
            }

            this.UpdateOptionIndex(null);
            this.UpdateOptionIndexByKey();
            ProcessESC(false, null, null);

            // Enter counts only on the frame it is first pressed, so holding it down does not
            // toggle repeatedly.
            if ((SDL.LeftButton && this._index != -1 && !this.keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                SDL.Clear(false, 300);

                switch (this._index)
                {
                    case 0:
                        // Adding one modulo 2 flips between the two control values, 0 to 1 and 1
                        // to 0, and the rebuilt menu then shows the new choice.
                        TeamManager.Instance.Controls[Parent.BattingTeam] = (TeamManager.Control) ((((int) TeamManager.Instance.Controls[Parent.BattingTeam]) + 1) % 2);
                        this.CreateMenu();
                        break;
                    case 1:
                        TeamManager.Instance.Controls[Parent.BowlingTeam] = (TeamManager.Control) ((((int) TeamManager.Instance.Controls[Parent.BowlingTeam]) + 1) % 2);
                        this.CreateMenu();
                        break;
                    case 2:
                        this.Next(overrideIdx);
                        break;
                    case 4:
                        this.AnimateOut(this.ProcessVisual, () =>
                        {
                            // Going back to team selection happens only when no override index was
                            // passed.
                            if (overrideIdx == -1)
                            {
                                Parent.AddState(new GameStateTeamSelection(), false);        
                            }
                            
                        });
                        break;
                    case 20:
                    case 21:
                        this.simulate = !this.simulate;
                        this.CreateMenu();
                        break;
                }
            }
        }

        private void Next(int overrideIdx = -1)
        {
            (Parent).SimulateFromStart = this.simulate;
            // With an override index the simulate flag is still stored, but no new state is
            // pushed.
            if (overrideIdx == -1)
            {
                Parent.AddState(new GameStateLineupSelection(true), false);
            }
        }

        public override void ProcessInput(float ms)
        {
            this.Process(ms, -1);
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this, true);

            UIHeaderManager.Instance.ShowHeader("ASSIGN CONTROLS", true, "BACK", true, () =>
            {
                ForceESC(null);
            }, "OK", true, () =>
            {
                Next();
            }, AnimatingOut);

            // Options are drawn in two passes with the selected one last, so it appears on top of
            // the others.
            for (int i = 0; i < this._option.Count; i++)
            {
                if (this._index != this._option[i].Index)
                {
                    this._option[i].Draw(this._index, ms);
                }
            }

            for (int i = 0; i < this._option.Count; i++)
            {
                if (this._index == this._option[i].Index)
                {
                    this._option[i].Draw(this._index, ms);
                }
            }

            ShowBackButton();
            RenderCursor();

            ProcessFadeIn();
        }
    }
}
