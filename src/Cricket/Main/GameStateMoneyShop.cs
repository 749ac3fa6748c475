/*
 * Provides two menu states built on GameSparks account data. GameStateMoneyShop lays out virtual
 * goods as a three-column grid of tiles and lets the user toggle one tile as the selection. Its
 * header BUY button pays with the hero_bucks currency or falls back to an app store purchase, then
 * refreshes the account and rebuilds the grid. GameStateMoneyExchange lets the user choose an
 * amount of hero bucks and spend it through a server event, crediting the converted sum to the
 * career player's Money. Both use the stored AccountDetailsResponse for the balance and replace it
 * with a fresh one after a successful transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources.Strings;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Utility.Graphics;
using Utility.Input;
using CricketHeroesAndroid;
using Emojis = CricketHeroesAndroid.MainActivity;

namespace Cricket.Main
{
    /// <summary>
    /// Shop grid. selected holds the chosen tile's position in _option, and each tile's itemIndex
    /// maps back into goods.
    /// </summary>
    [Serializable]
    public class GameStateMoneyShop : GameStateMenu
    {

        #region Members

        public int eIdx = -1;

        public int lIdx = -1;

        /// <summary>
        /// The start.
        /// </summary>
        private int start;

        private AccountDetailsResponse account;

        private List<ListVirtualGoodsResponse._VirtualGood> goods;

        private global::Resources.Models.AnimatedModel model;

        public PlayerDescription pd;

        /// <summary>
        /// Current hero_bucks balance from the stored account, or 0 when the currency is absent; it
        /// is shown in the header and changes when UpdatePurchase replaces the account.
        /// </summary>
        public int Money {
            get {
                return (int) (account.Currencies.GetLong("hero_bucks") ?? 0);
            }
        }

        public void RenderItem(MenuTile t, ListVirtualGoodsResponse._VirtualGood g)
        {

        }

        /// <summary>
        /// Returns the hero_bucks price of a good, or -1 when it has no cost data or no hero_bucks
        /// entry. Buy treats a negative cost as a good sold only through the app store, and
        /// CreateMenu shows a price only when the cost is above 0.
        /// </summary>
        public int GetCost(ListVirtualGoodsResponse._VirtualGood g)
        {
            if (g.CurrencyCosts == null)
                return -1;
            if (g.CurrencyCosts.BaseData == null)
                return -1;
            if (!g.CurrencyCosts.BaseData.ContainsKey("hero_bucks"))
                return -1;
            return Int32.Parse(g.CurrencyCosts.BaseData["hero_bucks"].ToString());
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            int padding = 10;
            int eH = 310;
            int ww = (int) (global::Utility.Graphics.OpenGL.INNER_WIDTH * 0.4f);
            int lw = global::Utility.Graphics.OpenGL.INNER_WIDTH - ww;

            // Three tiles per row: bww = (INNER_WIDTH - 90) / 3 leaves 35 pixels at each side and
            // 10 between tiles. With INNER_WIDTH 1290, each tile is 400 wide and the columns start
            // at 35, 445 and 855.
            int bww = (OpenGL.INNER_WIDTH  - 90) / 3;
            int bhh = (OpenGL.INNER_HEIGHT - 80) / 3;

            int sx = 35;
            int sy = 30 + 30;
            int x = 30;
            int nn = 0;
            for (int i = 0; i < goods.Count; i++)
            {
                // Goods limited to a quantity of one that the account already owns are left out,
                // so tile positions and goods indices can differ. itemIndex keeps the goods index:
                // if goods[0] is skipped, goods[1] becomes the first tile, with option index 10
                // and itemIndex 1.
                if (goods[i].MaxQuantity == 1 && MainActivity.Instance.GetBoughtItems(account, goods[i].ShortCode) > 0)
                    continue;
                var cost = GetCost(goods[i]);
                // Option indices start at 10 (padding) so ProcessInput can tell tiles apart from
                // lower-numbered options. The description gets a price suffix after || only for a
                // positive cost, so a cost of 250 becomes 250HB.
                MenuTile t = new MenuTile(sx, sy, sx + bww, sy + bhh, goods[i].Name, goods[i].Description + "||" + (cost>0 ? cost.ToString() + "HB" : ""), padding + _option.Count, false);
                t.texture = "texture://." + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + goods[i].ShortCode + ".png";

                t.forceFont = Theme.DefaultFont75;
                t.selected = _option.Count == selected;
                t.itemIndex = i;
                // The good is copied into a local because the loop variable i is shared by every
                // closure; capturing good gives each tile's render callback its own item.
                var good = goods[i];
                t.render = () => {RenderItem(t, good);};
                _option.Add(t);

                sx += bww + 10;
                nn++;
                // After the third tile in a row, x returns to the left margin and y moves down by
                // one tile height plus 10.
                if (nn == 3) {
                    sx = 35;
                    sy += bhh + 10;
                    nn = 0;
                }
            }
        }

        /// <summary>
        /// Position in _option of the selected tile, or -1 for none; BUY is enabled only while it
        /// is not -1.
        /// </summary>
        public int selected = -1;

        public GameStateMoneyShop(AccountDetailsResponse _account, GSEnumerable<ListVirtualGoodsResponse._VirtualGood> _goods)
        {
            // Goods are copied out of the GSEnumerable into a list so CreateMenu and the purchase
            // methods can index them.
            ReverseRender = true;

            account = _account;
            goods = new List<ListVirtualGoodsResponse._VirtualGood>();
            foreach (var g in _goods)
            {
                goods.Add(g);
            }

            enterAnimate = false;

            firstRun = true;
        }


        public override void ProcessInput(float ms)
        {
            // The first call only builds the grid and returns, so no click is handled on that
            // tick.
            if (firstRun)
            {
                firstRun = false;

                CreateMenu(false);
                return;
            }

            UpdateOptionIndex();
            UpdateListIndex();

            ProcessESC(true);

            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear();

                // Tile clicks (index 10 and up) toggle the selection: clicking the selected tile
                // clears it, and clicking another tile moves it there. The grid is rebuilt to
                // update the highlights.
                if (_index >= 10) {
                    var o = _index - 10;
                    if (o != selected)
                        selected = _index - 10;
                    else
                        selected = -1;
                    CreateMenu(false);
                }
            }


        }

        public void UpdatePurchase()
        {
            // The good is resolved from the current selection when this is called, not when the
            // response arrives. The callback replaces the account, updates the bought-items record
            // and rebuilds with no selection, which also hides a single-quantity good that was
            // just bought.
            var g = goods[(_option[selected] as MenuTile).itemIndex];
            MainActivity.Instance.GameSparkGetAccountDetails((response2) => {
                SDL.PlaySound("success");
                account = response2;

                if (g.ShortCode == "item_no_ads") {
                    Game.AddToast("Yay! No more ads.", Emojis.Emoji("celebrate"));
                } else {
                    Game.AddToast("Thanks for buying [" + g.Name + "].", Emojis.Emoji("celebrate"));
                }
                MainActivity.Instance.CheckBoughtItems(account);
                selected = -1;

                CreateMenu(false);
            });
        }

        public void ProcessBuy()
        {
            var g = goods[(_option[selected] as MenuTile).itemIndex];
            // The store product id is the short code with item replaced by product, so item_no_ads
            // becomes product_no_ads; Replace changes every occurrence. When the store purchase
            // completes, an event_purchase event carrying the short code is sent and the account
            // is refreshed.
            MainActivity.Instance.BuyProduct(g.ShortCode.Replace("item", "product"), () => {
                // Purchase item
                var b = new Dictionary<string, object>();
                b.Add("item_shortcode", g.ShortCode);
                MainActivity.Instance.GameSparkEvent("event_purchase", null, null, b);
                UpdatePurchase();
            });
        }
        /// <summary>
        /// No-op used as the dialog's decline action.
        /// </summary>
        public void ProcessNone()
        {
            
        }

        /// <summary>
        /// Buys the selected good. A good without a hero_bucks price goes straight to the store;
        /// otherwise the server purchase is tried first. On any error response, the user is offered
        /// the store if the good has a GooglePlayProductId, or is told they cannot afford it.
        /// </summary>
        public void Buy()
        {
            var g = goods[(_option[selected] as MenuTile).itemIndex];

            if (GetCost(g) < 0) {
                ProcessBuy();
                return;
            }

            MainActivity.Instance.GameSparkBuyVirtualGoods(g.ShortCode, response => {
                if (!response.HasErrors) {
                    UpdatePurchase();
                } else {
                    // Insufficient Hero Bucks
                    if (!String.IsNullOrEmpty(g.GooglePlayProductId)) {
                        // Purchase Google Play
                        GameState s = new GameStateDialog("WARNING!", "You don't have enough Hero Bucks to buy this item. Do you want to buy it from the app store?", ProcessBuy, ProcessNone, true);
                        // The dialog gets this state's Parent and is pushed directly onto its
                        // state stack, with ProcessBuy and ProcessNone as its two actions.
                        s.Parent = Parent;
                        Parent.State.Push(s);
                    } else {
                        Game.AddToast("You cannot afford this.", Emojis.Emoji("fail"));
                    }
                }
            });
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }

            BackgroundManager.Instance.Draw(this, true);

            OpenGL.Color3(1,1,0);

            // The empty message depends on goods, not on the tiles shown, so it does not appear
            // when every good is hidden as already bought.
            if (goods.Count == 0) {
                string message = "There are no items to show.";
                UICore.ShowMessage(message, Color.White, false, true, false);
            }

            OpenGL.SetColour(Color.White);

            RenderBase(ms);
            RenderBack(ms);
            // The header shows the current balance and enables BUY only while a tile is selected.
            UIHeaderManager.Instance.ShowHeader("SHOP - " + Money + " HERO BUCKS",true, "BACK", true, () => {
                ForceESC();
            }, "BUY", selected != -1, () => {
                Buy();
            }, fadeOut: GameState.AnimatingOut);

            ShowBackButton();
            RenderCursor();

            RenderBack(ms);

            ProcessFadeIn();            
        }

        #endregion
    }

    /// <summary>
    /// Exchange screen: amount is the account's hero bucks balance, hb is the number chosen to
    /// spend and converted is the in-game money that hb buys.
    /// </summary>
    [Serializable]
    public class GameStateMoneyExchange : GameStateMenu
    {

        public int amount;

        public int hb;

        public int converted;

        private PlayerDescription pd;

        private string player;

        private AccountDetailsResponse account;

        /// <summary>
        /// Only the balance is read here; the player and conversion data are loaded on the first
        /// ProcessInput call.
        /// </summary>
        public GameStateMoneyExchange(AccountDetailsResponse _account)
        {
            account = _account;
            CalculateMoney();
        }

        public void CalculateMoney()
        {
            // Reads the hero_bucks balance, or 0 when absent; it is called again after each
            // successful spend.
            amount = (int)(account.Currencies.GetLong("hero_bucks") ?? 0);
        }

        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            // Centres two rows. The first is a stepper for hb whose decrement (1) and increment
            // (2) arrows are enabled only while hb > 0 and hb < amount. The second shows the
            // converted sum with both arrows disabled. pd must be set before this runs, because
            // the second row's label is currency entry [0] for the player's nationality.
            int py = 20 + (OpenGL.INNER_HEIGHT - 40) / 2 - (UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING + UICore.BUTTON_HEIGHT) / 2;
            int multi = UICore.BUTTON_WIDTH * 2 + UICore.BUTTON_PADDING * 3 + 50;

            AddMultioptionButton(35, py, OpenGL.INNER_WIDTH - 35, py + UICore.BUTTON_HEIGHT, 1, hb > 0, 2, hb < amount, "HERO BUCKS", hb.ToString(), null, 9000);
            py += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            AddMultioptionButton(35, py, OpenGL.INNER_WIDTH - 35, py + UICore.BUTTON_HEIGHT, 3, false, 4, false, RegionalDescriptionManager.Instance.currency[pd.Nationality][0].ToString(), Strings.FormatMoney(converted), null, 9001);
            py += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                player = Parent.FindCareerPlayer();
                hb = 1;

                pd = PlayerDescriptionManager.Instance.List[player];

                // converted = (int)(hb * 2 / rate), with rate parsed from currency entry [1] for
                // the player's nationality. For example, hb = 3 with rate 1.5 gives 4, while a
                // rate of 4 gives (int)1.5 = 1.
                converted = (int)((hb * 2)/ float.Parse(RegionalDescriptionManager.Instance.currency[pd.Nationality][1].ToString()));

                // The tutorial text is attached to option 9000, the hero bucks row.
                tutorialIndex = new List<int>(new int[] { 9000 });
                tutorialText = new List<string>(new string[] { "Each Hero Buck is  worth " + RegionalDescriptionManager.Instance.currency[pd.Nationality][0].ToString() + converted.ToString() });

                // CreateMenu runs only after pd is loaded, since the second row needs the player's
                // nationality.
                CreateMenu(false);
                firstRun = false;
            }

            UpdateOptionIndex();

            ProcessESC();

            if (SDL.LeftButton && _index != -1)
            {
                SDL.Clear();
                switch (_index)
                {

                    // Each arrow steps hb by one, recomputes converted and rebuilds, so the
                    // arrows' enabled state follows the new hb.
                    case 1:
                        hb--;
                        converted = (int)((hb * 2) / float.Parse(RegionalDescriptionManager.Instance.currency[pd.Nationality][1].ToString()));
                        CreateMenu(false);
                        break;
                    case 2:
                        hb++;
                        converted = (int)((hb * 2) / float.Parse(RegionalDescriptionManager.Instance.currency[pd.Nationality][1].ToString()));
                        CreateMenu(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Spends hb hero bucks through the event_spend server event while a modal is shown and
        /// Busy is set. requestSpend makes sure the request is sent only on the first run of the
        /// modal callback. modal is declared before AddModal so the response callback can remove
        /// that same modal. On an error response, only Busy is cleared.
        /// </summary>
        public void Next()
        {
            Busy = true;

            bool requestSpend = true;

            Action modal = null;
            modal = Game.AddModal(() =>
            {
                UpdateInModal();
                if (requestSpend)
                {
                    requestSpend = false;
                    var e = new Dictionary<string, object>();
                    e.Add("field_amount", hb);
                    MainActivity.Instance.GameSparkEvent("event_spend", null, null, e, response => {
                        Game.RemoveModal(modal);
                        if (!response.HasErrors)
                        {
                            MainActivity.Instance.GameSparkGetAccountDetails((response2) => {
                                Busy = false;

                                SDL.PlaySound("success");
                                Game.AddToast("Money in the bank!", Emojis.Emoji("celebrate"));
                                Game.AddToast("Don't forget to save your game! You will lose your new savings otherwise.", Emojis.Emoji("warning"));                            

                                // The credit uses converted as it stands when the account reply
                                // arrives, before hb is reset to 1 and converted recomputed.
                                pd.Money += converted;
                                hb = 1;
                                converted = (int)((hb * 2) / float.Parse(RegionalDescriptionManager.Instance.currency[pd.Nationality][1].ToString()));

                                account = response2;
                                CalculateMoney();
                                CreateMenu(false);
                            });

                        } else {
                            // Insufficient funds
                            Busy = false;
                        }
                    });
                }
            }, false);
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid())
            {
                Parent.SkipRender();
                return;
            }
            BackgroundManager.Instance.Draw(this, true);
            // OK is enabled only when hb is between 1 and the balance.
            UIHeaderManager.Instance.ShowHeader(amount + " HERO BUCKS", true, "BACK", true, () => {
                ForceESC();
            }, "OK", hb > 0 && hb <= amount, () => {
                Next();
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
