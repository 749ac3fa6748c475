/*
 * Trait that changes only bowling skill, and every other stat passes through. Outside Test mode,
 * for a valid current innings, it scales the skill by the overs the innings has seen, read from
 * the shared PlayerDescription.globalInstance.
 */
using Cricket.Main;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	public class death_bowler_attr : trait {
		public string getTitle() {
			return "Death Bowler";
		}
		public string getDescr() {
			return "You have nerves of steel and thrive on bowling at the tail end of the inning. Not so much at the start of proceedings though.";
		}
		public bool canAffectOthers(int type) {
			return false;
		}
		/// <summary>
		/// Each calc_ method unboxes its argument, so value must be a boxed float; any other boxed
		/// type throws InvalidCastException.
		/// </summary>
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
			float ret = (float)value;

			if (PlayerDescription.globalInstance.Mode != GameInstance.GameMode.Test) {
				var inning = PlayerDescription.globalInstance.InningNumber;
				if (PlayerDescription.globalInstance.IsInningValid(inning)) {
					var overs = PlayerDescription.globalInstance.InningStatistics[inning].Over.Count;
					var maxOvers = PlayerDescription.globalInstance.MaximumOvers;
					// Ninety percent of the overs limit, truncated: a limit of 20 overs gives 18.
					var tailEndOver = (int)(0.9f * maxOvers);

					// The multiplier climbs linearly from 0.9 with no overs to 1.0 at tailEndOver,
					// and keeps rising past it. With 20 overs, 9 bowled gives 0.95 and 20 gives
					// about 1.011. Nothing clamps the result.
					ret = ret * (0.9f + (0.1f * overs / tailEndOver));
				}
			}

			return ret;
		}

		public float calc_batting_skill(object value) {
			return (float)value;
		}

		public float calc_loft(object value) {
			return (float)value;
		}
	}
}
