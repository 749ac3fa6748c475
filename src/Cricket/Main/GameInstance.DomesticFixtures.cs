/*
 * Moves a career from one domestic series or stage to the next. GenerateNextDomesticSeries settles
 * the season that is ending. It handles a national-side drop, hands out the yearly awards when the
 * next series is T20, opens new career-history entries, stores rating baselines and zeroes season
 * stats. It then sets up a one-pool tournament, moves the calendar forward, applies injuries for
 * the break, draws the domestic teams at random and builds a round-robin schedule with
 * GenerateFixtures. GenerateDomesticFixtures and NextDomesticStage instead build fixtures from a
 * league's stage data. Every fixture builder replaces the shared fixture and gameNumber
 * dictionaries, so only the latest schedule is kept.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Resources.Maths;


namespace Cricket.Main
{
    /// <summary>
    /// Contains all the information required to simulate a Game.
    /// </summary>
    public partial class GameInstance
    {
        /// <summary>
        /// The order of steps matters here. The awards read the career entries and the start
        /// ratings of the year that is ending, so they run before new entries are appended and
        /// before the start values are overwritten. The calendar only moves after that, so every
        /// award and every new entry carries the year that is ending.
        /// </summary>
        public void GenerateNextDomesticSeries(GameMode mode)
        {
            // When the career player is in the national set-up but was not selected, a toast is
            // shown and the player is taken off the national team's roster. The tournament and
            // national flags on Parent are cleared and Parent is rolled back from its backup
            // before the domestic series is built.
            if( toNational )
            {
                PlayerDescription pd = PlayerDescriptionManager.Instance.List[FindCareerPlayer()];

                if( !pd.WasSelected )
                {
                    Game.AddToast("Sorry, bub we have to drop you. Go back to domestic cricket, find your form and you might get another shot.", null, null, "texture://./textures/coach_worried.png");

                    // The Contains check means nothing is removed when the player is not on that
                    // roster.
                    if( TeamManager.Instance.TeamList[pd.Nationality].Players.Contains(Parent.FindCareerPlayer()) )
                        TeamManager.Instance.TeamList[pd.Nationality].Players.Remove(Parent.FindCareerPlayer());

                    Parent.IsTournamentDone = false;
                    Parent.toNational = false;

                    Parent.backup.Restore(Parent);
                }
            }

            SimulateUntilNextFormat = false;
            SimulateUntilGame = false;

            // Each player's Reclassified flag is cleared at the start of every series.
            foreach( string s in PlayerDescriptionManager.Instance.List.Keys )
                PlayerDescriptionManager.Instance.List[s].Reclassified = false;

            // Awards are only decided when the new series is T20, and they use calendarYear before
            // it is moved forward further down.
            if( mode == GameMode.T20 )
            {
              // Analyse the career Improvements and awards
              List<string> ceremonyAchievements = new List<string>();
              string name = FindCareerPlayer();

              // The empty winner and the -1 score mean "no winner yet". The first eligible player
              // with a gain above -1 takes the lead, so a gain of 0 can still win.
              string awardWinner = "";
              float awardImprovement = -1;

              foreach( string p in PlayerDescriptionManager.Instance.List.Keys )
              {
                PlayerDescription pd = PlayerDescriptionManager.Instance.List[p];
                // Players with no stored baseline (startBatting of 0 or less) are skipped. The
                // gain is timing minus the baseline saved at the last series start. Because the
                // test is strictly greater, a tie keeps the player who came first in key order.
                // For example, gains of 3 and 3 leave the first player as the winner.
                if( pd.startBatting > 0 && pd.timing - pd.startBatting > awardImprovement )
                {
                  awardImprovement = pd.timing - pd.startBatting;
                  awardWinner = p;
                }
              }

              // No award is given when no eligible player reached a gain above -1. That happens
              // when nobody has a baseline or every gain is -1 or lower.
              if( awardImprovement > -1 )
              {
                PlayerDescription pd = PlayerDescriptionManager.Instance.List[awardWinner];
                // Awards are stored as the year, a colon and the title.
                pd.awards.Add(calendarYear.ToString() + ":Most Improved Batsman");

                if( awardWinner == name )
                {
                    // The award just added is the last element, so that text goes into the career
                    // player's ceremony list.
                    ceremonyAchievements.Add(pd.awards[pd.awards.Count - 1]);
                    CricketHeroesAndroid.MainActivity.Instance.GameSparkAchievement("event_batting_progress", "Most improved batsman " + calendarYear.ToString(), 5);
                }
              }

              // The leader is reset so the bowling award starts from scratch.
              awardWinner = "";
              awardImprovement = -1;

              foreach( string p in PlayerDescriptionManager.Instance.List.Keys )
              {
                PlayerDescription pd = PlayerDescriptionManager.Instance.List[p];
                // Works like the batting award, but measures skill against the startBowling
                // baseline.
                if( pd.startBowling > 0 && pd.skill - pd.startBowling > awardImprovement )
                {
                  awardImprovement = pd.skill - pd.startBowling;
                  awardWinner = p;
                }
              }

              if( awardImprovement > -1 )
              {
                PlayerDescription pd = PlayerDescriptionManager.Instance.List[awardWinner];
                pd.awards.Add(calendarYear.ToString() + ":Most Improved Bowler");

                if( awardWinner == name )
                {
                    ceremonyAchievements.Add(pd.awards[pd.awards.Count - 1]);
                    CricketHeroesAndroid.MainActivity.Instance.GameSparkAchievement("event_bowling_progress", "Most improved bowler " + calendarYear.ToString(), 5);
                }
              }

              awardWinner = "";
              awardImprovement = -1;

              foreach( string p in PlayerDescriptionManager.Instance.List.Keys )
              {
                PlayerDescription pd = PlayerDescriptionManager.Instance.List[p];
                // The fielding award compares accuracy with startFielding. Unlike the other two,
                // it reports no GameSpark event.
                if( pd.startFielding > 0 && pd.accuracy - pd.startFielding > awardImprovement )
                {
                  awardImprovement = pd.accuracy - pd.startFielding;
                  awardWinner = p;
                }
              }

              if( awardImprovement > -1 )
              {
                PlayerDescription pd = PlayerDescriptionManager.Instance.List[awardWinner];
                pd.awards.Add(calendarYear.ToString() + ":Most Improved Fielder");

                if( awardWinner == name )
                {
                    ceremonyAchievements.Add(pd.awards[pd.awards.Count - 1]);
                }
              }

              // These are the three formats that get a best-batsman and a best-bowler award. The
              // modes map supplies the label used in each award title.
              List<GameMode> tournaments = new List<GameMode>();
              tournaments.Add(GameMode.T20);
              tournaments.Add(GameMode.Pro45);
              tournaments.Add(GameMode.Test);

              Dictionary<GameMode, string> modes = new Dictionary<GameMode, string>();
              modes.Add(GameMode.T20, "T20");
              modes.Add(GameMode.Pro45, "Pro45");
              modes.Add(GameMode.Test, "Test");

              // Best batsmen
              foreach( GameMode game in tournaments )
              {
                awardWinner = "";
                awardImprovement = -1;
                // best holds the leader's innings count for the tie-break. It starts at
                // int.MaxValue, so the first entry with equal runs always wins the comparison.
                int best = int.MaxValue;

                foreach( string p in PlayerDescriptionManager.Instance.List.Keys )
                {
                  PlayerDescription pd = PlayerDescriptionManager.Instance.List[p];
                  // A player whose history has no key for this format is skipped for it.
                  if( pd.careerHistory.ContainsKey(game) )
                  {
                    // Every entry stamped with the current year is checked, scanning from newest
                    // to oldest, so a player with several entries for the year can lead with any
                    // of them.
                    for( int i = pd.careerHistory[game].Count - 1; i >= 0; i-- )
                      if( pd.careerHistory[game][i].year == calendarYear )
                      {
                        // The highest run total wins. On equal runs, the entry with fewer
                        // innings replaces the earlier leader.
                        if( pd.careerHistory[game][i].runs > awardImprovement || (pd.careerHistory[game][i].runs == awardImprovement && pd.careerHistory[game][i].innings < best) )
                        {
                          awardImprovement = pd.careerHistory[game][i].runs;
                          best = pd.careerHistory[game][i].innings;
                          awardWinner = p;
                        }
                      }
                  }
                }

                // Any entry for the year has runs of 0 or more, which beats -1. So an award is
                // given whenever at least one entry for this format and year exists.
                if( awardImprovement > -1 )
                {
                  PlayerDescription pd = PlayerDescriptionManager.Instance.List[awardWinner];
                  pd.awards.Add(calendarYear.ToString() + ":Best Batsman - " + modes[game]);

                  if( awardWinner == name )
                  {
                        ceremonyAchievements.Add(pd.awards[pd.awards.Count - 1]);
                        CricketHeroesAndroid.MainActivity.Instance.GameSparkAchievement("event_batting_star", "Best batsman " + modes[game] + " " + calendarYear.ToString(), 5);
                  }
                }
              }

              // Best bowlers
              foreach( GameMode game in tournaments )
              {
                awardWinner = "";
                awardImprovement = -1;
                // For bowlers, the tie-break value is balls bowled. The player with fewer balls on
                // the same wicket count takes the lead.
                int best = int.MaxValue;

                foreach( string p in PlayerDescriptionManager.Instance.List.Keys )
                {
                  PlayerDescription pd = PlayerDescriptionManager.Instance.List[p];
                  if( pd.careerHistory.ContainsKey(game) )
                  {
                    for( int i = pd.careerHistory[game].Count - 1; i >= 0; i-- )
                      if( pd.careerHistory[game][i].year == calendarYear )
                      {
                        // This follows the same rule as batting: most wickets wins, and on an
                        // equal total the entry with fewer balls replaces the current leader.
                        if( pd.careerHistory[game][i].wickets > awardImprovement || (pd.careerHistory[game][i].wickets == awardImprovement && pd.careerHistory[game][i].balls < best) )
                        {
                          awardImprovement = pd.careerHistory[game][i].wickets;
                          best = pd.careerHistory[game][i].balls;
                          awardWinner = p;
                        }
                      }
                  }
                }

                // As with batting, an award is given whenever some entry for the year exists, even
                // if its wicket count is zero.
                if( awardImprovement > -1 )
                {
                  PlayerDescription pd = PlayerDescriptionManager.Instance.List[awardWinner];
                  pd.awards.Add(calendarYear.ToString() + ":Best Bowler - " + modes[game]);

                  if( awardWinner == name )
                  {
                        ceremonyAchievements.Add(pd.awards[pd.awards.Count - 1]);
                        CricketHeroesAndroid.MainActivity.Instance.GameSparkAchievement("event_bowling_star", "Best bowler " + modes[game] + " " + calendarYear.ToString(), 5);
                  }
                }
              }
            }

            // Each player gets one new CareerDescription per format (T20, OneDay, Test), stamped
            // with the current year. The statistics of the coming series go into these entries.
            foreach( string name in PlayerDescriptionManager.Instance.List.Keys )
            {
              PlayerDescription pd = PlayerDescriptionManager.Instance.List[name];

              // History lists are created on demand, so a player seen for the first time gets
              // three new lists.
              if( !pd.careerHistory.ContainsKey(GameMode.T20) )    pd.careerHistory.Add(GameMode.T20, new List<CareerDescription>());
              if( !pd.careerHistory.ContainsKey(GameMode.OneDay) ) pd.careerHistory.Add(GameMode.OneDay, new List<CareerDescription>());
              if( !pd.careerHistory.ContainsKey(GameMode.Test) )   pd.careerHistory.Add(GameMode.Test, new List<CareerDescription>());

              pd.careerHistory[GameMode.T20].Add(new CareerDescription());
              pd.careerHistory[GameMode.OneDay].Add(new CareerDescription());
              pd.careerHistory[GameMode.Test].Add(new CareerDescription());

              // The year is written onto the entry just appended, which is always the last one in
              // each list.
              pd.careerHistory[GameMode.T20][pd.careerHistory[GameMode.T20].Count - 1].year = calendarYear;
              pd.careerHistory[GameMode.OneDay][pd.careerHistory[GameMode.OneDay].Count - 1].year = calendarYear;
              pd.careerHistory[GameMode.Test][pd.careerHistory[GameMode.Test].Count - 1].year = calendarYear;
            }

            // The current ratings are stored as baselines. The next award pass measures
            // improvement from these values.
            foreach( string name in PlayerDescriptionManager.Instance.List.Keys )
            {
              PlayerDescription pd = PlayerDescriptionManager.Instance.List[name];
              pd.startBatting = pd.Timing;
              pd.startBowling = pd.Skill;
              pd.startFielding = pd.Accuracy;
            }

            // Every season counter is reset, so the new series starts from zero.
            foreach( string name in PlayerDescriptionManager.Instance.List.Keys )
            {
              PlayerDescription pd = PlayerDescriptionManager.Instance.List[name];

              pd.Innings = 0;
              pd.Runs = 0;
              pd.BallsFaced = 0;
              pd.HighestNotOut = false;
              pd.HighestScore = 0;
              pd.Fours = 0;
              pd.Sixes = 0;
              pd.Fifties = 0;
              pd.Hundreds = 0;
              pd.NotOuts = 0;

              pd.Wickets = 0;
              pd.Balls = 0;
              pd.RunsConceded = 0;
              pd.FourWicketHauls = 0;
              pd.FiveWicketHauls = 0;
              pd.TenWicketHauls = 0;
              pd.MostWickets = 0;
              pd.MostRuns = 0;

              pd.Catches = 0;
              pd.Stumpings = 0;
              pd.Runouts = 0;
            }

            // The game is switched to a local, non-networked career tournament that is not a
            // series, a practice or a challenge.
            IsHosting = false;
            IsNetworked = false;
            IsCareer = true;
            IsPracticing = PracticeMode.None;
            IsTournament = true;
            IsSeries = false;
            IsChallenge = false;

            Mode = mode;

            // The title is the mode's identifier, upper-cased, followed by " SERIES". GAME_MODE_ID
            // is indexed by the enum's integer value.
            TournamentName = GAME_MODE_ID[(int) mode].ToUpper() + " SERIES";

            TournamentPools = 1;
            // This starts as the count of every team in TeamManager. It is trimmed further down to
            // the number of teams actually drawn.
            TournamentTeams = TeamManager.Instance.TeamList.Count;

            // Each pairing is played twice, except in Test mode, where it is played once.
            SeriesGames = mode != GameMode.Test ? 2 : 1;

            KnockoutStage = 1;
            BestOf = 1;

            // oldDate keeps the current date so the total break length can be measured after the
            // calendar moves.
            DateTime oldDate = new DateTime(calendarYear, calendarMonth, calendarDay);

            // AddMonths keeps the day where it can and clamps it where the month is shorter. For
            // example, the 31st moves to the last day of a 30-day month.
            DateTime nextMonth = new DateTime(calendarYear, calendarMonth, calendarDay);
            nextMonth = nextMonth.AddMonths(1);


            calendarYear = nextMonth.Year;
            calendarMonth = nextMonth.Month;
            // The break always restarts counting from the first day of the following month.
            calendarDay = 1;

            DateTime resumeDate = new DateTime(calendarYear, calendarMonth, calendarDay);

            // Steps forward one day at a time to the first Wednesday on or after the 1st.
            for( ; resumeDate.DayOfWeek != DayOfWeek.Wednesday; resumeDate = resumeDate.AddDays(1) );

            // Adds two more weeks. For example, if the 1st is a Monday, the loop stops on the 3rd
            // and play resumes on the 17th.
            resumeDate = resumeDate.AddDays(14);

            calendarDay = resumeDate.Day;
            calendarMonth = resumeDate.Month;
            calendarYear = resumeDate.Year;

            DateTime newDate = new DateTime(calendarYear, calendarMonth, calendarDay);
            // The cast drops any fractional part of the difference to give whole days of break.
            int days = (int)newDate.Subtract(oldDate).TotalDays;

            foreach( string p in PlayerDescriptionManager.Instance.List.Keys )
            {
              // Each player recovers from injury for the break measured in weeks. For example, 45
              // days gives 45 / 7f, about 6.43 weeks.
              PlayerDescriptionManager.Instance.List[p].ApplyInjury(mode, days / 7f, this);
            }

            List<string> domesticTeams = new List<string>();

            // Only domestic teams are eligible, and only if their key contains no underscore.
            foreach( string t in TeamManager.Instance.TeamList.Keys )
              if( TeamManager.Instance.TeamList[t].Type == Team.TeamType.Domestic && t.IndexOf("_") == -1 )
                domesticTeams.Add(t);

            MersenneTwister rand = Cricket.Resources.Maths.Random.Rand;
            List<string> TeamsToPick = new List<string>();

            // Teams are drawn without replacement, with an index from rand.Next() modulo the
            // number left. TournamentTeams starts at the full team count, which is at least the
            // number of domestic teams. So the loop ends only when the pool is empty, and all
            // eligible teams are drawn in a random order.
            while( TeamsToPick.Count != TournamentTeams && domesticTeams.Count > 0 )
            {
              TeamsToPick.Add(domesticTeams[rand.Next() % domesticTeams.Count]);
              domesticTeams.Remove(TeamsToPick[TeamsToPick.Count - 1]);
            }

            int current = 0;
            // The team count is set to how many teams were actually drawn. With one pool,
            // teamsInPool equals that count.
            TournamentTeams = TeamsToPick.Count;
            int teamsInPool = TournamentTeams / TournamentPools;
            // The previous tournament's teams are cleared before the new ones are added.
            ClearTeam();

            for( int i = 0; i < TournamentPools; i++ )
            {
              // Pools are named by letter from 'A'. With TournamentPools set to 1, every team goes
              // into pool "A".
              string name = ((char) ('A' + i)).ToString() ?? "";

              for( int j = 0; j < teamsInPool; j++ )
              {
                AddTeam(name, TeamsToPick[current], TeamManager.Control.CPU);
                current++;
              }
            }


            // The current state is removed and the fixtures are built before the tournament view
            // is pushed, so the view opens on the new schedule.
            RemoveState();
            GenerateFixtures(SeriesGames);

            AddState(new GameStateTournamentView(), false);
        }

        /// <summary>
        /// Returns true when no pool's game counter has moved past zero, including when there are
        /// no pools at all.
        /// </summary>
        public bool IsFirstGameOfSeries()
        {
          foreach( string s in gameNumber.Keys )
            if( gameNumber[s] > 0 )
              return false;

          return true;
        }

        public List<float> WaitTimes { get; set; } = new List<float>();
        /// <summary>
        /// Builds a round-robin schedule for each pool in teams, using the circle method. Slot n-1
        /// stays fixed while the other slots rotate. An odd team count gets an extra dummy slot as
        /// a bye, and any pairing with that slot is skipped. The counters in gameNumber start at 0.
        /// </summary>
        public void GenerateFixtures(int games)
        {
            fixture = new Dictionary<string, List<TournamentFixture>>();
            gameNumber = new Dictionary<string, int>();

            foreach (string p in teams.Keys)
            {
                gameNumber.Add(p, 0);
                fixture.Add(p, new List<TournamentFixture>());
                int numPlayers = teams[p].Count;
                List<string> playerNames = new List<string>();
                bool oddFlag = false;

                if (numPlayers % 2 == 1)
                {
                    oddFlag = true;
                    numPlayers++;
                }

                // With n slots there are n-1 rounds of n/2 pairs. For example, 5 teams become 6
                // slots, which gives 5 rounds of 3 pairs.
                int numRounds = numPlayers - 1;
                int pairsPerRound = numPlayers / 2;
                string[][] rounds = new string[numRounds][];

                for (int i = 0; i < numRounds; i++)
                    rounds[i] = new string[pairsPerRound];

                for (int round = 0; round < numRounds; round++)
                {
                    for (int pair = 0; pair < pairsPerRound; pair++)
                    {
                        //Calculate which teams play each other...
                        int p1 = (round + pair) % (numPlayers - 1);
                        // Works through n = 4: round 0 gives "0:3" and "1:2", round 1 gives "1:3"
                        // and "2:0", and round 2 gives "2:3" and "0:1". Every slot meets every
                        // other slot exactly once.
                        int p2 = ((numPlayers - 1 - pair) + round) % (numPlayers - 1);
                        if (pair == 0)
                        {
                            // The first pair of every round always uses the fixed last slot.
                            p2 = numPlayers - 1;
                        }
                        rounds[round][pair] = (p1) + ":" + (p2);
                    }
                }

                // The rows allocated with length games are replaced just below by references to
                // rows of rounds, so only their count matters.
                string[][] roundsNew = new string[numRounds][];

                for (int i = 0; i < numRounds; i++)
                    roundsNew[i] = new string[games];

                // The rounds are interleaved: even positions take rounds from the front, and odd
                // positions take rounds from n/2 onward. For n = 6 the order becomes 0, 3, 1, 4,
                // 2.
                int t = 0;
                int t2 = numPlayers / 2;

                for (int i = 0; i < rounds.Length; i++)
                {
                    if (i % 2 == 0)
                        roundsNew[i] = rounds[t++];
                    else
                        roundsNew[i] = rounds[t2++];
                }

                rounds = roundsNew;

                // The fixed slot's pairing is reversed on every odd position, so that slot
                // alternates between being listed first and being listed second.
                for (int i = 0; i < rounds.Length; i++)
                {
                    if (i % 2 == 1)
                    {
                        string[] p11 = rounds[i][0].Split(':');
                        rounds[i][0] = p11[1] + ":" + p11[0];
                    }
                }

                // This repeats the whole cycle SeriesGames times when IsSeries is set, and
                // otherwise games times. GenerateNextDomesticSeries clears IsSeries, so its
                // argument decides the count.
                for (int pass = 0; pass < (IsSeries ? SeriesGames : games); pass++)
                {
                    for (int i = 0; i < numRounds; i++)
                    {
                        for (int j = 0; j < pairsPerRound; j++)
                        {
                            string[] pairSlots = rounds[i][j].Split(':');
                            int player1 = int.Parse(pairSlots[0]);
                            int player2 = int.Parse(pairSlots[1]);

                            // Skips any pairing that involves the dummy bye slot. That slot exists
                            // only when the team count is odd.
                            if (oddFlag == true && (player1 == numPlayers - 1 || player2 == numPlayers - 1))
                            {
                            }
                            else
                            {
                                // Slot indices become team names through GetTeamName for this
                                // pool. The number passed in is built from the round, pair and
                                // pass indices.
                                TournamentFixture f = new TournamentFixture(p, GetTeamName(p, player1), GetTeamName(p, player2), i * pairsPerRound + j + pass, this);
                                fixture[p].Add(f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes the same circle-method pairing table for each of pools equal groups, using
        /// integer division. For example, 10 teams in 3 pools gives 3 teams per pool. It walks that
        /// table games times, returns nothing and assigns no field.
        /// </summary>
        public static void GenerateFixtures(int games, int teams, int pools)
        {
            for (int p = 0; p < pools; p++)
            {
                int numPlayers = teams / pools;
                int startTeamIndex = numPlayers * p;
                List<string> playerNames = new List<string>();
                bool oddFlag = false;

                if (numPlayers % 2 == 1)
                {
                    oddFlag = true;
                    numPlayers++;
                }

                int numRounds = numPlayers - 1;
                int pairsPerRound = numPlayers / 2;
                string[][] rounds = new string[numRounds][];

                for (int i = 0; i < numRounds; i++)
                    rounds[i] = new string[pairsPerRound];

                for (int round = 0; round < numRounds; round++)
                {
                    for (int pair = 0; pair < pairsPerRound; pair++)
                    {
                        //Calculate which teams play each other...
                        int p1 = (round + pair) % (numPlayers - 1);
                        int p2 = ((numPlayers - 1 - pair) + round) % (numPlayers - 1);
                        if (pair == 0)
                        {
                            p2 = numPlayers - 1;
                        }
                        rounds[round][pair] = (p1) + ":" + (p2);
                    }
                }

                string[][] roundsNew = new string[numRounds][];

                for (int i = 0; i < numRounds; i++)
                    roundsNew[i] = new string[games];

                int t = 0;
                int t2 = numPlayers / 2;

                for (int i = 0; i < rounds.Length; i++)
                {
                    if (i % 2 == 0)
                        roundsNew[i] = rounds[t++];
                    else
                        roundsNew[i] = rounds[t2++];
                }

                rounds = roundsNew;

                for (int i = 0; i < rounds.Length; i++)
                {
                    if (i % 2 == 1)
                    {
                        string[] p11 = rounds[i][0].Split(':');
                        rounds[i][0] = p11[1] + ":" + p11[0];
                    }
                }

                for (int games2 = 0; games2 < games; games2++)
                {
                    for (int i = 0; i < numRounds; i++)
                    {
                        for (int j = 0; j < pairsPerRound; j++)
                        {
                            string[] p12 = rounds[i][j].Split(':');
                            int player1 = int.Parse(p12[0]);
                            int player2 = int.Parse(p12[1]);

                            if (oddFlag == true && (player1 != numPlayers - 1))
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the first stage of the league domesticLeague from its listed games. It first
        /// gives a home ground to every team that has none, then schedules each pool with
        /// alternating hosts.
        /// </summary>
        public void GenerateDomesticFixtures()
        {
          fixture = new Dictionary<string, List<TournamentFixture>>();
          gameNumber = new Dictionary<string, int>();

          Domestic d = DomesticManager.Instance.DomesticList[domesticLeague];
          // The league always starts from the first entry of StageSequence. The DomesticStage
          // setter records it for NextDomesticStage.
          string stage = d.StageSequence[0];
          DomesticStage = stage;

          List<string> grounds = new List<string>();

          // Grounds qualify when their Location matches the league's location, compared in lower
          // case.
          foreach( string s in PitchDescriptionManager.Instance.PitchList.Keys )
            if( PitchDescriptionManager.Instance.PitchList[s].Location.ToLower() == d.Location.ToLower() )
              grounds.Add(s);

          MersenneTwister rand = Cricket.Resources.Maths.Random.Rand;

          foreach( string t in d.Teams )
          {
            // A team without a home ground gets a random ground from those left. Removing that
            // ground means no two such teams share one. There must be at least as many matching
            // grounds as teams lacking one, or the modulo by zero throws.
            if( String.IsNullOrEmpty(TeamManager.Instance.TeamList[t].HomeGround) )
            {
              int r = rand.Next() % grounds.Count;
              TeamManager.Instance.TeamList[t].HomeGround = grounds[r];
              grounds.RemoveAt(r);
            }
          }


          foreach( string pool in d.Games[stage].Keys )
          {
            gameNumber.Add(pool, 0);
            fixture.Add(pool, new List<TournamentFixture>());

            Dictionary<string, bool> switchHome = new Dictionary<string, bool>();

            // Both teams of every listed game are added to the pool. Each team gets a host flag
            // that starts as false.
            for( int i = 0; i < d.Games[stage][pool].Count; i++ )
            {
              AddTeam(pool, d.Games[stage][pool][i][0], TeamManager.Control.CPU);
              AddTeam(pool, d.Games[stage][pool][i][1], TeamManager.Control.CPU);

              if( !switchHome.ContainsKey(d.Games[stage][pool][i][0]) )
                switchHome.Add(d.Games[stage][pool][i][0], false);

              if( !switchHome.ContainsKey(d.Games[stage][pool][i][1]) )
                switchHome.Add(d.Games[stage][pool][i][1], false);
            }

            for( int i = 0; i < d.Games[stage][pool].Count; i++ )
            {
              string p1 = d.Games[stage][pool][i][0];
              string p2 = d.Games[stage][pool][i][1];

              string ground = "";

              // Hosting alternates per team. Since every flag starts false, the first game is
              // played at p2's ground and p2's flag turns true. For example, A v B is at B's
              // ground. If B is then listed first in B v C, that game is also at B's ground and
              // B's flag turns false again.
              if( switchHome[p1] )
              {
                ground = TeamManager.Instance.TeamList[p1].HomeGround;
                switchHome[p1] = !switchHome[p1];
              }
              else
              {
                ground = TeamManager.Instance.TeamList[p2].HomeGround;
                switchHome[p2] = !switchHome[p2];
              }

              TournamentFixture f = new TournamentFixture(pool, p1, p2, ground, this);
              fixture[pool].Add(f);

              if( VERBOSE ) NOPLn("ADDED " + p1 + " vs " + p2 + " TO POOL: [" + pool + "]");
            }

            if( VERBOSE ) NOPLn("GAMES IN POOL = " + fixture[pool].Count.ToString());
          }
        }

        /// <summary>
        /// Moves the league to the stage after domesticStage. It ranks the pools that feed into
        /// that stage, fills in the qualifier placeholders, builds fixtures, carries the teams over
        /// and drops pools that are not in the new stage. When no stage follows, it only marks the
        /// tournament as done, although the fixture and gameNumber dictionaries have already been
        /// emptied.
        /// </summary>
        public void NextDomesticStage()
        {
          fixture = new Dictionary<string, List<TournamentFixture>>();
          gameNumber = new Dictionary<string, int>();

          Domestic d = DomesticManager.Instance.DomesticList[domesticLeague];

          string stage = domesticStage;

          // The loop stops one short of the end, so the last stage never finds a successor.
          for( int i = 0; i < d.StageSequence.Count - 1; i++ )
          {
            if( d.StageSequence[i].CompareTo(stage) == 0 )
            {
              stage = d.StageSequence[i + 1];
              break;
            }
          }

          // The stage is unchanged when the current stage is the last one or is not in
          // StageSequence.
          if( stage == domesticStage ) // Finished
          {
            IsTournamentDone = true;
            return;
          }

          string oldStage = domesticStage;

          domesticStage = stage;
          pools = d.Games[stage].Keys.Count;
          List<string> TeamsToRemove = new List<string>();

          foreach( string pool in d.Games[stage].Keys )
          {
            TeamsToRemove.Add(pool);

            gameNumber.Add(pool, 0);
            fixture.Add(pool, new List<TournamentFixture>());

            List<string> sTeams = new List<string>();
            Dictionary<string, bool> switchHome = new Dictionary<string, bool>();

            // Each StageTop entry maps a source pool key to the number of teams it sends into this
            // stage.
            for( int j = 0; j < d.StageTop[stage].Count; j++ )
            {
              foreach( string poolIndex in d.StageTop[stage][j].Keys )
              {
                List<string> sIndex = new List<string>();

                foreach( string index in TeamList[poolIndex].Keys )
                  sIndex.Add(index);

                List<int> pos = new List<int>();
                for( int m = 0; m < sIndex.Count; m++ ) pos.Add(m);

                // pos is sorted by swapping so that it lists teams from most to fewest Points.
                // Ties are broken by higher net run rate, except in Test mode. For example, points
                // 4, 6, 2 end up in the order 6, 4, 2.
                for( int t1 = 0; t1 < sIndex.Count; t1++ )
                  for( int t2 = t1 + 1; t2 < sIndex.Count; t2++ )
                    if( TeamList[poolIndex][sIndex[pos[t2]]].Points > TeamList[poolIndex][sIndex[pos[t1]]].Points )
                    {
                      int temp = pos[t1];
                      pos[t1] = pos[t2];
                      pos[t2] = temp;
                    }
                    else if( mode != GameMode.Test && TeamList[poolIndex][sIndex[pos[t2]]].Points == TeamList[poolIndex][sIndex[pos[t1]]].Points && TeamList[poolIndex][sIndex[pos[t2]]].CalculateNRR(MaximumOvers) > TeamList[poolIndex][sIndex[pos[t1]]].CalculateNRR(MaximumOvers) )
                    {
                      int temp = pos[t1];
                      pos[t1] = pos[t2];
                      pos[t2] = temp;
                    }

                // The top teams are appended to sTeams, which collects this pool's qualifiers in
                // order, and each one gets a host flag set to false.
                for( int k = 0; k < d.StageTop[stage][j][poolIndex]; k++ )
                {
                  sTeams.Add(sIndex[pos[k]]);
                  switchHome.Add(sIndex[pos[k]], false);
                }

                for( int i = 0; i < d.Games[stage][pool].Count; i++ )
                {
                  // A placeholder's first character names its source pool, and the rest is an
                  // index into sTeams. For example, "A1" becomes sTeams[1]. Games are rewritten in
                  // the shared league data, so the placeholders are gone after this call.
                  if( d.Games[stage][pool][i][0][0].ToString() == poolIndex )
                  {
                    int qualifierIndex = int.Parse(d.Games[stage][pool][i][0].Substring(1));
                    d.Games[stage][pool][i][0] = sTeams[qualifierIndex];
                  }

                  if( d.Games[stage][pool][i][1][0].ToString() == poolIndex )
                  {
                    int qualifierIndex = int.Parse(d.Games[stage][pool][i][1].Substring(1));
                    d.Games[stage][pool][i][1] = sTeams[qualifierIndex];
                  }
                }
              }
            }

            // Create the fixture
            for( int i = 0; i < d.Games[stage][pool].Count; i++ )
            {
              // The two sides are read in reverse order, but the fixture is created as (p2, p1),
              // so it keeps the listed order.
              string p1 = d.Games[stage][pool][i][1];
              string p2 = d.Games[stage][pool][i][0];
              string ground = "TBA";

              // Hosting alternates the same way as in the first stage, but only teams with a host
              // flag can host. If neither side has a flag, the ground stays "TBA".
              if( switchHome.ContainsKey(p2) && switchHome[p2] )
              {
                ground = TeamManager.Instance.TeamList[p2].HomeGround;
                switchHome[p2] = !switchHome[p2];
              }
              else if( switchHome.ContainsKey(p1) )
              {
                ground = TeamManager.Instance.TeamList[p1].HomeGround;
                switchHome[p1] = !switchHome[p1];
              }

              TournamentFixture f = new TournamentFixture(pool, p2, p1, ground, this);
              fixture[pool].Add(f);

              // Taking a copy means the scan below runs over separate collections while AddTeam is
              // being called.
              SortedDictionary<string, SortedDictionary<string, TournamentTeam>> oldTeamList = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();

              foreach( string p in TeamList.Keys )
              {
                oldTeamList.Add(p, new SortedDictionary<string, TournamentTeam>());
                foreach( string t in TeamList[p].Keys )
                  oldTeamList[p].Add(t, TeamList[p][t]);
              }

              if( VERBOSE ) NOPLn("LOOKING FOR: " + p2 + " and " + p1);
              // Teams found in any existing pool are added to the new pool and keep their previous
              // Control.
              foreach( string poolKey in oldTeamList.Keys )
              {
                if( oldTeamList[poolKey].ContainsKey(p2) )
                {
                  AddTeam(pool, p2, oldTeamList[poolKey][p2].Control);
                  if( VERBOSE ) NOPLn("ADDED: " + p2);
                }

                if( oldTeamList[poolKey].ContainsKey(p1) )
                {
                  AddTeam(pool, p1, oldTeamList[poolKey][p1].Control);
                  if( VERBOSE ) NOPLn("ADDED: " + p1);
                }
              }
            }
          }

          // Pools that are not part of the new stage are collected first and removed afterwards,
          // because removing keys while enumerating TeamList.Keys would throw.
          List<string> toRemove = new List<string>();
          foreach( string p in TeamList.Keys )
          {
            if( !TeamsToRemove.Contains(p) )
              toRemove.Add(p);
          }

          foreach( string p in toRemove )
            TeamList.Remove(p);
        }
    }
}
