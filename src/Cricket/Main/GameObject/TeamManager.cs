using System;
using System.Collections.Generic;
using System.IO;

using Cricket.Resources.Maths;
using Cricket.Utility;
using Utility.Graphics;

namespace Cricket.Main.GameObject
{
	/// <summary>
	/// Holds every team of teams.bdb by key, who controls each side of a match, and the
	/// generation of teams and players for career mode.
	/// Record (one value per line): key, abbrev, kit, type, home ground, spritesheet, animation,
	/// lockable, hemisphere, captain, keeper, colours C1 C2 C3 Shirt Collar ShoulderPatch ShirtSleeve
	/// ShirtStripe ShirtSide Pants PantsStripe Helmet ("r,g,b,a"), then the lists Players, Squad,
	/// StartingLineup and Bowlers, each a count followed by that many names. The file holds one
	/// record after another to its end.
	/// </summary>
	[Serializable]
	public class TeamManager
	{
		public enum Control { HumanKeyboard, CPU, HUMAN_PLAYER = HumanKeyboard, Yes = HumanKeyboard };
		public enum Choice { Bat, Bowl };

		public static Colour[] PALETTE = new Colour[] {
			new Colour(1f, 1f, 1f, 1f), new Colour(0.9f, 0.9f, 0.85f, 1f), new Colour(0.1f, 0.1f, 0.1f, 1f), new Colour(0.5f, 0.5f, 0.5f, 1f),
			new Colour(0.8f, 0.1f, 0.1f, 1f), new Colour(0.5f, 0.05f, 0.1f, 1f), new Colour(1f, 0.5f, 0f, 1f), new Colour(1f, 0.85f, 0.1f, 1f),
			new Colour(0.1f, 0.6f, 0.2f, 1f), new Colour(0f, 0.35f, 0.15f, 1f), new Colour(0.55f, 0.8f, 0.2f, 1f), new Colour(0.1f, 0.7f, 0.7f, 1f),
			new Colour(0.3f, 0.6f, 1f, 1f), new Colour(0.1f, 0.25f, 0.7f, 1f), new Colour(0.05f, 0.1f, 0.3f, 1f), new Colour(0.45f, 0.2f, 0.6f, 1f),
			new Colour(0.9f, 0.4f, 0.7f, 1f), new Colour(0.45f, 0.3f, 0.15f, 1f)
		};

		public static bool wasCareer = false;
		public static Dictionary<string, List<string>> ToMove = new Dictionary<string, List<string>>();
		/// <summary>The text of the table as last read or written, as uploaded by the editors menu.</summary>
		public static string Serialized = "";

		private static TeamManager instance;
		public static TeamManager Instance
		{
			get
			{
				if (instance == null)
					instance = new TeamManager();
				return instance;
			}
		}

		public Dictionary<string, Team> TeamList { get; set; }
		public Dictionary<string, Control> Controls { get; set; }
		public string ServerTeam { get; set; }
		public string ClientTeam { get; set; }

		private Dictionary<string, float> strengthCache = new Dictionary<string, float>();

		public TeamManager()
		{
			TeamList = new Dictionary<string, Team>();
			Controls = new Dictionary<string, Control>();
		}

		/// <summary>Teams that are not lockable; lockable teams stay out of the selection lists.</summary>
		public Dictionary<string, Team> UnlockedTeamList
		{
			get
			{
				Dictionary<string, Team> list = new Dictionary<string, Team>();
				foreach (string k in TeamList.Keys)
					if (!TeamList[k].Lockable)
						list.Add(k, TeamList[k]);
				return list;
			}
		}

		public void Load(string path)
		{
			Load(path, null, false);
		}

		public void Load(string path, Action onDone)
		{
			Load(path, onDone, false);
		}

