/*
 * Describes one scheduled match between two named teams in a pool, with a venue, a start time and
 * a winner. Its constructors pick the start time and, in some forms, the venue. Every constructor
 * that takes teams draws the time from one shared static generator, so building fixtures in a
 * different order changes which fixture gets which time. When a GameInstance is passed, Test mode
 * pins the early time, and the venue comes from PitchDescriptionManager, either at random or by a
 * wrapped index. Copy gives a separate fixture with the same pool, teams, time, venue and winner.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Resources.Maths;

namespace Cricket.Main
{
    [Serializable]
    public class TournamentFixture
    {
        /// <summary>
        /// Captured once when the class is first used; every later draw in the constructors goes
        /// through this one instance.
        /// </summary>
        static Cricket.Resources.Maths.MersenneTwister rnd = Cricket.Resources.Maths.Random.Rand;

        protected String pool;
        protected String team1;
        protected String team2;
        protected String venue;
        public String result;
        protected String winner;

        /// <summary>
        /// day time 
        /// </summary>
        /// <value>day time</value>
        protected int time; // 930 and 1430

        public TournamentFixture Copy()
        {
            TournamentFixture cf = new TournamentFixture();

            cf.pool = pool;
            cf.team1 = team1;
            cf.team2 = team2;
            cf.time = time;
            cf.venue = venue;
            cf.winner = winner;

            return cf;
        }

        public TournamentFixture()
        {
        }

        /// <summary>
        /// Sets no venue, so Venue stays null until assigned through the property.
        /// </summary>
        public TournamentFixture(String p, String t1, String t2)
        {
            pool = p;
            team1 = t1;
            team2 = t2;

            // The parity of one draw picks between the two start times with roughly even odds.
            int hour = rnd.Next() % 2;
            if (hour == 0)
            {
                time = 930;
            }
            else
            {
                time = 1430;
            }
        }

        /// <summary>
        /// The venue is taken as given; only the time is chosen here.
        /// </summary>
        public TournamentFixture(String p, String t1, String t2, String v, GameInstance gi)
        {
            pool = p;
            team1 = t1;
            team2 = t2;
            venue = v;

            int hour = rnd.Next() % 2;
            if (hour == 0)
            {
                time = 930;
            }
            else
            {
                time = 1430;
            }

            // Test matches always start at the early time. The random draw above is still taken,
            // so the generator advances the same way in every mode.
            if (gi.Mode == GameInstance.GameMode.Test)
            {
                time = 930;
            }
        }

        /// <summary>
        /// Picks a random venue. Tournaments and series use the host location's venues; otherwise,
        /// or when that list is null or empty, every known venue is a candidate.
        /// </summary>
        public TournamentFixture(String p, String t1, String t2, GameInstance gi)
        {
            pool = p;
            team1 = t1;
            team2 = t2;

            int hour = rnd.Next() % 2;
            if (hour == 0)
            {
                time = 930;
            }
            else
            {
                time = 1430;
            }

            if (gi.Mode == GameInstance.GameMode.Test)
            {
                time = 930;
            }

            // select venue
            List<String> venues = null;
            if (gi.IsTournament || gi.IsSeries)
            {
                venues = PitchDescriptionManager.Instance.GetVenuesByTeam(gi.TournamentLocation);
            }

            if (venues == null || venues.Count == 0)
                venues = PitchDescriptionManager.Instance.GetAllVenues();

            // The index is a fresh draw wrapped into the candidate count, so repeated fixtures can
            // land on the same venue.
            int index = rnd.Next() % venues.Count;
            venue = venues[index];
        }

        /// <summary>
        /// Chooses the venue without randomness. vi is wrapped into the candidate list, so fixtures
        /// numbered in sequence cycle through the venues. For example, vi = 7 with three candidates
        /// picks index 1.
        /// </summary>
        public TournamentFixture(String p, String t1, String t2, int vi, GameInstance gi)
        {
            pool = p;
            team1 = t1;
            team2 = t2;

            int hour = rnd.Next() % 2;
            if (hour == 0)
            {
                time = 930;
            }
            else
            {
                time = 1430;
            }

            if (gi.Mode == GameInstance.GameMode.Test)
            {
                time = 930;
            }

            List<String> venues = null;
            if (gi.IsTournament || gi.IsSeries)
            {
                venues = new List<string>();

                // Beach and Hong Kong Sixes tournaments take every pitch of the matching surface
                // type instead of the host's venues. Their order follows the PitchList key
                // enumeration, which fixes what each vi maps to.
                if (gi.Mode == GameInstance.GameMode.Beach)
                {
                    Dictionary<String, PitchDescription> pdl = PitchDescriptionManager.Instance.PitchList;
                    foreach (String s in pdl.Keys)
                    {
                        if (pdl[s].Type == (int)PitchDescription.PitchType.Sand)
                        {
                            venues.Add(s);
                        }
                    }
                }
                else if (gi.Mode == GameInstance.GameMode.HongKongSixes)
                {
                    Dictionary<String, PitchDescription> pdl = PitchDescriptionManager.Instance.PitchList;
                    foreach (String s in pdl.Keys)
                    {
                        if (pdl[s].Type == (int)PitchDescription.PitchType.ArtificalTurf)
                        {
                            venues.Add(s);
                        }
                    }
                }
                else
                    venues = PitchDescriptionManager.Instance.GetVenuesByTeam(gi.TournamentLocation);
            }

            // If the surface filter finds nothing, or the host has no venues, every venue becomes
            // a candidate for the wrapped index.
            if (venues == null || venues.Count == 0)
                venues = PitchDescriptionManager.Instance.GetAllVenues();

            //mod venue index
            venue = venues[vi % venues.Count];
        }

        public string Winner { get => winner; set => winner = value; }
        public int Time { get => time; set => time = value; }
        public string Venue { get => venue; set => venue = value; }
        public string Pool { get => pool; set => pool = value; }
        public string Team1 { get => team1; set => team1 = value; }
        public string Team2 { get => team2; set => team2 = value; }
    }
}
