/*
 * Rebuilds the domestic teams between seasons and plans the next season's international series.
 * VerticalTransfersWithPlayer replaces the domestic teams in TeamManager.Instance.TeamList with
 * teams built from supplied squads and keeps PlayerDescriptionManager.Instance.List in step.
 * AgeRetirePlayers ages that list and swaps retirees for new entries in the list and in every
 * roster. GenerateNextFTP fills five parallel careerFTP lists (teams, mode, day, month, year) and
 * resets ftpIndex to -1. LoadFTP then reads from ftpIndex to pick the next series, moves the
 * calendar to its first date and builds a two-team pool with its fixtures, so GenerateNextFTP must
 * run first.
 */
using Cricket.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using Cricket.Main.GameObject;
using System.IO;
using Cricket.Main.UI;
using Cricket.Resources.Maths;
using Colour = global::Utility.Graphics.Colour;

namespace Cricket.Main
{
    public partial class GameInstance
    {
        #region **** Methods ****

        /// <summary>
        /// Move all given players to the given team, this means delete string from another team and move it to another 
        /// also take players out that have been removed from the whole game
        /// </summary>
        /// <param name="toMove"></param>
        /// <param name="teamPlayers"></param>
        public void VerticalTransfersWithPlayer(Dictionary<string, string> toMove, Dictionary<string, Dictionary<string, PlayerDescription>> teamPlayers, Dictionary<string, string> teamNames, List<string> toRemove)
        {
            // get team list, kick out classic ones
            List<string> removeMe = new List<string>();
            // Every Domestic team is dropped from the live team list before the rebuild, so only
            // non-domestic teams survive alongside the ones rebuilt from teamPlayers.
            foreach (string t in TeamManager.Instance.TeamList.Keys)
            {
                if (TeamManager.Instance.TeamList[t].Type == Team.TeamType.Domestic)
                {
                    removeMe.Add(t);
                }
            }
            // Removal happens after the scan because changing TeamList while its Keys are being
            // enumerated throws InvalidOperationException.
            foreach (string s in removeMe)
            {
                TeamManager.Instance.TeamList.Remove(s);
            }

            //get animation list for players
            List<string> avoidList = new List<string>();
            foreach (string t in TeamManager.Instance.TeamList.Keys)
            {
                avoidList.Add(TeamManager.Instance.TeamList[t].Animation);
            }

            int iAnimationCounter = 0;

            // now rebuild from file
            // takenPalettes holds the base colours already used in this rebuild; it is emptied
            // once every palette entry is taken.
            List<int> takenPalettes = new List<int>();
            // Each key of teamPlayers is a team display name. It becomes the new team's key in
            // TeamList and the source of its abbreviation.
            foreach (string t in teamPlayers.Keys)
            {

                // get display name --> shortname transformation
                string shortName = "";
                // teamNames maps short name to display name; this is a reverse lookup. If no entry
                // matches, shortName stays empty and the NamedList lookups below fail.
                foreach (string shortKey in teamNames.Keys)
                {
                    if (teamNames[shortKey] == t)
                    {
                        shortName = shortKey;
                        break;
                    }
                }

                Team newTeam = new Team();

                // The counter runs from 1 to 10 and wraps, so the first rebuilt team gets TM1, the
                // tenth gets TM10 and the eleventh gets TM1 again.
                iAnimationCounter++;
                if (iAnimationCounter > 10)
                    iAnimationCounter = 1;

                newTeam.Animation = "TM" + iAnimationCounter.ToString();
                // Home ground and sprite sheet come from the regional description stored under the
                // short name found above.
                newTeam.HomeGround = RegionalDescriptionManager.Instance.NamedList[shortName].Homeground;
                newTeam.Spritesheet = RegionalDescriptionManager.Instance.NamedList[shortName].Sheet;
                // The rebuilt team is marked Domestic, so the next call to this method drops it
                // again at the top.
                newTeam.Type = Team.TeamType.Domestic;
                newTeam.Players = new List<string>();
                newTeam.StartingLineup = new List<string>();

                //randomize 50/50
                bool collarContrast = r.NextDouble() > 0.49;
                // shoulderPatchContrast is rarer than the 0.49 flags (about 40% of teams get a contrasting shoulder
                // patch).
                bool shoulderPatchContrast = r.NextDouble() > 0.6;
                bool sleeveContrast = r.NextDouble() > 0.49;
                bool stripeContrast = r.NextDouble() > 0.49;
                bool sideContrast = r.NextDouble() > 0.75;
                // A contrasting side panel turns sleeve contrast off, and a contrasting shoulder
                // patch forces a contrasting collar. After these overrides, sleeves contrast only
                // when the sides do not.
                if (sideContrast)
                {
                    sleeveContrast = false;
                }
                if (shoulderPatchContrast)
                {
                    collarContrast = true;
                }
                bool ps = r.NextDouble() > 0.49;

                // Once every palette index has been used, the list is emptied so colours may
                // repeat. This also guarantees that the retry loop below has a free index to find.
                // Example: with a palette of 8, the ninth team clears the list and can draw any of
                // the 8 again.
                if (takenPalettes.Count >= TeamManager.PALETTE.Length)
                    takenPalettes.Clear();
                int uniformColour = r.Next() % TeamManager.PALETTE.Length;
                // Redraws until an unused index comes up, so no two teams rebuilt within one pass
                // of the palette share a base colour.
                while (takenPalettes.Contains(uniformColour))
                {
                    uniformColour = r.Next() % TeamManager.PALETTE.Length;
                }
                takenPalettes.Add(uniformColour);
                newTeam.C1 = TeamManager.PALETTE[uniformColour];
                // C2 is the contrast of C1. Each trim part below takes C2 or C1 according to its
                // flag, while pants, shirt and helmet always take C1.
                Colour contrast = Colour.GetContrast(newTeam.C1, false);

                newTeam.C2 = contrast;
                newTeam.Collar = collarContrast ? contrast : newTeam.C1;
                newTeam.ShoulderPatch = shoulderPatchContrast ? contrast : newTeam.C1;
                newTeam.ShirtSleeve = sleeveContrast ? contrast : newTeam.C1;
                newTeam.ShirtStripe = stripeContrast ? contrast : newTeam.C1;
                newTeam.ShirtSide = sideContrast ? contrast : newTeam.C1;
                newTeam.Pants = newTeam.C1;
                newTeam.Shirt = newTeam.C1;

                // Pants stripes follow the shirt-stripe flag, so both stripes match.
                newTeam.PantsStripe = stripeContrast ? contrast : newTeam.C1;
                newTeam.Helmet = newTeam.C1;

                // The abbreviation is up to five capital letters of the display name, in order.
                // For example, "North Coast Blue Sox" gives "NCBS".
                newTeam.Abbrev = "";
                for (int z = 0; z < t.Length; z++)
                {
                    if (char.IsUpper(t[z]) && newTeam.Abbrev.Length < 5)
                        newTeam.Abbrev += t[z];
                }

                // Every player in the team's entry is put in the squad, the player list and the
                // starting lineup, each name at most once. His description in the manager's list
                // is added, or overwritten with the supplied one.
                foreach (KeyValuePair<string, PlayerDescription> p in teamPlayers[t])
                {
                    if (!newTeam.squad.Contains(p.Key))
                    {
                        newTeam.squad.Add(p.Key);
                        newTeam.Players.Add(p.Key);
                        newTeam.StartingLineup.Add(p.Key);
                    }
                    if (!PlayerDescriptionManager.Instance.List.ContainsKey(p.Key))
                    {
                        PlayerDescriptionManager.Instance.List.Add(p.Key, p.Value);
                    }
                    else
                    {
                        PlayerDescriptionManager.Instance.List[p.Key] = p.Value;
                    }
                }
                // Add throws if t is already a key, for example a surviving team with the
                // same name.
                TeamManager.Instance.TeamList.Add(t, newTeam);
            }

            // now remove the players not in any team
            toRemove.Clear();
            // A player counts as attached if any team's Squad holds his name; a team with an empty
            // Squad is checked through its Players list instead. toRemove is the caller's list and
            // ends up holding every unattached name, including those kept below. Names are
            // collected first and deleted afterwards because Keys cannot change during this
            // enumeration.
            foreach (string p in PlayerDescriptionManager.Instance.List.Keys)
            {
                bool foundInTeam = false;

                foreach (string t in TeamManager.Instance.TeamList.Keys)
                {
                    for (int k = 0; k < TeamManager.Instance.TeamList[t].Squad.Count; k++)
                    {
                        if (TeamManager.Instance.TeamList[t].Squad[k] == p)
                        {
                            foundInTeam = true;
                            break;
                        }
                    }

                    if (TeamManager.Instance.TeamList[t].Squad == null || TeamManager.Instance.TeamList[t].Squad.Count == 0)
                    {
                        if (TeamManager.Instance.TeamList[t].Players.Contains(p))
                        {
                            foundInTeam = true;
                        }
                    }

                    if (foundInTeam)
                    {
                        break;
                    }
                }

                if (!foundInTeam)
                {
                    toRemove.Add(p);
                }
            }

            foreach (string s in toRemove)
            {
                // Only unattached entries that are neither flagged IsPlayer nor queued in toMove
                // are deleted; the others stay in the list.
                if (!PlayerDescriptionManager.Instance.List[s].IsPlayer &&
                    !toMove.ContainsKey(s))
                {
                    PlayerDescriptionManager.Instance.List.Remove(s);
                }
            }

            // don't forget to move active players (from career mode)
            foreach (KeyValuePair<string, string> player in toMove)
            {
                // Each toMove entry maps a player key to a team key, and both must already exist
                // in the two managers.
                string playerName = player.Key;
                string team = player.Value;

                TeamManager.Instance.TeamList[team].Players.Add(playerName);
                TeamManager.Instance.TeamList[team].Squad.Add(playerName);

                // Popularity drops by a tenth on each move, so 80 becomes 72.
                PlayerDescriptionManager.Instance.List[playerName].Popularity *= 0.9f; //penalty for moved players
                // History gains the new team key, and the relationship map is replaced by an empty
                // one; GenerateBaseRelationships at the end of the method rebuilds relationships.
                PlayerDescriptionManager.Instance.List[playerName].History.Add(team);

                // clear relationships as you move team
                PlayerDescriptionManager.Instance.List[playerName].Relationship = new Dictionary<string, int>();
            }

            // update all the scores
            foreach (string p in PlayerDescriptionManager.Instance.List.Keys)
            {
                // Every player's batting and bowling score is reset to 500, including the players
                // just moved.
                PlayerDescriptionManager.Instance.List[p].scoreBatting = 500;
                PlayerDescriptionManager.Instance.List[p].scoreBowling = 500;
            }

            // now move the players from the transfer list
            foreach (string team in TeamManager.ToMove.Keys)
            {
                // TeamManager.ToMove maps a team key to text records, one per player. Records for
                // teams not in TeamList are skipped, but the Clear below still discards them.
                if (TeamManager.Instance.TeamList.ContainsKey(team))
                {
                    foreach (string player in TeamManager.ToMove[team])
                    {
                        // Each record becomes a UTF-8 stream rewound to its start, so that
                        // FastFileReader can parse it as it would a file. LoadSingle returns the
                        // loaded description, whose Name is then added to the team's players and
                        // squad.
                        MemoryStream stream = new MemoryStream();
                        byte[] bytes = UTF8Encoding.UTF8.GetBytes(player);
                        stream.Write(bytes, 0, bytes.Length); stream.Seek(0, SeekOrigin.Begin);
                        FastFileReader reader = new FastFileReader(stream);

                        PlayerDescription loaded = PlayerDescriptionManager.Instance.LoadSingle(reader, this);
                        TeamManager.Instance.TeamList[team].Players.Add(loaded.Name);
                        TeamManager.Instance.TeamList[team].Squad.Add(loaded.Name);
                    }
                }
            }
            // Clearing the static queue keeps a later call from loading the same records again.
            TeamManager.ToMove.Clear();

            //remove players from teams that aren't in the root database
            CleanTeamStructures();

            //rebuild relationships
            GenerateBaseRelationships();
        }

