/*
 * Builds the game's top-level menu and turns a click or Enter on the highlighted option into a
 * transition to another state. The menu is a centred column of five buttons plus a three-button
 * social pullout. CreateMenu rebuilds both lists from the current connection state and the loading
 * flag, so it is called again after connect or disconnect and after the shop fetch ends, to
 * refresh labels and the trailing flags. The first ProcessInput call makes this menu the only
 * state on the parent's stack, calls ConnectToFacebook with false and builds the menu. The shop
 * option chains an account request and a goods request inside a modal before pushing the shop
 * state.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using GameSparks.Api.Responses;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateMainMenu : GameStateMenu
	{
		/// <summary>
		/// Set when the shop fetch starts and cleared on both of its response paths. CreateMenu
		/// reads it for the SHOP option's trailing flag.
		/// </summary>
		public bool loading;


		/// <summary>
		/// firstRun makes the first ProcessInput call do the one-time setup. The single tutorial
		/// entry pairs index -1 with the social-menu hint.
		/// </summary>
		public GameStateMainMenu ()
		{
			firstRun = true;
			tutorialIndex = new List <int> ();
			tutorialIndex.Add (-1);
			tutorialText = new List <string> ();
			tutorialText.Add ("Access the Social menu to connect via Facebook to get access to our leaderboards, achievements and editors!");
		}


		public override void CreateMenu (bool onlyList = false)
		{
			_pullout = new List <MenuOption> ();
			// The pullout buttons stack down from y = 0, and each one starts one button height
			// plus padding below the previous one.
			int PULLY = 0;
			// The label is CONNECTING while a connection is in progress, otherwise DISCONNECT when
			// connected, otherwise CONNECT. The trailing flag is true only while connecting. Id 4
			// selects the toggle branch in ProcessInput.
			_pullout.Add (new MenuOption (0, PULLY, UICore.BUTTON_WIDTH, PULLY + UICore.BUTTON_HEIGHT, MainActivity.Instance.IsConnecting ? "CONNECTING" : MainActivity.Instance.IsConnected ? "DISCONNECT" : "CONNECT", 4, MainActivity.Instance.IsConnecting));
			PULLY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_pullout.Add (new MenuOption (0, PULLY, UICore.BUTTON_WIDTH, PULLY + UICore.BUTTON_HEIGHT, "LEADERBOARD", 5, !MainActivity.Instance.IsConnected));
			PULLY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_pullout.Add (new MenuOption (0, PULLY, UICore.BUTTON_WIDTH, PULLY + UICore.BUTTON_HEIGHT, "ACHIEVEMENTS", 6, !MainActivity.Instance.IsConnected));
			PULLY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			_option = new List <MenuOption> ();
			// Centres a block of five buttons and four gaps, 4*(H+P)+H tall, in the area below a
			// 20-unit top offset. With INNER_HEIGHT 480, H 40 and P 10: 20 + 230 - 240/2 = 130.
			// The buttons then sit at 130, 180, 230, 280 and 330.
			int PY = 20 + (OpenGL.INNER_HEIGHT - 20) / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * 4 + UICore.BUTTON_HEIGHT) / 2;

			// The ids given here (0, 1, 8, 7, 9999) are the values the switch in ProcessInput
			// matches on, not list positions.
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "MATCH", 0));
			PY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "OPTIONS", 1));
			PY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "SHOP", 8, !MainActivity.Instance.IsConnected || loading));
			PY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "EDITORS", 7, !MainActivity.Instance.IsConnected));
			PY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_option.Add (new MenuOption (OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, PY, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, PY + UICore.BUTTON_HEIGHT, "QUIT", 9999));
			PY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		}


		public void ProcessNone ()
		{
		}


		public override void ProcessInput (float ms)
		{
			if (firstRun)
			{
				// Clearing the stack before pushing this state leaves the main menu as the only
				// state.
				Parent.State.Clear ();
				Parent.State.Push (this);
				firstRun = false;
				MainActivity.Instance.ConnectToFacebook (false);
				CreateMenu ();
			}

			// Update optionIndex.
			UpdateOptionIndex ();
			UpdateOptionIndexByKey ();

			// Process input.
			if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key (SDL.SDLK_ENTER) && !SDL.OldKey (SDL.SDLK_ENTER)))
			{
				SDL.Clear ();

				switch (_index)
				{
					case 0: // MATCH
					{
						AnimateOut (ProcessVisual, () => 
						{
							Parent.AddState (new GameStateMatchMenu ());
						});
						break;
					}

					case 1: // OPTIONS
					{
						AnimateOut (ProcessVisual, () => 
						{
							Parent.AddState (new GameStateOptionsMenu ());
						});
						break;
					}

					case 2:
					{
						MainActivity.Instance.GiveFeedback ();
						break;
					}

					case 3:
					{
						AnimateOut (ProcessVisual, () => 
						{
							// Restart app.
							Parent.RemoveAllStates ();
							Parent.Mode = GameInstance.GameMode.None;
							GameInstance.DeleteAuto (true);
							Teardown.CleanupResources ();
							Android.OS.Process.KillProcess (Android.OS.Process.MyPid ());
						});
						break;
					}

					case 9999: // QUIT
					{
						// The did_crash preference is committed before the exit animation starts,
						// so it is stored before the callback kills the process.
						ISharedPreferencesEditor editor = MainActivity.Prefs.Edit ();
						editor.PutBoolean ("did_crash", false);
						editor.Commit ();

						// Once the animation finishes, the callback removes all states, sets the
						// mode to None, calls DeleteAuto and CleanupResources, and then kills this
						// app's own process.
						AnimateOut (ProcessVisual, () => 
						{
							Parent.RemoveAllStates ();
							Parent.Mode = GameInstance.GameMode.None;
							GameInstance.DeleteAuto (true);
							Teardown.CleanupResources ();
							Android.OS.Process.KillProcess (Android.OS.Process.MyPid ());
						});
						break;
					}

					case 4:
					{
						// The toggle disconnects when connected and connects otherwise. Any
						// exception from the disconnect is swallowed, so the pullout still closes
						// and the menu is still rebuilt.
						if (MainActivity.Instance.IsConnected)
						{
							try
							{
								MainActivity.Instance.DisconnectGameSpark ();
							}

							catch (Exception)
							{
							}

							AnimateOutPullout (() =>
							{
								CreateMenu ();
							});
						}

						else
						{
							// The menu is rebuilt after the pullout closes, so the button picks up
							// the new connecting or connected state.
							MainActivity.Instance.ConnectToFacebook (true);
							AnimateOutPullout (() =>
								{
									CreateMenu ();
								});
						}

						break;
					}

					case 5:
					{
						// The pullout animates out first. Only in its callback does the main menu
						// animate out and push the leaderboard state.
						AnimateOutPullout (() =>
							{
								AnimateOut (ProcessVisual, () =>
									{
										Parent.AddState (new GameStateLeaderboards ());
									});
							});

						break;
					}

					case 6:
					{
						AnimateOutPullout (() =>
							{
								AnimateOut (ProcessVisual, () =>
									{
										Parent.AddState (new GameStateAchievements ());
									});
							});

						break;
					}

					case 7:
					{
						AnimateOut (ProcessVisual, () => 
						{
							Parent.AddState (new GameStateEditorsMenu ());
						});
						break;
					}

					case 8:
					{
						// loading and Busy stay set until one of the response callbacks below
						// clears them.
						loading = true;

						Busy = true;
						// The modal callback can run many times, so these captured one-shot flags
						// make sure each request is sent at most once.
						bool requestAccount = true;
						bool requestGoods = true;

						// modal1 is declared before it is assigned so the lambda can refer to its
						// own modal when removing it.
						System.Action modal1 = null;
						modal1 = Game.AddModal (() =>
						{
							UpdateInModal ();

							if (requestAccount)
							{
								requestAccount = false;
								MainActivity.Instance.GameSparkGetAccountDetails (response =>
								{
									// On an account error, this path clears both flags, shows a
									// toast, closes the modal and rebuilds the menu so SHOP
									// reflects loading = false.
									if (response.HasErrors)
									{
										loading = false;

										Busy = false;

										Game.AddToast ("Could not fetch your account details", MainActivity.Emoji ("fail"));

										Game.RemoveModal (modal1);

										CreateMenu ();

										return;
									}

									if (requestGoods)
									{
										requestGoods = false;
										MainActivity.Instance.GameSparkListVirtualGoods (response2 =>
										{
											// When the goods arrive, this clears the flags,
											// rebuilds the menu and closes the modal. It then
											// animates out into the shop with the account response
											// and the goods list.
											loading = false;

											Busy = false;

											CreateMenu ();

											Game.RemoveModal (modal1);

											AnimateOut (ProcessVisual, () =>
											{
												Parent.AddState (new GameStateMoneyShop (response, response2.VirtualGoods));
											});
										});
									}
								});
							}
						});
						break;
					}
				}
			}
		}


		/// <summary>
		/// Called from the header button, and opens or closes the pullout based on showPullout,
		/// with no completion callback.
		/// </summary>
		public void ToggleSocialMenu ()
		{
			if (showPullout)
			{
				AnimateOutPullout (null);
			}

			else
			{
				AnimateInPullout (null);
			}
		}


		/// <summary>
		/// An invalid state skips rendering for this frame. Otherwise it draws, in order, the
		/// background, the header (labelled Hide or Social by showPullout), the base menu, the
		/// cursor, the animation step and the tutorials.
		/// </summary>
		public override void ProcessVisual (float ms, float ms2)
		{
			if (IsStateInvalid ())
			{
				Parent.SkipRender ();
				return;
			}

			// Draw background.
			BackgroundManager.Instance.Draw (this);

			// Header.
			UIHeaderManager.Instance.ShowHeader ("CRICKET HEROES", true, showPullout ? "Hide" : "Social", true, () => ToggleSocialMenu ());

			RenderBase (ms);
			RenderCursor ();
			ProcessAnimation ();
			ProcessTutorials ();
		}
	}
}
