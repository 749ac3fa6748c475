/*
 * Holds GameInstance's game-mode, over-limit and state properties and its constructor. Setting
 * Mode gives the mode and this instance to every player description. It then applies that mode's
 * fielder count, powerplay values, over limits, slog-over ranges, field-restriction ranges and
 * ball colour. For limited-overs modes those match limits are rebuilt only while inningNumber is
 * 0, so later innings keep them. Several modes are stored as OneDay or Test after setup, so
 * reading Mode back can differ from what was set. The constructor creates empty collections,
 * shares its state stack with OptionsManager and picks default batting and bowling teams from
 * TeamManager.
 */
using System;

using System.Collections.Generic;
using System.Collections.Concurrent;
using Xamarin.Auth;
using Xamarin.Essentials;
using SkiaSharp;

namespace Cricket.Main
{
	using Main.GameObject;
	using global::Utility.Cache;
	using Utility.Maths;
	using global::Utility.Graphics;

	/// <summary>
	/// All the data that is required to run the game is collected in this class!
	/// </summary>
	public partial class GameInstance
	{
		/// <summary>
		/// A property to store current game mode
		/// </summary>
		/// <value>The game mode</value>
		public GameMode Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				// Each player description receives the value as passed in, before anything else
				// changes, so descriptions see Pro40, Split, Pro45 or a Tag mode even though the
				// field is later stored as OneDay or Test.
				foreach (string key in PlayerDescriptionManager.Instance.List.Keys)
				{
					PlayerDescriptionManager.Instance.List[key].Mode = value;
					PlayerDescriptionManager.Instance.List[key].Instance = this;
				}

				this.mode = value;

				// Any practice mode is cleared on every mode change, whichever mode is chosen.
				this.isPracticing = PracticeMode.None;

				// The innings number is saved so it can be clamped to 0 for the setup below and
				// restored at the end; with -1, for example, the first-innings defaults are built
				// and the field returns to -1 afterwards.
				int savedInning = this.inningNumber;

				if (this.inningNumber<0) this.inningNumber = 0;

                            // isSplit is cleared on every change and only the Split case sets it
                            // again.
                            isSplit = false;
                // Past the first innings, the current slog-over ranges are appended to that
                // innings' statistics before the switch runs. This needs inningStatistics and its
                // entry at inningNumber to exist already. Limited-overs cases leave SlogOver as it
                // is after the first innings, so the same ranges carry over.
                if (this.inningNumber > 0)
                {
                    for (int kk=0; kk < this.SlogOver.Count; kk++) {
                        this.inningStatistics[this.inningNumber].Slog.Add(this.SlogOver[kk]);                                        
                    }
                    
                }
                
