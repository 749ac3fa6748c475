/*
 * Plays the cutscene for a new batsman coming in. BeforeInput resets the field and walks the
 * incoming batsman (or both batsmen when index is -2) from halfway to the boundary to the stumps.
 * UpdateInput advances those walkers and the fielders every frame. RenderHUD loads the batsman's
 * career figures from the "main" database on its first call, keeps them in result to result3, and
 * draws them on a banner that slides in from the right. Update runs one frame and marks the state
 * done at stage 6; the startX and speedX fields carry the banner's slide between frames.
 */
using System;
using OpenTK.Graphics.ES11;
using Cricket.Main.GameObject;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.UI;
using GameEngine.Database;
using Cricket.Main.Auxiliary;
using Utility.Graphics;

namespace Cricket.Main { [Serializable] 
    public class GameStateNewBatsman : GameStateCinematic
    {
        /// <summary>
        /// Set to the construction time by the constructor.
        /// </summary>
        private DateTime timer;
        private static Colour disable = new Colour(0.5f, 0.5f, 0.5f, 1f);
	    private Colour normal = new Colour(0.05f, 0.31f, 0.38f, 0.6f);

        private int facing1;
        private int frames;
        private float wakeup;
        private bool first = true;

        public DateTime start = DateTime.Now;
        public float speedX;

        /// <summary>
        /// -2 means both batsmen walk in, and a value of 0 or more selects Batsman[index]. The
        /// banner and its statistics are drawn only when index is greater than -1.
        /// </summary>
        private int index = -1;
        /// <summary>
        /// Starts one screen width to the right, so the banner begins off screen and RenderHUD
        /// slides it left until it reaches 0.
        /// </summary>
        public float startX = OpenGL.Width;

        /// <summary>
        /// A single row holding innings, runs, balls, fours, sixes and not-outs, in that column
        /// order. It stays null until RenderHUD's first query, which makes it the load-once flag
        /// for the other three result lists.
        /// </summary>
        public List<List<object>> result;
        /// <summary>
        /// Fifties, hundreds and highest score respectively. result3 has two columns (runs,
        /// not_out) when it comes from batting_history and one column otherwise.
        /// </summary>
        public List<List<object>> result1;
        public List<List<object>> result2;
        public List<List<object>> result3;

        public bool stateSend = true;

        public DateTime _lastUpdate = DateTime.Now;
        public DateTime _lastSpeedUpdate = DateTime.Now;
        public int updatesPerSecond = 5;
        public int speedUpdatesPerSecond = 20;

        public bool sendSpeed = true;

        /// <summary>
        /// The facing passed in is kept for the -2 case only; BeforeInput recomputes facing1
        /// whenever index refers to a single batsman.
        /// </summary>
        public GameStateNewBatsman(int index, int facing)
            : base()
        {
            this.index = index;
            this.facing1 = facing;

            this.timer = DateTime.Now;
            this.firstRun = true;
        }


        /// <summary>
        /// Runs one frame of the scene from the caller's modal, which ends it on IsDone: done once
        /// the bars have retracted (stage 6), where Show's own modal ends.
        /// </summary>
        public void Update(float ms, float ratio)
        {
            // Visual processing runs before input on every frame.
            ProcessVisual(ms, ratio);
            ProcessInput(ms);
            if (stage == 6)
                IsDone = true;
        }

