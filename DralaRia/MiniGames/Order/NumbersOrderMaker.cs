/*
 * Builds numbers-ordering puzzles by level. Make picks a generator, each generator fills Items
 * already sorted smallest first, and the reason key and its argument are then derived from the
 * finished items. Whole numbers go through Distinct. Decimals are drawn as integers in tenths or
 * hundredths and written out by Scaled, while fractions and same-figure numbers have their own
 * draws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DralaRia.MiniGames.Order;

/// <summary>
/// Smallest first, twelve levels: whole numbers, then close, then negative, then decimals, then fractions, then longer lists
/// and the same figures rearranged.
/// </summary>
public sealed class NumbersOrderMaker : OrderMaker
{
    public override int Levels => 12;

    public override OrderPuzzle Make(int level, Random random)
    {
        // Below level 8 there is no time limit; from level 8 it drops by 3 per level, e.g. 40 at
        // level 8 and 28 at level 12.
        OrderPuzzle puzzle = new OrderPuzzle { PromptKey = "order.numbers.ask", TimeLimit = level >= 8 ? 40 - 3 * (level - 8) : 0 };

        switch (level)
        {
            case 1:  Wholes(puzzle, random, 3, 0, 10); break;
            case 2:  Wholes(puzzle, random, 4, 0, 20); break;
            case 3:  Wholes(puzzle, random, 4, 10, 99); break;
            case 4:  Close(puzzle, random, 5, 20, 90, 12); break;
            case 5:  Wholes(puzzle, random, 5, 100, 999); break;
            case 6:  Wholes(puzzle, random, 5, -20, 20); break;
            case 7:  Decimals(puzzle, random, 5, 1, 0, 100); break;
            case 8:  SameFigures(puzzle, random, 5); break;
            case 9:  Fractions(puzzle, random, 5); break;
            case 10: Decimals(puzzle, random, 6, 2, 0, 1000); break;
            case 11: Decimals(puzzle, random, 6, 1, -500, 500); break;
            default: SameFigures(puzzle, random, 7); break;
        }

        puzzle.WhyKey = WhyKeyFor(level, puzzle.Items);
        puzzle.WhyArgs = new[] { string.Join(" < ", puzzle.Items) };

        return puzzle;
    }

    /// <summary>A puzzle's own reason: negatives, fractions and decimals each read differently.</summary>
    private static string WhyKeyFor(int level, List<string> items)
    {
        // Because the checks run in this order, a level-11 list holding a minus sign gets the
        // negative reason even though it also has decimal commas.
        if (items.Exists(i => i.StartsWith("-", StringComparison.Ordinal)))
        {
            return "q.why.order.numbers.negative";
        }

        if (items.Exists(i => i.Contains("/")))
        {
            return "q.why.order.numbers.fraction";
        }

        if (items.Exists(i => i.Contains(",")))
        {
            return "q.why.order.numbers.decimal";
        }

        // Same-figure puzzles have a reason of their own.
        return level == 8 || level >= 12 ? "q.why.order.numbers.figures" : "q.why.order.numbers";
    }

    private static void Wholes(OrderPuzzle puzzle, Random random, int count, int min, int max)
    {
        foreach (int value in Distinct(random, count, () => random.Next(min, max + 1))) puzzle.Items.Add(value.ToString(CultureInfo.InvariantCulture));
    }

    private static void Close(OrderPuzzle puzzle, Random random, int count, int min, int max, int spread)
    {
        // Picks a window of spread+1 values inside min..max; at level 4 low lies in 20..78, so all
        // five numbers fall within a range such as 41..53.
        int low = random.Next(min, max - spread + 1);
        Wholes(puzzle, random, count, low, low + spread);
    }

    private static void Decimals(OrderPuzzle puzzle, Random random, int count, int places, int min, int max)
    {
        int scale = places == 1 ? 10 : 100;
        int whole = random.Next(min, max);

        // Half the draws span the whole range; the other half share the whole part chosen above,
        // so those items differ only after the comma, e.g. whole 37 in tenths gives 370..379,
        // shown as 37,0..37,9, and whole -120 gives -1200..-1209.
        foreach (int value in Distinct(random, count, () => random.Next(2) == 0 ? random.Next(min * scale, max * scale) : whole * scale + Math.Sign(whole >= 0 ? 1 : -1) * random.Next(scale)))
        {
            puzzle.Items.Add(Scaled(value, places));
        }
    }

    /// <summary>The same four figures, shuffled: the only way to tell them apart is the thousands, hundreds and tens in order.</summary>
    private static void SameFigures(OrderPuzzle puzzle, Random random, int count)
    {
        // The first figure is never zero and the last always is; repeated figures shrink the
        // choice, e.g. 4,4,4,0 yields only 4440, 4404 and 4044.
        List<int> digits = new List<int> { random.Next(1, 10), random.Next(0, 10), random.Next(0, 10), 0 };
        HashSet<int> numbers = new HashSet<int>();

        for (int tries = 0; numbers.Count < count && tries < 500; tries++)
        {
            List<int> shuffled = new List<int>(digits);

            for (int i = shuffled.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (shuffled[i], shuffled[j]) = (shuffled[j], shuffled[i]);
            }

            // A leading zero would give a three-digit number, so that shuffle is dropped.
            if (shuffled[0] != 0)
            {
                numbers.Add(shuffled[0] * 1000 + shuffled[1] * 100 + shuffled[2] * 10 + shuffled[3]);
            }
        }

        int anchor = new List<int>(numbers)[0];
        while (numbers.Count < count) numbers.Add(anchor + random.Next(-99, 100));

        List<int> chosen = new List<int>(numbers);
        chosen.Sort();

        while (chosen.Count > count) chosen.RemoveAt(random.Next(chosen.Count));

        foreach (int value in chosen) puzzle.Items.Add(value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>Fractions below one, no two of the same size, smallest first.</summary>
    private static void Fractions(OrderPuzzle puzzle, Random random, int count)
    {
        List<(int numerator, int denominator)> fractions = new List<(int, int)>();

        for (int tries = 0; fractions.Count < count && tries < 1000; tries++)
        {
            int denominator = random.Next(2, 11);
            int numerator = random.Next(1, denominator);   // below the whole
            bool taken = fractions.Exists(f => f.numerator * denominator == numerator * f.denominator);   // 1/2 and 2/4 are the same place

            if (!taken) fractions.Add((numerator, denominator));
        }

        // Smallest first, whatever the denominators turned out to be.
        fractions.Sort((a, b) => (a.numerator * b.denominator).CompareTo(b.numerator * a.denominator));

        foreach ((int numerator, int denominator) in fractions)
        {
            puzzle.Items.Add($"{numerator}/{denominator}");
        }
    }

    private static List<int> Distinct(Random random, int count, Func<int> next)
    {
        HashSet<int> values = new HashSet<int>();

        // The set absorbs repeated draws; the try cap stops the loop when the range holds fewer
        // than count values, leaving fewer items.
        for (int tries = 0; values.Count < count && tries < 10000; tries++)
        {
            values.Add(next());
        }

        List<int> list = new List<int>(values);
        list.Sort();
        return list;
    }

    /// <summary>A value in tenths or hundredths written out with a decimal comma, minus sign and all.</summary>
    public static string Scaled(int value, int places)
    {
        int scale = places == 1 ? 10 : 100;
        // Formats the absolute value so the sign is written once: -1207 with one place gives
        // "-120,7" and -5 gives "-0,5"; any places value other than 1 means two places.
        return (value < 0 ? "-" : "") + (Math.Abs(value) / scale).ToString(CultureInfo.InvariantCulture) + "," + (Math.Abs(value) % scale).ToString(places == 1 ? "0" : "00", CultureInfo.InvariantCulture);
    }
}
