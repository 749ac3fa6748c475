/*
 * Builds and runs the all-round records screen, which lists players who have at least 50 runs and
 * 10 wickets in the current game mode, ranked by the Diff property with batting average as the
 * tie-break. SetupStats filters and orders the player names into valid, and CreateMenu turns that
 * list into menu rows, so SetupStats must run first. Each row shows runs, wickets and batting
 * average minus bowling average, and a player in expanded also gets batting and bowling detail
 * cells plus form graphs. ProcessInput builds the screen on its first call and afterwards rebuilds
 * it whenever the team filter or the season/all-time view changes.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    /// <summary>
    /// cumulative picks which figures are used: true reads the career totals from
    /// GetTotalCareer(Parent.Mode), false reads the PlayerDescription properties directly. A team
    /// of 0 means no team filter.
    /// </summary>
    [Serializable]
    public class GameStateGamePlayerAllroundRecords : GameStateGamePlayerBaseRecords
    {
        #region Public constructors

        /// <summary>
        /// Only stores settings here; the player list and menu are first built by the first
        /// ProcessInput call, which is triggered by firstRun.
        /// </summary>
        public GameStateGamePlayerAllroundRecords(bool cumulative) : base()
        {
            this.cumulative = cumulative;
            this.shouldAnimate = false;
            this.enterAnimate = false;
            this.firstRun = true;
            // The two tutorial lists are parallel, with one entry each, so the single message is
            // paired with index -1.
            this.tutorialIndex = new List<int>() { -1 };
            this.tutorialText = new List<string>() { "Players who have scored 50 runs and 10 wickets or more will be listed here." };
        }

        #endregion

        #region Public overrides

        /// <summary>
        /// Scroll input is ignored on this screen.
        /// </summary>
        public override void DidScroll(int dir)
        {
        }

        /// <summary>
        /// Rebuilds both the pullout and the main option list from scratch, reading the current
        /// valid, team, cumulative and expanded values. It needs SetupStats to have filled valid
        /// first.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            _pullout = new List<MenuOption>();

            pulloutFromLeft = false;

            int topPointer = 0;
            // The season/all-time toggle (id 9000) exists only in career mode and is labelled with
            // the view it switches to, not the current one. Outside career mode, BATTING is the
            // top pullout button.
            if (Parent.IsCareer)
            {
                _pullout.Add(new MenuOption(0, topPointer, UICore.BUTTON_WIDTH, topPointer + UICore.BUTTON_HEIGHT, cumulative ? "SEASON" : "ALL TIME", 9000, false));
                topPointer += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }
            _pullout.Add(new MenuOption(0, topPointer, UICore.BUTTON_WIDTH, topPointer + UICore.BUTTON_HEIGHT, "BATTING", 9001, false));
            topPointer += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _pullout.Add(new MenuOption(0, topPointer, UICore.BUTTON_WIDTH, topPointer + UICore.BUTTON_HEIGHT, "BOWLING", 9002, false));
            topPointer += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;



            _option = new List<MenuOption>();
            topPointer = 60;

            // Ids 0 and 1 step the team filter down and up. The flags team > 0 and team <
            // GetTeamCount() - 1 are the only bound on team, because ProcessInput does no
            // clamping.
            AddMultioptionButton(35, topPointer, OpenGL.INNER_WIDTH - 35, topPointer + UICore.BUTTON_HEIGHT, 0, team > 0, 1, team < GetTeamCount() - 1, cumulative ? "ALL TIME" : "SEASON", team == 0 ? "ALL TEAMS" : GetTeam(team), null, 9999);
            topPointer += UICore.BUTTON_HEIGHT + 5;

            // header remembers the y position of the column-title row, which is filled in after
            // the loop, and 30 pixels are reserved for it.
            int header = topPointer;
            topPointer += 30;

            int count = 0;
            foreach (string player in valid)
            {
                int matches = 0;
                int wickets = 0;
                int runorage = 0;
                int balls = 0;
                string best = "-";
                float ave = -1;
                float econ = -1;
                float sr = -1;
                int fwh = 0;
                int twh = 0;

                PlayerDescription desc = PlayerDescriptionManager.Instance.List[player];
                // Bowling figures come from the all-time totals or the season values. For season,
                // matches is set to -1 so that GAMES later shows "-".
                if (cumulative)
                {
                    CareerDescription combined = PlayerDescriptionManager.Instance.List[player].GetTotalCareer(Parent.Mode);

                    matches = combined.matches;
                    wickets = combined.wickets;
                    runorage = combined.runsConceded;
                    balls = combined.balls;
                    best = combined.bWickets > 0 ? combined.bWickets.ToString() + "/" + combined.bRuns.ToString() : "-";
                    ave = combined.BowlingAve;
                    econ = combined.Econ;
                    sr = combined.BowlingSR;
                    // The two haul counters depend on the mode: Test shows five- and ten-wicket
                    // hauls, while other modes show four- and five-wicket hauls, matching the
                    // labels chosen further down.
                    fwh = this.Parent.Mode == GameInstance.GameMode.Test ? combined.fwHauls : combined.fwHauls2;
                    twh = this.Parent.Mode == GameInstance.GameMode.Test ? combined.twHauls : combined.fwHauls;
                }
                else
                {
                    matches = -1;
                    wickets = desc.Wickets;
                    runorage = desc.RunsConceded;
                    balls = desc.Balls;
                    best = desc.MostWickets > 0 ? desc.MostWickets.ToString() + "/" + desc.MostRuns.ToString() : "-";
                    ave = desc.BowlingAverage;
                    econ = desc.BowlingEconomy;
                    sr = desc.BowlingStrikeRate;
                    fwh = this.Parent.Mode == GameInstance.GameMode.Test ? desc.FiveWicketHauls : desc.FourWicketHauls;
                    twh = this.Parent.Mode == GameInstance.GameMode.Test ? desc.TenWicketHauls : desc.FiveWicketHauls;
                }


                int innings = 0;
                int notOut = 0;
                int runs = 0;
                string bestBat = "-";
                float avb = -1;
                float sr2 = -1;
                int h = 0;
                int f = 0;
                int four = 0;
                int six = 0;
                if (cumulative)
                {
                    CareerDescription combined = PlayerDescriptionManager.Instance.List[player].GetTotalCareer(Parent.Mode);

                    innings = combined.innings;
                    notOut = combined.notOuts;
                    runs = combined.runs;
                    bestBat = combined.highestScore.ToString() + (combined.highestNotOut ? "*" : "");
                    avb = combined.BattingAve;
                    // In all-time view the batting strike rate is computed here, for example 450
                    // runs off 600 balls gives 75.00. With no balls faced it stays -1 and is shown
                    // as "-".
                    sr2 = combined.ballsFaced > 0 ? ((float)combined.runs / combined.ballsFaced) * 100 : -1;
                    h = combined.hundreds;
                    f = combined.fifties;
                    four = combined.fours;
                    six = combined.sixes;
                }
                else
                {

                    innings = desc.Innings;
                    notOut = desc.NotOuts;
                    runs = desc.Runs;
                    bestBat = desc.HighestScore.ToString() + (desc.HighestNotOut ? "*" : "");
                    avb = desc.BattingAverage;
                    sr2 = desc.StrikeRate;
                    h = desc.Hundreds;
                    f = desc.Fifties;
                    four = desc.Fours;
                    six = desc.Sixes;
                }

                // Diff is batting average minus bowling average, truncated to int; e.g. 32.7 -
                // 21.4 = 11.3 gives 11. If either average is negative (no value), it becomes -9999.
                int diff = (int)(avb >= 0 && ave >= 0 ? avb - ave : -9999f);
                // The summary row's id is 10 plus its position in valid, and any id that isn't 0,
                // 1 or 9000 to 9003 reaches HandleTap. DIFF is also shown as "-" when the player
                // has no wickets.
                MenuList children = new MenuListValueColumns(35, topPointer, OpenGL.INNER_WIDTH - 35, topPointer + UICore.BUTTON_HEIGHT, player, 10 + count, new string[] { "RUNS", "WKT", "DIFF" }, new object[] { runs.ToString(), wickets.ToString(), wickets > 0 && diff > -9999 ? diff.ToString() : "-" }, new float[] { 150, 150, 150 });

                _option.Add(children);

                topPointer += UICore.BUTTON_HEIGHT + 5;


                // Detail cells are 200 wide with a 5-pixel gap. With left starting at 35, the
                // batting columns start at 35 and 240, and the bowling columns at 650 and 855.
                int left = 35;
                int width = 200;
                int start = topPointer;
                bool any = false;
                int maxLength = 0;
                if (expanded.Contains(player))
                {
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "INNINGS||" + innings.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "NOT OUTS||" + notOut.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "RUNS||" + runs.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "BEST||" + bestBat, -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "AVE||" + (avb >= 0 ? avb.ToString("f2") : "-"), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;

                    // The second column starts back at the top of the expanded area, beside the
                    // first one.
                    topPointer = start;
                    left += width + 5;

                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "STRIKE RATE||" + (sr2 >= 0 ? sr2.ToString("f2") : "-"), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "HUNDREDS||" + h.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "FIFTIES||" + f.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "FOURS||" + four.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "SIXES||" + six.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    topPointer += 5;

                    // The batting form graph sits under the second batting column and spans its
                    // 200-pixel width and about five rows of height.
                    int lineStart = left + width;
                    int lineEnd = topPointer + 5 * (UICore.ROW_HEIGHT + 2) - 2;

                    // A missing history for this mode gives a one-element array, which fails the
                    // Length > 1 check, so no graph is added. At least two points are needed to
                    // draw a line.
                    float[] hist = desc.BattingFormHistory.ContainsKey(this.Parent.Mode) ? desc.BattingFormHistory[this.Parent.Mode].ToArray() : new float[1];
                    if (hist.Length > 1)
                    {
                        string[] hl = new string[hist.Length];
                        string[] vl = new string[5];
                        float min = float.MaxValue;
                        float max = float.MinValue;
                        for (int i = 0; i < hist.Length; i++)
                        {
                            hl[i] = ".";
                            min = Math.Min(min, hist[i]);
                            max = Math.Max(max, hist[i]);
                        }
                        // The range is padded so the line doesn't touch the edges. For a min of 2
                        // and a max of 12, max becomes 12 + 10 × 0.2 = 14, and min then uses the
                        // new range: 2 − 12 × 0.2 = −0.4. If every point is equal, min and max
                        // stay equal.
                        max += (max - min) * 0.2f;
                        min -= (max - min) * 0.2f;

                        // Five value labels run down from max in steps of a fifth of the range, so
                        // min itself is never labelled. For 14 and −0.4 they are 14.000, 11.120,
                        // 8.240, 5.360 and 2.480.
                        for (int i = 0; i < vl.Length; i++)
                        {
                            vl[i] = (max + (min - max) / (float)vl.Length * (float)i).ToString("f3");
                        }

                        _option.Add(new MenuLineGraph(left, topPointer, lineStart, lineEnd, "PERFORMANCE INDICATOR", hist, min, max, hl, vl));

                        any = true;
                        // This works out to 5 × ROW_HEIGHT. It is only added to topPointer after
                        // both blocks, and only when a graph was drawn.
                        maxLength = (5 * UICore.ROW_HEIGHT + 2) - 2;
                    }
                    left += width + 5;
                }

                if (expanded.Contains(player))
                {
                    topPointer = start;
                    // This moves past the column left free after the batting block, so bowling
                    // starts at x = 650 when left began at 35.
                    left += width + 5;

                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "GAMES||" + (matches > 0 ? matches.ToString() : "-"), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "WICKETS||" + wickets.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "RUNS CONCEDED||" + runorage.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "BALLS||" + balls.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "AVE||" + (ave >= 0 ? ave.ToString("f2") : "-"), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;

                    topPointer = start;
                    left += width + 5;

                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "STRIKE RATE||" + (sr >= 0 ? sr.ToString("f2") : "-"), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "ECONOMY||" + (econ >= 0 ? econ.ToString("f2") : "-"), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, "BEST||" + best, -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    // These labels follow the same Test versus other-mode choice as fwh and twh
                    // above.
                    string fwhString = this.Parent.Mode == GameInstance.GameMode.Test ? "FIVE WICKETS" : "FOUR WICKETS";
                    string twhString = this.Parent.Mode == GameInstance.GameMode.Test ? "TEN WICKETS" : "FIVE WICKETS";
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, fwhString + "||" + fwh.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    _option.Add(new MenuOption(left, topPointer, left + width, topPointer + UICore.ROW_HEIGHT, twhString + "||" + twh.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    topPointer += UICore.ROW_HEIGHT + 2;
                    topPointer += 5;

                    int lineStart = left + width;
                    int lineEnd = topPointer + 5 * (UICore.ROW_HEIGHT + 2) - 2;

                    float[] hist = desc.BowlingFormHistory.ContainsKey(this.Parent.Mode) ? desc.BowlingFormHistory[this.Parent.Mode].ToArray() : new float[1];
                    if (hist.Length > 1)
                    {
                        string[] hl = new string[hist.Length];
                        string[] vl = new string[5];
                        float min = float.MaxValue;
                        float max = float.MinValue;
                        for (int i = 0; i < hist.Length; i++)
                        {
                            hl[i] = ".";
                            min = Math.Min(min, hist[i]);
                            max = Math.Max(max, hist[i]);
                        }
                        max += (max - min) * 0.2f;
                        min -= (max - min) * 0.2f;

                        for (int i = 0; i < vl.Length; i++)
                        {
                            vl[i] = (max + (min - max) / (float)vl.Length * (float)i).ToString("f3");
                        }

                        _option.Add(new MenuLineGraph(left, topPointer, lineStart, lineEnd, "PERFORMANCE INDICATOR", hist, min, max, hl, vl));

                        any = true;
                        maxLength = (5 * UICore.ROW_HEIGHT + 2) - 2;
                    }
                }

                // With no graph, topPointer stays just below the detail cells. With a graph, it
                // moves down by the graph height plus 20 so the next row starts below it.
                if (any)
                {
                    topPointer += maxLength + 20;
                }

                count++;
            }

            // The column titles are lined up with the first player row, which is expected at index
            // 4. Each Insert pushes that row one place later, so indices 4, 5 and 6 all read the
            // same row's column starts.
            if (valid.Count > 0)
            {
                int width = 150;
                int left = ((_option[4] as MenuListValueColumns).ColumnStart);
                _option.Insert(4, new MenuOption(left, header, left + width, header + 25, "RUNS", -1, true) { overrideColor = System.Drawing.Color.DarkSlateGray });
                left = ((_option[5] as MenuListValueColumns).GetColumnStart(1));
                _option.Insert(5, new MenuOption(left, header, left + width, header + 25, "WKT", -1, true) { overrideColor = System.Drawing.Color.DarkSlateGray });
                left = ((_option[6] as MenuListValueColumns).GetColumnStart(2));
                _option.Insert(6, new MenuOption(left, header, left + width, header + 25, "DIFF", -1, true) { overrideColor = System.Drawing.Color.DarkSlateGray });
            }

            // The base keyword calls the base-class SetupStats, not this override, so valid isn't
            // rebuilt here.
            base.SetupStats();
        }

        /// <summary>
        /// Refills valid with players who have career totals for the current mode and meet the
        /// 50-run and 10-wicket entry bar. It uses season or all-time figures as cumulative says,
        /// then filters by team and sorts in place.
        /// </summary>
        public override void SetupStats()
        {
            valid = new List<string>();
            foreach (string name in PlayerDescriptionManager.Instance.List.Keys)
            {
                if (PlayerDescriptionManager.Instance.List[name].GetTotalCareer(this.Parent.Mode) != null &&
                    ((!cumulative && PlayerDescriptionManager.Instance.List[name].Innings > 0 && PlayerDescriptionManager.Instance.List[name].Runs >= 50 && PlayerDescriptionManager.Instance.List[name].Wickets >= 10) || (cumulative && PlayerDescriptionManager.Instance.List[name].GetTotalCareer(this.Parent.Mode).innings > 0 && PlayerDescriptionManager.Instance.List[name].GetTotalCareer(this.Parent.Mode).runs >= 50 && PlayerDescriptionManager.Instance.List[name].GetTotalCareer(this.Parent.Mode).wickets >= 10)))
                {
                    // FindTeam's result is compared with the selected team's name using string
                    // CompareTo, and only an exact match of 0 is kept.
                    if (team == 0 || FindTeam(name).CompareTo(GetTeam(team)) == 0)
                    {
                        valid.Add(name);
                    }
                }
            }

            // The exchange sort swaps any later player who ranks higher into slot i, leaving a
            // descending order. For example, A (Diff 5), B (12, average 35) and C (12, average 40)
            // end up ordered C, B, A.
            for (int i = 0; i < valid.Count; i++)
            {
                for (int j = i + 1; j < valid.Count; j++)
                {
                    if ((!cumulative && PlayerDescriptionManager.Instance.List[valid[j]].Diff > PlayerDescriptionManager.Instance.List[valid[i]].Diff) || (cumulative && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(this.Parent.Mode).Diff > PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(this.Parent.Mode).Diff))
                    {
                        string tmp = valid[j];
                        valid[j] = valid[i];
                        valid[i] = tmp;
                    }
                    else if (((!cumulative && PlayerDescriptionManager.Instance.List[valid[j]].Diff == PlayerDescriptionManager.Instance.List[valid[i]].Diff && PlayerDescriptionManager.Instance.List[valid[j]].BattingAverage > PlayerDescriptionManager.Instance.List[valid[i]].BattingAverage) || (cumulative && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(this.Parent.Mode).Diff == PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(this.Parent.Mode).Diff && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(this.Parent.Mode).BattingAve > PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(this.Parent.Mode).BattingAve)))
                    {
                        string tmp = valid[j];
                        valid[j] = valid[i];
                        valid[i] = tmp;
                    }
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Slides the pullout out if it is showing and in if it is hidden. It is called from the
        /// header's Menu/Hide button.
        /// </summary>
        public void ToggleMenu()
        {
            if (showPullout)
            {
                AnimateOutPullout();
            }
            else
            {
                AnimateInPullout();
            }
        }

        #endregion

        #region Public overrides

        /// <summary>
        /// On the first call this only builds the stats and menu, so clicks are read from the next
        /// frame onward.
        /// </summary>
        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                firstRun = false;
                SetupStats();
                CreateMenu();
            }
            else
            {
                UpdateOptionIndex();
                UpdateListIndex();

                ProcessESC(true);

                if (SDL.LeftButton && this._index != -1)
                {
                    // The click is cleared before it is handled, so one press triggers one action
                    // even when the handler rebuilds the menu.
                    SDL.Clear();

                    switch (_index)
                    {
                        // Each team change rebuilds valid before the menu, because CreateMenu
                        // reads valid.
                        case 0:
                            {
                                team--;
                                SetupStats();
                                CreateMenu();
                            }
                            break;

                        case 1:
                            {
                                team++;
                                SetupStats();
                                CreateMenu();
                            }
                            break;

                        // The view flips only after the pullout finishes animating out. valid is
                        // then rebuilt from the other figures before the menu is recreated.
                        case 9000:
                            {
                                AnimateOutPullout(() =>
                                  {
                                      this.cumulative = !this.cumulative;
                                      SetupStats();
                                      CreateMenu();
                                  });
                            }
                            break;

                        // This screen is removed from Parent and replaced with the batting records
                        // screen, with its all-time flag set to false.
                        case 9001:
                            {
                                AnimateOutPullout(() => 
                                {
                                    Parent.RemoveState();
                                    Parent.AddState(new GameStateGamePlayerBattingRecords(false));
                                });
                            }
                            break;

                        case 9002:
                            {
                                AnimateOutPullout(() => 
                                {
                                    Parent.RemoveState();
                                    Parent.AddState(new GameStateGamePlayerBowlingRecords(false));
                                });
                            }
                            break;

                        case 9003:
                            {
                                AnimateOutPullout(() => 
                                {
                                    Parent.RemoveState();
                                    Parent.AddState(new GameStateGamePlayerAllroundRecords(false));
                                });
                            }
                            break;

                        default:
                            // All other ids, including the player rows, are passed to HandleTap.
                            HandleTap(_index);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// If the state is invalid the frame is skipped. Otherwise it draws the background, header,
        /// list, back control and cursor, in that order.
        /// </summary>
        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this);

            UIHeaderManager.Instance.ShowHeader("ALL-ROUND RECORDS", true, "BACK", true, () => { ForceESC(); }, showPullout ? "Hide" : "Menu", true, () => { ToggleMenu(); }, GameState.AnimatingOut);

            // When no player meets the bar, a centred message is drawn, and the menu rendering
            // below still runs.
            if (valid.Count == 0)
            {
                string mess = "No player records yet.";
                OpenGL.SetColour(System.Drawing.Color.White);
                Font font = Theme.DefaultFont;
                font.Render(OpenGL.INNER_WIDTH / 2 - font.Measure(mess).Width / 2, OpenGL.INNER_HEIGHT / 2 + font.Measure(mess).Height / 2, mess);
            }

            RenderBase(ms);
            RenderBack(ms);
            ShowBackButton();
            RenderCursor();

            // Tutorials are processed last, after everything else has been drawn for the frame.
            ProcessTutorials();
        }

        #endregion
    }
}
