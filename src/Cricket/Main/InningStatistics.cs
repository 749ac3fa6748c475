/*
 * Keeps the running record of one cricket innings: completed overs and the over being bowled,
 * per-batter and per-bowler statistics, partnerships, fall of wickets, the worm and five-over
 * patch series, and the manager's tactical settings. AddBall takes each delivery and adds its runs
 * to the team, partnership and striker by result kind. It feeds scoring shots to UpdateArcs, then
 * hands over to Finish, which settles wickets, appends the ball to currentOver, closes the over at
 * six valid balls and raises celebrations. Most derived figures are recomputed on demand by
 * walking the over list. Save/Read and Serialize/Deserialize write and read the same fields as
 * plain lines, in matching order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cricket.Utility;
using Cricket.Utility.Maths;
using Resources.Models;
using Cricket.Resources.Maths;
using System.Linq;
using OpenTK;
using Utility.Graphics;
using Cricket.Resources;
using Cricket.Main.GameObject;
using CricketHeroesAndroid;


namespace Cricket.Main
{
    /// <summary>
    /// The attribute only marks the class for runtime serializers; the methods below write their
    /// own line-based text format.
    /// </summary>
    [Serializable]
    public class InningStatistics
    {
        public Dictionary<string, int> Scores;
        protected float lastAggro;
        /// <summary>
        /// Four lists about interruptions that this class only holds and passes through Save and
        /// Read, each as a count followed by one value per line; Serialize leaves them out.
        /// </summary>
        protected List<int> interruptionOver;
        protected List<int> interruptionWickets;
        protected List<int> interruptionTime;
        protected List<int> interruptionLeft;
        /// <summary>
        /// Two slots indexed 0 and 1, like the referral arrays below; Save and Read write all four
        /// interleaved per slot, and GetAppealsRatio picks the slot from over.Count % 2.
        /// </summary>
        protected int[] appeals;
        protected List<string> battingList;
        /// <summary>
        /// Completed overs only. The over being bowled lives in currentOver and is appended by
        /// Finish when it closes, so members walking this list see nothing of the current over
        /// unless they add it themselves.
        /// </summary>
        protected List<OverStatistics> over;
        protected List<PartnershipStatistics> partnership;
        protected List<int> manhattan;
        /// <summary>
        /// Team total after each delivery AddBall marks as valid (dots, scoring balls, byes and leg
        /// byes); Finish appends to it.
        /// </summary>
        protected List<int> worm;
        /// <summary>
        /// Team total at each dismissal, appended by Finish together with fow.
        /// </summary>
        protected List<int> wormWicket;
        /// <summary>
        /// Per-batter statistics keyed by player name; AddBall and Finish look up the two batters
        /// through the names in batsman1 and batsman2.
        /// </summary>
        public Dictionary<string, BatsmanStatistics> batsman;
        public Dictionary<string, BowlerStatistics> bowler;
        /// <summary>
        /// Bowler name mapped to the value of over.Count when SetLastBowled was last called for
        /// that bowler.
        /// </summary>
        protected Dictionary<string, int> lastBowled;
        protected OverStatistics currentOver;
        /// <summary>
        /// Open partnership. Finish moves it into the partnership list at a wicket and AddBall does
        /// so at a retirement, each time starting a new one with the remaining batter as Batter1.
        /// </summary>
        protected PartnershipStatistics currentPartnership;
        protected bool simulated;
        /// <summary>
        /// Team runs, wickets and completed six-ball overs. balls rises on every call to Finish, so
        /// wides and no-balls count in it.
        /// </summary>
        protected int runs;
        protected int wickets;
        protected int overs;
        protected int balls;
        /// <summary>
        /// Strike slot: 0 means batsman1 faces, 1 means batsman2. It flips with (facing + 1) % 2 at
        /// an over end and, in quick simulation, after odd runs.
        /// </summary>
        protected int facing;
        /// <summary>
        /// Legal deliveries in the current over; Finish closes the over and resets this when it
        /// reaches 6.
        /// </summary>
        protected int validBalls;
        /// <summary>
        /// Finish sets this to 1 when batsman1 is dismissed and to 2 when batsman2 is.
        /// </summary>
        protected int lastFacing;
        protected string lastWicket;
        /// <summary>
        /// Names of the two batters in slot order; Finish sets the dismissed batter's slot to an
        /// empty string, and it stays so until Batter1 or Batter2 is assigned.
        /// </summary>
        protected string batsman1;
        protected string batsman2;
        protected string bowler1;
        /// <summary>
        /// Bowler of the most recently closed over, set by Finish.
        /// </summary>
        protected string lastBowler;
        public string prevBowler;
        protected string t1;
        protected string t2;
        /// <summary>
        /// True right after Finish closes a six-ball over. Save and Serialize write it inverted (0
        /// for true) and Read and Deserialize invert it back.
        /// </summary>
        protected bool overEnd;
        protected BallStatistics lastBall;
        /// <summary>
        /// Team total at each wicket; fowDetail holds the matching text of batter name and
        /// over.ball.
        /// </summary>
        private List<int> fow;
        private List<string> fowDetail;
        /// <summary>
        /// Runs and wickets per block of five overs, indexed by Over.Count / 5 when AddBall records
        /// a ball; AddBall pads both lists with zeros up to the current block.
        /// </summary>
        protected List<int> runsPerPatch;
        protected List<int> wicketsPerPatch;
        /// <summary>
        /// border backs BowlingOrder and border2 backs BattingOrder; Save writes border2 first.
        /// </summary>
        protected List<string> border;
        protected List<string> border2;
        protected int battingPowerPlays;
        protected int bowlingPowerPlays;
        /// <summary>
        /// Integer pairs, saved as "a,b" lines.
        /// </summary>
        protected List<int[]> slog;
        protected int cloneField;
        protected int[] referralsLeft;
        protected int[] referralsSuccessful;
        protected int[] referralsFailed;
        /// <summary>
        /// When true, the tactical properties read and write the single shared fields below; when
        /// false, each uses the dictionary entry for managePlayer.
        /// </summary>
        protected bool genericManage;
        protected int fieldAggression;
        protected int battingAggression;
        protected int runningAggression;
        protected int bowlingAggression;
        protected bool keepStrike;
        protected bool takeQuickSingle;
        public List<Vector3D> simpleField;
        public Dictionary<string, List<Vector3D>> intermField;
        private int bowlingCrease;
        /// <summary>
        /// Overrides for Wides, NoBalls, Byes and Extras: any value above zero is returned instead
        /// of the figure computed from the overs.
        /// </summary>
        public int _wd;
        public int _nb;
        public int _byes;
        public int _extras;
        public int WideOutsideOff;

        /// <summary>
        /// Random source for the edge rolls; sr below backs the static Rand. Both are taken from
        /// Cricket.Resources.Maths.Random.Rand.
        /// </summary>
        protected MersenneTwister r = Cricket.Resources.Maths.Random.Rand;
        protected float softness = 1f;
        protected string managePlayer = "";
        protected bool autoBowlingLineup = true;
        protected bool autoBattingLineup = true;
        protected bool autoFielding = true;
        protected bool autoDecisions = true;
        protected int bowlingLine = -1;
        protected int bowlingLength = -1;
        /// <summary>
        /// Per-player tactical settings keyed by managePlayer. Field, batting and bowling
        /// aggression, line, length and crease fall back to the shared field for a missing key;
        /// quick single, keep strike and running aggression fall back to false or 0.
        /// </summary>
        public Dictionary<string, bool> sTakeQuickSingle = new Dictionary<string, bool>();
        public Dictionary<string, int> sFieldAggression = new Dictionary<string, int>();
        public Dictionary<string, int> sBattingAggression = new Dictionary<string, int>();
        public Dictionary<string, int> sRunningAggression = new Dictionary<string, int>();
        public Dictionary<string, bool> sKeepStrike = new Dictionary<string, bool>();
        public Dictionary<string, int> sBowlingAggression = new Dictionary<string, int>();
        public Dictionary<string, int> sBowlingLine = new Dictionary<string, int>();
        public Dictionary<string, int> sBowlingLength = new Dictionary<string, int>();
        public Dictionary<string, bool> sUp = new Dictionary<string, bool>();
        public List<string> lastFieldChange = new List<string>();
        public Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>> lastFieldPositions = new Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>>();
        private Dictionary<string, int> sBowlingCrease = new Dictionary<string, int>();
        /// <summary>
        /// Starts at -1 while the other overrides start at 0; in both cases the property computes
        /// its figure, since only a positive override is returned.
        /// </summary>
        public int _legByes = -1;

        protected static MersenneTwister sr = Cricket.Resources.Maths.Random.Rand;

        /// <summary>
        /// Copies the instance's batting and bowling team names into t1 and t2 at creation; later
        /// changes on the instance are not followed. Per-player dictionaries start empty until
        /// Start or Read fills them.
        /// </summary>
        public InningStatistics(GameInstance instance)
        {
            Instance = instance;

            referralsFailed = new int[2];
            referralsLeft = new int[2];
            referralsSuccessful = new int[2];
            appeals = new int[2];

            overEnd = false;

            worm = new List<int>();
            wormWicket = new List<int>();
            manhattan = new List<int>();
            battingList = new List<string>();
            over = new List<OverStatistics>();
            partnership = new List<PartnershipStatistics>();
            simpleField = new List<Vector3D>();
            intermField = new Dictionary<string, List<Vector3D>>();
            batsman = new Dictionary<string, BatsmanStatistics>();
            bowler = new Dictionary<string, BowlerStatistics>();
            PrevBowlerStats = new Dictionary<string, BowlerStatistics>();
            PrevBatsmanStats = new Dictionary<string, BatsmanStatistics>();
            currentOver = new OverStatistics();
            currentPartnership = new PartnershipStatistics();
            lastBowled = new Dictionary<string, int>();
            runsPerPatch = new List<int>();
            wicketsPerPatch = new List<int>();
            slog = new List<int[]>();
            fow = new List<int>();
            fowDetail = new List<string>();

            batsman1 = "";
            batsman2 = "";
            bowler1 = "";
            lastBowler = "";

            validBalls = 0;
            facing = 0;

            interruptionOver = new List<int>();
            interruptionWickets = new List<int>();
            interruptionTime = new List<int>();
            interruptionLeft = new List<int>();

            border = new List<string>();
            border2 = new List<string>();

            t1 = Instance.BattingTeam;
            t2 = Instance.BowlingTeam;

            // Overrides the true initialisers for the two lineup flags; autoFielding and
            // autoDecisions keep true.
            autoBattingLineup = false;
            autoBowlingLineup = false;
        }

        public int shortBalls { get; set; }
        public bool UseNightwatchman { get; set; }
        public int WasSimulated { get; set; }
        public string ReplayFile { get; set; }

        /// <summary>
        /// Snapshots made by Backup and put back by Restore; they start empty, so Restore before
        /// any Backup leaves both dictionaries empty.
        /// </summary>
        private Dictionary<string, BatsmanStatistics> PrevBatsmanStats { get; set; }
        private Dictionary<string, BowlerStatistics> PrevBowlerStats { get; set; }

        public GameInstance Instance { get; set; }

        /// <summary>
        /// Adds elapsed time to both current batters; a slot name missing from the dictionary, such
        /// as an empty slot after a dismissal, is skipped.
        /// </summary>
        public void UpdateTime(float time)
        {
            if (batsman.ContainsKey(batsman1))
                batsman[batsman1].TimeIn += time;

            if (batsman.ContainsKey(batsman2))
                batsman[batsman2].TimeIn += time;
        }

        /// <summary>
        /// Counts deliveries in completed overs and in the current over whose Runs equals -5; no
        /// other field of the ball is consulted.
        /// </summary>
        public int GetBeachWickets()
        {
            int count = 0;

            for (int i = 0; i < over.Count; i++)
            {
                for (int j = 0; j < over[i].Ball.Count; j++)
                {
                    if (over[i].Ball[j].Runs == -5)
                        count++;
                }
            }

            if (currentOver != null)
            {
                for (int j = 0; j < currentOver.Ball.Count; j++)
                {
                    if (currentOver.Ball[j].Runs == -5)
                        count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts how many overs in a row, going back two at a time, the named bowler delivered
        /// according to the first ball's intro text.
        /// </summary>
        public int GetSpell(string name)
        {
            int spell = 0;

            // Starts at the second-to-last completed over, so the last one is not examined.
            // Example: with over.Count 10 it checks overs 8, 6, 4, 2 and 0; if 8 and 6 name the
            // bowler and 4 names someone else, the result is 2.
            for (int i = over.Count - 2; i >= 0; i -= 2)
            {
                string intro = Over[i].Ball[0].Intro;

                // An empty intro ends the count.
                if (intro.Length == 0)
                    break;

                // The bowler's name is the text before " to "; a non-empty intro without that
                // separator makes IndexOf return -1 and Remove throw.
                string bowlerName = intro.Remove(intro.IndexOf(" to "));

                if (bowlerName != name)
                    break;

                spell++;
            }

            return spell;
        }

        /// <summary>
        /// Walks deliveries backwards from the latest, first in currentOver and then through
        /// completed overs, counting until it meets a wicket. Example: a current over of 1, W, 0, 2
        /// gives 2.
        /// </summary>
        public int BallsSinceLastWicket
        {
            get
            {
                int count = 0;

                for (int j = currentOver.Ball.Count - 1; j >= 0; j--)
                {
                    if (currentOver.Ball[j].Result == BallStatistics.BallResult.Wicket)
                        return count;

                    count++;
                }

                for (int i = over.Count - 1; i >= 0; i--)
                {
                    for (int j = over[i].Ball.Count - 1; j >= 0; j--)
                    {
                        if (over[i].Ball[j].Result == BallStatistics.BallResult.Wicket)
                            return count;

                        count++;
                    }
                }

                // Reached only when no wicket has fallen in any recorded delivery.
                return -1;
            }
        }

        public float Softness
        {
            get { return softness; }
            set { softness = value; }
        }

        public int[] Appeals
        {
            get { return appeals; }
            set { appeals = value; }
        }

        public int[] ReferralsLeft
        {
            get { return referralsLeft; }
            set { referralsLeft = value; }
        }

        public int[] ReferralsSuccessful
        {
            get { return referralsSuccessful; }
            set { referralsSuccessful = value; }
        }

        public int[] ReferralsFailed
        {
            get { return referralsFailed; }
            set { referralsFailed = value; }
        }

        public Dictionary<string, List<Vector3D>> IntermField
        {
            get { return intermField; }
            set { intermField = value; }
        }

        public List<Vector3D> SimpleField
        {
            get { return simpleField; }
            set { simpleField = value; }
        }

        public int CloneField
        {
            get { return cloneField; }
            set { cloneField = value; }
        }

        /// <summary>
        /// Returns 0 both for a null name and for a bowler never passed to SetLastBowled, the same
        /// as a call made before any over was complete.
        /// </summary>
        public int LastBowled(string k)
        {
            if (k != null && lastBowled.ContainsKey(k))
                return lastBowled[k];

            return 0;
        }

        /// <summary>
        /// Stores how many overs were complete at the moment of the call, not an index into the
        /// bowler's own overs.
        /// </summary>
        public void SetLastBowled(string k)
        {
            if (!lastBowled.ContainsKey(k))
                lastBowled.Add(k, 0);

            lastBowled[k] = over.Count;
        }

        /// <summary>
        /// The bowler's recorded NoBalls plus, when this bowler is the one now bowling, each ball
        /// in the current over that is a no-ball by flag or result. Example: 2 recorded and one
        /// NoBall this over give 3. Unknown names give 0.
        /// </summary>
        public int GetNoBalls(string k, GameInstance Parent)
        {
            if (bowler.ContainsKey(k))
            {
                int current = 0;

                if (k == Parent.Bowler.Name)
                {
                    for (int j = 0; j < currentOver.Ball.Count; j++)
                    {
                        BallStatistics b = currentOver.Ball[j];

                        if (b.IsNoBall || b.Result == BallStatistics.BallResult.NoBall || b.Result == BallStatistics.BallResult.FourNoBalls)
                            current++;
                    }
                }

                return bowler[k].NoBalls + current;
            }

            return 0;
        }

        /// <summary>
        /// Partnership runs per six balls. currentPartnership.Balls counts every delivery AddBall
        /// sees, extras included. Example: 45 runs off 30 balls gives 9.0; with no balls the float
        /// division yields NaN or infinity rather than throwing.
        /// </summary>
        public float PartnershipRR
        {
            get { return (float)currentPartnership.Runs / (float)currentPartnership.Balls * 6f; }
        }

        /// <summary>
        /// Dot, Wicket, Wide and NoBall keep a dot streak going; every other result ends it.
        /// </summary>
        private static bool IsDotLike(BallStatistics b)
        {
            return b.Result == BallStatistics.BallResult.Dot || b.Result == BallStatistics.BallResult.Wicket || b.Result == BallStatistics.BallResult.Wide || b.Result == BallStatistics.BallResult.NoBall;
        }

        /// <summary>
        /// Length of the current streak of dot-like deliveries counted back from the latest ball.
        /// Example: a previous over ending 4, dot, wide and a current over of dot, no-ball gives 4:
        /// the no-ball, dot, wide and dot, stopping at the four.
        /// </summary>
        public int DotBalls
        {
            get
            {
                int count = 0;
                bool streakBroken = false;

                for (int j = currentOver.Ball.Count - 1; j >= 0; j--)
                {
                    if (IsDotLike(currentOver.Ball[j]))
                    {
                        count++;
                    }
                    else
                    {
                        streakBroken = true;
                        break;
                    }
                }

                // Completed overs are only examined when the whole current over was dot-like; the
                // outer loop also tests the flag so a break in an earlier over ends the walk.
                if (!streakBroken)
                {
                    for (int i = over.Count - 1; i >= 0 && !streakBroken; i--)
                    {
                        for (int j = over[i].Ball.Count - 1; j >= 0; j--)
                        {
                            if (IsDotLike(over[i].Ball[j]))
                            {
                                count++;
                            }
                            else
                            {
                                streakBroken = true;
                                break;
                            }
                        }
                    }
                }

                return count;
            }
        }

        public bool Simulated
        {
            get { return simulated; }
            set { simulated = value; }
        }

        /// <summary>
        /// Sums ValidBalls over completed overs only; ProjectRuns puts currentOver in the list
        /// around its calls so the current over is included there.
        /// </summary>
        public int CountValidBalls
        {
            get
            {
                int count = 0;

                for (int i = 0; i < over.Count; i++)
                    count += over[i].ValidBalls;

                return count;
            }
        }

        /// <summary>
        /// Every delivery, extras included, in completed overs plus the current one; currentOver is
        /// added to the list for the count and removed afterwards. Example: seven overs of seven
        /// deliveries each and 3 so far give 52.
        /// </summary>
        public int Balls
        {
            get
            {
                int count = 0;

                if (currentOver != null && !over.Contains(currentOver))
                    over.Add(currentOver);

                for (int i = 0; i < over.Count; i++)
                    count += over[i].Ball.Count;

                if (currentOver != null && over.Contains(currentOver))
                    over.Remove(currentOver);

                return count;
            }
        }

        /// <summary>
        /// Key for the per-player tactical dictionaries; changing it switches which entries all the
        /// tactical properties read and write.
        /// </summary>
        public string ManagePlayer
        {
            get { return managePlayer; }
            set { managePlayer = value; }
        }

        public bool GenericManage
        {
            get { return genericManage; }
            set { genericManage = value; }
        }

        public bool AutoFielding
        {
            get { return autoFielding; }
            set { autoFielding = value; }
        }

        public bool AutoBowlingLineup
        {
            get { return autoBowlingLineup; }
            set { autoBowlingLineup = value; }
        }

        public bool AutoBattingLineup
        {
            get { return autoBattingLineup; }
            set { autoBattingLineup = value; }
        }

        public bool AutoDecisions
        {
            get { return autoDecisions; }
            set { autoDecisions = value; }
        }

        /// <summary>
        /// Pattern shared by the tactical properties: with genericManage the shared field is used;
        /// otherwise the managePlayer entry, falling back to the shared field when absent. The
        /// setter creates the key first, so once set for a player the shared value no longer
        /// applies to them.
        /// </summary>
        public int FieldAggression
        {
            get
            {
                if (genericManage)
                    return fieldAggression;

                if (!sFieldAggression.ContainsKey(managePlayer))
                    return fieldAggression;

                return sFieldAggression[managePlayer];
            }
            set
            {
                if (genericManage)
                {
                    fieldAggression = value;
                    return;
                }

                if (!sFieldAggression.ContainsKey(managePlayer))
                    sFieldAggression.Add(managePlayer, 0);

                sFieldAggression[managePlayer] = value;
            }
        }

        /// <summary>
        /// Per-player mode falls back to false here, not to the shared field.
        /// </summary>
        public bool TakeQuickSingle
        {
            get
            {
                if (genericManage)
                    return takeQuickSingle;

                if (!sTakeQuickSingle.ContainsKey(managePlayer))
                    return false;

                return sTakeQuickSingle[managePlayer];
            }
            set
            {
                if (genericManage)
                {
                    takeQuickSingle = value;
                    return;
                }

                if (!sTakeQuickSingle.ContainsKey(managePlayer))
                    sTakeQuickSingle.Add(managePlayer, false);

                sTakeQuickSingle[managePlayer] = value;
            }
        }

        public bool KeepStrike
        {
            get
            {
                if (genericManage)
                    return keepStrike;

                if (!sKeepStrike.ContainsKey(managePlayer))
                    return false;

                return sKeepStrike[managePlayer];
            }
            set
            {
                if (genericManage)
                {
                    keepStrike = value;
                    return;
                }

                if (!sKeepStrike.ContainsKey(managePlayer))
                    sKeepStrike.Add(managePlayer, false);

                sKeepStrike[managePlayer] = value;
            }
        }

        /// <summary>
        /// Per-player mode falls back to 0 here, not to the shared field.
        /// </summary>
        public int RunningAggression
        {
            get
            {
                if (genericManage)
                    return runningAggression;

                if (!sRunningAggression.ContainsKey(managePlayer))
                    return 0;

                return sRunningAggression[managePlayer];
            }
            set
            {
                if (genericManage)
                {
                    runningAggression = value;
                    return;
                }

                if (!sRunningAggression.ContainsKey(managePlayer))
                    sRunningAggression.Add(managePlayer, 0);

                sRunningAggression[managePlayer] = value;
            }
        }

        public int BattingAggression
        {
            get
            {
                if (genericManage)
                    return battingAggression;

                if (!sBattingAggression.ContainsKey(managePlayer))
                    return battingAggression;

                return sBattingAggression[managePlayer];
            }
            set
            {
                if (genericManage)
                {
                    battingAggression = value;
                    return;
                }

                if (!sBattingAggression.ContainsKey(managePlayer))
                    sBattingAggression.Add(managePlayer, 0);

                sBattingAggression[managePlayer] = value;
            }
        }

        public int BowlingAggression
        {
            get
            {
                if (genericManage)
                    return bowlingAggression;

                if (!sBowlingAggression.ContainsKey(managePlayer))
                    return bowlingAggression;

                return sBowlingAggression[managePlayer];
            }
            set
            {
                if (genericManage)
                {
                    bowlingAggression = value;
                    return;
                }

                if (!sBowlingAggression.ContainsKey(managePlayer))
                    sBowlingAggression.Add(managePlayer, 0);

                sBowlingAggression[managePlayer] = value;
            }
        }

        public int BowlingLine
        {
            get
            {
                if (genericManage)
                    return bowlingLine;

                if (!sBowlingLine.ContainsKey(managePlayer))
                    return bowlingLine;

                return sBowlingLine[managePlayer];
            }
            set
            {
                if (genericManage)
                {
                    bowlingLine = value;
                    return;
                }

                if (!sBowlingLine.ContainsKey(managePlayer))
                    sBowlingLine.Add(managePlayer, 0);

                sBowlingLine[managePlayer] = value;
            }
        }

        /// <summary>
        /// sBowlingCrease is private and sits right after the marker line in Save, so Read only
        /// restores it from files carrying that marker.
        /// </summary>
        public int BowlingCrease
        {
            get
            {
                if (genericManage)
                    return bowlingCrease;

                if (!sBowlingCrease.ContainsKey(managePlayer))
                    return bowlingCrease;

                return sBowlingCrease[managePlayer];
            }
            set
            {
                if (genericManage)
                {
                    bowlingCrease = value;
                    return;
                }

                if (!sBowlingCrease.ContainsKey(managePlayer))
                    sBowlingCrease.Add(managePlayer, 0);

                sBowlingCrease[managePlayer] = value;
            }
        }

        /// <summary>
        /// Always per player: genericManage is not consulted, and a missing key reads as false.
        /// </summary>
        public bool StandUp
        {
            get
            {
                if (!sUp.ContainsKey(managePlayer))
                    return false;

                return sUp[managePlayer];
            }
            set
            {
                if (!sUp.ContainsKey(managePlayer))
                    sUp.Add(managePlayer, false);

                sUp[managePlayer] = value;
            }
        }

        public int BowlingLength
        {
            get
            {
                if (genericManage)
                    return bowlingLength;

                if (!sBowlingLength.ContainsKey(managePlayer))
                    return bowlingLength;

                return sBowlingLength[managePlayer];
            }
            set
            {
                if (genericManage)
                {
                    bowlingLength = value;
                    return;
                }

                if (!sBowlingLength.ContainsKey(managePlayer))
                    sBowlingLength.Add(managePlayer, 0);

                sBowlingLength[managePlayer] = value;
            }
        }

        public int BattingPowerplays
        {
            get { return battingPowerPlays; }
            set { battingPowerPlays = value; }
        }

        public int BowlingPowerplays
        {
            get { return bowlingPowerPlays; }
            set { bowlingPowerPlays = value; }
        }

        public List<int[]> Slog
        {
            get { return slog; }
            set { slog = value; }
        }

        /// <summary>
        /// Takes the shared generator's next value modulo 1000 and scales it by 1/1000, so results
        /// step by 0.001; a non-negative draw gives 0 to 0.999.
        /// </summary>
        public static float Rand
        {
            get { return sr.Next() % 1000 / 1000f; }
        }

        public float LastAggro
        {
            get { return lastAggro; }
            set { lastAggro = value; }
        }

        /// <summary>
        /// Clears overEnd and the valid-ball count, gives the strike to the other slot and replaces
        /// currentOver without adding the old over to the list. Finish runs its own version of
        /// these steps at six valid balls, so running both for one over flips the strike twice.
        /// </summary>
        public void EndOver()
        {
            overEnd = false;
            validBalls = 0;
            facing = (facing + 1) % 2;
            currentOver = new OverStatistics();
        }

        /// <summary>
        /// Returns {runs, wickets} at the moment the given number of overs and balls had been
        /// bowled, by replaying recorded deliveries in order until that many legal balls are
        /// counted.
        /// </summary>
        public int[] GetProgress(int overs, int balls)
        {
            int[] progress = new int[2];
            // Example: overs 0, balls 3 makes the target 3. Deliveries 4, wide, dot, wicket reach
            // it at the wicket and give {5, 1}: 4 off the bat plus 1 for the wide, and one wicket.
            int target = overs * 6 + balls;
            int counted = 0;
            int runsSoFar = 0;
            int wicketsSoFar = 0;

            for (int i = 0; i < over.Count; i++)
            {
                for (int j = 0; j < over[i].Ball.Count; j++)
                {
                    BallStatistics b = over[i].Ball[j];

                    // Legal results advance the count; every wide and no-ball kind adds 1 plus its
                    // runs and FourWides and FourNoBalls add 5, none of them counting as a ball.
                    switch (b.Result)
                    {
                        case BallStatistics.BallResult.Default:
                        case BallStatistics.BallResult.Bye:
                        case BallStatistics.BallResult.LegBye:
                            counted++;
                            runsSoFar += b.Runs;
                            break;

                        case BallStatistics.BallResult.FourWides:
                        case BallStatistics.BallResult.FourNoBalls:
                            runsSoFar += 5;
                            break;

                        case BallStatistics.BallResult.Wide:
                        case BallStatistics.BallResult.NoBall:
                        case BallStatistics.BallResult.WideLegBye:
                        case BallStatistics.BallResult.WideBye:
                        case BallStatistics.BallResult.NoBallLegBye:
                        case BallStatistics.BallResult.NoBallBye:
                            runsSoFar += 1 + b.Runs;
                            break;

                        case BallStatistics.BallResult.Dot:
                            counted++;
                            break;

                        case BallStatistics.BallResult.Wicket:
                            counted++;
                            runsSoFar += b.Runs;
                            wicketsSoFar++;
                            break;
                    }

                    // The check runs after each delivery, so extras bowled after the target ball
                    // are left out; a target of 0 still includes the first delivery.
                    if (counted >= target)
                    {
                        progress[0] = runsSoFar;
                        progress[1] = wicketsSoFar;
                        break;
                    }
                }

                if (counted >= target)
                {
                    progress[0] = runsSoFar;
                    progress[1] = wicketsSoFar;
                    break;
                }
            }

            // Completed overs fell short, so the current over continues the count.
            if (counted < target)
            {
                for (int j = 0; j < currentOver.Ball.Count; j++)
                {
                    BallStatistics b = currentOver.Ball[j];

                    switch (b.Result)
                    {
                        case BallStatistics.BallResult.Default:
                        case BallStatistics.BallResult.Bye:
                        case BallStatistics.BallResult.LegBye:
                            counted++;
                            runsSoFar += b.Runs;
                            break;

                        case BallStatistics.BallResult.FourWides:
                        case BallStatistics.BallResult.FourNoBalls:
                            runsSoFar += 5;
                            break;

                        case BallStatistics.BallResult.Wide:
                        case BallStatistics.BallResult.NoBall:
                        case BallStatistics.BallResult.WideLegBye:
                        case BallStatistics.BallResult.WideBye:
                        case BallStatistics.BallResult.NoBallLegBye:
                        case BallStatistics.BallResult.NoBallBye:
                            runsSoFar += 1 + b.Runs;
                            break;

                        case BallStatistics.BallResult.Dot:
                            counted++;
                            break;

                        case BallStatistics.BallResult.Wicket:
                            counted++;
                            runsSoFar += b.Runs;
                            wicketsSoFar++;
                            break;
                    }

                    if (counted >= target)
                    {
                        progress[0] = runsSoFar;
                        progress[1] = wicketsSoFar;
                        break;
                    }
                }
            }

            // Stays {0, 0} when the recorded deliveries never reach the target, so an unreached
            // point reads as no runs and no wickets.
            return progress;
        }

        /// <summary>
        /// Mean Speed over every ball in the bowler's recorded overs, 0 when there are none; the
        /// name must be a key of bowler or the lookup throws.
        /// </summary>
        public float GetAverageSpeed(string name)
        {
            float total = 0f;
            int count = 0;

            for (int i = 0; i < bowler[name].Over.Count; i++)
            {
                for (int j = 0; j < bowler[name].Over[i].Ball.Count; j++)
                {
                    total += bowler[name].Over[i].Ball[j].Speed;
                    count++;
                }
            }

            if (count > 0)
                return total / count;

            return 0f;
        }

        /// <summary>
        /// Starts from 200 so any real speed replaces it; if it is still above 199 no ball was
        /// found and 0 is returned.
        /// </summary>
        public float GetSlowestBall(string name)
        {
            float slowest = 200f;

            for (int i = 0; i < bowler[name].Over.Count; i++)
            {
                for (int j = 0; j < bowler[name].Over[i].Ball.Count; j++)
                {
                    if (bowler[name].Over[i].Ball[j].Speed < slowest)
                        slowest = bowler[name].Over[i].Ball[j].Speed;
                }
            }

            if (slowest > 199f)
                slowest = 0f;

            return slowest;
        }

        /// <summary>
        /// Starts from 0, so a bowler with no recorded balls reads 0.
        /// </summary>
        public float GetFastestBall(string name)
        {
            float fastest = 0f;

            for (int i = 0; i < bowler[name].Over.Count; i++)
            {
                for (int j = 0; j < bowler[name].Over[i].Ball.Count; j++)
                {
                    if (bowler[name].Over[i].Ball[j].Speed > fastest)
                        fastest = bowler[name].Over[i].Ball[j].Speed;
                }
            }

            return fastest;
        }

        public List<int> InterruptionOver
        {
            get { return interruptionOver; }
            set { interruptionOver = value; }
        }

        public List<int> InterruptionWickets
        {
            get { return interruptionWickets; }
            set { interruptionWickets = value; }
        }

        public List<int> InterruptionTime
        {
            get { return interruptionTime; }
            set { interruptionTime = value; }
        }

        public List<int> InterruptionLeft
        {
            get { return interruptionLeft; }
            set { interruptionLeft = value; }
        }

        public List<int> WicketsPerPatch
        {
            get { return wicketsPerPatch; }
        }

        public List<int> RunsPerPatch
        {
            get { return runsPerPatch; }
        }

        public List<int> FallOfWicket
        {
            get { return fow; }
            set { fow = value; }
        }

        public List<string> FOWDesc
        {
            get { return fowDetail; }
            set { fowDetail = value; }
        }

        public OverStatistics CurrentOver
        {
            get { return currentOver; }
            set { currentOver = value; }
        }

        /// <summary>
        /// Writes the innings as text, one value per line, in the exact order Read expects: replay
        /// path, both ball models, scalar settings, per-player dictionaries, teams and list series,
        /// overs, partnerships, player statistics, the open partnership and over, counters, slog,
        /// lastBowled, last ball, fielding layouts and referral figures. Nothing in the format
        /// names values, so any field added here needs a read at the same place.
        /// </summary>
        public void Save(StreamWriter dat)
        {
            dat.WriteLine(string.IsNullOrEmpty(ReplayFile) ? "" : ReplayFile);

            // Copies the replay file to a sibling ending in .sv, deleting an older copy first
            // since File.Copy without overwrite fails on an existing target; Read copies it back.
            if (!string.IsNullOrEmpty(ReplayFile))
            {
                if (File.Exists(ReplayFile + ".sv"))
                    File.Delete(ReplayFile + ".sv");

                File.Copy(ReplayFile, ReplayFile + ".sv");
            }

            // The two ball models come from ModelCache by name; each writes two count-prefixed
            // blocks of "a;b;c" lines, colours then vertex positions.
            foreach (string modelName in new[] { "ball", "ball2" })
            {
                AnimatedModel model = ModelCache.FetchModel(modelName);

                if (model != null)
                {
                    // Only the first frame of the model's base is written.
                    ModelFrame frame = model.Base.First;

                    dat.WriteLine(frame.VertexCount);
                    for (int i = 0; i < frame.VertexCount; i++)
                        dat.WriteLine(frame.colourList[i, 0] + ";" + frame.colourList[i, 1] + ";" + frame.colourList[i, 2]);

                    dat.WriteLine(frame.VertexCount);
                    for (int i = 0; i < frame.VertexCount; i++)
                        dat.WriteLine(frame.vertexList[i, 0] + ";" + frame.vertexList[i, 1] + ";" + frame.vertexList[i, 2]);
                }
                else
                {
                    // A missing model still writes two zero counts so the reader stays aligned.
                    dat.WriteLine("0");
                    dat.WriteLine("0");
                }
            }

            // Booleans here and below are written as 1 or 0; Read treats only the exact text "1"
            // as true.
            dat.WriteLine(softness);
            dat.WriteLine(WasSimulated);
            dat.WriteLine(cloneField);
            dat.WriteLine(bowlingPowerPlays);
            dat.WriteLine(battingPowerPlays);
            dat.WriteLine(simulated ? 1 : 0);
            dat.WriteLine(autoBattingLineup ? 1 : 0);
            dat.WriteLine(autoBowlingLineup ? 1 : 0);
            dat.WriteLine(autoFielding ? 1 : 0);
            dat.WriteLine(autoDecisions ? 1 : 0);
            dat.WriteLine(battingAggression);
            dat.WriteLine(bowlingAggression);
            dat.WriteLine(fieldAggression);
            dat.WriteLine(runningAggression);
            dat.WriteLine(keepStrike ? 1 : 0);
            dat.WriteLine(takeQuickSingle ? 1 : 0);
            dat.WriteLine(bowlingLine);
            dat.WriteLine(bowlingLength);
            // The letter line tells Read that the crease value and its per-player dictionary
            // follow; files without it carry the field-aggression count at this position.
            dat.WriteLine("A");
            dat.WriteLine(bowlingCrease);

            // Each per-player dictionary is a count followed by key and value lines; a null
            // dictionary writes a count of 0.
            dat.WriteLine(sBowlingCrease != null ? sBowlingCrease.Keys.Count : 0);
            if (sBowlingCrease != null)
            {
                foreach (string key in sBowlingCrease.Keys)
                {
                    dat.WriteLine(key);
                    dat.WriteLine(sBowlingCrease[key]);
                }
            }

            dat.WriteLine(sFieldAggression != null ? sFieldAggression.Keys.Count : 0);
            if (sFieldAggression != null)
            {
                foreach (string key in sFieldAggression.Keys)
                {
                    dat.WriteLine(key);
                    dat.WriteLine(sFieldAggression[key]);
                }
            }

            dat.WriteLine(sBattingAggression != null ? sBattingAggression.Keys.Count : 0);
            if (sBattingAggression != null)
            {
                foreach (string key in sBattingAggression.Keys)
                {
                    dat.WriteLine(key);
                    dat.WriteLine(sBattingAggression[key]);
                }
            }

            dat.WriteLine(sRunningAggression != null ? sRunningAggression.Keys.Count : 0);
            if (sRunningAggression != null)
            {
                foreach (string key in sRunningAggression.Keys)
                {
                    dat.WriteLine(key);
                    dat.WriteLine(sRunningAggression[key]);
                }
            }

            dat.WriteLine(sKeepStrike != null ? sKeepStrike.Keys.Count : 0);
            if (sKeepStrike != null)
            {
                foreach (string key in sKeepStrike.Keys)
                {
                    dat.WriteLine(key);
                    dat.WriteLine(sKeepStrike[key] ? 1 : 0);
                }
            }

            dat.WriteLine(sTakeQuickSingle != null ? sTakeQuickSingle.Keys.Count : 0);
            if (sTakeQuickSingle != null)
            {
                foreach (string key in sTakeQuickSingle.Keys)
                {
                    dat.WriteLine(key);
                    dat.WriteLine(sTakeQuickSingle[key] ? 1 : 0);
                }
            }

            dat.WriteLine(sBowlingAggression != null ? sBowlingAggression.Keys.Count : 0);
            if (sBowlingAggression != null)
            {
                foreach (string key in sBowlingAggression.Keys)
                {
                    dat.WriteLine(key);
                    dat.WriteLine(sBowlingAggression[key]);
                }
            }

            dat.WriteLine(sBowlingLine != null ? sBowlingLine.Keys.Count : 0);
            if (sBowlingLine != null)
            {
                foreach (string key in sBowlingLine.Keys)
                {
                    dat.WriteLine(key);
                    dat.WriteLine(sBowlingLine[key]);
                }
            }

            dat.WriteLine(sBowlingLength != null ? sBowlingLength.Keys.Count : 0);
            if (sBowlingLength != null)
            {
                foreach (string key in sBowlingLength.Keys)
                {
                    dat.WriteLine(key);
                    dat.WriteLine(sBowlingLength[key]);
                }
            }

            dat.WriteLine(sUp != null ? sUp.Keys.Count : 0);
            if (sUp != null)
            {
                foreach (string key in sUp.Keys)
                {
                    dat.WriteLine(key);
                    dat.WriteLine(sUp[key] ? 1 : 0);
                }
            }

            dat.WriteLine(t1);
            dat.WriteLine(t2);

            // Every list is its count followed by one element per line, in the order Read reads
            // them back.
            dat.WriteLine(runsPerPatch.Count);
            for (int i = 0; i < runsPerPatch.Count; i++)
                dat.WriteLine(runsPerPatch[i]);

            dat.WriteLine(wicketsPerPatch.Count);
            for (int i = 0; i < wicketsPerPatch.Count; i++)
                dat.WriteLine(wicketsPerPatch[i]);

            dat.WriteLine(border2.Count);
            for (int i = 0; i < border2.Count; i++)
                dat.WriteLine(border2[i]);

            dat.WriteLine(border.Count);
            for (int i = 0; i < border.Count; i++)
                dat.WriteLine(border[i]);

            dat.WriteLine(interruptionOver.Count);
            for (int i = 0; i < interruptionOver.Count; i++)
                dat.WriteLine(interruptionOver[i]);

            dat.WriteLine(interruptionWickets.Count);
            for (int i = 0; i < interruptionWickets.Count; i++)
                dat.WriteLine(interruptionWickets[i]);

            dat.WriteLine(interruptionTime.Count);
            for (int i = 0; i < interruptionTime.Count; i++)
                dat.WriteLine(interruptionTime[i]);

            dat.WriteLine(interruptionLeft.Count);
            for (int i = 0; i < interruptionLeft.Count; i++)
                dat.WriteLine(interruptionLeft[i]);

            dat.WriteLine(fow.Count);
            for (int i = 0; i < fow.Count; i++)
                dat.WriteLine(fow[i]);

            dat.WriteLine(worm.Count);
            for (int i = 0; i < worm.Count; i++)
                dat.WriteLine(worm[i]);

            dat.WriteLine(wormWicket.Count);
            for (int i = 0; i < wormWicket.Count; i++)
                dat.WriteLine(wormWicket[i]);

            dat.WriteLine(battingList.Count);
            for (int i = 0; i < battingList.Count; i++)
                dat.WriteLine(battingList[i]);

            // Overs, partnerships and player statistics each write their own lines through their
            // Save methods after the count.
            dat.WriteLine(over.Count);
            for (int i = 0; i < over.Count; i++)
                over[i].Save(dat);

            dat.WriteLine(partnership.Count);
            for (int i = 0; i < partnership.Count; i++)
                partnership[i].Save(dat);

            // A batter's name line precedes that batter's data so Read can key the dictionary;
            // bowlers use the same layout.
            dat.WriteLine(batsman.Keys.Count);
            foreach (string name in batsman.Keys)
            {
                dat.WriteLine(name);
                batsman[name].Save(name, dat);
            }

            dat.WriteLine(bowler.Keys.Count);
            foreach (string name in bowler.Keys)
            {
                dat.WriteLine(name);
                bowler[name].Save(dat);
            }

            currentPartnership.Save(dat);
            // The end of the match clears the over in progress (GameStateEndOfMatch); it is then saved empty.
            (currentOver ?? new OverStatistics()).Save(dat);

            dat.WriteLine(runs);
            dat.WriteLine(wickets);
            dat.WriteLine(overs);
            dat.WriteLine(balls);
            dat.WriteLine(facing);
            dat.WriteLine(validBalls);
            dat.WriteLine(lastFacing);
            dat.WriteLine(lastWicket);
            dat.WriteLine(batsman1);
            dat.WriteLine(batsman2);
            dat.WriteLine(bowler1);
            dat.WriteLine(lastBowler);
            // Inverted: 0 means an over had just ended.
            dat.WriteLine(overEnd ? 0 : 1);

            dat.WriteLine(slog.Count);
            for (int i = 0; i < slog.Count; i++)
                dat.WriteLine(slog[i][0] + "," + slog[i][1]);

            // Name line then value line, like the dictionaries above.
            dat.WriteLine(lastBowled.Keys.Count);
            foreach (string name in lastBowled.Keys)
            {
                dat.WriteLine(name);
                dat.WriteLine(lastBowled[name]);
            }

            // A default ball is created and kept when no delivery has been recorded, so this block
            // is always written.
            if (lastBall == null)
                lastBall = new BallStatistics();

            lastBall.Save(dat);

            // Positions keep only X and Y as "x,y"; Read restores Z as 0.
            dat.WriteLine(simpleField.Count);
            for (int i = 0; i < simpleField.Count; i++)
                dat.WriteLine(simpleField[i].X + "," + simpleField[i].Y);

            dat.WriteLine(intermField.Keys.Count);
            foreach (string name in intermField.Keys)
            {
                dat.WriteLine(name);
                dat.WriteLine(intermField[name].Count);

                for (int i = 0; i < intermField[name].Count; i++)
                    dat.WriteLine(intermField[name][i].X + "," + intermField[name][i].Y);
            }

            // Per team slot the four figures are interleaved: referrals left, failed, successful,
            // then appeals.
            for (int team = 0; team < 2; team++)
            {
                dat.WriteLine(referralsLeft[team]);
                dat.WriteLine(referralsFailed[team]);
                dat.WriteLine(referralsSuccessful[team]);
                dat.WriteLine(appeals[team]);
            }
        }

        /// <summary>
        /// Writes a shorter text form of the innings, starting at the powerplay counts and leaving
        /// out the replay path, ball models, tactical settings, interruptions, lastBowled, fielding
        /// layouts and referral figures. Deserialize reads the same sequence, so the two change
        /// together.
        /// </summary>
        public void Serialize(StringBuilder dat)
        {
            dat.AppendLine(bowlingPowerPlays.ToString());
            dat.AppendLine(battingPowerPlays.ToString());
            dat.AppendLine(t1);
            dat.AppendLine(t2);

            dat.AppendLine(runsPerPatch.Count.ToString());
            for (int i = 0; i < runsPerPatch.Count; i++)
                dat.AppendLine(runsPerPatch[i].ToString());

            dat.AppendLine(wicketsPerPatch.Count.ToString());
            for (int i = 0; i < wicketsPerPatch.Count; i++)
                dat.AppendLine(wicketsPerPatch[i].ToString());

            dat.AppendLine(border2.Count.ToString());
            for (int i = 0; i < border2.Count; i++)
                dat.AppendLine(border2[i]);

            dat.AppendLine(border.Count.ToString());
            for (int i = 0; i < border.Count; i++)
                dat.AppendLine(border[i]);

            dat.AppendLine(fow.Count.ToString());
            for (int i = 0; i < fow.Count; i++)
                dat.AppendLine(fow[i].ToString());

            dat.AppendLine(worm.Count.ToString());
            for (int i = 0; i < worm.Count; i++)
                dat.AppendLine(worm[i].ToString());

            dat.AppendLine(wormWicket.Count.ToString());
            for (int i = 0; i < wormWicket.Count; i++)
                dat.AppendLine(wormWicket[i].ToString());

            dat.AppendLine(battingList.Count.ToString());
            for (int i = 0; i < battingList.Count; i++)
                dat.AppendLine(battingList[i]);

            dat.AppendLine(over.Count.ToString());
            for (int i = 0; i < over.Count; i++)
                over[i].Serialize(dat);

            dat.AppendLine(partnership.Count.ToString());
            for (int i = 0; i < partnership.Count; i++)
                partnership[i].Serialize(dat);

            dat.AppendLine(batsman.Keys.Count.ToString());
            foreach (string name in batsman.Keys)
            {
                dat.AppendLine(name);
                batsman[name].Serialize(dat);
            }

            dat.AppendLine(bowler.Keys.Count.ToString());
            foreach (string name in bowler.Keys)
            {
                dat.AppendLine(name);
                bowler[name].Serialize(dat);
            }

            currentPartnership.Serialize(dat);
            // Unlike Save, no empty over is substituted for a null currentOver, so it must be set
            // before this call.
            currentOver.Serialize(dat);

            dat.AppendLine(runs.ToString());
            dat.AppendLine(wickets.ToString());
            dat.AppendLine(overs.ToString());
            dat.AppendLine(balls.ToString());
            dat.AppendLine(facing.ToString());
            dat.AppendLine(validBalls.ToString());
            dat.AppendLine(lastFacing.ToString());
            dat.AppendLine(lastWicket);
            dat.AppendLine(batsman1);
            dat.AppendLine(batsman2);
            dat.AppendLine(bowler1);
            dat.AppendLine(lastBowler);
            dat.AppendLine((overEnd ? 0 : 1).ToString());

            dat.AppendLine(slog.Count.ToString());
            for (int i = 0; i < slog.Count; i++)
                dat.AppendLine(slog[i][0] + "," + slog[i][1]);

            if (lastBall == null)
                lastBall = new BallStatistics();

            lastBall.Serialize(dat);
        }

        /// <summary>
        /// Reads a save written by Save in the same order; version is passed to the batter and
        /// bowler readers. Each count line decides how many of the following lines belong to its
        /// block, so one misplaced field shifts everything after it.
        /// </summary>
        public void Read(FastFileReader dat, int version = 1000)
        {
            ReplayFile = dat.ReadLine();

            // When a .sv copy exists it replaces the replay file, returning it to its state at
            // save time; a failed delete or copy is ignored.
            if (!string.IsNullOrEmpty(ReplayFile) && File.Exists(ReplayFile + ".sv"))
            {
                try
                {
                    if (File.Exists(ReplayFile))
                        File.Delete(ReplayFile);

                    File.Copy(ReplayFile + ".sv", ReplayFile);
                }
                catch (Exception)
                {
                }
            }

            // The ball object first rebuilds both models from scratch; saved colours and vertices
            // are then written over them.
            int count = int.Parse(dat.ReadLine());

            var ballObject = GameObject.Ball.Instance(Instance);
            ballObject.Model = null;
            ballObject.Model2 = null;
            ballObject.CreateModel();

            if (count > 0)
            {
                // The list is sized to the count first so each parsed line can be stored by index.
                ballObject.Model.baseColour = new List<Colour>();
                while (ballObject.Model.baseColour.Count < count)
                    ballObject.Model.baseColour.Add(new Colour());

                for (int i = 0; i < count; i++)
                {
                    string[] parts = dat.ReadLine().Split(';');
                    Colour colour = new Colour();
                    colour.Red = float.Parse(parts[0]);
                    colour.Green = float.Parse(parts[1]);
                    colour.Blue = float.Parse(parts[2]);
                    ballObject.Model.baseColour[i] = colour;
                }
            }

            count = int.Parse(dat.ReadLine());

            if (count > 0)
            {
                ballObject.Model.Vertex = new List<Vector3D>();
                while (ballObject.Model.Vertex.Count < count)
                    ballObject.Model.Vertex.Add(new Vector3D());

                for (int i = 0; i < count; i++)
                {
                    string[] parts = dat.ReadLine().Split(';');
                    Vector3D vertex = new Vector3D();
                    vertex.X = float.Parse(parts[0]);
                    vertex.Y = float.Parse(parts[1]);
                    vertex.Z = float.Parse(parts[2]);
                    ballObject.Model.Vertex[i] = vertex;
                }
            }

            count = int.Parse(dat.ReadLine());

            if (count > 0)
            {
                ballObject.Model2.baseColour = new List<Colour>();
                while (ballObject.Model2.baseColour.Count < count)
                    ballObject.Model2.baseColour.Add(new Colour());

                for (int i = 0; i < count; i++)
                {
                    string[] parts = dat.ReadLine().Split(';');
                    Colour colour = new Colour();
                    colour.Red = float.Parse(parts[0]);
                    colour.Green = float.Parse(parts[1]);
                    colour.Blue = float.Parse(parts[2]);
                    ballObject.Model2.baseColour[i] = colour;
                }
            }

            count = int.Parse(dat.ReadLine());

            if (count > 0)
            {
                ballObject.Model2.Vertex = new List<Vector3D>();
                while (ballObject.Model2.Vertex.Count < count)
                    ballObject.Model2.Vertex.Add(new Vector3D());

                for (int i = 0; i < count; i++)
                {
                    string[] parts = dat.ReadLine().Split(';');
                    Vector3D vertex = new Vector3D();
                    vertex.X = float.Parse(parts[0]);
                    vertex.Y = float.Parse(parts[1]);
                    vertex.Z = float.Parse(parts[2]);
                    ballObject.Model2.Vertex[i] = vertex;
                }
            }

            // Built again so the models reflect the restored colours and vertices.
            ballObject.CreateModel();

            softness = float.Parse(dat.ReadLine());
            WasSimulated = int.Parse(dat.ReadLine());
            cloneField = int.Parse(dat.ReadLine());
            bowlingPowerPlays = int.Parse(dat.ReadLine());
            battingPowerPlays = int.Parse(dat.ReadLine());
            simulated = dat.ReadLine().CompareTo("1") == 0;
            autoBattingLineup = dat.ReadLine().CompareTo("1") == 0;
            autoBowlingLineup = dat.ReadLine().CompareTo("1") == 0;
            autoFielding = dat.ReadLine().CompareTo("1") == 0;
            autoDecisions = dat.ReadLine().CompareTo("1") == 0;
            battingAggression = int.Parse(dat.ReadLine());
            bowlingAggression = int.Parse(dat.ReadLine());
            fieldAggression = int.Parse(dat.ReadLine());
            runningAggression = int.Parse(dat.ReadLine());
            keepStrike = dat.ReadLine().CompareTo("1") == 0;
            takeQuickSingle = dat.ReadLine().CompareTo("1") == 0;
            bowlingLine = int.Parse(dat.ReadLine());
            bowlingLength = int.Parse(dat.ReadLine());

            // A line "A" means the layout with the crease value; any other line is already the
            // field-aggression count.
            string marker = dat.ReadLine();

            if (marker == "A")
            {
                bowlingCrease = int.Parse(dat.ReadLine());

                count = int.Parse(dat.ReadLine());
                sBowlingCrease = new Dictionary<string, int>();
                for (int i = 0; i < count; i++)
                {
                    string key = dat.ReadLine();
                    int value = int.Parse(dat.ReadLine());
                    sBowlingCrease.Add(key, value);
                }

                count = int.Parse(dat.ReadLine());
            }
            else
            {
                count = int.Parse(marker);
            }

            // These two dictionaries are replaced, but the ones after them are added to in place,
            // where Add throws on a name already present; Read therefore needs an instance whose
            // dictionaries are still empty.
            sFieldAggression = new Dictionary<string, int>();
            for (int i = 0; i < count; i++)
            {
                string key = dat.ReadLine();
                int value = int.Parse(dat.ReadLine());
                sFieldAggression.Add(key, value);
            }

            count = int.Parse(dat.ReadLine());
            sBattingAggression = new Dictionary<string, int>();
            for (int i = 0; i < count; i++)
            {
                string key = dat.ReadLine();
                int value = int.Parse(dat.ReadLine());
                sBattingAggression.Add(key, value);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string key = dat.ReadLine();
                int value = int.Parse(dat.ReadLine());
                sRunningAggression.Add(key, value);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string key = dat.ReadLine();
                bool value = dat.ReadLine().CompareTo("1") == 0;
                sKeepStrike.Add(key, value);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string key = dat.ReadLine();
                bool value = dat.ReadLine().CompareTo("1") == 0;
                sTakeQuickSingle.Add(key, value);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string key = dat.ReadLine();
                int value = int.Parse(dat.ReadLine());
                sBowlingAggression.Add(key, value);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string key = dat.ReadLine();
                int value = int.Parse(dat.ReadLine());
                sBowlingLine.Add(key, value);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string key = dat.ReadLine();
                int value = int.Parse(dat.ReadLine());
                sBowlingLength.Add(key, value);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string key = dat.ReadLine();
                bool value = dat.ReadLine().CompareTo("1") == 0;
                sUp.Add(key, value);
            }

            t1 = dat.ReadLine();
            t2 = dat.ReadLine();

            // The patch lists, fow, worm, wormWicket, batting list, overs, partnerships and player
            // dictionaries are appended to rather than replaced, which also calls for a fresh
            // instance.
            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                runsPerPatch.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                wicketsPerPatch.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            border2 = new List<string>();
            for (int i = 0; i < count; i++)
                border2.Add(dat.ReadLine());

            count = int.Parse(dat.ReadLine());
            border = new List<string>();
            for (int i = 0; i < count; i++)
                border.Add(dat.ReadLine());

            count = int.Parse(dat.ReadLine());
            interruptionOver = new List<int>();
            for (int i = 0; i < count; i++)
                interruptionOver.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            interruptionWickets = new List<int>();
            for (int i = 0; i < count; i++)
                interruptionWickets.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            interruptionTime = new List<int>();
            for (int i = 0; i < count; i++)
                interruptionTime.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            interruptionLeft = new List<int>();
            for (int i = 0; i < count; i++)
                interruptionLeft.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                fow.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                worm.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                wormWicket.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                battingList.Add(dat.ReadLine());

            // Each over, partnership and player record reads its own lines; the counts written by
            // Save say how many to read.
            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                OverStatistics o = new OverStatistics();
                o.Read(dat);
                over.Add(o);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                PartnershipStatistics p = new PartnershipStatistics();
                p.Read(dat);
                partnership.Add(p);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string name = dat.ReadLine();
                BatsmanStatistics stats = new BatsmanStatistics();
                stats.Read(name, dat, version);
                batsman.Add(name, stats);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string name = dat.ReadLine();
                BowlerStatistics stats = new BowlerStatistics();
                stats.Read(dat, version);
                bowler.Add(name, stats);
            }

            // Read into the objects the constructor created.
            currentPartnership.Read(dat);
            currentOver.Read(dat);

            runs = int.Parse(dat.ReadLine());
            wickets = int.Parse(dat.ReadLine());
            overs = int.Parse(dat.ReadLine());
            balls = int.Parse(dat.ReadLine());
            facing = int.Parse(dat.ReadLine());
            validBalls = int.Parse(dat.ReadLine());
            lastFacing = int.Parse(dat.ReadLine());
            lastWicket = dat.ReadLine();
            batsman1 = dat.ReadLine();
            batsman2 = dat.ReadLine();
            bowler1 = dat.ReadLine();
            lastBowler = dat.ReadLine();

            // 0 on disk means the over had just ended.
            int overEndFlag = int.Parse(dat.ReadLine());
            overEnd = overEndFlag == 0;

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string[] parts = dat.ReadLine().Split(',');

                // Lines without a comma are skipped rather than stored.
                if (parts.Length > 1)
                    slog.Add(new int[] { int.Parse(parts[0]), int.Parse(parts[1]) });
            }

            count = int.Parse(dat.ReadLine());
            // lastBowled, simpleField, intermField and the referral arrays are rebuilt from
            // scratch, so their earlier contents do not matter.
            lastBowled = new Dictionary<string, int>();
            for (int i = 0; i < count; i++)
            {
                string name = dat.ReadLine();
                int value = int.Parse(dat.ReadLine());
                lastBowled.Add(name, value);
            }

            lastBall = new BallStatistics();
            lastBall.Read(dat);

            count = int.Parse(dat.ReadLine());

            if (GameInstance.VERBOSE)
                GameInstance.NOPLn(count);

            // Saved positions are two-dimensional; Z becomes 0.
            simpleField = new List<Vector3D>();
            for (int i = 0; i < count; i++)
            {
                string[] parts = dat.ReadLine().Split(',');
                simpleField.Add(new Vector3D(float.Parse(parts[0]), float.Parse(parts[1]), 0f));
            }

            intermField = new Dictionary<string, List<Vector3D>>();
            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string name = dat.ReadLine();
                intermField.Add(name, new List<Vector3D>());

                int positions = int.Parse(dat.ReadLine());
                for (int j = 0; j < positions; j++)
                {
                    string[] parts = dat.ReadLine().Split(',');
                    intermField[name].Add(new Vector3D(float.Parse(parts[0]), float.Parse(parts[1]), 0f));
                }
            }

            // New two-slot arrays receive the figures in the same interleaved order Save used.
            referralsFailed = new int[2];
            referralsLeft = new int[2];
            referralsSuccessful = new int[2];
            appeals = new int[2];

            for (int team = 0; team < 2; team++)
            {
                referralsLeft[team] = int.Parse(dat.ReadLine());
                referralsFailed[team] = int.Parse(dat.ReadLine());
                referralsSuccessful[team] = int.Parse(dat.ReadLine());
                appeals[team] = int.Parse(dat.ReadLine());
            }
        }

        /// <summary>
        /// Reads what Serialize wrote, in the same order. Like Read it appends to the lists and
        /// dictionaries it does not recreate, so it expects a freshly constructed instance.
        /// </summary>
        public void Deserialize(StringReader dat)
        {
            bowlingPowerPlays = int.Parse(dat.ReadLine());
            battingPowerPlays = int.Parse(dat.ReadLine());
            t1 = dat.ReadLine();
            t2 = dat.ReadLine();

            int count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                runsPerPatch.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                wicketsPerPatch.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            border2 = new List<string>();
            for (int i = 0; i < count; i++)
                border2.Add(dat.ReadLine());

            count = int.Parse(dat.ReadLine());
            border = new List<string>();
            for (int i = 0; i < count; i++)
                border.Add(dat.ReadLine());

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                fow.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                worm.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                wormWicket.Add(int.Parse(dat.ReadLine()));

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
                battingList.Add(dat.ReadLine());

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                OverStatistics o = new OverStatistics();
                o.Deserialize(dat);
                over.Add(o);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                PartnershipStatistics p = new PartnershipStatistics();
                p.Deserialize(dat);
                partnership.Add(p);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string name = dat.ReadLine();
                BatsmanStatistics stats = new BatsmanStatistics();
                stats.Deserialize(dat);
                batsman.Add(name, stats);
            }

            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string name = dat.ReadLine();
                BowlerStatistics stats = new BowlerStatistics();
                stats.Deserialize(dat);
                bowler.Add(name, stats);
            }

            // Filled in place, so both objects must exist.
            currentPartnership.Deserialize(dat);
            currentOver.Deserialize(dat);

            runs = int.Parse(dat.ReadLine());
            wickets = int.Parse(dat.ReadLine());
            overs = int.Parse(dat.ReadLine());
            balls = int.Parse(dat.ReadLine());
            facing = int.Parse(dat.ReadLine());
            validBalls = int.Parse(dat.ReadLine());
            lastFacing = int.Parse(dat.ReadLine());
            lastWicket = dat.ReadLine();
            batsman1 = dat.ReadLine();
            batsman2 = dat.ReadLine();
            bowler1 = dat.ReadLine();
            lastBowler = dat.ReadLine();

            int overEndFlag = int.Parse(dat.ReadLine());
            overEnd = overEndFlag == 0;

            // Each slog line must hold two comma-separated integers; there is no check on the
            // number of parts here.
            count = int.Parse(dat.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string[] parts = dat.ReadLine().Split(',');
                slog.Add(new int[] { int.Parse(parts[0]), int.Parse(parts[1]) });
            }

            lastBall = new BallStatistics();
            lastBall.Deserialize(dat);
        }

        /// <summary>
        /// Appeals of the slot given by over.Count % 2 divided by all deliveries so far, the
        /// current over included. Example: appeals {2, 3}, seven completed overs and 45 deliveries
        /// give 3 / 45, about 0.067.
        /// </summary>
        public float GetAppealsRatio()
        {
            if (Balls <= 0)
                return 0f;

            return (float)appeals[over.Count % 2] / (float)Balls;
        }

        /// <summary>
        /// A roll between 0 and 1 shaped by a power: one uniform draw, or for type 3 the mean of
        /// five, raised to ratio plus power2 - power clamped to ±0.5, with the exponent kept at 0.1
        /// or more. Example: roll 0.5, ratio 1 and a difference of 0.8 clamped to 0.5 give 0.5^1.5,
        /// about 0.354.
        /// </summary>
        public float EdgeRoll(float power, float power2, float ratio, int type)
        {
            float roll = 0f;
            // Averaging five draws keeps the roll nearer 0.5 than a single draw does.
            int samples = type == 3 ? 5 : 1;

            for (int i = 0; i < samples; i++)
                roll += (float)r.NextDouble();

            roll /= samples;

            float bias = power2 - power;

            if (bias > 0.5f)
                bias = 0.5f;
            if (bias < -0.5f)
                bias = -0.5f;

            return (float)Math.Pow(roll, Math.Max(0.1f, ratio + bias));
        }

        /// <summary>
        /// Raises one uniform draw to 1 - bias - ratio, bias being power2 - power clamped to ±0.25.
        /// There is no lower limit on the exponent: ratio + bias of 1 gives exponent 0 and a result
        /// of 1. Example: draw 0.64, ratio 0.5, equal powers give 0.64^0.5 = 0.8.
        /// </summary>
        public float LateEdgeRoll(float power, float power2, float ratio)
        {
            float roll = (float)r.NextDouble();
            float bias = power2 - power;

            if (bias > 0.25f)
                bias = 0.25f;
            if (bias < -0.25f)
                bias = -0.25f;

            return (float)Math.Pow(roll, 1f - bias - ratio);
        }

        /// <summary>
        /// Powers above 1 favour small results and powers below 1 large ones; power 2 turns a draw
        /// of 0.5 into 0.25.
        /// </summary>
        public float EdgeRoll2(float power)
        {
            return (float)Math.Pow(r.NextDouble(), power);
        }

        /// <summary>
        /// Copies the entries of the live bowler and batter dictionaries into new dictionaries
        /// under the same keys, for Restore to bring back.
        /// </summary>
        public void Backup()
        {
            PrevBowlerStats = new Dictionary<string, BowlerStatistics>();
            PrevBatsmanStats = new Dictionary<string, BatsmanStatistics>();

            foreach (string name in Bowler.Keys)
                PrevBowlerStats.Add(name, Bowler[name]);

            foreach (string name in Batsman.Keys)
                PrevBatsmanStats.Add(name, Batsman[name]);
        }

        /// <summary>
        /// Makes the dictionaries from the last Backup the live ones; a second Restore without a
        /// new Backup hands back the same dictionaries.
        /// </summary>
        public void Restore()
        {
            Batsman = PrevBatsmanStats;
            Bowler = PrevBowlerStats;
        }

        /// <summary>
        /// Only drops the GameInstance reference; members that read Instance, such as FindPosition,
        /// WindowRunRate and CopyArcs, need it set.
        /// </summary>
        public void Dispose()
        {
            Instance = null;
        }

        public string Team1
        {
            get { return t1; }
            set { t1 = value; }
        }

        public string Team2
        {
            get { return t2; }
            set { t2 = value; }
        }

        /// <summary>
        /// BattingOrder is backed by border2 and BowlingOrder by border.
        /// </summary>
        public List<string> BattingOrder
        {
            get { return border2; }
            set { border2 = value; }
        }

        public List<string> BowlingOrder
        {
            get { return border; }
            set { border = value; }
        }

        /// <summary>
        /// Resets the over counters and gives each batting-team player who already has statistics a
        /// 0 RunsScored entry per field position. Dictionary.Add throws on a duplicate key, so
        /// those maps must not yet hold the positions.
        /// </summary>
        public void Fix(GameInstance instance)
        {
            validBalls = 0;
            facing = 0;

            foreach (string player in TeamManager.Instance.TeamList[instance.BattingTeam].Players)
            {
                if (batsman.ContainsKey(player))
                {
                    BatsmanStatistics stats = batsman[player];

                    foreach (string position in FieldSettingManager.Instance.Position.Keys)
                        stats.RunsScored.Add(position, 0f);
                }
            }
        }

        /// <summary>
        /// Resets the counters and creates statistics for every player of the batting and bowling
        /// teams named on the instance, skipping a team the TeamManager does not list.
        /// </summary>
        public void Start()
        {
            validBalls = 0;
            facing = 0;

            if (TeamManager.Instance.TeamList.ContainsKey(Instance.BattingTeam))
            {
                foreach (string player in TeamManager.Instance.TeamList[Instance.BattingTeam].Players)
                {
                    // An object is built for every player but kept only for names not yet present,
                    // so existing batters keep their figures.
                    BatsmanStatistics stats = new BatsmanStatistics();

                    foreach (string position in FieldSettingManager.Instance.Position.Keys)
                        stats.RunsScored.Add(position, 0f);

                    if (!batsman.ContainsKey(player))
                        batsman.Add(player, stats);
                }
            }

            if (TeamManager.Instance.TeamList.ContainsKey(Instance.BowlingTeam))
            {
                foreach (string player in TeamManager.Instance.TeamList[Instance.BowlingTeam].Players)
                {
                    BowlerStatistics stats = new BowlerStatistics();

                    if (!bowler.ContainsKey(player))
                        bowler.Add(player, stats);
                }
            }
        }

        public bool OverEnd
        {
            get { return overEnd; }
            set { overEnd = value; }
        }

        public List<int> WormWicket
        {
            get { return wormWicket; }
            set { wormWicket = value; }
        }

        public List<int> Manhattan
        {
            get { return manhattan; }
            set { manhattan = value; }
        }

        public List<int> Worm
        {
            get { return worm; }
            set { worm = value; }
        }

        public List<string> BattingList
        {
            get { return battingList; }
            set { battingList = value; }
        }

        public List<OverStatistics> Over
        {
            get { return over; }
            set { over = value; }
        }

        public List<PartnershipStatistics> Partnership
        {
            get { return partnership; }
            set { partnership = value; }
        }

        public Dictionary<string, BatsmanStatistics> Batsman
        {
            get { return batsman; }
            set { batsman = value; }
        }

        /// <summary>
        /// Builds the bowler's latest spell: finds the newest completed over whose first ball's
        /// intro names the bowler before " to ", then collects that over and every second one
        /// before it until an intro names someone else. Intros that are empty or lack " to " do not
        /// end the walk. Example: matches at overs 9, 7 and 5, another name at 3, give three overs;
        /// no match gives none.
        /// </summary>
        public BowlerStatistics GetLastSpell(string name)
        {
            BowlerStatistics spell = new BowlerStatistics();
            int index = -1;

            for (int i = Over.Count - 1; i >= 0; i--)
            {
                string intro = Over[i].Ball[0].Intro;

                if (intro.Length > 0 && intro.IndexOf(" to ") != -1 && intro.Remove(intro.IndexOf(" to ")) == name)
                {
                    index = i;
                    break;
                }
            }

            while (index >= 0)
            {
                string intro = Over[index].Ball[0].Intro;

                if (intro.Length > 0 && intro.IndexOf(" to ") != -1 && intro.Remove(intro.IndexOf(" to ")) != name)
                    break;

                spell.Over.Add(Over[index]);
                index -= 2;
            }

            // Recalculate turns the collected overs into the spell's figures.
            spell.Recalculate();

            return spell;
        }

        public Dictionary<string, BowlerStatistics> Bowler
        {
            get { return bowler; }
            set { bowler = value; }
        }

        public string Batter1
        {
            get { return batsman1; }
            set { batsman1 = value; }
        }

        public string Batter2
        {
            get { return batsman2; }
            set { batsman2 = value; }
        }

        public string LastBowler
        {
            get { return lastBowler; }
            set { lastBowler = value; }
        }

        public string Bowler1
        {
            get { return bowler1; }
            set { bowler1 = value; }
        }

        public int Runs
        {
            get { return runs; }
            set { runs = value; }
        }

        public int Wickets
        {
            get { return wickets; }
            set { wickets = value; }
        }

        public int Facing
        {
            get { return facing; }
            set { facing = value; }
        }

        public int OFacing { get; set; }

        public PartnershipStatistics CurrentPartnership
        {
            get { return currentPartnership; }
            set { currentPartnership = value; }
        }

        /// <summary>
        /// A net balance over completed overs, not a plain count: each dot, wicket, wide or no-ball
        /// kind adds 1, each scoring ball, bye or leg bye takes 1 away and one more for more than 3
        /// runs. Example: dot, dot, four, wide gives 1 + 1 - 2 + 1 = 1; the result can fall below
        /// zero.
        /// </summary>
        public int Dots
        {
            get
            {
                int count = 0;

                for (int i = 0; i < over.Count; i++)
                {
                    for (int j = 0; j < over[i].Ball.Count; j++)
                    {
                        switch (over[i].Ball[j].Result)
                        {
                            case BallStatistics.BallResult.Dot:
                            case BallStatistics.BallResult.Wide:
                            case BallStatistics.BallResult.FourWides:
                            case BallStatistics.BallResult.NoBall:
                            case BallStatistics.BallResult.FourNoBalls:
                            case BallStatistics.BallResult.Wicket:
                            case BallStatistics.BallResult.WideLegBye:
                            case BallStatistics.BallResult.WideBye:
                            case BallStatistics.BallResult.NoBallLegBye:
                            case BallStatistics.BallResult.NoBallBye:
                                count++;
                                break;

                            // A scoring result of 0 runs still takes 1 away.
                            case BallStatistics.BallResult.Default:
                            case BallStatistics.BallResult.Bye:
                            case BallStatistics.BallResult.LegBye:
                                count--;
                                if (over[i].Ball[j].Runs > 3)
                                    count--;
                                break;
                        }
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// _wd when positive; otherwise completed overs only, one for each Wide or WideBye and five
        /// for FourWides. Example: two Wides and one FourWides give 7.
        /// </summary>
        public int Wides
        {
            get
            {
                if (_wd > 0)
                    return _wd;

                int count = 0;

                for (int i = 0; i < over.Count; i++)
                {
                    for (int j = 0; j < over[i].Ball.Count; j++)
                    {
                        switch (over[i].Ball[j].Result)
                        {
                            case BallStatistics.BallResult.Wide:
                            case BallStatistics.BallResult.WideBye:
                                count++;
                                break;

                            case BallStatistics.BallResult.FourWides:
                                count += 5;
                                break;
                        }
                    }
                }

                return count;
            }
            set { _wd = value; }
        }

        /// <summary>
        /// _nb when positive; otherwise completed overs only, one for each NoBall, NoBallLegBye or
        /// NoBallBye and five for FourNoBalls.
        /// </summary>
        public int NoBalls
        {
            get
            {
                if (_nb > 0)
                    return _nb;

                int count = 0;

                for (int i = 0; i < over.Count; i++)
                {
                    for (int j = 0; j < over[i].Ball.Count; j++)
                    {
                        switch (over[i].Ball[j].Result)
                        {
                            case BallStatistics.BallResult.NoBall:
                            case BallStatistics.BallResult.NoBallLegBye:
                            case BallStatistics.BallResult.NoBallBye:
                                count++;
                                break;

                            case BallStatistics.BallResult.FourNoBalls:
                                count += 5;
                                break;
                        }
                    }
                }

                return count;
            }
            set { _nb = value; }
        }

        /// <summary>
        /// _legByes when positive; otherwise the Runs of every LegBye, WideLegBye and NoBallLegBye
        /// in completed overs.
        /// </summary>
        public int LegByes
        {
            get
            {
                if (_legByes > 0)
                    return _legByes;

                int count = 0;

                for (int i = 0; i < over.Count; i++)
                {
                    for (int j = 0; j < over[i].Ball.Count; j++)
                    {
                        BallStatistics.BallResult result = over[i].Ball[j].Result;

                        if (result == BallStatistics.BallResult.LegBye || result == BallStatistics.BallResult.WideLegBye || result == BallStatistics.BallResult.NoBallLegBye)
                            count += over[i].Ball[j].Runs;
                    }
                }

                return count;
            }
            set { _legByes = value; }
        }

        /// <summary>
        /// _byes when positive; otherwise the Runs of every Bye, WideBye and NoBallBye in completed
        /// overs.
        /// </summary>
        public int Byes
        {
            get
            {
                if (_byes > 0)
                    return _byes;

                int count = 0;

                for (int i = 0; i < over.Count; i++)
                {
                    for (int j = 0; j < over[i].Ball.Count; j++)
                    {
                        BallStatistics.BallResult result = over[i].Ball[j].Result;

                        if (result == BallStatistics.BallResult.Bye || result == BallStatistics.BallResult.WideBye || result == BallStatistics.BallResult.NoBallBye)
                            count += over[i].Ball[j].Runs;
                    }
                }

                return count;
            }
            set { _byes = value; }
        }

        /// <summary>
        /// _extras when positive; otherwise completed overs add 5 for FourWides and FourNoBalls, 1
        /// for each no-ball kind, and the runs of plain byes and leg byes. Example: a Wide with 2
        /// runs, a NoBall and a LegBye of 1 give 3 + 1 + 1 = 5.
        /// </summary>
        public int Extras
        {
            get
            {
                if (_extras > 0)
                    return _extras;

                int count = 0;

                for (int i = 0; i < over.Count; i++)
                {
                    for (int j = 0; j < over[i].Ball.Count; j++)
                    {
                        BallStatistics b = over[i].Ball[j];

                        switch (b.Result)
                        {
                            case BallStatistics.BallResult.Wide:
                            case BallStatistics.BallResult.WideLegBye:
                            case BallStatistics.BallResult.WideBye:
                                // The runs taken off a wide are wides too (AddBall scores 1 + Runs).
                                count += 1 + b.Runs;
                                break;

                            case BallStatistics.BallResult.FourWides:
                            case BallStatistics.BallResult.FourNoBalls:
                                count += 5;
                                break;

                            case BallStatistics.BallResult.NoBall:
                            case BallStatistics.BallResult.NoBallLegBye:
                            case BallStatistics.BallResult.NoBallBye:
                                count++;
                                break;

                            case BallStatistics.BallResult.Bye:
                            case BallStatistics.BallResult.LegBye:
                                count += b.Runs;
                                break;
                        }

                        // A ball flagged IsNoBall whose result is not NoBall or FourNoBalls adds
                        // one more; a flagged NoBallBye therefore counts 2.
                        if (b.IsNoBall && b.Result != BallStatistics.BallResult.NoBall && b.Result != BallStatistics.BallResult.FourNoBalls)
                            count++;
                    }
                }

                return count;
            }
            set { _extras = value; }
        }

        /// <summary>
        /// Absolute difference of two angles in degrees folded into 0 to 180. Example: 350 and 10
        /// give 340, then -20, returned as 20.
        /// </summary>
        public float Diff2(float a1, float a2)
        {
            float difference = Math.Abs(a1 - a2);

            while (difference < -180f)
                difference += 360f;

            while (difference > 180f)
                difference -= 360f;

            return Math.Abs(difference);
        }

        /// <summary>
        /// Names the listed field position nearest a shot given as an angle in degrees and a
        /// distance as a fraction of the boundary radii. Returns an empty string when no positions
        /// are listed.
        /// </summary>
        public string FindPosition(float a, float d, GameInstance Parent, bool spin = false)
        {
            string best = "";
            float bestScore = float.MaxValue;

            // Points are placed around the pitch centre, scaled separately by the boundary's width
            // and height radii.
            float centreX = Pitch.Instance(Instance).Position.X + PitchDescription.PITCH_WIDTH / 2;
            float centreY = Pitch.Instance(Instance).Position.Y + PitchDescription.PITCH_LENGTH / 2;
            float radiusW = Field.Instance(Instance).BoundaryRadiusW;
            float radiusH = Field.Instance(Instance).BoundaryRadiusH;

            float x = centreX + (float)Math.Cos(a / 180f * Math.PI) * d * radiusW;

            // For a left-handed striker the shot's x offset is mirrored across the centre.
            if (PlayerDescriptionManager.Instance.ActiveBatsmanDescription(Parent).BattingHand == PlayerDescription.HandType.Left)
                x = centreX - (float)Math.Cos(a / 180f * Math.PI) * d * radiusW;

            float y = centreY + (float)Math.Sin(a / 180f * Math.PI) * d * radiusH;

            foreach (string position in FieldSettingManager.Instance.Position.Keys)
            {
                float angle = FieldSettingManager.Instance.Position[position][0];
                float distance = FieldSettingManager.Instance.Position[position][1];

                // With spin, slip positions are placed at a quarter of their listed distance.
                if (position.IndexOf("slip") != -1 && spin)
                    distance /= 4f;

                float px = centreX + (float)Math.Cos(angle / 180f * Math.PI) * distance * radiusW;
                float py = centreY + (float)Math.Sin(angle / 180f * Math.PI) * distance * radiusH;

                // Straight-line gap times 1 plus the difference in distance fraction. Example,
                // equal radii: a shot at 0 degrees and 0.5 is 0.1 radius from a position at 0
                // degrees, 0.4 (score 0.11) but about 0.087 from one at 10 degrees, 0.5 (score
                // 0.087), so the second wins.
                float score = (float)Math.Sqrt((px - x) * (px - x) + (py - y) * (py - y)) * (1f + Math.Abs(d - distance));

                if (score < bestScore)
                {
                    bestScore = score;
                    best = position;
                }
            }

            return best;
        }

        /// <summary>
        /// Mirrors p's X across the pitch centre line and shifts it 16 units lower, changing p in
        /// place and returning it. Example: centre 100 and X 110 give offset -10 and X 74.
        /// </summary>
        public Vector3D FixPosition(Vector3D p)
        {
            float offset = Pitch.Instance(Instance).Position.X + PitchDescription.PITCH_WIDTH / 2 - p.X;
            p.X = Pitch.Instance(Instance).Position.X + PitchDescription.PITCH_WIDTH / 2 + offset - 16f;
            return p;
        }

        /// <summary>
        /// When a new batter comes in, may store the current field layout for the bowler and seeds
        /// the newcomer's RunsScored from every other batter's.
        /// </summary>
        public void CopyArcs(string bat)
        {
            // Nothing is done in quick simulation or for an empty batter name.
            if (Instance != null && Instance.QuickSim)
                return;

            if (bat.Length == 0)
                return;

            int sources = 0;

            // Runs when the bowling side is not CPU controlled, or in a career with ShouldBowl
            // set.
            if (!TeamManager.Instance.IsCPUBowling(Instance) || Instance.IsCareer && Instance.ShouldBowl)
            {
                // The layout is only captured once a wicket has fallen, mirrored through
                // FixPosition when the batter last out batted left-handed.
                if (!string.IsNullOrEmpty(lastWicket))
                {
                    bool leftHanded = PlayerDescriptionManager.Instance.List[lastWicket].BattingHand == PlayerDescription.HandType.Left;

                    // With CloneField 0 the fielders' original positions are stored under bowler1
                    // for the incoming batter, replacing any earlier list for that pair.
                    if (OptionsManager.Instance.CloneField == 0)
                    {
                        if (lastWicket != null && batsman.ContainsKey(lastWicket) && bowler1 != null && Bowler.ContainsKey(bowler1))
                        {
                            if (!Bowler[bowler1].Field.ContainsKey(bat))
                                Bowler[bowler1].Field.Add(bat, new List<Vector3D>());

                            Bowler[bowler1].Field[bat] = new List<Vector3D>();

                            for (int i = 0; i < Instance.Fielders; i++)
                                Bowler[bowler1].Field[bat].Add(leftHanded ? FixPosition(Instance.Fielder[i].OriginalPosition.Copy()) : Instance.Fielder[i].OriginalPosition.Copy());
                        }
                    }
                    else if (OptionsManager.Instance.CloneField == 2 && lastWicket != null && batsman.ContainsKey(lastWicket) && bowler1 != null && Bowler.ContainsKey(bowler1))
                    {
                        // With CloneField 2 the layout goes into IntermField under bowler1
                        // instead.
                        if (!IntermField.ContainsKey(bowler1))
                            IntermField.Add(bowler1, new List<Vector3D>());

                        IntermField[bowler1] = new List<Vector3D>();

                        for (int i = 0; i < Instance.Fielders; i++)
                            IntermField[bowler1].Add(leftHanded ? FixPosition(Instance.Fielder[i].OriginalPosition.Copy()) : Instance.Fielder[i].OriginalPosition.Copy());
                    }
                }

                // The incoming batter's map receives the sum of every other batter's value per
                // position, creating keys it lacks; batsman must already hold bat.
                foreach (string other in batsman.Keys)
                {
                    if (bat.CompareTo(other) != 0 && batsman[other].RunsScored != null)
                    {
                        sources++;

                        foreach (string position in batsman[other].RunsScored.Keys)
                        {
                            bool capped = TeamManager.Instance.IsCPUBowling(Instance) && !Instance.ShouldBowl;
                            float value = capped ? Math.Min(4f, batsman[other].RunsScored[position]) : batsman[other].RunsScored[position];

                            if (!batsman[bat].RunsScored.ContainsKey(position))
                                batsman[bat].RunsScored.Add(position, value);
                            else
                                batsman[bat].RunsScored[position] += value;
                        }
                    }
                }

                // When at least one other batter contributed, values strictly between 0 and 1 are
                // raised to 1.
                if (sources > 0)
                {
                    List<string> positions = new List<string>(batsman[bat].RunsScored.Keys);

                    for (int i = 0; i < positions.Count; i++)
                    {
                        float value = batsman[bat].RunsScored[positions[i]];

                        if (value < 1f && value > 0f)
                            batsman[bat].RunsScored[positions[i]] = 1f;
                    }
                }
            }
        }

        /// <summary>
        /// Overs as a decimal fraction of legal balls, not cricket notation. Example: 57 valid
        /// balls give 9 + 3/6 = 9.5.
        /// </summary>
        public float ToFloat
        {
            get
            {
                int validCount = 0;

                for (int i = 0; i < over.Count; i++)
                    validCount += over[i].ValidBalls;

                if (currentOver != null && currentOver.ValidBalls > 0)
                    validCount += currentOver.ValidBalls;

                int completeOvers = validCount / 6;
                validCount %= 6;

                return completeOvers + validCount / 6f;
            }
        }

        /// <summary>
        /// Overs in cricket notation, whole overs then a dot and the extra balls. Example: 57 valid
        /// balls give "9.3", 54 give "9"; max 50 caps the count and gives "8.2".
        /// </summary>
        public string Summary(int max = -1)
        {
            int validCount = 0;

            for (int i = 0; i < over.Count; i++)
                validCount += over[i].ValidBalls;

            // The current over counts here only while it is not already in the list.
            if (currentOver != null && currentOver.ValidBalls > 0 && !over.Contains(currentOver))
                validCount += currentOver.ValidBalls;

            if (max != -1)
                validCount = Math.Min(max, validCount);

            int completeOvers = validCount / 6;
            validCount %= 6;

            string summary = completeOvers.ToString();

            if (validCount > 0)
                summary = summary + "." + validCount;

            return summary;
        }

        /// <summary>
        /// Records one delivery for a batter: Wheel sector and Breakdown counts, the ball path
        /// under ScoringShots, and weights in RunsScored for positions near where the ball ended.
        /// It decays old weights, finds the nearest position and shares credit among positions
        /// within 30 degrees, scaled by a damped run rate. The partner gets the same credit when
        /// both bat with the same hand.
        /// </summary>
        private void UpdateArcs(string bat, int runs, float atrophy, int mode, int overs, float runrate, GameInstance instance)
        {
            string partner = bat.CompareTo(Batter1) == 0 ? Batter2 : Batter1;
            float direction = GameObject.Ball.Instance(instance).Direction;
            float distance = GameObject.Ball.Instance(instance).Distance;

            // Shots worth under two runs are placed half-way to the boundary.
            if (runs < 2)
                distance = 0.5f;

            // Eight sectors of 45 degrees. Example: 100 degrees gives 2.22, sector 2; 360 wraps to
            // 0. A sector holding -1 is left unchanged.
            int sector = (int)(direction / 360f * 8f) % 8;

            // The key is made even for 0, but the count only rises for runs above 0; AddBall
            // counts zeros itself.
            if (!batsman[bat].Breakdown.ContainsKey(runs))
                batsman[bat].Breakdown.Add(runs, 0);

            if (batsman[bat].Wheel[sector] != -1)
                batsman[bat].Wheel[sector] += runs;

            if (runs > 0)
                batsman[bat].Breakdown[runs]++;

            if (GameInstance.VERBOSE)
                GameInstance.NOPLn(runs + " : " + batsman[bat].Breakdown[runs]);

            if (runs > 0)
            {
                if (!batsman[bat].ScoringShots.ContainsKey(runs))
                    batsman[bat].ScoringShots.Add(runs, new List<List<Vector3D>>());

                batsman[bat].ScoringShots[runs].Add(GameObject.Ball.Instance(instance).Path);
            }

            bool rightHanded = PlayerDescriptionManager.Instance.ActiveBatsmanDescription(instance).BattingHand == PlayerDescription.HandType.Right;
            bool groundShot = false;
            float fullDistance = distance;

            // Ground shots under four runs that went beyond half-way are limited to 0.5 for
            // positioning, while fullDistance keeps the real distance for the weighting below.
            if (runs < 4 && !GameObject.Ball.Instance(instance).InAir && distance > 0.5f)
            {
                distance = Math.Min(distance, 0.5f);
                groundShot = true;
            }

            float radiusW = Field.Instance(Instance).BoundaryRadiusW;
            float radiusH = Field.Instance(Instance).BoundaryRadiusH;

            // First estimate: the pitch position moved along the shot direction, mirrored in x for
            // a left-hander.
            float x = Pitch.Instance(Instance).Position.X;
            float y = Pitch.Instance(Instance).Position.Y + (float)Math.Sin(direction / 180f * Math.PI) * distance * radiusH;

            if (rightHanded)
                x += (float)Math.Cos(direction / 180f * Math.PI) * distance * radiusW;
            else
                x -= (float)Math.Cos(direction / 180f * Math.PI) * distance * radiusW;

            Vector3D centre = Pitch.Instance(Instance).Position.Copy();
            centre.X += PitchDescription.PITCH_WIDTH / 2;
            centre.Y += PitchDescription.PITCH_LENGTH / 2;

            List<Vector3D> path = GameObject.Ball.Instance(instance).Path;

            // A recorded path's last point replaces that estimate, mirrored across the pitch
            // centre for a left-hander.
            if (path != null && path.Count > 0)
            {
                x = path[path.Count - 1].X;
                y = path[path.Count - 1].Y;

                if (!rightHanded)
                {
                    float offset = (x - centre.X) / radiusW;
                    x = centre.X - offset * radiusW;
                }
            }

            // The point is scaled by the radii and reduced to unit length before the position
            // search.
            x /= radiusW;
            y /= radiusH;

            float length = (float)Math.Sqrt(x * x + y * y);

            if (length > 0f)
            {
                x /= length;
                y /= length;
            }

            List<string> positions = new List<string>(batsman[bat].RunsScored.Keys);

            // For atrophy strictly between 0 and 1 on a scoring shot, every weight is scaled by
            // 0.9, 0.85 in Test, or 1 in quick simulation, with a floor of 2 for weights above 1.
            // Example, non-Test: 10 becomes 9, 1.5 becomes 2, 0.8 becomes 0.72.
            if (atrophy < 1f && atrophy > 0f && runs > 0)
            {
                for (int i = 0; i < positions.Count; i++)
                {
                    float floor = 0f;

                    if (batsman[bat].RunsScored[positions[i]] > 1f)
                        floor = 2f;

                    batsman[bat].RunsScored[positions[i]] = Math.Max(floor, batsman[bat].RunsScored[positions[i]] * (instance.QuickSim ? 1f : instance.Mode != GameInstance.GameMode.Test ? 0.9f : 0.85f));
                }
            }

            // Early in the innings a low run rate is damped. Example, mode 0: runrate 8 after 3
            // overs becomes 8 × 0.25 × 3/6 = 1.0, and after 0 overs 8/3; from 6 overs or at 10 and
            // above it is unchanged.
            if (mode == 0 || mode == 1)
            {
                runrate = overs < 6 && runrate < 10f ? (overs > 0 ? runrate * (0.25f * overs / 6f) : runrate / 3f) : runrate;
            }
            else if (mode == 2)
            {
                runrate = overs < 10 && runrate < 7f ? (overs > 0 ? runrate * (0.125f * overs / 10f) : runrate / 2f) : runrate;
            }
            else if (mode == 3)
            {
                runrate = overs < 15 && runrate < 6f ? (overs > 0 ? runrate * (0.1f * overs / 15f) : runrate) : runrate;
            }

            // Boundary credit grows with run rate and, in modes 0 to 2, with overs played.
            // Example, mode 0: runrate 12 after 2 overs gives 2 × 0.667 = 1.33; after 0 overs the
            // factor is 0.
            float boundaryFactor = 1f;

            if (mode == 0 || mode == 1)
                boundaryFactor = Math.Max(1f, runrate / 6f) * Math.Min(1f, overs / 3f);
            else if (mode == 2)
                boundaryFactor = Math.Max(1f, runrate / 6f) * Math.Min(1f, overs / 5f);
            else if (mode == 3)
                boundaryFactor = Math.Max(1f, runrate / 4f);

            // Only fours and sixes use boundaryFactor; shots worth less get 1.
            if (runs < 4)
                boundaryFactor = 1f;

            // Credit for positions at or inside half the radius. Example, mode 2: runrate 9 gives
            // 1.5; rates at or below the divisor give 1.
            float infieldFactor = 1f;

            if (mode == 0 || mode == 1)
                infieldFactor = Math.Max(1f, runrate / 8f);
            else if (mode == 2)
                infieldFactor = Math.Max(1f, runrate / 6f);
            else if (mode == 3)
                infieldFactor = Math.Max(1f, runrate / 4f);

            // Finds the listed position whose scaled point lies closest to the shot; on a tie the
            // first one found is kept.
            string nearest = "";
            float nearestDistance = float.MaxValue;

            foreach (string position in FieldSettingManager.Instance.Position.Keys)
            {
                float angle = FieldSettingManager.Instance.Position[position][0];
                float radius = FieldSettingManager.Instance.Position[position][1];

                float px = (centre.X + (float)Math.Cos(angle / 180f * Math.PI) * radius * radiusW) / radiusW;
                float py = (centre.Y + (float)Math.Sin(angle / 180f * Math.PI) * radius * radiusH) / radiusH;

                float dx = (x - px) / radiusW;
                float dy = (y - py) / radiusH;
                float gap = (float)Math.Sqrt(dx * dx + dy * dy);

                if (gap < nearestDistance)
                {
                    nearestDistance = gap;
                    nearest = position;
                }
            }

            // Nothing is credited when no position exists.
            if (FieldSettingManager.Instance.Position.ContainsKey(nearest))
            {
                float nearestAngle = FieldSettingManager.Instance.Position[nearest][0];

                foreach (string position in FieldSettingManager.Instance.Position.Keys)
                {
                    float angle = FieldSettingManager.Instance.Position[position][0];
                    float radius = FieldSettingManager.Instance.Position[position][1];

                    float px = (centre.X + (float)Math.Cos(angle / 180f * Math.PI) * radius * radiusW) / radiusW;
                    float py = (centre.Y + (float)Math.Sin(angle / 180f * Math.PI) * radius * radiusH) / radiusH;

                    float dx = (x - px) / radiusW;
                    float dy = (y - py) / radiusH;
                    float gap = (float)Math.Sqrt(dx * dx + dy * dy);

                    // Positions within 30 degrees of the nearest share credit. angleWeight falls
                    // from 1 to 0 across that span; distanceWeight is 1 minus the gap difference
                    // from the nearest position.
                    if (Diff2(angle, nearestAngle) <= 30f)
                    {
                        float angleWeight = 1f - Diff2(angle, nearestAngle) / 30f;
                        float distanceWeight = 1f - Math.Abs(gap - nearestDistance);

                        // A ground shot favours positions beyond a quarter of the radius but short
                        // of where the ball really went.
                        if (radius < fullDistance & groundShot && radius > 0.25f)
                            distanceWeight *= 1.25f;

                        float boundaryScale = 1f;

                        // Runs above 4 give positions at or inside half the radius nothing; a four
                        // still credits them.
                        if (runs > 4 && radius <= 0.5f)
                            boundaryScale = 0f;

                        float weight = (angleWeight + distanceWeight) / 2f;

                        // Only positions beyond 0.25 of the radius, or 0.999 in quick simulation,
                        // receive credit. Example: runs 4, weights 0.5 and 0.8 averaging 0.65,
                        // radius 0.9 and boundaryFactor 1.2 give 4 × 0.65 × 1.2 = 3.12.
                        if (radius > (instance.QuickSim ? 0.999f : 0.25f))
                        {
                            float credit = runs * boundaryScale * weight * (radius <= 0.5f ? infieldFactor : boundaryFactor);

                            if (batsman[bat].RunsScored.ContainsKey(position))
                                batsman[bat].RunsScored[position] += credit;

                            // The partner's key must already exist; only credit is added, no key
                            // is created.
                            if (PlayerDescriptionManager.Instance.List[bat].BattingHand == PlayerDescriptionManager.Instance.List[partner].BattingHand && batsman[partner].RunsScored.ContainsKey(position))
                                batsman[partner].RunsScored[position] += credit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the first letter of the first word and the remaining words whole. Example: "First
        /// Last" gives "F Last"; a single word comes back unchanged and null gives an empty string.
        /// </summary>
        public string Strip(string n)
        {
            if (n == null)
                return "";

            string[] parts = n.Split(' ');

            if (parts.Length > 1)
            {
                string stripped = parts[0][0].ToString();

                for (int i = 1; i < parts.Length; i++)
                    stripped = stripped + " " + parts[i];

                return stripped;
            }

            return n;
        }

        /// <summary>
        /// Absolute difference of two angles in radians folded into 0 to π. Example: 6.0 and 0.2
        /// give 5.8, which folds to about 0.483.
        /// </summary>
        public float Diff(float a1, float a2)
        {
            float difference = Math.Abs(a1 - a2);

            while (difference < -Math.PI)
                difference += 6.2831855f;

            while (difference > Math.PI)
                difference -= 6.2831855f;

            return Math.Abs(difference);
        }

        /// <summary>
        /// AddBall moves LastUpdate into PreviousUpdate before stamping the new time, so the pair
        /// holds the times of the last two deliveries.
        /// </summary>
        public DateTime PreviousUpdate {get;set;}
        public DateTime LastUpdate {get;set;}
        public string BallDescr1 {get;set;}
        public string BallDescr2{get;set;}
        public string BatDescr{get;set;}
        public string FieldDescr{get;set;}

        /// <summary>
        /// Splits each entry on '+' and replaces the caller's queue with one commentary sound path
        /// per trimmed part, made of sounds, commentary and part plus ".ogg" joined by
        /// Game.PATH_SEPARATOR. Example: "intro + four" yields two paths, ending intro.ogg and
        /// four.ogg.
        /// </summary>
        public static void TransformQueue(ref Queue<string> queue)
        {
            Queue<string> tq = new Queue<string>();

            while(queue.Count>0)
            {
                string item = queue.Dequeue();
                string[] parts = item.Split('+');

                foreach(var part in parts)
                {
                    tq.Enqueue("sounds"+Game.PATH_SEPARATOR+"commentary"+Game.PATH_SEPARATOR+part.Trim()+".ogg");
                }
            }

            queue = tq;
        }

        /// <summary>
        /// Rebuilds the queue in order, replacing field with newValue in entries that contain it,
        /// and hands the new queue back through the reference.
        /// </summary>
        public static void UpdateQueue(ref Queue<string> queue, string field, string newValue)
        {
            Queue<string> tq = new Queue<string>();

            while(queue.Count>0)
            {
                string item = queue.Dequeue();

                // The containment test ignores case but Replace compares exactly, so an entry
                // matching only in another case is passed on unchanged.
                if(item.ToLower().IndexOf(field.ToLower())!=-1)
                {
                    tq.Enqueue(item.Replace(field, newValue));
                }
                else
                {
                    tq.Enqueue(item);
                }
            }

            queue = tq;
        }

        /// <summary>
        /// Records one delivery. Each result kind updates the five-over patch, partnership, team
        /// and striker figures its own way; then Finish completes the ball. The bowler named on the
        /// instance must have an entry in Bowler, and the ball's Runs may be zeroed here, Finish
        /// writing the given value back.
        /// </summary>
        public void AddBall(BallStatistics ball, int facing1, float atrophy, GameInstance instance, GameStateDeliver _state)
        {
            PreviousUpdate = LastUpdate;
            LastUpdate = DateTime.Now;

            // Wides, byes, leg byes and the five-run penalties clear the batting helper's hit flag
            // when there is one.
            if (ball.Result == BallStatistics.BallResult.Wide || ball.Result == BallStatistics.BallResult.WideBye || ball.Result == BallStatistics.BallResult.WideLegBye || ball.Result == BallStatistics.BallResult.FourWides || ball.Result == BallStatistics.BallResult.FourNoBalls||ball.Result == BallStatistics.BallResult.LegBye||ball.Result == BallStatistics.BallResult.Bye)
            {
                if (_state.battingAux != null)
                    _state.battingAux.hit = false;
            }

            // -1 means use the current strike slot.
            if (facing1 == -1)
                facing1 = facing;

            // Patch index for blocks of five completed overs. Example: 12 overs give patch 2 and
            // lists grown to three entries.
            int over = Over.Count / 5;
            while (runsPerPatch.Count < over + 1)
                runsPerPatch.Add(0);
            while (wicketsPerPatch.Count < over + 1)
                wicketsPerPatch.Add(0);

            bool validBall = false;

            Bowler[instance.Bowler.Name].UpdateBall(ball, instance);
            lastBall = ball;


            // Both current batters must already be in batsman, since their runs are read here
            // before any key check.
            int batsOne = batsman[batsman1].Runs;
            int batsTwo = batsman[batsman2].Runs;

            // Slot 0 is batsman1 and slot 1 batsman2. Balls faced skip every wide kind; shot info
            // skips byes and leg byes.
            if (facing1 == 0)
            {
                if (!batsman.ContainsKey(batsman1))
                    batsman.Add(batsman1, new BatsmanStatistics());
                if (ball.Result != BallStatistics.BallResult.Wide && ball.Result != BallStatistics.BallResult.WideBye && ball.Result != BallStatistics.BallResult.WideLegBye && ball.Result != BallStatistics.BallResult.FourWides)
                    batsman[batsman1].Balls++;
                if(ball.Result!=BallStatistics.BallResult.LegBye && ball.Result!=BallStatistics.BallResult.Bye)
                    batsman[batsman1].AddShotInfo(ball.Shot, instance.Bowler.Name, ball.Runs, GameObject.Ball.Instance(instance).Solid, GameObject.Ball.Instance(instance).Bouncer, instance);
            }
            else if (facing1 == 1)
            {
                if (!batsman.ContainsKey(batsman2))
                    batsman.Add(batsman2, new BatsmanStatistics());
                if (ball.Result != BallStatistics.BallResult.Wide && ball.Result != BallStatistics.BallResult.WideBye && ball.Result != BallStatistics.BallResult.WideLegBye && ball.Result != BallStatistics.BallResult.FourWides)
                    batsman[batsman2].Balls++;
                if(ball.Result!=BallStatistics.BallResult.LegBye && ball.Result!=BallStatistics.BallResult.Bye)
                    batsman[batsman2].AddShotInfo(ball.Shot, instance.Bowler.Name, ball.Runs, GameObject.Ball.Instance(instance).Solid, GameObject.Ball.Instance(instance).Bouncer, instance);
            }

            if (ball.Result == BallStatistics.BallResult.Wicket)
            {
                wicketsPerPatch[over]++;
            }

            // ballRuns keeps the runs as given so Finish can put them back on the ball.
            int ballRuns = ball.Runs;

            if (ball.Result == BallStatistics.BallResult.Wicket)
            {
                // Runs on a wicket ball count only for a run out; otherwise they are zeroed so no
                // total below includes them.
                if (ball.Runs > 0 && ball.Aux.IndexOf("run out") == -1)
                {
                    ball.Runs = 0;
                }
            }

            // Any delivery left with no runs, a zeroed wicket ball included, adds to the striker's
            // count of zeros; any slot other than 0 counts for batsman2.
            if (ball.Runs == 0)
            {
                if (facing1 == 0)
                {
                    if (!batsman[batsman1].Breakdown.ContainsKey(0))
                        batsman[batsman1].Breakdown.Add(0, 0);
                    batsman[batsman1].Breakdown[0]++;
                }
                else
                {
                    if (!batsman[batsman2].Breakdown.ContainsKey(0))
                        batsman[batsman2].Breakdown.Add(0, 0);
                    batsman[batsman2].Breakdown[0]++;
                }
            }

            // Only dots, scoring balls, byes and leg byes raise validBalls and are marked valid.
            // Wicket balls have no case here; Finish handles them.
            switch (ball.Result)
            {
                case BallStatistics.BallResult.Wide:
                    runsPerPatch[over] += 1 + ball.Runs;
                    currentPartnership.Runs += 1 + ball.Runs;
                    runs += 1 + ball.Runs;

                    // In HongKongSixes each wide and no-ball kind is worth one run more: a Wide
                    // with 0 runs adds 2 there and 1 otherwise.
                    if (instance.Mode == GameInstance.GameMode.HongKongSixes)
                    {
                        this.runs++;
                        runsPerPatch[over]++;
                        this.currentPartnership.Runs++;
                    }

                    // The partnership counts every delivery, wides included.
                    currentPartnership.Balls++;

                    validBall = false;

                    break;

                // A no-ball gives the team the penalty plus runs and credits the striker with the
                // runs, with the same milestone, partnership, arc and boundary updates a scoring
                // ball gets.
                case BallStatistics.BallResult.NoBall:
                    runsPerPatch[over] += ball.Runs + 1;
                    currentPartnership.Runs += ball.Runs + 1;
                    currentPartnership.Balls++;
                    runs += ball.Runs + 1;

                    if (instance.Mode == GameInstance.GameMode.HongKongSixes)
                    {
                        this.runs++;
                        runsPerPatch[over]++;
                        this.currentPartnership.Runs++;
                    }

                    validBall = false;

                    if (facing1 == 0)
                    {
                        if (batsman[batsman1].Runs < 50 && batsman[batsman1].Runs + ball.Runs >= 50)
                        {
                            batsman[batsman1].BallsFor50 = batsman[batsman1].Balls + 1;
                        }
                        if (batsman[batsman1].Runs < 100 && batsman[batsman1].Runs + ball.Runs >= 100)
                        {
                            batsman[batsman1].BallsFor100 = batsman[batsman1].Balls + 1;
                        }

                        // Next multiple of 50 above the current score. Example: 47 plus 4 gives
                        // 50, and 51 reaches it, so "50 RUNS" is shown outside quick simulation;
                        // 100 plus 4 aims at 150 and shows nothing.
                        int nextFifty = (batsman[batsman1].Runs / 50 + 1) * 50;

                        if (batsman[batsman1].Runs < nextFifty && batsman[batsman1].Runs + ball.Runs >= nextFifty && !instance.QuickSim)
                        {
                            var state = new GameStateCelebrate(facing1, nextFifty + " RUNS");
                            state.Parent = instance;
                            state.Show();
                        }

                        batsman[batsman1].Runs += ball.Runs;

                        // Partnership runs go to Runs1 when this striker is the partnership's
                        // Batter1, otherwise to Runs2.
                        if (currentPartnership.Batter1.CompareTo(batsman1) == 0)
                        {
                            currentPartnership.Runs1 += ball.Runs;
                        }
                        else
                        {
                            currentPartnership.Runs2 += ball.Runs;
                        }

                        // UpdateArcs receives RunRate after this ball's runs were added to the
                        // team.
                        UpdateArcs(batsman1, ball.Runs, atrophy, (int)instance.Mode, Over.Count, RunRate, instance);

                        batsman[batsman1].AddRatio(PlayerDescriptionManager.Instance.List[batsman1].BattingHand == PlayerDescription.HandType.Right, GameObject.Ball.Instance(instance).Direction, ball.Runs);

                        if (ball.Runs == 4)
                            batsman[batsman1].Fours++;
                        else if (ball.Runs == 6)
                            batsman[batsman1].Sixes++;
                    }
                    else if (facing1 == 1)
                    {
                        if (batsman[batsman2].Runs < 50 && batsman[batsman2].Runs + ball.Runs >= 50)
                        {
                            batsman[batsman2].BallsFor50 = batsman[batsman2].Balls + 1;
                        }
                        if (batsman[batsman2].Runs < 100 && batsman[batsman2].Runs + ball.Runs >= 100)
                        {
                            batsman[batsman2].BallsFor100 = batsman[batsman2].Balls + 1;
                        }

                        int nextFifty = (batsman[batsman2].Runs / 50 + 1) * 50;

                        if (batsman[batsman2].Runs < nextFifty && batsman[batsman2].Runs + ball.Runs >= nextFifty && !instance.QuickSim)
                        {
                            var state = new GameStateCelebrate(facing1, nextFifty + " RUNS");
                            state.Parent = instance;
                            state.Show();
                        }

                        batsman[batsman2].Runs += ball.Runs;

                        if (currentPartnership.Batter1.CompareTo(batsman2) == 0)
                        {
                            currentPartnership.Runs1 += ball.Runs;
                        }
                        else
                        {
                            currentPartnership.Runs2 += ball.Runs;
                        }

                        UpdateArcs(batsman2, ball.Runs, atrophy, (int)instance.Mode, Over.Count, RunRate, instance);
                        batsman[batsman2].AddRatio(PlayerDescriptionManager.Instance.List[batsman2].BattingHand == PlayerDescription.HandType.Right, GameObject.Ball.Instance(instance).Direction, ball.Runs);

                        if (ball.Runs == 4)
                            batsman[batsman2].Fours++;
                        else if (ball.Runs == 6)
                            batsman[batsman2].Sixes++;
                    }

                    break;

                // Team and partnership get the penalty plus the runs; the striker's runs are not
                // touched, only the shot ratio.
                case BallStatistics.BallResult.WideLegBye:
                case BallStatistics.BallResult.WideBye:

                    runsPerPatch[over] += 1 + ball.Runs;
                    currentPartnership.Runs += 1 + ball.Runs;
                    currentPartnership.Balls++;
                    runs += 1 + ball.Runs;

                    if (instance.Mode == GameInstance.GameMode.HongKongSixes)
                    {
                        this.runs++;
                        runsPerPatch[over]++;
                        this.currentPartnership.Runs++;
                    }

                    if (facing1 == 0)
                    {
                        batsman[batsman1].AddRatio(PlayerDescriptionManager.Instance.List[batsman1].BattingHand == PlayerDescription.HandType.Right, GameObject.Ball.Instance(instance).Direction, ball.Runs);
                    }
                    else
                    {
                        batsman[batsman2].AddRatio(PlayerDescriptionManager.Instance.List[batsman2].BattingHand == PlayerDescription.HandType.Right, GameObject.Ball.Instance(instance).Direction, ball.Runs);
                    }

                    break;

                case BallStatistics.BallResult.NoBallLegBye:
                case BallStatistics.BallResult.NoBallBye:
                    runsPerPatch[over] += 1 + ball.Runs;
                    currentPartnership.Runs += 1 + ball.Runs;
                    currentPartnership.Balls++;
                    runs += 1 + ball.Runs;

                    if (instance.Mode == GameInstance.GameMode.HongKongSixes)
                    {
                        this.runs++;
                        runsPerPatch[over]++;
                        this.currentPartnership.Runs++;
                    }

                    if (facing1 == 0)
                    {
                        batsman[batsman1].AddRatio(PlayerDescriptionManager.Instance.List[batsman1].BattingHand == PlayerDescription.HandType.Right, GameObject.Ball.Instance(instance).Direction, ball.Runs);
                    }
                    else
                    {
                        batsman[batsman2].AddRatio(PlayerDescriptionManager.Instance.List[batsman2].BattingHand == PlayerDescription.HandType.Right, GameObject.Ball.Instance(instance).Direction, ball.Runs);
                    }

                    break;

                // Legal deliveries: team and partnership get the runs and validBalls rises, but
                // the striker's score does not.
                case BallStatistics.BallResult.Bye:
                case BallStatistics.BallResult.LegBye:

                    runsPerPatch[over] += ball.Runs;
                    currentPartnership.Runs += ball.Runs;
                    currentPartnership.Balls++;
                    runs += ball.Runs;
                    validBalls++;
                    validBall = true;

                    if (facing1 == 0)
                    {
                        batsman[batsman1].AddRatio(PlayerDescriptionManager.Instance.List[batsman1].BattingHand == PlayerDescription.HandType.Right, GameObject.Ball.Instance(instance).Direction, ball.Runs);
                    }
                    else
                    {
                        batsman[batsman2].AddRatio(PlayerDescriptionManager.Instance.List[batsman2].BattingHand == PlayerDescription.HandType.Right, GameObject.Ball.Instance(instance).Direction, ball.Runs);
                    }

                    break;

                // A flat 5 whatever ball.Runs holds.
                case BallStatistics.BallResult.FourWides:
                case BallStatistics.BallResult.FourNoBalls:
                    runsPerPatch[over] += 5;
                    currentPartnership.Runs += 5;
                    currentPartnership.Balls++;
                    runs += 5;

                    if (instance.Mode == GameInstance.GameMode.HongKongSixes)
                    {
                        this.runs++;
                        runsPerPatch[over]++;
                        this.currentPartnership.Runs++;
                    }

                    validBall = false;

                    break;

                // Legal but scoreless; only the partnership's ball count moves.
                case BallStatistics.BallResult.Dot:
                    validBalls++;
                    validBall = true;

                    currentPartnership.Balls++;

                    break;

                case BallStatistics.BallResult.Default:

                    runsPerPatch[over] += ball.Runs;
                    currentPartnership.Runs += ball.Runs;
                    currentPartnership.Balls++;
                    runs += ball.Runs;
                    validBalls++;
                    validBall = true;

                    if (facing1 == 0)
                    {
                        if (batsman[batsman1].Runs < 50 && batsman[batsman1].Runs + ball.Runs >= 50)
                        {
                            batsman[batsman1].BallsFor50 = batsman[batsman1].Balls + 1;
                        }
                        if (batsman[batsman1].Runs < 100 && batsman[batsman1].Runs + ball.Runs >= 100)
                        {
                            batsman[batsman1].BallsFor100 = batsman[batsman1].Balls + 1;
                        }

                        int nextFifty = (batsman[batsman1].Runs / 50 + 1) * 50;

                        if (batsman[batsman1].Runs < nextFifty && batsman[batsman1].Runs + ball.Runs >= nextFifty && !instance.QuickSim)
                        {
                            var state = new GameStateCelebrate(facing1, nextFifty + " RUNS");
                            state.Parent = instance;
                            state.Show();
                        }

                        batsman[batsman1].Runs += ball.Runs;

                        if (currentPartnership.Batter1.CompareTo(batsman1) == 0)
                        {
                            currentPartnership.Runs1 += ball.Runs;
                        }
                        else
                        {
                            currentPartnership.Runs2 += ball.Runs;
                        }

                        UpdateArcs(batsman1, ball.Runs, atrophy, (int)instance.Mode, Over.Count, RunRate, instance);

                        batsman[batsman1].AddRatio(PlayerDescriptionManager.Instance.List[batsman1].BattingHand == PlayerDescription.HandType.Right, GameObject.Ball.Instance(instance).Direction, ball.Runs);

                        if (ball.Runs == 4)
                            batsman[batsman1].Fours++;
                        else if (ball.Runs == 6)
                            batsman[batsman1].Sixes++;
                    }
                    else if (facing1 == 1)
                    {
                        if (batsman[batsman2].Runs < 50 && batsman[batsman2].Runs + ball.Runs >= 50)
                        {
                            batsman[batsman2].BallsFor50 = batsman[batsman2].Balls + 1;
                        }
                        if (batsman[batsman2].Runs < 100 && batsman[batsman2].Runs + ball.Runs >= 100)
                        {
                            batsman[batsman2].BallsFor100 = batsman[batsman2].Balls + 1;
                        }

                        int nextFifty = (batsman[batsman2].Runs / 50 + 1) * 50;

                        if (batsman[batsman2].Runs < nextFifty && batsman[batsman2].Runs + ball.Runs >= nextFifty && !instance.QuickSim)
                        {
                            var state = new GameStateCelebrate(facing1, nextFifty + " RUNS");
                            state.Parent = instance;
                            state.Show();
                        }

                        batsman[batsman2].Runs += ball.Runs;

                        if (currentPartnership.Batter1.CompareTo(batsman2) == 0)
                        {
                            currentPartnership.Runs1 += ball.Runs;
                        }
                        else
                        {
                            currentPartnership.Runs2 += ball.Runs;
                        }

                        UpdateArcs(batsman2, ball.Runs, atrophy, (int)instance.Mode, Over.Count, RunRate, instance);
                        batsman[batsman2].AddRatio(PlayerDescriptionManager.Instance.List[batsman2].BattingHand == PlayerDescription.HandType.Right, GameObject.Ball.Instance(instance).Direction, ball.Runs);

                        if (ball.Runs == 4)
                            batsman[batsman2].Fours++;
                        else if (ball.Runs == 6)
                            batsman[batsman2].Sixes++;
                    }

                    // In HongKongSixes a batter past 30 after a scoring shot is marked retired,
                    // the slot is cleared in this record and on the instance, and a new batter is
                    // chosen.
                    if (instance.Mode == GameInstance.GameMode.HongKongSixes)
                    {
                        bool retirement = false;
                        bool restart = false;
                        string removed = "";
                        // Retirement needs at least two wickets still in hand. Example: with
                        // instance.Wickets at 6 it applies while Wickets is 4 or fewer.
                        if (Wickets < instance.Wickets - 1)
                        {
                            if (batsman[batsman1].Runs > 30)
                            {
                                removed = batsman2;

                                batsman[batsman1].HowOut = "retired";
                                retirement = true;

                                Instance.InningStatistics[Instance.InningNumber].Batter1 = "";
                                Instance.Batsman[0].Name = "";
                            }
                            if (batsman[batsman2].Runs > 30)
                            {
                                removed = batsman1;

                                batsman[batsman2].HowOut = "retired";
                                retirement = true;

                                Instance.InningStatistics[Instance.InningNumber].Batter2 = "";
                                Instance.Batsman[1].Name = "";
                            }
                        }

                        if (retirement && Wickets == instance.Wickets - 1)
                        {
                            for (int k = 0; k < BattingOrder.Count; k++)
                            {
                                if (batsman.ContainsKey(BattingOrder[k]) && batsman[BattingOrder[k]].HowOut != null && batsman[BattingOrder[k]].HowOut.CompareTo("retired") == 0)
                                {
                                    batsman[BattingOrder[k]].HowOut = "";
                                }
                            }

                            restart = true;
                        }

                        // The partnership closes with the batter who stays as Batter1 of the next,
                        // then the choose-batsman state is pushed to fill the empty slot.
                        if (retirement)
                        {
                            Partnership.Add(CurrentPartnership);
                            CurrentPartnership = new PartnershipStatistics();
                            CurrentPartnership.Batter1 = removed;

                            GameState state = new GameStateChooseBatsman(true);
                            Instance.State.Push(state);
                        }
                    }

                    break;
            }

            // ballRuns is passed so Finish can restore the ball's Runs after the totals.
            Finish(validBall, ball, facing1, atrophy, instance, ballRuns);
        }

        

        /// <summary>
        /// Completes a delivery after AddBall: settles wickets, appends the ball to currentOver,
        /// runs milestone checks on the bowler and closes the over at six valid balls or the tenth
        /// wicket. The runs parameter shadows the field, hence this.runs for the team total.
        /// </summary>
        public void Finish(bool valid, BallStatistics ball, int facing1, float atrophy, GameInstance instance, int runs)
        {
            // Counts every delivery, extras included.
            balls++;

            // A non-wicket ball adds bowler1's OriginalSkill over 100 to the qualityOfBowlers of
            // the batter named by ball.ID.
            if (ball.Result != BallStatistics.BallResult.Wicket)
            {
                Batsman[ball.ID].qualityOfBowlers += (PlayerDescriptionManager.Instance.List[bowler1].OriginalSkill / 100f);
            }

            // At a wicket, bowler1's qualityOfBatsmen gains the dismissed batter's timing minus
            // the bowler's skill, both over 100.
            if (ball.Result == BallStatistics.BallResult.Wicket)
            {
                Bowler[bowler1].qualityOfBatsmen += PlayerDescriptionManager.Instance.List[ball.ID].OriginalTiming / 100f - PlayerDescriptionManager.Instance.List[bowler1].OriginalSkill / 100f;

                // The wicket ball had no case in AddBall, so its partnership ball, striker runs
                // and validBalls are counted here.
                currentPartnership.Balls++;

                if (facing1 == 0)
                {
                    if (batsman[batsman1].Runs < 50 && batsman[batsman1].Runs + ball.Runs >= 50)
                    {
                        batsman[batsman1].BallsFor50 = batsman[batsman1].Balls + 1;
                    }
                    if (batsman[batsman1].Runs < 100 && batsman[batsman1].Runs + ball.Runs >= 100)
                    {
                        batsman[batsman1].BallsFor100 = batsman[batsman1].Balls + 1;
                    }

                    batsman[batsman1].Runs += ball.Runs;

                    if (currentPartnership.Batter1.CompareTo(batsman1) == 0)
                    {
                        currentPartnership.Runs1 += ball.Runs;
                    }
                    else
                    {
                        currentPartnership.Runs2 += ball.Runs;
                    }

                    // Arc credit is skipped while the team total is 0.
                    if (this.runs > 0)
                        UpdateArcs(batsman1, ball.Runs, atrophy, (int)instance.Mode, Over.Count, RunRate, instance);
                }
                else if (facing1 == 1)
                {
                    if (batsman[batsman2].Runs < 50 && batsman[batsman2].Runs + ball.Runs >= 50)
                    {
                        batsman[batsman2].BallsFor50 = batsman[batsman2].Balls + 1;
                    }
                    if (batsman[batsman2].Runs < 100 && batsman[batsman2].Runs + ball.Runs >= 100)
                    {
                        batsman[batsman2].BallsFor100 = batsman[batsman2].Balls + 1;
                    }

                    batsman[batsman2].Runs += ball.Runs;

                    if (currentPartnership.Batter1.CompareTo(batsman2) == 0)
                    {
                        currentPartnership.Runs1 += ball.Runs;
                    }
                    else
                    {
                        currentPartnership.Runs2 += ball.Runs;
                    }

                    if (this.runs > 0)
                        UpdateArcs(batsman2, ball.Runs, atrophy, (int)instance.Mode, Over.Count, RunRate, instance);
                }

                this.runs += ball.Runs;
                currentPartnership.Runs += ball.Runs;
                validBalls++;

                // Closes the partnership, counts the wicket and records the team total in fow and
                // wormWicket.
                if (this.runs > -1)
                {
                    partnership.Add(currentPartnership);
                    currentPartnership = new PartnershipStatistics();

                    wickets++;

                    fow.Add(this.runs);
                    wormWicket.Add(this.runs);

                    // ball.ID names who is out: that slot is cleared, lastWicket and HowOut are
                    // set, and the remaining batter becomes Batter1 of the new partnership.
                    if (batsman1.CompareTo(ball.ID) == 0)
                    {
                        currentPartnership.Batter1 = batsman2;
                        lastFacing = 1;
                        lastWicket = batsman1;
                        batsman[batsman1].HowOut = ball.Aux;
                        batsman1 = "";
                    }
                    else if (batsman2.CompareTo(ball.ID) == 0)
                    {
                        currentPartnership.Batter1 = batsman1;
                        lastFacing = 2;
                        lastWicket = batsman2;
                        batsman[batsman2].HowOut = ball.Aux;
                        batsman2 = "";
                    }

                    // Example: 7 completed overs and 3 valid balls already in currentOver give ",
                    // 7.4" after the name.
                    fowDetail.Add(lastWicket + ", " + Over.Count + "." + (currentOver.ValidBalls + 1));
                }

                // In HongKongSixes, once only the last pair remains, retired batters have HowOut
                // cleared so they no longer read as retired.
                if (instance.Mode == GameInstance.GameMode.HongKongSixes)
                {
                    if (wickets == instance.Wickets - 1)
                    {
                        for (int k = 0; k < BattingOrder.Count; k++)
                        {
                            if (batsman.ContainsKey(BattingOrder[k]) && batsman[BattingOrder[k]].HowOut != null && batsman[BattingOrder[k]].HowOut.CompareTo("retired") == 0)
                            {
                                batsman[BattingOrder[k]].HowOut = "";
                            }
                        }
                    }
                }
            }

            // Only deliveries AddBall marked valid add a worm point; a wicket ball appears in
            // wormWicket instead.
            if (valid)
            {
                worm.Add(this.runs);
            }

            // A non-run-out wicket that completes six valid balls, with no runs in the over's
            // earlier balls, reports the maiden-wicket achievement when the bowler is the player
            // or the bowling side is human.
            if (ball.Result == BallStatistics.BallResult.Wicket && ball.Aux.IndexOf("run out") == -1 && validBalls == 6 && currentOver.Runs == 0)
            {
                PlayerDescription bowlDesc = PlayerDescriptionManager.Instance.List[instance.Bowler.Name];
                if (bowlDesc.IsPlayer || !TeamManager.Instance.IsCPUBowling(instance))
                {
                    MainActivity.Instance.GameSparkAchievement("event_maiden_wicket", "Bowl an over with a wicket, without conceding a run", 5);
                }
            }
            else if (ball.Result == BallStatistics.BallResult.Default)
            {
                // Built from the balls already in currentOver; this delivery is not added until
                // further down.
                string sequence = "";

                foreach (var b in currentOver.Ball)
                {
                    sequence += b.ToString();
                }

                PlayerDescription batDesc = PlayerDescriptionManager.Instance.List[ball.Batsman];
                // Reported only for the player's batter, or outside a career when the batting side
                // is not CPU controlled. Six-in-a-row endings are tested before three, so at most
                // one achievement per ball.
                if (batDesc.IsPlayer || (!instance.IsCareer && !TeamManager.Instance.IsCPUBatting(instance)))
                {
                    if (sequence.EndsWith("444444"))
                    {
                        MainActivity.Instance.GameSparkAchievement("event_pinch_hitter", "Hit 6 consecutive fours", 5);
                    }
                    else if (sequence.EndsWith("444"))
                    {
                        MainActivity.Instance.GameSparkAchievement("event_in_the_gap", "Hit 3 consecutive fours", 5);
                    }
                    else if (sequence.EndsWith("666666"))
                    {
                        MainActivity.Instance.GameSparkAchievement("event_master_blaster", "Hit 6 consecutive sixes", 5);
                    }
                    else if (sequence.EndsWith("666"))
                    {
                        MainActivity.Instance.GameSparkAchievement("event_go_fetch", "Hit 3 consecutive sixes", 5);
                    }
                }
            }

            // Outside quick simulation the bowled path is stored on the ball and passed through
            // Simplify.
            if (!instance.QuickSim)
            {
                ball.Path = GameObject.Ball.Instance(instance).BowlPath;

                ball.Simplify(4);
            }

            currentOver.Ball.Add(ball);

            overEnd = false;

            // The value AddBall saved goes back on the ball; a wicket ball is zeroed again just
            // below.
            ball.Runs = runs;

            // In quick simulation odd runs swap the strike here.
            if (ball.Runs > 0 && instance.QuickSim && ball.Runs % 2 != 0)
            {
                facing = (facing + 1) % 2;
            }

            if (ball.Result == BallStatistics.BallResult.Wicket)
            {
                if (ball.Runs > 0)
                {
                    ball.Runs = 0;
                }
            }

            // The over is added to the bowler's list only for Recalculate and the checks below,
            // and removed afterwards; it is added for good only if it closes.
            bowler[instance.Bowler.Name].Over.Add(currentOver);

            bowler[instance.Bowler.Name].Recalculate();

            // Counts only non-run-out wickets: a celebration when the bowler reaches exactly 4
            // outside Test, or exactly 5 in Test.
            if (ball.Result == BallStatistics.BallResult.Wicket && (string.IsNullOrEmpty(ball.Aux) || ball.Aux.IndexOf("run out") == -1) && bowler[instance.Bowler.Name].Wickets == 4 && instance.Mode != GameInstance.GameMode.Test)
            {
                if (!instance.QuickSim)
                {
                    var state = new GameStateCelebrate(2, "FOUR-FER");
                    state.Parent = instance;
                    state.Show();
                }
            }
            else if (ball.Result == BallStatistics.BallResult.Wicket && (string.IsNullOrEmpty(ball.Aux) || ball.Aux.IndexOf("run out") == -1) && bowler[instance.Bowler.Name].Wickets == 5 && instance.Mode == GameInstance.GameMode.Test)
            {
                if (!instance.QuickSim)
                {
                    var state = new GameStateCelebrate(2, "FIVE-FER");
                    state.Parent = instance;
                    state.Show();
                }
            }
            else if (instance.Mode == GameInstance.GameMode.Test)
            {
                // Adds the bowler's wickets from every innings up to this one; a total of exactly
                // 10 with this ball a non-run-out wicket shows the celebration.
                int matchWickets = 0;

                for (int k = 0; k <= instance.InningNumber; k++)
                {
                    if (instance.InningStatistics[k] != null && instance.InningStatistics[k].Bowler.ContainsKey(instance.Bowler.Name))
                    {
                        matchWickets += instance.InningStatistics[k].Bowler[instance.Bowler.Name].Wickets;
                    }
                }

                if (matchWickets == 10 && ball.Result == BallStatistics.BallResult.Wicket && (string.IsNullOrEmpty(ball.Aux) || ball.Aux.IndexOf("run out") == -1))
                {
                    if (!instance.QuickSim)
                    {
                        var state = new GameStateCelebrate(2, "TEN-FER");
                        state.Parent = instance;
                        state.Show();
                    }
                }
            }

            // Shown when the bowler's ball sequence matches "444" but none of the longer runs of
            // fours; sixes are checked the same way below.
            if (!bowler[instance.Bowler.Name].BallSequenceMatches("4444") && !bowler[instance.Bowler.Name].BallSequenceMatches("44444") && !bowler[instance.Bowler.Name].BallSequenceMatches("444444") && bowler[instance.Bowler.Name].BallSequenceMatches("444") && !instance.QuickSim)
            {
                var state = new GameStateCelebrate(facing1, "SMASHING!");
                state.Parent = instance;
                state.Show();
            }

            if (!bowler[instance.Bowler.Name].BallSequenceMatches("6666") && !bowler[instance.Bowler.Name].BallSequenceMatches("66666") && !bowler[instance.Bowler.Name].BallSequenceMatches("666666") && bowler[instance.Bowler.Name].BallSequenceMatches("666") && !instance.QuickSim)
            {
                var state = new GameStateCelebrate(facing1, "ON FIRE!");
                state.Parent = instance;
                state.Show();
            }
            // Takes back the temporary addition made above.
            bowler[instance.Bowler.Name].Over.Remove(currentOver);

            // An over also closes at the tenth wicket, even short of six valid balls; then overEnd
            // stays false, overs is not incremented and the strike does not swap.
            if (validBalls >= 6 || wickets >= 10)
            {
                // A bowler joins BowlingOrder when closing an over for the first time, provided
                // Team2's player list holds the name.
                if (TeamManager.Instance.TeamList[Team2].Players.Contains(instance.Bowler.Name) && !BowlingOrder.Contains(instance.Bowler.Name))
                {
                    BowlingOrder.Add(instance.Bowler.Name);
                }

                if (!bowler.ContainsKey(instance.Bowler.Name))
                {
                    bowler.Add(instance.Bowler.Name, new BowlerStatistics());
                }

                if (GameInstance.VERBOSE)
                    GameInstance.NOPLn("UPDATED BOWLER: "+instance.Bowler.Name);

                bowler[instance.Bowler.Name].Over.Add(currentOver);

                lastBowler = instance.Bowler.Name;

                // Six valid balls make a full over: overEnd is set, the counter resets, overs
                // rises and the strike swaps.
                if (validBalls >= 6)
                {
                    overEnd = true;

                    validBalls = 0;
                    overs++;
                    facing = (facing + 1) % 2;
                }

                // The closed over joins the list and a new empty over takes its place.
                over.Add(currentOver);

                // Autosaves after every fifth completed over, except in quick simulation or when
                // SimulateUntilGame is set.
                if (!instance.QuickSim && over.Count % 5 == 0 && !instance.SimulateUntilGame && !instance.QuickSim)
                {
                    instance.AutoSave(false, null);
                }

                currentOver = new OverStatistics();
            }
            else
            {
                overEnd = false;
            }

            // With only the last pair in HongKongSixes, the strike goes to slot 0 when the
            // instance's first batsman is not out, otherwise to slot 1.
            if (instance.Mode == GameInstance.GameMode.HongKongSixes && this.Wickets == instance.Wickets - 1)
            {
                if (string.IsNullOrEmpty(Batsman[instance.Batsman[0].Name].HowOut))
                    facing = 0;
                else
                    facing = 1;
            }

            // Recalculated again now that the bowler's list holds this over only if it closed.
            bowler[instance.Bowler.Name].Recalculate();

            // After a full over the instance's over counter and ball age rise and the pitch
            // deteriorates by a ninetieth of its rate.
            if (overEnd)
            {
                instance.over++;
                instance.BallAge++;
                instance.deteriorate += instance.PitchDescription.Deteriorate / 90f;
            }


            // OFacing mirrors the strike slot as it stands after this ball.
            OFacing = facing;
        }

        public int LastFacing
        {
            get { return lastFacing; }
            set { lastFacing = value; }
        }

        public string LastWicket
        {
            get { return lastWicket; }
            set { lastWicket = value; }
        }

        public BallStatistics LastBall
        {
            get { return lastBall; }
        }

        public int ValidBalls
        {
            get
            {
                return validBalls;
            }
            set
            {
                validBalls = value;
            }
        }

        /// <summary>
        /// Team runs per six legal balls, counting completed overs as six balls each plus the
        /// current over's valid balls. Example: 8 overs and 3 balls are 51 balls; 68 runs give 8.0.
        /// </summary>
        public float RunRate
        {
            get
            {
                int balls = over.Count * 6 + validBalls;

                if (balls == 0)
                    return 0;

                return runs * 6 / (float)balls;
            }
        }

        /// <summary>
        /// Runs per six balls for deliveries whose Batsman matches the name, across all completed
        /// overs; every matching delivery counts as a ball. Example: 12 runs from 8 balls give 9.0.
        /// Returns 1 when there are none.
        /// </summary>
        public float NameWindowRunRate(string batsman)
        {
            int balls = 0;
            float runs = 0;

            for (int i = over.Count - 1; i >= 0; i--)
            {
                for (int j = 0; j < over[i].Ball.Count; j++)
                {
                    if (over[i].Ball[j].Batsman == batsman)
                    {
                        runs += over[i].Ball[j].Runs;
                        balls++;
                    }
                }
            }

            if (balls > 0)
            {
                return runs / balls * 6;
            }

            return 1;
        }

        /// <summary>
        /// Run rate over the last five completed overs, ten in Test. Example, non-Test: 12 overs
        /// use overs 7 to 11, 30 balls, and 45 runs give 9.0; with 3 overs all of them count over
        /// 18 balls.
        /// </summary>
        public float WindowRunRate
        {
            get
            {
                int overs = Instance.Mode == GameInstance.GameMode.Test ? 10 : 5;

                int balls = Math.Min(6 * overs, over.Count * 6);
                int runs = 0;

                for (int i = Math.Max(0, over.Count - overs); i < over.Count; i++)
                {
                    runs += over[i].Runs;
                }

                if (balls == 0)
                    return 0;

                return runs / (float)balls * 6;
            }
        }

        /// <summary>
        /// Current total plus the current scoring rate applied to the balls left. Example: 60 runs
        /// from 60 valid balls in a 20-over game leave 60 balls and project 120. With no valid
        /// balls it returns -1.
        /// </summary>
        public int ProjectRuns(GameInstance instance)
        {
            Over.Add(currentOver);			

            int balls_left = instance.MaximumOvers * 6 - CountValidBalls;

            float projected = CountValidBalls > 0 ? (int)(runs + (runs / (float)CountValidBalls * balls_left)) : -1;

            Over.Remove(currentOver);

            return (int)projected;
        }

        /// <summary>
        /// Runs still needed to pass the target: the super-over target comes from innings record 2,
        /// otherwise from dlTargetRuns when not -1, else from the first innings. Example: first
        /// innings 150 and 100 scored give 51; a dlTargetRuns of 140 gives 41.
        /// </summary>
        public int RequiredRuns(GameInstance instance)
        {
            if (instance.IsSuperOver)
            {
                Over.Add(currentOver);

                int req = instance.InningStatistics[2].Runs + 1 - Runs;

                Over.Remove(currentOver);

                return req;
            }

            Over.Add(currentOver);

            // The target plus one, minus this innings' runs.
            int run = (instance.dlTargetRuns != -1 ? instance.dlTargetRuns : instance.InningStatistics[0].Runs) + 1 - Runs;

            Over.Remove(currentOver);

            return run;
        }

        /// <summary>
        /// Balls left from the maximum, using the current innings record's completed overs and this
        /// object's current over. Example: 20 overs, 54 counted and 4 in the current over give 62.
        /// Returns -1 when none remain.
        /// </summary>
        public int BallsLeft(GameInstance instance)
        {
            int balls = instance.MaximumOvers * 6 - instance.InningStatistics[instance.InningNumber].CountValidBalls;

            if (currentOver != null && !over.Contains(currentOver))
                balls -= currentOver.ValidBalls;

            if (balls < 1)
                return -1;

            return balls;
        }

        /// <summary>
        /// Runs needed per six balls left; -1 in the first innings or when no balls remain. Balls
        /// left count completed overs only. Example: 51 needed with 30 balls left gives 10.2.
        /// </summary>
        public float RequiredRunRate(GameInstance instance)
        {
            if (instance.InningNumber == 0)
                return -1;

            int runs_needed = RequiredRuns(instance);

            int balls = instance.MaximumOvers * 6 - instance.InningStatistics[instance.InningNumber].CountValidBalls;

            if (balls < 1)
                return -1;

            float rrr = runs_needed / (float)balls * 6;

            return rrr;
        }

        /// <summary>
        /// Same rate from plain counts. Example: 100 of 151 after 90 of 120 balls gives 51 × 6 / 30
        /// = 10.2. With no balls left it returns the bare run deficit.
        /// </summary>
        public static float RequiredRunRate(int runsScored, int runsTotal, int ballsBowled, int ballsTotal)
        {
            if (ballsTotal - ballsBowled > 0)
                return ((runsTotal - runsScored) * 6) / (float)(ballsTotal - ballsBowled);

            return runsTotal - runsScored;
        }

        /// <summary>
        /// Runs in the first over overs, capped at the completed ones. Example: CountRuns(10) after
        /// 6 overs sums all six.
        /// </summary>
        public int CountRuns(int over)
        {
            int count = 0;

            for (int i = 0; i < Math.Min(Over.Count, over); i++)
            {
                count += Over[i].Runs;
            }

            return count;
        }

        /// <summary>
        /// Runs in overs start to start + overs - 1; indices past the last completed over add
        /// nothing.
        /// </summary>
        public int CountRuns(int start, int overs)
        {
            int count = 0;

            for (int i = start; i < start + overs; i++)
            {
                if (i < Over.Count)
                {
                    count += Over[i].Runs;
                }
            }

            return count;
        }

        /// <summary>
        /// Collects deliveries in order until the given number of balls flagged Valid is reached,
        /// then returns the runs of that collection; extras bowled before the cutoff are included.
        /// Even with balls at 0 or below, the first delivery is taken.
        /// </summary>
        public int CountRunsForBalls(int balls)
        {
            OverStatistics o = new OverStatistics();

            int ballsCounted = 0;

            for (int i = 0; i < Over.Count; i++)
            {
                for (int j = 0; j < Over[i].Ball.Count; j++)
                {
                    o.Ball.Add(Over[i].Ball[j]);
                    if (Over[i].Ball[j].Valid)
                        ballsCounted++;
                    if (ballsCounted >= balls)
                        break;
                }

                if (ballsCounted >= balls)
                    break;
            }

            return o.Runs;
        }

        /// <summary>
        /// Runs per six valid balls over the same prefix CountRunsForBalls takes; 0 when no valid
        /// ball was counted. Example: 5 runs over 3 valid balls give 10.0.
        /// </summary>
        public float GetRunRateForBalls(int balls)
        {
            OverStatistics o = new OverStatistics();

            int ballsCounted = 0;

            for (int i = 0; i < Over.Count; i++)
            {
                for (int j = 0; j < Over[i].Ball.Count; j++)
                {
                    o.Ball.Add(Over[i].Ball[j]);
                    if (Over[i].Ball[j].Valid)
                        ballsCounted++;
                    if (ballsCounted >= balls)
                        break;
                }

                if (ballsCounted >= balls)
                    break;
            }

            if (ballsCounted <= 0)
                return 0;

            return (float)o.Runs / ballsCounted * 6;
        }

        /// <summary>
        /// Wickets within the same prefix of deliveries CountRunsForBalls takes.
        /// </summary>
        public int CountWicketsForBalls(int balls)
        {
            OverStatistics o = new OverStatistics();

            int ballsCounted = 0;

            for (int i = 0; i < Over.Count; i++)
            {
                for (int j = 0; j < Over[i].Ball.Count; j++)
                {
                    o.Ball.Add(Over[i].Ball[j]);
                    if (Over[i].Ball[j].Valid)
                        ballsCounted++;
                    if (ballsCounted >= balls)
                        break;
                }

                if (ballsCounted >= balls)
                    break;
            }

            return o.Wickets;
        }

        /// <summary>
        /// Wickets in the first over overs, capped at the completed ones.
        /// </summary>
        public int CountWickets(int over)
        {
            int count = 0;

            for (int i = 0; i < Math.Min(Over.Count, over); i++)
            {
                count += Over[i].Wickets;
            }

            return count;
        }

        /// <summary>
        /// Wickets in overs start to start + overs - 1; indices past the last completed over add
        /// nothing.
        /// </summary>
        public int CountWickets(int start, int overs)
        {
            int count = 0;

            for (int i = start; i < start + overs; i++)
            {
                if (i < Over.Count)
                {
                    count += Over[i].Wickets;
                }
            }

            return count;
        }
    }
}
