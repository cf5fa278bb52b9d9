/*
 * Builds price-comparison questions for ten levels, each about one pack picked from the content's
 * packs. Make first sets a per-level time limit. Levels 1, 3, 5, 7 and 9 each build a single
 * question: the unit price, the pack saving, three-for-two or second half price. Each passes
 * Money.WithMoney the right amount and a set of wrong candidates. Levels 2, 4, 6, 8 and 10 go to
 * Cheapest, which builds text options for several packs using the content's pack format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    // Unit prices: what one thing costs when the price is for a pack, and the
    // offers shops make.
    public sealed class ComparePricesMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        public ComparePricesMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels
        {
            get { return 10; }
        }

        public override Question Make(int level, Random random)
        {
            PricedThing thing = Ask.Pick(_content.Packs, random);
            // Levels below 6 get 0. From level 6 the limit drops by 3 per level: 34, 31, 28, 25
            // and then 22 at level 10, so the floor of 10 is not reached within the ten levels.
            int clock = level < 6 ? 0 : Math.Max(10, 34 - 3 * (level - 6));
            List <Picture> lines = new List <Picture>();
            switch (level)
            {
                case 1:
                case 5:
                {
                    // The price of one, given the count and what they paid. Level 1
                    // keeps to smaller counts and rounder prices.
                    int count = level == 1 ? Ask.Between(random, 2, 5) : Ask.Between(random, 4, 12);
                    int each = Money.PriceOf(thing, level == 1 ? 10 : 5, random);
                    lines.Add(Facts.Line("q.money.line.pack",
                        count.ToString(), thing.Many, Money.Text(count * each)));
                        Question one = new Question
                        {
                            PromptKey = "q.compare.ask.unit", Picture = Facts.Of(lines), TimeLimit = clock
                        }.Because("q.why.compare_prices.unit", Money.Text(count * each), count, Money.Text(each));
                        // The wrong amounts are the pack total taken as the answer, one price step
                        // off either way, and double the price. Level 1 offers three choices and
                        // level 5 four.
                        return Money.WithMoney(one,
                        each, new int[] { count * each, each + 10, each - 10, each * 2 },
                        level == 1 ? 3 : 4, random);
                }
                case 3:
                {
                    // How much the pack saves against buying the same number loose.
                    int count = Ask.Between(random, 3, 8);
                    int loose = Money.PriceOf(thing, 10, random);
                    // The bound count * loose / 40, times 10, keeps the saving to about a quarter
                    // of the loose total: 5 items at 240 give 1200 / 40 = 30, so up to 300.
                    // Math.Max keeps the range at least 1 to 1 when the loose total is under 40.
                    int saving = Ask.Between(random, 1, Math.Max(1, count * loose / 40)) * 10;
                    int bulk = count * loose - saving;
                    lines.Add(Facts.Line("q.money.line.loose", thing.One, Money.Text(loose)));
                    lines.Add(Facts.Line("q.money.line.pack", count.ToString(), thing.Many, Money.Text(bulk)));
                    // The wrong amounts are the loose total, the pack price, two near misses and
                    // the single loose price.
                    return Money.WithMoney(new Question
                        {
                            PromptKey = "q.compare.ask.saving", Picture = Facts.Of(lines), TimeLimit = clock
                        }.Because("q.why.compare_prices.saving", count, Money.Text(loose),
                            Money.Text(count * loose), Money.Text(bulk), Money.Text(saving)),
                        saving, new int[] { count * loose, bulk, saving + 10, saving + 100, loose },
                        4, random);
                }
                case 7:
                {
                    // Buy three, pay for two: twice the price, asked in total.
                    int pairs = Ask.Between(random, 1, 4);
                    // The count is a multiple of 3 from 3 to 12, and two of every three are paid:
                    // 9 items at 150 make 3 groups, so 6 are paid, 900.
                    int count = pairs * 3;
                    int price = Money.PriceOf(thing, 10, random);
                    lines.Add(Facts.Line("q.money.line.three_for_two"));
                    lines.Add(Facts.Line("q.money.line.unit", thing.One, Money.Text(price)));
                    int pay = pairs * 2 * price;
                    // The wrong amounts are paying for every item, paying for only one item per
                    // group, and one item too many or too few.
                    return Money.WithMoney(new Question
                        {
                            PromptKey = "q.compare.ask.pay", PromptArgs = new string[] { count.ToString(), thing.Many },
                            Picture = Facts.Of(lines), TimeLimit = clock
                        }.Because("q.why.compare_prices.three_for_two", count, pairs * 2,
                            Money.Text(price), Money.Text(pay)),
                        pay, new int[] { count * price, pairs * price, pay + price, pay - price }, 4, random);
                }
                case 9:
                {
                    // Second half price: the second article costs half, so two
                    // cost one and a half.
                    int price = Money.PriceOf(thing, 10, random);
                    lines.Add(Facts.Line("q.money.line.second_half"));
                    lines.Add(Facts.Line("q.money.line.unit", thing.One, Money.Text(price)));
                    // This halving is integer division: 250 gives 125 off, so two cost 375, and an
                    // odd price drops the remainder of the half.
                    int pay = price + price / 2;
                    // The wrong amounts are full price for both, the price of one alone, the half
                    // alone, and 10 too much.
                    return Money.WithMoney(new Question
                        {
                            PromptKey = "q.compare.ask.pay", PromptArgs = new string[] { "2", thing.Many },
                            Picture = Facts.Of(lines), TimeLimit = clock
                        }.Because("q.why.compare_prices.second_half", Money.Text(price),
                            Money.Text(price / 2), Money.Text(pay)),
                        pay, new int[] { 2 * price, price, price / 2, pay + 10 }, 4, random);
                }
                default:
                    // 2, 4, 6, 8 and 10: which pack is cheapest per item; the why
                    // shows the division behind each pack.
                    return Cheapest(thing, level, clock, random);
            }
        }

        /// <summary>
        /// Builds a choose-only question over 2 to 4 packs in which pack 0 has the lowest price per
        /// item and is passed to WithTexts as the correct text. The other packs' unit prices sit at
        /// least one step above it, and the step shrinks with the level so the comparison gets
        /// harder.
        /// </summary>
        private Question Cheapest(PricedThing thing, int level, double clock, Random random)
        {
            // Level 2 shows two packs, levels 4 and 6 three, and levels 8 and 10 four.
            int options = level == 2 ? 2 : level <= 6 ? 3 : 4;
            // These are the step sizes between unit prices: 20, 10, 5, 3 and 1 for levels 2, 4, 6,
            // 8 and 10.
            int stepUp = level == 2 ? 20 : level == 4 ? 10 : level == 6 ? 5 :
                level == 8 ? 3 : 1;
            List <int> counts = new List <int>();
            // The item counts are the values from Ask.Distinct shifted up by 2, in the same order
            // as the options.
            foreach (int extra in Ask.Distinct(random, 11, options))
            {
                counts.Add(extra + 2);
            }
            int per = Money.PriceOf(thing, 5, random);
            List <string> rest = new List <string>();
            string correct = null;
            List <int> prices = new List <int>();
            List <System.ValueTuple<int, string>> shown = new List <System.ValueTuple<int, string>>();
            for (int i = 0; i < options; i++)
            {
                // Pack 0 keeps the base price, while the others add 1 to 3 steps, plus 10 per
                // index at level 2. At level 4 with a base of 120: 120 + 10 * 2 = 140.
                int each = i == 0 ? per : per + stepUp * Ask.Between(random, 1, 3) +
                    (level == 2 ? 10 * i : 0);
                // A clash with an earlier pack moves the price up by whole steps, so no two packs
                // share a unit price: a 140 already taken becomes 150.
                while (prices.Contains(each))
                {
                    each += stepUp;
                }
                prices.Add(each);
                // Each why entry shows total ÷ count = unit price for one pack, paired with its
                // count for sorting.
                shown.Add(new System.ValueTuple<int, string>(counts[i],
                    Money.Text(counts[i] * each) + " ÷ " + counts[i] + " = " + Money.Text(each) + " €"));
                string option = string.Format(_content.PackFormat, counts[i], thing.Many,
                    Money.Text(counts[i] * each));
                // Only pack 0's text is correct, because its unit price is the lowest.
                if (i == 0)
                {
                    correct = option;
                }
                else
                {
                    rest.Add(option);
                }
            }
            // Sorting the entries by count keeps the why from listing the correct pack first.
            string note = string.Join(" · ", shown.OrderBy(e => e.Item1).Select(e => e.Item2));
            return Ask.WithTexts(new Question
                {
                    PromptKey = "q.compare.ask.cheapest", ChooseOnly = true, TimeLimit = clock
                }.Because("q.why.compare_prices.cheapest", note, counts[0]),
                correct, rest, options, random);
        }
    }
}
