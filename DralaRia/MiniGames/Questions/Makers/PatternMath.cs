/*
 * Builds two grid puzzles whose grids are flat int arrays read row by row. SymmetryMaker fills a
 * random half grid of colour indices, where 0 is an empty cell, and regenerates it until it is
 * neither left-right nor top-bottom symmetric. It then offers the mirror image as the answer, with
 * the unchanged half, a one-cell variant and an upside-down mirror as the wrong choices.
 * CountSquaresMaker picks a grid by level, may swap its sides, sums the squares of every size, and
 * passes the total and a few nearby numbers to Ask.WithNumbers.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Symmetry: half of a coloured grid is shown, and the child picks the half that
    /// completes it as a mirror image. The other choices are the half as it stands, the
    /// mirror image with one cell changed, and the mirror image upside down.
    /// </summary>
    public sealed class SymmetryMaker : QuestionMaker
    {
        public override int Levels => 10;

        public override Question Make(int level, Random random)
        {
            /// The grid grows with the level.
            var width = level <= 2 ? 2 : level <= 5 ? 3 : 3 + (level - 4) / 2;
            // Level 1 gives a 2 by 3 grid, levels 4 and 5 give 3 by 5, level 6 gives 4 by 6 and
            // level 10 gives 6 by 8.
            var height = level <= 1 ? 3 : level <= 3 ? 4 : level <= 5 ? 5 : 5 + (level - 4) / 2;
            /// More colours at the higher levels.
            var colors = Ask.Distinct(random, 8, level >= 7 ? 4 : level >= 4 ? 3 : 2);
            int[] source;
            do
            {
                source = new int[width * height];
                for (int i = 0; i < source.Length; i++)
                {
                    /// About a third of the cells stay empty.
                    source[i] = random.Next(3) == 0 ? 0 : 1 + colors[random.Next(colors.Count)];
                }
            } while (Same(source, Mirror(source, width, height)) || Same(source, Flip(source, width, height)));
            // The shown grid is twice as wide, with the half in each row's left columns and the
            // right columns left at 0, that is, empty.
            var whole = new int[2 * width * height];
            for (var row = 0; row < height; row++)
            {
                for (var column = 0; column < width; column++)
                {
                    whole[row * 2 * width + column] = source[row * width + column];
                }
            }

            var mirrored = Mirror(source, width, height);
            var other = (int[])mirrored.Clone();
            var spot = random.Next(other.Length);
            // Always changes the cell, emptying a filled one or filling an empty one with the
            // first colour, so this choice can never equal the answer.
            other[spot] = other[spot] == 0 ? 1 + colors[0] : 0;
            var choices = new List<Picture>
            {
                Picture.GridOf(width, source, GridMode.Colors),
                Picture.GridOf(width, other, GridMode.Colors),
                Picture.GridOf(width, Flip(mirrored, width, height), GridMode.Colors)
            };
            var question = new Question
            {
                PromptKey = "q.symmetry.ask",
                Picture = Picture.GridOf(2 * width, whole, GridMode.Colors),
                TimeLimit = level <= 5 ? 0 : 20 - 3.5 * (level - 6)
            }.Because("q.why.symmetry");
            return Ask.WithPictures(question, Picture.GridOf(width, mirrored, GridMode.Colors),
                choices, level == 1 ? 3 : 4, random);
        }

        /// <summary>
        /// Reverses each row in place of its columns; applying it twice gives back the input.
        /// </summary>
        private static int[] Mirror(int[] cells, int columns, int rows)
        {
            var result = new int[cells.Length];
            for (var row = 0; row < rows; row++)
            {
                for (var column = 0; column < columns; column++)
                {
                    result[row * columns + column] =
                        cells[row * columns + columns - 1 - column];
                }
            }
            return result;
        }

        /// <summary>
        /// Reverses the order of the rows and keeps each row as it is.
        /// </summary>
        private static int[] Flip(int[] cells, int columns, int rows)
        {
            var result = new int[cells.Length];
            for (var row = 0; row < rows; row++)
            {
                for (var column = 0; column < columns; column++)
                {
                    result[row * columns + column] = cells[(rows - 1 - row) * columns + column];
                }
            }
            return result;
        }

        /// <summary>
        /// Compares only as many cells as a holds, so both arrays must be the same length, as they
        /// are for a grid and its mirror or flip.
        /// </summary>
        private static bool Same(int[] a, int[] b)
        {
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// How many squares of every size a grid holds, not only the smallest ones.
    /// </summary>
    public sealed class CountSquaresMaker : QuestionMaker
    {
        /// <summary>The grid of each level, before it may be turned on its side.</summary>
        private static readonly (int Width, int Height)[] Grids =
        {
            (1, 2), (2, 2), (2, 3), (3, 3), (3, 4), (4, 4),
            (4, 5), (5, 5), (5, 6), (6, 7), (7, 8), (9, 10)
        };

        public override int Levels => 12;

        /// <summary>
        /// Grid sizes come by level from Grids, whose twelve entries match the twelve levels.
        /// </summary>
        public override Question Make(int level, Random random)
        {
            /// Wider than tall or taller than wide, at random.
            var sizes = Grids[level - 1];
            var columns = sizes.Width;
            var rows = sizes.Height;
            if (random.Next(2) == 0)
            {
                (columns, rows) = (rows, columns);
            }
            int total = 0;
            var terms = new List<string>();
            for (var size = 1; size <= Math.Min(columns, rows); size++)
            {
                // A grid of c by r holds (c - k + 1) * (r - k + 1) squares of side k. For 3 by 4
                // that is 12, 6 and 2, a total of 20.
                total += (columns - size + 1) * (rows - size + 1);
                terms.Add(((columns - size + 1) * (rows - size + 1)).ToString());
            }
            // The number of square sizes, which is also the side of the biggest square; a value of
            // 1 means the grid holds only the smallest squares.
            var away = Math.Min(columns, rows);
            var blank = new int[columns * rows];
            return Ask.WithNumbers(new Question
            {
                PromptKey = "q.count_squares.ask",
                Picture = Picture.GridOf(rows, blank, GridMode.Lines),
                TimeLimit = level <= 6 ? 0 : 25 - 3.8 * (level - 7)
            }.Because(away == 1 ? "q.why.count_squares.small" : "q.why.count_squares.sizes",
                   away, string.Join(" + ", terms), total),
                total, new[] { columns * rows, columns * rows + 1, total + 1, total - 1, total + 2 },
                level == 1 ? 3 : 4, random);
        }
    }
}
