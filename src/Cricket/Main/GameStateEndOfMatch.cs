/*
 * Closes a match: it works out the result text, records it for series, tournaments and domestic
 * leagues, moves team ratings stored in the database, and levels up players for a career.
 * GetWinner builds the result string, and UpdateTestResults reads that string to find the winner
 * for the standings and for CalculateScores, whose two ratings UpdateTeamScore writes back. The
 * flags updateSeries and write are cleared the first time they are acted on, so each kind of
 * record is made at most once per instance. UpgradePlayers turns experience into points, which the
 * UpgradeBatsman, UpgradeBowler and UpgradeFielder helpers then spend. CreateStream and
 * CloseStream must be called in pairs because they share the LastPath stack of working
 * directories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GameEngine.Database;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Resources.Fonts;
using Utility.Graphics;
using SDL = Utility.Input.SDL;

namespace Cricket.Main
{
    [Serializable]
    public partial class GameStateEndOfMatch : GameState{
        #region Game Processing
        #region Base State Operations
        /// <summary>
        /// Resets firstRun and turns animation off; if a key press or mouse click is still
        /// registered when the state is built, input is cleared so that press is not handled by
        /// this screen.
        /// </summary>
        public GameStateEndOfMatch() : base(){
           
            firstRun = true;
            shouldAnimate = false;
            enterAnimate = false;

            if (SDL.KeyPressed || SDL.MouseClicked)
                SDL.Clear(false, 300);
        }

        private int retries = 0;
        private bool abandon = false;
        private bool callOff = false;
        private bool done = false;
        /// <summary>
        /// Set by CalculateScores when the batting or bowling team's rating rose; neither is
        /// cleared in this class.
        /// </summary>
        private bool batInc = false;
        private bool bowlInc = false;
        private String manOfMatch = null;
        public List<int> inningIndex;
        private bool updatePlayer;
        /// <summary>
        /// Set by UpgradePlayers when any player of either side gains a level.
        /// </summary>
        public bool Upgraded;
        /// <summary>
        /// These three flags, with the career and manager checks, decide in AutoSave whether the
        /// match requests an autosave.
        /// </summary>
        public bool wasQuickSim;
        public bool handledStats;
        public bool wasFromStart;
        public bool wasUntilNext;
        private bool finish;
        #endregion

        #region User Operations
        /// <summary>
        /// Built from the current batting and bowling teams, with the numeric value of Mode as an
        /// index into GAME_MODE_ID, giving for example "A vs B - " followed by that mode's text.
        /// </summary>
        public String Filename
        {
            get
            {
                return Parent.BattingTeam + " vs " + Parent.BowlingTeam + " - " + Cricket.Main.GameInstance.GAME_MODE_ID[(int)Parent.Mode];
            }
        }

        /// <summary>
        /// Requests an autosave for any match that is not career or manager, or for one that was
        /// played without quick sim, from-start or until-next simulation. A career match reached
        /// through quick sim fails both tests and leaves the flag as it was; this method only ever
        /// sets it, never clears it.
        /// </summary>
        public void AutoSave()
        {
            if ((!Parent.IsCareer && !Parent.isManager) || (!wasFromStart && !wasQuickSim && !wasUntilNext))
                GameInstance.autoSave = true;
        }

        /// <summary>
        /// Pair of CreateStream: closes the writer, then returns to the directory that CreateStream
        /// pushed. If the stack is empty, the working directory is left unchanged.
        /// </summary>
        public void CloseStream(StreamWriter stream)
        {
            stream.Close();
            var str = LastPath.Count > 0 ? LastPath.Pop() : null;
            if (str != null)
                Directory.SetCurrentDirectory(str);
        }

        /// <summary>
        /// Pushes the current directory, then creates each backslash-separated folder of the path
        /// relative to it and moves into the deepest one. For "saves\\2\\a.txt" it creates "saves"
        /// and "saves\\2" if absent, changes into "saves\\2" and opens "a.txt" there. Only '\\'
        /// splits the path. Until CloseStream runs, every relative path in the process resolves
        /// from inside that folder.
        /// </summary>
        public StreamWriter CreateStream(string filename)
        {
            LastPath.Push(Directory.GetCurrentDirectory());
            var stringsSplit = filename.Split('\\');
            string dir = "";
            for (var i = 0; i < stringsSplit.Length - 1; i++)
            {
                var str = stringsSplit[i];
                dir += (i > 0 ? "\\" : "")
                      + str;
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }
            // A bare file name leaves dir empty, so the directory is not changed and the file
            // opens in the current one.
            if (dir.Length > 0)
                Directory.SetCurrentDirectory(dir);

            return new StreamWriter(stringsSplit[stringsSplit.Length - 1]);
        }

        /// <summary>
        /// Checks the batting side's list before the bowling side's and returns the first entry
        /// whose stripped or full name equals shortName, so on a clash the batting side wins; null
        /// when neither team has a match.
        /// </summary>
        public string FindPlayer(string shortName)
        {
            var playerList = TeamManager.Instance.TeamList[Parent.BattingTeam].Players;
            foreach (var player in playerList)
                if (Cricket.Resources.Strings.Strings.Strip(player) == shortName || player == shortName)
                    return player;
            playerList = TeamManager.Instance.TeamList[Parent.BowlingTeam].Players;
            foreach (var player in playerList)
                if (Cricket.Resources.Strings.Strings.Strip(player) == shortName || player == shortName)
                    return player;
            return null;
        }

        public bool Abandon
        {
            get { return abandon; }
            set { abandon = value; }
        }

        public bool CallOff
        {
            get { return callOff; }
            set { callOff = value; }
        }

        /// <summary>
        /// "Next" on the end screen: the hand-off in ProcessInput runs from the next frame.
        /// </summary>
        void Next()
        {
            finish = true;
        }

        /// <summary>
        /// "Stats" on the end screen: the match statistics menu goes on top; its back returns here.
        /// </summary>
        void Stats()
        {
            Parent.AddState(new GameStateGameStatsMenu());
        }

        /// <summary>
        /// Records a Test's result for a series or tournament when the summary screen has not
        /// done so (a simulated or nested match never draws it), with the same updateSeries and
        /// write guards, so nothing is counted twice.
        /// </summary>
        void UpdateTestResults()
        {
            // Marked done before the guard, so a second call still counts as handled while
            // recording nothing more.
            done = true;
            if (!updateSeries)
                return;
            // Cleared before the records are written, so a later call returns at the guard.
            updateSeries = false;
            string result = abandon ? "Match abandoned" : GetWinner(Parent);
            // The winner is read from the "<team> wins" prefix of the result text; a draw, tie or
            // abandonment gives "", which UpdateTest counts as a draw.
            string winner = result.StartsWith(Parent.BattingTeam + " wins") ? Parent.BattingTeam : result.StartsWith(Parent.BowlingTeam + " wins") ? Parent.BowlingTeam : "";
            UpdateTest(winner, result);
            if (write && !abandon)
            {
                string loc = "";
                // The home team is the one whose upper-cased Animation code equals the pitch
                // location; if several match, the last key wins, and none leaves loc empty.
                foreach (string key in TeamManager.Instance.TeamList.Keys)
                    if (TeamManager.Instance.TeamList[key].Animation.ToUpper().CompareTo(Pitch.Instance(Parent).Description.Location) == 0)
                        loc = key;
                string loser = winner == Parent.BattingTeam ? Parent.BowlingTeam : Parent.BattingTeam;
                // On a draw the batting team stands in as t1 and win is false, so CalculateScores
                // moves the two ratings toward each other rather than naming a winner.
                float[] score = CalculateScores(winner.Length > 0 ? winner : Parent.BattingTeam, loser, loc, winner.Length > 0);
                UpdateTeamScore(winner.Length > 0 ? winner : Parent.BattingTeam, score[0]);
                UpdateTeamScore(loser, score[1]);
                write = false;
            }
        }

        /// <summary>
        /// Career upkeep after a match: every player of both sides whose experience has reached
        /// the next level goes up a level, gaining 5 points, and the next level needs 100 x the new
        /// level more. The user's own player spends points in the skills menu; the others spend
        /// them here on their role, then on fielding.
        /// </summary>
        void UpgradePlayers()
        {
            // Each pass of the while loop adds a level and 5 points. Starting from Experience 350,
            // NextExperience 100 and Level 0, it reaches Level 1 with threshold 200, then Level 2
            // with 10 points and threshold 400, and stops.
            foreach (string team in new string[] { Parent.BattingTeam, Parent.BowlingTeam })
            {
                foreach (string id in TeamManager.Instance.TeamList[team].Players)
                {
                    PlayerDescription pd = PlayerDescriptionManager.Instance.List[id];
                    // A zero or negative threshold is reset to 100 first; otherwise the loop below
                    // would level up on any experience.
                    if (pd.NextExperience <= 0)
                        pd.NextExperience = 100;
                    while (pd.Experience >= pd.NextExperience)
                    {
                        pd.Level++;
                        pd.Points += 5;
                        pd.NextExperience += 100 * pd.Level;
                        Upgraded = true;
                    }
                    if (pd.IsPlayer)
                        continue;
                    // All-rounders take both branches; the batsman upgrade spends first (it needs
                    // 5 points), the bowler uses what is left (more than 3), and fielding takes at
                    // most one more point.
                    if (pd.Role != PlayerDescription.PlayerRole.Bowler)
                        UpgradeBatsman(pd);
                    if (pd.Role != PlayerDescription.PlayerRole.Batsman)
                        UpgradeBowler(pd);
                    UpgradeFielder(pd);
                }
            }
        }

        /// <summary>
        /// Rebuilds the option list from empty and measures one line height from the default font;
        /// the loop stops at the first inning that exists and was not simulated.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            Font font = Theme.DefaultFont;
            int MENU_HEIGHT = MeasureFont("P").Height;
            int NL = MENU_HEIGHT + 2;

            bool allSimulated = true;

            for (var i = 0; i < Parent.InningStatistics.Length; i++)
            {
                var inning = Parent.InningStatistics[i];
                if (inning == null || inning.Simulated) continue;
                allSimulated = false;
                break;
            }
        }

        /// <summary>
        /// For non-Test modes the margin is worked out from the first two innings, or from innings
        /// 2 and 3 in a super over; for Tests it comes from run totals for each side across up to
        /// four innings.
        /// </summary>
        public static string GetWinner(GameInstance instance)
        {
            string bowling = instance.BowlingTeam;
            string batting = instance.BattingTeam;
            string result = "";
            var stats = instance.InningStatistics;

            if (instance.Mode != GameInstance.GameMode.Test)
            {
                if (instance.IsSuperOver)
                {
                    // Super-over runs decide first, with innings 3 counted for the batting side;
                    // if they are level, fewer main-innings wickets wins. When both runs and
                    // wickets are equal, no branch adds text and an empty string comes back.
                    if (stats.Length > 2 && stats[2] != null && stats[3] != null)
                    {
                        if (stats[3].Runs > stats[2].Runs)
                            result += batting + " wins by " + (stats[3].Runs - stats[2].Runs) + " runs (S/O)";
                        else if (stats[2].Runs > stats[3].Runs)
                            result += bowling + " wins by " + (stats[2].Runs - stats[3].Runs) + " runs (S/O)";
                        else if (stats[1].Wickets < stats[0].Wickets)
                            result += batting + " wins by " + (10 - stats[1].Wickets) + " wickets (S/O)";
                        else if (stats[0].Wickets < stats[1].Wickets)
                            result += bowling + " wins by " + (10 - stats[0].Wickets) + " wickets (S/O)";
                    }
                    else
                    {
                        result += "Match tied";
                    }
                    return result;
                }

                // A DuckworthLewisRuns value of -1 means no revised target, so the first innings'
                // runs are used instead. With a target of 250 and a chase of 230 the bowling side
                // wins by 20 runs; a chase that goes past the target with 4 of 10 wickets down
                // wins by 6 wickets.
                bool duckworthLewis = instance.DuckworthLewisRuns != -1;
                int target = duckworthLewis ? instance.DuckworthLewisRuns : stats[0].Runs;

                if (target > stats[1].Runs)
                {
                    result += bowling + " wins by " + (target - stats[1].Runs) + " runs";
                    if (duckworthLewis)
                        result += " (D/L)";
                }
                else if (stats[1].Runs > target)
                {
                    // In Beach mode a successful chase is reported in runs over the first innings,
                    // not in wickets left.
                    if (instance.Mode == GameInstance.GameMode.Beach)
                        result += batting + " wins by " + (stats[1].Runs - stats[0].Runs) + " runs";
                    else
                        result += batting + " wins by " + (instance.Wickets - stats[1].Wickets) + " wickets";
                    if (duckworthLewis)
                        result += " (D/L)";
                }
                else
                {
                    result += "Match tied";
                }
            }
            else
            {
                // Innings 0 and 1 open the first and second sides' totals; innings 2 and 3 go to
                // the first side only when their Team1 equals innings 0's, so a follow-on is
                // credited to the right side.
                int firstInnings = 0, secondInnings = 0, firstRuns = 0, secondRuns = 0;

                if (instance.InningNumber >= 0)
                {
                    firstInnings++;
                    firstRuns += stats[0].Runs;
                }
                if (instance.InningNumber >= 1)
                {
                    secondInnings++;
                    secondRuns += stats[1].Runs;
                }
                for (var i = 2; i <= Math.Min(instance.InningNumber, 3); i++)
                {
                    if (stats[i].Team1.CompareTo(stats[0].Team1) == 0)
                    {
                        firstInnings++;
                        firstRuns += stats[i].Runs;
                    }
                    else
                    {
                        secondInnings++;
                        secondRuns += stats[i].Runs;
                    }
                }

                // Cases in order: a fourth-innings chase that passes the total wins by the wickets
                // left; after innings 2, if the first side is all out having batted twice and
                // still trails, the bowling side wins by the run gap; if the second side is all
                // out having batted twice and still trails, the bowling side wins by the run gap;
                // equal totals with the last innings all out is a tie; anything else is a draw.
                if (instance.InningNumber >= 3 && secondRuns > firstRuns)
                    result += batting + " wins by " + (10 - stats[instance.InningNumber].Wickets) + " wickets";
                else if (instance.InningNumber == 2 && secondRuns > firstRuns && stats[2].Wickets == 10 && firstInnings == 2)
                    result += bowling + " wins by " + (secondRuns - firstRuns) + " runs";
                else if (secondRuns < firstRuns && stats[instance.InningNumber].Wickets == 10 && secondInnings == 2)
                    result += bowling + " wins by " + (firstRuns - secondRuns) + " runs";
                else if (firstRuns == secondRuns && stats[instance.InningNumber].Wickets == 10)
                    result += "Match tied";
                else
                    result += "Match drawn";
            }

            return result;
        }

        public bool faded = true;

        public int gameID = -1;
        public int _gameID = -1;
        /// <summary>
        /// Shared by CreateStream and CloseStream, which push and pop the working directory in
        /// matching order.
        /// </summary>
        public Stack<string> LastPath = new Stack<string>();

        private System.Collections.Generic.List<string> updateDB = new System.Collections.Generic.List<string>();
        private bool writeUpdate = true;
        private bool first = true;
        /// <summary>
        /// Guards the rating update in UpdateTestResults, which clears it once the ratings have
        /// been written.
        /// </summary>
        private bool write = true;

        private System.Collections.Generic.List<int> update = new System.Collections.Generic.List<int>();
        private string msg2 = "";
        private bool writeCommentary = true;
        private bool check = true;

        private Colour black = new Colour(0f, 0f, 0f, 0.25f);

        private int lidx = -1;

        /// <summary>
        /// Guards UpdateTestResults, so the standings receive a result at most once.
        /// </summary>
        bool updateSeries = true;

        private bool firstWrite = true;

        public string TMPFOLDER = Game.APPFOLDER;

        /// <summary>
        /// Adds domestic-league points only: the primary award to each team from the result text,
        /// then a secondary award for both teams in each inning. The loop stops at the lowest of
        /// ExpectedInnings, the last array index and InningNumber; with values 1, 3 and 1 it scores
        /// innings 0 and 1. Nothing happens without a DomesticLeague name.
        /// </summary>
        void UpdateNonTest(string resultText)
        {
            if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0)
            {
                var domesticObj = DomesticManager.Instance.DomesticList[Parent.DomesticLeague];
                Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BattingTeam]._Points += domesticObj.CalculatePrimary(Parent.BattingTeam, resultText);
                Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BowlingTeam]._Points += domesticObj.CalculatePrimary(Parent.BowlingTeam, resultText);

                for (var i = 0; i <= Math.Min(Parent.ExpectedInnings, Math.Min(Parent.InningStatistics.Length - 1, Parent.InningNumber)); i++)
                {
                    if (Parent.InningStatistics[i] != null)
                    {
                        Parent.TeamList[Parent.CurrentFixture.Pool][Parent.InningStatistics[i].Team1]._Points +=
                            domesticObj.CalculateSecondary(Parent.InningStatistics[i].Team1, resultText,
                                i, Parent.InningStatistics);
                        Parent.TeamList[Parent.CurrentFixture.Pool][Parent.InningStatistics[i].Team2]._Points +=
                            domesticObj.CalculateSecondary(Parent.InningStatistics[i].Team2, resultText,
                                i, Parent.InningStatistics);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing outside a series or tournament. Otherwise it stores each inning's runs,
        /// wickets and overs under the key "team,inning", updates wins, losses or draws, files the
        /// result message and, in a domestic league, adds points.
        /// </summary>
        void UpdateTest(string wStatus, string msg)
        {
            if (GameInstance.VERBOSE)
                GameInstance.NOPLn("HERE - UPDATE TEST");

            if (!Parent.IsSeries && !Parent.IsTournament)
                return;
            
            TournamentResult tr = new TournamentResult();

            for (int i = 0; i <= Parent.InningNumber; i++)
            {
                if (Parent.InningStatistics[i] != null)
                {
                    tr.Runs.Add(Parent.InningStatistics[i].Team1 + "," + i,
                        abandon ? 0 : Parent.InningStatistics[i].Runs);
                    tr.Wickets.Add(Parent.InningStatistics[i].Team1 + "," + i,
                        abandon ? 0 : Parent.InningStatistics[i].Wickets);
                    // Overs become completed overs plus a fraction of six balls, so 12 overs and 3
                    // balls is 12.5; an abandoned match stores 0 for all three figures.
                    tr.Overs.Add(Parent.InningStatistics[i].Team1 + "," + i,
                        abandon ? 0 : Parent.InningStatistics[i].Over.Count + Parent.InningStatistics[i].ValidBalls / 6.0f);
                }
            }

            // Any wStatus that names neither side, including the empty one for ties and
            // abandonments, counts as a draw for both teams.
            if (wStatus.CompareTo(Parent.BowlingTeam) == 0)
            {
                ++Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BowlingTeam].Wins;
                ++Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BattingTeam].Losses;
            }
            else if (wStatus.CompareTo(Parent.BattingTeam) == 0)
            {
                ++Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BowlingTeam].Losses;
                ++Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BattingTeam].Wins;
            }
            else
            {
                ++Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BowlingTeam].Draws;
                ++Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BattingTeam].Draws;
            }

            var bowlingCode = Cricket.Main.GameObject.TeamManager.Instance.TeamList[Parent.BowlingTeam].Animation.ToUpper();
            var battingCode = Cricket.Main.GameObject.TeamManager.Instance.TeamList[Parent.BattingTeam].Animation.ToUpper();

            // plainMsg keeps the plain result text for the league calculators. msg gets the team
            // prefix only for display and storage.
            var plainMsg = msg;

            // The shown message becomes, for example, "XYZ vs ABC: <result>", with the upper-cased
            // bowling team code first.
            msg = bowlingCode + " vs " + battingCode + ": " + msg;

            Parent.AddResult(Parent.CurrentFixture, tr, null, Parent, msg);

            // The entry has the form "pool:team1:n@message", where n is the last index of Team1's
            // Result list, read after AddResult.
            Parent.TournamentResult.Add(Parent.CurrentFixture.Pool + ":" + Parent.CurrentFixture.Team1 + ":" + 
                                        (Parent.teams[Parent.CurrentFixture.Pool][Parent.CurrentFixture.Team1].Result.Count - 1) + "@" + 
                                        msg);

            // Each primary and secondary award is added both to _Points and to BP; unlike
            // UpdateNonTest, this loop runs up to InningNumber with no ExpectedInnings limit.
            if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0)
            {
                var domesticObj = DomesticManager.Instance.DomesticList[Parent.DomesticLeague];
                Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BattingTeam]._Points +=
                    domesticObj.CalculatePrimary(Parent.BattingTeam, plainMsg);
                Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BowlingTeam]._Points +=
                    domesticObj.CalculatePrimary(Parent.BowlingTeam, plainMsg);

                Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BattingTeam].BP +=
                    domesticObj.CalculatePrimary(Parent.BattingTeam, plainMsg);
                Parent.TeamList[Parent.CurrentFixture.Pool][Parent.BowlingTeam].BP +=
                    domesticObj.CalculatePrimary(Parent.BowlingTeam, plainMsg);

                for (var i = 0; i <= Parent.InningNumber; i++){
                    if (Parent.InningStatistics[i] != null)
                    {
                        Parent.TeamList[Parent.CurrentFixture.Pool][Parent.InningStatistics[i].Team1]
                                ._Points +=
                            domesticObj.CalculateSecondary(Parent.InningStatistics[i].Team1, plainMsg,
                                i, Parent.InningStatistics);
                        Parent.TeamList[Parent.CurrentFixture.Pool][Parent.InningStatistics[i].Team2]
                                ._Points +=
                            domesticObj.CalculateSecondary(Parent.InningStatistics[i].Team2, plainMsg,
                                i, Parent.InningStatistics);
                        
                        Parent.TeamList[Parent.CurrentFixture.Pool][Parent.InningStatistics[i].Team1]
                                .BP +=
                            domesticObj.CalculateSecondary(Parent.InningStatistics[i].Team1, plainMsg,
                                i, Parent.InningStatistics);
                        Parent.TeamList[Parent.CurrentFixture.Pool][Parent.InningStatistics[i].Team2]
                                .BP +=
                            domesticObj.CalculateSecondary(Parent.InningStatistics[i].Team2, plainMsg,
                                i, Parent.InningStatistics);
                    }
                }
            }
        }
        #endregion

        #region UpgradeMixin
        /// <summary>
        /// Spends at most one point per call, on Accuracy or Reflexes while below 100; with both at
        /// 100 no point is spent.
        /// </summary>
        public void UpgradeFielder(PlayerDescription pd, bool ignore = false)
        {
            var rand = Cricket.Resources.Maths.Random.Rand;

            if (pd.Points > 0)
            {
                bool accuracyCanGrow = pd.Accuracy < 100f;
                bool reflexesCanGrow = pd.Reflexes < 100f;

                if (accuracyCanGrow && reflexesCanGrow)
                {
                    // When both can grow, the weaker stat tends to gain. With Accuracy 80 and
                    // Reflexes 60, a roll under 80 of 0 to 99 raises Reflexes; other rolls, and
                    // equal stats, fall through to a coin flip between the two.
                    if (pd.Accuracy > pd.Reflexes && rand.Next() % 100 < pd.Accuracy)
                        ++pd.Reflexes;
                    else if (pd.Reflexes > pd.Accuracy && rand.Next() % 100 < pd.Reflexes)
                        ++pd.Accuracy;
                    else
                        if (rand.NextDouble() < 0.5) ++pd.Reflexes; else ++pd.Accuracy;
                    --pd.Points;
                }
                else if (accuracyCanGrow)
                {
                    ++pd.Accuracy;
                    --pd.Points;
                }
                else if (reflexesCanGrow)
                {
                    ++pd.Reflexes;
                    --pd.Points;
                }
            }
        }

        /// <summary>
        /// Needs at least 5 points unless ignore is set. Timing always costs 2 and placement 1;
        /// power and speed cost 0 or 1 each by chance.
        /// </summary>
        public void UpgradeBatsman(PlayerDescription pd, bool ignore = false)
        {
            var rand = Cricket.Resources.Maths.Random.Rand;

            if (pd.Points >= 5 || ignore)
            {
                int time_req = 2, place_req = 1, pow_req = rand.Next() % 2, sp_req = rand.Next() % 2,
                    backfootBias = 0, frontfootBias = 0, offSideBias = 0, legSideBias = 0, paceBias = 0, spinBias = 0;
                // Only when both random costs are 1 does the total reach 5 and skip this;
                // otherwise three leanings are chosen, each going to the stronger stat with chance
                // (stronger - weaker) / stronger. With OffBackfoot 60 and OffFrontfoot 40 the
                // backfoot is chosen one time in three, and the frontfoot otherwise.
                if ((time_req + place_req + pow_req + sp_req) < 5)
                {
                    if (pd.OffBackfoot > pd.OffFrontfoot && rand.NextDouble() < (pd.OffBackfoot - pd.OffFrontfoot) / pd.OffBackfoot)
                        backfootBias = 1;
                    else frontfootBias = 1;
                    if (pd.OnOff > pd.OnLeg && rand.NextDouble() < (pd.OnOff - pd.OnLeg) / pd.OnOff)
                        offSideBias = 1;
                    else legSideBias = 1;
                    if (pd.VersusPace > pd.VersusSpin && rand.NextDouble() < (pd.VersusPace - pd.VersusSpin) / pd.VersusPace)
                        paceBias = 1;
                    else spinBias = 1;
                }

                // Power already at or above a threshold of 101 to 120 moves the power point into
                // timing; PitchSpeed at or above about 0.3625 to 0.375 likewise moves the speed
                // point into placement.
                if (pd.Power >= 120 - rand.Next() % 20)
                {
                    time_req += pow_req;
                    pow_req = 0;
                }
                if (pd.PitchSpeed >= 0.375 - rand.NextDouble() * 0.0125f)
                {
                    place_req += sp_req;
                    sp_req = 0;
                }

                // The cost deducted is the four skill amounts plus the footwork leaning; the side
                // and pace or spin leanings are not deducted.
                pd.Points -= time_req + place_req + pow_req + sp_req + backfootBias + frontfootBias;

                // Each point gives 0.5 timing, 0.25 placement, 0.2 power or 0.01 speed; each
                // leaning adds 0.01, and a pace leaning raises both pace and seam-and-swing.
                pd.Timing += 0.5f * time_req;
                pd.Placement += 0.25f * place_req;
                pd.Power += 0.2f * pow_req;
                pd.ActualSpeed += 0.01f * sp_req;

                pd.OffFrontfoot += frontfootBias * 0.01f;
                pd.OffBackfoot += backfootBias * 0.01f;
                pd.OnLeg += legSideBias * 0.01f;
                pd.OnOff += offSideBias * 0.01f;
                pd.VersusPace += paceBias * 0.01f;
                pd.VersusSeamAndSwing += paceBias * 0.01f;
                pd.VersusSpin += spinBias * 0.01f;

                // Footwork and side values are capped at 100 and the three versus multipliers at
                // 1.2.
                if (pd.OffBackfoot > 100f) pd.OffBackfoot = 100f;
                if (pd.OffFrontfoot > 100f) pd.OffFrontfoot = 100f;
                if (pd.OnLeg > 100f) pd.OnLeg = 100f;
                if (pd.OnOff > 100f) pd.OnOff = 100f;
                if (pd.VersusPace > 1.2f) pd.VersusPace = 1.2f;
                if (pd.VersusSeamAndSwing > 1.2f) pd.VersusSeamAndSwing = 1.2f;
                if (pd.VersusSpin > 1.2f) pd.VersusSpin = 1.2f;
            }
        }

        /// <summary>
        /// Needs more than 3 points unless ignore is set. Sixty percent of the points, truncated
        /// and taken before any spin cost, each give 0.6 Skill. With Points 4 and OffSpin: 2 go to
        /// skill (+1.2), 1 to MaxSpinOff (+0.35), leaving 1. A leg spinner gains MaxSpinLeg with
        /// chance 0.75; other types spend nothing on spin.
        /// </summary>
        public void UpgradeBowler(PlayerDescription pd, bool ignore = false)
        {
            var rand = Cricket.Resources.Maths.Random.Rand;

            if (pd.Points > 3 || ignore)
            {
                int bow_allocate = (int)(pd.Points * 0.6f);
                var spinPoints = 0;
                switch (pd.Type)
                {
                    case PlayerDescription.BowlerType.OffSpin:

                        spinPoints = 1;
                        pd.MaxSpinOff += 0.35f * spinPoints;
                        pd.Points -= spinPoints;

                        break;
                    case PlayerDescription.BowlerType.LegSpin:

                        if (rand.NextDouble() < 0.75f)
                        {
                            spinPoints = 1;
                            pd.MaxSpinLeg += 0.35f * spinPoints;
                            pd.Points -= spinPoints;
                        }
                        else
                        {
                            spinPoints = 0;
                            pd.MaxSpinLeg += 0.35f * spinPoints;
                            pd.Points -= spinPoints;
                            pd.MaxSpinOff += 0.35f * spinPoints;
                            pd.Points -= spinPoints;
                        }

                        break;
                }
                pd.Points -= bow_allocate;
                pd.Skill += 0.6f * bow_allocate;
            }
            // The floor at 0 runs even when the gate above was not met.
            if (pd.Points < 0)
                pd.Points = 0;
        }

        /// <summary>
        /// Type 0 scales Timing and type 1 scales Skill from a 0 to 100 range to 0 to 1000 (Timing
        /// 75 gives 750); any other type gives 0.
        /// </summary>
        float GetPlayerScore(string player, int type)
        {
            float score = 0;

            if (type == 0)
                score = PlayerDescriptionManager.Instance.List[player].Timing / 100f * 1000f;
            else if (type == 1)
                score = PlayerDescriptionManager.Instance.List[player].Skill / 100f * 1000f;

            return score;
        }

        /// <summary>
        /// The bowler's score can only rise, by 20 (minus 4 at home, plus 4 away) plus 5% of the
        /// batsman's lead. With skill 60 (600) against timing 80 (800), away: 600 + (24 + 10) =
        /// 634.
        /// </summary>
        private float CalculateBowlerScore(string bowler, string batsman, bool home)
        {
            float score = GetPlayerScore(bowler, 1);
            float opponentScore = GetPlayerScore(batsman, 0);

            var mod = home ? -4 : 4;

            score += 1 * Math.Max(0, 20 + mod + (opponentScore - score) * .05f);
            return score;
        }

        /// <summary>
        /// The score can only fall, by 5% of how far the bowler is above the opponent: 700 against
        /// 500 gives 690, and an opponent rated higher leaves the score unchanged.
        /// </summary>
        private float CalculateWicketlessBowlerScore(string bowler, float opponentTiming)
        {
            float score = GetPlayerScore(bowler, 1);
            float opponentScore = opponentTiming * 1000f;

            if(OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE)
                GameInstance.NOPLn(bowler + " : " + score + " vs " + opponentScore + " = " + (score + 1 * Math.Min(0, ((opponentScore - score) * .05f))));

            score += 1 * Math.Min(0, ((opponentScore - score) * .05f));
            return score;
        }

        /// <summary>
        /// Same shape as the bowler's score, with the runs made in place of the base 20 and skill
        /// scaled by 1000 as the opponent's rating.
        /// </summary>
        private float CalculateBatsmanScore(string batsman, int runs, float skill, bool home)
        {
            float score = GetPlayerScore(batsman, 0);
            float opponentScore = skill * 1000f;

            var mod = home ? -4 : 4;

            score += 1 * Math.Max(0, runs + mod + (opponentScore - score) * .05f);
            return score;
        }

        /// <summary>
        /// Values are placed inside double-quoted SQL literals, so each double quote is doubled;
        /// null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Reads the rating for this team, mode and active profile. If no row holds a value, a new
        /// row is inserted with the starting rating of 1000, which is returned, so every team has a
        /// rating from its first rated match onward.
        /// </summary>
        private float GetTeamScore(string team)
        {
            var results = DatabaseManager.Instance.ExecuteQuery("main",
                "select score from team_ranking where team = \"" + EscapeSql(team) + "\" and " +
                "mode = " + ((int)Parent.Mode).ToString() + " and " +
                "profile=\"" + EscapeSql(ProfileManager.Instance.ActiveProfile.Name) + "\"");

            var score = 0.0f;

            if (results != null && results.Count > 0 && results[0][0].ToString().Length > 0)
            {
                score = float.Parse(results[0][0].ToString());
                return score;
            }

            score = 1000.0f;

            DatabaseManager.Instance.ExecuteCommand("main", "insert into team_ranking values(null, \"" +
                                                            EscapeSql(ProfileManager.Instance.ActiveProfile.Name) + "\", \"" + EscapeSql(team) + "\", " +
                                                            score.ToString() + ", " + ((int)Parent.Mode).ToString() + ")");

            return score;
        }

        /// <summary>
        /// The score is written with the invariant culture, so the decimal separator is always a
        /// point.
        /// </summary>
        private void UpdateTeamScore(string team, float score)
        {
            // Only international teams have their ranking written back.
            if (TeamManager.Instance.TeamList[team].Type == Team.TeamType.International)
                DatabaseManager.Instance.ExecuteCommand("main",
                    "update team_ranking set score = " + score.ToString(System.Globalization.CultureInfo.InvariantCulture) + " where team=\"" + EscapeSql(team) + "\" and " +

                    "mode = " + ((int)Parent.Mode).ToString() + " and " +
                    "profile=\"" + EscapeSql(ProfileManager.Instance.ActiveProfile.Name) + "\"");
        }

        /// <summary>
        /// Returns the new ratings for t1 and t2. On a win, t1 is treated as the winner and homeTeam as
        /// the home team. The winner gains 20, adjusted by 4 for home or away, plus 5% of the
        /// rating gap.
        /// </summary>
        private float[] CalculateScores(string t1, string t2, string homeTeam, bool win)
        {
            // Worked win: t1 at home on 1000 beats t2 on 1100, gaining 20 - 4 + 5 = 21 to reach
            // 1021. The loser's drop uses the updated s1, so it is 20 + (1100 - 1021) x 0.05 =
            // 23.95, leaving 1076.05. Both results are floored at 0.
            var s1 = GetTeamScore(t1);
            var s2 = GetTeamScore(t2);

            var oldScore1 = s1;
            var oldScore2 = s2;

            if (win)
            {
                var a = 0;
                if (t1.CompareTo(homeTeam) == 0)
                    a = -4;
                else if (t2.CompareTo(homeTeam) == 0)
                    a = 4;

                s1 += 1 * Math.Max(0, (20 + a + ((s2 - s1) * .05f)));
                a = 0;
                // The loser drops by 20 plus 5% of the rating gap, and never gains.
                s2 -= 1 * Math.Max(0, (20 + a + ((s2 - s1) * .05f)));

                if (s1 < 0)
                    s1 = 0;
                if (s2 < 0)
                    s2 = 0;
            }
            else
            {
                // On a draw the higher-rated side loses, and the lower one gains, a quarter of 20
                // plus 5% of the gap: 1000 against 1200 gives 7.5 each, becoming 1007.5 and
                // 1192.5. Equal ratings do not change.
                var higher = Math.Max(s1, s2);
                var lower = Math.Min(s1, s2);
                var d1 = s1 > s2 ? -0.25f : s1 < s2 ? +0.25f : 0f;
                var d2 = s2 > s1 ? -0.25f : s2 < s1 ? +0.25f : 0f;

                var a = 0;

                s1 += d1 * Math.Max(0, (20 + a + ((higher - lower) * .05f)));
                s2 += d2 * Math.Max(0, (20 + a + ((higher - lower) * .05f)));

                if (s1 < 0)
                    s1 = 0;
                if (s2 < 0)
                    s2 = 0;
            }

            // Marks whichever of the batting or bowling team's ratings rose, compared with the
            // values read at the start.
            if (s1 > oldScore1)
            {
                if (t1.CompareTo(Parent.BattingTeam) == 0)
                    batInc = true;
                else if (t1.CompareTo(Parent.BowlingTeam) == 0)
                    bowlInc = true;
            }

            if (s2 > oldScore2)
            {
                if (t2.CompareTo(Parent.BattingTeam) == 0)
                    batInc = true;
                else if (t2.CompareTo(Parent.BowlingTeam) == 0)
                    bowlInc = true;
            }

            return new[] { s1, s2 };
        }
        #endregion
        #endregion
    }
}
