/*
 * Makes word problems whose numbers grow with the level. Make picks the operation and the numbers
 * for the level, fills a randomly chosen text for that operation with a named subject and the
 * numbers, attaches the matching explanation and builds numeric options. Levels 7 and 12 take a
 * separate money branch that works with a scale of 100. Clock sets the time limit.
 */
using System;

namespace DralaRia.MiniGames.Questions.Makers
{
    // Сюжетные задачи: "в магазине было 23 кочана, привезли ещё 4, сколько
    // кочанов стало?" К каждому виду действия – по четыре текста, а числа
    // растут от уровня к уровню.
    public sealed class WordProblemsMaker : QuestionMaker
    {
        public const int TextsPerKind = 4;
        public const int Names = 12;

        /// <summary>
        /// The level count is tied to Names, so there are 12 levels.
        /// </summary>
        public override int Levels => Names;

        public override Question Make(int level, Random random)
        {
            string prefix = "q.name.";
            int name = random.Next(Names);
            string subject = Ask.Key(prefix + name);
            // Only amount starts at 0, because only the two-step problems use it; every branch
            // sets the other three.
            int first, second, result, amount = 0;
            string kind;

            switch (level)
            {
                case 1: kind = "add"; first = Ask.Between(random, 2, 9); second = Ask.Between(random, 1, 9); result = first + second; break;
                case 2: kind = "sub"; first = Ask.Between(random, 8, 20); second = Ask.Between(random, 2, first - 1); result = first - second; break;
                // Subtraction keeps second at most first − 5, so the result is at least 5;
                // addition allows a second addend of up to 60.
                case 3: kind = random.Next(2) == 0 ? "add" : "sub"; first = Ask.Between(random, 20, 90); second = Ask.Between(random, 5, kind == "sub" ? first - 5 : 60); result = kind == "add" ? first + second : first - second; break;
                case 4: kind = "mul"; first = Ask.Between(random, 2, 9); second = Ask.Between(random, 2, 9); result = first * second; break;
                // The dividend is built as divisor × quotient, so the division is always exact.
                case 5: kind = "div"; second = Ask.Between(random, 2, 9); result = Ask.Between(random, 2, 9); first = second * result; break;
                // Two-step problems multiply and then subtract an amount below the product, so the
                // result is at least 1; levels 8 to 11 reuse Names, so the lower bounds there are
                // 12.
                case 6: kind = "two"; first = Ask.Between(random, 2, 6); second = Ask.Between(random, 3, 9); amount = Ask.Between(random, 1, first * second - 1); result = first * second - amount; break;
                case 8: kind = "two"; first = Ask.Between(random, 6, 15); second = Ask.Between(random, Names, 30); amount = Ask.Between(random, 1, first * second - 1); result = first * second - amount; break;
                case 9: kind = "mul"; first = Ask.Between(random, Names, 40); second = Ask.Between(random, Names, 40); result = first * second; break;
                case 10: kind = "div"; second = Ask.Between(random, 11, 30); result = Ask.Between(random, Names, 60); first = second * result; break;
                case 11: kind = "two"; first = Ask.Between(random, Names, 40); second = Ask.Between(random, Names, 40); amount = Ask.Between(random, 10, first * second - 1); result = first * second - amount; break;
                // Levels 7 and 12 land here. The price is a multiple of 5 on a scale of 100: 15 to
                // 150 with 2 to 5 items at level 7, and 105 to 995 with 3 to 9 items at level 12.
                default: kind = "money"; first = level == 7 ? Ask.Between(random, 2, 5) : Ask.Between(random, 3, 9); second = 5 * (level == 7 ? Ask.Between(random, 3, 30) : Ask.Between(random, 21, 199));
                    int total = first * second;
                    Question money = new() { PromptKey = "q.problem.money." + random.Next(4),
                        PromptArgs = new[] { subject, first.ToString(), Ask.Number(second, 100) },
                        TimeLimit = Clock(level) };
                    return Ask.WithNumbers(money.Because("q.why.money", first, Ask.Number(second, 100), Ask.Number(total, 100)),
                        total, new[] { total + second, total - second, first + second, total + 5, total - 5 }, 4, random, scale: 100);
            }

            // The wrong options are what the other operations would give, the result ±1 and ±10,
            // and the product without the subtraction.
            int[] problemChoices = { first + second, Math.Abs(first - second), first * second, result + 1,
                result - 1, result + 10, result - 10, first * second + amount };
            Question question = new()
            {
                PromptKey = "q.problem." + kind + "." + random.Next(TextsPerKind),
                PromptArgs = new[] { subject, first.ToString(), second.ToString(), amount.ToString() },
                TimeLimit = Clock(level)
            };

            // Picks the explanation that matches the operation; the default branch covers the
            // two-step kind, multiply then subtract.
            switch (kind)
            {
                case "add": Why.Add(question, first, second); break;
                case "sub": Why.Subtract(question, first, second); break;
                case "mul": Why.Multiply(question, first, second); break;
                case "div": Why.Divide(question, first, second, result); break;
                default: question.Because("q.why.mul_sub", first, second, amount, first * second, result); break;
            }

            return Ask.WithNumbers(question, result, problemChoices, level < 3 ? 3 : 4, random);
        }

        // На решение – столько, чтобы хватило подумать, но не хватило заглядывать
        // в тетрадь.
        private static double Clock(int level) => level <= 7 ? 0 : 30 - 4 * (level - 8);
    }
}
