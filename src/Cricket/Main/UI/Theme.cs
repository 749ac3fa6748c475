	/*
	 * Holds the UI's shared palette and fonts as static fields, so callers read the same Colour,
	 * Color and Font instances without creating a Theme. The instance constructor does nothing.
	 * The fonts are built once by static field initializers, from image and ini pairs under the
	 * fonts folder joined with Game.PATH_SEPARATOR.
	 */
	using System.Drawing;
	using Resources;
	using Resources.Fonts;
	using Utility;
	using Utility.Graphics;

namespace Cricket.Main.UI {
		class Theme {
			public Theme() {

			}

			public static Colour Normal = new Colour(0.05f, 0.31f, 0.38f, 1.0f);
			public static Colour Select = new Colour(0.0f, 0.69f, 0.73f, 1.0f);
			public static Colour Highlight = new Colour(0.75f,0.75f,0.75f, 1.0f);
			public static Colour Disabled = new Colour(0.5f, 0.5f, 0.5f, 1.0f);
			/// <summary>
			/// Shadow and DarkShadow share their first three components and differ only in the
			/// fourth, 1.0 against 0.3.
			/// </summary>
			public static Colour Shadow = new Colour(0.0f,0.21960784f,0.3764706f , 1.0f);
			public static Colour DarkShadow = new Colour(0.0f,0.21960784f,0.3764706f , 0.3f);
			/// <summary>
			/// Rain and Wood are System.Drawing.Color, not Colour. FromArgb with four arguments
			/// takes alpha first, so Rain is a partly transparent light grey, while the
			/// three-argument Wood is opaque.
			/// </summary>
			public static Color Rain = Color.FromArgb(100, 200, 200, 200);
			public static Color Wood = Color.FromArgb(182, 155, 76);
			public static Colour DarkGold = new Colour(Color.DarkGoldenrod);
			public static Colour Black = new Colour(Color.Black);
			public static Colour Brown = new Colour(Color.Brown);
			/// <summary>
			/// Blends a quarter of Yellow with three quarters of White through Multiply and Add, so
			/// the result sits closer to white than Yellow does.
			/// </summary>
			public static Colour WhiteYellow = new Colour(Color.Yellow).Multiply(0.25f).Add(new Colour(Color.White).Multiply(0.75f));
			public static Colour Yellow = new Colour(Color.Yellow);
			public static Colour Gold = new Colour(Color.Gold);
			public static Colour Red = new Colour(Color.Red);
			public static Colour DarkRed = new Colour(Color.DarkRed);
			public static Colour OliveGreen = new Colour(Color.DarkOliveGreen);
			public static Colour Orange = new Colour(Color.Orange);
			public static Colour TransparentRed = new Colour(1.0f, 0.0f, 0.0f, 0.5f);
			public static Colour TransparentWhite = new Colour(1.0f, 1.0f, 1.0f, 0.5f);
			public static Colour TransparentGrey = new Colour(0.25f, 0.25f, 0.25f, 0.125f);
			public static Colour TransparentDarkGreenGrey = new Colour(0.1f, 0.1f, 0.25f, 0.6f);
			public static Colour TransparentLightGreenGrey = new Colour(0.1f, 0.1f, 0.35f, 0.6f);
			public static Colour TransparentDeepBlue = new Colour(0.105882354f, 0.11372549f, 0.2627451f, 0.125f);
			public static Colour TransparentDeepPurple = new Colour(0.36078432f, 0.1254902f, 0.3254902f, 0.125f);
			public static Colour TransparentYellow = new Colour(1.0f, 0.827451f, 0f, 0.125f);
			public static Colour TransparentLightBlue = new Colour(0, 0.45f, 0.9f, 0.7f);

