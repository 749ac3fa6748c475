/*
 * Shows a replay screen for the deliveries of one over. The player picks an innings, a bowler and
 * one of that bowler's overs through three arrow rows. The chosen over's ball paths are drawn in
 * 3D over the pitch, with a table of ball number, result and speed beneath. On its first call
 * ProcessInput selects the latest innings and the current bowler, and temporarily appends the over
 * in progress to that bowler's over list so it can be browsed; Back removes it again on leaving.
 * The selection lives in the index fields: CreateMenu reads them to rebuild the buttons, and
 * ProcessVisual reads them to pick the over and to step the replay timer each frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cricket.Main.GameObject;
using Cricket.Main.Physics;
using Cricket.Main.UI;
using Cricket.Utility;
using Cricket.Utility.Maths;
using OpenTK.Graphics.ES11;
using Resources.Fonts;
using Resources.Sprites;
using Utility.Graphics;
using Utility.Input;
using Font = Resources.Fonts.Font;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateDeliverySummary : GameStateMenu
    {
        private float                   scale       = 1.5f;
        private int                     offset      = 2;
        /// <summary>
        /// Milliseconds left in the gap between one replayed ball and the next; ProcessVisual sets
        /// it to 100 when a ball's path has been fully drawn, and advances playIdx when it runs
        /// out.
        /// </summary>
        private float                   pause;
        /// <summary>
        /// Ball being replayed while playBack is true.
        /// </summary>
        private int                     playIdx     = 0;
        /// <summary>
        /// True while balls are replayed one at a time; after the last ball it turns false and
        /// every ball of the over is drawn together. Any option click sets it back to true.
        /// </summary>
        private bool                    playBack    = true;
        /// <summary>
        /// Milliseconds of animation for the current replay; playTime / 3 is how many path points
        /// are drawn, so a path of 120 points takes about 360 ms.
        /// </summary>
        private float                   playTime    = 0f;
        /// <summary>
        /// Name of the selected innings' Team2, used to look up the team and label the header; null
        /// until an innings is selected.
        /// </summary>
        private string                  team        = "";

        /// <summary>
        /// Innings selected on first run; Back uses it to take the over in progress out of the
        /// bowler's list again.
        /// </summary>
        private int                     fidx        = -1;
        /// <summary>
        /// Selected innings index into Parent.InningStatistics; -1 until the first ProcessInput
        /// call.
        /// </summary>
        private int                     iIdx        = -1;
        /// <summary>
        /// Index of the selected bowler in the innings' BowlingOrder, or -1 when the order is
        /// empty.
        /// </summary>
        private int                     iIdx2       = -1;
        /// <summary>
        /// Index of the selected over in that bowler's Over list, or -1 when none is selected.
        /// </summary>
        private int                     iIdx3       = -1;

        /// <summary>
        /// Turns off entry animation and marks the first run, so ProcessInput does its one-off
        /// selection setup.
        /// </summary>
        public GameStateDeliverySummary()
        {
            ReverseRender = true;
            allowInHeader = true;
            firstRun = true;
            enterAnimate = false;
            shouldAnimate = false;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            // Finds the highest innings with statistics: clamp below the array length, then step
            // down past null entries, stopping at 0. For example, with InningNumber 3, a length of
            // 3 and entry 2 null, lInn goes 3 to 2 to 1.
            int lInn = Parent.InningNumber;
            while (lInn >= Parent.InningStatistics.Length) lInn--;
            while (lInn > 0 && Parent.InningStatistics[lInn] == null) lInn--;
            // In a split match that already has splits, the innings arrows are limited to indices
            // 0 and 1.
            if (Parent.IsSplit && Parent.SplitCount > 0)
                lInn = 1;

            team = (iIdx != -1) ? Parent.InningStatistics[iIdx].Team2 : null;

            // Options are rebuilt from scratch on each call, so the arrow enable states follow the
            // current indices.
            _option = new List<Cricket.Main.UI.MenuOption>();

            // The innings selector, with ids 0 and 1, appears only when there is more than one
            // innings; each arrow is enabled only when the move stays within 0..lInn.
            if (lInn > 0)
            {
                int y = 8;
                AddMultioptionButton(155, y, OpenGL.INNER_WIDTH - 190 + 35, UIHeader.HEADER_HEIGHT - 8, 0, (iIdx > 0), 1, (iIdx < lInn), null, null, null, 9999);
            }

            // The rows below index InningStatistics by iIdx, so CreateMenu expects ProcessInput's
            // first run to have set it.
            int yOffset = 60;
            // Bowler row uses ids 2 and 3; while nobody has bowled (iIdx2 of -1) it shows the
            // current bowler.
            AddMultioptionButton(155, yOffset, OpenGL.INNER_WIDTH - 190 + 35, yOffset + 30, 2, (iIdx2 > 0), 3, (iIdx2 < Parent.InningStatistics[iIdx].BowlingOrder.Count - 1), "BOWLER", (iIdx2 != -1) ? Parent.InningStatistics[iIdx].BowlingOrder[iIdx2] : Parent.Bowler.Name);
            yOffset += 35;
            // The over row uses ids 10 and 11. Its next arrow needs a selected bowler and an over
            // after iIdx3, and the label is 1-based, so an iIdx3 of 0 reads as over 1.
            AddMultioptionButton(155, yOffset, OpenGL.INNER_WIDTH - 190 + 35, yOffset + 30, 10, (iIdx3 > 0), 11, (iIdx2 != -1 && iIdx3 < Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count - 1), "OVER",
                (iIdx3 != -1) ? (iIdx3 + 1).ToString() : "Has not bowled yet");

        }

        public override void ProcessInput(float ms)
        {

            int lInn = Parent.InningNumber;
            while (lInn >= Parent.InningStatistics.Length) lInn--;
            while (lInn > 0 && Parent.InningStatistics[lInn] == null) lInn--;
            // maxIdx keeps the highest innings before the split override, so the first run starts
            // on the latest innings even when the arrows are capped at 1.
            int maxIdx = lInn;
            if (Parent.IsSplit && Parent.SplitCount > 0)
                lInn = 1;

            // One-off setup: reset the stumps, select the latest innings and the bowler currently
            // bowling, and start on that bowler's newest over.
            if (firstRun)
            {
                Parent.ResetStumps();
                firstRun = false;
                iIdx = maxIdx;
                iIdx2 = -1;
                string lBowlerName = Parent.Bowler.Name;
                // Searches the bowling order for the current bowler by name; if the name is absent
                // but someone has bowled, the first bowler in the order is used instead.
                for (int i = 0; i < Parent.InningStatistics[iIdx].BowlingOrder.Count; i++)
                    if (Parent.InningStatistics[iIdx].BowlingOrder[i].CompareTo(lBowlerName) == 0)
                    {
                        iIdx2 = i;
                        break;
                    }
                if (Parent.InningStatistics[iIdx].BowlingOrder.Count > 0 && iIdx2 == -1)
                    iIdx2 = 0;
                fidx = iIdx;
                // The over in progress is added to the current bowler's list here so it can be
                // browsed as the newest over; Back removes it under the same condition.
                if (Parent.InningStatistics[iIdx].CurrentOver != null && Parent.InningStatistics[iIdx].CurrentOver.Ball.Count > 0)
                    Parent.InningStatistics[iIdx].Bowler[lBowlerName].Over.Add(Parent.InningStatistics[iIdx].CurrentOver);
                lBowlerName = (iIdx2 != -1) ? Parent.InningStatistics[iIdx].BowlingOrder[iIdx2] : Parent.Bowler.Name;
                if (iIdx2 != -1)
                    iIdx3 = Parent.InningStatistics[iIdx].Bowler[lBowlerName].Over.Count - 1;
                CreateMenu(false);
            }
            UpdateOptionIndex();
            // Escape leaves through Back, so the appended over is removed on this path too.
            ProcessESC(true, null, ()=>Back());
            if (SDL.LeftButton)
            {
                // A click on an option restarts the replay from ball 0 before acting on the
                // option's id.
                if (_index != -1)
                {
                    SDL.Clear();
                    playBack = true;
                    playIdx = 0;
                    playTime = 0;
                    switch (_index)
                    {
                        // Changing innings resets the bowler to the first in that innings' bowling
                        // order and the over to that bowler's last.
                        case 0:
                            if (iIdx > 0)
                            {
                                iIdx--;
                                iIdx2 = 0;
                                iIdx3 = Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count - 1;
                                CreateMenu();
                            }
                            break;
                        case 1:
                            if (iIdx < lInn)
                            {
                                iIdx++;
                                iIdx2 = 0;
                                iIdx3 = Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count - 1;
                                CreateMenu();
                            }
                            break;
                        // Changing bowler keeps the innings and selects the new bowler's last
                        // over.
                        case 2:
                            if (iIdx2 > 0)
                            {
                                iIdx2--;
                                iIdx3 = Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count - 1;
                                CreateMenu();
                            }
                            break;
                        case 3:
                            if (iIdx2 < Parent.InningStatistics[iIdx].BowlingOrder.Count - 1)
                            {
                                iIdx2++;
                                iIdx3 = Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count - 1;
                                CreateMenu();
                            }
                            break;

                        // The over arrows only step iIdx3 between 0 and the bowler's last over.
                        case 10:
                            if (iIdx3 > 0)
                            {
                                iIdx3--;
                                CreateMenu();
                            }
                            break;
                        case 11:
                            if (iIdx3 < Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count - 1)
                            {
                                iIdx3++;
                                CreateMenu();
                            }
                            break;
                    }
                }
            }
        }

        public void Back()
        {
            // Entries after the first are checked for a menu state. If one is found, this state is
            // popped to return to it; otherwise the game switches to bowler selection.
            var list = Parent.State.ToArray();
            bool lFound = false;
            for (int i = 1; i < list.Length; i++)
                if (list[i].GetType().IsSubclassOf(typeof(GameStateMenu)))
                {
                    lFound = true;
                    break;
                }
            string lBowlerName = Parent.Bowler.Name;
            // In both branches the over in progress, appended on first run, is taken out of the
            // bowler's over list again, matching the condition used when it was added.
            if (list.Length > 1 & lFound)
            {
                if (Parent.InningStatistics[fidx].CurrentOver != null && Parent.InningStatistics[fidx].CurrentOver.Ball.Count > 0)
                    Parent.InningStatistics[fidx].Bowler[lBowlerName].Over.Remove(Parent.InningStatistics[fidx].CurrentOver);
                Parent.RemoveState();

            }
            else
            {
                if (Parent.InningStatistics[fidx].CurrentOver != null && Parent.InningStatistics[fidx].CurrentOver.Ball.Count > 0)
                    Parent.InningStatistics[fidx].Bowler[lBowlerName].Over.Remove(Parent.InningStatistics[fidx].CurrentOver);
                SwitchState(true, new GameStateChooseBowler());
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (fadedOut) return;
            // While another state is on top, only a progress indicator is drawn and the frame ends
            // there.
            if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateDeliverySummary))
            {
                UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim);
                return;
            }

            BackgroundManager.Instance.Draw(this);

            Font lFont = Theme.DefaultFont;
            Team lTeam = TeamManager.Instance.TeamList[team];
            Colour col = new Colour(0.05f, 0.31f, 0.38f, 0.6f);
            int lInn = Parent.InningNumber;
            while (lInn >= Parent.InningStatistics.Length) lInn--;
            while (lInn > 0 && Parent.InningStatistics[lInn] == null) lInn--;

            OpenGL.Init3D(60f, 1f, 10000f);
            // The camera sits at (0, 200, 175) looking at the origin, with Z as up.
            Parent.LookAt(0f, 200f, 175f, 0f, 0f, 0f, 0f, 0f, 1f);

            // A negative X scale mirrors the scene left to right.
            OpenTK.Graphics.ES11.GL.Scale(-1, 1, 1);

            Pitch.Instance(Parent).Render(ms, Parent);
            Parent.Stumps[0].Render(ms);

            GL.LineWidth(4f);

            // Prefers the selected over; if iIdx3 is out of range, it falls back to the innings'
            // over in progress when that over has balls.
            OverStatistics lOverStat = null;
            if (iIdx3 > -1 && iIdx3 < Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count)
                lOverStat = Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over[iIdx3];
            else if (iIdx != -1 && Parent.InningStatistics[iIdx].CurrentOver != null && Parent.InningStatistics[iIdx].CurrentOver.Ball.Count > 0)
                lOverStat = Parent.InningStatistics[iIdx].CurrentOver;

            {
                // Outside playback pIdx equals Ball.Count, which skips the single-ball branch and
                // draws every ball instead.
                int pIdx = playBack ? playIdx : lOverStat.Ball.Count;
                if (lOverStat != null && pIdx < lOverStat.Ball.Count)
                {
                    // Each ball is drawn twice: first its path flattened to Z 0 as a ground trace
                    // in the dark colour, then the real 3D path in the matching bright colour.
                    Vector3D v = lOverStat.Ball[pIdx].Path[0];

                    float ix = (float)v.X;
                    float iy = (float)v.Y;
                    float iz = 0;

                    // Segments are drawn up to point playTime / 3, capped at the path length, so
                    // at a playTime of 30 ms the segments reach point 9.
                    for (int j = 1; j < (int)Math.Min(playTime / 3, lOverStat.Ball[pIdx].Path.Count); j++)
                    {
                        Vector3D pos = lOverStat.Ball[pIdx].Path[j];
                        bool result = false;

                        float px = (float)pos.X;
                        float py = (float)pos.Y;
                        float pz = 0;

                        OpenGL.DrawLine3D(ix, iy, iz, px, py, pz, Theme.DarkColourList[pIdx % Theme.DarkColourList.Length]);

                        ix = px;
                        iy = py;
                        iz = pz;
                    }

                    ix = (float)v.X;
                    iy = (float)v.Y;
                    iz = (float)v.Z;

                    for (int j = 1; j < (int)Math.Min(playTime / 3, lOverStat.Ball[pIdx].Path.Count); j++)
                    {
                        Vector3D pos = lOverStat.Ball[pIdx].Path[j];
                        bool result = false;

                        float px = (float)pos.X;
                        float py = (float)pos.Y;
                        float pz = (float)pos.Z;

                        OpenGL.DrawLine3D(ix, iy, iz, px, py, pz, Theme.ColourList[pIdx % Theme.ColourList.Length]);

                        ix = px;
                        iy = py;
                        iz = pz;
                    }
                }
                else if (lOverStat != null)
                {
                    // All balls animate together from the shared playTime, each coloured by its
                    // index.
                    for (pIdx = 0; pIdx < lOverStat.Ball.Count; pIdx++)
                    {

                        Vector3D v = lOverStat.Ball[pIdx].Path[0];

                        float ix = (float)v.X;
                        float iy = (float)v.Y;
                        float iz = 0;

                        for (int j = 1; j < Math.Min(lOverStat.Ball[pIdx].Path.Count, (int)(playTime / 3)); j++)
                        {
                            Vector3D pos = lOverStat.Ball[pIdx].Path[j];
                            bool result = false;

                            float px = (float)pos.X;
                            float py = (float)pos.Y;
                            float pz = 0;

                            OpenGL.DrawLine3D(ix, iy, iz, px, py, pz, Theme.DarkColourList[pIdx % Theme.ColourList.Length]);

                            ix = px;
                            iy = py;
                            iz = pz;
                        }

                        ix = (float)v.X;
                        iy = (float)v.Y;
                        iz = (float)v.Z;

                        for (int j = 1; j < Math.Min(lOverStat.Ball[pIdx].Path.Count, (int)(playTime / 3)); j++)
                        {
                            Vector3D pos = lOverStat.Ball[pIdx].Path[j];
                            bool result = false;

                            float px = (float)pos.X;
                            float py = (float)pos.Y;
                            float pz = (float)pos.Z;

                            OpenGL.DrawLine3D(ix, iy, iz, px, py, pz, Theme.ColourList[pIdx % Theme.ColourList.Length]);

                            ix = px;
                            iy = py;
                            iz = pz;
                        }
                    }
                }
            }

            OpenGL.Stop3D();
            // The depth test is turned off so the 2D header and table draw over the scene.
            GL.Disable(All.DepthTest);

            // The header's BACK button routes through ForceESC to the same Back as Escape.
            Cricket.Main.UI.UIHeaderManager.Instance.ShowHeader(team, true, "BACK", true, () => ForceESC(()=>Back()), null, false, null, AnimatingOut);

            string lBowlerName = (iIdx2 != -1) ? Parent.InningStatistics[iIdx].BowlingOrder[iIdx2] : Parent.Bowler.Name;

            if (lOverStat != null)
            {
                float bounceWidth = SpritesheetManager.Instance.GetSpriteSheet("pitch").Sprites["pitch"].Animations["base"].Frames[0].Width * 2f;
                float bounceRadius = SpritesheetManager.Instance.GetSpriteSheet("pitch").Sprites["pitch"].Animations["base"].Frames[0].Height * 2f;

                Vector3D bowlerPos = Pitch.Instance(Parent).Position.Copy();
                bowlerPos.X += PitchDescription.PITCH_WIDTH / 2;
                bowlerPos.Y += PitchDescription.PITCH_LENGTH / 2;

                if (lOverStat != null && lOverStat.Ball.Count > 0)
                {
                    if (lOverStat.Ball[playBack ? playIdx : 0].Path != null)
                    {
                        // Replay timing: a pause counts down between balls, and when it ends the
                        // next ball starts from time 0. After the last ball, playback ends and the
                        // whole over is shown.
                        if (pause > 0)
                        {
                            pause -= ms;
                            if (pause <= 0)
                            {

                                playIdx++;
                                playTime = 0;
                                if (playIdx > lOverStat.Ball.Count - 1)
                                {
                                    playBack = false;
                                    playIdx = 0;
                                }
                            }
                        }
                        else
                        {
                            if (playBack)
                            {
                                playTime += ms;

                                // Once playTime / 3 passes the path length, e.g. after 361 ms for
                                // 120 points, a 100 ms pause begins.
                                if (playTime / 3 > lOverStat.Ball[playIdx].Path.Count)
                                    pause = 100;
                            }
                            else
                            {
                                playTime += ms;

                                // Outside playback, ball 0's path length is the threshold; past it
                                // playIdx counts up to at most 1000.
                                if (playTime / 3 > lOverStat.Ball[0].Path.Count)
                                {
                                    if (playIdx < 1000)
                                        playIdx++;
                                }
                            }
                        }

                        int x = 50;
                        // The column width divides what is left after the 50-pixel margins and a
                        // label column by at least six. For example, an 800-wide screen with a
                        // 60-pixel label gives (800 - 100 - 60) / 6 = 106; overs longer than six
                        // balls get narrower columns.
                        int dx = (OpenGL.INNER_WIDTH - x * 2 - lFont.Measure("00000").Width)/ Math.Max(6, lOverStat.Ball.Count);

                        // Row height is the smaller of a letter width plus 20 and an eleventh of
                        // the height left after 105 pixels; yOffset then places the three rows at
                        // the bottom of the screen.
                        bounceRadius = Math.Min(lFont.Measure("P").Width + 20, (OpenGL.INNER_HEIGHT - 40 - 65) / 11);
                        int yOffset = (int)(OpenGL.INNER_HEIGHT - bounceRadius * 2 - 8);
                        // Three bands in alternating shades sit behind the BALL, RESULT and SPEED
                        // rows. Each is as wide as the larger of the RESULT label and all the
                        // columns, plus room for the label.
                        UICore.DrawRowAlternate(x - 5, yOffset + 2 - (int)bounceRadius, x + Math.Max(lFont.Measure("RESULT").Width, dx * lOverStat.Ball.Count) + 5 + lFont.Measure("00000").Width, (int)(yOffset));
                        UICore.DrawRowPrimary(x - 5, yOffset + 2, x + Math.Max(lFont.Measure("RESULT").Width, dx * lOverStat.Ball.Count) + 5 + lFont.Measure("00000").Width, (int)(yOffset + bounceRadius));
                        UICore.DrawRowAlternate(x - 5, yOffset + 2 + (int)bounceRadius, x + Math.Max(lFont.Measure("RESULT").Width, dx * lOverStat.Ball.Count) + 5 + lFont.Measure("00000").Width, (int)(yOffset + bounceRadius * 2));

                        OpenGL.SetColour(Color.Yellow);
                        // Text is lifted 3 pixels for these rows and put back afterwards.
                        yOffset -= 3;
                        Theme.DefaultFont.Render(x, yOffset - 2, "BALL");
                        Theme.DefaultFont.Render(x, (int)(yOffset + bounceRadius - 2), "RESULT");
                        Theme.DefaultFont.Render(x, (int)(yOffset + bounceRadius * 2 - 2), "SPEED");

                        // During playback only balls up to playIdx get a column, so the table
                        // fills in as each ball is replayed. Columns start at x + dx, leaving the
                        // first slot for the labels.
                        for (int pIdx = 0; pIdx <= Math.Min(lOverStat.Ball.Count - 1, playBack ? playIdx : lOverStat.Ball.Count); pIdx++)
                        {
                            // Ball numbers use the same colour index as the bright path, so each
                            // column matches its trace.
                            OpenGL.SetColour(Theme.ColourList[pIdx % Theme.ColourList.Length]);
                            Theme.DefaultFont.Render(x + dx + dx * pIdx, yOffset - 2, (pIdx + 1).ToString());
                            OpenGL.SetColour(Color.White);
                            Theme.DefaultFont.Render(x + dx + dx * pIdx, (int)(yOffset + bounceRadius - 2), lOverStat.Ball[pIdx].ToString());
                            // Speed is truncated to a whole number.
                            Theme.DefaultFont.Render(x + dx + dx * pIdx, (int)(yOffset + bounceRadius * 2 - 2), ((int)lOverStat.Ball[pIdx].Speed).ToString());
                        }
                        yOffset += 3;

                        // Restores the line width from the 4 set for the paths.
                        GL.LineWidth(1f);
                    }
                }
            }

            OpenGL.SetColour(Color.White);
            RenderBase(ms);

            OpenGL.SetColour(Color.White);
            RenderCursor();

            RenderBack(ms);

            // faded is a one-shot flag: the fade-in starts once and the flag is cleared.
            if (faded)
            {
                faded = false;
                ModalRenderFadeIn();
            }
        }
    }
}
