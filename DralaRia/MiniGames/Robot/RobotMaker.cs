using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Robot
{
    /// <summary>
    /// Makes the boards of Robot: a square field with a start, a facing, a star and some walls,
    /// together with the shortest program of blocks that takes the robot to the star.
    /// </summary>
    public sealed class RobotMaker
    {
        /// <summary>Forward one cell.</summary>
        public const int Forward = 0;
        /// <summary>Turn left 90 degrees on the spot.</summary>
        public const int Left = 1;
        /// <summary>Turn right 90 degrees on the spot.</summary>
        public const int Right = 2;
        /// <summary>Forward three cells in one block.</summary>
        public const int Forward3 = 3;
        /// <summary>From this level the Forward 3 block is in play.</summary>
        public const int LoopsFrom = 6;

        /// <summary>
        /// Per level, index level minus 1: the board's side, the program length a board must need,
        /// and the walls to lay. All three arrays must stay the same length, since Levels is taken
        /// from Sides.
        /// </summary>
        private static readonly int[] Sides = { 3, 3, 4, 4, 5, 5, 6, 6, 7, 7 };
        private static readonly int[] Shortest = { 2, 3, 3, 4, 5, 4, 5, 6, 7, 8 };
        private static readonly int[] WallCount = { 0, 0, 1, 2, 3, 3, 4, 6, 8, 10 };

        /// <summary>0 up, 1 right, 2 down, 3 left, in x and y, y growing downwards.</summary>
        private static readonly int[] StepX = { 0, 1, 0, -1 };
        /// <summary>
        /// Facing 1 is a quarter turn right of facing 0, so turning right adds 1 and turning left
        /// adds 3, both mod 4.
        /// </summary>
        private static readonly int[] StepY = { -1, 0, 1, 0 };

        /// <summary>How many levels there are.</summary>
        public int Levels { get { return Sides.Length; } }

        /// <summary>The cell in front of one, or -1 if the board ends or a wall is there.</summary>
        public static int Ahead(RobotRound round, int cell, int facing)
        {
            // Cells are numbered row by row: on a 4 by 4 board cell 6 is x 2, y 1.
            int x = cell % round.Columns + StepX[facing], y = cell / round.Columns + StepY[facing];
            if (x < 0 || y < 0 || x >= round.Columns || y >= round.Rows) return -1;
            int next = y * round.Columns + x;
            return round.Walls.Contains(next) ? -1 : next;
        }

        public RobotRound Make(int level, Random random)
        {
            // Out-of-range levels are clamped, so level 0 plays as level 1 and level 99 as the
            // last.
            level = Math.Max(1, Math.Min(Levels, level));
            for (int tries = 0; tries < 400; tries++)
            {
                int side = Sides[level - 1];
                var round = new RobotRound
                {
                    Columns = side,
                    Rows = side,
                    Loops = level >= LoopsFrom,
                    Start = random.Next(side * side),
                    Facing = random.Next(4),
                };

                var visited = new HashSet<int> { round.Start };
                int cell = round.Start, facing = round.Facing;
                // The walk is twice the target length, so the star usually lies far enough away.
                // Steps into the edge are skipped and do not end the walk.
                for (int step = 0; step < Shortest[level - 1] * 2; step++)
                {
                    if (random.Next(3) == 0) facing = (facing + (random.Next(2) == 0 ? 1 : 3)) % 4;
                    int next = Ahead(round, cell, facing);
                    if (next < 0) continue;
                    cell = next;
                    visited.Add(cell);
                }

                // A walk that ends where it began gives no star, so the board is drawn again.
                if (cell == round.Start) continue;
                round.Star = cell;

                // Walls only on cells the random walk did not visit.
                var free = new List<int>();
                // Keeping walls off every visited cell leaves the walked path open, but the walk
                // may still be shorter than the level's target, so the length is checked later.
                for (int c = 0; c < round.Cells; c++) if (!visited.Contains(c)) free.Add(c);
                int count = WallCount[level - 1];
                for (int i = 0; i < count && free.Count > 0; i++)
                {
                    int drawn = random.Next(free.Count);
                    round.Walls.Add(free[drawn]);
                    free.RemoveAt(drawn);
                }

                // The walls can shorten nothing but can add length, so the shortest program is
                // found again rather than taken from the walk.
                round.Solution = Solve(round);
                if (round.Solution == null) continue;

                // The level's length exactly; after 250 tries one block off is allowed.
                if (Math.Abs(round.Solution.Count - Shortest[level - 1]) > (tries < 250 ? 0 : 1)) continue;

                // One spare place on the first three levels.
                round.Places = round.Solution.Count + (level <= 3 ? 1 : 0);
                // When all 400 tries fail the game cannot continue, so the caller gets an
                // exception rather than a board.
                return round;
            }
            throw new InvalidOperationException("No board for the robot at level " + level + ".");
        }

        /// <summary>
        /// The shortest program that takes the robot to the star, or null if there is none.
        /// </summary>
        public static List<int> Solve(RobotRound round)
        {
            // Blocks are numbered 0 to 3, so without loops Forward3 is simply never tried.
            int blocks = round.Loops ? 4 : 3;
            var before = new Dictionary<int, (int Cell, int Block)>();
            // A state packs cell and facing: cell 5 facing 2 is 22.
            int initial = round.Start * 4 + round.Facing;
            var queue = new Queue<int>();
            queue.Enqueue(initial);
            // Cell -1 marks the start, which is where walking back through before stops.
            before[initial] = (-1, -1);

            while (queue.Count > 0)
            {
                int state = queue.Dequeue();
                for (int block = 0; block < blocks; block++)
                {
                    int cell = state / 4, facing = state % 4;
                    // Search is breadth first over blocks, so the first program that reaches the
                    // star has the fewest blocks. A Forward3 block that passes over the star
                    // counts as reaching it.
                    bool reached = Run(round, ref cell, ref facing, block);
                    int next = cell * 4 + facing;
                    // States reached before are skipped, which keeps the search finite on any
                    // board.
                    if (!reached && before.ContainsKey(next)) continue;
                    if (!reached) before[next] = (state, block);
                    if (!reached) { queue.Enqueue(next); continue; }

                    var program = new List<int> { block };
                    // The program is rebuilt from the star back to the start, inserting at the
                    // front, which gives it in running order.
                    for (int s = state; before[s].Cell >= 0; s = before[s].Cell) program.Insert(0, before[s].Block);
                    return program;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs one block from a cell and a facing. Turns happen in place; Forward 3 steps one
        /// cell at a time and stops before the board's edge or a wall. True once the star is reached.
        /// </summary>
        public static bool Run(RobotRound round, ref int cell, ref int facing, int block)
        {
            if (block == Left) { facing = (facing + 3) % 4; return false; }
            if (block == Right) { facing = (facing + 1) % 4; return false; }

            // A Forward3 block stops at the first blocked step, so it can move 0, 1 or 2 cells
            // without failing.
            for (int step = 0; step < (block == Forward3 ? 3 : 1); step++)
            {
                int next = Ahead(round, cell, facing);
                if (next < 0) return false;
                cell = next;
                if (cell == round.Star) return true;
            }
            return false;
        }
    }
}
