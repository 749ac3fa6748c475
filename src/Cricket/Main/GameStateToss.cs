/*
 * Runs the coin toss before a match: a HEADS/TAILS menu over two rendered coins, a random draw of
 * the winner, and the hand-off to the next screen. Process drives everything; for a simulated
 * fixture it draws the winner on its first call, otherwise it waits for a click on HEADS or TAILS,
 * animates out and lets ProcessToss set the winner. Once IsDone is set, ProcessVisual shows the
 * result, and the next input (or ShouldSkip) sends a human or managed winner to
 * GameStateChooseBatOrField and otherwise starts the match under a GameStateVersus. The odds
 * depend on which sides the computer runs, and in the branches where it decides, the computer's
 * bat-or-field choice is made through MakeCPUChoose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources.Maths;
using Cricket.Utility.Maths;
using CricketHeroesAndroid.Resources2.Maths;

using OpenTK.Graphics.ES11;
using Resources.Models;
using Utility.Graphics;
using Utility.Input;
using Random = Cricket.Resources.Maths.Random;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateToss : GameStateMenu
    {
        /// <summary>
        /// Coin mesh, built on the first visual frame and used for both coin renders.
        /// </summary>
        AnimatedModel coin;
        /// <summary>
        /// Loads coin.obj, then triangulates, fixes and centres it and wraps it in an AnimatedModel
        /// tinted silver; after the first call the null check makes the per-frame calls from
        /// ProcessVisual do nothing.
        /// </summary>
        void LoadCoinModel()
        {
            if (coin == null)
            {
                GameObject.IsoModel group = new GameObject.IsoModel();
                group.LoadOBJ ("models" + Game.PATH_SEPARATOR + "misc" + Game.PATH_SEPARATOR + "coin.obj", "");
                group = group.Triangulate (0.001f);
                group.Fix ();
                group.Center ();
                coin = new AnimatedModel(group, false);
				coin.SetColour(Color.Silver);
            }
        }

        /// <summary>
        /// Ease values used as the x offsets of the two coins; they are NonSerialized, so after
        /// deserialization they are null and ProcessVisual rebuilds them.
        /// </summary>
        [NonSerialized]EaseWatcher watcher1, watcher2;
        bool wait = true;
        public GameStateToss() : base()
		{
            // The menu is built here so the HEADS and TAILS options exist before the first frame;
            // firstRun lets Process run the simulated draw once.
            CreateMenu();
            firstRun = true;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            // A saved prevIndex is restored into the selection once and then reset to -1, so later
            // rebuilds keep the current index.
            if (prevIndex != -1)
            {
                _index = prevIndex;
                prevIndex = -1;
            }

            _option = new List<MenuOption>();
            int y =  OpenGL.INNER_HEIGHT / 2 + 100;

            // Both buttons sit on one row centred on the screen: with INNER_WIDTH 800,
            // BUTTON_WIDTH 200 and padding 20, w is 420, HEADS spans 190 to 390 and TAILS 410 to
            // 610.
            int w = UICore.BUTTON_WIDTH * 2 + UICore.BUTTON_PADDING;

            int x = OpenGL.INNER_WIDTH / 2 - w / 2;

            // Option ids 1 and 2 match the cases in Process that start the toss.
            _option.Add(new MenuOption(x, y, x + UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "HEADS", 1));
            x += UICore.BUTTON_WIDTH + UICore.BUTTON_PADDING;
            _option.Add(new MenuOption(x, y, x + UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "TAILS", 2));
        }

        /// <summary>
        /// Draws the toss outside the menu as a 50/50 pick, after which the computer chooses for
        /// the winner; in a career match that is being played, the result is shown as a modal
        /// message.
        /// </summary>
        public void Auto()
        {
            // decide toss
            if (Random.Rand.NextDouble() > 0.5)
            {
                Parent.WonToss = Parent.BowlingTeam;
                TeamManager.Instance.MakeCPUChoose(Parent);
            }
            else
            {
                Parent.WonToss = Parent.BattingTeam;
                TeamManager.Instance.MakeCPUChoose(Parent);
            }

            if (Parent.IsCareer && Parent.ShouldPlay)
                Parent.ModalMessage(Parent.WonToss + " has won the toss and will " + (Parent.Choices == TeamManager.Choice.Bat ? "bat" : "field"), "TOSS");
        }

        /// <summary>
        /// ProcessInput calls this with overrideIdx -1; the value 9999 skips the toss and replaces
        /// this state with the bat-or-field choice.
        /// </summary>
        public override void Process(float ms, int overrideIdx)
        {
            if (overrideIdx == 9999)
            {
                Parent.RemoveState();
                Parent.AddState(new GameStateChooseBatOrField(), false);
                return;
            }
            // Simulated fixtures draw the winner on the first call only and skip the menu by
            // marking the state done.
            if (firstRun && TeamManager.Instance.IsSimulated(Parent))
            {
                firstRun = false;

                bool bat          = TeamManager.Instance.Controls[Parent.BattingTeam] == TeamManager.Control.CPU;
                bool bowl         = TeamManager.Instance.Controls[Parent.BowlingTeam] == TeamManager.Control.CPU;
                // True only when both sides are computer-run and neither is managed.
                bool automateToss = TeamManager.Instance.Controls[Parent.BattingTeam] == TeamManager.Control.CPU && TeamManager.Instance.Controls[Parent.BowlingTeam] == TeamManager.Control.CPU &&
                                   !TeamManager.Instance.IsManagedBatting(Parent) && !TeamManager.Instance.IsManagedBowling(Parent);

                if(automateToss)
                {
                    if (Random.Rand.NextDouble() > 0.5)
                    {
                        Parent.WonToss = Parent.BowlingTeam;
                        TeamManager.Instance.MakeCPUChoose(Parent);
                    }
                    else
                    {
                        Parent.WonToss = Parent.BattingTeam;
                        TeamManager.Instance.MakeCPUChoose(Parent);
                    }
                }
                else if(bat)
                {
                    // With the computer batting, a draw above 0.10 gives the toss to the bowling
                    // side about 90% of the time; the computer chooses only in the other 10%, when
                    // it wins.
                    if (Random.Rand.NextDouble() > 0.10)
                    {
                        // win the field
                        Parent.WonToss = Parent.BowlingTeam;
                    }
                    else
                    {
                        Parent.WonToss = Parent.BattingTeam;

                        TeamManager.Instance.MakeCPUChoose(Parent);
                    }
                }
                else if(bowl)
                {
                    // The mirror case: the computer's bowling side wins about 10% of the time,
                    // with the computer choosing only then.
                    if (Random.Rand.NextDouble() < 0.10)
                    {
                        Parent.WonToss = Parent.BowlingTeam;
                        TeamManager.Instance.MakeCPUChoose(Parent);
                    }
                    else
                    {
                        Parent.WonToss = Parent.BattingTeam;
                    }
                }
                else
                {
                    // Neither side is computer-run, so the draw is fair and no choice is made
                    // here.
                    if (Random.Rand.NextDouble() > 0.5)
                    {
                        Parent.WonToss = Parent.BattingTeam;
                    }
                    else
                    {
                        Parent.WonToss = Parent.BowlingTeam;
                    }
                }

                // Setting IsDone sends later calls past the menu to the result handling below.
                IsDone = true;
                return;
            }

            if (!IsDone)
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();

                ProcessESC();
                // A click needs a highlighted option and no held key, and Enter counts only on the
                // frame it goes down.
                if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear(false);

                    switch (_index)
                    {
                        // select back
                        case 0:
                            // Index 0 is the back option: animate out, then pop this state.
                            AnimateOut(ProcessVisual, () =>
                            {
                                Parent.RemoveState();
                            });

                            break;

                        // select option
                        case 1:
                        case 2:

                            // && binds tighter than ||, so isCPU is true when either side is
                            // computer-run and not managed.
                            bool isCPU   = TeamManager.Instance.Controls[Parent.BattingTeam] == TeamManager.Control.CPU
                                      && !TeamManager.Instance.IsManagedBatting(Parent) ||
                                           TeamManager.Instance.Controls[Parent.BowlingTeam] == TeamManager.Control.CPU
                                      && !TeamManager.Instance.IsManagedBowling(Parent);
                            bool bothCPU = TeamManager.Instance.Controls[Parent.BattingTeam] == TeamManager.Control.CPU &&
                                           !TeamManager.Instance.IsManagedBatting(Parent) && 
                                            TeamManager.Instance.Controls[Parent.BowlingTeam] == TeamManager.Control.CPU
                                      && !TeamManager.Instance.IsManagedBowling(Parent);

                            // In a career, if the player captains either side, the toss is treated
                            // as a computer-only one: 50/50 with MakeCPUChoose.
                            if (Parent.IsCareer)
                            {
                                if (Parent.IsCaptainOf(Parent.BattingTeam) || Parent.IsCaptainOf(Parent.BowlingTeam))
                                {
                                    bothCPU = true;
                                }
                            }

                            // Fresh watchers replace the idle ones, so the coins move during the
                            // animate-out; ProcessToss runs only after the animation ends.
                            watcher1 = new EaseWatcher(-35, -120, 1.5f, 20, -120, 1, 5);
                            watcher2 = new EaseWatcher(35, 120, 1.5f, 20, 120, 1, 5);
                            AnimateOut(ProcessVisual, () =>
                            {
                                ProcessToss(bothCPU, isCPU);
                            });

                            break;
                    }
                }

                return;
            }

            // Once the result is showing, any key or button, or ShouldSkip, moves on.
            if (SDL.KeyPressed || SDL.RightButton || SDL.LeftButton || ShouldSkip)
            {
                SDL.Clear(false);
                // The name of the winner's Control is lower-cased and searched for human or
                // manage; such a winner picks bat or field on its own screen.
                if (TeamManager.Instance.Controls[Parent.WonToss].ToString().ToLower().IndexOf("human") != -1 || TeamManager.Instance.Controls[Parent.WonToss].ToString().ToLower().IndexOf("manage") != -1)
                {
                    ModalRenderFadeOut(() =>
                    {
                        Parent.RemoveState();
                        Parent.AddState(new GameStateChooseBatOrField(), false);
                    }, Theme.Dark);

                }
                else
                {
                    // When Parent.Index is not -1 the match is set up at once; otherwise setup is
                    // deferred through the loaders below.
                    if (Parent.Index != -1)
                    {
                        Parent.Test = false;
                        // QuickSim is saved before NewGame and written back after it, with Test
                        // held false around the call, so the value set before the reset is the one
                        // kept.
                        bool qs = Parent.QuickSim;
                        Parent.NewGame();
                        Parent.QuickSim = qs;
                        Parent.Test = true;
                        Parent.RemoveState();


                        if (Parent.QuickSim || Parent.SimulateFromStart)
                        {
                            if (!Parent.SimulateUntilGame)
                                UICore.ShowMessage("Preparing your match", Color.White, false, true, false);
                        }

                        // The versus screen is pushed straight onto the state stack, with its
                        // Parent set by hand.
                        GameStateVersus _gtest = new GameStateVersus();
                        _gtest.Parent = Parent;
                        Parent.State.Push(_gtest);

                    }
                    else
                    {
                        ModalRenderFadeOut(() =>
                        {


                            // Declared null first so the lambda can pass its own handle to
                            // RemoveLoader once it has run.
                            Action loader1 = null;
                            loader1 = Game.AddLoader(() =>
                            {
                                if (!Parent.SimulateUntilGame)
                                {
                                    UICore.ShowProgress(0, 1, "Crunching some numbers before we start");
                                }
                                else
                                {
                                    // When simulating up to the game, an existing quick-sim view
                                    // is shown in place of the progress bar.
                                    if (GameInstance.ActiveInstance.QuickSim && GameInstance.ActiveInstance.simulation != null)
                                        GameInstance.ActiveInstance.simulation.Show();
                                    else
                                        UICore.ShowProgress(0, 1, "Crunching some numbers before we start");
                                }
                                Action loader2 = null;
                                // The match setup runs in a second loader registered from inside
                                // the first, after the progress display call; each loader removes
                                // itself at its end.
                                loader2 = Game.AddLoader(() =>
                                {

                                    Parent.Test = false;

                                    bool qs = Parent.QuickSim;
                                    Parent.NewGame();
                                    Parent.QuickSim = qs;

                                    Parent.Test = true;
                                    Parent.RemoveState();
                                    if (Parent.QuickSim || Parent.SimulateFromStart)
                                    {
                                        if (!Parent.SimulateUntilGame)
                                            UICore.ShowMessage("Preparing your match", Color.White, false, true, false);
                                    }

                                    GameStateVersus _gtest = new GameStateVersus();
                                    _gtest.Parent = Parent;
                                    Parent.State.Push(_gtest);
                                    Game.RemoveLoader(loader2);
                                });

                                Game.RemoveLoader(loader1);
                            });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sets the winner after HEADS or TAILS was clicked; the outcome depends only on the two
        /// control flags and the random draw.
        /// </summary>
        public void ProcessToss(bool bothCPU, bool isCPU)
        {

            // cpu
            if (bothCPU)
            {
                // Next() % 10 > 4 holds for remainders 5 to 9, so each side wins five times in
                // ten.
                if (Random.Rand.Next() % 10 > 4)
                {
                    Parent.WonToss = Parent.BowlingTeam;
                }
                else
                {
                    Parent.WonToss = Parent.BattingTeam;
                }

                TeamManager.Instance.MakeCPUChoose(Parent);
            }
            else if (isCPU)
            {
                // win
                if (Random.Rand.Next() % 10 > 1)
                {
                    Parent.WonToss = TeamManager.Instance.IsCPUBatting(Parent) ? Parent.BowlingTeam : Parent.BattingTeam;
                }
                // lose
                else
                {
                    // select what the other team wants
                    Parent.WonToss = TeamManager.Instance.IsCPUBatting(Parent) ? Parent.BattingTeam : Parent.BowlingTeam;

                    TeamManager.Instance.MakeCPUChoose(Parent);
                }
            }
            else if (Random.Rand.Next() % 10 > 4)
            {
                Parent.WonToss = Parent.BattingTeam;
            }
            else
            {
                Parent.WonToss = Parent.BowlingTeam;
            }

            IsDone = true;
        }


        public override void ProcessInput(float ms)
        {
            Process(ms, -1);
        }

        public bool ShouldSkip
        {
            get
            {
                // Skipped when the match is simulated outside a career or in quick sim, and always
                // for a summary.
                return (TeamManager.Instance.IsSimulated(Parent) && (!Parent.IsCareer || Parent.QuickSim)) || Parent.IsSummary;
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            // Nothing is drawn while skipping; Process still advances, because it checks
            // ShouldSkip as well.
            if (ShouldSkip)
            {
                Parent.SkipRender();
                return;
            }
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this);

            // BACK is offered only while the toss is pending.
            UIHeaderManager.Instance.ShowHeader("TOSS", true, IsDone ? null : "BACK", true, () =>
            {
                ForceESC();
            }, null, false, null, AnimatingOut);

            bool hide = false;
            if(!IsDone)
            {
                RenderBase(ms);
                RenderBack(ms);

				// setup model
                LoadCoinModel();

                // Idle watchers are created here when absent, as after deserialization or before a
                // toss has been clicked.
                if (watcher1 == null)
                {
                    watcher1 = new EaseWatcher(-40, -40, 1.5f, 20, -35, 1, 15);
                }

                if (watcher2 == null)
                {
                    watcher2 = new EaseWatcher(40, 40, 1.5f, 20, 35, 1, 15);
                }



                // Light0 is set up and enabled for the coins and switched off again after both
                // renders, so later drawing is not lit.
                OpenGL.Init3D(60, 1.0f, 10000.0f);
                GL.Light(All.Light0, All.Ambient, TimeManager.Ambient.array);
                GL.Light(All.Light0, All.Position, new float[] { 50, 50, -50, 1.0f });
                GL.Light(All.Light0, All.Diffuse, new float[] { 0.5f, 0.5f, 0.1f, 1.0f });
                GL.ShadeModel(All.Smooth);
                GL.Enable(All.ColorMaterial);
                GL.Enable(All.Lighting);
                GL.Enable(All.Light0);

                // The camera looks down from 80 units along y at the origin, with z as up.
                Parent.LookAt(0, 80, 0,
                       0, 0, 0,
                       0, 0, 1);

                // Rotations of 2.5π and 1.5π about x differ by π, so the two coins show opposite
                // faces; the watcher values place them along x.
                coin.Render3D(Parent, new Vector3D((float)(Math.PI * 2.5), 0, 0),
                                    new Vector3D(watcher1.Value, 0, 0), "base", 0, false);

                coin.Render3D(Parent, new Vector3D((float)(Math.PI * 1.5), 0, 0),
                                    new Vector3D(watcher2.Value, 0, 0), "base", 0, false);

                GL.Disable(All.ColorMaterial);
                GL.Disable(All.Lighting);
                GL.Disable(All.Light0);
                // Watchers advance after drawing, so each frame shows the value from the previous
                // step.
                watcher1.Update(ms);
                watcher2.Update(ms);
                OpenGL.Stop3D();
            }
            else
            {
                SwipedIn = false;
                // The computer's choice is announced only when the winner is a computer-run,
                // unmanaged side; otherwise only the winner is named.
                if ((Parent.WonToss.CompareTo(Parent.BattingTeam) == 0 && TeamManager.Instance.IsCPUBatting(Parent) && !TeamManager.Instance.IsManagedBatting(Parent))
                    || (Parent.WonToss.CompareTo(Parent.BowlingTeam) == 0 && TeamManager.Instance.IsCPUBowling(Parent) && !TeamManager.Instance.IsManagedBowling(Parent)))
                {
                    UICore.ShowMessage(TeamManager.Instance.CPUTeam(Parent) + " has won the toss and will " + (Parent.Choices == TeamManager.Choice.Bat ? "bat" : "field"), Color.White, false, false, false);
                }
                else
                {
                    UICore.ShowMessage(Parent.WonToss + " has won the toss.", Color.White, false, false, false);
                }

                hide = true;
            }

            if (!hide)
            {
                ShowBackButton();
            }
            RenderCursor();
        }
    }
}
