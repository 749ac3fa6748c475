/*
 * Shows the career player's lifestyle finances and lets the player raise or lower quality of life
 * in steps of 0.25. On the first ProcessInput call it looks up the career player's description and
 * builds the rows. Every later confirm changes the stored QualityOfLife in place and rebuilds the
 * whole list, so labels and arrow states always match the current value. Money is shown in the
 * player's national currency. ProcessVisual reads pd, so ProcessInput must run at least once
 * before the first draw.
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
    public class GameStateGameCareerLifestyleMenu : GameStateMenu
    {
        int skill;
        /// <summary>
        /// Career player's description, assigned on the first ProcessInput; QualityOfLife is edited
        /// directly on this shared object, so changes persist after the screen closes.
        /// </summary>
        PlayerDescription pd;
        string player;

        /// <summary>
        /// Data lookup waits for the firstRun flag in ProcessInput because callers assign Parent
        /// only after construction.
        /// </summary>
        public GameStateGameCareerLifestyleMenu()
        {
            enterAnimate = false;
            shouldAnimate = false;
            firstRun = true;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            // Only the lower bound is enforced here, raising anything under 0.25 back to 0.25; the
            // upper bound of 1 comes from disabling the increase arrow once the value reaches 1.
            pd.QualityOfLife = System.Math.Max(0.25f, pd.QualityOfLife);
            int r = (int)((1f - pd.QualityOfLife) * pd.Salary(Parent.FindPlayerTeam()));

            // Tutorial ids pair with the texts by position: -1 is a general message, and -1000 to
            // -1003 are the ids given below to the quality, savings, salary and sponsorship rows.
            // Amounts use currency entry 0 as a text prefix and entry 1 as a multiplier, truncated
            // to int, so savings of 1000 with a multiplier of 1.5 read as 1500.
            tutorialIndex = new List<int>() { -1, -1000, -1001, -1002, -1003 };
            tutorialText = new List<string>()
            {
                "Looks like this is your first time here. Let's take a look at how your finances are laid out.",
                "The more extravagant your lifestyle the more likely people are to notice you, but the less money you will save.",
                "You have saved " + RegionalDescriptionManager.Instance.currency[pd.Nationality][0]?.ToString() + Cricket.Resources.Strings.Strings.FormatMoney((int)(pd.Money * (float)RegionalDescriptionManager.Instance.currency[pd.Nationality][1])) + " so far.",
                "You earn " + RegionalDescriptionManager.Instance.currency[pd.Nationality][0]?.ToString() + Cricket.Resources.Strings.Strings.FormatMoney((int)(pd.Salary(Parent.FindPlayerTeam()) * (float)RegionalDescriptionManager.Instance.currency[pd.Nationality][1])) + " per month.",
                Parent.careerSponsorship.Count == 0 ?
                "Any monthly sponsorships you sign with will be listed here in future." :
                "Good job! You have " + Parent.careerSponsorship.Count.ToString() + " sponsors."
            };

            // A fresh list on every call keeps repeated rebuilds after each click from stacking
            // duplicate rows.
            _option = new List<MenuOption>();

            // oy is the running top edge, and each row advances it by its own height plus a 5
            // pixel gap.
            int oy = 60;
            // The arrows carry option indexes 0 (decrease) and 1 (increase), matching the switch
            // in ProcessInput. Each arrow is enabled only while a step remains in its direction.
            // The value appears as a percentage, so 0.75 shows as 75.
            AddMultioptionButton(60, oy, OpenGL.INNER_WIDTH - 60, oy + UICore.BUTTON_HEIGHT, 0, (pd.QualityOfLife > 0.25f), 1, (pd.QualityOfLife < 1f), "QUALITY OF LIFE", (pd.QualityOfLife * 100f).ToString(), null, -1000);
            oy += UICore.BUTTON_HEIGHT + 5;
            string a = RegionalDescriptionManager.Instance.currency[pd.Nationality][0]?.ToString() + Strings.FormatMoney((int)(pd.Money * (float)RegionalDescriptionManager.Instance.currency[pd.Nationality][1]));
            // "||" separates the label from its right-hand value within one row.
            _option.Add(new MenuOption(60, oy, OpenGL.INNER_WIDTH - 60, oy + UICore.ROW_HEIGHT, "Savings||" + a, -1001) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
            oy += UICore.ROW_HEIGHT + 5;
            a = RegionalDescriptionManager.Instance.currency[pd.Nationality][0]?.ToString() + Strings.FormatMoney((int)(pd.Salary(Parent.FindPlayerTeam()) * (float)RegionalDescriptionManager.Instance.currency[pd.Nationality][1])) + "/MONTH";
            _option.Add(new MenuOption(60, oy, OpenGL.INNER_WIDTH - 60, oy + UICore.ROW_HEIGHT, "Salary||" + a, -1002) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
            oy += UICore.ROW_HEIGHT + 5;

            a = "SPONSORSHIPS";
            _option.Add(new MenuOption(60, oy, OpenGL.INNER_WIDTH - 60, oy + UICore.ROW_HEIGHT, a, -1003) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.White, overrideColor = System.Drawing.Color.Gold, Center = false });
            oy += UICore.ROW_HEIGHT + 5;

            // Stepping i by three and bounding i + j still visits each sponsorship once, in list
            // order. With four entries, i = 0 covers entries 0 to 2 and i = 3 covers entry 3.
            for (int i = 0; i < Parent.careerSponsorship.Count; i += 3)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (i + j < Parent.careerSponsorship.Count)
                    {
                        CareerSponsorship cs = Parent.careerSponsorship[i + j];
                        DateTime today = new DateTime(Parent.calendarYear, Parent.calendarMonth, Parent.calendarDay);
                        TimeSpan elapsed = today.Subtract(cs.Start);
                        DateTime end = cs.Start.AddMonths(cs.Duration);
                        TimeSpan remaining = end.Subtract(today);
                        float completion = 1f - ((float)elapsed.TotalDays / (float)remaining.TotalDays);

                        // Each row shows the sponsor name and its amount after the same currency
                        // conversion used for savings.
                        a = Parent.careerSponsorship[i + j].Name + "||" + RegionalDescriptionManager.Instance.currency[pd.Nationality][0]?.ToString() + Strings.FormatMoney((int)(Parent.careerSponsorship[i + j].Amount * (float)RegionalDescriptionManager.Instance.currency[pd.Nationality][1]));
                        _option.Add(new MenuOption(60, oy, OpenGL.INNER_WIDTH - 60, oy + UICore.ROW_HEIGHT, a, -1) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                        oy += UICore.ROW_HEIGHT + 5;
                    }
                }
            }

            // A NONE row keeps the sponsorship header from sitting over an empty section.
            if (Parent.careerSponsorship.Count == 0)
            {
                a = "NONE";
                _option.Add(new MenuOption(60, oy, OpenGL.INNER_WIDTH - 60, oy + UICore.ROW_HEIGHT, a, -1) { forceFont = Theme.DefaultFont, forceNoHighlight = true, overrideBackground = System.Drawing.Color.SlateGray, overrideColor = System.Drawing.Color.White });
                oy += UICore.ROW_HEIGHT + 5;
            }
        }

        public override void ProcessInput(float ms)
        {
            // The description lookup needs Parent, which the constructor cannot yet use.
            if (firstRun)
            {
                player = Parent.FindCareerPlayer();
                pd = PlayerDescriptionManager.Instance.List[player];
                CreateMenu();
                firstRun = false;
            }

            if (!IsDone && CanInteract())
            {
                UpdateOptionIndex();
                UpdateOptionIndexByKey();
                ProcessESC();

                // A confirm is either a click while an option is hovered and no key is held, or an
                // Enter press that was not down on the previous frame, so holding Enter fires
                // once.
                if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER)))
                {
                    SDL.Clear(false, 300);

                    switch (_index)
                    {
                        case 0:
                            // A step below 0.25 is raised back to 0.25 by the clamp in the
                            // CreateMenu call that follows.
                            pd.QualityOfLife -= 0.25f;
                            break;
                        case 1:
                            pd.QualityOfLife += 0.25f;
                            break;
                    }

                    // The list is rebuilt after any confirm, even one that hits neither arrow, to
                    // refresh the value text and arrow enabling.
                    CreateMenu();
                }
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this);

            // Each outstanding training unit shows as 30 minutes. With 3 units left the header
            // reads "LIFESTYLE - 90MIN LEFT". The suffix is dropped at zero or below.
            int needed = pd.TrainTime - pd.TotalTraining;

            UIHeaderManager.Instance.ShowHeader("LIFESTYLE" + (needed > 0 ? " - " + (needed * 30).ToString() + "MIN LEFT" : ""), true, "BACK", true, new Action(delegate { ForceESC(); }), null, false, null, GameState.AnimatingOut);

            RenderBase(ms);
            RenderBack(ms);

            ShowBackButton();

            RenderCursor();
            ProcessAnimation();
            ProcessTutorials();
        }
    }
}
