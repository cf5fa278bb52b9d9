using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRia.MiniGames.Order
{
    /// <summary>
    /// Places the parts of a food chain: who eats what, from the smallest to the largest.
    ///
    /// A long chain is cut down to a run of links next to each other, taken from anywhere
    /// along it.
    /// </summary>
    public sealed class FoodChainOrderMaker : OrderMaker
    {
        // Every chain runs the same way, each animal above the one it feeds on. The names are
        // locale keys under order.food.; the last entry of a chain is the top of it.
        public static readonly string[][] Chains =
        {
            new[] { "grass", "grasshopper", "frog", "snake", "eagle" },
            new[] { "phytoplankton", "krill", "penguin", "leopard_seal", "orca" },
            new[] { "leaf", "caterpillar", "sparrow", "hawk" },
            new[] { "grass", "gazelle", "cheetah" },
            new[] { "plankton", "sardine", "tuna", "shark" },
            new[] { "flower", "bee", "bee_eater" },
            new[] { "grass", "rabbit", "lynx" },
            new[] { "acacia", "giraffe", "lion" },
            new[] { "wheat", "mouse", "snake", "eagle" }
        };

        // How many links of the chain are put in order at each level.
        private static readonly int[] Counts = { 3, 3, 4, 4, 5, 5 };

        /// <summary>
        /// The chain last used; -1 at the start lets every chain be picked.
        /// </summary>
        private int _last = -1;

        public override int Levels => Counts.Length;

        public override OrderPuzzle Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            int count = Counts[level - 1];

            var candidates = new List<int>();
            for (int i = 0; i < Chains.Length; i++)
                if (Chains[i].Length >= count && i != _last) candidates.Add(i);

            int which = candidates[random.Next(candidates.Count)];
            _last = which;
            string[] chain = Chains[which];
            // The start is picked so the run of count links fits inside the chain; a chain of
            // exactly count links always starts at 0.
            int start = random.Next(chain.Length - count + 1);

            var puzzle = new OrderPuzzle
            {
                PromptKey = "order.food.ask",
                WhyKey = "q.why.order.food." + count,
                Strip = true,
                TimeLimit = level >= 5 ? 40 - 8 * (level - 5) : 0
            };
            for (int i = 0; i < count; i++) puzzle.Items.Add("order.food." + chain[start + i]);
            puzzle.WhyArgs = puzzle.Items.Select(i => "@" + i).ToArray();
            return puzzle;
        }
    }
}
