/*
 * Builds a pocket-money question that draws items from the content's expenses, prices them and
 * asks how much money is left over. Each level sets the number of purchases and a pricing value,
 * and some levels add a piggy-bank amount or a span of several weeks. The allowance is derived
 * from the total spent, so the correct result stays positive. Wrong options come from typical
 * slips on the same numbers.
 */
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>Weekly pocket money against what has to be bought and saved.</summary>
/// <param name="content">Where the everyday costs are said and priced.</param>

public sealed class BudgetMaker(SkillGameContent content) : QuestionMaker
{
    private readonly SkillGameContent _content = content ?? throw new ArgumentNullException(nameof(content));

    public override int Levels => 10;

    public override Question Make(int level, Random random)
    {
        // Both tables are read at level - 1, so only levels 1–10 are valid; any other level
        // throws.
        int[] buys = { 1, 2, 2, 3, 2, 4, 3, 5, 4, 5 };
        int[] wallet = { 100, 100, 50, 10, 50, 5, 10, 5, 5, 5 };
        int act = buys[level - 1];
        int worth = wallet[level - 1];
        bool piggy = level == 5 || level == 9;    // the boxed amount is not spent
        // Weeks appear only on levels 7 and 10, where piggy is false, so saved stays 0 in the
        // weekly branch.
        int weeks = level is 7 or 10 ? Ask.Between(random, 2, 4) : 1;

        var bought = Money.Some(Money.Priceable(_content.Expenses, worth), act, random);
        var lines = new List<Picture>();
        int spent = 0;
        var texts = new List<string>();
        var prices = new List<Picture>();
        // Price lines are collected apart from the picture lines so that they appear after the
        // allowance and piggy lines.
        foreach (PricedThing thing in bought)
        {
            int cost = Money.PriceOf(thing, worth, random);
            spent += cost;
            texts.Add(Money.Text(cost));
            prices.Add(Facts.Line("q.money.line.spent", thing.One, Money.Text(cost)));
        }
        int saved = piggy ? Ask.Between(random, 1, level <= 5 ? 5 : 10) * 100 : 0;
        int allowance;
        int left;
        if (weeks > 1)
        {
            // For example, spent 730 over 3 weeks gives 830/3 = 276, which rounds up to 300, plus
            // 0 to 300 more; at 300 the result is left = 900 - 730 = 170.
            allowance = ((spent + 100) / weeks + 99) / 100 * 100 + Ask.Between(random, 0, 3) * 100;
            left = allowance * weeks - spent;
            lines.Add(Facts.Line("q.money.line.weeks", Money.Text(allowance), weeks.ToString()));
        }
        else
        {
            // Rounding the spending and saving up to a multiple of 100 and then adding at least
            // one more 100 keeps left positive: spent 730 and saved 300 give 1100 + 200 = 1300, so
            // left = 270.
            allowance = (spent + saved + 99) / 100 * 100 + Ask.Between(random, 1, level <= 2 ? 5 : 8) * 100;
            left = allowance - saved - spent;
            lines.Add(Facts.Line("q.money.line.week_money", Money.Text(allowance)));
            if (piggy) lines.Add(Facts.Line("q.money.line.piggy", Money.Text(saved)));
        }
        lines.AddRange(prices);
        // Clock(level, 8, 45, 9) gives no limit below level 8, then 45, 36 and 27 on levels 8, 9
        // and 10.
        Question question = new Question
        {
            PromptKey = weeks > 1 ? "q.budget.ask.end" : "q.budget.ask",
            Picture = Facts.Of(lines),
            TimeLimit = Facts.Clock(level, 8, 45, 9),
        };
        if (weeks > 1)
            question.Because("q.why.weekly_budget.weeks", weeks, Money.Text(allowance),
                Money.Text(allowance * weeks), Money.Plus(texts), Money.Text(spent), Money.Text(left));
        else if (piggy)
            question.Because("q.why.weekly_budget.piggy", Money.Plus(texts), Money.Text(spent),
                Money.Text(allowance), Money.Text(saved), Money.Text(left));
        else if (texts.Count == 1)
            question.Because("q.why.weekly_budget.one", Money.Text(spent), Money.Text(allowance), Money.Text(left));
        else
            question.Because("q.why.weekly_budget.sum", Money.Plus(texts), Money.Text(spent), Money.Text(allowance), Money.Text(left));
        // Each distractor mimics a slip: giving the total cost, being off by 100 or 10, forgetting
        // the piggy amount, ignoring the weeks, or adding instead of subtracting.
        var wrong = new List<int> { spent, left + 100, left - 100, left + 10, left - 10, left + saved, allowance - spent, allowance + spent };
        // Level 1 shows three options; every other level shows four.
        return Money.WithMoney(question, left, wrong, level <= 1 ? 3 : 4, random);
    }
}
