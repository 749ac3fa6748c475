/*
 * Draws an animated "worm" chart of cumulative runs against balls for the first and second
 * innings, with wicket markers, over and run axis labels, and a hover tooltip for the nearest
 * point. ProcessInput picks the last inning that has statistics, handles back navigation by
 * inspecting the state stack, and on a tap moves iIdx between innings while resetting the reveal
 * animation. ProcessVisual grows prob a step at a time to reveal more balls, scales the y axis to
 * the larger projected total, and draws the chart in layers: grid, run lines, wicket markers,
 * tooltip, tick points and labels. While it draws, the unfinished over of the shown inning is
 * appended to its over list and is taken out again before the menu is drawn.
 */
using System;
using System.Collections.Generic;

using OpenTK.Input;
using OpenTK.Graphics.ES11;

using Resources.Fonts;
using Resources.Sprites;

using Utility.Graphics;
using Utility.Input;

using Cricket.Main.GameObject;
using Cricket.Main.UI;

namespace Cricket.Main
{
    [Serializable()]
    public class GameStateWormScorecard : GameStateMenu
    {
        #region Variables
        /// <summary>
        /// Index of the inning the player has stepped to. ProcessInput sets it to the last
        /// available inning on the first run and keeps it between 0 and the last available index.
        /// </summary>
        private int iIdx = -1;

        /// <summary>
        /// Milliseconds accumulated toward the next reveal step. It is reset to 0 with prob and
        /// maxCount whenever the inning changes.
        /// </summary>
        public float timer;
        /// <summary>
        /// Number of balls revealed so far, derived each frame from prob and capped at the maximum
        /// overs times 6.
        /// </summary>
        public float maxCount;
        /// <summary>
        /// Fraction of the innings revealed, from 0 to 1, grown in ProcessVisual.
        /// </summary>
        public float prob;
        #endregion

        public GameStateWormScorecard()
        {
            enterAnimate = false;
            allowInHeader = true;

            shouldAnimate = false;

            firstRun = true;

            // One tutorial entry; its text and index are passed to the base tutorial handling.
            tutorialIndex = new List<int>()
            { -1, };
            tutorialText = new List<string>()
            { "Tap on the line to see the inning score.",  };
        }

        public override void CreateMenu(bool onlyList = false)
        {
            // The menu starts with no options; ProcessVisual still draws whatever _option holds.
            _option = new List<Cricket.Main.UI.MenuOption>();
        }

        public override void ProcessInput(float ms)
        {
            // Walks down from the current inning number to the highest index that is in the array
            // and not null, stopping at 0. Example: InningNumber 3 with a 2-slot array and slot 1
            // null gives 0.
            int idx = Parent.InningNumber;
            
            while (idx >= Parent.InningStatistics.Length) { idx--; }
            while (idx > 0 && Parent.InningStatistics[idx] == null) { idx--; }

            // iMaxIdx keeps the real last inning, while idx, the upper bound for stepping forward,
            // is forced to 1 in a split game.
            int iMaxIdx = idx;
            if (Parent.IsSplit && Parent.SplitCount > 0) { idx = 1; }


            if (firstRun)
            {
                iIdx = iMaxIdx;

                CreateMenu();

                firstRun = false;
            }

            UpdateOptionIndex();

            // On back, the state is only removed if the stack holds an end-of-match or match-state
            // screen, or holds more than two states with at least one menu among them. Because &&
            // binds tighter than ||, the end check alone is enough. Otherwise play moves on to
            // choosing a bowler.
            ProcessESC(true, null, () =>
                {
                    GameState[] states = Parent.State.ToArray();
                    bool end = false;
                    for (int i = 0; i < states.Length; i++)
                    {
                        if (states[i].GetType() == typeof(GameStateEndOfMatch) || states[i].GetType() == typeof(GameStateMatchState))
                        {
                            end = true;
                        }
                    }

                    bool menu = false;
                    for (int i = 0; i < states.Length; i++)
                    {
                        if (states[i].GetType().IsSubclassOf(typeof(GameStateMenu)))
                        {
                            menu = true;
                        }
                    }

                    if (states.Length > 2 && menu || end)
                    {
                        Parent.RemoveState();
                    }
                    else
                    {
                        SwitchState(true, new GameStateChooseBowler());
                    }
                });


            // Option 0 steps back and option 1 steps forward, never past 0 or idx. Each step
            // restarts the reveal from an empty chart.
            if (SDL.LeftButton && _index != -1)
            {
                // The click is cleared first so the same press is not handled again on the next
                // frame.
                SDL.Clear(false, 300);

                switch (_index)
                {
                    case 0:
                        if (iIdx > 0)
                        {
                            prob = 0f;
                            timer = 0f;
                            maxCount = 0;
                            iIdx--;

                            CreateMenu();
                        }
                        break;

                    case 1:
                        if (iIdx < idx)
                        {
                            prob = 0f;
                            timer = 0f;
                            maxCount = 0;
                            iIdx++;

                            CreateMenu();
                        }
                        break;
                }
            }
        }

