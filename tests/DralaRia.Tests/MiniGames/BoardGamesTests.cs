/*
 * Plays each board game for one right round and one wrong round, reading the answer from the
 * round's own data. Minis.Start creates the game and Minis.TickUntil advances it between steps;
 * every test ends with Minis.Finished(game, 1, 1). The spelling game is built and initialised
 * directly, since the factory holds none.
 */
using System.Linq;
using DralaRia.MiniGames.Maze;
using DralaRia.MiniGames.Painting;
using DralaRia.MiniGames.Robot;
using DralaRia.MiniGames.Search;
using DralaRia.MiniGames.Trios;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Spell;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    /// <summary>Boards answered square by square: programs, mazes, colour pots, trios and word searches.</summary>
    public class BoardGamesTests
    {
        [Fact]
        public void TheRobotRunsTheSolvedProgramToTheStarAndAShortOneFallsShort()
        {
            var game = Minis.Start<RobotGame>(Minis.Factory(), "robot.guide");
            // Adding every solution block and running must end Right; the one-block program must
            // end Wrong.
            foreach (int block in game.Round.Solution) game.Add(block);
            Assert.True(game.Go());
            Minis.TickUntil(game, () => game.Current != RobotGame.Step.Running);
            Assert.Equal(RobotGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == RobotGame.Step.Writing);
            game.Add(RobotMaker.Left);
            game.Go();
            Minis.TickUntil(game, () => game.Current != RobotGame.Step.Running);
            Assert.Equal(RobotGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void TheRightDoorAtEveryCrossingLeadsOutAndAWrongDoorDoesNot()
        {
            var game = Minis.Start<MazeGame>(Minis.Factory(), "maze.compare");
            // The right step is recorded only once the last walk or brush stroke ends.
            while (true)
            {
                Minis.TickUntil(game, () => game.Current == MazeGame.Step.Choosing || game.StepsAnswered > 0);
                if (game.StepsAnswered > 0) break;
                // Path.Count is the index of the next crossing, so each pass picks that crossing's
                // right door until a step is recorded.
                game.Pick(game.Round.Right[game.Path.Count]);
            }
            Assert.Equal(1, game.CorrectSteps);
            Minis.TickUntil(game, () => game.Current == MazeGame.Step.Choosing);
            // A wrong door at the first crossing: 1 when the right one is 0, otherwise 0.
            game.Pick(game.Round.Right[0] == 0 ? 1 : 0);
            Minis.TickUntil(game, () => game.Current != MazeGame.Step.Walking);
            Assert.Equal(MazeGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void PaintingEachPartFromARightPotIsRightAndAWrongPotEndsTheRound()
        {
            var game = Minis.Start<PaintGame>(Minis.Factory(), "paint.warm_cool");
            // The right step is recorded only once the last walk or brush stroke ends.
            while (true)
            {
                Minis.TickUntil(game, () => game.Current == PaintGame.Step.Choosing || game.StepsAnswered > 0);
                if (game.StepsAnswered > 0) break;
                // Painted.Count is the index of the next part; the first right pot for it is
                // picked.
                game.Pick(game.Round.Orders[game.Painted.Count].Right.First());
            }
            Assert.Equal(1, game.CorrectSteps);
            Minis.TickUntil(game, () => game.Current == PaintGame.Step.Choosing);
            var right = game.Round.Orders[0].Right;
            // The first pot not among part 0's right ones; Wrong follows at once, without ticking.
            game.Pick(Enumerable.Range(0, game.Round.Palette.Length).First(pot => !right.Contains(pot)));
            Assert.Equal(PaintGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void ASwapThatLinesUpThreeOfAFamilyIsRightAndOneThatDoesNotWrong()
        {
            var game = Minis.Start<TriosGame>(Minis.Factory(), "trios.word_types");
            Minis.TickUntil(game, () => game.Current == TriosGame.Step.Swapping);
            Assert.True(game.FindSwap(out int a, out int b));
            // FindSwap supplies a pair whose swap must succeed, and the trio named must be one of
            // the families.
            Assert.True(game.Swap(a, b));
            Assert.Contains(game.TrioName, game.FamilyNames);
            Minis.TickUntil(game, () => game.Current == TriosGame.Step.Swapping);
            // Finds neighbouring cells c and c + 1 of the same family; swapping them is expected
            // to fail.
            int same = Enumerable.Range(0, TriosGame.Cells - 1)
                .First(c => TriosGame.Neighbours(c, c + 1) && game.Families[c] == game.Families[c + 1]);
            Assert.False(game.Swap(same, same + 1));
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void MarkingTheHiddenAnswerIsRightAndAHiddenWrongWordIsWrong()
        {
            var game = Minis.Start<SearchGame>(Minis.Factory(), "search.flags");
            Assert.True(Mark(game, true));
            Minis.TickUntil(game, () => game.Current == SearchGame.Step.Searching);
            Assert.False(Mark(game, false));
            Minis.Finished(game, 1, 1);
        }

        static bool? Mark(SearchGame game, bool good)
        {
            var word = game.Round.Words.First(w => w.Good == good);
            // Cells are numbered row * Size + col; the slide runs from the word's first cell to
            // its last.
            return game.Slide(word.Row * game.Round.Size + word.Col, word.EndRow * game.Round.Size + word.EndCol);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SpellingTheWordFromTheTrayIsRightAndMissesCostTheLives(bool ordered)
        {
            // Built as SpellGames.Register builds a game for a usable set (its set lists are empty, so
            // the factory holds none).
            var maker = new SpellMaker(Minis.Set("spelling"), "es", ordered);
            Assert.True(maker.Usable);
            var game = new SpellGame(SpellGames.Prefix + "spelling", maker);
            // Two steps with one right answer needed to pass.
            game.Initialize(new MiniGameSetup(0.5, new Dictionary<string, double> { ["steps"] = 2, ["passCorrect"] = 1 }, 5));
            game.StartGame();
            foreach (char letter in game.Round.Letters)
                game.Pick(Enumerable.Range(0, game.Round.Tray.Length).First(i => !game.Tried[i] && game.Round.Tray[i] == letter));
            Assert.Equal(SpellGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == SpellGame.Step.Spelling);
            while (game.Current == SpellGame.Step.Spelling)
                game.Pick(Enumerable.Range(0, game.Round.Tray.Length).First(i => !game.Tried[i] && !game.Fits(i)));
            Assert.Equal(0, game.LivesLeft);
            Minis.Finished(game, 1, 1);
        }
    }
}
