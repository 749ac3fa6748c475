using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;

namespace Cricket.Main {
	public partial class GameInstance {
		/// <summary>
		/// Simulates up to two innings without ball-by-ball play. simIdx -1 runs both innings, 0 or
		/// 1 runs only that innings. The result is written into inningStatistics[0] and [1]. Returns
		/// true when only the first innings was run, so the match goes on.
		/// </summary>
		private bool SuperFastODISim (int simIdx, string t1, string t2) {
			var mt = Resources.Maths.Random.Rand;
			int sr;
			
			for (int i = 0; i < 2; i++) {
				// Re-read on every pass because t1 and t2 are swapped at the end of the first
				// pass, so the second innings has the other side batting.
				battingTeam = t1;
				bowlingTeam = t2;
				
				if (simIdx == -1 || simIdx == i) {
					float btStr = Main.GameObject.TeamManager.Instance.GetBattingTeamStrength(battingTeam);
					float blStr = Main.GameObject.TeamManager.Instance.GetBowlingTeamStrength(bowlingTeam);
					
					float spin = Main.GameObject.TeamManager.Instance.GetBowlingTeamSpinStrength(bowlingTeam);
					float pace = Main.GameObject.TeamManager.Instance.GetBowlingTeamPaceStrength(bowlingTeam);
					
					float btsc = Main.GameObject.TeamManager.Instance.GetBattingTeamSpinStrength(battingTeam);
					float btpw = Main.GameObject.TeamManager.Instance.GetBattingTeamPaceStrength(battingTeam);
	
					// Each side gains 0.2 per unit of its pace edge over the other, capped at
					// +0.2. A deficit lowers the strength with no floor.
					btStr += 0.2f * ((float) Math.Min (1, btpw - pace));
					blStr += 0.2f * ((float) Math.Min (1, pace - btpw));
					
					// opp is the batting to bowling ratio that scales the final run total. diff
					// sets the width of every random band below.
					float opp = btStr / (float) blStr;
					float diff = btStr - blStr;
					// origDiff keeps the pre-pitch difference for the wicket formulas. diff is not
					// changed later, but this separates the two uses.
					float origDiff = diff;
					
					// Bowling skills are scaled up and batting skills scaled down by the pitch
					// factors, so pitch values above 1 favour the bowlers.
					spin *= Main.GameObject.Pitch.Instance (this).Description.Spin;
					pace *= (Main.GameObject.Pitch.Instance (this).Description.Seam + Main.GameObject.Pitch.Instance (this).Description.Swing) / 2.0f;
					btsc /= Main.GameObject.Pitch.Instance (this).Description.Spin;
					btpw /= (Main.GameObject.Pitch.Instance (this).Description.Seam + Main.GameObject.Pitch.Instance (this).Description.Swing) / 2.0f;
					
					// Maps a pitch factor of 0.8..1.2 onto 0..1. For example, seam plus swing
					// averaging 1.0 gives pit1 = 0.5.
					float pit1 = (float) (((Main.GameObject.Pitch.Instance (this).Description.Seam + Main.GameObject.Pitch.Instance (this).Description.Swing) / 2.0f - 0.8f) / 0.4f);
					float pit2 = (float) (((Main.GameObject.Pitch.Instance (this).Description.Spin) - 0.8f) / 0.4f);
					
					float pit = (float) (((Main.GameObject.Pitch.Instance (this).Description.Bounce) - 0.8f) / 0.4f);
					// The seam and spin terms are weighted by 0.5 plus the bowlers' edge, so a
					// stronger attack makes the pitch count for more.
					pit += (float) (((Main.GameObject.Pitch.Instance (this).Description.Seam + Main.GameObject.Pitch.Instance (this).Description.Swing) / 2.0f - 0.8f) / 0.4f * ((float) ((0.5f) + Math.Max (0, pace - btpw))));
					pit += (float) (((Main.GameObject.Pitch.Instance (this).Description.Spin) - 0.8f) / 0.4f * ((float) ((0.5f) + Math.Max (0, spin - btsc))));
					pit /= 3.0f;
					
					// Shorter formats subtract more, making the pitch index friendlier to batting.
					pit -= (mode == GameMode.Beach || mode == GameMode.Slog ? 0.5f : (mode == GameMode.T20 ? 0.25f : 0.125f));
					// Multiplies by a random factor in [1-diff, 1+diff]. If diff is negative the
					// band is reversed but has the same width.
					pit *= 1 - diff + (float) mt.NextDouble () * diff * 2;
	
					float rad1 = (Main.GameObject.Field.Instance (this).BoundaryRadiusW / (2 * Main.GameObject.PitchDescriptionManager.SIZE_RATIO));
					float rad2 = (Main.GameObject.Field.Instance (this).BoundaryRadiusH / (2 * Main.GameObject.PitchDescriptionManager.SIZE_RATIO));
					float rt1 = 0.6f;
					float rt2 = 1.0f - rt1;
					
					// Weighted boundary size, 60% width and 40% height, offset by 59 and scaled by
					// 27. A larger ground gives a larger rad and fewer runs (see the runs line).
					float rad = (float) (((rad1 - 59) * rt1 / 27.0f + (rad2 - 59) * rt2 / 27.0f) / 2.0f);
					rad *= 1 - diff + (float) mt.NextDouble () * diff * 2;
					
					int yd = -1, yw = -1;
					
					// yd is a base run expectation and yw a base wicket count per mode. Any other
					// mode leaves both at -1.
					if (mode == GameMode.Slog || mode == GameMode.Beach) {
						yd = (int) (40 * (1 - pit));
						yw = (int) Math.Ceiling (4 * (1 + pit));
					} else if (mode == GameMode.T20) {
						yd = (int) (140 * (1 - pit));
						yw = (int) Math.Ceiling (4 * (1 + pit));
					} else if (mode == GameMode.OneDay) {
						yd = (int) (250 * (1 - pit));
						yw = (int) Math.Ceiling (2 * (1 + pit));
					}
	
					// Stronger batting raises yd through the power term, and a stronger attack
					// lowers it through (2 - blStr).
					yd = (int) (yd * Math.Pow (((float) (btStr)), ((float) (blStr))) * (2 - (float) blStr));
					// Wickets mix the base value with a batting-weakness term and a
					// bowling-strength term, each floored at -1, and are capped at 10.
					yw = (int) Math.Min (10, yw + (Math.Max (-1, 10 - btStr * (1 - pit) * 10 * (1 - origDiff + (float) mt.NextDouble () * origDiff * 2)) + Math.Max (-1, blStr * (1 + pit) * 10 * (1 - origDiff + (float) mt.NextDouble () * origDiff * 2))) / 2.0f * ((1 + pit)));
	
					int runs = (int) (yd * opp * (1 - pit * 0.25f) * (1 - rad * 0.05f) * (1 - diff + (float) mt.NextDouble () * diff * 2));
					// A total below the expectation yd raises the wicket count. This divides by
					// runs, so runs must not be 0 here.
					int wickets = (int) Math.Min (10, (Math.Ceiling ((float) (yw * (((float) yd) / ((float) runs)) * (1 - origDiff + (float) mt.NextDouble () * origDiff * 2)))));
					
					// More than 5 wickets trims runs by up to 1.25%, fewer adds. For example, 9
					// wickets gives wf = 0.05.
					float wf = ((float) (wickets - 5)) / 10.0f * 0.125f;
					runs = (int) (((float) runs) * (1 - wf) + (float) mt.NextDouble () * wf * 2);
					
					// Keep the chasing side's score just past the target
					if (i > 0 && runs > inningStatistics[0].Runs + 3) {
						int yp = inningStatistics[0].Runs + 1 + mt.Next () % 3;
						// Runs per wicket are kept so the wicket count scales down with the capped
						// total. For example, 300/6 = 50, so a target of 251 gives 6 wickets.
						float mltp = ((float) runs) / ((float) wickets);
						int tem = (int) Math.Ceiling ((float) (yp / mltp));
						
						runs = yp;
						wickets = tem;
					}
					
					if (i > 0 && runs > inningStatistics[0].Runs) {
						// A successful chase never ends all out. Between 1 and about 3 wickets are
						// removed depending on pit, never below none (as the Test model keeps it):
						// fewer than two batters in leave the runs below with no one to score them.
						wickets -= 1 + (int) (mt.Next () % (3 * (1 - pit)));
						wickets = Math.Max (0, wickets);
					}

					float ovr = -1.0f;
					float tov = this.MaximumOvers;
					
					if (i == 0) {
						// 1st Inning, AKA init the scores
						if (wickets < 10) {
							// ovr is a run rate. An innings that is not all out uses the full
							// allocation of overs.
							ovr = ((float) runs) / ((float) this.MaximumOvers);
						} else {
							// An all-out innings uses a share of the overs in proportion to runs
							// over yd, never more than the full allocation.
							tov = Math.Min (1, ((float) runs) / ((float) yd)) * this.MaximumOvers;
							ovr = (float) runs / (float) tov;
						}
					} else {
						// 2nd Inning, guess the score to tune the result
						if (runs == inningStatistics[0].Runs) {
							// A tie is not allowed. A chase that levels the scores gets 1 to 3
							// extra runs.
							runs += 1 + mt.Next () % 3;
						}
						
						if (runs <= inningStatistics[0].Runs && wickets == 10) {
							ovr = ((float) runs) / ((float) MaximumOvers);
						} else if (runs > inningStatistics[0].Runs) {
							// A winning chase lasts only as long as reaching the target would
							// take, scaled by the target rather than the final total.
							tov = Math.Min (1, ((float) Math.Min (inningStatistics[0].Runs, runs)) / ((float) yd)) * MaximumOvers;
							ovr = (float) runs / (float) tov;
							
							if (wickets == 10) {
								wickets -= 1 + (int) (mt.Next () % (3 * (1 - pit)));
							}
						}
					}

					if (inningStatistics[i] == null) {
						inningStatistics[i] = new InningStatistics (this);
					}

					// Converts overs to balls. For example, tov = 37.5 gives 37*6 + 3 = 225 balls,
					// so fractional overs are read as a fraction of six balls, not as the ball
					// count.
					sr = (int) tov * 6 + (int) ((tov - (int) tov) * 6.0f);
					
					inningStatistics[i].Team1 = t1;
					inningStatistics[i].Team2 = t2;
					
					inningStatistics[i].Runs += runs;
					// Sets Wickets to this innings' value. It does not add to any earlier value.
					inningStatistics[i].Wickets += wickets - inningStatistics[i].Wickets;
					
					float ratio = -1.0f;
					float nbPortion = 0.1f;
					float wdPortion = 0.5f;
					float lbPortion = 0.25f;
					float shPortion = 0.15f;
					
					// The extras ratio is 5% plus or minus rndEx, so longer formats vary more.
					float rndEx = (mode == GameMode.Slog || mode == GameMode.Beach ? 0.005f : (mode == GameMode.T20 ? 0.0125f : 0.025f));
					if (mode == GameMode.Slog || mode == GameMode.Beach) {
						ratio = 0.05f - rndEx + (float) mt.NextDouble () * rndEx * 2;
					} else if (mode == GameMode.T20) {
						ratio = 0.05f - rndEx + (float) mt.NextDouble () * rndEx * 2;
					} else if (mode == GameMode.OneDay) {
						ratio = 0.05f - rndEx + (float) mt.NextDouble () * rndEx * 2;
					}

					// Each kind of extra is floored separately, and then extras is recomputed as
					// their sum so the parts always add up exactly.
					int extras = (int) Math.Floor (runs * ratio);
					int nb = (int) Math.Floor (extras * nbPortion);
					int wd = (int) Math.Floor (extras * wdPortion);
					int lb = (int) Math.Floor (extras * lbPortion);
					int sh = (int) Math.Floor (extras * shPortion);
					
					extras = nb + wd + lb + sh;
					int copyRuns = runs;
					// From here runs counts only runs off the bat, handed out one at a time to
					// batters. copyRuns keeps the full total.
					runs -= extras;

					// ati columns per batter are 0 runs, 1 balls, 2 fours, 3 sixes, 4 not-out flag
					// (1 = not out).
					int[,] ati = new int[11, 5];
					string[] outF = new string[11];
					
					float[] scoringFactor = new float[11];
					float[] normFactor = new float[11];
					
					int[] limFactor = new int[11];
					int[] limFactor2 = new int[11];
					int[] limFactor3 = new int[11];
					
					float[] timings = new float[11];
					
					for (int j = 0; j < this.Expected; j++) {
						outF[j] = "";
						string min = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[j];
						PlayerDescription ocsid = Main.GameObject.PlayerDescriptionManager.Instance.List[min];
						timings[j] = ((float) ocsid.Timing) / 100.0f;
						
						normFactor[j] = 0.75f + (float) mt.NextDouble () * 0.25f;

						// A career-experience term, at least 1, that sets the thresholds where a
						// batter slows near fifty or a hundred.
						limFactor[j] = Math.Max (1, ocsid.Innings + Main.GameObject.PlayerDescriptionManager.Instance.GetInnings (min, mode) + 1);
						limFactor2[j] = Main.GameObject.PlayerDescriptionManager.Instance.GetInnings (min, mode) + Main.GameObject.PlayerDescriptionManager.Instance.GetHundreds (min, mode);
						limFactor3[j] = Main.GameObject.PlayerDescriptionManager.Instance.GetHundreds (min, mode);
					}

					int iniMt = -1;
					int ex;
					
					int[] order = new int[11];
					NOPLn ("TARGET: " + ((int) runs).ToString ());

					// Hands out one run per pass to one of the first wickets+2 batters. The loop
					// only ends when some batter passes the random draw, so it can run many
					// passes.
					while (runs > 0) {
						float des = 0;
						
						for (int n = 0; n < Math.Min (this.Expected, wickets + 2); n++) {
							string currName = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[n];
							PlayerDescription ocs = Main.GameObject.PlayerDescriptionManager.Instance.List[currName];
							
							scoringFactor[n] = timings[n] * normFactor[n];
							
							float cri = -1;
							if (mode == GameMode.Slog || mode == GameMode.Beach) {
								cri = ocs.Timing * 0.15f;
							} else if (mode == GameMode.T20) {
								cri = ocs.Timing * 0.25f;
							} else if (mode == GameMode.OneDay) {
								cri = ocs.Timing * 0.4f;
							}
							
							cri = Math.Max (cri, 10);
							
							// cC and cC2 are cast to int by Math.Ceiling, then multiplied by
							// limFactor again to give a milestone test on the career counts.
							float cC = (int) Math.Ceiling (0.6f * limFactor[n] * ocs.Timing / 100.0f);
							float cC2 = (int) Math.Ceiling (0.2f * limFactor[n] * ocs.Timing / 100.0f);
							
							int cC3 = (int) Math.Ceiling ((float) (limFactor[n] * cC));
							int cC4 = (int) Math.Ceiling ((float) (limFactor[n] * cC2));

							if (ati[n, 0] < 100 && (limFactor2[n] + 1) > cC3) {
								scoringFactor[n] *= (1 - 0.25f * ((float) ati[n, 0]) / 50.0f);
							}

							if (ati[n, 0] > 99 && (limFactor3[n] + 1) > cC4) {
								scoringFactor[n] *= (1 - 0.25f * ((float) ati[n, 0]) / 100.0f);
							}
							
							// Scoring falls by up to half as a batter's runs approach cri, a
							// per-mode value that is never below 10.
							scoringFactor[n] *= (1 - 0.5f * ((float) Math.Min (1, ((float) ati[n, 0]) / ((float) cri))));
							scoringFactor[n] *= (1 + 0.2f * ((float) Math.Min (1, (btpw - pace))) * (float) (pit1));
							scoringFactor[n] *= (1 + 0.2f * ((float) Math.Min (1, (btsc - spin))) * (float) (pit2));
							
							// Each weight is clamped to 0.01..0.3 before normalising, so no batter
							// dominates.
							scoringFactor[n] = Math.Max (0.01f, scoringFactor[n]);
							scoringFactor[n] = Math.Min (0.3f, scoringFactor[n]);
							
							// iniMt stores the batter index of the last scorer, so this halves
							// that batter.
							if (iniMt == n) {
								scoringFactor[n] *= 0.5f;
							}
							
							des += scoringFactor[n];
						}
						
						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							scoringFactor[k] /= des;
							
							order[k] = k;
						}
						
						// Selection sort by descending weight. The later draw tries the heaviest
						// batter first and stops at the first success.
						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							for (int l = k + 1; l < Math.Min (this.Expected, wickets + 2); l++) {
								if (scoringFactor[order[l]] > scoringFactor[order[k]]) {
									int tmp = order[k];

									order[k] = order[l];
									order[l] = tmp;
								}
							}
						}
						
						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							if (mt.NextDouble () < scoringFactor[order[k]]) {
								iniMt = order[k];
								
								ati[order[k], 0]++;
								runs--;
								break;
							}
						}
					}

