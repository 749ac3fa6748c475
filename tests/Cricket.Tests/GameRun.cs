using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Cricket.Main;
using Cricket.Main.GameObject;
using CricketHeroesAndroid;

namespace Cricket.Tests
{
    /// <summary>The game started as the host starts it (a fresh phone: new files folder), driven
    /// by the host's commands.</summary>
    public sealed class GameRun : IDisposable
    {
        public readonly Phone Phone;
        /// <summary>The phone's files folder; a new run given it starts the game again on the same phone.</summary>
        public readonly string Data;

        public GameRun(string data = null)
        {
            Data = data ?? Path.Combine(Path.GetTempPath(), "cricket-run-" + Guid.NewGuid().ToString("N"));
            Phone = new Phone(Data, new Size(960, 540));
        }

        /// <summary>The screen on top of the game's state stack (null before the game is loaded).</summary>
        public GameState Top
        {
            get
            {
                try { return MainActivity.game?.instance?.PeekIntoState; }
                catch (InvalidOperationException) { return null; }   // the frame thread changed the stack meanwhile
            }
        }

        /// <summary>Lets the game run until the condition holds; false after the timeout.</summary>
        public bool Until(Func<bool> condition, int timeoutMs = 60000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>The title screen, then taps past it to the main menu (off its buttons).</summary>
        public bool ToMainMenu()
        {
            return Until(() => Top is GameStateTitle)
                && Until(() => { Do("tap 900 500", "wait 400"); return Top is GameStateMainMenu; });
        }

        /// <summary>From the main menu: signs in (simulating the player's own match is paid for
        /// online) with hero bucks the test gives the account, then MATCH, NEW GAME, TOURNAMENT, CUSTOM.</summary>
        public bool ToCustomTournament()
        {
            // Social, then CONNECT, again while no sign-in is under way: a tap in the pull-out's
            // slide or a screen's first frame is lost.
            if (!Until(() =>
            {
                if (Top is GameStateMainMenu m && Game.Modal.Count == 0 && !MainActivity.Instance.IsConnecting && !MainActivity.Instance.IsConnected)
                    TapSettled(m.showPullout ? 200 : 77, m.showPullout ? 90 : 24);
                return MainActivity.Instance.IsConnected;
            })) return false;
            GameSparks.Core.GSLocalBackend.GrantCurrency("hero_bucks", 5);
            if (!TapTo<GameStateMatchMenu>(480, 140) || !TapTo<GameStateModeMenu>(480, 270) || !TapTo<GameStateTournamentSelectionMenu>(480, 304))
                return false;
            TapSettled(480, 154);
            return TapTo<GameStateTournamentMenu>(480, 154);
        }

        /// <summary>OPTIONS → GAMEPLAY's rain turned off and saved, as that menu does: a rain delay, its
        /// lost-overs message or a match abandoned in the rain would stop the balls a test waits for.</summary>
        public void RainOff()
        {
            OptionsManager.Instance.AllowRain = false;
            OptionsManager.Instance.Save(Game.APPFOLDER + Game.OptionsINI);
        }

        /// <summary>From the program's start, with rain off: MATCH, QUICK MATCH, this format, the weather, then HEADS at the toss
        /// with the computer set to play both sides; human is the control the quick match gave the player's side.</summary>
        public bool QuickMatchPastToss(string format, out TeamManager.Control human)
        {
            human = TeamManager.Control.CPU;
            if (!ToMainMenu()) return false;
            RainOff();
            if (!TapOption<GameStateMainMenu>("MATCH") || !TapOption<GameStateMatchMenu>("QUICK MATCH") || !TapOption<GameStateQuickMatch>(format)
                || !Until(() => { if (Top is GameStateShowWeather) Do("tap 480 270", "wait 400"); return Top is GameStateToss; }))
                return false;
            GameInstance game = MainActivity.game.instance;
            human = TeamManager.Instance.Controls.Values.First(c => c != TeamManager.Control.CPU);
            foreach (string team in new[] { game.BattingTeam, game.BowlingTeam })
                TeamManager.Instance.Controls[team] = TeamManager.Control.CPU;
            return TapWhile<GameStateToss>(275, 399);
        }

        /// <summary>A tap once the screen has settled and any hint over it has been tapped away.</summary>
        public void TapSettled(int x, int y)
        {
            Do("wait 700");
            for (int i = 0; i < 10 && (Game.Tutorial.Count > 0 || GameState.AnimatingOut); i++) Do("tap 900 500", "wait 500");
            Do("tap " + x + " " + y, "wait 400");
        }

        /// <summary>Taps this point, once settled, while the screen it was on stays on top; true once a T is.</summary>
        public bool TapTo<T>(int x, int y) where T : GameState
        {
            GameState from = Top;
            return Until(() => { if (Top == from) TapSettled(x, y); return Top is T; });
        }

        /// <summary>Taps this point while the screen T is on top; true once another screen is.</summary>
        public bool TapWhile<T>(int x, int y) where T : GameState
        {
            return Until(() => { if (Top is T) Do($"tap {x} {y}", "wait 400"); return !(Top is T); }, 30000);
        }

        /// <summary>Taps the option carrying this text on the screen T on top (a first-time hint is
        /// tapped away first) until that screen goes.</summary>
        public bool TapOption<T>(string text) where T : GameState
        {
            return Until(() =>
            {
                if (Top is T menu && !GameState.AnimatingOut && Game.Modal.Count == 0 && Game.Tutorial.Count == 0)
                {
                    Cricket.Main.UI.MenuOption o = menu._option?.ToList().FirstOrDefault(m => m.Text == text);
                    if (o != null) Do($"tap {(o.X1 + o.X2) / 2} {(o.Y1 + o.Y2) / 2}", "wait 400");
                }
                else if (Game.Tutorial.Count > 0) Do("tap 900 500", "wait 300");
                return !(Top is T);
            }, 30000);
        }

        /// <summary>On the screens that set a side picked by hand up after its XI: the batting
        /// order as it stands, the first keeper, then bowlers until the screen takes OK.</summary>
        public void SetUpSide()
        {
            GameState top = Top;
            if (top is GameStateSelectKeeper) TapRow(top._option.First(o => o.Index >= 0));
            if (top is GameStateSelectBowlers)
            {
                var rows = top._option.OfType<Cricket.Main.UI.MenuList>().Where(o => o.Index >= 0).ToList();
                foreach (var o in rows.Where(o => !o.Selected).Take((Top.Parent.Mode == GameInstance.GameMode.Test ? 4 : 5) - rows.Count(o => o.Selected)))
                    TapRow(o);
            }
            if (top is GameStateBattingOrder || top is GameStateSelectKeeper || top is GameStateSelectBowlers) TapSettled(880, 24);
        }

        void TapRow(Cricket.Main.UI.MenuOption o) => TapSettled((o.X1 + o.X2) / 2, (o.Y1 + o.Y2) / 2);

        /// <summary>Runs host commands, one a line.</summary>
        public void Do(params string[] commands)
        {
            foreach (string c in commands)
                Phone.Run(c);
        }

        public void Dispose()
        {
            Phone.Quit();
            // The phone would end the process; here the game's own worker threads are stopped
            // so that they leave the tests after this one alone.
            GameInstance instance = MainActivity.game?.instance;
            instance?.StopWorker();
            instance?.StopBackground();
            Thread.Sleep(500);
            // Nor would its game, or a hint, modal or loader of this run, be left for the next one.
            MainActivity.game = null;
            GameInstance.ActiveInstance?.State.Clear();
            global::Resources.Models.ModelCache.cache.Clear();
            Game.Tutorial.Clear();
            Game.TutorialState.Clear();
            Game.TutorialTimestamp.Clear();
            Game.Modal.Clear();
            Game.Loader.Clear();
            GameState.StartShowingModalTutorial = false;
            GameState.AnimatingOut = false;
            // Nor an autosave a finished tournament still owes to its next hub.
            GameInstance.autoSave = false;
        }
    }
}
