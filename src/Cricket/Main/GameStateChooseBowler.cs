/*
 * Picks the bowler for the next over in one of two ways: ChooseAI scores every eligible player of
 * the bowling side, or CreateMenu builds a clickable list for a human. ChooseAI runs through
 * DoSelect when the CPU, a managed auto lineup, a quick simulation or a sub-simulation is in
 * charge. Both paths share the same eligibility rules: CanPick applies the side's chosen bowlers
 * and the skill bar minBar set by DetermineBar, and CanSelect forbids back-to-back overs, enforces
 * the per-bowler cap and runs RecurseSelect to prove the remaining overs can still be shared out.
 * Process drives the state each frame, handing over to batsman selection or straight to
 * GameStateChooseDelivery where needed. Both paths write the choice into Parent.Bowler and the
 * inning statistics (Bowler1, LastBowler, prevBowler, BowlingOrder), may show a GameStateNewSpell
 * modal, and end by pushing GameStateChooseDelivery. Earlier bowlers are read from the over log as
 * the text before " to " in a ball's Intro.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Resources.Fonts;
using Resources.Sprites;
using Utility.Graphics;
using Utility.Input;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources.Maths;
using Cricket.Utility.Maths;

namespace Cricket.Main
{
	/// <summary>
	/// A GameState kept on Parent.State; _index, _option, firstRun, IsDone and Parent are inherited
	/// and shared with inherited helpers such as UpdateOptionIndex and RenderCursor.
	/// </summary>
	[Serializable]
	public class GameStateChooseBowler : GameState
	{
		protected MenuOption option2;
		protected MenuOption option3;
		protected MenuOption option4;
		protected MenuOption option5;
		protected MenuOption option6;

		protected MenuList list;
		protected MenuList list2;
		/// <summary>
		/// Time the choice was made; Process waits 2000 ms from it before moving on unless a key, a
		/// click or a quick simulation cuts the wait short.
		/// </summary>
		private DateTime start = DateTime.Now;

		/// <summary>
		/// Guards the one-time inning-break check in Process, which returns right after it so the
		/// rest of the frame logic starts on the next call.
		/// </summary>
		private bool firstRun2 = true;

		/// <summary>
		/// Name of the row the user last clicked; a second click on the same name confirms it via
		/// Next, and the header's OK button is enabled only once it is set.
		/// </summary>
		private string player;

		private DateTime hoverStart = DateTime.Now;

		private bool batsmanSelected = false;
		private bool bowlerSelected = false;

		private bool waitingForBatsman = false;
		private bool waitingForBowler = false;
		private bool sameScreen = false;

		private int lastIdx = -1;

		private DateTime lastCheck = DateTime.Now;

		/// <summary>
		/// Starts with no row highlighted and forces both first-run passes in Process; Play is
		/// switched off in the options singleton and mouse state is reset before the list takes
		/// input.
		/// </summary>
		public GameStateChooseBowler()
		{
			_index = -1;
			OptionsManager.Instance.Play = false;
			firstRun = true;
			firstRun2 = true;
			if (GameInstance.VERBOSE)
				GameInstance.NOPLn ("\nHERE\n");
			SDL.ResetMouse();


		}

		/// <summary>
		/// Depth-first search for any order in which the remaining overs can be bowled. Each step
		/// gives one more over to a player who is not lastIdx (no back-to-back overs), passes
		/// CanPick, has OriginalSkill above 0 and stays under maxOvers, counting his recorded overs
		/// plus those already planned in used. count and finalCount move together; once finalCount
		/// reaches oversLeft, valid is set through the ref. Example: oversLeft 3, cap 2, candidate
		/// A planned with no recorded overs: B then A fills it.
		/// </summary>
		private void RecurseSelect(int oversLeft, int maxOvers, int count, int lastIdx, int[] used, int finalCount, ref bool valid)
		{
			// A solution found deeper in the search ends every remaining branch at once.
			if (valid)
				return;

			if (count < oversLeft)
			{
				// Only the first Parent.Expected squad slots are tried, the same range CanSelect
				// maps names into.
				for (int i = 0; i < Parent.Expected; i++)
				{
					string currentPlayer = TeamManager.Instance.TeamList [Parent.BowlingTeam].Players [i];
					// A player with no statistics entry counts as having bowled no overs.
					int Overs = (Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey(currentPlayer) ? Parent.InningStatistics [Parent.InningNumber].Bowler [currentPlayer].Over.Count : 0);

					if (!valid && i != lastIdx && CanPick(i) && PlayerDescriptionManager.Instance.List[currentPlayer].OriginalSkill > 0 && Overs + used[i] < maxOvers)
					{
						// Plan one over, recurse with this player as the last bowler, then undo so
						// the next sibling starts from the same plan.
						used [i]++;
						count++;

						finalCount += 1;

						RecurseSelect (oversLeft, maxOvers, count, i, used, finalCount, ref valid);

						used [i]--;
						count--;
						finalCount--;
					}
				}
			}

			// Reached after the loop and also directly when count already meets oversLeft, e.g.
			// when the candidate's own over is the last one left, so that case is valid at once.
			if (finalCount >= oversLeft)
			{
				valid = true;
				return;
			}
		}

		/// <summary>
		/// A player qualifies when the side has no explicit Bowlers list, or he is on it, and his
		/// OriginalSkill is at least minBar. DetermineBar lowers minBar, so results can change
		/// after it runs. Overs already bowled play no part here.
		/// </summary>
		public bool CanPick(int _index)
		{
			Team team = TeamManager.Instance.TeamList [Parent.BowlingTeam];

			if (team.Bowlers != null && team.Bowlers.Count > 0 && !team.Bowlers.Contains (team.Players [_index]))
				return false;

			string name = team.Players [_index];
			return PlayerDescriptionManager.Instance.List [name].OriginalSkill >= minBar;
		}

		/// <summary>
		/// Adds the match rules to CanPick outside Test: the player is not the bowler of the last
		/// over, has OriginalSkill of at least 1, is below the per-bowler cap, and RecurseSelect
		/// finds a way to bowl all remaining overs if he takes the next one. Test matches return
		/// right after CanPick. As a side effect prevBowler of the current innings is overwritten
		/// from the over log.
		/// </summary>
		private bool CanSelect(int _index)
		{
			if (!CanPick (_index))
				return false;

			if (Parent.Mode == GameInstance.GameMode.Test) {return true;} //No limit on Tests!

			int lastBowl = -1;
			string previous = "";
			// The last completed over's bowler is the text before " to " in the first ball with a
			// non-empty Intro; an Intro without " to " ends the scan and leaves previous empty, so
			// no one is barred.
			if (Parent.InningStatistics [Parent.InningNumber].Over.Count > 0)
			{
				int length = Parent.InningStatistics [Parent.InningNumber].Over.Count - 1;

				for (int i = 0; i < Parent.InningStatistics [Parent.InningNumber].Over [length].Ball.Count; i++)
				{
					if (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.Length > 0)
					{
						//Check for Player
						if (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.IndexOf (" to ") == -1)
							break;

						previous = Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.Remove (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.IndexOf (" to "));
						Parent.InningStatistics [Parent.InningNumber].prevBowler = previous;
						break;
					}
				}
			}

			// Map the name to a squad slot; lastBowl stays -1 when previous is empty or not among
			// the first Expected players.
			for (int i = 0; i < Parent.Expected; i++)
			{
				if (TeamManager.Instance.TeamList [Parent.BowlingTeam].Players [i].CompareTo (previous) == 0)
				{
					lastBowl = i;
					break;
				}
			}

			if (lastBowl == _index) //no-one can hit back for two
				return false;

			if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[_index]].OriginalSkill < 1)
			{
				return false;
			}

			// From here lastBowl marks the candidate, so the search cannot give him the following
			// over as well.
			lastBowl = _index;

			// Overs still to bowl in the innings, including the one being chosen now.
			int sumOvers = Parent.MaximumOvers - Parent.InningStatistics [Parent.InningNumber].Over.Count;

			// Per-bowler cap: a fifth of the innings (a quarter on Beach), using integer division,
			// e.g. 50 overs gives 10 and a 20-over Beach game gives 5.
			int allocatableOvers = (Parent.MaximumOvers / ((Parent.Mode == GameInstance.GameMode.Beach) ? 4 : 5));

			// Australia ODI uses a quarter rounded down with a minimum of 1, e.g. 50 overs gives
			// 12.
			if (!String.IsNullOrEmpty (Parent.DomesticLeague) && Parent.DomesticLeague == "Australia ODI")
				allocatableOvers = (int)Math.Max (1, Math.Floor (Parent.MaximumOvers / 4f));
			
			if (Parent.Mode == GameInstance.GameMode.Test)
			{
				allocatableOvers = 9999;
			}

			// Planned overs per squad slot, indexed like Players, with the candidate's next over
			// already counted; twelve slots are allocated.
			int[] used = new int[12];
			for (int i = 0; i < 12; i++) {
				used [i] = 0;
			}
			used [_index] += 1;
			bool valid = false;

			// A bowler already at the cap is rejected before the search starts.
			if (Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (TeamManager.Instance.TeamList [Parent.BowlingTeam].Players [_index]) && Parent.InningStatistics [Parent.InningNumber].Bowler [TeamManager.Instance.TeamList [Parent.BowlingTeam].Players [_index]].Over.Count >= allocatableOvers)
			{
				return false;
			}

			// count and finalCount both start at 1 for the candidate's own over.
			RecurseSelect (sumOvers, allocatableOvers, 1, lastBowl, used, 1, ref valid);

			return valid;
		}

		/// <summary>
		/// Rebuilds _option from scratch with one MenuListValueColumns row per player whose Skill
		/// exceeds 0.2, in squad order. Each row shows bowling type, Stamina/10 and
		/// OriginalSkill/100, and three column headings are then inserted at the front. Because the
		/// headings take indices 0 to 2, player row n sits at _option[n + 3], which Process relies
		/// on. At least one player row is needed, as the headings read their x positions from the
		/// first row.
		/// </summary>
		public void CreateMenu()
		{
			_option = new List<MenuOption>();

			int j = 0;
			int k = 0;

			const int max = 10;

			float heightPad = ((OpenGL.INNER_HEIGHT - 60 - 55) / (float)max) - 10;

			List<string> orderedList = new List<string> ();

			// The filter uses Skill, while the BOWLING column and every eligibility check use
			// OriginalSkill.
			foreach (string playerName in TeamManager.Instance.TeamList[Parent.BowlingTeam].Players)
			{
				PlayerDescription pd = PlayerDescriptionManager.Instance.List [playerName];

				if (pd.Skill > 0.2)
				{
					orderedList.Add (playerName);
				}
			}
			foreach (string name in orderedList)
			{

				// Shown as a fraction, e.g. OriginalSkill 75 appears as 0.75; stamina is likewise
				// divided by 10.
				float bowl = (PlayerDescriptionManager.Instance.List[name].OriginalSkill/100);

				PlayerDescription pd = PlayerDescriptionManager.Instance.List[name];

				float stamina = PlayerDescriptionManager.Instance.List[name].Stamina / 10;

				// Type code is the bowling hand (L or R) plus the pace band; off spin gives LO or
				// RO, and leg spin gives CHN for left-handers or LS otherwise; any other type
				// leaves the column empty.
				string type = "";
				switch (pd.Type)
				{
				case PlayerDescription.BowlerType.Fast:
					type = (pd.BowlingHand == PlayerDescription.HandType.Left ? "L" : "R") + "F";
					break;
				case PlayerDescription.BowlerType.FastMedium:
					type = (pd.BowlingHand == PlayerDescription.HandType.Left ? "L" : "R") + "FM";
					break;
				case PlayerDescription.BowlerType.Medium:
					type = (pd.BowlingHand == PlayerDescription.HandType.Left ? "L" : "R") + "M";
					break;
				case PlayerDescription.BowlerType.MediumFast:
					type = (pd.BowlingHand == PlayerDescription.HandType.Left ? "L" : "R") + "MF";
					break;
				case PlayerDescription.BowlerType.OffSpin:
					type = (pd.BowlingHand == PlayerDescription.HandType.Left ? "LO" : "RO");
					break;
				case PlayerDescription.BowlerType.LegSpin:
					type = (pd.BowlingHand == PlayerDescription.HandType.Left ? "CHN" : "LS");
					break;
				}
				// Rows stack downward from y 90, one button height plus 5 apart, spanning x 60 to
				// INNER_WIDTH - 60 with three 100-wide value columns.
				MenuListValueColumns option = new MenuListValueColumns (60, 90 + (j * (UICore.BUTTON_HEIGHT + 5)), OpenGL.INNER_WIDTH - 60, 90 + (j * (UICore.BUTTON_HEIGHT + 5)) + UICore.BUTTON_HEIGHT, name, j, new string[] { "TYPE",  "STAMINA", "BOWLING" }, new object[] { type, stamina, bowl }, new float[] { 100, 100, 100});

				_option.Add(option);
				// Keeps the user's pending choice highlighted across the rebuild that follows each
				// click.
				if (name == player) {
					option.Selected = true;
				}

				// A row is greyed out when the player is the wicket-keeper, bowled the last over,
				// has reached one fifth of the maximum overs, or CanSelect turns him down (not
				// among the side's chosen bowlers, or no legal spread of the overs left after him).
				if (name.CompareTo(Parent.WicketKeeper.Name) == 0 || name.CompareTo(Parent.InningStatistics[Parent.InningNumber].LastBowler) == 0 || (Parent.InningStatistics[Parent.InningNumber].Bowler.ContainsKey(name) && Parent.InningStatistics[Parent.InningNumber].Bowler[name].Over.Count >= (Parent.MaximumOvers/5)) || !CanSelect(TeamManager.Instance.TeamList[Parent.BowlingTeam].Players.IndexOf(name)))
				{
					option.Disabled = true;
				}

				j++;
				k++;
			}

			// Each Insert pushes the first player row up one index, so reading _option[1] and then
			// _option[2] still reaches that same row, asked for columns 1 and 2.
			int width = 100;
			int start = ((MenuListValueColumns)_option [0]).ColumnStart;
			// Headings get index -1 and a fixed colour and sit in the band from y 60 to 85 above
			// the first row.
			_option.Insert (0, new MenuOption (start, 60, start + width, 85, "TYPE", -1, true) { overrideColor = Color.DarkSlateGray });

			start = ((MenuListValueColumns)_option [1]).GetColumnStart (1);
			_option.Insert (1, new MenuOption (start, 60, start + width, 85, "STAMINA", -1, true) { overrideColor = Color.DarkSlateGray });

			start = ((MenuListValueColumns)_option [2]).GetColumnStart(2);
			_option.Insert (2, new MenuOption (start, 60, start + width, 85, "BOWLING", -1, true) { overrideColor = Color.DarkSlateGray });

		}

		/// <summary>
		/// Drops from BowlingOrder every name whose statistics entry exists but records zero overs;
		/// names with no entry stay. Names are gathered first and removed afterwards so the list is
		/// not changed while it is being enumerated.
		/// </summary>
		public void Cleanup()
		{
			List<string> remove = new List<string> ();
			foreach (string player in Parent.InningStatistics [Parent.InningNumber].BowlingOrder)
				if (Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (player) && Parent.InningStatistics [Parent.InningNumber].Bowler [player].Over.Count == 0)
					remove.Add (player);

			for (int i = 0; i < remove.Count; i++)
			{
				Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Remove (remove [i]);
			}
		}

		/// <summary>
		/// Skill bar used by CanPick and by ChooseAI's rating filter; it starts at 60 and in this
		/// class is changed only by DetermineBar, which lowers it to no less than 20.
		/// </summary>
		public float minBar = 60;

		/// <summary>
		/// Row highlighted before the last arrow-key move.
		/// </summary>
		public int prevIndex = -1;

		public bool stateSend = true;

		/// <summary>
		/// Bowler of the last completed over and of the over before it, parsed from Intro text;
		/// DoSelect compares the new pick with both to decide whether a new-spell screen is shown.
		/// </summary>
		private string previous = "";
		private string previous2 = "";

		/// <summary>
		/// True until ProcessVisual's first swipe-in after a fade-out; later frames only redraw the
		/// swiped image.
		/// </summary>
		public bool firstFade = true;

		/// <summary>
		/// Chooses the next bowler automatically and commits it. It first derives per-bowler quotas
		/// (bowlerCounts), spell limits and run pressure. It then loops, and each pass rates every
		/// eligible player and keeps the best one through the stamina gate, lets a bowler part way
		/// through a spell carry on, and falls back to the top-rated player when nothing passed.
		/// Once a slot is chosen, the top of the loop may swap it and then writes every bowler
		/// field. Each extra pass raises forced, which relaxes the stamina gates.
		/// </summary>
		public void ChooseAI()
		{
			// minBar is lowered first so the skill filters below see the final bar.
			DetermineBar ();

			int overs = Parent.InningStatistics [Parent.InningNumber].Over.Count;

			// _index doubles as the loop's exit signal: the while(true) below only returns once a
			// pass has set it above -1.
			_index = -1;
			float highestPriority = float.MinValue;

			if(OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE)
				GameInstance.NOPLn("BOWLING TEAM: " + Parent.BowlingTeam);
			Team team = TeamManager.Instance.TeamList [Parent.BowlingTeam];

			if(OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE)
				GameInstance.NOPLn ("LAST BOWLER: " + Parent.InningStatistics [Parent.InningNumber].LastBowler);

			List<string> last3 = new List<string> ();

			// previous becomes the last over's bowler (first ball with an Intro) and previous2 the
			// bowler named on the first ball of the over before; each keeps its earlier value when
			// the log has no such text.
			if (Parent.InningStatistics [Parent.InningNumber].Over.Count > 0)
			{
				int length = Parent.InningStatistics [Parent.InningNumber].Over.Count - 1;

				for (int i = 0; i < Parent.InningStatistics [Parent.InningNumber].Over [length].Ball.Count; i++)
				{
					if (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.Length > 0)
					{
						//Check for Player
						if (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.IndexOf (" to ") == -1)
							break;
			
						previous = Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.Remove (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.IndexOf (" to "));
						Parent.InningStatistics [Parent.InningNumber].prevBowler = previous;
						break;
					}
				}

			}

			if (Parent.InningStatistics [Parent.InningNumber].Over.Count > 1)
			{
				int length = Parent.InningStatistics [Parent.InningNumber].Over.Count - 2;

				if (!String.IsNullOrEmpty (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro) && Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro.IndexOf (" to ") != -1)
					previous2 = Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro.Remove (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro.IndexOf (" to "));
			}

			for (int i = last3.Count - 1; i >= 0; i--) {

				if (last3 [i] == previous)
					last3.RemoveAt (i);
			}

			List<int> bowlerCounts = new List<int> ();

			for (int i = 0; i < 5; i++)
				bowlerCounts.Add (0);

			float fastScale = 0;
			float spinScale = 0;

			float fastConcede = 1;
			float spinConcede = 1;

			int spinCount = 0;
			int fastCount = 0;

			// Average runs per over, over bowlers in BowlingOrder who have bowled, kept separately
			// for spinners (type name containing "spin") and for everyone else.
			for (int i = 0; i < Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Count; i++)
			{
				if (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.InningStatistics [Parent.InningNumber].BowlingOrder [i]].Over.Count > 0)
				{
					PlayerDescription.BowlerType type = PlayerDescriptionManager.Instance.List [Parent.InningStatistics [Parent.InningNumber].BowlingOrder [i]].Type;
					if (type.ToString ().ToLower ().IndexOf ("spin") != -1)
					{
						spinScale += (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.InningStatistics [Parent.InningNumber].BowlingOrder [i]].Runs / Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.InningStatistics [Parent.InningNumber].BowlingOrder [i]].Over.Count);
						spinCount++;
					}
					else
					{
						fastScale += (Parent.InningStatistics[Parent.InningNumber].Bowler[Parent.InningStatistics[Parent.InningNumber].BowlingOrder[i]].Runs / Parent.InningStatistics [Parent.InningNumber].Bowler[Parent.InningStatistics[Parent.InningNumber].BowlingOrder[i]].Over.Count);
						fastCount++;
					}
				}
			}

			if (spinCount > 0)
				spinScale /= (float)spinCount;

			if (fastCount > 0)
				fastScale /= (float)fastCount;

			if (spinScale > fastScale)
			{
				fastConcede -= (spinScale - fastScale)/10;
				spinConcede += (spinScale - fastScale)/20;
			}
			else if (fastScale > spinScale)
			{
				spinConcede -= (fastScale - spinScale)/10;
				fastConcede += (fastScale - spinScale)/20;
			}

			if (fastConcede > 1)
				GameInstance.NOP ("here");

			int overRemains = Parent.MaximumOvers;

			// Spread MaximumOvers over five slots one over at a time: 50 overs gives five 10s, and
			// 22 overs gives 5, 5, 4, 4, 4 because the last pass stops after two slots.
			for (int i = 0; i < overRemains; )
			{
				int j;
				for (j = 0; j < 5; j++)
				{
					if (i + j >= Parent.MaximumOvers)
						break;
					bowlerCounts [j]++;
				}
				i += j;
			}

			// Beach sets every slot to a quarter of the overs and Australia ODI to a quarter
			// rounded down with a minimum of 1, matching the caps in CanSelect.
			if (Parent.Mode == GameInstance.GameMode.Beach)
			{
				for (int i = 0; i < bowlerCounts.Count; i++)
					bowlerCounts[i] = (Parent.MaximumOvers / 4);
			}

			if (!String.IsNullOrEmpty (Parent.DomesticLeague) && Parent.DomesticLeague == "Australia ODI")
			{
				for (int i = 0; i < bowlerCounts.Count; i++)
					bowlerCounts [i] = (int)Math.Max (1, Math.Floor (Parent.MaximumOvers / 4f));
			}

			List<int> ignore = new List<int> ();
			bool cont = true;

			// Every player without a statistics entry gets an empty one here, so later ContainsKey
			// checks pass for every squad member. Each bowler already holding at least the head
			// quota consumes it: he is ignored, the head is removed and the scan restarts.
			// bowlerCounts[0] thus ends as the cap for the rest; with 22 overs, two bowlers on 5
			// use up both 5s and the next cap is 4.
			while (cont)
			{
				cont = false;
				for (int bowler = 0; bowler < team.Players.Count; bowler++)
				{
					if (!ignore.Contains (bowler))
					{
						if (!Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (team.Players [bowler]))
							Parent.InningStatistics [Parent.InningNumber].Bowler.Add (team.Players [bowler], new BowlerStatistics ());

						if (bowlerCounts.Count > 0 && Parent.InningStatistics [Parent.InningNumber].Bowler [team.Players [bowler]].Over.Count >= bowlerCounts [0])
						{
							cont = true;
							ignore.Add (bowler);
							bowlerCounts.RemoveAt (0);
							break;
						}
					}
				}
			}

			int tempIndex = -10000;
			float tempCheck = -10000;

			int forced = 0;

			float maxEcon = 0;
			float maxCount = 0;

			int maxOvers = 999;

			int restrictPeriod = 0;

			// restrictPeriod is the spell length used when a bowler part way through a spell is
			// kept on; maxOvers is the longest spell the Test gate accepts. Test uses 7 and 15
			// plus Next() % 5. One-Day uses 5 and 6 in the first 11 overs, then 3 and 2 plus
			// Next() % 4. T20 uses 1 and 2 plus Next() % 3. Other modes keep 0 and 999.
			if (Parent.Mode == GameInstance.GameMode.Test)
			{
				MersenneTwister r = Cricket.Resources.Maths.Random.Rand;
				restrictPeriod = 7;
				maxOvers = 15 + r.Next() % 5;
			}
			else if (Parent.Mode == GameInstance.GameMode.OneDay)
			{
				MersenneTwister r = Cricket.Resources.Maths.Random.Rand;
				restrictPeriod = (Parent.InningStatistics[Parent.InningNumber].Over.Count < 11) ? 5 : 3;
				maxOvers = (Parent.InningStatistics[Parent.InningNumber].Over.Count < 11 ? 6 : 2 + r.Next() % 4);
			}
			else if (Parent.Mode == GameInstance.GameMode.T20)
			{
				MersenneTwister r = Cricket.Resources.Maths.Random.Rand;
				restrictPeriod = 1;
				maxOvers = 2 + r.Next() % 3;
			}

			for (int player = 0; player < team.Players.Count; player++)
			{
				if (Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (team.Players [player]) && Parent.InningStatistics [Parent.InningNumber].Bowler [team.Players [player]].Over.Count >= restrictPeriod)
				{
					maxEcon += Parent.InningStatistics [Parent.InningNumber].Bowler [team.Players [player]].Economy;
					maxCount++;
				}
			}

			if (maxCount > 0)
				maxEcon /= maxCount;

			int totalRuns = Parent.InningStatistics [Parent.InningNumber].Runs;
			int totalWickets = Parent.InningStatistics [Parent.InningNumber].Wickets;
			// Runs per wicket with wickets floored at 1, e.g. 120 for 2 gives 60; above 50 sets
			// runPressure, which the non-Test gate accepts in place of its squad-slot test.
			int bpw = totalRuns / (Math.Max(totalWickets, 1));

			bool runPressure = (bpw > 50);

			// Same per-bowler cap as CanSelect, applied as its own filter because CanSelect is
			// waived in a Super Over.
			int catchAllocatableOvers = (Parent.MaximumOvers / ((Parent.Mode == GameInstance.GameMode.Beach) ? 4 : 5));
			if (!String.IsNullOrEmpty (Parent.DomesticLeague) && Parent.DomesticLeague == "Australia ODI")
				catchAllocatableOvers = (int)Math.Max (1, Math.Floor (Parent.MaximumOvers / 4f));
			
			if (Parent.Mode == GameInstance.GameMode.Test)
				catchAllocatableOvers = 9999;

			Parent.SkipRender();
			// Runs until a pass leaves _index above -1; the commit block at the top then returns.
			while (true)
			{
				if (_index > -1)
				{
					// priorityUnset is true when the pick differs from the stored prevBowler;
					// lastReal also needs prevBowler to be set and the pick to differ from the
					// current Parent.Bowler.
					bool priorityUnset = (Parent.InningStatistics [Parent.InningNumber].prevBowler == null || Parent.InningStatistics [Parent.InningNumber].prevBowler.CompareTo (team.Players [_index]) != 0);

					bool lastReal = (Parent.InningStatistics [Parent.InningNumber].prevBowler != null && Parent.InningStatistics [Parent.InningNumber].prevBowler.CompareTo (team.Players [_index]) != 0 && team.Players[_index].CompareTo(Parent.Bowler.Name) != 0);

					// Test and One-Day only; restrictOvers is 8 in Test and 4 in One-Day. If fewer
					// overs have passed since prevBowler last bowled than restrictOvers times his
					// Stamina/10 (One-Day, Stamina 10: 4), the first slot named previous that is
					// not the current bowler and is under the head quota, or any slot in a Super
					// Over, replaces the pick if CanSelect accepts it; otherwise the scan stops
					// and the pick stands.
					if (Parent.Mode == GameInstance.GameMode.Test || Parent.Mode == GameInstance.GameMode.OneDay)
					{
						float restrictOvers = 8;

						if (Parent.Mode == GameInstance.GameMode.T20 || Parent.Mode == GameInstance.GameMode.OneDay)
							restrictOvers = 4f;

						if (lastReal)
						{
							if (Parent.InningStatistics [Parent.InningNumber].Over.Count - Parent.InningStatistics [Parent.InningNumber].LastBowled (Parent.InningStatistics [Parent.InningNumber].prevBowler) < restrictOvers * ((PlayerDescriptionManager.Instance.List.ContainsKey (Parent.InningStatistics [Parent.InningNumber].prevBowler)) ? (PlayerDescriptionManager.Instance.List [Parent.InningStatistics [Parent.InningNumber].prevBowler].Stamina) / 10 : 1))
							{
								for (int i = 0; i < Parent.Expected; i++)
								{
									if (team.Players [i].CompareTo (Parent.Bowler.Name) != 0 && team.Players [i].CompareTo (previous) == 0 && Parent.InningStatistics [Parent.InningNumber].Bowler [team.Players [i]].Over.Count < bowlerCounts [0] || Parent.IsSuperOver)
									{
										if (!CanSelect(i))
											break;

										if (GameInstance.VERBOSE)
											GameInstance.NOPLn ("NOT DONE YET: " + team.Players [i] + " = " + (Parent.InningStatistics [Parent.InningNumber].Over.Count - Parent.InningStatistics [Parent.InningNumber].LastBowled (Parent.InningStatistics [Parent.InningNumber].prevBowler)).ToString());
										lastReal = false;


										_index = i;
										break;
									}
								}
							}
						}
					}

					// A pick new to BowlingOrder can be replaced by the unlisted player with the
					// lowest PreferredBowlingPosition above 0 that is at most the list length plus
					// one, e.g. positions 1 to 3 with two names listed, if CanSelect accepts him.
					// Such a replacement counts as a change of bowler.
					if (!Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Contains (team.Players [_index]))
					{
						int lowestValuePriority = int.MaxValue;
						for (int i = 0; i < Parent.Expected; i++)
						{
							if (!Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Contains (team.Players [i]) && PlayerDescriptionManager.Instance.List [team.Players [i]].PreferredBowlingPosition > 0 && PlayerDescriptionManager.Instance.List [team.Players [i]].PreferredBowlingPosition < lowestValuePriority && PlayerDescriptionManager.Instance.List [team.Players [i]].PreferredBowlingPosition - 1 < Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Count + 1 && CanSelect(i))
							{
								lowestValuePriority = PlayerDescriptionManager.Instance.List [team.Players [i]].PreferredBowlingPosition;
								_index = i;
								priorityUnset = true;
								lastReal = true;
							}
						}
					}

					// Commit: the outgoing Bowler1 becomes prevBowler, and the pick is written to
					// Parent.Bowler, Bowler1 and LastBowler.
					Parent.InningStatistics [Parent.InningNumber].prevBowler = Parent.InningStatistics [Parent.InningNumber].Bowler1;
					Parent.Bowler.Name = team.Players [_index];
					Parent.InningStatistics [Parent.InningNumber].Bowler1 = team.Players [_index];
					Parent.InningStatistics [Parent.InningNumber].LastBowler = team.Players [_index];
					Parent.Bowler.Name = team.Players [_index];

					// pos is read before SetLastBowled runs below, so it holds the value recorded
					// before this pick.
					int pos = Parent.InningStatistics[Parent.InningNumber].LastBowled(Parent.Bowler.Name);

					if (TeamManager.Instance.TeamList [Parent.BowlingTeam].Players.Contains (Parent.Bowler.Name) && !Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Contains (Parent.Bowler.Name))
						Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Add (Parent.Bowler.Name);

					// With more than 11 in the squad and the pick from the twelfth slot onward,
					// the player with the lowest Timing other than the pick is removed from the
					// squad.
					if(team.Players.Count > 11 && _index > 10)
					{
						int lowestValue = int.MaxValue;
						int index = -1;
						for(int i = 0; i < team.Players.Count; i++)
						{
							if(i != _index && PlayerDescriptionManager.Instance.List[team.Players[i]].Timing < lowestValue)
							{
								lowestValue = (int)PlayerDescriptionManager.Instance.List[team.Players[i]].Timing;
								index = i;
							}
						}

						GameInstance.NOPLn("REMOVED: " + team.Players[index]);
						team.Players.Remove(team.Players[index]);
					}

					Parent.InningStatistics [Parent.InningNumber].OverEnd = false;

					// On a change of bowler, each batter's ShotBalls entries against this bowler
					// get min(12, overs bowled - pos) * 2 added, e.g. 20 overs and pos 14 add 12.
					// Keys are copied to a list first so the dictionary is written only after its
					// key collection has been enumerated.
					if (priorityUnset)
					{
						if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.InningStatistics[Parent.InningNumber].Batter1) && Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.InningStatistics[Parent.InningNumber].Batter1].ShotBalls.ContainsKey(Parent.Bowler.Name))
						{
							List<string> keys = new List<string>();
							foreach(string key in Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.InningStatistics[Parent.InningNumber].Batter1].ShotBalls[Parent.Bowler.Name].Keys)
							{
								keys.Add(key);
							}

							foreach (string key in keys)
							{
								Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.InningStatistics[Parent.InningNumber].Batter1].ShotBalls[Parent.Bowler.Name][key] += Math.Min(12, Parent.InningStatistics[Parent.InningNumber].Over.Count - pos) * 2;
							}
						}

						if (Parent.InningStatistics[Parent.InningNumber].Batsman.ContainsKey(Parent.InningStatistics[Parent.InningNumber].Batter2) && Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.InningStatistics[Parent.InningNumber].Batter2].ShotBalls.ContainsKey(Parent.Bowler.Name))
						{
							List<string> keys = new List<string>();
							foreach(string key in Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.InningStatistics[Parent.InningNumber].Batter2].ShotBalls[Parent.Bowler.Name].Keys)
							{
								keys.Add(key);
							}

							foreach (string key in keys)
							{
								Parent.InningStatistics[Parent.InningNumber].Batsman[Parent.InningStatistics[Parent.InningNumber].Batter2].ShotBalls[Parent.Bowler.Name][key] += Math.Min(12, Parent.InningStatistics[Parent.InningNumber].Over.Count - pos) * 2;
							}
						}
					}

					if (lastReal)
					{
						Parent.InningStatistics[Parent.InningNumber].SetLastBowled(Parent.Bowler.Name);
					}

					// Refresh previous and previous2 from the over log so DoSelect compares
					// against the latest values.
					if (Parent.InningStatistics [Parent.InningNumber].Over.Count > 0)
					{
						int length = Parent.InningStatistics [Parent.InningNumber].Over.Count - 1;

						for (int i = 0; i < Parent.InningStatistics [Parent.InningNumber].Over [length].Ball.Count; i++)
						{
							if (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.Length > 0)
							{
								//Check for Player
								if (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro.IndexOf (" to ") == -1)
									break;

								previous = Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.Remove (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.IndexOf (" to "));
								Parent.InningStatistics [Parent.InningNumber].prevBowler = previous;
								break;
							}
						}
						length = Parent.InningStatistics [Parent.InningNumber].Over.Count - 2;
						if (length > -1)
						{
							for (int i = 0; i < Parent.InningStatistics [Parent.InningNumber].Over [length].Ball.Count; i++)
							{
								if (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.Length > 0)
								{
									//Check for Player
									if (String.IsNullOrEmpty (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro) || Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro.IndexOf (" to ") == -1)
										break;

									previous2 = Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.Remove (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.IndexOf (" to "));
									break;
								}
							}
						}
					}

					// The field is set for the committed bowler before returning.
					GameStateChooseDelivery.AutoSetField(Parent);
					return;
				}

				// Rating pass. Players are skipped if below minBar, if they bowled the last over,
				// if CanSelect rejects them (those two checks waived in a Super Over), if at the
				// per-bowler cap, if they have no statistics, or, outside Test and Super Overs, if
				// at the head quota.
				for (int bowler = 0; bowler < team.Players.Count; bowler++)
				{
					PlayerDescription pl = PlayerDescriptionManager.Instance.List [team.Players [bowler]];

					if (pl.OriginalSkill < minBar)
					{
						continue;
					}

					if (team.Players[bowler].CompareTo(previous) == 0 && !Parent.IsSuperOver) //no-one can hit back for two
					{
						continue;
					}

					if (!CanSelect(bowler) && !Parent.IsSuperOver)
					{
						continue;
					}

					if (Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (team.Players [bowler]) && Parent.InningStatistics [Parent.InningNumber].Bowler [team.Players [bowler]].Over.Count >= catchAllocatableOvers)
					{
						continue;
					}

					if (Parent.Mode != GameInstance.GameMode.Test && !Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (team.Players [bowler]))
					{
						continue;
					}

					if (!Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (team.Players [bowler]))
					{
						continue;
					}

					if (Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (team.Players [bowler]) && Parent.InningStatistics [Parent.InningNumber].Bowler [team.Players [bowler]].Over.Count >= bowlerCounts [0] && Parent.Mode != GameInstance.GameMode.Test && !Parent.IsSuperOver)
					{
						continue;
					}

					// Recalculate runs before the stats are read below.
					Parent.InningStatistics [Parent.InningNumber].Bowler [team.Players [bowler]].Recalculate ();

					PlayerDescription bowlerDescription = PlayerDescriptionManager.Instance.List [team.Players [bowler]];

					BowlerStatistics stats = Parent.InningStatistics [Parent.InningNumber].Bowler [team.Players [bowler]];
					// bowlingPriority sums the bowler's maximum seam, swing and spin values, each
					// scaled by 1/20 or 1/10.
					float bowlingPriority = 0;

					if (Parent.Mode == GameInstance.GameMode.OneDay)
						bowlingPriority = (bowlerDescription.MaxSeamOff / 20f) + (bowlerDescription.MaxSeamLeg / 20f) + (bowlerDescription.MaxSwingOff / 20f) + (bowlerDescription.MaxSwingLeg / 20f) + (bowlerDescription.MaxSpinOff / 20f * (Parent.InningStatistics [Parent.InningNumber].Over.Count / 10f)) + (bowlerDescription.MaxSpinLeg / 20f * (Parent.InningStatistics [Parent.InningNumber].Over.Count / 10f));

					// This chain sets bowlingPriority again for every mode, One-Day included
					// through the final else; there spin terms grow with overs bowled out of 25,
					// and in Test with BallAge out of 25.
					if (Parent.Mode == GameInstance.GameMode.T20 || Parent.Mode == GameInstance.GameMode.Beach)
						bowlingPriority = (bowlerDescription.MaxSeamOff / 20f) + (bowlerDescription.MaxSeamLeg / 20f) + (bowlerDescription.MaxSwingOff / 20f) + (bowlerDescription.MaxSwingLeg / 20f) + (bowlerDescription.MaxSpinOff / 20f) + (bowlerDescription.MaxSpinLeg / 20f);
					else if (Parent.Mode == GameInstance.GameMode.Test)
						bowlingPriority = (bowlerDescription.MaxSeamOff / 20f) + (bowlerDescription.MaxSeamLeg / 20f) + (bowlerDescription.MaxSwingOff / 10f) + (bowlerDescription.MaxSwingLeg / 10f) + (bowlerDescription.MaxSpinOff / 20f * (Parent.BallAge / 25f)) + (bowlerDescription.MaxSpinLeg / 20f * Math.Min (1, (Parent.BallAge / 25f)));
					else
						bowlingPriority = (bowlerDescription.MaxSeamOff / 20f) + (bowlerDescription.MaxSeamLeg / 20f) + (bowlerDescription.MaxSwingOff / 10f) + (bowlerDescription.MaxSwingLeg / 10f) + (bowlerDescription.MaxSpinOff / 20f * (Parent.InningStatistics [Parent.InningNumber].Over.Count / 25f)) + (bowlerDescription.MaxSpinLeg / 20f * Math.Min (1, Parent.InningStatistics [Parent.InningNumber].Over.Count / 25f));
					// Each of the description's Wickets is worth 5 points.
					bowlingPriority += (bowlerDescription.Wickets) * 5;

					// Outside Test, economy above 6 (8 in T20) costs 5 per run and economy below
					// it adds to the rating, e.g. T20 economy 9 costs 5. Once the bowler's own
					// overs exceed MaximumOvers/2 - 1, ((max(1, MaximumOvers/5) - overs) /
					// MaximumOvers) * OriginalSkill is added. In Test, past BallAge 30
					// overs/BallAge * 25 is added, plus 1.25 per run of economy above 4.
					float priorityPenalty = 0;
					if (Parent.Mode != GameInstance.GameMode.Test)
					{
						int limit = 6;

						if (Parent.Mode == GameInstance.GameMode.T20)
							limit = 8;

						if (stats.Over.Count > 0)
							priorityPenalty += (stats.Economy - limit) * 5;

						if (stats.Over.Count > ((Parent.MaximumOvers / 2) - 1))
							priorityPenalty += (((Math.Max (1, Parent.MaximumOvers / 5) - stats.Over.Count) / (float)(Parent.MaximumOvers)) * bowlerDescription.OriginalSkill);
					}
					else
					{
						if (Parent.BallAge > 30)
						{
							priorityPenalty += (Parent.BallAge > 0 ? (stats.Over.Count / (float)Parent.BallAge) * 25 : 0);
						}

						int target = 4;

						if (stats.Over.Count > 0)
							priorityPenalty += (stats.Economy - target) * 1.25f;
					}

					// Pitch multiplier: spinners use the pitch's Spin, bowlers whose best swing
					// beats their best seam use Swing, and the rest use Seam.
					float bowlingPitchRating = 1;
					if (bowlerDescription.Type == PlayerDescription.BowlerType.OffSpin || bowlerDescription.Type == PlayerDescription.BowlerType.LegSpin)
					{
						bowlingPitchRating = Pitch.Instance(Parent).Description.Spin;
					}
					else if (Math.Max (bowlerDescription.MaxSwingLeg, bowlerDescription.MaxSwingOff) > Math.Max (bowlerDescription.MaxSeamLeg, bowlerDescription.MaxSeamOff))
						bowlingPitchRating = Pitch.Instance(Parent).Description.Swing;
					else
						bowlingPitchRating = Pitch.Instance(Parent).Description.Seam;

					float rating = bowlerDescription.OriginalSkill;

					// Spinners are cut early: before BallAge 20 in Test, 6 overs in T20 or 12
					// overs in the one-day family. The rating is multiplied by OriginalSkill/100
					// and by overs/spinRestrict (at most 1.1), so at over 0 it drops to 0 and T20
					// over 3 halves it before the skill factor.
					int spinRestrict = 0;

					if (Parent.Mode == GameInstance.GameMode.Test)
					{
						spinRestrict = 20;
					}
					else if (Parent.Mode == GameInstance.GameMode.T20)
					{
						spinRestrict = 6;
					}
					else if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45 || Parent.Mode == GameInstance.GameMode.Split)
					{
						spinRestrict = 12;
					}

					if ((Parent.Mode == GameInstance.GameMode.Test ? Parent.BallAge : Parent.InningStatistics[Parent.InningNumber].Over.Count) < spinRestrict)
					{
						if ((bowlerDescription.Type == PlayerDescription.BowlerType.LegSpin || bowlerDescription.Type == PlayerDescription.BowlerType.OffSpin))
						{
							rating *= (bowlerDescription.OriginalSkill / 100) * Math.Min(1.1f, (float)Parent.InningStatistics[Parent.InningNumber].Over.Count / (float)spinRestrict);
						}
					}

					// Pitch-weighted rating plus the priority bonus minus the penalty.
					rating = rating * bowlingPitchRating + (bowlingPriority - priorityPenalty);

					// Workload cut outside Test: the rating loses penalty times overs bowled over
					// a fifth of the innings, with penalty 0.25 in the one-day family and 0.5
					// otherwise; 50 overs with 5 bowled in One-Day leaves 87.5%.
					if (Parent.Mode != GameInstance.GameMode.Test && (Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (team.Players [bowler])))
					{
						float penalty = 0.5f;

						if (Parent.Mode == GameInstance.GameMode.OneDay || Parent.Mode == GameInstance.GameMode.Split || Parent.Mode == GameInstance.GameMode.Pro40 || Parent.Mode == GameInstance.GameMode.Pro45)
							penalty = 0.25f;

						rating -= rating * penalty * (Parent.InningStatistics [Parent.InningNumber].Bowler [team.Players [bowler]].Over.Count / (float)(Parent.MaximumOvers / 5f));
					}

					// One-Day: on the first pass only, spinners are scaled by overs/20, reaching
					// full weight from over 20; then every rating is multiplied by the square of
					// (75 + Stamina/10 * 25)/100 times OriginalSkill/100. Test does the same with
					// overs/30 and a single power of (50 + Stamina/10 * 50)/100 times
					// OriginalSkill/100.
					if (Parent.Mode == GameInstance.GameMode.OneDay)
					{
						if (forced == 0)
						{
							if (bowlerDescription.Type == PlayerDescription.BowlerType.OffSpin || bowlerDescription.Type == PlayerDescription.BowlerType.LegSpin)
							{
								rating *= Math.Min(1, (float)Parent.InningStatistics [Parent.InningNumber].Over.Count / 20);
							}
						}

						rating *= (float)Math.Pow((((75 + PlayerDescriptionManager.Instance.List [team.Players [bowler]].Stamina / 10 * 25) / 100) * ((PlayerDescriptionManager.Instance.List [team.Players [bowler]].OriginalSkill) / 100)), 2);
					}
					else if (Parent.Mode == GameInstance.GameMode.Test)
					{
						if (forced == 0)
						{
							if (bowlerDescription.Type == PlayerDescription.BowlerType.OffSpin || bowlerDescription.Type == PlayerDescription.BowlerType.LegSpin)
							{
								rating *= Math.Min(1, (float)Parent.InningStatistics [Parent.InningNumber].Over.Count / 30);
							}
						}

						rating *= (float)Math.Pow((((50 + PlayerDescriptionManager.Instance.List [team.Players [bowler]].Stamina / 10 * 50) / 100) * ((PlayerDescriptionManager.Instance.List [team.Players [bowler]].OriginalSkill) / 100)), 1);
					}

					// Career games outside Test, with progress = overs / OldMaximumOvers: death
					// bowlers get 1 + (progress - 0.5)^2 and others 1 + (1.1 - progress). At over
					// 45 of 50 that is 1.16 against 1.2, and at over 0 it is 1.25 against 2.1.
					if (Parent.Mode != GameInstance.GameMode.Test && Parent.IsCareer)
					{
						if (bowlerDescription.DeathBowler)
						{
							float factor = ((float)Parent.InningStatistics [Parent.InningNumber].Over.Count / (float)Parent.OldMaximumOvers) - 0.5f;

							rating *= (1 + (factor * factor));
						}
						else
						{
							float factor = 1.1f - ((float)Parent.InningStatistics [Parent.InningNumber].Over.Count / (float)Parent.OldMaximumOvers);
							rating *= (1 + factor);
						}
					}

					if (OptionsManager.Instance.OUT_DEBUG && GameInstance.VERBOSE)
						GameInstance.NOP (team.Players [bowler] + " (" + bowlerDescription.OriginalSkill.ToString () + ") : " + rating.ToString ());

					// Both branches subtract the square of missing stamina, e.g. Stamina 7 costs
					// 9.
					if (Parent.Mode != GameInstance.GameMode.Test)
					{
						rating += -(10 - PlayerDescriptionManager.Instance.List [team.Players [bowler]].Stamina) * (10 - PlayerDescriptionManager.Instance.List [team.Players [bowler]].Stamina);
					}
					else
					{					
						rating += -(10 - PlayerDescriptionManager.Instance.List [team.Players [bowler]].Stamina) * (10 - PlayerDescriptionManager.Instance.List [team.Players [bowler]].Stamina);
					}

					// Test spinners are multiplied by 1 + (BallAge - 16)/20 clamped to -0.5..0.05,
					// so a ball aged 6 halves the rating and from 17 on it gains at most 5%.
					if (Parent.Mode == GameInstance.GameMode.Test)
					{
						if (bowlerDescription.Type == PlayerDescription.BowlerType.LegSpin || bowlerDescription.Type == PlayerDescription.BowlerType.OffSpin)
						{
							rating *= 1+Math.Min(0.05f, Math.Max(-0.5f, (Parent.BallAge - 16)/20f));
						}
					}
						
					// tempIndex keeps the best-rated player through the filters, excluding the
					// last over's bowler while last3 is empty, as the fallback used after the
					// pass.
					if (rating > tempCheck && (last3.Count == 0 && team.Players[bowler] != previous) || last3.Contains(team.Players[bowler]))
					{
						tempCheck = rating;
						tempIndex = bowler;
					}

					if ((last3.Count == 0 && previous != team.Players [bowler]) || last3.Contains (team.Players [bowler]))
					{
						// Non-Test gate: a better rating, and Stamina above 9 on the first pass,
						// relaxed by 0.1 per extra pass (forced 5: above 8.5). A player can also
						// pass if he bowled the last over or it is a Super Over and, on the first
						// pass, his Stamina exceeds threshold (9.5 in T20, 8.5 otherwise); later
						// passes drop that stamina test. The single | lets runPressure stand in
						// for the _index < Expected test.
						if (Parent.Mode != GameInstance.GameMode.Test)
						{
							float threshold = 8.5f;
							float max = 9f;

							if (Parent.Mode == GameInstance.GameMode.T20)
							{
								max = 9f;
								threshold = 9.5f;
							}

							if (rating > highestPriority && ((previous != null && previous.CompareTo (team.Players [bowler]) == 0 || Parent.IsSuperOver) && (forced > 0 || PlayerDescriptionManager.Instance.List[team.Players[bowler]].Stamina > threshold) || ((forced > 0 && PlayerDescriptionManager.Instance.List[team.Players[bowler]].Stamina > max - (0.1f * forced)) || PlayerDescriptionManager.Instance.List[team.Players[bowler]].Stamina > max)) && _index < Parent.Expected | runPressure)
							{
								highestPriority = rating;
								_index = bowler;
							}
						}
						else
						{
							// Test gate: threshold runs from 7.0 to 7.5 and max from 8.0 to 8.5 as
							// BallAge rises from 0 to 90, e.g. 7.25 and 8.25 at 45. A player needs
							// Stamina above max, or above threshold (lowered 0.5 per extra pass)
							// as the last over's bowler or in a Super Over, and a current spell of
							// 0 or shorter than maxOvers.
							float threshold = 7.5f - (Parent.Mode == GameInstance.GameMode.Test ? (Math.Max(0, 1f - (Parent.BallAge / 90f)) * 0.5f) : 0);
							float max = 8.5f - (Parent.Mode == GameInstance.GameMode.Test ? (Math.Max(0, 1f - (Parent.BallAge / 90f)) * 0.5f) : 0);
							if (rating > highestPriority)
							{
								if (((previous != null && previous.CompareTo (team.Players [bowler]) == 0 || Parent.IsSuperOver) && (forced > 0 && PlayerDescriptionManager.Instance.List[team.Players[bowler]].Stamina > threshold - (0.5f * forced) || PlayerDescriptionManager.Instance.List[team.Players[bowler]].Stamina > threshold) || PlayerDescriptionManager.Instance.List[team.Players[bowler]].Stamina > max))
								{
									if (Parent.InningStatistics [Parent.InningNumber].GetSpell (team.Players [bowler]) == 0 || Parent.InningStatistics [Parent.InningNumber].GetSpell (team.Players [bowler]) < maxOvers)
									{
										highestPriority = rating;
										_index = bowler;
									}
								}
							}
						}
					}
				}

				// forced counts finished passes, so the next pass applies looser stamina gates.
				forced += 1;
				// Spell continuation overrides the pass's pick: the first squad player, other than
				// the last over's bowler, whose spell is over 0 and under limit and whom CanSelect
				// accepts, bowls. In Test, spinners get limit 0 while BallAge is at most 16, which
				// also zeroes restrictPeriod for the rest of the call. Other Test spinners get
				// restrictPeriod * (1 + OriginalSkill/100) * (0.9 + Stamina/100), and Test pace
				// bowlers restrictPeriod * (Stamina/10)^2, at least 2.
				for (int i = 0; i < Parent.Expected; i++)
				{
					float limit = restrictPeriod;

					if (Parent.Mode == GameInstance.GameMode.Test)
					{
						PlayerDescription pd = PlayerDescriptionManager.Instance.List [team.Players [i]];
						if (pd.Type.ToString ().ToLower ().IndexOf ("spin") != -1)
						{
							if (Parent.BallAge <= 16)
							{
								restrictPeriod = 0;
								limit = 0;
							}
							else
							{
								limit *= (1 + pd.OriginalSkill / 100) * (0.9f + 0.1f * pd.Stamina / 10);
							}
						}
						else
						{
							limit *= ((pd.Stamina / 10) * (pd.Stamina / 10));
							if (limit < 2)
								limit = 2;
						}
					}

					if (team.Players [i] != previous && ((Parent.InningStatistics [Parent.InningNumber].GetSpell (team.Players [i]) > 0) && (Parent.InningStatistics [Parent.InningNumber].GetSpell (team.Players [i]) < limit)) && CanSelect(i))
					{
						_index = i;
						break;
					}
				}
			
				// With no pick at all, take tempIndex if CanPick still accepts him; otherwise
				// another, more relaxed pass runs.
				if (_index == -1)
				{
					if (tempIndex > -1)
					{
						if (CanPick(tempIndex))
							_index = tempIndex;
					}
				}
			}
		}

		/// <summary>
		/// Lowers minBar in steps of 10 until at least six of the first Parent.Expected players
		/// have OriginalSkill at or above it, stopping at 20. E.g. from 60, with four players at 60
		/// or more and seven at 50 or more, it settles on 50. The bar is never raised here, so
		/// repeated calls keep the lowest value reached.
		/// </summary>
		public void DetermineBar()
		{
			List<string> players = new List<string>();
			for (int i = 0; i < Parent.Expected; i++)
			{
				string playerStr = TeamManager.Instance.TeamList[Parent.BowlingTeam].Players[i];
				players.Add(playerStr);
			}

			for (int i = 0; i < players.Count; i++)
			{
				for (int m = i + 1; m < players.Count; m++)
				{
					if (PlayerDescriptionManager.Instance.List[players[m]].OriginalSkill > PlayerDescriptionManager.Instance.List[players[i]].OriginalSkill)
					{
						string temp = players[i];
						players[i] = players[m];
						players[m] = temp;
					}
				}
			}

			int index;
			for (index = 0; index < 6 && minBar > 20; )
			{
				index = 0;
				for (int i = 0; i < Parent.Expected; i++)
				{
					string playerStr = players[i];
					if (PlayerDescriptionManager.Instance.List[playerStr].OriginalSkill >= minBar)
						index++;
				}

				if (index < 6)
				{
					minBar -= 10;
				}
			}
			minBar = Math.Max(20, minBar);
		}

		/// <summary>
		/// AI path, called from Process each frame until it finishes. It runs ChooseAI once per
		/// state, decides whether a GameStateNewSpell screen is needed and marks the state done. It
		/// returns false without setting IsDone while previous or previous2 is empty. For a quick
		/// simulation or a simulated team the state is replaced by GameStateChooseDelivery at once;
		/// otherwise Process does that after its wait.
		/// </summary>
		public bool DoSelect()
		{
			if (!didCallChoose)
			{
				didCallChoose = true;
				ChooseAI ();
			}

			if (String.IsNullOrEmpty (previous) || String.IsNullOrEmpty (previous2))
				return false;

			// A bowler new to BowlingOrder starts a spell: zero-over names are cleared first, then
			// he is appended, and outside quick simulation, practice and non-live career games a
			// new-spell modal is shown.
			if (!Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Contains (Parent.Bowler.Name))
			{
				Cleanup ();

				if (TeamManager.Instance.TeamList [Parent.BowlingTeam].Players.Contains (Parent.Bowler.Name))
					Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Add (Parent.Bowler.Name);

				if (!Parent.QuickSim && (!Parent.IsCareer || Parent.liveAction) && Parent.IsPracticing == GameInstance.PracticeMode.None)
				{
					GameStateNewSpell state = new GameStateNewSpell ();
					state.Parent = Parent;
					Parent.State.Push (state);

					Action modal1 = null;
					// modal1 is declared before assignment so the delegate can remove itself. Each
					// frame it updates and draws the spell state; once that state reports done, it
					// swipes in and pops the state only if it is still on top.
					modal1 = Game.AddModal(
						delegate
						{
							if (state.IsDone)
							{
								Game.RemoveModal(modal1);

								ModalSwipeIn(delegate {
									if (Parent.PeekIntoState == state)
										Parent.State.Pop ();
								}, "swipe", true, false);
								return;
							}

							OpenGL.Init2D(true);
							if (!Parent.quickSim)
							{
								OpenGL.Clear();
							}

							try
							{
								// Errors from the spell screen or the rain update are logged with
								// their stack trace and the frame carries on.
								state.Update (1, 1);
								Parent.UpdateRain(1);
							}
							catch (Exception e)
							{
								GameInstance.NOPLn (e.StackTrace);
							}

							// The screen is presented only by the main game, not while a
							// sub-simulation or child game is active.
							if (Parent.Index == -1 && Parent.Child.Count == 0)
								OpenGL.Update ();

							SDL.Update();
							OpenGL.Stop2D ();
						});
				}
			} else if (Parent.Bowler.Name != previous && Parent.Bowler.Name != previous2 && Parent.IsPracticing == GameInstance.PracticeMode.None && !Parent.QuickSim) {
				// A bowler already in BowlingOrder also gets the new-spell screen when he bowled
				// neither of the last two overs; this branch has no career or live-action
				// condition.
				GameStateNewSpell state = new GameStateNewSpell ();
				state.Parent = Parent;
				Parent.State.Push (state);

				Action modal1 = null;
				modal1 = Game.AddModal (
					delegate 
					{
						if (state.IsDone) {
							Game.RemoveModal (modal1);

							ModalSwipeIn (delegate {
								if (Parent.PeekIntoState == state)
									Parent.State.Pop ();
							}, "swipe", true, false);
							return;
						}

						OpenGL.Init2D (true);
						if (!Parent.quickSim) {
							OpenGL.Clear ();
						}

						try {
							state.Update (1, 1);
						} catch (Exception) {
						}

						if (Parent.Index == -1 && Parent.Child.Count == 0)
							OpenGL.Update ();

						SDL.Update ();
						OpenGL.Stop2D ();
					});
			}

			// start marks the choice; Process waits up to 2000 ms from it before moving on.
			IsDone = true;
			start = DateTime.Now;


			// Simulated bowling skips the wait: OneForOver is reset, this state removed and
			// delivery selection pushed straight away.
			if (Parent.QuickSim || TeamManager.Instance.IsSimulated(Parent)) 
			{
				Ball.Instance (Parent).OneForOver = 0;
				GameState state = new GameStateChooseDelivery ();
				state.Parent = Parent;

				Parent.RemoveState ();
				Parent.State.Push (state);
				return true;
			}

			return true;
		}

		/// <summary>
		/// Per-frame driver for both paths; the order of checks matters because each may return
		/// before the next runs. The first call builds the menu, and the second moves the
		/// inning-break counter. Then missing batsmen are chosen, a bowler with no overs goes
		/// straight to delivery selection, and a finished choice moves on. Otherwise the AI or the
		/// user picks.
		/// </summary>
		public override void Process (float ms, int overrideIdx)
		{
			if (firstRun)
			{
				SDL.Clear(false, 300);
				SDL.powerStatus = -1;

				// DetermineBar runs before CreateMenu so CanSelect inside the menu sees the
				// lowered bar.
				DetermineBar();

				Parent.UmpireMessage = null;

				CreateMenu ();
				firstRun = false;
			}

			bool forcedOut = false;

			if (firstRun2)
			{
				if (!forcedOut)
				{
					// Every player description gets the current match mode before any rating runs.
					foreach (string key in PlayerDescriptionManager.Instance.List.Keys)
					{
						PlayerDescriptionManager.Instance.List [key].Mode = Parent.Mode;
					}

					// Break marks are StartingTime + 7200, then a further 1800 + 7200, then a
					// further 900 + 7200. InningBreak moves up one step when the time plus 60
					// reaches the next mark, at most one step per call.
					float overTime = TimeManager.Instance.Time(Parent);
					float overTimeAgain = TimeManager.Instance.Time(Parent) + 60;

					int halfTime1 = (int)(TimeManager.Instance.StartingTime("")) + 7200 * 1;
					int halfTime2 = halfTime1 + 1800 + 7200 * 1;
					int halfTime3 = halfTime2 + 900 + 7200 * 1;

					if (Parent.InningBreak < 1 && overTimeAgain >= halfTime1)
					{
						Parent.InningBreak = 1;
					}
					else if (Parent.InningBreak == 1 && overTimeAgain >= halfTime2)
					{
						Parent.InningBreak = 2;
					}
					else if (Parent.InningBreak == 2 && overTimeAgain >= halfTime3)
					{
						Parent.InningBreak = 3;
					}

					firstRun2 = false;

					return;
				}
				else
				{
					forcedOut = false;
				}
			}

			bool doAI = false;

			// The AI picks when a managed side uses the auto lineup, in a quick simulation, or
			// when the CPU bowls unmanaged, unless it is a career game where the captain bowls and
			// the game was not simulated from the start.
			if ((TeamManager.Instance.IsManagedBowling (Parent) && Parent.InningStatistics [Parent.InningNumber].AutoBowlingLineup) || ((Parent.QuickSim || (TeamManager.Instance.IsCPUBowling (Parent) && !TeamManager.Instance.IsManagedBowling (Parent)))))
			{
				doAI = Parent.IsCareer == false || Parent.ShouldCaptainBowl == false || Parent.SimulateFromStart == true;
			}

			// Sub-simulations (Index above -1) and games with children always use the AI.
			if (Parent.Index > -1 || Parent.Child.Count > 0)
			{
				doAI = true;
			}

			// Before the first ball of the innings the openers are checked: LastFacing becomes 1
			// when the first batsman is unknown (both batter names cleared), 2 when only the
			// second is unknown, and 3 when both are known. Below 3 a GameStateChooseBatsman is
			// built and processed once in place rather than pushed, and the frame ends; at 3,
			// LastFacing is reset to 1.
			if (!forcedOut && !doAI || Parent.InningStatistics [Parent.InningNumber].LastFacing < 3)
			{
				if (Parent.InningStatistics [Parent.InningNumber].Over.Count == 0 && Parent.InningStatistics[Parent.InningNumber].CurrentOver.Ball.Count == 0)
				{
					Parent.InningStatistics [Parent.InningNumber].LastFacing += 1;

					if (!PlayerDescriptionManager.Instance.List.ContainsKey (Parent.Batsman [0].Name) || Parent.Batsman [0].Name.Length == 0)
					{
						Parent.InningStatistics [Parent.InningNumber].Batter1 = "";
						Parent.InningStatistics [Parent.InningNumber].Batter2 = "";
						Parent.InningStatistics [Parent.InningNumber].LastFacing = 1;
					}
					else if (!PlayerDescriptionManager.Instance.List.ContainsKey (Parent.Batsman [1].Name) || Parent.Batsman [1].Name.Length == 0)
					{
						Parent.InningStatistics [Parent.InningNumber].LastFacing = 2;
					}
					else
					{
						Parent.InningStatistics [Parent.InningNumber].LastFacing = 3;

					}

					waitingForBatsman = false;
					if (Parent.InningStatistics [Parent.InningNumber].LastFacing < 3)
					{
						GameState state = new GameStateChooseBatsman (false);
						state.Parent = Parent;
						state.Process (ms, -1);
						return;
					}
					else Parent.InningStatistics [Parent.InningNumber].LastFacing = 1;

				}
			}

			// A current bowler whose statistics show no overs goes straight to
			// GameStateChooseDelivery without the wait; in challenge games this state is removed
			// first.
			if (Parent.InningStatistics [Parent.InningNumber].Bowler != null)
				if (Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (Parent.Bowler.Name))
				{
					if (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Over != null)
					{
						if (Parent.InningStatistics [Parent.InningNumber].Bowler [Parent.Bowler.Name].Over.Count == 0)
						{
							SDL.Clear (false, 300);

							Parent.InningStatistics [Parent.InningNumber].OverEnd = false;

							GameState state = null;

							Ball.Instance (Parent).OneForOver = 0;
							state = new GameStateChooseDelivery ();

							if (Parent.IsChallenge)
							{
								Parent.RemoveState ();
							}

							state.Parent = Parent;
							Parent.State.Push (state);

							return;
						}
					}
				}

			// Only the state on top of the stack continues past here.
			if (Parent.State.Count == 0 || Parent.PeekIntoState.GetType () != typeof(GameStateChooseBowler))
				return;

			// After a choice, the next state is pushed once 2000 ms have passed, a key or click
			// arrives, or in a quick simulation.
			if (IsDone)
			{
				if (!SDL.KeyPressed && !SDL.MouseClicked)
				{
					DateTime end = DateTime.Now;
					TimeSpan timeSpan = end.Subtract (start);

					if (timeSpan.TotalMilliseconds < 2000 && !Parent.QuickSim)
						return;
				}

				SDL.Clear (false, 300);

				Parent.InningStatistics [Parent.InningNumber].OverEnd = false;

				GameState state = null;

				Ball.Instance (Parent).OneForOver = 0;
				state = new GameStateChooseDelivery ();

				if (Parent.IsChallenge)
				{
					Parent.RemoveState ();
				}

				state.Parent = Parent;
				Parent.State.Push (state);

				return;
			}

			if (doAI)
			{
				DoSelect ();
				return;
			}

			// Manual path: hover and keys move _index through the rows; the arrow keys clamp it to
			// the squad size.
			UpdateOptionIndex (null);

			UpdateOptionIndexByKey();

			Team bowlingTeam = TeamManager.Instance.TeamList [Parent.BowlingTeam];

			if (SDL.Key (SDL.SDLK_DOWN) && !SDL.OldKey (SDL.SDLK_DOWN))
			{
				prevIndex = _index;
				_index++;


				if (_index > bowlingTeam.Players.Count - 1)
				{
					_index = bowlingTeam.Players.Count - 1;
				}

				keyPressed = true;
			}

			if (SDL.Key (SDL.SDLK_UP) && !SDL.OldKey (SDL.SDLK_UP))
			{
				prevIndex = _index;
				_index--;

				if (_index < 0)
				{
					_index = 0;
				}

				keyPressed = true;
			}

			if (SDL.MouseMoved)
			{
				keyPressed = false;
			}

			// _index counts player rows, so + 3 skips the three headings. The first click stores
			// the name and rebuilds the list with it highlighted; clicking the same name again
			// confirms through Next.
			if (SDL.LeftButton && _index > -1)
			{
				if (player == _option[_index + 3].Text)
				{
					Next ();
					CreateMenu ();
				}
				else
				{
					player = _option [_index + 3].Text;

					_index = -1;

					SDL.Clear (true, 300);

					CreateMenu ();

					return;
				}
			}
		}

		//Stages:
		//1 - Choose next bowler
		//2 - Choose player to drop

		private int stage = 0;
		/// <summary>
		/// Keeps ChooseAI to one run per state instance although DoSelect is called every frame
		/// until it finishes.
		/// </summary>
		private bool didCallChoose = false;

		/// <summary>
		/// Commits the user's choice inside a fade-out callback. It writes the bowler fields,
		/// creates his statistics, moves slip fielders when the attack switches between spin and
		/// pace, logs a new spell if needed and pushes GameStateChooseDelivery. When the batting
		/// side has more than 11 players, stage advances instead, and the delivery state is pushed
		/// only once stage passes 1.
		/// </summary>
		public void Next()
		{
			bool mustDrop = TeamManager.Instance.TeamList [Parent.BattingTeam].Players.Count > 11;

			if (mustDrop)
				stage += 1;

			ModalRenderFadeOut(delegate
				{
					// oldBowler is read before LastBowler is overwritten, so the spin/pace
					// comparison below sees the outgoing bowler.
					string oldBowler = Parent.InningStatistics [Parent.InningNumber].LastBowler;

					Parent.InningStatistics [Parent.InningNumber].prevBowler = Parent.Bowler.Name;
					Parent.Bowler.Name = player;
					Parent.InningStatistics [Parent.InningNumber].Bowler1 = player;
					Parent.InningStatistics [Parent.InningNumber].LastBowler = player;
					Parent.Bowler.Name = player;

					// The field is set automatically only for a bowler with no overs yet; a
					// returning bowler keeps the current field.
					if (!Parent.InningStatistics [Parent.InningNumber].Bowler.ContainsKey (player))
					{
						Parent.InningStatistics [Parent.InningNumber].Bowler.Add (player, new BowlerStatistics ());
						GameStateChooseDelivery.AutoSetField(Parent);
					}
					else if (Parent.InningStatistics [Parent.InningNumber].Bowler [player].Over.Count == 0)
					{
						GameStateChooseDelivery.AutoSetField(Parent);
					}

					// Slip adjustments apply only when a human bowls and simulation is off.
					if (!TeamManager.Instance.IsCPUBowling (Parent) && !OptionsManager.Instance.Simulate)
					{

						if (PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.LegSpin || PlayerDescriptionManager.Instance.ActiveBowlerDescription (Parent).Type == PlayerDescription.BowlerType.OffSpin)
						{
							// Switching to spin from pace, or from no earlier bowler: each fielder
							// whose spot FindPosition names as a slip is moved along his current
							// angle to a quarter of that position's stored distance.
							if (oldBowler.Length == 0 || PlayerDescriptionManager.Instance.List[oldBowler].Type.ToString().ToLower().IndexOf("spin") == -1)
							{
								for (int i = 0; i < Parent.Fielders; i++)
								{
									// Offset from the pitch becomes an angle in degrees, 0 to 360,
									// and a distance in boundary radii, so 1 lies on the
									// elliptical boundary.
									float x = Parent.Fielder [i].Position.X - Pitch.Instance(Parent).Position.X;
									float y = Parent.Fielder [i].Position.Y - Pitch.Instance(Parent).Position.Y;

									float rad = (float)Math.Atan2 (y, x);

									if (rad < 0)
										rad += MathFunctions.TwoPI;

									float ang = (float)((rad / MathFunctions.TwoPI) * 360);

									x /= Field.Instance(Parent).BoundaryRadiusW;
									y /= Field.Instance(Parent).BoundaryRadiusH;

									float Distance = (float)Math.Sqrt (x * x + y * y);

									string pos = Parent.InningStatistics[Parent.InningNumber].FindPosition(ang, Distance, Parent, Parent.InningStatistics[Parent.InningNumber].prevBowler != null && PlayerDescriptionManager.Instance.List.ContainsKey(Parent.InningStatistics[Parent.InningNumber].prevBowler) && PlayerDescriptionManager.Instance.List[Parent.InningStatistics[Parent.InningNumber].prevBowler].Type.ToString().ToLower().IndexOf("spin") != -1);

									if (pos.ToLower().IndexOf("slip") != -1)
									{
										// The position entry's second value is taken as a distance
										// in boundary radii; for spin the slips come in to a
										// quarter of it.
										Distance = FieldSettingManager.Instance.Position[pos][1]/4f;

										// Back to field coordinates along the same angle.
										float newX = Pitch.Instance(Parent).Position.X + (float)Math.Cos ((ang / 180) * Math.PI) * Distance * Field.Instance (Parent).BoundaryRadiusW;
										float newY = Pitch.Instance(Parent).Position.Y + (float)Math.Sin ((ang / 180) * Math.PI) * Distance * Field.Instance (Parent).BoundaryRadiusH;
										Parent.Fielder [i].Position = new Vector3D (newX, newY, 0);
									}
								}
							}
						}

						// Switching from spin to pace puts slips back at the full stored distance.
						if (oldBowler != null && oldBowler.Length > 0)
						{
							if (PlayerDescriptionManager.Instance.ActiveBowlerDescription(Parent).Type.ToString().ToLower().IndexOf("spin") == -1)
							{
								if (PlayerDescriptionManager.Instance.List[oldBowler].Type.ToString().ToLower().IndexOf("spin") != -1)
								{
									for (int i = 0; i < Parent.Fielders; i++)
									{
										float x = Parent.Fielder [i].Position.X - Pitch.Instance(Parent).Position.X;
										float y = Parent.Fielder [i].Position.Y - Pitch.Instance(Parent).Position.Y;

										float rad = (float)Math.Atan2 (y, x);

										if (rad < 0)
											rad += MathFunctions.TwoPI;

										float ang = (float)((rad / MathFunctions.TwoPI) * 360);

										x /= Field.Instance(Parent).BoundaryRadiusW;
										y /= Field.Instance(Parent).BoundaryRadiusH;

										float Distance = (float)Math.Sqrt (x * x + y * y);

										string pos = Parent.InningStatistics[Parent.InningNumber].FindPosition(ang, Distance, Parent, Parent.InningStatistics[Parent.InningNumber].prevBowler != null && PlayerDescriptionManager.Instance.List.ContainsKey(Parent.InningStatistics[Parent.InningNumber].prevBowler) && PlayerDescriptionManager.Instance.List[Parent.InningStatistics[Parent.InningNumber].prevBowler].Type.ToString().ToLower().IndexOf("spin") != -1);

										if (pos.ToLower().IndexOf("slip") != -1)
										{
											Distance = FieldSettingManager.Instance.Position[pos][1];

											float newX = Pitch.Instance(Parent).Position.X + (float)Math.Cos ((ang / 180) * Math.PI) * Distance * Field.Instance (Parent).BoundaryRadiusW;
											float newY = Pitch.Instance(Parent).Position.Y + (float)Math.Sin ((ang / 180) * Math.PI) * Distance * Field.Instance (Parent).BoundaryRadiusH;
											Parent.Fielder [i].Position = new Vector3D (newX, newY, 0);
										}
									}
								}
							}
						}
					}

					waitingForBowler = false;

					// prevBowler is rebuilt from the over log when it names one, replacing the
					// outgoing-bowler value written at the start of the callback.
					string prevBowler = "";
					if (Parent.InningStatistics [Parent.InningNumber].Over.Count > 0)
					{
						int length = Parent.InningStatistics [Parent.InningNumber].Over.Count - 1;

						for (int i = 0; i < Parent.InningStatistics [Parent.InningNumber].Over [length].Ball.Count; i++)
						{
							if (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro != null && Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.Length > 0)
							{
								//Check for Player
								if (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.IndexOf (" to ") == -1)
									break;

								prevBowler = Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.Remove (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [i].Intro.IndexOf (" to "));
								Parent.InningStatistics [Parent.InningNumber].prevBowler = prevBowler;
								break;
							}
						}

					}

					string secondLastBowler = "";

					if (Parent.InningStatistics [Parent.InningNumber].Over.Count > 1)
					{
						int length = Parent.InningStatistics [Parent.InningNumber].Over.Count - 2;

						if (!String.IsNullOrEmpty (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro) && Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro.IndexOf (" to ") != -1)
							secondLastBowler = Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro.Remove (Parent.InningStatistics [Parent.InningNumber].Over [length].Ball [0].Intro.IndexOf (" to "));
					}

					// As in DoSelect, a bowler new to BowlingOrder clears zero-over names, is
					// appended and shows the new-spell modal outside quick simulation, practice
					// and non-live career games; here the modal pops the spell state without a
					// swipe.
					if (!Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Contains (player))
					{
						Cleanup ();
						if (TeamManager.Instance.TeamList [Parent.BowlingTeam].Players.Contains (Parent.Bowler.Name))
							Parent.InningStatistics [Parent.InningNumber].BowlingOrder.Add (player);

						if (!Parent.QuickSim)
						{
							if (!Parent.IsCareer || Parent.liveAction)
							{
								if (Parent.IsPracticing == GameInstance.PracticeMode.None)
								{

									GameStateNewSpell state = new GameStateNewSpell ();
									state.Parent = Parent;
									Parent.State.Push (state);

									Action modal1 = null;
									modal1 = Game.AddModal (
										delegate 
										{
											if (state.IsDone) {
												Game.RemoveModal (modal1);
												if (Parent.PeekIntoState == state)
													Parent.State.Pop ();

												return;
											}

											OpenGL.Init2D (true);
											if (!Parent.quickSim) {
												OpenGL.Clear ();
											}

											state.Update (1, 1);

											if (Parent.Index == -1 && Parent.Child.Count == 0)
												OpenGL.Update ();

											SDL.Update ();
											OpenGL.Stop2D ();
										});
								}
							}
						}
					}

					// Without a squad to trim, or once the drop stage is over, this state is
					// replaced by delivery selection.
					if (!mustDrop || stage > 1)
					{
						Ball.Instance (Parent).OneForOver = 0;
						GameState state = new GameStateChooseDelivery ();
						state.Parent = Parent;

						Parent.RemoveState ();
						Parent.State.Push (state);
					}
				}, null, false);
		}

		/// <summary>
		/// Input and processing share one path.
		/// </summary>
		public override void ProcessInput (float ms)
		{
			Process (ms, -1);
		}

		/// <summary>
		/// Starts true, so the swipe-in for a replacing state in ProcessVisual happens only after
		/// this is set false.
		/// </summary>
		public bool swiping = true;

		/// <summary>
		/// Draws the manual selection screen only when a human chooses. Sub-simulations and quick
		/// simulations hide the simulation view, and CPU, simulated or auto-lineup bowling draws
		/// nothing. After a fade-out the swiped image is redrawn instead. The OK button calls Next
		/// and is enabled once a row is picked; in the drop stage the header asks for the player to
		/// leave out.
		/// </summary>
		public override void ProcessVisual (float ms, float ms2)
		{
			if (IsStateInvalid())
			{
				Parent.SkipRender ();
				return;
			}

			if (Parent.Child.Count > 0 || Parent.Index != -1 || Parent.QuickSim)
			{
				Parent.simulation.Show (false);
				return;
			}

			if (Parent.QuickSim)
			{
				Parent.simulation.Show (false);
				return;
			}

			// After a fade-out only the swipe is drawn: the first frame starts a swipe-in, and
			// later frames redraw the swiped image when no swipe is running.
			if (fadedOut && !Parent.QuickSim && !TeamManager.Instance.IsCPUBowling (Parent))
			{
				if (firstFade)
				{
					firstFade = false;
					ModalSwipeIn(delegate { RenderSwiped("swipe", false, false); }, "swipe", true, false);
				}
				else
				{
					if (!Swiping)
						RenderSwiped("swipe", false, false);
				}
				return;
			}

			// Another state has taken the top of the stack; it is swiped in once.
			if (!UICore.Modal && Parent.State.Count > 0 && Parent.PeekIntoState.GetType () != typeof(GameStateChooseBowler))
			{
				if (!Parent.QuickSim && !swiping)
				{
					swiping = true;
					ModalSwipeIn(delegate { RenderSwiped("swipe", false, false); }, "swipe", true, false);
				}
				return;
			}

			global::Resources.Fonts.Font font = Theme.DefaultFont;

			// Nothing is drawn until both batters are set.
			if (Parent.InningStatistics [Parent.InningNumber].Batter1.Length == 0 || Parent.InningStatistics [Parent.InningNumber].Batter2.Length == 0)
				return;

			if ((TeamManager.Instance.IsCPUBowling (Parent) || OptionsManager.Instance.Simulate) && !TeamManager.Instance.IsManagedBowling (Parent))
			{
				return;
			}

			if ((TeamManager.Instance.IsManagedBowling (Parent) && Parent.InningStatistics [Parent.InningNumber].AutoBowlingLineup) || ((Parent.QuickSim || (TeamManager.Instance.IsCPUBowling (Parent) && !TeamManager.Instance.IsManagedBowling (Parent)))))
			{
				return;
			}

			if (Parent.QuickSim)
			{
				Parent.simulation.Show (false);
				return;
			}

			if (Parent.State.Count == 0 || Parent.PeekIntoState.GetType () != typeof(GameStateChooseBowler))
				return;

			if ((TeamManager.Instance.IsManagedBowling (Parent) && Parent.InningStatistics [Parent.InningNumber].AutoBowlingLineup) || ((Parent.QuickSim || (TeamManager.Instance.IsCPUBowling (Parent) && !TeamManager.Instance.IsManagedBowling (Parent)))))
				return;

			BackgroundManager.Instance.Draw(this, true);

			Team bowlingTeam = TeamManager.Instance.TeamList [Parent.BowlingTeam];

			int ballWidth = (int)(SpritesheetManager.Instance.GetSpriteSheet ("ball").Sprites ["ball"].Animations ["base"].Frames [0].Width);
			int ballHeight = (int)(SpritesheetManager.Instance.GetSpriteSheet ("ball").Sprites ["ball"].Animations ["base"].Frames [0].Height);

			int height2 = (font.Measure ("T")).Height;

			if (stage == 0)
			{
				UIHeaderManager.Instance.ShowHeader ("SELECT NEW BOWLER", true, null, false, null, "OK", player != null, delegate { Next (); }, AnimatingOut);
			}
			else
			{
				UIHeaderManager.Instance.ShowHeader ("SELECT PLAYER TO LEAVE OUT", true, null, false, null, null, false, null, false);
			}

			RenderBase (ms);

			OpenGL.SetColour (Color.White);

			RenderCursor ();

			// A pending fade-in starts once and the flag is cleared.
			if (faded)
			{
				faded = false;
				ModalRenderFadeIn();
			}
		}
	}
}
