/*
 * Handles the follow-on decision after an inning. A simulated match with the computer batting
 * decides on its own; otherwise a two-button ENFORCE/BAT menu decides. Each path that leaves this
 * state first files any part-played over into the finished inning and advances
 * Parent.InningNumber. It then builds the next InningStatistics for whichever side bats and
 * replaces the state stack with the next screen. Enforcing keeps the same batting side, while
 * batting swaps BattingTeam and BowlingTeam first. Once InningNumber reaches 4, the match moves to
 * GameStateEndOfMatch instead.
 */
using System;
using System.Collections.Generic;
using Cricket.Resources;
using Cricket.Resources.Maths;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Input;
using Utility.Graphics;

namespace Cricket.Main
{
    /// <summary>
    /// Menu state for the follow-on choice. It keeps the enforce flag, which selects what happens
    /// after IsDone and which team the closing message names.
    /// </summary>
    [Serializable]
    public class GameStateFollowOn : GameStateMenu
    {
        /// <summary>
        /// Read only once IsDone is true. True keeps the current batting side in and names the
        /// bowling team in the message; false swaps sides and names the batting team.
        /// </summary>
        bool enforce = false;
        /// <summary>
        /// CreateMenu replaces this list with a fresh one on every call, so it holds only the
        /// current buttons.
        /// </summary>
        List<MenuOption> _option = new List<MenuOption>();

        public GameStateFollowOn()
        {
            // CreateMenu reads only screen constants, prevIndex and _index, not Parent, so it can
            // run here before Parent is assigned.
            CreateMenu(false);
            // Lets ProcessInput attempt its automatic decision once, on the first frame it
            // handles.
            firstRun = true;
        }

        /// <summary>
        /// Starts the next inning with the two sides swapped, or ends the match. It fills
        /// InningStatistics at the current InningNumber, so the caller must advance InningNumber
        /// first. For example, after the inning at index 1 the caller bumps it to 2, and this
        /// builds inning 2 for the side that was bowling.
        /// </summary>
        public void ProcessFollowOn()
        {
            // Values below 4 still have an inning to play; at 4 the match is over and no
            // statistics are built.
            if (Parent.InningNumber < 4)
            {
                GameState menu;

                // Swap first so the batting list, Team1 and Team2 below come from the new batting
                // side.
                string temp = Parent.BattingTeam;
                Parent.BattingTeam = Parent.BowlingTeam;
                Parent.BowlingTeam = temp;

                // In every inning built in this class, Team1 is the batting side and Team2 the
                // bowling side, and Start runs only after both are set.
                Parent.InningStatistics[Parent.InningNumber] = new InningStatistics(Parent);
                Parent.InningStatistics[Parent.InningNumber].BattingList = TeamManager.Instance.TeamList[Parent.BattingTeam].Players;
                Parent.InningStatistics[Parent.InningNumber].Team1 = Parent.BattingTeam;
                Parent.InningStatistics[Parent.InningNumber].Team2 = Parent.BowlingTeam;
                Parent.InningStatistics[Parent.InningNumber].Start();

                // The stack is emptied before NewInning, so the END OF INNING screen pushed below
                // is the next state.
                Parent.State.Clear();
                Parent.NewInning();

                menu = new GameStateMatchState("END OF INNING", true, false);
                menu.Parent = Parent;
                Parent.State.Push(menu);
            }
            else
            {
                // No swap or new statistics here; the whole stack is replaced by the end-of-match
                // screen.
                Parent.State.Clear();
                GameState nextState = new GameStateEndOfMatch();
                nextState.Parent = Parent;
                Parent.State.Push(nextState);
            }
        }

        /// <summary>
        /// Builds two buttons, each 200 pixels wide and 30 high, centred horizontally and 35 pixels
        /// apart. Their ids 0 and 1 are the values the switch in ProcessInput tests.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            // A remembered selection is restored once and then cleared, so later rebuilds keep the
            // current _index.
            if (prevIndex != -1)
            {
                _index = prevIndex;
                prevIndex = -1;
            }