        /// <summary>
        /// Ages the players and retires them in a certain way and brings in new ones.
        /// </summary>
        public void AgeRetirePlayers()
        {
            // This shared random source drives the retirement rolls, the replacement's age shift
            // and the replacement's hands.
            MersenneTwister m = Cricket.Resources.Maths.Random.Rand;

            // Keys are copied up front because the loop adds and removes list entries. Players
            // added during this pass are not in the copy, so they are not aged this time.
            List<string> playerNames = new List<string>();
            foreach (string a in PlayerDescriptionManager.Instance.List.Keys)
                playerNames.Add(a);

            // Every replacement name is drawn for one nationality: the lower-cased Animation of
            // the team that FindCareerCountry gives for FindPlayerTeam().
            string nationality = TeamManager.Instance.TeamList[TeamManager.Instance.FindCareerCountry(FindPlayerTeam())].Animation.ToLower();
            for (int k = 0; k < playerNames.Count; k++)
            {
                string p = playerNames[k];

                PlayerDescriptionManager.Instance.List[p].Age++;
                // Retirement needs an age above 30 and a roll below Age/40. At 31 the chance is
                // 31/40 = 77.5%, at 36 it is 90%, and from 40 on the roll always passes.
                if (PlayerDescriptionManager.Instance.List[p].Age > 30 && m.NextDouble() < (PlayerDescriptionManager.Instance.List[p].Age / 40f))
                {
                    // add a new player from the same nationality
                    string surname = NameManager.Instance.GetSurname(nationality);
                    string newName = NameManager.Instance.GenerateName(nationality) + " " + surname;
                    // Names are redrawn until the full name is not already a key, so the Add below
                    // cannot meet a duplicate.
                    while (PlayerDescriptionManager.Instance.List.ContainsKey(newName))
                    {
                        surname = NameManager.Instance.GetSurname(nationality);
                        newName = NameManager.Instance.GenerateName(nationality) + " " + surname;
                    }

                    // clone 'old' player into 'new' rookie
                    PlayerDescriptionManager.Instance.List.Add(newName, PlayerDescriptionManager.Instance.List[p]);
                    // The new key holds the entry that was stored under p, so it keeps the age
                    // already raised this pass. For non-negative draws, (-Next()) % 3 lies in
                    // -2..0 and Next() % 3 lies in 0..2, so the age moves by -2 to +2. For
                    // example, draws of 7 and 5 give -1 + 2 = +1.
                    PlayerDescriptionManager.Instance.List[newName].Age += -m.Next() % 3 + m.Next() % 3;

                    // modify appearance from player params
                    PlayerDescriptionManager.Instance.List[newName].BattingHand = (PlayerDescription.HandType)(m.Next() % 2);
                    // Each hand is set at random to enum value 0 or 1.
                    PlayerDescriptionManager.Instance.List[newName].BowlingHand = (PlayerDescription.HandType)(m.Next() % 2);

                    // remove old player, replace with new player for ingame roster
                    PlayerDescriptionManager.Instance.List.Remove(p);
                    // In every team's Players and Squad, the old name is swapped for the new one.
                    // The new name is appended at the end of the list rather than placed in the
                    // old slot.
                    foreach (string t in TeamManager.Instance.TeamList.Keys)
                    {
                        for (int i = 0; i < TeamManager.Instance.TeamList[t].Players.Count; i++)
                            if (TeamManager.Instance.TeamList[t].Players[i] == p)
                            {
                                TeamManager.Instance.TeamList[t].Players.RemoveAt(i); // remove the old
                                TeamManager.Instance.TeamList[t].Players.Add(newName); // add the new
                            }

                        for (int i = 0; i < TeamManager.Instance.TeamList[t].Squad.Count; i++)
                            if (TeamManager.Instance.TeamList[t].Squad[i] == p)
                            {
                                TeamManager.Instance.TeamList[t].Squad.RemoveAt(i); // remove the old
                                TeamManager.Instance.TeamList[t].Squad.Add(newName); // add the new
                            }
                    }
                }
            }

            // remove players not in team
            CleanTeamStructures();
        }
        /// <summary>
        /// Generates the future tours programme: the fixtures between all teams and their dates.
        /// </summary>
        public void GenerateNextFTP()
        {
            // Setting -1 makes LoadFTP start its scan at index 0 of the new table.
            ftpIndex = -1;

            // generate the whole FTP once game starts (actually find winning teams from file)
            List<string> ftpTeams = new List<string>();
            List<float> teamStrengths = new List<float>(); // new team strengths
            List<int> sortedList = new List<int>();

            // ftp.bdb holds one team key per line, and each team's strength is fetched as its line
            // is read.
            FastFileReader reader = new FastFileReader(Main.Game.Asset("data" + Main.Game.PATH_SEPARATOR + "ftp.bdb"));
            while (!reader.EndOfStream)
            {
                ftpTeams.Add(reader.ReadLine());
                teamStrengths.Add(TeamManager.Instance.GetTeamStrength(ftpTeams[ftpTeams.Count - 1]));
                sortedList.Add(ftpTeams.Count - 1);
            }

            for (int j = 0; j < sortedList.Count; j++)
            {
                for (int i = j + 1; i < sortedList.Count; i++)
                {
                    if (teamStrengths[sortedList[i]] > teamStrengths[sortedList[j]])
                    {
                        int t = sortedList[i];
                        sortedList[i] = sortedList[j];
                        sortedList[j] = t;
                    }
                }
            }
            reader.Close();

            // An odd team count gets a phantom team at index n - 1, so that every round fills all
            // slots. Games involving the phantom are skipped when fixtures are built, which also
            // keeps ftpTeams from being indexed past its end.
            int n = ftpTeams.Count;
            bool oddPlayers = false;
            if (n % 2 == 1)
            {
                oddPlayers = true;
                n++;
            }

            // These values set up the circle method for a single round robin: m = n - 1 rounds of
            // mid = n / 2 games each.
            int m = (n - 1), mid = (n / 2);

            string[][] table = new string[m][];
            for (int k = 0; k < m; k++)
            { table[k] = new string[mid]; }

            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < mid; j++)
                {
                    // Slot 0 pairs the fixed team n - 1 with team i, and the other slots pair
                    // teams equidistant from i around a circle of n - 1. For n = 4, round 0 is 0:3
                    // and 1:2, round 1 is 1:3 and 2:0, and round 2 is 2:3 and 0:1, so each pair
                    // meets once.
                    int k = (i + j) % (n - 1);
                    int l = (n - 1 - j + i) % (n - 1);
                    if (j == 0)
                    {
                        l = n - 1;
                    }

                    table[i][j] = k.ToString() + ":" + l.ToString();
                }
            }

