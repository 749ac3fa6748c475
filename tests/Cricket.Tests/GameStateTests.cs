using System.Collections.Generic;
using Cricket.Main;
using Cricket.Main.UI;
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
    }
}
