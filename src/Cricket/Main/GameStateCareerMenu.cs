/*
 * Runs career creation: the first screen picks name, location and role and shows read-only
 * summaries of that location's teams, pitches and common bowler types. Later screens set the
 * batting choices and, except for roles 0 and 4, the bowling hand, order, style, pace and trait.
 * Public index fields hold the choices, and each arrow press in ProcessInput changes one and
 * rebuilds the options through CreateMenu or CreateSubmenu. Next and Back move the screen after an
 * out-animation; past the last screen Next builds the player, generates the career and pushes
 * character creation. ProcessInput's first run must fill locations before CreateMenu reads it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CricketHeroesAndroid.Main.GameObject.Career.Traits;
using CricketHeroesAndroid.Main.States.UI.Menus;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources.Maths;
using Cricket.Utility.Maths;
using CricketHeroesAndroid;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;
using Font = Resources.Fonts.Font;
using Random = Cricket.Resources.Maths.Random;

namespace Cricket.Main {
[Serializable]
public class GameStateCareerMenu: GameStateMenu {
	public static string[] LEVEL = {"BEGINNER", "EASY", "NORMAL", "HARD", "PRO"};
	
	int hilight;
	bool first = true;
	float angle = -1f;
	float dist = -1f;
	/// <summary>
	/// The player's name. "NAME" is the placeholder the constructor callback sets, and
	/// ProcessVisual enables NEXT only once n differs from it. It is also the key the finished
	/// player is stored and looked up under in Next.
	/// </summary>
	string n = "";
	string oldN = "";
	int error = -1;
	Colour c = new Colour(.05f, .25f, .05f, .25f);
	Colour c2 = new Colour(.05f, .35f, .05f, .25f);
	/// <summary>
	/// Step of the flow: 0 is the main menu, 1 the batting options and 2 the bowling options. Next
	/// and Back move it by one. Below 0 the state is left, and reaching 3 (or 2 for roles 0 and 4)
	/// finishes creation.
	/// </summary>
	public int screen;
	int fidx = -1;
	Vector2D topLeft = new Vector2D();
	
	/// <summary>
	/// Body build used for height and weight in Next: 0 is the shortest range, 1 the middle, and
	/// any other value the tallest.
	/// </summary>
	public int build = 1;
	/// <summary>
	/// Multiplied by ten into SkinColour. Options 500/501 step it, and 313/314 reset it to the
	/// middle of the location's skin list.
	/// </summary>
	public int skin = 5;
	/// <summary>
	/// Region names for the current location, each cut at its "$" marker; region indexes this list
	/// when the career is generated.
	/// </summary>
	public List<string> regions = new List<string>();
	
	/// <summary>
	/// Index order matches the BowlerType chosen in Next: 0 Fast, 1 MediumFast, 2 FastMedium, 3
	/// Medium. It is only offered when style2 is 0 or 1, since indexes 2 and 3 of BOWLSTYLE are
	/// spin.
	/// </summary>
	public string[] PACE = { "FAST", "MEDIUM-FAST", "FAST-MEDIUM", "MEDIUM" };
	/// <summary>
	/// Indexes are the values of type. 0 and 4 get only the batting screen, and 1 is built as a
	/// bowler. Type 2 ends with Skill above Timing, and type 3 with Timing above Skill.
	/// </summary>
	public string[] PLAYER_TYPES = { "BATSMAN", "BOWLER", "BOWLING ALLROUNDER", "BATTING ALLROUNDER", "KEEPER" };
	/// <summary>
	/// Index is order; Next maps 0 to batting position 0-1, 1 to 2-3, 2 to 4-6 and 3 to 6-8.
	/// </summary>
	public string[] BATORDER = { "OPENER", "TOP", "MIDDLE", "LOWER" };
	public string[] BOWLSTYLE = { "SWING", "SEAM", "OFF SPIN", "LEG SPIN" };
	/// <summary>
	/// Index is order2; Next maps 0 to bowling position 0-1, 1 to 2-3, and 2 and 3 to 4, and 3 also
	/// sets DeathBowler.
	/// </summary>
	public string[] BOWLORDER = { "OPENER", "FIRST CHANGE", "OTHER", "DEATH" };
	/// <summary>
	/// One text per BOWLORDER entry; the bowling submenus show the entry at order2, not at style2.
	/// </summary>
	public string[] BOWLFLAVOUR = new string[4] {
		"You like taking the new ball. Bounce and a hard laquer suit your bowling style. Less effective when the shine is off the ball.",
		"You prefer a slightly older ball with less shine. It gives you more control and makes scoring off you just that little harder.",
		"Softer balls are more to your liking. More control, harder to score off and possibly a little reverse or drift. Winning combination.",
		"You're a pro at delivering yorkers and nothing gives you more pleasure than squeezing the life out of a chase."
	};
	public string[] BATSTYLE = { "ACCUMULATOR", "MEASURED", "AGGRESSIVE" };
	/// <summary>
	/// One text per BATSTYLE entry, shown under the style row for the current style.
	/// </summary>
	public string[] BATFLAVOUR = new string[3] {
		"You take your time to get going. Very strong defensively and can work the singles. Not likely to take the game to the opposition bowlers.",
		"You have a balanced game. Good on attack as well as defense. Once you're in you can switch gears easily and either stonewall or go after the bowlers.",
		"You only have one gear - FIFTH. Very strong on attack, but prone to lapses in judgement. You like to dictate terms to the bowlers."
	};
	/// <summary>
	/// Index 0 means no trait and 1 a random one. From index 2, each name plus "_attr" is handed to
	/// Factory.Make, and the bare name is what gets stored in the player's Attributes.
	/// </summary>
	public string[] TRAITS_BOWL = {"NONE", "RANDOM", "death_bowler", "maverick_bowler", "golden_arm_bowler", "nervous_bowler", "new_ball_bowler", "old_ball_bowler", "rhythm_bowler"};
	/// <summary>
	/// Only the first two descriptions are fixed; for trait indexes above 1 the submenu asks the
	/// trait object for its title and text.
	/// </summary>
	public string[] TRAITS_DESCR_BOWL = {"Play without traits.", "Randomly assign a trait.", "", "", "", "", "", "", ""};
	public string[] TRAITS_BAT =  {"NONE", "RANDOM", "finisher", "irresponsible", "maverick_batsman", "nervous_starter", "slogger", "stone_waller", "technician"};
	public string[] TRAITS_DESCR_BAT =  {"Play without traits.", "Randomly assign a trait.", "", "", "", "", "", "", ""};
	public string[] HAND =  { "RIGHT", "LEFT" };
	/// <summary>
	/// Index into PLAYER_TYPES; it is also passed to GeneratePlayer and decides which role branch
	/// Next runs.
	/// </summary>
	public int type = 0;
	public int batHand = 0;
	public int bowlHand = 0;
	public int order = 0;
	public int order2 = 0;
	public int style = 0;
	public int style2 = 0;
	public int pace = 0;
	public int region = 0;
	public int batTrait = 0;
	public int bowlTrait = 0;
	/// <summary>
	/// Stepped by options 200 and 201. Next declares its own local level of 0.6 for the player's
	/// ratings, which hides this field there.
	/// </summary>
	public int level = 5;
	/// <summary>
	/// Current country; the first ProcessInput overwrites it with the first entry of locations
	/// before any menu is built.
	/// </summary>
	string location = "South Africa";
	/// <summary>
	/// Distinct Country values in the order RegionalDescriptionManager.NamedList yields them.
	/// CreateMenu indexes its first and last entries, so it must be filled before the first
	/// rebuild.
	/// </summary>
	List<string> locations = new List<string>();
	/// <summary>
	/// Top of the name edit row. CreateMenu reserves one button height there, and both the hit test
	/// in ProcessInput and the edit box in ProcessVisual use it.
	/// </summary>
	int startY;
	/// <summary>
	/// Set by Next once the last screen for the chosen role is passed; Next then creates the
	/// player.
	/// </summary>
	bool done;
	/// <summary>
	/// True while the on-screen keyboard is open; ProcessVisual then draws a "|" caret after the
	/// name.
	/// </summary>
	bool edit;
	Vector3D pp;
	Vector2D click;
	
	bool showScores;
	
	/// <summary>
	/// Loads the player database, and only in its completion callback loads the team database and
	/// resets the name to the placeholder. This way names and team data become ready together.
	/// locations stays empty until the first ProcessInput.
	/// </summary>
	public GameStateCareerMenu() {
		this.enterAnimate = false;
		
		PlayerDescriptionManager.Instance.Load(Game.APPFOLDER + Game.PlayerBDB,
			() => {
				PlayerDescriptionManager.lastWasCareer = true;
				TeamManager.Instance.Load(Game.APPFOLDER + Game.TeamBDB, null);
				hilight = -1;
				
				n = "NAME";
				oldN = "NAME";
				fidx = -1;
				ReverseRender = true;
			});
	}

	/// <summary>
	/// Rebuilds the first screen from scratch: location and role arrows plus three non-interactive
	/// rows for the location's teams, its pitch traits and its most likely bowler types. The name
	/// row is not an option; only its space is reserved at startY, and it is drawn in
	/// ProcessVisual.
	/// </summary>
	public override void CreateMenu(bool onlyList = false) {
		// Restores a remembered selection once, then clears prevIndex so later rebuilds keep the
		// current index.
		if (prevIndex != -1) {
			_index = prevIndex;
			prevIndex = -1;
		}
		
		regions = new List<string>();
		
		// Each region Name must contain "$"; without it IndexOf returns -1 and Substring(0, -1)
		// throws.
		foreach (RegionalDescription rd in RegionalDescriptionManager.Instance.list[location][0]) {
			regions.Add(rd.Name.Substring(0, rd.Name.IndexOf("$")).Trim());
		}
		
		int y = 60;
		_option = new List<MenuOption>();

		startY = y;
		y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

		// Ids 13 and 14 are the left and right arrows that ProcessInput receives in _index; their
		// flags go false at the first and last location.
		AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			13, location != locations[0],
			14, location != locations[locations.Count - 1],
			"LOCATION", TeamManager.Instance.TeamList[location].Animation.ToUpper(),
			null, 9999);
		y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

		AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			0, type > 0,
			1, type < PLAYER_TYPES.Length - 1,
			"ROLE", PLAYER_TYPES[type],
			null, 9999);
		y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

		// The row text is the label, "||", then the value, the same layout the PITCHES and COMMON
		// BOWLERS rows use.
		string str = "TEAMS||" + RegionalDescriptionManager.Instance.GetTeamsForRegion(location, 1).ToString();
		_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
				str, -1, true)
				{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
		y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

		str = "PITCHES||";

		bool comma = false;
		float swing = 0;
		float seam = 0;
		float spin = 0;
		float bounce = 0;
		int pnum = 0;

		// Sums swing, seam, spin and bounce over the pitches whose Location equals the upper-cased
		// Animation name of the selected team, counting them in pnum.
		foreach (string key in PitchDescriptionManager.Instance.List.Keys) {
			PitchDescription pd = PitchDescriptionManager.Instance.List[key];

			if (pd.Location == TeamManager.Instance.TeamList[location].Animation.ToUpper()) {
				swing += pd.Swing;
				seam += pd.Seam;
				spin += pd.Spin;
				bounce += pd.Bounce;
				pnum += 1;
			}
		}

		// With no matching pitch, pnum stays 0 and the float divisions give NaN. Every comparison
		// below is then false, so the row shows only its label.
		swing /= pnum;
		seam /= pnum;
		spin /= pnum;
		bounce /= pnum;

		// Each factor above 1.1 is listed; for example, pitches with swing 1.0 and 1.4 average 1.2
		// and add SWING. The comma flag inserts ", " before every item after the first.
		if (swing > 1.1f) {
			str += "SWING";
			comma = true;
		}

		if (seam > 1.1f) {
			str += (comma ? ", " : "") + "SEAM";
			comma = true;
		}

		if (spin > 1.1f) {
			str += (comma ? ", " : "") + "SPIN";
			comma = true;
		}

		// Average bounce below 0.85 reads LOW and above 1 reads HIGH; anything from 0.85 to 1 adds
		// nothing.
		string BOUNCE = bounce < 0.85f ? "LOW" : bounce > 1 ? "HIGH": null;

		if (BOUNCE != null) {
			str += (comma ? ", " : "") + BOUNCE + " BOUNCE";
			comma = true;
		}

		_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
				str, -1, true)
				{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
		y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

		str = "COMMON BOWLERS||";
		comma = false;

		float maxChance = 0;

		// Only the first regional description of the location is consulted, over bowler types 0 to
		// 5.
		for (int i = 0; i < 6; i++) {
			maxChance = Math.Max(maxChance, RegionalDescriptionManager.Instance.list[location][0][0].Probs[(PlayerDescription.BowlerType)i]);
		}

		// Every type tied with the highest probability is listed, so a tie shows several. The
		// IndexOf check skips a label whose text already appears in the string.
		for (int i = 0; i < 6; i++) {
			if (maxChance == RegionalDescriptionManager.Instance.list[location][0][0].Probs[(PlayerDescription.BowlerType)i] && str.IndexOf(PlayerDescription.BOWLER_TEXT[i]) == -1) {
				str += (comma ? ", " : "") + PlayerDescription.BOWLER_TEXT[i];
				comma = true;
			}
		}

		_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
				str, -1, true)
				{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
	}
	
	/// <summary>
	/// Clears the options and lays out one role screen from the current field values. ProcessInput,
	/// Next and Back build only type 10 (batting: hand, order, style, trait) and type 11 (bowling:
	/// hand, order, style, pace, trait). Types 0, 1, 4 and 2/3 start at y 0 instead of 60 and
	/// repeat these rows, with 2/3 holding both sets.
	/// </summary>
	void CreateSubmenu(int SUBMENU_TYPE) {
		int y = 0;
	    _option.Clear();

		switch (SUBMENU_TYPE) {
			case 10:
				// hand, order, style description
				y = 60;
			    // Batting hand has two values, so its right arrow is live only while batHand is 0.
			    AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			        10, batHand > 0,
			        11, batHand < 1,
			        "HAND", HAND[batHand],
			        null, 9999);
			    y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			    AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			        20, order > 0,
			        21, order < BATORDER.Length - 1,
			        "ORDER", BATORDER[order],
			        null, 9999);
			    y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			    AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			        30, style > 0,
			        31, style < BATSTYLE.Length - 1,
			        "STYLE", BATSTYLE[style],
			        null, 9999);
			    y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING + 5;

			    // The style text takes a taller row of 1.5 button heights, truncated to int.
			    string str = BATFLAVOUR[style];

			    _option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
			        str, -1, true)
			    { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
			    y += (int)(UICore.BUTTON_HEIGHT * 1.5f) + UICore.BUTTON_PADDING;

			    string trait = TRAITS_BAT[batTrait];
			    string traitDescr = TRAITS_DESCR_BAT[batTrait];

			    // Indexes 0 and 1 use the fixed texts. Above 1, the trait object is built by name
			    // and its getTitle and getDescr are called through reflection, so both must be
			    // public parameterless methods returning strings.
			    if (batTrait > 1) {
			        var t = Factory.Make(TRAITS_BAT[batTrait] + "_attr");
			        var meth = t.GetType().GetMethod("getTitle");
			        trait = (string)meth.Invoke(t, null);
			        meth = t.GetType().GetMethod("getDescr");
			        traitDescr = (string)meth.Invoke(t, null);
			    }

			    // Ids 9000 and 9001 step batTrait; the flags go false at NONE and at the last
			    // trait.
			    AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			        9000, batTrait > 0,
			        9001, batTrait < TRAITS_BAT.Length - 1,
			        "TRAIT", trait,
			        null, 9999);
			    y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			    _option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
			        traitDescr, -1, true)
			    { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
			    break;

			case 11:
			    // hand, order, style, pace, description
			    y = 60;
			    AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			        40, bowlHand > 0,
			        41, bowlHand < 1,
			        "BOWL HAND", HAND[bowlHand],
			        null, 9999);
			    y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			    AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			        50, order2 > 0,
			        51, order2 < BOWLORDER.Length - 1,
			        "ORDER", BOWLORDER[order2],
			        null, 9999);
			    y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			    AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			        60, style2 > 0,
			        61, style2 < BOWLSTYLE.Length - 1,
			        "STYLE", BOWLSTYLE[style2],
			        null, 9999);
			    y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			    // Pace is offered only for swing and seam (style2 0 and 1); spin styles skip the
			    // row, and the rows below move up by one.
			    if (style2 < 2) {
			        AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			            70, pace > 0,
			            71, pace < PACE.Length - 1,
			            "PACE", PACE[pace],
			            null, 9999);
			        y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			    }
			    y += 5;

			    str = BOWLFLAVOUR[order2];

			    _option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
			        str, -1, true)
			    { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
			    y += (int)(UICore.BUTTON_HEIGHT * 1.5f) + UICore.BUTTON_PADDING;

			    trait = TRAITS_BOWL[bowlTrait];
			    traitDescr = TRAITS_DESCR_BOWL[bowlTrait];

			    if (bowlTrait > 1) {
			        var t = Factory.Make(TRAITS_BOWL[bowlTrait] + "_attr");
			        // If the factory returns nothing, the switch is left here, so this screen gets
			        // no trait row or trait text.
			        if (t == null)
			            break;
			        var meth = t.GetType().GetMethod("getTitle");
			        trait = (string)meth.Invoke(t, null);
			        meth = t.GetType().GetMethod("getDescr");
			        traitDescr = (string)meth.Invoke(t, null);
			    }

			    AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
			        9002, bowlTrait > 0,
			        9003, bowlTrait < TRAITS_BOWL.Length - 1,
			        "TRAIT", trait,
			        null, 9999);
			    y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			    _option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
			        traitDescr, -1, true)
			    { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
			    break;
		
			case 0:
				// hand, order, style, description
		    	AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
		    		10, batHand > 0,
		    		11, batHand < 1,
		    		"HAND", HAND[batHand],
		    		null, 9999);
		    	y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		    	
		   		AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
		   			20, order > 0, 
		   			21, order < BATORDER.Length - 1,
		   			"ORDER", BATORDER[order],
		   			null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					30, style > 0,
					31, style < BATSTYLE.Length - 1,
					"STYLE", BATSTYLE[style],
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING + 5;
				
				str = BATFLAVOUR[style];

				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
						str, -1, true)
						{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
				y += (int)(UICore.BUTTON_HEIGHT * 1.5f) + UICore.BUTTON_PADDING;

				trait = TRAITS_BAT[batTrait];
				traitDescr = TRAITS_DESCR_BAT[batTrait];
				
				if (batTrait > 1) {
					var t = Factory.Make(TRAITS_BAT[batTrait] + "_attr");
					var meth = t.GetType().GetMethod("getTitle");
					trait = (string)meth.Invoke(t, null);
					meth = t.GetType().GetMethod("getDescr");
					traitDescr = (string)meth.Invoke(t, null);
				}

				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					9000, batTrait > 0,
					9001, batTrait < TRAITS_BAT.Length - 1,
					"TRAIT", trait,
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
						traitDescr, -1, true)
						{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
				break;
		
			case 4:
				// hand, order, style, description
		    	AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
		    		10, batHand > 0,
		    		11, batHand < 1,
		    		"HAND", HAND[batHand],
		    		null, 9999);
		    	y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		    	
		   		AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
		   			20, order > 0, 
		   			21, order < BATORDER.Length - 1,
		   			"ORDER", BATORDER[order],
		   			null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					30, style > 0,
					31, style < BATSTYLE.Length - 1,
					"STYLE", BATSTYLE[style],
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				str = BATFLAVOUR[style];

				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
						str, -1, true)
						{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
				y += (int)(UICore.BUTTON_HEIGHT * 1.5f) + UICore.BUTTON_PADDING;

				trait = TRAITS_BAT[batTrait];
				traitDescr = TRAITS_DESCR_BAT[batTrait];
				
				if (batTrait > 1) {
					var t = Factory.Make(TRAITS_BAT[batTrait] + "_attr");
					var meth = t.GetType().GetMethod("getTitle");
					trait = (string)meth.Invoke(t, null);
					meth = t.GetType().GetMethod("getDescr");
					traitDescr = (string)meth.Invoke(t, null);
				}

				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					9000, batTrait > 0,
					9001, batTrait < TRAITS_BAT.Length - 1,
					"TRAIT", trait,
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
						traitDescr, -1, true)
						{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
				break;
				
			case 1:
				// hand, order, style, pace, description
		    	AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
		    		10, batHand > 0,
		    		11, batHand < 1,
		    		"HAND", HAND[batHand],
		    		null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					40, bowlHand > 0,
					41, bowlHand < 1,
					"BOWL HAND", HAND[bowlHand],
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					50, order2 > 0,
					51, order2 < BOWLORDER.Length - 1,
					"ORDER", BOWLORDER[order2],
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					60, style2 > 0,
					61, style2 < BOWLSTYLE.Length - 1,
					"STYLE", BOWLSTYLE[style2],
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				if (style2 < 2) {
					AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
						70, pace > 0,
						71, pace < PACE.Length - 1,
						"PACE", PACE[pace],
						null, 9999);
					y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				}
				
				y += 5;
				
				str = BOWLFLAVOUR[order2];

				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
						str, -1, true)
						{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
				y += (int)(UICore.BUTTON_HEIGHT * 1.5f) + UICore.BUTTON_PADDING;
				
				trait = TRAITS_BOWL[bowlTrait];
				traitDescr = TRAITS_DESCR_BOWL[bowlTrait];
				
				if (bowlTrait > 1) {
					var t = Factory.Make(TRAITS_BOWL[bowlTrait] + "_attr");
					var meth = t.GetType().GetMethod("getTitle");
					trait = (string)meth.Invoke(t, null);
					meth = t.GetType().GetMethod("getDescr");
					traitDescr = (string)meth.Invoke(t, null);
				}
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					9002, bowlTrait > 0,
					9003, bowlTrait < TRAITS_BOWL.Length - 1,
					"TRAIT", trait,
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
						traitDescr, -1, true)
						{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
				break;
		
			case 2:
			case 3:
				// 1: hand, order, style, description
				// 2: hand, bowl hand, order, bowl order, style (bowl), pace, description		
				int TOP_Y = y;
		    	AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
		    		10, batHand > 0,
		    		11, batHand < 1,
		    		"HAND", HAND[batHand],
		    		null, 9999);
		    	y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		    	
		   		AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
		   			20, order > 0,
		   			21, order < BATORDER.Length - 1,
		   			"ORDER", BATORDER[order],
		   			null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					30, style > 0,
					31, style < BATSTYLE.Length - 1,
					"STYLE", BATSTYLE[style],
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING + 5;
				
				str = BATFLAVOUR[style];

				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
						str, -1, true)
						{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
				y += (int)(UICore.BUTTON_HEIGHT * 1.5f) + UICore.BUTTON_PADDING;

				trait = TRAITS_BAT[batTrait];
				traitDescr = TRAITS_DESCR_BAT[batTrait];
				
				if (batTrait > 1) {
					var t = Factory.Make(TRAITS_BAT[batTrait] + "_attr");
					var meth = t.GetType().GetMethod("getTitle");
					trait = (string)meth.Invoke(t, null);
					meth = t.GetType().GetMethod("getDescr");
					traitDescr = (string)meth.Invoke(t, null);
				}
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					9000, batTrait > 0,
					9001, batTrait < TRAITS_BAT.Length - 1,
					"TRAIT", trait,
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
						traitDescr, -1, true)
						{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
				// The bowling column restarts at TOP_Y, so its rows take the same heights as the
				// batting rows above.
				y = TOP_Y;
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					40, bowlHand > 0,
					41, bowlHand < 1,
					"BOWL HAND", HAND[bowlHand],
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					50, order2 > 0,
					51, order2 < BOWLORDER.Length - 1,
					"BOWL ORDER", BOWLORDER[order2],
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					60, style2 > 0,
					61, style2 < BOWLSTYLE.Length - 1,
					"BOWL STYLE", BOWLSTYLE[style2],
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		    	
		    	if (style2 < 2) {
					AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
						70, pace > 0,
						71, pace < PACE.Length - 1,
						"PACE", PACE[pace],
						null, 9999);
					y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
				}
				
				y += 5;
				
				str = BOWLFLAVOUR[order2];

				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
						str, -1, true)
						{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
				y += (int)(UICore.BUTTON_HEIGHT * 1.5f) + UICore.BUTTON_PADDING;

				trait = TRAITS_BOWL[bowlTrait];
				traitDescr = TRAITS_DESCR_BOWL[bowlTrait];
				
				if (bowlTrait > 1) {
					var t = Factory.Make(TRAITS_BOWL[bowlTrait] + "_attr");
					var meth = t.GetType().GetMethod("getTitle");
					trait = (string)meth.Invoke(t, null);
					meth = t.GetType().GetMethod("getDescr");
					traitDescr = (string)meth.Invoke(t, null);
				}
				
				AddMultioptionButton(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT,
					9002, bowlTrait > 0,
					9003, bowlTrait < TRAITS_BOWL.Length - 1,
					"TRAIT", trait,
					null, 9999);
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				_option.Add(new MenuOption(60, y, OpenGL.INNER_WIDTH - 60, y + (int)(UICore.BUTTON_HEIGHT * 1.5f),
						traitDescr, -1, true)
						{ forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideColor = System.Drawing.Color.White, Center = false});
				break;
		}
	}
	
	/// <summary>
	/// Runs each frame. On the first call it fills locations and builds the first screen. It then
	/// updates the selection, handles a tap on the name row, and applies the selected option when
	/// it is tapped or Enter is pressed.
	/// </summary>
	public override void ProcessInput(float ms) {
		if (firstRun) {
			Parent.cachedPlayerTeamList = new Dictionary<string, string>();
			locations = new List<string>();

			// Collects each Country once; the Contains check drops repeats and keeps first-seen
			// order, so location starts at the first country met.
			foreach (string key in RegionalDescriptionManager.Instance.NamedList.Keys) {
				if (!locations.Contains(RegionalDescriptionManager.Instance.NamedList[key].Country))
					locations.Add(RegionalDescriptionManager.Instance.NamedList[key].Country);
			}

			location = locations[0];
			firstRun = false;
			CreateMenu();
		}
		
		// pp is the pitch centre: a copy of the pitch position moved by half its width and half
		// its length.
		pp = Pitch.Instance(Parent).Position.Copy();
		pp.X += PitchDescription.PITCH_WIDTH / 2;
		pp.Y += PitchDescription.PITCH_LENGTH / 2;
		
		UpdateOptionIndex();
		UpdateOptionIndexByKey();
		ProcessESC();
		
		if (SDL.LeftButton) {
			// Width of the tappable name strip, centred on the screen; only the band from startY
			// through one button height counts vertically.
			int WIDTH = UICore.BUTTON_WIDTH * 2 + UICore.BUTTON_PADDING * 3 + 50;
			
			if (screen == 0 && SDL.MouseX > OpenGL.INNER_WIDTH / 2 - WIDTH / 2 && SDL.MouseX <= OpenGL.INNER_WIDTH / 2 + WIDTH / 2 && SDL.MouseY >= startY && SDL.MouseY <= startY + UICore.BUTTON_HEIGHT) {
				edit = true;
				
				// The first callback copies the keyboard's Text into n and rebuilds the menu so
				// NEXT can enable; the other two only clear edit.
				ShowKeyboard(
						() => {n = Text; CreateMenu();},
						() => {
							edit = false;
						},
						() => {
							edit = false;
						}
					, "");
				
				// Returning here skips option handling, so the same tap does not also press a
				// button.
				return;
			}
		}

		// An option fires on a left click with something selected and no key held, or on the frame
		// Enter goes down; the OldKey check stops a held Enter from repeating.
		if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER))) {
			SDL.Clear();
			
			// _index holds the id given when the option was added, not its list position. Each
			// case changes one field within its range and rebuilds the visible screen, so arrows,
			// flags and texts follow the new value.
			switch(_index) {
				case 0: // TYPE
					if (type > 0)
						type--;
					CreateMenu();
					break;
				case 1: // TYPE
					if (type < PLAYER_TYPES.Length - 1)
						type++;
					CreateMenu();
					break;
				case 10: // BAT HAND
					if (batHand > 0)
						batHand--;
					// Rebuilds the screen in view: 10 on the batting screen, 11 otherwise.
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 11: // BAT HAND
					if (batHand < 1)
						batHand++;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 12: // LOCATION
					break;
				case 13: // LOCATION
					// Reuses _index to hold the location's position in locations and clamps the
					// step at the first entry. It then rebuilds regions for the new location and
					// picks one at random.
					_index = locations.IndexOf(location);

					if (_index > 0)
						_index--;

					location = locations[_index];

					regions = new List<string>();
					
					foreach (RegionalDescription rd in RegionalDescriptionManager.Instance.list[location][0]) {
						regions.Add(rd.Name.Substring(0, rd.Name.IndexOf("$")).Trim());
					}

					// The modulo keeps region within the new list for a non-negative draw; an
					// empty regions list would make it divide by zero and throw.
					region = Random.Rand.Next() % regions.Count;

					CreateMenu();
					break;
				case 14: // LOCATION
					_index = locations.IndexOf(location);

					if (_index < locations.Count - 1)
						_index++;

					location = locations[_index];

					regions = new List<string>();
					
					foreach (RegionalDescription rd in RegionalDescriptionManager.Instance.list[location][0]) {
						regions.Add(rd.Name.Substring(0, rd.Name.IndexOf("$")).Trim());
					}

					region = Random.Rand.Next() % regions.Count;

					CreateMenu();
					break;
				case 20: // ORDER
					if (order > 0)
						order--;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 21: // ORDER
					if (order < BATORDER.Length - 1)
						order++;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 30: // STYLE
					if (style > 0)
						style--;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 31: // STYLE
					if (style < BATSTYLE.Length - 1)
						style++;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 40: // HAND
					if (bowlHand > 0)
						bowlHand--;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 41: // HAND
					if (bowlHand < 1)
						bowlHand++;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 50: // ORDER
					if (order2 > 0)
						order2--;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 51: // ORDER
					if (order2 < BOWLORDER.Length - 1)
						order2++;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 60: // STYLE
					if (style2 > 0)
						style2--;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 61: // STYLE
					if (style2 < BOWLSTYLE.Length - 1)
						style2++;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 70: // PACE
					if (pace > 0)
						pace--;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 71: // PACE
					if (pace < PACE.Length - 1)
						pace++;
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				// Steps batTrait by one and rebuilds, so the title and text shown come from the
				// trait at the new index.
				case 9000:
					batTrait--;
					
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
						
					break;
				case 9001:
					batTrait++;
					
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 9002:
					bowlTrait--;
					
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				case 9003:
					bowlTrait++;
					
					if (screen == 1)
						CreateSubmenu(10);
					else
						CreateSubmenu(11);
					break;
				// Id 100 advances exactly as the header's NEXT button does.
				case 100: // BACK
					Next();
					break;
				case 200: // BACK
					level--;
					CreateMenu();
					break;
				case 201: // BACK
					level++;
					CreateMenu();
					break;
				case 101: // BACK
					// Leaving career mode clears IsCareer at once, while the swap to the mode menu
					// waits for the fade-out to finish.
					Parent.IsCareer = false;
					
					ModalRenderFadeOut(() => {
						Parent.RemoveState();
						Parent.AddState(new GameStateModeMenu());
					});
					break;
				case 400:
					build--;
					CreateMenu();
					break;
				case 401:
					build++;
					CreateMenu();
					break;
				case 500:
					skin--;
					CreateMenu();
					break;
				case 501:
					skin++;
					CreateMenu();
					break;
				// Changing region resets skin to the middle entry of the first regional
				// description's Skins; with 5 entries, nR / 2 is 2, so Skins[2] is taken.
				case 313:
					region--;
					int nR = RegionalDescriptionManager.Instance.list[location][0][0].Skins.Count;
					skin = RegionalDescriptionManager.Instance.list[location][0][0].Skins[nR / 2];
					CreateMenu();
					break;
				case 314:
					region++;
					nR = RegionalDescriptionManager.Instance.list[location][0][0].Skins.Count;
					skin = RegionalDescriptionManager.Instance.list[location][0][0].Skins[nR / 2];
					CreateMenu();
					break;
			}
		}
	}
	
	/// <summary>
	/// Steps one screen back and, after the out-animation, rebuilds that screen. The animation
	/// flags are reset first so the new screen animates in.
	/// </summary>
	public void Back() {
		screen--;

		enterAnimate = true;
		AnimateOut(ProcessVisual, () => {
			ResetAnimation();
			enterAnimate = true;
			shouldAnimate = true;
			
			// Going back past the first screen removes this state and then pops any
			// GameStateTournamentView states left on top of the stack.
			if (screen < 0) {
				Parent.RemoveState();
				while(Parent.State.Count > 0 && Parent.PeekIntoState.GetType() == typeof(GameStateTournamentView))
					Parent.State.Pop();
			} else {
				if (screen == 0) {
					CreateMenu();
				} else if (screen == 1) {
					CreateSubmenu(10);
				} else if (screen == 2) {
					if (type == 0 || type == 4)
						done = true;
					else
						CreateSubmenu(11);
				} else if (screen == 3) {
					done = true;
				}
			}
		});
	}
	
	/// <summary>
	/// Advances one screen and, inside the out-animation callback, either builds the next submenu
	/// or, when the role has no further screen, creates the player and the career. Roles 0 and 4
	/// finish after screen 1, the others after screen 2.
	/// </summary>
	public void Next() {
		screen++;
			
		enterAnimate = true;
		AnimateOut(ProcessVisual, () => {
			ResetAnimation();
			enterAnimate = true;
			shouldAnimate = true;
			
			if (screen == 1) {
				CreateSubmenu(10);
			} else if (screen == 2) {
				if (type == 0 || type == 4)
					done = true;
				else
					CreateSubmenu(11);
			} else if (screen == 3) {
				done = true;
			}
			
			if (done) {
		    	// The options difficulty is stored as the career difficulty before anything is
		    	// generated.
		    	Parent.careerDifficulty = (int)OptionsManager.Instance.Level;
		    	
		    	// Base rating for the new player: 0.6 becomes 60 for the 0-100 ratings and
		    	// (int)(0.6 * 7) = 4 for movement caps. diff is passed on to both generators.
		    	float level = 0.6f;
		    	float diff = 0.05f;
		    	
		    	// GeneratePlayer builds the base player; the role switch below then overwrites the
		    	// fields that depend on the menu choices.
		    	PlayerDescription p = TeamManager.Instance.GeneratePlayer(n, location, type, level, diff, true);
				p.Age = 18;
				MersenneTwister rand = Random.Rand;

				// Ignore stays set through the role and bowler-speed edits and is cleared before
				// the shared attributes are written.
				PlayerDescription.Ignore = true;
				
				switch(type) {
					case 1:
						// position //
						if (order2 == 0)
							p.PreferredBowlingPosition = (int)Random.Rand.Next() % 2;
						else if (order2 == 1)
							p.PreferredBowlingPosition = 2 + (int)Random.Rand.Next() % 2;
						else if (order2 > 1)
							p.PreferredBowlingPosition = 4;
						
						// Bowler training puts bowling at 2 and batting at 0, the opposite of the
						// batting-only roles.
						p.TrainTime = 8;
						p.TrainWeights = 2;
						p.TrainStretch = 1;
						p.TrainFielding = 1;
						p.TrainCardio = 2;
						p.TrainBowling = 2;
						p.TrainBatting = 0;

						// hand //
						if (bowlHand == 0)
							p.BowlingHand = PlayerDescription.HandType.Right;
						else
							p.BowlingHand = PlayerDescription.HandType.Left;
		    				
						if (batHand == 0)
							p.BattingHand = PlayerDescription.HandType.Right;
						else
							p.BattingHand = PlayerDescription.HandType.Left;
						
						// style //
		    			if (style2 < 2) {
			    			// Swing and seam bowlers take their pace type from pace; spin styles
			    			// set Type in the else branch instead.
			    			if (pace == 0)
			    				p.Type = PlayerDescription.BowlerType.Fast;
							else if (pace == 1)
			    				p.Type = PlayerDescription.BowlerType.MediumFast;
							else if (pace == 2)
								p.Type = PlayerDescription.BowlerType.FastMedium;
							else if (pace == 3)
								p.Type = PlayerDescription.BowlerType.Medium;
							
							// Only one movement cap is non-zero: swing sets MaxSwingOff and seam
							// sets MaxSeamLeg, each to (int)(0.6 * 7) = 4.
							if (style2 == 0) {
								p.MaxSeamLeg = 0;
								p.MaxSeamOff = 0;
								p.MaxSpinLeg = 0;
								p.MaxSpinOff = 0;
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = (int)(level * 7);
							} else if (style2 == 1) {
								p.MaxSeamLeg = (int)(level * 7);
								p.MaxSeamOff = 0;
								p.MaxSpinLeg = 0;
								p.MaxSpinOff = 0;
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = (int)(0);
							}
						} else {
							if (style2 == 2) {
								p.Type = PlayerDescription.BowlerType.OffSpin;
								p.MaxSeamLeg = 0;
								p.MaxSeamOff = 0;
								p.MaxSpinLeg = 0;
								p.MaxSpinOff = (int)(level * 7);
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = 0;
							} else if (style2 == 3) {
								p.Type = PlayerDescription.BowlerType.LegSpin;
								p.MaxSeamLeg = 0;
								p.MaxSeamOff = 0;
								p.MaxSpinOff = 0;
								p.MaxSpinLeg = (int)(level * 7);
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = 0;
							}
						}
		    			// Bowlers face every ball type at the base 0.6, while the other roles get
		    			// 0.6 * 1.15 = 0.69.
		    			p.VersusSpin = level;
		    			p.VersusPace = level;
		    			p.VersusSeamAndSwing = level;
		    			p.Skill = (int)(level * 100);
		    			break;
		    		case 0:
		    		case 4:
						// position //
						if (order == 0)
							p.PreferredBattingPosition = (int)Random.Rand.Next() % 2;
						else if (order == 1)
							p.PreferredBattingPosition = 2 + (int)Random.Rand.Next() % 2;
						else if (order == 2)
							p.PreferredBattingPosition = 4 + (int)Random.Rand.Next() % 3;
						else if (order == 3)
							p.PreferredBattingPosition = 6 + (int)Random.Rand.Next() % 3;
						
						// Training for the batting-only roles is batting 2 and bowling 0, and
						// Timing then starts at 60.
						p.TrainTime = 8;
						p.TrainWeights = 2;
						p.TrainStretch = 1;
						p.TrainFielding = 1;
						p.TrainCardio = 2;
						p.TrainBowling = 0;
						p.TrainBatting = 2;
						p.Timing = (int)(level * 100);

						// style //
						if (style == 0) {
							// Style 0 scales Power and Strength by 0.9, Timing and Placement by
							// 1.1 and ODI strike rate by 0.9. Style 2 does the reverse, and style
							// 1 keeps the generated values. From Timing 60, style 0 gives 66 and
							// style 2 gives 54.
							p.Power = (int)(p.Power * 0.9f);
							p.Strength = (int)(p.Strength * 0.9f);
							p.Timing *= 1.1f;
							p.Placement = (int)(p.Placement * 1.1f);
							p.DefaultStrikeRateODI *= 0.9f;
						} else if (style == 1) {
							// no change
						} else if (style == 2) {
							p.Power = (int)(p.Power * 1.1f);
							p.Strength = (int)(p.Strength * 1.1f);
							p.Timing *= 0.9f;
							p.Placement = (int)(p.Placement * 0.9f);
							p.DefaultStrikeRateODI *= 1.1f;
						}
						
						// hand //
						if (batHand == 0)
							p.BattingHand = PlayerDescription.HandType.Right;
						else
							p.BattingHand = PlayerDescription.HandType.Left;
						
						p.VersusSpin = level * 1.15f;
						p.VersusPace = level * 1.15f;
						p.VersusSeamAndSwing = level * 1.15f;
						break;
					case 3:
						// position //
						if (order == 0)
							p.PreferredBattingPosition = (int)Random.Rand.Next() % 2;
						else if (order == 1)
							p.PreferredBattingPosition = 2 + (int)Random.Rand.Next() % 2;
						else if (order == 2)
							p.PreferredBattingPosition = 4 + (int)Random.Rand.Next() % 3;
						else if (order == 3)
							p.PreferredBattingPosition = 6 + (int)Random.Rand.Next() % 3;
						
						// Allrounders start both Skill and Timing at 60 before the style
						// adjustment.
						p.Skill = (int)(level * 100);
						p.Timing = (int)(level * 100);
						
						// style //
						if (style == 0) {
							p.Power = (int)(p.Power * 0.9f);
							p.Strength = (int)(p.Strength * 0.9f);
							p.Timing *= 1.1f;
							p.Placement = (int)(p.Placement * 1.1f);
							p.DefaultStrikeRateODI *= 0.9f;
						} else if (style == 1) {
							// no change
						} else if (style == 2) {
							p.Power = (int)(p.Power * 1.1f);
							p.Strength = (int)(p.Strength * 1.1f);
							p.Timing *= 0.9f;
							p.Placement = (int)(p.Placement * 0.9f);
							p.DefaultStrikeRateODI *= 1.1f;
						}
						
						// Raises Timing and lowers Skill by 1% a step until Timing is at least
						// Skill. Style 2 leaves Timing 54 against Skill 60, and the gap closes in
						// about six steps. Skill is then cut by 10%, so this role ends with Timing
						// above Skill.
						while(p.Skill > p.Timing) {
							p.Timing *= 1.01f;
							p.Skill *= 0.99f;
						}
						
						p.Skill *= 0.9f;
						
						// hand //
						if (batHand == 0)
							p.BattingHand = PlayerDescription.HandType.Right;
						else
							p.BattingHand = PlayerDescription.HandType.Left;

						

						if (order2 == 0)
							p.PreferredBowlingPosition = (int)Random.Rand.Next() % 2;
						else if (order2 == 1)
							p.PreferredBowlingPosition = 2 + (int)Random.Rand.Next() % 2;
						else if (order2 > 1)
							p.PreferredBowlingPosition = 4;

						// hand //
						if (bowlHand == 0)
							p.BowlingHand = PlayerDescription.HandType.Right;
						else
							p.BowlingHand = PlayerDescription.HandType.Left;

						if (batHand == 0)
							p.BattingHand = PlayerDescription.HandType.Right;
						else
							p.BattingHand = PlayerDescription.HandType.Left;

						// style //
		    			if (style2 < 2) {
			    			if (pace == 0)
			    				p.Type = PlayerDescription.BowlerType.Fast;
							else if (pace == 1)
			    				p.Type = PlayerDescription.BowlerType.MediumFast;
							else if (pace == 2)
								p.Type = PlayerDescription.BowlerType.FastMedium;
							else if (pace == 3)
								p.Type = PlayerDescription.BowlerType.Medium;
							
							if (style2 == 0) {
								p.MaxSeamLeg = 0;
								p.MaxSeamOff = 0;
								p.MaxSpinLeg = 0;
								p.MaxSpinOff = 0;
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = (int)(level * 7);
							} else if (style2 == 1) {
								p.MaxSeamLeg = (int)(level * 7);
								p.MaxSeamOff = 0;
								p.MaxSpinLeg = 0;
								p.MaxSpinOff = 0;
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = (int)(0);
							}
						} else {
							if (style2 == 2) {
								p.Type = PlayerDescription.BowlerType.OffSpin;
								p.MaxSeamLeg = 0;
								p.MaxSeamOff = 0;
								p.MaxSpinLeg = 0;
								p.MaxSpinOff = (int)(level * 7);
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = 0;
							} else if (style2 == 3) {
								p.Type = PlayerDescription.BowlerType.LegSpin;
								p.MaxSeamLeg = 0;
								p.MaxSeamOff = 0;
								p.MaxSpinOff = 0;
								p.MaxSpinLeg = (int)(level * 7);
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = 0;
							}
						}
		    			p.VersusSpin = level * 1.15f;
		    			p.VersusPace = level * 1.15f;
		    			p.VersusSeamAndSwing = level * 1.15f;
		    			
		    			// Allrounders train weights at 1. TrainBowling and TrainBatting are set
		    			// only when Timing exceeds Skill; otherwise they keep what GeneratePlayer
		    			// gave.
		    			p.TrainTime = 8;
						p.TrainWeights = 1;
						p.TrainStretch = 1;
						p.TrainFielding = 1;
						p.TrainCardio = 2;
		    			
		    			// After the loop and the 0.9 cut on Skill, this holds for any positive
		    			// ratings, so this role gets bowling 1 and batting 2.
		    			if (p.Timing > p.Skill) {
		    				p.TrainBowling = 1;
		    				p.TrainBatting = 2;
		    			}
						break;
					case 2:
						// position //
						if (order == 0)
							p.PreferredBattingPosition = (int)Random.Rand.Next() % 2;
						else if (order == 1)
							p.PreferredBattingPosition = 2 + (int)Random.Rand.Next() % 2;
						else if (order == 2)
							p.PreferredBattingPosition = 4 + (int)Random.Rand.Next() % 3;
						else if (order == 3)
							p.PreferredBattingPosition = 6 + (int)Random.Rand.Next() % 3;
						
						p.Skill = (int)(level * 100);
						p.Timing = (int)(level * 100);
						
						// style //
						if (style == 0) {
							p.Power = (int)(p.Power * 0.9f);
							p.Strength = (int)(p.Strength * 0.9f);
							p.Timing *= 1.1f;
							p.Placement = (int)(p.Placement * 1.1f);
							p.DefaultStrikeRateODI *= 0.9f;
						} else if (style == 1) {
							// no change
						} else if (style == 2) {
							p.Power = (int)(p.Power * 1.1f);
							p.Strength = (int)(p.Strength * 1.1f);
							p.Timing *= 0.9f;
							p.Placement = (int)(p.Placement * 0.9f);
							p.DefaultStrikeRateODI *= 1.1f;
						}
						
						// Mirror of the other allrounder: Skill rises and Timing falls by 1% a
						// step until Skill is at least Timing, then Timing is cut by 10%. Style 0
						// starts this loop at Timing 66 against Skill 60.
						while(p.Skill < p.Timing) {
							p.Timing *= 0.99f;
							p.Skill *= 1.01f;
						}
						
						p.Timing *= 0.9f;
						
						// hand //
						if (batHand == 0)
							p.BattingHand = PlayerDescription.HandType.Right;
						else
							p.BattingHand = PlayerDescription.HandType.Left;



						if (order2 == 0)
							p.PreferredBowlingPosition = (int)Random.Rand.Next() % 2;
						else if (order2 == 1)
							p.PreferredBowlingPosition = 2 + (int)Random.Rand.Next() % 2;
						else if (order2 > 1)
							p.PreferredBowlingPosition = 4;

						// hand //
						if (bowlHand == 0)
							p.BowlingHand = PlayerDescription.HandType.Right;
						else
							p.BowlingHand = PlayerDescription.HandType.Left;

						if (batHand == 0)
							p.BattingHand = PlayerDescription.HandType.Right;
						else
							p.BattingHand = PlayerDescription.HandType.Left;

						// style //
		    			if (style2 < 2) {
			    			if (pace == 0)
			    				p.Type = PlayerDescription.BowlerType.Fast;
							else if (pace == 1)
			    				p.Type = PlayerDescription.BowlerType.MediumFast;
							else if (pace == 2)
								p.Type = PlayerDescription.BowlerType.FastMedium;
							else if (pace == 3)
								p.Type = PlayerDescription.BowlerType.Medium;
							
							if (style2 == 0) {
								p.MaxSeamLeg = 0;
								p.MaxSeamOff = 0;
								p.MaxSpinLeg = 0;
								p.MaxSpinOff = 0;
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = (int)(level * 7);
							} else if (style2 == 1) {
								p.MaxSeamLeg = (int)(level * 7);
								p.MaxSeamOff = 0;
								p.MaxSpinLeg = 0;
								p.MaxSpinOff = 0;
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = (int)(0);
							}
						} else {
							if (style2 == 2) {
								p.Type = PlayerDescription.BowlerType.OffSpin;
								p.MaxSeamLeg = 0;
								p.MaxSeamOff = 0;
								p.MaxSpinLeg = 0;
								p.MaxSpinOff = (int)(level * 7);
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = 0;
							} else if (style2 == 3) {
								p.Type = PlayerDescription.BowlerType.LegSpin;
								p.MaxSeamLeg = 0;
								p.MaxSeamOff = 0;
								p.MaxSpinOff = 0;
								p.MaxSpinLeg = (int)(level * 7);
								p.MaxSwingLeg = 0;
								p.MaxSwingOff = 0;
							}
						}
		    			p.VersusSpin = level * 1.15f;
		    			p.VersusPace = level * 1.15f;
		    			p.VersusSeamAndSwing = level * 1.15f;
		    			
		    			p.TrainTime = 8;
						p.TrainWeights = 1;
						p.TrainStretch = 1;
						p.TrainFielding = 1;
						p.TrainCardio = 2;
		    			
		    			// After the loop and the 0.9 cut on Timing, Timing stays below Skill for
		    			// positive ratings, so this branch is skipped and the generated training
		    			// split remains.
		    			if (p.Timing > p.Skill) {
		    				p.TrainBowling = 1;
		    				p.TrainBatting = 2;
		    			}
						break;
				}
				
				// The speed range follows the final Type, whichever role set it; a type not listed
				// here keeps the generated speeds.
				switch(p.Type) {
					case PlayerDescription.BowlerType.Fast: 
						p.MinSpeed = 130;
						p.MaxSpeed = 152;
						break;
					case PlayerDescription.BowlerType.MediumFast: 
						p.MinSpeed = 120;
						p.MaxSpeed = 129;
						break;
					case PlayerDescription.BowlerType.FastMedium: 
						p.MinSpeed = 130;
						p.MaxSpeed = 141;
						break;
					case PlayerDescription.BowlerType.Medium: 
						p.MinSpeed = 96;
						p.MaxSpeed = 119;
						break;
					case PlayerDescription.BowlerType.OffSpin: 
					case PlayerDescription.BowlerType.LegSpin: 
						p.MinSpeed = 70;
						p.MaxSpeed = 90;
						break;
				}
				
				// DeathBowler follows order2 for every role, including those without a bowling
				// screen, where order2 keeps its last value.
				if (order2 == 3)
					p.DeathBowler = true;
				else
					p.DeathBowler = false;
				
				PlayerDescription.Ignore = false;
				
				// Shot ratings use the base 60; Accuracy and Reflexes use 0.6 + 0.15, which gives
				// 75.
				p.OffFrontfoot = (int)(level * 100);
				p.OffBackfoot = (int)(level * 100);
				p.OnOff = (int)(level * 100);
				p.OnLeg = (int)(level * 100);
				p.Accuracy = (int)((level + 0.15f) * 100);
				p.Reflexes = (int)((level + 0.15f) * 100);
				
				p.ThrowStrength = 2.75f;
				// Strength is replaced by Power here, so it ends up equal to the style-scaled
				// Power.
				p.Strength = p.Power;
				p.Fitness = 1f;
				p.Points = 5;
				p.Popularity = 0;
				// Nationality is the selected country, the same value GenerateCareer receives as
				// location.
				p.Nationality = location;

				// Height and weight are drawn by modulo from build: 0 gives 160-174 before
				// ConvertHeight and weight 65-79, 1 gives 175-184 and 65-84, and any other build
				// gives 185-199 and 60-69.
				if (build == 0) {
					p.Height = PlayerDescription.ConvertHeight(160 + (int)rand.Next() % 15);
					p.Weight = 65 + (int)rand.Next() % 15;
				} else if (build == 1) {
					p.Height = PlayerDescription.ConvertHeight(175 + (int)rand.Next() % 10);
					p.Weight = 65 + (int)rand.Next() % 20;
				} else {
					p.Height = PlayerDescription.ConvertHeight(185 + (int)rand.Next() % 15);
					p.Weight = 60 + (int)rand.Next() % 10;
				}
				
				// Pace types get ReverseSwing = Skill * MaxSpeed / 150; for Skill 60 and the Fast
				// MaxSpeed of 152, that is 60.8. Spinners keep the generated value.
				if (p.Type != PlayerDescription.BowlerType.OffSpin && p.Type != PlayerDescription.BowlerType.LegSpin)
					p.ReverseSwing = p.Skill * p.MaxSpeed / 150f;
				// Skin comes from the chosen skin times ten. The facial features are random within
				// fixed counts, for example Face 0-3 and FacialHair 0-7.
				p.SkinColour = skin * 10;
		    	p.Face = (int)rand.Next() % 4;
		    	p.Eye = (int)rand.Next() % 6;
		    	p.EyeColour = (int)rand.Next() % 5;
		    	p.Hair = (int)rand.Next() % 4;
		    	p.Brows = (int)rand.Next() % 6;
		    	p.Mouth = (int)rand.Next() % 5;
		    	p.FacialHair = (int)rand.Next() % 8;
		    	p.Name = n;
		    			
		    	p.Attributes = new List<string>();
		    			
		    	// RANDOM picks from indexes 2 to 8, as 2 + draw % (9 - 2). NONE adds nothing, so
		    	// Attributes ends up with zero, one or two trait names.
		    	if (batTrait == 1)
			    	p.Attributes.Add(TRAITS_BAT[2 + (int)rand.Next() % (TRAITS_BAT.Length - 2)]);
			    else if(batTrait > 1) {
			    	p.Attributes.Add(TRAITS_BAT[batTrait]);
			    }
		    	
		    	if (bowlTrait == 1)
			    	p.Attributes.Add(TRAITS_BOWL[2 + (int)rand.Next() % (TRAITS_BOWL.Length - 2)]);
			    else if(bowlTrait > 1) {
			    	p.Attributes.Add(TRAITS_BOWL[bowlTrait]);
			    }

				// These values go out with the career_SETUP event; they are read after all role
				// edits, so they match the stored player.
				var fvals = new Dictionary<string, string>() {
			        {"batting", p.PreferredBattingPosition.ToString()},
			        {"bowling", p.PreferredBowlingPosition.ToString()},
			        {"type", p.Type.ToString()},
			        {"death", p.DeathBowler.ToString()},
			        {"nationality", p.Nationality}
			    };

				MainActivity.EmitEvent("career_SETUP", fvals);
				
		    	// The selected region name is passed as regions[region]; every remaining setup
		    	// step waits for the completion callback.
		    	TeamManager.Instance.GenerateCareer(null, null, location, 0, level, diff, p, n, 18, 12, 
					regions[region],
					() => {
						Parent.GenerateBaseRelationships();
						PlayerDescriptionManager.Instance.AssignPreferredBattingOrders();
						
						// Career items, sponsorships and the tournament backup start empty for the
						// new career.
						Parent.careerItem = new List<CareerItem>();
						Parent.careerSponsorship = new List<CareerSponsorship>();
						Parent.backup = new TournamentBackup();
						// A new career starts in domestic cricket, not on national duty.
						Parent.toNational = false;
						
						Parent.TournamentLocation = TeamManager.Instance.TeamList[location].Animation.ToUpper();
						// Hemisphere -1 starts the calendar in month 4 and 1 in month 11, both in
						// the current year; any other value leaves calendarMonth and calendarYear
						// as they were. The start day is 1 in every case.
						int hemi = TeamManager.Instance.GetHemisphere(Parent.TournamentLocation);
						
						if (hemi == -1) {
							Parent.calendarMonth = 4;
							Parent.calendarYear = DateTime.Now.Year;
						} else if (hemi == 1) {
							Parent.calendarMonth = 11;
							Parent.calendarYear = DateTime.Now.Year;
						}
						
						Parent.calendarDay = 1;
						Parent.careerStage = 1;
	
						// The second calendar starts as a copy of the first.
						Parent.calendarYear2 = Parent.calendarYear;
						Parent.calendarMonth2 = Parent.calendarMonth;
						Parent.calendarDay2 = Parent.calendarDay;
						
						
		    			// The domestic T20 series is generated before GenerateNextFTP, and only
		    			// then is the player's team looked up.
		    			Parent.GenerateNextDomesticSeries(GameInstance.GameMode.T20);
		    			
		    			Parent.GenerateNextFTP();
		    			
		    			string s = Parent.FindPlayerTeam();
		    			
		    			// For each teammate other than the player, matched by name, a shared
		    			// batting slot sets the teammate's Timing to 95% of the player's.
		    			// Otherwise a shared bowling slot sets Skill to 95%, and otherwise two
		    			// keepers get Accuracy and Timing at 95%. Only the first matching rule
		    			// applies.
		    			foreach (string m in TeamManager.Instance.TeamList[s].Players) {
		    				if (m != n) {
		    					var po = PlayerDescriptionManager.Instance.List[m];
		    					var px = PlayerDescriptionManager.Instance.List[n];
		    					
		    					if (po.PreferredBattingPosition == px.PreferredBattingPosition) {
		    						po.Timing = px.Timing * 0.95f;
		    					} else if (po.PreferredBowlingPosition == px.PreferredBowlingPosition) {
		    						po.Skill = px.Skill * 0.95f;
		    					} else if (po.Keeper && px.Keeper) {
		    						po.Accuracy = px.Accuracy * 0.95f;
		    						po.Timing = px.Timing * 0.95f;
		    					}
		    				}
		    			}
		    			
		    			// Every known player's batting and bowling scores restart at 500, not only
		    			// those of this team.
		    			foreach (string pp in PlayerDescriptionManager.Instance.List.Keys) {
		    				PlayerDescriptionManager.Instance.List[pp].scoreBatting = 500;
			    			PlayerDescriptionManager.Instance.List[pp].scoreBowling = 500;
		    			}
			    		
		    			// The player's history starts with the team found for them.
		    			PlayerDescriptionManager.Instance.List[n].History.Add(Parent.FindPlayerTeam());
			    		
					    // Character creation is pushed on top of the state stack with Parent set,
					    // rather than replacing this state.
					    GameState g2 = new GameStateCharacterCreate();
						g2.Parent = Parent;
						Parent.State.Push(g2);
		    		}
		    	);
			}
		});
	}
	
	/// <summary>
	/// Draws the background, the header with BACK and NEXT, the options and, on the first screen,
	/// the name box. NEXT stays disabled while the name is still "NAME".
	/// </summary>
	public override void ProcessVisual(float ms, float ms2) {
		string s;
		
		// An invalid state skips rendering for the whole frame.
		if (IsStateInvalid()) {
			Parent.SkipRender();
			return;
		}
		
		BackgroundManager.Instance.Draw(this);
		
		UIHeaderManager.Instance.ShowHeader("CAREER MODE", true, "BACK", true,
			() => {
				Back();
			},
			"NEXT", n != "NAME",
			() => {
				Next();
			}, AnimatingOut);

		RenderBase(ms);
		RenderBack(ms);

		// The name box is hidden while animating out and on the role screens. The text is centred
		// horizontally, and its y is the row centre plus half the text height.
		if (!AnimatingOut && screen == 0) {
			Font FONT = Theme.DefaultFont;
			s = n + (edit ? "|" : "");
			Size size = FONT.Measure(s);
			
			UICore.DrawEdit(60, startY, OpenGL.INNER_WIDTH - 60, startY + UICore.BUTTON_HEIGHT);

			FONT.Render(OpenGL.INNER_WIDTH / 2 - size.Width / 2, startY + UICore.BUTTON_HEIGHT / 2 + size.Height / 2, s);
		}
		
		ShowBackButton();
		RenderCursor();
		ProcessAnimation();
	}
}
}
