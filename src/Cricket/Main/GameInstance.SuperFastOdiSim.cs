/*
 * Builds a full scorecard for one or both innings of a limited-overs match from team and player
 * ratings, without playing individual deliveries. Each innings first derives a team total, a
 * wicket count and the overs used from batting and bowling strengths, pitch factors, boundary size
 * and random bands, keeping a winning chase just past the first-innings score. The bat's runs are
 * then dealt to batters one at a time, followed by the balls, a strike-rate rebalance, not-out
 * flags and estimated fours and sixes. A bowling attack is then chosen and given overs, runs,
 * wickets, wides, no-balls and maidens. Results go into the shared inningStatistics array, adding
 * to entries already there; the second innings reads the first innings' runs, so innings 0 must be
 * stored before innings 1 is run.
 */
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
			int ballsLeft;
			
			// Iteration i writes innings i. Both teams are reassigned from t1 and t2 on each pass,
			// and t1 and t2 are swapped after each pass only when simIdx is -1 or 0. So with
			// simIdx 1, innings 1 is batted by t1 as passed in.
			for (int i = 0; i < 2; i++) {
				battingTeam = t1;
				bowlingTeam = t2;
				
				if (simIdx == -1 || simIdx == i) {
					float btStr = Main.GameObject.TeamManager.Instance.GetBattingTeamStrength(battingTeam);
					float blStr = Main.GameObject.TeamManager.Instance.GetBowlingTeamStrength(bowlingTeam);
					
					float spin = Main.GameObject.TeamManager.Instance.GetBowlingTeamSpinStrength(bowlingTeam);
					float pace = Main.GameObject.TeamManager.Instance.GetBowlingTeamPaceStrength(bowlingTeam);
					
					float battingSpin = Main.GameObject.TeamManager.Instance.GetBattingTeamSpinStrength(battingTeam);
					float battingPace = Main.GameObject.TeamManager.Instance.GetBattingTeamPaceStrength(battingTeam);
	
					// The pace matchup moves both strengths by the same amount in opposite
					// directions. Math.Min caps only the gain at 0.2, so a large gap the other way
					// can take off more. Example: battingPace 0.7 against pace 0.5 adds 0.04 to
					// btStr and takes 0.04 from blStr.
					btStr += 0.2f * Math.Min (1, battingPace - pace);
					blStr += 0.2f * Math.Min (1, pace - battingPace);
					
					// strengthRatio is the batting to bowling ratio that scales the final run total. diff
					// sets the width of every random band below.
					float strengthRatio = btStr / blStr;
					// Each "1 - diff + NextDouble() * diff * 2" factor below draws uniformly from
					// [1 - |diff|, 1 + |diff|). Example: btStr 1.1 and blStr 1.0 give diff 0.1 and
					// a factor in [0.9, 1.1). Equal strengths remove that randomness.
					float diff = btStr - blStr;
					float origDiff = diff;
					
					// A helpful pitch raises the attack's spin and pace and weakens the batting
					// side's matching skills, widening the matchup terms used later. The
					// team-strength adjustment above ran before this scaling, so it used the
					// unscaled ratings.
					spin *= Main.GameObject.Pitch.Instance (this).Description.Spin;
					pace *= (Main.GameObject.Pitch.Instance (this).Description.Seam + Main.GameObject.Pitch.Instance (this).Description.Swing) / 2.0f;
					battingSpin /= Main.GameObject.Pitch.Instance (this).Description.Spin;
					battingPace /= (Main.GameObject.Pitch.Instance (this).Description.Seam + Main.GameObject.Pitch.Instance (this).Description.Swing) / 2.0f;
					
					// Maps a pitch factor of 0.8..1.2 onto 0..1. For example, seam plus swing
					// averaging 1.0 gives seamPitch = 0.5.
					float seamPitch = (((Main.GameObject.Pitch.Instance (this).Description.Seam + Main.GameObject.Pitch.Instance (this).Description.Swing) / 2.0f - 0.8f) / 0.4f);
					// Same mapping for spin alone: a Spin factor of 1.2 gives 1.0, and 0.8 gives
					// 0.
					float spinPitch = (((Main.GameObject.Pitch.Instance (this).Description.Spin) - 0.8f) / 0.4f);
					
					// pitchIndex averages three 0..1 readings (bounce, seam/swing and spin),
					// weighting the last two by 0.5 plus the attack's edge in that skill. Example:
					// all pitch factors 1.0 and no bowling edge give (0.5 + 0.25 + 0.25) / 3 =
					// 0.333. A higher value means fewer runs and more wickets below.
					float pitchIndex = (((Main.GameObject.Pitch.Instance (this).Description.Bounce) - 0.8f) / 0.4f);
					pitchIndex += (((Main.GameObject.Pitch.Instance (this).Description.Seam + Main.GameObject.Pitch.Instance (this).Description.Swing) / 2.0f - 0.8f) / 0.4f * ((0.5f) + Math.Max (0, pace - battingPace)));
					pitchIndex += (((Main.GameObject.Pitch.Instance (this).Description.Spin) - 0.8f) / 0.4f * ((0.5f) + Math.Max (0, spin - battingSpin)));
					pitchIndex /= 3.0f;
					
					// Shorter formats subtract more, so pitches play easier. The 0.333 above
					// becomes 0.208 in OneDay, 0.083 in T20 and -0.167 in Slog or Beach. Any mode
					// other than these four uses the 0.125 offset.
					pitchIndex -= (mode == GameMode.Beach || mode == GameMode.Slog ? 0.5f : (mode == GameMode.T20 ? 0.25f : 0.125f));
					pitchIndex *= 1 - diff + (float) mt.NextDouble () * diff * 2;
	
					float radiusW = (Main.GameObject.Field.Instance (this).BoundaryRadiusW / (2 * Main.GameObject.PitchDescriptionManager.SIZE_RATIO));
					float radiusH = (Main.GameObject.Field.Instance (this).BoundaryRadiusH / (2 * Main.GameObject.PitchDescriptionManager.SIZE_RATIO));
					float widthWeight = 0.6f;
					float heightWeight = 1.0f - widthWeight;
					
					// Weighted boundary size, 60% width and 40% height, offset by 59 and scaled by
					// 27. A larger ground gives a larger boundarySize and fewer runs (see the runs line).
					float boundarySize = (((radiusW - 59) * widthWeight / 27.0f + (radiusH - 59) * heightWeight / 27.0f) / 2.0f);
					boundarySize *= 1 - diff + (float) mt.NextDouble () * diff * 2;
					
					int expectedRuns = -1, expectedWickets = -1;
					
					// expectedRuns is a base run expectation and expectedWickets a base wicket count per mode. Any other
					// mode leaves both at -1.
					if (mode == GameMode.Slog || mode == GameMode.Beach) {
						expectedRuns = (int) (40 * (1 - pitchIndex));
						expectedWickets = (int) Math.Ceiling (4 * (1 + pitchIndex));
					} else if (mode == GameMode.T20) {
						expectedRuns = (int) (140 * (1 - pitchIndex));
						expectedWickets = (int) Math.Ceiling (4 * (1 + pitchIndex));
					} else if (mode == GameMode.OneDay) {
						// Example: OneDay with pitchIndex 0.208 gives expectedRuns (int)(250 *
						// 0.792) = 198 and expectedWickets ceil(2 * 1.208) = 3.
						expectedRuns = (int) (250 * (1 - pitchIndex));
						expectedWickets = (int) Math.Ceiling (2 * (1 + pitchIndex));
					}
	
					// Stronger batting raises expectedRuns through the power term, and a stronger attack
					// lowers it through (2 - blStr).
					expectedRuns = (int) (expectedRuns * Math.Pow (btStr, blStr) * (2 - blStr));
					// Adds to the base count the average of two terms, each floored at -1 and
					// banded by origDiff: a batting term, 10 less the batting strength scaled down
					// by the pitch, and a bowling term scaled up by the pitch. The sum is
					// multiplied by (1 + pitchIndex) and capped at 10. Example: both strengths
					// 1.0, diff 0, pitchIndex 0.208 give (2.08 + 12.08) / 2 * 1.208 = 8.55, plus 3
					// is 11.55, capped to 10.
					expectedWickets = (int) Math.Min (10, expectedWickets + (Math.Max (-1, 10 - btStr * (1 - pitchIndex) * 10 * (1 - origDiff + (float) mt.NextDouble () * origDiff * 2)) + Math.Max (-1, blStr * (1 + pitchIndex) * 10 * (1 - origDiff + (float) mt.NextDouble () * origDiff * 2))) / 2.0f * ((1 + pitchIndex)));
	
					// Starts from expectedRuns times strengthRatio, less a quarter of pitchIndex
					// and 5% per unit of boundarySize, within the diff band. Example: 198 with
					// equal strengths, pitchIndex 0.208, boundarySize 0 and diff 0 gives (int)(198
					// * 0.948) = 187.
					int runs = (int) (expectedRuns * strengthRatio * (1 - pitchIndex * 0.25f) * (1 - boundarySize * 0.05f) * (1 - diff + (float) mt.NextDouble () * diff * 2));
					// A total below the expectation expectedRuns raises the wicket count. This divides by
					// runs, so runs must not be 0 here.
					int wickets = (int) Math.Min (10, (Math.Ceiling ((float) (expectedWickets * (((float) expectedRuns) / ((float) runs)) * (1 - origDiff + (float) mt.NextDouble () * origDiff * 2)))));
					
					// More than 5 wickets trims runs by up to 1.25%, fewer adds. For example, 9
					// wickets gives wicketFactor = 0.05.
					float wicketFactor = ((float) (wickets - 5)) / 10.0f * 0.125f;
					// The random term adds at most 2 * wicketFactor, a fraction of one run, so the
					// result stays close to runs * (1 - wicketFactor).
					runs = (int) (((float) runs) * (1 - wicketFactor) + (float) mt.NextDouble () * wicketFactor * 2);
					
					// Keep the chasing side's score just past the target
					if (i > 0 && runs > inningStatistics[0].Runs + 3) {
						// cappedRuns is the first-innings total plus 1 to 3, and wickets are
						// rescaled to keep the uncapped runs per wicket. Example: target 200 and
						// 260 for 6 give 43.3 a wicket, so 201 to 203 runs and ceil(201 / 43.3) =
						// 5 wickets.
						int cappedRuns = inningStatistics[0].Runs + 1 + mt.Next () % 3;
						float runsPerWicket = ((float) runs) / ((float) wickets);
						int cappedWickets = (int) Math.Ceiling (cappedRuns / runsPerWicket);
						
						runs = cappedRuns;
						wickets = cappedWickets;
					}
					
					if (i > 0 && runs > inningStatistics[0].Runs) {
						// A successful chase never ends all out. Between 1 and about 3 wickets are
						// removed depending on pitchIndex, never below none (as the Test model keeps it):
						// fewer than two batters in leave the runs below with no one to score them.
						wickets -= 1 + (int) (mt.Next () % (3 * (1 - pitchIndex)));
						wickets = Math.Max (0, wickets);
					}

					float runRate = -1.0f;
					// oversUsed starts at the full allocation and is shortened only for an all-out
					// first innings or a winning chase. It sets the ball count handed out below.
					float oversUsed = this.MaximumOvers;
					
					if (i == 0) {
						// 1st Inning, AKA init the scores
						if (wickets < 10) {
							// runRate is a run rate. An innings that is not all out uses the full
							// allocation of overs.
							runRate = ((float) runs) / ((float) this.MaximumOvers);
						} else {
							// An all-out innings uses a share of the overs in proportion to runs
							// over expectedRuns, never more than the full allocation.
							oversUsed = Math.Min (1, ((float) runs) / ((float) expectedRuns)) * this.MaximumOvers;
							runRate = (float) runs / oversUsed;
						}
					} else {
						// 2nd Inning, guess the score to tune the result
						if (runs == inningStatistics[0].Runs) {
							// A tie is turned into a win by 1 to 3 runs, so the scores are never
							// level after this.
							runs += 1 + mt.Next () % 3;
						}
						
						// A losing chase keeps the full allocation of overs. One with wickets in
						// hand changes neither runRate nor oversUsed.
						if (runs <= inningStatistics[0].Runs && wickets == 10) {
							runRate = ((float) runs) / ((float) MaximumOvers);
						} else if (runs > inningStatistics[0].Runs) {
							// A winning chase bats for the target's share of expectedRuns, capped
							// at the full allocation. Example: target 180, expectedRuns 200 and 50
							// overs give 45 overs.
							oversUsed = Math.Min (1, ((float) Math.Min (inningStatistics[0].Runs, runs)) / ((float) expectedRuns)) * MaximumOvers;
							runRate = (float) runs / oversUsed;
							
							if (wickets == 10) {
								wickets -= 1 + (int) (mt.Next () % (3 * (1 - pitchIndex)));
							}
						}
					}

					if (inningStatistics[i] == null) {
						inningStatistics[i] = new InningStatistics (this);
					}

					// Converts overs to balls. For example, oversUsed = 37.5 gives 37*6 + 3 = 225 balls,
					// so fractional overs are read as a fraction of six balls, not as the ball
					// count.
					ballsLeft = (int) oversUsed * 6 + (int) ((oversUsed - (int) oversUsed) * 6.0f);
					
					inningStatistics[i].Team1 = t1;
					inningStatistics[i].Team2 = t2;
					
					// Runs add onto any earlier total for this innings. Wickets += wickets -
					// Wickets sets the stored count to wickets outright.
					inningStatistics[i].Runs += runs;
					inningStatistics[i].Wickets += wickets - inningStatistics[i].Wickets;
					
					float ratio = -1.0f;
					float nbPortion = 0.1f;
					float wdPortion = 0.5f;
					float lbPortion = 0.25f;
					float shPortion = 0.15f;
					
					// All modes centre the extras ratio on 5% of the total, and rndEx only sets
					// the band width; OneDay, for example, draws from [0.025, 0.075). A mode
					// outside the four leaves ratio at -1.
					float rndEx = (mode == GameMode.Slog || mode == GameMode.Beach ? 0.005f : (mode == GameMode.T20 ? 0.0125f : 0.025f));
					if (mode == GameMode.Slog || mode == GameMode.Beach) {
						ratio = 0.05f - rndEx + (float) mt.NextDouble () * rndEx * 2;
					} else if (mode == GameMode.T20) {
						ratio = 0.05f - rndEx + (float) mt.NextDouble () * rndEx * 2;
					} else if (mode == GameMode.OneDay) {
						ratio = 0.05f - rndEx + (float) mt.NextDouble () * rndEx * 2;
					}

					int extras = (int) Math.Floor (runs * ratio);
					int nb = (int) Math.Floor (extras * nbPortion);
					int wd = (int) Math.Floor (extras * wdPortion);
					int lb = (int) Math.Floor (extras * lbPortion);
					int sh = (int) Math.Floor (extras * shPortion);
					
					// Each share is floored separately, so the recomputed extras can fall below
					// the first figure. Example: 200 runs at ratio 0.05 give 10, split as 1 nb, 5
					// wd, 2 lb and 1 b, so extras becomes 9.
					extras = nb + wd + lb + sh;
					// copyRuns keeps the full team total, extras included. From here runs is the
					// bat's share, 191 in the example.
					int copyRuns = runs;
					runs -= extras;

					// batterFigures columns per batter are 0 runs, 1 balls, 2 fours, 3 sixes, 4 not-out flag
					// (1 = not out).
					int[,] batterFigures = new int[11, 5];
					string[] howOut = new string[11];
					
					float[] scoringFactor = new float[11];
					float[] normFactor = new float[11];
					
					int[] limFactor = new int[11];
					int[] limFactor2 = new int[11];
					int[] limFactor3 = new int[11];
					
					float[] timings = new float[11];
					
					// Expected must not exceed 11, the size of every per-player array here.
					for (int j = 0; j < this.Expected; j++) {
						howOut[j] = "";
						string batterName = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[j];
						PlayerDescription batter = Main.GameObject.PlayerDescriptionManager.Instance.List[batterName];
						timings[j] = batter.Timing / 100.0f;
						
						// normFactor is a fixed per-innings scoring multiplier in [0.75, 1.0) for
						// each batter. The array is reused later, with a wider range, for bowlers.
						normFactor[j] = 0.75f + (float) mt.NextDouble () * 0.25f;

						// limFactor is at least 1. limFactor2 adds the mode's innings and hundreds
						// counts, and limFactor3 is the hundreds count alone. The run loop
						// compares these with thresholds built from Timing.
						limFactor[j] = Math.Max (1, batter.Innings + Main.GameObject.PlayerDescriptionManager.Instance.GetInnings (batterName, mode) + 1);
						limFactor2[j] = Main.GameObject.PlayerDescriptionManager.Instance.GetInnings (batterName, mode) + Main.GameObject.PlayerDescriptionManager.Instance.GetHundreds (batterName, mode);
						limFactor3[j] = Main.GameObject.PlayerDescriptionManager.Instance.GetHundreds (batterName, mode);
					}

					int lastScorer = -1;
					int inningsBalls;
					
					int[] order = new int[11];
					NOPLn ("TARGET: " + runs.ToString ());

					// Hands out the bat's runs one at a time. Only the first wickets + 2 batters,
					// the ones who came in, take part: 4 wickets means batters 0 to 5. A pass in
					// which no roll succeeds gives no run and simply repeats.
					while (runs > 0) {
						float weightSum = 0;
						
						for (int n = 0; n < Math.Min (this.Expected, wickets + 2); n++) {
							string currName = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[n];
							PlayerDescription batter = Main.GameObject.PlayerDescriptionManager.Instance.List[currName];
							
							scoringFactor[n] = timings[n] * normFactor[n];
							
							float slowdownRuns = -1;
							if (mode == GameMode.Slog || mode == GameMode.Beach) {
								slowdownRuns = batter.Timing * 0.15f;
							} else if (mode == GameMode.T20) {
								slowdownRuns = batter.Timing * 0.25f;
							} else if (mode == GameMode.OneDay) {
								slowdownRuns = batter.Timing * 0.4f;
							}
							
							slowdownRuns = Math.Max (slowdownRuns, 10);
							
							// cC and cC2 are rounded-up thresholds from limFactor and Timing, and
							// cC3 and cC4 multiply them by limFactor again. Example: limFactor 10
							// and Timing 80 give cC = ceil(4.8) = 5 and cC3 = 50, so the check
							// below needs limFactor2 of at least 50.
							float cC = (int) Math.Ceiling (0.6f * limFactor[n] * batter.Timing / 100.0f);
							float cC2 = (int) Math.Ceiling (0.2f * limFactor[n] * batter.Timing / 100.0f);
							
							int cC3 = (int) Math.Ceiling ((float) (limFactor[n] * cC));
							int cC4 = (int) Math.Ceiling ((float) (limFactor[n] * cC2));

							// Below 100 runs, scoring falls by a quarter of runs/50 once
							// limFactor2 passes cC3. Example: 40 runs give a factor of 0.8.
							if (batterFigures[n, 0] < 100 && (limFactor2[n] + 1) > cC3) {
								scoringFactor[n] *= (1 - 0.25f * ((float) batterFigures[n, 0]) / 50.0f);
							}

							// From 100 up, the damping uses runs/100 and the hundreds count.
							// Example: 120 runs give 0.7.
							if (batterFigures[n, 0] > 99 && (limFactor3[n] + 1) > cC4) {
								scoringFactor[n] *= (1 - 0.25f * ((float) batterFigures[n, 0]) / 100.0f);
							}
							
							// Scoring falls by up to half as a batter's runs approach slowdownRuns, a
							// per-mode value that is never below 10.
							scoringFactor[n] *= (1 - 0.5f * ((float) Math.Min (1, ((float) batterFigures[n, 0]) / ((float) slowdownRuns))));
							// A favourable matchup on a helpful pitch raises the weight by up to
							// 20% per skill. Example: battingPace - pace of 0.5 with seamPitch 1.0
							// gives 1.1. A negative matchup lowers the weight, limited only by the
							// clamp below.
							scoringFactor[n] *= (1 + 0.2f * Math.Min (1, (battingPace - pace)) * seamPitch);
							scoringFactor[n] *= (1 + 0.2f * Math.Min (1, (battingSpin - spin)) * spinPitch);
							
							// The clamp keeps each weight in [0.01, 0.3] before normalising, so
							// weightSum is never zero. The lastScorer halving comes after the
							// clamp and can take a weight to 0.005.
							scoringFactor[n] = Math.Max (0.01f, scoringFactor[n]);
							scoringFactor[n] = Math.Min (0.3f, scoringFactor[n]);
							
							// lastScorer stores the batter index of the last scorer, so this halves
							// that batter.
							if (lastScorer == n) {
								scoringFactor[n] *= 0.5f;
							}
							
							weightSum += scoringFactor[n];
						}
						
						// Turns the weights into shares that sum to 1 and resets order to identity
						// before the selection sort below orders batters from the largest share
						// down.
						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							scoringFactor[k] /= weightSum;
							
							order[k] = k;
						}
						
						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							for (int l = k + 1; l < Math.Min (this.Expected, wickets + 2); l++) {
								if (scoringFactor[order[l]] > scoringFactor[order[k]]) {
									int tmp = order[k];

									order[k] = order[l];
									order[l] = tmp;
								}
							}
						}
						
						// Batters are tried from the largest share down, and the first to pass its
						// own share gets the run, so the front of the order is favoured beyond its
						// share. Setting lastScorer halves that batter on the next pass.
						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							if (mt.NextDouble () < scoringFactor[order[k]]) {
								lastScorer = order[k];
								
								batterFigures[order[k], 0]++;
								runs--;
								break;
							}
						}
					}

					// inningsBalls keeps the innings ball count. ballsLeft is used up while balls are handed out
					// and is reused later for bowling.
					inningsBalls = ballsLeft;
					int moves = 0;
					
					// Hands out the innings' balls one at a time among the same batters. The
					// weights come from default strike rate (the T20 figure for Slog, Beach and
					// T20, the ODI figure for OneDay), each batter's share of runs and the balls
					// already faced.
					while (ballsLeft > 0) {
						float weightSum = 0;

						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							string currName = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[k];
							
							if (mode == GameMode.Slog || mode == GameMode.Beach) {
								scoringFactor[k] = Main.GameObject.PlayerDescriptionManager.Instance.List[currName].DefaultStrikeRateT20 / 100.0f;
							} else if (mode == GameMode.T20) {
								scoringFactor[k] = Main.GameObject.PlayerDescriptionManager.Instance.List[currName].DefaultStrikeRateT20 / 100.0f;
							} else if (mode == GameMode.OneDay) {
								scoringFactor[k] = Main.GameObject.PlayerDescriptionManager.Instance.List[currName].DefaultStrikeRateODI / 100.0f;
							}
							
							// These use minus where the run loop used plus, so a favourable
							// matchup that raised a batter's runs also cuts the balls given,
							// lifting the strike rate.
							scoringFactor[k] *= (1 - 0.1f * Math.Min (1, (battingPace - pace)) * seamPitch);
							scoringFactor[k] *= (1 - 0.1f * Math.Min (1, (battingSpin - spin)) * spinPitch);
							// Balls are weighted by share of runs and by balls already faced.
							// copyRuns and inningsBalls must be non-zero or these divisions fail.
							scoringFactor[k] *= (0.25f + 0.75f * batterFigures[k, 0] / copyRuns);
							scoringFactor[k] *= (1 - 0.75f * batterFigures[k, 1] / inningsBalls);

							weightSum += scoringFactor[k];
						}

						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							scoringFactor[k] /= weightSum;
						}
						
						for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
							// Batters are tried in batting order, not sorted. A batter with no
							// runs stops getting balls after 6. A batter whose integer runs per
							// ball exceeds 4 takes a ball whatever the roll; for example, 30 runs
							// off 5 balls gives 6.
							if ((mt.NextDouble () < scoringFactor[k] && (batterFigures[k, 0] > 0 || batterFigures[k, 1] < 6)) || batterFigures[k, 0] / Math.Max (1, batterFigures[k, 1]) > 4) {
								if (ballsLeft <= 0) {
									break;
								}

								batterFigures[k, 1]++;
								ballsLeft--;
								break;
							}
						}
						
						bool ok = true;
						int receiver = -1;

						// Once the balls are used up, batters are checked for an implausible line:
						// no balls, runs from fewer than 2 balls, or a strike rate over 250 by
						// integer division (15 off 5 gives 300, 14 off 5 gives 200). howOut is
						// still empty for every batter here, so all are checked, and the first hit
						// becomes the receiver.
						if (ballsLeft == 0) {
							for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
								if (string.IsNullOrEmpty (howOut[k])) {
									if (k > 0 && batterFigures[k - 1, 0] == 0 && batterFigures[k - 1, 1] == 0 && batterFigures[k, 0] > 0) {
										receiver = k - 1;
										ok = false;
										break;
									}
									
									if (batterFigures[k, 1] == 0 || ((batterFigures[k, 0] > 0 && batterFigures[k, 1] < 2) || (batterFigures[k, 1] > 0 && batterFigures[k, 0] / batterFigures[k, 1] * 100 > 250))) {
										receiver = k;
										ok = false;
										break;
									}
								}
							}
						}

						if (!ok) {
							// The donor is the batter with the lowest runs per ball among those
							// with more than 1 run and more than 2 balls; the rest rate
							// float.MaxValue and can never beat the starting donorRate. With no
							// donor, ballsLeft stays 0 and the loop ends with the line as it is.
							float donorRate = float.MaxValue;
							int donor = -1;
							
							for (int k = 0; k < Math.Min (Expected, wickets + 2); k++) {
								float rate = batterFigures[k,0] > 1 && batterFigures[k,1] > 2 ? (float) batterFigures[k,0] / (float) batterFigures[k,1] : float.MaxValue;
									
								if (rate < donorRate && k != receiver && batterFigures[k, 1] > 1) {
									donorRate = rate;
									donor = k;
								}
							}
							
							// Balls are moved at most as often as the innings has balls: a total
							// scored faster than the strike-rate check allows (a short chase of a
							// big score) can never be balanced, and the loop would not end.
							if (donor != -1 && receiver != -1 && moves++ < inningsBalls) {
								// Moves between 1 and min(balls-1, max(15% of balls, 6)) balls
								// from the slowest scorer with at least 3 balls. The receiver gets
								// one fewer than the donor loses, and ballsLeft++ hands out the remaining
								// ball again through the loop.
								int maxTransfer = (int) Math.Min ((float) (batterFigures[donor, 1] - 1), Math.Max (batterFigures[donor, 1] * 0.15f, 6));
								// Example: a donor on 40 balls gives maxTransfer min(39, 6) = 6,
								// so 1 to 6 balls move; a donor on 100 balls allows up to 15.
								int transferSr = 1 + mt.Next () % maxTransfer;
								
								batterFigures[donor, 1] -= transferSr;
								batterFigures[receiver, 1] += transferSr - 1;
								
								ballsLeft++;
							}
						}
					}
					
					// outs is the wicket count already stored for this innings.
					int outs = this.InningStatistics[i].Wickets;
					
					// Needs fewer than 10 out and at least two batters in. Example: outs 3 means
					// batters 0 to 4 are in, and maxDns is 2.
					if (outs < 10 && (Math.Min (this.Expected, outs + 2) - 1 > 0)) {
						// Marks up to two not-out batters. Flags already set in batterFigures column 4 count
						// against the limit.
						int maxDns = Math.Min (2, 10 - outs);
						
						for (int k = 0; k < 11; k++) {
							if (batterFigures[k,4] == 1) {
								maxDns--;
							}
						}
						
						// Picks run from k = maxDns - 1 down to 0. When two are picked, the second
						// (k == 0) is always the last batter in. The other is drawn from the
						// earlier batters and must have at least 10% of copyRuns (0.1% when fewer
						// than 2 are out); the while repeats until such an unflagged batter comes
						// up.
						for (int k = maxDns - 1; k >= 0; k--) {
							int g = -1;
							while (true) {
								g = (mt.Next () % (Math.Min (this.Expected, outs + 2) - 1));
								if (k == 0 && maxDns == 2) {
									g = Math.Min (this.Expected, outs + 2) - 1;
								}
								
								if (string.IsNullOrEmpty(howOut[g]) && (g == Math.Min (this.Expected, outs + 2) - 1 || batterFigures[g, 0] >= (0.1f * ((float) copyRuns)) || (outs < 2 && batterFigures[g, 0] >= (0.001f * ((float) copyRuns))))) {
									if (batterFigures[g, 4] == 0) {
										break;
									}
								}
							}
							
							batterFigures[g, 4] = 1;
						}
					}
					
					// Estimates fours and sixes from runs and runs per ball. Example: 40 off 50
					// balls, timing 0.8 and rolls of 0.5 give fours min(10, 5 * 0.8 * 0.85) = 3
					// and sixes min(6, 2 * 0.8 * 0.85) = 1.
					for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
						if (string.IsNullOrEmpty (howOut[k]) && batterFigures[k, 1] > 0) {
							float runsPerBall = ((float) batterFigures[k, 0]) / ((float) batterFigures[k, 1]);
							
							int maxFours = batterFigures[k, 0] / 4, maxSixes = batterFigures[k, 0] / 6;
							
							batterFigures[k, 2] = (int) Math.Min (maxFours, Math.Ceiling (batterFigures[k, 0] * 0.5f / 4.0f) * Math.Min (1, runsPerBall) * (0.75f + 0.25f * (((float) mt.NextDouble ())) * timings[k]));
							batterFigures[k, 3] = (int) Math.Min (maxSixes, Math.Ceiling (batterFigures[k, 0] * 0.25f / 6.0f) * Math.Min (1, runsPerBall) * (0.75f + 0.25f * (((float) mt.NextDouble ())) * timings[k]));
							
							// Balances boundaries against the rest of the innings. If the other
							// runs need more than 3 a ball, a boundary is added (a six one time in
							// four); if more than 2, a four. If boundaries overshoot runs by more
							// than 2 and both kinds are present, the larger contributor loses one.
							// Example: 40 off 50 with 3 fours and 1 six leaves 22 from 46 balls,
							// so nothing changes.
							while (true) {
								int otherRuns = batterFigures[k,0] - batterFigures[k,2] * 4 - batterFigures[k, 3] * 6;
								
								if (otherRuns >= (-2) || (batterFigures[k, 3] <= 0 || batterFigures[k, 2] <= 0)) {
									int otherBalls = batterFigures[k,1] - batterFigures[k,2] - batterFigures[k,3];
									
									if (otherBalls < 1) {
										break;
									}

									float otherRunsPerBall = (float) otherRuns / (float) otherBalls;
									if (otherRunsPerBall > 3) {
										if (mt.NextDouble () < 0.25) {
											batterFigures[k,3]++;
										} else {
											batterFigures[k,2]++;
										}
									} else if (otherRunsPerBall > 2) {
										batterFigures[k,2]++;
									} else {
										break;
									}
								} else {
									if (batterFigures[k,2] * 4 > batterFigures[k,3] * 6) {
										batterFigures[k,2]--;
									} else {
										batterFigures[k,3]--;
									}
								}
							}
						}
					}
					
					for (int k = 0; k < this.Expected; k++) {
						string currName = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[k];
						inningStatistics[i].BattingOrder.Add(currName);
						
						PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[currName];
						
						// Leg/off and back/front-foot ratings are each jittered by ±10% and
						// normalised into a pair of fractions that sum to 1. The batter's runs are
						// then split by them.
						float onLeg = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.OnLeg;
						float onOff = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.OnOff;
						float onTotal = onLeg + onOff;

						onLeg /= onTotal;
						onOff /= onTotal;

						float OffBackfoot = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.OffBackfoot;
						float OffFrontfoot = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.OffFrontfoot;
						float footTotal = OffBackfoot + OffFrontfoot;
						
						OffBackfoot /= footTotal;
						OffFrontfoot /= footTotal;
						
						// A batter already in this innings' Batsman table has the new figures
						// added on. HowOut is filled after the bowling phase.
						if (!inningStatistics[i].Batsman.ContainsKey (currName)) {
							BatsmanStatistics batStat = new BatsmanStatistics () {
								Runs = batterFigures[k, 0], Balls = batterFigures[k, 1], Fours = batterFigures[k, 2], Sixes = batterFigures[k, 3], HowOut = "",
								OnLeg = batterFigures[k,0] * onLeg,
								OnOff = batterFigures[k,0] * onOff,
								OffBack = batterFigures[k,0] * OffBackfoot,
								OffFront = batterFigures[k,0] * OffFrontfoot
							};
							
							inningStatistics[i].Batsman.Add (currName, batStat);
						} else {
							BatsmanStatistics batStat = inningStatistics[i].Batsman[currName];
							
							batStat.Runs += batterFigures[k, 0];
							batStat.Balls += batterFigures[k, 1];
							batStat.Fours += batterFigures[k, 2];
							batStat.Sixes += batterFigures[k, 3];
							
							batStat.OnLeg += batterFigures[k, 0] * onLeg;
							batStat.OnOff += batterFigures[k, 0] * onOff;
							batStat.OffBack += batterFigures[k, 0] * OffBackfoot;
							batStat.OffFront += batterFigures[k, 0] * OffFrontfoot;
							
							inningStatistics[i].Batsman[currName] = batStat;
						}
					}

					NOPLn (battingTeam + " " + copyRuns.ToString () + " / " + (wickets).ToString () + " in " + oversUsed.ToString () + " overs " + "(" + inningsBalls.ToString() + " balls)");
					NOPLn (wd.ToString () + "wd, " + nb.ToString () + "nb, " + lb.ToString () + "lb, " + sh.ToString () + "b");
					
					for (int k = 0; k < Math.Min (this.Expected, wickets + 2); k++) {
						string currName = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[k];
						NOPLn (currName + " : " + batterFigures[k, 0].ToString () + (batterFigures[k, 4] == 1 ? "*" : "") + " (" + batterFigures[k, 1].ToString () + ") " + batterFigures[k, 2].ToString () + "x4, " + batterFigures[k, 3].ToString () + "x6");
					}
					
					// bowlerFigures columns per bowler are 0 balls, 1 runs, 2 wickets, 3 wides, 4 no-balls,
					// 5 maidens.
					int[,] bowlerFigures = new int[11, 6];
					float[] bowlWeight = new float[11];
					
					float[] bowlerSkill = new float[11];
					// ballCap is the per-mode ball cap for one bowler. Any other mode leaves -1, so
					// every bowler is capped at once.
					int ballCap = -1;
					
					if (mode == GameMode.Slog || mode == GameMode.Beach) {
						ballCap = 6;
					} else if (mode == GameMode.T20) {
						ballCap = 24;
					} else if (mode == GameMode.OneDay) {
						// 60 balls is 10 overs per bowler in OneDay, 24 is 4 in T20 and 6 is 1 in
						// Slog and Beach.
						ballCap = 60;
					}
					
					for (int k = 0; k < this.Expected; k++) {
						string currName = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
						PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[currName];
						
						bowlerSkill[k] = pd.Skill / 100.0f;
						// normFactor is reused here as a per-bowler run multiplier in [0.75,
						// 1.25).
						normFactor[k] = (float) (0.75 + mt.NextDouble () * 0.5);
					}
					
					ballsLeft = inningsBalls;
					// ballsLeft, spent by the batting phase, is refilled, and runs is reset to the
					// bat's share for the bowlers. price is that share as runs an over; for
					// example, 191 off 300 balls gives 3.82.
					runs = copyRuns - extras;
					
					float price = ((float) runs) / ((float) ballsLeft) * 6.0f;
					float desPrice = -1;

					// desPrice is the economy ceiling for the runs left over after the overs loop:
					// 24 to 28 for Slog and Beach, 20 to 24 for T20, 8 or 9 otherwise.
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

					// Moves threshold toward five bowlers with skill above it. Larger counts raise
					// it by 0.0125, and a count of exactly five stops the loop or raises it
					// depending on two rolls against blStr. Counts under five lower it by 0.025
					// until a raise has happened; after that, the first count under five undoes
					// the last raise and stops.
					while (true) {
						count = 0;
						for (int j = 0; j < this.Expected; j++) {
							string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[j];
							PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[name];
							
							if (bowlerSkill[j] > threshold) {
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
					
					// striker and nonstrike start as batters 0 and 1, and nextBatter is the index
					// that comes in at the next wicket.
					int striker = 0, nonstrike = 1, nextBatter = 2;
					int[] pwicket = new int[11];
					int[] nc = new int[11], nn = new int[11], no = new int[11], nonstrikenc = new int[11];
					int totalWickets;

					// totalWickets keeps the wicket count from before bowling, used to close the
					// fall-of-wicket list.
					totalWickets = wickets;
					
					// Spinners' weights are scaled by 0.8 and all other bowlers' by 1.2. The sort
					// below sets the order in which qualifying bowlers enter BowlingOrder, leaving
					// out anyone not in a non-empty Bowlers list.
					for (int k = 0; k < this.Expected; k++) {
						string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
						PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[name];
						order[k] = k;
						bowlWeight[k] = bowlerSkill[k];
						
						if (pd.Type == PlayerDescription.BowlerType.LegSpin || pd.Type == PlayerDescription.BowlerType.OffSpin) {
							bowlWeight[k] *= 0.8f;
						} else {
							bowlWeight[k] *= 1.2f;
						}
					}
					
					for (int j = 0; j < this.Expected; j++) {
						for (int k = j + 1; k < this.Expected; k++) {
							if (bowlWeight[order[k]] > bowlWeight[order[j]]) {
								int tmp = order[j];
								
								order[j] = order[k];
								order[k] = tmp;
							}
						}
					}
					
					for (int j = 0; j < this.Expected; j++) {
						string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[order[j]];
						
						if (bowlerSkill[order[j]] > threshold) {
							if (Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Bowlers == null || Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Bowlers.Count == 0 || Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Bowlers.Contains(name)) {
								if (!inningStatistics[i].BowlingOrder.Contains(name)) {
									inningStatistics[i].BowlingOrder.Add (name);
								}
							}
						}
					}
					
					// Each pass gives one over of up to 6 balls to one bowler chosen by
					// re-weighted skill. A pass in which no roll succeeds gives nothing and
					// repeats.
					while (ballsLeft > 0) {
						float weightSum = 0;
						float best = float.MinValue;
						
						// best is the highest economy so far, so the factor below keeps the
						// costliest bowler at 1 and lowers cheaper ones. Example: economy 3
						// against a best of 6 gives 1 - 0.5 * 0.99 = 0.505.
						for (int k = 0; k < this.Expected; k++) {
							if (bowlerFigures[k,0] > 0) {
								float economy = ((float) bowlerFigures[k,1] / (float) bowlerFigures[k,0]) * 6.0f;
								
								best = Math.Max (best, economy);
							}
						}
						
						for (int k = 0; k < this.Expected; k++) {
							string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
							PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[name];
							
							if (bowlerSkill[k] > threshold) {
								bowlWeight[k] = bowlerSkill[k];
								
								if (best > 0 && bowlerFigures[k,0] > 0) {
									float economy = ((float) bowlerFigures[k,1] / (float) bowlerFigures[k,0]) * 6.0f;
									bowlWeight[k] *= (1 + (economy - best) / best * 0.99f);
								}
								
								// The average term is clamped to ±0.25 before dividing by 13, so
								// it moves the weight by under 2%. Par is Skill * 0.27 runs a
								// wicket; for example, Skill 80 gives 21.6.
								float average = (float) bowlerFigures[k,1] / (float) Math.Max (1, bowlerFigures[k,2]);
								bowlWeight[k] *= (1 + Math.Max (-0.25f, Math.Min (0.25f, (average - pd.Skill / 100.0f * 27.0f)) / 13.0f));
							}
							
							// A bowler at or over ballCap gets weight 0 for the rest of the
							// innings.
							if (bowlerFigures[k,0] >= ballCap) {
								bowlWeight[k] = 0.0f;
							}
							
							weightSum += bowlWeight[k];
						}

						for (int k = 0; k < this.Expected; k++) {
							order[k] = k;
							bowlWeight[k] /= weightSum;
						}

						for (int k = 0; k < this.Expected; k++) {
							for (int l = k + 1; l < this.Expected; l++) {
								if (bowlWeight[order[l]] > bowlWeight[order[k]]) {
									int tmp = order[k];
									
									order[k] = order[l];
									order[l] = tmp;
								}
							}
						}
						
						int overBalls = (int) Math.Min (ballsLeft, 6.0f);
						
						// Bowlers are tried from the largest weight down, and the first whose roll
						// passes bowls the over.
						for (int k = 0; k < this.Expected; k++) {
							if (mt.NextDouble () < bowlWeight[order[k]]) {
								string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[order[k]];
								PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[name];
								
								float pitchHelp = (pd.Type == PlayerDescription.BowlerType.LegSpin || pd.Type == PlayerDescription.BowlerType.OffSpin ? spinPitch : seamPitch);
								
								if (copyRuns > runs) {
									pitchHelp /= (1 + bowlerFigures[order[k],1] / (copyRuns - runs));
								}
								
								// Over runs scale price by the over's length, the bowler's
								// normFactor and a pitch term that runs from 1.25 with no help
								// down to 0.01 at full help. The result never exceeds the runs
								// still to give. Example: price 3.82, normFactor 1.0 and pitchHelp
								// 0.5 give ceil(3.82 * 0.63) = 3.
								int overRuns = (int) Math.Min ((float) runs, Math.Ceiling ((overBalls / 6.0f * normFactor[order[k]] * price * (1.25f - pitchHelp * 1.24f))));

								// The wicket chance is the bowler's normalised weight less 0.01
								// per wicket already taken, floored at 0.0001. The over counts
								// whether or not a wicket falls.
								if (wickets > 0 && mt.NextDouble () < Math.Max (0.0001f, bowlWeight[order[k]] - (float) bowlerFigures[order[k],2] / 10.0f * 0.10f)) {
									int outBatter = -1, survivor = -1;
									
									// A not-out batter is never dismissed. Otherwise the batter
									// with fewer balls faced goes, and nextBatter brings in the next one.
									if (batterFigures[striker,4] == 1) {
										outBatter = nonstrike;
										survivor = striker;
										nonstrike = nextBatter++;
									} else if (batterFigures[nonstrike,4] == 1) {
										outBatter = striker;
										survivor = nonstrike;
										striker = nextBatter++;
									} else {
										if (batterFigures[striker,1] < batterFigures[nonstrike,1]) {
											outBatter = striker;
											survivor = nonstrike;
											striker = nextBatter++;
										} else {
											outBatter = nonstrike;
											survivor = striker;
											nonstrike = nextBatter++;
										}
									}

									// nonstrikenc and nn hold each batter's balls and runs at the
									// last wicket. The outgoing batter's markers jump to their
									// full figures. The survivor's markers move on by
									// partnershipShare (balls since the wicket over the maximum
									// innings balls) of what they made since.
									int ballsSinceWicket = batterFigures[survivor, 1] - nonstrikenc[survivor];
						    		int runsSinceWicket = batterFigures[survivor, 0] - nn[survivor];
									
									float partnershipShare = (float) (batterFigures[survivor, 1] - nonstrikenc[survivor]) / (float) ((MaximumOvers) * 6);
									
									nonstrikenc[outBatter] = batterFigures[outBatter, 1];
									nn[outBatter] = batterFigures[outBatter, 0];

									nonstrikenc[survivor] = (int) (nonstrikenc[survivor] + (ballsSinceWicket) * partnershipShare);
									nn[survivor] = (int) (nn[survivor] + runsSinceWicket * partnershipShare);

									// nextBatter has already moved on, so the first wicket writes
									// pwicket[0]. Each later entry adds both batters' run gains to
									// the previous one.
									if (nextBatter > 3) {
										pwicket[nextBatter - 3] = pwicket[nextBatter - 3 - 1] + (nn[outBatter] - nc[outBatter]) + (nn[survivor] - nc[survivor]);
									} else {
										pwicket[nextBatter - 3] = nn[outBatter] - nc[outBatter] + (nn[survivor] - nc[survivor]);
									}

									// nc snapshots nn so the next wicket measures gains from this
									// point.
									for (int m = 0; m < 11; m++) {
										nc[m] = nn[m];
										no[m] = nonstrikenc[m];
									}
									
									float dismissalRoll = (float) mt.NextDouble ();
			
									// The dismissal is 80% caught (a tenth of those by the keeper,
									// marked with "+"), 10% lbw and 10% bowled. howOut holds
									// "|"-separated fields with the bowler's name last, and the
									// catcher draw repeats until it is not the bowler.
									if (dismissalRoll < 0.8f) {
										if (mt.NextDouble () < 0.9f) {
											string catcher = null;
											
											do {
												catcher = Main.GameObject.TeamManager.Instance.TeamList[t2].Players[mt.Next () % Main.GameObject.TeamManager.Instance.TeamList[t2].Players.Count];
											} while (catcher == name);
											
											howOut[outBatter] = "c|" + catcher + "|b|" + name;
										} else {
											howOut[outBatter] = "c|" + Main.GameObject.TeamManager.Instance.TeamList[t2].Keeper + "+|b|" + name;
										}
									} else if (dismissalRoll < 0.9f) {
										howOut[outBatter] = "lbw|" + name;
									} else {
										howOut[outBatter] = "b|" + name;
									}
									
									wickets--;
									bowlerFigures[order[k],2]++;
								}

								runs -= overRuns;
								ballsLeft -= overBalls;

								bowlerFigures[order[k],0] += overBalls;
								bowlerFigures[order[k],1] += overRuns;
								break;
							}
						}
					}
					
					// Wickets the overs loop did not take go to bowlers who have bowled. Each is
					// tried with probability equal to their share of copyRuns, then against the
					// same wicket chance as above, with the same dismissal bookkeeping.
					while (wickets > 0) {
						for (int k = 0; k < this.Expected; k++) {
							if (mt.NextDouble () < ((float) bowlerFigures[k,1] / (float) copyRuns) && bowlerFigures[k,0] > 0) {
								if (mt.NextDouble () < Math.Max (0.0001f, bowlWeight[k] - (float) bowlerFigures[k,2] / 10.0f * 0.10f)) {
									string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
									
									int outBatter = -1, survivor = -1;
									
									if (batterFigures[striker,4] == 1) {
										outBatter = nonstrike;
										survivor = striker;
										nonstrike = nextBatter++;
									} else if (batterFigures[nonstrike,4] == 1) {
										outBatter = striker;
										survivor = nonstrike;
										striker = nextBatter++;
									} else {
										if (batterFigures[striker,1] < batterFigures[nonstrike,1]) {
											outBatter = striker;
											survivor = nonstrike;
											striker = nextBatter++;
										} else {
											outBatter = nonstrike;
											survivor = striker;
											nonstrike = nextBatter++;
										}
									}

									int ballsSinceWicket = batterFigures[survivor, 1] - nonstrikenc[survivor];
						    		int runsSinceWicket = batterFigures[survivor, 0] - nn[survivor];
									
									float partnershipShare = (float) (batterFigures[survivor, 1] - nonstrikenc[survivor]) / (float) ((MaximumOvers) * 6);
									
									nonstrikenc[outBatter] = batterFigures[outBatter, 1];
									nn[outBatter] = batterFigures[outBatter, 0];

									nonstrikenc[survivor] = (int) (nonstrikenc[survivor] + (ballsSinceWicket) * partnershipShare);
									nn[survivor] = (int) (nn[survivor] + runsSinceWicket * partnershipShare);

									if (nextBatter > 3) {
										pwicket[nextBatter - 3] = pwicket[nextBatter - 3 - 1] + (nn[outBatter] - nc[outBatter]) + (nn[survivor] - nc[survivor]);
									} else {
										pwicket[nextBatter - 3] = nn[outBatter] - nc[outBatter] + (nn[survivor] - nc[survivor]);
									}

									for (int m = 0; m < 11; m++) {
										nc[m] = nn[m];
										no[m] = nonstrikenc[m];
									}

									float dismissalRoll = (float) mt.NextDouble ();
			
									if (dismissalRoll < 0.8f) {
										if (mt.NextDouble () < 0.9f) {
											string catcher = null;
											
											do {
												catcher = Main.GameObject.TeamManager.Instance.TeamList[t2].Players[mt.Next () % Main.GameObject.TeamManager.Instance.TeamList[t2].Players.Count];
											} while (catcher == name);
											
											howOut[outBatter] = "c|" + catcher + "|b|" + name;
										} else {
											howOut[outBatter] = "c|" + Main.GameObject.TeamManager.Instance.TeamList[t2].Keeper + "+|b|" + name;
										}
									} else if (dismissalRoll < 0.9f) {
										howOut[outBatter] = "lbw|" + name;
									} else {
										howOut[outBatter] = "b|" + name;
									}

									bowlerFigures[k,2]++;
									wickets--;
									break;
								}
							}
						}
					}
					
					// An all-out innings records its last fall of wicket at the full total, extras
					// included.
					if (totalWickets == 10) {
						pwicket[totalWickets - 1]=copyRuns;
					}
					
					while (runs > 0) {
						// Leftover runs go only to bowlers who stay under desPrice. When none can,
						// the ceiling rises a run an over, or the loop would never finish.
						bool under = false;
						for (int k = 0; k < this.Expected; k++) {
							under |= bowlerFigures[k,0] > 0 && ((float) (bowlerFigures[k,1] + 1) / (float) bowlerFigures[k,0] * 6.0f) < desPrice;
						}
						if (!under) {
							desPrice++;
						}
						for (int k = 0; k < this.Expected; k++) {
							if (mt.NextDouble () < ((float) bowlerFigures[k,1] / (float) copyRuns) && bowlerFigures[k,0] > 0 && (((float) (bowlerFigures[k,1] + 1) / (float) bowlerFigures[k,0] * 6.0f) < desPrice)) {
								bowlerFigures[k,1]++;
								runs--;
								break;
							}
						}
					}
					
					int totalNoBalls = nb, totalWides = wd;
					
					// Wides go to bowlers who have bowled, each adding a run to that bowler, and a
					// bowler's chance falls as they collect them. Example: with 5 wides in all, a
					// bowler holding 2 is picked with 1 - 3/5 + 0.1 = 0.5.
					while (wd > 0) {
						for (int k = 0; k < this.Expected; k++) {
							if (bowlerFigures[k,0] > 0 && mt.NextDouble () < ((float) (1 - ((float) ((bowlerFigures[k,3] + 1) / (float) totalWides)) + 0.1f))) {
								bowlerFigures[k,3]++;
								bowlerFigures[k,1]++;
								wd--;
								break;
							}
						}
					}
					
					// No-balls are spread the same way but, unlike wides, add no run to the
					// bowler's figures.
					while (nb > 0) {
						for (int k = 0; k < this.Expected; k++) {
							if (bowlerFigures[k,0] > 0 && mt.NextDouble () < ((float) (1 - ((float) ((bowlerFigures[k,4] + 1) / (float) totalNoBalls)) + 0.1f))) {
								bowlerFigures[k,4]++;
								nb--;
								break;
							}
						}
					}
					
					// Sets HowOut for each batter, blank for those not dismissed. The Batsman
					// entries exist for all Expected batters from the write above.
					for (int k = 0; k < this.Expected; k++) {
						string name = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[k];
						this.InningStatistics[i].Batsman[name].HowOut = howOut[k];
					}
					
					inningStatistics[i].Extras = extras;
					inningStatistics[i].NoBalls = totalNoBalls;
					inningStatistics[i].Wides = totalWides;
					inningStatistics[i].LegByes = lb;
					inningStatistics[i].Byes = sh;
					inningStatistics[i].Simulated = true;
					
					for (int k = 0; k < this.Expected; k++) {
						string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
						PlayerDescription pd = Main.GameObject.PlayerDescriptionManager.Instance.List[name];
						
						if (bowlerFigures[k,0] > 0) {
							float maidenRate = -1;
							
							if (mode == GameMode.Slog || mode == GameMode.Beach) {
								maidenRate = 0.0f;
							} else if (mode == GameMode.T20) {
								maidenRate = 0.05f;
							} else {
								maidenRate = 0.2f;
							}
							
							float oversBowled = ((float) bowlerFigures[k,0] / 6.0f);
							// Maidens are 0.2 per over in OneDay and any other mode but T20, Slog
							// and Beach, 0.05 in T20 and none in Slog and Beach, scaled by a 0.5
							// to 1.0 roll and by skill. Example: 10 overs, Skill 80 and a roll of
							// 0.5 give (int)(0.75 * 0.2 * 10 * 0.8) = 1.
							int maidens = (int) ((0.5f + 0.5f * (((float) mt.NextDouble ()))) * maidenRate * oversBowled * (pd.Skill / 100.0f));
							bowlerFigures[k,5] = maidens;
							
							List<OverStatistics> lists = new List<OverStatistics> ();
							
							OverStatistics ov = null;
							// Builds empty overs of 6 balls, plus a trailing partial over, each
							// added to both the bowler's list and the innings' Over list. Example:
							// 40 balls give six full overs and one of 4.
							for (int j = 0; j < bowlerFigures[k,0]; j++) {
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
									float offMovement = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSpinOff;
									float legMovement = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSpinLeg;
									// Movement ratings are jittered by ±10% and divided by their
									// sum plus 10, so an off-spinner with MaxSpinOff 10 gets about
									// 0.5.
									float movementTotal = offMovement + legMovement + 10.0f;
										
									offMovement /= movementTotal;
									legMovement /= movementTotal;
									
									spinOff = offMovement;
									spinLeg = legMovement;
								} else if (pd.Type == PlayerDescription.BowlerType.OffSpin) {
									float offMovement = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSpinOff;
									float movementTotal = offMovement + 10.0f;
										
									offMovement /= movementTotal;
										
									spinOff = offMovement;
								} else {
									// The local names cross here: rom is drawn from MaxSeamLeg,
									// seamLeg from MaxSeamOff, swingOff from MaxSwingLeg and
									// swingLeg from MaxSwingOff. The statistics below cross them
									// back, so seamOff, seamLeg, swingOff and swingLeg each hold
									// the draw from the matching Max rating.
									rom = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * (pd.MaxSeamLeg);
									seamLeg = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSeamOff;
									float movementTotal = rom + seamLeg + 10.0f;
									
									rom /= movementTotal;
									seamLeg /= movementTotal;
									
									swingOff = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSwingLeg;
									swingLeg = (float) (0.9f + Resources.Maths.Random.Rand.NextDouble () * 0.2f) * pd.MaxSwingOff;
									movementTotal = swingOff + swingLeg + 10.0f;
										
									swingOff /= movementTotal;
									swingLeg /= movementTotal;
								}

								// Bowlers who bowled but were left out of BowlingOrder by the
								// threshold pass are appended here.
								if (!inningStatistics[i].BowlingOrder.Contains (name)) {
									inningStatistics[i].BowlingOrder.Add (name);
								}
								// A bowler already in this innings' table has figures and overs
								// added to the existing entry.
								if (inningStatistics[i].Bowler.ContainsKey (name)) {
									BowlerStatistics bowlStat = inningStatistics[i].Bowler[name];
									
									bowlStat.Wickets += bowlerFigures[k,2];
									bowlStat.Runs += bowlerFigures[k,1];
									bowlStat.Over.AddRange (lists);
									bowlStat.Wides += bowlerFigures[k,3];
									bowlStat.NoBalls += bowlerFigures[k,4];
									bowlStat.Maidens += bowlerFigures[k,5];
									bowlStat.spinOff += spinOff;
									bowlStat.spinLeg += spinLeg;
									bowlStat.seamOff += seamLeg;
									bowlStat.seamLeg += rom;
									bowlStat.swingOff += swingLeg;
									bowlStat.swingLeg += swingOff;
								} else {
									BowlerStatistics bowlStat = new BowlerStatistics () {
										Wickets = bowlerFigures[k,2], Runs = bowlerFigures[k,1], Over = lists, Wides = bowlerFigures[k,3], NoBalls = bowlerFigures[k,4],
										Maidens = bowlerFigures[k,5], spinOff = spinOff, spinLeg = spinLeg, seamOff = seamLeg,
										seamLeg = rom, swingOff = swingLeg, swingLeg = swingOff
									};
									
									inningStatistics[i].Bowler[name] = bowlStat;
								}
							}
						}
					}

					inningStatistics[i].FallOfWicket = new List<int>(pwicket);
					
					// pwicket has 11 slots. Trailing entries that are zero or below the one before
					// are trimmed, keeping at least one; for example, 30, 75, 0, ..., 0 becomes
					// 30, 75.
					while (inningStatistics[i].FallOfWicket.Count > 1 && (inningStatistics[i].FallOfWicket[inningStatistics[i].FallOfWicket.Count - 1] < inningStatistics[i].FallOfWicket[inningStatistics[i].FallOfWicket.Count - 2] || inningStatistics[i].FallOfWicket[inningStatistics[i].FallOfWicket.Count - 1] == 0)) {
						inningStatistics[i].FallOfWicket.RemoveAt (inningStatistics[i].FallOfWicket.Count - 1);
					}
					
					inningStatistics[i].Batter1 = "";
					inningStatistics[i].Batter2 = "";
					
					// Batter1 and Batter2 become the first two players in the XI with no dismissal
					// recorded, which can include players who did not bat.
					for (int k = 0; k < 11; k++) {
						string batterName = Main.GameObject.TeamManager.Instance.TeamList[battingTeam].Players[k];
						
						if (string.IsNullOrEmpty (howOut[k])) {
							if (inningStatistics[i].Batter1 == "") {
								inningStatistics[i].Batter1 = batterName;
							} else if (inningStatistics[i].Batter2 == "") {
								inningStatistics[i].Batter2 = batterName;
							}
						}
					}
					
					for (int k = 0; k < this.Expected; k++) {
						if (bowlerFigures[k, 0] > 0) {
							string name = Main.GameObject.TeamManager.Instance.TeamList[bowlingTeam].Players[k];
							
							NOPLn (name + " " + bowlerFigures[k, 1].ToString () + " runs, " + bowlerFigures[k, 0].ToString () + " balls, " + bowlerFigures[k, 2].ToString () + " wickets, " + bowlerFigures[k,5].ToString () + " maidens, " + bowlerFigures[k, 3].ToString () + " wides, " + bowlerFigures[k, 4].ToString () + " noballs");
						}
					}
					
					CalculatePartnerships (i);
				}

				// Swapping after innings 0 makes the other side bat in innings 1 when both innings
				// are run.
				if (simIdx == -1 || simIdx == 0) {
					string formerBattingTeam = t1;
					t1 = t2;
					t2 = formerBattingTeam;
				}
			}
			// Returns true only when just the first innings was asked for.
			return simIdx == 0;
		}
	}
}
