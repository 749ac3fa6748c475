/*
 * Lets the career player split their training time across six activities, in units of 30 minutes.
 * On the first ProcessInput call, it loads the player's PlayerDescription and builds one row per
 * activity. Each row has a left arrow (even id) that removes a unit and a right arrow (odd id)
 * that adds one. Every press changes the matching counter and rebuilds the menu, so arrow states
 * and minute labels follow the new counts. ProcessVisual shows the still unallocated minutes in
 * the header.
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
    public class GameStateGameCareerTrainingMenu : GameStateMenu
    {
        int skill;
        /// <summary>
        /// Set on the first ProcessInput call; CreateMenu and ProcessVisual both read it.
        /// </summary>
        PlayerDescription pd;
        string player;

        public GameStateGameCareerTrainingMenu() 
            : base() 
        {
            firstRun = true;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            // Tutorial
            if (pd.TrainWeights > 0)
            {
                // The values 10000 to 10005 are also the last argument of the six rows below, in
                // order, pairing those rows with the third to eighth texts.
                tutorialIndex = new List<int>() { -1, -1, 10000, 10001, 10002, 10003, 10004, 10005 };
                tutorialText = new List<string>() { "Looks like this is your first time here. Let's take a look at how your training schedule is laid out." 
                , "Every timeslot unit represents 30min of time. You currently spend " + (pd.TrainWeights*30).ToString() + "min training with weights."
                , "Weight training increases your strength."
                , "Cardio training increases your stamina and fitness."
                , "Yoga reduces the risk of injuries."
                , "Batting training helps to solidify your technique."
                , "Bowling training helps to nail down your accuracy."
                , "Fielding training helps to hone your skills." };
            }

            _option = new List<MenuOption>();

            int top_y = 60;

            // Main Screen
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 0, (pd.TrainWeights > 0), 1, (pd.TotalTraining < pd.TrainTime), "WEIGHTS", (pd.TrainWeights*30).ToString()+"min", null, 10000);
            top_y += UICore.BUTTON_HEIGHT + 5;
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 2, (pd.TrainCardio > 0), 3, (pd.TotalTraining < pd.TrainTime), "CARDIO", (pd.TrainCardio*30).ToString()+"min", null, 10001);
            top_y += UICore.BUTTON_HEIGHT + 5;
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 4, (pd.TrainStretch > 0), 5, (pd.TotalTraining < pd.TrainTime), "YOGA", (pd.TrainStretch*30).ToString()+"min", null, 10002);
            top_y += UICore.BUTTON_HEIGHT + 5;
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 6, (pd.TrainBatting > 0), 7, (pd.TotalTraining < pd.TrainTime), "BATTING", (pd.TrainBatting*30).ToString()+"min", null, 10003);
            top_y += UICore.BUTTON_HEIGHT + 5;
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 8, (pd.TrainBowling > 0), 9, (pd.TotalTraining < pd.TrainTime), "BOWLING", (pd.TrainBowling*30).ToString()+"min", null, 10004);
            top_y += UICore.BUTTON_HEIGHT + 5;
            AddMultioptionButton(60, top_y, OpenGL.INNER_WIDTH - 60, top_y + UICore.BUTTON_HEIGHT, 10, (pd.TrainFielding > 0), 11, (pd.TotalTraining < pd.TrainTime), "FIELDING", (pd.TrainFielding*30).ToString()+"min", null, 10005);
            top_y += UICore.BUTTON_HEIGHT + 5;
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                player = Parent.FindCareerPlayer();
                pd = PlayerDescriptionManager.Instance.List[player];
                // pd must be set before this call, because CreateMenu reads it every time.
                CreateMenu(false);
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
                        // Counts change here without any bounds check; the limits come only from
                        // the arrow enabled flags built in CreateMenu.
                        case 0: pd.TrainWeights--; break;
                        case 1: pd.TrainWeights++; break;
                        case 2: pd.TrainCardio--; break;
                        case 3: pd.TrainCardio++; break;
                        case 4: pd.TrainStretch--; break;
                        case 5: pd.TrainStretch++; break;
                        case 6: pd.TrainBatting--; break;
                        case 7: pd.TrainBatting++; break;
                        case 8: pd.TrainBowling--; break;
                        case 9: pd.TrainBowling++; break;
                        case 10: pd.TrainFielding--; break;
                        case 11: pd.TrainFielding++; break;
                    }
                    // The menu is rebuilt after every press, even for an id with no case, so
                    // labels, enabled arrows and the tutorial reflect the new counts.
                    CreateMenu();
                }		
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {            
            // Check State Validity
            if (IsStateInvalid())
            {
                // While the state is invalid, the frame is skipped and nothing below runs.
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this);

            // Remaining time is (TrainTime - TotalTraining) * 30 minutes, shown only when
            // positive: TrainTime 16 and TotalTraining 10 gives TRAINING - 180MIN LEFT.
            UIHeaderManager.Instance.ShowHeader("TRAINING"+(pd.TrainTime - pd.TotalTraining > 0 ? " - "+((pd.TrainTime - pd.TotalTraining)*30).ToString()+"MIN LEFT" : ""), true, "BACK", true, delegate { ForceESC(null); }, null, false, null, GameState.AnimatingOut);

            RenderBase(ms);

            RenderBack(ms);

            ShowBackButton();

            RenderCursor();

            ProcessAnimation();
            
            ProcessTutorials();
        }
    }
}
