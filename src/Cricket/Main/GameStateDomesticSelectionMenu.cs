/*
 * Lists the domestic leagues held by DomesticManager as a scrolling page of up to ten options with
 * flags, and starts the chosen league as a tournament. CreateMenu rebuilds the options from start
 * whenever the selection or scroll position changes. ProcessInput turns clicks into scrolling,
 * selection or a start, and ProcessVisual draws the page and copies selected back into the option
 * index each frame. A league is identified by its position in the list field, held as a string in
 * selected ("-1" for none), and its option id is that position plus 10.
 */
using Cricket.Main.GameObject;
using System;
using System.Collections.Generic;
using System.Drawing;
using Utility.Graphics;
using Utility.Input;
using Cricket.Main.UI;

namespace Cricket.Main
{
  [Serializable]
  public class GameStateDomesticSelectionMenu : GameStateMenu
  {
    private Dictionary<string, string> files;
    /// <summary>
    /// Index of the first league shown; the scroll buttons keep it between 0 and the league count
    /// minus ten.
    /// </summary>
    private int start;
    private MenuTrackBar bar;
    private string selected = "-1";
    /// <summary>
    /// League keys in display order, rebuilt by every CreateMenu call; selected and the option ids
    /// both refer to positions in it.
    /// </summary>
    private List<string> list;

    public GameStateDomesticSelectionMenu()
    {
      this.enterAnimate = false;
      this.CreateMenu(false);
    }

    public override void CreateMenu(bool onlyList = false)
    {
      this._option = new List<MenuOption>();
      this._list = new List<MenuList>();
      list = new List<string>();
      foreach (string key in DomesticManager.Instance.DomesticList.Keys)
        list.Add(key);
      // The alphabetical sort gives the swap pass below its starting order.
      list.Sort();
      // Swap pass: each later league whose Location compares greater than the one at index1 is
      // swapped into index1, so locations end up in descending order.
      for (int index1 = 0; index1 < list.Count; ++index1)
      {
        for (int index2 = index1 + 1; index2 < list.Count; ++index2)
        {
          if (DomesticManager.Instance.DomesticList[list[index2]].Location.CompareTo(DomesticManager.Instance.DomesticList[list[index1]].Location) > 0)
          {
            string swap = list[index2];
            list[index2] = list[index1];
            list[index1] = swap;
          }
        }
      }
      int position = 0;
      int row = 0;
      global::Resources.Fonts.Font defaultFont = Theme.DefaultFont;
      int visibleRows = 10;
      // The loop runs over the league count, so position always equals index, the league's place
      // in list.
      for (int index = 0; index < DomesticManager.Instance.DomesticList.Count; ++index)
      {
        // Only ten rows, starting at start, get an option; row counts the rows shown so each one
        // stacks a button height plus 5 below the last.
        if (position >= this.start && position < this.start + visibleRows)
        {
          string leagueName = list[index];
          Size size = defaultFont.Measure(leagueName);
          // Example: with start 3, the league at position 3 gets row 0 at y 60 and id 13, and
          // position 4 gets row 1, one button height plus 5 lower.
          MenuOption menuOption = new MenuOption(60, 60 + row * (UICore.BUTTON_HEIGHT + 5), OpenGL.INNER_WIDTH - 60, 60 + row * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, leagueName, 10 + position, false)
          {
            Center = false,
            iconSprite = "flags",
            iconSheet = "flags",
            iconAnimation = DomesticManager.Instance.DomesticList[leagueName].Location.ToUpper()
          };
          this._option.Add(menuOption);
          ++row;
        }
        ++position;
      }
    }

    private void Play()
    {
      this.ModalRenderFadeOut((Action) (() =>
      {
        // The domestic data is reloaded before the league is looked up by its name from list.
        DomesticManager.Instance.Load(Game.APPFOLDER + Game.DomesticBDB);
        // selected holds the league's position in the sorted list; the list gives its name.
        Domestic domestic = DomesticManager.Instance.DomesticList[this.list[int.Parse(this.selected)]];
        this.Parent.InningNumber = 0;
        this.Parent.Mode = domestic.Type;
        this.Parent.TournamentTeams = domestic.Teams.Count;
        this.Parent.TournamentLocation = domestic.Location.ToUpper();
        this.Parent.TournamentName = "";
        this.Parent.DomesticLeague = this.list[int.Parse(this.selected)];
        // The pool count is the number of entries under the first stage named in StageSequence.
        this.Parent.TournamentPools = domestic.Games[domestic.StageSequence[0]].Keys.Count;
        this.Parent.ClearTeam();
        this.Parent.IsCustom = false;
        // Every team in the league starts with an empty squad before fixtures are generated.
        foreach (string team in domestic.Teams)
          TeamManager.Instance.TeamList[team].Squad = new List<string>();
        this.Parent.GenerateDomesticFixtures();
        this.Parent.AddState((GameState) new GameStateTournamentControlSelection(), false);
      }), null, false);
    }

