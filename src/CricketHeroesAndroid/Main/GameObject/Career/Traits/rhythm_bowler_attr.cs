/*
 * Raises bowling skill with the number of overs the current player has bowled in the current
 * innings, looked up in InningStatistics by name; every other calc_ method returns its input
 * unchanged.
 */
using System;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// Bowling skill grows with the overs the bowler has bowled in the innings; other stats are unchanged.
	/// </summary>
	public class rhythm_bowler_attr : trait {
		public string getTitle() {
			return "Rhythm Bowler";
		}
		public string getDescr() {
			return "You take a while to find your groove, but keep the ball in your hand and you only get better, over after over.";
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
			// The name comes from globalDescription while the statistics come from globalInstance;
			// the lookup relies on these matching the bowler's key.
			var name = PlayerDescription.globalDescription.Name;
			// The inning check must pass before InningStatistics is indexed, and the key check
			// before Bowler[name] is read. A player with no entry in this innings keeps the skill
			// unchanged.
			if (PlayerDescription.globalInstance.IsInningValid(inning) && PlayerDescription.globalInstance.InningStatistics[inning].Bowler.ContainsKey(name)) {
				// For example, 0 overs gives 0.95x and 3 overs gives 1.01x. From 5 overs on the
				// Math.Min holds the multiplier at 1.05x.
				var overs = PlayerDescription.globalInstance.InningStatistics[inning].Bowler[name].Over.Count;
				// From 0.95x in the first over, 0.02x more per over bowled, up to 1.05x.
				ret = ret * Math.Min(1.05f, 0.95f + 0.02f * overs);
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
