/*
 * Holds a competition's settings as serializable get/set properties and turns a match result into
 * points for one team. CalculatePrimary gives the base award from the result text alone.
 * CalculateSecondary walks every entry of PointsRules: it checks the entry's result preconditions
 * and one comparison over an InningStatistics array, then adds the entry's award, which is either
 * a constant or a small stack-evaluated expression over runs and wickets. Both methods classify a
 * result the same way: text containing "draw" or "tied" in any case is a draw, text starting with
 * the team name is a win, and anything else is a loss. Neither method changes the object, so they
 * can be called in any order once the points values and PointsRules are set.
 */
using System;
using System.Collections.Generic;


using SkiaSharp;

namespace Cricket.Main.GameObject
{
    [System.Serializable]
    public class Domestic
    {
        private string name;
        private List<string> teams;
        private int pointsForWin;
        private int pointsForDraw;
        private int pointsForAbandon;
        private int pointsForTie;
        /// <summary>
        /// Each entry has the form preconditions:comparison:award, and CalculateSecondary splits it
        /// on ':'. For example, "W:&gt;,R,-1,250:2" gives 2 points to a winning team when the
        /// innings being scored has more than 250 runs and its Team1 equals that team.
        /// </summary>
        private List<string> pointsRules;
        private GameInstance.GameMode type;
        private string location;
        /// <summary>
        /// The inner list holds one string array per game; this class only stores the map and never
        /// reads its contents.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<string[]>>> games;  // stage => team => game
        private List<string> stageSeq;
        private Dictionary<string, List<Dictionary<string, int>>> stageTop;
        private string pitchAds;

        /// <summary>
        /// Leaves every field at its default, so lists and strings are null and all points values
        /// are 0. PointsRules must be set before CalculateSecondary, which reads its Count.
        /// </summary>
        public Domestic()
        {
        }

        // PitchAds
        public string PitchAds
        {
            get { return pitchAds; }
            set { pitchAds = value; }
        }

        // StageTop
        public Dictionary<string, List<Dictionary<string, int>>> StageTop
        {
            get { return stageTop; }
            set { stageTop = value; }
        }

        // StageSequence
        public List<string> StageSequence
        {
            get { return stageSeq; }
            set { stageSeq = value; }
        }

        // Games
        public Dictionary<string, Dictionary<string, List<string[]>>> Games
        {
            get { return games; }
            set { games = value; }
        }

        // Location
        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        // Name
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        // Teams
        public List<string> Teams
        {
            get { return teams; }
            set { teams = value; }
        }

        // Type
        public GameInstance.GameMode Type
        {
            get { return type; }
            set { type = value; }
        }

        // PointsForWin
        public int PointsForWin
        {
            get { return pointsForWin; }
            set { pointsForWin = value; }
        }

        // PointsForDraw
        public int PointsForDraw
        {
            get { return pointsForDraw; }
            set { pointsForDraw = value; }
        }

        // PointsForAbandon
        public int PointsForAbandon
        {
            get { return pointsForAbandon; }
            set { pointsForAbandon = value; }
        }

        // PointsForTie
        public int PointsForTie
        {
            get { return pointsForTie; }
            set { pointsForTie = value; }
        }

        // PointsRules
        public List<string> PointsRules
        {
            get { return pointsRules; }
            set { pointsRules = value; }
        }

        /// <summary>
        /// Wraps float.TryParse under the current culture and discards the parsed value. The award
        /// evaluator uses it to tell numeric literals, including negative ones such as "-5", from
        /// R/W tokens and operators.
        /// </summary>
        private static bool IsFloat(string value)
        {
            float parsed = 0.0f;
            if (float.TryParse(value, out parsed))
                return true;

            return false;
        }

        /// <summary>
        /// Returns true only for text that int.TryParse accepts, so "1.5", "R" and "" give false.
        /// The comparison branches use it to recognise the two-innings-index form.
        /// </summary>
        private static bool IsInteger(string value)
        {
            int parsed = 0;
            if (int.TryParse(value, out parsed))
                return true;

            return false;
        }

