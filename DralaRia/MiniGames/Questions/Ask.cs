using System;
using System.Collections.Generic;
using System.Globalization;

namespace DralaRia.MiniGames.Questions
{
    /// <summary>
    /// Helpers for making batches of questions whose wrong answers are plausible rather than
    /// repeats of the right one, and for writing numbers and keys the way the questions need.
    /// </summary>
    public static class Ask
    {
        public static void Shuffle<T>(IList<T> list, Random random)
        {
            // This is a Fisher-Yates shuffle: each order is equally likely for a given Random.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }

        public static T Pick<T>(IReadOnlyList<T> list, Random random)
        {
            return list[random.Next(list.Count)];
        }

        public static int Between(Random random, int min, int max)
        {
            // The max is included: Between(r, 1, 6) gives 1 to 6.
            return random.Next(min, max + 1);
        }

        /// <summary>Distinct numbers of range(0, count), shuffled, cut to the count asked.</summary>
        public static List<int> Distinct(Random random, int count, int take)
        {
            var numbers = new List<int>();
            for (int i = 0; i < count; i++) numbers.Add(i);
            Shuffle(numbers, random);
            // Asking for more than count gives all count numbers, with no error.
            return numbers.GetRange(0, Math.Min(take, count));
        }

        /// <summary>Puts the right text among a shuffled lot of wrong ones, count options in all.</summary>
        public static Question WithTexts(this Question question, string right, IEnumerable<string> wrong, int count, Random random)
        {
            var options = new List<string> { right };
            foreach (string text in wrong)
            {
                // The option list stops at count, and it can end shorter when there are too few
                // distinct wrong texts.
                if (options.Count >= count) break;
                if (text != null && !options.Contains(text)) options.Add(text);
            }
            Shuffle(options, random);

            question.Options = options;
            // This is looked up after the shuffle, so Answer points at the right text wherever it
            // landed.
            question.Answer = options.IndexOf(right);
            return question;
        }

        public static Question WithFixedTexts(this Question question, int answer, params string[] options)
        {
            question.Options = new List<string>(options);
            question.Answer = answer;
            return question;
        }

        /// <summary>Puts the right number among numbers that could fool, each written as decimals need.</summary>
        public static Question WithNumbers(this Question question, int right, IEnumerable<int> tempting, int count, Random random, bool allowNegative = false, int scale = 1)
        {
            var pool = new List<int>();
            foreach (int value in tempting)
                if (value != right && !pool.Contains(value) && (allowNegative || value >= 0)) pool.Add(value);
            Shuffle(pool, random);

            // Neighbours right plus 1, right minus 1, and so on fill the pool up to count plus 2.
            // This stops after 1000 steps in case too few non-negative values exist.
            for (int step = 1; pool.Count < count + 2; step++)
            {
                foreach (int value in new[] { right + step, right - step })
                    if (!pool.Contains(value) && (allowNegative || value >= 0)) pool.Add(value);
                if (step > 1000) break;
            }

            var texts = new List<string>();
            foreach (int value in pool) texts.Add(Number(value, scale));

            return question.WithTexts(Number(right, scale), texts, count, random);
        }

        /// <summary>Puts the right picture among pictures of other things, count options in all.</summary>
        public static Question WithPictures(this Question question, Picture right, IEnumerable<Picture> wrong, int count, Random random)
        {
            var options = new List<Picture> { right };
            // Pictures are compared by signature, so a wrong picture that looks the same as the
            // right one is left out.
            var seen = new HashSet<string> { right.Signature() };
            foreach (Picture picture in wrong)
            {
                if (options.Count >= count) break;
                if (picture == null || !seen.Add(picture.Signature())) continue;
                options.Add(picture);
            }
            Shuffle(options, random);

            question.OptionPictures = options;
            // IndexOf compares references or Equals, so this relies on right itself being in the
            // list.
            question.Answer = options.IndexOf(right);
            return question;
        }

        /// <summary>
        /// Writes a number: whole numbers as they are, and decimals with a comma and without
        /// trailing zeros.
        /// </summary>
        public static string Number(int value, int scale = 1)
        {
            if (scale <= 1) return value.ToString(CultureInfo.InvariantCulture);
            // A scale of 100 or more gives two places, otherwise one. For example, 250 at scale
            // 100 gives "2.50", then "2.5", then "2,5".
            int places = scale >= 100 ? 2 : 1;
            string text = ((double) value / scale).ToString("F" + places, CultureInfo.InvariantCulture);
            // Trimming is done only when there is a point, so whole numbers keep their zeros: 300
            // at scale 100 gives "3".
            if (text.Contains(".")) text = text.TrimEnd('0').TrimEnd('.');
            return text.Replace('.', ',');
        }

        /// <summary>The way a fraction is written out loud and on the board: "1/4".</summary>
        public static string Fraction(int numerator, int denominator)
        {
            return numerator + "/" + denominator;
        }

        /// <summary>
        /// Marks a text as a key to be looked up in the game's language rather than shown as it is.
        /// </summary>
        public static string Key(string key)
        {
            return "@" + key;
        }

        public static int Gcd(int a, int b)
        {
            a = Math.Abs(a); b = Math.Abs(b);
            // This is Euclid's algorithm; Gcd(0, 0) is 0.
            while (b != 0) { int t = a % b; a = b; b = t; }
            return a;
        }
    }
}
