/*
 * Builds the next career stage's generated teams and uses them to score the career player's
 * promotion chance and to hand out transfer offers to strong players. CalculatePromotionChance and
 * OfferVerticalTransfer both seed a Random from GetSeed and repeat the same steps in the same
 * order. They rename generated teams that share a code word with existing teams, rate the career
 * team by its top-six skill and timing averages, derive a cutoff, generate squads and rank each
 * roster. CalculatePromotionChance stops there and returns a ratio against the cutoff;
 * OfferVerticalTransfer goes on to make offers, showing a modal offer screen to the career player
 * and choosing at random for everyone else. Moves are then applied by
 * VerticalTransfersWithoutPlayer, which queues serialized players on TeamManager.ToMove and
 * rebuilds team structures, or by VerticalTransfersWithPlayer when the career player accepts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cricket.Main.GameObject;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    public partial class GameInstance
    {
        /// <summary>
        /// Returns the career player's higher of OriginalTiming and OriginalSkill divided by the
        /// cutoff, capped at 1. The generated teams it builds stay in locals and are not stored by
        /// this method. For example, skill 50, timing 43 and cutoff 71.7 give max(0.60, 0.70) =
        /// 0.70, while skill 80 gives 1.116, which is capped to 1.
        /// </summary>
        public float CalculatePromotionChance()
        {
            // Seeding from GetSeed makes the draws repeatable. OfferVerticalTransfer draws in the
            // same order up to squad generation, so with the same seed and data both reach the
            // same cutoff and the same per-team draws.
            Random random = new Random(GetSeed);

            // Provisional cutoff on the 0–100 rating scale for the next stage: stage 0 gives 0.70
            // × (0.9 to 1.05) × 100, so 63 to 73.5. It is replaced below by a value from the
            // team's own ratings, but this draw still advances the seeded sequence.
            float teamSkillCutoff = (0.65f + (0.05f * (careerStage + 1))) * (0.9f + (((float)random.NextDouble()) * 0.15f)) * 100;

            string player = FindCareerPlayer();
            PlayerDescription playerDesc = PlayerDescriptionManager.Instance.List[player];
            // The career player's salary at their current team; it becomes the fourth entry of
            // teamStats.
            float salary = playerDesc.Salary(FindPlayerTeam());

            //Make a list of countries
            Dictionary<string, string> toMove = new Dictionary<string, string>();
            // The career team's country and the next stage number select which generated team
            // names come back.
            string currCountry = TeamManager.Instance.FindCareerCountry(FindPlayerTeam());

            // Maps each generated key to a full team name. The career player's name hash is passed
            // as the name seed, so the names depend on the player as well as the stage.
            Dictionary<string, string> teamNames = RegionalDescriptionManager.Instance.GenerateTeamNames(currCountry, careerStage + 1, player.GetHashCode());
            // Collects the full names of existing teams that a generated team takes over.
            List<string> toRemove = new List<string>();

            // existingTeamRenames maps an existing full team name to the final name of the
            // generated team replacing it, and generatedTeamRenames maps the generated key to that
            // same name. Existing players are later routed through the first map into the
            // generated roster.
            Dictionary<string, string> existingTeamRenames = new Dictionary<string, string>();
            Dictionary<string, string> generatedTeamRenames = new Dictionary<string, string>();

            //Rename teams
            foreach (string name in teamNames.Keys)
            {
                bool found = false;

                // The first space-separated word acts as the team code; a generated key and an
                // existing team match when their first words are equal.
                string code = name.Split(' ')[0];
                string fullName = "";

                //Sift through previous teams
                foreach (string team in TeamManager.Instance.TeamList.Keys)
                {
                    string preCode = team.Split(' ')[0];
                    // Stops at the first existing team with that code, in TeamList enumeration
                    // order.
                    if (code == preCode)
                    {
                        fullName = team;
                        found = true;
                        break;
                    }
                }

                // An empty fullName means no existing team shares the code, so the generated name
                // is kept unchanged.
                if (fullName.Length > 0)
                {
                    string newName = teamNames[name];
                    string[] generatedWords = newName.Split(' ');
                    string[] existingWords = fullName.Split(' ');

                    // Takes the generated first word, the existing second word, and the generated
                    // third word if there is one, otherwise the existing third word. For example,
                    // "Abc Foo Bar" against existing "Abc Qux Baz" gives "Abc Qux Bar", and "Abc
                    // Foo" gives "Abc Qux Baz". The existing name needs at least two words, and
                    // three when the generated one has fewer, or indexing throws.
                    string finalName = generatedWords[0] + " " + existingWords[1] + " " + (generatedWords.Length > 2 ? generatedWords[2] : existingWords[2]);

                    // Pairs each generated key and each existing team at most once; a later key
                    // hitting an already paired existing team keeps its generated name.
                    if (!generatedTeamRenames.ContainsKey(name) && !existingTeamRenames.ContainsKey(fullName))
                    {
                        toRemove.Add(fullName);
                        generatedTeamRenames.Add(name, finalName);
                        existingTeamRenames.Add(fullName, finalName);
                    }
                }
            }

            // Applies the collected renames to the dictionary values once the scan is finished.
            foreach (string name in generatedTeamRenames.Keys)
            {
                teamNames[name] = generatedTeamRenames[name];
            }

            // Removes only keys equal to an existing team's full name; Remove ignores names that
            // are not keys.
            for (int i = 0; i < toRemove.Count; i++)
            {
                teamNames.Remove(toRemove[i]);
            }

            // teamPlayers maps a final team name to its generated players by name, and
            // allTeamPlayers maps it to the roster names, including carried-over existing players.
            Dictionary<string, Dictionary<string, PlayerDescription>> teamPlayers = new Dictionary<string, Dictionary<string, PlayerDescription>>();
            Dictionary<string, List<string>> allTeamPlayers = new Dictionary<string, List<string>>();
            Dictionary<string, float[]> teamStatLists = new Dictionary<string, float[]>();
            float[] teamStats = null;

            List<int> skillList = new List<int>();
            List<int> timingList = new List<int>();

            string pTeam = FindPlayerTeam();
            // Collects indices into the career team's Squad of players rated above 39 in skill
            // and, separately, in timing. Players at 39 or below never count toward the team's
            // strength.
            for (int j = 0; j < TeamManager.Instance.TeamList[pTeam].Squad.Count; j++)
            {
                if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[j]].OriginalSkill > 39)
                {
                    skillList.Add(j);
                }

                if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[j]].OriginalTiming > 39)
                {
                    timingList.Add(j);
                }
            }
            // Exchange sort into descending skill: any later entry beating position j is swapped
            // in, so position j ends holding the highest remaining value.
            for (int j = 0; j < skillList.Count; j++)
            {
                for (int k = j + 1; k < skillList.Count; k++)
                {
                    if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[skillList[k]]].OriginalSkill > PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[skillList[j]]].OriginalSkill)
                    {
                        int temp = skillList[j];
                        skillList[j] = skillList[k];
                        skillList[k] = temp;
                    }
                }
            }

            // Sorts the timing indices the same way, by descending OriginalTiming.
            for (int j = 0; j < timingList.Count; j++)
            {
                for (int k = j + 1; k < timingList.Count; k++)
                {
                    if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[timingList[k]]].OriginalTiming > PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[timingList[j]]].OriginalTiming)
                    {
                        int temp = timingList[j];
                        timingList[j] = timingList[k];
                        timingList[k] = temp;
                    }
                }
            }

            // Keeps the six best in each list, so each average below covers at most six players.
            while (skillList.Count > 6)
                skillList.RemoveAt(6);
            while (timingList.Count > 6)
                timingList.RemoveAt(6);

            float timing = 0;
            float skill = 0;

            for (int j = 0; j < skillList.Count; j++)
            {
                skill += PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[skillList[j]]].OriginalSkill;
            }
            for (int j = 0; j < timingList.Count; j++)
            {
                timing += PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[timingList[j]]].OriginalTiming;
            }

            // Averages on the 0–100 scale. For example, top skills 80, 75, 70, 65, 60 and 50 sum
            // to 400, giving an average of 66.7.
            skill /= skillList.Count;
            timing /= timingList.Count;

            // Rescales the averages to fractions, so 66.7 becomes 0.667.
            skill /= 100.0f;
            timing /= 100.0f;
            // Describes the career player's current team, and is shown beside every offer: skill,
            // timing, their mean, and the career salary.
            teamStats = new float[] { skill, timing, (skill + timing) / 2.0f, salary, };

            // Final cutoff: the stronger fraction plus up to 0.1, capped at 1, back on the 0–100
            // scale. For example, 0.667 and 0.60 with a draw of 0.5 give min(1, 0.717) × 100 =
            // 71.7.
            teamSkillCutoff = Math.Min(1, Math.Max(teamStats[0], teamStats[1]) + ((float)random.NextDouble()) * 0.1f) * 100;

            foreach (KeyValuePair<string, string> entry in teamNames)
            {
                // The spread for this team's target rating is 0 to 9, raised to at least 1 so the
                // modulo below never divides by zero.
                int plusOrMinusSkill = random.Next() % 10;
                plusOrMinusSkill = Math.Max(plusOrMinusSkill, 1);

                // The base squad shape is 7 batsmen, 7 bowlers and 3 or 4 all-rounders.
                int teamBatsmen = 7;
                int teamBowlers = 7;
                int teamAllrounders = 3 + (random.Next() % 2);

                // Moves all-rounders into another role while the total stays fixed. Below 0.1, two
                // go to batting; from 0.1 to 0.2, two go to bowling; from 0.2 to 0.25, one goes to
                // batting; from 0.25 to 0.5, one goes to bowling; at 0.5 or above the shape is
                // unchanged. Starting from 3 all-rounders, a two-player shift leaves 1.
                float teamChance = (float)random.NextDouble();
                if (teamChance < 0.1f)
                {
                    teamAllrounders -= 2;
                    teamBatsmen += 2;
                }
                else if (teamChance < 0.2f)
                {
                    teamAllrounders -= 2;
                    teamBowlers += 2;
                }
                else if (teamChance < 0.25f)
                {
                    teamAllrounders--;
                    teamBatsmen++;
                }
                else if (teamChance < 0.5f)
                {
                    teamAllrounders--;
                    teamBowlers++;
                }
                // Squad size is the three role counts plus 2, which is 19 or 20 whatever the
                // shift. The target is the cutoff minus spread/2 (integer halving) plus 0 to
                // spread−1, over 100. A cutoff of 71.7 with spread 5 gives 0.697 to 0.737. The
                // last two arguments grow by 2 per stage, giving 20 and 12 for stage 0.
                // allTeamPlayers is passed holding the teams built so far.
                Dictionary<string, PlayerDescription> playerList = TeamManager.Instance.GenerateTeam
                    (PlayerDescriptionManager.Instance.List, allTeamPlayers, "South Africa", (teamSkillCutoff - plusOrMinusSkill / 2 + random.Next() % plusOrMinusSkill) / 100.0f, 0.1f,
                        teamBatsmen + teamBowlers + teamAllrounders + 2, teamBatsmen, teamBowlers, teamAllrounders, 2, PlayerDescriptionManager.Instance.List, FindCareerPlayer(), 18 + 2 * (careerStage + 1), 10 + 2 * (careerStage + 1));

                // Keyed by final team name; two entries ending with the same value would make Add
                // throw.
                teamPlayers.Add(entry.Value, playerList);
                // The roster starts as exactly the generated player names.
                allTeamPlayers.Add(entry.Value, new List<string>());

                foreach (string e in playerList.Keys)
                {
                    allTeamPlayers[entry.Value].Add(e);
                }
            }

            // Players of each replaced existing team who beat the cutoff in timing or in skill
            // join the roster of the generated team that took that team's code. Everyone else from
            // that team is left out of the roster.
            foreach (string team in toRemove)
            {
                for (int j = 0; j < TeamManager.Instance.TeamList[team].Players.Count; j++)
                {
                    string name = TeamManager.Instance.TeamList[team].Players[j];
                    if (PlayerDescriptionManager.Instance.List[name].OriginalTiming > teamSkillCutoff || PlayerDescriptionManager.Instance.List[name].OriginalSkill > teamSkillCutoff)
                    {
                        allTeamPlayers[existingTeamRenames[team]].Add(name);
                    }
                }
            }

            // Within each roster, a later player moves ahead of position i when they beat it in
            // timing or in skill, so a player leading in either attribute wins the comparison.
            foreach (string team in allTeamPlayers.Keys)
            {
                for (int i = 0; i < allTeamPlayers[team].Count; i++)
                {
                    for (int j = i + 1; j < allTeamPlayers[team].Count; j++)
                    {
                        string name1 = allTeamPlayers[team][i];
                        string name2 = allTeamPlayers[team][j];

                        // Carried-over players are found in the global list; generated players
                        // exist only in this team's teamPlayers entry.
                        PlayerDescription player1 = PlayerDescriptionManager.Instance.List.ContainsKey(name1) ? PlayerDescriptionManager.Instance.List[name1] : teamPlayers[team][name1];
                        PlayerDescription player2 = PlayerDescriptionManager.Instance.List.ContainsKey(name2) ? PlayerDescriptionManager.Instance.List[name2] : teamPlayers[team][name2];

                        if (player2.OriginalTiming > player1.OriginalTiming || player2.OriginalSkill > player1.OriginalSkill)
                        {
                            string t = allTeamPlayers[team][j];
                            allTeamPlayers[team][j] = allTeamPlayers[team][i];
                            allTeamPlayers[team][i] = t;

                        }
                    }
                }

                // Each roster keeps at most its first 20 names after the reorder.
                while (allTeamPlayers[team].Count > 20)
                    allTeamPlayers[team].RemoveAt(20);
            }

            string career = FindCareerPlayer();
            int result = -1;

            // A snapshot of every known player name, taken before any transfer happens.
            string[] keys = new string[PlayerDescriptionManager.Instance.List.Keys.Count];
            PlayerDescriptionManager.Instance.List.Keys.CopyTo(keys, 0);

            Dictionary<string, float[]> keyStats = new Dictionary<string, float[]>();

            // For each generated team, averages its top six skill and top six timing ratings above
            // 39, as for the career team but kept on the 0–100 scale. Only generated players
            // count; carried-over existing players do not.
            foreach (string key in teamPlayers.Keys)
            {
                List<int> skillInd = new List<int>();
                List<int> timingInd = new List<int>();

                // Fixes an order over the team's keys so the index lists can point at players.
                List<string> names = new List<string>();
                foreach (string name in teamPlayers[key].Keys)
                {
                    names.Add(name);
                }

                for (int j = 0; j < names.Count; j++)
                {
                    if (teamPlayers[key][names[j]].OriginalSkill > 39)
                    {
                        skillInd.Add(j);
                    }
                    if (teamPlayers[key][names[j]].OriginalTiming > 39)
                    {
                        timingInd.Add(j);
                    }
                }

                for (int j = 0; j < skillInd.Count; j++)
                {
                    for (int k = j + 1; k < skillInd.Count; k++)
                    {
                        if (teamPlayers[key][names[skillInd[k]]].OriginalSkill > teamPlayers[key][names[skillInd[j]]].OriginalSkill)
                        {
                            int temp = skillInd[j];
                            skillInd[j] = skillInd[k];
                            skillInd[k] = temp;
                        }
                    }
                }

                for (int j = 0; j < timingInd.Count; j++)
                {
                    for (int k = j + 1; k < timingInd.Count; k++)
                    {
                        if (teamPlayers[key][names[timingInd[k]]].OriginalTiming > teamPlayers[key][names[timingInd[j]]].OriginalTiming)
                        {
                            int temp = timingInd[j];
                            timingInd[j] = timingInd[k];
                            timingInd[k] = temp;
                        }
                    }
                }

                while (skillInd.Count > 6)
                    skillInd.RemoveAt(6);
                while (timingInd.Count > 6)
                    timingInd.RemoveAt(6);

                float teamTiming = 0;
                float teamSkill = 0;

                for (int j = 0; j < skillInd.Count; j++)
                {
                    teamSkill += teamPlayers[key][names[skillInd[j]]].OriginalSkill;
                }
                for (int j = 0; j < timingInd.Count; j++)
                {
                    teamTiming += teamPlayers[key][names[timingInd[j]]].OriginalTiming;
                }

                teamSkill /= skillInd.Count;
                teamTiming /= timingInd.Count;

                // Each entry holds the team's average skill followed by its average timing.
                keyStats.Add(key, new float[] { teamSkill, teamTiming });
            }

            // Both ratings and the cutoff are on the 0–100 scale, so the ratio passes 1 for any
            // player above the cutoff, and the cap holds it there.
            return Math.Min(1, Math.Max(playerDesc.OriginalTiming / teamSkillCutoff, playerDesc.OriginalSkill / teamSkillCutoff));
        }

        /// <summary>
        /// toMove maps a player name to the team they join. Each player is saved as text under that
        /// team in TeamManager.ToMove before Regenerate runs on the same description. The entry and
        /// team slots then switch to the description's current Name. CleanTeamStructures and
        /// GenerateBaseRelationships run once at the end, even for an empty map.
        /// </summary>
        public void VerticalTransfersWithoutPlayer(Dictionary<string, string> toMove)
        {
            foreach (string name in toMove.Keys)
            {
                // Creates the destination's queue on first use, so several players moving to one
                // team share a list.
                if (!TeamManager.ToMove.ContainsKey(toMove[name]))
                {
                    TeamManager.ToMove.Add(toMove[name], new List<string>());
                }

                PlayerDescription playerDesc = PlayerDescriptionManager.Instance.List[name];

                string textPlayer = "";
                // Serializes before Regenerate, so the queued text holds the player as they were
                // when they left.
                using (StringWriter stream = new StringWriter())
                {
                    PlayerDescriptionManager.Instance.Save(stream, name, this);
                    textPlayer = stream.GetStringBuilder().ToString();
                }

                TeamManager.ToMove[toMove[name]].Add(textPlayer);

                // Name is read after this call, so the entry is removed under the old name and
                // added under the current Name. Add throws if that Name is already held by another
                // entry.
                playerDesc.Regenerate(name);

                PlayerDescriptionManager.Instance.List.Remove(name);
                PlayerDescriptionManager.Instance.List.Add(playerDesc.Name, playerDesc);

                // The team lookup uses the old name, which is still in the team's lists at this
                // point. A team not found in TeamList skips the roster update.
                string team = TeamManager.Instance.FindTeam(name);
                if (TeamManager.Instance.TeamList.ContainsKey(team))
                {
                    // The replacement name is appended, so it sits at the end of Players and Squad
                    // rather than in the old position.
                    TeamManager.Instance.TeamList[team].Players.Remove(name);
                    TeamManager.Instance.TeamList[team].Players.Add(playerDesc.Name);

                    TeamManager.Instance.TeamList[team].Squad.Remove(name);
                    TeamManager.Instance.TeamList[team].Squad.Add(playerDesc.Name);
                }
            }

            // Runs after the loop, so structures and relationships are rebuilt once from the final
            // rosters.
            CleanTeamStructures();

            GenerateBaseRelationships();
        }

        /// <summary>
        /// Returns 1 when the career player receives offers, 0 when only other players do, and -1
        /// when nobody does. With 0, the moves are applied and callback runs before returning. With
        /// 1, both wait for the modal offer screen. With -1, nothing is moved and callback is not
        /// called here.
        /// </summary>
        public int OfferVerticalTransfer(Action callback)
        {
            // Uses the same seed and the same draw order as CalculatePromotionChance, so both see
            // identical generated teams for the same data.
            Random random = new Random(GetSeed);
            // This value only advances the sequence; it is replaced inside the block below.
            float teamSkillCutoff = (0.65f + (0.05f * (careerStage + 1))) * (0.9f + (((float)random.NextDouble()) * 0.15f)) * 100;

            string player = FindCareerPlayer();
            PlayerDescription playerDesc = PlayerDescriptionManager.Instance.List[player];
            float salary = playerDesc.Salary(FindPlayerTeam());

            //Make a list of countries
            Dictionary<string, string> toMove = new Dictionary<string, string>();
            string currCountry = TeamManager.Instance.FindCareerCountry(FindPlayerTeam());

            Dictionary<string, string> teamNames = RegionalDescriptionManager.Instance.GenerateTeamNames(currCountry, careerStage + 1, player.GetHashCode());
            List<string> toRemove = new List<string>();

            Dictionary<string, string> existingTeamRenames = new Dictionary<string, string>();
            Dictionary<string, string> generatedTeamRenames = new Dictionary<string, string>();
            //Rename teams
            foreach (string name in teamNames.Keys)
            {
                bool found = false;

                string code = name.Split(' ')[0];
                string fullName = "";

                //Sift through previous teams
                foreach (string team in TeamManager.Instance.TeamList.Keys)
                {
                    string preCode = team.Split(' ')[0];
                    if (code == preCode)
                    {
                        fullName = team;
                        found = true;
                        break;
                    }
                }

                if (fullName.Length > 0)
                {
                    // A second generated name matching the same existing team is skipped, so the
                    // Add calls below cannot throw on a duplicate key.
                    string newName = teamNames[name];
                    string[] generatedWords = newName.Split(' ');
                    string[] existingWords = fullName.Split(' ');

                    // Builds the merged name the same way as in CalculatePromotionChance:
                    // generated first word, existing second word, and the generated or else
                    // existing third word.
                    string finalName = generatedWords[0] + " " + existingWords[1] + " " + (generatedWords.Length > 2 ? generatedWords[2] : existingWords[2]);

                    if (!generatedTeamRenames.ContainsKey(name) && !existingTeamRenames.ContainsKey(fullName))
                    {
                        toRemove.Add(fullName);
                        generatedTeamRenames.Add(name, finalName);
                        existingTeamRenames.Add(fullName, finalName);
                    }
                }
            }

            foreach (string name in generatedTeamRenames.Keys)
            {
                teamNames[name] = generatedTeamRenames[name];
            }

            for (int i = 0; i < toRemove.Count; i++)
            {
                teamNames.Remove(toRemove[i]);
            }

            Dictionary<string, Dictionary<string, PlayerDescription>> teamPlayers = new Dictionary<string, Dictionary<string, PlayerDescription>>();
            Dictionary<string, List<string>> allTeamPlayers = new Dictionary<string, List<string>>();
            Dictionary<string, float[]> teamStatLists = new Dictionary<string, float[]>();

            float[] teamStats = null;

            {
                // The enclosing braces limit skill and timing to this block. Without them, the
                // per-team skill and timing locals in the offer loop would clash with these names
                // and the method would not compile.
                List<int> skillList = new List<int>();
                List<int> timingList = new List<int>();

                string pTeam = FindPlayerTeam();
                for (int j = 0; j < TeamManager.Instance.TeamList[pTeam].Squad.Count; j++)
                {
                    if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[j]].OriginalSkill > 39)
                    {
                        skillList.Add(j);
                    }

                    if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[j]].OriginalTiming > 39)
                    {
                        timingList.Add(j);
                    }
                }

                for (int j = 0; j < skillList.Count; j++)
                {
                    for (int k = j + 1; k < skillList.Count; k++)
                    {
                        if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[skillList[k]]].OriginalSkill > PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[skillList[j]]].OriginalSkill)
                        {
                            int temp = skillList[j];
                            skillList[j] = skillList[k];
                            skillList[k] = temp;
                        }
                    }
                }

                for (int j = 0; j < timingList.Count; j++)
                {
                    for (int k = j + 1; k < timingList.Count; k++)
                    {
                        if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[timingList[k]]].OriginalTiming > PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[timingList[j]]].OriginalTiming)
                        {
                            int temp = timingList[j];
                            timingList[j] = timingList[k];
                            timingList[k] = temp;
                        }
                    }
                }


                while (skillList.Count > 6)
                    skillList.RemoveAt(6);
                while (timingList.Count > 6)
                    timingList.RemoveAt(6);

                float timing = 0;
                float skill = 0;

                for (int j = 0; j < skillList.Count; j++)
                {
                    skill += PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[skillList[j]]].OriginalSkill;
                }
                for (int j = 0; j < timingList.Count; j++)
                {
                    timing += PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[pTeam].Squad[timingList[j]]].OriginalTiming;
                }

                // Averages the top six ratings on the 0–100 scale before rescaling them to
                // fractions.
                skill /= skillList.Count;
                timing /= timingList.Count;

                skill /= 100.0f;
                timing /= 100.0f;

                // Passed unchanged to every GameStateOffer as the current team's row.
                teamStats = new float[] { skill, timing, (skill + timing) / 2.0f, salary, };

                // The cutoff every player is later tested against, on the 0–100 scale.
                teamSkillCutoff = Math.Min(1, Math.Max(teamStats[0], teamStats[1]) + ((float)random.NextDouble()) * 0.1f) * 100;
            }

            // Same squad draws as in CalculatePromotionChance, so each generated team's target
            // rating and role mix match that method.
            foreach (KeyValuePair<string, string> entry in teamNames)
            {
                int plusOrMinusSkill = random.Next() % 10;
                plusOrMinusSkill = Math.Max(plusOrMinusSkill, 1);

                int teamBatsmen = 7;
                int teamBowlers = 7;
                int teamAllrounders = 3 + (random.Next() % 2);

                float teamChance = (float)random.NextDouble();
                if (teamChance < 0.1f)
                {
                    teamAllrounders -= 2;
                    teamBatsmen += 2;
                }
                else if (teamChance < 0.2f)
                {
                    teamAllrounders -= 2;
                    teamBowlers += 2;
                }
                else if (teamChance < 0.25f)
                {
                    teamAllrounders--;
                    teamBatsmen++;
                }
                else if (teamChance < 0.5f)
                {
                    teamAllrounders--;
                    teamBowlers++;
                }
                Dictionary<string, PlayerDescription> playerList = TeamManager.Instance.GenerateTeam
                    (PlayerDescriptionManager.Instance.List, allTeamPlayers, "South Africa", (teamSkillCutoff - plusOrMinusSkill / 2 + random.Next() % plusOrMinusSkill) / 100.0f, 0.1f,
                        teamBatsmen + teamBowlers + teamAllrounders + 2, teamBatsmen, teamBowlers, teamAllrounders, 2, PlayerDescriptionManager.Instance.List, FindCareerPlayer(), 18 + 2 * (careerStage + 1), 10 + 2 * (careerStage + 1));

                teamPlayers.Add(entry.Value, playerList);
                allTeamPlayers.Add(entry.Value, new List<string>());

                foreach (string e in playerList.Keys)
                {
                    allTeamPlayers[entry.Value].Add(e);
                }
            }

            // Carries over strong players from each replaced existing team, exactly as in
            // CalculatePromotionChance.
            foreach (string team in toRemove)
            {
                for (int j = 0; j < TeamManager.Instance.TeamList[team].Players.Count; j++)
                {
                    string name = TeamManager.Instance.TeamList[team].Players[j];
                    if (PlayerDescriptionManager.Instance.List[name].OriginalTiming > teamSkillCutoff || PlayerDescriptionManager.Instance.List[name].OriginalSkill > teamSkillCutoff)
                    {
                        allTeamPlayers[existingTeamRenames[team]].Add(name);
                    }
                }
            }

            // Reorders each roster by timing-or-skill wins and trims it to 20 names.
            foreach (string team in allTeamPlayers.Keys)
            {
                for (int i = 0; i < allTeamPlayers[team].Count; i++)
                {
                    for (int j = i + 1; j < allTeamPlayers[team].Count; j++)
                    {
                        string name1 = allTeamPlayers[team][i];
                        string name2 = allTeamPlayers[team][j];

                        PlayerDescription player1 = PlayerDescriptionManager.Instance.List.ContainsKey(name1) ? PlayerDescriptionManager.Instance.List[name1] : teamPlayers[team][name1];
                        PlayerDescription player2 = PlayerDescriptionManager.Instance.List.ContainsKey(name2) ? PlayerDescriptionManager.Instance.List[name2] : teamPlayers[team][name2];

                        if (player2.OriginalTiming > player1.OriginalTiming || player2.OriginalSkill > player1.OriginalSkill)
                        {
                            string t = allTeamPlayers[team][j];
                            allTeamPlayers[team][j] = allTeamPlayers[team][i];
                            allTeamPlayers[team][i] = t;

                        }
                    }
                }

                while (allTeamPlayers[team].Count > 20)
                    allTeamPlayers[team].RemoveAt(20);
            }

            string career = FindCareerPlayer();
            int result = -1;

            // The offer loop walks this copy and checks that each name is still present before
            // reading it.
            string[] keys = new string[PlayerDescriptionManager.Instance.List.Keys.Count];
            PlayerDescriptionManager.Instance.List.Keys.CopyTo(keys, 0);

            Dictionary<string, float[]> keyStats = new Dictionary<string, float[]>();

            // Builds keyStats, the average skill and timing of each generated team's top six
            // players above 39; these are the bars players are compared against.
            foreach (string key in teamPlayers.Keys)
            {
                List<int> skillInd = new List<int>();
                List<int> timingInd = new List<int>();

                List<string> names = new List<string>();
                foreach (string name in teamPlayers[key].Keys)
                {
                    names.Add(name);
                }

                for (int j = 0; j < names.Count; j++)
                {
                    if (teamPlayers[key][names[j]].OriginalSkill > 39)
                    {
                        skillInd.Add(j);
                    }
                    if (teamPlayers[key][names[j]].OriginalTiming > 39)
                    {
                        timingInd.Add(j);
                    }
                }

                for (int j = 0; j < skillInd.Count; j++)
                {
                    for (int k = j + 1; k < skillInd.Count; k++)
                    {
                        if (teamPlayers[key][names[skillInd[k]]].OriginalSkill > teamPlayers[key][names[skillInd[j]]].OriginalSkill)
                        {
                            int temp = skillInd[j];
                            skillInd[j] = skillInd[k];
                            skillInd[k] = temp;
                        }
                    }
                }

                for (int j = 0; j < timingInd.Count; j++)
                {
                    for (int k = j + 1; k < timingInd.Count; k++)
                    {
                        if (teamPlayers[key][names[timingInd[k]]].OriginalTiming > teamPlayers[key][names[timingInd[j]]].OriginalTiming)
                        {
                            int temp = timingInd[j];
                            timingInd[j] = timingInd[k];
                            timingInd[k] = temp;
                        }

                    }
                }

                while (skillInd.Count > 6)
                    skillInd.RemoveAt(6);
                while (timingInd.Count > 6)
                    timingInd.RemoveAt(6);

                float teamTiming = 0;
                float teamSkill = 0;

                for (int j = 0; j < skillInd.Count; j++)
                {
                    teamSkill += teamPlayers[key][names[skillInd[j]]].OriginalSkill;
                }
                for (int j = 0; j < timingInd.Count; j++)
                {
                    teamTiming += teamPlayers[key][names[timingInd[j]]].OriginalTiming;
                }

                teamSkill /= skillInd.Count;
                teamTiming /= timingInd.Count;

                keyStats.Add(key, new float[] { teamSkill, teamTiming });
            }

            foreach (string name in keys)
            {
                if (PlayerDescriptionManager.Instance.List.ContainsKey(name))
                {
                    bool isPlayer = (career == name);

                    // Reset for each player, so offers made to one player never carry over to the
                    // next.
                    teamStatLists = new Dictionary<string, float[]>();
                    playerDesc = PlayerDescriptionManager.Instance.List[name];

                    // Only players above the cutoff in timing or in skill can receive offers at
                    // all.
                    if (playerDesc.OriginalTiming > teamSkillCutoff || playerDesc.OriginalSkill > teamSkillCutoff)
                    {
                        foreach (string key in teamPlayers.Keys)
                        {
                            // Existing national teams never make offers. Generated teams
                            // not yet in TeamList can always make one.
                            if (!TeamManager.Instance.TeamList.ContainsKey(key) || TeamManager.Instance.TeamList[key].Type != Team.TeamType.International)
                            {
                                // Team averages stay on the 0–100 scale here, unlike teamStats.
                                float skill = keyStats[key][0];
                                float timing = keyStats[key][1];

                                // A team is interested when the player beats its average in timing
                                // or in skill.
                                if (playerDesc.OriginalTiming > timing || playerDesc.OriginalSkill > skill)
                                {
                                    // Offer chance is Popularity / (skill/100 + timing/100) / 2,
                                    // so stronger teams offer less often. For example, popularity
                                    // 0.5 with averages 70 and 60 gives 0.5 / 1.3 / 2 ≈ 0.19.
                                    if (random.NextDouble() < playerDesc.Popularity / ((skill / 100) + (timing / 100)) / 2)
                                    {
                                        // Scales the career player's salary, taken at the top, by
                                        // how far this player exceeds the team. Timing 72 against
                                        // 60 gives 1.2, and skill 65 against 70 gives 0.93, so a
                                        // salary of 1000 becomes 1200.
                                        float salaryFactor = Math.Max(playerDesc.OriginalTiming / timing, playerDesc.OriginalSkill / skill);
                                        teamStatLists.Add(key, new float[] { skill, timing, (skill + timing) / 2f, salary * salaryFactor });
                                    }
                                }
                            }

                        }

                        if (teamStatLists.Count > 0)
                        {
                            NOPLn($"{name} : {TeamManager.Instance.FindTeam(name)}");
                            //Sort here
                            List<string> teamSelectedKeys = new List<string>();
                            List<int> teamSelectedInd = new List<int>();

                            // teamSelectedInd starts as 0 to n−1 in key order and is then sorted
                            // by descending mean rating, held in entry 2.
                            foreach (string key in teamStatLists.Keys)
                            {
                                teamSelectedInd.Add(teamSelectedInd.Count);
                                teamSelectedKeys.Add(key);
                            }

                            for (int j = 0; j < teamSelectedInd.Count; j++)
                            {
                                for (int k = j + 1; k < teamSelectedInd.Count; k++)
                                {
                                    if (teamStatLists[teamSelectedKeys[teamSelectedInd[k]]][2] > teamStatLists[teamSelectedKeys[teamSelectedInd[j]]][2])
                                    {
                                        int temp = teamSelectedInd[j];
                                        teamSelectedInd[j] = teamSelectedInd[k];
                                        teamSelectedInd[k] = temp;
                                    }
                                }
                            }

                            // Keeps four indices, and at most the first three reach
                            // promotionCaliber.
                            int maxRange = 4;
                            while (teamSelectedInd.Count > maxRange)
                                teamSelectedInd.RemoveAt(maxRange);

                            Dictionary<string, float[]> promotionCaliber = new Dictionary<string, float[]>();

                            for (int j = 0; j < Math.Min(3, teamSelectedInd.Count); j++)
                            {
                                promotionCaliber.Add(teamSelectedKeys[teamSelectedInd[j]], teamStatLists[teamSelectedKeys[teamSelectedInd[j]]]);
                            }

                            // The offer state receives up to three of the best offers plus the
                            // current team's row.
                            GameStateOffer state = new GameStateOffer(promotionCaliber, teamStats);
                            state.Parent = this;

                            if (isPlayer)
                            {
                                result = 1;

                                // Declared null first because the lambda refers to modal1 to
                                // remove itself, and a C# local cannot be used in its own
                                // initializer.
                                Action modal1 = null;

                                // AddModal returns the handle later given to RemoveModal. Each
                                // time the lambda runs with state.Action still -1, it draws one
                                // frame of the offer screen. Once an answer is set, it applies the
                                // transfers and removes itself.
                                modal1 = Game.AddModal(() =>
                                {
                                    // Action 1 accepts state.Selected; any other value except -1
                                    // is treated as a refusal.
                                    if (state.Action != -1)
                                    {
                                        // Reset on either answer, before any move is applied.
                                        cachedPlayerTeamList = new Dictionary<string, string>();
                                        if (state.Action == 1)
                                        {
                                            // This is the same toMove the offer loop filled, so
                                            // the career player's move joins every non-player move
                                            // decided in this round.
                                            toMove.Add(name, state.Selected);
                                            careerStage++;
                                            global::Utility.Input.SDL.Clear();

                                            if (isPlayer)
                                                Game.AddToast($"Welcome, kid! We've heard good things about you..", null, null, "texture://./textures/coach_happy.png");

                                            result = 1;
                                        }
                                        else
                                        {
                                            result = 0;
                                        }

                                        // A refusal moves only the other players. An acceptance
                                        // also hands over teamPlayers, teamNames and toRemove from
                                        // this call.
                                        if (result == 0)
                                        {
                                            VerticalTransfersWithoutPlayer(toMove);
                                        }
                                        else
                                        {
                                            VerticalTransfersWithPlayer(toMove, teamPlayers, teamNames, toRemove);
                                        }
                                        // callback runs only after the transfers have been
                                        // applied.
                                        callback.Invoke();
                                        Game.RemoveModal(modal1);
                                        // Pops only when the offer state is still on top, so any
                                        // state pushed over it stays.
                                        if (State.Peek() == state)
                                            State.Pop();

                                        return;
                                    }

                                    OpenGL.Init2D();

                                    if (!quickSim)
                                        OpenGL.Clear();

                                    // Exceptions from the offer state are logged by stack trace,
                                    // and the frame still finishes.
                                    try
                                    {
                                        state.ProcessInput(1); state.ProcessVisual(1, 1);

                                    }
                                    catch (Exception e)
                                    {
                                        NOPLn(e.StackTrace);
                                    }

                                    if (Index == -1 && Child.Count == 0)
                                        OpenGL.Update();
                                    global::Utility.Input.SDL.Update();
                                    OpenGL.Stop2D();
                                }
                                , false);
                            }
                            else
                            {
                                // Other players accept automatically, choosing uniformly among
                                // every team that offered, not only the three in promotionCaliber.
                                state.Action = 1;
                                List<string> selectKeys = new List<string>();
                                foreach (var entry in teamStatLists)
                                {
                                    selectKeys.Add(entry.Key);
                                }
                                state.Selected = selectKeys[random.Next() % selectKeys.Count];

                                toMove.Add(name, state.Selected);

                                // Non-player offers set result to 0 unless it is already 1. The
                                // career branch always sets 1, so the order of names in the
                                // snapshot does not change the final value.
                                result = isPlayer ? 1 : (result == 1 ? 1 : 0);
                            }
                        }
                    }
                }
            }
            // Only 0 applies moves here; with 1 the modal does it, and with -1 toMove is empty.
            if (result == 0)
            {
                VerticalTransfersWithoutPlayer(toMove);

                callback.Invoke();
            }

            return result;
        }
    }
}
