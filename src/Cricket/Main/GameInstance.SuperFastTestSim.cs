/*
 * Simulates a whole Test match statistically, one innings per pass, without playing individual
 * balls. Each pass derives a total, a wicket count and the overs used from team strengths, the
 * pitch, the ground size and the match situation, then builds a scorecard around them. Runs and
 * balls are shared first among batters and then among bowlers by repeated weighted random draws,
 * after which dismissals, extras, maidens, overs and fall-of-wicket scores are written into that
 * innings' InningStatistics entry. The inningStatistics array, the battingTeam and bowlingTeam
 * fields and a 450-over budget link the passes, because each innings reads earlier entries for the
 * match state and uses up overs. Sides swap after each innings unless a follow-on is detected, and
 * the method returns early once the fourth-innings side already leads or the overs run out.
 */
using System;
using System.Collections.Generic;
using Cricket.Resources.Maths;
using Cricket.Main.GameObject;
using Random = Cricket.Resources.Maths.Random;

namespace Cricket.Main {
    public partial class GameInstance {
        /// <summary>
        /// t1 is the side about to bat and t2 the side about to bowl at the top of every pass. The
        /// method fills inningStatistics entries 0 to 3 in order and returns early, leaving the
        /// current entry null, once the match is decided.
        /// </summary>
        private void SuperFastTestSim(int simIdx, String t1, String t2) {
            // Overs budget for the whole match, 450 being five times 90. Each innings subtracts
            // the overs it used, and startingOvers keeps the original so that the overs already
            // used can be derived.
            float max = 450;
            float startingOvers=max;
            MersenneTwister random = Random.Rand;
#region DecideWinner
            // Each pass simulates one innings. Entries already present are reused and overwritten,
            // while missing ones are created and flagged as simulated.
            for (int inningIdx = 0; inningIdx < 4; inningIdx++) {
                if (inningStatistics[inningIdx] == null) {
                    inningStatistics[inningIdx] = new InningStatistics(this);
                    inningStatistics[inningIdx].Simulated = true;
                }
                // battingTeam and bowlingTeam are instance fields read by every strength lookup
                // and scorecard step below, so they are set before anything else in the pass.
                this.battingTeam = t1;
                this.bowlingTeam = t2;
                inningStatistics[inningIdx].Team1 = t1;
                inningStatistics[inningIdx].Team2 = t2;


                // fixedTarget stays at -1 except in the fourth innings, where it becomes the runs
                // the batting side needs; later steps test it with > -1.
                float homeFactor = 0f;
                float fixedTarget = -1f;
                string winner = null;
                // The side named Team1 in entry 0 counts as the side that batted first. Entries 2
                // and 3 are credited to it or to its opponent by comparing their Team1.
                String startingTeam = inningStatistics[0].Team1;
                String followOnTeam = inningStatistics[0].Team2;
                float startingTeamRuns = 0;
                float followOnTeamRuns = 0;
                int startingIndex = 0;
                int followOnIndex = 0;
                // Sums, per side, the Runs stored in entries 0 up to inningIdx. This includes the
                // current entry as it stood before this pass overwrites it.
                if (inningIdx >= 0) {
                    startingTeamRuns += inningStatistics[0].Runs;
                    if (inningIdx > 0)
                        startingIndex++;
                }
                if (inningIdx >= 1) {
                    followOnTeamRuns += inningStatistics[1].Runs;
                    if (inningIdx > 1)
                        followOnIndex++;
                }
                if (inningIdx >= 2) {
                    if (inningStatistics[2].Team1.CompareTo(startingTeam) == 0) {
                        startingTeamRuns += inningStatistics[2].Runs;
                        if (inningIdx > 2)
                            startingIndex++;
                    } else {
                        followOnTeamRuns += inningStatistics[2].Runs;
                        if (inningIdx > 2)
                            followOnIndex++;
                    }
                }
                if (inningIdx >= 3) {
                    if (inningStatistics[3].Team1.CompareTo(startingTeam) == 0) {
                        startingTeamRuns += inningStatistics[3].Runs;
                        if (inningIdx > 3)
                            startingIndex++;
                    } else {
                        followOnTeamRuns += inningStatistics[3].Runs;
                        if (inningIdx > 3)
                            followOnIndex++;
                    }
                }
                // homeFactor only moves once both sides have runs. It is the leader's margin over
                // the trailing total, capped at 1 and scaled by 0.1, and it is positive when t1
                // leads and negative when t1 trails. Example: 300 against 200 gives min(1,
                // 100/200) * 0.1 = 0.05; equal totals give 0.
                if (startingTeamRuns > 0 && followOnTeamRuns > 0) {
                    if (startingTeamRuns > followOnTeamRuns) {
                        homeFactor = (float)Math.Min(1, (startingTeamRuns - followOnTeamRuns) / followOnTeamRuns) * 0.1f;
                        if (t1 != startingTeam) {
                            homeFactor *= -1;
                        }
                    } else {
                        homeFactor = (float)Math.Min(1, (followOnTeamRuns - startingTeamRuns) / startingTeamRuns) * 0.1f;
                        if (t1 != followOnTeam) {
                            homeFactor *= -1;
                        }
                    }
                }
                // In the fourth innings, if the batting side (the side that batted second, or the
                // side that enforced the follow-on) already leads, the match ends with no play.
                // Otherwise that side chases a target of the deficit plus one.
                if (inningIdx >= 3) {
                    float lead = t1 != startingTeam ? followOnTeamRuns - startingTeamRuns : startingTeamRuns - followOnTeamRuns;
                    if (lead > 0) {
                        winner = t1;
                    } else {
                        fixedTarget = 1 - lead;
                    }
                }
                // Returning here ends the whole match, not just this innings. It happens when a
                // fourth-innings side already leads or about one over or less is left, and the
                // current entry is set to null first.
                if (winner != null || max <= 1) {
                    inningStatistics[inningIdx] = null;
                    return;
                }

                //now simulate the innings

                // figure out strengths
                float battingStrength = TeamManager.Instance.GetBattingTeamStrength(battingTeam);
                float bowlingStrength = TeamManager.Instance.GetBowlingTeamStrength(bowlingTeam);
                float spinBowlingStrength = TeamManager.Instance.GetBowlingTeamSpinStrength(bowlingTeam);
                float paceBowlingStrength = TeamManager.Instance.GetBowlingTeamPaceStrength(bowlingTeam);
                float spinBattingStrength = TeamManager.Instance.GetBattingTeamSpinStrength(battingTeam);
                float paceBattingStrength = TeamManager.Instance.GetBattingTeamPaceStrength(battingTeam);

                // Bowling strengths are multiplied by the pitch's spin value and by the mean of
                // its seam and swing values, and batting strengths are divided by the same values.
                // A pitch value above 1 therefore widens the bowlers' edge in that discipline.
                spinBowlingStrength *= Pitch.Instance(this).Description.Spin;
                paceBowlingStrength *= (Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2;
                spinBattingStrength /= Pitch.Instance(this).Description.Spin;
                paceBattingStrength /= (Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2;

                // Only the pace gap feeds the overall strengths. Each side gains up to 0.2 from
                // its own advantage, capped at 1 before scaling, and loses without a floor when
                // behind. The spin gap is used later for pitch drain and run sharing.
                battingStrength += 0.2f * Math.Min(1, paceBattingStrength - paceBowlingStrength);
                bowlingStrength += 0.2f * Math.Min(1, paceBowlingStrength - paceBattingStrength);

                // A positive homeFactor lifts batting and lowers bowling by the same fraction. For
                // example, 0.05 turns strengths of 1.0 and 1.0 into 1.05 and 0.95.
                battingStrength *= 1 + homeFactor;
                bowlingStrength *= 1 - homeFactor;

                // deviation is the raw strength gap. It sets the width of most random factors
                // below, written as 1 - d + rand * 2d, which spread evenly between 1 - d and 1 +
                // d; chanceFactor is a quarter of that width.
                float ratio = battingStrength / bowlingStrength;
                float deviation = battingStrength - bowlingStrength;
                float chanceFactor = deviation * 0.25f;

                // Overs already used in the match, in units of 90. For example, 180 overs used
                // gives 2; this grows the pitch deterioration term.
                float oversUsed = (startingOvers - max) / 90f;

                // pitch conditions
                float seamPitch = (((Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2) - 0.8f) / 0.4f;
                // spinPitch, like seamPitch above, maps a pitch reading of 0.8 to 0 and 1.2 to 1,
                // so a value of 1.0 gives 0.5. Both are reused when sharing runs among batters and
                // charging runs to bowlers.
                float spinPitch = (Pitch.Instance(this).Description.Spin - 0.8f) / 0.4f;
                // drainIt lowers the expected total. It averages the bounce term with seam and
                // spin terms, each weighted by 0.5 plus any bowling edge in that discipline, and
                // is randomised by deviation and shifted down by 0.125. It then grows by
                // deterioration times overs used or, on a pitch that does not deteriorate, shrinks
                // by 0.0125 per 90 overs used.
                float drainIt = (Pitch.Instance(this).Description.Bounce - 0.8f) / 0.4f;
                drainIt += (((Pitch.Instance(this).Description.Seam + Pitch.Instance(this).Description.Swing) / 2) - 0.8f) / 0.4f * (0.5f + Math.Max(0, paceBowlingStrength - paceBattingStrength));
                drainIt += (Pitch.Instance(this).Description.Spin - 0.8f) / 0.4f * (0.5f + Math.Max(0, spinBowlingStrength - spinBattingStrength));
                drainIt /= 3;
                drainIt *= 1 - deviation + ((float)random.NextDouble() * deviation * 2);
                drainIt -= 0.125f;
                if (Pitch.Instance(this).Description.Deteriorate > 0f) {
                    drainIt += (Pitch.Instance(this).Description.Deteriorate) * oversUsed;
                } else {
                    drainIt -= 0.0125f * oversUsed;
                }

                // Boundary sizes are divided by twice the pitch size ratio. ovalnessFactor is 0
                // when both sizes are 59 and 0.5 when both are 86, with the width weighted 0.6 and
                // the height 0.4. A larger factor later cuts the total by 5% of its value.
                float avgBoundaryRadius = Field.Instance(this).BoundaryRadiusW / (2 * PitchDescriptionManager.SIZE_RATIO);
                float widthBoundary = Field.Instance(this).BoundaryRadiusH / (2 * PitchDescriptionManager.SIZE_RATIO);
                float widthBoundaryFactor = 0.6f;
                float heightBoundaryFactor = 1 - widthBoundaryFactor;
                float ovalnessFactor = ((avgBoundaryRadius - 59) * widthBoundaryFactor / 27 + (widthBoundary - 59) * heightBoundaryFactor / 27) / 2;
                ovalnessFactor *= 1 - deviation + ((float)random.NextDouble() * deviation * 2);

                //runs prediction, Pure intrinsic
                int expectedRuns = -1;
                int expectedOut = -1;
                // Baseline total before randomness. With batting and bowling strength both 1 and
                // no drain it is 300 * 1 * 1 / 1 = 300, and a drain of 0.2 takes it to 240.
                expectedRuns = (int)((300 * (battingStrength * (2 - bowlingStrength)) / (1 + battingStrength - bowlingStrength)) * (1 - drainIt));
                // expectedOut starts at 10 in the first two innings unless a total of 500 or more
                // is expected; otherwise it starts at ceil(4 * (1 + drain)). The bowling edge and
                // drain then add to it, capped at 10. Example with both strengths 1 and no drain
                // in the third innings: 4 + 10/4 = 6.5, stored as 6.
                if (inningIdx > 1)
                    expectedOut = (int)Math.Ceiling(4 * (1 + drainIt));
                else {
                    expectedOut = expectedRuns < 500 ? 10 : (int)Math.Ceiling(4 * (1 + drainIt));
                }
                expectedOut = (int)Math.Min(10, expectedOut + (10 - (battingStrength * 10) + (bowlingStrength * 10)) / 4 * (1 + drainIt));

                bool difficult = false;
                // The actual total scales the baseline by the strength ratio, drain, ground size
                // and a deviation-wide random factor. Anything above 550 is replaced by a random
                // 500 to 600, narrowed by drain, and marked difficult, which later stops a
                // ten-wicket count from standing.
                int runs = (int)(expectedRuns * ratio * (1 - drainIt * 0.25f) * (1 - ovalnessFactor * 0.05f) * (1 - deviation + ((float)random.NextDouble() * deviation * 2)));
                if (runs > 550) {
                    difficult = true;
                    runs = (int)(500 + 100 * ((float)random.NextDouble()) * (1 - drainIt * 0.25f));
                }
                // Wickets grow when the total falls short of the baseline. For example,
                // expectedOut 6 with a baseline of 300 and an actual 200 gives 6 * 1.5 = 9 before
                // the chance factor, capped at 10.
                int wickets = (int)Math.Min(10, Math.Ceiling(expectedOut * Math.Max(1, (float)expectedRuns / (float)runs) * (1 - chanceFactor + ((float)random.NextDouble() * chanceFactor * 2))));
                // A total that averages less than 21 times batting strength per wicket is rebuilt
                // as ten such averages with chance noise, so strength 1 gives about 210. The added
                // rand * drain term is below one run.
                if ((float)runs / (float)wickets < battingStrength * 21) {
                    runs = (int)(battingStrength * 21 * 10 * (1 - chanceFactor + ((float)random.NextDouble() * 2 * chanceFactor)) +
                        ((float)random.NextDouble() * drainIt));
                }
                // wicketsFactor runs from -0.0625 with no wickets to +0.0625 with ten. An all-out
                // side therefore loses about 6% of its runs outside a chase, while a side with few
                // wickets gains a little.
                float wicketsFactor = (wickets - 5) / 10.0f * 0.125f;

                // In a chase, a total past the target is cut to ceil(target) + 1 plus 0 to 2 more
                // runs. Wickets are scaled by the share of the baseline actually scored, so the
                // chasing side finishes just past the target.
                bool targetBowled = false;
                if (fixedTarget > -1f && runs > fixedTarget) {
                    runs = (int)Math.Ceiling(fixedTarget) + 1 + (random.Next() % 3);
                    targetBowled = true;
                    wickets = (int)((wickets * runs) / (float)expectedRuns);
                }
                int bakedRuns = runs;
                if (!targetBowled) {
                    runs = (int)(runs * (1 - wicketsFactor) + (float)random.NextDouble() * wicketsFactor * 2);
                }

                float[] distributedRuns;
                float avgRunPerPlayer = -1;
                float accelerateFactor = -1;
                float theStrength = battingStrength - bowlingStrength;

                // accelerateFactor is the innings' run rate in runs per over. It is 2, plus a home
                // term, plus the strength gap times 6 when batting is stronger or times 3 when
                // weaker, with chance noise. The home term is homeFactor * 10 when positive,
                // homeFactor * 5 plus a random share of batting strength when negative, and 0.5
                // when zero, so equal strengths and no home factor give 2.5.
                accelerateFactor = 2 + ((homeFactor > 0 ? homeFactor * 10 : homeFactor < 0 ? (homeFactor * 5) + ((float)random.NextDouble() * battingStrength) : 0.5f)) +
                    (theStrength) * ((theStrength < 0) ? 3 : 6) * (1 - chanceFactor + ((float)random.NextDouble() * chanceFactor * 2));
                avgRunPerPlayer = -1;
                // Dividing runs by that rate gives the overs the innings lasts, kept in
                // avgErucial; for example, 250 runs at 2.5 an over last 100 overs. avgRunPerPlayer
                // here comes back as the rate itself.
                float avgRunRate = runs / accelerateFactor;
                avgRunPerPlayer = runs / avgRunRate;
                float avgErucial = avgRunRate;
                float overReq = max;
                // An innings may not use more overs than the match has left, so runs and wickets
                // are scaled by the share of the needed overs still available. For example, 150
                // overs needed with 100 left keeps 1 - 50/150 = two thirds, so 450 runs become
                // 300.
                if (avgErucial > overReq) {
                    float extra = (1-((avgErucial - overReq)/avgErucial));
                    runs = (int)(runs * extra);
                    wickets = (int)(wickets * extra);
                    avgErucial = overReq;
                }
                avgRunPerPlayer = runs / avgErucial;

                
                // The run rate is kept near the band 2 to 4 runs an over, moved by the strength
                // gap, and outside a chase the total is rebuilt from it.
                if (avgRunPerPlayer > 4 + battingStrength - bowlingStrength) {
                    avgRunPerPlayer = (4 + battingStrength - bowlingStrength) * (1 - chanceFactor + ((float)random.NextDouble() * chanceFactor * 2) + ((float)random.NextDouble() * drainIt));
                }
                if (avgRunPerPlayer < 2 + battingStrength - bowlingStrength) {
                    avgRunPerPlayer = (2 + battingStrength - bowlingStrength) * (1 - chanceFactor + ((float)random.NextDouble() * chanceFactor * 2) + ((float)random.NextDouble() * Math.Max(0, drainIt)));
                }
                // Outside a chase the total is rebuilt as run rate times overs, so the band
                // applied above changes the runs directly. In a chase the target-based total is
                // kept.
                if (!targetBowled) {
                    runs = (int)(avgRunPerPlayer * avgErucial);
                }
                // If the total lands exactly on the target with wickets in hand, it is moved past
                // it by 1 to 3 runs and flagged as a completed chase.
                if (fixedTarget > -1f && runs == fixedTarget && wickets < 10) {
                    runs = (int)Math.Ceiling(fixedTarget) + 1 + (random.Next() % 3);
                    targetBowled = true;
                }


                // Runs are stored now because the check below and the next passes read this
                // entry's Runs.
                inningStatistics[inningIdx].Runs = runs;

                bool followedOn = false;
                // Runs only in the third and fourth innings when the simulated wickets reached 10.
                // It totals each side's stored runs and overs, the overs coming from Over.Count,
                // which the bowling section of earlier passes fills. This entry's Runs, as just
                // set, is included.
                if (inningIdx > 1 && wickets == 10) {
                    float defTarget = -1f;
                    String startingTeamA_ = inningStatistics[0].Team1;
                    String followOnTeamA_ = inningStatistics[0].Team2;
                    float startingTeamRunsA_ = 0;
                    float followOnTeamRunsA_ = 0;
                    float startingTeamOversA_ = 0;
                    float followOnTeamOversA_ = 0;
                    int startingIndexA_ = 0;
                    int followOnIndexA_ = 0;
                    if (inningIdx >= 0) {
                        startingTeamOversA_ += inningStatistics[0].Over.Count;
                        startingTeamRunsA_ += inningStatistics[0].Runs;
                        if (inningIdx > 0)
                            startingIndexA_++;
                    }
                    if (inningIdx >= 1) {
                        followOnTeamOversA_ += inningStatistics[1].Over.Count;
                        followOnTeamRunsA_ += inningStatistics[1].Runs;
                        if (inningIdx > 1)
                            followOnIndexA_++;
                    }
                    if (inningIdx >= 2) {
                        if (inningStatistics[2].Team1.CompareTo(startingTeamA_) == 0) {
                            startingTeamOversA_ += inningStatistics[2].Over.Count;
                            startingTeamRunsA_ += inningStatistics[2].Runs;
                            if (inningIdx > 2)
                                startingIndexA_++;
                        } else {
                            followOnTeamOversA_ += inningStatistics[2].Over.Count;
                            followOnTeamRunsA_ += inningStatistics[2].Runs;
                            if (inningIdx > 2)
                                followOnIndexA_++;
                        }
                    }
                    if (inningIdx >= 3) {
                        if (inningStatistics[3].Team1.CompareTo(startingTeamA_) == 0) {
                            startingTeamOversA_ += inningStatistics[3].Over.Count;
                            startingTeamRunsA_ += inningStatistics[3].Runs;
                            if (inningIdx > 3)
                                startingIndexA_++;
                        } else {
                            followOnTeamOversA_ += inningStatistics[3].Over.Count;
                            followOnTeamRunsA_ += inningStatistics[3].Runs;
                            if (inningIdx > 3)
                                followOnIndexA_++;
                        }
                    }
                    float startingTeamRunsRate = -1;
                    float followOnTeamRunsRate = -1;
                    if (inningIdx == 1) {
                        followOnTeamRunsA_ += runs;
                    }
                    // Only when the batting side leads overall: defTarget is its lead,
                    // startingTeamRunsRate holds the opponent's total runs and
                    // followOnTeamRunsRate holds the opponent's total overs.
                    if (t1 == startingTeamA_ && startingTeamRunsA_ > followOnTeamRunsA_) {
                        defTarget = startingTeamRunsA_ - followOnTeamRunsA_;
                        startingTeamRunsRate = followOnTeamRunsA_;
                        followOnTeamRunsRate = followOnTeamOversA_;
                    } else if (t1 == followOnTeamA_ && followOnTeamRunsA_ > startingTeamRunsA_) {
                        defTarget = followOnTeamRunsA_ - startingTeamRunsA_;
                        startingTeamRunsRate = startingTeamRunsA_;
                        followOnTeamRunsRate = startingTeamOversA_;
                    }

                    // followedOn requires the lead to exceed a random 85% to 115% of the
                    // opponent's runs, and the lead per remaining over to exceed the opponent's
                    // runs per over.
                    float avgRw = startingTeamRunsRate * (0.85f + ((float)random.NextDouble() * 0.3f));

                    followedOn = startingTeamRunsRate > 0 && defTarget > avgRw && defTarget / max > startingTeamRunsRate / followOnTeamRunsRate;

                    // When followedOn, this entry's runs become the lead minus the simulated runs,
                    // and the innings' overs are scaled by simulated runs over the lead. For
                    // example, a lead of 200 with 150 simulated gives 50 runs and 75% of the
                    // overs.
                    if (followedOn) {
                        float NewStartingTeamRuns = defTarget - runs;
                        float defRunsFactor = 1 - NewStartingTeamRuns / defTarget;
                        runs = (int)NewStartingTeamRuns;
                        avgErucial *= defRunsFactor;
                        inningStatistics[inningIdx].Runs = runs;
                    }

                }
                // The first three innings are all out unless the check above set followedOn; the
                // fourth innings keeps its simulated count.
                if (inningIdx < 3 && !followedOn) {
                    wickets = 10;
                }



                // A completed chase, a followedOn innings or a difficult total with ten wickets
                // keeps 1 or 2 wickets in hand for a chase, or 1 to 4 otherwise. In other fourth
                // innings, with probability overs / 120, between 1 and ceil(1 + overs / 50)
                // wickets are removed; 100 overs gives an 83% chance of removing 1 to 3.
                if ((targetBowled || followedOn || difficult) && wickets == 10) {
                    if (targetBowled) {
                        wickets -= 1 + (random.Next() % 2);
                    } else {
                        wickets -= 1 + (random.Next() % 4);

                    }
                } else if (inningIdx == 3 && random.NextDouble() < avgErucial / 120) {
                    wickets -= 1 + (random.Next() % ((int)Math.Ceiling(1f + avgErucial / 50f)));
                }
                // Outside a won chase, using fewer overs than remain means the fourth innings was bowled out.
                if (inningIdx == 3 && !targetBowled && avgErucial < max) {
                    wickets = 10;
                }
                // Wickets are clamped at 0, and the overs used come off the match budget before
                // the next innings reads it.
                wickets = Math.Max(0, wickets);
                max -= avgErucial;
                inningStatistics[inningIdx].Wickets = wickets;
                //Extras Calculation
                float extraBallsPercent = -1;
                float widesPercent = 0.1f;
                float nbPercent = 0.5f;
                float lbPercent = 0.25f;
                float byesPercent = 0.15f;
                float extraBallsRandomness = 0.0125f;
                // min percent = 5 - 1.25;
                // max percent = 5 + 1.25;

                extraBallsPercent = 0.05f - extraBallsRandomness + (((float)random.NextDouble()) * extraBallsRandomness * 2);
                // Extras are split 10/50/25/15 among the wides, nb, lb and byes counts, each
                // floored, and extraBalls is recomputed as their sum so the parts always add up.
                // Example: 300 runs at 5% gives 15, split 1, 7, 3 and 2, so 13 extras.
                int extraBalls = (int)Math.Floor(runs * extraBallsPercent);

                int wides = (int)Math.Floor(extraBalls * widesPercent);
                int nb = (int)Math.Floor(extraBalls * nbPercent);
                int lb = (int)Math.Floor(extraBalls * lbPercent);
                int byes = (int)Math.Floor(extraBalls * byesPercent);
                extraBalls = wides + nb + lb + byes;

                // normalRuns keeps the full total including extras. runs then becomes the batters'
                // share, which the loop below hands out one run at a time.
                int normalRuns = runs;


                // Divide runs among batsman
                runs -= extraBalls;
                int[,] batsman = new int[11, 5]; //runs, balls, fours, sixes, not out
                String[] howOut = new string[11];
                float[] myleftOvers = new float[11];
                float[] courageFactor = new float[11];

                int[] innings = new int[11];
                int[] fiftyPlusScores = new int[11];
                int[] hundreds = new int[11];
                float[] timings = new float[11];
                List<String> notPlayed = new List<String>();
                // Batters are read in the team's Players order, so index i is both the batting
                // position and the index into these arrays. innings is the player's own Innings
                // plus recorded innings in this mode plus one, at least 1, and courageFactor is a
                // random 0.1 to 1.0.
                for (int i = 0; i < 11; i++) {
                    howOut[i] = "";
                    String playerId = TeamManager.Instance.TeamList[battingTeam].Players[i];
                    PlayerDescription player = PlayerDescriptionManager.Instance.List[playerId];
                    timings[i] = player.Timing / 100f;
                    courageFactor[i] = 0.1f + (0.9f * (float)random.NextDouble());
                    innings[i] = Math.Max(1, player.Innings + PlayerDescriptionManager.Instance.GetInnings(playerId, mode) + 1);
                    fiftyPlusScores[i] = PlayerDescriptionManager.Instance.GetFifties(playerId, mode) + PlayerDescriptionManager.Instance.GetHundreds(playerId, mode);
                    hundreds[i] = PlayerDescriptionManager.Instance.GetHundreds(playerId, mode);
                }

                int[] maxRunIndexes = new int[11];
                NOPLn(new Object[] { "TARGET: " + runs.ToString() });
                // Each pass recomputes every batter's weight, because the milestone checks depend
                // on runs already given. It then normalises the weights, orders batters from
                // heaviest down, and gives one run to the first whose draw falls under its weight.
                // A pass where nobody succeeds gives nothing and repeats.
                while (runs > 0) {
                    float sum_avg = 0;
                    // Only the first min(11, wickets + 2) batters take part, so 3 wickets means
                    // five batters; the rest stay on zero runs and balls.
                    for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                        String playerId = TeamManager.Instance.TeamList[battingTeam].Players[batsmanIdx];
                        myleftOvers[batsmanIdx] = timings[batsmanIdx] * courageFactor[batsmanIdx];
                        // calculate timing and strength factor
                        {
                            PlayerDescription player = PlayerDescriptionManager.Instance.List[playerId];
                            float percentageChance = -1;
                            percentageChance = player.Timing * 0.5f;

                            // Milestone damping uses an expected count of ceil(innings * ceil(0.6
                            // * innings * Timing / 100)); 10 innings at Timing 50 gives ceil(3) =
                            // 3, then 30. A batter under 100 whose fifty-plus count plus one
                            // exceeds it loses 25% times that ratio of weight. A batter past 99 is
                            // checked the same way on hundreds with the 0.2 rate.
                            float iplWhenShouldbe = (int)Math.Ceiling((0.6f * innings[batsmanIdx] * player.Timing / 100));
                            float intWhenShouldbe = (int)Math.Ceiling((0.2f * innings[batsmanIdx] * player.Timing / 100));
                            int iplInningsExpectedCount = (int)Math.Ceiling(innings[batsmanIdx] * iplWhenShouldbe);
                            int intInningsExpectedCount = (int)Math.Ceiling(innings[batsmanIdx] * intWhenShouldbe);
                            if (batsman[batsmanIdx, 0] < 100 && ((fiftyPlusScores[batsmanIdx]) + 1) > iplInningsExpectedCount) {
                                myleftOvers[batsmanIdx] *= 1 - (0.25f * (fiftyPlusScores[batsmanIdx] + 1) / iplInningsExpectedCount);
                            }
                            if ((batsman[batsmanIdx, 0] > 99) && ((hundreds[batsmanIdx]) + 1) > intInningsExpectedCount) {
                                myleftOvers[batsmanIdx] *= 1 - 0.25f * ((hundreds[batsmanIdx]) + 1) / intInningsExpectedCount;
                            }

                        }

                        // The pace and spin gaps, each capped at 1, raise or lower each weight by
                        // up to 20% of the pitch's seam or spin reading.
                        myleftOvers[batsmanIdx] *= 1 + (0.2f * Math.Min(1, paceBattingStrength - paceBowlingStrength) * seamPitch);
                        myleftOvers[batsmanIdx] *= 1 + (0.2f * Math.Min(1, spinBattingStrength - spinBowlingStrength) * spinPitch);

                        sum_avg += myleftOvers[batsmanIdx];
                    }
                    for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                        myleftOvers[batsmanIdx] = myleftOvers[batsmanIdx] / sum_avg;
                        maxRunIndexes[batsmanIdx] = batsmanIdx;
                    }
                    // Orders the indices by weight, heaviest first, with a pairwise swap pass. The
                    // run goes to the first success in this order, so heavier weights get the
                    // first try.
                    for (int q = 0; q < Math.Min(11, wickets + 2); q++) {
                        for (int r = q + 1; r < Math.Min(11, wickets + 2); r++) {
                            if (myleftOvers[maxRunIndexes[r]] > myleftOvers[maxRunIndexes[q]]) {
                                int temp = maxRunIndexes[q];
                                maxRunIndexes[q] = maxRunIndexes[r];
                                maxRunIndexes[r] = temp;
                            }
                        }
                    }
                    for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                        if (random.NextDouble() < myleftOvers[maxRunIndexes[batsmanIdx]]) {
                            batsman[maxRunIndexes[batsmanIdx], 0] += 1;
                            runs--; // 1 less runs to go
                            break;
                        }
                    }
                }
                // distributedRuns refers to the same array as myleftOvers, so the ball loop below
                // overwrites the run weights.
                distributedRuns = myleftOvers;

                // Overs become balls as whole overs times 6 plus the fraction times 6; 85.5 overs
                // gives 510 + 3 = 513. ballsBackup keeps this total for the bowling section.
                int totalBallsForWickets = (int)avgErucial * 6 + (int)((avgErucial - (int)avgErucial) * 6);
                int ballsBackup = totalBallsForWickets;
                // Balls are dealt one or two at a time. Weights come from each batter's ODI strike
                // rate, from the pitch gaps acting at up to 10% in the opposite direction to the
                // run weights, and from current runs per ball, and are then normalised.
                while (totalBallsForWickets > 0) {
                    float sum_avg = 0;
                    bool highAvgFound = false;
                    for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                        String playerId = TeamManager.Instance.TeamList[battingTeam].Players[batsmanIdx];
                        PlayerDescription player = PlayerDescriptionManager.Instance.List[playerId];
                        distributedRuns[batsmanIdx] = player.DefaultStrikeRateODI * 0.6f;
                        distributedRuns[batsmanIdx] *= 1 - (0.1f * Math.Min(1, paceBattingStrength - paceBowlingStrength) * seamPitch);
                        distributedRuns[batsmanIdx] *= 1 - (0.1f * Math.Min(1, spinBattingStrength - spinBowlingStrength) * spinPitch);
                        distributedRuns[batsmanIdx] *= 1 + ((batsman[batsmanIdx, 0]) / ((float)batsman[batsmanIdx, 1] + 1));
                        sum_avg += distributedRuns[batsmanIdx];
                    }
                    for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                        distributedRuns[batsmanIdx] = distributedRuns[batsmanIdx] / sum_avg;
                    }
                    // A batter gets no ball in this pass if its strike rate, counting one extra
                    // run and ball, is below the innings' runs per 100 balls capped at 30, less a
                    // random margin. The margin is under 30 for a batter with no runs and under 15
                    // otherwise.
                    for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                        if ((batsman[batsmanIdx, 0] + 1) / ((float)batsman[batsmanIdx, 1] + 1) * 100 < Math.Min(30f, normalRuns / avgErucial / 6f * 100f) - (batsman[batsmanIdx, 0] == 0 ? random.Next() % 30 : random.Next() % 15)) {
                            distributedRuns[batsmanIdx] = 0;
                        }
                    }
                    for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                        if (highAvgFound) {
                            if (distributedRuns[batsmanIdx] < 1f)
                                distributedRuns[batsmanIdx] = 0;
                        }
                    }


