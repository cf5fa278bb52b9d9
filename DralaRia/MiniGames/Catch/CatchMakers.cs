/*
 * Builds rounds of a catching game in which a child catches the fish whose labels answer a prompt.
 * Each maker clamps the level to 1..Levels and reads its Counts row to know how many fish the
 * round holds. It then fills a CatchRound with good and wrong fish and shuffles them with
 * Shoal.Mix. Last, it sets the prompt key and args plus a why key whose args include Shoal.List,
 * the good labels in the shuffled order. The sums, recycling and fractions makers throw
 * InvalidOperationException when they cannot fill a round.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DralaRia.MiniGames.Catch
{
    /// <summary>Writing, listing and shuffling shared by the makers.</summary>
    internal static class Shoal
    {
        /// <summary>
        /// Formats with the invariant culture, and writes negatives as a typographic minus sign
        /// before the absolute value: −7 becomes "−" + "7" rather than "-7".
        /// </summary>
        public static string Write(int value)
        {
            return value >= 0
                ? value.ToString(CultureInfo.InvariantCulture)
                : "−" + (-value).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins the good labels with ", " in the fish list's current order, so a call after Mix
        /// shows the order the player sees.
        /// </summary>
        public static string List(CatchRound round)
        {
            return string.Join(", ", round.Fish.FindAll(f => f.Good).ConvertAll(f => f.Label).ToArray());
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: walking down from the last index, each slot swaps with a
        /// random slot at or below it.
        /// </summary>
        public static void MixAny<T>(this List<T> list, Random random)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // Next(i + 1) gives 0..i inclusive, so an item may stay where it is; drawing over
                // the whole list instead would make some orders likelier than others.
                int j = random.Next(i + 1);
                T held = list[i];
                list[i] = list[j];
                list[j] = held;
            }
        }

        /// <summary>
        /// The same in-place swap loop typed for fish, which every maker calls after filling a
        /// round so good fish are not grouped at the front; lists of zero or one item are left as
        /// they are.
        /// </summary>
        public static void Mix(this List<CatchFish> fish, Random random)
        {
            for (int i = fish.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                CatchFish held = fish[i];
                fish[i] = fish[j];
                fish[j] = held;
            }
        }
    }

    /// <summary>Sums that make the asked number; the other fish make a number close by.</summary>
    public sealed class SumsCatchMaker : CatchMaker
    {
        /// <summary>
        /// Fish per round, indexed by level − 1; its twelve entries set Levels.
        /// </summary>
        static readonly int[] Counts = { 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 9, 9 };
        /// <summary>
        /// How many good fish a round must have at each level; the rest of Counts is filled with
        /// wrong sums.
        /// </summary>
        static readonly int[] Goods = { 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 4 };
        /// <summary>
        /// Lowest and Highest bound the asked number, both inclusive; level 1 asks for 4..9 and
        /// level 12 for 30..99.
        /// </summary>
        static readonly int[] Lowest = { 4, 5, 6, 8, 10, 12, 12, 12, 12, 16, 20, 30 };
        static readonly int[] Highest = { 9, 10, 15, 20, 24, 30, 40, 48, 60, 72, 90, 99 };

        public override int Levels => Counts.Length;

        /// <summary>
        /// Tries up to 200 targets. For each, it gathers distinct good sums for the target, then
        /// distinct wrong sums for numbers 1 to 3 away, and keeps the first school that reaches
        /// both counts.
        /// </summary>
        public override CatchRound Make(int level, Random random)
        {
            // Clamps the level, so 0 plays as 1 and 15 as 12.
            level = Math.Max(1, Math.Min(Levels, level));

            for (int attempt = 0; attempt < 200; attempt++)
            {
                int target = random.Next(Lowest[level - 1], Highest[level - 1] + 1);
                var round = new CatchRound { PromptKey = "catch.math.ask", PromptArgs = new[] { Shoal.Write(target) }, WhyKey = "q.why.catch.math" };
                // Ordinal text set shared by good and wrong fish, so no label appears twice in a
                // round.
                HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
                int oddNeeded = Goods[level - 1];

                // Stops once oddNeeded good fish exist, which caps the good count at oddNeeded;
                // Sum returns null when its drawn kind cannot fit, for example × for a prime
                // target.
                for (int tries = 0; tries < 80 && round.Fish.Count < oddNeeded; tries++)
                {
                    string sum = Sum(target, level, random);
                    if (sum != null && seen.Add(sum)) round.Fish.Add(new CatchFish { Label = sum, Good = true });
                }
                for (int tries = 0; tries < 200 && round.Fish.Count < Counts[level - 1]; tries++)
                {
                    // off is one of −3..−1 or 1..3 and never 0, so a wrong sum never equals the
                    // target.
                    int off = random.Next(1, 4) * (random.Next(2) == 0 ? 1 : -1);
                    // Flips a step that would fall below 2; with target 4 and off −3 the sum would
                    // be for 1, so it is made for 7.
                    if (target + off < 2) off = -off;
                    string sum = Sum(target + off, level, random);
                    if (sum != null && seen.Add(sum)) round.Fish.Add(new CatchFish { Label = sum, Good = false });
                }

                // Both counts are checked because either filling loop can run out of tries; a
                // short school falls through to a new target.
                if (round.Fish.Count >= Counts[level - 1])
                {
                    int odd = round.Fish.FindAll(f => f.Good).Count;
                    if (odd >= oddNeeded)
                    {
                        Shoal.Mix(round.Fish, random);
                        round.WhyArgs = new[] { Shoal.Write(target), Shoal.List(round) };
                        return round;
                    }
                }
            }
            // Reached only after all 200 targets failed to give a full school.
            throw new InvalidOperationException("No school of sums at level " + level);
        }

        /// <summary>One sum for the value, drawn from the level's kind.</summary>
        static string Sum(int value, int level, Random random)
        {
            // horizon counts the kinds a level may draw: levels 1–2 use only +, 3–4 add −, 5–8 add
            // ×, 9–10 add ÷, and 11–12 add the two mixed forms.
            int horizon = level <= 2 ? 1 : level <= 4 ? 2 : level <= 8 ? 3 : level <= 10 ? 4 : 5;
            int kind = random.Next(horizon);
            switch (kind)
            {
                case 0:
                    if (value < 2) return null;
                    // part runs 1..value−1, so both addends are at least 1; value 7 with part 3
                    // gives "3 + 4".
                    int part = random.Next(1, value); return part + " + " + (value - part);
                case 1:
                    // The subtracted number is 1..9 up to level 4 and 1..29 later; value 10 with
                    // taken 6 gives "16 − 6".
                    int taken = random.Next(1, level <= 4 ? 10 : 30);
                    return (value + taken) + " − " + taken;
                case 2:
                    var divisors = new List<int>();
                    // Keeps only times-table factors, where both factor and quotient lie in 2..12;
                    // for 24 these are 2, 3, 4, 6, 8 and 12.
                    for (int d = 2; d <= 12; d++) if (value % d == 0 && value / d >= 2 && value / d <= 12) divisors.Add(d);
                    if (divisors.Count == 0) return null;
                    int factor = divisors[random.Next(divisors.Count)];
                    return factor + " × " + (value / factor);
                case 3:
                    int divisor = random.Next(2, 10);
                    // Keeps the dividend at or below 144; value 20 with divisor 8 would need 160,
                    // so null comes back.
                    return value * divisor <= 144 ? (value * divisor) + " ÷ " + divisor : null;
                default:
                    // The default kind picks one of two three-term forms at random.
                    if (random.Next(2) == 0)
                    {
                        int p = random.Next(2, 10), q = random.Next(2, 10);
                        int r = value - p * q;
                        // r must be at least 1; value 30 with p 4 and q 6 gives "4 × 6 + 6", while
                        // value 10 with 4 × 6 gives null.
                        return r >= 1 ? p + " × " + q + " + " + r : null;
                    }
                    // first runs 1..value+b−1, so the middle addend is at least 1; value 10, b 5
                    // and first 8 give "8 + 7 − 5".
                    int b = random.Next(2, 20), first = random.Next(1, value + b);
                    return first + " + " + (value + b - first) + " − " + b;
            }
        }
    }

    /// <summary>Numbers more or less than the asked one make the good fish.</summary>
    public sealed class CompareCatchMaker : CatchMaker
    {
        /// <summary>
        /// Fish per round by level; Low and High bound the asked number, and Spread is the largest
        /// distance a fish lies from it.
        /// </summary>
        static readonly int[] Counts = { 5, 5, 6, 6, 7, 7, 8, 8, 9, 9 };
        /// <summary>
        /// From level 8 the range spans zero, so negative numbers, written with the minus sign,
        /// come into play.
        /// </summary>
        static readonly int[] Low = { 3, 10, 20, 30, 100, 200, 1000, -15, -80, -900 };
        static readonly int[] High = { 17, 40, 80, 90, 900, 950, 9000, 15, 80, 900 };
        static readonly int[] Spread = { 6, 9, 12, 9, 40, 25, 60, 9, 15, 30 };

        public override int Levels => Counts.Length;

        public override CatchRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            int wanted = Counts[level - 1];
            int baseValue = random.Next(Low[level - 1], High[level - 1] + 1);
            // Level 1 always asks for more; later levels pick more or less at random.
            bool higher = level == 1 || random.Next(2) == 0;
            int spread = Spread[level - 1];
            // Good count is 2..min(4, wanted−2), leaving at least two wrong fish; with wanted 5 it
            // is 2 or 3.
            int odd = random.Next(2, Math.Min(4, wanted - 2) + 1);

            var round = new CatchRound
            {
                PromptKey = higher ? "catch.more.ask" : "catch.less.ask",
                PromptArgs = new[] { Shoal.Write(baseValue) },
                WhyKey = higher ? "q.why.catch.more" : "q.why.catch.less"
            };
            HashSet<int> used = new HashSet<int> { baseValue };

            // The first odd fish added are good and the rest wrong; draws that fail either check
            // below are simply repeated.
            while (round.Fish.Count < wanted)
            {
                var good = round.Fish.Count < odd;
                // Good fish lie on the asked side and wrong ones on the other; with base 12,
                // spread 6 and "more", good fish fall in 13..18 and wrong ones in 6..11.
                int candidate = good == higher ? baseValue + random.Next(1, spread + 1) : baseValue - random.Next(1, spread + 1);
                // Below level 8 negative candidates are drawn again.
                if (level < 8 && candidate < 0) continue;
                // used starts with the base and rejects any number already in the round.
                if (!used.Add(candidate)) continue;
                round.Fish.Add(new CatchFish { Label = Shoal.Write(candidate), Good = good });
            }
            Shoal.Mix(round.Fish, random);
            round.WhyArgs = new[] { Shoal.Write(baseValue), Shoal.List(round) };
            return round;
        }
    }

    /// <summary>A kind of number makes the good fish: even, odd, multiples, primes or squares.</summary>
    public sealed class KindsCatchMaker : CatchMaker
    {
        /// <summary>
        /// Fish per round by level; its ten entries set Levels.
        /// </summary>
        static readonly int[] Counts = { 5, 5, 6, 6, 7, 7, 8, 8, 9, 9 };

        public override int Levels => Counts.Length;

        /// <summary>
        /// Trial division up to the square root; values below 2 are not prime, and 9 fails at d =
        /// 3.
        /// </summary>
        public static bool IsPrime(int n)
        {
            if (n < 2) return false;
            for (int d = 2; d * d <= n; d++) if (n % d == 0) return false;
            return true;
        }

        /// <summary>
        /// Rounds the floating root and checks it by integer squaring, so 49 passes with root 7;
        /// the n &gt;= 1 test makes zero and negatives false whatever root holds.
        /// </summary>
        public static bool IsSquare(int n)
        {
            int root = (int)Math.Round(Math.Sqrt(n));
            return n >= 1 && root * root == n;
        }

        /// <summary>
        /// Chooses a kind of number and a range by level and splits the range into fitting and
        /// non-fitting numbers. It takes 2–4 fitting ones as good fish, then fills the rest with
        /// near misses first and other non-fitting numbers after.
        /// </summary>
        public override CatchRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            int wanted = Counts[level - 1];

            // keyArgs stays empty except for multiples, where it carries the divisor.
            string key; string why; Func<int, bool> fits; string[] keyArgs = Array.Empty<string>();
            int low = 1, high;
            // Level 1 asks for evens and 2 for odds up to 20, and level 3 asks for either over
            // 11..99. Levels 4–6 ask for multiples in 1..by×10, 7 for primes to 30, and 8 for
            // squares to 100 or primes 20..60. Level 9 asks for multiples in by×8..by×20, and 10
            // for squares to 144 or primes 40..100.
            switch (level)
            {
                case 1: key = "catch.even.ask"; why = "q.why.catch.even"; fits = n => n % 2 == 0; high = 20; break;
                case 2: key = "catch.odd.ask"; why = "q.why.catch.odd"; fits = n => n % 2 != 0; high = 20; break;
                case 3:
                    if (random.Next(2) == 0) { key = "catch.even.ask"; why = "q.why.catch.even"; fits = n => n % 2 == 0; }
                    else { key = "catch.odd.ask"; why = "q.why.catch.odd"; fits = n => n % 2 != 0; }
                    low = 11; high = 99; break;
                case 4:
                {
                    // With high at by×10, the range 1..high always holds exactly ten multiples.
                    int by = random.Next(0, 2) == 0 ? 5 : 10;
                    var m = Multiples(by);
                    key = m.key; why = m.why; fits = m.fits; keyArgs = m.keyArgs; high = by * 10;
                    break;
                }
                case 5:
                {
                    int by = random.Next(0, 2) == 0 ? 3 : 4;
                    var m = Multiples(by);
                    key = m.key; why = m.why; fits = m.fits; keyArgs = m.keyArgs; high = by * 10;
                    break;
                }
                case 6:
                {
                    int by = random.Next(6, 10);
                    var m = Multiples(by);
                    key = m.key; why = m.why; fits = m.fits; keyArgs = m.keyArgs; high = by * 10;
                    break;
                }
                case 7:
                    key = "catch.prime.ask"; why = "q.why.catch.prime"; fits = IsPrime; low = 2; high = 30; break;
                case 8:
                    if (random.Next(2) == 0) { key = "catch.square.ask"; why = "q.why.catch.square"; fits = IsSquare; high = 100; }
                    else { key = "catch.prime.ask"; why = "q.why.catch.prime"; fits = IsPrime; low = 20; high = 60; }
                    break;
                case 9:
                {
                    int by = random.Next(6, 10);
                    var m = Multiples(by);
                    key = m.key; why = m.why; fits = m.fits; keyArgs = m.keyArgs;
                    // With by 7 the range is 56..140, so small, familiar multiples are left out.
                    low = by * 8; high = by * 20;
                    break;
                }
                default:
                    if (random.Next(2) == 0) { key = "catch.square.ask"; why = "q.why.catch.square"; fits = IsSquare; high = 144; }
                    else { key = "catch.prime.ask"; why = "q.why.catch.prime"; fits = IsPrime; low = 40; high = 100; }
                    break;
            }

            var right = new List<int>();
            var wrong = new List<int>();
            // Each number in the range lands in exactly one of the two lists.
            for (int n = low; n <= high; n++) (fits(n) ? right : wrong).Add(n);
            // Good count is 2..min(4, wanted−2), lowered if the range holds fewer fitting numbers.
            int rightCount = Math.Min(right.Count, random.Next(2, Math.Min(4, wanted - 2) + 1));

            var round = new CatchRound { PromptKey = key, PromptArgs = keyArgs, WhyKey = why };
            foreach (int n in Pick(right, rightCount, random)) round.Fish.Add(new CatchFish { Label = Shoal.Write(n), Good = true });

            // Numbers just off a kind reads best as a mistake; the rest fill the school.
            List<int> near = round.Fish
                .SelectMany(f => new[] { int.Parse(f.Label, CultureInfo.InvariantCulture) - 1, int.Parse(f.Label, CultureInfo.InvariantCulture) + 1 })
                .Where(n => n >= low && n <= high && !fits(n))
                .Distinct().ToList();
            // Near misses fill at most half the wrong places, rounded up; with wanted 7 and three
            // good fish that is (4+1)/2 = 2.
            near = Pick(near, Math.Min(near.Count, (wanted - rightCount + 1) / 2), random);
            // Fills the remaining wrong places from non-fitting numbers not already chosen; Pick
            // returns fewer than asked if the pool runs short.
            near.AddRange(Pick(new List<int>(wrong).FindAll(n => !near.Contains(n)), wanted - rightCount - near.Count, random));
            foreach (int n in near) round.Fish.Add(new CatchFish { Label = Shoal.Write(n), Good = false });

            Shoal.Mix(round.Fish, random);
            string shoal = Shoal.List(round);
            // For multiples the divisor leads the why args, before the good list.
            round.WhyArgs = keyArgs.Length > 0 ? new[] { keyArgs[0], shoal } : new[] { shoal };
            return round;
        }

        /// <summary>
        /// The returned test captures by, so each call gives a divisibility check for its own
        /// divisor.
        /// </summary>
        static (string key, string why, Func<int, bool> fits, string[] keyArgs) Multiples(int by)
        {
            return ("catch.multiple.ask", "q.why.catch.multiple", n => n % by == 0, new[] { Shoal.Write(by) });
        }

        /// <summary>
        /// Draws count items at random without replacement from a copy, leaving from unchanged; a
        /// count of zero or less gives an empty list, and one beyond the pool gives all items.
        /// </summary>
        static List<int> Pick(List<int> from, int count, Random random)
        {
            var pool = new List<int>(from);
            var picked = new List<int>();
            while (picked.Count < count && pool.Count > 0)
            {
                int i = random.Next(pool.Count);
                picked.Add(pool[i]);
                pool.RemoveAt(i);
            }
            return picked;
        }
    }

    /// <summary>Rubbish for the asked bin, or at higher levels rubbish that does not belong there.</summary>
    public sealed class RecycleCatchMaker : CatchMaker
    {
        /// <summary>
        /// Bin names offered at levels 1–2 and at level 3; later levels use the full list from the
        /// content definitions.
        /// </summary>
        static readonly string[] Three = { "yellow", "blue", "green" };
        static readonly string[] Five = { "yellow", "blue", "green", "brown", "grey" };
        /// <summary>
        /// Fish per round by level; its eight entries set Levels.
        /// </summary>
        static readonly int[] Counts = { 4, 5, 5, 6, 6, 6, 6, 6 };

        /// <summary>
        /// Content supplying the rubbish items; required, so null throws at construction.
        /// </summary>
        readonly Definitions.SkillGameContent _content;
        public RecycleCatchMaker(Definitions.SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => Counts.Length;

        /// <summary>
        /// True when the item belongs to another bin. For the "clean" bin, pharmacy and grey items
        /// count as neither inside nor outside, so they appear as neither good nor wrong fish.
        /// </summary>
        public static bool Outside(Definitions.RecycleItem item, string bin)
        {
            return item.Bin != bin && !(bin == "clean" && (item.Bin == "pharmacy" || item.Bin == "grey"));
        }

        public override CatchRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            List<Definitions.RecycleItem> pool = _content.RecycleItems;
            int wanted = Counts[level - 1];
            // Level 7 always asks for what does not belong in the bin, and level 8 asks it half
            // the time.
            bool notIt = level == 7 || (level == 8 && random.Next(2) == 0);
            // Highest item Level allowed: 1 at levels 1–2, 2 at levels 3–5 and 3 after.
            int hardest = level <= 2 ? 1 : level <= 5 ? 2 : 3;
            string[] bins = level <= 2 ? Three : level == 3 ? Five : Definitions.SkillGameContent.Bins;

            // Each attempt draws a new bin and rebuilds the lists, and gives up after 200 tries.
            for (int attempt = 0; attempt < 200; attempt++)
            {
                string bin = bins[random.Next(bins.Length)];
                // FindAll yields a new list, so the shuffle never reorders the shared content
                // list.
                List<Definitions.RecycleItem> fits = Mixed(pool.FindAll(i => i.Bin == bin && i.Level <= hardest), random);
                // From level 5, lookalikes are items whose Looks names this bin but that belong
                // elsewhere; their Level is not limited.
                List<Definitions.RecycleItem> looks = level >= 5
                    ? Mixed(pool.FindAll(i => i.Looks == bin && Outside(i, bin)), random)
                    : new List<Definitions.RecycleItem>();
                // Other mistakes must come from one of the bins offered at this level and must not
                // repeat a lookalike.
                List<Definitions.RecycleItem> other = Mixed(pool.FindAll(i => Outside(i, bin) && i.Level <= hardest && Array.IndexOf(bins, i.Bin) >= 0 && !looks.Contains(i)), random);

                // At most two lookalikes lead the mistakes, so they are the first taken when
                // mistakes are cut down below.
                List<Definitions.RecycleItem> mistakes = new List<Definitions.RecycleItem>(looks.GetRange(0, Math.Min(2, looks.Count)));
                mistakes.AddRange(other);

                // Asking what does not belong swaps the roles of the fitting items and the
                // mistakes.
                List<Definitions.RecycleItem> right = notIt ? mistakes : fits;
                List<Definitions.RecycleItem> wrong = notIt ? fits : mistakes;

                // Level 1 takes two good items and later levels take two or three, capped by what
                // is available.
                int rightCount = Math.Min(right.Count, level == 1 ? 2 : random.Next(2, 4));
                // A bin without two good items, or without enough wrong ones, is skipped for
                // another draw.
                if (rightCount < 2 || wrong.Count < wanted - rightCount) continue;

                var round = new CatchRound
                {
                    PromptKey = notIt ? "catch.recycle.not" : "catch.recycle.ask",
                    PromptArgs = new[] { "@q.bin.to." + bin },
                    WhyKey = notIt ? "q.why.catch.recycle.not" : "q.why.catch.recycle",
                    Wide = true
                };
                // Taking from the front of the shuffled lists gives a random choice, except that
                // the lookalikes placed first are kept first.
                foreach (var item in right.GetRange(0, rightCount)) round.Fish.Add(new CatchFish { Label = item.Text, Good = true });
                foreach (var item in wrong.GetRange(0, wanted - rightCount)) round.Fish.Add(new CatchFish { Label = item.Text, Good = false });

                Shoal.Mix(round.Fish, random);
                round.WhyArgs = new[] { "@q.bin.to." + bin, Shoal.List(round) };
                return round;
            }
            throw new InvalidOperationException("No rubbish for the river at level " + level);
        }

        /// <summary>
        /// Shuffles in place and returns the same list so calls can wrap FindAll.
        /// </summary>
        static List<Definitions.RecycleItem> Mixed(List<Definitions.RecycleItem> items, Random random)
        {
            for (int i = items.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                var held = items[i]; items[i] = items[j]; items[j] = held;
            }
            return items;
        }
    }

    /// <summary>Fractions equal to, more or less than the asked one, from the easy to the hard.</summary>
    public sealed class FractionsCatchMaker : CatchMaker
    {
        /// <summary>
        /// Fish per round by level; its ten entries set Levels.
        /// </summary>
        static readonly int[] Counts = { 5, 5, 6, 6, 6, 7, 7, 8, 8, 9 };

        public override int Levels => Counts.Length;

        public static string Write(int top, int bottom)
        {
            return Shoal.Write(top) + "/" + Shoal.Write(bottom);
        }

        /// <summary>
        /// Compares a/b with c/d by cross-multiplying, which assumes positive bottoms; 2/3 against
        /// 3/4 compares 8 with 9 and gives a negative result.
        /// </summary>
        public static int Compare(int a, int b, int c, int d)
        {
            return (a * d).CompareTo(c * b);
        }

        public override CatchRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            int wanted = Counts[level - 1];

            // askedTop is the top and askedBottom the bottom of the asked fraction. A sign of 0 asks
            // for equal, 1 for more and −1 for less.
            int askedTop; int askedBottom; int sign; int horizon;
            // Levels 1–3 ask for equals to simple fractions, 4–5 for more or less than 1/2, and 6
            // for more or less than one whole. Levels 7–8 ask for equals to unsimplified
            // fractions, and 9–10 for more or less than 2/3 or 3/4; horizon is the largest bottom
            // used.
            switch (level)
            {
                case 1: askedTop = 1; askedBottom = 2; sign = 0; horizon = 10; break;
                case 2: askedTop = 1; askedBottom = random.Next(3, 5); sign = 0; horizon = 16; break;
                case 3: var r3 = random.Next(0, 3); askedTop = r3 == 0 ? 2 : r3 == 1 ? 3 : 1; askedBottom = r3 == 0 ? 3 : r3 == 1 ? 4 : 5; sign = 0; horizon = 20; break;
                case 4: askedTop = 1; askedBottom = 2; sign = 1; horizon = 8; break;
                case 5: askedTop = 1; askedBottom = 2; sign = -1; horizon = 10; break;
                case 6: askedTop = 1; askedBottom = 1; sign = random.Next(2) == 0 ? 1 : -1; horizon = 9; break;
                case 7: var r7 = random.Next(0, 4); askedTop = r7 == 0 ? 2 : r7 == 1 ? 4 : r7 == 2 ? 6 : 3; askedBottom = r7 == 0 ? 4 : r7 == 1 ? 6 : r7 == 2 ? 8 : 9; sign = 0; horizon = 24; break;
                case 8: var r8 = random.Next(0, 5); askedTop = r8 == 0 ? 6 : r8 == 1 ? 8 : r8 == 2 ? 9 : r8 == 3 ? 4 : 10; askedBottom = r8 == 0 ? 9 : r8 == 1 ? 12 : r8 == 2 ? 12 : r8 == 3 ? 10 : 15; sign = 0; horizon = 30; break;
                case 9: askedTop = 2; askedBottom = 3; sign = random.Next(2) == 0 ? 1 : -1; horizon = 12; break;
                default: askedTop = 3; askedBottom = 4; sign = random.Next(2) == 0 ? 1 : -1; horizon = 16; break;
            }

            // Level 6 asks about 1/1, which is shown as plain "1".
            string fraction = askedBottom == 1 ? Shoal.Write(askedTop) : Write(askedTop, askedBottom);

            var right = new List<string>();
            var wrong = new List<string>();
            // Lists every fraction with bottom 2..horizon and top from 1 to the bottom, or to
            // twice the bottom at level 6, never above horizon + 6.
            for (int bottom = 2; bottom <= horizon; bottom++)
                for (int top = 1; top <= (level == 6 ? 2 * bottom : bottom) && top <= horizon + 6; top++)
                {
                    // The asked fraction itself is never a fish.
                    if (top == askedTop && bottom == askedBottom) continue;
                    int picture = top % bottom;
                    // Whole-number fractions such as 4/2 are skipped except at level 6, where they
                    // sit above or below one whole.
                    if (picture == 0 && level != 6) continue;
                    int order = Compare(top, bottom, askedTop, askedBottom);
                    // Equal mode wants order 0; more or less mode wants order to match sign.
                    bool isRight = sign == 0 ? order == 0 : order == sign;
                    // In more or less mode equal fractions are dropped from both lists, so 2/4 is
                    // neither good nor wrong for "more than 1/2".
                    if (sign != 0 && order == 0) continue;
                    (isRight ? right : wrong).Add(Write(top, bottom));
                }

            if (sign == 0)
            {
                // Fractions like the given one, for the mistakes: share the wrong ones between
                // those and the plain mistakes, so the child is not beaten by one trick.
                var like = new List<string>();
                // Builds lookalikes by scaling the asked fraction and moving the top by one; for
                // 1/2 with k = 3 these are 2/6 and 4/6.
                for (int k = 1; k * askedBottom <= horizon; k++)
                    foreach (int moved in new[] { -1, 1 })
                    {
                        int top = k * askedTop + moved; int bottom = k * askedBottom;
                        // Keeps only proper fractions that are not equal to the asked one.
                        if (top >= 1 && top < bottom && Compare(top, bottom, askedTop, askedBottom) != 0 && (top != askedTop || bottom != askedBottom))
                            like.Add(Write(top, bottom));
                    }
                // Keeps up to (wanted−2)/2+1 lookalikes, so 3 when wanted is 6.
                var more = Take(like.Distinct().ToList(), (wanted - 2) / 2 + 1, random);
                Shuffle(wrong, random);
                // Lookalikes lead the shuffled wrong list, and Distinct drops their second copies,
                // so they are taken first as mistakes.
                wrong = more.Concat(wrong).Distinct().ToList();
            }
            else Shuffle(wrong, random);
            Shuffle(right, random);

            // Good count is 2..min(4, wanted−2), capped by how many right fractions exist.
            int rightCount = Math.Min(right.Count, random.Next(2, Math.Min(4, wanted - 2) + 1));
            // Throws when the level's range cannot give two good fish and enough wrong ones.
            if (rightCount < 2 || wrong.Count < wanted - rightCount) throw new InvalidOperationException("No school of fractions at level " + level);

            var round = new CatchRound
            {
                PromptKey = sign == 0 ? "catch.frac.equal" : (sign > 0 ? "catch.more.ask" : "catch.less.ask"),
                PromptArgs = new[] { fraction },
                WhyKey = sign == 0 ? "q.why.catch.frac.equal" : (sign > 0 ? "q.why.catch.more" : "q.why.catch.less")
            };
            foreach (string f in right.GetRange(0, rightCount)) round.Fish.Add(new CatchFish { Label = f, Good = true });
            foreach (string f in wrong.GetRange(0, wanted - rightCount)) round.Fish.Add(new CatchFish { Label = f, Good = false });
            Shoal.Mix(round.Fish, random);
            round.WhyArgs = new[] { fraction, Shoal.List(round) };
            return round;
        }

        /// <summary>
        /// Fisher–Yates shuffle of strings in place.
        /// </summary>
        static void Shuffle(List<string> list, Random random)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                string held = list[i]; list[i] = list[j]; list[j] = held;
            }
        }

        /// <summary>
        /// Shuffles a copy and returns its first count items, or all of them if fewer exist; from
        /// is left unchanged.
        /// </summary>
        static List<string> Take(List<string> from, int count, Random random)
        {
            var pool = new List<string>(from);
            Shuffle(pool, random);
            return pool.GetRange(0, Math.Min(count, pool.Count));
        }
    }

    /// <summary>A kind of English word makes the good fish.</summary>
    public sealed class EnglishCatchMaker : CatchMaker
    {
        /// <summary>
        /// Fish per round by level; its eight entries set Levels.
        /// </summary>
        static readonly int[] Counts = { 4, 5, 6, 6, 7, 7, 8, 9 };

        /// <summary>One kind of word per round, named by its category.</summary>
        public static readonly (string category, string[] words)[] Kinds =
        {
            ("animals", new[] { "dog", "cat", "horse", "cow", "pig", "bird", "rabbit", "lion", "sheep", "mouse", "tiger", "bear", "monkey", "frog", "snake", "bee", "wolf", "fox", "goat", "whale", "elephant", "giraffe" }),
            ("colours", new[] { "red", "blue", "green", "yellow", "black", "white", "pink", "purple", "brown", "grey" }),
            ("food", new[] { "bread", "cheese", "apple", "rice", "egg", "milk", "cake", "soup", "banana", "butter", "potato", "tomato", "carrot", "pasta", "honey" }),
            ("clothes", new[] { "shirt", "shoe", "sock", "hat", "coat", "dress", "skirt", "scarf", "glove", "jacket", "trousers", "boots", "belt" }),
            ("family", new[] { "mother", "father", "sister", "brother", "uncle", "aunt", "cousin", "grandmother", "grandfather", "son", "daughter" }),
            ("body", new[] { "head", "hand", "foot", "arm", "leg", "nose", "mouth", "ear", "eye", "knee", "finger", "tooth", "hair", "shoulder" }),
            ("house", new[] { "kitchen", "bedroom", "bathroom", "window", "door", "roof", "garden", "stairs", "wall", "floor" })
        };

        public override int Levels => Counts.Length;

        public override CatchRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            int wanted = Counts[level - 1];
            // Levels 1–2 draw from the first three categories, level 3 from the first five, and
            // later levels from all.
            int kinds = level <= 2 ? 3 : (level == 3 ? 5 : Kinds.Length);
            // Each category is cut to its first 6 words at levels 1–2 and its first 10 at levels
            // 3–4; 99 keeps whole lists.
            int shortest = level <= 2 ? 6 : (level <= 4 ? 10 : 99);
            int chosen = random.Next(kinds);

            var right = new List<string>(new List<string>(Kinds[chosen].words).GetRange(0, Math.Min(shortest, Kinds[chosen].words.Length)));
            var wrong = new List<string>();
            // Wrong words come from every other category in play, cut the same way.
            for (int i = 0; i < kinds; i++)
                if (i != chosen)
                    wrong.AddRange(new List<string>(Kinds[i].words).GetRange(0, Math.Min(shortest, Kinds[i].words.Length)));
            Shuffle(right, random);
            Shuffle(wrong, random);

            // Level 1 always has two good words; later levels have 2..min(4, wanted−2).
            int rightCount = Math.Min(right.Count, level == 1 ? 2 : random.Next(2, Math.Min(4, wanted - 2) + 1));

            // The prompt key carries the category name, and PromptArgs is not set.
            var round = new CatchRound { PromptKey = "catch.en." + Kinds[chosen].category, WhyKey = "q.why.catch.en" };
            foreach (string w in right.GetRange(0, rightCount)) round.Fish.Add(new CatchFish { Label = w, Good = true });
            if (level >= 5)
                wrong = wrong.OrderBy(w => round.Fish.Any(f => f.Label[0] == w[0]) ? 0 : 1).ToList();
            // Takes wanted − rightCount wrong words from the front; at level 1 that is 4 − 2 = 2.
            foreach (string w in wrong.GetRange(0, wanted - rightCount)) round.Fish.Add(new CatchFish { Label = w, Good = false });
            Shoal.Mix(round.Fish, random);
            round.WhyArgs = new[] { Shoal.List(round) };
            return round;
        }

        /// <summary>
        /// Fisher–Yates shuffle of strings in place.
        /// </summary>
        static void Shuffle(List<string> list, Random random)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                string held = list[i]; list[i] = list[j]; list[j] = held;
            }
        }
    }
}
