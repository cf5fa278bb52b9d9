/*
 * Builds odd-one-out questions. Levels 1-4 lay out four or five token pictures that match in
 * colour or shape except at one random index. Levels 5-10 hand over to Numbers, which lists five
 * or six distinct numbers that share a property the odd one lacks. In both paths that random index
 * is the Answer. The Because arguments come from the same lists or numbers that built the options,
 * so the explanation names the values actually shown.
 */
using System;
using System.Collections.Generic;
using DralaRia.Learning;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// "Odd one out" — pictures that all belong together but one. Levels 1-4
    /// use shapes and colours; from level 5 on the pictures are numbers that
    /// share a property the odd one lacks.
    /// </summary>
    public sealed class OddOneMaker : QuestionMaker
    {
        public override int Levels
        {
            get
            {
                return 10;
            }
        }

        public override Question Make(int level, Random random)
        {
            string Color(int k) { return Ask.Key(Token.ColorKey(k)); }
            string Shape(int s) { return Ask.Key(Token.ShapeKey(s)); }

            if (level >= 5)
            {
                return Numbers(level, random);
            }

            int n = level <= 2 ? 4 : 5;
            int odd = random.Next(n);
            // Draws n + 1 distinct colours, so level 3 can give every piece a colour of its own,
            // and color[0] and color[1] always differ on levels 1 and 4.
            List<int> color = Ask.Distinct(random, 8, n + 1);
            List<int> shape = Ask.Distinct(random, 6, 6);
            List<Picture> options = new List<Picture>();

            for (int i = 0; i < n; i++)
            {
                int token;

                switch (level)
                {
                    case 1:
                        token = Token.Make(shape[0], i == odd ? color[1] : color[0], false);
                        break;

                    case 2:
                        token = Token.Make(i == odd ? shape[1] : shape[0], color[0], false);
                        break;

                    case 3:
                        // The odd one differs in shape while every piece has
                        // a colour of its own.
                        token = Token.Make(i == odd ? shape[1] : shape[0], color[i], false);
                        break;

                    default:
                        // Shape holds all six shapes in random order and n is at most 5, so every
                        // piece here has a different shape and only the colour marks the odd one.
                        token = Token.Make(shape[i % 6], i == odd ? color[1] : color[0], false);
                        break;
                }

                options.Add(Picture.TokensOf(token));
            }

            Question question = new Question
            {
                PromptKey = "q.odd_one.ask",
                OptionPictures = options,
                Answer = odd
            };

            switch (level)
            {
                case 1:
                    return question.Because("q.why.odd_one.color", Color(color[0]), Color(color[1]));

                case 2:
                    return question.Because("q.why.odd_one.shape", Shape(shape[0]), Shape(shape[1]));

                case 3:
                    return question.Because("q.why.odd_one.shape_mixed", Shape(shape[0]), Shape(shape[1]));

                default:
                    return question.Because("q.why.odd_one.color_mixed", Color(color[0]), Color(color[1]));
            }
        }

        // Levels 5-10: five numbers (six on the last level), all sharing a
        // property but one. Level 8 uses a non-prime among primes, level 9 a
        // non-square among squares.
        private static readonly int[] NotPrime = new int[] { 21, 27, 33, 39, 49, 51, 57, 63, 69, 77, 81, 87, 91, 93, 99 };
        private static readonly int[] Primes = new int[] { 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47, 53, 59, 61, 67, 71, 73, 79, 83, 89, 97 };

        private static Question Numbers(int level, Random random)
        {
            int n = level == 10 ? 6 : 5;
            int odd = random.Next(n);
            List<string> options = new List<string>();
            HashSet<int> used = new HashSet<int>();

            // 5: even numbers; 6 and 7: multiples of a small number; 8: primes;
            // 9: squares; 10: multiples of a larger number. The numbers stay
            // distinct.

            if (level == 8 || level == 9)
            {
                for (int k = 0; k < n; k++)
                {
                    int number;

                    if (level == 8)
                    {
                        number = k == odd ? Ask.Pick(NotPrime, random) : Ask.Pick(Primes, random);
                    }
                    else
                    {
                        int root = Ask.Between(random, 4, 20);
                        number = root * root;

                        if (k == odd)
                        {
                            // Neighbouring squares of roots 4 or more lie at least 7 apart, so a
                            // shift of one or two never lands on another square.
                            number += Ask.Pick(new int[] { -2, -1, 1, 2 }, random);
                        }
                    }

                    if (used.Add(number))
                    {
                        options.Add(number.ToString());
                    }
                    else
                    {
                        // A repeated number redoes the same index with a fresh draw, so the odd
                        // one stays at its index and every option text is distinct.
                        k--;
                    }
                }

                Question question = new Question
                {
                    PromptKey = "q.odd_one.numbers",
                    Options = options,
                    Answer = odd,
                    ChooseOnly = true,
                    TimeLimit = level == 8 ? 12 : 10,
                };

                int target = int.Parse(options[odd]);

                if (level == 8)
                {
                    // Trial division finds the smallest factor above 1 and stops at the target
                    // itself at the latest. For 91 it stops at 7, giving 7 and 13.
                    int divisor = 2;

                    while (target % divisor != 0)
                    {
                        divisor++;
                    }

                    return question.Because("q.why.odd_one.prime", target, divisor, target / divisor);
                }

                // Index 0 or 1, whichever is not the odd one, holds a true square, so rounding its
                // square root gives the exact root.
                int other = int.Parse(options[odd == 0 ? 1 : 0]);
                int otherRoot = (int)Math.Round(Math.Sqrt(other));
                // Takes the floor of the square root, and the two loops below correct any
                // floating-point error. For 50, below is 7, so 50 lies between 49 and 64.
                int below = (int)Math.Sqrt(target);

                while (below * below > target)
                {
                    below--;
                }

                while ((below + 1) * (below + 1) <= target)
                {
                    below++;
                }

                return question.Because("q.why.odd_one.square", otherRoot, other, target, below, below * below, below + 1, (below + 1) * (below + 1));
            }

            // The divisor the other numbers share: 2 on level 5, a small one
            // on 6 and 7, a larger one on 10.
            int shared = level == 7 ? Ask.Pick(new int[] { 4, 6, 7, 9 }, random)
                : level == 6 ? Ask.Pick(new int[] { 3, 5, 10 }, random)
                : level == 5 ? 2
                : Ask.Pick(new int[] { 11, 12, 13, 15, 17 }, random);

            int span = level <= 6 ? 12 : level == 7 ? 15 : 20;

            for (int k = 0; k < n; k++)
            {
                // On levels 5 and 6 the odd number is drawn from 1 to 60; on 7 and 10 it comes
                // from the same range as the multiples. Any draw that shared divides is rejected
                // and redrawn.
                int number = k == odd
                    ? Ask.Between(random, 1, level <= 6 ? 60 : shared * span)
                    : shared * Ask.Between(random, 1, span);

                if ((k != odd || number % shared != 0) && used.Add(number))
                {
                    options.Add(number.ToString());
                }
                else
                {
                    k--;
                }
            }

            // There is no limit on levels 5 and 6; the limit is 15 seconds on level 7 and 8 on
            // level 10.
            Question multiplesQuestion = new Question
            {
                PromptKey = "q.odd_one.numbers",
                Options = options,
                Answer = odd,
                ChooseOnly = true,
                TimeLimit = level <= 6 ? 0 : level == 7 ? 15 : 8
            };

            int oddNumber = int.Parse(options[odd]);

            if (shared == 2)
            {
                // On level 5 the odd number is odd, so integer division rounds its half down: 7
                // gives 3.
                return multiplesQuestion.Because("q.why.odd_one.even", oddNumber, oddNumber / 2);
            }

            // Explained with one number that shares the divisor and the odd
            // one's remainder.
            int multiple = int.Parse(options[odd == 0 ? 1 : 0]);

            // For shared 5, multiple 35 and odd number 37, the arguments are 5, 7, 35, 37, 7 and
            // 2.
            return multiplesQuestion.Because("q.why.odd_one.multiple", shared, multiple / shared, multiple, oddNumber, oddNumber / shared, oddNumber % shared);
        }
    }
}
