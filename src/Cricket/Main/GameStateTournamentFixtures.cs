/*
 * Lists the fixtures of one tournament pool as read-only menu rows, with a pool switcher when the
 * pool stage has more than one pool. CreateMenu rebuilds the rows from Parent's fixture lists
 * whenever the pool or the first shown fixture (start) changes. ProcessInput maps clicks on option
 * indices to those changes, then calls CreateMenu again. In career mode each unplayed fixture gets
 * a projected date, found by walking the fixtures in order from the career calendar date; outside
 * career mode unplayed games read TBA. ProcessVisual draws only while this state is on top of the
 * state stack.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using Utility.Graphics;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Input;
using Cricket.Resources.Strings;

namespace Cricket.Main
{
  [Serializable]
  public class GameStateTournamentFixtures : GameStateMenu
  {
    /// <summary>
    /// Index of the pool shown. CreateMenu replaces it with Parent.FindFirstPool() when its pool
    /// name has no entry in Parent.TeamList.
    /// </summary>
    private int pool;
    /// <summary>
    /// Index of the first fixture listed. ProcessInput moves it one step at a time and keeps it
    /// between 0 and the fixture count minus Max.
    /// </summary>
    private int start = 0;
    private MenuTrackBar bar;

    /// <summary>
    /// Leaves pool at 0, so pool 0 is shown unless CreateMenu or the first ProcessInput falls back
    /// to another pool.
    /// </summary>
    public GameStateTournamentFixtures()
      : base()
    {
      this.shouldAnimate = false;
      this.enterAnimate = false;
      this.firstRun = true;
      error = -1;
      start = 0;
    }

    /// <summary>
    /// Opens on the given pool index. CreateMenu still falls back to the first pool if that pool's
    /// name has no team list.
    /// </summary>
    public GameStateTournamentFixtures(int _pool)
      : base()
    {
      this.shouldAnimate = false;
      this.enterAnimate = false;
      this.firstRun = true;
      error = -1;
      pool = _pool;
      start = 0;
    }

    /// <summary>
    /// Rows per page, used only as the scroll bound in ProcessInput. CreateMenu still adds a row
    /// for every fixture from start to the end of the list.
    /// </summary>
    public int Max { get { return 10; } }

    public override void CreateMenu(bool onlyList = false)
    {
      _option = new List<MenuOption>();
      int height = 60;

      string pName = Parent.GetPoolName(pool);
      if (!Parent.TeamList.ContainsKey(pName))
      {
        pool = Parent.FindFirstPool();
        pName = Parent.GetPoolName(pool);
      }

      // The pool switcher takes option indices 0 and 1, which ProcessInput reads as previous and
      // next pool; each side is enabled only while a pool lies in that direction.
      if (Parent.IsTournament && Parent.TournamentStage == GameInstance.TournamentStages.Pool && Parent.TournamentPools > 1)
      {
        AddMultioptionButton(60, 60, OpenGL.INNER_WIDTH - 60, 60 + UICore.BUTTON_HEIGHT, 0, pool > 0, 1, pool < Parent.TournamentPools - 1, "POOL " + pName, null, null, 9999);
        height += UICore.BUTTON_HEIGHT + 5;
      }

      if (!Parent.IsTournamentDone)
      {
        DateTime time = DateTime.Now;

        int gameInDay = 0;
        if(Parent.IsCareer)
        {
          time = new DateTime(Parent.calendarYear, Parent.calendarMonth, Parent.calendarDay);
          for (int i = 0; i < start; i++)
          {
            // As in the listing below, every fixture counts toward the day, but only the ones
            // after the next game move the date on.
            ++gameInDay;
            if (i <= Parent.TournamentGameNumber[pName])
              continue;
            // A day holds one fixture, or two when this fixture shares no team with either of the
            // two fixtures before it; fixtures 0 and 1 always keep the limit at one.
            int numberTournamentGamesPerDay = 1;
            if(i > numberTournamentGamesPerDay)
            {
              bool twoBack = false;
              for (int j = 1; j <= 2; j++)
              {
                var f1 = Parent.TournamentFixtures[pName][i - j].Team1;
                var f2 = Parent.TournamentFixtures[pName][i - j].Team2;
                var t1 = Parent.TournamentFixtures[pName][i].Team1;
                var t2 = Parent.TournamentFixtures[pName][i].Team2;
                if(f1 == t1 || f1 == t2 || f2 == t1 || f2 == t2)
                {
                  twoBack = true;
                  break;
                }
              }
              if (!twoBack)
                ++numberTournamentGamesPerDay;
            }
            // Once the day's count passes its limit, the date moves on three days when the day of
            // the month is a multiple of 6 and two days otherwise, in both MaximumOvers branches.
            // For example, the 12th goes to the 15th and the 13th also goes to the 15th.
            if (gameInDay > numberTournamentGamesPerDay)
            {
              if(Parent.MaximumOvers < 21)
              {
                if (time.Day % 6 == 0)
                  time = time.AddDays(3);
                else
                  time = time.AddDays(2);
              }
              else if(time.Day % 6 == 0)
                time = time.AddDays(3);
              else
                time = time.AddDays(2);
              gameInDay = 0;
            }
          }
        }

        int opt = 0;
        // Fixtures are listed from start onward, and the projected dates follow on from the skipped games.
        for (int i = start; i < Parent.TournamentFixtures[pName].Count; i++)
        {
          string desc = Parent.TournamentFixtures[pName][i].Team1 + " vs " + Parent.TournamentFixtures[pName][i].Team2 + " at " + Parent.TournamentFixtures[pName][i].Venue;
          // A fixture with an empty side is a bye and shows only the team that has one.
          if(Parent.TournamentFixtures[pName][i].Team1.Length == 0)
            desc = Parent.TournamentFixtures[pName][i].Team2 +" : BYE";
          else if (Parent.TournamentFixtures[pName][i].Team2.Length == 0)
            desc = Parent.TournamentFixtures[pName][i].Team1 + " : BYE";

          string mini = "";
          Color col = Color.White;
          if (Parent.IsCareer)
          {
            ++gameInDay;
            // Played fixtures, those before TournamentGameNumber, show their result in gold with
            // the venue cut off.
            if (i < Parent.TournamentGameNumber[pName])
            {
              if (string.IsNullOrEmpty(Parent.TournamentFixtures[pName][i].result))
                mini = "FIN";
              else
              {
                // The result needs a ':' and, after it, a space. The text between the first and
                // second ':' loses its first word, which Winner replaces, so "R: AUS won by 5
                // runs" with Winner "AUS" gives "AUS won by 5 runs".
                string data = Parent.TournamentFixtures[pName][i].result.Split(':')[1].Trim();
                mini = Parent.TournamentFixtures[pName][i].Winner + data.Substring(data.IndexOf(" "));
              }
              if (desc.IndexOf(" at ") != -1)
                desc = desc.Substring(0, desc.IndexOf(" at ")).Trim();
              col = Color.Gold;
            }
            else if (i == Parent.TournamentGameNumber[pName])
            {
              mini = "NEXT";
            }
            else
            {
              // The date shown is the one before this fixture's own advance, so fixtures that
              // share a day show the same date.
              mini = Strings.Pad(time.Day, 2, '0') + "-" + Strings.Pad(time.Month, 2, '0');

              // This is the same day-limit rule as the replay loop above, so the listing carries
              // on that loop's gameInDay count and date.
              int numberTournamentGamesPerDay = 1;
              if (i > numberTournamentGamesPerDay)
              {
                bool twoBack = false;
                for (int j = 1; j <= 2; j++)
                {
                  var f1 = Parent.TournamentFixtures[pName][i - j].Team1;
                  var f2 = Parent.TournamentFixtures[pName][i - j].Team2;
                  var t1 = Parent.TournamentFixtures[pName][i].Team1;
                  var t2 = Parent.TournamentFixtures[pName][i].Team2;
                  if (f1 == t1 || f1 == t2 || f2 == t1 || f2 == t2)
                  {
                    twoBack = true;
                    break;
                  }
                }
                if (!twoBack)
                  ++numberTournamentGamesPerDay;
              }
              if (gameInDay > numberTournamentGamesPerDay)
              {
                if (Parent.MaximumOvers < 21)
                {
                  if (time.Day % 6 == 0)
                    time = time.AddDays(3);
                  else
                    time = time.AddDays(2);
                }
                else if (time.Day % 6 == 0)
                  time = time.AddDays(3);
                else
                  time = time.AddDays(2);
                gameInDay = 0;
              }
            }
          }
          else
          {
            // Outside career mode, played status is judged against gameNumber, and the raw text
            // between the first and second ':' of the result is shown.
            if (i < Parent.gameNumber[pName])
            {
              mini = string.IsNullOrEmpty(Parent.TournamentFixtures[pName][i].result) ? "FIN" : Parent.TournamentFixtures[pName][i].result.Split(':')[1];
              col = Color.Gold;
              if (desc.IndexOf(" at ") != -1)
                desc = desc.Substring(0, desc.IndexOf(" at ")).Trim();
            }
            else
              mini = "TBA";
          }

          // A non-empty status goes before the description with a "||" separator. Rows alternate
          // white and gray backgrounds by their position in the list, not by fixture index.
          _option.Add(new MenuOption(60, height, OpenGL.INNER_WIDTH - 60, height + UICore.BUTTON_HEIGHT, (mini.Length > 0 ? mini + "||" : "") + desc, -1, true)
          {
            forceFont = Theme.DefaultFont75,
            forceNoHighlight = true,
            overrideBackground = (opt % 2 == 0) ? Color.White : Color.Gray,
            overrideColor = col,
            Center = false,
          });
          height += UICore.BUTTON_HEIGHT + 5;
          ++opt;
        }
      }
    }

    public override void ProcessInput(float ms)
    {
      // On the first pass the pool is reset to the first valid one only when it has no team list.
      if (firstRun)
      {
        firstRun = false;
        if (!Parent.TeamList.ContainsKey(Parent.GetPoolName(pool)))
          pool = Parent.FindFirstPool();
        CreateMenu();
      }

      // While an error is set, input is swallowed until a click or key press clears it.
      if (error != -1)
      {
        if (SDL.MouseClicked || SDL.KeyPressed)
          error = -1;
        return;
      }

      UpdateOptionIndex(null);

      ProcessESC(true);

      if (SDL.LeftButton)
      {
        switch (_index)
        {
          case 0:
            if (pool > 0)
            {
              pool = Parent.FindPool(pool, -1);
            }
            // Switching pool drops the track bar before the menu is rebuilt for the new pool.
            bar = null;
            CreateMenu();
            break;
          case 1:
            if (pool < Parent.TournamentPools - 1)
            {
              pool = Parent.FindPool(pool, 1);
            }
            bar = null;
            CreateMenu();
            break;
          case 3:
            if (start > 0)
              start--;
            bar.SetValue(start);
            CreateMenu();
            break;
          case 4:
            string pName = Parent.GetPoolName(pool);
            int my = OpenGL.INNER_HEIGHT - 75 - 35;
            int mx = 125;
            int mw = Max;
            // Scrolling stops when exactly Max fixtures remain from start onward; with 14
            // fixtures, start can reach 4.
            if (start < Parent.TournamentFixtures[pName].Count - Max)
              start++;
            bar.SetValue(start);
            CreateMenu();
            break;
          case 5:
            // Closing removes this state and marks the view beneath it as faded; the state left on
            // top is expected to be a GameStateTournamentView.
            _ProcessESC(false, null, delegate ()
            {
              Parent.RemoveState();
              (Parent.PeekIntoState as GameStateTournamentView).faded = true;
            });
            break;
        }
      }
    }

    public override void ProcessVisual(float ms, float ms2)
    {
      if (IsStateInvalid())
      {
        Parent.SkipRender();
        return;
      }

      // Problem with adding more states and when quickly moving between them, chances are that
      // the new state has been removed and ProcessVisual is called for that Type and causes problems.
      if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateTournamentFixtures))
      {
        UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0);
        return;
      }

      BackgroundManager.Instance.Draw(this);

      UIHeaderManager.Instance.ShowHeader("FIXTURES", true, "Back", true, delegate () { ForceESC(); }, null, false, null, AnimatingOut);

      RenderBase(ms);

      ShowBackButton();
      RenderCursor();
      RenderBack(ms);

      ProcessFadeIn();
    }
  }
}
