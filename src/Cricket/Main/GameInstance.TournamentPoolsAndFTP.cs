/*
 * Keeps tournament pool tables, resolves each pool's fixture list into playable matches, and
 * answers date-window questions about the career player's scheduled international fixtures. Pool
 * standings live in teams, keyed by pool and then team name. Each pool's fixtures live in fixture,
 * with gameNumber as that pool's cursor. GetNextGame fills placeholder team names from earlier
 * results or standings, and CheckDone decides when play ends. The career methods scan the parallel
 * lists careerFTPTeams, careerFTPYear, careerFTPMonth, careerFTPDay and careerFTPMode against the
 * calendar. AdvanceCareerDate moves that calendar and queues a background simulation for each
 * fixture it steps past.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Linq;
using System.Xml.Serialization;
using Cricket.Utility.Maths;
using Cricket.Main.GameObject;
using Cricket.Resources.Maths;

namespace Cricket.Main
{
    public partial class GameInstance
    {
        /// <summary>
        /// Replaces every tournament collection with a new empty one and returns the stage to Pool
        /// with the done flag cleared. Any reference kept to an old dictionary stops seeing
        /// updates.
        /// </summary>
        public void ClearTeam()
        {
            teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();
            prevTeams = new SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>>();
            fixture = new Dictionary<string, List<TournamentFixture>>();
            gameNumber = new Dictionary<string, int>();
            isTournamentDone = false;
            tournamentStage = TournamentStages.Pool;
            tournamentResult = new List<string>();
        }
        public SortedDictionary<string, SortedDictionary<string, TournamentTeam>> TeamList 
{ get => teams; 
set => teams = value; }
        /// <summary>
        /// Creates the pool the first time it is named. A team name already in that pool is
        /// ignored, so the first entry and its control setting are kept.
        /// </summary>
        public void AddTeam(string pool, string teamName, TeamManager.Control control)
        {
            TournamentTeam team = new TournamentTeam(teamName, control);
            if (!teams.ContainsKey(pool))
                teams.Add(pool, new SortedDictionary<string, TournamentTeam>());
            if (!teams[pool].ContainsKey(teamName))
                teams[pool].Add(teamName, team);

        }
        /// <summary>
        /// Multiplies 2 through n, so 0, 1 and negative n return 1. Past n = 12 the product exceeds
        /// int range: 13! is 6,227,020,800. In an unchecked context it wraps.
        /// </summary>
        public int Factorial(int n)
        {
            int ret = 1;
            for (int i = 2; i <= n; i++)
            {
                ret *= i;
            }
            return ret;
        }
        public TournamentFixture CurrentFixture { get => currentFixture; }

        /// <summary>
        /// Ranks a pool by points, then by net run rate. A domestic league uses _Points and a zero
        /// run rate, and Test mode also uses a zero run rate.
        /// </summary>
        public string[] GetTopTeams(string pool)
        {
            List<string> names = new List<string>();
            List<float> points = new List<float>();
            List<float> nrr = new List<float>();
            // Indexing teams with an unknown pool throws KeyNotFoundException.
            foreach (string s in teams[pool].Keys)
            {
                names.Add(s);
                if (domesticLeague != null && domesticLeague.Length > 0)
                {
                    points.Add(teams[pool][s]._Points);
                    nrr.Add(0);
                }
                else
                {
                    points.Add(teams[pool][s].Points);
                    if (mode == GameMode.Test)
                        nrr.Add(0);
                    else
                        nrr.Add(teams[pool][s].CalculateNRR(maximumOvers));
                }
            }
            // Swap sort: each later team that outranks slot i moves into it. Example: A=4, B=6
            // (nrr 0.5), C=6 (nrr 0.2). When i=0, B takes slot 0. When i=1, C beats A. The result
            // is B, C, A. The >= means teams with equal points and equal rate swap each time they
            // meet, so their order follows the swaps, not input order.
            for (int i = 0; i < names.Count; i++)
                for (int j = i + 1; j < names.Count; j++)
                    if (points[j] > points[i] || (points[j] == points[i] && nrr[j] >= nrr[i]))
                    {
                        float tempPoints = points[j]; points[j] = points[i]; points[i] = tempPoints;
                        string tempName = names[j]; names[j] = names[i]; names[i] = tempName;
                        float tempNrr = nrr[j]; nrr[j] = nrr[i]; nrr[i] = tempNrr;
                    }
            string[] ret = new string[names.Count];
            for (int i = 0; i < names.Count; i++)
                ret[i] = names[i];
            return ret;
        }


        /// <summary>
        /// Steps a pool index one place in the direction of dir, clamped to the range 0 to pool
        /// count minus 1. A dir of 0 counts as forward. An index outside the pools never matches
        /// the loop and comes back unchanged.
        /// </summary>
        public int FindPool(int index, int dir)
        {
            Dictionary<int, string> names = new Dictionary<int, string>();
            int n = 0;

            foreach (string s in teams.Keys)
            {
                if (index == n)
                {
                    if (dir < 0)
                        index = Math.Max(0, index - 1);
                    else
                        index = Math.Min(teams.Keys.Count - 1, index + 1);
                    break;
                }
                n++;
            }
            return index;
        }
        /// <summary>
        /// Pools are counted in the sorted key order of teams. An index past the end gives null.
        /// </summary>
        public string GetPoolName(int index)
        {
            int n = 0;
            foreach (string s in teams.Keys)
            {
                if (n == index)
                    return s;
                n++;
            }
            return null;
        }
        /// <summary>
        /// Pool 0 is the first name in the sorted key order.
        /// </summary>
        public int FindFirstPool()
        {
            return 0;
        }

        /// <summary>
        /// Estimates how many fours (ret[0]) and sixes (ret[1]) make up an innings of runs from
        /// balls. Zero runs or balls return both as 0.
        /// </summary>
        public int[] DeriveScore(int runs, int balls)
        {
            int[] ret = new int[2];
            ret[0] = 0;
            ret[1] = 0;
            // Trace for 20 runs off 4 balls. The rate of 5 gives a six, leaving 14 off 3. A rate
            // of 4.67 gives another six, leaving 8 off 2. A rate of 4 is not above 4, so a four
            // leaves 4 off 1, and a last four ends it. The result is 2 fours and 2 sixes.
            while (runs > 0 && balls > 0)
            {
                float rate = (float)runs / (float)balls;
                if (rate > 4 && runs >= 6)     // 6
                {
                    runs -= 6;
                    balls--;
                    ret[1]++;
                    continue;
                }
                if (rate > 3 && runs >= 4)     // 4
                {
                    runs -= 4;
                    balls--;
                    ret[0]++;
                    continue;
                }
                // Once the rate is too low for boundary-per-ball steps, the rest is split at
                // random and the loop ends. For 30 runs, runs/6 is 5 and the factor falls in 0.75
                // to just under 1.0, giving 3 or 4 fours. The modulus is 30/15 = 2, giving 0 or 1
                // six.
                int fours = (int)((rnd.NextDouble() * 0.25f + 0.75) * (runs / 6));
                ret[0] += fours;
                int sixes = (rnd.Next() % Math.Max(1, runs / 15));
                ret[1] += sixes;
                // Each random six replaces a four already counted, including fours from earlier
                // steps. The count never drops below zero.
                ret[0] -= Math.Min(ret[0], sixes);
                runs = 0;
            }
            return ret;
        }

        /// <summary>
        /// Sets isTournamentDone when a pool has no cursor or no fixture list, or when its stage's
        /// end condition is met.
        /// </summary>
        public void CheckDone(string pool)
        {
            if (!gameNumber.ContainsKey(pool) || !fixture.ContainsKey(pool))
            {
                isTournamentDone = true;
                return;
            }
            if (tournamentStage == TournamentStages.Finals)
            {
                string t1 = GetTeamName(pool, 0), t2 = GetTeamName(pool, 1);
                float p1 = teams[pool][t1].Points, p2 = teams[pool][t2].Points;
                // In the finals the remaining games are bestOf minus the games played, and each
                // win is worth the domestic league's PointsForWin or 4. Play ends when no games
                // remain or the trailing team can't reach the leader. Example: bestOf 5, 3 played,
                // leader 12, other 0: 0 + 4*2 = 8 < 12, so it is done. Level points never end it
                // early.
                int wins = bestOf - gameNumber[pool];
                float exp = (domesticLeague != null && domesticLeague.Length > 0) ? DomesticManager.Instance.DomesticList[domesticLeague].PointsForWin : 4;
                float pot1 = p1 + exp * wins, pot2 = p2 + exp * wins;
                isTournamentDone = (wins < 1) || ((p1 > p2) && (pot2 < p1)) || ((p2 > p1) && (pot1 < p2));
            }
            else if (isSeries && gameNumber[pool] >= fixture[pool].Count)
            {
                // A series pool that has run past its last fixture ends only with no domestic
                // league or in its FINAL stage. Outside the finals this method only ever sets the
                // flag true.
                if (string.IsNullOrEmpty(DomesticLeague) || domesticStage.ToUpper() == "FINAL")
                    isTournamentDone = true;
            }
            // The flag is read after the checks above, so a finished FINAL stage doesn't move on.
            // Any other domestic stage goes on to its next stage.
            if (!isTournamentDone && isSeries && gameNumber[pool] >= fixture[pool].Count && !string.IsNullOrEmpty(DomesticLeague))
            {
                NextDomesticStage();
            }
        }
        /// <summary>
        /// Returns the fixture at the pool's cursor. It returns null when the tournament is done,
        /// the pool has no cursor, the cursor is past the list, or a placeholder's source match has
        /// no winner yet.
        /// </summary>
        public TournamentFixture GetNextGame(string pool)
        {
            if (isTournamentDone)
                return null;
            if (!gameNumber.ContainsKey(pool))
                return null;
            int cur = gameNumber[pool];
            if (cur > fixture[pool].Count - 1)
                return null;
            // Moves both the local and the stored cursor past fixtures with an empty team name,
            // but never past the last fixture.
            while(cur < fixture[pool].Count - 1 && ((fixture[pool][cur].Team1 != null && fixture[pool][cur].Team1.Length == 0) || (fixture[pool][cur].Team2 != null && fixture[pool][cur].Team2.Length == 0)))
            {
                cur++;
                gameNumber[pool]++;
            }
            if (fixture[pool].Count == 0)
                return null;
            int index = -1;
            // A name of "W" or "L" plus a number points at that fixture in the same pool. With one
            // digit, "W3" takes fixture 3's winner and "L3" takes the other team in that fixture.
            // If fixture 3's winner is its Team1, "L3" becomes its Team2. Longer forms copy that
            // fixture's Team1. The resolved name is written into the stored fixture, so later
            // calls see the real team.
            if (((fixture[pool][cur].Team1 != null && fixture[pool][cur].Team1.StartsWith("W"))||(fixture[pool][cur].Team1 != null && fixture[pool][cur].Team1.StartsWith("L"))) && int.TryParse(fixture[pool][cur].Team1.Substring(1), out index))
            {
                if (fixture[pool][cur].Team1.StartsWith("W") && fixture[pool][cur].Team1.Length == 2)
                {
                    if (fixture[pool][index].Winner != null)
                        fixture[pool][cur].Team1 = fixture[pool][index].Winner;
                    else
                        return null;
                }
                else if (fixture[pool][cur].Team1.StartsWith("L") && fixture[pool][cur].Team1.Length == 2)
                {
                    if (fixture[pool][index].Winner != null && fixture[pool][index].Winner.CompareTo(fixture[pool][index].Team1) == 0)
                        fixture[pool][cur].Team1 = fixture[pool][index].Team2;
                    else if (fixture[pool][index].Winner != null)
                        fixture[pool][cur].Team1 = fixture[pool][index].Team1;
                    else
                        return null;
                }
                else
                    fixture[pool][cur].Team1 = fixture[pool][index].Team1;
                NOPLn("REPLACE T1 WITH: " + fixture[pool][cur].Team1);
            }
            // The same resolution for Team2, where a longer form copies the source fixture's
            // Team2.
            if (((fixture[pool][cur].Team2 != null && fixture[pool][cur].Team2.StartsWith("W"))||(fixture[pool][cur].Team2 != null && fixture[pool][cur].Team2.StartsWith("L"))) && int.TryParse(fixture[pool][cur].Team2.Substring(1), out index))
            {
                if (fixture[pool][cur].Team2.StartsWith("W") && fixture[pool][cur].Team2.Length == 2)
                {
                    if (fixture[pool][index].Winner != null)
                        fixture[pool][cur].Team2 = fixture[pool][index].Winner;
                    else
                        return null; 
                }
                else if (fixture[pool][cur].Team2.StartsWith("L") && fixture[pool][cur].Team2.Length == 2)
                {
                    if (fixture[pool][index].Winner != null && fixture[pool][index].Winner.CompareTo(fixture[pool][index].Team1) == 0)
                        fixture[pool][cur].Team2 = fixture[pool][index].Team2;
                    else if (fixture[pool][index].Winner != null)
                        fixture[pool][cur].Team2 = fixture[pool][index].Team1;
                    else
                        return null;
                }
                else
                    fixture[pool][cur].Team2 = fixture[pool][index].Team2;
                NOPLn("REPLACE T2 WITH: " + fixture[pool][cur].Team2);
            }
            // An "N" plus a number takes whatever name GetTeamName gives for that position in this
            // pool.
            if (fixture[pool][cur].Team1 != null && fixture[pool][cur].Team1.StartsWith("N") && int.TryParse(fixture[pool][cur].Team1.Substring(1), out index))
            {
                fixture[pool][cur].Team1 = GetTeamName(pool, int.Parse(fixture[pool][cur].Team1.Substring(1)));
            }
            if (fixture[pool][cur].Team2 != null && fixture[pool][cur].Team2.StartsWith("N") && int.TryParse(fixture[pool][cur].Team2.Substring(1), out index))
            {
                fixture[pool][cur].Team2 = GetTeamName(pool, int.Parse(fixture[pool][cur].Team2.Substring(1)));
            }
            // Runs after the names are resolved, so a "TBA" venue looks up the real Team1's home
            // ground in TeamManager.
            if (fixture[pool][cur].Venue.CompareTo("TBA") == 0)
            {
                fixture[pool][cur].Venue = TeamManager.Instance.TeamList[fixture[pool][cur].Team1].HomeGround;
            }
            return fixture[pool][cur];
        }
        /// <summary>
        /// Finds the first schedule entry dated from today up to but not including today plus 17
        /// days, then phrases it for the player's nationality. With today as 1 March, a fixture on
        /// 17 March matches but one on 18 March doesn't. Entries are "team,team". If the first name
        /// is the player's country, the second is the home opponent. Any other entry is reported as
        /// away to the first name.
        /// </summary>
        public string NextFTP()
        {
            string name = FindCareerPlayer();
            PlayerDescription player = PlayerDescriptionManager.Instance.List[name];
            string countryName = player.Nationality;
            DateTime windowEnd = new DateTime(calendarYear, calendarMonth, calendarDay).AddDays(17);
            DateTime today = new DateTime(calendarYear, calendarMonth, calendarDay);
            for (int i = 0; i < careerFTPTeams.Count; i++)
            {
                DateTime fixtureDate = new DateTime(careerFTPYear[i], careerFTPMonth[i], careerFTPDay[i]);
                if (fixtureDate.CompareTo(windowEnd) < 0 && fixtureDate.CompareTo(today) >= 0)
                {
                    string[] t = careerFTPTeams[i].Split(new char[] { ',' });
                    if (t[0] == countryName)
                    {
                        return " at home against " + t[1] + ".";
                    }
                    else
                    {
                        return " away to " + t[0] + ".";
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The search starts just after ftpIndex, so each call moves past the last stored index. It
        /// takes the first in-window entry that has the player's country on either side, or gives
        /// -1.
        /// </summary>
        public int GetFTPIndex()
        {
            string name = FindCareerPlayer();
            PlayerDescription player = PlayerDescriptionManager.Instance.List[name];
            string countryName = player.Nationality;
            DateTime windowEnd = new DateTime(calendarYear, calendarMonth, calendarDay).AddDays(17);
            DateTime today = new DateTime(calendarYear, calendarMonth, calendarDay);
            for (int i = ftpIndex + 1; i < careerFTPTeams.Count; i++)
            {
                DateTime fixtureDate = new DateTime(careerFTPYear[i], careerFTPMonth[i], careerFTPDay[i]);
                DateTime previousDate = (i > 0 ? new DateTime(careerFTPYear[i - 1], careerFTPMonth[i - 1], careerFTPDay[i - 1]) : fixtureDate);
                if (fixtureDate.CompareTo(windowEnd) < 0 && fixtureDate.CompareTo(today) >= 0)
                {
                    string[] t = careerFTPTeams[i].Split(new char[] { ',' });
                    if (t[0] == countryName || t[1] == countryName)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// True when an in-window entry for the player's country follows an entry with the same
        /// teams and mode dated before today, which marks a run of matches already under way.
        /// Example: matches on 28 Feb and 2 Mar with today 1 Mar gives true.
        /// </summary>
        public bool HasFTPStarted()
        {
            string name = FindCareerPlayer();
            PlayerDescription player = PlayerDescriptionManager.Instance.List[name];
            string countryName = player.Nationality;
            DateTime windowEnd = new DateTime(calendarYear, calendarMonth, calendarDay).AddDays(17);
            DateTime today = new DateTime(calendarYear, calendarMonth, calendarDay);
            for (int i = 0; i < careerFTPTeams.Count; i++)
            {
                DateTime fixtureDate = new DateTime(careerFTPYear[i], careerFTPMonth[i], careerFTPDay[i]);
                DateTime previousDate = (i > 0 ? new DateTime(careerFTPYear[i - 1], careerFTPMonth[i - 1], careerFTPDay[i - 1]) : fixtureDate);
                if (fixtureDate.CompareTo(windowEnd) < 0 && fixtureDate.CompareTo(today) >= 0)
                {
                    if (i > 0 && previousDate.CompareTo(today) < 0 && careerFTPTeams[i] == careerFTPTeams[i - 1] && careerFTPMode[i] == careerFTPMode[i - 1])
                    {
                        string[] t = careerFTPTeams[i].Split(new char[] { ',' });
                        if (t[0] == countryName || t[1] == countryName)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Uses a shorter window, today through today plus 12 days. Unlike GetFTPIndex, it includes
        /// the entry at ftpIndex itself, which is clamped to 0.
        /// </summary>
        public bool HasFTPGame()
        {
            string name = FindCareerPlayer();
            PlayerDescription player = PlayerDescriptionManager.Instance.List[name];
            string countryName = player.Nationality;
            DateTime windowEnd = new DateTime(calendarYear, calendarMonth, calendarDay).AddDays(13);
            DateTime today = new DateTime(calendarYear, calendarMonth, calendarDay);
            for (int i = Math.Max(0, ftpIndex); i < careerFTPTeams.Count; i++)
            {
                DateTime fixtureDate = new DateTime(careerFTPYear[i], careerFTPMonth[i], careerFTPDay[i]);
                if (fixtureDate.CompareTo(windowEnd) < 0 && fixtureDate.CompareTo(today) >= 0)
                {
                    string[] t = careerFTPTeams[i].Split(new char[] { ',' });
                    if (t[0] == countryName || t[1] == countryName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The window ends the day after the last entry's date, so any matching entry from today to
        /// that date counts. With an empty schedule, i stays -1 and the first date read fails
        /// before the loop.
        /// </summary>
        public bool HasAnyFTPGame()
        {
            string name = FindCareerPlayer();
            PlayerDescription player = PlayerDescriptionManager.Instance.List[name];
            string countryName = player.Nationality;
            int i = careerFTPYear.Count - 1;
            DateTime windowEnd = new DateTime(careerFTPYear[i], careerFTPMonth[i], careerFTPDay[i]).AddDays(1);
            DateTime today = new DateTime(calendarYear, calendarMonth, calendarDay);
            for (i = 0; i < careerFTPTeams.Count; i++)
            {
                DateTime fixtureDate = new DateTime(careerFTPYear[i], careerFTPMonth[i], careerFTPDay[i]);
                if (fixtureDate.CompareTo(windowEnd) < 0 && fixtureDate.CompareTo(today) >= 0)
                {
                    string[] t = careerFTPTeams[i].Split(new char[] { ',' });
                    if (t[0] == countryName || t[1] == countryName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool TournamentKnockout { get; set; }
        public int TournamentTop { get; set; }
        public int TournamentTeams { get => tournamentTeams; set => tournamentTeams = value; }
        public int TournamentPools { get => pools; set => pools = value; }

        /// <summary>
        /// Builds a standalone copy of this game for one schedule entry. The first listed team bats
        /// first, and both teams are set to CPU control in the shared TeamManager. The series,
        /// tournament and career flags are turned off so the copy plays as a single match.
        /// </summary>
        public void StartNextFTPGame(GameInstance instance, int idx)
        {
            GameInstance g = DeepClone(this);
            g.Day = 0;
            g.Over = 0;
            g.InningNumber = 0;
            makeSame(g);
            g.Parent = instance;
            string[] t = careerFTPTeams[idx].Split(new char[] { ',' });
            g.BattingTeam = t[0];
            g.BowlingTeam = t[1];

            TeamManager.Instance.Set(t[0], TeamManager.Control.CPU);
            TeamManager.Instance.Set(t[1], TeamManager.Control.CPU);

            g.Mode = careerFTPMode[idx];
            g.IsSeries = false;
            g.IsTournament = false;
            g.IsCareer = false;
            // The start time follows the fixture's mode. Test games
            // begin at 10:00 and others at 10:30.
            if (g.Mode == GameMode.Test)
            {
                TimeManager.Instance.SetTime(g, 10, 0, 0);
                g.StartTime = 1000;
            }
            else
                TimeManager.Instance.SetTime(g, 10, 30, 0);
            g.Index = 0;
            g.InningNumber = 0;
            g.NewInning();
            g.Terminate = false;
            g.SimulateFromStart = true;
            g.QuickSim = true;
            // Test matches quick-simulate 4 innings and other modes 2.
            g.QuickSimInn = g.Mode == GameMode.Test ? 4 : 2;
            g.QuickSimEnd = 2000.0f;
            // Only the lineup state goes on the cleared stack. The weather state is parented to
            // the copy and shown directly.
            g.State.Clear();
            GameState weatherState = new GameStateShowWeather();
            weatherState.Parent = g;
            (weatherState as GameStateShowWeather).Show(true, null);
            GameState lineupState = new GameStateLineupSelection(false);
            lineupState.Parent = g;
            g.State.Push(lineupState);
            
            // The copy is queued for background simulation rather than run here.
            BackgroundQueue.Enqueue(g);
        }
        /// <summary>
        /// Moves careerDay and the calendar forward by days and returns whether the month changed.
        /// Example: 30 Jan plus 3 days gives 2 Feb and true. Exactly one year later in the same
        /// month returns false.
        /// </summary>
        public bool AdvanceCareerDate(int days)
        {
            prevCareerDay = careerDay;
            careerDay += days;
            DateTime oldDate = new DateTime(calendarYear, calendarMonth, calendarDay);
            DateTime newDate = oldDate.AddDays(careerDay - prevCareerDay);
            calendarYear = newDate.Year;
            calendarMonth = newDate.Month;
            calendarDay = newDate.Day;
            // From career stage 3 on, each fixture dated from the old date up to but not including
            // the new date gets a background simulation. A fixture on the new date waits for the
            // next advance, and a zero or negative step queues nothing.
            if (careerStage >= 3)
            {
                for (int i = 0; i < careerFTPTeams.Count; i++)
                {
                    DateTime fixtureDate = new DateTime(careerFTPYear[i], careerFTPMonth[i], careerFTPDay[i]);
                    if (fixtureDate.CompareTo(newDate) < 0 && fixtureDate.CompareTo(oldDate) >= 0)
                    {
                        NOPLn("Setting up sim for game #" + i);
                        StartNextFTPGame(this, i);
                    }
                }
            }
            return (newDate.Month != oldDate.Month);
        }
    }

    /// <summary>
    /// Game(pool) is an extension so that, inside GameInstance, the name Game still means the
    /// Game class.
    /// </summary>
    public static class GameInstancePools
    {
        /// <summary>
        /// Reads the pool's fixture cursor. A pool with no cursor throws KeyNotFoundException.
        /// </summary>
        public static int Game(this GameInstance instance, string pool)
        {
            return instance.gameNumber[pool];
        }
    }
}
