/*
 * Lets the user choose which of a team's wicket keepers plays. CreateMenu lists only players
 * flagged Keeper, each name followed by "*", with keeping (Accuracy) and batting (Timing) shown as
 * fractions under two column headers. One name, without the star, is held in selected. Tapping the
 * selected row again, pressing the header's OK or pressing Enter on option 3 runs Next, which
 * stores that name as the team's Keeper and sets Done. ESC sets Done and Canceled together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateSelectKeeper : GameStateMenu
    {
        /// <summary>
        /// The chosen name without the trailing "*"; it is null until a choice is made, and OK
        /// stays disabled while it is null.
        /// </summary>
        private String selected;
        private String team;
        /// <summary>
        /// Greater than zero once Next or ESC has run; callers read it through Done.
        /// </summary>
        private int done = 0;
        private int start = 0;

        public bool Canceled = false;

        public bool Done
        {
            get { return done > 0; }
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();
            int x = OpenGL.INNER_WIDTH / 2 - 35;
            x += 75;
            _list = new List<MenuList>();
            List<String> players = TeamManager.Instance.TeamList[team].Players;
            int p = 0, o = 0;
            int o2 = 25;
            int maxIn = 10;
            for (int i = 0; i < players.Count; i++)
            {
                string ast = "";
                // Only keepers are listed, so every listed name carries the star: "Player" shows
                // as "Player*".
                if (PlayerDescriptionManager.Instance.List[players[i]].Keeper)
                {
                    ast = "*";
                    MenuList ml = null;
                    // Ratings are shown as fractions: a Timing of 65 appears as 0.65.
                    float batting = PlayerDescriptionManager.Instance.List[players[i]].Timing / 100f;
                    float keeping = PlayerDescriptionManager.Instance.List[players[i]].Accuracy / 100f;
                    ml = new MenuListValueColumns(
                        60, 90 + (o * (UICore.BUTTON_HEIGHT + 5)),
                        OpenGL.INNER_WIDTH - 35, 90 + (o * (UICore.BUTTON_HEIGHT + 5)) + UICore.BUTTON_HEIGHT, 
                        players[i] + ast,
                        o, new string[] { "KEEPING", "BATTING" }, new object[] { (object)keeping, (object)batting }, new float[] { 200, 200 });
                    // The tick comes from selected, so each rebuild redraws it on the chosen
                    // keeper.
                    if (selected != null && selected.CompareTo(players[i]) == 0)
                    {
                        ml.Selected = true;
                    }
                    _option.Add(ml);

                    o++;
                }
                p++;
            }
            int w = 100;
            // _option[0] must be a keeper row here, so the team needs at least one keeper. After
            // the first insert that row moves to index 1, and player rows then start at index 2.
            int newX = ((MenuListValueColumns)_option[0]).ColumnStart;
            _option.Insert(0, new MenuOption(newX, 60, newX + w, 85, "KEEPING", -1, true)
            {
                overrideColor = Color.DarkSlateGray
            });
            newX = ((MenuListValueColumns)_option[1]).GetColumnStart(1);
            _option.Insert(1, new MenuOption(newX, 60, newX + w, 85, "BATTING", -1, true)
            {
                overrideColor = Color.DarkSlateGray
            });
            _first = start;
            this._list = this._list;
        }

        public GameStateSelectKeeper(String _team)
        {
            tutorialIndex = new List<int>()
            {
                -1
            };
            tutorialText = new List<string>()
            {
                "Your team has more than 1 keeper in it. Please select the player you want to use as a keeper."
            };

            enterAnimate = false;

            team = _team;
            selected = null;
            // firstRun defers building the menu to the first ProcessInput.
            firstRun = true;
        }
        /// <summary>
        /// Loads the team database when asked; team is left null by this constructor.
        /// </summary>
        public GameStateSelectKeeper(bool load)
        {
            tutorialIndex = new List<int>()
            {
                -1
            };
            tutorialText = new List<string>()
            {
                "Your team has more than 1 keeper in it. Please select the player you want to use as a keeper."
            };
            selected = null;
            firstRun = true;
            if (load)
            {
                TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB);
            }
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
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
            else if (keyPressed)
            {
                prevIndex = _listIndex;
                if (_index > -1)
                {
                    for (int i = 2; i < _option.Count; i++)
                    {
                        ((MenuListValueColumns)_option[i]).Selected = false;
                        if (i - 2 == _index)
                        {
                            ((MenuListValueColumns)_option[i]).Selected = true;
                        }
                    }
                    String a1 = _option[_index + 2].Text;
                    if (a1.EndsWith("*"))
                        a1 = a1.Substring(0, a1.Length - 1);
                    selected = (a1).ToString();
                    ignoreSelect = false;
                    _option[0].Disabled = false;
                }
            }

            ProcessESC(true, null, () =>
            {
                done = 1;
                Canceled = true;
            });

            // A click flips the row's tick. A newly ticked row takes the selection. Tapping the
            // already-chosen row clears its tick and confirms through Next, so tapping "Player*"
            // twice selects and then confirms "Player".
            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear();

                String a = _option[_index + 2].Text;
                if (a.EndsWith("*"))
                    a = a.Substring(0, a.Length - 1);

                ((MenuListValueColumns)_option[_index + 2]).Selected = !((MenuListValueColumns)_option[_index + 2]).Selected;
                if (((MenuListValueColumns)_option[_index + 2]).Selected)
                {
                    selected = a;
                }
                else if (selected.Contains(a))
                {
                    if (_index > -1)
                    {
                        String a1 = _option[_index + 2].Text;
                        if (a1.EndsWith("*"))
                            a1 = a1.Substring(0, a1.Length - 1);
                        if (a1 == selected)
                            Next();

                        CreateMenu();
                        return;
                    }
                    else
                    {
                        selected = null;
                    }
                }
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
                }
            }
        }

        private void Next()
        {
            // Writes the chosen name into the team's Keeper and sets done, which callers read
            // through Done.
            TeamManager.Instance.TeamList[team].Keeper = selected;
            done = 1;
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
            UIHeaderManager.Instance.ShowHeader(team + " - SELECT KEEPER", true, null, false, null, "OK", selected != null, () =>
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
