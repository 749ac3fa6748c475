/*
 * Builds and draws a paged player-statistics screen covering the teams in Parent.TeamList and
 * Parent.PrevTeams, with a team filter, a hover tooltip and CSV export. CreateMenu rebuilds the
 * option buttons, the deduplicated player list valid and the visible rows from the current team
 * and start offset. ProcessInput turns clicked option ids into paging, team or time/pool stepping,
 * mode changes, export or leaving the screen, calling CreateMenu again after each change.
 * ProcessVisual draws the screen, keeps the track bar in step with start and shows a player
 * tooltip. listV holds the names of the visible rows in the same order as _list, so a list index
 * maps to a player.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Resources.Fonts;
using Utility;
using Utility.Graphics;
using Utility.Input;
using Font = Resources.Fonts.Font;

namespace Cricket.Main {
	[Serializable]
	public class GameStateTournamentTeams : GameStateMenu {
		/// <summary>
		/// Names of every player in the current filter, without duplicates, in discovery order; the
		/// visible page and the export both read from it.
		/// </summary>
		List<string> valid;
		/// <summary>
		/// Index in valid of the first visible row; paging moves it in steps of 10.
		/// </summary>
		int start = 0;
		/// <summary>
		/// Set to 0, 1, 2 or 3 by option ids 5, 6, 7 and 9; mode 3 hides the scroll arrows and
		/// makes prev/next step through time instead of team.
		/// </summary>
		int mode = 0;
		/// <summary>
		/// Set to null whenever the menu or mode is rebuilt, so ProcessVisual recreates it with the
		/// current valid.Count as its range.
		/// </summary>
		MenuTrackBar bar = null;
		string time;
		string pool;
		/// <summary>
		/// 0 means all players; n above 0 picks the nth team as numbered by GetTeam.
		/// </summary>
		int team = 0;

		/// <summary>
		/// Returns the position of time in PrevTeams key enumeration order, or -1 when it is
		/// absent.
		/// </summary>
		private int GetTimeIndex(string time) {
			int i = 0;
			foreach (string k in Parent.PrevTeams.Keys) {
				if (k.CompareTo(time) == 0)
					return i;
				i++;
			}
			return -1;
		}

		/// <summary>
		/// Inverse of GetTimeIndex; returns null when _index is out of range.
		/// </summary>
		private string GetTime(int _index) {
			int i = 0;
			foreach (string k in Parent.PrevTeams.Keys) {
				if (i == _index)
					return k;
				i++;
			}
			return null;
		}

		/// <summary>
		/// Returns -1 when PrevTeams is empty.
		/// </summary>
		private int GetLastTimeIndex() {
			return Parent.PrevTeams.Keys.Count - 1;
		}

		/// <summary>
		/// Same positional lookup as GetTimeIndex, but within the pools of one time; time must
		/// already be a key of PrevTeams.
		/// </summary>
		private int GetPoolIndex(string time, string pool) {
			int i = 0;
			foreach (string k in Parent.PrevTeams[time].Keys) {
				if (k.CompareTo(pool) == 0)
					return i;
				i++;
			}
			return -1;
		}

		private int GetLastPoolIndex(string time) {
			return Parent.PrevTeams[time].Keys.Count - 1;
		}

		private string GetPool(string time, int _index) {
			int i = 0;
			foreach (string k in Parent.PrevTeams[time].Keys) {
				if (i == _index)
					return k;
				i++;
			}
			return null;
		}

		/// <summary>
		/// firstRun makes the first ProcessInput call build the menu, and error -1 means no export
		/// message is pending.
		/// </summary>
		public GameStateTournamentTeams()
			: base() {
			enterAnimate = false;
			firstRun = true;
			error = -1;
		}

		/// <summary>
		/// Counts selectable team slots: 1 for "ALL", plus every team in TeamList, plus every
		/// PrevTeams team entry whose name is not in TeamList. With two current teams and one
		/// unlisted past team, it returns 4, so team can range from 0 to 3.
		/// </summary>
		private int GetTeams() {
			string teamName = string.Empty;
			List<string> realTeams = new List<string>();
			int l = 1;
			foreach (string k in Parent.TeamList.Keys) {
				foreach (string j in Parent.TeamList[k].Keys) {
					l++;
					realTeams.Add(j);
				}
			}
			foreach (string i in Parent.PrevTeams.Keys) {
				foreach (string k in Parent.PrevTeams[i].Keys) {
					foreach (string j in Parent.PrevTeams[i][k].Keys) {
						if (!realTeams.Contains(j))
							l++;
					}
				}
			}
			return l;
		}

		/// <summary>
		/// Walks the teams in the same order GetTeams counts them, TeamList first and then unlisted
		/// PrevTeams entries, and returns the one at 1-based position team. For example, with
		/// TeamList teams A and B and team = 2, A is skipped (l becomes 1), then B matches l + 1 ==
		/// 2 and is returned; with no match the result is empty.
		/// </summary>
		private string GetTeam(int teamNumber) {
			string teamName = string.Empty;
			int l = 0;
			List<string> realTeams = new List<string>();
			foreach (string k in Parent.TeamList.Keys) {
				foreach (string j in Parent.TeamList[k].Keys) {
					realTeams.Add(j);
					if (l + 1 == team) {
						teamName = j;
						break;
					}
					l++;
				}
				if (teamName.Length > 0 && l + 1 == team)
					return teamName;
			}
			foreach (string i in Parent.PrevTeams.Keys) {
				foreach (string k in Parent.PrevTeams[i].Keys) {
					foreach (string j in Parent.PrevTeams[i][k].Keys) {
						if (!realTeams.Contains(j)) {
							if (l + 1 == team) {
								teamName = j;
								break;
							}
							l++;
						}
					}
					if (teamName.Length > 0 && l + 1 == team)
						return teamName;
				}
			}
			return teamName;
		}

		/// <summary>
		/// Returns the first team, searching TeamList and then PrevTeams, whose Players contains
		/// player, or null if none does.
		/// </summary>
		private string FindTeam(string player) {
			string team = string.Empty;
			foreach (string k in Parent.TeamList.Keys) {
				foreach (string j in Parent.TeamList[k].Keys) {
					foreach (string l in TeamManager.Instance.TeamList[j].Players) {
						if (l.CompareTo(player) == 0)
							return j;
					}
				}
			}
			foreach (string i in Parent.PrevTeams.Keys) {
				foreach (string k in Parent.PrevTeams[i].Keys) {
					foreach (string j in Parent.PrevTeams[i][k].Keys) {
						foreach (string l in TeamManager.Instance.TeamList[j].Players) {
							if (l.CompareTo(player) == 0)
								return j;
						}
					}
				}
			}
			return null;
		}

		public override void CreateMenu(bool onlyList = false) {
			_option = new List<MenuOption>();
			// Ids 0 and 1 are the page-up and page-down arrows handled in ProcessInput.
			if (mode != 3) {
				_option.Add(new MenuOptionImage(OpenGL.INNER_WIDTH - 40 - 12, 60, OpenGL.INNER_WIDTH - 40 + 12, 85, 0, false, "gui", "gui", "up"));
				_option.Add(new MenuOptionImage(OpenGL.INNER_WIDTH - 40 - 12, OpenGL.INNER_HEIGHT - 80, OpenGL.INNER_WIDTH - 40 + 12, OpenGL.INNER_HEIGHT - 55, 1, false, "gui", "gui", "down"));
			}
			int l = OpenGL.INNER_WIDTH / 2 - 50;
			int teamCount = GetTeams();
			l = 10;
			// Id 102 is disabled at team 0 and id 103 at the last team slot, so stepping cannot
			// leave the range GetTeams allows.
			_option.Add(new MenuOptionImage(l, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - 30, l + 30, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder, 102, team == 0, "gui", "gui", "prev"));
			l += 340;
			_option.Add(new MenuOptionImage(l, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - 30, l + 30, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder, 103, team >= teamCount - 1, "gui", "gui", "next"));
			bar = null;

			// With team 0 every squad member of every team is gathered; otherwise only squads
			// whose team name equals GetTeam(team); Contains prevents the same player appearing
			// twice.
			valid = new List<string>();
			foreach (string k in Parent.TeamList.Keys) {
				foreach (string _j in Parent.TeamList[k].Keys) {
					foreach (string _k in TeamManager.Instance.TeamList[_j].Squad) {
						if (team == 0) {
							if (!valid.Contains(_k))
								valid.Add(_k);
						} else {
							if (_j == GetTeam(team))
								if (!valid.Contains(_k))
									valid.Add(_k);
						}
					}
				}
			}
			foreach (string _i in Parent.PrevTeams.Keys) {
				foreach (string _k in Parent.PrevTeams[_i].Keys) {
					foreach (string _j in Parent.PrevTeams[_i][_k].Keys) {
						foreach (string _l in TeamManager.Instance.TeamList[_j].Squad) {
							if (team == 0) {
								if (!valid.Contains(_l))
									valid.Add(_l);
							} else {
								if (_j == GetTeam(team))
									if (!valid.Contains(_l))
										valid.Add(_l);
							}
						}
					}
				}
			}
			_list = new List<MenuList>();
			listV = new List<string>();

			int size = 10;
			// Splits the area between the header and the bottom controls into 10 rows, each
			// leaving a 10-pixel gap, so row j starts at 90 + j * (height + 10).
			float height = (OpenGL.INNER_HEIGHT - 90 - 55) / (float)size - 10;
			int i = 0;
			int j = 0;
			// A row is created only for the visible page, beginning at the start offset.
			for (int y = start; y < valid.Count && y < start + size; y++) {
				string star = "";
				// A trailing star marks a wicketkeeper in the row label.
				if (PlayerDescriptionManager.Instance.List[valid[y]].Keeper)
					star = "*";
				MenuList list = null;
				if (Parent.IsSeries || Parent.IsTournament) {
					// Form is scaled into 0..1 across MIN_FORM..MAX_FORM, so a form exactly midway
					// gives 0.5; skills are divided by 100 to the same scale.
					float range = GameStateEndOfMatch.MAX_FORM - GameStateEndOfMatch.MIN_FORM;
					float batForm = (PlayerDescriptionManager.Instance.List[valid[y]].BattingForm - GameStateEndOfMatch.MIN_FORM) / range;
					float bowlForm = (PlayerDescriptionManager.Instance.List[valid[y]].BowlingForm - GameStateEndOfMatch.MIN_FORM) / range;

					float batSkill = PlayerDescriptionManager.Instance.List[valid[y]].OriginalTiming / 100.0f;
					float bowlSkill = PlayerDescriptionManager.Instance.List[valid[y]].OriginalSkill / 100.0f;

					float fit = 0;
					// Career play adds a fitness column taken as 1 minus Injury, so an injury of
					// 0.25 shows 0.75.
					if (Parent.IsCareer) {
						fit = 1.0f - PlayerDescriptionManager.Instance.List[valid[y]].Injury;
						list = new MenuListValueColumns(35, 90 + (int)(j * (height + 10)), OpenGL.INNER_WIDTH - 60, 90 + (int)((j + 1) * (height + 10)), valid[y] + star, j, new string[] { "FITNESS", "BAT SKILL", "BOWL SKILL", "BAT FORM", "BOWL FORM" }, new object[] { fit, batSkill, bowlSkill, batForm, bowlForm }, new float[] { 100, 100, 100, 100, 100 });
					} else
						list = new MenuListValueColumns(35, 90 + (int)(j * (height + 10)), OpenGL.INNER_WIDTH - 60, 90 + (int)((j + 1) * (height + 10)), valid[y] + star, j, new string[] { "BAT SKILL", "BOWL SKILL", "BAT FORM", "BOWL FORM" }, new object[] { batSkill, bowlSkill, batForm, bowlForm }, new float[] { 100, 100, 100, 100 });
					(list as MenuListValueColumns).Always = true;
				} else {
					// Outside a series or tournament the current Timing and Skill are shown rather
					// than the Original values, and there are no form columns.
					float batSkill = PlayerDescriptionManager.Instance.List[valid[y]].Timing / 100.0f;
					float bowlSkill = PlayerDescriptionManager.Instance.List[valid[y]].Skill / 100.0f;
					list = new MenuListValueColumns(35, 90 + (int)(j * (height + 10)), OpenGL.INNER_WIDTH - 60, 90 + (int)((j + 1) * (height + 10)), valid[y] + star, j, new string[] { "BAT SKILL", "BOWL SKILL" }, new object[] { batSkill, bowlSkill }, new float[] { 100, 100 });
				}
				_list.Add(list);
				listV.Add(valid[y]);
				j++;
				i++;
			}

			int ww = 100;
			// Column headers are placed at the column starts of the first row, so each header
			// lines up with its values; zz advances in the same order the row columns were
			// created.
			int xx = (_list[0] as MenuListValueColumns).GetColumnStart(0);
			int yy = 60;
			int zz = 0;
			if (Parent.IsCareer) {
				_option.Add(new MenuOption(xx, yy, xx + ww, yy + 25, "FITNESS", -1, true) { overrideColor = Color.DarkSlateGray });
				xx = (_list[0] as MenuListValueColumns).GetColumnStart(++zz);
			}
			_option.Add(new MenuOption(xx, yy, xx + ww, yy + 25, "BATTING", -1, true) { overrideColor = Color.DarkSlateGray });
			xx = (_list[0] as MenuListValueColumns).GetColumnStart(++zz);
			_option.Add(new MenuOption(xx, yy, xx + ww, yy + 25, "BOWLING", -1, true) { overrideColor = Color.DarkSlateGray });
			if (Parent.IsSeries || Parent.IsTournament) {
				xx = (_list[0] as MenuListValueColumns).GetColumnStart(++zz);
				_option.Add(new MenuOption(xx, yy, xx + ww, yy + 25, "BAT FORM", -1, true) { overrideColor = Color.DarkSlateGray });
				xx = (_list[0] as MenuListValueColumns).GetColumnStart(++zz);
				_option.Add(new MenuOption(xx, yy, xx + ww, yy + 25, "BOWL FORM", -1, true) { overrideColor = Color.DarkSlateGray });
			}

		}

		public override void ProcessInput(float ms) {
			// The first call only builds the menu and returns, so no input is read before options
			// exist.
			if (firstRun) {
				firstRun = false;
				CreateMenu();
				return;
			}
			// While an export result is showing (0 success, 1 failure), any click or key dismisses
			// it and nothing else is processed that frame.
			if (error != -1) {
				if (SDL.MouseClicked || SDL.KeyPressed) {
					error = -1;
				}
				return;
			}

			UpdateOptionIndex();

			UpdateListIndex();

			ProcessESC();

			if (SDL.LeftButton && _index != -1) {
				SDL.Clear();
				switch (_index) {
					case 0:
						// Page up by 10 rows, clamped at 0.
						int s = 10;
						start -= s;
						if (start < 0)
							start = 0;
						bar.SetValue(start);
						CreateMenu();
						break;
					case 1:
						// Page down by 10, clamped to valid.Count - 9 and then to 0; with 25
						// players and start 10 the sum 20 becomes 16.
						int ss = 10;
						start += ss;
						if (start > valid.Count - ss + 1)
							start = valid.Count - ss + 1;
						if (start < 0)
							start = 0;
						bar.SetValue(start);
						CreateMenu();
						break;
					case 4:
						// After the fade the state below is expected to be a
						// GameStateTournamentView, which is told it has already faded.
						ModalRenderFadeOut(delegate {
							Parent.RemoveState();
							((Parent.PeekIntoState as GameStateTournamentView)).faded = true;
						});
						break;
					case 5:
						mode = 0;
						start = 0;
						bar = null;
						CreateMenu();
						break;
					case 6:
						mode = 1;
						start = 0;
						bar = null;
						CreateMenu();
						break;
					case 7:
						mode = 2;
						start = 0;
						bar = null;
						CreateMenu();
						break;
					case 9:
						// Entering mode 3 selects the first time and its first pool.
						time = GetTime(0);
						pool = GetPool(time, 0);
						mode = 3;
						start = 0;
						bar = null;
						CreateMenu();
						break;
					case 8:
						// Any exception from Export is turned into the failure message rather than
						// escaping.
						try {
							Export();
							error = 0;
						} catch (Exception) {
							error = 1;
						}
						break;
					case 100:
						// Steps to the previous pool of the current time, staying at index 0.
						pool = GetPool(time, Math.Max(GetPoolIndex(time, pool) - 1, 0));
						CreateMenu();
						break;
					case 101:
						// Steps to the next pool, staying at the last one.
						pool = GetPool(time, Math.Min(GetPoolIndex(time, pool) + 1, GetLastPoolIndex(time)));
						CreateMenu();
						break;
					case 102:
						// In mode 3 the time moves instead and the pool resets to that time's
						// first; otherwise team steps down to no lower than 0.
						if (mode == 3) {
							time = GetTime(Math.Max(GetTimeIndex(time) - 1, 0));
							pool = GetPool(time, 0);
						} else
							team = Math.Max(0, team - 1);
						start = 0;
						CreateMenu();
						break;
					case 103:
						if (mode == 3) {
							time = GetTime(Math.Min(GetTimeIndex(time) + 1, GetLastTimeIndex()));
							pool = GetPool(time, 0);
						} else {
							// Clamped to GetTeams() - 1, the last valid team slot.
							int teams = GetTeams();
							team = Math.Min(teams - 1, team + 1);
						}
						start = 0;
						CreateMenu();
						break;
				}
			}
		}

		/// <summary>
		/// Names behind the visible rows, index-aligned with _list, so ProcessVisual can read the
		/// hovered player from _listIndex.
		/// </summary>
		private List<string> listV = new List<string>();
		/// <summary>
		/// When the hovered row last changed; the tooltip waits one second from it.
		/// </summary>
		private DateTime hoverStart = DateTime.Now;

		/// <summary>
		/// Writes every player in valid to reports/player_records-&lt;ALL or team name with
		/// underscores&gt;-&lt;date with slashes as dashes&gt;.csv. The file has three sections,
		/// BATTING, BOWLING and FIELDING, each headed "SECTION=count" and, when count is above 0,
		/// followed by a column row and one line per player.
		/// </summary>
		public void Export() {
			string path = Game.WriteFolder + "reports" + Game.PATH_SEPARATOR + "player_records-" + ((team == 0) ? "ALL" : GetTeam(team).Replace(" ", "_")) + "-" + DateTime.Now.ToShortDateString().Replace("/", "-") + ".csv";
			Game.EnsureFolderExists(path);
			System.IO.StreamWriter sw = new System.IO.StreamWriter(path);
			for (int h = 0; h < 3; h++) {
				if (h == 0) {
					sw.WriteLine("BATTING=" + valid.Count.ToString());
					if (valid.Count > 0) {
						sw.WriteLine("Name,Inns,NO,Runs,HS,Ave,SR,100,50,4s,6s");
						foreach (string q in valid) {
							sw.Write(q + "," + PlayerDescriptionManager.Instance.List[q].Innings.ToString() + "," + PlayerDescriptionManager.Instance.List[q].NotOuts.ToString() + "," + PlayerDescriptionManager.Instance.List[q].Runs.ToString() + "," + PlayerDescriptionManager.Instance.List[q].HighestScore.ToString() + ((PlayerDescriptionManager.Instance.List[q].HighestNotOut) ? "*" : ""));
							// A negative average is written as "-"; other averages and strike
							// rates are cut to whole numbers.
							if (PlayerDescriptionManager.Instance.List[q].BattingAverage >= 0)
								sw.Write("," + ((int)PlayerDescriptionManager.Instance.List[q].BattingAverage).ToString());
							else
								sw.Write(",-");
							sw.WriteLine("," + ((int)PlayerDescriptionManager.Instance.List[q].StrikeRate).ToString() + "," + PlayerDescriptionManager.Instance.List[q].Hundreds.ToString() + "," + PlayerDescriptionManager.Instance.List[q].Fifties.ToString() + "," + PlayerDescriptionManager.Instance.List[q].Fours.ToString() + "," + PlayerDescriptionManager.Instance.List[q].Sixes.ToString());
						}
					}
				} else if (h == 1) {
					sw.WriteLine("BOWLING=" + valid.Count.ToString());
					if (valid.Count > 0) {
						sw.Write("Name,Wkts,BBI,Ave,Econ,SR");
						// Test matches report 5- and 10-wicket hauls; other modes report 4- and
						// 5-wicket hauls, and the value columns below follow the same choice.
						if (Parent.Mode == GameInstance.GameMode.Test)
							sw.WriteLine(",5w,10w");
						else
							sw.WriteLine(",4w,5w");
						foreach (string q in valid) {
							sw.Write(q + "," + PlayerDescriptionManager.Instance.List[q].Wickets.ToString() + "," + PlayerDescriptionManager.Instance.List[q].MostWickets.ToString() + "/" + PlayerDescriptionManager.Instance.List[q].MostRuns.ToString());
							if (PlayerDescriptionManager.Instance.List[q].BowlingAverage >= 0)
								sw.Write("," + ((int)PlayerDescriptionManager.Instance.List[q].BowlingAverage).ToString());
							else
								sw.Write(",-");

							// Runs per over keep one decimal place.
							sw.Write("," + PlayerDescriptionManager.Instance.List[q].RPO.ToString("f1"));


							if (PlayerDescriptionManager.Instance.List[q].BowlingStrikeRate >= 0)
								sw.Write("," + ((int)PlayerDescriptionManager.Instance.List[q].BowlingStrikeRate).ToString());
							else
								sw.Write(",-");

							if (Parent.Mode == GameInstance.GameMode.Test)
								sw.Write("," + PlayerDescriptionManager.Instance.List[q].FiveWicketHauls.ToString() + "," + PlayerDescriptionManager.Instance.List[q].TenWicketHauls.ToString());
							else
								sw.Write("," + PlayerDescriptionManager.Instance.List[q].FourWicketHauls.ToString() + "," + PlayerDescriptionManager.Instance.List[q].FiveWicketHauls.ToString());

							sw.WriteLine();
						}
					}
				} else if (h == 2) {
					sw.WriteLine("FIELDING=" + valid.Count.ToString());
					if (valid.Count > 0) {
						sw.WriteLine("Name,Catches,Runouts,Stumpings");
						foreach (string q in valid) {
							sw.WriteLine(q + "," + PlayerDescriptionManager.Instance.List[q].Catches.ToString() + "," + PlayerDescriptionManager.Instance.List[q].Runouts.ToString() + "," + PlayerDescriptionManager.Instance.List[q].Stumpings.ToString());
						}
					}
				}
			}
			sw.Close();
		}

		/// <summary>
		/// Keeps only the capital letters of the first word, then the remaining words unchanged:
		/// "Mary-Ann Lee" becomes "MA Lee".
		/// </summary>
		public string TrimName(string name) {
			string s = "";
			string[] names = name.Split(' ');
			for (int i = 0; i < names[0].Length; i++)
				if (Char.IsUpper(names[0][i])) s += names[0][i];
			for (int i = 1; i < names.Length; i++)
				s += " " + names[i];
			return s;
		}

		/// <summary>
		/// Both original ratings above 29 make an all-rounder, labelled by whichever is larger,
		/// with a tie counted as bowling. Otherwise timing above 49 makes a batsman, prefixed by
		/// position: 0-1 opening, 2-3 top order, 4-5 middle order, 6 and up lower order, and no
		/// prefix for a negative position. Timing 60, skill 20 and position 3 give "TOP ORDER
		/// BATSMAN".
		/// </summary>
		public string GetBattingStyle(PlayerDescription pd) {
			string style = "";
			if (pd.OriginalTiming > 29 && pd.OriginalSkill > 29) {
				if (pd.OriginalTiming > pd.OriginalSkill)
					style = "BATTING ALL-ROUNDER";
				else
					style = "BOWLING ALL-ROUNDER";
			} else if (pd.OriginalTiming > 49) {
				style = "BATSMAN";
				if (pd.PreferredBattingPosition > -1) {
					if (pd.PreferredBattingPosition < 2)
						style = "OPENING " + style;
					else if (pd.PreferredBattingPosition < 4)
						style = "TOP ORDER " + style;
					else if (pd.PreferredBattingPosition < 6)
						style = "MIDDLE ORDER " + style;
					else
						style = "LOWER ORDER " + style;
				}
			} else
				style = "BATSMAN";
			return style;
		}

		public string GetBowlingStyle(PlayerDescription pd) {
			string style = "";
			// At skill 50 or more spin types are labelled SPINNER and all other types BOWLER, then
			// a delivery prefix is added; below 50 the label is plain "BOWLER".
			if (pd.OriginalSkill > 49) {
				style = "BOWLER";
				if (pd.Type == PlayerDescription.BowlerType.LegSpin)
					style = "SPINNER";
				else if (pd.Type == PlayerDescription.BowlerType.OffSpin)
					style = "SPINNER";

				if (pd.Type == PlayerDescription.BowlerType.Fast)
					style = "BOWLER";
				else if (pd.Type == PlayerDescription.BowlerType.FastMedium)
					style = "BOWLER";
				else if (pd.Type == PlayerDescription.BowlerType.Medium)
					style = "BOWLER";
				else if (pd.Type == PlayerDescription.BowlerType.MediumFast)
					style = "BOWLER";
				if (pd.Type != PlayerDescription.BowlerType.LegSpin && pd.Type != PlayerDescription.BowlerType.OffSpin) {
					// Picks the larger of off and leg swing (ties stay OUTSWING), uses SEAM if
					// either seam value is higher, and uses SEAM UP when there is no swing at all,
					// which overrides SEAM.
					string tt = "OUTSWING";
					float max = pd.MaxSwingOff;
					if (pd.MaxSwingLeg > max) {
						max = pd.MaxSwingLeg;
						tt = "INSWING";
					}
					if (pd.MaxSeamOff > max || pd.MaxSeamLeg > max)
						tt = "SEAM";
					if (max == 0)
						tt = "SEAM UP";
					style = tt + " " + style;
				} else if (pd.Type == PlayerDescription.BowlerType.OffSpin) {
					string tt = "";
					// Off spin turning more to off is FINGER, otherwise DOOSRA; off 3 and leg 1
					// give "FINGER SPINNER".
					if (pd.MaxSpinOff > pd.MaxSpinLeg)
						tt = "FINGER";
					else
						tt = "DOOSRA";
					style = tt + " " + style;
				} else if (pd.Type == PlayerDescription.BowlerType.LegSpin) {
					string tt = "";
					// Leg spin turning more to off is GOOGLY, otherwise LEG.
					if (pd.MaxSpinOff > pd.MaxSpinLeg)
						tt = "GOOGLY";
					else
						tt = "LEG";
					style = tt + " " + style;
				}
			} else
				style = "BOWLER";
			return style;
		}

		/// <summary>
		/// The list index seen last frame, used to restart the hover timer when the hovered row
		/// changes.
		/// </summary>
		int lastIdx = -1;

		public override void ProcessVisual(float ms, float ms2) {
			if (IsStateInvalid()) {
				Parent.SkipRender();
				return;
			}
			// While another state is on top of the stack only a progress message is drawn.
			if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateTournamentTeams)) {
				UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0);
				return;
			}
			BackgroundManager.Instance.Draw(this);
			UIHeaderManager.Instance.ShowHeader("PLAYER STATISTICS");
			UICore.DrawWindow(10, 50, OpenGL.INNER_WIDTH - 10, OpenGL.INNER_HEIGHT - 40);
			RenderBase(ms);
			if (_listIndex != lastIdx) {
				lastIdx = _listIndex;
				hoverStart = DateTime.Now;
			}

			int size = 10;

			OpenGL.Color3(1, 1, 0);
			string s = string.Empty;

			if (team == 0)
				s = "ALL";
			else
				s = GetTeam(team);

			UICore.DrawWindow(45, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - 30, 345, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder);

			Font ff = Theme.DefaultFont;
			Size m = ff.Measure(s);
			OpenGL.SetColour(Color.Yellow);
			// Centres the team label at x 195, the midpoint of the 45..345 window drawn above.
			Theme.DefaultFont.Render(195 - m.Width / 2, (OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder - 30 + OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder) / 2 + m.Height / 2, s);

			// Rebuilt after CreateMenu clears it, with range 0..valid.Count and a page of 10.
			if (bar == null)
				bar = new MenuTrackBar(OpenGL.INNER_WIDTH - 40 - 12, 90, OpenGL.INNER_WIDTH - 40 + 12, OpenGL.INNER_HEIGHT - 85, 0, valid.Count, 0, size);
			bar.SetValue(start);
			// A value other than -1 means the bar was moved, so that value becomes start and the
			// page is rebuilt.
			int nn = bar.Update();
			if (nn != -1) {
				start = nn;
				CreateMenu();
				if (bar == null)
					bar = new MenuTrackBar(OpenGL.INNER_WIDTH - 40 - 12, 90, OpenGL.INNER_WIDTH - 40 + 12, OpenGL.INNER_HEIGHT - 85, 0, valid.Count, 0, size);
				bar.SetValue(start);
			}
			bar.Draw();

			if (_listIndex != -1 && _listIndex < listV.Count) {
				// Holding the right button shows the tooltip at once; otherwise it needs more than
				// one second on the same row.
				bool show = true;
				if (!SDL.RightButton) {
					DateTime dd = DateTime.Now;
					TimeSpan tt = dd.Subtract(hoverStart);
					show = tt.TotalSeconds > 1;
				}
				if (show) {
					PlayerDescription pd = PlayerDescriptionManager.Instance.List[listV[_listIndex]];

					int x = SDL.MouseX + 30;
					int y = SDL.MouseY;

					// Tooltip lines: age and batting always, bowling when Skill is above 0, and
					// speed as well for non-spin types; the type check is a case-insensitive
					// search for "spin" in the type name.
					int size2 = 2;

					if (pd.Skill > 0) {
						size2++;
						if (pd.Type.ToString().ToLower().IndexOf("spin") == -1)
							size2++;
					}

					// With a 20-pixel font and 4 lines the frame is 100 pixels tall; if it would
					// pass the screen bottom, y is moved up by the overflow so the frame ends at
					// the edge.
					int height = y + m.Height * size2 + size2 * 5;

					if (height > OpenGL.INNER_HEIGHT) {
						y -= height - OpenGL.INNER_HEIGHT;
						height -= height - OpenGL.INNER_HEIGHT;
					}
					// The width is sized from a long sample batting description so most lines fit
					// beside the 150-pixel label column.
					int width = x + 150 + 15 + ff.Measure("RIGHT HAND MIDDLE ORDER BATSMAN").Width;
					UICore.DrawFrame(x, y, width, height, Theme.SolidDark);
					x += 5;

					OpenGL.SetColour(Color.Yellow);
					Theme.DefaultFont.Render(x + 5, y + m.Height + 5, "AGE");
					Theme.DefaultFont.Render(x + 5, y + m.Height * 2 + 5, "BATTING");
					if (pd.Skill > 0) {
						Theme.DefaultFont.Render(x + 5, y + m.Height * 3 + 5, "BOWLING");
						if (pd.Type.ToString().ToLower().IndexOf("spin") == -1)
							Theme.DefaultFont.Render(x + 5, y + m.Height * 4 + 5, "SPEED");
					}

					OpenGL.SetColour(Color.White);
					Theme.DefaultFont.Render(x + 5 + 150, y + m.Height + 5, pd.Age.ToString());
					Theme.DefaultFont.Render(x + 5 + 150, y + m.Height * 2 + 5, pd.BattingHand.ToString().ToUpper() + " HAND " + GetBattingStyle(pd));
					if (pd.Skill > 0) {
						Theme.DefaultFont.Render(x + 5 + 150, y + m.Height * 3 + 5, pd.BowlingHand.ToString().ToUpper() + " HAND " + GetBowlingStyle(pd));
						if (pd.Type.ToString().ToLower().IndexOf("spin") == -1)
							Theme.DefaultFont.Render(x + 5 + 150, y + m.Height * 4 + 5, GameStatePlayerRecords.GetMinSpeed(pd, Parent) + " - " + GameStatePlayerRecords.GetMaxSpeed(pd, Parent) + " kph");
					}
					x -= 5;
				}
			}

			ShowBackButton();
			RenderCursor();
			RenderBack(ms);
			ProcessFadeIn();
		}
	}
}
