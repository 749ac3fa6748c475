/*
 * Drives the screen between matches of a tournament, series or domestic league. It lists the shown
 * pool's standings, or in career mode a next-match box, a standings column and a summary of the
 * career player. Each frame ProcessInput does one-time setup and keeps a career player's national
 * call-up in step. It auto-simulates fixtures that need no user, checks whether every pool has run
 * out of fixtures, and dispatches menu clicks. CreateMenu rebuilds `_option` and `_pullout` from
 * Parent's state and the `pool` index, which both methods share. ProcessVisual draws the header
 * and, once the competition is done, a spinning trophy with the winner and an MVP line.
 */
namespace Cricket.Main {

    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using Cricket.Main.GameObject;
    using Cricket.Main.UI;

    using global::Resources.Fonts;
    using global::Resources.Models;

    using global::Utility.Graphics;
    using global::Utility.Input;

    using OpenTK.Graphics.ES11;

    using CricketHeroesAndroid.Resources2.Maths;
    /// <summary>
    /// Marked serializable, so the plain fields below (rotation, pool, scroll offset, career player
    /// data) travel with the object. The NonSerialized watcher and trophy are rebuilt lazily by
    /// LoadTrophyModel because it tests them for null.
    /// </summary>
    [Serializable]
    public class GameStateTournamentView : GameStateMenu {

        /// <summary>
        /// Trophy spin angle about the z axis. ProcessVisual adds 0.01 per elapsed ms once the
        /// camera ease has finished, so it grows by 10 per second.
        /// </summary>
        public float rotation = 0;
        /// <summary>
        /// Eases the camera height used by LookAt when the trophy is shown. It is created on the
        /// first LoadTrophyModel call, and its Done flag gates the trophy spin.
        /// </summary>
        [NonSerialized]
        public CricketHeroesAndroid.Resources2.Maths.EaseWatcher watcher;
        /// <summary>
        /// The gold trophy model, built once by LoadTrophyModel. It is left out of serialization,
        /// so after a reload it is null and gets rebuilt.
        /// </summary>
        [NonSerialized]
        private AnimatedModel trophy = null;

        /// <summary>
        /// Index of the pool on screen, turned into a name by Parent.GetPoolName. The first frame
        /// sets it to the first pool with a pending fixture. The arrow buttons move it, a change in
        /// pool count resets it to 0, and ProcessVisual snaps it to the first pool when the name is
        /// no longer in TeamList.
        /// </summary>
        private int pool = 0;
        /// <summary>
        /// Promotion chance stored as a fraction, shown truncated as a percent: 0.456 becomes
        /// "45%".
        /// </summary>
        private float promChance = 0f;
        /// <summary>
        /// Scroll offset moved by the UP and DOWN codes. DOWN caps it so the rows left below it
        /// still fill the visible space.
        /// </summary>
        private int start = 0;

        /// <summary>
        /// Pool count seen on the previous frame. A difference means the stage has changed, and the
        /// view goes back to the first pool.
        /// </summary>
        private int prevPools;
        private string player;
        private string team;
        /// <summary>
        /// Description of the career player, set only on the first frame of a career. The career
        /// branch of CreateMenu reads it directly, so that branch must not run before the first-run
        /// block has filled it in.
        /// </summary>
        private PlayerDescription pd;
        private bool first = true;

        /// <summary>
        /// Option indices this view handles; LEFT and RIGHT are the arrows of the pool button.
        /// </summary>
        public static class Codes {
            /// <summary>
            /// Values matched against `_index` in the ProcessInput switch. CreateMenu gives the
            /// pool selector 0 and 1 for its arrows and 9999 as its third code, and the switch maps
            /// 9999 to the simulate-league dialog.
            /// </summary>
            public const int CODE_LEFT = 0, CODE_RIGHT = 1, CODE_STANDINGS = 2, CODE_FIXTURES = 3, CODE_RECORDS = 4,
                CODE_CAREER = 5, CODE_FILE = 6, CODE_QUIT = 7, CODE_PLAY = 8, CODE_UP = 9, CODE_DOWN = 10,
                CODE_GAMEMENU = 11, CODE_TEAMS = 12, CODE_PLAYERS = 13, CODE_FIXTURE = 14, CODE_TABLE = 15,
                CODE_SIMULATE = 16, CODE_SKIP = 17, CODE_ADVICE = 18, CODE_SAVE = 19;
        }

        /// <summary>
        /// firstRun makes the first ProcessInput call do setup and build the menu. An error of -1
        /// means no message is pending; 0 and 1 are set by the save action.
        /// </summary>
        public GameStateTournamentView() {

            enterAnimate = false;

            firstRun = true;

            error = -1;

            start = 0;

        }

        /// <summary>
        /// Decides whether the career player joins the national side. The player qualifies by
        /// beating the squad's average Timing or average Skill, with Popularity of at least 0.2,
        /// while the career is at the state stage. On selection the player is added to the national
        /// lists, the domestic state is copied into a new backup and the national programme is
        /// loaded. If the national spell has no games left, the player is removed again and the
        /// backup is restored.
        /// </summary>
        public void CheckNationalSelection(bool checkToEnd) {
            var playerKey = Parent.FindCareerPlayer();
            // Leaves quietly when the career player key has no description, because every later
            // lookup indexes the list with that key.
            if (!PlayerDescriptionManager.Instance.List.ContainsKey(playerKey)) return;
            
            var avgTiming = 0f;
            var cnt = 0;
            var player = PlayerDescriptionManager.Instance.List[Parent.FindCareerPlayer()];
            // Uses the national Squad when it has members and the full Players list otherwise. The
            // same choice decides below whether the player is also added to Squad.
            var squad = TeamManager.Instance.TeamList[player.Nationality].Squad != null && TeamManager.Instance.TeamList[player.Nationality].Squad.Count > 0 ? TeamManager.Instance.TeamList[player.Nationality].Squad : TeamManager.Instance.TeamList[player.Nationality].Players;
            // Only players rated 50 or more count toward the average. With timings 40, 60 and 80
            // the average is 70, because 40 is left out.
            foreach (var p in squad) {
                if (PlayerDescriptionManager.Instance.List[p].Timing >= 50f) {
                    avgTiming += PlayerDescriptionManager.Instance.List[p].Timing;
                    ++cnt;
                }
            }

            // Guards the division. When no squad member reaches 50 the average stays 0, so any
            // player passes that half of the test.
            if (cnt > 0) {
                avgTiming /= cnt;
            }

            // The same thresholded average, this time over Skill, reusing the counter.
            var avgSkill = 0f;
            cnt = 0;

            foreach (var p in squad) {
                if (PlayerDescriptionManager.Instance.List[p].Skill >= 50f) {
                    avgSkill += PlayerDescriptionManager.Instance.List[p].Skill;
                    ++cnt;
                }
            }

            if (cnt > 0) {
                avgSkill /= cnt;
            }

            // One strong discipline is enough: Timing at or above the batting average, or Skill at
            // or above the bowling average, together with popularity and career stage.
            if ((player.Timing >= avgTiming || player.Skill >= avgSkill) && player.Popularity >= 0.2f && Parent.careerStage == (int)Game.CareerStage.STATE) {
                // With checkToEnd, any national game at all qualifies. Without it, a game must
                // exist that has not yet started, so a call-up is not repeated mid-programme.
                if ((checkToEnd && Parent.HasAnyFTPGame() || (!checkToEnd && Parent.HasFTPGame() && !Parent.HasFTPStarted()))) {
                    Game.AddToast("Congratulations! You have been selected to play for " + player.Nationality, null, null, "texture://./textures/coach_happy.png");
                    Parent.toNational = true;

                    // The player is added to Players in every case, and to Squad only when Squad
                    // is the list in use. This matches how the averages chose their list.
                    TeamManager.Instance.TeamList[player.Nationality].Players.Add(Parent.FindCareerPlayer());

                    if (TeamManager.Instance.TeamList[player.Nationality].Squad != null && TeamManager.Instance.TeamList[player.Nationality].Squad.Count > 0) {
                        TeamManager.Instance.TeamList[player.Nationality].Squad.Add(Parent.FindCareerPlayer());
                    }

                    // The order matters: the FTP index is set first, then the backup copies the
                    // domestic state, and only after that does LoadFTP switch Parent to national
                    // games. Restore can then return to the domestic season.
                    Parent.ftpIndex = Parent.GetFTPIndex();
                    Parent.backup = new TournamentBackup();
                    Parent.backup.Copy(Parent);
                    Parent.LoadFTP();
                    return;
                }
            }

            // Undoes a finished national spell: takes the player out of the national Players list,
            // clears the done flag, and restores the domestic state saved when the player was
            // selected.
            if (!Parent.HasFTPGame() && Parent.toNational) {
                if (TeamManager.Instance.TeamList[player.Nationality].Players.Contains(Parent.FindCareerPlayer())) {
                    TeamManager.Instance.TeamList[player.Nationality].Players.Remove(Parent.FindCareerPlayer());
                }

                Parent.IsTournamentDone = false;
                Parent.toNational = false;
                Parent.backup.Restore(Parent);
            }
        }

        /// <summary>
        /// Callback given to the transfer offers; it chooses the next domestic format from the one
        /// just finished. A T20 season is followed by Pro45, and a OneDay season by a Test series
        /// limited to four days. Any other mode closes the cycle: national selection is checked,
        /// players age and retire, results are cleared and a new T20 series is generated.
        /// </summary>
        private void NextSeries(GameInstance.GameMode mode) {
            if (mode == GameInstance.GameMode.T20) {
                Parent.GenerateNextDomesticSeries(GameInstance.GameMode.Pro45);
            }
            else if (mode == GameInstance.GameMode.OneDay) {
                Parent.GenerateNextDomesticSeries(GameInstance.GameMode.Test);
                Parent.MaxDays = 4;
            }
            else {
                // checkToEnd is true here, so any remaining national game can trigger the call-up
                // that ends the domestic cycle.
                this.CheckNationalSelection(true);

                // `now` is built from the same calendar fields, so its Year equals calendarYear.
                // When the call-up above has set toNational, the else branch returns before the
                // ageing, result clearing and new T20 series.
                var now = new DateTime(Parent.calendarYear, Parent.calendarMonth, Parent.calendarDay);

                if (Parent.toNational) {
                    if (Parent.calendarYear != now.Year) {
                        Parent.AgeRetirePlayers();
                    }
                    else {
                        return;
                    }
                }
                else {
                    Parent.AgeRetirePlayers();
                }

                Parent.TournamentResult.Clear();

                Parent.GenerateNextDomesticSeries(GameInstance.GameMode.T20);
            }
        }

        /// <summary>
        /// Runs only once the tournament is done, in a registered career where the user is a player
        /// and not a manager. A vertical transfer is offered first; only when that returns fewer
        /// than 1 is a horizontal one offered. The mode is copied to a local so both callbacks
        /// close over the mode the season ended in, even if Parent.Mode changes before they run.
        /// </summary>
        public void CheckLocalTransfer() {
            if (Parent.IsTournamentDone && Parent.IsCareer && !Parent.isManager && GameInstance.IsRegistered) {
                var mode = Parent.Mode;
                if (Parent.OfferVerticalTransfer(() => { NextSeries(mode); }) < 1) Parent.OfferHorizontalTransfer(() => { NextSeries(mode); }); 
            }
        }

