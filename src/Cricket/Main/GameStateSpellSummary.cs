/*
 * Shows one bowler's spell as a bar chart of runs per over, ten overs at a time, with a red circle
 * stacked on each bar for every wicket in that over. Menu buttons pick the innings (0/1), the
 * bowler from that innings' bowling order (2/3) and the ten-over window (10/11), stored in iIdx,
 * iIdx2 and iIdx3. On the first input pass, the over in progress is added to the chosen bowler's
 * list of overs so it appears in the chart. Back removes it again from the innings recorded in
 * fidx before leaving. ProcessInput must run once before ProcessVisual, since the indices start at
 * -1.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using OpenTK.Graphics.ES11;

using Utility.Graphics;
using Utility.Input;

using Cricket.Utility.Maths;
using Cricket.Main.GameObject;
using Cricket.Main.UI;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateSpellSummary : GameStateMenu
    {
        private float scale = 1.5f;
        private int offset = 2;
        private bool playBack = true;
        /// <summary>
        /// Name of the team heading the screen, set by CreateMenu from Team2 of the shown innings;
        /// ProcessVisual looks it up in TeamManager.
        /// </summary>
        string team = "";
        protected static Colour light2 = new Colour(0.3f, 0.3f, 0.4f, 0.8f), dark2 = new Colour(0.1f, 0.1f, 0.15f, 0.8f), light = new Colour(0.35f, 0.35f, 0.35f, 0.75f), dark = new Colour(0.15f, 0.15f, 0.2f, 0.75f);
        private float pause, playTime;
        private int playIdx;
        /// <summary>
        /// iIdx is the innings shown, iIdx2 the position in its BowlingOrder (-1 when the order is
        /// empty) and iIdx3 the first over of the ten-over window. fidx is the innings whose over
        /// in progress was added on entry, which Back still needs after iIdx has changed.
        /// </summary>
        private int fidx = -1, iIdx = -1, iIdx2 = -1, iIdx3 = -1;

        public GameStateSpellSummary()
        {
            this.firstRun = true;
            this.allowInHeader = true;
            this.enterAnimate = false;
            this.shouldAnimate = false;
            this.ReverseRender = true;
        }

        /// <summary>
        /// Rebuilds every button from the current indices, so each change to iIdx, iIdx2 or iIdx3
        /// is followed by a call here.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            // determine teams
            int iIndex = Parent.InningNumber;
            // Same search as on entry: clamp InningNumber into the array, step back over null
            // innings and pin to 1 in a split match. The result is the upper limit for the
            // next-innings button.
            for (; iIndex >= Parent.InningStatistics.Length; iIndex--) ;
            for (; iIndex > 0 && Parent.InningStatistics[iIndex] == null; iIndex--) ;
            if (Parent.IsSplit && Parent.SplitCount > 0)
                iIndex = 1;

            team = iIdx != -1 ? Parent.InningStatistics[iIdx].Team2 : null;

            this._option = new List<UI.MenuOption>();

            // prev next team
            if (iIndex > 0)
                this.AddMultioptionButton(155, 8, OpenGL.INNER_WIDTH - (155 + 35) + 35, UIHeader.HEADER_HEIGHT - 8, 0, (iIdx > 0), 1, (iIdx < iIndex));

            // Rows start 60 pixels down, and each row takes 35.
            int cv = 60;
            // The bowler picker shows the current bowler while nobody is in the bowling order
            // (iIdx2 is -1).
            this.AddMultioptionButton(155, cv, OpenGL.INNER_WIDTH - (155 + 35) + 35, cv + 30, 2, (iIdx2 > 0), 3, (iIdx2 < Parent.InningStatistics[iIdx].BowlingOrder.Count - 1), "BOWLER", iIdx2 != -1 ? Parent.InningStatistics[iIdx].BowlingOrder[iIdx2] : Parent.Bowler.Name);
            cv += 35;
            string sp;
            if (iIdx2 != -1)
            {
                // With 23 overs and iIdx3 at 10, the label reads Overs 11 - 20 of 23; the upper
                // end is capped at the bowler's over count.
                if (iIdx3 != -1 && Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count > 0)
                    sp = "Overs " + (iIdx3 + 1) + " - " + (Math.Min(Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count, iIdx3 + 10)) + " of " + Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count;
                else
                    sp = "Has not bowled yet";
            }
                
            else
                sp = "First over";
            // The next window is enabled only while more than ten overs lie beyond iIdx3, and the
            // previous window only once iIdx3 is past 0.
            this.AddMultioptionButton(155, cv, OpenGL.INNER_WIDTH - (155 + 35) + 35, cv + 30, 10, (iIdx3 > 0), 11, (iIdx2 != -1 && iIdx3 < Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count - 10), "SPELL", sp);
            cv += 35;
        }

        public override void ProcessInput(float ms)
        {
            // determine teams
            int iIndex = Parent.InningNumber;
            for (; iIndex >= Parent.InningStatistics.Length; iIndex--) ;
            for (; iIndex > 0 && Parent.InningStatistics[iIndex] == null; iIndex--) ;
            // realIndex keeps the latest innings before the split override, so the screen opens on
            // that innings even in a split match, while iIndex limits navigation.
            int realIndex = iIndex;
            if (Parent.IsSplit && Parent.SplitCount > 0)
                iIndex = 1;

            if (firstRun == true)
            {
                firstRun = false;

                iIdx = realIndex;

                this.iIdx2 = -1;
                // Selects the bowler in action if listed in the bowling order, otherwise the first
                // bowler listed; iIdx2 stays -1 only when the order is empty.
                string name = Parent.Bowler.Name;
                for (int i = 0; i < Parent.InningStatistics[iIdx].BowlingOrder.Count; i++)
                    if (Parent.InningStatistics[iIdx].BowlingOrder[i].CompareTo(name) == 0)
                    {
                        this.iIdx2 = i;
                        break;
                    }
                if (Parent.InningStatistics[iIdx].BowlingOrder.Count > 0 && iIdx2 == -1)
                    this.iIdx2 = 0;
                fidx = iIdx;
                if (iIdx2 == -1)
                    name = Parent.Bowler.Name;
                else
                    name = Parent.InningStatistics[iIdx].BowlingOrder[iIdx2];
                // Adds the over in progress to the selected bowler's overs so it shows as a bar.
                // Back must undo this with the same name and innings.
                if(Parent.InningStatistics[iIdx].CurrentOver != null && Parent.InningStatistics[iIdx].CurrentOver.Ball.Count > 0)
                    Parent.InningStatistics[iIdx].Bowler[name].Over.Add(Parent.InningStatistics[iIdx].CurrentOver);
                // The window starts at the first over whenever a bowler is selected.
                if(iIdx2 != -1)
                    this.iIdx3 = 0;

                this.CreateMenu();
            }

            this.UpdateOptionIndex(null);

            this.ProcessESC(true, null, () => 
                {
                    this.Back();
                });

            if (SDL.LeftButton == true && this._index != -1)
            {
                SDL.Clear();
                // Any button press resets the playback fields.
                this.playBack = true;
                this.playIdx = 0;
                this.playTime = 0;

                switch (this._index)
                {
                    // Changing innings selects the first bowler in its order and the first window,
                    // as does changing bowler for the window.
                    case 0: if (iIdx > 0) { iIdx--; iIdx2 = 0; iIdx3 = 0; if (iIdx3 < 0) iIdx3 = 0; this.CreateMenu(); }
                        break;
                    case 1: if (iIdx < iIndex) { iIdx++; iIdx2 = 0; iIdx3 = 0; if (iIdx3 < 0) iIdx3 = 0; this.CreateMenu(); }
                        break;
                    case 2: if (iIdx2 > 0) { iIdx2--; iIdx3 = 0; if (iIdx3 < 0) iIdx3 = 0; this.CreateMenu(); }
                        break;
                    case 3: if (iIdx2 < Parent.InningStatistics[iIdx].BowlingOrder.Count - 1) { iIdx2++; iIdx3 = 0; if (iIdx3 < 0) iIdx3 = 0; this.CreateMenu(); }
                        break;
                    // Window steps move by ten overs, clamped to 0 below and to Over.Count - 10
                    // above. With 23 overs, 10 + 10 = 20 becomes 13, so the last window shows
                    // overs 14 to 23.
                    case 10: if (iIdx3 > 0) { iIdx3 -= 10; if (iIdx3 < 0) iIdx3 = 0; this.CreateMenu(); }
                        break;
                    case 11: iIdx3 += 10; if (iIdx3 > Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count-10) iIdx3 = Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count-10; this.CreateMenu();
                        break;
                }
            }
        }

        /// <summary>
        /// Leaves the screen after taking out the over added on entry.
        /// </summary>
        public void Back()
        {
            GameState[] s = Parent.State.ToArray();
            // find first menu state in the list
            bool first = false;
            // The search starts at 1, skipping the first entry of the array, and stops at the
            // first menu state found.
            for (int i = 1; i < s.Length; i++)
                if (s[i].GetType().IsSubclassOf(typeof(GameStateMenu)))
                {
                    first = true;
                    break;
                }

            // Removal is keyed by the same name used when the over was added on entry.
            string name = Parent.Bowler.Name;
            // Uses Bowler.Name if it is listed in fidx's order and otherwise the first name there,
            // which matches the pick ProcessInput made on entry; with an empty order, Bowler.Name
            // is kept.
            if (!Parent.InningStatistics[fidx].BowlingOrder.Contains(name) && Parent.InningStatistics[fidx].BowlingOrder.Count > 0)
                name = Parent.InningStatistics[fidx].BowlingOrder[0];
            // With more than one state and a menu among the later entries, this state is popped;
            // otherwise it is replaced by the bowler choice screen. Both paths remove the over
            // first, so the bowler's statistics are left as they were.
            if (s.Length > 1 && first)
            {
                if (Parent.InningStatistics[fidx].CurrentOver != null && Parent.InningStatistics[fidx].CurrentOver.Ball.Count > 0)
                    Parent.InningStatistics[fidx].Bowler[name].Over.Remove(Parent.InningStatistics[fidx].CurrentOver);
                Parent.RemoveState();
                return;
            }
            if (Parent.InningStatistics[fidx].CurrentOver != null && Parent.InningStatistics[fidx].CurrentOver.Ball.Count > 0)
                Parent.InningStatistics[fidx].Bowler[name].Over.Remove(Parent.InningStatistics[fidx].CurrentOver);

            this.SwitchState(true, new GameStateChooseBowler());
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (fadedOut)
                return;

            // Only a progress message is drawn while another state is on top.
            if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateSpellSummary))
            {
                UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim, false, false, true);
                return;
            }

            // Draw the background
            BackgroundManager.Instance.Draw(this, true);

            global::Resources.Fonts.Font font = UI.Theme.DefaultFont;

            // Show the header (it overrides the background)
            Team t = TeamManager.Instance.TeamList[team];

            // shade table bit
            Colour shade = new Colour(0.05f, 0.31f, 0.38f, 0.6f);

            // The header's BACK action goes through ForceESC with Back as its callback, so the
            // added over is removed on that path too.
            UIHeaderManager.Instance.ShowHeader(team, true, "BACK", true, () => { this.ForceESC(() => { Back(); }); }, null, false, null, GameState.AnimatingOut);

            // Name of the bowler shown, falling back to the current bowler when the order is
            // empty.
            string chosen = iIdx2 != -1 ? Parent.InningStatistics[iIdx].BowlingOrder[iIdx2] : Parent.Bowler.Name;
            OverStatistics over = null;

            int index = Parent.InningNumber;
            for (; index >= Parent.InningStatistics.Length; index--) ;
            for (; index > 0 && Parent.InningStatistics[index] == null; index--) ;

            // The chart is drawn when the window start indexes a recorded over of that bowler, or
            // when the innings has an over in progress with balls.
            if (iIdx3 > -1 && iIdx3 < Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count)
                over = Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over[iIdx3];
            else if (iIdx != -1 && Parent.InningStatistics[iIdx].CurrentOver != null && Parent.InningStatistics[iIdx].CurrentOver.Ball.Count > 0)
                over = Parent.InningStatistics[iIdx].CurrentOver;
            if (over != null)
            {
                // Shifts the chart 10 units down; the matching translate at the end restores the
                // position for the rest of the frame.
                GL.Translate(0, 10.0f, 0);
                float pitchWidth = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("pitch").Sprites["pitch"].Animations["base"].Frames[0].Width * 2;
                float pitchHeight = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("pitch").Sprites["pitch"].Animations["base"].Frames[0].Height * 2;

                Pitch p = Pitch.Instance(Parent);

                Vector3D pitchCentre = p.Position.Copy();
                pitchCentre.X += PitchDescription.PITCH_WIDTH / 2;
                pitchCentre.Y += PitchDescription.PITCH_LENGTH / 2;

                if (over != null)
                {
                    UICore.DrawWindow(155 + 35, 48 + 73, OpenGL.INNER_WIDTH - (155 + 35), OpenGL.INNER_HEIGHT - 5 - 50, null);
                    BowlerStatistics b = Parent.InningStatistics[iIdx].Bowler[chosen];

                    // draw graph
                    int max = 0;
                    // The bar height scale is the largest run count among the up to ten overs in
                    // the window, but never under 10, so a spell of maidens still gets a scale of
                    // ten.
                    for (int i = 0; i < 10; i++)
                        if (i + Math.Max(0, iIdx3) < b.Over.Count)
                            max = Math.Max(max, b.Over[i + Math.Max(0, iIdx3)].Runs);
                    max = Math.Max(max, 10);   // at least ten
                    int start = 155 + 35;
                    // xd is the width of one over column across ten columns, and yd is the pixels
                    // per run within the window's inner height.
                    float xd = (OpenGL.INNER_WIDTH - 382) / 10.0f;
                    float yd = (float)(OpenGL.INNER_HEIGHT - 5 - 50 - (48 + 73) - 2) / max;

                    Colour y = new Colour(1.0f, 215.0f / 255.0f, 0.0f, 1.0f);

                    OpenGL.SetColour(Color.White);
                    for (int i = 0; i <= max; i++)
                    {
                        // Run labels 1 to max go up the left edge, right-aligned 6 pixels from the
                        // chart; 0 is skipped.
                        string runsLabel = "" + i;
                        if (i > 0)
                            font.Render(start - 6 - (font.Measure(runsLabel).Width), OpenGL.INNER_HEIGHT - 5 - 50 + font.Measure(runsLabel).Height - i * yd, runsLabel);
                    }

                    for (int i = 0; i < 10; i++)
                    {
                        // Over numbers iIdx3 + 1 to iIdx3 + 10 go under the columns, drawn for all
                        // ten even past the bowler's last over.
                        string overLabel = "" + (i + iIdx3 + 1);
                        font.Render(start + (int)(xd / 2) - font.Measure(overLabel).Width / 2 + (int)(i * xd), OpenGL.INNER_HEIGHT - 5 - 50 + 5 + font.Measure(overLabel).Height, overLabel);
                    }

                    OpenGL.SetColour(Color.White);
                    for (int i = 0; i < 10; i++)
                    {
                        if (i + Math.Max(0, iIdx3) < b.Over.Count)
                        {
                            // Bars are drawn only for overs with runs, from the baseline up to
                            // Runs * yd.
                            if (b.Over[i + Math.Max(0, iIdx3)].Runs > 0)
                                UICore.DrawProgress(start + 1 + (int)(i * xd) + 1, OpenGL.INNER_HEIGHT - 5 - 50 - (int)(b.Over[iIdx3 + i].Runs * yd), start + 1 + (int)((i + 1) * xd), OpenGL.INNER_HEIGHT - 5 - 50 - 1, null);

                            int w = b.Over[i + Math.Max(0, iIdx3)].Wickets;
                            if (w > 0)
                            {
                                // One circle per wicket, with radius half the smaller of column
                                // width and run height, stacked upward from the bar top. With xd
                                // 50 and yd 20 the radius is 10, so two wickets sit 10 and 30
                                // pixels above the bar.
                                float rad = Math.Min(xd, yd) / 2.0f;
                                float y2 = OpenGL.INNER_HEIGHT - 5 - 50 - (int)(b.Over[iIdx3 + i].Runs * yd) - rad;
                                // render circle
                                for (int j = 0; j < w; j++)
                                {
                                    OpenGL.DrawFilledCircle(start + 1 + (int)(i * xd + 1 + xd * 0.5f), y2, rad, Colour.IndianRed, 32);
                                    OpenGL.SetColour(Color.White);
                                    y2 -= rad * 2;
                                }
                            }
                        }
                    }
                }
                // Undoes the translate made before the chart.
                GL.Translate(0, -10.0f, 0);
            }
            OpenGL.SetColour(Color.White);
            this.RenderBase(ms);

            OpenGL.SetColour(Color.White);
            // Render Cursor
            this.RenderCursor();

            this.RenderBack(ms);

            this.ProcessFadeIn();
        }
    }
}
