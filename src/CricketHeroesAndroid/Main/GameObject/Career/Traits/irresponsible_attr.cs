/*
 * Trait that changes only batting skill, scaling it by a random factor weighted by how settled the
 * batsman currently is.
 */
using System;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	public class irresponsible_attr : trait {
		public string getTitle() {
			return "Irresponsible";
		}
		public string getDescr() {
			return "You're an ace batsman with loads of potential, but you have a tendency to lose concentration just when looking set.";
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
			// A fresh Random seeded with the player's UniqueID is made on every call, so
			// NextDouble returns the same r each time for that player.
			var rnd = new Random((int)PlayerDescription.globalInstance.UniqueID);
			float ret = (float)value;

			// The factor is 1 - (settled*0.25 - 0.125)*r. A settled value of 0.5 leaves the skill
			// alone, lower values raise it and higher ones cut it. For example, settled 1 with r
			// 0.8 gives a factor of 0.9.
			ret = ret * (1 - ((PlayerDescription.globalInstance.GetSettled() * 0.25f) - 0.125f) * (float)rnd.NextDouble());

			return ret;
		}

		public float calc_loft(object value) {
			return (float)value;
		}
	}
}