        /// <summary>
        /// Puts every actor back to its reset position, then places the new batsman or batsmen so
        /// they can walk to the crease while the cutscene plays.
        /// </summary>
        public override void BeforeInput()
        {
            Parent.ResetStumps();
            Parent.ResetBowler();
            Parent.ResetBall(false);
            Parent.ResetBatsman();
            Parent.ResetFielder(false);
            Parent.ResetKeeper();
            Parent.ResetUmpires();
            Parent.ResetCamera();

            // Restores the Bowler role on the bowling player after the resets.
            Parent.Bowler.Role = GameObject.Player.PlayerRole.Bowler;

            Parent.ResetBatsman();
            FieldingAux.ReturnAll(Parent);

            // Both batsmen start at x = half of BoundaryRadiusW, each level in Y with its own
            // stumps, and walk in a straight line to those stumps.
            if (index == -2)
            {
                Parent.Batsman[0].Position = new Cricket.Utility.Maths.Vector3D((GameObject.Field.Instance(Parent).BoundaryRadiusW * 0.5f),
                                Parent.Stumps[0].Position.Y, 0f);
                Parent.Batsman[0].ForceStop();
                Parent.Batsman[0].WalkInto(1f, Parent.Stumps[0].Position, 1f, Parent.Mode);

                Parent.Batsman[1].Position = new Cricket.Utility.Maths.Vector3D((GameObject.Field.Instance(Parent).BoundaryRadiusW * 0.5f),
                                Parent.Stumps[1].Position.Y, 0f);
                Parent.Batsman[1].ForceStop();
                Parent.Batsman[1].WalkInto(1f, Parent.Stumps[1].Position, 1f, Parent.Mode);
                
            }
            else
            {
                // The partner is the other slot: (index+1)%2 turns 0 into 1 and 1 into 0. When the
                // partner stands at negative Y, the newcomer heads to Stumps[1]; otherwise it
                // heads to Stumps[0].
                this.facing1 = Parent.Batsman[(index+1) % 2].Position.Y < 0f ? 1 : 0;
                Parent.Batsman[index].Position = new Cricket.Utility.Maths.Vector3D((GameObject.Field.Instance(Parent).BoundaryRadiusW * 0.5f),
                                Parent.Stumps[this.facing1].Position.Y, 0f);
                Parent.Batsman[index].ForceStop();
                Parent.Batsman[index].WalkInto(1f, Parent.Stumps[this.facing1].Position,1f, Parent.Mode);
            }

            // Bowler and keeper are halted, so only the batsmen and any fielders nudged in
            // UpdateInput move during the scene.
            Parent.Bowler.ForceStop();
            Parent.WicketKeeper.ForceStop();
        }

        /// <summary>
        /// Doubles each double quote because the name is placed inside a double-quoted string
        /// literal in the queries below; O"Neil becomes O""Neil. A null name stays null.
        /// </summary>
        private static string EscapeName(string value)
        {
            return value == null ? null : value.Replace("\"", "\"\"");
        }

