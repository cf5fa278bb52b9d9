/*
 * Models a sliding pipe puzzle in which each tile is a bit mask of its open sides and one empty
 * cell lets a neighbouring tile slide into it. Generate lays a connected path from the left edge
 * at SourceRow to the right edge at TankRow. It fills the other cells with random pieces or
 * blanks, then scrambles the board with random hole moves, retrying until the water no longer
 * reaches the tank. After each slide, UpdateWater floods from the source through matching
 * openings, and Filled checks whether water leaves the right edge at TankRow.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Games;

/// <summary>A grid of pipe pieces with one empty cell, and the water it leads.</summary>
public sealed class SlideBoard
{
    /// <summary>
    /// Side bits combine into a tile mask. North | South is 5, a straight vertical pipe, and 0 is a
    /// tile with no openings.
    /// </summary>
    public const int North = 1;

    public const int East = 2;

    public const int South = 4;

    public const int West = 8;

    /// <summary>
    /// Directions, Dx and Dy share one index in the order North, East, South, West, so index + 2
    /// mod 4 is the opposite side.
    /// </summary>
    private static readonly int[] Directions = { North, East, South, West };

    private static readonly int[] Dx = { 0, 1, 0, -1 };

    private static readonly int[] Dy = { -1, 0, 1, 0 };

    private readonly Random _random;
    private int[] _tiles = null!;
    /// <summary>
    /// Marks the cells the water reaches; UpdateWater rebuilds it from scratch.
    /// </summary>
    private bool[] _wet = null!;

    public SlideBoard(Random random, int width, int height, int scramble, double detour)
    {
        this._random = random ?? throw new ArgumentNullException(nameof(random));
        // Width is at least 3 and Height at least 2. Scramble is at least 1, and detour is clamped
        // to the range 0 to 1.
        this.Width = Math.Max(3, width);
        this.Height = Math.Max(2, height);
        this.Generate(Math.Max(1, scramble), Math.Max(0.0, Math.Min(1.0, detour)));
    }

    public int Width { get; }

    public int Height { get; }

    /// <summary>The row where the water enters from the left edge.</summary>
    public int SourceRow { get; private set; }

    /// <summary>The pipe must end on this row, at the right edge, to fill the tank.</summary>
    public int TankRow { get; private set; }

    public int HoleX { get; private set; }

    public int HoleY { get; private set; }

    /// <summary>Slides the player has made.</summary>
    public int Moves { get; private set; }

    /// <summary>What was needed before the player moved anything.</summary>
    public int ScrambleMoves { get; private set; }

    /// <summary>
    /// The tank cell must be wet and also open to the East, the side the path leaves by.
    /// </summary>
    public bool Filled => this._wet[this.Index(this.Width - 1, this.TankRow)] && (this._tiles[this.Index(this.Width - 1, this.TankRow)] & East) != 0;

    public int Tile(int x, int y) => this._tiles[this.Index(x, y)];

    public bool IsHole(int x, int y) => x == this.HoleX && y == this.HoleY;

    public bool IsWet(int x, int y) => this._wet[this.Index(x, y)];

    /// <summary>Moves the piece on the other side of the empty cell into it.</summary>
    public bool Slide(int dx, int dy)
    {
        // Only a single orthogonal step is accepted; a diagonal or zero offset returns false.
        if (Math.Abs(dx) + Math.Abs(dy) != 1)
        {
            return false;
        }

        // The tile moves by (dx, dy), so the hole moves the opposite way. Slide(1, 0), for
        // example, moves the tile left of the hole rightwards.
        if (!this.MoveHole(-dx, -dy))
        {
            return false;
        }

        // Only successful slides count and refresh the water.
        this.Moves++;
        this.UpdateWater();
        return true;
    }

    /// <summary>Moves the piece at this cell into the empty cell when they are neighbours.</summary>
    public bool SlideTile(int x, int y)
    {
        // The tile must sit next to the hole, and its offset to the hole is the direction it
        // slides.
        var dx = this.HoleX - x;
        var dy = this.HoleY - y;
        return Math.Abs(dx) + Math.Abs(dy) == 1 && this.Slide(dx, dy);
    }

    private void Generate(int scramble, double detour)
    {
        var attempt = 0;

        while (true)
        {
            this._tiles = new int[this.Width * this.Height];
            this._wet = new bool[this.Width * this.Height];
            this.SourceRow = this._random.Next(this.Height);
            // Detour is dropped after 20 attempts, so later paths stay on one row until the last
            // column.
            var path = this.Path(attempt < 20 ? detour : 0);
            // The path ends in the last column, so its last cell's row is the tank row.
            this.TankRow = path[path.Count - 1] / this.Width;
            var channel = new bool[this._tiles.Length];

            for (var i = 0; i < path.Count; i++)
            {
                var cell = path[i];
                // Each path cell opens toward its path neighbours. The first cell also opens West
                // to the source, and the last opens East to the tank.
                var mask = i == 0 ? West : this.Toward(cell, path[i - 1]);
                mask |= i == path.Count - 1 ? East : this.Toward(cell, path[i + 1]);
                this._tiles[cell] = mask;
                channel[cell] = true;
            }

            var others = new List<int>();
            for (var i = 0; i < this._tiles.Length; i++)
            {
                if (!channel[i])
                {
                    others.Add(i);
                }
            }

            // When the path covers every cell there is no room for the hole, so another path is
            // drawn.
            if (others.Count == 0)
            {
                attempt++;
                continue;
            }

            var hole = others[this._random.Next(others.Count)];
            foreach (var other in others)
            {
                if (other != hole)
                {
                    // Each cell off the path holds a random piece with probability 0.8 and is
                    // blank otherwise.
                    this._tiles[other] = this._random.NextDouble() < 0.8 ? this.RandomPiece() : 0;
                }
            }

            this._tiles[hole] = 0;
            this.HoleX = hole % this.Width;
            this.HoleY = hole / this.Width;
            this.Scramble(scramble);
            this.UpdateWater();
            // A board whose water still reaches the tank after scrambling is drawn again, so play
            // never starts solved.
            if (!this.Filled)
            {
                this.Moves = 0;
                return;
            }

            attempt++;
        }
    }

    private void Scramble(int count)
    {
        var last = -1;
        this.ScrambleMoves = 0;
        // Makes random hole moves that never undo the previous one. Moves off the edge don't
        // count, and attempts are capped at 20 × count, so ScrambleMoves can end below count.
        for (var attempt = 0; this.ScrambleMoves < count && attempt < count * 20; attempt++)
        {
            var index = this._random.Next(4);
            if (last >= 0 && index == (last + 2) % 4)
            {
                continue;
            }

            if (this.MoveHole(Dx[index], Dy[index]))
            {
                last = index;
                this.ScrambleMoves++;
            }
        }
    }

    private bool MoveHole(int dx, int dy)
    {
        var x = this.HoleX + dx;
        var y = this.HoleY + dy;
        // Returns false when the target is off the board; otherwise it moves the target's tile
        // into the hole's cell.
        if (x < 0 || y < 0 || x >= this.Width || y >= this.Height)
        {
            return false;
        }

        this._tiles[this.Index(this.HoleX, this.HoleY)] = this._tiles[this.Index(x, y)];
        this._tiles[this.Index(x, y)] = 0;
        this.HoleX = x;
        this.HoleY = y;
        return true;
    }

    private List<int> Path(double detour)
    {
        var cells = new List<int>();
        var row = this.SourceRow;
        for (var x = 0; x < this.Width; x++)
        {
            cells.Add(this.Index(x, row));
            // With probability detour, and always in the last column, the path runs to a random
            // row within the same column. Going from row 1 to row 3 adds the cells at rows 2 and
            // 3, and drawing the same row adds nothing.
            if (this._random.NextDouble() >= detour && x < this.Width - 1)
            {
                continue;
            }

            var next = this._random.Next(this.Height);
            var step = next > row ? 1 : -1;
            for (var y = row + step; next != row && y != next + step; y += step)
            {
                cells.Add(this.Index(x, y));
            }

            row = next;
        }

        return cells;
    }

    private void UpdateWater()
    {
        Array.Clear(this._wet, 0, this._wet.Length);
        var start = this.Index(0, this.SourceRow);
        // Water enters only if the source tile opens West.
        if ((this._tiles[start] & West) == 0)
        {
            return;
        }

        var queue = new Queue<int>();
        this._wet[start] = true;
        queue.Enqueue(start);
        while (queue.Count > 0)
        {
            var cell = queue.Dequeue();
            var x = cell % this.Width;
            var y = cell / this.Width;
            for (var index = 0; index < 4; index++)
            {
                if ((this._tiles[cell] & Directions[index]) == 0)
                {
                    continue;
                }

                var nx = x + Dx[index];
                var ny = y + Dy[index];
                if (nx < 0 || ny < 0 || nx >= this.Width || ny >= this.Height)
                {
                    continue;
                }

                var next = this.Index(nx, ny);
                // Water passes only between two tiles that open toward each other, and the
                // opposite side is index + 2 mod 4.
                if (this._wet[next] || (this._tiles[next] & Directions[(index + 2) % 4]) == 0)
                {
                    continue;
                }

                this._wet[next] = true;
                queue.Enqueue(next);
            }
        }
    }

    private int RandomPiece()
    {
        // The six pieces are the two straights, North|South and East|West, and the four elbows.
        int[] pieces = { 5, 10, 3, 6, 12, 9 };
        return pieces[this._random.Next(pieces.Length)];
    }

    private int Toward(int from, int to)
    {
        var dx = (to % this.Width) - (from % this.Width);
        var dy = (to / this.Width) - (from / this.Width);
        // Gives the side of from that faces to, treating the cells as adjacent; any case other
        // than East, West or South yields North.
        return dx == 1 ? East : dx == -1 ? West : dy == 1 ? South : North;
    }

    /// <summary>
    /// Row-major index, matching the layout of _tiles and _wet.
    /// </summary>
    private int Index(int x, int y) => (y * this.Width) + x;
}