        /// <summary>
        /// Rebuilds both option lists from scratch. `_pullout` holds the side menu buttons, stacked
        /// from y 0 with BUTTON_HEIGHT plus BUTTON_PADDING between them. `_option` holds the pool
        /// selector, the next-fixture text and the standings; in career mode it holds three framed
        /// windows instead. It is called on the first frame, after every pool change and whenever
        /// simulation stops, so it must depend only on Parent's state and on `pool`, `promChance`
        /// and `pd`.
        /// </summary>
        public override void CreateMenu(bool onlyList = false) {

            // Only careers switch ReverseRender on, and nothing here switches it off again.
            if (Parent.isCareer) {
                ReverseRender = true;
            }

            _pullout = new List<MenuOption>();

            int y = 0;

            if (Parent.IsCareer) {
                // STANDINGS and CAREER appear only in a career, and FIXTURES only while the
                // competition is running. The pullout's length therefore changes with the mode,
                // and y carries each button below the previous one.
                _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "STANDINGS", Codes.CODE_STANDINGS, false));
                y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }

            if (!Parent.IsTournamentDone) {
                _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "FIXTURES", Codes.CODE_FIXTURES, false));
                y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }

            _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "RECORDS", Codes.CODE_RECORDS, false));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            if (Parent.IsCareer) {
                _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "CAREER", Codes.CODE_CAREER, false));
                y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            }

            _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "FILE", Codes.CODE_FILE, false));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "QUIT", Codes.CODE_QUIT, false));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            _option = new List<MenuOption>();

            // A pool label is wanted for a series split into pools, or for a tournament still in
            // its pool stage.
            var showPool = (Parent.IsSeries && Parent.TournamentPools > 1) || (Parent.IsTournament && Parent.TournamentStage == GameInstance.TournamentStages.Pool);

            y = UICore.OUTER_MARGIN;

            // Careers never get the pool selector; their layout shows a single pool through
            // windows.
            if (showPool && !Parent.IsCareer) {
                var pool = "";
                var poolN = Parent.GetPoolName(this.pool);
                // Builds the selector label from the stage. Any stage not listed leaves the label
                // empty.
                switch (Parent.TournamentStage) {
                    case GameInstance.TournamentStages.Pool:
                        pool = "POOL " + poolN;
                        break;
                    case GameInstance.TournamentStages.Semis:
                        pool = "SEMI-FINALS";
                        break;
                    case GameInstance.TournamentStages.Finals:
                        pool = "FINALS";
                        break;
                }

                // The arrows are enabled only where a neighbour exists. On pool 0 of 3 the left
                // arrow is off and the right one is on; on pool 2 the right arrow is off.
                if (Parent.TournamentPools > 1) {
                    this.AddMultioptionButton(UICore.OUTER_MARGIN, UICore.OUTER_MARGIN, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN, UICore.OUTER_MARGIN + UICore.BUTTON_HEIGHT, 0, this.pool > 0, 1, this.pool < Parent.TournamentPools - 1, pool, null, null, 9999, null);
                    y += UICore.BUTTON_HEIGHT + 5;
                }
            }
            
            // Everything below is skipped once the competition is done. The screen is then left to
            // the trophy display in ProcessVisual, plus the pool selector.
            if (!Parent.IsTournamentDone) {
                // While on national duty, the career player is put back into the national Players
                // list if missing, so the national side's list includes the player when the menu
                // is rebuilt. `&` on two bools gives the same result as `&&` here.
                if (Parent.IsCareer & Parent.toNational && !Parent.isManager) {
                    var career = Parent.FindCareerPlayer();
                    var team = PlayerDescriptionManager.Instance.List[career].Nationality;
                    if (!TeamManager.Instance.TeamList[team].Players.Contains(career)) {
                        TeamManager.Instance.TeamList[team].Players.Add(career);
                    }
                }

                var name = Parent.GetPoolName(this.pool);
                // Next unplayed fixture of the shown pool, or null when the pool has none left.
                var fixture = Parent.GetNextGame(name);
                var forced = false;
                var team1 = "";
                var team2 = "";
                var nextGame = "";

                if (fixture != null) {
                    if (this.first) {
                        this.first = false;
                    }

                    team1 = fixture.Team1;
                    team2 = fixture.Team2;

                    // A two-character team name whose second character is a digit refers to an
                    // earlier result: 'w' takes the winner and 'l' the loser of the fixture that
                    // many games back. For example, "w2" resolves against the fixture two places
                    // before the current game number.
                    if ((team1.Length == 2 && char.IsDigit(team1[1])) || (team2.Length == 2 && char.IsDigit(team2[1]))) {
                        // A side whose second character is not a digit gets int.MaxValue. The test
                        // below can then pass only when both sides are such references; a real
                        // name paired with a reference ends up as TBA.
                        var team1G = char.IsDigit(team1[1]) ? int.Parse(team1[1].ToString()) : int.MaxValue;
                        var team2G = char.IsDigit(team2[1]) ? int.Parse(team2[1].ToString()) : int.MaxValue;

                        // Resolves only when both referenced games are already behind the current
                        // game number. With Game(name) at 5 and "w2", the winner of fixture index
                        // 3 is used.
                        if (Parent.Game(name) >= team1G && Parent.Game(name) >= team2G) {

                            if (team1[0] == 'w') {
                                team1 = Parent.fixture[name][Parent.Game(name) - team1G].Winner;
                            }
                            else if (team1[0] == 'l') {
                                // The loser is whichever of the two sides is not recorded as the
                                // Winner.
                                team1 = Parent.fixture[name][Parent.Game(name) - team1G].Team1 == Parent.fixture[name][Parent.Game(name) - team1G].Winner ? Parent.fixture[name][Parent.Game(name) - team1G].Team2 : Parent.fixture[name][Parent.Game(name) - team1G].Team1;
                            }

                            if (team2[0] == 'w') {
                                team2 = Parent.fixture[name][Parent.Game(name) - team2G].Winner;
                            }
                            else if (team2[0] == 'l') {
                                team2 = Parent.fixture[name][Parent.Game(name) - team2G].Team1 == Parent.fixture[name][Parent.Game(name) - team2G].Winner ? Parent.fixture[name][Parent.Game(name) - team2G].Team2 : Parent.fixture[name][Parent.Game(name) - team2G].Team1;
                            }

                            // The resolved names are written back into the fixture object returned
                            // by GetNextGame, so later reads of Team1 and Team2 see real team
                            // names.
                            fixture.Team1 = team1;
                            fixture.Team2 = team2;
                        }
                        else {
                            // A referenced game has not been played yet. Nulling both names makes
                            // the text TBA and keeps the forced test below from indexing Teams
                            // with them.
                            team1 = null;
                            team2 = null;
                        }
                    }

                    if (team1 != null && team2 != null) {
                        nextGame = team1 + " vs " + team2 + " at " + fixture.Venue;
                    }
                    else {
                        nextGame = "TBA";
                        fixture = null;
                    }
                }
                else {
                    nextGame = "TBA";
                }

                // True when either known side in the pool is not CPU-controlled, that is, a side
                // the user plays.
                forced |= (team1 != null && Parent.Teams[name].ContainsKey(team1) && Parent.Teams[name][team1].Control != TeamManager.Control.CPU || team2 != null && Parent.Teams[name].ContainsKey(team2) && Parent.Teams[name][team2].Control != TeamManager.Control.CPU);

                // Teams in the order of the pool's dictionary keys; teamO below only permutes
                // indices into this list.
                var teams = new List<string>();
                foreach (var team in Parent.TeamList[name].Keys) {
                    teams.Add(team);
                }

                // The "||" form matches the label-and-value rows of the career summary.
                var txt = "NEXT||" + nextGame;

                // With more than 7 teams the NEXT line sits above the table; with fewer than 8 it
                // goes below. The two tests are complementary, so every non-career table gets
                // exactly one.
                if (teams.Count > 7 && !Parent.IsCareer) {
                    _option.Add(new MenuOption(UICore.OUTER_MARGIN, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN, y + 30, txt, -1, true) {
                        forceFont = Theme.DefaultFont75,
                        forceNoHighlight = true, 
                        overrideBackground = Color.White, 
                        overrideColor = Color.Gold, 
                        Center = false
                    });
                    y += 30 + 5;
                }

                if (Parent.IsCareer) {
                    // Frame for the career next-match box: a header row, a text row, 5 pixels
                    // between them and 20 of inner padding. The following +10 steps inside the
                    // frame.
                    _option.Add(new MenuWindow(UICore.OUTER_MARGIN, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN, y + UICore.ROW_HEIGHT * 2 + 5 + 20, null));
                    y += 10;

                    _option.Add(new MenuOption(UICore.OUTER_MARGIN + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "NEXT MATCH", -1003, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.White, 
                        overrideColor = Color.Gold, 
                        Center = false
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    _option.Add(new MenuOption(UICore.OUTER_MARGIN + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, nextGame, -1, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.SlateGray, 
                        overrideColor = Color.White
                    });
                    y += UICore.ROW_HEIGHT;

                    y += 20;
                }

                // `n` marks where the column headers go. Non-career layouts reserve 30 pixels
                // there now and insert the headers once the rows exist. The career branch later
                // resets y to `n` so that the summary window lines up beside the standings.
                var n = y;
                if (!Parent.isCareer) {
                    y += 30;
                }

                // Starts as the identity permutation. The loops below reorder indices only, and
                // the team list is left as it is.
                var teamO = new List<int>();
                for (int i = 0; i < teams.Count; ++i) {
                    teamO.Add(i);
                }

                // Ranks in place by exchange. Each later team that ranks above the one at position
                // i swaps into i, so position i ends up holding the best of the remainder. Outside
                // domestic leagues the ranking uses Points, with ties broken by net run rate
                // except in Test mode. Teams on 4 points with NRR 0.5 and 1.2 end up ordered 1.2
                // first.
                if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0) {
                    for (int i = 0; i < teams.Count; ++i) {
                        for (int j = i + 1; j < teams.Count; ++j) {
                            if (Parent.TeamList[name][teams[teamO[j]]].Points > Parent.TeamList[name][teams[teamO[i]]].Points) {
                                var t = teamO[i];
                                teamO[i] = teamO[j];
                                teamO[j] = t;
                            }
                            else if (Parent.Mode != GameInstance.GameMode.Test && Parent.TeamList[name][teams[teamO[j]]].Points == Parent.TeamList[name][teams[teamO[i]]].Points && Parent.TeamList[name][teams[teamO[j]]].CalculateNRR(Parent.MaximumOvers) > Parent.TeamList[name][teams[teamO[i]]].CalculateNRR(Parent.MaximumOvers)) {
                                var t = teamO[i];
                                teamO[i] = teamO[j];
                                teamO[j] = t;
                            }
                        }
                    }
                }
                else {
                    // In domestic leagues the key is `_Points`, then Wins, then Draws. Teams equal
                    // on all three keep whatever relative order the exchanges leave.
                    for (int i = 0; i < teams.Count; ++i) {
                        for (int j = i + 1; j < teams.Count; ++j) {
                            if (Parent.TeamList[name][teams[teamO[j]]]._Points > Parent.TeamList[name][teams[teamO[i]]]._Points) {
                                var t = teamO[i];
                                teamO[i] = teamO[j];
                                teamO[j] = t;
                            }
                            else if (Parent.TeamList[name][teams[teamO[j]]]._Points == Parent.TeamList[name][teams[teamO[i]]]._Points) {
                                if (Parent.TeamList[name][teams[teamO[j]]].Wins > Parent.TeamList[name][teams[teamO[i]]].Wins || (Parent.TeamList[name][teams[teamO[j]]].Wins == Parent.TeamList[name][teams[teamO[i]]].Wins && Parent.TeamList[name][teams[teamO[j]]].Draws > Parent.TeamList[name][teams[teamO[i]]].Draws)) {
                                    var t = teamO[i];
                                    teamO[i] = teamO[j];
                                    teamO[j] = t;
                                }
                            }
                        }
                    }
                }

                var pos = 0;

                if (!Parent.IsCareer) {
                    for (int i = 0; i < teams.Count; ++i) {
                        
                        MenuList ml = null;
                        // Limited-overs tables have six columns ending in NRR to two decimals:
                        // five 50-wide columns and a 100-wide one.
                        if (Parent.Mode != GameInstance.GameMode.Test) {
                            ml = new MenuListValueColumns(UICore.OUTER_MARGIN, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN, y + UICore.BUTTON_HEIGHT, teams[teamO[i]], pos, new string[] { "P", "W", "L", "D", "P", "NRR" }, new object[] { Parent.TeamList[name][teams[teamO[i]]].Played.ToString(), Parent.TeamList[name][teams[teamO[i]]].Wins.ToString(), Parent.TeamList[name][teams[teamO[i]]].Losses.ToString(), Parent.TeamList[name][teams[teamO[i]]].Draws.ToString(), Parent.TeamList[name][teams[teamO[i]]].Points.ToString(), Parent.TeamList[name][teams[teamO[i]]].CalculateNRR(Parent.OldMaximumOvers).ToString("f2") }, new float[] { 50, 50, 50, 50, 50, 100 });
                        }
                        else {
                            // Test tables drop NRR and widen the points column to 100. Domestic
                            // points print with two decimals, because their values can be
                            // fractional.
                            ml = new MenuListValueColumns(UICore.OUTER_MARGIN, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN, y + UICore.BUTTON_HEIGHT, teams[teamO[i]], pos, new string[] { "P", "W", "L", "D", "POINTS" }, new object[] { Parent.TeamList[name][teams[teamO[i]]].Played.ToString(), Parent.TeamList[name][teams[teamO[i]]].Wins.ToString(), Parent.TeamList[name][teams[teamO[i]]].Losses.ToString(), Parent.TeamList[name][teams[teamO[i]]].Draws.ToString(), (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0) ? Parent.TeamList[name][teams[teamO[i]]].Points.ToString() : Parent.TeamList[name][teams[teamO[i]]].Points.ToString("f2") }, new float[] { 50, 50, 50, 50, 100 });
                        }
                        _option.Add(ml);
                        y += UICore.BUTTON_HEIGHT + 5;
                    }
                }
                else {
                    // Standings window in the left third of the screen. Its height fits a header
                    // row plus one row per team, 5 pixels after each team and 20 of padding: 8
                    // teams give 9 rows, 40 and 20.
                    _option.Add(new MenuWindow(UICore.OUTER_MARGIN, y, OpenGL.INNER_WIDTH / 3 - 10, y + UICore.ROW_HEIGHT * (teams.Count + 1) + 5 * teams.Count + 20, null));
                    y += 10;

                    _option.Add(new MenuOption(UICore.OUTER_MARGIN + 10, y, OpenGL.INNER_WIDTH / 3 - 10 - 10, y + UICore.ROW_HEIGHT, "STANDINGS", -1003, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.White, 
                        overrideColor = Color.Gold, 
                        Center = false
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    for (int i = 0; i < teams.Count; ++i) {
                        // Same points formatting as the table: whole numbers outside domestic
                        // leagues and two decimals inside them.
                        var points = (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0) ? Parent.TeamList[name][teams[teamO[i]]].Points.ToString() : Parent.TeamList[name][teams[teamO[i]]].Points.ToString("f2");

                        _option.Add(new MenuOption(UICore.OUTER_MARGIN + 10, y, OpenGL.INNER_WIDTH / 3 - 10 - 10, y + UICore.ROW_HEIGHT, teams[teamO[i]] + "||" + points, -1, false));
                        y += UICore.ROW_HEIGHT + 5;
                    }

                }

                if (teams.Count < 8 && !Parent.IsCareer) {
                    _option.Add(new MenuOption(UICore.OUTER_MARGIN, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN, y + 30, txt, -1, true) {
                        forceFont = Theme.DefaultFont75,
                        forceNoHighlight = true, 
                        overrideBackground = Color.White, 
                        overrideColor = Color.Gold, 
                        Center = false
                    });

                    y += 30 + 5;
                }

                // Places the column headers above the table using the first row's column starts.
                // Each insert pushes that row one index further down, so `o` is stepped after
                // every insert to keep pointing at it. The fifth header is 100 wide only for a
                // domestic Test table, matching that table's wider POINTS column. NRR is added
                // only for limited-overs play.
                if (!Parent.IsCareer) {
                    var sp = 50;
                    var ew = 100;
                    var y2 = n;
                    // Index of the first standings row in _option: after the pool selector (only
                    // with more than one pool) and, with 8 or more teams, the NEXT line.
                    var o = _option.FindIndex(e => e is MenuListValueColumns);
                    var x = ((MenuListValueColumns)_option[o]).ColumnStart;
                    _option.Insert(o, new MenuOption(x, y2, x + sp, y2 + 25, "P", -1, true) { overrideColor = Color.DarkSlateGray });
                    ++o;
                    x = ((MenuListValueColumns)_option[o]).GetColumnStart(1);
                    _option.Insert(o, new MenuOption(x, y2, x + sp, y2 + 25, "W", -1, true) { overrideColor = Color.DarkSlateGray });
                    ++o;
                    x = ((MenuListValueColumns)_option[o]).GetColumnStart(2);
                    _option.Insert(o, new MenuOption(x, y2, x + sp, y2 + 25, "L", -1, true) { overrideColor = Color.DarkSlateGray });
                    ++o;
                    x = ((MenuListValueColumns)_option[o]).GetColumnStart(3);
                    _option.Insert(o, new MenuOption(x, y2, x + sp, y2 + 25, "D", -1, true) { overrideColor = Color.DarkSlateGray });
                    ++o;
                    x = ((MenuListValueColumns)_option[o]).GetColumnStart(4);
                    _option.Insert(o, new MenuOption(x, y2, x + ((Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0 || Parent.Mode != GameInstance.GameMode.Test) ? sp : ew), y2 + 25, "P", -1, true) { overrideColor = Color.DarkSlateGray });
                    ++o;
                    if (Parent.Mode != GameInstance.GameMode.Test) {
                        x = ((MenuListValueColumns)_option[o]).GetColumnStart(5);
                        _option.Insert(o, new MenuOption(x, y2, x + ew, y2 + 25, "NRR", -1, true) { overrideColor = Color.DarkSlateGray });
                    }
                }
                else {
                    y = n;
                    // The summary window fills the right two thirds beside the standings window,
                    // which ends at a third of the width.
                    var x2 = OpenGL.INNER_WIDTH / 3;
                    var rows = 6 + (pd.InjuryTime > 0 ? 1 : 0) + (pd.Skill > 0 ? 1 : 0);
                    // Height is rows times ROW_HEIGHT, plus 5 between rows and 20 of padding.
                    _option.Add(new MenuWindow(x2, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN, y + UICore.ROW_HEIGHT * rows + 5 * (rows - 1) + 20, null));
                    y += 10;

                    _option.Add(new MenuOption(x2 + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "MY SUMMARY", -1003, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.White, 
                        overrideColor = Color.Gold, 
                        Center = false
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    _option.Add(new MenuOption(x2 + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "Age||" + pd.Age.ToString(), -1, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.SlateGray, 
                        overrideColor = Color.White
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    _option.Add(new MenuOption(x2 + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "Level||" + pd.Level.ToString(), -1, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.SlateGray, 
                        overrideColor = Color.White
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    _option.Add(new MenuOption(x2 + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "Experience||" + ((int)pd.Experience).ToString() + " / " + ((int)pd.NextExperience).ToString(), -1, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.SlateGray, 
                        overrideColor = Color.White
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    _option.Add(new MenuOption(x2 + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "Points||" + pd.Points.ToString(), -1, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.SlateGray, 
                        overrideColor = Color.White
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    // Truncation, so 0.999 shows as 99% and never rounds up to 100.
                    _option.Add(new MenuOption(x2 + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "Promotion||" + Math.Truncate(promChance * 100f).ToString() + "%", -1, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.SlateGray, 
                        overrideColor = Color.White
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    // The regional currency entry supplies two values. Element 0 is prefixed as
                    // text, and element 1 scales Money before FormatMoney: Money 1000 with a
                    // factor of 1.5 is shown as 1500 after the prefix.
                    string money = RegionalDescriptionManager.Instance.currency[pd.Nationality][0]?.ToString() + Cricket.Resources.Strings.Strings.FormatMoney((int)(pd.Money * (float)RegionalDescriptionManager.Instance.currency[pd.Nationality][1]));

                    _option.Add(new MenuOption(x2 + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "Money||" + money, -1, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.SlateGray, 
                        overrideColor = Color.White
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    _option.Add(new MenuOption(x2 + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "Health||" + GetHealth(pd), -1, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.SlateGray, 
                        overrideColor = Color.White
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    // Form is a multiplier around 1. A value of 1.12 becomes +12 and shows "(+12%
                    // form)", 0.9 shows "(-10% form)", and exactly 1 shows no form text. The int
                    // cast truncates toward zero.
                    var bat = (int)(pd.BattingForm * 100 - 100);
                    _option.Add(new MenuOption(x2 + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "Batting " + ((bat == 0) ? "" : ("(" + (bat > 0 ? "+" : "") + bat.ToString() + "% form)")) + "||" + ((int)pd.Timing).ToString(), -1, true) {
                        forceFont = Theme.DefaultFont,
                        forceNoHighlight = true, 
                        overrideBackground = Color.SlateGray, 
                        overrideColor = Color.White
                    });
                    y += UICore.ROW_HEIGHT + 5;

                    // The bowling row is shown only for players with some bowling skill; a pure
                    // batter's summary stops at batting.
                    if (pd.skill > 0) {
                        bat = (int)(pd.BowlingForm * 100 - 100);
                        _option.Add(new MenuOption(x2 + 10, y, OpenGL.INNER_WIDTH - UICore.OUTER_MARGIN - 10, y + UICore.ROW_HEIGHT, "Bowling " + ((pd.Skill > 0 && bat != 0) ? ("(" + (bat > 0 ? "+" : "") + bat.ToString() + "% form)") : "") + "||" + ((int)pd.Skill).ToString(), -1, true) {
                            forceFont = Theme.DefaultFont,
                            forceNoHighlight = true, 
                            overrideBackground = Color.SlateGray, 
                            overrideColor = Color.White
                        });
                        y += UICore.ROW_HEIGHT + 5;
                    }
                }
            }

        }
        /// <summary>
        /// Reads InjuryTime as weeks, and turns the fractional part into days out of seven. A value
        /// of 2.5 gives "2 WEEKS 3 DAYS" (0.5 × 7 = 3.5, truncated to 3), and 1.0 gives "1 WEEK".
        /// </summary>
        private string GetInjuryInfo(PlayerDescription pd) {
            var days = (int)((pd.InjuryTime - (int)pd.InjuryTime) * 7);
            var weeks = ((int)pd.InjuryTime);

            return weeks.ToString() + " WEEK" + (weeks > 1 ? "S" : "") + (days > 0 ? " " + days.ToString() + " DAY" + (days > 1 ? "S" : "") : "");
        }

        /// <summary>
        /// A current injury overrides the fatigue scale. Otherwise Injury maps in quarters, and
        /// each boundary value falls into the worse band: 0.5 reads FATIGUED and 0.75 reads
        /// EXHAUSTED.
        /// </summary>
        private string GetHealth(PlayerDescription pd) {
            string str = null;
            if (pd.InjuryTime > 0)
                str = "INJURED";
            else if (pd.Injury < 0.25f)
                str = "HEALTHY";
            else if (pd.Injury < 0.5f)
                str = "TIRED";
            else if (pd.Injury < 0.75f)
                str = "FATIGUED";
            else
                str = "EXHAUSTED";

            return str;
        }

        /// <summary>
        /// Builds the trophy model only the first time. The OBJ is triangulated, scaled down by
        /// 10,000 on each axis, repaired, centred on the origin, and wrapped as an AnimatedModel
        /// coloured gold. Triangulate returns a new model, so its result is reassigned before the
        /// later steps.
        /// </summary>
        private void LoadTrophyModel() {
            if (trophy == null) {
                if (this.watcher == null) {
                    watcher = new EaseWatcher(-50, 150, 1.5f, 40f, 80f, 1, 15);
                }

                IsoModel trophyModel = new IsoModel();
                trophyModel.LoadOBJ("models" + Game.PATH_SEPARATOR + "misc" + Game.PATH_SEPARATOR + "trophy.obj", "");
                trophyModel = trophyModel.Triangulate(0.001f);
                trophyModel.Scale(0.0001f, 0.0001f, 0.0001f);
                trophyModel.Fix();
                trophyModel.Center(null);
                trophy = new global::Resources.Models.AnimatedModel(trophyModel, false);

                trophy.SetColour(Colour.TrophyGold);
            }
        }

        /// <summary>
        /// Runs every frame while this view is on top. The order is: one-time setup; autosave;
        /// national call-up checks; then one of the two auto-simulation loops, which return as soon
        /// as a game is started or simulation stops. After that come the pool-count check, the
        /// all-pools-finished check and click dispatch. A simulated fixture replaces this view, so
        /// each loop handles at most one game per frame.
        /// </summary>
        public override void ProcessInput(float ms) {

            if (firstRun) {
                // When this instance has an Index of -1 and no child instances, every player
                // description, the per-instance Field, Ball, Pitch and time singletons, and Parent
                // itself are disposed before the menu is built.
                if (Parent.Index == -1) {
                    if (Parent.Child == null || Parent.Child.Count == 0) {
                        foreach (var key in PlayerDescriptionManager.Instance.List.Keys) {
                            PlayerDescriptionManager.Instance.List[key].Dispose();
                        }
                        Field.ClearInstances(Parent);
                        Ball.ClearInstances(Parent);
                        Pitch.ClearInstances(Parent);
                        TimeManager.Instance.ClearInstances(Parent);

                        Parent.Dispose();
                    }
                }

                if (Parent.IsCareer) {
                    // Caches the career player's key, team and description for the summary window
                    // and the records choice. The promotion chance is worked out once here, not on
                    // every rebuild.
                    player = Parent.FindCareerPlayer();
                    team = Parent.FindPlayerTeam(player);
                    pd = PlayerDescriptionManager.Instance.List[player];

                    promChance = Parent.CalculatePromotionChance();
                }

                Parent.BattingTeam = "";
                Parent.BowlingTeam = "";

                // A full collection and finalizer wait, done once on entering the view after the
                // per-match objects have been released.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                Parent.InningNumber = -1;
                Parent.InningStatistics = null;

                firstRun = false;

                // The pools as they are now, so the stage check below does not take this first
                // pass for a change of stage and send the view back to the first pool.
                prevPools = Parent.TournamentPools;
                // Starts on the first pool that still has a fixture, so a pool that has finished
                // its games is not the one shown.
                for (int i = 0; i < Parent.TournamentPools; i++) {
                    var name = Parent.GetPoolName(i);
                    var fixture = Parent.GetNextGame(name);
                    if (fixture != null) {
                        pool = i;
                        break;
                    }
                }

                Parent.InningStatistics = null;

                CreateMenu();
            }

            // Cleared on every frame, so a super over cannot carry into the next match started
            // from here.
            Parent.IsSuperOver = false;

            // One-shot autosave: the global flag is cleared after saving. Saving waits while games
            // are being skipped and is not done once the competition is over.
            if (GameInstance.autoSave && !Parent.SimulateUntilGame && !Parent.IsTournamentDone) {
                Parent.AutoSave(false);
                GameInstance.autoSave = false;
            }

            // The national programme has run out of games, so the player returns to the domestic
            // season. This mirrors the undo branch of CheckNationalSelection and uses the backup
            // taken when the player was selected.
            if (Parent.IsCareer && Parent.toNational && !Parent.isManager && !Parent.HasFTPGame()) {
                var career = Parent.FindCareerPlayer();
                var team = PlayerDescriptionManager.Instance.List[career].Nationality;
                if (TeamManager.Instance.TeamList[team].Players.Contains(career)) {
                    TeamManager.Instance.TeamList[team].Players.Remove(career);
                }

                Parent.IsTournamentDone = false;
                Parent.toNational = false;
                Parent.backup.Restore(Parent);
            }

            // While the player is playing domestic games, each frame checks for a call-up; false
            // requires a national game that has not started.
            if (Parent.IsCareer && !Parent.toNational && !Parent.isManager) {
                this.CheckNationalSelection(false);
            }

            // Career auto-advance: while the calendar is before the target date held in the second
            // calendar fields and no child instances run, fixtures are simulated one per frame. It
            // stops at the first fixture that involves the player or a user side, unless the
            // player is injured.
            if (Parent.IsCareer && !Parent.isManager && !Parent.toNational && Parent.Child.Count == 0) {

                var now = new DateTime(Parent.calendarYear, Parent.calendarMonth, Parent.calendarDay);
                var then = new DateTime(Parent.calendarYear2, Parent.calendarMonth2, Parent.calendarDay2);

                if (now.CompareTo(then) < 0) {
                    // Innings 0 is made current, and every existing scorecard is emptied so that a
                    // simulated match does not inherit the last game's batting, bowling, overs or
                    // partnership. The array is created with four slots, enough for the four
                    // innings of a Test.
                    Parent.InningNumber = 0;
                    if (Parent.InningStatistics == null) {
                        Parent.InningStatistics = new InningStatistics[4];
                    }

                    for (int k = 0; k < Parent.InningStatistics.Length; ++k) {
                        if (Parent.InningStatistics[k] != null) {
                            Parent.InningStatistics[k].Batsman.Clear();
                            Parent.InningStatistics[k].Bowler.Clear();
                            Parent.InningStatistics[k].BattingOrder.Clear();
                            Parent.InningStatistics[k].BowlingOrder.Clear();
                            Parent.InningStatistics[k].Over.Clear();
                            if (Parent.InningStatistics[k].CurrentOver != null) {
                                Parent.InningStatistics[k].CurrentOver.Ball.Clear();
                            }
                            Parent.InningStatistics[k].Runs = 0;
                            Parent.InningStatistics[k].Wickets = 0;
                            Parent.InningStatistics[k].CurrentOver = new OverStatistics();
                            Parent.InningStatistics[k].CurrentPartnership = new PartnershipStatistics();
                            Parent.InningStatistics[k].LastWicket = "";
                        }
                    }

                    Parent.fastSim = true;

                    var name = Parent.GetPoolName(pool);
                    var fixture = Parent.GetNextGame(name);

                    var forced = false;

                    if (!forced) {
                        if (Parent.IsCareer && !Parent.isManager) {
                            var career = Parent.FindCareerPlayer();
                            var player = PlayerDescriptionManager.Instance.List[career];

                            if (player.InjuryTime > 0) {
                                forced = true;
                            }
                        }
                    }

                    var team1 = "";
                    var team2 = "";
                    var nextGame = "";

                    if (fixture != null) {
                        if (this.first) {
                            this.first = false;
                        }

                        team1 = fixture.Team1;
                        team2 = fixture.Team2;

                        // A fixture whose teams are still unresolved halts the loop. The menu is
                        // rebuilt only if a skip was running, and the skip flag is cleared.
                        if (team1 == null || team2 == null) {
                            if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat)
                                CreateMenu();
                            Parent.SimulateUntilGame = false;
                            return;
                        }
                    }
                    else {
                        if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat)
                            CreateMenu();
                        Parent.SimulateUntilGame = false;
                        return;
                    }

                    // Fixtures of the manager's own team are never simulated here. Others are
                    // simulated when forced by injury, or when both sides are CPU-controlled and
                    // the career player is on neither side. Outside careers and manager games the
                    // second condition is dropped.
                    if (!Parent.isManager || (fixture.Team1 != Parent.managerTeam && fixture.Team2 != Parent.managerTeam)) {
                        if (forced || (Parent.TeamList[name][fixture.Team1].Control == TeamManager.Control.CPU && Parent.TeamList[name][fixture.Team2].Control == TeamManager.Control.CPU && ((!Parent.IsCareer && !Parent.isManager) || (!Parent.IsPlayerInTeam(fixture.Team1) && !Parent.IsPlayerInTeam(fixture.Team2))))) {
                            this.ProcessSim();
                            return;
                        }
                    }

                    if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat)
                        CreateMenu();
                    Parent.SimulateUntilGame = false;
                    return;
                }
                else {
                    Parent.fastSim = false;
                }
            }
            else {
                Parent.fastSim = false;
            }

            var nextS = false;

            // Skip and simulate-league mode: with no child instances, each frame resets the
            // scorecards and simulates the shown pool's next fixture if it needs no user. In a
            // career the simulate-league flag forces the simulation even for the player's own
            // fixtures. Otherwise the menu is rebuilt and the skip flag cleared, so the loop stops
            // at the first game the user should play.
            if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat) {
                if (Parent.Child.Count == 0) {
                    Parent.fastSim = true;

                    Parent.InningNumber = 0;
                    if (Parent.InningStatistics == null) {
                        Parent.InningStatistics = new InningStatistics[4];
                    }

                    for (int k = 0; k < Parent.InningStatistics.Length; ++k) {
                        if (Parent.InningStatistics[k] != null) {
                            Parent.InningStatistics[k].Batsman.Clear();
                            Parent.InningStatistics[k].Bowler.Clear();
                            Parent.InningStatistics[k].BattingOrder.Clear();
                            Parent.InningStatistics[k].BowlingOrder.Clear();
                            Parent.InningStatistics[k].Over.Clear();
                            if (Parent.InningStatistics[k].CurrentOver != null) {
                                Parent.InningStatistics[k].CurrentOver.Ball.Clear();
                            }
                            Parent.InningStatistics[k].Runs = 0;
                            Parent.InningStatistics[k].Wickets = 0;
                            Parent.InningStatistics[k].CurrentOver = new OverStatistics();
                            Parent.InningStatistics[k].CurrentPartnership = new PartnershipStatistics();
                            Parent.InningStatistics[k].LastWicket = "";
                        }
                    }

                    var name = Parent.GetPoolName(pool);
                    var fixture = Parent.GetNextGame(name);

                    var forced = false;

                    if (!forced) {
                        if (Parent.IsCareer && !Parent.isManager) {
                            var career = Parent.FindCareerPlayer();
                            var player = PlayerDescriptionManager.Instance.List[career];

                            if (player.InjuryTime > 0 || Parent.SimulateUntilNextFormat) {
                                forced = true;
                            }
                        }
                    }

                    var team1 = "";
                    var team2 = "";
                    var nextGame = "";

                    if (fixture != null) {
                        if (this.first) {
                            this.first = false;
                        }

                        team1 = fixture.Team1;
                        team2 = fixture.Team2;

                        if (team1 == null || team2 == null) {
                            if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat)
                                CreateMenu();
                            Parent.SimulateUntilGame = false;
                            return;
                        }
                    }
                    else {
                        if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat)
                            CreateMenu();
                        Parent.SimulateUntilGame = false;
                        return;
                    }

                    var simulated = false;
                    if (!Parent.isManager || (fixture.Team1 != Parent.managerTeam && fixture.Team2 != Parent.managerTeam)) {
                        if (forced || (Parent.TeamList[name][fixture.Team1].Control == TeamManager.Control.CPU && Parent.TeamList[name][fixture.Team2].Control == TeamManager.Control.CPU && ((!Parent.IsCareer && !Parent.isManager) || (!Parent.IsPlayerInTeam(fixture.Team1) && !Parent.IsPlayerInTeam(fixture.Team2))))) {
                            this.ProcessSim();
                            simulated = true;
                            // The match has replaced this view, as in the career loop above: the
                            // stage check below would take a pool's last fixture, just started, as
                            // played and build the next stage over it.
                            return;
                        }
                    }

                    if (!simulated) {
                        if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat)
                            CreateMenu();
                        Parent.SimulateUntilGame = false;
                    }

                    nextS = Parent.SimulateUntilNextFormat;
                }
                else {
                    Parent.fastSim = false;
                }
            }
            else {
                Parent.fastSim = false;
            }

            // The number of pools has changed, so the old index may not exist: the view goes back
            // to pool 0 and the menu is rebuilt.
            if (prevPools != Parent.TournamentPools) {
                prevPools = Parent.TournamentPools;
                pool = 0;
                CreateMenu();
            }

            // An export message stays up until the next click or key press, and no menu input is
            // handled meanwhile.
            if (error != -1) {
                if (SDL.MouseClicked || SDL.KeyPressed) {
                    error = -1;
                }
            }
            else {
                var done = true;
                // `done` becomes true only when no pool has a next fixture. Outside domestic
                // leagues the pools counted by TournamentPools are checked. Domestic leagues scan
                // pool indices 0 to 25 and skip indices for which GetPoolName returns null.
                if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0) {
                    for (int i = 0; i < Parent.TournamentPools; i++) {
                        var name = Parent.GetPoolName(i);
                        var fixture = Parent.GetNextGame(name);
                        if (fixture != null) {
                            done = false;
                            break;
                        }
                    }
                }
                else {
                    for (int i = 0; i < 26; i++) {
                        var name = Parent.GetPoolName(i);

                        var fixture = (name == null) ? null : Parent.GetNextGame(name);
                        if (fixture != null) {
                            done = false;
                            break;
                        }
                    }
                }
                // With every pool out of fixtures in an unfinished tournament (series excluded)
                // and no child instances, StartNextGame is called on the first pool's name, the
                // menu is rebuilt and this frame ends.
                if (!Parent.IsSeries && !Parent.IsTournamentDone && done && Parent.Child.Count == 0) {
                    Parent.StartNextGame(Parent, Parent.GetPoolName(Parent.FindFirstPool()));
                    CreateMenu();
                    return;
                }

                // Any option labelled SIMULATE or PLAY is enabled only while the shown pool still
                // has a fixture.
                for (int i = 0; i < _option.Count; ++i) {
                    if (_option[i].Text != null)
                        if (_option[i].Text.CompareTo("SIMULATE") == 0 || _option[i].Text.CompareTo("PLAY") == 0) {

                            var name = Parent.GetPoolName(pool);
                            var fixture = Parent.GetNextGame(name);
                            if (fixture == null) {
                                _option[i].Disabled = true;
                            }
                            else {
                                _option[i].Disabled = false;
                            }
                        }
                }

                UpdateOptionIndex();

                // ESC leads back to a new main menu state.
                ProcessESC(true, new GameStateMainMenu());

                // A click on a live option first clears pending input and drops the current
                // innings statistics, whichever action follows.
                if (SDL.LeftButton && _index != -1) {

                    SDL.Clear(false, 300);
                    Parent.InningStatistics = null;

                    switch (_index) {

                        // The pullout actions first slide the pullout away and then push their
                        // screen. fadedOut is reset so that this view draws normally when the
                        // pushed state returns.
                        case Codes.CODE_FILE:
                            AnimateOutPullout(() => {
                                Parent.AddState(new GameStateGameFileMenu(), false);
                            });
                            break;
                        case Codes.CODE_CAREER:
                            AnimateOutPullout(() => {
                                if (!Parent.isManager && Parent.IsCareer) {
                                    var cs = new GameStateGameCareerMenu();
                                    cs.Parent = Parent;
                                    Parent.State.Push(cs);
                                    this.fadedOut = false;
                                }
                            });
                            break;
                        case Codes.CODE_RECORDS:
                            // Records open in the career player's strongest view: all-round when
                            // Timing and Skill both exceed 40, batting when only Timing does, and
                            // bowling otherwise. Outside a career `pd` is null and batting is
                            // used: Timing 55 with Skill 30 opens batting records.
                            AnimateOutPullout(() => {
                                GameState cs;

                                if (pd != null) {
                                    if (pd.Timing > 40 && pd.Skill >40) {
                                        cs = new GameStateGamePlayerAllroundRecords(false);
                                    }
                                    else if (pd.Timing > 40) {
                                        cs = new GameStateGamePlayerBattingRecords(false);
                                    }
                                    else {
                                        cs = new GameStateGamePlayerBowlingRecords(false);
                                    }
                                }
                                else {
                                    cs = new GameStateGamePlayerBattingRecords(false);
                                }

                                cs.Parent = Parent;
                                Parent.State.Push(cs);
                                this.fadedOut = false;
                            });
                            break;
                        case Codes.CODE_FIXTURES:
                            AnimateOutPullout(() => {
                                var gs = new GameStateTournamentFixtures(pool);
                                gs.Parent = Parent;
                                Parent.State.Push(gs);
                                this.fadedOut = false;
                            });
                            break;
                        case Codes.CODE_STANDINGS:
                            AnimateOutPullout(() => {
                                var gs = new GameStateTournamentStandings();
                                gs.Parent = Parent;
                                Parent.State.Push(gs);
                                this.fadedOut = false;
                            });
                            break;
                        case Codes.CODE_QUIT:
                            GameState quitDialog = new GameStateDialog("WARNING!", "Are you sure you want to quit your game?", new GameStateDialog.ProcessFunction(this.ProcessQuit), new GameStateDialog.ProcessFunction(this.ProcessNone), true);
                            quitDialog.Parent = Parent;
                            Parent.State.Push(quitDialog);
                            break;

                        // The arrows step through FindPool in the given direction, but only from a
                        // position where that direction exists. LastPool records the choice and
                        // the menu is rebuilt for the new pool.
                        case Codes.CODE_LEFT:
                        if (pool > 0) {
                            pool = Parent.FindPool(pool, -1);
                        }
                            Parent.LastPool = pool;
                            CreateMenu();
                            break;
                        case Codes.CODE_RIGHT:
                            if (pool < Parent.TournamentPools - 1) {
                            pool = Parent.FindPool(pool, 1);
                        }
                            Parent.LastPool = pool;
                            CreateMenu();
                            break;

                        case Codes.CODE_PLAY:
                            Play();
                            break;

                        case Codes.CODE_UP:
                            if (start > 0)
                                start--;
                            CreateMenu();
                            break;
                        // Works out how many result rows fit below the standings and lets `start`
                        // grow only while that many rows remain after it. With a row height of 15
                        // (step 20), 8 teams and INNER_HEIGHT 613: endRows is 503 and top is 323,
                        // so 9 rows fit, and with 12 results `start` stops at 3.
                        case Codes.CODE_DOWN:
                            var poolName = Parent.GetPoolName(pool);

                            var sz = Theme.DefaultFont.Measure("P");

                            var endRows = OpenGL.INNER_HEIGHT - 75 - 35;
                            var top = 113 + Parent.TeamList[poolName].Keys.Count * (sz.Height + 5) + 25 + 25;

                            var indexes = (endRows - top) / (sz.Height + 5);

                            if (start < Parent.TournamentResult.Count - indexes) {
                                start++;
                            }
                            CreateMenu();

                            break;

                        case Codes.CODE_GAMEMENU:
                            ModalRenderFadeOut(() => {
                                GameState gs = new GameStateGameMenu();
                                gs.Parent = Parent;
                                Parent.State.Push(gs);
                                this.fadedOut = false;
                            });
                            break;
                        case Codes.CODE_TEAMS:
                            ModalRenderFadeOut(() => {
                                GameState gs = new GameStateTournamentTeams();
                                gs.Parent = Parent;
                                Parent.State.Push(gs);
                                this.fadedOut = false;
                            });
                            break;
                        case Codes.CODE_PLAYERS:
                            ModalRenderFadeOut(() => {
                                GameState gs = new GameStatePlayerRecords();
                                gs.Parent = Parent;
                                Parent.State.Push(gs);
                                this.fadedOut = false;
                            });
                            break;
                        case Codes.CODE_FIXTURE:
                            ModalRenderFadeOut(() => {
                                GameState gs = new GameStateTournamentFixtures(pool);
                                gs.Parent = Parent;
                                Parent.State.Push(gs);
                                this.fadedOut = false;
                            });
                            break;
                        case Codes.CODE_TABLE:
                            ModalRenderFadeOut(() => {
                                GameState gs = new GameStateTournamentResults();
                                gs.Parent = Parent;
                                Parent.State.Push(gs);
                                this.fadedOut = false;
                            });
                            break;
                        case Codes.CODE_SIMULATE:
                            Simulate();
                            break;
                        // The code the pool selector passes as its third button code; it asks
                        // before simulating the whole league.
                        case 9999:
                            GameState simulateDialog = new GameStateDialog("WARNING!", "Are you sure you want to simulate the league?", new GameStateDialog.ProcessFunction(this.ProcessSimLeague), new GameStateDialog.ProcessFunction(this.ProcessNone), true);
                            simulateDialog.Parent = Parent;
                            Parent.State.Push(simulateDialog);
                            break;
                        case Codes.CODE_SKIP:
                            Skip();
                            break;
                        // At the end of a career competition this does the same as the Next header
                        // button: transfer offers domestically, or loading the national programme
                        // if games remain. In every other case it opens the game menu.
                        case Codes.CODE_ADVICE:
                            if (Parent.IsTournamentDone && Parent.IsCareer && !Parent.isManager) {
                                if (!Parent.toNational) {
                                    CheckLocalTransfer();
                                }
                                else {
                                    if (Parent.HasFTPGame()) {
                                        Parent.ftpIndex = Parent.GetFTPIndex();
                                        Parent.LoadFTP();
                                    }
                                }
                            }
                            else {
                                ModalRenderFadeOut(() => { GameState gs = new GameStateGameMenu(); gs.Parent = Parent; Parent.State.Push(gs); });
                            }
                            break;
                        // error 0 reports a successful export and 1 a failure; the exception
                        // message is logged and the game carries on.
                        case Codes.CODE_SAVE:
                            try {
                                Export();
                                error = 0;
                            }
                            catch (System.Exception e) {
                                error = 1;
                                GameInstance.NOPLn(e.Message);
                            }
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Simulates the shown pool's next fixture after a fade-out. Over, day, innings number and
        /// scorecards are reset first so that nothing from the last match carries over. ProcessSim
        /// runs inside a loader that shows a progress bar; `loader1` is declared before it is
        /// assigned so that the lambda can remove its own loader when done.
        /// </summary>
        public void Simulate() {

            Parent.over = 0;
            Parent.Day = 0;
            Parent.InningNumber = 0;
            if (Parent.InningStatistics == null) {
                Parent.InningStatistics = new InningStatistics[4];
            }

            for (int k = 0; k < Parent.InningStatistics.Length; ++k) {
                if (Parent.InningStatistics[k] != null) {
                    Parent.InningStatistics[k].Batsman.Clear();
                    Parent.InningStatistics[k].Bowler.Clear();
                    Parent.InningStatistics[k].BattingOrder.Clear();
                    Parent.InningStatistics[k].BowlingOrder.Clear();
                    Parent.InningStatistics[k].Over.Clear();
                    if (Parent.InningStatistics[k].CurrentOver != null) {
                        Parent.InningStatistics[k].CurrentOver.Ball.Clear();
                    }
                    Parent.InningStatistics[k].Runs = 0;
                    Parent.InningStatistics[k].Wickets = 0;
                    Parent.InningStatistics[k].CurrentOver = new OverStatistics();
                    Parent.InningStatistics[k].CurrentPartnership = new PartnershipStatistics();
                    Parent.InningStatistics[k].LastWicket = "";
                }
            }

            var name = Parent.GetPoolName(pool);
            var fixture = Parent.GetNextGame(name);

            var forced = false;

            // For careers and manager games this works out whether the fixture must be played
            // rather than skipped: unresolved teams, a non-CPU side, the player's team, or a
            // career player's injury.
            if (Parent.IsCareer || Parent.isManager) {
                var team1 = "";
                var team2 = "";
                var nextGame = "";

                if (fixture != null) {
                    if (this.first) {
                        this.first = false;
                    }

                    team1 = fixture.Team1;
                    team2 = fixture.Team2;

                    if (team1 == null || team2 == null) {
                        forced = true;
                    }

                    forced |= (team1 != null && Parent.Teams[name][team1].Control != TeamManager.Control.CPU || team2 != null &&
                    Parent.Teams[name][team2].Control != TeamManager.Control.CPU ||
                    (Parent.IsPlayerInTeam(team1) || Parent.IsPlayerInTeam(team2)));
                }
                else {
                    forced = true;
                }

                if (!forced) {
                    if (Parent.IsCareer && !Parent.isManager) {
                        var career = Parent.FindCareerPlayer();
                        var player = PlayerDescriptionManager.Instance.List[career];

                        if (player.InjuryTime > 0) {
                            forced = true;
                        }
                    }
                }
            }

            ModalRenderFadeOut(() => {
                System.Action loader1 = null;
                loader1 = Game.AddLoader(() => {
                    UI.UICore.ShowProgress(1, 3, "Preparing simulation", true, false, false, true);
                    Game.Immediate();

                    this.ProcessSim();

                    Game.RemoveLoader(loader1);
                });
                this.fadedOut = false;
            });
        }

        /// <summary>
        /// Only sets the skip flag. ProcessInput's simulation block then plays CPU fixtures one per
        /// frame until one needs the user.
        /// </summary>
        public void Skip() {
            Parent.over = 0;
            Parent.Day = 0;

            Parent.SimulateUntilGame = true;
        }

        /// <summary>
        /// Starts the shown pool's next game for real play. The pitch description comes from the
        /// venue and is linked to Parent and to the pitch instance. The field is generated unless
        /// the game is flagged to simulate from the start. All quick-sim flags are cleared before
        /// this state is removed and StartNextGame is called.
        /// </summary>
        public void Play() {
            var name = Parent.GetPoolName(pool);
            var fixture = Parent.GetNextGame(name);

            if (fixture != null) {

                Parent.PitchDescription = PitchDescriptionManager.Instance.List[fixture.Venue];
                Pitch.Instance(Parent).Description = Parent.PitchDescription;

                Parent.PitchDescription.Parent = Parent;

                Pitch.Instance(Parent).Description = Parent.PitchDescription;

                if (!Parent.SimulateFromStart) {
                    Field.Instance(Parent).Generate(Parent.PitchDescription, Parent.Index > -1 || Parent.Child.Count > 0, Parent.Mode);
                }
            }

            Parent.QuickSim = false;
            Parent.SimulateFromStart = false;
            Parent.QuickSimEnd = -1;
            Parent.InningNumber = 0;
            Parent.RemoveState();
            Parent.ResetMode();
            Parent.StartNextGame(Parent, name);
            Parent.SimulateFromStart = false;
        }

        /// <summary>
        /// Returns false when either side of the next fixture is already busy. A team counts as
        /// busy if it is batting or bowling in this instance's innings 0 with balls in the current
        /// over, or in any child instance. Used so that a team is not started in two matches at
        /// once.
        /// </summary>
        public bool CanStartNext() {
            var name = Parent.GetPoolName(pool);
            var fixture = Parent.GetNextGame(name);

            var banners = new List<string>();
            if (Parent.InningStatistics != null && Parent.InningStatistics.Length > 0 && Parent.InningStatistics[0] != null && Parent.InningStatistics[0].CurrentOver != null && Parent.InningStatistics[0].CurrentOver.Ball.Count > 0) {
                banners.Add(Parent.BattingTeam);
                banners.Add(Parent.BowlingTeam);
            }

            if (Parent.Child.Count > 0) {
                for (int i = 0; i < Parent.Child.Count; ++i) {
                    banners.Add(Parent.Child[i].BattingTeam);
                    banners.Add(Parent.Child[i].BowlingTeam);
                }
            }

            if (banners.Contains(fixture.Team1) || banners.Contains(fixture.Team2)) return false;

            return true;
        }

        /// <summary>
        /// Dialog callback for simulating the league. The flag makes ProcessInput simulate every
        /// remaining fixture, including a career player's own.
        /// </summary>
        public void ProcessSimLeague() {
            Parent.over = 0;
            Parent.Day = 0;

            Parent.SimulateUntilNextFormat = true;
        }

        /// <summary>
        /// Quick-simulates the shown pool's next game when neither team is busy. All states are
        /// removed, global quick simulation is switched on and StartNextGame is called with the sim
        /// flags set. On success the run is capped at 1000 with 4 innings for Test and 2 otherwise,
        /// and the simulation menu is built. On failure UsedSim goes back to its previous value.
        /// </summary>
        public void ProcessSim() {
            var name = Parent.GetPoolName(pool);
            var fixture = Parent.GetNextGame(name);

            if (!CanStartNext()) {
                return;
            }
            if (fixture != null) {
                Parent.PitchDescription = PitchDescriptionManager.Instance.List[fixture.Venue];
                Pitch.Instance(Parent).Description = Parent.PitchDescription;
            }

            Parent.RemoveAllStates();
            Parent.ResetMode();

            OptionsManager.Instance.QuickSimulation = true;

            var used = Parent.UsedSim;
            var prev = Parent.QuickSim;
            Parent.UsedSim = true;
            Parent.QuickSim = true;
            Parent.SimulateFromStart = true;

            var r = Parent.StartNextGame(Parent, Parent.GetPoolName(pool));

            if (r) {
                Parent.QuickSimEnd = 1000f;
                Parent.QuickSimInn = Parent.Mode == GameInstance.GameMode.Test ? 4 : 2;
                Parent.LastSimTime = -1f;
                Parent.LastSimOver = -1;
                Parent.Simulation.CreateMenu();
                Parent.SimulateFromStart = true;
            }
            else {
                Parent.UsedSim = used;
                Parent.QuickSim = true;
            }
        }

        /// <summary>
        /// Confirms quitting: disposes Parent, stops cloud sync on Parent and each child instance,
        /// clears every state and returns to the main menu with no game mode.
        /// </summary>
        public void ProcessQuit() {
            OptionsManager.Instance.Simulate = false;
            Parent.Dispose();
            if (Parent.Cloud != null) Parent.Cloud.Stop();
            if (Parent.Child.Count > 0) {
                for (int i = 0; i < Parent.Child.Count; ++i) {
                    if (Parent.Child[i].Cloud != null) Parent.Child[i].Cloud.Stop();
                }
            }
            Parent.RemoveAllStates();
            Parent.AddState(new GameStateMainMenu(), false);
            Parent.Mode = GameInstance.GameMode.None;
        }

        /// <summary>
        /// The dialog's do-nothing answer.
        /// </summary>
        public void ProcessNone() {
        }

        /// <summary>
        /// Writes two CSV files to the reports folder, named with the current short date, in which
        /// every '/' is turned into '-' so the name is a valid path. The standings file has one
        /// block per pool: a STAGE line, a header, the rows ranked as on screen, and a NEXT line.
        /// The setup file lists the competition name, the numeric mode and every team of every
        /// pool.
        /// </summary>
        public void Export() {
            var path = Game.WriteFolder + "reports" + Game.PATH_SEPARATOR + "tournament_standings-" + System.DateTime.Now.ToShortDateString().Replace("/", "-") + ".csv";
            Game.EnsureFolderExists(path);
            var writer = new System.IO.StreamWriter(path);

            foreach (var g in Parent.TeamList.Keys) {
                var pName = g;

                if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0) {
                    writer.WriteLine("STAGE=" + Parent.DomesticStage);
                }
                else {
                    writer.Write("STAGE=");
                    if (Parent.IsTournament) {
                        switch (Parent.TournamentStage) {
                            case GameInstance.TournamentStages.Pool:
                                writer.WriteLine("POOL " + pName);
                                break;
                            case GameInstance.TournamentStages.Semis:
                                writer.WriteLine("SEMI-FINALS");
                                break;
                            case GameInstance.TournamentStages.Finals:
                                writer.WriteLine("FINALS");
                                break;
                        }
                    }
                }

                writer.Write("Team,P,W,L,D");

                // A bonus-points column appears only when the domestic league defines points
                // rules, and the same test decides it for each row below.
                if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0 && DomesticManager.Instance.DomesticList[Parent.DomesticLeague].PointsRules.Count > 0) {
                    writer.Write(",BP");
                }

                writer.Write(",Pt");

                if (Parent.Mode != GameInstance.GameMode.Test) {
                    writer.Write(",NRR");
                }

                writer.WriteLine();

                var teams = new List<string>();
                foreach (var team in Parent.TeamList[pName].Keys) {
                    teams.Add(team);
                }

                var teamO = new List<int>();
                for (int i = 0; i < teams.Count; ++i) {
                    teamO.Add(i);
                }

                // Same ranking as the on-screen table, so the file's order matches what the user
                // sees.
                if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0) {
                    for (int i = 0; i < teams.Count; ++i) {
                        for (int j = i + 1; j < teams.Count; ++j) {
                            if (Parent.TeamList[pName][teams[teamO[j]]].Points > Parent.TeamList[pName][teams[teamO[i]]].Points) {
                                var t = teamO[i];
                                teamO[i] = teamO[j];
                                teamO[j] = t;
                            }
                            else if (Parent.Mode != GameInstance.GameMode.Test && Parent.TeamList[pName][teams[teamO[j]]].Points == Parent.TeamList[pName][teams[teamO[i]]].Points && Parent.TeamList[pName][teams[teamO[j]]].CalculateNRR(Parent.MaximumOvers) > Parent.TeamList[pName][teams[teamO[i]]].CalculateNRR(Parent.MaximumOvers)) {
                                var t = teamO[i];
                                teamO[i] = teamO[j];
                                teamO[j] = t;
                            }
                        }
                    }

                }
                else {
                    for (int i = 0; i < teams.Count; ++i) {
                        for (int j = i + 1; j < teams.Count; ++j) {
                            if (Parent.TeamList[pName][teams[teamO[j]]]._Points > Parent.TeamList[pName][teams[teamO[i]]]._Points) {
                                var t = teamO[i];
                                teamO[i] = teamO[j];
                                teamO[j] = t;
                            }
                            else if (Parent.TeamList[pName][teams[teamO[j]]]._Points == Parent.TeamList[pName][teams[teamO[i]]]._Points) {
                                if (Parent.TeamList[pName][teams[teamO[j]]].Wins > Parent.TeamList[pName][teams[teamO[i]]].Wins || (Parent.TeamList[pName][teams[teamO[j]]].Wins == Parent.TeamList[pName][teams[teamO[i]]].Wins && Parent.TeamList[pName][teams[teamO[j]]].Draws > Parent.TeamList[pName][teams[teamO[i]]].Draws)) {
                                    var t = teamO[i];
                                    teamO[i] = teamO[j];
                                    teamO[j] = t;
                                }
                            }
                        }
                    }
                }

                for (int i = 0; i < teams.Count; ++i) {
                    writer.Write(teams[teamO[i]] + "," + Parent.TeamList[pName][teams[teamO[i]]].Played.ToString() + "," + Parent.TeamList[pName][teams[teamO[i]]].Wins.ToString() + "," + Parent.TeamList[pName][teams[teamO[i]]].Losses.ToString() + "," + Parent.TeamList[pName][teams[teamO[i]]].Draws.ToString());

                    if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0 && DomesticManager.Instance.DomesticList[Parent.DomesticLeague].PointsRules.Count > 0) {
                        writer.Write("," + Parent.TeamList[pName][teams[teamO[i]]].BP.ToString("f2"));
                    }

                    if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0) {
                        writer.Write("," + Parent.TeamList[pName][teams[teamO[i]]].Points.ToString());
                    }
                    else {
                        writer.Write("," + Parent.TeamList[pName][teams[teamO[i]]]._Points.ToString("f2"));
                    }

                    if (Parent.Mode != GameInstance.GameMode.Test) {
                        writer.Write("," + Parent.TeamList[pName][teams[teamO[i]]].CalculateNRR(Parent.MaximumOvers).ToString());
                    }

                    writer.WriteLine();
                }
                var fixture = Parent.GetNextGame(g);

                var nextGame = "";
                if (fixture != null) {
                    if (this.first) {
                        this.first = false;
                    }

                    // Times are stored as hours times 100 plus minutes: 1430 prints "14h30", and
                    // 905 prints "9h5" because the minutes are not padded.
                    nextGame = TeamManager.Instance.TeamList[fixture.Team1].Abbrev.ToUpper() + " vs " + TeamManager.Instance.TeamList[fixture.Team2].Abbrev.ToUpper() + ", " + fixture.Venue + " @ " + (fixture.Time / 100).ToString() + "h" + (fixture.Time % 100).ToString();
                }
                else {
                    nextGame = "TBA";
                }

                writer.WriteLine("NEXT=" + nextGame);
            }

            writer.Close();

            // The second file reuses the folder and date stamp created for the first one.
            writer = new System.IO.StreamWriter(Game.WriteFolder + "reports" + Game.PATH_SEPARATOR + "tournament_setup-" + System.DateTime.Now.ToShortDateString().Replace("/", "-") + ".csv");
            // The domestic league's name when one is set, otherwise the tournament name.
            writer.WriteLine(Parent.DomesticLeague != null ? Parent.DomesticLeague : Parent.TournamentName);
            writer.WriteLine((int)Parent.Mode);

            foreach (var c in Parent.TeamList.Keys) {
                foreach (var ti in Parent.TeamList[c].Keys) {
                    writer.WriteLine(ti);
                }
            }

            writer.Close();
        }

        /// <summary>
        /// Toggles the side menu; wired to the header's left button.
        /// </summary>
        public void ShowMenu() {
            if (showPullout) {
                AnimateOutPullout();
            }
            else {
                AnimateInPullout();
            }
        }

        /// <summary>
        /// True only for a finished competition outside a career, where the header's left button
        /// reads "Back".
        /// </summary>
        public bool ShowDone {
            get {
                return Parent.IsTournamentDone == false ? false : !Parent.IsCareer;
            }
        }

        /// <summary>
        /// True when the shown pool's next fixture has both teams resolved, both CPU-controlled,
        /// and neither holding the career player or the manager's team, so it can run without the
        /// user. An injured career player makes it true in every case, even with no fixture.
        /// </summary>
        public bool CanSkip {
            get {
                var done = true;
                var name = Parent.GetPoolName(pool);
                var fixture = Parent.GetNextGame(name);
                var team1 = "";
                var team2 = "";
                if (fixture != null) {
                    team1 = fixture.Team1;
                    team2 = fixture.Team2;

                    if (team1 == null || team2 == null) {
                        done = false;
                    }

                    if (team1 != null && Parent.Teams[name][team1].Control != TeamManager.Control.CPU || team2 != null && Parent.Teams[name][team2].Control != TeamManager.Control.CPU ||
                        (Parent.IsPlayerInTeam(team1) || Parent.IsPlayerInTeam(team2) || (Parent.isManager && (team1 == Parent.managerTeam || team2 == Parent.managerTeam)))) {
                        done = false;
                    }
                }
                else {
                    done = false;
                }

                if (!done && Parent.IsCareer && !Parent.isManager) {
                    var career = Parent.FindCareerPlayer();
                    var player = PlayerDescriptionManager.Instance.List[career];

                    if (player.InjuryTime > 0) {
                        done = true;
                    }
                }

                return done;
            }
        }

        /// <summary>
        /// Handler for the header's Next button. When the competition is over, a career moves on
        /// through transfers or the national programme, and other modes fade back to a fresh main
        /// menu. While it runs, a skippable fixture shows an ad inside a modal and then starts
        /// skipping. Otherwise the next-menu screen is pushed for the shown pool.
        /// </summary>
        public void ShowNext() {
            if (Parent.IsTournamentDone) {
                if (Parent.IsCareer) {
                    if (!Parent.toNational) {
                        CheckLocalTransfer();
                    }
                    else {
                        if (Parent.HasFTPGame()) {
                            Parent.ftpIndex = Parent.GetFTPIndex();
                            Parent.LoadFTP();
                        }
                    }
                }
                else {
                    ModalRenderFadeOut(() => { Parent.RemoveAllStates(); GameState gs = new GameStateMainMenu(); gs.Parent = Parent; Parent.State.Push(gs); });
                }
            }
            else {
                if (this.CanSkip) {
                    this.CreateMenu();
                    this.Busy = true;

                    // `modal1` is declared first so the ad callback can remove its own modal once
                    // Skip has been called.
                    System.Action modal1 = null;
                    modal1 = Game.AddModal(() => {
                        this.UpdateInModal();

                        CricketHeroesAndroid.MainActivity.Instance.ShowAds(() => {
                            this.Skip();
                            this.Busy = false;
                            Game.RemoveModal(modal1);
                        }, 0f, false);
                    });
                }
                else {
                    GameState gs = new GameStateTournamentNextMenu(this, pool);
                    gs.Parent = Parent;
                    Parent.State.Push(gs);
                }
            }
        }
        /// <summary>
        /// Draws the view each frame. While a child instance runs, a skip is in progress, or
        /// another state sits on top, only a progress overlay is drawn and the method returns.
        /// Otherwise it draws the background and header, the domestic stage name, the trophy and
        /// winner display once finished, and then the menu, back button, cursor and fade-in.
        /// </summary>
        public override void ProcessVisual(float ms, float ms2) {

            if (IsStateInvalid()) {
                Parent.SkipRender();
                return;
            }

            if (Parent.Child.Count > 0) {
                Cricket.Main.UI.UICore.ShowProgress(0, 1, "Doing some plumbing", true, false, false, true);
                return;
            }

            if (Parent.SimulateUntilGame || Parent.SimulateUntilNextFormat) {
                Cricket.Main.UI.UICore.ShowProgress(0, 1, "Doing some plumbing", true, false, false, true);
                return;
            }

            // Another state is on top of the stack; this view shows only the progress overlay
            // until it is uncovered.
            if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateTournamentView)) {
                Cricket.Main.UI.UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0, false, false, true);
                return;
            }

            BackgroundManager.Instance.Draw(this, true);

            if (Parent.IsTournament) {
                if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0) {
                    // The header's left label moves from Hide (pullout open) to Back (finished,
                    // not a career) to Menu. The title is the domestic league when one is set and
                    // the tournament name otherwise.
                    UIHeaderManager.Instance.ShowHeader(Parent.TournamentName, true, showPullout ? "Hide" : ShowDone ? "Back" : "Menu", true, () => { ShowMenu(); }, "Next", true, () => { ShowNext(); }, AnimatingOut);
                }
                else {
                    UIHeaderManager.Instance.ShowHeader(Parent.DomesticLeague, true, showPullout ? "Hide" : ShowDone ? "Back" : "Menu", true, () => { ShowMenu(); }, "Next", true, () => { ShowNext(); }, AnimatingOut);
                }
            }
            else {
                if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0) {
                    UIHeaderManager.Instance.ShowHeader(Parent.TournamentName, true, showPullout ? "Hide" : ShowDone ? "Back" : "Menu", true, () => { ShowMenu(); }, "Next", true, () => { ShowNext(); }, AnimatingOut);
                }
                else {
                    UIHeaderManager.Instance.ShowHeader(Parent.DomesticLeague, true, showPullout ? "Hide" : ShowDone ? "Back" : "Menu", true, () => { ShowMenu(); }, "Next", true, () => { ShowNext(); }, AnimatingOut);
                }
            }

            var name = Parent.GetPoolName(pool);

            // Careers and manager games replace the header with the competition name followed by
            // the calendar date as two-digit day, month and year, so day 5 of month 3 begins
            // "05.03.".
            if (Parent.IsCareer || Parent.isManager) {
                var tourn = "";
                if (Parent.DomesticLeague == null || Parent.DomesticLeague.Length == 0) {
                    tourn = Parent.TournamentName;
                }
                else {
                    tourn = Parent.DomesticLeague;
                }
                var pName = Parent.isManager ? Parent.managerName : Parent.FindCareerPlayer();

                var upNext = new DateTime(Parent.calendarYear, Parent.calendarMonth, Parent.calendarDay);
                var now = DateTime.Now;

                // Estimates the date of the user's next fixture in `now`. The loop walks the
                // pool's fixtures from the current game number to the first one involving the
                // user's team. For each one passed that shares no team with either of the two
                // before it, the step allowance rises. upNext moves forward 3 days when its day of
                // the month divides by 6 and 2 days otherwise.
                var skip = 0;
                for (int i = 0; i < Parent.TournamentFixtures[name].Count; i++) {
                    if (i < Parent.TournamentFixtures[name].Count) {
                        var team = Parent.isManager ? Parent.managerTeam : TeamManager.Instance.FindTeamName(pName, Parent.TournamentFixtures[name][i].Team1, Parent.TournamentFixtures[name][i].Team2);
                        var found = (team == Parent.TournamentFixtures[name][i].Team1 || team == Parent.TournamentFixtures[name][i].Team2);
                        skip++;
                        if (i < Parent.TournamentGameNumber[name]) continue;
                        else if (i == Parent.TournamentGameNumber[name]) {
                            if (!found) continue;
                            now = new DateTime(upNext.Year, upNext.Month, upNext.Day);
                            break;
                        }
                        else {
                            var inc = 1;
                            if (i > inc) {
                                var overlap = false;

                                for (int j = 1; j <= 2; j++) {
                                    var t1 = Parent.TournamentFixtures[name][i - j].Team1;
                                    var t2 = Parent.TournamentFixtures[name][i - j].Team2;
                                    var t3 = Parent.TournamentFixtures[name][i].Team1;
                                    var t4 = Parent.TournamentFixtures[name][i].Team2;

                                    if (t1 == t3 || t1 == t4 || t2 == t3 || t2 == t4) {
                                        overlap = true;
                                        break;
                                    }
                                }

                                if (!overlap) {
                                    inc++;
                                }
                            }

                            if (found) {
                                now = new DateTime(upNext.Year, upNext.Month, upNext.Day);
                                break;
                            }
                            else if (skip > inc) {
                                if (Parent.MaximumOvers < 21) {
                                    if ((upNext.Day % 6) == 0) {
                                        upNext = upNext.AddDays(3);
                                    }
                                    else {
                                        upNext = upNext.AddDays(2);
                                    }
                                }
                                else {
                                    if ((upNext.Day % 6) == 0) {
                                        upNext = upNext.AddDays(3);
                                    }
                                    else {
                                        upNext = upNext.AddDays(2);
                                    }
                                }
                                skip = 0;
                            }
                        }
                    }
                }

                upNext = new DateTime(Parent.calendarYear, Parent.calendarMonth, Parent.calendarDay);
                var span = (int)now.Subtract(upNext).TotalDays;

                var title = tourn + " - " + Cricket.Resources.Strings.Strings.Pad((int)Parent.calendarDay, 2, '0') + "." + Cricket.Resources.Strings.Strings.Pad((int)Parent.calendarMonth, 2, '0') + "." + Cricket.Resources.Strings.Strings.Pad((int)(Parent.calendarYear % 100), 2, '0');

                UIHeaderManager.Instance.ShowHeader(title, true, "Menu", true, () => { ShowMenu(); }, "Next", true, () => { ShowNext(); }, AnimatingOut);
            }

            OpenGL.Color3(1.0f, 1.0f, 0.0f);

            // CheckDone runs for the shown pool on every drawn frame, before the done flag is read
            // below.
            Parent.CheckDone(name);

            var font = Theme.DefaultFont;

            if (!Parent.isTournamentDone) {
                OpenGL.SetColour(Color.Yellow);
                // Domestic leagues with a single pool show their stage name centred at y 72 while
                // play continues.
                if (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0 && Parent.TournamentPools < 2) {
                    var size = font.Measure(Parent.DomesticStage);
                    UI.Theme.DefaultFont.Render((OpenGL.INNER_WIDTH / 2) - (size.Width / 2), 72, Parent.DomesticStage);
                }
            }

            OpenGL.SetColour(Color.White);

            // The stored pool no longer names a pool in TeamList, for example after the stage
            // changed, so the first pool is shown instead.
            if (!Parent.TeamList.ContainsKey(name)) {
                pool = Parent.FindFirstPool();
                name = Parent.GetPoolName(pool);
            }

            // Finished competitions show the trophy. The camera height eases in by the watcher,
            // and spinning starts only after the ease ends. Lighting and colour material are
            // switched on just for the trophy and off again, so the 2D drawing after it is not
            // lit.
            if (Parent.IsTournamentDone) {
                LoadTrophyModel();
                watcher.Update(ms);

                if (watcher.Done) {
                    this.rotation += .01f * ms;
                }

                OpenGL.Init3D(60, 1f, 10000f);
                Parent.LookAt(0, watcher.Watch, 0, 0, 0, 0, 0, 0, 1);
                OpenTK.Graphics.ES11.GL.Light(All.Light0, All.Ambient, TimeManager.Ambient.array);
                OpenTK.Graphics.ES11.GL.Light(All.Light0, All.Position, new float[] { 50, 50, -50, 1.0f });
                OpenTK.Graphics.ES11.GL.Light(All.Light0, All.Diffuse, new float[] { 0.5f, 0.5f, 0.1f, 1.0f });
                OpenTK.Graphics.ES11.GL.ShadeModel(All.Smooth);
                OpenTK.Graphics.ES11.GL.Enable(All.ColorMaterial);
                OpenTK.Graphics.ES11.GL.Enable(All.Lighting);
                OpenTK.Graphics.ES11.GL.Enable(All.Light0);

                trophy.Render3D(Parent, new Cricket.Utility.Maths.Vector3D(0f, 0f, this.rotation), Cricket.Utility.Maths.Vector3D.Zero, "base", 0f, false, false, false, true, false);
                OpenTK.Graphics.ES11.GL.Disable(All.ColorMaterial);
                OpenTK.Graphics.ES11.GL.Disable(All.Lighting);
                OpenTK.Graphics.ES11.GL.Disable(All.Light0);

                OpenGL.Stop3D();

                //Draw Award Board
                var names = Parent.GetTopTeams(name);

                // MVP score per player: runs, plus 20 per wicket, plus catches, plus 2 per
                // run-out, plus stumpings. 300 runs, 5 wickets and 3 catches score 403. A player
                // listed in several teams is counted once.
                var dic = new Dictionary<string, int>();

                foreach (var g in Parent.TeamList.Keys) {
                    foreach (var team in Parent.TeamList[g].Keys) {

                        for (int i = 0; i < TeamManager.Instance.TeamList[team].Players.Count; ++i) {
                            var nameP = TeamManager.Instance.TeamList[team].Players[i];
                            if (!dic.ContainsKey(nameP)) {
                                dic.Add(nameP, 0);
                                var pd = PlayerDescriptionManager.Instance.List[nameP];
                                dic[nameP] += pd.Runs;
                                dic[nameP] += pd.Wickets * 20;
                                dic[nameP] += pd.Catches;
                                dic[nameP] += pd.Runouts * 2;
                                dic[nameP] += pd.Stumpings;
                            }
                        }
                    }
                }

                var max = -1;
                var mvp = "";
                // A strictly greater score is needed to take over, so on a tie the player met
                // first in the dictionary keeps the award.
                foreach (var p in dic.Keys) {
                    if (dic[p] > max) {
                        max = dic[p];
                        mvp = p;
                    }
                }

                // The winner is the first name from GetTopTeams, and the noun is league,
                // tournament or series to match the competition type.
                var title = names[0] + " has won the " + ((Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0) ? "league" : (Parent.IsTournament ? "tournament" : "series")) + "!";
                var subTitle = "MVP: " + mvp;

                var size1 = Cricket.Main.UI.Theme.HeaderFont.Measure(title);
                var size2 = Cricket.Main.UI.Theme.HeaderFont.Measure(subTitle);

                OpenGL.SetColour(Color.White);
                // Title and MVP line are centred horizontally and stacked around the screen's
                // vertical middle.
                Cricket.Main.UI.Theme.HeaderFont.Render(OpenGL.INNER_WIDTH / 2 - size1.Width / 2, OpenGL.INNER_HEIGHT / 2 + size1.Height / 2 - size2.Height / 2, title);
                Cricket.Main.UI.Theme.HeaderFont.Render(OpenGL.INNER_WIDTH / 2 - size2.Width / 2, OpenGL.INNER_HEIGHT / 2 + size1.Height / 2 + size2.Height / 2, subTitle);
            }

            // The menu, back button and cursor are drawn last so they sit above the header and the
            // trophy display.
            RenderBase(ms);
            RenderBack(ms);
            RenderCursor();

            ProcessFadeIn();


        }
    }
}
