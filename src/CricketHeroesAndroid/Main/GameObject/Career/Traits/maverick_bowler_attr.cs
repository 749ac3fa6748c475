/*
 * Alters only bowling skill, by an offset from a Random seeded with the current player's UniqueID;
 * every other calc_ method returns its input unchanged. Each method unboxes value with (float), so
 * callers must pass a boxed float, since a boxed int or double throws InvalidCastException.
 */
using System;
using Cricket.Main.GameObject;

namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// Adds a fixed offset to bowling skill that stays the same for each player.
	/// </summary>
	public class maverick_bowler_attr : trait {
		public string getTitle() {
			return "Maverick";
		}
		public string getDescr() {
			return "You bowl on instinct and never the same ball twice. Some days it all goes wrong, but when you're on, nobody can read you.";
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
			// A new generator with the same seed replays the same sequence on every call, so one
			// player with one skill gets the same offset each time.
			var rnd = new Random((int)PlayerDescription.globalInstance.UniqueID);
			int factor = 0;
			float ret = (float)value;

			// As for the maverick batsman: the last of skill-many draws is kept, an offset of
			// -20 to +19.
			for (int x = 0; x < (int)ret; x++) {
				// A skill under 1 runs no draws, so the offset stays 0. For example, skill 50
				// whose last draw gives 35 makes +15 and a result of 65.
				factor = (-20 + (rnd.Next() % 40));
			}

			ret += factor;

			// The offset can push skill past either end, so the result is held to 0..100; for
			// example, 10 with -20 gives 0.
			if (ret < 0) {
				ret = 0;
			}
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
