/*
 * Builds simple-interest questions for ten levels, where the interest is capital × rate × years /
 * 100, truncated to a whole amount. Levels 7, 8 and 9 each build and return their own question:
 * the rate from a year's interest, the years needed to reach a goal, and the gap between a rate
 * and a fixed payout. The other levels only choose capital, rate and years in the switch. They
 * then fall through to a shared block that writes the lines and picks the prompt, the answer, the
 * wrong amounts and the why key.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
    // Interest: simple interest, paid once a year.
    public sealed class InterestMaker : QuestionMaker
    {
        public override int Levels
        {
            get { return 10; }
        }

        /// <summary>
        /// Integer division truncates: 30000 at 4% for 3 years is 360000 / 100 = 3600. The largest
        /// product Make builds, 200000 × 10 × 8 at level 8, stays far inside int.
        /// </summary>
        public static int Interest(int capital, int rate, int years)
        {
            return capital * rate * years / 100;
        }

        public override Question Make(int level, Random random)
        {
            List <Picture> lines = new List <Picture>();
            double clock = Facts.Clock(level, 9, 40, 10);
            int capital;
            int rate;
            // It stays 1 unless a level sets it, which later selects the one-year prompt and why.
            int years = 1;
            switch (level)
            {
                case 1:
                    // Capitals are whole multiples of 10000, so one year at any whole rate gives
                    // an exact amount.
                    capital = Ask.Between(random, 1, 10) * 10000;
                    rate = 10;
                    break;
                case 2:
                    capital = Ask.Between(random, 1, 10) * 10000;
                    rate = Ask.Pick(new int[] { 1, 2, 5, 10 }, random);
                    break;
                case 3:
                    capital = Ask.Between(random, 1, 20) * 10000;
                    rate = Ask.Between(random, 1, 10);
                    break;
                case 4:
                case 5:
                    capital = Ask.Between(random, 1, 20) * 10000;
                    rate = Ask.Between(random, 1, 10);
                    years = Ask.Between(random, 2, 5);
                    break;
                case 6:
                    // Level 6 uses steps of 5000, from 10000 to 200000.
                    capital = Ask.Between(random, 2, 40) * 5000;
                    rate = Ask.Between(random, 1, 9);
                    years = Ask.Between(random, 2, 3);
                    break;
                case 7:
                {
                    // The rate, found from a year's interest.
                    capital = Ask.Between(random, 1, 20) * 10000;
                    rate = Ask.Between(random, 1, 10);
                    lines.Add(Facts.Line("q.money.line.deposit", Money.Text(capital)));
                    lines.Add(Facts.Line("q.money.line.got_year", Money.Text(Interest(capital, rate, 1))));
                    // The why also gets capital / 10000, the number of ten-thousands in the
                    // deposit. The wrong rates are ten times the rate, one off either way, and
                    // double.
                    return Ask.WithNumbers(new Question
                        {
                            PromptKey = "q.interest.ask.rate", Picture = Facts.Of(lines), TimeLimit = clock
                        }.Because("q.why.simple_interest.rate",
                            Money.Text(capital), capital / 10000, Money.Text(Interest(capital, rate, 1)), rate),
                        rate, new int[] { rate * 10, rate + 1, rate - 1, rate * 2 }, 4, random, false, 1);
                }
                case 8:
                    // How long the deposit has to stand for its interest to reach a goal.
                    capital = Ask.Between(random, 1, 20) * 10000;
                    rate = Ask.Between(random, 1, 10);
                    years = Ask.Between(random, 2, 8);
                    lines.Add(Facts.Line("q.money.line.deposit", Money.Text(capital)));
                    lines.Add(Facts.Line("q.money.line.rate", rate.ToString()));
                    lines.Add(Facts.Line("q.money.line.goal_interest", Money.Text(Interest(capital, rate, years))));
                    // Only the interest over the hidden number of years is shown, so the why
                    // divides it by one year's interest. The rate itself is one of the wrong
                    // counts.
                    return Ask.WithNumbers(new Question
                        {
                            PromptKey = "q.interest.ask.how_long", Picture = Facts.Of(lines), TimeLimit = clock
                        }.Because("q.why.simple_interest.how_long",
                            Money.Text(capital), rate, Money.Text(Interest(capital, rate, 1)),
                            Money.Text(Interest(capital, rate, years)), years),
                        years, new int[] { years + 1, years - 1, years * 2, rate },
                        4, random, false, 1);
                case 9:
                {
                    // Which deposit pays more over a year, and by how much.
                    capital = Ask.Between(random, 2, 20) * 10000;
                    rate = Ask.Between(random, 1, 9);
                    int savings = Interest(capital, rate, 1);
                    // The fixed payout differs from the rate's interest by 100 to 800 in either
                    // direction, never by 0, so one offer always pays more.
                    int bank = savings + Ask.Between(random, 1, 8) * 100 * (random.Next(2) == 0 ? 1 : -1);
                    // A payout of zero or less is replaced by the interest + 300: capital 20000 at
                    // 1% gives 200, and 200 − 500 = −300, so 500 is used.
                    if (bank <= 0)
                    {
                        bank = savings + 300;
                    }
                    lines.Add(Facts.Line("q.money.line.deposit", Money.Text(capital)));
                    lines.Add(Facts.Line("q.money.line.bank_rate", rate.ToString()));
                    lines.Add(Facts.Line("q.money.line.bank_fixed", Money.Text(bank)));
                    int gap = Math.Abs(savings - bank);
                    // The better_a key is used when the rate pays more and better_b otherwise,
                    // while the answer is the positive gap either way.
                    return Money.WithMoney(new Question
                        {
                            PromptKey = "q.interest.ask.better", Picture = Facts.Of(lines), TimeLimit = clock
                        }.Because(savings > bank ? "q.why.simple_interest.better_a" : "q.why.simple_interest.better_b",
                            Money.Text(capital), rate, Money.Text(savings), Money.Text(bank), Money.Text(gap)),
                        gap, new int[] { savings, bank, savings + bank, gap + 100 }, 4, random);
                }
                default:
                    // Only level 10 reaches this branch: capitals in steps of 1000 from 11000 to
                    // 300000, rates 1 to 9, and 2 to 5 years.
                    capital = Ask.Between(random, 11, 300) * 1000;
                    rate = Ask.Between(random, 1, 9);
                    years = Ask.Between(random, 2, 5);
                    break;
            }
            int earned = Interest(capital, rate, years);
            // Levels 5 and 10 ask for the final balance instead of the interest alone.
            bool total = level == 5 || level == 10;
            lines.Add(Facts.Line("q.money.line.deposit", Money.Text(capital)));
            lines.Add(Facts.Line("q.money.line.rate", rate.ToString()));
            // The years line appears only when there are several years, matching the per-year
            // prompt otherwise.
            if (years > 1)
            {
                lines.Add(Facts.Line("q.money.line.years", years.ToString()));
            }
            string prompt = total ? "q.interest.ask.total" :
                years > 1 ? "q.interest.ask.years" : "q.interest.ask.year";
            int want = total ? capital + earned : earned;
            // The wrong totals are the interest alone, the capital plus one year only, and 100 off
            // either way. The wrong interests are one year only, ten times, 100 off either way,
            // and a tenth of the capital, which is what 10% for one year gives.
            int[] wrong = total ? new int[] { earned, capital + Interest(capital, rate, 1),
                capital + earned + 100, capital + earned - 100 } :
                new int[] { Interest(capital, rate, 1), earned * 10, earned + 100, earned - 100,
                capital / 10 };
            int oneYear = Interest(capital, rate, 1);
            Question stepped = new Question { PromptKey = prompt, Picture = Facts.Of(lines), TimeLimit = clock };
            // The why key follows the prompt choice (total, several years or one year), and each
            // gets its matching working values.
            if (total)
            {
                stepped.Because("q.why.simple_interest.total", Money.Text(capital), rate,
                    Money.Text(oneYear), years, Money.Text(earned), Money.Text(capital + earned));
            }
            else if (years > 1)
            {
                stepped.Because("q.why.simple_interest.years", Money.Text(capital), rate,
                    Money.Text(oneYear), years, Money.Text(earned));
            }
            else
            {
                stepped.Because("q.why.simple_interest.year", Money.Text(capital), rate, Money.Text(earned));
            }
            // Level 1 offers three choices and every other level four.
            return Money.WithMoney(stepped, want, wrong, level == 1 ? 3 : 4, random);
        }
    }
}
