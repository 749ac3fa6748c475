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

			// From 1.1x with a new ball down to 0.9x once it is 40 overs old.
			float age = PlayerDescription.globalInstance.BallAge;
			ret = ret * (1.1f - 0.2f * Math.Min(1.0f, age / 40.0f));
			if (ret > 100) {
				ret = 100;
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
