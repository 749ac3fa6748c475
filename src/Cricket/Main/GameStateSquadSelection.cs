using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    /// <summary>
    /// Screen for picking a tournament team's squad of Parent.SquadSize players from its player
    /// list; OK makes the choice the team's squad. The control selection runs it in a modal until
    /// Done, or calls AutoSelect and copies selected itself.
    /// </summary>
    [Serializable]
    public class GameStateSquadSelection : GameStateMenu
    {
        private string team;
        private string pool;
        private int done = 0;
        private bool managing = false;

        public List<string> selected = new List<string>();

        public bool Done
        {
            get { return done > 0; }
        }

        public GameStateSquadSelection(bool load, string team, string pool)
        {
            enterAnimate = false;

            this.team = team;
            this.pool = pool;
            firstRun = true;
            if (load)
            {
                TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB);
            }
        }

        /// <summary>
        /// The squad can't be larger than the team's player list.
        /// </summary>
        private int Size
        {
            get { return Math.Min(Parent.SquadSize, TeamManager.Instance.TeamList[team].Players.Count); }
        }

        /// <summary>
        /// Takes the players with the best batting (Timing) or bowling (Skill) rating; when no
        /// keeper made it, the best keeper takes the last place.
        /// </summary>
        public void AutoSelect()
        {
            List<string> players = new List<string>(TeamManager.Instance.TeamList[team].Players);
            players.Sort((a, b) => Rating(b).CompareTo(Rating(a)));

            selected = players.GetRange(0, Size);

            if (selected.Count > 0 && !selected.Exists(p => PlayerDescriptionManager.Instance.List[p].Keeper))
            {
                string keeper = players.Find(p => PlayerDescriptionManager.Instance.List[p].Keeper);
                if (keeper != null)
                {
                    selected[selected.Count - 1] = keeper;
                }
            }
        }

        private float Rating(string player)
        {
            PlayerDescription pd = PlayerDescriptionManager.Instance.List[player];
            return Math.Max(pd.OriginalTiming, pd.OriginalSkill);
        }

        public void Next()
        {
            TeamManager.Instance.TeamList[team].Squad = new List<string>(selected);
            done = 1;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();
            List<string> players = TeamManager.Instance.TeamList[team].Players;

            for (int i = 0; i < players.Count; i++)
            {
                PlayerDescription desc = PlayerDescriptionManager.Instance.List[players[i]];
                MenuList ml = new MenuListValueColumns(
                    60, 90 + (i * (UICore.BUTTON_HEIGHT + 5)),
                    OpenGL.INNER_WIDTH - 60, 90 + (i * (UICore.BUTTON_HEIGHT + 5)) + UICore.BUTTON_HEIGHT, players[i],
                    i, new string[] { "BATTING", "BOWLING" }, new object[] { (object)(desc.Timing / 100f), (object)(desc.Skill / 100f) }, new float[] { 100, 100 });
                ml.Center = false;
                ml.Selected = selected.Contains(players[i]);
                _option.Add(ml);
            }

            // Column headers over the first row, as the bowler selection has them.
            int x = ((MenuListValueColumns)_option[0]).ColumnStart;
            _option.Insert(0, new MenuOption(x, 60, x + 100, 85, "BATTING", -1, true) { overrideColor = System.Drawing.Color.DarkSlateGray });
            x = ((MenuListValueColumns)_option[1]).GetColumnStart(1);
            _option.Insert(1, new MenuOption(x, 60, x + 100, 85, "BOWLING", -1, true) { overrideColor = System.Drawing.Color.DarkSlateGray });
            x = OpenGL.INNER_WIDTH / 2 - 102;
            int y = 90 + players.Count * (UICore.BUTTON_HEIGHT + 5);
            _option.Add(new MenuOption(x, y + 5, x + 100, y + 35, "LOAD", 1000));
            _option.Add(new MenuOption(x + 105, y + 5, x + 205, y + 35, "SAVE", 1001));
        }

        public override void ProcessInput(float ms)
        {
            // A computer team is picked at once unless manual selection is switched on.
            if (Parent.TeamList[pool][team].Control == TeamManager.Control.CPU && !OptionsManager.Instance.ManualSelect)
            {
                AutoSelect();
                Next();
                return;
            }

            // The squad files screen on top runs in this screen's frame; back from it, the
            // loaded squad shows.
            if (Parent.PeekIntoState is GameStateSquadManagement)
            {
                Parent.PeekIntoState.ProcessInput(ms);
                return;
            }
            if (firstRun || managing)
            {
                firstRun = managing = false;
                CreateMenu();
            }

            UpdateOptionIndex();

            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear();

                if (_index >= 1000)
                {
                    // The squad files screen loads into (type 1) or saves (type 0) this list.
                    managing = true;
                    Parent.AddState(new GameStateSquadManagement(_index == 1000 ? 1 : 0, selected, team), false);
                    return;
                }
                // Row indices are positions in the player list; a full squad takes no one more.
                string player = TeamManager.Instance.TeamList[team].Players[_index];
                if (selected.Contains(player))
                {
                    selected.Remove(player);
                }
                else if (selected.Count < Size)
                {
                    selected.Add(player);
                }
                _index = -1;
                CreateMenu();
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (Parent.PeekIntoState is GameStateSquadManagement)
            {
                Parent.PeekIntoState.ProcessVisual(ms, ms2);
                return;
            }
            BackgroundManager.Instance.Draw(this);
            UIHeaderManager.Instance.ShowHeader(team + " - SELECT SQUAD " + selected.Count + "/" + Size, true, "Auto", true, () =>
            {
                AutoSelect();
                CreateMenu();
            }, "OK", selected.Count == Size, () =>
            {
                Next();
            }, GameState.AnimatingOut);

            RenderBase(ms);

            RenderCursor();
        }
    }
}
