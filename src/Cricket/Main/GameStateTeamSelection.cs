/*
 * Runs the team-selection menu, where the player picks two teams of one type, or has them picked
 * at random. CreateMenu builds one image row per eligible team from TeamManager and marks rows
 * whose key is in `selected`. Process turns keyboard Enter and mouse clicks into toggles on that
 * list of at most two keys, and handles scrolling, type switching and navigation. Next or the 9999
 * override writes the chosen pair into Parent and TeamManager before the next state is pushed.
 * Process must run CreateMenu once before the option list is read, which the firstRun flag
 * ensures.
 */
using System;
using System.Collections.Generic;
using Utility.Input;
using Utility.Graphics;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using Random = Cricket.Resources.Maths.Random;

namespace Cricket.Main
{
    [Serializable]
    /// <summary>
    /// Game state team selection.
    /// </summary>
    public class GameStateTeamSelection : GameStateMenu
    {
        /// <summary>
        /// Offset of the first visible row. The scroll cases change it, each rebuild copies it into
        /// _first, and a type change resets it to 0.
        /// </summary>
        private int start;
        /// <summary>
        /// Keys of the chosen teams, at most two, in order: the first becomes the batting team and
        /// the second the bowling team.
        /// </summary>
        private List<string> selected;
        /// <summary>
        /// Kept in step with start through null-conditional calls and set to null when the team
        /// type changes.
        /// </summary>
        private MenuTrackBar bar;

