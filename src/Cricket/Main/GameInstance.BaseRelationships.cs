/*
 * Gives every player on a domestic team a fresh relationship table, starting each teammate and the
 * coach at zero.
 */
using Cricket.Main.GameObject;
using System;
using System.Collections.Generic;

namespace Cricket.Main
{
    public partial class GameInstance
    {
        public void GenerateBaseRelationships()
        {
            foreach (string teamName in TeamManager.Instance.TeamList.Keys)
            {
                if (TeamManager.Instance.TeamList[teamName].Type == Team.TeamType.Domestic)
                {
                    foreach (string playerA in TeamManager.Instance.TeamList[teamName].Players)
                    {
                        // A new dictionary replaces any earlier one, so a player listed on two
                        // domestic teams keeps only the last team's entries.
                        PlayerDescriptionManager.Instance.List[playerA].Relationship = new Dictionary<string, int>();
                        foreach (string playerB in TeamManager.Instance.TeamList[teamName].Players)
                        {
                            // Skips the player's own name, so a squad of five yields four teammate
                            // entries plus the coach.
                            if (playerA.CompareTo(playerB) != 0)
                            {
                                PlayerDescriptionManager.Instance.List[playerA].Relationship.Add(playerB, 0);
                            }
                        }
                        PlayerDescriptionManager.Instance.List[playerA].Relationship.Add("COACH", 0);
                    }
                }
            }
        }
    }
}
