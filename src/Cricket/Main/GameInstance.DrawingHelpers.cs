/*
 * Builds a textured box model, composes a score-status line for the current match and draws a
 * filled, outlined trapezoid on screen, all as members of GameInstance. The members work
 * independently of one another. CurrentState reads shared instance state (mode, inningNumber,
 * inningStatistics, MaxDays, dlTargetRuns) and never modifies it. CreatePipe returns a new model
 * on every call. DrawPolygon issues GL calls directly, so it relies on a GL context being current.
 */
using System;
using System.Security.Permissions;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.ES11;
using Cricket.Utility.Maths;
using Utility.Graphics;
using Resources.Textures;

namespace Cricket.Main
{
    public partial class GameInstance
    {
        /// <summary>
        /// Creates a pipe model
        /// </summary>
        /// <param name="x1">A x coordinate of the start of the pipe in world space</param>
        /// <param name="y1">A y coordinate of the start of the pipe in world space</param>
        /// <param name="z1">A z coordinate of the start of the pipe in world space</param>
        /// <param name="x2">A x coordinate of the end of the pipe in world space</param>
        /// <param name="y2">A y coordinate of the end of the pipe in world space</param>
        /// <param name="z2">A z coordinate of the end of the pipe in world space</param>
        public GameObject.IsoModel CreatePipe(float x1, float y1, float z1, float x2, float y2, float z2, string tex)
        {
            // Builds an axis-aligned box spanning the two corner points from six quads, one per
            // face. Each face maps the full 0..1 texture range.
            GameObject.IsoModel model = new GameObject.IsoModel();
            model.Texture = TextureManager.Instance.GetTexture(tex, true, 1.0f);

            // Side 0
            model.AddQuad(0.000001f,
                new Cricket.Utility.Maths.Vector3D(x1, y1, z1), new Cricket.Utility.Maths.Vector3D(x2, y1, z1), new Cricket.Utility.Maths.Vector3D(x2, y2, z1), new Cricket.Utility.Maths.Vector3D(x1, y2, z1),
                new Cricket.Utility.Maths.Vector2D(0.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 1.0f), new Cricket.Utility.Maths.Vector2D(0.0f, 1.0f), 4);
            // Side 1
            model.AddQuad(0.000001f,
                new Cricket.Utility.Maths.Vector3D(x1, y1, z2), new Cricket.Utility.Maths.Vector3D(x2, y1, z2), new Cricket.Utility.Maths.Vector3D(x2, y2, z2), new Cricket.Utility.Maths.Vector3D(x1, y2, z2),
                new Cricket.Utility.Maths.Vector2D(0.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 1.0f), new Cricket.Utility.Maths.Vector2D(0.0f, 1.0f), 4);
            // Side 2
            model.AddQuad(0.000001f,
                new Cricket.Utility.Maths.Vector3D(x1, y1, z1), new Cricket.Utility.Maths.Vector3D(x2, y1, z1), new Cricket.Utility.Maths.Vector3D(x2, y1, z2), new Cricket.Utility.Maths.Vector3D(x1, y1, z2),
                new Cricket.Utility.Maths.Vector2D(0.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 1.0f), new Cricket.Utility.Maths.Vector2D(0.0f, 1.0f), 4);
            // Side 3
            model.AddQuad(0.000001f,
                new Cricket.Utility.Maths.Vector3D(x1, y2, z1), new Cricket.Utility.Maths.Vector3D(x2, y2, z1), new Cricket.Utility.Maths.Vector3D(x2, y2, z2), new Cricket.Utility.Maths.Vector3D(x1, y2, z2),
                new Cricket.Utility.Maths.Vector2D(0.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 1.0f), new Cricket.Utility.Maths.Vector2D(0.0f, 1.0f), 4);
            // Side 4
            model.AddQuad(0.000001f,
                new Cricket.Utility.Maths.Vector3D(x1, y1, z1), new Cricket.Utility.Maths.Vector3D(x1, y2, z1), new Cricket.Utility.Maths.Vector3D(x1, y2, z2), new Cricket.Utility.Maths.Vector3D(x1, y1, z2),
                new Cricket.Utility.Maths.Vector2D(0.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 1.0f), new Cricket.Utility.Maths.Vector2D(0.0f, 1.0f), 4);
            // Side 5
            model.AddQuad(0.000001f,
                new Cricket.Utility.Maths.Vector3D(x2, y1, z1), new Cricket.Utility.Maths.Vector3D(x2, y2, z1), new Cricket.Utility.Maths.Vector3D(x2, y2, z2), new Cricket.Utility.Maths.Vector3D(x2, y1, z2),
                new Cricket.Utility.Maths.Vector2D(0.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 0.0f), new Cricket.Utility.Maths.Vector2D(1.0f, 1.0f), new Cricket.Utility.Maths.Vector2D(0.0f, 1.0f), 4);

            // The model is replaced by the result of Triangulate, so callers receive the
            // triangulated model rather than the quad model built above.
            model = model.Triangulate(0.0001f);

            return model;
        }

