/*
 * Makes pizza-fraction questions over twelve levels. Make handles levels 1 to 7 (naming a shaded
 * part of a pie, picking the bigger of two pies, equivalent fractions, a fraction of a number, and
 * adding fractions with equal denominators) and hands levels 8 to 12 to Harder. Harder repeats
 * these kinds with larger numbers and a shrinking time limit, and ends with sums of unlike
 * fractions. Each branch draws its numbers, builds wrong answers from typical mistakes and
 * attaches an explanation before Ask.WithTexts or Ask.WithNumbers assemble the options.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
    // Доли на пицце: сначала части целого, потом две доли – с разными или с
    // одинаковыми знаменателями, затем дроби больше единицы.
    public sealed class FractionsMaker : QuestionMaker
    {
        public override int Levels => 12;

        public override Question Make(int level, Random random)
        {
            if (level > 7)
                return Harder(level, random);

            switch (level)
            {
                case 1: case 2: case 3:
                {
                    // Level 1 uses halves and quarters, level 2 thirds to fifths, and level 3
                    // sixths to tenths; the part is a proper part, between 1 and whole − 1.
                    int whole = Ask.Pick(level == 1 ? new[] { 2, 4 } : level == 2 ? new[] { 3, 4, 5 } : new[] { 6, 8, 10 }, random);
                    int part = Ask.Between(random, 1, whole - 1);
                    List<string> parts = new() { Ask.Fraction(whole - part, whole), Ask.Fraction(part, whole + 1), Ask.Fraction(part + 1, whole),
                        Ask.Fraction(part, whole - 1), Ask.Fraction(whole, part) };
                    Question simple = new() { PromptKey = "q.pizza.ask", Picture = Picture.Of(PictureKind.Pie, part, whole) };
                    // Level 1 offers 3 options and levels 2 and 3 offer 4.
                    return Ask.WithTexts(simple.Because("q.why.pizza.part", whole, part, Ask.Fraction(part, whole)),
                        Ask.Fraction(part, whole), parts, level == 1 ? 3 : 4, random);
                }

                case 4:
                {
                    // Знаменатели не больше 8, чтобы на пиццах можно было на
                    // глаз прикинуть, какая доля больше.
                    int a;
                    int b;
                    int oneLeft;
                    int oneRight;
                    // Compares the fractions by cross-multiplying and redraws on a tie, so the two
                    // pies never show equal amounts.
                    do
                    {
                        b = Ask.Between(random, 2, 8);
                        oneRight = Ask.Between(random, 2, 8);
                        a = Ask.Between(random, 1, b - 1);
                        oneLeft = Ask.Between(random, 1, oneRight - 1);
                    } while (a * oneRight == oneLeft * b);

                    Picture left = Picture.Of(PictureKind.Pie, a, b);
                    Picture right = Picture.Of(PictureKind.Pie, oneLeft, oneRight);
                    // Answer 0 means the left pie is bigger: 3/4 against 2/3 gives 3·3 = 9 > 2·4 =
                    // 8, so the answer is 0.
                    Question bigger = new() { PromptKey = "q.pizza.more", OptionPictures = new List<Picture> { left, right }, Answer = a * oneRight > oneLeft * b ? 0 : 1 };
                    return Fractions.Bigger(bigger, a, b, oneLeft, oneRight);
                }

                case 5:
                {
                    int b = Ask.Pick(new[] { 2, 3, 4, 5 }, random);
                    int a = Ask.Between(random, 1, b - 1);
                    // Numerator and denominator are both multiplied by scale, so 2/3 with scale 3
                    // becomes 6/9.
                    int scale = Ask.Between(random, 2, 4);
                    List<string> wrong = new()
                    {
                        Ask.Fraction(a * scale, b), Ask.Fraction(a, b * scale), Ask.Fraction(a + scale, b + scale),
                        Ask.Fraction(a * scale + 1, b * scale), Ask.Fraction(a * scale, b * scale + 1)
                    };
                    return Ask.WithTexts(new Question { PromptKey = "q.pizza.same", Picture = Picture.TextOf($"{Ask.Fraction(a, b)} = ?") }
                        .Because("q.why.pizza.same", scale, Ask.Fraction(a, b), Ask.Fraction(a * scale, b * scale)),
                        Ask.Fraction(a * scale, b * scale), wrong, 4, random);
                }

                case 6:
                {
                    int b = Ask.Pick(new[] { 2, 3, 4, 5, 10 }, random);
                    int a = Ask.Between(random, 1, b - 1);
                    // The total is a multiple of b, so total / b divides exactly: 3/5 of 20 is 20
                    // / 5 = 4 per part, times 3 gives 12.
                    int total = b * Ask.Between(random, 2, 10);
                    int onIt = a * (total / b);
                    return Ask.WithNumbers(new Question { PromptKey = "q.pizza.of", PromptArgs = new[] { Ask.Fraction(a, b), total.ToString() } }
                        .Because("q.why.pizza.of", Ask.Fraction(a, b), total, b, total / b, a, onIt),
                        onIt, new[] { total / b, total - onIt, onIt + total / b, total / a }, 4, random);
                }

                default: // 7
                {
                    int b = Ask.Pick(new[] { 4, 5, 6, 8, 10 }, random);
                    // Capping a at b − 2 leaves room for c of at least 1 while a + c stays below
                    // b, so the sum is always a proper fraction; for example 3/8 + 4/8 = 7/8.
                    int a = Ask.Between(random, 1, b - 2);
                    int c = Ask.Between(random, 1, b - 1 - a);
                    List<string> wrong = new()
                    {
                        Ask.Fraction(a + c, b + b), Ask.Fraction(a * c, b), Ask.Fraction(a + c + 1, b), Ask.Fraction(a + c, b + 1)
                    };
                    return Ask.WithTexts(new Question { PromptKey = "q.pizza.add", Picture = Picture.TextOf($"{Ask.Fraction(a, b)} + {Ask.Fraction(c, b)} = ?") }
                        .Because("q.why.pizza.add_same", b, a, c, a + c, Ask.Fraction(a + c, b)),
                        Ask.Fraction(a + c, b), wrong, 4, random);
                }
            }
        }

        private static Question Harder(int level, Random random)
        {
            // The time limit is 15 seconds at level 8 and drops by 1.5 per level, down to 9 at
            // level 12.
            double seconds = 15 - 1.5 * (level - 8);
            switch (level)
            {
                case 8:
                {
                    int a;
                    int b;
                    int smaller;
                    int scale;
                    do
                    {
                        b = Ask.Between(random, 6, 20);
                        scale = Ask.Between(random, 6, 20);
                        a = Ask.Between(random, 1, b - 1);
                        smaller = Ask.Between(random, 1, scale - 1);
                    } while (a * scale == smaller * b || 10 * Math.Abs(a * scale - smaller * b) >= b * scale);

                    Question more = new() { PromptKey = "q.pizza.more", OptionPictures = new List<Picture> { Picture.Of(PictureKind.Pie, a, b), Picture.Of(PictureKind.Pie, smaller, scale) }, TimeLimit = seconds };
                    more.Answer = a * scale > smaller * b ? 0 : 1;
                    return Fractions.Bigger(more, a, b, smaller, scale);
                }

                case 9:
                {
                    int b = Ask.Between(random, 3, 12);
                    int a = Ask.Between(random, 1, b - 1);
                    // Same as level 5, with denominators up to 12 and a factor from 3 to 12.
                    int k = Ask.Between(random, 3, 12);
                    List<string> wrong = new()
                    {
                        Ask.Fraction(a * k, b), Ask.Fraction(a, b * k), Ask.Fraction(a + k, b + k),
                        Ask.Fraction(a * k + 1, b * k), Ask.Fraction(a * k, b * k + 1)
                    };
                    return Ask.WithTexts(new Question { PromptKey = "q.pizza.same", Picture = Picture.TextOf($"{Ask.Fraction(a, b)} = ?"), TimeLimit = seconds }
                        .Because("q.why.pizza.same", k, Ask.Fraction(a, b), Ask.Fraction(a * k, b * k)),
                        Ask.Fraction(a * k, b * k), wrong, 4, random);
                }

                case 10:
                {
                    int b = Ask.Pick(new[] { 3, 4, 6, 7, 8, 9, 12 }, random);
                    int a = Ask.Between(random, 1, b - 1);
                    int size = Ask.Between(random, 11, 40);
                    // Building the total as b · size keeps the arithmetic exact, so a = 2, b = 3
                    // and size 15 give total 45 and an answer of 30.
                    int total = b * size;
                    int onIt = a * size;
                    return Ask.WithNumbers(new Question { PromptKey = "q.pizza.of", PromptArgs = new[] { Ask.Fraction(a, b), total.ToString() }, TimeLimit = seconds }
                        .Because("q.why.pizza.of", Ask.Fraction(a, b), total, b, size, a, onIt),
                        onIt, new[] { size, total - onIt, onIt + size, onIt - size, total / a }, 4, random);
                }

                default: // 11, 12
                {
                    int a;
                    int b;
                    int oneC;
                    int oneD;
                    int sum;
                    int denominator;
                    // The loop keeps distinct denominators, both addends in lowest terms, and a
                    // sum that is not a whole number. For example, 1/2 + 1/3 gives 5 over 6 with
                    // gcd 1, so 5/6, while 2/3 + 3/4 gives 17/12, a fraction greater than one.
                    do
                    {
                        b = Ask.Between(random, 2, level == 11 ? 9 : 15);
                        oneD = Ask.Between(random, 2, level == 11 ? 9 : 15);
                        a = Ask.Between(random, 1, b - 1);
                        oneC = Ask.Between(random, 1, oneD - 1);
                        sum = a * oneD + oneC * b;
                        denominator = b * oneD;
                        int known = Ask.Gcd(sum, denominator);
                        sum /= known;
                        denominator /= known;
                    } while (b == oneD || Ask.Gcd(a, b) != 1 || Ask.Gcd(oneC, oneD) != 1 || denominator == 1);

                    List<string> wrong = new();
                    // Wrong candidates are kept only when positive and not equal in value to the
                    // answer, which the cross product checks, and each is shown reduced.
                    foreach ((int n, int d) in new[] { (a + oneC, b + oneD), (sum + 1, denominator), (sum - 1, denominator),
                        (sum, denominator + 1), (a * oneC, b * oneD), (a + oneC, b * oneD), (sum + 2, denominator) })
                        if (n > 0 && d > 0 && n * denominator != sum * d)
                            wrong.Add(Simplest(n, d));
                    return Ask.WithTexts(Fractions.AddDifferent(
                        new Question { PromptKey = "q.pizza.add", Picture = Picture.TextOf($"{Ask.Fraction(a, b)} + {Ask.Fraction(oneC, oneD)} = ?"), TimeLimit = seconds },
                        a, b, oneC, oneD), Ask.Fraction(sum, denominator), wrong, 4, random);
                }
            }
        }

        /// <summary>
        /// Divides both terms by their gcd, so 4/6 becomes 2/3.
        /// </summary>
        private static string Simplest(int numerator, int denominator)
        {
            int known = Ask.Gcd(numerator, denominator);
            return Ask.Fraction(numerator / known, denominator / known);
        }
    }
}
