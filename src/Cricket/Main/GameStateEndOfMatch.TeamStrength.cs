/*
 * Rates a team at the end of a match by reading each player's Timing and Skill from
 * PlayerDescriptionManager, looking the players up through the team's roster in TeamManager. Both
 * methods rank the roster twice, once by Timing and once by Skill, in separate index arrays sorted
 * in descending order. Batting strength is then the mean of the six best Timing values. Bowling
 * strength is the mean of up to six of the best Skill values that reach the 0.5 cutoff. Both
 * results are on a 0 to 1 scale, since every rating is divided by 100.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Cricket.Main.GameObject;
using Xamarin.Essentials;

namespace Cricket.Main
{
    public partial class GameStateEndOfMatch : GameState
    {
        /// <summary>
        /// Returns the average scaled Timing of the team's six best-timed players, divided by six
        /// whatever the roster size.
        /// </summary>
        public float GetBattingStrength(string team)
        {
            float battingStrength = 0;
            int battingStrengthCount = 0;

            // The ranking is kept in index arrays so the roster list itself is never reordered;
            // each entry points back into Players.
            int[] timingIndex = new int[TeamManager.Instance.TeamList[team].Players.Count];
            int[] skillIndex = new int[TeamManager.Instance.TeamList[team].Players.Count];

            //creating index arrays
            for (int i = 0; i < TeamManager.Instance.TeamList[team].Players.Count; i++)
            {
                timingIndex[i] = i;
                skillIndex[i] = i;
            }

            // Exchange sort in descending order: each later player with a higher rating is swapped
            // into slot i and becomes the new best to beat, so slot i ends with the highest
            // remaining value. For example, Timing 40, 90, 70 sorts to 90, 70, 40.
            for (int i = 0; i < TeamManager.Instance.TeamList[team].Players.Count; i++)
            {
                string bestTimed = TeamManager.Instance.TeamList[team].Players[timingIndex[i]];
                string bestSkilled = TeamManager.Instance.TeamList[team].Players[skillIndex[i]];

                for (int j = i + 1; j < TeamManager.Instance.TeamList[team].Players.Count; j++)
                {
                    string timingCandidate = TeamManager.Instance.TeamList[team].Players[timingIndex[j]];
                    string skillCandidate = TeamManager.Instance.TeamList[team].Players[skillIndex[j]];

                    if (PlayerDescriptionManager.Instance.List[timingCandidate].Timing > PlayerDescriptionManager.Instance.List[bestTimed].Timing)
                    {
                        int t = timingIndex[i];
                        timingIndex[i] = timingIndex[j];
                        timingIndex[j] = t;
                        bestTimed = timingCandidate;
                    }

                    if (PlayerDescriptionManager.Instance.List[skillCandidate].Skill > PlayerDescriptionManager.Instance.List[bestSkilled].Skill)
                    {
                        int r = skillIndex[i];
                        skillIndex[i] = skillIndex[j];
                        skillIndex[j] = r;
                        bestSkilled = skillCandidate;
                    }
                }
            }

            for (int i = 0; i < TeamManager.Instance.TeamList[team].Players.Count; i++)
            {
                string bySkill = TeamManager.Instance.TeamList[team].Players[skillIndex[i]];
                string byTiming = TeamManager.Instance.TeamList[team].Players[timingIndex[i]];

                //calculating batting strength
                if (i < 6)
                {
                    battingStrength += ((PlayerDescriptionManager.Instance.List[byTiming].Timing/100f));
                }
            }

            // The divisor is fixed at six, so a team with fewer than six players scores lower. For
            // example, Timings 90, 80, 70, 60, 50, 40 sum to 3.9, giving 0.65.
            battingStrength /= 6f;

            return battingStrength;
        }

        /// <summary>
        /// Returns the average scaled Skill of up to six top-skilled players whose Skill is at
        /// least 50, or 0 when none qualify.
        /// </summary>
        public float GetBowlingStrength(string team)
        {
            float bowlingStrength = 0;
            int bowlingStrengthCount = 0;

            int[] timingIndex = new int[TeamManager.Instance.TeamList[team].Players.Count];
            int[] skillIndex = new int[TeamManager.Instance.TeamList[team].Players.Count];

            //creating index arrays
            for (int i = 0; i < TeamManager.Instance.TeamList[team].Players.Count; i++)
            {
                timingIndex[i] = i;
                skillIndex[i] = i;
            }

            // Same descending exchange sort as in GetBattingStrength, producing the Skill order
            // used below.
            for (int i = 0; i < TeamManager.Instance.TeamList[team].Players.Count; i++)
            {
                string bestTimed = TeamManager.Instance.TeamList[team].Players[timingIndex[i]];
                string bestSkilled = TeamManager.Instance.TeamList[team].Players[skillIndex[i]];

                for (int j = i + 1; j < TeamManager.Instance.TeamList[team].Players.Count; j++)
                {
                    string timingCandidate = TeamManager.Instance.TeamList[team].Players[timingIndex[j]];
                    string skillCandidate = TeamManager.Instance.TeamList[team].Players[skillIndex[j]];

                    if (PlayerDescriptionManager.Instance.List[timingCandidate].Timing > PlayerDescriptionManager.Instance.List[bestTimed].Timing)
                    {
                        int t = timingIndex[i];
                        timingIndex[i] = timingIndex[j];
                        timingIndex[j] = t;
                        bestTimed = timingCandidate;
                    }

                    if (PlayerDescriptionManager.Instance.List[skillCandidate].Skill > PlayerDescriptionManager.Instance.List[bestSkilled].Skill)
                    {
                        int r = skillIndex[i];
                        skillIndex[i] = skillIndex[j];
                        skillIndex[j] = r;
                        bestSkilled = skillCandidate;
                    }
                }
            }

            for (int i = 0; i < TeamManager.Instance.TeamList[team].Players.Count; i++)
            {
                string bySkill = TeamManager.Instance.TeamList[team].Players[skillIndex[i]];
                string byTiming = TeamManager.Instance.TeamList[team].Players[timingIndex[i]];

                //calculating bowling strength
                if (bowlingStrengthCount < 6 && ((PlayerDescriptionManager.Instance.List[bySkill].Skill/ 100f) >= 0.5f))
                {
                    bowlingStrength += ((PlayerDescriptionManager.Instance.List[bySkill].Skill/100f)); 
                    bowlingStrengthCount++;
                }
            }

            // Averages over the players actually counted. For example, Skills 80, 70, 55, 40 give
            // 2.05 / 3 ≈ 0.683. If no one qualifies, the count stays zero and 0 is returned
            // instead of dividing by zero.
            if (bowlingStrengthCount > 0)
                bowlingStrength /= bowlingStrengthCount;

            return bowlingStrength;
        }
    }
}
