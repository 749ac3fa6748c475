/*
 * Simulates innings totals for innings that are not played ball by ball, and rebuilds partnerships
 * from final batting figures. CalculatePartnerships turns each batter's final runs and balls into
 * a partnership list for one innings, splitting them by the players' Timing ratings.
 * CalculateTestScores and CalculateODIScores combine team strengths, pitch traits, boundary size
 * and the shared random source r into runs, wickets and balls, plus an extras breakdown, and
 * return these in a string-keyed dictionary. The Test path also reads earlier innings in
 * inningStatistics to find leads, targets and declarations. The limited-overs path compares the
 * total only against innings 0.
 */
using Cricket.Main.GameObject;
using System;
using System.Collections.Generic;

namespace Cricket.Main {
	public partial class GameInstance {
		
		/// <summary>
		/// Walks the batting order of innings i with two batter slots. At each step the slot with
		/// more runs puts all of its runs and balls into a partnership and is replaced by the next
		/// unused batter. The other slot is credited a Timing-weighted share and carries the rest
		/// forward. Any exception ends the walk silently, and partnerships already added are kept.
		/// </summary>
		private void CalculatePartnerships(int i) {
			try {
				int[] runs = new int[2];
				int[] balls = new int[2];
				float[] sr = new float[2];
				string[] batter = new string[2];
				float[] timing = new float[2];
				List<string> batting = new List<string>();
				
				// Seeds the slots with the openers. sr is runs per ball, and it is 0 for a batter
				// with no balls so that no division by zero can happen.
				for (int k = 0; k < 2; k++) {
					batter[k] = InningStatistics[i].BattingOrder[k];
					runs[k] = InningStatistics[i].Batsman[batter[k]].Runs;
					balls[k] = InningStatistics[i].Batsman[batter[k]].Balls;
					sr[k] = (balls[k] > 0 ? (float)runs[k] / (float)balls[k] : 0f);
					timing[k] = PlayerDescriptionManager.Instance.List[batter[k]].Timing / 100f;
					batting.Add(batter[k]);
				}

				int next = 1;
				while (true) {
					float timingScore = timing[0] + timing[1];

					// Ties go to slot 1. Example: runs 40 and 20, timings 0.6 and 0.4, partner
					// balls 30 gives accum 0 and plaRuns min(20, round(0.4/1.0*20)) = 8. With sr
					// 0.667, plaBalls is round(8/0.667) = 12, so the partnership is 48 runs off
					// accBalls+12.
					int accum = (runs[0] < runs[1] ? 0 : 1);
					int player = (accum == 0 ? 1 : 0);
					int accRuns = runs[accum];
					int accBalls = balls[accum];
					int plaRuns = (int)Math.Min(runs[player], Math.Round(timing[player] / timingScore * runs[player]));
					// The partner's strike rate comes from the whole innings and is not updated
					// after the deductions below.
					int plaBalls = (sr[player] > 0 ? (int)Math.Min(balls[player], Math.Round(plaRuns / sr[player])) : 0);

					InningStatistics[i].Partnership.Add(new PartnershipStatistics() {
						Runs1 = accRuns,
						Runs2 = plaRuns,
						Balls = accBalls + plaBalls,
						Batter1 = batter[accum],
						Batter2 = batter[player],
					});
				
					// Advances past every name already in batting, so a batter never appears in
					// two slots.
					next++;
					while (batting.Contains(InningStatistics[i].BattingOrder[next])) {
						next++;
					}

					// Stops once next reaches the last index of BattingOrder, for example 10 for
					// an eleven-name order.
					if (next >= InningStatistics[i].BattingOrder.Count - 1) { break; }

					batter[accum] = InningStatistics[i].BattingOrder[next];
					runs[accum] = InningStatistics[i].Batsman[batter[accum]].Runs;
					balls[accum] = InningStatistics[i].Batsman[batter[accum]].Balls;
					sr[accum] = (balls[accum] > 0 ? (float)runs[accum] / (float)balls[accum] : 0f);
					timing[accum] = PlayerDescriptionManager.Instance.List[batter[accum]].Timing / 100f;

					// The remaining batter stays in with the runs and balls left after this
					// credit, and those feed the next partnership.
					runs[player] -= plaRuns;
					balls[player] -= plaBalls;
					batting.Add(batter[accum]);
				}
			} catch (Exception) { }
		}

