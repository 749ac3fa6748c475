/*
 * Picks the next batter for the batting team, either automatically or through a touch and
 * arrow-key list, then moves play on to the bowler or delivery state. ProcessInput runs every
 * frame. If both Batter1 and Batter2 of the current innings are already set, it moves on at once.
 * Otherwise, once loading ends, it builds the menu on the first frame, then either calls ChooseAI
 * for empty crease slots when simulating or waits for the user, where a second tap on the same row
 * calls Next. ChooseAI and Next both write the chosen name into the batting order, a crease slot,
 * Batter1 or Batter2 and the current partnership, and may push a GameStateNewBatsman animation
 * that a modal callback drives until it is done. ProcessVisual draws the list and header only
 * while this state is on top and the user is choosing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utility;
using Cricket.Main.UI;
using Resources.Sprites;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;
using System.Drawing;
using Cricket.Main.GameObject;
using Android.Widget;

namespace Cricket.Main {
    /// <summary>
    /// One instance serves one batter choice; the stage field lets Next run a second confirm step,
    /// for leaving a player out, on the same instance.
    /// </summary>
    [Serializable()]
    public class GameStateChooseBatsman : GameStateMenu {

        //INSTANCE FIELDS
        private String player;
        /// <summary>
        /// Reset to zero and rebuilt on each ChooseAI call from the slog-over window, the runs per
        /// wicket and the run rate.
        /// </summary>
        private float aggressiveness;
        protected MenuList list;

        /// <summary>
        /// Step counter for Next. It stays 0 for a plain pick and is raised when the chosen player
        /// sits past the eleventh place of a squad larger than eleven. At 1 the header asks which
        /// player to leave out, and at 2 that player is taken out of the squad.
        /// </summary>
        private int stage;
		/// <summary>
		/// Set by the constructor; when true, Next forces its retired flag to false, so in Hong
		/// Kong Sixes and Beach modes the pick goes through the slot-replacement branch rather than
		/// the standard one.
		/// </summary>
		private bool retire;

        /// <summary>
        /// Menu index held before the latest up or down arrow press.
        /// </summary>
        public int prevIndex = -1;
        /// <summary>
        /// key turns true after an arrow press and false once the mouse moves.
        /// </summary>
        public bool key, firstSend = true, stateSend = true;
        public DateTime lastCheck = DateTime.Now;
        /// <summary>
        /// Makes sure ProcessInput runs the AI bowler choice at most once for this instance.
        /// </summary>
        public bool choseBowler;
        /// <summary>
        /// firstRun makes ProcessInput build the menu on its first frame after loading. An _index
        /// of -1 means no row is highlighted, and the SDL input state is cleared and the mouse
        /// reset before any input is read here.
        /// </summary>
        public GameStateChooseBatsman(bool _retire) {
			firstRun = true;
			retire = _retire;
            _index = -1;

            if(GameInstance.VERBOSE) GameInstance.NOPLn("CHOOSE BATSMAN");
			
			SDL.Clear(false, 300);
            SDL.ResetMouse();
        }
        //MONO
        void Update() {
        }
        //MANAGEMENT
        public void CreateMenu() {
            // Rebuilds the whole option list from the batting squad. Player rows are added first
            // and then three column headers are inserted at the front, so player row i ends up at
            // _option[i + 3], which is the offset ProcessInput uses.
            _option = new List<MenuOption>();
            int longIndex = 0;

            // Row counter; it sets both each row's vertical position and its index.
            int defaultIndex = 0;
        	int numPerScreen = 10;
        	float height = (float) (OpenGL.INNER_HEIGHT - 60 - 55) / (float) numPerScreen - 10;

            // Copies the squad names into a local list, and the row loop walks that copy.
            List<String> players = new List<string>();

            foreach (String p in TeamManager.Instance.TeamList[Parent.BattingTeam].Players) {
                players.Add(p);
            }

            foreach (String p in players) {
                PlayerDescription playerDescription = PlayerDescriptionManager.Instance.List[p];

                // BATTING column value: OriginalTiming scaled by 1/100, so a timing of 85 shows as
                // 0.85.
                float strk = (float)playerDescription.OriginalTiming / 100f;
                String batHand = "Left";
                if (playerDescription.BattingHand == PlayerDescription.HandType.Right) batHand = "Right";

                // TEMPO column: a strike rate divided by the mode's reference rate and capped at
                // 1. An ODI strike rate of 90 gives 90/75 = 1.2, capped to 1, in Test mode, and
                // 90/110 ≈ 0.82 in the one-day modes. Every other mode uses the T20 rate over 150.
                float pow = 0f;
                if (Parent.Mode == GameInstance.GameMode.Test) {
                    pow = Math.Min(1f, PlayerDescriptionManager.Instance.GetDescription(p).DefaultStrikeRateODI / 75f);
                } else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Split) {
                    pow = Math.Min(1f, PlayerDescriptionManager.Instance.GetDescription(p).DefaultStrikeRateODI / 110f);
                } else {
                    pow = Math.Min(1f, PlayerDescriptionManager.Instance.GetDescription(p).DefaultStrikeRateT20 / 150f);
                }

                // Row rectangle spans x 60 to INNER_WIDTH-60, with its top at 90 +
                // i*(BUTTON_HEIGHT+5). For example, the third row (i=2) with a BUTTON_HEIGHT of 40
                // spans y 180 to 220. The three columns are each 100 wide.
                MenuListValueColumns mo = new MenuListValueColumns(60, 90 + (defaultIndex * (UICore.BUTTON_HEIGHT + 5)), OpenGL.INNER_WIDTH - 60, 90 + (defaultIndex * (UICore.BUTTON_HEIGHT + 5)) + UICore.BUTTON_HEIGHT,
                    p, defaultIndex, new String[] { "HAND", "BATTING", "TEMPO" },
                    new object[] { batHand, strk, pow },
                    new float[] { 100, 100, 100 });
                _option.Add(mo);

                // Re-marks the current pick because CreateMenu rebuilds every row after a tap, so
                // the highlight survives the rebuild.
                if (player == p) mo.Selected = true;
                // Greys out anyone already at the crease as Batter1 or Batter2, and anyone with a
                // dismissal recorded in this innings.
                if (Parent.InningStatistics[Parent.InningNumber].Batter1.CompareTo(p) == 0 || Parent.InningStatistics[Parent.InningNumber].Batter2.CompareTo(p) == 0 || (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(p) && Parent.InningStatistics[Parent.InningNumber].Batsman[p].HowOut.Length > 0)) mo.Disabled = true;

                defaultIndex++;
                longIndex++;
            }

            // Header width, matching the 100 given to each row column.
            int sinWidth = 100;

            // Every header position is read from the first player row. After one insert that row
            // is _option[1], and after two it is _option[2]. The column start goes in the argument
            // slot the rows use for the left edge, and the header spans y 60 to 85, above the
            // first row at 90. An empty squad would leave no row to read.
            int startY = ((MenuListValueColumns)_option[0]).ColumnStart;
            _option.Insert(0, new MenuOption(startY, 60, startY + sinWidth, 85, "HAND") { overrideColor = Color.DarkSlateGray });

            startY = ((MenuListValueColumns)_option[1]).GetColumnStart(1);
            _option.Insert(1, new MenuOption(startY, 60, startY + sinWidth, 85, "BATTING") { overrideColor = Color.DarkSlateGray });

            startY = ((MenuListValueColumns)_option[2]).GetColumnStart(2);
            _option.Insert(2, new MenuOption(startY, 60, startY + sinWidth, 85, "TEMPO") { overrideColor = Color.DarkSlateGray });
        }
        /// <summary>
        /// Chooses the incoming batter without user input and places them at the crease. It scores
        /// every eligible squad member, keeps the best, and may trim an oversized squad. It then
        /// either writes the pick into the standard crease flow, with a new-batsman animation, or
        /// into the Beach or Hong Kong Sixes slot logic, and it can end the innings instead.
        /// </summary>
        public void ChooseAI() {
            // Nothing to do when both batting positions for this innings are already named.
            if (Parent.InningStatistics[Parent.InningNumber].Batter1 != null && Parent.InningStatistics[Parent.InningNumber].Batter1.Length > 0 && Parent.InningStatistics[Parent.InningNumber].Batter2 != null && Parent.InningStatistics[Parent.InningNumber].Batter2.Length > 0) return;
            aggressiveness = 0;

            // First innings: aggressiveness comes from the slog-over window, the wickets and the
            // run rate. The second innings reuses the first two terms and swaps the last one for a
            // required-rate term.
            if (Parent.InningNumber == 0) {
                bool slogOver = false;
                float perc = -1;

                // Looks for the first slog window [start, end] that holds the current over count,
                // and perc is how far through it play is. With a window of [40, 50] at over 45,
                // perc is 0.5, adding 20*(1.5) = 30. Outside every window the score adds a flat
                // 10.
                for (int s = 0; s < Parent.SlogOver.Count; s++) {
                    if (Parent.InningStatistics[Parent.InningNumber].Over.Count >= Parent.SlogOver[s][0] && Parent.InningStatistics[Parent.InningNumber].Over.Count <= Parent.SlogOver[s][1]) {
                        perc = (float) (Parent.InningStatistics[Parent.InningNumber].Over.Count - Parent.SlogOver[s][0]) / (float) ((Parent.SlogOver[s][1]) - (Parent.SlogOver[s][0]));
                        slogOver = true;
                        break;
                    }
                }

                if (slogOver) {
                    aggressiveness += 20f * (1f + perc);
                } else {
                    aggressiveness += 10f;
                }

                // Uses integer runs per wicket. At 150 for 5 the average is 30, Math.Min(0, -10)
                // is -10 and halved gives -5, so aggressiveness rises by 5. An average of 20 or
                // less adds nothing. With no wickets down the score adds 5.
                if (Parent.InningStatistics[Parent.InningNumber].Wickets > 0) {
                    aggressiveness -= Math.Min(0, 20 - (Parent.InningStatistics[Parent.InningNumber].Runs / Parent.InningStatistics[Parent.InningNumber].Wickets)) / 2;
                } else {
                    aggressiveness += 5f;
                }

                // A run rate above 5 costs 2 per run over, so a rate of 6 gives -2. Otherwise (4 -
                // rate)*4 applies, so a rate of 3 gives +4 and a rate of 4.5 gives -2.
                if (Parent.InningStatistics[Parent.InningNumber].RunRate > 5f) {
                    aggressiveness -= (Parent.InningStatistics[Parent.InningNumber].RunRate - 5f) * 2f;
                } else {
                    aggressiveness += (4f - Parent.InningStatistics[Parent.InningNumber].RunRate) * 4f;
                }
            } else {
                // Second innings: the slog-window and wicket terms repeat the first-innings rules
                // exactly.
                bool slogOver = false;
                float perc = -1;

                for (int s = 0; s < Parent.SlogOver.Count; s++) {
                    if (Parent.InningStatistics[Parent.InningNumber].Over.Count >= Parent.SlogOver[s][0] && Parent.InningStatistics[Parent.InningNumber].Over.Count <= Parent.SlogOver[s][1]) {
                        perc = (float) (Parent.InningStatistics[Parent.InningNumber].Over.Count - Parent.SlogOver[s][0]) / (float) ((Parent.SlogOver[s][1]) - (Parent.SlogOver[s][0]));
                        slogOver = true;
                        break;
                    }
                }

                if (slogOver) {
                    aggressiveness += 20f * (1f + perc);
                } else {
                    aggressiveness += 10f;
                }

                if (Parent.InningStatistics[Parent.InningNumber].Wickets > 0) {
                    aggressiveness -= Math.Min(0, 20 - (Parent.InningStatistics[Parent.InningNumber].Runs / Parent.InningStatistics[Parent.InningNumber].Wickets)) / 2;
                } else {
                    aggressiveness += 5f;
                }

                // The target is the first innings total, with balls bowled and maximum balls taken
                // as overs times 6. When the required rate is above 5, (RunRate - 5)*4 is
                // subtracted, so a current rate of 6 takes off 4.
                float reqRunRate = InningStatistics.RequiredRunRate(Parent.InningStatistics[Parent.InningNumber].Runs, Parent.InningStatistics[0].Runs, (Parent.InningStatistics[Parent.InningNumber].Over.Count * 6), Parent.MaximumOvers * 6);
                if (reqRunRate > 5f) {
                    aggressiveness -= (Parent.InningStatistics[Parent.InningNumber].RunRate - 5f) * 4f;
                }
            }

            if(GameInstance.VERBOSE) GameInstance.NOPLn("OUTSIDE");
                
            // Cleared so that player stays empty when no candidate passes the filters below.
            player = "";

            // The current Batter1, or Batter2 when Batter1 is empty, is excluded from the
            // candidates below.
            String outBattingOrder = Parent.InningStatistics[Parent.InningNumber].Batter1;
            if (outBattingOrder.Length == 0) outBattingOrder = Parent.InningStatistics[Parent.InningNumber].Batter2;

            float quality = Single.MinValue;
            int index = -1;
            Team bat = TeamManager.Instance.TeamList[Parent.BattingTeam];

            if(GameInstance.VERBOSE) GameInstance.NOPLn("CHECKING ORDER");

            // Counts the squad members whose Skill is above 50; this count can open up picks
            // beyond the eleventh place.
            int ratingsAbove = 0;
            for (int a = 0; a < bat.Players.Count; a++) {
                if (PlayerDescriptionManager.Instance.List[bat.Players[a]].Skill > 50) ratingsAbove++;
            }

            int runs = Parent.InningStatistics[Parent.InningNumber].Runs;
            int wickets = Parent.InningStatistics[Parent.InningNumber].Wickets;

            // Runs per wicket, with Math.Max keeping the divisor at least 1, so with no wickets it
            // equals the runs. hasOdds holds for a side averaging under 30 with more than 3
            // wickets down, for example 100 runs for 4 wickets gives 25.
            int ratio = runs / Math.Max(wickets, 1);
            bool hasOdds = (ratio < 30 && wickets > 3);


            for (int a = 0; a < bat.Players.Count; a++) {
                if(GameInstance.VERBOSE) GameInstance.NOPLn(a + " / " + bat.Players.Count);
                // A candidate needs an entry in this innings' Batsman table with no dismissal
                // recorded. In Beach mode at over 6 this test is waived for everyone.
                bool canBatNow = (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(bat.Players[a]) && (Parent.InningStatistics[Parent.InningNumber].Batsman[bat.Players[a]].HowOut == null || Parent.InningStatistics[Parent.InningNumber].Batsman[bat.Players[a]].HowOut.Length == 0));
                if (Parent.Mode == GameInstance.GameMode.Beach && Parent.InningStatistics[Parent.InningNumber].Over.Count == 6) canBatNow = true;

                if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(bat.Players[a]) && canBatNow && (bat.Players[a].CompareTo(outBattingOrder) != 0)) {
                    // Base score of Power/500 + Timing/100 + PitchSpeed/1.5. For example, 250, 80
                    // and 0.3 give 0.5 + 0.8 + 0.2 = 1.5.
                    float score = PlayerDescriptionManager.Instance.List[bat.Players[a]].Power / 500f + PlayerDescriptionManager.Instance.List[bat.Players[a]].Timing / 100f + PlayerDescriptionManager.Instance.List[bat.Players[a]].PitchSpeed / 1.5f;

                    // When the player's preferred position is already below the number of batters
                    // in the order, the score is kept whole. Otherwise it is scaled by (1 -
                    // gap/11)². A preference of 7 with 3 batters in the order gives gap 4, so the
                    // factor is (7/11)² ≈ 0.40. A player with no preference has the score halved.
                    if (PlayerDescriptionManager.Instance.List[bat.Players[a]].PreferredBattingPosition > -1) {
                        float distFromPref = 1f;
                        if (PlayerDescriptionManager.Instance.List[bat.Players[a]].PreferredBattingPosition < Parent.InningStatistics[Parent.InningNumber].BattingOrder.Count) {
                            distFromPref = 0f;
                        } else {
                            distFromPref = (float)Math.Abs(PlayerDescriptionManager.Instance.List[bat.Players[a]].PreferredBattingPosition - Parent.InningStatistics[Parent.InningNumber].BattingOrder.Count) / 11f;
                        }

                        score *= (1f - distFromPref) * (1f - distFromPref);
                    } else {
                        score *= 0.5f;
                    }

                    // Strictly greater, so on a tie the earlier squad member stays chosen. Outside
                    // Beach mode the player must not already be in the batting order. Squad places
                    // 11 and beyond qualify only when more than 5 players rate above 50 and
                    // hasOdds holds.
                    if (score > quality) {
                        if (!Parent.InningStatistics[Parent.InningNumber].BattingOrder.Contains(bat.Players[a]) || Parent.Mode == GameInstance.GameMode.Beach) {
                            if (a < 11 || (ratingsAbove > 5 && hasOdds)) {
                                quality = score;
                                player = bat.Players[a];
                                index = a;
                            }
                        }
                    }
                }
            }

            // With manual selection on, the name becomes the first of the first Parent.Expected
            // squad members not yet in the order, and index keeps the scored value. When every one
            // of them is already in the order, the scored pick stands.
            if (OptionsManager.Instance.ManualSelect) {
                for (int a = 0; a < Parent.Expected; a++) {
                    if (!Parent.InningStatistics[Parent.InningNumber].BattingOrder.Contains(bat.Players[a])) {
                        player = bat.Players[a];
                        break;
                    }
                }
            }

            // Chooses which crease slot to test: slot 0 after LastFacing 1, otherwise slot 1. An
            // unknown or empty name in slot 0, and failing that in slot 1, takes priority and also
            // resets LastFacing to 1 or 2.
            int index2 = Parent.InningStatistics[Parent.InningNumber].LastFacing == 1 ? 0 : 1;

            if (!PlayerDescriptionManager.Instance.List.ContainsKey(Parent.Batsman[0].Name) || Parent.Batsman[0].Name.Length == 0) {
                index2 = 0;
                Parent.InningStatistics[Parent.InningNumber].LastFacing = 1;
            } else if (!PlayerDescriptionManager.Instance.List.ContainsKey(Parent.Batsman[1].Name) || Parent.Batsman[1].Name.Length == 0) {
                index2 = 1;
                Parent.InningStatistics[Parent.InningNumber].LastFacing = 2;
            }

            // In standard modes, a tested slot whose batter is still not out means no vacancy, so
            // this state removes itself and nothing is assigned.
            if (Parent.Mode != GameInstance.GameMode.Beach && Parent.Mode != GameInstance.GameMode.HongKongSixes && Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.Batsman[index2].Name)) {
                if (Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[index2].Name].HowOut == null || Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[index2].Name].HowOut.Length == 0) {
                    if(GameInstance.VERBOSE) GameInstance.NOPLn("FALSE ALARM");
                    Parent.RemoveState();
                    return;
                }
            }



            // When the pick sits past the eleventh place of a larger squad, the not-yet-batted
            // player with the lowest Skill of at least 50 is dropped from the squad. If no one
            // qualifies, the squad is unchanged.
            if (bat.Players.Count > 11 && index > 10) {
                int removeIndex = -1;
                int minSkill = int.MaxValue;

                for (int a = 0; a < bat.Players.Count; a++) {
                    if (!Parent.InningStatistics[Parent.InningNumber].BattingOrder.Contains(bat.Players[a]) && PlayerDescriptionManager.Instance.List[bat.Players[a]].Skill >= 50 && PlayerDescriptionManager.Instance.List[bat.Players[a]].Skill < minSkill) {
                        minSkill = (int)PlayerDescriptionManager.Instance.List[bat.Players[a]].Skill;
                        removeIndex = a;
                    }
                }

                if (removeIndex > -1) {
                    GameInstance.NOPLn("REMOVED: " + bat.Players[removeIndex]);
                    bat.Players.Remove(bat.Players[removeIndex]);
                }
            }

            // A name without a player description, including the case where no candidate was
            // found, ends the selection with an innings-break match state.
            if (!PlayerDescriptionManager.Instance.List.ContainsKey(player)) {
                GameState gs = new GameStateMatchState("INNINGS BREAK", true, false);
                Parent.AddState(gs, false);
                return;
            }

            // In Test mode the nightwatchman choice replaces the scored pick, and it does so after
            // the description check above.
            if (Parent.Mode == GameInstance.GameMode.Test) {
                if (Parent.ShouldChooseNightwatchman()) {
                    player = Parent.ChooseNightwatchman();
                }
            }

            // Innings 0 and 1 also zero the player's frontFoot and backFoot counters.
            Parent.InningStatistics[Parent.InningNumber].BattingOrder.Add(player);

            if (Parent.InningNumber == 0 || Parent.InningNumber == 1) {
                PlayerDescriptionManager.Instance.List[player].frontFoot = 0;
                PlayerDescriptionManager.Instance.List[player].backFoot = 0;
            }


            // Standard modes place the batter by LastFacing, with 1 giving slot 0 and anything
            // else giving slot 1. Stamina starts at 10 and the innings arcs are copied for the
            // player.
            if (Parent.Mode != GameInstance.GameMode.Beach && Parent.Mode != GameInstance.GameMode.HongKongSixes) {
                int battingIndex = -1;

                if (Parent.InningStatistics[Parent.InningNumber].LastFacing == 1) {
                    battingIndex = 0;
                    Parent.Batsman[0].Name = player;
                    Parent.Batsman[0].Stamina = 10;
                    Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                } else {
                    battingIndex = 1;
                    Parent.Batsman[1].Name = player;
                    Parent.Batsman[1].Stamina = 10;
                    Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                }

                // Batter1 is filled first and Batter2 takes any later pick.
                if (Parent.InningStatistics[Parent.InningNumber].Batter1.Length == 0) {
                    Parent.InningStatistics[Parent.InningNumber].Batter1 = player;
                } else {
                    Parent.InningStatistics[Parent.InningNumber].Batter2 = player;
                }


                // The first empty name in the current partnership, if there is a partnership, gets
                // the player.
                if (Parent.InningStatistics[Parent.InningNumber].CurrentPartnership != null) {
                    if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1)) {
                        Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1 = player;
                    } else if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2)) {
                        Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2 = player;
                    }
                }

                // The walk-out animation plays only outside quick simulation, when the game is not
                // a career or live action is on, and when a wicket has fallen or both crease names
                // are set. The scene objects are reset first.
                if (!String.IsNullOrEmpty(player) && !Parent.QuickSim && (Parent.IsCareer == false || Parent.liveAction) &&
                    (Parent.InningStatistics[Parent.InningNumber].Wickets > 0 || (!String.IsNullOrEmpty(Parent.Batsman[0].Name) && !String.IsNullOrEmpty(Parent.Batsman[1].Name)))) {
                    //SWITCH BATTING
                    Parent.ResetStumps();
                    Parent.ResetFielder(false);
                    Parent.ResetBowler();
                    Parent.ResetUmpires();

                    // Skipped when no bowler is named or the bowler is named "Player".
                    if (!String.IsNullOrEmpty(Parent.Bowler.Name) && Parent.Bowler.Name.CompareTo("Player") != 0) {
                        
                        
                        // Passes the batting slot after a wicket, or -2 before any wicket falls,
                        // along with LastFacing.
                        GameStateNewBatsman ns = new GameStateNewBatsman(Parent.InningStatistics[Parent.InningNumber].Wickets > 0 ? battingIndex : -2, Parent.InningStatistics[Parent.InningNumber].LastFacing);
                        ns.Parent = Parent;
                        Parent.State.Push(ns);

                        GameStateChooseDelivery.AutoSetField(Parent);


                        // modal1 is declared before the lambda so that the lambda can remove
                        // itself. Each frame it either pops the finished animation, if that
                        // animation is on top, or draws one more animation frame.
                        Action modal1 = null;
                        modal1 = Game.AddModal(() => {
                            if (ns.IsDone) {
                                Game.RemoveModal(modal1);
                                if (Parent.PeekIntoState == ns) Parent.State.Pop();
                            } else {
                                OpenGL.Init2D();
                                if (!Parent.quickSim) OpenGL.Clear();

                                // Any exception from the animation or rain update is caught, so
                                // the modal keeps drawing frames.
                                try {
                                    ns.Update(1, 1);
                                    Parent.UpdateRain(ratio);
                                } catch (Exception ex) { }

                                // Screen output runs only when no child game or index is driving
                                // the parent.
                                if (Parent.Index == -1 && Parent.Child.Count == 0) OpenGL.Update();

                                SDL.Update();
                                OpenGL.Stop2D();
                            }

                        });
                    }
                }
            } else {
                //BEACH OR HONG KONG SIXES

                if (Parent.Mode == GameInstance.GameMode.Beach) {
                    // Beach mode works out which slot to overwrite. If slot 0's batter has an
                    // entry, a not-out batter there sends the pick to slot 1 and an out batter
                    // sends it to slot 0. Otherwise slot 1's batter decides the other way round,
                    // and with neither entry the pick goes to slot 0.
                    String outFirst = Parent.Batsman[0].Name;
                    String outSecond = Parent.Batsman[1].Name;

                    int switchOut = -1;

                    if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(outFirst)) {
                        switchOut = String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].Batsman[outFirst].HowOut) ? 1 : 0;
                    } else if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(outSecond)) {
                        switchOut = String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].Batsman[outSecond].HowOut) ? 0 : 1;
                    } else {
                        switchOut = 0;
                    }

                    if (switchOut == 0) {
                        // Clears the pick's dismissal because Beach mode lets a dismissed player
                        // bat again.
                        Parent.InningStatistics[Parent.InningNumber].Batsman[player].HowOut = "";

                        Parent.Batsman[0].Name = player;
                        Parent.Batsman[0].Stamina = 10;
                        Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                    } else {
                        Parent.InningStatistics[Parent.InningNumber].Batsman[player].HowOut = "";

                        Parent.Batsman[1].Name = player;
                        Parent.Batsman[1].Stamina = 10;
                        Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                    }


                    if (Parent.InningStatistics[Parent.InningNumber].Batter1.Length == 0) {
                        Parent.InningStatistics[Parent.InningNumber].Batter1 = player;
                    } else {
                        Parent.InningStatistics[Parent.InningNumber].Batter2 = player;
                    }

                    if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1)) {
                        Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1 = player;
                    } else if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2)) {
                        Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2 = player;
                    }
                } else {


                    // Hong Kong Sixes uses the same slot test as Beach mode but keeps the pick's
                    // dismissal record.
                    String outFirst = Parent.Batsman[0].Name;
                    String outSecond = Parent.Batsman[1].Name;

                    int switchOut = -1;

                    if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(outFirst)) {
                        switchOut = String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].Batsman[outFirst].HowOut) ? 1 : 0;
                    } else if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(outSecond)) {
                        switchOut = String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].Batsman[outSecond].HowOut) ? 0 : 1;
                    } else {
                        switchOut = 0;
                    }


                    // index stays -1 when scoring chose nobody. In that case the name is replaced
                    // by the first batter in the order whose dismissal is set and is not
                    // "retired".
                    if (index == -1) {
                        for (int a = 0; a < Parent.InningStatistics[Parent.InningNumber].BattingOrder.Count; a++) {
                            if (Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.InningStatistics[Parent.InningNumber].BattingOrder[a]].HowOut.Length > 0 && Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.InningStatistics[Parent.InningNumber].BattingOrder[a]].HowOut.CompareTo("retired") != 0) {
                                index = a;
                                player = Parent.InningStatistics[Parent.InningNumber].BattingOrder[a];
                                break;
                            }
                        }
                    }

                    if (switchOut == 0) {
                        Parent.Batsman[0].Name = player;
                        Parent.Batsman[0].Stamina = 10;
                        Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                    } else {
                        Parent.Batsman[1].Name = player;
                        Parent.Batsman[1].Stamina = 10;
                        Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                    }

                    if (Parent.InningStatistics[Parent.InningNumber].Batter1.Length == 0) {
                        Parent.InningStatistics[Parent.InningNumber].Batter1 = player;
                    } else {
                        Parent.InningStatistics[Parent.InningNumber].Batter2 = player;
                    }

                    // Both partnership names are rewritten so the partnership pairs the pick with
                    // the other current batter.
                    if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1)) {
                        Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1 = player;
                        Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2 = Parent.InningStatistics[Parent.InningNumber].Batter2;
                    } else if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2)) {
                        Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1 = Parent.InningStatistics[Parent.InningNumber].Batter1;
                        Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2 = player;
                    }

                }
            }

            //SWITCH BATTING
            if (Parent.Mode == GameInstance.GameMode.HongKongSixes && Parent.InningStatistics[Parent.InningNumber].Wickets == Parent.Wickets - 1) {
                // In Hong Kong Sixes with one wicket left, the strike goes to slot 0 if its batter
                // is not out and to slot 1 otherwise.
                if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[0].Name].HowOut)) {
                    Parent.InningStatistics[Parent.InningNumber].Facing = 0;
                } else {
                    Parent.InningStatistics[Parent.InningNumber].Facing = 1;
                }


            }
        }
        //INPUT
        public override void ProcessInput(float ms) {
            // With both positions named, play moves on. At an over boundary (0 or 6 valid balls,
            // or OverEnd) a bowler is chosen unless wickets have reached Expected-1. With Expected
            // 11, 9 wickets go to the bowler choice and 10 go straight to delivery.
            if (Parent.InningStatistics[Parent.InningNumber].Batter1 != null && Parent.InningStatistics[Parent.InningNumber].Batter1.Length > 0 && Parent.InningStatistics[Parent.InningNumber].Batter2 != null && Parent.InningStatistics[Parent.InningNumber].Batter2.Length > 0) {
                
                
                Parent.FixCurrentPartnership();

                if (Parent.InningStatistics[Parent.InningNumber].ValidBalls == 0 || Parent.InningStatistics[Parent.InningNumber].ValidBalls == 6 || Parent.InningStatistics[Parent.InningNumber].OverEnd) {
                    if (Parent.InningStatistics[Parent.InningNumber].Wickets < Parent.Expected - 1)
                        SwitchState(true, new GameStateChooseBowler());
                    else
                        SwitchState(true, new GameStateChooseDelivery());
                } else {
                    SwitchState(true, new GameStateChooseDelivery());
                }

                return;
            }

            // Nothing happens until the loader queue is empty.
            if (Game.Loader.Count == 0) {
                if (firstRun) {
                    firstRun = false;
                    CreateMenu();
                }

                // Simulates when quick sim is on, or when the CPU or an auto lineup bats, unless
                // the game is a career whose captain bats without simulating from the start.
                bool sim = Parent.QuickSim;
                if (TeamManager.Instance.IsManagedBatting(Parent) && Parent.InningStatistics[Parent.InningNumber].AutoBattingLineup || (Parent.QuickSim || (TeamManager.Instance.IsCPUBatting(Parent) && !TeamManager.Instance.IsManagedBatting(Parent)))) {
                    sim = Parent.IsCareer == false || Parent.ShouldCaptainBat == false || Parent.SimulateFromStart;
                }

                // A running child game or parent index always forces simulation.
                if (Parent.Child.Count > 0 || Parent.Index > -1) sim = true;

                // When the CPU bowls and no real bowler is named, a temporary bowler state runs
                // its AI once at an over boundary without becoming the active state.
                if (TeamManager.Instance.IsCPUBowling(Parent) || Parent.QuickSim) {
                    if (Parent.Bowler == null || String.IsNullOrEmpty(Parent.Bowler.Name) || Parent.Bowler.Name.CompareTo("Player") == 0) {
                        if (Parent.InningStatistics[Parent.InningNumber].ValidBalls == 0 || Parent.InningStatistics[Parent.InningNumber].ValidBalls == 6 || Parent.InningStatistics[Parent.InningNumber].OverEnd) {

                            if (Parent.InningStatistics[Parent.InningNumber].Wickets < Parent.Expected - 1 && !choseBowler) {
                                choseBowler = true;
                                GameStateChooseBowler gscb = new GameStateChooseBowler();
                                gscb.Parent = Parent;
                                gscb.ChooseAI();
                            }
                        }
                    }
                }

                // Calls ChooseAI once for every empty crease name, and ChooseAI finds the slot on
                // its own. Play then moves on under the same over-boundary rule as above.
                if (sim == true) {
                    for (int a = 0; a < 2; a++) {
                        if (Parent.Batsman[a].Name.Length == 0) {
                            ChooseAI();
                        }
                    }

                    Parent.FixCurrentPartnership();

                    if (Parent.InningStatistics[Parent.InningNumber].ValidBalls == 0 || Parent.InningStatistics[Parent.InningNumber].ValidBalls == 6 || Parent.InningStatistics[Parent.InningNumber].OverEnd) {
                        if (Parent.InningStatistics[Parent.InningNumber].Wickets < Parent.Expected - 1)
                            SwitchState(true, new GameStateChooseBowler());
                        else
                            SwitchState(true, new GameStateChooseDelivery());
                    } else {
                        SwitchState(true, new GameStateChooseDelivery());
                    }
                } else {
                    // Arrow presses move the highlight one row and clamp it to the range 0 to
                    // squad size minus 1.
                    UpdateOptionIndex();
                    UpdateOptionIndexByKey();

                    Team wb = TeamManager.Instance.TeamList[Parent.BattingTeam];

                    if (SDL.Key(SDL.SDLK_DOWN) && !SDL.OldKey(SDL.SDLK_DOWN)) {
                        prevIndex = _index;
                        _index++;

                        if (_index > wb.Players.Count - 1) _index = wb.Players.Count - 1;
                        key = true;
                    }

                    if (SDL.Key(SDL.SDLK_UP) && !SDL.OldKey(SDL.SDLK_UP)) {
                        prevIndex = _index;
                        _index--;

                        if (_index < 0) _index = 0;
                        key = true;
                    }

                    if (SDL.MouseMoved) key = false;

                    // A tap on a highlighted row reads _option[_index + 3] to skip the three
                    // headers. Tapping the already chosen player confirms through Next, and any
                    // other row becomes the new pick with the menu rebuilt.
                    if (SDL.LeftButton && _index > -1) {
                        //TOUCHES OPTION
                        if (player == _option[_index + 3].Text) {
                            //NEXT

                            Next();

                            CreateMenu();
                        } else {
                            player = _option[_index + 3].Text;
                            _index = -1;

                            SDL.Clear(true, 300);
                            CreateMenu();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Confirms the current pick. A plain pick, or stage 1 of a pick past the eleventh place,
        /// adds the player to the order and places them at the crease, possibly through the
        /// walk-out animation. At stage 2 the chosen player is removed from the squad instead. The
        /// tail then reopens selection while a crease slot is empty, or moves on to the bowler or
        /// delivery state.
        /// </summary>
        public void Next() {
            _index = -1;

            SDL.Clear(false, 300);
            SDL.ResetMouse();

            // Example: in a 12-player squad, picking index 11 sets stage to 1 and the player bats.
            // The header then asks for a player to leave out, and the next confirmation reaches
            // stage 2.
            bool change = stage > 0 || (TeamManager.Instance.TeamList[Parent.BattingTeam].Players.IndexOf(player) > 10 && TeamManager.Instance.TeamList[Parent.BattingTeam].Players.Count > 11);
            if (change) stage++;

            if (!change || stage == 1) {
                Parent.InningStatistics[Parent.InningNumber].BattingOrder.Add(player);

                if (Parent.InningNumber == 0 || Parent.InningNumber == 1) {
                    PlayerDescriptionManager.Instance.List[player].frontFoot = 0;
                    PlayerDescriptionManager.Instance.List[player].backFoot = 0;
                }

                // True when at least one wicket has fallen and either crease batter has an entry
                // with no dismissal recorded.
                bool retired = Parent.InningStatistics[Parent.InningNumber].Wickets > 0 && ((Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.Batsman[0].Name) && String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[0].Name].HowOut) && Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[0].Name].HowOut.CompareTo("retired") != 0) ||
                    (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.Batsman[1].Name) && String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[1].Name].HowOut) && Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[1].Name].HowOut.CompareTo("retired") != 0));
                if (retire) retired = false;

                //SWITCH BATTING
                if ((Parent.Mode != GameInstance.GameMode.HongKongSixes && Parent.Mode != GameInstance.GameMode.Beach) || retired) {
                    int battingIndex = -1;

                    if (String.IsNullOrEmpty(Parent.Batsman[0].Name)) {
                        battingIndex = 0;
                        Parent.Batsman[0].Name = player;
                        Parent.Batsman[0].Stamina = 10;
                        Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                    } else if (String.IsNullOrEmpty(Parent.Batsman[1].Name)) {
                        battingIndex = 1;
                        Parent.Batsman[1].Name = player;
                        Parent.Batsman[1].Stamina = 10;
                        Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                    } else {

                        if (Parent.InningStatistics[Parent.InningNumber].LastFacing == 1) {
                            battingIndex = 0;
                            Parent.Batsman[0].Name = player;
                            Parent.Batsman[0].Stamina = 10;
                            Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                        } else {
                            battingIndex = 1;
                            Parent.Batsman[1].Name = player;
                            Parent.Batsman[1].Stamina = 10;
                            Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                        }

                    }

                    if (Parent.InningStatistics[Parent.InningNumber].Batter1.Length == 0) {
                        Parent.InningStatistics[Parent.InningNumber].Batter1 = player;
                    } else {
                        Parent.InningStatistics[Parent.InningNumber].Batter2 = player;
                    }

                    // The first empty partnership name gets the player.
                    if (Parent.InningStatistics[Parent.InningNumber].CurrentPartnership != null) {
                        if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1)) {
                            Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1 = player;
                        } else if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2)) {
                            Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2 = player;
                        }
                    }

                    if (!String.IsNullOrEmpty(player) && !Parent.QuickSim && (Parent.IsCareer == false || Parent.liveAction) &&
                        (Parent.InningStatistics[Parent.InningNumber].Wickets > 0 || (!String.IsNullOrEmpty(Parent.Batsman[0].Name) && !String.IsNullOrEmpty(Parent.Batsman[1].Name)))) {
                        //SWITCH BATTING
                        Parent.ResetStumps();
                        Parent.ResetFielder(false);
                        Parent.ResetBowler();
                        Parent.ResetUmpires();


                        

                        // Passes -2 before any wicket falls and the filled slot afterwards.
                        GameStateNewBatsman ns = new GameStateNewBatsman(Parent.InningStatistics[Parent.InningNumber].Wickets == 0 ? -2 : battingIndex, 0);
                        ns.Parent = Parent;
                        Parent.State.Push(ns);

                        GameStateChooseDelivery.AutoSetField(Parent);
                        // Stops ProcessVisual from drawing the menu underneath the animation.
                        fadedOut = true;

                        Action modal1 = null;
                        // When the animation ends, play goes to the bowler choice at an over
                        // boundary, with no wickets check here. Otherwise the Hong Kong Sixes
                        // last-wicket strike is set before delivery.
                        modal1 = Game.AddModal(() => {
                            if (ns.IsDone) {
                                Game.RemoveModal(modal1);
                                if (Parent.PeekIntoState == ns) Parent.State.Pop();
                                if (Parent.InningStatistics[Parent.InningNumber].ValidBalls == 0 || Parent.InningStatistics[Parent.InningNumber].ValidBalls == 6 || Parent.InningStatistics[Parent.InningNumber].OverEnd) SwitchState(true, new GameStateChooseBowler());
                                else {
                                    if (Parent.Mode == GameInstance.GameMode.HongKongSixes && Parent.InningStatistics[Parent.InningNumber].Wickets == Parent.Wickets - 1) {
                                        if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[0].Name].HowOut)) {
                                            Parent.InningStatistics[Parent.InningNumber].Facing = 0;
                                        } else {
                                            Parent.InningStatistics[Parent.InningNumber].Facing = 1;
                                        }
                                    }

                                    SwitchState(true, new GameStateChooseDelivery());
                                }
                            } else {
                                OpenGL.Init2D();
                                if (!Parent.quickSim) OpenGL.Clear();


                                ns.Update(1, 1);
                                if (Parent.Index == -1 && Parent.Child.Count == 0) OpenGL.Update();

                                SDL.Update();
                                OpenGL.Stop2D();
                            }

                        });
                        // Raises stage past 1 and returns, skipping the tail because the modal
                        // callback performs the state switch.
                        stage++;
                        return;
                    }
                } else {

                    // The pick goes into slot 0 when its name has no entry or is marked "retired",
                    // and into slot 1 otherwise.
                    if (!Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.Batsman[0].Name) || Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[0].Name].HowOut.CompareTo("retired") == 0) {
                        Parent.Batsman[0].Name = player;
                        Parent.Batsman[0].Stamina = 10;
                        Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                    } else {
                        Parent.Batsman[1].Name = player;
                        Parent.Batsman[1].Stamina = 10;
                        Parent.InningStatistics[Parent.InningNumber].CopyArcs(player);
                    }

                    if (Parent.InningStatistics[Parent.InningNumber].Batter1.Length == 0) {
                        Parent.InningStatistics[Parent.InningNumber].Batter1 = player;
                    } else {
                        Parent.InningStatistics[Parent.InningNumber].Batter2 = player;
                    }

                    if (Parent.InningStatistics[Parent.InningNumber].CurrentPartnership != null) {
                        if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1)) {
                            Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter1 = player;
                        } else if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2)) {
                            Parent.InningStatistics[Parent.InningNumber].CurrentPartnership.Batter2 = player;
                        }
                    }
                }

            } else {
                // Stage 2: the confirmed player is removed from the squad, which frees the extra
                // place.
                TeamManager.Instance.TeamList[Parent.BattingTeam].Players.Remove(player);
                GameInstance.NOPLn("REMOVED: " + player);
            }

            // Runs after a plain pick or the leave-out step. If a crease slot is still empty, a
            // new choose-batsman state opens for it while no modal is active; otherwise
            // UICore.Modal is cleared.
            if (!change || stage > 1) {
                //SWITCH BATTING
                if (String.IsNullOrEmpty(Parent.Batsman[0].Name) || String.IsNullOrEmpty(Parent.Batsman[1].Name)) {

                    if (Game.Modal.Count == 0)
                        SwitchState(true, new GameStateChooseBatsman(false));
                    else
                        UICore.Modal = false;
                } else {

                    if (Game.Modal.Count == 0) {
                        // With no modal active, the screen fades out before switching, using the
                        // over-boundary and Hong Kong Sixes rules from the animation callback.
                        ModalRenderFadeOut(() => {
                            if (Parent.InningStatistics[Parent.InningNumber].ValidBalls == 0 || Parent.InningStatistics[Parent.InningNumber].ValidBalls == 6 || Parent.InningStatistics[Parent.InningNumber].OverEnd) SwitchState(true, new GameStateChooseBowler());
                            else {
                                if (Parent.Mode == GameInstance.GameMode.HongKongSixes && Parent.InningStatistics[Parent.InningNumber].Wickets == Parent.Wickets - 1) {
                                    if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[0].Name].HowOut)) {
                                        Parent.InningStatistics[Parent.InningNumber].Facing = 0;
                                    } else {
                                        Parent.InningStatistics[Parent.InningNumber].Facing = 1;
                                    }
                                }

                                SwitchState(true, new GameStateChooseDelivery());
                            }
                        }, null);

                    } else {
                        // With a modal active, UICore.Modal is cleared and the switch happens at
                        // once.
                        UICore.Modal = false;


                        if (Parent.InningStatistics[Parent.InningNumber].ValidBalls == 0 || Parent.InningStatistics[Parent.InningNumber].ValidBalls == 6 || Parent.InningStatistics[Parent.InningNumber].OverEnd) SwitchState(true, new GameStateChooseBowler());
                        else {
                            if (Parent.Mode == GameInstance.GameMode.HongKongSixes && Parent.InningStatistics[Parent.InningNumber].Wickets == Parent.Wickets - 1) {
                                if (String.IsNullOrEmpty(Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.Batsman[0].Name].HowOut)) {
                                    Parent.InningStatistics[Parent.InningNumber].Facing = 0;
                                } else {
                                    Parent.InningStatistics[Parent.InningNumber].Facing = 1;
                                }
                            }

                            SwitchState(true, new GameStateChooseDelivery());
                        }

                    }
                }
            }
        }
        //VISUAL
        public override void ProcessVisual(float ms, float ms2) {
            // When a child game, a parent index or quick sim is active, nothing is drawn and the
            // simulation view is hidden.
            if (Parent.Child.Count > 0 || Parent.Index != -1 || Parent.QuickSim) {

                Parent.simulation.Show(false);

                return;
            }

            // Rendering is skipped after the walk-out animation starts, or when the state is
            // invalid outside a modal.
            if (fadedOut || (!UICore.Modal && IsStateInvalid())) {
                Parent.SkipRender();
                return;
            }

            if (Parent.QuickSim) {

                Parent.simulation.Show(false);

                return;
            }

            // Outside a modal, the menu draws only while this type of state is on top of the
            // stack.
            if (!UICore.Modal && Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateChooseBatsman)) {
                return;
            }

            // Automated batting draws nothing unless it is a career with the captain batting.
            if (TeamManager.Instance.IsManagedBatting(Parent) && Parent.InningStatistics[Parent.InningNumber].AutoBattingLineup || (Parent.QuickSim || (TeamManager.Instance.IsCPUBatting(Parent) && !TeamManager.Instance.IsManagedBatting(Parent)))) {
                if (Parent.IsCareer == false || Parent.ShouldCaptainBat == false) return;
            }


            BackgroundManager.Instance.Draw(this);

            global::Resources.Fonts.Font font = Theme.DefaultFont;

            Team battingTeam = TeamManager.Instance.TeamList[Parent.BattingTeam];

            int ballWidth = (int)SpritesheetManager.Instance.GetSpriteSheet("ball").Sprites["ball"].Animations["base"].Frames[0].Width;
            int ballHeight = (int)SpritesheetManager.Instance.GetSpriteSheet("ball").Sprites["ball"].Animations["base"].Frames[0].Height;
            int textHeight = font.Measure("T").Height;



            // On stage 0 the OK button stays disabled until a player is set and calls Next when
            // pressed. Hong Kong Sixes with one wicket left titles it "SELECT RUNNER".
            if (stage == 0) {
                if (Parent.Mode == GameInstance.GameMode.HongKongSixes && Parent.InningStatistics[Parent.InningNumber].Wickets == Parent.Wickets - 1) {
                    UIHeaderManager.Instance.ShowHeader("SELECT RUNNER", true, null, false, null, "OK", player != null, () => {
                        Next();
                    }, GameState.AnimatingOut);
                } else {
                    UIHeaderManager.Instance.ShowHeader("SELECT NEW BATSMAN", true, null, false, null, "OK", player != null, () => {
                        Next();
                    }, GameState.AnimatingOut);
                }
            } else {
                // During the leave-out step there is no OK button, and the choice is confirmed by
                // tapping the same row twice.
                UIHeaderManager.Instance.ShowHeader("SELECT PLAYER TO LEAVE OUT", true, null, false, null);
            }

            // Draws the menu rows, then the cursor in white, then any pending fade-in.
            RenderBase(ms);

            OpenGL.SetColour(Color.White);
            RenderCursor();

            ProcessFadeIn();
        }
    }
}
