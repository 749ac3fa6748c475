/*
 * Shows a cricket wagon wheel for one batter in one innings: eight pitch sectors holding runs,
 * revealed one by one, and a table counting scoring shots worth 0 to 6. On its first input pass,
 * ProcessInput picks the latest recorded innings and the batter on strike, then calls CreateMenu.
 * CreateMenu builds an innings selector row and a batsman selector row, and clicks on them move
 * iIdx or iIdx2. Each move restarts the reveal and rebuilds the menu. ProcessVisual reads iIdx and
 * iIdx2 every frame to resolve the player and draw the wheel, so CreateMenu must not run before
 * iIdx has been set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cricket.Main;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using System.Drawing;

using Maths = System.Math;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;
using OpenTK.Graphics.ES11;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateWagonWheel : GameStateMenu
	{
		/// <summary>
		/// Drives the wheel reveal: timer gathers frame milliseconds, and slices is the fractional
		/// count of sectors shown, from 0 to 8.
		/// </summary>
		public float timer;
		public float slices;
		private Colour lineColour = new Colour(Color.White);
		/// <summary>
		/// Index of the selected innings in InningStatistics; it stays -1 until the first
		/// ProcessInput run sets it.
		/// </summary>
		private int iIdx = -1;
		/// <summary>
		/// Position of the shown batter in the selected innings' batting order.
		/// </summary>
		private int iIdx2 = -1;
		/// <summary>
		/// Taken from the selected innings' Team1; it keys the team lookup and the header text.
		/// </summary>
		private string team = "";
		/// <summary>
		/// The high colour fills every sector that ties for the most runs, and the low colour fills
		/// the rest.
		/// </summary>
		private Colour high = new Colour(0.7352941f, 0.35f, 0f);
		private Colour low = new Colour(Color.DarkOliveGreen);

		protected static Colour light2 = new Colour(0.3f, 0.3f, 0.4f, 0.8f);
		protected static Colour dark2 = new Colour(0.1f, 0.1f, 0.15f, 0.8f);
		protected static Colour light = new Colour(0.35f, 0.35f, 0.35f, 0.75f);
		protected static Colour dark = new Colour(0.15f, 0.15f, 0.2f, 0.75f);

		#region Constructors
		public GameStateWagonWheel()
			: base()
		{
			this.ReverseRender = true;
			this.enterAnimate = false;
			this.shouldAnimate = false;
			this.allowInHeader = true;
		}
		#endregion

		public override void CreateMenu(bool onlyList = false)
		{
			// The team is re-read here, so switching innings also switches which team is shown.
			this.team = Parent.InningStatistics[this.iIdx].Team1;

			int innNum = Parent.InningNumber;
			// Clamps to the last non-null innings at or below InningNumber. For example,
			// InningNumber 3 with two stored innings gives 1, and gives 0 if entry 1 is null.
			while (innNum >= Parent.InningStatistics.Length)
				innNum--;
			while (innNum > 0 && Parent.InningStatistics[innNum] == null)
				innNum--;

			if (Parent.IsSplit && Parent.SplitCount > 0)
				innNum = 1;

			this._option = new List<UI.MenuOption>();
			// The innings arrows (ids 0 and 1) appear only when more than one innings exists; each
			// arrow is enabled only if a step in that direction stays in range.
			if (innNum > 0)
				AddMultioptionButton(155, 8, OpenGL.INNER_WIDTH - 190 + 35, UIHeader.HEADER_HEIGHT - 8, 0, (iIdx > 0), 1, (iIdx < innNum), null, null, null, 9999, null);

			string name = Parent.InningStatistics[this.iIdx].BattingOrder[this.iIdx2];
			string values = name;
			// Runs and balls are appended only for a batter who has faced a ball or is one of the
			// two current batters, giving for example "Name - 23 (17)". Anyone else is shown by
			// name alone.
			bool name2 = Parent.InningStatistics[this.iIdx].Batsman.ContainsKey(name) && (Parent.InningStatistics[this.iIdx].Batsman[name].Balls > 0 || name.CompareTo(Parent.InningStatistics[this.iIdx].Batter1) == 0 || name.CompareTo(Parent.InningStatistics[this.iIdx].Batter2) == 0);
			if (name2)
				values += " - " + Parent.InningStatistics[this.iIdx].Batsman[name].Runs + " (" + Parent.InningStatistics[this.iIdx].Batsman[name].Balls + ")";

			const int ir = 60;
			// The batsman arrows use ids 2 and 3, which the switch in ProcessInput handles.
			AddMultioptionButton(155, ir, OpenGL.INNER_WIDTH - 190 + 35, ir + 30, 2, (this.iIdx2 > 0), 3, (this.iIdx2 < Parent.InningStatistics[this.iIdx].BattingOrder.Count - 1), "BATSMAN", values, null, 9999, null);
		}

		public override void ProcessInput(float ms)
		{
			int innNum = Parent.InningNumber;
			while (innNum >= Parent.InningStatistics.Length)
				innNum--;
			while (innNum > 0 && Parent.InningStatistics[innNum] == null)
				innNum--;

			// Saved before the split cap below, so the opening innings is the real latest one even
			// in a split match.
			int origInnNum = innNum;

			if (Parent.IsSplit && Parent.SplitCount > 0)
				innNum = 1;

			if (this.firstRun)
			{
				this.firstRun = false;

				this.iIdx = origInnNum;
				this.iIdx2 = -1;
				string batter = "";
				// Facing 0 means Batter1 is on strike.
				if (Parent.InningStatistics[this.iIdx].Facing == 0)
					batter = Parent.InningStatistics[this.iIdx].Batter1;
				else
					batter = Parent.InningStatistics[this.iIdx].Batter2;

				for (int i = 0; i < Parent.InningStatistics[this.iIdx].BattingOrder.Count; i++)
				{
					if (Parent.InningStatistics[this.iIdx].BattingOrder[i].CompareTo(batter) == 0)
					{
						this.iIdx2 = i;
						break;
					}
				}

				// If the striker is not in the batting order, the first batter in the order is
				// shown.
				if (this.iIdx2 == -1)
					this.iIdx2 = 0;

				CreateMenu();
			}

			this.UpdateOptionIndex();

			// On escape, this state is popped if the stack holds an end-of-match or match-state
			// screen, or if it holds more than two states including a menu. Otherwise it is
			// replaced by bowler selection.
			ProcessESC(true, null, () =>
			{
				GameState[] temp = Parent.State.ToArray();
				bool hadFinal = false;
				for (int a = 0; a < temp.Length; a++)
				{
					if (temp[a].GetType() == typeof(GameStateEndOfMatch) || temp[a].GetType() == typeof(GameStateMatchState))
					{
						hadFinal = true;
						break;
					}
				}

				bool hasMenu = false;
				for (int a = 0; a < temp.Length; a++)
				{
					if (temp[a].GetType().IsSubclassOf(typeof(GameStateMenu)))
					{
						hasMenu = true;
						break;
					}
				}

				if ((temp.Length > 2 && hasMenu) || hadFinal)
					Parent.RemoveState();
				else
					SwitchState(true, new GameStateChooseBowler());
			});

			if (SDL.LeftButton && this._index != -1)
			{
				SDL.Clear(false, 300);
				switch (_index)
				{
					// Every accepted move zeroes slices and timer so the wheel animates again from
					// empty. A change of innings also resets the batter to the first in the order.
					case 0:
						if (this.iIdx > 0)
						{
							this.slices = 0;
							this.timer = 0;
							this.iIdx--;
							this.iIdx2 = 0;
							CreateMenu();
						}
						break;

					case 1:
						if (this.iIdx < innNum)
						{
							this.slices = 0;
							this.timer = 0;
							this.iIdx++;
							this.iIdx2 = 0;
							CreateMenu();
						}
						break;

					case 2:
						if (this.iIdx2 > 0)
						{
							this.slices = 0;
							this.timer = 0;
							this.iIdx2--;
							CreateMenu();
						}
						break;

					case 3:
						if (this.iIdx2 < 10)
						{
							this.slices = 0;
							this.timer = 0;
							this.iIdx2++;
							CreateMenu();
						}
						break;
				}
			}
		}

		#region Render Methods
		public override void ProcessVisual(float ms, float ms2)
		{
			if (fadedOut)
				return;

			// While another state sits on top of the stack, only a progress message is drawn.
			if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateWagonWheel))
			{
				UI.UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0);
				return;
			}

			BackgroundManager.Instance.Draw(this);

			Font font = Theme.DefaultFont;
			Team tobj = TeamManager.Instance.TeamList[this.team];

			Colour stadiumColour = new Colour(0.05f, 0.31f, 0.38f, 0.6f);

			UIHeaderManager.Instance.ShowHeader(this.team, true, "BACK", true, () => ForceESC(), null, false, null, GameState.AnimatingOut);

			string fieldWho = "";
			// An index inside the batting order names a batter from it. A larger index selects
			// from the team players not in the order, offset by the order's length.
			if (this.iIdx2 < Parent.InningStatistics[this.iIdx].BattingOrder.Count)
			{
				if (this.iIdx2 == -1)
					this.iIdx2 = 0;

				fieldWho = (this.iIdx2 < Parent.InningStatistics[this.iIdx].BattingOrder.Count ? Parent.InningStatistics[this.iIdx].BattingOrder[this.iIdx2] : "");
			}
			else
			{
				List<string> otherPlayers = new List<string>();

				for (int i = 0; i < TeamManager.Instance.TeamList[this.team].Players.Count; i++)
				{
					bool exists = false;
					for (int j = 0; j < Parent.InningStatistics[this.iIdx].BattingOrder.Count; j++)
					{
						if (TeamManager.Instance.TeamList[this.team].Players[i].CompareTo(Parent.InningStatistics[this.iIdx].BattingOrder[j]) == 0)
						{
							exists = true;
							break;
						}
					}

					if (!exists)
						otherPlayers.Add(TeamManager.Instance.TeamList[this.team].Players[i]);
				}

				fieldWho = otherPlayers[iIdx2 - Parent.InningStatistics[this.iIdx].BattingOrder.Count];
			}

			if (fieldWho.Length > 0)
			{
				// Shortens multi-word names to an initial plus the remaining words, so "John
				// Smith" becomes "J Smith". A single word is left unchanged.
				string[] temp3 = fieldWho.Split(' ');
				string temp2 = "";
				if (temp3.Length > 1)
				{
					temp2 = temp3[0][0].ToString();
					for (int a = 1; a < temp3.Length; a++)
						temp2 += " " + temp3[a];
				}
				else
					temp2 = fieldWho;

				string hand = temp2 + " ";
				if (PlayerDescriptionManager.Instance.List[fieldWho].BattingHand == PlayerDescription.HandType.Left)
					hand += "(left)";
				else
					hand += "(right)";

				int offs = 0;

				int innNum = Parent.InningNumber;
				while (innNum >= Parent.InningStatistics.Length)
					innNum--;
				while (innNum > 0 && Parent.InningStatistics[innNum] == null)
					innNum--;

				if (Parent.IsSplit && Parent.SplitCount > 0)
					innNum = 1;

				try
				{
					#region Render the thing
					int radius = 100;
					int radius2 = 140;

					OpenGL.DrawFilledCircle(OpenGL.INNER_WIDTH / 2 - offs, OpenGL.INNER_HEIGHT / 2, radius2 + 2, lineColour, 32);
					int max_runs_from_one_shot = 0;

					// Add delay
					this.timer += ms;
					// Once more than 11 ms have gathered, about 11.1 ms is removed and slices
					// grows by 1 + slices/8: 0, then 1, then 2.125, then about 3.39, capped at 8.
					// Any leftover time carries into later frames. The loops use i < slices, so a
					// fractional count reveals the next sector.
					if (this.timer > 11.0f)
					{
						this.timer -= (1000.0f / 90.0f);
						slices += (1.0f + (slices / 8));

						if (slices > 8)
							slices = 8;
					}

					// The maximum is taken only over the sectors revealed so far, and entries of
					// -1 are skipped.
					for (int i = 0; i < slices; i++)
					{
						if (Parent.InningStatistics[iIdx].Batsman[fieldWho].Wheel[i] != -1)
							max_runs_from_one_shot = Maths.Max(Parent.InningStatistics[iIdx].Batsman[fieldWho].Wheel[i], max_runs_from_one_shot);
					}

					OpenGL.DrawFilledCircle(OpenGL.INNER_WIDTH / 2 - offs, OpenGL.INNER_HEIGHT / 2, radius2, new Colour(0.2f, 0.3f, 0.1f), 32);
					OpenGL.SetColour(Color.White);

					for (int i = 0; i < slices; i++)
					{
						float angle1 = i * (1.0f / 8.0f) * ((float)Maths.PI * 2.0f);
						float angle2 = (i + 1) * (1.0f / 8.0f) * ((float)Maths.PI * 2.0f);

						// Highlighting needs a maximum above zero, so a wheel with no runs stays
						// all low colour.
						OpenGL.DrawSlice(OpenGL.INNER_WIDTH / 2 - offs, OpenGL.INNER_HEIGHT / 2, radius2, angle1, angle2, (max_runs_from_one_shot > 0 && max_runs_from_one_shot == Parent.InningStatistics[this.iIdx].Batsman[fieldWho].Wheel[i] ? high : low), 8);
					}

					OpenGL.SetColour(Color.White);

					int legSide = 0;
					int offSide = 0;
					for (int i = 0; i < slices; i++)
					{
						// theta1 is the sector's boundary in degrees and theta2 its midpoint,
						// which places the label on the inner radius. For sector 2, these are 90°
						// and 112.5°.
						float theta1 = ((float)i / 8.0f) * 360.0f;
						float theta2 = ((float)(i + 0.5f) / 8.0f) * 360.0f;

						int x1 = (int)(Maths.Cos(theta1 / (180.0f / Maths.PI)) * radius2);
						int y1 = (int)(Maths.Sin(theta1 / (180.0f / Maths.PI)) * radius2);

						int x2 = (int)(Maths.Cos(theta2 / (180.0f / Maths.PI)) * radius);
						int y2 = (int)(Maths.Sin(theta2 / (180.0f / Maths.PI)) * radius);

						if (Parent.InningStatistics[this.iIdx].Batsman[fieldWho].Wheel.Length > 0)
						{
							// A sector whose midpoint cosine is zero or more counts as leg side:
							// sectors 0, 1, 6 and 7, with midpoints at 22.5°, 67.5°, 292.5° and
							// 337.5°. Sectors 2 to 5 count as off side.
							if (Maths.Cos(theta2 / (180.0f / Maths.PI)) >= 0)
								legSide += Parent.InningStatistics[this.iIdx].Batsman[fieldWho].Wheel[i];
							else
								offSide += Parent.InningStatistics[this.iIdx].Batsman[fieldWho].Wheel[i];
						}

						OpenGL.DrawLine(OpenGL.INNER_WIDTH / 2 - offs, OpenGL.INNER_HEIGHT / 2, OpenGL.INNER_WIDTH / 2 + x1 - offs, OpenGL.INNER_HEIGHT / 2 + y1, lineColour, 2.0f);

						GL.Disable(All.Blend);
						OpenGL.SetColour(Color.White);
						// A sector value of -1 is drawn as "?".
						font.Render(OpenGL.INNER_WIDTH / 2 + x2 - font.Measure("0").Width / 2 - offs, OpenGL.INNER_HEIGHT / 2 + y2 + font.Measure("0").Height / 2, Parent.InningStatistics[this.iIdx].Batsman[fieldWho].Wheel[i] != -1 ? Parent.InningStatistics[this.iIdx].Batsman[fieldWho].Wheel[i] + "" : "?", false);
					}

					OpenGL.SetColour(Color.White);
					GL.LineWidth(1);

					int total = legSide + offSide;

					int width = 100;
					// Splits the space between the margins into six gaps, which gives seven
					// columns for run values 0 to 6.
					int width2 = (OpenGL.INNER_WIDTH - width * 2 - font.Measure("00").Width) / 6;
					int height = Maths.Min(font.Measure("P").Width + 20, (OpenGL.INNER_HEIGHT - 40 - 65) / 11);
					int y = OpenGL.INNER_HEIGHT - height - 8 - 5;
					UICore.DrawRowAlternate(width - 5, y + 2 - height, width + width2 * 6 + 5 + font.Measure("00").Width, y);
					UICore.DrawRowPrimary(width - 5, y + 2, width + width2 * 6 + 5 + font.Measure("00").Width, y + height);

					for (int i = 0; i < 7; i++)
					{
						OpenGL.Color3(1, 1, 0);
						Theme.DefaultFont.Render(width + width2 * i, y - 5, i + "", false);
						// Run values missing from Breakdown show a count of 0.
						int val = Parent.InningStatistics[this.iIdx].Batsman[fieldWho].Breakdown.ContainsKey(i) ? Parent.InningStatistics[this.iIdx].Batsman[fieldWho].Breakdown[i] : 0;
						OpenGL.SetColour(Color.White);
						Theme.DefaultFont.Render(width + width2 * i, y + height - 5, val + "", false);
					}

					y = (int)(OpenGL.INNER_HEIGHT / 2 - height * 1.5f) + height - height / 2;
					#endregion
				}
				catch (Exception err)
				{
					if (GameInstance.VERBOSE)
						GameInstance.NOPLn(err.StackTrace);
					if (GameInstance.VERBOSE)
						GameInstance.NOPLn(err.Message);
				}
			}

			OpenGL.SetColour(Color.White);
			RenderBase(ms);
			OpenGL.SetColour(Color.White);

			RenderCursor();
			RenderBack(ms);

			ProcessFadeIn();
		}
		#endregion
	}
}