			/// <summary>
			/// Six entries, so any index must stay within 0 to 5 or the array access throws.
			/// </summary>
			public static Colour[] ColourList = 
			{
				new Colour(1.0f,0.0f,0.0f, 1.0f),
				new Colour(0.0f,1.0f,0.0f, 1.0f),
				new Colour(0.0f,0.0f,1.0f, 1.0f),
				new Colour(1.0f,1.0f,0.0f, 1.0f),
				new Colour(1.0f,0.0f,1.0f, 1.0f),
				new Colour(0.0f,1.0f,1.0f, 1.0f)
			};

			/// <summary>
			/// Also six entries, all with the same value.
			/// </summary>
			public static Colour[] DarkColourList = 
			{
				new Colour(0.5f,0.0f,0.5f, 0.25f),
				new Colour(0.5f,0.0f,0.5f, 0.25f),
				new Colour(0.5f,0.0f,0.5f, 0.25f),
				new Colour(0.5f,0.0f,0.5f, 0.25f),
				new Colour(0.5f,0.0f,0.5f, 0.25f),
				new Colour(0.5f,0.0f,0.5f, 0.25f)
			};

			/// <summary>
			/// Seven entries, one more than ColourList, each wrapping a named colour with a second
			/// argument of 1.0.
			/// </summary>
			public static Colour[] SpiderColourList = 
			{
				new Colour(Color.DarkGray, 1.0f),
				new Colour(Color.Yellow, 1.0f),
				new Colour(Color.Turquoise, 1.0f),
				new Colour(Color.DarkBlue, 1.0f),
				new Colour(Color.Red, 1.0f),
				new Colour(Color.LightGreen, 1.0f),
				new Colour(Color.White, 1.0f)
			};

			/// <summary>
			/// Dark, Darker, Darkest and Blackest share zero first components and step the fourth
			/// down: 0.5, 0.4, 0.3, 0.05. SolidDark uses 0.95.
			/// </summary>
			public static Colour Dark = new Colour(0.0f,0.0f,0.0f,0.5f);
			public static Colour Darker = new Colour(0.0f,0.0f,0.0f,0.4f);
			public static Colour Darkest = new Colour(0.0f,0.0f,0.0f,0.3f);
			public static Colour Blackest = new Colour(0.0f,0.0f,0.0f,0.05f);
			public static Colour SolidDark = new Colour(0.0f,0.0f,0.0f,0.95f);
			public static Colour Transparent = new Colour(0.75f,0.75f,0.75f,0.75f);
			public static Colour SemiTransparent = new Colour(0.75f,0.75f,0.75f,0.25f);


			/// <summary>
			/// The four header fonts load the same header_1 files with the same third and fourth
			/// arguments. They differ only in the last float: 1.7, none, 0.75 and 0.5.
			/// DefaultFont75 likewise differs from DefaultFont only in its explicit false and its
			/// 0.75.
			/// </summary>
			public static Font TitleFont = new Font("fonts"+Game.PATH_SEPARATOR+"header_1.png","fonts" + Game.PATH_SEPARATOR + "header_1.ini", 3, true,1.7f);
			public static Font HeaderFont = new Font("fonts"+Game.PATH_SEPARATOR+"header_1.png","fonts" + Game.PATH_SEPARATOR + "header_1.ini", 3, true);
			public static Font HeaderFont75 = new Font("fonts" + Game.PATH_SEPARATOR + "header_1.png", "fonts" + Game.PATH_SEPARATOR + "header_1.ini", 3, true, 0.75f);
			public static Font HeaderFont50 = new Font("fonts" + Game.PATH_SEPARATOR + "header_1.png", "fonts" + Game.PATH_SEPARATOR + "header_1.ini", 3, true, 0.5f);
			public static Font DefaultFont = new Font("fonts" + Game.PATH_SEPARATOR + "default_1.png", "fonts" + Game.PATH_SEPARATOR + "default_1.ini", 0);
			public static Font DefaultFont75 = new Font("fonts" + Game.PATH_SEPARATOR + "default_1.png", "fonts" + Game.PATH_SEPARATOR + "default_1.ini", 0, false, 0.75f);

			
			public static Size ZeroSize = new Size(0,0);
			public static int SmallBottomBorder = 5;
		}
}
