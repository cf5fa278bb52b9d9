using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRia.MiniGames.Till;

/// <summary>Draws the numbers of the till games: an amount to pay or to give back in change, a drawer of coins and notes to make it from, and how many places the tray has. From <see cref="FewestFrom"/> on the tray holds only the fewest pieces that make the amount; below it, <see cref="Spare"/> more. <see cref="Fewest"/> finds that fewest pile.</summary>
public sealed class TillMaker
{
    /// <summary>Every coin and note there is, in cents.</summary>
    public static readonly int[] Money = { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000 };
    /// <summary>The top of the price, per level, in cents.</summary>
    private static readonly int[] Most = { 100, 200, 500, 500, 1000, 1000, 2000, 2000, 5000, 5000 };
    /// <summary>The smallest coin, per level; the price is a whole number of them.</summary>
    private static readonly int[] Grain = { 10, 10, 10, 5, 5, 1, 5, 1, 1, 1 };
    /// <summary>From this level a tray needs the fewest pieces, on every later level as well.</summary>
    public const int FewestFrom = 7;
    /// <summary>The places a tray has over the fewest below <see cref="FewestFrom"/>.</summary>
    public const int Spare = 3;
    private readonly bool _change;

    public TillMaker(bool change) => _change = change;

    /// <summary>Every level there is.</summary>
    public int Levels => Most.Length;

    /// <summary>The fewest pieces of a drawer that make <paramref name="cents"/>: biggest first, taking each as often as it fits. Greedy is the fewest for the pieces of <see cref="Money"/>. An amount the drawer cannot make is refused rather than returned as nothing.</summary>
    public static List<int> Fewest(int cents, IEnumerable<int> drawer)
    {
        var pile = new List<int>();
        // Biggest first, so greedy can take each piece as often as it fits; the pieces of Money
        // make greedy give the fewest.
        foreach (int v in drawer.OrderByDescending(v => v))
            while (cents >= v) { pile.Add(v); cents -= v; }
        // Whatever is left over means the drawer lacks a small enough piece, and an empty pile
        // would pass for a zero amount.
        return cents == 0 ? pile : throw new InvalidOperationException("The drawer cannot make that amount.");
    }

    /// <summary>Draws a round at <paramref name="level"/>. In a change round the customer hands over a single note or coin of at least a hundred cents, and the change is what is left once the price is taken off it.</summary>
    public TillRound Make(int level, Random random)
    {
        // Levels outside 1 to Levels are pulled back to the nearest end, so the per-level tables
        // are never read out of range.
        level = Math.Max(1, Math.Min(Levels, level));
        int most = Most[level - 1];
        int grain = Grain[level - 1];
        var round = new TillRound { Change = _change, Fewest = level >= FewestFrom };
        if (_change)
        {
            // Only pieces from a hundred cents up to the level's top count, so level 1 (top 100)
            // can hand over nothing but the 100.
            var paid = Money.Where(v => v >= 100 && v <= most).ToList();
            round.Paid = paid[random.Next(paid.Count)];
            int pieces = round.Paid / grain;
            // The upper bound of Next is left out, so the price stays below what was paid and the
            // change is never zero. Paying 200 with grain 10 gives 20 pieces and a price of 40 to
            // 190.
            round.Price = grain * random.Next(Math.Max(1, pieces / 5), pieces);
            // Up to twenty redraws avoid change that is a single piece of money, which would need
            // no working out; after that the last draw stands.
            for (int tries = 0; tries < 20 && Array.IndexOf(Money, round.Paid - round.Price) >= 0; tries++)
                round.Price = grain * random.Next(Math.Max(1, pieces / 5), pieces);
            round.Target = round.Paid - round.Price;
        }
        else
        {
            // Upper bound most / grain + 1 lets the price reach the level's top. Top 500 with
            // grain 10 gives prices from 100 to 500.
            round.Price = grain * random.Next(Math.Max(2, most / grain / 5), most / grain + 1);
            while (Array.IndexOf(Money, round.Price) >= 0) round.Price += grain;
            round.Target = round.Price;
        }
        int smallest = grain == 10 ? 10 : grain;
        // The drawer stops at half the level's top, but at least 200, so the child has to combine
        // pieces for the bigger amounts.
        round.Drawer = Money.Where(v => v >= smallest && v <= Math.Max(most / 2, 200) && (grain != 5 || v >= 5)).ToList();
        // The tray size comes from the greedy fewest count, which also fails here if the drawer
        // cannot make the target.
        int answer = Fewest(round.Target, round.Drawer).Count;
        round.Places = round.Fewest ? answer : answer + Spare;
        return round;
    }
}