                    // The first batter in order who passes the draw, or already scores more than 4
                    // runs per ball by integer division, receives a ball. A preceding batter still
                    // on zero balls is given one first, if any balls remain.
                    for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                        if (random.NextDouble() < distributedRuns[batsmanIdx] || ((batsman[batsmanIdx, 0] / Math.Max(1,batsman[batsmanIdx, 1])) > 4)) {
                            if (batsmanIdx > 0 && batsman[batsmanIdx -1, 1] == 0) {
                                batsman[batsmanIdx - 1, 1] += 1;
                                totalBallsForWickets--;
                            }
                            if (totalBallsForWickets <= 0) {
                                break;
                            }
                            batsman[batsmanIdx, 1] += 1;
                            totalBallsForWickets--;
                            
                            break;
                        }
                    }
                    bool itsInAdd = true;
                    int zeroRunsBatsman = -1;
                    // When the balls run out, the first batter whose line matches one of these
                    // checks keeps the loop going: runs with no ball, more than 2.5 runs per ball,
                    // runs off exactly one ball, a duck with balls on a random draw, or a
                    // preceding batter with neither runs nor balls.
                    if (totalBallsForWickets == 0) {
                        for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                            if (((batsmanIdx > 0) && batsman[batsmanIdx - 1, 0] == 0 && (batsman[batsmanIdx - 1, 1] == 0)) ||
                                (batsman[batsmanIdx, 0] == 0 && (batsman[batsmanIdx, 1] > 0) && random.NextDouble() < distributedRuns[batsmanIdx]) ||
                                ((batsman[batsmanIdx, 0] > 0) && (batsman[batsmanIdx, 1] == 0)) ||
                                ((batsman[batsmanIdx, 1] > 0) &&
                                (batsman[batsmanIdx, 0] / 2.5f) > batsman[batsmanIdx, 1] ||
                                (batsman[batsmanIdx, 0] > 0 && (batsman[batsmanIdx, 1] == 1)))) {

                                if (batsman[batsmanIdx, 0] == 0) {
                                    zeroRunsBatsman = batsmanIdx;
                                } else if (batsmanIdx > 0 && (batsman[batsmanIdx - 1, 0] == 0)) {
                                    zeroRunsBatsman = batsmanIdx - 1;
                                }
                                itsInAdd = false;
                                break;
                            }
                        }
                    }
                    // Takes one ball back from the batter with the lowest runs per ball among
                    // those with more than 1 run and 2 balls, so the loop deals it again. If a
                    // zero-run batter was found, 1 to toGive runs first move from that batter to
                    // it, toGive being 15% of its runs, at least 6 and at most all of them; 60
                    // runs gives up to 9. If no batter qualifies, the loop ends with the line as
                    // it is.
                    if (!itsInAdd) {
                        float minRun = float.MaxValue;
                        int minBat = -1;
                        for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                            float runsPerBall = batsman[batsmanIdx, 0] > 1 && batsman[batsmanIdx, 1] > 2 ? batsman[batsmanIdx, 0] / (float)batsman[batsmanIdx, 1] : float.MaxValue;
                            if (runsPerBall < minRun) {
                                minRun = runsPerBall;
                                minBat = batsmanIdx;
                            }
                        }
                        if (minBat != -1) {
                            if (zeroRunsBatsman != -1) {
                                int toGive = (int)Math.Min(batsman[minBat, 0], Math.Max(batsman[minBat, 0] * 0.15f, 6));
                                int rand = 1 + random.Next() % toGive;
                                batsman[minBat, 0] -= rand;
                                runs += rand;
                                batsman[zeroRunsBatsman, 0] += rand;
                                runs -= rand;
                            }
                            batsman[minBat, 1] -= 1;
                            totalBallsForWickets++;
                        }
                       
                    }
                }

                float itsPercentage = 0.1f;
                // A side not all out has min(2, 10 - wickets) unbeaten batters. With two, the
                // first is a random batter other than the last in play with at least itsPercentage
                // of the total, and the second is the last in play. With one, draws repeat until
                // they hit the last in play or a batter over the threshold. Each miss, including a
                // batter already unbeaten, lowers the 10% threshold by one point, so a 300 total
                // starts at 30 runs.
                if (wickets < 10) {
                    int remaining = Math.Min(2, 10 - wickets);
                    for (int s = remaining - 1; s >= 0; s--) {
                        int h = -1;
                        while (true) {
                            bool done = false;
                            h = random.Next() % Math.Min(11, wickets + 2);
                            if (s == 0 && remaining == 2) {
                                h = Math.Min(11, wickets + 2) - 1;
                            }
                            if (s == 0 && h == (Math.Min(11, wickets + 2) - 1) || h != Math.Min(11, wickets + 2) - 1 && batsman[h, 0] >= itsPercentage * (float)(normalRuns)) {
                                if (batsman[h, 4] == 0) {
                                    batsman[h, 4] = 1;
                                    done = true;
                                    break;
                                }
                            }
                            if (!done) {
                                itsPercentage -= 0.01f;
                            }
                        }
                    }
                }


                // Boundaries are set for each batter who faced a ball. Fours start at ceil(half
                // the runs / 4) and sixes at ceil(a quarter of the rest / 6), both scaled by
                // strike capped at 1 and by 0.75 plus a random part of a quarter of timing, and
                // capped at runs / 4 and runs / 6. Sixes then rise while the remaining runs exceed
                // 3 per remaining ball, and fours while they exceed 2. Example: 40 off 20 with a
                // 0.75 factor gives 3 fours and 1 six, leaving 22 off 16, which is under 2, so
                // nothing is added.
                for (int batsmanIdx = 0; batsmanIdx < Math.Min(11, wickets + 2); batsmanIdx++) {
                    if (batsman[batsmanIdx, 1] > 0) {
                        float strike = (float)batsman[batsmanIdx, 0] / (float)(batsman[batsmanIdx, 1] + 1);

                        int maxFours = batsman[batsmanIdx, 0] / 4;
                        int maxSixes = batsman[batsmanIdx, 0] / 6;
                        batsman[batsmanIdx, 2] = (int)Math.Min(maxFours, Math.Ceiling(((batsman[batsmanIdx, 0] * 0.5f) / 4f)) * Math.Min(1f, strike) * ((0.75f + (0.25f * ((float)random.NextDouble())) * timings[batsmanIdx])));
                        batsman[batsmanIdx, 3] = (int)Math.Min(maxSixes, Math.Ceiling(((batsman[batsmanIdx, 0] - (batsman[batsmanIdx, 2] * 4)) * 0.25f / 6.0f)) * Math.Min(1f, strike) * ((0.75f + (0.25f * ((float)random.NextDouble())) * timings[batsmanIdx])));

                        while (true) {
                            int restBowled = (batsman[batsmanIdx, 0] - batsman[batsmanIdx, 2] * 4 - batsman[batsmanIdx, 3] * 6);
                            int restBowledBalls = (batsman[batsmanIdx, 1] - batsman[batsmanIdx, 2] - batsman[batsmanIdx, 3]);
                            float restPercent = (restBowled / (float)restBowledBalls);
                            if (restPercent > 3f) {
                                batsman[batsmanIdx, 3]++;
                            } else if (restPercent > 2f) {
                                batsman[batsmanIdx, 2]++;
                            } else {
                                break;
                            }
                        }
                    }
                }

                // Each of the 11 batters gets a BatsmanStatistics, including those who did not
                // bat, and existing records are replaced. Runs are split into leg/off and
                // back-foot/front-foot shares from the player's preferences, each jittered by ±10%
                // and normalised to sum to 1.
                for (int i = 0; i < 11; i++) {
                    String player = TeamManager.Instance.TeamList[battingTeam].Players[i];
                    inningStatistics[inningIdx].BattingOrder.Add(player);
                    PlayerDescription player_ = PlayerDescriptionManager.Instance.List[player];
                    float onLeg = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.OnLeg;
                    float onOff = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.OnOff;
                    float tempScale = onLeg + onOff;
                    onLeg /=  tempScale;
                    onOff /= tempScale;

                    float offBackfoot = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.OffBackfoot;
                    float offFrontfoot = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.OffFrontfoot;
                    tempScale = offBackfoot + offFrontfoot;
                    offBackfoot /= tempScale;
                    offFrontfoot /= tempScale;
                    BatsmanStatistics stat = new BatsmanStatistics { Runs = batsman[i, 0], Balls = batsman[i, 1], Fours = batsman[i, 2], Sixes = batsman[i, 3], HowOut = "", OnLeg = batsman[i, 0] * onLeg, OnOff = batsman[i, 0] * onOff, OffBack = batsman[i, 0] * offBackfoot, OffFront = batsman[i, 0] * offFrontfoot };
                    if (!inningStatistics[inningIdx].Batsman.ContainsKey(player))
                        inningStatistics[inningIdx].Batsman.Add(player, stat);
                    else
                        inningStatistics[inningIdx].Batsman[player] = stat;
                }

                NOPLn();
                // Prints the innings summary and each batter's line through NOPLn, then compares
                // the batters' runs with the total minus extras and calls NOP on a mismatch.
                NOPLn(new Object[] { battingTeam + " " + normalRuns.ToString() + " / " + wickets.ToString() + " in " + avgErucial.ToString() + " overs (" + ballsBackup.ToString() + " balls)"});
                NOPLn(new Object[] { (nb).ToString() + "wd, " + (wides).ToString() + "nb, " + (lb).ToString() + "lb, " + (byes).ToString() + "b"});
                int availableRuns = 0;
                for (int v = 0; v < Math.Min(11, wickets + 2); v++) {
                    availableRuns += batsman[v, 0];
                    String playerId = TeamManager.Instance.TeamList[battingTeam].Players[v];
                    NOPLn(new Object[] { playerId + " : " + batsman[v, 0] + (batsman[v, 4] == 1 ? "*" : "") + " (" + batsman[v, 1] + ") " + batsman[v, 2] + "x4, " + batsman[v, 3] + "x6" });
                }
                if (availableRuns != normalRuns - extraBalls) {
                    NOP(new Object[] { "" });
                }

