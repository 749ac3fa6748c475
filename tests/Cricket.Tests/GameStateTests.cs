using System;
using System.Collections.Generic;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using Utility.Input;
using Xunit;

namespace Cricket.Tests
{
    public class GameStateTests
    {
        private static GameState Menu()
        {
            TestGame.Start();
            var s = new GameState();
            s._option = new List<MenuOption>
            {
                new MenuOption(60, 60, 400, 120, "PLAY", 1, false),
                new MenuOption(60, 130, 400, 190, "LOCKED", 2, true),
                new MenuOption(60, 200, 400, 260, "OPTIONS", 3, false),
            };
            return s;
        }

        [Fact]
        public void KeysWrapOverTheEnabledOptions()
        {
            var s = Menu();
            s._index = 3;
            SDL.key[SDL.SDLK_RIGHT] = true;
            s.UpdateOptionIndexByKey();
            Assert.Equal(1, s._index);

            SDL.key[SDL.SDLK_LEFT] = true;
            s.UpdateOptionIndexByKey();
            Assert.Equal(3, s._index);
        }

        [Fact]
        public void BackKeyReturnsToThePreviousScreen()
        {
            var game = new GameInstance(false);
            var first = Menu();
            var second = Menu();
            first.Parent = game;
            second.Parent = game;
            game.State.Push(first);
            game.State.Push(second);

            SDL.key[SDL.SDLK_ESCAPE] = true;
            second.ProcessESC(false);

            Assert.Same(first, game.PeekIntoState);
        }

        [Fact]
        public void HeaderBackRunsTheScreensOwnEscape()
        {
            var s = Menu();
            bool escaped = false;
            s.ProcessESC(false, null, () => escaped = true);
            Assert.False(escaped);

            s.ForceESC();
            Assert.True(escaped);
        }

        [Fact]
        public void SwipeRunsAfterAnEarlierSwipesModalWasDropped()
        {
            TestGame.Start();
            var s = new GameState();
            s.ModalSwipeIn(null, "swipe", false);
            Game.Modal.Clear();   // as the weather screen and Game.AddLoader drop pending modals
            bool ran = false;
            s.ModalSwipeIn(() => ran = true, "swipe", false);
            for (int i = 0; i < 100 && !ran && Game.Modal.Count > 0; i++)
                Game.Modal[0]();
            Assert.True(ran);
        }

