/*
 * Builds and runs a five-button menu that opens the kit, player and stats editors and uploads the
 * local team and player rosters. ProcessInput builds the buttons on its first frame. After that it
 * maps a click or Enter press on the current index to an action. Each editor choice hands
 * AnimateOut a delegate that pushes a new state on Parent. The share action chains two uploads and
 * a logged event through nested callbacks. The public uploading flag blocks a second start, and
 * CreateMenu rebuilds the buttons after each change so the SHARE label follows the flag.
 */
using System;
using System.Collections.Generic;
using CricketHeroesAndroid;
namespace Cricket.Main
{
	/// <summary>
	/// Makes an editor dialog similar to create teams/players
	/// We've added "sub states" that are pushed to the state stack but have a small animation
	/// </summary>
	[Serializable]
	public class GameStateEditorsMenu : GameStateMenu
	{
		/// <summary>
		/// True from the moment a share starts until one of its callbacks finishes. While it is
		/// set, a second share press is ignored, and the button reads UPLOADING... once CreateMenu
		/// rebuilds it.
		/// </summary>
		public bool uploading;
		
		public GameStateEditorsMenu()
		{
			// Defers building the options to the first ProcessInput call, which clears this flag.
			firstRun = true;
			// Parallel lists with one entry each, pairing tutorial index 3 with its text; keep
			// their lengths equal.
			tutorialIndex = new List<int> { 3 };
			tutorialText = new List<string> { "Coming soon..." };
		}

		/// <summary>
		/// Make the menu
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
			int y;
			
			// Replaces the whole option list, so each call, including those from the upload
			// callbacks, drops the old buttons and reads the current uploading label.
			_option = new List <Cricket.Main.UI.MenuOption>();
			// Centres a stack of five buttons (four height-plus-padding steps and one final
			// height) in the band from 20 px below the top to 20 px above the bottom. With
			// INNER_HEIGHT 480, BUTTON_HEIGHT 40 and padding 10: 20 + 220 - 240/2 = 120, so the
			// stack spans 120 to 360 around the midpoint 240.
			y = 20 + (global::Utility.Graphics.OpenGL.INNER_HEIGHT - 40) / 2 - ((UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING) * 4 + UI.UICore.BUTTON_HEIGHT)/2;
			// Each button is BUTTON_WIDTH wide and horizontally centred; the integer after the
			// label is the index that ProcessInput switches on.
			_option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2,y, global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, "KIT", 0, false));
			y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
			_option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH/2 - UI.UICore.BUTTON_WIDTH/2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH/2 + UI.UICore.BUTTON_WIDTH/2, y + UI.UICore.BUTTON_HEIGHT, "PLAYERS", 1, false));
			y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
			_option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH/2 - UI.UICore.BUTTON_WIDTH/2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH/2 + UI.UICore.BUTTON_WIDTH/2, y + UI.UICore.BUTTON_HEIGHT, "STATS", 2, false));
			y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
			_option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, uploading ? "UPLOADING..." : "SHARE", 3, true));
			y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
			_option.Add(new UI.MenuOption(global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - UI.UICore.BUTTON_WIDTH / 2, y, global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 + UI.UICore.BUTTON_WIDTH / 2, y + UI.UICore.BUTTON_HEIGHT, "DOWNLOAD", 4, true));
			y += UI.UICore.BUTTON_HEIGHT + UI.UICore.BUTTON_PADDING;
		}

		/// <summary>
		/// Process Input for this state per frame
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
			// Fires on a left click while an option is indexed and no key is held, or on the frame
			// Enter goes down (down now, not down last frame), so holding Enter activates once.
			// With Enter and _index -1, the switch matches no case.
			if ((global::Utility.Input.SDL.LeftButton && _index != -1 && !keyPressed) || (global::Utility.Input.SDL.Key(global::Utility.Input.SDL.SDLK_ENTER) && !global::Utility.Input.SDL.OldKey(global::Utility.Input.SDL.SDLK_ENTER)))
			{
				global::Utility.Input.SDL.Clear();
				switch (_index)
				{
					case 0: //kit
						AnimateOut(ProcessVisual, delegate { Parent.AddState(new CricketHeroesAndroid.Main.States.UI.Menus.GameStateEditorKit()); });
						break;
					case 1://players
						// Players and stats share the team-select state; its argument, 0 here and
						// 1 for stats, is the only difference between the two entries.
						AnimateOut(ProcessVisual, delegate { Parent.AddState(new GameStateEditorTeamSelect(0)); });
						break;
					case 2://stats
						AnimateOut(ProcessVisual, delegate { Parent.AddState(new GameStateEditorTeamSelect(1)); });
						break;
					case 3://upload
						// Ignores the press while an earlier share is still pending.
						if (uploading)
							break;
						uploading = true;
						// Sums both Serialized lengths and integer-divides by 1024, so 1500 + 700
						// = 2200 shows as 2KB, and anything under 1024 shows as 0KB.
						int kbToast = (GameObject.TeamManager.Serialized.Length + GameObject.PlayerDescriptionManager.Serialized.Length) / 1024;
						Game.AddToast("Uploading " + kbToast + "KB of rosters...", MainActivity.Emoji("warning"));
						// Runs three steps in sequence: upload the compressed teams, then from
						// that callback upload the players, then from that callback log an
						// upload_rosters event holding both returned IDs. The parameterless
						// callback at either upload resets uploading, toasts a failure and
						// rebuilds the menu.
						MainActivity.Instance.GameSparkUploadData(MainActivity.Instance.CompressData(GameObject.TeamManager.Serialized), delegate(string teamID)
						{
							MainActivity.Instance.GameSparkUploadData(MainActivity.Instance.CompressData(GameObject.PlayerDescriptionManager.Serialized), delegate(string playerID)
							{
								Dictionary<string, object> data = new Dictionary<string, object>();
								data.Add("teams", teamID);
								data.Add("players", playerID);

								// The response callback does not inspect its response; any reply
								// resets the flag, shows the success toast and rebuilds the
								// buttons.
								MainActivity.Instance.GameSparkEvent("upload_rosters", null, null, data, delegate(GameSparks.Api.Responses.LogEventResponse response)
								{
									uploading = false;
									Game.AddToast("We've uploaded your rosters!", MainActivity.Emoji("success"));
									CreateMenu();
								}, 5);
							}, delegate()
							{
								uploading = false;
								Game.AddToast("Could not upload your player roster.", MainActivity.Emoji("fail"));
								CreateMenu();
							});
						}, delegate()
						{
							uploading = false;
							Game.AddToast("Could not upload your team roster.", MainActivity.Emoji("fail"));
							CreateMenu();
						});
						
						// Rebuilds now so the button shows UPLOADING... while the callbacks are
						// pending.
						CreateMenu();
						break;
					case 4://download
						break;
				}
			}
		}
		
		/// <summary>
		/// Render the menu to the GL display per frame
		/// </summary>
		/// <param name="ms">Time since LastUpdateTicks</param>
		/// <param name="ms2">Time since LastUpdateTicks2</param>
		public override void ProcessVisual(float ms, float ms2)
		{
			// When the state is invalid, nothing is drawn this frame and Parent is told to skip
			// rendering.
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}

			GameObject.BackgroundManager.Instance.Draw(this, true);
			UI.UIHeaderManager.Instance.ShowHeader("EDITORS", true, "BACK", true, delegate
			{
			    ForceESC();
			});
			// Draw order sets layering: options and cursor go over the background and header, then
			// animation and tutorials come last.
			RenderBase(ms);
			RenderCursor();
			ProcessAnimation();
			ProcessTutorials();
		}
	}
}
