/*
 * Shows a bowler's statistics banner that slides in from the right edge, holds in place, and then
 * slides off to the left. RenderHUD loads the figures once from the "main" database into result
 * and result2. In career mode it instead rebuilds them every frame from the latest career record.
 * It then draws the banner offset by startX and advances startX and speedX according to the
 * inherited stage. Update runs one frame through ProcessVisual and ProcessInput and flags
 * completion at stage 6, while BeforeInput first resets the stumps, players, ball, umpires and
 * camera on Parent.
 */
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using GameEngine.Database;
using OpenTK.Graphics.ES11;
using System;
using System.Collections.Generic;
using System.Drawing;
using Utility.Graphics;
using Utility.Input;
using Font = Resources.Fonts.Font;

namespace Cricket.Main
{
  [Serializable]
  public class GameStateNewSpell : GameStateCinematic
  {
    private Colour normal = new Colour(0.05f, 0.31f, 0.38f, 0.6f);
    private static Colour disable = new Colour(0.5f, 0.5f, 0.5f, 1f);
    private bool first = true;
    private DateTime timer;
    private int facing1;
    private int frames;
    public DateTime start;
    private float wakeup;
    /// <summary>
    /// Horizontal offset applied to the whole banner. Starting at OpenGL.Width puts it just off
    /// screen to the right, and 0 is its resting position.
    /// </summary>
    public float startX;
    /// <summary>
    /// Amount subtracted from startX each frame once stage passes 1. Zero means the slide has not
    /// started yet.
    /// </summary>
    public float speedX;
    /// <summary>
    /// One row read by column index: 0 matches, 1 runs conceded, 2 balls, 3 wickets. It stays null
    /// until the first RenderHUD.
    /// </summary>
    public List<List<object>> result;
    /// <summary>
    /// Best figures, held either as one text column such as "5/32" or as rows of (wickets, runs)
    /// that RenderHUD reduces to the fewest runs.
    /// </summary>
    public List<List<object>> result2;

    public GameStateNewSpell()
    {
      this.timer = DateTime.Now;
      this.start = DateTime.Now;
      this.firstRun = true;
      this.startX = (float) OpenGL.Width;
    }

    /// <summary>
    /// Builds an SQL string literal: null becomes '' and each embedded quote is doubled, so a'b
    /// becomes 'a''b'. This keeps the bowler name inside the literal in the queries below.
    /// </summary>
    private static string QuoteText(string value)
    {
      return "'" + (value ?? "").Replace("'", "''") + "'";
    }

    /// <summary>
    /// Runs one frame of the scene from the caller's modal, which ends it on IsDone: done once
    /// the bars have retracted (stage 6), where Show's own modal ends.
    /// </summary>
    public void Update(float ms, float ratio)
    {
      ProcessVisual(ms, ratio);
      ProcessInput(ms);
      if (stage == 6)
        IsDone = true;
    }

    public override void BeforeInput()
    {
      this.Parent.ResetStumps();
      this.Parent.ResetBatsman();
      this.Parent.ResetBowler();
      this.Parent.ResetBall(false);
      this.Parent.ResetFielder(false);
      this.Parent.ResetKeeper();
      this.Parent.ResetUmpires();
      this.Parent.ResetCamera();
    }

    public override int GetPause()
    {
      return 160;
    }

