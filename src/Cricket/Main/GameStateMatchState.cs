/*
 * Shows a match summary screen as a column of rows that cannot be highlighted. Outside Test mode
 * it lists each side's score line with its leading batsmen and bowlers; in Test mode it shows one
 * block per innings and then a result line. The rows are built once from Parent's InningStatistics
 * and TeamManager on the first ProcessInput call, and ProcessVisual draws them each frame under a
 * titled header. Clicking the top row, using the header's Back action, or any Parent simulate flag
 * sets finish. The next ProcessInput then either calls ForceESC (manual) or fades out to
 * GameStateChooseBatsman. While a simulation runs or another state type is on top, non-manual
 * screens draw only a progress message.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources.Strings;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;
namespace Cricket.Main
{
	[Serializable]
	public class GameStateMatchState : GameStateMenu
	{
		/// <summary>
		/// When false, each ProcessInput pass that does not finish ends with the pointer box check,
		/// which may call ProcessESC. It is set only by the constructor.
		/// </summary>
		private bool done;

		/// <summary>
		/// When true, finishing calls ForceESC instead of fading to batsman selection.
		/// ProcessVisual also keeps drawing the summary even while a simulate flag is set or
		/// another state type is on top.
		/// </summary>
		public bool manual;

		/// <summary>
		/// Set by Next or by any simulate flag. Once true, the next ProcessInput leaves the screen
		/// and returns before the box check.
		/// </summary>
		public bool finish;

		/// <summary>
		/// Once Next has run, every later ProcessInput forces SDL.LeftButton to true before the
		/// click check.
		/// </summary>
		public bool checkFinishTime;

		/// <summary>
		/// Header text, shown upper-cased. A title containing "break" in any letter case skips
		/// RenderBack.
		/// </summary>
		private string title = "";

		/// <summary>
		/// Entry animation is off, and firstRun defers building the rows to the first ProcessInput
		/// call. If a key or mouse press is registered at construction, SDL.Clear(false, 300) is
		/// called before this screen reads any input.
		/// </summary>
		public GameStateMatchState(string _title, bool _done, bool _manual = false)
		{
			enterAnimate = false;
			manual = _manual;
			done = _done;
			title = _title;
			firstRun = true;
			if (SDL.KeyPressed || SDL.MouseClicked)
			{
				SDL.Clear(false, 300);
			}
		}

		/// <summary>
		/// Replaces _option with a new list, so every call rebuilds all rows. Rows stack downward
		/// from y 60, each BUTTON_HEIGHT tall with a 5 pixel gap, spanning x 60 to INNER_WIDTH -
		/// 60, all with white text. Player rows join the stripped name and the figures with "||".
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<MenuOption>();
			Font defaultFont = Theme.DefaultFont;
			int height = defaultFont.Measure("P").Height;
			int lineHeight = height + 2;
			// Limited-overs layout with at most two side rows plus performer rows. Test mode skips
			// to the per-innings loops further down.
			if (Parent.Mode != GameInstance.GameMode.Test)
			{
				string team = "";
				string team2 = "";
				string batting = "";
				string bowling = "";
				List<string> topBatsmen = new List<string>();
				List<string> topBatsmen2 = new List<string>();
				List<string> topBowlers = new List<string>();
				List<string> topBowlers2 = new List<string>();
				// Only innings 0 is summarised here. The current batting side goes on top, and the
				// bowling side's row gets an empty score line.
				if (Parent.InningNumber == 0 && (!Parent.IsSplit || Parent.SplitCount == 0))
				{
					team = Parent.BattingTeam;
					team2 = Parent.BowlingTeam;
					batting = Parent.InningStatistics[0].Runs.ToString() ?? "";
					// A score reads like "145 / 6", or in Beach mode "145 / *" followed by
					// GetBeachWickets(). Ten or more wickets give "145 all out" instead.
					if (Parent.InningStatistics[0].Wickets < 10)
					{
						string score = batting;
						string combined = score + " / " + ((Parent.Mode != GameInstance.GameMode.Beach) ? (Parent.InningStatistics[0].Wickets.ToString() ?? "") : ("*" + Parent.InningStatistics[0].GetBeachWickets()));
						batting = combined;
					}
					else
					{
						batting += " all out";
					}
					// Summary receives the innings limit in balls, so a 20-over limit passes 120;
					// " overs" is appended after its text.
					batting = batting + " in " + Parent.InningStatistics[0].Summary(Parent.MaximumOvers * 6) + " overs";
					bowling = "";
					Team battingSquad = TeamManager.Instance.TeamList[team];
					Team bowlingSquad = TeamManager.Instance.TeamList[team2];
					// The top-batsmen filter scans the first Parent.Expected squad players for the
					// lowest and highest runs, then keeps those scoring above the midpoint plus
					// one. For example, scores from 0 to 45 give (0 + 45) / 2 + 1 = 23, so only
					// players on 24 or more qualify. A spread of 10 to 12 gives a cutoff of 12, so
					// nobody qualifies.
					int highest = int.MinValue;
					int lowest = int.MaxValue;
					for (int p = 0; p < Parent.Expected; p++)
					{
						if (Parent.InningStatistics[0].Batsman[battingSquad.Players[p]].Runs < lowest)
						{
							lowest = Parent.InningStatistics[0].Batsman[battingSquad.Players[p]].Runs;
						}
						if (Parent.InningStatistics[0].Batsman[battingSquad.Players[p]].Runs > highest)
						{
							highest = Parent.InningStatistics[0].Batsman[battingSquad.Players[p]].Runs;
						}
					}
					int cutoff = (lowest + highest) / 2 + 1;
					for (int p = 0; p < Parent.Expected; p++)
					{
						if (Parent.InningStatistics[0].Batsman[battingSquad.Players[p]].Runs > cutoff)
						{
							topBatsmen.Add(battingSquad.Players[p]);
						}
					}
					// Exchange sort: each position is compared with every later one and swapped
					// when the later player has more runs. This leaves the list in descending run
					// order.
					for (int first = 0; first < topBatsmen.Count; first++)
					{
						for (int second = first + 1; second < topBatsmen.Count; second++)
						{
							if (Parent.InningStatistics[0].Batsman[topBatsmen[second]].Runs > Parent.InningStatistics[0].Batsman[topBatsmen[first]].Runs)
							{
								string swap = topBatsmen[second];
								topBatsmen[second] = topBatsmen[first];
								topBatsmen[first] = swap;
							}
						}
					}
					// Every player among the first Expected of the fielding squad with at least
					// one wicket becomes a candidate. Each of these names must be a key of Bowler,
					// because the indexer is used here without ContainsKey.
					for (int p = 0; p < Parent.Expected; p++)
					{
						if (Parent.InningStatistics[0].Bowler[bowlingSquad.Players[p]].Wickets > 0)
						{
							topBowlers.Add(bowlingSquad.Players[p]);
						}
					}
					// Same exchange sort, ordered by wickets descending, with fewer runs conceded
					// first when wickets tie. For example, 3 / 20 sorts ahead of 3 / 25, which
					// sorts ahead of 2 / 10.
					for (int first = 0; first < topBowlers.Count; first++)
					{
						for (int second = first + 1; second < topBowlers.Count; second++)
						{
							if (Parent.InningStatistics[0].Bowler[topBowlers[second]].Wickets > Parent.InningStatistics[0].Bowler[topBowlers[first]].Wickets)
							{
								string swap = topBowlers[second];
								topBowlers[second] = topBowlers[first];
								topBowlers[first] = swap;
							}
							else if (Parent.InningStatistics[0].Bowler[topBowlers[second]].Wickets == Parent.InningStatistics[0].Bowler[topBowlers[first]].Wickets && Parent.InningStatistics[0].Bowler[topBowlers[second]].Runs < Parent.InningStatistics[0].Bowler[topBowlers[first]].Runs)
							{
								string swap = topBowlers[second];
								topBowlers[second] = topBowlers[first];
								topBowlers[first] = swap;
							}
						}
					}
				}
				else
				{
					// Both innings 0 and 1 are summarised here, with sides read from innings 0's
					// Team1 and Team2. In a split match at SplitCount 2 or 4 and above, the
					// current batting and bowling sides are used instead.
					team = Parent.InningStatistics[0].Team1;
					team2 = Parent.InningStatistics[0].Team2;
					if (Parent.IsSplit && (Parent.SplitCount == 2 || Parent.SplitCount >= 4))
					{
						team = Parent.BattingTeam;
						team2 = Parent.BowlingTeam;
					}
					batting = Parent.InningStatistics[0].Runs.ToString();
					if (Parent.InningStatistics[0].Wickets < 10)
					{
						string score = batting;
						string combined = score + " / " + ((Parent.Mode != GameInstance.GameMode.Beach) ? Parent.InningStatistics[0].Wickets.ToString() : ("*" + Parent.InningStatistics[0].GetBeachWickets()));
						batting = combined;
					}
					else
					{
						batting += " all out";
					}
					batting = batting + " in " + Parent.InningStatistics[0].Summary(Parent.MaximumOvers * 6) + " overs";
					// With a super over, innings 2 runs and wickets are appended to the top line
					// as "(runs / wickets S/O)". Innings 3's figures are appended to the second
					// line only when that entry is not null.
					if (Parent.IsSuperOver)
					{
						batting = batting + " (" + Parent.InningStatistics[2].Runs + " / " + Parent.InningStatistics[2].Wickets + " S/O)";
					}
					bowling = Parent.InningStatistics[1].Runs.ToString();
					if (Parent.InningStatistics[1].Wickets < 10)
					{
						string score = bowling;
						string combined = score + " / " + ((Parent.Mode != GameInstance.GameMode.Beach) ? (Parent.InningStatistics[1].Wickets.ToString() ?? "") : ("*" + Parent.InningStatistics[1].GetBeachWickets()));
						bowling = combined;
					}
					else
					{
						bowling += " all out";
					}
					bowling = bowling + " in " + Parent.InningStatistics[1].Summary(Parent.MaximumOvers * 6) + " overs";
					if (Parent.IsSuperOver && Parent.InningStatistics[3] != null)
					{
						bowling = bowling + " (" + Parent.InningStatistics[3].Runs + " / " + Parent.InningStatistics[3].Wickets + " S/O)";
					}
					// Innings 0 performers: batsmen come from the top-row side and bowlers from
					// the other side, chosen and sorted as in the branch above.
					Team battingSquad = TeamManager.Instance.TeamList[team];
					Team bowlingSquad = TeamManager.Instance.TeamList[team2];
					int highest = int.MinValue;
					int lowest = int.MaxValue;
					try
					{
						for (int p = 0; p < Parent.Expected; p++)
						{
							if (Parent.InningStatistics[0].Batsman[battingSquad.Players[p]].Runs < lowest)
							{
								lowest = Parent.InningStatistics[0].Batsman[battingSquad.Players[p]].Runs;
							}
							if (Parent.InningStatistics[0].Batsman[battingSquad.Players[p]].Runs > highest)
							{
								highest = Parent.InningStatistics[0].Batsman[battingSquad.Players[p]].Runs;
							}
						}
					}
					catch (Exception)
					{
					}
					int cutoff = (lowest + highest) / 2 + 1;
					for (int p = 0; p < Parent.Expected; p++)
					{
						if (Parent.InningStatistics[0].Batsman[battingSquad.Players[p]].Runs > cutoff)
						{
							topBatsmen.Add(battingSquad.Players[p]);
						}
					}
					for (int first = 0; first < topBatsmen.Count; first++)
					{
						for (int second = first + 1; second < topBatsmen.Count; second++)
						{
							if (Parent.InningStatistics[0].Batsman[topBatsmen[second]].Runs > Parent.InningStatistics[0].Batsman[topBatsmen[first]].Runs)
							{
								string swap = topBatsmen[second];
								topBatsmen[second] = topBatsmen[first];
								topBatsmen[first] = swap;
							}
						}
					}
					for (int p = 0; p < Parent.Expected; p++)
					{
						if (Parent.InningStatistics[0].Bowler[bowlingSquad.Players[p]].Wickets > 0)
						{
							topBowlers.Add(bowlingSquad.Players[p]);
						}
					}
					for (int first = 0; first < topBowlers.Count; first++)
					{
						for (int second = first + 1; second < topBowlers.Count; second++)
						{
							if (Parent.InningStatistics[0].Bowler[topBowlers[second]].Wickets > Parent.InningStatistics[0].Bowler[topBowlers[first]].Wickets)
							{
								string swap = topBowlers[second];
								topBowlers[second] = topBowlers[first];
								topBowlers[first] = swap;
							}
							else if (Parent.InningStatistics[0].Bowler[topBowlers[second]].Wickets == Parent.InningStatistics[0].Bowler[topBowlers[first]].Wickets && Parent.InningStatistics[0].Bowler[topBowlers[second]].Runs < Parent.InningStatistics[0].Bowler[topBowlers[first]].Runs)
							{
								string swap = topBowlers[second];
								topBowlers[second] = topBowlers[first];
								topBowlers[first] = swap;
							}
						}
					}
					// The sides swap for innings 1, so the second-row side's batsmen and the
					// top-row side's bowlers fill the second pair of lists.
					battingSquad = TeamManager.Instance.TeamList[team2];
					bowlingSquad = TeamManager.Instance.TeamList[team];
					highest = int.MinValue;
					lowest = int.MaxValue;
					for (int p = 0; p < Parent.Expected; p++)
					{
						if (Parent.InningStatistics[1].Batsman[battingSquad.Players[p]].Runs < lowest)
						{
							lowest = Parent.InningStatistics[1].Batsman[battingSquad.Players[p]].Runs;
						}
						if (Parent.InningStatistics[1].Batsman[battingSquad.Players[p]].Runs > highest)
						{
							highest = Parent.InningStatistics[1].Batsman[battingSquad.Players[p]].Runs;
						}
					}
					cutoff = (lowest + highest) / 2 + 1;
					for (int p = 0; p < Parent.Expected; p++)
					{
						if (Parent.InningStatistics[1].Batsman[battingSquad.Players[p]].Runs > cutoff)
						{
							topBatsmen2.Add(battingSquad.Players[p]);
						}
					}
					for (int first = 0; first < topBatsmen2.Count; first++)
					{
						for (int second = first + 1; second < topBatsmen2.Count; second++)
						{
							if (Parent.InningStatistics[1].Batsman[topBatsmen2[second]].Runs > Parent.InningStatistics[1].Batsman[topBatsmen2[first]].Runs)
							{
								string swap = topBatsmen2[second];
								topBatsmen2[second] = topBatsmen2[first];
								topBatsmen2[first] = swap;
							}
						}
					}
					for (int p = 0; p < Parent.Expected; p++)
					{
						if (Parent.InningStatistics[1].Bowler[bowlingSquad.Players[p]].Wickets > 0)
						{
							topBowlers2.Add(bowlingSquad.Players[p]);
						}
					}
					for (int first = 0; first < topBowlers2.Count; first++)
					{
						for (int second = first + 1; second < topBowlers2.Count; second++)
						{
							if (Parent.InningStatistics[1].Bowler[topBowlers2[second]].Wickets > Parent.InningStatistics[1].Bowler[topBowlers2[first]].Wickets)
							{
								string swap = topBowlers2[second];
								topBowlers2[second] = topBowlers2[first];
								topBowlers2[first] = swap;
							}
							else if (Parent.InningStatistics[1].Bowler[topBowlers2[second]].Wickets == Parent.InningStatistics[1].Bowler[topBowlers2[first]].Wickets && Parent.InningStatistics[1].Bowler[topBowlers2[second]].Runs < Parent.InningStatistics[1].Bowler[topBowlers2[first]].Runs)
							{
								string swap = topBowlers2[second];
								topBowlers2[second] = topBowlers2[first];
								topBowlers2[first] = swap;
							}
						}
					}
				}
				// Rows in order: the top side's line in that team's C1 colour, then innings 0
				// batsmen and bowlers, then the second side's line in its own C1 colour.
				int top = 60;
				_option.Add(new MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UICore.BUTTON_HEIGHT, team + " " + batting, -1, true)
				{
					forceNoHighlight = true,
					overrideBackground = TeamManager.Instance.TeamList[team].C1.ToColor,
					overrideColor = System.Drawing.Color.White
				});
				top += UICore.BUTTON_HEIGHT + 5;
				// Up to three rows per list when InningNumber is 0, otherwise two. A row is added,
				// and top advances, only when the player has runs above 0 (or wickets above 0 for
				// bowlers).
				for (int index = 0; index < Math.Min((Parent.InningNumber != 0) ? 2 : 3, topBatsmen.Count); index++)
				{
					if (Parent.InningStatistics[0].Batsman[topBatsmen[index]].Runs > 0)
					{
						string notOut = "";
						// An empty HowOut marks the batsman not out and appends "*", giving for
						// example "52 (38)*".
						if (Parent.InningStatistics[0].Batsman[topBatsmen[index]].HowOut.Length == 0)
						{
							notOut = "*";
						}
						string figures = Parent.InningStatistics[0].Batsman[topBatsmen[index]].Runs.ToString() + " (" + Parent.InningStatistics[0].Batsman[topBatsmen[index]].Balls + ")" + notOut;
						_option.Add(new MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UICore.BUTTON_HEIGHT, Strings.Strip(topBatsmen[index]) + "||" + figures, -1, true)
						{
							forceNoHighlight = true,
							overrideColor = System.Drawing.Color.White
						});
						top += UICore.BUTTON_HEIGHT + 5;
					}
				}
				for (int index = 0; index < Math.Min((Parent.InningNumber != 0) ? 2 : 3, topBowlers.Count); index++)
				{
					if (Parent.InningStatistics[0].Bowler[topBowlers[index]].Wickets > 0)
					{
						// Bowler figures are wickets then runs conceded, such as "3 / 24".
						string figures = Parent.InningStatistics[0].Bowler[topBowlers[index]].Wickets.ToString() + " / " + Parent.InningStatistics[0].Bowler[topBowlers[index]].Runs;
						_option.Add(new MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UICore.BUTTON_HEIGHT, Strings.Strip(topBowlers[index]) + "||" + figures, -1, true)
						{
							forceNoHighlight = true,
							overrideColor = System.Drawing.Color.White
						});
						top += UICore.BUTTON_HEIGHT + 5;
					}
				}
				_option.Add(new MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UICore.BUTTON_HEIGHT, team2 + " " + bowling, -1, true)
				{
					forceNoHighlight = true,
					overrideBackground = TeamManager.Instance.TeamList[team2].C1.ToColor,
					overrideColor = System.Drawing.Color.White
				});
				top += UICore.BUTTON_HEIGHT + 5;
				// Innings 1 performer rows are added only once InningNumber is above 1. At 0 or 1,
				// the list ends at the second side's line.
				if (Parent.InningNumber <= 1)
				{
					return;
				}
				// InningNumber is at least 2 at this point, so each list here shows at most two
				// rows.
				for (int index = 0; index < Math.Min((Parent.InningNumber != 0) ? 2 : 3, topBatsmen2.Count); index++)
				{
					if (Parent.InningStatistics[1].Batsman[topBatsmen2[index]].Runs > 0)
					{
						string notOut = "";
						if (Parent.InningStatistics[1].Batsman[topBatsmen2[index]].HowOut.Length == 0)
						{
							notOut = "*";
						}
						string figures = Parent.InningStatistics[1].Batsman[topBatsmen2[index]].Runs.ToString() + " (" + Parent.InningStatistics[1].Batsman[topBatsmen2[index]].Balls + ")" + notOut;
						_option.Add(new MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UICore.BUTTON_HEIGHT, Strings.Strip(topBatsmen2[index]) + "||" + figures, -1, true)
						{
							forceNoHighlight = true,
							overrideColor = System.Drawing.Color.White
						});
						top += UICore.BUTTON_HEIGHT + 5;
					}
				}
				for (int index = 0; index < Math.Min((Parent.InningNumber != 0) ? 2 : 3, topBowlers2.Count); index++)
				{
					if (Parent.InningStatistics[1].Bowler[topBowlers2[index]].Wickets > 0)
					{
						string figures = Parent.InningStatistics[1].Bowler[topBowlers2[index]].Wickets.ToString() + " / " + Parent.InningStatistics[1].Bowler[topBowlers2[index]].Runs;
						_option.Add(new MenuOption(60, top, OpenGL.INNER_WIDTH - 60, top + UICore.BUTTON_HEIGHT, Strings.Strip(topBowlers2[index]) + "||" + figures, -1, true)
						{
							forceNoHighlight = true,
							overrideColor = System.Drawing.Color.White
						});
						top += UICore.BUTTON_HEIGHT + 5;
					}
				}
				return;
			}
			// Test layout: performer lists are built for innings 0 through min(InningNumber, 3),
			// at most four. Each innings uses its own Team1 as the batting side and Team2 as the
			// fielding side.
			List<List<string>> bestBatsmen = new List<List<string>>();
			List<List<string>> bestBowlers = new List<List<string>>();
			int testTop = 60;
			for (int inning = 0; inning <= Math.Min(Parent.InningNumber, 3); inning++)
			{
				bestBatsmen.Add(new List<string>());
				bestBowlers.Add(new List<string>());
				string battingName = Parent.InningStatistics[inning].Team1;
				string bowlingName = Parent.InningStatistics[inning].Team2;
				Team battingSquad = TeamManager.Instance.TeamList[battingName];
				Team bowlingSquad = TeamManager.Instance.TeamList[bowlingName];
				int highest = int.MinValue;
				int lowest = int.MaxValue;
				for (int p = 0; p < Parent.Expected; p++)
				{
					if (Parent.InningStatistics[inning].Batsman[battingSquad.Players[p]].Runs < lowest)
					{
						lowest = Parent.InningStatistics[inning].Batsman[battingSquad.Players[p]].Runs;
					}
					if (Parent.InningStatistics[inning].Batsman[battingSquad.Players[p]].Runs > highest)
					{
						highest = Parent.InningStatistics[inning].Batsman[battingSquad.Players[p]].Runs;
					}
				}
				int cutoff = (lowest + highest) / 2 + 1;
				for (int p = 0; p < Parent.Expected; p++)
				{
					if (Parent.InningStatistics[inning].Batsman[battingSquad.Players[p]].Runs > cutoff)
					{
						bestBatsmen[inning].Add(battingSquad.Players[p]);
					}
				}
				for (int first = 0; first < bestBatsmen[inning].Count; first++)
				{
					for (int second = first + 1; second < bestBatsmen[inning].Count; second++)
					{
						if (Parent.InningStatistics[inning].Batsman[bestBatsmen[inning][second]].Runs > Parent.InningStatistics[inning].Batsman[bestBatsmen[inning][first]].Runs)
						{
							string swap = bestBatsmen[inning][second];
							bestBatsmen[inning][second] = bestBatsmen[inning][first];
							bestBatsmen[inning][first] = swap;
						}
					}
				}
				for (int p = 0; p < Parent.Expected; p++)
				{
					// ContainsKey skips fielding players who have no Bowler entry for this
					// innings.
					if (Parent.InningStatistics[inning].Bowler.ContainsKey(bowlingSquad.Players[p]) && Parent.InningStatistics[inning].Bowler[bowlingSquad.Players[p]].Wickets > 0)
					{
						bestBowlers[inning].Add(bowlingSquad.Players[p]);
					}
				}
				for (int first = 0; first < bestBowlers[inning].Count; first++)
				{
					for (int second = first + 1; second < bestBowlers[inning].Count; second++)
					{
						// Pairs with a missing entry are left unswapped. Names only enter the list
						// after their entry was found.
						if (!Parent.InningStatistics[inning].Bowler.ContainsKey(bestBowlers[inning][second]) || !Parent.InningStatistics[inning].Bowler.ContainsKey(bestBowlers[inning][first]))
						{
							continue;
						}
						if (Parent.InningStatistics[inning].Bowler[bestBowlers[inning][second]].Wickets > Parent.InningStatistics[inning].Bowler[bestBowlers[inning][first]].Wickets)
						{
							string swap = bestBowlers[inning][second];
							bestBowlers[inning][second] = bestBowlers[inning][first];
							bestBowlers[inning][first] = swap;
						}
						else if (Parent.InningStatistics[inning].Bowler[bestBowlers[inning][second]].Wickets == Parent.InningStatistics[inning].Bowler[bestBowlers[inning][first]].Wickets && Parent.InningStatistics[inning].Bowler[bestBowlers[inning][second]].Runs < Parent.InningStatistics[inning].Bowler[bestBowlers[inning][first]].Runs)
						{
							string swap = bestBowlers[inning][second];
							bestBowlers[inning][second] = bestBowlers[inning][first];
							bestBowlers[inning][first] = swap;
						}
					}
				}
			}
			testTop = 60;
			for (int inning = 0; inning <= Math.Min(Parent.InningNumber, 3); inning++)
			{
				string score = Parent.InningStatistics[inning].Runs.ToString();
				// An earlier innings with fewer than ten wickets is marked as declared. For
				// example, with InningNumber 2, innings 0 at 7 wickets reads "312 / 7 (decl)",
				// while the current innings 2 reads "120 / 3". Innings 3 never gets the mark.
				score = ((Parent.InningStatistics[inning].Wickets < 10) ? (score + " / " + Parent.InningStatistics[inning].Wickets + ((Parent.InningStatistics[inning].Wickets < 10 && inning < Parent.InningNumber && inning < 3) ? " (decl)" : "")) : (score + " all out"));
				// Summary is passed -1 here rather than a ball count, unlike the limited-overs
				// rows. Each innings row is coloured with its batting side's C1.
				_option.Add(new MenuOption(60, testTop, OpenGL.INNER_WIDTH - 60, testTop + UICore.BUTTON_HEIGHT, Parent.InningStatistics[inning].Team1 + " " + score + " in " + Parent.InningStatistics[inning].Summary(-1) + " overs", -1, true)
				{
					forceNoHighlight = true,
					overrideBackground = TeamManager.Instance.TeamList[Parent.InningStatistics[inning].Team1].C1.ToColor,
					overrideColor = System.Drawing.Color.White
				});
				testTop += UICore.BUTTON_HEIGHT + 5;
				int firstRowTop = testTop;
				int columnWidth = (OpenGL.INNER_WIDTH - 140 - 50) / 2;
				int shown = 0;
				int index;
				// Three rows per list while InningNumber is below 3, and two once it reaches 3.
				for (index = 0; index < Math.Min((Parent.InningNumber < 3) ? 3 : 2, bestBatsmen[inning].Count); index++)
				{
					if (Parent.InningStatistics[inning].Batsman[bestBatsmen[inning][index]].Runs > 0)
					{
						string notOut = "";
						if (Parent.InningStatistics[inning].Batsman[bestBatsmen[inning][index]].HowOut.Length == 0)
						{
							notOut = "*";
						}
						string figures = Parent.InningStatistics[inning].Batsman[bestBatsmen[inning][index]].Runs.ToString() + " (" + Parent.InningStatistics[inning].Batsman[bestBatsmen[inning][index]].Balls + ")" + notOut;
						_option.Add(new MenuOption(60, testTop, OpenGL.INNER_WIDTH - 60, testTop + UICore.BUTTON_HEIGHT, Strings.Strip(bestBatsmen[inning][index]) + "||" + figures, -1, true)
						{
							forceNoHighlight = true,
							overrideColor = System.Drawing.Color.White
						});
						testTop += UICore.BUTTON_HEIGHT + 5;
						shown++;
					}
				}
				index = 0;
				while (index < Math.Min((Parent.InningNumber < 3) ? 3 : 2, bestBowlers[inning].Count))
				{
					if (Parent.InningStatistics[inning].Bowler[bestBowlers[inning][index]].Wickets > 0)
					{
						string figures = Parent.InningStatistics[inning].Bowler[bestBowlers[inning][index]].Wickets.ToString() + " / " + Parent.InningStatistics[inning].Bowler[bestBowlers[inning][index]].Runs;
						_option.Add(new MenuOption(60, testTop, OpenGL.INNER_WIDTH - 60, testTop + UICore.BUTTON_HEIGHT, Strings.Strip(bestBowlers[inning][index]) + "||" + figures, -1, true)
						{
							forceNoHighlight = true,
							overrideColor = System.Drawing.Color.White
						});
						testTop += UICore.BUTTON_HEIGHT + 5;
					}
					index++;
				}
			}
			// GetTestStatus supplies the closing line. A null or empty result becomes "Match
			// ongoing", drawn on a green background.
			string testStatus = Parent.GetTestStatus();
			if (string.IsNullOrEmpty(testStatus))
			{
				testStatus = "Match ongoing";
			}
			_option.Add(new MenuOption(60, testTop, OpenGL.INNER_WIDTH - 60, testTop + UICore.BUTTON_HEIGHT, testStatus, -1, true)
			{
				forceNoHighlight = true,
				overrideColor = System.Drawing.Color.White,
				overrideBackground = System.Drawing.Color.Green
			});
			testTop += UICore.BUTTON_HEIGHT + 5;
		}

		/// <summary>
		/// Marks the screen finished and makes later input passes force the left-button state. It
		/// is called by a click on the top row and by the header's Back action.
		/// </summary>
		public void Next()
		{
			finish = true;
			checkFinishTime = true;
		}

		/// <summary>
		/// Runs each frame. It builds the rows once, updates selection from pointer and keys,
		/// leaves when finish is set, and otherwise may end with the pointer box check.
		/// </summary>
		public override void ProcessInput(float ms)
		{
			// The first pass builds the rows, turns QuickSim off and resets QuickSimEnd to -1.
			if (firstRun)
			{
				firstRun = false;
				CreateMenu(false);
				Parent.QuickSim = false;
				Parent.QuickSimEnd = -1f;
			}
			// After Next, LeftButton is forced true on each pass, so the click check below fires
			// whenever an option is selected.
			if (checkFinishTime)
			{
				global::Utility.Input.SDL.LeftButton = true;
			}
			// Any of the three simulate flags finishes the screen without waiting for input.
			if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat || Parent.SimulateFromStart)
			{
				finish = true;
			}
			UpdateOptionIndex(null);
			UpdateOptionIndexByKey();
			if (SDL.LeftButton && _index != -1)
			{
				SDL.Clear(false, 300);
				// Only index 0, the top team row, reacts to a click; the other rows are display
				// only.
				switch (_index)
				{
				case 0:
					Next();
					break;
				}
			}
			if (finish)
			{
				SDL.Clear(false, 300);
				// Manual screens leave through ForceESC. Otherwise, the fade-out callback clears
				// QuickSim and QuickSimEnd again and switches to GameStateChooseBatsman(false).
				if (manual)
				{
					ForceESC(null);
					return;
				}
				ModalRenderFadeOut(delegate
				{
					GameState[] states = Parent.State.ToArray();
					bool hasMenu = false;
					for (int i = 1; i < states.Length; i++)
					{
						if (states[i].GetType().IsSubclassOf(typeof(GameStateMenu)))
						{
							hasMenu = true;
							break;
						}
					}
					Parent.QuickSim = false;
					Parent.QuickSimEnd = -1f;
					SwitchState(true, new GameStateChooseBatsman(false));
				}, null, false);
				return;
			}
			// Box check for screens built with done false: a 320 by 560 region centred on the
			// window, such as x 480 to 800 and y 80 to 640 on a 1280 by 720 window. powerStatus is
			// set to 5 first. ProcessESC then runs unless SDL.Delta is positive and both the drag
			// and mouse positions lie inside the box.
			if (!done)
			{
				int halfWidth = 160;
				int halfHeight = 280;
				int left = OpenGL.Width / 2 - halfWidth;
				_ = left + halfWidth * 2;
				int top = OpenGL.Height / 2 - halfHeight;
				_ = top + halfHeight * 2;
				global::Utility.Input.SDL.powerStatus = 5;
				if (!(SDL.Delta > 0f) || SDL.DragX < left || SDL.DragY < top || SDL.DragX > left + halfWidth * 2 || SDL.DragY > top + halfHeight * 2 || SDL.MouseX < left || SDL.MouseY < top || SDL.MouseX > left + halfWidth * 2 || SDL.MouseY > top + halfHeight * 2)
				{
					ProcessESC(false, null, null);
				}
			}
		}

		/// <summary>
		/// Draws nothing after fade-out. While a simulate flag is set, or the state from
		/// PeekIntoState is not of this type, non-manual screens show only the progress message.
		/// Otherwise it draws the background, header, rows, cursor, optional back control and
		/// fade-in.
		/// </summary>
		public override void ProcessVisual(float ms, float ms2)
		{
			if (fadedOut)
			{
				return;
			}
			if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat || Parent.SimulateFromStart)
			{
				if (!manual)
				{
					// The progress call's fourth argument is true when Parent.Index is -1 or
					// Parent has children, and QuickSim is off.
					UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim, false, false, true);
					return;
				}
			}
			if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateMatchState) && !manual)
			{
				UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim, false, false, true);
				return;
			}
			BackgroundManager.Instance.Draw(this, true);
			Font defaultFont = Theme.DefaultFont;
			Team team = TeamManager.Instance.TeamList[Parent.BattingTeam];
			Colour colour = new Colour(0.05f, 0.31f, 0.38f, 0.6f);
			System.Drawing.Size size = defaultFont.Measure(title);
			int height = defaultFont.Measure("P").Height;
			int lineHeight = height + 2;
			// The header's Back action calls Next, which leads to the same exit as clicking the
			// top row.
			UIHeaderManager.Instance.ShowHeader(title.ToUpper(), true, "Back", true, delegate
			{
				Next();
			}, null, false, null, GameState.AnimatingOut);
			RenderOptions(ms);
			RenderCursor();
			if (title.ToLower().IndexOf("break") == -1)
			{
				RenderBack(ms);
			}
			ProcessFadeIn();
		}
	}
}
