/*
 * Shows one innings over by over: each row gives the over number, the bowler, each ball's text and
 * a score for that over. Prev and next buttons step between innings, and a track bar or option ids
 * 10 and 11 scroll the ten visible rows. ProcessInput picks the newest recorded innings on its
 * first call, builds the buttons through CreateMenu, and handles clicks and back navigation.
 * ProcessVisual measures and draws the rows, briefly appending the innings' unfinished over so it
 * appears, and creates the track bar whenever it has been cleared. iIdx, start, max and bar carry
 * state between these methods.
 */
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources.Strings;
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
  public class GameStateOverSummary : GameStateMenu
  {
    protected static Colour select = new Colour(0.0f, 0.69f, 0.73f, 0.5f);
    private bool firstRun2 = true;
    /// <summary>
    /// Index into InningStatistics of the innings shown. It is -1 until the first ProcessInput sets
    /// it.
    /// </summary>
    private int iIdx = -1;
    protected List<PartnershipStatistics> p;
    /// <summary>
    /// Scroll bar for the rows. It is set to null when the innings changes, so ProcessVisual
    /// rebuilds it with the new over count.
    /// </summary>
    private MenuTrackBar bar;
    /// <summary>
    /// Index of the first over shown; rows start through start + max - 1 are drawn.
    /// </summary>
    public int start;
    private int max;

    public GameStateOverSummary()
    {
      this.firstRun = true;
      this.enterAnimate = false;
      this.shouldAnimate = false;
      this.allowInHeader = true;
      this.ReverseRender = true;
    }

    public override void CreateMenu(bool onlyList = false)
    {
      if (this.Parent.InningStatistics[this.iIdx].CurrentOver.Ball.Count > 0)
        this.Parent.InningStatistics[this.iIdx].Over.Add(this.Parent.InningStatistics[this.iIdx].CurrentOver);
      // Finds the highest recorded innings: it steps down from InningNumber past indexes beyond
      // the array, then past null entries, stopping at 0. For example, InningNumber 4 with four
      // slots, slot 3 null and slot 2 set gives 2.
      int idx = this.Parent.InningNumber;
      for (; idx >= this.Parent.InningStatistics.Length; --idx)
      {
      }
      for (; idx > 0 && this.Parent.InningStatistics[idx] == null; --idx)
      {
      }
      // In split mode with a positive SplitCount, navigation reaches only innings 0 and 1.
      if (this.Parent.IsSplit && this.Parent.SplitCount > 0)
        idx = 1;
      if (this.Parent.InningStatistics[this.iIdx].CurrentOver.Ball.Count > 0)
        this.Parent.InningStatistics[this.iIdx].Over.Remove(this.Parent.InningStatistics[this.iIdx].CurrentOver);
      this.max = 10;
      this._option = new List<MenuOption>();
      // With only the first innings there are no navigation buttons, but the option list is still
      // replaced, so old buttons disappear.
      if (idx <= 0)
        return;
      // Option ids 0 and 1 are what the click switch in ProcessInput matches. The flag passed is
      // true when the view is already at the first or last reachable innings.
      this._option.Add((MenuOption) new MenuOptionImage(155, 2, 185, 32, 0, this.iIdx == 0, "gui", "gui", "prev"));
      this._option.Add((MenuOption) new MenuOptionImage(OpenGL.INNER_WIDTH - 190 + 5, 2, OpenGL.INNER_WIDTH - 190 + 35, 32, 1, this.iIdx == idx, "gui", "gui", "next"));
    }

    public override void ProcessInput(float ms)
    {
      int maxIdx = this.Parent.InningNumber;
      for (; maxIdx >= this.Parent.InningStatistics.Length; --maxIdx)
      {
      }
      for (; maxIdx > 0 && this.Parent.InningStatistics[maxIdx] == null; --maxIdx)
      {
      }
      // latestIdx keeps the value before the split override, so the first view opens on the newest
      // innings while navigation is capped at maxIdx.
      int latestIdx = maxIdx;
      if (this.Parent.IsSplit && this.Parent.SplitCount > 0)
        maxIdx = 1;
      // First call only: iIdx must be valid before CreateMenu indexes InningStatistics with it, so
      // it is chosen before the menu is built.
      if (this.firstRun2)
      {
        this.iIdx = latestIdx;
        this.CreateMenu(false);
        this.firstRun2 = false;
        this.Parent.ResetStumps();
      }
      this.UpdateOptionIndex((Action<int>) null);
      // Hovering the track bar sets _index to 101, which the check below treats as no button,
      // leaving the press to the bar.
      if (this.bar != null && this.bar.MouseOver(global::Utility.Input.SDL.MouseX, global::Utility.Input.SDL.MouseY))
        this._index = 101;
      this.ProcessESC(true, (Action) null, (Action) (() =>
      {
        // Back pops this state when an end-of-match or match-state screen is on the stack, or when
        // more than two states are stacked and one of them derives from GameStateMenu; otherwise
        // it switches to choosing a bowler. & binds tighter than ||, so the length test pairs only
        // with hasMenu.
        GameState[] states = this.Parent.State.ToArray();
        bool hasMatchState = false;
        for (int index = 0; index < states.Length; ++index)
        {
          if (states[index].GetType() == typeof (GameStateEndOfMatch) || states[index].GetType() == typeof (GameStateMatchState))
            hasMatchState = true;
        }
        bool hasMenu = false;
        for (int index = 0; index < states.Length; ++index)
        {
          if (states[index].GetType().IsSubclassOf(typeof (GameStateMenu)))
            hasMenu = true;
        }
        if (states.Length > 2 & hasMenu || hasMatchState)
          this.Parent.RemoveState();
        else
          this.SwitchState(true, (GameState) new GameStateChooseBowler());
      }));
      // Clicks act only on button indexes 0 to 99.
      if (!global::Utility.Input.SDL.LeftButton || this._index == -1 || this._index >= 100)
        return;
      global::Utility.Input.SDL.Clear(false, 300);
      switch (this._index)
      {
        case 0:
          // Changing innings resets the scroll to the top, sets firstRun again, and drops the bar
          // so it is rebuilt for the new over count.
          if (this.iIdx <= 0)
            break;
          --this.iIdx;
          this.start = 0;
          this.firstRun = true;
          this.bar = (MenuTrackBar) null;
          this.CreateMenu(false);
          break;
        case 1:
          if (this.iIdx >= maxIdx)
            break;
          ++this.iIdx;
          this.start = 0;
          this.firstRun = true;
          this.bar = (MenuTrackBar) null;
          this.CreateMenu(false);
          break;
        case 10:
          if (this.start <= 0)
            break;
          --this.start;
          this.bar.SetValue(this.start);
          this.CreateMenu(false);
          break;
        case 11:
          this.max = 10;
          // Scrolling down stops once the last over is visible: with 14 overs and max 10, start
          // can reach 4, showing overs 5 to 14.
          if (this.start + this.max >= this.Parent.InningStatistics[this.iIdx].Over.Count)
            break;
          ++this.start;
          this.bar.SetValue(this.start);
          this.CreateMenu(false);
          break;
      }
    }

    public override void ProcessVisual(float ms, float ms2)
    {
      if (this.fadedOut)
        return;
      // While another state is on top, only a progress indicator is drawn instead of the table.
      if (this.Parent.State.Count > 0 && this.Parent.PeekIntoState.GetType() != typeof (GameStateOverSummary))
      {
        UICore.ShowProgress(0, 1, "Doing some plumbing", (this.Parent.Index == -1 || this.Parent.Child.Count > 0) && !this.Parent.QuickSim, false, false, true);
      }
      else
      {
        BackgroundManager.Instance.Draw((GameState) this, true);
        Font defaultFont = Theme.DefaultFont;
        Team team = TeamManager.Instance.TeamList[this.Parent.InningStatistics[this.iIdx].Team1];
        UIHeaderManager.Instance.ShowHeader(this.Parent.InningStatistics[this.iIdx].Team1, true, "BACK", true, (Action) (() => this.ForceESC((Action) null)), (string) null, false, (Action) null, GameState.AnimatingOut);
        if (this.bar != null)
        {
          // A value other than -1 becomes the new first row. _index 101 keeps the same frame from
          // treating the bar drag as a button click.
          int value = this.bar.Update();
          if (value != -1)
          {
            this.start = value;
            this.CreateMenu(false);
            this._index = 101;
          }
        }
        for (int index = 0; index < this._option.Count; ++index)
          this._option[index].Draw(this._index, ms, false);
        // The unfinished over is appended only for this frame's measuring and drawing and is
        // removed again further down, so Over holds completed overs outside this block. The add
        // and the remove must stay paired.
        if (this.Parent.InningStatistics[this.iIdx].CurrentOver.Ball.Count > 0)
          this.Parent.InningStatistics[this.iIdx].Over.Add(this.Parent.InningStatistics[this.iIdx].CurrentOver);
        if (this.Parent.InningStatistics[this.iIdx].Over.Count > 0)
        {
          Size letterSize = defaultFont.Measure("P");
          int top = 60 + letterSize.Height;
          int overWidth = 0;
          int bowlerWidth = 0;
          // The first pass finds the widest over number and bowler name among visible rows that
          // have at least one ball. The bowler name is the first ball's Intro text before " to ",
          // passed through Strings.Strip.
          for (int row = 0; row < this.max; ++row)
          {
            if (this.start + row < this.Parent.InningStatistics[this.iIdx].Over.Count)
            {
              for (int ballIndex = 0; ballIndex < this.Parent.InningStatistics[this.iIdx].Over[this.start + row].Ball.Count; ++ballIndex)
              {
                Size overNumberSize = defaultFont.Measure((this.start + row + 1).ToString() ?? "");
                if (overNumberSize.Width > overWidth)
                  overWidth = overNumberSize.Width;
                Size bowlerNameSize = defaultFont.Measure(Resources.Strings.Strings.Strip(this.Parent.InningStatistics[this.iIdx].Over[this.start + row].Ball[0].Intro.Remove(this.Parent.InningStatistics[this.iIdx].Over[this.start + row].Ball[0].Intro.IndexOf(" to "))));
                if (bowlerNameSize.Width > bowlerWidth)
                  bowlerWidth = bowlerNameSize.Width;
              }
            }
          }
          // Ball column widths come from every over in the innings, not just the visible ones, so
          // the columns keep their widths while scrolling. Each width is the widest ball text at
          // that position plus 5.
          List<int> columnWidths = new List<int>();
          for (int overIndex = 0; overIndex < this.Parent.InningStatistics[this.iIdx].Over.Count; ++overIndex)
          {
            for (int ballIndex = 0; ballIndex < this.Parent.InningStatistics[this.iIdx].Over[overIndex].Ball.Count; ++ballIndex)
            {
              if (ballIndex >= columnWidths.Count)
                columnWidths.Add(0);
              int width = defaultFont.Measure(this.Parent.InningStatistics[this.iIdx].Over[overIndex].Ball[ballIndex].ToString()).Width + 5;
              if (width > columnWidths[ballIndex])
                columnWidths[ballIndex] = width;
            }
          }
          // ballsWidth adds a further 5 per column: widths 20, 25 and 20 give 25 + 30 + 25 = 80.
          int ballsWidth = 0;
          for (int index = 0; index < columnWidths.Count; ++index)
            ballsWidth += columnWidths[index] + 5;
          // The widest visible row sets totalWidth, with 50 between the four columns, and the
          // table is centred on it.
          int totalWidth = 0;
          for (int index = 0; index < this.max; ++index)
          {
            if (this.start + index < this.Parent.InningStatistics[this.iIdx].Over.Count)
            {
              string score = this.Parent.InningStatistics[this.iIdx].CountRuns(this.start + index + 1).ToString() + " / " + (object) this.Parent.InningStatistics[this.iIdx].CountWickets(this.start + index + 1);
              int width = overWidth + 50 + bowlerWidth + 50 + ballsWidth + 50 + defaultFont.Measure(score).Width;
              if (width > totalWidth)
                totalWidth = width;
            }
          }
          int x = OpenGL.INNER_WIDTH / 2 - totalWidth / 2;
          OpenGL.SetColour(Color.Yellow, false);
          int headerY = top - 3;
          Theme.DefaultFont.Render((float) x, (float) headerY, "OVER", false);
          Theme.DefaultFont.Render((float) (x + overWidth + 50), (float) headerY, "BOWLER", false);
          Theme.DefaultFont.Render((float) (x + overWidth + 50 + bowlerWidth + 50), (float) headerY, "OVER", false);
          Theme.DefaultFont.Render((float) (x + overWidth + 50 + bowlerWidth + 50 + ballsWidth + 50), (float) headerY, "SCORE", false);
          int rowTop = headerY + 3 + (letterSize.Height + 5);
          float rowY = (float) rowTop + 10f;
          // Row height splits the space below the headings among max rows, minus 20 for spacing.
          // With INNER_HEIGHT 480 and a letter height of 20, (480 - 80 - 15) / 10 - 20 = 18.5, and
          // rows advance by 38.5.
          float rowHeight = (float) (OpenGL.INNER_HEIGHT - (60 + letterSize.Height) - 15) / (float) this.max - 20f;
          for (int row = 0; row < this.max; ++row)
          {
            if (this.start + row < this.Parent.InningStatistics[this.iIdx].Over.Count)
            {
              // Row shading alternates by parity, and each ball cell inside a row uses the other
              // shade, so the cells stand out from their row.
              if (row % 2 == 0)
                UICore.DrawRowAlternate(x - 10, (int) ((double) rowY - 2.0 - (double) rowHeight), OpenGL.INNER_WIDTH - x + 10, (int) rowY + 12);
              else
                UICore.DrawRowPrimary(x - 10, (int) ((double) rowY - 2.0 - (double) rowHeight), OpenGL.INNER_WIDTH - x + 10, (int) rowY + 12);
              float textY = rowY + 5f;
              string overNumber = (this.start + row + 1).ToString() ?? "";
              string bowlerName = Resources.Strings.Strings.Strip(this.Parent.InningStatistics[this.iIdx].Over[this.start + row].Ball[0].Intro.Remove(this.Parent.InningStatistics[this.iIdx].Over[this.start + row].Ball[0].Intro.IndexOf(" to ")));
              string overScore = this.Parent.InningStatistics[this.iIdx].CountRuns(this.start + row + 1).ToString() + " / " + (object) this.Parent.InningStatistics[this.iIdx].CountWickets(this.start + row + 1);
              int columnX = OpenGL.INNER_WIDTH / 2 - totalWidth / 2;
              OpenGL.SetColour(Color.White, false);
              Theme.DefaultFont.Render((float) columnX, (float) (int) textY, overNumber, false);
              int bowlerX = columnX + (overWidth + 50);
              Theme.DefaultFont.Render((float) bowlerX, (float) (int) textY, bowlerName, false);
              int ballX = bowlerX + (bowlerWidth + 50);
              int ballsDrawn = 0;
              for (int ballIndex = 0; ballIndex < this.Parent.InningStatistics[this.iIdx].Over[this.start + row].Ball.Count; ++ballIndex)
              {
                string ball = this.Parent.InningStatistics[this.iIdx].Over[this.start + row].Ball[ballIndex].ToString();
                Size ballSize = defaultFont.Measure(ball);
                if (row % 2 == 0)
                  UICore.DrawRowPrimary(ballX, (int) textY - ballSize.Height - 5 + 2, ballX + columnWidths[ballIndex], (int) textY + 5 - 2);
                else
                  UICore.DrawRowAlternate(ballX, (int) textY - ballSize.Height - 5 + 2, ballX + columnWidths[ballIndex], (int) textY + 5 - 2);
                int textX = ballX + columnWidths[ballIndex] / 2 - ballSize.Width / 2;
                // The order of the tests matters: a ball starting with 4 or 6 is red before the
                // other tests, and NB or WD is green before the W test that WD would also match.
                // Any remaining W or -5 is yellow.
                if (ball[0] == '4')
                {
                  OpenGL.SetColour(Color.Red, false);
                  Theme.DefaultFont.Render((float) textX, (float) (int) textY, ball, false);
                }
                else if (ball[0] == '6')
                {
                  OpenGL.SetColour(Color.Red, false);
                  Theme.DefaultFont.Render((float) textX, (float) (int) textY, ball, false);
                }
                else if (ball.IndexOf("NB") != -1 || ball.IndexOf("WD") != -1)
                {
                  OpenGL.SetColour(Color.Green, false);
                  Theme.DefaultFont.Render((float) textX, (float) (int) textY, ball, false);
                }
                else if (ball.IndexOf("W") != -1 || ball.IndexOf("-5") != -1)
                {
                  OpenGL.SetColour(Color.Yellow, false);
                  Theme.DefaultFont.Render((float) textX, (float) (int) textY, ball, false);
                }
                else
                {
                  OpenGL.SetColour(Color.White, false);
                  Theme.DefaultFont.Render((float) textX, (float) (int) textY, ball, false);
                }
                ballX += columnWidths[ballIndex] + 5;
                ballsDrawn += columnWidths[ballIndex] + 5;
              }
              // Adding the unused part of ballsWidth keeps the score column aligned when this over
              // has fewer balls than the widest one.
              int scoreX = ballX + (ballsWidth - ballsDrawn) + 50;
              OpenGL.SetColour(Color.White, false);
              Theme.DefaultFont.Render((float) scoreX, (float) (int) textY, overScore, false);
              rowY = rowY + rowHeight + 20f;
            }
          }
        }
        else
          UICore.ShowMessage("No overs have been completed yet.", Color.White, false, false, false);
        if (this.Parent.InningStatistics[this.iIdx].CurrentOver.Ball.Count > 0)
          this.Parent.InningStatistics[this.iIdx].Over.Remove(this.Parent.InningStatistics[this.iIdx].CurrentOver);
        // The bar is created after the unfinished over has been removed, so its range counts
        // completed overs only, with max rows per page.
        if (this.bar == null)
          this.bar = new MenuTrackBar(OpenGL.INNER_WIDTH - 40 - 12, 90, OpenGL.INNER_WIDTH - 40 + 12, OpenGL.INNER_HEIGHT - 45, 0, this.Parent.InningStatistics[this.iIdx].Over.Count, 0, this.max);
        this.bar.Draw();
        OpenGL.SetColour(Color.White, false);
        this.RenderCursor();
        this.RenderBack(ms);
        this.ProcessFadeIn();
      }
    }
  }
}
