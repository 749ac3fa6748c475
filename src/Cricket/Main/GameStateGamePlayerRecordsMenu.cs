using System;
using System.Collections.Generic;

using Resources.Textures;

using OpenTK;


using OpenTK.Graphics;
using Utility.Graphics;
using Utility.Input;

using GameEngine.Database;
using GameEngine.Resources.Sound;
using Cricket.Main.UI;
using Cricket.Main.GameObject;

namespace Cricket.Main{
/// <summary>
/// Menu to choose between the batting, bowling and all-round records of the player
/// </summary>
[Serializable] public class GameStateGamePlayerRecordsMenu : GameStateMenu{
	/// <summary>
	/// Constructor, basically create menu
	/// </summary>
	public GameStateGamePlayerRecordsMenu() : base(){
		// Create the menu
		CreateMenu();
	}

	/// <summary>
	/// Called to create the menu buttons
	/// </summary>
	public override void CreateMenu(bool onlyList = false){
		_option = new List<MenuOption>();

		// Centres the stack of three buttons vertically below a 20-pixel top margin. The stack
		// height is 3 button heights plus 2 paddings.
		int y = 20 + (OpenGL.INNER_HEIGHT - 20) / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * 2 + UICore.BUTTON_HEIGHT) / 2;

		// The last argument is the index that the switch in ProcessInput matches on: 1 for
		// batting, 2 for bowling, 3 for all-round.
		_option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH  / 2 + UICore.BUTTON_WIDTH / 2, y + UICore.BUTTON_HEIGHT, "BATTING", 1, false));
		y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		_option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH  / 2 + UICore.BUTTON_WIDTH / 2, y + UICore.BUTTON_HEIGHT, "BOWLING", 2, false));
		y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		_option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH  / 2 + UICore.BUTTON_WIDTH / 2, y + UICore.BUTTON_HEIGHT, "ALL-ROUND", 3, false));
		y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
	}

	/// <summary>
	/// Called every frame to process user input
	/// </summary>
	public override void ProcessInput(float ms){

		// Input is ignored once the state is done, and while it cannot accept interaction.
		if (!IsDone && CanInteract()){
			UpdateOptionIndex();

			UpdateOptionIndexByKey();
			
			// Check if we need to go out via an item or ESC key
			ProcessESC();
	
			// Check if the players has made a selection
			if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER))){
				// Clear any input
				SDL.Clear(false);
				// The next state is pushed only after the out-animation finishes.
				switch (_index){
					case 1:{
						this.AnimateOut(this.ProcessVisual, () => {
							Parent.AddState(new GameStateGamePlayerBattingRecords(false), false);
						});
					} break;
					case 2:{
						this.AnimateOut(this.ProcessVisual, () => {
							Parent.AddState(new GameStateGamePlayerBowlingRecords(false), false);
						});
					} break;
					case 3:{
						this.AnimateOut(this.ProcessVisual, () => {
							Parent.AddState(new GameStateGamePlayerAllroundRecords(false), false);
						});
					} break;
				}
			}
		}
	}
	/// <summary>
	/// Called to render the records menu
	/// </summary>
	/// <params name="ms">Time passed since last update</params>
	/// <params name="ms2">Time until next update</params>
	public override void ProcessVisual(float ms, float ms2){

		// Check if this state is not valid
		if (IsStateInvalid()){
			// Notify the parent to skip this render
			Parent.SkipRender();
			// Get out of here at once
			return;
		}
		
		// Draw background
		BackgroundManager.Instance.Draw(this);

		// Header
		UIHeaderManager.Instance.ShowHeader("RECORDS", true, "BACK", true, () => ForceESC(), null, false, null, AnimatingOut);
		
		// Render the options/buttons
		RenderBase(ms);
		
		// Render the active player's details
		RenderBack(ms);

		// Render the back button
		ShowBackButton();

		// Draw the cursors (both mouse and touch)
		RenderCursor();

		// Advances the out-animation started from ProcessInput.
		ProcessAnimation();
	}
} // End of GameStateGamePlayerRecordsMenu

} // End of namespace