    public override void RenderHUD(float ms)
    {
      // The queries run only while result is null, so the lookups happen once per instance; each
      // one filters on the same bowler name and mode.
      if (this.result == null)
      {
        // Caching on "main" is switched off for these reads and set back to its earlier value at
        // the end of the block.
        bool caching = GameEngine.Database.DatabaseManager.Instance.GetCaching("main");
        GameEngine.Database.DatabaseManager.Instance.SetCaching("main", false);
        this.result = GameEngine.Database.DatabaseManager.Instance.ExecuteQuery("main", "select Mat, Runs, Balls, Wkts from espn_bowl where player=" + GameStateNewSpell.QuoteText(this.Parent.Bowler.Name) + " and mode = " + (object) (int) this.Parent.GetMode());
        // The espn_bowl row takes priority when present, and its BBM column then supplies the
        // single-column form of result2.
        if (this.result != null && this.result.Count > 0)
        {
          this.result2 = GameEngine.Database.DatabaseManager.Instance.ExecuteQuery("main", "select BBM from espn_bowl where player=" + GameStateNewSpell.QuoteText(this.Parent.Bowler.Name) + " and mode = " + (object) (int) this.Parent.GetMode());
        }
        else
        {
          // The fallback aggregates bowling_history rows with balls > 0 into the same column order
          // (count, runs, balls, wickets), so the drawing code needs no branch.
          this.result = GameEngine.Database.DatabaseManager.Instance.ExecuteQuery("main", "select count(*),sum(runs), sum(balls), sum(wickets) from bowling_history where player=" + GameStateNewSpell.QuoteText(this.Parent.Bowler.Name) + " and mode=" + (object) (int) this.Parent.GetMode() + " and balls>0");
          // Returns every game in which the bowler took their maximum wickets, as (wickets, runs)
          // rows; the best-figures cell later picks the fewest runs among them.
          this.result2 = GameEngine.Database.DatabaseManager.Instance.ExecuteQuery("main", "select wickets,runs from bowling_history where player=" + GameStateNewSpell.QuoteText(this.Parent.Bowler.Name) + " and mode=" + (object) (int) this.Parent.GetMode() + " and wickets = (select max(wickets) from bowling_history where player=" + GameStateNewSpell.QuoteText(this.Parent.Bowler.Name) + " and mode=" + (object) (int) this.Parent.GetMode() + ")");
        }
        GameEngine.Database.DatabaseManager.Instance.SetCaching("main", caching);
      }
      Font defaultFont = Theme.DefaultFont;
      // Without a description entry for the bowler nothing is drawn, and the slide step at the end
      // is skipped too, so startX does not move on such frames.
      if (this.Parent.Bowler.Name == null || !PlayerDescriptionManager.Instance.List.ContainsKey(this.Parent.Bowler.Name))
        return;
      PlayerDescription player = PlayerDescriptionManager.Instance.List[this.Parent.Bowler.Name];
      // Career mode replaces the database figures every frame with the last entry of this mode's
      // career history, using the same four-column layout.
      if (this.Parent.IsCareer)
      {
        CareerDescription currentCareer = player.careerHistory[this.Parent.Mode][player.careerHistory[this.Parent.Mode].Count - 1];
        this.result = new List<List<object>>()
        {
          new List<object>()
          {
            (object) currentCareer.matches,
            (object) currentCareer.runsConceded,
            (object) currentCareer.balls,
            (object) currentCareer.wickets
          }
        };
        // result was just assigned, so this branch always runs and result2 takes the one-column
        // "wickets/runs" form.
        if (this.result != null && this.result.Count > 0)
          this.result2 = new List<List<object>>()
          {
            new List<object>()
            {
              (object) (currentCareer.bWickets.ToString() + "/" + (object) currentCareer.bRuns)
            }
          };
      }
      // Everything up to the matching negative translate is shifted by startX. The two calls must
      // stay paired, or the rest of the HUD inherits the offset.
      GL.Translate(this.startX, 0.0f, 0.0f);
      OpenGL.SetColour(Color.White, false);
      // The banner fills the bottom 44 units: a white strip for the headings and, drawn over its
      // lower 22, a dark strip for the values.
      OpenGL.RenderLines(2f, new float[2, 2]
      {
        {
          0.0f,
          (float) (OpenGL.INNER_HEIGHT - 44)
        },
        {
          (float) OpenGL.INNER_WIDTH,
          (float) (OpenGL.INNER_HEIGHT - 44)
        }
      });
      OpenGL.SetColour(Color.White, false);
      OpenGL.RenderPolygon(new float[4, 2]
      {
        {
          0.0f,
          (float) (OpenGL.INNER_HEIGHT - 44)
        },
        {
          (float) OpenGL.INNER_WIDTH,
          (float) (OpenGL.INNER_HEIGHT - 44)
        },
        {
          (float) OpenGL.INNER_WIDTH,
          (float) OpenGL.INNER_HEIGHT
        },
        {
          0.0f,
          (float) OpenGL.INNER_HEIGHT
        }
      });
      OpenGL.Color3(0.01171875f, 0.0546875f, 0.1328125f);
      OpenGL.RenderPolygon(new float[4, 2]
      {
        {
          0.0f,
          (float) (OpenGL.INNER_HEIGHT - 22)
        },
        {
          (float) OpenGL.INNER_WIDTH,
          (float) (OpenGL.INNER_HEIGHT - 22)
        },
        {
          (float) OpenGL.INNER_WIDTH,
          (float) OpenGL.INNER_HEIGHT
        },
        {
          0.0f,
          (float) OpenGL.INNER_HEIGHT
        }
      });
      // A name tab above the banner, sized to the name's measured width plus 70; the name itself
      // is drawn at x 40.
      this.Parent.DrawPolygon(20, OpenGL.INNER_HEIGHT - 44, 20 + defaultFont.Measure(this.Parent.Bowler.Name).Width + 50, OpenGL.INNER_HEIGHT - 44 - 25, 15, Colour.White, new Colour(0.10546875f, 0.11328125f, 0.26171875f));
      OpenGL.SetColour(Color.White, false);
      defaultFont.Render(40f, (float) (OpenGL.INNER_HEIGHT - 58 + defaultFont.Measure("P").Height / 2), this.Parent.Bowler.Name, false);
      GL.Color4(0.01953125f, 0.1015625f, 0.18359375f, 1f);
      // Headings sit in the white strip 100 units apart starting at x 40, and each value below
      // reuses its heading's x.
      defaultFont.Render(40f, (float) (OpenGL.INNER_HEIGHT - 33 + defaultFont.Measure("P").Height / 2), "MATCHES", false);
      GL.Color4(0.01953125f, 0.1015625f, 0.18359375f, 1f);
      defaultFont.Render(140f, (float) (OpenGL.INNER_HEIGHT - 33 + defaultFont.Measure("P").Height / 2), "WKTS", false);
      GL.Color4(0.01953125f, 0.1015625f, 0.18359375f, 1f);
      defaultFont.Render(240f, (float) (OpenGL.INNER_HEIGHT - 33 + defaultFont.Measure("P").Height / 2), "RUNS", false);
      GL.Color4(0.01953125f, 0.1015625f, 0.18359375f, 1f);
      defaultFont.Render(340f, (float) (OpenGL.INNER_HEIGHT - 33 + defaultFont.Measure("P").Height / 2), "BALLS", false);
      GL.Color4(0.01953125f, 0.1015625f, 0.18359375f, 1f);
      defaultFont.Render(440f, (float) (OpenGL.INNER_HEIGHT - 33 + defaultFont.Measure("P").Height / 2), "BEST", false);
      GL.Color4(0.01953125f, 0.1015625f, 0.18359375f, 1f);
      defaultFont.Render(540f, (float) (OpenGL.INNER_HEIGHT - 33 + defaultFont.Measure("P").Height / 2), "S/R", false);
      GL.Color4(0.01953125f, 0.1015625f, 0.18359375f, 1f);
      defaultFont.Render(640f, (float) (OpenGL.INNER_HEIGHT - 33 + defaultFont.Measure("P").Height / 2), "ECO", false);
      GL.Color4(0.01953125f, 0.1015625f, 0.18359375f, 1f);
      defaultFont.Render(740f, (float) (OpenGL.INNER_HEIGHT - 33 + defaultFont.Measure("P").Height / 2), "AVE", false);
      OpenGL.SetColour(Color.White, false);
      // Each value cell has its own try, so a missing row or column or an unparsable value shows
      // "-" in that cell only.
      try
      {
        defaultFont.Render(40f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), this.result[0][0].ToString(), false);
      }
      catch (Exception ex)
      {
        defaultFont.Render(40f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), "-", false);
      }
      try
      {
        defaultFont.Render(140f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), this.result[0][3].ToString(), false);
      }
      catch (Exception ex)
      {
        defaultFont.Render(140f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), "-", false);
      }
      try
      {
        defaultFont.Render(240f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), this.result[0][1].ToString(), false);
      }
      catch (Exception ex)
      {
        defaultFont.Render(240f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), "-", false);
      }
      try
      {
        defaultFont.Render(340f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), this.result[0][2].ToString(), false);
      }
      catch (Exception ex)
      {
        defaultFont.Render(340f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), "-", false);
      }
      try
      {
        string text = "-";
        // With two or more columns, for example rows (5, 40) and (5, 32), the minimum runs gives
        // "5 / 32". A single column such as "5/32" only gets spaces put around the slash.
        if (this.result2 != null && this.result2.Count > 0 && this.result2[0].Count > 0)
        {
          if (this.result2.Count > 0 && this.result2[0].Count > 1)
          {
            int bestRuns = int.MaxValue;
            for (int index = 0; index < this.result2.Count; ++index)
            {
              int runs = int.Parse(this.result2[index][1].ToString());
              if (runs < bestRuns)
                bestRuns = runs;
            }
            text = this.result2[0][0].ToString() + " / " + (object) bestRuns;
          }
          else
            text = this.result2[0][0].ToString().Replace("/", " / ");
        }
        defaultFont.Render(440f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), text, false);
      }
      catch (Exception ex)
      {
        defaultFont.Render(440f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), "-", false);
      }
      try
      {
        // Strike rate is balls per wicket: 120 balls and 4 wickets give 30.00. With no wickets the
        // divisor becomes -1, making the result negative, so "-" is shown.
        float wickets = float.Parse(this.result[0][3].ToString());
        float strikeRate = float.Parse(this.result[0][2].ToString()) / (float) ((double) wickets > 0.0 ? (double) wickets : -1.0);
        string text = (double) strikeRate >= 0.0 ? strikeRate.ToString("f2") : "-";
        defaultFont.Render(540f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), text, false);
      }
      catch (Exception ex)
      {
        defaultFont.Render(540f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), "-", false);
      }
      try
      {
        float balls = float.Parse(this.result[0][2].ToString());
        float runs = float.Parse(this.result[0][1].ToString());
        // Economy is runs per six balls: 30 runs off 24 balls gives 30 / 24 * 6 = 7.50. Zero balls
        // yields -1 and therefore "-".
        float economy = (double) balls > 0.0 ? runs / balls * 6f : -1f;
        string text = (double) economy >= 0.0 ? economy.ToString("f2") : "-";
        defaultFont.Render(640f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), text, false);
      }
      catch (Exception ex)
      {
        defaultFont.Render(640f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), "-", false);
      }
      try
      {
        float wickets = float.Parse(this.result[0][3].ToString());
        // Average is runs per wicket, so 90 runs for 3 wickets gives 30.00. It uses the same -1
        // divisor for no wickets.
        float average = float.Parse(this.result[0][1].ToString()) / (float) ((double) wickets > 0.0 ? (double) wickets : -1.0);
        string text = (double) average >= 0.0 ? average.ToString("f2") : "-";
        defaultFont.Render(740f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), text, false);
      }
      catch (Exception ex)
      {
        defaultFont.Render(740f, (float) (OpenGL.INNER_HEIGHT - 10 + defaultFont.Measure("P").Height / 2), "-", false);
      }
      GL.Translate(-this.startX, 0.0f, 0.0f);
      // The skip prompt and the movement both begin once stage exceeds 1; before that the banner
      // waits at its starting offset.
      if (this.stage > 1)
        UICore.Blink("TAP TO SKIP", 0, 100);
      if (this.stage > 1)
      {
        // The first moving frame seeds speedX with ms. After that, speedX grows by a factor of 1 +
        // ms each frame while the banner is still right of 0 or once stage passes 4; for example,
        // speed 2 with ms 0.5 becomes 3.
        if ((double) Math.Abs(this.speedX) < 0.000100000004749745)
          this.speedX = ms;
        else if ((double) this.startX > 0.0 || this.stage > 4)
          this.speedX *= 1f + ms;
        this.startX -= this.speedX;
      }
      // Before stage 5, an overshoot past 0 is clamped back to 0 and speedX is reset to ms * 5.
      // Since startX is then not above 0, the speed is not multiplied, so each frame subtracts it
      // and clamps again, holding the banner still. From stage 5 the clamp stops and the growing
      // speed carries the banner off to the left.
      if (this.stage >= 5 || (double) this.startX >= 0.0)
        return;
      this.startX = 0.0f;
      this.speedX = ms * 5f;
    }
  }
}
