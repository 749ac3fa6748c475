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
/// Career leaderboard screen. The rows are built only after the backend response arrives.
/// </summary>
[Serializable] public class GameStateLeaderboards : GameStateMenu{

	private LeaderboardDataResponse response = null;
	/// <summary>
	/// Leaderboard short code sent to the backend.
	/// </summary>
	private string KEY = "leaderboard_career_mvp";

	/// <summary>
	/// Basic constructor that will set the required variables for leaderboard screen
	/// </summary>
	public GameStateLeaderboards(){

		// Remember first run
		firstRun = true;
		// Dont animate the buttons from default
		shouldAnimate = false;

	}

	/// <summary>
	/// Create the back button and menu items to be displayed on the screen(s)
	/// </summary>
	/// <params name="onlyList">Flag to denote that we will only need to use the menu option list and not construct the menu</params>
	public override void CreateMenu(bool onlyList = false){

		// Construct the interaction items
		_option = new List<MenuOption>();

		// Go through all the scores and store them up
		foreach (LeaderboardDataResponse._LeaderboardData _data in response.Data){
			// Generate the display string
			string s = "#" + _data.Rank.ToString() + "||" + _data.UserName + "||" + string.Format("{0:N0}", long.Parse(((GSTypedResponse)_data).JSONData["field_experience"].ToString())) + " XP";
			// The current player's row is highlighted in green, matched by username.
			bool me = _data.UserName == MainActivity.Instance.GetAccount().Username;
			_option.Add(new MenuOption(0, 0, 0, 0, s, -1, true){
				forceFont = Theme.DefaultFont,
				forceNoHighlight = true,
				overrideBackground = me ? System.Drawing.Color.Green : System.Drawing.Color.White,
				overrideColor = System.Drawing.Color.White
			});
		}
		// Rows are created at 0,0 and laid out here in a second pass. Starting at y = 60 with a
		// height of 50 and padding of 10, rows land at 60, 120, 180.
		int y = 60;
		for (int i = 0; i < _option.Count; i++){
			_option[i].X1 = 60;
			_option[i].X2 = OpenGL.INNER_WIDTH - 60;
			_option[i].Y1 = y;
			_option[i].Y2 = y + UICore.BUTTON_HEIGHT;
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		}
		// The swipe hint is set only when there are more than 6 rows, which is assumed to be more
		// than fit on screen.
		if (_option.Count > 6){
			tutorialIndex = new List<int>{-1};
			tutorialText = new List<string>{"You can view more scores by swiping up or down."};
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
				// The menu is rebuilt inside the asynchronous callback, once the data exists.
				MainActivity.Instance.GameSparkListLeaderboards(KEY, delegate(LeaderboardDataResponse _response){
					response = _response;
					CreateMenu();
				});
				// Remember we were here already
				firstRun = false;
			}catch (Exception){
				// Only a synchronous failure to start the request sets this error message.
				ErrorMessage = "Could not fetch leaderboard";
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
		UIHeaderManager.Instance.ShowHeader("LEADERBOARD", true, "BACK", true, () => {
			ForceESC();
		}, null, false, null, AnimatingOut);

		if (ErrorMessage != null){
			// Request error
			UICore.ShowMessage(ErrorMessage, System.Drawing.Color.Gold);
		}else if (response == null){
			// Still loading
			UICore.ShowMessage("Fetching leaderboard", System.Drawing.Color.White);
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
} // End of GameStateLeaderboards

} // End of namespace
