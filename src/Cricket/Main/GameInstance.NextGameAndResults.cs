/*
 * Moves a tournament forward one game at a time and records finished matches. StartNextGame first
 * checks whether the current pool still has a fixture. If it does, it turns any "w"/"l"
 * placeholders into real team names, sets up the match and pushes the lineup state. If the pool is
 * exhausted and every pool stands at the same game index, it builds the next round. It puts
 * qualifiers into a freshly lettered pool, files the old pools in prevTeams under the next round
 * letter, and writes the new fixtures. AddResult copies a finished match's scorecards into a
 * TournamentResult and passes it up the Parent chain through FindFixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using Cricket.Main.GameObject;
using Microsoft.AppCenter.Crashes;

namespace Cricket.Main
{
    public partial class GameInstance
    {
        /// <summary>
        /// Returns false when the tournament is done, the pool is unknown, or a team in the next
        /// fixture is already playing in this instance or a child. Otherwise it returns true after
        /// pushing either a match setup or the tournament view. The gameNumber entry of the pool is
        /// the index of the next fixture to start. It is raised only once a fixture has been taken
        /// or skipped.
        /// </summary>
        public bool StartNextGame(GameInstance instance, string pool, int level = 1, bool sim = false)
        {
            // In career mode, another FTP block is generated once the calendar has moved past the
            // latest date already scheduled.
            if (IsCareer)
            {
                // Starts from 1900-01-01, so if no FTP entries exist yet, any later calendar date
                // triggers generation.
                DateTime lastDate = new DateTime(1900, 1, 1);
                // The year, month and day lists run in parallel with careerFTPTeams, so index z is
                // the same entry in all four.
                for (int z = 0; z < careerFTPTeams.Count; z++)
                {
                    // Compares year, then month, then day. For example, an entry of 2024/03/01
                    // beats a running latest of 2024/02/28 on the month test alone.
                    if (careerFTPYear[z] > lastDate.Year || (careerFTPYear[z] == lastDate.Year && careerFTPMonth[z] > lastDate.Month) || (careerFTPYear[z] == lastDate.Year && careerFTPMonth[z] == lastDate.Month && careerFTPDay[z] > lastDate.Day))
                    {
                        lastDate = new DateTime(careerFTPYear[z], careerFTPMonth[z], careerFTPDay[z]);
                    }
                }
                DateTime currDate = new DateTime(calendarYear, calendarMonth, calendarDay);
                // The comparison is strictly greater, so on the exact last scheduled day nothing
                // is generated yet.
                if (currDate.CompareTo(lastDate) > 0)
                {
                    GenerateNextFTP();
                }
            }

            if (isTournamentDone == true)
            {
                return false;
            }

            // A pool with no game counter has no fixtures to play, so the call is refused rather
            // than indexing the missing key.
            if (!gameNumber.ContainsKey(pool))
            {
                return false;
            }

            // Index of the fixture about to be started in this pool.
            int game = gameNumber[pool];
            if (VERBOSE) NOPLn("GAME: " + game.ToString());

            if (VERBOSE) NOPLn("FIXTURES IN POOL: [" + pool + "] = " + fixture[pool].Count.ToString());
            // Every fixture of this pool has been started, so either wait for other pools or build
            // the next round.
            if (game > fixture[pool].Count - 1)
            {
                bool continueWithFixture = false;
                // The current pool is in teams.Keys too, but its own counter equals game, so only
                // other pools can set the flag. With A at 6 and B at 5, pool A waits for B to
                // catch up.
                foreach (string otherPool in teams.Keys)
                {
                    if (gameNumber.ContainsKey(otherPool) && gameNumber[otherPool] != game)
                    {
                        continueWithFixture = true;
                    }
                }

                bool noReselection = false;

                if (!continueWithFixture)
                {
                    noReselection = true;

                    // poolCount counts the pools now active. lastPoolCount is the letter offset
                    // for the next new pool. newPoolIndex is the letter offset that the
                    // single-new-pool path later uses to name nextPool.
                    int poolCount = teams.Keys.Count;
                    int lastPoolCount = poolCount;
                    int newPoolIndex = poolCount;

                    // 65 is the character code of 'A'; pool names are single letters counted from
                    // it. With four pools A to D, the first new pool is "E".
                    int chrZeroPool = 65;
                    int newPoolsAdded = 0;

                    // Filled only by the paired-pool path below, so a count above 1 later tells
                    // the four-team case that its teams came from merged pools.
                    List<string> pplCheck = new List<string>();
                    string maxKey = string.Empty;

                    lastPool = -1;
                    // A lone two-team pool in a series has nothing left to build, so the
                    // tournament ends here.
                    if (poolCount == 1 && teams[GetPoolName(FindFirstPool())].Count == 2 && isSeries == true)
                    {
                        isTournamentDone = true;
                        return false;
                    }

                    if (VERBOSE) NOPLn("CONTINUE WITH SERIES");
                    List<string> swappedTeams = new List<string>();

                    // Without a domestic league the generic pool and knockout progression is used;
                    // domestic competitions hand off to NextDomesticStage instead.
                    if (domesticLeague == null || domesticLeague.Length == 0)
                    {
                        // Several pools: pools are paired and each pair's qualifiers form one new
                        // pool.
                        if (poolCount > 1)
                        {
                            List<string> sortedPools = new List<string>();
                            List<string> swapping = new List<string>();
                            pplCheck = new List<string>();

                            // Pairs the pools at GetPoolName positions 0 and 1, 2 and 3, and so
                            // on. poolCount / 2 rounds down, so with five pools only four are
                            // paired.
                            for (int i = 0; i < poolCount / 2; i++)
                            {
                                string firstPool = GetPoolName(i * 2);
                                string secondPool = GetPoolName(i * 2 + 1);

                                swapping.Add(firstPool);
                                swapping.Add(secondPool);
                                pplCheck.Add(firstPool);
                                pplCheck.Add(secondPool);
                            }

                            // One new pool per pair. With pools A to D this creates E from A and
                            // B, then F from C and D.
                            for (int i = 0; i < poolCount / 2; i++)
                            {
                                string pool1 = swapping[i * 2];
                                string pool2 = swapping[i * 2 + 1];

                                if (!sortedPools.Contains(pool1))
                                    sortedPools.Add(pool1);
                                if (!sortedPools.Contains(pool2))
                                    sortedPools.Add(pool2);

                                // lastPoolCount rises after each pair, so consecutive pairs get
                                // consecutive letters.
                                string newPool = ((char)(chrZeroPool + lastPoolCount)).ToString();

                                // Qualifiers are taken by position in the arrays GetTopTeams
                                // returns. Entry 0 of each pool always goes through, and each team
                                // keeps the Control it had in its old pool.
                                string[] pool1Standings = GetTopTeams(pool1);
                                string[] pool2Standings = GetTopTeams(pool2);
                                // swappedTeams records qualifiers in the order pool1 then pool2
                                // for each rank. The six-team layouts below rely on this order:
                                // even indexes come from the first pool, odd from the second.
                                AddTeam(newPool, pool1Standings[0], teams[pool1][pool1Standings[0]].Control);
                                AddTeam(newPool, pool2Standings[0], teams[pool2][pool2Standings[0]].Control);
                                swappedTeams.Add(pool1Standings[0]);
                                swappedTeams.Add(pool2Standings[0]);

                                // TournamentTop applies only in the Pool stage, where it sets
                                // how many teams from each pool advance. Otherwise two advance, or
                                // three when two pools are merged under knockoutStage 2 or 3.
                                if (TournamentTop == -1 || TournamentStage != TournamentStages.Pool)
                                {
                                    // A pool of only two teams sends just its first entry.
                                    if (teams[pool1].Keys.Count > 2)
                                    {
                                        AddTeam(newPool, pool1Standings[1], teams[pool1][pool1Standings[1]].Control);
                                        AddTeam(newPool, pool2Standings[1], teams[pool2][pool2Standings[1]].Control);
                                        swappedTeams.Add(pool1Standings[1]);
                                        swappedTeams.Add(pool2Standings[1]);

                                        // With exactly two pools under knockoutStage 2 or 3, a
                                        // third team from each pool joins, which yields the
                                        // six-team layouts built further down.
                                        if (poolCount == 2 && (knockoutStage == 2 || knockoutStage == 3))
                                        {
                                            AddTeam(newPool, pool1Standings[2], teams[pool1][pool1Standings[2]].Control);
                                            AddTeam(newPool, pool2Standings[2], teams[pool2][pool2Standings[2]].Control);
                                            swappedTeams.Add(pool1Standings[2]);
                                            swappedTeams.Add(pool2Standings[2]);
                                        }
                                    }
                                }
                                else
                                {
                                    // Ranks 1 to TournamentTop - 1 are added on top of rank 0.
                                    // With TournamentTop 3 each pool sends entries 0, 1 and 2, six
                                    // teams in all.
                                    for (int rank = 1; rank < TournamentTop; rank++)
                                    {
                                        AddTeam(newPool, pool1Standings[rank], teams[pool1][pool1Standings[rank]].Control);
                                        AddTeam(newPool, pool2Standings[rank], teams[pool2][pool2Standings[rank]].Control);
                                        swappedTeams.Add(pool1Standings[rank]);
                                        swappedTeams.Add(pool2Standings[rank]);
                                    }
                                }

                                // newPoolsAdded decides below whether one pool gets bespoke
                                // knockout fixtures or several pools share the general path.
                                newPoolsAdded++;
                                lastPoolCount++;
                            }

                            // The next round key is one letter past the greatest existing key.
                            // Keys "A" and "B" give "C"; no rounds yet gives "A".
                            maxKey = string.Empty;
                            foreach (string prevRound in prevTeams.Keys)
                            {
                                if (prevRound.CompareTo(maxKey) > 0)
                                {
                                    maxKey = prevRound;
                                }
                            }
                            if (string.IsNullOrEmpty(maxKey))
                            {
                                maxKey = "A";
                            }
                            else
                            {
                                maxKey = ((char)(maxKey[0] + 1)).ToString();
                            }

                            // Adding a key that already exists would throw, so round keys must
                            // stay unique single letters.
                            prevTeams.Add(maxKey, new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>());

                            // Each paired pool's team table is archived under the round key, then
                            // the pool is dropped from teams, fixture and gameNumber. Only the new
                            // pools stay active, together with any unpaired pool.
                            for (int i = sortedPools.Count - 1; i >= 0; i--)
                            {
                                string pool1 = sortedPools[i];
                                prevTeams[maxKey].Add(pool1, teams[pool1]);
                                teams.Remove(pool1);
                                fixture.Remove(pool1);
                                gameNumber.Remove(pool1);
                            }
                        }
                        else
                        {
                            // Single pool: its leading teams move on into one new pool.
                            string oldPool = GetPoolName(0);
                            // toppers may be rearranged below using the last result lines before
                            // the count of advancing teams is applied.
                            string[] toppers = GetTopTeams(oldPool);

                            if (toppers.Length != 2)
                            {
                                if (toppers.Length == 4)
                                {
                                    // For four entries under knockoutStage 3, the team named
                                    // before "wins" in the last result line takes second place
                                    // unless it matches entry 0's abbreviation. Drawn results
                                    // leave the order as is.
                                    if (knockoutStage == 3 && tournamentResult[tournamentResult.Count - 1].ToLower().IndexOf("draw") == -1)
                                    {
                                        // Result lines are split on spaces and the word just
                                        // before "wins" is read as a team abbreviation. A line
                                        // starting with "wins" would index -1.
                                        string[] words = tournamentResult[tournamentResult.Count - 1].Split(' ');
                                        for (int i = 0; i < words.Length; i++)
                                        {
                                            if (words[i].Equals("wins", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // Comparisons are case-insensitive against the
                                                // Abbrev stored in TeamManager for toppers[0].
                                                if (TeamManager.Instance.TeamList[toppers[0]].Abbrev.Equals(words[i - 1], StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    // toppers[0] won
                                                }
                                                else
                                                {
                                                    // Swap in this team to top 2
                                                    toppers[1] = TeamManager.Instance.FindTeamName(words[i - 1]);
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if (toppers.Length == 6)
                                {
                                    // For six entries under knockoutStage 3, the result five lines
                                    // back can replace entry 0 and the last result can replace
                                    // entry 1. There is no draw check on this path.
                                    if (knockoutStage == 3)
                                    {
                                        // tournamentResult needs at least five lines here, or the
                                        // index falls below zero.
                                        string[] words = tournamentResult[tournamentResult.Count - 5].Split(' ');
                                        for (int i = 0; i < words.Length; i++)
                                        {
                                            if (words[i].Equals("wins", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                if (TeamManager.Instance.TeamList[toppers[0]].Abbrev.Equals(words[i - 1], StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    // toppers[0] won
                                                    break;
                                                }
                                                else
                                                {
                                                    // Swap in this team to top 2
                                                    toppers[0] = TeamManager.Instance.FindTeamName(words[i - 1]);
                                                    break;
                                                }
                                            }
                                        }
                                        // Same parsing as above, but tested against toppers[1] and
                                        // replacing slot 1.
                                        words = tournamentResult[tournamentResult.Count - 1].Split(' ');
                                        for (int i = 0; i < words.Length; i++)
                                        {
                                            if (words[i].Equals("wins", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                if (TeamManager.Instance.TeamList[toppers[1]].Abbrev.Equals(words[i - 1], StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    // toppers[1] won
                                                    break;
                                                }
                                                else
                                                {
                                                    // Swap in this team to top 2
                                                    toppers[1] = TeamManager.Instance.FindTeamName(words[i - 1]);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Half the entries advance, rounded down to an even number: 4 gives 2,
                            // 6 gives 2 and 8 gives 4.
                            int toppersCount = toppers.Length / 2;
                            if (toppersCount % 2 != 0)
                                toppersCount--;

                            // Moves newPoolIndex to one past the highest pool letter still active.
                            // With only pool "E" left, 'E' - 65 = 4, so the new pool becomes "F".
                            foreach (string prevPool in teams.Keys)
                            {
                                int poolNamePos = (int)prevPool[0] - 65;
                                if (poolNamePos + 1 > newPoolIndex)
                                {
                                    newPoolIndex = poolNamePos + 1;
                                }
                            }

                            string newPool = ((char)(newPoolIndex + 65)).ToString();

                            // Only the first toppersCount entries go through, keeping their old
                            // Control. swappedTeams is not filled on this path.
                            for (int i = 0; i < toppersCount; i++)
                            {
                                AddTeam(newPool, toppers[i], teams[oldPool][toppers[i]].Control);
                            }
                            // Same next-round-key rule as the paired path: one letter past the
                            // greatest existing key.
                            maxKey = string.Empty;
                            foreach (string prevRound in prevTeams.Keys)
                            {
                                if (prevRound.CompareTo(maxKey) > 0)
                                {
                                    maxKey = prevRound;
                                }
                            }
                            if (string.IsNullOrEmpty(maxKey))
                            {
                                maxKey = "A";
                            }
                            else
                            {
                                maxKey = ((char)(maxKey[0] + 1)).ToString();
                            }

                            // The single old pool is archived and removed so that only the new
                            // pool stays active.
                            prevTeams.Add(maxKey, new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>());
                            prevTeams[maxKey].Add(oldPool, teams[oldPool]);
                            teams.Remove(oldPool);
                            fixture.Remove(oldPool);
                            gameNumber.Remove(oldPool);
                            // Exactly one pool is produced on this path, which sends it into the
                            // single-pool fixture builder below.
                            newPoolsAdded = 1;
                        }

                        // Rounds after the pool stage always run with one series game.
                        TournamentPools = newPoolsAdded;
                        SeriesGames = 1;
                        // A single new pool gets hand-built fixtures based on its team count and
                        // knockoutStage. Its name comes from newPoolIndex, which matches the
                        // letter both paths just used. In the paired path both start at the
                        // original pool count.
                        if (newPoolsAdded == 1)
                        {
                            string nextPool = ((char)(newPoolIndex + 65)).ToString();
                            fixture.Add(nextPool, new List<TournamentFixture>());
                            // Six teams under knockoutStage 3. sideA holds the first pool's three
                            // qualifiers and sideB the second's, taken from swappedTeams in rank
                            // order.
                            if (teams[nextPool].Count == 6 && knockoutStage == 3)
                            {
                                string[] sideA = new string[3];
                                string[] sideB = new string[3];
                                sideA[0] = swappedTeams[0];
                                sideB[0] = swappedTeams[1];
                                sideA[1] = swappedTeams[2];
                                sideB[1] = swappedTeams[3];
                                sideA[2] = swappedTeams[4];
                                sideB[2] = swappedTeams[5];
                                // Fixture 0 is A0 v B0, fixture 1 is A1 v A2 and fixture 2 is B1 v
                                // B2. The last two are filled in when they start.
                                fixture[nextPool].Add(new TournamentFixture(nextPool, sideA[0], sideB[0], this));
                                fixture[nextPool].Add(new TournamentFixture(nextPool, sideA[1], sideA[2], this));
                                fixture[nextPool].Add(new TournamentFixture(nextPool, sideB[1], sideB[2], this));
                                // Fixture 3 names "w2" v "w1". Counting back from index 3, that is
                                // the winner of fixture 1 against the winner of fixture 2.
                                fixture[nextPool].Add(new TournamentFixture(nextPool, "w2", "w1", this));
                                // Fixture 4 names "l4" v "w1": the loser of fixture 0 against the
                                // winner of fixture 3.
                                fixture[nextPool].Add(new TournamentFixture(nextPool, "l4", "w1", this));

                            }
                            else if (teams[nextPool].Count == 4)
                            {
                                // Four teams form semis when they came from merged pools or
                                // knockoutStage is 1 or 3. Otherwise they play a round robin.
                                if (pplCheck.Count > 1 || knockoutStage == 1 || knockoutStage == 3)
                                {
                                    // The stage is set here so later screens and the finals check
                                    // see the current round.
                                    tournamentStage = TournamentStages.Semis;

                                    // GetTeamName follows the pool's key order, so "first" to
                                    // "fourth" are by team name, not by standing.
                                    if (knockoutStage == 3)
                                    {
                                        string first = GetTeamName(nextPool, 0);
                                        string second = GetTeamName(nextPool, 1);
                                        string third = GetTeamName(nextPool, 2);
                                        string fourth = GetTeamName(nextPool, 3);

                                        // Pairs 1st with 4th and 2nd with 3rd in key order.
                                        TournamentFixture fixtureA = new TournamentFixture(nextPool, first, fourth, this);
                                        TournamentFixture fixtureB = new TournamentFixture(nextPool, second, third, this);
                                        // At index 2, "l2" is the loser of fixture 0 and "w1" the
                                        // winner of fixture 1.
                                        TournamentFixture fixtureWin = new TournamentFixture(nextPool, "l2", "w1", this);

                                        fixture[nextPool].Add(fixtureA);
                                        fixture[nextPool].Add(fixtureB);
                                        fixture[nextPool].Add(fixtureWin);
                                    }
                                    else
                                    {
                                        string first = GetTeamName(nextPool, 0);
                                        string second = GetTeamName(nextPool, 1);
                                        string third = GetTeamName(nextPool, 2);
                                        string fourth = GetTeamName(nextPool, 3);

                                        TournamentFixture fixtureA = new TournamentFixture(nextPool, first, fourth, this);
                                        TournamentFixture fixtureB = new TournamentFixture(nextPool, second, third, this);

                                        fixture[nextPool].Add(fixtureA);
                                        fixture[nextPool].Add(fixtureB);
                                    }
                                }
                                else
                                {
                                    // Round robin: every pair of the four meets once per series
                                    // game. With SeriesGames set to 1 that is six fixtures.
                                    string[] poolTeams = { GetTeamName(nextPool, 0), GetTeamName(nextPool, 1), GetTeamName(nextPool, 2), GetTeamName(nextPool, 3) };
                                    for (int series = 0; series < SeriesGames; series++)
                                    {
                                        for (int j = 0; j < poolTeams.Length; j++)
                                        {
                                            for (int k = j + 1; k < poolTeams.Length; k++)
                                            {
                                                TournamentFixture ff = new TournamentFixture(nextPool, poolTeams[j], poolTeams[k], this);
                                                fixture[nextPool].Add(ff);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (teams[nextPool].Count == 2)
                            {
                                // Two teams play bestOf fixtures against each other. Whether all
                                // of them are needed is decided as each one starts.
                                for (int series = 0; series < bestOf; series++)
                                {
                                    tournamentStage = TournamentStages.Finals;
                                    string first = GetTeamName(nextPool, 0);
                                    string second = GetTeamName(nextPool, 1);
                                    TournamentFixture fixtureA = new TournamentFixture(nextPool, first, second, this);
                                    fixture[nextPool].Add(fixtureA);
                                }
                            }
                            else if (teams[nextPool].Count == 6 && knockoutStage == 2)
                            {
                                // Six teams under knockoutStage 2 play nine matches. matchesPlayed
                                // counts games per swappedTeams index, and idsMetWith lists the
                                // odd-index opponents each even index has faced.
                                int[] matchesPlayed = new int[swappedTeams.Count];
                                List<List<int>> idsMetWith = new List<List<int>>();
                                for (int idsKey = 0; idsKey < swappedTeams.Count; idsKey++)
                                {
                                    idsMetWith.Add(new List<int>());
                                }

                                for (int series = 0; series < SeriesGames; series++)
                                {
                                    // Each match pairs an even index, from the first pool, with an
                                    // odd index, from the second pool.
                                    for (int match = 0; match < 9; match++)
                                    {
                                        int playerId1 = -1;
                                        int leastMatches = int.MaxValue;
                                        // Picks the even index with the fewest matches. The strict
                                        // less-than means ties go to the lowest index.
                                        for (int lowMatch = 0; lowMatch < 3; lowMatch++)
                                        {
                                            if (matchesPlayed[lowMatch * 2] < leastMatches)
                                            {
                                                leastMatches = matchesPlayed[lowMatch * 2];
                                                playerId1 = lowMatch * 2;
                                            }
                                        }
                                        // Once an even-index team has met three opponents, its
                                        // list is cleared so it can meet them again.
                                        if (idsMetWith[playerId1].Count == 3)
                                        {
                                            idsMetWith[playerId1].Clear();
                                        }
                                        int playerId2 = -1;
                                        leastMatches = int.MaxValue;
                                        for (int lowMatch = 0; lowMatch < 3; lowMatch++)
                                        {
                                            // Picks the odd index with the fewest matches that
                                            // this team has not yet met. The first three matches
                                            // give 0v1, 2v3 and 4v5; the fourth gives 0v3.
                                            if (matchesPlayed[lowMatch * 2 + 1] < leastMatches && !idsMetWith[playerId1].Contains(lowMatch * 2 + 1))
                                            {
                                                leastMatches = matchesPlayed[lowMatch * 2 + 1];
                                                playerId2 = lowMatch * 2 + 1;
                                            }
                                        }
                                        TournamentFixture ff = new TournamentFixture(nextPool, swappedTeams[playerId1], swappedTeams[playerId2], this);
                                        fixture[nextPool].Add(ff);
                                        matchesPlayed[playerId1]++;
                                        matchesPlayed[playerId2]++;
                                        idsMetWith[playerId1].Add(playerId2);
                                    }
                                }
                            }

                            // The new pool starts from its first fixture on the next call.
                            gameNumber.Add(nextPool, 0);
                        }
                        else
                        {
                            // Several new pools under knockoutStage 1 each get straight knockout
                            // ties. Two new pools mark the quarter-final stage.
                            if (knockoutStage == 1)
                            {
                                if (newPoolsAdded == 2)
                                {
                                    tournamentStage = TournamentStages.Quarters;
                                }

                                // Loops over every active pool, including any unpaired one, and
                                // adds missing fixture and counter entries so later lookups
                                // succeed.
                                foreach (string poolName in teams.Keys)
                                {
                                    if (!fixture.ContainsKey(poolName))
                                        fixture.Add(poolName, new List<TournamentFixture>());
                                    if (!gameNumber.ContainsKey(poolName))
                                        gameNumber.Add(poolName, 0);
                                    // Pairs the i-th team with the i-th from the end in key order:
                                    // four teams give 0v3 and 1v2.
                                    for (int i = 0; i < teams[poolName].Count / 2; i++)
                                    {
                                        string p1 = GetTeamName(poolName, i);
                                        string p2 = GetTeamName(poolName, teams[poolName].Count - 1 - i);
                                        TournamentFixture fixtureA = new TournamentFixture(poolName, p1, p2, this);
                                        fixture[poolName].Add(fixtureA);
                                    }
                                }
                            }
                            else
                            {
                                // Any other knockoutStage sends the new pools back to a pool
                                // stage, with fixtures from GenerateFixtures.
                                tournamentStage = TournamentStages.Pool;
                                GenerateFixtures(SeriesGames);
                            }
                        }
                        poolCount = newPoolsAdded;
                    }
                    else
                    {
                        // Domestic leagues decide their own next stage, so none of the pool
                        // rebuilding above runs for them.
                        NextDomesticStage();
                    }
                }
                // The tournament view is shown whenever no fixture could start from this pool,
                // whether a round was built or other pools are still catching up. The call then
                // returns true.
                GameState gameState = new GameStateTournamentView();
                gameState.Parent = this;
                State.Push(gameState);
            }
            else
            {
                // The fixture keeps its placeholder names. Only these locals are replaced, so
                // later fixtures can still count back from their own indexes.
                string team1 = fixture[pool][game].Team1;
                string team2 = fixture[pool][game].Team2;

                // A placeholder is a letter plus one digit. "w" takes the winner and "l" the loser
                // of the fixture that many places earlier in this pool, measured from game.
                if ((team1.Length == 2 && char.IsDigit(team1[1])) || (team2.Length == 2 && char.IsDigit(team2[1])))
                {
                    // Both names are parsed whenever either one looks like a placeholder.
                    int team1Index = int.Parse(team1[1].ToString());
                    int team2Index = int.Parse(team2[1].ToString());

                    if (team1.ToLower()[0] == 'w')
                    {
                        team1 = fixture[pool][game - team1Index].Winner;
                    }
                    else if (team1.ToLower()[0] == 'l')
                    {
                        // The loser is whichever of Team1 and Team2 does not equal the recorded
                        // Winner.
                        team1 = fixture[pool][game - team1Index].Team1 == fixture[pool][game - team1Index].Winner ? fixture[pool][game - team1Index].Team2 : fixture[pool][game - team1Index].Team1;
                    }
                    if (team2.ToLower()[0] == 'w')
                    {
                        team2 = fixture[pool][game - team2Index].Winner;
                    }
                    else if (team2.ToLower()[0] == 'l')
                    {
                        team2 = fixture[pool][game - team2Index].Team1 == fixture[pool][game - team2Index].Winner ? fixture[pool][game - team2Index].Team2 : fixture[pool][game - team2Index].Team1;
                    }
                }

                // A team already playing cannot start another match. Teams of this instance count
                // once its first inning has a ball in the current over, and teams of every child
                // instance always count.
                bool validFixture = true;
                List<string> playingTeams = new List<string>();
                if (instance.InningStatistics != null && instance.InningStatistics.Length > 0 && instance.InningStatistics[0] != null && instance.InningStatistics[0].CurrentOver != null && instance.InningStatistics[0].CurrentOver.Ball.Count > 0)
                {
                    playingTeams.Add(instance.BattingTeam);
                    playingTeams.Add(instance.BowlingTeam);
                }
                if (instance.Child.Count > 0)
                {
                    for (int c = 0; c < instance.Child.Count; c++)
                    {
                        playingTeams.Add(instance.Child[c].BattingTeam);
                        playingTeams.Add(instance.Child[c].BowlingTeam);
                    }
                }

                // Returns false without touching gameNumber, so the same fixture is tried again on
                // the next call.
                if (playingTeams.Contains(team1) || playingTeams.Contains(team2))
                {
                    validFixture = false;
                    return false;
                }

                if (validFixture)
                {
                    // An empty or null name, for example from a placeholder whose source fixture
                    // has no Winner yet, skips the match setup. The counter still moves on, in the
                    // branch below.
                    if (team1 != null && team2 != null && team1.Length > 0 && team2.Length > 0)
                    {
                        // currentFixture is what the time check below and later result handling
                        // read.
                        currentFixture = fixture[pool][game];
                        Day = 0;
                        Over = 0;
                        BattingTeam = team1;
                        BowlingTeam = team2;
                        // Team control comes from this tournament's pool entry and is pushed into
                        // TeamManager before lineups are chosen.
                        TeamManager.Instance.Set(team1, teams[pool][team1].Control);
                        TeamManager.Instance.Set(team2, teams[pool][team2].Control);

                        // True only when both sides are CPU controlled.
                        bool cpuOnlyGame = true;

                        if (teams[pool][team1].Control == TeamManager.Control.CPU && teams[pool][team2].Control == TeamManager.Control.CPU)
                        {
                            cpuOnlyGame = true;
                        }
                        else
                        {
                            cpuOnlyGame = false;
                        }

                        // Team data is reloaded from the data folder only outside career mode and
                        // only when this instance is the one passed in.
                        if (IsCareer == false && this == instance)
                        {
                            TeamManager.Instance.Load(APPFOLDER + "data" + Game.PATH_SEPARATOR + "teams.bdb");
                        }

                        if (OptionsManager.Instance.OUT_DEBUG && VERBOSE) NOPLn("Starting lineup selection");

                        // Mode-dependent state is reset before the clock and innings are set up.
                        ResetMode();

                        // Test matches start at 10:00 with StartTime 1000. Other formats start at
                        // 10:30 when the fixture Time is 0 and at 14:30 otherwise.
                        if (mode == GameMode.Test)
                        {
                            TimeManager.Instance.SetTime(this, 10, 0, 0);
                            StartTime = 1000;
                        }
                        else
                        {
                            if (currentFixture.Time == 0)
                            {
                                TimeManager.Instance.SetTime(this, 10, 30, 0);
                            }
                            else
                            {
                                TimeManager.Instance.SetTime(this, 14, 30, 0);
                            }
                        }

                        // Weather is shown without being pushed. Its flag is true only in career
                        // mode while simulating up to a game or from the start.
                        GameState gameState = new GameStateShowWeather();
                        gameState.Parent = this;
                        (gameState as GameStateShowWeather).Show((SimulateUntilGame || SimulateFromStart) && IsCareer ? true : false);
                        NewInning();

                        // The lineup selection state goes on top of the stack, so it runs next.
                        GameState pushState = new GameStateLineupSelection(true);
                        pushState.Parent = this;
                        State.Push(pushState);


                        if (OptionsManager.Instance.OUT_DEBUG && VERBOSE) NOPLn("STATES: " + State.Count.ToString());

                        // The counter moves past this fixture only after setup. Placeholders above
                        // were resolved against the index before this step.
                        gameNumber[pool]++;

                        // When a final starts, this checks whether it must be the last one. Once
                        // isTournamentDone is set, the next call returns false at the top.
                        if (tournamentStage == TournamentStages.Finals)
                        {
                            string team1Final = GetTeamName(pool, 0);
                            string team2Final = GetTeamName(pool, 1);
                            float t1Points = teams[pool][team1Final].Points;
                            float t2Points = teams[pool][team2Final].Points;
                            int finalsLeft = bestOf - gameNumber[pool] + 1; // could be all cpu and score would be match lost when winning, so add 1 point per match left to assure victory

                            // Each side's total if it also won every final left, at the league's
                            // points for a win or 4 without a league.
                            float t1PointsLow = t1Points + (domesticLeague != null && domesticLeague.Length > 0 ? DomesticManager.Instance.DomesticList[domesticLeague].PointsForWin : 4) * finalsLeft;
                            float t2PointsLow = t2Points + (domesticLeague != null && domesticLeague.Length > 0 ? DomesticManager.Instance.DomesticList[domesticLeague].PointsForWin : 4) * finalsLeft;

                            // With bestOf 3 and the third final starting, gameNumber is 3 and
                            // finalsLeft is 1. If the points are 8 to 0, the trailer can reach
                            // only 4, which is below 8, so this final is marked as the last.
                            if (bestOf == 1 || (finalsLeft < 1 || (t1Points > t2Points && t2PointsLow < t1Points) || (t2Points > t1Points && t1PointsLow < t2Points)))
                            {
                                // Clinched, meaning no more games will be played due to result of final fixture
                                isTournamentDone = true;
                            }
                        }
                        else if (isSeries == true && gameNumber[pool] >= fixture[pool].Count)
                        {
                            // A series ends after its last fixture starts, unless a domestic
                            // league is still short of its "FINAL" stage.
                            if (String.IsNullOrEmpty(DomesticLeague) || domesticStage.ToUpper() == "FINAL")
                            {
                                isTournamentDone = true;
                            }
                        }

                        // Child results are cleared only for a top-level call.
                        if (level == 1)
                        {
                            ChildResult.Clear();
                        }

                        if (cpuOnlyGame && !isTournamentDone && (instance.SimulateUntilGame || instance.SimulateUntilNextFormat) && (Index == -1 && !ShouldPlay && !IsCareerTeam) && IsCareer)
                            sim = true;
                    }
                    else
                    {
                        // Skipped fixtures still consume their slot, so the pool can reach its end
                        // and trigger the next round.
                        gameNumber[pool]++;
                        GameState gameState = new GameStateTournamentView();
                        gameState.Parent = this;
                        State.Push(gameState);
                    }
                }
            }
            // Reached after any fixture or round setup that did not return early.
            return true;
        }

        /// <summary>
        /// Maps a fixture of this instance to the matching unplayed fixture in the Parent's pool.
        /// Without a Parent the same fixture is returned. When nothing matches, null is returned
        /// and AddResult stops passing the result up.
        /// </summary>
        public TournamentFixture FindFixture(TournamentFixture fixture)
        {
            if (Parent == null)
            {
                return fixture;
            }

            // The first Parent fixture with no Winner and the same Team1 and Team2 names, compared
            // as stored, is taken. Already decided repeats of a pairing are skipped this way.
            foreach (var f in Parent.TournamentFixtures[fixture.Pool])
            {
                if (f.Winner == null && f.Team1 == fixture.Team1 && f.Team2 == fixture.Team2)
                {
                    return f;
                }
            }

            return null;
        }

        /// <summary>
        /// Fills result from the finished instance, attaches it to both teams of the fixture's pool
        /// and sets the fixture's Winner and message. It then repeats the same steps on each Parent
        /// up the chain.
        /// </summary>
        public void AddResult(TournamentFixture fixture, TournamentResult result, string winner, GameInstance instance, string msg)
        {
            // Teams maps each side to its current TeamManager player list at the time the result
            // is recorded.
            result.Teams = new Dictionary<string, List<string>>();

            result.Teams.Add(instance.BattingTeam, new List<string>());
            result.Teams.Add(instance.BowlingTeam, new List<string>());
            foreach (var name in TeamManager.Instance.TeamList[instance.BattingTeam].Players)
            {
                result.Teams[instance.BattingTeam].Add(name);
            }
            foreach (var name in TeamManager.Instance.TeamList[instance.BowlingTeam].Players)
            {
                result.Teams[instance.BowlingTeam].Add(name);
            }

            // The three lists are rebuilt from scratch, so any earlier contents of result are
            // replaced.
            result.BattingScorecard = new List<List<string[]>>();
            result.BowlingScorecard = new List<List<string[]>>();
            result.Summary = new List<string[]>();

            // Innings that are null are skipped entirely.
            for (int i = 0; i < instance.InningStatistics.Length; i++)
            {
                if (instance.InningStatistics[i] != null)
                {
                    // Each Summary row holds runs, wickets, extras, wides, no balls, byes, leg
                    // byes, the Summary text, the fall-of-wicket count and then each fall. With 3
                    // wickets down the row has 12 entries.
                    List<string> inning = new List<string>();
                    inning.Add(instance.inningStatistics[i].Runs.ToString());
                    inning.Add(instance.inningStatistics[i].Wickets.ToString());
                    inning.Add(instance.inningStatistics[i].Extras.ToString());
                    inning.Add(instance.inningStatistics[i].Wides.ToString());
                    inning.Add(instance.inningStatistics[i].NoBalls.ToString());
                    inning.Add(instance.inningStatistics[i].Byes.ToString());
                    inning.Add(instance.inningStatistics[i].LegByes.ToString());
                    // Test matches pass -1. Limited-overs games pass the ball limit, for example
                    // 120 for a 20-over game.
                    inning.Add(instance.inningStatistics[i].Summary(instance.Mode == GameInstance.GameMode.Test ? -1 : instance.MaximumOvers * 6)); // LimitedOvers
                    inning.Add(instance.inningStatistics[i].FallOfWicket.Count.ToString());

                    for (int fow = 0; fow < instance.inningStatistics[i].FallOfWicket.Count; fow++)
                    {
                        inning.Add(instance.inningStatistics[i].FallOfWicket[fow].ToString());
                    }

                    result.Summary.Add(inning.ToArray());

                    // Batting rows hold name, how out, runs, balls, fours and sixes. Players in
                    // the batting order with no statistics entry have only their name and are left
                    // out by the count check.
                    result.BattingScorecard.Add(new List<string[]>());
                    for (int b = 0; b < instance.InningStatistics[i].BattingOrder.Count; b++)
                    {
                        string playerName = instance.InningStatistics[i].BattingOrder[b];
                        List<string> player = new List<string>();
                        player.Add(playerName);

                        if (instance.InningStatistics[i].Batsman.ContainsKey(playerName))
                        {
                            BatsmanStatistics batting = instance.inningStatistics[i].Batsman[playerName];
                            player.Add(batting.HowOut);
                            player.Add(batting.Runs.ToString());
                            player.Add(batting.Balls.ToString());
                            player.Add(batting.Fours.ToString());
                            player.Add(batting.Sixes.ToString());
                        }
                        if (player.Count > 1)
                        {
                            result.BattingScorecard[i].Add(player.ToArray());
                        }
                    }

                    // Bowling rows hold name, over summary, maidens, runs, wickets, no balls and
                    // wides. Bowlers without statistics are dropped the same way.
                    result.BowlingScorecard.Add(new List<string[]>());
                    for (int b = 0; b < instance.InningStatistics[i].BowlingOrder.Count; b++)
                    {
                        string playerName = instance.InningStatistics[i].BowlingOrder[b];
                        List<string> player = new List<string>();
                        player.Add(playerName);

                        if (instance.InningStatistics[i].Bowler.ContainsKey(playerName))
                        {
                            BowlerStatistics bowl = instance.inningStatistics[i].Bowler[playerName];
                            player.Add(bowl.OverSummary);
                            player.Add(bowl.Maidens.ToString());
                            player.Add(bowl.Runs.ToString());
                            player.Add(bowl.Wickets.ToString());
                            player.Add(bowl.NoBalls.ToString());
                            player.Add(bowl.Wides.ToString());
                        }
                        if (player.Count > 1)
                        {
                            result.BowlingScorecard[i].Add(player.ToArray());
                        }
                    }
                }
            }

            // The same result object is added to both teams' result lists.
            teams[fixture.Pool][fixture.Team1].Result.Add(result);
            teams[fixture.Pool][fixture.Team2].Result.Add(result);

            // Setting Winner here is what lets later "w"/"l" placeholders resolve against this
            // fixture.
            fixture.Winner = winner;
            fixture.result = msg;

            // The Parent's copy is found after this fixture is updated, and the same result,
            // winner and message are recorded there too.
            TournamentFixture origFixture = FindFixture(fixture);
            if (Parent != null && origFixture != null)
            {
                Parent.AddResult(origFixture, result, winner, instance, msg);
            }
        }

        /// <summary>
        /// Returns the team at a position in the pool's key order, or null when the index is past
        /// the end. For keys X, Y, Z, index 1 gives Y and index 3 gives null.
        /// </summary>
        public string GetTeamName(string pool, int index)
        {
            int count = 0;
            foreach (var name in teams[pool].Keys)
            {
                if (index == count)
                {
                    return name;
                }
                count++;
            }
            return null;
        }

        /// <summary>
        /// Same positional lookup over a pool archived under a round letter in prevTeams. A missing
        /// round or pool key throws from the dictionary lookup.
        /// </summary>
        public string GetPrevTeamName(string round, string pool, int index)
        {
            int count = 0;
            foreach (var name in prevTeams[round][pool].Keys)
            {
                if (index == count)
                {
                    return name;
                }
                count++;
            }
            return null;
        }

        /// <summary>
        /// Only marks the current step as done.
        /// </summary>
        public void ProcessSponsor()
        {
            _done = true;
        }

        /// <summary>
        /// Applies the newest entry of the career player's equipment list, which is the last
        /// element, according to its type.
        /// </summary>
        public void ProcessSponsorEquipment()
        {
            _done = true;
            string curName = FindCareerPlayer();
            PlayerDescription currDesc = PlayerDescriptionManager.Instance.List[curName];
            // The name stored last in Equipment is resolved to its description through
            // EquipmentDescriptionManager.
            EquipmentDescription equip = EquipmentDescriptionManager.Instance.GetEquipmentByName(currDesc.Equipment[currDesc.Equipment.Count - 1]);

            switch (equip.Type)
            {
                // Spa lowers each injury value by the modifier, never below zero, sets Stamina to
                // 10 and discards the item.
                case EquipmentDescription.EQUIPMENT_TYPE.spa:
                    currDesc.Injury = Math.Max(0, currDesc.Injury - equip.Modifier);
                    currDesc.InjuryLow = Math.Max(0, currDesc.InjuryLow - equip.Modifier);
                    currDesc.InjuryMid = Math.Max(0, currDesc.InjuryMid - equip.Modifier);
                    currDesc.InjuryHigh = Math.Max(0, currDesc.InjuryHigh - equip.Modifier);
                    currDesc.Stamina = 10;
                    currDesc.Equipment.RemoveAt(currDesc.Equipment.Count - 1);
                    break;
                // Biokineticist clears all injuries and scales both forms by 0.9 + 0.1 × modifier.
                // A modifier of 2 gives ×1.1 and a modifier of 1 leaves form unchanged.
                case EquipmentDescription.EQUIPMENT_TYPE.biokineticist:
                    currDesc.Injury = 0;
                    currDesc.InjuryLow = 0;
                    currDesc.InjuryMid = 0;
                    currDesc.InjuryHigh = 0;
                    currDesc.BattingForm *= (0.9f + 0.1f * equip.Modifier);
                    currDesc.BowlingForm *= (0.9f + 0.1f * equip.Modifier);
                    currDesc.Equipment.RemoveAt(currDesc.Equipment.Count - 1);
                    break;
                // Training adds modifier × 5 to Timing when batting form is higher than bowling
                // form, and to Skill otherwise, ties included. A modifier of 2 adds 10.
                case EquipmentDescription.EQUIPMENT_TYPE.training:
                    if (currDesc.BattingForm > currDesc.BowlingForm)
                    {
                        currDesc.Timing += equip.Modifier * 5;
                    }
                    else
                    {
                        currDesc.Skill += equip.Modifier * 5;
                    }
                    currDesc.Equipment.RemoveAt(currDesc.Equipment.Count - 1);
                    break;
                default:
                    // Any other type replaces the slot whose index equals the type's numeric
                    // value, then the appended copy is removed from the end.
                    string replacedObj = currDesc.Equipment[currDesc.Equipment.Count - 1];
                    currDesc.Equipment[(int)equip.Type] = replacedObj;
                    currDesc.Equipment.RemoveAt(currDesc.Equipment.Count - 1);
                    break;
            }
        }

        /// <summary>
        /// Declining a sponsorship drops the latest career sponsorship entry and marks the step
        /// done.
        /// </summary>
        public void ProcessNone()
        {
            _done = true;
            careerSponsorship.RemoveAt(careerSponsorship.Count - 1);
        }

        /// <summary>
        /// Reports a "Load failed" error to App Center Crashes, tagged with the save game's
        /// identifier. Nothing is thrown to the caller.
        /// </summary>
        public static void ProcessCrashLog(string uid)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            properties.Add("Save Game GUID", uid);
            Exception ex = new Exception("Load failed");
            Crashes.TrackError(ex, properties as IDictionary<string, string>);
        }

        /// <summary>
        /// Declining equipment discards the newest entry of the career player's equipment list.
        /// </summary>
        public void ProcessNoneEquipment()
        {
            _done = true;
            string curName = FindCareerPlayer();
            PlayerDescription currDesc = PlayerDescriptionManager.Instance.List[curName];
            currDesc.Equipment.RemoveAt(currDesc.Equipment.Count - 1);
        }

        /// <summary>
        /// Formats an integer with a comma between groups of three digits, working from the last
        /// digit backwards. 1234567 becomes "1,234,567" and 999 stays "999".
        /// </summary>
        public string Split(int value)
        {
            string tempValue = value.ToString();
            string newValue = "";
            int count = 0;
            for (int n = tempValue.Length - 1; n >= 0; n--)
            {
                // A comma is inserted before every third digit counted from the right, except in
                // front of the first digit placed.
                if (count > 0 && (count % 3) == 0)
                {
                    newValue = "," + newValue;
                }
                newValue = tempValue[n].ToString() + newValue;
                count++;
            }
            return newValue;
        }
    }
}