                // Each case sets the same group of fields with its own values; modes without a
                // case here, such as the Tag modes handled after the switch, leave them unchanged.
                switch(this.mode)
				{
				case GameMode.T20:
					this.MaxFielders = 9;
					this.maxBattingPP  = 0;
					this.maxBowlingPP  = 0;
					this.ppDuration = 0; // match halfway

					// The array is only created when missing. The constructor already makes a
					// four-slot array whose slots are empty, so for an instance built there this
					// is skipped and the slot null check further down guards the Slog add.
					if (this.inningStatistics == null)
					{
						this.inningStatistics = new InningStatistics[2];
						for (int i = 0; i < 2; i++)
							this.inningStatistics[i] = new InningStatistics(this);
					}

					// Over limits, slog ranges and field restrictions are rebuilt only for the
					// first innings; InningNumber reads the same field the other cases test
					// directly.
					if (this.InningNumber == 0)
					{
						this.MaximumOvers = 20;
						this.oldMaximumOvers = this.MaximumOvers;
                            this.AbandonOvers = 10;
						this.SlogOver = new List<int[]>();
						// Each slog range is a two-value array; here it runs from 0 to 20,
						// matching the 20 overs set above.
						this.SlogOver.Add(new int[] {0, 20});
                            if (this.inningStatistics[this.inningNumber] != null)
                                  this.inningStatistics[this.inningNumber].Slog.Add(new int[] {0, 20});
                             
                                // The orig lists are filled with their own new arrays holding the
                                // same values, so later edits to entries in SlogOver or
                                // FieldRestrictions don't change these copies.
                                this.origSlogOver = new List<int[]>();
						this.origSlogOver.Add(new int[] {0, 20});

						this.FieldRestrictions = new List<int[]>();
						// Field-restriction entries hold three values: an over range followed by a
						// third number; T20 uses a single entry.
						this.FieldRestrictions.Add(new int[] { 0, 6, 2 });
						this.maxLegField = 5;

                            this.origFieldRestrictions = new List<int[]>();
						this.origFieldRestrictions.Add(new int[] { 0, 6, 2 } );
                                      
                            }
					
					// Ball colour is written to the shared options on every call, whatever the
					// innings number.
					OptionsManager.Instance.BallColour = 2; // white
					
					break;

                        case GameMode.Slog:
					this.MaxFielders = 9;
					this.maxBattingPP  = 0;
					this.maxBowlingPP  = 0;
					this.ppDuration = 0; // match halfway

					if (this.inningStatistics == null)
					{
						this.inningStatistics = new InningStatistics[2];
						for (int i = 0; i < 2; i++)
							this.inningStatistics[i] = new InningStatistics(this);
					}

					if (this.inningNumber == 0)
					{
						this.MaximumOvers = 5;
						this.oldMaximumOvers = this.MaximumOvers;
                            this.AbandonOvers = 1;
						this.SlogOver = new List<int[]>();
						this.SlogOver.Add(new int[] {0, 6});
                            if (this.inningStatistics[this.inningNumber] != null)
                                  this.inningStatistics[this.inningNumber].Slog.Add(new int[] {0, 6});
						
                            this.origSlogOver = new List<int[]>();
						this.origSlogOver.Add(new int[] {0, 6});

						this.FieldRestrictions = new List<int[]>();
						this.FieldRestrictions.Add(new int[] { 0, 6, 5 });
						this.maxLegField = 5;

                            this.origFieldRestrictions = new List<int[]>();
						this.origFieldRestrictions.Add(new int[] { 0, 6, 5 });
                                      
                            }
					
					OptionsManager.Instance.BallColour = 1; // pink or white

					break;

				case GameMode.Beach:
					this.MaxFielders = 4;
					this.maxBattingPP  = 0;
					this.maxBowlingPP  = 0;
					this.ppDuration = 0; // match halfway

					if (this.inningStatistics == null)
					{
						this.inningStatistics = new InningStatistics[2];
						for (int i = 0; i < 2; i++)
							this.inningStatistics[i] = new InningStatistics(this);
					}

					if (this.inningNumber == 0)
					{
						this.MaximumOvers = 8;
						this.oldMaximumOvers = this.MaximumOvers;
                            this.AbandonOvers = 1;
						this.SlogOver = new List<int[]>();
						this.SlogOver.Add(new int[] {0, 9});
                            if (this.inningStatistics[this.inningNumber] != null)
                                  this.inningStatistics[this.inningNumber].Slog.Add(new int[] {0, 9});
						
                            this.origSlogOver = new List<int[]>();
						this.origSlogOver.Add(new int[] {0, 9});

						this.FieldRestrictions = new List<int[]>();
						this.FieldRestrictions.Add(new int[] { 0, 9, 2});
						this.maxLegField = 5;

                            this.origFieldRestrictions = new List<int[]>();
						this.origFieldRestrictions.Add(new int[] { 0, 9, 2 });
                                                                                                 
                            }
					
					OptionsManager.Instance.BallColour = 1; // pink or white

					break;

                        case GameMode.HongKongSixes:
					this.MaxFielders = 4;
					this.maxBattingPP  = 0;
					this.maxBowlingPP  = 0;
					this.ppDuration = 0; // match halfway

					if (this.inningStatistics == null)
					{
						this.inningStatistics = new InningStatistics[2];
						for (int i = 0; i < 2; i++)
							this.inningStatistics[i] = new InningStatistics(this);
					}

					if (this.inningNumber == 0)
					{
						this.MaximumOvers = 5;
						this.oldMaximumOvers = this.MaximumOvers;
                            this.AbandonOvers = 1;
						this.SlogOver = new List<int[]>();
						this.SlogOver.Add(new int[] {0, 9});
                            if (this.inningStatistics[this.inningNumber] != null)
                                  this.inningStatistics[this.inningNumber].Slog.Add(new int[] {0, 9});
						
                            this.origSlogOver = new List<int[]>();
						this.origSlogOver.Add(new int[] {0, 9});

						this.FieldRestrictions = new List<int[]>();
						this.FieldRestrictions.Add(new int[] { 0, 9, 6});
						this.maxLegField = 5;

                            this.origFieldRestrictions = new List<int[]>();
						this.origFieldRestrictions.Add(new int[] { 0, 9, 6 });
                                      
                            }
					
					OptionsManager.Instance.BallColour = 1; // pink or white

					break;

				case GameMode.OneDay:
					this.MaxFielders = 9;
					this.maxBattingPP  = 0;
					this.maxBowlingPP  = 0;
					this.ppDuration = 5; // 10 overs in each PP

					if (this.inningStatistics == null)
					{
						this.inningStatistics = new InningStatistics[2];
						for (int i = 0; i < 2; i++)
							this.inningStatistics[i] = new InningStatistics(this);
					}

					if (this.inningNumber == 0)
					{
						this.MaximumOvers = 50;
						this.oldMaximumOvers = this.MaximumOvers;
                            this.AbandonOvers = 25;
						this.SlogOver = new List<int[]>();
						this.SlogOver.Add(new int[] {0, 10});
                            if (this.inningStatistics[this.inningNumber] != null)
                                  this.inningStatistics[this.inningNumber].Slog.Add(new int[] {0, 10});
						
                            this.origSlogOver = new List<int[]>();
						this.origSlogOver.Add(new int[] {0, 10});

						this.FieldRestrictions = new List<int[]>();

                            // One-day restrictions split the 50 overs into three consecutive
                            // ranges, 0–9, 10–39 and 40–50, with third values of 2, 4 and 5 in
                            // turn.
                            this.FieldRestrictions.Add(new int[] {0, 9, 2});
						this.FieldRestrictions.Add(new int[] {10, 39, 4});
						this.FieldRestrictions.Add(new int[] {40, 50, 5});
						this.maxLegField = 5;

                            this.origFieldRestrictions = new List<int[]>();
						
                            this.origFieldRestrictions.Add(new int[] {0, 9, 2});
						this.origFieldRestrictions.Add(new int[] {10, 39, 4});
						this.origFieldRestrictions.Add(new int[] {40, 50, 5});
                                      
					}
					
					OptionsManager.Instance.BallColour = 2; // white

					break;

                        case GameMode.Pro40: // pro40's done as 40 over OD matches
					this.MaxFielders = 9;
					this.maxBattingPP  = 0;
					this.maxBowlingPP  = 0;
					this.ppDuration = 5; // 10 overs in each PP

					if (this.inningStatistics == null)
					{
						this.inningStatistics = new InningStatistics[2];
						for (int i = 0; i < 2; i++)
							this.inningStatistics[i] = new InningStatistics(this);
					}

					if (this.inningNumber == 0)
					{
						this.MaximumOvers = 40;
						this.oldMaximumOvers = this.MaximumOvers;
                            this.AbandonOvers = 20;
						this.SlogOver = new List<int[]>();
						this.SlogOver.Add(new int[] {0, 10});
                            if (this.inningStatistics[this.inningNumber] != null)
                                  this.inningStatistics[this.inningNumber].Slog.Add(new int[] {0, 10});
						
                            this.origSlogOver = new List<int[]>();
						this.origSlogOver.Add(new int[] {0, 10});

						this.FieldRestrictions = new List<int[]>();

                            this.FieldRestrictions.Add(new int[] {0, 9, 2});
						this.maxLegField = 5;

                            this.origFieldRestrictions = new List<int[]>();
						this.origFieldRestrictions.Add(new int[] {0, 9, 2});
                                      
                            }
					
					OptionsManager.Instance.BallColour = 2; // white

					// After the 40-over settings are applied, the mode is stored as OneDay, so
					// Mode reads back OneDay while MaximumOvers stays at 40.
					this.mode = GameMode.OneDay;

					break;

                        case GameMode.Split:
					this.MaxFielders = 9;
					this.maxBattingPP  = 0;
					this.maxBowlingPP  = 0;
					this.ppDuration = 5; // 10 overs in each PP

					if (this.inningStatistics == null)
					{
						this.inningStatistics = new InningStatistics[2];
						for (int i = 0; i < 2; i++)
							this.inningStatistics[i] = new InningStatistics(this);
					}

					if (this.inningNumber == 0)
					{
						this.MaximumOvers = 45;
						this.oldMaximumOvers = this.MaximumOvers;
                            this.AbandonOvers = 20;
						this.SlogOver = new List<int[]>();
						this.SlogOver.Add(new int[] {0, 10});
                            if (this.inningStatistics[this.inningNumber] != null)
                                  this.inningStatistics[this.inningNumber].Slog.Add(new int[] {0, 10});
						
                            this.origSlogOver = new List<int[]>();
						this.origSlogOver.Add(new int[] {0, 10});

						this.FieldRestrictions = new List<int[]>();

                            this.FieldRestrictions.Add(new int[] {0, 9, 2});
						this.maxLegField = 5;

                            this.origFieldRestrictions = new List<int[]>();
						this.origFieldRestrictions.Add(new int[] {0, 9, 2});
                                      
                            }
					
					OptionsManager.Instance.BallColour = 2; // white

					this.mode = GameMode.OneDay;

                            // Split is also stored as OneDay with the same values as Pro45, so
                            // isSplit is what keeps the two apart afterwards.
                            isSplit = true;

					break;

                        case GameMode.Pro45: // 45 over OD matches
					this.MaxFielders = 9;
					this.maxBattingPP  = 0;
					this.maxBowlingPP  = 0;
					this.ppDuration = 5; // 10 overs in each PP

					if (this.inningStatistics == null)
					{
						this.inningStatistics = new InningStatistics[2];
						for (int i = 0; i < 2; i++)
							this.inningStatistics[i] = new InningStatistics(this);
					}

					if (this.inningNumber == 0)
					{
						this.MaximumOvers = 45;
						this.oldMaximumOvers = this.MaximumOvers;
                            this.AbandonOvers = 20;
						this.SlogOver = new List<int[]>();
						this.SlogOver.Add(new int[] {0, 10});
                            if (this.inningStatistics[this.inningNumber] != null)
                                  this.inningStatistics[this.inningNumber].Slog.Add(new int[] {0, 10});
						
                            this.origSlogOver = new List<int[]>();
						this.origSlogOver.Add(new int[] {0, 10});

						this.FieldRestrictions = new List<int[]>();

                            this.FieldRestrictions.Add(new int[] {0, 9, 2});
						this.maxLegField = 5;

                            this.origFieldRestrictions = new List<int[]>();
						this.origFieldRestrictions.Add(new int[] {0, 9, 2});
                                      
                            }
					
					OptionsManager.Instance.BallColour = 2; // white

					this.mode = GameMode.OneDay;

					break;

                        case GameMode.Test: // Test matches are 90 overs
					this.MaxFielders = 9;
					// Unlike the limited-overs cases, Test settings are applied in every innings,
					// and the slog and restriction lists are replaced with empty ones each time.
					this.MaximumOvers = 90;
					this.oldMaximumOvers = this.MaximumOvers;
                            this.AbandonOvers = 1000;
					this.maxBattingPP  = 0;
					this.maxBowlingPP  = 0;
					this.ppDuration = 0; // No PPs

                            if (this.inningStatistics == null)
					{
						// Test matches allocate four innings slots when no array exists yet.
						this.inningStatistics = new InningStatistics[4];
						for (int i = 0; i < 4; i++)
							this.inningStatistics[i] = new InningStatistics(this);
					}

					this.SlogOver = new List<int[]>();
					this.origSlogOver = new List<int[]>();
					this.FieldRestrictions = new List<int[]>();
					this.origFieldRestrictions = new List<int[]>();
					this.maxLegField = 9;

                            if (this.StartTime > 1400 ) OptionsManager.Instance.BallColour = 3;
                            else OptionsManager.Instance.BallColour = 0;
					
                            this.maxDays = 5;

					break;
				}