		/// <summary>
		/// Replaces the team list with the table at path (a write-folder copy with the same file name
		/// wins, as for every asset). Controls and squads of teams that are still there are kept
		/// unless resetControls is set; new teams start CPU-controlled.
		/// </summary>
		public void Load(string path, Action onDone, bool resetControls)
		{
			Dictionary<string, Team> list = new Dictionary<string, Team>();
			FastFileReader f = new FastFileReader(Game.Asset(path));
			while (!f.EndOfStream)
			{
				string key;
				Team t = Read(f, out key);
				if (t == null)
					break;
				list[key] = t;
			}
			f.Close();

			foreach (string k in list.Keys)
				if (!resetControls && TeamList.ContainsKey(k))
					list[k].Squad = TeamList[k].Squad;
			TeamList = list;
			strengthCache.Clear();
			if (resetControls)
				Controls.Clear();
			foreach (string k in TeamList.Keys)
				if (!Controls.ContainsKey(k))
					Controls.Add(k, Control.CPU);

			Serialized = ToText();

			if (onDone != null)
				onDone();
		}

		/// <summary>Reads one team record and adds it to the list (a save game's team block).</summary>
		public void LoadSingle(FastFileReader f)
		{
			string key;
			Team t = Read(f, out key);
			TeamList[key] = t;
			if (!Controls.ContainsKey(key))
				Controls.Add(key, Control.CPU);
			strengthCache.Remove(key);
		}

		/// <summary>
		/// Writes the whole list to the write folder under the file name of path, where it
		/// overrides the packaged table.
		/// </summary>
		public void Save(string path)
		{
			string name = path.IndexOf(Game.PATH_SEPARATOR) != -1 ? path.Substring(path.LastIndexOf(Game.PATH_SEPARATOR) + 1) : path;
			Serialized = ToText();
			File.WriteAllText(Game.WriteFolder + name, Serialized);
		}

		public void Save(TextWriter dat, string key)
		{
			Write(dat, key, TeamList[key]);
		}

		/// <summary>Keeps the table's text in Serialized without touching the team list.</summary>
		public static void CacheTeams(string path)
		{
			Serialized = string.Join("\n", Game.AssetToLines(path)) + "\n";
		}

		private string ToText()
		{
			using (StringWriter w = new StringWriter())
			{
				foreach (string k in TeamList.Keys)
					Write(w, k, TeamList[k]);
				return w.ToString();
			}
		}

		private static Team Read(FastFileReader f, out string key)
		{
			key = f.ReadLine();
			if (key == null || key.Length == 0)
				return null;
			Team t = new Team();
			t.Abbrev = f.ReadLine();
			t.Kit = int.Parse(f.ReadLine());
			t.Type = (Team.TeamType)int.Parse(f.ReadLine());
			string s = f.ReadLine();
			t.HomeGround = s.Length > 0 ? s : null;
			t.Spritesheet = f.ReadLine();
			t.Animation = f.ReadLine();
			t.Lockable = f.ReadLine() == "1";
			t.Hemisphere = int.Parse(f.ReadLine());
			t.Captain = f.ReadLine();
			t.Keeper = f.ReadLine();
			t.C1 = new Colour(f.ReadLine());
			t.C2 = new Colour(f.ReadLine());
			t.C3 = new Colour(f.ReadLine());
			t.Shirt = new Colour(f.ReadLine());
			t.Collar = new Colour(f.ReadLine());
			t.ShoulderPatch = new Colour(f.ReadLine());
			t.ShirtSleeve = new Colour(f.ReadLine());
			t.ShirtStripe = new Colour(f.ReadLine());
			t.ShirtSide = new Colour(f.ReadLine());
			t.Pants = new Colour(f.ReadLine());
			t.PantsStripe = new Colour(f.ReadLine());
			t.Helmet = new Colour(f.ReadLine());
			t.Players = ReadList(f);
			t.Squad = ReadList(f);
			t.StartingLineup = ReadList(f);
			t.Bowlers = ReadList(f);
			return t;
		}

		private static List<string> ReadList(FastFileReader f)
		{
			int count = int.Parse(f.ReadLine());
			List<string> list = new List<string>();
			for (int i = 0; i < count; i++)
				list.Add(f.ReadLine());
			return list;
		}

