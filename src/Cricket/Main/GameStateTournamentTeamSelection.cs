/*
 * Lets the player pick a set number of teams for a tournament from the unlocked teams of one type,
 * then splits those picks into lettered pools. The menu is built on the first ProcessInput call
 * and rebuilt after every click, with each option's selection mark restored from the selected
 * list. ProcessVisual enables the header's OK button only when the pick count equals the target.
 * OK calls Next, which fades out, adds the picks to pools as CPU-controlled teams, and then either
 * pushes the pool selection state or, for a single pool, generates fixtures and pushes the control
 * selection state.
 */
using gfx = OpenTK.Graphics.OpenGL.GL;
using System;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using SkiaSharp;
using Cricket.Resources;
using Cricket.Main.UI;
using SkiaSharp.Views.Android;
using sdl = Utility.Input.SDL;
using System.Collections.Generic;
using Utility;
using ags = Cricket.Main.GameObject.BackgroundManager;
using Utility.Graphics;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateTournamentTeamSelection : GameStateMenu
    {
        private int start;
        /// <summary>
        /// Names of the picked teams in click order, so the oldest pick is at index 0 and is
        /// dropped first when the limit is passed.
        /// </summary>
        private List<string> selected;
        public List<string> fullList = new List<string>();
        /// <summary>
        /// Number of teams the tournament needs, set by the constructor and used both as the pick
        /// limit and by Next to size the pools.
        /// </summary>
        private int teams;
        private MenuTrackBar bar;
        /// <summary>
        /// Only teams of this type are listed as options.
        /// </summary>
        private GameObject.Team.TeamType type;

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            var teamList = TeamManager.Instance.UnlockedTeamList;

            // Teams that cannot field Parent.Expected players are collected first and then removed
            // in a second pass, so they never get an option.
            var toRemove = new List<string>();
            foreach (var pair in teamList.Keys)
                if (teamList[pair].Players.Count < Parent.Expected)
                    toRemove.Add(pair);

            foreach (var pair in toRemove)
                teamList.Remove(pair);

            int categoryCount = 0;
            foreach (var pair in teamList.Keys)
                if (TeamManager.Instance.TeamList[pair].Type == type)
                    categoryCount++;

            int j = 0;
            int off = 0;
            foreach (var pair in teamList.Keys)
            {
                fullList.Add(pair);
                // Rows are stacked by off, which counts only listed teams, so each row starts
                // BUTTON_HEIGHT + 5 below the previous one; the third listed team (off 2) starts
                // at y = 60 + 2 * (BUTTON_HEIGHT + 5).
                MenuList option = new MenuListImage(60,
                    60 + (off * (UICore.BUTTON_HEIGHT + 5)), global::Utility.Graphics.OpenGL.INNER_WIDTH - 60,
                    60 + (off * (UICore.BUTTON_HEIGHT + 5)) + UICore.BUTTON_HEIGHT, pair,
                    off, "flags", "flags", TeamManager.Instance.TeamList[pair].Animation.ToUpper())
                { Center = false };

                if (selected.Contains(pair))
                    option.Selected = true;

                // Options for other team types are built but not added, and they do not move the
                // row offset.
                if (TeamManager.Instance.TeamList[pair].Type == type)
                {
                    _option.Add(option);
                    off++;
                }

                if (TeamManager.Instance.TeamList[pair].Type == type)
                    j++;
            }
        }

        public GameStateTournamentTeamSelection(int t)
        {
            enterAnimate = false;
            teams = t;
            selected = new List<string>();

            // Menu creation waits for the first ProcessInput call through firstRun.
            firstRun = true;
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                firstRun = false;
                CreateMenu(false);
            }

            UpdateOptionIndex();
            UpdateListIndex(0);

            ProcessESC(true);

            if (sdl.LeftButton && _index != -1)
            {
                sdl.Clear();
                string team = _option[_index].Text as string;
                MenuListImage item = (MenuListImage)_option[_index];
                // Clicking a highlighted option toggles that team, and the selected list is
                // updated to match.
                item.Selected = !item.Selected;

                if (item.Selected)
                {
                    if (!selected.Contains(team))
                        selected.Add(team);
                }
                else
                {
                    if (selected.Contains(team))
                        selected.Remove(team);
                }

                // Going over the limit evicts the oldest picks. With teams = 2 and picks [A, B],
                // clicking C gives [A, B, C], which is trimmed to [B, C].
                while (selected.Count > teams)
                    selected.RemoveAt(0);

                // The menu is rebuilt so every option's mark matches the trimmed list, which
                // clears the mark on an evicted team.
                CreateMenu(false);
            }
        }

        public void Next()
        {
            ModalRenderFadeOut(() =>
            {
                // current walks through selected in order, so the first picks fill pool A, the
                // next fill pool B, and so on.
                int current = 0;
                // Integer division: with 8 picks and 3 pools the step is 2, and the 2 remaining
                // picks go one each to the first pools. With 8 picks and 2 pools, each pool
                // gets 4 teams.
                int step = teams / Parent.TournamentPools;
                Parent.ClearTeam();
                for (int i = 0; i < Parent.TournamentPools; i++)
                {
                    // Pools are named A, B, C and onward from character code 65.
                    string pool = ((char)(65 + i)) + "";
                    for (int j = 0; j < step + (i < teams % Parent.TournamentPools ? 1 : 0); j++)
                    {
                        Parent.AddTeam(pool, selected[current], TeamManager.Control.CPU);
                        TeamManager.Instance.TeamList[selected[current]].Squad.Clear();
                        current++;
                    }
                }

                // With several pools the next state handles pool assignment. With one pool,
                // fixtures are generated here straight away.
                if (Parent.TournamentPools > 1)
                    Parent.AddState(new GameStateTournamentPoolSelection());
                else
                {
                    Parent.GenerateFixtures(Parent.SeriesGames);
                    Parent.AddState(new GameStateTournamentControlSelection());
                }
            });
        }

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
            else if (Parent.State.Count > 0 &&
                Parent.PeekIntoState.GetType() != typeof(GameStateTournamentTeamSelection))
            {
                UI.UICore.ShowProgress(0, 1, "Doing some plumbing",
                    Parent.Index == -1 || Parent.Child.Count > 0);
                return;
            }

            ags.Instance.Draw(this);
            // OK is enabled only when exactly teams picks are held, and Next relies on this
            // because it reads that many entries from selected.
            UI.UIHeaderManager.Instance.ShowHeader("SELECT TEAMS", true, Parent.State.Count > 0 ? "BACK" : null,
                true,
                new System.Action(() =>
            {
                ForceESC();
            }), "OK",
            selected.Count == teams, () => Next(), state: AnimatingOut);

            RenderBase(ms);

            ShowBackButton();
            RenderCursor();
            RenderBack(ms);

            ProcessFadeIn();
        }
    }
}
