using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Link
{
    /// <summary>
    /// Division by joining the fact to its answer - halving first, then the 2s, 5s and 10s, the 3s and 4s,
    /// the 6s to 9s, bigger answers, and divisors above ten; the top level adds two answers with no fact.
    /// </summary>
    public sealed class DivisionLinkMaker : LinkMaker
    {
        private static readonly int[] Pairs = { 3, 4, 4, 5, 5, 5, 6, 6 };

        public override int Levels => Pairs.Length;

        public override LinkRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            var combos = new List<(int Divisor, int Quotient)>();
            var answers = new HashSet<int>();      // quotients: each pair an answer of its own
            var dividends = new HashSet<int>();    // and each fact a number of its own
            for (int guard = 0; guard < 600 && combos.Count < Pairs[level - 1]; guard++)
            {
                int divisor, quotient;
                switch (level)
                {
                    case 1: divisor = 2;                         quotient = random.Next(1, 11);  break;
                    case 2: divisor = new[] { 2, 5, 10 }[random.Next(3)]; quotient = random.Next(1, 11);  break;
                    case 3: divisor = random.Next(3, 5);         quotient = random.Next(2, 11);  break;
                    case 4: divisor = random.Next(6, 10);        quotient = random.Next(2, 11);  break;
                    case 5: divisor = random.Next(2, 10);        quotient = random.Next(2, 11);  break;
                    case 6: divisor = random.Next(2, 10);        quotient = random.Next(11, 31); break;
                    // Levels seven and eight both use divisors 11 to 19.
                    default: divisor = random.Next(11, 20);      quotient = random.Next(2, 13);  break;
                }
                // Both quotient and dividend must be new, so each answer fits one fact and no two
                // facts read the same.
                if (answers.Contains(quotient) || dividends.Contains(divisor * quotient)) continue;
                answers.Add(quotient);
                dividends.Add(divisor * quotient);
                combos.Add((divisor, quotient));
            }

            var pairs = new List<(string, string)>();
            var why = new List<(string, string[])>();
            foreach (var (divisor, quotient) in combos)
            {
                var fact = divisor * quotient;
                pairs.Add(($"{fact} ÷ {divisor}", quotient.ToString(CultureInfo.InvariantCulture)));
                var reason = Why.Divide(new Question(), fact, divisor, quotient);
                why.Add((reason.WhyKey, reason.WhyArgs));
            }

            var unused = new List<string>();
            // The top level adds two answers with no fact: a dealt answer one up or one down.
            if (level == 8)
                for (int guard = 0; guard < 200 && unused.Count < 2; guard++)
                {
                    // Adding near to answers keeps each extra answer unique and apart from the
                    // real ones; only positive values are kept.
                    int near = combos[random.Next(combos.Count)].Quotient + (random.Next(2) == 0 ? 1 : -1);
                    if (near > 0 && answers.Add(near)) unused.Add(near.ToString(CultureInfo.InvariantCulture));
                }
            return LinkRound.Of("link.division.ask", pairs, unused, random, why);
        }
    }
}