		private static void Write(TextWriter w, string key, Team t)
		{
			w.WriteLine(key);
			w.WriteLine(t.Abbrev);
			w.WriteLine(t.Kit);
			w.WriteLine((int)t.Type);
			w.WriteLine(t.HomeGround ?? "");
			w.WriteLine(t.Spritesheet);
			w.WriteLine(t.Animation);
			w.WriteLine(t.Lockable ? 1 : 0);
			w.WriteLine(t.Hemisphere);
			w.WriteLine(t.Captain);
			w.WriteLine(t.Keeper);
			foreach (Colour c in new Colour[] { t.C1, t.C2, t.C3, t.Shirt, t.Collar, t.ShoulderPatch, t.ShirtSleeve, t.ShirtStripe, t.ShirtSide, t.Pants, t.PantsStripe, t.Helmet })
				w.WriteLine(ColourText(c ?? t.C1));
			foreach (List<string> l in new List<string>[] { t.Players, t.Squad, t.StartingLineup, t.Bowlers })
			{
				w.WriteLine(l == null ? 0 : l.Count);
				if (l != null)
					foreach (string n in l)
						w.WriteLine(n);
			}
		}

		private static string ColourText(Colour c)
		{
			return c.Red + "," + c.Green + "," + c.Blue + "," + c.Alpha;
		}

		/// <summary>Index of the palette colour nearest to c.</summary>
		public static int GetColourIndex(Colour c)
		{
			int best = 0;
			float bestD = float.MaxValue;
			for (int i = 0; i < PALETTE.Length; i++)
			{
				float d = Math.Abs(PALETTE[i].Red - c.Red) + Math.Abs(PALETTE[i].Green - c.Green) + Math.Abs(PALETTE[i].Blue - c.Blue);
				if (d < bestD)
				{
					bestD = d;
					best = i;
				}
			}
			return best;
		}

		public string GetTeamAt(int index)
		{
			int i = 0;
			foreach (string k in TeamList.Keys)
				if (i++ == index)
					return k;
			return null;
		}

		public void Set(string team, Control control)
		{
			Controls[team] = control;
		}

		private Control ControlOf(string team)
		{
			return team != null && Controls.ContainsKey(team) ? Controls[team] : Control.CPU;
		}

		public bool IsCPUBatting(GameInstance instance)
		{
			return ControlOf(instance.BattingTeam) == Control.CPU;
		}

		public bool IsCPUBowling(GameInstance instance)
		{
			return ControlOf(instance.BowlingTeam) == Control.CPU;
		}

		/// <summary>A managed side is the manager's own team, played by the computer under the manager's orders.</summary>
		public bool IsManagedBatting(GameInstance instance)
		{
			return instance.isManager && instance.BattingTeam == instance.managerTeam;
		}

		public bool IsManagedBowling(GameInstance instance)
		{
			return instance.isManager && instance.BowlingTeam == instance.managerTeam;
		}

		/// <summary>The match runs without input: both sides are computer-controlled, or it is
		/// simulated from its start whoever plays (the toss then settles itself for a player's side
		/// too).</summary>
		public bool IsSimulated(GameInstance instance)
		{
			return (IsCPUBatting(instance) && IsCPUBowling(instance)) || instance.SimulateFromStart;
		}

		/// <summary>The computer side of the match (the toss winner when both are, the bowling side when neither is).</summary>
		public string CPUTeam(GameInstance instance)
		{
			if (IsCPUBatting(instance) && IsCPUBowling(instance) && instance.WonToss != null)
				return instance.WonToss;
			return IsCPUBatting(instance) && !IsCPUBowling(instance) ? instance.BattingTeam : instance.BowlingTeam;
		}

		/// <summary>The toss winner bats or bowls, as the computer decides, and the sides are set to match.</summary>
		public void MakeCPUChoose(GameInstance instance)
		{
			string winner = instance.WonToss;
			string other = instance.BattingTeam == winner ? instance.BowlingTeam : instance.BattingTeam;
			bool bat = Cricket.Resources.Maths.Random.Rand.NextDouble() < (instance.Mode == GameInstance.GameMode.Test ? 0.7 : 0.5);
			instance.BattingTeam = bat ? winner : other;
			instance.BowlingTeam = bat ? other : winner;
			instance.Choices = bat ? Choice.Bat : Choice.Bowl;
		}

