using DralaRia.MiniGames.Area;
using DralaRia.MiniGames.Hop;
using DralaRia.MiniGames.Stand;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    /// <summary>Series, money and measuring games.</summary>
    public class EverydayGamesTests
    {
        [Fact]
        public void HoppingOnEachNextTermIsRightAndOnAnotherWrong()
        {
            var game = Minis.Start<HopGame>(Minis.Factory(), "hop.series");
            Hop(game, true);
            Minis.TickUntil(game, () => game.Current == HopGame.Step.Hopping);
            Hop(game, false);
            Minis.Finished(game, 1, 1);
        }

        static void Hop(HopGame game, bool right)
        {
            int answered = game.StepsAnswered;
            for (int frame = 0; frame < 50000 && game.StepsAnswered == answered; frame++)
            {
                game.MoveTo(right ? game.GoodAt : (game.GoodAt + 1) % game.Options.Length);
                game.Jump();
                game.Tick(0.02);
            }
            Assert.Equal(right ? HopGame.Step.Right : HopGame.Step.Wrong, game.Current);
        }

        [Fact]
        public void BuyingTheBestOffersReachesTheGoalAndSellingAloneFallsShort()
        {
            var game = Minis.Start<StandGame>(Minis.Factory(), "stand.lemonade");
            int next = 0;
            while (game.Current == StandGame.Step.Selling)
            {
                while (next < game.Day.BestPlan.Length && game.Buy(game.Day.BestPlan[next])) next++;
                game.Sell();
            }
            Assert.Equal(StandGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == StandGame.Step.Selling);
            while (game.Current == StandGame.Step.Selling) game.Sell();
            Assert.Equal(StandGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void PaintingTheRectangleThatFitsIsRightAndASingleSquareWrong()
        {
            var game = Minis.Start<AreaGame>(Minis.Factory(), "area.paint");
            var task = game.Task;
            game.TapSquare(task.X, task.Y);
            game.TapSquare(task.X + task.Width - 1, task.Y + task.Height - 1);
            Assert.True(game.Paint());
            Assert.Equal(AreaGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == AreaGame.Step.Painting);
            game.TapSquare(game.Task.X, game.Task.Y);
            Assert.True(game.Paint());
            Assert.Equal(AreaGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }
    }
}
