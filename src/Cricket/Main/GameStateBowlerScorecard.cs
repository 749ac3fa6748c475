/*
 * Draws a bowling scorecard for one innings of the match held by Parent: a table of bowlers with
 * their figures, a fall-of-wickets strip, and footer boxes for overs, score and extras.
 * ProcessInput picks the innings to show (iIdx). It starts at the latest innings that has
 * statistics and moves back or forward when the two arrow buttons built by CreateMenu are clicked.
 * ESC either leaves for a bowler choice screen or pops back to what is open. ProcessVisual reads
 * iIdx every frame and, while drawing, briefly adds the over in progress to the innings and bowler
 * over lists, removing it again before it finishes. Show runs the same drawing inside a modal that
 * closes on a click or after 15 seconds.
 */
using System;

using System.CodeDom.Compiler;


using System.Collections.Generic;




using System.Drawing;




using System.Runtime.CompilerServices;

using System.Runtime.Versioning;




using OpenTK.Graphics.ES11;

using Cricket.Main.GameObject;

using Utility.Graphics;

using Utility.Input;

using Cricket.Main.UI;

using Resources.Fonts;


using CricketHeroesAndroid;

namespace Cricket.Main
{
	/// <summary>
	/// A GameStateMenu whose two options, index 0 and 1, are the previous and next innings arrows.
	/// </summary>
	[Serializable]
	public class GameStateBowlerScorecard : GameStateMenu
	{
		/// <summary>
		/// When true, ESC pops this state and pushes a new bowler choice screen, unless an
		/// end-of-match or match state screen is on the stack.
		/// </summary>
		private bool choose;

		/// <summary>
		/// Index into Parent.InningStatistics of the innings shown. It is -1 until the first
		/// ProcessInput, and while it stays -1 ProcessVisual draws only the background.
		/// </summary>
		private int iIdx = -1;

		/// <summary>
		/// Allows ProcessVisual to call Recalculate on bowler figures before reading them.
		/// </summary>
		public bool calc = true;

		/// <summary>
		/// CreateMenu adds the innings arrows only when this is true.
		/// </summary>
		public bool ingame;

		/// <summary>
		/// Set by Show. While true, ProcessVisual skips the swipe-in paths and the fade-in, and
		/// only marks the first render as done.
		/// </summary>
		public bool modal;

		/// <summary>
		/// Also set by Show; together with fadedIn it selects the swipe-in animation when modal is
		/// false.
		/// </summary>
		public bool isModal;

		public bool running = true;

		/// <summary>
		/// Taken when the object is built, not when Show is called, so the 15-second modal timeout
		/// counts from construction.
		/// </summary>
		public DateTime time = DateTime.Now;

		/// <summary>
		/// c fills choose and i fills ingame. firstRun makes the next ProcessInput pick the latest
		/// innings and build the menu.
		/// </summary>
		public GameStateBowlerScorecard(bool c, bool calc = true, bool i = false)
		{
			this.allowInHeader = true;
			this.enterAnimate = false;
			this.shouldAnimate = false;
			this.firstRun = true;
			this.choose = c;
			this.ingame = i;
			this.calc = calc;
		}

