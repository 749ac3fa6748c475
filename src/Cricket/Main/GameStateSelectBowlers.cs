/*
 * Lets the user pick the bowlers a team will use. CreateMenu lists only players whose
 * OriginalSkill is at least 40, each with a bowling type code and skill as a fraction, under two
 * column headers. Taps toggle names in selected, and OK is enabled once 4 are chosen in Test mode
 * or 5 in any other mode. Next stores the list as the team's Bowlers, sets Done and writes one
 * name per line to a per-profile file. Preload reads that file back on the first input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Cricket.Utility;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using HockeyApp.Android;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateSelectBowlers : GameStateMenu
    {
        private String team;
        /// <summary>
        /// Greater than zero once Next or ESC has run; callers read it through Done.
        /// </summary>
        private int done = 0;
        private int start = 0;

        /// <summary>
        /// Names of the chosen players, toggled by ProcessInput, written by SaveBowlers and
        /// replaced by Preload; Next hands this same list object to the team.
        /// </summary>
        private List<String> selected = new List<String>();

        /// <summary>
        /// Set together with done by ESC, so Done alone does not tell a confirmed choice from a
        /// cancel.
        /// </summary>
        public bool Canceled = false;

        public bool Done
        {
            get { return done > 0; }
        }

        public void Preload()
        {
            // A profile named "My Profile" gives the folder bowling/My_Profile, and the team's
            // file inside it is team + ".sv".
            String path = Game.WriteFolder + Game.APPFOLDER + "bowling" + Game.PATH_SEPARATOR + ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_');
            if (!File.Exists(path + Game.PATH_SEPARATOR + team + ".sv"))
            {
                // With no saved file, the current selection is kept as it is.
                return;
            }
            FastFileReader reader = new FastFileReader(path + Game.PATH_SEPARATOR + team + ".sv");
            // A saved file replaces the whole selection rather than adding to it.
            selected = new List<string>();
            while (!reader.EndOfStream)
            {
                String player = reader.ReadLine();
                // Saved names no longer in the side are dropped.
                if (TeamManager.Instance.TeamList[team].Players.Contains(player))
                    selected.Add(player);
            }
            reader.Close();
        }

        public override void CreateMenu(bool onlyList = false)
        {
            String path = Game.WriteFolder + Game.APPFOLDER + "bowling" + Game.PATH_SEPARATOR + ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_');
            if (!Directory.Exists(path))
            {
                // The folder is made here so SaveBowlers can open its file later.
                Directory.CreateDirectory(path);
            }
            _option = new List<MenuOption>();
            int x = OpenGL.INNER_WIDTH / 2 - 110;
            _list = new List<MenuList>();
            List<String> players = TeamManager.Instance.TeamList[team].Players;
            int p = 0, o = 0;
            int o2 = 25;
            int maxIn = 10;
            for (int i = 0; i < players.Count; i++)
            {
                // The filter uses OriginalSkill, but the column shows Skill as a fraction: Skill
                // 72 appears as 0.72.
                if (PlayerDescriptionManager.Instance.List[players[i]].OriginalSkill >= 40)
                {
                    MenuList ml = null;
                    PlayerDescription desc = PlayerDescriptionManager.Instance.List[players[i]];
                    float bowling = desc.Skill / 100f;
                    string type = "";
                    // Pace types join the bowling hand's letter and a pace code, so a left-arm
                    // FastMedium bowler shows "LFM". OffSpin shows "LO" or "RO", and LegSpin shows
                    // "CHN" for left and "LS" for right. Any other type shows an empty string.
                    switch (desc.Type)
                    {
                        case PlayerDescription.BowlerType.Fast:
                            type = (desc.BowlingHand == PlayerDescription.HandType.Left ? "L" : "R") + "F";
                            break;
                        case PlayerDescription.BowlerType.FastMedium:
                            type = (desc.BowlingHand == PlayerDescription.HandType.Left ? "L" : "R") + "FM";
                            break;
                        case PlayerDescription.BowlerType.Medium:
                            type = (desc.BowlingHand == PlayerDescription.HandType.Left ? "L" : "R") + "M";
                            break;
                        case PlayerDescription.BowlerType.MediumFast:
                            type = (desc.BowlingHand == PlayerDescription.HandType.Left ? "L" : "R") + "MF";
                            break;
                        case PlayerDescription.BowlerType.OffSpin:
                            type = desc.BowlingHand == PlayerDescription.HandType.Left ? "LO" : "RO";
                            break;
                        case PlayerDescription.BowlerType.LegSpin:
                            type = desc.BowlingHand == PlayerDescription.HandType.Left ? "CHN" : "LS";
                            break;
                    }
                    ml = new MenuListValueColumns(
                        60, 90 + (o * (UICore.BUTTON_HEIGHT + 5)),
                        OpenGL.INNER_WIDTH - 60, 90 + (o * (UICore.BUTTON_HEIGHT + 5)) + UICore.BUTTON_HEIGHT, players[i],
                        o, new string[] { "TYPE", "BOWLING" }, new object[] { (object)type, (object)bowling }, new float[] { 100, 100 });
                    // Ticks come from selected, so rebuilding after each toggle redraws them.
                    if (selected != null && selected.Contains(players[i]))
                    {
                        ml.Selected = true;
                    }
                    _option.Add(ml);

                    o++;
                }
                p++;
            }
            int w = 100;
            // _option[0] is read as a player row here, so at least one player must pass the
            // filter.
            int newX = ((MenuListValueColumns)_option[0]).ColumnStart;
            _option.Insert(0, new MenuOption(newX, 60, newX + w, 85, "TYPE", -1, true)
            {
                overrideColor = Color.DarkSlateGray
            });
            // After the first insert the first player row sits at index 1, so the BOWLING header
            // reads its column from there. Player rows then start at index 2, which is why
            // ProcessInput uses _index + 2.
            newX = ((MenuListValueColumns)_option[1]).GetColumnStart(1);
            _option.Insert(1, new MenuOption(newX, 60, newX + w, 85, "BOWLING", -1, true)
            {
                overrideColor = Color.DarkSlateGray
            });
            _first = start;
            this._list = this._list;
        }

        public GameStateSelectBowlers(String _team)
        {
            enterAnimate = false;

            team = _team;
            firstRun = true;
        }
        /// <summary>
        /// Loads the team database when asked; team is left null by this constructor.
        /// </summary>
        public GameStateSelectBowlers(bool load)
        {
            firstRun = true;
            if (load)
            {
                TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB);
            }
        }

        public void Next()
        {
            // Bowlers gets the same list, not a copy, and the file is saved at once.
            TeamManager.Instance.TeamList[team].Bowlers = selected;
            done = 1;
            SaveBowlers();
        }

        public void SaveBowlers()
        {
            String path = Game.WriteFolder + Game.APPFOLDER + "bowling" + Game.PATH_SEPARATOR + ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_');
            StreamWriter sw = new StreamWriter(path + Game.PATH_SEPARATOR + team + ".sv");
            foreach (string i in selected)
            {
                sw.WriteLine(i);
            }
            sw.Close();
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                // The required count is 4 in Test mode and 5 in any other mode, matching the OK
                // check in ProcessVisual.
                tutorialIndex = new List<int>()
                {
                    -1
                };
                tutorialText = new List<string>()
                {
                    "Please select "+(Parent.Mode == GameInstance.GameMode.Test?4:5)+" bowlers for the match."
                };

                CreateMenu();
                Preload();
                // The second build marks the rows Preload has just selected.
                CreateMenu();

                firstRun = false;
            }

            UpdateOptionIndex();

            UpdateOptionIndexByKey();

            UpdateListIndex();
            if (SDL.MouseMoved)
            {
                keyPressed = false;
            }
            else if (SDL.Key(SDL.SDLK_ENTER))
            {
                // Enter toggles the highlighted list row's player. _option[0], the TYPE header, is
                // disabled once the count reaches the required 4 or 5.
                prevIndex = _listIndex;
                if (_listIndex > -1)
                {
                    String player = _list[_listIndex].Text;
                    if (selected.Contains(player))
                    {
                        selected.Remove(player);
                    }
                    else
                    {
                        selected.Add(player);
                    }
                    _option[0].Disabled = selected.Count >= (Parent.Mode == GameInstance.GameMode.Test ? 4 : 5);
                }
            }

            // ESC ends the screen with Canceled set; the team's Bowlers is left unchanged.
            ProcessESC(true, null, () =>
            {
                done = 1;
                Canceled = true;
            });

            // A click toggles the player under the pointer, two past _index because of the
            // headers, then rebuilds so the tick follows.
            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear();

                String a = _option[_index + 2].Text;
                if (selected.Contains(a))
                {
                    selected.Remove(a);
                }
                else
                {
                    selected.Add(a);
                }
                _option[0].Disabled = selected.Count >= (Parent.Mode == GameInstance.GameMode.Test ? 4 : 5);
                CreateMenu();
            }
            else if ((SDL.LeftButton && _index != -1 && !keyPressed) ||
                (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                SDL.Clear();
                switch (_index)
                {
                    case 3:
                        {
                            Next();
                            break;
                        }
                    case 4:
                        {
                            // Saves the current list without confirming it.
                            SaveBowlers();
                            CreateMenu();
                            break;
                        }
                    case 5:
                        {
                            // Reloads the saved list, dropping changes made since the last save.
                            Preload();
                            CreateMenu();
                            break;
                        }
                }
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid() || (fadedOut && Game.Tutorial.Count == 0))
            {
                Parent.SkipRender();
                return;
            }

            if (fadedOut) return;

            // For a CPU-controlled team without manual selection, nothing is drawn.
            if (TeamManager.Instance.Controls[team] == TeamManager.Control.CPU && !OptionsManager.Instance.ManualSelect && !OptionsManager.Instance.ManualSelect)
            {
                return;
            }

            BackgroundManager.Instance.Draw(this);
            // OK is enabled once the count reaches 4 in Test mode or 5 otherwise; more picks keep
            // it enabled.
            UIHeaderManager.Instance.ShowHeader(team + " - SELECT BOWLERS", true, null, false, null, "OK", selected.Count >= (Parent.Mode == GameInstance.GameMode.Test ? 4 : 5), () =>
            {
                Next();
            }, GameState.AnimatingOut);
            RenderBase(ms);

            RenderBack(ms);
            ShowBackButton();
            RenderCursor();

            ProcessTutorials(-1);
        }
    }
}