        /// <summary>A Slog quick match played by the computer: after its first ball the side is made all
        /// out and the innings ends as the last wicket's GameStateFallOfWicket ends it (INNINGS BREAK,
        /// whose new innings blanks the batsmen's names, then the ball's replay on top). Left with the
        /// back key, the replay puts back the names it found (it left the last innings' batsmen, so the
        /// computer picked no openers and the next delivery threw on an empty name).</summary>
        [Fact]
        public void BackKeyOnTheReplayOfAnInningsEndingBallPutsTheBatsmensNamesBack()
        {
            using var run = new GameRun();
            Assert.True(run.QuickMatchPastToss("SLOG", out _));
            GameInstance game = MainActivity.game.instance;
            Assert.True(run.Until(() =>
            {
                GameState top = run.Top;
                if (top is GameStateVersus || Game.Modal.Count > 0 || Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else if (top is GameStateReplay) run.Do("tap 77 24", "wait 500");
                else if (top is GameStateRunUp && game.InningStatistics[0].Balls == 0) run.Do("tap 480 270", "wait 500");
                return top is GameStateRunUp && game.InningStatistics[0].Balls > 0;
            }, 120000), run.Top?.GetType().Name);

            string[] names = null;
            Action end = null;
            end = Game.AddModal(() =>   // on the frame thread, between its steps
            {
                Game.Modal.Remove(end);
                game.InningStatistics[0].Wickets = game.Wickets;
                GameState top = game.PeekIntoState;
                game.RemoveAllStates();
                top.SwitchState(true, new GameStateMatchState("INNINGS BREAK", true, false));
                names = new[] { game.Batsman[0].Name, game.Batsman[1].Name };
                game.State.Push(new GameStateReplay(null, null) { Parent = game });
            });
            Assert.True(run.Until(() => run.Top is GameStateReplay r && r.prevNames.Count > 0));
            // Back again while the replay stays: a key in its first frame is cleared with the change of screen.
            Assert.True(run.Until(() => { if (run.Top is GameStateReplay) run.Do("back", "wait 500"); return !(run.Top is GameStateReplay); }, 10000));
            Assert.IsType<GameStateMatchState>(run.Top);
            Assert.Equal(names, new[] { game.Batsman[0].Name, game.Batsman[1].Name });
        }

        /// <summary>A T20 match between the last two international sides of the shipped rosters.</summary>
        private static GameInstance Match()
        {
            TestGame.Start();
            if (MainActivity.Instance == null)
            {
                MainActivity.Instance = new MainActivity();
                new Android.App.Instrumentation().CallActivityOnCreate(MainActivity.Instance, null);
            }
            TestGame.LoadRosters();
            ProfileManager.Instance.Recreate("Screen Tester");
            var game = new GameInstance(false) { Mode = GameInstance.GameMode.T20 };
            var sides = new List<string>();
            foreach (string key in TeamManager.Instance.TeamList.Keys)
                if (TeamManager.Instance.TeamList[key].Type == Team.TeamType.International) sides.Add(key);
            game.BattingTeam = sides[sides.Count - 1];
            game.BowlingTeam = sides[sides.Count - 2];
            return game;
        }

        /// <summary>Each row of the batting order screen shows its own player's strike rate as TEMPO.</summary>
        [Fact]
        public void BattingOrderRowsShowTheirOwnPlayersTempo()
        {
            GameInstance game = Match();
            var order = new GameStateBattingOrder(game.BattingTeam) { Parent = game };
            order.CreateMenu();
            foreach (string name in TeamManager.Instance.TeamList[game.BattingTeam].Players)
            {
                var row = (MenuListValueColumns)order._option.Find(o => o is MenuListValueColumns && o.Text == name);
                Assert.Equal(Math.Min(1f, PlayerDescriptionManager.Instance.List[name].DefaultStrikeRateT20 / 150f), (float)row.ColumnValues[2]);
            }
        }

        /// <summary>Enter on the bat-or-field choice with neither button highlighted chooses nothing and
        /// starts nothing.</summary>
        [Fact]
        public void EnterWithNoChoiceHighlightedDoesNotStartTheMatch()
        {
            GameInstance game = Match();
            game.WonToss = game.BattingTeam;
            var choose = new GameStateChooseBatOrField { Parent = game };
            game.State.Push(choose);
            choose._index = -1;
            SDL.key[SDL.SDLK_ENTER] = true;
            choose.Process(16f, -1);
            bool started = GameState.AnimatingOut;
            Game.Modal.Clear();
            GameState.AnimatingOut = false;
            Assert.False(started);
        }

        /// <summary>A match simulated from its start with only the bowling side the computer's: as with
        /// only the batting side the computer's, the player's side wins the toss about nine times in
        /// ten, and the computer chooses whenever its side wins.</summary>
        [Fact]
        public void SimulatedTossWithTheComputerBowlingMirrorsTheComputerBatting()
        {
            GameInstance game = Match();
            game.SimulateFromStart = true;
            string human = game.BattingTeam, cpu = game.BowlingTeam;
            TeamManager.Instance.Controls[human] = TeamManager.Control.HumanKeyboard;
            TeamManager.Instance.Controls[cpu] = TeamManager.Control.CPU;
            int humanWins = 0;
            for (int i = 0; i < 60; i++)
            {
                game.BattingTeam = human;
                game.BowlingTeam = cpu;
                game.Choices = TeamManager.Choice.Bat;   // a stale choice: the batting side is not the one it names
                new GameStateToss { Parent = game }.Process(16f, -1);
                if (game.WonToss == human)
                {
                    humanWins++;
                    Assert.Equal(human, game.BattingTeam);   // left for the player's own choice
                }
                else
                    Assert.Equal(game.Choices == TeamManager.Choice.Bat ? cpu : human, game.BattingTeam);
            }
            Assert.InRange(humanWins, 40, 60);
        }
    }
}
