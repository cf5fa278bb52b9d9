/*
 * Checks the piece game, in which a shape is turned and dropped into its hole, and the magnet
 * game, in which a ball is led round holes into a cup. The piece test sets up its own run at start
 * level 5 instead of using Minis.Start. The magnet test leads the ball through fixed waypoints and
 * waits for each move to end, then drops it into a hole until the misses run out.
 */
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Magnet;
using DralaRia.MiniGames.Pieces;
using DralaRia.MiniGames.Runtime;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    public class PiecesMagnetTests
    {
        [Fact]
        public void PieceTurnedAndDroppedIntoItsHoleIsRightAndElsewhereWrong()
        {
            var game = Assert.IsType<PiecesGame>(Minis.Factory().Create(PiecesGames.Kind));
            // From level 5 the piece comes turned, beside a decoy hole.
            game.Initialize(new MiniGameSetup(0.5, new Dictionary<string, double> { ["steps"] = 2, ["passCorrect"] = 1, ["startLevel"] = 5 }, 7));
            game.StartGame();
            // The hole is normalized so it can be compared with the piece's shape, and left is the
            // hole's smallest x.
            var hole = Shapes.Normalize(game.Round.Hole);
            int left = game.Round.Hole.Min(cell => cell.Item1);
            Assert.NotEmpty(game.Round.Decoy);
            // Four quarter turns cover every turning, so at most four tries reach the hole's
            // shape.
            for (int t = 0; t < 4 && !Shapes.Same(game.Shape, hole); t++) Assert.True(game.Turn(1));
            while (game.X > left) Assert.True(game.Move(-1));
            while (game.X < left) Assert.True(game.Move(1));
            Assert.True(game.Drop());
            Assert.Equal(PiecesGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == PiecesGame.Step.Playing);
            hole = Shapes.Normalize(game.Round.Hole);
            left = game.Round.Hole.Min(cell => cell.Item1);
            // When the new piece already fits above its hole, it is moved one column aside, to the
            // left when there is room.
            if (Shapes.Same(game.Shape, hole) && game.X == left) game.Move(left > 0 ? -1 : 1);
            // Left to fall on its own, in long ticks, the piece lands on the floor beside its hole.
            for (int tick = 0; tick < 100 && game.Current == PiecesGame.Step.Playing; tick++) game.Tick(0.37);
            Assert.Equal(PiecesGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void BallDrawnRoundTheHolesIntoTheRightCupIsRightAndThreeFallsLoseTheQuestion()
        {
            var game = Minis.Start<MagnetGame>(Minis.Factory(), "magnet.materials");
            // The ball must reach the cup at index Good.
            var (cupX, cupY) = game.Cups[game.Good];
            // Along the left edge and the far edge, clear of the holes, then down into the cup.
            foreach (var (x, y) in new[] { (0.0, MagnetGame.StartY), (0.0, 0.0), (cupX, 0.0), (cupX, cupY) })
            {
                game.MagnetTo(x, y);
                Minis.TickUntil(game, () => !game.Moving);
            }
            Assert.Equal(MagnetGame.Step.Right, game.Current);
            Assert.Equal(0, game.Misses);

            Minis.TickUntil(game, () => game.Current == MagnetGame.Step.Tap);
            // Each drop into the first hole must add exactly one miss. After MostMisses falls the
            // step is wrong, with Mistake set to -1.
            for (int fall = 1; fall <= MagnetGame.MostMisses; fall++)
            {
                game.MagnetTo(game.Holes[0].Item1, game.Holes[0].Item2);
                Minis.TickUntil(game, () => !game.Moving);
                Assert.Equal(fall, game.Misses);
            }
            Assert.Equal(MagnetGame.Step.Wrong, game.Current);
            Assert.Equal(-1, game.Mistake);
            Minis.Finished(game, 1, 1);
        }
    }
}
