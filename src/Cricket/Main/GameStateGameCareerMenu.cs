/*
 * Runs the career hub, which links to the stats, skills, training, lifestyle, relationships and
 * shop screens and summarises the player's gear and career. ProcessInput builds the pullout menu
 * on its first pass, or again after the player's description is flagged Refresh. On that pass it
 * also snapshots the four equipment items into EquipmentSummary records and averages their anchor
 * points into cx and cy. Confirming a pullout entry animates the pullout away and then pushes the
 * chosen screen onto Parent.State. ProcessVisual fills the two display columns whenever the option
 * list is empty, which CreateMenu causes, so a refresh rebuilds them on the next frame.
 */
using System;
using System.Collections.Generic;
using Utility.Graphics;
using Utility.Input;
using Cricket.Resources;
using Cricket.Resources.Strings;
using Cricket.Main.UI;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateGameCareerMenu : GameStateMenu
    {
        /// <summary>
        /// One equipment item. X and Y are its fixed anchor, RX1 to RY2 are its placed callout
        /// rectangle, and AX and AY are where its connector line ends.
        /// </summary>
        class EquipmentSummary
        {
            public int X;
            public int Y;
            public int RX1;
            public int RY1;
            public int RX2;
            public int RY2;
            
            public int AX;
            public int AY;
            
            public EquipmentDescription.EQUIPMENT_TYPE Type;
            public string Name;
            public int Boost;
            public float Durability;
            public string Description;
        }

        string player;
        string team;
        List<EquipmentSummary> summary;

        int cx = -1;
        int cy = -1;

        /// <summary>
        /// Anchor coordinates are indexed by the integer value of the equipment type, not by
        /// position in TYPES.
        /// </summary>
        int[] POSITION_X = { 189, 263, 224, 238 };
        int[] POSITION_Y = { 275, 338, 300, 176 };

        EquipmentDescription.EQUIPMENT_TYPE[] TYPES = {
            EquipmentDescription.EQUIPMENT_TYPE.bat,
            EquipmentDescription.EQUIPMENT_TYPE.pad,
            EquipmentDescription.EQUIPMENT_TYPE.gloves,
            EquipmentDescription.EQUIPMENT_TYPE.helmet
        };
        /// <summary>
        /// Stat boosted by each item, also indexed by the integer equipment type.
        /// </summary>
        string[] FLAVOUR_TEXT = { "power", "speed", "timing", "protection" };
        public string texture;
        /// <summary>
        /// Wear labels run from worst to best, and durability fractions are scaled onto these five
        /// slots.
        /// </summary>
        public string[] WEAR = { "SHODDY", "POOR", "OK", "GOOD", "PRISTINE" };

        public GameStateGameCareerMenu()
        {
            firstRun = true;
            enterAnimate = false;
            shouldAnimate = false;
            // All three tutorial steps use -1, so none points at a particular row.
            tutorialIndex = new List<int>() { -1, -1, -1 };
            tutorialText = new List<string>()
            {
                "Looks like this is your first time here.",
                "Your current items are displayed in the left panel. Keep an eye on the bars - this is the condition of your items.",
                "Your career summary is displayed in the right panel. Keep an eye on your health and adjust your training accordingly."
            };
        }

        /// <summary>
        /// Pullout ids 1 to 6 match the cases in ProcessInput. RELATIONSHIPS (6) is listed before
        /// SHOP (5), so screen order and id order differ. Emptying _option makes ProcessVisual
        /// refill both columns.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            pulloutFromLeft = false;
            _pullout = new List<MenuOption>();
            int y = 0;
            _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "STATS", 1, false));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "SKILLS", 2, false));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "TRAINING", 3, false));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "LIFESTYLE", 4, false));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "RELATIONSHIPS", 6, false));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            _pullout.Add(new MenuOption(0, y, UICore.BUTTON_WIDTH, y + UICore.BUTTON_HEIGHT, "SHOP", 5, false));
            y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            _option = new List<MenuOption>();

            ReverseRender = true;
        }

        public override void ProcessInput(float ms)
        {
            // player is null until the first pass, so the Refresh check is skipped until then.
            if (player != null && PlayerDescriptionManager.Instance.List[player].Refresh)
            {
                firstRun = true;
            }

            if (firstRun)
            {
                // CreateMenu runs first so the gear and summary columns are rebuilt from the
                // snapshot taken below.
                CreateMenu();
                player = Parent.FindCareerPlayer();
                team = Parent.FindPlayerTeam(player);
                summary = new List<EquipmentSummary>();

                PlayerDescription pd = PlayerDescriptionManager.Instance.List[player];
                cx = 0;
                cy = 0;

                foreach (EquipmentDescription.EQUIPMENT_TYPE t in TYPES)
                {
                    // The integer type value indexes the player's equipment name, durability and
                    // max durability, plus the text and position tables.
                    int ii = (int)t;
                    // The boost percent is a quarter of the modifier, scaled by 100 and truncated.
                    // A modifier of 0.4 gives 10, shown as "+10%".
                    int bonus = (int)(EquipmentDescriptionManager.Instance.List[t][pd.Equipment[ii]].Modifier * 0.25f * 100f);
                    string name = pd.Equipment[(int)t];
                    string desc = FLAVOUR_TEXT[ii];
                    int x = POSITION_X[ii];
                    int y = POSITION_Y[ii];
                    // The cast forces float division, so 30 of 40 durability gives 0.75 rather
                    // than 0.
                    float health = (float)pd.Durability[ii] / pd.MaxDurability[ii];
                    summary.Add(new EquipmentSummary() { Boost = bonus, Durability = health, Name = name, Description = desc, Type = t, X = x, Y = y });
                    // Anchor sums are gathered here and divided below to form the centroid that
                    // PrepareSummary pushes callouts away from.
                    cx += x;
                    cy += y;
                }

                // Integer division truncates. The shown anchors sum to 914 and 1089, giving a
                // centroid of (228, 272).
                cx /= TYPES.Length;
                cy /= TYPES.Length;

                firstRun = false;
            }

            // Navigation and confirm handling run every frame, even on the frame that rebuilds.
            UpdateOptionIndex();

            UpdateOptionIndexByKey();
            ProcessESC();

            if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
            {
                SDL.Clear(false, 300);

                switch (_index)
                {
                    // Each case defers the push until the pullout's exit animation finishes. The
                    // new screen gets this screen's Parent, and fadedOut is reset so this screen
                    // shows normally when the pushed one is popped.
                    case 1:
                        AnimateOutPullout(() =>
                        {
                            GameState s = new GameStateGameCareerRecordsMenu(true);
                            s.Parent = Parent;
                            Parent.State.Push(s);
                            fadedOut = false;
                        });
                        break;
                    case 2:
                        AnimateOutPullout(() =>
                        {
                            GameState s = new GameStateGameCareerSkillsMenu();
                            s.Parent = Parent;
                            Parent.State.Push(s);
                            fadedOut = false;
                        });
                        break;
                    case 3:
                        AnimateOutPullout(() =>
                        {
                            GameState s = new GameStateGameCareerTrainingMenu();
                            s.Parent = Parent;
                            Parent.State.Push(s);
                            fadedOut = false;
                        });
                        break;
                    case 4:
                        AnimateOutPullout(() =>
                        {
                            GameState s = new GameStateGameCareerLifestyleMenu();
                            s.Parent = Parent;
                            Parent.State.Push(s);
                            fadedOut = false;
                        });
                        break;
                    case 6:
                        AnimateOutPullout(() =>
                        {
                            GameState s = new GameStateGameCareerRelationshipsMenu();
                            s.Parent = Parent;
                            Parent.State.Push(s);
                            fadedOut = false;
                        });
                        break;
                    case 5:
                        AnimateOutPullout(() =>
                        {
                            GameState s = new GameStateShop(0);
                            s.Parent = Parent;
                            Parent.State.Push(s);
                            fadedOut = false;
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// A stat counts as strong at 50 or above. Skill 60 with timing 55 gives BOWLING
        /// ALL-ROUNDER, timing higher than a strong skill gives BATTING ALL-ROUNDER, and strong
        /// skill alone gives BOWLER. Anything else, including both below 50, gives BATSMAN.
        /// </summary>
        string GetClass(PlayerDescription pd)
        {
            if (pd.Skill >= 50f && pd.Timing >= 50f)
            {
                if (pd.Skill >= pd.Timing)
                    return "BOWLING ALL-ROUNDER";
                else
                    return "BATTING ALL-ROUNDER";
            }
            else if (pd.Skill >= 50f)
                return "BOWLER";
            return "BATSMAN";
        }

        /// <summary>
        /// InjuryTime is read as weeks, and its fractional part becomes days out of seven,
        /// truncated. An InjuryTime of 2.5 gives "2 WEEKS 3 DAYS", and 1.0 gives "1 WEEK".
        /// </summary>
        string GetInjuryInfo(PlayerDescription pd)
        {
            int days = (int)((pd.InjuryTime - (int)pd.InjuryTime) * 7);
            int weeks = (int)pd.InjuryTime;

            return weeks.ToString() + " WEEK" + (weeks > 1 ? "S" : "") + (days > 0 ? " " + days.ToString() + " DAY" + (days > 1 ? "S" : "") : "");
        }

        /// <summary>
        /// A running injury outranks fatigue. Otherwise the Injury level falls into quarter bands,
        /// so 0.6 reads FATIGUED and 0.8 reads EXHAUSTED.
        /// </summary>
        string GetHealth(PlayerDescription pd)
        {
            string result = null;

            if (pd.InjuryTime > 0)
                result = "INJURED";
            else if (pd.Injury < 0.25f)
                result = "HEALTHY";
            else if (pd.Injury < 0.5f)
                result = "TIRED";
            else if (pd.Injury < 0.75f)
                result = "FATIGUED";
            else
                result = "EXHAUSTED";

            return result;
        }

        /// <summary>
        /// Places a callout box, as wide as the name plus 10 and 50 high, along the direction from
        /// the centroid through the item's anchor. It starts 50 pixels out and moves 10 pixels
        /// further per try until the box overlaps no other summary's stored rectangle. For the
        /// anchor (263, 338) and centroid (228, 272) the direction is about (0.47, 0.88), so the
        /// first try centres the box near (286, 382).
        /// </summary>
        void PrepareSummary(EquipmentSummary summary)
        {
            global::Resources.Fonts.Font font = Theme.DefaultFont75;
            System.Drawing.Size size = font.Measure(summary.Name);

            int width = size.Width + 10;
            int height = 50;

            float vx = summary.X - cx;
            float vy = summary.Y - cy;
            float mag = (float)Math.Sqrt(vx * vx + vy * vy);
            // An anchor sitting exactly on the centroid has zero length, and skipping the division
            // keeps the direction zero instead of NaN.
            if (mag > 0)
            {
                vx /= mag;
                vy /= mag;
            }

            int x = 0;
            int y = 0;
            int attemptMovement = 50;

            while (true)
            {
                x = (int)(summary.X + (vx * attemptMovement));
                y = (int)(summary.Y + (vy * attemptMovement));
                x -= width / 2;
                y -= height / 2;

                bool failed = false;

                for (int j = 0; j < this.summary.Count; j++)
                {
                    // The record's own stale rectangle is skipped so it cannot block its own
                    // placement.
                    if (this.summary[j] == summary)
                        continue;

                    // Edges are inclusive, so boxes that only touch still count as overlapping and
                    // force another step outward.
                    if (x <= this.summary[j].RX2 && (x + width) >= this.summary[j].RX1 &&
                        y <= this.summary[j].RY2 && (y + height) >= this.summary[j].RY1)
                    {
                        failed = true;
                        break;
                    }
                }

                if (!failed)
                    break;

                attemptMovement += 10;
            }

            // Only the left edge is clamped to the screen, and the clamp happens after the overlap
            // search.
            if (x < 0)
                x = 0;

            // The connector stops 20 pixels short of the final distance, so a box placed at 60
            // pixels gets a line reaching 40 pixels from the anchor.
            summary.AX = (int)(summary.X + (vx * (attemptMovement - 20)));
            summary.AY = (int)(summary.Y + (vy * (attemptMovement - 20)));

            summary.RX1 = x;
            summary.RY1 = y;
            summary.RX2 = x + width;
            summary.RY2 = y + height;
        }

        /// <summary>
        /// Draws a 4 pixel gold line from the item's anchor to the connector end set by
        /// PrepareSummary, so placement must run first.
        /// </summary>
        void RenderConnectors(EquipmentSummary summary)
        {
            int x1 = summary.X;
            int y1 = summary.Y;
            int x2 = summary.AX;
            int y2 = summary.AY;

            OpenGL.DrawLine(x1, y1, x2, y2, Colour.Gold, 4f);
        }

        /// <summary>
        /// Draws the callout at the rectangle chosen by PrepareSummary, with a progress bar filled
        /// to the durability fraction, then the name and the boost line below it.
        /// </summary>
        void RenderSummary(EquipmentSummary summary)
        {
            global::Resources.Fonts.Font font = Theme.DefaultFont75;
            System.Drawing.Size size = font.Measure(summary.Name);

            int width = size.Width + 20;
            int height = 50;

            int x1 = summary.RX1;
            int y1 = summary.RY1;

            UICore.DrawWindow(x1, y1, x1 + width + 20, y1 + height, Theme.Dark);
            UICore.DrawWindow(x1, y1, x1 + width + 20, y1 + height, Theme.Dark);

            float A = summary.Durability;
            UICore.DrawProgressBar(x1 + 5, y1 + 5, x1 + width + 10, y1 + 10 + size.Height + 5, A);

            OpenGL.SetColour(Colour.White);
            font.Render(x1 + 10, y1 + 10 + size.Height, summary.Name);
            font.Render(x1 + 5, y1 + 10 + size.Height * 2 + 10, (summary.Boost > 0 ? "+" : "") + summary.Boost.ToString() + "% to " + summary.Description);
        }

        /// <summary>
        /// Toggles the pullout, and the header's "Hide"/"MENU" label follows the same showPullout
        /// flag.
        /// </summary>
        public void ShowMenu()
        {
            if (showPullout)
                AnimateOutPullout();
            else
                AnimateInPullout();
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this);

            int middle = OpenGL.INNER_WIDTH / 2;
            PlayerDescription pd = PlayerDescriptionManager.Instance.List[player];

            UIHeaderManager.Instance.ShowHeader(player, true, "BACK", true, new Action(delegate { ForceESC(); }),
                showPullout ? "Hide" : "MENU", true, new Action(delegate { ShowMenu(); }), GameState.AnimatingOut);

            // The columns are built lazily whenever the list is empty: at first draw and after
            // each CreateMenu call.
            if (_option.Count == 0)
            {
                int bsp = 70;
                int bx = 15;

                // Both columns share this width. With an inner width of 1280 and middle at 640, it
                // comes to 1280 - 15 - 650 = 615.
                int width = OpenGL.INNER_WIDTH - 5 - 10 - (middle + 10);

                _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "MY GEAR", -1003, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.White, overrideColor = System.Drawing.Color.Gold, Center = false });
                bsp += UICore.ROW_HEIGHT + 5;

                foreach (EquipmentSummary gear in summary)
                {
                    // Durability is scaled by 4 and truncated, then clamped to 0 through 4. 0.6
                    // gives OK, 0.99 gives GOOD, and only a full 1.0 reaches PRISTINE.
                    int condition = (int)(gear.Durability * (WEAR.Length - 1));
                    if (condition < 0)
                        condition = 0;
                    if (condition > WEAR.Length - 1)
                        condition = WEAR.Length - 1;

                    AddContentButton(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, gear.Name, WEAR[condition], null, 9000);
                    bsp += UICore.ROW_HEIGHT + 5;

                    string c = gear.Description + "||" + (gear.Boost > 0 ? "+" : "") + gear.Boost.ToString() + "%";
                    _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, c, -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    bsp += UICore.ROW_HEIGHT + 5;
                }

                int age = pd.Age;

                // The summary column starts at the screen midpoint plus 10 and back at the same
                // top offset as the gear column.
                bx = middle + 10;

                bsp = 70;

                _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "MY SUMMARY", -1003, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.White, overrideColor = System.Drawing.Color.Gold, Center = false });
                bsp += UICore.ROW_HEIGHT + 5;

                _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "Age||" + age.ToString(), -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                bsp += UICore.ROW_HEIGHT + 5;
                _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "Role||" + GetClass(pd), -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                bsp += UICore.ROW_HEIGHT + 5;
                _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "Level||" + pd.Level.ToString(), -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                bsp += UICore.ROW_HEIGHT + 5;
                _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "Experience||" + ((int)(pd.Experience)).ToString() + " / " + ((int)(pd.NextExperience)).ToString(), -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                bsp += UICore.ROW_HEIGHT + 5;
                _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "Team||" + team, -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                bsp += UICore.ROW_HEIGHT + 5;
                _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "Popularity||" + ((int)(pd.Popularity * 100f)).ToString(), -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                bsp += UICore.ROW_HEIGHT + 5;
                _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "Health||" + GetHealth(pd), -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                bsp += UICore.ROW_HEIGHT + 5;
                // The recovery row appears only while injured, shifting every later row down by
                // one.
                if (pd.InjuryTime > 0)
                {
                    _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "Recovery||" + GetInjuryInfo(pd), -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    bsp += UICore.ROW_HEIGHT + 5;
                }

                // Form is a multiplier shown as a percent difference from 1. A form of 1.25 labels
                // the row "Batting (+25% form)", and a neutral 1.0 omits the bracket. The row's
                // value is the timing stat.
                int ff = (int)(pd.BattingForm * 100f - 100f);
                _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "Batting " + (ff != 0 ? "(" + (ff > 0 ? "+" : "") + ff.ToString() + "% form)" : "") + "||" + ((int)(pd.Timing)).ToString(), -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                bsp += UICore.ROW_HEIGHT + 5;
                // The bowling row is added only while pd.skill is above zero, and it uses the same
                // form labelling as batting, applied to bowling form.
                if (pd.skill > 0)
                {
                    ff = (int)(pd.BowlingForm * 100f - 100f);
                    _option.Add(new MenuOption(bx, bsp, bx + width, bsp + UICore.ROW_HEIGHT, "Bowling " + (pd.Skill > 0 && ff != 0 ? "(" + (ff > 0 ? "+" : "") + ff.ToString() + "% form)" : "") + "||" + ((int)(pd.Skill)).ToString(), -1, true) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                    bsp += UICore.ROW_HEIGHT + 5;
                }

                bsp += UICore.ROW_HEIGHT + 5;
            }

            // Rows and the cursor are drawn after the lazy build so the first frame already shows
            // both columns.
            RenderBase(ms);

            RenderBack(ms);

            ShowBackButton();

            RenderCursor();

            ProcessTutorials();
        }
    }
}
