using System;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;

namespace DralaRia.MiniGames.Hunt
{
    /// <summary>One hunt: a target, and the cells that may be touched.</summary>
    public sealed class HuntRound
    {
        public int Columns;
        public int Rows;
        public int Target;
        public int Count;

        /// <summary>Every cell's token; only <see cref="Count"/> of them match the target.</summary>
        public int[] Cells = Array.Empty<int>();
    }

    /// <summary>Makes hunting rounds.</summary>
    public sealed class HuntMaker
    {
        public int Levels => 12;

        public HuntRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));

            var round = new HuntRound
            {
                Columns = level <= 10 ? Math.Min(9, 4 + level / 2) : 10,
                Rows = level <= 10 ? Math.Min(7, 3 + level / 2) : (level == 11 ? 7 : 8)
            };
            int cells = round.Columns * round.Rows;
            round.Cells = new int[cells];

            // The target is always a large token.
            round.Target = Token.Make(random.Next(6), random.Next(8), false);

            // At least a few targets, at most half the board.
            round.Count = Ask.Between(random, 2 + level / 3, Math.Min(cells / 2, 3 + level));

            // A shuffled order of all cells; the first Count of them get the target, so targets
            // land in random cells.
            var placed = Ask.Distinct(random, cells, cells);
            for (int i = 0; i < cells; i++)
            {
                int cell = i < round.Count
                    ? round.Target
                    : CountTargetsMaker.Distractor(random, round.Target, level);

                // A distractor too alike to the target is drawn again, then given the next shape.
                for (int tries = 0; tries < 20 && cell != round.Target && Alike(cell, round.Target); tries++)
                    cell = CountTargetsMaker.Distractor(random, round.Target, level);
                // After 20 draws that are still too alike, the shape is moved on by one so the
                // distractor always differs in shape.
                if (cell != round.Target && Alike(cell, round.Target))
                    cell = Token.Make((Token.ShapeOf(round.Target) + 1) % 6,
                                      Token.ColorOf(cell), false);

                round.Cells[placed[i]] = cell;
            }
            return round;
        }

        /// <summary>Whether two tokens share shape and size and differ only in colours 1 and 7, which are easy to confuse.</summary>
        public static bool Alike(int a, int b)
        {
            if (Token.ShapeOf(a) != Token.ShapeOf(b) || Token.IsSmall(a) != Token.IsSmall(b))
                return false;
            int x = Token.ColorOf(a), y = Token.ColorOf(b);
            // Only the colour pair 1 and 7 counts; all other colour differences are seen as clear.
            return (x == 1 && y == 7) || (x == 7 && y == 1);
        }
    }
}
