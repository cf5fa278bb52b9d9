using DralaRia.Game.Characters;
using Xunit;

namespace DralaRia.Tests.Game
{
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void ANewPlayerGoesFromTheTitleThroughTheIntroIntoTheCityAsTheGenderChosen()
        {
            try
            {
                var player = GameRun.IntoTheCity(genderDown: 1);

                Assert.NotNull(player);
                Assert.False(player.GetComponent<KawaiiAvatar>().IsBoy);
            }
            finally { GameRun.Stop(); }
        }
    }
}
