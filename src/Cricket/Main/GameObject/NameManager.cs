using System;
using System.Collections.Generic;

using Cricket.Utility;

namespace Cricket.Main.GameObject
{
	/// <summary>
	/// First-name pools by nationality (names.bdb), for generated players. A record is one value
	/// per line: the nationality, a count, then that many names; records follow one another to
	/// the end of the file. surnames.bdb has the same form (SurnameManager).
	/// </summary>
	[Serializable]
	public class NameManager
	{
		private static NameManager instance;
		public static NameManager Instance
		{
			get
			{
				if (instance == null)
					instance = new NameManager();
				return instance;
			}
		}

		/// <summary>Keyed by nationality in lower case.</summary>
		public Dictionary<string, List<string>> List = new Dictionary<string, List<string>>();

		public void Load(string path)
		{
			List = LoadPools(path);
		}

		public string GenerateName(string nationality)
		{
			return Pick(List, nationality);
		}

		public string GetSurname(string nationality)
		{
			return SurnameManager.Instance.GetName(nationality);
		}

		public static Dictionary<string, List<string>> LoadPools(string path)
		{
			Dictionary<string, List<string>> pools = new Dictionary<string, List<string>>();
			FastFileReader f = new FastFileReader(Game.Asset(path));
			while (!f.EndOfStream)
			{
				string nationality = f.ReadLine();
				if (nationality.Length == 0)
					break;
				int count = int.Parse(f.ReadLine());
				List<string> names = new List<string>();
				for (int i = 0; i < count; i++)
					names.Add(f.ReadLine());
				pools[nationality.ToLower()] = names;
			}
			f.Close();
			return pools;
		}

		/// <summary>
		/// A random name of the nationality's pool (a country's team key, or its animation code);
		/// of all pools when it has none.
		/// </summary>
		public static string Pick(Dictionary<string, List<string>> pools, string nationality)
		{
			List<string> names = null;
			if (nationality != null && !pools.ContainsKey(nationality.ToLower()))
				foreach (string k in TeamManager.Instance.TeamList.Keys)
					if (string.Compare(TeamManager.Instance.TeamList[k].Animation, nationality, true) == 0 && pools.ContainsKey(k.ToLower()))
						nationality = k;
			if (nationality == null || !pools.TryGetValue(nationality.ToLower(), out names) || names.Count == 0)
			{
				names = new List<string>();
				foreach (List<string> l in pools.Values)
					names.AddRange(l);
			}
			return names[Cricket.Resources.Maths.Random.Rand.Next() % names.Count];
		}
	}
}
