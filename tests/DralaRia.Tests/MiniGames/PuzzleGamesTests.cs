/*
 * Plays each puzzle mini-game through its public moves, twice. The first round uses a strategy
 * built from state the game exposes, such as the held jar, the trap map, the secret, the solution
 * paths or the target cells, and must reach the Right (or Filled) step. After Minis.TickUntil
 * waits into the next playable step, a losing strategy must end the round Wrong, missed or out of
 * moves. Every test starts from a fresh Minis.Factory and ends with Minis.Finished(game, 1, 1)
 * after one round won and one lost. The slide puzzle finds its winning moves by a breadth-first
 * search over a copy of the tiles, checked by a flood fill of the pipes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Code;
using DralaRia.MiniGames.Fall;
using DralaRia.MiniGames.Flow;
using DralaRia.MiniGames.Hunt;
using DralaRia.MiniGames.Jug;
using DralaRia.MiniGames.Merge;
using DralaRia.MiniGames.Mines;
using DralaRia.MiniGames.Nono;
using DralaRia.MiniGames.Pantry;
using DralaRia.MiniGames.Games;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    public class PuzzleGamesTests
    {
        [Fact]
        public void PantryJoinsJarsUpToTheTargetAndThreeMissesLoseTheStep()
        {
            var game = Minis.Start<PantryGame>(Minis.Factory(), PantryGame.Kind_);
            while (game.Current == PantryGame.Step.Dropping)
            {
                // The column whose top jar is the Same as the held one, with -1 as the
                // FirstOrDefault default because 0 is a real column.
                int joins = Enumerable.Range(0, PantryGame.Columns).FirstOrDefault(c => Top(game, c) is { } top && game.Held.Same(top), -1);
                // Without a match, the jar goes on the lowest column; OrderBy is stable, so ties
                // go to the smaller index.
                game.Drop(joins >= 0 ? joins : Enumerable.Range(0, PantryGame.Columns).OrderBy(c => game.Height(c)).First());
            }
            Assert.Equal(PantryGame.Step.Right, game.Current);
            Assert.True(game.Joins > 0);

            Minis.TickUntil(game, () => game.Current == PantryGame.Step.Dropping);
            while (game.Current == PantryGame.Step.Dropping)
            {
                int joins = Enumerable.Range(0, PantryGame.Columns).FirstOrDefault(c => Top(game, c) is { } top && game.Held.Same(top), -1);
                // This drop avoids joins. With no match anywhere, column 0 is harmless. Otherwise
                // it takes the first column that is not full and whose top differs from the held
                // jar; First throws if no such column is left.
                game.Drop(joins < 0 ? 0 : Enumerable.Range(0, PantryGame.Columns).First(c => c != joins && game.Height(c) < PantryGame.Rows && !(Top(game, c) is { } top && game.Held.Same(top))));
            }
            Assert.True(game.MissedOut);
            Assert.Equal("q.why.pantry.weight", game.WhyKey);
            Minis.Finished(game, 1, 1);
        }

        /// <summary>
        /// Empty columns give null, so the `is { } top` pattern in the callers never counts them as
        /// a match.
        /// </summary>
        static PantryJar? Top(PantryGame game, int column) => game.Height(column) > 0 ? game.At(column, game.Height(column) - 1) : null;

        [Fact]
        public void OpeningEverySafeSquareClearsTheBoardAndATrapLosesIt()
        {
            var game = Minis.Start<MinesGame>(Minis.Factory(), MinesGame.Kind);
            // The starting board, with whatever is already opened, must be one the clues can
            // settle.
            Assert.True(MinesGame.Solvable(game.Size, game.Trap, game.Opened));
            // Trap is indexed by square, so opening every false entry opens exactly the safe
            // squares.
            for (int s = 0; s < game.Trap.Length; s++)
                if (!game.Trap[s]) game.Open(s);
            Assert.Equal(MinesGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == MinesGame.Step.Solving);
            // Array.IndexOf finds the first trap square, and opening it must lose the round.
            game.Open(Array.IndexOf(game.Trap, true));
            Assert.Equal("q.why.mines", game.WhyKey);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void SolvableNeedsTheCluesToSettleEverySquare()
        {
            // Two traps in the bottom row: the clues of the opened rows above mark them and clear the
            // square beside them; with nothing opened there is no clue to go on.
            var trap = new bool[9];
            // On a 3-by-3 board numbered by rows, squares 6 and 7 are the left two of the bottom
            // row.
            trap[6] = trap[7] = true;
            var opened = new bool[9];
            Assert.False(MinesGame.Solvable(3, trap, opened));
            // Opening from square 0 reveals the clues that the second Solvable call relies on.
            MinesGame.Flood(3, trap, opened, 0);
            Assert.True(MinesGame.Solvable(3, trap, opened));
        }

        [Fact]
        public void TheSecretCodeOpensTheLockAndWrongGuessesUseUpTheTries()
        {
            var game = Minis.Start<CodeGame>(Minis.Factory(), CodeGame.Kind);
            // Enters the secret one digit at a time; Submit returns true when the guess is taken.
            foreach (int digit in game.Secret) game.Add(digit);
            Assert.True(game.Submit());
            Assert.Equal(CodeGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == CodeGame.Step.Guessing);
            // Builds every guess of game.Length digits from 1 to game.Digits, one position per
            // pass, starting from a single empty guess; a length of 2 with 3 digits gives 9
            // guesses.
            IEnumerable<int[]> guesses = new[] { new int[0] };
            for (int i = 0; i < game.Length; i++)
                guesses = guesses.SelectMany(g => Enumerable.Range(1, game.Digits).Select(d => g.Append(d).ToArray()));
            // Skips the secret itself and, when Repeats is off, any guess with a repeated digit,
            // so each submission is a legal wrong guess.
            foreach (var guess in guesses.Where(g => !g.SequenceEqual(game.Secret) && (game.Repeats || g.Distinct().Count() == g.Length)))
            {
                // The loop stops once the tries run out, so the guess list only has to be long
                // enough.
                if (game.Current != CodeGame.Step.Guessing) break;
                foreach (int digit in guess) game.Add(digit);
                Assert.True(game.Submit());
            }
            // Every allowed try was used before the round ended.
            Assert.Equal(game.MostTries, game.Tries.Count);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void TouchingEveryTargetIsRightAndAnyOtherCellWrong()
        {
            var game = Minis.Start<HuntGame>(Minis.Factory(), "hunt.tokens");
            Minis.TickUntil(game, () => game.Current == HuntGame.Step.Hunting);
            for (int cell = 0; cell < game.Round.Cells.Length; cell++)
                if (game.Round.Cells[cell] == game.Round.Target) game.Touch(cell);
            Assert.Equal(HuntGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == HuntGame.Step.Hunting);
            // The first non-target cell must be rejected.
            Assert.False(game.Touch(Array.FindIndex(game.Round.Cells, c => c != game.Round.Target)));
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void PouringTheShortestWayMeasuresTheTargetAndWastedMovesMissIt()
        {
            var game = Minis.Start<JugGame>(Minis.Factory(), "jug.pour");
            // Way is the list of jug amounts along the shortest solution. Each step is replayed as
            // a press on the jug that lost water and a press on the jug that gained it.
            foreach (var state in game.Puzzle.Way)
            {
                var before = game.Amounts;
                int up = Enumerable.Range(0, state.Length).FirstOrDefault(j => state[j] > before[j], -1);
                int down = Enumerable.Range(0, state.Length).FirstOrDefault(j => state[j] < before[j], -1);
                // Steps where no amount changed need no press.
                if (up < 0 && down < 0) continue;
                // Jug j is button j + 1. Button 0 is the source when no jug lost water, and
                // game.Sink is the destination when none gained. Going from amounts [0,0] to [3,0]
                // gives up = 0 and down = -1, so the presses are 0 then 1.
                game.Press(down < 0 ? 0 : down + 1);
                game.Press(up < 0 ? game.Sink : up + 1);
            }
            Assert.Equal(JugGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == JugGame.Step.Pouring);
            // A jug whose capacity is not the target, as a 1-based button, so filling and emptying
            // it never measures the target by itself.
            int jug = Array.FindIndex(game.Puzzle.Capacities, c => c != game.Puzzle.Target) + 1;
            while (game.Current == JugGame.Step.Pouring)
            {
                // Fills that jug from button 0 and empties it into the sink, wasting moves until
                // the round is lost; the check between the two pours stops the loop as soon as the
                // step changes.
                game.Press(0);
                game.Press(jug);
                if (game.Current != JugGame.Step.Pouring) break;
                game.Press(jug);
                game.Press(game.Sink);
            }
            Assert.Equal(JugGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void BlocksDroppedOnTheirPartnersMakeTheTotalAndSlipsPileUp()
        {
            var game = Minis.Start<FallGame>(Minis.Factory(), "fall.total");
            while (game.Current == FallGame.Step.Falling)
            {
                // Columns whose floor is at or below the falling block's row, the only ones it can
                // still land in.
                var open = Enumerable.Range(0, FallGame.Columns).Where(c => game.Floor(c) >= game.Row).ToList();
                // Prefers a pile whose top block plus the falling block makes Total, then an empty
                // pile, then any open column; appending `open` keeps First from throwing while any
                // column is open.
                game.DropOn(open.Where(c => game.Piles[c].Count > 0 && game.Piles[c][^1] + game.Block == game.Total)
                    .Concat(open.Where(c => game.Piles[c].Count == 0)).Concat(open).First());
            }
            Assert.Equal(FallGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == FallGame.Step.Falling);
            while (game.Current == FallGame.Step.Falling)
            {
                var open = Enumerable.Range(0, FallGame.Columns).Where(c => game.Floor(c) >= game.Row).ToList();
                // Prefers a pile where the sum misses Total, so blocks pile up until the round is
                // lost.
                game.DropOn(open.Where(c => game.Piles[c].Count > 0 && game.Piles[c][^1] + game.Block != game.Total).Concat(open).First());
            }
            Assert.Equal(FallGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void SlidesThatJoinPairsReachTheCountAndIdleSlidesRunOut()
        {
            var game = Minis.Start<MergeGame>(Minis.Factory(), "merge.bonds");
            var ways = new[] { (1, 0), (-1, 0), (0, 1), (0, -1) };
            // The pairs a slide joins, or -1 when nothing moves.
            int Made(int[] board, (int, int) way) { var made = new List<int>(); return MergeGame.Slide(board, game.Target, way.Item1, way.Item2, made) ? made.Count / 2 : -1; }
            while (game.Current == MergeGame.Step.Sliding)
            {
                // Each direction is scored on a copy of the board: -100 if nothing moves, else 10
                // times the pairs it joins plus the best pairs any follow-up slide then joins on
                // the same copy. A first slide joining 1 pair followed by a best follow-up joining
                // 2 scores 12.
                var best = ways.OrderByDescending(w =>
                {
                    var board = (int[])game.Board.Clone();
                    int first = Made(board, w);
                    return first < 0 ? -100 : 10 * first + ways.Max(w2 => Made((int[])board.Clone(), w2));
                }).First();
                game.Move(best.Item1, best.Item2);
            }
            Assert.Equal(MergeGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == MergeGame.Step.Sliding);
            while (game.Current == MergeGame.Step.Sliding)
            {
                // Puts first a slide that moves tiles but joins nothing (a score of 0 sorts ahead
                // of -1 and of joins), spending moves until the round runs out.
                var idle = ways.OrderBy(w => Made((int[])game.Board.Clone(), w) == 0 ? 0 : 1).First();
                game.Move(idle.Item1, idle.Item2);
            }
            Assert.Equal(MergeGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void PaintingThePictureSolvesItAndWrongSquaresUseUpTheMistakes()
        {
            var game = Minis.Start<NonoGame>(Minis.Factory(), "nono.picture");
            // The generated picture must be solvable from its clues alone before painting starts.
            Assert.True(NonoGame.Solvable(game.Size, game.Picture));
            for (int square = 0; square < game.Picture.Length; square++)
                if (game.Picture[square]) game.Paint(square);
            Assert.Equal(NonoGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == NonoGame.Step.Solving);
            // Paints squares outside the picture, stopping once the mistakes have ended the round.
            for (int square = 0; square < game.Picture.Length && game.Current == NonoGame.Step.Solving; square++)
                if (!game.Picture[square]) game.Paint(square);
            Assert.Equal(NonoGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void DrawingEveryWayJoinsTheDotsAndTooMuchRubbingLosesTheBoard()
        {
            var game = Minis.Start<FlowGame>(Minis.Factory(), "flow.pairs");
            // Each way of the solution is tapped square by square, in order, joining its dots.
            foreach (var way in game.Solution)
                foreach (int square in way) game.Tap(square);
            Assert.Equal(FlowGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == FlowGame.Step.Solving);
            var first = game.Solution[0];
            while (game.Current == FlowGame.Step.Solving)
            {
                // Taps the first two squares of the first way and back again, repeatedly, until
                // the round is lost.
                game.Tap(first[0]);
                game.Tap(first[1]);
                game.Tap(first[0]);
            }
            Assert.Equal(FlowGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void SlidingThePipesBackFillsTheTankAndIdleSlidesRunOutOfMoves()
        {
            var game = Minis.Start<SlideGame>(Minis.Factory(), "slide");
            // Every slide of the searched solution must be accepted.
            foreach (var (dx, dy) in Unscramble(game)) Assert.True(game.Slide(dx, dy));
            Assert.Equal(SlideGame.Step.Filled, game.Current);

            Minis.TickUntil(game, () => game.Current == SlideGame.Step.Sliding);
            // Ways.First calls game.Slide as its test, so the first direction that slides is
            // really played.
            var (x, y) = Ways.First(w => game.Slide(w.Item1, w.Item2));
            // Sliding back the opposite way and flipping the direction each time moves the same
            // tile to and fro until the moves run out.
            while (game.Current == SlideGame.Step.Sliding) { game.Slide(-x, -y); (x, y) = (-x, -y); }
            Assert.Equal(SlideGame.Step.OutOfMoves, game.Current);
            Minis.Finished(game, 1, 1);
        }

        /// <summary>
        /// Slide directions as (dx, dy), shared by the slide test and the search.
        /// </summary>
        static readonly (int, int)[] Ways = { (1, 0), (-1, 0), (0, 1), (0, -1) };

        /// <summary>The fewest slides that fill the tank, found on a copy of the board's pipes.</summary>
        static List<(int, int)> Unscramble(SlideGame game)
        {
            // Tiles are read row by row, so cell i sits at (i % w, i / w) and the hole's index is
            // HoleX + HoleY * w.
            int w = game.Width, h = game.Height;
            var tiles = Enumerable.Range(0, w * h).Select(i => game.Tile(i % w, i / w)).ToArray();
            int start = game.Board.HoleX + game.Board.HoleY * w;
            // The state key is the hole index plus the whole tile list, so each arrangement is
            // queued only once.
            var seen = new HashSet<string> { start + ":" + string.Join(",", tiles) };
            var queue = new Queue<(int[] Tiles, int Hole, List<(int, int)> Moves)>();
            queue.Enqueue((tiles, start, new List<(int, int)>()));
            while (queue.Count > 0)
            {
                var (board, hole, moves) = queue.Dequeue();
                // Breadth-first order means the first filled board found took the fewest slides.
                if (Filled(board, w, h, game.SourceRow, game.TankRow)) return moves;
                foreach (var (dx, dy) in Ways)
                {
                    // The tile that moves in direction (dx, dy) is the one on the opposite side of
                    // the hole.
                    int x = hole % w - dx, y = hole / w - dy;
                    // Paths already as long as game.MovesLeft are not extended, so the solution
                    // always fits the moves the game allows.
                    if (x < 0 || y < 0 || x >= w || y >= h || moves.Count >= game.MovesLeft) continue;
                    var next = (int[])board.Clone();
                    (next[hole], next[x + y * w]) = (next[x + y * w], 0);
                    if (seen.Add(x + y * w + ":" + string.Join(",", next))) queue.Enqueue((next, x + y * w, moves.Append((dx, dy)).ToList()));
                }
            }
            // Reached only when every arrangement within the move limit was tried without filling
            // the tank.
            throw new InvalidOperationException("No way to fill the tank.");
        }

        static bool Filled(int[] tiles, int w, int h, int source, int tank)
        {
            // open lists North, East, South, West in order, so (d + 2) % 4 is always the opposite
            // side.
            int[] open = { SlideBoard.North, SlideBoard.East, SlideBoard.South, SlideBoard.West }, dx = { 0, 1, 0, -1 }, dy = { -1, 0, 1, 0 };
            var wet = new bool[tiles.Length];
            var queue = new Queue<int>();
            // Water enters only through the west side of the leftmost cell of the source row.
            if ((tiles[source * w] & SlideBoard.West) != 0) { wet[source * w] = true; queue.Enqueue(source * w); }
            while (queue.Count > 0)
            {
                int cell = queue.Dequeue();
                for (int d = 0; d < 4; d++)
                {
                    int x = cell % w + dx[d], y = cell / w + dy[d];
                    if ((tiles[cell] & open[d]) == 0 || x < 0 || y < 0 || x >= w || y >= h) continue;
                    int next = x + y * w;
                    // A neighbour gets wet only if the current tile opens toward it and the
                    // neighbour opens back.
                    if (!wet[next] && (tiles[next] & open[(d + 2) % 4]) != 0) { wet[next] = true; queue.Enqueue(next); }
                }
            }
            int end = w - 1 + tank * w;
            // Filled only when the rightmost cell of the tank row is wet and opens east, into the
            // tank.
            return wet[end] && (tiles[end] & SlideBoard.East) != 0;
        }
    }
}