            _option = new List<MenuOption>();
            // Centres the pair in the area between 20 and INNER_HEIGHT-20; the 32 is about half
            // the 65-pixel pair (30 + 35). With INNER_HEIGHT 600, sy = 20 + 280 - 32 = 268, giving
            // buttons at 268-298 and 303-333.
            int sy = 20 + (OpenGL.INNER_HEIGHT - 40) / 2 - 32;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - 100, sy, OpenGL.INNER_WIDTH / 2 + 100, sy + 30, "ENFORCE", 0, false));
            sy += 35;
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - 100, sy, OpenGL.INNER_WIDTH / 2 + 100, sy + 30, "BAT", 1, false));
        }

        /// <summary>
        /// Makes at most one automatic decision on the first frame, then handles menu clicks. After
        /// IsDone it waits for any key or click to apply the stored enforce choice.
        /// </summary>
        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                // Automatic handling is considered for quick simulation, for simulated matches, or
                // when the last group holds. Since && binds tighter than ||, that group reads (CPU
                // batting and not managed) or (managed and AutoDecisions set for this inning).
                if (Parent.QuickSim || TeamManager.Instance.IsSimulated(Parent) || (TeamManager.Instance.IsCPUBatting(Parent) && (!TeamManager.Instance.IsManagedBatting(Parent)) || ((TeamManager.Instance.IsManagedBatting(Parent)) && Parent.InningStatistics[Parent.InningNumber].AutoDecisions)))
                {
                    // Cleared before any branch, so this check runs once even when control falls
                    // through to the menu.
                    firstRun = false;
                    MersenneTwister rand = Cricket.Resources.Maths.Random.Rand;

                    // A decision is computed only when the computer bats, and it is acted on only
                    // when the match is simulated. Otherwise execution continues into the menu
                    // handling below.
                    if (TeamManager.Instance.IsCPUBatting(Parent))
                    {
                        bool enforced = false;
                        // Runs are compared as a ratio of this innings to the previous one, with
                        // 0.60 as the cutoff. Runs are integers, so the division is done in
                        // float. A previous total of zero is not guarded here.
                        if ((float)Parent.InningStatistics[Parent.InningNumber].Runs / Parent.InningStatistics[Parent.InningNumber - 1].Runs < 0.60)
                        {
                            // For example, 150 after 300 gives 0.5, so the follow-on is enforced;
                            // 200 after 300 gives about 0.67, so it is not.
                            enforced = true;
                        }

                        if (TeamManager.Instance.IsSimulated(Parent))
                        {
                            if (enforced)
                            {
                                // A part-played over is appended to the inning's over list and
                                // replaced with an empty one so its balls are kept. A null or
                                // empty current over is left as it is. Every later branch repeats
                                // this step.
                                if (Parent.InningStatistics[Parent.InningNumber].CurrentOver != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0)
                                {
                                    Parent.InningStatistics[Parent.InningNumber].Over.Add(Parent.InningStatistics[Parent.InningNumber].CurrentOver);
                                    Parent.InningStatistics[Parent.InningNumber].CurrentOver = new OverStatistics();
                                }

                                // Advances before building the next inning; no swap follows, so
                                // the same side bats again.
                                Parent.InningNumber++;

                                if (Parent.InningNumber < 4)
                                {
                                    Parent.InningStatistics[Parent.InningNumber] = new InningStatistics(Parent);
                                    Parent.InningStatistics[Parent.InningNumber].BattingList = TeamManager.Instance.TeamList[Parent.BattingTeam].Players;
                                    Parent.InningStatistics[Parent.InningNumber].Team1 = Parent.BattingTeam;
                                    Parent.InningStatistics[Parent.InningNumber].Team2 = Parent.BowlingTeam;
                                    Parent.InningStatistics[Parent.InningNumber].Start();

                                    Parent.State.Clear();
                                    Parent.NewInning();

                                    // Simulation goes to the END OF INNING screen, while the menu
                                    // paths go to bowler selection.
                                    GameState menu = new GameStateMatchState("END OF INNING", true, false);
                                    menu.Parent = Parent;
                                    Parent.State.Push(menu);
                                }
                                else
                                {
                                    Parent.State.Clear();
                                    GameState nextState = new GameStateEndOfMatch();
                                    nextState.Parent = Parent;
                                    Parent.State.Push(nextState);
                                }
                            }
                            else
                            {
                                if (Parent.InningStatistics[Parent.InningNumber].CurrentOver != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0)
                                {
                                    Parent.InningStatistics[Parent.InningNumber].Over.Add(Parent.InningStatistics[Parent.InningNumber].CurrentOver);
                                    Parent.InningStatistics[Parent.InningNumber].CurrentOver = new OverStatistics();
                                }

                                // Advanced here because ProcessFollowOn fills the statistics at
                                // the new index.
                                Parent.InningNumber++;
                                // During a batch simulation the next inning starts at once.
                                // Otherwise the screen animates out first, and ProcessFollowOn
                                // runs in the completion callback.
                                if (Parent.SimulateUntilNextFormat || Parent.SimulateUntilGame || Parent.SimulateFromStart)
                                {
                                    ProcessFollowOn();
                                }
                                else
                                {
                                    AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                                    {
                                        ProcessFollowOn();
                                    });
                                }
                            }
                            // Skips menu handling for this frame once the automatic decision is
                            // made.
                            return;
                        }
                    }
                }
            }
            // Selection follows the mouse and keys. A click on an option, or Enter down now but
            // not last frame, confirms it.
            if (!IsDone)
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();
                if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear();
                    switch (_index)
                    {
                        // ENFORCE: the same side bats again, so there is no swap; the next screen
                        // is bowler selection.
                        case 0:
                            if (Parent.InningStatistics[Parent.InningNumber].CurrentOver != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0)
                            {
                                Parent.InningStatistics[Parent.InningNumber].Over.Add(Parent.InningStatistics[Parent.InningNumber].CurrentOver);
                                Parent.InningStatistics[Parent.InningNumber].CurrentOver = new OverStatistics();
                            }

                            Parent.InningNumber++;
                            if (Parent.InningNumber < 4)
                            {
                                Parent.InningStatistics[Parent.InningNumber] = new InningStatistics(Parent);
                                Parent.InningStatistics[Parent.InningNumber].BattingList = TeamManager.Instance.TeamList[Parent.BattingTeam].Players;
                                Parent.InningStatistics[Parent.InningNumber].Team1 = Parent.BattingTeam;
                                Parent.InningStatistics[Parent.InningNumber].Team2 = Parent.BowlingTeam;
                                Parent.InningStatistics[Parent.InningNumber].Start();

                                // Clearing both before and after NewInning leaves
                                // GameStateChooseBowler as the only state once it is pushed.
                                Parent.State.Clear();
                                Parent.NewInning();
                                Parent.State.Clear();
                                GameState nextState = new GameStateChooseBowler();
                                nextState.Parent = Parent;
                                Parent.State.Push(nextState);
                            }
                            else
                            {
                                // With no inning left, the stack is cleared at once, but the
                                // end-of-match screen is pushed only when the animate-out
                                // completes.
                                Parent.State.Clear();
                                AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                                {
                                    GameState nextState = new GameStateEndOfMatch();
                                    nextState.Parent = Parent;
                                    Parent.State.Push(nextState);
                                });
                            }
                            break;
                        // BAT: the sides swap before the new inning is built, as in
                        // ProcessFollowOn, but the next screen is bowler selection.
                        case 1:
                            if (Parent.InningStatistics[Parent.InningNumber].CurrentOver != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0)
                            {
                                Parent.InningStatistics[Parent.InningNumber].Over.Add(Parent.InningStatistics[Parent.InningNumber].CurrentOver);
                                Parent.InningStatistics[Parent.InningNumber].CurrentOver = new OverStatistics();
                            }

                            Parent.InningNumber++;
                            if (Parent.InningNumber < 4)
                            {
                                string temp = Parent.BattingTeam;
                                Parent.BattingTeam = Parent.BowlingTeam;
                                Parent.BowlingTeam = temp;

                                Parent.InningStatistics[Parent.InningNumber] = new InningStatistics(Parent);
                                Parent.InningStatistics[Parent.InningNumber].BattingList = TeamManager.Instance.TeamList[Parent.BattingTeam].Players;
                                Parent.InningStatistics[Parent.InningNumber].Team1 = Parent.BattingTeam;
                                Parent.InningStatistics[Parent.InningNumber].Team2 = Parent.BowlingTeam;
                                Parent.InningStatistics[Parent.InningNumber].Start();

                                Parent.State.Clear();
                                Parent.NewInning();
                                Parent.State.Clear();
                                GameState nextState = new GameStateChooseBowler();
                                nextState.Parent = Parent;
                                Parent.State.Push(nextState);
                            }
                            else
                            {
                                Parent.State.Clear();
                                AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                                {
                                    GameState nextState = new GameStateEndOfMatch();
                                    nextState.Parent = Parent;
                                    Parent.State.Push(nextState);
                                });
                            }
                            break;
                    }
                }
            }
            else if (SDL.KeyPressed || SDL.RightButton || SDL.LeftButton)
            {
                SDL.Clear();
                if (enforce)
                {
                    if (Parent.InningStatistics[Parent.InningNumber].CurrentOver != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0)
                    {
                        Parent.InningStatistics[Parent.InningNumber].Over.Add(Parent.InningStatistics[Parent.InningNumber].CurrentOver);
                        Parent.InningStatistics[Parent.InningNumber].CurrentOver = new OverStatistics();
                    }

                    Parent.InningNumber++;
                    if (Parent.InningNumber < 4)
                    {
                        Parent.InningStatistics[Parent.InningNumber] = new InningStatistics(Parent);
                        Parent.InningStatistics[Parent.InningNumber].BattingList = TeamManager.Instance.TeamList[Parent.BattingTeam].Players;
                        Parent.InningStatistics[Parent.InningNumber].Team1 = Parent.BattingTeam;
                        Parent.InningStatistics[Parent.InningNumber].Team2 = Parent.BowlingTeam;
                        Parent.InningStatistics[Parent.InningNumber].Start();

                        Parent.State.Clear();
                        Parent.NewInning();
                        Parent.State.Clear();
                        GameState nextState = new GameStateChooseBowler();
                        nextState.Parent = Parent;
                        Parent.State.Push(nextState);
                    }
                    else
                    {
                        Parent.State.Clear();
                        AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                        {
                            GameState nextState = new GameStateEndOfMatch();
                            nextState.Parent = Parent;
                            Parent.State.Push(nextState);
                        });
                    }
                }
                else
                {
                    if (Parent.InningStatistics[Parent.InningNumber].CurrentOver != null && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0)
                    {
                        Parent.InningStatistics[Parent.InningNumber].Over.Add(Parent.InningStatistics[Parent.InningNumber].CurrentOver);
                        Parent.InningStatistics[Parent.InningNumber].CurrentOver = new OverStatistics();
                    }

                    Parent.InningNumber++;
                    if (Parent.InningNumber < 4)
                    {
                        string temp = Parent.BattingTeam;
                        Parent.BattingTeam = Parent.BowlingTeam;
                        Parent.BowlingTeam = temp;

                        Parent.InningStatistics[Parent.InningNumber] = new InningStatistics(Parent);
                        Parent.InningStatistics[Parent.InningNumber].BattingList = TeamManager.Instance.TeamList[Parent.BattingTeam].Players;
                        Parent.InningStatistics[Parent.InningNumber].Team1 = Parent.BattingTeam;
                        Parent.InningStatistics[Parent.InningNumber].Team2 = Parent.BowlingTeam;
                        Parent.InningStatistics[Parent.InningNumber].Start();

                        Parent.State.Clear();
                        Parent.NewInning();
                        Parent.State.Clear();
                        GameState nextState = new GameStateChooseBowler();
                        nextState.Parent = Parent;
                        Parent.State.Push(nextState);
                    }
                    else
                    {
                        Parent.State.Clear();
                        AnimateOut(new RenderCallback(ProcessVisual), delegate ()
                        {
                            GameState nextState = new GameStateEndOfMatch();
                            nextState.Parent = Parent;
                            Parent.State.Push(nextState);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Draws only the match simulation, inside a pushed and popped GL state, while a child
        /// state is open, Parent.Index is not -1, or a quick simulation runs. Otherwise it draws
        /// the background, the FOLLOW ON header whose Back action calls ForceESC, and either the
        /// menu or the result message.
        /// </summary>
        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }
            
            if (Parent.Child.Count > 0 || Parent.Index != -1)
            {
                OpenGL.PushState(Parent.simulation);
                Parent.simulation.Render(ms);
                OpenGL.PopState();
                return;
            }

            if (Parent.QuickSim)
            {
                OpenGL.PushState(Parent.simulation);
                Parent.simulation.Render(ms);
                OpenGL.PopState();
                return;
            }
            
            BackgroundManager.Instance.Draw(this, true);
            UIHeaderManager.Instance.ShowHeader("FOLLOW ON", true, "Back", true, delegate()
            {
                ForceESC();
            }, null, false, null, AnimatingOut);

            if (!IsDone)
            {
                RenderBase(ms);
                RenderBack(ms);
            }
            else
            {
                string message;

                // The message names the bowling team when enforce is true and the batting team
                // otherwise.
                if (enforce)
                {
                    message = Parent.BowlingTeam + " has enforced the follow-on.";
                }
                else
                {
                    message = Parent.BattingTeam + " has enforced the follow-on.";
                }

                UICore.ShowMessage(message, System.Drawing.Color.White, false, true, false);
            }

            // Cursor and animation are processed in both the menu and the message cases.
            RenderCursor();
            ProcessAnimation();
        }
    }
}
