/*
 * Shows the progress screen while a match, and any child matches held in Parent.Child, are
 * simulated. ProcessInput turns option ids into quick-simulation targets on Parent (QuickSim,
 * QuickSimEnd, QuickSimInn) or into live-action and menu requests. ProcessVisual averages progress
 * over the parent and its children, shows it as a footer percentage and draws one score row per
 * match from GenerateText. _option is rebuilt by CreateMenu in ProcessInput and by CreateMenu2 in
 * ProcessVisual, so which buttons appear depends on which method ran last. Show renders a single
 * frame inside its own 2D setup.
 */
#define __UNIFIED__
#define __ANDROID__

using System;
using System.Collections.Generic;
using Android.Content;
using Android.App;
using OpenTK.Graphics.ES11;
using Utility;
using Utility.Graphics;
using Utility.Input;
using Cricket.Main.UI;
using Resources.Fonts;
using Cricket.Main.GameObject;
using System.Drawing;

namespace Cricket.Main
{
	[Serializable()]
	public class GameStateSimulate : GameState
	{
		float ticks = 0;

		/// <summary>
		/// startIdx is a scroll offset moved by the up (104) and down (105) arrows and kept between
		/// 0 and count - maxCount.
		/// </summary>
		int startIdx = 0;
		int count = 0;
		int maxCount = 0;

		MenuTrackBar bar = null;

		/// <summary>
		/// Set by option 5; ProcessInput then waits until the top state is GameStateChooseDelivery
		/// before turning simulation off, so the switch to live play happens at a delivery.
		/// </summary>
		bool markForLive = false;

		public bool skipped = false;

		/// <summary>
		/// Frame-time accumulator for the dots animation: every 25 units adds a dot, giving "",
		/// ".", "..", "..." and then back to "".
		/// </summary>
		public float totalMs = 0;

		/// <summary>
		/// Draws one frame with SwipedIn cleared, pumping UI events between Init2D and Stop2D.
		/// </summary>
		public override void Show(bool ignore = false, Action callback = null)
		{
			OpenGL.Init2D(true);
			SwipedIn = false;
			Render(1);
			UICore.DoEvents();
			OpenGL.Stop2D();
		}
		int iIdx = -1;

		/// <summary>
		/// Holds the up and down arrow buttons (ids 104 and 105) built by CreateMenu at the right
		/// edge.
		/// </summary>
		List<MenuOption> option2 = new List<MenuOption>();

		public bool faded = true;

		/// <summary>
		/// Passed to UpdateOptionIndex instead of the default list when Parent.ManagementSim is
		/// set.
		/// </summary>
		public List<MenuOption> mOption = new List<MenuOption>();

		private List<TimeSpan> spans = new List<TimeSpan>();

		public string dots = "";

		/// <summary>
		/// firstRun makes the first ProcessInput call record the inning and build the menu.
		/// </summary>
		public GameStateSimulate() : base()
		{
			firstRun = true;
		}

