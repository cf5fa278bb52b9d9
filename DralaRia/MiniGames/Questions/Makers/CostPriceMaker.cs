/*
 * Builds one cost-and-price question for the requested level by picking a craft, adding fact lines
 * to a shared picture list and computing the answer from the same random numbers that filled those
 * lines. Levels 1, 2, 3 and 5 ask about one item's profit, material cost or selling price. Levels
 * 4, 6 and 8 ask for the profit on many items, levels 7 and 10 ask how many items cover a fixed
 * cost, and any other level asks which of three prices earns most. MaterialLines and Materials
 * draw the material prices, write their lines into the picture list and return the total plus a
 * joined sum for the explanation. Each branch pairs its answer with wrong answers built from
 * typical slips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Cost and price: the cost of the materials, the selling price, the
    /// profit, the break-even point and the best price to sell at.
    /// </summary>
    public sealed class CostPriceMaker : QuestionMaker
    {
        /// <summary>
        /// Supplies the crafts and the fixed-cost names; it is read on every call and never
        /// reassigned.
        /// </summary>
        private readonly SkillGameContent _content;

        public CostPriceMaker(SkillGameContent content)
        {
            // A null content is refused here, so Make can read the crafts without checking.
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => 10;

        public override Question Make(int level, Random random)
        {
            var craft = Ask.Pick(_content.Crafts, random);
            var the = new List<Picture>();
            // Used as the time limit on levels 4 and 6 to 10; levels 1, 2, 3 and 5 leave TimeLimit
            // unset.
            var by = Facts.Clock(level, 8, 45, 8);

            switch (level)
            {
                case 1:
                {
                    // Cost and price stay whole hundreds, so the profit is a positive multiple of
                    // 100. With cost 300 and price 700 the answer is 400, and the wrong choices
                    // are 1000, 300 and 700.
                    var cost = Ask.Between(random, 1, 5) * 100;
                    var price = cost + Ask.Between(random, 1, 4) * 100;
                    the.Add(Facts.Line("q.cost.line.make", craft.One, Money.Text(cost)));
                    the.Add(Facts.Line("q.cost.line.sell", Money.Text(price)));
                    return Money.WithMoney(
                        new Question
                        {
                            PromptKey = "q.cost.ask.profit_one",
                            Picture = Facts.Of(the)
                        }.Because("q.why.cost_price.profit_one",
                                  Money.Text(price), Money.Text(cost), Money.Text(price - cost)),
                        price - cost, new[] { price + cost, cost, price }, 3, random);
                }
                case 2:
                {
                    // Two materials are priced in steps of 50, so the wrong answers sit 50 or 100
                    // away from the total.
                    var total = MaterialLines(craft, 2, 50, the, random, out var parts);
                    return Money.WithMoney(
                        new Question
                        {
                            PromptKey = "q.cost.ask.cost_one",
                            Picture = Facts.Of(the)
                        }.Because("q.why.cost_price.materials", parts, Money.Text(total)),
                        total, new[] { total + 50, total - 50, total + 100 }, 4, random);
                }
                case 3:
                case 5:
                {
                    // Both levels use three materials priced in steps of 10 and a markup in steps
                    // of 10. Level 5 states the markup and asks for the price; level 3 states the
                    // price and asks for the markup as profit.
                    var cost = MaterialLines(craft, 3, 10, the, random, out var parts);
                    var more = Ask.Between(random, 2, 15) * 10;
                    if (level == 5)
                    {
                        the.Add(Facts.Line("q.cost.line.want", Money.Text(more)));
                        return Money.WithMoney(
                            new Question
                            {
                                PromptKey = "q.cost.ask.price",
                                Picture = Facts.Of(the)
                            }.Because("q.why.cost_price.price",
                                      parts, Money.Text(cost), Money.Text(more), Money.Text(cost + more)),
                            cost + more, new[] { cost, more, cost + more + 10, cost + more - 10, cost - more },
                            4, random);
                    }
                    // The price shown is cost plus markup, so the markup itself is the answer.
                    the.Add(Facts.Line("q.cost.line.sell", Money.Text(cost + more)));
                    return Money.WithMoney(
                        new Question
                        {
                            PromptKey = "q.cost.ask.profit_one",
                            Picture = Facts.Of(the)
                        }.Because("q.why.cost_price.profit_materials",
                                  parts, Money.Text(cost), Money.Text(cost + more), Money.Text(more)),
                        more, new[] { cost, cost + more, more + 10, more - 10 }, 4, random);
                }
                case 4:
                case 6:
                case 8:
                {
                    // parts stays null unless level 8 fills it, and only the level 8 explanation
                    // reads it.
                    string parts = null;
                    int cost;
                    if (level == 8)
                    {
                        cost = MaterialLines(craft, 3, 5, the, random, out parts);
                    }
                    else
                    {
                        cost = Ask.Between(random, 2, 12) * 50;
                        the.Add(Facts.Line("q.cost.line.make", craft.One, Money.Text(cost)));
                    }
                    // Level 4 keeps margins of 50 to 200 and sales of 3 to 10 items; levels 6 and
                    // 8 allow margins up to 400 and 6 to 25 items.
                    var price = cost + Ask.Between(random, 1, level == 4 ? 4 : 8) * 50;
                    var sold = Ask.Between(random, level == 4 ? 3 : 6, level == 4 ? 10 : 25);
                    var fixedCost = 0;
                    the.Add(Facts.Line("q.cost.line.sell", Money.Text(price)));
                    the.Add(Facts.Line("q.cost.line.sold", sold.ToString(), craft.Many));
                    if (level == 6)
                    {
                        // The multiplier is capped at (sold × margin) / 100 − 1, which keeps the
                        // fixed cost under the total margin so the profit stays positive. With 6
                        // sold at a margin of 50 the total is 300, so the fixed cost is 100 or 200
                        // and the profit 200 or 100.
                        fixedCost = Ask.Between(random, 1, Math.Max(1, sold * (price - cost) / 100 - 1)) * 100;
                        the.Add(Facts.Line("q.cost.line.fixed", Ask.Pick(_content.FixedCosts, random),
                                           Money.Text(fixedCost)));
                    }
                    // The fixed cost is zero outside level 6, so elsewhere this is just items sold
                    // times margin.
                    var profit = sold * (price - cost) - fixedCost;
                    var asked = new Question
                    {
                        PromptKey = "q.cost.ask.profit_all",
                        Picture = Facts.Of(the),
                        TimeLimit = by
                    };
                    var each = Money.Text(price - cost);
                    // The explanation follows how the cost was given.
                    if (level == 8)
                    {
                        // Level 8 is tested first, so the fixed-cost explanation is reached only
                        // from level 6, the one level with a nonzero fixed cost.
                        asked.Because("q.why.cost_price.all_materials",
                                      parts, Money.Text(cost), Money.Text(price), each, sold, Money.Text(profit));
                    }
                    else if (fixedCost > 0)
                    {
                        asked.Because("q.why.cost_price.all_fixed",
                                      Money.Text(price), Money.Text(cost), each, sold,
                                      Money.Text(sold * (price - cost)), Money.Text(fixedCost), Money.Text(profit));
                    }
                    else
                    {
                        asked.Because("q.why.cost_price.all",
                                      Money.Text(price), Money.Text(cost), each, sold, Money.Text(profit));
                    }
                    return Money.WithMoney(asked, profit,
                        new[]
                        {
                            sold * price,                 // forgotten the cost
                            sold * (price - cost),        // the fixed cost left out
                            profit + price - cost,        // one item too many
                            profit - (price - cost),      // one item too few
                            price - cost,                 // that is one item only
                        }, 4, random);
                }
                case 7:
                case 10:
                {
                    // The fixed cost, and how many items cover it.
                    int cost;
                    if (level == 10)
                    {
                        // Level 10 takes its cost from three materials and a margin in steps of
                        // 10; level 7 uses one stated cost and a margin in steps of 50.
                        cost = MaterialLines(craft, 3, 10, the, random, out var parts);
                    }
                    else
                    {
                        cost = Ask.Between(random, 2, 10) * 50;
                        the.Add(Facts.Line("q.cost.line.make", craft.One, Money.Text(cost)));
                    }
                    var price = cost + Ask.Between(random, 1, 6) * (level == 7 ? 50 : 10);
                    var fixedCost = Ask.Between(random, 3, level == 7 ? 15 : 30) * 100;
                    // When the division at level 10 comes out exact, 100 is added to the fixed
                    // cost so the count usually has to round up; the explanation below tests the
                    // remainder again.
                    if (fixedCost % (price - cost) == 0 && level == 10)
                    {
                        fixedCost += 100; // level 10 always needs rounding up
                    }
                    // cost + price − cost is just the price.
                    the.Add(Facts.Line("q.cost.line.sell", Money.Text(cost + price - cost)));
                    the.Add(Facts.Line("q.cost.line.fixed", Ask.Pick(_content.FixedCosts, random),
                                       Money.Text(fixedCost)));
                    // This is ceiling division of the fixed cost by the margin. With 700 to cover
                    // at 150 an item, (700 + 149) / 150 = 5, because 5 × 150 = 750 covers it and 4
                    // × 150 = 600 does not.
                    var sold = (fixedCost + price - cost - 1) / (price - cost);
                    var asked = new Question
                    {
                        PromptKey = "q.cost.ask.break_even",
                        Picture = Facts.Of(the),
                        TimeLimit = by
                    };
                    // The exact and rounded explanations take the same arguments: the count, the
                    // count less one, and what each of those earns.
                    if (fixedCost % (price - cost) == 0)
                    {
                        asked.Because("q.why.cost_price.even_exact", Money.Text(cost + price - cost),
                                      Money.Text(cost), Money.Text(price - cost), Money.Text(fixedCost),
                                      sold, sold - 1, Money.Text((sold - 1) * (price - cost)),
                                      Money.Text(sold * (price - cost)));
                    }
                    else
                    {
                        asked.Because("q.why.cost_price.even_round", Money.Text(cost + price - cost),
                                      Money.Text(cost), Money.Text(price - cost), Money.Text(fixedCost),
                                      sold, sold - 1, Money.Text((sold - 1) * (price - cost)),
                                      Money.Text(sold * (price - cost)));
                    }
                    // The answer is a count of items rather than money, so it goes through
                    // Ask.WithNumbers.
                    return Ask.WithNumbers(asked, sold,
                        new[]
                        {
                            fixedCost / (price - cost),   // not rounded up
                            sold + 1,                     // one too many
                            fixedCost / (cost + price - cost), // divided the price instead of the margin
                            sold - 1,                     // one too few
                            sold + 2,
                        }, 4, random);
                }
                default:
                {
                    // 9: the best of three prices.
                    var third = Ask.Between(random, 2, 8) * 50;
                    var attempts = 0;
                    // Loops until one price clearly earns the most; each pass redraws every price
                    // and sales figure.
                    while (true)
                    {
                        var prices = new List<int>();
                        var sold = new List<int>();
                        // Prices rise by 50 to 150 each step while buyers drop by 3 to 12, never
                        // below 2, so the dearest price need not earn the most. For a cost of 100,
                        // prices of 150, 200 and 300 with 30, 22 and 12 buyers earn 1500, 2200 and
                        // 2400.
                        var price = third + Ask.Between(random, 1, 3) * 50;
                        var people = Ask.Between(random, 20, 40);
                        for (var i = 0; i < 3; i++)
                        {
                            prices.Add(price);
                            sold.Add(people);
                            price += Ask.Between(random, 1, 3) * 50;
                            people = Math.Max(2, people - Ask.Between(random, 3, 12));
                        }
                        var profits = new List<int>();
                        for (var i = 0; i < 3; i++)
                        {
                            profits.Add(sold[i] * (prices[i] - third));
                        }
                        // IndexOf gives the first position holding the maximum, and ties are
                        // rejected just below, so the winner is unique.
                        var top = profits.IndexOf(Max(profits));
                        // Ties are always redrawn. For the first 50 passes, a win by the cheapest
                        // price is also redrawn half the time, so the lowest price is less often
                        // the answer; after that, only ties cause a retry.
                        if (profits.FindAll(profit => profit == profits[top]).Count > 1 ||
                            (attempts < 50 && top == 0 && random.Next(2) == 0))
                        {
                            attempts++;
                            continue;
                        }
                        the.Add(Facts.Line("q.cost.line.make", craft.One, Money.Text(third)));
                        for (var i = 0; i < 3; i++)
                        {
                            the.Add(Facts.Line("q.cost.line.demand", Money.Text(prices[i]), sold[i].ToString(),
                                               craft.Many));
                        }
                        // The two prices that lose become the wrong choices.
                        var others = new List<string>();
                        for (var i = 0; i < 3; i++)
                        {
                            if (i != top)
                            {
                                others.Add(Money.Text(prices[i]));
                            }
                        }
                        // Builds one worked line per price (buyers times margin equals profit),
                        // joined for the explanation.
                        var showed = new List<string>();
                        for (var i = 0; i < 3; i++)
                        {
                            showed.Add(Money.Text(prices[i]) + " €: " + sold[i] + " × " +
                                       Money.Text(prices[i] - third) + " = " + Money.Text(profits[i]) + " €");
                        }
                        var asked = Ask.WithTexts(
                            new Question
                            {
                                PromptKey = "q.cost.ask.best",
                                Picture = Facts.Of(the),
                                TimeLimit = by
                            }.Because("q.why.cost_price.best", string.Join(" · ", showed),
                                      Money.Text(prices[top])),
                            Money.Text(prices[top]), others, 3, random);
                        // Other ways of writing the best price count too.
                        asked.Accept.AddRange(Money.OtherWays(prices[top]));
                        return asked;
                    }
                }
            }
        }

        /// <summary>
        /// Returns int.MinValue for an empty list; here it is always given three profits.
        /// </summary>
        private static int Max(List<int> values)
        {
            var best = int.MinValue;
            foreach (var value in values)
            {
                best = Math.Max(best, value);
            }
            return best;
        }

        /// <summary>Each material with a random amount of it, and what the whole pile cost.</summary>
        private static int MaterialLines(Craft craft, int count, int step, List<Picture> into,
                                         Random random, out string parts)
        {
            // The heading line goes in before the material lines, so the picture reads heading
            // first.
            into.Add(Facts.Line("q.cost.line.materials", craft.One));
            var total = 0;
            var bits = new List<string>();
            foreach (var (name, cost) in Materials(craft, count, step, random))
            {
                into.Add(Facts.Line("q.cost.line.material", name, Money.Text(cost)));
                total += cost;
                bits.Add(Money.Text(cost));
            }
            // parts is the material prices joined by Money.Plus, which the explanations show
            // before the total.
            parts = Money.Plus(bits);
            return total;
        }

        /// <summary>Picks a few of the materials, each with a random price.</summary>
        private static List<(string Name, int Cost)> Materials(Craft craft, int count, int step, Random random)
        {
            var picked = new List<(string, int)>();
            // Draws indexes below the materials count; Math.Min cuts the request down to the
            // craft's material count, so fewer materials than asked may appear.
            foreach (var index in Ask.Distinct(random, craft.Materials.Count,
                                               Math.Min(count, craft.Materials.Count)))
            {
                var material = craft.Materials[index];
                // least rounds Min up to a whole step and most rounds Max down, so the price is a
                // multiple of step inside the material's range; with Min 12, Max 38 and step 10 it
                // is 20 or 30. When no multiple fits, most falls back to least and the price lands
                // above Max, so Min 12 and Max 18 give 20.
                var least = (material.Min + step - 1) / step;
                var most = Math.Max(least, material.Max / step);
                picked.Add((material.Name, Ask.Between(random, least, most) * step));
            }
            return picked;
        }

    }
}
