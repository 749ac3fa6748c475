using System;
using System.Collections.Generic;
using System.Linq;
using Cricket.Utility;
using System.IO;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
    /// <summary>
    /// Snapshot of tournament or series progress. Save writes one value per line and Load reads
    /// them back in exactly the same order, so any field added, removed or reordered in one method
    /// must change the same way in the other, or every later line is parsed as the wrong field.
    /// </summary>
    [Serializable]
    public class TournamentBackup
    {
        public Dictionary<string, Dictionary<GameInstance.GameMode, CareerDescription>> career;

        public int calendarYear;

        public int calendarMonth;

        public int calendarDay;

        public GameInstance.GameMode mode;

        public bool isSeries;

        public string tournamentLocation;

        public int knockoutStage;

        public int bestOf;

        public int SquadSize;

        public SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>> prevTeams;

        public SortedDictionary<string, SortedDictionary<string, TournamentTeam>> teams;

        public Dictionary<string, List<TournamentFixture>> fixture;

        public Dictionary<string, int> gameNumber;

        public bool TournamentKnockout;

        public int tournamentTeams;

        public int pools;

        public int TournamentTop;

        public TournamentFixture currentFixture;

        public string tournamentWinner;

        public bool isTournamentDone;

        public string domesticLeague;

        public string domesticStage;

        public int domesticPool;

        public GameInstance.TournamentStages tournamentStage;

        public List<string> tournamentResult;

        public Dictionary<string, TournamentStats> stats;

        /// <summary>
        /// Rebuilds the snapshot from a line-per-value stream written by Save. ver is the version
        /// of the data being read. Results carry an extra block only when ver is above 2860, and
        /// fixtures carry result and winner lines only when ver is above 3009. A short or malformed
        /// stream makes int.Parse or float.Parse throw partway through, leaving the fields read so
        /// far filled and the rest unchanged.
        /// </summary>
        public void Load(FastFileReader dat,int ver)
        {
            int i1, j1;
            string num3;
            string key1;
            career = new Dictionary<string, Dictionary<GameInstance.GameMode, CareerDescription>>();
            {
                // Every collection is stored as its count followed by its entries. A count of zero
                // leaves the dictionary empty and moves straight to the next section.
                i1 = int.Parse(dat.ReadLine());
                for (int i = 0; i < i1; i++)
                {
                    key1 = dat.ReadLine();
                    // Dictionary.Add throws on a repeated key, so a stream that lists the same
                    // player twice fails the whole load.
                    career.Add(key1, new Dictionary<GameInstance.GameMode, CareerDescription>());
                    j1 = int.Parse(dat.ReadLine());
                    for (int j = 0; j < j1; j++)
                    {
                        // Game modes are stored as their integer enum values, so renumbering
                        // GameMode would remap saved careers to the wrong modes.
                        GameInstance.GameMode key2 = (GameInstance.GameMode)int.Parse(dat.ReadLine());
                        career[key1].Add(key2, new CareerDescription());
                        career[key1][key2].Load(dat);
                    }
                }
            }
            calendarYear = int.Parse(dat.ReadLine());
            calendarMonth = int.Parse(dat.ReadLine());
            calendarDay = int.Parse(dat.ReadLine());
            // Flags are written as 1 or 0. Only the exact text "1" reads as true, and any other
            // line reads as false.
            isSeries = dat.ReadLine().CompareTo("1") == 0;
            tournamentLocation = dat.ReadLine();
            knockoutStage = int.Parse(dat.ReadLine());
            bestOf = int.Parse(dat.ReadLine());
            SquadSize = int.Parse(dat.ReadLine());

            prevTeams = new SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>>();
            {
                i1 = int.Parse(dat.ReadLine());
                for (int i = 0; i < i1; i++)
                {
                    key1 = dat.ReadLine();
                    int j2 = int.Parse(dat.ReadLine());
                    prevTeams.Add(key1, new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>());
                    for (int j = 0; j < j2; j++)
                    {
                        string key2 = dat.ReadLine();
                        int j3 = int.Parse(dat.ReadLine());
                        prevTeams[key1].Add(key2, new SortedDictionary<string, TournamentTeam>());
                        for (int k = 0; k < j3; k++)
                        {
                            string key0 = dat.ReadLine();
                            TournamentTeam item = new TournamentTeam(key0, (TeamManager.Control)int.Parse(dat.ReadLine()));
                            item._Points = float.Parse(dat.ReadLine());
                            item.BP = float.Parse(dat.ReadLine());
                            item.Wins = int.Parse(dat.ReadLine());
                            item.Losses = int.Parse(dat.ReadLine());
                            item.Draws = int.Parse(dat.ReadLine());
                            int j0 = int.Parse(dat.ReadLine());
                            for (int i0 = 0; i0 < j0; i0++)
                            {
                                // Save writes the number of sides here, but this loop discards
                                // that line and always reads exactly two sides. Each result in
                                // this section therefore has to hold two entries for the following
                                // lines to line up.
                                dat.ReadLine();
                                TournamentResult tr = new TournamentResult();
                                string key3 = dat.ReadLine();
                                // Runs, wickets and overs share one key per side, so one side
                                // appears once in all three dictionaries. A result that names the
                                // same side twice throws on Add.
                                tr.Runs.Add(key3, int.Parse(dat.ReadLine()));
                                tr.Wickets.Add(key3, int.Parse(dat.ReadLine()));
                                tr.Overs.Add(key3, float.Parse(dat.ReadLine()));
                                string key4 = dat.ReadLine();
                                tr.Runs.Add(key4, int.Parse(dat.ReadLine()));
                                tr.Wickets.Add(key4, int.Parse(dat.ReadLine()));
                                tr.Overs.Add(key4, float.Parse(dat.ReadLine()));
                                item.Result.Add(tr);
                                // Saves from version 2860 and earlier have no extra per-result
                                // block, so reading it from them would consume the next record's
                                // lines.
                                if(ver > 2860)
                                {
                                    tr.Read(dat);
                                }
                            }
                            prevTeams[key1][key2].Add(key0, item);
                        }
                    }
                }
            }
            teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();
            {
                i1 = int.Parse(dat.ReadLine());
                for (int i = 0; i < i1; i++)
                {
                    key1 = dat.ReadLine();
                    j1 = int.Parse(dat.ReadLine());
                    teams.Add(key1, new SortedDictionary<string, TournamentTeam>());
                    for (int j = 0; j < j1; j++)
                    {
                        string key2 = dat.ReadLine();
                        // The squad is written before the team's control value, because Save puts
                        // squad names first in each team record.
                        List<string> squad = new List<string>();
                        int j2 = int.Parse(dat.ReadLine());
                        int i0;
                        for (int i2 = 0; i2 < j2; i2++)
                        {
                            squad.Add(dat.ReadLine());
                        }
                        TournamentTeam item = new TournamentTeam(key2, (TeamManager.Control)int.Parse(dat.ReadLine()));
                        // The loaded squad goes straight onto the shared team list entry and not
                        // onto the tournament team. The team key must already exist in
                        // TeamManager's list, or the indexer throws.
                        TeamManager.Instance.TeamList[key2].Squad = squad;
                        item._Points = float.Parse(dat.ReadLine());
                        item.BP = float.Parse(dat.ReadLine());
                        item.Wins = int.Parse(dat.ReadLine());
                        item.Losses = int.Parse(dat.ReadLine());
                        item.Draws = int.Parse(dat.ReadLine());
                        {
                            i0 = int.Parse(dat.ReadLine());
                            for (int i2 = 0; i2 < i0; i2++)
                            {
                                // Here the side count is read and used, unlike in the
                                // previous-teams section.
                                j2 = int.Parse(dat.ReadLine());
                                TournamentResult tr = new TournamentResult();
                                for (int res0 = 0; res0 < j2; res0++)
                                {
                                    // Each pass adds two sides. With the usual count of 2, the
                                    // first pass brings the key count to 2 and this check ends the
                                    // loop. An odd count such as 3 would run a second pass and
                                    // read four sides.
                                    if (tr.Runs.Keys.Count == j2) break;
                                    string key3 = dat.ReadLine();
                                    tr.Runs.Add(key3, int.Parse(dat.ReadLine()));
                                    tr.Wickets.Add(key3, int.Parse(dat.ReadLine()));
                                    tr.Overs.Add(key3, float.Parse(dat.ReadLine()));
                                    string key4 = dat.ReadLine();
                                    tr.Runs.Add(key4, int.Parse(dat.ReadLine()));
                                    tr.Wickets.Add(key4, int.Parse(dat.ReadLine()));
                                    tr.Overs.Add(key4, float.Parse(dat.ReadLine()));
                                }
                                // The extra block follows the sides here too, matching Save, which
                                // writes sides and then calls Save on the result.
                                if(ver > 2860)
                                {
                                    tr.Read(dat);
                                }
                                item.Result.Add(tr);
                            }
                        }
                        teams[key1].Add(key2, item);
                    }
                }
            }
            fixture = new Dictionary<string, List<TournamentFixture>>();
            {
                i1 = int.Parse(dat.ReadLine());
                for (int i = 0; i < i1; i++)
                {
                    string key1_1 = dat.ReadLine();
                    int j0 = int.Parse(dat.ReadLine());
                    fixture.Add(key1_1, new List<TournamentFixture>());
                    for (int i0 = 0; i0 < j0; i0++)
                    {
                        string str1_1 = dat.ReadLine();
                        string str2_1 = dat.ReadLine();
                        int num1_1 = int.Parse(dat.ReadLine());
                        string str3_1 = dat.ReadLine();
                        // These stay null for saves from version 3009 and earlier, which stored no
                        // result or winner per fixture.
                        string str4_1 = null;
                        string str5 = null;
                        if (ver > 3009)
                        {
                            str4_1 = dat.ReadLine();
                            str5 = dat.ReadLine();
                        }

                        // The pool key is passed in because the fixture line itself does not
                        // repeat it. Each entry is stored under its pool in the dictionary.
                        TournamentFixture tournamentFixture = new TournamentFixture(key1_1, str1_1, str2_1);
                        tournamentFixture.Time = num1_1;
                        tournamentFixture.Venue = str3_1;
                        tournamentFixture.result = str4_1;
                        tournamentFixture.Winner = str5;
                        this.fixture[key1_1].Add(tournamentFixture);
                    }
                }
            }
            gameNumber = new Dictionary<string, int>();
            {
                i1 = int.Parse(dat.ReadLine());
                for (int i = 0; i < i1; i++)
                {
                    string key0 = dat.ReadLine();
                    gameNumber.Add(key0, int.Parse(dat.ReadLine()));                    
                }
            }
            TournamentKnockout = int.Parse(dat.ReadLine()) == 1;
            tournamentTeams = int.Parse(dat.ReadLine());
            pools = int.Parse(dat.ReadLine());
            TournamentTop = int.Parse(dat.ReadLine());
            // An empty line means there was no current fixture. Otherwise this line is the pool,
            // followed by team 1, team 2, time and venue.
            num3 = dat.ReadLine();
            if (num3.Length > 0)
            {
                currentFixture = new TournamentFixture(num3, dat.ReadLine(), dat.ReadLine());
                currentFixture.Time = int.Parse(dat.ReadLine());
                currentFixture.Venue = dat.ReadLine();
                // Save writes no winner line for the current fixture, so only the result is read
                // here.
                if (ver > 3009)
                {
                    currentFixture.result = dat.ReadLine();
                }
            }
            tournamentWinner = dat.ReadLine();
            isTournamentDone = dat.ReadLine().CompareTo("1") == 0;
            domesticLeague = dat.ReadLine();
            domesticStage = dat.ReadLine();
            domesticPool = int.Parse(dat.ReadLine());
            tournamentStage = (GameInstance.TournamentStages)int.Parse(dat.ReadLine());
            {
                i1 = int.Parse(dat.ReadLine());
                tournamentResult = new List<string>();
                for (int i = 0; i < i1; i++)
                {
                    tournamentResult.Add(dat.ReadLine());
                }
            }
            {
                i1 = int.Parse(dat.ReadLine());
                for (int i = 0; i < i1; i++)
                {
                    key1 = dat.ReadLine();
                    // Players not present in the live list still take up their record in the
                    // stream, so their lines are skipped and not parsed.
                    if (PlayerDescriptionManager.Instance.List.ContainsKey(key1))
                    {
                        // These values are written straight into the shared player descriptions,
                        // not into this snapshot, so Load changes live player statistics as a side
                        // effect.
                        PlayerDescriptionManager.Instance.List[key1].Runs = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].BallsFaced = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].Fours = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].Sixes = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].Hundreds = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].Fifties = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].NotOuts = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].HighestScore = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].HighestNotOut = dat.ReadLine().CompareTo("1") == 0;
                        PlayerDescriptionManager.Instance.List[key1].Innings = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].RunsConceded = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].Wickets = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].Balls = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].MostWickets = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].MostRuns = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].FourWicketHauls = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].FiveWicketHauls = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].TenWicketHauls = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].Catches = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].Runouts = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].Stumpings = int.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].BattingForm=float.Parse(dat.ReadLine());
                        PlayerDescriptionManager.Instance.List[key1].BowlingForm=float.Parse(dat.ReadLine());
                    }
                    else
                    {
                        // 23 is the number of value lines per player in this section: 21 counters
                        // and the not-out flag, plus the batting and bowling form. Adding a player
                        // field to Save or Load means changing this count too.
                        for (int j = 0; j < 23; j++)
                        {
                            dat.ReadLine();
                        }
                    }
                }
            }
            {
                i1 = int.Parse(dat.ReadLine());
                // Unlike the previous section, these statistics are kept in the snapshot and only
                // reach the players when Restore runs.
                stats = new Dictionary<string, TournamentStats>();
                for (int i = 0; i < i1; i++)
                {
                    key1 = dat.ReadLine();
                    stats.Add(key1, new TournamentStats());
                    stats[key1].balls = int.Parse(dat.ReadLine());
                    stats[key1].ballsFaced = int.Parse(dat.ReadLine());
                    stats[key1].catches = int.Parse(dat.ReadLine());
                    stats[key1].fifties = int.Parse(dat.ReadLine());
                    stats[key1].fiveWickets = int.Parse(dat.ReadLine());
                    stats[key1].fours = int.Parse(dat.ReadLine());
                    stats[key1].fourWickets = int.Parse(dat.ReadLine());
                    stats[key1].highestNotOut = dat.ReadLine().CompareTo("1") == 0;
                    stats[key1].highestScore = int.Parse(dat.ReadLine());
                    stats[key1].hundreds = int.Parse(dat.ReadLine());
                    stats[key1].innings = int.Parse(dat.ReadLine());
                    stats[key1].mostRuns = int.Parse(dat.ReadLine());
                    stats[key1].mostWickets = int.Parse(dat.ReadLine());
                    stats[key1].notOuts = int.Parse(dat.ReadLine());
                    stats[key1].runouts = int.Parse(dat.ReadLine());
                    stats[key1].runs = int.Parse(dat.ReadLine());
                    stats[key1].runsConceded = int.Parse(dat.ReadLine());
                    stats[key1].sixes = int.Parse(dat.ReadLine());
                    stats[key1].stumpings = int.Parse(dat.ReadLine());
                    stats[key1].tenWickets = int.Parse(dat.ReadLine());
                    stats[key1].wickets = int.Parse(dat.ReadLine());
                }
            }
        }

        /// <summary>
        /// Writes the snapshot one value per line in the order Load expects. Counts come before
        /// every collection, and flags are written as 1 or 0.
        /// </summary>
        public void Save(StreamWriter dat)
        {
            //career
            dat.WriteLine(career.Keys.Count);
            foreach (string key0 in career.Keys)
            {
                dat.WriteLine(key0);
                dat.WriteLine(career[key0].Keys.Count);
                foreach (GameInstance.GameMode key1 in career[key0].Keys)
                {
                    // The mode is cast to int so that Load can parse it back with int.Parse.
                    dat.WriteLine((int)key1);
                    career[key0][key1].Save(dat);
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
            // Squad size is written without a heading but must stay directly after bestOf.
            dat.WriteLine(SquadSize);
                        
            //prevTeams
            dat.WriteLine(prevTeams.Keys.Count);
            foreach (string key0 in prevTeams.Keys)
            {
                dat.WriteLine(key0);
                dat.WriteLine(prevTeams[key0].Keys.Count);
                foreach (string key1 in prevTeams[key0].Keys)
                {
                    dat.WriteLine(key1);
                    dat.WriteLine(prevTeams[key0][key1].Keys.Count);
                    foreach (string key2 in prevTeams[key0][key1].Keys)
                    {
                        dat.WriteLine(key2);
                        dat.WriteLine((int)prevTeams[key0][key1][key2].Control);
                        dat.WriteLine(prevTeams[key0][key1][key2]._Points);
                        dat.WriteLine(prevTeams[key0][key1][key2].BP);
                        dat.WriteLine(prevTeams[key0][key1][key2].Wins);
                        dat.WriteLine(prevTeams[key0][key1][key2].Losses);
                        dat.WriteLine(prevTeams[key0][key1][key2].Draws);
                        dat.WriteLine(prevTeams[key0][key1][key2].Result.Count);
                        for (int i = 0; i < prevTeams[key0][key1][key2].Result.Count; i++)
                        {
                            // The side count is written even though the previous-teams reader
                            // skips it, so the line has to stay for the record to line up.
                            dat.WriteLine(prevTeams[key0][key1][key2].Result[i].Overs.Keys.Count);
                            // Sides are enumerated from Overs, so Runs and Wickets must hold the
                            // same keys, or the indexers throw.
                            foreach (string key3 in prevTeams[key0][key1][key2].Result[i].Overs.Keys)
                            {
                                dat.WriteLine(key3);
                                dat.WriteLine(prevTeams[key0][key1][key2].Result[i].Runs[key3]);
                                dat.WriteLine(prevTeams[key0][key1][key2].Result[i].Wickets[key3]);
                                dat.WriteLine(prevTeams[key0][key1][key2].Result[i].Overs[key3]);
                            }
                            prevTeams[key0][key1][key2].Result[i].Save(dat);
                        }
                    }
                }
            }
            //teams
            dat.WriteLine(teams.Keys.Count);
            foreach (string key0 in teams.Keys)
            {
                dat.WriteLine(key0);
                dat.WriteLine(teams[key0].Keys.Count);
                foreach (string key1 in teams[key0].Keys)
                {
                    dat.WriteLine(key1);
                    // A team with no squad is written as a count of 0, and Load then gives it an
                    // empty squad list.
                    if (TeamManager.Instance.TeamList[key1].Squad != null)
                    {
                        dat.WriteLine(TeamManager.Instance.TeamList[key1].Squad.Count);
                        for (int i = 0; i < TeamManager.Instance.TeamList[key1].Squad.Count; i++)
                        {
                            dat.WriteLine(TeamManager.Instance.TeamList[key1].Squad[i]);
                        }
                    }
                    else
                    {
                        dat.WriteLine(0);
                    }
                    // Control is written after the squad because Load builds the tournament team
                    // only after reading the squad names.
                    dat.WriteLine((int)teams[key0][key1].Control);
                    dat.WriteLine(teams[key0][key1]._Points);
                    dat.WriteLine(teams[key0][key1].BP);
                    dat.WriteLine(teams[key0][key1].Wins);
                    dat.WriteLine(teams[key0][key1].Losses);
                    dat.WriteLine(teams[key0][key1].Draws);
                    dat.WriteLine(teams[key0][key1].Result.Count);
                    for (int i = 0; i < teams[key0][key1].Result.Count; i++)
                    {
                        dat.WriteLine(teams[key0][key1].Result[i].Overs.Keys.Count);
                        foreach (string key3 in teams[key0][key1].Result[i].Overs.Keys)
                        {
                            dat.WriteLine(key3);
                            dat.WriteLine(teams[key0][key1].Result[i].Runs[key3]);
                            dat.WriteLine(teams[key0][key1].Result[i].Wickets[key3]);
                            dat.WriteLine(teams[key0][key1].Result[i].Overs[key3]);
                        }
                        teams[key0][key1].Result[i].Save(dat);
                    }
                }
            }
            //fixture
            dat.WriteLine(fixture.Keys.Count);
            foreach (string key0 in fixture.Keys)
            {
                dat.WriteLine(key0);
                dat.WriteLine(fixture[key0].Count);
                for (int i = 0; i < fixture[key0].Count; i++)
                {
                    dat.WriteLine(fixture[key0][i].Team1);
                    dat.WriteLine(fixture[key0][i].Team2);
                    dat.WriteLine(fixture[key0][i].Time);
                    dat.WriteLine(fixture[key0][i].Venue);
                    // Result and winner are always written here. Load reads them back only for
                    // versions above 3009.
                    dat.WriteLine(fixture[key0][i].result);                    
                    dat.WriteLine(fixture[key0][i].Winner);
                }
            }
            //gameNumber
            dat.WriteLine(gameNumber.Keys.Count);
            foreach (string key0 in gameNumber.Keys)
            {
                dat.WriteLine(key0);
                dat.WriteLine(gameNumber[key0]);
            }
            //tournamentKnockout
            dat.WriteLine(TournamentKnockout ? 1 : 0);
            //tournamentTeams
            dat.WriteLine(tournamentTeams);
            //pools
            dat.WriteLine(pools);
            //tournamentTop
            dat.WriteLine(TournamentTop);            
            // The pool goes first, so a non-empty first line tells Load that a fixture follows.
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
                // A single empty line stands for no current fixture. A fixture whose pool is empty
                // would also be read back as no fixture.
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
            foreach (string key0 in PlayerDescriptionManager.Instance.List.Keys)
            {
                dat.WriteLine(key0);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Runs);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].BallsFaced);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Fours);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Sixes);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Hundreds);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Fifties);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].NotOuts);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].HighestScore);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].HighestNotOut ? 1 : 0);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Innings);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].RunsConceded);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Wickets);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Balls);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].MostWickets);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].MostRuns);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].FourWicketHauls);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].FiveWicketHauls);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].TenWicketHauls);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Catches);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Runouts);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].Stumpings);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].BattingForm);
                dat.WriteLine(PlayerDescriptionManager.Instance.List[key0].BowlingForm);
            }
            // The snapshot's own statistics follow the live ones. Load keeps them in the stats
            // field for Restore.
            dat.WriteLine(stats.Keys.Count);
            foreach (string key0 in stats.Keys)
            {
                dat.WriteLine(key0);
                dat.WriteLine(stats[key0].balls);
                dat.WriteLine(stats[key0].ballsFaced);
                dat.WriteLine(stats[key0].catches);
                dat.WriteLine(stats[key0].fifties);
                dat.WriteLine(stats[key0].fiveWickets);
                dat.WriteLine(stats[key0].fours);
                dat.WriteLine(stats[key0].fourWickets);
                dat.WriteLine(stats[key0].highestNotOut ? 1 : 0);
                dat.WriteLine(stats[key0].highestScore);
                dat.WriteLine(stats[key0].hundreds);
                dat.WriteLine(stats[key0].innings);
                dat.WriteLine(stats[key0].mostRuns);
                dat.WriteLine(stats[key0].mostWickets);
                dat.WriteLine(stats[key0].notOuts);
                dat.WriteLine(stats[key0].runouts);
                dat.WriteLine(stats[key0].runs);
                dat.WriteLine(stats[key0].runsConceded);
                dat.WriteLine(stats[key0].sixes);
                dat.WriteLine(stats[key0].stumpings);
                dat.WriteLine(stats[key0].tenWickets);
                dat.WriteLine(stats[key0].wickets);
            }
        }

        /// <summary>
        /// Applies the snapshot to p and to the shared player list, rolling progress back to the
        /// saved state. Careers, teams, fixtures and results are copied in, so later changes in the
        /// game do not alter this snapshot.
        /// </summary>
        public void Restore(GameInstance p)
        {
            // The game's current date is kept in the second set of calendar fields before anything
            // else is replaced.
            p.calendarYear2 = p.calendarYear;
            p.calendarMonth2 = p.calendarMonth;
            p.calendarDay2 = p.calendarDay;

            if (career != null)
            {
                foreach (string key in career.Keys)
                {
                    // Players in the snapshot who are no longer in the list are skipped.
                    if (PlayerDescriptionManager.Instance.List.ContainsKey(key))
                    {
                        // Each restored player's career is replaced outright, so modes that are
                        // not in the snapshot are dropped from that player.
                        PlayerDescriptionManager.Instance.List[key].career = new Dictionary<GameInstance.GameMode, CareerDescription>();
                        foreach (GameInstance.GameMode key1 in career[key].Keys)
                        {
                            PlayerDescriptionManager.Instance.List[key].career.Add(key1, career[key][key1].Copy());
                        }
                    }
                }
            }
            p.Mode = mode;
            p.isSeries = isSeries;
            // Series and tournament are treated as exclusive here, which matches how Copy derives
            // isSeries.
            p.isTournament = !isSeries;
            p.tournamentLocation = tournamentLocation;
            p.knockoutStage = knockoutStage;
            p.bestOf = bestOf;
            p.SquadSize = SquadSize;
            p.IsTouramentDone = false;
            // These collections are rebuilt even when the snapshot's field is null, so p ends up
            // with empty collections rather than null ones.
            p.prevTeams = new SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>>();
            if (prevTeams != null)
            {
                foreach (string key in prevTeams.Keys)
                {
                    p.prevTeams.Add(key, new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>());
                    foreach (string key1 in prevTeams[key].Keys)
                    {
                        p.prevTeams[key].Add(key1, new SortedDictionary<string, TournamentTeam>());
                        foreach (string key2 in prevTeams[key][key1].Keys)
                        {
                            p.prevTeams[key][key1].Add(key2, prevTeams[key][key1][key2].Copy());
                        }
                    }
                }
            }
            p.teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();
            if (teams != null)
            {
                foreach (string key in teams.Keys)
                {
                    p.teams.Add(key, new SortedDictionary<string, TournamentTeam>());
                    foreach (string key1 in teams[key].Keys)
                    {
                        p.teams[key].Add(key1, teams[key][key1].Copy());
                    }
                }
            }
            p.fixture = new Dictionary<string, List<TournamentFixture>>();
            if (fixture != null)
            {
                foreach (string key in fixture.Keys)
                {
                    p.fixture.Add(key, new List<TournamentFixture>());
                    for (int i = 0; i < fixture[key].Count; i++)
                    {
                        p.fixture[key].Add(fixture[key][i].Copy());
                    }
                }
            }
            p.gameNumber = new Dictionary<string, int>();
            if (gameNumber != null)
            {
                foreach (string key in gameNumber.Keys)
                {
                    p.gameNumber.Add(key, gameNumber[key]);
                }
            }
            p.TournamentKnockout = TournamentKnockout;
            p.tournamentTeams = tournamentTeams;
            p.pools = pools;
            p.TournamentTop = TournamentTop;
            // When the snapshot has no current fixture, p keeps whatever current fixture it
            // already had.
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
            if (stats != null)
            {
                foreach (string key in stats.Keys)
                {
                    // Every key in stats must exist in the player list, or the indexer throws.
                    PlayerDescriptionManager.Instance.List[key].Wickets = stats[key].wickets;
                    PlayerDescriptionManager.Instance.List[key].TenWicketHauls = stats[key].tenWickets;
                    PlayerDescriptionManager.Instance.List[key].Stumpings = stats[key].stumpings;
                    PlayerDescriptionManager.Instance.List[key].Sixes = stats[key].sixes;
                    PlayerDescriptionManager.Instance.List[key].RunsConceded = stats[key].runsConceded;
                    PlayerDescriptionManager.Instance.List[key].Runs = stats[key].runs;
                    PlayerDescriptionManager.Instance.List[key].Runouts = stats[key].runouts;
                    PlayerDescriptionManager.Instance.List[key].NotOuts = stats[key].notOuts;
                    PlayerDescriptionManager.Instance.List[key].MostWickets = stats[key].mostWickets;
                    PlayerDescriptionManager.Instance.List[key].MostRuns = stats[key].mostRuns;
                    PlayerDescriptionManager.Instance.List[key].Innings = stats[key].innings;
                    PlayerDescriptionManager.Instance.List[key].Hundreds = stats[key].hundreds;
                    PlayerDescriptionManager.Instance.List[key].HighestScore = stats[key].highestScore;
                    PlayerDescriptionManager.Instance.List[key].HighestNotOut = stats[key].highestNotOut;
                    PlayerDescriptionManager.Instance.List[key].FourWicketHauls = stats[key].fourWickets;
                    PlayerDescriptionManager.Instance.List[key].Fours = stats[key].fours;
                    PlayerDescriptionManager.Instance.List[key].FiveWicketHauls = stats[key].fiveWickets;
                    PlayerDescriptionManager.Instance.List[key].Fifties = stats[key].fifties;
                    PlayerDescriptionManager.Instance.List[key].Catches = stats[key].catches;
                    PlayerDescriptionManager.Instance.List[key].BallsFaced = stats[key].ballsFaced;
                    PlayerDescriptionManager.Instance.List[key].Balls = stats[key].balls;
                }
            }
        }

        /// <summary>
        /// Fills this snapshot from p and the shared player list. Collections and fixtures are
        /// copied, so the game can carry on without changing the snapshot.
        /// </summary>
        public void Copy(GameInstance p)
        {
            career = new Dictionary<string, Dictionary<GameInstance.GameMode, CareerDescription>>();
            foreach (string key in PlayerDescriptionManager.Instance.List.Keys)
            {
                if (!career.ContainsKey(key))
                {
                    career.Add(key, new Dictionary<GameInstance.GameMode, CareerDescription>());
                    // Each player's career dictionary must be non-null, or enumerating its keys
                    // throws.
                    foreach (GameInstance.GameMode key1 in PlayerDescriptionManager.Instance.List[key].career.Keys)
                    {
                        career[key].Add(key1, PlayerDescriptionManager.Instance.List[key].career[key1].Copy());
                    }
                }
            }
            calendarYear = p.calendarYear;
            calendarMonth = p.calendarMonth;
            calendarDay = p.calendarDay;
            mode = p.mode;
            // A game flagged as both series and tournament is stored as a tournament.
            isSeries = p.IsSeries && !p.IsTournament;
            tournamentLocation = p.TournamentLocation;
            knockoutStage = p.KnockoutStage;
            bestOf = p.BestOf;
            SquadSize = p.SquadSize;
            prevTeams = new SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>>();
            foreach (string key in p.PrevTeams.Keys)
            {
                prevTeams.Add(key, new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>());
                foreach (string key1 in p.PrevTeams[key].Keys)
                {
                    prevTeams[key].Add(key1, new SortedDictionary<string, TournamentTeam>());
                    foreach (string key2 in p.PrevTeams[key][key1].Keys)
                    {
                        prevTeams[key][key1].Add(key2, p.PrevTeams[key][key1][key2].Copy());
                    }
                }
            }
            teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();
            foreach (string key in p.teams.Keys)
            {
                teams.Add(key, new SortedDictionary<string, TournamentTeam>());
                foreach (string key1 in p.teams[key].Keys)
                {
                    teams[key].Add(key1, p.teams[key][key1].Copy());
                }
            }
            fixture = new Dictionary<string, List<TournamentFixture>>();
            foreach (string key in p.fixture.Keys)
            {
                fixture.Add(key, new List<TournamentFixture>());
                for (int i = 0; i < p.fixture[key].Count; i++)
                {
                    fixture[key].Add(p.fixture[key][i].Copy());
                }
            }
            gameNumber = new Dictionary<string, int>();
            foreach (string key in p.TournamentGameNumber.Keys)
            {
                gameNumber.Add(key, p.TournamentGameNumber[key]);
            }
            TournamentKnockout = p.TournamentKnockout;
            tournamentTeams = p.tournamentTeams;
            pools = p.pools;
            TournamentTop = p.TournamentTop;
            // Requires p.currentFixture to be non-null, or this line throws.
            currentFixture = p.currentFixture.Copy();
            tournamentWinner = p.TournamentWinner;
            isTournamentDone = p.IsTouramentDone;
            domesticLeague = p.DomesticLeague;
            domesticStage = p.DomesticStage;
            domesticPool = p.DomesticPool;
            tournamentStage = p.TournamentStage;
            tournamentResult = new List<string>();
            for (int i = 0; i < p.TournamentResult.Count; i++)
            {
                tournamentResult.Add(p.TournamentResult[i]);
            }
            stats = new Dictionary<string, TournamentStats>();
            // One entry is taken per player currently in the list, so Restore applies them back to
            // the same keys.
            foreach (string key in PlayerDescriptionManager.Instance.List.Keys)
            {
                stats.Add(key, new TournamentStats());
                stats[key].wickets = PlayerDescriptionManager.Instance.List[key].Wickets;
                stats[key].tenWickets = PlayerDescriptionManager.Instance.List[key].TenWicketHauls;
                stats[key].stumpings = PlayerDescriptionManager.Instance.List[key].Stumpings;
                stats[key].sixes = PlayerDescriptionManager.Instance.List[key].Sixes;
                stats[key].runsConceded = PlayerDescriptionManager.Instance.List[key].RunsConceded;
                stats[key].runs = PlayerDescriptionManager.Instance.List[key].Runs;
                stats[key].runouts = PlayerDescriptionManager.Instance.List[key].Runouts;
                stats[key].notOuts = PlayerDescriptionManager.Instance.List[key].NotOuts;
                stats[key].mostWickets = PlayerDescriptionManager.Instance.List[key].MostWickets;
                stats[key].mostRuns = PlayerDescriptionManager.Instance.List[key].MostRuns;
                stats[key].innings = PlayerDescriptionManager.Instance.List[key].Innings;
                stats[key].hundreds = PlayerDescriptionManager.Instance.List[key].Hundreds;
                stats[key].highestScore = PlayerDescriptionManager.Instance.List[key].HighestScore;
                stats[key].highestNotOut = PlayerDescriptionManager.Instance.List[key].HighestNotOut;
                stats[key].fourWickets = PlayerDescriptionManager.Instance.List[key].FourWicketHauls;
                stats[key].fours = PlayerDescriptionManager.Instance.List[key].Fours;
                stats[key].fiveWickets = PlayerDescriptionManager.Instance.List[key].FiveWicketHauls;
                stats[key].fifties = PlayerDescriptionManager.Instance.List[key].Fifties;
                stats[key].catches = PlayerDescriptionManager.Instance.List[key].Catches;
                stats[key].ballsFaced = PlayerDescriptionManager.Instance.List[key].BallsFaced;
                stats[key].balls = PlayerDescriptionManager.Instance.List[key].Balls;
            }            
        }
    }
}
