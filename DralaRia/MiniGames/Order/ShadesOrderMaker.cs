using System;
using System.Globalization;
using DralaRia.MiniGames.Questions.Makers;

namespace DralaRia.MiniGames.Order
{
    /// <summary>
    /// Puts a run of shades of one colour in order.
    ///
    /// One colour is fixed for the round, so lightness is all that changes along the strip; a
    /// random colour would make some rounds about telling colours apart rather than reading a
    /// gradient. Lower levels have fewer squares further apart; later ones have more, closer
    /// together.
    /// </summary>
    public sealed class ShadesOrderMaker : OrderMaker
    {
        // Squares in the strip at each level, and the step in lightness between neighbours.
        private static readonly int[] Counts = { 3, 3, 4, 4, 5, 5, 6, 6, 7, 7 };
        /// <summary>
        /// With seven squares at level 10 the shades span 0.95 down to 0.95 - 6 × 0.038 = 0.722.
        /// </summary>
        private static readonly double[] Gaps = { 0.22, 0.17, 0.14, 0.11, 0.09, 0.075, 0.062, 0.052, 0.045, 0.038 };

        // Levels 9 and 10 have a clock each.
        private static readonly double[] Clocks = { 0, 0, 0, 0, 0, 0, 0, 0, 30, 25 };

        /// <summary>
        /// The step in lightness between two neighbouring shades at a level.
        /// </summary>
        public static double GapAt(int level) => Gaps[Math.Max(1, Math.Min(Gaps.Length, level)) - 1];

        public override int Levels => Counts.Length;

        public override OrderPuzzle Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            int count = Counts[level - 1];
            double gap = Gaps[level - 1];

            // Saturation stays high and off pure colour, so every step changes lightness.
            int hue = random.Next(0, 360);
            const double saturation = 0.7;

            // The coin picks both the direction and the prompt that names it, so the two always
            // match.
            bool morning = random.Next(2) == 0;

            var puzzle = new OrderPuzzle
            {
                PromptKey = morning ? "order.shades.light" : "order.shades.dark",
                WhyKey = morning ? "q.why.order.shades.light" : "q.why.order.shades.dark",
                Strip = true,
                TimeLimit = Clocks[level - 1]
            };

            for (int i = 0; i < count; i++)
            {
                // The lightest shade comes first or last, as the prompt asks.
                double lightness = morning ? 0.95 - gap * i : 0.95 - gap * (count - 1 - i);
                puzzle.Items.Add(Swatch(Paint.FromHsv(hue, saturation, lightness)));
            }
            return puzzle;
        }

        // The colour as CSS would write it, # and six hex digits.
        public static string Swatch(int color)
            => "#" + color.ToString("X6", CultureInfo.InvariantCulture);
    }
}
