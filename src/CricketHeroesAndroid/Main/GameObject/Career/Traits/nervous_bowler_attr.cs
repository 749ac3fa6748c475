using System;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// Bowling skill drops as the batsmen's partnership grows; other stats are unchanged.
	/// </summary>
	public class nervous_bowler_attr : trait {
		public string getTitle() {
			return "Nervous Bowler";
		}
		public string getDescr() {
			return "You're a handful while the wickets keep falling, but a big partnership gets under your skin and the wheels can come off.";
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
				// The golden arm turned around: down to 0.75x once the partnership reaches 100
				// runs; for example, 40 runs gives 0.9x.
				ret = ret * (1 - (Math.Min(1.0f, partnership / 100.0f)) * 0.25f);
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
