/*
 * Makes "which is largest" questions. Each level draws candidates of one kind: whole numbers,
 * decimals, sums and products, negatives, fractions, or large numbers with one digit changed. It
 * keeps distinct candidates until it has two to four and marks the largest as the answer. Each
 * candidate's shown text and numeric value sit at the same index in two parallel lists. Explain
 * then uses both lists to choose an explanation key and, for worked levels, to write each value
 * out, with Hundredths and Approx padding the decimals.
 */
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

public sealed class CompareMaker : QuestionMaker
{
    public override int Levels => 13;

    public override Question Make(int level, Random random)
    {
        // The limit stays at 10 seconds through level 8, then drops 1.5 per level: 8.5 at level 9,
        // down to the 2.5 floor at level 13.
        Question question = new Question { PromptKey = "q.compare.ask", ShowChoicesWhenTyped = true, TimeLimit = level <= 8 ? 10 : Math.Max(2.5, 10 - 1.5 * (level - 8)) };
        List<string> options = new List<string>();
        List<double> values = new List<double>();
        int wanted = level >= 9 ? 4 : level >= 4 ? 3 : 2;
        // Level 9 changes one digit of this shared seven-digit base, so each of its options
        // differs from the base in a single place.
        int shift = Ask.Between(random, 1000000, 9999999);
        // The loop gives up after 200 draws, so the list can end shorter than wanted if distinct
        // candidates run out.
        for (int tries = 0; options.Count < wanted && tries++ < 200; )
        {
            double value;
            string text;
            switch (level)
            {
                case 1:
                    value = Ask.Between(random, 1, 20);
                    text = ((int)value).ToString();
                    break;
                case 2:
                    value = Ask.Between(random, 10, 99);
                    text = ((int)value).ToString();
                    break;
                case 3:
                    int[] digits = { Ask.Between(random, 1, 9), Ask.Between(random, 0, 9), Ask.Between(random, 0, 9) };
                    // For level 3, most later draws reuse the first option's digits, swapped, so
                    // the choices look alike. For example, 305 becomes 350; swapping the first two
                    // digits instead gives 035, whose leading zero is put back to give 335.
                    if (options.Count > 0 && tries < 20)
                    {
                        string other = options[0];
                        digits = new[] { other[0] - '0', other[2] - '0', other[1] - '0' };
                        if (random.Next(2) == 0) digits = new[] { other[1] - '0', other[0] - '0', other[2] - '0' };
                        if (digits[0] == 0) digits[0] = other[0] - '0';
                    }
                    value = digits[0] * 100 + digits[1] * 10 + digits[2];
                    text = ((int)value).ToString();
                    break;
                case 4:
                    value = Ask.Between(random, 1000, 9999);
                    text = ((int)value).ToString();
                    break;
                case 5:
                    // Half the draws are whole tenths (10, 20, ... hundredths), so tenths get
                    // compared against arbitrary hundredths.
                    int hundredths = random.Next(2) == 0 ? Ask.Between(random, 1, 9) * 10 : Ask.Between(random, 1, 99);
                    value = hundredths / 100d;
                    text = Ask.Number(hundredths, 100);
                    break;
                case 6:
                    int first = Ask.Between(random, 1, 9), second = Ask.Between(random, 1, 9);
                    bool multiply = random.Next(2) == 0;
                    value = multiply ? first * second : first + second;
                    text = first + (multiply ? " × " : " + ") + second;
                    break;
                case 7:
                    value = Ask.Between(random, -20, 20);
                    text = Ask.Number((int)value);
                    break;
                case 8:
                    int denominator = Ask.Between(random, 2, 10), numerator = Ask.Between(random, 1, denominator - 1);
                    value = numerator / (double)denominator;
                    text = Ask.Fraction(numerator, denominator);
                    break;
                case 9:
                    // Picks one of the six lowest digit places and replaces its digit. For base
                    // 4827153 at factor 100 the digit is 1, so drawing 6 adds 5 × 100, giving
                    // 4827653.
                    int factor = (int)Math.Pow(10, random.Next(6));
                    int now = (shift / factor) % 10;
                    int changed = shift + (Ask.Between(random, 0, 9) - now) * factor;
                    value = changed;
                    text = changed.ToString();
                    break;
                case 10:
                    int twoDigit = Ask.Between(random, 11, 29), oneDigit = Ask.Between(random, 3, 9);
                    value = twoDigit * oneDigit;
                    text = $"{twoDigit} × {oneDigit}";
                    break;
                case 11:
                    int den = Ask.Between(random, 5, 20), num = Ask.Between(random, 1, den - 1);
                    value = num / (double)den;
                    text = Ask.Fraction(num, den);
                    break;
                case 12:
                    int hth = Ask.Between(random, -999, 999);
                    value = hth / 100d;
                    text = Ask.Number(hth, 100);
                    break;
                default:
                    if (random.Next(2) == 0)
                    {
                        int d13 = Ask.Between(random, 3, 12), n13 = Ask.Between(random, 1, d13 - 1);
                        value = n13 / (double)d13;
                        text = Ask.Fraction(n13, d13);
                    }
                    else
                    {
                        int h13 = Ask.Between(random, 5, 95);
                        value = h13 / 100d;
                        text = Ask.Number(h13, 100);
                    }
                    break;
            }
            // Repeats are rejected by text and by value, so 2 × 3 and 3 + 3, both 6, cannot appear
            // together.
            if (!options.Contains(text) && !values.Exists(v => Math.Abs(v - value) < 1e-9)) { options.Add(text); values.Add(value); }
        }
        int best = 0;
        // The strict > keeps the first index of the largest value.
        for (int i = 1; i < values.Count; i++) if (values[i] > values[best]) best = i;
        question.Options = options;
        question.Answer = best;
        return Explain(question, level, options, values, best);
    }

