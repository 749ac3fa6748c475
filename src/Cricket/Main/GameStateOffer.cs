/*
 * Shows the end-of-season transfer offers as a table and records whether the player refuses or
 * accepts one. Each offer key is a team name. Its float array supplies bowling at index 0, batting
 * at 1 and salary at 3. CreateMenu builds the header row, one row per offer and a final "CURRENT"
 * block for the player's own team as labels plus read-only sliders. Each frame, ProcessVisual
 * highlights the hovered row and picks the clicked offer into Selected, rebuilding the menu.
 * ProcessInput and the header buttons then set Action, which stays -1 until a choice is made.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;
using Cricket.Main.UI;
using Cricket.Resources.Strings;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateOffer : GameState
	{
		/// <summary>
		/// Sliders rebuilt by CreateMenu: two per offer row (batting then bowling), then two for
		/// the current team.
		/// </summary>
		private List<MenuSlider> list = new List<MenuSlider>();
		/// <summary>
		/// The player's present terms, read at the same indexes as an offer; the two skill values
		/// are multiplied by 100 when shown.
		/// </summary>
		private float[] existing;
		private Dictionary<string, float[]> offers;
		public string Selected { get; set; }
		/// <summary>
		/// -1 while undecided; 0 means refuse and 1 means accept the team in Selected.
		/// </summary>
		public int Action;
        public GameStateOffer(Dictionary<string, float[]> offers, float[] existing) : base()
        {
            this.tutorialIndex = new List<int>() { -1 };
            this.tutorialText = new List<string>() {"Well done! It's the end of the season and you've received offers from a few teams. Take your time before you make your choice."};
            this.Action = -1;
            this.Selected = null;
            this.firstRun = true;
            this.existing = existing;
			this.offers = offers;
		}
		/// <summary>
		/// Columns are 500, 75, 75 and 100 pixels wide with 5-pixel gaps, giving the 765 total used
		/// to centre rows here and in ProcessVisual.
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
			this._option = new List<MenuOption>();
			this.list.Clear();

			int startX = OpenGL.INNER_WIDTH / 2 - 102;
			// Centres the whole table vertically: offer rows plus the header, the CURRENT label
			// and the current team row. For example, with a height of 40, padding of 10 and three
			// offers, that is 150 + 45 + 45 + 40 = 280, so y starts at INNER_HEIGHT / 2 - 140.
			int y = OpenGL.INNER_HEIGHT / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * this.offers.Keys.Count + (UICore.BUTTON_HEIGHT + 5) + (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT) / 2;

			int width = 765;
			startX = OpenGL.INNER_WIDTH / 2 - width / 2;

			this._option.Add(new MenuOption(startX, y, startX + 500, y + UICore.BUTTON_HEIGHT, "TEAM", 1000, true) { DisableHover = true});
			startX += 500 + 5;
			this._option.Add(new MenuOption(startX, y, startX + 75, y + UICore.BUTTON_HEIGHT, "BAT", 1000, true) { DisableHover = true });
			startX += 75 + 5;
			this._option.Add(new MenuOption(startX, y, startX + 75, y + UICore.BUTTON_HEIGHT, "BOWL", 1000, true) { DisableHover = true });
			startX += 75 + 5;
			this._option.Add(new MenuOption(startX, y, startX + 100, y + UICore.BUTTON_HEIGHT, "SALARY", 1000, true) { DisableHover = true });
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			foreach (string t in this.offers.Keys)
			{
				startX = OpenGL.INNER_WIDTH / 2 - width / 2;
				this._option.Add(new MenuOption(startX, y, startX + 500, y + UICore.BUTTON_HEIGHT, t, 1000, false) { DisableHover = true });
				startX += 500 + 5;
				// Offer skill values go to the 0–100 sliders as they stand, while the existing
				// ones below are scaled by 100.
				this.list.Add(new MenuSlider(startX, y, startX + 75, y + UICore.BUTTON_HEIGHT, 0, 100, this.offers[t][1], 1, "", "", null, true, false, false));
				startX += 75 + 5;
				this.list.Add(new MenuSlider(startX, y, startX + 75, y + UICore.BUTTON_HEIGHT, 0, 100, this.offers[t][0], 1, "", "", null, true, false, false));
				startX += 75 + 5;
				this._option.Add(new MenuOption(startX, y, startX + 100, y + UICore.BUTTON_HEIGHT, "R" + Strings.FormatMoney((int)this.offers[t][3]), 1000, false) { DisableHover = true });
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}

			startX = OpenGL.INNER_WIDTH / 2 - width / 2;

			this._option.Add(new MenuOption(startX, y, startX + 500, y + UICore.BUTTON_HEIGHT, "CURRENT", 1000, true) { forceNoHighlight = true, overrideBackground = Color.White, overrideColor = Color.Gold, Center = true});
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			startX = OpenGL.INNER_WIDTH / 2 - width / 2;
			// Reads Parent, so this can only run once the state is attached, which is why
			// ProcessInput builds the menu lazily.
			this._option.Add(new MenuOption(startX, y, startX + 500, y + UICore.BUTTON_HEIGHT, this.Parent.FindPlayerTeam(), 1000, true) { DisableHover = true});
			startX += 500 + 5;
			this.list.Add(new MenuSlider(startX, y, startX + 75, y + UICore.BUTTON_HEIGHT, 0, 100, existing[1]*100, 1, "", "", null, true, false, false));
			startX += 75 + 5;
			this.list.Add(new MenuSlider(startX, y, startX + 75, y + UICore.BUTTON_HEIGHT, 0, 100, existing[0]*100, 1, "", "", null, true, false, false));
			startX += 75 + 5;
			this._option.Add(new MenuOption(startX, y, startX + 100, y + UICore.BUTTON_HEIGHT, "R" + Strings.FormatMoney((int)existing[3]), 1000, true) { DisableHover = true });
		}

		/// <summary>
		/// One frame run from the caller's modal, which ends once Action is set. Drawing comes
		/// first: it picks the tapped offer row before ProcessInput clears the tap.
		/// </summary>
		public void Update(float ms, float ratio)
		{
			this.ProcessVisual(ms, ratio);
			this.ProcessInput(ms);
		}

		public override void ProcessInput(float ms)
		{
			// The menu is first built here on the first input pass, not in the constructor.
			if (this.firstRun)
			{
				this.firstRun = false;
				this.CreateMenu();
			}
			this.UpdateOptionIndex();
			if (SDL.LeftButton && this._index != -1)
			{
				SDL.Clear();
				int index = this._index;
				// Index 0 refuses at once. Index 1 accepts only once a team has been selected, and
				// other indexes do nothing.
				if (index != 0)
				{
					if (index == 1 && this.Selected != null)
					{
						this.Action = 1;
						return;
					}
				}
				else
				{
					this.Action = 0;
					return;
				}
			}
		}

		public override void ProcessVisual(float ms, float ms2)
		{
			BackgroundManager.Instance.Draw(this);
			int width = 765;
			UIHeaderManager.Instance.ShowHeader("TRANSFER OFFER", true, "REFUSE", true, () => { this.Action = 0; }, "ACCEPT", this.Selected != null, () => { this.Action = 1; }, GameState.AnimatingOut);

			// Must match the y computed in CreateMenu, skipping the header row, so hover boxes
			// line up with the drawn rows.
			int y = OpenGL.INNER_HEIGHT / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * this.offers.Keys.Count + (UICore.BUTTON_HEIGHT + 5) + (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT) / 2;
			y += (UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING);

			foreach (string i in this.offers.Keys)
			{
				// The hit test spans the full 765-pixel row, so a click anywhere across the row
				// selects that team.
				if (SDL.MouseX >= OpenGL.INNER_WIDTH / 2 - width / 2 && SDL.MouseX <= OpenGL.INNER_WIDTH / 2 + width / 2 && SDL.MouseY >= y && SDL.MouseY <= y + UICore.BUTTON_HEIGHT)
				{
					UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - width / 2 - 5, y - 5, OpenGL.INNER_WIDTH / 2 + width / 2 + 5, y + UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING);
					if (SDL.LeftButton)
					{
						this.Selected = i;
						// Rebuilding also clears and recreates the sliders and options with fresh
						// positions.
						this.CreateMenu();
					}
				}
				else if (this.Selected == i)
				{
					UICore.DrawRowAlternate(OpenGL.INNER_WIDTH / 2 - width / 2 - 3, y - 3, OpenGL.INNER_WIDTH / 2 + width / 2 + 3, y + 32);
				}
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}
			// A second pass from the top draws the selection frame. It stops at the selected team,
			// and draws nothing if none is selected.
			y = OpenGL.INNER_HEIGHT / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * this.offers.Keys.Count + (UICore.BUTTON_HEIGHT + 5) + (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT) / 2;
			y += (UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING);
			foreach (string team in this.offers.Keys)
			{
				if (team == this.Selected)
				{
					width = 765;
					UICore.DrawSelectedButton(OpenGL.INNER_WIDTH / 2 - width / 2 - 3, y - 3, OpenGL.INNER_WIDTH / 2 + width / 2 + 6, y + UICore.BUTTON_HEIGHT + 6);
					break;
				}
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}
			for (int i = 0; i < this.list.Count; i++)
			{
				this.list[i].Draw(-1, ms);
			}
			this.RenderOptions(ms);
			this.RenderList();
			this.RenderCursor();
			this.ProcessTutorials();
		}
	}
}
