/*
 * Holds the game's settings as one shared instance whose public writable properties double as the
 * keys of a plain text file. Load and Save walk those properties by reflection, so adding a
 * property with a default is enough to have it read and written, and renaming one orphans its
 * saved line. Tuning factors are kept apart: LoadSpecial fills a static table shared by every
 * instance, and GetSpecial reads it by exact key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Cricket.Utility;

namespace Cricket.Main.GameObject
{
	/// <summary>
	/// The player's settings. options.ini holds one "Name=value" line per setting (the names of
	/// the properties below); a missing line keeps the default and an unknown one is skipped.
	/// special.cfg holds the tuning factors read with GetSpecial, one "KEY=value" line each.
	/// </summary>
	[Serializable]
	public class OptionsManager
	{
		public enum DifficultyLevel { Beginner, Easy, Normal, Hard, Pro, Dynamic };
		public enum CommentaryType { None, PakPassion };

		private static OptionsManager instance;
		public static OptionsManager Instance
		{
			get
			{
				if (instance == null)
					instance = new OptionsManager();
				return instance;
			}
		}

		/// <summary>
		/// LoadSpecial replaces this table as a whole. GetSpecial throws KeyNotFoundException for a
		/// key the table lacks, so the file must be loaded before any factor is read.
		/// </summary>
		private static Dictionary<string, float> special = new Dictionary<string, float>();

		/// <summary>The match's state stack, kept while a saved game is being resumed.</summary>
		[NonSerialized]
		public Stack<GameState> GameState;

		public int Width { get; set; } = 960;
		public int Height { get; set; } = 540;
		public bool Fullscreen { get; set; } = false;
		public int NewWidth { get; set; } = -1;
		public int NewHeight { get; set; } = -1;
		public int InternalWidth { get; set; } = 960;
		public int InternalHeight { get; set; } = 540;
		public int AspectWidth { get; set; } = 16;
		public int AspectHeight { get; set; } = 9;
		public float PixelWidth { get; set; } = 1;
		public float PixelHeight { get; set; } = 1;
		public int MinFrameRate { get; set; } = 30;
		public string LastProfile { get; set; } = "";

		public float SoundVolume { get; set; } = 100;
		public float MusicVolume { get; set; } = 100;
		public float CommentaryVolume { get; set; } = 100;
		public float AmbientVolume { get; set; } = 100;

		public int TiltControls { get; set; } = 0;
		public bool SwipeControls { get; set; } = true;
		public int BattingMethod { get; set; } = 0;
		public int KeyA { get; set; } = 83;
		public int KeyB1 { get; set; } = 93;
		public int KeyB2 { get; set; } = 94;
		public int KeyC { get; set; } = 85;
		public int KeyD { get; set; } = 86;
		public int KeyE { get; set; } = 87;
		public int KeyQ { get; set; } = 99;
		public int KeyS { get; set; } = 101;
		public int KeyW { get; set; } = 105;
		public int KeyX { get; set; } = 106;
		public int KeyZ { get; set; } = 108;

		public DifficultyLevel Level { get; set; } = DifficultyLevel.Normal;
		public int Camera { get; set; } = 0;
		public float Speed { get; set; } = 3;
		public float SimSpeed { get; set; } = 1;
		public int Interval { get; set; } = 0;
		public int BallColour { get; set; } = 0;
		public int CloneField { get; set; } = 0;
		public int Deterioration { get; set; } = 2;
		public int PitchVariation { get; set; } = 4;
		public float ExpectedFCDraws { get; set; } = 0.3f;
		public CommentaryType commentaryType { get; set; } = CommentaryType.None;

		public bool Simulate { get; set; } = false;
		public bool QuickSimulation { get; set; } = false;
		public bool ThreadSim { get; set; } = false;
		public bool ManualSelect { get; set; } = false;
		public bool AutoReplay { get; set; } = true;
		public bool Use3D { get; set; } = true;
		public bool ShowHUD { get; set; } = true;
		public bool TimingBar { get; set; } = true;
		public bool RunBar { get; set; } = true;
		public bool AutoPower { get; set; } = false;
		public bool WatchCPU { get; set; } = false;
		public bool Play { get; set; } = false;
		public bool PlayOver { get; set; } = false;
		public bool OnlyPlayer { get; set; } = false;
		public bool Reviews { get; set; } = true;
		public bool AllowRain { get; set; } = true;
		public bool AllowBadLight { get; set; } = true;
		public bool Nightwatchman { get; set; } = true;
		public bool DynamicClouds { get; set; } = true;
		public bool IsPCPL { get; set; } = false;
		public bool ShareStats { get; set; } = false;
		public bool SaveGraphs { get; set; } = false;
		public bool OUT_DEBUG { get; set; } = false;

		/// <summary>Reads options.ini (a write-folder copy with the same file name wins).</summary>
		public void Load(string path)
		{
			FastFileReader f = new FastFileReader(Game.Asset(path));
			while (!f.EndOfStream)
			{
				string line = f.ReadLine();
				int eq = line.IndexOf('=');
				// An index below 1 skips lines with no '=' and lines that begin with it, which
				// have no name.
				if (eq < 1)
					continue;
				// GetProperty matches by case-sensitive name. Instance has no setter and fails
				// CanWrite, and GameState is a field rather than a property, so neither can be set
				// from the file.
				PropertyInfo pi = GetType().GetProperty(line.Substring(0, eq).Trim());
				if (pi == null || !pi.CanWrite)
					continue;
				string value = line.Substring(eq + 1).Trim();
				// Enums are parsed by member name, e.g. Level=Hard, and every other type goes
				// through Convert.ChangeType, so a bool needs True or False. A malformed value
				// throws and stops the load, leaving the earlier lines already applied.
				pi.SetValue(this, pi.PropertyType.IsEnum ? Enum.Parse(pi.PropertyType, value) : Convert.ChangeType(value, pi.PropertyType));
			}
			f.Close();
		}

		/// <summary>Writes every setting to the write folder under the file name of path.</summary>
		public void Save(string path)
		{
			// Keeps only the part after the last separator, so options.ini under any folder is
			// written as WriteFolder + options.ini.
			string name = path.IndexOf(Game.PATH_SEPARATOR) != -1 ? path.Substring(path.LastIndexOf(Game.PATH_SEPARATOR) + 1) : path;
			using (StreamWriter w = new StreamWriter(Game.WriteFolder + name))
			{
				// Enum values print as member names and bools as True or False, the same forms
				// Load parses back.
				foreach (PropertyInfo pi in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (pi.CanWrite)
						w.WriteLine(pi.Name + "=" + pi.GetValue(this));
			}
		}

		/// <summary>Reads special.cfg: one "KEY=value" line per tuning factor.</summary>
		public static void LoadSpecial(string path)
		{
			// The factors are built into a new table that is swapped in only at the end, so a line
			// that fails float.Parse leaves the previous factors in place.
			Dictionary<string, float> values = new Dictionary<string, float>();
			foreach (string line in Game.AssetToLines(path))
			{
				int eq = line.IndexOf('=');
				// A line with no '=' or with an empty key is ignored, and a repeated key keeps its
				// last value.
				if (eq > 0)
					values[line.Substring(0, eq).Trim()] = float.Parse(line.Substring(eq + 1).Trim());
			}
			special = values;
		}

		public float GetSpecial(string key)
		{
			return special[key];
		}
	}
}
