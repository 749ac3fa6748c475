/*
 * Scales bowling skill down linearly with BallAge, read from PlayerDescription.globalInstance;
 * every other calc_ method returns its input unchanged.
 */
using System;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// Bowling skill falls as the ball gets older; other stats are unchanged.
	/// </summary>
	public class new_ball_bowler_attr : trait {
		public string getTitle() {
			return "New Ball Bowler";
		}
		public string getDescr() {
			return "Give you a shiny new ball and you'll make it talk. Once the lacquer is gone though, so is most of your menace.";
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

			// From 1.1x with a new ball down to 0.9x once it is 40 overs old.
			float age = PlayerDescription.globalInstance.BallAge;
			// For example, age 20 gives 1.1 − 0.2 × 0.5 = 1.0x. Any age past 40 stays at 0.9x
			// because of the Math.Min.
			ret = ret * (1.1f - 0.2f * Math.Min(1.0f, age / 40.0f));
			// Only the new-ball boost can pass 100; skill 95 at age 0 gives 104.5, which is cut to
			// 100.
			if (ret > 100) {
				ret = 100;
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