    public override void ProcessInput(float ms)
    {
      // Hover tracking runs only while no error is shown; with an error, a click only clears it,
      // as the last branch does.
      if (this.error == 0)
      {
        this.UpdateOptionIndex((Action<int>) null);
        this.UpdateListIndex(this.start);
      }
      this.ProcessESC(true, (Action) null, (Action) null);
      if (global::Utility.Input.SDL.LeftButton && this._listIndex != -1 && this.error == 0)
      {
        global::Utility.Input.SDL.Clear(false, 300);
        string rowText = this._list[this._listIndex - this.start].Text;
        this._list[this._listIndex - this.start].Selected = !this._list[this._listIndex - this.start].Selected;
        if (this._list[this._listIndex - this.start].Selected)
          this.selected = rowText;
        else
          this.selected = "-1";
        this.CreateMenu(false);
      }
      else if (global::Utility.Input.SDL.LeftButton && this._index != -1 && this.error == 0)
      {
        global::Utility.Input.SDL.Clear(false, 300);
        // Fixed option ids: 0 and 1 scroll by one row, 2 starts the selected league and 3 returns
        // to the mode menu; league options use ids from 10 up.
        switch (this._index)
        {
          case 0:
            if (this.start <= 0)
              break;
            --this.start;
            this.bar.SetValue(this.start);
            this.CreateMenu(false);
            break;
          case 1:
            int visibleRows = 10;
            // Scrolling stops once the last league is on screen: with 14 leagues, start can rise
            // no higher than 4.
            if (this.start + visibleRows >= DomesticManager.Instance.DomesticList.Count)
              break;
            ++this.start;
            this.bar.SetValue(this.start);
            this.CreateMenu(false);
            break;
          case 2:
            this.Play();
            return;
          case 3:
            this.ModalRenderFadeOut((Action) (() =>
            {
              this.Parent.RemoveState();
              this.Parent.AddState((GameState) new GameStateModeMenu(), false);
            }), null, false);
            return;
        }
      }
      else if (global::Utility.Input.SDL.LeftButton && this.error != 0)
      {
        global::Utility.Input.SDL.Clear(false, 300);
        this.error = 0;
      }
      // This tail is not gated on a click. Any league id in _index (10 and up) is turned back into
      // a position, and if it matches selected the league starts, so choosing the same league
      // twice plays it.
      if (this._index <= 9)
        return;
      // Example: id 13 gives "3", the fourth league in list.
      string optionId = (this._index - 10).ToString();
      if (optionId == this.selected)
        this.Play();
      this.selected = optionId;
      this.CreateMenu(false);
    }

    public override void ProcessVisual(float ms, float ms2)
    {
      if (this.IsStateInvalid())
      {
        this.Parent.SkipRender();
      }
      else
      {
        if (this.IsChildInstance())
          return;
        // While PeekIntoState is a different state type, only a progress screen is drawn.
        if (this.Parent.State.Count > 0 && this.Parent.PeekIntoState.GetType() != typeof (GameStateDomesticSelectionMenu))
          UICore.ShowProgress(0, 1, "Doing some plumbing", (this.Parent.Index == -1 || this.Parent.Child.Count > 0) && !this.Parent.QuickSim, false, false, true);
        else {
            BackgroundManager.Instance.Draw(this, true);
            // PLAY is enabled only once a league is selected.
            UIHeaderManager.Instance.ShowHeader("SELECT DOMESTIC LEAGUE", true, "BACK", true, (Action)(() => this.ForceESC((Action)null)), "PLAY", this.selected != "-1", (Action)(() => this.Play()), GameState.AnimatingOut);
            UICore.DrawWindow(20f, 50f, (float)(OpenGL.INNER_WIDTH - 20), (float)(OpenGL.INNER_HEIGHT - 45), null);
            if (this.selected != null)
            {
                // Maps the selection back to its option id so the cursor stays on it: "-1" stays
                // -1, and "3" becomes 13.
                this._index = int.Parse(this.selected);
                if (this._index > -1)
                    this._index += 10;
            }
            this.RenderBase(ms);
            this.ShowBackButton();
            this.RenderCursor();
            this.RenderBack(ms);
            this.ProcessFadeIn();
        }
      }
    }
  }
}
