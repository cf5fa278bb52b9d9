using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DralaRia.MiniGames.Questions.Makers;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Link
{
    /// <summary>
    /// Complementary colours - each colour joined to the one opposite it on the colour wheel. The primaries
    /// and their opposites first, then the colours between them, then all of them together.
    /// </summary>
    public sealed class ComplementaryLinkMaker : LinkMaker
    {
        public override int Levels => 5;

        // Opposite pairs. The third number is the family: 1 for a primary and its opposite, 3 for the colours
        // between.
        private static readonly (int Color, int Opposite, int Family)[] Wheel =
        {
            (0xE53935, 0x43A047, 1), (0x1E63D6, 0xFB8C00, 1), (0xFDD835, 0x8E24AA, 1),
            (0xFFB300, 0x5E35B1, 3), (0xF4511E, 0x00897B, 3), (0xC2185B, 0xC0CA33, 3)
        };

        /// <summary>A colour written as "#E53935".</summary>
        public static string Hex(int color) => "#" + color.ToString("X6", CultureInfo.InvariantCulture);

        public override LinkRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            // Levels one and two use the primaries' family, level three the between family, and
            // four and five all six pairs.
            var parts = Wheel.Where(p => level <= 2 ? p.Family == 1 : level == 3 ? p.Family == 3 : true)
                             .ToList();
            LinkRound.Mix(parts, random);
            // How many pairs the round deals.
            int take = level == 1 ? 2 : level <= 3 ? 3 : level == 4 ? 4 : 6;
            var pairs = new List<(string, string)>();
            var why = new List<(string, string[])>();
            foreach (var (x, y, family) in parts.Take(take))
            {
                // The side each colour sits on is random, so the why below is worded from the left
                // colour.
                bool flip = random.Next(2) == 0;
                int left = flip ? y : x, right = flip ? x : y;
                pairs.Add((Hex(left), Hex(right)));
                if (family == 1)
                {
                    // The pair, then the two primaries that are not in it.
                    int primary = Paint.Primary(left) ? left : right;
                    // These three values must stay equal to the primaries in Wheel, or the filter
                    // would leave three colours.
                    int[] other = new[] { 0xE53935, 0xFDD835, 0x1E63D6 }.Where(c => c != primary).ToArray();
                    why.Add((Paint.Primary(left) ? "q.why.complementary.primary" : "q.why.complementary.secondary",
                             new[] { Paint.Name(left), Paint.Name(right), Paint.Name(other[0]), Paint.Name(other[1]) }));
                }
                else
                {
                    // The colours between: just the pair.
                    why.Add(("q.why.complementary.between", new[] { Paint.Name(left), Paint.Name(right) }));
                }
            }
            return LinkRound.Of("link.complementary.ask", pairs, null, random, why);
        }
    }
}