		public void Show()
		{
			// A quick simulation shows no scorecard.
			if (this.Parent.QuickSim)
			{
				return;
			}

			this.isModal = true;
			this.modal = true;

			bool first = true;

			SDL.Clear(false, 300);

			// Running input once picks iIdx and builds the menu before the first frame. Without
			// it, the modal would draw only the background, because ProcessVisual stops while iIdx
			// is -1.
			if (this.firstRun)
			{
				this.ProcessInput(2f);
			}

			OpenGL.state = null;

			// Declared before assignment so the delegate can capture the handle and remove its own
			// modal.
			Action modal = null;
			modal = Game.AddModal(delegate
			{
				OpenGL.Init2D(true, -1, -1);
				OpenGL.SetColour(Color.White, false);
				OpenGL.Clear();

				ProcessVisual(2f, 2f);
				// first is captured by the delegate, so the alarm plays on the first frame only,
				// and not at all when the volume is 0.01 or less.
				if (first)
				{
					if (OptionsManager.Instance.SoundVolume > 0.01)
					{
						GameEngine.Resources.Sound.SoundManager.Instance.PlaySound("sounds" + Game.PATH_SEPARATOR + "alarm.ogg", OptionsManager.Instance.SoundVolume, false);
					}
					first = false;
				}
				
				SDL.Update();
				OpenGL.Update();
				OpenGL.Stop2D();

				// Whole seconds since time. For example, 15.7 s truncates to 15, which closes the
				// modal.
				long runTime = (long)DateTime.Now.Subtract(time).TotalSeconds;
				if (SDL.LeftButton || (runTime >= 15))
				{
					// The modal is removed from within the callback passed to ShowAds rather than
					// directly.
					MainActivity.Instance.ShowAds(
						() =>
						{
							Game.RemoveModal(modal);
						}, 
						12, true);
				}

			}, false);
		}

		/// <summary>
		/// Rebuilds the option list from scratch. lastInning is the highest innings index that is
		/// in range and not null, stepping back but never below 0. For example, InningNumber 4 with
		/// four entries becomes 3, then 2 if entry 3 is null. Split matches cap it at 1.
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
			int lastInning = Parent.InningNumber;
			while (lastInning >= Parent.InningStatistics.Length)
			{
				lastInning--;
			}
			while (lastInning > 0 && Parent.InningStatistics[lastInning] == null)
			{
				lastInning--;
			}
			if (Parent.IsSplit && Parent.SplitCount > 0)
			{
				lastInning = 1;
			}
			string team2Name = ((this.iIdx != -1) ? Parent.InningStatistics[iIdx].Team2 : null);

			this._option = new List<MenuOption>();
			// The button's flags enable the left arrow only above innings 0 and the right arrow
			// only below lastInning. When lastInning is 0, no arrows are added.
			if (lastInning > 0 && this.ingame)
			{
				base.AddMultioptionButton(155, 8, OpenGL.INNER_WIDTH - 190 + 35, UIHeader.HEADER_HEIGHT - 8, 0, this.iIdx > 0, 1, this.iIdx < lastInning, null, null, null, 9999, null);
			}
		}

