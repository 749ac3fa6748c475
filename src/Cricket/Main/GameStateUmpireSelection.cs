/*
 * Runs the umpire selection screen. It lists umpires from UmpireManager in a scrolling window of
 * ten flagged rows, lets the player mark two by keyboard or mouse, and copies them into
 * Parent.OfficiatingUmpires before handing over to the toss state. When both teams are
 * CPU-controlled, or the match belongs to a series, tournament or domestic league, ProcessInput
 * instead draws two umpires at random from countries other than both teams and moves on at once.
 * The selected list is the shared state: the input handlers add and remove names, CreateMenu reads
 * it to mark rows, and Next copies it out. ProcessInput must run before ProcessVisual, because its
 * first call sets team.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.UI;
using Utility.Graphics;
using Cricket.Main.GameObject;
using Utility.Input;
namespace Cricket.Main
{
	/// <summary>
	/// Game state umpire selection.
	/// </summary>
	[Serializable]
	public class GameStateUmpireSelection : GameStateMenu
	{
		/// <summary>
		/// First absolute umpire index shown in the window. CreateMenu shows names start through
		/// start+Max-1, and the scroll options move it by one.
		/// </summary>
		int start;
		/// <summary>
		/// Chosen umpire names in the order they were picked, kept to at most two.
		/// </summary>
		List<string> selected;
		/// <summary>
		/// Names of the rows built by the last CreateMenu, in the same order as _list.
		/// </summary>
		List<string> listV = new List<string>();
		/// <summary>
		/// Batting team captured on the first input call; the opposing side is derived from it each
		/// frame.
		/// </summary>
		string team;

		MenuTrackBar bar;
		/// <summary>
		/// _listIndex seen on the previous key press, used to tell whether the keys moved the list
		/// cursor.
		/// </summary>
		int lastKeyListIndex = -1;
		public int done = 0;

		#region Properties
		public int Max
		{
			get
			{
				return 10;
			}
		}
		#endregion
		/// <summary>
		/// When onlyList is true, restoring _index and recreating _option are skipped, but rows are
		/// still appended to _option. Example: with start 3, the loop walks every name, but only
		/// names 3 to 12 become rows 0 to 9.
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
			scrollUp = 0;
			scrollDown = 1;
			if (!onlyList)
			{
				if (prevIndex != -1)
				{
					_index = prevIndex;
					prevIndex = -1;
				}
				_option = new List<MenuOption>();
			}
			_list = new List<MenuList>();
			listV = new List<string>();

			List<string> names = new List<string>();

			foreach (String s in UmpireManager.Instance.UmpireList.Keys)
			{
				names.Add(s);
			}

			int j = 0;
			int k = 0;

			int max = Max;

			int startY = (int)((float)(OpenGL.INNER_HEIGHT - 90 - 55) / (float)max - 10);
			// j counts every name and k counts only the rows built, so row positions start again
			// at the top of the window.
			for (int i = 0; i < names.Count; i++)
			{
				if (j >= start && j < start + max)
				{
					float wide = (float)UmpireManager.Instance.UmpireList[names[i]].Wide / 5;
					float noball = (float)UmpireManager.Instance.UmpireList[names[i]].Noball / 5;
					float nick = (float)UmpireManager.Instance.UmpireList[names[i]].Nick / 5;
					float lbw = (float)UmpireManager.Instance.UmpireList[names[i]].Lbw / 5;
					string acronym = TeamManager.Instance.TeamList[UmpireManager.Instance.UmpireList[names[i]].Country].Animation;
					// Row k sits at y = 60 + k*(BUTTON_HEIGHT+5). For example, if BUTTON_HEIGHT
					// were 40, row 2 would span 150 to 190.
					MenuList item =
					new MenuListImage(35, 60 + k * (UICore.BUTTON_HEIGHT + 5), OpenGL.INNER_WIDTH - 60, 60 + (k * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT), names[i], k, "flags", "flags", acronym.ToUpper()) { Center = false };
					if (selected.Contains(names[i]))
					{
						item.Selected = true;
					}
					// _listIndex is an absolute index, so it is compared with j rather than k.
					if (_listIndex == j)
					{
						item.Highlighted = true;
					}
					_option.Add(item);
					_list.Add(item);
					listV.Add(names[i]);
					k++;
				}
				j++;
			}
			_first = start;
            _list = _list;
		}
		
		#region Constructor
		/// <summary>
		/// Passing load as true reads the umpire database from the application folder. Caching on
		/// the "main" database is then turned off.
		/// </summary>
		public GameStateUmpireSelection(bool load)
			: base()
		{
			enterAnimate = false;
			selected = new List<string>();
			firstRun = true;
			if (load)
			{
				UmpireManager.Instance.Load(Game.APPFOLDER + Game.UmpiresBDB);
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn("LINEUP - HERE");
			}
			GameEngine.Database.DatabaseManager.Instance.SetCaching("main", false);
		}
		#endregion
		/// <summary>
		/// Picks two different umpires whose Country matches neither side, and makes them both the
		/// officiating pair and this screen's selection.
		/// </summary>
		void AutoSelect()
		{
			string battingTeam = Parent.BattingTeam;
			string bowlingTeam = Parent.BowlingTeam;
			List<string> list = new List<string>();
			foreach (String s in UmpireManager.Instance.UmpireList.Keys)
			{
				if (UmpireManager.Instance.UmpireList[s].Country.CompareTo(battingTeam) != 0 && UmpireManager.Instance.UmpireList[s].Country.CompareTo(bowlingTeam) != 0)
				{
					list.Add(s);
				}
			}
			// Example: with 5 neutral names and Next() returning 12, index 12 % 5 = 2 is chosen.
			// The redraw loop ends only when a different name comes up, so at least two neutral
			// umpires must exist.
			string pick1 = list[Cricket.Resources.Maths.Random.Rand.Next() % list.Count];
			string pick2 = pick1;
			while (pick2.CompareTo(pick1) == 0)
			{
				pick2 = list[Cricket.Resources.Maths.Random.Rand.Next() % list.Count];
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn("UMPIRES:");
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn(pick1);
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn(pick2);
			}
			Parent.OfficiatingUmpires[0] = pick1;
			Parent.OfficiatingUmpires[1] = pick2;
			selected.Clear();
			selected.Add(pick1);
			selected.Add(pick2);
		}
		/// <summary>
		/// Makes the same draw as AutoSelect for callers that lack this screen, but writes only
		/// Parent.OfficiatingUmpires.
		/// </summary>
		public static void GlobalAutoSelect(GameInstance Parent)
		{
			string battingTeam = Parent.BattingTeam;
			string bowlingTeam = Parent.BowlingTeam;
			List<string> list = new List<string>();
			foreach (String s in UmpireManager.Instance.UmpireList.Keys)
			{
				if (UmpireManager.Instance.UmpireList[s].Country.CompareTo(battingTeam) != 0 && UmpireManager.Instance.UmpireList[s].Country.CompareTo(bowlingTeam) != 0)
				{
					list.Add(s);
				}
			}
			string pick1 = list[Cricket.Resources.Maths.Random.Rand.Next() % list.Count];
			string pick2 = pick1;
			while (pick2.CompareTo(pick1) == 0)
			{
				pick2 = list[Cricket.Resources.Maths.Random.Rand.Next() % list.Count];
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn("UMPIRES:");
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn(pick1);
			}
			if (GameInstance.VERBOSE)
			{
				GameInstance.NOPLn(pick2);
			}
			Parent.OfficiatingUmpires[0] = pick1;
			Parent.OfficiatingUmpires[1] = pick2;
		}
		public override void ProcessInput(float ms)
		{

			string oTeam = "";
			if (firstRun)
			{
				team = Parent.BattingTeam;
				oTeam = Parent.BowlingTeam;
				done = 0;
				CreateMenu();
				firstRun = false;
			}
			// The opponent is worked out each frame by comparing team with the current batting
			// side, so it stays right after batting and bowling swap.
			if (team.CompareTo(Parent.BattingTeam) == 0)
			{
				oTeam = Parent.BowlingTeam;
			}
			else
			{
				oTeam = Parent.BattingTeam;
			}
			// The screen is skipped when no human controls either team, or when the match belongs
			// to a series, tournament or domestic league.
			if ((TeamManager.Instance.Controls[team]
				== TeamManager.Control.CPU
				&& TeamManager.Instance.Controls[oTeam]
					== TeamManager.Control.CPU) || (Parent.IsSeries || Parent.IsTournament || (Parent.DomesticLeague != null && Parent.DomesticLeague.Length > 0)))
			{
				AutoSelect();
				// Series and tournaments push the toss straight onto Parent.State. Other matches
				// first remove this state if it is on top, then add the toss through AddState.
				if (Parent.IsTournament || Parent.IsSeries)
				{
					GameState next = new GameStateToss();
					next.Parent = Parent;
					Parent.State.Push(next);
				}
				else
				{
					if (Parent.PeekIntoState == this)
					{
						Parent.RemoveState();
					}
					Parent.AddState(new GameStateToss(), false);
				}
				return;
			}
			UpdateOptionIndex();
			UpdateOptionIndexByKey();
			if (SDL.MouseMoved)
			{
				keyPressed = false;
			}
			else if (keyPressed)
			{
				// When the keys moved the list cursor to a new row, clearing _index makes Enter
				// act on that row rather than on a menu option.
				if (_listIndex != lastKeyListIndex && _index != prevIndex && !ignoreSelect)
				{
					_index = -1;
				}
				lastKeyListIndex = _listIndex;
				if (!ignoreSelect)
				{
					if (_index == -1
						&& SDL.Key(SDL.SDLK_ENTER)
						&& !SDL.OldKey(SDL.SDLK_ENTER))
					{
						// _listIndex is absolute while _list holds only the window, so start is
						// subtracted; for example, _listIndex 5 with start 3 reads row 2. Keyboard
						// adds stop at two names, and a name already chosen is removed instead.
						if (!selected.Contains(_list[_listIndex - start].Text))
						{
							if (selected.Count < 2)
							{
								selected.Add(_list[_listIndex - start].Text);
								SDL.Clear(false, 300);
							}
						}
						else if (_index == -1)
						{
							selected.Remove(_list[_listIndex - start].Text);
							SDL.Clear(false, 300);
						}
					}


				}
				ignoreSelect = false;
				if (keyPressed)
				{
					// Passes onlyList as false when _index equals prevIndex, which gives a full
					// rebuild, and true otherwise.
					CreateMenu((_index == prevIndex) ? false : true);
				}
			}
			UpdateListIndex();
			ProcessESC();
			if (SDL.LeftButton && _index != -1)
			{
				SDL.Clear(false, 300);
				string t = _option[_index].Text;
				// A trailing asterisk is stripped from the row text before it is matched against
				// names.
				if (t.EndsWith("*"))
				{
					t = t.Substring(0, t.Length - 1);
				}
				MenuListImage ok = (MenuListImage)_option[_index];
				ok.Selected = !ok.Selected;
				if (ok.Selected)
				{
					if (!selected.Contains(t))
					{
						selected.Add(t);
					}
				}
				else
				{
					if (selected.Contains(t))
					{
						selected.Remove(t);
					}
				}
				// Keeps only the two latest picks: with [A, B] chosen, clicking C gives [A, B, C]
				// and then [B, C].
				while (selected.Count > 2)
				{
					selected.RemoveAt(0);
				}
				CreateMenu();
			}
			else
			if ((SDL.LeftButton && _index != -1 && !keyPressed)
				|| (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
			{
				SDL.Clear(false, 300);
				switch (_index)
				{
					case 0:
						if (start > 0)
						{
							start--;
						}
						else
						{
							break;
						}
						bar.SetValue(start);
						CreateMenu();
						break;
					case 1:
						int max = Max;
						// Example: with 14 umpires, start stops at 4, since 4 + 10 >= 14 already
						// shows the last names.
						if (start + max >= UmpireManager.Instance.UmpireList.Keys.Count)
						{
							break;
						}
						else
						{
							start++;
						}
						bar.SetValue(start);
						CreateMenu();
						break;
					case 2:
						AutoSelect();
						CreateMenu();
						break;
					case 3:
						Next();
						break;
					default:
						break;
				}
			}
		}
		public void Next()
		{
			// With fewer than two picks, the screen stays as it is.
			if (selected.Count < 2)
			{
				return;
			}
			try
			{
				// The umpires are written and the toss state is queued inside the fade-out
				// callback. Any exception is only logged, and only when debug output and verbose
				// mode are both on.
				ModalRenderFadeOut(() =>
				{
					Parent.RemoveState();
					// Reads selected[0] and selected[1]: OK is offered once two umpires are chosen.
					Parent.OfficiatingUmpires[0] = selected[0];
					Parent.OfficiatingUmpires[1] = selected[1];
					if (Parent.IsTournament || Parent.IsSeries)
					{
						GameState next = null;
						next = new GameStateToss();
						next.Parent = Parent;
						Parent.State.Push(next);
					}
					else
					{
						Parent.AddState(new GameStateToss(), false);
					}
				});
			}
			catch (Exception err)
			{
				if (OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(err.Message);
				}
				if (OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE)
				{
					GameInstance.NOPLn(err.StackTrace);
				}
			}
		}

		#region Visual
		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}
			// While another state sits on top, only a progress indicator is drawn.
			if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateUmpireSelection))
			{
				UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0, false);
				return;
			}
			string oTeam = "";
			if (team.CompareTo(Parent.BattingTeam) == 0)
			{
				oTeam = Parent.BowlingTeam;
			}
			else
			{
				oTeam = Parent.BattingTeam;
			}
			// All-CPU matches draw nothing here, because ProcessInput moves straight on to the
			// toss.
			if ((TeamManager.Instance.Controls[team]
				== TeamManager.Control.CPU)
				&& (TeamManager.Instance.Controls[oTeam]
					== TeamManager.Control.CPU))
			{
				return;
			}
			BackgroundManager.Instance.Draw(this);
			// The OK button is enabled only when exactly two umpires are chosen, and it calls
			// Next.
			UIHeaderManager.Instance.ShowHeader("SELECT UMPIRES", true, null, false, null, "OK", selected.Count == 2, () =>
			{
				Next();
			}, AnimatingOut);
			RenderBase(ms);
			ShowBackButton();
			RenderCursor();
			RenderBack(ms);
			ProcessFadeIn();
		}
		#endregion
	}
}
