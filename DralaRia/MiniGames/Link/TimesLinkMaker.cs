using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Link
{
    /// <summary>
    /// Multiplication by joining the fact to its product - the 2s, 5s and 10s first, then wider tables,
    /// the 6s to 9s, one table at a time, the 11s and 12s, and at the top level bigger facts with two
    /// near-miss products left over.
    /// </summary>
    public sealed class TimesLinkMaker : LinkMaker
    {
        private static readonly int[] Pairs = { 3, 4, 4, 5, 5, 5, 6, 6 };
        private static readonly int[][] Tables =
        {
            new[] { 2, 5, 10 },
            new[] { 2, 3, 4, 5, 10 },
            new[] { 3, 4, 6 },
            new[] { 6, 7, 8, 9 },
            new[] { 2, 3, 4, 5, 6, 7, 8, 9 },
            new[] { 6, 7, 8, 9 },
            new[] { 11, 12 },
            new[] { 6, 7, 8, 9, 11, 12 }
        };

        public override int Levels => Pairs.Length;

        public override LinkRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            var table = Tables[level - 1];
            var combos = new List<(int A, int B)>();
            var used = new HashSet<int>();
            // Level six keeps to the one table picked here.
            int one = table[random.Next(table.Length)];
            for (int guard = 0; guard < 600 && combos.Count < Pairs[level - 1]; guard++)
            {
                int a = level == 6 ? one : table[random.Next(table.Length)];
                int b = level == 8 ? random.Next(11, 16)                    // eleven to fifteen
                      : level == 7 ? random.Next(2, 13)
                      : random.Next(level >= 4 ? 2 : 1, 11);
                // Products must differ, or two facts would share one answer. Commuted facts such
                // as 3 × 4 and 4 × 3 are dropped for the same reason.
                if (!used.Add(a * b)) continue;
                combos.Add(random.Next(2) == 0 ? (a, b) : (b, a));
            }

            var pairs = new List<(string, string)>();
            // The reason for each fact, said when it was joined wrongly.
            var why = new List<(string, string[])>();
            foreach (var (a, b) in combos)
            {
                pairs.Add(($"{a} × {b}", (a * b).ToString(CultureInfo.InvariantCulture)));
                var reason = Why.Multiply(new Question(), a, b);
                why.Add((reason.WhyKey, reason.WhyArgs));
            }

            var unused = new List<string>();
            // The top level adds two products with no fact: a dealt product one table step up or down.
            if (level == 8)
                for (int guard = 0; guard < 200 && unused.Count < 2; guard++)
                {
                    var (a, b) = combos[random.Next(combos.Count)];
                    // One table step away: 7 × 12 = 84 gives 72 or 96. Adding it to used keeps it
                    // clear of every dealt product.
                    int near = a * b + (random.Next(2) == 0 ? 1 : -1) * Math.Min(a, b);
                    if (near > 0 && used.Add(near)) unused.Add(near.ToString(CultureInfo.InvariantCulture));
                }
            return LinkRound.Of("link.times.ask", pairs, unused, random, why);
        }
    }
}
