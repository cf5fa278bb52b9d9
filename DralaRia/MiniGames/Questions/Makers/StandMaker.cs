/*
 * Builds one lemonade-stand question for levels 1 to 10 from a drink drawn from the content. The
 * batch size is drawn from the drink's serving range and written as the first picture line. Levels
 * 1 to 5 ask about servings, batches needed and ingredient amounts. From level 6 on each
 * ingredient gets a price, and the summed batch cost feeds the batch cost, serving cost,
 * break-even and profit questions. Where the numbers cannot give a clean answer, level 7 and the
 * profit levels call Make again with the same Random, so a fresh drink and fresh numbers are
 * drawn.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Lemonade stand: how many servings and batches, how much of each
    /// ingredient a batch needs, what a batch and a serving cost, and what the
    /// stand earns. The drinks and their ingredients come from the shared
    /// content.
    /// </summary>
    public sealed class StandMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        public StandMaker(SkillGameContent content)
        {
            // A null content is refused here, so Make reads the drinks without checking.
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => 10;

        public override Question Make(int level, Random random)
        {
            var drink = Ask.Pick(_content.Drinks, random);
            // Servings in one batch; this stays fixed except at level 7, where it may be swapped
            // for a count that divides the cost.
            var batch = Ask.Between(random, drink.MinServings, drink.MaxServings);
            var the = new List<Picture>
            {
                Facts.Line("q.stand.line.batch", drink.Batch, drink.Name, batch.ToString(), drink.Servings)
            };
            var by = Facts.Clock(level, 8, 45, 8);
            // The drink's serving gender picks the "f" or "m" suffix on several prompt keys.
            var feminine = drink.ServingFeminine ? "f" : "m";

            switch (level)
            {
                // 1. How many servings a number of batches makes.
                case 1:
                {
                    // With 8 servings a batch over 3 days the answer is 24.
                    var days = Ask.Between(random, 2, 5);
                    the.Add(Facts.Line("q.stand.line.make", days.ToString(), drink.Batches));
                    return Ask.WithNumbers(
                        new Question
                        {
                            PromptKey = "q.stand.ask.servings" + "." + feminine,
                            PromptArgs = new[] { drink.Servings },
                            Picture = Facts.Of(the)
                        }.Because("q.why.lemonade_stand.servings",
                                  drink.Batch, batch, drink.Servings, days, days * batch),
                        days * batch, new[]
                        {
                            days + batch,             // added where it should be multiplied
                            days * batch + batch,     // one batch too many
                            days * batch - batch      // one batch too few
                        }, 3, random);
                }
                case 2:
                case 3:
                {
                    // Level 2 wants a whole number of batches; level 3 needs
                    // rounding up to the next batch.
                    var full = Ask.Between(random, 2, 8);
                    // Level 3 leaves a remainder of 1 to batch − 1 after full − 1 batches, so full
                    // is still the rounded-up count. With 8 a batch and full 4, 29 servings need 4
                    // batches, and 29 / 8 = 3 is the rounded-down slip.
                    var cups = level == 2
                        ? full * batch
                        : (full - 1) * batch + Ask.Between(random, 1, batch - 1);
                    the.Add(Facts.Line("q.stand.line.want", cups.ToString(), drink.Servings));
                    // The explanation key follows the remainder, so level 2 gets the exact text
                    // and level 3 the rounded one.
                    return Ask.WithNumbers(
                        new Question
                        {
                            PromptKey = "q.stand.ask.batches" + "." + (drink.BatchFeminine ? "f" : "m"),
                            PromptArgs = new[] { drink.Batches },
                            Picture = Facts.Of(the)
                        }.Because(cups % batch == 0 ? "q.why.lemonade_stand.batches_exact" : "q.why.lemonade_stand.batches_round",
                                  cups, batch, full, full - 1, (full - 1) * batch, full * batch, drink.Servings),
                        full, new[]
                        {
                            cups / batch,         // rounded down
                            full + 1,             // one too many
                            full - 1,             // one too few
                            cups - batch
                        }, 4, random);
                }
                case 4:
                case 5:
                {
                    var item = Ask.Pick(drink.Ingredients, random);
                    var perBatch = Ask.Between(random, item.MinPer, item.MaxPer);
                    // Level 4 asks how much of it a number of batches needs;
                    // level 5 works the number of batches out from the servings wanted.
                    int batches, whole = 0;
                    if (level == 4)
                    {
                        batches = Ask.Between(random, 2, 6);
                        the.Add(Facts.Line("q.stand.line.make", batches.ToString(), drink.Batches));
                    }
                    else
                    {
                        batches = Ask.Between(random, 2, 6);
                        // Adds 1 to batch servings after batches − 1 full batches, so exactly
                        // batches batches are needed. With 6 a batch, 3 batches and an extra 4, 16
                        // servings need 3 batches.
                        whole = (batches - 1) * batch + Ask.Between(random, 1, batch);
                        the.Add(Facts.Line("q.stand.line.want", whole.ToString(), drink.Servings));
                    }
                    the.Add(NeedsLine(drink, item, perBatch));
                    var asked = new Question
                    {
                        PromptKey = "q.stand.ask.ingredient." + (item.Feminine ? "f" : "m"),
                        PromptArgs = new[] { item.Many },
                        Picture = Facts.Of(the)
                    };
                    if (level == 4)
                    {
                        asked.Because("q.why.lemonade_stand.ingredient",
                                      batches, perBatch, batches * perBatch, item.Many, drink.Batch);
                    }
                    else
                    {
                        asked.Because("q.why.lemonade_stand.ingredient_for",
                                      whole, drink.Servings, batches, drink.Batches, batch,
                                      batches * batch, perBatch, batches * perBatch, item.Many);
                    }
                    // The answer is batches times the amount per batch, so 3 batches needing 2
                    // each give 6.
                    return Ask.WithNumbers(asked,
                        batches * perBatch, new[]
                        {
                            (batches - 1) * perBatch, // one batch too few
                            (batches + 1) * perBatch, // one batch too many
                            batches + perBatch,       // added instead of multiplying
                            batches * perBatch + 1,
                        }, 4, random);
                }
                default:
                {
                    // 6 to 10: the cost of a batch, of one serving, the break-even
                    // point and the profit.
                    var cost = 0;
                    var parts = new List<string>();
                    foreach (var item in drink.Ingredients)
                    {
                        // Every ingredient is drawn and priced here, so the batch cost sums all of
                        // them whichever level follows.
                        var perBatch = Ask.Between(random, item.MinPer, item.MaxPer);
                        // Level 6 passes 10 and the later levels pass 5 to Money.PriceOf, along
                        // with the ingredient's price range.
                        var price = Money.PriceOf(new PricedThing { Min = item.Min, Max = item.Max },
                                                  level == 6 ? 10 : 5, random);
                        the.Add(NeedsLine(drink, item, perBatch));
                        the.Add(Facts.Line("q.stand.line.price", item.One, Money.Text(price)));
                        cost += perBatch * price;
                        // Each Money.Times part joins the sum that the batch and serving
                        // explanations show.
                        parts.Add(Money.Times(perBatch, price));
                    }
                    if (level == 6)
                    {
                        return Money.WithMoney(
                            new Question
                            {
                                PromptKey = "q.stand.ask.cost_batch",
                                PromptArgs = new[] { drink.Batch },
                                Picture = Facts.Of(the)
                            }.Because("q.why.lemonade_stand.cost_batch",
                                      drink.Batch, Money.Plus(parts), Money.Text(cost)),
                            cost, new[] { cost + 10, cost - 10, cost / 2 }, 4, random);
                    }
                    if (level == 7)
                    {
                        // A serving must come to a whole number of cents, so the
                        // batch size is changed to one that divides the cost.
                        if (cost % batch != 0)
                        {
                            // Divisor looks for another serving count in the drink's range that
                            // divides the cost; when none does, Make starts over with a new drink
                            // and new prices.
                            var divisor = Divisor(cost, drink, random);
                            if (divisor < 0)
                            {
                                return Make(level, random);
                            }
                            batch = divisor;
                            // The first picture line is rewritten so the batch size shown matches
                            // the divisor used.
                            the[0] = Facts.Line("q.stand.line.batch", drink.Batch, drink.Name, batch.ToString(), drink.Servings);
                        }
                        return Money.WithMoney(
                            new Question
                            {
                                PromptKey = "q.stand.ask.cost_serving",
                                PromptArgs = new[] { drink.Serving },
                                Picture = Facts.Of(the)
                            }.Because("q.why.lemonade_stand.cost_serving",
                                      drink.Batch, Money.Plus(parts), Money.Text(cost), batch, drink.Servings,
                                      Money.Text(cost / batch)),
                            cost / batch, new[] { cost, cost / batch + 5, cost / batch - 5, cost / batch + 10 },
                            4, random);
                    }

                    var made = Ask.Between(random, 2, 5);
                    // The serving price is cost / batch rounded up to a multiple of 10, plus 20 to
                    // 80 more, so it always beats the true cost per serving. A cost of 250 over 8
                    // gives 31, rounded to 40, and adding 30 makes 70.
                    var serving = (cost / batch + 9) / 10 * 10 + Ask.Between(random, 2, 8) * 10;
                    the.Add(Facts.Line("q.stand.line.make", made.ToString(), drink.Batches));
                    the.Add(Facts.Line("q.stand.line.sell", Money.Text(serving), drink.Serving));
                    // This is what all the batches made cost: the target for break-even and the
                    // amount deducted for profit.
                    var costs = made * cost;
                    if (level == 9)
                    {
                        // This is ceiling division. Three batches at 250 cost 750, and at 70 a
                        // serving (750 + 69) / 70 = 11, because 11 × 70 = 770 covers it and 10 ×
                        // 70 = 700 does not.
                        var sold = (costs + serving - 1) / serving;
                        return Ask.WithNumbers(
                            new Question
                            {
                                PromptKey = "q.stand.ask.break_even." + feminine,
                                PromptArgs = new[] { drink.Servings },
                                Picture = Facts.Of(the),
                                TimeLimit = by
                            }.Because(costs % serving == 0 ? "q.why.lemonade_stand.even_exact" : "q.why.lemonade_stand.even_round",
                                      drink.Batch, Money.Text(cost), made, Money.Text(costs), sold, Money.Text(serving),
                                      sold - 1, Money.Text((sold - 1) * serving), Money.Text(sold * serving)),
                            sold, new[]
                            {
                                costs / serving,      // rounded down
                                sold + 1,             // one too many
                                sold - 1,             // one too few
                                made * batch          // every serving made
                            }, 4, random);
                    }
                    // Level 8 sells every serving made; other levels sell between (made − 1) ×
                    // batch and one short of all, kept at least 1.
                    var sellFrom = level == 8 ? made * batch : Ask.Between(random, Math.Max(1, (made - 1) * batch), made * batch - 1);
                    var profit = sellFrom * serving - costs;
                    // Level 8 never gets here, because its serving price beats the cost per
                    // serving. With fewer servings sold, level 10 can come out at zero or below,
                    // and Make then draws again.
                    if (profit <= 0)
                    {
                        // Selling that little would lose money, and a loss is not asked for.
                        return Make(level, random);
                    }
                    if (level == 10)
                    {
                        // Only level 10 states the count sold, since at level 8 every serving made
                        // is sold.
                        the.Add(Facts.Line("q.stand.line.sold", sellFrom.ToString(), drink.Servings));
                    }
                    return Money.WithMoney(
                        new Question
                        {
                            PromptKey = level == 8 ? "q.stand.ask.profit_all" : "q.stand.ask.profit",
                            Picture = Facts.Of(the),
                            TimeLimit = by
                        }.Because(level == 8 ? "q.why.lemonade_stand.profit_all" : "q.why.lemonade_stand.profit",
                                  made, batch, sellFrom, drink.Servings, Money.Text(serving),
                                  Money.Text(sellFrom * serving), Money.Text(cost), Money.Text(costs),
                                  Money.Text(profit)),
                        profit, new[]
                        {
                            sellFrom * serving,       // forgotten the cost
                            costs,                    // the costs only
                            profit + serving,         // one serving too many
                            profit + cost,            // one batch's cost left out
                            made * batch * serving - costs    // sold every serving
                        }, 4, random);
                }
            }
        }

        /// <summary>A line saying how much of one ingredient a batch needs.</summary>
        private static Picture NeedsLine(Drink drink, Ingredient item, int perBatch) =>
            perBatch == 1
                ? Facts.Line("q.stand.line.needs_one", drink.Batch, item.One)
                : Facts.Line("q.stand.line.needs", drink.Batch, perBatch.ToString(), item.Many);

        /// <summary>A batch size that divides the cost into a whole number of cents, if there is one.</summary>
        private static int Divisor(int cost, Drink drink, Random random)
        {
            // Every serving count from MinServings to MaxServings that divides the cost is a
            // candidate. One is drawn at random, and -1 means none, which the caller treats as a
            // restart.
            var dividers = new List<int>();
            for (var by = drink.MinServings; by <= drink.MaxServings; by++)
            {
                if (cost % by == 0)
                {
                    dividers.Add(by);
                }
            }
            return dividers.Count == 0 ? -1 : Ask.Pick(dividers, random);
        }
    }
}
