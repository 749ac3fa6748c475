/*
 * Draws a per-innings partnership scorecard, with one row per batting pair, a three-part runs bar
 * and a footer of overs, score and extras. ProcessInput picks the latest innings on its first
 * call, builds the previous and next buttons through CreateMenu, and moves iIdx within bounds on
 * clicks. ProcessVisual reads iIdx to snapshot that innings' partnerships when firstRun is set.
 * Both methods set firstRun again whenever the innings changes. Escape either pops this state or
 * switches to bowler selection, depending on what else is on the state stack.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using OpenTK.Graphics.ES11;
using Resources.Fonts;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	/// <summary>
	/// A menu state whose shared iIdx selects the innings shown, and whose list p holds the rows
	/// drawn for it.
	/// </summary>
	[Serializable]
	public class GameStatePartnershipScorecard : GameStateMenu
	{
		/// <summary>
		/// Rebuilt only while firstRun is true, so a partnership that changes in the meantime is
		/// not seen until the innings is switched.
		/// </summary>
		protected List<PartnershipStatistics> p;
		/// <summary>
		/// Milliseconds gathered toward the next step of prob; reset to 0 on each innings change.
		/// </summary>
		public float timer = 0;
		/// <summary>
		/// A scale factor from 0 to 1 applied to the drawn run counts and bar widths.
		/// </summary>
		public float prob = 0;
		bool firstRun2 = true;
		/// <summary>
		/// Stays -1 until the first ProcessInput call, so that call must run before ProcessVisual
		/// reads InningStatistics[iIdx].
		/// </summary>
		private int iIdx = -1;
		
		public GameStatePartnershipScorecard () : base()
		{
			this.allowInHeader = true;
			ReverseRender = true;
			firstRun = true;
			enterAnimate = false;
			shouldAnimate = false;
			this.allowInHeader = true;
		}
		
		public override void CreateMenu (bool onlyList = false)
		{
			// Clamps to the last array slot and then steps back past null innings, stopping at 0;
			// a split match forces the upper bound to 1.
			int maxIndex = Parent.InningNumber;
			while (maxIndex >= Parent.InningStatistics.Length) {
				--maxIndex;
			}
			while (maxIndex > 0 && Parent.InningStatistics[maxIndex] == null) {
				--maxIndex;
			}
			if (Parent.IsSplit && Parent.SplitCount > 0) {
				maxIndex =  1;
			}
			string name = iIdx != -1 ?Parent.InningStatistics[iIdx].Team1  : "Has not started.";
			_option = new List <UI.MenuOption>();
			if (maxIndex>0) {
				// Previous is enabled only when iIdx > 0 and next only when iIdx < maxIndex; no
				// buttons are added when only innings 0 exists.
				AddMultioptionButton (155, 8, OpenGL.INNER_WIDTH-190+35, UIHeader.HEADER_HEIGHT-8, 0, (iIdx > 0),1,(iIdx < maxIndex), null, null, null, 9999);
			}
		}
		
		public override void ProcessInput (float ms)
		{
			
			int maxIndex = Parent.InningNumber;
			while (maxIndex >= Parent.InningStatistics.Length) {
				--maxIndex;
			}
			while (maxIndex > 0 && Parent.InningStatistics[maxIndex] == null) {
				--maxIndex;
			}
			// id keeps the clamped index from before the split override, so a split match starts
			// on the latest recorded innings rather than on 1.
			int id = maxIndex;
			if (Parent.IsSplit && Parent.SplitCount > 0) {
				maxIndex =  1;
			}
			
			if (firstRun2) {
				iIdx = id;
				CreateMenu ();
				firstRun2 = false;
			}
			
			UpdateOptionIndex ();
			// A GameStateEndOfMatch or GameStateMatchState anywhere on the stack, or more than two
			// states with a GameStateMenu subclass among them, pops this state; any other stack
			// replaces it with bowler selection.
			ProcessESC (true, null, () => {
				
				GameState[] gss = Parent.State.ToArray ();
				
				bool found = false;
				for (int i = 0; i < gss.Length; i++) {
					if (gss[i].GetType () == typeof(GameStateEndOfMatch) || gss[i].GetType () == typeof(GameStateMatchState)) {
						found = true;
					}
				}
				
				bool found2 = false;
				for (int i = 0; i < gss.Length; i++) {
					if (gss[i].GetType ().IsSubclassOf (typeof(GameStateMenu))) {
						found2 = true;
					}
				}
				
				if ((gss.Length > 2 & found2) || found) {
					Parent.RemoveState ();
				} else {
					SwitchState (true, new GameStateChooseBowler ());
				}
				
			});
			
			if (SDL.LeftButton) {
				if (_index != -1) {
					SDL.Clear (false);
					// Option 0 steps back and option 1 steps forward; each one resets the
					// animation and sets firstRun so that ProcessVisual reloads the rows.
					switch (_index) {
					case 0:
						if (iIdx > 0) {
							timer = 0;
							prob = 0;
							iIdx--;
							firstRun = true;
							CreateMenu (false);
						}
						break;
					case 1:
						if (iIdx < maxIndex) {
							timer = 0;
							prob = 0;
							iIdx++;
							firstRun = true;
							CreateMenu (false);
						}
						break;
					default:
						break;
					}
				}
			}
		}
		
		protected static Colour select = new Colour (0f, 0.69f, 0.73f, 0.5f);
		protected static Colour light2 = new Colour (0.3f, 0.3f, 0.4f, 0.8f);
		protected static Colour dark2 = new Colour (0.1f, 0.1f, 0.15f, 0.8f);
		
		protected static Colour light = new Colour (0.35f, 0.35f, 0.35f, 0.75f);
		protected static Colour dark = new Colour (0.15f, 0.15f, 0.2f, 0.75f);
		
		public override void ProcessVisual (float ms, float ms2)
		{
			// Each time more than 11 ms has gathered, prob grows by 0.025 plus its square root,
			// for example 0, then 0.025, then about 0.183, and it is capped at 1.
			timer += ms;
			if (timer > 11) {
				timer -= 11.111111f;
				
				prob += 0.025f + (float)Math.Sqrt (prob);
				if (prob > 1) {
					prob = 1;
				}
			}
			// Set to 1 after the step on every frame, so the scaled counts and bars below draw at
			// full size.
			prob = 1;
			if (fadedOut) {
				return;
			}
			
			// While another state sits on top of this one, only a progress notice is shown and
			// nothing else is drawn.
			if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType () != typeof(GameStatePartnershipScorecard)) {
				UICore.ShowProgress (0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) & !Parent.QuickSim);
				return;
			}

			BackgroundManager.Instance.Draw (this);

			global::Resources.Fonts.Font font = Theme.DefaultFont;
			string team1 = Parent.InningStatistics[iIdx].Team1;
			Team batstat = TeamManager.Instance.TeamList[team1];
			Colour team = new Colour (0.05f, 0.31f, 0.38f,0.6f);


			UIHeaderManager.Instance.ShowHeader (team1, true, "BACK", true, () => {
				ForceESC();
			}, null, false, null, GameState.AnimatingOut);

			
			if (firstRun) {
				// A copy of the completed partnerships, plus the live one only when both of its
				// batter names are non-empty.
				p = new List<PartnershipStatistics> ();
				for (int i = 0; i < Parent.InningStatistics[iIdx].Partnership.Count; i++) {
					p.Add (Parent.InningStatistics[iIdx].Partnership[i]);
				}

				PartnershipStatistics ps = Parent.InningStatistics[iIdx].CurrentPartnership;
				if (ps.Batter1.Length != 0 && ps.Batter2.Length != 0) {
					p.Add (Parent.InningStatistics[iIdx].CurrentPartnership);
				}
				
				firstRun = false;
			}

			int maxRuns = 0;
			for (int i = 0; i < p.Count; i++) {
				if (p[i].Runs > maxRuns) {
					maxRuns = p[i].Runs;
				}
			}
			if (maxRuns == 0) {
				maxRuns = 1;
			}
			
			// nameMax ends as the right edge of the widest full "A / B" label plus 30, and actMin
			// as the smallest x where a right-aligned "runs (balls)" text starts, so the bars fit
			// between them.
			int nameMax = int.MinValue;
			int actMin = int.MaxValue;
			// Seeded with one letter, so with no rows actDim still has a height for rowHits and
			// the footer windows.
			Size actDim = font.Measure ("A");
			
			for (int i = 0; i < p.Count; i++) {
				
				string name = p[i].Batter1;
				string name2 = p[i].Batter2;
				
				string n = name + " / " + name2;
				if (Parent.InningStatistics[iIdx].Batsman[name].HowOut.Length == 0 && Parent.InningStatistics[iIdx].Batsman[name2].HowOut.Length == 0) {
					n += "*";
				}
				actDim = font.Measure (n);

				if (30 + actDim.Width > nameMax) {
					nameMax = 30 + actDim.Width;
				}
				
				string a = p[i].Runs.ToString () + " (" + p[i].Balls.ToString () + ")";
				actDim = font.Measure (a);
				
				if (OpenGL.INNER_WIDTH - 30 - actDim.Width < actMin) {
					actMin = OpenGL.INNER_WIDTH - 30 - actDim.Width;
				}
			}
			

			// After the loop actDim holds the last measured size. As an example, a 20-pixel font
			// height on a 480-pixel inner height gives min(40, (480-110)/11 = 33) = 33, which fits
			// eleven rows.
			int rowHits = Math.Min (actDim.Height + 20, (OpenGL.INNER_HEIGHT-40-70) / 11);
			
			// Offsets the whole table down by 10; it is undone after the loop, and each row's own
			// translates net to zero.
			GL.Translate (0, 10, 0);
			for (int i = 0; i < p.Count; i++) {
				if (i % 2 == 0) {
					// The row spans from 44 + i*rowHits to 42 + (i+1)*rowHits, a band of rowHits -
					// 2 pixels, with colours alternating by row.
					UICore.DrawRowAlternate (20, 44 + rowHits + ((i - 1) * rowHits), OpenGL.INNER_WIDTH - 20, 42 + rowHits + (i * rowHits));
				} else {
					UICore.DrawRowPrimary (20, 44 + rowHits + ((i - 1) * rowHits), OpenGL.INNER_WIDTH - 20, 42 + rowHits + (i * rowHits));
				}
				
				OpenGL.SetColour (Color.White);
				string name = p[i].Batter1;
				string name2 = p[i].Batter2;
				
				// A name with more than one word keeps only the first letter of its first word, so
				// "Ab Cd Ef" becomes "A Cd Ef"; a one-word name is left whole.
				string[] q = name.Split (' ');
				if (q.Length > 1) {
					name = q[0][0]+"";
					for (int j = 1; j < q.Length; j++) {
						name = name + " " + q[j];
					}
				}
				q = name2.Split (' ');
				if (q.Length > 1) {
					name2 = q[0][0]+"";
					for (int j = 1; j < q.Length; j++) {
						name2 = name2 + " " + q[j];
					}
				}
				
				string n = name + " / " + name2;
				// The asterisk marks a row where both batters have no dismissal text.
				if (Parent.InningStatistics[iIdx].Batsman[p[i].Batter1].HowOut.Length == 0 && Parent.InningStatistics[iIdx].Batsman[p[i].Batter2].HowOut.Length == 0) {
					n += "*";
				}
				
				GL.Translate (0, -5, 0);
				OpenGL.SetColour (Color.White);
				Theme.DefaultFont.Render (25, 40 + rowHits + i * rowHits, n, false);
				
				
				// Runs are scaled by prob and truncated, while balls are always shown in full.
				string a = ((int)(p[i].Runs*prob)).ToString () + " (" + p[i].Balls.ToString () + ")";
				actDim = font.Measure (a);
				
				Theme.DefaultFont.Render (OpenGL.INNER_WIDTH - 30 - actDim.Width, 40 + rowHits + i * rowHits, a, false);
				

				// gx is not used below; the bars start at nameMax + 12.
				int gx = nameMax + 11;
				
				GL.Translate (0, 2, 0);
				if (p[i].Runs > 0) {
					// Fractions of the partnership's runs scored in singles, in twos, and in
					// everything else. For example, 50 runs with 20 singles and 10 twos give 0.4,
					// 0.2 and 0.4, and a 200-pixel span gives segments 80, 40 and 80 wide.
					float wSing = p[i].Runs1 > 0 ? (float)p[i].Runs1 / (float)p[i].Runs : 0;
					float wDubs = p[i].Runs2 > 0 ? (float)p[i].Runs2 / (float)p[i].Runs : 0;
					int left = (p[i].Runs - (p[i].Runs2+p[i].Runs1));
					float wbnds = ((float)left) / (float)p[i].Runs;
					
					wSing *= prob;
					wDubs *= prob;
					wbnds *= prob;
					
					// Yellow singles segment; each later segment starts one pixel further right to
					// leave a gap, which the +13 and +14 offsets below carry.
					UICore.DrawProgress (nameMax + 12, 17 + rowHits + i * rowHits,
					                           nameMax + 12 + (int)((wSing * (actMin - nameMax - 24))),
					                           37 + rowHits + i * rowHits + 5,
					                           Colour.Yellow);
					OpenGL.SetColour (Color.White);
					if (p[i].Runs1 > 0) {
						// The count is centred over the segment: the midpoint of its two x edges,
						// minus half the text width.
						Theme.DefaultFont.Render ((nameMax + 12 + nameMax + 12 + (int)((wSing * (actMin - nameMax - 24)))) / 2 - font.Measure ((p[i].Runs1).ToString () + "").Width / 2, 
						                          37 + rowHits + i * rowHits, ((int)(p[i].Runs1*prob)).ToString ()+ "", false);
					}
					
					UICore.DrawProgress (nameMax + 13 + (int)((wSing * (actMin - nameMax - 24))), 
					                           17 + rowHits + i * rowHits,
					                           nameMax + 13 + (int)((wSing * (actMin - nameMax - 24))) + (int)((wDubs * (actMin - nameMax - 24))),
					                           37 + rowHits + i * rowHits + 5,
					                           Colour.IndianRed);
					OpenGL.SetColour (Color.White);
					if (p[i].Runs2 > 0) {
						Theme.DefaultFont.Render (
							(nameMax + 13 + (int)((wSing * (actMin - nameMax - 24))) + nameMax + 12 + (int)((wSing * (actMin - nameMax - 24))) + (int)((wDubs * (actMin - nameMax - 24)))) / 2 - font.Measure (((int)((p[i].Runs2*prob))).ToString () + "").Width / 2,
							37 + rowHits + i * rowHits, ((int)((p[i].Runs2*prob))).ToString () + "", false);
					}
					
					UICore.DrawProgress (nameMax + 14 + (int)((wSing * (actMin - nameMax - 24))) + (int)((wDubs * (actMin - nameMax - 24))),
					                           17 + rowHits + i * rowHits,
					                           nameMax + 14 + (int)((wSing * (actMin - nameMax - 24))) + (int)((wDubs * (actMin - nameMax - 24))) + (int)((wbnds * (actMin - nameMax - 24))),
					                           37 + rowHits + i * rowHits + 5,
					                           Colour.DarkGreen);
					OpenGL.SetColour (Color.White);
					if (left > 0) {
						Theme.DefaultFont.Render (
							(nameMax + 14 + (int)((wSing * (actMin - nameMax - 24))) + (int)((wDubs * (actMin - nameMax - 24))) + nameMax + 12 + (int)((wSing * (actMin - nameMax - 24))) + (int)((wDubs * (actMin - nameMax - 24))) + (int)((wbnds * (actMin - nameMax - 24)))) / 2 - font.Measure (((int)(left*prob)).ToString () + "").Width / 2, 
						37 + rowHits + i * rowHits, ((int)(left*prob)).ToString () + "", false);
					}
				}
				
				// These two translates undo the +2 before the bars and the -5 before the text, so
				// each row starts from the same offset.
				GL.Translate (0, -2, 0);
				GL.Translate (0, 5, 0);
				
				
			}
			GL.Translate (0, -10, 0);
			// Together with the +5 after the footers, this brings the frame's net translation back
			// to zero before the base UI is drawn.
			GL.Translate (0, -5, 0);

			GL.Disable (All.Blend);
			// Overs go in a window at the bottom left, the score at the bottom right and extras in
			// the centre, each sized from its measured text width.
			string footerText = "OVERS " + Parent.InningStatistics[iIdx].Summary (-1);

			UICore.DrawWindow (20, OpenGL.INNER_HEIGHT - 15 - actDim.Height, 30 + font.Measure (footerText).Width, (OpenGL.INNER_HEIGHT - 10));
			OpenGL.SetColour (Color.Yellow);
			Theme.DefaultFont.Render (25, OpenGL.INNER_HEIGHT - 14, footerText, false);
			
			footerText = "SCORE " + Parent.InningStatistics[iIdx].Runs + "/" + Parent.InningStatistics[iIdx].Wickets;

			UICore.DrawWindow (OpenGL.INNER_WIDTH - 20 - font.Measure (footerText).Width-10, OpenGL.INNER_HEIGHT - 15 - actDim.Height, (OpenGL.INNER_WIDTH - 20), (OpenGL.INNER_HEIGHT - 10));
			OpenGL.SetColour (Color.Yellow);
			Theme.DefaultFont.Render (OpenGL.INNER_WIDTH - 20 - font.Measure (footerText).Width-5, OpenGL.INNER_HEIGHT - 14, footerText, false);
			footerText = "EXTRAS " + Parent.InningStatistics[iIdx].Extras+" (WD "+Parent.InningStatistics[iIdx].Wides+", NB "+Parent.InningStatistics[iIdx].NoBalls+", B "+Parent.InningStatistics[iIdx].Byes+", LB "+Parent.InningStatistics[iIdx].LegByes+")";

			UICore.DrawWindow ((OpenGL.INNER_WIDTH/2-font.Measure (footerText).Width/2) - 5, OpenGL.INNER_HEIGHT - 15 - actDim.Height, (OpenGL.INNER_WIDTH/2+font.Measure (footerText).Width/2) + 5, (OpenGL.INNER_HEIGHT - 10));
			OpenGL.SetColour (Color.Yellow);
			Theme.DefaultFont.Render (OpenGL.INNER_WIDTH/2-font.Measure (footerText).Width/2, OpenGL.INNER_HEIGHT - 14, footerText, false);
			
			GL.Translate (0, 5, 0);
			// Base menu items, the cursor and the back control are drawn last, over the table,
			// before the fade-in advances.
			RenderBase (ms);
			OpenGL.SetColour (Color.White);
			RenderCursor ();
			RenderBack (ms);
			
			ProcessFadeIn ();
			

			
		}
	}
}
