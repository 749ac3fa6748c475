/*
 * Lets the career player spend points on skill upgrades in one of three categories (batting,
 * bowling or fielding), chosen by the skill field. The top row switches the category with ids 0
 * and 1. Below it, the Create methods add one row per stat, each offering its right arrow only
 * while points remain and the stat is below its cap. Pressing that arrow's odd id goes to the
 * matching Handle method. The Handle method raises the stat, takes one point and rebuilds the
 * whole menu, so values and enabled arrows refresh. The PlayerDescription is looked up once, on
 * the first ProcessInput call.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateGameCareerSkillsMenu : GameStateMenu
    {
        /// <summary>
        /// Selected category: 0 is batting, 1 is bowling and any other value is fielding;
        /// SkillText, CreateMenu and ProcessInput all branch on it.
        /// </summary>
        int skill;
        /// <summary>
        /// Set on the first ProcessInput call; CreateMenu and ProcessVisual both dereference it.
        /// </summary>
        PlayerDescription pd;
        string player;

        public string SkillText { get { return skill == 0 ? "BATTING" : (skill == 1 ? "BOWLING" : "FIELDING"); } }

        public GameStateGameCareerSkillsMenu() 
            : base() 
        {
            firstRun = true;
        }

        public void CreateBattingMenu()
        {
            // Stat rows start one button height plus 5 below y 60, directly under the SKILL row
            // that CreateMenu places at 60.
            int top_y = 60 + UICore.BUTTON_HEIGHT + 5;
            // Timing
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 2, false, 3, (pd.Points > 0 && pd.OriginalTiming < 100f), "LEVEL", ((int)(pd.OriginalTiming)).ToString());
            top_y += UICore.BUTTON_HEIGHT + 5;

            // Rhythm
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 4, false, 5, (pd.Points > 0 && pd.DefaultStrikeRateODI < 150f), "COORDINATION", ((int)(Math.Min(150f,pd.DefaultStrikeRateODI) / 1.5f)).ToString());
            top_y += UICore.BUTTON_HEIGHT + 5;

            // FF
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 6, false, 7, (pd.Points > 0 && pd.OffFrontfoot < 100f), "FRONT FOOT", ((int)(pd.OffFrontfoot)).ToString());
            top_y += UICore.BUTTON_HEIGHT + 5;

            // BF
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 8, false, 9, (pd.Points > 0 && pd.OffBackfoot < 100f), "BACK FOOT", ((int)(pd.OffBackfoot)).ToString());
            top_y += UICore.BUTTON_HEIGHT + 5;

            // Off
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 10, false, 11, (pd.Points > 0 && pd.OnOff < 100f), "OFF SIDE", ((int)(pd.OnOff)).ToString());
            top_y += UICore.BUTTON_HEIGHT + 5;

            // Leg
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 12, false, 13, (pd.Points > 0 && pd.OnLeg < 100f), "LEG SIDE", ((int)(pd.OnLeg)).ToString());
            top_y += UICore.BUTTON_HEIGHT + 5;
        }

        public void HandleBattingInput()
        {
            switch (_index)
            {
                // There is no cap or points check here; the limits come only from the enabled
                // flags set in CreateBattingMenu.
                case 3: pd.OriginalTiming += 1f; pd.Points--; break;
                case 5: pd.DefaultStrikeRateODI += 1.5f; pd.Points--; break;
                case 7: pd.OffFrontfoot += 1f; pd.Points--; break;
                case 9: pd.OffBackfoot += 1f; pd.Points--; break;
                case 11: pd.OnOff += 1f; pd.Points--; break;
                case 13: pd.OnLeg += 1f; pd.Points--; break;
            }
            // Every press, including ids with no case, rebuilds the menu so the shown values and
            // each arrow's points-and-cap test reflect the changed stats.
            CreateMenu();
        }

        public void CreateBowlingMenu()
        {
            int top_y = 60 + UICore.BUTTON_HEIGHT + 5;
            // Accuracy
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 2, false, 3, (pd.Points > 0 && pd.OriginalSkill < 100f), "LEVEL", ((int)(pd.OriginalSkill)).ToString());
            top_y += UICore.BUTTON_HEIGHT + 5;

            // Control
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 4, false, 5, (pd.Points > 0 && pd.BowlingControl < 100f), "CONTROL", (((int)pd.BowlingControl)).ToString());
            top_y += UICore.BUTTON_HEIGHT + 5;

            // The spin rows keep fixed ids per stat, MaxSpinOff on 6/7 and MaxSpinLeg on 8/9,
            // whatever their order: leg spinners list 8/9 first, so HandleBowlingInput maps ids,
            // not screen positions.
            if (pd.Type == PlayerDescription.BowlerType.OffSpin)
            {
                // Spin, swing and seam stats are capped at 20 and shown times 5, so 20 shows as
                // 100; the cast happens before the multiply, so 7.6 shows as 35.
                AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 6, false, 7, (pd.Points > 0 && pd.MaxSpinOff < 20f), "OFF SPIN", ((int)pd.MaxSpinOff * 5).ToString());
                top_y += UICore.BUTTON_HEIGHT + 5;
                AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 8, false, 9, (pd.Points > 0 && pd.MaxSpinLeg < 20f), "DOOSRA", ((int)pd.MaxSpinLeg * 5).ToString());
                top_y += UICore.BUTTON_HEIGHT + 5;
            } else
            if (pd.Type == PlayerDescription.BowlerType.LegSpin)
            {
                AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 8, false, 9, (pd.Points > 0 && pd.MaxSpinLeg < 20f), "LEG SPIN", ((int)pd.MaxSpinLeg * 5).ToString());
                top_y += UICore.BUTTON_HEIGHT + 5;
                AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 6, false, 7, (pd.Points > 0 && pd.MaxSpinOff < 20f), "GOOGLY", ((int)pd.MaxSpinOff * 5).ToString());
                top_y += UICore.BUTTON_HEIGHT + 5;
            }
            else
            {
                // Any bowler type other than OffSpin and LegSpin gets these three rows; they
                // display only the Leg values, while HandleBowlingInput raises the Leg and Off
                // values together.
                AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 6, false, 7, (pd.Points > 0 && pd.MaxSwingLeg < 20f), "SWING", ((int)pd.MaxSwingLeg * 5).ToString());
                top_y += UICore.BUTTON_HEIGHT + 5;
                AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 8, false, 9, (pd.Points > 0 && pd.MaxSeamLeg < 20f), "SEAM", ((int)pd.MaxSeamLeg * 5).ToString());
                top_y += UICore.BUTTON_HEIGHT + 5;
                AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 10, false, 11, (pd.Points > 0 && pd.ReverseSwing < 100f), "REVERSE", ((int)(pd.ReverseSwing)).ToString());
                top_y += UICore.BUTTON_HEIGHT + 5;
            }
        }

        public void HandleBowlingInput()
        {
            switch (_index)
            {
                case 3: pd.OriginalSkill += 1f; pd.Points--; break;
                case 5: pd.BowlingControl += 1f; pd.Points--; break;
                // Ids 7 and 9 mean different stats by bowler type, matching the rows
                // CreateBowlingMenu built: spinners raise one spin value, any other type raises
                // both the Leg and Off swing or seam values.
                case 7: if (pd.Type == PlayerDescription.BowlerType.OffSpin || pd.Type == PlayerDescription.BowlerType.LegSpin) { pd.MaxSpinOff += 1f; } else { pd.MaxSwingLeg += 1f; pd.MaxSwingOff += 1f; } pd.Points--; break;
                case 9: if (pd.Type == PlayerDescription.BowlerType.OffSpin || pd.Type == PlayerDescription.BowlerType.LegSpin) { pd.MaxSpinLeg += 1f; } else { pd.MaxSeamLeg += 1f; pd.MaxSeamOff += 1f; } pd.Points--; break;
                // Id 11 is only offered in the non-spin layout, as the REVERSE row.
                case 11: pd.ReverseSwing += 1f; pd.Points--; break;
            }
            CreateMenu();
        }

        public void CreateFieldingMenu()
        {
            int top_y = 60 + UICore.BUTTON_HEIGHT + 5;

            // Accuracy
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 2, false, 3, (pd.Points > 0 && pd.Accuracy < 100f), "LEVEL", ((int)(pd.Accuracy)).ToString());
            top_y += UICore.BUTTON_HEIGHT + 5;

            // Reflexes
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 4, false, 5, (pd.Points > 0 && pd.Reflexes < 100f), "REFLEXES", ((int)(pd.Reflexes)).ToString());
            top_y += UICore.BUTTON_HEIGHT + 5;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            // Tutorial
            if (pd.Points > 0 && !firstRun)
            {
                // On later visits this replaces any tutorial set earlier; the first-visit
                // tutorial from ProcessInput is kept.
                tutorialIndex = new List<int>() { -1 };
                tutorialText = new List<string>() { "You have points that you can spend on upgrading your skills. Each skill upgrade requires 1 point."};
            }
            
            _option = new List<MenuOption>();

            int top_y = 60;

            // Skill
            AddMultioptionButton(60, 60, OpenGL.INNER_WIDTH - 60, 60 + UICore.BUTTON_HEIGHT, 0, (skill > 0), 1, (skill < 2), "SKILL", SkillText);
            top_y += UICore.BUTTON_HEIGHT + 5;

            // The category method appends its rows to the fresh _option list after the switcher
            // row.
            if (skill == 0) CreateBattingMenu();
            else if (skill == 1) CreateBowlingMenu();
            else CreateFieldingMenu();
        }

        public void HandleFieldingInput()
        {
            switch (_index)
            {
                case 3: pd.Accuracy += 1f; pd.Points--; break;
                case 5: pd.Reflexes += 1f; pd.Points--; break;
            }
            CreateMenu();
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                // pd must be loaded before CreateMenu runs, since CreateMenu reads pd.Points and
                // the stats.
                player = Parent.FindCareerPlayer();
                pd = PlayerDescriptionManager.Instance.List[player];
                if (pd.Points > 0)
                {
                    tutorialIndex = new List<int>() { -1, -1};
                    // This text is built on the first visit before CreateMenu runs. CreateMenu
                    // leaves it in place on the first run.
                    tutorialText = new List<string>() { "Looks like this is your first time here. You have "+pd.Points.ToString()+" to spend."
                    , "Every skill takes 1 point to upgrade."};
                }
                CreateMenu();
                firstRun = false;
            }

            if (!IsDone && CanInteract())
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();

                ProcessESC(false);

                if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear(false);

                    switch (_index)
                    {
                        // The category arrows return at once, so the stat handlers below never
                        // receive ids 0 or 1; the menu is rebuilt for the new category.
                        case 0: skill--; CreateMenu(); return;
                        case 1: skill++; CreateMenu(); return;
                    }

                    // Any other id goes to the handler for the current category, which ignores ids
                    // it has no case for but still rebuilds the menu.
                    if (skill == 0)
                        HandleBattingInput();
                    else
                    if (skill == 1)
                        HandleBowlingInput();
                    else
                        HandleFieldingInput();
                }		
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {            
            // Check State Validity
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this);

            // The remaining points appear only while above 0; for example, 3 points gives SKILLS -
            // 3 POINTS LEFT.
            UIHeaderManager.Instance.ShowHeader("SKILLS"+(pd.Points > 0 ? " - "+pd.Points.ToString()+" POINTS LEFT" : ""), true, "BACK", true, delegate { ForceESC(null); }, null, false, null, GameState.AnimatingOut);

            RenderBase(ms);

            RenderBack(ms);

            ShowBackButton();

            RenderCursor();

            ProcessAnimation();
            
            ProcessTutorials();
        }
    }
}
