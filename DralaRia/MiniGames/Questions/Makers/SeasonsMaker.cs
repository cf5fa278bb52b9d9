namespace DralaRia.MiniGames.Questions.Makers
{
    using System;
    using System.Collections.Generic;
    using DralaRia.MiniGames.Definitions;

    /// <summary>
    /// Questions about months, seasons and when crops go in and come out. Twelve months wrap
    /// around, so a crop that takes twelve months goes in and comes out the same month.
    /// Which months a crop fits in is written down with the crop.
    /// </summary>
    public sealed class SeasonsMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        public SeasonsMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => 8;

        /// <summary>
        /// Months are 1 to 12; the list is read at index month - 1.
        /// </summary>
        private string Month(int month) => _content.Months[month - 1];

        private Picture TakesLine(Crop crop)
        {
            return Facts.Line("q.crop.line.takes", Calendar.Capital(crop.Name), crop.Months.ToString());
        }

        /// <summary>“Zomer tomaat: van april tot september (6 maanden)” — the months it fits in, plain, not as a count down.</summary>
        private Picture CropLine(Crop crop)
        {
            return Facts.Line(crop.Months == 1 ? "q.crop.line.one" : "q.crop.line",
                Calendar.Capital(crop.Name), Month(crop.From), Month(crop.To), crop.Months.ToString());
        }

        private List<int> WindowMonths(Crop crop)
        {
            List<int> months = new List<int>();
            for (int month = 1; month <= 12; month++)
                if (Calendar.InWindow(crop, month)) months.Add(month);
            return months;
        }

        private List<string> MonthsNear(int right, params int[] tempting)
        {
            List<string> months = new List<string>();
            // AddMonths with 0 turns a month of 0 or 13 back into 12 or 1.
            foreach (int month in tempting) months.Add(Month(Calendar.AddMonths(month, 0)));
            foreach (int shift in new[] { 1, -1, 2, -2 })
                months.Add(Month(Calendar.AddMonths(right, shift)));
            return months;
        }

        /// <summary>“maart → apr → mei → jun” — the months a crop passes, whichever way it goes.</summary>
        private string Steps(int from, int months)
        {
            List<string> list = new List<string> { Month(from) };
            for (int step = 1; step <= Math.Abs(months); step++)
                list.Add(Month(Calendar.AddMonths(from, Math.Sign(months) * step)));
            return string.Join(" → ", list);
        }

        private static int[] SeasonMonths(int season)
        {
            // 3 is winter.
            return season == 3
                ? new[] { 12, 1, 2 }
                : new[] { 3 * season + 3, 3 * season + 4, 3 * season + 5 };
        }

        /// <summary>How many months apart two months are, whichever way round the year is shorter.</summary>
        private static int Near(int month, int other)
        {
            // Months 1 and 12 are 1 apart, not 11.
            return Math.Min((month - other + 12) % 12, (other - month + 12) % 12);
        }

        /// <summary>
        /// Months that are wrong about <em>when</em> a crop goes in: the nearest other months it
        /// fits in, then months near the planting month.
        /// </summary>
        private List<string> PlantMonthsWrong(Crop crop, int plant, int harvest)
        {
            List<string> wrong = new List<string>();
            List<int> window = WindowMonths(crop);
            // The right planting month is taken out so it never shows as a wrong option.
            window.Remove(plant);
            window.Sort((x, y) => Near(x, plant).CompareTo(Near(y, plant)));
            foreach (int month in window.GetRange(0, Math.Min(2, window.Count))) wrong.Add(Month(month));
            // Tempting months: the harvest month, a month one growing time after the harvest, and
            // months one or two either side of planting.
            wrong.AddRange(MonthsNear(plant, harvest, Calendar.AddMonths(harvest, crop.Months)));
            return wrong;
        }

        public override Question Make(int level, Random random)
        {
            // Level 1 asks the season of a month, 2 which crop fits a month, 3 and 4 when a crop
            // comes out and in which season, 5 and 6 when to plant or harvest, 7 counts days,
            // 8 looks at a second crop after the first.
            int difficulty = new[] { 0, 1, 4, 2, 3, 5, 6, 7, 8 }[level];
            int seconds = level == 8 ? 60 : level == 7 ? 60 : 0;
            List<Picture> rain = new List<Picture> { Facts.Line("q.season.rule.1"), Facts.Line("q.season.rule.2") };
            // Each continue below draws a new crop and month; this loops forever if no crop in the
            // content can meet a case's conditions.
            while (true)
            {
                Crop crop = Ask.Pick(_content.Crops, random);
                int plant = Ask.Pick(WindowMonths(crop), random);
                int harvest = Calendar.AddMonths(plant, crop.Months);
                // Plant in November with three months to grow: 11 + 3 = 14, over 12, so harvest is
                // in February of the next year.
                bool crossing = plant + crop.Months > 12;

                switch (difficulty)
                {
                    case 1:
                    {
                        int month = Ask.Between(random, 1, 12);
                        int[] window = SeasonMonths(Calendar.Season(month));
                        return Ask.WithFixedTexts(new Question
                        {
                            PromptKey = "q.season.ask",
                            PromptArgs = new string[] { Month(month) },
                            Picture = Facts.Of(rain),
                        }.Because("q.why.season", Calendar.Capital(Month(month)), _content.Seasons[Calendar.Season(month)], Month(window[0]), Month(window[1]), Month(window[2])),
                            Calendar.Season(month), _content.Seasons.ToArray());
                    }
                    case 2:
                    case 3:
                    case 6:
                    {
                        // Difficulty 6 only takes crops whose months cross the new year, 2 and 3
                        // only those that do not. Difficulty 6 sometimes asks when to plant.
                        if (crossing != (difficulty == 6)) continue;
                        // A crop of one month is asked only the harvest month, since its planting
                        // month is one step back.
                        if (difficulty == 6 && crop.Months >= 2 && random.Next(2) == 0)
                        {
                            return Ask.WithTexts(new Question
                            {
                                PromptKey = "q.crop.ask.plant",
                                Picture = Facts.Of(new List<Picture>
                                {
                                    TakesLine(crop),
                                    Facts.Line("q.crop.line.want", crop.Name, Month(harvest)),
                                }),
                            }.Because("q.why.crop.plant", crop.Months, Month(harvest), Steps(harvest, -crop.Months), Month(plant)),
                                Month(plant), PlantMonthsWrong(crop, plant, harvest), 4, random);
                        }

                        List<Picture> lines = new List<Picture>
                        {
                            CropLine(crop),
                            Facts.Line("q.crop.line.planted", crop.Name, Month(plant)),
                        };
                        if (difficulty == 3)
                        {
                            // Only where the season changes between planting and harvest.
                            if (Calendar.Season(harvest) == Calendar.Season(plant)) continue;
                            lines.AddRange(rain);
                            return Ask.WithFixedTexts(new Question
                            {
                                PromptKey = "q.crop.ask.season",
                                Picture = Facts.Of(lines),
                            }.Because("q.why.crop.season", Month(plant), Steps(plant, crop.Months), Month(harvest), _content.Seasons[Calendar.Season(harvest)]),
                                Calendar.Season(harvest), _content.Seasons.ToArray());
                        }

                        return Ask.WithTexts(new Question
                        {
                            PromptKey = "q.crop.ask.month",
                            Picture = Facts.Of(lines),
                        }.Because("q.why.crop.month", Month(plant), Steps(plant, crop.Months), Month(harvest)),
                            Month(harvest), MonthsNear(harvest, plant, Calendar.AddMonths(plant, -crop.Months), Calendar.AddMonths(harvest, 1)), 4, random);
                    }

                    case 4:
                    {
                        // Which of these can be in now? Four crops, exactly one of which fits.
                        List<Crop> pick = new List<Crop>(_content.Crops);
                        Ask.Shuffle(pick, random);
                        // Needs at least four crops in the content, or GetRange throws.
                        pick = pick.GetRange(0, 4);
                        int month = Ask.Between(random, 1, 12);
                        List<Crop> can = pick.FindAll(c => Calendar.InWindow(c, month));
                        // A month where none or more than one of the four fits would have no
                        // single right answer.
                        if (can.Count != 1) continue;

                        List<Picture> lines = new List<Picture>();
                        foreach (Crop c in pick) lines.Add(CropLine(c));
                        List<string> wrong = pick.FindAll(c => c != can[0]).ConvertAll(c => c.Name);
                        return Ask.WithTexts(new Question
                        {
                            PromptKey = "q.crop.ask.now",
                            PromptArgs = new string[] { Month(month) },
                            Picture = Facts.Of(lines),
                        }.Because("q.why.crop.now", Calendar.Capital(can[0].Name), Month(can[0].From), Month(can[0].To), Month(month)),
                            can[0].Name, wrong, 4, random);
                    }

                    case 5:
                        // Crops whose months cross the new year are left to difficulty 6.
                        if (crop.Months < 2 || plant + crop.Months > 12) continue;
                        return Ask.WithTexts(new Question
                        {
                            PromptKey = "q.crop.ask.plant",
                            Picture = Facts.Of(new List<Picture>
                            {
                                TakesLine(crop),
                                Facts.Line("q.crop.line.want", crop.Name, Month(harvest)),
                            }),
                        }.Because("q.why.crop.plant", crop.Months, Month(harvest), Steps(harvest, -crop.Months), Month(plant)),
                            Month(plant), PlantMonthsWrong(crop, plant, harvest), 4, random);

                    case 7:
                    {
                        // A day of the month going in, far enough ahead that the month changes.
                        // A 30-day month with a crop of whole thirties is left out.
                        Crop daily = Ask.Pick(_content.Crops.FindAll(c => c.Days > 0), random);
                        int month = Ask.Pick(WindowMonths(daily), random);
                        int day = Ask.Between(random, 1, Calendar.MonthDays[month - 1]);
                        (int day, int month) end = Calendar.AddDays(day, month, daily.Days);
                        // Only a jump that leaves the planting month makes counting across months
                        // needed.
                        if (end.month == month) continue;
                        // There, counting every month as 30 days gives the right date, so the
                        // 30-day tempting option would equal the answer.
                        if (Calendar.MonthDays[month - 1] == 30 && daily.Days % 30 == 0) continue;

                        List<Picture> lines = new List<Picture>
                        {
                            Facts.Line("q.crop.line.days", Calendar.Capital(daily.Name), daily.Days.ToString()),
                            Facts.Line("q.crop.line.planted_day", daily.Name, Calendar.Date(_content, day, month)),
                        };
                        List<Picture> steps = new List<Picture>();
                        List<int> lengths = new List<int>();
                        // Stops at the landing month, so its length is not listed.
                        for (int m = month; m != end.month; m = Calendar.AddMonths(m, 1))
                        {
                            steps.Add(Calendar.DaysLine(_content, m));
                            lengths.Add(Calendar.MonthDays[m - 1]);
                        }
                        // Every month passed, up to the one it lands in.
                        lines.AddRange(steps);

                        // Tempting dates: every month counted as 30 or 31 days, the right day in the
                        // month it went in, and one day late.
                        Question final = new Question
                        {
                            PromptKey = "q.crop.ask.day",
                            Picture = Facts.Of(lines),
                        }.Because("q.why.crop.day", day, daily.Days, day + daily.Days, string.Join(" − ", lengths), end.day, Calendar.Date(_content, end.day, end.month));
                        return Calendar.DateAnswer(final, _content, end,
                            new[] { Calendar.AddDays(day, month, daily.Days, _ => 30), Calendar.AddDays(day, month, daily.Days, _ => 31), (end.day, month), (end.day + 1, end.month) }, random);
                    }

                    default:
                    {
                        // A second crop after the first comes out: it waits for a month it fits
                        // in, then takes its own months.
                        Crop second = Ask.Pick(_content.Crops, random);
                        if (second == crop) continue;
                        int wait = 0;
                        while (!Calendar.InWindow(second, Calendar.AddMonths(harvest, wait))) wait++;
                        int from = Calendar.AddMonths(harvest, wait);
                        int end = Calendar.AddMonths(from, second.Months);
                        // Not when both fit in one year without waiting, nor a wait of more than four months.
                        if (wait == 0 && plant + crop.Months + second.Months <= 12) continue;
                        if (wait > 4) continue;

                        return Ask.WithTexts(new Question
                        {
                            PromptKey = "q.crop.ask.second",
                            PromptArgs = new string[] { second.Name },
                            Picture = Facts.Of(new List<Picture>
                            {
                                CropLine(crop),
                                CropLine(second),
                                Facts.Line("q.crop.line.planted", crop.Name, Month(plant)),
                                Facts.Line("q.crop.line.then", crop.Name, second.Name),
                            }),
                            TimeLimit = seconds,
                        }.Because(second.Months == 1 ? "q.why.crop.second_one" : "q.why.crop.second",
                            crop.Name, Month(harvest), Calendar.Capital(second.Name), Month(second.From), Month(second.To), Month(from), second.Months, Month(end)),
                            Month(end), MonthsNear(end, Calendar.AddMonths(harvest, second.Months), from, Calendar.AddMonths(plant, second.Months)), 4, random);
                    }
                }
            }
        }
    }
}
