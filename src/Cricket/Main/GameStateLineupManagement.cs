/*
 * Menu state that lists the active profile's saved lineup files and lets the player pick one. It
 * can then save the current player list into that file, load player ids back from it, or overwrite
 * it with "EMPTY". CreateMenu scans the lineups folder, caching each file's header line in files
 * and its path by row number in names, and builds a page of up to ten rows. ProcessInput turns
 * clicks and Enter into a selected row and dispatches on the option index, while ProcessVisual
 * draws the menu. Save and load pop the state, and any failure sets error to 1, which shows a
 * message until the next click.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;

namespace Cricket.Main
{
	#region GameState
	/// <summary>The lineup management menu state.</summary>
	[System.Serializable()] public class GameStateLineupManagement : Cricket.Main.GameStateMenu
	{
		#region Members
		/// <summary>Options files</summary>
		Dictionary<string, string> files;
		/// <summary>List of file names</summary>
		Dictionary<int, string> names;
		/// <summary>
		/// Absolute row number of the first visible list row; the up and down options change it by
		/// one.
		/// </summary>
		int start;
		/// <summary>Bar</summary>
		Cricket.Main.UI.MenuTrackBar bar;
		List<Cricket.Main.UI.MenuList> menu;
		/// <summary>type.</summary>
		public int type;
		/// <summary>
		/// Selected absolute row kept as a string and parsed with int.Parse to index names; "-1"
		/// means no row is selected.
		/// </summary>
		string selected = "-1";
		string team = "";

		/// <summary>
		/// Player ids. The list passed to the constructor is stored by reference, so ProcessLoad's
		/// Clear and Add change the caller's own list, and ProcessSave writes its contents.
		/// </summary>
		List<string> selected2 = new List<string>();

		#endregion
		#region Constructor
		/// <summary>Default creator.</summary>
		public GameStateLineupManagement(int type, List<string> selected, string team) : base()
		{
			enterAnimate = false;
			this.selected2 = selected;
			this.team = team;
			this.type = type;
			this.selected = "-1";
			// Building the menu here scans the lineups folder and may create placeholder files
			// before the state is first shown.
			this.CreateMenu();
		}
		#endregion
		#region Methods
		/// <summary>Process.</summary>
		public void ProcessErase()
		{
			try
			{
				// The selected row is looked up in names; a row that is not there throws and is
				// reported through error. The file is reduced to the single line "EMPTY", which
				// CreateMenu later reads as its header.
				StreamWriter w = new StreamWriter(names[int.Parse(selected)]);
				w.WriteLine("EMPTY");
				w.Close();
			}
			catch (Exception ex)
			{
				error = 1;
				global::Resources.Logs.LogManager.Instance.AddException(ex);
			}

			selected = "-1";
			// Clearing the cache makes CreateMenu reread the folder so the erased slot's new
			// header is listed.
			files = null;
			CreateMenu();
		}
		/// <summary>Process.</summary>
		public void ProcessNone()
		{
		}
		/// <summary>Process.</summary>
		public void ProcessSave()
		{
			try
			{
				int index = int.Parse(selected);
				// Without a cached path the file is named from the row, e.g. selected "3" gives
				// lineup3.sv in the profile's folder.
				string path = names != null && names.ContainsKey(index) ? names[index] : Game.WriteFolder + Game.APPFOLDER + "lineups" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_') + Game.PATH_SEPARATOR + "lineup" + selected + ".sv";
				StreamWriter w = new StreamWriter(path);
				// Header line: team, mode id, date and zero-padded time, e.g. hour 9 becomes "09".
				// Text before the first '-' is what CreateMenu compares with team when filtering
				// for loading.
				w.WriteLine(team + " - " + GameInstance.GAME_MODE_ID[(int)Parent.Mode] + " @ " + System.DateTime.Now.ToShortDateString() + " - " + Resources.Strings.Strings.Pad(System.DateTime.Now.Hour, 2, '0') + ":" + Resources.Strings.Strings.Pad(System.DateTime.Now.Minute, 2, '0'));
				// Go through the players
				for (int i = 0; i < selected2.Count; i++)
				{
					w.WriteLine(selected2[i]);
				}
				w.Close();
			}
			catch (Exception ex)
			{
				error = 1;
				global::Resources.Logs.LogManager.Instance.AddException(ex);
			}
			// The state is popped whether or not the write succeeded.
			Parent.RemoveState();
		}
		/// <summary>Process.</summary>
		public void ProcessLoad()
		{
			try
			{
				// Allowed ids: human-controlled teams use unlocked players, others all players; a
				// non-empty squad replaces both.
				List<string> top = GameObject.TeamManager.Instance.Controls[team] == GameObject.TeamManager.Control.HUMAN_PLAYER ? GameObject.TeamManager.Instance.TeamList[team].UnlockedPlayers : GameObject.TeamManager.Instance.TeamList[team].Players;
				if (GameObject.TeamManager.Instance.TeamList[team].Squad != null && GameObject.TeamManager.Instance.TeamList[team].Squad.Count > 0)
				{
					top = GameObject.TeamManager.Instance.TeamList[team].Squad;
				}

				Utility.FastFileReader r = new Utility.FastFileReader(names[int.Parse(selected)]);
				// Skips the header line.
				r.ReadLine();
				selected2.Clear();
				while (!r.EndOfStream)
				{
					string lineread = r.ReadLine();
					// Only ids known to the player description list and in the allowed set are
					// kept, in file order, so other ids are dropped.
					if (GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(lineread) && top.Contains(lineread))
						selected2.Add(lineread);
				}
				r.Close();
			}
			catch (Exception ex)
			{
				error = 1;
				global::Resources.Logs.LogManager.Instance.AddException(ex);
			}
			Parent.RemoveState();
		}
		/// <summary>Method to get valid menu options.</summary>
        public override void CreateMenu(bool onlyList = false)
		{
			scrollUp = 0;
			scrollDown = 1;

			if (!onlyList)
			{
				// Option indexes assigned here are 0 up, 1 down, 2 save or 3 load, and 5 erase;
				// ProcessInput switches on these numbers.
				_option = new List<Cricket.Main.UI.MenuOption>();
				// Player Manual - up
				_option.Add(new Cricket.Main.UI.MenuOptionImage(global::Utility.Graphics.OpenGL.INNER_WIDTH - 40 - 12, 60, global::Utility.Graphics.OpenGL.INNER_WIDTH - 40 + 12, 85, 0, false, "gui", "gui", "up"));
				// Player Manual - Down
				_option.Add(new Cricket.Main.UI.MenuOptionImage(global::Utility.Graphics.OpenGL.INNER_WIDTH - 40 - 12, global::Utility.Graphics.OpenGL.INNER_HEIGHT - 80, global::Utility.Graphics.OpenGL.INNER_WIDTH - 40 + 12, global::Utility.Graphics.OpenGL.INNER_HEIGHT - 55, 1, false, "gui", "gui", "down"));

				// Buttons are 100 wide with a 5 pixel gap, so the pair spans from 102 left of
				// centre to 103 right of it.
				int x = global::Utility.Graphics.OpenGL.INNER_WIDTH / 2 - 102;
				if (type == 0)
				{
					_option.Add(new Cricket.Main.UI.MenuOption(x, global::Utility.Graphics.OpenGL.INNER_HEIGHT - 30 - Cricket.Main.UI.Theme.SmallBottomBorder, x + 100, global::Utility.Graphics.OpenGL.INNER_HEIGHT -  Cricket.Main.UI.Theme.SmallBottomBorder, "SAVE", 2, selected.CompareTo("-1") == 0));
					x += 105;
				}
				else
				{
					_option.Add(new Cricket.Main.UI.MenuOption(x, global::Utility.Graphics.OpenGL.INNER_HEIGHT - 30 - Cricket.Main.UI.Theme.SmallBottomBorder, x + 100, global::Utility.Graphics.OpenGL.INNER_HEIGHT - Cricket.Main.UI.Theme.SmallBottomBorder, "LOAD", 3, selected.CompareTo("-1") == 0));
					x += 105;
				}
				_option.Add(new Cricket.Main.UI.MenuOption(x, global::Utility.Graphics.OpenGL.INNER_HEIGHT - 30 - Cricket.Main.UI.Theme.SmallBottomBorder, x + 100, global::Utility.Graphics.OpenGL.INNER_HEIGHT - Cricket.Main.UI.Theme.SmallBottomBorder, "ERASE", 5, selected.CompareTo("-1") == 0));
			}

			// files is null on the first call and after an erase; otherwise the cached list is
			// reused, so paging does not reread the disk.
			if (files == null)
			{
				if (!System.IO.Directory.Exists(Game.WriteFolder + Game.APPFOLDER + "lineups" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_')))
					System.IO.Directory.CreateDirectory(Game.WriteFolder + Game.APPFOLDER + "lineups" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_'));

				DirectoryInfo d = new DirectoryInfo(Game.WriteFolder + Game.APPFOLDER + "lineups" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_'));
				FileInfo[] Files = d.GetFiles();

				// Fewer than 20 files tops the folder up by writing placeholders named lineupN from
				// zero, skipping any name that already exists.
				if (Files.Length < 20)
				{
					// The count includes every file in the folder. For example, 17 files with
					// lineup0 and lineup1 already present writes lineup2, lineup3 and lineup4.
					for (int i = 0, made = 0; made < (20 - Files.Length); i++)
					{
						string placeholder = Game.WriteFolder + Game.APPFOLDER + "lineups" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_') + Game.PATH_SEPARATOR + "lineup" + i.ToString() + ".sv";
						if (File.Exists(placeholder))
							continue;
						StreamWriter w = new StreamWriter(placeholder);
						w.WriteLine("EMPTY");
						w.Close();
						made++;
					}

					// Lists again so the new placeholders are included.
					Files = d.GetFiles();
				}

				files = new Dictionary<string, string>();
				names = new Dictionary<int, string>();

				for (int i = 0; i < Files.Length; i++)
				{
					if (Files[i].Extension.CompareTo(".sv") == 0)
					{
						string path = Files[i].FullName;
						Utility.FastFileReader r = new Utility.FastFileReader(path);
						string read = r.ReadLine();
						r.Close();
						// Placeholders give the team name "EMPTY". When saving (type 0) every file
						// is listed; otherwise only files whose header team matches are listed, so
						// empty slots are hidden.
						string teamName = read.Split('-')[0].Trim();
						if (type == 0 || team == teamName)
						{
							files.Add(path, read);
							// Rows are numbered 0, 1, 2 in the order files are added; the drawing
							// loop below counts rows while walking files.Keys.
							names.Add(files.Count - 1, path);
						}
					}
				}
			}

			_list = new List<Cricket.Main.UI.MenuList>();
			int row = 0;
			int column = 0;
			int perpage = 10;
			// Row height: for example, an INNER_HEIGHT of 545 gives (400 / 10) - 10 = 30 pixels,
			// plus a 10 pixel gap per row.
			float size = ((global::Utility.Graphics.OpenGL.INNER_HEIGHT - 90 - 55) / (float)perpage) - 10;
			// Add the slides
			foreach (string name in files.Keys)
			{
				// row is the absolute index, and column is the on-screen slot from 0 to 9 used for
				// the y position.
				if (row >= start && row < (start + perpage))
				{
					Cricket.Main.UI.MenuList l = new Cricket.Main.UI.MenuList(35, 58 + (int)((column) * (size + 10)) , (global::Utility.Graphics.OpenGL.INNER_WIDTH - 60), 58 + ((int)((column + 1) * (size + 10))) - 2, files[name], column);
					l.Center = false;
					// Because selected holds the absolute row, the highlight stays on the same
					// file after paging.
					if (row == int.Parse(selected))
					{
						l.Selected = true;
					}
					_list.Add(l);
					column++;
				}
				row++;
			}
			_first = start;
			menu = this._list;
            
		}
		/// <summary>Process input.</summary>
		public override void ProcessInput(float ms)
		{
			// Navigation is ignored while the error message is showing.
			if (error == 0)
			{
				this.UpdateOptionIndex();
				this.UpdateOptionIndexByKey();
				this.UpdateListIndex();

				if (global::Utility.Input.SDL.MouseMoved)
				{
					keyPressed = false;
				}
				else
				{
					menu = this._list;

					// Rebuild only the list when the option index has changed.
					if (keyPressed)
					{
						// _listIndex is the on-page slot, so the absolute row is start plus slot,
						// e.g. start 4 and slot 2 give "6".
						selected = _listIndex == -1 ? "-1" : (start + _listIndex).ToString();
						CreateMenu(_index != prevIndex);
					}
				}
			}
			// Update from ESC key, do not pop from list, don't check for nestes key menus (FALSE)
			this.ProcessESC();

			if (global::Utility.Input.SDL.LeftButton && _listIndex != -1 && error == 0)
			{
				global::Utility.Input.SDL.Clear();
				
				// Toggle the selected state
				_list[_listIndex].Selected = !_list[_listIndex].Selected;
				// Determine the selected state
				if (_list[_listIndex].Selected)
				{
					// Toggling makes a second click on the same row clear the selection.
					selected = (start + _listIndex).ToString();
				}
				else
				{
					selected = "-1";
				}
				
				// It will update the option
				this.CreateMenu(false);
				return;
			}

			// Enter only acts on the frame it goes down, because its previous state must be up.
			if (((global::Utility.Input.SDL.LeftButton && _index != -1 && !keyPressed) || 
                (global::Utility.Input.SDL.Key(global::Utility.Input.SDL.SDLK_ENTER) && !global::Utility.Input.SDL.OldKey(global::Utility.Input.SDL.SDLK_ENTER))))
			{
				if (error == 0)
				{
					global::Utility.Input.SDL.Clear();
					switch (this._index)
					{
						case (0):
							if (start > 0)
							{
								start--;
								if (bar != null)
									bar.SetValue(start);
								CreateMenu();
							}
							break;
						case (1):
							int perpage = 10;
							// Scrolling down stops once the last row is visible, e.g. 12 files
							// allow start up to 2.
							if (start + perpage < files.Count)
							{
								start++;
								if (bar != null)
									bar.SetValue(start);
								CreateMenu();
							}
							break;
						case (2):
							this.ProcessSave();
							break;
						case (3):
							this.ProcessLoad();
							break;
						case (5):
							// Erasing is confirmed in a dialog that runs ProcessErase on confirm
							// and ProcessNone on cancel.
							GameState d = new GameStateDialog("WARNING!", "Are you sure you want to erase this lineup?", new GameStateDialog.ProcessFunction(this.ProcessErase), new GameStateDialog.ProcessFunction(this.ProcessNone), true);
							d.Parent = Parent;
							Parent.State.Push(d);
							break;
						case (4):
							ModalRenderFadeOut(() => {
								Parent.RemoveState();
							});
							break;
					}
					return;
				}
			}
			// Any click while the error is shown dismisses it.
			if (global::Utility.Input.SDL.LeftButton && error != 0)
			{
				global::Utility.Input.SDL.Clear();
				error = 0;
			}
		}
		/// <summary>Process.</summary>
		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}
			// When another type of state, such as the erase dialog, is on top of the parent's
			// stack, only a progress indicator is drawn.
			if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateLineupManagement))
			{
				UI.UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0));
				return;
			}
			// Draw background scene
			GameObject.BackgroundManager.Instance.Draw(this);
			// Draw frame
			Cricket.Main.UI.UIHeaderManager.Instance.ShowHeader("SELECT A LINEUP FILE");
			// Render the menu frame and options
			this.RenderBase(ms);

			switch (error)
			{
				case 1:
					// The whole screen is darkened, then a 50 pixel high window is drawn across
					// the middle.
					global::Utility.Graphics.OpenGL.DrawBox(0, 0, global::Utility.Graphics.OpenGL.INNER_WIDTH, global::Utility.Graphics.OpenGL.INNER_HEIGHT, Cricket.Main.UI.Theme.Darkest);
					string message = "An error occurred.";
					global::Resources.Fonts.Font f = Cricket.Main.UI.Theme.DefaultFont;
					Size d = f.Measure(message);
					Cricket.Main.UI.UICore.DrawWindow(50, (global::Utility.Graphics.OpenGL.INNER_HEIGHT / 2) - 25, (global::Utility.Graphics.OpenGL.INNER_WIDTH - 50), (global::Utility.Graphics.OpenGL.INNER_HEIGHT / 2) + 25);
					global::Utility.Graphics.OpenGL.SetColour(Color.White);
					// The message is centred horizontally from its measured width.
					f.Render((global::Utility.Graphics.OpenGL.INNER_WIDTH / 2) - (d.Width / 2), (global::Utility.Graphics.OpenGL.INNER_HEIGHT / 2) + (d.Height / 2), message);

					break;
			}

            

			this.ShowBackButton();
			this.RenderCursor();
			// Render back
			this.RenderBack(ms);
			this.ProcessFadeIn();
        }
		#endregion
    }
	#endregion
}
