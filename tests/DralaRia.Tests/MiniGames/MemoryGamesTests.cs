/*
 * Runs the memory and attention games through Both, which plays one step right, checks one correct
 * step, plays one step wrong and then checks the finished run. Each right action recreates what
 * the game showed from its own public state, such as the numbers, digits, shapes, painted cells,
 * pad sequence, symbols or solution tiles. Each wrong action makes the smallest slip or sends an
 * empty answer.
 */
using System.Linq;
using DralaRia.MiniGames.Games;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    /// <summary>The built-in and Zennebex memory and attention games: remember, then give it back.</summary>
    public class MemoryGamesTests
    {
        /// <summary>
        /// The game is created as T for the two actions and cast to IStepRun only to read
        /// CorrectSteps between them.
        /// </summary>
        static void Both<T>(string kind, System.Action<T> right, System.Action<T> wrong) where T : class, DralaRia.MiniGames.Runtime.IMiniGame
        {
            var game = Minis.Start<T>(Minis.Factory(), kind);
            right(game);
            Assert.Equal(1, ((DralaRia.MiniGames.Runtime.IStepRun)game).CorrectSteps);
            wrong(game);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void SchultePressedInOrderClearsTheTableAndTooManySlipsFailIt() => Both<SchulteGame>(SchulteGame.Kind,
            game =>
            {
                Minis.TickUntil(game, () => game.Current == SchulteGame.Step.Searching);
                // Presses cells in the order of their numbers, finding the cell for each number
                // from 1 to CellCount.
                for (int n = 1; n <= game.CellCount; n++)
                    game.Press(Enumerable.Range(0, game.CellCount).First(i => game.Cell(i) == n));
            },
            game =>
            {
                Minis.TickUntil(game, () => game.Current == SchulteGame.Step.Searching);
                // Keeps pressing one cell that does not hold 1 until the game leaves Searching,
                // which it must do by reaching TooManyMistakes.
                int wrong = Enumerable.Range(0, game.CellCount).First(i => game.Cell(i) != 1);
                while (game.Current == SchulteGame.Step.Searching) game.Press(wrong);
                Assert.Equal(SchulteGame.Step.TooManyMistakes, game.Current);
            });

        [Fact]
        public void TheFlashedDigitsWrittenBackAreRightAndOneSlipIsWrong() => Both<FlashDigitsGame>("flash_digits",
            game => { Write(game, 0); Assert.True(game.Send()); },
            game => { Write(game, 1); Assert.False(game.Send()); });

        static void Write(FlashDigitsGame game, int slip)
        {
            Minis.TickUntil(game, () => game.WantsDigits);
            // slip is added only to the first digit, modulo 2 for binary or 10 otherwise. A 9 with
            // slip 1 becomes 0 and a binary 1 becomes 0, so a slip of 1 always changes the digit.
            for (int i = 0; i < game.Count; i++) game.Type((game.Digits[i] + (i == 0 ? slip : 0)) % (game.Binary ? 2 : 10));
        }

        [Fact]
        public void TheShownLineRebuiltIsRightAndAnEmptyOneWrong() => Both<ColorShapesGame>("color_shapes",
            game =>
            {
                Minis.TickUntil(game, () => game.WantsBuilding);
                // Each entry of Line is rebuilt by picking its shape and then its colour.
                foreach (var (shape, colour) in game.Line) { game.Pick(shape); game.Pick(colour); }
                Assert.True(game.Send());
            },
            game => { Minis.TickUntil(game, () => game.WantsBuilding); Assert.False(game.Send()); });

        [Fact]
        public void TheShownMatricesPaintedBackAreRightAndBlankOnesWrong() => Both<MatrixMemoryGame>("matrix_memory",
            game =>
            {
                Minis.TickUntil(game, () => game.WantsPainting);
                // Toggles exactly the cells IsPainted reports in every matrix, then sends the
                // answer.
                for (int g = 0; g < game.Count; g++)
                    for (int cell = 0; cell < game.Cells; cell++)
                        if (game.IsPainted(g, cell)) game.Toggle(g, cell);
                Assert.True(game.Send());
            },
            game => { Minis.TickUntil(game, () => game.WantsPainting); Assert.False(game.Send()); });

        [Fact]
        public void TheLitSequenceRepeatedIsRightAndAWrongPadFails() => Both<SequenceGame>(SequenceGame.Kind,
            game =>
            {
                Minis.TickUntil(game, () => game.Current == SequenceGame.Step.Input);
                // The loop walks a list copied before the first press, so presses cannot change
                // what it iterates.
                foreach (int pad in game.Sequence.ToList()) game.Press(pad);
            },
            game =>
            {
                Minis.TickUntil(game, () => game.Current == SequenceGame.Step.Input);
                // The pad after the first one, wrapping at Pads, is always a different pad, so the
                // first press fails the step.
                Assert.Equal(SequenceGame.PressResult.StepFailed, game.Press((game.Sequence[0] + 1) % SequenceGame.Pads));
            });

        [Fact]
        public void MatchingEveryPairSolvesTheBoardAndMismatchesUseUpTheTries() => Both<PairsGame>("pairs",
            game =>
            {
                Minis.TickUntil(game, () => game.Current == PairsGame.Step.Choosing);
                // Flips each card not yet matched together with the other card that has the same
                // symbol, which solves the board.
                for (int i = 0; i < game.CardCount; i++)
                    if (!game.IsMatched(i))
                    {
                        game.Flip(i);
                        game.Flip(Enumerable.Range(0, game.CardCount).First(j => j != i && game.Symbol(j) == game.Symbol(i)));
                    }
                Assert.Equal(PairsGame.Step.Solved, game.Current);
            },
            game =>
            {
                while (game.Current != PairsGame.Step.OutOfTries)
                {
                    Minis.TickUntil(game, () => game.Current == PairsGame.Step.Choosing);
                    game.Flip(0);
                    // Flips card 0 with a card of another symbol each round, waiting for Choosing
                    // before every try, until the tries run out.
                    game.Flip(Enumerable.Range(1, game.CardCount - 1).First(j => game.Symbol(j) != game.Symbol(0)));
                }
            });

        [Fact]
        public void TurningThePathsTilesLightsTheLampAndWastedTurnsRunOut() => Both<CircuitGame>("circuit",
            game =>
            {
                for (int x = 0; x < game.Width; x++)
                    for (int y = 0; y < game.Height; y++)
                        while (game.Board.OnPath(x, y) && game.Tile(x, y) != game.Board.SolutionTile(x, y)) game.RotateTile(x, y);
                Assert.Equal(CircuitGame.Step.Solved, game.Current);
            },
            game =>
            {
                Minis.TickUntil(game, () => game.Current == CircuitGame.Step.Solving);
                // Ordering by OnPath puts tiles off the path first, so the tile chosen for the
                // wasted turns is one that is not needed, if such a tile exists with a nonzero
                // value.
                var spare = Enumerable.Range(0, game.Width * game.Height)
                    .Select(i => (x: i % game.Width, y: i / game.Width))
                    .OrderBy(t => game.Board.OnPath(t.x, t.y)).First(t => game.Tile(t.x, t.y) != 0);
                while (game.Current == CircuitGame.Step.Solving) game.RotateTile(spare.x, spare.y);
                Assert.Equal(CircuitGame.Step.OutOfTurns, game.Current);
            });
    }
}