		/// <summary>The team plays at home when the venue is its home ground or lies in its country.</summary>
		public bool IsHomeTeam(string team, GameInstance instance)
		{
			if (team == null || !TeamList.ContainsKey(team) || instance.PitchDescription == null)
				return false;
			Team t = TeamList[team];
			return (t.HomeGround != null && t.HomeGround == instance.PitchDescription.Name)
				|| (t.Animation != null && instance.PitchDescription.Location != null && string.Compare(t.Animation, instance.PitchDescription.Location, true) == 0);
		}

		public bool IsNeutral(GameInstance instance)
		{
			return !IsHomeTeam(instance.BattingTeam, instance) && !IsHomeTeam(instance.BowlingTeam, instance);
		}

		public void ClearSquads()
		{
			foreach (Team t in TeamList.Values)
				t.Squad = new List<string>();
		}

		/// <summary>Each squad becomes the full player list again.</summary>
		public void ResetSquads()
		{
			foreach (Team t in TeamList.Values)
				t.Squad = new List<string>(t.Players);
		}

		public void ClearTeamCache()
		{
			strengthCache.Clear();
		}

		/// <summary>The team that lists the player (the first one, in table order), or null.</summary>
		public string FindTeam(string player)
		{
			foreach (string k in TeamList.Keys)
				if (TeamList[k].Players.Contains(player))
					return k;
			return null;
		}

		/// <summary>Like FindTeam, but only one of the two given teams counts.</summary>
		public string FindTeam(string player, string team1, string team2)
		{
			if (team1 != null && TeamList.ContainsKey(team1) && TeamList[team1].Players.Contains(player))
				return team1;
			if (team2 != null && TeamList.ContainsKey(team2) && TeamList[team2].Players.Contains(player))
				return team2;
			return null;
		}

		/// <summary>The team a result line names by its code ("AUS wins by ..."): its abbreviation
		/// or its flag animation, in any case; null when none has it.</summary>
		public string FindTeamName(string code)
		{
			foreach (string k in TeamList.Keys)
				if (string.Equals(TeamList[k].Abbrev, code, StringComparison.OrdinalIgnoreCase) || string.Equals(TeamList[k].Animation, code, StringComparison.OrdinalIgnoreCase))
					return k;
			return null;
		}

		public string FindTeamName(string player, string team1, string team2)
		{
			return FindTeam(player, team1, team2);
		}

		/// <summary>
		/// The international team of the given team's country: its own key when it is one, else the
		/// nationality most of its players have, else the international team with the same
		/// animation; the key itself when none is found.
		/// </summary>
		public string FindCareerCountry(string team)
		{
			if (team == null || !TeamList.ContainsKey(team) || TeamList[team].Type == Team.TeamType.International)
				return team;
			Dictionary<string, int> count = new Dictionary<string, int>();
			string best = null;
			foreach (string n in TeamList[team].Players)
			{
				if (!PlayerDescriptionManager.Instance.List.ContainsKey(n))
					continue;
				string c = PlayerDescriptionManager.Instance.List[n].Nationality;
				if (c == null || !TeamList.ContainsKey(c) || TeamList[c].Type != Team.TeamType.International)
					continue;
				count[c] = count.ContainsKey(c) ? count[c] + 1 : 1;
				if (best == null || count[c] > count[best])
					best = c;
			}
			if (best != null)
				return best;
			foreach (string k in TeamList.Keys)
				if (TeamList[k].Type == Team.TeamType.International && string.Compare(TeamList[k].Animation, TeamList[team].Animation, true) == 0)
					return k;
			return team;
		}

		/// <summary>
		/// -1 for a northern team (season from April), 1 for a southern one (season from November).
		/// A team without one of its own (0) takes its country's; team may also be an animation.
		/// </summary>
		public int GetHemisphere(string team)
		{
			if (team != null && TeamList.ContainsKey(team))
			{
				if (TeamList[team].Hemisphere != 0)
					return TeamList[team].Hemisphere;
				string country = FindCareerCountry(team);
				return country != team && TeamList[country].Hemisphere != 0 ? TeamList[country].Hemisphere : 1;
			}
			foreach (Team t in TeamList.Values)
				if (t.Animation != null && t.Hemisphere != 0 && string.Compare(t.Animation, team, true) == 0)
					return t.Hemisphere;
			return 1;
		}

