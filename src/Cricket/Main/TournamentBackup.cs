/*
 * Holds a snapshot of a tournament or series in progress and moves it between three places: a
 * GameInstance, the shared PlayerDescriptionManager and TeamManager singletons, and a text file
 * with one value per line. Copy fills the fields from a GameInstance and the player list, and
 * Restore writes them back. Save writes the fields out and Load reads them in again. Save and Load
 * walk the same sections in the same order, each count line followed by that many entries, so the
 * two must be changed together. Load takes a version number and reads some fields only above set
 * thresholds, so older files still load. Save, Load and Restore also read or write the singletons
 * directly, so those must already hold the players and teams named in the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cricket.Utility;
using System.IO;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
    /// <summary>
    /// Serializable marks the type for .NET runtime serialization; Save and Load do not use it and
    /// instead write and read each field by hand.
    /// </summary>
    [Serializable]
    public class TournamentBackup
    {
        /// <summary>
        /// Career records keyed first by player name, then by game mode. Copy fills it from every
        /// player in PlayerDescriptionManager, and Restore hands copies back only to players still
        /// in that list.
        /// </summary>
        public Dictionary<string, Dictionary<GameInstance.GameMode, CareerDescription>> career;

        public int calendarYear;

        public int calendarMonth;

        public int calendarDay;

        /// <summary>
        /// Save does not write this field and Load does not read it, so it only travels through
        /// Copy and Restore; Load leaves whatever value it already had.
        /// </summary>
        public GameInstance.GameMode mode;

        public bool isSeries;

        public string tournamentLocation;

        public int knockoutStage;

        public int bestOf;

        public int SquadSize;

        /// <summary>
        /// Earlier standings nested as round key, then pool key, then team name. Each level is a
        /// SortedDictionary, so it enumerates in key order, and that fixes the order in which Save
        /// writes them.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>> prevTeams;

        /// <summary>
        /// Current standings keyed by pool, then team name. Squads are not held in TournamentTeam
        /// here; Save and Load carry them through TeamManager's TeamList.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<string, TournamentTeam>> teams;

        /// <summary>
        /// Fixtures per pool, kept in list order; Save writes each list in that order and Load
        /// rebuilds it in the same order.
        /// </summary>
        public Dictionary<string, List<TournamentFixture>> fixture;

        /// <summary>
        /// Integer per string key, taken from p.TournamentGameNumber in Copy and given to
        /// p.gameNumber in Restore without change.
        /// </summary>
        public Dictionary<string, int> gameNumber;

        public bool TournamentKnockout;

        public int tournamentTeams;

        public int pools;

        public int TournamentTop;

        /// <summary>
        /// Match in progress, or null. Save writes a blank line for null and Load treats an empty
        /// pool line as null, so both states survive a round trip.
        /// </summary>
        public TournamentFixture currentFixture;

        public string tournamentWinner;

        public bool isTournamentDone;

        public string domesticLeague;

        public string domesticStage;

        public int domesticPool;

        public GameInstance.TournamentStages tournamentStage;

        public List<string> tournamentResult;

        /// <summary>
        /// Per-player figures that match the PlayerDescriptionManager records field for field,
        /// except that batting and bowling form are not included.
        /// </summary>
        public Dictionary<string, TournamentStats> stats;

        /// <summary>
        /// Rebuilds every field from a text stream written by Save, one value per line, with a
        /// count before each collection. ver is the file's version number: above 2860 each result
        /// carries extra data read by TournamentResult.Read, and above 3009 fixtures carry result
        /// and winner lines. A missing or unparsable line makes int.Parse or float.Parse throw, and
        /// a repeated key makes Add throw, which leaves the object partly filled. Besides filling
        /// its own fields, Load writes squads into TeamManager and player figures into
        /// PlayerDescriptionManager.
        /// </summary>
        public void Load(FastFileReader dat,int ver)
        {
            // Each section below sets count, innerCount and entryKey again before it uses them.
            int count, innerCount;
            string fixturePool;
            string entryKey;
            career = new Dictionary<string, Dictionary<GameInstance.GameMode, CareerDescription>>();
            {
                // Career section: a player count, then for each player the key, a mode count and,
                // for each mode, the mode as an integer followed by whatever
                // CareerDescription.Load consumes.
                count = int.Parse(dat.ReadLine());
                for (int i = 0; i < count; i++)
                {
                    entryKey = dat.ReadLine();
                    career.Add(entryKey, new Dictionary<GameInstance.GameMode, CareerDescription>());
                    innerCount = int.Parse(dat.ReadLine());
                    for (int j = 0; j < innerCount; j++)
                    {
                        // The mode is stored as its integer value, so renumbering the GameMode
                        // enum would change which mode an old file maps to.
                        GameInstance.GameMode gameMode = (GameInstance.GameMode)int.Parse(dat.ReadLine());
                        career[entryKey].Add(gameMode, new CareerDescription());
                        career[entryKey][gameMode].Load(dat);
                    }
                }
            }
            // Date and settings, one line each, in the order Save writes them.
            calendarYear = int.Parse(dat.ReadLine());
            calendarMonth = int.Parse(dat.ReadLine());
            calendarDay = int.Parse(dat.ReadLine());
            // Booleans are stored as 1 or 0, and any text other than exactly 1 reads as false.
            isSeries = dat.ReadLine().CompareTo("1") == 0;
            tournamentLocation = dat.ReadLine();
            knockoutStage = int.Parse(dat.ReadLine());
            bestOf = int.Parse(dat.ReadLine());
            SquadSize = int.Parse(dat.ReadLine());

            prevTeams = new SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>>();
            {
                // prevTeams section: rounds, each holding pools, each holding teams, with a count
                // at the start of every level.
                count = int.Parse(dat.ReadLine());
                for (int i = 0; i < count; i++)
                {
                    entryKey = dat.ReadLine();
                    int poolCount = int.Parse(dat.ReadLine());
                    prevTeams.Add(entryKey, new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>());
                    for (int j = 0; j < poolCount; j++)
                    {
                        string pool = dat.ReadLine();
                        int teamCount = int.Parse(dat.ReadLine());
                        prevTeams[entryKey].Add(pool, new SortedDictionary<string, TournamentTeam>());
                        for (int k = 0; k < teamCount; k++)
                        {
                            string teamName = dat.ReadLine();
                            // The line after the team name is the Control value stored as an
                            // integer.
                            TournamentTeam team = new TournamentTeam(teamName, (TeamManager.Control)int.Parse(dat.ReadLine()));
                            team._Points = float.Parse(dat.ReadLine());
                            team.BP = float.Parse(dat.ReadLine());
                            team.Wins = int.Parse(dat.ReadLine());
                            team.Losses = int.Parse(dat.ReadLine());
                            team.Draws = int.Parse(dat.ReadLine());
                            // For each result the file holds a side count followed by the figures
                            // for each side.
                            int resultCount = int.Parse(dat.ReadLine());
                            for (int resultIndex = 0; resultIndex < resultCount; resultIndex++)
                            {
                                // Discards the side count that Save writes ahead of the sides,
                                // because the lines below always read two sides. For example, a
                                // result saved as 2, A, 150, 8, 20, B, 151, 3, 18.4 gives Runs
                                // {A:150, B:151}, Wickets {A:8, B:3} and Overs {A:20, B:18.4}.
                                dat.ReadLine();
                                TournamentResult tr = new TournamentResult();
                                string side1 = dat.ReadLine();
                                tr.Runs.Add(side1, int.Parse(dat.ReadLine()));
                                tr.Wickets.Add(side1, int.Parse(dat.ReadLine()));
                                tr.Overs.Add(side1, float.Parse(dat.ReadLine()));
                                string side2 = dat.ReadLine();
                                tr.Runs.Add(side2, int.Parse(dat.ReadLine()));
                                tr.Wickets.Add(side2, int.Parse(dat.ReadLine()));
                                tr.Overs.Add(side2, float.Parse(dat.ReadLine()));
                                // tr goes into the list before Read runs, and Read still fills
                                // that same object.
                                team.Result.Add(tr);
                                // Files above version 2860 carry more data for each result after
                                // the side figures, and TournamentResult.Read consumes it; older
                                // files have nothing there.
                                if(ver > 2860)
                                {
                                    tr.Read(dat);
                                }
                            }
                            prevTeams[entryKey][pool].Add(teamName, team);
                        }
                    }
                }
            }
            // teams section: pools, each holding teams. Unlike prevTeams, each team entry starts
            // with its squad, before the standing figures.
            teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();
            {
                count = int.Parse(dat.ReadLine());
                for (int i = 0; i < count; i++)
                {
                    entryKey = dat.ReadLine();
                    innerCount = int.Parse(dat.ReadLine());
                    teams.Add(entryKey, new SortedDictionary<string, TournamentTeam>());
                    for (int j = 0; j < innerCount; j++)
                    {
                        string teamName = dat.ReadLine();
                        // Squad list: a count, then that many lines. A count of 0 gives an empty
                        // list, not null.
                        List<string> squad = new List<string>();
                        int listCount = int.Parse(dat.ReadLine());
                        int resultCount;
                        for (int index = 0; index < listCount; index++)
                        {
                            squad.Add(dat.ReadLine());
                        }
                        TournamentTeam team = new TournamentTeam(teamName, (TeamManager.Control)int.Parse(dat.ReadLine()));
                        // The squad goes onto the shared TeamManager entry, not onto the
                        // TournamentTeam. The team name must already be a key in TeamList, or the
                        // indexer throws.
                        TeamManager.Instance.TeamList[teamName].Squad = squad;
                        team._Points = float.Parse(dat.ReadLine());
                        team.BP = float.Parse(dat.ReadLine());
                        team.Wins = int.Parse(dat.ReadLine());
                        team.Losses = int.Parse(dat.ReadLine());
                        team.Draws = int.Parse(dat.ReadLine());
                        {
                            resultCount = int.Parse(dat.ReadLine());
                            for (int index = 0; index < resultCount; index++)
                            {
                                // listCount is reused here to hold this result's side count.
                                listCount = int.Parse(dat.ReadLine());
                                TournamentResult tr = new TournamentResult();
                                // Each pass reads two sides, and the break stops the loop once
                                // Runs holds listCount sides. With listCount 2, pass 0 reads both
                                // sides, Runs then has 2 keys, and pass 1 breaks, so exactly two
                                // sides are read.
                                for (int pass = 0; pass < listCount; pass++)
                                {
                                    if (tr.Runs.Keys.Count == listCount) break;
                                    string side1 = dat.ReadLine();
                                    tr.Runs.Add(side1, int.Parse(dat.ReadLine()));
                                    tr.Wickets.Add(side1, int.Parse(dat.ReadLine()));
                                    tr.Overs.Add(side1, float.Parse(dat.ReadLine()));
                                    string side2 = dat.ReadLine();
                                    tr.Runs.Add(side2, int.Parse(dat.ReadLine()));
                                    tr.Wickets.Add(side2, int.Parse(dat.ReadLine()));
                                    tr.Overs.Add(side2, float.Parse(dat.ReadLine()));
                                }
                                if(ver > 2860)
                                {
                                    tr.Read(dat);
                                }
                                team.Result.Add(tr);
                            }
                        }
                        teams[entryKey].Add(teamName, team);
                    }
                }
            }
            // fixture section: a pool count, then for each pool its name and fixture count, and
            // for each fixture team1, team2, time, venue and, above version 3009, result and
            // winner.
            fixture = new Dictionary<string, List<TournamentFixture>>();
            {
                count = int.Parse(dat.ReadLine());
                for (int i = 0; i < count; i++)
                {
                    string pool = dat.ReadLine();
                    int fixtureCount = int.Parse(dat.ReadLine());
                    fixture.Add(pool, new List<TournamentFixture>());
                    for (int fixtureIndex = 0; fixtureIndex < fixtureCount; fixtureIndex++)
                    {
                        string team1 = dat.ReadLine();
                        string team2 = dat.ReadLine();
                        int time = int.Parse(dat.ReadLine());
                        string venue = dat.ReadLine();
                        // Files at version 3009 or lower have no result or winner lines, so these
                        // stay null.
                        string result = null;
                        string winner = null;
                        if (ver > 3009)
                        {
                            result = dat.ReadLine();
                            winner = dat.ReadLine();
                        }

                        TournamentFixture tournamentFixture = new TournamentFixture(pool, team1, team2);
                        tournamentFixture.Time = time;
                        tournamentFixture.Venue = venue;
                        tournamentFixture.result = result;
                        tournamentFixture.Winner = winner;
                        this.fixture[pool].Add(tournamentFixture);
                    }
                }
            }
            // gameNumber section: a count, then pairs of key and integer lines.
            gameNumber = new Dictionary<string, int>();
            {
                count = int.Parse(dat.ReadLine());
                for (int i = 0; i < count; i++)
                {
                    string gameKey = dat.ReadLine();
                    gameNumber.Add(gameKey, int.Parse(dat.ReadLine()));                    
                }
            }
            // Unlike the other flags, this one goes through int.Parse, so a non-numeric line
            // throws here instead of reading as false.
            TournamentKnockout = int.Parse(dat.ReadLine()) == 1;
            tournamentTeams = int.Parse(dat.ReadLine());
            pools = int.Parse(dat.ReadLine());
            TournamentTop = int.Parse(dat.ReadLine());
            // An empty line here means there is no current fixture and no more fixture lines
            // follow. Otherwise the pool is followed by team1, team2, time, venue and, above
            // version 3009, result. No winner line is stored for the current fixture.
            fixturePool = dat.ReadLine();
            if (fixturePool.Length > 0)
            {
                // C# evaluates arguments left to right, so the first ReadLine gives team1 and the
                // second gives team2.
                currentFixture = new TournamentFixture(fixturePool, dat.ReadLine(), dat.ReadLine());
                currentFixture.Time = int.Parse(dat.ReadLine());
                currentFixture.Venue = dat.ReadLine();
                if (ver > 3009)
                {
                    currentFixture.result = dat.ReadLine();
                }
            }
            // Remaining tournament values, one line each, in the order Save writes them.
            tournamentWinner = dat.ReadLine();
            isTournamentDone = dat.ReadLine().CompareTo("1") == 0;
            domesticLeague = dat.ReadLine();
            domesticStage = dat.ReadLine();
            domesticPool = int.Parse(dat.ReadLine());
            // The stage is stored as its integer value, like the game mode.
            tournamentStage = (GameInstance.TournamentStages)int.Parse(dat.ReadLine());
            {
                // Result lines: a count, then that many strings.
                count = int.Parse(dat.ReadLine());
                tournamentResult = new List<string>();
                for (int i = 0; i < count; i++)
                {
                    tournamentResult.Add(dat.ReadLine());
                }
            }
            {
                // These player figures go straight into PlayerDescriptionManager, with 23 lines
                // per player after the key, in the order Save writes them.
                count = int.Parse(dat.ReadLine());
                for (int i = 0; i < count; i++)
                {
                    entryKey = dat.ReadLine();
                    // Only players already in the manager receive values. Lines for any other
                    // player are skipped so the reader stays aligned.
                    if (PlayerDescriptionManager.Instance.List.ContainsKey(entryKey))
                    {
                        PlayerDescriptionManager.Instance.List[entryKey].Runs = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].BallsFaced = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].Fours = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].Sixes = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].Hundreds = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].Fifties = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].NotOuts = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].HighestScore = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].HighestNotOut = dat.ReadLine().CompareTo("1") == 0;
                        PlayerDescriptionManager.Instance.List[entryKey].Innings = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].RunsConceded = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].Wickets = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].Balls = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].MostWickets = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].MostRuns = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].FourWicketHauls = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].FiveWicketHauls = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].TenWicketHauls = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].Catches = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].Runouts = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].Stumpings = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].BattingForm=float.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[entryKey].BowlingForm=float.Parse(dat.ReadLine());
                    }
                    else
                    {
                        // 23 is the number of value lines per player: 21 integer or flag figures
                        // plus batting and bowling form. Skipping exactly that many puts the
                        // reader on the next player key.
                        for (int j = 0; j < 23; j++)
                        {
                            dat.ReadLine();
                        }
                    }
                }
            }
            {
                // Snapshot stats section: a count, then for each player the key and 21 value lines
                // in the same field order that Save uses for this block.
                count = int.Parse(dat.ReadLine());
                stats = new Dictionary<string, TournamentStats>();
                for (int i = 0; i < count; i++)
                {
                    entryKey = dat.ReadLine();
                    // Add throws if a player key appears twice in this section.
                    stats.Add(entryKey, new TournamentStats());
                    stats[entryKey].balls = int.Parse(dat.ReadLine());
                    stats[entryKey].ballsFaced = int.Parse(dat.ReadLine());
                    stats[entryKey].catches = int.Parse(dat.ReadLine());
                    stats[entryKey].fifties = int.Parse(dat.ReadLine());
                    stats[entryKey].fiveWickets = int.Parse(dat.ReadLine());
                    stats[entryKey].fours = int.Parse(dat.ReadLine());
                    stats[entryKey].fourWickets = int.Parse(dat.ReadLine());
                    stats[entryKey].highestNotOut = dat.ReadLine().CompareTo("1") == 0;
                    stats[entryKey].highestScore = int.Parse(dat.ReadLine());
                    stats[entryKey].hundreds = int.Parse(dat.ReadLine());
                    stats[entryKey].innings = int.Parse(dat.ReadLine());
                    stats[entryKey].mostRuns = int.Parse(dat.ReadLine());
                    stats[entryKey].mostWickets = int.Parse(dat.ReadLine());
                    stats[entryKey].notOuts = int.Parse(dat.ReadLine());
                    stats[entryKey].runouts = int.Parse(dat.ReadLine());
                    stats[entryKey].runs = int.Parse(dat.ReadLine());
                    stats[entryKey].runsConceded = int.Parse(dat.ReadLine());
                    stats[entryKey].sixes = int.Parse(dat.ReadLine());
                    stats[entryKey].stumpings = int.Parse(dat.ReadLine());
                    stats[entryKey].tenWickets = int.Parse(dat.ReadLine());
                    stats[entryKey].wickets = int.Parse(dat.ReadLine());
                }
            }
        }

        /// <summary>
        /// Writes every section in the exact order Load reads it, one value per WriteLine. Two
        /// parts come from live state rather than from this object: squads come from TeamManager,
        /// and the first player-statistics block comes from PlayerDescriptionManager. Save always
        /// writes the newest layout, with per-result data and fixture result and winner lines, so
        /// Load needs a version above 3009 to read what it writes.
        /// </summary>
        public void Save(StreamWriter dat)
        {
            //career
            dat.WriteLine(career.Keys.Count);
            foreach (string player in career.Keys)
            {
                dat.WriteLine(player);
                dat.WriteLine(career[player].Keys.Count);
                foreach (GameInstance.GameMode gameMode in career[player].Keys)
                {
                    dat.WriteLine((int)gameMode);
                    // CareerDescription.Save must write exactly the lines that
                    // CareerDescription.Load reads back.
                    career[player][gameMode].Save(dat);
                }
            }
            //calendar
            dat.WriteLine(calendarYear);
            dat.WriteLine(calendarMonth);
            dat.WriteLine(calendarDay);
            //isSeries
            dat.WriteLine(isSeries ? 1 : 0);
            //tournamentLocation
            dat.WriteLine(tournamentLocation);
            //knockoutStage
            dat.WriteLine(knockoutStage);
            //bestOf
            dat.WriteLine(bestOf);
            dat.WriteLine(SquadSize);
                        
            //prevTeams
            dat.WriteLine(prevTeams.Keys.Count);
            // Enumeration follows sorted key order at every level, so the file lists rounds, pools
            // and teams in sorted order.
            foreach (string round in prevTeams.Keys)
            {
                dat.WriteLine(round);
                dat.WriteLine(prevTeams[round].Keys.Count);
                foreach (string pool in prevTeams[round].Keys)
                {
                    dat.WriteLine(pool);
                    dat.WriteLine(prevTeams[round][pool].Keys.Count);
                    foreach (string teamName in prevTeams[round][pool].Keys)
                    {
                        dat.WriteLine(teamName);
                        dat.WriteLine((int)prevTeams[round][pool][teamName].Control);
                        dat.WriteLine(prevTeams[round][pool][teamName]._Points);
                        dat.WriteLine(prevTeams[round][pool][teamName].BP);
                        dat.WriteLine(prevTeams[round][pool][teamName].Wins);
                        dat.WriteLine(prevTeams[round][pool][teamName].Losses);
                        dat.WriteLine(prevTeams[round][pool][teamName].Draws);
                        dat.WriteLine(prevTeams[round][pool][teamName].Result.Count);
                        for (int i = 0; i < prevTeams[round][pool][teamName].Result.Count; i++)
                        {
                            // The side count is taken from Overs, but each side's values are read
                            // from Runs, Wickets and Overs. Each side key must exist in all three,
                            // or the indexer throws.
                            dat.WriteLine(prevTeams[round][pool][teamName].Result[i].Overs.Keys.Count);
                            foreach (string side in prevTeams[round][pool][teamName].Result[i].Overs.Keys)
                            {
                                dat.WriteLine(side);
                                dat.WriteLine(prevTeams[round][pool][teamName].Result[i].Runs[side]);
                                dat.WriteLine(prevTeams[round][pool][teamName].Result[i].Wickets[side]);
                                dat.WriteLine(prevTeams[round][pool][teamName].Result[i].Overs[side]);
                            }
                            // Extra data for each result, which Load reads back through
                            // TournamentResult.Read only when the file version is above 2860.
                            prevTeams[round][pool][teamName].Result[i].Save(dat);
                        }
                    }
                }
            }
            //teams
            dat.WriteLine(teams.Keys.Count);
            foreach (string pool in teams.Keys)
            {
                dat.WriteLine(pool);
                dat.WriteLine(teams[pool].Keys.Count);
                foreach (string teamName in teams[pool].Keys)
                {
                    dat.WriteLine(teamName);
                    // A null squad is written as a count of 0, which Load turns into an empty
                    // list.
                    if (TeamManager.Instance.TeamList[teamName].Squad != null)
                    {
                        dat.WriteLine(TeamManager.Instance.TeamList[teamName].Squad.Count);
                        for (int i = 0; i < TeamManager.Instance.TeamList[teamName].Squad.Count; i++)
                        {
                            dat.WriteLine(TeamManager.Instance.TeamList[teamName].Squad[i]);
                        }
                    }
                    else
                    {
                        dat.WriteLine(0);
                    }
                    // After the squad come Control, points, BP, wins, losses, draws and the
                    // results, in the layout Load expects.
                    dat.WriteLine((int)teams[pool][teamName].Control);
                    dat.WriteLine(teams[pool][teamName]._Points);
                    dat.WriteLine(teams[pool][teamName].BP);
                    dat.WriteLine(teams[pool][teamName].Wins);
                    dat.WriteLine(teams[pool][teamName].Losses);
                    dat.WriteLine(teams[pool][teamName].Draws);
                    dat.WriteLine(teams[pool][teamName].Result.Count);
                    for (int i = 0; i < teams[pool][teamName].Result.Count; i++)
                    {
                        dat.WriteLine(teams[pool][teamName].Result[i].Overs.Keys.Count);
                        foreach (string side in teams[pool][teamName].Result[i].Overs.Keys)
                        {
                            dat.WriteLine(side);
                            dat.WriteLine(teams[pool][teamName].Result[i].Runs[side]);
                            dat.WriteLine(teams[pool][teamName].Result[i].Wickets[side]);
                            dat.WriteLine(teams[pool][teamName].Result[i].Overs[side]);
                        }
                        teams[pool][teamName].Result[i].Save(dat);
                    }
                }
            }
            //fixture
            dat.WriteLine(fixture.Keys.Count);
            foreach (string pool in fixture.Keys)
            {
                dat.WriteLine(pool);
                dat.WriteLine(fixture[pool].Count);
                for (int i = 0; i < fixture[pool].Count; i++)
                {
                    dat.WriteLine(fixture[pool][i].Team1);
                    dat.WriteLine(fixture[pool][i].Team2);
                    dat.WriteLine(fixture[pool][i].Time);
                    dat.WriteLine(fixture[pool][i].Venue);
                    // TextWriter writes a null string as an empty line, so a null result or winner
                    // reloads as an empty string rather than null.
                    dat.WriteLine(fixture[pool][i].result);                    
                    dat.WriteLine(fixture[pool][i].Winner);
                }
            }
            //gameNumber
            dat.WriteLine(gameNumber.Keys.Count);
            foreach (string gameKey in gameNumber.Keys)
            {
                dat.WriteLine(gameKey);
                dat.WriteLine(gameNumber[gameKey]);
            }
            //tournamentKnockout
            dat.WriteLine(TournamentKnockout ? 1 : 0);
            //tournamentTeams
            dat.WriteLine(tournamentTeams);
            //pools
            dat.WriteLine(pools);
            //tournamentTop
            dat.WriteLine(TournamentTop);            
            // The pool is written first because Load decides from that line alone whether fixture
            // fields follow. The winner is not written for the current fixture.
            if (currentFixture != null)
            {
                dat.WriteLine(currentFixture.Pool);
                dat.WriteLine(currentFixture.Team1);
                dat.WriteLine(currentFixture.Team2);
                dat.WriteLine(currentFixture.Time);
                dat.WriteLine(currentFixture.Venue);
                dat.WriteLine(currentFixture.result);
            }
            else
            {
                // Blank line for no current fixture; Load reads it as an empty pool and skips the
                // fixture fields.
                dat.WriteLine();
            }
            //tournamentWinner
            dat.WriteLine(tournamentWinner);
            //isTournamentDone
            dat.WriteLine(isTournamentDone ? 1 : 0);
            //domesticLeague
            dat.WriteLine(domesticLeague);
            //domesticStage
            dat.WriteLine(domesticStage);
            //domesticPool
            dat.WriteLine(domesticPool);
            //tournamentStage
            dat.WriteLine((int)tournamentStage);
            //tournamentResult
            dat.WriteLine(tournamentResult.Count);
            for (int i = 0; i < tournamentResult.Count; i++)
            {
                dat.WriteLine(tournamentResult[i]);
            }

            //stats
            dat.WriteLine(PlayerDescriptionManager.Instance.List.Keys.Count);
            foreach (string player in PlayerDescriptionManager.Instance.List.Keys)
            {
                dat.WriteLine(player);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Runs);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].BallsFaced);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Fours);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Sixes);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Hundreds);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Fifties);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].NotOuts);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].HighestScore);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].HighestNotOut ? 1 : 0);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Innings);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].RunsConceded);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Wickets);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Balls);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].MostWickets);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].MostRuns);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].FourWicketHauls);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].FiveWicketHauls);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].TenWicketHauls);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Catches);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Runouts);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].Stumpings);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].BattingForm);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[player].BowlingForm);
            }
            // Second statistics block, written from this object's stats field in the order Load
            // reads it back into stats.
            dat.WriteLine(stats.Keys.Count);
            foreach (string player in stats.Keys)
            {
                dat.WriteLine(player);
                dat.WriteLine(stats[player].balls);
                dat.WriteLine(stats[player].ballsFaced);
                dat.WriteLine(stats[player].catches);
                dat.WriteLine(stats[player].fifties);
                dat.WriteLine(stats[player].fiveWickets);
                dat.WriteLine(stats[player].fours);
                dat.WriteLine(stats[player].fourWickets);
                dat.WriteLine(stats[player].highestNotOut ? 1 : 0);
                dat.WriteLine(stats[player].highestScore);
                dat.WriteLine(stats[player].hundreds);
                dat.WriteLine(stats[player].innings);
                dat.WriteLine(stats[player].mostRuns);
                dat.WriteLine(stats[player].mostWickets);
                dat.WriteLine(stats[player].notOuts);
                dat.WriteLine(stats[player].runouts);
                dat.WriteLine(stats[player].runs);
                dat.WriteLine(stats[player].runsConceded);
                dat.WriteLine(stats[player].sixes);
                dat.WriteLine(stats[player].stumpings);
                dat.WriteLine(stats[player].tenWickets);
                dat.WriteLine(stats[player].wickets);
            }
        }

        /// <summary>
        /// Applies the snapshot to a GameInstance and to the shared player list, the reverse of
        /// Copy. Collections are rebuilt as new containers on p, and each team and fixture goes
        /// through its Copy method instead of being added as the stored object. Where a collection
        /// in the snapshot is null, p gets an empty one rather than null.
        /// </summary>
        public void Restore(GameInstance p)
        {
            // Copies the instance's current date into its second set of date fields. This method
            // assigns nothing from the snapshot's calendarYear, calendarMonth or calendarDay.
            p.calendarYear2 = p.calendarYear;
            p.calendarMonth2 = p.calendarMonth;
            p.calendarDay2 = p.calendarDay;

            // career stays null on a new instance until Copy or Load fills it.
            if (career != null)
            {
                foreach (string player in career.Keys)
                {
                    // Players in the snapshot but missing from the live list are skipped. For
                    // players present, the whole career dictionary is replaced, so any mode not in
                    // the snapshot is dropped.
                    if (PlayerDescriptionManager.Instance.List.ContainsKey(player))
                    {
                        PlayerDescriptionManager.Instance.List[player].career = new Dictionary<GameInstance.GameMode, CareerDescription>();
                        foreach (GameInstance.GameMode gameMode in career[player].Keys)
                        {
                            PlayerDescriptionManager.Instance.List[player].career.Add(gameMode, career[player][gameMode].Copy());
                        }
                    }
                }
            }
            p.Mode = mode;
            p.isSeries = isSeries;
            // isTournament is always the opposite of isSeries. Copy stores isSeries as IsSeries &&
            // !IsTournament, so an instance that reported both comes back with isSeries false and
            // isTournament true.
            p.isTournament = !isSeries;
            p.tournamentLocation = tournamentLocation;
            p.knockoutStage = knockoutStage;
            p.bestOf = bestOf;
            p.SquadSize = SquadSize;
            // IsTournamentDone is cleared here, and the lowercase isTournamentDone field takes the
            // snapshot's value further down; both assignments run, in that order.
            p.IsTournamentDone = false;
            // Each container on p is created even when the snapshot's is null, so none of these
            // are left null on p.
            p.prevTeams = new SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>>();
            if (prevTeams != null)
            {
                foreach (string round in prevTeams.Keys)
                {
                    p.prevTeams.Add(round, new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>());
                    foreach (string pool in prevTeams[round].Keys)
                    {
                        p.prevTeams[round].Add(pool, new SortedDictionary<string, TournamentTeam>());
                        foreach (string teamName in prevTeams[round][pool].Keys)
                        {
                            p.prevTeams[round][pool].Add(teamName, prevTeams[round][pool][teamName].Copy());
                        }
                    }
                }
            }
            p.teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();
            if (teams != null)
            {
                foreach (string pool in teams.Keys)
                {
                    p.teams.Add(pool, new SortedDictionary<string, TournamentTeam>());
                    foreach (string teamName in teams[pool].Keys)
                    {
                        p.teams[pool].Add(teamName, teams[pool][teamName].Copy());
                    }
                }
            }
            p.fixture = new Dictionary<string, List<TournamentFixture>>();
            if (fixture != null)
            {
                foreach (string pool in fixture.Keys)
                {
                    p.fixture.Add(pool, new List<TournamentFixture>());
                    for (int i = 0; i < fixture[pool].Count; i++)
                    {
                        p.fixture[pool].Add(fixture[pool][i].Copy());
                    }
                }
            }
            p.gameNumber = new Dictionary<string, int>();
            if (gameNumber != null)
            {
                foreach (string gameKey in gameNumber.Keys)
                {
                    p.gameNumber.Add(gameKey, gameNumber[gameKey]);
                }
            }
            p.TournamentKnockout = TournamentKnockout;
            p.tournamentTeams = tournamentTeams;
            p.pools = pools;
            p.TournamentTop = TournamentTop;
            // With no current fixture in the snapshot, p.currentFixture keeps its earlier value;
            // this code does not clear it.
            if (currentFixture != null)
            {
                p.currentFixture = currentFixture.Copy();
            }
            p.tournamentWinner = tournamentWinner;
            p.isTournamentDone = isTournamentDone;
            p.domesticLeague = domesticLeague;
            p.domesticStage = domesticStage;
            p.domesticPool = domesticPool;
            p.tournamentStage = tournamentStage;
            p.tournamentResult = new List<string>();
            if (tournamentResult != null)
            {
                for (int i = 0; i < tournamentResult.Count; i++)
                {
                    p.tournamentResult.Add(tournamentResult[i]);
                }
            }
            // Figures are written back by player key with no ContainsKey check, unlike the career
            // loop, so every key in stats must exist in the manager's list. Batting and bowling
            // form are not in stats and stay as they are.
            if (stats != null)
            {
                foreach (string player in stats.Keys)
                {
                    PlayerDescriptionManager.Instance.List[player].Wickets = stats[player].wickets;
                    PlayerDescriptionManager.Instance.List[player].TenWicketHauls = stats[player].tenWickets;
                    PlayerDescriptionManager.Instance.List[player].Stumpings = stats[player].stumpings;
                    PlayerDescriptionManager.Instance.List[player].Sixes = stats[player].sixes;
                    PlayerDescriptionManager.Instance.List[player].RunsConceded = stats[player].runsConceded;
                    PlayerDescriptionManager.Instance.List[player].Runs = stats[player].runs;
                    PlayerDescriptionManager.Instance.List[player].Runouts = stats[player].runouts;
                    PlayerDescriptionManager.Instance.List[player].NotOuts = stats[player].notOuts;
                    PlayerDescriptionManager.Instance.List[player].MostWickets = stats[player].mostWickets;
                    PlayerDescriptionManager.Instance.List[player].MostRuns = stats[player].mostRuns;
                    PlayerDescriptionManager.Instance.List[player].Innings = stats[player].innings;
                    PlayerDescriptionManager.Instance.List[player].Hundreds = stats[player].hundreds;
                    PlayerDescriptionManager.Instance.List[player].HighestScore = stats[player].highestScore;
                    PlayerDescriptionManager.Instance.List[player].HighestNotOut = stats[player].highestNotOut;
                    PlayerDescriptionManager.Instance.List[player].FourWicketHauls = stats[player].fourWickets;
                    PlayerDescriptionManager.Instance.List[player].Fours = stats[player].fours;
                    PlayerDescriptionManager.Instance.List[player].FiveWicketHauls = stats[player].fiveWickets;
                    PlayerDescriptionManager.Instance.List[player].Fifties = stats[player].fifties;
                    PlayerDescriptionManager.Instance.List[player].Catches = stats[player].catches;
                    PlayerDescriptionManager.Instance.List[player].BallsFaced = stats[player].ballsFaced;
                    PlayerDescriptionManager.Instance.List[player].Balls = stats[player].balls;
                }
            }
        }

        /// <summary>
        /// Captures a GameInstance and the player list into this object, replacing every field.
        /// Each collection is rebuilt, teams and fixtures go through their Copy methods, and single
        /// values are assigned directly. p.currentFixture is copied without a null check, so it
        /// must be set before this is called.
        /// </summary>
        public void Copy(GameInstance p)
        {
            career = new Dictionary<string, Dictionary<GameInstance.GameMode, CareerDescription>>();
            // Every player in the manager gets an entry, even one with no modes. Each player's
            // career dictionary must be non-null, because its Keys are read.
            foreach (string player in PlayerDescriptionManager.Instance.List.Keys)
            {
                if (!career.ContainsKey(player))
                {
                    career.Add(player, new Dictionary<GameInstance.GameMode, CareerDescription>());
                    foreach (GameInstance.GameMode gameMode in PlayerDescriptionManager.Instance.List[player].career.Keys)
                    {
                        career[player].Add(gameMode, PlayerDescriptionManager.Instance.List[player].career[gameMode].Copy());
                    }
                }
            }
            calendarYear = p.calendarYear;
            calendarMonth = p.calendarMonth;
            calendarDay = p.calendarDay;
            mode = p.mode;
            // Stored as true only for a series that is not also a tournament; Restore then sets
            // isTournament to the opposite.
            isSeries = p.IsSeries && !p.IsTournament;
            tournamentLocation = p.TournamentLocation;
            knockoutStage = p.KnockoutStage;
            bestOf = p.BestOf;
            SquadSize = p.SquadSize;
            // prevTeams and teams are rebuilt in the same nested shape as on p, with one Copy call
            // per team.
            prevTeams = new SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>>();
            foreach (string round in p.PrevTeams.Keys)
            {
                prevTeams.Add(round, new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>());
                foreach (string pool in p.PrevTeams[round].Keys)
                {
                    prevTeams[round].Add(pool, new SortedDictionary<string, TournamentTeam>());
                    foreach (string teamName in p.PrevTeams[round][pool].Keys)
                    {
                        prevTeams[round][pool].Add(teamName, p.PrevTeams[round][pool][teamName].Copy());
                    }
                }
            }
            teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();
            foreach (string pool in p.teams.Keys)
            {
                teams.Add(pool, new SortedDictionary<string, TournamentTeam>());
                foreach (string teamName in p.teams[pool].Keys)
                {
                    teams[pool].Add(teamName, p.teams[pool][teamName].Copy());
                }
            }
            fixture = new Dictionary<string, List<TournamentFixture>>();
            foreach (string pool in p.fixture.Keys)
            {
                fixture.Add(pool, new List<TournamentFixture>());
                for (int i = 0; i < p.fixture[pool].Count; i++)
                {
                    fixture[pool].Add(p.fixture[pool][i].Copy());
                }
            }
            gameNumber = new Dictionary<string, int>();
            // The values are read from TournamentGameNumber here, while Restore writes them to
            // p.gameNumber.
            foreach (string gameKey in p.TournamentGameNumber.Keys)
            {
                gameNumber.Add(gameKey, p.TournamentGameNumber[gameKey]);
            }
            TournamentKnockout = p.TournamentKnockout;
            tournamentTeams = p.tournamentTeams;
            pools = p.pools;
            TournamentTop = p.TournamentTop;
            // Throws NullReferenceException if p has no current fixture, because Copy is called on
            // it directly.
            currentFixture = p.currentFixture.Copy();
            tournamentWinner = p.TournamentWinner;
            isTournamentDone = p.IsTournamentDone;
            domesticLeague = p.DomesticLeague;
            domesticStage = p.DomesticStage;
            domesticPool = p.DomesticPool;
            tournamentStage = p.TournamentStage;
            tournamentResult = new List<string>();
            for (int i = 0; i < p.TournamentResult.Count; i++)
            {
                tournamentResult.Add(p.TournamentResult[i]);
            }
            // One TournamentStats per player in the manager, holding every figure except batting
            // and bowling form; Save writes those two from the live player block instead.
            stats = new Dictionary<string, TournamentStats>();
            foreach (string player in PlayerDescriptionManager.Instance.List.Keys)
            {
                stats.Add(player, new TournamentStats());
                stats[player].wickets = PlayerDescriptionManager.Instance.List[player].Wickets;
                stats[player].tenWickets = PlayerDescriptionManager.Instance.List[player].TenWicketHauls;
                stats[player].stumpings = PlayerDescriptionManager.Instance.List[player].Stumpings;
                stats[player].sixes = PlayerDescriptionManager.Instance.List[player].Sixes;
                stats[player].runsConceded = PlayerDescriptionManager.Instance.List[player].RunsConceded;
                stats[player].runs = PlayerDescriptionManager.Instance.List[player].Runs;
                stats[player].runouts = PlayerDescriptionManager.Instance.List[player].Runouts;
                stats[player].notOuts = PlayerDescriptionManager.Instance.List[player].NotOuts;
                stats[player].mostWickets = PlayerDescriptionManager.Instance.List[player].MostWickets;
                stats[player].mostRuns = PlayerDescriptionManager.Instance.List[player].MostRuns;
                stats[player].innings = PlayerDescriptionManager.Instance.List[player].Innings;
                stats[player].hundreds = PlayerDescriptionManager.Instance.List[player].Hundreds;
                stats[player].highestScore = PlayerDescriptionManager.Instance.List[player].HighestScore;
                stats[player].highestNotOut = PlayerDescriptionManager.Instance.List[player].HighestNotOut;
                stats[player].fourWickets = PlayerDescriptionManager.Instance.List[player].FourWicketHauls;
                stats[player].fours = PlayerDescriptionManager.Instance.List[player].Fours;
                stats[player].fiveWickets = PlayerDescriptionManager.Instance.List[player].FiveWicketHauls;
                stats[player].fifties = PlayerDescriptionManager.Instance.List[player].Fifties;
                stats[player].catches = PlayerDescriptionManager.Instance.List[player].Catches;
                stats[player].ballsFaced = PlayerDescriptionManager.Instance.List[player].BallsFaced;
                stats[player].balls = PlayerDescriptionManager.Instance.List[player].Balls;
            }            
        }
    }
}
