/*
 * Holds one set of cricket career totals (batting, bowling, captaincy and mom counts) plus
 * per-entry record lists, and derives rate figures from them. Add merges two sets by summing
 * counts and keeping the better of each best-figure pair, and Copy makes a duplicate with its own
 * lists. Save writes every value one per line and Load reads them back in the same order, so the
 * two must change together. Store gives a one-line comma form without the lists. The list fields
 * are parallel: index a of _runs, _balls and _vs belong together, as do _runs2, _balls2, _vs2 and
 * _wkts.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Cricket.Utility;

namespace Cricket.Main.GameObject
{
    [Serializable()]
    public class CareerDescription
    {
        public int year { get; set; }
        public int matches { get; set; }
        public int captain { get; set; }
        public int mom { get; set; }
        public int wickets { get; set; }
        public int balls { get; set; }
        public int runsConceded { get; set; }
        public int fwHauls { get; set; }
        public int fwHauls2 { get; set; }
        public int twHauls { get; set; }
        public int innings2 { get; set; }
        public int bWickets { get; set; }
        public int bRuns { get; set; }
        public int bWickets2 { get; set; }
        public int bRuns2 { get; set; }
        public int fours { get; set; }
        public int sixes { get; set; }
        public int runs { get; set; }
        public int innings { get; set; }
        public int notOuts { get; set; }
        /// <summary>
        /// Builds a new object from two inputs without changing either; both must be non-null.
        /// </summary>
        public static CareerDescription Add(CareerDescription cd1, CareerDescription cd2)
        {
            CareerDescription c = new CareerDescription();
            // Year is not combined: the result takes cd2's year, so callers should pass the later
            // set second.
            c.year = cd2.year;
            c.matches = cd1.matches + cd2.matches;
            c.captain = cd1.captain + cd2.captain;
            c.mom = cd1.mom + cd2.mom;
            c.wickets = cd1.wickets + cd2.wickets;
            c.balls = cd1.balls + cd2.balls;
            c.runsConceded = cd1.runsConceded + cd2.runsConceded;
            c.fwHauls = cd1.fwHauls + cd2.fwHauls;
            c.fwHauls2 = cd1.fwHauls2 + cd2.fwHauls2;
            c.twHauls = cd1.twHauls + cd2.twHauls;
            c.innings2 = cd1.innings2 + cd2.innings2;
            // The bWickets/bRuns pair is kept from one side only: more wickets wins, and a tie
            // goes to fewer runs. For example, 5 and 40 against 5 and 32 keeps 5 and 32.
            if (cd1.bWickets > cd2.bWickets || (cd1.bWickets == cd2.bWickets && cd1.bRuns < cd2.bRuns))
            { c.bWickets = cd1.bWickets; c.bRuns = cd1.bRuns; }
            else
            { c.bWickets = cd2.bWickets; c.bRuns = cd2.bRuns; }
            // Same rule for the second pair: the pair with more bWickets2 wins, and a tie goes to
            // fewer bRuns2.
            if (cd1.bWickets2 > cd2.bWickets2 || (cd1.bWickets2 == cd2.bWickets2 && cd1.bRuns2 < cd2.bRuns2))
            { c.bWickets2 = cd1.bWickets2; c.bRuns2 = cd1.bRuns2; }
            else
            { c.bWickets2 = cd2.bWickets2; c.bRuns2 = cd2.bRuns2; }
            c.fours = cd1.fours + cd2.fours;
            c.sixes = cd1.sixes + cd2.sixes;
            c.runs = cd1.runs + cd2.runs;
            c.innings = cd1.innings + cd2.innings;
            c.notOuts = cd1.notOuts + cd2.notOuts;
            c.fifties = cd1.fifties + cd2.fifties;
            c.hundreds = cd1.hundreds + cd2.hundreds;
            c.ballsFaced = cd1.ballsFaced + cd2.ballsFaced;
            // On equal scores cd1 is kept only if it was not out, so 50 not out beats 50 out
            // whichever side it is on.
            if (cd1.highestScore > cd2.highestScore || (cd1.highestScore == cd2.highestScore && cd1.highestNotOut))
            { c.highestScore = cd1.highestScore; c.highestNotOut = cd1.highestNotOut; }
            else
            { c.highestScore = cd2.highestScore; c.highestNotOut = cd2.highestNotOut; }
            // These two are summed like the plain counts, not compared like the best-figure pairs
            // above.
            c.mostWickets = cd1.mostWickets + cd2.mostWickets;
            c.mostRuns = cd1.mostRuns + cd2.mostRuns;
            // The per-entry lists are not combined; the result keeps the empty lists from its
            // field initializers.
            return c;
        }
        public int fifties { get; set; }
        public int hundreds { get; set; }
        public int ballsFaced { get; set; }
        public int highestScore { get; set; }
        public int mostWickets { get; set; }
        public int mostRuns { get; set; }
        public bool highestNotOut { get; set; }
        /// <summary>
        /// Lists every public property by reflection, including the computed rates such as Econ and
        /// Diff, one "Name: ... Value: ..." line each. The list fields are fields, not properties,
        /// so they do not appear.
        /// </summary>
        public override string ToString()
        {
            Type type = this.GetType();
            System.Reflection.PropertyInfo[] properties = type.GetProperties();
            string s = "";

            for (int a = 0; a < properties.Length; a++)
            {
                s = s + "Name: " + properties[a].Name + " Value: " + properties[a].GetValue(this, null) + "\r\n";
            }

            return s;
        }
        /// <summary>
        /// Field-by-field duplicate; every scalar property is copied, and the lists are rebuilt so
        /// edits to the copy's lists never reach this object.
        /// </summary>
        public CareerDescription Copy()
        {
            CareerDescription c = new CareerDescription();

            c.captain = this.captain;
            c.balls = this.balls;
            c.ballsFaced = this.ballsFaced;
            c.bRuns = this.bRuns;
            c.bRuns2 = this.bRuns2;
            c.bWickets = this.bWickets;
            c.bWickets2 = this.bWickets2;
            c.fifties = this.fifties;
            c.fours = this.fours;
            c.fwHauls = this.fwHauls;
            c.fwHauls2 = this.fwHauls2;
            c.highestNotOut = this.highestNotOut;
            c.highestScore = this.highestScore;
            c.hundreds = this.hundreds;
            c.innings = this.innings;
            c.innings2 = this.innings2;
            c.matches = this.matches;
            c.mostRuns = this.mostRuns;
            c.mostWickets = this.mostWickets;
            c.notOuts = this.notOuts;
            c.runs = this.runs;
            c.runsConceded = this.runsConceded;
            c.sixes = this.sixes;
            c.twHauls = twHauls;
            c.wickets = this.wickets;
            c.mom = this.mom;
            c.year = this.year;
            // Fresh lists are created here so the copy shares no list instance with the source.
            c._runs = new List<int>();
            c._vs = new List<string>();
            c._balls = new List<int>();
            c._wkts = new List<int>();
            c._balls2 = new List<int>();
            c._runs2 = new List<int>();
            c._vs2 = new List<string>();
            // Walks _runs.Count and indexes _balls and _vs at the same positions, so those lists
            // must be at least as long as _runs or an index exception is thrown.
            for (int a = 0; a < this._runs.Count; a++)
            {
                c._runs.Add(this._runs[a]);
                c._balls.Add(this._balls[a]);
                c._vs.Add(this._vs[a]);
            }
            // The second group is driven by _runs2.Count, and _wkts is filled in this loop
            // alongside _runs2, _balls2 and _vs2.
            for (int a = 0; a < this._runs2.Count; a++)
            {
                c._runs2.Add(this._runs2[a]);
                c._balls2.Add(this._balls2[a]);
                c._vs2.Add(this._vs2[a]);
                c._wkts.Add(this._wkts[a]);
            }
            return c;
        }
        /// <summary>
        /// Public fields rather than properties, so Save, Load and Copy handle them explicitly.
        /// </summary>
        public List<int> _runs = new List<int>();
        public List<int> _balls = new List<int>();
        public List<string> _vs = new List<string>();
        public List<int> _wkts = new List<int>(); // for bowling
        public List<int> _runs2 = new List<int>();
        public List<int> _balls2 = new List<int>();
        public List<string> _vs2 = new List<string>();
        // economy rate
        public float Econ
        {
            get
            {
                // Returns -1 when no balls are recorded, so callers must treat negatives as "no
                // figure". Example: 30 runs conceded off 24 balls gives 30/24*6 = 7.5.
                if (balls <= 0)
                    return -1;
                return ((float)runsConceded / (float)balls) * 6;
            }
        }
        public float BattingSR
        {
            get
            {
                // -1 when no balls were faced. Example: 45 runs off 30 balls gives 150.
                if (ballsFaced <= 0)
                    return -1;
                return ((float)runs / (float)ballsFaced) * 100;
            }
        }
        public float BowlingSR
        {
            get
            {
                // Balls per wicket, -1 with no wickets. Example: 120 balls and 5 wickets gives 24.
                if (wickets <= 0)
                    return -1;
                return ((float)balls / (float)wickets);
            }
        }
        public float BattingAve
        {
            get
            {
                // Dismissals are innings minus notOuts. Example: 300 runs in 10 innings with 2 not
                // outs gives 300/8 = 37.5; with every innings not out the result is -1.
                int dismissals = innings - notOuts;
                if (dismissals <= 0)
                    return -1;
                return (float)runs / (float)dismissals;
            }
        }
        public float BowlingAve
        {
            get
            {
                // Runs conceded per wicket, -1 with no wickets. Example: 250 runs for 10 wickets
                // gives 25.
                if (wickets <= 0)
                    return -1;
                return (float)runsConceded / (float)wickets;
            }
        }
        public float Diff
        {
            get
            {
                // Uses the -1 sentinels of the two averages to decide whether both exist. Example:
                // 37.5 and 25 give 12.5.
                float bat = BattingAve;
                float bowl = BowlingAve;
                if (bat >= 0 && bowl >= 0)
                    return bat - bowl;
                else
                    return -9999;
            }
        }
        /// <summary>
        /// One comma-separated line in the same field order as Save, with no trailing comma and
        /// year last; the record lists are left out, and highestNotOut is written as 1 or 0.
        /// </summary>
        public string Store()
        {
            string s = "";
            s += matches.ToString() + ",";
            s += wickets.ToString() + ",";
            s += balls.ToString() + ",";
            s += runsConceded.ToString() + ",";
            s += fwHauls.ToString() + ",";
            s += fwHauls2.ToString() + ",";
            s += twHauls.ToString() + ",";
            s += innings2.ToString() + ",";
            s += bWickets.ToString() + ",";
            s += bRuns.ToString() + ",";
            s += bWickets2.ToString() + ",";
            s += bRuns2.ToString() + ",";
            s += fours.ToString() + ",";
            s += sixes.ToString() + ",";
            s += runs.ToString() + ",";
            s += innings.ToString() + ",";
            s += notOuts.ToString() + ",";
            s += fifties.ToString() + ",";
            s += hundreds.ToString() + ",";
            s += ballsFaced.ToString() + ",";
            s += highestScore.ToString() + ",";
            s += mostWickets.ToString() + ",";
            s += mostRuns.ToString() + ",";
            s += (highestNotOut ? "1" : "0") + ",";
            s += captain.ToString() + ",";
            s += mom.ToString() + ",";
            s += year.ToString();
            return s;
        }
        /// <summary>
        /// Writes one value per line in a fixed order that Load reads back line by line; reordering
        /// either side shifts every later value.
        /// </summary>
        public void Save(TextWriter dat)
        {
            dat.WriteLine(matches);
            dat.WriteLine(wickets);
            dat.WriteLine(balls);
            dat.WriteLine(runsConceded);
            dat.WriteLine(fwHauls);
            dat.WriteLine(fwHauls2);
            dat.WriteLine(twHauls);
            dat.WriteLine(innings2);
            dat.WriteLine(bWickets);
            dat.WriteLine(bRuns);
            dat.WriteLine(bWickets2);
            dat.WriteLine(bRuns2);
            dat.WriteLine(fours);
            dat.WriteLine(sixes);
            dat.WriteLine(runs);
            dat.WriteLine(innings);
            dat.WriteLine(notOuts);
            dat.WriteLine(fifties);
            dat.WriteLine(hundreds);
            dat.WriteLine(ballsFaced);
            dat.WriteLine(highestScore);
            dat.WriteLine(mostWickets);
            dat.WriteLine(mostRuns);
            dat.WriteLine(highestNotOut ? "1" : "0");
            dat.WriteLine(captain);
            dat.WriteLine(mom);
            dat.WriteLine(year);
            // The count goes first so Load knows how many three-line entries follow.
            dat.WriteLine(_runs.Count);
            for (int a = 0; a < _runs.Count; a++)
            {
                dat.WriteLine(_runs[a]);
                dat.WriteLine(_balls[a]);
                dat.WriteLine(_vs[a]);
            }
            // Each entry of the second group takes four lines, with _wkts written after _vs2.
            dat.WriteLine(_runs2.Count);
            for (int a = 0; a < _runs2.Count; a++)
            {
                dat.WriteLine(_runs2[a]);
                dat.WriteLine(_balls2[a]);
                dat.WriteLine(_vs2[a]);
                dat.WriteLine(_wkts[a]);
            }
        }
        /// <summary>
        /// Reads the lines written by Save in the same order; int.Parse throws on a blank or
        /// non-numeric line, so the reader must be positioned at the first value.
        /// </summary>
        public void Load(FastFileReader dat)
        {
            matches = int.Parse(dat.ReadLine());
            wickets = int.Parse(dat.ReadLine());
            balls = int.Parse(dat.ReadLine());
            runsConceded = int.Parse(dat.ReadLine());
            fwHauls = int.Parse(dat.ReadLine());
            fwHauls2 = int.Parse(dat.ReadLine());
            twHauls = int.Parse(dat.ReadLine());
            innings2 = int.Parse(dat.ReadLine());
            bWickets = int.Parse(dat.ReadLine());
            bRuns = int.Parse(dat.ReadLine());
            bWickets2 = int.Parse(dat.ReadLine());
            bRuns2 = int.Parse(dat.ReadLine());
            fours = int.Parse(dat.ReadLine());
            sixes = int.Parse(dat.ReadLine());
            runs = int.Parse(dat.ReadLine());
            innings = int.Parse(dat.ReadLine());
            notOuts = int.Parse(dat.ReadLine());
            fifties = int.Parse(dat.ReadLine());
            hundreds = int.Parse(dat.ReadLine());
            ballsFaced = int.Parse(dat.ReadLine());
            highestScore = int.Parse(dat.ReadLine());
            mostWickets = int.Parse(dat.ReadLine());
            mostRuns = int.Parse(dat.ReadLine());
            // Only the exact text "1" gives true; any other line gives false.
            highestNotOut = dat.ReadLine() == "1";
            captain = int.Parse(dat.ReadLine());
            mom = int.Parse(dat.ReadLine());
            // The year and both lists are read only when Game.VERSION parses above 2.632.
            // Otherwise they are left unread, and year and the lists keep their current values.
            if (float.Parse(Game.VERSION) > 2.632)
            {
                year = int.Parse(dat.ReadLine());
                int count = int.Parse(dat.ReadLine());
                // The lists are replaced, not appended to, so loading into a used object leaves no
                // old entries behind.
                _runs = new List<int>();
                _balls = new List<int>();
                _vs = new List<string>();
                for (int a = 0; a < count; a++)
                {
                    _runs.Add(int.Parse(dat.ReadLine()));
                    _balls.Add(int.Parse(dat.ReadLine()));
                    _vs.Add(dat.ReadLine());
                }
                count = int.Parse(dat.ReadLine());
                _runs2 = new List<int>();
                _balls2 = new List<int>();
                _vs2 = new List<string>();
                _wkts = new List<int>();
                // Reads four lines per entry, matching the second loop in Save.
                for (int a = 0; a < count; a++)
                {
                    _runs2.Add(int.Parse(dat.ReadLine()));
                    _balls2.Add(int.Parse(dat.ReadLine()));
                    _vs2.Add(dat.ReadLine());
                    _wkts.Add(int.Parse(dat.ReadLine()));
                }
            }
        }
    }
}
