using System;
using System.IO;

namespace Cricket.Main.GameObject
{
	[Serializable]
	public class Profile
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// The active profile, whose name picks the per-profile folders (lineups, squads, order,
	/// bowling), and the save slots of the write folder.
	/// </summary>
	[Serializable]
	public class ProfileManager
	{
		/// <summary>Number of save slot files (save1.sv…) kept in the write folder.</summary>
		public static int SLOTS = 10;

		private static ProfileManager instance;
		public static ProfileManager Instance
		{
			get
			{
				if (instance == null)
					instance = new ProfileManager();
				return instance;
			}
		}

		public Profile ActiveProfile { get; set; }
		public bool LoggedIn { get; set; }

		/// <summary>The profile last used (from the options), or the default user.</summary>
		public void Load()
		{
			string name = OptionsManager.Instance.LastProfile;
			Recreate(name != null && name.Length > 0 ? name : Game.DefaultUser);
		}

		/// <summary>Makes name the active profile and makes sure its folders exist.</summary>
		public void Recreate(string name)
		{
			ActiveProfile = new Profile();
			ActiveProfile.Name = name;
			string folder = name.Replace(' ', '_');
			foreach (string kind in new string[] { "lineups", "squads", "order", "bowling" })
				Directory.CreateDirectory(Game.WriteFolder + Game.APPFOLDER + kind + Game.PATH_SEPARATOR + folder);
		}

		/// <summary>Writes each missing save slot as an empty slot (a single line EMPTY); existing slots are kept.</summary>
		public void CreateSaves()
		{
			Directory.CreateDirectory(Game.WriteFolder);
			for (int i = 1; i <= SLOTS; i++)
			{
				string path = Game.WriteFolder + "save" + i + ".sv";
				if (!File.Exists(path))
					File.WriteAllText(path, "EMPTY" + Environment.NewLine);
			}
		}
	}
}
