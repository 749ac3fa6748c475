/*
 * Loads, keeps and saves the player table, a plain-text format with one value per line, in a
 * single shared dictionary keyed by player name. Load parses records with Read until the stream
 * ends or a blank name line appears, swaps the result in all at once, clears the trait cache and
 * rebuilds Serialized from the text Write produces; Save writes that same text to the write
 * folder. Read and Write must handle fields in exactly the same order, because the format names no
 * fields and every list is a count followed by its values. The remaining members answer lookups
 * for the match in progress and for career totals, and run team-wide passes that renumber batting
 * orders, pick the single career player and apply training.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Cricket.Utility;

namespace Cricket.Main.GameObject
{
	/// <summary>
	/// Holds every player of players.bdb by name. A record is one value per line: the player's
	/// description (name to attributes, see Write), then a line 0 or 1 telling whether the career
	/// part follows (the editors' delete flag, form, experience, injuries, training, statistics,
	/// history, equipment, relationships, career seasons). The packaged table leaves the career
	/// part out; Save always writes it. The file holds one record after another to its end.
	/// </summary>
	[Serializable]
	public class PlayerDescriptionManager
	{
		public static bool lastWasCareer = false;
		/// <summary>The text of the table as last read or written, as uploaded by the editors menu.</summary>
		public static string Serialized = "";

		/// <summary>
		/// Created on first access and never reassigned, so every caller shares the same List.
		/// </summary>
		private static PlayerDescriptionManager instance;
		public static PlayerDescriptionManager Instance
		{
			get
			{
				if (instance == null)
					instance = new PlayerDescriptionManager();
				return instance;
			}
		}

		/// <summary>
		/// Keyed by player name, so a later record with the same name replaces an earlier one. The
		/// enumeration order of Values determines the output order of ToText, the result of
		/// GetDescription(int) and the tie-breaking in FixCareerPlayer.
		/// </summary>
		public Dictionary<string, PlayerDescription> List { get; set; }

		public PlayerDescriptionManager()
		{
			List = new Dictionary<string, PlayerDescription>();
		}

		public void Load(string path)
		{
			Load(path, null);
		}

		/// <summary>
		/// Replaces the list with the table at path (a write-folder copy with the same file name
		/// wins, as for every asset), then runs onDone.
		/// </summary>
		public void Load(string path, Action onDone)
		{
			// The new dictionary is assigned to List only after the whole file has parsed, so a
			// Parse exception partway through leaves the previous List in place.
			Dictionary<string, PlayerDescription> list = new Dictionary<string, PlayerDescription>();
			FastFileReader f = new FastFileReader(Game.Asset(path));
			while (!f.EndOfStream)
			{
				// Read returns null for a missing or empty name line, so a trailing blank line
				// ends the table cleanly instead of causing a parse error.
				PlayerDescription p = Read(f);
				if (p == null)
					break;
				list[p.Name] = p;
			}
			f.Close();
			List = list;
			// Cleared after the swap so that no cached trait value from the previous list remains.
			PlayerDescription.ClearTraitCache();
			// Serialized is rebuilt from the parsed players rather than copied from the file. A
			// packaged record without a career part therefore comes back with a career flag of 1
			// and its default career values.
			Serialized = ToText();

			if (onDone != null)
				onDone();
		}

		/// <summary>Reads one record (a save game's player block), puts it in the list under its name and returns it.</summary>
		public PlayerDescription LoadSingle(FastFileReader f, GameInstance gameInstance)
		{
			// The reader must be positioned at a record whose name line is non-empty; the record
			// replaces any listed player with the same name.
			PlayerDescription p = Read(f);
			p.Instance = gameInstance;
			List[p.Name] = p;
			return p;
		}

		/// <summary>
		/// Writes the whole list to the write folder under the file name of path, where it
		/// overrides the packaged table.
		/// </summary>
		public void Save(string path)
		{
			// Keeps only the text after the last separator. For example, with a separator of "/",
			// the path "data/players.bdb" gives "players.bdb"; a path with no separator is used as
			// it is.
			string name = path.IndexOf(Game.PATH_SEPARATOR) != -1 ? path.Substring(path.LastIndexOf(Game.PATH_SEPARATOR) + 1) : path;
			Serialized = ToText();
			// WriteFolder is concatenated directly with the file name, so it has to end with a
			// separator.
			File.WriteAllText(Game.WriteFolder + name, Serialized);
		}

		public void Save(TextWriter dat, string name, GameInstance gameInstance)
		{
			// Writes one record in the layout that LoadSingle reads back; name must be a key of
			// List.
			Write(dat, List[name]);
		}

		/// <summary>Keeps the table's text in Serialized without touching the player list.</summary>
		public static void CachePlayers(string path)
		{
			// The lines are joined with "\n" and a final "\n" is added so that the last value also
			// ends its line; List and the trait cache are left as they are.
			Serialized = string.Join("\n", Game.AssetToLines(path)) + "\n";
		}

		private string ToText()
		{
			// Writes every player in dictionary order; the result is both what Save stores and
			// what Serialized holds.
			using (StringWriter w = new StringWriter())
			{
				foreach (PlayerDescription p in List.Values)
					Write(w, p);
				return w.ToString();
			}
		}

		public PlayerDescription GetDescription(string name)
		{
			// A name missing from List throws KeyNotFoundException from the dictionary indexer.
			return List[name];
		}

		/// <summary>The index-th player in list order.</summary>
		public PlayerDescription GetDescription(int index)
		{
			// Counts index down while walking Values, so index 2 returns the third player. A
			// negative or too-large index never reaches 0 and produces null.
			foreach (PlayerDescription p in List.Values)
				if (index-- == 0)
					return p;
			return null;
		}

		/// <summary>Name of the bowler of the current ball, or null before one is set.</summary>
		public string ActiveBowler(GameInstance gameInstance)
		{
			// Returns null when there is no bowler, the bowler has no name, or the name is not in
			// List.
			if (gameInstance.Bowler == null || gameInstance.Bowler.Name == null || !List.ContainsKey(gameInstance.Bowler.Name))
				return null;
			return gameInstance.Bowler.Name;
		}

		/// <summary>The bowler of the current ball; a blank description while the bowler is still the
		/// unnamed "Player" (a human side picks him after the opening batsmen walk out, whose
		/// scene reset asks for him).</summary>
		public PlayerDescription ActiveBowlerDescription(GameInstance gameInstance)
		{
			PlayerDescription d;
			// If the name is in List, or is any name other than "Player", List is indexed, which
			// throws for an unknown name. Only an unlisted "Player" gets a fresh blank
			// description, and that description is not added to List. Bowler itself must not be
			// null.
			return List.TryGetValue(gameInstance.Bowler.Name, out d) || gameInstance.Bowler.Name != "Player" ? List[gameInstance.Bowler.Name] : new PlayerDescription();
		}

		/// <summary>The batsman on strike.</summary>
		public PlayerDescription ActiveBatsmanDescription(GameInstance gameInstance)
		{
			// Facing from the current inning's statistics selects the striker in Batsman; that
			// player's name must be in List or the indexer throws.
			return List[gameInstance.Batsman[gameInstance.InningStatistics[gameInstance.InningNumber].Facing].Name];
		}

		/// <summary>Innings of the player's past seasons in the mode (the current season is the player's own count).</summary>
		public int GetInnings(string name, GameInstance.GameMode mode)
		{
			// Both a player missing from List and a player with no total for the mode give 0.
			CareerDescription c = List.ContainsKey(name) ? List[name].GetTotalCareer(mode) : null;
			return c == null ? 0 : c.innings;
		}

		public int GetFifties(string name, GameInstance.GameMode mode)
		{
			// Uses the same lookup as GetInnings; only the field that is read differs.
			CareerDescription c = List.ContainsKey(name) ? List[name].GetTotalCareer(mode) : null;
			return c == null ? 0 : c.fifties;
		}

		public int GetHundreds(string name, GameInstance.GameMode mode)
		{
			CareerDescription c = List.ContainsKey(name) ? List[name].GetTotalCareer(mode) : null;
			return c == null ? 0 : c.hundreds;
		}

		/// <summary>
		/// Numbers each team's batting order 0, 1, 2… after the players' preferred positions (none,
		/// -1, goes last; ties keep the team's order), so that no two players of a side want the
		/// same place.
		/// </summary>
		public void AssignPreferredBattingOrders()
		{
			foreach (Team t in TeamManager.Instance.TeamList.Values)
			{
				// Players missing from List are skipped, and a name listed twice counts only once,
				// so order holds each known player at his first position in the team.
				List<string> order = new List<string>();
				foreach (string player in t.Players)
					if (List.ContainsKey(player) && !order.Contains(player))
						order.Add(player);
				List<string> sorted = new List<string>(order);
				sorted.Sort((a, b) =>
				{
					// A negative preference is mapped to int.MaxValue so that it sorts after every
					// real position.
					int positionA = List[a].PreferredBattingPosition < 0 ? int.MaxValue : List[a].PreferredBattingPosition;
					int positionB = List[b].PreferredBattingPosition < 0 ? int.MaxValue : List[b].PreferredBattingPosition;
					// Equal preferences fall back to each player's index in order, which keeps the
					// team's order even though List.Sort is not a stable sort.
					return positionA != positionB ? positionA.CompareTo(positionB) : order.IndexOf(a).CompareTo(order.IndexOf(b));
				});
				// For example, preferences 3, -1, 3 and 0 for A, B, C and D sort to D, A, C, B and
				// are rewritten as 0, 1, 2 and 3. A player who belongs to more than one team keeps
				// the number from the last team visited.
				for (int i = 0; i < sorted.Count; i++)
					List[sorted[i]].PreferredBattingPosition = i;
			}
		}

		/// <summary>The career player (the one marked as such, else the one marked as the user) becomes the only user-controlled player.</summary>
		public void FixCareerPlayer()
		{
			string career = null;
			// The first choice is a player marked both ways; if several players are, the last one
			// in list order wins.
			foreach (PlayerDescription p in List.Values)
				if (p.IsCareerPlayer && p.IsPlayer)
					career = p.Name;
			// Otherwise the choice is the first player in list order marked either way.
			if (career == null)
				foreach (PlayerDescription p in List.Values)
					if (p.IsCareerPlayer || p.IsPlayer)
					{
						career = p.Name;
						break;
					}
			// Every player's flags are rewritten, so at most one player keeps them. If no player
			// was marked, career stays null and all flags are cleared.
			foreach (PlayerDescription p in List.Values)
			{
				p.IsPlayer = p.Name == career;
				p.IsCareerPlayer = p.Name == career;
			}
		}

		/// <summary>One training round for every player of both sides.</summary>
		public void TrainAll(string team1, string team2, GameInstance gameInstance)
		{
			foreach (string team in new string[] { team1, team2 })
			{
				// A null or unknown team name is skipped; if both names refer to the same team,
				// its players train twice.
				if (team == null || !TeamManager.Instance.TeamList.ContainsKey(team))
					continue;
				foreach (string player in TeamManager.Instance.TeamList[team].Players)
					if (List.ContainsKey(player))
						List[player].Train();
			}
		}

		private static bool ParseFlag(string s)
		{
			// Only the exact text "1" is true; "0", "true" and an empty line all read as false.
			return s == "1";
		}

		private static List<string> ReadList(FastFileReader f)
		{
			// Reads a count line followed by that many lines. A count of 0 gives an empty list,
			// never null.
			int count = int.Parse(f.ReadLine());
			List<string> list = new List<string>();
			for (int i = 0; i < count; i++)
				list.Add(f.ReadLine());
			return list;
		}

		private static void WriteList(TextWriter w, List<string> list)
		{
			// A null list is written as count 0, so it reads back as an empty list rather than
			// null.
			w.WriteLine(list == null ? 0 : list.Count);
			if (list != null)
				foreach (string s in list)
					w.WriteLine(s);
		}

		private static List<float> ReadFloats(FastFileReader f)
		{
			// Uses the same count-then-values layout as ReadList, matching the per-mode value
			// lists that Write emits.
			int count = int.Parse(f.ReadLine());
			List<float> list = new List<float>();
			for (int i = 0; i < count; i++)
				list.Add(float.Parse(f.ReadLine()));
			return list;
		}

		private static PlayerDescription Read(FastFileReader f)
		{
			// A missing line (end of stream) or an empty line ends the table. Any other missing or
			// malformed value throws from Parse.
			string name = f.ReadLine();
			if (name == null || name.Length == 0)
				return null;

			PlayerDescription p = new PlayerDescription();
			// The caller's Ignore value is saved and restored once the description part has been
			// read, in the same way Write handles AllowTraits.
			bool savedIgnore = PlayerDescription.Ignore;
			PlayerDescription.Ignore = true;
			p.Name = name;
			p.Nationality = f.ReadLine();
			p.Age = int.Parse(f.ReadLine());
			p.Height = float.Parse(f.ReadLine());
			p.Weight = float.Parse(f.ReadLine());
			p.SkinColour = int.Parse(f.ReadLine());
			p.Face = int.Parse(f.ReadLine());
			p.Hair = int.Parse(f.ReadLine());
			p.Brows = int.Parse(f.ReadLine());
			p.Eye = int.Parse(f.ReadLine());
			p.EyeColour = int.Parse(f.ReadLine());
			p.Mouth = int.Parse(f.ReadLine());
			p.FacialHair = int.Parse(f.ReadLine());
			p.Bat = int.Parse(f.ReadLine());
			p.IsIndian = ParseFlag(f.ReadLine());
			p.BattingHand = (PlayerDescription.HandType)int.Parse(f.ReadLine());
			p.BowlingHand = (PlayerDescription.HandType)int.Parse(f.ReadLine());
			p.Type = (PlayerDescription.BowlerType)int.Parse(f.ReadLine());
			p.Role = (PlayerDescription.PlayerRole)int.Parse(f.ReadLine());
			p.Keeper = ParseFlag(f.ReadLine());
			p.Slip = ParseFlag(f.ReadLine());
			p.DeathBowler = ParseFlag(f.ReadLine());
			p.Lockable = ParseFlag(f.ReadLine());
			// _Timing and _Skill are assigned directly, matching the members that Write outputs at
			// the same position.
			p._Timing = float.Parse(f.ReadLine());
			p._Skill = float.Parse(f.ReadLine());
			p.BatShortMod = int.Parse(f.ReadLine());
			p.BatLongMod = int.Parse(f.ReadLine());
			p.BowlShortMod = int.Parse(f.ReadLine());
			p.BowlLongMod = int.Parse(f.ReadLine());
			p.Placement = float.Parse(f.ReadLine());
			p.Power = float.Parse(f.ReadLine());
			p.OffFrontfoot = float.Parse(f.ReadLine());
			p.OffBackfoot = float.Parse(f.ReadLine());
			p.OnOff = float.Parse(f.ReadLine());
			p.OnLeg = float.Parse(f.ReadLine());
			p.VersusPace = float.Parse(f.ReadLine());
			p.VersusSpin = float.Parse(f.ReadLine());
			p.VersusSeamAndSwing = float.Parse(f.ReadLine());
			p.DefaultStrikeRateODI = float.Parse(f.ReadLine());
			p.Aggression = float.Parse(f.ReadLine());
			p.Rash = float.Parse(f.ReadLine());
			p.PreferredBattingPosition = int.Parse(f.ReadLine());
			p.PreferredBowlingPosition = int.Parse(f.ReadLine());
			p.PreferredFieldPosition = f.ReadLine();
			p.BowlingAction = int.Parse(f.ReadLine());
			p.BowlingControl = float.Parse(f.ReadLine());
			p.MinSpeed = float.Parse(f.ReadLine());
			p.MaxSpeed = float.Parse(f.ReadLine());
			p.MaxSeamOff = float.Parse(f.ReadLine());
			p.MaxSeamLeg = float.Parse(f.ReadLine());
			p.MaxSwingOff = float.Parse(f.ReadLine());
			p.MaxSwingLeg = float.Parse(f.ReadLine());
			p.MaxSpinOff = float.Parse(f.ReadLine());
			p.MaxSpinLeg = float.Parse(f.ReadLine());
			p.ReverseSwing = float.Parse(f.ReadLine());
			p.Stamina = float.Parse(f.ReadLine());
			p.Accuracy = float.Parse(f.ReadLine());
			p.Reflexes = float.Parse(f.ReadLine());
			p.ThrowStrength = float.Parse(f.ReadLine());
			p.PitchSpeed = float.Parse(f.ReadLine());
			p.FieldSpeed = float.Parse(f.ReadLine());
			p.Fitness = float.Parse(f.ReadLine());
			p.Strength = float.Parse(f.ReadLine());
			p.Popularity = float.Parse(f.ReadLine());
			p.Money = int.Parse(f.ReadLine());
			p.Attributes = ReadList(f);
			PlayerDescription.Ignore = savedIgnore;

			// These are the values a record without a career part keeps: both forms and Level
			// start at 1. A career part overwrites them.
			p.BattingForm = 1;
			p.BowlingForm = 1;
			p.Level = 1;
			// Any flag line other than "1" ends the record here, leaving every other career field
			// at its initial value.
			if (!ParseFlag(f.ReadLine()))
				return p;

			p.IsPlayer = ParseFlag(f.ReadLine());
			p.CanDelete = ParseFlag(f.ReadLine());
			p.IsCareerPlayer = ParseFlag(f.ReadLine());
			p.Reclassified = ParseFlag(f.ReadLine());
			p.Level = int.Parse(f.ReadLine());
			p.Experience = float.Parse(f.ReadLine());
			p.NextExperience = float.Parse(f.ReadLine());
			p.PreviousExperience = float.Parse(f.ReadLine());
			p.StartExperience = float.Parse(f.ReadLine());
			p.Points = int.Parse(f.ReadLine());
			p.BattingForm = float.Parse(f.ReadLine());
			p.BowlingForm = float.Parse(f.ReadLine());
			p.Injury = float.Parse(f.ReadLine());
			p.InjuryTime = float.Parse(f.ReadLine());
			p.MaxInjuryTime = int.Parse(f.ReadLine());
			p.InjuryType = f.ReadLine();
			p.InjuryHigh = float.Parse(f.ReadLine());
			p.InjuryMid = float.Parse(f.ReadLine());
			p.InjuryLow = float.Parse(f.ReadLine());
			p.QualityOfLife = float.Parse(f.ReadLine());
			p.RejectCaptaincy = int.Parse(f.ReadLine());
			p.CaptainMatches = int.Parse(f.ReadLine());
			p.TrainTime = int.Parse(f.ReadLine());
			p.TrainCardio = int.Parse(f.ReadLine());
			p.TrainWeights = int.Parse(f.ReadLine());
			p.TrainStretch = int.Parse(f.ReadLine());
			p.TrainBatting = int.Parse(f.ReadLine());
			p.TrainBowling = int.Parse(f.ReadLine());
			p.TrainFielding = int.Parse(f.ReadLine());
			p.scoreBatting = float.Parse(f.ReadLine());
			p.scoreBowling = float.Parse(f.ReadLine());
			p.startBatting = float.Parse(f.ReadLine());
			p.startBowling = float.Parse(f.ReadLine());
			p.startFielding = float.Parse(f.ReadLine());
			p.LastTeam = f.ReadLine();
			p.URL = f.ReadLine();
			p.Runs = int.Parse(f.ReadLine());
			p.Innings = int.Parse(f.ReadLine());
			p.NotOuts = int.Parse(f.ReadLine());
			p.BallsFaced = int.Parse(f.ReadLine());
			p.Fours = int.Parse(f.ReadLine());
			p.Sixes = int.Parse(f.ReadLine());
			p.Fifties = int.Parse(f.ReadLine());
			p.Hundreds = int.Parse(f.ReadLine());
			p.HighestScore = int.Parse(f.ReadLine());
			p.HighestNotOut = ParseFlag(f.ReadLine());
			p.MostRuns = int.Parse(f.ReadLine());
			p.Wickets = int.Parse(f.ReadLine());
			p.Balls = int.Parse(f.ReadLine());
			p.RunsConceded = int.Parse(f.ReadLine());
			p.FourWicketHauls = int.Parse(f.ReadLine());
			p.FiveWicketHauls = int.Parse(f.ReadLine());
			p.TenWicketHauls = int.Parse(f.ReadLine());
			p.MostWickets = int.Parse(f.ReadLine());
			p.Catches = int.Parse(f.ReadLine());
			p.Stumpings = int.Parse(f.ReadLine());
			p.Runouts = int.Parse(f.ReadLine());
			p.History = ReadList(f);
			p.awards = ReadList(f);

			// Injuries are stored as three parallel lists, with three lines per entry: the text,
			// the date as DateTime ticks, and the duration.
			int count = int.Parse(f.ReadLine());
			p.InjuryHistory = new List<string>();
			p.InjuryDate = new List<DateTime>();
			p.InjuryDuration = new List<int>();
			for (int i = 0; i < count; i++)
			{
				p.InjuryHistory.Add(f.ReadLine());
				// Ticks reproduce the exact DateTime that Write stored, with no date formatting or
				// culture involved.
				p.InjuryDate.Add(new DateTime(long.Parse(f.ReadLine())));
				p.InjuryDuration.Add(int.Parse(f.ReadLine()));
			}

			count = int.Parse(f.ReadLine());
			// Equipment is stored the same way, as three parallel lists: name, durability and
			// maximum durability.
			p.Equipment = new List<string>();
			p.Durability = new List<int>();
			p.MaxDurability = new List<int>();
			for (int i = 0; i < count; i++)
			{
				p.Equipment.Add(f.ReadLine());
				p.Durability.Add(int.Parse(f.ReadLine()));
				p.MaxDurability.Add(int.Parse(f.ReadLine()));
			}

			count = int.Parse(f.ReadLine());
			p.Relationship = new Dictionary<string, int>();
			// If a name appears more than once, its last value is kept.
			for (int i = 0; i < count; i++)
			{
				string other = f.ReadLine();
				p.Relationship[other] = int.Parse(f.ReadLine());
			}

			count = int.Parse(f.ReadLine());
			p.sponsorship = new List<CareerSponsorship>();
			for (int i = 0; i < count; i++)
			{
				CareerSponsorship s = new CareerSponsorship();
				s.Name = f.ReadLine();
				s.Start = new DateTime(long.Parse(f.ReadLine()));
				s.Duration = int.Parse(f.ReadLine());
				s.Amount = int.Parse(f.ReadLine());
				p.sponsorship.Add(s);
			}

			// Each entry is a mode number followed by one CareerDescription block, whose Load must
			// consume exactly the lines its Save writes.
			count = int.Parse(f.ReadLine());
			p.career = new Dictionary<GameInstance.GameMode, CareerDescription>();
			for (int i = 0; i < count; i++)
			{
				GameInstance.GameMode mode = (GameInstance.GameMode)int.Parse(f.ReadLine());
				CareerDescription c = new CareerDescription();
				c.Load(f);
				p.career[mode] = c;
			}

			// Each mode is followed by a season count and then that many CareerDescription blocks,
			// in season order.
			count = int.Parse(f.ReadLine());
			p.careerHistory = new Dictionary<GameInstance.GameMode, List<CareerDescription>>();
			for (int i = 0; i < count; i++)
			{
				GameInstance.GameMode mode = (GameInstance.GameMode)int.Parse(f.ReadLine());
				int seasons = int.Parse(f.ReadLine());
				List<CareerDescription> seasonCareers = new List<CareerDescription>();
				for (int j = 0; j < seasons; j++)
				{
					CareerDescription c = new CareerDescription();
					c.Load(f);
					seasonCareers.Add(c);
				}
				p.careerHistory[mode] = seasonCareers;
			}

			// Batting history comes before bowling history, the same order Write uses in its final
			// loop.
			count = int.Parse(f.ReadLine());
			p.BattingFormHistory = new Dictionary<GameInstance.GameMode, List<float>>();
			for (int i = 0; i < count; i++)
			{
				GameInstance.GameMode mode = (GameInstance.GameMode)int.Parse(f.ReadLine());
				p.BattingFormHistory[mode] = ReadFloats(f);
			}

			count = int.Parse(f.ReadLine());
			p.BowlingFormHistory = new Dictionary<GameInstance.GameMode, List<float>>();
			for (int i = 0; i < count; i++)
			{
				GameInstance.GameMode mode = (GameInstance.GameMode)int.Parse(f.ReadLine());
				p.BowlingFormHistory[mode] = ReadFloats(f);
			}
			return p;
		}

		private static void Write(TextWriter w, PlayerDescription p)
		{
			// Raw values are written: traits act only when a value is used in play.
			bool savedAllowTraits = PlayerDescription.AllowTraits;
			PlayerDescription.AllowTraits = false;
			w.WriteLine(p.Name);
			w.WriteLine(p.Nationality);
			w.WriteLine(p.Age);
			w.WriteLine(p.Height);
			w.WriteLine(p.Weight);
			w.WriteLine(p.SkinColour);
			w.WriteLine(p.Face);
			w.WriteLine(p.Hair);
			w.WriteLine(p.Brows);
			w.WriteLine(p.Eye);
			w.WriteLine(p.EyeColour);
			w.WriteLine(p.Mouth);
			w.WriteLine(p.FacialHair);
			w.WriteLine(p.Bat);
			w.WriteLine(p.IsIndian ? 1 : 0);
			w.WriteLine((int)p.BattingHand);
			w.WriteLine((int)p.BowlingHand);
			w.WriteLine((int)p.Type);
			w.WriteLine((int)p.Role);
			w.WriteLine(p.Keeper ? 1 : 0);
			w.WriteLine(p.Slip ? 1 : 0);
			w.WriteLine(p.DeathBowler ? 1 : 0);
			w.WriteLine(p.Lockable ? 1 : 0);
			w.WriteLine(p._Timing);
			w.WriteLine(p._Skill);
			w.WriteLine(p.BatShortMod);
			w.WriteLine(p.BatLongMod);
			w.WriteLine(p.BowlShortMod);
			w.WriteLine(p.BowlLongMod);
			w.WriteLine(p.placement);
			w.WriteLine(p.Power);
			w.WriteLine(p.OffFrontfoot);
			w.WriteLine(p.OffBackfoot);
			w.WriteLine(p.OnOff);
			w.WriteLine(p.OnLeg);
			w.WriteLine(p.VersusPace);
			w.WriteLine(p.VersusSpin);
			w.WriteLine(p.VersusSeamAndSwing);
			w.WriteLine(p.DefaultStrikeRateODI);
			w.WriteLine(p.Aggression);
			w.WriteLine(p.Rash);
			w.WriteLine(p.PreferredBattingPosition);
			w.WriteLine(p.PreferredBowlingPosition);
			w.WriteLine(p.PreferredFieldPosition);
			w.WriteLine(p.BowlingAction);
			w.WriteLine(p.BowlingControl);
			w.WriteLine(p.MinSpeed);
			w.WriteLine(p.MaxSpeed);
			w.WriteLine(p.MaxSeamOff);
			w.WriteLine(p.MaxSeamLeg);
			w.WriteLine(p.MaxSwingOff);
			w.WriteLine(p.MaxSwingLeg);
			w.WriteLine(p.MaxSpinOff);
			w.WriteLine(p.MaxSpinLeg);
			w.WriteLine(p.ReverseSwing);
			w.WriteLine(p.Stamina);
			w.WriteLine(p.Accuracy);
			w.WriteLine(p.Reflexes);
			w.WriteLine(p.ThrowStrength);
			w.WriteLine(p.PitchSpeed);
			w.WriteLine(p.FieldSpeed);
			w.WriteLine(p.Fitness);
			w.WriteLine(p.Strength);
			w.WriteLine(p.Popularity);
			w.WriteLine(p.Money);
			WriteList(w, p.Attributes);
			// Restored before the career part, at the same point where Read restores Ignore.
			PlayerDescription.AllowTraits = savedAllowTraits;

			// The flag is always 1, so every saved record carries the full career part, even one
			// that was read without it.
			w.WriteLine(1);
			w.WriteLine(p.IsPlayer ? 1 : 0);
			w.WriteLine(p.CanDelete ? 1 : 0);
			w.WriteLine(p.IsCareerPlayer ? 1 : 0);
			w.WriteLine(p.Reclassified ? 1 : 0);
			w.WriteLine(p.Level);
			w.WriteLine(p.Experience);
			w.WriteLine(p.NextExperience);
			w.WriteLine(p.PreviousExperience);
			w.WriteLine(p.StartExperience);
			w.WriteLine(p.Points);
			w.WriteLine(p.BattingForm);
			w.WriteLine(p.BowlingForm);
			w.WriteLine(p.Injury);
			w.WriteLine(p.InjuryTime);
			w.WriteLine(p.MaxInjuryTime);
			w.WriteLine(p.InjuryType);
			w.WriteLine(p.InjuryHigh);
			w.WriteLine(p.InjuryMid);
			w.WriteLine(p.InjuryLow);
			w.WriteLine(p.QualityOfLife);
			w.WriteLine(p.RejectCaptaincy);
			w.WriteLine(p.CaptainMatches);
			w.WriteLine(p.TrainTime);
			w.WriteLine(p.TrainCardio);
			w.WriteLine(p.TrainWeights);
			w.WriteLine(p.TrainStretch);
			w.WriteLine(p.TrainBatting);
			w.WriteLine(p.TrainBowling);
			w.WriteLine(p.TrainFielding);
			w.WriteLine(p.scoreBatting);
			w.WriteLine(p.scoreBowling);
			w.WriteLine(p.startBatting);
			w.WriteLine(p.startBowling);
			w.WriteLine(p.startFielding);
			w.WriteLine(p.LastTeam);
			w.WriteLine(p.URL);
			w.WriteLine(p.Runs);
			w.WriteLine(p.Innings);
			w.WriteLine(p.NotOuts);
			w.WriteLine(p.BallsFaced);
			w.WriteLine(p.Fours);
			w.WriteLine(p.Sixes);
			w.WriteLine(p.Fifties);
			w.WriteLine(p.Hundreds);
			w.WriteLine(p.HighestScore);
			w.WriteLine(p.HighestNotOut ? 1 : 0);
			w.WriteLine(p.MostRuns);
			w.WriteLine(p.Wickets);
			w.WriteLine(p.Balls);
			w.WriteLine(p.RunsConceded);
			w.WriteLine(p.FourWicketHauls);
			w.WriteLine(p.FiveWicketHauls);
			w.WriteLine(p.TenWicketHauls);
			w.WriteLine(p.MostWickets);
			w.WriteLine(p.Catches);
			w.WriteLine(p.Stumpings);
			w.WriteLine(p.Runouts);
			WriteList(w, p.History);
			WriteList(w, p.awards);

			// The count comes from InjuryHistory alone, so InjuryDate and InjuryDuration must be
			// at least as long or the indexing throws.
			int count = p.InjuryHistory == null ? 0 : p.InjuryHistory.Count;
			w.WriteLine(count);
			for (int i = 0; i < count; i++)
			{
				w.WriteLine(p.InjuryHistory[i]);
				w.WriteLine(p.InjuryDate[i].Ticks);
				w.WriteLine(p.InjuryDuration[i]);
			}

			// Equipment's count likewise sets the count for Durability and MaxDurability, which
			// must be at least as long.
			count = p.Equipment == null ? 0 : p.Equipment.Count;
			w.WriteLine(count);
			for (int i = 0; i < count; i++)
			{
				w.WriteLine(p.Equipment[i]);
				w.WriteLine(p.Durability[i]);
				w.WriteLine(p.MaxDurability[i]);
			}

			// Entries are written in the dictionary's enumeration order; Read rebuilds the
			// dictionary by key, so that order does not matter.
			w.WriteLine(p.Relationship == null ? 0 : p.Relationship.Count);
			if (p.Relationship != null)
				foreach (string other in p.Relationship.Keys)
				{
					w.WriteLine(other);
					w.WriteLine(p.Relationship[other]);
				}

			w.WriteLine(p.sponsorship == null ? 0 : p.sponsorship.Count);
			if (p.sponsorship != null)
				foreach (CareerSponsorship s in p.sponsorship)
				{
					w.WriteLine(s.Name);
					w.WriteLine(s.Start.Ticks);
					w.WriteLine(s.Duration);
					w.WriteLine(s.Amount);
				}

			// Each career entry is written as a mode number followed by that mode's
			// CareerDescription.Save output, the order Read parses.
			w.WriteLine(p.career == null ? 0 : p.career.Count);
			if (p.career != null)
				foreach (GameInstance.GameMode mode in p.career.Keys)
				{
					w.WriteLine((int)mode);
					p.career[mode].Save(w);
				}

			w.WriteLine(p.careerHistory == null ? 0 : p.careerHistory.Count);
			if (p.careerHistory != null)
				foreach (GameInstance.GameMode mode in p.careerHistory.Keys)
				{
					w.WriteLine((int)mode);
					w.WriteLine(p.careerHistory[mode].Count);
					foreach (CareerDescription c in p.careerHistory[mode])
						c.Save(w);
				}

			// A null history writes count 0 and reads back as an empty dictionary.
			foreach (Dictionary<GameInstance.GameMode, List<float>> history in new Dictionary<GameInstance.GameMode, List<float>>[] { p.BattingFormHistory, p.BowlingFormHistory })
			{
				w.WriteLine(history == null ? 0 : history.Count);
				if (history != null)
					foreach (GameInstance.GameMode mode in history.Keys)
					{
						w.WriteLine((int)mode);
						// For each mode: the mode number, the count, then one value per line,
						// which is the layout ReadFloats reads.
						w.WriteLine(history[mode].Count);
						foreach (float v in history[mode])
							w.WriteLine(v);
					}
			}
		}
	}
}