        public override void RenderHUD(float ms)
        {
            // Runs once per batsman scene. Caching on the "main" database is switched off for
            // these queries, and the earlier setting is restored afterwards.
            if (result == null && index >= 0)
            {
                bool oldCaching = DatabaseManager.Instance.GetCaching("main");
                DatabaseManager.Instance.SetCaching("main", false);

                string playerName = EscapeName(Parent.Batsman[index].Name);

                // First tries the espn_bat summary row for this player and game mode.
                result = DatabaseManager.Instance.ExecuteQuery("main", "select Inns, Runs, BF, Fours, Sixes, NO from espn_bat where player=\""
                    + playerName + "\" and mode = " + (int)Parent.GetMode());

                // The description is looked up by the unescaped name and is read only in the
                // career branch below.
                PlayerDescription pd = PlayerDescriptionManager.Instance.List[Parent.Batsman[index].Name];


                // When espn_bat has a row, fifties, hundreds and HS come from the same table.
                // Otherwise every figure is built from batting_history.
                if (result != null && result.Count > 0)
                {
                    result1 = DatabaseManager.Instance.ExecuteQuery("main", "select Fifties from espn_bat where player=\""
                        + playerName + "\" and mode = " + (int)Parent.GetMode());

                    result2 = DatabaseManager.Instance.ExecuteQuery("main", "select Hundreds from espn_bat where player=\""
                        + playerName + "\" and mode = " + (int)Parent.GetMode());

                    result3 = DatabaseManager.Instance.ExecuteQuery("main", "select HS from espn_bat where player=\""
                        + playerName + "\" and mode = " + (int)Parent.GetMode());
                }
                else
                {

                    // Adds up per-innings rows that faced at least one ball. count(*) becomes the
                    // innings figure, and the column order matches the espn_bat query, so
                    // rendering reads the same indexes either way.
                    result = DatabaseManager.Instance.ExecuteQuery("main", "select count(*),sum(runs), sum(balls), sum(fours), sum(sixes), sum(not_out) from batting_history where player=\"" 
                        + playerName + "\" and mode=" + (int)Parent.GetMode() + " and balls>0");

                    // A fifty is 50 to 99 runs in one innings; runs>99 counts as a hundred.
                    result1 = DatabaseManager.Instance.ExecuteQuery("main", "select count(runs) from batting_history where player=\"" 
                        + playerName + "\" and mode=" + (int)Parent.GetMode() + " and runs>49 and runs<100");

                    result2 = DatabaseManager.Instance.ExecuteQuery("main", "select count(runs) from batting_history where player=\"" 
                        + playerName + "\" and mode=" + (int)Parent.GetMode() + " and runs>99");

                    // Returns runs and not_out for every innings equal to the player's maximum.
                    // That gives result3 two columns, which rendering turns into, for example,
                    // "87*".
                    result3 = DatabaseManager.Instance.ExecuteQuery("main", "select runs,not_out from batting_history where player=\"" 
                        + playerName + "\" and mode=" + (int)Parent.GetMode() 
                        + " and runs = (select max(runs) from batting_history where player=\""
                        + playerName + "\" and mode=" + (int)Parent.GetMode() + ")");
                  

                }
                DatabaseManager.Instance.SetCaching("main", oldCaching);

                // In career mode the most recent career entry for the current mode replaces all
                // four lists with one-row lists. This happens only when result holds a row.
                if (Parent.IsCareer) {
                  GameObject.CareerDescription cd = pd.careerHistory[Parent.Mode][pd.careerHistory[Parent.Mode].Count-1];

                  if (result != null && result.Count > 0) {
                    result1 = DatabaseManager.Instance.ExecuteQuery("main", "select Fifties from espn_bat where player=\""
                        + playerName + "\" and mode = " + (int)Parent.GetMode());

                    result2 = DatabaseManager.Instance.ExecuteQuery("main", "select Hundreds from espn_bat where player=\""
                        + playerName + "\" and mode = " + (int)Parent.GetMode());

                    result3 = DatabaseManager.Instance.ExecuteQuery("main", "select HS from espn_bat where player=\""
                        + playerName + "\" and mode = " + (int)Parent.GetMode());

                    // The column order matches the database rows, so the same rendering code reads
                    // both sources.
                    result = new List<List<object>> {
                      new List<object>{
                        cd.innings, cd.runs, cd.ballsFaced, cd.fours, cd.sixes, cd.notOuts
                      }
                    };
                    result1 = new List<List<object>> {
                      new List<object>{
                        cd.fifties
                      }
                    };
                    result2 = new List<List<object>> {
                      new List<object>{
                        cd.hundreds
                      }
                    };
                    result3 = new List<List<object>> {
                      new List<object>{
                        // The not-out star is already joined to the string here, so result3 has
                        // one column and rendering shows it as is.
                        cd.highestScore + (cd.highestNotOut ? "*" : "")
                      }
                    };
                  }
                }

            }
        
            // Render Batsman information
            GL.Translate(startX, 0f, 0f);
            // Everything drawn from here on is shifted right by startX, so the whole banner slides
            // as one piece.
            if (index > -1)
            {

                // resources 
                global::Resources.Fonts.Font font = UI.Theme.DefaultFont;

                int endX = 270;
                

                int boxWidth = System.Math.Max(205,
                    25 + font.Measure(Parent.Batsman[index].Name).Width);

                // Rectangle
                OpenGL.SetColour(Color.White, false);
                // A white band 44 units tall runs the full width at the INNER_HEIGHT edge. The
                // next polygon paints the 22 units nearest INNER_HEIGHT dark, leaving white for
                // the headers and dark for the values.
                OpenGL.RenderLines(2f, new float[,] {
                    { 0f, OpenGL.INNER_HEIGHT - 44 },
                    { OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT - 44}
                });

                OpenGL.SetColour(Color.White, false);
                OpenGL.RenderPolygon
                 (
                     new float[,] {
                     { 0f, OpenGL.INNER_HEIGHT - 44},
                     { OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT - 44},
                     { OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT },
                     { 0f, OpenGL.INNER_HEIGHT }
                 }
                 );

                OpenGL.Color3(3f / 256f, 14f / 256f, 34f / 256f);
                OpenGL.RenderPolygon
                 (
                     new float[,] {
                     { 0f, OpenGL.INNER_HEIGHT - 22f},
                     { OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT - 22f},
                     { OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT },
                     { 0f, OpenGL.INNER_HEIGHT }
                 }
                 );


                // Head Dot
                Parent.DrawPolygon(20,
                     OpenGL.INNER_HEIGHT - 44,
                     20 + font.Measure(Parent.Batsman[index].Name).Width + 50,
                     OpenGL.INNER_HEIGHT - 69,
                     15, Colour.White, new Colour(27f / 256f, 29f / 256f, 67f / 256f));

                // Render Name
                OpenGL.SetColour(Color.White, false);
                // Each text row is offset by half the height of "P", so the text sits centred on
                // its row line.
                font.Render(40f, OpenGL.INNER_HEIGHT - 44 - 14 + (font.Measure("P").Height / 2), Parent.Batsman[index].Name);

                // Name of column
                GL.Color4(5f / 256f, 26f / 256f, 47f / 256f, 1f);
                // The column headers sit 100 units apart, from x = 40 to 740. The values below
                // reuse the same x positions.
                font.Render(40f, OpenGL.INNER_HEIGHT - 33 + (font.Measure("P").Height / 2), "INNINGS");
                GL.Color4(5f / 256f, 26f / 256f, 47f / 256f, 1f);
                font.Render(140f , OpenGL.INNER_HEIGHT - 33 + (font.Measure("P").Height / 2), "RUNS");
                GL.Color4(5f / 256f, 26f / 256f, 47f / 256f, 1f);
                font.Render(240f, OpenGL.INNER_HEIGHT - 33 + (font.Measure("P").Height / 2), "BALLS");
                GL.Color4(5f / 256f, 26f / 256f, 47f / 256f, 1f);
                font.Render(340f, OpenGL.INNER_HEIGHT - 33 + (font.Measure("P").Height / 2), "50s");
                GL.Color4(5f / 256f, 26f / 256f, 47f / 256f, 1f);
                font.Render(440f, OpenGL.INNER_HEIGHT - 33 + (font.Measure("P").Height / 2), "100s");
                GL.Color4(5f / 256f, 26f / 256f, 47f / 256f, 1f);
                font.Render(540f, OpenGL.INNER_HEIGHT - 33 + (font.Measure("P").Height / 2), "BEST");
                GL.Color4(5f / 256f, 26f / 256f, 47f / 256f, 1f);
                font.Render(640f, OpenGL.INNER_HEIGHT - 33 + (font.Measure("P").Height / 2), "S/R");
                GL.Color4(5f / 256f, 26f / 256f, 47f / 256f, 1f);
                font.Render(740f, OpenGL.INNER_HEIGHT - 33 + (font.Measure("P").Height / 2), "AVE");

                // Values
                OpenGL.SetColour(Color.White, false);
                // Each cell has its own try block, so a null list, an empty row or a missing
                // column shows "-" in that cell only and the other cells still draw.
                try
                {
                    font.Render(40, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), result[0][0].ToString());
                }
                catch (Exception e)
                {
                    font.Render(40, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), "-");
                }
                try
                {
                    font.Render(140, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), result[0][1].ToString());
                }
                catch (Exception e)
                {
                    font.Render(140, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), "-");
                }
                try
                {
                    font.Render(240, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), result[0][2].ToString());
                }
                catch (Exception e)
                {
                    font.Render(240, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), "-");
                }
                try
                {
                    font.Render(340, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), result1[0][0].ToString());
                }
                catch (Exception e)
                {
                    font.Render(340, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), "-");
                }
                try
                {
                    font.Render(440, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), result2[0][0].ToString());
                }
                catch (Exception e)
                {
                    font.Render(440, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), "-");
                }

                try
                {
                    String message = "-";
                    // Two columns means runs plus a not_out flag, and "1" appends a star: {87, 1}
                    // shows "87*". One column, from espn_bat HS or the career string, is shown as
                    // stored.
                    if (result3.Count > 0 && result3[0].Count > 1)
                    {
                        if (result3.Count > 0 && result3[0].Count > 0)
                        {
                            message = result3[0][0].ToString() + ((result3[0][1].ToString() == "1") ? "*" : "");
                        }
                    }
                    else if (result3.Count > 0)
                    {
                        message = result3[0][0].ToString();
                    }
                    font.Render(540, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), message);
                }
                catch (Exception e)
                {
                    font.Render(540, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), "-");
                }
                try
                {
                    String message = "-";
                    // Strike rate is runs (column 1) divided by balls faced (column 2), times 100;
                    // the local is named runs but holds balls faced. When balls faced is 0 the
                    // divisor becomes -1 and "-" is shown instead of dividing by zero. Example:
                    // 45 runs off 30 balls gives 150.00.
                    float runs = float.Parse(result[0][2].ToString());

                    float strikeRate = (float.Parse(result[0][1].ToString()) /
                        ((runs > 0) ? runs : -1) * 100);
                    message = (runs > 0 && strikeRate >= 0) ? strikeRate.ToString("f2") : "-";

                    font.Render(640, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), message);
                }
                catch (Exception e)
                {
                    font.Render(640, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), "-");
                }
                try
                {
                    String message = "-";
                    // The average divides runs by dismissals, which are innings minus not-outs.
                    // For 320 runs in 10 innings with 2 not out, that is 320 / 8 = 40.00. With no
                    // dismissals the divisor becomes -1, the result is negative and "-" is shown.
                    float runs = float.Parse(result[0][0].ToString());
                    float notOut = float.Parse(result[0][5].ToString());

                    runs -= notOut;

                    float strikeRate = float.Parse(result[0][1].ToString()) /
                        ((runs > 0) ? runs : -1);
                    message = (runs > 0 && strikeRate >= 0) ? strikeRate.ToString("f2") : "-";

                    font.Render(740, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), message);
                }
                catch (Exception e)
                {
                    font.Render(740, OpenGL.INNER_HEIGHT - 10 + (font.Measure("P").Height / 2), "-");
                }
            }
            // Undoes the banner shift, so the skip prompt and later HUD drawing are not moved.
            GL.Translate(-startX, 0f, 0f);
            if (stage > 1)
            {
                // The skip prompt blinks from stage 2 onward.
                UICore.Blink("TAP TO SKIP", 0, 100);
            }
            if (stage > 1)
            {
                // Cinema SlideIn
                if (Math.Abs(speedX) < 0.0001f)
                {
                    // A zero speed is seeded with the frame time. After that it grows by the
                    // factor (1 + ms) each frame while the banner is still right of 0 or the stage
                    // is past 4. With ms = 0.016, each frame is 1.6% faster than the last.
                    speedX = ms;
                }
                else
                    if (startX > 0f || stage > 4)
                        speedX *= 1f + ms;
                startX -= speedX;
            }
            // Before stage 5 the banner is held at x = 0: any overshoot is clamped, and the speed
            // is reset to ms*5 without growing. From stage 5 the clamp stops, so the banner leaves
            // from that speed and accelerates off to the left.
            if (stage < 5)
                if (startX < 0f)
                {
                    startX = 0f;
                    speedX = ms * 5f;
                }
        }

        /// <summary>
        /// Advances the walking batsman or batsmen and every fielder, then moves fielders out of a
        /// batsman's way.
        /// </summary>
        public override void UpdateInput(float ms)
        {
            if (index == -2)
            {
                Parent.Batsman[0].Update(ms);
                Parent.Batsman[1].Update(ms);
            }
            else
            {
                Parent.Batsman[index].Update(ms);
            }

            for (int i = 0; i < Parent.Fielders; ++i)
            {
                Parent.Fielder[i].Update(ms);

                Parent.Fielder[i].UpdateBoundingBox();

                if (index == -2)
                {
                    for (int j = 0; j < 2; ++j)
                    {
                        Parent.Batsman[j].UpdateBoundingBox();

                        // When a fielder's box overlaps a batsman's box, the fielder moves toward
                        // a point 26 units nearer Y = 0. Positive Y subtracts 26 and negative Y
                        // adds 26; at exactly 0 the target is +26.
                        if (Parent.Fielder[i].GetBoundingBox() != null && Parent.Batsman[j].GetBoundingBox() != null &&
                            IsoModel.Intersects(Parent.Fielder[i].GetBoundingBox(), Parent.Batsman[j].GetBoundingBox()))
                        {
                            Parent.Fielder[i].MoveTo(ms, Parent.Fielder[i].Position.Sub(
                                new Cricket.Utility.Maths.Vector3D(0f, (Parent.Fielder[i].Position.Y > 0f) ? 26 : -26, 0f)), 
                                1.0f, Parent.Mode, Parent);
                        }
                    }
                }
                else
                {
                    // Single-batsman case: the same overlap test and fielder move as above,
                    // checked against Batsman[index] only.
                    Parent.Batsman[index].UpdateBoundingBox();

                    if (Parent.Fielder[i].GetBoundingBox() != null && Parent.Batsman[index].GetBoundingBox() != null &&
                        IsoModel.Intersects(Parent.Fielder[i].GetBoundingBox(), Parent.Batsman[index].GetBoundingBox()))
                    {
                        Parent.Fielder[i].MoveTo(ms, Parent.Fielder[i].Position.Sub(
                            new Cricket.Utility.Maths.Vector3D(0f, (Parent.Fielder[i].Position.Y > 0f) ? 26 : -26, 0f)), 
                            1.0f, Parent.Mode, Parent);
                    }
                }

            }
        }
    } 
}