		/// <summary>
		/// Uses the same lastInning rule as CreateMenu. On the first call it also selects the
		/// innings and builds the menu, then handles ESC and arrow clicks every frame.
		/// </summary>
		public override void ProcessInput(float ms)
		{
			int lastInning = Parent.InningNumber;
			while (lastInning >= Parent.InningStatistics.Length)
			{
				lastInning--;
			}
			while (lastInning > 0 && Parent.InningStatistics[lastInning] == null)
			{
				lastInning--;
			}
			// latestInning keeps the real last innings before the split cap, so the first view
			// still opens on it even when the arrows are limited to innings 1.
			int latestInning = lastInning;
			if (Parent.IsSplit && Parent.SplitCount > 0)
			{
				lastInning = 1;
			}
			if (firstRun)
			{
				this.iIdx = latestInning;				
				// Ensures the current bowler has a row when no bowler is recorded yet for this
				// innings.
				if (Parent.InningStatistics[this.iIdx].BowlingOrder.Count == 0)
				{
					Parent.InningStatistics[this.iIdx].BowlingOrder.Add(Parent.Bowler.Name);
				}
				this.CreateMenu(false);
				this.firstRun = false;
			}

			base.UpdateOptionIndex(null);

			// The follow-up screen is pushed or switched to inside the ShowAds callback, after
			// this state has been handled.
			this.ProcessESC(true, null, delegate
			{
				GameState[] states = Parent.State.ToArray();
				bool matchScreenOpen = false;
				// Any end-of-match or match state screen on the stack turns ESC into a plain
				// removal of this state.
				for (int i = 0; i < states.Length; i++)
				{
					if (states[i].GetType() == typeof(GameStateEndOfMatch) || states[i].GetType() == typeof(GameStateMatchState))
					{
						matchScreenOpen = true;
					}
				}
				if (this.choose && !matchScreenOpen)
				{
					Parent.RemoveState();
					MainActivity.Instance.ShowAds(() =>
					{
						GameState next = new GameStateChooseBowler
						{
							Parent = Parent
						};
						Parent.State.Push(next);
					}, 12, true);
				}
				else
				{
					// With more than two states and any menu among them, or with a match screen
					// open, ESC just pops this state. Otherwise it switches to a bowler choice
					// screen through the ad callback.
					if (Parent.State.Count > 0)
					{
						bool menuOpen = false;
						for (int i = 0; i < states.Length; i++)
						{
							if (states[i].GetType().IsSubclassOf(typeof(GameStateMenu)))
							{
								menuOpen = true;
							}
						}
						if ((states.Length > 2 && menuOpen) || matchScreenOpen)
						{
							Parent.RemoveState();
							return;
						}
						else
						{
							MainActivity.Instance.ShowAds(() => { SwitchState(true, new GameStateChooseBowler()); }, 12, true);
						}
					}
					else
					{
						MainActivity.Instance.ShowAds(() => { SwitchState(true, new GameStateChooseBowler()); }, 12, true);
					}
				}
			});

			// Option 0 steps to the previous innings and option 1 to the next, each kept within
			// 0..lastInning. CreateMenu is rerun so the arrows' enabled flags follow iIdx.
			if (SDL.LeftButton && this._index != -1)
			{
				SDL.Clear(false, 300);
				int idx = this._index;
				switch(idx)
				{
					case 0:
						if (this.iIdx > 0)
						{
							this.iIdx--;
							this.CreateMenu(false);
						}
						break;
					case 1:
						if (this.iIdx < lastInning)
						{
							this.iIdx++;
							this.CreateMenu(false);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Chooses between a swipe-in animation, the running simulation, or the full scorecard for
		/// iIdx, then draws the menu base, back button and cursor.
		/// </summary>
		public override void ProcessVisual(float ms, float ms2)
		{
			if (this.fadedIn && !this.modal && this.isModal)
			{
				base.ModalSwipeIn(delegate
				{
					GameState.RenderSwiped("swipe", false, false);
				}, "swipe", true, false);
			}
			else
			{
				// While Parent has child states or a set index, the running simulation is drawn
				// instead of the table.
				if (this.Parent.Child.Count > 0 || this.Parent.Index != -1)
				{
					OpenGL.PushState(this.Parent.simulation);
					this.Parent.simulation.Render(ms);
					OpenGL.PopState();
				}
				else
				{
					// When not modal and another state type is on top, only the swipe-in is drawn.
					if (!this.modal && this.Parent.State.Count > 0 && this.Parent.PeekIntoState.GetType() != typeof(GameStateBowlerScorecard))
					{
						base.ModalSwipeIn(delegate
						{
							GameState.RenderSwiped("swipe", false, false);
						}, "swipe", true, false);
						return;
					}

					BackgroundManager.Instance.Draw(this, true);
					if (!this.modal && this.Parent.State.Count > 0 && this.Parent.PeekIntoState.GetType() != typeof(GameStateBowlerScorecard))
					{
						return;
					}
					if (this.iIdx == -1)
					{
						return;
					}

					// Appended here and removed near the end so innings figures include the over
					// in progress. No return may be added between the two, or the list gains a
					// copy every frame.
					if (this.Parent.InningStatistics[this.iIdx].CurrentOver != null)
					{
						this.Parent.InningStatistics[this.iIdx].Over.Add(this.Parent.InningStatistics[this.iIdx].CurrentOver);
					}
					global::Resources.Fonts.Font defaultFont = Theme.DefaultFont;
					Team team = TeamManager.Instance.TeamList[this.Parent.InningStatistics[this.iIdx].Team2];
					Colour c = new Colour(0.05f, 0.31f, 0.38f, 0.6f);
					UIHeaderManager.Instance.ShowHeader(this.Parent.InningStatistics[this.iIdx].Team2, true, "BACK", true, delegate
					{
						this.ForceESC(null);
					}, null, false, null, GameState.AnimatingOut);
					int oversWidth = 0;
					int maidensWidth = 0;
					int runsWidth = 0;
					int wicketsWidth = 0;
					int economyWidth = 0;
					int widesWidth = 0;
					int noBallsWidth = 0;
					// Finds the widest text per column over every listed bowler, so each column
					// can be right-aligned to a fixed edge.
					for (int i = 0; i < this.Parent.InningStatistics[this.iIdx].BowlingOrder.Count; i++)
					{
						string bowlerName = this.Parent.InningStatistics[this.iIdx].BowlingOrder[i];
						if (this.Parent.InningStatistics[this.iIdx].Bowler.ContainsKey(bowlerName))
						{
							Size size = defaultFont.Measure(this.Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Over.Count.ToString() ?? "");
							if (size.Width > oversWidth)
							{
								oversWidth = size.Width;
							}
							size = defaultFont.Measure(this.Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Maidens.ToString() ?? "");
							if (size.Width > maidensWidth)
							{
								maidensWidth = size.Width;
							}
							size = defaultFont.Measure(this.Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Runs.ToString() ?? "");
							if (size.Width > runsWidth)
							{
								runsWidth = size.Width;
							}
							size = defaultFont.Measure(this.Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Wickets.ToString() ?? "");
							if (size.Width > wicketsWidth)
							{
								wicketsWidth = size.Width;
							}
							size = defaultFont.Measure(this.Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Economy.ToString("f2"));
							if (size.Width > economyWidth)
							{
								economyWidth = size.Width;
							}
							size = defaultFont.Measure(this.Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Wides.ToString() ?? "");
							if (size.Width > widesWidth)
							{
								widesWidth = size.Width;
							}
							size = defaultFont.Measure(this.Parent.InningStatistics[this.iIdx].Bowler[bowlerName].NoBalls.ToString() ?? "");
							if (size.Width > noBallsWidth)
							{
								noBallsWidth = size.Width;
							}
						}
					}
					// Floors keep columns readable for short numbers. With a 10-pixel digit, the
					// first column gets 60 pixels and the others 40.
					oversWidth = Math.Max(oversWidth, 6 * defaultFont.Measure("0").Width);
					maidensWidth = Math.Max(maidensWidth, 4 * defaultFont.Measure("0").Width);
					runsWidth = Math.Max(runsWidth, 4 * defaultFont.Measure("0").Width);
					wicketsWidth = Math.Max(wicketsWidth, 4 * defaultFont.Measure("0").Width);
					economyWidth = Math.Max(economyWidth, 4 * defaultFont.Measure("0").Width);
					widesWidth = Math.Max(widesWidth, 4 * defaultFont.Measure("0").Width);
					noBallsWidth = Math.Max(noBallsWidth, 4 * defaultFont.Measure("0").Width);
					// Translations here are paired (+5 now, -5 twice below, +5 before RenderBase)
					// and leave the matrix where it started.
					GL.Translate(0f, 5f, 0f);
					Size textSize = defaultFont.Measure("B");
					int columnGap = 20;
					int margin = 50;
					int tableTop = 60;
					int columnStep = (OpenGL.INNER_WIDTH - margin * 2 - 150) / 6;
					OpenGL.Color3(1f, 1f, 0f);
					OpenGL.SetColour(Color.Yellow, false);
					// Headers are right-aligned from INNER_WIDTH - 27, each one further left by
					// the accumulated widths and gaps. For example, with INNER_WIDTH 800, a first
					// width of 60 and a gap of 20, ECO ends at 773 and NB at 693.
					Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - defaultFont.Measure("ECO").Width), (float)(tableTop + 3), "ECO", false);
					Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - oversWidth - columnGap - defaultFont.Measure("NB").Width), (float)(tableTop + 3), "NB", false);
					Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - oversWidth - columnGap - maidensWidth - columnGap - defaultFont.Measure("WD").Width), (float)(tableTop + 3), "WD", false);
					Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - oversWidth - columnGap - maidensWidth - columnGap - runsWidth - columnGap - defaultFont.Measure("W").Width), (float)(tableTop + 3), "W", false);
					Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - oversWidth - columnGap - maidensWidth - columnGap - runsWidth - columnGap - wicketsWidth - columnGap - defaultFont.Measure("R").Width), (float)(tableTop + 3), "R", false);
					Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - oversWidth - columnGap - maidensWidth - columnGap - runsWidth - columnGap - wicketsWidth - columnGap - economyWidth - columnGap - defaultFont.Measure("M").Width), (float)(tableTop + 3), "M", false);
					Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - oversWidth - columnGap - maidensWidth - columnGap - runsWidth - columnGap - wicketsWidth - columnGap - economyWidth - columnGap - widesWidth - columnGap - defaultFont.Measure("O").Width), (float)(tableTop + 3), "O", false);
					OpenGL.SetColour(Color.White, false);
					// rowHeight leaves room for 11 rows in the height minus 105. For example, 480
					// high gives 375/11 = 34, which is less than a text height of 16 plus 20.
					int rowHeight = Math.Min(textSize.Height + 20, (OpenGL.INNER_HEIGHT - 40 - 65) / 11);
					int row = 0;
					// Same lastInning rule as in ProcessInput, needed here to match the over in
					// progress to the latest innings.
					int lastInning = Parent.InningNumber;
					while (lastInning >= Parent.InningStatistics.Length)
					{
						lastInning--;
					}
					while (lastInning > 0 && Parent.InningStatistics[lastInning] == null)
					{
						lastInning--;
					}
					if (Parent.IsSplit && Parent.SplitCount > 0)
					{
						lastInning = 1;
					}
					for (int j = 0; j < Parent.InningStatistics[iIdx].BowlingOrder.Count; j++)
					{
						string shownName = Parent.InningStatistics[this.iIdx].BowlingOrder[j];
						if (Parent.InningStatistics[this.iIdx].Bowler.ContainsKey(shownName))
						{
							string bowlerName = shownName;
							// Multi-word names keep only the first initial, so "Alpha Beta Gamma"
							// is drawn as "A Beta Gamma". Lookups still use the full name in
							// bowlerName.
							string[] nameParts = shownName.Split(new char[] { ' ' });
							if (nameParts.Length > 1)
							{
								shownName = nameParts[0][0].ToString() ?? "";
								for (int k = 1; k < nameParts.Length; k++)
								{
									shownName = shownName + " " + nameParts[k];
								}
							}
							// A bowler gets a row only with a described skill above 0 and either a
							// completed over or an over in progress in the latest innings.
							if (PlayerDescriptionManager.Instance.GetDescription(bowlerName).Skill > 0f && (Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Over.Count > 0 || Parent.InningStatistics[lastInning].CurrentOver != null))
							{
								// Row backgrounds alternate by visible row count, not by position
								// in the bowling order, because skipped bowlers do not advance
								// row.
								if (row % 2 == 0)
								{
									// Row r spans tableTop + 2 + r*rowHeight to tableTop + (r +
									// 1)*rowHeight, so row 0 starts at tableTop + 2.
									UICore.DrawRowAlternate(20, tableTop + 2 + rowHeight + (row - 1) * rowHeight, OpenGL.INNER_WIDTH - 20, tableTop + rowHeight + row * rowHeight);
								}
								else
								{
									UICore.DrawRowPrimary(20, tableTop + 2 + rowHeight + (row - 1) * rowHeight, OpenGL.INNER_WIDTH - 20, tableTop + rowHeight + row * rowHeight);
								}
								GL.Translate(15f, 0f, 0f);
								OpenGL.SetColour(Color.White, false);
								// Text sits 5 pixels above the row band; tableTop is restored
								// after the row.
								tableTop -= 5;
								if (bowlerName.CompareTo(Parent.Bowler.Name) == 0)
								{
									OpenGL.SetColour(Color.Yellow, false);
									Theme.DefaultFont.Render(15f, (float)(tableTop + rowHeight + row * rowHeight - 2), shownName, false);
									// The over in progress counts in the current bowler's figures
									// only while the latest innings is shown. It is removed again
									// after OverSummary is drawn.
									if (this.iIdx == lastInning && Parent.InningStatistics[this.iIdx].CurrentOver != null)
									{
										Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Over.Add(Parent.InningStatistics[this.iIdx].CurrentOver);
									}
								}
								else
								{
									Theme.DefaultFont.Render(15f, (float)(tableTop + rowHeight + row * rowHeight - 2), shownName, false);
								}
								GL.Translate(-15f, 0f, 0f);
								// Recalculate runs before Economy is read, so the figure reflects
								// the over that was added temporarily. A simulated innings keeps the
								// figures the simulation gave its bowlers (the fast one's overs are
								// blank balls), but for an over in progress, bowled ball by ball.
								if (this.calc && (!Parent.InningStatistics[this.iIdx].Simulated || bowlerName.CompareTo(Parent.Bowler.Name) == 0 && Parent.InningStatistics[lastInning].CurrentOver != null && Parent.InningStatistics[lastInning].CurrentOver.Ball.Count > 0))
								{
									Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Recalculate();
								}
								// Values are right-aligned to the same edges as their headers.
								textSize = defaultFont.Measure(Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Economy.ToString("f2") ?? "");
								Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - textSize.Width), (float)(tableTop + rowHeight + row * rowHeight - 2), Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Economy.ToString("f2") ?? "", false);
								textSize = defaultFont.Measure(Parent.InningStatistics[this.iIdx].Bowler[bowlerName].NoBalls.ToString() ?? "");
								Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - textSize.Width - columnGap - oversWidth), (float)(tableTop + rowHeight + row * rowHeight - 2), Parent.InningStatistics[this.iIdx].Bowler[bowlerName].NoBalls.ToString() ?? "", false);
								textSize = defaultFont.Measure(Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Wides.ToString() ?? "");
								Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - textSize.Width - columnGap - oversWidth - columnGap - maidensWidth), (float)(tableTop + rowHeight + row * rowHeight - 2), Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Wides.ToString() ?? "", false);
								textSize = defaultFont.Measure(Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Wickets.ToString() ?? "");
								Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - textSize.Width - columnGap - oversWidth - columnGap - maidensWidth - columnGap - runsWidth), (float)(tableTop + rowHeight + row * rowHeight - 2), Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Wickets.ToString() ?? "", false);
								textSize = defaultFont.Measure(Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Runs.ToString() ?? "");
								Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - textSize.Width - columnGap - oversWidth - columnGap - maidensWidth - columnGap - runsWidth - columnGap - wicketsWidth), (float)(tableTop + rowHeight + row * rowHeight - 2), Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Runs.ToString() ?? "", false);
								textSize = defaultFont.Measure(Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Maidens.ToString() ?? "");
								Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - textSize.Width - columnGap - oversWidth - columnGap - maidensWidth - columnGap - runsWidth - columnGap - wicketsWidth - columnGap - economyWidth), (float)(tableTop + rowHeight + row * rowHeight - 2), Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Maidens.ToString() ?? "", false);
								if (bowlerName.CompareTo(Parent.Bowler.Name) == 0)
								{
									textSize = defaultFont.Measure(Parent.InningStatistics[this.iIdx].Bowler[bowlerName].OverSummary);
									Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - textSize.Width - columnGap - oversWidth - columnGap - maidensWidth - columnGap - runsWidth - columnGap - wicketsWidth - columnGap - economyWidth - columnGap - widesWidth), (float)(tableTop + rowHeight + row * rowHeight - 2), Parent.InningStatistics[this.iIdx].Bowler[bowlerName].OverSummary, false);
									// Uses the same condition as the Add above, so the bowler's
									// over list is left as it was.
									if (this.iIdx == lastInning && Parent.InningStatistics[this.iIdx].CurrentOver != null)
									{
										Parent.InningStatistics[this.iIdx].Bowler[bowlerName].Over.Remove(Parent.InningStatistics[this.iIdx].CurrentOver);
									}
								}
								else
								{
									textSize = defaultFont.Measure(Parent.InningStatistics[this.iIdx].Bowler[bowlerName].OverSummary);
									Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 5 - 22 - textSize.Width - columnGap - oversWidth - columnGap - maidensWidth - columnGap - runsWidth - columnGap - wicketsWidth - columnGap - economyWidth - columnGap - widesWidth), (float)(tableTop + rowHeight + row * rowHeight - 2), Parent.InningStatistics[this.iIdx].Bowler[bowlerName].OverSummary, false);
								}
								tableTop += 5;
								row++;
							}
						}
					}
					GL.Translate(0f, -5f, 0f);
					int fowX = 15;
					int fowY = tableTop + rowHeight + row * rowHeight - 2 + rowHeight;
					// The strip is placed from the screen bottom, above the footer boxes. textSize
					// holds the last measurement made in the table, or "B" when no rows were
					// drawn; only its Height is used.
					fowY = OpenGL.INNER_HEIGHT - 10 - textSize.Height - 10 - rowHeight;
					UICore.DrawRowAlternate(20, fowY + 2 - rowHeight - 5, OpenGL.INNER_WIDTH - 20, fowY - 5);
					fowY -= 5;
					OpenGL.SetColour(Color.Yellow, false);
					Theme.DefaultFont.Render(30f, (float)(fowY - 2 - 5), "FoW", false);
					UICore.DrawRowAlternate(20, fowY + 2, OpenGL.INNER_WIDTH - 20, fowY + rowHeight);
					fowY -= 5;
					OpenGL.SetColour(Color.Yellow, false);
					Theme.DefaultFont.Render(30f, (float)(fowY + rowHeight - 2), "SCORE", false);
					fowY += 5;
					OpenGL.SetColour(Color.White, false);
					fowX = 100;
					// Ten slots, one per wicket, spaced by the smaller of an even split over 9
					// steps and seven digit widths. For example, 800 wide with a 10-pixel digit
					// gives min(72, 70) = 70, so labels run from x = 100 to 730.
					columnStep = Math.Min((OpenGL.INNER_WIDTH - 25 - 25 - 100) / 9, defaultFont.Measure("0").Width * 7);
					for (int l = 0; l < 10; l++)
					{
						string wicketNumber = (l + 1).ToString() ?? "";
						Theme.DefaultFont.Render((float)fowX, (float)(fowY - 2 - 5), wicketNumber, false);
						// A score is drawn only for wickets that have fallen; later slots show
						// just the number.
						if (l < this.Parent.InningStatistics[this.iIdx].FallOfWicket.Count)
						{
							fowY -= 5;
							string fowScore = this.Parent.InningStatistics[this.iIdx].FallOfWicket[l].ToString() ?? "";
							Theme.DefaultFont.Render((float)fowX, (float)(fowY + rowHeight - 2), fowScore, false);
							fowY += 5;
						}
						fowX += columnStep;
					}
					fowY += 5;
					GL.Disable(All.Blend);
					OpenGL.Color3(1f, 1f, 0f);
					GL.Translate(0f, -5f, 0f);
					GL.Disable(All.Blend);
					OpenGL.SetColour(Color.White, false);
					// Three footer boxes follow: the overs summary at left, runs/wickets at right,
					// and the extras split centred.
					string caption = "OVERS " + this.Parent.InningStatistics[this.iIdx].Summary(-1);
					UICore.DrawWindow(20f, (float)(OpenGL.INNER_HEIGHT - 15 - textSize.Height), (float)(30 + defaultFont.Measure(caption).Width), (float)(OpenGL.INNER_HEIGHT - 10), null);
					OpenGL.SetColour(Color.Yellow, false);
					Theme.DefaultFont.Render(25f, (float)(OpenGL.INNER_HEIGHT - 14), caption, false);
					caption = "SCORE " + this.Parent.InningStatistics[this.iIdx].Runs.ToString() + "/" + this.Parent.InningStatistics[this.iIdx].Wickets.ToString();
					UICore.DrawWindow((float)(OpenGL.INNER_WIDTH - 20 - defaultFont.Measure(caption).Width) - 10f, (float)(OpenGL.INNER_HEIGHT - 15 - textSize.Height), (float)(OpenGL.INNER_WIDTH - 20), (float)(OpenGL.INNER_HEIGHT - 10), null);
					OpenGL.SetColour(Color.Yellow, false);
					Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH - 20 - defaultFont.Measure(caption).Width - 5), (float)(OpenGL.INNER_HEIGHT - 14), caption, false);
					caption = string.Concat(new string[]
					{
						"EXTRAS ",
						this.Parent.InningStatistics[this.iIdx].Extras.ToString(),
						" (WD ",
						this.Parent.InningStatistics[this.iIdx].Wides.ToString(),
						", NB ",
						this.Parent.InningStatistics[this.iIdx].NoBalls.ToString(),
						", B ",
						this.Parent.InningStatistics[this.iIdx].Byes.ToString(),
						", LB ",
						this.Parent.InningStatistics[this.iIdx].LegByes.ToString(),
						")"
					});
					UICore.DrawWindow((float)(OpenGL.INNER_WIDTH / 2 - defaultFont.Measure(caption).Width / 2 - 5), (float)(OpenGL.INNER_HEIGHT - 15 - textSize.Height), (float)(OpenGL.INNER_WIDTH / 2 + defaultFont.Measure(caption).Width / 2 + 5), (float)(OpenGL.INNER_HEIGHT - 10), null);
					OpenGL.SetColour(Color.Yellow, false);
					Theme.DefaultFont.Render((float)(OpenGL.INNER_WIDTH / 2 - defaultFont.Measure(caption).Width / 2), (float)(OpenGL.INNER_HEIGHT - 14), caption, false);
					GL.Translate(0f, 5f, 0f);
					// Undoes the Add made before the table was drawn.
					if (this.Parent.InningStatistics[this.iIdx].CurrentOver != null)
					{
						Parent.InningStatistics[this.iIdx].Over.Remove(Parent.InningStatistics[this.iIdx].CurrentOver);
					}
					base.RenderBase(ms);
					base.RenderBack(ms);
					base.RenderCursor();
					// The fade-in runs only outside any modal; otherwise the first render is
					// simply marked done.
					if (!this.modal && Game.Modal.Count == 0)
					{
						this.ProcessFadeIn();
					}
					else
					{
						this.firstRender = false;
					}
				}
			}
		}

		protected static Colour select = new Colour(0f, 0.69f, 0.73f, 0.5f);

		protected static Colour light2 = new Colour(0.3f, 0.3f, 0.4f, 0.8f);

		protected static Colour dark2 = new Colour(0.1f, 0.1f, 0.15f, 0.8f);

		protected static Colour light = new Colour(0.35f, 0.35f, 0.35f, 0.75f);

		protected static Colour dark = new Colour(0.15f, 0.15f, 0.2f, 0.75f);
	}
}
