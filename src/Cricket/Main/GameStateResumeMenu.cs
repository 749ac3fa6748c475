/*
 * Lists saved-game slots and resumes the chosen one. CreateMenu scans the write folder once for
 * .sv saves and caches each path with a one-line label. It adds an AUTO option (index 10) when an
 * autosave exists, and one option per slot from index 11 up. A first tap sets the string selected.
 * A second tap on the same entry, or the header's LOAD, goes through DoLoad to Load, which sets
 * the static Loading flag and queues this state on the parent's worker queue. DoWork loads the
 * databases and the save, picks the next game state, and clears Loading and Working whether the
 * load succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Utility;
using GameSparks.Core;
using HockeyApp.Android;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateResumeMenu : GameStateMenu
    {
        /// <summary>
        /// Maps each save's full path to the label shown for it. Once filled it stays non-null, so
        /// later CreateMenu calls reuse the labels without rereading the folder.
        /// </summary>
        private Dictionary<string, string> files = null;
        /// <summary>
        /// Maps a 0-based slot number, counted as files were added, to that save's path; DoWork
        /// reads it as names[selected - 1].
        /// </summary>
        private Dictionary<int, string> names;
        /// <summary>
        /// First visible row. The scroll options in ProcessInput move it, and CreateMenu copies it
        /// to _first.
        /// </summary>
        private int start = 0;
        private MenuTrackBar bar;
        /// <summary>
        /// Set when the autosave is the one to load. DoWork reads it to choose the path, and the
        /// failure callback clears it.
        /// </summary>
        private bool loadAuto = false;

        /// <summary>
        /// Selected entry as a number string: "-1" for none, "0" for AUTO and n for the n-th slot
        /// (names key n - 1). It enables the LOAD button and sets the highlighted option each
        /// frame.
        /// </summary>
        private string selected = "-1";

        /// <summary>
        /// Holds the ms of the last frame that drew the menu; it stays -1 until one does.
        /// </summary>
        public float lastMS = -1;

        /// <summary>
        /// Static, so every instance sees a load in progress; while it is set, ProcessVisual draws
        /// only the progress bar.
        /// </summary>
        public static bool Loading = false;
        /// <summary>
        /// Makes DoWork return at once if it is called again during a load; both load callbacks
        /// reset it.
        /// </summary>
        public bool Working = false;

        public void ProcessNone()
        {
        }
        /// <summary>
        /// Rebuilds the whole option list unless onlyList is set, restoring a saved prevIndex into
        /// _index first; the entries then come from the cached files.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            scrollUp = 0;
            scrollDown = 1;

            if (!onlyList)
            {
                if (this.prevIndex != -1)
                {
                    this._index = this.prevIndex;
                    this.prevIndex = -1;
                }

                this._option = new List<MenuOption>();
            }

            // This code never sets files back to null, so the folder is read only on the first
            // call; saves written later show up only in a new instance.
            if (files == null)
            {
                DirectoryInfo d = new DirectoryInfo(Game.WriteFolder);
                FileInfo[] infos = d.GetFiles();
                files = new Dictionary<string, string>();
                names = new Dictionary<int, string>();
                for (int i = 0; i < infos.Length; i++)
                {
                    // Only files whose full path holds no "auto" and whose extension is exactly
                    // ".sv" become slots; the autosave gets its own AUTO option below.
                    if (infos[i].FullName.IndexOf("auto") == -1 && infos[i].Extension.CompareTo(".sv") == 0)
                    {
                        String filename = infos[i].FullName;
                        // The label is one line of the save. A versioned file (first line holds
                        // "VER") gives its seventh line, or its eighth when the version is above
                        // 2.727. An unversioned file gives its second line, unless its first line
                        // holds "EMPTY", in which case that first line is kept.
                        using (StreamReader sr = new StreamReader(filename))
                        {
                        String line = sr.ReadLine();
                        if (line != null && line.IndexOf("VER") != -1)
                        {
                            // The version after "VER" is scaled by 1000 to an int, so "2.728"
                            // becomes 2728 and passes the check below; a file with a non-numeric
                            // version is skipped.
                            float verF;
                            if (!float.TryParse(line.Substring(3), out verF))
                                continue;
                            int ver = (int)(verF * 1000);
                            line = sr.ReadLine();
                            line = sr.ReadLine();
                            line = sr.ReadLine();
                            line = sr.ReadLine();
                            line = sr.ReadLine();
                            line = sr.ReadLine();
                            if (ver > 2727)
                            {
                                line = sr.ReadLine();
                            }
                        }
                        else if (line != null && line.IndexOf("EMPTY") == -1)
                        {
                            line = sr.ReadLine();
                        }
                        // A file that runs out of lines before the label line yields null here and
                        // is listed as EMPTY.
                        if (line == null) line = "EMPTY";
                        // Labels over 56 characters are cut to their first 54, so a 60-character
                        // line shows 54 characters.
                        if (line != null && line.Length > 56)
                            line = line.Substring(0, 54);
                        sr.Close();
                        // Every ": " becomes ":0", so "12: 5" shows as "12:05"; the slot number
                        // recorded in names is the file's position in files.
                        files.Add(filename, line.Replace(": ", ":0"));
                        names.Add(files.Count - 1, filename);
                        }
                    }
                }
            }
            _list = new List<MenuList>();

            int mi = 0, o = 0;
            int c = 10;
            int height = (int)((OpenGL.INNER_HEIGHT - 60 - 55) / (float)c) - 10;

            // The AUTO option exists only when auto.sv is in the app folder under the write
            // folder. It takes the top row and index 10, and o counts rows, so each slot below
            // moves down one row.
            if (File.Exists(Game.WriteFolder + Game.APPFOLDER + "auto.sv"))
            {
                _option.Add(new MenuOption(60, 60 + (o * (UICore.BUTTON_HEIGHT + 5)), OpenGL.INNER_WIDTH - 120 + 60, 60 + (o * (UICore.BUTTON_HEIGHT + 5)) + UICore.BUTTON_HEIGHT, "AUTO", 10, false) { forceFont = Theme.DefaultFont });
                o++;
            }
            foreach (String e in files.Keys)
            {
                // Slot mi gets option index 11 + mi, which ProcessInput turns into selected = mi +
                // 1 and DoWork into names[mi]. The last argument is true only for a slot labelled
                // EMPTY.
                _option.Add(new MenuOption(60, 60 + (o * (UICore.BUTTON_HEIGHT + 5)), OpenGL.INNER_WIDTH - 60, 60 + (o * (UICore.BUTTON_HEIGHT + 5)) + UICore.BUTTON_HEIGHT, files[e], 11 + mi, files[e] == "EMPTY") { forceFont = Theme.DefaultFont });

                o++;
                mi++;
            }

            _first = start;
            this._list = this._list;
        }

        /// <summary>
        /// Builds the list at once, so the first frame already has options; the tutorial points at
        /// index 11, the first slot option.
        /// </summary>
        public GameStateResumeMenu()
        {
            enterAnimate = false;

            selected = "-1";
            CreateMenu(false);

            tutorialIndex = new List<int>()
            {
                11
            };
            tutorialText = new List<string>()
            {
                "Tap on a slot to select it and tap it again to resume."
            };
        }

        /// <summary>
        /// Loads auto.sv through two chained loaders after a fade-out. The first runs
        /// Game.Immediate, registers the second and removes itself. The second loads the player and
        /// then the team database, removes itself and loads the save. On success it sets the
        /// activity's game instance, clears the quick-sim settings and routes to the next state the
        /// way DoWork does. It passes no failure callback to LoadGame.
        /// </summary>
        private void LoadAuto()
        {
            ModalRenderFadeOut(() =>
            {
                Action loader1 = null;
                loader1 = Game.AddLoader(() =>
                {

                    Game.Immediate();

                    Action loader2 = null;
                    loader2 = Game.AddLoader(() =>
                    {
                        PlayerDescriptionManager.Instance.Load(Game.APPFOLDER + Game.PlayerBDB, () =>
                        {
                            TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB, () =>
                            {
                                System.Collections.Generic.Stack<GameState> tempState = Parent.State;

                                GameInstance.ActiveInstance = Parent;

                                // error is cleared, the saved state stack is handed to the options
                                // manager, and the load goes on only if error is not 1 after that
                                // assignment.
                                error = 0;
                                OptionsManager.Instance.GameState = tempState;
                                if (error != 1)
                                {
                                    Game.RemoveLoader(loader2);

                                    OptionsManager.Instance.Simulate = false;
                                    // The match's players are made afresh before the save fills them in, as the in-game FILE menu does.
                                    Parent.NewInning();

                                    Parent.LoadGame(Game.APPFOLDER + "auto.sv", false, GameInstance.PracticeMode.None, () =>
                                    {

                                        GameInstance.ActiveInstance = Parent;

                                        Parent.RemoveAllStates();

                                        CricketHeroesAndroid.MainActivity.game.instance = Parent;

                                        SDL.PlaySound("success");

                                        Parent.QuickSim = false;
                                        Parent.QuickSimEnd = -1;
                                        Parent.QuickSimInn = -1;
                                        Parent.SimulateFromStart = false;

                                        // A negative innings number is clamped to 0 so the
                                        // InningStatistics lookups below index a real entry.
                                        if (Parent.InningNumber < 0)
                                            Parent.InningNumber = 0;
                                        // Fix for crash (tournament).
                                        if (Parent.IsTournament || Parent.IsSeries)
                                        {
                                            // In a tournament or series whose current innings has
                                            // no statistics, or no batters on either side, the
                                            // tournament view is shown and the return skips the
                                            // routing below.
                                            if (Parent.InningStatistics == null || Parent.InningStatistics[Parent.InningNumber] == null || (Parent.InningStatistics[Parent.InningNumber].Batter1.Length == 0 && Parent.InningStatistics[Parent.InningNumber].Batter2.Length == 0))
                                            {
                                                Parent.AddState(new GameStateTournamentView());
                                                return;
                                            }
                                        }

                                        try
                                        {
                                            // An over with at least one ball goes to choosing a
                                            // delivery; otherwise a bowler is chosen. Any
                                            // exception in this lookup, such as null
                                            // InningStatistics outside a tournament, clears the
                                            // stack. It then falls back to the tournament view for
                                            // tournament, series or career games, and to the main
                                            // menu otherwise.
                                            if (Parent.InningStatistics[Parent.InningNumber].CurrentOver != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0)
                                            {
                                                Parent.AddState(new GameStateChooseDelivery());
                                            }
                                            else
                                            {
                                                Parent.AddState(new GameStateChooseBowler());
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            Parent.RemoveAllStates();
                                            if (Parent.IsTournament || Parent.IsSeries || Parent.IsCareer)
                                                Parent.AddState(new GameStateTournamentView());
                                            else
                                                Parent.AddState(new GameStateMainMenu());
                                        }
                                    });
                                }
                            }, true);
                        });
                    });
                    Game.RemoveLoader(loader1);
                });
            });
        }

        /// <summary>
        /// Performs the load. Working makes a repeat call a no-op until a callback resets it. After
        /// both databases load it clears the quick-sim settings, records the path, loads the save,
        /// resets field setup (HasSetField false, maxLegField 5) and routes to the next state.
        /// </summary>
        public override void DoWork(float ms)
        {
            if (Working)
                return;
            Working = true;
            PlayerDescriptionManager.Instance.Load(Game.APPFOLDER + Game.PlayerBDB, () =>
            {
                TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB, () =>
                {
                    System.Collections.Generic.Stack<GameState> tempState = Parent.State;

                    GameInstance.ActiveInstance = Parent;

                    error = 0;
                    OptionsManager.Instance.GameState = tempState;
                    if (error != 1)
                    {
                        Parent.QuickSim = false;
                        Parent.QuickSimEnd = -1;
                        Parent.QuickSimInn = -1;
                        Parent.SimulateFromStart = false;


                        OptionsManager.Instance.Simulate = false;
                        // The match's players are made afresh before the save fills them in, as the in-game FILE menu does.
                        Parent.NewInning();

                        // loadAuto picks the app folder's auto.sv; otherwise selected "3" reads
                        // names[2], the third slot in the list.
                        String name = loadAuto ? Game.APPFOLDER + "auto.sv" : names[int.Parse(selected) - 1];

                        var prefs = CricketHeroesAndroid.MainActivity.Prefs;
                        var prefEditor = prefs.Edit();
                        // The preference is written before LoadGame runs, so it names this save
                        // even if the load then fails.
                        prefEditor.PutString("last_load", name);
                        prefEditor.Commit();

                        Parent.LoadGame(name, false, GameInstance.PracticeMode.None, () =>
                        {
                            SDL.PlaySound("success");
                            // The state stack is emptied before the next state is pushed, so this
                            // menu does not stay beneath the match.
                            Parent.RemoveAllStates();

                            GameStateChooseDelivery.HasSetField = false;
                            Parent.maxLegField = 5;

                            if (Parent.InningNumber < 0)
                                Parent.InningNumber = 0;
                            // Fix for crash (tournament).
                            bool shownTournament = false;
                            if (Parent.IsTournament || Parent.IsSeries)
                            {
                                if (Parent.InningStatistics == null || Parent.InningStatistics[Parent.InningNumber] == null || (Parent.InningStatistics[Parent.InningNumber].Batter1.Length == 0 && Parent.InningStatistics[Parent.InningNumber].Batter2.Length == 0))
                                {
                                    Parent.AddState(new GameStateTournamentView());
                                    shownTournament = true;
                                }
                            }

                            if (!shownTournament)
                            {
                                try
                                {
                                    if (Parent.InningStatistics[Parent.InningNumber].CurrentOver != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0)
                                    {
                                        Parent.AddState(new GameStateChooseDelivery());
                                    }
                                    else
                                    {
                                        Parent.AddState(new GameStateChooseBowler());
                                    }
                                }
                                catch (Exception)
                                {
                                    Parent.RemoveAllStates();
                                    if (Parent.IsTournament || Parent.IsSeries || Parent.IsCareer)
                                        Parent.AddState(new GameStateTournamentView());
                                    else
                                        Parent.AddState(new GameStateMainMenu());
                                }
                            }

                            Loading = false;
                            Working = false;
                        }, () => {
                            // The broken save is reported, and error = 1 makes ProcessVisual show
                            // the failure message and ProcessInput ignore the menu until a click
                            // or key. loadAuto is cleared so the next attempt uses the selected
                            // slot.
                            CricketHeroesAndroid.MainActivity.Instance.UploadBrokenSave(true);

                            error = 1;
                            loadAuto = false;
                            Loading = false;
                            Working = false;
                        });
                    }
                }, false);
            });
        }

        private void Load()
        {
            Loading = true;
            // The stumps' textures are made here on the GL thread; the worker's NewInning would
            // otherwise make them first in a run with no match yet, without a GL name.
            Stumps.AddTextures();
            // Loading is set before the bundle is queued, so ProcessVisual shows the progress bar
            // from the next frame; DoWork clears it.
            Parent.WorkerQueue.Enqueue(new GameInstance.WorkBundle(this, null, "GameStateResumeMenu.Load", false));
        }

        public override void ProcessInput(float ms)
        {
            // While error is set, input only dismisses the message: a click or key clears error
            // and the input state, and the frame ends there.
            if (error != 0)
            {
                if (SDL.LeftButton || SDL.KeyPressed)
                {
                    error = 0;
                    SDL.Clear();
                }

                return;
            }

            ProcessESC(true);

            if (error == 0)
            {
                UpdateOptionIndex();
                UpdateListIndex(start);

                UpdateOptionIndexByKey();

                // A mouse move ends keyboard mode. In keyboard mode, a highlighted list row's
                // index becomes the selection.
                if (SDL.MouseMoved)
                {
                    keyPressed = false;
                }
                else if (keyPressed)
                {
                    if (_listIndex > -1)
                    {
                        _listIndex = this._listIndex;
                        selected = _listIndex.ToString();
                        if (keyPressed)
                        {
                            CreateMenu(_index != prevIndex);
                        }
                    }
                }
            }

            // A click on a list row toggles its Selected flag; the row is found by subtracting
            // start from its absolute index. selected follows the flag and becomes "-1" when the
            // flag is cleared.
            if (SDL.LeftButton && _listIndex != -1 && error == 0)
            {
                SDL.Clear();

                String a = this._list[_listIndex - start].Text;
                _list[_listIndex - start].Selected = !_list[_listIndex - start].Selected;
                if (_list[_listIndex - start].Selected)
                    selected = _listIndex.ToString();
                else
                    selected = "-1";
                CreateMenu();
            }
            else if ((SDL.LeftButton && _index != -1 && !keyPressed) ||
                (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                if (error == 0)
                {
                    SDL.Clear();

                    switch (_index)
                    {
                        case 0:
                            {
                                // Scrolling up stops at row 0.
                                if (start > 0)
                                {
                                    start--;
                                    bar?.SetValue(start);
                                }
                                SDL.Clear();
                                CreateMenu();
                                break;
                            }
                        case 1:
                            {
                                // Scrolling down is allowed only while more than ten rows remain
                                // from start: with 12 slots start can reach 2, since 2 + 10 < 12
                                // fails.
                                int c = 10;
                                if (start + c < files.Count)
                                {
                                    start++;
                                    bar?.SetValue(start);
                                }
                                SDL.Clear();
                                CreateMenu();
                                break;
                            }
                        case 2:
                            {
                                // The return skips the slot check below.
                                Load();
                                return;
                            }
                        case 3:
                            {
                                // Fades out, then pops this state to return to the previous
                                // screen.
                                ModalRenderFadeOut(() =>
                                {
                                    Parent.RemoveState();
                                });

                                break;
                            }
                        case 5:
                            {
                                loadAuto = true;
                                Load();
                                break;
                            }
                    }

                    // Options 10 and up are entries, so index 12 gives selected "2". A tap on the
                    // already-selected entry loads it; a tap on another only moves the selection
                    // and rebuilds the menu.
                    if (_index > 9)
                    {
                        String newSelected = (_index - 10).ToString();
                        if (newSelected == selected)
                        {
                            DoLoad();
                            return;
                        }
                        else
                        {
                            selected = newSelected;
                            CreateMenu();
                        }
                    }
                }
            }
        }

        private void DoLoad()
        {
            // Selection 0 is the AUTO entry (option 10), so it loads the autosave; any other
            // selection loads its slot. LOAD in the header runs this with no option under the finger.
            if (selected == "0")
            {
                loadAuto = true;
                Load();
            }
            else
            {
                Load();
                return;
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            // Nothing is drawn while the state is invalid or faded out, and only a progress bar
            // while a load runs.
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            if (fadedOut) return;

            if (Loading)
            {
                UICore.ShowProgress(0, 1, "Loading game");
                return;
            }

            lastMS = ms;

            BackgroundManager.Instance.Draw(this);
            // LOAD is enabled only while an entry is selected; BACK takes the same path as ESC,
            // and LOAD the same as a second tap.
            UIHeaderManager.Instance.ShowHeader("SELECT A GAME SLOT", true, "BACK", true, () =>
            {
                ForceESC();
            }, "LOAD", selected != "-1", () => {
                DoLoad();
            }, GameState.AnimatingOut);

            // _index is set again from selected every frame, so the highlighted option follows the
            // selection: "2" gives 12, "0" gives 10, "-1" leaves -1.
            if (selected != null)
            {
                _index = int.Parse(selected);
                if (_index > -1)
                {
                    _index += 10;
                }
            }
            RenderBase(ms);
            // The failure message is drawn over the menu until ProcessInput clears error.
            if (error != 0)
            {
                String str = "Failed to load game. We have uploaded a bug report.";
                UICore.ShowMessage(str, Color.White);
            }

            ShowBackButton();
            RenderCursor();
            RenderBack(ms);
            ProcessFadeIn();

            ProcessTutorials(-1);
        }
    }
}
