/*
 * Boosts only placement, by 10% capped at 100; every other calc_ method, including batting skill,
 * returns its input unchanged.
 */
namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// Places the ball better; other stats are unchanged.
	/// </summary>
	public class technician_attr : trait {
		public string getTitle() {
			return "Technician";
		}
		public string getDescr() {
			return "Textbook technique. You find the gaps with ease and rarely give the bowlers a sniff, even if you're no big hitter.";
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
			// For example, placement 50 gives 55. Anything above about 90.9 would pass 100 and is
			// cut back to 100 below.
			float ret = (float)value * 1.1f;
			if (ret > 100) {
				ret = 100;
			}
			return ret;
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
			return (float)value;
		}
		public float calc_loft(object value) {
			return (float)value;
		}
	}
}
