/*
 * Shows one career player's bowling and batting records for T20, one-day and Test play, as a row
 * per mode that expands into stat columns and form graphs. SetupStats fills valid with the career
 * player, and CreateMenu then rebuilds every menu entry from one of three sources: the whole
 * career total, the live season description, or the last stored career-history entry. Tapping a
 * mode row toggles that mode's key in the shared expanded set and rebuilds the menu, and the
 * header toggle flips cumulative and rebuilds both. Column header labels are inserted at the top
 * of the list only after all rows exist.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Graphics;
using Utility;
using static Utility.Graphics.OpenGL;

namespace Cricket.Main
{
	[Serializable()]
	public class GameStateGameCareerRecordsMenu : GameStateGamePlayerBaseRecords 
	{
		/// <summary>
		/// Fixed display order of the modes; HandleTap maps a tapped row id back into this array,
		/// so the order must match the ids CreateMenu hands out.
		/// </summary>
		GameInstance.GameMode[] MODES = { GameInstance.GameMode.T20, GameInstance.GameMode.OneDay, GameInstance.GameMode.Test } ;

		public GameStateGameCareerRecordsMenu(bool cumulative) : base() 
		{
			SampleTutorialText = "Tap on a mode to reveal/hide their full stats.";
			this.cumulative = cumulative;
			shouldAnimate = false;
			enterAnimate = false;
			firstRun = true;
		}

		public override void DidScroll(int dir)
		{
		}
			
		/// <summary>
		/// Rebuilds the whole option list from scratch, so any change to cumulative, valid or
		/// expanded only shows after this runs again.
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
            _option = new List<MenuOption>();

            // yo is the header baseline; the first mode row starts 30 pixels lower so the column
            // labels inserted at the end sit above it.
            int yo = 60;
            int y = yo; 

            y += 30;
			// s numbers rows across all modes and players; with the single player SetupStats adds,
			// s runs 0, 1, 2 in MODES order, giving row ids 10 to 12.
			int s = 0;
			foreach(GameInstance.GameMode mode in MODES)
			{
				// The mode's integer value as a string is the key stored in expanded for this row.
				string stat = ((int)mode).ToString();

				foreach(string p in valid)
				{
					int matches = 0, wickets = 0, runsConceded = 0, balls = 0;
					string best = "-";

					// -1 marks a rate that has no value, and the rows later print "-" for anything
					// below zero.
					float stat_bowlingAve = -1, stat_bowlingEcon = -1, stat_bowlingSR = -1;
					int fw = 0, tw = 0;

					PlayerDescription d = PlayerDescriptionManager.Instance.List[p];

					// Source order: the all-time total when cumulative, else the live description
					// if it is for this mode, else the newest career-history entry; with none of
					// these the zero and -1 defaults stay.
					if(cumulative)
					{
						CareerDescription c = PlayerDescriptionManager.Instance.List[p].GetTotalCareer(mode);
						matches = c.matches;
						wickets = c.wickets;
						runsConceded = c.runsConceded;
						balls = c.balls;
						// Best figures read as wickets/runs, e.g. 5 wickets for 23 runs gives
						// "5/23"; no wickets gives "-".
						best = c.bWickets > 0 ? c.bWickets+"/"+c.bRuns : "-";
						stat_bowlingAve = c.BowlingAve;
						stat_bowlingEcon = c.Econ;
						stat_bowlingSR = c.BowlingSR;
						// Test counts five- and ten-wicket hauls, while the shorter modes count
						// four- and five-wicket hauls, so the two fields swap meaning by mode.
						fw = mode == GameInstance.GameMode.Test ? c.fwHauls : c.fwHauls2;
						tw = mode == GameInstance.GameMode.Test ? c.twHauls : c.fwHauls;
					}
					else
					if(d.Mode == mode)
					{
						// The live description has no match count here; -1 makes the GAMES row
						// print "-".
						matches = -1;
						wickets = d.Wickets;
						runsConceded = d.RunsConceded;
						balls = d.Balls;
						best = d.MostWickets > 0 ? d.MostWickets+"/"+d.MostRuns : "-";
						stat_bowlingAve = d.BowlingAverage;
						stat_bowlingEcon = d.BowlingEconomy;
						stat_bowlingSR = d.BowlingStrikeRate;
						fw = mode == GameInstance.GameMode.Test ? d.FiveWicketHauls : d.FourWicketHauls;
						tw = mode == GameInstance.GameMode.Test ? d.TenWicketHauls : d.FiveWicketHauls;
					}
					else
					if(PlayerDescriptionManager.Instance.List[p].careerHistory.ContainsKey(mode))
					if(PlayerDescriptionManager.Instance.List[p].careerHistory[mode].Count > 0)
					{
						// Takes the last entry of the mode's history, which the ContainsKey and
						// Count checks above guard against a missing or empty list.
						CareerDescription c = PlayerDescriptionManager.Instance.List[p].careerHistory[mode][PlayerDescriptionManager.Instance.List[p].careerHistory[mode].Count-1];
						matches = c.matches;
						wickets = c.wickets;
						runsConceded = c.runsConceded;
						balls = c.balls;
						best = c.bWickets > 0 ? c.bWickets+"/"+c.bRuns : "-";
						stat_bowlingAve = c.BowlingAve;
						stat_bowlingEcon = c.Econ;
						stat_bowlingSR = c.BowlingSR;
						fw = mode == GameInstance.GameMode.Test ? c.fwHauls : c.fwHauls2;
						tw = mode == GameInstance.GameMode.Test ? c.twHauls : c.fwHauls;
					}

					int btotalInnings = 0, btotalNotOuts = 0, btotalRuns = 0;
					int stat_hundreds = 0, stat_fifties = 0, stat_fours = 0, stat_sixes = 0;
					string stat_highestScore = "-";
					float stat_battingAve = -1, stat_battingSR = -1;

					if (cumulative)
					{
						CareerDescription c = PlayerDescriptionManager.Instance.List[p].GetTotalCareer(mode);
						btotalInnings = c.innings;
						btotalNotOuts = c.notOuts;
						btotalRuns = c.runs;
						// An asterisk marks a not-out highest score, e.g. 87 not out shows "87*".
						stat_highestScore = c.highestScore + (c.highestNotOut ? "*" : "");
						stat_battingAve = c.BattingAve;
						// Strike rate is runs per 100 balls: 450 runs off 300 balls gives 150; no
						// balls faced leaves -1.
						stat_battingSR = c.ballsFaced > 0 ? (float)c.runs / c.ballsFaced * 100f : -1f;
						stat_hundreds = c.hundreds;
						stat_fifties = c.fifties;
						stat_fours = c.fours;
						stat_sixes = c.sixes;
					}
					else
					if (d.Mode == mode)
					{
						btotalInnings = d.Innings;
						btotalNotOuts = d.NotOuts;
						btotalRuns = d.Runs;
						stat_highestScore = d.HighestScore + (d.HighestNotOut ? "*" : "");
						stat_battingAve = d.BattingAverage;
						stat_battingSR = d.StrikeRate;
						stat_hundreds = d.Hundreds;
						stat_fifties = d.Fifties;
						stat_fours = d.Fours;
						stat_sixes = d.Sixes;
					}
					else
					if (PlayerDescriptionManager.Instance.List[p].careerHistory.ContainsKey(mode))
					if (PlayerDescriptionManager.Instance.List[p].careerHistory[mode].Count > 0)
					{
						CareerDescription c = PlayerDescriptionManager.Instance.List[p].careerHistory[mode][PlayerDescriptionManager.Instance.List[p].careerHistory[mode].Count - 1];
						btotalInnings = c.innings;
						btotalNotOuts = c.notOuts;
						btotalRuns = c.runs;
						stat_highestScore = c.highestScore + (c.highestNotOut ? "*" : "");
						stat_battingAve = c.BattingAve;
						stat_battingSR = c.ballsFaced > 0 ? (float)c.runs / c.ballsFaced * 100f : -1f;
						stat_hundreds = c.hundreds;
						stat_fifties = c.fifties;
						stat_fours = c.fours;
						stat_sixes = c.sixes;
					}

					// Net average is batting minus bowling average, e.g. 35.5 - 28.2 = 7.3, cast
					// to 7 (the cast truncates toward zero); -9999 flags that one side is missing,
					// and the DIFF cell then shows "-".
					float stat_netAve = (stat_battingAve >= 0 && stat_bowlingAve >= 0) ? stat_battingAve - stat_bowlingAve : -9999;
					int stat_compareAve = (int)stat_netAve;
					string modeString = GameInstance.GAME_MODE_ID[(int)mode];

					// Row id 10 + s is what HandleTap receives when this mode row is tapped.
					MenuList ml = new MenuListValueColumns(35, y, INNER_WIDTH - 35, y + UICore.BUTTON_HEIGHT, modeString,
						10 + s, new string[] { "RUNS", "WKT", "DIFF" }, new string[] { btotalRuns.ToString(), wickets.ToString(), (wickets > 0 && stat_compareAve > -9999) ? stat_compareAve.ToString() : "-" },
						new float[] { 150, 150, 150 });
					_option.Add(ml);

					y += UICore.BUTTON_HEIGHT + 5;
					int xos = 35;

					int xlimit = 200;

	                // startY is the top of the expanded block; each column resets y to it so
	                // columns line up side by side.
	                int tempY = y;
	                int startY = y;
	                bool graphSet = false;
	                int graphPad = 0;

					// Batting detail is only built for an expanded mode with at least one innings:
					// two 200-pixel columns of five rows, the first at x 35 and the second at 240.
					if (expanded.Contains(stat))

					{
						if (btotalInnings > 0)
						{
							_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "INNINGS||"+btotalInnings,
								-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White}
							);
							y += UICore.ROW_HEIGHT + 2;
							_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "NOT OUTS||"+btotalNotOuts,
								-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White}
							);
							y += UICore.ROW_HEIGHT + 2;
							_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "RUNS||"+btotalRuns,
								-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White}
							);
							y += UICore.ROW_HEIGHT + 2;
							_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "BEST||"+stat_highestScore,
								-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White}
							);
							y += UICore.ROW_HEIGHT + 2;
							_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "AVE||"+(stat_battingAve >= 0 ? stat_battingAve.ToString ("f2") : "-"),
								-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White}
							);
							y += UICore.ROW_HEIGHT + 2;
							// Second batting column starts back at the block top, 5 pixels right
							// of the first.
							y = startY;
							xos += xlimit + 5;
							_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "STRIKE RATE||"+(stat_battingSR >= 0 ? stat_battingSR.ToString ("f2") : "-"),
								-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White}
							);
							y += UICore.ROW_HEIGHT + 2;
							_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "HUNDREDS||"+stat_hundreds,
								-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White}
							);
							y += UICore.ROW_HEIGHT + 2;
							_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "FIFTIES||"+stat_fifties,
								-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White}
							);
							y += UICore.ROW_HEIGHT + 2;
							_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "FOURS||"+stat_fours,
								-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White}
							);
							y += UICore.ROW_HEIGHT + 2;
							_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "SIXES||"+stat_sixes,
								-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White}
							);
							y += UICore.ROW_HEIGHT + 2;

							y+=5;

							// When the player also bowled, the batting graph goes under the
							// batting columns so the bowling columns can take the space to the
							// right; otherwise it sits beside the columns from tempY.
							if(balls>0)
							{
	                            int x1 = xos + xlimit;
	                            int y1 = y + 5 * (UICore.ROW_HEIGHT + 2)-2;

	                            // A missing history falls back to a one-element array, so the
	                            // Length > 1 test skips the graph for both no data and a single
	                            // point.
	                            float[] formHistory = d.BattingFormHistory.ContainsKey(mode) ? d.BattingFormHistory[mode].ToArray() : new float[1];
	                            if (formHistory.Length > 1)
	                            {
	                                string[] xt = new string[formHistory.Length];
	                                string[] yt = new string[5];

	                                float start = float.MaxValue;
	                                float end = float.MinValue;
	                                for (int i = 0; i < formHistory.Length; i++)
	                                {
	                                    // Each x tick label is a dot, one per form sample.
	                                    xt[i] = ".";
	                                    start = Math.Min(start, formHistory[i]);
	                                    end = Math.Max(end, formHistory[i]);
	                                }

	                                // Pads the value range so the line does not touch the graph
	                                // edges: samples from 10 to 20 give end 22, then start 10 -
	                                // (22 - 7.6... ) i.e. 10 - 12 * 0.2 = 7.6, since start uses
	                                // the already widened end.
	                                end += (end - start) * 0.2f;
	                                start -= (end - start) * 0.2f;

	                                for (int i = 0; i < yt.Length; i++)
	                                {
	                                    // Five y labels rise from start in equal steps: for 7.6 to
	                                    // 22 the step is 2.88, giving 7.600, 10.480, 13.360,
	                                    // 16.240 and 19.120.
	                                    yt[i] = (start + (end - start) / ((float)yt.Length) * i).ToString("f3");
	                                }

	                                _option.Add(new MenuLineGraph(xos, y, x1, y1, "PERFORMANCE INDICATOR", formHistory, start, end, xt, yt));

	                                graphSet = true;
	                                // Remembers the graph height so that, after both sections, y
	                                // skips past the graph before the next mode row.
	                                graphPad = 5 * UICore.ROW_HEIGHT + 2 - 2;
								}

								// Moves the bowling columns past the batting graph's width.
								xos += xlimit + 5;
							}
							else
							{
								// With no bowling, the graph goes to the right of the two batting
								// columns with an extra 40-pixel gap.
								xos += xlimit + 45;
	                            int x1 = xos + xlimit;
	                            int y1 = y;
	                            float[] formHistory = d.BattingFormHistory.ContainsKey(mode) ? d.BattingFormHistory[mode].ToArray () : new float[1];
	                            if (formHistory.Length > 1)
	                            {
	                                string[] xt = new string[formHistory.Length];
	                                string[] yt = new string[5];

									float start = float.MaxValue;
									float end = float.MinValue;
									for(int i = 0; i < formHistory.Length; i++)
									{
										xt[i] = ".";
										start = Math.Min(start, formHistory[i]);
										end = Math.Max(end, formHistory[i]);
									}

									end += (end - start) * 0.2f;
									start -= (end - start) * 0.2f;

									for(int i = 0; i < yt.Length; i++)
									{
										// In this placement the labels are built from end downward
										// instead of from start upward.
										yt[i] = (end + (start - end) / ((float)yt.Length) * i).ToString("f3");
									}

									_option.Add(new MenuLineGraph(xos, tempY, x1, y1, "PERFORMANCE INDICATOR", formHistory, start, end, xt, yt));
									y += 20;
								}
							}
						}
					}

					// Bowling detail is built for an expanded mode only when balls were bowled;
					// xos continues from wherever the batting section left it, or stays at 35 if
					// there was no batting.
					if (expanded.Contains(stat))

					if (balls > 0)
					{
						// Bowling rows use a slate grey background to set them apart from the
						// batting rows.
						y = startY;
						_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "GAMES||"+(matches > 0 ? matches.ToString () : "-"),
							-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White}
						);
						y += UICore.ROW_HEIGHT + 2;
						_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "WICKETS||"+wickets,
							-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White}
						);
						y += UICore.ROW_HEIGHT + 2;
						_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "RUNS CONCEDED||"+runsConceded,
							-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White}
						);
						y += UICore.ROW_HEIGHT + 2;
						_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "BALLS||"+balls,
							-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White}
						);
						y += UICore.ROW_HEIGHT + 2;
						_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "AVE||"+(stat_bowlingAve >= 0 ? stat_bowlingAve.ToString ("f2") : "-"),
							-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White}
						);
						y += UICore.ROW_HEIGHT + 2;
						y = startY;
						xos += xlimit + 5;
						_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "STRIKE RATE||"+(stat_bowlingSR >= 0 ? stat_bowlingSR.ToString ("f2") : "-"),
							-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White}
						);
						y += UICore.ROW_HEIGHT + 2;
						_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "ECONOMY||"+(stat_bowlingEcon >= 0 ? stat_bowlingEcon.ToString ("f2") : "-"),
							-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White}
						);
						y += UICore.ROW_HEIGHT + 2;
						_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, "BEST||"+best,
							-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White}
						);
						y += UICore.ROW_HEIGHT + 2;
						// Haul labels follow the same Test versus limited-overs swap as fw and tw
						// above.
						string hauls1 = mode == GameInstance.GameMode.Test ? "FIVE WICKETS" : "FOUR WICKETS";
						string hauls2 = mode == GameInstance.GameMode.Test ? "TEN WICKETS" : "FIVE WICKETS";
						_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, hauls1+"||"+fw,
							-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White}
						);
						y += UICore.ROW_HEIGHT + 2;
						_option.Add(new MenuOption(xos, y, xos + xlimit, y + UICore.ROW_HEIGHT, hauls2+"||"+tw,
							-1, true){ forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = Color.SlateGray, overrideColor = Color.White}
						);
						y += UICore.ROW_HEIGHT + 2;

						y+=5;

						// Same placement rule as batting: with batting shown, the bowling graph
						// goes below the columns; without, it goes to their right from tempY.
						if(btotalInnings>0)
						{
	                        int x1 = xos + xlimit;
	                        int y1 = y + 5 * (UICore.ROW_HEIGHT + 2) - 2;

	                        float[] formHistory = d.BowlingFormHistory.ContainsKey(mode) ? d.BowlingFormHistory[mode].ToArray() : new float[1];
							if (formHistory.Length > 1)
							{
								string[] xt = new string[formHistory.Length];
								string[] yt = new string[5];

								float start = float.MaxValue;
								float end = float.MinValue;
								for(int i = 0; i < formHistory.Length; i++)
								{
									xt[i] = ".";
									start = Math.Min(start, formHistory[i]);
									end = Math.Max(end, formHistory[i]);
								}

								end += (end - start) * 0.2f;
								start -= (end - start) * 0.2f;

								for(int i = 0; i < yt.Length; i++)
								{
									yt[i] = (start + (end - start) / ((float)yt.Length) * i).ToString("f3");
								}

								_option.Add(new MenuLineGraph(xos, y, x1, y1, "PERFORMANCE INDICATOR", formHistory, start, end, xt, yt));

								graphSet = true;
								graphPad = 5 * UICore.ROW_HEIGHT + 2 - 2;
							}
						}
						else
						{
	                        xos += xlimit + 45;
	                        int x1 = xos + xlimit;
	                        int y1 = y;
	                        float[] formHistory = d.BowlingFormHistory.ContainsKey(mode) ? d.BowlingFormHistory[mode].ToArray() : new float[1];
							if (formHistory.Length > 1)
							{
								string[] xt = new string[formHistory.Length];
								string[] yt = new string[5];

								float start = float.MaxValue;
								float end = float.MinValue;
								for(int i = 0; i < formHistory.Length; i++)
								{
									xt[i] = ".";
									start = Math.Min(start, formHistory[i]);
									end = Math.Max(end, formHistory[i]);
								}

								end += (end - start) * 0.2f;
								start -= (end - start) * 0.2f;

								for(int i = 0; i < yt.Length; i++)
								{
									yt[i] = (end + (start - end) / ((float)yt.Length) * i).ToString("f3");
								}

								_option.Add(new MenuLineGraph(xos, tempY, x1, y1, "PERFORMANCE INDICATOR", formHistory, start, end, xt, yt));
								y += 20;
							}
						}

					}

					// Only graphs placed under the columns set graphSet; graphs placed beside the
					// columns add 20 to y directly instead.
					if(graphSet)
					{
						y+=graphPad+20;
					}

				    s++;
				}
			}

			// Column labels above the first row line up with its value columns. Each Insert shifts
			// the list by one, so after inserting at 0 the first mode row is at index 1, and after
			// the next insert it is at index 2.
			if (valid.Count > 0)
			{
				int xlimit = 150;
				int columnX = (_option [0] as MenuListValueColumns).ColumnStart;
				_option.Insert (0, new MenuOption (columnX, yo, columnX+xlimit, yo + 25, "RUNS", -1, true){ overrideColor = Color.DarkSlateGray});

				columnX = (_option[1] as MenuListValueColumns).GetColumnStart(1);

				_option.Insert (1, new MenuOption (columnX, yo, columnX+xlimit, yo + 25, "WKT", -1, true){ overrideColor = Color.DarkSlateGray});

				columnX = (_option[2] as MenuListValueColumns).GetColumnStart(2);
				_option.Insert (2, new MenuOption (columnX, yo, columnX+xlimit, yo + 25, "DIFF", -1, true){ overrideColor = Color.DarkSlateGray});
			}

            // Calls the base implementation of SetupStats, not the override below.
            base.SetupStats();
		}

        public override void SetupStats()
        {
            // Only the career player returned by the parent is listed.
            valid = new List<string>();
            valid.Add(Parent.FindCareerPlayer());
        }

		public override void HandleTap (int _index)
		{
			// Ids below 10 belong to the non-row entries; 10, 11 and 12 map to MODES[0..2].
			if(_index >= 10)
			{
				string stat = ((int)MODES[_index - 10]).ToString();

				if(expanded.Contains(stat))
				{
					expanded.Remove(stat);
				}
				else
				{
					expanded.Add(stat);
				}

				CreateMenu();
			}
		}
			
		public override void ProcessVisual (float ms, float ms2)
		{
			if(IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}
			BackgroundManager.Instance.Draw(this);

			// The second header button is only offered in career mode; it flips between all-time
			// and season figures and rebuilds valid and the menu so the next frame shows the other
			// source.
			UIHeaderManager.Instance.ShowHeader("RECORDS",
				true, "BACK", true, () => { ForceESC(); }, Parent.IsCareer ? (cumulative ? "ALL TIME" : "SEASON") : null, Parent.IsCareer, () => { cumulative = !cumulative; SetupStats(); CreateMenu(); }, AnimatingOut
			);

			RenderBase(ms);
			RenderBack(ms);

			ShowBackButton();
			RenderCursor();
			ProcessAnimation();

			ProcessTutorials(-1);
		}		
	}
}
