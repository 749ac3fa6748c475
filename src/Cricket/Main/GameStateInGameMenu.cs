/*
 * Builds and runs the pause menu shown over a match. CreateMenu picks a button list from the
 * practice flag, the state stack, the match format and who controls each side, then stacks the
 * buttons in one vertical column. ProcessInput builds that list on its first call. After that it
 * maps the activated button's id to an action: usually pushing a sub-state onto Parent after an
 * exit animation, or changing the match directly (new ball, powerplays, declaration, draw offer).
 * ProcessQuit runs when the quit dialog is confirmed; it tears the match down and puts the main
 * menu on an empty state stack. All methods read and change the shared game instance through
 * Parent.
 */
using System;
using Utility.Graphics;
using Utility.Input;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using System.Collections.Generic;
using SkiaSharp;
using System.Linq;

namespace Cricket.Main
{
    /// <summary>
    /// The selection fields (_index, prevIndex, keyPressed), the tutorial lists and the animation
    /// helpers are inherited from GameStateMenu; this class only fills _option and reacts to the
    /// chosen id.
    /// </summary>
    [Serializable]
    public class GameStateInGameMenu : GameStateMenu
    {
        /// <summary>
        /// Holds the frame time passed to the first ProcessInput call and is written only there;
        /// the parameter of the same name shadows it, hence the this.ms assignment.
        /// </summary>
        protected float ms;
        /// <summary>
        /// The menu is not built here, because CreateMenu reads Parent throughout; firstRun makes
        /// the first ProcessInput call build it.
        /// </summary>
        public GameStateInGameMenu()
        {
            firstRun = true;
        }
        /// <summary>
        /// Removes only the first option whose Text matches exactly, and does nothing when none
        /// matches. The remaining buttons keep their Y positions, so the removed slot stays empty
        /// until CreateMenu runs again.
        /// </summary>
        public void RemoveOption(string text)
        {
            for (var x = 0; x < _option.Count; x++)
            {
                if (_option[x].Text == text)
                {
                    _option.RemoveAt(x);
                    return;
                }
            }
        }
        /// <summary>
        /// Rebuilds _option from scratch on every call. Exactly one of five branches picks the
        /// buttons; then career games drop team-management entries, and a final pass sets every
        /// button's vertical position.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            // A saved selection (prevIndex other than -1) is restored into _index once and then
            // cleared, so a later rebuild keeps the current _index instead.
            if (prevIndex != -1)
            {
                _index = prevIndex;
                prevIndex = -1;
            }
            _option = new List<MenuOption>();
            // This is true when the second entry of the state stack is a tournament view. It then
            // decides the menu ahead of the format branches, but only outside practice, because the
            // first branch takes every practice session.
            bool testMixedTeamTournament = Parent.State.Count > 1 && Parent.State.ToArray()[1].GetType() == typeof(GameStateTournamentView);
            // Every practice session stops here, so the format branches below are reached only
            // outside practice. This also makes the extra practice check in the limited-overs
            // branch always true.
            if (Parent.IsPracticing != GameInstance.PracticeMode.None)
            {
                // With numItems 0 the block height is 0*35+30 = 30, so y = 20 +
                // (INNER_HEIGHT-20)/2 - 15 centres the single QUIT button below the 20-unit top
                // margin.
                int numItems = 0;
                int y = 20 + ((OpenGL.INNER_HEIGHT - 20) / 2) - ((numItems * 35 + 30) / 2);
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "QUIT", 5));
            }
            else
            if (testMixedTeamTournament)
            {
                // Four buttons spaced 35 apart, the last 30 high, span 3*35+30 = 135, and integer
                // division halves that to 67 for centring.
                int numItems = 3;
                int y = 20 + ((OpenGL.INNER_HEIGHT - 20) / 2) - ((numItems * 35 + 30) / 2);
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "OPTIONS", 3));
                y += 35;
                // In a challenge SAVE and LOAD are left out, but y still advances. The layout pass
                // at the end reassigns positions in list order, which closes those gaps.
                if (!Parent.IsChallenge)
                {
                    _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "SAVE", 4));
                }
                y += 35;
                if (!Parent.IsChallenge)
                {
                    _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "LOAD", 40));
                }
                y += 35;
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "QUIT", 5));
            }
            else
            if (Parent.Mode == GameInstance.GameMode.Test)
            {
                // numItems starts at 11 and is moved by conditions that roughly mirror the ones
                // hiding or adding buttons below. It only shapes the starting y, which the final
                // layout pass replaces.
                int numItems = 11;
                if (!Parent.QuickSim)
                {
                    numItems++;
                }
                if (TeamManager.Instance.IsCPUBatting(Parent) || Parent.InningNumber >= 3)
                {
                    numItems--;
                }
                if (TeamManager.Instance.IsCPUBatting(Parent) || Parent.BallAge < 90) numItems--;
                if (TeamManager.Instance.IsCPUBowling(Parent) && !TeamManager.Instance.IsManagedBowling(Parent) && !Parent.IsCaptainOf(Parent.BowlingTeam)) numItems--;
                if (TeamManager.Instance.IsManagedBatting(Parent) || TeamManager.Instance.IsManagedBowling(Parent) || Parent.IsCaptainOf(Parent.BowlingTeam)) numItems++;
                if (TeamManager.Instance.IsCPUBowling(Parent) && ((TeamManager.Instance.IsManagedBowling(Parent) || Parent.IsCaptainOf(Parent.BowlingTeam)) && Parent.InningStatistics[Parent.InningNumber].AutoFielding || (!TeamManager.Instance.IsManagedBowling(Parent) && !Parent.IsCaptainOf(Parent.BowlingTeam)))) numItems--;
                // Career games shift the block by one 35-unit row, because MANAGE PLAYERS is
                // removed from career menus after the branches.
                int y = 20 + ((OpenGL.INNER_HEIGHT - 20) / 2) - ((numItems * 35 + 30 - (Parent.IsCareer ? 35 : 0)) / 2);
                // Id 9991 opens GameStateXI in ProcessInput.
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "MATCH XI", 9991));
                y += 35;
                // Shown when the user manages either side or captains either team; in career games
                // the removal loop after the branches takes it out again.
                if (TeamManager.Instance.IsManagedBatting(Parent) || TeamManager.Instance.IsManagedBowling(Parent) || Parent.IsCaptainOf(Parent.BowlingTeam) || Parent.IsCaptainOf(Parent.BattingTeam))
                {
                    _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "MANAGE PLAYERS", 12));
                    y += 35;
                }
                y += 35;
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "CONDITIONS", 13));
                y += 35;
                // DECLARE needs the batting side to be user-controlled, managed or captained by
                // the user, and only appears in innings numbers below 3.
                if (!TeamManager.Instance.IsCPUBatting(Parent) || TeamManager.Instance.IsManagedBatting(Parent) || Parent.IsCaptainOf(Parent.BattingTeam))
                {
                    if (Parent.InningNumber < 3)
                    {
                        // The flag is true only when the CPU bats and the user is not batting
                        // captain. Given the enclosing test, that means access came through
                        // managed batting.
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "DECLARE", 7, TeamManager.Instance.IsCPUBatting(Parent) && !Parent.IsCaptainOf(Parent.BattingTeam) && Parent.InningNumber < 3));
                        y += 35;
                    }
                }
                // TAKE NEW BALL needs user, managed or captain control of the bowling side and a
                // ball age of at least 79. Case 8 resets the age to 0 and installs a fresh Ball.
                if (!TeamManager.Instance.IsCPUBowling(Parent) || TeamManager.Instance.IsManagedBowling(Parent) || Parent.IsCaptainOf(Parent.BowlingTeam))
                {
                    if (Parent.BallAge >= 79)
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "TAKE NEW BALL", 8));
                        y += 35;
                    }
                }
                // OFFER DRAW appears only when IsCPUBatting and IsCPUBowling are both false and
                // CanOfferDraw allows it.
                if (!TeamManager.Instance.IsCPUBatting(Parent) && !TeamManager.Instance.IsCPUBowling(Parent))
                {
                    if (Parent.CanOfferDraw())
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "OFFER DRAW", 8000));
                        y += 35;
                    }
                }
                // REPLAY needs both recorded wait times and replay entries on the current ball.
                if (Parent.WaitTimes.Count > 0 && Ball.Instance(Parent).Replay.Count > 0)
                {
                    _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "REPLAY", 6, Parent.WaitTimes.Count == 0));
                    y += 35;
                }
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "STATISTICS", 1));
                y += 35;
                // Field changes are allowed while the ball is in any state other than Bowled.
                var allowFieldSet = Ball.Instance(Parent).State != Ball.BallState.Bowled;
                // && binds tighter than ||, so this reads: the user bowls, or (managed or captain
                // bowling without auto fielding), or (career with ShouldBowl or ShouldCaptain).
                if (!TeamManager.Instance.IsCPUBowling(Parent) || (TeamManager.Instance.IsManagedBowling(Parent) || Parent.IsCaptainOf(Parent.BowlingTeam)) && !Parent.InningStatistics[Parent.InningNumber].AutoFielding || (Parent.IsCareer && (Parent.ShouldBowl || Parent.ShouldCaptain)))
                {
                    // A career player who bowls or captains gets only allowFieldSet as the flag;
                    // other users also get it when the CPU bowls unmanaged or auto fielding is on.
                    if (Parent.IsCareer && (Parent.ShouldBowl || Parent.ShouldCaptain))
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "FIELD", 2, allowFieldSet));
                    }
                    else
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "FIELD", 2, (allowFieldSet || (TeamManager.Instance.IsCPUBowling(Parent) && (!TeamManager.Instance.IsManagedBowling(Parent) || Parent.InningStatistics[Parent.InningNumber].AutoFielding)))));
                    }
                    y += 35;
                }
                // Hidden while any quick or run-until simulation is already active.
                if (!Parent.QuickSim && !Parent.SimulateUntilGame && !Parent.SimulateUntilNextFormat)
                {
                    // The trailing flag is set only when the second entry of the state stack is a
                    // GameStateDeliver.
                    if (Parent.State == null || Parent.State.Count == 0 || Parent.State.ToArray()[1].GetType() != typeof(GameStateDeliver))
                    {
                        // Career games label it SIMULATE, and case 3000 then leaves the menu
                        // directly instead of opening GameStateSimulationMenu.
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, (Parent.IsCareer ? "SIMULATE" : "SIMULATION"), 3000));
                    }
                    else
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, (Parent.IsCareer ? "SIMULATE" : "SIMULATION"), 3000, true));
                    }
                    y += 35;
                }
                // OPTIONS and QUIT end every format branch; SAVE and LOAD sit between them outside
                // challenges.
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "OPTIONS", 3));
                y += 35;
                if (!Parent.IsChallenge)
                {
                    _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "SAVE", 4));
                }
                y += 35;
                if (!Parent.IsChallenge)
                {
                    _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "LOAD", 40));
                }
                y += 35;
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "QUIT", 5));
            }
            else
            if (Parent.Mode != GameInstance.GameMode.None && Parent.IsPracticing == GameInstance.PracticeMode.None)
            {
                // Same estimate idea as the Test branch, starting from 1; it only affects the
                // starting y that the final pass replaces.
                int numItems = 1;
                if (!Parent.QuickSim)
                {
                    numItems++;
                }
                if (TeamManager.Instance.IsCPUBatting(Parent) || !Parent.CanTakeBattingPowerplay())
                {
                    numItems--;
                }
                if (TeamManager.Instance.IsCPUBowling(Parent) || !Parent.CanTakeBowlingPowerplay())
                {
                    numItems--;
                }
                if (TeamManager.Instance.IsCPUBowling(Parent) && !TeamManager.Instance.IsManagedBowling(Parent) && !Parent.IsCaptainOf(Parent.BowlingTeam))
                {
                    numItems--;
                }
                int y = 20 + ((OpenGL.INNER_HEIGHT - 20) / 2) - ((numItems * 35 + 30 - (Parent.IsCareer ? 35 : 0)) / 2);
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "MATCH XI", 9991));
                y += 35;
                if (TeamManager.Instance.IsManagedBatting(Parent) || TeamManager.Instance.IsManagedBowling(Parent) || Parent.IsCaptainOf(Parent.BowlingTeam) || Parent.IsCaptainOf(Parent.BattingTeam))
                {
                    // Unlike the Test branch, MANAGE PLAYERS here carries the trailing flag when
                    // the second stack entry is a GameStateDeliver.
                    if (Parent.State == null || Parent.State.Count == 0 || Parent.State.ToArray()[1].GetType() != typeof(GameStateDeliver))
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "MANAGE PLAYERS", 12));
                        y += 35;
                    }
                    else
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "MANAGE PLAYERS", 12, true));
                        y += 35;
                    }
                }
                y += 35;
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "CONDITIONS", 13));
                y += 35;
                if (!TeamManager.Instance.IsCPUBatting(Parent) || TeamManager.Instance.IsManagedBatting(Parent) || Parent.IsCaptainOf(Parent.BattingTeam))
                {
                    // The batting powerplay is offered to a user, managed or captained batting
                    // side whenever CanTakeBattingPowerplay allows it; case 10 starts it.
                    if (Parent.CanTakeBattingPowerplay())
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "TAKE BATTING POWERPLAY", 10));
                        y += 35;
                    }
                }
                if (!TeamManager.Instance.IsCPUBowling(Parent) || TeamManager.Instance.IsManagedBowling(Parent) || Parent.IsCaptainOf(Parent.BowlingTeam))
                {
                    // Same rule for the bowling side through CanTakeBowlingPowerplay; case 11
                    // starts it.
                    if (Parent.CanTakeBowlingPowerplay())
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "TAKE BOWLING POWERPLAY", 11));
                        y += 35;
                    }
                }
                if (Parent.WaitTimes.Count > 0 && Ball.Instance(Parent).Replay.Count > 0)
                {
                    _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "REPLAY", 6, Parent.WaitTimes.Count == 0));
                    y += 35;
                }
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "STATISTICS", 1));
                y += 35;
                var allowFieldSet = Ball.Instance(Parent).State != Ball.BallState.Bowled;
                // True on a free hit when the current over's last ball gave odd runs. Example: a
                // last ball of 1 run gives 1 % 2 = 1, true; 4 runs gives false. The Count > 0
                // guard keeps an empty over from indexing at -1.
                var allowTypeSelection = Ball.Instance(Parent).FreeHit && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count > 0 && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball[Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count - 1].Runs % 2 != 0;

                // Unlike the Test branch, ShouldBowl or ShouldCaptain admit the FIELD button here
                // even outside career games.
                if (!TeamManager.Instance.IsCPUBowling(Parent) || (TeamManager.Instance.IsManagedBowling(Parent) || Parent.IsCaptainOf(Parent.BowlingTeam)) && !Parent.InningStatistics[Parent.InningNumber].AutoFielding || (Parent.ShouldBowl || Parent.ShouldCaptain))
                {
                    if (Parent.IsCareer && (Parent.ShouldBowl || Parent.ShouldCaptain))
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "FIELD", 2, allowFieldSet));
                    }
                    else
                    {
                        // Any one of free-hit type selection, an unbowled ball, a bowling or
                        // captaining role, or unmanaged or auto-fielding CPU bowling sets the
                        // flag.
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "FIELD", 2, allowTypeSelection || allowFieldSet || Parent.ShouldBowl || Parent.ShouldCaptain || (TeamManager.Instance.IsCPUBowling(Parent) && (!TeamManager.Instance.IsManagedBowling(Parent) || Parent.InningStatistics[Parent.InningNumber].AutoFielding))));
                    }
                    y += 35;
                }
                // This branch also hides simulation while SimulateFromStart is set, which the Test
                // branch does not check.
                if (!Parent.QuickSim && !Parent.SimulateFromStart && !Parent.SimulateUntilGame && !Parent.SimulateUntilNextFormat)
                {
                    if (Parent.State == null || Parent.State.Count == 0 || Parent.State.ToArray()[1].GetType() != typeof(GameStateDeliver))
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, (Parent.IsCareer ? "SIMULATE" : "SIMULATION"), 3000));
                    }
                    else
                    {
                        _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, (Parent.IsCareer ? "SIMULATE" : "SIMULATION"), 3000, true));
                    }
                    y += 35;
                }
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "OPTIONS", 3));
                y += 35;
                if (!Parent.IsChallenge)
                {
                    _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "SAVE", 4));
                }
                y += 35;
                if (!Parent.IsChallenge)
                {
                    _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "LOAD", 40));
                }
                y += 35;
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "QUIT", 5));
            }
            else
            {
                // The fixed 32 is half of a two-button block, (35+30)/2 = 32 with integer
                // division.
                int y = 20 + ((OpenGL.INNER_HEIGHT - 20) / 2) - 32;
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "OPTIONS", 3));
                y += 35;
                _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, y, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, y + 30, "QUIT", 5));
            }
            // Walks backwards so that RemoveAt does not shift an unvisited entry into the current
            // index and skip it.
            if (Parent.IsCareer)
            {
                for (var x = _option.Count - 1; x >= 0; x--)
                {
                    if (_option[x].Text.CompareTo("MANAGE PLAYERS") == 0 || _option[x].Text.CompareTo("TEAM CONTROLS") == 0)
                    {
                        _option.RemoveAt(x);
                    }
                }
            }
            // From here every option's Y1 and Y2 are reassigned in list order, so only the X
            // bounds from the branches above survive. Lists start at 60 by default.
            int y2 = 60;
            if (UICore.IsTabletDevice || _option.Count < 4)
            {
                // Tablets and lists of fewer than four buttons are centred. Example: if
                // INNER_HEIGHT were 720, BUTTON_HEIGHT 30 and BUTTON_PADDING 5, three buttons span
                // 2*35+30 = 100, giving y2 = 20 + 350 - 50 = 320 and rows at 320, 355 and 390.
                y2 = 20 + ((OpenGL.INNER_HEIGHT - 20) / 2) - (((_option.Count - 1) * (UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) + UICore.BUTTON_HEIGHT) / 2);
            }
            for (int x = 0; x < _option.Count; x++)
            {
                _option[x].Y1 = y2;
                _option[x].Y2 = y2 + UICore.BUTTON_HEIGHT;
                y2 += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }
            // Long lists on non-tablet devices run past the screen, so a scroll hint is queued for
            // ProcessTutorials.
            if (!UICore.IsTabletDevice && _option.Count > 6)
            {
                tutorialIndex = new List<int> { -1 };
                tutorialText = new List<string> { "You can access more options by swiping up or down." };
            }
        }

        /// <summary>
        /// Runs as the confirm action of the quit dialog from case 5. It switches off global
        /// simulation and practice, disposes the instance, stops the cloud of the instance and of
        /// each child, then replaces the whole state stack with a main menu and resets Mode to
        /// None.
        /// </summary>
        public void ProcessQuit()
        {
            OptionsManager.Instance.Simulate = false;
            Parent.IsPracticing = GameInstance.PracticeMode.None;
            Parent.Dispose();
            if (Parent.Cloud != null)
            {
                Parent.Cloud.Stop();
            }
            // Child clouds are stopped one by one; a child whose Cloud is null is skipped.
            if (Parent.Child.Count > 0)
            {
                for (var x = 0; x < Parent.Child.Count; x++)
                {
                    if (Parent.Child[x].Cloud != null)
                    {
                        Parent.Child[x].Cloud.Stop();
                    }
                }
            }
            // RemoveAllStates runs before AddState, so the main menu ends up as the only state.
            Parent.RemoveAllStates();
            Parent.AddState(new GameStateMainMenu());
            Parent.Mode = GameInstance.GameMode.None;
        }

        /// <summary>
        /// Passed as the second action of the quit dialog; choosing it runs nothing here and leaves
        /// the match as it was.
        /// </summary>
        public void ProcessNone()
        {
        }

        /// <summary>
        /// Called every frame. The first call waits until no input is held, builds the menu and
        /// clears firstRun; every call then updates the selection and may act on it.
        /// </summary>
        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                SDL.WaitForNoInput();
                this.ms = ms;
                CreateMenu();
                firstRun = false;
            }
            UpdateOptionIndex();
            UpdateOptionIndexByKey();
            ProcessESC();
            // Acts on a left click over a selected option while no key is held, or on the frame
            // Enter goes down (pressed now but not in the previous frame), so holding Enter fires
            // once.
            if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                // Input is cleared before acting, so the same press is not read again by this
                // state or by a state pushed below.
                SDL.Clear();
                // _index is compared with the ids given to each MenuOption in CreateMenu, for
                // example 9991 for MATCH XI and 40 for LOAD.
                switch (_index)
                {
                    case 9991:
						AnimateOut(ProcessVisual, () => {
							Parent.AddState(new GameStateXI());
							fadedOut = false;
						});
                        break;
                    // If the CPU accepts, an info dialog names the CPU team and its closing action
                    // pushes GameStateEndOfMatch and clears DeclinedDraw. A refusal only sets
                    // DeclinedDraw, and the menu stays open.
                    case 8000: // OFFER DRAW
                        if (Parent.WillTakeDraw())
                        {
                            var dialog = new GameStateModalDialog("INFO", TeamManager.Instance.CPUTeam(Parent) + " has accepted the draw.", false, true);
                            dialog.Parent = Parent;
                            dialog.Show(false, () => {
                                GameState endState = new GameStateEndOfMatch();
                                endState.Parent = this.Parent;
                                this.Parent.State.Push(endState);
                                this.Parent.DeclinedDraw = false;
                            });
                        }
                        else
                        {
                            Parent.DeclinedDraw = true;
                        }
                        break;
                    case 3000:
                        // Career simulation turns off live action and closes the menu through
                        // _ProcessESC instead of opening the simulation menu.
                        if (Parent.IsCareer)
                        {
                            Parent.liveAction = false;
                            _ProcessESC();
                        }
                        else
                        {
							AnimateOut(ProcessVisual, () => {
								Parent.AddState(new GameStateSimulationMenu());
							});
						}
                        break;
                    case 0:
                        _ProcessESC();
                        break;
                    case 1:
						AnimateOut(ProcessVisual, () => {
							Parent.AddState(new GameStateGameStatsMenu());
							fadedOut = false;
						});
                        break;
                    case 2:
						AnimateOut(ProcessVisual, () => {
							Parent.AddState(new GameStateFieldEditor());
							fadedOut = false;
				});
                        break;
                    case 3:
                        AnimateOut(ProcessVisual, () => {
                            Parent.AddState(new GameStateOptionsMenu());
                            fadedOut = false;
                        });
                        break;
                    case 4:
                        // GameStateFileMenu is opened with true for SAVE (id 4) and with false for
                        // LOAD (id 40).
                        AnimateOut(ProcessVisual, () => {
                            Parent.AddState(new GameStateFileMenu(true));
                            fadedOut = false;
                        });
                        break;
                    case 40:
                        AnimateOut(ProcessVisual, () => {
                            Parent.AddState(new GameStateFileMenu(false));
                            fadedOut = false;
                        });
                        break;
                    case 5:
                        // The confirmation dialog is pushed straight onto the state stack, with
                        // Parent set first; ProcessQuit runs on confirm and ProcessNone on cancel.
                        var state = new GameStateDialog("WARNING!", "Are you sure you want to quit your game?", ProcessQuit, ProcessNone);
                        state.Parent = Parent;
                        Parent.State.Push(state);
                        // Practice mode is cleared only when the player confirms the quit, and it
                        // is kept after cancelling.
                        break;
                    case 6:
						AnimateOut(ProcessVisual, () => {
							Parent.AddState(new GameStateReplay());
							fadedOut = false;
						});
                        break;
                    case 13:
						AnimateOut(ProcessVisual, () => {
							Parent.AddState(new GameStateConditions());
							fadedOut = false;
						});
                        break;
                    case 20:
						AnimateOut(ProcessVisual, () => {
							Parent.AddState(new GameStateInGameControls());
							fadedOut = false;
						});
                        break;
                    // Resets the age counter that gates TAKE NEW BALL and replaces the shared ball
                    // for this instance; the menu is not rebuilt, so the button stays until the
                    // next CreateMenu.
                    case 8:
                        Parent.BallAge = 0;
                        Ball.Set(Parent, new Ball(false));
                        break;
                    // Both powerplay cases advance the powerplay and then leave via RemoveState,
                    // with no exit animation.
                    case 10:
                        Parent.NextBattingPowerplay();
                        Parent.RemoveState();
                        break;
                    case 11:
                        Parent.NextBowlingPowerplay();
                        Parent.RemoveState();
                        break;
                    // Declaring leaves the menu open; the list is not rebuilt here.
                    case 7:
                        Parent.Declare();
                        break;
                }
            }
        }

        /// <summary>
        /// Skips rendering entirely while IsStateInvalid reports true. Otherwise it draws
        /// background, header, buttons, back button and cursor, then advances the menu animation
        /// and any queued tutorial, such as the scroll hint CreateMenu sets for long lists.
        /// </summary>
        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }
            BackgroundManager.Instance.Draw(this);
            UIHeaderManager.Instance.ShowHeader("CRICKET HEROES", true);
            RenderBase(ms);
            RenderBack(ms);
            ShowBackButton();
            RenderCursor();
            ProcessAnimation();
            ProcessTutorials();
        }
    }
}
