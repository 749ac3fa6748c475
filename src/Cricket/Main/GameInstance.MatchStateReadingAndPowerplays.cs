/*
 * Restores a saved match from line-based text and answers powerplay and fielding-restriction
 * questions during play. Read and Deserialize walk two different text layouts in a fixed order:
 * water grid, weather, over limits, restriction tables, innings, players, pitch and team controls,
 * so every value must appear in that order. Both write the shared field, pitch, team and time
 * singletons as they go. FixField, the Must/Can powerplay checks and IsPowerplay all key off the
 * current innings' over count, compared against the over-window tables.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Utility;
using Cricket.Utility.Maths;

namespace Cricket.Main {
	public partial class GameInstance {

		/// <summary>
		/// version picks the layout: files newer than 2704 store the water grid size in their first
		/// two lines, and older files always use a 60 by 60 grid.
		/// </summary>
		public void Read(FastFileReader dat, int version = 1000) {
			//First load in the bouncing data
			if(version > 1000 && version < 2705) {
				Field.RROWS = 60;
				Field.RCOLUMNS = 60;
			} else if (version > 2704) {
				Field.RROWS = Int32.Parse(dat.ReadLine());
				Field.RCOLUMNS = Int32.Parse(dat.ReadLine());
			} else {
				Field.RROWS = 60;
				Field.RCOLUMNS = 60;
			}
			
			string line = dat.ReadLine();
			string[] spl = line.Split(';');
			// All water values sit on one semicolon-separated line; the check casts to long so a
			// huge row count times column count cannot overflow, and it accepts extra entries but
			// throws when fewer than rows times columns (3600 for 60 by 60) are present.
			if (Field.RROWS < 0 || Field.RCOLUMNS < 0 || (long)Field.RROWS * Field.RCOLUMNS > spl.Length) {
				throw new InvalidDataException("Field size does not match the stored water data.");
			}

			Field.Instance(this).water = new float[Field.RROWS, Field.RCOLUMNS];
			
			// The old reflection texture is deleted through OpenGL ES 1.1 before the reference is
			// nulled, so its GL handle is released and not lost.
			if (Field.Instance(this).reflectionTexture != null) {
				OpenTK.Graphics.ES11.GL.DeleteTextures(1, Field.Instance(this).reflectionTexture);
				Field.Instance(this).reflectionTexture = null;
			}
			
			for(int y = 0; y < Field.RROWS; y++) {
				for(int x = 0; x < Field.RCOLUMNS; x++) {
					// Entries are row-major: with 60 columns, x = 3 and y = 2 read entry 3 + 2 *
					// 60 = 123.
					Field.Instance(this).SetWater(x,y, Single.Parse(spl[x + y * Field.RCOLUMNS]));
				}
			}

			// A "1" here means a weather block follows; otherwise every cloud value below stays
			// zero and no cloud lines are consumed.
			bool hasCloud = Int32.Parse(dat.ReadLine()) == 1;
			float time1 = 0f;
			float time2 = 0f;
			float time3 = 0f;
			float time4 = 0f;
			int rainDensity = 0;
			float chanceRain = 0f;
			float startTime = 0f;
			float stopTime = 0f;
			float totalTimeLost = 0f;
			bool CheckTimeLost = false;
			float lastProbability = 0f;
			float rainProbability = 0f;
			
			byte [] cloudBytes  = null;
			byte [] rainbowBytes  = null;
			byte [] rainCloudBytes =  null;
			int length;

			if (hasCloud) {
				string firstCloudLine = dat.ReadLine();
				// An "A" line marks three length-prefixed raw byte maps; without it the line is
				// already the first time value, so both layouts end in the same sequence of lines.
				if (firstCloudLine == "A") {
					length = Int32.Parse(dat.ReadLine());
					cloudBytes = new byte[length];
					
					for (int i = 0; i < length; i++) {
						// Bytes are read one character at a time, and the ReadLine after each map
						// discards the rest of that line before the next length.
						cloudBytes[i] = (byte)dat.Read();
					}
					dat.ReadLine();
					length = Int32.Parse(dat.ReadLine());
					rainbowBytes = new byte[length];
					
					for (int i = 0; i < length; i++) {
						rainbowBytes[i] = (byte)dat.Read();
					}

					dat.ReadLine();
					length = Int32.Parse(dat.ReadLine());
					rainCloudBytes = new byte[length];
					
					for (int i = 0; i < length; i++) {
						rainCloudBytes[i] = (byte)dat.Read();
					}

					dat.ReadLine();
					time1 = Single.Parse(dat.ReadLine());

				} else {
					time1 = Single.Parse(firstCloudLine);
				}
				time2 = Single.Parse(dat.ReadLine());
				time3 = Single.Parse(dat.ReadLine());
				time4 = Single.Parse(dat.ReadLine());
				rainDensity = Int32.Parse(dat.ReadLine());
				chanceRain = Single.Parse(dat.ReadLine());
				// This line is read and thrown away to stay aligned with the layout.
				dat.ReadLine();
				startTime = Single.Parse(dat.ReadLine());
				stopTime = Single.Parse(dat.ReadLine());
				totalTimeLost = Single.Parse(dat.ReadLine());
				// CompareTo returning 0 means the line is exactly "1".
				CheckTimeLost = dat.ReadLine().CompareTo("1") == 0;
				lastProbability = Single.Parse(dat.ReadLine());
				rainProbability = Single.Parse(dat.ReadLine());
			}

			dlTargetRuns = Int32.Parse(dat.ReadLine());
			
			oldMaximumOvers = Int32.Parse(dat.ReadLine());

			maximumOvers = Int32.Parse(dat.ReadLine());
			
			abandonOvers = Int32.Parse(dat.ReadLine());
			// maximumOvers is saved here and written back after the innings and Mode steps, so
			// whatever those steps do to it, the file's value wins.
			int m = maximumOvers;
			// Each table is a count of entries, then for each entry its length and that many
			// integers, one per line.
			int count = Int32.Parse(dat.ReadLine());
			origSlogOver = new List<int[]>();
			for(int a = 0; a < count; a++) {
				length = Int32.Parse(dat.ReadLine());
				int [] oc = new int[length];
				for(int i = 0; i < length; i++) {
					oc[i] = Int32.Parse(dat.ReadLine());
				}
				origSlogOver.Add(oc);
			}
			count = Int32.Parse(dat.ReadLine());
			origFieldRestrictions = new List<int[]>();
			for(int a = 0; a < count; a++) {
				length = Int32.Parse(dat.ReadLine());
				int [] oc = new int[length];
				for(int i = 0; i < length; i++) {
					oc[i] = Int32.Parse(dat.ReadLine());
				}
				origFieldRestrictions.Add(oc);
			}
			
			inningNumber = Int32.Parse(dat.ReadLine());
			
			bool emptyInningStatistics = false;
			inningStatistics = new InningStatistics[4];
			// Valid inning numbers are -1 to 3; -1 means no innings yet, so one empty record is
			// placed in slot 0 and none are read, while 1 reads records into slots 0 and 1.
			if (inningNumber < -1 || inningNumber >= inningStatistics.Length) {
				throw new InvalidDataException("Invalid inning number.");
			}
			if(inningNumber == -1) {
				inningStatistics[0] = new InningStatistics(this);
				emptyInningStatistics = true;
			}
			if(!emptyInningStatistics) {
				for(int i = 0; i <= inningNumber; i++) {
					InningStatistics inningStat = new InningStatistics(this);
					inningStat.Read(dat, version);
					inningStatistics[i] = inningStat;
				}
			}
			
			int currentMode = Int32.Parse(dat.ReadLine());
			Mode = (GameMode)currentMode;
			maximumOvers = m;
			
			// get the fielders and positions
			length = Int32.Parse(dat.ReadLine());
			// A fresh fielder array is built here, so earlier fielders are replaced; a length of 0
			// leaves the previous array untouched.
			if (length > 0) {
				fielder = new Player[length];
				for(int i = 0; i < length; i++) {
					fielder[i] = new Player();
					fielder[i].Name = dat.ReadLine();
					string[] toBreak = dat.ReadLine().Split(',');
					fielder[i].Position = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
					toBreak = dat.ReadLine().Split(',');
					fielder[i].OriginalPosition = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				}
			}
			
			//get the wicketkeeper and his position
			length = Int32.Parse(dat.ReadLine());
			// A nonzero count acts only as a presence flag: a name and two comma-separated x,y,z
			// lines follow.
			if (length != 0) {
				if(wicketKeeper == null)
					wicketKeeper = new Player();
				wicketKeeper.Name = dat.ReadLine();
				// BowlingTeam here still holds the value from before this load, because the file's
				// team names are read later; the keeper is only filled in when that team has none.
				if(BowlingTeam != null && TeamManager.Instance.TeamList.ContainsKey(BowlingTeam)) {
					if(TeamManager.Instance.TeamList[BowlingTeam].Keeper == null || String.IsNullOrEmpty(TeamManager.Instance.TeamList[BowlingTeam].Keeper)) {
						TeamManager.Instance.TeamList[BowlingTeam].Keeper = wicketKeeper.Name;
					}
				}
				string[] toBreak = dat.ReadLine().Split(',');
				wicketKeeper.Position = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				toBreak = dat.ReadLine().Split(',');
				wicketKeeper.OriginalPosition = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
			}
			
			// get the bowler and his position
			length = Int32.Parse(dat.ReadLine());
			if (length != 0) {
				if(bowler == null)
					bowler = new Player();
				bowler.Name = dat.ReadLine();
				string[] toBreak = dat.ReadLine().Split(',');
				bowler.Position = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				toBreak = dat.ReadLine().Split(',');
				bowler.OriginalPosition = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				Bowler.Name = bowler.Name;
			}
			
			// get the batsman and his position
			length = Int32.Parse(dat.ReadLine());
			// Both batsmen are always replaced with new players, even if the array already
			// existed.
			if (length != 0) {
				if (batsman == null) {
					batsman = new Player[2];
				}

				batsman[0] = new Player();
				batsman[1] = new Player();

				batsman[0].Name = dat.ReadLine();
				string[] toBreak = dat.ReadLine().Split(',');
				batsman[0].Position = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				toBreak = dat.ReadLine().Split(',');
				batsman[0].OriginalPosition = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				batsman[1].Name = dat.ReadLine();
				toBreak = dat.ReadLine().Split(',');
				batsman[1].Position = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				toBreak = dat.ReadLine().Split(',');
				batsman[1].OriginalPosition = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
			}
			
			// get the pitch description
			string myPitch = dat.ReadLine();
			// An empty pitch line skips the whole pitch block, including time, team names and
			// cloud setup.
			if(myPitch.Length > 0) {
				// Assigning PitchDescription also copies its boundary sizes into the field; an
				// unknown pitch name fails in the dictionary lookup.
				PitchDescription = PitchDescriptionManager.Instance.List[myPitch];
				Pitch.Instance(this).Description = PitchDescription;
				Pitch.Instance(this).Description.Temperature = Single.Parse(dat.ReadLine());
				Pitch.Instance(this).Description.Humidity = Single.Parse(dat.ReadLine());
				myPitch = dat.ReadLine();
				string[] s = myPitch.Split(',');
				// Only two wind components are stored; the vertical one is always zero.
				Pitch.Instance(this).Description.Wind = new Vector3D(Single.Parse(s[0]), Single.Parse(s[1]), 0f);
				
				string bvsds = dat.ReadLine();
				// As with the clouds, "A" marks five pitch values before the time line; otherwise
				// this line is the time.
				if(bvsds == "A") {
					Pitch.Instance(this).Description.Bounce = Single.Parse(dat.ReadLine());
					Pitch.Instance(this).Description.Swing = Single.Parse(dat.ReadLine());
					Pitch.Instance(this).Description.Seam = Single.Parse(dat.ReadLine());
					Pitch.Instance(this).Description.Spin = Single.Parse(dat.ReadLine());
					Pitch.Instance(this).Description.Deteriorate = Single.Parse(dat.ReadLine());
					TimeManager.Instance.Time(this, Single.Parse(dat.ReadLine()));
				} else {
					TimeManager.Instance.Time(this, Single.Parse(bvsds));
				}
				BattingTeam = dat.ReadLine();
				BowlingTeam = dat.ReadLine();
				if(TeamManager.Instance.TeamList.ContainsKey(BowlingTeam)) {
					// Now that the file's bowling team is known, its keeper is overwritten with
					// the loaded keeper name, unlike the guarded fill earlier.
					TeamManager.Instance.TeamList[BowlingTeam].Keeper = WicketKeeper.Name;
				}

				// Weather is rebuilt only outside tournaments; the old clouds are stopped before
				// being replaced, and byte maps are only assigned when the file supplied them.
				if(Pitch.Instance(this).Description != null && !IsTournament) {
					if (clouds != null) {
						clouds.Stop();
					}

					clouds = new Clouds();
					clouds.Time1 = time1;
					clouds.Time2 = time2;
					clouds.Time3 = time3;
					clouds.Time4 = time4;
					clouds.RainDensity = rainDensity;
					clouds.ChanceRain = chanceRain;
					clouds.StartTime = startTime;
					clouds.StopTime = stopTime;
					clouds.TotalTimeLost = totalTimeLost;
					clouds.CheckTimeLost = CheckTimeLost;
					clouds.LastProbability = lastProbability;
					clouds.RainProbability = rainProbability;

					if (cloudBytes != null)
						clouds.map1 = cloudBytes;

					if (rainbowBytes != null)
						clouds.map2 = rainbowBytes;

					if (rainCloudBytes != null)
						clouds.map3 = rainCloudBytes;

					clouds.firstRun = true;
				}
				
			}
			
			// get the team controls
			length = Int32.Parse(dat.ReadLine());
			// Controls are cleared first, so settings from a previous match do not stay next to
			// the loaded ones.
			TeamManager.Instance.Controls.Clear();
			for(int a = 0; a < length; a++) {
				string tName = dat.ReadLine();
				int control = Int32.Parse(dat.ReadLine());
				TeamManager.Instance.Set(tName, (TeamManager.Control)control);
			}
			
			// For a tournament or series with no innings played, inningNumber is forced back to -1
			// after every earlier step has run.
			if ((isTournament || isSeries) && emptyInningStatistics) {
				inningNumber = -1;
			}
		}
		
		/// <summary>
		/// Takes a separate layout from Read: no version, water grid sized by Field.ROWS and
		/// Field.COLUMNS with one value per line, no weather block, and no size check.
		/// </summary>
		public void Deserialize(StringReader dat) {
			// load the information of the bouncing data
			for(int y = 0; y < Field.ROWS; y++) {
				for(int x = 0; x < Field.COLUMNS; x++) {
					Field.Instance(this).SetWater(x,y, Single.Parse(dat.ReadLine()));
				}
			}

			// No weather lines exist in this layout, so the clouds built below always get these
			// zero values.
			float time1 = 0f;
			float time2 = 0f;
			float time3 = 0f;
			float time4 = 0f;
			int rainDensity = 0;
			float chanceRain = 0f;
			float startTime = 0f;
			float stopTime = 0f;
			float totalTimeLost = 0f;
			bool CheckTimeLost = false;
			float lastProbability = 0f;
			float rainProbability = 0f;
			
			this.dlTargetRuns = Int32.Parse(dat.ReadLine());
			
			this.oldMaximumOvers = Int32.Parse(dat.ReadLine());
			
			this.maximumOvers = Int32.Parse(dat.ReadLine());
			
			this.abandonOvers = Int32.Parse(dat.ReadLine());
			int m = maximumOvers;
			int length;
			int count = Int32.Parse(dat.ReadLine());
			origSlogOver = new List<int[]>();
			for(int a = 0; a < count; a++) {
				length = Int32.Parse(dat.ReadLine());
				int [] oc = new int[length];
				for(int i = 0; i < length; i++) {
					oc[i] = Int32.Parse(dat.ReadLine());
				}
				origSlogOver.Add(oc);
			}
			count = Int32.Parse(dat.ReadLine());
			origFieldRestrictions = new List<int[]>();
			for(int a = 0; a < count; a++) {
				length = Int32.Parse(dat.ReadLine());
				int [] oc = new int[length];
				for(int i = 0; i < length; i++) {
					oc[i] = Int32.Parse(dat.ReadLine());
				}
				origFieldRestrictions.Add(oc);
			}
			
			
			this.inningNumber = Int32.Parse(dat.ReadLine());
			
			inningStatistics = new InningStatistics[4];
			if (this.inningNumber < -1 || this.inningNumber >= inningStatistics.Length) {
				throw new InvalidDataException("Invalid inning number.");
			}
			
			// Here -1 reads no records and leaves all four slots null, where Read puts an empty
			// record in slot 0.
			for(int i = 0; i <= this.inningNumber; i++) {
				InningStatistics inningStat = new InningStatistics(this);
				inningStat.Deserialize(dat);
				inningStatistics[i] = inningStat;
			}
			
			int currentMode = Int32.Parse(dat.ReadLine());
			this.Mode = (GameMode)currentMode;
			maximumOvers = m;
			
			// get the fielders and positions
			length = Int32.Parse(dat.ReadLine());
			if(length > 0) {
				// The existing fielder array and players are reused when large enough, so entries
				// beyond length keep their old data.
				if(fielder == null || fielder.Length < length) fielder = new Player[length];
				for(int i = 0; i < length; i++) {
					if(fielder[i] == null) fielder[i] = new Player();
					fielder[i].Name = dat.ReadLine();
					string[] toBreak = dat.ReadLine().Split(',');
					fielder[i].Position = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
					toBreak = dat.ReadLine().Split(',');
					fielder[i].OriginalPosition = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				}
			}
			
			//get the wicketkeeper and his position
			length = Int32.Parse(dat.ReadLine());
			if(length != 0) {
				if(wicketKeeper == null) wicketKeeper = new Player();
				wicketKeeper.Name = dat.ReadLine();
				string[] toBreak = dat.ReadLine().Split(',');
				wicketKeeper.Position = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				toBreak = dat.ReadLine().Split(',');
				wicketKeeper.OriginalPosition = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
			}
			
			// get the bowler and his position
			length = Int32.Parse(dat.ReadLine());
			if(length != 0) {
				if(bowler == null) bowler = new Player();
				bowler.Name = dat.ReadLine();
				string[] toBreak = dat.ReadLine().Split(',');
				bowler.Position = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				toBreak = dat.ReadLine().Split(',');
				bowler.OriginalPosition = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				Bowler.Name = bowler.Name;
			}
			
			// get the batsman and his position
			length = Int32.Parse(dat.ReadLine());
			if(length != 0) {
				if(batsman == null) batsman = new Player[2];
				if(batsman[0] == null) batsman[0] = new Player();
				if(batsman[1] == null) batsman[1] = new Player();
				batsman[0].Name = dat.ReadLine();
				string[] toBreak = dat.ReadLine().Split(',');
				batsman[0].Position = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				toBreak = dat.ReadLine().Split(',');
				batsman[0].OriginalPosition = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				batsman[1].Name = dat.ReadLine();
				toBreak = dat.ReadLine().Split(',');
				batsman[1].Position = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
				toBreak = dat.ReadLine().Split(',');
				batsman[1].OriginalPosition = new Vector3D(Single.Parse(toBreak[0]), Single.Parse(toBreak[1]), Single.Parse(toBreak[2]));
			}
			
			// get the pitch description
			string myPitch = dat.ReadLine();
			if(myPitch.Length > 0) {
				PitchDescription = PitchDescriptionManager.Instance.List[myPitch];
				Pitch.Instance(this).Description = PitchDescription;
				Pitch.Instance(this).Description.Temperature = Single.Parse(dat.ReadLine());
				Pitch.Instance(this).Description.Humidity = Single.Parse(dat.ReadLine());
				myPitch = dat.ReadLine();
				string[] s = myPitch.Split(',');
				Pitch.Instance(this).Description.Wind = new Vector3D(Single.Parse(s[0]), Single.Parse(s[1]), 0f);

				// Same cloud rebuild as in Read, minus the byte maps and firstRun flag.
				if(Pitch.Instance(this).Description != null && !IsTournament) {
					if (clouds != null) {
						clouds.Stop();
					}

					clouds = new Clouds();
					clouds.Time1 = time1;
					clouds.Time2 = time2;
					clouds.Time3 = time3;
					clouds.Time4 = time4;
					clouds.RainDensity = rainDensity;
					clouds.ChanceRain = chanceRain;
					clouds.StartTime = startTime;
					clouds.StopTime = stopTime;
					clouds.TotalTimeLost = totalTimeLost;
					clouds.CheckTimeLost = CheckTimeLost;
					clouds.LastProbability = lastProbability;
					clouds.RainProbability = rainProbability;
				}
			}
			
			
			// In this layout the time and team names follow the pitch block whether or not a pitch
			// was present.
			TimeManager.Instance.Time(this, Single.Parse(dat.ReadLine()));
			BattingTeam = dat.ReadLine();
			BowlingTeam = dat.ReadLine();
			// No ContainsKey check guards this lookup, so the bowling team name must be a key in
			// TeamList.
			TeamManager.Instance.TeamList[BowlingTeam].Keeper = WicketKeeper.Name;
			
			// The toss winner exists only in this layout.
			WonToss = dat.ReadLine();
			if (OptionsManager.Instance.OUT_DEBUG && VERBOSE)
				NOPLn(BattingTeam + " / " + BowlingTeam + " / " + WonToss);
			
			// get the team controls
			length = Int32.Parse(dat.ReadLine());
			TeamManager.Instance.Controls.Clear();
			for(int a = 0; a < length; a++) {
				string tName = dat.ReadLine();
				int control = Int32.Parse(dat.ReadLine());
				TeamManager.Instance.Set(tName, (TeamManager.Control)control);
			}
		}
		
		public int MaxFielders {
			get { return maxFielders; }
			set { maxFielders = value; }
		}
		
		public PitchDescription PitchDescription {
			get { return pitch; }
			// Setting the pitch also pushes its boundary size and the BSW and BSH values into the
			// field, keeping the field geometry in step with the pitch.
			set { 
				pitch = value;
				Field.Instance(this).BoundaryRadius = pitch.BoundarySize;
				Field.Instance(this).BoundaryRadiusW = pitch.BSW;
				Field.Instance(this).BoundaryRadiusH = pitch.BSH;
			}
		}
		
		public int MaxBattingPowerplay {
			get { return maxBattingPP; }
		}
		
		public int MaxBowlingPowerplay {
			get { return maxBowlingPP; }
		}
		
		public int PowerplayDuration {
			get { return ppDuration; }
		}
		
		/// <summary>
		/// Applies the ellipse equation with semi-axes w and h around (ex, ey); a point on the edge
		/// counts as inside, e.g. (3, 0) with centre (0, 0) and w = 3 gives exactly 1.
		/// </summary>
		public bool IsPointInsideEllipse(float px, float py, float w, float h, float ex, float ey)
		{
			float dx = px - ex;
			float dy = py - ey;
			return dx * dx / (w * w) + dy * dy / (h * h) <= 1;
		}
		
		/// <summary>
		/// Keeps the outfield within the restriction: fielders are taken in array order, those past
		/// the allowed count are pulled in, and any near or past the rope are moved back inside.
		/// </summary>
		public void FixField() {
			int toFix = Fielders;

			// Each restriction entry is [first over, last over, allowed outfielders] with both
			// ends inclusive; when several match, the last one in the list wins.
			foreach(int[] over in FieldRestrictions) {
				if(this.InningStatistics[InningNumber].Over.Count >= over[0] && this.InningStatistics[InningNumber].Over.Count <= over[1])
					toFix = over[2];
			}
			
			int count = 0;
			for(int i = 0; i < Fielders; i++) {
				// Positions are made relative to the pitch centre, then divided by the boundary's
				// width and height radii so the boundary becomes a unit shape.
				float px = Fielder[i].Position.X - Pitch.Instance(this).Position.X - PitchDescription.PITCH_WIDTH / 2;
				float py = Fielder[i].Position.Y - Pitch.Instance(this).Position.Y - PitchDescription.PITCH_LENGTH / 2;
				float angle = (float)Math.Atan2(py, px);
				// Atan2 returns -π to π; adding 2π maps the angle to 0 to 2π before it is reused
				// to place the fielder.
				if(angle < 0) angle += 2 * 3.1415927f;
				px /= Field.Instance(this).BoundaryRadiusW;
				py /= Field.Instance(this).BoundaryRadiusH;
				float dist = (float)Math.Sqrt(px * px + py * py);
				float dist2 = dist / Field.Instance(this).BoundaryRadius;
				bool isInBoundary = false;
				// A scaled distance above 0.51 counts as outside the inner ring, and above 0.99 as
				// on or beyond the boundary.
				if (dist > 0.51f) {
					count++;
					isInBoundary = true;
				}
				bool isOutOfBoundary = false;
				if (dist > 0.99f) {
					isOutOfBoundary = true;
				}
				// With an allowance of 2 and three fielders outside the ring, the third is moved
				// along its own angle to 0.5 * 0.9 = 0.45 of the radii and set to ground height.
				if(isInBoundary && count > toFix) {
					Fielder[i].Position.X = Pitch.Instance(this).Position.X + PitchDescription.PITCH_WIDTH / 2 + (float)Math.Cos(angle) * 0.5f * 0.9f * Field.Instance(this).BoundaryRadiusW;
					Fielder[i].Position.Y = Pitch.Instance(this).Position.Y + PitchDescription.PITCH_LENGTH / 2 + (float)Math.Sin(angle) * 0.5f * 0.9f * Field.Instance(this).BoundaryRadiusH;
					Fielder[i].Position.Z = 0;
				} else if (isOutOfBoundary) {
					// Fielders past the rope but within the allowance are brought back to 0.95 of
					// the radii on the same bearing.
					Fielder[i].Position.X = Pitch.Instance(this).Position.X + PitchDescription.PITCH_WIDTH / 2 + (float)Math.Cos(angle) * 0.95f * Field.Instance(this).BoundaryRadiusW;
					Fielder[i].Position.Y = Pitch.Instance(this).Position.Y + PitchDescription.PITCH_LENGTH / 2 + (float)Math.Sin(angle) * 0.95f * Field.Instance(this).BoundaryRadiusH;
					Fielder[i].Position.Z = 0;
				}
			}
		}

		/// <summary>
		/// Forces a batting powerplay once the remaining overs only just cover every pending
		/// powerplay: with 50 overs, a duration of 5 and one batting plus one bowling powerplay, 10
		/// overs are needed, so this turns true at over 40.
		/// </summary>
		public bool MustTakeBattingPowerplay() {
			if(inningStatistics[inningNumber].BattingPowerplays > 0) {
				int bowlerRequired = inningStatistics[inningNumber].BattingPowerplays * ppDuration + inningStatistics[inningNumber].BowlingPowerplays * ppDuration;
				return inningStatistics[inningNumber].Over.Count >= MaximumOvers - bowlerRequired;
			}
			return false;
		}
		
		/// <summary>
		/// Same deadline as the batting check, but driven by the bowling powerplay count being
		/// above zero.
		/// </summary>
		public bool MustTakeBowlingPowerplay() { 
			if(inningStatistics[inningNumber].BowlingPowerplays > 0) {
				int bowlerRequired = inningStatistics[inningNumber].BattingPowerplays * ppDuration + inningStatistics[inningNumber].BowlingPowerplays * ppDuration;
				return inningStatistics[inningNumber].Over.Count >= MaximumOvers - bowlerRequired;
			}
			return false;
		}
		
		/// <summary>
		/// Allowed only at the start of an over, outside every slog window, at least ppDuration
		/// overs after the first window ends, and while the pending powerplays still fit in the
		/// overs left.
		/// </summary>
		public bool CanTakeBattingPowerplay() {
			if(slogOver == null || slogOver.Count == 0 || inningStatistics == null || inningNumber < 0 || inningNumber >= inningStatistics.Length || inningStatistics[inningNumber] == null) {
				return false;
			}
			int over = inningStatistics[inningNumber].Over.Count;
			for (int a = 0; a < slogOver.Count; a++) {
				// Windows are half-open: [0, 10] covers overs 0 to 9.
				if (over >= slogOver[a][0] && over < slogOver[a][1]) {
					return false;
				}
			}
			int bowlerRequired = inningStatistics[inningNumber].BattingPowerplays * ppDuration + inningStatistics[inningNumber].BowlingPowerplays * ppDuration;

			// With a first window ending at 10 and a duration of 5, Over.Count + 1 > 15 needs at
			// least 15 overs bowled.
			bool rule = inningStatistics[inningNumber].Over.Count + 1 > slogOver[0][1] + ppDuration &&
						inningStatistics[inningNumber].Over.Count + bowlerRequired <= MaximumOvers &&
						inningStatistics[inningNumber].BattingPowerplays > 0 && inningStatistics[inningNumber].CurrentOver != null && inningStatistics[inningNumber].CurrentOver.Ball.Count == 0 ;

			return rule;
		}

		/// <summary>
		/// Mirrors the batting check, using the bowling powerplay count as the last condition.
		/// </summary>
		public bool CanTakeBowlingPowerplay() {
			if(slogOver == null || slogOver.Count == 0 || inningStatistics == null || inningNumber < 0 || inningNumber >= inningStatistics.Length || inningStatistics[inningNumber] == null) {
				return false;
			}

			int over = inningStatistics[inningNumber].Over.Count;
			for (int a = 0; a < slogOver.Count; a++) {
				if (over >= slogOver[a][0] && over < slogOver[a][1]) {
					return false;
				}
			}
			int bowlerRequired = inningStatistics[inningNumber].BattingPowerplays * ppDuration + inningStatistics[inningNumber].BowlingPowerplays * ppDuration;

			bool rule = inningStatistics[inningNumber].Over.Count + 1 > slogOver[0][1] + ppDuration &&
						inningStatistics[inningNumber].Over.Count + bowlerRequired <= MaximumOvers &&
						inningStatistics[inningNumber].BowlingPowerplays > 0 && inningStatistics[inningNumber].CurrentOver != null && inningStatistics[inningNumber].CurrentOver.Ball.Count == 0 ;
		
			return rule;
		}

		/// <summary>
		/// Returns the third value of the slog window holding the current over, or -1 when no
		/// window matches, the window has only two values, or the inning number is out of range.
		/// </summary>
		public int IsPowerplay {
			get {
				if (inningNumber >= 0 && inningNumber < inningStatistics.Length) {
					for (int a = 0; a < slogOver.Count; a++) {
						if (inningStatistics[inningNumber] != null && inningStatistics[inningNumber].Over.Count >= slogOver[a][0] && inningStatistics[inningNumber].Over.Count < slogOver[a][1] && slogOver[a].Length > 2) {
							return slogOver[a][2];
						}
					}
				}
				return -1;
			}
		}
	}
}
