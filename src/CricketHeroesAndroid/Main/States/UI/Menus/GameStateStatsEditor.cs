/*
 * Edits the stats of each player in one team, one player at a time, and can delete, copy or rename
 * players. On the first input pass the player names are read from the team's list, and pd holds
 * the selected player's description taken from the player manager. Each click first runs the
 * navigation switch in ProcessInput and then the handler for the current mode, both keyed on the
 * same option index. CreateMenu then rebuilds every button from the new values. SAVE writes both
 * managers to storage, while BACK reloads them and drops unsaved edits.
 */
using System.Collections.Generic;
using System;
using Cricket.Main;
using Cricket.Main.UI;
using Utility;
using Utility.Input;
using Utility.Graphics;
using Graphics = Utility.Graphics;

namespace CricketHeroesAndroid.Main.States.UI.Menus
{
	using GameObject = global::Cricket.Main.GameObject;
	[Serializable]
	public class GameStateStatsEditor : GameStateMenu
	{
		/// <summary>
		/// Compares against every key in the player manager, ignoring case, so "bob" matches "Bob";
		/// it checks all players, not only this team's.
		/// </summary>
		public bool NameExists(string name)
		{
			foreach (string p in GameObject.PlayerDescriptionManager.Instance.List.Keys)
			{
				if (p.ToLower().CompareTo(name.ToLower()) == 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Name of the selected player; it is the key used in the player manager and in the team
		/// lists.
		/// </summary>
		string player;
		string team;
		GameObject.PlayerDescription pd;
		/// <summary>
		/// This team's player names in team order; playerIdx indexes it and new copies are appended
		/// to it.
		/// </summary>
		List<string> players = new List<string>();
		int playerIdx;
		/// <summary>
		/// Index into MODE that picks which stats page CreateMenu builds and which handler
		/// processes clicks: 0 batting, 1 bowling, 2 fielding.
		/// </summary>
		public int mode;
		string[] MODE = { "BATTING", "BOWLING", "FIELDING" };
		/// <summary>
		/// Name being typed while edit is true. It stays set after an invalid or abandoned entry
		/// and is cleared only when a rename is applied, so the next edit starts from it.
		/// </summary>
		public string n = null;
		public bool edit = false;

		float angle = -0.5235988f;
		int dir = 1;

		/// <summary>
		/// team must name an entry in the team manager, because the first ProcessInput looks it up;
		/// firstRun defers building the list until then.
		/// </summary>
		public GameStateStatsEditor(string _team = null)
		{
			team = _team;
			firstRun = true;
			shouldAnimate = false;
		}

		/// <summary>
		/// Lays out the batting rows downward from y. Each row has a decrease index and an increase
		/// index that HandleBattingInput switches on. Each arrow is enabled only while the value is
		/// inside its range, so most of these stats step between 10 and 100.
		/// </summary>
		void CreateBattingStatsMenu(int y)
		{
			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				2, pd.OriginalTiming > 10, 3, pd.OriginalTiming < 100, "SKILL", ((int)pd.OriginalTiming).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// Both hand arrows flip the hand, so only the arrow toward the other hand is enabled.
			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				14, pd.BattingHand != GameObject.PlayerDescription.HandType.Left, 15, pd.BattingHand != GameObject.PlayerDescription.HandType.Right, "HAND",
				pd.BattingHand.ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// Position runs from -1, shown as None, up to 11.
			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				20, pd.PreferredBattingPosition > -1, 21, pd.PreferredBattingPosition < 11, "POSITION",
				pd.PreferredBattingPosition > -1 ? pd.PreferredBattingPosition.ToString() : "None");
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// Shows the ODI strike rate capped at 150 and divided by 1.5, so a rate of 120 shows
			// 80, and each 1.5 step in the handler moves the shown value by one.
			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				4, pd.DefaultStrikeRateODI > 50, 5, pd.DefaultStrikeRateODI < 150, "AGGRESSION",
				((int)(Math.Min(150, pd.DefaultStrikeRateODI) / 1.5f)).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				6, pd.OffFrontfoot > 10, 7, pd.OffFrontfoot < 100, "FRONT FOOT", ((int)pd.OffFrontfoot).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				8, pd.OffBackfoot > 10, 9, pd.OffBackfoot < 100, "BACK FOOT", ((int)pd.OffBackfoot).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				10, pd.OnOff > 10, 11, pd.OnOff < 100, "OFF SIDE", ((int)pd.OnOff).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				12, pd.OnLeg > 10, 13, pd.OnLeg < 100, "LEG SIDE", ((int)pd.OnLeg).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// Shown as a percentage of 1.1, so 0.55 shows 50; the arrows stay enabled only while
			// the value is above 0.1 or below 1.1.
			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				16, pd.VersusSpin > 0.1f, 17, pd.VersusSpin < 1.1f, "VS SLOW",
				((int)(pd.VersusSpin / 1.1f * 100)).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				18, pd.VersusPace > 0.1f, 19, pd.VersusPace < 1.1f, "VS PACE",
				((int)(pd.VersusPace / 1.1f * 100)).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		}

		/// <summary>
		/// Applies one step to the batting stat tied to the clicked index, then rebuilds the menu,
		/// which ProcessInput rebuilds again afterwards. Indices outside 2 to 21 change nothing, so
		/// navigation clicks at 100 and above pass through unchanged.
		/// </summary>
		public void HandleBattingInput()
		{
			switch (_index)
			{
				case 2: pd.OriginalTiming -= 1; break;
				case 3: pd.OriginalTiming += 1; break;
				case 4: pd.DefaultStrikeRateODI -= 1.5f; break;
				case 5: pd.DefaultStrikeRateODI += 1.5f; break;
				case 6: pd.OffFrontfoot -= 1; break;
				case 7: pd.OffFrontfoot += 1; break;
				case 8: pd.OffBackfoot -= 1; break;
				case 9: pd.OffBackfoot += 1; break;
				case 10: pd.OnOff -= 1; break;
				case 11: pd.OnOff += 1; break;
				case 12: pd.OnLeg -= 1; break;
				case 13: pd.OnLeg += 1; break;
				// Either hand arrow toggles between Left and Right by testing the enum's name.
				case 14:
				case 15: pd.BattingHand = pd.BattingHand.ToString() == "Right" ? GameObject.PlayerDescription.HandType.Left : GameObject.PlayerDescription.HandType.Right; break;
				case 16: pd.VersusSpin -= 0.1f; break;
				case 17: pd.VersusSpin += 0.1f; break;
				case 18: pd.VersusPace -= 0.1f; break;
				case 19: pd.VersusPace += 0.1f; break;
				case 20: --pd.PreferredBattingPosition; break;
				case 21: pd.PreferredBattingPosition += 1; break;
			}

			CreateMenu();
		}

		/// <summary>
		/// The rows depend on pd.Type. Off spin and leg spin get two spin rows, and any other type
		/// gets swing, seam and reverse swing rows. Spin, swing and seam run from 0 to 20 and are
		/// shown times five, so 20 shows 100; the int cast applies before the multiply.
		/// </summary>
		void CreateBowlingStatsMenu(int y)
		{
			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				2, pd.OriginalSkill > 0, 3, pd.OriginalSkill < 100, "SKILL", ((int)pd.OriginalSkill).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				12, pd.BowlingHand != GameObject.PlayerDescription.HandType.Left, 13, pd.BowlingHand != GameObject.PlayerDescription.HandType.Right, "HAND",
				pd.BowlingHand.ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// Type steps through the bowler enum values 0 to 5 by integer cast.
			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				18, (int)pd.Type > 0, 19, (int)pd.Type < 5, "TYPE",
				pd.Type.ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				20, pd.PreferredBowlingPosition > -1, 21, pd.PreferredBowlingPosition < 11, "POSITION",
				pd.PreferredBowlingPosition > -1 ? pd.PreferredBowlingPosition.ToString() : "None");
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				4, pd.BowlingControl > 0, 5, pd.BowlingControl < 100, "CONTROL", ((int)pd.BowlingControl).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// Both spin types use indices 6 to 9 for MaxSpinOff and MaxSpinLeg, only listed in the
			// other order, so HandleBowlingInput maps them the same way for either.
			if (pd.Type == GameObject.PlayerDescription.BowlerType.OffSpin)
			{
				AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				6, pd.MaxSpinOff > 0, 7, pd.MaxSpinOff < 20, "OFF SPIN", ((int)pd.MaxSpinOff * 5).ToString());
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
					8, pd.MaxSpinLeg > 0, 9, pd.MaxSpinLeg < 20, "DOOSRA", ((int)pd.MaxSpinLeg * 5).ToString());
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}
			else if (pd.Type == GameObject.PlayerDescription.BowlerType.LegSpin)
			{
				AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
					8, pd.MaxSpinLeg > 0, 9, pd.MaxSpinLeg < 20, "LEG SPIN", ((int)pd.MaxSpinLeg * 5).ToString());
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
					6, pd.MaxSpinOff > 0, 7, pd.MaxSpinOff < 20, "GOOGLY", ((int)pd.MaxSpinOff * 5).ToString());
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}
			else
			{
				AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				6, pd.MaxSwingLeg > 0, 7, pd.MaxSwingLeg < 20, "SWING LEG", ((int)pd.MaxSwingLeg * 5).ToString());
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
					8, pd.MaxSeamLeg > 0, 9, pd.MaxSeamLeg < 20, "SEAM LEG", ((int)pd.MaxSeamLeg * 5).ToString());
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
					14, pd.MaxSwingOff > 0, 15, pd.MaxSwingOff < 20, "SWING OFF", ((int)pd.MaxSwingOff * 5).ToString());
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
					16, pd.MaxSeamOff > 0, 17, pd.MaxSeamOff < 20, "SEAM OFF", ((int)pd.MaxSeamOff * 5).ToString());
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

				AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
					10, pd.ReverseSwing > 0, 11, pd.ReverseSwing < 100, "REVERSE SWING", ((int)pd.ReverseSwing).ToString());
				y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			}
		}

		/// <summary>
		/// Uses the bowling layout's indices: 6 to 9 mean spin for the two spin types and leg swing
		/// or seam for the others. Unlike the batting handler it does not rebuild the menu itself
		/// and relies on the CreateMenu call in ProcessInput.
		/// </summary>
		public void HandleBowlingInput()
		{
			switch (_index)
			{
				case 2: pd.OriginalSkill -= 1; break;
				case 3: pd.OriginalSkill += 1; break;
				case 4: pd.BowlingControl -= 1; break;
				case 5: pd.BowlingControl += 1; break;
				case 6:
					{
						if (pd.Type == GameObject.PlayerDescription.BowlerType.OffSpin || pd.Type == GameObject.PlayerDescription.BowlerType.LegSpin)
							pd.MaxSpinOff -= 1;
						else
							pd.MaxSwingLeg -= 1; break;
					}

				case 7:
					{
						if (pd.Type == GameObject.PlayerDescription.BowlerType.OffSpin || pd.Type == GameObject.PlayerDescription.BowlerType.LegSpin)
							pd.MaxSpinOff += 1;
						else
							pd.MaxSwingLeg += 1;
						break;
					}

				case 8:
					{
						if (pd.Type == GameObject.PlayerDescription.BowlerType.OffSpin || pd.Type == GameObject.PlayerDescription.BowlerType.LegSpin)
							pd.MaxSpinLeg -= 1;
						else
							pd.MaxSeamLeg -= 1; break;
					}

				case 9:
					{
						if (pd.Type == GameObject.PlayerDescription.BowlerType.OffSpin || pd.Type == GameObject.PlayerDescription.BowlerType.LegSpin)
							pd.MaxSpinLeg += 1;
						else
							pd.MaxSeamLeg += 1; break;
					}

				case 14: pd.MaxSwingOff -= 1; break;
				case 15: pd.MaxSwingOff += 1; break;
				case 16: pd.MaxSeamOff -= 1; break;
				case 17: pd.MaxSeamOff += 1; break;
				case 10: pd.ReverseSwing -= 1; break;
				case 11: pd.ReverseSwing += 1; break;
				case 12:
				case 13: pd.BowlingHand = pd.BowlingHand.ToString() == "Right" ? GameObject.PlayerDescription.HandType.Left : GameObject.PlayerDescription.HandType.Right; break;
				// Changing Type also changes which rows the next CreateMenu shows.
				case 18: pd.Type = (GameObject.PlayerDescription.BowlerType)((int)pd.Type - 1); break;
				case 19: pd.Type = (GameObject.PlayerDescription.BowlerType)((int)pd.Type + 1); break;
				case 20: --pd.PreferredBowlingPosition; break;
				case 21: pd.PreferredBowlingPosition += 1; break;
			}

		}

		/// <summary>
		/// Skill and reflexes step between 10 and 100, and the keeper row toggles with one arrow
		/// enabled for each state.
		/// </summary>
		void CreateFieldingStatsMenu(int y)
		{
			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				2, pd.Accuracy > 10, 3, pd.Accuracy < 100, "SKILL", ((int)pd.Accuracy).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				4, pd.Reflexes > 10, 5, pd.Reflexes < 100, "REFLEXES", ((int)pd.Reflexes).ToString());
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, y, Graphics.OpenGL.INNER_WIDTH - 40, y + UICore.BUTTON_HEIGHT,
				6, pd.Keeper, 7, !pd.Keeper, "IS KEEPER",
				pd.Keeper ? "YES" : "NO");
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
		}

		public void HandleFieldingInput()
		{
			switch (_index)
			{
				case 2: pd.Accuracy -= 1; break;
				case 3: pd.Accuracy += 1; break;
				case 4: pd.Reflexes -= 1; break;
				case 5: pd.Reflexes += 1; break;
				case 6:
				case 7: pd.Keeper = !pd.Keeper; break;
			}

		}

		/// <summary>
		/// Rebuilds every option from the current state: DELETE and COPY, the player selector, the
		/// stats page selector, then the rows for the current mode. Arrow enablement and shown
		/// values are computed only here, so it runs after every change.
		/// </summary>
		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<MenuOption>();

			// DELETE is flagged when the description is not deletable, when the team has fewer
			// than 12 players, or when no player in it is a keeper.
			bool hasKeeper = false;
			foreach (string x in players)
			{
				if (GameObject.PlayerDescriptionManager.Instance.List[x].Keeper)
				{
					hasKeeper = true;
					break;
				}
			}

			int startY = 60;
			// Places DELETE and COPY side by side at the right. Each is 200 wide with a gap of 10,
			// so they span from INNER_WIDTH minus 450 to INNER_WIDTH minus 40.
			int startX = Graphics.OpenGL.INNER_WIDTH - 40 - 210 - 200;
			_option.Add(new MenuOption(startX, startY, startX + 200, startY + UICore.BUTTON_HEIGHT, "DELETE", 104,
										!pd.CanDelete || (players.Count < 12) || !hasKeeper));
			startX += 210;
			_option.Add(new MenuOption(startX, startY, startX + 200, startY + UICore.BUTTON_HEIGHT, "COPY", 105));
			startY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			// While editing, the typed name is checked and shown with a trailing bar. An invalid
			// name turns the row dark red and disables moving to another player. 107 is the index
			// ProcessInput uses to start a rename.
			string name = edit ? n : player;
			bool isInvalid = (name != pd.Name && NameExists(name)) || name.Length < 4;
			AddMultioptionButton(40, startY, Graphics.OpenGL.INNER_WIDTH - 40, startY + UICore.BUTTON_HEIGHT,
				100, playerIdx > 0 && !isInvalid, 101, playerIdx < players.Count - 1 && !isInvalid, "PLAYER",
				edit ? n + "|" : player, Theme.DefaultFont, 107, isInvalid ? Colour.DarkRed : null);
			startY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			AddMultioptionButton(40, startY, Graphics.OpenGL.INNER_WIDTH - 40, startY + UICore.BUTTON_HEIGHT,
				102, mode > 0, 103, mode < MODE.Length - 1, "STATS",
				MODE[mode]);
			startY += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			switch (mode)
			{
				case 0: CreateBattingStatsMenu(startY); break;
				case 1: CreateBowlingStatsMenu(startY); break;
				case 2: CreateFieldingStatsMenu(startY); break;
			}
		}

		/// <summary>
		/// Each frame resolves the hovered or keyed option into _index and reacts to a left click
		/// on it.
		/// </summary>
		public override void ProcessInput(float ms)
		{
			if (firstRun)
			{
				// The first pass copies the team's player names and selects the first one, since
				// playerIdx starts at 0, so the team needs at least one player.
				foreach (string x in GameObject.TeamManager.Instance.TeamList[team].Players)
					players.Add(x);

				player = players[playerIdx];
				pd = GameObject.PlayerDescriptionManager.Instance.List[player];
				CreateMenu();
				firstRun = false;
			}

			UpdateOptionIndex();
			UpdateOptionIndexByKey();

			// 9999 is treated as no selection.
			if (_index == 9999)
				_index = -1;

			// While the keyboard is open, clicks are ignored and the keyboard callbacks drive the
			// updates.
			if (edit)
				return;

			if (SDL.LeftButton && _index != -1)
			{
				SDL.Clear(false, 300);

				switch (_index)
				{
					// The player arrows are enabled only inside the list bounds, so playerIdx
					// stays a valid index.
					case 100:
						{
							--playerIdx;
							player = players[playerIdx];
							pd = GameObject.PlayerDescriptionManager.Instance.List[player];
						}
						break;

					case 101:
						{
							++playerIdx;
							player = players[playerIdx];
							pd = GameObject.PlayerDescriptionManager.Instance.List[player];
						}
						break;

					case 102: --mode; break;
					case 103: ++mode; break;
					// Removes the player from the manager and from every team list, then selects
					// the player now at the same index, or the last one if the deleted player was
					// last. Any exception is caught and ignored.
					case 104:
						{
							try
							{
								GameObject.PlayerDescriptionManager.Instance.List.Remove(player);
								GameObject.TeamManager.Instance.TeamList[team].Players.Remove(player);
								GameObject.TeamManager.Instance.TeamList[team].StartingLineup.Remove(player);
								GameObject.TeamManager.Instance.TeamList[team].Squad.Remove(player);
								GameObject.TeamManager.Instance.TeamList[team].UnlockedPlayers.Remove(player);

								players.Remove(player);
								if (playerIdx > players.Count - 1)
									playerIdx = players.Count - 1;

								player = players[playerIdx];
								pd = GameObject.PlayerDescriptionManager.Instance.List[player];
							}
							catch (Exception)
							{
							}
						}
						break;
					case 105:
						{
							try
							{
								// Picks the first free name among Player 1, Player 2 and so on; if
								// Player 1 and Player 2 exist, the copy becomes Player 3. The copy
								// is deletable, is added to the end of every list and becomes
								// selected.
								int i = 1;
								string name = "Player " + i;
								while (NameExists(name))
								{
									i++;
									name = "Player " + i;
								}

								player = name;
								GameObject.PlayerDescription newPD = pd.Copy();
								newPD.CanDelete = true;
								newPD.Name = name;
								pd = newPD;
								players.Add(name);
								playerIdx = players.Count - 1;

								GameObject.PlayerDescriptionManager.Instance.List.Add(name, newPD);
								GameObject.TeamManager.Instance.TeamList[team].Players.Add(player);
								GameObject.TeamManager.Instance.TeamList[team].StartingLineup.Add(player);
								GameObject.TeamManager.Instance.TeamList[team].Squad.Add(player);
								GameObject.TeamManager.Instance.TeamList[team].UnlockedPlayers.Add(player);
							}
							catch (Exception)
							{
							}
						}
						break;
					case 107:
						{
							// Starts from the pending name if one is left over, otherwise from the
							// current player's name.
							edit = true;

							if (n is null)
								n = player;

							_index = -1;

							// The first callback shows each change of the keyboard's Text, the
							// second applies a valid name, and the third only leaves edit mode and
							// keeps n.
							ShowKeyboard(() =>
							{
								n = Text;
								CreateMenu();
							}, () =>
							{
								edit = false;
								// Applies the name only if it is valid as CreateMenu judges it: no
								// other player already has it and it has at least 4 characters. The
								// entry is re-keyed by removing the old name and adding the new
								// one in the manager and in each team list, so the renamed player
								// ends up last in those lists.
								bool isInvalid = (n != pd.Name && NameExists(n)) || n.Length < 4;
								if (!isInvalid)
								{
									GameObject.PlayerDescriptionManager.Instance.List.Remove(player);
									GameObject.PlayerDescriptionManager.Instance.List.Remove(player);
									GameObject.TeamManager.Instance.TeamList[team].Players.Remove(player);
									GameObject.TeamManager.Instance.TeamList[team].StartingLineup.Remove(player);
									GameObject.TeamManager.Instance.TeamList[team].Squad.Remove(player);
									GameObject.TeamManager.Instance.TeamList[team].UnlockedPlayers.Remove(player);

									player = n;
									players[playerIdx] = n;
									pd.Name = player;
									GameObject.PlayerDescriptionManager.Instance.List.Add(player, pd);
									GameObject.TeamManager.Instance.TeamList[team].Players.Add(player);
									GameObject.TeamManager.Instance.TeamList[team].StartingLineup.Add(player);
									GameObject.TeamManager.Instance.TeamList[team].Squad.Add(player);
									GameObject.TeamManager.Instance.TeamList[team].UnlockedPlayers.Add(player);
									n = null;
								}
								CreateMenu();
							}, () =>
							{
								edit = false;
								CreateMenu();
							}, n);
						}
						break;
				}

				// The mode handler runs on every click with the same index, and the navigation
				// indices from 100 to 107 match none of its cases.
				switch (mode)
				{
					case 0: HandleBattingInput(); break;
					case 1: HandleBowlingInput(); break;
					case 2: HandleFieldingInput(); break;
				}

				CreateMenu();
			}

			ProcessESC(false);
		}

		/// <summary>
		/// Saves both managers to their stores and leaves the screen.
		/// </summary>
		public void Next()
		{
			GameObject.PlayerDescriptionManager.Instance.Save(Game.PlayerBDB);
			GameObject.TeamManager.Instance.Save(Game.TeamBDB);
			ForceESC(null);
		}

		/// <summary>
		/// Drops edits by reloading players and then teams from storage. The state is marked busy
		/// and leaves only after the team load finishes.
		/// </summary>
		public void Back()
		{
			Busy = true;
			GameObject.PlayerDescriptionManager.lastWasCareer = true;
			GameObject.PlayerDescriptionManager.Instance.Load(Game.PlayerBDB, () =>
			{
				GameObject.TeamManager.wasCareer = true;
				GameObject.TeamManager.Instance.Load(Game.TeamBDB, () =>
				{
					ForceESC(null);
				}, true);
			});
		}

		/// <summary>
		/// Skips drawing while the state is invalid; otherwise it draws the background, the header
		/// wired to Back and Next, the options and the cursor.
		/// </summary>
		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}

			GameObject.BackgroundManager.Instance.Draw(this, true);
			UIHeaderManager.Instance.ShowHeader("CUSTOMIZE STATS", true, "BACK", true, () => { Back(); }, "SAVE", true, () => { Next(); }, GameState.AnimatingOut);
			RenderBase(ms);
			RenderBack(ms);
			ShowBackButton();
			RenderCursor();

			ProcessTutorials(-1);
		}
	}
}
