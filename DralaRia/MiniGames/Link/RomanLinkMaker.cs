using System;
using System.Collections.Generic;
using System.Globalization;
using DralaRia.MiniGames.Questions.Makers;

namespace DralaRia.MiniGames.Link
{
    /// <summary>
    /// Roman numerals joined to their numbers - up to ten first, then twenty, fifty and a hundred, years,
    /// any number to 3999, then numbers close to one another; the top level adds two numbers with no
    /// numeral.
    /// </summary>
    public sealed class RomanLinkMaker : LinkMaker
    {
        private static readonly int[] Pairs = { 3, 4, 4, 5, 5, 5, 6, 6 };
        private static readonly int[] Ceiling = { 10, 20, 50, 100, 2030, 3999, 3999, 3999 };

        public override int Levels => Pairs.Length;

        public override LinkRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            var numbers = new List<int>();
            for (int guard = 0; guard < 600 && numbers.Count < Pairs[level - 1]; guard++)
            {
                // Level five is years; from level seven every other number is one or ten away from
                // a number dealt already, so the numerals look alike.
                int n = level == 5 ? random.Next(1000, Ceiling[4] + 1)
                      : level >= 7 && numbers.Count % 2 == 1 ? Near(numbers[numbers.Count - 1], random)
                      : random.Next(1, Ceiling[level - 1] + 1);
                if (n < 1 || n > RomanNumeralsMaker.Biggest || numbers.Contains(n)) continue;
                numbers.Add(n);
            }

            var pairs = new List<(string, string)>();
            var why = new List<(string, string[])>();
            foreach (int n in numbers)
            {
                pairs.Add((RomanNumeralsMaker.Roman(n), n.ToString(CultureInfo.InvariantCulture)));
                why.Add(RomanNumeralsMaker.WhyOf(n));
            }

            var unused = new List<string>();
            // The top level adds two numbers with no numeral, each close to a dealt one.
            if (level == 8)
                for (int guard = 0; guard < 200 && unused.Count < 2; guard++)
                {
                    int near = Near(numbers[random.Next(numbers.Count)], random);
                    string text = near.ToString(CultureInfo.InvariantCulture);
                    if (near >= 1 && near <= RomanNumeralsMaker.Biggest && !numbers.Contains(near) && !unused.Contains(text))
                        unused.Add(text);
                }
            return LinkRound.Of("link.roman.ask", pairs, unused, random, why);
        }

        /// <summary>A number one or ten up or down.</summary>
        private static int Near(int number, Random random) =>
            number + (random.Next(2) == 0 ? 1 : 10) * (random.Next(2) == 0 ? 1 : -1);
    }
}
