/*
 * Turns a trait name into a new instance of the matching trait class, so traits can be rebuilt
 * from stored strings. A name may carry the "_attr" suffix or not. A name that matches none of the
 * listed cases yields null.
 */
namespace CricketHeroesAndroid.Main.GameObject.Career.Traits {
	public class Factory { 
		public static trait Make(string type) {
			// A null type throws here because EndsWith is called on it. The matching below is
			// exact and case-sensitive.
			if (type.EndsWith("_attr")) {
				type = type.Replace("_attr", "");
			}

			if (type == "death_bowler") {
				return new death_bowler_attr();
			}
			else if (type == "finisher") {
				return new finisher_attr();
			}
			else if (type == "golden_arm_bowler") {
				return new golden_arm_bowler_attr();
			}
			else if (type == "irresponsible") {
				return new irresponsible_attr();
			}
			else if (type == "maverick_bowler") {
				return new maverick_bowler_attr();
			}
			else if (type == "maverick_batsman") {
				return new maverick_batsman_attr();
			}
			else if (type == "nervous_bowler") {
				return new nervous_bowler_attr();
			}
			else if (type == "nervous_starter") {
				return new nervous_starter_attr();
			}
			else if (type == "old_ball_bowler") {
				return new old_ball_bowler_attr();
			}
			else if (type == "new_ball_bowler") {
				return new new_ball_bowler_attr();
			}
			else if (type == "rhythm_bowler") {
				return new rhythm_bowler_attr();
			}
			else if (type == "slogger") {
				return new slogger_attr();
			}
			else if (type == "stone_waller") {
				return new stone_waller_attr();
			}
			else if (type == "technician") {
				return new technician_attr();
			}

			return null;
		}
	}
}
