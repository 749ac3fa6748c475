/*
 * Saves and loads squads, meaning lists of player keys, as text files in a squads folder named
 * after the active profile. A type of 0 makes it a save screen listing every slot; any other type
 * makes it a load screen listing only slots whose header names the same team. CreateMenu tops the
 * folder up to 20 slot files, reads each .sv header and fills files (path to header) and names
 * (list index to path). ProcessInput and the track bar scroll a 10-row window over that list and
 * track the selected slot as a string index. ProcessSave, ProcessLoad and ProcessErase then read
 * or write the slot that names maps the selection to, and the squad list passed to the constructor
 * is loaded into in place.
 */
namespace Cricket.Main
{
    using Cricket.Main.UI;
    using Cricket.Resources.Strings;
    using Cricket.Utility;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using global::Utility.Graphics;
    using global::Utility.Input;

    /// <summary>
    /// Manages saving in-game data
    /// </summary>
    [Serializable]
    public class GameStateSquadManagement : GameStateMenu
    {
        /// <summary>
        /// Callback for erasing
        /// </summary>
        public void ProcessErase()
        {
            // Erasing turns the slot back into a one-line EMPTY file; any failure sets error to 1,
            // which ProcessVisual shows as a message.
            try
            {
                StreamWriter stream = new StreamWriter(names[int.Parse(selected)]);
                stream.WriteLine("EMPTY");
                stream.Close();
            }
            catch (Exception e)
            {
                error = 1;
            }
            // Clearing the selection and setting files to null makes CreateMenu rescan the folder,
            // so the erased slot's new header shows.
            selected = "-1";
            files = null;
            CreateMenu();
        }

        /// <summary>
        /// Maps each listed slot's full path to its first line, which is the text shown in the
        /// list.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> files;
        /// <summary>
        /// Maps a list index (0, 1, 2 … in the order slots were added) to the slot path, which is
        /// what selected is resolved against.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> names;
        /// <summary>
        /// Index of the first slot shown in the 10-row window, moved by the arrow buttons and the
        /// track bar.
        /// </summary>
        private int start;
        /// <summary>
        /// Selected slot index as a string; "-1" means nothing is selected and is what the SAVE and
        /// LOAD buttons are built against.
        /// </summary>
        private string selected = "-1";
        private MenuTrackBar bar, _bar;
        /// <summary>
        /// Callback for none
        /// </summary>
        public void ProcessNone() { }

        /// <summary>
        /// Callback for saving
        /// </summary>
        public void ProcessSave()
        {
            try
            {
                // Writes to the slot file that names maps the selected list index to, in the
                // per-profile folder CreateMenu creates.
                StreamWriter stream = new StreamWriter(names[int.Parse(selected)]);
                // The header line begins with the team name and " - ", so CreateMenu can recover
                // the team by splitting on '-'. The rest records the game mode id and the save
                // time padded as HH:MM, and each player key follows on its own line.
                stream.WriteLine(team + " - " + GameInstance.GAME_MODE_ID[(int)Parent.Mode] + " @ " + DateTime.Now.ToShortDateString() + " - " + Strings.Pad(DateTime.Now.Hour, 2) + ":" + Strings.Pad(DateTime.Now.Minute, 2));
                for (int i = 0; i < selected2.Count; i++)
                    stream.WriteLine(selected2[i]);
                stream.Close();
            }
            catch (Exception e)
            {
                error = 1;
            }
            // The screen closes only when the save succeeded; on error it stays open showing the
            // message.
            if (error == 0) Parent.RemoveState();
        }