            //round robin shuffle
            string[][] roundRobin = new string[m][];
            for (int i = 0; i < m; i++)
            { roundRobin[i] = new string[1]; }

            // Rounds are reordered so that even positions take rows from the start and odd
            // positions take rows from n / 2 onward. For n = 6 the order becomes rows 0, 3, 1, 4,
            // 2.
            int bot = 0, secondLast = n / 2;

            for (int i = 0; i < table.Length; i++)
            {
                if (i % 2 == 0)
                {
                    roundRobin[i] = table[bot++];
                }
                else
                {
                    roundRobin[i] = table[secondLast++];
                }
            }
            table = roundRobin;

            //flip fixtures for home/away semantics
            for (int i = 0; i < table.Length; i++)
            {
                // On odd positions only slot 0 is reversed, so the fixed team alternates between
                // first and second place. Which team is listed first is decided again by
                // hemisphere in the dating pass.
                if (i % 2 == 1)
                {
                    //flip semantics
                    string[] s = table[i][0].Split(':');
                    table[i][0] = s[1] + ":" + s[0];
                }
            }

            //also maintain temporary date sorted table for generation of calendar data
            Dictionary<string, int[]> scheduleLastDate = new Dictionary<string, int[]>();
            // For each team, these maps hold the last scheduled date as {month, year, day}, the
            // last opponent and the last mode. They are local to this pass and set the gaps
            // between games.
            Dictionary<string, string> scheduleLastOpponent = new Dictionary<string, string>();
            Dictionary<string, GameMode> scheduleLastMode = new Dictionary<string, GameMode>();
            List<string> setIdx = new List<string>();

