/*
 * Builds and holds a rotate-the-tiles circuit puzzle on a grid of four-bit connection masks.
 * Generate picks a source row on the left edge and a lamp row on the right edge. It lays a
 * solution route between them with FindPath and Walk, scatters decoy pieces, then scrambles the
 * tiles by random quarter turns. RotateTile and UseHint change the live tiles, and every change
 * reruns UpdatePower, whose flood fill from the source decides LampLit. The solution masks are
 * kept beside the live tiles so that hints and MinimalRotations can compare against them, and all
 * randomness comes from the Random passed in.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Games
{
    public sealed class CircuitBoard
    {
        /// <summary>
        /// Tiles are bitwise ORs of these side flags, and the values run clockwise, so a one-bit
        /// left rotation turns a tile a quarter turn clockwise.
        /// </summary>
        public const int North = 1;
        public const int East = 2;
        public const int South = 4;
        public const int West = 8;

        private readonly Random _random;
        private readonly int _width;
        private readonly int _height;
        private readonly double _decoys;
        private readonly double _detour;
        /// <summary>
        /// _tiles is the live, player-rotated state and _solution is the target mask per cell, 0
        /// for empty cells; both are row-major, indexed y * width + x.
        /// </summary>
        private int[] _tiles;
        private int[] _solution;
        /// <summary>
        /// _onPath marks cells of the generated route; _powered is rebuilt by UpdatePower after
        /// each change to _tiles.
        /// </summary>
        private bool[] _onPath;
        private bool[] _powered;
        private int _rotations;
        private int _minimalRotations;
        private int _hints;

        public CircuitBoard(Random random, int width, int height, double decoys, double detour)
        {
            _random = random ?? throw new ArgumentNullException(nameof(random));
            // Width is at least 2, so the source and lamp sit in different columns and every route
            // has at least two cells; decoys and detour are probabilities clamped to 0..1.
            _width = Math.Max(2, width);
            _height = Math.Max(1, height);
            _decoys = Math.Max(0, Math.Min(1, decoys));
            _detour = Math.Max(0, Math.Min(1, detour));
            Generate();
        }

        public int Width => _width;
        public int Height => _height;
        public int SourceRow { get; private set; }
        public int LampRow { get; private set; }
        /// <summary>
        /// The lamp counts as lit only when the rightmost cell of LampRow is powered and also opens
        /// East, out of the grid toward the lamp.
        /// </summary>
        public bool LampLit => _powered != null && _powered[Index(_width - 1, LampRow)] && (Tile(_width - 1, LampRow) & East) != 0;
        public int Rotations => _rotations;
        public int HintsUsed => _hints;
        public int MinimalRotations => _minimalRotations;
        public int PathLength { get; private set; }

        private void Generate()
        {
            int cells = _width * _height;
            _tiles = new int[cells];
            _solution = new int[cells];
            _onPath = new bool[cells];
            _powered = new bool[cells];
            SourceRow = _random.Next(_height);
            LampRow = _random.Next(_height);
            var path = FindPath();
            // Each path cell opens toward its predecessor and successor, with the first cell
            // opening West to the source and the last opening East to the lamp; a cell entered
            // from its left neighbour that continues downward gets West | South = 12.
            for (int i = 0; i < path.Count; ++i)
            {
                int cell = path[i];
                int mask = 0;
                mask |= i == 0 ? West : Toward(cell, path[i - 1]);
                mask |= i == path.Count - 1 ? East : Toward(cell, path[i + 1]);
                _solution[cell] = mask;
                _onPath[cell] = true;
            }
            // Off-path cells become decoys with probability _decoys; the rest stay 0, which
            // RotateTile treats as an empty cell that cannot turn.
            for (int i = 0; i < cells; ++i)
            {
                if (!_onPath[i] && _random.NextDouble() < _decoys)
                {
                    _solution[i] = RandomPiece();
                }
            }
            _minimalRotations = 0;
            // Every cell gets 0 to 3 random clockwise quarter turns; a straight piece turned twice
            // looks unchanged.
            for (int i = 0; i < cells; ++i)
            {
                int mask = _solution[i];
                for (int turn = _random.Next(4); turn > 0; --turn)
                {
                    mask = Rotate(mask);
                }
                _tiles[i] = mask;
            }
            UpdatePower();
            // When the scramble leaves the lamp lit, the first path cell is turned once more and
            // power is recomputed; this happens before MinimalRotations is counted, so the extra
            // turn is included.
            if (LampLit)
            {
                int first = path[0];
                _tiles[first] = Rotate(_tiles[first]);
                UpdatePower();
            }
            // MinimalRotations sums only path cells' turns back to their solution masks; decoys
            // are not counted. A corner scrambled by one clockwise turn adds 3.
            foreach (int cell in path)
            {
                _minimalRotations += TurnsToSolve(_tiles[cell], _solution[cell]);
            }
            PathLength = path.Count;
        }

        /// <summary>
        /// Turns one tile a quarter clockwise, counts it, and returns whether the lamp is lit
        /// afterwards. Out-of-range coordinates return false; empty cells return the current lamp
        /// state without counting a rotation.
        /// </summary>
        public bool RotateTile(int x, int y)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height)
            {
                return false;
            }
            int index = Index(x, y);
            if (_tiles[index] == 0)
            {
                return LampLit;
            }
            _tiles[index] = Rotate(_tiles[index]);
            ++_rotations;
            UpdatePower();
            return LampLit;
        }

        /// <summary>
        /// Sets the first incorrect tile along the route to its solution mask, counting a hint
        /// instead of a rotation, and returns that cell's coordinates, or (-1, -1) when the route
        /// already matches.
        /// </summary>
        public (int X, int Y) UseHint()
        {
            int firstWrong = FirstWrongOnPath();
            if (firstWrong < 0)
            {
                return (-1, -1);
            }
            _tiles[firstWrong] = _solution[firstWrong];
            ++_hints;
            UpdatePower();
            return (firstWrong % _width, firstWrong / _width);
        }

        /// <summary>
        /// Each bit moves to the next side clockwise and West wraps to North: North | East (3)
        /// becomes East | South (6).
        /// </summary>
        public static int Rotate(int mask)
        {
            return ((mask << 1) | (mask >> 3)) & 0xF;
        }

        /// <summary>
        /// Counts clockwise quarter turns, 0 to 3, that bring mask to target; returns 0 when no
        /// rotation matches.
        /// </summary>
        public static int TurnsToSolve(int mask, int target)
        {
            for (int turns = 0; turns < 4; ++turns)
            {
                if (mask == target)
                {
                    return turns;
                }
                mask = Rotate(mask);
            }
            return 0;
        }

        /// <summary>
        /// Follows the solution route from the source cell, entering from West, and returns the
        /// first cell whose live tile differs from its solution. It returns -1 once the lamp cell
        /// checks out, or when the route ends or leaves the grid.
        /// </summary>
        private int FirstWrongOnPath()
        {
            int cell = Index(0, SourceRow);
            int from = West;
            // One step per cell at most bounds the walk.
            for (int steps = 0; steps < _tiles.Length; ++steps)
            {
                if (_tiles[cell] != _solution[cell])
                {
                    return cell;
                }
                // The exit is the solution opening other than the entry side: solution West |
                // South entered from West gives exit South (4).
                int exit = _solution[cell] & ~from;
                if ((exit & East) != 0 && cell % _width == _width - 1 && cell / _width == LampRow)
                {
                    return -1;
                }
                // exit & -exit isolates the lowest set bit, whose index in Directions selects the
                // step offsets.
                int direction = Array.IndexOf(Directions, exit & -exit);
                if (direction < 0)
                {
                    return -1;
                }
                int x = cell % _width + Dx[direction];
                int y = cell / _width + Dy[direction];
                if (x < 0 || y < 0 || x >= _width || y >= _height)
                {
                    return -1;
                }
                cell = Index(x, y);
                from = Opposite(Directions[direction]);
            }
            return -1;
        }

        /// <summary>
        /// Breadth-first flood fill from the source cell, which is powered only if it opens West.
        /// Power crosses only where both neighbours open toward each other, and powered cells are
        /// skipped, so each cell is queued at most once.
        /// </summary>
        private void UpdatePower()
        {
            Array.Clear(_powered, 0, _powered.Length);
            int start = Index(0, SourceRow);
            if ((_tiles[start] & West) == 0)
            {
                return;
            }
            var queue = new Queue<int>();
            _powered[start] = true;
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                int cell = queue.Dequeue();
                int x = cell % _width;
                int y = cell / _width;
                for (int d = 0; d < 4; ++d)
                {
                    if ((_tiles[cell] & Directions[d]) == 0)
                    {
                        continue;
                    }
                    int nx = x + Dx[d];
                    int ny = y + Dy[d];
                    if (nx < 0 || ny < 0 || nx >= _width || ny >= _height)
                    {
                        continue;
                    }
                    int next = Index(nx, ny);
                    if (_powered[next] || (_tiles[next] & Opposite(Directions[d])) == 0)
                    {
                        continue;
                    }
                    _powered[next] = true;
                    queue.Enqueue(next);
                }
            }
        }

        /// <summary>
        /// Returns the route as cell indices from (0, SourceRow) to (width - 1, LampRow). The
        /// random depth-first Walk gets 20000 calls; if it fails, the fallback runs along SourceRow
        /// to the right edge, then along the last column to LampRow.
        /// </summary>
        private List<int> FindPath()
        {
            int start = Index(0, SourceRow);
            int goal = Index(_width - 1, LampRow);
            var visited = new bool[_width * _height];
            var path = new List<int> { start };
            visited[start] = true;
            int budget = 20000;
            if (Walk(start, goal, visited, path, ref budget))
            {
                return path;
            }
            path.Clear();
            for (int x = 0; x < _width; ++x)
            {
                path.Add(Index(x, SourceRow));
            }
            // SourceRow 1, LampRow 3 and width 4 give x = 0..3 on row 1, then (3, 2) and (3, 3);
            // equal rows skip the column loop.
            int step = LampRow > SourceRow ? 1 : -1;
            for (int y = SourceRow + step; LampRow != SourceRow && y != LampRow + step; y += step)
            {
                path.Add(Index(_width - 1, y));
            }
            return path;
        }

        /// <summary>
        /// Recursive depth-first search that extends path in place and returns true as soon as goal
        /// is reached. Each call spends one unit of the shared budget; a failed step is undone in
        /// path and visited, and an exhausted budget unwinds every level at once.
        /// </summary>
        private bool Walk(int cell, int goal, bool[] visited, List<int> path, ref int budget)
        {
            if (cell == goal)
            {
                return true;
            }
            if (--budget <= 0)
            {
                return false;
            }
            int x = cell % _width;
            int y = cell / _width;
            int gx = goal % _width;
            int gy = goal / _width;
            var order = new List<int> { 0, 1, 2, 3 };
            // Fisher-Yates shuffle of the four direction indices.
            for (int i = order.Count - 1; i > 0; --i)
            {
                int j = _random.Next(i + 1);
                int swap = order[i];
                order[i] = order[j];
                order[j] = swap;
            }
            // With probability 1 - detour the shuffled directions are re-sorted by Manhattan
            // distance to the goal, so a low detour gives more direct routes.
            if (_random.NextDouble() >= _detour)
            {
                order.Sort((a, b) => Distance(x + Dx[a], y + Dy[a], gx, gy).CompareTo(Distance(x + Dx[b], y + Dy[b], gx, gy)));
            }
            foreach (int d in order)
            {
                int nx = x + Dx[d];
                int ny = y + Dy[d];
                if (nx < 0 || ny < 0 || nx >= _width || ny >= _height)
                {
                    continue;
                }
                int next = Index(nx, ny);
                if (visited[next])
                {
                    continue;
                }
                visited[next] = true;
                path.Add(next);
                if (Walk(next, goal, visited, path, ref budget))
                {
                    return true;
                }
                path.RemoveAt(path.Count - 1);
                visited[next] = false;
                if (budget <= 0)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// A decoy is a straight, a corner or a T-junction in a random orientation.
        /// </summary>
        private int RandomPiece()
        {
            int[] pieces = { North | South, North | East, North | East | South };
            int mask = pieces[_random.Next(pieces.Length)];
            for (int turns = _random.Next(4); turns > 0; --turns)
            {
                mask = Rotate(mask);
            }
            return mask;
        }

        /// <summary>
        /// Expects adjacent cells; anything not to the right, left or below is reported as North.
        /// </summary>
        private int Toward(int from, int to)
        {
            int dx = to % _width - from % _width;
            int dy = to / _width - from / _width;
            if (dx == 1)
            {
                return East;
            }
            if (dx == -1)
            {
                return West;
            }
            return dy == 1 ? South : North;
        }

        private static int Opposite(int direction)
        {
            // Two quarter turns give the opposite side: East (2) becomes West (8).
            return Rotate(Rotate(direction));
        }

        private static int Distance(int x, int y, int gx, int gy)
        {
            return Math.Abs(x - gx) + Math.Abs(y - gy);
        }

        private int Index(int x, int y)
        {
            return y * _width + x;
        }

        public int Tile(int x, int y) { return _tiles[Index(x, y)]; }
        public int SolutionTile(int x, int y) { return _solution[Index(x, y)]; }
        public bool OnPath(int x, int y) { return _onPath[Index(x, y)]; }
        public bool IsPowered(int x, int y) { return _powered[Index(x, y)]; }

        /// <summary>
        /// Parallel tables indexed 0 North, 1 East, 2 South, 3 West; y grows downward, so North
        /// steps y by -1.
        /// </summary>
        private static readonly int[] Directions = { North, East, South, West };
        private static readonly int[] Dx = { 0, 1, 0, -1 };
        private static readonly int[] Dy = { -1, 0, 1, 0 };
    }
}
