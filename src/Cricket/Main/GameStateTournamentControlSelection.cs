/*
 * Lets the player switch each tournament team between computer and human control, then fills every
 * empty squad before the tournament starts. CreateMenu lists one row per team across all pools of
 * Parent.TeamList, with a cpu or keyboard icon, and a click toggles that team's Control and
 * rebuilds the list. The OK header button calls Next, which auto-selects squads for computer teams
 * and opens a squad selection screen for one human team at a time, calling itself again when that
 * screen finishes. When no squad screen is left, all states are removed, fixtures are generated
 * unless a domestic league is set, and the tournament view is added.
 */
using System;
using System.Collections.Generic;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateTournamentControlSelection : GameStateMenu
    {
        public GameStateTournamentControlSelection()
        {
            // firstRun defers loading the team database to the first ProcessInput.
            firstRun = true;

            enterAnimate = false;

            // If Parent is still null here the list stays empty; ProcessInput rebuilds it when it
            // finds no options.
            CreateMenu();
        }

        int start;
        MenuTrackBar bar;
        /// <summary>
        /// Appends whole copies of p until inp is at least l long, so the result can run past l
        /// when p is longer than one character.
        /// </summary>
        string Pad(string inp, int l, string p)
        {
            for (; inp.Length < l; inp += p) ;

            return inp;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();
            _list = new List<MenuList>();

            if (Parent != null)
            {
                int j = 1;

                int z = 0;
                int ww = 0;

                int top = 10;
                float hh = (OpenGL.INNER_HEIGHT - 90 - 55) / (float)(top) - 10;

                int l = 0;
                foreach(string p in Parent.TeamList.Keys)
                {
                    foreach(string t in Parent.TeamList[p].Keys)
                    {
                        string tt = p + ": " + t;
                        if (tt.Length > l)
                            l = tt.Length;
                    }
                }

                // Rows are numbered across all pools in iteration order; with BUTTON_HEIGHT 40,
                // the third team (z = 2) spans y 150 to 190.
                foreach (string p in Parent.TeamList.Keys)
                {
                    foreach (string t in Parent.TeamList[p].Keys)
                    {
                        // Any control other than CPU shows the keyboard icon.
                        string ct = "humankeyboard";
                        if (Parent.TeamList[p][t].Control == TeamManager.Control.CPU)
                            ct = "cpu";

                        // The text holds the team name before the || marker, and ProcessInput
                        // splits on it to find the team again.
                        MenuOption mo = new MenuOption(60, 60 + z * (UICore.BUTTON_HEIGHT + 5), OpenGL.INNER_WIDTH - 60, 60 + z * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, t + "||icon:gui/gui/" + ct, z, false);
                        mo.Center = false;
                        mo.iconSprite = "flags";
                        mo.iconSheet = "flags";
                        // The flag icon frame comes from the team's Animation name in upper case.
                        mo.iconAnimation = TeamManager.Instance.TeamList[t].Animation.ToUpper();
                        mo.Center = false;

                        _option.Add(mo);
                        j++;
                        ww++;
                        z++;
                    }
                }
            }
        }


        public override void ProcessInput(float ms)
        {
            if (_option.Count == 0)
                CreateMenu();

            if (firstRun)
            {
                firstRun = false;
                TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB);
            }

            UpdateOptionIndex();
            UpdateListIndex(0);

            ProcessESC(true);

            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear(false);
                // The team name is taken from the row text, and the first pool that contains it
                // gives the TeamList entry.
                string[] tt = _option[_index].Text.Split(new string[] { "||" }, StringSplitOptions.None);
                string t = tt[0].Trim();

                string p = null;
                foreach (string r in Parent.TeamList.Keys)
                {
                    if (Parent.TeamList[r].ContainsKey(t))
                    {
                        p = r;
                        break;
                    }
                }

                // Adding one modulo 2 flips between the enum values 0 and 1.
                Parent.TeamList[p][t].Control = (TeamManager.Control)(((int)Parent.TeamList[p][t].Control + 1) % 2);

                // The rows are rebuilt so the icon shows the new control.
                CreateMenu(false);
                return;
            }
        }

        private bool HumanSquadPending()
        {
            // Domestic leagues never wait for human squads.
            if (!string.IsNullOrEmpty(Parent.DomesticLeague))
                return false;
            foreach (string pool in Parent.Teams.Keys)
                foreach (string team in Parent.Teams[pool].Keys)
                    if (TeamManager.Instance.TeamList[team].Squad.Count == 0 && Parent.TeamList[pool][team].Control == TeamManager.Control.HUMAN_PLAYER)
                        return true;
            return false;
        }

        /// <summary>
        /// Can run several times: squads filled by earlier calls are skipped, because only teams
        /// with an empty Squad are handled.
        /// </summary>
        public void Next(float ms)
        {
            bool squadScreenOpened = false;

            foreach(string pool in Parent.Teams.Keys)
            {
                foreach(string team in Parent.Teams[pool].Keys)
                {
                    if(TeamManager.Instance.TeamList[team].Squad.Count == 0)
                    {
                        if(string.IsNullOrEmpty(Parent.DomesticLeague) && Parent.TeamList[pool][team].Control == TeamManager.Control.HUMAN_PLAYER)
                        {
                            // One squad screen at a time; the others open after it finishes.
                            if (squadScreenOpened)
                                continue;
                            squadScreenOpened = true;
                            GameStateSquadSelection state = new GameStateSquadSelection(false, team, pool);
                            state.Parent = Parent;
                            // The modal below drives the squad screen each frame until its Done
                            // flag is set, then removes itself.
                            state.ModalRenderFadeIn(() =>
                            {
                                Action modal1 = null;
                                modal1 = Game.AddModal(() =>
                                {
                                    if(state.Done)
                                    {
                                        state.ModalRenderFadeOut(() =>
                                        {
                                            this.fadedOut = false;

                                            // If another human team still lacks a squad, Next runs
                                            // again to open its screen before the tournament
                                            // starts.
                                            if (HumanSquadPending())
                                            {
                                                Next(ms);
                                                return;
                                            }

                                            // transition to series
                                            Parent.RemoveAllStates();
                                            if ((Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0))
                                            {
                                                Parent.GenerateFixtures(Parent.SeriesGames);
                                            }

                                            Parent.AddState(new GameStateTournamentView());
                                        });

                                        Game.RemoveModal(modal1);
                                        return;
                                    }
                                    
                                    // A computer team without manual selection is processed
                                    // without drawing; otherwise the screen is drawn in 2D each
                                    // tick.
                                    if(Parent.TeamList[pool][team].Control == TeamManager.Control.CPU && !OptionsManager.Instance.ManualSelect)
                                    {
                                        state.ProcessInput(ms);
                                    }
                                    else
                                    {
                                        OpenGL.Init2D(true);
                                        state.ProcessInput(ms);
                                        state.ProcessVisual(ms, ms);
                                        OpenGL.Update();
                                        OpenGL.Stop2D();
                                    }

                                    SDL.Update();
                                    UICore.DoEvents();
                                });
                                
                            });
                        }
                        else
                        {
                            // automatically select squad
							GameStateSquadSelection state = new GameStateSquadSelection(false, team, pool);
							state.Parent = Parent;
                            // Computer teams, and every team in a domestic league, get an
                            // automatic squad copied into a new list on the TeamManager entry.
                            state.AutoSelect();

							TeamManager.Instance.TeamList[team].Squad = new List<string>();
                            foreach (string s in state.selected)
                            {
                                TeamManager.Instance.TeamList[team].Squad.Add(s);
                            }
                        }
                    }
                }
            }

            // When no squad screen was opened, the tournament starts straight away.
            if(!squadScreenOpened)
            {
                ModalRenderFadeOut(() =>
                {
                    Parent.RemoveAllStates();
                    if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0)
                    {
                        Parent.GenerateFixtures(Parent.SeriesGames);
                    }
                    Parent.AddState(new GameStateTournamentView());
                });
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {

            if (fadedOut || IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            // Once another state is on top, only a progress message is drawn while the change
            // completes.
            if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateTournamentControlSelection))
            {
                UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0);
                // transitioning
                return;
            }

            BackgroundManager.Instance.Draw(this);

            UIHeaderManager.Instance.ShowHeader("SELECT TEAM CONTROLS", true, "Back", true, () =>
            {
                ForceESC();
            }, "OK", true, () =>
            {
                // OK starts filling squads through Next.
                Next(ms);
            }, AnimatingOut);

            RenderBase(ms);

            ShowBackButton();
            RenderCursor();
            RenderBack(ms);

            ProcessFadeIn();
        }
    }
}