        /// <summary>
        /// Returns null before any innings has been completed (inningNumber 0). It also returns
        /// null in T20 mode for inningNumber 2.
        /// </summary>
        public string CurrentState
        {
            get
            {
                // In Test mode, runs are accumulated per team across up to four innings. Innings 0
                // always counts for the first team and innings 1 always for the second. Later
                // innings are assigned by comparing their Team1 with innings 0's Team1.
                if (mode == GameMode.Test)
                {
                    string team1 = inningStatistics[0].Team1;
                    string team2 = inningStatistics[0].Team2;
                    float inning1Runs = 0;
                    float inning2Runs = 0;
                    int inning1Wickets = 0;
                    int inning2Wickets = 0;

                    // Innings 1 totals
                    if (inningNumber >= 0)
                    {
                        // The wicket counters only count completed innings. The returned text
                        // never reads them.
                        inning1Runs += inningStatistics[0].Runs;
                        if (inningNumber>0)
                            inning1Wickets++;
                    }

                    if (inningNumber >= 1)
                    {
                        inning2Runs += inningStatistics[1].Runs;
                        if (inningNumber > 1)
                            inning2Wickets++;
                    }

                    // If on third or higher inning add to correct team total
                    // Third inning
                    if (inningNumber >= 2)
                    {
                        // Innings 2 and 3 can belong to either team, for example after a
                        // follow-on. They are therefore added to whichever total matches by name.
                        if (inningStatistics[2].Team1.CompareTo(team1) == 0)
                        {
                            inning1Runs += inningStatistics[2].Runs;
                            if (inningNumber > 2)
                                inning1Wickets++;
                        }
                        else
                        {
                            inning2Runs += inningStatistics[2].Runs;
                            if (inningNumber > 2)
                                inning2Wickets++;
                        }
                    }

                    // Fourth inning if exists
                    if (inningNumber >= 3)
                    {
                        if (inningStatistics[3].Team1.CompareTo(team1) == 0)
                        {
                            inning1Runs += inningStatistics[3].Runs;
                            if (inningNumber > 3)
                                inning1Wickets++;
                        }
                        else
                        {
                            inning2Runs += inningStatistics[3].Runs;
                            if (inningNumber > 3)
                                inning2Wickets++;
                        }
                    }

                    // if past first innings
                    if (inningNumber > 0)
                    {
                        // In a one-day game with a target set (dlTargetRuns other than -1), the
                        // first team's total is replaced by that target, so later comparisons
                        // measure against it.
                        if (MaxDays == 1)
                        {
                            // if dl
                            if (dlTargetRuns != -1)
                            {
                                inning1Runs = dlTargetRuns;
                            }
                        }

                        // The difference is taken from the point of view of the current innings'
                        // Team1. For example, team A makes 300 in innings 0 and team B is on 250
                        // in innings 1: B is Team1, so the difference is 250 - 300 = -50 and the
                        // line reads "TRAIL BY 50".
                        float scoreDifference = (inningStatistics[inningNumber].Team1 == team1 ? inning1Runs - inning2Runs : inning2Runs - inning1Runs);

                        // Chasing - get current score in chase
                        bool toWin = false;
                        // Level totals produce "SCORES LEVEL" with no number. toWin stays false in
                        // that case, so the number-appending step below is skipped.
                        string scoreLine = "";
                        // Equal score, display scores level
                        if (inning2Runs == inning1Runs)
                        {
                            scoreLine = "SCORES LEVEL";
                        }
                        else
                        {
                            // Check if in last innings of match and not drawn, if so display mode to win
                            if (inningNumber >= 3)
                            {
                                // From the fourth innings onward, the text shows the runs needed.
                                // For example, totals of 500 and 430 give |500 - 430| + 1 = "TO
                                // WIN 71". The +1 is added because a tie would not be a win.
                                scoreLine = "TO WIN";
                                toWin = true;
                            }
                            // Display lead or deficit of current inning score
                            else
                            {
                                // A negative difference means the current innings' team is behind.
                                scoreLine = (scoreDifference < 0 ? "TRAIL BY" : "LEAD BY");
                            }
                        }

                        // If not scores level or innings score all have a difference display it or target
                        if (inning2Runs != inning1Runs || toWin)
                        {
                            // The absolute gap is used whichever team leads. The cast to int
                            // truncates any fractional part of the float totals.
                            scoreLine = scoreLine + " " + (int)(Math.Abs(inning2Runs - inning1Runs) + (toWin == true ? 1 : 0));
                        }

                        return scoreLine;
                    }

                    return null;
                }
                // Outside Test mode, a target is shown after the first innings for every mode
                // except T20. In T20 it is shown only when inningNumber is 1 or 3.
                if (inningNumber > 0 && (
                       (mode != GameMode.T20)
                    || (inningNumber < 2 || (inningNumber == 3))))
                {
                    // The required-runs figure comes from the current innings' own statistics,
                    // which are given this instance for context.
                    return "TO WIN " + InningStatistics[InningNumber].RequiredRuns(this);
                }
                return null;
            }
        }

