/*
 * Trait that changes only batting skill, raising it as the current innings progresses outside Test
 * mode. Every other stat comes back as its unboxed input.
 */
using Cricket.Main;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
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
		public float calc_aggression(object value) {
			return (float)value;
		}
		public float calc_settled(object value) {
			return (float)value;
		}
		public float calc_placement(object value) {
			return (float)value;
		}
		public float calc_accuracy(object value) {
			return (float)value;
		}
		public float calc_speed(object value) {
			return (float)value;
		}
		public float calc_strength(object value) {
			return (float)value;
		}
		public float calc_power(object value) {
			return (float)value;
		}
		public float calc_stamina(object value) {
			return (float)value;
		}
		public float calc_timing(object value) {
			return (float)value;
		}
		public float calc_bowling_skill(object value) {
			return (float)value;
		}
		public float calc_batting_skill(object value) {
			float ret = (float)value;

			// Test matches, and innings numbers that IsInningValid rejects, leave the skill
			// untouched.
			if (PlayerDescription.globalInstance.Mode != GameInstance.GameMode.Test) {
				var inning = PlayerDescription.globalInstance.InningNumber;
				if (PlayerDescription.globalInstance.IsInningValid(inning)) {
					var overs = PlayerDescription.globalInstance.InningStatistics[inning].Over.Count;
					var maxOvers = PlayerDescription.globalInstance.MaximumOvers;

					// The multiplier goes from 1.0 with no overs to 1.1 at the overs limit. With
					// 20 overs, 10 bowled turns a skill of 60 into 63. The division is done in
					// float because 0.1f * overs is already float, and the result is not clamped.
					ret = ret * (1 + (0.1f * overs / maxOvers));
				}
			}


			return ret;
		}

		public float calc_loft(object value) {
			return (float)value;
		}
	}
}
