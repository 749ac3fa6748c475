/*
 * Trait that changes only batting skill. It shifts the skill by a pseudo-random amount that is
 * fixed per player and per whole skill value, then clamps the result to 0–100.
 */
using System;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	public class maverick_batsman_attr : trait {
		public string getTitle() {
			return "Maverick";
		}
		public string getDescr() {
			return "You shoot from the hip, kick butt first and take names later...and sometimes it backfires. But that's OK: when you're hot you're HOT.";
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
			var rnd = new Random((int)PlayerDescription.globalInstance.UniqueID);
			int factor = 0;
			float ret = (float)value;

			// Only the last draw survives, because each pass overwrites factor. A skill of 55.5
			// takes the 55th value of the UniqueID-seeded sequence. A skill below 1 runs no pass
			// and leaves factor at 0.
			for (int x = 0; x < (int)ret; x++) {
				// Next() is non-negative, so factor always lies in -20..19.
				factor = (-20 + (rnd.Next() % 40));
			}

			ret += factor;

			if (ret < 0) {
				ret = 0;
			}
			if (ret > 100) {
				ret = 100;
			}

			return ret;
		}

		public float calc_loft(object value) {
			return (float)value;
		}
	}
}
