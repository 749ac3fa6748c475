/*
 * Collects the settings for a custom tournament or series in fields and hands them to Parent when
 * play starts. CreateMenu lays out one multi-option button per setting, each with a down id and an
 * up id. ProcessInput maps a clicked id to a change in one field, corrects dependent fields such
 * as pools and carry, then rebuilds the menu. Tournament mode adds rows for pools, carry per pool,
 * knock-out stage and finals games; series mode leaves them out. Play copies the fields into
 * Parent and replaces this state with team selection, and CanPlay together with the pool split
 * gates the header's play button.
 */
using System.Collections.Generic;
using System;
using Utility.Graphics;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Input;
using CricketHeroesAndroid;

namespace Cricket.Main
{
  [Serializable]
  public class GameStateTournamentMenu : GameStateMenu
  {
    private List<MenuSlider> slider;

    /// <summary>
    /// Tests value against 2^0 through 2^15, so only powers of two from 1 to 32768 pass; 0 and
    /// negatives fail, 6 fails, and 8 matches at i = 3.
    /// </summary>
    public bool IsPower2(int value)
    {
      for (int i = 0; i < 16; i++)
      {
        int pow2 = (int)Math.Pow(2, i);
        if (pow2 == value)
          return true;
      }
      return false;
    }

    private GameInstance.GameMode mode;
    /// <summary>
    /// Number of teams, between 2 and the size of TeamManager's team list as ProcessInput moves it.
    /// </summary>
    private int teams;
    /// <summary>
    /// Games per pairing; Play doubles it when home and away is on.
    /// </summary>
    private int games = 1;
    /// <summary>
    /// Finals games, stepped by two so it stays odd: 1, 3, 5, 7 or 9.
    /// </summary>
    private int bestOf = 1;
    /// <summary>
    /// Number of pools. The input handlers try to keep it a divisor of teams, and the play button
    /// is enabled only when it is one.
    /// </summary>
    private int pools;
    /// <summary>
    /// Holds a placeholder until the first ProcessInput replaces it with the first international
    /// team key.
    /// </summary>
    private string location = TeamManager.Instance.GetTeamAt(0);
    private bool homeAway = true;
    /// <summary>
    /// Index into stages; it starts at 1, "KNOCK OUT".
    /// </summary>
    private int knockOut = 1;
    /// <summary>
    /// Teams carried on from each pool, kept between 1 and teams / pools - 1.
    /// </summary>
    private int carry = 1;
    /// <summary>
    /// Squad size, toggled between 15 and 20, or forced to 8 in HongKongSixes and Beach modes.
    /// </summary>
    private int squad = 15;

    private List<string> locations = new List<string>();
    private string[] stages = { "ROUND-ROBIN", "KNOCK OUT", "SUPER 6'S", "ELIMINATOR" };

    public GameStateTournamentMenu()
      : base()
    {
      this.enterAnimate = false;
      mode = GameInstance.GameMode.OneDay;
      // Starts with six teams, or fewer when TeamManager holds fewer.
      teams = Math.Min(6, TeamManager.Instance.TeamList.Count);
      pools = 1;
      firstRun = true;
    }

