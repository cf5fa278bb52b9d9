/*
 * Makes multiplication questions over sixteen levels: a product to find, or a missing factor at
 * levels 6 and 12. Levels 1 to 8 take one factor from the Tables row for the level and pair it
 * with a small number. Levels 9 to 16 go to Bigger, which draws both factors from the ranges and
 * time limit in the matching Big row. Wrong options come from neighbouring products and other
 * common slips.
 */
using System;

namespace DralaRia.MiniGames.Questions.Makers
{
    // Таблица умножения, а на старших уровнях – умножение больших чисел.
    // Задания двух видов: найти произведение и найти недостающий множитель.
    public sealed class TimesTablesMaker : QuestionMaker
    {
        // Таблицы, из которых берётся один из множителей, по уровням.
        private static readonly int[][] Tables =
        {
            new[] { 2, 5, 10 },
            new[] { 2, 3, 4, 5, 10 },
            new[] { 3, 4, 6 },
            new[] { 6, 7, 8, 9 },
            new[] { 2, 3, 4, 5, 6, 7, 8, 9 },
            new[] { 2, 3, 4, 5, 6, 7, 8, 9 },
            new[] { 11, 12 },
            new[] { 3, 4, 6, 7, 8, 9 }
        };

        // Границы двух множителей (от, до, от, до) и время на ответ.
        private static readonly int[][] Big =
        {
            new[] { 11, 19, 11, 19, 10 },
            new[] { 2, 9, 26, 99, 9 },
            new[] { 13, 29, 13, 29, 9 },
            new[] { 11, 19, 11, 19, 8 },
            new[] { 21, 49, 21, 49, 8 },
            new[] { 3, 9, 101, 999, 7 },
            new[] { 51, 99, 51, 99, 6 },
            new[] { 11, 99, 101, 999, 5 }
        };

        public override int Levels => 16;

        public override Question Make(int level, Random random)
        {
            if (level > 8)
                return Bigger(level, random);

            // Tables and Big are read at level − 1 and level − 9, so Make covers levels 1 to 16.
            int known = Ask.Pick(Tables[level - 1], random);
            // На 8-м уровне второй множитель двузначный.
            int other = level == 8 ? Ask.Between(random, 11, 25) : Ask.Between(random, 1, 10);
            // A coin flip decides whether the table number is written first or second.
            int left = random.Next(2) == 0 ? known : other;
            int right = left == known ? other : known;
            int result = left * right;

            // The time limit is 14 seconds at level 1 and drops by one per level to 7 at level 8,
            // the floor.
            Question question = new() { PromptKey = "q.times_tables.ask", TimeLimit = Math.Max(7, 15 - level) };

            if (level == 6)
            {
                question.Picture = Picture.TextOf($"{left} × ? = {result}");
                // For the missing factor, the wrong options are its neighbours, the shown factor
                // and half the product, which is rounded down by integer division.
                return Ask.WithNumbers(Why.MissingFactor(question, left, right, result),
                    right, new[] { right + 1, right - 1, left, result / 2 }, 4, random);
            }

            question.Picture = Picture.TextOf($"{left} × {right} = ?");
            // The wrong options are the neighbouring products in either factor, the product ±10,
            // and the sum that comes from adding instead of multiplying.
            int[] choices = { left * (right + 1), left * (right - 1), (left + 1) * right, (left - 1) * right, result + 10, result - 10, left + right };
            return Ask.WithNumbers(Why.Multiply(question, left, right), result, choices, level < 3 ? 3 : 4, random);
        }

        private static Question Bigger(int level, Random random)
        {
            int[] shape = Big[level - 9];
            int big = Ask.Between(random, shape[0], shape[1]);
            int each = Ask.Between(random, shape[2], shape[3]);
            // Swapping the factors lets either range appear on the left of the sign.
            if (random.Next(2) == 0) (big, each) = (each, big);
            int result = big * each;

            Question question = new() { PromptKey = "q.times_tables.ask", TimeLimit = shape[4] };

            if (level == 12)
            {
                question.Picture = Picture.TextOf($"{big} × ? = {result}");
                return Ask.WithNumbers(Why.MissingFactor(question, big, each, result),
                    each, new[] { each + 1, each - 1, each + 2, each - 2 }, 4, random);
            }

            question.Picture = Picture.TextOf($"{big} × {each} = ?");
            int[] choices = { big * (each + 1), big * (each - 1), (big + 1) * each, (big - 1) * each, result + 10, result - 10, result + 100, result - 100 };
            return Ask.WithNumbers(Why.Multiply(question, big, each), result, choices, 4, random);
        }
    }
}
