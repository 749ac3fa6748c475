/*
 * Answers career-mode questions about the one human-controlled cricketer, the name whose
 * PlayerDescription has IsPlayer set, and computes per-ball bowling control and batsman
 * settledness values. Lookups walk TeamManager.Instance.TeamList, checking every team's Players
 * before any team's Squad, and check names against PlayerDescriptionManager.Instance.List. Hits
 * are cached in cachedPlayer, cachedPlayerTeam and cachedPlayerTeamList. The Should and Could
 * properties combine that lookup with BattingTeam, BowlingTeam, InningNumber and InningStatistics
 * to decide what role the player has right now. GetControl and GetSettled use the InControl and
 * InSettled flags so a nested call returns the last stored value instead of recomputing.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Utility;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	public partial class GameInstance
	{
		/// <summary>
		/// Returns true when a name in the team's Players or Squad maps to a description with
		/// IsPlayer set. It is false for a null team or outside career mode. The team must exist in
		/// TeamList, and every listed name must have a description, because neither is checked
		/// before indexing.
		/// </summary>
		public bool IsPlayerInTeam(string team)
		{
			if (team == null || !IsCareer)
			{
				return false;
			}
			for (int i = 0; i < TeamManager.Instance.TeamList[team].Players.Count; i++)
			{
				if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[team].Players[i]].IsPlayer == true)
				{
					return true;
				}
			}
			for (int i = 0; i < TeamManager.Instance.TeamList[team].Squad.Count; i++)
			{
				if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[team].Squad[i]].IsPlayer == true)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// In manager mode the managed team is returned without any search. The cached team is
		/// reused only while its Players still contain the career player, so a player dropped from
		/// that list forces a fresh search. Because Players are searched across all teams first, a
		/// player in team A's Squad and team B's Players resolves to B. Returns null when no
		/// description has IsPlayer set.
		/// </summary>
		public string FindPlayerTeam()
		{
			if (isManager)
			{
				return managerTeam;
			}
			if (cachedPlayerTeam != null && TeamManager.Instance.TeamList.ContainsKey (cachedPlayerTeam) && TeamManager.Instance.TeamList[cachedPlayerTeam].Players.Contains(FindCareerPlayer())) {
				return cachedPlayerTeam;
			}
			foreach (string t in TeamManager.Instance.TeamList.Keys)
			{
				for (int i = 0; i < TeamManager.Instance.TeamList[t].Players.Count; i++)
				{
					if (PlayerDescriptionManager.Instance.List.ContainsKey(TeamManager.Instance.TeamList[t].Players[i])&&PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[t].Players[i]].IsPlayer == true)
					{
						cachedPlayerTeam = t;
						return t;
					}
				}
			}
			// This is reached only when no team has the player among its Players.
			foreach (string t in TeamManager.Instance.TeamList.Keys)
			{
				for (int i = 0; i < TeamManager.Instance.TeamList[t].Squad.Count; i++)
				{
					if (PlayerDescriptionManager.Instance.List.ContainsKey(TeamManager.Instance.TeamList[t].Squad[i])&&PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[t].Squad[i]].IsPlayer == true)
					{
						cachedPlayerTeam = t;
						return t;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Maps any name to the first team listing it, Players first and then Squad, and stores the
		/// answer in cachedPlayerTeamList. Unlike the parameterless overload, a cached entry is
		/// returned without rechecking that the team still lists the player. A null result is not
		/// stored, so an unknown name rescans every call.
		/// </summary>
		public string FindPlayerTeam(string player)
		{
			if (cachedPlayerTeamList.ContainsKey(player)) {
				return cachedPlayerTeamList[player];
			}
			foreach (string t in TeamManager.Instance.TeamList.Keys)
			{
				for (int i = 0; i < TeamManager.Instance.TeamList[t].Players.Count; i++)
				{
					if (TeamManager.Instance.TeamList[t].Players[i] == player)
					{
						// Add cannot collide here, because the ContainsKey check above already
						// missed for this name.
						cachedPlayerTeamList.Add (player, t);
						return t;
					}
				}
			}
			foreach (string t in TeamManager.Instance.TeamList.Keys)
			{
				for (int i = 0; i < TeamManager.Instance.TeamList[t].Squad.Count; i++)
				{
					if (TeamManager.Instance.TeamList[t].Squad[i] == player)
					{
						cachedPlayerTeamList.Add (player, t);
						return t;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// The cache holds only while the cached name still maps to a description with IsPlayer
		/// set. Otherwise the search uses the same Players-then-Squad order and returns the first
		/// match in TeamList enumeration order. This is the only search here that tolerates a null
		/// Squad.
		/// </summary>
		public string FindCareerPlayer()
		{
			if (cachedPlayer != null && PlayerDescriptionManager.Instance.List.ContainsKey (cachedPlayer) && PlayerDescriptionManager.Instance.List[cachedPlayer].IsPlayer) {
				return cachedPlayer;
			}
			foreach (string t in TeamManager.Instance.TeamList.Keys)
			{
				for (int i = 0; i < TeamManager.Instance.TeamList[t].Players.Count; i++)
				{
					if (PlayerDescriptionManager.Instance.List.ContainsKey(TeamManager.Instance.TeamList[t].Players[i])&&PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[t].Players[i]].IsPlayer == true)
					{
						cachedPlayer = TeamManager.Instance.TeamList[t].Players[i];
						return TeamManager.Instance.TeamList[t].Players[i];
					}
				}
			}
			foreach (string t in TeamManager.Instance.TeamList.Keys)
			{
				if (TeamManager.Instance.TeamList[t].Squad != null) {
					for (int i = 0; i < TeamManager.Instance.TeamList[t].Squad.Count; i++)
					{
						if (PlayerDescriptionManager.Instance.List.ContainsKey(TeamManager.Instance.TeamList[t].Squad[i])&&PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[t].Squad[i]].IsPlayer == true)
						{
							cachedPlayer = TeamManager.Instance.TeamList[t].Squad[i];
							return TeamManager.Instance.TeamList[t].Squad[i];
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Does nothing, and never runs the callback, while child states are open, Index is above
		/// -1, or any simulation flag is set.
		/// </summary>
		public void ModalMessage(string message, string title, System.Action callback = null)
		{
			if (Child.Count > 0 || Index > -1 || SimulateUntilNextFormat || this.SimulateUntilGame || this.QuickSim)
            {
                return;
            }
			SDL.Clear (false, 300);
			// The message state is parented to this instance and pushed, so the modal loop below
			// can tell when it leaves the top of State.
			GameStateMessage state = new GameStateMessage(title, message, null);
			state.Parent = this;
			State.Push (state);

            // Start time for the five-second limit checked on every modal frame.
            DateTime start = DateTime.Now;

			
            // The delegate is declared before it is assigned so the delegate can pass itself to
            // RemoveModal.
            Action modal1 = null;
            modal1=
				Game.AddModal(
				delegate() {
				
					// Closes when the stack is empty, when another state covers the message, or
					// once five seconds have passed. It then clears the screen, removes itself,
					// and runs the callback once.
					if (State.Count == 0 || State.Peek() != state || DateTime.Now.Subtract(start).TotalSeconds >= 5)
					{
						SDL.Clear(false, 300);
                        OpenGL.Init2D();
                        OpenGL.Clear();
                        OpenGL.Update();
						OpenGL.Stop2D();
                        Game.RemoveModal(modal1);
                        if (callback != null) {
							callback();
						}
						return;
					}
					
                            OpenGL.Init2D();
							OpenGL.Clear();


							// While the message is still open, each frame runs the state's input
							// and drawing with a step of 1, then presents through OpenGL and then
							// SDL.
							state.ProcessInput(1); state.ProcessVisual(1, 1);
							OpenGL.Update();
							OpenGL.Stop2D();
					
					
						SDL.Update();

					return;
				}, true);
		}

		/// <summary>
		/// True in career mode with an active state and current-innings statistics, when the career
		/// player is in either side's Players. Squad members who were not picked do not count.
		/// </summary>
		public bool CareerPlaying 
        {
            get
            {
                if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
                {
                    return false;
                }
                if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
                {
                    return false;
                }
				// InningNumber must index a non-null entry of InningStatistics; otherwise the
				// answer is false.
				if (IsCareer && state.Count > 0 && InningStatistics != null && InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber] != null)
				{
					for (int i = 0; i < TeamManager.Instance.TeamList[BattingTeam].Players.Count; i++)
					{
						if (PlayerDescriptionManager.Instance.List.ContainsKey(TeamManager.Instance.TeamList[BattingTeam].Players[i])&&PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BattingTeam].Players[i]].IsPlayer == true)
						{
							return true;
						}
					}
					for (int i = 0; i < TeamManager.Instance.TeamList[BowlingTeam].Players.Count; i++)
					{
						if (PlayerDescriptionManager.Instance.List.ContainsKey(TeamManager.Instance.TeamList[BowlingTeam].Players[i])&&PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[BowlingTeam].Players[i]].IsPlayer == true)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Selected means named in this match's Players for the batting or the bowling side. Being
		/// only in a Squad does not count.
		/// </summary>
		public bool WasSelected
		{
			get
			{
				if (!isCareer)
				{
					return false;
				}
				string player = FindCareerPlayer ();
				return (BattingTeam != null && TeamManager.Instance.TeamList.ContainsKey(BattingTeam) && TeamManager.Instance.TeamList[BattingTeam].Players.Contains (player))||(BowlingTeam != null && TeamManager.Instance.TeamList.ContainsKey(BowlingTeam) && TeamManager.Instance.TeamList[BowlingTeam].Players.Contains (player));
			}
		}
		/// <summary>
		/// True when the current WicketKeeper's name belongs to the career player, the player was
		/// selected, and an innings is active.
		/// </summary>
		public bool ShouldKeep
		{
			get
			{
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				return IsCareer && WasSelected && state.Count > 0 && InningStatistics != null && InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber] != null && PlayerDescriptionManager.Instance.List.ContainsKey(WicketKeeper.Name) && PlayerDescriptionManager.Instance.List[WicketKeeper.Name].IsPlayer;
			}
		}
		/// <summary>
		/// The Players.Contains check comes first, so a null player from FindCareerPlayer
		/// short-circuits before the description lookup is reached.
		/// </summary>
		public bool IsCaptainOf(string team)
		{
			if (team == null || !TeamManager.Instance.TeamList.ContainsKey(team) || !isCareer) {
				return false;
			}
			string player = FindCareerPlayer ();
			return (TeamManager.Instance.TeamList[team].Players.Contains (player)) && IsCareer && WasSelected && state.Count > 0 && PlayerDescriptionManager.Instance.List[player].IsCaptain;
		}
		/// <summary>
		/// Captains in the current match only if the player is in either side's Players and their
		/// description has IsCaptain set. Squad membership alone returns false.
		/// </summary>
		public bool ShouldCaptain
		{
			get
			{
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				if (!isCareer) {
					return false;
				}
				string player = FindCareerPlayer ();
				if ((TeamManager.Instance.TeamList[BattingTeam].Players.Contains (player)) || (TeamManager.Instance.TeamList[BowlingTeam].Players.Contains (player))) {
					if (IsCareer && WasSelected && state.Count > 0)
					{
						return PlayerDescriptionManager.Instance.List[player].IsCaptain;
					}
				}
				return false;
			}
		}
		/// <summary>
		/// The same captaincy test as ShouldCaptain, limited to the side that is batting now.
		/// </summary>
		public bool ShouldCaptainBat
		{
			get
			{
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				if (!isCareer) {
					return false;
				}
				string player = FindCareerPlayer ();
				return (TeamManager.Instance.TeamList[BattingTeam].Players.Contains (player)) && IsCareer && WasSelected && state.Count > 0 && PlayerDescriptionManager.Instance.List[player].IsCaptain;
			}
		}
		/// <summary>
		/// The same captaincy test, limited to the side that is bowling now.
		/// </summary>
		public bool ShouldCaptainBowl
		{
			get
			{
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				if (!isCareer) {
					return false;
				}
				string player = FindCareerPlayer ();
				return (TeamManager.Instance.TeamList[BowlingTeam].Players.Contains (player)) && IsCareer && WasSelected && state.Count > 0 && PlayerDescriptionManager.Instance.List[player].IsCaptain;
			}
		}
		/// <summary>
		/// Compares the battingTeam and bowlingTeam fields with the team from the name-based
		/// lookup, whose cached answer is not rechecked.
		/// </summary>
		public bool IsCareerTeam
		{
			get
			{
				if (!isCareer) {
					return false;
				}
				string player = FindCareerPlayer ();
				string team = FindPlayerTeam (player);
				return battingTeam == team || bowlingTeam == team;
			}
		}
		/// <summary>
		/// Unlike ShouldBat, this ignores which batter is facing, so it stays true while the player
		/// waits at the non-striker's end.
		/// </summary>
		public bool ShouldPlay
 {
			get
			{
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				// True when the career player is batting at either end, bowling, or keeping.
				return IsCareer && WasSelected && state.Count > 0 && InningStatistics != null && InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber] != null && ((InningStatistics[InningNumber].Batter1 != null && PlayerDescriptionManager.Instance.List.ContainsKey(InningStatistics[InningNumber].Batter1) && PlayerDescriptionManager.Instance.List[InningStatistics[InningNumber].Batter1].IsPlayer) || (InningStatistics[InningNumber].Batter2 != null && PlayerDescriptionManager.Instance.List.ContainsKey(InningStatistics[InningNumber].Batter2) && PlayerDescriptionManager.Instance.List[InningStatistics[InningNumber].Batter2].IsPlayer) || bowler.Name != null && PlayerDescriptionManager.Instance.List.ContainsKey(bowler.Name) && PlayerDescriptionManager.Instance.List[bowler.Name].IsPlayer || WicketKeeper.Name != null && (PlayerDescriptionManager.Instance.List.ContainsKey(WicketKeeper.Name) && PlayerDescriptionManager.Instance.List[WicketKeeper.Name].IsPlayer));
			}
		}
		/// <summary>
		/// True whenever the selected player's team is the bowling side in an active innings,
		/// whether or not they are bowling or keeping.
		/// </summary>
		public bool ShouldField
		{
			get
			{
				if (!IsCareer || !WasSelected)
				{
					return false;
				}
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				
				
				bool playerPlayed = false;
				string player = FindCareerPlayer ();
				
				foreach (string t in TeamManager.Instance.TeamList[BowlingTeam].Players) {
					if (t == player) {
						playerPlayed = true;
						break;
					}
				}
				return IsCareer && WasSelected && state.Count > 0 && InningStatistics != null && InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber] != null && playerPlayed;
			}
		}
		/// <summary>
		/// Facing holds 0 when Batter1 is on strike and 1 when Batter2 is on strike. This property
		/// is true when the player is at the crease but the other batter is facing; for example,
		/// Facing 0 with the player as Batter2. Selection is not required.
		/// </summary>
		public bool ShouldBatOffStrike
		{
			get
			{
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				return IsCareer && state.Count > 0 && InningStatistics != null && InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber] != null && ((PlayerDescriptionManager.Instance.List.ContainsKey(InningStatistics[InningNumber].Batter1) && PlayerDescriptionManager.Instance.List[InningStatistics[InningNumber].Batter1].IsPlayer && InningStatistics[InningNumber].Facing == 1) || (PlayerDescriptionManager.Instance.List.ContainsKey(InningStatistics[InningNumber].Batter2) && PlayerDescriptionManager.Instance.List[InningStatistics[InningNumber].Batter2].IsPlayer && InningStatistics[InningNumber].Facing == 0));
			}
		}
		/// <summary>
		/// The complement of ShouldBatOffStrike: true when the player is Batter1 with Facing 0 or
		/// Batter2 with Facing 1.
		/// </summary>
		public bool ShouldBat
		{
			get
			{
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				return IsCareer && state.Count > 0 && InningStatistics != null && InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber] != null && ((PlayerDescriptionManager.Instance.List.ContainsKey(InningStatistics[InningNumber].Batter1) && InningStatistics[InningNumber].Facing == 0 && PlayerDescriptionManager.Instance.List[InningStatistics[InningNumber].Batter1].IsPlayer && PlayerDescriptionManager.Instance.List[InningStatistics[InningNumber].Batter1].IsPlayer) || (PlayerDescriptionManager.Instance.List.ContainsKey(InningStatistics[InningNumber].Batter2) && InningStatistics[InningNumber].Facing == 1 && PlayerDescriptionManager.Instance.List[InningStatistics[InningNumber].Batter2].IsPlayer && PlayerDescriptionManager.Instance.List[InningStatistics[InningNumber].Batter2].IsPlayer));
			}
		}
		/// <summary>
		/// True when the current bowler's name resolves to the career player's description.
		/// </summary>
		public bool ShouldBowl
		{
			get
			{
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				return IsCareer && state.Count > 0 && InningStatistics != null && InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber] != null && PlayerDescriptionManager.Instance.List.ContainsKey(bowler.Name) && (PlayerDescriptionManager.Instance.List[bowler.Name].IsPlayer);
			}
		}
		/// <summary>
		/// Eligibility rather than current action: the player is in the bowling side's Players and
		/// has a Skill of at least 20.
		/// </summary>
		public bool CouldBowl
		{
			get
			{
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				string player = FindCareerPlayer ();
				return IsCareer && state.Count > 0 && InningStatistics != null && InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber] != null && TeamManager.Instance.TeamList[bowlingTeam].Players.Contains (player) && (PlayerDescriptionManager.Instance.List[player].Skill>=20);
			}
		}
		/// <summary>
		/// Eligibility to bat: the player is in the batting side's Players, whoever is at the
		/// crease.
		/// </summary>
		public bool CouldBat
		{
			get
			{
				if (BattingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BattingTeam))
				{
					return false;
				}
				if (BowlingTeam == null || !TeamManager.Instance.TeamList.ContainsKey(BowlingTeam))
				{
					return false;
				}
				string player = FindCareerPlayer ();
				return IsCareer && state.Count > 0 && InningStatistics != null && InningNumber < InningStatistics.Length && InningNumber > -1 && InningStatistics[InningNumber] != null && TeamManager.Instance.TeamList[battingTeam].Players.Contains (player);
			}
		}
		/// <summary>
		/// Each call also decays every entry of the bowler's line, length, type, landing and
		/// special statistics by the factor 0.99 - 0.4*(1-qual). For example, a Skill of 80 gives
		/// qual 0.8 and a factor of 0.91, while a Skill of 100 gives 0.99. Calling it more often
		/// therefore decays the statistics faster. A call made while another is in progress returns
		/// LastControl unchanged.
		/// </summary>
		public float GetControl()
		{
			if (InControl) 
			{
				return LastControl;
			}
			InControl = true;
			float qual = PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).Skill/100;
			BowlerStatistics stat = InningStatistics[InningNumber].Bowler[Bowler.Name];
			// Keys are copied into a list first, so the values are rewritten outside any
			// enumeration of the dictionary's own key collection.
			List<GameObject.Ball.LineState> keys = new List<GameObject.Ball.LineState>();
			foreach (GameObject.Ball.LineState l in stat.StatLine.Keys){
				keys.Add (l);
			}
			foreach (GameObject.Ball.LineState l in keys){
				stat.StatLine[l]*=0.99f-0.4f*(1-qual);
			}
			List<GameObject.Ball.LengthState> lengthKeys = new List<GameObject.Ball.LengthState>();
			foreach (GameObject.Ball.LengthState l in stat.StatLength.Keys){
				lengthKeys.Add (l);
			}
			foreach (GameObject.Ball.LengthState l in lengthKeys){
				stat.StatLength[l]*=0.99f-0.4f*(1-qual);
			}
			List<GameObject.PlayerDescription.BallType> typeKeys = new List<GameObject.PlayerDescription.BallType>();
			foreach (GameObject.PlayerDescription.BallType l in stat.StatType.Keys){
				typeKeys.Add (l);
			}
			foreach (GameObject.PlayerDescription.BallType l in typeKeys){
				stat.StatType[l]*=0.99f-0.4f*(1-qual);
			}
			List<int> ikeys = new List<int>();
			foreach (int l in stat.StatLand.Keys){
				ikeys.Add (l);
			}
			foreach (int l in ikeys){
				stat.StatLand[l]*=0.99f-0.4f*(1-qual);
			}
			typeKeys = new List<GameObject.PlayerDescription.BallType>();
			foreach (GameObject.PlayerDescription.BallType l in stat.StatSpecial.Keys){
				typeKeys.Add (l);
			}
			foreach (GameObject.PlayerDescription.BallType l in typeKeys){
				ikeys = new List<int>();
				foreach (int k in stat.StatSpecial[l].Keys){
					ikeys.Add (k);
				}
				foreach (int k in ikeys){
					stat.StatSpecial[l][k]*=0.99f-0.4f*(1-qual);
				}
			}
			
			// Fast and FastMedium bowlers get a stamina reference of 9; all other types get 8.
			bool fast = false;
			switch (PlayerDescriptionManager.Instance.ActiveBowlerDescription(this).Type)
			{
			case GameObject.PlayerDescription.BowlerType.Fast:
			case GameObject.PlayerDescription.BowlerType.FastMedium:
				fast = true;
				break;
			}
			// Run rate spans the bowler's last completed over plus the current over. For example,
			// 10 runs plus 4 runs from 3 valid balls gives 14/9 runs per ball, times 6, or about
			// 9.33 per over. With no completed over the rate stays 0.
			float previousOverRuns = 0;
			int MadeBalls = 0;
			if (InningStatistics[InningNumber].Bowler[Bowler.Name].Over.Count > 0) {
				previousOverRuns = InningStatistics[InningNumber].Bowler[Bowler.Name].Over[InningStatistics[InningNumber].Bowler[Bowler.Name].Over.Count-1].Runs;
				previousOverRuns += InningStatistics[InningNumber].CurrentOver.Runs;
				MadeBalls = 6 + InningStatistics[InningNumber].CurrentOver.ValidBalls;
			}
			float previousRunRate = MadeBalls > 0 ? previousOverRuns/ MadeBalls : 0;
			//now back to over percentage
			previousRunRate*=6;
			float stamina =  Bowler.Stamina/10;
			int variance =  fast ? 9 : 8;
			// Per-over run-rate threshold before the run-rate term starts to count: 6 by default,
			// 10 for T20, 14 for Slog and Beach, and 4 for Test.
			float typeMatch = 6; //if type match they can do it for longer
			if (Mode == GameMode.T20)
				typeMatch = 10;
			else if (Mode == GameMode.Slog || Mode == GameMode.Beach)
				typeMatch = 14;
			else if (Mode == GameMode.Test)
				typeMatch = 4;
			// This sums three terms. The first is the stamina distance from the reference, capped
			// at 5 and reduced by up to 25% for quality. The second is the excess run rate over
			// the threshold, clamped to 0 to 4, and it is 0 in Test. The third is the field's
			// water level capped at 1, times 2.5. Example: a fast bowler with stamina 5, qual 0.8,
			// T20 and a rate of 9.33 on a dry field gives 4*0.8 = 3.2.
			float overBased = (Math.Min(5,Math.Abs(variance-Bowler.Stamina))*(1-qual*0.25f)) + ((Mode!=GameMode.Test)?Math.Max(0,Math.Min(previousRunRate-typeMatch,4)):0)*1 + Math.Min(Field.Instance(this).AverageWater,1)*2.5f;
			// Continuing the example, (1-0.8)*20 adds 4, giving 7.2.
			overBased+=(1-qual)*20;
			// This grows with balls already bowled this over. With 3 valid balls, 1 + 0.5*0.1*0.92
			// = 1.046, which turns 7.2 into about 7.53.
			if(!TeamManager.Instance.IsCPUBowling(this))
				overBased*=1.0f + InningStatistics[InningNumber].CurrentOver.ValidBalls/6f*0.1f*(1-(0.1f*qual));
			else
				overBased*=1.0f + InningStatistics[InningNumber].CurrentOver.ValidBalls/6f*0.1f*(1-(0.1f*qual));
			// In Test, ball age beyond 30 scales the value up by as much as 50% at age 60, and by
			// more after that.
			if(Mode == GameMode.Test)
				overBased*=1f + Math.Max(0,BallAge-30)/30f * 0.5f;
			LastControl = overBased;
			InControl=false;
			return LastControl;
		}
		/// <summary>
		/// Returns 0 without a current innings. Returns 1 in Beach, Slog and HongKongSixes, or when
		/// the facing batsman has no statistics yet. Otherwise it grows toward 1 as the batsman's
		/// ball count approaches a mode- and skill-dependent target.
		/// </summary>
		public float GetSettled()
		{
			if (InSettled) 
			{
				return LastSettled;
			}
			// The flag is cleared at the end only if this call was the one that set it. Every
			// early return below clears it itself.
			bool oldVal = InSettled;
			InSettled = true;
			if (InningStatistics == null || InningNumber < 0 || InningNumber > InningStatistics.Length - 1) {
				InSettled = false;
				return 0;
			}
			if(this.Mode == GameMode.Beach || this.Mode == GameMode.Slog || this.Mode == GameMode.HongKongSixes){
				InSettled = false;
				return 1;
			}
			// The average of the pitch's spin, seam and swing scales the target ball count;
			// QuickSim fixes it at 1.
			float pitchVariation = 1;
			if(!QuickSim){
				pitchVariation = 0;
				pitchVariation+=Pitch.Instance(this).Description.Spin;
				pitchVariation+=Pitch.Instance(this).Description.Seam;
				pitchVariation+=Pitch.Instance(this).Description.Swing;
				pitchVariation/=3;
			}
			if (InningStatistics [InningNumber].Batsman.ContainsKey (Batsman [InningStatistics [InningNumber].OFacing].Name) == false) {
				InSettled = false;
				return 1;
			}
			BatsmanStatistics stat = InningStatistics [InningNumber].Batsman [Batsman [InningStatistics [InningNumber].OFacing].Name];
			float sum= 0;int sumC=0;
			// sum becomes the mean, over bowlers in BowlingOrder, of the batsman's mean shot
			// probability across all shot types. Negative probabilities are skipped as missing
			// data, and a bowler with none left is left out of the mean.
			foreach (string s in InningStatistics [InningNumber].BowlingOrder) {
				float bSum = 0; float bCount = 0;
				foreach (string t in ShotDescriptionManager.Instance.ShotList.Keys) {
					float bSum2 = stat.GetShotProbability (s, t);
					if (bSum2 >= 0) {
						bSum += bSum2;
						bCount++;
					}
				}
				if (bCount > 0) {
					bSum /= bCount;
					sum += bSum;
					sumC++;
				}
			}
			if(sumC > 0){
				sum/=sumC;
			}

			// The default strike rate is clamped to within 30 of 100 and scaled to -1..1. For
			// example, 130 gives 1 and 85 gives -0.5.
			float overPar = PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this).DefaultStrikeRate(Mode)-100;
			if(overPar<-30){
				overPar=-30;
			}
			if(overPar >30){
				overPar =30;
			}
			overPar/=30;

			float timing = Math.Min(PlayerDescriptionManager.Instance.ActiveBatsmanDescription(this).timing/100,0.95f);

			// modi is 3 when the CPU bats; for a human batsman it is 4 minus the difficulty level.
			float modi = 3;
			if(!TeamManager.Instance.IsCPUBatting(this)){
				modi = 4-((int)OptionsManager.Instance.Level);
			}
			// The multiplier truncates |(2-level)/2| to an integer. Levels 0 and 4 keep timing,
			// and levels 1 to 3 zero it.
			timing*=(int)Math.Abs((2-(int)OptionsManager.Instance.Level)/2f);

			// Target balls to settle. With modi 3, timing 0.9 and overPar 0.5 this gives 2 +
			// 12*1.1 - 1.5 = 13.7. The Test formula below gives 8 + 28*0.85 = 31.8 for the same
			// inputs.
			float setValue = (4-modi)*2+(12*(2-timing))-overPar*modi;


			if(Mode == GameMode.Test){
				setValue = (4-modi)*8+(28*(2-timing-overPar*0.5f));
			}
			else if(Mode == GameMode.OneDay){
				setValue = (4-modi)*4+(20*(2-timing))-overPar*modi;
			}
			setValue *= pitchVariation;
			// Balls faced over the target, capped at 100%, times sum, truncated to a whole
			// percent. For example, 7 of 13.7 balls is 51.1%, and times a sum of 0.6 that gives
			// 30, so res is 0.30.
			int perc1 = (int)(sum*Math.Max(0,Math.Min(1,stat.Balls/setValue)*100));
			float res = perc1/100f;
			// Shorter formats get a flat bonus: 0.1, 0.05 for T20 or 0.0125 for the other
			// limited-overs modes, each capped at 1.
			if(Mode == GameMode.Beach || this.Mode == GameMode.Slog || this.Mode == GameMode.HongKongSixes){
				res = Math.Min(1,res+0.1f);
			}
			else if(this.Mode == GameMode.T20){
				res = Math.Min(1,res+0.05f);
			}
			else if(Mode == GameMode.OneDay || Mode == GameMode.Pro40 || Mode == GameMode.Pro45){
				res = Math.Min(1,res+0.0125f);
			}
			// Ball damage is scaled by 1000 and truncated, then divided by 100, so resb is ten
			// times the damage.
			int perc2 = (int)(Ball.Instance(this).GetDamage(InningStatistics[InningNumber].Over.Count, Mode, this)*1000);
			float resb = perc2/100f;
			// Adds a base of 0.1 plus a small timing term. For example, damage 0.05 and timing 0.9
			// give 0.1*(0.5*0.9*0.2) = 0.009, so the total added is 0.109 before the cap at 1.
			res+=0.1f + (0.1f*((1-resb)*(timing)*0.2f));
			res = Math.Min(1,res);
			float val = res;
			LastSettled = val;
			if (oldVal == false && InSettled) 
			{
				InSettled = false;
			}
			return val;
		}
		/// <summary>
		/// Boundaries in the current over, or 0 when there is no current innings or no over in
		/// progress.
		/// </summary>
		public int GetBoundaries()
		{
			if (InningStatistics == null || InningNumber > InningStatistics.Length - 1) {
				return 0;
			}
			if (InningStatistics [InningNumber].CurrentOver == null) {
				return 0;
			}
			return InningStatistics[InningNumber].CurrentOver.Boundaries;
		}
		/// <summary>
		/// Runs in the current partnership, with the same zero fallbacks as GetBoundaries.
		/// </summary>
		public int GetPartnershipRuns()
		{
			if (InningStatistics == null || InningNumber > InningStatistics.Length - 1) {
				return 0;
			}
			if (InningStatistics [InningNumber].CurrentPartnership == null) {
				return 0;
			}
			return InningStatistics[InningNumber].CurrentPartnership.Runs;
		}
		/// <summary>
		/// Returns the damage times 1000, truncated to a whole number. For example, 0.0456 becomes
		/// 45. GetSettled divides this same figure by 100 before using it.
		/// </summary>
		public float GetBallDamage()
		{
			if (InningStatistics == null || InningNumber > InningStatistics.Length - 1) {
				return 0;
			}
			int value = (int)(Ball.Instance(this).GetDamage(InningStatistics[InningNumber].Over.Count, Mode, this)*1000);
			return value;
		}
	}
}
