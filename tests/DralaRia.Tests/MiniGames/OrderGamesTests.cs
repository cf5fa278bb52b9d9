/*
 * Plays the ordering games (order, tower, snake) and the aiming and spotting games one step right
 * and one wrong. Each test steers the game with its own small strategy: taking items by index,
 * waiting for the crane to line up, searching a path on the grid, shooting only at a clearly aimed
 * target, or picking the asked cell. All of them end with the shared Finished check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Archery;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Snake;
using DralaRia.MiniGames.Spot;
using DralaRia.MiniGames.Tower;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    /// <summary>The order makers' games (order, tower, snake), and the aiming and spotting games.</summary>
    public class OrderGamesTests
    {
        [Fact]
        public void TakingTheItemsInOrderIsRightAndOneOutOfTurnWrong()
        {
            var game = Minis.Start<OrderGame>(Minis.Factory(), "order.numbers");
            Minis.TickUntil(game, () => game.Current == OrderGame.Step.Placing);
            // Items are taken by index from 0 up, which the test expects to be their right order.
            for (int item = 0; item < game.Puzzle.Items.Count; item++) game.Take(item);
            Assert.Equal(OrderGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == OrderGame.Step.Placing);
            // At the start of a round, taking item 1 before item 0 is out of turn, and Take
            // returns false.
            Assert.False(game.Take(1));
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void StackingInOrderUnderTheCraneBuildsTheTowerAndAWrongBlockEndsIt()
        {
            var game = Minis.Start<TowerGame>(Minis.Factory(), "tower.planets");
            while (game.Current == TowerGame.Step.Placing || game.Current == TowerGame.Step.Falling)
            {
                // The block picked is the one at index Blocks.Count, the next in the stacking
                // order.
                game.Pick(game.Blocks.Count);
                // Waits until the crane is within 0.01 of the tower's top centre, for at most 100
                // s (5000 steps of 0.02 s).
                Minis.TickUntil(game, () => game.Current == TowerGame.Step.Placing && Math.Abs(game.CraneX - game.TopCentre) < 0.01, 0.02 * 5000);
                game.Drop();
                Minis.TickUntil(game, () => game.Current != TowerGame.Step.Falling);
            }
            Assert.Equal(TowerGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == TowerGame.Step.Placing);
            // Picking block 1 and dropping it at once puts a block out of order.
            game.Pick(1);
            game.Drop();
            Minis.TickUntil(game, () => game.Current != TowerGame.Step.Falling);
            Assert.Equal(TowerGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void TheSnakeEatsInOrderAndTheWrongFoodEndsTheBoard()
        {
            var game = Minis.Start<SnakeGame>(Minis.Factory(), "snake.numbers");
            Steer(game, true);
            Assert.Equal(SnakeGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == SnakeGame.Step.Steering);
            Steer(game, false);
            Assert.Equal(SnakeGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        /// <summary>Turns the snake along the shortest free way to the next food, or to the one after it.</summary>
        static void Steer(SnakeGame game, bool right)
        {
            for (int frame = 0; frame < 20000 && game.Current == SnakeGame.Step.Steering; frame++)
            {
                // A wrong run heads for the food after the next one, so it eats out of order.
                int goal = game.Food[right ? game.Eaten : game.Eaten + 1];
                // Runs a breadth-first search outward from the goal, so from maps each reached
                // cell to its neighbour one step closer to the goal. from[head] is then the cell
                // to turn toward.
                var from = new Dictionary<int, int> { [goal] = goal };
                var queue = new Queue<int>(new[] { goal });
                while (queue.Count > 0)
                {
                    int at = queue.Dequeue();
                    foreach (int next in new[] { at - 1, at + 1, at - SnakeGame.Columns, at + SnakeGame.Columns })
                        if (next >= 0 && next < SnakeGame.Columns * SnakeGame.Rows && Math.Abs(next % SnakeGame.Columns - at % SnakeGame.Columns) <= 1
                            && !from.ContainsKey(next) && (next == game.Body[0] || (!game.Body.Contains(next) && !game.Food.Contains(next))))
                        { from[next] = at; queue.Enqueue(next); }
                }
                if (from.TryGetValue(game.Body[0], out int step)) game.TurnTo(step);
                // The path is searched again every frame as the snake moves.
                game.Tick(0.02);
            }
        }

        [Fact]
        public void AnArrowInTheRightTargetIsRightAndInAnotherWrong()
        {
            var game = Minis.Start<ArcheryGame>(Minis.Factory(), "archery.capitals");
            Shoot(game, true);
            Minis.TickUntil(game, () => game.Current == ArcheryGame.Step.Aiming);
            Shoot(game, false);
            Minis.Finished(game, 1, 1);
        }

        static void Shoot(ArcheryGame game, bool right)
        {
            int correct = game.CorrectSteps, answered = game.StepsAnswered;
            // HitHalf gives the half-height of a target's hit band for this many targets.
            double half = ArcheryGame.HitHalf(game.Targets.Count);
            for (int frame = 0; frame < 20000 && game.StepsAnswered == answered; frame++)
            {
                var near = game.Targets.Where(t => Math.Abs(t.Y - game.AimY) <= half).ToList();
                // Shoots only when exactly one target is within reach, it is of the wanted kind,
                // and the aim sits in the inner half of its band, so no other target can take the
                // arrow.
                if (game.Current == ArcheryGame.Step.Aiming && near.Count == 1 && near[0].Right == right
                    && Math.Abs(near[0].Y - game.AimY) < half / 2) game.Shoot();
                game.Tick(0.01);
            }
            Assert.Equal(correct + (right ? 1 : 0), game.CorrectSteps);
        }

        [Fact]
        public void PickingTheAskedPlacesIsRightAndAnotherPlaceWrong()
        {
            var game = Minis.Start<SpotGame>(Minis.Factory(), "spot.treasure");
            while (game.Current == SpotGame.Step.Looking) game.Pick(game.Asked.Cell);
            Assert.Equal(SpotGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == SpotGame.Step.Looking);
            // The wrong pick avoids both the asked cell and the round's start cell.
            Assert.False(game.Pick(Enumerable.Range(0, game.Round.Cells).First(c => c != game.Asked.Cell && c != game.Round.Start)));
            Minis.Finished(game, 1, 1);
        }
    }
}
