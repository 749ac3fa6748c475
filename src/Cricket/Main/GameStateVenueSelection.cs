/*
 * Shows the venues that suit the current game mode, lets the player pick one, and then installs
 * that venue's pitch description on the game instance before moving on to the weather screen and
 * team selection. CreateMenu filters the shared pitch list by venue type and builds one flagged
 * button per venue, with option id 10 plus its position. listV keeps the venue names in the same
 * order, so a position can be turned back into a dictionary key. ProcessInput turns clicks and
 * Enter presses into paging, selection and navigation. Activating the selected venue a second
 * time, or pressing the header's OK button, calls Play. ProcessVisual draws the header, the list
 * and a hover panel of pitch properties, while ChooseRandom and Process set a venue without the
 * menu.
 */
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources.Maths;
using Microsoft.AppCenter.Crashes;
using Resources.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
	/// <summary>
	/// Menu state for venue choice; the chosen venue is held in selected as the string form of a
	/// position in listV, with "-1" meaning nothing is chosen.
	/// </summary>
	[Serializable()]
    public class GameStateVenueSelection : GameStateMenu
    {
		/// <summary>
		/// A list of all venue strings.
		/// </summary>
        private List<string> listV;
		/// <summary>
		/// The menu start index, for change pages.
		/// </summary>
        private int start = 0;
		/// <summary>
		/// The page changing control bar.
		/// </summary>
        private MenuTrackBar bar;
		/// <summary>
		/// The dictionary of available venues.
		/// </summary>
        private Dictionary<string, PitchDescription> t;
        /// <summary>
        /// Becomes true after a key press made without mouse movement and is not cleared in this
        /// class; once true, ProcessInput stops resetting _listIndex to -1 before UpdateListIndex.
        /// </summary>
        public bool lastSelect;

		/// <summary>
		/// Redefine the CreateMenu() function of GameStateMenu.
		/// </summary>
		/// <param name="onlyList">If set to <c>true</c> then only recreate the list part.</param>
        public override void CreateMenu(bool onlyList = false)
        {
            // These match the ids that ProcessInput's switch treats as paging up (0) and paging
            // down (1).
            this.scrollUp = 0;
            this.scrollDown = 1;
            if (!onlyList)
            {
                // A saved index is restored once, then set back to -1 so later rebuilds keep the
                // current highlight.
                if (this.prevIndex != -1)
                {
                    this._index = this.prevIndex;
                    this.prevIndex = -1;
                }
                this._option = new List<MenuOption>();
            }
            this._list = new List<Main.UI.MenuList>();
            this.listV = new List<string>();
            // The entries are copied into t so that removing filtered venues leaves the manager's
            // shared dictionary unchanged.
            Dictionary<string, PitchDescription> dict = PitchDescriptionManager.Instance.PitchList;
            t = new Dictionary<string, PitchDescription>();

            foreach (string k in dict.Keys)
            {
                this.t.Add(k, dict[k]);
            }
            // Keys are gathered first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws.
            List<string> hold = new List<string>();
            foreach (string k in t.Keys)
            {
                // Type 2 venues are kept for Beach, type 1 for Hong Kong Sixes and type 0 for
                // every other mode; every other key is marked for removal.
                if ((this.Parent.Mode == GameInstance.GameMode.Beach && t[k].Type != 2) || (this.Parent.Mode == GameInstance.GameMode.HongKongSixes && t[k].Type != 1 || (this.Parent.Mode != GameInstance.GameMode.Beach && this.Parent.Mode != GameInstance.GameMode.HongKongSixes && t[k].Type != 0)))
                {
                    hold.Add(k);
                }
            }
            foreach (string k in hold)
            {
                t.Remove(k);
            }
            int i = 0;
            int j = 0;
            foreach (string k in t.Keys)
            {
			// With a BUTTON_HEIGHT of 40, the third venue (j = 2) spans y 150 to 190 and gets id
			// 12; starting at 10 keeps venue ids clear of the fixed ids 0 to 3 that ProcessInput
			// handles.
			MenuOption menuOption = new MenuOption (60, 60 + j * (Main.UI.UICore.BUTTON_HEIGHT + 5), global::Utility.Graphics.OpenGL.INNER_WIDTH - 60, 60 + j * (Main.UI.UICore.BUTTON_HEIGHT + 5) + Main.UI.UICore.BUTTON_HEIGHT, k, 10 + i, false);            
                    _option.Add(menuOption);
                    menuOption.Center = false;
                    menuOption.iconSprite = "flags";
                    menuOption.iconSheet = "flags";
                    // The venue's Location in upper case names the flag animation in the "flags"
                    // sheet.
                    menuOption.iconAnimation = t[k].Location.ToUpper();
			// listV gets each name at the same position as its button, so an option id minus 10
			// indexes listV.
			listV.Add (k);
			j++;
                    i++;
            }
            // The visible window starts at the current page offset, so a rebuild after paging
            // keeps the page.
            this._first = this.start;
        }

		/// <summary>
		/// Choose a random venue for quick game.
		/// </summary>
        public void ChooseRandom()
        {
            // The two team keys are only used together, to favour venues whose location matches
            // either side.
            string bowlT = this.Parent.BattingTeam;
            string battT = this.Parent.BowlingTeam;
            List<string> venues = new List<string>();
            if(this.Parent.Mode == GameInstance.GameMode.Beach)
            {
                Dictionary<string, PitchDescription> p = PitchDescriptionManager.Instance.PitchList;
                foreach(string s in p.Keys)
                {
                    if (p[s].Type == 2)
                        venues.Add(s);
                }
            }
            else if (this.Parent.Mode == GameInstance.GameMode.HongKongSixes)
            {
                Dictionary<string, PitchDescription> p = PitchDescriptionManager.Instance.PitchList;
                foreach (string s in p.Keys)
                {
                    // Hong Kong Sixes also admits the venue whose Location is "CHI", whatever its
                    // type.
                    if (p[s].Type == 1 || p[s].Location.CompareTo("CHI") == 0)
                        venues.Add(s);
                }
            }
            else
            {
                Dictionary<string, PitchDescription> dict = PitchDescriptionManager.Instance.PitchList;
                // This local t shadows the field, so the menu's filtered dictionary is left as it
                // was.
                Dictionary<string, PitchDescription> t = new Dictionary<string, PitchDescription>();

                foreach (string k in dict.Keys)
                {
                    t.Add(k, dict[k]);
                }
                List<string> hold = new List<string>();
                foreach (string k in t.Keys)
                {
                    // In this branch the mode is neither Beach nor Hong Kong Sixes, so only the
                    // last clause can hold and only type 0 venues survive.
                    if ((this.Parent.Mode == GameInstance.GameMode.Beach && t[k].Type != 2) || (this.Parent.Mode == GameInstance.GameMode.HongKongSixes && t[k].Type != 1 || (this.Parent.Mode != GameInstance.GameMode.Beach && this.Parent.Mode != GameInstance.GameMode.HongKongSixes && t[k].Type != 0)))
                    {
                        hold.Add(k);
                    }
                }
                foreach (string k in hold)
                {
                    t.Remove(k);
                }
                // listV is replaced here, so any position stored in selected afterwards refers to
                // this list.
                this.listV = new List<string>();
                foreach (string k in t.Keys)
                {
                    this.listV.Add(k);
                }
                foreach (string s in this.listV)
                {
                    // A case-insensitive match of the venue Location against either team's
                    // Animation makes the venue a candidate.
                    if (PitchDescriptionManager.Instance.List[s].Location.ToLower().CompareTo(TeamManager.Instance.TeamList[bowlT].Animation.ToLower()) == 0 ||
                        PitchDescriptionManager.Instance.List[s].Location.ToLower().CompareTo(TeamManager.Instance.TeamList[battT].Animation.ToLower()) == 0)
                    {
                        venues.Add(s);
                    }
                }
                // When neither team matches any venue, every venue of the mode becomes a
                // candidate.
                if (venues.Count == 0)
                    foreach (string s in this.listV)
                    {
                        venues.Add(s);
                    }
            }
            MersenneTwister random = Cricket.Resources.Maths.Random.Rand;
            // For example, Next() returning 17 with 5 candidates picks index 2; with no candidates
            // Count is zero and the modulo throws DivideByZeroException.
            this.Parent.PitchDescription = PitchDescriptionManager.Instance.PitchList[venues[random.Next() % venues.Count]];
            ((PitchDescription)this.Parent.PitchDescription).Parent = this.Parent;
            Pitch.Instance(Parent).Description = Parent.PitchDescription;
            // Field generation is skipped when simulating from the start; its second argument is
            // true when Index > -1 or the instance has children.
            if (!Parent.SimulateFromStart)
		Field.Instance (Parent).Generate (Parent.PitchDescription, Parent.Index > -1 || Parent.Child.Count > 0, Parent.Mode);

            // Removing and then adding set_pitch.ss makes the sheet load again for the new pitch.
            SpritesheetManager.Instance.RemoveSpriteSheet(Game.APPFOLDER + "textures" + Game.PATH_SEPARATOR + "set_pitch.ss");
            SpritesheetManager.Instance.AddSpriteSheet(Game.APPFOLDER + "textures" + Game.PATH_SEPARATOR + "set_pitch.ss");
        }
		/// <summary>
		/// Update the specified venue string.
		/// </summary>
		/// <param name="venue">Venue.</param>
        public void Process(string venue)
        {
            // The Dictionary indexer throws KeyNotFoundException when venue is not a key of
            // PitchList.
            this.Parent.PitchDescription = PitchDescriptionManager.Instance.PitchList[venue];
            // Unlike ChooseRandom, the back-reference to the game instance is set only when
            // simulating from the start.
            if(Parent.SimulateFromStart)
            ((PitchDescription)this.Parent.PitchDescription).Parent = this.Parent;

            Pitch.Instance(Parent).Description = Parent.PitchDescription;
            if (!Parent.SimulateFromStart)
		Field.Instance (Parent).Generate (Parent.PitchDescription, Parent.Index > -1 || Parent.Child.Count > 0, Parent.Mode);
            SpritesheetManager.Instance.RemoveSpriteSheet(Game.APPFOLDER + "textures" + Game.PATH_SEPARATOR + "set_pitch.ss");
            SpritesheetManager.Instance.AddSpriteSheet(Game.APPFOLDER + "textures" + Game.PATH_SEPARATOR + "set_pitch.ss");
        }

	    #region UI
	    private string selected = "-1";
        /// <summary>
        /// Nine levels for swing, seam and spin; ProcessVisual scales each value into an index and
        /// clamps it at the last entry.
        /// </summary>
        private string[] label = new string[] { "NEGLIGIBLE", "LOW", "INSUBSTANTIAL", "BELOW AVERAGE", "AVERAGE", "ABOVE AVERAGE", "MODERATE", "HIGH", "MAXIMAL" };
        /// <summary>
        /// Three outfield speed levels, indexed the same way from Friction.
        /// </summary>
        private string[] label2 = new string[] { "SLOW","MODERATE","FAST" };
        /// <summary>
        /// Lets the first ProcessInput call build the menu, since the constructor does not.
        /// </summary>
        private bool first = true;
	    public GameStateVenueSelection() : base()
	    {
	        this.enterAnimate = false;
	    }
	    /// <summary>
	    /// Runs once per frame: it updates the hover indexes, handles list clicks, the fixed
	    /// buttons 0 to 3, then venue buttons with ids above 9.
	    /// </summary>
	    public override void ProcessInput(float ms)
	    {
	        if (first)
	        {
	            this.first = false;
                firstRun = false;
                this.CreateMenu(false);
            }
            this.UpdateOptionIndex();
            this.UpdateOptionIndexByKey();
            // Mouse movement hands control back to the pointer; a key press without movement marks
            // keyboard use.
            if (SDL.MouseMoved)
            {
                this.keyPressed = false;
            }
            else if (this.keyPressed)
            {
                this.lastSelect = true;
                this.ignoreSelect = false;
            }
            if (!this.keyPressed )
            {
                if (!this.lastSelect)
                {
                    this._listIndex = -1;
                }
                this.UpdateListIndex(0);
            }
            this.ProcessESC();
            // True for a held left button or an Enter that was not down last frame; it drives the
            // venue-button check at the end.
            bool activate = SDL.LeftButton || SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER);
            // Clicking a list row toggles it, and selected takes the row's text or goes back to
            // "-1".
            if (SDL.LeftButton && this._listIndex != -1)
            {
                SDL.Clear();
                string selectedStr = _list[_listIndex].Text;
                _list[_listIndex].Selected = !_list[_listIndex].Selected;
                if (_list[_listIndex].Selected)
                {
                    selected = selectedStr;
                }
                else
                {
                        selected = "-1";
                    }
                    CreateMenu();
            }
                else if (SDL.LeftButton && this._index != -1 && !this.keyPressed || SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER))
            {
                SDL.Clear();
                switch (this._index)
                {
                    case 0:
                        // Pages up by five rows, clamped at zero; nothing happens on the first
                        // page.
                        if (start > 0)
                        {
                            start -= 5;
                            if (start < 0)
                                start = 0;
                            bar.SetValue(start);
                    CreateMenu();
                    }
                        break;
                    case 1:
                        // Ten rows are treated as visible. For example, with bar.Max 23 and start
                        // 10, 20 < 23, so start becomes 15 and is then clamped to 13.
                        int max = 10;
                        if (start + max < bar.Max)
                        {
                            start += 5;
                            
                            if (start + max > bar.Max)
                                start = bar.Max - max;
                            bar.SetValue(start);
                    CreateMenu();
                }
                else
                            start = Math.Max(0, bar.Max - max);
                        break;
                    case 2:
                        // Confirming does nothing until a venue is selected.
                        if (selected == "-1")
                            break;
                        this.ModalRenderFadeOut(new Action(delegate ()
                        {
                            // selected parses to a position in listV, whose name is the PitchList
                            // key.
                            this.Parent.PitchDescription = PitchDescriptionManager.Instance.PitchList[listV[int.Parse(selected)]];
                            ((PitchDescription)this.Parent.PitchDescription).Parent = this.Parent;
                            Pitch.Instance(Parent).Description = Parent.PitchDescription;
                            if(Parent.SimulateFromStart)
                            ((PitchDescription)this.Parent.PitchDescription).Parent = this.Parent;
				
                            SpritesheetManager.Instance.ReloadSpritesheet(Game.APPFOLDER + "textures" + Game.PATH_SEPARATOR + "set_pitch.ss");
                            Pitch.Instance(Parent).Description = Parent.PitchDescription;
                            if (!Parent.SimulateFromStart)
					Field.Instance (Parent).Generate (Parent.PitchDescription, Parent.Index > -1 || Parent.Child.Count > 0, Parent.Mode);
                            var g = new GameStateShowWeather();
                            g.Parent = this.Parent;
                            g.Show(false, new Action(delegate ()
                            {
                                this.Parent.AddState(new GameStateTeamSelection());
                            }));
                        }));
                        // Returning skips the venue-button check below once the fade-out is
                        // queued.
                        return;
                    // Back goes to the format menu in Test mode and to the time menu in every
                    // other mode.
                    case 3:
                        this.ModalRenderFadeOut(new Action(delegate() 
                        {
                                if (this.Parent.Mode != GameInstance.GameMode.Test)
                                {
                                    this.Parent.AddState(new GameStateTimeMenu());
                    }
                    else
                    {
                                    this.Parent.AddState(new GameStateFormatMenu());
                }
                        }));
                        break;
                }
            }
            // Venue button 13 gives "3"; activating the already selected venue again calls Play,
            // then the selection is stored and the list rebuilt.
            if (this._index > 9 && activate)
            {
                string next = (this._index - 10).ToString();
                if (next == selected)
                    Play();
                selected = (this._index - 10).ToString();
                CreateMenu();
            }
        }

        /// <summary>
        /// Fades out, installs the selected venue's pitch, reloads the pitch sheet, regenerates the
        /// field unless simulating from the start, and then shows the weather before team
        /// selection.
        /// </summary>
        private void Play()
        {
            this.ModalRenderFadeOut(new Action(delegate ()
            {
                // The selected value is a list position, which indexes the venue names held in
                // listV.
                string s = listV[int.Parse(selected)];
                    this.Parent.PitchDescription = PitchDescriptionManager.Instance.PitchList[s];
                    ((PitchDescription)this.Parent.PitchDescription).Parent = this.Parent;
                    Pitch.Instance(Parent).Description = Parent.PitchDescription;
                    if (Parent.SimulateFromStart)
                        ((PitchDescription)this.Parent.PitchDescription).Parent = this.Parent;

                    SpritesheetManager.Instance.ReloadSpritesheet(Game.APPFOLDER + "textures" + Game.PATH_SEPARATOR + "set_pitch.ss");
                    Pitch.Instance(Parent).Description = Parent.PitchDescription;
                    if (!Parent.SimulateFromStart)
                        Field.Instance(Parent).Generate(Parent.PitchDescription, Parent.Index > -1 || Parent.Child.Count > 0, Parent.Mode);
                    var g = new GameStateShowWeather();
                    g.Parent = this.Parent;
                    g.Show(false, new Action(delegate ()
                    {
                        this.Parent.AddState(new GameStateTeamSelection());
                    }));
                }));
        }
	    /// <summary>
	    /// The hovered list index seen last frame, used to restart the hover timer when it changes.
	    /// </summary>
	    private int lastIdx = -1;

		/// <summary>
		/// When the current hover began; the info panel appears after one second.
		/// </summary>
		DateTime hoverStart = DateTime.Now;

	    public override void ProcessVisual(float ms, float ms2)
	    {
	        if (this.IsStateInvalid())
	        {
	            this.Parent.SkipRender();
	            return;
	        }
	        // While another state sits above this one, only a progress display is drawn.
	        if (this.Parent.State.Count > 0 && this.Parent.PeekIntoState.GetType() != typeof(GameStateVenueSelection))
	        {
					UICore.ShowProgress(0, 1, "Doing some plumbing", this.Parent.Index == -1 || Parent.Child.Count > 0);
					return;
	        }
	        else
	        {
				BackgroundManager.Instance.Draw (this);

				UIHeaderManager.Instance.ShowHeader ("SELECT VENUE", true, "BACK", true, () => {
					ForceESC ();
				}, "OK", selected != "-1", () => {
					Play ();
				},
					GameState.AnimatingOut);
				// This maps the selection back to a button id, so selected "4" highlights id 14,
				// and "-1" leaves _index at -1.
				if (this.selected != null)
				{
					this._index = int.Parse(this.selected);
					if (this._index > -1)
					{
						this._index += 10;
					}
				}
				this.RenderBase(ms);
                var f = Theme.DefaultFont;
                Size p = f.Measure("P");
                // A change of hovered row restarts the one-second timer.
                if (_listIndex != lastIdx)
                {
                    lastIdx = _listIndex;
					hoverStart = DateTime.Now;
                }
				// The property panel appears on right-click or after more than one second over the
				// same row.
				if (_listIndex != -1 && (SDL.RightButton || DateTime.Now.Subtract(hoverStart).TotalSeconds > 1))
                {
                    // When keys drive the highlight, start is subtracted from _listIndex before
                    // indexing listV; otherwise it is used as is. The widest measured value text
                    // sets the panel width; Friction 0.95 gives (0.05 * 30) = 1, "MODERATE".
                    int maxWidth = f.Measure(label2[Math.Min(label2.Length - 1, (int)(((PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].Friction) - 0.9f) * 30f))] ?? "").Width;
                    maxWidth = Math.Max(maxWidth, f.Measure(((int)(PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].OBW / 2f)).ToString() + "m").Width);
                    maxWidth = Math.Max(maxWidth, f.Measure(((int)(PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].OBH / 2f)).ToString() + "m").Width);
                    maxWidth = Math.Max(maxWidth, f.Measure(label[Math.Min(label.Length - 1, (int)((PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].Swing) / 0.375f))] ?? "").Width);
                    maxWidth = Math.Max(maxWidth, f.Measure(label[Math.Min(label.Length - 1, (int)((PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].Seam) / 0.375f))] ?? "").Width);
                    maxWidth = Math.Max(maxWidth, f.Measure(label[Math.Min(label.Length - 1, (int)((PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].Spin) / 0.375f))] ?? "").Width);
                    maxWidth = Math.Max(maxWidth, f.Measure(label2[Math.Min(label2.Length - 1, (int)(((PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].Friction) - 0.9f) * 30f))] ?? "").Width);
                    // The panel sits 30 px right of the pointer; values start 100 px in, so the
                    // width adds 110 plus a 10 px margin to the widest value.
                    int x = (int)SDL.MouseX + 30;
                    int y = (int)SDL.MouseY;
                    int x2 = x + maxWidth + 10 + 110;
                    int y2 = y + p.Height * 6 + 25;
                    // For example, y 500 with a row height of 20 gives y2 645; with INNER_HEIGHT
                    // 600 both shift up by 45, so the panel ends at the bottom edge.
                    if (y2 > OpenGL.INNER_HEIGHT)
                    {
                        y -= y2 - OpenGL.INNER_HEIGHT;
                        y2 -= y2 - OpenGL.INNER_HEIGHT;
                    }
                    UICore.DrawFrame(x, y, x2, y2, Theme.SolidDark);
                    OpenGL.SetColour(Color.Yellow);
                    x += 5;
                    Theme.DefaultFont.Render(x + 5, y + p.Height + 5, "WIDTH");
                    Theme.DefaultFont.Render(x + 5, y + p.Height * 2 + 5, "HEIGHT");
                    Theme.DefaultFont.Render(x + 5, y + p.Height * 3 + 5, "SWING");
                    Theme.DefaultFont.Render(x + 5, y + p.Height * 4 + 5, "SEAM");
                    Theme.DefaultFont.Render(x + 5, y + p.Height * 5 + 5, "SPIN");
                    Theme.DefaultFont.Render(x + 5, y + p.Height * 6 + 5, "OUTFIELD");
                    OpenGL.SetColour(Color.White);
                    // OBW and OBH are halved and truncated, so an OBW of 141 shows "70m".
                    Theme.DefaultFont.Render(x + 5 + 100, y + p.Height + 5, ((int)(PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].OBW / 2f)).ToString() + "m");
                    Theme.DefaultFont.Render(x + 5 + 100, y + p.Height * 2 + 5, ((int)(PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].OBH / 2f)).ToString() + "m");
                    // The value is shifted by 0.8 and scaled by 9 / 0.41: Swing 1.0 gives 4.39, so
                    // index 4, "AVERAGE"; Swing 1.21 gives 9, which is clamped to 8, "MAXIMAL".
                    Theme.DefaultFont.Render(x + 5 + 100, y + p.Height * 3 + 5, label[Math.Min(label.Length - 1, (int)((PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].Swing - 0.8f) * (label.Length / 0.41f)))] ?? "");
                    Theme.DefaultFont.Render(x + 5 + 100, y + p.Height * 4 + 5, label[Math.Min(label.Length - 1, (int)((PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].Seam - 0.8f) * (label.Length / 0.41f)))] ?? "");
                    Theme.DefaultFont.Render(x + 5 + 100, y + p.Height * 5 + 5, label[Math.Min(label.Length - 1, (int)((PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].Spin - 0.8f) * (label.Length / 0.41f)))] ?? "");
                    // Outfield uses the same 9 / 0.41 scale but indexes the three-entry label2:
                    // Friction 0.9 gives 2.19, so index 2, "FAST".
                    Theme.DefaultFont.Render(x + 5 + 100, y + p.Height * 6 + 5, label2[Math.Min(label2.Length - 1, (int)(((PitchDescriptionManager.Instance.List[listV[keyPressed ? _listIndex - start : _listIndex]].Friction) - 0.8f) * (label.Length / 0.41f)))] ?? "");
                }
                ShowBackButton();
                RenderCursor();
                RenderBack(ms);
            }
            // The fade-in advances only when the venue screen itself was drawn; the earlier
            // returns skip it.
            this.ProcessFadeIn();

        }
	    #endregion
	}
}
