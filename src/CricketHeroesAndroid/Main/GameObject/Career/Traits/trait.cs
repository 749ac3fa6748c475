namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// A career trait. PlayerDescription.ApplyTrait calls the calc_ method named after the stat
	/// on each of a player's traits, passing the value (a float) and taking the changed value back.
	/// </summary>
	public interface trait {
		string getTitle();
		string getDescr();
		bool canAffectOthers(int type);
		float calc_aggression(object value);
		float calc_settled(object value);
		float calc_placement(object value);
		float calc_accuracy(object value);
		float calc_speed(object value);
		float calc_strength(object value);
		float calc_power(object value);
		float calc_stamina(object value);
		float calc_timing(object value);
		float calc_bowling_skill(object value);
		float calc_batting_skill(object value);
		float calc_loft(object value);
	}
}
