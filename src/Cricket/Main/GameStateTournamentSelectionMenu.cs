/*
 * Lists each predefined tournament from SeriesDescriptionManager with a flag icon, followed by a
 * final CUSTOM row, and starts the one the player picks. Tournament rows get option ids of 10 plus
 * their position, so ProcessInput can tell them (index above 9) apart from the fixed controls 0 to
 * 4. Choosing takes two steps: the first click on a row records its position in selected, and a
 * second click on the same row, or the PLAY header button, calls Next. Next either opens the
 * custom tournament menu or calls Play. Play copies the description into Parent, fills pools A, B
 * and so on with CPU teams in order, and then either opens pool selection or generates fixtures
 * directly.
 */
using System;
using System.Collections.Generic;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.States;
using Cricket.Main.UI;
using Resources.Fonts;
using Utility;
using Utility.Graphics;
using Utility.Input;
using Graphics = Utility.Graphics;

namespace Cricket.Main
{
	/// <summary>
	/// Game state tournament selection menu.
	/// </summary>
	[Serializable()]
	public class GameStateTournamentSelectionMenu : GameStateMenu
	{
		private Dictionary<string, string> files;
		/// <summary>
		/// Row position of the chosen tournament, held as text. "-1" means nothing is chosen, and
		/// this disables PLAY.
		/// </summary>
		private string selected = "-1";
		private int start;
		private MenuTrackBar bar;
		Colour black = new Colour(0, 0, 0, 0.5f);
		/// <summary>
		/// Position of the CUSTOM row, which equals the number of tournaments.
		/// </summary>
		public int customIndex = -1;

		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<MenuOption>();
			int x = Graphics.OpenGL.INNER_WIDTH / 2 - 50;
			_list = new List<UI.MenuList>();

			int NB = 0;
			int row = 0;
			int svy = 10;
			float rectangleHeight = (float)(Graphics.OpenGL.INNER_HEIGHT - 60 - 55) / svy - 10f;
			foreach (SeriesDescription game in SeriesDescriptionManager.Instance.Tournaments)
			{
				string seriesName = game.Name;
				
				{
					// row and NB advance together. The id 10 + NB is what Next later turns back
					// into a position.
					MenuOption option = new MenuOption(60, 60 + row * (UICore.BUTTON_HEIGHT + 5), Graphics.OpenGL.INNER_WIDTH - 60, 60 + row * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, seriesName
					, 10 + NB, false);
					_option.Add(option);
					option.Center = false;
					option.iconSprite = "flags";
					option.iconSheet = "flags";
					option.iconAnimation = SeriesDescriptionManager.Instance.Tournaments[NB].Location.ToUpper();
					row++;
					NB++;

				}
			}
			// CUSTOM follows all tournaments. For example, with 6 tournaments customIndex is 6 and
			// its option id is 16.
			customIndex = NB;
			MenuOption custom = new MenuOption(60, 60 + row * (UICore.BUTTON_HEIGHT + 5), Graphics.OpenGL.INNER_WIDTH - 60, 60 + row * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, "CUSTOM"
				, 10 + NB, false);
			_option.Add(custom);
		}

