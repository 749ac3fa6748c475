/*
 * Lowers bowling skill in proportion to the current partnership, but only while the current inning
 * number is valid; every other calc_ method returns its input unchanged. The partnership is read
 * from PlayerDescription.globalInstance, not from value, so the same skill can give different
 * results ball to ball.
 */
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
			// With an invalid inning, the partnership is never read and the skill passes through
			// unchanged.
			if (PlayerDescription.globalInstance.IsInningValid(inning)) {
				var partnership = PlayerDescription.globalInstance.GetPartnershipRuns();
				// The golden arm turned around: down to 0.75x once the partnership reaches 100
				// runs; for example, 40 runs gives 0.9x.
				ret = ret * (1 - (Math.Min(1.0f, partnership / 100.0f)) * 0.25f);
			}

			// No cap is needed here, because the multiplier is at most 1. At 150 runs it stays at
			// 0.75x, so skill 80 gives 60.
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