            //final generation, build the full fixture table
            careerFTPTeams = new List<string>();
            // The five career lists are parallel: index k in each list describes the same game,
            // and -1 marks a date not yet set.
            careerFTPMode = new List<GameMode>();
            careerFTPDay = new List<int>();
            careerFTPMonth = new List<int>();
            careerFTPYear = new List<int>();

            for (int t = 0; t < m; t++)
            {
                for (int j = 0; j < mid; j++)
                {
                    // Each slot is decoded back into the two team indices written as "i:k".
                    string[] x = table[t][j].Split(':');
                    int i = int.Parse(x[0]), k = int.Parse(x[1]);

                    //if n odd skip game involving pool filler team
                    if (!oddPlayers || ((i != n - 1) && (k != n - 1)))
                    {
                        //teams that participate in this game
                        float a = TeamManager.Instance.GetTeamStrength(ftpTeams[i]);
                        float b = TeamManager.Instance.GetTeamStrength(ftpTeams[k]);

                        // A pair's games are appended as one block: T20s, then one-day games, then
                        // Tests. LoadFTP treats a run of equal modes as one series.
                        int t20Games = 0;
                        int odiGames = 0;
                        int testGames = 0;

                        // The weaker side's strength decides the series size. Below 0.6 gives 2
                        // Tests, 3 ODIs and 3 T20s; below 0.75 gives 3, 3 and 2; otherwise 5, 3
                        // and 2. Example: strengths 0.8 and 0.7 give 3 Tests, 3 ODIs and 2 T20s.
                        float weakerStrength = Math.Min(a, b);
                        if (weakerStrength < 0.6f)
                        {
                            testGames = 2;
                            odiGames = 3;
                            t20Games = 3;
                        }
                        else if (weakerStrength < 0.75f)
                        {
                            testGames = 3;
                            odiGames = 3;
                            t20Games = 2;
                        }
                        else
                        {
                            testGames = 5;
                            odiGames = 3;
                            t20Games = 2;
                        }

                        try
                        {
                             for (int l = 0; l < t20Games; l++)
                             {
                                careerFTPTeams.Add(ftpTeams[i] + "," + ftpTeams[k]);
                                careerFTPMode.Add(GameMode.T20);
                                careerFTPDay.Add(-1);
                                careerFTPMonth.Add(-1);
                                careerFTPYear.Add(-1);
                            } 
                        }
                        catch (Exception)
                        {
                            
                        }

                        for (int l = 0; l < odiGames; l++)
                        {
                            careerFTPTeams.Add(ftpTeams[i] + "," + ftpTeams[k]);
                            careerFTPMode.Add(GameMode.OneDay);
                            careerFTPDay.Add(-1);
                            careerFTPMonth.Add(-1);
                            careerFTPYear.Add(-1);
                        }

                        for (int l = 0; l < testGames; l++)
                        {
                            careerFTPTeams.Add(ftpTeams[i] + "," + ftpTeams[k]);
                            careerFTPMode.Add(GameMode.Test);
                            careerFTPDay.Add(-1);
                            careerFTPMonth.Add(-1);
                            careerFTPYear.Add(-1);
                        }
                    }
                }
            }

