using System;

namespace DralaRia.MiniGames.Questions
{
    /// <summary>
    /// The reasons shown with a worked arithmetic question. Each helper attaches the key
    /// of an explanation and the numbers it is written with; the wording belongs to each
    /// language.
    /// </summary>
    public static class Why
    {
        public static Question Add(this Question question, int a, int b)
        {
            var sum = a + b;
            // The first example is 8 + 5: the 8 is made up to 10 with 2, 3 is left, and the sum is
            // 13.
            if (Math.Min(a, b) < 10)
            {
                /// Where the smaller number reaches past the next ten, the bigger one is
                /// made up to that ten first.
                var big = Math.Max(a, b);
                var small = Math.Min(a, b);
                var toTen = 10 - big % 10;
                // toTen < 10 leaves out a bigger number already on a ten, such as 20 + 7.
                if (small > toTen && toTen < 10)
                {
                    return question.Because("q.why.add.ten", a, b, big, toTen, big + toTen, small - toTen, sum);
                }
                /// Otherwise the smaller number is counted on from the bigger one.
                return question.Because("q.why.add.count", a, b, big, small, sum);
            }
            /// The second number is added in two steps: its leading part, then the rest.
            var lead = Lead(b);
            var units = b - lead;
            if (units > 0)
            {
                return question.Because("q.why.add.split", a, b, lead, a + lead, units, sum);
            }
            return question.Because("q.why.add.check", a, b, sum, sum - b);
        }

        public static Question Subtract(this Question question, int a, int b)
        {
            var drop = a - b;
            if (b < 10)
            {
                /// Where taking the number away crosses a ten, it is taken down to the
                /// ten first.
                var toTen = a % 10;
                if (a > 10 && b > toTen && toTen > 0)
                {
                    return question.Because("q.why.sub.ten", a, b, toTen, a - toTen, b - toTen, drop);
                }
                return question.Because("q.why.sub.count", a, b, drop);
            }
            var lead = Lead(b);
            var units = b - lead;
            if (units > 0)
            {
                return question.Because("q.why.sub.split", a, b, lead, a - lead, units, drop);
            }
            return question.Because("q.why.sub.check", a, b, drop, drop + b);
        }

        public static Question Multiply(this Question question, int a, int b)
        {
            var product = a * b;
            var bigger = Math.Max(a, b);
            var smaller = Math.Min(a, b);
            // The order of the checks matters: 1 x 10 is explained as times one, not times ten.
            if (smaller == 1)
            {
                return question.Because("q.why.mul.one", a, b, product, bigger);
            }
            if (smaller == 10 || bigger == 10)
            {
                /// The other number, taken ten times.
                var ten = smaller == 10 ? bigger : smaller;
                return question.Because("q.why.mul.ten", a, b, product, ten);
            }
            if (bigger < 10 && smaller <= 5)
            {
                /// A few times a small number is written out as a sum.
                var addends = new string[smaller];
                for (var i = 0; i < smaller; i++)
                {
                    addends[i] = bigger.ToString();
                }
                return question.Because("q.why.mul.add", a, b, string.Join(" + ", addends), product);
            }
            // For 8 x 7, 7 x 5 = 35, 7 x 3 = 21, and 35 + 21 = 56.
            if (bigger < 10)
            {
                /// Five times the smaller number, and then the rest of the bigger one.
                return question.Because("q.why.mul.five", a, b, smaller, bigger - 5, smaller * 5, smaller * (bigger - 5), product);
            }
            /// The bigger number split into its tens and its last digit.
            var part = bigger % 10;
            // For 4 x 23, 4 x 20 = 80, 4 x 3 = 12, and 80 + 12 = 92; 4 x 30 takes the zero reason
            // instead.
            var lower = bigger - part;
            if (part == 0)
            {
                return question.Because("q.why.mul.zero", a, b, smaller, bigger / 10, smaller * (bigger / 10), product);
            }
            return question.Because("q.why.mul.split", a, b, smaller, lower, part, smaller * lower, smaller * part, product);
        }

        /// <summary>The number's leading digit, followed by zeros: 300 for 336.</summary>
        private static int Lead(int number)
        {
            // unit grows to the place of the leading digit, such as 100 for 336.
            var unit = 1;
            while (number / unit >= 10)
            {
                unit *= 10;
            }
            return number - number % unit;
        }

        /// Division without a rest.
        public static Question Divide(this Question question, int a, int b, int q) =>
            question.Because("q.why.div", a, b, q);

        /// What a division with a rest is made of.
        public static Question DivideWithRest(this Question question, int a, int b, int q, int r) =>
            question.Because("q.why.div.rest", a, b, q, r, b * q);

        /// Why the missing factor of a product is what has to be written down.
        public static Question MissingFactor(this Question question, int a, int b, int product) =>
            question.Because("q.why.mul.missing", a, b, product);

        /// What a missing dividend is made of.
        public static Question MissingDividend(this Question question, int b, int q) =>
            question.Because("q.why.div.missing", b, q, b * q);
    }
}
