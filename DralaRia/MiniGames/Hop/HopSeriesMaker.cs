using System;
using System.Collections.Generic;
using System.Globalization;

namespace DralaRia.MiniGames.Hop
{
    /// <summary>A number pattern where a single rule explains every term, and the kid hops to the
    /// rule's next number.</summary>
    public static class HopSeriesMaker
    {
        /// <summary>How many levels there are.</summary>
        public const int Levels = 10;

        /// <summary>How many hops a level asks for after the shown terms.</summary>
        public static int Hops(int level)
        {
            // Levels 5 and up ask four hops instead of three, matching the four platforms a row
            // gets from level 5.
            if (level > 4)
                return 4;
            return 3;
        }

        public static HopSeries Make(int level, Random random)
        {
            // Out-of-range levels are clamped into 1..Levels, so level 0 plays as 1 and level 12
            // plays as 10.
            level = Math.Max(1, Math.Min(Levels, level));
            int hops = Hops(level);
            switch (level)
            {
                // a small start, +1 or +2
                case 1: return Steps(random.Next(1, 6), new[] { random.Next(1, 3) }, 3, hops);
                // a step of 3, 5 or 10 from one of its multiples (off by up to 2 for the 3s)
                case 2:
                {
                    // A 3 start may be a multiple plus 0..2, giving for example 0..11. A 5 or 10
                    // start is always an exact multiple.
                    int button = new[] { 3, 5, 10 }[random.Next(3)];
                    return Steps(button * random.Next(0, 4) + (button == 3 ? random.Next(0, 3) : 0),
                        new[] { button }, 3, hops);
                }
                // counting down by 1..3, starting high enough to stay above zero
                case 3:
                {
                    int step = random.Next(1, 4);
                    // The start is the step times the number of steps taken (shown 3 plus hops,
                    // less one), plus 1..6. The last term therefore lands on 1..6. For example,
                    // step 2 with 3 hops starts at 11..16 and ends at 1..6.
                    return Steps(step * (3 + hops - 1) + random.Next(1, 7), new[] { -step }, 3, hops);
                }
                // a step of 4..9 from 1..20
                case 4: return Steps(random.Next(1, 21), new[] { random.Next(4, 10) }, 3, hops);
                // Doubling from 1..4, with four terms shown.
                case 5: return Times(random.Next(1, 5), 2, 4, hops);
                // counting down by 4..9, starting high enough to stay above zero
                case 6:
                {
                    int step = random.Next(4, 10);
                    // The same rule as level 3, but with 4 hops and six steps. For example, step 7
                    // starts at 43..51 and ends at 1..9.
                    return Steps(step * (3 + hops - 1) + random.Next(1, 10), new[] { -step }, 3, hops);
                }
                // first step +1..3, growing by 1..2 each hop
                case 7: return Growing(random.Next(1, 7), random.Next(1, 4), random.Next(1, 3), 4, hops);
                // two different steps taking turns
                case 8:
                {
                    int a = random.Next(2, 7);
                    int b = random.Next(1, 6);
                    // Equal steps would make a plain +a row, so b is bumped. Because a can be 6, b
                    // may reach 7.
                    if (b == a)
                        b = a + 1;
                    // Five terms are shown so both steps appear at least twice before the first
                    // hop.
                    return Steps(random.Next(1, 10), new[] { a, b }, 5, hops);
                }
                // the squares or ×3
                case 9:
                    if (random.Next(2) != 0)
                        return Squares(4, hops);
                    return Times(random.Next(1, 4), 3, 4, hops);
                // each term the sum of the two before
                default:
                {
                    int a = random.Next(1, 5);
                    // When a is 1, b is forced to at least 2, so the row never opens 1, 1.
                    return SumOfTwo(a, a + random.Next(0, 3) + (a == 1 ? 1 : 0), 5, hops);
                }
            }
        }

        private static string Text(long n) { return n.ToString(CultureInfo.InvariantCulture); }

        /// <summary>
        /// Steps are used in turn: term i adds steps[(i - 1) % steps.Length]. Explanations are kept
        /// only for the hopped terms, indexed from 0 at the first hop.
        /// </summary>
        private static HopSeries Steps(long start, int[] steps, int shown, int hops)
        {
            int n = shown + hops;
            var t = new long[n];
            var why = new string[hops];
            var args = new string[hops][];
            t[0] = start;
            for (int i = 1; i < n; i++)
            {
                int step = steps[(i - 1) % steps.Length];
                t[i] = t[i - 1] + step;
                if (i >= shown)
                {
                    if (steps.Length == 2)
                    {
                        why[i - shown] = "q.why.what_next.turns";
                        // For the turns rule, the step just taken is passed first and steps[i %
                        // 2], the other step, second.
                        args[i - shown] = new[] { Text(step), Text(steps[i % 2]), Text(t[i - 1]), Text(t[i]) };
                    }
                    else
                    {
                        why[i - shown] = step > 0 ? "q.why.what_next.add" : "q.why.what_next.sub";
                        args[i - shown] = new[] { Text(Math.Abs(step)), Text(t[i - 1]), Text(t[i]) };
                    }
                }
            }
            return new HopSeries { Terms = t, Shown = shown, WhyKeys = why, WhyArgs = args };
        }

