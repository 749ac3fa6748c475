/*
 * Picks the player of the match from a finished game's innings statistics, and measures text in
 * the theme's default font. GetMOM scores each player by adding batting runs and 20 points per
 * wicket across all recorded innings. It then raises the scores of the winning side by 10 percent
 * and returns the name with the highest score. The winning side is read from the result text that
 * GetWinner returns.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;


using Cricket.Main.UI;




using Resources;

using Resources.Fonts;


using Utility.Graphics;

using Utility.Input;






namespace Cricket.Main

{
    public partial class GameStateEndOfMatch : GameState

    {
        /// <summary>
        /// Public, writable static bounds of 0.85 and 1.15, sitting 15 percent below and above 1.0.
        /// </summary>
        public static float MIN_FORM = 0.85f;

        public static float MAX_FORM = 1.15f;

        /// <summary>
        /// Returns an empty string when no player scores above zero, for example when no innings
        /// has been recorded. BowlingTeam is taken as home and BattingTeam as away, so the two
        /// labels follow whichever side is bowling at the time of the call.
        /// </summary>
        public string GetMOM(GameInstance instance)

        {
            string mom = "";
            string homeTeam = instance.BowlingTeam;
            string awayTeam = instance.BattingTeam;
            Team home = TeamManager.Instance.TeamList[homeTeam];
            Team away = TeamManager.Instance.TeamList[awayTeam];
            // calculate the man of the match using the points from each team.
            Dictionary<string, int> homeResult = new Dictionary<string, int>();
            Dictionary<string, int> awayResult = new Dictionary<string, int>();

            // Null slots are skipped, so unplayed innings add nothing.
            for (int i = 0; i < instance.InningStatistics.Length; i++)
            {
                if (instance.InningStatistics[i] != null)
                {
                    // Batsman
                    for (int j = 0; j < instance.Expected; j++)
                    {
                        if (instance.InningStatistics[i].Team1 == homeTeam && instance.InningStatistics[i].Batsman.ContainsKey(home.Players[j]))
                        {
                            if (!homeResult.ContainsKey(home.Players[j]))
                            {
                                homeResult.Add(home.Players[j], 0);
                            }
                            homeResult[home.Players[j]] += instance.InningStatistics[i].Batsman[home.Players[j]].Runs;
                        }
                        else if (instance.InningStatistics[i].Batsman.ContainsKey(away.Players[j]))
                        {
                            if (!awayResult.ContainsKey(away.Players[j]))
                            {
                                awayResult.Add(away.Players[j], 0);
                            }
                            awayResult[away.Players[j]] += instance.InningStatistics[i].Batsman[away.Players[j]].Runs;
                        }
                    }

                    // Each wicket is worth 20 points, so 45 runs and 2 wickets give 45 + 40 = 85.
                    for (int j = 0; j < instance.Expected; j++)
                    {
                        if (instance.InningStatistics[i].Team2 == homeTeam && instance.InningStatistics[i].Bowler.ContainsKey(home.Players[j]))
                        {
                            if (!homeResult.ContainsKey(home.Players[j]))
                            {
                                homeResult.Add(home.Players[j], 0);
                            }
                            homeResult[home.Players[j]] += instance.InningStatistics[i].Bowler[home.Players[j]].Wickets * 20;
                        }
                        else if (instance.InningStatistics[i].Bowler.ContainsKey(away.Players[j]))
                        {
                            if (!awayResult.ContainsKey(away.Players[j]))
                            {
                                awayResult.Add(away.Players[j], 0);
                            }
                            awayResult[away.Players[j]] += instance.InningStatistics[i].Bowler[away.Players[j]].Wickets * 20;
                        }
                    }
                }
            }

            string winner = GetWinner(instance);
            // The match is decided by a prefix match on the result text. When both team names
            // match, the longer name is taken as the winner.
            if (winner.StartsWith(homeTeam) && !(awayTeam.Length > homeTeam.Length && winner.StartsWith(awayTeam)))
            {
                // Keys are copied out first so the loop below writes values without enumerating
                // the dictionary it changes. Scores are truncated after scaling: 85 becomes
                // (int)(85 * 1.1f) = 93.
                List<string> keys = new List<string>();
                foreach (string key in homeResult.Keys)
                {
                    keys.Add(key);
                }
                for (int i = 0; i < keys.Count; i++)
                {
                    homeResult[keys[i]] = (int)(homeResult[keys[i]] * 1.1f);
                }
            }
            else if (winner.StartsWith(awayTeam))
            {
                List<string> keys = new List<string>();
                foreach (string key in awayResult.Keys)
                {
                    keys.Add(key);
                }
                for (int i = 0; i < keys.Count; i++)
                {
                    awayResult[keys[i]] = (int)(awayResult[keys[i]] * 1.1f);
                }
            }

            // Starting at zero means only a positive score can win. The comparison is strict, so
            // on a tie the first player reached keeps the title, and home players are checked
            // before away players.
            int maxSeen = 0;
            foreach (string key in homeResult.Keys)
            {
                if (homeResult[key] > maxSeen)
                {
                    maxSeen = homeResult[key];
                    mom = key;
                }
            }

            foreach (string key in awayResult.Keys)
            {
                if (awayResult[key] > maxSeen)
                {
                    maxSeen = awayResult[key];
                    mom = key;
                }
            }

            return mom;
        }

        /// <summary>
        /// Returns the pixel size the text takes when drawn in the theme's default font.
        /// </summary>
        public System.Drawing.Size MeasureFont(string text)

        {
            return Theme.DefaultFont.Measure(text);
        }
    }
}
