/*
 * Closes an innings by declaration and decides when a side should declare. Declare may announce
 * the declaration, folds any part-bowled over into the innings and bowler records, advances
 * inningNumber, and while fewer than four innings have gone swaps the sides, starts fresh
 * InningStatistics and pushes an innings-break state before NewInning. ShouldDeclare weighs the
 * innings recorded up to inningNumber, the clock and pitch conditions. ShowUmpire and ShowMessage
 * register modal callbacks with Game that draw each frame and remove themselves when the animation
 * finishes or the left mouse button is pressed.
 */
using System;

namespace Cricket.Main
{
	public partial class GameInstance
	{
		public void Declare()
		{
			// The dialog appears only for a CPU bowling side that is not managed, and it reads the
			// score before the innings is closed below.
			if(Main.GameObject.TeamManager.Instance.IsCPUBowling(this) && !Main.GameObject.TeamManager.Instance.IsManagedBowling(this))
			{
				GameStateModalDialog state = new GameStateModalDialog("INFO", BattingTeam + " has declared their inning at " + InningStatistics[InningNumber].Runs + "/" + InningStatistics[InningNumber].Wickets, false, true);
				state.Parent = this;
				state.Show(false);
			}

			if(Main.GameObject.OptionsManager.Instance.IsPCPL || Main.GameObject.OptionsManager.Instance.commentaryType != Main.GameObject.OptionsManager.CommentaryType.None)
			{
				System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
				System.Collections.Generic.List<int> runs = new System.Collections.Generic.List<int>();

				// Batsmen are ordered by runs, highest first, by swapping pairs; on equal runs a
				// batsman with an empty HowOut moves ahead. For example A 40, B 55, C 55 not out
				// ends as C, B, A.
				foreach(string name in inningStatistics[inningNumber].Batsman.Keys)
				{
					names.Add(name);
					runs.Add(inningStatistics[inningNumber].Batsman [name].Runs);
				}

				for(int i = 0; i < names.Count; i ++)
				{
					for(int j = i + 1; j < names.Count; j ++)
					{
						if(runs [j] > runs [i] || (runs [j] == runs [i] && inningStatistics[inningNumber].Batsman[names[j]].HowOut.Length == 0))
						{
							string n = names [j];
							names [j] = names [i];
							names [i] = n;
							int r = runs [j];
							runs [j] = runs [i];
							runs [i] = r;
						}
					}
				}

				names.Clear();
				runs.Clear();

				// Bowlers are ordered by wickets, highest first, with fewer runs conceded winning
				// ties.
				foreach(string name in inningStatistics[inningNumber].Bowler.Keys)
				{
					names.Add(name);
					runs.Add(inningStatistics[inningNumber].Bowler [name].Wickets);
				}

				for(int i = 0; i < names.Count; i ++)
				{
					for(int j = i + 1; j < names.Count; j ++)
					{
						if(runs [j] > runs [i] || (runs [j] == runs [i] && inningStatistics[inningNumber].Bowler[names[j]].Runs < inningStatistics[inningNumber].Bowler[names[i]].Runs))
						{
							string n = names [j];
							names [j] = names [i];
							names [i] = n;
							int r = runs [j];
							runs [j] = runs [i];
							runs [i] = r;
						}
					}
				}
			}

			// An over with at least one ball is added to the innings and the bowler before
			// Recalculate, so the figures include it; a new OverStatistics replaces it so it is
			// not counted twice.
			if(InningStatistics[InningNumber].CurrentOver != null && InningStatistics[InningNumber].CurrentOver.Ball.Count > 0)
			{
				InningStatistics[InningNumber].Over.Add(InningStatistics[InningNumber].CurrentOver);
				InningStatistics[InningNumber].Bowler[Bowler.Name].Over.Add(InningStatistics[InningNumber].CurrentOver);
				InningStatistics[InningNumber].Bowler[Bowler.Name].Recalculate();
				InningStatistics[InningNumber].CurrentOver = new Main.OverStatistics();
			}

			inningNumber ++;

			// Interval 1, or Interval 0 outside Test mode, restarts inningNumberStart and
			// overStart at the new innings.
			if(Main.GameObject.OptionsManager.Instance.Interval == 1 || (Main.GameObject.OptionsManager.Instance.Interval == 0 && Mode != Main.GameInstance.GameMode.Test))
			{
				inningNumberStart = inningNumber;
				overStart = 0;
			}

			if(mode == Main.GameInstance.GameMode.Test)
			{
				// In Test mode the clock is read and set 120 further on for the break.
				Main.GameObject.TimeManager.Instance.Time(this, Main.GameObject.TimeManager.Instance.Time(this) + 120);
			}

			// Once the fourth innings is closed no new innings is built.
			if(inningNumber < 4)
			{
				String temp = BattingTeam;
				BattingTeam = BowlingTeam;
				BowlingTeam = temp;

				inningStatistics[inningNumber] = new Main.InningStatistics(this);
				inningStatistics[inningNumber].BattingList = Main.GameObject.TeamManager.Instance.TeamList[BattingTeam].Players;
				inningStatistics[inningNumber].Team1 = BattingTeam;
				inningStatistics[inningNumber].Team2 = BowlingTeam;

				if(Main.GameObject.TeamManager.Instance.IsManagedBatting(this) || Main.GameObject.TeamManager.Instance.IsManagedBowling(this))
				{
					// Management options are copied only when either side is managed, and before
					// Start.
					CopyManagementOptions();
				}
				
				inningStatistics[inningNumber].Start();

				// The state stack is emptied so the innings-break state is the only one when
				// NewInning runs.
				state.Clear();
				GameState s = new Main.GameStateMatchState("INNINGS BREAK - DAY " + day, true, false);
				s.Parent = this;
				state.Push(s);
				NewInning();
			}
		}