        private string GetSurname(string name)
        {
            // Returns everything after the first space, so "A B C" yields "B C". A name with no
            // space, including an empty string, is returned unchanged.
            string[] arrs = name.Split(' ');
            if (arrs.Length == 1)
                return name;
            return name.Substring(arrs[0].Length + 1);
        }

        /// <summary>
        /// Draws a trapezoid whose base runs along y1 from x1 to x2 and whose opposite edge runs
        /// along y2, inset by xStep at each end. For example, x1 = 0, x2 = 100 and xStep = 10 give
        /// an edge from 10 to 90.
        /// </summary>
        public void DrawPolygon(int x1, int y1, int x2, int y2, int xStep, Colour border, Colour fill)
        {
            GL.Color4(fill.Red, fill.Green, fill.Blue, fill.Alpha);
            // The fill is drawn as two quads that meet at the integer midpoint (x1 + x2) / 2. In
            // the example above, they meet at x = 50.
            OpenGL.RenderPolygon(new float[,] { { x1, y1 }, { x1 + xStep, y2 }, { (x1 + x2) / 2, y2 }, { (x1 + x2) / 2, y1 } });
            OpenGL.RenderPolygon(new float[,] { { (x1 + x2) / 2, y2 }, { x2 - xStep, y2 }, { x2, y1 }, { (x1 + x2) / 2, y1 } });

            // The border is drawn after the fill so that the outline stays on top of it. The fill
            // colour is set before the fill calls and the border colour before the line call.
            GL.Color4(border.Red, border.Green, border.Blue, border.Alpha);
            // The points are given as pairs, each pair forming one segment. This traces four
            // edges: base-left to top-left, across the top, top-right to base-right, and back
            // along the base.
            OpenGL.RenderLines(2.0f, new float[,] { { x1, y1 }, { x1 + xStep, y2 }, { x1 + xStep, y2 }, { x2 - xStep, y2 }, { x2 - xStep, y2 }, { x2, y1 }, { x2, y1 }, { x1, y1 } });
        }
    }
}
