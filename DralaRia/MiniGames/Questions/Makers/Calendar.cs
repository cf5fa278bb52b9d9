namespace DralaRia.MiniGames.Questions.Makers
{
    using System;
    using System.Collections.Generic;
    using DralaRia.MiniGames.Definitions;

    /// <summary>
    /// Where months and days go, so nobody writes the wraparound by hand.
    /// </summary>
    public static class Calendar
    {
        public static readonly int[] MonthDays = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

        public static int AddMonths(int month, int months)
        {
            // The added 12 keeps a negative sum in range: AddMonths(1, -1) is ((0 - 1) % 12 + 12)
            // % 12 + 1 = 12.
            return ((month - 1 + months) % 12 + 12) % 12 + 1;
        }

        /// <summary>Which season a month is in: 0 = spring, 1 = summer, 2 = autumn, 3 = winter.</summary>
        public static int Season(int month)
        {
            if (month >= 3 && month <= 5) return 0;
            if (month >= 6 && month <= 8) return 1;
            // December, January and February, and anything outside 1 to 12, count as winter.
            return month >= 9 && month <= 11 ? 2 : 3;
        }

        /// <summary>Whether a plant may go in or come out in that month. A window that runs over the new year says so.</summary>
        public static bool InWindow(Crop crop, int month)
        {
            // From 11 to To 2 is a window over the new year: November, December, January and
            // February are in.
            return crop.From <= crop.To ? month >= crop.From && month <= crop.To : month >= crop.From || month <= crop.To;
        }

        /// <summary>
        /// The date that many days after a day, month by month, for months that do not all have 30.
        /// </summary>
        public static (int Day, int Month) AddDays(int day, int month, int days, Func<int, int> monthDays = null)
        {
            // The lengths have no leap year; February is always 28 unless a function is passed in.
            Func<int, int> lengths = monthDays ?? (m => MonthDays[m - 1]);
            day += days;
            // From 25 January plus 10 days: 35 is more than 31, so the result is 4 February.
            while (day > lengths(month)) { day -= lengths(month); month = AddMonths(month, 1); }
            // Negative days walk back: 1 March minus 1 day gives 0, so February is taken and 0 +
            // 28 = 28 February.
            while (day < 1) { month = AddMonths(month, -1); day += lengths(month); }
            return (day, month);
        }

        public static string Date(SkillGameContent content, int day, int month)
        {
            // Without a full set of twelve date month names, the plain month names are used.
            var months = content.DateMonths.Count == 12 ? content.DateMonths : content.Months;
            return string.Format(content.DateFormat, day, months[month - 1]);
        }

        /// <summary>
        /// Sets the options for a date question and accepts the date being said back any way people say it.
        /// </summary>
        public static Question DateAnswer(this Question question, SkillGameContent content, (int day, int month) right, IEnumerable<(int day, int month)> tempting, Random random)
        {
            List<string> dates = new List<string>();
            foreach ((int day, int month) in tempting)
            {
                // A tempting date equal to the answer is dropped so it does not appear twice.
                if (day == right.day && month == right.month) continue;
                // Dates that do not exist, like 31 April, are left out, but the month is still
                // used as an index and must be 1 to 12.
                if (day >= 1 && day <= MonthDays[month - 1]) dates.Add(Date(content, day, month));
            }
            foreach (int shift in new[] { -1, 1, 7 })
            {
                (int day, int month) = AddDays(right.day, right.month, shift);
                dates.Add(Date(content, day, month));
            }
            Ask.WithTexts(question, Date(content, right.day, right.month), dates, 4, random);
            question.Accept.Add(right.day + " " + content.Months[right.month - 1]);
            // Numeric forms are written without leading zeros, so "5/3" is taken and "05/03" is
            // not.
            question.Accept.Add(right.day + "/" + right.month);
            question.Accept.Add(right.day + "-" + right.month);
            return question;
        }

        /// <summary>The month as name and length.</summary>
        public static Picture DaysLine(SkillGameContent content, int month)
        {
            return Facts.Line("q.month.days", Capital(content.Months[month - 1]), MonthDays[month - 1].ToString());
        }

        public static string Capital(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }
    }
}
