/*
 * Shows the list of predefined series as one button per series, ordered by location, with a flag
 * icon and a trailing CUSTOM button. Tapping a row once selects it and tapping it again (or
 * pressing PLAY) starts it. `CreateMenu` rebuilds the buttons from `start` whenever the selection
 * or scroll changes. `ProcessInput` routes taps to `Next`, which either pushes the custom
 * tournament menu or calls `Play`. `Play` copies the chosen series into the parent game instance
 * inside a fade-out. `ProcessVisual` turns the string `selected` back into `_index` so the chosen
 * row stays highlighted.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES11;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Resources.Textures;
using Cricket.Resources.Strings;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateSeriesSelectionMenu : GameStateMenu
	{
		private Dictionary<string, string> files;
		/// <summary>
		/// Position of the first series button shown; ten positions from here are laid out per
		/// rebuild.
		/// </summary>
		private int start;
		private MenuTrackBar bar;
		/// <summary>
		/// Sorted position of the chosen series as text, or "-1" when nothing is chosen; it enables
		/// the PLAY header button and is compared with `customIndex` in `Next`.
		/// </summary>
		private string selected = "-1";
		/// <summary>
		/// Position assigned to the CUSTOM entry, equal to the series count after each
		/// `CreateMenu`.
		/// </summary>
		public int customIndex = -1;

		public GameStateSeriesSelectionMenu() : base()
		{
			enterAnimate = false;
			CreateMenu();
		}

		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<MenuOption>();
			int mid = OpenGL.INNER_WIDTH / 2 - 50;
			_list = new List<MenuList>();

			int index = 10;

			int i = 0;
			int j = 0;

			int height = 10;
			float order = ((float)OpenGL.INNER_HEIGHT - 60.0f - 55.0f) / (float)height - 10.0f;

			// Indices into `Series` are sorted by `Location`, leaving the list itself untouched;
			// each pass swaps any later entry that compares lower into slot i, giving ascending
			// order.
			List<int> seenIndex = new List<int>();
			for (i = 0; i < SeriesDescriptionManager.Instance.Series.Count; i++)
				seenIndex.Add(i);

			for (i = 0; i < SeriesDescriptionManager.Instance.Series.Count; i++)
				for (j = i + 1; j < SeriesDescriptionManager.Instance.Series.Count; j++)
					if (SeriesDescriptionManager.Instance.Series[seenIndex[j]].Location.CompareTo(SeriesDescriptionManager.Instance.Series[seenIndex[i]].Location) < 0)
					{
						int tmp = seenIndex[j];
						seenIndex[j] = seenIndex[i];
						seenIndex[i] = tmp;
					}

			i = 0; 
			int indexCount = 0;

			// `i` and `tui` advance together, so a series' option index is 10 plus its sorted
			// position, while `indexCount` counts only the shown rows to place them one button
			// height plus 5 apart.
			for (int tui = 0; tui < SeriesDescriptionManager.Instance.Series.Count; tui++)
			{
				if ((i >= this.start) && (i < (this.start + height)))
				{
					string name = SeriesDescriptionManager.Instance.Series[seenIndex[tui]].Name;

					MenuOption mo = new MenuOption(60, 60 + indexCount * (UICore.BUTTON_HEIGHT + 5), OpenGL.INNER_WIDTH - 60, 60 + (indexCount) * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, name, index + i, false);
					_option.Add(mo);
					mo.Center = false;

					mo.iconSprite = "flags";
					mo.iconSheet = "flags";
					mo.iconAnimation = SeriesDescriptionManager.Instance.Series[seenIndex[tui]].Location.ToUpper();

					indexCount++;
				}
				i++;
			}

			// ###!!!###
			// THIS MUST ALWAYS GO LAST (AND AT INDEX - 10)
			// ###!!!###

			customIndex = i;
			// CUSTOM sits on the row after the last shown series with index 10 plus the series
			// count, so `Next` recognises it by comparing with `customIndex`.
			MenuOption moz = new MenuOption(60, 60 + indexCount * (UICore.BUTTON_HEIGHT + 5), OpenGL.INNER_WIDTH - 60, 60 + (indexCount) * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, "CUSTOM", index + i, false);
			_option.Add(moz);
		}

		private void Play()
		{
			ModalRenderFadeOut(() =>
			{
				// `selected` is parsed as a position in `_option`, and that button's text is the
				// key into the series list.
				SeriesDescription sd = SeriesDescriptionManager.Instance.List[_option[int.Parse(selected)].Text];

				Parent.IsCustom = false;
				Parent.InningNumber = 0;
				Parent.Mode = (GameInstance.GameMode)sd.Mode;

				Parent.TournamentPools = 1;
				Parent.TournamentTeams = sd.Teams.Count;
				Parent.SeriesGames = sd.Games;
				Parent.TournamentLocation = sd.Location.ToUpper();
				Parent.TournamentName = sd.Name;

				Parent.DomesticLeague = "";

				Parent.KnockoutStage = 1;
				Parent.BestOf = 1;

				// Hong Kong Sixes and Beach use 10-player squads; every other mode uses 15.
				if (Parent.Mode == GameInstance.GameMode.HongKongSixes || Parent.Mode == GameInstance.GameMode.Beach)
					Parent.SquadSize = 10;
				else if (Parent.Mode == GameInstance.GameMode.Test)
					Parent.SquadSize = 15;
				else
					Parent.SquadSize = 15;

				int count = 0;
				// Teams are split evenly across pools named from 'A' upward (pool 0 is "A", pool 1
				// "B"); with one pool, every team goes into "A" as CPU-controlled.
				int p = sd.Teams.Count / Parent.TournamentPools;

				Parent.ClearTeam();

				for (int i = 0; i < Parent.TournamentPools; i++)
				{
					string name = ((char)((int)'A' + i)).ToString();
					for (int j = 0; j < p; j++)
					{
						Parent.AddTeam(name, sd.Teams[count], TeamManager.Control.CPU);
						count++;
					}
				}

				// With a single pool the fixtures are generated here; several pools would instead
				// hand off to pool selection first.
				if (Parent.TournamentPools > 1)
				{
					Parent.AddState(new GameStateTournamentPoolSelection());
				}
				else
				{
					Parent.GenerateFixtures(sd.Games);
					Parent.AddState(new GameStateTournamentControlSelection());
				}
			});
		}

		public override void ProcessInput(float ms)
		{
			if (error == 0)
			{
				UpdateOptionIndex();
				UpdateListIndex();
			}

			ProcessESC(true);

			// Captured before `SDL.Clear()` so that a tap on a series row is still seen by the
			// check at the end of this method.
			bool rowClick = (SDL.LeftButton) && (_listIndex == -1) && (error == 0);

			if ((SDL.LeftButton) && (_listIndex != -1) && (error == 0))
			{
				SDL.Clear();
				string tmp = _list[_listIndex].Text;
				_list[_listIndex].Selected = !_list[_listIndex].Selected;
				if (_list[_listIndex].Selected)
				{
					selected = tmp;
				}
				else
				{
					selected = "-1";
				}

				CreateMenu();
			}
			else if ((SDL.LeftButton) && (_index != -1) && (error == 0))
			{
				SDL.Clear();

				switch (_index)
				{
					// Prev and Next scroll by one row and keep the scroll bar in step before
					// rebuilding the buttons.
					case 0: // Prev
						if (this.start > 0)
						{
							this.start--;
							this.bar.SetValue(this.start);
							this.CreateMenu();
						}
						break;
					case 1: // Next
						int c = 10;
						if ((this.start + c) < SeriesDescriptionManager.Instance.Series.Count)
						{
							this.start++;
							this.bar.SetValue(this.start);
							this.CreateMenu();
						}
						break;
					case 2: // Play
						Play();
						return;
					case 3: // Back
						ModalRenderFadeOut(() =>
						{
							Parent.RemoveState();
							Parent.AddState(new GameStateModeMenu());
						});
						return;
					case 4: // Custom
						ModalRenderFadeOut(() =>
						{
							Parent.IsCustom = false;
							Parent.IsTournament = false;
							Parent.IsSeries = true;
							Parent.AddState(new GameStateTournamentMenu());
						});
						return;
				}
			}
			else if ((SDL.LeftButton) && (error != 0))
			{
				SDL.Clear();
				error = 0;
			}

			// Option indices from 10 upward are series rows or CUSTOM, and they go through
			// `Next`'s tap-twice logic.
			if (rowClick && (_index > 9))
			{
				Next();
				CreateMenu();
			}
		}

		public void Next(bool force = false)
		{
			// Turns the option index back into the series position, e.g. index 12 gives "2". A
			// first tap on row 12 only stores "2" in `selected`, and a second tap on it matches
			// and starts the series. With `force`, the stored selection is used regardless of what
			// is under the cursor.
			string s = (_index - 10).ToString();
			if ((s == selected) || force)
			{
				if (force) s = selected;
				if (s == customIndex.ToString())
				{
					Parent.IsTournament = false;
					Parent.IsSeries = true;

					Parent.AddState(new GameStateTournamentMenu());
				}
				else
				{
					Play();
				}
			}
			selected = s;
		}

		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}
			else if ((Parent.State.Count > 0) && (Parent.PeekIntoState.GetType() != typeof(GameStateSeriesSelectionMenu)))
			{
				UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0, false, false, true);
				return;
			}

			BackgroundManager.Instance.Draw(this);
			UIHeaderManager.Instance.ShowHeader("SELECT SERIES", true, "BACK", true, () => ForceESC(), "PLAY", selected != "-1", () => Next(true));

			// Mirrors the selection into `_index` so `RenderBase` highlights the chosen row; "-1"
			// stays -1.
			if (selected != null)
			{
				_index = int.Parse(selected);
				if (_index > -1) _index += 10;
			}
			RenderBase(ms);

			int vis = 10;

			float f1x1 = OpenGL.INNER_WIDTH - 40;
			float f1y1 = 90 + (OpenGL.INNER_HEIGHT - 85 - 90) * (((float)Math.Min(start, SeriesDescriptionManager.Instance.Series.Count)) / ((float)SeriesDescriptionManager.Instance.Series.Count));
			float f1x2 = OpenGL.INNER_WIDTH - 40;
			float f1y2 = 90 + (OpenGL.INNER_HEIGHT - 85 - 90) * (((float)Math.Min(start + vis, SeriesDescriptionManager.Instance.Series.Count)) / ((float)SeriesDescriptionManager.Instance.Series.Count));

			// DRAW BACK
			ShowBackButton();

			RenderCursor();
			RenderBack(ms);
			ProcessFadeIn();
		}
	}
}
