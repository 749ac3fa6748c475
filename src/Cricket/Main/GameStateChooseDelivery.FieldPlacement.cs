/*
 * Picks a fielding position for every fielder before a delivery, either by restoring a layout
 * cached for this GameInstance or by building a new one. A new layout scores each named position
 * in FieldSettingManager from the facing batsman's runs there, then sets mode-dependent limits on
 * slips, deep fielders, ring fielders, close catchers and leg-side fielders. A loader registered
 * with Game.AddLoader places at most one fielder per run and loosens some limits as its pass count
 * grows. Once every fielder is placed, the loader writes the cache, names players for the spots,
 * records the positions per bowler and batsman, sets HasSetField and invokes the callback.
 */
using System;
using System.Collections.Generic;
using Utility;
using Cricket.Utility.Maths;
using Cricket.Main.GameObject;
using Utility.Graphics;
using System.Linq;
using Cricket.Main;
using Cricket.Main.UI;

namespace Cricket.Main {
    public partial class GameStateChooseDelivery : GameState {
        /// <summary>
        /// Returns false on every path, so callers must rely on HasSetField and the callback to
        /// learn when placement is done; on the rebuild path the callback runs later, from inside
        /// the loader.
        /// </summary>
        public bool _SetField(Action callback = null) {
            // A second request after the field is set does nothing and does not invoke the
            // callback.
            if (HasSetField) return false;

            // calledSet is raised before either path, so it shows a request was made even while
            // the loader is still placing fielders.
            calledSet = true;

            // The cached layout is reused only when the last recorded ball of the current over was
            // neither a wicket nor scored runs, the game was not just loaded and ShouldBowl is
            // false. For example, a dot ball keeps the field, while a single leads to a full
            // rebuild below.
            if (!Parent.ShouldBowl && !Parent.DidJustLoad && Parent.InningStatistics[Parent.InningNumber].CurrentOver != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0 && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball[Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count - 1].Result != BallStatistics.BallResult.Wicket
                    && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball[Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count - 1].Runs == 0) {
                fieldSet = true;
                // If no cache exists for this game, fielders keep their current positions but the
                // field still counts as set.
                if (cache.ContainsKey(Parent)) {
                    for (int i = 0; i < cache[Parent].Count; i++) {
                        // The cache is indexed by fielder slot, so its entry count must not exceed
                        // the Fielder array; Position and OriginalPosition each get their own
                        // Copy() of the cached vector.
                        Parent.Fielder[i].Position = cache[Parent][i].Pos.Copy();
                        Parent.Fielder[i].OriginalPosition = cache[Parent][i].Pos.Copy();
                        Parent.Fielder[i].FieldPosition = cache[Parent][i].Name;
                    }
                }

                HasSetField = true;
                // The loader caches positions before it calls FixField, so the stored layout is
                // the pre-FixField one and FixField is applied again here for a left-hander.
                if (PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand == PlayerDescription.HandType.Left) FixField();
                if (callback != null) callback();
                return false;
            }

            // FromPosition records where each fielder starts, preferring the last assigned
            // OriginalPosition over the live Position.
            for (int i = 0; i < Parent.Fielders; i++) {
                if (Parent.Fielder[i].OriginalPosition != null)
                    Parent.Fielder[i].FromPosition = Parent.Fielder[i].OriginalPosition.Copy();
                else
                    Parent.Fielder[i].FromPosition = Parent.Fielder[i].Position.Copy();
            }

            // Clearing DidJustLoad allows later calls to take the cached fast path.
            Parent.DidJustLoad = false;

            fieldSet = true;

            // FieldSet keeps one flag per batsman name; the entry is created if missing and then
            // set to true.
            if (!Parent.FieldSet.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name))
                Parent.FieldSet.Add(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name, false);
            Parent.FieldSet[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name] = true;

            int cindex;

            // keys maps a running index to each position name in the order the manager's keys are
            // enumerated; runs, count and order all use the same indices, so runs[i] always
            // belongs to keys[i].
            Dictionary<int, string> keys = new Dictionary<int, string>();
            cindex = 0;
            foreach (string key in Cricket.Main.GameObject.FieldSettingManager.Instance.Position.Keys) {
                keys.Add(cindex, key);
                cindex++;
            }

            // runs holds one score per position, and order is the permutation later sorted by
            // those scores.
            List<float> runs = new List<float>();
            List<float> count = new List<float>();
            List<int> order = new List<int>();
            float totalTimes = 1;
            bool spin = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.LegSpin ||
                PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin;
            bool sameHand = false;
            // Compares the batting hands of the two batsmen in slots 0 and 1, not the striker
            // against the bowler.
            sameHand = PlayerDescriptionManager.Instance.List[Parent.Batsman[0].Name].BattingHand == PlayerDescriptionManager.Instance.List[Parent.Batsman[1].Name].BattingHand;

