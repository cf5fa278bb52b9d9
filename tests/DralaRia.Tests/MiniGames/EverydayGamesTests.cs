/*
 * Drives the everyday minigames (hopping series, lemonade stand, area painting, till, gliding,
 * rope, land fencing, shop) through a two-step run, each one built from the shared factory with
 * two steps and a pass mark of one. Each test plays the first step right and the second wrong,
 * driving the game only through its public moves and fixed-length ticks. Between steps it ticks
 * until the game is back in its playing state, because an answer is followed by a pause. Every
 * test ends with Minis.Finished(game, 1, 1), which checks two answers, one correct, a pass and
 * half accuracy.
 */
using System;
using System.Linq;
using DralaRia.MiniGames.Area;
using DralaRia.MiniGames.Glide;
using DralaRia.MiniGames.Hop;
using DralaRia.MiniGames.Land;
using DralaRia.MiniGames.Rope;
using DralaRia.MiniGames.Stand;
using DralaRia.MiniGames.Till;
using DralaRia.MiniGames.Shop;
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

        /// <summary>
        /// Plays one step by moving to a platform and jumping each 0.02 s frame until StepsAnswered
        /// changes, for at most 50000 frames (1000 s of play). A wrong move takes the next option
        /// after GoodAt, wrapping round: with GoodAt 3 of 4 options it takes 0, so it always
        /// differs from GoodAt when there are at least two options.
        /// </summary>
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
            // next survives each Sell, so every entry of the best plan is bought at most once and
            // in order. An entry that Buy refuses is tried again after the next sale.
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
            // Tapping two opposite corners marks the fitting rectangle: with X 2 and Width 3 the
            // second tap lands on column 4.
            game.TapSquare(task.X, task.Y);
            game.TapSquare(task.X + task.Width - 1, task.Y + task.Height - 1);
            Assert.True(game.Paint());
            Assert.Equal(AreaGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == AreaGame.Step.Painting);
            game.TapSquare(game.Task.X, game.Task.Y);
            // Paint returns true here as well, so its result says a paint was made, not that it
            // was right; only Current shows the verdict.
            Assert.True(game.Paint());
            Assert.Equal(AreaGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void PayingTheExactAmountIsRightAndGoingOverWrong()
        {
            var game = Minis.Start<TillGame>(Minis.Factory(), "till.pay");
            Minis.TickUntil(game, () => game.Current == TillGame.Step.Paying);
            // Put takes a drawer index, so each piece that Fewest returns is looked up by value;
            // IndexOf gives its first slot.
            foreach (int piece in TillMaker.Fewest(game.Round.Target, game.Round.Drawer)) game.Put(game.Round.Drawer.IndexOf(piece));
            Assert.Equal(TillGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == TillGame.Step.Paying);
            // Paying the largest piece again and again must pass the target once the step ends,
            // which the test expects to be judged wrong.
            int biggest = game.Round.Drawer.IndexOf(game.Round.Drawer.Max());
            while (game.Current == TillGame.Step.Paying) game.Put(biggest);
            Assert.Equal(TillGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void GlidingOntoTheAskedSquareIsRightAndOntoAnotherWrong()
        {
            var game = Minis.Start<GlideGame>(Minis.Factory(), "glide.line");
            Glide(game, true);
            Glide(game, false);
            Minis.Finished(game, 1, 1);
        }

        /// <summary>
        /// Waits for the falling phase, then steers toward the asked cell, or toward a neighbour
        /// when a miss is wanted: cell 0 turns into 1 and any other cell c into c - 1.
        /// </summary>
        static void Glide(GlideGame game, bool right)
        {
            int answered = game.StepsAnswered;
            Minis.TickUntil(game, () => game.Current == GlideGame.Step.Falling);
            int cell = right ? game.Target.Cell : game.Target.Cell == 0 ? 1 : game.Target.Cell - 1;
            for (int frame = 0; frame < 50000 && game.StepsAnswered == answered; frame++)
            {
                game.Go();
                // Pushes only on every tenth frame (once per 0.2 s) and only when more than 0.3
                // away, sending the push toward the cell by the sign of the gap, e.g. X 4.6 with
                // cell 2 pushes -1.
                if (frame % 10 == 0 && Math.Abs(game.X - cell) > 0.3) game.Push(Math.Sign(cell - game.X));
                game.Tick(0.02);
            }
            Assert.Equal(right ? GlideGame.Step.Right : GlideGame.Step.Wrong, game.Current);
        }

        [Fact]
        public void LettingGoInTheReleaseWindowLandsInTheMouthAndAtRestThreeTimesMisses()
        {
            var game = Minis.Start<RopeGame>(Minis.Factory(), RopeGame.Kind_);
            Swing(game, true);
            Swing(game, false);
            Minis.Finished(game, 1, 1);
        }

        /// <summary>
        /// swung counts the seconds spent swinging since the last cut or since the game left the
        /// swinging state. A right step waits until Round.Best has elapsed, and a wrong one cuts at
        /// once.
        /// </summary>
        static void Swing(RopeGame game, bool right)
        {
            int answered = game.StepsAnswered;
            double swung = 0;
            for (int frame = 0; frame < 100000 && game.StepsAnswered == answered; frame++)
            {
                // While two ropes are held, the one not kept (1 - Keep) is cut first and the timer
                // restarts, so the release timing is measured on a single rope.
                if (game.Current == RopeGame.Step.Swinging && game.Holding == 2) { game.Cut(1 - game.Round.Keep); swung = 0; }
                else if (game.Current == RopeGame.Step.Swinging && (!right || swung >= game.Round.Best)) game.Cut(game.Selected);
                if (game.Current != RopeGame.Step.Swinging) swung = 0;
                game.Tick(RopeMaker.StepSeconds);
                swung += RopeMaker.StepSeconds;
            }
            Assert.Equal(right ? RopeGame.Step.Right : RopeGame.Step.Wrong, game.Current);
        }

        [Fact]
        public void FencingInAsManySquaresAsTheInterestEarnsIsRightAndOneMoreWrong()
        {
            var game = Minis.Start<LandGame>(Minis.Factory(), LandGame.Kind_);
            // Fencing exactly Ask.Coins squares gives the right step, and one square more gives
            // the wrong one.
            Fence(game, game.Ask.Coins);
            Assert.Equal(LandGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == LandGame.Step.Walking);
            Fence(game, game.Ask.Coins + 1);
            Assert.Equal(LandGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        /// <summary>Fences in whole columns from the left, top down, then the rest of the next one.</summary>
        static void Fence(LandGame game, int squares)
        {
            // Each pass takes at most Side squares from one column. With Side 4 and 6 squares,
            // column 1 takes 4 and column 2 takes 2. The loop also stops as soon as the game
            // leaves Walking.
            for (int column = 1; squares > 0 && game.Current == LandGame.Step.Walking; column++)
            {
                while (game.X < column) game.Move(1, 0);
                int down = Math.Min(squares, LandGame.Side);
                for (int i = 0; i < down; i++) game.Move(0, 1);
                // Steps back one column and climbs to row 0 so that the next column starts from
                // the top edge.
                game.Move(-1, 0);
                while (game.Y > 0 && game.Current == LandGame.Step.Walking) game.Move(0, -1);
                squares -= down;
            }
        }

        [Fact]
        public void HandingOverTheItemThatFitsTheWishesIsRightAndAnotherWrong()
        {
            var game = Minis.Start<ShopGame>(Minis.Factory(), "shop.serve");
            Minis.TickUntil(game, () => game.Current == ShopGame.Step.Serving);
            // Checks that the target item fits every wish before handing it over. The wrong step
            // then gives item 1, or item 0 when the target is 1.
            Assert.All(game.Wishes, wish => Assert.True(wish.Matches(game.Items[game.Target])));
            game.Give(game.Target);
            Assert.Equal(ShopGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == ShopGame.Step.Serving);
            game.Give(game.Target == 0 ? 1 : 0);
            Assert.Equal(ShopGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }
    }
}
