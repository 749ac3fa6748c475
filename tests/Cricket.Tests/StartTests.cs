using Cricket.Main;
using Xunit;

namespace Cricket.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsFromItsActivityToTheMainMenu()
        {
            using var run = new GameRun();
            Assert.True(run.Until(() => run.Top is GameStateTitle), "the staged load ends on the title");
            // Each tap moves the title on (splash, splash, logo); the profile then picks the default one.
            Assert.True(run.Until(() => { run.Do("tap 480 270", "wait 400"); return run.Top is GameStateMainMenu; }),
                "taps pass the title and the profile");
        }
    }
}
