using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Jug
{
    /// <summary>Makes Water Jugs rounds and finds their solutions.</summary>
    public static class JugMaker
    {
        /// <summary>The number of levels.</summary>
        public const int Levels = 8;

        /// <summary>The largest capacity a jug may have.</summary>
        public const int Biggest = 12;

        /// <summary>How many pours the shortest solution takes at this level.</summary>
        public static int Depth(int level) =>
            2 * ((Math.Max(1, Math.Min(Levels, level)) + 1) / 2);

        /// <summary>Two jugs, except the two levels that use three (six and eight).</summary>
        public static int Jugs(int level) => level is 6 or 8 ? 3 : 2;

        /// <summary>The next round at this level.</summary>
        /// <remarks>The target's shortest solution takes exactly the level's depth; if no round is found, a fixed one is used.</remarks>
        public static JugPuzzle Make(int level, Random random, JugPuzzle before = null)
        {
            // Levels outside 1 to Levels are clamped, so Spare[level - 1] in Build always stays in
            // range.
            level = Math.Max(1, Math.Min(Levels, level));
            int depth = Depth(level);

            // Each try draws fresh capacities; after 600 failed tries the fixed round below is
            // used, so Make always returns.
            for (int tries = 0; tries < 600; tries++)
            {
                int count = Jugs(level);
                var caps = new int[count];
                bool distinct = true;

                for (int i = 0; i < count && distinct; i++)
                {
                    // Level one draws capacities from 2 to 8, the others from 2 to Biggest; Next's
                    // upper bound is exclusive, hence the + 1.
                    caps[i] = random.Next(2, (level <= 1 ? 8 : Biggest) + 1);
                    for (int j = 0; j < i; j++)
                        if (caps[j] == caps[i]) distinct = false;
                }
                // Two equal jugs are thrown away and the try is spent, since the inner loop stops
                // at the first repeat.
                if (!distinct) continue;
                // Sorting makes the capacities comparable with the previous round's in Same.
                Array.Sort(caps);

                var states = Solve(caps);
                var marked = new List<int>();
                // A way lists the states from all empty onwards, so Count - 1 is the number of
                // pours; targets equal to a capacity, or 0 and 1, are skipped.
                foreach (var item in states)
                    if (item.Value.Count - 1 == depth &&
                        Array.IndexOf(caps, item.Key) < 0 && item.Key > 1)
                        marked.Add(item.Key);
                if (marked.Count == 0) continue;

                // Sorting fixes the order so the same seed picks the same target, whatever order
                // the dictionary enumerates in.
                marked.Sort();
                int target = marked[random.Next(marked.Count)];
                // The same capacities and target as the round before are drawn again, so a child
                // never gets the identical round twice in a row.
                if (before != null && before.Target == target && Same(before.Capacities, caps))
                    continue;

                return Build(caps, target, states[target], level);
            }

            // No round was found in the tries: a fixed one.
            var fallback = new[] { 3, 5 };
            var solutions = Solve(fallback);
            // The fixed round ignores the depth rule: with jugs 3 and 5, a goal of 4 is used from
            // depth 6 on, else 2.
            int goal = depth >= 6 ? 4 : 2;
            return Build(fallback, goal, solutions[goal], level);
        }

        static bool Same(int[] a, int[] b)
        {
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }

        static JugPuzzle Build(int[] caps, int target, List<int[]> way, int level)
        {
            // The way includes the all-empty start, so 7 states mean 6 pours.
            int shortest = way.Count - 1;
            var puzzle = new JugPuzzle
            {
                Capacities = caps,
                Target = target,
                Shortest = shortest,
                Moves = shortest + Spare[level - 1]
            };
            puzzle.Way.AddRange(way);
            return puzzle;
        }

        /// <summary>
        /// What pouring <paramref name="from"/> into <paramref name="to"/> leaves.
        /// -1 is the tap or the sink; null is a pour that changes nothing. Never overflows, never
        /// back into the same place.
        /// </summary>
        public static int[] Move(int[] caps, int[] amounts, int from, int to)
        {
            if (from == to) return null;

            // The amounts passed in are left unchanged; the result is a copy.
            int[] next = (int[])amounts.Clone();
            if (from < 0)
            {
                // Filling from the tap changes nothing in a jug that is already full.
                if (to < 0 || amounts[to] == caps[to]) return null;
                next[to] = caps[to];
            }
            else if (to < 0)
            {
                if (amounts[from] == 0) return null;
                next[from] = 0;
            }
            else
            {
                // Pours only as much as fits: 5 into a 3-jug holding 1 moves 2 and leaves 3.
                int poured = Math.Min(amounts[from], caps[to] - amounts[to]);
                if (poured <= 0) return null;
                next[from] -= poured;
                next[to] += poured;
            }
            return next;
        }

        /// <summary>Every reachable amount, with how to get to it in the fewest pours.</summary>
        /// <remarks>
        /// Shortest ways first, by a first-in first-out queue, so the path written down
        /// is one of the fastest. -1 stands for the tap or the sink.
        /// </remarks>
        public static Dictionary<int, List<int[]>> Solve(int[] caps)
        {
            var ways = new Dictionary<int, List<int[]>>();
            var start = new int[caps.Length];
            // Maps each state to the one it was reached from; the start maps to null, which ends
            // the walk back in the path.
            var from = new Dictionary<string, int[]> { [Key(start)] = null };
            var queue = new Queue<int[]>();
            queue.Enqueue(start);

            while (queue.Count > 0)
            {
                var state = queue.Dequeue();
                // An amount is written down the first time any jug holds it, which by
                // breadth-first order is in the fewest pours.
                foreach (int v in state)
                    if (!ways.ContainsKey(v))
                    {
                        var way = new List<int[]>();
                        // Walks back through the parents and inserts at the front, so the way
                        // reads from all empty to this state.
                        for (var at = state; at != null; at = from[Key(at)]) way.Insert(0, at);
                        ways[v] = way;
                    }

                for (int source = -1; source < caps.Length; source++)
                    for (int to = -1; to < caps.Length; to++)
                    {
                        var next = Move(caps, state, source, to);
                        if (next == null) continue;
                        string key = Key(next);
                        // A state already seen was reached in as few pours or fewer, so it is not
                        // queued again.
                        if (from.ContainsKey(key)) continue;
                        from[key] = state;
                        queue.Enqueue(next);
                    }
            }
            return ways;
        }

        /// <summary>
        /// Arrays compare by reference, so states are keyed by their joined amounts, e.g. "2,5".
        /// </summary>
        static string Key(int[] state) => string.Join(",", state);

        static readonly int[] Spare = { 4, 3, 4, 2, 4, 4, 3, 3 };
    }
}