        private static HopSeries Times(long start, int by, int shown, int hops)
        {
            int n = shown + hops;
            var t = new long[n];
            var why = new string[hops];
            var args = new string[hops][];
            t[0] = start;
            for (int i = 1; i < n; i++)
            {
                t[i] = t[i - 1] * by;
                if (i >= shown)
                {
                    // ×2 has a word for what it asks (doubling), so only other factors are passed along
                    why[i - shown] = by == 2 ? "q.why.what_next.double" : "q.why.what_next.mul";
                    args[i - shown] = by == 2
                        ? new[] { Text(t[i - 1]), Text(t[i]) }
                        : new[] { Text(by), Text(t[i - 1]), Text(t[i]) };
                }
            }
            return new HopSeries { Terms = t, Shown = shown, WhyKeys = why, WhyArgs = args };
        }

        private static HopSeries Growing(long start, int first, int grow, int shown, int hops)
        {
            int n = shown + hops;
            var t = new long[n];
            var why = new string[hops];
            var args = new string[hops][];
            t[0] = start;
            for (int i = 1; i < n; i++)
            {
                // The step grows linearly. For example, start 3, first 2, grow 1 gives steps 2, 3,
                // 4 and terms 3, 5, 8, 12.
                int step = first + grow * (i - 1);
                t[i] = t[i - 1] + step;
                // every step grows by the same amount
                if (i >= shown)
                {
                    why[i - shown] = "q.why.what_next.grow";
                    // The first three steps are spelled out so the explanation can show the growth
                    // before the step in question.
                    args[i - shown] = new[] { Text(grow), Text(first), Text(first + grow), Text(first + 2 * grow), Text(step), Text(t[i - 1]), Text(t[i]) };
                }
            }
            return new HopSeries { Terms = t, Shown = shown, WhyKeys = why, WhyArgs = args };
        }

        private static HopSeries Squares(int shown, int hops)
        {
            int n = shown + hops;
            var t = new long[n];
            var why = new string[hops];
            var args = new string[hops][];
            for (int i = 0; i < n; i++)
            {
                long k = i + 1;
                // Term i is (i + 1) squared, so the row always starts 1, 4, 9, 16.
                t[i] = k * k;
                if (i >= shown)
                {
                    why[i - shown] = "q.why.what_next.squares";
                    args[i - shown] = new[] { Text(k), Text(k * k) };
                }
            }
            return new HopSeries { Terms = t, Shown = shown, WhyKeys = why, WhyArgs = args };
        }

        private static HopSeries SumOfTwo(long a, long b, int shown, int hops)
        {
            int n = shown + hops;
            var t = new long[n];
            var why = new string[hops];
            var args = new string[hops][];
            t[0] = a;
            t[1] = b;
            // The first two terms are seeded, so the sum rule starts at index 2.
            for (int i = 2; i < n; i++)
            {
                t[i] = t[i - 1] + t[i - 2];
                if (i >= shown)
                {
                    why[i - shown] = "q.why.what_next.two";
                    args[i - shown] = new[] { Text(t[i - 2]), Text(t[i - 1]), Text(t[i]) };
                }
            }
            return new HopSeries { Terms = t, Shown = shown, WhyKeys = why, WhyArgs = args };
        }

        /// <summary>The next terms other simple rules would put at a point, read from the terms before
        /// it — a row can often be read more than one way, so these are never offered as wrong answers.</summary>
        public static HashSet<long> OtherRules(long[] terms, int index)
        {
            var rules = new HashSet<long>();
            if (index >= 1)
                rules.Add(terms[index - 1]); // same as before
            if (index >= 2)
            {
                long a = terms[index - 2], b = terms[index - 1];
                rules.Add(a + b);
                rules.Add(b + (b - a)); // arithmetic
                // A constant ratio is only added when b² divides evenly by a, so a fractional next
                // term is never added.
                if (a != 0 && b * b % a == 0)
                    rules.Add(b * b / a);
                // rules that need three terms before
                if (index >= 3)
                {
                    long c0 = terms[index - 3];
                    // A constant second difference: the next step grows by as much as the last one
                    // did. For example, 1, 2, 4 gives 7.
                    rules.Add(b + 2 * (b - a) - (a - c0));
                    // The sum of three terms, then the step from two places back repeated, which
                    // covers steps that take turns.
                    rules.Add(a + b + c0);
                    rules.Add(b + (a - c0));
                }
            }
            return rules;
        }

        public static List<long> Wrongs(long[] terms, int index, int count, Random random)
        {
            // Candidates are the right term plus offsets, dropped if not positive, if equal to
            // another rule's answer, or if already taken.
            long good = terms[index];
            var others = OtherRules(terms, index);
            // nearest first, so the wrong answers sit close to the right one
            var diffs = new long[] { 1, -1, 2, -2, 3, -3, 10, -10, 4, -4, 5, -5, 6, 7, 8, 9, 11, 12 };
            var result = new List<long>();
            foreach (long d in diffs)
            {
                long candidate = good + d;
                if (candidate <= 0 || candidate == good || others.Contains(candidate) || result.Contains(candidate))
                    continue;
                result.Add(candidate);
            }

            // the nearest six are shuffled among themselves, so which ones are handed out can't be
            // ranked by size
            var near = result.GetRange(0, Math.Min(6, result.Count));
            for (int i = near.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                long t = near[i]; near[i] = near[j]; near[j] = t;
            }
            // Fewer than count come back when too few candidates survive the filters.
            return near.GetRange(0, Math.Min(count, near.Count));
        }
    }
}
