/*
 * Shows the options menu with three stacked buttons: gameplay settings, audio settings and a
 * tutorial reset. A click or a fresh Enter press acts on the current _index. Index 0 goes back,
 * indexes 1 and 3 animate out and push the gameplay or audio options state, and index 2 clears
 * saved settings and shows a notice.
 */
using System;
using System.Collections.Generic;
using Utility.Graphics;
using Utility.Input;
using Cricket.Main.GameObject.Config;
using Cricket.Main.UI;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateOptionsMenu : GameStateMenu
	{
		public GameStateOptionsMenu()
		{
			this.firstRun = true;
			this.CreateMenu();
		}
		public override void CreateMenu(bool onlyList = false)
		{
			this._option = new List<MenuOption>();
			// Centres the three-button block in the area below a 20-pixel top band: half of
			// INNER_HEIGHT - 20, less half of 3 heights plus 2 paddings.
			int y = 20 + (OpenGL.INNER_HEIGHT - 20) / 2 - (UICore.BUTTON_HEIGHT * 3 + 2 * UICore.BUTTON_PADDING) / 2;

			this._option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + UICore.BUTTON_HEIGHT, "GAME", 1));
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			this._option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + UICore.BUTTON_HEIGHT, "AUDIO", 3));
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			this._option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + UICore.BUTTON_HEIGHT, "RESET TUTORIALS", 2));
		}

		public override void ProcessInput(float ms)
		{
			if (!this.IsDone && this.CanInteract())
			{
				this.UpdateOptionIndex();
				this.UpdateOptionIndexByKey();
				this.ProcessESC();
                // Counts Enter only on the frame it goes down, so holding it fires once.
                bool enteredPressed = SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER);
				if ((SDL.LeftButton && this._index != -1 && !keyPressed) || enteredPressed)
				{
					// Consumes the click or key so the newly pushed state does not see the same
					// press.
					SDL.Clear(false);
					int index = this._index;
					switch (index)
					{
						case 0:
							this._ProcessESC();
							break;
						case 3:
                            // The new state is added only after the exit animation finishes.
                            this.AnimateOut(this.ProcessVisual, () => { this.Parent.AddState(new GameStateAudioOptionsMenu()); });
							break;
						case 2: {
							SettingsManager.Instance.Clear();
							this.ShowTutorial(-1, "Done! We'll show the tutorials one more time.", false);
							break;
						}
                        case 1:
                            this.AnimateOut(this.ProcessVisual, () => { this.Parent.AddState(new GameStateGamePlayOptionsMenu()); });
                            break;
					}
				}
			}
		}

		public override void ProcessVisual(float ms, float ms2)
		{
			// While this state is invalid, drawing is skipped entirely for the frame.
			if (this.IsStateInvalid())
			{
				this.Parent.SkipRender();
				return;
			}
			BackgroundManager.Instance.Draw(this);
			UIHeaderManager.Instance.ShowHeader("OPTIONS", true, "BACK", true, () => { this.ForceESC(); }, null, false, null, GameState.AnimatingOut);
			this.RenderBase(ms);
			this.RenderBack(ms);
			this.ShowBackButton();
			this.RenderCursor();
			this.ProcessAnimation();
		}
	}
}