            //use small data FTP rep to generate structured dates
            MersenneTwister random = Cricket.Resources.Maths.Random.Rand;
            // This second pass dates each game in table order, and the progress display updates
            // every 25 entries.
            for (int k = 0; k < careerFTPTeams.Count; k++)
            {
                if ((k % 25) == 0)
                {
                    UICore.ShowProgress(k, careerFTPTeams.Count, "Generating FTP data", true, false, false, true);
                }

                string t1 = careerFTPTeams[k].Split(',')[0];
                string t2 = careerFTPTeams[k].Split(',')[1];

                int h1 = TeamManager.Instance.GetHemisphere(t1);
                int h2 = TeamManager.Instance.GetHemisphere(t2);

                float s1 = TeamManager.Instance.GetTeamStrength(t1);
                float s2 = TeamManager.Instance.GetTeamStrength(t2);

                int hostHemisphere = 0; //actual hemisphere of tour
                int startMonth = 0; //best playing month for season, top game late in that month

                // t1 hosts when its hemisphere matches the one GetHemisphere gives for the current
                // calendar month, and its season starts at month 4; otherwise t2 hosts from month
                // 11. The host is written first in the stored pair, and LoadFTP uses that first
                // team to choose venues. t1 and t2 keep their old order for the state updates
                // below.
                if (TeamManager.Instance.GetHemisphere(calendarMonth) == h1)
                {
                    hostHemisphere = h1;
                    startMonth = 4;
                    careerFTPTeams[k] = t1 + "," + t2;
                }
                else
                {
                    hostHemisphere = h2;
                    startMonth = 11;
                    careerFTPTeams[k] = t2 + "," + t1;
                }

                //create default data
                if (!scheduleLastOpponent.ContainsKey(t1)) { scheduleLastOpponent.Add(t1, null); }
                // A team seen for the first time has no last opponent and has mode Slog, which
                // matches none of the gap rules below.
                if (!scheduleLastOpponent.ContainsKey(t2)) { scheduleLastOpponent.Add(t2, null); }

                if (!scheduleLastMode.ContainsKey(t1)) { scheduleLastMode.Add(t1, GameMode.Slog); }
                if (!scheduleLastMode.ContainsKey(t2)) { scheduleLastMode.Add(t2, GameMode.Slog); }

                // Schedule state is {month, year, day}; a new team starts on day 1 of startMonth in
                // calendarYear.
                if (!scheduleLastDate.ContainsKey(t1)) { scheduleLastDate.Add(t1, new int[] { startMonth, calendarYear, 1 }); }
                if (!scheduleLastDate.ContainsKey(t2)) { scheduleLastDate.Add(t2, new int[] { startMonth, calendarYear, 1 }); }

                //decide who needs to push out day
                bool firstTeamSet = false;
                // Only the side from outside the host hemisphere is tested. Traced through,
                // firstTeamSet becomes true when that side's last year is at least the other
                // side's, for example for two new teams both on calendarYear. When both teams
                // share the host hemisphere, it stays false.
                if (h1 != hostHemisphere)
                {
                    if (scheduleLastDate[t1][1] >= scheduleLastDate[t2][1]) { firstTeamSet = true; }
                    else if ((scheduleLastDate[t1][1] == scheduleLastDate[t2][1]) &&
                        (scheduleLastDate[t1][0] > scheduleLastDate[t2][0])) { firstTeamSet = true; }
                    else if ((scheduleLastDate[t1][1] == scheduleLastDate[t2][1]) &&
                        (scheduleLastDate[t1][0] == scheduleLastDate[t2][0]) &&
                        (scheduleLastDate[t1][2] >= scheduleLastDate[t2][2])) { firstTeamSet = true; }
                }
                else if (h2 != hostHemisphere)
                {
                    if (scheduleLastDate[t2][1] >= scheduleLastDate[t1][1]) { firstTeamSet = true; }
                    else if ((scheduleLastDate[t2][1] == scheduleLastDate[t1][1]) &&
                        (scheduleLastDate[t2][0] > scheduleLastDate[t1][0])) { firstTeamSet = true; }
                    else if ((scheduleLastDate[t2][1] == scheduleLastDate[t1][1]) &&
                        (scheduleLastDate[t2][0] == scheduleLastDate[t1][0]) &&
                        (scheduleLastDate[t2][2] >= scheduleLastDate[t1][2])) { firstTeamSet = true; }
                }

                // A fixture is dated only when firstTeamSet is false; otherwise it is dropped in
                // the else branch.
                if (!firstTeamSet)
                {
                    // DateTime takes year, month and day, so the {month, year, day} arrays are
                    // read out of order here. The later of the two dates is used, so a game never
                    // comes before either team's last date.
                    DateTime first = new DateTime(scheduleLastDate[t1][1], scheduleLastDate[t1][0], scheduleLastDate[t1][2]);
                    DateTime second = new DateTime(scheduleLastDate[t2][1], scheduleLastDate[t2][0], scheduleLastDate[t2][2]);
                    DateTime gameDate = first.CompareTo(second) > 0 ? first : second;

                    // A team moving on to a new opponent gets 16 to 21 days of rest. A team with
                    // no history has a null opponent and does not trigger this rule.
                    if ((scheduleLastOpponent[t1] != null && scheduleLastOpponent[t1] != t2) ||
                        (scheduleLastOpponent[t2] != null && scheduleLastOpponent[t2] != t1))
                    {
                        //days of rest between tournaments if new oppositions
                        gameDate = gameDate.AddDays(16 + (random.Next() % 6));
                    }
                    else
                    {
                        // rest between series
                        int days = 0;

                        // gap I - first team that last played the teams
                        if (scheduleLastMode[t1] == GameMode.T20)
                        {
                            // Within a series the gap follows t1's last mode: 2-3 days after a
                            // T20, 3-4 after a one-day game and 10-12 after a Test. With mode Slog
                            // the gap is 0, so a pair's first game falls on the later of the two
                            // start dates, for example day 1 of month 4 in calendarYear.
                            days = Math.Max(days, 2 + (random.Next() % 2));
                        }
                        else if (scheduleLastMode[t1] == GameMode.OneDay)
                        {
                            days = Math.Max(days, 3 + (random.Next() % 2));
                        }
                        else if (scheduleLastMode[t1] == GameMode.Test)
                        {
                            days = Math.Max(days, 10 + (random.Next() % 3));
                        }

                        gameDate = gameDate.AddDays(days);
                    }

                    // The chosen date is written into the three date lists and copied into both
                    // teams' state, so each team's next game is measured from this date.
                    careerFTPDay[k] = gameDate.Day;
                    careerFTPMonth[k] = gameDate.Month;
                    careerFTPYear[k] = gameDate.Year;

                    scheduleLastOpponent[t1] = t2;
                    scheduleLastOpponent[t2] = t1;

                    scheduleLastMode[t1] = careerFTPMode[k];
                    scheduleLastMode[t2] = careerFTPMode[k];

                    scheduleLastDate[t1][0] = gameDate.Month;
                    scheduleLastDate[t1][1] = gameDate.Year;
                    scheduleLastDate[t1][2] = gameDate.Day;

                    scheduleLastDate[t2][0] = gameDate.Month;
                    scheduleLastDate[t2][1] = gameDate.Year;
                    scheduleLastDate[t2][2] = gameDate.Day;
                }
                else
                {
                    // A dropped fixture leaves all five lists, so every fixture kept has a date.
                    careerFTPTeams.RemoveAt(k);
                    careerFTPMode.RemoveAt(k);
                    careerFTPDay.RemoveAt(k);
                    careerFTPMonth.RemoveAt(k);
                    // k-- makes the loop look next at the entry that slid into slot k, instead of
                    // skipping it.
                    careerFTPYear.RemoveAt(k--);
                }
            }

