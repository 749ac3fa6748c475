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
			float ret = (float)tmp * 1.15f;
			if (ret > 100) {
				ret = 100;
			}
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
			return ret;
		}
		public float calc_batting_skill(object tmp) {
			float ret = (float)tmp * 0.95f;
			return ret;
		}
		public float calc_loft(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
	}
}
