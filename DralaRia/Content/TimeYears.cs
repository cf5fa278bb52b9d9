using System;
using System.Globalization;

namespace DralaRia.Content
{
    /// <summary>
    /// The years a time machine counts, and the era each one is in: after Christ, before Christ,
    /// or millions of years ago. The year 0 and -10000 are no years.
    /// </summary>
    public static class TimeYears
    {
        private const int MillionsBase = 10000;

        /// <summary>
        /// -19999 is 9999 million years ago, the largest figure that still fits four digits.
        /// </summary>
        public const int Earliest = -19999;

        public const int Latest = 2999;

        public static bool IsValid(int year)
        {
            // Of the Earliest..Latest range, 0 and -10000 are refused because each has a figure of
            // 0.
            return year != 0 && year != -MillionsBase && year >= Earliest && year <= Latest;
        }

        public static TimeEra EraOf(int year)
        {
            // -10000 and earlier are millions of years ago, even though IsValid refuses -10000
            // itself.
            if (year <= -MillionsBase)
            {
                return TimeEra.MillionsAgo;
            }

            return year < 0 ? TimeEra.BeforeChrist : TimeEra.AfterChrist;
        }

        /// <summary>The figure the words say: 19 for -19 and for -10019.</summary>
        public static int Amount(int year)
        {
            switch (EraOf(year))
            {
                case TimeEra.MillionsAgo:
                    // For example, -10065 gives 65, meaning 65 million years.
                    return -year - MillionsBase;
                case TimeEra.BeforeChrist:
                    return -year;
                default:
                    return year;
            }
        }

        /// <summary>
        /// Back from the figure and its era to the year; 0 when the figure is not positive.
        /// </summary>
        public static int Compose(int amount, TimeEra era)
        {
            // A zero or negative figure gives 0, which IsValid refuses, so callers can find a bad
            // entry.
            if (amount <= 0)
            {
                return 0;
            }

            switch (era)
            {
                case TimeEra.BeforeChrist:
                    return -amount;
                case TimeEra.MillionsAgo:
                    return -MillionsBase - amount;
                default:
                    return amount;
            }
        }

        /// <summary>
        /// Four digits, for the number's own words and for the check that they are all written
        /// down somewhere.
        /// </summary>
        public static string Digits(int year)
        {
            // Padded to four digits: 65 gives "0065".
            return Amount(year).ToString("0000", CultureInfo.InvariantCulture);
        }

        /// <summary>The four digits as two pairs.</summary>
        public static string[] Pairs(int year)
        {
            var digits = Digits(year);
            return new[] { digits.Substring(0, 2), digits.Substring(2, 2) };
        }

        /// <summary>
        /// How a year is shown: the figure, put into the era's text before Christ and millions of
        /// years ago.
        /// </summary>
        public static string Label(int year, Func<string, string, string> format)
        {
            // Invariant culture keeps the figure free of group separators, so it matches Digits.
            var amount = Amount(year).ToString(CultureInfo.InvariantCulture);
            switch (EraOf(year))
            {
                case TimeEra.BeforeChrist:
                    return format("time.year.bc", amount);
                case TimeEra.MillionsAgo:
                    return format("time.year.ma", amount);
                default:
                    return amount;
            }
        }
    }
}
