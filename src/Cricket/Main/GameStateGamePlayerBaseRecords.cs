/*
 * Holds the shared state and input handling for the player-records screens: the player keys to
 * show, which one is expanded, the season or all-time view, and the team filter. Team selection is
 * a position in a combined order: slot 0 means all teams, then each team in the current team list,
 * then each earlier-season team whose name is not already among the current ones. GetTeamCount and
 * GetTeam walk that order, and FindTeam maps a player to a team name. Derived screens fill valid
 * in SetupStats and build rows in CreateMenu, and ProcessInput calls SetupStats before CreateMenu
 * on the first frame and after each team change so rows come from a fresh list.
 */
#region using

using System;
using System.Collections.Generic;
using Utility.Input;
using Utility.Graphics;
using Utility;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Main;

#endregion

namespace Cricket.Main
{
    [Serializable]
    public class GameStateGamePlayerBaseRecords : GameStateMenu
    {
        /// <summary>
        /// Player keys shown as rows, in display order; row i gets option id 10 + i, which
        /// HandleTap turns back into an index here.
        /// </summary>
        protected List<string> valid = new List<string>();
        /// <summary>
        /// Keys whose detailed stats are shown; HandleTap keeps at most one entry.
        /// </summary>
        protected List<string> expanded = new List<string>();

        /// <summary>
        /// True for all-time career totals, false for the current season's figures.
        /// </summary>
        protected bool cumulative;

        /// <summary>
        /// Position in the combined team order: 0 is all teams, 1 is the first current team, and
        /// the arrows move it by one.
        /// </summary>
        protected int team;

        /// <summary>
        /// Indices of the team button's arrows (AddMultioptionButton 0 and 1) and of the pull-out
        /// switches, the same numbers the bowling and all-round screens use.
        /// </summary>
        protected enum MenuOptions { MINUS_BUTTON = 0, PLUS_BUTTON = 1 }
        /// <summary>
        /// Ids of the pull-out buttons, set far above the player row ids that start at 10, so the
        /// two ranges do not meet in the input switch.
        /// </summary>
        protected enum MenuOptions2 { SWITCH_COMPLETE = 9000, SWITCH_BATTING = 9001, SWITCH_BOWLING = 9002, SWITCH_ALLROUND = 9003 }

