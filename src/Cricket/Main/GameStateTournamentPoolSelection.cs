/*
 * Shows every team as a clickable row grouped by pool letter, and lets the player move teams
 * between pools before fixtures are generated. CreateMenu sorts the pool keys and builds one
 * option per team, with text "name||pool", so ProcessInput can split the text to recover both.
 * Clicking a row moves that team from Parent.TeamList's current pool to the next pool letter,
 * wrapping around, and then rebuilds the list. The header's OK button is enabled only while every
 * pool holds the same number of teams. Next then generates fixtures and pushes the control
 * selection state.
 */
using System;
using System.Collections.Generic;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.States;
using Cricket.Main.UI;
using Resources.Fonts;
using Utility;
using Utility.Graphics;
using Graphics = Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	/// <summary>
	/// Game state tournament pool selection menu.
	/// </summary>
	[Serializable()]
	public class GameStateTournamentPoolSelection : GameStateMenu
	{

		private int start;
		private UI.MenuTrackBar bar;
		/// <summary>
		/// Initializes a new instance of the <see cref="Cricket.Main.GameStateTournamentPoolSelection"/> class.
		/// </summary>


		public GameStateTournamentPoolSelection()
		{
			enterAnimate = false;

			CreateMenu();
		}

		/// <summary>
		/// Checks whether every pool holds the same number of teams.
		/// </summary>
		bool AllPoolsHaveSameNumberOfTeams()
		{
			// -1 means no pool has been seen yet, so the first pool sets the reference count. For
			// example, pools holding 4, 4 and 3 teams return false at the third pool. An empty
			// TeamList returns true.
			int teams = -1;
			foreach(string p in Parent.TeamList.Keys)
			{
				int numTeams = Parent.TeamList[p].Keys.Count;
				if(teams != -1 && numTeams != teams)
				{
					return false;
				}
				teams = numTeams;
			}
			return true;
		}

		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<UI.MenuOption>();
			_list = new List<MenuList>();
			if (Parent != null)
			{
				int idx = 1;
				int count = 0;
				int NB = 0;

				int sy = 58;
				int svy = 10;
				float rectangleHeight = (float)(Graphics.OpenGL.INNER_HEIGHT - 90 - 55) / svy - 10f;
				//sort pools
				string[] teams = new string[Parent.TeamList.Keys.Count];
				Parent.TeamList.Keys.CopyTo(teams, 0);
				// Exchange sort of the pool keys in ascending order, so pool A's rows come before
				// B's whatever order the dictionary yields. For example, keys "B","A" are swapped
				// to "A","B".
				for (int i = 0; i < teams.Length; i++)
				{
					for (int j = i + 1; j < teams.Length; j++)
					{
						if (teams[j].CompareTo(teams[i]) < 0) //ascending ordering
						{
							string tmp = teams[j];
							teams[j] = teams[i];
							teams[i] = tmp;
						}
					}
				}
				foreach (string pool in teams)
				{
					

					//teams in that pool:
					foreach (string name in Parent.TeamList[pool].Keys)
					{
						// NB keeps counting across pools, so rows stack in one continuous column.
						// The "||" joined text is what ProcessInput splits apart to find the team
						// and its pool.
						_option.Add(new MenuOption(60, 60 + NB * (UICore.BUTTON_HEIGHT + 5), Graphics.OpenGL.INNER_WIDTH - 60, 60 + NB * (UICore.BUTTON_HEIGHT + 5) + UICore.BUTTON_HEIGHT, name + "||" + pool, NB, false) { Center = false, iconSprite = "flags", iconSheet = "flags", iconAnimation = TeamManager.Instance.TeamList[name].Animation.ToUpper() });
						sy = sy + (int)rectangleHeight + 10;
						idx++;
						NB++;
					}
					
				}
				int numTeamsPerPool = Parent.TournamentTeams / Parent.TournamentPools;
				bool canGenerate = false;
				for (int i = 0; i < Parent.TournamentPools; i++)
				{
					string pool = ((char)(i + 65)).ToString();
					if (Parent.TeamList[pool].Keys.Count != numTeamsPerPool)
					{
						canGenerate = true;
						break;
					}
					
				}
			}
		}

		/// <summary>
		/// Process inputs
		/// </summary>
		public override void ProcessInput(float ms)
		{
			// If the list is empty, for example because Parent was still null when the constructor
			// called CreateMenu, it is built here.
			if (_option.Count == 0)
			{
				CreateMenu();
			}

			UpdateOptionIndex();
			// Update the index
			UpdateListIndex();
			ProcessESC();
			// Enter
			if (SDL.LeftButton)
			{
				if (_index != -1)
				{
					SDL.Clear();

					// The pool letter is turned into an index by subtracting 65 ('A'), and the
					// index is advanced modulo the pool count. For example, with 3 pools, "C"
					// gives 2, then 0, which is "A".
					string[] split = _option[_index].Text.Split(new string[] { "||" }, StringSplitOptions.None);
					string name = split[0].Trim();
					string teamPool = split[1].Trim();
					//move the team to the next pool
					int next = teamPool[0] - 65;
					next = (next + 1) % Parent.TournamentPools;
					string nextPool = ((char)(next + 65)).ToString();

					// With a single pool, the next pool equals the current one and nothing moves.
					// The team is added to the new pool before it is removed from the old one,
					// because the added value is read from the old pool's entry.
					if (nextPool != teamPool)
					{
						Parent.TeamList[nextPool].Add(name, Parent.TeamList[teamPool][name]);
						Parent.TeamList[teamPool].Remove(name);
					}
					// Rebuild so each row's text carries the team's new pool.
					CreateMenu();

				}
				
			}

		}

		public void Next()
		{

			// Fixtures are generated only once the fade-out completes, and then the control
			// selection state is pushed.
			ModalRenderFadeOut(()=> { 
				Parent.GenerateFixtures(Parent.SeriesGames);
				Parent.AddState(new GameStateTournamentControlSelection());
			});

		}
		public override void ProcessVisual(float ms, float ms2)
		{

			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}
			// While another state sits on top of the stack, a progress placeholder is drawn
			// instead of this menu.
			if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateTournamentPoolSelection))
			{
				UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0, false, false);
				return;
			}
			BackgroundManager.Instance.Draw(this);
			// OK is clickable only when all pools are equal in size.
			UIHeaderManager.Instance.ShowHeader("TOURNAMENT POOLS", true, "Back", true, () => {
				ForceESC();
			}, "OK", AllPoolsHaveSameNumberOfTeams(), () =>
			{
				Next();
			}, animateOut: GameState.AnimatingOut);
			RenderBase(ms);
			ShowBackButton();
			RenderCursor();
			RenderBack(ms);
			ProcessFadeIn();
		}


	}
}