					// ex keeps the innings ball count. sr is used up while balls are handed out
					// and is reused later for bowling.
					ex = sr;
					int moves = 0;
					
					while (sr > 0) {
						float des = 0;

						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							string currName = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[k];
							
							if (mode == GameMode.Slog || mode == GameMode.Beach) {
								scoringFactor[k] = Main.GameObject.PlayerDescriptionManager.Instance.List[currName].DefaultStrikeRateT20 / 100.0f;
							} else if (mode == GameMode.T20) {
								scoringFactor[k] = Main.GameObject.PlayerDescriptionManager.Instance.List[currName].DefaultStrikeRateT20 / 100.0f;
							} else if (mode == GameMode.OneDay) {
								scoringFactor[k] = Main.GameObject.PlayerDescriptionManager.Instance.List[currName].DefaultStrikeRateODI / 100.0f;
							}
							
							scoringFactor[k] *= (1 - 0.1f * ((float) Math.Min (1, (btpw - pace))) * (float) (pit1));
							scoringFactor[k] *= (1 - 0.1f * ((float) Math.Min (1, (btsc - spin))) * (float) (pit2));
							// Balls are weighted by share of runs and by balls already faced.
							// copyRuns and ex must be non-zero or these divisions fail.
							scoringFactor[k] *= (0.25f + 0.75f * ati[k, 0] / copyRuns);
							scoringFactor[k] *= (1 - 0.75f * ati[k, 1] / ex);

							des += scoringFactor[k];
						}

						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							scoringFactor[k] /= des;
						}
						
						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							// A batter with a runs-per-ball ratio above 4 always takes the ball. A
							// batter with no runs only gets one through the draw while he has
							// faced fewer than 6 balls.
							if ((mt.NextDouble () < scoringFactor[k] && (ati[k, 0] > 0 || ati[k, 1] < 6)) || ati[k, 0] / Math.Max (1, ati[k, 1]) > 4) {
								if (sr <= 0) {
									break;
								}

								ati[k, 1]++;
								sr--;
								break;
							}
						}
						
						bool ok = true;
						int ciM = -1;

						// Once all balls are given, any not-out batter with no balls faced, fewer
						// than 2 balls while scoring, or a strike rate above 250 causes a
						// rebalance. Integer division makes that last test coarse.
						if (sr == 0) {
							for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
								if (string.IsNullOrEmpty (outF[k])) {
									// A batter who scored while the one before him faced and
									// scored nothing is fixed first by giving balls to that
									// earlier batter.
									if (k > 0 && ati[k - 1, 0] == 0 && ati[k - 1, 1] == 0 && ati[k, 0] > 0) {
										ciM = k - 1;
										ok = false;
										break;
									}
									
									if (ati[k, 1] == 0 || ((ati[k, 0] > 0 && ati[k, 1] < 2) || (ati[k, 1] > 0 && ati[k, 0] / ati[k, 1] * 100 > 250))) {
										ciM = k;
										ok = false;
										break;
									}
								}
							}
						}

						if (!ok) {
							float maxSr = float.MaxValue;
							int maxT = -1;
							
							for (int k = 0; k < Math.Min (Expected, wickets + 2); k++) {
								float cur = ati[k,0] > 1 && ati[k,1] > 2 ? (float) ati[k,0] / (float) ati[k,1] : float.MaxValue;
									
								if (cur < maxSr && k != ciM && ati[k, 1] > 1) {
									maxSr = cur;
									maxT = k;
								}
							}
							
							// Balls are moved at most as often as the innings has balls: a total
							// scored faster than the strike-rate check allows (a short chase of a
							// big score) can never be balanced, and the loop would not end.
							if (maxT != -1 && ciM != -1 && moves++ < ex) {
								// Moves between 1 and min(balls-1, max(15% of balls, 6)) balls
								// from the slowest scorer with at least 3 balls. The receiver gets
								// one fewer than the donor loses, and sr++ hands out the remaining
								// ball again through the loop.
								int minNo = (int) Math.Min ((float) (ati[maxT, 1] - 1), Math.Max (ati[maxT, 1] * 0.15f, 6));
								int transferSr = 1 + mt.Next () % minNo;
								
								ati[maxT, 1] -= transferSr;
								ati[ciM, 1] += transferSr - 1;
								
								sr++;
							}
						}
					}
					
					// outs is the wicket count already stored for this innings.
					int outs = this.InningStatistics[i].Wickets;
					
					if (outs < 10 && (Math.Min (this.Expected, outs + 2) - 1 > 0)) {
						// Marks up to two not-out batters. Flags already set in ati column 4 count
						// against the limit.
						int maxDns = Math.Min (2, 10 - outs);
						
						for (int k = 0; k < 11; k++) {
							if (ati[k,4] == 1) {
								maxDns--;
							}
						}
						
						for (int k = maxDns - 1; k >= 0; k--) {
							int g = -1;
							while (true) {
								// Candidates come from the batters who came in. The last candidate
								// is forced as the second not-out batter. A candidate must have no
								// dismissal and enough runs, otherwise the loop draws again.
								g = (mt.Next () % (Math.Min (this.Expected, outs + 2) - 1));
								if (k == 0 && maxDns == 2) {
									g = Math.Min (this.Expected, outs + 2) - 1;
								}
								
								if (string.IsNullOrEmpty(outF[g]) && (g == Math.Min (this.Expected, outs + 2) - 1 || ati[g, 0] >= (0.1f * ((float) copyRuns)) || (outs < 2 && ati[g, 0] >= (0.001f * ((float) copyRuns))))) {
									if (ati[g, 4] == 0) {
										break;
									}
								}
							}
							
							ati[g, 4] = 1;
						}
					}
					
					for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
						if (string.IsNullOrEmpty (outF[k]) && ati[k, 1] > 0) {
							float stk = ((float) ati[k, 0]) / ((float) ati[k, 1]);
							
							int tmR = ati[k, 0] / 4, tmT = ati[k, 0] / 6;
							
							// Fours and sixes start from about an eighth and a twenty-fourth of
							// runs, scaled by strike rate and timing, and never exceed runs/4 or
							// runs/6.
							ati[k, 2] = (int) Math.Min (tmR, Math.Ceiling (ati[k, 0] * 0.5f / 4.0f) * Math.Min (1, stk) * (0.75f + 0.25f * (((float) mt.NextDouble ())) * timings[k]));
							ati[k, 3] = (int) Math.Min (tmT, Math.Ceiling (ati[k, 0] * 0.25f / 6.0f) * Math.Min (1, stk) * (0.75f + 0.25f * (((float) mt.NextDouble ())) * timings[k]));
							
							while (true) {
								int oth = ati[k,0] - ati[k,2] * 4 - ati[k, 3] * 6;
								
								// If boundaries exceed runs by more than 2 while both counts are
								// positive, the larger contributor is cut. Otherwise, if the other
								// runs per remaining ball exceed 2 or 3, a boundary is added.
								if (oth >= (-2) || (ati[k, 3] <= 0 || ati[k, 2] <= 0)) {
									int yu = ati[k,1] - ati[k,2] - ati[k,3];
									
									if (yu < 1) {
										break;
									}

									float ll = (float) oth / (float) yu;
									if (ll > 3) {
										if (mt.NextDouble () < 0.25) {
											ati[k,3]++;
										} else {
											ati[k,2]++;
										}
									} else if (ll > 2) {
										ati[k,2]++;
									} else {
										break;
									}
								} else {
									if (ati[k,2] * 4 > ati[k,3] * 6) {
										ati[k,2]--;
									} else {
										ati[k,3]--;
									}
								}
							}
						}
					}
					
					for (int k = 0; k < this.Expected; k++) {
						string currName = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[k];
						inningStatistics[i].BattingOrder.Add(currName);
						
						PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[currName];
						
						// Splits runs into leg and off and into back and front foot from the
						// player's tendencies, with ±10% noise, normalised so each pair sums to 1.
						float onLeg = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.OnLeg;
						float onOff = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.OnOff;
						float ttl = onLeg + onOff;

						onLeg /= ttl;
						onOff /= ttl;

						float OffBackfoot = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.OffBackfoot;
						float OffFrontfoot = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.OffFrontfoot;
						float OffTtl = OffBackfoot + OffFrontfoot;
						
						OffBackfoot /= OffTtl;
						OffFrontfoot /= OffTtl;
						
						// When the batter is already recorded for this innings the figures are
						// added, otherwise a new entry is made.
						if (!inningStatistics[i].Batsman.ContainsKey (currName)) {
							BatsmanStatistics batStat = new BatsmanStatistics () {
								Runs = ati[k, 0], Balls = ati[k, 1], Fours = ati[k, 2], Sixes = ati[k, 3], HowOut = "",
								OnLeg = ati[k,0] * onLeg,
								OnOff = ati[k,0] * onOff,
								OffBack = ati[k,0] * OffBackfoot,
								OffFront = ati[k,0] * OffFrontfoot
							};
							
							inningStatistics[i].Batsman.Add (currName, batStat);
						} else {
							BatsmanStatistics batStat = inningStatistics[i].Batsman[currName];
							
							batStat.Runs += ati[k, 0];
							batStat.Balls += ati[k, 1];
							batStat.Fours += ati[k, 2];
							batStat.Sixes += ati[k, 3];
							
							batStat.OnLeg += ati[k, 0] * onLeg;
							batStat.OnOff += ati[k, 0] * onOff;
							batStat.OffBack += ati[k, 0] * OffBackfoot;
							batStat.OffFront += ati[k, 0] * OffFrontfoot;
							
							inningStatistics[i].Batsman[currName] = batStat;
						}
					}

					NOPLn (battingTeam + " " + ((int) copyRuns).ToString () + " / " + (wickets).ToString () + " in " + tov.ToString () + " overs " + "(" + ((int) ex).ToString() + " balls)");
					NOPLn (((int) wd).ToString () + "wd, " + ((int) nb).ToString () + "nb, " + ((int) lb).ToString () + "lb, " + ((int) sh).ToString () + "b");
					
					for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
						string currName = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[k];
						NOPLn (currName + " : " + ((int) ati[k, 0]).ToString () + (ati[k, 4] == 1 ? "*" : "") + " (" + ((int) ati[k, 1]).ToString () + ") " + ((int) ati[k, 2]).ToString () + "x4, " + ((int) ati[k, 3]).ToString () + "x6");
					}
					
					// bti columns per bowler are 0 balls, 1 runs, 2 wickets, 3 wides, 4 no-balls,
					// 5 maidens.
					int[,] bti = new int[11, 6];
					float[] prd = new float[11];
					
					float[] vkimt = new float[11];
					// mtr is the per-mode ball cap for one bowler. Any other mode leaves -1, so
					// every bowler is capped at once.
					int mtr = -1;
					
					if (mode == GameMode.Slog || mode == GameMode.Beach) {
						mtr = 6;
					} else if (mode == GameMode.T20) {
						mtr = 24;
					} else if (mode == GameMode.OneDay) {
						mtr = 60;
					}
					
					for (int k = 0; k < this.Expected; k++) {
						string currName = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
						PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[currName];
						
						vkimt[k] = pd.Skill / 100.0f;
						normFactor[k] = (float) (0.75 + mt.NextDouble () * 0.5);
					}
					
					sr = ex;
					runs = copyRuns - extras;
					
					// price is runs per over off the bat. desPrice is the economy ceiling used
					// when leftover runs are spread out.
					float price = ((float) runs) / ((float) sr) * 6.0f;
					float desPrice = -1;

					if (mode == GameMode.Slog || mode == GameMode.Beach) {
						desPrice = 24 + mt.Next () % 5;
					} else if (mode == GameMode.T20) {
						desPrice = 20 + mt.Next () % 5;
					} else {
						desPrice = 8 + mt.Next () % 2;
					}
					
					float threshold = 0.01f;
					int count = 0;
					
					bool add = false;

					// Tunes threshold until 5, or with a random chance weighted by blStr 4 or 6,
					// bowlers are above it. Once raised, the next shortfall steps back down and
					// stops.
					while (true) {
						count = 0;
						for (int j = 0; j < this.Expected; j++) {
							string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[j];
							PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[name];
							
							if (vkimt[j] > threshold) {
								count++;
							}
						}
						
						if (count < 5) {
							if (add) {
								threshold -= 0.0125f;
								break;
							} else {
								threshold -= 0.025f;
							}
						} else if (count > 5 - (mt.NextDouble () < blStr ? 1 : 0)) {
							threshold += 0.0125f;
							add = true;
						} else if (count == 6 - (mt.NextDouble () < blStr ? 1 : 0)) {
							break;
						}
					}
					
					int bt = 0, nonstrike = 1, otb = 2;
					int[] pwicket = new int[11];
					int[] nc = new int[11], nn = new int[11], no = new int[11], nonstrikenc = new int[11];
					int strike;

					// strike keeps the wicket count from before bowling, used to close the
					// fall-of-wicket list.
					strike = wickets;
					
					for (int k = 0; k < this.Expected; k++) {
						string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
						PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[name];
						order[k] = k;
						prd[k] = (float) vkimt[k];
						
						// Pace is favoured 1.2 to 0.8 over spin when choosing the order of the
						// attack.
						if (pd.Type == PlayerDescription.BowlerType.LegSpin || pd.Type == PlayerDescription.BowlerType.OffSpin) {
							prd[k] *= 0.8f;
						} else {
							prd[k] *= 1.2f;
						}
					}
					
					for (int j = 0; j < this.Expected; j++) {
						for (int k = j + 1; k < this.Expected; k++) {
							if (prd[order[k]] > prd[order[j]]) {
								int tmp = order[j];
								
								order[j] = order[k];
								order[k] = tmp;
							}
						}
					}
					
					for (int j = 0; j < this.Expected; j++) {
						string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[order[j]];
						
						if (vkimt[order[j]] > threshold) {
							// An empty or null Bowlers list allows any bowler over the threshold.
							if (Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Bowlers == null || Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Bowlers.Count == 0 || Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Bowlers.Contains(name)) {
								if (!inningStatistics[i].BowlingOrder.Contains(name)) {
									inningStatistics[i].BowlingOrder.Add (name);
								}
							}
						}
					}
					
					while (sr > 0) {
						float req = 0;
						float best = float.MinValue;
						
						for (int k = 0; k < this.Expected; k++) {
							if (bti[k,0] > 0) {
								float ecn = ((float) bti[k,1] / (float) bti[k,0]) * 6.0f;
								
								best = Math.Max (best, ecn);
							}
						}
						
						for (int k = 0; k < this.Expected; k++) {
							string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
							PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[name];
							
							if (vkimt[k] > threshold) {
								prd[k] = vkimt[k];
								
								// The dearest bowler keeps weight 1. A cheaper bowler is weighted
								// down by its economy relative to best, minus 99% of that gap.
								if (best > 0 && bti[k,0] > 0) {
									float ecn = ((float) bti[k,1] / (float) bti[k,0]) * 6.0f;
									prd[k] *= (1 + (((float) ecn) - ((float) best)) / ((float) best) * 0.99f);
								}
								
								float sk = (float) bti[k,1] / (float) Math.Max (1, bti[k,2]);
								prd[k] *= (1 + Math.Max (-0.25f, Math.Min (0.25f, (float) (sk - (float) pd.Skill / 100.0f * 27.0f)) / 13.0f));
							}
							
							// A bowler at the mode's ball cap gets zero weight.
							if (bti[k,0] >= mtr) {
								prd[k] = 0.0f;
							}
							
							req += prd[k];
						}

						for (int k = 0; k < this.Expected; k++) {
							order[k] = k;
							prd[k] /= req;
						}

						for (int k = 0; k < this.Expected; k++) {
							for (int l = k + 1; l < this.Expected; l++) {
								if (prd[order[l]] > prd[order[k]]) {
									int tmp = order[k];
									
									order[k] = order[l];
									order[l] = tmp;
								}
							}
						}
						
						// Gives one over, or the remaining balls, to the first bowler in weight
						// order who passes the draw.
						int req6 = (int) Math.Min (sr, 6.0f);
						
						for (int k = 0; k < this.Expected; k++) {
							if (mt.NextDouble () < prd[order[k]]) {
								string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[order[k]];
								PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[name];
								
								float bsl = (pd.Type == PlayerDescription.BowlerType.LegSpin || pd.Type == PlayerDescription.BowlerType.OffSpin ? pit2 : pit1);
								
								if (copyRuns > runs) {
									// Pitch help falls as the bowler concedes more of the total.
									// This is integer division, so it only applies once runs
									// conceded reach copyRuns - runs.
									bsl /= (1 + bti[order[k],1] / (copyRuns - runs));
								}
								
								int curr = (int) Math.Min ((float) runs, Math.Ceiling ((float) (req6 / 6.0f * normFactor[order[k]] * price * (1.25f - bsl * 1.24f))));

								// The wicket chance is the bowler's share less 1% per wicket
								// already taken, never below 0.0001.
								if (wickets > 0 && mt.NextDouble () < Math.Max (0.0001f, prd[order[k]] - (float) bti[order[k],2] / 10.0f * 0.10f)) {
									int sn = -1, nonSn = -1;
									
									// A not-out batter is never dismissed. Otherwise the batter
									// with fewer balls faced goes, and otb brings in the next one.
									if (ati[bt,4] == 1) {
										sn = nonstrike;
										nonSn = bt;
										nonstrike = otb++;
									} else if (ati[nonstrike,4] == 1) {
										sn = bt;
										nonSn = nonstrike;
										bt = otb++;
									} else {
										if (ati[bt,1] < ati[nonstrike,1]) {
											sn = bt;
											nonSn = nonstrike;
											bt = otb++;
										} else {
											sn = nonstrike;
											nonSn = bt;
											nonstrike = otb++;
										}
									}

									int av1 = ati[nonSn, 1] - nonstrikenc[nonSn];
						    		int av2 = ati[nonSn, 0] - nn[nonSn];
									
									// Splits the surviving batter's runs and balls since the last
									// wicket in proportion to his balls over the innings length.
									// This gives the partnership total added to the fall-of-wicket
									// entries.
									float cmlpr = (float) (ati[nonSn, 1] - nonstrikenc[nonSn]) / (float) ((MaximumOvers) * 6);
									
									nonstrikenc[sn] = ati[sn, 1];
									nn[sn] = ati[sn, 0];

									nonstrikenc[nonSn] = (int) (nonstrikenc[nonSn] + (av1) * cmlpr);
									nn[nonSn] = (int) (nn[nonSn] + av2 * cmlpr);

									if (otb > 3) {
										// Fall of wicket is cumulative. Each entry adds this
										// partnership's runs to the previous entry.
										pwicket[otb - 3] = pwicket[otb - 3 - 1] + (nn[sn] - nc[sn]) + (nn[nonSn] - nc[nonSn]);
									} else {
										pwicket[otb - 3] = nn[sn] - nc[sn] + (nn[nonSn] - nc[nonSn]);
									}

									for (int m = 0; m < 11; m++) {
										nc[m] = nn[m];
										no[m] = nonstrikenc[m];
									}
									
									float bww = (float) mt.NextDouble ();
			
									if (bww < 0.8f) {
										if (mt.NextDouble () < 0.9f) {
											string ocs = null;
											
											do {
												// The catcher is redrawn until he is not the bowler.
												// This uses t2, which after the team swap is the
												// bowling side in both innings.
												ocs = Main.GameObject.TeamManager.Instance.TeamList[t2].Players[mt.Next () % Main.GameObject.TeamManager.Instance.TeamList[t2].Players.Count];
											} while (ocs == name);
											
											outF[sn] = "c|" + ocs + "|b|" + name;
										} else {
											outF[sn] = "c|" + Main.GameObject.TeamManager.Instance.TeamList[t2].Keeper + "+|b|" + name;
										}
									} else if (bww < 0.9f) {
										outF[sn] = "lbw|" + name;
									} else {
										outF[sn] = "b|" + name;
									}
									
									wickets--;
									bti[order[k],2]++;
								}

								runs -= curr;
								sr -= req6;

								bti[order[k],0] += req6;
								bti[order[k],1] += curr;
								break;
							}
						}
					}
					
					// Wickets still owed after all overs are bowled are given to bowlers who have
					// bowled, weighted by runs conceded.
					while (wickets > 0) {
						for (int k = 0; k < this.Expected; k++) {
							if (mt.NextDouble () < ((float) bti[k,1] / (float) copyRuns) && bti[k,0] > 0) {
								if (mt.NextDouble () < Math.Max (0.0001f, prd[k] - (float) bti[k,2] / 10.0f * 0.10f)) {
									string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
									
									int sn = -1, nonSn = -1;
									
									if (ati[bt,4] == 1) {
										sn = nonstrike;
										nonSn = bt;
										nonstrike = otb++;
									} else if (ati[nonstrike,4] == 1) {
										sn = bt;
										nonSn = nonstrike;
										bt = otb++;
									} else {
										if (ati[bt,1] < ati[nonstrike,1]) {
											sn = bt;
											nonSn = nonstrike;
											bt = otb++;
										} else {
											sn = nonstrike;
											nonSn = bt;
											nonstrike = otb++;
										}
									}

									int av1 = ati[nonSn, 1] - nonstrikenc[nonSn];
						    		int av2 = ati[nonSn, 0] - nn[nonSn];
									
									float cmlpr = (float) (ati[nonSn, 1] - nonstrikenc[nonSn]) / (float) ((MaximumOvers) * 6);
									
									nonstrikenc[sn] = ati[sn, 1];
									nn[sn] = ati[sn, 0];

									nonstrikenc[nonSn] = (int) (nonstrikenc[nonSn] + (av1) * cmlpr);
									nn[nonSn] = (int) (nn[nonSn] + av2 * cmlpr);

									if (otb > 3) {
										pwicket[otb - 3] = pwicket[otb - 3 - 1] + (nn[sn] - nc[sn]) + (nn[nonSn] - nc[nonSn]);
									} else {
										pwicket[otb - 3] = nn[sn] - nc[sn] + (nn[nonSn] - nc[nonSn]);
									}

									for (int m = 0; m < 11; m++) {
										nc[m] = nn[m];
										no[m] = nonstrikenc[m];
									}

									float bww = (float) mt.NextDouble ();
			
									if (bww < 0.8f) {
										if (mt.NextDouble () < 0.9f) {
											string ocs = null;
											
											do {
												ocs = Main.GameObject.TeamManager.Instance.TeamList[t2].Players[mt.Next () % Main.GameObject.TeamManager.Instance.TeamList[t2].Players.Count];
											} while (ocs == name);
											
											outF[sn] = "c|" + ocs + "|b|" + name;
										} else {
											outF[sn] = "c|" + Main.GameObject.TeamManager.Instance.TeamList[t2].Keeper + "+|b|" + name;
										}
									} else if (bww < 0.9f) {
										outF[sn] = "lbw|" + name;
									} else {
										outF[sn] = "b|" + name;
									}

									bti[k,2]++;
									wickets--;
									break;
								}
							}
						}
					}
					
					if (strike == 10) {
						// With all ten wickets down, the last entry is the full total.
						pwicket[strike - 1]=copyRuns;
					}
					
					while (runs > 0) {
						// Leftover runs go only to bowlers who stay under desPrice. When none can,
						// the ceiling rises a run an over, or the loop would never finish.
						bool under = false;
						for (int k = 0; k < this.Expected; k++) {
							under |= bti[k,0] > 0 && ((float) (bti[k,1] + 1) / (float) bti[k,0] * 6.0f) < desPrice;
						}
						if (!under) {
							desPrice++;
						}
						for (int k = 0; k < this.Expected; k++) {
							if (mt.NextDouble () < ((float) bti[k,1] / (float) copyRuns) && bti[k,0] > 0 && (((float) (bti[k,1] + 1) / (float) bti[k,0] * 6.0f) < desPrice)) {
								bti[k,1]++;
								runs--;
								break;
							}
						}
					}
					
					int ocsp = nb, ocsw = wd;
					
					while (wd > 0) {
						for (int k = 0; k < this.Expected; k++) {
							// The chance falls as a bowler's share of the wides grows. The +0.1
							// keeps it positive until the share passes 1.1.
							if (bti[k,0] > 0 && mt.NextDouble () < ((float) (1 - ((float) ((bti[k,3] + 1) / (float) ocsw)) + 0.1f))) {
								bti[k,3]++;
								bti[k,1]++;
								wd--;
								break;
							}
						}
					}
					
					while (nb > 0) {
						for (int k = 0; k < this.Expected; k++) {
							if (bti[k,0] > 0 && mt.NextDouble () < ((float) (1 - ((float) ((bti[k,4] + 1) / (float) ocsp)) + 0.1f))) {
								bti[k,4]++;
								nb--;
								break;
							}
						}
					}
					
					for (int k = 0; k < this.Expected; k++) {
						string name = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[k];
						// Every batter must already be in Batsman, which the batting loop above
						// guarantees.
						this.InningStatistics[i].Batsman[name].HowOut = outF[k];
					}
					
					inningStatistics[i].Extras = extras;
					inningStatistics[i].NoBalls = ocsp;
					inningStatistics[i].Wides = ocsw;
					inningStatistics[i].LegByes = lb;
					inningStatistics[i].Byes = sh;
					inningStatistics[i].Simulated = true;
					
					for (int k = 0; k < this.Expected; k++) {
						string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
						PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[name];
						
						if (bti[k,0] > 0) {
							float mxm = -1;
							
							if (mode == GameMode.Slog || mode == GameMode.Beach) {
								mxm = 0.0f;
							} else if (mode == GameMode.T20) {
								mxm = 0.05f;
							} else {
								mxm = 0.2f;
							}
							
							float o = ((float) bti[k,0] / 6.0f);
							// Maidens are a per-mode fraction of overs scaled by skill. One-over
							// modes always get 0.
							int mds = (int) ((0.5f + 0.5f * (((float) mt.NextDouble ()))) * mxm * o * ((float) pd.Skill / 100.0f));
							bti[k,5] = mds;
							
							List<OverStatistics> lists = new List<OverStatistics> ();
							
							OverStatistics ov = null;
							// Builds empty six-ball overs only to carry the ball count. The last
							// over may be short.
							for (int j = 0; j < bti[k,0]; j++) {
								if (ov == null) {
									ov = new OverStatistics ();
								}

								ov.Ball.Add (new BallStatistics ());								
								if (ov.Ball.Count >= 6) {
									lists.Add (ov);
									this.InningStatistics[i].Over.Add (ov);

									ov = null;
								}
							}
							
							if (ov != null) {
								lists.Add(ov);
								this.InningStatistics[i].Over.Add(ov);
							}

							if (lists.Count > 0 && lists[0].Ball.Count > 0) {
								float rom = 0.0f;
								float seamLeg = 0.0f;
								
								float swingOff = 0.0f;
								float swingLeg = 0.0f;
								
								float spinOff = 0.0f;
								float spinLeg = 0.0f;
								
								if (pd.Type == PlayerDescription.BowlerType.LegSpin) {
									float om1 = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSpinOff;
									float om2 = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSpinLeg;
									// The +10 in the divisor keeps each movement share well below
									// 1.
									float om = om1 + om2 + 10.0f;
										
									om1 /= om;
									om2 /= om;
									
									spinOff = om1;
									spinLeg = om2;
								} else if (pd.Type == PlayerDescription.BowlerType.OffSpin) {
									float om1 = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSpinOff;
									float om = om1 + 10.0f;
										
									om1 /= om;
										
									spinOff = om1;
								} else {
									rom = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * (pd.MaxSeamLeg);
									seamLeg = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSeamOff;
									float om = rom + seamLeg + 10.0f;
									
									rom /= om;
									seamLeg /= om;
									
									// The leg and off values are crossed both here and in the
									// record below. Both crossings are kept so the stored figures
									// match.
									swingOff = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSwingLeg;
									swingLeg = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSwingOff;
									om = swingOff + swingLeg + 10.0f;
										
									swingOff /= om;
									swingLeg /= om;
								}

								if (!inningStatistics[i].BowlingOrder.Contains (name)) {
									inningStatistics[i].BowlingOrder.Add (name);
								}
								if (inningStatistics[i].Bowler.ContainsKey (name)) {
									BowlerStatistics batStat = inningStatistics[i].Bowler[name];
									
									batStat.Wickets += bti[k,2];
									batStat.Runs += bti[k,1];
									batStat.Over.AddRange (lists);
									batStat.Wides += bti[k,3];
									batStat.NoBalls += bti[k,4];
									batStat.Maidens += bti[k,5];
									batStat.spinOff += spinOff;
									batStat.spinLeg += spinLeg;
									batStat.seamOff += seamLeg;
									batStat.seamLeg += rom;
									batStat.swingOff += swingLeg;
									batStat.swingLeg += swingOff;
								} else {
									BowlerStatistics batStat = new BowlerStatistics () {
										Wickets = bti[k,2], Runs = bti[k,1], Over = lists, Wides = bti[k,3], NoBalls = bti[k,4],
										Maidens = bti[k,5], spinOff = spinOff, spinLeg = spinLeg, seamOff = seamLeg,
										seamLeg = rom, swingOff = swingLeg, swingLeg = swingOff
									};
									
									inningStatistics[i].Bowler[name] = batStat;
								}
							}
						}
					}

					inningStatistics[i].FallOfWicket = new List<int>(pwicket);
					
					// Drops trailing entries that are zero or fall below the previous entry, so
					// the list stays increasing.
					while (inningStatistics[i].FallOfWicket.Count > 1 && (inningStatistics[i].FallOfWicket[inningStatistics[i].FallOfWicket.Count - 1] < inningStatistics[i].FallOfWicket[inningStatistics[i].FallOfWicket.Count - 2] || inningStatistics[i].FallOfWicket[inningStatistics[i].FallOfWicket.Count - 1] == 0)) {
						inningStatistics[i].FallOfWicket.RemoveAt (inningStatistics[i].FallOfWicket.Count - 1);
					}
					
					inningStatistics[i].Batter1 = "";
					inningStatistics[i].Batter2 = "";
					
					// The first two batters without a dismissal become the not-out pair.
					for (int k = 0; k < 11; k++) {
						string ocs = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[k];
						
						if (string.IsNullOrEmpty (outF[k])) {
							if (inningStatistics[i].Batter1 == "") {
								inningStatistics[i].Batter1 = ocs;
							} else if (inningStatistics[i].Batter2 == "") {
								inningStatistics[i].Batter2 = ocs;
							}
						}
					}
					
					for (int k = 0; k < this.Expected; k++) {
						if (bti[k, 0] > 0) {
							string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
							
							NOPLn (name + " " + ((int) bti[k, 1]).ToString () + " runs, " + ((int) bti[k, 0]).ToString () + " balls, " + ((int) bti[k, 2]).ToString () + " wickets, " + ((int) bti[k,5]).ToString () + " maidens, " + ((int) bti[k, 3]).ToString () + " wides, " + ((int) bti[k, 4]).ToString () + " noballs");
						}
					}
					
					CalculatePartnerships (i);
				}

				// The sides are swapped after innings 0 so the second pass has the other team
				// batting. With simIdx 1 no swap happens, so t1 bats in innings 1.
				if (simIdx == -1 || simIdx == 0) {
					string tempiu = t1;
					t1 = t2;
					t2 = tempiu;
				}
			}
			return simIdx == 0;
		}
	}
}