		public void ShowUmpire(System.Collections.Generic.List<string> anim)
		{
			Main.GameStateUmpireAnimation state = new Main.GameStateUmpireAnimation(anim, null, 1);
			state.Parent = this;
			State.Push(state);

			// The handle starts as null so the lambda can capture it and later pass it to
			// RemoveModal.
			System.Action modal = null;

			modal = Cricket.Main.Game.AddModal(() => 
				{
				if(state.IsDone)
				{
					Cricket.Main.Game.RemoveModal(modal);

					// The animation is popped only if it is still on top, leaving any state pushed
					// above it alone.
					if(State.Peek() == state)
					{
						State.Pop();
					}

					return;
				}

				global::Utility.Graphics.OpenGL.Init2D();
				if(!quickSim)
				{
					global::Utility.Graphics.OpenGL.Clear();
				}

				try
				{
					state.ProcessInput(1); state.ProcessVisual(1, 1);
				}
				catch(Exception ex)
				{
					// An exception from the animation only prints its stack trace; the frame still
					// finishes.
					NOPLn(ex.StackTrace);
				}

				if(Index == -1 && Child.Count == 0)
				{
					global::Utility.Graphics.OpenGL.Update();
				}

				global::Utility.Input.SDL.Update();
				global::Utility.Graphics.OpenGL.Stop2D();
			});
		}

		public void ShowMessage(string text)
		{
			System.Action modal = null;

			modal = Cricket.Main.Game.AddModal(() => 
				{
					if(global::Utility.Input.SDL.LeftButton)
					{
						// Input is cleared so the dismissing click is not also seen by the state
						// underneath, whose menu is then rebuilt.
						global::Utility.Input.SDL.Clear();

						Cricket.Main.Game.RemoveModal(modal);

						if(State.Count > 0)
						{
							State.Peek().CreateMenu();
						}

						return;
					}

					global::Utility.Graphics.OpenGL.Init2D();
					if(!quickSim)
					{
						global::Utility.Graphics.OpenGL.Clear();
					}
					Main.GameObject.BackgroundManager.Instance.Draw(this);
					Main.UI.UICore.ShowMessage(text, System.Drawing.Color.White);

					global::Utility.Graphics.OpenGL.Update();
					global::Utility.Input.SDL.Update();

					global::Utility.Graphics.OpenGL.Stop2D();
				});
		}