            //clean teams and compress objects
            TeamManager.Instance.ClearTeamCache();
        }

        //sets the career structure according to the FTP table
        public void LoadFTP()
        {
            //clear player statistics
            foreach (string p in PlayerDescriptionManager.Instance.List.Keys)
            {
                // Each call zeroes every player's statistics before the series is loaded.
                PlayerDescription d = PlayerDescriptionManager.Instance.List[p];
                d.Innings = 0;
                d.Runs = 0;
                d.BallsFaced = 0;
                d.HighestNotOut = false;
                d.HighestScore = 0;
                d.Fours = 0;
                d.Sixes = 0;
                d.Fifties = 0;
                d.Hundreds = 0;
                d.NotOuts = 0;
                d.Wickets = 0;
                d.Balls = 0;
                d.RunsConceded = 0;
                d.FourWicketHauls = 0;
                d.FiveWicketHauls = 0;
                d.TenWicketHauls = 0;
                d.MostWickets = 0;
                d.MostRuns = 0;
                d.Catches = 0;
                d.Stumpings = 0;
                d.Runouts = 0;
            }
            // Starting at ftpIndex, the scan stops at the first game whose mode differs from the
            // current Mode; if none differs, ftpIndex ends on the last entry. Example: after a T20
            // series, with ftpIndex 4, T20 entries at 4 and 5 and a one-day game at 6, ftpIndex
            // ends at 6.
            GameMode cachedMode = Mode;

            //move scheduler to correct position
            for (int i = Math.Max(0, ftpIndex); i < careerFTPTeams.Count; i++)
            {
                ftpIndex = i;
                if (careerFTPMode[i] != cachedMode)
                {
                    break;
                }
            }

            //name for ui usage
            IsSeries = true;
            IsTournament = false;
            // Mode becomes the mode of the selected game. The displayed name is that mode's
            // GAME_MODE_ID text in capitals, followed by " SERIES".
            Mode = careerFTPMode[ftpIndex];
            TournamentName = GAME_MODE_ID[(int)mode].ToUpper() + " SERIES";
            TournamentPools = 1;
            TournamentTeams = 2;

            //call after day computed for injuries
            DateTime from = new DateTime(calendarYear, calendarMonth, calendarDay);
            // The calendar jumps to the first date of the series. from was taken before the jump
            // so that the gap can be measured.
            calendarYear = careerFTPYear[ftpIndex];
            calendarMonth = careerFTPMonth[ftpIndex];
            calendarDay = careerFTPDay[ftpIndex];

            //apply injuries for the time passed
            DateTime to = new DateTime(calendarYear, calendarMonth, calendarDay);
            // Injuries are applied to each player over the gap, counted in weeks. For example, 1
            // March to 15 March is 14 days, passed as 2.0.
            int days = (int)to.Subtract(from).TotalDays;

            foreach (string p in PlayerDescriptionManager.Instance.List.Keys)
            {
                PlayerDescriptionManager.Instance.List[p].ApplyInjury(mode, days / 7f, this);
            }

            // rebuild fixture data in-game
            List<string> seriesTeams = new List<string>();
            // The two teams come from the first game of the series, with the host first.
            seriesTeams.Add(careerFTPTeams[ftpIndex].Split(',')[0]);
            seriesTeams.Add(careerFTPTeams[ftpIndex].Split(',')[1]);

            IsTournamentDone = false;
            SimulateUntilGame = false;
            SimulateUntilNextFormat = false;

            // copypaste game instance from 1.0
            TournamentPools = 1;
            // With one pool of two teams, the loop below adds pool A with the two series teams in
            // order, both under CPU control.
            TournamentTeams = 2;
            int teams = TournamentTeams / TournamentPools;
            ClearTeam();

            int teamIndex = 0;
            for (int j = 0; j < TournamentPools; j++)
            {
                string poolLetter = ((char)('A' + j)) + "";
                for (int i = 0; i < teams; i++)
                {
                    AddTeam(poolLetter, seriesTeams[teamIndex], TeamManager.Control.CPU);
                    teamIndex++;
                }
            }
            RemoveState();

            // daily matches
            string pool = "A";
            // All series games go into pool A, and the old fixture map is cleared first.
            fixture.Clear();
            fixture.Add(pool, new List<TournamentFixture>());

            //create fixtures for entire series
            for (int i = Math.Max(0, ftpIndex); i < careerFTPTeams.Count; i++)
            {
                // Games are added from ftpIndex onward while their mode matches the first game's
                // mode, so the fixture list holds one whole series.
                if (careerFTPMode[i] != careerFTPMode[ftpIndex])
                {
                    break;
                }
                // home ground
                List<string> foundgrounds = new List<string>();
                foreach (string t in TeamManager.Instance.TeamList.Keys)
                {
                    // Venues come from the first-listed team of each game, looked up by that
                    // team's Animation in capitals. A null result falls back to the venues listed
                    // for "RSA".
                    if (t == careerFTPTeams[i].Split(',')[0])
                    {
                        foundgrounds = PitchDescriptionManager.Instance.GetVenuesByTeam(TeamManager.Instance.TeamList[t].Animation.ToUpper());
                        break;
                    }
                }
                if (foundgrounds == null)
                {
                    foundgrounds = PitchDescriptionManager.Instance.GetVenuesByTeam("RSA");
                }

                // The venue cycles through the list by absolute table index. For example, with
                // three grounds, games 6, 7 and 8 use grounds 0, 1 and 2.
                string venue = foundgrounds[i % foundgrounds.Count];
                TournamentFixture seriesFixture = new TournamentFixture(pool, careerFTPTeams[i].Split(',')[0], careerFTPTeams[i].Split(',')[1], venue, this);

                fixture[pool].Add(seriesFixture);
            }

            // generate match number
            TournamentGameNumber.Clear();
            // Game numbering for pool A starts at 0, and the tournament view state is pushed last,
            // once the fixtures are in place.
            TournamentGameNumber.Add(pool, 0);

            AddState(new GameStateTournamentView(), false);
        }
        #endregion
    }
}
