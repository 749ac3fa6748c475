/*
 * Keeps per-over ball records and per-partnership totals for a cricket match, and writes and reads
 * them as line-based text. OverStatistics holds a list of BallStatistics and works out extras,
 * legal deliveries, boundaries, runs and wickets by scanning that list on each property read, so
 * nothing is cached and the totals always follow the current list. Each class has two write/read
 * pairs: Serialize with Deserialize over a StringBuilder and StringReader, and Save with Read over
 * a StreamWriter and FastFileReader. Data must be read by the partner of the method that wrote it,
 * because fields are written one per line and read back by position in the same order.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;


using Cricket.Utility;

namespace Cricket.Main
{
    [Serializable]
    public class OverStatistics
    {

        /// <summary>
        /// Every derived property loops over this list, so assigning null through Ball makes those
        /// reads throw NullReferenceException.
        /// </summary>
        protected List<BallStatistics> ball;

        public OverStatistics()
        {
            ball = new List<BallStatistics>();
        }

        public List<BallStatistics> Ball { get { return ball; } set { ball = value; } }
        public int FullTosses { get; set; }

        /// <summary>
        /// Counts deliveries whose result is one of the eight wide or no-ball kinds, one per ball
        /// whatever runs it carries. ValidBalls tests exactly the other results, so Extras plus
        /// ValidBalls always equals ball.Count.
        /// </summary>
        public int Extras
        {
            get
            {
                int extras = 0;
                foreach (BallStatistics b in ball)
                {
                    if (b.Result == BallStatistics.BallResult.Wide ||
                        b.Result == BallStatistics.BallResult.NoBall ||
                        b.Result == BallStatistics.BallResult.WideBye ||
                        b.Result == BallStatistics.BallResult.WideLegBye ||
                        b.Result == BallStatistics.BallResult.NoBallBye ||
                        b.Result == BallStatistics.BallResult.NoBallLegBye ||
                        b.Result == BallStatistics.BallResult.FourWides ||
                        b.Result == BallStatistics.BallResult.FourNoBalls
                       )
                        extras++;
                }
                return extras;
            }
        }

        /// <summary>
        /// Legal deliveries are every result outside those eight wide and no-ball kinds, so wickets
        /// and ordinary scoring balls count here.
        /// </summary>
        public int ValidBalls
        {
            get
            {
                int validBalls = 0;
                foreach (BallStatistics b in ball)
                {
                    if (b.Result != BallStatistics.BallResult.Wide &&
                        b.Result != BallStatistics.BallResult.NoBall &&
                        b.Result != BallStatistics.BallResult.WideBye &&
                        b.Result != BallStatistics.BallResult.WideLegBye &&
                        b.Result != BallStatistics.BallResult.NoBallBye &&
                        b.Result != BallStatistics.BallResult.NoBallLegBye &&
                        b.Result != BallStatistics.BallResult.FourWides &&
                        b.Result != BallStatistics.BallResult.FourNoBalls
                       )
                        validBalls++;
                }
                return validBalls;
            }
        }

        /// <summary>
        /// Any ball with 4 or more runs counts, whatever its Result, so a wide carrying Runs of 4
        /// is also counted as a boundary.
        /// </summary>
        public int Boundaries
        {
            get
            {
                int boundaries = 0;
                foreach (BallStatistics b in ball)
                {
                    if (b.Runs >= 4)
                        boundaries++;
                }
                return boundaries;
            }
        }

        /// <summary>
        /// Adds each ball's own Runs plus the penalty its Result implies: one for a single wide or
        /// no-ball kind, five for FourWides or FourNoBalls. For example, a Wide with Runs 0, a
        /// NoBall with Runs 4 and a FourWides with Runs 0 give 1 + 5 + 5 = 11.
        /// </summary>
        public int Runs
        {
            get
            {
                int runs = 0;
                foreach (BallStatistics b in ball)
                {
                    runs += b.Runs;
                    switch (b.Result)
                    {
                        case BallStatistics.BallResult.Wide:
                        case BallStatistics.BallResult.NoBall:
                        case BallStatistics.BallResult.WideBye:
                        case BallStatistics.BallResult.WideLegBye:
                        case BallStatistics.BallResult.NoBallBye:
                        case BallStatistics.BallResult.NoBallLegBye:
                            runs++;
                            break;
                        case BallStatistics.BallResult.FourWides:
                        case BallStatistics.BallResult.FourNoBalls:
                            runs += 5;
                            break;
                    }

                }
                return runs;
            }
        }

        /// <summary>
        /// Only the Wicket result adds to this count.
        /// </summary>
        public int Wickets
        {
            get
            {
                int wickets = 0;
                foreach (BallStatistics b in ball)
                {
                    if (b.Result == BallStatistics.BallResult.Wicket)
                        wickets++;
                }
                return wickets;
            }
        }

        /// <summary>
        /// Writes the ball count on its own line first, then each ball's record, so Deserialize
        /// knows how many records follow.
        /// </summary>
        public void Serialize(StringBuilder dat)
        {
            dat.AppendLine(ball.Count.ToString());
            for (int index = 0; index < ball.Count; index++)
                ball[index].Serialize(dat);
        }

        public void Save(StreamWriter dat)
        {
            dat.WriteLine(ball.Count);
            for (int index = 0; index < ball.Count; index++)
                ball[index].Save(dat);
        }

        /// <summary>
        /// Reads the count line, then that many ball records; int.Parse throws if that line is
        /// missing or not a number. New balls are appended, so calling this on an object that
        /// already holds balls keeps the old ones.
        /// </summary>
        public void Deserialize(StringReader dat)
        {
            int ballCount = int.Parse(dat.ReadLine());

            for (int index = 0; index < ballCount; index++)
            {
                BallStatistics ballStats = new BallStatistics();
                ballStats.Deserialize(dat);

                ball.Add(ballStats);
            }
        }
        /// <summary>
        /// Uses the same layout as Deserialize but for data written by Save, and it also appends to
        /// the existing list.
        /// </summary>
        public void Read(FastFileReader dat)
        {
            int ballCount = int.Parse(dat.ReadLine());

            for (int index = 0; index < ballCount; index++)
            {
                BallStatistics ballStats = new BallStatistics();
                ballStats.Read(dat);

                ball.Add(ballStats);
            }
        }
    }


    [Serializable]
    public class PartnershipStatistics
    {
        protected string batsman1;
        protected string batsman2;
        protected int runs;
        protected int runs1;
        protected int runs2;
        protected int balls;

        /// <summary>
        /// Shows the separate scores runs1 and runs2 and the ball count, but not the combined runs
        /// field.
        /// </summary>
        public override string ToString()
        {
            return "Partnership[" + batsman1 + " " + runs1.ToString() + " / " + batsman2 + " " + runs2.ToString() + " (" + balls.ToString() + ")]";
        }

        /// <summary>
        /// Writes four lines: both names, the combined runs and the balls, leaving out runs1 and
        /// runs2. Deserialize reads exactly these four lines in this order.
        /// </summary>
        public void Serialize(StringBuilder dat)
        {
            dat.AppendLine(batsman1);
            dat.AppendLine(batsman2);
            dat.AppendLine(runs.ToString());
            dat.AppendLine(balls.ToString());
        }
        /// <summary>
        /// Writes six lines, with runs1 and runs2 after the combined runs. Read expects this
        /// six-line order, so Deserialize cannot read this output.
        /// </summary>
        public void Save(StreamWriter dat)
        {
            dat.WriteLine(batsman1);
            dat.WriteLine(batsman2);
            dat.WriteLine(runs);
            dat.WriteLine(runs1);
            dat.WriteLine(runs2);
            dat.WriteLine(balls);
        }

        /// <summary>
        /// Leaves runs1 and runs2 as they were, because the Serialize layout does not carry them.
        /// </summary>
        public void Deserialize(StringReader dat)
        {
            batsman1 = dat.ReadLine();
            batsman2 = dat.ReadLine();
            runs = int.Parse(dat.ReadLine());
            balls = int.Parse(dat.ReadLine());
        }
        public void Read(FastFileReader dat)
        {
            batsman1 = dat.ReadLine();
            batsman2 = dat.ReadLine();
            runs = int.Parse(dat.ReadLine());
            runs1 = int.Parse(dat.ReadLine());
            runs2 = int.Parse(dat.ReadLine());
            balls = int.Parse(dat.ReadLine());
        }

        /// <summary>
        /// Names start as empty strings rather than null, so ToString and the write methods give
        /// empty names until they are set.
        /// </summary>
        public PartnershipStatistics()
        {
            batsman1 = "";
            batsman2 = "";
        }

        public string Batter1 { get { return batsman1; } set { batsman1 = value; } }
        public string Batter2 { get { return batsman2; } set { batsman2 = value; } }
        public int Runs { get { return runs; } set { runs = value; } }
        public int Runs1 { get { return runs1; } set { runs1 = value; } }
        public int Runs2 { get { return runs2; } set { runs2 = value; } }
        public int Balls { get { return balls; } set { balls = value; } }
    }
}