		#region Declaration Logic
		public bool ShouldDeclare()
		{
			bool declare = false;
			bool innings = false;
			bool matchOver = false;

			// Reaching Wickets sets innings, which blocks a declaration in the final return.
			if(inningStatistics [inningNumber].Wickets == Wickets)
			{
				innings = true;
			}

			if(Main.GameObject.Pitch.Instance(this) != null && Main.GameObject.Pitch.Instance(this).Description != null)
			{
				// The end-of-match check runs only between overs, at an over end, or in dangerous
				// cloud or low light before 1400; it then needs 90 overs (5 days) or 96 with time
				// past EndTime, or time past EndTime with 1.5f, on or after the last day.
				if(inningStatistics [inningNumber].CurrentOver.ValidBalls == 0 || inningStatistics [inningNumber].OverEnd ||
					(clouds != null && clouds.IsDangerous || (StartTime < 1400 && Lumels < 8)))
				{
					if((over >= (MaxDays == 5 ? 90 : 96) && Main.GameObject.TimeManager.Instance.GetTime(this) >= 
						Main.GameObject.TimeManager.Instance.EndTime(Main.GameObject.Pitch.Instance(this).Description.Location)) ||
						Main.GameObject.TimeManager.Instance.GetTime(this) >= Main.GameObject.TimeManager.Instance.EndTime(Main.GameObject.Pitch.Instance(this).Description.Location, 1.5f))
					{
						if(day >= maxDays)
						{
							matchOver = true;
						}
					}
				}
			}

			string team1 = this.inningStatistics[0].Team1;
			string team2 = this.inningStatistics[0].Team2;

			int runs1 = 0;
			int runs2 = 0;

			int runs = 0;
			int opp = 0;

			int wickets1 = 0;
			int wickets2 = 0;

			// runs1 and runs2 count innings started by innings 0's Team1 and by the other side; at
			// inningNumber 2 with team1 batting again they are 2 and 1.
			if(this.inningNumber >= 0)
				runs1 ++;
			if(this.inningNumber >= 1)
				runs2 ++;
			if(this.inningNumber >= 2)
			{
				if(this.inningStatistics[2].Team1.CompareTo(team1) == 0)
				{
					runs1 ++;
				}
				else
				{
					runs2 ++;
				}
			}

			if(this.inningNumber >= 3)
			{
				if(this.inningStatistics[3].Team1.CompareTo(team1) == 0)
				{
					runs1 ++;
				}
				else
				{
					runs2 ++;
				}
			}

			// runs, opp and the wicket totals add up each side's innings the same way.
			if(this.inningNumber >= 0)
			{
				runs += this.inningStatistics[0].Runs;
				wickets1 += this.inningStatistics[0].Wickets;
			}
			if(this.inningNumber >= 1)
			{
				opp += this.inningStatistics[1].Runs;
				wickets2 += this.inningStatistics[1].Wickets;
			}
			if(this.inningNumber >= 2)
			{
				if(this.inningStatistics[2].Team1.CompareTo(team1) == 0)
				{
					runs += this.inningStatistics[2].Runs;
					wickets1 += this.inningStatistics[2].Wickets;
				}
				else
				{
					wickets2 += this.inningStatistics[2].Wickets;
					opp += this.inningStatistics[2].Runs;
				}
			}
			if(this.inningNumber >= 3)
			{
				if(this.inningStatistics[3].Team1.CompareTo(team1) == 0)
				{
					runs += this.inningStatistics[3].Runs;
					wickets1 += this.inningStatistics[3].Wickets;
				}
				else
				{
					wickets2 += this.inningStatistics[3].Wickets;
					opp += this.inningStatistics[3].Runs;
				}
			}

			// Worked example: maxDays 5, day 4, over 30, leftOver 0 gives lastDay true and 90 + 0
			// - 30 + 90 = 150 overs left.
			bool lastDay = day == maxDays - 1 && over >= 50 || day == maxDays;
			int minimumOversLeft = 90 + leftOver - over + (maxDays - day) * 90;
			// With no wicket down the average is the whole total.
			int average1Batting = wickets1 > 0 ? runs / wickets1 : runs;
			int average2Batting = wickets2 > 0 ? opp / wickets2 : opp;

			int gohome = 400;
			int comeback = 250;
			float reqRuns = 4f;

			if(maxDays == 2)
			{
				gohome = 350;
				comeback = 150;
				reqRuns = 3.25f;
			}
			else if(maxDays == 3)
			{
				gohome = 400;
				comeback = 200;
				reqRuns = 3.5f;
			}
			else if(maxDays == 4)
			{
				gohome = 450;
				comeback = 250;
				reqRuns = 3.75f;
			}

			// reqRuns rises to the highest RunRate among the first ExpectedInnings innings, then
			// by 5%: 4 and a best of 4.4 give 4.62.
			for(int i = 0; i < ExpectedInnings; i ++)
			{
				if(i < inningStatistics.Length && inningStatistics[i] != null)
				{
					reqRuns = System.Math.Max(reqRuns, inningStatistics[i].RunRate);
				}
			}

			reqRuns *= 1.05f;

			if(minimumOversLeft > 0)
			{
				// rr is the rate needed per remaining over: a 300-run gap over 150 overs gives 2.
				float rr = (float)System.Math.Abs(opp - runs) / minimumOversLeft;

				// Team1, batting its second innings, may declare on the last day when its lead
				// exceeds comeback, rr reaches reqRuns and lead/10, in integer division, is at
				// least 1.1 times team2's average: a lead of 305 gives 30, which passes an average
				// of 25.
				if(runs1 == 2 && runs2 == 1)
				{
					if(InningStatistics[InningNumber].Team1.CompareTo(team1) == 0)
					{
						if(lastDay && runs - opp > comeback && VERBOSE)
						{
							NOPLn("HERE");
						}

						if((runs - opp) / 10 >= average2Batting * 1.1f)
						{
							//Required run rate exceeds current run rate
							if(lastDay && runs - opp > comeback && rr >= reqRuns)
							{
								declare = true;
							}
						}
					}
				}
				else if(runs1 == 1 && runs2 == 2)
				{
					if(InningStatistics[InningNumber].Team1.CompareTo(team1) != 0)
					{
						if(lastDay && opp - runs > comeback && rr >= reqRuns && VERBOSE)
						{
							NOPLn("HERE");
						}

						if((opp - runs) / 10 >= average1Batting * 1.1f)
						{
							//Required run rate exceeds current run rate
							if(lastDay && opp - runs > comeback && rr >= reqRuns)
							{
								declare = true;
							}
						}
					}
				}

				// While fewer than three innings have started, a declaration follows once
				// completed overs reach 30 times cutoff times a random 0.375 to 0.425; with five
				// days that is about 169 to 191 overs.
				int cutoff = this.maxDays * 3;

				float overs = inningStatistics[inningNumber].Over.Count / 30.0f;

				Cricket.Resources.Maths.MersenneTwister rand = Cricket.Resources.Maths.Random.Rand;

				if(runs1 + runs2 < 3 && overs >= cutoff * (0.375 + 0.05 * rand.NextDouble()))
				{
					declare = true;
				}

				if(declare && VERBOSE)
					NOPLn("\nDECLARING\n");
			}

			// A declaration is returned only when the match is not over and the innings has not
			// reached Wickets.
			return declare && !matchOver && !innings;
		}
		#endregion
	}
}
