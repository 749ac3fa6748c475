using System;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// Adds a fixed offset to bowling skill that stays the same for each player.
	/// </summary>
	public class maverick_bowler_attr : trait {
		public string getTitle() {
			return "Maverick";
		}
		public string getDescr() {
			return "You bowl on instinct and never the same ball twice. Some days it all goes wrong, but when you're on, nobody can read you.";
		}
		public bool canAffectOthers(int type) {
			return false;
		}
		public float calc_aggression(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_settled(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_placement(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_accuracy(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_speed(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_strength(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_power(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_stamina(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_timing(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_bowling_skill(object tmp) {
			var rnd = new Random((int)PlayerDescription.globalInstance.UniqueID);
			int factor = 0;
			float ret = (float)tmp;

			// As for the maverick batsman: the last of skill-many draws is kept, an offset of
			// -20 to +19.
			for (int x = 0; x < (int)ret; x++) {
				factor = (-20 + (rnd.Next() % 40));
			}

			ret += factor;

			if (ret < 0) {
				ret = 0;
			}
			if (ret > 100) {
				ret = 100;
			}

			return ret;
		}
		public float calc_batting_skill(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_loft(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
	}
}