        /// <summary>
        /// Returns the points the result text alone earns. For team "Eagles": "Eagles won by 20
        /// runs" gives PointsForWin, "Match tied" gives PointsForTie, "Match drawn" gives
        /// PointsForDraw, and "Hawks won" gives 0.
        /// </summary>
        public float CalculatePrimary(string team, string result)
        {
            float score = 0.0f;
            int resultCode = 0;  // 1 => win, 0 => draw, -1 => lost

            if (GameInstance.VERBOSE)
            {
                GameInstance.NOPLn(result);
            }

            // The draw/tie test runs before the team test, so a result such as "Eagles tied with
            // Hawks" counts as a tie even though it starts with the team. StartsWith is
            // case-sensitive, unlike the lowered draw/tie test.
            if (result.ToLower().IndexOf("draw") != -1 || result.ToLower().IndexOf("tied") != -1)
            {
                resultCode = 0;
            }
            else if (result.StartsWith(team))
            {
                resultCode = 1;
            }
            else
            {
                resultCode = -1;
            }

            if (resultCode == 1)
            {
                score += this.pointsForWin;
            }
            else if (resultCode == 0)
            {
                // Inside the draw case, the word "tied" selects PointsForTie and any other text
                // selects PointsForDraw.
                score += result.ToLower().IndexOf("tied") != -1 ? this.pointsForTie : this.pointsForDraw;
            }

            // A loss adds nothing, so the result is 0, PointsForWin, PointsForTie or PointsForDraw
            // as a float.
            return score;
        }

