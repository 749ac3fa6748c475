/*
 * Checks menu rules that depend on what the player owns or has saved. Paid modes stay shut in the
 * format and quick-match menus until MainActivity enables them. Other tests cover a tap on an
 * image-only toggle, difficulty written to options.ini, tournament standings opening on the
 * unfinished pool, and a tooltip with empty text. The constructor gives each test a fresh
 * temporary files folder, so nothing is bought at the start. Dispose resets the static modal stack
 * and AnimatingOut flag, which would otherwise carry into the next test.
 */
using System;
using System.Drawing;
using System.IO;
using Android.Views;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using Utility.Graphics;
using Utility.Input;
using Xunit;

namespace Cricket.Tests
{
    public class MenuRulesTests : IDisposable
    {
        private readonly GameInstance game;

        public MenuRulesTests()
        {
            // A fresh files folder (preferences: nothing bought) and write folder for each test.
            string dir = Path.Combine(Path.GetTempPath(), "cricket-menus-" + Guid.NewGuid().ToString("N"));
            // The context is sized to the same inner width and height later written to
            // OpenGL.width and OpenGL.height.
            Android.App.Application.Context = new Android.App.Application(dir, new Size(OpenGL.INNER_WIDTH, OpenGL.INNER_HEIGHT));
            TestGame.Start();
            MainActivity.Instance = new MainActivity();
            // Runs the activity's OnCreate with a null saved-state bundle, as on a first launch.
            new Android.App.Instrumentation().CallActivityOnCreate(MainActivity.Instance, null);
            OpenGL.width = OpenGL.INNER_WIDTH;
            OpenGL.height = OpenGL.INNER_HEIGHT;
            game = new GameInstance(false);
        }

        public void Dispose()
        {
            // Game.Modal and GameState.AnimatingOut are reached through the type, so they are
            // shared by every test in the process.
            Game.Modal.Clear();
            GameState.AnimatingOut = false;
        }

        [Fact]
        public void FormatMenuPlaysBeachOnlyWhenBought()
        {
            var menu = new GameStateFormatMenu { Parent = game };
            game.State.Push(menu);
            // Starting from T20 makes a refused Beach tap visible as an unchanged mode.
            game.Mode = GameInstance.GameMode.T20;

            // Option 11 is the Beach entry; before it is bought the tap leaves the mode at T20.
            TestGame.Tap(menu, 11);
            Assert.Equal(GameInstance.GameMode.T20, game.Mode);

            MainActivity.Instance.EnableMode(GameInstance.GameMode.Beach);
            // The options are rebuilt so the newly enabled mode is read; without this the old,
            // shut entry would still be tapped.
            menu.CreateMenu();
            TestGame.Tap(menu, 11);
            Assert.Equal(GameInstance.GameMode.Beach, game.Mode);
        }

        [Fact]
        public void TapOnAnImageOnlyToggleSelectsIt()
        {
            var s = new GameState { Parent = game };
            // The practice run-up's toggles show only an image: they have no Text.
            s._option = new System.Collections.Generic.List<MenuOption> { new MenuOptionImageOver(700, 200, 725, 225, 11, false, "gui", "gui", "batter_left", "Left-handed batsman") };
            // Down and Up at 712,212 fall inside the option's 700..725 by 200..225 rectangle.
            SDL.TouchEvent(new MotionEvent(MotionEventActions.Down, 712, 212));
            SDL.TouchEvent(new MotionEvent(MotionEventActions.Up, 712, 212));
            // The 11 given to the option's constructor is the value _index takes once the touch is
            // matched.
            s.UpdateOptionIndex();
            Assert.Equal(11, s._index);
        }

        [Fact]
        public void QuickMatchStartsHongKongSixesOnlyWhenBought()
        {
            var menu = new GameStateQuickMatch { Parent = game };
            game.State.Push(menu);
            menu.CreateMenu();

            // Before Hong Kong Sixes is bought, option 5 pushes nothing onto the modal stack.
            TestGame.Tap(menu, 5);
            Assert.Empty(Game.Modal);

            MainActivity.Instance.EnableMode(GameInstance.GameMode.HongKongSixes);
            menu.CreateMenu();
            TestGame.Tap(menu, 5);
            // The screen slides out into the match set-up.
            Assert.Single(Game.Modal);
        }

        [Fact]
        public void DifficultyChangeIsSavedToOptionsIniAndReadBack()
        {
            // Starting at Normal, one tap on option 6 moves the level one step to Hard.
            OptionsManager.Instance.Level = OptionsManager.DifficultyLevel.Normal;
            var menu = new GameStateGamePlayOptionsMenu { Parent = game };
            game.State.Push(menu);

            TestGame.Tap(menu, 6);
            Assert.Equal(OptionsManager.DifficultyLevel.Hard, OptionsManager.Instance.Level);

            // The level is set to Easy in memory before the reload, so reading Hard back proves
            // the tap was written to options.ini.
            OptionsManager.Instance.Level = OptionsManager.DifficultyLevel.Easy;
            OptionsManager.Instance.Load(Game.APPFOLDER + Game.OptionsINI);
            Assert.Equal(OptionsManager.DifficultyLevel.Hard, OptionsManager.Instance.Level);
        }

        [Fact]
        public void TournamentStandingsOpenOnThePoolWithAGameLeft()
        {
            TestGame.LoadRosters();
            PitchDescriptionManager.Instance.Load(TestGame.Shipped("data/pitches.bdb"));
            var g = new GameInstance(false) { IsTournament = true, IsSeries = false };
            g.Mode = GameInstance.GameMode.T20;
            g.TournamentLocation = "AUS";
            g.TournamentPools = 2;
            g.KnockoutStage = 1;
            g.BestOf = 1;
            g.TournamentTop = -1;
            g.ClearTeam();
            g.AddTeam("A", "Australia", TeamManager.Control.CPU);
            g.AddTeam("A", "India", TeamManager.Control.CPU);
            g.AddTeam("B", "Pakistan", TeamManager.Control.CPU);
            g.AddTeam("B", "South Africa", TeamManager.Control.CPU);
            g.GenerateFixtures(1);
            // Pool A has played its fixture; pool B's is next.
            g.TournamentGameNumber["A"] = g.TournamentFixtures["A"].Count;

            var standings = new GameStateTournamentStandings { Parent = g };
            // One frame of input, with 16 ms elapsed, builds the standings options.
            standings.ProcessInput(16f);
            // Index 1 is the second pool, whose one fixture has not been played.
            Assert.Contains(standings._option, o => o.Text == "POOL " + g.GetPoolName(1));
        }

        [Fact]
        public void ToolTipWithNoTextDrawsWhileHovered()
        {
            // The GUI spritesheet is loaded so Draw has sprites to use.
            global::Resources.Sprites.SpritesheetManager.Instance.AddSpriteSheet("textures/set_gui_default.ss");
            var tip = new ToolTip(100, 100, 400, 200, "", 1, false);
            // 200,150 lies inside the rectangle given to the constructor; the test passes if the
            // following Draw does not throw.
            Assert.True(tip.MouseOver(200, 150));
            tip.Draw(0, 16f);
        }
    }
}