		/// <summary>The hemisphere whose season holds the given month (1-12).</summary>
		public int GetHemisphere(int month)
		{
			return month >= 4 && month <= 9 ? -1 : 1;
		}

		private List<PlayerDescription> Members(string team)
		{
			List<PlayerDescription> list = new List<PlayerDescription>();
			if (team == null || !TeamList.ContainsKey(team))
				return list;
			Team t = TeamList[team];
			List<string> names = t.Squad != null && t.Squad.Count > 0 ? t.Squad : t.Players;
			foreach (string n in names)
				if (PlayerDescriptionManager.Instance.List.ContainsKey(n))
					list.Add(PlayerDescriptionManager.Instance.List[n]);
			return list;
		}

		/// <summary>Mean of the best six values (skills are 0-100), as 0-1 the match models
		/// reckon with; 0 for an empty team.</summary>
		private static float TopSix(List<float> values)
		{
			values.Sort();
			values.Reverse();
			int n = Math.Min(6, values.Count);
			if (n == 0)
				return 0;
			float sum = 0;
			for (int i = 0; i < n; i++)
				sum += values[i];
			return sum / n / 100f;
		}

		private static bool IsSpinner(PlayerDescription p)
		{
			return p.Type == PlayerDescription.BowlerType.OffSpin || p.Type == PlayerDescription.BowlerType.LegSpin;
		}

		public float GetBattingTeamStrength(string team)
		{
			List<float> v = new List<float>();
			foreach (PlayerDescription p in Members(team))
				v.Add(p.OriginalTiming);
			return TopSix(v);
		}

		public float GetBowlingTeamStrength(string team)
		{
			List<float> v = new List<float>();
			foreach (PlayerDescription p in Members(team))
				v.Add(p.OriginalSkill);
			return TopSix(v);
		}

		public float GetBowlingTeamSpinStrength(string team)
		{
			List<float> v = new List<float>();
			foreach (PlayerDescription p in Members(team))
				if (IsSpinner(p))
					v.Add(p.OriginalSkill);
			return TopSix(v);
		}

		public float GetBowlingTeamPaceStrength(string team)
		{
			List<float> v = new List<float>();
			foreach (PlayerDescription p in Members(team))
				if (!IsSpinner(p))
					v.Add(p.OriginalSkill);
			return TopSix(v);
		}

		public float GetBattingTeamSpinStrength(string team)
		{
			List<float> v = new List<float>();
			foreach (PlayerDescription p in Members(team))
				v.Add(p.OriginalTiming * p.VersusSpin);
			return TopSix(v);
		}

		public float GetBattingTeamPaceStrength(string team)
		{
			List<float> v = new List<float>();
			foreach (PlayerDescription p in Members(team))
				v.Add(p.OriginalTiming * p.VersusPace);
			return TopSix(v);
		}

		/// <summary>Batting and bowling strength together (0-1), kept until ClearTeamCache.</summary>
		public float GetTeamStrength(string team)
		{
			if (team != null && strengthCache.ContainsKey(team))
				return strengthCache[team];
			float s = (GetBattingTeamStrength(team) + GetBowlingTeamStrength(team)) / 2f;
			if (team != null)
				strengthCache[team] = s;
			return s;
		}

