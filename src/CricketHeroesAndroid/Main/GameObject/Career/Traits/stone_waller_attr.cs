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
			float ret = (float)tmp * 0.85f;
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
			float ret = (float)tmp * 1.05f;
			if (ret > 100) {
				ret = 100;
			}
			return ret;
		}
		public float calc_loft(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
	}
}
