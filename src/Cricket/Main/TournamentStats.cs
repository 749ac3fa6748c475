using System;

namespace Cricket.Main
{
    /// <summary>
    /// Accumulated tournament figures for one player, batting, bowling and fielding.
    /// </summary>
    [Serializable]
    public class TournamentStats
    {
        /// <summary>
        /// number of innings played by player
        /// </summary>
        public int innings;
        /// <summary>
        /// number of runs player has made
        /// </summary>
        public int runs;
        /// <summary>
        /// number of balls player has faced
        /// </summary>
        public int ballsFaced;
        /// <summary>
        /// whether the highest score is not out
        /// </summary>
        public bool highestNotOut;
        /// <summary>
        /// player's highest score
        /// </summary>
        public int highestScore;
        /// <summary>
        /// number of fours played
        /// </summary>
        public int fours;
        /// <summary>
        /// number of sixes played
        /// </summary>
        public int sixes;
        /// <summary>
        /// number of fifties scored by player
        /// </summary>
        public int fifties;
        /// <summary>
        /// number of hundreds scored by player
        /// </summary>
        public int hundreds;
        /// <summary>
        /// number of times player has played without being out.
        /// </summary>
        public int notOuts;
        /// <summary>
        /// number of wickets player's ball took
        /// </summary>
        public int wickets;
        /// <summary>
        /// number of balls player has bowled
        /// </summary>
        public int balls;
        /// <summary>
        /// number of runs opponent made playing player's ball.
        /// </summary>
        public int runsConceded;
        /// <summary>
        /// the number of four wkt-haul by player
        /// </summary>
        public int fourWickets;
        /// <summary>
        /// the number of five wkt-haul by player
        /// </summary>
        public int fiveWickets;
        /// <summary>
        /// the number of ten wkt-haul by player
        /// </summary>
        public int tenWickets;
        /// <summary>
        /// the most number of wickets taken by player in an innings
        /// </summary>
        public int mostWickets;
        /// <summary>
        /// the most number of runs made by player in a match
        /// </summary>
        public int mostRuns;
        /// <summary>
        /// the number of catches player has held
        /// </summary>
        public int catches;
        /// <summary>
        /// the number of stumpings player has effected
        /// </summary>
        public int stumpings;
        /// <summary>
        /// the number of runouts player has achieved
        /// </summary>
        public int runouts;
    }
}