		/// <summary>
		/// Builds bottom-centred 30-pixel image buttons spaced 35 apart; for two buttons width =
		/// (35 + 30) / 2 = 32, so the first spans W/2-32..W/2-2 and, after width -= 35, the second
		/// spans W/2+3..W/2+33.
		/// </summary>
		public void CreateMenu2()
		{
			_option = new List<MenuOption>();

			// Career matches offer live action (id 5) only when WasSelected is set; otherwise only
			// the menu button (id 2) is shown.
			if (Parent.IsCareer)
			{
				if (Parent.WasSelected)
				{
					int cnt = 2;
					int width = (35 * (cnt - 1) + 30) / 2;
					_option.Add(new MenuOptionImageOver(OpenGL.INNER_WIDTH / 2 - width, OpenGL.INNER_HEIGHT - 35, OpenGL.INNER_WIDTH / 2 - width + 30, OpenGL.INNER_HEIGHT - 5, 5, Parent.SimulateFromStart, "gui", "gui", "action", "Live action"));
					width -= 35;
					_option.Add(new MenuOptionImageOver(OpenGL.INNER_WIDTH / 2 - width, OpenGL.INNER_HEIGHT - 35, OpenGL.INNER_WIDTH / 2 - width + 30, OpenGL.INNER_HEIGHT - 5, 2, Parent.SimulateFromStart, "gui", "gui", "menu", "Go to menu"));
				}
				else
				{
					int cnt = 1;
					int width = (35 * (cnt - 1) + 30) / 2;
					_option.Add(new MenuOptionImageOver(OpenGL.INNER_WIDTH / 2 - width, OpenGL.INNER_HEIGHT - 35, OpenGL.INNER_WIDTH / 2 - width + 30, OpenGL.INNER_HEIGHT - 5, 2, Parent.SimulateFromStart, "gui", "gui", "menu", "Go to menu"));
				}
			}
			else
			{
				// QuickSimEnd is 1000 or more after option 0 (overs + 1001) and after
				// SimulateFromStart (overs + 10000), so in those cases only the menu button is
				// offered.
				if (Parent.QuickSimEnd < 1000)
				{
					int cnt = 2;
					int width = (35 * (cnt - 1) + 30) / 2;
					_option.Add(new MenuOptionImageOver(OpenGL.INNER_WIDTH / 2 - width, OpenGL.INNER_HEIGHT - 35, OpenGL.INNER_WIDTH / 2 - width + 30, OpenGL.INNER_HEIGHT - 5, 5, Parent.SimulateFromStart, "gui", "gui", "action", "Play game"));
					width -= 35;
					_option.Add(new MenuOptionImageOver(OpenGL.INNER_WIDTH / 2 - width, OpenGL.INNER_HEIGHT - 35, OpenGL.INNER_WIDTH / 2 - width + 30, OpenGL.INNER_HEIGHT - 5, 2, Parent.SimulateFromStart, "gui", "gui", "menu", "Go to menu"));
				}
				else
				{
					// A single button is centred by offsetting half its 30-pixel width.
					int width = 15;
					_option.Add(new MenuOptionImageOver(OpenGL.INNER_WIDTH / 2 - width, OpenGL.INNER_HEIGHT - 35, OpenGL.INNER_WIDTH / 2 - width + 30, OpenGL.INNER_HEIGHT - 5, 2, Parent.SimulateFromStart, "gui", "gui", "menu", "Go to menu"));
				}
			}
		}

		/// <summary>
		/// Builds at most one text button (id 101) and the scroll arrows; the button is skipped
		/// when child matches exist or the simulation runs from the start.
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<MenuOption>();

			int cnt = 2;
			int l = 100;
			// Left x of the centred 100-pixel-wide button.
			int width = (OpenGL.INNER_WIDTH / 2 - l / 2);
			int height = (35 * (cnt - 1) + 30) / 2;

			bool free = Parent.QuickSim;
			bool game = Parent.SimulateFromStart;

			if (Parent.IsCareer)
			{
				if (Parent.WasSelected && !Parent.SimulateFromStart && Parent.Child.Count == 0)
					_option.Add(new MenuOption(width, OpenGL.INNER_HEIGHT - 30 - Theme.SmallBottomBorder, width + 100, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder, "Live Action", 101));
			}
			else
			{
				if (!Parent.SimulateFromStart && Parent.Child.Count == 0)
					_option.Add(new MenuOption(width, OpenGL.INNER_HEIGHT - 30 - Theme.SmallBottomBorder, width + 100, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder, free ? "Stop" : "Sim All", 101, game));
			}

			option2 = new List<MenuOption>();

			option2.Add(new MenuOptionImage(OpenGL.INNER_WIDTH - 10 - 25, 60, OpenGL.INNER_WIDTH - 10, 85, 104, false, "gui", "gui", "up"));
			option2.Add(new MenuOptionImage(OpenGL.INNER_WIDTH - 10 - 25, OpenGL.INNER_HEIGHT - 80, OpenGL.INNER_WIDTH - 10, OpenGL.INNER_HEIGHT - 55, 105, false, "gui", "gui", "down"));
		}

