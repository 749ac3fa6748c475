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
		public float calc_aggression(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_settled(object tmp) {
			float ret = (float)tmp;
			return ret;
		}
		public float calc_placement(object tmp) {
			float ret = (float)tmp * 1.1f;
			if (ret > 100) {
				ret = 100;
			}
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
