using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Maze {
    public sealed class MazeRound {
        public readonly List<int[]> Rooms = new List<int[]>();
        /// <summary>
        /// Right[k] indexes Rooms[k]; Rooms[k][Right[k]] is the number on the way on.
        /// </summary>
        public readonly List<int> Right = new List<int>(); // number of the door that really leads on, per crossing
        public bool Bigger;
        public int Scale = 1;
        public int Start;
        public int Crossings { get { return Rooms.Count; } }
        // The number standing on the door that leads to crossing k (k 0 is the start).
        public int Before(int crossing) {
            // For crossing 2, this is the right door's number at crossing 1.
            return crossing == 0 ? Start : Rooms[crossing - 1][Right[crossing - 1]];
        }
        // A door's number as it is written on it, scaled for the level.
        public string Text(int value) { return DralaRia.MiniGames.Questions.Ask.Number(value, Scale); }
        // Whether a step from one number to the next goes the way the maze runs.
        public bool Follows(int from, int to) { return Bigger ? to > from : to < from; }
    }

    // A wrong door never takes a number already used at its crossing, so a crossing never has to
    // be rejected as a whole: a clash only costs a retry of that one door.
    public sealed class MazeMaker {
        public int Levels { get { return Shapes.Length; } }
        // crossings, doors, the lowest number, the highest number, what a number is multiplied
        // by when written, which way the numbers run (0 bigger, 1 smaller, 2 either, chosen per maze)
        static readonly int[][] Shapes = {
            new[] { 3, 2, 1, 20, 1, 0 }, new[] { 3, 2, 1, 50, 1, 1 },
            new[] { 4, 3, 1, 100, 1, 0 }, new[] { 4, 3, 1, 100, 1, 1 },
            new[] { 4, 3, 100, 999, 1, 2 },
            new[] { 5, 3, 1000, 9999, 1, 2 }, // comparing big numbers
            new[] { 5, 3, 1, 200, 10, 2 }, new[] { 5, 3, 1, 999, 100, 2 },
            new[] { 5, 3, -20, 20, 1, 2 }, new[] { 6, 3, -99, 99, 10, 2 },
        };

        public MazeRound Make(int level, Random random) {
            // An out-of-range level is clamped to 1 and Levels.
            int[] shape = Shapes[Math.Max(1, Math.Min(Levels, level)) - 1];
            int crossings = shape[0], doors = shape[1], apart = shape[2], spread = shape[3], scale = shape[4];
            MazeRound round = new MazeRound { Scale = scale, Bigger = shape[5] == 0 ||
                (shape[5] == 2 && random.Next(2) == 0) };
            // The numbers the right way runs through, in order. From level five on they bunch
            // into a stretch of the range; below it they may fall anywhere in it.
            SortedSet<int> chosen = new SortedSet<int>();
            // Numbers start at least doors above the lowest, so every wrong door can take a
            // distinct number below its crossing's number and stay in range.
            int floor = apart + doors;
            // A stretch too narrow to give crossings + 1 distinct numbers within 200 tries is
            // thrown away and a new stretch is drawn.
            while (chosen.Count < crossings + 1) {
                // At level 5 and above, with spread 9999, lowest 1000 and 3 doors, the stretch is
                // max(30, 8996 / 6) = 1499 wide.
                int width = level >= 5 ? Math.Max(crossings * 6, (spread - floor) / 6) : spread - floor;
                // The start of the stretch is chosen so the stretch ends at or before spread.
                int first = floor + random.Next(Math.Max(1, spread - floor - width + 1));
                chosen.Clear();
                for (int tries = 0; tries < 200 && chosen.Count < crossings + 1; tries++)
                    chosen.Add(first + random.Next(width + 1));
            }
            List<int> from = new List<int>(chosen);
            round.Start = from[0];
            for (int k = 0; k < crossings; k++) {
                int leaf = from[k];
                int[] rooms = new int[doors];
                int right = random.Next(doors);
                // The right number and the crossing's own number are never used by a wrong door.
                HashSet<int> taken = new HashSet<int> { from[k + 1], leaf };
                for (int d = 0; d < doors; d++) {
                    if (d == right) { rooms[d] = from[k + 1]; continue; }
                    // A wrong door takes an unused number a little below the one standing
                    // at the crossing.
                    int window = Math.Max(doors + 1, Math.Min(leaf - apart, Math.Max(4, (from[k + 1] - leaf) * 2)));
                    int taking;
                    for (int spin = 0; ; spin++) {
                        // Always below leaf, so a wrong door never goes the way the maze runs.
                        taking = leaf - 1 - random.Next(Math.Min(window, leaf - apart));
                        if (taken.Add(taking)) break;
                        // After 100 clashes the search walks down from leaf - 1 to the first free
                        // number.
                        if (spin >= 99) { taking = leaf - 1; while (!taken.Add(taking)) taking--; break; }
                    }
                    rooms[d] = taking;
                }
                round.Rooms.Add(rooms);
                round.Right.Add(right);
            }
            // A maze that runs to smaller numbers is the same maze mirrored.
            if (!round.Bigger) {
                // Mirroring about apart + spread turns an order that rises into one that falls;
                // with apart 1 and spread 50, 10 becomes 41.
                int stop = apart + spread;
                round.Start = stop - round.Start;
                foreach (int[] rooms in round.Rooms)
                    for (int i = 0; i < rooms.Length; i++) rooms[i] = stop - rooms[i];
            }
            return round;
        }
    }
}