		/// <summary>
		/// Makes a new player of the given nationality and role (type: 0 batsman, 1 bowler,
		/// 2 all-rounder, 3 keeper, 4 any) whose main skills lie around level (0-1) give or take
		/// diff. The player is not added to any list.
		/// </summary>
		public PlayerDescription GeneratePlayer(string name, string nationality, int type, float level, float diff, bool isPlayer)
		{
			MersenneTwister r = Cricket.Resources.Maths.Random.Rand;
			Func<float, float> around = (float l) => Math.Max(5f, Math.Min(99f, (l + ((float)r.NextDouble() * 2f - 1f) * diff) * 100f));
			if (type == 4)
				type = r.Next() % 4;

			PlayerDescription p = new PlayerDescription();
			p.Name = name;
			p.Nationality = nationality;
			p.IsPlayer = isPlayer;
			p.IsCareerPlayer = isPlayer;
			p.Age = 18 + r.Next() % 14;
			p.Height = PlayerDescription.ConvertHeight(170 + r.Next() % 25);
			p.Weight = 65 + r.Next() % 25;
			p.SkinColour = r.Next() % 100;
			p.Hair = r.Next() % 4;
			p.Brows = r.Next() % 6;
			p.Eye = r.Next() % 4;
			p.EyeColour = r.Next() % 3;
			p.Mouth = r.Next() % 5;
			p.FacialHair = r.Next() % 8;
			p.Face = r.Next() % 4;
			p.BattingHand = r.NextDouble() < 0.25 ? PlayerDescription.HandType.Left : PlayerDescription.HandType.Right;
			p.BowlingHand = r.NextDouble() < 0.2 ? PlayerDescription.HandType.Left : PlayerDescription.HandType.Right;
			p.Type = (PlayerDescription.BowlerType)(r.Next() % 6);
			p.DeliveryType = PlayerDescription.BallType.Normal;

			bool bats = type == 0 || type == 2 || type == 3;
			bool bowls = type == 1 || type == 2;
			p.Role = type == 1 ? PlayerDescription.PlayerRole.Bowler : type == 2 ? PlayerDescription.PlayerRole.AllRounder : PlayerDescription.PlayerRole.Batsman;
			p.Keeper = type == 3;
			p._Timing = bats ? around(level) : around(level * 0.45f);
			p._Skill = bowls ? around(level) : around(level * 0.3f);
			p.Accuracy = type == 3 ? around(level) : around(level * 0.8f);
			p.Reflexes = type == 3 ? around(level) : around(level * 0.8f);
			p.BowlingControl = bowls ? around(level) : around(level * 0.5f);
			p.Placement = 10 + around(level) * 0.3f;
			p.OffFrontfoot = around(level); p.OffBackfoot = around(level);
			p.OnOff = around(level); p.OnLeg = around(level);
			p.VersusPace = 0.9f + (float)r.NextDouble() * 0.2f;
			p.VersusSpin = 0.9f + (float)r.NextDouble() * 0.2f;
			p.VersusSeamAndSwing = 0.9f + (float)r.NextDouble() * 0.2f;
			p.DefaultStrikeRateODI = 60 + (float)r.NextDouble() * 40;
			p.PreferredBattingPosition = bats ? r.Next() % 7 : 7 + r.Next() % 4;
			p.PreferredBowlingPosition = bowls ? r.Next() % 5 : 5 + r.Next() % 6;
			p.PreferredFieldPosition = "";
			SetBowlingRanges(p);
			p.PitchSpeed = 0.3f + (float)r.NextDouble() * 0.09f;
			p.FieldSpeed = 0.7f + (float)r.NextDouble() * 0.25f;
			p.ThrowStrength = 2.5f + (float)r.NextDouble();
			p.Strength = 60 + r.Next() % 40;
			p.TrainTime = 8;
			p.Fitness = around(level);
			p.Aggression = (float)r.NextDouble();
			p.Rash = (float)r.NextDouble() * 0.5f;
			p.BattingForm = 1;
			p.BowlingForm = 1;
			p.Level = 1;
			p.NextExperience = 100;
			return p;
		}

		/// <summary>Speed and movement ranges that fit the bowler's type.</summary>
		public static void SetBowlingRanges(PlayerDescription p)
		{
			MersenneTwister r = Cricket.Resources.Maths.Random.Rand;
			bool spin = IsSpinner(p);
			float top = spin ? 80 + r.Next() % 12 : p.Type == PlayerDescription.BowlerType.Medium ? 115 + r.Next() % 15 : 128 + r.Next() % 22 - (int)p.Type * 4;
			p.MaxSpeed = top;
			p.MinSpeed = top * 0.8f;
			p.MaxSeamOff = p.MaxSeamLeg = spin ? 1 : 6 + r.Next() % 14;
			p.MaxSwingOff = p.MaxSwingLeg = spin ? 1 : 6 + r.Next() % 14;
			p.MaxSpinOff = p.Type == PlayerDescription.BowlerType.OffSpin ? 20 + r.Next() % 20 : 2;
			p.MaxSpinLeg = p.Type == PlayerDescription.BowlerType.LegSpin ? 20 + r.Next() % 20 : 2;
			p.ReverseSwing = spin ? 0 : r.Next() % 20;
		}

