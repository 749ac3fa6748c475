/*
 * Shows the shop's category menu with five centred buttons: bats, pads, gloves, helmets and the
 * hero bucks exchange. Choosing one of the first four animates this menu out and pushes a
 * GameStateShop for that category. EXCHANGE fetches the GameSparks account details and opens
 * GameStateMoneyExchange with them, or shows a toast if the request fails.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Utility.Graphics;
using Utility.Input;
using CricketHeroesAndroid;
using GameSparks.Api.Responses;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateShopOptions : GameStateMenu
    {
        public GameStateShopOptions()
        {
            firstRun = true;
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            // The starting y centres a column of five buttons (four button-plus-padding steps and
            // one final button) in the area below the top 20 pixels.
            int py = 20 + (OpenGL.INNER_HEIGHT - 20) / 2 - ((UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING) * 4 + UICore.BUTTON_HEIGHT) / 2;

            // Option indices run from 1 to 5 in display order; ProcessInput maps them to the shop
            // categories and the exchange.
            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, py, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, py + UICore.BUTTON_HEIGHT,
                "BATS", 1));
            py += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, py, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, py + UICore.BUTTON_HEIGHT,
                "PADS", 2));
            py += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, py, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, py + UICore.BUTTON_HEIGHT,
               "GLOVES", 3));
            py += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, py, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, py + UICore.BUTTON_HEIGHT,
                "HELMETS", 4));
            py += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            _option.Add(new MenuOption(OpenGL.INNER_WIDTH / 2 - UICore.BUTTON_WIDTH / 2, py, OpenGL.INNER_WIDTH / 2 + UICore.BUTTON_WIDTH / 2, py + UICore.BUTTON_HEIGHT,
                "EXCHANGE", 5));

            py += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                CreateMenu(false);
                firstRun = false;
            }

            // Input is ignored once the state is done or while interaction is blocked.
            if (IsDone || !CanInteract())
                return;

            UpdateOptionIndex();
            UpdateOptionIndexByKey();

            ProcessESC();
            // An option is activated by a mouse click that did not come from key navigation, or by
            // a fresh Enter press while an option is highlighted.
            if ((SDL.LeftButton && _index != -1 && !keyPressed) || (SDL.Key(SDL.SDLK_ENTER) && !SDL.OldKey(SDL.SDLK_ENTER) && _index != -1))
            {
                SDL.Clear();
                if (_index < 5)
                {
                    AnimateOut(ProcessVisual, () => {
                        // Indices 1 to 4 map to shop categories 0 to 3; for example, PADS (2)
                        // opens GameStateShop(1).
                        var s = new GameStateShop(_index - 1);
                        s.Parent = Parent;
                        Parent.State.Push(s);
                        fadedOut = false;
                    });
                } else {
                    // All your money exchange bussiness
                    MainActivity.Instance.GameSparkGetAccountDetails((response) => {
                        // On a failed fetch only a toast is shown and this menu stays open.
                        if (response.HasErrors) {
                            Game.AddToast("Could not fetch your account details", CricketHeroesAndroid.MainActivity.Emoji("fail"));
                            return;
                        } else {
                            Parent.AddState(new GameStateMoneyExchange(response));
                        }
                    });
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
            BackgroundManager.Instance.Draw(this, true);
            UIHeaderManager.Instance.ShowHeader("SHOP FOR", true, "BACK", true, () => {
                ForceESC();
            }, fadeOut: GameState.AnimatingOut);
            RenderBase(ms);
            RenderBack(ms);
            ShowBackButton();
            RenderCursor();
            ProcessAnimation();
            ProcessTutorials();
        }
    }
}