		public override void ProcessInput(float ms)
		{
			// Leaves without acting until the current inning index points at a non-null statistics
			// entry.
			if (Parent == null || Parent.InningNumber == -1 || Parent.InningStatistics == null || Parent.InningNumber > Parent.InningStatistics.Length - 1 || Parent.InningStatistics[Parent.InningNumber] == null)
				return;

			if (markForLive)
			{
				// The deferred live switch completes only once a delivery-choice state is on top.
				if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() == typeof(GameStateChooseDelivery))
				{
					OptionsManager.Instance.Simulate = false;
					if (Parent.IsCareer)
						Parent.liveAction = true;
					Parent.QuickSim = false;
					return;
				}
			}

			if (Parent.InningNumber < Parent.InningStatistics.Length)
				Parent.InningStatistics[Parent.InningNumber].Simulated = true;

			// Running from the start sets the target far past any inning's over count, so
			// simulation continues until the innings limit in QuickSimInn (3 for Test, otherwise
			// 1).
			if (Parent.SimulateFromStart)
			{
				if (Parent.InningNumber < Parent.InningStatistics.Length)
				{
					Parent.QuickSim = true;
					Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 10000;
					Parent.QuickSimInn = Parent.Mode == GameInstance.GameMode.Test ? 3 : 1;
					Parent.LastSimTime = TimeManager.Instance.Time(Parent);
					Parent.LastSimOver = (int)Parent.InningStatistics[Parent.InningNumber].Over.Count;
					OptionsManager.Instance.Simulate = false;
				}
			}

			// Once the quick simulation has ended, the menu is rebuilt so the "Stop" label no
			// longer shows.
			if (_option != null && _option.Count > 0 && _option[_option.Count - 1].Text != null && _option[_option.Count - 1].Text.CompareTo("Stop") == 0)
			{
				if (!Parent.QuickSim)
					CreateMenu();
			}

			// With more than two options, every option but the last is disabled while a play or
			// simulation is running, and all are enabled otherwise.
			if (_option != null && _option.Count > 2)
			{
				if (_option != null && _option.Count > 0 && (OptionsManager.Instance.Play || Parent.QuickSim || Parent.SimulateFromStart))
				{
					for (int i = 0; i < _option.Count - 1; i++)
						_option[i].Disabled = true;
				}
				else
				{
					for (int i = 0; i < _option.Count; i++)
						_option[i].Disabled = false;
				}
			}

			if (firstRun)
			{
				if (GameInstance.VERBOSE)
					GameInstance.NOPLn(Parent.QuickSim.ToString() + " : " + Parent.QuickSimInn.ToString());
				iIdx = Parent.InningNumber;
				CreateMenu();
				firstRun = false;
			}

			// The index is reset each frame so that no option is acted on when nothing is hit.
			_index = -1;

			if (!Parent.ManagementSim)
				UpdateOptionIndex(null);
			else
				UpdateOptionIndex(mOption);

