/*
 * Sets up a match and each of its innings, and gives mode-dependent counts used while playing.
 * NewGame resets match-wide state under `locker`: options, ball colour, pitch roughness, actor
 * flags, the ball and the day and over counters. It then creates innings 0 from the batting team's
 * squad and calls NewInning. NewInning rebuilds the per-innings ball, batsmen, stumps, umpires,
 * keeper and fielders, maps the game mode to a variant and restores player stamina.
 * CopyManagementOptions carries management settings from an earlier innings into the current one.
 * SuperFastSim waits for an ad callback, then either ends the match or hands control back to
 * bowler choice.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Cricket.Resources.Maths;
using Resources.Textures;

using Utility.Graphics;

using Cricket.Main.GameObject.Config;
using global::Resources.Sprites;
using System.Runtime.Remoting;
using System.Collections.Concurrent;

namespace Cricket.Main
{
	/// <summary>
	/// A wrapper class containing static singleton instances of all classes required for a game
	/// </summary>
	public partial class GameInstance
	{
		/// <summary>
		/// All of the work runs inside the callback passed to ShowAds, so nothing changes until
		/// that callback fires. In Test mode the end-of-match state is pushed for any simIdx. In
		/// other modes a true ODI result leads to bowler choice. Otherwise simIdx -1 or 1 in the
		/// listed modes leads to the end of the match, and every other case returns with no state
		/// change.
		/// </summary>
		public void SuperFastSim(int simIdx = -1)
		{
            CricketHeroesAndroid.MainActivity.Instance.ShowAds(() =>
            {
                UsedFastSim = true;

                // Snapshot taken before either simulation runs; only the limited-overs path below
                // uses it to restore the sides.
                string battingTeam = BattingTeam;
                string bowlingTeam = BowlingTeam;

                if (mode == GameMode.Test)
                {
                    SuperFastTestSim(simIdx, battingTeam, bowlingTeam);
                }
                else
                {
                    // A true result leads to bowler choice instead of ending the match, after the
                    // original sides are restored.
                    if (SuperFastODISim(simIdx, battingTeam, bowlingTeam))
                    {
                        // The sides are put back as they were: the innings change swaps them.
                        BattingTeam = battingTeam;
                        BowlingTeam = bowlingTeam;
                        GameState chooser = new GameStateChooseBowler();
                        chooser.Parent = this;

                        // This path replaces the top of the state stack through SwitchState, while
                        // the end-of-match paths below push a new state on top.
                        State.Peek().SwitchState(false, chooser);
                        return;
                    }
                }

                if (simIdx == -1 || simIdx == 1)
                {
                    // Only these modes end the match here. A non-Test mode such as Pro40 whose ODI
                    // simulation returned false falls through with no state change.
                    if (mode == GameMode.None || mode == GameMode.Slog || mode == GameMode.Beach || mode == GameMode.T20 || mode == GameMode.OneDay)
                    {
                        simulateFromStart = true;

                        inningNumber = (mode == GameMode.Test) ? 3 : 1;

                        GameState end = new GameStateEndOfMatch();
                        end.Parent = this;

                        state.Push(end);
                        return;
                    }
                }
                // Test always reaches this after SuperFastTestSim whatever simIdx is, because the
                // mode list above does not include Test.
                if (mode == GameMode.Test)
                {
                    simulateFromStart = true;

                    GameState end = new GameStateEndOfMatch();
                    end.Parent = this;

                    state.Push(end);
                }
            }, 12f, false);
		}

		/// <summary>
		/// Beach gives 4, HongKongSixes 5 and every other mode 10; this differs from Wickets only
		/// for HongKongSixes, which gives 6 there.
		/// </summary>
		public int ScrollWickets
		{
			get
			{
				if (Mode == GameMode.Beach)
					return 4;
                            if (Mode == GameMode.HongKongSixes)
                                  return 5;
				return 10;
			}
		}

		/// <summary>
		/// Beach gives 4, HongKongSixes 6 and every other mode 10, read from the current Mode each
		/// time.
		/// </summary>
		public int Wickets
		{
			get
			{
				if (Mode == GameMode.Beach)
					return 4;
                            if (Mode == GameMode.HongKongSixes)
                                return 6;
				return 10;
			}
		}

		/// <summary>
		/// Also sets the size of the fielder array in NewGame and NewInning, so a mode change
		/// changes how many fielder objects exist. It gives 4 for Beach and HongKongSixes and 9
		/// otherwise; the bowler and keeper are created separately, so 9 plus those two make 11.
		/// </summary>
		public int Fielders
		{
			get
			{
				if (Mode == GameMode.Beach)
					return 4;
                             if (Mode == GameMode.HongKongSixes)
                                return 4;
				return 9;
			}
		}

        /// <summary>
        /// Returns the process's private memory in bytes; the using block disposes the Process
        /// object once the value has been read.
        /// </summary>
        public static long GetMemory()
        {
            using (var process = System.Diagnostics.Process.GetCurrentProcess())
            {
                return process.PrivateMemorySize64;
            }
        }

		/// <summary>
		/// Set BattingTeam, BowlingTeam, mode and StartTime before calling, because the ball
		/// colour, innings array size and innings 0 are all derived from them. Innings 0 and the
		/// call to NewInning happen only when BattingTeam is in TeamList, but started is set true
		/// either way.
		/// </summary>
		public void NewGame()
		{
			GameObject.OptionsManager.LoadSpecial(APPFOLDER + Game.SpecialCFG);

            UsedFastSim = false;

			// Reset modes
			ManagementSim = false;

			day = over = 0;

            GameStateSimulate.start = DateTime.Now;

            // Replaced rather than cleared, so cached values from the previous match are dropped.
            CacheVZ = new Dictionary<string, Dictionary<int, Dictionary<int, float>>>();

            // The water array is sized RROWS by RCOLUMNS, so it is reallocated only when the grid
            // was not already 1024. The reflection texture is deleted through OpenGL ES 1.1 and
            // the field set to null, so no handle to a deleted texture is kept.
            if (GameObject.Field.RROWS != 1024)
            {
                GameObject.Field.RROWS = 1024;
                GameObject.Field.RCOLUMNS = 1024;

                GameObject.Field.Instance(this).water = new float[GameObject.Field.RROWS, GameObject.Field.RCOLUMNS];

                if (GameObject.Field.Instance(this).reflectionTexture != null)
                {
                    OpenTK.Graphics.ES11.GL.DeleteTextures(1, GameObject.Field.Instance(this).reflectionTexture);
                    GameObject.Field.Instance(this).reflectionTexture = null;
                }
            }

            GameObject.Field.RROWS = 1024;
            GameObject.Field.RCOLUMNS = 1024;

            DeclinedDraw = false;

            // The rest of the reset runs under locker, so other code that locks the same object
            // cannot run in the middle of it.
            lock (locker)
			{
				IsSuperOver = false;

				splitCount = 0;

				GameObject.OptionsManager.Instance.Simulate = false;
				QuickSim = false;

				DuckworthLewisRuns = -1;

				// Player descriptions are reloaded from the base file only for a standalone match.
				// Tournament, series and career games keep the descriptions already loaded.
				if (!isTournament && !isSeries)
				{
					if (Parent == null || !Parent.IsCareer)
					{
						GameObject.PlayerDescriptionManager.Instance.Load(APPFOLDER + Game.PlayerBDB);
					}
				}

				// Modes not named in the switch keep this default of 2.
				GameObject.OptionsManager.Instance.BallColour = 2;

                switch (mode)
				{
					case GameMode.Test:
						// StartTime is hours times 100 plus minutes, as the SetTime call below
						// splits it. A 1430 start gives colour 3, while 1400 or 1030 gives 0.
						if (StartTime > 1400)
						{
							GameObject.OptionsManager.Instance.BallColour = 3;
						}
						else
						{
							GameObject.OptionsManager.Instance.BallColour = 0;
						}
						break;
					case GameMode.T20:
					case GameMode.OneDay:
						GameObject.OptionsManager.Instance.BallColour = 2;
						break;
                    case GameMode.Slog:
					case GameMode.Tag12:
					case GameMode.Beach:
						GameObject.OptionsManager.Instance.BallColour = 1;
						break;
				}

				if (IsSplit)
				{
					SplitCount = 0;
				}

				Boolean setRoughness = false;

				// Pitch generation applies only to series or tournament games that have a pitch
				// description, outside test runs and GameMode.None. Generate runs for the
				// top-level game (Index -1) when none of the quick or skip-ahead simulation flags
				// are set. It also runs whenever IsPlayerInTeam holds for either side.
				if (!this.test && mode != GameMode.None)
				{
					if (PitchDescription != null)
					{
						if (IsSeries || IsTournament)
						{
							if (Index == -1)
							{
								SpritesheetManager.Instance.ReloadSpritesheet(APPFOLDER + "textures" + Game.PATH_SEPARATOR + "set_pitch.ss");
							}
							if (PitchDescription != null)
							{
								PitchDescription.Parent = this;
							}

							if ((Index == -1 && !GameObject.OptionsManager.Instance.QuickSimulation && !this.CareerPlaying && !this.SimulateUntilGame && !this.SimulateUntilNextFormat && !this.SimulateFromStart) ||
								(this.IsPlayerInTeam(BattingTeam) || this.IsPlayerInTeam(BowlingTeam)))
							{
								GameObject.Field.Instance(this).Generate(PitchDescription, (Index > -1) || (Child.Count > 0), Mode);
							}

							setRoughness = true;
						}
					}
				}

                // Reloaded for every game, whatever the mode or pitch branch above did.
                SpritesheetManager.Instance.ReloadSpritesheet(APPFOLDER + "textures" + Game.PATH_SEPARATOR + "set_pitch.ss");

                // Each roughness cell starts at 0 with a random image from 0 to 3 and a random
                // offset within about half a cell either way. rnd.Next() is never negative, so for
                // example a cell size rw of 20 gives an offset from -10 to 9.
                for (int x = 0; x < ROUGH_W; x++)
                {
                    for (int y = 0; y < ROUGH_H; y++)
                    {
                        int rw = GameObject.PitchDescription.PITCH_WIDTH / ROUGH_W;
                        int rh = GameObject.PitchDescription.PITCH_WIDTH / ROUGH_H;

                        rough[x, y] = 0f;
                        roughOfs[x, y, 0] = (-rw / 2) + (rnd.Next() % rw);
                        roughOfs[x, y, 1] = (-rh / 2) + (rnd.Next() % rh);

                        roughImg[x, y] = rnd.Next() % 4;
                    }
                }

                // Rebuilt only when missing or when a mode change altered Fielders, so reused
                // fielders keep their state until NewInning replaces them.
                if (fielder == null || Fielders != fielder.Length)
				{
					fielder = new GameObject.Player[Fielders];

					for (int i = 0; i < Fielders; i++)
					{
						fielder[i] = new GameObject.Player();
						fielder[i].Sheet = "fielder";
						fielder[i].Sprite = "fielder";

						// A bit hacky
						global::Resources.Models.AnimatedModel model = null;

						// A cached 3D fielder model selects the model animation "run"; without one
						// the sprite animation "run_right" is used.
						model = global::Resources.Models.ModelCache.FetchModel("fielder");

						if (model == null)
							fielder[i].Animation = "run_right";
						else
							fielder[i].Animation = "run";

						fielder[i].Frame = 0;
					}
				}

				// Actors left over from a previous game get the flag here. NewInning creates new
				// actors and sets the flag again.
				if (mode == GameMode.Test)
				{
					// Test Players in sheets at different position
					for (int i = 0; i < Fielders; i++)
						if (fielder != null && fielder[i] != null)
							fielder[i].Test = true;

					if (batsman != null && batsman[0] != null)
						batsman[0].Test = true;

					if (batsman != null && batsman[1] != null)
						batsman[1].Test = true;

					if (bowler != null)
						bowler.Test = true;

					if (wicketKeeper != null)
						wicketKeeper.Test = true;
				}
				else
				{
					for (int i = 0; i < Fielders; i++)
						if (fielder != null && fielder[i] != null)
							fielder[i].Test = false;

					if (batsman != null && batsman[0] != null)
						batsman[0].Test = false;

					if (batsman != null && batsman[1] != null)
						batsman[1].Test = false;

					if (bowler != null)
						bowler.Test = false;

					if (wicketKeeper != null)
						wicketKeeper.Test = false;
				}

				// Min and max start at opposite float extremes, the usual seed for a running
				// minimum and maximum.
				wet = 0f;
				aveWet = -1f;
				minWet = float.MaxValue;
				maxWet = float.MinValue;

				GameObject.Ball.Instance(this).isOld = false;

				// The old ball's models are cleared before a new ball replaces the instance.
				if (mode == GameMode.Test)
				{
					GameObject.Ball.Instance(this).Model = null;
					GameObject.Ball.Instance(this).Model2 = null;
                    GameObject.Ball.Set(this, new GameObject.Ball(isManager, false));

					ballAge = 0;

					this.inningBreak = this.lastInningBreak = 0;

					day = 1;
					dayStart = 1;

					inningNumberStart = 0;
					inningNumber = 0;

                    overStart = 0;

                    leftOver = 0;

                    over = 1;

                    // Four slots for a Test, against two in other modes; NewInning clamps
                    // inningNumber to whichever length is in use.
                    inningStatistics = new InningStatistics[4];

					// Reset time
					GameObject.TimeManager.Instance.SetTime(this, StartTime / 100, StartTime % 100, 0);

					deteriorate = 0f;
				}
				else
				{
					day = 0;

					leftOver = 0;

					over = 1;

					dayStart = 1;

					inningNumberStart = 0;
					inningStatistics = new InningStatistics[2];
				}

				GameObject.Field.Instance(this).ResetWater();
				inningNumber = 0;

				// Innings 0 is created even when the batting team is unknown; only the squad,
				// Start and NewInning depend on the team lookup.
				inningStatistics[inningNumber] = new InningStatistics(this);

				if (GameObject.TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					inningStatistics[inningNumber].BattingList = GameObject.TeamManager.Instance.TeamList[BattingTeam].Players;
					inningStatistics[inningNumber].Start();
					NewInning();

					// On innings 0 this finds no earlier innings to copy from, so it has no effect
					// on the new record.
					if (GameObject.TeamManager.Instance.IsManagedBatting(this) || GameObject.TeamManager.Instance.IsManagedBowling(this))
						CopyManagementOptions();
				}
				started = true;

				dlTargetRuns = -1;
			}
		}
        /// <summary>
        /// Copies management settings into inningStatistics[inningNumber], so that record and the
        /// source record must already exist. Outside Test, after the first innings, the source is
        /// the innings just before. Otherwise it is the earliest earlier innings with an equal
        /// Team1, and the method returns unchanged if there is none. Scalar settings are
        /// overwritten, while the per-player dictionaries are merged or added to.
        /// </summary>
        public void CopyManagementOptions()
        {
            if (mode != GameMode.Test && inningNumber > 0)
            {
                inningStatistics[inningNumber].GenericManage = inningStatistics[inningNumber - 1].GenericManage;
                inningStatistics[inningNumber].ManagePlayer = inningStatistics[inningNumber - 1].ManagePlayer;
                inningStatistics[inningNumber].AutoBowlingLineup = inningStatistics[inningNumber - 1].AutoBowlingLineup;
                inningStatistics[inningNumber].AutoBattingLineup = inningStatistics[inningNumber - 1].AutoBattingLineup;
                inningStatistics[inningNumber].AutoFielding = inningStatistics[inningNumber - 1].AutoFielding;
                inningStatistics[inningNumber].AutoDecisions = inningStatistics[inningNumber - 1].AutoDecisions;

                inningStatistics[inningNumber].FieldAggression = inningStatistics[inningNumber - 1].FieldAggression;
                inningStatistics[inningNumber].BattingAggression = inningStatistics[inningNumber - 1].BattingAggression;
                inningStatistics[inningNumber].BowlingAggression = inningStatistics[inningNumber - 1].BowlingAggression;
                inningStatistics[inningNumber].RunningAggression = inningStatistics[inningNumber - 1].RunningAggression;
                inningStatistics[inningNumber].BowlingLine = inningStatistics[inningNumber - 1].BowlingLine;
                inningStatistics[inningNumber].BowlingLength = inningStatistics[inningNumber - 1].BowlingLength;

                inningStatistics[inningNumber].KeepStrike = inningStatistics[inningNumber - 1].KeepStrike;

                // Names already present in the current innings keep their values. If the current
                // innings has "X" and the previous one has "X" and "Y", only "Y" is copied.
                foreach (string name in inningStatistics[inningNumber - 1].sBattingAggression.Keys)
                {
                    if (!inningStatistics[inningNumber].sBattingAggression.ContainsKey(name))
                        inningStatistics[inningNumber].sBattingAggression.Add(name, inningStatistics[inningNumber - 1].sBattingAggression[name]);
                }

                foreach (string name in inningStatistics[inningNumber - 1].sRunningAggression.Keys)
                {
                    if (!inningStatistics[inningNumber].sRunningAggression.ContainsKey(name))
                        inningStatistics[inningNumber].sRunningAggression.Add(name, inningStatistics[inningNumber - 1].sRunningAggression[name]);
                }

                foreach (string name in inningStatistics[inningNumber - 1].sKeepStrike.Keys)
                {
                    if (!inningStatistics[inningNumber].sKeepStrike.ContainsKey(name))
                        inningStatistics[inningNumber].sKeepStrike.Add(name, inningStatistics[inningNumber - 1].sKeepStrike[name]);
                }

                foreach (string name in inningStatistics[inningNumber - 1].sBowlingAggression.Keys)
                {
                    if (!inningStatistics[inningNumber].sBowlingAggression.ContainsKey(name))
                        inningStatistics[inningNumber].sBowlingAggression.Add(name, inningStatistics[inningNumber - 1].sBowlingAggression[name]);
                }

                foreach (string name in inningStatistics[inningNumber - 1].sBowlingLine.Keys)
                {
                    if (!inningStatistics[inningNumber].sBowlingLine.ContainsKey(name))
                        inningStatistics[inningNumber].sBowlingLine.Add(name, inningStatistics[inningNumber - 1].sBowlingLine[name]);
                }

                foreach (string name in inningStatistics[inningNumber - 1].sBowlingLength.Keys)
                {
                    if (!inningStatistics[inningNumber].sBowlingLength.ContainsKey(name))
                        inningStatistics[inningNumber].sBowlingLength.Add(name, inningStatistics[inningNumber - 1].sBowlingLength[name]);
                }
            }
            else 
            {
                int match = -1;

                // The first match in innings order wins: for innings index 2, index 0 is checked
                // before index 1.
                for (int i = 0; i < inningNumber; i++)
                {
                    if (inningStatistics[i].Team1.CompareTo(inningStatistics[inningNumber].Team1) == 0)
                    {
                        match = i;
                        break;
                    }
                }

                if (match == -1)
                    return;

                inningStatistics[inningNumber].GenericManage = inningStatistics[match].GenericManage;
                inningStatistics[inningNumber].ManagePlayer = inningStatistics[match].ManagePlayer;
                inningStatistics[inningNumber].AutoBowlingLineup = inningStatistics[match].AutoBowlingLineup;
                inningStatistics[inningNumber].AutoBattingLineup = inningStatistics[match].AutoBattingLineup;
                inningStatistics[inningNumber].AutoFielding = inningStatistics[match].AutoFielding;
                inningStatistics[inningNumber].AutoDecisions = inningStatistics[match].AutoDecisions;
                
                inningStatistics[inningNumber].FieldAggression = inningStatistics[match].FieldAggression;
                inningStatistics[inningNumber].BattingAggression = inningStatistics[match].BattingAggression;
                inningStatistics[inningNumber].BowlingAggression = inningStatistics[match].BowlingAggression;
                inningStatistics[inningNumber].RunningAggression = inningStatistics[match].RunningAggression;
                inningStatistics[inningNumber].BowlingLine = inningStatistics[match].BowlingLine;
                inningStatistics[inningNumber].BowlingLength = inningStatistics[match].BowlingLength;

                inningStatistics[inningNumber].KeepStrike = inningStatistics[match].KeepStrike;

                // These use Add rather than the merge above, so they rely on the current innings
                // having no entry yet for any of these names; Dictionary.Add throws on a duplicate
                // key.
                foreach (string name in inningStatistics[match].sBattingAggression.Keys)
                {
                    inningStatistics[inningNumber].sBattingAggression.Add(name, inningStatistics[match].sBattingAggression[name]);
                }

                foreach (string name in inningStatistics[match].sRunningAggression.Keys)
                {
                    inningStatistics[inningNumber].sRunningAggression.Add(name, inningStatistics[match].sRunningAggression[name]);
                }

                foreach (string name in inningStatistics[match].sKeepStrike.Keys)
                {
                    inningStatistics[inningNumber].sKeepStrike.Add(name, inningStatistics[match].sKeepStrike[name]);
                }

                foreach (string name in inningStatistics[match].sBowlingAggression.Keys)
                {
                    inningStatistics[inningNumber].sBowlingAggression.Add(name, inningStatistics[match].sBowlingAggression[name]);
                }

                foreach (string name in inningStatistics[match].sBowlingLine.Keys)
                {
                    inningStatistics[inningNumber].sBowlingLine.Add(name, inningStatistics[match].sBowlingLine[name]);
                }

                foreach (string name in inningStatistics[match].sBowlingLength.Keys)
                {
                    inningStatistics[inningNumber].sBowlingLength.Add(name, inningStatistics[match].sBowlingLength[name]);
                }
            }
        }

		public GameObject.PlayerDescription.HandType LastHand
		{
			get { return (lastHand); }
			set { lastHand = value; }
		}

		/// <summary>
		/// NewInning assigns a new list, so a reference taken before an innings change still points
		/// to the previous innings' list.
		/// </summary>
		public List<float> WicketsSkill
		{
			get
            {
                return wicketsSkill;
            }
		}

		/// <summary>
		/// Replaced by NewInning in the same way as WicketsSkill.
		/// </summary>
		public List<int> WicketsRuns
		{
			get { return (wicketsRuns); }
		}

		public int ExpectedInnings
		{
			get
			{
				// Test and the Tag10 to Tag12 range rely on the enum order; any new value placed
				// between those two also counts as four innings.
				if (Mode == GameMode.Test || (Mode >= GameMode.Tag10 && Mode <= GameMode.Tag12))
					return (4);
				// A super over in any other mode also counts four innings.
				if (IsSuperOver)
                    return (4);
				return (2);
			}
		}

		/// <summary>
		/// Players expected per side: 6 for Beach and HongKongSixes and 11 otherwise. NewInning
		/// resets only the first min(Expected, squad size) players, so a Beach squad of 8 has its
		/// first 6 reset.
		/// </summary>
		public int Expected
		{
			get
			{
				int res = 11;

				if (Mode == GameMode.Pro40)
                    res = 11;
                else if (Mode == GameMode.Beach)
                    res = 6;
				else if (Mode == GameMode.HongKongSixes)
                    res = 6;

				return (res);
			}
		}
        
        /// <summary>
        /// The relative path resolves against the working directory. A missing index is first
        /// created empty, and in that case an empty list is returned; otherwise each line becomes
        /// one entry.
        /// </summary>
        public List<string> GetProcessedShare()
        {
            if (!System.IO.File.Exists("share.index"))
            {
                // Closed at once so the handle is released before ReadAllLines opens the same
                // file.
                System.IO.FileStream fs = System.IO.File.Create("share.index");
                fs.Close();
            }

            string[] lines = System.IO.File.ReadAllLines("share.index");

            List<string> processed = new List<string>();

            foreach (string file in lines)
            {
                processed.Add(file);
            }

            return processed;
        }

        /// <summary>
        /// Rebuilds per-innings state for inningStatistics[inningNumber]. The index is clamped, and
        /// the record is created if that slot is empty. The ball, batsmen, stumps, umpires, keeper
        /// and fielders are all replaced, so anything holding the old objects sees stale ones.
        /// </summary>
        public void NewInning()
		{
			UmpireMessage = null;
			GameStateChooseDelivery.HasSetField = false;
			DeclinedDraw = false;

			TextureManager.Instance.ClearModelTextures();

            simButton = null;
			liveAction = true;

			coneAngle = (float)(Math.PI * 1.5f);	// Face camera toward bowler at start of over

			if (VERBOSE)
				NOPLn("\nNEW INNING: " + DateTime.Now.Subtract(startInning).TotalSeconds.ToString() + "\n");
			startInning = DateTime.Now;

			wicketsSkill = new List<float>();
			wicketsRuns = new List<int>();

			// The quick-simulation fields are cleared only when QuickSimInn is -1; any other value
			// leaves QuickSim, QuickSimEnd and QuickSimInn as they were.
			if (QuickSimInn == -1)
			{
				QuickSim = false;
				QuickSimEnd = -1f; QuickSimInn = -1;
			}

            // Four slots are allocated if NewGame has not yet created the array.
            if (inningStatistics == null)
                inningStatistics = new InningStatistics[4];

            // Clamping keeps the index inside the array: 5 with two slots becomes 1, and -1
            // becomes 0.
            if (inningNumber < 0)
				inningNumber = 0;
			if (inningNumber > inningStatistics.Length - 1)
				inningNumber = inningStatistics.Length - 1;
			if (inningNumber < inningStatistics.Length && inningStatistics[inningNumber] != null)
				inningStatistics[inningNumber].LastFacing = 0;

			// Reset mode
			if (Mode == GameMode.Test)
			{
				// A career game sets maxDays to 4 before MaxDays is read. MaxDays of 4, 3 or 2
				// maps Test to Tag12, Tag11 or Tag10, and any other day count leaves Test
				// unchanged.
				if (IsCareer) maxDays = 4;

				if (MaxDays == 4)
				{
					Mode = GameMode.Tag12;
				}
				else if (MaxDays == 3)
				{
					Mode = GameMode.Tag11;
				}
				else if (MaxDays == 2)
				{
					Mode = GameMode.Tag10;
				}
			}
			else if (Mode == GameMode.OneDay)
			{
				// A one-day game of 40 overs becomes Pro40, and one of 45 becomes Split when
				// IsSplit is set, Pro45 otherwise. In the remaining modes, 20 overs maps to T20.
				if (OldMaximumOvers == 40) Mode = GameMode.Pro40;
				else if (OldMaximumOvers == 45) { if (!IsSplit) Mode = GameMode.Pro45; else Mode = GameMode.Split; }
			}
			else
			{
				if (OldMaximumOvers == 20) Mode = GameMode.T20;
				else ResetMode();
			}

			ResetMode();

			// Covers a slot that is still empty after clamping, such as a later innings not yet
			// recorded.
			if (inningStatistics[inningNumber] == null)
				inningStatistics[inningNumber] = new InningStatistics(this);

            NOPLn("HERE");

			// Cloned fielding is turned off when the CPU bowls without management; otherwise the
			// user's option applies.
			inningStatistics[inningNumber].CloneField = (GameObject.TeamManager.Instance.IsCPUBowling(this) && !GameObject.TeamManager.Instance.IsManagedBowling(this)) ? 0 : GameObject.OptionsManager.Instance.CloneField;

			inningStatistics[inningNumber].BattingPowerplays = maxBattingPP;
			inningStatistics[inningNumber].BowlingPowerplays = maxBowlingPP;

			MersenneTwister mt = Cricket.Resources.Maths.Random.Rand;

			// A Test starting after 1400 gets 0.125 and an earlier one 0.075. The limited-overs
			// modes get 0.1, and every other mode keeps the value the record already has.
			if (mode == GameMode.Test)
			{
				if (StartTime > 1400)
				{
					inningStatistics[inningNumber].Softness = 0.125f;
				}
				else
				{
					inningStatistics[inningNumber].Softness = 0.075f;
				}
			}
			else if (mode == GameMode.T20 || mode == GameMode.OneDay || mode == GameMode.Pro40 || mode == GameMode.Pro45 || mode == GameMode.Split)
			{
				inningStatistics[inningNumber].Softness = 0.1f;
			}

			// The old ball's models are cleared first. Instance is fetched again below after Set,
			// so the sprite and position settings apply to the new ball.
			GameObject.Ball.Instance(this).Model = null;
			GameObject.Ball.Instance(this).Model2 = null;
            GameObject.Ball.Set(this, new GameObject.Ball(isManager, false));

            this.InningStatistics[this.InningNumber].WasSimulated = 0;

			wet = 0f;
			aveWet = -1f;
			minWet = float.MaxValue;
			maxWet = float.MinValue;

			lastHand = GameObject.PlayerDescription.HandType.None;

			ballAge = 0;
			info = -1;
			dlTargetRuns = -1;

			fieldSet.Clear();

			// New arrays replace the old ones, so the previous innings' batsmen, stumps and
			// umpires are no longer referenced here.
			batsman = new GameObject.Player[2];
			stump = new GameObject.Stumps[2];
			umpire = new GameObject.Player[2];

			if (pitch != null)
				PitchDescription = PitchDescription;

			umpire[0] = new GameObject.Player();
			umpire[1] = new GameObject.Player();

			stump[0] = new GameObject.Stumps();
			stump[1] = new GameObject.Stumps();
			// Placed at once: the replay of the wicket that ended the last innings snapshots them.
			ResetStumps();

			batsman[0] = new GameObject.Player();
			batsman[1] = new GameObject.Player();

			// Empty rather than null, so the names can be read before batsmen are chosen.
			batsman[1].Name = "";
			batsman[0].Name = "";

			wicketKeeper = new GameObject.Player();


			// The keeper is named from the bowling team's Keeper only when that team is known;
			// otherwise the name stays as the Player constructor leaves it.
			if (BowlingTeam != null)
			{
				if (GameObject.TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					wicketKeeper.Name = GameObject.TeamManager.Instance.TeamList[BowlingTeam].Keeper;
				}
			}

			// Adding fielders to pitch
			fielder = new GameObject.Player[Fielders];

			// Unlike NewGame, the fielders are always rebuilt here, so fielder state never carries
			// across innings.
			for (int i = 0; i < Fielders; i++)
			{
				fielder[i] = new GameObject.Player();
				fielder[i].Sheet = "fielder";
				fielder[i].Sprite = "fielder";

				// A bit hacky
				global::Resources.Models.AnimatedModel model = null;

				model = global::Resources.Models.ModelCache.FetchModel("fielder");

				if (model == null)
					fielder[i].Animation = "run_right";
				else
					fielder[i].Animation = "run";

				fielder[i].Frame = 0;
			}

			// Called only after every fielder slot holds a new Player.
			ResetFielder(true);

			bowler = new GameObject.Player();
			var ball = GameObject.Ball.Instance(this);

			ball.Sheet = "ball";
			ball.Sprite = "ball";
			ball.Animation = "base";
			ball.Frame = 0;
			// Placed on the vertical axis at half of INNER_HEIGHT.
			ball.Position = new global::Cricket.Utility.Maths.Vector3D(0f, global::Utility.Graphics.OpenGL.INNER_HEIGHT / 2, 0f);

			// Set up referrals
			if ((mode == GameMode.Test && maxDays == 5) || // 5 Day tests have 2 referrals
				(mode == GameMode.OneDay && maximumOvers > 45) ||
				GameObject.OptionsManager.Instance.Reviews) // GO_CONFIG: Have referrals for lesser modes
			{
				// Both sides get 1 referral in a one-day game over 45 overs and 2 otherwise, for
				// example 2 in a T20 with the Reviews option on. When none of the conditions hold,
				// the referral arrays are left as the record already has them.
				for (int i = 0; i < 2; i++)
				{
					inningStatistics[inningNumber].ReferralsLeft[i] = mode == GameMode.OneDay ? 1 : 2;
					inningStatistics[inningNumber].ReferralsSuccessful[i] = 0;
					inningStatistics[inningNumber].ReferralsFailed[i] = 0;
					inningStatistics[inningNumber].Appeals[i] = 0;
				}
			}

			if (GameObject.TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
			{
				// Players without a description are skipped. In a Test after the first innings,
				// stamina rises by one up to a cap of 10, so 7 becomes 8 and 10 stays 10; in every
				// other case it is restored to 10. Rash is cleared in every case.
				for (int i = 0; i < Math.Min(Expected, GameObject.TeamManager.Instance.TeamList[BattingTeam].Players.Count); i++)
				{
                    if (mode == GameMode.Test && inningNumber > 0)
                    {
                        if (GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(GameObject.TeamManager.Instance.TeamList[BattingTeam].Players[i]))
                            GameObject.PlayerDescriptionManager.Instance.List[GameObject.TeamManager.Instance.TeamList[BattingTeam].Players[i]].Rash = 0;
                        if (GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(GameObject.TeamManager.Instance.TeamList[BattingTeam].Players[i]))
                            GameObject.PlayerDescriptionManager.Instance.List[GameObject.TeamManager.Instance.TeamList[BattingTeam].Players[i]].Stamina = Math.Min(10, GameObject.PlayerDescriptionManager.Instance.List[GameObject.TeamManager.Instance.TeamList[BattingTeam].Players[i]].Stamina + 1);
                    }
                    else
                    {
                        if (GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(GameObject.TeamManager.Instance.TeamList[BattingTeam].Players[i]))
                            GameObject.PlayerDescriptionManager.Instance.List[GameObject.TeamManager.Instance.TeamList[BattingTeam].Players[i]].Rash = 0;
                        if (GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(GameObject.TeamManager.Instance.TeamList[BattingTeam].Players[i]))
                            GameObject.PlayerDescriptionManager.Instance.List[GameObject.TeamManager.Instance.TeamList[BattingTeam].Players[i]].Stamina = 10;
                    }
                }
			}

			if (GameObject.TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
			{
				// Same reset for the bowling side, also limited to min(Expected, squad size)
				// players.
				for (int i = 0; i < Math.Min(Expected, GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players.Count); i++)
				{
                    if (mode == GameMode.Test && inningNumber > 0)
                    {
                        if (GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players[i]))
                            GameObject.PlayerDescriptionManager.Instance.List[GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players[i]].Stamina = Math.Min(10, GameObject.PlayerDescriptionManager.Instance.List[GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players[i]].Stamina + 1);
                        if (GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players[i]))
                            GameObject.PlayerDescriptionManager.Instance.List[GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players[i]].Rash = 0;
                    }
                    else
                    {
                        if (GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players[i]))
                            GameObject.PlayerDescriptionManager.Instance.List[GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players[i]].Stamina = 10;
                        if (GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players[i]))
                            GameObject.PlayerDescriptionManager.Instance.List[GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players[i]].Rash = 0;
                    }
				}
			}

            // Applied again because every actor was replaced above.
            if (mode == GameMode.Test)
            {
                for (int i = 0; i < Fielders; i++)
                {
                    if (fielder != null && fielder[i] != null)
                        fielder[i].Test = true;
                }

                if (batsman != null && batsman[0] != null)
                    batsman[0].Test = true;
                if (batsman != null && batsman[1] != null)
                    batsman[1].Test = true;

                if (bowler != null)
                    bowler.Test = true;

                if (wicketKeeper != null)
                    wicketKeeper.Test = true;
            }
            else
            {
                for (int i = 0; i < Fielders; i++)
                {
                    if (fielder != null && fielder[i] != null)
                        fielder[i].Test = false;
                }

                if (batsman != null && batsman[0] != null)
                    batsman[0].Test = false;
                if (batsman != null && batsman[1] != null)
                    batsman[1].Test = false;

                if (bowler != null)
                    bowler.Test = false;

                if (wicketKeeper != null)
                    wicketKeeper.Test = false;
			}
			NOPLn("HERE3");

        }

		/// <summary>
		/// NewInning clears this dictionary for each innings; the setter replaces it outright.
		/// </summary>
		public Dictionary<string, Boolean> FieldSet
		{
			get { return (fieldSet); }
			set { fieldSet = value; }
		}

		/// <summary>
		/// The game counts as finished once the state stack is empty.
		/// </summary>
		public Boolean Done { get { return state.Count == 0; } }

		/// <summary>
		/// Re-assert field to correct style / setup.
		/// </summary>
		public void ResetField()
		{
			// Without a pitch description the pitch keeps its current description.
			if (PitchDescription != null)
				GameObject.Pitch.Instance(this).Description = PitchDescription;
		}

		public void ResetCamera()
		{
			// An id of -1 or one past the end of the camera list is ignored; otherwise that
			// camera's Time restarts at 0.
			int id = GameObject.OptionsManager.Instance.Camera;
			if (id > -1 && id < GameObject.Config.CameraConfigManager.Instance.List.Count)
				GameObject.Config.CameraConfigManager.Instance.List[id].Time = 0f;
		}
	}
}
