/*
 * Shows the in-match options menu, which offers only the actions that fit the current moment of
 * play. CreateMenu reads the ball, the over in progress and the parent's state stack to decide
 * which optional buttons to add, then stacks them centred on screen. ProcessInput turns a click or
 * Enter press into an animated exit that pushes the chosen screen onto the parent. The menu is
 * built on the first ProcessInput call rather than in the constructor, because building it reads
 * Parent.
 */
using System;
using Cricket.Main.GameObject;
using OpenTK;
using Cricket.Main.UI;
using Cricket.Resources.Strings;
using System.Collections.Generic;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	[Serializable()]
    public class GameStateGameMatchMenu : GameStateMenu
    {
        public GameStateGameMatchMenu()
            : base()
        {
            this.firstRun = true;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            this._option = new List<MenuOption>();
			
			// A ball state other than None counts as a delivery already under way.
			bool touched = Cricket.Main.GameObject.Ball.Instance(Parent).State != Ball.BallState.None;
			// Counts as a free hit only if the ball is flagged FreeHit, the current over has at
			// least one ball and that last ball's Runs is odd.
			bool freeHit = Cricket.Main.GameObject.Ball.Instance(Parent).FreeHit && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0 && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball[Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count-1].Runs % 2 != 0;

			// This flag gates the FIELD button; CONDITIONS and LINEUPS are always added. It needs
			// no free hit and no delivery in progress, and either a human bowling side or a career
			// match where the player should captain.
			bool conditions = !freeHit && !touched && (!Cricket.Main.GameObject.TeamManager.Instance.IsCPUBowling(Parent) || (Parent.IsCareer && Parent.ShouldCaptain));
			bool replay = Parent.WaitTimes != null && Parent.WaitTimes.Count > 0 && Cricket.Main.GameObject.Ball.Instance(Parent).Replay.Count > 0;
			// The second element of the parent's state stack is checked for GameStateDeliver; an
			// empty or null stack shows the option.
			bool simulation = Parent.State == null || Parent.State.Count == 0 || Parent.State.ToArray()[1].GetType() != typeof(GameStateDeliver);

			if (this.Parent.IsCareer)
			{
				// In a career match where the player bats or bowls, SIMULATION is never offered.
				if (this.Parent.ShouldBat || Parent.ShouldBowl)
					simulation = false;
			}
            
			// Centres k = 2 + (optional buttons) buttons, whose height is (k-1) * (H + P) + H.
			// Example: only FIELD shown gives k = 3, so 2 * (H + P) + H, and the formula's count
			// term is 1 + 0 + 1 + 1 = 3, one less than the number of buttons shown.
			int y = 20 + ((OpenGL.INNER_HEIGHT - 20) / 2) - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * ((replay ? 1 : 0) + (simulation ? 1 : 0) + (conditions ? 1 : 0) + 1) + UICore.BUTTON_HEIGHT) / 2;

				this._option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2,
					y,
					OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2,
					y + UICore.BUTTON_HEIGHT,
					"CONDITIONS",
                    1, 
                    false));
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				this._option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2,
					y,
					OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2,
					y + UICore.BUTTON_HEIGHT,
					"LINEUPS",
                    2, 
                    false));
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			


			// Buttons appear in the order CONDITIONS, LINEUPS, FIELD, SIMULATION, REPLAY, but the
			// switch in ProcessInput picks by id (1, 2, 5, 3, 4), not by position.
			if (conditions)
			{
					this._option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2,
						y,
						OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2,
						y + UICore.BUTTON_HEIGHT,
						"FIELD",
						5,
						false));
					y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}

			if (simulation)
            {
                this._option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2,
                    y,
                    OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2,
                    y + UICore.BUTTON_HEIGHT,
                    "SIMULATION",
                    3, 
                    false));
                y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }

			if (replay)
			{
				// REPLAY is last, so y is not advanced after it.
				this._option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2,
					y,
					OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2,
					y + UICore.BUTTON_HEIGHT,
					"REPLAY",
					4, 
					false));
			}

            
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                CreateMenu();
                firstRun = false;
            }

            // Input is ignored once the menu is done or while CanInteract reports false.
            if (IsDone || !this.CanInteract())
                return;

            UpdateOptionIndex();
			this.UpdateOptionIndexByKey ();
			this.ProcessESC (false);

            // A mouse click needs a hovered option and no key press in progress; Enter fires only
            // on the frame it goes down, not while it is held.
            if (((SDL.LeftButton && _index != -1 && this.keyPressed == false) ||
				(SDL.Key (SDL.SDLK_ENTER) && !SDL.OldKey (SDL.SDLK_ENTER)))) 
            {
				SDL.Clear(false, 300);

                switch (_index)
                {
			case 1:
				// Each choice first animates this menu out and only then pushes the new state in
				// the completion callback.
				this.AnimateOut(ProcessVisual, () => {
					Parent.AddState(new GameStateConditions (), false);
				});
				break;
			case 2:
				this.AnimateOut(ProcessVisual, () => {
					Parent.AddState(new GameStateXI (), false);
				});
				break;
			case 3:
				this.AnimateOut(ProcessVisual, () => {
					Parent.AddState(new GameStateSimulationMenu (), false);
				});
				break;
			case 4:
				this.AnimateOut(ProcessVisual, () => {
					Parent.AddState(new GameStateReplay(), false);

					// Returning from a replay requires fadedOut to be reset, so it is cleared here
					// as the replay state is pushed.
					fadedOut = false;
				});
				break;
			case 5:
				this.AnimateOut(ProcessVisual, () => {
					Parent.AddState(new GameStateFieldEditor (), false);
				});
				break;

			}
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
			if (IsStateInvalid ())
			{
				Parent.SkipRender ();
				return;
			}

            BackgroundManager.Instance.Draw(this, true);

			UIHeaderManager.Instance.ShowHeader("MATCH OPTIONS", true, "BACK", true, () => {
				ForceESC();
			}, null, false, null, GameState.AnimatingOut);

            RenderBase(ms);
			RenderBack(ms);
			ShowBackButton ();
            RenderCursor();
			ProcessAnimation ();
        }

    }
}