#endregion
#region Bowling

                #region BOWLING CALCULATIONS
                int[,] wheresBowled = new int[11, 6]; //balls, runs, wickets, wides, no balls, maidens
                float[] percentages = new float[11];
                float[] skills = new float[11];
                int[] maxBallIndexes = new int[11];
                int maxBalls = -1;
                maxBalls = (int)Math.Ceiling(ballsBackup * 0.35f);
                // Bowler skill is Skill / 100, and courageFactor is refilled for the bowling side
                // with values from 0.75 to 1.25.
                for (int r = 0; r < 11; r++) {
                    String playerId = TeamManager.Instance.TeamList[bowlingTeam].Players[r];
                    PlayerDescription player = PlayerDescriptionManager.Instance.List[playerId];
                    skills[r] = player.Skill / 100.0f;
                    courageFactor[r] = (float)(0.75 + (random.NextDouble() * 0.5));
                }
                #region IntialPhase
                // totalBallsBowled counts the balls still to hand out. ballsCompleted starts as
                // the bat runs still to be charged to bowlers, and percentageCompleted is those
                // runs per over.
                int totalBallsBowled = ballsBackup;
                int ballsCompleted = normalRuns - extraBalls;
                float percentageCompleted = ballsCompleted / (float)totalBallsBowled * 6;
                float topBallsPercentage = 0.4f;
                int topBallsDone = 0;
                bool topBallsRaised = false;
                // Tunes topBallsPercentage, starting at 0.4, so that about five bowlers' skill
                // exceeds it. Too few lowers it by 0.025, or by 0.0125 followed by a stop if it
                // was already raised. More than five, or four when a draw under bowlingStrength
                // comes up, raises it by 0.0125. Exactly six, or five on another such draw, stops
                // the loop.
                while (true) {
                    topBallsDone = 0;
                    for (int t = 0; t < 11; t++) {
                        String playerId = TeamManager.Instance.TeamList[bowlingTeam].Players[t];
                        PlayerDescription player = PlayerDescriptionManager.Instance.List[playerId];
                        if (skills[t] > topBallsPercentage) {
                            topBallsDone++;
                        }
                    }
                    if (topBallsDone < 5) {
                        if (topBallsRaised) {
                            topBallsPercentage -= 0.0125f;
                            break;
                        } else {
                            topBallsPercentage -= 0.025f;
                        }
                    } else if (topBallsDone > 5 - (random.NextDouble() < bowlingStrength ? 1 : 0)) {
                        topBallsPercentage += 0.0125f;
                        topBallsRaised = true;
                    } else if (topBallsDone == 6 - (random.NextDouble() < bowlingStrength ? 1 : 0)) {
                        break;
                    }
                }
                #endregion
                // maxRunIndex1 and maxRunIndex2 are the two batting positions at the crease, and
                // maxRunIndex3 is the next to come in. rbb and rboo hold the balls and runs
                // already counted toward fall-of-wicket scores, rbobb the runs counted at the
                // previous wicket, and dividedStates the fall-of-wicket totals.
                int maxRunIndex1 = 0;
                int maxRunIndex2 = 1;
                int maxRunIndex3 = 2;
                int[] dividedStates = new int[11];
                int[] rbb = new int[11];
                int[] rboo = new int[11];
                int[] rbo = new int[11];
                int[] rbobb = new int[11];
                int leaveWickets = wickets;

                // Initial weights favour pace at skill * 1.2 over spin at skill * 0.8. Sorted
                // heaviest first, the bowlers above the skill threshold who are in the team's
                // Bowlers list, or any of them when that list is null or empty, are appended to
                // BowlingOrder without repeats.
                for (int t = 0; t < 11; t++) {
                    maxBallIndexes[t] = t;
                    String playerId = TeamManager.Instance.TeamList[bowlingTeam].Players[t];
                    PlayerDescription player = PlayerDescriptionManager.Instance.List[playerId];
                    percentages[t] = skills[t];
                    if (player.Type == PlayerDescription.BowlerType.LegSpin || player.Type == PlayerDescription.BowlerType.OffSpin) {
                        percentages[t] *= 0.8f;
                    } else {
                        percentages[t] *= 1.2f;
                    }
                }
                for (int t = 0; t < 11; t++) {
                    for (int z = t + 1; z < 11; z++) {
                        if (percentages[maxBallIndexes[z]] > percentages[maxBallIndexes[t]]) {
                            int temp = maxBallIndexes[t];
                            maxBallIndexes[t] = maxBallIndexes[z];
                            maxBallIndexes[z] = temp;
                        }
                    }
                }
                for (int j = 0; j < 11; j++) {
                    String playerId = TeamManager.Instance.TeamList[bowlingTeam].Players[maxBallIndexes[j]];
                    if (skills[maxBallIndexes[j]] > topBallsPercentage) {
                        if (TeamManager.Instance.TeamList[bowlingTeam].Bowlers == null || TeamManager.Instance.TeamList[bowlingTeam].Bowlers.Count == 0 || TeamManager.Instance.TeamList[bowlingTeam].Bowlers.Contains(playerId)) {
                            if (!inningStatistics[inningIdx].BowlingOrder.Contains(playerId))
                                inningStatistics[inningIdx].BowlingOrder.Add(playerId);
                        }
                    }
                }
                #endregion

                // Balls are dealt an over at a time, and each round reweights every bowler above
                // the threshold. The weight is skill, scaled by economy relative to the most
                // expensive bowler so far (half that rate keeps about 51%), by runs per wicket
                // against Skill * 27 (at most about +2% and -25%), and for pace bowlers by 0.9 +
                // 0.1 * maxSpeed / 150. Bowlers below the threshold get 0.
                while (totalBallsBowled > 0) {
                    float sum_avg = 0;
                    float maxRun = float.MinValue;
                    for (int t = 0; t < 11; t++) {
                        if (wheresBowled[t, 0] > 0) {
                            float run = (wheresBowled[t, 1] / (float)wheresBowled[t, 0]) * 6;
                            maxRun = Math.Max(maxRun, run);
                        }
                    }
                    for (int z = 0; z < 11; z++) {
                        String playerId = TeamManager.Instance.TeamList[bowlingTeam].Players[z];
                        PlayerDescription player = PlayerDescriptionManager.Instance.List[playerId];
                        if (skills[z] > topBallsPercentage) {
                            percentages[z] = skills[z];
                            if (maxRun > 0 && wheresBowled[z, 0] > 0) {
                                float daoomx = (wheresBowled[z, 1] / (float)wheresBowled[z, 0]) * 6;
                                percentages[z] *= 1 + ((daoomx - maxRun) / maxRun) * 0.99f;
                            }
                            float expectedRunFactor = (wheresBowled[z, 1] / (float)Math.Max(1, wheresBowled[z, 2])); // 0 - 27
                            percentages[z] *= 1 + Math.Max(-0.25f, Math.Min(0.25f, expectedRunFactor - (player.Skill / 100.0f) * 27) / 13);

                            if (player.Type != PlayerDescription.BowlerType.LegSpin && player.Type != PlayerDescription.BowlerType.OffSpin) {
                                float maxSpeed = GameStatePlayerRecords.GetMaxSpeed(player, this);
                                percentages[z] *= 0.9f + (0.1f * maxSpeed / 150);
                            }
                        } else {
                            percentages[z] = 0;
                        }
                        sum_avg += percentages[z];
                    }
                    for (int t = 0; t < 11; t++) {
                        maxBallIndexes[t] = t;
                        percentages[t] = percentages[t] / sum_avg;
                    }
                    for (int t = 0; t < 11; t++) {
                        for (int z = t + 1; z < 11; z++) {
                            if (percentages[maxBallIndexes[z]] > percentages[maxBallIndexes[t]]) {
                                int c = maxBallIndexes[t];
                                maxBallIndexes[t] = maxBallIndexes[z];
                                maxBallIndexes[z] = c;
                            }
                        }
                    }

                    // The first bowler in weight order who passes the draw, and has bowled fewer
                    // whole overs than half the innings' overs, takes the next over of up to 6
                    // balls.
                    int ntries = Math.Min(totalBallsBowled, 6);

                    for (int t = 0; t < 11; t++) {
                        if (random.NextDouble() < percentages[maxBallIndexes[t]] && wheresBowled[maxBallIndexes[t], 0] / 6 < (avgErucial * 0.5f)) {
                            String playerId = TeamManager.Instance.TeamList[bowlingTeam].Players[maxBallIndexes[t]];
                            PlayerDescription player = PlayerDescriptionManager.Instance.List[playerId];
                            float inningsFactor = player.Type == PlayerDescription.BowlerType.LegSpin || player.Type == PlayerDescription.BowlerType.OffSpin ? spinPitch : seamPitch;
                            // Runs off the over are the innings' runs per over times the share of
                            // an over, times courage, times 1.25 minus 1.25 times the pitch
                            // reading for the bowler's style, capped at the runs still to charge.
                            // The reading is divided by 1 plus the runs already conceded over the
                            // runs already charged plus extras, by integer division, and the guard
                            // keeps that divisor positive. Example: a full over with courage 1, 3
                            // an over and a reading of 0 gives ceil(3.75) = 4.
                            if (normalRuns > ballsCompleted) {
                                inningsFactor /= 1 + wheresBowled[maxBallIndexes[t], 1] / (normalRuns - ballsCompleted);
                            }
                            int ball = (int)Math.Min(ballsCompleted, Math.Ceiling((ntries / 6f) * courageFactor[maxBallIndexes[t]] * percentageCompleted * (1.25f - inningsFactor * 1.25f)));
                            ballsCompleted -= ball;
                            totalBallsBowled -= ntries;
                            wheresBowled[maxBallIndexes[t], 0] += ntries;
                            wheresBowled[maxBallIndexes[t], 1] += ball;
                            break;
                        }
                    }
                }
                // Runs still uncharged after all balls are dealt go one at a time to the first
                // bowler who passes a draw of conceded plus one over the total, and whose economy
                // with that run stays below the innings rate plus 2.
                while (ballsCompleted > 0) {
                    for (int t = 0; t < 11; t++) {
                        if (random.NextDouble() < ((wheresBowled[t, 1] + 1) / (float)normalRuns)) {
                            if (wheresBowled[t, 0] > 0 && (((wheresBowled[t, 1] + 1) / (float)wheresBowled[t, 0]) * 6) < (avgRunPerPlayer + 2)) {
                                wheresBowled[t, 1]++;
                                ballsCompleted--;
                                break;
                            }
                        }
                    }
                }
                int bowlersUsed = 0;
                for (int t = 0; t < 11; t++) {
                    if (percentages[t] > 0)
                        bowlersUsed++;
                }
                // Wickets are taken one at a time by the first bowler who has bowled, has weight,
                // and passes two draws. The first is conceded plus one over the total; the second
                // is the weight minus a tenth per wicket already taken, floored at a tiny positive
                // value.
                while (wickets > 0) {
                    for (int t = 0; t < 11; t++) {
                        if (wheresBowled[t, 0] > 0 && percentages[t] > 0 && random.NextDouble() < ((wheresBowled[t, 1] + 1) / (float)normalRuns) && random.NextDouble() < Math.Max(0.000001f, percentages[t] - (wheresBowled[t, 2]) / 10f)) {
                            String playerId = TeamManager.Instance.TeamList[t2].Players[t];
                            // Picks the dismissed batter from the two at the crease: if one is
                            // marked not out the other goes, otherwise the one who faced fewer
                            // balls. bowlerIndex1 holds the dismissed position and bowlerIndex2
                            // the survivor, and the vacated slot takes maxRunIndex3, which then
                            // moves on.
                            int bowlerIndex1 = -1;
                            int bowlerIndex2 = -1;
                            if (batsman[maxRunIndex1, 4] == 1) {
                                bowlerIndex1 = maxRunIndex2;
                                bowlerIndex2 = maxRunIndex1;
                                maxRunIndex2 = maxRunIndex3++;
                            } else if (batsman[maxRunIndex2, 4] == 1) {
                                bowlerIndex1 = maxRunIndex1;
                                bowlerIndex2 = maxRunIndex2;
                                maxRunIndex1 = maxRunIndex3++;
                            } else if (batsman[maxRunIndex1, 1] < batsman[maxRunIndex2, 1]) {
                                bowlerIndex1 = maxRunIndex1;
                                bowlerIndex2 = maxRunIndex2;
                                maxRunIndex1 = maxRunIndex3++;
                            } else {
                                bowlerIndex1 = maxRunIndex2;
                                bowlerIndex2 = maxRunIndex1;
                                maxRunIndex2 = maxRunIndex3++;
                            }
                            // The dismissed batter's runs and balls are counted in full. The
                            // survivor's uncounted runs and balls advance by the share of its
                            // uncounted balls in MaximumOvers * 6; for example, 30 uncounted balls
                            // out of 300 counts 10% of them.
                            int ballr82 = batsman[bowlerIndex2, 1] - rbb[bowlerIndex2];
                            int runsr8r8 = batsman[bowlerIndex2, 0] - rboo[bowlerIndex2];
                            float percer8 = (batsman[bowlerIndex2, 1] - rbb[bowlerIndex2]) / (float)(MaximumOvers * 6);
                            rbb[bowlerIndex1] = batsman[bowlerIndex1, 1];
                            rboo[bowlerIndex1] = batsman[bowlerIndex1, 0];
                            rbb[bowlerIndex2] = (int)(rbb[bowlerIndex2] + ballr82 * percer8);
                            rboo[bowlerIndex2] = (int)(rboo[bowlerIndex2] + runsr8r8 * percer8);
                            // maxRunIndex3 starts at 2 and has just been incremented, so
                            // maxRunIndex3 - 3 is the zero-based wicket number. Each score is the
                            // previous one plus the runs counted for both batters since the last
                            // wicket.
                            if (maxRunIndex3 > 3)
                                dividedStates[maxRunIndex3 - 3] = dividedStates[maxRunIndex3 - 3 - 1] + ((rboo[bowlerIndex1] - rbobb[bowlerIndex1]) + (rboo[bowlerIndex2] - rbobb[bowlerIndex2]));
                            else
                                dividedStates[maxRunIndex3 - 3] = (rboo[bowlerIndex1] - rbobb[bowlerIndex1]) + (rboo[bowlerIndex2] - rbobb[bowlerIndex2]);

                            for (int r = 0; r < 11; r++) {
                                rbobb[r] = rboo[r];
                                rbo[r] = rbb[r];
                            }

                            // The mode of dismissal is caught 80% of the time, bowled 10% and lbw
                            // 10%. Nine in ten catches go to a random player of the fielding side
                            // other than the bowler, and the rest to the keeper, marked with +.
                            // Each entry is a pipe-separated code ending in the bowler's id.
                            float next = (float)random.NextDouble();
                            if (next < 0.8f) {

                                double crazyChance = random.NextDouble();
                                if (crazyChance < 0.9f) {
                                    String crazyGuy = null;
                                    do {
                                        crazyGuy = TeamManager.Instance.TeamList[t2].Players[random.Next() % TeamManager.Instance.TeamList[t2].Players.Count];
                                    } while (crazyGuy == playerId);
                                    howOut[bowlerIndex1] = "c|" + crazyGuy + "|b|" + playerId;
                                } else {
                                    howOut[bowlerIndex1] = "c|" + TeamManager.Instance.TeamList[t2].Keeper + "+|b|" + playerId;
                                }
                            } else if (next < 0.9f) {
                                howOut[bowlerIndex1] = "lbw|" + playerId;
                            } else {
                                howOut[bowlerIndex1] = "b|" + playerId;
                            }
                            wheresBowled[t, 2] += 1;
                            wickets -= 1;
                            if (wickets == 0)
                                break;
                        }
                    }
                }
                // In an all-out innings the tenth fall of wicket is set to the full total, extras
                // included.
                if (leaveWickets == 10) {
                    dividedStates[leaveWickets - 1] = normalRuns;
                }
                // The nb count is spread over bowlers who bowled as column 3, each adding one run,
                // and the wides count as column 4 with no run. A bowler's chance is 1.1 minus its
                // count plus one over the total, so it drops as its share grows. Each loop runs
                // only while its count is positive, so its divisor is never zero.
                int noBalls = wides;
                int widesCount = nb;
                while (nb > 0) {
                    for (int t = 0; t < 11; t++) {
                        if (wheresBowled[t, 0] > 0 && random.NextDouble() < 1 - ((wheresBowled[t, 3] + 1) / (float)widesCount) + 0.1f) {
                            wheresBowled[t, 3]++;
                            wheresBowled[t, 1]++;
                            nb--;
                            break;
                        }
                    }

                }
                while (wides > 0) {
                    for (int t = 0; t < 11; t++) {
                        if (wheresBowled[t, 0] > 0 && random.NextDouble() < 1 - ((wheresBowled[t, 4] + 1) / (float)noBalls) + 0.1f) {
                            wheresBowled[t, 4]++;
                            wides--;
                            break;
                        }
                    }

                }
                // Copies the dismissal strings into the batter records added above by batting
                // position; batters with no dismissal keep the empty string.
                for (int i = 0; i < 11; i++) {
                    String player = TeamManager.Instance.TeamList[battingTeam].Players[i];
                    this.InningStatistics[inningIdx].Batsman[player].HowOut = howOut[i];
                }
                inningStatistics[inningIdx].Extras = extraBalls;
                inningStatistics[inningIdx].NoBalls = noBalls;
                inningStatistics[inningIdx].Wides = widesCount;
                inningStatistics[inningIdx].LegByes = lb;
                inningStatistics[inningIdx].Byes = byes;
                for (int i = 0; i < 11; i++) {
                    String player = TeamManager.Instance.TeamList[bowlingTeam].Players[i];
                    PlayerDescription player_ = PlayerDescriptionManager.Instance.List[player];
                    if (wheresBowled[i, 0] > 0) {
                        float max_overs = wheresBowled[i, 0] / 6.0f;
                        // Maidens are 75% to 100% of 0.3 per over, scaled by Skill / 100 and
                        // truncated. For example, 20 overs at skill 80 gives at most 4.8, so 4.
                        int maidens = (int)((0.75 + (random.NextDouble() * 0.25)) * 0.3f * max_overs * player_.Skill / 100.0);
                        wheresBowled[i, 5] = maidens;

                        // Each bowler's balls become empty BallStatistics grouped six to an
                        // OverStatistics, with a final partial over. Every over is also added to
                        // the innings' Over list, whose Count the third- and fourth-innings check
                        // in later passes reads.
                        List<OverStatistics> bowlerStats = new List<OverStatistics>();
                        OverStatistics overStat = null;
                        for (int idx = 0; idx < wheresBowled[i, 0]; idx++) {
                            if (overStat == null) {
                                overStat = new OverStatistics();
                            }
                            overStat.Ball.Add(new BallStatistics());
                            if (overStat.Ball.Count >= 6) {
                                bowlerStats.Add(overStat);
                                inningStatistics[inningIdx].Over.Add(overStat);
                                overStat = null;
                            }
                        }
                        if (overStat != null) {
                            bowlerStats.Add(overStat);
                            inningStatistics[inningIdx].Over.Add(overStat);
                        }
                        // Style shares jitter each maximum by ±10% and divide it by the pair's sum
                        // plus 10, so each share stays below 1. Leg-spin and pace fill both sides
                        // of their pair, off-spin fills only spinLeft, and everything else stays
                        // 0.
                        if (bowlerStats.Count > 0 && bowlerStats[0].Ball.Count > 0) {
                            float leftSeamBowl = 0;
                            float rightSeamBowl = 0;
                            float leftSwingBowl = 0;
                            float rightSwingBowl = 0;
                            float spinLeft = 0;
                            float spinRight = 0;
                            if (player_.Type == PlayerDescription.BowlerType.LegSpin) {
                                float rVal = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.MaxSpinOff;
                                float lVal = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.MaxSpinLeg;
                                float tempScale = rVal + lVal + 10;
                                rVal /= tempScale;
                                lVal /= tempScale;
                                spinLeft = rVal;
                                spinRight = lVal;
                            } else if (player_.Type == PlayerDescription.BowlerType.OffSpin) {
                                float rVal = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.MaxSpinOff;
                                float tempScale = rVal + 10;
                                rVal /= tempScale;
                                spinLeft = rVal;
                            } else {
                                leftSeamBowl = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.MaxSeamLeg;
                                rightSeamBowl = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.MaxSeamOff;
                                float ch = leftSeamBowl + rightSeamBowl + 10;
                                leftSeamBowl /= ch;
                                rightSeamBowl /= ch;

                                leftSwingBowl = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.MaxSwingLeg;
                                rightSwingBowl = (float)(0.9f + Random.Rand.NextDouble() * 0.2f) * player_.MaxSwingOff;
                                ch = leftSwingBowl + rightSwingBowl + 10;
                                leftSwingBowl /= ch;
                                rightSwingBowl /= ch;
                            }
                            BowlerStatistics bowlerStat = new BowlerStatistics { Wickets = wheresBowled[i, 2], Runs = wheresBowled[i, 1], Over = bowlerStats, Wides = wheresBowled[i, 3], NoBalls = wheresBowled[i, 4], Maidens = wheresBowled[i, 5], spinOff = spinLeft, spinLeg = spinRight, seamOff = rightSeamBowl, seamLeg = leftSeamBowl, swingOff = rightSwingBowl, swingLeg = leftSwingBowl };
                            if (!inningStatistics[inningIdx].Bowler.ContainsKey(player))
                                inningStatistics[inningIdx].Bowler.Add(player, bowlerStat);
                            else
                                inningStatistics[inningIdx].Bowler[player] = bowlerStat;
                        }
                    }
                }
                for (int i = 0; i < 11; i++) {
                    if (wheresBowled[i, 0] > 0) {
                        String player = TeamManager.Instance.TeamList[bowlingTeam].Players[i];
                        NOPLn(new Object[] { player + " " + wheresBowled[i, 1] + " runs, " + wheresBowled[i, 0] + " balls, " + wheresBowled[i, 2] + " wickets, " + wheresBowled[i, 5] + " maidens, " + wheresBowled[i, 3] + " wides, " + wheresBowled[i, 4] + " noballs" });
                    }
                }
