/*
 * Restores a match from a line-based save file, writes match state out as text in two layouts, and
 * moves live actor state through a compact string. LoadGameFB reads one value per line in a fixed
 * sequence. Optional blocks are guarded by "1" flag lines, and tournament or series tables, player
 * statistics and, in career mode, whole player and team lists follow. It then closes the reader,
 * sets each actor's Test flag and calls the reset routines. Save and Serialize walk many of the
 * same fields but differ in grid layout, clouds, innings and pitch data. SerializeUpdate and
 * DeserializeUpdate must process the actors in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cricket.Main.GameObject;
using Cricket.Utility;

namespace Cricket.Main
{
	public partial class GameInstance
	{

		/// <summary>
		/// Loads a saved match from the asset named by filename. Every value sits on its own line
		/// and is read strictly in sequence, so a missing or extra line shifts every later field. A
		/// parse failure throws out of the method, and the finally block still closes the reader.
		/// </summary>
		public void LoadGameFB(string filename)
		{
			// Cleared before reading so that a file without tournament data does not leave an
			// earlier game marked finished; the tournament block below may set it again.
			isTournamentDone = false;
			isNetworked = false;
			isHosting = false;
			GameObject.PitchDescriptionManager.Instance.Load(APPFOLDER + Game.PitchesBDB);
			FastFileReader dat = new FastFileReader(Game.Asset(filename));
			try
			{
			// The version line is read only to move past it; its value is never checked.
			string version = dat.ReadLine();
			// Only a "1" on this flag line means the day, over, ball and rough-grid values follow.
			// Any other value skips them, so the next line read is the batting keeper.
			if (dat.ReadLine().CompareTo("1") == 0)
			{
				day = Int32.Parse(dat.ReadLine());
				over = Int32.Parse(dat.ReadLine());
				ballAge = Int32.Parse(dat.ReadLine());
				inningBreak = Int32.Parse(dat.ReadLine());
				lastInningBreak = Int32.Parse(dat.ReadLine());
				deteriorate = float.Parse(dat.ReadLine());
				// The rough grid is stored cell by cell, with a as the outer index and b as the
				// inner one. Each cell takes four lines: a float, an image index and two offsets.
				// With ROUGH_W 10 and ROUGH_H 8, for example, the block is 320 lines.
				for (int a = 0; a < ROUGH_W; a++)
				{
					for (int b = 0; b < ROUGH_H; b++)
					{
						rough[a, b] = float.Parse(dat.ReadLine());
						roughImg[a, b] = Int32.Parse(dat.ReadLine());
						roughOfs[a, b, 0] = Int32.Parse(dat.ReadLine());
						roughOfs[a, b, 1] = Int32.Parse(dat.ReadLine());
					}
				}
			}

			// Keepers go to the teams named by BattingTeam and BowlingTeam as they stand now,
			// before the optional blocks below can replace those names. Both names must already be
			// keys in the team list.
			TeamManager.Instance.TeamList[BattingTeam].Keeper = dat.ReadLine();
			TeamManager.Instance.TeamList[BowlingTeam].Keeper = dat.ReadLine();
			// Read takes its lines from the same reader, so it has to run here, between the keeper
			// lines and the team flags.
			Read(dat, 1000);
			// When flagged, the batting team name and exactly Expected player lines follow. The
			// team's player list is cleared first so that the file's list replaces it. Without the
			// flag no lines are consumed.
			if (dat.ReadLine().CompareTo("1") == 0)
			{
				BattingTeam = dat.ReadLine();
				GameObject.TeamManager.Instance.TeamList[BattingTeam].Players.Clear();
				for (int i = 0; i < Expected; i++)
				{
					GameObject.TeamManager.Instance.TeamList[BattingTeam].Players.Add(dat.ReadLine());
				}
			}
			// Same layout as the batting block, for the bowling side.
			if (dat.ReadLine().CompareTo("1") == 0)
			{
				BowlingTeam = dat.ReadLine();
				GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players.Clear();
				for (int i = 0; i < Expected; i++)
				{
					GameObject.TeamManager.Instance.TeamList[BowlingTeam].Players.Add(dat.ReadLine());
				}
			}
			// Exactly 22 stamina lines follow, each as "name,value"; "name,0.75" sets that
			// player's Stamina to 0.75. Each name must already be in the player list.
			for (int i = 0; i < 22; i++)
			{
				string input = dat.ReadLine();
				string[] parts = input.Split(',');
				GameObject.PlayerDescriptionManager.Instance.List[parts[0]].Stamina = float.Parse(parts[1]);
			}
			//Tournament
			string tValue = dat.ReadLine();
			// "1" marks a tournament, "2" a series and any other value neither, so at most one of
			// the two flags is true.
			isTournament = tValue.CompareTo("1") == 0;
			isSeries = tValue.CompareTo("2") == 0;

			if (isTournament || isSeries)
			{
				// A series carries one extra line, its game count, ahead of the fields it shares
				// with tournaments.
				if (isSeries)
				{
					seriesGames = Int32.Parse(dat.ReadLine());
				}
				tournamentLocation = dat.ReadLine();
				knockoutStage = Int32.Parse(dat.ReadLine());
				bestOf = Int32.Parse(dat.ReadLine());
				// Team tables are grouped: a group count, then for each group its name and team
				// count. Each team follows as name, control type, wins, losses, draws and a
				// counted list of results.
				int teamSize = Int32.Parse(dat.ReadLine());
				teams = new SortedDictionary<string, SortedDictionary<string, TournamentTeam>>();
				for (int i = 0; i < teamSize; i++)
				{
					string sgroup = dat.ReadLine();
					int groupSize = Int32.Parse(dat.ReadLine());
					teams.Add(sgroup, new SortedDictionary<string, TournamentTeam>());
					for (int j = 0; j < groupSize; j++)
					{
						string s = dat.ReadLine();
						TournamentTeam tt = new TournamentTeam(s, (TeamManager.Control)Int32.Parse(dat.ReadLine()));
						tt.Wins = Int32.Parse(dat.ReadLine());
						tt.Losses = Int32.Parse(dat.ReadLine());
						tt.Draws = Int32.Parse(dat.ReadLine());

						int resultSize = Int32.Parse(dat.ReadLine());
						for (int k = 0; k < resultSize; k++)
						{
							// The first line of each result is read and discarded. Two sides
							// follow, batting then bowling, each as name, runs, wickets and overs.
							// Two sides with the same name make the dictionary Add throw.
							string placeholder = dat.ReadLine();
							TournamentResult tr = new TournamentResult();
							string batTeam = dat.ReadLine();
							tr.Runs.Add(batTeam, Int32.Parse(dat.ReadLine()));
							tr.Wickets.Add(batTeam, Int32.Parse(dat.ReadLine()));
							tr.Overs.Add(batTeam, float.Parse(dat.ReadLine()));

							string bowlTeam = dat.ReadLine();
							tr.Runs.Add(bowlTeam, Int32.Parse(dat.ReadLine()));
							tr.Wickets.Add(bowlTeam, Int32.Parse(dat.ReadLine()));
							tr.Overs.Add(bowlTeam, float.Parse(dat.ReadLine()));
							tt.Result.Add(tr);
						}

						// A team name repeated within a group makes this Add throw, as does a
						// repeated group name above.
						teams[sgroup].Add(s, tt);
					}
				}

				// Fixtures use the same grouped layout, with four lines per match: first team,
				// second team, time and venue.
				teamSize = Int32.Parse(dat.ReadLine());
				fixture = new Dictionary<string, List<TournamentFixture>>();
				for (int i = 0; i < teamSize; i++)
				{
					string sgroup = dat.ReadLine();
					int groupSize = Int32.Parse(dat.ReadLine());
					fixture.Add(sgroup, new List<TournamentFixture>());
					for (int j = 0; j < groupSize; j++)
					{
						string first = dat.ReadLine();
						string second = dat.ReadLine();
						int time = Int32.Parse(dat.ReadLine());
						string loc = dat.ReadLine();
						TournamentFixture tf = new TournamentFixture(sgroup, first, second, this);
						tf.Time = time;
						tf.Venue = loc;
						fixture[sgroup].Add(tf);
					}
				}

				// Game numbers are a counted list of name and number pairs.
				teamSize = Int32.Parse(dat.ReadLine());
				gameNumber = new Dictionary<string, int>();
				for (int i = 0; i < teamSize; i++)
				{
					string s = dat.ReadLine();
					gameNumber.Add(s, Int32.Parse(dat.ReadLine()));
				}
				TournamentKnockout = Int32.Parse(dat.ReadLine()) == 1;
				tournamentTeams = Int32.Parse(dat.ReadLine());
				pools = Int32.Parse(dat.ReadLine());
				// An empty line means there is no current fixture, and none of its following lines
				// are present. Otherwise this name fills the argument the fixture loop uses for
				// the group, and two team lines, a time and a venue follow.
				string fName = dat.ReadLine();
				if (fName.Length > 0)
				{
					currentFixture = new TournamentFixture(fName, dat.ReadLine(), dat.ReadLine(), this);
					currentFixture.Time = Int32.Parse(dat.ReadLine());
					currentFixture.Venue = dat.ReadLine();
				}

				tournamentWinner = dat.ReadLine();
				// This can mark the tournament finished, overriding the reset at the start of the
				// method.
				isTournamentDone = dat.ReadLine().CompareTo("1") == 0;
				tournamentStage = (TournamentStages)Int32.Parse(dat.ReadLine());
				teamSize = Int32.Parse(dat.ReadLine());
				tournamentResult = new List<string>();
				for (int i = 0; i < teamSize; i++)
				{
					tournamentResult.Add(dat.ReadLine());
				}


				// Player statistics are a count, then for each player a name line and 23 value
				// lines in fixed order. The ninth value line is a 1 or 0 not-out flag that is
				// trimmed before parsing.
				teamSize = Int32.Parse(dat.ReadLine());
				for (int i = 0; i < teamSize; i++)
				{
					string playerName = dat.ReadLine();
					// Only a name already in the player list has its 23 stat lines applied here. For
					// any other name those lines are read and discarded, so the next loop pass still
					// starts at a player name.
					if (GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(playerName))
					{
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Runs = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].BallsFaced = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Fours = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Sixes = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Hundreds = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Fifties = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].NotOuts = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].HighestScore = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].HighestNotOut = Int32.Parse(dat.ReadLine().Trim()) == 1;
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Innings = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].RunsConceded = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Wickets = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Balls = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].MostWickets = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].MostRuns = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].FourWicketHauls = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].FiveWicketHauls = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].TenWicketHauls = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Catches = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Runouts = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].Stumpings = Int32.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].BattingForm = float.Parse(dat.ReadLine());
						GameObject.PlayerDescriptionManager.Instance.List[playerName].BowlingForm = float.Parse(dat.ReadLine());
					}
					else
					{
						for (int skip = 0; skip < 23; skip++)
							dat.ReadLine();
					}
				}
			}

			// The second innings slot is touched only when inningNumber, as left by the reads
			// above, is above zero.
			inningStatistics[0].OverEnd = false;
			if (inningNumber > 0)
			{
				inningStatistics[1].OverEnd = false;
			}

			started = true;

			// In career mode the player and team dictionaries are replaced with new empty ones.
			// They are rebuilt only from the counted records at the end of the file, so entries
			// filled earlier in this method are not carried over. FixCareerPlayer and
			// AssignPreferredBattingOrders run only after both lists are complete.
			if (IsCareer)
			{
				GameObject.PlayerDescriptionManager.Instance.List = new System.Collections.Generic.Dictionary<string, GameObject.PlayerDescription>();
				GameObject.TeamManager.Instance.TeamList = new System.Collections.Generic.Dictionary<string, GameObject.Team>();
				int PlayerListSize = Int32.Parse(dat.ReadLine());
				for (int l = 0; l < PlayerListSize; l++)
				{
					GameObject.PlayerDescriptionManager.Instance.LoadSingle(dat, this);
				}

				int TeamListSize = Int32.Parse(dat.ReadLine());
				for (int l = 0; l < TeamListSize; l++)
				{
					GameObject.TeamManager.Instance.LoadSingle(dat);
				}

				GameObject.PlayerDescriptionManager.Instance.FixCareerPlayer();
				GameObject.PlayerDescriptionManager.Instance.AssignPreferredBattingOrders();
			}
			}
			finally
			{
				dat.Close();
			}

			// Everything from here runs after the reader is closed, and only if every read
			// succeeded, since an exception skips it.
			FieldSet.Clear();
			// Each present actor's Test flag is set to whether the mode is Test. A null array or
			// entry is skipped rather than failing.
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

			ResetStumps();
			ResetField();
			ResetBowler();
			ResetBall(false);
			ResetKeeper();
			ResetFielder(true);
			ResetUmpires();
			ResetCamera();
			ResetBatsman();

			// Set last, so any value left by the reads or resets above is replaced with -1.
			dlTargetRuns = -1;
		}

		/// <summary>
		/// Writes the live actors into one string in a fixed order: both batsmen, bowler, keeper,
		/// each fielder, the ball, then both stumps. DeserializeUpdate reads in this same order, so
		/// both ends need the same Fielders count, and any change here must be made there too.
		/// Every actor must be non-null.
		/// </summary>
		public string SerializeUpdate()
		{
			StringBuilder builder = new StringBuilder();

			batsman[0].Serialize(builder);
			batsman[1].Serialize(builder);
			bowler.Serialize(builder);
			wicketKeeper.Serialize(builder);
			for (int j = 0; j < Fielders; j++)
			{
				fielder[j].Serialize(builder);
			}
			GameObject.Ball.Instance(this).Serialize(builder);
			stump[0].Serialize(builder);
			stump[1].Serialize(builder);

			string result = builder.ToString();
			builder = null;
			return result;
		}

		/// <summary>
		/// Applies a string from SerializeUpdate to the existing actors. Each Deserialize call
		/// consumes its own part of the shared reader, so this sequence must mirror the writer's.
		/// </summary>
		public void DeserializeUpdate(string update)
		{
			StringReader dat = new StringReader(update);

			batsman[0].Deserialize(dat);
			batsman[1].Deserialize(dat);
			bowler.Deserialize(dat);
			wicketKeeper.Deserialize(dat);
			for (int j = 0; j < Fielders; j++)
			{
				fielder[j].Deserialize(dat);
			}
			GameObject.Ball.Instance(this).Deserialize(dat);
			stump[0].Deserialize(dat);
			stump[1].Deserialize(dat);

			dat.Close();
		}

		/// <summary>
		/// Writes match state to an open writer without closing it. A count precedes every list and
		/// a 1 or 0 flag line precedes most optional blocks, so a reader can tell how many lines
		/// follow.
		/// </summary>
		public void Save(StreamWriter dat)
		{
			//Water
			dat.WriteLine(GameObject.Field.RROWS);
			dat.WriteLine(GameObject.Field.RCOLUMNS);
			// All water values go on one line, each followed by ';'. Rows are the outer loop and
			// columns the inner, and GetWater takes the column first. With 2 rows and 3 columns
			// the line holds six values.
			StringBuilder serialized = new StringBuilder();
			for (int i = 0; i < GameObject.Field.RROWS; i++)
			{
				for (int j = 0; j < GameObject.Field.RCOLUMNS; j++)
				{
					serialized.Append((GameObject.Field.Instance(this).GetWater(j, i)).ToString() + ";");
				}
			}
			dat.WriteLine(serialized);

			// Cloud data is written behind a 1 flag only when the clouds object and all three maps
			// exist; otherwise only a 0 line is written.
			if (clouds != null && clouds.map1 != null && clouds.map2 != null && clouds.map3 != null)
			{
				dat.WriteLine(1);
				//clouds
				dat.WriteLine("A");
				// Each map is written as its length line, then every element cast to a char with
				// no separators, then a line break. A map of length 4 becomes a "4" line followed
				// by a four-character line.
				dat.WriteLine(clouds.map1.Length);
				for (int i = 0; i < clouds.map1.Length; i++)
				{
					dat.Write((char)clouds.map1[i]);
				}
				dat.WriteLine("");
				dat.WriteLine(clouds.map2.Length);
				for (int i = 0; i < clouds.map2.Length; i++)
				{
					dat.Write((char)clouds.map2[i]);
				}

				dat.WriteLine("");
				dat.WriteLine(clouds.map3.Length);
				for (int i = 0; i < clouds.map3.Length; i++)
				{
					dat.Write((char)clouds.map3[i]);
				}
				dat.WriteLine("");
				dat.WriteLine(clouds.Time1);
				dat.WriteLine(clouds.Time2);
				dat.WriteLine(clouds.Time3);
				dat.WriteLine(clouds.Time4);
				dat.WriteLine(clouds.RainDensity);
				dat.WriteLine(clouds.ChanceRain);
				// Booleans are written as 1 or 0.
				dat.WriteLine(clouds.IsDangerous ? 1 : 0);

				dat.WriteLine(clouds.StartTime);
				dat.WriteLine(clouds.StopTime);
				dat.WriteLine(clouds.TotalTimeLost);
				dat.WriteLine(clouds.CheckTimeLost ? 1 : 0);
				dat.WriteLine(clouds.LastProbability);
				dat.WriteLine(clouds.RainProbability);
			}
			else
				dat.WriteLine(0);

			dat.WriteLine(dlTargetRuns);
			dat.WriteLine(oldMaximumOvers);
			dat.WriteLine(maximumOvers);
			dat.WriteLine(abandonOvers);
			// origSlogOver and origFieldRestrictions are each written as a count, then for each
			// entry its length and one line per element. An entry of length 2 therefore takes
			// three lines.
			dat.WriteLine(origSlogOver.Count);
			for (int i = 0; i < origSlogOver.Count; i++)
			{
				dat.WriteLine(origSlogOver[i].Length);
				for (int j = 0; j < origSlogOver[i].Length; j++)
				{
					dat.WriteLine(origSlogOver[i][j]);
				}
			}

			dat.WriteLine(origFieldRestrictions.Count);
			for (int i = 0; i < origFieldRestrictions.Count; i++)
			{
				dat.WriteLine(origFieldRestrictions[i].Length);
				for (int j = 0; j < origFieldRestrictions[i].Length; j++)
				{
					dat.WriteLine(origFieldRestrictions[i][j]);
				}
			}

			// -1 replaces the innings data when there are no statistics, the first slot is null or
			// inningNumber is -1.
			if (inningStatistics == null || inningStatistics.Length == 0 || inningStatistics[0] == null || inningNumber == -1)
			{
				dat.WriteLine(-1);
			}
			else
			{
				// inningNumber is lowered for the moment to the last slot that exists and is
				// non-null, stopping once it falls below 1, and is restored afterwards. With
				// inningNumber 3 and slots [a, b, null, null], it drops to 1, writes 1 and saves
				// slots 0 and 1.
				int inningOld = inningNumber;
				while (inningNumber > inningStatistics.Length - 1 || inningStatistics[inningNumber] == null)
				{
					inningNumber--;
					if (inningNumber < 1)
						break;
				}
				dat.WriteLine(inningNumber);
				for (int i = 0; i <= inningNumber; i++)
					inningStatistics[i].Save(dat);
				inningNumber = inningOld;
			}
			// Test matches write a code chosen by maxDays: 5 writes 3, 4 writes 12, 3 writes 11
			// and 2 writes 10; any other day count writes no line. Other modes write Split when
			// isSplit is set, else the mode's integer value.
			if (mode == GameMode.Test)
			{
				if (maxDays == 5)
					dat.WriteLine(3);
				else if (maxDays == 4)
					dat.WriteLine(12);
				else if (maxDays == 3)
					dat.WriteLine(11);
				else if (maxDays == 2)
					dat.WriteLine(10);
			}
			else
			{
				if (isSplit)
					dat.WriteLine((int)GameMode.Split);
				else
					dat.WriteLine((int)mode);
			}

			// A tournament hub has no fielders before its first match: none are written, as the reader allows.
			dat.WriteLine(fielder == null ? 0 : fielder.Length);
			for (int j = 0; fielder != null && j < fielder.Length; j++)
			{
				dat.WriteLine(fielder[j].Name);
				// Positions are written as "X,Y,Z" on one line, the current position before the
				// original one.
				dat.WriteLine(fielder[j].Position.X + "," + fielder[j].Position.Y + "," + fielder[j].Position.Z);
				dat.WriteLine(fielder[j].OriginalPosition.X + "," + fielder[j].OriginalPosition.Y + "," + fielder[j].OriginalPosition.Z);
			}
			// Keeper, bowler and the batsman pair each get a 1 flag plus name, position and
			// original position, or a lone 0. The batsman block writes both batsmen, three lines
			// each.
			if (wicketKeeper != null)
			{
				dat.WriteLine(1);
				dat.WriteLine(wicketKeeper.Name);
				dat.WriteLine(wicketKeeper.Position.X + "," + wicketKeeper.Position.Y + "," + wicketKeeper.Position.Z);
				dat.WriteLine(wicketKeeper.OriginalPosition.X + "," + wicketKeeper.OriginalPosition.Y + "," + wicketKeeper.OriginalPosition.Z);
			}
			else
				dat.WriteLine(0);

			if (bowler != null)
			{
				dat.WriteLine(1);
				dat.WriteLine(bowler.Name);
				dat.WriteLine(bowler.Position.X + "," + bowler.Position.Y + "," + bowler.Position.Z);
				dat.WriteLine(bowler.OriginalPosition.X + "," + bowler.OriginalPosition.Y + "," + bowler.OriginalPosition.Z);
			}
			else
				dat.WriteLine(0);

			if (batsman != null)
			{
				dat.WriteLine(1);
				dat.WriteLine(batsman[0].Name);
				dat.WriteLine(batsman[0].Position.X + "," + batsman[0].Position.Y + "," + batsman[0].Position.Z);
				dat.WriteLine(batsman[0].OriginalPosition.X + "," + batsman[0].OriginalPosition.Y + "," + batsman[0].OriginalPosition.Z);
				dat.WriteLine(batsman[1].Name);
				dat.WriteLine(batsman[1].Position.X + "," + batsman[1].Position.Y + "," + batsman[1].Position.Z);
				dat.WriteLine(batsman[1].OriginalPosition.X + "," + batsman[1].OriginalPosition.Y + "," + batsman[1].OriginalPosition.Z);
			}
			else
				dat.WriteLine(0);

			// The pitch block needs both the game's PitchDescription and the pitch instance's
			// description. Its name comes from the former, while weather and surface values come
			// from the latter, with an "A" line between the two groups. If either is missing, one
			// empty line is written and the time and team names are left out.
			if (PitchDescription != null && Pitch.Instance(this).Description != null)
			{
				dat.WriteLine(PitchDescription.Name);
				dat.WriteLine(Pitch.Instance(this).Description.Temperature);
				dat.WriteLine(Pitch.Instance(this).Description.Humidity);
				dat.WriteLine(Pitch.Instance(this).Description.Wind.X + "," + Pitch.Instance(this).Description.Wind.Y);
				dat.WriteLine("A");

				dat.WriteLine(Pitch.Instance(this).Description.Bounce);
				dat.WriteLine(Pitch.Instance(this).Description.Swing);
				dat.WriteLine(Pitch.Instance(this).Description.Seam);
				dat.WriteLine(Pitch.Instance(this).Description.Spin);
				dat.WriteLine(Pitch.Instance(this).Description.Deteriorate);
				dat.WriteLine(TimeManager.Instance.Time(this));
				dat.WriteLine(BattingTeam);
				dat.WriteLine(BowlingTeam);
			}
			else
				dat.WriteLine();

			// Control types are written as a count, then for each team a name line and its integer
			// value.
			dat.WriteLine(TeamManager.Instance.Controls.Keys.Count);
			foreach (string name in TeamManager.Instance.Controls.Keys)
			{
				dat.WriteLine(name);
				dat.WriteLine((int)TeamManager.Instance.Controls[name]);
			}
		}

		/// <summary>
		/// Appends a line-based snapshot close to Save's but laid out differently. The water grid
		/// uses ROWS and COLUMNS, one value per line, with GetWater taking the row first, and there
		/// is no cloud block. Innings are written up to inningNumber without Save's walk-back, so
		/// every slot through it must be non-null. The mode is written as its plain integer.
		/// </summary>
		public void Serialize(StringBuilder dat)
		{
			for (int i = 0; i < GameObject.Field.ROWS; i++)
			{
				for (int j = 0; j < GameObject.Field.COLUMNS; j++)
				{
					dat.AppendLine((GameObject.Field.Instance(this).GetWater(i, j)).ToString());
				}
			}
			dat.AppendLine((dlTargetRuns).ToString());
			dat.AppendLine((oldMaximumOvers).ToString());
			dat.AppendLine((maximumOvers).ToString());
			dat.AppendLine((abandonOvers).ToString());
			dat.AppendLine((origSlogOver.Count).ToString());
			for (int i = 0; i < origSlogOver.Count; i++)
			{
				dat.AppendLine((origSlogOver[i].Length).ToString());
				for (int j = 0; j < origSlogOver[i].Length; j++)
				{
					dat.AppendLine((origSlogOver[i][j]).ToString());
				}
			}

			dat.AppendLine((origFieldRestrictions.Count).ToString());
			for (int i = 0; i < origFieldRestrictions.Count; i++)
			{
				dat.AppendLine((origFieldRestrictions[i].Length).ToString());
				for (int j = 0; j < origFieldRestrictions[i].Length; j++)
				{
					dat.AppendLine((origFieldRestrictions[i][j]).ToString());
				}
			}

			dat.AppendLine((inningNumber).ToString());
			for (int i = 0; i <= inningNumber; i++)
				inningStatistics[i].Serialize(dat);
			dat.AppendLine(((int)mode).ToString());
			// fielder must be non-null here, unlike in Save.
			dat.AppendLine(fielder.Length.ToString());
			for (int j = 0; j < fielder.Length; j++)
			{
				dat.AppendLine(fielder[j].Name);
				dat.AppendLine(fielder[j].Position.X + "," + fielder[j].Position.Y + "," + fielder[j].Position.Z);
				dat.AppendLine(fielder[j].OriginalPosition.X + "," + fielder[j].OriginalPosition.Y + "," + fielder[j].OriginalPosition.Z);
			}
			if (wicketKeeper != null)
			{
				dat.AppendLine((1).ToString());
				dat.AppendLine(wicketKeeper.Name);
				dat.AppendLine(wicketKeeper.Position.X + "," + wicketKeeper.Position.Y + "," + wicketKeeper.Position.Z);
				dat.AppendLine(wicketKeeper.OriginalPosition.X + "," + wicketKeeper.OriginalPosition.Y + "," + wicketKeeper.OriginalPosition.Z);
			}
			else
				dat.AppendLine((0).ToString());

			if (bowler != null)
			{
				dat.AppendLine((1).ToString());
				dat.AppendLine(bowler.Name);
				dat.AppendLine(bowler.Position.X + "," + bowler.Position.Y + "," + bowler.Position.Z);
				dat.AppendLine(bowler.OriginalPosition.X + "," + bowler.OriginalPosition.Y + "," + bowler.OriginalPosition.Z);
			}
			else
				dat.AppendLine((0).ToString());

			if (batsman != null)
			{
				dat.AppendLine((1).ToString());
				dat.AppendLine(batsman[0].Name);
				dat.AppendLine(batsman[0].Position.X + "," + batsman[0].Position.Y + "," + batsman[0].Position.Z);
				dat.AppendLine(batsman[0].OriginalPosition.X + "," + batsman[0].OriginalPosition.Y + "," + batsman[0].OriginalPosition.Z);
				dat.AppendLine(batsman[1].Name);
				dat.AppendLine(batsman[1].Position.X + "," + batsman[1].Position.Y + "," + batsman[1].Position.Z);
				dat.AppendLine(batsman[1].OriginalPosition.X + "," + batsman[1].OriginalPosition.Y + "," + batsman[1].OriginalPosition.Z);
			}
			else
				dat.AppendLine((0).ToString());

			// Only PitchDescription is checked, yet the pitch instance's description is read, so
			// it must exist too. A missing Wind is written as "0,0".
			if (PitchDescription != null)
			{
				dat.AppendLine(PitchDescription.Name);
				dat.AppendLine((Pitch.Instance(this).Description.Temperature).ToString());
				dat.AppendLine((Pitch.Instance(this).Description.Humidity).ToString());
				if (Pitch.Instance(this).Description.Wind != null)
					dat.AppendLine(Pitch.Instance(this).Description.Wind.X + "," + Pitch.Instance(this).Description.Wind.Y);
				else
					dat.AppendLine("0,0");
			}
			else
				dat.AppendLine();
			// Time, team names and the toss winner are written whether or not a pitch exists,
			// unlike in Save.
			dat.AppendLine((TimeManager.Instance.Time(this)).ToString());
			dat.AppendLine(BattingTeam);
			dat.AppendLine(BowlingTeam);
			dat.AppendLine(WonToss);

			dat.AppendLine((TeamManager.Instance.Controls.Keys.Count).ToString());
			foreach (string name in TeamManager.Instance.Controls.Keys)
			{
				dat.AppendLine(name);
				dat.AppendLine(((int)TeamManager.Instance.Controls[name]).ToString());
			}

		}
	}
}