			// Input is cleared before dispatching so the press is handled once.
			if (SDL.LeftButton && _index != -1)
			{
				SDL.Clear(false);
				switch (_index)
				{

				// Options 0, 1, 99 and 100 set a target over count (current overs + 1001, 1, 5 or
				// 10) with no innings limit (-1), clear SimulateFromStart and rebuild the menu.
				case 0:
					Parent.UsedSim = true;
					Parent.QuickSim = true;
					Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 10 + 991;
					OptionsManager.Instance.Simulate = false;
					Parent.QuickSimInn = -1;
					Parent.SimulateFromStart = false;
					CreateMenu();
					break;
				case 1:
					Parent.UsedSim = true;
					Parent.QuickSim = true;
					Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 1;
					OptionsManager.Instance.Simulate = false;
					Parent.QuickSimInn = -1;
					Parent.SimulateFromStart = false;
					CreateMenu();
					break;
				case 2:
					ModalRenderFadeOut(new Action(() => { Parent.AddState(new GameStateGameMenu(), false); }), null);
					break;
				case 5:
					markForLive = true;
					break;
				case 99:
					Parent.UsedSim = true;
					Parent.QuickSim = true;
					Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 5;
					OptionsManager.Instance.Simulate = false;
					Parent.QuickSimInn = -1;
					Parent.SimulateFromStart = false;
					CreateMenu();
					break;
				case 100:
					Parent.UsedSim = true;
					Parent.QuickSim = true;
					Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 10;
					OptionsManager.Instance.Simulate = false;
					Parent.QuickSimInn = -1;
					Parent.SimulateFromStart = false;
					CreateMenu();
					break;
				// In career mode the button asks for live action; otherwise it requests a stop at
				// the next point and ends the from-start run.
				case 101:
					if (Parent.IsCareer)
					{
						Parent.liveAction = true;
					}
					else
					{
						GameInstance.StopNext = true;
						Parent.UsedSim = true;
						Parent.SimulateFromStart = false;
					}
					break;
				case 104:
					if (startIdx > 0)
						startIdx--;
					break;
				case 105:
					if (startIdx < count - maxCount)
						startIdx++;
					break;
				// Simulates one more ball: with 12 completed overs and 2 valid balls in the
				// current over, the target is 12 + 3/6 = 12.5.
				case 1000:
					Parent.UsedSim = true;
					Parent.QuickSim = true;
					Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + (Parent.InningStatistics[Parent.InningNumber].CurrentOver.ValidBalls + 1) / 6f;
					OptionsManager.Instance.Simulate = false;
					Parent.QuickSimInn = -1;
					break;
				// Options 1001, 1002 and 9999 set targets like 1, 99 and 100 but leave
				// SimulateFromStart and the menu untouched.
				case 1001:
					Parent.UsedSim = true;
					Parent.QuickSim = true;
					Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 1;
					OptionsManager.Instance.Simulate = false;
					Parent.QuickSimInn = -1;
					break;
				case 1002:
					Parent.UsedSim = true;
					Parent.QuickSim = true;
					Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 5;
					OptionsManager.Instance.Simulate = false;
					Parent.QuickSimInn = -1;
					break;
				case 9999:
					Parent.UsedSim = true;
					Parent.QuickSim = true;
					Parent.QuickSimEnd = Parent.InningStatistics[Parent.InningNumber].Over.Count + 10;
					OptionsManager.Instance.Simulate = false;
					Parent.QuickSimInn = -1;
					break;
				case 10030:
					Parent.ManagementSim = false;
					break;
				}
			}
		}

		public void Render(float ms)
		{
			ProcessVisual(ms, 0);
		}

		/// <summary>
		/// Returns "left scores|T1 vs T2|right scores", or "" when statistics are missing, when the
		/// top state is the tournament view or end of match, or when any exception is thrown; the
		/// _index argument is overwritten and not read.
		/// </summary>
		public string GenerateText(GameInstance Parent, int _index)
		{
			try
			{
				// Team abbreviations are taken from the first inning, which must exist.
				if (Parent.InningStatistics == null || Parent.InningStatistics.Length == 0 || Parent.InningStatistics[0] == null)
					return "";

				if (Parent.State.Count == 0 || Parent.PeekIntoState.GetType() == typeof(GameStateTournamentView) || Parent.PeekIntoState.GetType() == typeof(GameStateEndOfMatch))
					return "";

				String Team1 = TeamManager.Instance.TeamList[Parent.InningStatistics[0].Team1].Abbrev;
				String Team2 = TeamManager.Instance.TeamList[Parent.InningStatistics[0].Team2].Abbrev;

				String t1 = Team1;
				String t2 = Team2;

				String t1Result = "";
				String t2Result = "";

				if (Parent.Parent != null)
				{
					// With a parent instance, a stored child result containing the batting team is
					// preferred over live statistics.
					_index = -1;
					for (int i = 0; i < Parent.Parent.ChildResult.Count; i++)
					{
						if (Parent.Parent.ChildResult[i].IndexOf(Parent.BattingTeam) != -1)
						{
							_index = i;
							break;
						}
					}

					if (_index != -1)
					{
						// Each '|' piece corresponds to an inning index and is appended whole to
						// whichever side matches that inning's Team1.
						String[] bits = Parent.Parent.ChildResult[_index].Split('|');
						for (int i = 0; i < bits.Length; i++)
						{
							// Pieces beyond the inning array or for null innings are skipped.
							if (i > Parent.InningStatistics.Length - 1 || Parent.InningStatistics[i] == null)
								continue;

							String team = bits[i].Split(':')[0];
							String score = bits[i].Split(':')[1];

							if (Parent.InningStatistics[i].Team1 == team)
								t1Result += (t1Result.Length > 0 ? " & " : "") + bits[i];
							else
								t2Result += (t2Result.Length > 0 ? " & " : "") + bits[i];
						}
					}
					else
					{
						// Builds scores from live statistics, omitting wickets at ten: innings of
						// 245 for 7 by A and 180 all out by B give "245/7|A vs B|180", and extra
						// innings are joined with " & ".
						for (int i = 0; i <= Parent.InningNumber; i++)
						{
							if (i > Parent.InningStatistics.Length - 1 || Parent.InningStatistics[i] == null)
								continue;

							if (TeamManager.Instance.TeamList[Parent.InningStatistics[i].Team1].Abbrev == t1)
								t1Result += (t1Result.Length > 0 ? " & " : "") + (Parent.InningStatistics[i].Runs.ToString()) + (Parent.InningStatistics[i].Wickets < 10 ? ("/" + Parent.InningStatistics[i].Wickets.ToString()) : "");
							else
								t2Result += (t2Result.Length > 0 ? " & " : "") + (Parent.InningStatistics[i].Runs.ToString()) + (Parent.InningStatistics[i].Wickets < 10 ? ("/" + Parent.InningStatistics[i].Wickets.ToString()) : "");
						}
					}
				}
				else
				{
					for (int i = 0; i <= Parent.InningNumber; i++)
					{
						if (i > Parent.InningStatistics.Length - 1 || Parent.InningStatistics[i] == null)
							continue;

						if (TeamManager.Instance.TeamList[Parent.InningStatistics[i].Team1].Abbrev == t1)
							t1Result += (t1Result.Length > 0 ? " & " : "") + (Parent.InningStatistics[i].Runs.ToString()) + (Parent.InningStatistics[i].Wickets < 10 ? ("/" + Parent.InningStatistics[i].Wickets.ToString()) : "");
						else
							t2Result += (t2Result.Length > 0 ? " & " : "") + (Parent.InningStatistics[i].Runs.ToString()) + (Parent.InningStatistics[i].Wickets < 10 ? ("/" + Parent.InningStatistics[i].Wickets.ToString()) : "");
					}
				}

				return t1Result + "|" + t1 + " vs " + t2 + "|" + t2Result;
			}
			catch (Exception ex)
			{
				GameInstance.NOPLn(ex.Message);
				return "";
			}
		}
		/// <summary>
		/// Moment from which the time estimate is measured; it is reset whenever progress is still
		/// near zero.
		/// </summary>
		public static DateTime start = DateTime.Now;

		public override void ProcessVisual(float ms, float ms2)
		{
			// Until the parent has a valid inning and its Index is -1, only a progress placeholder
			// is shown.
			if (Parent == null || Parent.Index != -1 || !Parent.IsInningValid(Parent.InningNumber))
			{
				UICore.ShowProgress(0, 0, "Doing some plumbing", true, false, false, true);
				return;
			}

			totalMs += ms;
			if (totalMs > 25)
			{
				totalMs -= 25;
				dots += ".";
				if (dots.Length > 3)
					dots = "";
			}

			iIdx = Parent.InningNumber;

			skipped = false;

			string footerText = "";

			BackgroundManager.Instance.Draw(this, true);

			// The menu is rebuilt when it is missing or holds more than two entries.
			if (_option == null || _option.Count > 2)
				CreateMenu2();

			float perc = 0;

			if (Parent.InningStatistics != null)
			{
				if (Parent.Mode == GameInstance.GameMode.Test)
				{
					// Test progress counts 90 overs a day: day 2, over 45 of a 5-day match gives
					// (90 + 45) / 450 = 0.3.
					perc = (float)((Parent.Day - 1) * 90 + Math.Min(Parent.Over, 90)) / (float)(Parent.MaxDays * 90);
				}
				else
				{
					if (Parent.InningNumber > -1)
					{
						// The in-progress over is briefly added to Over so CountValidBalls
						// includes it; it is removed again below, and skipping the removal would
						// count it twice later.
						if (Parent.InningStatistics[Parent.InningNumber] != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver != null)
							Parent.InningStatistics[Parent.InningNumber].Over.Add(Parent.InningStatistics[Parent.InningNumber].CurrentOver);

						// Limited overs progress counts balls across two innings: 20 overs, second
						// inning, 30 balls gives (120 + 30) / 240 = 0.625.
						if (Parent.InningNumber < Parent.InningStatistics.Length)
							perc = Parent.InningStatistics[Parent.InningNumber] == null ? 1 : (float)((float)Parent.InningNumber * Parent.OldMaximumOvers * 6 + Parent.InningStatistics[Parent.InningNumber].CountValidBalls) / (float)(Parent.OldMaximumOvers * 2 * 6);
						else
							perc = Parent.InningStatistics[Parent.InningStatistics.Length - 1] == null ? 1 : (float)((float)(Parent.InningStatistics.Length - 1) * Parent.OldMaximumOvers * 6 + Parent.InningStatistics[Parent.InningStatistics.Length - 1].CountValidBalls) / (float)(Parent.OldMaximumOvers * 2 * 6);

						if (Parent.InningStatistics[Parent.InningNumber] != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver != null)
							Parent.InningStatistics[Parent.InningNumber].Over.Remove(Parent.InningStatistics[Parent.InningNumber].CurrentOver);
					}
				}
			}

			// Starts at 1 for the parent so the total becomes an average; it shadows the field.
			int count = 1;

			for (int i = 0; i < Parent.Child.Count; i++)
			{
				GameInstance child = ((GameInstance)Parent.Child[i]);

				// Children only count toward the average when their current inning exists; their
				// balls come from Balls rather than CountValidBalls.
				if (child.InningStatistics != null && child.InningNumber >= 0 && child.InningNumber < child.InningStatistics.Length && child.InningStatistics[child.InningNumber] != null)
				{
					if (child.Mode == GameInstance.GameMode.Test)
					{
						perc += (float)((child.Day - 1) * 90 + Math.Min(child.Over, 90)) / (float)(child.MaxDays * 90);
						count++;
					}
					else
					{
						if (child.InningNumber < child.InningStatistics.Length)
						{
							perc += (child.InningNumber * child.OldMaximumOvers * 6 + child.InningStatistics[child.InningNumber].Balls) / (float)(child.OldMaximumOvers * 2 * 6);
							count++;
						}
						else
						{
							perc += ((child.InningStatistics.Length - 1) * child.OldMaximumOvers * 6 + child.InningStatistics[child.InningStatistics.Length - 1].Balls) / (float)(child.OldMaximumOvers * 2 * 6);
							count++;
						}
					}
				}
			}
			perc /= count;

			// Near-zero progress restarts the timer so the estimate measures only active
			// simulation.
			if (perc < 0.00001f)
			{
				start = DateTime.Now;
			}

			if (perc > 1)
				perc = 1;
			if (perc < 0)
				perc = 0;

			String text = GenerateText(Parent, 1);
			// No score text while progress exists means the match has finished, so it is shown as
			// complete.
			if ((text == null || text.Length == 0) && perc > 0)
			{
				perc = 1;
				text = "Complete!";
			}
			// Runs up to a game or from the start show only the "Running simulations" footer and
			// no score rows.
			if (Parent.SimulateUntilGame || Parent.SimulateFromStart)
				perc = 0;

			String t = "Simulation in progress";

			global::Resources.Fonts.Font font = Theme.DefaultFont;
			System.Drawing.Size sz = font.Measure(t);
			int height = 50;

			OpenGL.SetColour(Color.White);

			if (perc > 0)
			{
				t = ((int)(perc * 100)).ToString() + "%";
				UICore._ShowFooter(t);
			}
			else
			{
				UICore._ShowFooter("Running simulations");
			}

			float toGo = (1 - perc);
			// Elapsed seconds divided by progress times the remaining fraction: 30 s at 0.25 gives
			// 90.
			int millisToGo = (int)((DateTime.Now.Subtract(start)).TotalSeconds / perc * toGo);

			int offset = 0;
			int height1 = 0;

			if (perc > 0)
			{
				// Score rows are drawn for non-career matches, or for career matches outside the
				// run-to-game and from-start modes.
				if (!Parent.IsCareer || ((!Parent.SimulateUntilGame && !Parent.SimulateFromStart)))
				{
					if (text != null && text.Length > 0)
					{
						OpenGL.SetColour(Color.Black);
						OpenGL.RenderPolygon(new float[,] { { 0, 0 }, { OpenGL.INNER_WIDTH, 0 }, { OpenGL.INNER_WIDTH, UIHeader.HEADER_HEIGHT }, { 0, UIHeader.HEADER_HEIGHT } });

						OpenGL.SetColour(Color.White);

						String[] bits = text.Split('|');
						if (bits.Length > 1)
						{
							// The full text sets the row height; the three parts are drawn left,
							// right and centred.
							sz = Theme.HeaderFont.Measure(text);
							Theme.HeaderFont.Render(10, UIHeader.HEADER_HEIGHT / 2 + sz.Height / 2, bits[0]);
							Theme.HeaderFont.Render(OpenGL.INNER_WIDTH - 10 - Theme.HeaderFont.Measure(bits[2]).Width, UIHeader.HEADER_HEIGHT / 2 + sz.Height / 2, bits[2]);
							Theme.HeaderFont.Render(OpenGL.INNER_WIDTH / 2 - Theme.HeaderFont.Measure(bits[1]).Width / 2, UIHeader.HEADER_HEIGHT / 2 + sz.Height / 2, bits[1]);
						}
						else
						{
							Theme.HeaderFont.Render(OpenGL.INNER_WIDTH / 2 - Theme.HeaderFont.Measure(text).Width / 2, UIHeader.HEADER_HEIGHT / 2 + sz.Height / 2, text);
						}
					}
					else
					{
						// Without parent text the view moves up 40 so the first child row takes
						// the top slot; offset tracks the total translation.
						GL.Translate(0, -40, 0);
						offset -= 40;
					}

					int start;

					// Each child row moves down 40, or jumps below any option whose vertical range
					// covers the row, to Y2 + 10, and the option scan starts again.
					for (int i = 0; i < Parent.Child.Count; i++)
					{
						bool found = false;

						start = offset;

						for (int j = 0; j < _option.Count; j++)
						{
							if (offset + 40 >= _option[j].Y1 && offset + 40 <= _option[j].Y2)
							{
								found = true;
								offset = _option[j].Y2 + 10;
								j = 0;
							}
						}

						if (!found)
						{
							GL.Translate(0, 40, 0);
							offset += 40;
						}
						else
						{
							GL.Translate(0, offset - start, 0);
						}

						text = GenerateText(((GameInstance)Parent.Child[i]), i + 2);

						OpenGL.SetColour(Color.Black);
						OpenGL.RenderPolygon(new float[,] { { 0, 0 }, { OpenGL.INNER_WIDTH, 0 }, { OpenGL.INNER_WIDTH, UIHeader.HEADER_HEIGHT }, { 0, UIHeader.HEADER_HEIGHT } });

						String[] bits = text.Split('|');
						if (bits.Length > 1)
						{
							sz = Theme.HeaderFont.Measure(text);
							Theme.HeaderFont.Render(10, UIHeader.HEADER_HEIGHT / 2 + sz.Height / 2, bits[0]);
							Theme.HeaderFont.Render(OpenGL.INNER_WIDTH - 10 - Theme.HeaderFont.Measure(bits[2]).Width, UIHeader.HEADER_HEIGHT / 2 + sz.Height / 2, bits[2]);
							Theme.HeaderFont.Render(OpenGL.INNER_WIDTH / 2 - Theme.HeaderFont.Measure(bits[1]).Width / 2, UIHeader.HEADER_HEIGHT / 2 + sz.Height / 2, bits[1]);
						}
						else
						{
							Theme.HeaderFont.Render(OpenGL.INNER_WIDTH / 2 - Theme.HeaderFont.Measure(text).Width / 2, UIHeader.HEADER_HEIGHT / 2 + sz.Height / 2, text);
						}
					}

					// Undoes the accumulated translation so later drawing starts from the original
					// origin.
					GL.Translate(0, -offset, 0);
				}
			}

			// The cursor is drawn last so it stays on top.
			RenderCursor();
		}
	}
}