        /// <summary>
        /// Team type shown in the list; rows and scroll counts include only teams whose Type equals
        /// it.
        /// </summary>
        Team.TeamType type;
        public Team.TeamType Type
        {
            get { return type; }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Picks two distinct teams whose batting and bowling strengths both reach minSkill and
        /// whose squads hold at least Parent.Expected players, then swaps the second team until
        /// both strengths are close to the first team's. If fewer than two menu options qualify, it
        /// returns with selected empty and Parent's teams left as they were.
        /// </summary>
        public void ChooseRandom(float minSkill)
        {
            // The menu is rebuilt before selected is reset, so this rebuild still highlights the
            // previous selection.
            this.CreateMenu();

            selected = new List<string>();
            int qualifying = 0;
            foreach (MenuOption o in this._option)
            {
                if (!String.IsNullOrEmpty(o.Text)
                    && TeamManager.Instance.TeamList.ContainsKey(o.Text)
                    && TeamManager.Instance.TeamList[o.Text].Players != null
                    && TeamManager.Instance.GetBattingTeamStrength(o.Text) >= minSkill
                    && TeamManager.Instance.GetBowlingTeamStrength(o.Text) >= minSkill
                    && TeamManager.Instance.TeamList[o.Text].Players.Count >= Parent.Expected)
                {
                    qualifying++;
                }
            }
            // The draw is skipped when fewer than two options qualify.
            if (qualifying < 2)
                return;
            // This loop only ends once two distinct teams pass every test.
            while (selected.Count < 2)
            {
                // Options are drawn at random and rejected until one passes the same tests used in
                // the count above and is not already chosen.
                int index = Random.Rand.Next() % this._option.Count;

                if (!selected.Contains(this._option[index].Text) && !String.IsNullOrEmpty(this._option[index].Text)
                    && TeamManager.Instance.TeamList.ContainsKey(this._option[index].Text)
                    && TeamManager.Instance.TeamList[this._option[index].Text].Players != null
                    && TeamManager.Instance.GetBattingTeamStrength(this._option[index].Text) >= minSkill
                    && TeamManager.Instance.GetBowlingTeamStrength(this._option[index].Text) >= minSkill
                    && TeamManager.Instance.TeamList[this._option[index].Text].Players.Count >= Parent.Expected
                    )
                {
                    selected.Add(this._option[index].Text);
                }
            }

            // The first pick stays fixed as the batting team, and only the bowling side is redrawn
            // below.
            Parent.BattingTeam = selected[0];
            // Allowed gap in both batting and bowling strength. It starts at 0.05 and grows by
            // 0.01 on each failed pass, so after five failed passes any pair within 0.10 is
            // accepted.
            float skillDif = 0.05f;
            while(true)
            {
                // Written on each pass, so on exit Parent holds the second team that met the
                // tolerance.
                Parent.BowlingTeam = selected[1];
                if (Math.Abs(TeamManager.Instance.GetBattingTeamStrength(selected[0]) - TeamManager.Instance.GetBattingTeamStrength(selected[1])) < skillDif &&
                     Math.Abs(TeamManager.Instance.GetBowlingTeamStrength(selected[0]) - TeamManager.Instance.GetBowlingTeamStrength(selected[1])) < skillDif &&
                    TeamManager.Instance.GetBattingTeamStrength(selected[0]) >= minSkill &&
                    TeamManager.Instance.GetBowlingTeamStrength(selected[0]) >= minSkill)
                    break;

                int index = Random.Rand.Next() % this._option.Count;

                // A replacement only needs a full squad and must differ from both current picks,
                // so it may fall below minSkill. The strength check above still decides whether it
                // is kept.
                if (!selected.Contains(this._option[index].Text) && !String.IsNullOrEmpty(this._option[index].Text)
                    && TeamManager.Instance.TeamList.ContainsKey(this._option[index].Text)
                    && TeamManager.Instance.TeamList[this._option[index].Text].Players != null
                    && TeamManager.Instance.TeamList[this._option[index].Text].Players.Count >= Parent.Expected
                    )
                {
                    selected[1] = this._option[index].Text;
                }
                
                skillDif += 0.01f;
            }
        }
        /// <summary>
        /// With onlyList true, the saved index and the option list are kept and only _list is
        /// rebuilt. Rows are appended to _option only on a full rebuild, and fullList lists each
        /// team once.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            // These match the switch cases in Process that scroll up (0) and down (1).
            scrollUp = 0;
            scrollDown = 1;
            if (!onlyList)
            {

                // A saved cursor position is restored once and then cleared to -1, so later
                // rebuilds do not restore it again.
                if (prevIndex != -1)
                {
                    _index = prevIndex;
                    prevIndex = -1;
                }

                _option = new List<MenuOption>();

                int middle = OpenGL.INNER_WIDTH / 2 - 102;
                middle += 105;
            }

            _list = new List<MenuList>();

            int i = 0;
            int j = 0;

            int count = Max;
            float height = (((float)(OpenGL.INNER_HEIGHT - 60 - 55)) / count) - 10;

            // Unlocked teams whose squads have fewer than Parent.Expected players are removed.
            // Keys are collected first because a Dictionary cannot be changed while it is being
            // enumerated.
            Dictionary<String, Team> keyValuePairs = TeamManager.Instance.UnlockedTeamList;
            List<String> removeList = new List<string>();

            foreach (String key in keyValuePairs.Keys)
            {
                if (keyValuePairs[key].Players.Count < Parent.Expected)
                {
                    removeList.Add(key);
                }
            }

            foreach(string s in removeList)
            {
                keyValuePairs.Remove(s);
            }

            int count2 = 0;
            foreach (String key in keyValuePairs.Keys)
            {
                if(TeamManager.Instance.TeamList[key].Type == this.type)
                {
                    count2++;
                }
            }

            // fullList collects every remaining key whatever its type, so an override index in
            // Process can point at a team of any type.
            foreach (String key in keyValuePairs.Keys)
            {
                if (!this.fullList.Contains(key))
                    this.fullList.Add(key);

                MenuList item;

                // Row j sits BUTTON_HEIGHT + 5 below row j-1, starting at y = 60. For example, the
                // third matching team (j = 2) has its top at 60 + 2 * (BUTTON_HEIGHT + 5).
                item = new MenuListImage(60,
                                         60 + j * (UICore.BUTTON_HEIGHT + 5),
                                         OpenGL.INNER_WIDTH - 60,
                                         60 + j * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT,
                                        key,
                                        j,
                                        "flags",
                                        "flags",
                    TeamManager.Instance.TeamList[key].Animation.ToUpper()
                    ) { Center = false };

                // Highlighting comes from the selected list, so keyboard toggles show up after the
                // next rebuild.
                if (selected.Contains(key))
                    item.Selected = true;

                // Rows are built for every key, but only teams of the current type take a slot and
                // advance j.
                if (TeamManager.Instance.TeamList[key].Type == this.type)
                {
                    if (!onlyList)
                        _option.Add(item);
                    j++;
                }
                if (TeamManager.Instance.TeamList[key].Type == this.type)
                {
                    i++;
                }
            }

            // Scrolling is applied through the base class's first visible index, taken from start.
            _first = start;
        }

