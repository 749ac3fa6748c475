using System;
using System.Collections.Generic;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	/// <summary>
	/// Picks the side (Parent.Expected players) each team plays with. The match takes a team's
	/// Players as its side, so the picked players become the team's Players. Human teams, and
	/// with manual selection every team, pick from a list one after the other; the others take
	/// their starting lineup. Then umpire selection follows, which leads to the toss.
	/// </summary>
	[Serializable]
	public class GameStateLineupSelection : GameStateMenu
	{
		string team;
		bool load;
		List<string> pool = new List<string>();
		List<string> selected = new List<string>();
		// Teams picking by hand and the one picking now; every side is kept when the last is done.
		List<string> teams = new List<string>();
		int current = 0;
		Dictionary<string, List<string>> picks = new Dictionary<string, List<string>>();
		bool managing = false;

		/// <summary>
		/// When load is true a hand pick starts from the lineup last kept for the team in this
		/// mode (defaults.cfg), else from its starting lineup.
		/// </summary>
		public GameStateLineupSelection(bool load)
			: base()
		{
			enterAnimate = false;
			firstRun = true;
			this.load = load;
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn("LINEUP - HERE");
			}
		}

		/// <summary>
		/// Eligible players are the squad when one exists, otherwise unlocked players for human
		/// teams and the full roster for the rest (as in GameStateLineupManagement).
		/// </summary>
		List<string> Pool(string t)
		{
			Team tm = TeamManager.Instance.TeamList[t];
			if (tm.Squad != null && tm.Squad.Count > 0)
			{
				return new List<string>(tm.Squad);
			}
			return new List<string>(TeamManager.Instance.Controls[t] == TeamManager.Control.HUMAN_PLAYER ? tm.UnlockedPlayers : tm.Players);
		}

		/// <summary>
		/// The starting lineup in order, as far as it is eligible, topped up at random from the rest
		/// of the pool.
		/// </summary>
		List<string> AutoSelect(List<string> from, List<string> first)
		{
			List<string> res = new List<string>();
			foreach (string p in first)
			{
				if (res.Count < Parent.Expected && from.Contains(p) && !res.Contains(p))
				{
					res.Add(p);
				}
			}
			List<string> rest = from.FindAll(p => !res.Contains(p));
			while (res.Count < Parent.Expected && rest.Count > 0)
			{
				int i = Cricket.Resources.Maths.Random.Rand.Next() % rest.Count;
				res.Add(rest[i]);
				rest.RemoveAt(i);
			}
			return res;
		}

		void Commit(string t, List<string> side)
		{
			TeamManager.Instance.TeamList[t].Players = new List<string>(side);
			// The match's keeper is the team's Keeper: one left out of the XI gives way to its last
			// keeper, or with none its last player.
			if (!side.Contains(TeamManager.Instance.TeamList[t].Keeper))
			{
				TeamManager.Instance.TeamList[t].Keeper = side.FindLast(p => PlayerDescriptionManager.Instance.List[p].Keeper) ?? side[side.Count - 1];
			}
		}

		/// <summary>
		/// Both teams take their lineup without the screen.
		/// </summary>
		public void ChooseRandom()
		{
			foreach (string t in new string[] { Parent.BattingTeam, Parent.BowlingTeam })
			{
				Commit(t, AutoSelect(Pool(t), TeamManager.Instance.TeamList[t].StartingLineup));
			}
		}

		void Begin(string t)
		{
			team = t;
			pool = Pool(t);
			List<string> first = TeamManager.Instance.TeamList[t].StartingLineup;
			if (load)
			{
				var defaults = Parent.LoadDefaults("defaults.cfg");
				if (defaults.ContainsKey((int)Parent.Mode) && defaults[(int)Parent.Mode].ContainsKey(t))
				{
					first = defaults[(int)Parent.Mode][t];
				}
			}
			selected = AutoSelect(pool, first);
			CreateMenu();
		}

		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<MenuOption>();
			int y = 90;
			for (int i = 0; i < pool.Count; i++)
			{
				PlayerDescription pd = PlayerDescriptionManager.Instance.List[pool[i]];
				// Keepers are marked with a trailing "*".
				MenuListValueColumns row = new MenuListValueColumns(60, y, OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT, pool[i] + (pd.Keeper ? "*" : ""), 10 + i,
					new string[] { "BATTING", "BOWLING" }, new object[] { pd.OriginalTiming / 100f, pd.OriginalSkill / 100f }, new float[] { 100, 100 });
				row.Selected = selected.Contains(pool[i]);
				_option.Add(row);
				y += UICore.BUTTON_HEIGHT + 5;
			}
			int x = OpenGL.INNER_WIDTH / 2 - 157;
			_option.Add(new MenuOption(x, y + 5, x + 100, y + 35, "AUTO", 2));
			_option.Add(new MenuOption(x + 105, y + 5, x + 205, y + 35, "LOAD", 3));
			_option.Add(new MenuOption(x + 210, y + 5, x + 310, y + 35, "SAVE", 4));
		}

		public override void ProcessInput(float ms)
		{
			if (firstRun)
			{
				firstRun = false;
				bool manual = OptionsManager.Instance.ManualSelect && !IsStateSimulated();
				foreach (string t in new string[] { Parent.BattingTeam, Parent.BowlingTeam })
				{
					if (TeamManager.Instance.Controls[t] == TeamManager.Control.CPU && !manual)
					{
						picks[t] = AutoSelect(Pool(t), TeamManager.Instance.TeamList[t].StartingLineup);
					}
					else
					{
						teams.Add(t);
					}
				}
				// Computer-only matches never show the list.
				if (teams.Count == 0)
				{
					foreach (string t in picks.Keys)
					{
						Commit(t, picks[t]);
					}
					if (Parent.PeekIntoState == this)
					{
						Parent.RemoveState();
					}
					Parent.AddState(new GameStateUmpireSelection(false), false);
					return;
				}
				Begin(teams[0]);
			}
			// Back from loading or saving a lineup: the loaded one may differ in length.
			if (managing)
			{
				managing = false;
				while (selected.Count > Parent.Expected)
				{
					selected.RemoveAt(selected.Count - 1);
				}
				CreateMenu();
			}

			UpdateOptionIndex();
			UpdateOptionIndexByKey();
			ProcessESC();

			if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
			{
				SDL.Clear(false, 300);
				if (_index >= 10 && _index - 10 < pool.Count)
				{
					// A tap toggles the player; a full side takes no one more.
					string p = pool[_index - 10];
					if (selected.Contains(p))
					{
						selected.Remove(p);
					}
					else if (selected.Count < Parent.Expected)
					{
						selected.Add(p);
					}
					CreateMenu();
					return;
				}
				switch (_index)
				{
					case 2:
						selected = AutoSelect(pool, TeamManager.Instance.TeamList[team].StartingLineup);
						CreateMenu();
						break;
					case 3:
					case 4:
						// The lineup files screen loads into (type 1) or saves (type 0) this list.
						managing = true;
						Parent.AddState(new GameStateLineupManagement(_index == 3 ? 1 : 0, selected, team), false);
						break;
				}
			}
		}

		/// <summary>
		/// Takes the team's side, kept as its default for this mode, and sets it up for the match
		/// (Setup).
		/// </summary>
		public void Next()
		{
			if (selected.Count < Parent.Expected)
			{
				return;
			}
			Commit(team, selected);
			picks[team] = TeamManager.Instance.TeamList[team].Players;
			var defaults = Parent.LoadDefaults("defaults.cfg");
			if (!defaults.ContainsKey((int)Parent.Mode))
			{
				defaults.Add((int)Parent.Mode, new Dictionary<string, List<string>>());
			}
			defaults[(int)Parent.Mode][team] = new List<string>(selected);
			Parent.SaveDefaults("defaults.cfg", defaults);
			Setup(0, 1);
		}

		/// <summary>
		/// The side's batting order, its keeper (only when the XI holds more than one) and its
		/// bowlers, each on top in a modal until done; cancelled, the step before shows again (the
		/// list before the batting order). Then the next team picks, or the sides are kept and
		/// umpire selection follows (back from it, the last list shows).
		/// </summary>
		void Setup(int step, int dir)
		{
			if (step == 1 && TeamManager.Instance.TeamList[team].Players.FindAll(p => PlayerDescriptionManager.Instance.List[p].Keeper).Count < 2)
			{
				step += dir;
			}
			if (step < 0)
			{
				return;
			}
			if (step < 3)
			{
				// dynamic: the three have Done and Canceled each of their own.
				dynamic state = step == 0 ? new GameStateBattingOrder(team) : step == 1 ? (GameStateMenu)new GameStateSelectKeeper(team) : new GameStateSelectBowlers(team);
				Parent.AddState(state, false);
				state.ModalRenderFadeIn((Action)(() =>
				{
					Action modal1 = null;
					modal1 = Game.AddModal(() =>
					{
						if (state.Done || state.Canceled)
						{
							state.ModalRenderFadeOut((Action)(() =>
							{
								Parent.RemoveState();
								Setup(state.Canceled ? step - 1 : step + 1, state.Canceled ? -1 : 1);
							}));
							Game.RemoveModal(modal1);
							return;
						}
						OpenGL.Init2D(true);
						state.ProcessInput(1f);
						state.ProcessVisual(1f, 1f);
						OpenGL.Update();
						OpenGL.Stop2D();
						SDL.Update();
						UICore.DoEvents();
					});
				}));
				return;
			}
			if (current + 1 < teams.Count)
			{
				Begin(teams[++current]);
				return;
			}
			foreach (string t in picks.Keys)
			{
				Commit(t, picks[t]);
			}
			Parent.AddState(new GameStateUmpireSelection(false), false);
		}

		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid() || team == null)
			{
				Parent.SkipRender();
				return;
			}
			BackgroundManager.Instance.Draw(this);
			UIHeaderManager.Instance.ShowHeader("SELECT LINEUP - " + team + " (" + selected.Count + "/" + Parent.Expected + ")", true, "BACK", true, () =>
			{
				ForceESC(null);
			}, "OK", selected.Count == Parent.Expected, () =>
			{
				Next();
			}, AnimatingOut);
			RenderBase(ms);
			ShowBackButton();
			RenderCursor();
			ProcessFadeIn();
		}
	}
}
