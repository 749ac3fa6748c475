/*
 * Describes a cricket team as serializable data: its name lists (players, starting lineup, squad,
 * bowlers), captain and keeper, kit and colour settings, team type, hemisphere, home ground and
 * sprite assets. Copy builds a new Team with the spritesheet, animation, two main colours, kit,
 * players and starting lineup, putting the names into fresh lists. UnlockedPlayers filters the
 * player list using the player description registry and, for lockable players, the unlocked table
 * in the main database.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Utility.Graphics;

namespace Cricket.Main.GameObject
{
	[Serializable]
	public class Team
	{
		public string Captain;
		public string Abbrev { get; set; }
		public int Kit { get; set; }

		/// <summary>
		/// Players, starting lineup and squad hold names as strings; their setters replace the list
		/// reference rather than copying it, so a list passed in stays shared with the caller.
		/// </summary>
		private List<string> players = new List<string>();
		private List<string> startingLineup = new List<string>();
		public List<string> squad = new List<string>();
		public List<string> Squad
		{
			get { return squad; }
			set { squad = value; }
		}
		public string Keeper
		{
			get { return keeper; }
			set { keeper = value; }
		}

		public enum TeamType {International, IPL, Domestic};
		private TeamType teamType = TeamType.International;
		public TeamType Type { get { return teamType; } set { teamType = value; } }
		/// <summary>-1 when the home season starts in April (north), 1 when it starts in November (south).</summary>
		public int Hemisphere { get; set; }

		private string homeGround = null;
		public string HomeGround
		{
			get { return homeGround; }
			set { homeGround = value; }
		}

		private Colour colour1 = new Colour(0, 0, 0, 1);
		private Colour colour2 = new Colour(0, 0, 0, 1);
		public Colour Shirt, Collar, ShoulderPatch, ShirtSleeve, ShirtStripe, ShirtSide, Pants, PantsStripe, Helmet;

		public Colour C1
		{
			get { return colour1; }
			set { colour1 = value; }
		}
		public Colour C3 { get; set; }
		public Colour C2
		{
			get { return colour2; }
			set { colour2 = value; }
		}

		private string keeper;

		public Team()
		{
			teamType = TeamType.International;
			homeGround = null;
			Kit = 0;
		}

		public Team Copy()
		{
			Team ret = new Team();
			ret.Spritesheet = spritesheet;
			ret.Animation = animation;
			ret.Players = new List<string>();
			ret.StartingLineup = new List<string>();
			ret.C1 = colour1;
			ret.C2 = colour2;
			ret.Kit = Kit;

			// Each name is added only once, so a player list of [A, B, A] copies as [A, B]; the
			// starting lineup below is copied as is, duplicates included.
			for (int i = 0; i < players.Count; i++)
				if (!ret.Players.Contains(players[i]))
					ret.Players.Add(players[i]);

			for (int i = 0; i < startingLineup.Count; i++)
				ret.StartingLineup.Add(startingLineup[i]);
			return ret;
		}

		private bool lockable = false;
		public bool Lockable
		{
			get
			{
				return lockable;
			}
			set
			{
				lockable = value;
			}
		}

		private string spritesheet;
		public string Spritesheet
		{
			get
			{
				return spritesheet;
			}
			set
			{
				spritesheet = value;
			}
		}

		private string animation;
		public string Animation
		{
			get
			{
				return animation;
			}
			set
			{
				animation = value;
			}
		}

		public List<string> UnlockedPlayers
		{
			get
			{
				List<string> list = new List<string>();


				for (int i = 0; i < players.Count; i++)
				{
					// A player whose description is not lockable is always returned; a lockable
					// one is returned only when the unlocked table has a matching row of type 0.
					// Output keeps the order of the player list.
					if (!PlayerDescriptionManager.Instance.List[players[i]].Lockable)
						list.Add(players[i]);
					else
					{
						// Double quotes in the name are doubled so the name stays inside the
						// quoted SQL string; this query runs once per lockable player on every
						// read of the property.
						List<List<object>> res = GameEngine.Database.DatabaseManager.Instance.ExecuteQuery("main", "select * from unlocked where description=\"" + players[i].Replace("\"", "\"\"") + "\" and type==0");
						if(res != null && res.Count > 0 && res[0].Count > 0)
							list.Add(players[i]);
					}
				}

				return list;
			}
		}

		public List<string> Bowlers { get; set; }

		public List<string> Players
		{
			get
			{
				return players;
			}
			set
			{
				players = value;
			}
		}

		public List<string> StartingLineup
		{
			get
			{
				return startingLineup;
			}
			set
			{
				startingLineup = value;
			}
		}
	}
}