        /// <summary>
        /// Team keys in the order first seen by CreateMenu, used to turn an override index into a
        /// team.
        /// </summary>
        public List<string> fullList = new List<string>();
        /// <summary>
        /// Makes the first Process call build the menu and apply any override index once.
        /// </summary>
        private bool firstRun = true;

        public GameStateTeamSelection() : base()
        {
            enterAnimate = false;

            // Created here because CreateMenu reads it to mark selected rows.
            selected = new List<String>();
        }

        public override void Process(float ms, int overrideIdx)
        {
            if (firstRun)
            {
                firstRun = false;
                CreateMenu();
                // An override index selects the team at that position in fullList and makes it the
                // server team. A second team can only be present if selected already held one.
                if (overrideIdx != -1 && overrideIdx < fullList.Count)
                {
                    selected.Add(fullList[overrideIdx]);

					TeamManager.Instance.ServerTeam = selected[0];
					if (selected.Count > 1)
					{
						TeamManager.Instance.ClientTeam = selected[1];
					}
                }
            }
            // Index 9999 commits both chosen teams as human keyboard sides and goes straight to
            // lineup selection. It needs two entries in selected.
            if(overrideIdx == 9999)
            {
                Parent.BattingTeam = selected[0];
                Parent.BowlingTeam = selected[1];

                TeamManager.Instance.ServerTeam = selected[0];
                TeamManager.Instance.ClientTeam = selected[1];

                TeamManager.Instance.Controls.Clear();
                TeamManager.Instance.Set(this.selected[0], TeamManager.Control.HumanKeyboard);
                TeamManager.Instance.Set(this.selected[1], TeamManager.Control.HumanKeyboard);

                Parent.SimulateFromStart = false;
                Parent.AddState(new GameStateLineupSelection(true), false);

                return;
            }

            UpdateOptionIndex();
            UpdateOptionIndexByKey();

            // Moving the mouse returns control to the pointer, so the keyboard branch below is
            // skipped.
            if (SDL.MouseMoved)
            {
                keyPressed = false;
            }

            if (keyPressed)
            {
                if (!ignoreSelect)
                {
                    // With no option under the cursor, Enter toggles the list row under the
                    // keyboard cursor. _listIndex is absolute, so start is subtracted to index the
                    // visible rows.
                    if (_index == -1)
                    {
                        if (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER))
                        {

                            if (!selected.Contains(_list[_listIndex - start].Text))
                            {
                                // A third team is not added by keyboard: one must be removed
                                // first.
                                if (selected.Count < 2)
                                {
                                    selected.Add(_list[_listIndex - start].Text);
                                    SDL.Clear();
                                }
                            }
                            else
                            {
                                if (_index == -1)
                                {
                                    if (selected.IndexOf(_list[_listIndex - start].Text) > -1)
                                    {
                                        selected.Remove(_list[_listIndex - start].Text);
                                        SDL.Clear();
                                    }
                                }
                            }
                        }
                    }
                }

                ignoreSelect = false;

                if (keyPressed)
                {
                    // A full rebuild happens only when the cursor has moved away from the saved
                    // index. Otherwise only the list is rebuilt.
                    CreateMenu(_index != prevIndex);
                }
            }

            UpdateListIndex(0);
            ProcessESC(true);

            // A click on an option flips the row's highlight and then brings selected in line with
            // it, adding the team only while fewer than two are chosen.
            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear();
                string value = _option[_index].Text;

                MenuList ml = ((MenuList)_option[_index]);

                ml.Selected = !ml.Selected;

                if (ml.Selected)
                {
                    if (!selected.Contains(value))
                    {
                        if (selected.Count < 2)
                        {
                            selected.Add(value);
                        }
                    }
                }
                else
                {
                    if (selected.Contains(value))
                    {
                        if (selected.IndexOf(value) > -1)
                        {
                            selected.Remove(value);
                        }
                    }
                }