    public override void CreateMenu(bool onlyList = false)
    {
      _option = new List<MenuOption>();
      slider = new List<MenuSlider>();

      if (Parent.IsTournament)
      {
        int height = 60;
        string vs = GameInstance.GAME_MODE_ID[(int)mode];
        // Each button's two ids are the ProcessInput cases that move the setting down and up, and
        // the flags after them enable each side.
        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 7, (int)mode > 0, 8, (int)mode < GameInstance.VALID_MODE_ID.Length - 1, "FORMAT", vs, null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 10, true, 11, true, "LOCATION", TeamManager.Instance.TeamList[location].Animation.ToUpper(), null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 3, teams > 3, 4, teams < 16, "TEAMS", "" + teams, null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 100, squad == 20, 101, squad < 20, "SQUAD SIZE", "" + squad, null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 5, (pools > 1), 6, (pools < teams / 2), "POOLS", "" + pools, null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 12, (games > 1), 13, (games < Math.Max(10, teams)), "GAMES", "" + games, null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 21, homeAway, 22, !homeAway, "HOME/AWAY", (homeAway ? "YES" : "NO"), null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        // Carry is shown against its maximum; with 8 teams in 2 pools the maximum is 8 / 2 - 1 =
        // 3.
        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 51, (carry > 1), 52, (carry < teams / pools - 1), "CARRY/POOL", "" + carry + "/" + (teams / pools - 1), null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 24, knockOut != 0, 25, (knockOut < stages.Length - 1), "KNOCK OUT", stages[knockOut], null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 31, bestOf > 1, 32, bestOf < 8, "FINALS GAMES", "" + bestOf, null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
      }
      else
      {
        int height = 60;
        string vs = GameInstance.GAME_MODE_ID[(int)mode];
        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 7, (int)mode > 0, 8, (int)mode < GameInstance.VALID_MODE_ID.Length - 1, "FORMAT", vs, null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 10, true, 11, true, "LOCATION", TeamManager.Instance.TeamList[location].Animation.ToUpper(), null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 3, teams > 3, 4, teams < 16, "TEAMS", "" + teams, null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 100, squad == 20, 101, squad < 20, "SQUAD SIZE", "" + squad, null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        // Series mode caps games at 10, while the tournament row allows up to the larger of 10 and
        // teams.
        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 12, (games > 1), 13, (games < 10), "GAMES", "" + games, null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

        AddMultioptionButton(35, height, OpenGL.INNER_WIDTH - 35, height + UICore.BUTTON_HEIGHT, 21, homeAway, 22, !homeAway, "HOME/AWAY", (homeAway ? "YES" : "NO"), null, 9000);
        height += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
      }
    }