        /// <summary>
        /// Counts slots: one for all teams, one per current team across all pools, and one per
        /// earlier-season team whose name is not in the current list. Example: current pools with 3
        /// and 2 teams plus one earlier team not among them give 1 + 5 + 1 = 7, so team runs from 0
        /// to 6.
        /// </summary>
        protected int GetTeamCount()
        {
            string type = string.Empty;

            List<string> names = new List<string>();

            int count = 1;

            foreach (string pool in Parent.TeamList.Keys)
            {
                foreach (string teamName in Parent.TeamList[pool].Keys)
                {
                    count++;
                    names.Add(teamName);
                }
            }

            foreach (string time in Parent.PrevTeams.Keys)
            {
                foreach (string pool in Parent.PrevTeams[time].Keys)
                {
                    foreach(string teamName in Parent.PrevTeams[time][pool].Keys)
                    {
                        if (!names.Contains(teamName))
                        {
                            count++;
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Walks the same order as GetTeamCount, counting from 0, and returns the name whose
        /// position plus one equals the team field. After breaking out of a pool's inner loop, the
        /// count + 1 == team test lets it leave the outer loops too. Returns an empty string when
        /// no position matches, as for team 0.
        /// </summary>
        protected string GetTeam(int teamNumber)
        {
            string type = string.Empty;

            int count = 0;

            List<string> names = new List<string>();

            foreach (string pool in Parent.TeamList.Keys)
            {
                foreach (string teamName in Parent.TeamList[pool].Keys)
                {
                    names.Add(teamName);
                    if (count + 1 == team)
                    {
                        type = teamName;
                        break;
                    }
                    count++;
                }

                if (type.Length > 0 && count + 1 == team)
                {
                    return type;
                }
            }

            foreach (string time in Parent.PrevTeams.Keys)
            {
                foreach (string pool in Parent.PrevTeams[time].Keys)
                {
                    foreach (string teamName in Parent.PrevTeams[time][pool].Keys)
                    {
                        // Earlier-season names already in the current list are skipped without
                        // counting, which keeps positions in step with GetTeamCount.
                        if (!names.Contains(teamName))
                        {
                            if (count + 1 == team)
                            {
                                type = teamName;
                                break;
                            }
                            count++;
                        }
                    }

                    if (type.Length > 0 && count + 1 == team)
                    {
                        return type;
                    }
                }
            }

            return type;
        }


        /// <summary>
        /// Returns the first team that lists the player: current teams' Players first, then their
        /// StartingLineup, then earlier-season teams' Players, all read from TeamManager by team
        /// name. Returns null when no team lists the player.
        /// </summary>
        protected string FindTeam(string player)
        {
            foreach (string pool in Parent.TeamList.Keys)
            {
                foreach (string teamName in Parent.TeamList[pool].Keys)
                {
                    foreach (string pl in TeamManager.Instance.TeamList[teamName].Players)
                    {
                        if (pl.CompareTo(player) == 0)
                        {
                            return teamName;
                        }
                    }
                }
            }

            foreach (string pool in Parent.TeamList.Keys)
            {
                foreach (string teamName in Parent.TeamList[pool].Keys)
                {
                    foreach (string pl in TeamManager.Instance.TeamList[teamName].StartingLineup)
                    {
                        if (pl.CompareTo(player) == 0)
                        {
                            return teamName;
                        }
                    }
                }
            }

            foreach (string time in Parent.PrevTeams.Keys)
            {
                foreach (string pool in Parent.PrevTeams[time].Keys)
                {
                    foreach (string teamName in Parent.PrevTeams[time][pool].Keys)
                    {
                        foreach (string pl in TeamManager.Instance.TeamList[teamName].Players)
                        {
                            if (pl.CompareTo(player) == 0)
                            {
                                return teamName;
                            }
                        }
                    }
                }
            }

            return null;
        }

        public string SampleTutorialText = "Tap on a player to reveal/hide their full stats.";

        /// <summary>
        /// Points the tutorial at option 10, the first player row, and only when there is at least
        /// one row. Derived screens override this to rebuild valid and reach this version through
        /// base.SetupStats.
        /// </summary>
        public virtual void SetupStats()
        {
            if (valid != null && valid.Count > 0)
            {
                tutorialIndex = new List<int>() { 10 };

                tutorialText = new List<string>() { SampleTutorialText };
            }
        }

        /// <summary>
        /// Ids from 10 up map to valid[id - 10], so id 12 toggles the third player. Tapping the
        /// expanded player collapses it, and tapping another replaces it. Ids outside the list only
        /// rebuild the menu.
        /// </summary>
        public virtual void HandleTap(int _index)
        {
            if (_index >= 10)
            {

                if (_index - 10 >= 0 && _index - 10 <= valid.Count - 1)
                {
                    string key = valid[_index - 10];

                    if (expanded.Contains(key))
                    {
                        expanded.Remove(key);
                    }
                    else
                    {
                        expanded.Clear();
                        expanded.Add(key);
                    }
                }

                CreateMenu();
            }
        }

        public override void ProcessInput (float ms)
		{
            // On the first frame the list is built before the menu so CreateMenu has rows to draw.
            if (firstRun)
            {
                SetupStats();
                firstRun = false;
                CreateMenu();
            }

            if (!IsDone && CanInteract())
			{
                UpdateOptionIndex();
                UpdateOptionIndexByKey();
                ProcessESC();

                // Acts on a mouse click over an option or on a fresh Enter press, meaning down now
                // and up last frame.
                if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear(false);

                    switch (_index)
                    {
                        case (int)MenuOptions.MINUS_BUTTON:
                            // There is no bounds check here; the derived CreateMenu enables the
                            // minus arrow only when team > 0 and the plus arrow only below
                            // GetTeamCount() - 1.
                            team--;
                            // The filtered list depends on team, so SetupStats runs before
                            // CreateMenu.
                            SetupStats();
		                    CreateMenu();
                            break;
                        case (int)MenuOptions.PLUS_BUTTON:
                            team++;
                            SetupStats();
		                    CreateMenu();
                            break;
                        default:
                            HandleTap(_index);
                        
                        break;
                    }
                }
            }
		}
	}
}
