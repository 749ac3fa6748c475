/*
 * Draws a top-down pitch map of where one bowler's deliveries reached the ground in a chosen
 * inning, split by whether the batsman bats right- or left-handed, with a legend and pulsing
 * markers for wickets and boundaries. ProcessInput picks the inning, bowler and hand on its first
 * call, then rebuilds the menu through CreateMenu whenever an arrow option is clicked. On that
 * first call it also appends the inning's unfinished current over to the bowler's over list, and
 * Back removes it again using the saved inning and bowler. ProcessVisual reads the shared iIdx,
 * iIdx2 and iIdx3 selections each frame, so ProcessInput's first run must come before them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Utility.Maths;
using OpenTK.Graphics;
using OpenTK.Graphics.ES11;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;
using Font = Resources.Fonts.Font;

namespace Cricket.Main
{
    [Serializable]
    public class GameStatePitchMap : GameStateMenu
    {
        /// <summary>
        /// Marker radius; drawn markers use this minus a multiple of scale, and legend swatches use
        /// it whole.
        /// </summary>
        float tolerance = 4.5f;
        /// <summary>
        /// Landing points closer than this distance to any earlier point in the list are treated as
        /// duplicates and skipped.
        /// </summary>
        float group = 2.5f;
        float scale = 1.5f;
        int offset = 2;

        /// <summary>
        /// Shared with GameStateMenu-style screens: frame time for the marker pulse, counted up
        /// while playIdx is 0 and down while it is 1.
        /// </summary>
        float pause;

        bool playBack = true;
        int playIdx;
        float playTime;
        /// <summary>
        /// Four buckets of integer landing coordinates filled by Cache: 0 dots, 1 runs below four,
        /// 2 boundaries and run-out wickets that scored four or more, 3 non-run-out wickets.
        /// </summary>
        List<List<int[]>> cache;

        protected static Colour light2 = new Colour(0.3f, 0.3f, 0.4f, 0.8f), dark2 = new Colour(0.1f, 0.1f, 0.15f, 0.8f);
        protected static Colour light = new Colour(0.35f, 0.35f, 0.35f, 0.75f), dark = new Colour(0.15f, 0.15f, 0.2f, 0.75f);

        string team = "";

        public GameStatePitchMap()
        {
            // firstRun makes the next ProcessInput call choose the starting inning, bowler and
            // hand before the menu is built.
            firstRun = true;
            enterAnimate = false;
            shouldAnimate = false;
            ReverseRender = true;
            allowInHeader = true;
        }

        int fidx = -1;
        string fbowler;
        /// <summary>
        /// Builds the three selector rows from iIdx, iIdx2 and iIdx3, so ProcessInput must have set
        /// them first; onlyList is not read. Option ids 0/1, 2/3 and 10/11 are the left/right
        /// arrows that ProcessInput switches on.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            // Finds the highest inning index that has statistics: clamp to the array's last slot,
            // then step down past null entries, stopping at 0.
            int c = Parent.InningNumber;
            while (c >= Parent.InningStatistics.Length) c--;
            while (c > 0 && Parent.InningStatistics[c] == null)
                c--;
            // In a split game the inning selector is limited to indices 0 and 1.
            if (Parent.IsSplit && Parent.SplitCount > 0)
            {
                c = 1;
            }

            // The header shows Team2 of the selected inning.
            team = Parent.InningStatistics[iIdx].Team2;

            _option = new List<UI.MenuOption>();
            // The inning selector appears only when there is more than one inning to pick from.
            if (c > 0)
                AddMultioptionButton((int)155, 8, OpenGL.INNER_WIDTH - 190 + 35, UIHeader.HEADER_HEIGHT - 8,
                0, (iIdx > 0), 1, (iIdx < c), null, null, null);
            int y = 60;
            AddMultioptionButton((int)155, y, OpenGL.INNER_WIDTH - 190 + 35, y + 30,
                2, (iIdx2 > 0), 3, (iIdx2 < Parent.InningStatistics[iIdx].BowlingOrder.Count - 1), "BOWLER",
Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]);
            y += 35;

            // Only two hand types exist, so the right arrow is enabled only while iIdx3 is below
            // 1; the third label appears when iIdx3 is -1.
            AddMultioptionButton((int)155, y, OpenGL.INNER_WIDTH - 190 + 35, y + 30,
                10, (iIdx3 > 0), 11, (iIdx3 < 1), "TYPE",
                iIdx3 == 0 ? "Right Handers" : iIdx3 == 1 ? "Left Handers" : "Has not bowled yet.");
            y += 35;
        }

        int iIdx = -1;
        int iIdx2 = -1;
        int iIdx3 = -1;
        public override void ProcessInput(float ms)
        {
            int c = Parent.InningNumber;
            while (c >= Parent.InningStatistics.Length) c--;
            while (c > 0 && Parent.InningStatistics[c] == null)
                c--;
            // idx keeps the latest inning found before the split override, so the screen opens on
            // that inning even though c may be forced to 1.
            int idx = c;
            if (Parent.IsSplit && Parent.SplitCount > 0) c = 1;

            if (firstRun)
            {
                firstRun = false;
                iIdx = idx;

                iIdx2 = iIdx3 = -1;
                {
                    // Opens on the bowler now bowling if that name is in the bowling order,
                    // otherwise on the first bowler listed.
                    string bowler = Parent.Bowler.Name;
                    for (int c_ = 0; c_ < Parent.InningStatistics[iIdx].BowlingOrder.Count; c_++)
                    {
                        if (Parent.InningStatistics[iIdx].BowlingOrder[c_].CompareTo(bowler) == 0)
                        {
                            iIdx2 = c_;
                            break;
                        }
                    }
                    if (Parent.InningStatistics[iIdx].BowlingOrder.Count > 0 && iIdx2 == -1)
                        iIdx2 = 0;
                    if (iIdx2 == -1)
                        bowler = Parent.Bowler.Name;
                    else
                        bowler = Parent.InningStatistics[iIdx].BowlingOrder[iIdx2];

                    // Saved so Back removes the temporary over from the same inning and bowler
                    // even after the selectors change.
                    fidx = iIdx;
                    fbowler = bowler;
                    // The unfinished over is appended to the bowler's completed overs so its balls
                    // appear on the map; Back takes it out again.
                    if (Parent.InningStatistics[iIdx].CurrentOver != null && Parent.InningStatistics[iIdx].CurrentOver.Ball.Count > 0)
                    {
                        Parent.InningStatistics[iIdx].Bowler[bowler].Over.Add(Parent.InningStatistics[iIdx].CurrentOver);
                    }

                    if (iIdx2 != -1)
                    {
                        // Picks the opening hand from the over count: 0 overs gives -1 (not bowled
                        // yet), 1 over gives 0 (right handers), and 2 or more gives 1 (left
                        // handers).
                        iIdx3 = Math.Min(Parent.InningStatistics[iIdx].Bowler[bowler].Over.Count - 1, 1);
                    }
                }

                CreateMenu();
            }
            UpdateOptionIndex();

            ProcessESC(true, null,
            delegate
            {
                Back();
            });
            // A click on any option restarts the marker pulse from zero before the selection
            // changes.
            if (SDL.LeftButton
                && _index != -1)
            {
                SDL.Clear(false, 300);
                playBack = true;
                playIdx = 0;
                playTime = 0;
                switch (_index)
                {
                    case 0:
                        if (iIdx > 0)
                        {
                            iIdx--;
                            // Changing inning resets the bowler to the first in that inning's
                            // bowling order, since the old index may not exist there.
                            iIdx2 = 0;
                            CreateMenu();
                        }
                        break;
                    case 1:
                        if (iIdx < c)
                        {
                            iIdx++;
                            iIdx2 = 0;
                            CreateMenu();
                        }
                        break;
                    case 2:
                        if (iIdx2 > 0)
                        {
                            iIdx2--;
                            CreateMenu();
                        }
                        break;
                    case 3:
                        if (iIdx2 < Parent.InningStatistics[iIdx].BowlingOrder.Count - 1)
                        {
                            iIdx2++;
                            CreateMenu();
                        }
                        break;
                    case 10:
                        if (iIdx3 > 0)
                        {
                            iIdx3--;
                            CreateMenu();
                        }
                        break;
                    case 11:
                        if (iIdx3 < 1)
                        {
                            iIdx3++;
                            CreateMenu();
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Takes out the over that ProcessInput appended, then returns to an earlier menu if one
        /// exists, or opens the bowler chooser otherwise.
        /// </summary>
        public void Back()
        {
            GameState[] states = Parent.State.ToArray();
            bool found = false;
            // Scans every state after index 0 for one whose type derives from GameStateMenu; the
            // GameStateMenu type itself does not count.
            for (int c = 1; c < states.Length; c++)
            {
                if (states[c].GetType().IsSubclassOf(typeof(GameStateMenu)))
                {
                    found = true;
                    break;
                }
            }
            // This removal uses the name the over was appended under in ProcessInput.
            string bowler = fbowler ?? Parent.Bowler.Name;
            if (states.Length > 1
                && found)
            {
                if (Parent.InningStatistics[fidx].CurrentOver != null && Parent.InningStatistics[fidx].CurrentOver.Ball.Count > 0)
                {
                    Parent.InningStatistics[fidx].Bowler[bowler].Over.Remove(Parent.InningStatistics[fidx].CurrentOver);
                }
                Parent.RemoveState();
            }
            else
            {
                if (Parent.InningStatistics[fidx].CurrentOver != null && Parent.InningStatistics[fidx].CurrentOver.Ball.Count > 0)
                {
                    Parent.InningStatistics[fidx].Bowler[bowler].Over.Remove(Parent.InningStatistics[fidx].CurrentOver);
                }
                SwitchState(true, new GameStateChooseBowler());
            }
        }

        /// <summary>
        /// Fills cache with deduplicated landing points for one inning, bowler and hand. Unlike
        /// ProcessVisual it adds boundaries and wickets even when they fall near an earlier point,
        /// and it compares "run out" by exact case.
        /// </summary>
        public void Cache(int inning, string bowler, GameObject.PlayerDescription.HandType hand)
        {
            List<Vector3D> v = new List<Vector3D>();
            List<BallStatistics.BallResult> b = new List<BallStatistics.BallResult>();
            List<int> r = new List<int>();
            List<string> aux = new List<string>();
            for (int o = 0; o < Parent.InningStatistics[inning].Bowler[bowler].Over.Count; o++)
            {
                for (int c = 0; c < Parent.InningStatistics[inning].Bowler[bowler].Over[o].Ball.Count; c++)
                {
                    for (int idx2 = 0; idx2 < Parent.InningStatistics[inning].Bowler[bowler].Over[o].Ball[c].Path.Count; idx2++)
                    {
                        // The landing point is the first path point at or below height 1, or the
                        // last point if the ball never gets that low. Once a matching point is
                        // added, break moves to the next ball.
                        if (Parent.InningStatistics[inning].Bowler[bowler].Over[o].Ball[c].Path[idx2].Z <= 1f
                            || idx2 == Parent.InningStatistics[inning].Bowler[bowler].Over[o].Ball[c].Path.Count - 1)
                        {
                            if (PlayerDescriptionManager.Instance.List[Parent.InningStatistics[inning].Bowler[bowler].Over[o].Ball[c].Batsman].BattingHand == hand)
                            {
                                v.Add(Parent.InningStatistics[inning].Bowler[bowler].Over[o].Ball[c].Path[idx2]);
                                b.Add(Parent.InningStatistics[inning].Bowler[bowler].Over[o].Ball[c].Result);
                                r.Add(Parent.InningStatistics[inning].Bowler[bowler].Over[o].Ball[c].Runs);
                                aux.Add(Parent.InningStatistics[inning].Bowler[bowler].Over[o].Ball[c].Aux);
                                break;
                            }
                        }
                    }
                }
            }
            // The cache is rebuilt from scratch on every call, with one list for each of the four
            // result buckets.
            cache = null;
            cache = new List<List<int[]>>();
            cache.Add(new List<int[]>());
            cache.Add(new List<int[]>());
            cache.Add(new List<int[]>());
            cache.Add(new List<int[]>());
            for (int c = 0; c < v.Count; c++)
            {
                Vector3D v1 = v[c];
                if (v1 != null)
                {
                    bool valid = true;
                    // A point is compared with every earlier point, including ones already
                    // dropped, so a cluster keeps only its first member.
                    for (int c2 = 0; c2 < c; c2++)
                    {
                        Vector3D v2 = v[c2];
                        if (v2 != null && v1.Sub(v2).Length() < this.group)
                        {
                            valid = false;
                            break;
                        }
                    }
                    // Wickets and scores of four or more are kept even if they duplicate an
                    // earlier position.
                    if (valid || b[c] == BallStatistics.BallResult.Wicket
                        || r[c] >= 4)
                    {
                        int x_ = (int)v1.X, y_ = (int)v1.Y;
                        int i_ = -1;
                        // Run-out wickets are not put in the wicket bucket; they fall through to
                        // the run-count tests (a run out with 2 runs goes to bucket 1).
                        if (b[c] == BallStatistics.BallResult.Wicket && aux[c].IndexOf("run out") == -1)
                        {
                            i_ = 3;
                        }
                        else if (b[c] == BallStatistics.BallResult.Dot)
                        {
                            i_ = 0;
                        }
                        else if (r[c] < 4)
                        {
                            i_ = 1;
                        }
                        else
                        {
                            i_ = 2;
                        }
                        cache[i_].Add(new int[] { x_, y_ });
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Renders the map each frame from the live statistics rather than from cache.
        /// </summary>
        public override void ProcessVisual(float ms, float update)
        {
            if (fadedOut) return;
            // While another state sits on top of the stack, only a progress message is drawn.
            if (Parent.State.Count > 0
                && Parent.PeekIntoState.GetType() != typeof(GameStatePitchMap))
            {
                UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim, false, false, true);
                return;
            }

            BackgroundManager.Instance.Draw(this, true);
            Font font = Theme.DefaultFont;

            Team t = TeamManager.Instance.TeamList[team];
            Colour bg = new Colour(1 - 0.95f, 1 - 0.69f, 1 - 0.62f, 0.6f);

            UIHeaderManager.Instance.ShowHeader(team, true,
                "BACK", true, delegate
                {
                    ForceESC(delegate { this.Back(); });
                }, null, false, null, GameState.AnimatingOut);

            List<OverStatistics> overs = null;
            int c = Parent.InningNumber;
            while (c >= Parent.InningStatistics.Length) c--;
            while (c > 0 && Parent.InningStatistics[c] == null)
                c--;

            {
                // A bowler with no recorded overs falls back to a single list holding the inning's
                // current over.
                if (Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over.Count > 0)
                    overs = Parent.InningStatistics[iIdx].Bowler[Parent.InningStatistics[iIdx].BowlingOrder[iIdx2]].Over;
                else
                {
                    overs = new List<OverStatistics>();
                    overs.Add(Parent.InningStatistics[iIdx].CurrentOver);
                }
            }
            string bowler = iIdx2 != -1 ? Parent.InningStatistics[iIdx].BowlingOrder[iIdx2] : Parent.Bowler.Name;
            // OverStatistics - BallStatistics []
            if (overs != null)
            {
                float width = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("pitch").Sprites["pitch"].Animations["base"].Frames[0].Width * 2;
                float height = global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet("pitch").Sprites["pitch"].Animations["base"].Frames[0].Height * 2;
                Vector3D pitchPos = Pitch.Instance(Parent).Position.Copy();
                pitchPos.X += PitchDescription.PITCH_WIDTH / 2;
                pitchPos.Y += PitchDescription.PITCH_LENGTH / 2;

                // Sets a 60-degree perspective view looking down at the origin from height 175,
                // 200 units back, with Z up.
                OpenGL.Init3D(60, 1, 10000);
                GL.Clear(ClearBufferMask.DepthBufferBit);
                Parent.LookAt(0, 200, 175, 0, 0, 0, 0, 0, 1);
                // Mirrors the X axis before drawing the pitch, stumps and markers.
                GL.Scale(-1, 1, 1);

                Pitch.Instance(Parent).Render(ms, Parent, false);
                Parent.Stumps[0].Render(ms);

                List<Vector3D> v = new List<Vector3D>();
                List<BallStatistics.BallResult> b = new List<BallStatistics.BallResult>();
                List<int> r = new List<int>();
                List<string> aux = new List<string>();
                // iIdx3 of 0 shows right-handed batsmen; any other value, including -1, shows
                // left-handed.
                GameObject.PlayerDescription.HandType hand = iIdx3 == 0 ? GameObject.PlayerDescription.HandType.Right : GameObject.PlayerDescription.HandType.Left;
                for (int o = 0; o < overs.Count; o++)
                {
                    for (int idx2 = 0; idx2 < overs[o].Ball.Count; idx2++)
                    {
                        for (int idx3 = 0; idx3 < overs[o].Ball[idx2].Path.Count; idx3++)
                        {
                            // Unlike Cache there is no last-point fallback, so a ball whose path
                            // never drops to height 1 adds no marker.
                            if (overs[o].Ball[idx2].Path[idx3].Z <= 1f)
                            {
                                if (PlayerDescriptionManager.Instance.List[overs[o].Ball[idx2].Batsman].BattingHand == hand)
                                {
                                    v.Add(overs[o].Ball[idx2].Path[idx3]);
                                    b.Add(overs[o].Ball[idx2].Result);
                                    r.Add(overs[o].Ball[idx2].Runs);
                                    aux.Add(overs[o].Ball[idx2].Aux);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Depth testing is off so markers draw over the pitch surface instead of being
                // clipped by it.
                GL.Disable(All.DepthTest);
                // First pass draws the small markers: red for 1 to 3 runs and blue for no runs. A
                // run-out wicket with no runs gets a blue dot. Each marker has radius tolerance
                // minus scale, 4.5 - 1.5 = 3.
                for (int idx = 0; idx < v.Count; idx++)
                {
                    Vector3D v1 = v[idx];
                    if (v1 != null)
                    {
                        bool valid = true;
                        for (int idx2 = 0; idx2 < idx; idx2++)
                        {
                            Vector3D v2 = v[idx2];
                            if (v2 != null && v1.Sub(v2).Length() < this.group)
                            {
                                valid = false;
                                break;
                            }
                        }
                        if (valid)
                        {
                            int x_ = (int)v1.X, y_ = (int)v1.Y;

                            Colour c_ = null;
                            if (r[idx] > 0)
                            {
                                if (r[idx] < 4)
                                {
                                    c_ = (Colour.RedA);
                                }
                            }
                            else if (b[idx] == BallStatistics.BallResult.Wicket
                                && aux[idx].ToLower().IndexOf("run out") == -1) { }
                            else if (r[idx] == 0)
                            {
                                c_ = (Colour.DefaultBlueWithAlpha);
                            }
                            if (c_ != null)
                            {
                                OpenGL.DrawFilledCircle(x_, y_, tolerance - scale, c_, 16);
                            }
                        }
                    }
                }
                // Second pass draws boundaries in yellow and non-run-out wickets in white after
                // the small markers, so they sit on top. Their radius shrinks as playTime grows:
                // 4.5 at 0 and 4.5 - 1.5 × 125/150 = 3.25 at 125.
                for (int idx = 0; idx < v.Count; idx++)
                {
                    Vector3D v1 = v[idx];
                    if (v1 != null)
                    {
                        bool valid = true;
                        for (int idx2 = 0; idx2 < idx; idx2++)
                        {
                            Vector3D v2 = v[idx2];
                            if (v2 != null && v1.Sub(v2).Length() < this.group)
                            {
                                valid = false;
                                break;
                            }
                        }
                        if (valid)
                        {
                            int x_ = (int)v1.X, y_ = (int)v1.Y;

                            Colour c_ = null;
                            bool large = false;
                            if (r[idx] > 0)
                            {
                                if (r[idx] >= 4)
                                {
                                    large = true;
                                    c_ = (Colour.YellowA);
                                }
                            }
                            else if (b[idx] == BallStatistics.BallResult.Wicket
                                && aux[idx].ToLower().IndexOf("run out") == -1)
                            {
                                large = true;
                                c_ = (Colour.DefaultWhiteWithAlpha);
                            }
                            if (c_ != null)
                            {
                                OpenGL.DrawFilledCircle(x_, y_, tolerance - (scale * (large ? (playTime / 150f) : 1f)), c_, 16);
                            }
                        }
                    }
                }
                OpenGL.Stop3D();
                GL.Disable(All.DepthTest);

                // Only x and y are kept from here; y is set again below to sit 25 pixels above the
                // bottom edge.
                int x = 50, y = (int)(OpenGL.INNER_HEIGHT - height * 2 - 8);

                Size s = font.Measure("BOUNDARY");
                s.Width += 20;
                y = OpenGL.INNER_HEIGHT - 20;
                height = s.Height;
                y -= 5;

                // Legend width is 20 of padding plus, for each item, a 20-wide swatch slot, its
                // label width and a 10 gap; the last item has no gap. The window is centred on
                // this width.
                int width2 = 20;
                width2 += 20 + font.Measure("WICKET").Width + 10;
                width2 += 20 + font.Measure("DOT").Width + 10;
                width2 += 20 + font.Measure("BOUNDARY").Width + 10;
                width2 += 20 + font.Measure("RUNS").Width;

                UICore.DrawWindow(OpenGL.INNER_WIDTH / 2 - width2 / 2, (int)(y - height - 10), OpenGL.INNER_WIDTH / 2 + width2 / 2, y + 10, null);
                x = OpenGL.INNER_WIDTH / 2 - width2 / 2 + 10;
                // Each swatch sits 10 pixels into its 20-wide slot, half a text line above the
                // baseline, and its colour matches the marker passes.
                OpenGL.DrawFilledCircle(x + 10, y - s.Height / 2, tolerance, Colour.DefaultWhiteWithAlpha, 8);
                x += 20;
                OpenGL.SetColour(Color.White);
                Theme.DefaultFont.Render(x, y, "WICKET", false);
                x += font.Measure("WICKET").Width + 10;
                OpenGL.DrawFilledCircle(x + 10, y - s.Height / 2, tolerance, Colour.DefaultBlueWithAlpha, 8);
                x += 20;
                OpenGL.SetColour(Color.White);
                Theme.DefaultFont.Render(x, y, "DOT", false);
                x += font.Measure("DOT").Width + 10;
                OpenGL.DrawFilledCircle(x + 10, y - s.Height / 2, tolerance, Colour.YellowA, 8);
                x += 20;
                OpenGL.SetColour(Color.White);
                Theme.DefaultFont.Render(x, y, "BOUNDARY", false);
                x += font.Measure("BOUNDARY").Width + 10;
                OpenGL.DrawFilledCircle(x + 10, y - s.Height / 2, tolerance, Colour.RedA, 8);
                x += 20;
                OpenGL.SetColour(Color.White);
                Theme.DefaultFont.Render(x, y, "RUNS", false);

                // playTime runs between 0 and 125 in both directions, using playIdx as the
                // direction flag, which makes the large markers pulse.
                if (playIdx == 0)
                {
                    playTime += ms;
                    if (playTime > 125f)
                    {
                        playTime = 125f;
                        playIdx = 1;
                    }
                }
                else
                {
                    playTime -= ms;
                    if (playTime < 0f)
                    {
                        playTime = 0;
                        playIdx = 0;
                    }
                }
            }

            OpenGL.SetColour(Color.White);
            RenderBase(ms);
            OpenGL.SetColour(Color.White);
            RenderCursor();

            RenderBack(ms);
            // The fade-in runs once, on a fast frame after faded has been set.
            if (ms < 10 && faded)
            {
                faded = false;
                ModalRenderFadeIn();
            }
        }
    }
}