		public GameStateTournamentSelectionMenu()
		{
			enterAnimate = false;
			CreateMenu();
		}
		private void Play()
		{
			ModalRenderFadeOut(() =>
			{

				// selected is parsed back into an index into Tournaments.
				SeriesDescription sr = SeriesDescriptionManager.Instance.Tournaments[int.Parse(selected)];
				Parent.IsCustom = false;
				Parent.InningNumber = 0;
				Parent.Mode = (Cricket.Main.GameInstance.GameMode)sr.Mode;
				Parent.TournamentPools = sr.Pools;
				Parent.TournamentTeams = sr.Teams.Count;
				Parent.SeriesGames = sr.Games;
				Parent.TournamentLocation = sr.Location.ToUpper(); //find tourn location
				Parent.TournamentName = sr.Name;
				Parent.DomesticLeague = "";
				Parent.KnockoutStage = 1;
				Parent.BestOf = 1;
				Parent.TournamentTop = -1;
				// Squad size is 10 for HongKongSixes and Beach modes, and 15 otherwise.
				if (Parent.Mode == GameInstance.GameMode.HongKongSixes || Parent.Mode == GameInstance.GameMode.Beach)
				{//default squad size
					Parent.SquadSize = 10;
				}
				else if (Parent.Mode == GameInstance.GameMode.Test)
				{
					Parent.SquadSize = 15;
				}
				else
				{
					Parent.SquadSize = 15;
				}
				int count = 0;
				// Teams are dealt into pools in list order, a fixed count per pool. For example, 8
				// teams in 2 pools gives teams 0 to 3 in A and 4 to 7 in B.
				int teams = sr.Teams.Count / Parent.TournamentPools;
				Parent.ClearTeam();
				for (int j = 0; j < Parent.TournamentPools; j++)
				{
					string pool = ((char)(65 + j)).ToString();
					for (int k = 0; k < teams; k++)
					{
						Parent.AddTeam(pool, sr.Teams[count], TeamManager.Control.CPU);
						//empty squads 
						TeamManager.Instance.TeamList[sr.Teams[count]].Squad.Clear();
						count++;
					}
				}
				// With more than one pool, fixtures are generated later, after the player arranges
				// the pools. A single pool gets its fixtures immediately.
				if (Parent.TournamentPools > 1)
				{
					Parent.AddState(new GameStateTournamentPoolSelection());
				}
				else
				{
					Parent.GenerateFixtures(sr.Games);
					Parent.AddState(new GameStateTournamentControlSelection());
				}
			});
		}
		/// <summary>
		/// Process inputs
		/// </summary>
		public override void ProcessInput(float ms)
		{
			// Hover indexes are updated only when no message is showing.
			if (error == 0)
			{
				UpdateOptionIndex();
				// Update the index
				UpdateListIndex();
			}

			ProcessESC();
			// Enter
			bool clicked = SDL.LeftButton;
			if (SDL.LeftButton)
			{
				if (_listIndex != -1 && error == 0)
				{
					SDL.Clear();
					string name = _list[_listIndex].Text;
					_list[_listIndex].Selected = !_list[_listIndex].Selected;
					if (_list[_listIndex].Selected)
					{
						selected = name;
					}
					else
					{
						selected = "-1";
					}
					CreateMenu(false);
				}
				else if (_index != -1 && error == 0)
				{
					SDL.Clear();
					// Fixed controls: 0 and 1 scroll, 2 plays, 3 returns to the mode menu and 4
					// opens the tournament menu.
					switch (_index)
					{
						case 0://Left

							if (start > 0)
							{
								start--;
								bar.SetValue(start);
								CreateMenu();
							}
							break;
						case 1://Right

							// Page of 10 rows. For example, with 14 tournaments start can go up to
							// 4.
							int max = 10;
							if (start + max < SeriesDescriptionManager.Instance.Tournaments.Count)
							{
								start++;
								bar.SetValue(start);
								CreateMenu(false);
							}
							break;
						case 2:
							Play();
							break;
						case 3:
							ModalRenderFadeOut(() =>
							{
								Parent.RemoveState();
								Parent.AddState(new GameStateModeMenu());
							});
							break;
						case 4://tourney 
							ModalRenderFadeOut(() =>
							{
								Parent.IsCustom = false;
								Parent.IsTournament = true;
								Parent.IsSeries = false;
								Parent.AddState(new GameStateTournamentMenu());
							});
							break;
					}
				}
				else if (error != 0)
				{
					// A click while a message is showing only clears it.
					SDL.Clear();
					error = 0;//reset
				}
			}
			// clicked keeps the button state read before any SDL.Clear call above. Ids above 9 are
			// tournament or CUSTOM rows.
			if (clicked && _index > 9)
			{
				Next();
				CreateMenu(false);
			}
		}

		public void Next(bool force = false)
		{
			// _index minus 10 is the row position. If it differs from selected, this only records
			// the new choice. For example, clicking id 12 sets selected to "2", and clicking it
			// again plays tournament 2. force, from PLAY, acts on the recorded choice.
			string next = (_index - 10).ToString();

			if (next == selected || force)
			{
				if (force)
				{
					next = selected;
				}
				// CUSTOM opens the tournament menu directly, without a fade.
				if (next == customIndex.ToString())
				{
					Parent.IsTournament = true;
					Parent.IsSeries = false;
					Parent.AddState(new GameStateTournamentMenu());
				} else
				{
					Play();
				}
			}
			selected = next;
		}

		/// <summary>
		/// Render element stages
		/// </summary>
		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}

			BackgroundManager.Instance.Draw(this);
			UIHeaderManager.Instance.ShowHeader("SELECT TOURNAMENT", true, "BACK", true, () => {
				ForceESC();

			}, "PLAY", selected != "-1", () =>
			{
				Next(true);
			}, animateOut: GameState.AnimatingOut);
			// The chosen row is forced back into _index each frame, so its highlight stays after
			// the hover moves away. "-1" leaves _index at -1.
			if (selected != null)
			{
				_index = int.Parse(selected);
				if (_index > -1)
				{
					_index += 10;
				}
			}
			RenderBase(ms);

			int size = 10;
			float br1x = Graphics.OpenGL.INNER_WIDTH - 40;
			float br1y = (90 + (Graphics.OpenGL.INNER_HEIGHT - 85 - (90)) * ((float)Math.Min(start, SeriesDescriptionManager.Instance.Tournaments.Count) / SeriesDescriptionManager.Instance.Tournaments.Count)) + 0;
			float br2x = Graphics.OpenGL.INNER_WIDTH - 40;
			float br2y = (90 + (Graphics.OpenGL.INNER_HEIGHT - 85 - (90)) * ((float)Math.Min(start + size, SeriesDescriptionManager.Instance.Tournaments.Count) / SeriesDescriptionManager.Instance.Tournaments.Count)) + 0;
			ShowBackButton();
			RenderCursor();
			RenderBack(ms);
			ProcessFadeIn();
		}
	}
}
