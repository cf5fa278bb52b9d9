/*
 * Makes timed mental arithmetic questions shown as a text picture such as "6 + 7 = ?". Make covers
 * levels 1 to 9 with one operation each, and Harder covers levels 10 to 18 with larger numbers and
 * chained steps. Each case chooses operand ranges that set its difficulty, records the explanation
 * through Why or a Because key, and passes the right number with near-miss distractors to
 * Ask.WithNumbers.
 */
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using System;

namespace DralaRia.MiniGames.Questions.Makers;

public sealed class QuickMathMaker : QuestionMaker
{
    public override int Levels => 18;

    public override Question Make(int level, Random random)
    {
        if (level > 9) return Harder(level, random);
        int a, b;
        string op;
        switch (level)
        {
            case 1: a = Ask.Between(random, 1, 5); b = Ask.Between(random, 1, 5); op = "+"; break;
            case 2: a = Ask.Between(random, 3, 10); b = Ask.Between(random, 1, a); op = "−"; break;
            // Because b starts at 11 − a, the sum is at least 11: a = 6 lets b be 5 to 9, giving
            // 11 to 15.
            case 3: a = Ask.Between(random, 5, 9); b = Ask.Between(random, 10 - a + 1, 9); op = "+"; break;
            // Because b is at least a − 9, the difference is at most 9: 13 minus 4 to 9.
            case 4: a = Ask.Between(random, 11, 18); b = Ask.Between(random, a - 9, 9); op = "−"; break;
            // The units come from 0 to 4 and 0 to 5, so their sum stays at most 9 and no carry
            // occurs, as in 34 + 25.
            case 5: a = 10 * Ask.Between(random, 1, 5) + Ask.Between(random, 0, 4); b = 10 * Ask.Between(random, 1, 4) + Ask.Between(random, 0, 5); op = "+"; break;
            case 6: a = Ask.Between(random, 15, 69); b = Ask.Between(random, 15, 29); op = "+"; break;
            // b stays at least 11 below a, keeping the result at 11 or more.
            case 7: a = Ask.Between(random, 40, 99); b = Ask.Between(random, 11, a - 11); op = "−"; break;
            case 8:
                b = Ask.Between(random, 2, 9);
                if (random.Next(2) == 0) { a = Ask.Between(random, 2, 9); op = "×"; }
                else { a = b * Ask.Between(random, 2, 9); op = "÷"; }
                break;
            default:
                int x = Ask.Between(random, 5, 30), y = Ask.Between(random, 2, 20);
                // middle stays below x + y, so the answer is at least 1; the first distractor adds
                // middle instead of subtracting it.
                int middle = Ask.Between(random, 2, Math.Min(x + y - 1, 25));
                int then = x + y - middle;
                Question via = new Question { PromptKey = "q.quick_math.ask", Picture = Picture.TextOf($"{x} + {y} − {middle} = ?"), TimeLimit = 12 };
                via.Because("q.why.add_sub", x, y, middle, x + y, then);
                return Ask.WithNumbers(via, then, new[] { x + y + middle, then + 1, then - 1, then + 10 }, 4, random);
        }
        int right = op == "+" ? a + b : op == "−" ? a - b : op == "×" ? a * b : a / b;
        // Distractors are off by 1, 2 or 10, plus the opposite operation: a − b for a sum and a +
        // b for the other three operations.
        int[] wrong = { right + 1, right - 1, right + 10, right - 10, op == "+" ? a - b : a + b, right + 2 };
        Question math = new Question { PromptKey = "q.quick_math.ask", Picture = Picture.TextOf($"{a} {op} {b} = ?"), TimeLimit = level < 5 ? 8 : 10 };
        if (op == "+") Why.Add(math, a, b);
        else if (op == "−") Why.Subtract(math, a, b);
        else if (op == "×") Why.Multiply(math, a, b);
        else Why.Divide(math, a, b, right);
        // Three options at levels 1 and 2, and four after that.
        return Ask.WithNumbers(math, right, wrong, level < 3 ? 3 : 4, random);
    }

