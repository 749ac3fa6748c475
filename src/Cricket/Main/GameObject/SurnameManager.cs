using System;
using System.Collections.Generic;

namespace Cricket.Main.GameObject
{
	/// <summary>Surname pools by nationality (surnames.bdb, in the form of names.bdb).</summary>
	[Serializable]
	public class SurnameManager
	{
		private static SurnameManager instance;
		public static SurnameManager Instance
		{
			get
			{
				if (instance == null)
					instance = new SurnameManager();
				return instance;
			}
		}

		/// <summary>Keyed by nationality in lower case.</summary>
		public Dictionary<string, List<string>> List = new Dictionary<string, List<string>>();

		public void Load(string path)
		{
			List = NameManager.LoadPools(path);
		}

		public string GetName(string nationality)
		{
			return NameManager.Pick(List, nationality);
		}
	}
}
