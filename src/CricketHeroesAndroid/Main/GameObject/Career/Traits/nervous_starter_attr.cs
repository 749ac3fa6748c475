/*
 * Scales batting skill by how settled the batsman is, read from PlayerDescription.globalInstance
 * rather than from value; every other calc_ method returns its input unchanged.
 */
using System;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// Batting skill is lower until the batsman is settled; other stats are unchanged.
	/// </summary>
	public class nervous_starter_attr : trait {
		public string getTitle() {
			return "Nervous Starter";
		}
		public string getDescr() {
			return "The first few balls are torture. Once you've got your eye in you're as good as anyone, but get you early and you're gone.";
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
			// For example, skill 70 at settled 0.5 gives 70 × 0.95 = 66.5. Only the upper end of
			// settled is capped, so any value over 1 gives 1.0x.
			float ret = (float)value;

			// From 0.9x on arrival up to 1.0x once fully settled (settled is 0..1).
			ret = ret * (0.9f + 0.1f * Math.Min(1.0f, PlayerDescription.globalInstance.GetSettled()));

			// No clamp to 100 is needed, since the multiplier never goes above 1.0 once settled is
			// capped.
			return ret;
		}
		public float calc_loft(object value) {
			return (float)value;
		}
	}
}