		/// <summary>
		/// Makes a side of generated players with the given numbers of batsmen, bowlers, all-rounders
		/// and keepers (count is the whole side, the rest being any role) around skill ± spread.
		/// Names come from the name pools of nationality and are unique against existing, taken and
		/// the teams already planned; ages are minAge plus up to ageRange-1. Nothing is added to
		/// any list: the caller gets the players by name.
		/// </summary>
		public Dictionary<string, PlayerDescription> GenerateTeam(Dictionary<string, PlayerDescription> existing, Dictionary<string, List<string>> planned, string nationality, float skill, float spread, int count, int batsmen, int bowlers, int allrounders, int keepers, Dictionary<string, PlayerDescription> taken, string careerPlayer, int minAge, int ageRange)
		{
			MersenneTwister r = Cricket.Resources.Maths.Random.Rand;
			Dictionary<string, PlayerDescription> result = new Dictionary<string, PlayerDescription>();
			string nat = nationality.ToLower();
			for (int i = 0; i < count; i++)
			{
				int type = i < batsmen ? 0 : i < batsmen + bowlers ? 1 : i < batsmen + bowlers + allrounders ? 2 : i < batsmen + bowlers + allrounders + keepers ? 3 : 4;
				string name = null;
				for (int tries = 0; tries < 100; tries++)
				{
					name = NameManager.Instance.GenerateName(nat) + " " + NameManager.Instance.GetSurname(nat);
					bool used = result.ContainsKey(name) || (existing != null && existing.ContainsKey(name)) || (taken != null && taken.ContainsKey(name)) || name == careerPlayer;
					if (planned != null)
						foreach (List<string> l in planned.Values)
							used |= l.Contains(name);
					if (!used)
						break;
					name = null;
				}
				if (name == null)
					continue;
				PlayerDescription p = GeneratePlayer(name, nationality, type, skill, spread, false);
				p.Age = minAge + r.Next() % Math.Max(1, ageRange);
				result.Add(name, p);
			}
			return result;
		}

		/// <summary>
		/// Starts a career: the league is location's country's sides one tier above stage (as many
		/// as the career menu shows); a side the team list lacks is made of new players around
		/// level ± diff, and other domestic sides take no part. The player p (named name) joins the
		/// strongest side of the league (the national team when the country has none) in place of
		/// the weakest member of its first XI other than its keeper and named bowlers (so that he
		/// plays, the side keeps wicket and the overs can still be shared out), and players left in no side
		/// leave the list; every other player gets a fresh age (minAge plus up to ageRange-1, plus
		/// 0-6) and normal form; then onDone runs. players/teams, when given, replace the lists
		/// first.
		/// </summary>
		public void GenerateCareer(Dictionary<string, PlayerDescription> players, Dictionary<string, Team> teams, string location, int stage, float level, float diff, PlayerDescription p, string name, int minAge, int ageRange, string region, Action onDone)
		{
			if (players != null)
				PlayerDescriptionManager.Instance.List = players;
			if (teams != null)
				TeamList = teams;
			Dictionary<string, PlayerDescription> list = PlayerDescriptionManager.Instance.List;

			foreach (PlayerDescription o in list.Values)
			{
				o.IsPlayer = false;
				o.IsCareerPlayer = false;
			}

			string country = FindCareerCountry(location);
			MersenneTwister r = Cricket.Resources.Maths.Random.Rand;
			Dictionary<string, string> league = RegionalDescriptionManager.Instance.GenerateTeamNames(country, stage + 1, r.Next());
			foreach (string k in new List<string>(TeamList.Keys))
				if (TeamList[k].Type == Team.TeamType.Domestic && !league.ContainsValue(k))
					TeamList.Remove(k);
			foreach (string shortName in league.Keys)
				if (!TeamList.ContainsKey(league[shortName]))
					TeamList[league[shortName]] = MakeDomesticTeam(league[shortName], RegionalDescriptionManager.Instance.NamedList[shortName], country, level, diff, name, minAge, ageRange);

			string home = null;
			foreach (string k in league.Values)
				if (home == null || GetTeamStrength(k) > GetTeamStrength(home))
					home = k;
			if (home == null)
				home = country;

			p.Name = name;
			p.Nationality = country;
			p.IsPlayer = true;
			p.IsCareerPlayer = true;
			if (region != null)
				p.History.Add(region);
			list[name] = p;

			Team t = TeamList[home];
			string weakest = null;
			foreach (string m in t.StartingLineup.Count > 0 ? t.StartingLineup : t.Players)
				if (list.ContainsKey(m) && m != t.Keeper && (t.Bowlers == null || !t.Bowlers.Contains(m)) && (weakest == null || Math.Max(list[m].OriginalTiming, list[m].OriginalSkill) < Math.Max(list[weakest].OriginalTiming, list[weakest].OriginalSkill)))
					weakest = m;
			if (weakest != null)
			{
				Replace(t.Players, weakest, name);
				Replace(t.Squad, weakest, name);
				Replace(t.StartingLineup, weakest, name);
			}
			else
				t.Players.Add(name);
			foreach (string k in new List<string>(list.Keys))
				if (FindTeam(k) == null)
					list.Remove(k);

			foreach (string k in list.Keys)
			{
				if (k == name)
					continue;
				PlayerDescription o = list[k];
				o.Age = minAge + r.Next() % Math.Max(1, ageRange) + 2 * (r.Next() % 4);
				o.BattingForm = 1;
				o.BowlingForm = 1;
			}
			strengthCache.Clear();

			if (onDone != null)
				onDone();
		}