        /// <summary>
        /// Sums the awards of every PointsRules entry that matches. Here index is the innings
        /// currently being scored and stats is indexed by innings number, and an innings index of
        /// -1 in a rule always means index. The total starts at 0 and leaves out the
        /// CalculatePrimary points. An index outside stats throws IndexOutOfRangeException.
        /// </summary>
        public float CalculateSecondary(string team, string result, int index, InningStatistics[] stats)
        {
            float score = 0.0f;

            if (GameInstance.VERBOSE)
            {
                GameInstance.NOPLn(result);
            }

            int resultCode = 0;  // 1 => win, 0 => draw, -1 => lost

            if (result.ToLower().IndexOf("draw") != -1 || result.ToLower().IndexOf("tied") != -1)
            {
                resultCode = 0;
            }
            else if (result.StartsWith(team))
            {
                resultCode = 1;
            }
            else
            {
                resultCode = -1;
            }

            // Rules are independent: each one starts again with shouldApply true and no
            // constraint, and several rules can add to the same total.
            for (int i = 0; i < this.pointsRules.Count; ++i)
            {
                // A rule with fewer than three fields throws IndexOutOfRangeException only when
                // parts[1] or parts[2] is reached, which happens only if its preconditions pass.
                string[] parts = this.pointsRules[i].Split(':');
                string[] preconditions = parts[0].Split(',');

                bool shouldApply = true;
                // A value of -1 means no limit. A "<N" precondition replaces it with N, which is
                // then passed to CountRuns or CountWickets.
                int constraint = -1;

                // check for preconditions
                for (int j = 0; j < preconditions.Length; ++j)
                {
                    // Tokens are combined with AND in list order, and tokens with any other first
                    // character leave shouldApply unchanged. An empty token, as in "W,,L", throws
                    // on [0].
                    if (preconditions[j][0] == 'W')
                    {
                        shouldApply = (shouldApply && (resultCode == 1));
                    }
                    else if (preconditions[j].CompareTo("DL") == 0 || preconditions[j].CompareTo("LD") == 0)
                    {
                        // "DL" and "LD" are matched before the single-letter L and D tests, which
                        // would otherwise take them by their first character.
                        shouldApply = (shouldApply && (resultCode == 0 || resultCode == -1));
                    }
                    else if (preconditions[j][0] == 'L')
                    {
                        shouldApply = (shouldApply && (resultCode == -1));
                    }
                    else if (preconditions[j][0] == 'D')
                    {
                        shouldApply = (shouldApply && (resultCode == 0));
                    }
                    // abandon applies regardless
                    else if (preconditions[j][0] == 'A')
                    {
                        // This resets the flag rather than ANDing it, so earlier failed tokens are
                        // discarded while later ones still narrow the result. "W,A" passes on any
                        // result, but "A,W" needs a win.
                        shouldApply = true;
                    }
                    // ball constraint
                    else if (preconditions[j][0] == '<')
                    {
                        // For example, "<60" sets constraint to 60. Text after '<' that is not an
                        // integer throws FormatException.
                        constraint = int.Parse(preconditions[j].Substring(1));
                    }
                }

                // check for and/or for greaterthan, lessthan and checkstat
                if (shouldApply)
                {
                    // The first token is the operator. If its first character is not '>', '<' or
                    // '=', no test runs and the award applies whenever the preconditions passed.
                    string[] andors = parts[1].Split(',');

                    if (andors[0][0] == '>')
                    {
                        // rr is not per innings
                        if (andors[1].CompareTo("RR") == 0)
                        {
                            // "RR" is tested before the 'R' branch because it also starts with R.
                            // Tokens 2 to 4 are the two innings indices and a float multiplier.
                            int teamIndex1 = int.Parse(andors[2]);
                            int teamIndex2 = int.Parse(andors[3]);
                            float rrConstant = float.Parse(andors[4]);

                            // The rate test uses >= and has no team check, and it applies only
                            // while innings teamIndex1 is being scored. With ">,RR,0,1,1.2" and
                            // run rates 6.0 and 4.8, 6.0 >= 5.76 holds while index is 0.
                            shouldApply = (shouldApply && (index == teamIndex1 && stats[teamIndex1].RunRate >= stats[teamIndex2].RunRate * rrConstant));
                        }
                        // R:[teamindex]:runs
                        else if (andors[1][0] == 'R')
                        {
                            int ind = -1;

                            // A ';' list leaves ind at -1, so the runs test is made on the current
                            // innings.
                            if (andors[2].IndexOf(';') == -1)
                            {
                                ind = int.Parse(andors[2]);
                            }

                            if (ind == -1)
                            {
                                ind = index;
                            }

                            // With a constraint, the test uses CountRuns(constraint); without one,
                            // it uses the innings' full Runs.
                            if (constraint > -1)
                            {
                                shouldApply = stats[ind].CountRuns(constraint) > int.Parse(andors[3]);
                            }
                            else
                            {
                                shouldApply = stats[ind].Runs > int.Parse(andors[3]);
                            }

                            // A ';' list also limits the rule to listed innings. ">,R,0;2,100"
                            // applies only while index is 0 or 2, and only when that innings has
                            // more than 100 runs.
                            if (andors[2].IndexOf(';') != -1)
                            {
                                bool found = false;

                                for (int ind2 = 0; ind2 < andors[2].Split(';').Length; ++ind2)
                                {
                                    if (int.Parse(andors[2].Split(';')[ind2]) == index)
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    shouldApply = false;
                                }
                            }

                            // The award goes only to the side named as Team1 of the tested
                            // innings.
                            shouldApply = shouldApply && stats[ind].Team1.CompareTo(team) == 0;
                        }
                        // W:[teamindex]:wickets
                        else if (andors[1][0] == 'W')
                        {
                            int ind = -1;

                            if (andors[2].IndexOf(';') == -1)
                            {
                                ind = int.Parse(andors[2]);
                            }

                            if (ind == -1)
                            {
                                ind = index;
                            }

                            // Unlike the runs test, this calls CountWickets even when constraint
                            // is -1.
                            shouldApply = stats[ind].CountWickets(constraint) > int.Parse(andors[3]);

                            if (andors[2].IndexOf(';') != -1)
                            {
                                bool found = false;

                                for (int ind2 = 0; ind2 < andors[2].Split(';').Length; ++ind2)
                                {
                                    if (int.Parse(andors[2].Split(';')[ind2]) == index)
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    shouldApply = false;
                                }
                            }

                            // Wicket awards go to the side named as Team2 of the tested innings.
                            shouldApply = shouldApply && stats[ind].Team2.CompareTo(team) == 0;
                        }
                        // runs:runs
                        else if (IsInteger(andors[1]) && IsInteger(andors[2]))
                        {
                            // Example ">,0,1": if innings 0 has Team1 "Eagles" with 300 runs and
                            // innings 1 has Team1 "Hawks" with 250 runs, "Eagles" scores the award
                            // only while index is 0.
                            int firstInnings = int.Parse(andors[1]);
                            if (firstInnings == -1)
                            {
                                firstInnings = index;
                            }

                            int secondInnings = int.Parse(andors[2]);
                            if (secondInnings == -1)
                            {
                                secondInnings = index;
                            }

                            shouldApply = stats[firstInnings].Runs > stats[secondInnings].Runs;
                            // The second check requires secondInnings's Team1 to be a different side
                            // from team.
                            shouldApply = shouldApply && stats[firstInnings].Team1.CompareTo(team) == 0 && stats[secondInnings].Team1.CompareTo(team) != 0;
                            // Awarded only while scoring innings firstInnings, so the bonus is not
                            // counted once per innings.
                            shouldApply = shouldApply && index == firstInnings;
                        }
                    }
                    else if (andors[0][0] == '<')
                    {
                        // R:[teamindex]:runs
                        if (andors[1][0] == 'R')
                        {
                            // This form has no ';' list; int.Parse throws FormatException on one.
                            int ind = int.Parse(andors[2]);
                            if (ind == -1)
                            {
                                ind = index;
                            }

                            // As with '>', a constraint switches the test from full Runs to
                            // CountRuns(constraint).
                            if (constraint > -1)
                            {
                                shouldApply = stats[ind].CountRuns(constraint) < int.Parse(andors[3]);
                            }
                            else
                            {
                                shouldApply = stats[ind].Runs < int.Parse(andors[3]);
                            }
                            shouldApply = shouldApply && stats[ind].Team1.CompareTo(team) == 0;
                        }
                        // W:[teamindex]:wickets
                        else if (andors[1][0] == 'W')
                        {
                            int ind = int.Parse(andors[2]);
                            if (ind == -1)
                            {
                                ind = index;
                            }

                            // CountWickets receives the constraint even when it is -1, and the
                            // award goes to the Team2 side.
                            shouldApply = stats[ind].CountWickets(constraint) < int.Parse(andors[3]);
                            shouldApply = shouldApply && stats[ind].Team2.CompareTo(team) == 0;
                        }
                        // runs:runs
                        else if (IsInteger(andors[1]) && IsInteger(andors[2]))
                        {
                            int firstInnings = int.Parse(andors[1]);
                            if (firstInnings == -1)
                            {
                                firstInnings = index;
                            }

                            int secondInnings = int.Parse(andors[2]);
                            if (secondInnings == -1)
                            {
                                secondInnings = index;
                            }

                            // The runs test here is strictly lower, and as before the award is
                            // counted only while innings firstInnings is scored.
                            shouldApply = stats[firstInnings].Runs < stats[secondInnings].Runs;
                            shouldApply = shouldApply && stats[firstInnings].Team1.CompareTo(team) == 0 && !(stats[secondInnings].Team1.CompareTo(team) == -1);
                            shouldApply = shouldApply && index == firstInnings;
                        }
                    }
                    else if (andors[0][0] == '=')
                    {
                        // R:[teamindex]:runs
                        if (andors[1][0] == 'R')
                        {
                            int ind = int.Parse(andors[2]);
                            if (ind == -1)
                            {
                                ind = index;
                            }

                            // An exact match uses CountRuns even with no constraint, which passes
                            // -1.
                            shouldApply = stats[ind].CountRuns(constraint) == int.Parse(andors[3]);
                            shouldApply = shouldApply && stats[ind].Team1.CompareTo(team) == 0;
                        }
                        // W:[teamindex]:wickets
                        else if (andors[1][0] == 'W')
                        {
                            int ind = int.Parse(andors[2]);
                            if (ind == -1)
                            {
                                ind = index;
                            }

                            // Without a constraint, the test compares the innings' total Wickets
                            // exactly.
                            if (constraint != -1)
                            {
                                shouldApply = stats[ind].CountWickets(constraint) == int.Parse(andors[3]);
                            }
                            else
                            {
                                shouldApply = stats[ind].Wickets == int.Parse(andors[3]);
                            }

                            shouldApply = shouldApply && stats[ind].Team2.CompareTo(team) == 0;
                        }
                        // runs:runs
                        else if (IsInteger(andors[1]) && IsInteger(andors[2]))
                        {
                            int index1 = int.Parse(andors[1]);
                            if (index1 == -1)
                            {
                                index1 = index;
                            }

                            int index2 = int.Parse(andors[2]);
                            if (index2 == -1)
                            {
                                index2 = index;
                            }

                            // This requires equal runs in both innings, and the award is counted
                            // only while innings index1 is scored.
                            shouldApply = stats[index1].Runs == stats[index2].Runs;
                            shouldApply = shouldApply && stats[index1].Team1.CompareTo(team) == 0 && !(stats[index2].Team1.CompareTo(team) == -1);
                            shouldApply = shouldApply && index == index1;
                        }
                    }
                }

                if (shouldApply)
                {
                    // A single token is a constant award; more tokens form an expression read by
                    // the stack below.
                    string[] con = parts[2].Split(',');

                    if (con.Length == 1)
                    {
                        // "2" adds 2. float.Parse uses the current culture and throws
                        // FormatException on text it cannot read.
                        score += float.Parse(con[0]);

                        if (GameInstance.VERBOSE)
                        {
                            GameInstance.NOPLn("SCORE: " + score + "\n");
                        }
                    }
                    else
                    {
                        // Tokens are pushed in order and popped from the end, so evaluation runs
                        // right to left. leftOperand/rightOperand hold the first and second operand; -10000 marks
                        // an empty slot, so real operand values at or below -1000 are taken for
                        // empty. A third operand before an operator is dropped.
                        Stack<string> stack = new Stack<string>();

                        // Because the last token is popped first, operators must come before their
                        // operands in the rule text. "*,R-1,2" with 150 runs pops 2 into
                        // leftOperand, 150 into rightOperand, then pushes "300.000000", which is
                        // popped into leftOperand and added.
                        for (int it = 0; it < con.Length; ++it)
                        {
                            stack.Push(con[it]);
                        }

                        float total = 0.0f;
                        float leftOperand = -10000;
                        float rightOperand = -10000;

                        // The loop ends only when the stack is empty. Each operator pushes one
                        // value back, so a stack of n tokens needs about n plus the number of
                        // operators pops.
                        while (stack.Count > 0)
                        {
                            string item = stack.Pop();

                            if (GameInstance.VERBOSE)
                            {
                                GameInstance.NOPLn("POP: " + item);
                            }

                            // float
                            if (IsFloat(item))
                            {
                                // IsFloat is tested before the operator characters, so "-5" is
                                // read as a number and only a bare "-" acts as subtraction.
                                if (GameInstance.VERBOSE)
                                {
                                    GameInstance.NOPLn("HERE");
                                }

                                if (leftOperand < -1000)
                                {
                                    leftOperand = float.Parse(item);

                                    if (GameInstance.VERBOSE)
                                    {
                                        GameInstance.NOPLn("LEFT: " + leftOperand);
                                    }
                                }
                                else if (rightOperand < -1000)
                                {
                                    rightOperand = float.Parse(item);

                                    if (GameInstance.VERBOSE)
                                    {
                                        GameInstance.NOPLn("RIGHT: " + rightOperand);
                                    }
                                }
                            }
                            // *
                            else if (item[0] == '*')
                            {
                                // The result goes back on the stack and is popped next as leftOperand.
                                // Example: "2,R-1,*" with 150 runs gives R→leftOperand 150, 2→rightOperand 2,
                                // then 300 is pushed and added.
                                stack.Push((leftOperand * rightOperand).ToString("f6"));

                                if (GameInstance.VERBOSE)
                                {
                                    GameInstance.NOPLn("PUSH: " + stack.Peek());
                                }

                                // Both slots are cleared so the pushed result lands in
                                // leftOperand. An operator popped while the slots are empty
                                // combines the -10000 markers themselves, so "2,R-1,*" adds
                                // 100000000 rather than 300.
                                leftOperand = -10000;
                                rightOperand = -10000;
                            }
                            // +
                            else if (item[0] == '+')
                            {
                                stack.Push((leftOperand + rightOperand).ToString("f6"));

                                if (GameInstance.VERBOSE)
                                {
                                    GameInstance.NOPLn("PUSH: " + stack.Peek());
                                }

                                // "+,R0,10" with 120 runs pops 10 and then 120 and pushes
                                // "130.000000".
                                leftOperand = -10000;
                                rightOperand = -10000;
                            }
                            // -
                            else if (item[0] == '-')
                            {
                                // Operand order is reversed: the value popped second (rightOperand) minus
                                // the value popped first (leftOperand). "10,R0,-" with 120 runs gives 10
                                // - 120 = -110.
                                stack.Push((rightOperand - leftOperand).ToString("f6"));

                                if (GameInstance.VERBOSE)
                                {
                                    GameInstance.NOPLn("PUSH: " + stack.Peek());
                                }

                                // "-,R0,10" with 120 runs pops 10 into leftOperand and 120 into
                                // rightOperand, then pushes 120 - 10 = 110.
                                leftOperand = -10000;
                                rightOperand = -10000;
                            }
                            // Runs
                            else if (item[0] == 'R')
                            {
                                // left
                                if (leftOperand < -1000)
                                {
                                    // The digits after 'R' are the innings index, and "R-1" means
                                    // the current innings. A bare "R" throws FormatException from
                                    // int.Parse("").
                                    int ind = int.Parse(item.Substring(1));
                                    if (ind == -1)
                                    {
                                        ind = index;
                                    }

                                    // Operand tokens read full Runs and ignore any "<N"
                                    // constraint. If both slots are already full, the token is
                                    // dropped.
                                    leftOperand = stats[ind].Runs;

                                    if (GameInstance.VERBOSE)
                                    {
                                        GameInstance.NOPLn("*LEFT: " + leftOperand);
                                    }
                                }
                                else if (rightOperand < -1000)
                                {
                                    int ind = int.Parse(item.Substring(1));
                                    if (ind == -1)
                                    {
                                        ind = index;
                                    }

                                    rightOperand = stats[ind].Runs;

                                    if (GameInstance.VERBOSE)
                                    {
                                        GameInstance.NOPLn("*RIGHT: " + rightOperand);
                                    }
                                }
                            }
                            // Wickets
                            else if (item[0] == 'W')
                            {
                                // left
                                if (leftOperand < -1000)
                                {
                                    // "W1" reads stats[1].Wickets and "W-1" reads the current
                                    // innings; like the R tokens, it ignores the constraint.
                                    int ind = int.Parse(item.Substring(1));
                                    if (ind == -1)
                                    {
                                        ind = index;
                                    }

                                    leftOperand = stats[ind].Wickets;

                                    if (GameInstance.VERBOSE)
                                    {
                                        GameInstance.NOPLn("*LEFT: " + leftOperand);
                                    }
                                }
                                else if (rightOperand < -1000)
                                {
                                    int ind = int.Parse(item.Substring(1));
                                    if (ind == -1)
                                    {
                                        ind = index;
                                    }

                                    rightOperand = stats[ind].Wickets;

                                    if (GameInstance.VERBOSE)
                                    {
                                        GameInstance.NOPLn("*RIGHT: " + rightOperand);
                                    }
                                }
                            }
                        }

                        // Adds leftOperand, falling back to rightOperand, or 0 if both are empty; an unapplied
                        // trailing operand is lost.
                        score += leftOperand > -1000 ? leftOperand : (rightOperand > -1000 ? rightOperand : 0);

                        if (GameInstance.VERBOSE)
                        {
                            GameInstance.NOPLn("TOTAL: " + score + " LEFT: " + leftOperand + " RIGHT: " + rightOperand + "\n");
                        }
                    }
                }
            }

            // The returned total is the sum of every matching award, and it is 0 when no rule
            // applies.
            return score;
        }
    }
}
