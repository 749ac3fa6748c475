/*
 * Shows cricket statistics in a menu screen. It has ranked lists of batsmen, bowlers and fielders
 * filtered by team, a points table for a stored period and pool, and a per-format career summary
 * for the career player. CreateMenu rebuilds the clickable options and the filtered, sorted name
 * list `valid` from the shared fields mode, team, cumulative, time and pool. ProcessInput changes
 * those fields in response to clicks and calls CreateMenu again, and its first call builds the
 * menu before any input is handled. ProcessVisual draws whatever those fields describe and reads
 * `valid`, `start` and `bar`. Hovering a list row shows a tooltip whose style text and speed range
 * come from the style and speed helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenTK.Graphics.ES11;
using Cricket.Main.GameObject;
using Utility;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	/// <summary>
	/// Menu state whose options carry numeric ids that ProcessInput switches on: 0 and 1 scroll, 4
	/// goes back, 5, 6, 7, 9 and 10000 pick a view, 902 and 903 step the view, 102 and 103 step the
	/// team or the period, 100, 101 and 1000 step the pool, and 4000 flips the season/cumulative
	/// switch. The integer field mode picks the view: 0 batting, 1 bowling, 2 fielding, 3 pools, 4
	/// career.
	/// </summary>
	[Serializable()]
	public class GameStatePlayerRecords : GameStateMenu
	{
		/// <summary>
		/// Moment _listIndex last changed; the tooltip appears once the same row has been hovered
		/// for more than one second.
		/// </summary>
		private DateTime hoverStart = DateTime.Now;
		/// <summary>
		/// Hovered row seen on the previous frame, compared each frame so a change restarts
		/// hoverStart.
		/// </summary>
		private int lastIdx = -1;

		/// <summary>
		/// Game formats shown, in this order, as the rows of both career tables; GAME_MODE_ID is
		/// indexed by their integer value to label each row.
		/// </summary>
		public GameInstance.GameMode[] MODES = new GameInstance.GameMode[] { GameInstance.GameMode.T20, GameInstance.GameMode.OneDay, GameInstance.GameMode.Test };

		/// <summary>
		/// Names (keys of PlayerDescriptionManager.Instance.List) that pass the current view's
		/// filter, in display order. Each CreateMenu rebuilds it from scratch, and the pools and
		/// career views leave it empty.
		/// </summary>
		private List<String> valid = null;

		/// <summary>
		/// Index into valid of the first visible row; ten rows are drawn from here.
		/// </summary>
		private int start = 0;
		private int mode = 0;

		/// <summary>
		/// Scroll track bar for the list views. Setting it to null makes ProcessVisual build a
		/// fresh one whose range is the current valid.Count.
		/// </summary>
		private UI.MenuTrackBar bar = null;

		/// <summary>
		/// Period key into Parent.PrevTeams, with pool below as the key within that period; only
		/// the pools view reads them.
		/// </summary>
		private String time = null;
		private String pool = null;
		/// <summary>
		/// Team filter: 0 means all teams, and n &gt; 0 selects the n-th entry in the order GetTeam
		/// walks.
		/// </summary>
		private int team = 0;

		/// <summary>
		/// Offered only in a career. When set, the batting and bowling lists read
		/// GetTotalCareer(Parent.Mode) totals in place of the per-season fields.
		/// </summary>
		public bool cumulative = false;

		public GameStatePlayerRecords()
		{
			// Makes the first ProcessInput build the menu and scroll before it handles any input.
			firstRun = true;
		}

		/// <summary>
		/// Position of time in the enumeration order of Parent.PrevTeams.Keys, found by a linear
		/// scan; -1 when absent. GetTime is its inverse, so the period arrows step through the keys
		/// in this same order.
		/// </summary>
		private int GetTimeIndex(String time)
		{
			int idx = 0;
			foreach (String str in Parent.PrevTeams.Keys)
			{
				if (str.CompareTo(time) == 0)
					return idx;
				idx++;
			}
			return -1;
		}

		/// <summary>
		/// Key at position idx in Parent.PrevTeams.Keys, or null when idx is negative or past the
		/// end.
		/// </summary>
		private String GetTime(int idx)
		{
			int i = 0;
			foreach (String str in Parent.PrevTeams.Keys)
			{
				if (i == idx)
					return str;
				i++;
			}
			return null;
		}

		/// <summary>
		/// Index of the last period; -1 when there are none.
		/// </summary>
		private int GetLastTimeIndex()
		{
			return Parent.PrevTeams.Keys.Count - 1;
		}

		/// <summary>
		/// Same scan as GetTimeIndex over the pool keys of one period; -1 when the pool is not
		/// there.
		/// </summary>
		private int GetPoolIndex(String time, String pool)
		{
			int idx = 0;
			foreach (String str in Parent.PrevTeams[time].Keys)
			{
				if (str.CompareTo(pool) == 0)
					return idx;
				idx++;
			}
			return -1;
		}

		/// <summary>
		/// Last pool index of a period, used to clamp the next-pool step and to set the next-pool
		/// arrow's flag.
		/// </summary>
		private int GetLastPoolIndex(String time)
		{
			return Parent.PrevTeams[time].Keys.Count - 1;
		}

		/// <summary>
		/// Pool key at position idx within a period, or null when out of range; the pool handlers
		/// pass an already clamped index.
		/// </summary>
		private String GetPool(String time, int idx)
		{
			int i = 0;
			foreach (String str in Parent.PrevTeams[time].Keys)
			{
				if (i == idx)
					return str;
				i++;
			}
			return null;
		}

		/// <summary>
		/// Number of team filter entries including the ALL slot. idx starts at 1, adds one for
		/// every team key under every tournament of Parent.TeamList, then one for every stored pool
		/// team that is not a TeamList team. A team listed under two tournaments or two pools
		/// counts each time, matching GetTeam's walk. Example: tournaments of 3 and 2 teams plus
		/// one extra stored team give 7, so team runs 0 to 6.
		/// </summary>
		private int GetTeams()
		{
			String s = String.Empty;
			List<String> teamsUsed = new List<String>();
			int idx = 1;
			foreach (String tournament in Parent.TeamList.Keys)
				foreach (String t in Parent.TeamList[tournament].Keys)
				{
					idx++;
					teamsUsed.Add(t);
				}
			foreach (String time in Parent.PrevTeams.Keys)
				foreach (String pool in Parent.PrevTeams[time].Keys)
					foreach (String team in Parent.PrevTeams[time][pool].Keys)
						if (!teamsUsed.Contains(team))
							idx++;
			return idx;
		}

		/// <summary>
		/// Resolves the team field (1-based) to a name by walking TeamList tournaments first, then
		/// stored pool teams not seen in TeamList, with idx + 1 as the entry number under test.
		/// Example: team 4 with tournaments of 3 and 2 teams matches the first team of the second
		/// tournament. Returns an empty string for team 0 or a number past the last entry.
		/// </summary>
		private String GetTeam(int teamNumber)
		{
			String s = String.Empty;
			int idx = 0;
			List<String> teamsUsed = new List<String>();
			foreach (String tournament in Parent.TeamList.Keys)
			{
				foreach (String t in Parent.TeamList[tournament].Keys)
				{
					teamsUsed.Add(t);
					if (idx + 1 == team)
					{
						s = t;
						break;
					}
					idx++;
				}
				// break only leaves the inner loop, so this check returns the match; idx still
				// holds the matching entry.
				if (s.Length > 0 && idx + 1 == team)
					return s;
			}
			foreach (String tim in Parent.PrevTeams.Keys)
				foreach (String pool in Parent.PrevTeams[tim].Keys)
				{
					foreach (String te in Parent.PrevTeams[tim][pool].Keys)
						if (!teamsUsed.Contains(te))
						{
							if (idx + 1 == team)
							{
								s = te;
								break;
							}
							idx++;
						}
					if (s.Length > 0 && idx + 1 == team)
						return s;
				}
			return s;
		}

		/// <summary>
		/// Finds a player's team in three passes, in priority order: Players of every TeamList
		/// team, then their StartingLineup, then Players of every stored pool team, each looked up
		/// in TeamManager.Instance.TeamList. The first match wins, and null means none.
		/// </summary>
		private String FindTeam(String player)
		{
			String player_str = String.Empty;
			foreach (String tournament in Parent.TeamList.Keys)
			{
				foreach (String team in Parent.TeamList[tournament].Keys)
				{
					foreach (String pl in TeamManager.Instance.TeamList[team].Players)
						if (pl.CompareTo(player) == 0)
							return team;
				}
			}
			foreach (String tournament in Parent.TeamList.Keys)
			{
				foreach (String team in Parent.TeamList[tournament].Keys)
				{
					foreach (String pl in TeamManager.Instance.TeamList[team].StartingLineup)
						if (pl.CompareTo(player) == 0)
							return team;
				}
			}
			foreach (String time in Parent.PrevTeams.Keys)
				foreach (String pool in Parent.PrevTeams[time].Keys)
					foreach (String team in Parent.PrevTeams[time][pool].Keys)
						foreach (String pl in TeamManager.Instance.TeamList[team].Players)
							if (pl.CompareTo(player) == 0)
								return team;
			return null;
		}

		/// <summary>
		/// Rebuilds the option list and valid for the current view. It is rerun after every change
		/// to mode, team, cumulative, time, pool or start, because those decide both the arrows'
		/// flags and the list contents.
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
			_option = new System.Collections.Generic.List<UI.MenuOption>();
			int x = OpenGL.INNER_WIDTH - 10 - (100 * (Parent.IsCareer ? 1 : 0));
			if (mode == 3)
			{
				// Period arrows flank the label drawn centred at one third of the width, and pool
				// arrows flank the one at two thirds. Each prev arrow is flagged at index 0 and
				// each next arrow at the last index. Ids 102/103 are shared with the team arrows,
				// and ProcessInput tells them apart by mode.
				x = (OpenGL.INNER_WIDTH / 3) - 85;
				_option.Add(new UI.MenuOptionImage(x, 59, x + 30, 89, 102, GetTimeIndex(time) == 0, "gui", "gui", "prev"));
				x += 140;
				_option.Add(new UI.MenuOptionImage(x, 59, x + 30, 89, 103, (GetTimeIndex(time) >= GetLastTimeIndex()), "gui", "gui", "next"));

				x = (OpenGL.INNER_WIDTH / 3 * 2) - 85;
				_option.Add(new UI.MenuOptionImage(x, 59, x + 30, 89, 100, GetPoolIndex(time, pool) == 0, "gui", "gui", "prev"));
				x += 140;
				_option.Add(new UI.MenuOptionImage(x, 59, x + 30, 89, 101, (GetPoolIndex(time, pool) >= GetLastPoolIndex(time)), "gui", "gui", "next"));
			}
			else if (mode != 4)
			{
				// Team arrows at the bottom left flank the team label window from x 45 to 345.
				// Prev is flagged at team 0 and next at the last entry GetTeams reports; the
				// career view gets neither.
				int teams = GetTeams();
				x = 10;
				_option.Add(new UI.MenuOptionImage(x, OpenGL.INNER_HEIGHT - 1 - 30 - UI.Theme.SmallBottomBorder, x + 30, OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder, 102, team == 0, "gui", "gui", "prev"));
				x += 340;
				_option.Add(new UI.MenuOptionImage(x, OpenGL.INNER_HEIGHT - 1 - 30 - UI.Theme.SmallBottomBorder, x + 30, OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder, 103, (team >= teams - 1), "gui", "gui", "next"));
			}
			// View arrows at x 385 and 525 flank the view label window drawn from 420 to 520. Next
			// is flagged at view 4 in a career and at view 2 otherwise.
			x = 10 + 340;
			x += 35;
			_option.Add(new UI.MenuOptionImage(x, OpenGL.INNER_HEIGHT - 1 - 30 - UI.Theme.SmallBottomBorder, x + 30, OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder, 902, mode == 0, "gui", "gui", "prev"));
			x += 140;
			_option.Add(new UI.MenuOptionImage(x, OpenGL.INNER_HEIGHT - 1 - 30 - UI.Theme.SmallBottomBorder, x + 30, OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder, 903, mode >= (Parent.IsCareer ? 4 : 2), "gui", "gui", "next"));
			x += 35;
			if (Parent.IsCareer)
			{
				// In a career, option 4000 sits right of the view arrows and its text shows which
				// figures the lists use.
				_option.Add(new UI.MenuOption(x, OpenGL.INNER_HEIGHT - 30 - UI.Theme.SmallBottomBorder, x + 100, OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder, (cumulative ? "CUMULATIVE" : "SEASON"), 4000, false));
				x += 105;
			}
			valid = new System.Collections.Generic.List<string>();
			// Any exception ends the scan. Players added before it stay in the list.
			try
			{
				// Batting keeps anyone with innings (season, or total in cumulative view). Bowling
				// keeps anyone with season balls, or with total balls in cumulative view. Fielding
				// keeps anyone with a season catch, stumping or run-out. Every kept player must
				// also match the team filter unless it is 0.
				foreach (String pd in PlayerDescriptionManager.Instance.List.Keys)
					if (mode == 0)
					{
						// FindTeam may return null, and String.Compare orders null below any
						// string, so such a player never matches a named team.
						if (((!cumulative && PlayerDescriptionManager.Instance.List[pd].Innings > 0) || (cumulative && PlayerDescriptionManager.Instance.List[pd].GetTotalCareer(Parent.Mode).innings > 0)) && (team == 0 || String.Compare(FindTeam(pd), GetTeam(team)) == 0))
							valid.Add(pd);
					}
					else if (mode == 1)
					{
						if (((PlayerDescriptionManager.Instance.List[pd].Balls > 0) || (cumulative && PlayerDescriptionManager.Instance.List[pd].GetTotalCareer(Parent.Mode).balls > 0)) && (team == 0 || String.Compare(FindTeam(pd), GetTeam(team)) == 0))
							valid.Add(pd);
					}
					else if (mode == 2)
					{
						if (PlayerDescriptionManager.Instance.List[pd].Catches > 0 || PlayerDescriptionManager.Instance.List[pd].Stumpings > 0 || PlayerDescriptionManager.Instance.List[pd].Runouts > 0)
							if (team == 0 || String.Compare(FindTeam(pd), GetTeam(team)) == 0)
								valid.Add(pd);
					}
			}
			catch (Exception)
			{
			}

			// Exchange sort: for each position i, every later j that ranks higher is swapped in,
			// so i ends up holding the best of the rest. Batting ranks by runs, with ties going to
			// the higher average. Example: A 30 runs, B 50 at 25, C 50 at 45. i=0 swaps B then C
			// to the front, and i=1 swaps B ahead of A, giving C, B, A.
			for (int i = 0; i < valid.Count; i++)
				for (int j = i + 1; j < valid.Count; j++)
					if (mode == 0)
					{
						if ((!cumulative && PlayerDescriptionManager.Instance.List[valid[j]].Runs > PlayerDescriptionManager.Instance.List[valid[i]].Runs) || (cumulative && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(Parent.Mode).runs > PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(Parent.Mode).runs))
						{
							String s = valid[j];
							valid[j] = valid[i];
							valid[i] = s;
						}
						else if (((!cumulative && PlayerDescriptionManager.Instance.List[valid[j]].Runs == PlayerDescriptionManager.Instance.List[valid[i]].Runs && PlayerDescriptionManager.Instance.List[valid[j]].BattingAverage > PlayerDescriptionManager.Instance.List[valid[i]].BattingAverage) || (cumulative && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(Parent.Mode).runs == PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(Parent.Mode).runs && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(Parent.Mode).BattingAve > PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(Parent.Mode).BattingAve)))
						{
							String s = valid[j];
							valid[j] = valid[i];
							valid[i] = s;
						}
					}
					else if (mode == 1)
					{
						// Bowling ranks by wickets, with ties going to the lower bowling average.
						if ((!cumulative && PlayerDescriptionManager.Instance.List[valid[j]].Wickets > PlayerDescriptionManager.Instance.List[valid[i]].Wickets) || (cumulative && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(Parent.Mode).wickets > PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(Parent.Mode).wickets))
						{
							String s = valid[j];
							valid[j] = valid[i];
							valid[i] = s;
						}
						else if (((!cumulative && PlayerDescriptionManager.Instance.List[valid[j]].Wickets == PlayerDescriptionManager.Instance.List[valid[i]].Wickets && PlayerDescriptionManager.Instance.List[valid[j]].BowlingAverage < PlayerDescriptionManager.Instance.List[valid[i]].BowlingAverage) || (cumulative && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(Parent.Mode).wickets == PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(Parent.Mode).wickets && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(Parent.Mode).BowlingAve < PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(Parent.Mode).BowlingAve)))
						{
							String s = valid[j];
							valid[j] = valid[i];
							valid[i] = s;
						}
					}
					else if (mode == 2)
					{
						// Fielding ranks by FieldingWickets; ties go to the lower season bowling
						// average, even in cumulative view.
						if (PlayerDescriptionManager.Instance.List[valid[j]].FieldingWickets > PlayerDescriptionManager.Instance.List[valid[i]].FieldingWickets)
						{
							String s = valid[j];
							valid[j] = valid[i];
							valid[i] = s;
						}
						else if (PlayerDescriptionManager.Instance.List[valid[j]].FieldingWickets == PlayerDescriptionManager.Instance.List[valid[i]].FieldingWickets && PlayerDescriptionManager.Instance.List[valid[j]].BowlingAverage < PlayerDescriptionManager.Instance.List[valid[i]].BowlingAverage)
						{
							String s = valid[j];
							valid[j] = valid[i];
							valid[i] = s;
						}
					}

			// Scroll arrows with ids 0 and 1 exist only in list views that have at least one row.
			if (mode != 3 && mode != 4)
			{
				if (valid.Count > 0)
				{
					_option.Add(new UI.MenuOptionImage(OpenGL.INNER_WIDTH - 40 - 12, 60, OpenGL.INNER_WIDTH - 40 + 12, 85, 0, valid.Count == 0, "gui", "gui", "up"));
					_option.Add(new UI.MenuOptionImage(OpenGL.INNER_WIDTH - 40 - 12, OpenGL.INNER_HEIGHT - 80, OpenGL.INNER_WIDTH - 40 + 12, OpenGL.INNER_HEIGHT - 55, 1, valid.Count == 0, "gui", "gui", "down"));
				}
			}
		}

		/// <summary>
		/// Sets start so that the first row whose description has IsPlayer set is the last of the
		/// ten visible rows, or sits at the top when near the start. Example: a match at index 14
		/// gives start 5 (rows 5 to 14), and one at index 3 gives 0. start keeps its value when no
		/// row matches.
		/// </summary>
		public void ScrollToPlayer()
		{
			for (int i = 0; i < valid.Count; i++)
				if (PlayerDescriptionManager.Instance.List[valid[i]].IsPlayer)
				{
					int rows = 10;
					start = Math.Max(0, i - (rows - 1));
					break;
				}
		}

		/// <summary>
		/// Per-frame input. The first call only builds the menu and scrolls. Later calls refresh
		/// the hover indices, handle ESC, and then act on a left click over an option according to
		/// its id.
		/// </summary>
		public override void ProcessInput(float ms)
		{
			if (firstRun)
			{
				firstRun = false;
				CreateMenu(false);
				ScrollToPlayer();
				return;
			}
			this.UpdateOptionIndex();
			this.UpdateListIndex(0);

			this.ProcessESC(true);

			if (SDL.LeftButton && _index != -1)
			{
				SDL.Clear();
				switch (_index)
				{
				case 2:
				case 3:
				case 8:
					break;
				case 0: // Scroll up
					// Scroll up one page of ten rows, clamped at 0; the track bar is moved to
					// match and the menu rebuilt.
					int decrement = 10;
					start -= decrement;
					if (start < 0)
						start = 0;
					bar.SetValue(start);
					CreateMenu(false);
					break;
				case 1: // Scroll down
					// Scroll down one page, capped at valid.Count - 9 and then floored at 0.
					// Example: 25 rows from start 10 give 20, which is capped to 16; with 5 rows
					// the cap is -4, which is floored to 0.
					int increment = 10;
					start += increment;
					if (start > valid.Count - increment + 1)
						start = valid.Count - increment + 1;
					if (start < 0)
						start = 0;
					bar.SetValue(start);
					CreateMenu(false);
					break;
				case 4000: // Career season / cumulative toggle
					// The toggle needs a rebuild because both the filter and the sort order depend
					// on cumulative.
					cumulative = !cumulative;
					CreateMenu(false);
					break;
				case 4: // Back
					// After the fade, this state is removed and the state then underneath, read as
					// a GameStateTournamentView, is marked faded.
					ModalRenderFadeOut(() => {
						Parent.RemoveState();
						(Parent.PeekIntoState as GameStateTournamentView).faded = true;
					});
					break;
				case 5: // Batting
					// Each view choice resets scrolling and drops the track bar so ProcessVisual
					// sizes a new one to the rebuilt list, then scrolls to the IsPlayer row.
					mode = 0;
					start = 0;
					bar = null;
					CreateMenu(false);
					ScrollToPlayer();
					break;
				case 10000: // Career
					mode = 4;
					start = 0;
					bar = null;
					CreateMenu(false);
					ScrollToPlayer();
					break;
				case 6: // Bowling
					mode = 1;
					start = 0;
					bar = null;
					CreateMenu(false);
					ScrollToPlayer();
					break;
				case 7: // Fielding
					mode = 2;
					start = 0;
					bar = null;
					CreateMenu(false);
					ScrollToPlayer();
					break;
				case 9: // Pools
					// The pools view opens on the first stored period and that period's first
					// pool.
					time = GetTime(0);
					pool = GetPool(time, 0);
					mode = 3;
					start = 0;
					bar = null;
					CreateMenu(false);
					ScrollToPlayer();
					break;
				case 1000:
					// Previous pool, clamped at index 0; ids 1000 and 100 act the same.
					pool = GetPool(time, System.Math.Max(GetPoolIndex(time, pool) - 1, 0));
					CreateMenu(false);
					break;
				case 100:
					pool = GetPool(time, System.Math.Max(GetPoolIndex(time, pool) - 1, 0));
					CreateMenu(false);
					break;
				case 101:
					// Next pool, clamped at the period's last index.
					pool = GetPool(time, Math.Min(GetPoolIndex(time, pool) + 1, GetLastPoolIndex(time)));
					CreateMenu(false);
					break;
				case 902: // Mode <
					// Steps down and skips the pools view, so from 4 it lands on 2. Scrolling and
					// the bar are reset as for a view choice, but without scrolling to the
					// IsPlayer row.
					if (mode > 0) mode--;
					if (mode == 3) mode--;
					start = 0;
					bar = null;
					CreateMenu(false);
					break;
				case 903: // Mode >
					// Steps up and skips the pools view, so from 2 it lands on 4; at 4 it stays at
					// 4.
					if (mode < 4) mode++;
					if (mode == 3) mode++;
					start = 0;
					bar = null;
					CreateMenu(false);
					break;
				case 102:
					// Shared id. In the pools view it moves to the previous period and back to
					// that period's first pool; otherwise it moves to the previous team entry,
					// stopping at 0 (ALL).
					if (mode == 3)
					{
						time = GetTime(System.Math.Max(GetTimeIndex(time) - 1, 0));
						pool = this.GetPool(time, 0);
					}
					else
					{
						team = Math.Max(0, team - 1);
					}
					start = 0;
					bar = null;
					CreateMenu(false);
					break;
				case 103:
					// Mirror of 102: next period clamped at the last one, or next team clamped at
					// GetTeams() - 1.
					if (mode == 3)
					{
						time = GetTime(Math.Min(GetTimeIndex(time) + 1, GetLastTimeIndex()));
						pool = GetPool(time, 0);
					}
					else
					{
						int teams = GetTeams();
						team = Math.Min(teams - 1, team + 1);
					}
					start = 0;
					bar = null;
					CreateMenu(false);
					break;
				}
			}
		}
		/// <summary>
		/// Shortens a name to the capital letters of its first word followed by the remaining
		/// words. "John Smith" gives "J Smith", "Mary-Ann Lee" gives "MA Lee", and a single word
		/// keeps only its capitals.
		/// </summary>
		public string TrimName(String name)
		{
			String s = "";
			String[] names = name.Split(' ');
			for (int i = 0; i < names[0].Length; i++)
				if (Char.IsUpper(names[0][i]))
					s += names[0][i].ToString();
			for (int i = 1; i < names.Length; i++)
				s += " " + names[i];
			return s;
		}

		/// <summary>
		/// Batting description from OriginalTiming and OriginalSkill. The all-rounder test runs
		/// first, so timing 60 with skill 35 reads BATTING ALL-ROUNDER, and equal ratings read
		/// BOWLING ALL-ROUNDER. Otherwise timing above 49 gives BATSMAN, prefixed by
		/// PreferredBattingPosition: 0-1 opening, 2-3 top order, 4-5 middle order, 6 and up lower
		/// order, and negative gives no prefix.
		/// </summary>
		public string GetBattingStyle(PlayerDescription pd)
		{
			String str = "";
			if (pd.OriginalTiming > 29 && pd.OriginalSkill > 29)
			{
				if (pd.OriginalTiming > pd.OriginalSkill)
					str = "BATTING ALL-ROUNDER";
				else
					str = "BOWLING ALL-ROUNDER";
			}
			else if (pd.OriginalTiming > 49)
			{
				str = "BATSMAN";
				if (pd.PreferredBattingPosition > -1)
				{
					if (pd.PreferredBattingPosition < 2)
						str = "OPENING " + str;
					else if (pd.PreferredBattingPosition < 4)
						str = "TOP ORDER " + str;
					else if (pd.PreferredBattingPosition < 6)
						str = "MIDDLE ORDER " + str;
					else
						str = "LOWER ORDER " + str;
				}
			}
			else
				str = "BATSMAN";

			return str;
		}

		/// <summary>
		/// Bowling description for skill above 49; lower skill reads plain BOWLER. Spin types read
		/// SPINNER, prefixed by whichever of MaxSpinOff and MaxSpinLeg is larger: FINGER or DOOSRA
		/// for off spin, GOOGLY or LEG for leg spin, with ties giving DOOSRA or LEG. Every other
		/// type reads BOWLER with a movement prefix.
		/// </summary>
		public string GetBowlingStyle(PlayerDescription pd)
		{
			String str = "";
			if (pd.OriginalSkill > 49)
			{
				str = "BOWLER";
				if (pd.Type == PlayerDescription.BowlerType.LegSpin)
					str = "SPINNER";
				else if (pd.Type == PlayerDescription.BowlerType.OffSpin)
					str = "SPINNER";
				else if (pd.Type == PlayerDescription.BowlerType.Fast)
					str = "BOWLER";
				else if (pd.Type == PlayerDescription.BowlerType.FastMedium)
					str = "BOWLER";
				else if (pd.Type == PlayerDescription.BowlerType.Medium)
					str = "BOWLER";
				else if (pd.Type == PlayerDescription.BowlerType.MediumFast)
					str = "BOWLER";
				if (pd.Type != PlayerDescription.BowlerType.LegSpin && pd.Type != PlayerDescription.BowlerType.OffSpin)
				{
					// The larger swing picks OUTSWING or INSWING, with ties giving outswing. A
					// seam value above that swing turns it into SEAM, and zero swing gives SEAM UP
					// whatever the seam. Example: swing 2 off, 3 leg, seam 4 off gives SEAM
					// BOWLER.
					String type = "OUTSWING";
					float max = pd.MaxSwingOff;
					if (pd.MaxSwingLeg > max)
					{
						max = pd.MaxSwingLeg;
						type = "INSWING";
					}
					if (pd.MaxSeamOff > max || pd.MaxSeamLeg > max)
						type = "SEAM";
					if (max == 0)
						type = "SEAM UP";
					str = type + " " + str;
				}
				else if (pd.Type == PlayerDescription.BowlerType.OffSpin)
				{
					String type = "";
					if (pd.MaxSpinOff > pd.MaxSpinLeg)
						type = "FINGER";
					else
						type = "DOOSRA";
					str = type + " " + str;
				}
				else if (pd.Type == PlayerDescription.BowlerType.LegSpin)
				{
					String type = "";
					if (pd.MaxSpinOff > pd.MaxSpinLeg)
						type = "GOOGLY";
					else
						type = "LEG";
					str = type + " " + str;
				}
			}
			else
				str = "BOWLER";
			return str;
		}

		/// <summary>
		/// Static minimum speed: the lower of MinSpeed and a fraction of MaxSpeed, truncated to
		/// int. The fraction is 0.83 for any type whose name lacks "spin" and 1 for spin types.
		/// Example: MinSpeed 130 and MaxSpeed 145 on a pace type give min(130, 120.35) = 120.
		/// </summary>
		public static int GetMinSpeed(PlayerDescription pd, GameInstance Parent)
		{
			float bmod = Math.Min(pd.MinSpeed, pd.MaxSpeed * (pd.Type.ToString().ToLower().IndexOf("spin") == -1 ? (0.83f) : 1f));
			float a = pd.MaxSpeed;
			if (Parent.IsCareer)
			{
				if (pd.Type.ToString().ToLower().IndexOf("spin") == -1)
				{
					a += (150 - a) * (float)Math.Min((pd.Strength - 100) / 30, 1);
					a = Math.Max(bmod + 15f, a);
				}
			}
			return (int)bmod;
		}

		/// <summary>
		/// Minimum speed with a fraction per type: Fast 0.83, MediumFast 0.88, FastMedium 0.93,
		/// Medium 0.98, anything else 1. The result is the lower of MinSpeed and MaxSpeed times
		/// that fraction, truncated. Example: Medium with MaxSpeed 140 and MinSpeed 125 gives
		/// min(125, 137.2) = 125. The tooltip uses this overload.
		/// </summary>
		public int GetMinSpeed(PlayerDescription pd)
		{
			float mod = 1;
			switch (pd.Type)
			{
				case PlayerDescription.BowlerType.Fast:
					mod = 0.83f;
					break;
				case PlayerDescription.BowlerType.MediumFast:
					mod = 0.88f;
					break;
				case PlayerDescription.BowlerType.FastMedium:
					mod = 0.93f;
					break;
				case PlayerDescription.BowlerType.Medium:
					mod = 0.98f;
					break;
			}
			float bmod = Math.Min(pd.MinSpeed, pd.MaxSpeed * mod);
			float a = pd.MaxSpeed;
			if (Parent.IsCareer)
			{
				if (pd.Type.ToString().ToLower().IndexOf("spin") == -1)
				{
					a += (150 - a) * (float)Math.Min((pd.Strength - 100) / 30, 1);
					a = Math.Max(bmod + 15f, a);
				}
			}
			return (int)bmod;
		}

		/// <summary>
		/// Static maximum speed, truncated to int. Spin types, and every type in a non-career game,
		/// get MaxSpeed. A null Parent counts as a career here, so pace bowlers then get the body,
		/// strength and age adjustments below.
		/// </summary>
		public static int GetMaxSpeed(PlayerDescription pd, GameInstance Parent)
		{
			float mod = 1;
			switch (pd.Type)
			{
				case PlayerDescription.BowlerType.Fast:
					mod = 0.83f;
					break;
				case PlayerDescription.BowlerType.MediumFast:
					mod = 0.88f;
					break;
				case PlayerDescription.BowlerType.FastMedium:
					mod = 0.93f;
					break;
				case PlayerDescription.BowlerType.Medium:
					mod = 0.98f;
					break;
			}
			float bmod = Math.Min(pd.MinSpeed, pd.MaxSpeed * mod);
			float a = pd.MaxSpeed;
			if (Parent == null || Parent.IsCareer)
			{
				if (pd.Type.ToString().ToLower().IndexOf("spin") == -1)
				{
					// Height/32*1.7 and weight divided by it give a body index; effect is 1 at 44
					// and falls to 0 at 10 away. The speed moves from bmod toward MaxSpeed by
					// Strength/120, capped at 1, is multiplied by 0.75 + 0.25*effect, and is then
					// raised to at least bmod+15 and capped at MaxSpeed. Example: Fast, MaxSpeed
					// 150, MinSpeed 130, Strength 120, Weight 80, Height 32 gives bmod 124.5,
					// index 47.06, effect 0.694, then 138.5 raised to 139.5, so 139 at ages 23 to
					// 27.
					float weight = pd.Weight;
					float height = (float)pd.Height / 32 * 1.7f;
					float bmi = weight / height;
					float effect = 1 - (float)Math.Min(1f, Math.Abs(bmi - 44) / 10);
					a = bmod + ((a - bmod) * Math.Min(1f, pd.Strength / 120));
					a *= 0.75f + (0.25f * effect);
					a = Math.Min(pd.MaxSpeed, Math.Max(bmod + 15f, a));
					// Closeness is 1 - min(1, years from the boundary / 5). Under 23 the factor is
					// 0.93 plus closeness times (0.069 + Strength/120*0.01): 0.93 at 18 or
					// younger, and 0.9932 at 22 with Strength 120. Over 27 it is 0.925 plus
					// closeness times (0.074 + Strength/120*0.01), reaching 0.925 at 32 or older.
					if (pd.Age < 23)
						a *= 0.93f + (1 - Math.Min(1, Math.Abs(pd.Age - 23) / 5f)) * (0.069f + (pd.Strength / 120f) * 0.01f);
					else if (pd.Age > 27)
						a *= 0.925f + (1 - Math.Min(1, Math.Abs(pd.Age - 27) / 5f)) * (0.074f + (pd.Strength / 120f) * 0.01f);
				}
			}
			return (int)a;
		}

		/// <summary>
		/// Instance maximum speed, used by the tooltip. It is the same as the static overload but
		/// runs only in a career, with milder age factors. Under 23 the factor is 0.975 +
		/// closeness*0.025, so 0.975 at 18 or younger and 0.985 at 20. Over 27 it is 0.925 +
		/// closeness*0.075, so 0.925 at 32 or older.
		/// </summary>
		public int GetMaxSpeed(PlayerDescription pd)
		{
			float mod = 1;
			switch (pd.Type)
			{
				case PlayerDescription.BowlerType.Fast:
					mod = 0.83f;
					break;
				case PlayerDescription.BowlerType.MediumFast:
					mod = 0.88f;
					break;
				case PlayerDescription.BowlerType.FastMedium:
					mod = 0.93f;
					break;
				case PlayerDescription.BowlerType.Medium:
					mod = 0.98f;
					break;
			}
			float bmod = Math.Min(pd.MinSpeed, pd.MaxSpeed * mod);
			float a = pd.MaxSpeed;
			if (Parent.IsCareer)
			{
				if (pd.Type.ToString().ToLower().IndexOf("spin") == -1)
				{
					float weight = pd.Weight;
					float height = (float)pd.Height / 32 * 1.7f;
					float bmi = weight / height;
					float effect = 1 - (float)Math.Min(1f, Math.Abs(bmi - 44) / 10);
					a = bmod + ((a - bmod) * Math.Min(1f, pd.Strength / 120));
					a *= 0.75f + (0.25f * effect);
					a = Math.Min(pd.MaxSpeed, Math.Max(bmod + 15f, a));
					if (pd.Age < 23)
						a *= 0.975f + (1 - Math.Min(1, Math.Abs(pd.Age - 23) / 5f)) * (0.025f);
					else if (pd.Age > 27)
						a *= 0.925f + (1 - Math.Min(1, Math.Abs(pd.Age - 27) / 5f)) * (0.075f);
				}
			}
			return (int)a;
		}

		/// <summary>
		/// Draws one frame: background, header and window, the view's labels, the table for the
		/// current mode, the track bar, and the hover tooltip.
		/// </summary>
		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}

			// When Parent.PeekIntoState is another state type, only a progress notice is drawn
			// this frame.
			if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStatePlayerRecords))
			{
				UI.UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0), false, false, true);
				return;
			}

			BackgroundManager.Instance.Draw(this, true);

			UI.UIHeaderManager.Instance.ShowHeader("PLAYER STATISTICS", true, "BACK", true, () => { ForceESC(); }, null, false, null, AnimatingOut);
			UI.UICore.DrawWindow(10, 50, OpenGL.INNER_WIDTH - 10, OpenGL.INNER_HEIGHT - 40, null);

			RenderBase(ms);

			// row counts entries of valid, while rowNum counts drawn rows from 1 and sets each
			// row's y. rows is the page size, matching the scroll step of ten in ProcessInput.
			int row = 0, rowNum = 1;
			var defaultFont = UI.Theme.DefaultFont;
			float lineheight = defaultFont.Measure("P").Height;
			int rows = 10;

			OpenGL.Color3(1f, 1f, 0f);
			String selected = String.Empty;
			// Every GL.Translate in this method is undone by an opposite one before it ends (the
			// 7, 45 and 2 pixel pairs). An unmatched one would shift everything drawn after it.
			GL.Translate(0f, 7f, 0f);

			if (mode != 3 && mode != 4)
			{
				// The team label is centred at x 195, the middle of the 45 to 345 window between
				// the team arrows.
				if (team == 0)
					selected = "ALL";
				else
					selected = GetTeam(team);
				GL.Translate(0f, -7f, 0f);
				UI.UICore.DrawWindow(45, OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder - 30,
					345, OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder, null);
				Size size = defaultFont.Measure(selected);
				OpenGL.SetColour(Colour.Yellow);
				defaultFont.Render(195 - (size.Width / 2), OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder - 15 + size.Height / 2, selected);
				GL.Translate(0f, 7f, 0f);
			}
			GL.Translate(0f, -7f, 0f);

			// View label window from 420 to 520 between the view arrows; its text is centred at
			// modeX + 50.
			int modeX = 10 + 340 + 70;

			UI.UICore.DrawWindow(modeX, OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder - 30,
					modeX + 100, OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder, null);
			string modeString = "";
			if (mode == 0)
				modeString = "BATTING";
			else if (mode == 1)
				modeString = "BOWLING";
			else if (mode == 2)
				modeString = "FIELDING";
			else if (mode == 3)
				modeString = "POOLS";
			else if (mode == 4)
				modeString = "CAREER";
			Size selectedSize = defaultFont.Measure(modeString);
			OpenGL.SetColour(Colour.Yellow);
			defaultFont.Render(modeX + 50 - (selectedSize.Width / 2), OpenGL.INNER_HEIGHT - UI.Theme.SmallBottomBorder - 15 + selectedSize.Height / 2, modeString);

			GL.Translate(0f, 7f, 0f);
			if (mode == 0)
			{
				if (valid.Count > 0)
				{
					// The name column is the widest name plus 20, at least 100 wide. row counts
					// names during this pass and is reset before drawing.
					int posOffsetX = 35;
					int batPosNameSize = 100;
					foreach (string p in valid)
					{
						Size size = defaultFont.Measure(p);
						if (size.Width + 20 > batPosNameSize)
							batPosNameSize = size.Width + 20;
						row++;
					}
					row = 0;
					// The width right of the name column is split into nine slots, and the ten
					// stat columns start at slot edges 0 to 9. Example: width 800 and a 140 name
					// column give (800-70-140-50)/9 = 60.
					int battingBoxSizeLeft = (OpenGL.INNER_WIDTH - posOffsetX * 2 - batPosNameSize - 50) / 9;
					OpenGL.SetColour(Colour.Yellow);
					defaultFont.Render(posOffsetX, 73, "Name");
					defaultFont.Render(posOffsetX + batPosNameSize, 73, "Inns");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft, 73, "NO");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 2, 73, "Runs");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 3, 73, "HS");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 4, 73, "Ave");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 5, 73, "SR");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 6, 73, "100");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 7, 73, "50");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 8, 73, "4s");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 9, 73, "6s");

					OpenGL.SetColour(Color.White);
					// Row pitch spreads ten rows below the header at y 73. A row's band runs from
					// 73 + rowNum*(lineheight+5) - lineheight - 2 to 73 + rowNum*(lineheight+5) +
					// 2, and the same bounds serve as the hover test.
					lineheight = (OpenGL.INNER_HEIGHT - 76 - 55) / rows - 5;
					// The hover index starts at -1 and becomes the index into valid of the row
					// under the mouse; the tooltip reads it.
					_listIndex = -1;
					foreach (string p in valid)
					{
						// Only rows start to start+9 are drawn; the others just advance row.
						if (row >= start && row < start + rows)
						{
							if (row % 2 == 0)
								OpenGL.Color3(0f, 0f, 0.25f);
							else
								OpenGL.Color3(0f, 0.25f, 0);
							if (row % 2 == 0)
								UI.UICore.DrawRowAlternate(posOffsetX - 5, 73 + (int)(rowNum * (lineheight + 5f) - lineheight) - 2, OpenGL.INNER_WIDTH - 60, 73 + (int)(rowNum * (lineheight + 5f)) + 2);
							else
								UI.UICore.DrawRowPrimary(posOffsetX - 5, 73 + (int)(rowNum * (lineheight + 5f) - lineheight) - 2, OpenGL.INNER_WIDTH - 60, 73 + (int)(rowNum * (lineheight + 5f)) + 2);
							if (SDL.MouseX >= posOffsetX - 5 && SDL.MouseX <= OpenGL.INNER_WIDTH - 60 && SDL.MouseY >= 73 + (int)(rowNum * (lineheight + 5f) - lineheight) - 2 && SDL.MouseY <= 73 + (int)(rowNum * (lineheight + 5f)) + 2)
								_listIndex = row;
							OpenGL.SetColour(Colour.White);
							// The career player's row text is drawn red.
							if (Parent.IsCareer && Parent.FindCareerPlayer() == p)
								OpenGL.SetColour(Colour.Red_);
							Size size = defaultFont.Measure("P");
							defaultFont.Render(posOffsetX, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, p);
							if (cumulative)
							{
								var cd = PlayerDescriptionManager.Instance.List[p].GetTotalCareer(Parent.Mode);
								defaultFont.Render(posOffsetX + batPosNameSize, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.innings.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.notOuts.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 2, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.runs.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 3, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.highestScore.ToString() + (cd.highestNotOut ? "*" : ""));
								// A negative average is shown as a dash.
								if (cd.BattingAve >= 0)
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 4, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.BattingAve.ToString("f2"));
								else
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 4, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, "-");
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 5, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.BattingSR.ToString("f2"));
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 6, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.hundreds.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 7, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.fifties.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 8, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.fours.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 9, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.sixes.ToString());
							}
							else
							{
								defaultFont.Render(posOffsetX + batPosNameSize, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].Innings.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].NotOuts.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 2, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].Runs.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 3, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].HighestScore.ToString() + (PlayerDescriptionManager.Instance.List[p].HighestNotOut ? "*" : ""));
								if (PlayerDescriptionManager.Instance.List[p].BattingAverage >= 0)
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 4, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].BattingAverage.ToString("f2"));
								else
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 4, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, "-");
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 5, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].StrikeRate.ToString("f2"));
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 6, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].Hundreds.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 7, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].Fifties.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 8, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].Fours.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 9, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].Sixes.ToString());
							}

							rowNum++;
							row++;
						}
						else
							row++;
					}
				}
			}
			else if (mode == 4)
			{
				// The career view shifts its whole block down 45 pixels, undoing it at the end,
				// and shows the figures of Parent.FindCareerPlayer().
				int ypos = (int)(73f - lineheight * 2f);
				int left = 35;
				GL.Translate(0f, 45f, 0f);
				var pd = PlayerDescriptionManager.Instance.List[Parent.FindCareerPlayer()];
				int labelWidth = 50;
				// Twelve batting columns share the width after a 50-pixel label column; the
				// bowling table below uses thirteen.
				int columnWidth = (OpenGL.INNER_WIDTH - (left * 2) - labelWidth - 50) / 12;
				OpenGL.SetColour(System.Drawing.Color.Yellow);
				defaultFont.Render(35, ypos, "BATTING AVERAGES");
				ypos += (int)lineheight + 10;
				defaultFont.Render(left + labelWidth, ypos, "Mat");
				defaultFont.Render(left + labelWidth + columnWidth, ypos, "Inns");
				defaultFont.Render(left + labelWidth + columnWidth * 2, ypos, "NO");
				defaultFont.Render(left + labelWidth + columnWidth * 3, ypos, "Runs");
				defaultFont.Render(left + labelWidth + columnWidth * 4, ypos, "HS");
				defaultFont.Render(left + labelWidth + columnWidth * 5, ypos, "Ave");
				defaultFont.Render(left + labelWidth + columnWidth * 6, ypos, "BF");
				defaultFont.Render(left + labelWidth + columnWidth * 7, ypos, "SR");
				defaultFont.Render(left + labelWidth + columnWidth * 8, ypos, "100");
				defaultFont.Render(left + labelWidth + columnWidth * 9, ypos, "50");
				defaultFont.Render(left + labelWidth + columnWidth * 10, ypos, "4s");
				defaultFont.Render(left + labelWidth + columnWidth * 11, ypos, "6s");
				ypos += (int)lineheight + 10;
				Size lineS = defaultFont.Measure("P");
				OpenGL.SetColour(Colour.White);
				foreach (GameInstance.GameMode m in this.MODES)
				{
					defaultFont.Render(left, ypos + 2 - lineS.Height / 2, GameInstance.GAME_MODE_ID[(int)m]);
					if (pd.career.ContainsKey(m))
					{
						// The matches cell appends the captaincy count in brackets when it is
						// above 0, for example "12 (3)".
						defaultFont.Render(left + labelWidth, ypos + 2 - lineS.Height / 2, pd.career[m].matches.ToString() + (pd.career[m].captain > 0 ? " (" + pd.career[m].captain.ToString() + ")" : ""));
						defaultFont.Render(left + labelWidth + columnWidth, ypos + 2 - lineS.Height / 2, pd.career[m].innings.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 2, ypos + 2 - lineS.Height / 2, pd.career[m].notOuts.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 3, ypos + 2 - lineS.Height / 2, pd.career[m].runs.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 4, ypos + 2 - lineS.Height / 2, pd.career[m].highestScore.ToString() + (pd.career[m].highestNotOut ? "*" : ""));
						defaultFont.Render(left + labelWidth + columnWidth * 5, ypos + 2 - lineS.Height / 2, pd.career[m].BattingAve > -1 ? pd.career[m].BattingAve.ToString("f2") : "-");
						defaultFont.Render(left + labelWidth + columnWidth * 6, ypos + 2 - lineS.Height / 2, pd.career[m].ballsFaced.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 7, ypos + 2 - lineS.Height / 2, pd.career[m].BattingSR > -1 ? pd.career[m].BattingSR.ToString("f2") : "-");
						defaultFont.Render(left + labelWidth + columnWidth * 8, ypos + 2 - lineS.Height / 2, pd.career[m].hundreds.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 9, ypos + 2 - lineS.Height / 2, pd.career[m].fifties.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 10, ypos + 2 - lineS.Height / 2, pd.career[m].fours.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 11, ypos + 2 - lineS.Height / 2, pd.career[m].sixes.ToString());
					}
					else
					{
						defaultFont.Render(left + labelWidth, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 2, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 3, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 4, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 5, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 6, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 7, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 8, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 9, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 10, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 11, ypos + 2 - lineS.Height / 2, "-");
					}
					ypos += (int)lineheight + 10;
				}

				ypos += (int)lineheight + 10;
				columnWidth = (OpenGL.INNER_WIDTH - (left * 2) - labelWidth - 50) / 13;
				OpenGL.SetColour(Colour.Yellow);
				defaultFont.Render(35, ypos, "BOWLING AVERAGES");
				ypos += (int)lineheight + 10;
				defaultFont.Render(left + labelWidth, ypos, "Mat");
				defaultFont.Render(left + labelWidth + columnWidth, ypos, "Inns");
				defaultFont.Render(left + labelWidth + columnWidth * 2, ypos, "Balls");
				defaultFont.Render(left + labelWidth + columnWidth * 3, ypos, "Runs");
				defaultFont.Render(left + labelWidth + columnWidth * 4, ypos, "Wkts");
				defaultFont.Render(left + labelWidth + columnWidth * 5, ypos, "BBI");
				defaultFont.Render(left + labelWidth + columnWidth * 6, ypos, "BBM");
				defaultFont.Render(left + labelWidth + columnWidth * 7, ypos, "Ave");
				defaultFont.Render(left + labelWidth + columnWidth * 8, ypos, "Econ");
				defaultFont.Render(left + labelWidth + columnWidth * 9, ypos, "SR");
				defaultFont.Render(left + labelWidth + columnWidth * 10, ypos, "4w");
				defaultFont.Render(left + labelWidth + columnWidth * 11, ypos, "5w");
				defaultFont.Render(left + labelWidth + columnWidth * 12, ypos, "10w");
				ypos += (int)lineheight + 10;
				OpenGL.SetColour(Color.White);
				foreach (GameInstance.GameMode m in this.MODES)
				{
					defaultFont.Render(left, ypos + 2 - lineS.Height / 2, GameInstance.GAME_MODE_ID[(int)m]);
					if (pd.career.ContainsKey(m))
					{
						defaultFont.Render(left + labelWidth, ypos + 2 - lineS.Height / 2, pd.career[m].matches.ToString() + (pd.career[m].captain > 0 ? " (" + pd.career[m].captain.ToString() + ")" : ""));
						defaultFont.Render(left + labelWidth + columnWidth, ypos + 2 - lineS.Height / 2, pd.career[m].innings2.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 2, ypos + 2 - lineS.Height / 2, pd.career[m].balls.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 3, ypos + 2 - lineS.Height / 2, pd.career[m].runsConceded.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 4, ypos + 2 - lineS.Height / 2, pd.career[m].wickets.ToString());
						// Best figures print wickets/runs, or a dash while both are 0; BBI reads
						// bWickets/bRuns and BBM reads bWickets2/bRuns2.
						defaultFont.Render(left + labelWidth + columnWidth * 5, ypos + 2 - lineS.Height / 2, (pd.career[m].bRuns > 0 || pd.career[m].bWickets > 0 ? pd.career[m].bWickets.ToString() + "/" + pd.career[m].bRuns.ToString() : "-"));
						defaultFont.Render(left + labelWidth + columnWidth * 6, ypos + 2 - lineS.Height / 2, (pd.career[m].bRuns2 > 0 || pd.career[m].bWickets2 > 0 ? pd.career[m].bWickets2.ToString() + "/" + pd.career[m].bRuns2.ToString() : "-"));
						defaultFont.Render(left + labelWidth + columnWidth * 7, ypos + 2 - lineS.Height / 2, pd.career[m].BowlingAve > -1 ? pd.career[m].BowlingAve.ToString("f2") : "-");
						defaultFont.Render(left + labelWidth + columnWidth * 8, ypos + 2 - lineS.Height / 2, pd.career[m].Econ > -1 ? pd.career[m].Econ.ToString("f2") : "-");
						defaultFont.Render(left + labelWidth + columnWidth * 9, ypos + 2 - lineS.Height / 2, pd.career[m].BowlingSR > -1 ? pd.career[m].BowlingSR.ToString("f2") : "-");
						// The 4w, 5w and 10w columns show fwHauls2, fwHauls and twHauls, the same
						// mapping the bowling list uses.
						defaultFont.Render(left + labelWidth + columnWidth * 10, ypos + 2 - lineS.Height / 2, pd.career[m].fwHauls2.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 11, ypos + 2 - lineS.Height / 2, pd.career[m].fwHauls.ToString());
						defaultFont.Render(left + labelWidth + columnWidth * 12, ypos + 2 - lineS.Height / 2, pd.career[m].twHauls.ToString());
					}
					else
					{
						defaultFont.Render(left + labelWidth, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 2, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 3, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 4, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 5, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 6, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 7, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 8, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 9, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 10, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 11, ypos + 2 - lineS.Height / 2, "-");
						defaultFont.Render(left + labelWidth + columnWidth * 12, ypos + 2 - lineS.Height / 2, "-");
					}
					ypos += (int)lineheight + 10;
				}
				GL.Translate(0f, -45f, 0f);
			}
			else if (mode == 1)
			{
				if (valid.Count > 0)
				{
					int posOffsetX = 35;
					int batPosNameSize = 100;
					foreach (string p in valid)
					{
						Size size = defaultFont.Measure(p);
						if (size.Width + 20 > batPosNameSize)
							batPosNameSize = size.Width + 20;
						row++;
					}
					row = 0;
					// Six slots for seven stat columns, so the last column starts at the end of
					// the slots. These headers take the yellow still set for the view label.
					int battingBoxSizeLeft = (OpenGL.INNER_WIDTH - posOffsetX * 2 - batPosNameSize - 50) / 6;
					defaultFont.Render(posOffsetX, 73, "Name");
					defaultFont.Render(posOffsetX + batPosNameSize, 73, "Wkts");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft, 73, "BBI");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 2, 73, "Ave");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 3, 73, "Econ");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 4, 73, "SR");
					// Test shows 5w and 10w and other formats show 4w and 5w, in the header and in
					// every row.
					if (Parent.Mode == GameInstance.GameMode.Test)
					{
						defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 5, 73, "5w");
						defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 6, 73, "10w");
					}
					else
					{
						defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 5, 73, "4w");
						defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 6, 73, "5w");
					}

					OpenGL.SetColour(Color.White);
					lineheight = (OpenGL.INNER_HEIGHT - 76 - 55) / rows - 5;
					foreach (string p in valid)
					{
						if (row >= start && row < start + rows)
						{
							if (row % 2 == 0)
								OpenGL.Color3(0f, 0f, 0.25f);
							else
								OpenGL.Color3(0f, 0.25f, 0);
							if (row % 2 == 0)
								UI.UICore.DrawRowAlternate(posOffsetX - 5, 73 + (int)(rowNum * (lineheight + 5f) - lineheight) - 2, OpenGL.INNER_WIDTH - 60, 73 + (int)(rowNum * (lineheight + 5f)) + 2);
							else
								UI.UICore.DrawRowPrimary(posOffsetX - 5, 73 + (int)(rowNum * (lineheight + 5f) - lineheight) - 2, OpenGL.INNER_WIDTH - 60, 73 + (int)(rowNum * (lineheight + 5f)) + 2);
							if (SDL.MouseX >= posOffsetX - 5 && SDL.MouseX <= OpenGL.INNER_WIDTH - 60 && SDL.MouseY >= 73 + (int)(rowNum * (lineheight + 5f) - lineheight) - 2 && SDL.MouseY <= 73 + (int)(rowNum * (lineheight + 5f)) + 2)
								_listIndex = row;
							OpenGL.SetColour(Colour.White);
							if (Parent.IsCareer && Parent.FindCareerPlayer() == p)
								OpenGL.SetColour(Colour.Red_);
							Size size = defaultFont.Measure("P");
							defaultFont.Render(posOffsetX, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, p);

							if (cumulative)
							{
								var cd = PlayerDescriptionManager.Instance.List[p].GetTotalCareer(Parent.Mode);
								defaultFont.Render(posOffsetX + batPosNameSize, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.wickets.ToString());
								// Cumulative best figures come from bWickets/bRuns, while the
								// season branch uses MostWickets/MostRuns.
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.bWickets.ToString() + "/" + cd.bRuns.ToString());
								if (cd.BowlingAve >= 0)
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 2, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.BowlingAve.ToString("f2"));
								else
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 2, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, "-");
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 3, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.Econ.ToString("f2"));
								if (cd.BowlingSR >= 0)
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 4, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.BowlingSR.ToString("f2"));
								else
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 4, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, "-");
								if (Parent.Mode == GameInstance.GameMode.Test)
								{
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 5, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.fwHauls.ToString());
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 6, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.twHauls.ToString());
								}
								else
								{
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 5, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.fwHauls2.ToString());
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 6, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, cd.fwHauls.ToString());
								}
							}
							else
							{
								defaultFont.Render(posOffsetX + batPosNameSize, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].Wickets.ToString());
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].MostWickets.ToString() + "/" + PlayerDescriptionManager.Instance.List[p].MostRuns.ToString());
								if (PlayerDescriptionManager.Instance.List[p].BowlingAverage >= 0)
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 2, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].BowlingAverage.ToString("f2"));
								else
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 2, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, "-");
								defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 3, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].RPO.ToString("f2"));
								if (PlayerDescriptionManager.Instance.List[p].BowlingStrikeRate >= 0)
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 4, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].BowlingStrikeRate.ToString("f2"));
								else
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 4, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, "-");
								if (Parent.Mode == GameInstance.GameMode.Test)
								{
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 5, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].FiveWicketHauls.ToString());
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 6, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].TenWicketHauls.ToString());
								}
								else
								{
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 5, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].FourWicketHauls.ToString());
									defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 6, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].FiveWicketHauls.ToString());
								}
							}
							rowNum++;
							row++;
						}
						else
							row++;
					}
				}
			}
			else if (mode == 2)
			{
				if (valid.Count > 0)
				{
					int posOffsetX = 35;
					int batPosNameSize = 100;
					foreach (string p in valid)
					{
						Size size = defaultFont.Measure(p);
						if (size.Width + 20 > batPosNameSize)
							batPosNameSize = size.Width + 20;
						row++;
					}
					row = 0;
					// Three slots for the three fielding columns.
					int battingBoxSizeLeft = (OpenGL.INNER_WIDTH - posOffsetX * 2 - batPosNameSize - 50) / 3;
					OpenGL.SetColour(System.Drawing.Color.Yellow);
					defaultFont.Render(posOffsetX, 73, "Name");
					defaultFont.Render(posOffsetX + batPosNameSize, 73, "Catches");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft, 73, "Runouts");
					defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 2, 73, "Stumpings");

					lineheight = (OpenGL.INNER_HEIGHT - 76 - 55) / rows - 5;
					foreach (string p in valid)
					{
						if (row >= start && row < start + rows)
						{
							if (row % 2 == 0)
								OpenGL.Color3(0f, 0f, 0.25f);
							else
								OpenGL.Color3(0f, 0.25f, 0);
							if (row % 2 == 0)
								UI.UICore.DrawRowAlternate(posOffsetX - 5, 73 + (int)(rowNum * (lineheight + 5f) - lineheight) - 2, OpenGL.INNER_WIDTH - 60, 73 + (int)(rowNum * (lineheight + 5f)) + 2);
							else
								UI.UICore.DrawRowPrimary(posOffsetX - 5, 73 + (int)(rowNum * (lineheight + 5f) - lineheight) - 2, OpenGL.INNER_WIDTH - 60, 73 + (int)(rowNum * (lineheight + 5f)) + 2);
							if (SDL.MouseX >= posOffsetX - 5 && SDL.MouseX <= OpenGL.INNER_WIDTH - 60 && SDL.MouseY >= 73 + (int)(rowNum * (lineheight + 5f) - lineheight) - 2 && SDL.MouseY <= 73 + (int)(rowNum * (lineheight + 5f)) + 2)
								_listIndex = row;
							// Each fielding row is drawn 2 pixels higher and shifted back after
							// it.
							GL.Translate(0f, -2f, 0f);
							Size size = defaultFont.Measure("P");
							OpenGL.SetColour(Colour.White);
							defaultFont.Render(posOffsetX, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, p);
							OpenGL.SetColour(Colour.White);
							// The career player's red applies to the three stat cells after the
							// name.
							if (Parent.IsCareer && Parent.FindCareerPlayer() == p)
								OpenGL.SetColour(Colour.Red_);
							defaultFont.Render(posOffsetX + batPosNameSize, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].Catches.ToString());
							defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].Runouts.ToString());
							defaultFont.Render(posOffsetX + batPosNameSize + battingBoxSizeLeft * 2, 75 + (int)(rowNum * (lineheight + 5f)) - size.Height / 2, PlayerDescriptionManager.Instance.List[p].Stumpings.ToString());
							rowNum++;
							GL.Translate(0f, 2f, 0f);
							row++;
						}
						else
							row++;
					}
				}
			}
			else if (mode == 3)
			{
				// Period and pool labels are centred at one and two thirds of the width, between
				// the arrows CreateMenu placed there.
				Size size = defaultFont.Measure("PERIOD " + time);
				UI.UICore.DrawWindow((OpenGL.INNER_WIDTH / 3) - (size.Width / 2) - 5, 52,
					(OpenGL.INNER_WIDTH / 3) + (size.Width / 2) + 5, 82, null);
				OpenGL.SetColour(Colour.Yellow);
				defaultFont.Render((OpenGL.INNER_WIDTH / 3) - (size.Width / 2), 67 + (size.Height / 2), "PERIOD " + time);

				size = defaultFont.Measure("POOL " + pool);
				UI.UICore.DrawWindow((OpenGL.INNER_WIDTH / 3 * 2) - (size.Width / 2) - 5, 52,
					(OpenGL.INNER_WIDTH / 3 * 2) + (size.Width / 2) + 5, 82, null);
				OpenGL.SetColour(Colour.Yellow);
				defaultFont.Render((OpenGL.INNER_WIDTH / 3 * 2) - (size.Width / 2), 67 + (size.Height / 2), "POOL " + pool);

				OpenGL.SetColour(Color.White);

				OpenGL.Color3(1f, 1f, 0f);

				List<String> poolTeams = new List<String>();
				foreach (String t in Parent.PrevTeams[time][pool].Keys)
					poolTeams.Add(t);
				int posOffsetX = 0;
				// Widest entry is taken by text width here, so the name column fits the longest
				// name.
				for (int i = 0; i < poolTeams.Count; i++)
				{
					int ptn = posOffsetX;
					Size rSize = defaultFont.Measure(poolTeams[i]);
					posOffsetX = Math.Max(ptn, rSize.Width);
				}
				// The width left after the 25-pixel margin, the name column and a 20 gap is split
				// into equal columns: P, W, L, D and Pt, plus NRR outside Test, plus BP when the
				// domestic league has points rules. Example: width 800 and names 120 wide give
				// 635, so six columns of 105 with the first at x 165.
				int row2PosX2 = OpenGL.INNER_WIDTH - 25 - posOffsetX - 20;
				int times = (Parent.Mode == GameInstance.GameMode.Test ? 5 : 6);
				// Short-circuiting means DomesticManager is only indexed for a non-empty league
				// name.
				if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0 && DomesticManager.Instance.DomesticList[Parent.DomesticLeague].PointsRules.Count > 0)
					times++;
				int row2PosX = row2PosX2 / times;
				int row2PosX3 = 25 + posOffsetX + 20;
				OpenGL.SetColour(Colour.White);
				// Series tables put the header at y 83 instead of 103, matching the first row
				// moved up 20 below.
				if (Parent.IsSeries)
				{
					defaultFont.Render(row2PosX3, 83, "P");
					int col = 1;
					defaultFont.Render(row2PosX3 + row2PosX * col, 83, "W");
					col++;
					defaultFont.Render(row2PosX3 + row2PosX * col, 83, "L");
					col++;
					defaultFont.Render(row2PosX3 + row2PosX * col, 83, "D");
					col++;
					if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0 && DomesticManager.Instance.DomesticList[Parent.DomesticLeague].PointsRules.Count > 0)
					{
						defaultFont.Render(row2PosX3 + row2PosX * col, 83, "BP");
						col++;
					}
					defaultFont.Render(row2PosX3 + row2PosX * col, 83, "Pt");
					col++;
					if (Parent.Mode != GameInstance.GameMode.Test)
						defaultFont.Render(row2PosX3 + row2PosX * col, 83, "NRR");
				}
				else
				{
					defaultFont.Render(row2PosX3, 103, "P");
					int col = 1;
					defaultFont.Render(row2PosX3 + row2PosX * col, 103, "W");
					col++;
					defaultFont.Render(row2PosX3 + row2PosX * col, 103, "L");
					col++;
					defaultFont.Render(row2PosX3 + row2PosX * col, 103, "D");
					col++;
					if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0 && DomesticManager.Instance.DomesticList[Parent.DomesticLeague].PointsRules.Count > 0)
					{
						defaultFont.Render(row2PosX3 + row2PosX * col, 103, "BP");
						col++;
					}
					defaultFont.Render(row2PosX3 + row2PosX * col, 103, "Pt");
					col++;
					if (Parent.Mode != GameInstance.GameMode.Test)
						defaultFont.Render(row2PosX3 + row2PosX * col, 103, "NRR");
				}

				OpenGL.SetColour(System.Drawing.Color.White);

				// id is a permutation of poolTeams indices that is sorted in place, leaving
				// poolTeams in key order.
				List<int> id = new List<int>();
				for (int i = 0; i < poolTeams.Count; i++)
					id.Add(i);
				// Without a domestic league, teams rank by integer Points descending, then,
				// outside Test, by the higher net run rate over Parent.MaximumOvers. It uses the
				// same exchange sort as the player lists.
				if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0)
				{
					for (int i = 0; i < poolTeams.Count; i++)
					{
						for (int j = i + 1; j < poolTeams.Count; j++)
							if (Parent.PrevTeams[time][pool][poolTeams[id[j]]].Points > Parent.PrevTeams[time][pool][poolTeams[id[i]]].Points)
							{
								int s = id[i];
								id[i] = id[j];
								id[j] = s;
							}
							else if (Parent.Mode != GameInstance.GameMode.Test && Parent.PrevTeams[time][pool][poolTeams[id[j]]].Points == Parent.PrevTeams[time][pool][poolTeams[id[i]]].Points && Parent.PrevTeams[time][pool][poolTeams[id[j]]].CalculateNRR(Parent.MaximumOvers) > Parent.PrevTeams[time][pool][poolTeams[id[i]]].CalculateNRR(Parent.MaximumOvers))
							{
								int s = id[i];
								id[i] = id[j];
								id[j] = s;
							}
					}
				}
				else
				{
					// With a domestic league, teams rank by _Points descending, with ties going to
					// more wins and then more draws.
					for (int i = 0; i < poolTeams.Count; i++)
					{
						for (int j = i + 1; j < poolTeams.Count; j++)
							if (Parent.PrevTeams[time][pool][poolTeams[id[j]]]._Points > Parent.PrevTeams[time][pool][poolTeams[id[i]]]._Points)
							{
								int s = id[i];
								id[i] = id[j];
								id[j] = s;
							}
							else if (Parent.PrevTeams[time][pool][poolTeams[id[j]]]._Points == Parent.PrevTeams[time][pool][poolTeams[id[i]]]._Points)
							{
								if (Parent.PrevTeams[time][pool][poolTeams[id[j]]].Wins > Parent.PrevTeams[time][pool][poolTeams[id[i]]].Wins ||
									(Parent.PrevTeams[time][pool][poolTeams[id[j]]].Wins == Parent.PrevTeams[time][pool][poolTeams[id[i]]].Wins &&
									Parent.PrevTeams[time][pool][poolTeams[id[j]]].Draws > Parent.PrevTeams[time][pool][poolTeams[id[i]]].Draws))
								{
									int s = id[i];
									id[i] = id[j];
									id[j] = s;
								}
							}
					}
				}

				Size rowSize = defaultFont.Measure("P");
				// The first baseline is 110 (90 in a series) plus one row height. Each band ends 2
				// pixels below its baseline, and rows step by text height plus 20.
				int linePosY = 110;
				if (Parent.IsSeries)
					linePosY -= 20;
				linePosY += rowSize.Height + 20;
				for (int i = 0; i < poolTeams.Count; i++)
				{
					if (i % 2 == 0)
						UI.UICore.DrawRowAlternate(18, linePosY + 2 - (rowSize.Height + 20) + 2, OpenGL.INNER_WIDTH - 18, linePosY + 2);
					else
						UI.UICore.DrawRowPrimary(18, linePosY + 2 - (rowSize.Height + 20) + 2, OpenGL.INNER_WIDTH - 18, linePosY + 2);
					GL.Translate(0f, -2f, 0f);
					OpenGL.SetColour(Colour.White);
					defaultFont.Render(25, linePosY, poolTeams[id[i]]);
					int col = 1;
					defaultFont.Render(row2PosX3, linePosY - size.Height / 2, Parent.PrevTeams[time][pool][poolTeams[id[i]]].Played.ToString());
					defaultFont.Render(row2PosX3 + row2PosX * col, linePosY - size.Height / 2, Parent.PrevTeams[time][pool][poolTeams[id[i]]].Wins.ToString());
					col++;
					defaultFont.Render(row2PosX3 + row2PosX * col, linePosY - size.Height / 2, Parent.PrevTeams[time][pool][poolTeams[id[i]]].Losses.ToString());
					col++;
					defaultFont.Render(row2PosX3 + row2PosX * col, linePosY - size.Height / 2, Parent.PrevTeams[time][pool][poolTeams[id[i]]].Draws.ToString());
					col++;
					if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0 && DomesticManager.Instance.DomesticList[Parent.DomesticLeague].PointsRules.Count > 0)
					{
						defaultFont.Render(row2PosX3 + row2PosX * col, linePosY - size.Height / 2, Parent.PrevTeams[time][pool][poolTeams[id[i]]].BP.ToString("f2"));
						col++;
					}
					// The points column shows integer Points, or _Points to two places in a
					// domestic league, matching the sort key used above.
					if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0)
						defaultFont.Render(row2PosX3 + row2PosX * col, linePosY - size.Height / 2, Parent.PrevTeams[time][pool][poolTeams[id[i]]].Points.ToString());
					else
						defaultFont.Render(row2PosX3 + row2PosX * col, linePosY - size.Height / 2, Parent.PrevTeams[time][pool][poolTeams[id[i]]]._Points.ToString("f2"));
					col++;
					if (Parent.Mode != GameInstance.GameMode.Test)
						defaultFont.Render(row2PosX3 + row2PosX * col, linePosY - size.Height / 2, String.Format("{0:0.00}", Parent.PrevTeams[time][pool][poolTeams[id[i]]].CalculateNRR(Parent.MaximumOvers)));
					linePosY += rowSize.Height + 20;
					GL.Translate(0f, 2f, 0f);
				}
			}
			GL.Translate(0f, -7f, 0f);

			rows = 10;
			if (mode != 3 && mode != 4)
			{
				// The bar is built lazily, with valid.Count as its range and a page of ten, which
				// is why the handlers null it whenever the list changes.
				if (bar == null)
					bar = new UI.MenuTrackBar(OpenGL.INNER_WIDTH - 40 - 12, 90, OpenGL.INNER_WIDTH - 40 + 12, OpenGL.INNER_HEIGHT - 85, 0, valid.Count, 0, rows);
				// Update returns -1 while the bar is unchanged, otherwise the new first row;
				// CreateMenu then rebuilds the options and list.
				int newStart = bar.Update();
				if (newStart != -1)
				{
					start = newStart;
					CreateMenu(false);
				}

				if (valid.Count > 0)
					bar.Draw();
				else
				{
					String s = "No player records yet.";
					OpenGL.SetColour(System.Drawing.Color.White);
					defaultFont.Render(OpenGL.INNER_WIDTH / 2 - (defaultFont.Measure(s).Width / 2), OpenGL.INNER_HEIGHT / 2 + (defaultFont.Measure(s).Height / 2), s);
				}
			}

			// The hover timer restarts whenever the hovered row changes, including to no row.
			if (_listIndex != lastIdx)
			{
				lastIdx = _listIndex;
				hoverStart = DateTime.Now;
			}

			// The tooltip needs a hovered row inside valid. It shows while the right button is
			// held or after more than a second of hovering.
			if (_listIndex != -1 && _listIndex < valid.Count)
			{
				if (SDL.RightButton || ((DateTime.Now.Subtract(hoverStart)).TotalSeconds > 1))
				{
					Size s = defaultFont.Measure("P");
					PlayerDescription pd = PlayerDescriptionManager.Instance.List[valid[_listIndex]];
					int x = SDL.MouseX + 30;
					int y = SDL.MouseY;
					// The box is 165 wide plus the measured width of a long sample batting line,
					// so a description of that length fits the value column.
					int x1 = x + 150 + 15;
					x1 += defaultFont.Measure("RIGHT HAND MIDDLE ORDER BATSMAN").Width;
					// Lines are age and batting, plus bowling when Skill is above 0, plus a speed
					// range for non-spin types.
					int lines = 2;
					if (pd.Skill > 0)
					{
						lines++;
						if (pd.Type.ToString().ToLower().IndexOf("spin") == -1)
							lines++;
					}
					int y1 = y + s.Height * (lines) + (lines * 5);
					// A box reaching past the inner height moves up by the overflow. Example: text
					// height 15, four lines and mouse y 580 give a bottom of 660 on a 600-high
					// area, so the box moves to 520 to 600.
					if (y1 > OpenGL.INNER_HEIGHT)
					{
						y -= (y1 - OpenGL.INNER_HEIGHT);
						y1 -= (y1 - OpenGL.INNER_HEIGHT);
					}
					UI.UICore.DrawFrame(x, y, x1, y1, UI.Theme.SolidDark);
					OpenGL.SetColour(System.Drawing.Color.White);
					// Labels sit at x + 10 and values 150 further right; x is restored afterwards.
					x += 5;
					defaultFont.Render(x + 5, y + s.Height + 5, "AGE");
					defaultFont.Render(x + 5, y + s.Height * 2 + 5, "BATTING");
					if (pd.Skill > 0)
					{
						defaultFont.Render(x + 5, y + s.Height * 3 + 5, "BOWLING");
						if (pd.Type.ToString().ToLower().IndexOf("spin") == -1)
							defaultFont.Render(x + 5, y + s.Height * 4 + 5, "SPEED");
					}
					OpenGL.SetColour(Colour.White);
					defaultFont.Render(x + 5 + 150, y + s.Height + 5, pd.Age.ToString());
					defaultFont.Render(x + 5 + 150, y + s.Height * 2 + 5, pd.BattingHand.ToString().ToUpper() + " HAND " + GetBattingStyle(pd));
					if (pd.Skill > 0)
					{
						defaultFont.Render(x + 5 + 150, y + s.Height * 3 + 5, pd.BowlingHand.ToString().ToUpper() + " HAND " + GetBowlingStyle(pd));
						if (pd.Type.ToString().ToLower().IndexOf("spin") == -1)
							defaultFont.Render(x + 5 + 150, y + s.Height * 4 + 5, GetMinSpeed(pd) + " - " + GetMaxSpeed(pd) + " kph");
					}
					x -= 5;
				}
			}

			ShowBackButton();
			RenderCursor();
			RenderBack(ms);
		}
	}
}
