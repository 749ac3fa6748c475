using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Resources.Fonts;
using System.Linq;
using Utility.Graphics;
using CricketHeroesAndroid;

namespace Cricket.Main{

/// <summary>
/// Shows achievements from the online backend. The list stays empty until the fetch callback stores
/// a response and rebuilds the options.
/// </summary>
[Serializable] public class GameStateAchievements : GameStateMenu{

	/// <summary>
	/// Null means the fetch has not answered yet. ProcessVisual shows the loading message while it
	/// stays null, and CreateMenu must not run before it is set.
	/// </summary>
	private ListAchievementsResponse response = null;

	/// <summary>
	/// Basic constructor that will set the required variables for achievements screen
	/// </summary>
	public GameStateAchievements(){

		// Remember first run
		firstRun = true;
		// Dont animate the buttons from default
		shouldAnimate = false;
		// Index -1 attaches the swipe hint to the screen itself rather than to a button.
		tutorialIndex = new List<int>{-1};
		tutorialText = new List<string>{"You can view more achievements by swiping up or down."};

	}

	/// <summary>
	/// Create the back button and menu items to be displayed on the screen(s)
	/// </summary>
	/// <params name="onlyList">Flag to denote that we will only need to use the menu option list and not construct the menu</params>
	public override void CreateMenu(bool onlyList = false){

		// Construct the options for the achievement response
		_option = new List<MenuOption>();

		// Start painting them at the top
		int y = 60;

		// We need to find the earned ones
		bool earnedTop = false;
		// This first pass only decides whether the "ALREADY EARNED!" heading is needed. With no
		// earned achievements, the heading is never added.
		foreach (ListAchievementsResponse._Achievement _achievement in response.Achievements){
			// Earned is nullable, and .Value throws if the backend left it unset.
			if (_achievement.Earned.Value){
				earnedTop = true;
				break;
			}
		}

		// Go through all the acheivements and store them up
		foreach (ListAchievementsResponse._Achievement _achievement in response.Achievements){
			// Check if this is the first item to print to give text block
			if (earnedTop){
				// Clearing the flag makes the heading appear once, above the first entry of the
				// loop.
				earnedTop = false;
				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT, "ALREADY EARNED!", -1, true){
					forceFont = Theme.DefaultFont,
					forceNoHighlight = true,
					overrideBackground = System.Drawing.Color.White,
					overrideColor = System.Drawing.Color.Gold,
					Center = false
				});
				// Each row moves y down by one button plus padding. Starting at y = 60 with a
				// height of 50 and padding of 10, rows land at 60, 120, 180.
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}
			bool earned = _achievement.Earned.Value;
			if (earned){
				string title = _achievement.Name + " - " + _achievement.Description;
				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT, title, -1, true){
					forceFont = Theme.DefaultFont,
					forceNoHighlight = true,
					overrideBackground = earned ? System.Drawing.Color.Green : System.Drawing.Color.White,
					overrideColor = System.Drawing.Color.White
				});
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}
		}
		// The "YET TO UNLOCK" heading is always added, even when every achievement is already
		// earned.
		_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT, "YET TO UNLOCK", -1, true){
			forceFont = Theme.DefaultFont,
			forceNoHighlight = true,
			overrideBackground = System.Drawing.Color.White,
			overrideColor = System.Drawing.Color.Gold,
			Center = false
		});
		y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		foreach (ListAchievementsResponse._Achievement _achievement in response.Achievements){
			bool earned = _achievement.Earned.Value;
			if (!earned){
				string title = _achievement.Name + " - " + _achievement.Description;
				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT, title, -1, true){
					forceFont = Theme.DefaultFont,
					forceNoHighlight = true,
					overrideBackground = earned ? System.Drawing.Color.Green : System.Drawing.Color.White,
					overrideColor = System.Drawing.Color.White
				});
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}
		}
	} // End of CreateMenu

	/// <summary>
	/// Called every frame to process user input
	/// </summary>
	/// <params name="ms">Time that has passed since last update</params>
	public override void ProcessInput(float ms){
		// Check if this is the first time
		if (firstRun){
			try{
				// The callback fires later, so the menu is built from inside the callback and not
				// from here.
				MainActivity.Instance.GameSparkListAchievements(delegate(ListAchievementsResponse _response){
					response = _response;
					CreateMenu();
				});
				// Remember we were here already
				firstRun = false;
			}catch (Exception){
				// Only exceptions thrown while starting the request land here. A request that
				// never answers leaves the loading message showing.
				ErrorMessage = "Could not fetch achievements";
				// Remember we were here already
				firstRun = false;
			}
		}

		// Update the option index
		UpdateOptionIndex();

		UpdateOptionIndexByKey();
		
		// Check if the back button is pressed
		ProcessESC();
	}

	/// <summary>
	/// Actually draw the screen within the state for the user to see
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
		UIHeaderManager.Instance.ShowHeader("ACHIEVEMENTS", true, "BACK", true, () => {
			ForceESC();
		}, null, false, null, AnimatingOut);

		// An error message takes priority over the loading message. Both can be unset only after
		// the response has arrived.
		if (ErrorMessage != null){
			// Request error
			UICore.ShowMessage(ErrorMessage, System.Drawing.Color.Gold);
		}else if (response == null){
			// Still loading
			UICore.ShowMessage("Fetching achievements", System.Drawing.Color.White);
		}

		// Render the options/buttons
		RenderBase(ms);

		// Render the active player's details
		RenderBack(ms);

		// Render the back button
		ShowBackButton();

		// Draw the cursors (both mouse and touch)
		RenderCursor();

		ProcessTutorials();
	} // End of ProcessVisual
} // End of GameStateAchievements

} // End of namespace
