using Cricket.Main;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// Batting skill rises with overs faced in limited-overs play; other stats are unchanged.
	/// </summary>
	public class finisher_attr : trait {
		public string getTitle() {
			return "Finisher";
		}
		public string getDescr() {
			return "When the going gets tough you get going. You're likely to step when the pressure is on. Plenty to get off not many balls? Easy peasy.";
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
			float ret = (float)tmp;
			return ret;
		}
		public float calc_batting_skill(object tmp) {
			float ret = (float)tmp;

			if (PlayerDescription.globalInstance.Mode != GameInstance.GameMode.Test) {
				var inning = PlayerDescription.globalInstance.InningNumber;
				if (PlayerDescription.globalInstance.IsInningValid(inning)) {
					var overs = PlayerDescription.globalInstance.InningStatistics[inning].Over.Count;
					var maxoversinning = PlayerDescription.globalInstance.MaximumOvers;

					// Goes from 1.0x at the start to 1.1x at the final over. For example, with 20
					// max overs, at over 10 the factor is 1.05.
					ret = ret * (1 + (0.1f * overs / maxoversinning));
				}
			}


			return ret;
		}

		public float calc_loft(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
	}
}