		/// <summary>
		/// Simulates Test innings i (0 to 3), with t1 as the side compared against team names
		/// stored in inningStatistics. It totals earlier innings per side to get a lead-based
		/// advantage and, in innings 3, a target. It then models runs, wickets and overs, fits them
		/// to the overs left, handles chases and enforced declarations, and splits out extras.
		/// </summary>
		public Dictionary<string, int> CalculateTestScores(int i, string t1, string t2) {
			// Allows 90 per day. oversConversion scales totals for shorter matches: 2 days 0.66, 3
			// days 0.8, 4 days 0.93, any other value 1.
			float maxBallsPossible = (90 * MaxDays);
			float oversConversion = 1f;
			switch (MaxDays) {
				case 2: { oversConversion = 0.66f; break; }
				case 3: { oversConversion = 0.8f; break; }
				case 4: { oversConversion = 0.93f; break; }
			}
			
			float ballsLeft = maxBallsPossible;
			float advantage = 0f;
			float required = -1f;

			string winningTeam = null;

			string firstTeam = inningStatistics[0].Team1;
			string secondTeam = inningStatistics[0].Team2;
			float firstTeamRuns = 0;
			float secondTeamRuns = 0;
			int firstTeamInnings = 0;
			int secondTeamInnings = 0;

			// Innings 0 and 1 belong to Team1 and Team2 of innings 0. Innings 2 and 3 are credited
			// by matching their Team1 to firstTeam. The current innings' runs are included, while
			// the innings counters count only innings before i.
			if (i >= 0) {
				firstTeamRuns += inningStatistics[0].Runs;
				if (i > 0) { firstTeamInnings++; }
			}

			if (i >= 1) {
				secondTeamRuns += inningStatistics[1].Runs;
				if (i > 1) { secondTeamInnings++; } 
			}

			if (i >= 2) {
				if (inningStatistics[2].Team1.CompareTo(firstTeam) == 0) {
					firstTeamRuns += inningStatistics[2].Runs;
					if (i > 2) { firstTeamInnings++; }
				} else {
					secondTeamRuns += inningStatistics[2].Runs;
					if (i > 2) { secondTeamInnings++; }
				}
			}

			if (i >= 3) {
				if (inningStatistics[3].Team1.CompareTo(firstTeam) == 0) {
					firstTeamRuns += inningStatistics[3].Runs;
					if (i > 3) { firstTeamInnings++; }
				} else {
					secondTeamRuns += inningStatistics[3].Runs;
					if (i > 3) { secondTeamInnings++; }
				}
			}

			// Applies only when both sides have runs. The lead relative to the trailing side is
			// capped at 1 and scaled by 0.1. Example: 300 against 250 gives 50/250*0.1 = 0.02, and
			// this becomes -0.02 when t1 is the trailing side.
			if (firstTeamRuns > 0 && secondTeamRuns > 0) {
				if (firstTeamRuns > secondTeamRuns) {
					advantage = Math.Min(1, (firstTeamRuns - secondTeamRuns) / secondTeamRuns) * 0.1f;
					if (t1 != firstTeam) { advantage *= -1; }
				} else {
					advantage = Math.Min(1, (secondTeamRuns - firstTeamRuns) / firstTeamRuns) * 0.1f;
					if (t1 != secondTeam) { advantage *= -1; }
				}
			}

			// In innings 3 a t1 that is not firstTeam either already leads, which sets
			// winningTeam, or must reach the deficit plus one. Example: 600 against 450 gives
			// required 151. Otherwise required stays -1, which turns off the chase branches below.
			if (i >= 3) {
				if (t1 != firstTeam && secondTeamRuns > firstTeamRuns) {
					winningTeam = t1;
				} else if (t1 != firstTeam) {
					required = (firstTeamRuns - secondTeamRuns) + 1;
				}
			}

			float battingStrength = TeamManager.Instance.GetBattingTeamStrength(battingTeam);
			float bowlingStrength = TeamManager.Instance.GetBowlingTeamStrength(bowlingTeam);
			float bowlingSpinStrength = TeamManager.Instance.GetBowlingTeamSpinStrength(bowlingTeam);
			float bowlingPaceStrength = TeamManager.Instance.GetBowlingTeamPaceStrength(bowlingTeam);
			float battingSpinStrength = TeamManager.Instance.GetBattingTeamSpinStrength(battingTeam);
			float battingPaceStrength = TeamManager.Instance.GetBattingTeamPaceStrength(battingTeam);

			// Spin, and the mean of Seam and Swing, multiply bowling strengths and divide batting
			// strengths, so pitch values above 1 favour the bowlers.
			bowlingSpinStrength *= Pitch.Instance(this).Description.Spin;
			bowlingPaceStrength *= (Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2f;
			battingSpinStrength /= Pitch.Instance(this).Description.Spin;
			battingPaceStrength /= (Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2f;

			// Math.Min caps the pace-edge bonus at 0.2 but sets no lower bound. Example: batting
			// pace 1.2 against bowling pace 0.9 gives +0.06 and -0.06.
			battingStrength += 0.2f * Math.Min(1, battingPaceStrength - bowlingPaceStrength);
			bowlingStrength += 0.2f * Math.Min(1, bowlingPaceStrength - battingPaceStrength);

			battingStrength *= (1 + advantage);
			bowlingStrength *= (1 - advantage);

			// randomMax is the strength gap. Factors of the form 1 - randomMax + rand*2*randomMax
			// are centred on 1 with that spread, and randomLimit is a quarter of the gap.
			float randomness = battingStrength / bowlingStrength;
			float randomMax = battingStrength - bowlingStrength;
			float randomLimit = (randomMax * 0.25f);
			float oversSinceStart = (ballsLeft - maxBallsPossible) / 90f;

			// Pitch traits are mapped so that 0.8 becomes 0 and 1.2 becomes 1. bounceyness
			// averages bounce with seam and spin terms, each weighted by 0.5 plus the bowlers'
			// edge, then randomises the result and lowers it by 0.125. Higher values cut runs and
			// add wickets below.
			float seamyness = ((((Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2f) - 0.8f) / 0.4f);
			float spinniness = (((Pitch.Instance(this).Description.Spin - 0.8f) / 0.4f));
			float bounceyness = (((Pitch.Instance(this).Description.Bounce - 0.8f) / 0.4f));
			bounceyness += ((((((Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2f) - 0.8f) / 0.4f)) * (0.5f + Math.Max(0, bowlingPaceStrength - battingPaceStrength)));
			bounceyness += ((((Pitch.Instance(this).Description.Spin - 0.8f) / 0.4f)) * (0.5f + Math.Max(0, bowlingSpinStrength - battingSpinStrength)));
			bounceyness /= 3f;
			bounceyness *= 1f - randomMax + ((float)r.NextDouble() * randomMax * 2);
			bounceyness -= 0.125f;

			if (Pitch.Instance(this).Description.Deteriorate > 0) {
				bounceyness += Pitch.Instance(this).Description.Deteriorate * oversSinceStart;
			} else {
				bounceyness -= 0.025f/2f * oversSinceStart;
			}

			// boundaryBonus is 0 with both radii at 59 and grows by 1/27 per unit, with width
			// weighted 0.6 and height 0.4, then halved. Example: width 86 and height 59 give 0.6/2
			// = 0.3.
			float boundaryWidth = Field.Instance(this).BoundaryRadiusW / (2 * PitchDescriptionManager.SIZE_RATIO);
			float boundaryHeight = Field.Instance(this).BoundaryRadiusH / (2 * PitchDescriptionManager.SIZE_RATIO);

			float boundaryWeightW = 0.6f;
			float boundaryWeightH = 1f - boundaryWeightW;
			float boundaryBonus = ((((boundaryWidth - 59) * boundaryWeightW) / 27) + (((boundaryHeight - 59) * boundaryWeightH) / 27)) / 2f;
			boundaryBonus *= 1f - randomMax + ((float)r.NextDouble() * randomMax * 2);

			int avRuns = -1;
			int avWickets = -1;

			// Example: equal strengths of 1, bounceyness 0 and five days give 300 runs.
			avRuns = (int)(300 * oversConversion * ((battingStrength * (2f - bowlingStrength)) / bowlingStrength) * (1 - bounceyness));

			// In the first two innings, a base under 500*oversConversion assumes all out. Then
			// batting weakness and bowling strength are added, capped at 10.
			if (i > 1) {
				avWickets = (int)Math.Ceiling(4f * (1 + bounceyness));
			} else {
				avWickets = (avRuns < (500 * oversConversion) ? 10 : (int)Math.Ceiling(4f * (1 + bounceyness)));
			}
			avWickets = (int)Math.Min(10, avWickets + ((10 - battingStrength * 10) + (bowlingStrength * 10)) / 4f * (1f + bounceyness));

			bool keepDrawing = false;

			int totalRuns = (int)(avRuns * randomness * (1 - bounceyness * 0.25f) * (1 - boundaryBonus * 0.05f) * (1f - randomMax + ((float)r.NextDouble() * randomMax * 2)));
			// An oversized total is redrawn between 500 and 600 (times oversConversion, reduced by
			// bounceyness). keepDrawing marks it so that wickets are handed back later.
			if (totalRuns > (550 * oversConversion)) {
				keepDrawing = true;
				totalRuns = (int)((500f * oversConversion) + ((100 * oversConversion) * (float)r.NextDouble() * (1 - bounceyness * 0.25f)));
			}
			// The ratio avRuns/totalRuns is floored at 1, so a low total raises wickets and a high
			// one never lowers them.
			int totalWickets = (int)Math.Min(10, Math.Ceiling((float)(avWickets * Math.Max(1, (float)avRuns / (float)totalRuns) * (1f - randomLimit + (float)r.NextDouble() * randomLimit * 2))));
			// Sets a floor of battingStrength*21*oversConversion runs per wicket. Example:
			// strength 1 over five days means below 21 per wicket the total is rebuilt near 210.
			if ((float)totalRuns / (float)totalWickets < battingStrength * 21 * oversConversion) {
				totalRuns = (int)((battingStrength * 21 * oversConversion) * 10 * (1f - randomLimit + ((float)r.NextDouble() * 2 * randomLimit))  + ((float)r.NextDouble() * bounceyness));
			}
			// Ranges from -0.0625 at 0 wickets to 0.0625 at 10 wickets. It is applied at 218, so
			// collapses shrink and low-wicket totals grow by up to that fraction.
			float toRemove = (float)(totalWickets - 5) / 10f * 0.125f;
			
			bool chased = false;

			// A total past the target is set to the target plus 1 to 3, and wickets are scaled by
			// the share of avRuns this represents.
			if (required > -1 && totalRuns > required) {
				totalRuns = (int)Math.Ceiling(required) + 1 + (r.Next() % 3);
				chased = true;
				totalWickets = (int)((float)(totalWickets * totalRuns) / (float)avRuns);
			}

			int actual = totalRuns;

			if (!chased) {
				totalRuns = (int)((float)totalRuns * (1f - toRemove) + ((float)r.NextDouble() * toRemove * 2f));
			}

			float spinAdv = -1;
			float paceAdv = -1;

			float strengthEdge = battingStrength - bowlingStrength;

			// spinAdv serves as runs per over: a base of 2, raised by advantage (×10 when ahead,
			// ×5 plus a random amount when behind, 0.5 when level) and by the strength gap (×6
			// when batting is stronger, ×3 otherwise). It is then randomised and divided by
			// oversConversion. Example: 300 runs at 3 gives 100 overs.
			spinAdv = 2f + (advantage > 0 ? advantage * 10 : (advantage < 0 ? (advantage * 5) + ((float)r.NextDouble() * battingStrength) : 0.5f)) + (strengthEdge * (strengthEdge < 0 ? 3 : 6)) * (1f - randomLimit + ((float)r.NextDouble() * randomLimit * 2));
			spinAdv /= oversConversion;

			float declareRate = -1;

			float wicketsPerOver = totalRuns / spinAdv;
			float oversToDecl = wicketsPerOver;
			declareRate = totalRuns / oversToDecl;

			int x = totalRuns;
			float y = maxBallsPossible;

			// cutRatio works out to maxBallsPossible/oversToDecl. Example: 500 overs against 450
			// available scales runs and wickets by 0.9.
			if (oversToDecl > maxBallsPossible) {
				float cutRatio = (1f - (oversToDecl - maxBallsPossible) / oversToDecl);
				totalRuns = (int)((float)totalRuns * cutRatio);
				totalWickets = (int)((float)totalWickets * cutRatio);
				oversToDecl = maxBallsPossible;
			}

			// Clamps the rate into the band from 2 to 4 plus the strength gap, with a random
			// spread at each edge.
			declareRate = totalRuns / oversToDecl;

			if (declareRate > (4 + battingStrength - bowlingStrength)) {
				declareRate = (4 + battingStrength - bowlingStrength) * (1f - randomLimit + (float)r.NextDouble() * randomLimit * 2 + (float)r.NextDouble() * bounceyness);
			}
			if (declareRate < (2 + battingStrength - bowlingStrength)) {
				declareRate = (2 + battingStrength - bowlingStrength) * (1f - randomLimit + (float)r.NextDouble() * randomLimit * 2 + (float)r.NextDouble() * Math.Max(0, bounceyness));
			}

			if (!chased) {
				totalRuns = (int)(declareRate * oversToDecl);
			}

			// An exact tie with wickets in hand is pushed just past the target.
			if (required > -1 && totalRuns == required && totalWickets < 10) {
				totalRuns = (int)Math.Ceiling(required) + 1 + (r.Next() % 3);
				chased = true;
			}

			// The simulated total is stored temporarily so that the lead totals below include it.
			// The original is restored at 361.
			int teamRuns = inningStatistics[i].Runs;
			inningStatistics[i].Runs = totalRuns;
			bool enforcedDeclaration = false;
			// Only after the first two innings, and only when all out. battingMaxBallsPossible
			// holds the opponent's runs and battingOvers their over count, and both are set only
			// when t1 leads.
			if (i > 1 && totalWickets == 10) {
				float battingTeamBy = -1;
				string team1 = inningStatistics[0].Team1;
				string team2 = inningStatistics[0].Team2;
				float team1Runs = 0;
				float team2Runs = 0;
				float team1Overs = 0;
				float team2Overs = 0;
				int team1Innings = 0;
				int team2Innings = 0;

				if (i >= 0) {
					team1Overs += inningStatistics[0].Over.Count;
					team1Runs += inningStatistics[0].Runs;
					if (i > 0) { team1Innings++; }
				}
				if (i >= 1) {
					team2Overs += inningStatistics[1].Over.Count;
					team2Runs += inningStatistics[1].Runs;
					if (i > 1) { team2Innings++; }
				} 
				if (i >= 2) {
					if (inningStatistics[2].Team1.CompareTo(team1) == 0) {
						team1Overs += inningStatistics[2].Over.Count;
						team1Runs += inningStatistics[2].Runs;
						if (i > 2) { team1Innings++; }
					} else {
						team2Overs += inningStatistics[2].Over.Count;
						team2Runs += inningStatistics[2].Runs;
						if (i > 2) { team2Innings++; }
					}
				}
				if (i >= 3) {
					if (inningStatistics[3].Team1.CompareTo(team1) == 0) {
						team1Overs += inningStatistics[3].Over.Count;
						team1Runs += inningStatistics[3].Runs;
						if (i > 3) { team1Innings++; }
					} else {
						team2Overs += inningStatistics[3].Over.Count;
						team2Runs += inningStatistics[3].Runs;
						if (i > 3) { team2Innings++; }
					}
				}

				float battingMaxBallsPossible = -1;
				float battingOvers = -1;
				if (i == 1) {
					team2Runs += totalRuns;
				}

				if (t1 == team1 && team1Runs > team2Runs) {
					battingTeamBy = team1Runs - team2Runs;
					battingMaxBallsPossible = team2Runs;
					battingOvers = team2Overs;
				} else if (t1 == team2 && team2Runs > team1Runs) {
					battingTeamBy = team2Runs - team1Runs;
					battingMaxBallsPossible = team1Runs;
					battingOvers = team1Overs;
				}

				// The threshold is 85 to 115 percent of the opponent's runs. When the declaration
				// applies, runs become the lead minus the total and overs scale by total/lead.
				// Example: lead 300 and total 200 give 100 runs and two thirds of the overs.
				float battingDecl = battingMaxBallsPossible * (0.85f + (float)r.NextDouble() * 0.3f);

				enforcedDeclaration = (battingMaxBallsPossible > 0 && 
					battingTeamBy > battingDecl && 
					battingTeamBy / maxBallsPossible > (battingMaxBallsPossible / battingOvers));

				if (enforcedDeclaration) {
					float reduceBy = battingTeamBy - totalRuns;
					float perOverR = 1f - reduceBy / battingTeamBy;
					totalRuns = (int)reduceBy;
					oversToDecl *= perOverR;
				}
			}

			// The first three innings are recorded as all out unless declared.
			if (i < 3 && !enforcedDeclaration) {
				totalWickets = 10;
			}

			// && binds tighter than |, so chased or enforcedDeclaration qualifies on its own, and
			// keepDrawing qualifies only when all out. A chase returns 1 to 2 wickets, the other
			// cases 1 to 4.
			if (chased | enforcedDeclaration | keepDrawing && totalWickets == 10) {
				if (chased) {
					totalWickets -= 1 + (r.Next() % 2);
				} else {
					totalWickets -= 1 + (r.Next() % 4);
				}
			} else if (i == 3 && r.NextDouble() < (oversToDecl / 120f)) {
				totalWickets -= 1 + (r.Next() % (int)Math.Ceiling(1f + oversToDecl / 50f));
			}

			// A fourth innings that falls short and finishes before the overs run out is recorded
			// as all out.
			if (i == 3 && !chased && oversToDecl < maxBallsPossible) {
				totalWickets = 10;
			}
			// The subtractions above can go below zero, so the count is clamped at 0.
			totalWickets = Math.Max(0, totalWickets);
			maxBallsPossible -= oversToDecl;
			inningStatistics[i].Runs = teamRuns;

			float extras = -1;
			float wides = 0.5f;
			float noballs = 0.1f;
			float legbyes = 0.25f;
			float byes = 0.15f;
			float variety = 0.0125f;
			// Extras are 3.75 to 6.25 percent of runs, split 50/10/25/15 with each part floored.
			// The total is re-summed so the parts add up. Example: 15 extras become 7+1+3+2 = 13.
			extras = 0.05f - variety + ((float)r.NextDouble() * variety * 2f);

			int totalExtras = (int)Math.Floor((double)(totalRuns * extras));
			int totalWides = (int)Math.Floor((double)(totalExtras * wides));
			int totalNoballs = (int)Math.Floor((double)(totalExtras * noballs));
			int totalLegbyes = (int)Math.Floor((double)(totalExtras * legbyes));
			int totalByes = (int)Math.Floor((double)(totalExtras * byes));

			totalExtras = totalWides + totalNoballs + totalLegbyes + totalByes;

			var scores = new Dictionary<string, int>();
			scores.Add("runs", totalRuns);
			scores.Add("wickets", totalWickets);
			scores.Add("balls", (int)Math.Round(oversToDecl * 6));
			scores.Add("extras", totalExtras);
			scores.Add("wides", totalWides);
			scores.Add("legbyes", totalLegbyes);
			scores.Add("byes", totalByes);
			scores.Add("noballs", totalNoballs);

			return scores;
		}

		/// <summary>
		/// Simulates a limited-overs or short innings. Base runs and wickets depend on mode.
		/// Innings after the first are fitted against innings 0's total, and the balls faced are
		/// derived from how far runs fall short of avRuns.
		/// </summary>
		public Dictionary<string, int> CalculateODIScores(int i, string t1, string t2) {
			float battingStrength = TeamManager.Instance.GetBattingTeamStrength(battingTeam);
			float bowlingStrength = TeamManager.Instance.GetBowlingTeamStrength(bowlingTeam);
			float bowlingSpinStrength = TeamManager.Instance.GetBowlingTeamSpinStrength(bowlingTeam);
			float bowlingPaceStrength = TeamManager.Instance.GetBowlingTeamPaceStrength(bowlingTeam);
			float battingSpinStrength = TeamManager.Instance.GetBattingTeamSpinStrength(battingTeam);
			float battingPaceStrength = TeamManager.Instance.GetBattingTeamPaceStrength(battingTeam);

			// The pace edge is added before the pitch scaling, and randomLimit uses the full gap.
			battingStrength += 0.2f * Math.Min(1, battingPaceStrength - bowlingPaceStrength);
			bowlingStrength += 0.2f * Math.Min(1, bowlingPaceStrength - battingPaceStrength);

			float randomness = battingStrength / bowlingStrength;
			float randomMax = battingStrength - bowlingStrength;
			float randomLimit = (randomMax);

			bowlingSpinStrength *= Pitch.Instance(this).Description.Spin;
			bowlingPaceStrength *= (Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2f;
			battingSpinStrength /= Pitch.Instance(this).Description.Spin;
			battingPaceStrength /= (Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2f;

			float seamyness = ((((Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2f) - 0.8f) / 0.4f);
			float spinniness = (((Pitch.Instance(this).Description.Spin - 0.8f) / 0.4f));
			float bounceyness = (((Pitch.Instance(this).Description.Bounce - 0.8f) / 0.4f));
			bounceyness += ((((((Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2f) - 0.8f) / 0.4f)) * (0.5f + Math.Max(0, bowlingPaceStrength - battingPaceStrength)));
			bounceyness += ((((Pitch.Instance(this).Description.Spin - 0.8f) / 0.4f)) * (0.5f + Math.Max(0, bowlingSpinStrength - battingSpinStrength)));
			bounceyness /= 3f;
			// Lowers bounceyness by 0.5 for Beach and Test, 0.25 for T20 and 0.125 otherwise,
			// before randomising it.
			bounceyness -= (mode == GameMode.Beach || mode == GameMode.Test) ? 0.5f : (mode == GameMode.T20 ? 0.25f : 0.125f);
			bounceyness *= 1f - randomMax + ((float)r.NextDouble() * randomMax * 2);

			float boundaryWidth = Field.Instance(this).BoundaryRadiusW / (2 * PitchDescriptionManager.SIZE_RATIO);
			float boundaryHeight = Field.Instance(this).BoundaryRadiusH / (2 * PitchDescriptionManager.SIZE_RATIO);

			float boundaryWeightW = 0.6f;
			float boundaryWeightH = 1f - boundaryWeightW;
			float boundaryBonus = ((((boundaryWidth - 59) * boundaryWeightW) / 27) + (((boundaryHeight - 59) * boundaryWeightH) / 27)) / 2f;
			boundaryBonus *= 1f - randomMax + ((float)r.NextDouble() * randomMax * 2);

			int avRuns = -1;
			int avWickets = -1;

			// The mode bases are 40, 140 and 250 runs, each cut by bounceyness. They are then
			// scaled by battingStrength raised to bowlingStrength and by 2 - bowlingStrength.
			if (mode == GameMode.Test || mode == GameMode.Beach) {
				avRuns = (int)(40 * (1 - bounceyness));
				avWickets = (int)Math.Ceiling(4f * (1 + bounceyness));
			} else if (mode == GameMode.T20) {
				avRuns = (int)(140 * (1 - bounceyness));
				avWickets = (int)Math.Ceiling(4f * (1 + bounceyness));
			} else if (mode == GameMode.OneDay) {
				avRuns = (int)(250 * (1 - bounceyness));
				avWickets = (int)Math.Ceiling(2f * (1 + bounceyness));
			}
			avRuns = (int)(avRuns * (float)Math.Pow(battingStrength, bowlingStrength) * (2f - bowlingStrength));
			// Each of the two terms is floored at -1 before they are averaged.
			avWickets = (int)Math.Min(10, avWickets + ((Math.Max(-1, 10 - battingStrength*(1 - bounceyness) * 10 * (1f - randomLimit + (float)r.NextDouble() * randomLimit * 2)) + Math.Max(-1, bowlingStrength * (1 + bounceyness) * 10 * (1f - randomLimit + (float)r.NextDouble() * randomLimit * 2))) / 2f) * (1f + bounceyness));

			int totalRuns = (int)(avRuns * randomness * (1 - bounceyness * 0.25f) * (1 - boundaryBonus * 0.05f) * (1f - randomMax + ((float)r.NextDouble() * randomMax * 2)));
			int totalWickets = (int)Math.Min(10, Math.Ceiling((float)(avWickets * ((float)avRuns / (float)totalRuns) * (1f - randomLimit + (float)r.NextDouble() * randomLimit * 2))));
			float toRemove = (float)(totalWickets - 5) / 10f * 0.125f;
			totalRuns = (int)((float)totalRuns * (1f - toRemove) + ((float)r.NextDouble() * toRemove * 2f));

			// A win by more than 3 is trimmed to the target plus 1 to 3, keeping runs per wicket.
			// Example: 200 for 5 is 40 per wicket, so a chase of 160 needs ceil(4) = 4 wickets.
			if (i > 0 && totalRuns > inningStatistics[0].Runs + 3) {
				int chaseRuns = inningStatistics[0].Runs + 1 + (r.Next() % 3);
				var diff = chaseRuns - totalRuns;
				float runsPerWicket = totalRuns / (float)totalWickets;
				int wickets = (int)Math.Ceiling((double)(chaseRuns / runsPerWicket));
				totalRuns = chaseRuns;
				totalWickets = wickets;
			}

			// The winning side hands back 1 to about 3*(1-bounceyness) wickets, clamped at 0.
			if (i > 0 && totalRuns > inningStatistics[0].Runs) {
				totalWickets = Math.Max(0, totalWickets - (1 + (int)(r.Next() % (3f * (1f - bounceyness)))));
			}

			float overs = -1;
			float maxOvers = MaximumOvers;

			// overs holds runs per over. The reported balls come from maxOvers, which shrinks for
			// an all-out innings in proportion to totalRuns/avRuns. Example: 150 against 250 over
			// 50 overs gives 30 overs, or 180 balls.
			if (i == 0) {
				if (totalWickets < 10) {
					overs = (float)totalRuns / (float)MaximumOvers;
				} else {
					maxOvers = (Math.Min(1f, (float)totalRuns / (float)avRuns) * MaximumOvers);
					overs = totalRuns / maxOvers;
				}
			} else {
				// A tie is bumped to a win. A winning chase uses overs scaled by the smaller of
				// the target and the total, and an all-out winner hands wickets back.
				if (totalRuns == inningStatistics[0].Runs) {
					totalRuns += 1 + (r.Next() % 3);
				}
				if (totalRuns <= inningStatistics[0].Runs && totalWickets == 10) {
					overs = (float)totalRuns / (float)MaximumOvers;
				} else if (totalRuns > inningStatistics[0].Runs) {
					maxOvers = (Math.Min(1f, (float)(Math.Min(inningStatistics[0].Runs, totalRuns)) / (float)avRuns) * MaximumOvers);
					overs = totalRuns / maxOvers;
					if (totalWickets == 10) {
						totalWickets -= 1 + (int)(r.Next() % (3f * (1f - bounceyness)));
					}
				}
			}

			float extras = -1;
			float wides = 0.5f;
			float noballs = 0.1f;
			float legbyes = 0.25f;
			float byes = 0.15f;
			// The spread around 5 percent is ±0.005 for Beach and Test, ±0.0125 for T20 and ±0.025
			// for OneDay.
			if (mode == GameMode.Beach || mode == GameMode.Test) {
				float variety = 0.005f;
				extras = 0.05f - variety + (float)r.NextDouble() * variety * 2f;
			} else if (mode == GameMode.T20) {
				float variety = 0.0125f;
				extras = 0.05f - variety + (float)r.NextDouble() * variety * 2f;
			} else if (mode == GameMode.OneDay) {
				float variety = 0.025f;
				extras = 0.05f - variety + (float)r.NextDouble() * variety * 2f;
			}
			
			int totalExtras = (int)Math.Floor((double)(totalRuns * extras));
			int totalWides = (int)Math.Floor((double)(totalExtras * wides));
			int totalNoballs = (int)Math.Floor((double)(totalExtras * noballs));
			int totalLegbyes = (int)Math.Floor((double)(totalExtras * legbyes));
			int totalByes = (int)Math.Floor((double)(totalExtras * byes));

			totalExtras = totalWides + totalNoballs + totalLegbyes + totalByes;

			var scores = new Dictionary<string, int>();
			scores.Add("runs", totalRuns);
			scores.Add("wickets", totalWickets);
			// Balls come from maxOvers, which stays MaximumOvers unless it was shrunk above.
			scores.Add("balls", (int)Math.Round(maxOvers * 6));
			scores.Add("extras", totalExtras);
			scores.Add("wides", totalWides);
			scores.Add("legbyes", totalLegbyes);
			scores.Add("byes", totalByes);
			scores.Add("noballs", totalNoballs);

			return scores;
		}
	}
}
