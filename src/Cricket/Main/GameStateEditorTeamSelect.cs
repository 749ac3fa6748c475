/*
 * Lists the unlocked teams of one team type that have at least Parent.Expected players, lets the
 * user pick one of them, and then opens either the player editor or the stats editor for that
 * team. CreateMenu rebuilds the rows from TeamManager data and the current selection. Process
 * turns mouse and keyboard input into selection changes, scrolling and navigation. ProcessVisual
 * draws the header, whose OK button calls Next. The selected list, the scroll offset start and the
 * type field are shared by these methods, and changes to them are followed by CreateMenu so the
 * rows show the new state.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid.Main.States.UI.Menus;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    /// <summary>
    /// Menu state for choosing the team to edit; the constructor argument decides which editor Next
    /// opens, and the menu is first built on the first Process call rather than in the constructor.
    /// </summary>
    [Serializable]
    public class GameStateEditorTeamSelect : GameStateMenu
    {
        /// <summary>
        /// The start.
        /// </summary>
        private int next;

        /// <summary>
        /// Index of the first visible row, copied into _first by CreateMenu, moved by one by the
        /// scroll options and reset to 0 when the team type changes. Scrolling down stops once
        /// start + Max reaches the number of teams of the current type, so with 14 such teams start
        /// ranges from 0 to 4.
        /// </summary>
        private int start;

        /// <summary>
        /// Gets the max.
        /// </summary>
        /// <value>The max.</value>
        public int Max
        {
            get
            {
                // Rows per page, used by CreateMenu and by the scroll-down bound in Process; fixed
                // at 10.
                return 10;
            }
        }

        /// <summary>
        /// Names of the selected teams. Each path that adds a name clears the list first or trims
        /// it afterwards, so it holds at most one name; Next reads its first entry.
        /// </summary>
        private List<string> selected;

        /// <summary>
        /// Track bar kept in step with start when scrolling; it is only updated when non-null and
        /// is set back to null when the team type changes.
        /// </summary>
        private MenuTrackBar bar;
        /// <summary>
        /// List index seen on the previous key press, compared with _listIndex to detect that
        /// keyboard navigation moved to another row.
        /// </summary>
        int lastKeyListIndex = -1;

        /// <summary>
        /// Defers the first CreateMenu to the first Process call.
        /// </summary>
        private bool firstRun = true;

        /// <summary>
        /// Team category being listed; only teams whose TeamList entry has this type become options
        /// or count toward the scroll limit.
        /// </summary>
        private Team.TeamType type;

        public Team.TeamType Type
        {
            get { return type; }

            set { type = value; }
        }

        /// <summary>
        /// Each CreateMenu call appends every remaining team key here, so the list grows with each
        /// rebuild.
        /// </summary>
        public List<string> fullList = new List<string>();

        /// <summary>
        /// Creates the menu.
        /// </summary>
        /// <param name="onlyList">If set to <c>true</c> only list.</param>
        public override void CreateMenu(bool onlyList = false)
        {
            // With onlyList true, the option list, cursor index and row layout are left as they
            // are and only _list is recreated; Process uses this after keyboard moves.
            scrollUp = 0;
            scrollDown = 1;

            if (!onlyList)
            {
                // Restores a cursor position saved in prevIndex, then sets it to -1 so it is
                // applied only once.
                if (prevIndex != -1)
                {
                    _index = prevIndex;
                    prevIndex = -1;
                }

                // Options are rebuilt from scratch so rows from a previous type or page do not
                // remain.
                _option = new List<MenuOption>();
                /// button x position.
                int bx = OpenGL.INNER_WIDTH / 2 - 102;
                /// button x position.
                bx += 105;
            }

            _list = new List<MenuList>();
            int rowsPerPage = Max;

            int idx = 0;
            int b = 0;
            float h = (float)((OpenGL.INNER_HEIGHT - 60) - 55) / rowsPerPage - 10;

            // Teams with fewer players than Parent.Expected are dropped before any row is built.
            // Keys are collected first and removed in a second loop because removing from a
            // dictionary while enumerating its Keys throws.
            var list = TeamManager.Instance.UnlockedTeamList;
            
            var toRemove = new List<string>();
            foreach (var t in list.Keys)
            {
                if (list[t].Players.Count < Parent.Expected)
                {
                    toRemove.Add(t);
                }
            }
            foreach (var t in toRemove)
            {
                list.Remove(t);
            }

            int cnt = 0;
            foreach (var t in list.Keys)
            {
                if (TeamManager.Instance.TeamList[t].Type == type)
                    cnt++;
            }
            // Rows are positioned by b, which advances only for teams that become options, so
            // matching teams stack without gaps: the third matching team sits at y = 60 + 2 *
            // (BUTTON_HEIGHT + 5). Each row shows the flag image named by the team's Animation in
            // upper case and is highlighted when the team is in selected.
            foreach (var key in list.Keys)
            {
                fullList.Add(key);
                MenuList l = new MenuListImage(60, 60 + b * (UICore.BUTTON_HEIGHT + 5), OpenGL.INNER_WIDTH - 60, 60 + b * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, key, b, "flags", "flags", TeamManager.Instance.TeamList[key].Animation.ToUpper());
                l.Center = false;
                if (selected.Contains(key))
                    l.Selected = true;

                if (!onlyList && TeamManager.Instance.TeamList[key].Type == type)
                {
                    _option.Add(l);
                    b++;
                }

                if (TeamManager.Instance.TeamList[key].Type == type)
                    idx++;
            }

            // Hands the scroll offset to the base menu as the first visible row.
            _first = start;
        }

        /// <summary>
        /// Initializes a new instance of the GameStateEditorTeamSelect class.
        /// </summary>
        public GameStateEditorTeamSelect(int _next)
            : base()
        {
            // next picks the editor that Next opens: 0 for the player editor, any other value for
            // the stats editor.
            next = _next;
            enterAnimate = false;
            selected = new List<string>();
        }

        /// <summary>
        /// Runs once per input tick: keyboard handling first, then a click on an option, then the
        /// numbered control options.
        /// </summary>
        public override void Process(float ms, int overrideIdx)
        {
            if (firstRun)
            {
                firstRun = false;
                CreateMenu();
            }
            /// update option index for mouse hover.
            UpdateOptionIndex();
            UpdateOptionIndexByKey();

            if (keyPressed)
            {
                // When a key press moves the list cursor to a new row, the option cursor is
                // cleared to -1 so Enter below acts on the list row instead of an option;
                // ignoreSelect suppresses this for one press and is reset afterwards.
                if (_listIndex != lastKeyListIndex && _index != prevIndex && !ignoreSelect)
                {
                    _index = -1;
                }
                lastKeyListIndex = _listIndex;

                // Enter counts only on the frame it goes down (pressed now, not pressed in the
                // previous frame), and the row must fall inside the visible window, with
                // _listIndex - start inside _list.
                if (!ignoreSelect && _index == -1 && SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER) && _listIndex - start >= 0 && _listIndex - start < _list.Count)
                {
                    // Enter on an unselected team replaces any current selection with it; Enter on
                    // the selected team removes it from the selection.
                    if (!selected.Contains(_list[_listIndex - start].Text))
                    {
                        if (selected.Count < 1)
                        {
                            selected.Add(_list[_listIndex - start].Text);
                            SDL.Clear();
                        }
                        else
                        {
                            selected.Clear();
                            selected.Add(_list[_listIndex - start].Text);
                            SDL.Clear();
                        }
                    }
                    else if (_index == -1 && selected.IndexOf(_list[_listIndex - start].Text) > -1)
                    {
                        selected.Remove(_list[_listIndex - start].Text);
                        SDL.Clear();
                    }
                }
                ignoreSelect = false;

                if (keyPressed)
                {
                    // Rebuilds only the list when the option cursor is away from the saved
                    // prevIndex, and the full menu otherwise.
                    CreateMenu(_index == prevIndex ? false : true);
                }
            }

            UpdateListIndex();

            ProcessESC(true);

            /// process user input.
            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear();

                // Clicking a team that is already selected confirms it and opens the editor;
                // clicking any other team makes it the only selection. For example, with B
                // selected, clicking A leaves selected = [A], and a second click on A calls Next.
                // The while loop keeps only the newest name if more than one is present.
                var os = _option[_index].Text;

                var o = (MenuList)_option[_index];
                if (o.Selected)
                {
                    Next();
                    return;
                }
                else
                {
                    o.Selected = !o.Selected;

                    if (o.Selected)
                    {
                        if (!selected.Contains(os))
                        {
                            if (selected.Count < 1)
                            {
                                selected.Add(os);
                            }
                            else
                            {
                                selected.Clear();
                                selected.Add(os);
                            }
                        }
                        else
                        {
                            selected.Clear();
                            selected.Add(os);
                        }
                    }
                    else
                    {
                        if (selected.Contains(os) && selected.IndexOf(os) > -1)
                        {
                            selected.Remove(os);
                        }
                    }

                    while (selected.Count > 1)
                    {
                        selected.RemoveAt(0);
                    }
                }

                // Rebuilds the rows so the highlights match selected, then ends the tick so the
                // block below does not also handle this click.
                CreateMenu();
                return;
            }

            // A left click on an option has already returned above, so this block is entered by a
            // fresh Enter press. The _index values act as codes: 0 and 1 scroll, 2 opens the
            // editor, 3 goes to venue selection, 1000 clears the selection and 5 switches the team
            // type.
            if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                SDL.Clear();

                if (_index == 4)
                {
                }
                else if (_index == 0)
                {
                    if (start > 0)
                    {
                        start--;
                        if (bar != null)
                            bar.SetValue(start);
                        CreateMenu();
                    }
                }
                else if (_index == 1)
                {
                    // The upper bound counts every team of the current type in TeamList, not only
                    // the unlocked ones that CreateMenu shows.
                    int rowsPerPage = Max;

                    var list = TeamManager.Instance.TeamList;
                    int cnt = 0;
                    foreach (var t in list.Keys)
                    {
                        if (list[t].Type == type)
                            cnt++;
                    }

                    if (start + rowsPerPage < cnt)
                    {
                        start++;
                        if (bar != null)
                            bar.SetValue(start);
                        CreateMenu();
                    }
                }
                else if (_index == 2)
                {
                    Next(overrideIdx);
                }
                else if (_index == 3)
                {
                    // Fades the menu out before the venue selection state is added.
                    ModalRenderFadeOut(() => {
                        Parent.AddState(new GameStateVenueSelection());
                    });
                }
                else if (_index == 1000)
                {
                    selected.Clear();
                    CreateMenu();
                }
                else if (_index == 5)
                {
                    // Steps to the next of the first three TeamType values, wrapping back to the
                    // first; a result of IPL is replaced by Domestic. The page offset and track
                    // bar are reset because the set of rows changes.
                    type = (Team.TeamType)(((int)type + 1) % 3);
                    if (type == Team.TeamType.IPL)
                        type = Team.TeamType.Domestic;
                    start = 0;
                    bar = null;
                    CreateMenu();
                }
            }
        }

        /// <summary>
        /// Opens the chosen editor for the selected team, then clears the selection and rebuilds.
        /// It reads selected[0], so a team must be selected. The header's OK button is enabled only
        /// when exactly one team is selected, and a row click calls it only when that row is
        /// already selected.
        /// </summary>
        private void Next(int overrideIdx = -1)
        {
            if (next == 0)
            {
                Parent.AddState(new GameStatePlayerEditor(selected[0]), false);                
            }
            else
            {
                Parent.AddState(new GameStateStatsEditor(selected[0]), false);                
            }
            selected.Clear();
            CreateMenu();
        }

        public override void ProcessInput(float ms)
        {
            // Input is handled entirely by Process, with no override index.
            Process(ms, -1);
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            // Rendering is skipped while the state is invalid.
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this, true);
            // OK is enabled only when exactly one team is selected; BACK calls ForceESC.
            UIHeaderManager.Instance.ShowHeader("SELECT TEAM", true, "BACK", true, () => {
                ForceESC();
            }, "OK", selected.Count == 1, () => {
                Next();
            }, GameState.AnimatingOut);

            RenderBase(ms);

            ShowBackButton();

            RenderCursor();

            RenderBack(ms);
            ProcessFadeIn();
        }
    }
}
