// Hand-written form of the class Android generates from the app's Resources folder: the ids of
// the raw sound files the game plays (one field per sound, looked up by name) and of the icon.
namespace CricketHeroesAndroid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			/// <summary>
			/// The single drawable id; its high part differs from that of the raw ids below, so the
			/// two numbering ranges never overlap.
			/// </summary>
			public const int icon = 0x7f020000;
		}

		public partial class Raw
		{
			/// <summary>
			/// The 47 raw ids run one apart, in alphabetical order of their names, from appeal_01
			/// at the lowest to thud at the highest. A new field needs both a name and a value that
			/// no other field here uses.
			/// </summary>
			public const int appeal_01 = 0x7f050000;
			public const int back = 0x7f050001;
			public const int button = 0x7f050002;
			/// <summary>
			/// Each commentary line comes in three numbered takes, _01 to _03, kept next to each
			/// other. The crowd, stumps and landing sounds follow the same pattern.
			/// </summary>
			public const int comment_fielding_keeper_catch_missed_01 = 0x7f050003;
			public const int comment_fielding_keeper_catch_missed_02 = 0x7f050004;
			public const int comment_fielding_keeper_catch_missed_03 = 0x7f050005;
			public const int comment_out_lbw_01 = 0x7f050006;
			public const int comment_out_lbw_02 = 0x7f050007;
			public const int comment_out_lbw_03 = 0x7f050008;
			public const int comment_out_runout_01 = 0x7f050009;
			public const int comment_out_runout_02 = 0x7f05000a;
			public const int comment_out_runout_03 = 0x7f05000b;
			public const int comment_runs_4_01 = 0x7f05000c;
			public const int comment_runs_4_02 = 0x7f05000d;
			public const int comment_runs_4_03 = 0x7f05000e;
			public const int comment_runs_6_01 = 0x7f05000f;
			public const int comment_runs_6_02 = 0x7f050010;
			public const int comment_runs_6_03 = 0x7f050011;
			public const int crowd_01 = 0x7f050012;
			public const int crowd_02 = 0x7f050013;
			public const int crowd_03 = 0x7f050014;
			public const int crowd_boo_01 = 0x7f050015;
			public const int crowd_boo_02 = 0x7f050016;
			public const int crowd_boo_03 = 0x7f050017;
			public const int crowd_cheer_01 = 0x7f050018;
			public const int crowd_cheer_02 = 0x7f050019;
			public const int crowd_cheer_03 = 0x7f05001a;
			public const int dec = 0x7f05001b;
			/// <summary>
			/// The helmet and pad hits have one take each, while hit_stumps has three.
			/// </summary>
			public const int hit_ball_helmet_01 = 0x7f05001c;
			public const int hit_pad_01 = 0x7f05001d;
			public const int hit_stumps_01 = 0x7f05001e;
			public const int hit_stumps_02 = 0x7f05001f;
			public const int hit_stumps_03 = 0x7f050020;
			public const int inc = 0x7f050021;
			public const int land_pace_01 = 0x7f050022;
			public const int land_pace_02 = 0x7f050023;
			public const int land_pace_03 = 0x7f050024;
			public const int land_spin_01 = 0x7f050025;
			public const int land_spin_02 = 0x7f050026;
			public const int land_spin_03 = 0x7f050027;
			/// <summary>
			/// From list to thud, the names carry no take number; each is a single file.
			/// </summary>
			public const int list = 0x7f050028;
			public const int menu = 0x7f050029;
			public const int notify = 0x7f05002a;
			public const int ok = 0x7f05002b;
			public const int prompt = 0x7f05002c;
			public const int success = 0x7f05002d;
			public const int thud = 0x7f05002e;
		}
	}
}
