using System;
using System.Collections.Generic;

using Cricket.Utility;

namespace Cricket.Main.GameObject
{
	/// <summary>
	/// The selection policies of policy.bdb by name. A record is one value per line: name,
	/// BatSkill, BatPlacement, BatPower, BatStrikeRate, BowlSkill, BowlSeam, BowlSwing, BowlSpin,
	/// AllroundBat, AllroundBowl; records follow one another to the end of the file.
	/// </summary>
	[Serializable]
	public class SelectionPolicyManager
	{
		private static SelectionPolicyManager instance;
		public static SelectionPolicyManager Instance
		{
			get
			{
				if (instance == null)
					instance = new SelectionPolicyManager();
				return instance;
			}
		}

		public Dictionary<string, SelectionPolicy> List = new Dictionary<string, SelectionPolicy>();

		public void Load(string path)
		{
			Dictionary<string, SelectionPolicy> list = new Dictionary<string, SelectionPolicy>();
			FastFileReader f = new FastFileReader(Game.Asset(path));
			while (!f.EndOfStream)
			{
				string name = f.ReadLine();
				if (name.Length == 0)
					break;
				SelectionPolicy p = new SelectionPolicy();
				p.BatSkill = float.Parse(f.ReadLine());
				p.BatPlacement = float.Parse(f.ReadLine());
				p.BatPower = float.Parse(f.ReadLine());
				p.BatStrikeRate = float.Parse(f.ReadLine());
				p.BowlSkill = float.Parse(f.ReadLine());
				p.BowlSeam = float.Parse(f.ReadLine());
				p.BowlSwing = float.Parse(f.ReadLine());
				p.BowlSpin = float.Parse(f.ReadLine());
				p.AllroundBat = float.Parse(f.ReadLine());
				p.AllroundBowl = float.Parse(f.ReadLine());
				list[name] = p;
			}
			f.Close();
			List = list;
		}
	}
}
