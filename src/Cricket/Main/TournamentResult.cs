/*
 * Holds one finished match: per-team runs, overs, wickets and an abandon flag read by the
 * standings code, plus team rosters, an innings summary, and batting and bowling scorecards stored
 * as rows of strings. Save and Read handle only the rosters, summary and scorecards, using a
 * line-based text format with a count line before each block and rows joined by commas. The
 * Restore methods rebuild a GameInstance's InningStatistics from those strings. StartRestore
 * clears the array, a scorecard restore sizes and fills it, and RestoreSummary, which indexes that
 * array, has to come afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cricket.Main.GameObject;
using Cricket.Utility;

namespace Cricket.Main
{
    [Serializable]
    public class TournamentResult
    {
        /// <summary>
        /// Keyed by team name. GetOtherTeam returns the first key that differs from the team asked
        /// for, so these dictionaries are expected to hold the two playing teams.
        /// </summary>
        protected Dictionary<String, float> runs;
        protected Dictionary<String, float> overs;
        protected Dictionary<String, int> wickets;
        protected bool abandon;

        /// <summary>
        /// Maps a team name to the player names on its roster for this match; RestoreSummary copies
        /// these back into TeamManager.
        /// </summary>
        public Dictionary<string, List<string>> Teams { get; set; }
        /// <summary>
        /// One list per innings and one string array per bowler: name, overs as overs.balls,
        /// maidens, runs, wickets, no-balls, wides.
        /// </summary>
        public List<List<string[]>> BowlingScorecard { get; set; }
        /// <summary>
        /// One list per innings and one array per batter: name, how out (empty when not out), runs,
        /// balls, fours, sixes.
        /// </summary>
        public List<List<string[]>> BattingScorecard { get; set; } 
        /// <summary>
        /// One array per innings: runs, wickets, extras, wides, no-balls, byes, leg-byes, overs as
        /// overs.balls, a count n of fall-of-wicket entries, then those n entries.
        /// </summary>
        public List<string[]> Summary { get; set; }

        public void StartRestore(GameInstance g)
        {
            // Nulling the array makes the next scorecard restore allocate fresh innings instead of
            // reusing the previous match's objects.
            g.InningStatistics = null;
        }

        // inning statistics
        public void RestoreSummary(GameInstance g)
        {
            // Replaces each saved team's roster in TeamManager with the stored one. Teams that are
            // absent from Teams keep their current players.
            foreach (string key in Teams.Keys)
            {
                TeamManager.Instance.TeamList[key].Players.Clear();
                foreach (string p in Teams[key])
                {
                    TeamManager.Instance.TeamList[key].Players.Add(p);
                }
            }

            // Walks the array built by a scorecard restore, so Summary needs at least as many rows
            // as there are innings.
            for (int i = 0; i < g.InningStatistics.Length; i++)
            {
                string[] s = Summary[i];
                g.InningStatistics[i].Runs = int.Parse(s[0]);
                g.InningStatistics[i].Wickets = int.Parse(s[1]);
                g.InningStatistics[i].Extras = int.Parse(s[2]);
                g.InningStatistics[i].Wides = int.Parse(s[3]);
                g.InningStatistics[i].NoBalls = int.Parse(s[4]);
                g.InningStatistics[i].Byes = int.Parse(s[5]);
                g.InningStatistics[i].LegByes = int.Parse(s[6]);

                float bb = float.Parse(s[7]);
                int balls = (int)bb;
                // Overs are stored as overs.balls, e.g. 12.4 gives 12*6+4 = 76 balls. The
                // tenth-digit is rounded to absorb float error.
                balls = balls * 6 + (int)Math.Round((bb - balls) * 10);

                // Rebuilds overs filled with empty BallStatistics, so the ball counts match but no
                // per-ball detail comes back. For example, 76 balls give twelve full overs and one
                // over of four.
                OverStatistics os = new OverStatistics();
                while (balls > 0)
                {
                    os.Ball.Add(new BallStatistics());
                    if (os.Ball.Count >= 6)
                    {
                        g.InningStatistics[i].Over.Add(os);
                        os = new OverStatistics();

                    }
                    balls--;
                }
                // Adds the unfinished last over, if there is one.
                if (os != null && os.Ball.Count > 0)
                    g.InningStatistics[i].Over.Add(os);

                // Fall-of-wicket values start at index 9, after the count in s[8]. For example, a
                // row ending 2,45,98 adds 45 and then 98.
                int c = 9;
                int n = int.Parse(s[8]);
                for (int cc = 0; cc < n; cc++)
                {
                    g.InningStatistics[i].FallOfWicket.Add(int.Parse(s[c]));
                    c++;
                }
            }
        }

        public void RestoreBattingScorecard(GameInstance g)
        {
            // Makes the last restored innings the current one; three innings lists give
            // InningNumber 2.
            g.InningNumber = BattingScorecard.Count - 1;
            // Existing InningStatistics objects are kept when the array already has one slot per
            // innings, so restoring onto a live game overwrites only the fields set below.
            if (g.InningStatistics == null || g.InningStatistics.Length != BattingScorecard.Count)
            {
                g.InningStatistics = new InningStatistics[BattingScorecard.Count];
            }

            int j = 0;
            foreach (List<string[]> ss in BattingScorecard)
            {
                if (g.InningStatistics[j] == null)
                {
                    g.InningStatistics[j] = new InningStatistics(g);
                }
                InningStatistics i = g.InningStatistics[j];
                i.BattingOrder = new List<string>();
                foreach (string[] s in ss)
                {
                    i.BattingOrder.Add(s[0]);
                    // The team of the first batter, found by player name, becomes the innings'
                    // batting side.
                    if (i.Team1 == null || i.Team1.Length == 0)
                    {
                        i.Team1 = TeamManager.Instance.FindTeam(s[0]);
                    }
                }

                i.Batsman = new Dictionary<string, BatsmanStatistics>();
                foreach (string[] s in ss)
                {
                    BatsmanStatistics b = new BatsmanStatistics();
                    b.Runs = int.Parse(s[2]);
                    b.Balls = int.Parse(s[3]);
                    b.Fours = int.Parse(s[4]);
                    b.Sixes = int.Parse(s[5]);
                    b.HowOut = s[1];

                    // Dictionary.Add throws if the same batter name appears twice in one innings.
                    i.Batsman.Add(s[0], b);

                    // An empty how-out marks a not-out batter. The first one becomes Batter1 and
                    // any later ones are written to Batter2, so the last of them wins.
                    if (s[1].Length == 0)
                    {
                        if (i.Batter1 == null || i.Batter1.Length == 0)
                        {
                            i.Batter1 = s[0];
                        }
                        else
                            i.Batter2 = s[0];
                    }
                }

                j++;
            }
        }

        public void RestoreBowlingScorecard(GameInstance g)
        {
            g.InningNumber = BattingScorecard.Count - 1;
            if (g.InningStatistics == null || g.InningStatistics.Length != BattingScorecard.Count)
            {
                g.InningStatistics = new InningStatistics[BowlingScorecard.Count];
            }

            int j = 0;
            foreach (List<string[]> ss in BowlingScorecard)
            {
                if (g.InningStatistics[j] == null)
                {
                    g.InningStatistics[j] = new InningStatistics(g);
                }
                InningStatistics i = g.InningStatistics[j];
                i.BowlingOrder = new List<string>();
                foreach (string[] s in ss)
                {
                    i.BowlingOrder.Add(s[0]);
                    // The team of the first bowler, found by player name, is stored as Team2, the
                    // fielding side.
                    if (i.Team2 == null || i.Team2.Length == 0)
                    {
                        i.Team2 = TeamManager.Instance.FindTeam(s[0]);
                    }
                }

                i.Bowler = new Dictionary<string, BowlerStatistics>();
                foreach (string[] s in ss)
                {
                    BowlerStatistics b = new BowlerStatistics();
                    b.Over = new List<OverStatistics>();
                    b.Maidens = int.Parse(s[2]);
                    b.Runs = int.Parse(s[3]);
                    b.Wickets = int.Parse(s[4]);
                    b.NoBalls = int.Parse(s[5]);
                    b.Wides = int.Parse(s[6]);

                    // Dictionary.Add throws if the same bowler name appears twice in one innings.
                    i.Bowler.Add(s[0], b);

                    // Uses the same overs.balls decoding as the summary, giving each bowler its
                    // own placeholder overs. For example, 9.3 becomes nine full overs and one of
                    // three balls.
                    float bb = float.Parse(s[1]);
                    int balls = (int)bb;
                    balls = balls * 6 + (int)Math.Round((bb - balls) * 10);

                    OverStatistics os = new OverStatistics();
                    while (balls > 0)
                    {
                        os.Ball.Add(new BallStatistics());
                        if (os.Ball.Count >= 6)
                        {
                            i.Bowler[s[0]].Over.Add(os);
                            os = new OverStatistics();

                        }
                        balls--;
                    }
                    if (os != null && os.Ball.Count > 0)
                        i.Bowler[s[0]].Over.Add(os);
                }

                j++;
            }
        }

        /// <summary>
        /// Writes a count line and then the entries for Teams, Summary, BowlingScorecard and
        /// BattingScorecard, in that order, with a null block written as a single 0. Values are
        /// joined with commas and nothing is escaped, so Read gives back the same arrays only if no
        /// value contains a comma.
        /// </summary>
        public void Save(StreamWriter f)
        {
            if (Teams != null)
            {
                // A roster is written as the team name, the player count, then one player name per
                // line.
                f.WriteLine(Teams.Count);
                foreach (string t in Teams.Keys)
                {
                    f.WriteLine(t);
                    f.WriteLine(Teams[t].Count);
                    foreach (string p in Teams[t])
                    {
                        f.WriteLine(p);
                    }
                }
            }
            else
                f.WriteLine(0);

            if (Summary != null)
            {
                f.WriteLine(Summary.Count);
                for (int i = 0; i < Summary.Count; i++)
                {
                    string ss = "";
                    for (int j = 0; j < Summary[i].Length; j++)
                    {
                        ss += (ss.Length > 0 ? "," : "") + Summary[i][j];
                    }
                    f.WriteLine(ss);
                }
            }
            else
                f.WriteLine(0);

            if (BowlingScorecard != null)
            {
                // A scorecard is written as the innings count, then for each innings a row count
                // followed by one comma-joined row per line.
                f.WriteLine(BowlingScorecard.Count);
                for (int i = 0; i < BowlingScorecard.Count; i++)
                {
                    f.WriteLine(BowlingScorecard[i].Count);
                    for (int j = 0; j < BowlingScorecard[i].Count; j++)
                    {
                        string ss = "";
                        for (int z = 0; z < BowlingScorecard[i][j].Length; z++)
                        {
                            ss += (ss.Length > 0 ? "," : "") + BowlingScorecard[i][j][z];
                        }
                        f.WriteLine(ss);
                    }
                }
            }
            else
                f.WriteLine(0);

            if (BattingScorecard != null)
            {
                f.WriteLine(BattingScorecard.Count);
                for (int i = 0; i < BattingScorecard.Count; i++)
                {
                    f.WriteLine(BattingScorecard[i].Count);
                    for (int j = 0; j < BattingScorecard[i].Count; j++)
                    {
                        string ss = "";
                        for (int z = 0; z < BattingScorecard[i][j].Length; z++)
                        {
                            ss += (ss.Length > 0 ? "," : "") + BattingScorecard[i][j][z];
                        }
                        f.WriteLine(ss);
                    }
                }
            }
            else
                f.WriteLine(0);
            
            GameInstance.NOPLn();
        }
        
        /// <summary>
        /// Reads the blocks in the order Save wrote them. A count of 0 never assigns the property,
        /// so it stays null on a fresh object, and an empty list that was saved comes back as null.
        /// </summary>
        public void Read(FastFileReader f)
        {
            string s = f.ReadLine();
            int j = int.Parse(s);

            if (j > 0)
            {
                Teams = new Dictionary<string, List<string>>();
                for (int i = 0; i < j; i++)
                {
                    String key = f.ReadLine();
                    Teams.Add(key, new List<string>());
                    int n = int.Parse(f.ReadLine());
                    for (int cc = 0; cc < n; cc++)
                    {                        
                        Teams[key].Add(f.ReadLine());
                    }
                }
            }

            j = int.Parse(f.ReadLine());
            if (j > 0)
            {
                Summary = new List<string[]>();
                for (int i = 0; i < j; i++)
                {
                    // Split turns each line back into an array; an empty line gives an array
                    // holding one empty string.
                    Summary.Add(f.ReadLine().Split(','));
                }
            }
            
            j = int.Parse(f.ReadLine());
            if (j > 0)
            {
                BowlingScorecard = new List<List<string[]>>();
                for (int i = 0; i < j; i++)
                {
                    s = f.ReadLine();
                    int k = int.Parse(s);
                    BowlingScorecard.Add(new List<string[]>());
                    for(int z = 0; z < k;z++)
                    {
                        BowlingScorecard[i].Add(f.ReadLine().Split(','));
                    }
                }
            }
            
            j = int.Parse(f.ReadLine());
            if (j > 0)
            {
                BattingScorecard = new List<List<string[]>>();
                for (int i = 0; i < j; i++)
                {
                    int k = int.Parse(f.ReadLine());
                    BattingScorecard.Add(new List<string[]>());
                    for (int z = 0; z < k; z++)
                    {
                        BattingScorecard[i].Add(f.ReadLine().Split(','));
                    }
                }
            }
            
            GameInstance.NOPLn("");
        }

        /// <summary>
        /// Builds new lists and clones each row array, so adding or replacing entries in the copy
        /// leaves the original scorecards unchanged.
        /// </summary>
        public TournamentResult Copy()
        {
            TournamentResult tr = new TournamentResult();

            if (BowlingScorecard != null)
            {
                tr.BowlingScorecard = new List<List<string[]>>();
                for (int j = 0; j < BowlingScorecard.Count; j++)
                {
                    tr.BowlingScorecard.Add(new List<string[]>());
                    for (int k = 0; k < BowlingScorecard[j].Count; k++)
                    {
                        tr.BowlingScorecard[j].Add((string[])BowlingScorecard[j][k].Clone());
                    }
                }
            }

            if (BattingScorecard != null)
            {
                tr.BattingScorecard = new List<List<string[]>>();
                for (int j = 0; j < BattingScorecard.Count; j++)
                {
                    tr.BattingScorecard.Add(new List<string[]>());
                    for (int k = 0; k < BattingScorecard[j].Count; k++)
                    {
                        tr.BattingScorecard[j].Add((string[])BattingScorecard[j][k].Clone());
                    }
                }
            }

            tr.abandon = abandon;
            // The per-team dictionaries are copied entry by entry, so updating standings on the
            // copy does not touch the original.
            tr.runs = new Dictionary<string, float>();
            foreach (String s in runs.Keys)
            {
                tr.runs.Add(s, runs[s]);
            }

            tr.overs = new Dictionary<string, float>();
            foreach (String s in overs.Keys)
            {
                tr.overs.Add(s, overs[s]);
            }

            tr.wickets = new Dictionary<string, int>();
            foreach (String s in wickets.Keys)
            {
                tr.wickets.Add(s, wickets[s]);
            }

            return tr;
        }

        /// <summary>
        /// Starts with empty per-team dictionaries and not abandoned; rosters, summary and
        /// scorecards stay null until they are set or read.
        /// </summary>
        public TournamentResult()
        {
            runs = new Dictionary<string, float>();
            overs = new Dictionary<string, float>();
            wickets = new Dictionary<string, int>();
            abandon = false;
        }

        public bool Abandon { get => abandon; set => abandon = value; }
        public Dictionary<string, int> Wickets { get => wickets; set => wickets = value; }
        public Dictionary<string, float> Runs { get => runs; set => runs = value; }
        public Dictionary<string, float> Overs { get => overs; set => overs = value; }

        /// <summary>
        /// Returns the first key in runs, in dictionary enumeration order, that differs from
        /// homeTeam, or null when there is no other key.
        /// </summary>
        public String GetOtherTeam(String homeTeam)
        {
            foreach (String s in runs.Keys)
            {
                if (s.CompareTo(homeTeam) != 0)
                    return s;
            }

            return null;
        }
    }
}
