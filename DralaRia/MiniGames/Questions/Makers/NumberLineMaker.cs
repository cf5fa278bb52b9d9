/*
 * Makes number-line questions: a line is drawn from min to max with short and long marks, one
 * point is marked on it, and the player names its value. A per-level table fixes the range, the
 * mark spacing, the label scale and the step at which the point may sit. Lines.Explain then writes
 * the explanation, by reading the point off a long mark, counting short marks, or naming a
 * fraction of a short mark.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
    // На числовой прямой с делениями отмечена точка; нужно назвать её значение.
    public sealed class NumberLineMaker : QuestionMaker
    {
        public override int Levels => 12;

        public override Question Make(int level, Random random)
        {
            // min, max, короткое деление, длинное деление, множитель подписи, шаг метки
            int[] shape = level switch
            {
                1 => new[] {  0,    10,   1,   1,   1,   1 },
                2 => new[] {  0,    20,   1,   5,   1,   1 },
                3 => new[] {  0,   100,  10,  10,   1,   5 },
                4 => new[] {  0,   100,  10,  50,   1,   1 },
                5 => new[] {  0,  1000,  100, 500,  1,  50 },
                6 => new[] {  -10,  10,   1,   5,   1,   1 },
                7 => new[] {  0,    10,   1,  10,  10,   1 },
                8 => new[] {  0,    30,   1,  10,  10,   1 },
                9 => new[] {  -50,  50,  10,  50,   1,   5 },
                10 => new[] {  0,  1000, 100, 500,  1,  10 },
                11 => new[] {  0,   100,  10,  50,  10,   1 },
                _ => new[] { -1000, 1000, 100, 500, 1,  5 }
            };
            int min = shape[0];
            int max = shape[1];
            int step = shape[5];
            // Random.Next excludes its upper bound, so the point never lands on min or max: at
            // level 3, (100 − 0) / 5 = 20 gives a multiple of 5 from 5 to 95.
            int value = min + step * random.Next(1, (max - min) / step);

            Picture line = new() { Kind = PictureKind.NumberLine, Values = new[] { min, max, value, shape[2], shape[3] }, Scale = shape[4] };
            // Near misses are one short mark or one or two steps off, and max − value + min is the
            // mirror point, so 3 on a 0 to 10 line gives 7.
            List<int> choices = new()
            {
                value + shape[2], value - shape[2], value + step, value - step,
                value + 2 * step, max - value + min
            };

            // Levels 9 to 12 get 12, 10, 8 and 6 seconds; levels 1 and 2 offer 3 options and later
            // levels offer 4.
            return Ask.WithNumbers(Lines.Explain(new Question
            {
                PromptKey = "q.number_line.ask",
                Picture = line,
                TimeLimit = level > 8 ? 12 - 2 * (level - 9) : 0
            }, min, value, shape[2], shape[3], shape[4]),
                value, choices, level < 3 ? 3 : 4, random, allowNegative: min < 0, scale: shape[4]);
        }
    }
}

namespace DralaRia.MiniGames.Questions.Makers
{
    // Объяснение ответа: как найти отмеченное число по делениям прямой.
    internal static class Lines
    {
        public static Question Explain(Question question, int min, int marker, int tick, int label, int scale)
        {
            string n(int value) => Ask.Number(value, scale);

            // Finds the long mark at or below the point. Flooring keeps this right for negative
            // offsets: with min −10, long marks every 5 and the point at −3, 7 / 5 floors to 1,
            // which gives −5.
            int below = min + (int)Math.Floor((double)(marker - min) / label) * label;

            if (marker == below)
                return question.Because("q.why.line.on", n(marker));

            if ((marker - below) % tick == 0)
            {
                // The point lies a whole number of short marks past the long mark: with long marks
                // every 5, short marks every 1 and the point at 13, it is 3 marks past 10.
                int down = (marker - below) / tick;
                return question.Because("q.why.line.marks", n(tick), n(below), down, n(down * tick), n(marker));
            }

            // Между отметками: это доли тика, а не целые числа.
            int start = min + (int)Math.Floor((double)(marker - min) / tick) * tick;
            int remainder = marker - start;
            // With short marks every 10 and the point at 35, start is 30 and the remainder is 5,
            // and gcd 5 reduces 5/10 to 1/2 of a mark.
            int divisor = Ask.Gcd(remainder, tick);
            return question.Because("q.why.line.between", n(tick), n(start), n(start + tick),
                Ask.Fraction(remainder / divisor, tick / divisor), n(marker));
        }
    }
}
