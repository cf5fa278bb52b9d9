using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Draughts captures: every way a piece can jump diagonally forward over red pieces, one at a time. Squares are numbered row by row, the first at the top of the board.
    /// </summary>
    public static class Draughts
    {
        /// <summary>
        /// Every way from a square, each ending on a square from which nothing more can be taken.
        /// </summary>
        public static List<List<int>> Captures(int size, ISet<int> blue, ISet<int> red, int from)
        {
            var all = new List<List<int>>();
            // Works on a copy, so red pieces taken during the search never change the caller's
            // set.
            Walk(size, blue, new HashSet<int>(red), from, new List<int>(), all);
            return all;
        }

        /// <summary>
        /// One step: jump a red piece right behind it, only once on a way.
        /// </summary>
        private static void Walk(int size, ISet<int> blue, HashSet<int> red, int at, List<int> path, List<List<int>> all)
        {
            bool any = false;
            int column = at % size;
            int row = at / size;
            foreach (int sideways in new[] { -1, 1 })
            {
                int overColumn = column + sideways;
                // Only forward jumps: the piece jumped over is one row up, and the landing square
                // two rows up.
                int overRow = row - 1; // blue moves up the board, towards the first row
                int lastColumn = column + 2 * sideways;
                int lastRow = row - 2;
                // Checking only the landing square is enough: if it is on the board, the square
                // jumped over is too.
                if (lastColumn < 0 || lastColumn >= size || lastRow < 0)
                {
                    continue;
                }
                int over = overRow * size + overColumn;
                int last = lastRow * size + lastColumn;
                // The landing square must be empty of both colours.
                if (red.Contains(over) && !red.Contains(last) && !blue.Contains(last))
                {
                    any = true;
                    // Backtracking: the red piece is taken out for the deeper search, and it and
                    // the path are restored afterwards so the other direction starts from the same
                    // state.
                    red.Remove(over);
                    path.Add(last);
                    Walk(size, blue, red, last, path, all);
                    path.RemoveAt(path.Count - 1);
                    red.Add(over);
                }
            }
            // Only dead ends are recorded. A start with no capture records nothing, so Captures
            // returns an empty list.
            if (!any && path.Count > 0)
            {
                all.Add(new List<int>(path));
            }
        }

        /// <summary>
        /// The most a single piece can take in one go, nothing if it can take nothing.
        /// </summary>
        public static int Most(int size, ISet<int> blue, ISet<int> red, int from)
        {
            int most = 0;
            foreach (var way in Captures(size, blue, red, from))
            {
                // A way holds only landing squares, one per piece taken, so its length is the
                // number of captures.
                most = Math.Max(most, way.Count);
            }
            return most;
        }

        /// <summary>
        /// The square a piece jumps over.
        /// </summary>
        public static int Between(int from, int to) => (from + to) / 2;

        /// <summary>
        /// Whether a square is dark: the sum of its column and row is odd.
        /// </summary>
        public static bool Dark(int spot, int size) => ((spot % size) + (spot / size)) % 2 == 1;
    }
}
