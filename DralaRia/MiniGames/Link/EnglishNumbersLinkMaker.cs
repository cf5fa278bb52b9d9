using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Link
{
    /// <summary>Numbers from one to nine thousand nine hundred and ninety-nine named in English
    ///          ("four hundred and sixty-four"), each joined to its figures. Small numbers first, then teens
    ///          and their tens, digits turned round, hundreds, then thousands.</summary>
    public sealed class EnglishNumbersLinkMaker : LinkMaker
    {
        /// <summary>Pairs per round, by level. The top level also deals two figures with no partner.</summary>
        private static readonly int[] Pairs = { 3, 4, 4, 5, 5, 5, 6, 6 };

        private static readonly string[] Ones =
        {
            "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine",
            "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen",
            "eighteen", "nineteen"
        };
        private static readonly string[] Tens =
            { "", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };

        public override int Levels => Pairs.Length;

        /// <summary>The English words for a number.</summary>
        public static string Words(int number)
        {
            // The range matches the tables: Ones covers the thousands digit 1 to 9, so 10000 and
            // up has no word to start with.
            if (number < 0 || number > 9999) throw new ArgumentOutOfRangeException(nameof(number));
            if (number < 20) return Ones[number];
            // 45 gives "forty-five"; a round ten such as 40 gives plain "forty" with no hyphen.
            if (number < 100) return Tens[number / 10] + (number % 10 == 0 ? string.Empty : "-" + Ones[number % 10]);
            if (number < 1000) return Ones[number / 100] + " hundred"
                + (number % 100 == 0 ? string.Empty : " and " + Words(number % 100));
            int rest = number % 1000;
            // A rest under a hundred takes "and" (1005 is "one thousand and five"); a larger rest
            // brings its own "and" (1464 is "one thousand four hundred and sixty-four").
            return Ones[number / 1000] + " thousand" + (rest == 0 ? string.Empty
                : rest < 100 ? " and " + Words(rest) : " " + Words(rest));
        }

        public override LinkRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            // Only level eight deals two extra figures, which end up with no partner.
            int want = Pairs[level - 1] + (level == 8 ? 2 : 0);
            var figures = new List<int>();
            // The guard bounds the draws, so a round can come out short when too many draws repeat
            // or fall outside the level's range.
            for (int guard = 0; guard < 600 && figures.Count < want; guard++)
            {
                int n;
                switch (level)
                {
                    case 1: n = random.Next(1, 11); break;
                    case 2: n = random.Next(1, 13); break;
                    case 3: n = random.Next(11, 21); break;
                    case 4:
                    {
                        // A teen, then its ten - fourteen and forty, the usual slip.
                        int last = figures.Count > 0 ? figures[^1] : 0;
                        // On odd counts the previous figure is a teen, so (last - 10) * 10 is its
                        // ten: 14 gives 40. The ten is dealt only once.
                        n = figures.Count % 2 == 1 && last < 20 && !figures.Contains((last - 10) * 10)
                            ? (last - 10) * 10 : 10 + random.Next(3, 10);
                        break;
                    }
                    case 5:
                    {
                        // The same two digits the other way round - 24 and 42, the usual slip.
                        int last = figures.Count > 0 ? figures[^1] : 0;
                        // 24 turns to 42; a figure ending in zero turns below 21 and is drawn
                        // fresh instead.
                        int turned = (last % 10) * 10 + last / 10;
                        n = figures.Count % 2 == 1 && turned >= 21 && !figures.Contains(turned)
                            ? turned : random.Next(21, 100);
                        break;
                    }
                    case 6:
                        // One digit switched or changed from a number already dealt, or a fresh one.
                        n = figures.Count > 0 && random.Next(2) == 0
                            ? Near(figures[random.Next(figures.Count)], random) : random.Next(100, 1000);
                        break;
                    default:
                        n = figures.Count > 0 && random.Next(2) == 0
                            ? Near(figures[random.Next(figures.Count)], random) : random.Next(1000, 10000);
                        break;
                }
                // These ranges drop draws that fall outside the level. Near can return such
                // values, for example a switch that leads with zero or a three-digit number at
                // level seven.
                int low = level > 2 ? (level == 6 ? 100 : level == 5 ? 21 : level == 4 ? 13 : level == 3 ? 11 : 1000) : 1;
                int high = level == 3 ? 20 : level == 2 ? 12 : level == 1 ? 10
                         : level <= 5 ? 99 : level == 6 ? 999 : 9999;
                if (n < low || n > high || figures.Contains(n)) continue;
                figures.Add(n);
            }
            // Figures past the level's pair count become the unpartnered extras.
            int usable = Math.Min(Pairs[level - 1], figures.Count);
            var pairs = figures.Take(usable).Select(n => (Words(n), n.ToString(CultureInfo.InvariantCulture))).ToList();
            var unused = figures.Skip(usable).Select(n => n.ToString(CultureInfo.InvariantCulture)).ToList();
            return LinkRound.Of("link.en_numbers.ask", pairs, unused, random);
        }

        /// <summary>A number close enough to another to invite a bad join - two digits switched or one changed.</summary>
        private static int Near(int number, Random random)
        {
            var digits = number.ToString(CultureInfo.InvariantCulture).ToCharArray();
            // Drawing the same index twice changes that digit instead of switching it. The leading
            // digit never becomes zero, so the length holds. A switch can still bring a zero to
            // the front, and parsing then gives a shorter number.
            int a = random.Next(digits.Length), b = random.Next(digits.Length);
            if (a != b) (digits[a], digits[b]) = (digits[b], digits[a]);
            else digits[a] = (char)('0' + random.Next(a == 0 ? 1 : 0, 10));
            return int.Parse(new string(digits), CultureInfo.InvariantCulture);
        }
    }
}
