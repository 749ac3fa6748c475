/*
 * Trait that changes only bowling skill, raising it with the runs of the current partnership.
 * Unlike the over-based traits, it applies in every game mode, as long as the innings number is
 * valid.
 */
using System;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	public class golden_arm_bowler_attr : trait     {
		public string getTitle() {
			return "Golden Arm";
		}
		public string getDescr() {
			return "You'll happy turn your arm over to while away the time, but you have an uncanny knack for taking wickets at just the righ time.";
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
			float ret = (float)value;

			var inning = PlayerDescription.globalInstance.InningNumber;
			if (PlayerDescription.globalInstance.IsInningValid(inning)) {
				var partnership = PlayerDescription.globalInstance.GetPartnershipRuns();
				// The bonus tops out at a quarter of the skill once the partnership reaches 100
				// runs. For example, 40 runs turn 60 into 66, while 200 runs still give only the
				// full 1.25 factor.
				ret = ret * (1+(Math.Min(1.0f,partnership / 100.0f)) * 0.25f);
				// Clamped to 100: a skill of 90 at the full bonus would otherwise be 112.5.
				if (ret > 100) {
					ret = 100;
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
