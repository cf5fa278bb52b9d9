using System;
using System.Collections.Generic;
using DralaRia.Learning;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// "Matrix with a missing piece" — pick the piece that completes the grid.
    /// The rules get harder: shapes by column, then colours, then shapes, then
    /// both at once, then a grid that is Latin in both dimensions (every shape
    /// once per row <i>and</i> once per column), first 3×3 and then 4×4, with
    /// some pieces drawn small on levels 6 and 8, and last a 5×5 grid.
    /// The wrong options change one part of the right piece or repeat other
    /// pieces of the grid.
    /// </summary>
    public sealed class MatrixMaker : QuestionMaker
    {
        public override int Levels
        {
            get
            {
                return 9;
            }
        }

        public override Question Make(int level, Random random)
        {
            // Level 1 uses 2×2, levels 2-6 use 3×3, levels 7-8 use 4×4 and level 9 uses 5×5.
            int size = level == 1 ? 2 : level <= 6 ? 3 : level <= 8 ? 4 : 5;
            int colors = Math.Max(3, size);
            // One colour and one shape more than the grid uses; that spare one at index colors
            // makes a wrong option that appears nowhere in the grid.
            List<int> color = Ask.Distinct(random, 8, colors + 1);
            List<int> shape = Ask.Distinct(random, 6, colors + 1);
            Func<int, int, int> rule;

            switch (level)
            {
                case 1:
                    // Each column has its own shape; the colour is the same
                    // throughout.
                    rule = (r, c) => Token.Make(shape[c], color[0], false);
                    break;

                case 2:
                    // One shape; the colours shift one step each row.
                    rule = (r, c) => Token.Make(shape[0], color[(r + c) % 3], false);
                    break;

                case 3:
                    // A shape per diagonal, all in one colour.
                    rule = (r, c) => Token.Make(shape[(r + c) % 3], color[1], false);
                    break;

                case 4:
                    // The row sets the shape and the colours shift along the diagonals.
                    rule = (r, c) => Token.Make(shape[r], color[(r + c) % 3], false);
                    break;

                case 5:
                    // A shape once per row and once per column — the pattern
                    // the rest are built on.
                    rule = (r, c) => Token.Make(shape[(r + c) % 3], color[(r + 2 * c) % 3], false);
                    break;

                case 6:
                    // The same Latin square, with some pieces drawn small.
                    rule = (r, c) => Token.Make(shape[(r + c) % 3], color[(r + 2 * c) % 3], (2 * r + c) % 3 == 0);
                    break;

                case 7:
                    // A Latin square of shapes and colours over a 4×4 grid:
                    // four of each, once per row and once per column.
                    rule = (r, c) => Token.Make(shape[(r + c) % 4], color[(r + 3 * c) % 4], false);
                    break;

                case 8:
                    // The 4×4 square with some pieces drawn small.
                    rule = (r, c) => Token.Make(shape[(r + c) % 4], color[(r + 3 * c) % 4], (3 * r + c) % 4 == 0);
                    break;

                default:
                    // A 5×5 Latin square with some pieces drawn small.
                    rule = (r, c) => Token.Make(shape[(r + c) % 5], color[(r + 2 * c) % 5], (r + 3 * c) % 5 == 0);
                    break;
            }

            int[] cells = new int[size * size];

            for (int r = 0; r < size; r++)
            {
                for (int c = 0; c < size; c++)
                {
                    cells[r * size + c] = rule(r, c);
                }
            }

            // The missing piece is always the bottom-right cell; it is shown as -1 in the grid.
            int right = cells[cells.Length - 1];
            cells[cells.Length - 1] = -1;
            bool small = Token.IsSmall(right);

            List<Picture> options = new List<Picture>();

            // The right shape in the spare colour, then the spare shape in the right colour.
            options.Add(Picture.TokensOf(Token.Make(Token.ShapeOf(right), color[colors], small)));
            options.Add(Picture.TokensOf(Token.Make(shape[colors], Token.ColorOf(right), small)));
            options.Add(Picture.TokensOf(cells[cells.Length - 2]));
            options.Add(Picture.TokensOf(cells[0]));
            // The bottom-left piece, worked out from the rule, since cells holds the grid.
            options.Add(Picture.TokensOf(rule(size - 1, 0)));

            if (level == 6 || level >= 8)
            {
                // Where pieces come in two sizes, the right piece in the
                // wrong size.
                options.Insert(0, Picture.TokensOf(Token.Make(Token.ShapeOf(right), Token.ColorOf(right), !small)));
            }

            var why = Why(level, right, shape, color);

            Question question = new Question
            {
                PromptKey = "q.matrix.ask",
                Picture = Picture.GridOf(size, cells, GridMode.Tokens),
                TimeLimit = level <= 5 ? 0 : 30 - 5 * (level - 6),
            }.Because(why.Item1, why.Item2);

            return Ask.WithPictures(question, Picture.TokensOf(right), options, level == 1 ? 3 : 4, random);
        }

        private static (string, object[]) Why(int level, int right, List<int> shape, List<int> color)
        {
            string Color(int c) { return Ask.Key(Token.ColorKey(c)); }
            string Shape(int s) { return Ask.Key(Token.ShapeKey(s)); }

            int shapeIndex = Token.ShapeOf(right);
            int colorIndex = Token.ColorOf(right);

            switch (level)
            {
                case 1:
                    return ("q.why.matrix.columns", new object[] { Shape(shapeIndex), Color(colorIndex) });

                case 2:
                    return ("q.why.matrix.colors", new object[] { Color(color[0]), Color(color[1]), Color(color[2]), Color(colorIndex) });

                case 3:
                    return ("q.why.matrix.shapes", new object[] { Shape(shape[0]), Shape(shape[1]), Shape(shape[2]), Shape(shapeIndex) });

                case 4:
                    return ("q.why.matrix.rows", new object[] { Shape(shapeIndex), Color(colorIndex) });

                case 5:
                case 7:
                    return ("q.why.matrix.latin", new object[] { Shape(shapeIndex), Color(colorIndex) });

                default:
                    return (Token.IsSmall(right) ? "q.why.matrix.latin_small" : "q.why.matrix.latin_big",
                            new object[] { Shape(shapeIndex), Color(colorIndex) });
            }
        }
    }
}
