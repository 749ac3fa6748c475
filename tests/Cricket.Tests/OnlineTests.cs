/*
 * Checks the online features against a local GameSparks backend. OnlineJobTests drives the whole
 * app through GameRun with screen taps: it connects, then fails to buy with a zero balance.
 * OnlineTests calls the activity directly, with GS initialised on a test platform and
 * GSLocalBackend seeded with goods or currency per test. Fetch turns the activity's callback
 * requests into blocking calls. Dispose restores the static MainActivity.game and clears the modal
 * stack, since the ad test replaces one and screens push onto the other.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Cricket.Main;
using CricketHeroesAndroid;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Utility.Graphics;
using Xunit;

namespace Cricket.Tests
{
    public class OnlineJobTests
    {
        [Fact]
        public void ConnectThenShopRefusesWhatTheZeroBalanceCannotPay()
        {
            using var run = new GameRun();
            Assert.True(run.Until(() => run.Top is GameStateTitle), "title, not " + run.Top);
            // The tap is repeated with waits until the main menu shows, since one tap may not pass
            // every screen after the title.
            Assert.True(run.Until(() => { run.Do("tap 900 500", "wait 400"); return run.Top is GameStateMainMenu; }));
            var menu = (GameStateMainMenu)run.Top;
            // Without a connection the shop and the editors are shut.
            Assert.True(menu._option.Where(o => o.Text == "SHOP" || o.Text == "EDITORS").All(o => o.Disabled));

            // Social, then CONNECT: the local account signs in and the backend makes the player.
            Assert.True(run.Until(() => { run.Do("wait 500", menu.showPullout ? "tap 200 89" : "tap 78 24", "wait 800"); return MainActivity.Instance.IsConnected; }), "CONNECT signs in");

            // TapTo taps 480,279, where SHOP sits, until the money shop is on top.
            Assert.True(run.TapTo<GameStateMoneyShop>(480, 279), "the shop lists the backend's goods");
            // Beach, then BUY, each again while the shop stays: a touch in its first frame is cleared with the change of screen.
            Assert.True(run.Until(() =>
            {
                // selected is -1 until an item is chosen, so the first tap picks Beach at 780,136
                // and later ones press BUY at 881,24.
                if (run.Top is GameStateMoneyShop shop) run.Do("wait 500", shop.selected == -1 ? "tap 780 136" : "tap 881 24", "wait 300");
                return run.Top is GameStateDialog;
            }), "zero Hero Bucks: the shop offers the app store instead");

            // YES, again while the dialog stays: a touch in its first frame is cleared with the change of screen.
            // The store answers unpaid, so the shop still offers Beach.
            Assert.True(run.TapWhile<GameStateDialog>(275, 299), "YES closes the dialog");
            // ToArray searches a copy of the toast collection; t?. skips null entries, and the
            // wait is raised to 30 seconds.
            Assert.True(run.Until(() => Game.Toasts.ToArray().Any(t => t?.Text == "Could not complete purchase"), 30000), "the unpaid toast, on " + run.Top?.GetType().Name);
            Assert.True(run.Top is GameStateMoneyShop);
            Assert.Contains(((GameStateMoneyShop)run.Top)._option, o => o.Text == "Beach");
            Assert.False(MainActivity.Instance.HasMode(GameInstance.GameMode.Beach));
        }
    }

    public class OnlineTests : IDisposable
    {
        private readonly MainActivity activity;
        private readonly GameInstance game;
        /// <summary>
        /// Captured when the test object is built, before any test replaces MainActivity.game.
        /// </summary>
        private readonly Game savedGame = MainActivity.game;

        public OnlineTests()
        {
            // A fresh files folder: a new backend account (no balance, nothing owned) and no preferences.
            string dir = Path.Combine(Path.GetTempPath(), "cricket-online-" + Guid.NewGuid().ToString("N"));
            Android.App.Application.Context = new Android.App.Application(dir, new Size(OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT));
            TestGame.Start();
            activity = MainActivity.Instance = new MainActivity();
            new Android.App.Instrumentation().CallActivityOnCreate(activity, null);
            game = new GameInstance(false);
            // Binds the GameSparks SDK to a test platform for this activity, so its requests are
            // answered by the local backend.
            GS.Initialise(new TestAndroid.GSPlatform(activity));
            // Marks the activity connected directly, skipping the sign-in screens that
            // OnlineJobTests goes through.
            activity.IsConnected = true;
        }

        public void Dispose()
        {
            MainActivity.game = savedGame;
            Game.Modal.Clear();
        }

        // Sends a request through the game's accessor and waits for the backend's answer.
        private static T Fetch<T>(Action<Action<T>> request)
        {
            T result = default;
            var answered = new ManualResetEventSlim();
            // The callback stores the response and sets the event. If no answer comes within 5000
            // ms the assert fails, so default is never returned silently.
            request(r => { result = r; answered.Set(); });
            Assert.True(answered.Wait(5000), "the backend answers");
            return result;
        }

        private static bool Until(Func<bool> condition)
        {
            // SpinUntil gives false once 5000 ms pass without the condition holding.
            return SpinWait.SpinUntil(condition, 5000);
        }

        [Fact]
        public void BoughtItemsUnlockOnlyWhileTheBackendListsThemAsOwned()
        {
            GSLocalBackend.GrantGoods("item_no_ads", 1);
            GSLocalBackend.GrantGoods("item_mode_hk6", 1);
            activity.EnableMode(GameInstance.GameMode.Test);   // an unlock the account does not back
            AccountDetailsResponse account = Fetch<AccountDetailsResponse>(activity.GameSparkGetAccountDetails);

            // Local unlocks are brought in line with the account: no_ads turns ads off, hk6
            // enables Hong Kong Sixes, and the unbacked Test mode is dropped.
            activity.CheckBoughtItems(account);
            Assert.False(activity.HasAds);
            Assert.True(activity.HasMode(GameInstance.GameMode.HongKongSixes));
            Assert.False(activity.HasMode(GameInstance.GameMode.Test));
            Assert.False(activity.HasMode(GameInstance.GameMode.Beach));

            // Signed out, nothing counts as owned.
            activity.IsConnected = false;
            // With IsConnected false, the same account response brings ads back and removes the
            // owned mode.
            activity.CheckBoughtItems(account);
            Assert.True(activity.HasAds);
            Assert.False(activity.HasMode(GameInstance.GameMode.HongKongSixes));
        }

        [Fact]
        public void VirtualGoodIsBoughtOnlyWithTheBalance()
        {
            AccountDetailsResponse account = Fetch<AccountDetailsResponse>(activity.GameSparkGetAccountDetails);
            ListVirtualGoodsResponse goods = Fetch<ListVirtualGoodsResponse>(activity.GameSparkListVirtualGoods);
            var shop = new GameStateMoneyShop(account, goods.VirtualGoods) { Parent = game };
            game.State.Push(shop);
            shop.CreateMenu();
            // Buy acts on selected, so it is pointed at the Beach entry.
            shop.selected = shop._option.FindIndex(o => o.Text == "Beach");

            shop.Buy();
            Assert.True(Until(() => game.State.Peek() is GameStateDialog), "without the balance the app store is offered");
            account = Fetch<AccountDetailsResponse>(activity.GameSparkGetAccountDetails);
            Assert.Equal(0, activity.GetBoughtItems(account, "item_mode_beach"));

            // The store dialog is popped so the shop is on top again before the second Buy.
            game.State.Pop();
            // 250 granted and 50 left after buying shows Beach costs 200 on this backend.
            GSLocalBackend.GrantCurrency("hero_bucks", 250);
            shop.Buy();
            // Waits for the shop list to shrink to three entries once Beach is owned and removed.
            Assert.True(Until(() => shop._option.Count == 3), "the balance pays: the owned mode leaves the shop");
            Assert.True(activity.HasMode(GameInstance.GameMode.Beach));
            Assert.Equal(50, shop.Money);
            Assert.DoesNotContain(shop._option, o => o.Text == "Beach");
        }

        [Fact]
        public void AchievementEarnedOfflineIsReportedOnceConnected()
        {
            // The first report is made offline; the second, once connected, is the one the backend
            // records as the Centurion achievement.
            activity.IsConnected = false;
            activity.GameSparkAchievement("event_centurion", "Score a 100 in any format");
            activity.IsConnected = true;
            activity.GameSparkAchievement("event_centurion", "Score a 100 in any format");

            ListAchievementsResponse list = Fetch<ListAchievementsResponse>(activity.GameSparkListAchievements);
            Assert.Contains(list.Achievements, a => a.Name == "Centurion" && a.Earned == true);
        }

        [Fact]
        public void AdIsShownEveryMaxAdsthCallAndNeverWithoutAds()
        {
            // ShowAds reads the static MainActivity.game, so a Game wrapping this instance is
            // installed; Dispose puts back the saved one.
            MainActivity.game = new Game { instance = game };
            MainActivity.skippedAds = 0;
            int calls = 0;

            // With 3 as the limit, the first two calls run the callback at once and show no ad.
            activity.ShowAds(() => calls++, 3, false);
            activity.ShowAds(() => calls++, 3, false);
            Assert.Equal(2, calls);
            Assert.False(activity.showingAd);

            // The third call asks the ad network; its interstitial fails to load and the game goes on.
            activity.ShowAds(() => calls++, 3, false);
            // The third call sets showingAd while the interstitial loads; its failure runs the
            // callback, clears showingAd and resets skippedAds to 0.
            Assert.True(activity.showingAd);
            Assert.True(Until(() => calls == 3));
            Assert.False(activity.showingAd);
            Assert.Equal(0, MainActivity.skippedAds);

            activity.RemoveAds();
            for (int i = 0; i < 4; i++)
                activity.ShowAds(() => calls++, 3, false);
            // After RemoveAds each of the four calls runs the callback at once: 3 + 4 = 7, with no
            // ad and skippedAds still 0.
            Assert.Equal(7, calls);
            Assert.False(activity.showingAd);
            Assert.Equal(0, MainActivity.skippedAds);
        }
    }
}
