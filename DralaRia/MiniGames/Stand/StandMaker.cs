using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Stand;

/// <summary>An offer on the stand: paid for once, it raises what every later cup sells for by its gain.</summary>
public sealed class StandOffer
{
    public int Kind { get; set; }
    public int Cost { get; set; }
    public int Gain { get; set; }
    public bool Bought { get; set; }
}

/// <summary>One day of the stand: how many cups can be sold, what one sells for at the start, the offers, the goal and the best that can be made.</summary>
public sealed class StandDay
{
    public int Sales { get; set; }
    public int PerSale { get; set; }
    public int Goal { get; set; }
    public int Best { get; set; }
    public List<StandOffer> Offers { get; } = new();
    /// <summary>The offers to buy, in order, that give <see cref="Best"/>.</summary>
    public int[] BestPlan { get; set; } = Array.Empty<int>();
}

/// <summary>Draws the days of the stand, each with a goal that cannot be reached without buying the right offers.</summary>
public static class StandMaker
{
    public const int Levels = 10;
    public const int Kinds = 5;

    /// <summary>The money at the end of the day when the offers are bought in <paramref name="order"/>, each as soon as it can be afforded.</summary>
    public static int Play(StandDay day, IReadOnlyList<int> order)
    {
        int money = 0;
        int perSale = day.PerSale;
        int next = 0;
        for (int sale = 0; sale < day.Sales; sale++)
        {
            // Offers are bought in the plan's order only; one the money cannot cover holds back
            // all the later ones, which keeps the order of the plan meaningful.
            while (next < order.Count && money >= day.Offers[order[next]].Cost)
            {
                money -= day.Offers[order[next]].Cost;
                perSale += day.Offers[order[next]].Gain;
                next++;
            }
            // An offer bought before this sale already raises it.
            money += perSale;
        }
        return money;
    }

    /// <summary>The most money a day can end with, trying every order of every choice of offers, the shortest plan winning a tie. With <paramref name="first"/> set, only plans that start with that offer count.</summary>
    public static int Best(StandDay day, out int[] plan, int first = -1)
    {
        int best = -1;
        int[]? bestPlan = null;
        var order = new List<int>();
        var used = new bool[day.Offers.Count];

        void Try()
        {
            // With first set, the empty plan and plans starting with another offer are still
            // walked for their children but not scored.
            if (first < 0 || (order.Count > 0 && order[0] == first))
            {
                int money = Play(day, order);
                // The first plan scored sets bestPlan, since best starts at -1, so bestPlan is
                // never null when a tie is compared.
                if (money > best || (money == best && order.Count < bestPlan!.Length))
                {
                    best = money;
                    bestPlan = order.ToArray();
                }
            }
            // This tries every ordering of every subset, n! plans in the end; four offers are at
            // most 65 plans.
            for (int i = 0; i < used.Length; i++)
            {
                if (used[i]) continue;
                used[i] = true;
                order.Add(i);
                Try();
                order.RemoveAt(order.Count - 1);
                used[i] = false;
            }
        }

        Try();
        plan = bestPlan ?? Array.Empty<int>();
        return best;
    }

    /// <summary>Draws a day at <paramref name="level"/>, falling back to a plain one-offer day when no draw fits.</summary>
    public static StandDay Make(int level, Random random)
    {
        level = Math.Max(1, Math.Min(Levels, level));
        for (int tries = 0; tries < 400; tries++)
        {
            var day = Draft(level, random);
            if (Fits(day, level)) return day;
        }
        // The fallback day: 20 cups at 1, one offer costing 5 for a gain of 1; Fits is run only to
        // set its best, plan and goal.
        var plain = new StandDay { Sales = 20, PerSale = 1 };
        plain.Offers.Add(new StandOffer { Kind = 0, Cost = 5, Gain = 1 });
        Fits(plain, 1);
        return plain;
    }

    private static StandDay Draft(int level, Random random)
    {
        // Offer count grows with the level: 1 at level 1, 2 to level 4, 3 to level 7 and 4 from
        // there on.
        int count = level == 1 ? 1 : level <= 4 ? 2 : level <= 7 ? 3 : 4;
        var day = new StandDay { Sales = Math.Min(36, 18 + 2 * level), PerSale = level >= 6 ? 2 : 1 };
        var kinds = new List<int>();
        for (int k = 0; k < Kinds; k++) kinds.Add(k);
        // The dear offers come last in the draw and cost half to three quarters of the day's cups,
        // so from level 3 buying them can fail to pay back in time.
        int dear = level < 3 ? 0 : level < 8 ? 1 : 1 + random.Next(2);
        for (int i = 0; i < count; i++)
        {
            int pick = random.Next(kinds.Count);
            int kind = kinds[pick];
            // Each kind is taken out once drawn, so no two offers on a day share a kind.
            kinds.RemoveAt(pick);
            int cost, gain;
            if (i >= count - dear)
            {
                gain = day.PerSale * random.Next(1, 3);
                cost = day.PerSale * random.Next(day.Sales / 2, day.Sales * 3 / 4 + 1);
            }
            else
            {
                gain = day.PerSale * random.Next(1, 2 + Math.Min(3, level / 2));
                // A bigger gain costs more: each step of gain above one adds 2 to 5 sales' worth.
                cost = day.PerSale * random.Next(4, 5 + level) + (gain / day.PerSale - 1) * day.PerSale * random.Next(2, 6);
            }
            day.Offers.Add(new StandOffer { Kind = kind, Cost = cost, Gain = gain });
        }
        // The sort is by cost, then kind, so offer indexes and plans refer to this order.
        day.Offers.Sort((a, b) => a.Cost == b.Cost ? a.Kind.CompareTo(b.Kind) : a.Cost.CompareTo(b.Cost));
        return day;
    }

    /// <summary>Sets the day's best and goal, and says whether the day is a fair puzzle for the level: the goal needs offers, no two offers cost the same, and no offer left out of the best plan can reach the goal when bought first.</summary>
    private static bool Fits(StandDay day, int level)
    {
        day.Best = Best(day, out int[] plan, -1);
        day.BestPlan = plan;
        int plain = day.Sales * day.PerSale;
        // The goal is 88% of the best: a best of 50 gives a goal of 44, by integer division.
        day.Goal = day.Best * 88 / 100;
        // The goal must beat selling without buying, and the best must beat it by at least 30%;
        // with 20 cups at 1, the best has to reach 26.
        if (plan.Length == 0 || day.Goal <= plain || day.Best < plain * 13 / 10)
            return false;
        for (int i = 0; i < day.Offers.Count; i++)
            for (int j = i + 1; j < day.Offers.Count; j++)
                if (day.Offers[i].Cost == day.Offers[j].Cost)
                    return false;
        if (level < 3)
            return plan.Length == day.Offers.Count;
        int skipped = 0;
        for (int i = 0; i < day.Offers.Count; i++)
        {
            if (Array.IndexOf(plan, i) >= 0) continue;
            skipped++;
            // An offer left out of the best plan must not reach the goal when it is bought first
            // either, so it stays a trap.
            if (Best(day, out _, i) >= day.Goal)
                return false;
        }
        // At least one offer is left out, and the plan uses at least two offers when there are
        // three or more.
        return skipped >= 1 && plan.Length >= Math.Min(2, day.Offers.Count - 1);
    }
}
