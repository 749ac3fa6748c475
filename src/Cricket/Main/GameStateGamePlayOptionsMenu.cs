/*
 * Builds and runs the gameplay options screen, a menu whose buttons step or toggle values on the
 * shared OptionsManager instance. CreateMenu reads the current option values to lay out a column
 * of left/right selector rows, and ProcessInput maps the selected option id to a change on that
 * instance. Every change is written to the options file straight away, and the menu is then
 * rebuilt so labels and arrow states show the new value. The constructor pairs tutorial ids with
 * help text, and ProcessVisual draws the screen each frame and shows any pending tutorial.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cricket.Main
{
    [Serializable()]
    public class GameStateGamePlayOptionsMenu : GameStateMenu
    {
        /// <summary>
        /// Label tables indexed by the integer values stored in OptionsManager; the step handlers
        /// keep those values within 0 to Length - 1 so a lookup such as LEVEL[(int)Level] stays in
        /// range.
        /// </summary>
        static string[] SPEED = { "GLACIAL", "VERY SLOW", "SLOW", "NORMAL", "FAST", "VERY FAST", "LIGHTNING" };
        /// <summary>
        /// Public, so other code can turn a stored PitchVariation into its label; index 0 is the
        /// flattest and the last index (8) the hardest.
        /// </summary>
        public static string[] VARIATIONS = { "PANCAKE", "A ROAD", "FLAT", "DRY", "NORMAL", "SPICEY", "DEVILISH", "NIGHTMARE", "UNPLAYABLE" };
        public static string[] DETERIORATION = { "MINIMAL", "SLIGHT", "NORMAL", "CRUMBLY", "MAXIMUM" };
        public static string[] LEVEL = { "BEGINNER", "EASY", "NORMAL", "HARD", "PRO", "DYNAMIC" };
        static string[] SIM = { "SLOW", "NORMAL", "FAST" };
        static string[] BATTING = { "STANDARD", "CONE" };
        static string[] SCORE = { "AUSTRALIAN", "ENGLISH" };
        static string[] INTERVAL = { "INTERVAL", "INNING", "DAY", "SUMMARY" };
        static string[] TILT_CONTROLS = { "OFF", "FULL", "SIDE", "TAP" };
        static string[] STICK_CONTROLS = { "RIGHT", "LEFT" };

        /// <summary>
        /// Sets up the tutorial data and then builds the button list once, so the menu has options
        /// before the first frame is drawn.
        /// </summary>
        public GameStateGamePlayOptionsMenu()
        {
            // Parallel to tutorialText: the entry at position i here is the id for the text at
            // position i there, so both lists must keep the same length and order. The value -1
            // pairs with the first-visit welcome text, and 9000 to 9003 are the same ids passed as
            // the last argument to the four selector rows in CreateMenu.
            tutorialIndex = new List<int>
            {
                -1,
                9000,
                9001,
                9002,
                9003
            };
            
            tutorialText = new List<string>
            {
                "Looks like this is your first time here. Let's go through the settings so you have the best experience.",
                "Dynamic difficulty adjusts to how you play. If you struggle, it'll get easier and vice versa.",
                "Overrides the default pitch characteristics. Useful for when you want to play on a bunsen burner or a road.",
                "More deterioration will cause more rough to form, making the pitch unpredictable.",
                "Flip the control sticks for right and left handed players.",
            };
            // Called last so both tutorial lists are filled before any buttons exist.
            CreateMenu();
        }

        /// <summary>
        /// Rebuilds the whole option list from the current OptionsManager values; every input
        /// handler calls it after a change, because each row's label text and arrow-enabled flags
        /// are read only at creation time.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            // A saved selection in prevIndex is restored once and then cleared to -1, so later
            // rebuilds keep the current _index instead of jumping back.
            if (prevIndex != -1)
            {
                _index = prevIndex;
                prevIndex = -1;
            }
            // Starting from an empty list means a rebuild never leaves duplicate rows behind.
            _option = new List<Cricket.Main.UI.MenuOption>();
            // Top of the first row, chosen to centre a block of four rows (three row-plus-padding
            // steps and one final button height) inside the area left after 20-pixel margins. For
            // example, with INNER_HEIGHT 720, BUTTON_HEIGHT 60 and BUTTON_PADDING 10: 20 + 680 / 2
            // - (3 * 70 + 60) / 2 = 20 + 340 - 135 = 225.
            int y = 20 + (global::Utility.Graphics.OpenGL.INNER_HEIGHT - 40) / 2 - (3 * (Main.UI.UICore.BUTTON_HEIGHT + Main.UI.UICore.BUTTON_PADDING) + Main.UI.UICore.BUTTON_HEIGHT) / 2;
            int sx = Main.UI.UICore.BUTTON_WIDTH * 2 + Main.UI.UICore.BUTTON_PADDING * 3 + 50;
            #region Cricket
            
            #region 1p
            // Difficulty row: option id 5 steps down and is enabled only when Level is above 0, id
            // 6 steps up and is enabled only below the last LEVEL index (5). The shown value is
            // the LEVEL label for the current level, and 9000 links the row to its tutorial entry.
            AddMultioptionButton(35, y, global::Utility.Graphics.OpenGL.INNER_WIDTH - 35, y + Main.UI.UICore.BUTTON_HEIGHT, 5, (int)Main.GameObject.OptionsManager.Instance.Level > 0, 6, (int)Main.GameObject.OptionsManager.Instance.Level < LEVEL.Length - 1, "DIFFICULTY", LEVEL[(int)Main.GameObject.OptionsManager.Instance.Level], null, 9000);
            // Each row moves the cursor down by one button height plus padding, so the four rows
            // stack evenly from the centred start.
            y += Main.UI.UICore.BUTTON_HEIGHT + Main.UI.UICore.BUTTON_PADDING;

            // Pitch variation row, ids 14 and 15, enabled within 0 to 8 to match the VARIATIONS
            // table and the bounds checks in the 14/15 handlers.
            AddMultioptionButton(35, y, global::Utility.Graphics.OpenGL.INNER_WIDTH - 35, y + Main.UI.UICore.BUTTON_HEIGHT, 14, Main.GameObject.OptionsManager.Instance.PitchVariation > 0, 15, Main.GameObject.OptionsManager.Instance.PitchVariation < VARIATIONS.Length - 1, "VARIATION", VARIATIONS[Main.GameObject.OptionsManager.Instance.PitchVariation], null, 9001);
            y += Main.UI.UICore.BUTTON_HEIGHT + Main.UI.UICore.BUTTON_PADDING;

            // Deterioration row, ids 914 and 915, range 0 to 4 from DETERIORATION.
            AddMultioptionButton(35, y, global::Utility.Graphics.OpenGL.INNER_WIDTH - 35, y + Main.UI.UICore.BUTTON_HEIGHT, 914, Main.GameObject.OptionsManager.Instance.Deterioration > 0, 915, Main.GameObject.OptionsManager.Instance.Deterioration < DETERIORATION.Length - 1, "DETERIORATION", DETERIORATION[Main.GameObject.OptionsManager.Instance.Deterioration], null, 9002);
            y += Main.UI.UICore.BUTTON_HEIGHT + Main.UI.UICore.BUTTON_PADDING;

            // The HAND row reads TiltControls but labels it from the two-entry STICK_CONTROLS
            // table, so its right arrow is enabled only while TiltControls is 0. Ids 1014 and 1015
            // reach the same handlers as 602 and 603, which keep the value within 0 to 1.
            AddMultioptionButton(35, y, global::Utility.Graphics.OpenGL.INNER_WIDTH - 35, y + Main.UI.UICore.BUTTON_HEIGHT, 1014, Main.GameObject.OptionsManager.Instance.TiltControls > 0, 1015, Main.GameObject.OptionsManager.Instance.TiltControls < STICK_CONTROLS.Length - 1, "HAND", STICK_CONTROLS[Main.GameObject.OptionsManager.Instance.TiltControls], null, 9003);
            y += Main.UI.UICore.BUTTON_HEIGHT + Main.UI.UICore.BUTTON_PADDING;
            #endregion
            
            #endregion
        }
        /// <summary>
        /// Per-frame input. While the screen is active, it updates the selection from pointer and
        /// keys, handles escape, then acts on an activation. Once IsDone is set, any press closes
        /// every state.
        /// </summary>
        public override void ProcessInput(float ms)
        {
            if (IsDone == false)
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();
                ProcessESC();
                // Because && binds tighter than ||, a mouse click counts only when something is
                // selected and keyPressed is false. Enter counts only on the frame it goes down
                // (down now but not in the previous frame), so holding it does not repeat the
                // action.
                if (global::Utility.Input.SDL.LeftButton && _index != -1 && keyPressed == false || global::Utility.Input.SDL.Key(global::Utility.Input.SDL.SDLK_ENTER) && !global::Utility.Input.SDL.OldKey(global::Utility.Input.SDL.SDLK_ENTER))
                {
                    global::Utility.Input.SDL.Clear(false, 300);
                    // _index holds the option id of the selected button, so the cases match the
                    // ids given to AddMultioptionButton, such as 5/6 for the difficulty arrows,
                    // rather than row positions.
                    switch (_index)
                    {
                        #region Back
                        case 0:
                            // The state is removed only after the exit animation finishes, inside
                            // the completion callback.
                            AnimateOut(new RenderCallback(ProcessVisual), () =>
                                {
                                    Parent.RemoveState();
                                    // If removing this screen empties the state stack, a
                                    // GameStateOptionsMenu is pushed so some state is always left
                                    // to run.
                                    if (Parent.State.Count == 0)
                                    {
                                        Parent.AddState(new GameStateOptionsMenu());
                                    }
                                });
                            break;
                        #endregion

                        #region Speed
                        case 2:
                            // Clamped at 0 with Math.Max. Like every handler below, it saves the
                            // options file and then rebuilds the menu; the rebuild is what
                            // refreshes the label, since rows copy their text when created.
                            Main.GameObject.OptionsManager.Instance.Speed = Math.Max(Main.GameObject.OptionsManager.Instance.Speed - 1, 0);
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 3:
                            // Clamped to the last SPEED index: a speed of 6 (LIGHTNING) plus 1
                            // gives Math.Min(7, 6) = 6.
                            Main.GameObject.OptionsManager.Instance.Speed = Math.Min(Main.GameObject.OptionsManager.Instance.Speed + 1, SPEED.Length - 1);
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Difficulty
                        case 5:
                            // The enum goes through int so it can be clamped, then is cast back to
                            // DifficultyLevel; at 0 (BEGINNER) the value stays 0.
                            Main.GameObject.OptionsManager.Instance.Level = (Main.GameObject.OptionsManager.DifficultyLevel) Math.Max ((int)Main.GameObject.OptionsManager.Instance.Level - 1, 0);
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 6:
                            // Upper bound is LEVEL.Length - 1 = 5, so from 5 (DYNAMIC) another
                            // step leaves it at 5.
                            Main.GameObject.OptionsManager.Instance.Level = (Main.GameObject.OptionsManager.DifficultyLevel) Math.Min((int)Main.GameObject.OptionsManager.Instance.Level + 1, LEVEL.Length - 1);
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Weather
                        // Both arrow ids of this two-state option flip the same flag, so either
                        // direction switches it; the rain, input mode, nightwatchman, auto-advance
                        // and manual-select pairs below work the same way.
                        case 661:
                            Main.GameObject.OptionsManager.Instance.AllowBadLight = !Main.GameObject.OptionsManager.Instance.AllowBadLight;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 662:
                            Main.GameObject.OptionsManager.Instance.AllowBadLight = !Main.GameObject.OptionsManager.Instance.AllowBadLight;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Rain
                        case 201:
                            Main.GameObject.OptionsManager.Instance.AllowRain = !Main.GameObject.OptionsManager.Instance.AllowRain;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 202:
                            Main.GameObject.OptionsManager.Instance.AllowRain = !Main.GameObject.OptionsManager.Instance.AllowRain;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Simulation Option
                        case 7:
                        case 8:
                            // 7 and 8 share one body through the fall-through labels and toggle
                            // AutoReplay, the same flag that cases 11, 5000 and 5001 toggle.
                            Main.GameObject.OptionsManager.Instance.AutoReplay = !Main.GameObject.OptionsManager.Instance.AutoReplay;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Comp Match Options
                        case 10:
                            Main.GameObject.OptionsManager.Instance.WatchCPU = !Main.GameObject.OptionsManager.Instance.WatchCPU;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 11:
                            Main.GameObject.OptionsManager.Instance.AutoReplay = !Main.GameObject.OptionsManager.Instance.AutoReplay;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Single Player Options
                        case 9:
                            // Cycles forward with a modulus of 5, so values 0 to 3 step up by one
                            // and 4 wraps to 0. From 5 (DYNAMIC), (5 + 1) % 5 gives 1.
                            Main.GameObject.OptionsManager.Instance.Level = (Main.GameObject.OptionsManager.DifficultyLevel)(((int)(Main.GameObject.OptionsManager.Instance.Level) + 1) % 5);
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 12:
                            Main.GameObject.OptionsManager.Instance.QuickSimulation = !Main.GameObject.OptionsManager.Instance.QuickSimulation;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Power Up
                        case 200001:
                        case 200002:
                            Main.GameObject.OptionsManager.Instance.AutoPower = !Main.GameObject.OptionsManager.Instance.AutoPower;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Input Mode
                        case 600:
                            Main.GameObject.OptionsManager.Instance.SwipeControls = !Main.GameObject.OptionsManager.Instance.SwipeControls;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 601:
                            Main.GameObject.OptionsManager.Instance.SwipeControls = !Main.GameObject.OptionsManager.Instance.SwipeControls;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Tilt Controls
                        case 602:
                        case 1014:
                            // All six sensor fields are zeroed before the mode changes, so the new
                            // mode starts from zero readings rather than values left over from the
                            // old one.
                            CricketHeroesAndroid.MainActivity.SensorDX = 0;
                            CricketHeroesAndroid.MainActivity.SensorDY = 0;
                            CricketHeroesAndroid.MainActivity.SensorDZ = 0;
                            CricketHeroesAndroid.MainActivity.SensorX = 0;
                            CricketHeroesAndroid.MainActivity.SensorY = 0;
                            CricketHeroesAndroid.MainActivity.SensorZ = 0;
                            // Stepped down and then clamped at 0, unlike the pitch cases, which
                            // check before changing.
                            Main.GameObject.OptionsManager.Instance.TiltControls--;
                            if (Main.GameObject.OptionsManager.Instance.TiltControls < 0)
                            {
                                Main.GameObject.OptionsManager.Instance.TiltControls = 0;
                            }
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();

                            break;
                        case 603:
                        case 1015:
                            CricketHeroesAndroid.MainActivity.SensorDX = 0;
                            CricketHeroesAndroid.MainActivity.SensorDY = 0;
                            CricketHeroesAndroid.MainActivity.SensorDZ = 0;
                            CricketHeroesAndroid.MainActivity.SensorX = 0;
                            CricketHeroesAndroid.MainActivity.SensorY = 0;
                            CricketHeroesAndroid.MainActivity.SensorZ = 0;
                            // Clamped at 1, which keeps it inside the two STICK_CONTROLS labels
                            // used by the HAND row.
                            Main.GameObject.OptionsManager.Instance.TiltControls++;
                            if (Main.GameObject.OptionsManager.Instance.TiltControls > 1)
                            {
                                Main.GameObject.OptionsManager.Instance.TiltControls = 1;
                            }
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();

                            break;
                        #endregion

                        #region HUD
                        case 23:
                            Main.GameObject.OptionsManager.Instance.ShowHUD = !Main.GameObject.OptionsManager.Instance.ShowHUD;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Free Run Help
                        case 16:
                            Main.GameObject.OptionsManager.Instance.RunBar = !Main.GameObject.OptionsManager.Instance.RunBar;
                            Main.GameObject.OptionsManager.Instance.Save(Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Clone Act
                        case 400:
                            // CloneField is changed here with no bound check; the same holds for
                            // BattingMethod in cases 300 and 301.
                            Main.GameObject.OptionsManager.Instance.CloneField--;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 401:
                            Main.GameObject.OptionsManager.Instance.CloneField++;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Pitch
                        case 14:
                            // Checked before changing, so a press at the lower end leaves the
                            // value alone; the file is still saved and the menu rebuilt.
                            if (Main.GameObject.OptionsManager.Instance.PitchVariation > 0)
                            {
                                Main.GameObject.OptionsManager.Instance.PitchVariation -= 1;
                            }
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 15:
                            // From 8 (UNPLAYABLE) a further right press fails the check 8 < 8 and
                            // changes nothing.
                            if (Main.GameObject.OptionsManager.Instance.PitchVariation < VARIATIONS.Length - 1)
                            {
                                Main.GameObject.OptionsManager.Instance.PitchVariation += 1;
                            }
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 914:
                            if (Main.GameObject.OptionsManager.Instance.Deterioration > 0)
                            {
                                Main.GameObject.OptionsManager.Instance.Deterioration -= 1;
                            }
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 915:
                            // Upper limit is DETERIORATION.Length - 1 = 4 (MAXIMUM).
                            if (Main.GameObject.OptionsManager.Instance.Deterioration < DETERIORATION.Length - 1)
                            {
                                Main.GameObject.OptionsManager.Instance.Deterioration += 1;
                            }
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Share Stats
                        case 10000:
                            Main.GameObject.OptionsManager.Instance.ShareStats = !Main.GameObject.OptionsManager.Instance.ShareStats;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Interval
                        case 1000:
                            if (Main.GameObject.OptionsManager.Instance.Interval > 0)
                            {
                                Main.GameObject.OptionsManager.Instance.Interval -= 1;
                            }
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 1001:
                            // Interval stays within 0 to 3, the indices of INTERVAL.
                            if (Main.GameObject.OptionsManager.Instance.Interval < INTERVAL.Length-1)
                            {
                                Main.GameObject.OptionsManager.Instance.Interval += 1;
                            }
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion
                        
                        #region Nightwatchman
                        case 3000:
                            Main.GameObject.OptionsManager.Instance.Nightwatchman = !Main.GameObject.OptionsManager.Instance.Nightwatchman;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 3001:
                            Main.GameObject.OptionsManager.Instance.Nightwatchman = !Main.GameObject.OptionsManager.Instance.Nightwatchman;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Auto Advance
                        case 5000:
                            Main.GameObject.OptionsManager.Instance.AutoReplay = !Main.GameObject.OptionsManager.Instance.AutoReplay;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 5001:
                            Main.GameObject.OptionsManager.Instance.AutoReplay = !Main.GameObject.OptionsManager.Instance.AutoReplay;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Batting Method
                        case 300:
                            Main.GameObject.OptionsManager.Instance.BattingMethod--;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 301:
                            Main.GameObject.OptionsManager.Instance.BattingMethod++;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Simulation
                        case 500:
                            Main.GameObject.OptionsManager.Instance.ManualSelect = !Main.GameObject.OptionsManager.Instance.ManualSelect;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        case 501:
                            Main.GameObject.OptionsManager.Instance.ManualSelect = !Main.GameObject.OptionsManager.Instance.ManualSelect;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region App reviews
                        case 22:
                            Main.GameObject.OptionsManager.Instance.Reviews = !Main.GameObject.OptionsManager.Instance.Reviews;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Save Graphs
                        case 100:
                            Main.GameObject.OptionsManager.Instance.SaveGraphs = !Main.GameObject.OptionsManager.Instance.SaveGraphs;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion

                        #region Power Cricket
                        case 999:
                            Main.GameObject.OptionsManager.Instance.IsPCPL = !Main.GameObject.OptionsManager.Instance.IsPCPL;
                            Main.GameObject.OptionsManager.Instance.Save (Game.APPFOLDER + Game.OptionsINI);
                            CreateMenu();
                            break;
                        #endregion
                    }
                }
            }
            else
            {
                // After the screen is marked done, any mouse button or key press removes every
                // state on the parent, not just this one.
                if (global::Utility.Input.SDL.LeftButton || global::Utility.Input.SDL.RightButton || global::Utility.Input.SDL.KeyPressed)
                {
                    Parent.RemoveAllStates();
                }
            }
        }

        /// <summary>
        /// Renders one frame. If the state is reported invalid, the frame is skipped entirely so
        /// nothing is drawn from it.
        /// </summary>
        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }
            Main.GameObject.BackgroundManager.Instance.Draw(this, true);

            // The header's BACK action calls ForceESC, so a header tap leaves through the same
            // escape handling that ProcessESC uses for the keyboard.
            Main.UI.UIHeaderManager.Instance.ShowHeader("GAMEPLAY OPTIONS", true, "BACK", true, delegate
            {
                ForceESC();
            }, null, false, null, GameState.AnimatingOut);

            // Background and header come first, then the base menu, the back control and the
            // cursor, with each layer drawn after the one it should sit on.
            RenderBase(ms);

            RenderBack(ms);
            ShowBackButton();

            RenderCursor();

            // The animation step runs after drawing each frame; the AnimateOut callback for the
            // back option depends on it to finish the exit.
            ProcessAnimation();
            // The -1 argument is the first tutorialIndex id, the one paired with the first-visit
            // welcome text.
            ProcessTutorials(-1);
        }
    }
}