                      // The Tag modes have no case in the switch and are handled here with the
                      // same settings as Test, plus a day count.
                      if (this.mode == GameMode.Tag10 || this.mode == GameMode.Tag11 || this.mode == GameMode.Tag12) // Test matches are 90 overs
				{
					this.MaxFielders = 9;
					this.MaximumOvers = 90;
					this.oldMaximumOvers = this.MaximumOvers;
                            this.AbandonOvers = 1000;
					this.maxBattingPP  = 0;
					this.maxBowlingPP  = 0;
					this.ppDuration = 0; // No PPs

					this.SlogOver = new List<int[]>();
					this.origSlogOver = new List<int[]>();
					this.FieldRestrictions = new List<int[]>();
					this.origFieldRestrictions = new List<int[]>();
					this.maxLegField = 9;

					if (this.StartTime > 1400 ) OptionsManager.Instance.BallColour = 3;
					else OptionsManager.Instance.BallColour = 0;
					
					// The day count is the enum's underlying integer minus 8, so it depends on the
					// numeric values given to the Tag members; it goes through the MaxDays
					// property, while the Test case writes the maxDays field.
					this.MaxDays = (int) this.mode - 8;
					// Stored as Test afterwards, so reading Mode after this assignment gives Test
					// rather than the Tag value.
					this.mode = GameMode.Test;
				   
				}

