/*
 * Two menu states run the choices made before a match. GameStateBattingOrder lists one team's
 * players with hand, batting and tempo columns. The user swaps two players by clicking them. The
 * resulting order is stored per profile in an order file and per game mode in defaults.cfg, and
 * Preload reapplies a stored order before the rows are first built. GameStateChooseBatOrField lets
 * the toss winner bat or bowl, sets the batting and bowling teams, then starts the new game
 * through two chained loaders and replaces itself with GameStateVersus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using Utility.Graphics;
using Cricket.Main;
using Cricket.Main.UI;
using Cricket.Utility;
using OpenTK;
using global::Utility.Input;
using System.Timers;

namespace Cricket.Main
{
    [Serializable]

    public class GameStateBattingOrder : GameStateMenu
    {
        private int start;
        private string team;

        /// <summary>
        /// Three-way result read by Canceled and Done: 0 while the screen is open, -1 after ESC or
        /// a cancel option, and 1 once the order is confirmed.
        /// </summary>
        private int done = 0;
        public bool Canceled
        {
            get
            {
                return done < 0;
            }
        }

        public bool Done
        {
            get
            {
                return done > 0;
            }
        }

        public int Max
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// Reads the order file for the active profile and reorders the team's Players list from
        /// it. The path is the write folder, the "order" folder, the profile name with spaces
        /// turned into underscores, then the team name plus .sv. Nothing changes when that file
        /// does not exist.
        /// </summary>
        public void Preload()
        {
            string save = Game.WriteFolder + Game.APPFOLDER + "order" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_');

            if (!File.Exists(save + Game.PATH_SEPARATOR + team + ".sv"))
                return;

            FastFileReader sr = new FastFileReader(save + Game.PATH_SEPARATOR + team + ".sv");
            // The side's players are put in the file's order, names not in the side dropped;
            // those the file does not name follow in their own order.
            List<string> side = new List<string>(GameObject.TeamManager.Instance.TeamList[team].Players);
            // Clearing the live list loses nothing, because the copy in side still holds every
            // name that gets added back below.
            GameObject.TeamManager.Instance.TeamList[team].Players.Clear();
            // For side A, B, C, D and file lines C, X, A: C and A are moved over in that order,
            // and X is skipped because Remove fails. B and D are then appended, giving C, A, B, D.
            while (!sr.EndOfStream)
            {
                String content = sr.ReadLine();
                if (side.Remove(content))
                    GameObject.TeamManager.Instance.TeamList[team].Players.Add(content);
            }
            GameObject.TeamManager.Instance.TeamList[team].Players.AddRange(side);
            sr.Close();
        }

        /// <summary>
        /// Rebuilds every option from the current Players order, so it must run again after any
        /// reorder for the change to show.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            string save = Game.WriteFolder + Game.APPFOLDER + "order" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_');
            // Creating the folder here puts it in place for SaveOrder, which opens its file under
            // this folder without creating it.
            if (!Directory.Exists(save))
                Directory.CreateDirectory(save);

            _list = new List<MenuList>();
            List<string> desc = GameObject.TeamManager.Instance.TeamList[team].Players;
            int y = 0;

            for (int i = 0; i < desc.Count; i++)
            {
                MenuList mList = null;
                GameObject.PlayerDescription pd = GameObject.PlayerDescriptionManager.Instance.List[desc[i]];
                // Timing is shown as a fraction of 100, so 85 displays as 0.85.
                float batting = pd.OriginalTiming / 100f;
                string hand = (int)pd.BattingHand == 0 ? "Left" : "Right";

                // Tempo scales a default strike rate against a par for the mode and caps it at 1.
                // A Test uses the ODI rate over 75 (60 gives 0.8). The one-day style modes use the
                // ODI rate over 110, and every other mode uses the T20 rate over 150 (180 gives
                // 1).
                float tempo = 0f;
                if(Parent.Mode == GameInstance.GameMode.Test)
                    tempo = Math.Min(1f, pd.DefaultStrikeRateODI / 75f);
                else if(Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Split)
                    tempo = Math.Min(1f, pd.DefaultStrikeRateODI / 110f);
                else
                    tempo = Math.Min(1f, pd.DefaultStrikeRateT20 / 150f);

                // Rows start at y 90 and each sits one button height plus 5 pixels below the
                // previous one. The value array follows the order of the column titles.
                mList = new MenuListValueColumns(60, 90 + y * (UICore.BUTTON_HEIGHT + 5), OpenGL.INNER_WIDTH - 60, 90 + y * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, desc[i], y, new string[] { "HAND", "BATTING", "TEMPO" }, new object[] { hand, batting, tempo }, new float[] { 100, 100, 100 });
                _option.Add(mList);

                // Names still waiting in the pick list stay highlighted when the rows are rebuilt.
                if (selected.IndexOf(desc[i]) != -1)
                    mList.Selected = true;

                y++;
            }

            // Column titles are inserted in front of the rows at indices 0 to 2, which is why the
            // input code reads a row at _index + 3. Each lookup reads the first player row, since
            // every insertion shifts it one place down, so this step needs the team to have at
            // least one player.
            int w = 100;
            int columnStart = (_option[0] as MenuListValueColumns).ColumnStart;
            _option.Insert(0, new MenuOption(columnStart, 60, columnStart + w, 85, "HAND", -1, true) { overrideColor = Color.DarkSlateGray });
            columnStart = (_option[1] as MenuListValueColumns).GetColumnStart(1);
            _option.Insert(1, new MenuOption(columnStart, 60, columnStart + w, 85, "BATTING", -1, true) { overrideColor = Color.DarkSlateGray });
            columnStart = (_option[2] as MenuListValueColumns).GetColumnStart(2);
            _option.Insert(2, new MenuOption(columnStart, 60, columnStart + w, 85, "TEMPO", -1, true) { overrideColor = Color.DarkSlateGray });

            _first = this.start;
        }

        /// <summary>
        /// Sets up the order screen for the named team; menu rows are built later, on the first
        /// input tick.
        /// </summary>
        public GameStateBattingOrder(string _team)
        {
            enterAnimate = false;
            team = _team;
            firstRun = true;
            if (GameInstance.VERBOSE)
                GameInstance.NOPLn("BATTING ORDER - HERE");
        }

        /// <summary>
        /// Reloads the team database from the application folder when load is true.
        /// </summary>
        public GameStateBattingOrder(bool load)
        {
            firstRun = true;
            if(load)
                GameObject.TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB, null, false);

            if (GameInstance.VERBOSE)
                GameInstance.NOPLn("LINEUP - HERE");
        }

        /// <summary>
        /// Names picked for a swap, in pick order; the list is emptied as soon as it holds two.
        /// </summary>
        private List<string> selected = new List<string>();

        /// <summary>
        /// Saves the current order as the default for this game mode and team in defaults.cfg,
        /// adding empty mode and team entries first when they are missing. It then writes the
        /// profile order file through SaveOrder as well.
        /// </summary>
        public void SetDefault()
        {
            var defaults = Parent.LoadDefaults("defaults.cfg");
            if (!defaults.ContainsKey((int)Parent.Mode))
                defaults.Add((int)Parent.Mode, new Dictionary<string, List<string>>());

            if (!defaults[(int)Parent.Mode].ContainsKey(team))
                defaults[(int)Parent.Mode].Add(team, new List<string>());

            defaults[(int)Parent.Mode][team] = GameObject.TeamManager.Instance.TeamList[team].Players;
            Parent.SaveDefaults("defaults.cfg", defaults);

            SaveOrder();
        }

        /// <summary>
        /// Writes one player name per line in the current order, which is the format Preload reads
        /// back. An existing file for the team is overwritten.
        /// </summary>
        public void SaveOrder()
        {
            string save = Game.WriteFolder + Game.APPFOLDER + "order" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_');

            StreamWriter sw = new StreamWriter(save + Game.PATH_SEPARATOR + team + ".sv");
            foreach (string y in GameObject.TeamManager.Instance.TeamList[team].Players)
            {
                sw.WriteLine(y);
            }
            sw.Close();
        }

        public override void ProcessInput(float ms)
        {
            // Setup waits for the first input tick: the tutorial text is set, any stored order is
            // applied, and only then are the rows built from that order.
            if (firstRun)
            {
                tutorialIndex = new List<int>() { -1 };
                tutorialText = new List<string>() { "Shuffle your batting lineup. Tap on 2 players to swop them around in the order." };

                Preload();
                CreateMenu();
                firstRun = false;
            }

            UpdateOptionIndex(null);
            UpdateOptionIndexByKey();

            if (SDL.MouseMoved)
                keyPressed = false;
            if (keyPressed)
            {
                int oIndex = _listIndex;
                if (_listIndex > -1)
                {
                    for (int i = 0; i < _list.Count; i++)
                    {
                        _list[i].Selected = false;
                        if (i == _listIndex)
                            _list[i].Selected = true;
                    }

                    ignoreSelect = false;
                    if (_listIndex != oIndex)
                        CreateMenu();
                }
            }
            UpdateListIndex();
            // ESC marks the screen as canceled.
            ProcessESC(true, null, delegate
            {
                done = -1;
            });

            // A click on a row toggles it for swapping and returns early, so the switch below is
            // not reached in that tick.
            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear();
                // Row options follow the three column titles, hence the offset of 3. A trailing
                // asterisk is stripped so the name matches its entry in Players.
                string playerName = _option[_index + 3].Text;
                if (playerName.EndsWith("*"))
                    playerName = playerName.Substring(0, playerName.Length - 1);

                MenuListValueColumns mli = (MenuListValueColumns)_option[_index + 3];
                mli.Selected = !mli.Selected;
                if (mli.Selected)
                    selected.Add(playerName);
                else if (selected.Contains(playerName))
                    selected.Remove(playerName);

                // With two picks held, the two players trade places in the order. For example, A,
                // B, C with C picked and then A gives C, B, A.
                if (selected.Count == 2)
                {
                    String firstPicked = selected[0];
                    String secondPicked = selected[1];
                    int firstIndex = GameObject.TeamManager.Instance.TeamList[team].Players.IndexOf(firstPicked);
                    int secondIndex = GameObject.TeamManager.Instance.TeamList[team].Players.IndexOf(secondPicked);
                    GameObject.TeamManager.Instance.TeamList[team].Players[firstIndex] = secondPicked;
                    GameObject.TeamManager.Instance.TeamList[team].Players[secondIndex] = firstPicked;
                    selected.Clear();
                }

                if (done != 1)
                    CreateMenu();
                return;
            }
            // Enter, or a click not handled above, acts on the option index. 3 confirms and sets
            // done to 1, 4 saves the order file, 5 reloads it, and 10 cancels.
            if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                SDL.Clear();
                switch (_index)
                {
                    case 10:
                        done = -1;
                        break;
                    case 1000:
                        SetDefault();
                        break;
                    case 0:
                        CreateMenu();
                        break;
                    case 1:
                        CreateMenu();
                        break;
                    case 4:
                        SaveOrder();
                        CreateMenu();
                        break;
                    case 5:
                        Preload();
                        CreateMenu();
                        break;
                    case 3:
                        SetDefault();
                        done = 1;
                        break;
                }
            }
        }

        /// <summary>
        /// Called from the header's OK button: stores the order as default and marks the screen
        /// finished.
        /// </summary>
        public void Next()
        {
            SetDefault();
            done = 1;
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (fadedOut)
                return;

            // No order screen is drawn for a side the CPU controls unless the options ask for
            // manual selection.
            if (GameObject.TeamManager.Instance.Controls[team] == GameObject.TeamManager.Control.CPU && !GameObject.OptionsManager.Instance.ManualSelect)
                return;

            GameObject.BackgroundManager.Instance.Draw(this);
            UIHeaderManager.Instance.ShowHeader("SELECT BATTING ORDER - " + team, true, null, false, null, "OK", true, delegate
            {
                Next();
            }, AnimatingOut);
            RenderBase(ms);
            RenderBack(ms);
            ShowBackButton();
            RenderCursor();
            ProcessTutorials();
        }
    }

    /// <summary>
    /// Shows BAT and BOWL to the toss winner and starts the match from the choice.
    /// </summary>
    [Serializable]
    public class GameStateChooseBatOrField : GameStateMenu
    {
        public GameStateChooseBatOrField()
        {
            CreateMenu();
        }

        /// <summary>
        /// Restores a remembered index before rebuilding. It then centres the two stacked buttons
        /// vertically in the area between the 20-pixel margins.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            if (prevIndex != -1)
            {
                _index = prevIndex;
                prevIndex = -1;
            }
            _option = new List<MenuOption>();
            int y = 20 + (OpenGL.INNER_HEIGHT - 40) / 2 - (UICore.BUTTON_HEIGHT * 2 + UICore.BUTTON_PADDING) / 2;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + UICore.BUTTON_HEIGHT, "BAT", 0, false));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + UICore.BUTTON_HEIGHT, "BOWL", 1, false));
        }

        /// <summary>
        /// A non-negative overrideIdx skips the menu. It pushes a dialog announcing the toss
        /// decision already held in Parent, and closing that dialog runs ProcessClient to start the
        /// game.
        /// </summary>
        public override void Process(float ms, int overrideIdx)
        {
            if (overrideIdx > -1)
            {
                Parent.State.Push(new GameStateModalDialog("TOSS", Parent.WonToss + " will " + (Parent.Choices == GameObject.TeamManager.Choice.Bat ? "bat" : "field"), false, true)
                {
                    Parent = Parent,
                    CloseFunc = ProcessClient
                });
            }

            else if (!IsDone)
            {
                UpdateOptionIndex(null);
                UpdateOptionIndexByKey();
                ProcessESC(false, null, null);
                if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER) && _index != -1))
                {
                    SDL.Clear();
                    switch (_index)
                    {
                        case 0:
                            {
                                // The opponent is whichever of the current batting and bowling
                                // teams is not the toss winner. With batting X, bowling Y and
                                // winner Y, the opponent is X, so BAT makes Y bat and X bowl.
                                string tossWinner = Parent.WonToss;
                                string otherTeam = Parent.BattingTeam;
                                if (otherTeam.CompareTo(tossWinner) == 0)
                                    otherTeam = Parent.BowlingTeam;
                                Parent.BattingTeam = tossWinner;
                                Parent.BowlingTeam = otherTeam;
                                Parent.Choices = GameObject.TeamManager.Choice.Bat;
                            }
                            break;
                        case 1:
                            {
                                string tossWinner = Parent.WonToss;
                                string otherTeam = Parent.BattingTeam;
                                if (otherTeam.CompareTo(tossWinner) == 0)
                                    otherTeam = Parent.BowlingTeam;
                                Parent.BattingTeam = otherTeam;
                                Parent.BowlingTeam = tossWinner;
                                Parent.Choices = GameObject.TeamManager.Choice.Bowl;
                            }
                            break;
                    }
                    // After the fade-out, two chained loaders run. The first shows progress, or
                    // the simulation view when simulating up to the game, and registers the
                    // second, which builds the game and swaps in GameStateVersus.
                    AnimateOut(ProcessVisual, delegate
                        {
                            // Each loader variable is declared before it is assigned so that its
                            // own delegate can pass the handle to RemoveLoader once it has run.
                            Action loader1 = null;
                            loader1 = Game.AddLoader(delegate
                                {
                                    if (!Parent.SimulateUntilGame)
                                        UI.UICore.ShowProgress(0, 1, "Crunching some numbers before we start");
                                    else
                                    {
                                        if (GameInstance.ActiveInstance.simulation != null)
                                            GameInstance.ActiveInstance.simulation.Show();
                                    }
                                    Action loader2 = null;
                                    loader2 = Game.AddLoader(delegate
                                    {
                                        // Test is turned off only while NewGame runs and is set
                                        // back to true afterwards.
                                        Parent.Test = false;
                                        Parent.NewGame();
                                        Parent.Test = true;
                                        AnimateOut(ProcessVisual, delegate
                                            {
                                                Parent.RemoveState();
                                                Parent.AddState(new GameStateVersus());
                                            });
                                        Game.RemoveLoader(loader2);
                                    });
                                    Game.RemoveLoader(loader1);
                                });
                        });
                }
            }
        }

        public override void ProcessInput(float ms)
        {
            Process(ms, -1);
        }

        /// <summary>
        /// Same two-step start as the menu path, except that the progress message is always shown.
        /// </summary>
        public void ProcessClient()
        {
            Action loader1 = null;
            loader1 = Game.AddLoader(delegate
            {
                UI.UICore.ShowProgress(0, 1, "Crunching some numbers before we start");
                Action loader2 = null;
                loader2 = Game.AddLoader(delegate
                {
                    Parent.Test = false;
                    Parent.NewGame();
                    Parent.Test = true;
                    AnimateOut(ProcessVisual, delegate
                        {
                            Parent.RemoveState();
                            Parent.AddState(new GameStateVersus());
                        });
                    Game.RemoveLoader(loader2);
                });
                Game.RemoveLoader(loader1);
            });
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            // While the state is invalid, the parent is told to skip rendering instead of this
            // frame being drawn.
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }
            GameObject.BackgroundManager.Instance.Draw(this);
            UIHeaderManager.Instance.ShowHeader(Parent.WonToss.ToUpper() + " WON TOSS", true, null, false, null);
            RenderBase(ms);
            RenderBack(ms);
            RenderCursor();
            ProcessAnimation();
        }
    }
}
