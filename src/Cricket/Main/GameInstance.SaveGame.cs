/*
 * Writes the whole game state to a line-per-value text save file, and works out a Test match's
 * result text from the innings totals. SaveGame splits the writing into seven chunks that a frame
 * loader runs one per call, so the progress bar can be drawn between them. The chunks share one
 * StreamWriter that the first call opens and the last chunk closes. Lists are mostly written as a
 * count followed by their entries, so the file's meaning rests entirely on this write order.
 * GetTestStatus reads InningStatistics, Wickets, Day and Over to pick a status line.
 */
using System;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources.Strings;

namespace Cricket.Main
{
    public partial class GameInstance
    {
        /// <summary>
        /// Returns as soon as the loader is queued, before any data is written. The chunks then run
        /// on later loader calls, and callback runs once the last chunk has closed the file.
        /// </summary>
        public void SaveGame(string filename, Action callback = null)
        {
            // IndexOf looks for WriteFolder anywhere in the name, not only at its start.
            // "slot1.sv" becomes WriteFolder + "slot1.sv", and a name that already contains the
            // folder is used unchanged.
            filename = filename.IndexOf(Game.WriteFolder) == -1 ? Game.WriteFolder + filename : filename;
            // The writer is created here, at call time, so an existing file of this name is
            // overwritten now even though its contents are written frames later. Every chunk
            // writes through this same writer, and only the final chunk closes it.
            System.IO.StreamWriter dat = new System.IO.StreamWriter(filename);
            // Seven chunks run in this fixed order, one per loader call. Nothing in the file
            // labels a field, so each value is identified by its position alone.
            Action[] Chunks = new Action[] {
                () => {
                // Clouds go to their own file, named by replacing ".sv" in the save name, so
                // "slot1.sv" gives "slot1.cloud". When clouds is null, no such file is written.
                if(clouds != null)
                    clouds.Save( filename.Replace(".sv",".cloud"));
                // Reports step 1 of 7. Setting shouldRender lets the progress bar be drawn before
                // the next chunk runs.
                UICore.ShowProgress(1,7,"Saving game",true,false,true,true);
                Game.shouldRender = true;
            },
                () => {
                // The header fields are written as single lines before anything that depends on a
                // version check or a mode flag.
                dat.WriteLine("VER" + Game.VERSION);
                dat.WriteLine(wet);
                dat.WriteLine(aveWet);
                dat.WriteLine(minWet);
                dat.WriteLine(maxWet);
                dat.WriteLine(LightLevel);
                dat.WriteLine(UniqueID);
                // Exactly one title line is written in every case. The three isTournament/isSeries
                // branches cover all four flag combinations, and manager and career take
                // precedence over them. The exhibition title uses the in-game clock padded with
                // spaces; the others use the real date and time padded with zeros, so 9:05 prints
                // as "09:05".
                if (isManager)
                    dat.WriteLine(managerName + " - " + tournamentName + " @ " + System.DateTime.Now.ToShortDateString() + " - " + Strings.Pad(System.DateTime.Now.Hour, 2, '0') + ":" + Strings.Pad(System.DateTime.Now.Minute, 2, '0'));
                else if (IsCareer)
                    dat.WriteLine(FindCareerPlayer() + " - " + tournamentName + " @ " + System.DateTime.Now.ToShortDateString() + " - " + Strings.Pad(System.DateTime.Now.Hour, 2, '0') + ":" + Strings.Pad(System.DateTime.Now.Minute, 2, '0'));
                else if (!isTournament && !isSeries)
                    dat.WriteLine(BattingTeam + " vs " + BowlingTeam + " - " + Strings.Pad(TimeManager.Instance.Hour(this), 2, ' ') + ":" + Strings.Pad(TimeManager.Instance.Minute(this), 2, ' ') + ":" + Strings.Pad(TimeManager.Instance.Second(this), 2, ' '));
                else if (isTournament)
                    dat.WriteLine(tournamentName + " - " + tournamentLocation + " @ " + System.DateTime.Now.ToShortDateString() + " - " + Strings.Pad(System.DateTime.Now.Hour, 2, '0') + ":" + Strings.Pad(System.DateTime.Now.Minute, 2, '0'));
                else if (isSeries)
                    dat.WriteLine((domesticLeague != null && domesticLeague.Length > 0 ? domesticLeague : tournamentName) + " - " + tournamentLocation + " @ " + System.DateTime.Now.ToShortDateString() + " - " + Strings.Pad(System.DateTime.Now.Hour, 2, '0') + ":" + Strings.Pad(System.DateTime.Now.Minute, 2, '0'));
                // IVERSION is the running build's own number. These checks therefore fix which
                // optional fields this build writes, not which fields an older file holds.
                if (Game.IVERSION >= 3000)
                {
                    dat.WriteLine(StartTime);
                }
                // ToMove is written as key count, then for each key the key, its list count and
                // its items. For example, {"A": ["x", "y"]} becomes 1, A, 2, x, y.
                if (Game.IVERSION >= 2881)
                {
                    dat.WriteLine(TeamManager.ToMove.Keys.Count);
                    foreach (string k in TeamManager.ToMove.Keys)
                    {
                        dat.WriteLine(k);
                        dat.WriteLine(TeamManager.ToMove[k].Count);
                        foreach (string l in TeamManager.ToMove[k])
                        {
                            dat.WriteLine(l);
                        }
                    }
                }
                // Booleans are stored as 1 or 0 throughout the file.
                dat.WriteLine(isManager ? 1 : 0);
                dat.WriteLine(managerTeam);
                dat.WriteLine(managerName);
                dat.WriteLine(IsCareer ? 1 : 0);
                dat.WriteLine(IsSuperOver ? 1 : 0);
                dat.WriteLine(UsedFastSim ? 1 : 0);
                UICore.ShowProgress(2,7,"Saving game",true,false,true,true);
                Game.shouldRender = true;
            },
                () => {
                // The career block is written only when IsCareer is set. Otherwise this chunk
                // writes nothing except its progress update, so the IsCareer flag written in the
                // previous chunk is what shows whether the block is present.
                if (IsCareer)
                {
                    dat.WriteLine(careerDifficulty);
                    dat.WriteLine(ftpIndex);
                    dat.WriteLine(toNational?1:0);
                    dat.WriteLine((int)tournamentMode);
                    dat.WriteLine(careerGame);
                    dat.WriteLine(careerStage);
                    dat.WriteLine(careerDay);
                    dat.WriteLine(prevCareerDay);
                    dat.WriteLine(calendarDay);
                    dat.WriteLine(calendarMonth);
                    dat.WriteLine(calendarYear);
                    dat.WriteLine(calendarDay2);
                    dat.WriteLine(calendarMonth2);
                    dat.WriteLine(calendarYear2);
                    dat.WriteLine(careerFTPTeams.Count);
                    // careerFTPMode, careerFTPDay, careerFTPMonth and careerFTPYear are indexed in
                    // step with careerFTPTeams. Each of them must hold at least
                    // careerFTPTeams.Count entries.
                    for (int i = 0; i < careerFTPTeams.Count; i++)
                    {
                        dat.WriteLine(careerFTPTeams[i]);
                        dat.WriteLine((int)careerFTPMode[i]);
                        dat.WriteLine(careerFTPDay[i]);
                        dat.WriteLine(careerFTPMonth[i]);
                        dat.WriteLine(careerFTPYear[i]);
                    }
                    // Each sponsorship takes four lines, with Start written through ToString. The
                    // same count-then-records form is used for the items that follow.
                    dat.WriteLine(careerSponsorship.Count);
                    for (int i = 0; i < careerSponsorship.Count; i++)
                    {
                        dat.WriteLine(careerSponsorship[i].Start.ToString());
                        dat.WriteLine(careerSponsorship[i].Duration);
                        dat.WriteLine(careerSponsorship[i].Amount);
                        dat.WriteLine(careerSponsorship[i].Name);
                    }
                    dat.WriteLine(careerItem.Count);
                    for (int i = 0; i < careerItem.Count; i++)
                    {
                        dat.WriteLine(careerItem[i].Name);
                        dat.WriteLine(careerItem[i].Cost);
                        dat.WriteLine(careerItem[i].Paid);
                        dat.WriteLine(careerItem[i].Interest);
                        dat.WriteLine(careerItem[i].Purchased.ToString());
                    }
                    // Players and teams are written as a count, then one record per key, each
                    // written by its manager's own Save into this writer.
                    dat.WriteLine(PlayerDescriptionManager.Instance.List.Keys.Count);
                    foreach (string k in PlayerDescriptionManager.Instance.List.Keys)
                        PlayerDescriptionManager.Instance.Save(dat, k, this);
                    dat.WriteLine(TeamManager.Instance.TeamList.Keys.Count);
                    foreach (string k in TeamManager.Instance.TeamList.Keys)
                        TeamManager.Instance.Save(dat, k);
                    // backup is written only when toNational is set. That flag was written earlier
                    // in this block, so its value records whether the backup data follows.
                    if (toNational)
                        backup.Save(dat);
                }
                UICore.ShowProgress(3,7,"Saving game",true,false,true,true);
                Game.shouldRender = true;
            },
                () => {
                // Match-level state is written in every mode, ahead of the Test-only section.
                dat.WriteLine(coneAngle);
                dat.WriteLine(officiatingUmpires[0]);
                dat.WriteLine(officiatingUmpires[1]);
                dat.WriteLine(usedSim?1:0);
                dat.WriteLine(isSplit ? 1 : 0);
                dat.WriteLine(splitCount);
                // A leading 1 marks that the Test fields and the rough grid follow; a lone 0 marks
                // their absence. The grid is walked with x outer and y inner, writing four lines
                // per cell, so a 2-by-3 grid adds 24 lines.
                if (mode == GameMode.Test)
                {
                    dat.WriteLine(1);
                    dat.WriteLine(dayStart);
                    dat.WriteLine(inningNumberStart);
                    dat.WriteLine(overStart);
                    dat.WriteLine(day);
                    dat.WriteLine(maxDays);
                    dat.WriteLine(over);
                    dat.WriteLine(ballAge);
                    dat.WriteLine(inningBreak);
                    dat.WriteLine(lastInningBreak);
                    dat.WriteLine(deteriorate);
                    for (int x = 0; x < ROUGH_W; x++)
                        for (int y = 0; y < ROUGH_H; y++)
                        {
                            dat.WriteLine(rough[x, y]);
                            dat.WriteLine(roughImg[x, y]);
                            dat.WriteLine(roughOfs[x, y, 0]);
                            dat.WriteLine(roughOfs[x, y, 1]);
                        }
                }
                else
                    dat.WriteLine(0);
                // A team missing from TeamList still gets an empty line here, so the next value
                // stays at its expected position.
                if (TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
                    dat.WriteLine(TeamManager.Instance.TeamList[BattingTeam].Keeper);
                else
                    dat.WriteLine();
                if (TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
                    dat.WriteLine(TeamManager.Instance.TeamList[BowlingTeam].Keeper);
                else
                    dat.WriteLine();
                UICore.ShowProgress(4,7,"Saving game",true,false,true,true);
                Game.shouldRender = true;
            },
                () =>
            {
                // The instance's own Save writes its share of the state into the same writer at
                // this point in the sequence.
                Save(dat);
                UICore.ShowProgress(5,7,"Saving game",true,false,true,true);
                Game.shouldRender = true;
            },
                () => {
                // Each side is written as a flag: 1, then the team name and its first Expected
                // players, or 0 alone. Players must hold at least Expected entries.
                if (BattingTeam != null && TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
                {
                    dat.WriteLine(1);
                    dat.WriteLine(BattingTeam);
                    for (int x = 0; x < Expected; x++)
                        dat.WriteLine(TeamManager.Instance.TeamList[BattingTeam].Players[x]);
                }
                else
                    dat.WriteLine(0);
                if (BowlingTeam != null && TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
                {
                    dat.WriteLine(1);
                    dat.WriteLine(BowlingTeam);
                    for (int x = 0; x < Expected; x++)
                        dat.WriteLine(TeamManager.Instance.TeamList[BowlingTeam].Players[x]);
                }
                else
                    dat.WriteLine(0);
                // Competition type code: 0 for neither flag, 1 for tournament, 2 for series. When
                // both flags are set, 1 is written.
                if (!isTournament && !isSeries)
                    dat.WriteLine(0);
                else if (isTournament)
                    dat.WriteLine(1);
                else
                    dat.WriteLine(2);
                // Writes Expected pairs of "name,stamina" lines, batting side first in each pair,
                // giving 22 lines when Expected is 11. If either team is missing, ",0"
                // placeholders keep the line count the same. Every player named must have a
                // PlayerDescriptionManager entry.
                for (int x = 0; x < Expected; x++)
                    if (TeamManager.Instance.TeamList.ContainsKey(BattingTeam) && TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
                    {
                        dat.WriteLine(
                            TeamManager.Instance.TeamList[BattingTeam].Players[x] + "," +
                            PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BattingTeam].Players[x]].Stamina.ToString()
                            );
                        dat.WriteLine(
                            TeamManager.Instance.TeamList[BowlingTeam].Players[x] + "," +
                            PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BowlingTeam].Players[x]].Stamina.ToString()
                            );
                    }
                    else
                    {
                        dat.WriteLine(",0");
                        dat.WriteLine(",0");
                    }
                UICore.ShowProgress(6,7,"Saving game",true,false,true,true);
                Game.shouldRender = true;
            },
                () => {
                // This block is written only for tournaments and series; otherwise a single 0
                // stands in for it. In a series, seriesGames comes first, so the block's layout
                // depends on the type code written in the previous chunk.
                if (isTournament || isSeries)
                {
                    if(isSeries)
                        dat.WriteLine(seriesGames);
                    dat.WriteLine(tournamentLocation);
                    dat.WriteLine(knockoutStage);
                    dat.WriteLine(bestOf);
                    dat.WriteLine(SquadSize);
                    // prevTeams is nested three levels deep (k, then l, then m) down to a
                    // standings record. Each level writes its key count before its keys.
                    dat.WriteLine(prevTeams.Keys.Count);
                    foreach (string k in prevTeams.Keys)
                    {
                        dat.WriteLine(k);
                        dat.WriteLine(prevTeams[k].Keys.Count);
                        foreach (string l in prevTeams[k].Keys)
                        {
                            dat.WriteLine(l);
                            dat.WriteLine(prevTeams[k][l].Keys.Count);
                            foreach(string m in prevTeams[k][l].Keys)
                            {
                                dat.WriteLine(m);
                                dat.WriteLine((int)prevTeams[k][l][m].Control);
                                dat.WriteLine(prevTeams[k][l][m]._Points);
                                dat.WriteLine(prevTeams[k][l][m].BP);
                                dat.WriteLine(prevTeams[k][l][m].Wins);
                                dat.WriteLine(prevTeams[k][l][m].Losses);
                                dat.WriteLine(prevTeams[k][l][m].Draws);
                                dat.WriteLine(prevTeams[k][l][m].Result.Count);
                                for (int i = 0; i < prevTeams[k][l][m].Result.Count; i++)
                                {
                                    // Each result writes its Overs key count, then for each key
                                    // the runs, wickets and overs, and then its own Save. Runs and
                                    // Wickets must contain every key that Overs has.
                                    dat.WriteLine(prevTeams[k][l][m].Result[i].Overs.Keys.Count);
                                    foreach (string kk in prevTeams[k][l][m].Result[i].Overs.Keys)
                                    {
                                        dat.WriteLine(kk);
                                        dat.WriteLine(prevTeams[k][l][m].Result[i].Runs[kk]);
                                        dat.WriteLine(prevTeams[k][l][m].Result[i].Wickets[kk]);
                                        dat.WriteLine(prevTeams[k][l][m].Result[i].Overs[kk]);
                                    }
                                    prevTeams[k][l][m].Result[i].Save(dat);
                                }
                            }
                        }
                    }
                    // Squads are read from TeamManager's TeamList by the inner key, not from teams
                    // itself, so TeamList must hold every team named here. A null squad is written
                    // as a count of 0.
                    dat.WriteLine(teams.Keys.Count);
                    foreach (string k in teams.Keys)
                    {
                        dat.WriteLine(k);
                        dat.WriteLine(teams[k].Keys.Count);
                        foreach (string l in teams[k].Keys)
                        {
                            dat.WriteLine(l);
                            if(TeamManager.Instance.TeamList[l].Squad != null)
                            {
                                dat.WriteLine(TeamManager.Instance.TeamList[l].Squad.Count);
                                for (int i = 0; i < TeamManager.Instance.TeamList[l].Squad.Count; i++)
                                    dat.WriteLine(TeamManager.Instance.TeamList[l].Squad[i]);
                            }
                            else
                            {
                                dat.WriteLine(0);
                            }
                            // Standings fields follow the squad in the same order used for
                            // prevTeams.
                            dat.WriteLine((int)teams[k][l].Control);
                                dat.WriteLine(teams[k][l]._Points);
                            dat.WriteLine(teams[k][l].BP);
                            dat.WriteLine(teams[k][l].Wins);
                            dat.WriteLine(teams[k][l].Losses);
                            dat.WriteLine(teams[k][l].Draws);
                            dat.WriteLine(teams[k][l].Result.Count);
                            for (int i = 0; i < teams[k][l].Result.Count; i++)
                            {
                                dat.WriteLine(teams[k][l].Result[i].Overs.Keys.Count);
                                foreach (string kk in teams[k][l].Result[i].Overs.Keys)
                                {
                                    dat.WriteLine(kk);
                                    dat.WriteLine(teams[k][l].Result[i].Runs[kk]);
                                    dat.WriteLine(teams[k][l].Result[i].Wickets[kk]);
                                    dat.WriteLine(teams[k][l].Result[i].Overs[kk]);
                                }
                                teams[k][l].Result[i].Save(dat);

                            }
                        }
                    }
                    // Fixtures are grouped by key, each group written as a count and then six
                    // lines per fixture. A null result or winner is written as an empty line.
                    dat.WriteLine(fixture.Keys.Count);
                    foreach (string k in fixture.Keys)
                    {
                        dat.WriteLine(k);
                        dat.WriteLine(fixture[k].Count);
                        for (int i = 0; i < fixture[k].Count; i++)
                        {
                            dat.WriteLine(fixture[k][i].Team1);
                            dat.WriteLine(fixture[k][i].Team2);
                            dat.WriteLine(fixture[k][i].Time);
                            dat.WriteLine(fixture[k][i].Venue);
                            dat.WriteLine(fixture[k][i].result != null ? fixture[k][i].result : "");
                            dat.WriteLine(fixture[k][i].Winner != null ? fixture[k][i].Winner : "");
                        }
                    }
                    // gameNumber is written as key count followed by key/value line pairs.
                    dat.WriteLine(gameNumber.Keys.Count);
                    foreach (string k in gameNumber.Keys)
                    {
                        dat.WriteLine(k);
                        dat.WriteLine(gameNumber[k]);
                    }
                    dat.WriteLine(TournamentKnockout?1:0);
                    dat.WriteLine(tournamentTeams);
                    dat.WriteLine(pools);
                    dat.WriteLine(TournamentTop);
                    // With a current fixture, six of its fields are written; without one, a single
                    // empty line is written instead.
                    if (currentFixture != null)
                    {
                        dat.WriteLine(currentFixture.Pool);
                        dat.WriteLine(currentFixture.Team1);
                        dat.WriteLine(currentFixture.Team2);
                        dat.WriteLine(currentFixture.Time);
                        dat.WriteLine(currentFixture.Venue);
                        dat.WriteLine(currentFixture.result);
                    }
                    else
                        dat.WriteLine();
                    dat.WriteLine(tournamentWinner);
                    dat.WriteLine(isTournamentDone?1:0);
                    dat.WriteLine(domesticLeague);
                    dat.WriteLine(domesticStage);
                    dat.WriteLine(domesticPool);
                    // tournamentStage is stored as its integer value, as the other enums are.
                    dat.WriteLine((int)tournamentStage);
                    dat.WriteLine(tournamentResult.Count);
                    for (int i = 0; i < tournamentResult.Count; i++)
                        dat.WriteLine(tournamentResult[i]);
                    // Per-player tournament statistics are written as the player count followed by
                    // each player's key and stat lines. These are separate from the career player
                    // records written in the third chunk.
                    dat.WriteLine(PlayerDescriptionManager.Instance.List.Keys.Count);
                    foreach (string k in PlayerDescriptionManager.Instance.List.Keys)
                    {
                        dat.WriteLine(k);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Runs);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].BallsFaced);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Fours);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Sixes);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Hundreds);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Fifties);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].NotOuts);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].HighestScore);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].HighestNotOut ? 1 : 0);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Innings);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].RunsConceded);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Wickets);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Balls);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].MostWickets);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].MostRuns);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].FourWicketHauls);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].FiveWicketHauls);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].TenWicketHauls);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Catches);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Runouts);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].Stumpings);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].BattingForm);
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].BowlingForm);
                        // Then the player's seasons in this mode, which the records screens need: their count, then each.
                        dat.WriteLine(PlayerDescriptionManager.Instance.List[k].careerHistory.ContainsKey(mode) ? PlayerDescriptionManager.Instance.List[k].careerHistory[mode].Count : 0);
                        if (PlayerDescriptionManager.Instance.List[k].careerHistory.ContainsKey(mode))
                            foreach (CareerDescription c in PlayerDescriptionManager.Instance.List[k].careerHistory[mode])
                                c.Save(dat);
                    }
                }
                else
                    dat.WriteLine(0);
                // These closing fields are written in every mode, after the tournament block or
                // its 0 marker.
                dat.WriteLine(simmedCareer ? 1 : 0);
                dat.WriteLine(LastHour);
                dat.WriteLine(DeclinedDraw ? 1 : 0);
                // Close flushes everything written so far and releases the file, so it must follow
                // the last write.
                dat.Close();
                // Progress reaches 7 of 7 only after the file is closed.
                UICore.ShowProgress(7, 7, "Saving game", true,false,true,true);
                Game.shouldRender = true;
            }};
            // The loader runs one chunk per call, so each chunk sees only the state left by
            // earlier chunks; step is captured by the closure and advances after the chunk
            // returns. It goes first in the queue: only the first loader runs each frame, and an
            // autosave's own loader waits, running, for this one's callback.
            int step = 0;
            // loader is declared before it is assigned so the lambda can pass its own registration
            // to RemoveLoader.
            Action loader = null;
            loader = Game.AddLoader(() =>
            {
                Chunks[step]();
                // The check runs after the chunk has executed. With seven chunks, the seventh call
                // raises step to 7, which exceeds 6, so the loader removes itself and no chunk
                // runs twice.
                if ((++step) > Chunks.Length - 1)
                {
                    Game.RemoveLoader(loader);
                    // suppressNextRender is cleared before callback runs, so the callback sees it
                    // already false.
                    Game.suppressNextRender = false;
                    if (callback != null)
                        callback();
                }

            }, false, true);
        }

        /// <summary>
        /// Exposes day, which GetTestStatus reads through this property for its draw checks.
        /// </summary>
        public int Day
        {
            get
            {
                return day;
            }
            set
            {
                day = value;
            }
        }

        public int BallAge
        {
            get
            {
                return ballAge;
            }
            set
            {
                ballAge = value;
            }
        }

        /// <summary>
        /// Returns the running build's IVERSION; the filename argument is not read.
        /// </summary>
        public int GetGameVersion(string filename)
        {
            return Game.IVERSION;
        }

        /// <summary>
        /// Returns null until at least three innings have a ball bowled. After that it returns a
        /// status sentence built from run totals, innings counts and wickets.
        /// </summary>
        public string GetTestStatus()
        {
            // last ends as the number of innings with Balls > 0, minus one. With two innings
            // started, last is 1 and the method falls through to null.
            int last = -1;
            if (this.InningStatistics != null)
            {
                for (int x = 0; x < this.InningStatistics.Length; x++)
                {
                    if (this.InningStatistics[x] != null)
                    {
                        if (this.InningStatistics[x].Balls > 0)
                        {
                            last++;
                        }
                    }
                }
            }

            // The two sides are taken from the first innings. Every later innings' runs are
            // credited by comparing its Team1 with these names.
            string team1 = this.InningStatistics[0].Team1;
            string team2 = this.InningStatistics[0].Team2;
            float team1Runs = 0;
            float team2Runs = 0;
            int team1Innings = 0;
            int team2Innings = 0;

            // Innings 0 and 1 go to team1 and team2 directly.
            if (last >= 0)
            {
                team1Runs += this.InningStatistics[0].Runs;
                team1Innings++;
            }
            if (last >= 1)
            {
                team2Runs += this.InningStatistics[1].Runs;
                team2Innings++;
            }
            if (last >= 2)
            {
                // The third innings counts for team1 if its Team1 matches the first innings';
                // otherwise it counts for team2. For A, then B, then B again, team2 ends with two
                // innings and team1 with one.
                if (this.InningStatistics[2].Team1.CompareTo(team1) == 0)
                {
                    team1Runs += this.InningStatistics[2].Runs;
                    team1Innings++;
                }
                else
                {
                    team2Runs += this.InningStatistics[2].Runs;
                    team2Innings++;
                }
            }

            if (last >= 3)
            {
                // The fourth innings is credited to team2 when its Team1 equals team2; otherwise
                // it goes to team1.
                if (this.InningStatistics[3].Team1.CompareTo(team2) == 0)
                {
                    team2Runs += this.InningStatistics[3].Runs;
                    team2Innings++;
                }
                else
                {
                    team1Runs += this.InningStatistics[3].Runs;
                    team1Innings++;
                }
            }

            string status = "";
            // Three innings: if the third has reached Wickets and the side with two innings still
            // trails, an innings win is reported. For example, A 400 against B 150 and 200 gives
            // team2Runs 350, so "A wins by an innings and 50 runs."
            if (last == 2)
            {
                if (this.InningStatistics[2].Wickets == Wickets)
                {
                    status = "Match ongoing";
                    if (team1Innings == 2 && team2Innings == 1)
                    {
                        if (team1Runs < team2Runs)
                            status = team2 + " wins by an innings and " + (team2Runs - team1Runs) + " runs.";
                    }
                    else if (team2Innings == 2 && team1Innings == 1)
                    {
                        if (team2Runs < team1Runs)
                            status = team1 + " wins by an innings and " + (team1Runs - team2Runs) + " runs.";
                    }
                }
                else if (this.Day >= 5 && this.Over >= 90)
                {
                    status = "Match drawn.";
                }
                else
                    status = "Match ongoing";
            }
            else if (last >= 3)
            {
                // Four innings with the last at Wickets: the side with more total runs wins by the
                // difference, so 520 against 480 gives "wins by 40 runs". Equal totals report a
                // tie.
                if (this.InningStatistics[3].Wickets == Wickets)
                {
                    if (team1Runs < team2Runs)
                        status = team2 + " wins by " + (team2Runs - team1Runs) + " runs.";
                    else if (team2Runs < team1Runs)
                        status = team1 + " wins by " + (team1Runs - team2Runs) + " runs.";
                    else if (team2Runs == team1Runs)
                        status = "Match tied.";
                    else
                        status = "Match drawn.";
                }
                else
                {
                    // Fourth innings still open: if team1 leads and the fourth innings is team1's,
                    // it wins by Wickets minus wickets fallen. With Wickets at 10 and 4 down, that
                    // reads "by 6 wickets."
                    if (team1Runs > team2Runs)
                    {
                        if (this.InningStatistics[3].Team1.CompareTo(team1) == 0)
                            status = team1 + " wins by " + (Wickets - this.InningStatistics[3].Wickets) + " wickets.";
                        else
                        {
                            // When team1 leads but the fourth innings is not team1's, only the day
                            // and over limit decides between drawn and ongoing.
                            if (this.Day >= 5 && this.Over >= 90)
                            {
                                if (team1Runs == team2Runs)
                                    status = "Match tied.";
                                else
                                    status = "Match drawn.";
                            }
                            else
                                status = "Match ongoing";
                        }
                    }
                    else if (team1Runs < team2Runs)
                    {
                        // When team2 leads and the fourth innings is team2's, team2 wins by the
                        // wickets it has left. Otherwise the limit check decides between drawn and
                        // ongoing.
                        if (this.InningStatistics[3].Team1.CompareTo(team2) == 0)
                            status = team2 + " wins by " + (Wickets - this.InningStatistics[3].Wickets) + " wickets.";
                        else if (team1Runs == team2Runs)
                            status = "Match tied.";
                        else if (this.Day >= 5 && this.Over >= 90)
                            status = "Match drawn.";
                        else
                            status = "Match ongoing";
                    }
                    else if (team1Runs == team2Runs)
                    {
                        // Level totals with the innings still open stay "Match ongoing" until day
                        // 5, over 90.
                        if (this.Day >= 5 && this.Over >= 90)
                            status = "Match drawn.";
                        else
                            status = "Match ongoing";
                    }
                    else
                        status = "Match drawn.";
                }
            }
            else
                status = null;
            // status is null only when fewer than three innings have started.
            return status;
        }
    }
}