#endregion
                // After the second innings is all out, checks whether the side that batted first
                // leads by the follow-on margin: 200, or 150 for 3–4 days and 100 for 2 days. If
                // so, the same sides keep batting and bowling.
                bool followOns = false;
                if (inningIdx == 1 && leaveWickets == 10) {
                    String startingTeamA_ = inningStatistics[0].Team1;
                    String followOnTeamA_ = inningStatistics[0].Team2;
                    int startingTeamRunsA_ = 0;
                    int followOnTeamRunsA_ = 0;
                    if (inningIdx >= 0) {
                        startingTeamRunsA_ += inningStatistics[0].Runs;
                    }
                    if (inningIdx >= 1) {
                        followOnTeamRunsA_ += inningStatistics[1].Runs;
                    }
                    if (inningIdx >= 2) {
                        if (inningStatistics[2].Team1.CompareTo(startingTeamA_) == 0) {
                            startingTeamRunsA_ += inningStatistics[2].Runs;
                        } else {
                            followOnTeamRunsA_ += inningStatistics[2].Runs;
                        }
                    }
                    if (inningIdx >= 3) {
                        if (inningStatistics[3].Team1.CompareTo(startingTeamA_) == 0) {
                            startingTeamRunsA_ += inningStatistics[3].Runs;
                        } else {
                            followOnTeamRunsA_ += inningStatistics[3].Runs;
                        }
                    }
                    int followOnLead = 200;
                    if (maxDays == 3) {
                        followOnLead = 150;
                    } else if (maxDays == 4) {
                        followOnLead = 150;
                    } else if (maxDays == 2) {
                        followOnLead = 100;
                    }
                    // Besides the lead, followOns requires this innings' batting side to be the
                    // side that did not bat first.
                    followOns = inningStatistics[inningIdx].Team1.CompareTo(startingTeamA_) != 0 && !(startingTeamRunsA_ - followOnTeamRunsA_ < followOnLead);
                }
                // Copies all 11 fall-of-wicket slots, then drops trailing entries that are zero or
                // smaller than the one before, keeping at least one. For example, 30, 75, 0, ...
                // ends as 30, 75.
                inningStatistics[inningIdx].FallOfWicket = new List<int>(dividedStates);
                while (inningStatistics[inningIdx].FallOfWicket.Count > 1 && (inningStatistics[inningIdx].FallOfWicket[inningStatistics[inningIdx].FallOfWicket.Count - 1] < inningStatistics[inningIdx].FallOfWicket[inningStatistics[inningIdx].FallOfWicket.Count - 2] || inningStatistics[inningIdx].FallOfWicket[inningStatistics[inningIdx].FallOfWicket.Count - 1] == 0)) {
                    inningStatistics[inningIdx].FallOfWicket.RemoveAt(inningStatistics[inningIdx].FallOfWicket.Count - 1);
                }
                // Called once this entry's batting, bowling and fall-of-wicket data are all
                // stored.
                CalculatePartnerships(inningIdx);
                // The swap makes the fielding side bat in the next pass; after a follow-on the
                // same t1 bats again.
                if (!followOns) {
                    String temp = t1;
                    t1 = t2;
                    t2 = temp;
                } else
                    NOPLn(new Object[] { "FOLLOW ON!" });
                NOPLn();
            }
        }

    }
}
