/*
 * The reverse of the slogger trade: batting skill is raised 5% and capped at 100, and power is
 * lowered 15%. Every other calc_ method returns its input unchanged.
 */
namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// More batting skill and less power; other stats are unchanged.
	/// </summary>
	public class stone_waller_attr : trait {
		public string getTitle() {
			return "Stone Waller";
		}
		public string getDescr() {
			return "Getting you out is like getting blood from a stone. Runs come slowly, but the bowlers will be sick of the sight of you.";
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
			// Lowering never leaves 0..100, so no clamp is needed; for example, power 80 gives 68.
			return (float)value * 0.85f;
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
			// For example, skill 96 gives 100.8, which is cut to 100, while 60 gives 63.
			float ret = (float)value * 1.05f;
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
