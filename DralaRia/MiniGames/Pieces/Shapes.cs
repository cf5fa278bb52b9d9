namespace DralaRia.MiniGames.Pieces {

    using System;
    using System.Collections.Generic;

    /// <summary>The shapes the pieces sorters drop: lists of squares as column and row.</summary>
    public static class Shapes {
        /// <summary>Moves a shape so it leans against the left and the top, and sorts its squares.</summary>
        public static List<(int, int)> Normalize(List<(int, int)> cells) {
            int left = int.MaxValue, top = int.MaxValue;
            // An empty list leaves left and top at the largest int, but no square is moved so
            // nothing overflows.
            foreach (var (column, row) in cells) { left = Math.Min(left, column); top = Math.Min(top, row); }
            var moved = new List<(int, int)>();
            foreach (var (column, row) in cells) moved.Add((column - left, row - top));
            // Sorting by column then row gives each shape a single form, which Same needs to
            // compare shapes square by square.
            moved.Sort();
            return moved;
        }

        /// <summary>The same shape, turned quarter turns to the right.</summary>
        public static List<(int, int)> Turn(List<(int, int)> cells, int quarterTurns) {
            var shape = Normalize(cells);
            // Negative turns wrap, so -1 gives three turns to the right.
            for (var t = 0; t < ((quarterTurns % 4) + 4) % 4; t++) {
                var turned = new List<(int, int)>();
                // Maps (column, row) to (-row, column); the normalize step afterwards moves the
                // shape back to the corner.
                foreach (var (column, row) in shape) turned.Add((-row, column));
                shape = Normalize(turned);
            }
            return shape;
        }

        /// <summary>The same shape seen in a mirror.</summary>
        public static List<(int, int)> Mirror(List<(int, int)> cells) {
            var mirrored = new List<(int, int)>();
            foreach (var (column, row) in cells) mirrored.Add((-column, row));
            return Normalize(mirrored);
        }

        /// <summary>True when two shapes have the same squares in the same places.</summary>
        public static bool Same(List<(int, int)> a, List<(int, int)> b) {
            // Both shapes must already be normalized; Same compares the squares pair by pair in
            // order.
            if (a.Count != b.Count) return false;
            for (var i = 0; i < a.Count; i++) if (a[i].Item1 != b[i].Item1 || a[i].Item2 != b[i].Item2) return false;
            return true;
        }

        /// <summary>True when a shape fits another one, turned any way.</summary>
        public static bool SameUpToTurning(List<(int, int)> a, List<(int, int)> b) {
            var shape = Normalize(b);
            // Only turns are tried, so a mirror image does not count as the same shape.
            for (var t = 0; t < 4; t++) if (Same(Turn(a, t), shape)) return true;
            return false;
        }

        /// <summary>How wide a shape is, in squares.</summary>
        public static int Width(List<(int, int)> cells) {
            var width = 0;
            // Assumes a normalized shape whose columns start at 0.
            foreach (var (column, _) in cells) width = Math.Max(width, column + 1);
            return width;
        }

        /// <summary>How tall a shape is, in squares.</summary>
        public static int Height(List<(int, int)> cells) {
            var height = 0;
            foreach (var (_, row) in cells) height = Math.Max(height, row + 1);
            return height;
        }

        /// <summary>True when every column of a shape is a solid run of squares from the top row down.</summary>
        public static bool DropsIn(List<(int, int)> cells) {
            for (var column = 0; column < Width(cells); column++) {
                var count = 0;
                var lowest = -1;
                foreach (var (c, r) in cells) if (c == column) { count++; lowest = Math.Max(lowest, r); }
                // A gap in a column or a column with no square at all means the piece cannot drop
                // in.
                if (count == 0 || lowest != count - 1) return false;
            }
            return true;
        }

        /// <summary>A connected shape grown at random to a size.</summary>
        public static List<(int, int)> Grow(Random random, int size) {
            // Grows from neighbours of squares already in the shape, so it is always connected; a
            // size of 0 or 1 still gives one square.
            var cells = new List<(int, int)> { (0, 0) };
            while (cells.Count < size) {
                var from = cells[random.Next(cells.Count)];
                var step = random.Next(4);
                var grow = step == 0 ? (from.Item1 + 1, from.Item2) :
                    step == 1 ? (from.Item1 - 1, from.Item2) : step == 2 ? (from.Item1, from.Item2 + 1) : (from.Item1, from.Item2 - 1);
                if (!cells.Contains(grow)) cells.Add(grow);
            }
            return Normalize(cells);
        }
    }

    /// <summary>One answer of the pieces sorters: how deep the hole is, and the fitting pieces among the others.</summary>
    public sealed class PiecesRound {
        /// <summary>How many rows the floor takes.</summary>
        public int FloorHeight;
        /// <summary>The colour of the piece.</summary>
        public int Colour;
        /// <summary>The shape to drop.</summary>
        public List<(int, int)> Piece = new List<(int, int)>();
        /// <summary>The shape of the hole.</summary>
        public List<(int, int)> Hole = new List<(int, int)>();
        /// <summary>A shape that might seem to fit but does not.</summary>
        public List<(int, int)> Decoy = new List<(int, int)>();
    }
}
