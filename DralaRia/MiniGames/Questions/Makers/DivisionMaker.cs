/*
 * Builds division questions for twelve levels. Make sends levels above 7 to Harder. Each case
 * picks a divisor and a quotient, shows the sum as a text picture, adds the worked steps through
 * Why, and passes the right answer and a pool of wrong candidates to Ask.WithNumbers or
 * Ask.WithTexts with the number of choices to show. Levels 5 and 9 ask for a quotient with
 * remainder as text, level 7 asks for the missing dividend, and only Harder sets a time limit.
 */
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using System;

namespace DralaRia.MiniGames.Questions.Makers;

public sealed class DivisionMaker : QuestionMaker
{
    public override int Levels => 12;

    public override Question Make(int level, Random random)
    {
        // Levels 8 to 12 use larger numbers and a time limit, so they are built in Harder.
        if (level > 7) return Harder(level, random);
        int divisor, times;
        switch (level)
        {
            case 1:
                times = Ask.Between(random, 1, 10);
                // Level 1 asks for half of an even number times * 2.
                return Ask.WithNumbers(new Question { PromptKey = "q.division.half", PromptArgs = new[] { (times * 2).ToString() } }.Because("q.why.half", times * 2, times), times, new[] { times * 4, times + 2, times - 1 }, 3, random);
            case 2:
                // Level 2 divides by 2, 5 or 10 with quotients up to 10, e.g. 35 ÷ 5 = 7.
                divisor = Ask.Pick(new[] { 2, 5, 10 }, random);
                times = Ask.Between(random, 1, 10);
                break;
            case 3:
                divisor = Ask.Pick(new[] { 3, 4 }, random);
                times = Ask.Between(random, 2, 10);
                break;
            case 4:
                divisor = Ask.Between(random, 6, 9);
                times = Ask.Between(random, 2, 10);
                break;
            case 5:
                divisor = Ask.Between(random, 3, 9);
                times = Ask.Between(random, 2, 9);
                // The remainder stays between 1 and divisor - 1, so it is never zero and never
                // reaches the divisor.
                int rest = Ask.Between(random, 1, divisor - 1);
                // The dividend is built from the parts, so the remainder is known in advance:
                // divisor 4, times 6 and rest 3 give 27 ÷ 4 = 6 r 3.
                int bigger = divisor * times + rest;
                string right = $"{times} r {rest}";
                // These wrong choices include a remainder equal to or larger than the divisor.
                string[] wrong = { $"{times} r {rest + 1}", $"{times + 1} r {rest}", $"{times - 1} r {rest + divisor - 1}", $"{times} r {divisor - rest}" };
                // The answer is a text such as "6 r 3", so it goes through Ask.WithTexts rather
                // than Ask.WithNumbers.
                return Ask.WithTexts(Why.DivideWithRest(new Question { PromptKey = "q.division.rest", Picture = Picture.TextOf($"{bigger} ÷ {divisor} = ?") }, bigger, divisor, times, rest), right, wrong, 4, random);
            case 6:
                divisor = Ask.Between(random, 2, 9);
                times = Ask.Between(random, 11, 30);
                break;
            default:
                divisor = Ask.Between(random, 3, 9);
                times = Ask.Between(random, 3, 12);
                // The dividend is the missing number.
                return Ask.WithNumbers(Why.MissingDividend(new Question { PromptKey = "q.division.ask", Picture = Picture.TextOf($"? ÷ {divisor} = {times}") }, divisor, times), divisor * times, new[] { divisor + times, divisor * (times + 1), divisor * (times - 1), times }, 4, random);
        }
        // The total is built as a product, so every division comes out whole.
        int total = divisor * times;
        Question math = Why.Divide(new Question { PromptKey = "q.division.ask", Picture = Picture.TextOf($"{total} ÷ {divisor} = ?") }, total, divisor, times);
        // Only level 2 gets here with level below 3, so it shows 3 choices; levels 3, 4 and 6 show
        // 4. For 35 ÷ 5 the wrong pool is 8, 6, 30 and 5.
        return Ask.WithNumbers(math, times, new[] { times + 1, times - 1, total - divisor, divisor }, level < 3 ? 3 : 4, random);
    }

    private static Question Harder(int level, Random random)
    {
        // The time limit drops by 2 seconds per level: 15 at level 8, 7 at level 12.
        int time = 15 - 2 * (level - 8);
        int divisor, times;
        switch (level)
        {
            case 8:
                divisor = Ask.Between(random, 11, 19);
                times = Ask.Between(random, 11, 30);
                break;
            case 9:
                divisor = Ask.Between(random, 6, 15);
                times = Ask.Between(random, 11, 40);
                // As at level 5, the remainder runs from 1 to divisor - 1, so it is never zero.
                int r = Ask.Between(random, 1, divisor - 1);
                int bigger = divisor * times + r;
                string right = $"{times} r {r}";
                // There are five wrong texts for three wrong slots among the four choices; the
                // last keeps the remainder but lowers the quotient by one.
                string[] wrong = { $"{times} r {r + 1}", $"{times + 1} r {r}", $"{times - 1} r {r + divisor - 1}", $"{times} r {divisor - r}", $"{times - 1} r {r}" };
                return Ask.WithTexts(Why.DivideWithRest(new Question { PromptKey = "q.division.rest", Picture = Picture.TextOf($"{bigger} ÷ {divisor} = ?"), TimeLimit = time }, bigger, divisor, times, r), right, wrong, 4, random);
            case 10:
                divisor = Ask.Between(random, 3, 9);
                // Level 10 pairs a one-digit divisor with a three-digit quotient, e.g. 1750 ÷ 7 =
                // 250.
                times = Ask.Between(random, 112, 999);
                break;
            case 11:
                divisor = Ask.Between(random, 11, 49);
                times = Ask.Between(random, 11, 99);
                break;
            default:
                // Level 12 uses three-digit divisors, so the largest dividend is 999 × 99 = 98901.
                divisor = Ask.Between(random, 101, 999);
                times = Ask.Between(random, 11, 99);
                break;
        }
        int total = divisor * times;
        Question math = Why.Divide(new Question { PromptKey = "q.division.ask", Picture = Picture.TextOf($"{total} ÷ {divisor} = ?"), TimeLimit = time }, total, divisor, times);
        // Every wrong choice stays close to the quotient, 1, 2 or 10 away from it; for a quotient
        // of 25 the pool is 26, 24, 35, 15 and 27.
        return Ask.WithNumbers(math, times, new[] { times + 1, times - 1, times + 10, times - 10, times + 2 }, 4, random);
    }
}