            float maxRun = 0;
            bool maxLegOutside = false;
            bool firstLeg = true;
            // For innings index 4 or higher nothing is added, so runs stays empty and every later
            // loop over runs.Count does nothing.
            if (Parent.InningNumber < 4) {
                foreach (int i in keys.Keys) {
                    float[] val = FieldSettingManager.Instance.Position[keys[i]];
                    // A position scores the facing batsman's runs recorded there in this innings;
                    // with no statistics or no entry it scores 0.
                    if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name)
                        && Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].RunsScored.ContainsKey(keys[i])) {
                        runs.Add(Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].RunsScored[keys[i]]);
                        count.Add(1);
                    }
                    else {
                        runs.Add(0);
                        count.Add(0);
                    }

                    // val[1] is the position's table distance (0.5 splits ring from deep) and
                    // val[0] its angle in degrees; close positions under 0.25 are marked -1
                    // against pace bowlers, which keeps them out of the later rule that lifts
                    // small scores to 1.
                    if (val[1] < 0.25f && !spin)
                        runs[runs.Count - 1] = -1;

                    // totalTimes starts at 1 and adds each position's score, including any -1
                    // marker.
                    if (runs.Count > i)
                        totalTimes += runs[i];
                    else
                        totalTimes += 0;

                    // maxRun is the highest score among positions and never falls below 0; the
                    // spin boost below is scaled by it.
                    maxRun = Math.Max(maxRun, runs[i]);

                    order.Add(i);
                }
            }

            bool rightHanded = PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Right;

            int maxSlips;
            // The bowler's Slip flag is reset here and set again only when a slip is placed by the
            // loader.
            PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Slip = false;
            PlayerDescription.BowlerType type = PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type;
            // Tests the enum name for "SPIN", so both spin types start at 1 slip and pace starts
            // at 3 in Test and 1 elsewhere.
            maxSlips = (type.ToString().ToUpper().IndexOf("SPIN") != -1) ? 1 : ((Parent.Mode == GameInstance.GameMode.Test ? 3 : 1));

            // powerplay is true once more overs than a fifth of the maximum have been bowled, for
            // example after 4 overs of a 20-over innings.
            bool powerplay = Parent.InningStatistics[Parent.InningNumber].Over.Count > Parent.MaximumOvers / 5.0;
            if (Parent.Mode != GameInstance.GameMode.Test) {
                // Runs per wicket, with zero wickets treated as one so the division cannot fail.
                float avg = Parent.InningStatistics[Parent.InningNumber].Runs / (Parent.InningStatistics[Parent.InningNumber].Wickets > 0 ? Parent.InningStatistics[Parent.InningNumber].Wickets : 1);
                if (Parent.Mode == GameInstance.GameMode.OneDay) {
                    // In one-day games a window rate above 6 or an average of 40 or more removes
                    // slips; otherwise one slip is allowed.
                    if (Parent.InningStatistics[Parent.InningNumber].WindowRunRate > 6 || avg >= 40) {
                        maxSlips = 0;
                    }
                    else if (Parent.InningStatistics[Parent.InningNumber].WindowRunRate > 5 || avg >= 25)
                        maxSlips = 1;
                    else
                        maxSlips = 1;
                }
                else if (Parent.Mode == GameInstance.GameMode.T20) {
                    if ((Parent.InningStatistics[Parent.InningNumber].WindowRunRate > 8 && powerplay) || avg <= 20)
                        maxSlips = 1;
                    else if (Parent.InningStatistics[Parent.InningNumber].WindowRunRate < 8 || avg <= 20)
                        maxSlips = 1;
                    else if (Parent.InningStatistics[Parent.InningNumber].WindowRunRate < 9 || avg <= 40) 
                        maxSlips = 1;
                    else
                        maxSlips = 0;

                    // A batsman with Rash of 0.5 or more keeps at least one slip in T20.
                    float rash = PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].Rash;
                    if (rash >= 0.5f) maxSlips = Math.Max(maxSlips, 1);
                }
            }

            if (Parent.Mode == GameInstance.GameMode.Beach) maxSlips = 1;
            // The multiplier is Ceiling(1 - Min(1, partnership / 50)), which is 1 below 50 runs
            // and 0 from 50 on. A 30-run partnership gives Ceiling(0.4) = 1; a 50-run one zeroes
            // the slips.
            maxSlips *= (int)Math.Ceiling(1f - Math.Min(1, Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Runs / 50f));

            if (maxSlips == 0) {
                // A zero count is replaced from the batsman's Timing: (1 - Timing/100) * 2 + 0.5,
                // truncated. Timing 80 gives 0, Timing 50 gives 1 and Timing 10 gives 2.
                maxSlips = (int)((1f - Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing/100f) * 2f + 0.5f);
            }

            int prevMax = maxSlips;
            // Test ignores the value above and starts from runs per wicket: 100 or more gives 1
            // slip, 50 or more gives 2, otherwise 3. Low Timing then overrides this, with 0.33 or
            // less giving 3 and 0.66 or less giving 2.
            if (Parent.Mode == GameInstance.GameMode.Test) {
                float avg = Parent.InningStatistics[Parent.InningNumber].Runs / (Parent.InningStatistics[Parent.InningNumber].Wickets > 0 ? Parent.InningStatistics[Parent.InningNumber].Wickets : 1);
                if (avg >= 100) {
                    maxSlips = 1;
                }
                else if (avg >= 50) {
                    maxSlips = 2;
                }
                else
                    maxSlips = 3;
                prevMax = maxSlips;

                if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing/100f <= 0.33f) {
                    if (Parent.Mode == GameInstance.GameMode.Test) {
                        maxSlips = 3;
                        prevMax = 3;
                    }
                    else {
                        maxSlips = 2;
                        prevMax = 2;
                    }
                }
                else if (Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing/100f <= 0.66f) {
                    if (Parent.Mode == GameInstance.GameMode.Test) {
                        maxSlips = 2;
                        prevMax = 2;
                    }
                    else {
                        maxSlips = 1;
                        prevMax = 1;
                    }
                }
            }
            // prevMax equals maxSlips on every path that reaches here, so the net effect is
            // raising 0 to 1; later rules can lower it again.
            maxSlips = Math.Max(1, Math.Min(maxSlips, prevMax));

            // banned holds substrings; any position whose name contains one is skipped by the
            // loader. Outside Test, "short" and "silly" are both banned.
            List<string> banned = new List<string>();
            List<string> keyorder = new List<string>();
            if (Parent.Mode != GameInstance.GameMode.Test) {
                banned.Add("short");
                banned.Add("silly");
            }
            else {
                int facing = Parent.InningStatistics[Parent.InningNumber].Facing;
                // For a pace bowler with known statistics, Test bans "short" only when LegBatPad
                // is 0 and "silly" only when OffBatPad is 0; a spinner, an empty name or missing
                // statistics bans both.
                if (!spin && !string.IsNullOrEmpty(Parent.Batsman[facing].Name) && Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.Batsman[facing].Name)) {
                    if (Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[facing].Name].LegBatPad == 0)
                        banned.Add("short");
                    if (Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[facing].Name].OffBatPad == 0)
                        banned.Add("silly");
                }
                else {
                    banned.Add("short");
                    banned.Add("silly");
                }

                // Silly and short positions get an extra score scaled by bowler Skill, by the
                // batsman's Timing capped at 0.95 after dividing by 80, and by closeness (1 -
                // distance).
                if (spin) {
                    for (int i = 0; i < runs.Count; i++) {
                        if (keys[order[i]].IndexOf("silly") != -1 || keys[order[i]].IndexOf("short") != -1) {
                            // turnSign is +1 for a right-arm off-spinner or a left-arm leg-spinner,
                            // meaning the ball turns the same way for those two. handSign is +1 for a
                            // right-handed batsman.
                            float turnSign = (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin && PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingHand == PlayerDescription.HandType.Right) ||
                                (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.LegSpin && PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingHand == PlayerDescription.HandType.Left) ?
                                1 : -1;
                            float handSign = rightHanded ? 1 : -1;

                            // When hand and turn signs agree, the boost is (maxRun + 10) * (4 -
                            // timing term). For example maxRun 20, Timing 40, Skill 80 and
                            // distance 0.1 give 30 * 3.5 * 0.8 * 0.9 = 75.6. When they differ it
                            // is maxRun * (2 - timing term), which adds nothing while maxRun is 0.
                            if (Math.Sign(handSign) == Math.Sign(turnSign))
                                runs[order[i]] += (maxRun + 10.0f) * (4 - Math.Min((float)PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing / 80.0f, 0.95f)) *
                                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Skill / 100f * (1f - FieldSettingManager.Instance.Position[keys[order[i]]][1]);
                            else
                                runs[order[i]] += maxRun * (2 - Math.Min((float)PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing / 80.0f, 0.95f)) *
                                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Skill / 100f * (1f - FieldSettingManager.Instance.Position[keys[order[i]]][1]);
                        }
                    }
                }
            }

            for (int i = 0; i < runs.Count; i++) {
                // Non-negative scores under 2 are raised to 1, so unvisited positions still rank
                // above the -1 markers.
                if (runs[order[i]] < 2 && runs[order[i]] >= 0)
                    runs[order[i]] = 1;

                // maxSlips is at least 1 after the clamp above, so any name containing "slip" is
                // multiplied by 1000 and made positive: a score of 1 and the -1 marker both become
                // 1000, which puts slips at the head of the ranking.
                if (maxSlips > 0 && keys[order[i]].IndexOf("slip") != -1)
                    runs[order[i]] = Math.Abs(runs[order[i]] * 1000f);

                // Only scores below 1000 are weighted, using the position table's column 3 in Test
                // and column 2 otherwise.
                if (runs[order[i]] < 1000) {
                    runs[order[i]] = runs[order[i]] * FieldSettingManager.Instance.Position[keys[order[i]]][Parent.Mode == GameInstance.GameMode.Test ? 3 : 2];
                    if (Parent.Mode != GameInstance.GameMode.Test) {
                        // Outside Test, spinners and beach games divide third-man and fine-leg
                        // scores by 5 and multiply long-on and long-off by 5; pace bowlers
                        // multiply third-man scores by 10.
                        if ( spin || Parent.Mode == GameInstance.GameMode.Beach) {
                            if (keys[order[i]].IndexOf("3rd") != -1 || keys[order[i]].IndexOf("fine leg") != -1)
                                runs[order[i]] /= 5.0f;
                            else if (keys[order[i]].IndexOf("long-on") != -1 || keys[order[i]].IndexOf("long-off") != -1)
                                runs[order[i]] *= 5.0f;
                        }
                        else {
                            if (keys[order[i]].IndexOf("3rd") != -1)
                                runs[order[i]] *= 10.0f;
                        }
                    }
                }
            }

            // Exchange sort of order by descending score; equal scores can change relative order.
            for (int i = 0; i < runs.Count; i++) {
                for (int j = i + 1; j < runs.Count; j++) {
                    if (runs[order[j]] > runs[order[i]]) {
                        int temp = order[j];
                        order[j] = order[i];
                        order[i] = temp;
                    }
                }
            }

            float distLeg = 0;
            int outsideRing = 0;
            int fidx = 0;
            List<float> pred = new List<float>();

            // maxOutside defaults to 5, and each restriction row is {first over, last over,
            // limit}. A row {0, 9, 2} applies while Over.Count is 0 to 9, and the last matching
            // row wins.
            int maxOutside = 5;
            for (int i = 0; i < Parent.FieldRestrictions.Count; i++) {
                if (Parent.InningStatistics[Parent.InningNumber].Over.Count >= Parent.FieldRestrictions[i][0] && Parent.InningStatistics[Parent.InningNumber].Over.Count < Parent.FieldRestrictions[i][1] + 1) {
                    maxOutside = Parent.FieldRestrictions[i][2];
                }
            }
            List<float> setAngle = new List<float>();
            List<float> setDist = new List<float>();

            int pass = 0;
            int leg = 0;
            int off = 0;
            int slips = 0;

            if (Parent.Mode == GameInstance.GameMode.Test) {
                // The Test scoring rate is the lower of the batsman's window rate and the higher
                // of the team's overall and window rates. It is scaled down linearly during the
                // first 15 overs.
                float scoringRate = Math.Min(Parent.InningStatistics[Parent.InningNumber].NameWindowRunRate(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name), 
                    Math.Max(Parent.InningStatistics[Parent.InningNumber].RunRate, Parent.InningStatistics[Parent.InningNumber].WindowRunRate));
                scoringRate *= Math.Min(1.0f, Parent.InningStatistics[Parent.InningNumber].Over.Count / 15.0f);
                // Rates of 4 or more allow up to 5 deep fielders (rate - 2); lower rates allow at
                // most 2. Example: rate 4.5 after 10 overs becomes 3.0, giving Min(2, 1) = 1 deep
                // fielder.
                if (scoringRate >= 4)
                    maxOutside = Math.Min(5, (int)Math.Round(scoringRate) - 2);
                else
                    maxOutside = Math.Min(2, (int)Math.Round(scoringRate) - 2);

                if (maxOutside < 0) maxOutside = 0;
                // In Test, fewer deep fielders mean more slips: over 3 deep gives 0 slips, 3 gives
                // 1, 2 gives 2, and 0 or 1 gives 3.
                if (maxOutside > 3)
                    maxSlips = 0;
                else if (maxOutside > 2)
                    maxSlips = 1;
                else if (maxOutside > 1)
                    maxSlips = 2;
                else maxSlips = 3;
            }
            else {
                // prev keeps the restriction limit so the rate-based value below cannot exceed it.
                int prev = maxOutside;
                // Deep count is the rate divided by 1.5 (T20) or 1.25 (one-day), plus 0.5,
                // truncated. It uses the larger of the window-rate and overall-rate results. T20
                // with window 6 and overall 7.5 gives Max(4, 5) = 5.
                if (Parent.Mode == GameInstance.GameMode.T20)
                    maxOutside = (int)(Parent.InningStatistics[Parent.InningNumber].WindowRunRate / (6.5f - 5) + 0.5f);
                else if (Parent.Mode == GameInstance.GameMode.OneDay)
                    maxOutside = (int)(Parent.InningStatistics[Parent.InningNumber].WindowRunRate / (6.25f - 5) + 0.5f);

                if (Parent.Mode == GameInstance.GameMode.T20)
                    maxOutside = Math.Max(maxOutside, (int)(Parent.InningStatistics[Parent.InningNumber].RunRate / (6.5f - 5) + 0.5f));
                else if (Parent.Mode == GameInstance.GameMode.OneDay)
                    maxOutside = Math.Max(maxOutside, (int)(Parent.InningStatistics[Parent.InningNumber].RunRate / (6.25f - 5) + 0.5f));
                if (maxOutside > prev)
                    maxOutside = prev;

                // Limited-overs fields keep at least 2 deep fielders here; later caps by scored
                // and uncovered deep spots can still lower this.
                if (maxOutside < 2)
                    maxOutside = 2;

                if (Parent.InningNumber > 0) {
                    int overs = Parent.MaximumOvers / 10;
                    int requiredRuns = Parent.RequiredRuns;
                    float runRate = Parent.RequiredRunRate;
                    float maxRate = 0;

                    if (Parent.Mode == GameInstance.GameMode.T20)
                        maxRate = 8;
                    else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45)
                        maxRate = 6;
                    else
                        maxRate = 10;

                    int maxRuns = (int)(maxRate * overs);
                }
            }

            // Counts deep positions whose score is above 1, and the deep limit is capped by that
            // count.
            int deepScoredCount = 0;
            for (int i = 0; i < runs.Count; i++) {
                float[] val = FieldSettingManager.Instance.Position[keys[order[i]]];
                if (val[1] > 0.5f && runs[order[i]] > 1) deepScoredCount++;
            }
            maxOutside = Math.Min(deepScoredCount, maxOutside);

            float leftRuns = 0;
            float rightRuns = 0;
            // totalRuns splits ring scores into eight 45-degree sectors by table angle, so val[0]
            // must stay below 360 to index 0 to 7.
            float[] totalRuns = new float[8];

            List<int> deepGaps = new List<int>();
            for (int i = 0; i < runs.Count; i++) {
                float[] val = FieldSettingManager.Instance.Position[keys[order[i]]];
                // distLeg sums the scores of all ring positions below 1000.
                if (val[1] <= 0.5f && runs[order[i]] < 1000)
                    distLeg += runs[order[i]];

                if (val[1] <= 0.5f && runs[order[i]] > 0 && runs[order[i]] < 1000) {
                    // walign already carries the hand sign and the test below flips by hand again,
                    // so the two cancel. For either hand, leftRuns collects positions with a
                    // negative cosine, limited to scores from 2 to 200.
                    float walign = (float)Math.Cos((val[0] / 360.0f) * Math.PI * 2) * (rightHanded ? 1 : -1);
                    if (runs[order[i]] >= 2 && runs[order[i]] <= 200) {
                        if ((walign < 0 && rightHanded) || (walign > 0 && !rightHanded))
                            leftRuns += runs[order[i]];
                        else
                            rightRuns += runs[order[i]];
                    }

                    totalRuns[(int)(val[0] / 45)] += runs[order[i]];
                }

                // A deep position with a non-negative score becomes a new gap unless an earlier
                // gap is deep, scores above 1 and lies within 45 degrees of it. The difference is
                // taken in raw degrees, so 350 and 10 count as 340 apart.
                if (val[1] > 0.5f && runs[order[i]] >= 0) {
                    bool covered = false;
                    for (int j = 0; j < deepGaps.Count; j++) {
                        if (i != deepGaps[j]) {
                            int idx = deepGaps[j];
                            float[] gapPosition = FieldSettingManager.Instance.Position[keys[order[idx]]];
                            if (gapPosition[1] > 0.5f && runs[order[idx]] > 1 && Math.Abs(val[0] - gapPosition[0]) < 45) {
                                covered = true;
                                break;
                            }
                        }
                    }

                    if (!covered)
                        deepGaps.Add(i);
                }
            }

            // The deep limit cannot exceed the number of distinct deep gaps found above.
            maxOutside = Math.Min(deepGaps.Count, maxOutside);

            int maxInside = 10;
            if (Parent.Mode != GameInstance.GameMode.Test) {
                float ratio = 1;
                float rateWindow = Parent.InningStatistics[Parent.InningNumber].WindowRunRate;
                if (Parent.Mode == GameInstance.GameMode.OneDay) {
                    if (rateWindow > 6)
                        ratio = 1f;
                    else if (rateWindow > 5)
                        ratio = 0.9f;
                    else if (rateWindow > 4)
                        ratio = 0.8f;
                    else
                        ratio = 0.75f;
                }
                else if (Parent.Mode == GameInstance.GameMode.T20) {
                    if (rateWindow > 7)
                        ratio = 1f;
                    else if (rateWindow > 6)
                        ratio = 0.9f;
                    else if (rateWindow > 5)
                        ratio = 0.8f;
                    else ratio = 0.75f;
                }
                else {
                    ratio = 1;
                }
                // For maxOutside up to 5, Ceiling(maxOutside * ratio + 0.5) is never below
                // maxOutside for these ratios. For example 4 * 0.75 + 0.5 = 3.5 rounds up to 4, so
                // maxInside is Fielders - 4. The ratio only lowers the subtraction when maxOutside
                // is 6 or more.
                maxInside = Parent.Fielders - (int)Math.Min(maxOutside, Math.Ceiling(maxOutside * ratio + 0.5f));
            }
            else
                maxInside = Parent.Fielders - maxOutside;

            // maxClose limits non-slip fielders at distance 0.13 or less. Slower scoring allows
            // more, up to 2 for a Test spinner when the window rate is 4 or lower.
            int maxClose = 1;
            if (Parent.Mode == GameInstance.GameMode.Test) {
                if (!spin) {
                    if (Parent.InningStatistics[Parent.InningNumber].WindowRunRate > 3.5f)
                        maxClose = 0;
                    else
                        maxClose = 1;
                }
                else {
                    if (Parent.InningStatistics[Parent.InningNumber].WindowRunRate > 4.5f)
                        maxClose = 0;
                    else if (Parent.InningStatistics[Parent.InningNumber].WindowRunRate > 4)
                        maxClose = 1;
                    else
                        maxClose = 2;
                }
            }
            else if (spin) {
                if (Parent.Mode == GameInstance.GameMode.OneDay) {
                    if (Parent.InningStatistics[Parent.InningNumber].WindowRunRate > 5)
                        maxClose = 0;
                    else
                        maxClose = 1;
                }
                else {
                    if (Parent.InningStatistics[Parent.InningNumber].WindowRunRate > 7)
                        maxClose = 0;
                    else
                        maxClose = 1;
                }
            }

            int inside = 0;
            int close = 0;
            if (Parent.Mode != GameInstance.GameMode.Test)
                maxSlips = Math.Max(0, Math.Min(maxSlips, 4 - maxOutside));
            else {
                if (spin)
                    maxSlips = (int)Math.Max(maxSlips > 0 ? 1 : 0, ((float)maxSlips * ((Pitch.Instance(Parent).Description.Spin - 0.8f) / 0.4f)));
                else
                    maxSlips = (int)Math.Max(maxSlips > 0 ? 1 : 0, ((float)maxSlips * ((Math.Max(Pitch.Instance(Parent).Description.Seam, Pitch.Instance(Parent).Description.Swing) - 0.8f) / 0.4f)));
            }
            
            // One extra leg-side place is allowed when right-side scores exceed left-side scores
            // by more than a quarter.
            int maxLeg = 4;
            if(rightRuns > leftRuns * 1.25f)
                maxLeg++;

            float left = 0;
            float right = 0;
            BatsmanStatistics statistics = null;
            // The lookup throws for a missing batsman, and the empty catch leaves statistics null
            // so the wheel step is skipped.
            try {
                statistics = Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name];
            }
            catch (Exception) {
            }
            // The wheel is read as eight 45-degree sectors starting at 0 degrees, so it needs at
            // least eight entries. Sectors with a non-negative cosine count to the batsman's right
            // for a right-hander and to his left otherwise.
            if (statistics != null && statistics.Wheel != null && statistics.Wheel.Length > 0) {
                for (int i = 0; i < 8; i++) {
                    float angle = ((float)i / 8.0f) * 360.0f;
                    if (Math.Cos((angle / 180.0f) * Math.PI) >= 0) {
                        if (rightHanded)
                            right += statistics.Wheel[i];
                        else
                            left += statistics.Wheel[i];
                    }
                    else {
                        if (rightHanded)
                            left += statistics.Wheel[i];
                        else
                            right += statistics.Wheel[i];
                    }
                }
            }

            if (left + right > 10) {
                if (right / (left + right) > 0.5) {
                    maxLeg = Math.Max(maxLeg, 3);
                }
            }

            List<string> added = new List<string>();

            // A batsman with Timing under 75 keeps at least one slip.
            if (maxSlips == 0 && Cricket.Main.GameObject.PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).Timing/100f < 0.75f) {
                maxSlips = 1;
            }

            // When exactly one slip is allowed, only the position named "2nd slip" can take it;
            // the check is in the loader.
            string allowedSlip = "";
            if (maxSlips == 1)
                allowedSlip = "2nd slip";

            // Beach and sixes games override earlier limits. Sixes sets maxInside to 0, so only
            // deep fielders pass the ring check until the loader raises that limit.
            if (Parent.Mode == GameInstance.GameMode.Beach) {
                maxSlips = 0;
                maxLeg = 2;
            }
            else if (Parent.Mode == GameInstance.GameMode.HongKongSixes) {
                maxSlips = 0;
                maxOutside = 5;
                maxInside = 0;
                maxLeg = 3;
            }

            // These locals and the counters above are captured by the loader, so their values
            // carry over from one run to the next.
            List<string> used = new List<string>();
            float[] tmpScores = new float[keys.Count];
            int[] tmpOrder = new int[keys.Count];
            List<float> tmpSetAngle = new List<float>();
            int behindSquare = 0;

            // loader is declared first so the lambda can pass itself to RemoveLoader once all
            // fielders are placed.
            Action loader = null;
            loader = Game.AddLoader(() => {
                // Completion branch: it runs on the first loader run after fidx reaches the number
                // of fielders.
                if (fidx >= Parent.Fielders) {
                    Game.RemoveLoader(loader);
                    // The cache is keyed by GameInstance and written under a lock; its entry is
                    // cleared and rebuilt with the new OriginalPosition values and position names.
                    lock (cache) {
                        if (!cache.ContainsKey(Parent))
                            cache.Add(Parent, new List<CachePosition>());
                        cache[Parent].Clear();

                        for (int i = 0; i < Parent.Fielders; i++) {
                            cache[Parent].Add(new CachePosition() { Pos = Parent.Fielder[i].OriginalPosition.Copy(), Name = Parent.Fielder[i].FieldPosition });
                        }
                    }
                    if (PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand == PlayerDescription.HandType.Left) FixField();

                    _index = 0;

                    int pref = -1;
                    string important = "1st slip, 2nd slip, 3rd slip, 4th slip, leg slip, short leg, mid-off, mid-on, cover, mid-wicket, short mid-wicket, short cover, point";

                    // playerOrder lists bowling-team players by descending Accuracy, using the
                    // same exchange sort as above.
                    List<int> playerOrder = new List<int>();
                    for (int i = 0; i < TeamManager.Instance.TeamList[Parent.BowlingTeam].Players.Count; i++)
                        playerOrder.Add(i);

                    for (int i = 0; i < playerOrder.Count; i++) {
                        for (int j = i + 1; j < playerOrder.Count; j++) {
                            string name1 = TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[playerOrder[i]];
                            string name2 = TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[playerOrder[j]];
                            if (PlayerDescriptionManager.Instance.List[name2].Accuracy > PlayerDescriptionManager.Instance.List[name1].Accuracy) {
                                int temp = playerOrder[i];
                                playerOrder[i] = playerOrder[j];
                                playerOrder[j] = temp;
                            }
                        }
                    }

                    // adjustFields lists fielder slots by ascending elliptic distance, with each
                    // coordinate divided by the boundary radius on that axis. The most accurate
                    // players are then matched to the nearest spots.
                    List<int> adjustFields = new List<int>();
                    for (int i = 0; i < Parent.Fielders; i++) {
                        // Names are cleared first so both naming passes start from empty slots.
                        Parent.Fielder[i].Name = null;
                        adjustFields.Add(i);
                    }

                    for (int i = 0; i < adjustFields.Count; i++) {
                        for (int j = i + 1; j < adjustFields.Count; j++) {
                            float p1 = (float)Math.Sqrt((Parent.Fielder[adjustFields[i]].Position.X / Field.Instance(Parent).BoundaryRadiusW) * (Parent.Fielder[adjustFields[i]].Position.X / Field.Instance(Parent).BoundaryRadiusW) +
                                (Parent.Fielder[adjustFields[i]].Position.Y / Field.Instance(Parent).BoundaryRadiusH) * (Parent.Fielder[adjustFields[i]].Position.Y / Field.Instance(Parent).BoundaryRadiusH));
                            float p2 = (float)Math.Sqrt((Parent.Fielder[adjustFields[j]].Position.X / Field.Instance(Parent).BoundaryRadiusW) * (Parent.Fielder[adjustFields[j]].Position.X / Field.Instance(Parent).BoundaryRadiusW) +
                                (Parent.Fielder[adjustFields[j]].Position.Y / Field.Instance(Parent).BoundaryRadiusH) * (Parent.Fielder[adjustFields[j]].Position.Y / Field.Instance(Parent).BoundaryRadiusH));

                            if (p2 < p1) {
                                int temp = adjustFields[i];
                                adjustFields[i] = adjustFields[j];
                                adjustFields[j] = temp;
                            }
                        }
                    }

                    // First pass: a player is named only when his preferred position matches the
                    // next open slot in adjustFields, not any slot. Naming adds 0.001 * (stamina /
                    // 10)^2 to stamina, capped at 10, so stamina 8 becomes 8.00064.
                    for (int i = 0; i < TeamManager.Instance.TeamList[Parent.BowlingTeam].Players.Count; i++) {
                        string name = TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[playerOrder[i]];
                        string fp = Parent.Fielder[adjustFields[_index]].FieldPosition;
                        if (PlayerDescriptionManager.Instance.List[name].PreferredFieldPosition != null &&
                            PlayerDescriptionManager.Instance.List[name].PreferredFieldPosition == fp) {
                            Parent.Fielder[adjustFields[_index]].Name = name;
                            Parent.Fielder[adjustFields[_index]].Stamina = Math.Min(Parent.Fielder[adjustFields[_index]].Stamina + (0.001f * (Parent.Fielder[adjustFields[_index]].Stamina / 10f) * (Parent.Fielder[adjustFields[_index]].Stamina / 10f)), 10);
                            _index++;
                        }
                    }

                    // Second pass: remaining players, excluding the bowler, the wicketkeeper and
                    // anyone already named, fill the next open slots in distance order. The loop
                    // stops after the last slot is filled.
                    for (int i = 0; i < TeamManager.Instance.TeamList[Parent.BowlingTeam].Players.Count; i++) {
                        string name = TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[playerOrder[i]];
                        bool add = true;
                        if (name.CompareTo(Parent.Bowler.Name) == 0 || name.CompareTo(Parent.Bowler.Name) == 0 || name.CompareTo(Parent.WicketKeeper.Name) == 0)
                            add = false;

                        if (Parent.Fielder[adjustFields[_index]].Name != null)
                            add = false;

                        for (int f = 0; f < Parent.Fielders; f++) {
                            if (name.Equals(Parent.Fielder[f].Name))
                                add = false;
                        }

                        if (add) {
                            Parent.Fielder[adjustFields[_index]].Name = name;
                            Parent.Fielder[adjustFields[_index]].Stamina = Math.Min(Parent.Fielder[adjustFields[_index]].Stamina + 0.001f * (Parent.Fielder[adjustFields[_index]].Stamina / 10f) * (Parent.Fielder[adjustFields[_index]].Stamina/10f), 10);
                            float p1 = (float)Math.Sqrt((Parent.Fielder[adjustFields[_index]].Position.X / Field.Instance(Parent).BoundaryRadiusW) * (Parent.Fielder[adjustFields[_index]].Position.X / Field.Instance(Parent).BoundaryRadiusW) +
                                (Parent.Fielder[adjustFields[_index]].Position.Y / Field.Instance(Parent).BoundaryRadiusH) * (Parent.Fielder[adjustFields[_index]].Position.Y / Field.Instance(Parent).BoundaryRadiusH));
                            _index++;

                            if (_index > Parent.Fielders - 1)
                                break;
                        }
                    }

                    for (int i = 0; i < Parent.Fielders; i++) {
                        float p1 = (float)Math.Sqrt((Parent.Fielder[i].Position.X / Field.Instance(Parent).BoundaryRadiusW) * (Parent.Fielder[i].Position.X / Field.Instance(Parent).BoundaryRadiusW) +
                            (Parent.Fielder[i].Position.Y / Field.Instance(Parent).BoundaryRadiusH) * (Parent.Fielder[i].Position.Y / Field.Instance(Parent).BoundaryRadiusH));
                        string name = Parent.Fielder[i].Name;
                    }

                    List<string> fit = new List<string>();
                    List<string> changed = new List<string>();
                    List<string> removed = new List<string>();
                    // lastFieldPositions is nested by bowler, then facing batsman, then bowler
                    // again. Missing levels are created before use.
                    if (!Parent.InningStatistics[Parent.InningNumber].lastFieldPositions.ContainsKey(Parent.Bowler.Name))
                        Parent.InningStatistics[Parent.InningNumber].lastFieldPositions.Add(Parent.Bowler.Name, new Dictionary<string, Dictionary<string, List<string>>>());
                    if (!Parent.InningStatistics[Parent.InningNumber].lastFieldPositions[Parent.Bowler.Name].ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name)) {
                        Parent.InningStatistics[Parent.InningNumber].lastFieldPositions[Parent.Bowler.Name].Add(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name,
                            new Dictionary<string, List<string>>());
                    }
                    Dictionary<string, List<string>> batMap = Parent.InningStatistics[Parent.InningNumber].lastFieldPositions[Parent.Bowler.Name][Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name];
                    for (int i = 0; i < Parent.Fielders; i++) {
                        fit.Add(Parent.Fielder[i].FieldPosition);
                        // changed collects positions that are absent from the list stored for this
                        // bowler and batsman.
                        if (!batMap.ContainsKey(Parent.Bowler.Name) || !batMap[Parent.Bowler.Name].Contains(Parent.Fielder[i].FieldPosition)) {
                            changed.Add(Parent.Fielder[i].FieldPosition);
                        }
                    }

                    if (!batMap.ContainsKey(Parent.Bowler.Name))
                        batMap.Add(Parent.Bowler.Name, null);
                    // The stored list is replaced by this layout, so the next comparison is
                    // against the latest field.
                    batMap[Parent.Bowler.Name] = fit;

                    _index = 0;
                    // The wicketkeeper is set to Waiting and HasSetField raised before the
                    // callback, so the callback sees a finished field.
                    Parent.WicketKeeper.State = Cricket.Main.GameObject.Player.PlayerState.Waiting;
                    HasSetField = true;
                    if (callback != null) callback();
                    return;
                }

                // Progress drawing runs on the first call and whenever UICore.ShouldUpdateLoader
                // is set. A full view gets the plain loader; otherwise a progress bar shows fidx
                // out of Fielders. Quick simulation turns rendering off instead.
                if (UICore.ShouldUpdateLoader || first) {
                    first = false;
                    if (!Parent.QuickSim) {
                        UICore.ShowedLoader = false;
                        bool rendered = Parent.Display(-1, false);
                        if (!rendered)
                            OpenGL.Clear();

                        OpenGL.Init2D(true, -1, -1);
                        if (rendered)
                            UICore.ShowLoader(false, false);
                        else
                            UICore.ShowProgress(fidx, Parent.Fielders, "Updating field settings", true, false, true, true);

                        OpenGL.Stop2D();
                    }
                    else {
                        Game.shouldRender = false;
                    }
                }
                else {
                    Game.suppressNextRender = true;
                }

                // tmpScores is indexed by position and tmpOrder is sorted again on every run, but
                // runs does not change inside the loader, so the ranking is the same each time.
                for (int i = 0; i < runs.Count; i++) {
                    tmpOrder[i] = order[i];
                    tmpScores[tmpOrder[i]] = runs[order[i]];
                }
                for (int i = 0; i < runs.Count; i++) {
                    for (int j = i + 1; j < runs.Count; j++) {
                        if (tmpScores[tmpOrder[j]] > tmpScores[tmpOrder[i]]) {
                            int temp = tmpOrder[i];
                            tmpOrder[i] = tmpOrder[j];
                            tmpOrder[j] = temp;
                        }
                    }
                }

                // Candidates are tried from highest score down; the first one that passes every
                // check is placed and ends this run.
                for (int i = 0; i < runs.Count; i++) {
                    bool skip = false;
                    for (int j = 0; j < banned.Count; j++) {
                        if (keys[tmpOrder[i]].IndexOf(banned[j]) != -1)
                            skip = true;
                    }
                    if (!skip) {
                        float[] val = FieldSettingManager.Instance.Position[keys[tmpOrder[i]]];
                        float angle = (float)((val[0] / 360.0f) * Math.PI * 2);
                        float dist = val[1];
                        // Ring positions start pulled inwards: 0.5 of table distance for multi-day
                        // games, 0.8 otherwise. LastAggro adds up to 0.1, so LastAggro 100 in a
                        // Test gives 0.55. Deep positions and those under 0.3 keep full distance.
                        float alter = (Parent.MaxDays > 1 ? 0.5f : 0.8f) + Math.Min(0.1f, Parent.InningStatistics[Parent.InningNumber].LastAggro / 200.0f * 0.1f);

                        if (dist > 0.5f) alter = 1;
                        if (dist < 0.3f) alter = 1;
                        if (alter > 1) alter = 1;
                        if (alter < 0.2f) alter = 0.2f;

                        bool legSide = false;
                        // Positive cosine means leg side and non-positive sine means behind
                        // square. Once two behind-square leg fielders are placed, such candidates
                        // are skipped.
                        if (Math.Cos(angle) > 0) {
                            legSide = true;
                            if (Math.Sin(angle) <= 0 && behindSquare + 1 > 2)
                                continue;
                        }

                        // maxOff is the off-side capacity. It starts at 9 - maxLeg and is rebalanced
                        // with maxLeg every 100 passes.
                        int maxOff = 9 - maxLeg;
                        // The lower bound is raised here from 0.2 to 0.5 for this provisional
                        // spot.
                        if (alter < 0.5f) alter = 0.5f;
                        if (alter > 1f) alter = 1f;
                        // The spot lies on an ellipse around the pitch, at dist * alter of each
                        // boundary radius. Slips for spinners sit at a quarter of table distance
                        // with no alter.
                        float targetx = (float)(Pitch.Instance(Parent).Position.X + Math.Cos(angle) * (dist * Field.Instance(Parent).BoundaryRadiusW* alter));
                        float targety = (float)(Pitch.Instance(Parent).Position.Y + Math.Sin(angle) * (dist * Field.Instance(Parent).BoundaryRadiusH * alter));
                        if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.LegSpin ||
                            PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin) {
                            if (keys[tmpOrder[i]].IndexOf("slip") != -1) {
                                targetx = (float)(Pitch.Instance(Parent).Position.X + Math.Cos(angle) * (dist / 4f * Field.Instance(Parent).BoundaryRadiusW));
                                targety = (float)(Pitch.Instance(Parent).Position.Y + Math.Sin(angle) * (dist / 4f * Field.Instance(Parent).BoundaryRadiusH));
                            }
                        }

                        // Non-slip spots are shifted by half the pitch width and length; slip
                        // spots are not shifted.
                        if (keys[tmpOrder[i]].ToLower().IndexOf("slip") == -1) {
                            targetx += PitchDescription.PITCH_WIDTH / 2;
                            targety += PitchDescription.PITCH_LENGTH / 2;
                        }
                        
                        bool reject = false;
                        // Outside Test, during the first 10 passes and while the deep quota is
                        // unfilled, ring candidates skip every check and placement below, so deep
                        // spots fill first.
                        if (Parent.Mode == GameInstance.GameMode.Test ||
                            !(outsideRing < maxOutside && val[1] <= 0.5f && pass < 10)) {
                            if (keys[tmpOrder[i]].IndexOf("silly") != -1 || keys[tmpOrder[i]].IndexOf("short") != -1) {
                                // spotSide is the spot's side of the pitch, flipped for a
                                // left-handed batsman so it is relative to the batsman.
                                float spotSide = Math.Sign(targetx - Pitch.Instance(Parent).Position.X);

                                if (PlayerDescriptionManager.Instance.List[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name].BattingHand == PlayerDescription.HandType.Left) spotSide *= -1;

                                float moveSign = 0;
                                // A right-arm off-spinner gives +1 and a left-arm one -1; a
                                // leg-spinner gives 0, so the side test below never rejects for
                                // leg-spin.
                                if (spin) {
                                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin) {
                                        if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingHand == PlayerDescription.HandType.Right)
                                            moveSign = 1;
                                        else
                                            moveSign = -1;
                                    }
                                }
                                else {
                                    // For pace, the larger of seam and swing movement each way is
                                    // signed by bowling hand, and the larger movement sets the
                                    // sign. Right-arm leg movement 2 against off movement 3 gives
                                    // -1.
                                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingHand == PlayerDescription.HandType.Right)
                                        moveSign = Math.Max(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamLeg, PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingLeg);
                                    else
                                        moveSign = -Math.Max(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamLeg, PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingLeg);

                                    float offMove = 0;
                                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).BowlingHand == PlayerDescription.HandType.Right)
                                        offMove = -Math.Max(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamOff, PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingOff);
                                    else
                                        offMove = Math.Max(PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSeamOff, PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).MaxSwingOff);

                                    if (Math.Abs(moveSign) > Math.Abs(offMove))
                                        moveSign = Math.Sign(moveSign);
                                    else
                                        moveSign = Math.Sign(offMove);
                                }

                                // Outside Test, silly and short spots are skipped; in Test they
                                // are skipped when the movement sign points away from the spot's
                                // side.
                                if (Parent.Mode != GameInstance.GameMode.Test || (moveSign != 0 && Math.Sign(moveSign) != spotSide)) continue;
                            }

                            // Spacing is checked only against fielders already placed on the same
                            // side. The gap is measured from the table angle of each placed
                            // fielder.
                            for (int j = 0; j < setAngle.Count; j++) {
                                float cos1 = (float)Math.Cos(angle);
                                float cos2 = (float)Math.Cos(setAngle[j]);
                                if (Math.Sign(cos1) == Math.Sign(cos2)) {
                                    if (keys[tmpOrder[i]].IndexOf("slip") == -1 && dist > 0.1f && dist <= 0.5f && setDist[j] <= 0.5f && setDist[j] > 0.1f) {
                                        // The minimum ring gap is 45 - pass/2 degrees, floored at
                                        // 15 (10 in quick simulation). Pass 20 needs 35 degrees;
                                        // pass 70 needs only the floor.
                                        if (Diff(angle, setAngle[j]) < (Math.Max(Parent.QuickSim ? 10 : 15, 45 - pass / 2)) / 360.0f * Math.PI * 2) {
                                            reject = true;
                                            break;
                                        }
                                    }

                                    // Deep fielders need a gap of 45 - pass degrees, floored at
                                    // 35, so pass 10 and later use 35.
                                    if (dist > 0.5f && setDist[j] > 0.5f && Diff(angle, setAngle[j]) < (Math.Max(35, 45 - pass))/ 360.0f * Math.PI * 2) {
                                        reject = true;
                                        break;
                                    }
                                }
                            }

                            // Leg side is capped at maxLeg fielders. Once two leg fielders are
                            // placed, no further deep leg fielder is allowed until pass 1000.
                            if (legSide && leg > maxLeg - 1 || (legSide && leg > 1 && dist > 0.5f && pass < 1000))
                                reject = true;

                            if (!legSide && off > maxOff - 1)
                                reject = true;

                            // This runs for every candidate checked, so maxInside can grow several
                            // times in one run while the off side is full.
                            if (off >= maxOff && leg > 1)
                                maxInside++;

                            // After pass 5, a full ring moves one place from the deep quota to the
                            // ring.
                            if (pass > 5) {
                                if (inside >= maxInside) {
                                    maxInside++;
                                    maxOutside--;
                                }

                                // maxOff is rebuilt from maxLeg for each candidate, so only the
                                // change to maxLeg lasts. The step runs for every candidate
                                // checked during a pass that is a multiple of 100.
                                if (pass % 100 == 0) {
                                    if (maxOff < maxLeg) {
                                        maxOff++;
                                        maxLeg--;
                                    }
                                    else if (maxLeg < maxOff && maxLeg < 4) {
                                        maxOff--;
                                        maxLeg++;
                                    }
                                }
                            }

                            // The deep quota is strict outside Test; in Test it is relaxed from
                            // pass 1000.
                            if (dist > 0.5f && outsideRing + 1 > maxOutside) {
                                if (pass < 1000 || Parent.Mode != GameInstance.GameMode.Test)
                                    reject = true;
                            }
                            // Outside Test, spots nearer than 0.2 are rejected, which also keeps
                            // out slips below that distance.
                            if (dist < 0.2 && Parent.mode != GameInstance.GameMode.Test)
                                reject = true;
                            if (dist <= 0.5f && inside + 1 > maxInside)
                                reject = true;
                            if (dist <= 0.13f && close >= maxClose && keys[tmpOrder[i]].IndexOf("slip") == -1)
                                reject = true;

                            // Names containing "slip" or "fly" share the same slips counter
                            // against maxSlips.
                            if (keys[tmpOrder[i]].IndexOf("slip") != -1 || keys[tmpOrder[i]].IndexOf("fly") != -1) {
                                if (slips + 1 > maxSlips)
                                    reject = true;
                            }

                            // A spinner gets at most one slip.
                            if (keys[tmpOrder[i]].IndexOf("slip") != -1 && slips > 0) {
                                if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.LegSpin ||
                                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin) {
                                    reject = true;
                                }
                            }

                            // Each position name can be used once per layout.
                            if (added.Contains(keys[tmpOrder[i]]))
                                reject = true;

                            if (keys[tmpOrder[i]].IndexOf("slip") != -1 && allowedSlip.Length > 0 && keys[tmpOrder[i]].CompareTo(allowedSlip) != 0)
                                reject = true;
                            
                            // Outside Test, only numbered slips up to "2nd" pass. Slip names that
                            // do not start with a digit are rejected.
                            if (keys[tmpOrder[i]].IndexOf("slip") != -1 && Parent.Mode != GameInstance.GameMode.Test) {
                                if (!char.IsDigit(keys[tmpOrder[i]][0]) || int.Parse(keys[tmpOrder[i]][0]+"") > 2)
                                    reject = true;
                            }

                            if (!reject) {
                                float tableAngle = angle;
                                // Ring spots may be turned toward the batsman's scoring shots;
                                // tableAngle keeps the unadjusted angle for spacing and sector
                                // lookups.
                                if (dist <= 0.5f) {
                                    int facing = Parent.InningStatistics[Parent.InningNumber].Facing;
                                    try {
                                        if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.Batsman[facing].Name)) {
                                            BatsmanStatistics summary = Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[facing].Name];
                                            float weight = 1;
                                            List<string> found = new List<string>();
                                            if (summary.ScoringShots != null) {
                                                int totalScored = 0;
                                                // totalScored sums the run values of shots whose
                                                // direction (first point minus last point) lies
                                                // within 15 degrees of this spot. The spot's
                                                // direction is scaled by the boundary radii, and
                                                // slips and spots at 0.2 or nearer are excluded.
                                                foreach (int rval in summary.ScoringShots.Keys) {
                                                    for (int k = 0; k < summary.ScoringShots[rval].Count; k++) {
                                                        if (summary.ScoringShots[rval][k].Count > 1 &&
                                                            summary.ScoringShots[rval][k][0] != null && summary.ScoringShots[rval][k][summary.ScoringShots[rval][k].Count - 1] != null)
                                                        {
                                                            float mx = (summary.ScoringShots[rval][k][0].X - summary.ScoringShots[rval][k][summary.ScoringShots[rval][k].Count - 1].X);
                                                            float my = (summary.ScoringShots[rval][k][0].Y - summary.ScoringShots[rval][k][summary.ScoringShots[rval][k].Count - 1].Y);
                                                            float mangle = (float)Math.Atan2(my, mx);

                                                            float impactx = (float)Math.Cos(tableAngle) * Field.Instance(Parent).BoundaryRadiusW * dist;
                                                            float impacty = (float)Math.Sin(tableAngle) * Field.Instance(Parent).BoundaryRadiusH * dist;
                                                            float impact = (float)Math.Atan2(impacty, impactx);

                                                            if (keys[tmpOrder[i]].IndexOf("slip") == -1 && dist > 0.2f && Diff(mangle, impact) < 15.0f / 360.0f * ((float)Math.PI * 2.0f)) {
                                                                totalScored += rval;
                                                            }
                                                        }
                                                    }

                                                }
                                                float sumX = (float)Math.Cos(tableAngle);
                                                float sumY = (float)Math.Sin(tableAngle);
                                                // The blend starts from the spot's own unit
                                                // direction and adds one term per matching shot,
                                                // each mixing table and shot direction by rval /
                                                // totalScored. With totalScored 6, a four adds one
                                                // third of the table direction and two thirds of the
                                                // shot direction.
                                                foreach (int rval in summary.ScoringShots.Keys) {
                                                    for (int k = 0; k < summary.ScoringShots[rval].Count; k++) {
                                                        if (summary.ScoringShots[rval][k].Count > 1 &&
                                                            summary.ScoringShots[rval][k][0] != null && summary.ScoringShots[rval][k][summary.ScoringShots[rval][k].Count - 1] != null) {
                                                            float mx = (summary.ScoringShots[rval][k][0].X - summary.ScoringShots[rval][k][summary.ScoringShots[rval][k].Count - 1].X);
                                                            float my = (summary.ScoringShots[rval][k][0].Y - summary.ScoringShots[rval][k][summary.ScoringShots[rval][k].Count - 1].Y);
                                                            float len = (float)Math.Sqrt(mx * mx + my * my);
                                                            if (len > 0) {
                                                                mx /= len;
                                                                my /= len;
                                                            }
                                                            float mangle = (float)Math.Atan2(my, mx);

                                                            float impactx = (float)Math.Cos(tableAngle);
                                                            float impacty = (float)Math.Sin(tableAngle);
                                                            float impact = (float)Math.Atan2(impacty, impactx);
                                                            // key marks a shot as "runs:index" so the same shot
                                                            // is blended at most once.
                                                            string key = rval.ToString() + ":" + k.ToString();

                                                            // After normalising, |mx| is at most 1, so this test
                                                            // passes when |my| is no larger than |mx|, or when
                                                            // the vector has zero length.
                                                            if ((!(Math.Abs(mx) < 60 && Math.Abs(my) > (Math.Abs(mx))))) {
                                                                if (!found.Contains(key) && keys[tmpOrder[i]].IndexOf("slip") == -1 && dist > 0.2f && Diff(mangle, impact) < 15.0f / 360.0f * ((float)Math.PI * 2.0f)) {
                                                                    found.Add(key);
                                                                    if (totalScored > 0) {
                                                                        float regular = ((float)rval) / ((float)totalScored);
                                                                        sumX += (float)Math.Cos(tableAngle) * (1f - regular) + (float)Math.Cos(mangle) * regular;
                                                                        sumY += (float)Math.Sin(tableAngle) * (1f - regular) + (float)Math.Sin(mangle) * regular;
                                                                        weight += regular;
                                                                        
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                }

                                                angle = (float)Math.Atan2(sumY, sumX);
                                            }
                                            // The adjusted angle reverts to the table angle if it
                                            // lands within 10 degrees of an earlier adjusted
                                            // angle. It also reverts within 5 degrees of an
                                            // earlier table angle.
                                            for (int j = 0; j < tmpSetAngle.Count; j++) {
                                                if (Diff(angle, tmpSetAngle[j]) < 10.0f / 360.0f * ((float)Math.PI * 2.0f)) {
                                                    weight = 1;
                                                    angle = tableAngle;
                                                    found.Clear();
                                                    break;
                                                }
                                            }
                                            if (weight > 1) {
                                                for (int j = 0; j < setAngle.Count; j++) {
                                                    if (Diff(angle, setAngle[j]) < 5.0f / 360.0f * ((float)Math.PI * 2.0f)) {
                                                        weight = 1;
                                                        angle = tableAngle;
                                                        found.Clear();
                                                        break;
                                                    }
                                                }
                                            }
                                            if (weight > 1)
                                                used.AddRange(found);
                                        }
                                    }
                                    catch (Exception) {
                                    }
                                }

                                added.Add(keys[tmpOrder[i]]);
                                if (keys[tmpOrder[i]].IndexOf("slip") != -1)
                                {
                                    slips++;
                                    PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Slip = true;
                                }
                                if (keys[tmpOrder[i]].IndexOf("fly") != -1)
                                    slips++;
                                // Deep spots raise outsideRing; ring spots raise inside and get a
                                // new depth from their sector's scoring.
                                if (dist > 0.5f) {
                                    outsideRing++;
                                }
                                else {
                                    inside++;
                                    if (runs[tmpOrder[i]] < 1000 && runs[tmpOrder[i]] > 0) {
                                        // Uses the same 45-degree sector as the totalRuns fill,
                                        // since tableAngle is val[0] in radians.
                                        int index = (int)((tableAngle / Math.PI * 180.0) / 45);
                                        // Depth shrinks by the spot's share of its sector score,
                                        // times 0.75 in Test or 0.575 otherwise. A score of 30 in
                                        // a 60-run sector outside Test gives 1 - 0.2875 = 0.7125.
                                        alter = 1 - (Parent.Mode == GameInstance.GameMode.Test ? 0.75f : 0.575f) * Math.Min(1, runs[tmpOrder[i]] / totalRuns[index]);
                                        int aggro = Parent.InningStatistics[Parent.InningNumber].Facing;

                                        if (Parent.Mode == GameInstance.GameMode.Test)
                                            alter *= 0.975f;

                                        // The depth is multiplied by a factor between 0.975 and
                                        // 1.0 taken from r.NextDouble().
                                        alter *= 0.975f + (float)r.NextDouble() * 0.025f;
                                        float runRate = Math.Min(Parent.InningStatistics[Parent.InningNumber].NameWindowRunRate(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name),
                                            Math.Max(Parent.InningStatistics[Parent.InningNumber].RunRate, Parent.InningStatistics[Parent.InningNumber].WindowRunRate));
                                        if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name)) {
                                            int fourCount = 0;
                                            int otherRuns = 0;
                                            BatsmanStatistics summary = Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[Parent.InningStatistics[Parent.InningNumber].Facing].Name];
                                            if (summary.ScoringShots != null) {
                                                // Counts fours and other runs from shots within 30
                                                // degrees of the final angle. Here the direction
                                                // runs from the first point to the last.
                                                for (int rval = 1; rval < 5; rval++) {
                                                    if (summary.ScoringShots.ContainsKey(rval) && summary.ScoringShots[rval] != null) {
                                                        for (int k = 0; k < summary.ScoringShots[rval].Count; k++) {
                                                            if (summary.ScoringShots[rval][k] != null && summary.ScoringShots[rval][k].Count > 2) {
                                                                float mx = (summary.ScoringShots[rval][k][summary.ScoringShots[rval][k].Count - 1].X - summary.ScoringShots[rval][k][0].X);
                                                                float my = (summary.ScoringShots[rval][k][summary.ScoringShots[rval][k].Count - 1].Y - summary.ScoringShots[rval][k][0].Y);
                                                                float shotAngle = (float)Math.Atan2(my, mx);
                                                                if (Diff(shotAngle, angle) < Math.PI / 6) {
                                                                    if (rval == 4)
                                                                        fourCount++;
                                                                    else
                                                                        otherRuns += rval;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            int total = otherRuns + fourCount * 4;
                                            // Faster scoring pushes the spot back: alter moves
                                            // toward 1 by runRate / (5 + 2 * maxOutside). 0.7 at
                                            // rate 6 with two deep fielders becomes 0.9.
                                            alter += (1 - alter) * runRate / ((5 + maxOutside * 2.0f));
                                            if (alter > 1) alter = 1;
                                            if (total > 0) {
                                                // Subtracts 0.125 times one minus fours per run. One
                                                // four among 10 runs removes 0.1125.
                                                alter -= ((1 - (float)fourCount / total) * 0.125f);
                                                if (alter > 1) alter = 1;
                                            }
                                        }
                                    }

                                    // Keeps a ring spot at least 0.2 of the boundary out and alter
                                    // between 0.575 and 1; dist 0.3 with alter 0.6 becomes 0.667.
                                    if (dist * alter < 0.2f) alter = 0.2f / dist;
                                    if (dist > 0.5f && dist * alter < 0.4f) alter = 0.4f / dist;
                                    if (alter < 0.575f) alter = 0.575f;
                                    if (alter > 1f) alter = 1f;

                                    // The final spot uses the adjusted angle and depth, with the
                                    // same pitch offset and spinner slip rule as the provisional
                                    // spot.
                                    targetx = (float)(Pitch.Instance(Parent).Position.X + Math.Cos(angle) * (dist * Field.Instance(Parent).BoundaryRadiusW * alter));
                                    targety = (float)(Pitch.Instance(Parent).Position.Y + Math.Sin(angle) * (dist * Field.Instance(Parent).BoundaryRadiusH * alter));
                                    if (keys[tmpOrder[i]].ToLower().IndexOf("slip") == -1) {
                                        targetx += PitchDescription.PITCH_WIDTH / 2;
                                        targety += PitchDescription.PITCH_LENGTH / 2;
                                    }
                                    if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.LegSpin ||
                                        PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type == PlayerDescription.BowlerType.OffSpin) {
                                        if (keys[tmpOrder[i]].IndexOf("slip") != -1) {
                                            targetx = (float)(Pitch.Instance(Parent).Position.X + Math.Cos(angle) * (dist / 4f * Field.Instance(Parent).BoundaryRadiusW));
                                            targety = (float)(Pitch.Instance(Parent).Position.Y + Math.Sin(angle) * (dist / 4f * Field.Instance(Parent).BoundaryRadiusH));
                                        }
                                    }
                                }

                                // Only a fielder still at the origin is moved at once; others keep
                                // Position and receive the new spot as OriginalPosition.
                                if (Parent.Fielder[fidx].Position.Sub(Vector3D.Zero).Length() < 0.001f)
                                    Parent.Fielder[fidx].Position = new Vector3D(targetx, targety, 0);
                                Parent.Fielder[fidx].OriginalPosition = new Vector3D(targetx, targety, 0);

                                Parent.Fielder[fidx].FieldPosition = keys[tmpOrder[i]];

                                if (dist <= 0.13f)
                                    close++;

                                // tmpSetAngle keeps adjusted angles and setAngle keeps table
                                // angles; the spacing and reversion checks read them separately.
                                tmpSetAngle.Add(angle);
                                setAngle.Add(tableAngle);
                                setDist.Add(dist);
                                fidx++;
                                if (legSide) {
                                    if (dist < 0.5f) maxLegOutside = true;
                                    firstLeg = false;
                                    // Behind-square count uses the adjusted angle, while the skip
                                    // test above uses the table angle.
                                    if (Math.Sin(angle) <= 0)
                                        behindSquare++;
                                    leg++;
                                }
                                else
                                    off++;

                                // At most one fielder is placed per run; fidx has already advanced
                                // to the next slot.
                                break;
                            }
                        }
                    }
                }

                // If the deep and ring quotas leave a fielder unaccounted for, the ring quota
                // grows by one per run. With 9 fielders, 3 deep and 5 ring it becomes 6.
                if (maxOutside + maxInside <= Parent.Fielders - 1)
                    maxInside++;

                // pass counts loader runs and drives the loosening of the spacing, deep-leg and
                // quota rules.
                pass++;

                if (!Parent.QuickSim) {
                    if (pass == 1 || pass%5 == 0) {
                        if (Parent.Child.Count == 0 && Parent.Index == -1) {
                            _ = Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count;
                        }
                    }
                }
            }, true, true);
            // Returns as soon as the loader is registered; placement finishes across later loader
            // runs.
            return false;
        }
    }
}
