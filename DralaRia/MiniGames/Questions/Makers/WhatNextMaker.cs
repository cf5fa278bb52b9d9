/*
 * Builds a what-comes-next question at one of 14 levels. Levels below 6 build a row of tokens from
 * three shapes and three colours through a per-level position function, leave the last seat blank,
 * and offer the next token among pictured near misses. Levels 6 and up go to Numbers, which grows
 * a number row by a rule chosen per level and lets Rule read the explanation arguments from the
 * full row. Numbers then hides the last number and offers it among nearby values. Rule has to run
 * before the last value is overwritten, because it reads that value.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>
/// Ends a repeating row. The row is either tokens that repeat their colours, shapes and sizes,
/// or numbers that follow a rule. The pupil picks the next token for a token row. A number row
/// is shown as text and asks for the next number.
/// </summary>
public sealed class WhatNextMaker : QuestionMaker
{
    public override int Levels => 14;

    public override Question Make(int level, Random random)
    {
        if (level >= 6)
            return Numbers(level, random);

        // Only the first three of each are read. In the lowest levels colours[2] and shapes[2]
        // never enter the row, so misses built from them show something not yet seen.
        var colors = Ask.Distinct(random, 8, 3);
        var shapes = Ask.Distinct(random, 6, 3);
        // Level 4 and up show 8 tokens, which covers the 6-token cycle of level 4 and repeats each
        // mark of level 5 at least twice.
        int length = 6 + (level >= 4 ? 2 : 0);
        int[]? pattern = null;

        // Maps a position to a token, so the row, the answer at position length and the misses at
        // length ± 1 all follow one rule.
        Func<int, int> token;

        switch (level)
        {
            case 1: token = i => Token.Make(shapes[0], colors[i % 2], false); break;                   // red, blue, red, blue
            case 2: token = i => Token.Make(shapes[0], colors[i % 3], false); break;                   // red, blue, green, red...
            // pattern is set only here, which is why the level 3 explanation can use it with !.
            case 3: pattern = random.Next(2) == 0 ? new[] { 0, 0, 1 } : new[] { 0, 1, 1 };
                token = i => Token.Make(shapes[(pattern)[i % 3]], colors[0], false); break;            // circle-circle-square...
            case 4: token = i => Token.Make(shapes[i % 2], colors[i % 3], false); break;               // two marks, three colours
            // Shape repeats every 3, colour every 2 and size every 4 (two big, then two small), so
            // the whole token repeats only every 12.
            default: token = i => Token.Make(shapes[i % 3], colors[i % 2], i % 4 >= 2); break;         // both marks, a size pair each
        }

        string Color(int m) => Ask.Key(Token.ColorKey(m));
        string Shape(int s) => Ask.Key(Token.ShapeKey(s));

        var tokens = new int[length + 1];

        for (int i = 0; i < length; i++) tokens[i] = token(i);

        tokens[length] = -1; // The blank seat the pupil fills.

        // Example at level 2 with length 6: the row is colours 0, 1, 2, 0, 1, 2, so next is colour
        // 0.
        int next = token(length);

        string why;
        object[] args;

        switch (level)
        {
            case 1:
                why = "q.why.what_next.colors2"; args = new object[] { Color(colors[0]), Color(colors[1]), Color(Token.ColorOf(next)) }; break;
            case 2:
                why = "q.why.what_next.colors3"; args = new object[] { Color(colors[0]), Color(colors[1]), Color(colors[2]), Color(Token.ColorOf(next)) }; break;
            case 3:
                why = "q.why.what_next.shapes"; args = new object[] { Shape(shapes[pattern![0]]), Shape(shapes[pattern![1]]), Shape(shapes[pattern![2]]), Shape(Token.ShapeOf(next)) }; break;
            case 4:
                why = "q.why.what_next.both"; args = new object[] { Shape(shapes[0]), Shape(shapes[1]), Color(colors[0]), Color(colors[1]), Color(colors[2]), Shape(Token.ShapeOf(next)), Color(Token.ColorOf(next)) }; break;
            default:
                why = "q.why.what_next.three"; args = new object[] { Shape(shapes[0]), Shape(shapes[1]), Shape(shapes[2]), Color(colors[0]), Color(colors[1]), Shape(Token.ShapeOf(next)), Color(Token.ColorOf(next)), Ask.Key(Token.IsSmall(next) ? "q.why.what_next.small" : "q.why.what_next.big") }; break;
        }

        // Near misses: the token after next, the one before, another colour, another shape, or the other size.
        var seen = new List<Picture>
        {
            Picture.TokensOf(token(length + 1)),
            Picture.TokensOf(token(length - 1)),
            Picture.TokensOf(Token.Make(Token.ShapeOf(next), colors[2], Token.IsSmall(next))),
            Picture.TokensOf(Token.Make(shapes[2], Token.ColorOf(next), Token.IsSmall(next))),
            Picture.TokensOf(Token.Make(Token.ShapeOf(next), Token.ColorOf(next), !Token.IsSmall(next))),
        };

        var q = new Question { PromptKey = "q.what_next.ask", Picture = Picture.TokensOf(tokens) }.Because(why, args);

        // Passes 3 as the count argument at level 1 and 4 above it.
        return Ask.WithPictures(q, Picture.TokensOf(next), seen, level == 1 ? 3 : 4, random);
    }

    private static Question Numbers(int level, Random random)
    {
        // Levels 6 to 8 build 6 numbers and levels 9 and up build 7. The last one is always the
        // one hidden.
        var numbers = new List<int>();
        string why;
        int a = 0, b = 0;

        switch (level)
        {
            case 6:
                int step = Ask.Between(random, 2, 5), start = Ask.Between(random, 1, 10);

                // Example: start 3, step 4 gives 3, 7, 11, 15, 19, 23.
                for (int i = 0; i < 6; i++) numbers.Add(start + step * i);

                why = "add"; a = step;
                break;

            case 7:
                int kind = random.Next(3);
                int pace = Ask.Between(random, 1, 5);

                // Example: pace 3 doubles to 3, 6, 12, 24, 48, 96.
                if (kind == 0) { for (int i = 0; i < 6; i++) numbers.Add(pace << i); why = "double"; }
                else if (kind == 1)
                {
                    // Seven taken off each time.
                    for (int i = 0, take = 60 + Ask.Between(random, 0, 20); i < 6; i++, take -= 7) numbers.Add(take);

                    why = "sub"; a = 7;
                }
                else
                {
                    int through = Ask.Between(random, 1, 3), off = Ask.Between(random, 4, 6);

                    // The pre-increment makes the first gap through and the next off, alternating.
                    // Example: pace 2, through 1, off 5 gives 2, 3, 8, 9, 14, 15.
                    for (int i = 0, n = pace; i < 6; n += (++i % 2 == 1 ? through : off)) numbers.Add(n);

                    why = "turns"; a = through; b = off;
                }
                break;

            case 8:
                int series = random.Next(3);

                if (series == 0)
                {
                    // Each new number is the sum of the two before it.
                    int b1 = 1, b2 = Ask.Between(random, 1, 3);

                    // b1 takes the old b2 after b2 becomes the sum. With b2 = 2 the row is 1, 2,
                    // 3, 5, 8, 13.
                    for (int i = 0; i < 6; i++) { numbers.Add(b1); b2 = b1 + b2; b1 = b2 - b1; }

                    why = "two";
                }
                else if (series == 1) { for (int i = 1; i <= 6; i++) numbers.Add(i * i); why = "squares"; }
                else
                {
                    // The gap itself widens by one each footstep.
                    int i = 0, more = Ask.Between(random, 1, 5);

                    // The gaps are 1, 2, 3, 4, 5, so starting from 4 the row is 4, 5, 7, 10, 14,
                    // 19.
                    while (i < 6) { numbers.Add(more); more += ++i; }

                    why = "grow"; a = 1;
                }
                break;

            case 9:
                int first = Ask.Between(random, 1, 20), gap = Ask.Between(random, 1, 6), pluck = Ask.Between(random, 2, 5);

                // Gaps start at gap and widen by pluck each time. Example: first 1, gap 2, pluck 3
                // gives 1, 3, 8, 16, 27, 41, 58.
                for (int i = 0, n = first, grow = gap; i < 7; n += grow, grow += pluck, i++) numbers.Add(n);

                why = "grow"; a = pluck;
                break;

            case 10:
                int evens = Ask.Between(random, 1, 30), odds = Ask.Between(random, 1, 30);
                int stepEven = Ask.Between(random, 2, 9), stepOdd = Ask.Between(random, 2, 9);

                // The two steps are forced apart so the interleaved rows differ, with 9 wrapping
                // to 2.
                if (stepEven == stepOdd) stepOdd = stepEven == 9 ? 2 : stepEven + 1;

                // Even positions 0, 2, 4, 6 follow one row and odd positions the other, so the
                // hidden seventh number is on the even row.
                for (int i = 0; i < 7; i++) numbers.Add(i % 2 == 0 ? evens + stepEven * (i / 2) : odds + stepOdd * (i / 2));

                why = "mixed"; a = stepEven; b = stepOdd;
                break;

            case 11:
                int start3 = Ask.Between(random, 2, 5), times = Ask.Between(random, 2, 3);
                // then = 0 gives plain multiplying. Negative and positive values pick the _sub and
                // _add explanations, with Math.Abs as the size shown.
                int then = Ask.Between(random, -1, 3);

                // Example: start 2, times 2, then 1 gives 2, 5, 11, 23, 47, 95, 191.
                for (int n = start3, i = 0; i < 7; i++, n = n * times + then) numbers.Add(n);

                why = then > 0 ? "mul_add" : then < 0 ? "mul_sub" : "mul"; a = times; b = Math.Abs(then);
                break;

            case 12:
                for (int i = 0; i < 3; i++) numbers.Add(Ask.Between(random, 1, 4));
                // Each number after the first three is the sum of the three before it, so 1, 2, 3
                // continues 6, 11, 20, 37.
                for (int i = 3; i < 7; i++) numbers.Add(numbers[i - 1] + numbers[i - 2] + numbers[i - 3]);

                why = "sum3";
                break;

            case 13:
                int add = Ask.Between(random, 1, 6), plus = Ask.Between(random, 1, 6), factor = Ask.Between(random, 2, 3);

                // Adding and multiplying alternate. Example: add 2, plus 3, factor 2 gives 2, 5,
                // 10, 13, 26, 29, 58.
                for (int i = 0, n = add; i < 7; n = ++i % 2 == 1 ? n + plus : n * factor) numbers.Add(n);

                why = "add_mul"; a = plus; b = factor;
                break;

            default: // Cubes.
                int root = Ask.Between(random, 1, 4);

                // Example: root 2 gives the cubes 8 up to 512.
                for (int i = 0; i < 7; i++) numbers.Add((root + i) * (root + i) * (root + i));

                why = "cubes"; a = root;
                break;
        }

        // Rule reads the complete row here, before the last value is replaced.
        var args = Rule(why, numbers, a, b);

        int last = numbers.Count - 1, answer = numbers[last];
        // int.MinValue marks the hidden seat, which prints as "?".
        numbers[last] = int.MinValue;

        var shown = new List<string>();
        // Below, lastStep is the gap between the last two shown numbers. The clock is 30 at level
        // 9 and drops by 4 a level to 10 at level 14.
        foreach (int n in numbers) shown.Add(n == int.MinValue ? "?" : n.ToString());

        // Close misses: the last step added on again, and numbers next to the answer.
        int lastStep = numbers[last - 1] - numbers[last - 2];

        // Up to level 8 there is no clock; from 9 up the answer is picked against a shrinking clock.
        return Ask.WithNumbers(new Question { PromptKey = "q.what_next.ask", Picture = Picture.TextOf(string.Join(", ", shown)), TimeLimit = level <= 8 ? 0 : 30 - 4 * (level - 9), ChooseOnly = level > 8 }
                .Because("q.why.what_next." + why, args),
            answer, new[] { numbers[last - 1] + lastStep, answer + 1, answer - 1, answer + lastStep, numbers[last - 1] + 1 }, 4, random);
    }

    /// <summary>
    /// Turns the full row into the argument list for its explanation key. x and y are the level's a
    /// and b, and most cases show the last two numbers.
    /// </summary>
    private static object[] Rule(string why, List<int> s, int x, int y)
    {
        int n = s.Count, last = s[n - 1], before = s[n - 2];

        switch (why)
        {
            case "add":
            case "sub": return new object[] { x, before, last };
            case "double": return new object[] { before, last };
            case "turns": return new object[] { x, y, before, last };
            case "two": return new object[] { s[n - 3], before, last };
            // Squares run from 1 to n squared, so n is the root of the last one, e.g. 6 and 36.
            case "squares": return new object[] { n, last };
            // Lists the first three gaps and the last one. Example: 4, 5, 7, 10, 14, 19 gives 1,
            // 2, 3 and 5.
            case "grow": return new object[] { x, s[1] - s[0], s[2] - s[1], s[3] - s[2], last - before, before, last };
            // s[6], the last number, continues the even row s[0], s[2], s[4] by x.
            case "mixed": return new object[] { s[0], s[2], s[4], x, s[1], s[3], s[5], y, last };
            case "mul_add":
            case "mul_sub": return new object[] { x, y, before, last };
            case "mul": return new object[] { x, before, last };
            case "sum3": return new object[] { s[n - 4], s[n - 3], before, last };
            case "add_mul": return new object[] { x, y, before, last };
            default: // cubes
                // The row runs from root x for n numbers, so the last root is x + n - 1. Example:
                // x 2 and n 7 give 8 and 512.
                int lastRoot = x + n - 1;

                return new object[] { x, s[0], lastRoot, last };
        }
    }
}
