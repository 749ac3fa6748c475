/*
 * Shows the batting records screen: a team selector, a list of players ranked by runs with columns
 * for runs, strike rate and average, and, for the one tapped player, two columns of detailed
 * figures and a form graph. SetupStats filters and orders the player keys for the chosen view and
 * team. CreateMenu reads each player's season or career figures to build the pull-out and the
 * rows. ProcessInput routes clicks to the team arrows, the pull-out switches or the inherited row
 * toggle, and ProcessVisual draws the header, the list or an empty message, and the tutorial.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Utility.Input;
using Utility.Graphics;
using Utility;
using Cricket.Main.GameObject;
using Cricket.Main.UI;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateGamePlayerBattingRecords : GameStateGamePlayerBaseRecords
    {
        /// <summary>
        /// Starts with firstRun set so the first ProcessInput builds the list and menu; entry
        /// animation is turned off.
        /// </summary>
        public GameStateGamePlayerBattingRecords(bool cumulative)
        {
            this.cumulative = cumulative;

            shouldAnimate = false;
            enterAnimate = false;
            firstRun = true;
        }

        /// <summary>
        /// Scrolling does nothing on this screen.
        /// </summary>
        public override void DidScroll(int dir)
        {

        }

        /// <summary>
        /// Rebuilds the pull-out and the whole option list from valid, expanded, team and
        /// cumulative, so it must run after any of them change.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            _pullout = new List<MenuOption>();
            pulloutFromLeft = false;

            int currY = 0;

            // The season or all-time switch appears only in career mode and is labelled with the
            // view it switches to.
            if (Parent.IsCareer)
            {
                _pullout.Add(new MenuOption(0, currY, UICore.BUTTON_WIDTH, currY + UICore.BUTTON_HEIGHT, cumulative ? "SEASON" : "ALL TIME", (int)MenuOptions2.SWITCH_COMPLETE, false));
                currY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }
            _pullout.Add(new MenuOption(0, currY, UICore.BUTTON_WIDTH, currY + UICore.BUTTON_HEIGHT, "BOWLING", (int)MenuOptions2.SWITCH_BOWLING, false));
            currY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _pullout.Add(new MenuOption(0, currY, UICore.BUTTON_WIDTH, currY + UICore.BUTTON_HEIGHT, "ALL-ROUND", (int)MenuOptions2.SWITCH_ALLROUND, false));
            currY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            _option = new List<MenuOption>();

            currY = 60;

            // Team selector: its arrow ids 0 and 1 match MenuOptions and are enabled only while
            // team can move down or up within 0 to GetTeamCount() - 1. The labels name the current
            // view and the current team.
            AddMultioptionButton(35, 60, OpenGL.INNER_WIDTH - 35, 60 + UICore.BUTTON_HEIGHT, 0, team > 0, 1, team < GetTeamCount() - 1, cumulative ? "ALL TIME" : "SEASON", team == 0 ? "ALL TEAMS" : GetTeam(team), null, 9999, null);
            currY += UICore.BUTTON_HEIGHT + 5;

            // Leaves 30 pixels above the first row for the column headers added after the loop.
            int labelY = currY;
            currY += 30;
            // Counts players, not options, so each row's id stays 10 + its index in valid however
            // many detail rows come before it.
            int size = 0;
            foreach (string s in valid)
            {
                int inns = 0;
                int ns = 0;
                int runs = 0;
                string hs = "-";
                // A value of -1 marks a figure with no data and is shown as a dash.
                float bAve = -1;
                float sr = -1;
                int h = 0;
                int fifty = 0;
                int fo = 0;
                int six = 0;
                PlayerDescription pd = PlayerDescriptionManager.Instance.List[s];

                if (cumulative)
                {
                    // SetupStats keeps only players whose career for this mode is not null, so pc
                    // is set here.
                    GameObject.CareerDescription pc = PlayerDescriptionManager.Instance.List[s].GetTotalCareer(Parent.Mode);
                    inns = pc.innings;
                    ns = pc.notOuts;
                    runs = pc.runs;
                    // A not-out best gets a star, so 87 not out shows as 87*.
                    hs = pc.highestScore.ToString() + (pc.highestNotOut ? "*" : "");
                    bAve = pc.BattingAve;
                    // Runs per 100 balls: 45 runs off 60 balls gives 75, and the value is -1 when
                    // no balls were faced.
                    sr = pc.ballsFaced > 0 ? (float)pc.runs / (float)pc.ballsFaced * 100 : -1;
                    h = pc.hundreds;
                    fifty = pc.fifties;
                    fo = pc.fours;
                    six = pc.sixes;
                }
                else
                {
                    inns = pd.Innings;
                    ns = pd.NotOuts;
                    runs = pd.Runs;
                    hs = pd.HighestScore.ToString() + (pd.HighestNotOut ? "*" : "");
                    bAve = pd.BattingAverage;
                    sr = pd.StrikeRate;
                    h = pd.Hundreds;
                    fifty = pd.Fifties;
                    fo = pd.Fours;
                    six = pd.Sixes;
                }



                // The list shows strike rate cut to a whole number, so 75.9 shows as 75, while the
                // detail view shows two decimals.
                MenuListValueColumns mlvc = new MenuListValueColumns(35, currY, OpenGL.INNER_WIDTH - 35, currY + UICore.BUTTON_HEIGHT, s, 10 + size, new string[] { "RUNS", "S/R", "AVE" }, new object[] {
                    runs.ToString(),
                    sr >= 0 ? ((int)sr).ToString() : "-",
                    bAve >= 0 ? bAve.ToString("f2") : "-"
                }, new float[] { 150f, 150f, 150f });

                _option.Add(mlvc);
                currY += UICore.BUTTON_HEIGHT + 5;

                if (expanded.Contains(s))
                {
                    int bLeft = 35;
                    int width = 250;

                    int y = currY;

                    // Detail rows take id -1, so the _index != -1 test in ProcessInput ignores
                    // taps on them.
                    _option.Add(new MenuOption(bLeft, currY, bLeft + width, currY + UICore.ROW_HEIGHT, "INNINGS||" + inns.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White });
                    currY += UICore.ROW_HEIGHT + 2;

                    _option.Add(new MenuOption(bLeft, currY, bLeft + width, currY + UICore.ROW_HEIGHT, "NOT OUTS||" + ns.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White });
                    currY += UICore.ROW_HEIGHT + 2;

                    _option.Add(new MenuOption(bLeft, currY, bLeft + width, currY + UICore.ROW_HEIGHT, "RUNS||" + runs.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White });
                    currY += UICore.ROW_HEIGHT + 2;

                    _option.Add(new MenuOption(bLeft, currY, bLeft + width, currY + UICore.ROW_HEIGHT, "BEST||" + hs, -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White });
                    currY += UICore.ROW_HEIGHT + 2;

                    _option.Add(new MenuOption(bLeft, currY, bLeft + width, currY + UICore.ROW_HEIGHT, "AVE||" + (bAve >= 0 ? bAve.ToString("f2") : "-"), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White });
                    currY += UICore.ROW_HEIGHT + 2;



                    // Returns to the first detail row's y so the second column of five lines up
                    // beside the first, with bLeft moving to 35 + 250 + 5 = 290.
                    currY = y;
                    bLeft += width + 5;

                    _option.Add(new MenuOption(bLeft, currY, bLeft + width, currY + UICore.ROW_HEIGHT, "STRIKE RATE||" + (sr >= 0 ? sr.ToString("f2") : "-"), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White });
                    currY += UICore.ROW_HEIGHT + 2;

                    _option.Add(new MenuOption(bLeft, currY, bLeft + width, currY + UICore.ROW_HEIGHT, "HUNDREDS||" + h.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White });
                    currY += UICore.ROW_HEIGHT + 2;

                    _option.Add(new MenuOption(bLeft, currY, bLeft + width, currY + UICore.ROW_HEIGHT, "FIFTIES||" + fifty.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White });
                    currY += UICore.ROW_HEIGHT + 2;

                    _option.Add(new MenuOption(bLeft, currY, bLeft + width, currY + UICore.ROW_HEIGHT, "FOURS||" + fo.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White });
                    currY += UICore.ROW_HEIGHT + 2;

                    _option.Add(new MenuOption(bLeft, currY, bLeft + width, currY + UICore.ROW_HEIGHT, "SIXES||" + six.ToString(), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideColor = Color.White });
                    currY += UICore.ROW_HEIGHT + 2;

                    currY += 5;

                    // The graph starts 45 pixels right of the second column, at x 585, spans 250
                    // pixels to x 835, and runs from the first detail row down to finalY.
                    bLeft += width + 45;

                    int finalX = bLeft + width;

                    int finalY = currY;

                    // With no form history for this mode the one-element array fails the length
                    // test below, because a graph needs at least two points.
                    float[] points = pd.BattingFormHistory.ContainsKey(Parent.Mode) ? pd.BattingFormHistory[Parent.Mode].ToArray() : new float[1];

                    if (points.Length > 1)
                    {
                        string[] steps = new string[points.Length];
                        string[] sides = new string[5];
                        float min = float.MaxValue;
                        float max = float.MinValue;

                        for (int i = 0; i < points.Length; i++)
                        {
                            steps[i] = ".";
                            min = Math.Min(min, points[i]);
                            max = Math.Max(max, points[i]);
                        }

                        // Pads the range: max grows by 20% of the span, then min drops by 20% of
                        // the new span. Example: points from 10 to 60 give max 70, then min 10 -
                        // 0.2 * 60 = -2.
                        max += (max - min) * 0.2f;
                        min -= (max - min) * 0.2f;

                        // Five axis labels run from max downward in steps of (min - max) / 5; with
                        // max 70 and min -2 they read 70.000, 55.600, 41.200, 26.800 and 12.400.
                        for (int i = 0; i < sides.Length; i++)
                        {
                            sides[i] = (max + (((min - max) / 5.0f) * i)).ToString("f3");
                        }

                        _option.Add(new MenuLineGraph(bLeft, y, finalX, finalY, "PERFORMANCE INDICATOR", points, min, max, steps, sides));

                        currY += 20;
                    }
                }

                size++;
            }

            // Column headers are added only when there is a row to align with, and the code reads
            // _option[4] as the first player row. Each insert shifts that row one place, so it is
            // found at 4, 5 and 6 in turn to read the start of columns 0, 1 and 2.
            if (valid.Count > 0)
            {
                int VALUE_WIDTH = 150;
                int new_start = (_option[4] as MenuListValueColumns).ColumnStart;
                _option.Insert(4, new MenuOption(new_start, labelY, new_start + VALUE_WIDTH, labelY + 25, "RUNS", -1, true) { overrideColor = Color.DarkSlateGray });
                new_start = (_option[5] as MenuListValueColumns).GetColumnStart(1);
                _option.Insert(5, new MenuOption(new_start, labelY, new_start + VALUE_WIDTH, labelY + 25, "S/R", -1, true) { overrideColor = Color.DarkSlateGray });
                new_start = (_option[6] as MenuListValueColumns).GetColumnStart(2);
                _option.Insert(6, new MenuOption(new_start, labelY, new_start + VALUE_WIDTH, labelY + 25, "AVE", -1, true) { overrideColor = Color.DarkSlateGray });
            }

            // Calls the base version directly, which only sets the tutorial, because the override
            // here would rebuild valid.
            base.SetupStats();
        }

        /// <summary>
        /// Handles the header's right button: hides the pull-out if it is shown, otherwise slides
        /// it in.
        /// </summary>
        public void ToggleMenu()
        {
            if (showPullout)
            {
                AnimateOutPullout(null);
            }
            else
            {
                AnimateInPullout(null);
            }
        }

        public override void ProcessInput(float ms)
        {
            // The first frame builds the list and menu and handles no input until the next frame.
            if (firstRun)
            {
                firstRun = false;
                SetupStats();
                CreateMenu();
                return;
            }

            UpdateOptionIndex();
            UpdateListIndex(0);
            ProcessESC(true);

            // Unlike the base handler, this reacts only to mouse clicks and does not check IsDone
            // or CanInteract.
            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear(false);
                switch (_index)
                {
                    case (int)MenuOptions.MINUS_BUTTON:
                        team--;
                        SetupStats();
                        CreateMenu();
                        break;
                    case (int)MenuOptions.PLUS_BUTTON:
                        team++;
                        SetupStats();
                        CreateMenu();
                        break;
                    case (int)MenuOptions2.SWITCH_COMPLETE:
                        // Each pull-out switch waits for the pull-out to slide out, then acts in
                        // the callback.
                        AnimateOutPullout(delegate {
                            // Flips the view and rebuilds both the list and the menu.
                            cumulative = !cumulative;
                            SetupStats();
                            CreateMenu();
                        });
                        break;
                    case (int)MenuOptions2.SWITCH_BATTING:
                        AnimateOutPullout(delegate {
                            // Replaces this screen with another records screen, which always opens
                            // in season view.
                            Parent.RemoveState();
                            Parent.AddState(new GameStateGamePlayerBattingRecords(false));
                        });
                        break;
                    case (int)MenuOptions2.SWITCH_BOWLING:
                        AnimateOutPullout(delegate {
                            Parent.RemoveState();
                            Parent.AddState(new GameStateGamePlayerBowlingRecords(false));
                        });
                        break;
                    case (int)MenuOptions2.SWITCH_ALLROUND:
                        AnimateOutPullout(delegate {
                            Parent.RemoveState();
                            Parent.AddState(new GameStateGamePlayerAllroundRecords(false));
                        });
                        break;
                    default:
                        HandleTap(_index);


                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds valid from every player whose career for this mode is not null and who has at
        /// least one innings in the chosen view. When a team is set, a player stays only if the
        /// name from FindTeam equals the one from GetTeam.
        /// </summary>
        public override void SetupStats()
        {
            valid = new List<string>();
            foreach (string key in PlayerDescriptionManager.Instance.List.Keys)
            {
                // Requiring a career keeps GetTotalCareer non-null for the cumulative reads in
                // CreateMenu and in the sort.
                if (PlayerDescriptionManager.Instance.List[key].GetTotalCareer(Parent.Mode) != null)
                {
                    if ((!cumulative && PlayerDescriptionManager.Instance.List[key].Innings > 0) || (cumulative && PlayerDescriptionManager.Instance.List[key].GetTotalCareer(Parent.Mode).innings > 0))
                    {
                        if (team == 0)
                        {
                            valid.Add(key);
                        }
                        else
                        {
                            string t = FindTeam(key);
                            if (t != null && t.CompareTo(GetTeam(team)) == 0)
                            {
                                valid.Add(key);
                            }
                        }
                    }
                }
            }

            // This is a swap-based selection sort: after pass i, position i holds the best of the
            // rest. Ties on runs are broken on the average from the same view.
            for (int i = 0; i < valid.Count; i++)
            {
                for (int j = i + 1; j < valid.Count; j++)
                {
                    // Example: runs 40, 90, 60 become 90, 40, 60 at j = 1 of the first pass and
                    // stay there at j = 2, then become 90, 60, 40 in the second pass.
                    if ((!cumulative && PlayerDescriptionManager.Instance.List[valid[j]].Runs > PlayerDescriptionManager.Instance.List[valid[i]].Runs) || (cumulative && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(Parent.Mode).runs > PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(Parent.Mode).runs))
                    {
                        string temp = valid[j];
                        valid[j] = valid[i];
                        valid[i] = temp;
                    }
                    else if ((!cumulative && PlayerDescriptionManager.Instance.List[valid[j]].Runs == PlayerDescriptionManager.Instance.List[valid[i]].Runs && PlayerDescriptionManager.Instance.List[valid[j]].BattingAverage > PlayerDescriptionManager.Instance.List[valid[i]].BattingAverage) || (cumulative && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(Parent.Mode).runs == PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(Parent.Mode).runs && PlayerDescriptionManager.Instance.List[valid[j]].GetTotalCareer(Parent.Mode).BattingAve > PlayerDescriptionManager.Instance.List[valid[i]].GetTotalCareer(Parent.Mode).BattingAve))
                    {
                        string temp = valid[j];
                        valid[j] = valid[i];
                        valid[i] = temp;
                    }
                }
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            // Skips rendering while the state is invalid.
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this, true);
			// Back calls ForceESC; the right button toggles the pull-out, and its label follows
			// showPullout.
			UIHeaderManager.Instance.ShowHeader ("BATTING RECORDS", true, "BACK", true, () => { ForceESC(); }, showPullout ? "Hide" : "Menu", true, () => { ToggleMenu(); }, GameState.AnimatingOut);

            // With no rows, a centred message is drawn instead of a list.
            if (valid.Count == 0)
            {
                string str = "No player records yet.";

                OpenGL.SetColour(Color.White);

                global::Resources.Fonts.Font font = Theme.DefaultFont;

                // Centres the text by offsetting half its measured width and half its height.
                font.Render(OpenGL.INNER_WIDTH / 2 - font.Measure(str).Width / 2, OpenGL.INNER_HEIGHT / 2 + font.Measure(str).Height / 2, str);
            }

            RenderBase(ms);

            RenderBack(ms);
            ShowBackButton();

            RenderCursor();

            // Tutorials are processed after everything else is drawn.
            ProcessTutorials();
        }
    }
}