    /// <summary>
    /// Chooses the explanation by level. Whole-number levels get a digit comparison, level 5 gets a
    /// padded decimal list, and levels 7 and 12 get the negatives key. Levels 6, 8, 10, 11 and 13
    /// get a worked list giving each option's value.
    /// </summary>
    private static Question Explain(Question question, int level, List<string> options, List<double> values, int best)
    {
        switch (level)
        {
            case 1: case 2: case 3: case 4: case 9:
                return question.Because("q.why.compare.figures", options[best]);
            case 5:
                return question.Because("q.why.compare.decimals", string.Join(" · ", options.ConvertAll(item => Hundredths(item))), options[best]);
            case 7: case 12:
                return question.Because("q.why.compare.negative", options[best]);
            default:
                List<string> via = new List<string>();
                for (int i = 0; i < options.Count; i++)
                {
                    string text = options[i];
                    // Fractions get their decimal from Approx, spaced expressions get their
                    // rounded result, and other texts are padded by Hundredths.
                    if (text.Contains("/")) via.Add(text + Approx(values[i]));
                    else if (text.Contains(" ")) via.Add(text + " = " + Ask.Number((int)Math.Round(values[i])));
                    else via.Add(Hundredths(text));
                }
                return question.Because("q.why.compare.worked", string.Join(" · ", via), options[best]);
        }
    }

    /// <summary>
    /// Adds a trailing zero only to text with exactly one digit after its comma, so 0,5 becomes
    /// 0,50 while 0,45 and 7 stay as they are.
    /// </summary>
    private static string Hundredths(string text)
    {
        int comma = text.IndexOf(',');
        if (comma < 0) return text;
        if (text.Length - comma - 1 != 1) return text;
        return text + "0";
    }

    /// <summary>
    /// Gives an exact two-place decimal when the value is whole hundredths, as for 1/4. Otherwise
    /// it rounds to thousandths, using = when that is exact (1/8 = 0,125) and ≈ when it is not (1/3
    /// ≈ 0,333).
    /// </summary>
    private static string Approx(double value)
    {
        double hundredths = value * 100;
        if (Math.Abs(hundredths - Math.Round(hundredths)) < 1e-9) return " = " + Hundredths(Ask.Number((int)Math.Round(hundredths), 100));
        int thousandths = (int)Math.Round(value * 1000);
        bool exact = Math.Abs(value * 1000 - thousandths) < 1e-9;
        return (exact ? " = " : " ≈ ") + (thousandths / 1000) + "," + (thousandths % 1000).ToString("000");
    }
}
