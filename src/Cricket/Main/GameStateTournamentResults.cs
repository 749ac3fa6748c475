/*
 * Lists each stored tournament result as a non-interactive row with alternating backgrounds, and
 * can export the results to a CSV file. Each entry in Parent.TournamentResult is "match:result"
 * text, and it may be prefixed by a series name and '@'. For display, the series prefix is dropped
 * and team Animation codes are swapped for their Abbrev. ProcessInput builds the menu on its first
 * call, then switches on fixed option indexes for scrolling, for closing back to the tournament
 * view and for exporting. The export outcome is kept in error until any click or key press
 * dismisses it.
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
	/// Game state tournament results menu.
	/// </summary>
	[Serializable()]
	public class GameStateTournamentResults : GameStateMenu
	{
		private int pool;
		private int start;
		private float[][][] Point;
		private float timer;
		private MenuTrackBar bar;
		/// <summary>
		/// Page size for scrolling. Right stops once start reaches the result count minus this
		/// value.
		/// </summary>
		public int Max
		{
			get
			{
				return 10;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Cricket.Main.GameStateTournamentResults"/> class.
		/// </summary>

		public GameStateTournamentResults()
		{
			// Menu building is deferred to the first ProcessInput through firstRun, because
			// CreateMenu reads Parent. An error of -1 means no export message is showing.
			shouldAnimate = false;
			enterAnimate = false;
			firstRun = true;
			error = -1;
			start = 0;
		}

		public override void CreateMenu(bool onlyList = false)
		{
			_option = new List<MenuOption>();
			int y = 60;
			int i = 0;
			for (int p = 0; p < Parent.TournamentResult.Count; p++)
			{
				string result = Parent.TournamentResult[p];
				string series = null;
				// Text before '@' is the series and is discarded. Every team's Animation code in
				// the rest of the text is then replaced by its Abbrev.
				if (result.IndexOf("@") != -1)
				{
					series = result.Split('@')[0];
					result = result.Split('@')[1];

					foreach (string k in TeamManager.Instance.TeamList.Keys)
					{
						result = result.Replace(TeamManager.Instance.TeamList[k].Animation, TeamManager.Instance.TeamList[k].Abbrev);
					}
				}
				// The ':' between match and result becomes "||". The parity of i alternates the
				// row background: even rows are white and odd rows are gray.
				_option.Add(new UI.MenuOption(60, y, Graphics.OpenGL.INNER_WIDTH - 60, y + UICore.BUTTON_HEIGHT, result.Replace(":", "||"), -1, true) { forceFont = Theme.DefaultFont75, forceNoHighlight = true, overrideBackground = i % 2 == 0 ? System.Drawing.Color.White : System.Drawing.Color.Gray, overrideColor = System.Drawing.Color.White , Center = false});
				y += UICore.BUTTON_HEIGHT + 5;
				i++;
			}


		}

		/// <summary>
		/// Process inputs
		/// </summary>
		public override void ProcessInput(float ms)
		{
			if (firstRun)
			{
				firstRun = false;
				pool = Parent.FindFirstPool();
				CreateMenu();
			}
			//Dismiss the export message
			if (error != -1)
			{
				if ((SDL.MouseClicked || SDL.KeyPressed))
				{
					error = -1;
				}
				return;
			}
			UpdateOptionIndex();
			ProcessESC();
			if (SDL.LeftButton)
			{
				if (_index != -1)
				{
					SDL.Clear();
					switch (_index)
					{
						case 3://Left

							if (start > 0)
							{
								start--;
							}
							bar.SetValue(start);
							CreateMenu();
							break;
						case 4://Right
							string name = Parent.GetPoolName(pool);
							int y = Graphics.OpenGL.INNER_HEIGHT - 75 - 35;
							int h = 125;
							int max = this.Max;
							// For example, with 25 results and Max 10, start can go up to 15.
							if(start < Parent.TournamentResult.Count - Max)
							{
								start++;
							}
							bar.SetValue(start);
							CreateMenu();
							break;
						case 5:
							// After this state is popped, the state revealed beneath it is treated
							// as a GameStateTournamentView and flagged as faded.
							ModalRenderFadeOut(() =>
							{
								Parent.RemoveState();
								(Parent.PeekIntoState as GameStateTournamentView).faded = true;
							});
							break;
						case 15:
							// Any exception from Export is caught here: error becomes 1 and the
							// message is logged. Success sets error to 0.
							try {
								Export();
								error = 0;
							}catch(Exception eX)
							{
								error = 1;
								GameInstance.NOPLn(eX.Message);
							}
							break;
					}
				}
			}
		}

		public void Export()
		{
			// The file name holds the short date with '/' replaced by '-'. A second export on the
			// same date therefore overwrites the same file, since StreamWriter(path) truncates it.
			string path = Game.WriteFolder + "reports" + Game.PATH_SEPARATOR + "tournament_results-" + DateTime.Now.ToShortDateString().Replace("/", "-") + ".csv";
			Game.EnsureFolderExists(path);
			System.IO.StreamWriter file = new System.IO.StreamWriter(path);
			try
			{
			file.WriteLine("Team1,Team2,Result");
			int i = 0, count = 0, countN = 0;
			
			// Each entry is split at ':' into the match and the result, and the match is split
			// around " vs ". For example, "X vs Y:X won" is written as "X,Y,X won".
			for (int p = 0; p < Parent.TournamentResult.Count; p++)
			{
				string match = Parent.TournamentResult[p].Split(':')[0];
				string left = match.Substring(0, match.IndexOf(" vs "));
				string right = match.Substring(match.IndexOf(" vs ") + 4);
				string result = Parent.TournamentResult[p].Split(':')[1];
				file.WriteLine(left + "," + right + "," + result);
				
			}
			}
			finally
			{
				// The writer is closed even when a write throws, and the exception still reaches
				// ProcessInput's catch.
				file.Close();
			}
		}

		/// <summary>
		/// Render element stages
		/// </summary>
		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}
			if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateTournamentResults))
			{
				UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0, false, false);
				return;
			}
			BackgroundManager.Instance.Draw(this);
			UIHeaderManager.Instance.ShowHeader("RESULTS", true, "Back", true, () => {
				ForceESC();
			}, animateOut: GameState.AnimatingOut);
			Graphics.OpenGL.SetColour(System.Drawing.Color.White);
			// With no results, a centered notice is drawn above an empty list.
			if (Parent.TournamentResult.Count == 0)
			{
				string status = "No match results yet.";
				Graphics.OpenGL.SetColour(System.Drawing.Color.White);
				Font font = Theme.DefaultFont;
				font.Render(Graphics.OpenGL.INNER_WIDTH / 2 - font.Measure(status).Width / 2, Graphics.OpenGL.INNER_HEIGHT / 2 + font.Measure(status).Height / 2, status);
			}
			
			RenderBase(ms);
			ShowBackButton();
			RenderCursor();
			RenderBack(ms);
			ProcessFadeIn();
		}


	}
}