        /// <summary>
        /// Callback for loading
        /// </summary>
        public void ProcessLoad()
        {
            try
            {
                FastFileReader reader = new FastFileReader(names[int.Parse(selected)]);
                // Skips the header line; only the following lines are player keys.
                reader.ReadLine();
                List<string> loaded = new List<string>();
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    // Keys no longer found in PlayerDescriptionManager's list are dropped rather
                    // than loaded.
                    if (Main.GameObject.PlayerDescriptionManager.Instance.List.ContainsKey(line))
                    {
                        loaded.Add(line);
                    }
                }
                reader.Close();
                // selected2 is the list the caller passed in, so clearing and refilling it hands
                // the loaded squad back to the caller. This happens only after the whole file was
                // read, so a failed read leaves the list unchanged.
                selected2.Clear();
                selected2.AddRange(loaded);
            }
            catch (Exception e)
            {
                error = 1;
            }
            if (error == 0) Parent.RemoveState();
        }
        /// <summary>
        /// 0 selects save behaviour; any other value selects load behaviour with team filtering.
        /// </summary>
        public int type;
        /// <summary>
        /// Creates a menu
        /// </summary>
        /// <param name="onlyList">Only list</param>
        public override void CreateMenu(bool onlyList = false)
        {
            // Scroll arrow state is reset on every rebuild.
            scrollUp = 0;
            scrollDown = 1;

            if (!onlyList)
            {
                _option = new List<MenuOption>();
                // Up and down arrow buttons use ids 0 and 1, which ProcessInput maps to scrolling.
                _option.Add(new MenuOptionImage(OpenGL.INNER_WIDTH - 40 - 12, 60, OpenGL.INNER_WIDTH - 40 + 12, 85, 0,
                    false, "gui", "gui", "up"));
                _option.Add(new MenuOptionImage(OpenGL.INNER_WIDTH - 40 - 12, OpenGL.INNER_HEIGHT - 80, OpenGL.INNER_WIDTH - 40 + 12, OpenGL.INNER_HEIGHT - 55, 1,
                    false, "gui", "gui", "down"));
                int xPos = OpenGL.INNER_WIDTH / 2 - 52;
                if (type == 0)
                {
                     // Only one action button is built: SAVE (id 2) when type is 0, otherwise LOAD
                     // (id 3), and either is passed whether nothing is selected.
                     _option.Add(new MenuOption(xPos, OpenGL.INNER_HEIGHT - 30 - Theme.SmallBottomBorder, xPos + 100, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder,
                        "SAVE", 2, (selected.CompareTo("-1") == 0)));
                    xPos += 105;
                }
                else
                {
                    _option.Add(new MenuOption(xPos, OpenGL.INNER_HEIGHT - 30 - Theme.SmallBottomBorder, xPos + 100, OpenGL.INNER_HEIGHT - Theme.SmallBottomBorder,
                        "LOAD", 3, (selected.CompareTo("-1") == 0)));
                    xPos += 105;
                }
            }

            // The folder is read only when files is null, which happens on the first build and
            // after an erase; scrolling and selection reuse the cached maps.
            if (files == null)
            {
                if (!Directory.Exists(Game.WriteFolder + Game.APPFOLDER + "squads" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_')))
                {
                    Directory.CreateDirectory(Game.WriteFolder + Game.APPFOLDER +
                        "squads" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_'));
                }

                DirectoryInfo info = new DirectoryInfo(Game.WriteFolder + Game.APPFOLDER +
                    "squads" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_'));
                FileInfo[] list = info.GetFiles();

                // Tops the folder up to at least 20 files by writing squad0 upward, skipping
                // squadN.sv files that already exist.
                if (list.Length < 20)
                {
                    // Tops the folder up to at least 20 files. For example, with squad0.sv to
                    // squad16.sv present (17 files), i runs past the existing names and writes
                    // squad17, squad18 and squad19, stopping once made reaches 3.
                    for (int i = 0, made = 0; made < (20 - list.Length); i++)
                    {
                        string path = Game.WriteFolder + Game.APPFOLDER +
                            "squads" + Game.PATH_SEPARATOR + GameObject.ProfileManager.Instance.ActiveProfile.Name.Replace(' ', '_') + Game.PATH_SEPARATOR +
                            "squad" + i + ".sv";
                        if (File.Exists(path)) continue;
                        StreamWriter stream = new StreamWriter(path);
                        stream.WriteLine("EMPTY");
                        stream.Close();
                        made++;
                    }
                    list = info.GetFiles();
                }

                files = new Dictionary<string, string>();
                names = new Dictionary<int, string>();
                for (int i = 0; i < list.Length; i++)
                {
                    // Only .sv files become slots; other files in the folder count towards the 20
                    // but are not listed.
                    if (list[i].Extension.CompareTo(".sv") == 0)
                    {
                        string p = list[i].FullName;
                        FastFileReader reader = new FastFileReader(p);
                        string l = reader.ReadLine();
                        reader.Close();

                        // The team is the header text before the first '-'. An empty slot's team
                        // is therefore EMPTY, and in load mode such a slot is listed only if team
                        // is EMPTY as well.
                        string t = l.Split('-')[0].Trim();
                        if (type == 0 || team == t)
                        {
                            files.Add(p, l);
                            // files.Count - 1 is the index just used, so names holds the indices 0
                            // to n-1 in the order slots were added.
                            names.Add(files.Count - 1, p);
                        }
                    }
                }
            }

            _list = new List<MenuList>();
            int j = 0, k = 0, count = 10;
            // Height of each of the 10 rows: the area between the top at 90 and the bottom margin
            // of 55 is split into ten parts, minus a 10-pixel gap that the row step adds back.
            float ph = (float)(OpenGL.INNER_HEIGHT - 90 - 55) / count - 10;
            foreach (string n in files.Keys)
            {
                // j counts every slot and k only the visible rows, so slot start+k is drawn in row
                // k.
                if (j >= start && j < start + count)
                {
                    MenuList list = new MenuList(35,
                        (int)(58 + k * (ph + 10)),
                        OpenGL.INNER_WIDTH - 60,
                        (int)(58 + (k + 1) * (ph + 10) - 2), files[n], k, false);
                        list.Center = false;
                    // Rows whose slot index equals the parsed selected value are drawn as
                    // selected.
                    if (j == int.Parse(selected)) list.Selected = true;
                    _list.Add(list);
                    k++;
                }
                j++;
            }
            _first = start;
            _list = _list;
        }

        /// <summary>
        /// The squad being saved or the list that receives a loaded squad; it is the caller's list
        /// object.
        /// </summary>
        private List<string> selected2 = new List<string>();
        private string team = "";
        /// <summary>
        /// Constructor
        /// </summary>
        public GameStateSquadManagement(int type, List<string> selected, string team) : base()
        {
            enterAnimate = false;
            // The constructor builds the menu at once, so the folder is prepared and scanned when
            // the screen is created.
            this.selected2 = selected;
            this.team = team;
            this.type = type;
            this.selected = "-1";
            CreateMenu();
        }

        /// <summary>
        /// Processes input
        /// </summary>
        /// <param name="ms">Time</param>
        public override void ProcessInput(float ms)
        {
            if (error == 0)
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();

                // When the mouse has not moved, the keyboard drives selection: the highlighted row
                // becomes the selected slot, offset by start.
                if (SDL.MouseMoved)
                {
                    keyPressed = false;
                }
                else
                {
                    _listIndex = _listIndex;
                    selected = _listIndex == -1 ? "-1" : (start + _listIndex).ToString();
                    if (keyPressed)
                    {
                        // On a key press the menu is rebuilt with onlyList set to true when the
                        // highlighted option changed, so in that case only the list rows are
                        // rebuilt.
                        CreateMenu(_index != prevIndex);
                    }
                }
                UpdateListIndex(0);
            }

            ProcessESC();

            // A click on a row toggles that slot's selection; clicking the selected row again
            // clears it back to "-1".
            if (((SDL.LeftButton && _listIndex != -1 && error == 0)))
            {
                SDL.Clear();
                string s = _list[_listIndex].Text;
                _list[_listIndex].Selected = !_list[_listIndex].Selected;
                if (_list[_listIndex].Selected)
                    selected = (start + _listIndex).ToString();
                else
                    selected = "-1";
                CreateMenu();
                // Returning here stops the same click from also triggering a button below.
                return;
            }

            if ((((SDL.LeftButton && _index != -1 && !keyPressed))) ||
                (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                if (error == 0)
                {
                    SDL.Clear();
                    switch (_index)
                    {
                        case 0:
                            // Each scroll step moves the track bar too, so it stays in step with
                            // start.
                            if (start > 0) { start--; bar.SetValue(start); CreateMenu(); } break;
                        case 1:
                            int count = 10;
                            // Scrolling down stops once the last slot is visible; with 20 slots,
                            // start can reach at most 10.
                            if (start + count < files.Count) { start++; bar.SetValue(start); CreateMenu(); } break;
                        case 2:
                            ProcessSave();
                            break;
                        case 3:
                            ProcessLoad(); break;
                        case 4:
                            // Id 4 fades the screen out and then pops it.
                            ModalRenderFadeOut(new System.Action(() => { Parent.RemoveState(); })); break;
                        case 5:
                            GameState state5 = new GameStateDialog("WARNING!",
                                "Are you sure you want to erase this squad?",
                                ProcessErase, ProcessNone, true);
                            state5.Parent = Parent;
                            Parent.State.Push(state5);
                            // Pushes an erase confirmation and drives it in a local loop that
                            // handles input, drawing and events until it is no longer on top of
                            // the stack; this call returns only after the dialog has run
                            // ProcessErase or ProcessNone.
                            while (Parent.PeekIntoState == state5)
                            {
                                OpenGL.Init2D();
                                state5.ProcessInput(ms);
                                state5.ProcessVisual(ms, ms);
                                OpenGL.Update();
                                OpenGL.Stop2D();
                                SDL.Update();
                                UICore.DoEvents();
                            }
                            break;
                    }
                    return;
                }
            }
            // While an error is shown, the rest of the input is locked, and any click clears the
            // error.
            if ((((SDL.LeftButton && error != 0))))
            {
                SDL.Clear();
                error = 0;
            }
        }

        /// <summary>
        /// Processes visual components
        /// </summary>
        /// <param name="ms">Time</param>
        /// <param name="ms2">Time overlay</param>
        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            // While another state sits on top of the stack, this screen draws only a progress
            // notice instead of itself.
            if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateSquadManagement))
            {
                UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0);
                return;
            }

            Main.GameObject.BackgroundManager.Instance.Draw(this);

            UIHeaderManager.Instance.ShowHeader("SELECT A SQUAD FILE", true, null, false);

            UICore.DrawWindow(20, 50, OpenGL.INNER_WIDTH - 20, OpenGL.INNER_HEIGHT - 45, null);

            RenderBase(ms);

            int count = 10;
            if (bar == null)
            {
                // The track bar is created once, with a range from 0 to the number of slots known
                // at that time and a window of 10 rows.
                bar = new MenuTrackBar(OpenGL.INNER_WIDTH - 40 - 12, 90, OpenGL.INNER_WIDTH - 40 + 12, OpenGL.INNER_HEIGHT - 85,
                    0, files.Keys.Count, 0, count);
            }
            _bar = bar;
            int res = bar.Update();
            // Dragging the bar returns the new first visible index, or -1 when unchanged, and the
            // list is rebuilt from it.
            if (res != -1)
            {
                start = res;
                CreateMenu();
            }
            bar.Draw();

            // Error code 1, set by a failed save, load or erase, is the only code with a message.
            if ((((error != 0))))
            {
                switch (error)
                {
                    case 1:
                        string tmp = "An error occurred.";
                        UICore.ShowMessage(tmp, Color.White); break;
                }
            }

            ShowBackButton();
            RenderCursor();
            RenderBack(ms);

            ProcessFadeIn();
        }
    }
}
