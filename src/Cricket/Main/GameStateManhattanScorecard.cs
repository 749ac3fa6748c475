/*
 * Draws a Manhattan chart for one innings at a time: one bar per over showing the runs scored in
 * it, with arrow buttons to step between innings. ProcessInput works out the latest recorded
 * innings, picks it on the first call, and moves iIdx back or forward on button clicks, with
 * CreateMenu rebuilding the buttons to match. ProcessVisual turns the innings' Worm list into
 * per-over run totals and scales the grid to the tallest bar. It reveals bars a few overs at a
 * time using timer and maxCount, which are reset whenever the innings changes.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.UI;
using OpenTK.Graphics.ES11;
using Resources;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateManhattanScorecard : GameStateMenu
    {
        /// <summary>
        /// Milliseconds gathered toward the next reveal step; ProcessVisual spends about 11.1 ms
        /// per step.
        /// </summary>
        public float timer;

        /// <summary>
        /// How many overs of bars are revealed so far, capped at OldMaximumOvers.
        /// </summary>
        public float maxCount;

        /// <summary>
        /// Index into InningStatistics of the innings being shown; -1 until the first ProcessInput
        /// call sets it.
        /// </summary>
        private int iIdx = -1;

        /// <summary>
        /// firstRun defers choosing the innings and building the menu to the first ProcessInput
        /// call, which reads Parent.
        /// </summary>
        public GameStateManhattanScorecard()
        {
            firstRun = true;
            allowInHeader = true;
            enterAnimate = false;
            shouldAnimate = false;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            int iInningNumber = Parent.InningNumber;
            // The empty loops step the index down until it lies inside the array, then past null
            // slots, stopping at 0 at the lowest. A split match with SplitCount above 0 is forced
            // to innings 1. ProcessInput and ProcessVisual repeat the same steps.
            for (; iInningNumber >= Parent.InningStatistics.Length; iInningNumber--)
            {
            }
            for (; iInningNumber > 0 && Parent.InningStatistics[iInningNumber] == null; iInningNumber--)
            {
            }
            if (Parent.IsSplit && Parent.SplitCount > 0)
            {
                iInningNumber = 1;
            }
            string teamName = ((iIdx == -1) ? null : Parent.InningStatistics[iIdx].Team1);
            _option = new System.Collections.Generic.List<MenuOption>();
            // Arrow buttons are added only when an innings beyond index 0 exists. The two flags
            // are iIdx > 0 and iIdx < iInningNumber, the same bounds ProcessInput checks before
            // moving.
            if (iInningNumber > 0)
            {
                AddMultioptionButton(155, 8, OpenGL.INNER_WIDTH - 190 + 35, UIHeader.HEADER_HEIGHT - 8, 0, iIdx > 0, 1, iIdx < iInningNumber);
            }
        }

        public override void ProcessInput(float ms)
        {
            // Get the current inning we are dealing with
            int iInningNumber = Parent.InningNumber;

            // Verify it's a valid inning ... if not go back a set of innings
            for (; iInningNumber >= Parent.InningStatistics.Length; iInningNumber--) ;
            for (; iInningNumber > 0 && Parent.InningStatistics[iInningNumber] == null; iInningNumber--) ;
            if (Parent.IsSplit && Parent.SplitCount > 0)
                iInningNumber = 1;

            if (firstRun)
            {
                iIdx = iInningNumber;
                CreateMenu();
                firstRun = false;
            }

            UpdateOptionIndex();

            //Input check on back button being pressed
            ProcessESC(true, null, () => {
                // The back action pops this state when the stack holds an end-of-match or
                // match-state screen, or when it has more than two states and any of them derives
                // from GameStateMenu. Because & binds tighter than |, seen1 alone is enough;
                // otherwise it switches to GameStateChooseBowler.
                GameState[] states = Parent.State.ToArray();
                
                // have we seen an end or match first?
                bool seen1 = false;
                for (int i = 0; i < states.Length; i++)
                    if (states[i].GetType() == typeof(GameStateEndOfMatch) ||
                        states[i].GetType() == typeof(GameStateMatchState))
                        seen1 = true;

                // Are we any deeper ... ?
                bool seen2 = false;
                for (int i = 0; i < states.Length; i++)
                    if (states[i].GetType().IsSubclassOf(typeof(GameStateMenu)))
                        seen2 = true;

                // Multi back options    
                if (states.Length > 2 & seen2 | seen1)
                    Parent.RemoveState();
                else
                    SwitchState(true, new GameStateChooseBowler());
            });

            // Check the left button, should cycle through the new inning statistics
            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear(false, 300);
                // Option 0 steps back and option 1 steps forward. timer and maxCount are zeroed so
                // the bars of the newly shown innings animate in again from the first over.
                if (_index == 0 && iIdx > 0)
                {
                    timer = 0;
                    maxCount = 0;
                    iIdx--;
                    CreateMenu();
                }
                else if (_index == 1 && iIdx < iInningNumber)
                {
                    timer = 0;
                    maxCount = 0;
                    iIdx++;
                    CreateMenu();
                }
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            // Check if faded out, then don't show either.
            if (fadedOut)
                return;

            // While another state sits on top of the stack, only a progress message is drawn and
            // the chart is skipped.
            if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateManhattanScorecard))
            {
                UI.UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim);
                return;
            }

            // Show the background!
            GameObject.BackgroundManager.Instance.Draw(this);

            // Get the font we need to use
            Font regular = Theme.DefaultFont;

            GameObject.Team team = GameObject.TeamManager.Instance.TeamList[Parent.InningStatistics[iIdx].Team1];

            Colour clr = new Colour(0.05f, 0.31f, 0.38f, 0.6f);
            UIHeaderManager.Instance.ShowHeader(
                Parent.InningStatistics[iIdx].Team1, 
                true, 
                "BACK", 
                true, 
                () => { ForceESC(); }, null, 
                false, null,
                AnimatingOut);

            OpenGL.SetColour(System.Drawing.Color.White);

            /* Draw the Worm*/
            timer += ms;
            // At most one step is taken per frame. maxCount grows by 1 + sqrt(maxCount), so from 0
            // it goes 1, 3, about 5.7, then about 9.1, revealing overs faster as it rises.
            if (timer > 11)
            {
                timer -= 11.111111f; //NOTE: 200.0f / 18.0f;
                maxCount += 1 + (float)Math.Sqrt(maxCount);
                if (maxCount > Parent.OldMaximumOvers)
                    maxCount = Parent.OldMaximumOvers;

            }
            // The code takes each Worm entry as a running total per ball: every sixth entry closes
            // an over whose runs are that total minus the total at the previous over's end. With
            // entries 1,1,5,5,6,7,7,11 the first over gives 7, and the two leftover entries add a
            // partial over of 11 - 7 = 4.
            List<int> inn = new List<int>();
            int last = 0;
            int runs = 0;
            int wkts = 0;

            for (int i = 0; i < Parent.InningStatistics[iIdx].Worm.Count; i++)
            {
                runs = Parent.InningStatistics[iIdx].Worm[i];
                wkts++;
                if (wkts == 6)
                {
                    wkts = 0;
                    inn.Add(runs - last);
                    last = runs;
                    runs = 0;
                }
            }

            // find an ok value for the runs
            if (runs > 0)
                inn.Add(runs - last);

            // The tallest bar sets the scale, rounded up to a multiple of 5: 13 becomes 15, and an
            // all-zero innings uses 6, which becomes 10.
            int maxHeight = 0;
            for (int i = 0; i < inn.Count; i++)
            {
                if (inn[i] > maxHeight)
                    maxHeight = inn[i];
            }

            if (maxHeight == 0)
                maxHeight = 6;

            while (maxHeight % 5 != 0) maxHeight++;

            int xAxis = 5; // every 5 overs a line.
            int yAxis = 5; // every 5 runs a line.

            // adjust for limited overs and non-limited overs.
            if (Parent.Mode == GameInstance.GameMode.Beach)
            {
                xAxis = 2;
                yAxis = 4;
            }
            else if (Parent.Mode == GameInstance.GameMode.HongKongSixes)
            {
                xAxis = 1;
                yAxis = Parent.OldMaximumOvers;
            }

            // display the x and y axis
            int rYAxis = maxHeight;
            // rXAxis is pixels per run, so a bar of maxHeight runs reaches the full plot height of
            // INNER_HEIGHT - 113. rRoversAxis splits that height into yAxis bands, and rovPerPixel
            // is the runs each band stands for. With maxHeight 15 and yAxis 5, the labels read 0,
            // 3, 6, 9, 12, 15.
            float rXAxis = rYAxis > 0 ? ((float)(OpenGL.INNER_HEIGHT - 70 - 43) / (float)rYAxis) : 0.0f;

            int rOvers = yAxis;
            float rRoversAxis = rYAxis > 0 ? ((float)(OpenGL.INNER_HEIGHT - 70 - 43) / (float)rOvers) : 0.0f;

            float rovPerPixel = rOvers > 0 ? ((float)maxHeight / (float)rOvers) : 2.0f;

            // display the x axis
            System.Drawing.Size over = regular.Measure("00.00");
            // moveUp is the left margin, wide enough for a y label. overPerPixel holds pixels per
            // over, spreading OldMaximumOvers across the remaining width less 35. screenY is the
            // baseline.
            int moveUp = over.Width + 30;
            float overPerPixel = (float)(OpenGL.INNER_WIDTH - 35 - moveUp) / (float)Parent.OldMaximumOvers;
            int screenY = OpenGL.INNER_HEIGHT - 40;

            // One horizontal line is drawn per band boundary, yAxis + 1 in all, each spanning
            // every over.
            for (int i = 0; i <= rOvers; i++)
                OpenGL.DrawLine(moveUp, screenY - (int)(i * rRoversAxis), (int)(moveUp + Parent.OldMaximumOvers * overPerPixel), screenY - (int)(i * rRoversAxis), Colour.White);

            // display the y axis.
            for (int i = 0; i <= Parent.OldMaximumOvers; i++)
                if (i % xAxis == 0)
                    OpenGL.DrawLine(moveUp + (int)(i * overPerPixel), screenY, moveUp + (int)(i * overPerPixel), screenY - (int)(maxHeight * rXAxis), Colour.White);

            GL.Disable(All.Blend);
            // Now print all the terms on the y axis
            for (int i = 0; i <= rOvers; i++)
            {
                OpenGL.SetColour(System.Drawing.Color.Yellow);
                Theme.DefaultFont.Render(20, (int)(OpenGL.INNER_HEIGHT - 40 - rRoversAxis * i), ((int)(rovPerPixel * i)).ToString());
            }

            // Over numbers are centred under each vertical line by half their measured width.
            for (int i = 0; i <= Parent.OldMaximumOvers; i++)
                if (i % xAxis == 0)
                {
                    System.Drawing.Size s = regular.Measure(i.ToString());
                    OpenGL.SetColour(System.Drawing.Color.Yellow);
                    Theme.DefaultFont.Render(moveUp + (int)(i * overPerPixel) - s.Width / 2, OpenGL.INNER_HEIGHT - 20, i.ToString());
                }

            Colour box = null;
            int li = Parent.InningNumber;
            string last1 = "";
            for (; li >= Parent.InningStatistics.Length; li--) ;
            for (; li > 0 && Parent.InningStatistics[li] == null; li--) ;
            if (Parent.IsSplit && Parent.SplitCount > 0)
                li = 1;

            // Only overs up to maxCount are drawn, which produces the reveal animation. The first
            // innings is drawn in red and later ones in green.
            for (int i = 0; i <= Math.Min(maxCount, Parent.OldMaximumOvers); i++)
            {
                if (iIdx == 0)
                    box = Colour.IndianRed;
                else
                    box = Colour.YellowGreen;

                // The null check and the loop both read Slog of the innings being shown. Each Slog
                // entry from index 1 on is a [start,
                // end) range of overs drawn in blue.
                if (Parent.InningStatistics[iIdx].Slog != null)
                {
                    for (int s = 1; s < Parent.InningStatistics[iIdx].Slog.Count; s++)
                    {
                        if (i >= Parent.InningStatistics[iIdx].Slog[s][0] && i < Parent.InningStatistics[iIdx].Slog[s][1])
                        {
                            box = new Colour(0, 0.5f, 1.0f, 1.0f); 
                        }
                    }
                }

                // Overs with no runs, and overs not yet bowled, get no bar. A bar spans from one
                // over's line to the next, and last1 keeps the runs of the bar under the mouse.
                if (i < inn.Count && inn[i] > 0)
                {
                    // draw in the boxes.
                    OpenGL.DrawBox(
                        moveUp + (int)(i * overPerPixel) + 1, 
                        screenY - 1, 
                        moveUp + (int)((i + 1) * overPerPixel), 
                        (screenY - (int)(inn[i] * rXAxis)),
                        box);

                    // display the value.
                    if (SDL.MouseX >= moveUp + (int)(i * overPerPixel) + 1 &&
                        SDL.MouseY <= screenY - 1 &&
                        SDL.MouseX <= moveUp + (int)((i + 1) * overPerPixel) &&
                        SDL.MouseY >= screenY - (int)(inn[i] * rXAxis))
                    {
                        last1 = inn[i].ToString();
                    }
                }
            }

            // Yellow dots mark the left end of every horizontal line.
            float[,] points = new float[rOvers + 1, 2];
            for (int i = 0; i <= rOvers; i++)
            {
                points[i, 0] = moveUp;
                points[i, 1] = screenY - i * rRoversAxis;
            }

            OpenGL.SetColour(System.Drawing.Color.Yellow);
            OpenGL.RenderPoints(6, points);

            int c = 0;

            // Ticks are counted first so the array can be sized, then filled with one dot per
            // vertical line on the baseline.
            for (int i = 0; i <= Parent.OldMaximumOvers; i++)
                if (i % xAxis == 0)
                    c++;

            points = new float[c, 2];
            c = 0;

            for (int i = 0; i <= Parent.OldMaximumOvers; i++)
                if (i % xAxis == 0)
                {
                    points[c, 0] = moveUp + i * overPerPixel;
                    points[c, 1] = screenY;
                    c++;
                }


            OpenGL.SetColour(System.Drawing.Color.Yellow);
            OpenGL.RenderPoints(6, points);

            OpenGL.SetColour(System.Drawing.Color.White);
            // Buttons, cursor and back control are drawn last, over the chart.
            for (int i = 0; i < _option.Count; i++)
            {
                _option[i].Draw(_index, ms);
            }


            OpenGL.SetColour(System.Drawing.Color.White);
            RenderCursor();
            RenderBack(ms);
            
            ProcessFadeIn();
        }
    }
}
