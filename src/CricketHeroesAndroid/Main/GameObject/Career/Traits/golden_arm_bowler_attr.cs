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

			var inning = PlayerDescription.globalInstance.InningNumber;
			if (PlayerDescription.globalInstance.IsInningValid(inning)) {
				var partnership = PlayerDescription.globalInstance.GetPartnershipRuns();
				// The bonus grows with the partnership and is capped at 1.25x once it reaches 100
				// runs; for example, 40 runs gives 1.1x. The result is clamped to 100.
				ret = ret * (1+(Math.Min(1.0f,partnership / 100.0f)) * 0.25f);
				if (ret > 100) {
					ret = 100;
				}
			}

			return ret;
		}
		public float calc_batting_skill(object tmp) {
			return (float)tmp;
		}
		public float calc_loft(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
	}
}
