/*
 * Plots the cumulative run rate of one innings ball by ball as an animated line graph. Buttons
 * step between innings, and a hover label shows the rate nearest the pointer. On the first input
 * pass, ProcessInput picks the latest started innings, builds the menu and fills rr with a run
 * rate for every ball of every innings up to it. ProcessVisual then reads rr[iIdx] each frame. The
 * reveal is driven by timer, prob and maxCount: ProcessVisual advances them and the innings
 * buttons reset them, so each switch replays the line from the start.
 */
using System;
using OpenTK.Graphics.ES11;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.CompilerServices;

using Utility.Graphics;
using Utility.Input;

using Cricket.Utility.Maths;
using Cricket.Main.GameObject;
using Cricket.Main.UI;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateRunRateScorecard : GameStateMenu
    {
        /// <summary>
        /// Innings currently shown, -1 until the first ProcessInput pass sets it. CreateMenu and
        /// ProcessVisual both index InningStatistics with it, so ProcessInput has to run before
        /// either of them.
        /// </summary>
        private int iIdx = -1;
        /// <summary>
        /// One list per innings, where entry j holds the run rate after j + 1 balls; an innings
        /// with no overs gets an empty list.
        /// </summary>
        List<List<float>> rr = new List<List<float>>();
        /// <summary>
        /// prob is the revealed fraction of the x axis (0 to 1), maxCount is the number of balls
        /// that fraction covers, and timer is the time carried toward the next reveal step.
        /// </summary>
        public float timer = 0, maxCount = 0, prob = 0;

        public GameStateRunRateScorecard()
        {
            this.firstRun = true;
            this.enterAnimate = false;
            this.allowInHeader = true;
            this.shouldAnimate = false;
            // A single tutorial entry at -1; ProcessVisual calls ProcessTutorials with the same
            // -1.
            this.tutorialIndex = new List<int>(new int[] { -1 });
            this.tutorialText = new List<string>(new string[] { "Tap on the line to see the runrate." });
        }

        public override void CreateMenu(bool onlyList = false)
        {
            // Latest innings with statistics: clamp InningNumber below the array length, then step
            // back over null entries, stopping at 0. With InningNumber 3, an array of length 2 and
            // entry [1] null, this gives 0. A split match with SplitCount above 0 pins the result
            // to 1.
            int iIndex = Parent.InningNumber;
            for (; iIndex >= Parent.InningStatistics.Length; iIndex--) ;
            for (; iIndex > 0 && Parent.InningStatistics[iIndex] == null; iIndex--) ;
            if (Parent.IsSplit && Parent.SplitCount > 0)
                iIndex = 1;

            string current = iIdx != -1 ? Parent.InningStatistics[iIdx].Team1 : "Has not started.";

            this._option = new List<UI.MenuOption>();

            // Buttons 0 and 1 step to the previous and next innings. Each is enabled only while
            // iIdx can move that way, and neither is added when innings 0 is the only one.
            if (iIndex > 0)
                this.AddMultioptionButton(155, 8, OpenGL.INNER_WIDTH - (155 + 35) + 35, UIHeader.HEADER_HEIGHT - 8, 0, (iIdx > 0), 1, (iIdx < iIndex));
        }

        public override void ProcessInput(float ms)
        {
            int iIndex = Parent.InningNumber;
            for (; iIndex >= Parent.InningStatistics.Length; iIndex--) ;
            for (; iIndex > 0 && Parent.InningStatistics[iIndex] == null; iIndex--) ;
            if (Parent.IsSplit && Parent.SplitCount > 0)
                iIndex = 1;

            if (firstRun == true)
            {
                // The screen opens on the latest innings.
                this.iIdx = iIndex;
                this.CreateMenu();
                firstRun = false;
                rr = new List<List<float>>();
                // The over in progress is appended for the duration of the calculation so its
                // balls count, then removed again at the end so the stored statistics are left as
                // they were.
                if (Parent.InningStatistics[iIdx].CurrentOver.Ball.Count > 0) Parent.InningStatistics[iIdx].Over.Add(Parent.InningStatistics[iIdx].CurrentOver);
                // Each started innings gets Over.Count * 6 samples; with 3 overs that is 18 calls,
                // GetRunRateForBalls(1) through GetRunRateForBalls(18).
                for (int i = 0; i <= iIdx; i++)
                {
                    if (i < Parent.InningStatistics.Length && Parent.InningStatistics[i] != null)
                    {
                        rr.Add(new List<float>());
                        for (int j = 0; j < Parent.InningStatistics[i].Over.Count * 6; j++)
                            this.rr[i].Add(Parent.InningStatistics[i].GetRunRateForBalls(j + 1));
                    }
                }
                if (Parent.InningStatistics[iIdx].CurrentOver.Ball.Count > 0) Parent.InningStatistics[iIdx].Over.Remove(Parent.InningStatistics[iIdx].CurrentOver);
            }

            this.UpdateOptionIndex(null);

            // Back pops this state when an end-of-match or match-state screen is anywhere in the
            // stack, or when the stack holds more than two states with at least one menu among
            // them; otherwise it switches to the bowler choice screen.
            this.ProcessESC(true, null, () =>
                {
                    GameState[] s = Parent.State.ToArray();
                    bool eom = false;
                    for (int i = 0; i < s.Length; i++)
                        if (s[i].GetType() == typeof(GameStateEndOfMatch) || s[i].GetType() == typeof(GameStateMatchState))
                            eom = true;
                    // find a menu state in the list
                    bool first = false;
                    for (int i = 0; i < s.Length; i++)
                        if (s[i].GetType().IsSubclassOf(typeof(GameStateMenu)))
                            first = true;
                    if ((s.Length > 2 && first) || eom)
                        Parent.RemoveState();
                    else
                        this.SwitchState(true, new GameStateChooseBowler());
                });

            // Buttons 0 and 1 move one innings back or forward within 0..iIndex. They zero the
            // reveal fields so the new line animates from the start, and rebuild the menu so the
            // buttons' enabled state follows the new index.
            if (SDL.LeftButton == true && this._index != -1)
            {
                SDL.Clear();
                switch (_index)
                {
                    case 0: if (iIdx > 0) { prob = 0; timer = 0; maxCount = 0; iIdx--; this.CreateMenu(); }
                        break;
                    case 1: if (iIdx < iIndex) { prob = 0; timer = 0; maxCount = 0; iIdx++; this.CreateMenu(); }
                        break;
                }
            } 
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (fadedOut)
                return;

            // While another state is on top of the stack, only a progress message is drawn.
            if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateRunRateScorecard))
            {
                UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim, false, false, true);
                
                return;
            }

            // Draw the background
            BackgroundManager.Instance.Draw(this, true);

            global::Resources.Fonts.Font font = UI.Theme.DefaultFont;

            // Show the header (it overrides the background)
            Team t = TeamManager.Instance.TeamList[Parent.InningStatistics[iIdx].Team1];

            // shade table bit
            Colour shade = new Colour(0.05f, 0.31f, 0.38f, 0.6f);
            

            UIHeaderManager.Instance.ShowHeader(Parent.InningStatistics[iIdx].Team1, true, "BACK", true, () => { this.ForceESC(); }, null, false, null, GameState.AnimatingOut);

            OpenGL.SetColour(Color.White);

            // The y axis runs to the highest rate in the innings; an innings with no positive rate
            // uses 6, so the scale is never zero.
            float maxRunRate = 0;
            for (int i = 0; i < rr[iIdx].Count; i++)
            {
                if (rr[iIdx][i] > maxRunRate)
                    maxRunRate = rr[iIdx][i];
            }
            if (maxRunRate == 0)
                maxRunRate = 6;

            timer += ms;

            // Each time more than 11 ms have accumulated, about 11.11 ms (900/81) is taken off and
            // prob grows by 0.025 plus its own square root, so the reveal speeds up: 0, 0.025,
            // about 0.183, about 0.636, then capped at 1.
            if (this.timer > 11.0f)
            {
                this.timer -= 900.0f / 81.0f;
                this.prob += 0.025f + (float)Math.Sqrt((double)prob);
                if (this.prob > 1)
                    this.prob = 1;
            }

            // Balls revealed so far; with 20 overs and prob 0.183 this is (int)21.96 = 21.
            maxCount = (int)(prob * Parent.OldMaximumOvers * 6);

            if (maxCount > Parent.OldMaximumOvers * 6)
                maxCount = Parent.OldMaximumOvers * 6;

            // oSkip is the gap in overs between vertical grid lines and their labels, and xSkip is
            // the number of horizontal bands on the rate axis. In T20 there is a grid line every
            // over and one band per over.
            int oSkip = 5, xSkip = 5;
            if (Parent.Mode == GameInstance.GameMode.Beach)
            {
                oSkip = 2;
                xSkip = 4;
            }
            else if (Parent.Mode == GameInstance.GameMode.T20)
            {
                oSkip = 1;
                xSkip = Parent.OldMaximumOvers;
            }

            int runsSkip = xSkip;

            Size mSz = font.Measure("00.00");
            // Left margin wide enough for a rate label such as 00.00, plus 30 pixels.
            int left = mSz.Width + 30;

            // xDist is pixels per ball across the full match length, yDist is pixels per unit of
            // run rate, yAdd is the pixel gap between horizontal grid lines and xAdd is the rate
            // step per grid line. With maxRunRate 8 and 4 bands, the labels read 0.00, 2.00, 4.00,
            // 6.00 and 8.00.
            float xDist = (float)(OpenGL.INNER_WIDTH - 35 - left) / (Parent.OldMaximumOvers * 6);
            float maxRun = maxRunRate;
            float yDist = maxRun > 0 ? (OpenGL.INNER_HEIGHT - 70 - 43) / maxRun : 0;
            float yAdd = maxRun > 0 ? (float)(OpenGL.INNER_HEIGHT - 70 - 43) / runsSkip : 0;
            float xAdd = runsSkip > 0 ? maxRunRate / runsSkip : 2;

            int bttm = OpenGL.INNER_HEIGHT - 40;
            GL.Disable(All.Blend);
            // Horizontal grid lines mark each band, then vertical lines at every oSkip-th over
            // reach up to the top band.
            for (int i = 0; i <= runsSkip; i++)
                OpenGL.DrawLine(left, bttm - (int)(i * yAdd), (int)(left + Parent.OldMaximumOvers * xDist * 6), bttm - (int)(i * yAdd), new Colour(1, 1, 1), 1.0f);
            for (int i = 0; i <= Parent.OldMaximumOvers; i++)
                if(i % oSkip == 0)
                    OpenGL.DrawLine(left + (int)(i * xDist * 6), bttm, left + (int)(i * xDist * 6), bttm - (int)(maxRunRate * yDist), new Colour(1, 1, 1), 1.0f);

            for (int i = 0; i <= runsSkip; i++)
            {
                OpenGL.SetColour(Color.Yellow);
                Theme.DefaultFont.Render(20, (int)(OpenGL.INNER_HEIGHT - 40 - i * yAdd), (i * xAdd).ToString("f2"));
            }

            for (int i = 0; i <= Parent.OldMaximumOvers; i++)
            {
                if (i % oSkip == 0)
                {
                    Size sz = font.Measure(i.ToString());
                    OpenGL.SetColour(Color.Yellow);
                    Theme.DefaultFont.Render(left + (int)(i * xDist * 6) - sz.Width / 2, OpenGL.INNER_HEIGHT - 20, i.ToString());
                }
            }

            Colour c = null;

            int index = Parent.InningNumber;
            for (; index >= Parent.InningStatistics.Length; index--) ;
            for (; index > 0 && Parent.InningStatistics[index] == null; index--) ;
            if (Parent.IsSplit && Parent.SplitCount > 0)
                index = 1;
            float closest = float.MaxValue;
            string scrub = "";
            int last = OpenGL.INNER_HEIGHT - 40;
            if (rr[iIdx].Count > 0)
                last = OpenGL.INNER_HEIGHT - 40 - (int)(rr[iIdx][0] * yDist);
            // Each ball with a positive rate adds a segment from the previous plotted point to
            // this ball's point, which sits one ball to the right at (i + 1) * xDist. Balls with
            // rate 0 are skipped without moving last, so the line bridges them.
            for (int i = 0; i <= (int)Math.Min(maxCount, Parent.OldMaximumOvers * 6); i++)
            {
                // The first innings is drawn in red, every later one in green.
                if (iIdx == 0)
                    c = Colour.IndianRed;
                else
                    c = Colour.YellowGreen;

                if (i < rr[iIdx].Count && rr[iIdx][i] > 0)
                {
                    OpenGL.DrawLine(left + (int)(i * xDist), last, left + (int)((i + 1) * xDist), OpenGL.INNER_HEIGHT - 40 - (int)(rr[iIdx][i] * yDist), c, 5);

                    // The pointer picks the plotted point nearest to it within 30 pixels, and that
                    // point's team and rate become the hover label.
                    float xd = SDL.MouseX - (left + (int)((i + 1) * xDist));
                    float yd = SDL.MouseY - (OpenGL.INNER_HEIGHT - 40 - (int)(rr[iIdx][i] * yDist));
                    float mouseD = (float)Math.Sqrt(xd * xd + yd * yd);
                    if (mouseD < closest && mouseD < 30)
                    {
                        closest = mouseD;
                        scrub = Parent.InningStatistics[iIdx].Team1 + " " + (rr[iIdx][i]).ToString("f2");
                    }

                    last = OpenGL.INNER_HEIGHT - 40 - (int)(rr[iIdx][i] * yDist);
                }
            }

            // Yellow dots mark the tick positions on both axes.
            for (int i = 0; i <= runsSkip; i++)
            {
                GL.PointSize(6);
                OpenGL.SetColour(Color.Yellow);
                OpenGL.RenderPoints(6, new float[,] { { left, OpenGL.INNER_HEIGHT - 40 - i * yAdd } });
            }
            for (int i = 0; i <= Parent.OldMaximumOvers; i++)
            {
                if (i % oSkip == 0)
                {
                    OpenGL.SetColour(Color.Yellow);
                    OpenGL.RenderPoints(6, new float[,] { { left + i * xDist * 6, OpenGL.INNER_HEIGHT - 40 } });
                }
            }

            OpenGL.SetColour(Color.White);
            if (scrub.Length > 0)
            {
                Size sz = font.Measure(scrub);
                int sl = SDL.MouseX - sz.Width / 2 - 5;
                // The label is centred on the pointer but pulled left so its box stays inside the
                // screen width.
                if (sl + sz.Width + 10 > OpenGL.INNER_WIDTH - 1)
                    sl = OpenGL.INNER_WIDTH - 1 - sz.Width - 10;
                UICore.DrawRowAlternate(sl, SDL.MouseY - sz.Height / 2 - sz.Height / 2 - 7, sl + 12 + sz.Width, SDL.MouseY - sz.Height / 2 + 5);
                OpenGL.SetColour(Color.White);
                Theme.DefaultFont.Render(sl + 5, SDL.MouseY - sz.Height / 2 + 3, scrub);
            }
            // Draws the innings buttons.
            for (int i = 0; i < this._option.Count; i++)
                _option[i].Draw(this._index, ms);

            OpenGL.SetColour(Color.White);

            // Render Cursor
            this.RenderCursor();

            this.RenderBack(ms);

            this.ProcessFadeIn();
            this.ProcessTutorials(-1);
        }
    }
}
