/*
 * Trades batting skill for power: power is raised 15% and capped at 100, and batting skill is
 * lowered 5%. Every other calc_ method returns its input unchanged.
 */
namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// More power and less batting skill; other stats are unchanged.
	/// </summary>
	public class slogger_attr : trait {
		public string getTitle() {
			return "Slogger";
		}
		public string getDescr() {
			return "Why run when you can hit it over the rope? You clear the ground with ease, but the finer points of batting pass you by.";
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
			// For example, power 90 gives 103.5, which the check below cuts to 100; power 60 gives
			// 69.
			float ret = (float)value * 1.15f;
			if (ret > 100) {
				ret = 100;
			}
			return ret;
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
			// No clamp is needed, because 0.95 only lowers the value; for example, 80 gives 76.
			return (float)value * 0.95f;
		}
		public float calc_loft(object value) {
			return (float)value;
		}
	}
}