                  // Restores the innings number saved at the start, undoing the clamp to 0 for
                  // callers.
                  this.inningNumber = savedInning;
            }
		}

		/// <summary>
		/// A property to store if current game mode is custom
		/// </summary>
		public bool IsCustom
		{
			get
			{
				return this.isCustom;
			}
			set
			{
				this.isCustom = value;
			}
		}

		/// <summary>
		/// Setting a new list here doesn't change origSlogOver, which the Mode setter fills
		/// separately.
		/// </summary>
		public List<int[]> SlogOver
                  {
                          get
                          {
                              return this.slogOver;
                          }
                          set 
			{
				this.slogOver = value;
			}
		}

		public List<int[]> FieldRestrictions
                  {
                          get
                          {
                              return this.fieldRestrictions;
                          }
                          set 
			{
				this.fieldRestrictions = value;
			}
		}

		/// <summary>
		/// The same stack object is given to OptionsManager in the constructor, so pushes and pops
		/// here are seen there too.
		/// </summary>
		public Stack<GameState> State
					  {
					       get
						    {
							    return this.state;
					       }
		}

		public GameState PeekIntoState
					  {
					       get
						    {
							    // Returns null on an empty stack instead of letting Stack.Peek
							    // throw InvalidOperationException.
							    if (this.state.Count>0) return (this.state.Peek());

							    return null;
					       }
		}

            /// <summary>
            /// Each mode in the Mode setter sets its own value, with Test and the Tag modes using
            /// 1000.
            /// </summary>
            public int AbandonOvers
            {
                get { return this.abandonOvers; }
                set { abandonOvers = value; }
            }


            public int MaximumOvers
            {
                  get { return this.maximumOvers; }
                  set { this.maximumOvers = value; }
            }


            /// <summary>
            /// The setter stores the value as given, with no range check; the Mode setter treats a
            /// negative value as 0 for its setup.
            /// </summary>
            public int InningNumber
            {
                  get { return this.inningNumber; }
                  set { this.inningNumber = value; }
            }

		/// <summary>
		/// Passing ignore as true marks the instance for a quick simulation from the start. Sound and
		/// graphics are loaded by Game's staged load before the instance is made.
		/// </summary>
		public GameInstance(bool instance = true, bool ignore = false)
		{
                  // ignore turns on both quick simulation and simulation from the start; when it
                  // is false neither flag is set here.
                  if (ignore)
                  {
                        quickSim = true;
                        simulateFromStart = true;
                  }


			UniqueID = -1;

			APPFOLDER = Game.APPFOLDER;
			
			simulation.Parent = this;

			this.isPracticing = PracticeMode.None;

			this.teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();
			this.prevTeams = new SortedDictionary<string, SortedDictionary<string, SortedDictionary<string, TournamentTeam>>>();
			this.fixture = new Dictionary<string, List<TournamentFixture>>();
			this.gameNumber = new Dictionary<string, int>();
			this.tournamentResult = new List<string>();

		    this.offset = new List<Vector2D>();

		    // slogOver starts empty, so the innings loop in the Mode setter adds nothing if it
		    // runs before a mode has built the ranges.
		    slogOver = new List<int[]>();
		    fieldRestrictions = new List<int[]>();
		    state = new Stack<GameState>();

		    // OptionsManager holds this same stack reference, not a copy, so both sides see every
		    // state change.
		    OptionsManager.Instance.GameState = this.state;

		    // Four empty slots, enough for a Test match; because the array exists, the Mode
		    // setter's null check won't replace it with a two-slot array for limited-overs modes.
		    inningStatistics = new InningStatistics[4];

		    // The field is set directly, bypassing the Mode setter, so no player descriptions or
		    // match limits are touched during construction.
		    this.mode = GameMode.None;

		    // test stays true only while the default teams are assigned below and is cleared
		    // straight after.
		    this.test = true;

			string defaultBatTeam = "";
			string defaultBowlTeam = "";

			// The first key in enumeration order becomes the batting team and the second the
			// bowling team; the loop stops at the third key. With no teams both stay empty, and
			// with one team only the bowling side stays empty.
			foreach(string key in TeamManager.Instance.TeamList.Keys)
			{
	           	 if (defaultBatTeam.Length==0) defaultBatTeam = key;
				else
                    {
					if (defaultBowlTeam.Length > 0) break;

					defaultBowlTeam = key;
                    }
			}

			BattingTeam = defaultBatTeam;
                  BowlingTeam = defaultBowlTeam;

		test = false;

		started = false;
		
		OptionsManager.Instance.commentaryType = Main.GameObject.OptionsManager.CommentaryType.PakPassion;

	}

	}
}
