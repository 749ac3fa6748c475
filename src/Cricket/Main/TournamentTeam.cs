/*
 * Tracks one team's standing in a tournament: who controls it, its win, loss and draw counts,
 * stored point and bonus-point values, and the TournamentResult of each match it played. Played
 * and Points are computed from the counts, while _Points and BP are separate stored values.
 * CalculateNRR reads the per-team runs, overs and wickets in each result to sum a run-rate
 * difference per match.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
    [Serializable]
    public class TournamentTeam
    {
        protected String team;
        protected TeamManager.Control control;
        protected int wins, losses, draws;
        protected List<TournamentResult> result;
        protected float points;
        protected float bp;

        /// <summary>
        /// Makes a deep copy. Each result goes through TournamentResult.Copy, so later changes to
        /// the copy's results do not reach this team.
        /// </summary>
        public TournamentTeam Copy()
        {
            TournamentTeam tt = new TournamentTeam();

            tt.team = team;
            tt.control = control;
            tt.wins = wins;
            tt.losses = losses;
            tt.draws = draws;
            tt.points = points;
            tt.bp = bp;
            tt.result = new List<TournamentResult>();
            for (int i = 0; i < result.Count; i++)
            {
                tt.result.Add(result[i].Copy());
            }

            return tt;
        }

        public float BP { get => bp; set => bp = value; }
        public float _Points { get => points; set => points = value; }
        /// <summary>
        /// total number of played in the tournament
        /// </summary>
        public int Played
        {
            get
            {
                return wins + losses + draws;
            }
        }

        public int Points
        {
            get
            {
                // Four points per win, one per draw, none per loss; BP and _Points are not added.
                // For example, three wins and a draw give 13.
                return wins * 4 + draws * 1;
            }
        }

        public TournamentTeam()
        {
            result = new List<TournamentResult>();
        }

        public TournamentTeam(String t, TeamManager.Control c)
        {
            team = t;
            control = c;
            result = new List<TournamentResult>();
        }

        public TeamManager.Control Control { get => control; set => control = value; }
        public string Team { get => team;}
        public List<TournamentResult> Result { get => result; set => result = value; }
        public int Wins { get => wins; set => wins = value; }
        public int Losses { get => losses; set => losses = value; }
        public int Draws { get => draws; set => draws = value; }

        /// <summary>
        /// Sums, over the matches that were not abandoned, this team's runs per over minus the
        /// opponent's. A side with 10 wickets down is charged the full maxOvers. For example, with
        /// maxOvers 50, scoring 150 all out gives 3.0, and an opponent's 160 in 40 overs gives 4.0,
        /// so the match adds -1.0.
        /// </summary>
        public float CalculateNRR(int maxOvers)
        {
            float result = 0;

            foreach (TournamentResult r in this.result)
            {
                // Looks up the opponent from the result's runs keys. Both teams need entries in
                // Runs, Overs and Wickets for the lookups below.
                string other = r.GetOtherTeam(team);

                if (!r.Abandon)
                {
                    float ost = r.Runs[team] / (r.Wickets[team] == 10 ? maxOvers : r.Overs[team]);
                    float ofl = r.Runs[other] / (r.Wickets[other] == 10 ? maxOvers : r.Overs[other]);
                    result += ost - ofl;
                }
            }
            return result;
        }
    }
}
