/*
 * Builds and runs the tournament standings screen: one pool's league table, the next fixture, and
 * navigation to related screens. CreateMenu rebuilds the option list from Parent's pool data each
 * time the pool, the pool count or the scroll offset changes. ProcessInput tidies up the finished
 * match on its first pass and picks a pool with games left. After that it either starts the next
 * round automatically or routes a clicked option to another game state. ProcessVisual draws the
 * header, the date line and the options, and first shows a progress screen while Parent still has
 * child work or is simulating.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources.Strings;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;
using Font = Resources.Fonts.Font;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateTournamentStandings : GameStateMenu
	{
		#region Members

		/// <summary>
		/// Index of the pool whose table is shown; stepped by the selector options 0 and 1 and
		/// passed to the fixtures screens.
		/// </summary>
		int pool;
		/// <summary>
		/// Scroll offset changed by options 3 and 4.
		/// </summary>
		int start;
		/// <summary>
		/// Pool count seen on the last pass; a different value makes ProcessInput reset to the
		/// first pool and rebuild.
		/// </summary>
		int prevPools;
		/// <summary>
		/// Cleared once a next fixture has been found.
		/// </summary>
		bool first = true;

		#endregion

		#region Construction

		/// <summary>
		/// Standings constructor
		/// </summary>
		public GameStateTournamentStandings()
		{
			// Sets the inherited flags: no entry animation, and the one-time setup in ProcessInput
			// still to run.
			enterAnimate = false;
			firstRun = true;
			error = 0;
			start = 0;
		}

		/// <summary>
		/// Create the options for this menu
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<MenuOption>();

			// The pool title box appears for a series split into several pools, or for a
			// tournament still in its pool stage.
			bool hasTitleBox = (Parent.IsSeries && Parent.TournamentPools > 1) || (Parent.IsTournament && Parent.TournamentStage == GameInstance.TournamentStages.Pool);

			// Running vertical position in pixels; each added row pushes it down.
			int yPos = 60;

			#region Adding title box at the top

			// Adding title box at the top
			if (hasTitleBox == true)
			{
				// Stays empty if the stage is none of the three handled below.
				string title = "";
				string poolName = Parent.GetPoolName(pool);

				switch (Parent.TournamentStage)
				{
					case GameInstance.TournamentStages.Pool:
						title = "POOL " + poolName;
						break;

					case GameInstance.TournamentStages.Semis:
						title = "SEMI-FINALS";
						break;

					case GameInstance.TournamentStages.Finals:
						title = "FINALS";
						break;
				}

				// Multiple pools?
				if (Parent.TournamentPools > 1)
				{
					// Pool selector with previous and next arrows, each enabled only when a pool
					// exists on that side, e.g. arrows off and on for pool 0 of 3.
					AddMultioptionButton(60, 60, OpenGL.INNER_WIDTH - 60, 60 + UICore.BUTTON_HEIGHT, 0, pool > 0, 1, pool < Parent.TournamentPools - 1, title, null, null, 9999, null);
					yPos += UICore.BUTTON_HEIGHT + 5;
				}
			}
			#endregion

			// Continue
			if (Parent.IsTournamentDone == false)
			{
				#region Pool/Tournament 'Next' option

				if (Parent.IsCareer)
				{
					// In a career heading to national duty as a player, the player is added to his
					// nationality's squad if he is not already in it.
					if (Parent.toNational && !Parent.isManager)
					{
						string playerName = Parent.FindCareerPlayer();
						string nationality = PlayerDescriptionManager.Instance.List[playerName].Nationality;
						if (!TeamManager.Instance.TeamList[nationality].Players.Contains(playerName))
						{
							TeamManager.Instance.TeamList[nationality].Players.Add(playerName);
						}
					}
				}

				// Get next game
				string poolName = Parent.GetPoolName(pool);

				// Next unplayed fixture of the shown pool; null when the pool has no games left.
				TournamentFixture game = Parent.GetNextGame(poolName);

				bool top = false;

				string teamA = "";
				string teamB = "";

				string txt = "";



				// Make the next button
				if (game != null)
				{
					if(first == true)
                    {
						first = false;
                    }

					teamA = game.Team1;
					teamB = game.Team2;

					// Names such as "w1" or "l2" are placeholders for the winner or loser of an
					// earlier game, and the digit says how many games back.
					if((teamA.Length == 2 && Char.IsDigit(teamA[1]) == true) ||
						(teamB.Length == 2 && Char.IsDigit(teamB[1]) == true))
                    {
						// eg: "w1", "l2" (winner 1 & loser 2), "w2", "l1"
						int otherGameA = Char.IsDigit(teamA[1]) ? int.Parse(teamA[1].ToString()) : int.MaxValue;
						// A side that is not a placeholder gets int.MaxValue, so the check below
						// fails for it and the line falls back to TBA.
						int otherGameB = Char.IsDigit(teamB[1]) ? int.Parse(teamB[1].ToString()) : int.MaxValue;

						// Resolves only once both referenced games lie at or before the current
						// game number, e.g. with Game = 5, "w2" reads fixture[3].Winner.
						if (Parent.Game(poolName) >= otherGameA && Parent.Game(poolName) >= otherGameB)
						{
							if (teamA[0] == 'w')
							{
								teamA = Parent.fixture[poolName][Parent.Game(poolName) - otherGameA].Winner;
							}
							else if (teamA[0] == 'l')
							{
								// The loser is whichever of Team1 and Team2 is not the recorded
								// Winner.
								teamA = Parent.fixture[poolName][Parent.Game(poolName) - otherGameA].Team1 == Parent.fixture[poolName][Parent.Game(poolName) - otherGameA].Winner ? Parent.fixture[poolName][Parent.Game(poolName) - otherGameA].Team2 : Parent.fixture[poolName][Parent.Game(poolName) - otherGameA].Team1;
							}

							if (teamB[0] == 'w')
							{
								teamB = Parent.fixture[poolName][Parent.Game(poolName) - otherGameB].Winner;
							}
							else if (teamB[0] == 'l')
							{
								teamB = Parent.fixture[poolName][Parent.Game(poolName) - otherGameB].Team1 == Parent.fixture[poolName][Parent.Game(poolName) - otherGameB].Winner ? Parent.fixture[poolName][Parent.Game(poolName) - otherGameB].Team2 : Parent.fixture[poolName][Parent.Game(poolName) - otherGameB].Team1;
							}
							
							// Writes the resolved names back into the fixture, so later calls see
							// real team names instead of placeholders.
							game.Team1 = teamA;
							game.Team2 = teamB;
						}
						else
                        {
							// The earlier games are not ready, so both names are nulled and the
							// line below shows TBA.
							teamA = null;
							teamB = null;
                        }
					}

					if (teamA != null && teamB != null)
					{
						txt = teamA + " vs " + teamB + " at " + game.Venue;
					}
					else
					{
						txt = "TBA";
						// Nulling the game keeps an unresolved fixture from being treated as
						// playable further down.
						game = null;
					}
				}
				else
				{
					txt = "TBA";
				}

				top = (teamA != null && Parent.Teams[poolName].ContainsKey(teamA) && Parent.Teams[poolName][teamA].Control != TeamManager.Control.CPU)
						|| (teamB != null && Parent.Teams[poolName].ContainsKey(teamB) && Parent.Teams[poolName][teamB].Control != TeamManager.Control.CPU);

				#endregion

				#region Team list and 'Next' line

				// Insert the results
				List<string> teams = new List<string>();

				foreach (string t in Parent.TeamList[poolName].Keys)
				{
					teams.Add(t);
				}

				// The "||" separates the NEXT label from the fixture text inside one option.
				string lines = "NEXT||" + txt;
				if (teams.Count > 7)
				{
					// With more than seven teams the NEXT line goes above the table; otherwise it
					// is added below the rows further down.
					_option.Add(new MenuOption(60, yPos, OpenGL.INNER_WIDTH - 60, yPos + 30, lines, -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.White, overrideColor = Color.Gold, Center = false });
					yPos += 35;
				}

				// topPos keeps a 30-pixel band above the first row for the column header labels
				// inserted at the end.
				int topPos = yPos;
				yPos += 30;

				// g holds positions into teams; the sorts below swap these indices and leave teams
				// in key order.
				List<int> g = new List<int>();
				for (int i = 0; i < teams.Count; i++)
				{
					g.Add(i);
				}

				#endregion


				#region Sorting the standings by points

				// Outside a domestic league the order is points, then net run rate, except in Test
				// mode, where tied points keep their current order.
				if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0)
				{
					// Sort then
					for (int i = 0; i < teams.Count; i++)
					{
						for (int j = i + 1; j < teams.Count; j++)
						{
							// Exchange sort: position i ends up holding the best of the remaining
							// teams, e.g. points 4, 8, 6 end in the order 8, 6, 4.
							if (Parent.TeamList[poolName][teams[g[j]]].Points > Parent.TeamList[poolName][teams[g[i]]].Points)
							{
								int swap = g[i];

								g[i] = g[j];
								g[j] = swap;
							}
							else if(Parent.Mode != GameInstance.GameMode.Test)
                            {
								if (Parent.TeamList[poolName][teams[g[j]]].Points == Parent.TeamList[poolName][teams[g[i]]].Points && Parent.TeamList[poolName][teams[g[j]]].CalculateNRR(Parent.MaximumOvers) > Parent.TeamList[poolName][teams[g[i]]].CalculateNRR(Parent.MaximumOvers))
								{
									int swap = g[i];

									g[i] = g[j];
									g[j] = swap;
								}
							}
						}
					}
				}
				else
				{
					// In a domestic league the order is _Points, then wins, then draws.
					for (int i = 0; i < teams.Count; i++)
					{
						for (int j = i + 1; j < teams.Count; j++)
						{
							if (Parent.TeamList[poolName][teams[g[j]]]._Points > Parent.TeamList[poolName][teams[g[i]]]._Points)
							{
								int swap = g[i];

								g[i] = g[j];
								g[j] = swap;
							}
							else
							{
								if (Parent.TeamList[poolName][teams[g[j]]]._Points == Parent.TeamList[poolName][teams[g[i]]]._Points)
								{
									if ((Parent.TeamList[poolName][teams[g[j]]].Wins > Parent.TeamList[poolName][teams[g[i]]].Wins) ||
									   (Parent.TeamList[poolName][teams[g[j]]].Wins == Parent.TeamList[poolName][teams[g[i]]].Wins && Parent.TeamList[poolName][teams[g[j]]].Draws > Parent.TeamList[poolName][teams[g[i]]].Draws))
									{
										int swap = g[i];

										g[i] = g[j];
										g[j] = swap;
									}
								}
							}
						}
					}
				}

				#endregion


				#region Adding a row for each team

				// Position
				int position = 0;
				int lineNum = 0;

				MenuList ml = null;

				// Loop
				for (int i = 0; i < teams.Count; i++)
				{
					// Test mode has no NRR column; its POINTS column is twice as wide and shows
					// two decimals in a domestic league.
					if (Parent.Mode == GameInstance.GameMode.Test)
					{
						ml =  new MenuListValueColumns(
							60,
							yPos,
							OpenGL.INNER_WIDTH - 60,
							yPos + UICore.BUTTON_HEIGHT,
							teams[g[i]],
							position,
							new string[] { "P", "W", "L", "D", "POINTS" },
							new object[]
							{
								Parent.TeamList[poolName][teams[g[i]]].Played.ToString(),
								Parent.TeamList[poolName][teams[g[i]]].Wins.ToString(),
								Parent.TeamList[poolName][teams[g[i]]].Losses.ToString(),
								Parent.TeamList[poolName][teams[g[i]]].Draws.ToString(),
                                Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0 ? Parent.TeamList[poolName][teams[g[i]]].Points.ToString() : Parent.TeamList[poolName][teams[g[i]]].Points.ToString("f2")
							},
							new float[] { 50f, 50f, 50f, 50f, 100f });
					}
					else
					{
						// Limited-overs table: P, W, L, D, points and NRR, with NRR worked out
						// from OldMaximumOvers and printed to two decimals.
						ml =  new MenuListValueColumns(
							60,
							yPos,
							OpenGL.INNER_WIDTH - 60,
							yPos + UICore.BUTTON_HEIGHT,
							teams[g[i]],
							position,
							new string[] { "P", "W", "L", "D", "P", "NRR" },
							new object[]
							{
								Parent.TeamList[poolName][teams[g[i]]].Played.ToString(),
								Parent.TeamList[poolName][teams[g[i]]].Wins.ToString(),
								Parent.TeamList[poolName][teams[g[i]]].Losses.ToString(),
								Parent.TeamList[poolName][teams[g[i]]].Draws.ToString(),
								Parent.TeamList[poolName][teams[g[i]]].Points.ToString(),
								Parent.TeamList[poolName][teams[g[i]]].CalculateNRR(Parent.OldMaximumOvers).ToString("f2")
							},
							new float[] { 50f, 50f, 50f, 50f, 50f, 100f });
					}

					_option.Add(ml);

					yPos += UICore.BUTTON_HEIGHT + 5;
				}

				#endregion


				#region Column headers

				if (teams.Count < 8)
				{
					_option.Add(new MenuOption(60, yPos, OpenGL.INNER_WIDTH - 60, yPos + 30, lines, -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.White, overrideColor = Color.Gold, Center = false });
					yPos += 35;
				}

				int sX = 50;
				int sZ = sX * 2;

				// h is the index in _option of the first team row: one ahead of it for a NEXT line
				// above the table, and the pool selector counted as four entries.
				int h = teams.Count < 8 ? (hasTitleBox && Parent.TournamentPools > 1 ? 4 : 0) : (hasTitleBox && Parent.TournamentPools > 1 ? 5 : 1);

				#region Header labels above the columns

				// Every insert at h pushes the first team row to h + 1, so after h++ the row is at
				// _option[h] again. Each header label thus lines up over the next column of that
				// row.
				int cs = ((_option[h] as MenuListValueColumns).ColumnStart);
				_option.Insert(h,  new MenuOption(cs, topPos, cs + sX, topPos + 25, "P", -1, true) { overrideColor = Color.DarkSlateGray });

				h++;
				cs = ((_option[h] as MenuListValueColumns).GetColumnStart(1));
				_option.Insert(h,  new MenuOption(cs, topPos, cs + sX, topPos + 25, "W", -1, true) { overrideColor = Color.DarkSlateGray });

				h++;
				cs = ((_option[h] as MenuListValueColumns).GetColumnStart(2));
				_option.Insert(h,  new MenuOption(cs, topPos, cs + sX, topPos + 25, "L", -1, true) { overrideColor = Color.DarkSlateGray });

				h++;
				cs = ((_option[h] as MenuListValueColumns).GetColumnStart(3));
				_option.Insert(h,  new MenuOption(cs, topPos, cs + sX, topPos + 25, "D", -1, true) { overrideColor = Color.DarkSlateGray });

				h++;
				cs = ((_option[h] as MenuListValueColumns).GetColumnStart(4));
				// The points label takes the double width only in a domestic league in Test mode,
				// where the POINTS column is 100 wide.
				_option.Insert(h,  new MenuOption(cs, topPos, cs + ((Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0 || Parent.Mode != GameInstance.GameMode.Test) ? sX : sZ), topPos + 25, "P", -1, true) { overrideColor = Color.DarkSlateGray });

				h++;
				// NRR exists only outside Test mode, so its label is skipped there.
				if (Parent.Mode != GameInstance.GameMode.Test)
				{
					cs = ((_option[h] as MenuListValueColumns).GetColumnStart(5));
					_option.Insert(h,  new MenuOption(cs, topPos, cs + sZ, topPos + 25, "NRR", -1, true) { overrideColor = Color.DarkSlateGray });
				}

				#endregion

				#endregion
			}
		}

		/// <summary>
		/// Process input for this state
		/// </summary>
		/// <param name="ms">Milliseconds elapsed</param>
		public override void ProcessInput(float ms)
		{
			#region Releasing the match instances, finding the current pool, and creating the options for the menu
			// One-time setup on the first input pass after this state becomes active.
			if (firstRun)
			{
				// Release the match instances
				if (Parent.Index == -1)
				{
					// Player descriptions and the match's field, ball, pitch and time instances
					// are released only when Parent has no index and no child states.
					if (Parent.Child == null || Parent.Child.Count == 0)
					{
						foreach (string n in PlayerDescriptionManager.Instance.List.Keys)
						{
							PlayerDescriptionManager.Instance.List[n].Dispose();
						}

						// Garbage collection
						Field.ClearInstances(Parent);
						Ball.ClearInstances(Parent);
						Pitch.ClearInstances(Parent);
						TimeManager.Instance.ClearInstances(Parent);
						Parent.Dispose();
					}
				}

				// Team information
				Parent.BattingTeam = "";
				Parent.BowlingTeam = "";

				// Collect garbage
				GC.Collect();
				// Waiting for finalizers lets the disposals above finish before the menu is built.
				GC.WaitForPendingFinalizers();

				// InningNumber -1 and cleared statistics mark that no innings is in progress while
				// standings are shown.
				Parent.InningNumber = -1;
				Parent.InningStatistics = null;
				firstRun = false;

				// The pools as they are now, so the check below does not take this first pass for a
				// change of pools and send the standings back to the first pool.
				prevPools = Parent.TournamentPools;
				// Find the first pool with a game left
				for (int p = 0; p < Parent.TournamentPools; p++)
				{
					// Picks the first pool that still has a next game; if none has one, pool keeps
					// its current value.
					string poolName = Parent.GetPoolName(p);
					TournamentFixture game = Parent.GetNextGame(poolName);

					if (game != null)
					{
						pool = p;
						break;
					}
				}

				Parent.InningStatistics = null;
				
				CreateMenu();
			}
			#endregion

			// The pool count changed since the last pass, so the table restarts at pool 0 and is
			// rebuilt.
			if (prevPools != Parent.TournamentPools)
			{
				prevPools = Parent.TournamentPools;
				pool = 0;
				CreateMenu();
			}

			// While an error is pending, any click or key press clears it and nothing else is
			// handled on that pass.
			if (error != 0)
			{
				if (SDL.MouseClicked == true || SDL.KeyPressed == true)
				{
					error = 0;
				}
			}
			else
			{
				#region Starting the new fixture, ie Continue button

				// gameOver stays true only if no pool has a next game, which means the current
				// round is exhausted.
				bool gameOver = true;

				if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0)
				{ 
				    for (int p = 0; p < Parent.TournamentPools; p++)
				    {
				    	string poolName = Parent.GetPoolName(p);
				    	TournamentFixture game = Parent.GetNextGame(poolName);

				    	if (game != null)
				    	{
				    		gameOver = false;
				    		break;
				    	}
				    }
				}
				else
				{
					// Domestic leagues try pool indices 0 to 25 and skip any index whose name
					// comes back null.
					for(int p = 0; p < 26; p++)
                    {
						string pName = Parent.GetPoolName(p);

						TournamentFixture game = pName == null ? null :  Parent.GetNextGame(pName);

						if(game != null)
                        {
							gameOver = false;
							break;
                        }
                    }
				}

				// Outside a series, with games finished in every pool, no child states and the
				// tournament not done, the next round is started from the first pool and the table
				// rebuilt.
				if (Parent.IsSeries == false && Parent.IsTournamentDone == false && gameOver == true && Parent.Child.Count == 0)
				{
					Parent.StartNextGame(Parent, Parent.GetPoolName(Parent.FindFirstPool()), 1, false);
					CreateMenu();
				}
				else
				{
					// Selection and Escape handling run first; a click only acts when _index holds
					// an option id.
					UpdateOptionIndex(null);

					ProcessESC(true, null);

					if (SDL.LeftButton && _index != -1)
					{
						SDL.Clear(false, 300);
						// Statistics are cleared before leaving, so the next screen does not see a
						// stale innings.
						Parent.InningStatistics = null;

						switch (_index)
						{
							#region Pause screen

							// Ids 13, 20, 6, 11 and 12 fade this screen out, then push the
							// matching state with the same Parent.
							case 13:
								ModalRenderFadeOut(() =>
								{
									GameState gs = new GameStateGameMenu();
									gs.Parent = Parent;
									Parent.State.Push(gs);
									this.fadedOut = false;
								});
								break;

							#endregion

							#region Manage

							case 20:
								ModalRenderFadeOut(() =>
								{
									GameState gs = new GameStateTournamentTeams();
									gs.Parent = Parent;
									Parent.State.Push(gs);
									this.fadedOut = false;
								});
								break;

							#endregion

							#region Records

							case 6:
								ModalRenderFadeOut(() =>
								{
									GameState gs = new GameStatePlayerRecords();
									gs.Parent = Parent;
									Parent.State.Push(gs);
									this.fadedOut = false;
								});
								break;

							#endregion

							#region Fixtures

							case 11:
								ModalRenderFadeOut(() =>
								{
									// The fixtures screen opens on the pool shown here.
									GameState gs = new GameStateTournamentFixtures(pool);
									gs.Parent = Parent;
									Parent.State.Push(gs);
									this.fadedOut = false;
								});
								break;

							#endregion

							#region Fixtures (pull-out)

							// Ids 9001 to 9004 come from the pull-out menu: it closes, this screen
							// animates out, and then the new state opens.
							case 9001:
								AnimateOutPullout(() =>
								{
									AnimateOut(ProcessVisual, () =>
									{
										GameState gs = new GameStateTournamentFixtures(pool);
										gs.Parent = Parent;
										Parent.State.Push(gs);
										this.fadedOut = false;
									});
								});
								break;

							#endregion

							#region Career stats

							case 12:
								ModalRenderFadeOut(() =>
								{
									GameState gs = new GameStateTournamentResults();
									gs.Parent = Parent;
									Parent.State.Push(gs);
									this.fadedOut = false;
								});
								break;

							#endregion

							#region Series player records

							case 9002:
								AnimateOutPullout(() =>
								{
									AnimateOut(ProcessVisual, () =>
									{
										GameState gs = new GameStateGamePlayerRecordsMenu();
										gs.Parent = Parent;
										Parent.State.Push(gs);
										this.fadedOut = false;
									});
								});
								break;

							#endregion

							#region Career menu

							case 9003:
								AnimateOutPullout(() =>
								{
									// The career menu opens only in a player career; for a manager
									// the pull-out just closes.
									if (Parent.isManager == false && Parent.IsCareer == true)
									{
										AnimateOut(ProcessVisual, () =>
										{
											GameState gs = new GameStateGameCareerMenu();
											gs.Parent = Parent;
											Parent.State.Push(gs);
											this.fadedOut = false;
										});
									}
								});
								break;

							#endregion

							#region Files

							case 9004:
								AnimateOutPullout(() =>
								{
									AnimateOut(ProcessVisual, () =>
									{
										Parent.AddState(new GameStateGameFileMenu(), false);
									});
								});
								break;

							#endregion

							#region Before Pool Selection

							// Steps to the previous pool via FindPool and records it in LastPool
							// before rebuilding the table.
							case 0:
								if (pool > 0)
								{
									pool = Parent.FindPool(pool, -1);
								}
								Parent.LastPool = pool;
								CreateMenu();
								break;

							#endregion

							#region After Pool Selection

							// Same as case 0, stepping forward while pool is below the last index.
							case 1:
								if (pool < Parent.TournamentPools - 1)
								{
									pool = Parent.FindPool(pool, 1);
								}
								Parent.LastPool = pool;
								CreateMenu();
								break;

							#endregion

							#region Player Pull up

							// Scrolls up one step, down to a floor of 0.
							case 3:
								if (start > 0)
								{
									start--;
								}
								CreateMenu();
								break;

							#endregion

							#region Player Pull down

							case 4:
								string poolName = Parent.GetPoolName(pool);

								Font f = Theme.DefaultFont;
								Size fs = f.Measure("P");

								// Estimates how many result rows fit under the table. For example,
								// with eight teams, a 20-pixel font and an inner height of 720:
								// sStart = 75 + 38 + 8 × 25 + 50 = 363, sEnd = 610, and showCount
								// = 247 / 25 = 9.
								int sEnd = (OpenGL.INNER_HEIGHT - 75) - 35;
								int sStart = 75 + 38 + Parent.TeamList[poolName].Keys.Count * (fs.Height + 5) + 25 + 25;
								int showCount = (sEnd - sStart) / (fs.Height + 5);

								// Scrolls down only while start stays below the result count minus
								// the rows that fit.
								if (start < Parent.TournamentResult.Count - showCount)
								{
									start++;
								}
								CreateMenu();
								break;

							#endregion
						}
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// Indicates if the final result is waiting to be shown
		/// </summary>
		public bool ShowDone
		{
			// True only once the tournament is done and this is not a career.
			get
			{
				// AFTER finals have been played - not before the tournament has started
				if(Parent.IsTournamentDone == true)
                {
					if (Parent.IsCareer == true)
					{
						return false;
					}

					return true;
				}
				
				return false;
			}
		}

		/// <summary>
		/// Process visuals
		/// </summary>
		/// <param name="ms">Milliseconds elapsed</param>
		public override void ProcessVisual(float ms, float ms2)
		{
			#region 'The State is invalid', 'In background mode', 'Simulate until next game', and 'Simulate until next format'

			// Invalid states skip rendering entirely.
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}

			// Background?
			if (Parent.Child.Count > 0)
			{
				// While Parent has child states, only a progress screen is drawn.
				UICore.ShowProgress(
						0,
						1,
						"Doing some plumbing",
						true, false, false, true);
				return;
			}

			// Simulate first game
			if (Parent.SimulateUntilGame == true || Parent.SimulateUntilNextFormat == true)
			{
				UICore.ShowProgress(
							0,
							1,
							"Doing some plumbing",
							true, false, false, true);
				return;
			}

			#endregion

			#region Title head

			// Draw background
			BackgroundManager.Instance.Draw(this, true);

			if (Parent.IsTournament == true)
			{

				// The header shows the domestic league name when one is set, and the tournament
				// name otherwise.
				if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0)
				{
					UIHeaderManager.Instance.ShowHeader(Parent.TournamentName, true, "Back", true, () =>
					{
						this.ForceESC();
					});
				}
				else
				{
					UIHeaderManager.Instance.ShowHeader(Parent.DomesticLeague, true, "Back", true, () =>
					{
						this.ForceESC();
					});
				}
			}
			else
			{
				if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0)
				{
					UIHeaderManager.Instance.ShowHeader(Parent.TournamentName, true, "Back", true, () =>
					{
						this.ForceESC();
					});
				}
				else
				{
					UIHeaderManager.Instance.ShowHeader(Parent.DomesticLeague, true, "Back", true, () =>
					{
						this.ForceESC();
					});
				}
			}

			string poolName = Parent.GetPoolName(pool);

			#endregion

			#region Series name and calendar date header

			// Get the date of the NEXT match
			if (Parent.IsCareer == true ||Parent.isManager == true)
			{
				string seriesName = "";
				if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0)
				{
					seriesName = Parent.TournamentName;
				}
				else
				{
					seriesName = Parent.DomesticLeague;
				}

				string playerName = Parent.isManager == true ? Parent.managerName : Parent.FindCareerPlayer();

				// date starts at the stored calendar day; newDate is set by the loop only when the
				// player's team is found in a fixture from the current game onward.
				DateTime date = new DateTime(Parent.calendarYear, Parent.calendarMonth, Parent.calendarDay);

				DateTime newDate = DateTime.Now;

				// Work out the days count
				int offDays = 0;
				// Walks the pool's fixtures, counting offDays for each one and skipping games
				// already played. It stops at the first fixture from the current game on that
				// involves the player's team.
				for (int o = 0; o < Parent.TournamentFixtures[poolName].Count; o++)
				{
					if (o >= Parent.TournamentFixtures[poolName].Count)
						break;

					string myTeam = Parent.isManager == true ? Parent.managerTeam : TeamManager.Instance.FindTeamName(playerName, Parent.TournamentFixtures[poolName][o].Team1, Parent.TournamentFixtures[poolName][o].Team2);
					bool playedIn = myTeam == Parent.TournamentFixtures[poolName][o].Team1 || myTeam == Parent.TournamentFixtures[poolName][o].Team2;
					offDays++;

					if (o < Parent.TournamentGameNumber[poolName])
					{
						continue;
					}

					// At the current game, the date is final if the player's team plays in it;
					// otherwise the walk moves on.
					if (o == Parent.TournamentGameNumber[poolName])
					{
						if (playedIn == false)
						{
							continue;
						}

						newDate = new DateTime(date.Year, date.Month, date.Day);
						break;
					}

					int bestOf = 1;
					// From the third fixture onward, bestOf rises to 2 when neither of the two
					// fixtures before it shares a team with it.
					if (o > bestOf)
					{
						bool foundMatch = false;
						for (int oo = 1; oo <= 2; oo++)
						{
							string t1 = Parent.TournamentFixtures[poolName][o - oo].Team1;
							string t2 = Parent.TournamentFixtures[poolName][o - oo].Team2;

							string t3 = Parent.TournamentFixtures[poolName][o].Team1;
							string t4 = Parent.TournamentFixtures[poolName][o].Team2;

							if (t1 == t3 || t1 == t4 || t2 == t3 || t2 == t4)
							{
								foundMatch = true;
								break;
							}
						}
						if (foundMatch == false)
						{
							bestOf++;
						}
					}

					if (playedIn == true)
					{
						newDate = new DateTime(date.Year, date.Month, date.Day);
						break;
					}

					// Once more fixtures have been counted than bestOf allows, the date moves on
					// three days when its day is a multiple of six and two days otherwise. The
					// count then starts again.
					if (offDays > bestOf)
					{
						if (Parent.MaximumOvers < 21)
						{
							if (date.Day % 6 == 0)
							{
								date = date.AddDays(3);
							}
							else
							{
								date = date.AddDays(2);
							}
						}
						else
						{
							if (date.Day % 6 == 0)
							{
								date = date.AddDays(3);
							}
							else
							{
								date = date.AddDays(2);
							}
						}

						offDays = 0;
					}
				}

				date = new DateTime(Parent.calendarYear, Parent.calendarMonth, Parent.calendarDay);


				// Get the number of days between the two dates
				int days = (int)newDate.Subtract(date).TotalDays;

				// Show the new message
				string name = seriesName + " - " + Strings.Pad(Parent.calendarDay, 2, '0') + "." + Strings.Pad(Parent.calendarMonth, 2, '0') + "." + Strings.Pad(Parent.calendarYear % 100, 2, '0');

				UIHeaderManager.Instance.ShowHeader(name, true, "Back", true, () =>
				{
					this.ForceESC();
				});

			}

            #endregion

            OpenGL.Color3(1f, 1f, 0f);

            // Remember done state
            Parent.CheckDone(poolName);

            #region DOMESTIC LEAGUE AND STAGE BIT

            // In a single-pool domestic league still under way, the current stage name is centred
            // near the top of the screen.
            Font f2 = Theme.DefaultFont;
            // Info bits
            if (Parent.isTournamentDone == false)
			{
				OpenGL.SetColour(Color.Yellow);
                if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0 && Parent.TournamentPools < 2)
                {
                    Size s = f2.Measure(Parent.DomesticStage);
                    Theme.DefaultFont.Render(OpenGL.INNER_WIDTH / 2 - s.Width / 2, 72, Parent.DomesticStage);
                }
			}
			#endregion

			OpenGL.SetColour(Color.White);

			#region Missing pool

			// If the stored pool index no longer names a pool in TeamList, the view falls back to
			// the first pool.
			if (Parent.TeamList.ContainsKey(poolName) == false)
			{
				pool = Parent.FindFirstPool();
				poolName = Parent.GetPoolName(pool);
			}

			#endregion

			#region Drawing options and cursor, plus info fade

			// Options, the back control and the cursor are drawn in that order, then the fade-in
			// is advanced.
			RenderBase(ms);

			RenderBack(ms);

			RenderCursor();

			ProcessFadeIn();

			#endregion
		}
		#endregion
	}
}