    public override void ProcessInput(float ms)
    {
      if (firstRun)
      {
        firstRun = false;
        // Only international teams can be chosen as the location, and location takes the first of
        // them, so at least one must exist.
        foreach (string key in TeamManager.Instance.TeamList.Keys)
          if (TeamManager.Instance.TeamList[key].Type == Team.TeamType.International)
            locations.Add(key);

        location = locations[0];

        CreateMenu();
      }

      //search valid index.
      _index = -1;
      for (int i = 0; i < _option.Count; i++)
      {
        if (_option[i].MouseOver(SDL.MouseX, SDL.MouseY))
        {
          _index = _option[i].Index;
          break;
        }
      }

      ProcessESC(true);

      // A click acts only when the mouse is over an option, since _index stays -1 otherwise.
      if (SDL.LeftButton && _index != -1)
      {
        SDL.Clear(false, 300);
        switch (_index)
        {
          case 1:
            {
              // Backs out to the mode menu, replacing this state.
              Parent.RemoveState();
              Parent.AddState(new GameStateModeMenu());
              break;
            }
          case 3://teams--
            {
              if (teams > 2)
                teams--;
              // Dropping a team cuts pools until it divides teams and is even, or reaches 1. For
              // example, 7 teams in 4 pools fall through 3 and 2 to 1 pool, and carry is reset to
              // its maximum, 7 / 1 - 1 = 6.
              while (pools > 1 && ((teams % pools != 0) || (pools % 2 != 0)))
                pools--;
              carry = teams / pools - 1;
              CreateMenu();
              break;
            }
          case 5://pools--
            {
              // In a series these ids change games instead. In a tournament, pools keeps stepping
              // down until it divides teams, so 12 teams in 6 pools go to 4.
              if (Parent.IsTournament)
              {
                if (pools > 1)
                  pools--;
                while (pools > 1 && teams % pools != 0)
                  pools--;
              }
              else if (games > 1) games--;
              CreateMenu();
              break;
            }
          case 12:
            {
              if (games > 1) games--;
              CreateMenu();
              break;
            }
          case 13:
            {
              if (games < Math.Max(10, teams)) games++;
              CreateMenu();
              break;
            }
          case 6://pools++
            {
              if (Parent.IsTournament)
              {
                // Pools moves to the next divisor of teams below teams - 1, or falls back to pold.
                // With 8 teams, 2 pools go to 4, and 4 stays 4 because 5 to 7 do not divide 8;
                // carry is then reset to its maximum.
                int pold = pools;
                if (pools < teams - 1)
                  pools++;
                while (pools < teams && pools < teams - 1 && teams % pools != 0)
                  pools++;
                if (teams % pools != 0 || pools >= teams)
                  pools = pold;
              }
              else if (games < 10) games++;
              carry = teams / pools - 1;
              CreateMenu();
              break;
            }
          case 7:
            {// (mode--)
              // Stepping down skips ids flagged false in VALID_MODE_ID, and from the first mode it
              // wraps to the last GameMode value.
              if ((int)mode > 0)
              {
                mode--;
                while (!GameInstance.VALID_MODE_ID[(int)mode])
                  mode--;
              }
              else
                mode = (GameInstance.GameMode)(Enum.GetValues(typeof(GameInstance.GameMode)).Length - 1);

              // These two modes force a squad of 8.
              if (mode == GameInstance.GameMode.HongKongSixes || mode == GameInstance.GameMode.Beach)
                squad = 8;

              carry = teams / pools - 1;
              CreateMenu();
              break;
            }
          case 21://homeAway
            {
              homeAway = !homeAway;
              CreateMenu();
              break;
            }
          case 22://homeAway
            {
              homeAway = !homeAway;
              CreateMenu();
              break;
            }
          case 51:
            {// (carry--)
              if (carry > 1)
                carry--;
              CreateMenu();
              break;
            }
          case 24:
            {// knockOut--
              if (knockOut > 0)
                knockOut--;
              CreateMenu();
              break;
            }
          case 25:
            {// knockOut++
              if (knockOut < stages.Length - 1)
                knockOut++;
              CreateMenu();
              break;
            }
          case 31:
            {// finals--
              // bestOf moves by two, so 3 goes to 1 and 7 goes to 9, and it stays odd from its
              // start at 1.
              if (bestOf > 1)
                bestOf -= 2;
              CreateMenu();
              break;
            }
          case 32:
            {// finals++
              if (bestOf < 9)
                bestOf += 2;
              CreateMenu();
              break;
            }
          case 8: //(mode++)
            {
              // Stepping up skips invalid ids while a further id exists, and past the last
              // GameMode value it wraps to Slog.
              if ((int)mode < Enum.GetValues(typeof(GameInstance.GameMode)).Length - 1)
              {
                mode++;
                while ((int)mode + 1 < GameInstance.VALID_MODE_ID.Length && !GameInstance.VALID_MODE_ID[(int)mode])
                  mode++;
              }
              else
                mode = GameInstance.GameMode.Slog;

              if (mode == GameInstance.GameMode.HongKongSixes || mode == GameInstance.GameMode.Beach)
                squad = 8;

              CreateMenu();
              break;
            }
          case 10:
            {
              // Locations cycle: the entry before the current one is taken, or the last entry when
              // the current one is first.
              for (int i = 0; i < locations.Count; i++)
              {
                if (locations[i] == location && i > 0)
                {
                  location = locations[i - 1];
                  break;
                }
                else if (locations[i] == location)
                {
                  location = locations[locations.Count - 1];
                  break;
                }
              }
              CreateMenu();
              break;
            }
          case 11:
            {
              // The entry after the current one is taken, or the first entry when the current one
              // is last.
              for (int i = 0; i < locations.Count; i++)
              {
                if (locations[i] == location && i < locations.Count - 1)
                {
                  location = locations[i + 1];
                  break;
                }
                else if (locations[i] == location)
                {
                  location = locations[0];
                  break;
                }
              }
              CreateMenu();
              break;
            }
          case 52:
            {
              // Carry can rise only to teams / pools - 1, the number of other teams in a pool.
              if (carry < teams / pools - 1)
                carry++;
              CreateMenu();
              break;
            }
          case 101://increase squad size
            {
              if (mode == GameInstance.GameMode.HongKongSixes || mode == GameInstance.GameMode.Beach)
                squad = 8;
              else
              {
                // Both squad ids toggle between 15 and 20, so either direction gives the other
                // size.
                if (squad == 20)
                  squad = 15;
                else
                  squad = 20;
              }
              CreateMenu();
              break;
            }
          case 100://decrease squad size
            {
              if (mode == GameInstance.GameMode.HongKongSixes || mode == GameInstance.GameMode.Beach)
                squad = 8;
              else
              {
                if (squad == 15)
                  squad = 20;
                else
                  squad = 15;
              }
              CreateMenu();
              break;
            }
          case 4://teams++
            {
              if (teams < TeamManager.Instance.TeamList.Count)
                teams++;
              // Adding a team cuts pools until it divides teams, with no even rule here; 6 teams
              // in 3 pools become 7 teams in 1 pool, with carry 6.
              while (pools > 1 && ((teams % pools != 0)))
                pools--;
              carry = teams / pools - 1;
              CreateMenu();
              break;
            }
          case 2:
            {
              Play();
              break;
            }
        }
      }
    }