		/// <summary>
		/// A domestic side of the region made of new players (added to the player list): its
		/// first XI holds its first keeper and six who bowl (four bowlers, two all-rounders: with
		/// one of them replaced by the career player the overs can still be shared out), its flag
		/// one of TM1-TM10, as the season's rebuilt sides take (a result names its sides by flag,
		/// so the region's country flag left every result to no side), and its kit is a palette
		/// colour with its contrast.
		/// </summary>
		private Team MakeDomesticTeam(string key, RegionalDescription rd, string country, float level, float diff, string careerPlayer, int minAge, int ageRange)
		{
			Dictionary<string, PlayerDescription> list = PlayerDescriptionManager.Instance.List;
			Dictionary<string, PlayerDescription> made = GenerateTeam(list, null, country, level, diff, 16, 4, 4, 6, 2, null, careerPlayer, minAge, ageRange);
			Team t = new Team();
			t.Type = Team.TeamType.Domestic;
			t.HomeGround = rd.Homeground;
			t.Spritesheet = rd.Sheet;
			t.Animation = "TM" + (1 + TeamList.Count % 10);
			t.Abbrev = "";
			foreach (char c in key)
				if (char.IsUpper(c) && t.Abbrev.Length < 5)
					t.Abbrev += c;
			t.C1 = PALETTE[Cricket.Resources.Maths.Random.Rand.Next() % PALETTE.Length];
			t.C2 = t.C3 = Colour.GetContrast(t.C1, false);
			t.Shirt = t.Pants = t.Helmet = t.C1;
			t.Collar = t.ShoulderPatch = t.ShirtSleeve = t.ShirtStripe = t.ShirtSide = t.PantsStripe = t.C2;
			foreach (string n in made.Keys)
			{
				list[n] = made[n];
				t.Players.Add(n);
				t.Squad.Add(n);
				if (made[n].Keeper && t.Keeper == null)
					t.Keeper = n;
			}
			t.Captain = t.Players[0];
			foreach (string n in t.Players)
				if (t.StartingLineup.Count < 10 && n != t.Keeper)
					t.StartingLineup.Add(n);
			t.StartingLineup.Add(t.Keeper);
			return t;
		}

		private static void Replace(List<string> l, string from, string to)
		{
			if (l == null)
				return;
			int i = l.IndexOf(from);
			if (i != -1)
				l[i] = to;
		}
	}
}