                // Keeps at most two teams by dropping the oldest first.
                while (selected.Count > 2)
                {
                    selected.RemoveAt(0);
                }

                // Rebuilt so row highlights follow selected again, for example when an add was
                // refused because two teams were already chosen.
                CreateMenu();
            }
            else if (SDL.LeftButton && _index != -1 && !keyPressed || SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER))
            {
                // Reached on a fresh Enter press, since a click with an option under the cursor is
                // handled by the branch above.
                SDL.Clear();

                switch(_index)
                {
                    case 0:
                        {
                            if (start > 0)
                            {
                                start--;
                                bar?.SetValue(start);
                                CreateMenu();
                            }
                        }
                        break;
                    // Scrolling down stops once the last of the teams of this type in TeamList is
                    // on the page. With 14 such teams and a page of 10, start can reach 4.
                    case 1:
                        {
                            int count = Max;

                            int count2 = 0;
                            foreach (String key in TeamManager.Instance.TeamList.Keys)
                            {
                                if (TeamManager.Instance.TeamList[key].Type == this.type)
                                {
                                    count2++;
                                }
                            }
                            if (start + count < count2)
                            {
                                start++;
                                bar?.SetValue(start);
                                CreateMenu();
                            }
                        }
                        break;
                    case 2:
                        {
                            // Continues only when exactly two teams are chosen.
                            if (selected.Count == 2)
                                Next(overrideIdx);
                        }
                        break;
                    case 3:
                        {
                            this.ModalRenderFadeOut(() =>
                            {
                                Parent.AddState(new GameStateVenueSelection(), false);
                            });
                        }
                        break;
                    case 5:
                        {
                            // Moves to the next of three type values, wrapping to 0. IPL is
                            // replaced by Domestic, and the list restarts at the top.
                            type = (Team.TeamType)(((int)type + 1) % 3);
                            if (type == Team.TeamType.IPL)
                            {
                                type = Team.TeamType.Domestic;
                            }
                            start = 0;
                            bar = null;
                            CreateMenu();
                        }
                        break;
                    case 1000:
                        {
                            // Clears the choice and rebuilds so no row stays highlighted.
                            selected.Clear();
                            CreateMenu();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Assigns batting and bowling from selected in order and gives the batting side to the
        /// keyboard and the bowling side to the CPU. It needs two entries in selected.
        /// </summary>
        private void Next(int overrideIdx = -1)
        {
            Parent.BattingTeam = selected[0];
            Parent.BowlingTeam = selected[1];

            TeamManager.Instance.Controls.Clear();
            TeamManager.Instance.Set(selected[0], TeamManager.Control.HumanKeyboard);
            TeamManager.Instance.Set(selected[1], TeamManager.Control.CPU);

            // With an override index, control settings are applied without the fade-out and the
            // push of control selection.
            if (overrideIdx == -1)
            {
                ModalRenderFadeOut(() =>
                {
                    Parent.AddState(new GameStateControlSelection(), false);
                });
            }
        }

        public override void ProcessInput(float ms)
        {
            Process(ms, -1);
        }

        /// <summary>
        /// Rows per page, used as the step when checking whether scrolling down is allowed.
        /// </summary>
        public int Max
        {
            get
            {
                return 10;
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            // While a different state is on top of Parent's stack, a progress message is drawn
            // instead of the menu.
            if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateTeamSelection))
            {
                UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0);
                return;
            }

            BackgroundManager.Instance.Draw(this);
            // BACK appears only when there is a state to return to, and OK is enabled only with
            // two teams chosen. OK calls Next without an override, so it fades out to control
            // selection.
            UIHeaderManager.Instance.ShowHeader("SELECT TEAMS", true,
                (Parent.State.Count > 0) ? "BACK" : null, true, new Action(() =>
                {
                    this.ForceESC();
                }),
                "OK", selected.Count == 2, new Action(() =>
                {
                    Next();
                }), AnimatingOut);

            RenderBase(ms);
            ShowBackButton();
            RenderCursor();
            RenderBack(ms);

            ProcessFadeIn();
        }
    }
}
