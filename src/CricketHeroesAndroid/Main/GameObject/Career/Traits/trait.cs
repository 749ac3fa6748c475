namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	/// <summary>
	/// A career trait. PlayerDescription.ApplyTrait calls the calc_ method named after the stat
	/// on each of a player's traits, passing the value (a float) and taking the changed value back.
	/// </summary>
	public interface trait {
		string getTitle();
		string getDescr();
		bool canAffectOthers(int type);
		float calc_aggression(object tmp);
		float calc_settled(object tmp);
		float calc_placement(object tmp);
		float calc_accuracy(object tmp);
		float calc_speed(object tmp);
		float calc_strength(object tmp);
		float calc_power(object tmp);
		float calc_stamina(object tmp);
		float calc_timing(object tmp);
		float calc_bowling_skill(object tmp);
		float calc_batting_skill(object tmp);
		float calc_loft(object tmp);
	}
}
