using System;
using System.IO;
using System.Threading;
using Cricket.Main;
using Cricket.Main.GameObject;
using OpenTK.Platform.Android;
using Xunit;

// The game keeps its state in singletons and one write folder: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cricket.Tests
{
    /// <summary>What every test starts from: the write folder of this test run, a GL context on the
    /// test's thread (the game draws and loads textures as it goes), and no input, modal or
    /// animation left by an earlier test.</summary>
    public static class TestGame
    {
        static readonly string config = Path.Combine(Path.GetTempPath(), "cricket-tests-" + Guid.NewGuid().ToString("N"));
        static readonly ThreadLocal<OpenTK.Graphics.GraphicsContext> gl =
            new ThreadLocal<OpenTK.Graphics.GraphicsContext>(() => EglHeadless.Create(960, 540, 16));

        public static void Start()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Directory.CreateDirectory(config);   // the write folder is the config folder only once it exists
            if (Android.App.Application.Context == null)
                Android.App.Application.Context = new Android.App.Application(config, new System.Drawing.Size(960, 540));
            _ = gl.Value;
            global::Utility.Input.SDL.Start();
            Game.Modal.Clear();
            GameState.AnimatingOut = false;
        }

        /// <summary>A file as the game ships it.</summary>
        public static string Shipped(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "Assets", name);
        }

        /// <summary>The shipped players and teams, as a new match set-up loads them.</summary>
        public static void LoadRosters()
        {
            OptionsManager.LoadSpecial(Shipped("data/special.cfg"));
            PlayerDescriptionManager.Instance.Load(Shipped("data/players.bdb"));
            TeamManager.Instance.Load(Shipped("data/teams.bdb"), null, true);
        }

        /// <summary>The game's database in this run's write folder, its tables set up as the game's start does
        /// (a game run before may have left the setting that they are set up, with a database of its own).</summary>
        public static void SetupDB()
        {
            var setup = typeof(GameInstance).Assembly.GetType("Cricket.Main.Startup").GetMethod("SetupDB");
            setup.Invoke(null, null);
            if (!GameEngine.Database.DatabaseManager.Instance.DoesTableExist("main", "team_ranking"))
            {
                Cricket.Main.GameObject.Config.SettingsManager.Instance.UpdateSetting("migrated-db", "false");
                setup.Invoke(null, null);
            }
        }

        /// <summary>A finger down and up on the middle of the option with the given index, then one input frame.</summary>
        public static void Tap(GameState s, int index)
        {
            Cricket.Main.UI.MenuOption o = s._option.Find(m => m.Index == index);
            float x = (o.X1 + o.X2) / 2, y = (o.Y1 + o.Y2) / 2;
            global::Utility.Input.SDL.TouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, x, y));
            global::Utility.Input.SDL.TouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, x, y));
            s.ProcessInput(16f);
        }
    }
}