    public void Play()
    {
      // Reports the chosen mode in an event named for tournament or series before Parent's mode is
      // reset.
      MainActivity.EmitEvent("mode_CUSTOM_" + (Parent.IsTournament ? "TOURNAMENT" : "SERIES"), new Dictionary<string, string>
      {
        {"mode", mode.ToString()},
      });
      Parent.ResetMode();
      Parent.Mode = mode;
      Parent.DomesticLeague = "";
      Parent.TournamentName = "CUSTOM - " + GameInstance.GAME_MODE_ID[(int)mode];
      Parent.TournamentPools = pools;
      Parent.TournamentTeams = teams;
      // Home and away doubles the games, so 3 games become 6 series games.
      Parent.SeriesGames = games * (homeAway ? 2 : 1);
      Parent.KnockoutStage = knockOut;
      Parent.SquadSize = squad;
      // A series gets -1 as TournamentTop, since it has no pools to carry teams from.
      Parent.TournamentTop = Parent.IsTournament ? carry : -1;
      Parent.BestOf = bestOf;
      Parent.TournamentLocation = TeamManager.Instance.TeamList[location].Animation.ToUpper();

      Parent.RemoveState();
      // Team selection is added for the chosen number of teams after this state is removed.
      Parent.AddState(new GameStateTournamentTeamSelection(teams), false);
    }

    public bool CanPlay
    {
      get
      {
        // Play is refused for HongKongSixes or Beach while MainActivity reports that mode as not
        // held.
        bool canPlay = true;
        if ((mode == GameInstance.GameMode.HongKongSixes && !MainActivity.Instance.HasMode(GameInstance.GameMode.HongKongSixes)) ||
          (mode == GameInstance.GameMode.Beach && !MainActivity.Instance.HasMode(GameInstance.GameMode.Beach)))
        {
          //not yet
          canPlay = false;
        }
        return canPlay;
      }
    }

    public override void ProcessVisual(float ms, float ms2)
    {
      if (IsStateInvalid())
      {
        Parent.SkipRender();
        return;
      }

      BackgroundManager.Instance.Draw(this);

      // The play button is enabled only when pools divides teams and CanPlay holds.
      UIHeaderManager.Instance.ShowHeader("CUSTOM " + (Parent.IsTournament ? "TOURNAMENT" : "SERIES"), true, "BACK", true, delegate () { ForceESC(); },
          "PLAY", teams % pools == 0 && CanPlay, delegate () { Play(); }, AnimatingOut);

      RenderBase(ms);

      RenderBack(ms);
      ShowBackButton();
      RenderCursor();
      ProcessFadeIn();
    }
  }
}