    /// <summary>
    /// Each case sets only the problem text, the answer, the seconds and the explanation. The
    /// picture, time limit and seven distractors (1, 2, 10 and 100 off) are applied after the
    /// switch, so a new case needs just those four things.
    /// </summary>
    private static Question Harder(int level, Random random)
    {
        Question math = new Question { PromptKey = "q.quick_math.ask" };
        int right;
        string text;
        double seconds;
        switch (level)
        {
            case 10:
                int addA = Ask.Between(random, 47, 99), addB = Ask.Between(random, 47, 99);
                text = $"{addA} + {addB}";
                right = addA + addB;
                seconds = 8;
                Why.Add(math, addA, addB);
                break;
            case 11:
                int hundredA = Ask.Between(random, 101, 999), hundredB = Ask.Between(random, 101, 999);
                text = $"{hundredA} + {hundredB}";
                right = hundredA + hundredB;
                seconds = 9;
                Why.Add(math, hundredA, hundredB);
                break;
            case 12:
                int bigTimes = Ask.Between(random, 12, 19), smallTimes = Ask.Between(random, 3, 9);
                text = $"{bigTimes} × {smallTimes}";
                right = bigTimes * smallTimes;
                seconds = 8;
                Why.Multiply(math, bigTimes, smallTimes);
                break;
            case 13:
                int addC = Ask.Between(random, 21, 99), addD = Ask.Between(random, 21, 99);
                // minus stays below the sum, so the answer is positive.
                int minus = Ask.Between(random, 11, addC + addD - 1);
                text = $"{addC} + {addD} − {minus}";
                right = addC + addD - minus;
                seconds = 9;
                math.Because("q.why.add_sub", addC, addD, minus, addC + addD, right);
                break;
            case 14:
                // The subtrahend stays at least 11 below the minuend, keeping the difference at 11
                // or more.
                int minuendH = Ask.Between(random, 300, 999), subtrahendH = Ask.Between(random, 101, minuendH - 11);
                text = $"{minuendH} − {subtrahendH}";
                right = minuendH - subtrahendH;
                seconds = 8;
                Why.Subtract(math, minuendH, subtrahendH);
                break;
            case 15:
                int longTimes = Ask.Between(random, 13, 49), shortTimes = Ask.Between(random, 6, 9);
                text = $"{longTimes} × {shortTimes}";
                right = longTimes * shortTimes;
                seconds = 7;
                Why.Multiply(math, longTimes, shortTimes);
                break;
            case 16:
                int chainA = Ask.Between(random, 21, 99), chainB = Ask.Between(random, 21, 99);
                int chainM = Ask.Between(random, 11, chainA + chainB - 1);
                int chainN = Ask.Between(random, 11, 99);
                text = $"{chainA} + {chainB} − {chainM} + {chainN}";
                right = chainA + chainB - chainM + chainN;
                seconds = 8;
                // The running totals are passed as well: 40 + 50 − 30 + 20 gives 90 and 60 before
                // the result 80.
                math.Because("q.why.add_sub_add", chainA, chainB, chainM, chainN, chainA + chainB, chainA + chainB - chainM, right);
                break;
            case 17:
                int carryT = Ask.Between(random, 6, 19), carryF = Ask.Between(random, 6, 9);
                int carryA = Ask.Between(random, 11, 99);
                text = $"{carryT} × {carryF} + {carryA}";
                right = carryT * carryF + carryA;
                seconds = 7;
                math.Because("q.why.mul_add", carryT, carryF, carryA, carryT * carryF, right);
                break;
            default:
                // Level 18 gives four-digit sums with only 5 seconds.
                int sumX = Ask.Between(random, 1000, 9999), sumY = Ask.Between(random, 1000, 9999);
                text = $"{sumX} + {sumY}";
                right = sumX + sumY;
                seconds = 5;
                Why.Add(math, sumX, sumY);
                break;
        }
        math.Picture = Picture.TextOf($"{text} = ?");
        math.TimeLimit = seconds;
        return Ask.WithNumbers(math, right, new[] { right + 1, right - 1, right + 10, right - 10, right + 100, right - 100, right + 2 }, 4, random);
    }
}
