/*
 * Draws the end-of-match summary screen each frame and, on its first frame, records the finished
 * match. A chain of guards first shows a progress notice and returns while the match is still
 * busy, nested or finished. On the first pass for a non-career, non-manager game, it inserts
 * innings, batting and bowling rows into the "main" database and queues similar insert statements
 * in updateDB. It builds the summary rows into _option only while that list is empty, with one
 * layout for limited-overs matches and another for Test matches. The fields firstWrite, write,
 * updateSeries, check and writeUpdate are cleared after first use, so the work they guard runs
 * once per screen even though this method runs every frame. After rendering, the queued statements
 * may be written to a share file, and any exception is logged through GameInstance.NOPLn.
 */
using OpenGL = Utility.Graphics.OpenGL;

namespace Cricket.Main
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	
	using Cricket.Resources.Strings;
	
	
	public partial class GameStateEndOfMatch : GameState
	{
		/// <summary>
		/// Doubles every double quote so the value can sit inside a double-quoted literal in the
		/// SQL text built below, and turns null into an empty string. For example, ab"c becomes
		/// ab""c. Single quotes and other characters pass through unchanged.
		/// </summary>
		private static string EscapeSqlText(string value)
		{
			return value == null ? "" : value.Replace("\"", "\"\"");
		}

		/// <summary>
		/// Runs once per frame. Only ms is used here, and it is passed to RenderOptions near the
		/// end. Everything after the guards is either gated by a one-shot flag or by _option being
		/// empty, so repeated calls only redraw.
		/// </summary>
		public override void ProcessVisual(float ms, float ms2)
		{
			// A single try covers the whole frame. If any step throws, the rest of that frame's
			// work (drawing rows, the share file, cursor and fade) is skipped, and the message is
			// passed to GameInstance.NOPLn.
			try
			{
				// The guards are checked in order, and each of the first three shows a zero
				// progress bar and leaves before anything is drawn: after the fade-out, while the
				// parent game has children or an index or is simulating until a game, and while
				// the parent game itself has a parent.
				if (fadedOut)
				{
					UI.UICore.ShowProgress(0, 0, "Doing some plumbing");
					return;
				}
				else
					if (Parent.Child.Count > 0 || Parent.Index != -1 || Parent.SimulateUntilGame)
				{
					UI.UICore.ShowProgress(0, 0, "Doing some plumbing");
					return;
				}
				else
						if (Parent.Parent != null)
				{
					UI.UICore.ShowProgress(0, 0, "Doing some plumbing");
					return;
				}
				else
							if ((Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateEndOfMatch)) || (Parent.InningStatistics == null || Parent.InningStatistics.Length == 0 || Parent.InningStatistics[0] == null))
				{
					// Unlike the guards above, this case does not return. When the state on top of
					// the parent's stack is not this screen type, or no first-innings statistics
					// exist, a progress bar is shown and drawing still goes on below. The last
					// argument is true only for a top-level or child-owning game that is not
					// quick-simulating.
					UI.UICore.ShowProgress(0, 1, "Doing some plumbing", ((Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim));
				}
				// done is tested after the progress checks, so a finished screen still clears the
				// progress display before leaving.
				if (done)
				{
					UI.UICore.ShowProgress(0, 0, "Doing some plumbing");
					return;
				}
				// The background and the header are drawn each frame. The header's Stats and Next
				// buttons call Stats() and Next() through lambdas, and GameState.AnimatingOut is
				// passed so the header can follow the exit animation.
				GameObject.BackgroundManager.Instance.Draw(this, true);
				UI.UIHeaderManager.Instance.ShowHeader("MATCH SUMMARY", true, "Stats", true, new System.Action(
					() => Stats()), "Next", true, new System.Action(
					() => Next()), GameState.AnimatingOut);
				// Moves the current matrix by 5 units on the y axis for everything drawn after
				// this point in the frame.
				OpenTK.Graphics.ES11.GL.Translate(0, 5, 0);
				// venueTeam ends as the last team whose uppercased Animation text equals the
				// pitch's Description.Location. When no team matches, it stays empty, so the later
				// home checks (venueTeam.CompareTo(team) == 0) are false for every team.
				string venueTeam = "";
				foreach (string teamFControl in GameObject.TeamManager.Instance.TeamList.Keys)
				{
					if (GameObject.TeamManager.Instance.TeamList[teamFControl].Animation.ToUpper().CompareTo(GameObject.Pitch.Instance(Parent).Description.Location) == 0)
						venueTeam = teamFControl;
				}
				// Runs once per screen and never for career or manager games. firstWrite is
				// cleared before any database work, so a later frame will not repeat the inserts
				// even if this block throws partway through.
				if (firstWrite && !Parent.IsCareer && !Parent.isManager)
				{
					// The current mode is saved, replaced by the value from GetMode() for the
					// duration of the writes, and put back at the end of this block. The Mode
					// values written into the rows below therefore reflect GetMode().
					GameInstance.GameMode tempMode = Parent.Mode;
					Parent.SetMode(Parent.GetMode());
					// Turns off quick simulation in the options as soon as the match's statistics
					// are recorded.
					GameObject.OptionsManager.Instance.QuickSimulation = false;
					firstWrite = false;
					string battingTeam = Parent.BattingTeam;
					string bowlingTeam = Parent.BowlingTeam;
					// With an odd InningNumber the parent's roles are swapped. For example,
					// InningNumber 1 gives battingTeam = Parent.BowlingTeam. The loop below swaps
					// the two again after each innings, so they alternate from one innings to the
					// next.
					if (Parent.InningNumber % 2 != 0)
					{
						battingTeam = Parent.BowlingTeam;
						bowlingTeam = Parent.BattingTeam;
					}
					gameID = -1;
					List<List<object>> results = null;
					results = GameEngine.Database.DatabaseManager.Instance.ExecuteQuery("main", "select max(game_id) from innings_history where profile=\"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\"");
					if (results != null && results[0][0] != null && results[0][0].ToString().Length > 0)
						gameID = 0;
					else
						gameID = 0;
					// innings is the number of stored innings; the loops below write each of them.
					int innings = 0;
					// Counts the non-null innings entries. The loops below then read positions 0
					// to innings - 1 directly, so they rely on the filled entries being at the
					// front of the array.
					if (Parent.InningStatistics != null)
					{
						for (int jj = 0; jj < Parent.InningStatistics.Length; jj++)
						{
							if (Parent.InningStatistics[jj] != null)
							{
								innings++;
							}
						}
					}
					// The winner text from GetWinner is stored on the parent game as well as in
					// the local variable.
					string matchResult = Parent.matchResult = GetWinner(Parent);
					// inningIndex holds one database id per innings, in innings order. Each
					// batting and bowling row written later stores inningIndex[jj] to point back
					// to its innings row.
					inningIndex = new List<int>();
					for (int jj = 0; jj < innings; jj++)
					{
						// The queued statement goes to updateDB, which is written out to the share
						// file at the end of this method. The statement actually executed also
						// stores the innings position jj and that innings' wides, no-balls,
						// leg-byes, byes and valid-ball count.
						updateDB.Add("insert into innings_history values(NULL, \"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\", " + gameID.ToString() + ", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "\"," + Parent.InningStatistics[jj].Runs + ", " + Parent.InningStatistics[jj].Wickets + ", " + ((int)Parent.Mode).ToString() + ", \"" + Parent.UniqueID.ToString() + "\")");
						GameEngine.Database.DatabaseManager.Instance.ExecuteCommand("main", "insert into innings_history values(NULL, \"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\", " + Parent.UniqueID.ToString() + ", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "\"," + Parent.InningStatistics[jj].Runs + ", " + Parent.InningStatistics[jj].Wickets + ", " + ((int)Parent.Mode).ToString() + ", " + jj.ToString() + ", " + Parent.InningStatistics[jj].Wides + ", " + Parent.InningStatistics[jj].NoBalls + ", " + Parent.InningStatistics[jj].LegByes + ", " + Parent.InningStatistics[jj].Byes + ", " + Parent.InningStatistics[jj].CountValidBalls + ")");
						// Right after each insert, the largest id in innings_history is read back
						// as the id of the row just added. When the query returns nothing, "1" is
						// used, so Int32.Parse always gets digits from this path.
						string inning = GameEngine.Database.DatabaseManager.Instance.ExecuteScalar("main", "select max(id) from innings_history");
						if (string.IsNullOrEmpty(inning))
							inning = "1";
						inningIndex.Add(Int32.Parse(inning));
					}
					// This second pass runs after all innings rows exist, so every inningIndex[jj]
					// is already set when the player rows refer to it. Each pass writes both
					// halves of one innings: first the rows for battingTeam's players, then the
					// mirror rows for bowlingTeam's players.
					for (int jj = 0; jj < innings; jj++)
					{
						// skills is the mean Skill / 100 of bowlingTeam players whose fraction is
						// above 0.25. For example, Skill values 80, 60 and 20 give 0.8 and 0.6,
						// while 0.2 is dropped, so the mean is 0.7. If no player qualifies, the
						// float division 0 / 0 gives NaN.
						GameObject.Team battingSide = GameObject.TeamManager.Instance.TeamList[battingTeam];
						float skills = 0;
						int playerCount = 0;
						foreach (string iii in GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players)
						{
							if (GameObject.PlayerDescriptionManager.Instance.List[iii].Skill / 100.0f > .25f)
							{
								skills += GameObject.PlayerDescriptionManager.Instance.List[iii].Skill / 100.0f;
								playerCount++;
							}
						}
						skills /= playerCount;
						// times is the mean Timing / 100 over every battingTeam player, with no
						// threshold. For example, Timing values 50 and 70 give (0.5 + 0.7) / 2 =
						// 0.6. This value feeds CalculateWicketlessBowlerScore below.
						float times = 0;
						playerCount = 0;
						foreach (string iii in GameObject.TeamManager.Instance.TeamList[battingTeam].Players)
						{
							times += GameObject.PlayerDescriptionManager.Instance.List[iii].Timing / 100.0f;
							playerCount++;
						}
						times /= playerCount;
						// Walks battingSide in squad order and writes a batting row only for
						// players who appear in this innings' Batsman dictionary. The not-out
						// column is 1 when HowOut is null or empty and 0 otherwise. The executed
						// row also stores the minutes from TimeManager.GetMinutes(stat.TimeIn).
						for (int ii = 0; ii < battingSide.Players.Count; ii++)
						{
							string player = battingSide.Players[ii];
							if (Parent.InningStatistics[jj].Batsman.ContainsKey(player))
							{
								// When OnlyPlayer is on, rows are written only if the side named
								// in Team1 is not CPU-controlled. When OnlyPlayer is off, every
								// player's row is written.
								if (!GameObject.OptionsManager.Instance.OnlyPlayer || GameObject.TeamManager.Instance.Controls[Parent.InningStatistics[jj].Team1] != GameObject.TeamManager.Control.CPU)
								{
									BatsmanStatistics stat = Parent.InningStatistics[jj].Batsman[player];
									updateDB.Add("insert into batting_history values(NULL, \"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\", \"" + EscapeSqlText(player) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "|" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "\", " + stat.Runs + ", " + stat.Balls + ", " + stat.Fours + ", " + stat.Sixes + ", " + ((stat.HowOut != null && stat.HowOut.Length > 0) ? 0 : 1) + ", " + stat.BallsFor50 + "," + stat.BallsFor100 + "," + ((int)Parent.Mode).ToString() + ", \"" + Parent.UniqueID.ToString() + "\")");
									GameEngine.Database.DatabaseManager.Instance.ExecuteCommand("main", "insert into batting_history values(NULL, \"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\", \"" + EscapeSqlText(player) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "|" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "\", " + stat.Runs + ", " + stat.Balls + ", " + stat.Fours + ", " + stat.Sixes + ", " + ((stat.HowOut != null && stat.HowOut.Length > 0) ? 0 : 1) + ", " + stat.BallsFor50 + "," + stat.BallsFor100 + "," + ((int)Parent.Mode).ToString() + ", \"" + Parent.UniqueID.ToString() + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "\", " + inningIndex[jj] + ", \"" + EscapeSqlText(stat.HowOut) + "\", " + GameObject.TimeManager.Instance.GetMinutes(stat.TimeIn) + ")");
									float score = this.GetPlayerScore(player, 0);
									// The final argument is true only when the team batting in
									// this pass matched the venue team found above.
									score = CalculateBatsmanScore(player, stat.Runs, skills, venueTeam.CompareTo(battingTeam) == 0);
								}
							}
						}
						// Each bowler's row is written once, in the half of his own side.
						for (int ii = 0; ii < Parent.InningStatistics[jj].BowlingOrder.Count; ii++)
						{
							// A bowler is handled here only if he has a Bowler entry in this
							// innings and is also in battingSide's squad. Bowlers from the other
							// squad are picked up by the mirror loop further down.
							string player = Parent.InningStatistics[jj].BowlingOrder[ii];
							int dismissals = 0;
							if (Parent.InningStatistics[jj].Bowler.ContainsKey(player) && battingSide.Players.Contains(player))
							{
								// The CPU filter here checks the Team2 side's control, while the
								// batting rows check Team1.
								if (!GameObject.OptionsManager.Instance.OnlyPlayer || GameObject.TeamManager.Instance.Controls[Parent.InningStatistics[jj].Team2] != GameObject.TeamManager.Control.CPU)
								{
									BowlerStatistics stat = Parent.InningStatistics[jj].Bowler[player];
									// The balls column differs between the two statements. The
									// queued one uses stat.Over.Count * 6 + NoBalls + Wides, while
									// the executed one uses stat.Over.Count * 6. For example, 4
									// overs with 1 wide and 2 no-balls give 27 and 24.
									updateDB.Add("insert into bowling_history values(NULL, \"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\", \"" + EscapeSqlText(player) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "|" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "\", " + (stat.Over.Count * 6 + stat.NoBalls + stat.Wides) + ", " + stat.Maidens + ", " + stat.Runs + ", " + stat.Wickets + ", " + ((int)Parent.Mode).ToString() + ", \"" + Parent.UniqueID.ToString() + "\")");
									GameEngine.Database.DatabaseManager.Instance.ExecuteCommand("main", "insert into bowling_history values(NULL, \"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\", \"" + EscapeSqlText(player) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "|" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "\", " + (stat.Over.Count * 6) + ", " + stat.Maidens + ", " + stat.Runs + ", " + stat.Wickets + ", " + ((int)Parent.Mode).ToString() + ", \"" + Parent.UniqueID.ToString() + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "\", " + inningIndex[jj] + ", " + stat.Wides + ", " + stat.NoBalls + ", " + stat.LegByes + ", " + stat.Byes + ")");
									// Counts this bowler's dismissals by scanning bowlingTeam's
									// batsmen in this innings for a non-empty HowOut that ends
									// with the bowler's key. Each match also calls
									// CalculateBowlerScore with that opponent and the home flag.
									foreach (string opponent in GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players)
									{
										if (Parent.InningStatistics[jj].Batsman.ContainsKey(opponent))
										{
											BatsmanStatistics oppStat = Parent.InningStatistics[jj].Batsman[opponent];
											if (oppStat.HowOut != null && oppStat.HowOut.Length > 0 && oppStat.HowOut.EndsWith(player))
											{
												dismissals++;
												float score2 = this.GetPlayerScore(player, 1);
												score2 = CalculateBowlerScore(player, opponent, venueTeam.CompareTo(battingTeam) == 0);
											}
										}
									}
								}
							}
							// Runs for every name in BowlingOrder, including names skipped by the
							// filters above. Those names keep dismissals at 0, so they also go
							// through CalculateWicketlessBowlerScore with the batting side's mean
							// timing.
							float score = this.GetPlayerScore(player, 1);
							if (dismissals == 0)
							{
								score = CalculateWicketlessBowlerScore(player, times);
							}
						}
						// Mirror half with the roles reversed. skills now averages battingTeam's
						// qualifying players, times averages bowlingTeam's, and rows are written
						// for bowlingSide's players found in this innings. The thresholds and the
						// CPU filters are the same as in the first half.
						GameObject.Team bowlingSide = GameObject.TeamManager.Instance.TeamList[bowlingTeam];
						skills = 0;
						playerCount = 0;
						foreach (string iii in GameObject.TeamManager.Instance.TeamList[battingTeam].Players)
						{
							if (GameObject.PlayerDescriptionManager.Instance.List[iii].Skill / 100.0f > .25f)
							{
								skills += GameObject.PlayerDescriptionManager.Instance.List[iii].Skill / 100.0f;
								playerCount++;
							}
						}
						skills /= playerCount;
						times = 0;
						playerCount = 0;
						foreach (string iii in GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players)
						{
							times += GameObject.PlayerDescriptionManager.Instance.List[iii].Timing / 100.0f;
							playerCount++;
						}
						times /= playerCount;
						for (int ii = 0; ii < bowlingSide.Players.Count; ii++)
						{
							string player = bowlingSide.Players[ii];
							if (Parent.InningStatistics[jj].Batsman.ContainsKey(player))
							{
								if (!GameObject.OptionsManager.Instance.OnlyPlayer || GameObject.TeamManager.Instance.Controls[Parent.InningStatistics[jj].Team1] != GameObject.TeamManager.Control.CPU)
								{
									BatsmanStatistics stat = Parent.InningStatistics[jj].Batsman[player];
									updateDB.Add("insert into batting_history values(NULL, \"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\", \"" + EscapeSqlText(player) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "|" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "\", " + stat.Runs + ", " + stat.Balls + ", " + stat.Fours + ", " + stat.Sixes + ", " + ((stat.HowOut != null && stat.HowOut.Length > 0) ? 0 : 1) + ", " + stat.BallsFor50 + "," + stat.BallsFor100 + "," + ((int)Parent.Mode).ToString() + ", \"" + Parent.UniqueID.ToString() + "\")");
									GameEngine.Database.DatabaseManager.Instance.ExecuteCommand("main", "insert into batting_history values(NULL, \"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\", \"" + EscapeSqlText(player) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "|" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "\", " + stat.Runs + ", " + stat.Balls + ", " + stat.Fours + ", " + stat.Sixes + ", " + ((stat.HowOut != null && stat.HowOut.Length > 0) ? 0 : 1) + ", " + stat.BallsFor50 + "," + stat.BallsFor100 + "," + ((int)Parent.Mode).ToString() + ", \"" + Parent.UniqueID.ToString() + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "\", " + inningIndex[jj] + ", \"" + EscapeSqlText(stat.HowOut) + "\", " + GameObject.TimeManager.Instance.GetMinutes(stat.TimeIn) + ")");
									float score = this.GetPlayerScore(player, 0);
									score = CalculateBatsmanScore(player, stat.Runs, skills, venueTeam.CompareTo(bowlingTeam) == 0);
								}
							}
						}
						for (int ii = 0; ii < Parent.InningStatistics[jj].BowlingOrder.Count; ii++)
						{
							string player = Parent.InningStatistics[jj].BowlingOrder[ii];
							int dismissals = 0;
							// Same membership test as the first half, but against bowlingSide. A
							// bowler can only pass in one of the two halves, because he is in only
							// one squad.
							if (Parent.InningStatistics[jj].Bowler.ContainsKey(player) && bowlingSide.Players.Contains(player))
							{
								if (!GameObject.OptionsManager.Instance.OnlyPlayer || GameObject.TeamManager.Instance.Controls[Parent.InningStatistics[jj].Team2] != GameObject.TeamManager.Control.CPU)
								{
									BowlerStatistics stat = Parent.InningStatistics[jj].Bowler[player];
									updateDB.Add("insert into bowling_history values(NULL, \"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\", \"" + EscapeSqlText(player) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "|" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "\", " + (stat.Over.Count * 6 + stat.NoBalls + stat.Wides) + ", " + stat.Maidens + ", " + stat.Runs + ", " + stat.Wickets + ", " + ((int)Parent.Mode).ToString() + ", \"" + Parent.UniqueID.ToString() + "\")");
									GameEngine.Database.DatabaseManager.Instance.ExecuteCommand("main", "insert into bowling_history values(NULL, \"" + EscapeSqlText(GameObject.ProfileManager.Instance.ActiveProfile.Name) + "\", \"" + EscapeSqlText(player) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "|" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "\", " + (stat.Over.Count * 6) + ", " + stat.Maidens + ", " + stat.Runs + ", " + stat.Wickets + ", " + ((int)Parent.Mode).ToString() + ", \"" + Parent.UniqueID.ToString() + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team2) + "\", \"" + EscapeSqlText(Parent.InningStatistics[jj].Team1) + "\", " + inningIndex[jj] + ", " + stat.Wides + ", " + stat.NoBalls + ", " + stat.LegByes + ", " + stat.Byes + ")");
									// Dismissals here are counted among battingTeam's batsmen, the
									// opposite squad from the first half's scan.
									foreach (string opponent in GameObject.TeamManager.Instance.TeamList[battingTeam].Players)
									{
										if (Parent.InningStatistics[jj].Batsman.ContainsKey(opponent))
										{
											BatsmanStatistics oppStat = Parent.InningStatistics[jj].Batsman[opponent];
											if (oppStat.HowOut != null && oppStat.HowOut.Length > 0 && oppStat.HowOut.EndsWith(player))
											{
												dismissals++;
												float score2 = this.GetPlayerScore(player, 1);
												score2 = CalculateBowlerScore(player, opponent, venueTeam.CompareTo(bowlingTeam) == 0);
											}
										}
									}
								}
							}
							float score = this.GetPlayerScore(player, 1);
							if (dismissals == 0)
							{
								score = CalculateWicketlessBowlerScore(player, times);
							}
						}
						// Swaps the two team names so the next innings is processed with the roles
						// reversed. For example, with two innings, innings 0 uses (A bats, B
						// bowls) and innings 1 uses (B bats, A bowls).
						string temp = battingTeam;
						battingTeam = bowlingTeam;
						bowlingTeam = temp;
					}
					// Puts back the mode saved before the writes.
					Parent.SetMode(tempMode);
				}
				// The summary rows are built only while _option is empty, so the result text,
				// score updates and Man of the Match lookup happen on the first frame that reaches
				// here. Later frames go straight to RenderOptions.
				if (_option.Count == 0)
				{
					// Limited-overs layout. Test matches go to the else branch further down, which
					// lists up to four innings and works out the result from aggregate runs.
					if (Parent.Mode != GameInstance.GameMode.Test)
					{
						// An abandoned match gets a single green "Match abandoned" row and no
						// scores.
						if (!abandon)
						{
							string team1 = "";
							string team2 = "";
							string score1 = "";
							string score2 = "";
							List<string> topBatters1 = new List<string>();
							List<string> topBowlers1 = new List<string>();
							List<string> topBatters2 = new List<string>();
							List<string> topBowlers2 = new List<string>();
							int bestPoints = 0;
							string playerOfMatch = "";
							// Counts the non-null innings again, for choosing between the
							// one-innings and two-innings layouts and for the innings > 1 check
							// when the rows are added.
							int innings = 0;
							if (Parent.InningStatistics != null)
							{
								for (int jj = 0; jj < Parent.InningStatistics.Length; jj++)
								{
									if (Parent.InningStatistics[jj] != null)
									{
										innings++;
									}
								}
							}
							// With fewer than two innings, only the first side's line and its top
							// batters and bowlers are built. topBatters2 and topBowlers2 stay empty.
							if (innings < 2)
							{
								// With one innings, team1 is the side now batting. score1 reads
								// "runs / wickets" below 10 wickets and "runs all out" at 10, then
								// adds Summary's text for a limit of MaximumOvers * 6 balls. For
								// example, 145 for 6 gives "145 / 6 in … overs". In a super over,
								// innings 2's runs and wickets are appended in brackets.
								team1 = Parent.BattingTeam;
								team2 = Parent.BowlingTeam;
								score1 = Parent.InningStatistics[0].Runs.ToString();
								if (Parent.InningStatistics[0].Wickets < 10)
								{
									score1 += " / " + Parent.InningStatistics[0].Wickets.ToString();
								}
								else
								{
									score1 += " all out";
								}
								score1 += " in " + Parent.InningStatistics[0].Summary(Parent.MaximumOvers * 6) + " overs";
								if (Parent.IsSuperOver)
								{
									score1 += " (" + Parent.InningStatistics[2].Runs + " / " + Parent.InningStatistics[2].Wickets + ")";
								}
								score2 = "";
								GameObject.Team battingSide = Cricket.Main.GameObject.TeamManager.Instance.TeamList[team1];
								GameObject.Team bowlingSide = Cricket.Main.GameObject.TeamManager.Instance.TeamList[team2];
								// Looks at the first Parent.Expected players of each squad and
								// indexes Batsman and Bowler directly, so each of those players
								// needs an entry. Only batters with runs above 0 and bowlers with
								// at least one wicket are kept.
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									if (Parent.InningStatistics[0].Batsman[battingSide.Players[ii]].Runs > 0)
									{
										topBatters1.Add(battingSide.Players[ii]);
									}
								}
								// Exchange sort into descending runs. For example, runs [20, 45,
								// 30]: ii=0 swaps 45 to the front, giving [45, 20, 30]; ii=1 swaps
								// 30 ahead of 20, giving [45, 30, 20].
								for (int ii = 0; ii < topBatters1.Count; ii++)
								{
									for (int jj = ii + 1; jj < topBatters1.Count; jj++)
									{
										if (Parent.InningStatistics[0].Batsman[topBatters1[jj]].Runs > Parent.InningStatistics[0].Batsman[topBatters1[ii]].Runs)
										{
											string tempk = topBatters1[jj];
											topBatters1[jj] = topBatters1[ii];
											topBatters1[ii] = tempk;
										}
									}
								}
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									if (Parent.InningStatistics[0].Bowler[bowlingSide.Players[ii]].Wickets > 0)
									{
										topBowlers1.Add(bowlingSide.Players[ii]);
									}
								}
								// Sorts bowlers by wickets, most first, and puts the one with
								// fewer runs conceded first when wickets are equal. For example,
								// (2 wickets, 30 runs) and (2 wickets, 25 runs) are reordered so
								// the 25-run bowler comes first.
								for (int ii = 0; ii < topBowlers1.Count; ii++)
								{
									for (int jj = ii + 1; jj < topBowlers1.Count; jj++)
									{
										if (Parent.InningStatistics[0].Bowler[topBowlers1[jj]].Wickets > Parent.InningStatistics[0].Bowler[topBowlers1[ii]].Wickets)
										{
											string tempk = topBowlers1[jj];
											topBowlers1[jj] = topBowlers1[ii];
											topBowlers1[ii] = tempk;
										}
										else
											if (Parent.InningStatistics[0].Bowler[topBowlers1[jj]].Wickets == Parent.InningStatistics[0].Bowler[topBowlers1[ii]].Wickets && Parent.InningStatistics[0].Bowler[topBowlers1[jj]].Runs < Parent.InningStatistics[0].Bowler[topBowlers1[ii]].Runs)
										{
											string tempk = topBowlers1[jj];
											topBowlers1[jj] = topBowlers1[ii];
											topBowlers1[ii] = tempk;
										}
									}
								}
							}
							else
							{
								// batters and bowlers map player keys to summary points. Batting
								// earns runs * 2, each catch earns 1 point for the fielder,
								// first-innings wickets earn 50 each, and second-innings wickets
								// earn 20 each.
								Dictionary<string, int> batters = new Dictionary<string, int>();
								Dictionary<string, int> bowlers = new Dictionary<string, int>();
								// After two innings the parent's current bowling side is taken as
								// the side that batted first. The check below corrects this using
								// innings 0's Batsman entries.
								team1 = Parent.BowlingTeam;
								team2 = Parent.BattingTeam;
								score1 = Parent.InningStatistics[0].Runs.ToString();
								if (Parent.InningStatistics[0].Wickets < 10)
								{
									// In Beach mode the wickets part is "*" followed by
									// GetBeachWickets() instead of the wicket count, for example
									// "120 / *…". At 10 or more wickets, both modes show "all
									// out".
									score1 += " / " + (Parent.Mode != GameInstance.GameMode.Beach ? (Parent.InningStatistics[0].Wickets).ToString() : ("*" + Parent.InningStatistics[0].GetBeachWickets()));
								}
								else
								{
									score1 += " all out";
								}
								score1 += " in " + Parent.InningStatistics[0].Summary(Parent.MaximumOvers * 6) + " overs";
								if (Parent.IsSuperOver)
								{
									score1 += " (" + Parent.InningStatistics[2].Runs + " / " + Parent.InningStatistics[2].Wickets + ")";
								}
								score2 = Parent.InningStatistics[1].Runs.ToString();
								if (Parent.InningStatistics[1].Wickets < 10)
								{
									score2 += " / " + (Parent.Mode != GameInstance.GameMode.Beach ? (Parent.InningStatistics[1].Wickets).ToString() : ("*" + Parent.InningStatistics[1].GetBeachWickets()));
								}
								else
								{
									score2 += " all out";
								}
								score2 += " in " + Parent.InningStatistics[1].Summary(Parent.MaximumOvers * 6) + " overs";
								// The second side's super-over suffix needs a non-null innings 3.
								// Any exception while building it is swallowed, so the line is
								// shown without the bracketed suffix.
								if (Parent.IsSuperOver && Parent.InningStatistics[3] != null)
								{
									try
									{
										score2 += " (" + Parent.InningStatistics[3].Runs + " / " + Parent.InningStatistics[3].Wickets + ")";
									}
									catch (Exception)
									{
									}
								}
								GameObject.Team battingSide = Cricket.Main.GameObject.TeamManager.Instance.TeamList[team1];
								GameObject.Team bowlingSide = Cricket.Main.GameObject.TeamManager.Instance.TeamList[team2];
								// If the first player of the assumed first-batting side has no
								// Batsman entry in innings 0, the two teams are swapped and both
								// squads are looked up again. After this, team1 is the side that
								// batted in innings 0.
								if (!Parent.InningStatistics[0].Batsman.ContainsKey(battingSide.Players[0]))
								{
									string temp = team1;
									team1 = team2;
									team2 = temp;
									battingSide = Cricket.Main.GameObject.TeamManager.Instance.TeamList[team1];
									bowlingSide = Cricket.Main.GameObject.TeamManager.Instance.TeamList[team2];
								}
								int mostRuns = int.MinValue;
								int fewestRuns = int.MinValue;
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									if (Parent.InningStatistics[0].Batsman[battingSide.Players[ii]].Runs < fewestRuns)
									{
										fewestRuns = Parent.InningStatistics[0].Batsman[battingSide.Players[ii]].Runs;
									}
									if (Parent.InningStatistics[0].Batsman[battingSide.Players[ii]].Runs > mostRuns)
									{
										mostRuns = Parent.InningStatistics[0].Batsman[battingSide.Players[ii]].Runs;
									}
									// Each first-innings batter is added with runs * 2 points, for
									// example 37 runs gives 74. Dictionary.Add throws if a squad
									// lists the same key twice.
									batters.Add(battingSide.Players[ii], 0);
									batters[battingSide.Players[ii]] += Parent.InningStatistics[0].Batsman[battingSide.Players[ii]].Runs * 2;
									// Fielders are credited from catch dismissals. HowOut starting
									// with "c|" has those two characters removed and '|' turned
									// into spaces, is cut before " b ", and has every '+' removed.
									// For example, "c|X|b|Y" becomes "X b Y" and then "X".
									// FindPlayer then resolves that text to a player key, and a
									// null result is not credited.
									if (Parent.InningStatistics[0].Batsman[battingSide.Players[ii]].HowOut != null && Parent.InningStatistics[0].Batsman[battingSide.Players[ii]].HowOut.StartsWith("c|"))
									{
										string fielder = Parent.InningStatistics[0].Batsman[battingSide.Players[ii]].HowOut.Remove(0, 2);
										fielder = fielder.Replace('|', ' ');
										fielder = fielder.Substring(0, fielder.IndexOf(" b "));
										while (fielder.IndexOf("+") != -1)
										{
											fielder = fielder.Remove(fielder.IndexOf("+"), 1);
										}
										fielder = this.FindPlayer(fielder);
										if (fielder != null && !bowlers.ContainsKey(fielder))
											bowlers.Add(fielder, 0);
										if (fielder != null)
											bowlers[fielder]++;
									}
								}
								int batting = (fewestRuns + mostRuns) / 2 + 1;
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									if (Parent.InningStatistics[0].Batsman[battingSide.Players[ii]].Runs > batting)
									{
										topBatters1.Add(battingSide.Players[ii]);
									}
								}
								for (int ii = 0; ii < topBatters1.Count; ii++)
								{
									for (int jj = ii + 1; jj < topBatters1.Count; jj++)
									{
										if (Parent.InningStatistics[0].Batsman[topBatters1[jj]].Runs > Parent.InningStatistics[0].Batsman[topBatters1[ii]].Runs)
										{
											string tempk = topBatters1[jj];
											topBatters1[jj] = topBatters1[ii];
											topBatters1[ii] = tempk;
										}
									}
								}
								// First-innings wicket-takers are collected for display. A bowler
								// gets wickets * 50 points only when he has no entry yet, so a
								// bowler already credited with a catch keeps just the catch count.
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									if (Parent.InningStatistics[0].Bowler[bowlingSide.Players[ii]].Wickets > 0)
									{
										topBowlers1.Add(bowlingSide.Players[ii]);
										if (!bowlers.ContainsKey(bowlingSide.Players[ii]))
										{
											bowlers.Add(bowlingSide.Players[ii], 0);
											bowlers[bowlingSide.Players[ii]] += Parent.InningStatistics[0].Bowler[bowlingSide.Players[ii]].Wickets * 50;
										}
									}
								}
								for (int ii = 0; ii < topBowlers1.Count; ii++)
								{
									for (int jj = ii + 1; jj < topBowlers1.Count; jj++)
									{
										if (Parent.InningStatistics[0].Bowler[topBowlers1[jj]].Wickets > Parent.InningStatistics[0].Bowler[topBowlers1[ii]].Wickets)
										{
											string tempk = topBowlers1[jj];
											topBowlers1[jj] = topBowlers1[ii];
											topBowlers1[ii] = tempk;
										}
										else
											if (Parent.InningStatistics[0].Bowler[topBowlers1[jj]].Wickets == Parent.InningStatistics[0].Bowler[topBowlers1[ii]].Wickets && Parent.InningStatistics[0].Bowler[topBowlers1[jj]].Runs < Parent.InningStatistics[0].Bowler[topBowlers1[ii]].Runs)
										{
											string tempk = topBowlers1[jj];
											topBowlers1[jj] = topBowlers1[ii];
											topBowlers1[ii] = tempk;
										}
									}
								}
								//who was top scorer
								battingSide = Cricket.Main.GameObject.TeamManager.Instance.TeamList[team2];
								// For the second innings the squads are reversed. The side batting
								// now adds runs * 2 into the same dictionary that held its
								// fielding points from innings 0, so each dictionary gathers one
								// side's points.
								bowlingSide = Cricket.Main.GameObject.TeamManager.Instance.TeamList[team1];
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									if (!bowlers.ContainsKey(battingSide.Players[ii]))
									{
										bowlers.Add(battingSide.Players[ii], 0);
									}
									bowlers[battingSide.Players[ii]] += Parent.InningStatistics[1].Batsman[battingSide.Players[ii]].Runs * 2;
									if (Parent.InningStatistics[1].Batsman[battingSide.Players[ii]].HowOut != null && Parent.InningStatistics[1].Batsman[battingSide.Players[ii]].HowOut.StartsWith("c|"))
									{
										string fielder = Parent.InningStatistics[1].Batsman[battingSide.Players[ii]].HowOut.Remove(0, 2);
										fielder = fielder.Replace('|', ' ');
										fielder = fielder.Substring(0, fielder.IndexOf(" b "));
										while (fielder.IndexOf("+") != -1)
										{
											fielder = fielder.Remove(fielder.IndexOf("+"), 1);
										}
										fielder = this.FindPlayer(fielder);
										if (fielder != null && !batters.ContainsKey(fielder))
											batters.Add(fielder, 0);
										if (fielder != null)
											batters[fielder]++;
									}
								}
								// Second-innings batters are chosen with runs above 0 and sorted
								// the same way as the first-innings list.
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									if (Parent.InningStatistics[1].Batsman[battingSide.Players[ii]].Runs > 0)
									{
										topBatters2.Add(battingSide.Players[ii]);
									}
								}
								for (int ii = 0; ii < topBatters2.Count; ii++)
								{
									for (int jj = ii + 1; jj < topBatters2.Count; jj++)
									{
										if (Parent.InningStatistics[1].Batsman[topBatters2[jj]].Runs > Parent.InningStatistics[1].Batsman[topBatters2[ii]].Runs)
										{
											string tempk = topBatters2[jj];
											topBatters2[jj] = topBatters2[ii];
											topBatters2[ii] = tempk;
										}
									}
								}
								//who was top wicket taker
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									// Only bowlers with a Bowler entry in innings 1 are
									// considered, so players who did not bowl are skipped without
									// a lookup failure. Wicket-takers are listed, and a bowler
									// with no entry yet gets wickets * 20 points.
									if (Parent.InningStatistics[1].Bowler.ContainsKey(bowlingSide.Players[ii]))
									{
										if (Parent.InningStatistics[1].Bowler[bowlingSide.Players[ii]].Wickets > 0)
										{
											topBowlers2.Add(bowlingSide.Players[ii]);
										}
										if (!batters.ContainsKey(bowlingSide.Players[ii]))
										{
											batters.Add(bowlingSide.Players[ii], 0);
											batters[bowlingSide.Players[ii]] += Parent.InningStatistics[1].Bowler[bowlingSide.Players[ii]].Wickets * 20;
										}
									}
								}
								for (int ii = 0; ii < topBowlers2.Count; ii++)
								{
									for (int jj = ii + 1; jj < topBowlers2.Count; jj++)
									{
										if (Parent.InningStatistics[1].Bowler[topBowlers2[jj]].Wickets > Parent.InningStatistics[1].Bowler[topBowlers2[ii]].Wickets)
										{
											string tempk = topBowlers2[jj];
											topBowlers2[jj] = topBowlers2[ii];
											topBowlers2[ii] = tempk;
										}
										else
											if (Parent.InningStatistics[1].Bowler[topBowlers2[jj]].Wickets == Parent.InningStatistics[1].Bowler[topBowlers2[ii]].Wickets && Parent.InningStatistics[1].Bowler[topBowlers2[jj]].Runs < Parent.InningStatistics[1].Bowler[topBowlers2[ii]].Runs)
										{
											string tempk = topBowlers2[jj];
											topBowlers2[jj] = topBowlers2[ii];
											topBowlers2[ii] = tempk;
										}
									}
								}
								// The points of the side that won get a 10% boost, truncated to an
								// int, for example 55 * 1.1 = 60.5, which becomes 60. The target
								// is DuckworthLewisRuns when it is not -1, otherwise the
								// first-innings runs. The keys are copied to a list first, so
								// values are not assigned while the key collection is being
								// enumerated.
								if ((Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs) > Parent.InningStatistics[1].Runs)
								{
									List<string> boost = new List<string>();
									foreach (string str in batters.Keys)
									{
										boost.Add(str);
									}
									for (int ii = 0; ii < boost.Count; ii++)
									{
										batters[boost[ii]] = (int)(batters[boost[ii]] * 1.1f);
									}
								}
								else
									if (Parent.InningStatistics[1].Runs > (Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs))
								{
									List<string> boost = new List<string>();
									foreach (string str in bowlers.Keys)
									{
										boost.Add(str);
									}
									for (int ii = 0; ii < boost.Count; ii++)
									{
										bowlers[boost[ii]] = (int)(bowlers[boost[ii]] * 1.1f);
									}
								}
								// A player must score more than the best so far, starting from 0,
								// to take the lead, so the first of several equal highest scores
								// is kept.
								foreach (string batter in batters.Keys)
								{
									if (batters[batter] > bestPoints)
									{
										bestPoints = batters[batter];
										playerOfMatch = batter;
									}
								}
								foreach (string bowler in bowlers.Keys)
								{
									if (bowlers[bowler] > bestPoints)
									{
										bestPoints = bowlers[bowler];
										playerOfMatch = bowler;
									}
								}
							}
							// The Man of the Match name is taken from GetMOM, replacing any name
							// chosen from the points above.
							playerOfMatch = this.GetMOM(Parent);
							// Rows start at y = 60 and each one moves the next down by
							// BUTTON_HEIGHT + 5. Team rows use the team's C1 colour as background,
							// and player rows are white text with highlighting turned off.
							int top = 60;
							var team1Row = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, team1 + " " + score1);
							team1Row.forceNoHighlight = true;
							team1Row.overrideBackground = GameObject.TeamManager.Instance.TeamList[team1].C1.ToColor;
							team1Row.overrideColor = Color.White;
							_option.Add(team1Row);
							top += (UI.UICore.BUTTON_HEIGHT + 5);
							// Up to three batters are shown when InningNumber is 0 and up to two
							// otherwise, capped by the list length. Each row reads "name||runs
							// (balls)", with "*" added for a batter whose HowOut is empty, for
							// example "…||52 (40)*".
							for (int ii = 0; ii < Math.Min((Parent.InningNumber == 0 ? 3 : 2), topBatters1.Count); ii++)
							{
								if (Parent.InningStatistics[0].Batsman[topBatters1[ii]].Runs > 0)
								{
									string not = "";
									if (Parent.InningStatistics[0].Batsman[topBatters1[ii]].HowOut.Length == 0)
									{
										not = "*";
									}
									var currentOption = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, Strings.Strip(topBatters1[ii]) + "||" + Parent.InningStatistics[0].Batsman[topBatters1[ii]].Runs + " (" + Parent.InningStatistics[0].Batsman[topBatters1[ii]].Balls + ")" + not);
									currentOption.forceNoHighlight = true;
									currentOption.overrideColor = Color.White;
									_option.Add(currentOption);
									top += (UI.UICore.BUTTON_HEIGHT + 5);
								}
							}
							// Bowler rows read "name||wickets / runs", for example "…||3 / 27",
							// with the same three-or-two limit.
							for (int ii = 0; ii < Math.Min((Parent.InningNumber == 0 ? 3 : 2), topBowlers1.Count); ii++)
							{
								if (Parent.InningStatistics[0].Bowler[topBowlers1[ii]].Wickets > 0)
								{
									var currentOption = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, Strings.Strip(topBowlers1[ii]) + "||" + (Parent.InningStatistics[0].Bowler[topBowlers1[ii]].Wickets + " / " + Parent.InningStatistics[0].Bowler[topBowlers1[ii]].Runs));
									currentOption.forceNoHighlight = true;
									currentOption.overrideColor = Color.White;
									_option.Add(currentOption);
									top += (UI.UICore.BUTTON_HEIGHT + 5);
								}
							}
							// The second team row always appears. With fewer than two innings
							// score2 is empty, and the block below adds nothing more, so no result
							// or Man of the Match row is shown.
							var team2Row = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, team2 + " " + score2);
							team2Row.forceNoHighlight = true;
							team2Row.overrideBackground = GameObject.TeamManager.Instance.TeamList[team2].C1.ToColor;
							team2Row.overrideColor = Color.White;
							_option.Add(team2Row);
							top += (UI.UICore.BUTTON_HEIGHT + 5);
							if (innings > 1)
							{
								for (int ii = 0; ii < Math.Min((Parent.InningNumber == 0 ? 3 : 2), topBatters2.Count); ii++)
								{
									if (Parent.InningStatistics[1].Batsman[topBatters2[ii]].Runs > 0)
									{
										string not = "";
										if (Parent.InningStatistics[1].Batsman[topBatters2[ii]].HowOut.Length == 0)
										{
											not = "*";
										}
										var currentOption = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, Strings.Strip(topBatters2[ii]) + "||" + Parent.InningStatistics[1].Batsman[topBatters2[ii]].Runs + " (" + Parent.InningStatistics[1].Batsman[topBatters2[ii]].Balls + ")" + not);
										currentOption.forceNoHighlight = true;
										currentOption.overrideColor = Color.White;
										_option.Add(currentOption);
										top += (UI.UICore.BUTTON_HEIGHT + 5);
									}
								}
								for (int ii = 0; ii < Math.Min((Parent.InningNumber == 0 ? 3 : 2), topBowlers2.Count); ii++)
								{
									var currentOption = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, Strings.Strip(topBowlers2[ii]) + "||" + (Parent.InningStatistics[1].Bowler[topBowlers2[ii]].Wickets + " / " + Parent.InningStatistics[1].Bowler[topBowlers2[ii]].Runs));
									currentOption.forceNoHighlight = true;
									currentOption.overrideColor = Color.White;
									_option.Add(currentOption);
									top += (UI.UICore.BUTTON_HEIGHT + 5);
								}
								// Super-over result. The side named by BattingTeam wins when
								// innings 3 outscored innings 2, for example 15 against 12 gives
								// "… wins by 3 runs (S/O)". BowlingTeam wins in the reverse case.
								// When the super-over runs are equal, fewer wickets lost in the
								// main innings decides, and a full tie leaves q empty.
								if (Parent.IsSuperOver)
								{
									string winner = Parent.BowlingTeam;
									string loser = Parent.BattingTeam;
									string q = "";
									if (Parent.InningStatistics[3].Runs > Parent.InningStatistics[2].Runs)
									{
										q = loser + " wins by " + (Parent.InningStatistics[3].Runs - Parent.InningStatistics[2].Runs) + " runs (S/O)";
									}
									else
										if (Parent.InningStatistics[2].Runs > Parent.InningStatistics[3].Runs)
									{
										q = winner + " wins by " + (Parent.InningStatistics[2].Runs - Parent.InningStatistics[3].Runs) + " runs (S/O)";
									}
									else
											if (Parent.InningStatistics[1].Wickets < Parent.InningStatistics[0].Wickets)
									{
										q = loser + " wins by " + (10 - Parent.InningStatistics[1].Wickets) + " wickets (S/O)";
									}
									else
												if (Parent.InningStatistics[0].Wickets < Parent.InningStatistics[1].Wickets)
									{
										q = winner + " wins by " + (10 - Parent.InningStatistics[0].Wickets) + " wickets (S/O)";
									}
									var resultRow = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, q);
									resultRow.forceNoHighlight = true;
									resultRow.overrideColor = Color.White;
									resultRow.overrideBackground = Color.Green;
									_option.Add(resultRow);
									top += (UI.UICore.BUTTON_HEIGHT + 5);
									//how about stats
									if (write)
									{
										// write makes the team score update happen once.
										// CalculateScores gets the winner first and the loser
										// second, its fourth argument is true for a decided match,
										// and the returned array holds the two scores in that same
										// order. msg2 keeps the result line.
										float[] score = CalculateScores(Parent.BowlingTeam, Parent.BattingTeam, venueTeam, true);
										UpdateTeamScore(Parent.BowlingTeam, score[0]);
										UpdateTeamScore(Parent.BattingTeam, score[1]);
										write = false;
									}
									msg2 = q;
								}
								else
								{
									// The side batting first wins when the target is above the
									// second innings' runs. For example, a D/L target of 180
									// against 170 gives "… wins by 10 runs (D/L method)". check is
									// cleared when a numeric-named challenge was won by the side
									// controlled as Yes.
									if ((Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs) > Parent.InningStatistics[1].Runs)
									{
										int k = -1;
										if (check && Parent.IsChallenge && int.TryParse(Parent.ChallengeName, out k) && Cricket.Main.GameObject.TeamManager.Instance.Controls[Parent.BowlingTeam] == Cricket.Main.GameObject.TeamManager.Control.Yes)
										{
											check = false;
										}
										var resultRow = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, Parent.BowlingTeam + " wins by " + ((Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs) - Parent.InningStatistics[1].Runs) + " runs" + (Parent.DuckworthLewisRuns != -1 ? " (D/L method)" : ""));
										resultRow.forceNoHighlight = true;
										resultRow.overrideColor = Color.White;
										resultRow.overrideBackground = Color.Green;
										_option.Add(resultRow);
										top += (UI.UICore.BUTTON_HEIGHT + 5);
										//how about stats
										if (write)
										{
											float[] score = CalculateScores(Parent.BowlingTeam, Parent.BattingTeam, venueTeam, true);
											UpdateTeamScore(Parent.BowlingTeam, score[0]);
											UpdateTeamScore(Parent.BattingTeam, score[1]);
											write = false;
										}
										msg2 = Parent.BowlingTeam + " wins by " + ((Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs) - Parent.InningStatistics[1].Runs) + " runs" + (Parent.DuckworthLewisRuns != -1 ? " (D/L method)" : "");
									}
									else
										if (Parent.InningStatistics[1].Runs > (Parent.DuckworthLewisRuns != -1 ? Parent.DuckworthLewisRuns : Parent.InningStatistics[0].Runs))
									{
										int k = -1;
										if (check && Parent.IsChallenge && int.TryParse(Parent.ChallengeName, out k) && Cricket.Main.GameObject.TeamManager.Instance.Controls[Parent.BattingTeam] == Cricket.Main.GameObject.TeamManager.Control.Yes)
										{
											check = false;
										}
										string q = "";
										if (Parent.Mode == GameInstance.GameMode.Beach)
										{
											q = Parent.BattingTeam + " wins by " + (Parent.InningStatistics[1].Runs - Parent.InningStatistics[0].Runs) + " runs" + (Parent.DuckworthLewisRuns != -1 ? " (D/L method)" : "");
											var resultRow = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, q);
											resultRow.forceNoHighlight = true;
											resultRow.overrideColor = Color.White;
											resultRow.overrideBackground = Color.Green;
											_option.Add(resultRow);
											top += (UI.UICore.BUTTON_HEIGHT + 5);
										}
										else
										{
											q = Parent.BattingTeam + " wins by " + (Parent.Wickets - Parent.InningStatistics[1].Wickets) + " wickets" + (Parent.DuckworthLewisRuns != -1 ? " (D/L method)" : "");
											var resultRow = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, q);
											resultRow.forceNoHighlight = true;
											resultRow.overrideColor = Color.White;
											resultRow.overrideBackground = Color.Green;
											_option.Add(resultRow);
											top += (UI.UICore.BUTTON_HEIGHT + 5);
										}
										//how about stats
										if (write)
										{
											float[] score = CalculateScores(Parent.BattingTeam, Parent.BowlingTeam, venueTeam, true);
											UpdateTeamScore(Parent.BattingTeam, score[0]);
											UpdateTeamScore(Parent.BowlingTeam, score[1]);
											write = false;
										}
										msg2 = q;
									}
									else
												if (Parent.InningStatistics[0].Runs == Parent.InningStatistics[1].Runs)
									{
										//tie
										var resultRow = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, "Match Tied");
										resultRow.forceNoHighlight = true;
										resultRow.overrideColor = Color.White;
										resultRow.overrideBackground = Color.Green;
										_option.Add(resultRow);
										top += (UI.UICore.BUTTON_HEIGHT + 5);
										//how about stats
										if (write)
										{
											float[] score = CalculateScores(Parent.BowlingTeam, Parent.BattingTeam, venueTeam, false);
											UpdateTeamScore(Parent.BowlingTeam, score[0]);
											UpdateTeamScore(Parent.BattingTeam, score[1]);
											write = false;
										}
										msg2 = "Match Tied";
									}
								}
								// GetMOM is asked again and its answer is kept in manOfMatch
								// before the green Man of the Match row is added under the result
								// row.
								playerOfMatch = this.GetMOM(Parent);
								manOfMatch = playerOfMatch;
								var manOfMatchRow = new UI.MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UI.UICore.BUTTON_HEIGHT, "Man of the Match: " + Strings.Strip(playerOfMatch));
								manOfMatchRow.forceNoHighlight = true;
								manOfMatchRow.overrideColor = Color.White;
								manOfMatchRow.overrideBackground = Color.Green;
								_option.Add(manOfMatchRow);
								top += (UI.UICore.BUTTON_HEIGHT + 5);
							}
						}
						else
						{
							// The abandoned layout uses its own y counter starting at 60 and adds
							// just this one row.
							int i = 60;
							var abandonedRow = new UI.MenuOption(60, i, OpenGL.INNER_WIDTH - 60, i + UI.UICore.BUTTON_HEIGHT, "Match abandoned");
							abandonedRow.forceNoHighlight = true;
							abandonedRow.overrideColor = Color.White;
							abandonedRow.overrideBackground = Color.Green;
							_option.Add(abandonedRow);
							i += (UI.UICore.BUTTON_HEIGHT + 5);
						}
					}
					else
					{
						// Test layout. batters[jj] and bowlers[jj] hold the top performers of
						// innings jj. supBat collects points for the side batting first (team1Id)
						// and supBowl for the other side (team2Id), with the same kind of points
						// as the limited-overs summary: runs * 2, 1 per catch, 20 per wicket.
						List<List<string>> batters = new List<List<string>>();
						List<List<string>> bowlers = new List<List<string>>();
						Dictionary<string, int> supBat = new Dictionary<string, int>();
						Dictionary<string, int> supBowl = new Dictionary<string, int>();
						string team1Id = Parent.InningStatistics[0].Team1;
						string team2Id = Parent.InningStatistics[0].Team2;
						int t1Score = 60;
						// index ends as the number of non-null innings minus one, or -1 when there
						// are none. Both loops then run from 0 to at most 3, so four innings at
						// most are shown.
						int index = -1;
						if (Parent.InningStatistics != null)
						{
							for (int jj = 0; jj < Parent.InningStatistics.Length; jj++)
							{
								if (Parent.InningStatistics[jj] != null)
								{
									index++;
								}
							}
						}
						for (int jj = 0; jj <= Math.Min(index, 3); jj++)
						{
							if (jj < Parent.InningStatistics.Length && Parent.InningStatistics[jj] != null)
							{
								batters.Add(new List<string>());
								bowlers.Add(new List<string>());
								string btc = Parent.InningStatistics[jj].Team1;
								string btb = Parent.InningStatistics[jj].Team2;
								GameObject.Team battingSide = GameObject.TeamManager.Instance.TeamList[btc];
								GameObject.Team bowlingSide = GameObject.TeamManager.Instance.TeamList[btb];
								int mostRuns = int.MinValue;
								int fewestRuns = int.MinValue;
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									if (Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].Runs < fewestRuns)
									{
										fewestRuns = Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].Runs;
									}
									if (Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].Runs > mostRuns)
									{
										mostRuns = Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].Runs;
									}
									// Runs and catches are routed by which side is batting. When
									// team1Id bats, its runs go to supBat and the catching
									// fielders, who are on team2Id, go to supBowl. When the other
									// side bats, the same credits go the other way.
									if (btc.CompareTo(team1Id) == 0)
									{
										if (!supBat.ContainsKey(battingSide.Players[ii]))
										{
											supBat.Add(battingSide.Players[ii], 0);
										}
										supBat[battingSide.Players[ii]] += Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].Runs * 2;
										if (Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].HowOut != null && Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].HowOut.StartsWith("c|"))
										{
											string fielder = Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].HowOut.Remove(0, 2);
											fielder = fielder.Replace('|', ' ');
											fielder = fielder.Substring(0, fielder.IndexOf(" b "));
											while (fielder.IndexOf("+") != -1)
											{
												fielder = fielder.Remove(fielder.IndexOf("+"), 1);
											}
											fielder = this.FindPlayer(fielder);
											if (fielder != null && !supBowl.ContainsKey(fielder))
												supBowl.Add(fielder, 0);
											if (fielder != null)
												supBowl[fielder]++;
										}
									}
									else
									{
										string bats = battingSide.Players[ii];
										if (!supBowl.ContainsKey(bats))
										{
											supBowl.Add(bats, 0);
										}
										supBowl[bats] += Parent.InningStatistics[jj].Batsman[bats].Runs * 2;
										if (Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].HowOut != null && Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].HowOut.StartsWith("c|"))
										{
											string fielder = Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].HowOut.Remove(0, 2);
											fielder = fielder.Replace('|', ' ');
											fielder = fielder.Substring(0, fielder.IndexOf(" b "));
											while (fielder.IndexOf("+") != -1)
											{
												fielder = fielder.Remove(fielder.IndexOf("+"), 1);
											}
											fielder = this.FindPlayer(fielder);
											if (fielder != null && !supBat.ContainsKey(fielder))
												supBat.Add(fielder, 0);
											if (fielder != null)
												supBat[fielder]++;
										}
									}
								}
								int batting = (fewestRuns + mostRuns) / 2 + 1;
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									if (Parent.InningStatistics[jj].Batsman[battingSide.Players[ii]].Runs > batting)
									{
										batters[jj].Add(battingSide.Players[ii]);
									}
								}
								for (int ii = 0; ii < batters[jj].Count; ii++)
								{
									for (int kk = ii + 1; kk < batters[jj].Count; kk++)
									{
										if (Parent.InningStatistics[jj].Batsman[batters[jj][kk]].Runs > Parent.InningStatistics[jj].Batsman[batters[jj][ii]].Runs)
										{
											string tempk = batters[jj][kk];
											batters[jj][kk] = batters[jj][ii];
											batters[jj][ii] = tempk;
										}
									}
								}
								for (int ii = 0; ii < Parent.Expected; ii++)
								{
									// A bowler is listed only with a Bowler entry in this innings
									// and at least one wicket. His wickets * 20 are added to
									// supBowl when the bowling side is team2Id, and to supBat
									// otherwise.
									if (Parent.InningStatistics[jj].Bowler.ContainsKey(bowlingSide.Players[ii]) && Parent.InningStatistics[jj].Bowler[bowlingSide.Players[ii]].Wickets > 0)
									{
										bowlers[jj].Add(bowlingSide.Players[ii]);
										if (btb.CompareTo(team2Id) == 0)
										{
											if (!supBowl.ContainsKey(bowlingSide.Players[ii]))
											{
												supBowl.Add(bowlingSide.Players[ii], 0);
											}
											supBowl[bowlingSide.Players[ii]] += Parent.InningStatistics[jj].Bowler[bowlingSide.Players[ii]].Wickets * 20;
										}
										else
										{
											if (!supBat.ContainsKey(bowlingSide.Players[ii]))
											{
												supBat.Add(bowlingSide.Players[ii], 0);
											}
											supBat[bowlingSide.Players[ii]] += Parent.InningStatistics[jj].Bowler[bowlingSide.Players[ii]].Wickets * 20;
										}
									}
								}
								for (int ii = 0; ii < bowlers[jj].Count; ii++)
								{
									for (int kk = ii + 1; kk < bowlers[jj].Count; kk++)
									{
										if (Parent.InningStatistics[jj].Bowler[bowlers[jj][kk]].Wickets > Parent.InningStatistics[jj].Bowler[bowlers[jj][ii]].Wickets)
										{
											string tempk = bowlers[jj][kk];
											bowlers[jj][kk] = bowlers[jj][ii];
											bowlers[jj][ii] = tempk;
										}
										else
											if (Parent.InningStatistics[jj].Bowler[bowlers[jj][kk]].Wickets == Parent.InningStatistics[jj].Bowler[bowlers[jj][ii]].Wickets && Parent.InningStatistics[jj].Bowler[bowlers[jj][kk]].Runs < Parent.InningStatistics[jj].Bowler[bowlers[jj][ii]].Runs)
										{
											string tempk = bowlers[jj][kk];
											bowlers[jj][kk] = bowlers[jj][ii];
											bowlers[jj][ii] = tempk;
										}
									}
								}
							}
						}
						for (int jj = 0; jj <= Math.Min(index, 3); jj++)
						{
							if (jj < Parent.InningStatistics.Length && Parent.InningStatistics[jj] != null)
							{
								// Each innings row reads "team runs / wickets in … overs", or "all
								// out" at 10 or more wickets. " (decl)" is added when fewer than
								// 10 wickets fell, the innings comes before InningNumber, and it
								// is one of the first three. For example, with InningNumber 2, an
								// innings 0 total of 350 for 7 shows "350 / 7 (decl)". Summary
								// gets -1 here instead of a ball limit.
								var inningsRow = new UI.MenuOption(60, t1Score, OpenGL.INNER_WIDTH - 60, t1Score + UI.UICore.BUTTON_HEIGHT, Parent.InningStatistics[jj].Team1 + " " + Parent.InningStatistics[jj].Runs + (Parent.InningStatistics[jj].Wickets >= 10 ? " all out" : (" / " + Parent.InningStatistics[jj].Wickets + (Parent.InningStatistics[jj].Wickets < 10 && jj < Parent.InningNumber && jj < 3 ? " (decl)" : ""))) + " in " + Parent.InningStatistics[jj].Summary(-1) + " overs");
								inningsRow.forceNoHighlight = true;
								inningsRow.overrideBackground = GameObject.TeamManager.Instance.TeamList[Parent.InningStatistics[jj].Team1].C1.ToColor;
								inningsRow.overrideColor = Color.White;
								_option.Add(inningsRow);
								t1Score += (UI.UICore.BUTTON_HEIGHT + 5);
								// Three batters and three bowlers per innings are shown while
								// InningNumber is below 3, and two each otherwise, with the same
								// row formats as the limited-overs summary.
								for (int ii = 0; ii < Math.Min((Parent.InningNumber < 3 ? 3 : 2), batters[jj].Count); ii++)
								{
									if (Parent.InningStatistics[jj].Batsman[batters[jj][ii]].Runs > 0)
									{
										string not = "";
										if (Parent.InningStatistics[jj].Batsman[batters[jj][ii]].HowOut.Length == 0)
										{
											not = "*";
										}
										var currentOption = new UI.MenuOption(60, t1Score, OpenGL.INNER_WIDTH - 60, t1Score + UI.UICore.BUTTON_HEIGHT, Strings.Strip(batters[jj][ii]) + "||" + Parent.InningStatistics[jj].Batsman[batters[jj][ii]].Runs + " (" + Parent.InningStatistics[jj].Batsman[batters[jj][ii]].Balls + ")" + not);
										currentOption.forceNoHighlight = true;
										currentOption.overrideColor = Color.White;
										_option.Add(currentOption);
										t1Score += (UI.UICore.BUTTON_HEIGHT + 5);
									}
								}
								for (int ii = 0; ii < Math.Min((Parent.InningNumber < 3 ? 3 : 2), bowlers[jj].Count); ii++)
								{
									if (Parent.InningStatistics[jj].Bowler[bowlers[jj][ii]].Wickets > 0)
									{
										var currentOption = new UI.MenuOption(60, t1Score, OpenGL.INNER_WIDTH - 60, t1Score + UI.UICore.BUTTON_HEIGHT, Strings.Strip(bowlers[jj][ii]) + "||" + (Parent.InningStatistics[jj].Bowler[bowlers[jj][ii]].Wickets + " / " + Parent.InningStatistics[jj].Bowler[bowlers[jj][ii]].Runs));
										currentOption.forceNoHighlight = true;
										currentOption.overrideColor = Color.White;
										_option.Add(currentOption);
										t1Score += (UI.UICore.BUTTON_HEIGHT + 5);
									}
								}
							}
						}
						//decide winner
						string homeTeam = Parent.InningStatistics[0].Team1;
						// homeTeam and awayTeam are simply the batting and bowling sides of
						// innings 0. They do not depend on venueTeam, which only feeds
						// CalculateScores below.
						string awayTeam = Parent.InningStatistics[0].Team2;
						float t1Runs = 0;
						float t2Runs = 0;
						int t1Innings = 0;
						int t2Innings = 0;
						// t1Runs is the aggregate of the side batting first, and t2Runs the other
						// side's. t1Innings and t2Innings count how many innings each side has batted.
						if (index >= 0)
						{
							// Innings 0 and 1 always count for the first and second side. Innings
							// 2 is credited to whichever side batted in it, which covers a
							// follow-on. For example, 400 (home), then 150 and 200 (away) give
							// t1Runs 400 over 1 innings and t2Runs 350 over 2 innings.
							t1Runs += Parent.InningStatistics[0].Runs;
							t1Innings++;
						}
						if (index >= 1)
						{
							t2Runs += Parent.InningStatistics[1].Runs;
							t2Innings++;
						}
						if (index >= 2)
						{
							if (Parent.InningStatistics[2].Team1.CompareTo(homeTeam) == 0)
							{
								t1Runs += Parent.InningStatistics[2].Runs;
								t1Innings++;
							}
							else
							{
								t2Runs += Parent.InningStatistics[2].Runs;
								t2Innings++;
							}
						}
						if (index >= 3)
						{
							if (Parent.InningStatistics[3].Team1.CompareTo(awayTeam) == 0)
							{
								t2Runs += Parent.InningStatistics[3].Runs;
								t2Innings++;
							}
							else
							{
								t1Runs += Parent.InningStatistics[3].Runs;
								t1Innings++;
							}
						}
						string result = "";
						// Three innings: an innings win is possible only when the third innings
						// was bowled out (Wickets == Parent.Wickets). The side that batted twice
						// loses if its aggregate is still lower. In the example above, 350 < 400,
						// so home wins "by an innings and 50 runs." If neither case matches,
						// result stays empty and no series or score update is made.
						if (index == 2)
						{
							if (Parent.InningStatistics[2].Wickets == Parent.Wickets)
							{
								if (t1Innings == 2 && t2Innings == 1)
								{
									if (t1Runs < t2Runs)
									{
										result = awayTeam + " wins by an innings and " + (t2Runs - t1Runs) + " runs.";
										// updateSeries makes UpdateTest run once, with the
										// winner's name and the result text. Draws pass an empty
										// name.
										if (updateSeries)
										{
											updateSeries = false;
											this.UpdateTest(awayTeam, result);
										}
										List<string> supBatKeys = new List<string>();
										List<string> supBowlKeys = new List<string>();
										if (write)
										{
											float[] score = CalculateScores(awayTeam, homeTeam, venueTeam, true);
											UpdateTeamScore(awayTeam, score[0]);
											UpdateTeamScore(homeTeam, score[1]);
											write = false;
										}
										foreach (string str in supBat.Keys)
										{
											supBatKeys.Add(str);
										}
										foreach (string str in supBowl.Keys)
										{
											supBowlKeys.Add(str);
										}
										// Every winning-side player in supBat or supBowl gets 25%
										// more points, truncated to an int, for example 80 becomes
										// 100. Keys are copied out first so values are not
										// assigned during enumeration.
										foreach (string str in supBatKeys)
										{
											if (GameObject.TeamManager.Instance.TeamList[awayTeam].Players.Contains(str))
											{
												supBat[str] = (int)(supBat[str] * 1.25f);
											}
										}
										foreach (string str in supBowlKeys)
										{
											if (GameObject.TeamManager.Instance.TeamList[awayTeam].Players.Contains(str))
											{
												supBowl[str] = (int)(supBowl[str] * 1.25f);
											}
										}
									}
								}
								else
									if (t2Innings == 2 && t1Innings == 1)
								{
									if (t2Runs < t1Runs)
									{
										result = homeTeam + " wins by an innings and " + (t1Runs - t2Runs) + " runs.";
										if (updateSeries)
										{
											updateSeries = false;
											this.UpdateTest(homeTeam, result);
										}
										List<string> supBatKeys = new List<string>();
										List<string> supBowlKeys = new List<string>();
										if (write)
										{
											float[] score = CalculateScores(homeTeam, awayTeam, venueTeam, true);
											UpdateTeamScore(homeTeam, score[0]);
											UpdateTeamScore(awayTeam, score[1]);
											write = false;
										}
										foreach (string str in supBat.Keys)
										{
											supBatKeys.Add(str);
										}
										foreach (string str in supBowl.Keys)
										{
											supBowlKeys.Add(str);
										}
										foreach (string str in supBatKeys)
										{
											if (GameObject.TeamManager.Instance.TeamList[homeTeam].Players.Contains(str))
											{
												supBat[str] = (int)(supBat[str] * 1.25f);
											}
										}
										foreach (string str in supBowlKeys)
										{
											if (GameObject.TeamManager.Instance.TeamList[homeTeam].Players.Contains(str))
											{
												supBowl[str] = (int)(supBowl[str] * 1.25f);
											}
										}
									}
								}
							}
							else
							{
								result = "Match drawn.";
								if (updateSeries)
								{
									updateSeries = false;
									UpdateTest("", result);
								}
								//how about stats
								if (write)
								{
									float[] score = CalculateScores(awayTeam, homeTeam, venueTeam, false);
									UpdateTeamScore(awayTeam, score[0]);
									UpdateTeamScore(homeTeam, score[1]);
									write = false;
								}
							}
						}
						else if (index >= 3)
						{
							if (Parent.InningStatistics[3].Wickets == Parent.Wickets)
							{
								if (t1Runs < t2Runs)
								{
									result = awayTeam + " wins by " + (t2Runs - t1Runs) + " runs.";
									if (updateSeries)
									{
										updateSeries = false;
										this.UpdateTest(awayTeam, result);
									}
									List<string> supBatKeys = new List<string>();
									List<string> supBowlKeys = new List<string>();
									if (write)
									{
										float[] score = CalculateScores(awayTeam, homeTeam, venueTeam, true);
										UpdateTeamScore(awayTeam, score[0]);
										UpdateTeamScore(homeTeam, score[1]);
										write = false;
									}
									foreach (string str in supBat.Keys)
									{
										supBatKeys.Add(str);
									}
									foreach (string str in supBowl.Keys)
									{
										supBowlKeys.Add(str);
									}
									foreach (string str in supBatKeys)
									{
										if (GameObject.TeamManager.Instance.TeamList[awayTeam].Players.Contains(str))
										{
											supBat[str] = (int)(supBat[str] * 1.25f);
										}
									}
									foreach (string str in supBowlKeys)
									{
										if (GameObject.TeamManager.Instance.TeamList[awayTeam].Players.Contains(str))
										{
											supBowl[str] = (int)(supBowl[str] * 1.25f);
										}
									}
								}
								else
									if (t2Runs < t1Runs)
								{
									result = homeTeam + " wins by " + (t1Runs - t2Runs) + " runs.";
									if (updateSeries)
									{
										updateSeries = false;
										this.UpdateTest(homeTeam, result);
									}
									List<string> supBatKeys = new List<string>();
									List<string> supBowlKeys = new List<string>();
									if (write)
									{
										float[] score = CalculateScores(homeTeam, awayTeam, venueTeam, true);
										UpdateTeamScore(homeTeam, score[0]);
										UpdateTeamScore(awayTeam, score[1]);
										write = false;
									}
									foreach (string str in supBat.Keys)
									{
										supBatKeys.Add(str);
									}
									foreach (string str in supBowl.Keys)
									{
										supBowlKeys.Add(str);
									}
									foreach (string str in supBatKeys)
									{
										if (GameObject.TeamManager.Instance.TeamList[homeTeam].Players.Contains(str))
										{
											supBat[str] = (int)(supBat[str] * 1.25f);
										}
									}
									foreach (string str in supBowlKeys)
									{
										if (GameObject.TeamManager.Instance.TeamList[homeTeam].Players.Contains(str))
										{
											supBowl[str] = (int)(supBowl[str] * 1.25f);
										}
									}
								}
								else
								{
									if (t2Runs == t1Runs)
									{
										result = "Match tied.";
									}
									else
									{
										result = "Match drawn.";
									}
									if (updateSeries)
									{
										updateSeries = false;
										this.UpdateTest("", result);
									}
									//how about stats
									if (write)
									{
										float[] score = CalculateScores(awayTeam, homeTeam, venueTeam, false);
										UpdateTeamScore(awayTeam, score[0]);
										UpdateTeamScore(homeTeam, score[1]);
										write = false;
									}
								}
							}
							else
							{
								// Last innings not bowled out: the side ahead on aggregate wins by
								// wickets only if it was the side batting in innings 3. For
								// example, Wickets 10 with 3 lost gives "… wins by 7 wickets."
								// Otherwise the match is tied when the aggregates are equal and
								// drawn when they differ.
								if (t1Runs > t2Runs)
								{
									if (Parent.InningStatistics[3].Team1.CompareTo(homeTeam) == 0)
									{
										result = homeTeam + " wins by " + (Parent.Wickets - Parent.InningStatistics[3].Wickets) + " wickets.";
										if (updateSeries)
										{
											updateSeries = false;
											this.UpdateTest(homeTeam, result);
										}
										List<string> supBatKeys = new List<string>();
										List<string> supBowlKeys = new List<string>();
										if (write)
										{
											float[] score = CalculateScores(homeTeam, awayTeam, venueTeam, true);
											UpdateTeamScore(homeTeam, score[0]);
											UpdateTeamScore(awayTeam, score[1]);
											write = false;
										}
										foreach (string str in supBat.Keys)
										{
											supBatKeys.Add(str);
										}
										foreach (string str in supBowl.Keys)
										{
											supBowlKeys.Add(str);
										}
										foreach (string str in supBatKeys)
										{
											if (GameObject.TeamManager.Instance.TeamList[homeTeam].Players.Contains(str))
											{
												supBat[str] = (int)(supBat[str] * 1.25f);
											}
										}
										foreach (string str in supBowlKeys)
										{
											if (GameObject.TeamManager.Instance.TeamList[homeTeam].Players.Contains(str))
											{
												supBowl[str] = (int)(supBowl[str] * 1.25f);
											}
										}
									}
									else
									{
										if (t1Runs == t2Runs)
										{
											result = "Match tied.";
										}
										else
										{
											result = "Match drawn.";
										}
										if (updateSeries)
										{
											updateSeries = false;
											this.UpdateTest("", result);
										}
										//how about stats
										if (write)
										{
											float[] score = CalculateScores(awayTeam, homeTeam, venueTeam, false);
											UpdateTeamScore(awayTeam, score[0]);
											UpdateTeamScore(homeTeam, score[1]);
											write = false;
										}
									}
								}
								else
								{
									if (t1Runs < t2Runs)
									{
										if (Parent.InningStatistics[3].Team1.CompareTo(awayTeam) == 0)
										{
											result = awayTeam + " wins by " + (Parent.Wickets - Parent.InningStatistics[3].Wickets) + " wickets.";
											if (updateSeries)
											{
												updateSeries = false;
												this.UpdateTest(awayTeam, result);
											}
											List<string> supBatKeys = new List<string>();
											List<string> supBowlKeys = new List<string>();
											if (write)
											{
												float[] score = CalculateScores(awayTeam, homeTeam, venueTeam, true);
												UpdateTeamScore(awayTeam, score[0]);
												UpdateTeamScore(homeTeam, score[1]);
												write = false;
											}
											foreach (string str in supBat.Keys)
											{
												supBatKeys.Add(str);
											}
											foreach (string str in supBowl.Keys)
											{
												supBowlKeys.Add(str);
											}
											foreach (string str in supBatKeys)
											{
												if (GameObject.TeamManager.Instance.TeamList[awayTeam].Players.Contains(str))
												{
													supBat[str] = (int)(supBat[str] * 1.25f);
												}
											}
											foreach (string str in supBowlKeys)
											{
												if (GameObject.TeamManager.Instance.TeamList[awayTeam].Players.Contains(str))
												{
													supBowl[str] = (int)(supBowl[str] * 1.25f);
												}
											}
										}
										else
										{
											if (t1Runs == t2Runs)
											{
												result = "Match tied.";
											}
											else
											{
												result = "Match drawn.";
											}
											if (updateSeries)
											{
												updateSeries = false;
												this.UpdateTest("", result);
											}
											//how about stats
											if (write)
											{
												float[] score = CalculateScores(awayTeam, homeTeam, venueTeam, false);
												UpdateTeamScore(awayTeam, score[0]);
												UpdateTeamScore(homeTeam, score[1]);
												write = false;
											}
										}
									}
									else
									{
										if (t1Runs == t2Runs)
										{
											result = "Match tied.";
										}
										else
										{
											result = "Match drawn.";
										}
										if (updateSeries)
										{
											updateSeries = false;
											this.UpdateTest("", result);
										}
										//how about stats
										if (write)
										{
											float[] score = CalculateScores(awayTeam, homeTeam, venueTeam, false);
											UpdateTeamScore(awayTeam, score[0]);
											UpdateTeamScore(homeTeam, score[1]);
											write = false;
										}
									}
								}
							}
						}
						else
						{
							// With fewer than three innings the Test is drawn, and CalculateScores
							// gets false for a draw.
							result = "Match drawn.";
							if (updateSeries)
							{
								updateSeries = false;
								this.UpdateTest("", result);
							}
							//how about stats
							if (write)
							{
								float[] score = CalculateScores(awayTeam, homeTeam, venueTeam, false);
								UpdateTeamScore(awayTeam, score[0]);
								UpdateTeamScore(homeTeam, score[1]);
								write = false;
							}
						}
						int supMax = 0;
						string supPlay = "";
						foreach (string supK in supBat.Keys)
						{
							if (supBat[supK] > supMax)
							{
								supMax = supBat[supK];
								supPlay = supK;
							}
						}
						foreach (string supK in supBowl.Keys)
						{
							if (supBowl[supK] > supMax)
							{
								supMax = supBowl[supK];
								supPlay = supK;
							}
						}
						// The name shown comes from GetMOM, not from the supBat and supBowl scan
						// above. In this layout the Man of the Match row comes before the result
						// row, the reverse of the limited-overs order.
						supPlay = this.GetMOM(Parent);
						manOfMatch = supPlay;
						var manOfMatchRow = new UI.MenuOption(60, t1Score, OpenGL.INNER_WIDTH - 60, t1Score + UI.UICore.BUTTON_HEIGHT, "Man of the Match: " + Strings.Strip(supPlay));
						manOfMatchRow.forceNoHighlight = true;
						manOfMatchRow.overrideColor = Color.White;
						manOfMatchRow.overrideBackground = Color.Green;
						_option.Add(manOfMatchRow);
						t1Score += (UI.UICore.BUTTON_HEIGHT + 5);
						var resultRow = new UI.MenuOption(60, t1Score, OpenGL.INNER_WIDTH - 60, t1Score + UI.UICore.BUTTON_HEIGHT, result);
						resultRow.forceNoHighlight = true;
						resultRow.overrideColor = Color.White;
						resultRow.overrideBackground = Color.Green;
						_option.Add(resultRow);
						t1Score += (UI.UICore.BUTTON_HEIGHT + 5);
					}
				}
				// Draws the rows collected in _option every frame, including frames where nothing
				// new was built.
				RenderOptions(ms);
				// The share file is attempted only while error is 0, fewer than 3 retries have
				// been used, writeUpdate is set and stat sharing is on. After a failure error is
				// 2, which fails the error == 0 test on later frames.
				if (error == 0 && retries < 3 && writeUpdate && GameObject.OptionsManager.Instance.ShareStats == true)
				{
					try
					{
						// The file name is the share folder, the profile name, and the current
						// date and time text with '/' turned into '-' and ':' into '.', ending in
						// ".sql". Each queued statement is written as one line, in the order it
						// was added.
						string tmpFile = TMPFOLDER + "share\\" + GameObject.ProfileManager.Instance.ActiveProfile.Name + "-" + DateTime.Now.ToString().Replace("/", "-").Replace(":", ".") + ".sql";
						System.IO.StreamWriter ifs = CreateStream(tmpFile);
						for (int ii = 0; ii < updateDB.Count; ii++)
						{
							ifs.WriteLine(updateDB[ii]);
						}
						CloseStream(ifs);
						// writeUpdate is cleared only after the stream is closed, so a failed
						// write leaves it set and counts one retry instead.
						writeUpdate = false;
					}
					catch (Exception)
					{
						error = 2;
						retries++;
					}
				}
				// The colour is reset to white before the cursor is drawn, so the cursor does not
				// take on a colour left by the rows.
				OpenGL.SetColour(Color.White);
				RenderCursor();
				// faded starts one fade-in and is cleared first, so the fade is triggered on a
				// single frame only.
				if (faded)
				{
					faded = false;
					ModalRenderFadeIn(null, null);
				}
				// During simulate-until runs, the progress bar is drawn after the summary, using
				// the same last-argument rule as the earlier progress call.
				if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat)
				{
					UI.UICore.ShowProgress(0, 1, "Doing some plumbing", ((Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim));
				}
			}
			catch (Exception ex)
			{
				// Any exception from the frame, including from the database calls, lookups or
				// parsing, is reduced to its message and passed to GameInstance.NOPLn, and the
				// method then returns normally.
				GameInstance.NOPLn(ex.Message);
			}
		}
	}
}
