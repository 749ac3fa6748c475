/*
 * Shows the save slots found in the write folder, and saves the current game into a slot, loads a
 * slot or the autosave, or erases a slot. CreateMenu scans the .sv files once into files (path to
 * shown text) and names (slot number to path), then builds one option per slot, plus an AUTO
 * option when loading. ProcessInput turns clicks into scrolling, selection and confirm dialogs. A
 * confirmed save or load sets a static flag and queues this state as work, and DoWork runs the job
 * and picks the game state to resume in. ProcessVisual shows progress while a flag is set.
 */
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using Resources;
using Resources.Logs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Utility;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
  [Serializable]
  public class GameStateFileMenu : GameStateMenu
  {
    /// <summary>
    /// Selected slot as a string, "-1" for none. In load mode it is the slot number plus 1, because
    /// slot ids stay at 11 and up while the offset used is 10.
    /// </summary>
    private string selected = "-1";
    /// <summary>
    /// Full path of each slot file mapped to the text shown for it; setting it to null makes
    /// CreateMenu rescan the folder.
    /// </summary>
    private Dictionary<string, string> files;
    /// <summary>
    /// Slot number, counted in the order files were added, mapped to the full path.
    /// </summary>
    private Dictionary<int, string> names;
    private int start;
    private UI.MenuTrackBar bar;
    public bool isSave;
    /// <summary>
    /// Set by the autosave paths; it makes DoWork load auto.sv instead of a slot.
    /// </summary>
    private bool loadAuto;
    /// <summary>
    /// Set when a save or load ends, whether it succeeded or failed; ProcessVisual then stops
    /// drawing this state.
    /// </summary>
    public bool Done;
    public bool Working;
    /// <summary>
    /// Saving and Loading are static and are set before the work is queued. DoWork takes the save
    /// branch when Saving is set and the load branch otherwise, and the flags are cleared when the
    /// work ends.
    /// </summary>
    public static bool Saving;
    public static bool Loading;
    public float lastMS = -1f;

    public GameStateFileMenu(bool isSave = false)
    {
      this.isSave = isSave;
      this.enterAnimate = false;
      this.selected = "-1";
      this.CreateMenu(false);
      // The tutorial hint is tied to option id 11, the first slot, and its wording follows the
      // mode.
      this.tutorialIndex = new List<int>()
      {
        11
      };
      List<string> stringList = new List<string>();
      stringList.Add("Tap on a slot to select it and tap it again to " + (isSave ? "save." : "resume."));
      this.tutorialText = stringList;
    }

    public void ProcessErase()
    {
      // Erasing runs as two loaders: the outer one shows the progress text and adds the inner one,
      // which overwrites the slot file with the single line EMPTY. Each loader variable is
      // declared first so its lambda can pass itself to RemoveLoader.
      Action loader1 = (Action) null;
        loader1 = Game.AddLoader((Action)(() =>
          {
        UICore.ShowProgress(0, 1, "Erasing game", true, false, false, true);
        Action loader = (Action) null;
        loader = Game.AddLoader((Action) (() =>
        {
          // Any failure opening or writing the file is logged, and the list is still rebuilt.
          try
          {
            StreamWriter streamWriter = new StreamWriter(this.names[int.Parse(this.selected)]);
            streamWriter.WriteLine("EMPTY");
            streamWriter.Close();
          }
          catch (Exception ex)
          {
            LogManager.Instance.AddException(ex);
          }
          // Clearing files makes the CreateMenu call rescan the folder, so the slot now reads
          // EMPTY.
          this.files = (Dictionary<string, string>) null;
          this.CreateMenu(false);
          Game.RemoveLoader(loader);
        }), false, false);
        Game.RemoveLoader(loader1);
      }), false, false);
    }

    public void ProcessNone()
    {
    }

    public override void DoWork(float ms)
    {
      // Working blocks re-entry until the current save or load clears it.
      if (this.Working)
        return;
      this.Working = true;
      if (GameStateFileMenu.Saving)
      {
        try
        {
          // The slot path comes from names keyed by selected. The callback clears the state stack
          // and picks where play resumes.
          this.Parent.SaveGame(this.names[int.Parse(this.selected)], (Action) (() =>
          {
            this.Parent.RemoveAllStates();
            global::Utility.Input.SDL.PlaySound("success", 1f, 0, -1, 1f);
            // A tournament or series with no current innings data goes back to the tournament
            // view.
            if (this.Parent.IsTournament || this.Parent.IsSeries)
            {
              if (this.Parent.InningStatistics == null || this.Parent.InningNumber < 0 || this.Parent.InningStatistics[this.Parent.InningNumber] == null)
              {
                this.Parent.AddState((GameState) new GameStateTournamentView(), false);
                return;
              }
            }
            if (this.Parent.InningStatistics != null && this.Parent.InningStatistics[this.Parent.InningNumber] != null)
            {
              string prevBowler = "";
              if (this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count > 0)
              {
                int lastOver = this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count - 1;
                if (lastOver > -1 && lastOver < this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count && this.Parent.InningStatistics[this.Parent.InningNumber].Over[lastOver] != null)
                {
                  // The last over's bowler is taken from the Intro text of its first ball, up to "
                  // to ": "Bowler to Batter" gives "Bowler".
                  if (this.Parent.InningStatistics[this.Parent.InningNumber].Over[lastOver].Ball != null && this.Parent.InningStatistics[this.Parent.InningNumber].Over[lastOver].Ball.Count > 0 && this.Parent.InningStatistics[this.Parent.InningNumber].Over[lastOver].Ball[0].Intro != null && this.Parent.InningStatistics[this.Parent.InningNumber].Over[lastOver].Ball[0].Intro.Length > 0)
                    prevBowler = this.Parent.InningStatistics[this.Parent.InningNumber].Over[lastOver].Ball[0].Intro.Remove(this.Parent.InningStatistics[this.Parent.InningNumber].Over[lastOver].Ball[0].Intro.IndexOf(" to "));
                  this.Parent.InningStatistics[this.Parent.InningNumber].prevBowler = prevBowler;
                }
              }
              // If the current bowler differs from that bowler, play resumes at delivery choice.
              // For the same bowler, delivery choice is used only if the current over has begun,
              // has fewer than 6 valid balls, and the bowler already appears in this innings'
              // figures; otherwise a bowler must be chosen.
              if (this.Parent.Bowler.Name != prevBowler)
              {
                this.Parent.AddState((GameState) new GameStateChooseDelivery(), false);
              }
              else
              {
                if (this.Parent.Bowler.Name != null && this.Parent.InningStatistics[this.Parent.InningNumber].CurrentOver != null && (this.Parent.InningStatistics[this.Parent.InningNumber].CurrentOver.Ball.Count > 0 && this.Parent.InningStatistics[this.Parent.InningNumber].CurrentOver.ValidBalls < 6) && this.Parent.InningStatistics[this.Parent.InningNumber].Bowler.ContainsKey(this.Parent.Bowler.Name))
                {
                  this.Parent.AddState((GameState) new GameStateChooseDelivery(), false);
                  return;
                }
                this.Parent.AddState((GameState) new GameStateChooseBowler(), false);
              }
            }
          }));
          // These flags are reset as soon as SaveGame returns.
          this.Done = true;
          GameStateFileMenu.Saving = false;
          this.Working = false;
        }
        catch (Exception ex)
        {
          // A failed save shows a toast and resets the same flags, so the menu responds again.
          Game.AddToast("Could not save your game.", MainActivity.Emoji("fail"), (string) null, (string) null);
          this.Done = true;
          GameStateFileMenu.Saving = false;
          this.Working = false;
        }
      }
      else
      {
        // Player descriptions are loaded first, then teams, then the game itself, each step inside
        // the previous step's callback.
        Cricket.Main.GameObject.PlayerDescriptionManager.Instance.Load(Game.APPFOLDER + Game.PlayerBDB, (Action) (() => TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB, (Action) (() =>
        {
          Stack<GameState> gameStateStack = this.Parent.State;
          this.error = 0;
          Cricket.Main.GameObject.OptionsManager.Instance.GameState = gameStateStack;
          if (this.error == 1)
            return;
          Cricket.Main.GameObject.OptionsManager.Instance.Simulate = false;
          this.Parent.NewInning();
          // In load mode slot options have ids from 11, so selected is one above the names key:
          // choosing the first slot gives "1" and names[0].
          string FileName = this.loadAuto ? Game.APPFOLDER + "auto.sv" : this.names[int.Parse(this.selected) - 1];
          Android.Content.ISharedPreferences sharedPreferences = MainActivity.Prefs;
          Android.Content.ISharedPreferencesEditor edit = sharedPreferences.Edit();
          // The chosen path is stored under last_load in the app preferences before loading
          // starts.
          edit.PutString("last_load", FileName);
          edit.Commit();
          this.Parent.LoadGame(FileName, false, GameInstance.PracticeMode.None, (Action) (()=>
          {
              GameInstance.ActiveInstance = this.Parent;
              this.Parent.RemoveAllStates();
              MainActivity.game.instance = this.Parent;
              global::Utility.Input.SDL.PlaySound("success", 1f, 0, -1, 1f);
              this.Parent.QuickSim = false;
              this.Parent.QuickSimEnd = -1f;
              this.Parent.QuickSimInn = -1;
              this.Parent.SimulateFromStart = false;
              GameStateChooseDelivery.HasSetField = false;
              this.Parent.maxLegField = 5;
              // A tournament or series that has not started an innings resumes in the tournament
              // view. That means no statistics, inning -1, or inning 0 with no overs and no balls.
              if ((this.Parent.IsTournament || this.Parent.IsSeries) && (this.Parent.InningStatistics == null || this.Parent.InningNumber == -1 || this.Parent.InningStatistics[this.Parent.InningNumber] == null || this.Parent.InningNumber == 0 && this.Parent.InningStatistics[this.Parent.InningNumber].Over.Count == 0 && this.Parent.InningStatistics[this.Parent.InningNumber].CurrentOver.Ball.Count == 0))
              {
                this.Parent.AddState((GameState) new GameStateTournamentView(), false);
              }
              else
              {
                try
                {
                  // Otherwise play resumes at delivery choice if the current over has balls, else
                  // at bowler choice. An exception here falls back to the tournament view for
                  // tournament, series or career games, and to the main menu otherwise.
                  if (this.Parent.InningStatistics[this.Parent.InningNumber].CurrentOver != null && this.Parent.InningStatistics[this.Parent.InningNumber].CurrentOver.Ball.Count > 0)
                    this.Parent.AddState((GameState) new GameStateChooseDelivery(), false);
                  else
                    this.Parent.AddState((GameState) new GameStateChooseBowler(), false);
                }
                catch (Exception ex)
                {
                  this.Parent.RemoveAllStates();
                  if (this.Parent.IsTournament || this.Parent.IsSeries || this.Parent.IsCareer)
                    this.Parent.AddState((GameState) new GameStateTournamentView(), false);
                  else
                    this.Parent.AddState((GameState) new GameStateMainMenu(), false);
                }
              }
              this.Done = true;
              GameStateFileMenu.Loading = false;
              this.Working = false;
              }), (Action) (() =>
            {
              // Failure callback: a broken-save report is uploaded, error is set to 1 so the
              // failure message can show, and the flags are cleared.
              MainActivity.Instance.UploadBrokenSave(true);
              this.error = 1;
              this.Done = true;
              GameStateFileMenu.Loading = false;
              this.Working = false;
            }));
        }), false)));
      }
    }

    public void ProcessSave()
    {
      // The flag tells DoWork which job the queued bundle is for.
      GameStateFileMenu.Saving = true;
      this.Parent.WorkerQueue.Enqueue(new GameInstance.WorkBundle((GameState) this, (Action) null, "GameStateFileMenu.Save", false));
    }

    public void ProcessLoad()
    {
      GameStateFileMenu.Loading = true;
      this.Parent.WorkerQueue.Enqueue(new GameInstance.WorkBundle((GameState) this, (Action) null, "GameStateFileMenu.Load", false));
    }

    public void ProcessLoadAutoSave()
    {
      // loadAuto is set before queueing so DoWork reads auto.sv.
      this.loadAuto = true;
      this.ProcessLoad();
    }

    public override void CreateMenu(bool onlyList = false)
    {
      this.scrollUp = 0;
      this.scrollDown = 1;
      if (!onlyList)
      {
        // A stored prevIndex is restored into _index once and then cleared.
        if (this.prevIndex != -1)
        {
          this._index = this.prevIndex;
          this.prevIndex = -1;
        }
        this._option = new List<MenuOption>();
      }
      // The folder is scanned only while files is null, that is on the first build or after an
      // erase.
      if (this.files == null)
      {
        DirectoryInfo directoryInfo = new DirectoryInfo(Game.WriteFolder);
        FileInfo[] files = directoryInfo.GetFiles();
        this.files = new Dictionary<string, string>();
        this.names = new Dictionary<int, string>();
        for (int index = 0; index < files.Length; ++index)
        {
          // Only .sv files whose full path does not contain "auto" become slots, so the autosave
          // never appears as a slot.
          if (files[index].FullName.IndexOf("auto") == -1 && files[index].Extension.CompareTo(".sv") == 0)
          {
            string fullName = files[index].FullName;
            using (StreamReader streamReader = new StreamReader(fullName))
            {
            string getLine = streamReader.ReadLine();
            if (getLine != null && getLine.IndexOf("VER") != -1)
            {
              // The version number follows VER and is scaled by 1000, so VER2.728 gives 2728.
              // Files above 2727 have one more header line before the description; a file with a
              // non-numeric version is skipped.
              float verF;
              if (!float.TryParse(getLine.Substring(3), out verF))
                continue;
              int version = (int) (verF * 1000f);
              getLine = streamReader.ReadLine();
              getLine = streamReader.ReadLine();
              getLine = streamReader.ReadLine();
              getLine = streamReader.ReadLine();
              getLine = streamReader.ReadLine();
              getLine = streamReader.ReadLine();
              if (version > 2727)
                getLine = streamReader.ReadLine();
            }
            else if (getLine != null && getLine.IndexOf("EMPTY") == -1)
              getLine = streamReader.ReadLine();
            // A file without a VER header uses its second line unless its first line says EMPTY.
            // If the chosen line is missing, the slot reads EMPTY.
            if (getLine == null)
              getLine = "EMPTY";
            // Text longer than 56 characters is cut to its first 54.
            if (getLine != null && getLine.Length > 56)
              getLine = getLine.Substring(0, 54);
            streamReader.Close();
            // Every ": " becomes ":0", so "4: 7" shows as "4:07".
            this.files.Add(fullName, getLine.Replace(": ", ":0"));
            // names receives the count before this add, so its keys run 0, 1, 2 in scan order.
            this.names.Add(this.files.Count - 1, fullName);
            }
          }
        }
      }
      this._list = new List<MenuList>();
      int slot = 0;
      int row = 0;
      // An AUTO option with id 10 takes the first row only in load mode, and only if the autosave
      // exists.
      if (!this.isSave && File.Exists(Game.WriteFolder + Game.APPFOLDER + "auto.sv"))
      {
        this._option.Add(new MenuOption(60, 60 + row * (UICore.BUTTON_HEIGHT + 5), OpenGL.INNER_WIDTH - 60, 60 + row * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, "AUTO", 10, false)
        {
          forceFont = Theme.DefaultFont
        });
        ++row;
      }
      foreach (string fileKey in this.files.Keys)
      {
        // Slot k gets id 11 + k whether or not AUTO is shown. The last argument is true only for
        // EMPTY slots in load mode.
        this._option.Add(new MenuOption(60, 60 + row * (UICore.BUTTON_HEIGHT + 5), OpenGL.INNER_WIDTH - 60, 60 + row * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, this.files[fileKey], 11 + slot, this.files[fileKey] == "EMPTY" && !this.isSave)
        {
          forceFont = Theme.DefaultFont
        });
        ++row;
        ++slot;
      }
      this._first = this.start;
    }

    public override void ProcessInput(float ms)
    {
      if (this.error == 0)
      {
        this.UpdateOptionIndex((Action<int>) null);
        this.UpdateListIndex(this.start);
        this.UpdateOptionIndexByKey();
        // Mouse movement hands control back from keyboard navigation. While keys drive the list,
        // the list index becomes the selection directly.
        if (global::Utility.Input.SDL.MouseMoved)
          this.keyPressed = false;
        else if (this.keyPressed && this._listIndex > -1)
        {
          int listIndex = this._listIndex;
          this._listIndex = this._listIndex;
          this.selected = this._listIndex.ToString();
          if (this.keyPressed)
            this.CreateMenu(this._listIndex == listIndex);
        }
      }
      this.ProcessESC(true, (Action) null, (Action) null);
      if (global::Utility.Input.SDL.LeftButton && this._listIndex != -1 && this.error == 0)
      {
        global::Utility.Input.SDL.Clear(false, 300);
        string rowText = this._list[this._listIndex - this.start].Text;
        this._list[this._listIndex - this.start].Selected = !this._list[this._listIndex - this.start].Selected;
        if (this._list[this._listIndex - this.start].Selected)
          this.selected = this._listIndex.ToString();
        else
          this.selected = "-1";
        this.CreateMenu(false);
      }
      else if ((global::Utility.Input.SDL.LeftButton && this._index != -1 && !this.keyPressed || global::Utility.Input.SDL.Key(global::Utility.Input.SDL.SDLK_ENTER) && !global::Utility.Input.SDL.OldKey(global::Utility.Input.SDL.SDLK_ENTER)) && this.error == 0)
      {
        // Reached on a mouse click that is not key-driven, or on the frame Enter goes down
        // (pressed now, not pressed in the previous frame).
        global::Utility.Input.SDL.Clear(false, 300);
        // Fixed ids: 0 and 1 scroll, 2 saves, 3 loads, 4 goes back, 5 erases and 10 loads the
        // autosave. Save, load, erase and autosave load each push a confirm dialog straight onto
        // the parent's stack, with its Parent set.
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
            // Scrolling down stops once the last ten slots are shown.
            if (this.start + visibleRows >= this.files.Count)
              break;
            ++this.start;
            this.bar.SetValue(this.start);
            this.CreateMenu(false);
            break;
          case 2:
            GameStateDialog gameStateDialog1 = new GameStateDialog("WARNING!", "Are you sure you want to overwrite the selected game with your current one?", new GameStateDialog.ProcessFunction(this.ProcessSave), new GameStateDialog.ProcessFunction(this.ProcessNone), true);
            gameStateDialog1.Parent = this.Parent;
            this.Parent.State.Push((GameState) gameStateDialog1);
            break;
          case 3:
            GameStateDialog gameStateDialog2 = new GameStateDialog("WARNING!", "Are you sure you want to quit your current game and load the selected one?", new GameStateDialog.ProcessFunction(this.ProcessLoad), new GameStateDialog.ProcessFunction(this.ProcessNone), true);
            gameStateDialog2.Parent = this.Parent;
            this.Parent.State.Push((GameState) gameStateDialog2);
            break;
          case 4:
            this._ProcessESC(false, (Action) null, (Action) null);
            break;
          case 5:
            GameStateDialog gameStateDialog3 = new GameStateDialog("WARNING!", "Are you sure you want to erase this game?", new GameStateDialog.ProcessFunction(this.ProcessErase), new GameStateDialog.ProcessFunction(this.ProcessNone), true);
            gameStateDialog3.Parent = this.Parent;
            this.Parent.State.Push((GameState) gameStateDialog3);
            break;
          case 10:
            GameStateDialog gameStateDialog4 = new GameStateDialog("WARNING!", "Are you sure you want to quit your current game and load the autosaved one?", new GameStateDialog.ProcessFunction(this.ProcessLoadAutoSave), new GameStateDialog.ProcessFunction(this.ProcessNone), true);
            gameStateDialog4.Parent = this.Parent;
            this.Parent.State.Push((GameState) gameStateDialog4);
            return;
        }
        if (this._index <= 9)
          return;
        // Slot ids become selections: id 12 gives "1" when saving and "2" when loading. Activating
        // the already selected slot again runs DoAction.
        string optionId = (this._index - (this.isSave ? 11 : 10)).ToString();
        if (optionId == this.selected)
          this.DoAction();
        this.selected = optionId;
        this.CreateMenu(false);
      }
      else if (global::Utility.Input.SDL.LeftButton && this.error != 0)
      {
        // While an error is shown, a click only dismisses it.
        global::Utility.Input.SDL.Clear(false, 300);
        this.error = 0;
      }
    }

    private void DoAction()
    {
      // DoAction starts the save or load at once, without the confirm dialogs that the switch in
      // ProcessInput uses.
      if (this.isSave)
      {
        if (this._option[int.Parse(this.selected)].Text != "EMPTY")
          this.ProcessSave();
        else
          this.ProcessSave();
      }
      else
      {
        // In load mode, option id 10 is the AUTO row, so that id loads the autosave.
        if (this._index == 10)
        {
          this.loadAuto = true;
          this.ProcessLoad();
        }
        else
          this.ProcessLoad();
      }
    }

    public override void ProcessVisual(float ms, float ms2)
    {
      this.lastMS = ms;
      // Once Done is set, this state draws nothing more.
      if (this.IsStateInvalid() || this.Done)
      {
        this.Parent.SkipRender();
      }
      else
      {
        // After fading out, drawing continues only while a tutorial is queued.
        if (this.fadedOut && Game.Tutorial.Count == 0)
          return;
        if (GameStateFileMenu.Saving)
        {
          UICore.ShowProgress(0, 1, "Saving game", true, false, true, true);
        }
        else
        {
          if (GameStateFileMenu.Loading)
          {
            UICore.ShowProgress(0, 1, "Loading game", true, false, true, true);
          }
          else
          {
            BackgroundManager.Instance.Draw((GameState) this, true);
            UIHeaderManager.Instance.ShowHeader("SELECT A GAME SLOT", true, "BACK", true, (Action) (() => this.ForceESC((Action) null)), this.isSave ? "SAVE" : "LOAD", this.selected != "-1", (Action) (() => this.DoAction()), GameState.AnimatingOut);
            if (this.selected != null)
            {
              // Turns the selection back into its option id so the cursor follows it: when loading
              // "1" gives 11, when saving "0" gives 11, and "-1" stays -1.
              this._index = int.Parse(this.selected);
              if (this._index > -1)
                this._index += this.isSave ? 11 : 10;
            }
            this.RenderBase(ms);
            this.RenderBack(ms);
            // error is set by a failed load.
            if (this.error != 0)
              UICore.ShowMessage("Failed to load game. We have uploaded a bug report.", Color.White, false, false, true);
            this.ShowBackButton();
            this.RenderCursor();
            this.ProcessFadeIn();
            this.ProcessTutorials(-1);
          }
        }
      }
    }
  }
}
