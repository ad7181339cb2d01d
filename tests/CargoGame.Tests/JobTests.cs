using Xunit;

namespace CargoGame.Tests
{
    /// <summary>One test a job of the game, played through the example host as a player plays it.</summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsTheSplashThenTheDailyGiftOnceADayThenTheMainMenu()
        {
            string dataPath;
            using (var first = new HostSession())
            {
                dataPath = first.DataPath;
                Assert.Contains("scene: Splash", first.Screen);
                first.Do("wait 6");
                Assert.Contains("scene: DailyGift", first.Screen);
                first.WaitFor("page: MAIN");
                first.Quit();
            }

            using (var second = new HostSession(dataPath))
            {
                second.Do("wait 6");
                Assert.Contains("scene: Main", second.Screen);
                Assert.Contains("page: MAIN", second.Screen);
            }
        }
    }
}