        #region Draw
        public override void ProcessVisual(float ms, float ms2)
        {
            if (fadedOut)
            {
                return;
            }
            // While another state sits on top of the stack, only a progress panel is shown and
            // nothing of the chart is drawn.
            if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateWormScorecard))
            {
                Cricket.Main.UI.UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0, false, false, true);
                return;
            }

            BackgroundManager.Instance.Draw(this, true);

            Font font = Theme.DefaultFont;

            Team team = TeamManager.Instance.TeamList[Parent.InningStatistics[iIdx].Team1];
            Colour col = new Colour(0.05f, 0.31f, 0.38f, 0.6f);

            int width = font.Measure(Parent.BattingTeam).Width + 10 + 37 + font.Measure(" VS ").Width + font.Measure(Parent.BowlingTeam).Width + 10 + 37;
            int x = OpenGL.INNER_WIDTH / 2 - width / 2;

            UIHeaderManager.Instance.ShowHeader("COMPARATIVE SCORES", true, "BACK", true, () => ForceESC());

            OpenGL.SetColour(System.Drawing.Color.White);

            // Recomputes the same clamped inning bound as ProcessInput. It decides whether a
            // second inning is plotted and which inning's current over is merged.
            int idx = Parent.InningNumber;

            while (idx >= Parent.InningStatistics.Length) { idx--; }
            while (idx > 0 && Parent.InningStatistics[idx] == null) { idx--; }

            if (Parent.IsSplit && Parent.SplitCount > 0) { idx = 1; }


            // oversGap spaces the vertical grid lines and over labels; Slog marks every over.
            int oversGap = 5;
            int oversDiv = 5;
            if (Parent.Mode == GameInstance.GameMode.Beach)
            {
                oversGap = 2;
                oversDiv = 4;
            }
            else if (Parent.Mode == GameInstance.GameMode.Slog)
            {
                oversGap = 1;
                oversDiv = Parent.OldMaximumOvers;
            }
            else if (Parent.Mode == GameInstance.GameMode.T20)
            {
                oversGap = 5;
                oversDiv = 4;
            }

            // At most one reveal step runs per frame, and each consumes 100/9 ms, so a leftover
            // carries into the next step. Example from 0: prob goes 0.025, then about 0.208, then
            // about 0.689, then past 1 and is clamped, so the whole innings is shown after four
            // steps.
            timer += ms;
            if (timer > 11f)
            {
                timer -= 100f / 9f;
                prob += 0.025f + (float)Math.Sqrt(prob);
                if (prob > 1f) { prob = 1f; }
            }

            maxCount = (int)(prob * Parent.OldMaximumOvers * 6);
            if (maxCount > Parent.OldMaximumOvers * 6)
            { maxCount = Parent.OldMaximumOvers * 6; }


            // Each projected total adds the run rate times the overs still to bowl to the runs
            // scored. The larger of the two sets the y scale so both lines fit.
            float firstRuns = Parent.InningStatistics[0].Runs;
            float secondRuns = idx > 0 ? Parent.InningStatistics[1].Runs : 0;
            float firstProjected = firstRuns + Parent.InningStatistics[0].RunRate * (Parent.OldMaximumOvers - Parent.InningStatistics[0].Over.Count);
            float secondProjected = idx > 0 ? secondRuns + Parent.InningStatistics[1].RunRate * (Parent.OldMaximumOvers - Parent.InningStatistics[1].Over.Count) : secondRuns;
            float rMax = Math.Max(firstProjected, secondProjected);


			Font f = Theme.DefaultFont;

            System.Drawing.Size textSizeN = font.Measure("00.00");

            float xOffset = (float)textSizeN.Width + 30;
            float xOffset2 = (float)textSizeN.Width + 30;
            int prevY = OpenGL.INNER_HEIGHT - 40;
            int prevYact = OpenGL.INNER_HEIGHT - 40;
            // xGap is the width of one ball and overGap the width of one over, both across the plot
            // width left after the y-label column.
            float xGap = ((float)OpenGL.INNER_WIDTH - 35 - xOffset) / ((float)Parent.OldMaximumOvers * 6);
            float overGap = ((float)OpenGL.INNER_WIDTH - 35 - xOffset2) / ((float)Parent.OldMaximumOvers);

            int yDivisions = 3;
            // The plot is 113 px shorter than the screen and is split into three horizontal bands.
            float yDiv = (OpenGL.INNER_HEIGHT - 70 - 43) / yDivisions;

            float yCoef;
            float yCoef2;


            // A very small maximum below 3 runs is replaced by 6, giving 2 runs per band. A
            // coefficient of 0 for an inning with no runs flattens its line, and the plotting
            // loops skip it anyway.
            if (rMax / yDivisions < 1) { rMax = 2 * yDivisions; }
            yCoef = firstRuns == 0 ? 0 : ((float)(OpenGL.INNER_HEIGHT - 70 - 43) / rMax);
            yCoef2 = secondRuns == 0 ? 0 : ((float)(OpenGL.INNER_HEIGHT - 70 - 43) / rMax);

            // rPerDiv is the run value of one band, used for the y labels.
            float rPerDiv = rMax / yDivisions;
            if (rPerDiv < 1) { rPerDiv = 2; }


            // maxWidth is the right edge after all overs, and maxHeight is the top grid line.
            int maxWidth = (int)(xOffset + (float)Parent.OldMaximumOvers * overGap);
            int maxHeight = (int)(prevY - yDivisions * yDiv);

            for (int i = 0; i <= Parent.OldMaximumOvers; i++)
            {
                if (i % oversGap == 0)
                {
                    int overX = (int)xOffset + (int)(i * overGap);
                    OpenGL.DrawLine(overX, prevY, overX, maxHeight, Colour.White);

                }
            }
            OpenGL.DrawLine(maxWidth, prevY, maxWidth, maxHeight, Colour.White);


            for (int i = 0; i <= yDivisions; i++)
            {
                int yOff = (int)(OpenGL.INNER_HEIGHT - 40 - (yDiv * i));
                OpenGL.DrawLine((int)xOffset, yOff, maxWidth, yOff, Colour.White);
            }



            OpenGL.SetColour(System.Drawing.Color.White);



            float minDist = float.MaxValue;
            string tip = "";

            // A partly bowled over is appended so its balls are counted while drawing. The
            // matching removal near the end of this method must stay, or the list keeps growing
            // every frame.
            if (Parent.InningStatistics[idx].CurrentOver.Ball.Count > 0)
            { Parent.InningStatistics[idx].Over.Add(Parent.InningStatistics[idx].CurrentOver); }

            // Each ball i draws a segment from the previous point to the cumulative runs after i
            // balls. xOffset only advances from ball 1 on, so balls 0 and 1 both start at the left
            // edge.
            for (int i = 0; i <= Math.Min(maxCount, Parent.OldMaximumOvers * 6); i++)
            {
                if (firstRuns > 0)
                {
                    float yOff = Parent.InningStatistics[0].CountRunsForBalls(i) * yCoef;

                    OpenGL.Color3(0f, 1f, 0f);
                    OpenGL.DrawLine((int)xOffset, prevY, (int)(xOffset + xGap), OpenGL.INNER_HEIGHT - 40 - (int)yOff, Colour.IndianRed, 5);


                    // minDist is shared by both lines and by all wicket markers, so the tooltip
                    // shows whichever point is closest. The first inning line accepts the mouse
                    // within 30 px, the second line and the markers only within 10 px.
                    float dx = SDL.MouseX - (xOffset + xGap);
                    float dy = SDL.MouseY - (OpenGL.INNER_HEIGHT - 40 - (int)yOff);
                    float dist = (float)Math.Sqrt(dx * dx + dy * dy);
                    if (dist < minDist && dist < 30f)
                    {
                        minDist = dist;
                        tip = Parent.InningStatistics[0].Team1 + " " + Parent.InningStatistics[0].CountRunsForBalls(i).ToString() + " / " + Parent.InningStatistics[0].CountWicketsForBalls(i).ToString();
                    }

                    if (i > 0)
                    { xOffset += xGap; }
                    prevY = OpenGL.INNER_HEIGHT - 40 - (int)yOff;
                }

                if (secondRuns > 0)
                {
                    float yOff2 = Parent.InningStatistics[1].CountRunsForBalls(i) * yCoef2;

                    OpenGL.SetColour(System.Drawing.Color.Red);
                    OpenGL.DrawLine((int)xOffset2, prevYact, (int)(xOffset2 + xGap), OpenGL.INNER_HEIGHT - 40 - (int)yOff2, Colour.YellowGreen, 5);


                    float dx = SDL.MouseX - (xOffset2 + xGap);
                    float dy = SDL.MouseY - (OpenGL.INNER_HEIGHT - 40 - (int)yOff2);
                    float dist = (float)Math.Sqrt(dx * dx + dy * dy);
                    if (dist < minDist && dist < 10f)
                    {
                        minDist = dist;
                        tip = Parent.InningStatistics[1].Team1 + " " + Parent.InningStatistics[1].CountRunsForBalls(i).ToString() + " / " + Parent.InningStatistics[1].CountWicketsForBalls(i).ToString();
                    }

                    if (i > 0)
                    { xOffset2 += xGap; }
                    prevYact = OpenGL.INNER_HEIGHT - 40 - (int)yOff2;
                }
            }


            // Markers are placed at xOffset + 10, so starting 10 px left of the line start puts
            // each one on the x where its ball's segment begins.
            xOffset = (float)textSizeN.Width + 20;
            xOffset2 = (float)textSizeN.Width + 20;
            GL.Enable(All.PointSmooth);
            int wCount3 = 0;
            int wCountact = 0;

            bool[] bSwitch = null;
            bool[] pSwitch = null;

            if (Parent.InningStatistics[0] != null && Parent.InningStatistics[0].WormWicket.Count > 0)
            {
                bSwitch = new bool[Parent.InningStatistics[0].WormWicket.Count];
            }
            if (Parent.InningStatistics[1] != null && Parent.InningStatistics[1].WormWicket.Count > 0)
            {
                pSwitch = new bool[Parent.InningStatistics[1].WormWicket.Count];
            }

            for (int i = 0; i <= Math.Min(maxCount, Parent.OldMaximumOvers * 6); i++)
            {
                if (firstRuns > 0)
                {
                    float yOff3 = Parent.InningStatistics[0].CountRunsForBalls(i) * yCoef;

                    int tCount = 0;

                    // wCount3 holds the wickets already drawn, so each wicket gets a marker
                    // exactly once even though the count is cumulative.
                    int prev = wCount3;
                    // Wickets that fell on ball i are the new cumulative count minus the count
                    // already seen; several wickets are stacked 9 px apart and centred on the
                    // previous y. Example: tCount 2 gives markerTop = prevY - 8, with markers at prevY -
                    // 8 and prevY + 1.
                    int count = Parent.InningStatistics[0].CountWicketsForBalls(i);

                    tCount = count - prev;
                    wCount3 += tCount;

                    if (tCount > 0)
                    {
                        // Markers are stacked on prevY, the y before this ball's update, which is
                        // where the line stood when the wicket fell.
                        int markerTop = prevY - ((tCount - 1) * 9 + 8) / 2;
                        float[,] markerPoints = new float[tCount, 2];
                        for (int j = 0; j < tCount; j++)
                        {
                            markerPoints[j, 0] = xOffset + 10f;
                            markerPoints[j, 1] = markerTop + j * 9;

                            float dx = SDL.MouseX - (xOffset + 10f);
                            float dy = SDL.MouseY - (markerTop + j * 9);
                            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
                            if (dist < minDist && dist < 10f)
                            {
                                minDist = dist;
                                // Markers are numbered from the top down with the highest wicket
                                // first. Example: prev 3 and tCount 2 label the top marker 5 and
                                // the next one 4.
                                tip = Parent.InningStatistics[0].Team1 + " " + Parent.InningStatistics[0].Worm[i].ToString() + " / " + (prev + (tCount - j)).ToString();
                            }
                        }

                        OpenGL.SetColour(System.Drawing.Color.Yellow);
                        OpenGL.RenderPoints(8f, markerPoints);
                    }

                    if (i > 0)
                    { xOffset += xGap; }

                    prevY = OpenGL.INNER_HEIGHT - 40 - (int)yOff3;
                }

                // The second inning also stops at the length of its Worm list, since the tooltip
                // indexes Worm[i].
                if (secondRuns > 0 && i < Parent.InningStatistics[1].Worm.Count)
                {
                    float yOff4 = Parent.InningStatistics[1].CountRunsForBalls(i) * yCoef2;

                    int tCount = 0;

                    int prev = wCountact;
                    int count = Parent.InningStatistics[1].CountWicketsForBalls(i);
                    tCount = count - prev;
                    wCountact += tCount;

                    if (tCount > 0)
                    {
                        // Uses the same stacking rule as the first inning, centred on the second
                        // line's previous y.
                        int markerTop = prevYact - ((tCount - 1) * 9 + 8) / 2;
                        float[,] markerPoints = new float[tCount, 2];
                        for (int j = 0; j < tCount; j++)
                        {
                            markerPoints[j, 0] = xOffset2 + 10f;
                            markerPoints[j, 1] = markerTop + j * 9;

                            float dx = SDL.MouseX - (xOffset2 + 10f);
                            float dy = SDL.MouseY - (markerTop + j * 9);
                            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
                            if (dist < minDist && dist < 10f)
                            {
                                minDist = dist;
                                tip = Parent.InningStatistics[1].Team1 + " " + Parent.InningStatistics[1].Worm[i].ToString() + " / " + (prev + (tCount - j)).ToString();
                            }
                        }

                        OpenGL.SetColour(System.Drawing.Color.Yellow);
                        OpenGL.RenderPoints(8f, markerPoints);
                    }

                    if (i > 0)
                    { xOffset2 += xGap; }

                    prevYact = OpenGL.INNER_HEIGHT - 40 - (int)yOff4;
                }
            }
            GL.Disable(All.PointSmooth);

            GL.Color4(1, 1, 0, 1);

            // Axis ticks and labels are drawn from the plot's left edge and bottom line, so both
            // are reset after the plotting loops moved them.
            xOffset = (float)textSizeN.Width + 30;
            prevY = OpenGL.INNER_HEIGHT - 40;

            // The tooltip is centred on the mouse, but its x is pulled left if the box would pass
            // the right edge. Example: on an 800 px screen with a 100 px tip, tipX is at most 689.
            if (tip.Length > 0)
            {
                // textSizeN now holds the tip size, and the y labels below use its height for
                // their vertical offset.
                textSizeN = font.Measure(tip);
                int tipX = SDL.MouseX - textSizeN.Width / 2 - 5;
                if (tipX + textSizeN.Width + 10 > OpenGL.INNER_WIDTH - 1)
                {
                    tipX = OpenGL.INNER_WIDTH - 1 - textSizeN.Width - 10;
                }

                UICore.DrawRowAlternate(tipX, SDL.MouseY - textSizeN.Height / 2 - textSizeN.Height / 2 - 5 - 2, tipX + 12 + textSizeN.Width, SDL.MouseY - textSizeN.Height / 2 + 5);
                OpenGL.SetColour(System.Drawing.Color.White);
                Theme.DefaultFont.Render(tipX + 5, SDL.MouseY - textSizeN.Height / 2 + 3, tip);
            }


            for (int i = 0; i <= Parent.OldMaximumOvers; i++)
            {
                if (i % oversGap == 0)
                {
                    int overX = (int)xOffset + (int)(i * overGap);

                    OpenGL.SetColour(System.Drawing.Color.Yellow);
                    OpenGL.RenderPoints(6f, new float[,] { { overX, prevY } });
                }
            }


            for (int y = 0; y <= yDivisions; y++)
            {
                int yOff = (int)(OpenGL.INNER_HEIGHT - 40 - (yDiv * y));

                OpenGL.SetColour(System.Drawing.Color.Yellow);
                // Each y label shows the run value of that band line, truncated to an int.
                // Example: rPerDiv 33.4 gives 0, 33, 66 and 100.
                Theme.DefaultFont.Render(20, (int)(OpenGL.INNER_HEIGHT - 40 - yDiv * y) + textSizeN.Height / 2, ((int)(rPerDiv * y)).ToString());

                OpenGL.SetColour(System.Drawing.Color.Yellow);
                OpenGL.RenderPoints(6f, new float[,] { { xOffset, yOff } });
            }


            for (int i = 0; i <= Parent.OldMaximumOvers; i++)
            {
                if (i % oversGap == 0)
                {
                    // Width is measured for the same label that is drawn, so each label sits
                    // centred on its grid line.
                    System.Drawing.Size textSize = font.Measure(i.ToString());

                    OpenGL.SetColour(System.Drawing.Color.Yellow);
                    Theme.DefaultFont.Render((int)xOffset + (int)(i * overGap) - textSize.Width / 2, OpenGL.INNER_HEIGHT - 20, i.ToString());
                }
            }


            // Undoes the append made before plotting. It uses the same inning and ball check, so
            // it only removes what was added.
            if (Parent.InningStatistics[idx].CurrentOver.Ball.Count > 0)
            { Parent.InningStatistics[idx].Over.Remove(Parent.InningStatistics[idx].CurrentOver); }

            OpenGL.SetColour(System.Drawing.Color.White);

            // Options are drawn over the chart with the current selection index.
            foreach (Cricket.Main.UI.MenuOption mo in _option)
            {
                mo.Draw(_index, ms, false);
            }

            OpenGL.SetColour(System.Drawing.Color.White);
            RenderCursor();

            RenderBack(ms);

            ProcessFadeIn();


            ProcessTutorials();
        }
        #endregion
    }
}
