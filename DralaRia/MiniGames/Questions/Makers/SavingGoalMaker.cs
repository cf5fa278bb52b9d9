/*
 * Builds saving-goal questions for ten levels from a price, an amount already saved and a weekly
 * saving, with goal prices rounded up to multiples of 100 by Euros. Most levels ask how many weeks
 * of saving cover the price, using the round-up division in WeeksFor; level 5 asks for the weekly
 * amount instead. GoalFor names a content goal whose price range fits, and GoalWhy picks the why
 * key and its working values. Levels 5 and 7 to 10 return from their own branches. Levels 1 to 4
 * and 6 only set values and share the final block.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    // Saving toward a goal: what a goal costs, and how long the child has to save for it.
    public sealed class SavingGoalMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        public SavingGoalMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels
        {
            get { return 10; }
        }

        // Weeks of saving it takes to cover what the child is missing.
        public static int WeeksFor(int need, int perWeek)
        {
            // It rounds up, because a part week still takes a whole week: a need of 1300 at 400 a
            // week gives 1699 / 400 = 4. A need of 0 or less, when savings already cover the
            // price, gives 0.
            return need <= 0 ? 0 : (need + perWeek - 1) / perWeek;
        }

        private static int Euros(int cents)
        {
            // It rounds up to the next multiple of 100, so 1250 becomes 1300 and 1300 stays.
            return ((cents + 99) / 100) * 100;
        }

        private string GoalFor(int price, Random random)
        {
            // Goals whose range holds the price come first, and one of them is picked at random.
            List <PricedThing> fits = _content.Goals.FindAll(
                g => g.Min <= price && price <= g.Max);
            if (fits.Count > 0)
            {
                return Ask.Pick(fits, random).One;
            }
            PricedThing nearest = null;
            int gap = int.MaxValue;
            foreach (PricedThing g in _content.Goals)
            {
                // This is the distance from the price to the goal's range. Only a strictly smaller
                // gap replaces the current choice, so on a tie the earlier goal is kept.
                int span = price < g.Min ? g.Min - price : price - g.Max;
                if (span < gap)
                {
                    gap = span;
                    nearest = g;
                }
            }
            return nearest.One;
        }

        // The "why" shows the week count working through the remainder.
        private static Question GoalWhy(Question question, string how, int price,
            int have, int perWeek, string first = null, string second = null)
        {
            int need = price - have;
            int weeks = WeeksFor(need, perWeek);
            // It is true when the last week ends exactly on the need; otherwise the last week
            // overshoots and the round key is used.
            bool even = need % perWeek == 0;
            List <object> args = new List <object>();
            // Only the together and pocket forms pass their two extra amounts, ahead of the shared
            // ones.
            if (how != "plain")
            {
                args.AddRange(new object[] { first, second });
            }
            // The why also gets weeks − 1 and the amounts saved after weeks − 1 and after weeks,
            // showing one week short and then enough. With price 2000, have 500 and 400 a week:
            // need 1500, 4 weeks, 1200 and 1600.
            args.AddRange(new object[] { Money.Text(perWeek), Money.Text(price),
                Money.Text(have), Money.Text(need), weeks, weeks - 1,
                Money.Text((weeks - 1) * perWeek), Money.Text(weeks * perWeek) });
            // The key is built as form, then have or zero, then exact or round, for example
            // q.why.saving_goal.plain.have.round.
            return question.Because("q.why.saving_goal." + how + "." +
                (have > 0 ? "have" : "zero") + "." + (even ? "exact" : "round"), args.ToArray());
        }

        public override Question Make(int level, Random random)
        {
            List <Picture> lines = new List <Picture>();
            double clock = Facts.Clock(level, 8, 45, 9);
            int price;
            int have = 0;
            int perWeek;
            if (level == 1 || level == 2)
            {
                perWeek = level == 1 ? Ask.Between(random, 2, 5) * 100 :
                    Ask.Between(random, 5, 10) * 100;
                int weeks = level == 1 ? Ask.Between(random, 2, 6) : Ask.Between(random, 3, 10);
                // The price is an exact multiple of the weekly saving with nothing saved, so
                // levels 1 and 2 always take the exact why.
                price = perWeek * weeks;
            }
            else if (level == 5)
            {
                // How much to save each week, given the number of weeks.
                int weeks = Ask.Between(random, 2, 10);
                perWeek = Ask.Between(random, 2, 15) * 100;
                // The price is built from the answer, so dividing it by the weeks comes out even.
                price = perWeek * weeks;
                lines.Add(Facts.Line("q.money.line.want", GoalFor(price, random), Money.Text(price)));
                // The wrong amounts are what is left after one week, 100 off either way, and the
                // week count read as money.
                return Money.WithMoney(new Question
                {
                    PromptKey = "q.goal.ask.per_week",
                    PromptArgs = new string[] { weeks.ToString() },
                    Picture = Facts.Of(lines)
                }.Because("q.why.saving_goal.per_week",
                    Money.Text(price), weeks, Money.Text(perWeek)),
                    perWeek, new int[] { price - perWeek, perWeek + 100, perWeek - 100, weeks * 100 },
                    4, random);
            }
            else if (level == 9 || level == 10)
            {
                // Two friends saving together each week; from level 10 with some saved already.
                string friend = Ask.Pick(_content.Names, random);
                // Level 9 uses steps of 100, while level 10 uses steps of 50, so the sums can end
                // in 50.
                int mine = level == 9 ? Ask.Between(random, 2, 8) * 100 : Ask.Between(random, 4, 16) * 50;
                int theirs = level == 9 ? Ask.Between(random, 2, 8) * 100 : Ask.Between(random, 4, 16) * 50;
                have = level == 10 ? Ask.Between(random, 1, 10) * 100 : 0;
                perWeek = mine + theirs;
                // The extra 1 to perWeek, before rounding up, puts the price above what k weeks
                // give, so at least k + 1 weeks are needed.
                price = Euros(have + perWeek * Ask.Between(random, 2, 11) + Ask.Between(random, 1, perWeek));
                lines.Add(Facts.Line("q.money.line.want_together", GoalFor(price, random),
                    Money.Text(price), friend));
                if (have > 0)
                {
                    lines.Add(Facts.Line("q.money.line.have_together", Money.Text(have)));
                }
                lines.Add(Facts.Line("q.money.line.save_week", Money.Text(mine)));
                lines.Add(Facts.Line("q.money.line.friend_saves", friend, Money.Text(theirs)));
                int together = WeeksFor(price - have, perWeek);
                // The wrong counts are floor division, ignoring what is saved, counting only the
                // child's own share, and one off either way.
                return Ask.WithNumbers(GoalWhy(
                    new Question { PromptKey = "q.goal.ask.weeks", Picture = Facts.Of(lines), TimeLimit = clock },
                    "together", price, have, perWeek, Money.Text(mine), Money.Text(theirs)),
                    together, new int[] { (price - have) / perWeek, WeeksFor(price, perWeek),
                    WeeksFor(price - have, mine), together + 1, together - 1 }, 4, random, false, 1);
            }
            else if (level >= 7)
            {
                // In this branch it is true only at level 8, where pay and spend move in steps of
                // 50.
                bool ending = level == 6 || level == 8;
                int pay = ending ? Ask.Between(random, 10, 30) * 50 :
                    Ask.Between(random, 5, 15) * 100;
                // Both spend bounds keep the saving at least 100, since spend is at most pay −
                // 100: pay 1500 in steps of 50 allows a spend up to (30 − 2) × 50 = 1400.
                int spend = ending ? Ask.Between(random, 1, pay / 50 - 2) * 50 :
                    Ask.Between(random, 1, pay / 100 - 1) * 100;
                perWeek = pay - spend;
                have = Ask.Between(random, 0, 6) * 100;
                price = Euros(have + perWeek * Ask.Between(random, 2, 9) + Ask.Between(random, 1, perWeek));
                lines.Add(Facts.Line("q.money.line.want", GoalFor(price, random), Money.Text(price)));
                if (have > 0)
                {
                    lines.Add(Facts.Line("q.money.line.have", Money.Text(have)));
                }
                lines.Add(Facts.Line("q.money.line.get_week", Money.Text(pay)));
                lines.Add(Facts.Line("q.money.line.spend_week", Money.Text(spend)));
                int weeks = WeeksFor(price - have, perWeek);
                // The wrong counts are saving the whole pay, ignoring what is saved, floor
                // division, and one off either way.
                return Ask.WithNumbers(GoalWhy(new Question
                    {
                        PromptKey = "q.goal.ask.weeks", Picture = Facts.Of(lines), TimeLimit = clock
                    }, "pocket", price, have, perWeek, Money.Text(pay), Money.Text(spend)),
                    weeks, new int[] { WeeksFor(price - have, pay), WeeksFor(price, perWeek),
                    (price - have) / perWeek, weeks + 1, weeks - 1 }, 4, random, false, 1);
            }
            else
            {
                // Level 6 adds 50 to the weekly saving, while levels 3 and 4 use whole hundreds;
                // at level 3 nothing is saved yet.
                perWeek = level == 6 || level == 8 ?
                    Ask.Between(random, 3, 12) * 100 + 50 : Ask.Between(random, 3, 12) * 100;
                have = level == 3 ? 0 : Ask.Between(random, 1, 9) * 100;
                price = Euros(have + perWeek * Ask.Between(random, 2, 9) + Ask.Between(random, 1, perWeek - 1));
                // An even division is moved up by 100. Because the weekly saving is at least 300,
                // the new remainder of 100 cannot be 0, so these levels always need a rounded-up
                // week.
                if ((price - have) % perWeek == 0)
                {
                    price += 100;
                }
            }
            lines.Add(Facts.Line("q.money.line.want", GoalFor(price, random), Money.Text(price)));
            if (have > 0)
            {
                lines.Add(Facts.Line("q.money.line.have", Money.Text(have)));
            }
            lines.Add(Facts.Line("q.money.line.save_week", Money.Text(perWeek)));
            int weeksNeeded = WeeksFor(price - have, perWeek);
            Question question = GoalWhy(new Question
                {
                    PromptKey = "q.goal.ask.weeks", Picture = Facts.Of(lines), TimeLimit = clock
                }, "plain", price, have, perWeek);
            // Level 1 offers three choices and the others four. The wrong counts are floor
            // division, ignoring what is saved, and one off either way.
            return Ask.WithNumbers(question, weeksNeeded, new int[] { (price - have) / perWeek,
                WeeksFor(price, perWeek), weeksNeeded + 1, weeksNeeded - 1 }, level == 1 ? 3 : 4, random, false, 1);
        }
    }
}
