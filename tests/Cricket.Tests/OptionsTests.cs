/*
 * Drives the full game through GameRun with screen taps to check settings that must outlive a
 * restart. A second GameRun built on the first run's Data folder stands for a new start of the
 * app. One test changes an option row, another resets the tutorials, and the last serves a newer
 * special.cfg from a local HTTP server for the game to download. The helpers repeat command lists
 * until a condition holds, and ToOptions walks title to main menu to OPTIONS. finally blocks put
 * the shared OptionsManager values back for later tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.GameObject.Config;
using Xunit;

namespace Cricket.Tests
{
    public class OptionsTests
    {
        // Gives the commands again until the condition holds (the first taps on a screen may only
        // dismiss the hints of a first visit).
        static void Until(GameRun run, Func<bool> condition, string what, params string[] commands)
        {
            // The commands are sent again on every poll and the condition is checked after them.
            // The message names the screen left on top when the wait fails.
            Assert.True(run.Until(() => { run.Do(commands); return condition(); }), what + ", on " + run.Top?.GetType().Name);
        }

        static bool ShowingHintOf<T>() where T : GameState
        {
            // Searches a copy of the tutorial queue for a hint belonging to a screen of type T.
            return Game.TutorialState.ToArray().Any(s => s is T);
        }

        static void ToOptions(GameRun run)
        {
            Assert.True(run.Until(() => run.Top is GameStateTitle), "the staged load ends on the title");
            Until(run, () => run.Top is GameStateMainMenu, "title and profile passed", "tap 480 270", "wait 400");
            Until(run, () => run.Top is GameStateOptionsMenu, "OPTIONS", "tap 480 209", "wait 400");
        }

        [Fact]
        public void AnOptionRowChangedOnTheScreenHoldsAfterARestart()
        {
            string data;
            try
            {
                using (var run = new GameRun())
                {
                    // run.Data is the write folder, kept so the second run starts from the same
                    // saved files.
                    data = run.Data;
                    ToOptions(run);
                    Until(run, () => run.Top is GameStateGamePlayOptionsMenu, "GAME", "tap 480 209", "wait 400");
                    // VARIATION's right arrow: NORMAL (4) to SPICEY.
                    Until(run, () => OptionsManager.Instance.PitchVariation == 5, "VARIATION changed", "tap 896 235", "wait 400");
                }
                OptionsManager.Instance.PitchVariation = 4;   // as a new process holds it before options.ini is read
                using (var run = new GameRun(data))
                {
                    Assert.True(run.Until(() => run.Top is GameStateTitle));
                    // The second start read options.ini, restoring the 5 saved by the first run.
                    Assert.Equal(5, OptionsManager.Instance.PitchVariation);
                }
            }
            finally
            {
                // Restores the shared singleton even if an assert failed.
                OptionsManager.Instance.PitchVariation = 4;
            }
        }

        [Fact]
        public void ResetTutorialsBringsTheHintsBackAndTheGameStillStarts()
        {
            string data;
            using (var run = new GameRun())
            {
                data = run.Data;
                ToOptions(run);
                const string seen = "tutorial-GameStateMainMenu-0";
                Assert.True(SettingsManager.Instance.SettingIs(seen, "true"), "a first start showed the menu's hint");
                // RESET TUTORIALS, again until its confirmation shows (a tap in the menu's first frame is lost).
                Assert.True(run.Until(() => { if (!ShowingHintOf<GameStateOptionsMenu>()) run.Do("tap 480 349", "wait 400"); return ShowingHintOf<GameStateOptionsMenu>(); }), "the reset is confirmed");
                // The reset has cleared the main menu's seen flag.
                Assert.False(SettingsManager.Instance.SettingIs(seen, "true"));
                Until(run, () => run.Top is GameStateMainMenu, "back on the main menu", "tap 480 500", "wait 300", "back", "wait 400");
                Assert.True(run.Until(() => ShowingHintOf<GameStateMainMenu>()), "the menu's hint shows again");
            }
            // The flags of the database steps outlive the reset, so the next start loads as before.
            using (var run = new GameRun(data))
                Assert.True(run.Until(() => run.Top is GameStateTitle), "the staged load finishes");
        }

        [Fact]
        public void ANewerAssetListIsDownloadedIntoTheWriteFolderAndUsed()
        {
            // Port 0 makes the system pick a free port; the listener is stopped at once so
            // HttpListener can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string server = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            // The served special.cfg raises SKILL_BATTING from 1 to 3, so the value read shows
            // which copy the game used.
            string special = File.ReadAllText(TestGame.Shipped("data/special.cfg")).Replace("SKILL_BATTING=1", "SKILL_BATTING=3");
            using var http = new HttpListener();
            http.Prefixes.Add(server);
            http.Start();
            Task.Run(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext c;
                    // GetContext throws once the listener stops, which ends the loop and the task.
                    try { c = http.GetContext(); } catch (Exception) { return; }
                    // The version log lists one entry pointing back at this server for
                    // special.cfg; any other path is answered with the changed file.
                    string body = c.Request.Url.AbsolutePath == "/asset.version.log" ? "1\n" + server + "special.cfg@\n" : special;
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    c.Response.Close();
                }
            });

            // The phone's own launcher.cfg (the write folder's copy shadows the packaged one) names this server.
            string data = Path.Combine(Path.GetTempPath(), "cricket-run-" + Guid.NewGuid().ToString("N"));
            string config = Path.Combine(data, ".config");
            Directory.CreateDirectory(config);
            string[] launcher = File.ReadAllLines(TestGame.Shipped("launcher.cfg"));
            // The last line of launcher.cfg is replaced with this server's address.
            launcher[launcher.Length - 1] = server;
            File.WriteAllLines(Path.Combine(config, "launcher.cfg"), launcher);
            try
            {
                using var run = new GameRun(data);
                Assert.True(run.Until(() => run.Top is GameStateTitle));
                // The download landed in the write folder's .config, next to launcher.cfg.
                Assert.True(File.Exists(Path.Combine(config, "special.cfg")));
                Assert.Equal(3, OptionsManager.Instance.GetSpecial("SKILL_BATTING"));
            }
            finally
            {
                File.Delete(Path.Combine(config, "special.cfg"));
                // The shipped values are reloaded so later tests see SKILL_BATTING at 1 again.
                OptionsManager.LoadSpecial(TestGame.Shipped("data/special.cfg"));
            }
        }
    }
}
