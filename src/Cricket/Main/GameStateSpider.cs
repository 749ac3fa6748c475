/*
 * Draws a batsman's scoring spider: a top-down view of the field and pitch with each recorded
 * scoring shot drawn as a coloured 3D polyline, followed by a header, a name line and a table of
 * counts for each run value. On its first run, ProcessInput sets the inning index iIdx and the
 * batting-order index iIdx2, then CreateMenu builds arrow buttons whose option indices 0–3 step
 * those two indices. ProcessVisual reads the same indices and the team name that CreateMenu
 * stores. CreateMenu indexes InningStatistics[iIdx], so iIdx has to be set before it runs, and the
 * first-run branch sets it before calling it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using OpenTK.Graphics.ES11;
using Utility.Graphics;
using Utility.Input;

#pragma warning disable CS3021 // CLS compliance applies

namespace Cricket.Main
{
	/// <summary>
	/// Game state showing a batsman's scoring spider.
	/// </summary>
	[Serializable]
	public class GameStateSpider : GameStateMenu
	{
		/// <summary>
		/// The light2.
		/// </summary>
		protected static Colour light2 = new Colour(0.3f, 0.3f, 0.4f, 0.8f);
		/// <summary>
		/// The dark2.
		/// </summary>
		protected static Colour dark2 = new Colour(0.1f, 0.1f, 0.15f, 0.8f);
		/// <summary>
		/// The light.
		/// </summary>
		protected static Colour light = new Colour(0.35f, 0.35f, 0.35f, 0.75f);
		/// <summary>
		/// The dark.
		/// </summary>
		protected static Colour dark = new Colour(0.15f, 0.15f, 0.2f, 0.75f);
		/// <summary>
		/// The colour.
		/// </summary>
		private Colour colour = new Colour(Color.White);
		/// <summary>
		/// The i index.
		/// </summary>
		int iIdx = -1;
		/// <summary>
		/// The i index2.
		/// </summary>
		int iIdx2 = -1;
		/// <summary>
		/// The team.
		/// </summary>
		string team = "";

		/// <summary>
		/// Initializes a new instance of the <see cref="GameStateSpider"/> class.
		/// </summary>
		public GameStateSpider() : base()
		{
			ReverseRender = true;
			enterAnimate = false;
			allowInHeader = true;
			shouldAnimate = false;
		}

		/// <summary>
		/// Creates the menu.
		/// </summary>
		/// <param name="onlyList">If set to <c>true</c> only list.</param>
		public override void CreateMenu(bool onlyList = false)
		{
			// The team is the selected inning's Team1. ProcessVisual uses it for the TeamManager
			// lookup and as the header title.
			team = Parent.InningStatistics[iIdx].Team1;

			int number = Parent.InningNumber;

			// Clamps InningNumber into the array, then steps back over null innings. Example: with
			// Length 4, InningNumber 5 and [3] null, number goes 5→3→2, the latest recorded
			// inning.
			while (number >= Parent.InningStatistics.Length)
			{
				number--;
			}

			while (number > 0 && Parent.InningStatistics[number] == null)
			{
				number--;
			}

			// In a split game with SplitCount above 0, the highest inning that can be selected is
			// forced to 1.
			if (Parent.IsSplit && Parent.SplitCount > 0)
			{
				number = 1;
			}

			// Replacing _option drops the old buttons, so CreateMenu can be called again after
			// every index change.
			_option = new List<MenuOption>();

			// Inning arrows appear only when inning 0 is not the only choice. Option 0 is enabled
			// for iIdx > 0 and option 1 for iIdx < number, matching cases 0 and 1 in ProcessInput.
			if (number > 0)
			{
				AddMultioptionButton(155, 8, OpenGL.INNER_WIDTH - 190 + 35, UIHeader.HEADER_HEIGHT - 8, 0, iIdx > 0, 1, iIdx < number);
			}

			// An iIdx2 of -1 (facing batter not found) is read as position 0, and an empty batting
			// order gives an empty name.
			string name = Parent.InningStatistics[iIdx].BattingOrder.Count > 0 ? Parent.InningStatistics[iIdx].BattingOrder[Math.Max(iIdx2, 0)] : "";
			string displayname = name;

			// A player counts as having batted if they faced a ball or are one of the two current
			// batters, so a batter on 0 from 0 balls still shows a score.
			bool had_bat = Parent.InningStatistics[iIdx].Batsman.ContainsKey(name) && (Parent.InningStatistics[iIdx].Batsman[name].Balls > 0 || name.CompareTo(Parent.InningStatistics[iIdx].Batter1) == 0 || name.CompareTo(Parent.InningStatistics[iIdx].Batter2) == 0);

			if (had_bat)
			{
				displayname += " - " + Parent.InningStatistics[iIdx].Batsman[name].Runs.ToString() + " (" + Parent.InningStatistics[iIdx].Batsman[name].Balls.ToString() + ")";
			}

			int top = 60;
			// Batsman arrows are options 2 and 3. The right arrow is enabled until the last
			// batting-order entry.
			AddMultioptionButton(155, top, OpenGL.INNER_WIDTH - 190 + 35, top + 30, 2, iIdx2 > 0, 3, iIdx2 < Parent.InningStatistics[iIdx].BattingOrder.Count - 1, "BATSMAN", displayname);
		}

		/// <summary>
		/// Processes the input.
		/// </summary>
		/// <param name="ms">Milliseconds as a <see cref="System.Single"/>.</param>
		public override void ProcessInput(float ms)
		{
			int number = Parent.InningNumber;

			while (number >= Parent.InningStatistics.Length)
			{
				number--;
			}

			while (number > 0 && Parent.InningStatistics[number] == null)
			{
				number--;
			}

			// maxInningNumber keeps the latest recorded inning for the first selection, before the
			// split rule can lower number.
			int maxInningNumber = number;

			if (Parent.IsSplit && Parent.SplitCount > 0)
			{
				number = 1;
			}

			// On the first run this selects the latest inning and the batter on strike: Facing 0
			// means Batter1, any other value Batter2. If that name is not in BattingOrder, iIdx2
			// stays -1.
			if (firstRun)
			{
				firstRun = false;

				iIdx = maxInningNumber;
				iIdx2 = -1;

				string name = "";

				if (Parent.InningStatistics[iIdx].Facing == 0)
				{
					name = Parent.InningStatistics[iIdx].Batter1;
				}
				else
				{
					name = Parent.InningStatistics[iIdx].Batter2;
				}

				for (int i = 0; i < Parent.InningStatistics[iIdx].BattingOrder.Count; i++)
				{
					if (Parent.InningStatistics[iIdx].BattingOrder[i].CompareTo(name) == 0)
					{
						iIdx2 = i;
						break;
					}
				}

				CreateMenu();
			}

			UpdateOptionIndex();

			// Escape pops this state if any entry of the state array after element 0 is a
			// GameStateMenu subclass, and otherwise switches to GameStateChooseBowler.
			ProcessESC(true, null, () =>
			{
				GameState[] ss = Parent.State.ToArray();
				bool cap = false;

				for (int s = 1; s < ss.Length; s++)
				{
					if (ss[s].GetType().IsSubclassOf(typeof(GameStateMenu)))
					{
						cap = true;
						break;
					}
				}

				if (ss.Length > 1 && cap)
				{
					Parent.RemoveState();
				}
				else
				{
					SwitchState(true, new GameStateChooseBowler());
				}
			});

			if (SDL.LeftButton && _index != -1)
			{
				SDL.Clear(false);

				switch (_index)
				{
					case 0:
						if (iIdx > 0)
						{
							iIdx--;
							// Changing inning resets the selection to the first batter.
							iIdx2 = 0;
							CreateMenu();
						}

						break;
					case 1:
						if (iIdx < number)
						{
							iIdx++;
							iIdx2 = 0;
							CreateMenu();
						}

						break;
					case 2:
						if (iIdx2 > 0)
						{
							iIdx2--;
							CreateMenu();
						}

						break;
					case 3:
						// This stops at 10, which allows eleven positions whatever the batting
						// order's length. ProcessVisual maps positions past the batting order to
						// squad players who have not batted.
						if (iIdx2 < 10)
						{
							iIdx2++;
							CreateMenu();
						}

						break;
				}
			}
		}

		/// <summary>
		/// Updates the display.
		/// </summary>
		/// <param name="ms">Milliseconds as a <see cref="System.Single"/>.</param>
		/// 
		/// <param name="ms2">The second ms.</param>
		/// 
		public override void ProcessVisual(float ms, float ms2)
		{

			if (fadedOut)
			{
				return;
			}

			// While a different state is on top of the stack, only a progress indicator is shown.
			if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(Cricket.Main.GameStateSpider))
			{
				UI.UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0);
				return;
			}

			try
			{
				BackgroundManager.Instance.Draw(this, true);

				global::Resources.Fonts.Font f = Theme.DefaultFont;
				Cricket.Main.GameObject.Team t = TeamManager.Instance.TeamList[team];

				Colour trans = new Colour(0.05f, 0.31f, 0.38f, 0.6f);

				int number = Parent.InningNumber;

				while (number >= Parent.InningStatistics.Length)
				{
					number--;
				}

				while (number > 0 && Parent.InningStatistics[number] == null)
				{
					number--;
				}

				string name = "";

				// Positions inside the batting order name that batter. A position past it indexes
				// the list of squad players missing from the batting order by the offset; for
				// example, with 7 in the order, iIdx2 9 gives notbat[2].
				if (iIdx2 < Parent.InningStatistics[iIdx].BattingOrder.Count)
				{
					if (iIdx2 == -1)
					{
						iIdx2 = 0;
					}

					name = iIdx2 < Parent.InningStatistics[iIdx].BattingOrder.Count ? Parent.InningStatistics[iIdx].BattingOrder[iIdx2] : "";
				}
				else
				{
					List<string> notbat = new List<string>();

					for (int i = 0; i < TeamManager.Instance.TeamList[team].Players.Count; i++)
					{
						bool found = false;

						for (int j = 0; j < Parent.InningStatistics[iIdx].BattingOrder.Count; j++)
						{
							if (TeamManager.Instance.TeamList[team].Players[i].CompareTo(Parent.InningStatistics[iIdx].BattingOrder[j]) == 0)
							{
								found = true;
								break;
							}
						}

						if (!found)
						{
							notbat.Add(TeamManager.Instance.TeamList[team].Players[i]);
						}
					}

					name = notbat[iIdx2 - Parent.InningStatistics[iIdx].BattingOrder.Count];
				}

				bool display = Parent.InningStatistics[iIdx].Batsman.ContainsKey(name) && (Parent.InningStatistics[iIdx].Batsman[name].Balls > 0 || name.CompareTo(Parent.InningStatistics[iIdx].Batter1) == 0 || name.CompareTo(Parent.InningStatistics[iIdx].Batter2) == 0);

				// The camera sits at height 3500 looking at the origin, offset by half of
				// BoundaryRadiusH on Y. The field and pitch are drawn at half scale in X and Y.
				OpenGL.Init3D(60f, 1f, 10000f, false);

				Parent.LookAt(0, Cricket.Main.GameObject.Field.Instance(Parent).BoundaryRadiusH / 2f, 3500, 0, 0, 0f, 0, 0, 1);
				OpenGL.PushMatrix();

				GL.Scale(0.5f, 0.5f, 1f);

				Cricket.Main.GameObject.Field.Instance(Parent).Render(ms, false, Parent, false, true, false);
				Cricket.Main.GameObject.Pitch.Instance(Parent).Render(ms, Parent, false);

				OpenGL.PopMatrix();

				GL.Disable(All.DepthTest);

				int textY = 100;
				int spacing = 140;
				List<int> scoreKeys = new List<int>();

				if (display)
				{
					Cricket.Utility.Maths.Vector3D vv = Pitch.Instance(Parent).Position.Copy();
					vv.X += PitchDescription.PITCH_WIDTH / 2;
					vv.Y += PitchDescription.PITCH_LENGTH / 2;

					GL.LineWidth(4);

					OpenGL.PushMatrix();
					// The negative X scale draws shot coordinates mirrored left to right, compared
					// with the field drawn above at the same half scale.
					GL.Scale(-0.5f, 0.5f, 1f);

					if (Parent.InningStatistics[iIdx].Batsman[name].ScoringShots != null)
					{
						foreach (int i in Parent.InningStatistics[iIdx].Batsman[name].ScoringShots.Keys)
						{
							scoreKeys.Add(i);
						}

						// An exchange sort puts the run values in ascending order so lines and the
						// table go from low to high; for example, {4, 1, 6} becomes {1, 4, 6}.
						for (int i = 0; i < scoreKeys.Count; i++)
						{
							for (int j = i + 1; j < scoreKeys.Count; j++)
							{
								if (scoreKeys[j] < scoreKeys[i])
								{
									int temp = scoreKeys[i];
									scoreKeys[i] = scoreKeys[j];
									scoreKeys[j] = temp;
								}
							}

						}

						// ScoringShots maps a run value to a list of shots, and each shot is a
						// list of points. Each shot is drawn as connected segments from point 0,
						// with coordinates cut to int. A value with no entry in SpiderColourList
						// draws nothing, but its points still advance.
						foreach (int i in scoreKeys)
						{
							for (int j = 0; j < Parent.InningStatistics[iIdx].Batsman[name].ScoringShots[i].Count; j++)
							{
								if (Parent.InningStatistics[iIdx].Batsman[name].ScoringShots[i][j].Count > 0)
								{
									int sx = (int)Parent.InningStatistics[iIdx].Batsman[name].ScoringShots[i][j][0].X;
									int sy = (int)Parent.InningStatistics[iIdx].Batsman[name].ScoringShots[i][j][0].Y;
									int sz = (int)Parent.InningStatistics[iIdx].Batsman[name].ScoringShots[i][j][0].Z;

									for (int k = 1; k < Parent.InningStatistics[iIdx].Batsman[name].ScoringShots[i][j].Count; k++)
									{
										int ex = (int)Parent.InningStatistics[iIdx].Batsman[name].ScoringShots[i][j][k].X;
										int ey = (int)Parent.InningStatistics[iIdx].Batsman[name].ScoringShots[i][j][k].Y;
										int ez = (int)Parent.InningStatistics[iIdx].Batsman[name].ScoringShots[i][j][k].Z;

										if (i < Theme.SpiderColourList.Length)
										{
											OpenGL.DrawLine3D(sx, sy, sz, ex, ey, ez, Theme.SpiderColourList[i]);
										}
										sx = ex;
										sy = ey;
										sz = ez;
									}
								}
							}
						}
					}

					GL.LineWidth(1);
					OpenGL.PopMatrix();
				}

				OpenGL.Stop3D();
				GL.Disable(All.DepthTest);

				UIHeaderManager.Instance.ShowHeader(team, true, "BACK", true, () =>
				{
					ForceESC(null);
				}, null, false, null, GameState.AnimatingOut);

				if (name.Length > 0)
				{
					// Shortens the name to a first initial plus the remaining words, so "John
					// Smith" becomes "J Smith". A single-word name is kept whole.
					string[] splitName = name.Split(' ');
					string initial = "";

					if (splitName.Length > 1)
					{
						initial = splitName[0][0].ToString();

						for (int i = 1; i < splitName.Length; i++)
						{
							initial += " " + splitName[i];
						}
					}
					else
					{
						initial = name;
					}

					string displayName = initial + " ";

					if (PlayerDescriptionManager.Instance.List[name].BattingHand == PlayerDescription.HandType.Left)
					{
						displayName += "(left)";
					}
					else
					{
						displayName += "(right)";
					}

					int title = 0;

					if (Parent.IsSplit && Parent.SplitCount > 0)
					{
						number = 1;
					}

					// Without a score, innings below the selectable limit read "did not bat" and
					// the last one reads "still to bat".
					if (display)
					{
						displayName += " - " + Parent.InningStatistics[iIdx].Batsman[name].Runs.ToString() + " (" + Parent.InningStatistics[iIdx].Batsman[name].Balls.ToString() + ")";
					}
					else if (iIdx < number)
					{
						displayName += " - did not bat";
					}
					else
					{
						displayName += " - still to bat";
					}

					if (scoreKeys.Count > 0)
					{
						GL.LineWidth(1);

						// Columns are spaced by the width of "00" plus 50. For example, with 3
						// values and "00" 20 wide, width = 2×70+20 = 160, and the table starts 80
						// left of centre. Row height is capped so that eleven rows fit the screen
						// height.
						int width = ((scoreKeys.Count - 1) * (f.Measure("00").Width + 50)) + f.Measure("00").Width;
						int left = OpenGL.INNER_WIDTH / 2 - (width / 2);
						int rowHeight = Math.Min(f.Measure("P").Width + 20, (OpenGL.INNER_HEIGHT - 40 - 65) / 11);
						int scorePadding = f.Measure("00").Width + 50;
						int top = OpenGL.INNER_HEIGHT - rowHeight - 8 - 5;

						Cricket.Main.UI.UICore.DrawRowAlternate(left - 5, top + 2 - rowHeight, left + width + 5 + f.Measure("00").Width, top);
						Cricket.Main.UI.UICore.DrawRowPrimary(left - 5, top + 2, left + width + 5 + f.Measure("00").Width, top + rowHeight);

						for (int i = 0; i < scoreKeys.Count; i++)
						{
							if (scoreKeys[i] < Theme.SpiderColourList.Length)
							{
								OpenGL.SetColour(Theme.SpiderColourList[scoreKeys[i]], false);
							}
							else
							{
								OpenGL.SetColour(Color.White, false);
							}
							Theme.DefaultFont.Render(left + (scorePadding * i), top - 2 - 3, scoreKeys[i].ToString(), false);
							// Counts come from Breakdown. A run value that is missing, or a player
							// who did not bat, shows 0.
							int value = display ? Parent.InningStatistics[iIdx].Batsman[name].Breakdown.ContainsKey(scoreKeys[i]) ? Parent.InningStatistics[iIdx].Batsman[name].Breakdown[scoreKeys[i]] : 0 : 0;
							OpenGL.SetColour(Color.White, false);
							Theme.DefaultFont.Render(left + (scorePadding * i), top + rowHeight - 2 - 3, value.ToString(), false);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Drawing errors are swallowed, and the stack trace and message are logged only
				// when VERBOSE is set, so the base UI, cursor and back control below still render.
				if (GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(e.StackTrace);
				}

				if (GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(e.Message);
				}
			}

			OpenGL.SetColour(Color.White, false);
			RenderBase(ms);
			OpenGL.SetColour(System.Drawing.Color.White, false);
			RenderCursor();

            RenderBack(ms);

            // The modal fade-in runs once, on a frame shorter than 10 ms, while faded is set.
            if (ms < 10f && faded)
            {
                faded = false;
                ModalRenderFadeIn();
            }
        }
    }
}
