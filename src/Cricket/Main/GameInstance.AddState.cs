using System;
using System.Collections.Generic;
using Cricket.Main;
using SkiaSharp;
using Cricket.Utility;
using Utility.Input;
using OpenTK;
using Cricket.Resources.Maths;
using Cricket.Main.GameObject;
using Cricket.Resources;
using Xamarin.Essentials;
using static Microsoft.AppCenter.Analytics.Analytics;

namespace Cricket.Main {
    public partial class GameInstance {
        public void AddState (GameState newState, Boolean ignoreAll = false) {
			global::Utility.Input.SDL.Clear (false, 300);

			GameState oldState = (this.State != null && this.State.Count > 0) ? this.State.Peek ()
				: null;

			if (oldState != null)
				oldState.shouldAnimate = true;

			newState.Parent = this;
			
            //deal with innings/test match change

            if (!ignoreAll &&
                !(newState.GetType().IsSubclassOf(typeof(GameStateMenu)) && newState.GetType() != typeof(GameStateMatchState)) ) {

                bool changeModeState = false;
                bool end = false;

                if (inningNumber >= inningStatistics.Length || inningStatistics[inningNumber] == null) {
                    end = true;
                    changeModeState = true;
                    newState = new GameStateEndOfMatch();
                    newState.Parent = this;
                    this.state.Push (newState);
                    return;
                }
                else {
                    if (inningStatistics != null && inningNumber < inningStatistics.Length && inningStatistics[inningNumber] != null) {
                        if (Mode != GameMode.Test) { //1 day and 1/2 day

                            if (!isSplit) {
                                if (this.IsSuperOver) {
                                    if (inningNumber >= 3) {
                                        if (this.InningStatistics[3].Runs > this.InningStatistics[2].Runs || this.InningStatistics[3].Wickets > 1 || this.InningStatistics[3].Over.Count > 0) {
                                            end = true;
                                            changeModeState = true;
                                        }
                                    }
                                    else if (inningNumber == 2) {
                                        if (this.InningStatistics[2].Wickets > 1 || this.InningStatistics[2].Over.Count > 0) {
                                            changeModeState = true;
                                        }
                                    }
                                }
                                else if (inningNumber >= 1) {
                                    if (((this.dlTargetRuns != -1 && this.InningStatistics[1].Runs > this.dlTargetRuns) || this.InningStatistics[1].Runs > this.InningStatistics[0].Runs) && this.Mode != GameMode.Beach || this.InningStatistics[1].Wickets == this.Wickets || this.inningStatistics[this.inningNumber].Over.Count >= this.MaximumOvers && this.MaximumOvers > 0) {
                                        end = true;
                                        changeModeState = true;
                                    }

                                    if (Mode == GameMode.T20 && inningStatistics[0].Runs == inningStatistics[1].Runs && end) {
                                        ModalMessage ("The game is tied and will go into overtime with the Super Over!", "NOTE!");

                                        this.IsSuperOver = true;
                                        end = false;
                                        changeModeState = true;

                                        InningStatistics[] old = new InningStatistics[4];
                                        old[0] = inningStatistics[0];
                                        old[1] = inningStatistics[1];

                                        inningStatistics = old;
                                    }
                                }
                                else if (inningNumber == 0) {
                                    if (inningStatistics[inningNumber].Wickets == this.Wickets || this.inningStatistics[this.inningNumber].Over.Count >= this.MaximumOvers && this.MaximumOvers > 0) {
                                        changeModeState = true;
                                    }
                                }
                            }
                            else {
                                if (splitCount >= 3) { //end of match
                                    if (inningStatistics[1].Runs > inningStatistics[0].Runs || this.inningStatistics[this.inningNumber].Over.Count >= this.MaximumOvers && this.MaximumOvers > 0) { //second innings won
                                        end = true;
                                        changeModeState = true;
                                    }
                                }
                                else if (splitCount >= 2) { //innings break
                                    if (inningStatistics[0].Runs > inningStatistics[1].Runs && inningStatistics[1].Wickets == Wickets) { //first innings won
                                        end = true;
                                        changeModeState = true;
                                    }
                                }
                                else if (splitCount >= 1) { //first innings break
                                    if (inningStatistics[1].Runs > inningStatistics[0].Runs && inningStatistics[0].Wickets == Wickets) {
                                        end = true;
                                        changeModeState = true;
                                    }
                                }

                                if (inningStatistics[inningNumber].Wickets == this.Wickets || this.inningStatistics[this.inningNumber].Over.Count >= this.MaximumOvers && this.MaximumOvers > 0) {
                                    changeModeState = true;
                                }
                            }

                            if (inningNumber < 2 && inningStatistics[inningNumber].OverEnd && inningStatistics[inningNumber].Over.Count >= this.maximumOvers) {
                                changeModeState = true;
                            }

                            int maxSplit = 20;

                            if (isSplit) {
                                if (splitCount == 0 && this.InningStatistics[0].Over.Count >= maxSplit) {
                                    changeModeState = true;
                                }
                                else if (splitCount == 1 && this.InningStatistics[1].Over.Count >= maxSplit && this.InningStatistics[0].Wickets < 10) {
                                    changeModeState = true;
                                }
                                else if (splitCount == 2 && this.InningStatistics[0].Over.Count >= this.maximumOvers) {
                                    changeModeState = true;
                                }
                                else if (splitCount == 3 && this.InningStatistics[1].Over.Count >= this.maximumOvers) {
                                    changeModeState = true;
                                }
                            }

                            if (changeModeState) {
                                if (mode == GameMode.Test) {
                                    TimeManager.Instance.Time (this, TimeManager.Instance.Time (this) + 2.0f * 60.0f); //+2 minutes for changeover
                                }

                                if (!this.isSplit) {
                                    //end of previous over
                                    if (this.InningStatistics[this.InningNumber].CurrentOver != null && this.InningStatistics[this.InningNumber].CurrentOver.Ball.Count > 0) {
                                        this.InningStatistics[this.InningNumber].Over.Add (this.InningStatistics[this.InningNumber].CurrentOver);
                                        this.InningStatistics[this.InningNumber].Bowler[this.Bowler.Name].Over.Add (this.InningStatistics[this.InningNumber].CurrentOver);
                                        this.InningStatistics[this.InningNumber].Bowler[this.Bowler.Name].Recalculate ();
                                        this.InningStatistics[this.InningNumber].CurrentOver = new OverStatistics ();
                                    }

                                    this.inningNumber++;

                                    if (OptionsManager.Instance.Interval == 1 || OptionsManager.Instance.Interval == 0 && Mode != GameMode.Test) {
                                        this.inningNumberStart = this.inningNumber;
                                        this.overStart = 0;
                                    }

                                    if (!IsSuperOver && inningNumber < 2 || IsSuperOver && inningNumber < 4) {
                                        if (!IsSuperOver || inningNumber != 2) {
                                            String temp = BattingTeam;
                                            BattingTeam = BowlingTeam;
                                            BowlingTeam = temp;
                                        }

                                       this.inningStatistics[this.inningNumber] = new InningStatistics (this);
                                       this.inningStatistics[this.inningNumber].BattingList = TeamManager.Instance.TeamList[BattingTeam].Players;
                                        this.inningStatistics[this.inningNumber].Start ();

                                        this.state.Clear ();
                                        NewInning ();
                                        if (TeamManager.Instance.IsManagedBatting (this) || TeamManager.Instance.IsManagedBowling (this))
                                            CopyManagementOptions ();
                                    } else {
                                        end = true;
                                        state.Clear ();
                                    }
                                } else {
                                    if (splitCount >= 3) {
                                        end = true;
                                        state.Clear ();
                                    }
                                }

                                if (end && Mode == GameMode.T20 && inningNumber < 2 && inningStatistics[0].Runs == inningStatistics[1].Runs) {
                                    ModalMessage ("The game is tied and will go into overtime with the Super Over!", "NOTE!");

                                    this.IsSuperOver = true;
                                    end = false;

                                    InningStatistics[] old = new InningStatistics[4];
                                    old[0] = inningStatistics[0];
                                    old[1] = inningStatistics[1];

                                    inningStatistics = old;
                                }

                                if (end) {
                                    NOPLn ("\nEND OF MATCH\n");
                                    newState = new GameStateEndOfMatch();
                                }
                                else {
                                    //if no match state, add one
                                    if (this.state.Count == 0 || this.state.Peek().GetType() != typeof (GameStateMatchState))  {
                                        this.state.Clear ();
                                        newState = new GameStateMatchState ("INNINGS BREAK", true, false);
                                    }
                                }

                                if (isSplit) {
                                    if (QuickSimEnd < 10000) {
                                        QuickSimEnd = this.InningStatistics[InningNumber].Over.Count - 1;
                                        QuickSimInn = -1;
                                        QuickSim = false;
                                    }

                                    splitCount++;
                                    inningNumber = (inningNumber + 1) % 2;

                                    String temp = BattingTeam;
                                    BattingTeam = BowlingTeam;
                                    BowlingTeam = temp;
                                    
                                    if (splitCount == 1) {
                                        this.inningStatistics[this.inningNumber] = new InningStatistics (this);
                                        this.inningStatistics[this.inningNumber].BattingList = TeamManager.Instance.TeamList[BattingTeam].Players;
                                        this.inningStatistics[this.inningNumber].Start ();

                                        this.NewInning ();
                                        if (TeamManager.Instance.IsManagedBatting (this) || TeamManager.Instance.IsManagedBowling (this))
                                            CopyManagementOptions ();
                                    }

                                    if (end) {
                                        inningNumber = 2;

                                        BattingTeam = this.inningStatistics[1].Team1;
                                        BowlingTeam = this.inningStatistics[1].Team2;
                                    }
                                }
                            }

                            bool pitch = (InningNumber == 2 && !this.QuickSim);

                            bool showDeclare = !changeModeState && this.inningStatistics[this.inningNumber].OverEnd;

                            if (!changeModeState && inningNumber < 2) {
                                if (state.Count > 0 && state.Count > 0 && (state.Peek().GetType().ToString()) != (typeof (GameStateChooseBatsman)).ToString() &&
                                    state.Count > 0 && (state.Peek().GetType().ToString()) != (typeof (GameStateFallOfWicket)).ToString() &&
                                    this.inningStatistics[this.inningNumber].OverEnd) {
                                    if (VERBOSE)
                                        NOPLn ("OVEREND!");

                                    inningStatistics[this.inningNumber].OverEnd = false;
                                    isFlipped = !isFlipped;

                                    if ((newState.GetType().ToString()) != (typeof (GameStateFallOfWicket)).ToString() &&
                                        (newState.GetType().ToString()) != (typeof (GameStateChooseBatsman)).ToString()) {
                                        newState = new GameStateChooseBowler ();
                                    }
                                    else {
                                        if (OptionsManager.Instance.OUT_DEBUG && VERBOSE)
                                            NOPLn ("NEWSTATE: " + newState.GetType () ?.ToString ());
                                    }

                                    inningStatistics[this.inningNumber].OverEnd = false;
                                }
                                else if(state.Count == 0 && this.inningStatistics[this.inningNumber].OverEnd && 
                                    (newState.GetType().ToString()) == (typeof (GameStateChooseDelivery)).ToString()) {
                                    if (VERBOSE)
                                        NOPLn ("OVEREND2!");

                                    if (VERBOSE) NOPLn ("OLDSTATE: " + newState.GetType () ?.ToString ());

                                    if ((newState.GetType().ToString()) != (typeof (GameStateFallOfWicket)).ToString() &&
                                        (newState.GetType().ToString()) != (typeof (GameStateChooseBatsman)).ToString()) {
                                        if (VERBOSE)
                                            NOPLn ("CHANGED");

                                        newState = new GameStateChooseBowler ();
                                    }

                                    if (VERBOSE) NOPLn ("NEWSTATE: " + newState.GetType () ?.ToString ());

                                    inningStatistics[this.inningNumber].OverEnd = false;
                                    isFlipped = !isFlipped;
                                }
                                else if (this.inningStatistics[this.inningNumber].OverEnd) {
                                    if (VERBOSE) NOPLn ("OVEREND3!");

                                    inningStatistics[this.inningNumber].OverEnd = false;
                                    
                                    if ((newState.GetType().ToString()) != (typeof (GameStateFallOfWicket)).ToString()) {
                                        newState = new GameStateChooseBowler ();
                                    }

                                    isFlipped = !isFlipped;
                                }

                                if (Mode == GameMode.Beach && !pitch && showDeclare && !changeModeState && inningStatistics[this.inningNumber].Over.Count % 2 == 0) {
                                    string batter1 = batsman[0].Name;
                                    String batter2 = batsman[1].Name;

                                    inningStatistics[this.inningNumber].Batsman[batter1].HowOut = "retired";
                                    inningStatistics[this.inningNumber].Batsman[batter2].HowOut = "retired";
                                    this.InningStatistics[InningNumber].Batter1 = "";
                                    this.InningStatistics[InningNumber].Batter2 = "";
                                    batsman[0].Name = "";
                                    batsman[1].Name = "";

                                    inningStatistics[this.inningNumber].Partnership.Add (inningStatistics[this.inningNumber].CurrentPartnership);
                                    inningStatistics[this.inningNumber].CurrentPartnership = new PartnershipStatistics ();

                                    newState = new GameStateChooseBatsman (true);
                                }
                            }
                        }
                        else {
                            bool endMatch = false;
                            String name1 = inningStatistics[0].Team1;
                            String name2 = inningStatistics[0].Team2;

                            float team1 = 0;
                            float team2 = 0;

                             int teamDeclared1 = 0;
                            int teamDeclared2 = 0;

                            if (inningNumber >= 0) {
                                team1 += inningStatistics[0].Runs;
                                if (inningNumber > 0)
                                    teamDeclared1++;
                            }

                            if (inningNumber >= 1) {
                                team2 += inningStatistics[1].Runs;
                                if (inningNumber > 1)
                                    teamDeclared2++;
                            }

                            if (inningNumber >= 2) {
                                if (inningStatistics[2].Team1.CompareTo (name1) == 0) {
                                    team1 += inningStatistics[2].Runs;
                                    if (inningNumber > 2)
                                        teamDeclared1++;
                                }
                                else {
                                    team2 += inningStatistics[2].Runs;
                                    if (inningNumber > 2)
                                        teamDeclared2++;
                                }
                            }

                            if (inningNumber >= 3) {
                                if (inningStatistics[3].Team1.CompareTo (name1) == 0) {
                                    team1 += inningStatistics[3].Runs;
                                    if (inningNumber > 3)
                                        teamDeclared1++;
                                }
                                else {
                                    team2 += inningStatistics[3].Runs;
                                    if (inningNumber > 3)
                                        teamDeclared2++;
                                }
                            }

                            if (inningNumber == 3) {
                                if ((team2 > team1 && teamDeclared2 == 2 && teamDeclared1 == 1) ||
                                    (team1 > team2 && teamDeclared1 == 1 && teamDeclared2 == 2) ||
                                    this.InningStatistics[3].Wickets == this.Wickets ) {

                                    endMatch = true;
                                }
                            }
                            else if (inningNumber == 2 && this.InningStatistics[2].Team1.CompareTo (name1) == 0 && this.InningStatistics[2].Wickets == Wickets) {
                                if (team2 > team1) {
                                    endMatch = true;
                                }
                            }
                            else if (inningNumber == 2 && this.InningStatistics[2].Team1.CompareTo (name2) == 0 && this.InningStatistics[2].Wickets == Wickets) {
                                if (team1 > team2) {
                                    endMatch = true;
                                }
                            }

                            if (!endMatch) {
                                if (day > maxDays || (day == maxDays && over >= 90 + leftOver)) {
                                    endMatch = true;

                                    if (VERBOSE)
                                        NOPLn ("\nDRAW\n");
                                }
                            }

                            bool newInn = false;
                            bool canDeclare = false;

                            if (!endMatch) {
                                if (inningStatistics[inningNumber].Wickets == Wickets) {
                                    newInn = true;
                                }

                                if (Pitch.Instance(this) != null && Pitch.Instance(this).Description != null) {
                                    if (inningStatistics[inningNumber].CurrentOver.ValidBalls == 0 || inningStatistics[inningNumber].OverEnd || (clouds != null && clouds.IsDangerous || StartTime < 1400 && Lumels < 8.0f)) {
                                        if ((over >= (MaxDays == 5 ? 90 : 96) && TimeManager.Instance.GetTime(this) >= TimeManager.Instance.EndTime(Pitch.Instance(this).Description.Location)) ||
                                            TimeManager.Instance.GetTime(this) >= TimeManager.Instance.EndTime(Pitch.Instance(this).Description.Location, 1.5f)) {
                                            changeModeState = true;
                                            TimeManager.Instance.SetTime(this, 10, 0, 0);
                                            StartTime = 1000;

                                            if (day >= maxDays) {
                                                endMatch = true;
                                                if (VERBOSE)
                                                    NOPLn("\nTIMES UP\n");
                                            }
                                        }
                                    }
                                }
                                

                                name1 = inningStatistics[0].Team1;
                                name2 = inningStatistics[0].Team2;

                                team1 = 0;
                                team2 = 0;

                                int teamDeclaredAmount1 = 0;
                                int teamDeclaredAmount2 = 0;
                                int teamTotalRuns1 = 0;
                                int teamTotalRuns2 = 0;

                                if (inningNumber >= 0) {
                                    team1 += 1;
                                }
                                if (inningNumber >= 1) {
                                    team2 += 1;
                                }
                                if (inningNumber >= 2) {
                                    if (inningStatistics[2].Team1.CompareTo (name1) == 0) {
                                        team1 += 1;
                                    }
                                    else {
                                        team2 += 1;
                                    }
                                }

                                if (inningNumber >= 3) {
                                    if (inningStatistics[3].Team1.CompareTo (name1) == 0) {
                                        team1 += 1;
                                    }
                                    else {
                                        team2 += 1;
                                    }
                                }

                                if (inningNumber >= 0) {
                                    teamTotalRuns1 += inningStatistics[0].Runs;
                                    teamDeclaredAmount1 += inningStatistics[0].Wickets;
                                }
                                if (inningNumber >= 1) {
                                    teamTotalRuns2 += inningStatistics[1].Runs;
                                    teamDeclaredAmount2 += inningStatistics[1].Wickets;
                                }
                                if (inningNumber >= 2) {
                                    if (inningStatistics[2].Team1.CompareTo (name1) == 0) {
                                        teamTotalRuns1 += inningStatistics[2].Runs;
                                        teamDeclaredAmount1 += inningStatistics[2].Wickets;
                                    }
                                    else {
                                        teamDeclaredAmount2 += inningStatistics[2].Wickets;
                                        teamTotalRuns2 += inningStatistics[2].Runs;
                                    }
                                }
                                if (inningNumber >= 3) {
                                    if (inningStatistics[3].Team1.CompareTo (name1) == 0) {
                                        teamTotalRuns1 += inningStatistics[3].Runs;
                                        teamDeclaredAmount1 += inningStatistics[3].Wickets;
                                    }
                                    else {
                                        teamDeclaredAmount2 += inningStatistics[3].Wickets;
                                        teamTotalRuns2 += inningStatistics[3].Runs;
                                    }
                                }

                                bool lastDay = (day == maxDays - 1 && over >= 50) || day == maxDays;

                                int ballRemaining = (90 + leftOver - over) + (maxDays - day) * 90;

                                int team1Average = teamDeclaredAmount1 > 0 ? teamTotalRuns1 / teamDeclaredAmount1 : teamTotalRuns1;
                                int team2Average = teamDeclaredAmount2 > 0 ? teamTotalRuns2 / teamDeclaredAmount2 : teamTotalRuns2;

                                int maxDeclare = 400, minDeclare = 250;

                                float maxRR = 4.0f;

                                if (maxDays == 2) {
                                    maxDeclare = 350;
                                    minDeclare = 150;
                                    maxRR = 3.25f;
                                }
                                else if (maxDays == 3) {
                                    maxDeclare = 400;
                                    minDeclare = 200;
                                    maxRR = 3.5f;
                                }
                                else if (maxDays == 4) {
                                    maxDeclare = 450;
                                    minDeclare = 250;
                                    maxRR = 3.75f;
                                }

                                for (int i = 0; i < this.ExpectedInnings; i++) {
                                    if (i < this.inningStatistics.Length && this.inningStatistics[i] != null)
                                        maxRR = Math.Max (maxRR, this.inningStatistics[i].RunRate);
                                }

                                maxRR *= 1.05f;

                                if (ballRemaining > 0) {
                                    float rrNeeded = (float) Math.Abs (teamTotalRuns2 - teamTotalRuns1) / ballRemaining;

                                    if (team1 == 2 && team2 == 1) {
                                        if (this.InningStatistics[this.InningNumber].Team1.CompareTo (name1) == 0) {
                                            if (lastDay && teamTotalRuns1 - teamTotalRuns2 > minDeclare) {
                                                if (VERBOSE)
                                                    NOPLn ("HERE");
                                            }

                                            if ((teamTotalRuns1 - teamTotalRuns2) / 10 >= team2Average * 1.1f) {
                                                if (lastDay && teamTotalRuns1 - teamTotalRuns2 > minDeclare && rrNeeded >= maxRR) {
                                                    canDeclare = true;
                                                }
                                            }
                                        }
                                    }
                                    else if (team1 == 1 && team2 == 2) {
                                        if (this.InningStatistics[this.InningNumber].Team1.CompareTo (name1) != 0) {
                                            if (lastDay && teamTotalRuns2 - teamTotalRuns1 > minDeclare && rrNeeded >= maxRR) {
                                                if (VERBOSE)
                                                    NOPLn ("HERE");
                                            }

                                            if ((teamTotalRuns2 - teamTotalRuns1) / 10 >= team1Average * 1.1f) {
                                                if (lastDay && teamTotalRuns2 - teamTotalRuns1 > minDeclare && rrNeeded >= maxRR) {
                                                    canDeclare = true;
                                                }
                                            }
                                        }
                                    }

                                    int maxInnings = maxDays * 3;
                                    float declareInnings = (inningStatistics[inningNumber].Over.Count / 30.0f);

                                    MersenneTwister rand = Cricket.Resources.Maths.Random.Rand;

                                    if (team1 + team2 < 3 && declareInnings >= maxInnings * (0.375 + 0.05 * rand.NextDouble ())) {
                                        canDeclare = true;
                                    }

                                    if (canDeclare && VERBOSE) {
                                        NOPLn ("\nDECLARING\n");
                                    }
                                }
                            }

                            if (!endMatch && newInn) {
                                bool followOn = false;
                                String teamNameFirst = inningStatistics[0].Team1;
                                String teamNameSecond = inningStatistics[0].Team2;

                                int teamRuns1 = 0;
                                int teamRuns2 = 0;

                                if (inningNumber >= 0) {
                                    teamRuns1 += inningStatistics[0].Runs;
                                }
                                if (inningNumber >= 1) {
                                    teamRuns2 += inningStatistics[1].Runs;
                                }
                                if (inningNumber >= 2) {
                                    if (inningStatistics[2].Team1.CompareTo (teamNameFirst) == 0) {
                                        teamRuns1 += inningStatistics[2].Runs;
                                    }
                                    else {
                                        teamRuns2 += inningStatistics[2].Runs;
                                    }
                                }

                                if (inningNumber >= 3) {
                                    if (inningStatistics[3].Team1.CompareTo (teamNameFirst) == 0) {
                                        teamRuns1 += inningStatistics[3].Runs;
                                    }
                                    else {
                                        teamRuns2 += inningStatistics[3].Runs;
                                    }
                                }

                                int followOnAmount = 200;

                                if (maxDays == 3) {
                                    followOnAmount = 150;
                                }
                                else if (maxDays == 4) {
                                    followOnAmount = 150;
                                }
                                else if (maxDays == 2) {
                                    followOnAmount = 100;
                                }

                                followOn = this.inningStatistics[inningNumber].Team1.CompareTo (teamNameFirst) != 0 && !(teamRuns1 - teamRuns2 < followOnAmount);

                                if (!followOn) {
                                    //end of previous over
                                    if (this.InningStatistics[this.InningNumber].CurrentOver != null && this.InningStatistics[this.InningNumber].CurrentOver.Ball.Count > 0) {
                                        this.InningStatistics[this.InningNumber].Over.Add (this.InningStatistics[this.InningNumber].CurrentOver);
                                        this.InningStatistics[this.InningNumber].CurrentOver = new OverStatistics ();
                                    }

                                    inningNumber++;

                                    if (OptionsManager.Instance.Interval == 1 || OptionsManager.Instance.Interval == 0 && Mode != GameMode.Test) {
                                        this.inningNumberStart = this.inningNumber;
                                        this.overStart = 0;
                                    }

                                    if (mode == GameMode.Test) {
                                        TimeManager.Instance.Time (this, TimeManager.Instance.Time (this) + 2.0f * 60.0f); //+2 minutes for changeover
                                    }

                                    if (inningNumber < 4) {
                                        String temp = BattingTeam;
                                        BattingTeam = BowlingTeam;
                                        BowlingTeam = temp;

                                        this.inningStatistics[this.inningNumber] = new InningStatistics (this);
                                        this.inningStatistics[this.inningNumber].BattingList = TeamManager.Instance.TeamList[BattingTeam].Players;
                                        this.inningStatistics[this.inningNumber].Team1 = BattingTeam;
                                        this.inningStatistics[this.inningNumber].Team2 = BowlingTeam;
                                        if (TeamManager.Instance.IsManagedBatting (this) || TeamManager.Instance.IsManagedBowling (this))
                                            CopyManagementOptions ();

                                        this.inningStatistics[this.inningNumber].Start ();

                                        this.state.Clear ();
                                        newState = new GameStateMatchState ("INNINGS BREAK - DAY " + day, true, false);
                                        NewInning ();
                                    }
                                    else {
                                        this.state.Clear ();
                                        newState = new GameStateEndOfMatch ();
                                    }
                                }
                                else {
                                    this.state.Clear ();
                                    newState = new GameStateFollowOn ();
                                }
                            }

                            if (!changeModeState && !newInn && !endMatch && inningNumber < 4) {
                                if (OptionsManager.Instance.OUT_DEBUG && VERBOSE)
                                    NOPLn ("OVEREND: " + inningStatistics[inningNumber].OverEnd.ToString ());

                                if (inningStatistics[inningNumber].OverEnd) {
                                    if (this.ballAge >= 80) {
                                        if (TeamManager.Instance.IsCPUBowling (this)) {
                                            int fast = 0, spin = 0;

                                            foreach (String bowlerName in inningStatistics[inningNumber].Bowler.Keys) {
                                                if (PlayerDescriptionManager.Instance.List[bowlerName]
                                                    .Type == PlayerDescription.BowlerType.LegSpin
                                                    || PlayerDescriptionManager.Instance.List[bowlerName]
                                                    .Type == PlayerDescription.BowlerType.OffSpin) {
                                                    spin += inningStatistics[inningNumber].Bowler[bowlerName].Wickets;
                                                }
                                                else {
                                                    fast += inningStatistics[inningNumber].Bowler[bowlerName].Wickets;
                                                }
                                            }

                                            if (spin <= fast || this.ballAge >= 90) {
                                                TakeNewBall ();

                                                if (!TeamManager.Instance.IsCPUBowling (this) || TeamManager.Instance.IsManagedBowling (this) && this.InningStatistics[this.InningNumber].AutoDecisions) {
                                                    GameStateModalDialog dialog = new GameStateModalDialog ("INFO", BowlingTeam + " has taken the new ball.", false, true);

                                                    dialog.Parent = this;
                                                    dialog.Show (false);
                                                }
                                            }
                                        }
                                    }
                                    if (this.ballAge == 80) {
                                        if (!TeamManager.Instance.IsCPUBowling (this) && !canDeclare) {
                                            GameStateModalDialog dialog = new GameStateModalDialog ("INFO", "The new ball is available.", false, true);

                                            dialog.Parent = this;
                                            dialog.Show (false);
                                        }
                                    }

                                    inningStatistics[inningNumber].OverEnd = false;
                                    isFlipped = !isFlipped;

                                    if (inningBreak < 1 || inningBreak == this.lastInningBreak) {
                                        if ((newState.GetType ().ToString ()) != (typeof (GameStateFallOfWicket)).ToString () &&
                                            (newState.GetType ().ToString ()) != (typeof (GameStateChooseBatsman)).ToString ()) {
                                            newState = new GameStateChooseBowler ();
                                        }
                                        else {
                                            if (OptionsManager.Instance.OUT_DEBUG && VERBOSE)
                                                NOPLn ("NEWSTATE: " + newState.GetType () ?.ToString ());
                                        }
                                    }
                                    else {
                                        switch (inningBreak) {
                                        case 1: //lunch
                                            GameState lunchBreak = new GameStateInningBreak ("LUNCH BREAK", 40);

                                            lunchBreak.Parent = this;

                                            if (!QuickSim) {
                                                Action modal = null;

                                                modal = Game.AddModal (() => {
                                                state.Push (lunchBreak);
                                                Game.RemoveModal (modal);
                                            });
                                            }

                                            newState = new GameStateChooseBowler ();

                                            break;
                                        case 2: //tea
                                            GameState teaBreak = new GameStateInningBreak ("TEA BREAK", 20);

                                            teaBreak.Parent = this;

                                            if (!QuickSim) {
                                                Action modal = null;

                                                modal = Game.AddModal (() => {
                                                state.Push (teaBreak);
                                                Game.RemoveModal (modal);
                                            });
                                            }
                                            else {
                                                if (OptionsManager.Instance.Interval == 0) {
                                                    this.inningNumberStart = this.inningNumber;
                                                    this.overStart = this.inningStatistics[this.inningNumber].Over.Count;
                                                }
                                            }

                                            newState = new GameStateChooseBowler ();

                                            break;
                                        case 3: //off for bad light
                                            newState = new GameStateChooseBowler ();
                                            break;
                                        }

                                        lastInningBreak = inningBreak;
                                    }

                                    inningStatistics[inningNumber].OverEnd = false;
                                }
                                else if (state.Count == 0 && this.inningStatistics[inningNumber].OverEnd && (newState.GetType().ToString()) == (typeof (GameStateChooseDelivery)).ToString()) {

                                    if (this.ballAge >= 80) {
                                        if (TeamManager.Instance.IsCPUBowling (this)) {
                                            int fast = 0, spin = 0;

                                            foreach (String bowlerName in inningStatistics[inningNumber].Bowler.Keys) {
                                                if (PlayerDescriptionManager.Instance.List[bowlerName]
                                                    .Type == PlayerDescription.BowlerType.LegSpin
                                                    || PlayerDescriptionManager.Instance.List[bowlerName]
                                                    .Type == PlayerDescription.BowlerType.OffSpin) {
                                                    spin += inningStatistics[inningNumber].Bowler[bowlerName].Wickets;
                                                }
                                                else {
                                                    fast += inningStatistics[inningNumber].Bowler[bowlerName].Wickets;
                                                }
                                            }

                                            if (spin <= fast) {
                                                TakeNewBall ();

                                                if (!TeamManager.Instance.IsCPUBowling (this) && !canDeclare) {
                                                    GameStateModalDialog dialog = new GameStateModalDialog ("INFO", BowlingTeam + "has taken the new ball.", false, true);

                                                    dialog.Parent = this;
                                                    dialog.Show (false, () => {
                                                        inningStatistics[inningNumber].OverEnd = false;
                                                        isFlipped = !isFlipped;

                                                        if (inningBreak != 0)
                                                            return;

                                                        if ((newState.GetType ().ToString ()) != (typeof (GameStateFallOfWicket)).ToString () &&
                                                            (newState.GetType ().ToString ()) != (typeof (GameStateChooseBatsman)).ToString ()) {
                                                            newState = new GameStateChooseBowler ();
                                                        }
                                                        else {
#if DEBUG
                                                            if (OptionsManager.Instance.OUT_DEBUG && VERBOSE)
                                                                NOPLn ("NEWSTATE: " + newState.GetType () ?.ToString ());
#endif
                                                        }
                                                    });

                                                    return;
                                                }
                                            }
                                        }
                                    }
                                    else if (this.ballAge == 80) {
                                        if (!TeamManager.Instance.IsCPUBowling (this) && !canDeclare) {
                                            GameStateModalDialog dialog = new GameStateModalDialog ("INFO", "The new ball is available.", false, true);

                                            dialog.Parent = this;
                                            dialog.Show (false);

                                            return;
                                        }
                                    }

                                    if (inningBreak < 1 || inningBreak == this.lastInningBreak) {
                                        if ((newState.GetType ().ToString ()) != (typeof (GameStateFallOfWicket)).ToString () &&
                                            (newState.GetType ().ToString ()) != (typeof (GameStateChooseBatsman)).ToString ()) {
                                            newState = new GameStateChooseBowler ();
                                        }
                                        else {
                                            if (OptionsManager.Instance.OUT_DEBUG && VERBOSE)
                                                NOPLn ("NEWSTATE: " + newState.GetType () ?.ToString ());
                                        }
                                    }
                                    else {
                                        switch (inningBreak) {
                                        case 1: //lunch
                                            GameState lunchBreak = new GameStateInningBreak ("LUNCH BREAK", 40);

                                            lunchBreak.Parent = this;

                                            if (!QuickSim) {
                                                Action modal = null;

                                                modal = Game.AddModal (() => {
                                                state.Push (lunchBreak);
                                                Game.RemoveModal (modal);
                                            });
                                            }
                                            else {
                                                if (OptionsManager.Instance.Interval == 0) {
                                                    this.inningNumberStart = this.inningNumber;
                                                    this.overStart = this.inningStatistics[this.inningNumber].Over.Count;
                                                }
                                            }

                                            newState = new GameStateChooseBowler ();

                                            break;
                                        case 2: //tea
                                            GameState teaBreak = new GameStateInningBreak ("TEA BREAK", 20);

                                            teaBreak.Parent = this;

                                            if (!QuickSim) {
                                                Action modal = null;

                                                modal = Game.AddModal (() => {
                                                state.Push (teaBreak);
                                                Game.RemoveModal (modal);
                                            });
                                            }
                                            else {
                                                if (OptionsManager.Instance.Interval == 0) {
                                                    this.inningNumberStart = this.inningNumber;
                                                    this.overStart = this.inningStatistics[this.inningNumber].Over.Count;
                                                }
                                            }

                                            newState = new GameStateChooseBowler ();

                                            break;
                                        case 3: //off for bad light
                                            newState = new GameStateChooseBowler ();
                                            break;
                                        }

                                        lastInningBreak = inningBreak;
                                    }

                                    inningStatistics[inningNumber].OverEnd = false;
                                    isFlipped = !isFlipped;
                                }
                            }

                            if ((newState == null || newState.GetType ().Name.CompareTo ("GameStateEndOfMatch") != 0) && canDeclare && CanDeclare () && TeamManager.Instance.IsCPUBatting (this)) {
                                Declare ();
                                return;
                            }
                            else if (!endMatch && changeModeState) {
                                if (newState != null) {
                                    newState.Parent = this;
                                    state.Push (newState);
                                }

                                newState = new GameStateMatchState ("STUMPS - DAY " + (day), false, false);

                                if (this.QuickSim)
                                    this.lastSimTime = TimeManager.Instance.Time(this);

                                int lastOver = over;

                                over = 1;

                                string dayStr = "";

                                int currentDay = day;

                                switch (currentDay) {
                                case 1:
                                    dayStr = "1st";
                                    break;
                                case 2:
                                    dayStr = "2nd";
                                    break;
                                case 3:
                                    dayStr = "3rd";
                                    break;
                                case 4:
                                    dayStr = "4th";
                                    break;
                                case 5:
                                    dayStr = "5th";
                                    break;
                                }

                                day++;
                                this.dayStart ++;

                                if (OptionsManager.Instance.Interval == 2 || OptionsManager.Instance.Interval == 0) {
                                    this.inningNumberStart = this.inningNumber;
                                    this.overStart = this.inningStatistics[this.inningNumber].Over.Count;
                                }

                                if (this.day == 1 || this.day == 2) {
                                    Pitch.Instance (this).Description.Swing *= 0.975f;
                                    Pitch.Instance (this).Description.Seam *= 0.975f;
                                }
                                else if (this.day == 3 || this.day == 4) {
                                    Pitch.Instance (this).Description.Swing *= 1.025f;
                                    Pitch.Instance (this).Description.Seam *= 1.025f;
                                }

                                if (!endMatch && !OptionsManager.Instance.QuickSimulation && mode == GameMode.Test && Pitch.Instance (this).Description != null) {
                                    Pitch.Instance (this).Description.GenerateWeather (Pitch.Instance (this).Description);

                                    if (!SimulateUntilGame) {
                                        if (clouds != null) {
                                            clouds.Stop ();
                                        }

                                        clouds = new Clouds (this, 50000, 256, 256, (float) ((Math.Max (0, 30 - (Pitch.Instance (this).Description.Temperature)) / 20.0f + Pitch.Instance (this).Description.Humidity / 100.0f) * 1.0f),
                                            (float) ((Math.Max (0, 25 - (Pitch.Instance (this).Description.Temperature)) / 25.0f + Pitch.Instance (this).Description.Humidity / 100.0f) * 1.0f), Index > -1 || Child.Count > 0, Index == -1);
                                    }
                                }

                                inningBreak = 0;

                                TimeManager.Instance.SetTime (this, this.StartTime / 100, this.StartTime % 100, 0);

                                if (lastOver < 90 + leftOver) {
                                    TimeManager.Instance.Time (this, TimeManager.Instance.Time(this) - 4.0f * 60.0f * (90 + leftOver - lastOver));
                                }

                                leftOver = Math.Max (0, 90 + leftOver - lastOver);

                                state.Clear ();

                                if (this.InningStatistics[this.InningNumber].Batsman.ContainsKey (batsman[0].Name)) {
                                    this.InningStatistics[this.InningNumber].Batsman[batsman[0].Name].ResetShotProbability ();
                                    PlayerDescriptionManager.Instance.List[batsman[0].Name].Rash = 0.0f;
                                }
                                if (this.InningStatistics[this.InningNumber].Batsman.ContainsKey (batsman[1].Name)) {
                                    this.InningStatistics[this.InningNumber].Batsman[batsman[1].Name].ResetShotProbability ();
                                    PlayerDescriptionManager.Instance.List[batsman[1].Name].Rash = 0.0f;
                                }

                                for (int i = 0; i < TeamManager.Instance.TeamList[BattingTeam].Players.Count; i++) {
                                    PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BattingTeam].Players[i]].Stamina = Math.Min(10, PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BattingTeam].Players[i]].Stamina + 2.5f);
                                }

                                for (int i = 0; i < TeamManager.Instance.TeamList[BowlingTeam].Players.Count; i++) {
                                    PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BowlingTeam].Players[i]].Stamina = Math.Min (10, PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BowlingTeam].Players[i]].Stamina + 2.5f);
                                }
                            }
                            else if (endMatch) {
                                state.Clear ();
                                newState = new GameStateEndOfMatch ();
                            }
                        }
                    }
                }
            }

            state.Push (newState);
            newState.Parent = this;
        }
    }
}
