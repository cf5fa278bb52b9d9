/*
 * Builds two kinds of everyday-routine questions, on riding a bike and on sleep. Each maker maps
 * the level to a task, draws random values, and lists the given facts as lines in the picture. It
 * attaches an explanation with Because and passes the right answer and its wrong choices to
 * Ask.WithNumbers or Ask.WithTexts. Some tasks redraw their values in loops until the numbers suit
 * the level. Sleep times count minutes from the evening's midnight, so morning times run past
 * 1440, and duration or clock answers also get typed forms that are accepted.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>Everyday routines: riding a bike safely and sleeping enough.</summary>

public sealed class BikeMaker : QuestionMaker
{
    public override int Levels => 8;

    /// <summary>The braking distance, in metres, from the given speed.</summary>
    public static int Brake(int speed) => 2 * speed - 4;

    /// <summary>
    /// Picks a task from the level, then builds that task's question in one branch of the switch;
    /// every branch returns.
    /// </summary>
    public override Question Make(int level, Random random)
    {
        // Level 7 mixes the tasks of levels 7 and 8; level 7 itself falls to the travel-time task
        // in the default case.
        int act = level == 7 ? Ask.Pick(new[] { 7, 8 }, random) : level;
        // Only levels 7 and 8 get a time limit, and every task those levels reach passes it on as
        // TimeLimit.
        int clock = level switch { 8 => 30, 7 => 40, _ => 0 };
        // Speed is in metres per second, 3 to 6, so Brake gives 2 to 8 metres.
        int speed = Ask.Between(random, 3, 6);
        // The speed line opens the picture in tasks 1 to 4; the travel-time task uses its own line
        // instead.
        Picture speedLine = Facts.Line("q.bike.line.speed", speed.ToString());
        switch (act)
        {
            case 1:
            {
                int minutes = Ask.Between(random, 2, 6);
                // Example: speed 4 over 5 minutes gives 20 metres, with wrong choices 9, 24 and
                // 16.
                int metres = speed * minutes;
                return Ask.WithNumbers(new Question
                {
                    PromptKey = "q.bike.ask.metres",
                    PromptArgs = new[] { minutes.ToString() },
                    Picture = Facts.Of(new List<Picture> { speedLine }),
                }.Because("q.why.bike_safety.metres", speed, minutes, metres),
                    metres, new[] { speed + minutes, metres + speed, metres - speed },
                    3, random, false);
            }
            case 2:
            {
                var lines = new List<Picture> { speedLine, Facts.Line("q.bike.line.gap") };
                // The answer is twice the speed, so speed 5 gives 10, with wrong choices 5, 7 and
                // 15.
                return Ask.WithNumbers(new Question
                {
                    PromptKey = "q.bike.ask.gap",
                    Picture = Facts.Of(lines),
                }.Because("q.why.bike_safety.gap", speed, 2 * speed),
                    2 * speed, new[] { speed, speed + 2, 3 * speed }, 4, random, false);
            }
            case 3:
            case 6:
            case 8:
            {
                int reaction = Ask.Between(random, 1, 2);
                int stop = Brake(speed);
                var lines = new List<Picture>
                {
                    speedLine,
                    Facts.Line(reaction == 1 ? "q.bike.line.react1" : "q.bike.line.react2"),
                    Facts.Line("q.bike.line.brake", stop.ToString()),
                };
                // Levels 6 and 8 are always wet, and level 7 playing task 8 is wet half the time;
                // a wet road doubles the braking distance.
                int wet = level == 6 || level == 8 || (act == 8 && random.Next(2) == 0) ? 2 : 1;
                if (wet == 2) lines.Add(Facts.Line("q.bike.line.wet"));
                // Example: speed 4, reaction 2 and wet give 2*4 + 2*4 = 16 metres.
                int total = reaction * speed + wet * stop;
                // Wrong choices each miscount one part of the sum: one second of reaction, a dry
                // brake, a doubled dry total, braking alone, or one extra second.
                int[] wrong =
                {
                    speed + wet * stop, reaction * speed + stop,
                    2 * (reaction * speed + stop), wet * stop, reaction * speed + wet * stop + speed,
                };
                if (act == 8)
                {
                    // The danger lies 2 to 15 metres beyond the stop, and that spare distance is
                    // the answer.
                    int spare = Ask.Between(random, 2, 15);
                    // The danger line shows total plus spare, so the player subtracts the stopping
                    // distance; speed 5, reaction 1 and dry give 11 metres, and a spare of 7 puts
                    // the danger at 18.
                    lines.Add(Facts.Line("q.bike.line.danger", (total + spare).ToString()));
                    Question spareQuestion = new Question
                    {
                        PromptKey = "q.bike.ask.spare",
                        Picture = Facts.Of(lines),
                        TimeLimit = clock,
                    };
                    if (wet == 2) spareQuestion.Because("q.why.bike_safety.spare_wet",
                        speed, reaction, reaction * speed, stop, 2 * stop, total, total + spare, spare);
                    else spareQuestion.Because("q.why.bike_safety.spare",
                        speed, reaction, reaction * speed, stop, total, total + spare, spare);
                    return Ask.WithNumbers(spareQuestion,
                        spare, new[] { total + spare - reaction * speed, spare + wet * stop, spare - stop, total },
                        4, random, false);
                }
                Question question = new Question
                {
                    PromptKey = "q.bike.ask.stop",
                    Picture = Facts.Of(lines),
                    TimeLimit = clock,
                };
                if (wet == 2) question.Because("q.why.bike_safety.stop_wet",
                    speed, reaction, reaction * speed, stop, 2 * stop, total);
                else question.Because("q.why.bike_safety.stop",
                    speed, reaction, reaction * speed, stop, total);
                return Ask.WithNumbers(question, total, wrong, 4, random, false);
            }
            case 4:
            {
                // Here "minutes" holds the seconds asked for, as the prompt and explanation keys
                // show; metres = speed * seconds.
                int minutes = Ask.Pick(new[] { 10, 15, 20, 30, 40, 60 }, random);
                // Example: speed 4 for 20 seconds gives 80 metres, with wrong choices 76, 30, 15
                // and 8.
                int metres = speed * minutes;
                var lines = new List<Picture>
                {
                    speedLine,
                    Facts.Line("q.bike.line.lane", metres.ToString()),
                };
                return Ask.WithNumbers(new Question
                {
                    PromptKey = "q.bike.ask.seconds",
                    Picture = Facts.Of(lines),
                }.Because("q.why.bike_safety.seconds", speed, metres, minutes),
                    minutes, new[] { metres - speed, minutes + 10, minutes - 5, metres / 10 },
                    4, random, false);
            }
            case 5:
            default:
            {
                int kmh, hours;
                // Redraws until minutes is a whole number; the set for task 5 always passes at
                // once, but in the default set 18 needs hours 3 or 6 and 24 needs an even hours.
                do
                {
                    kmh = act == 5 ? Ask.Pick(new[] { 10, 12, 15, 20 }, random) : Ask.Pick(new[] { 15, 18, 24 }, random);
                    hours = act == 5 ? Ask.Between(random, 2, 6) : Ask.Between(random, 3, 7);
                }
                while (60 * hours % kmh != 0);
                // Example: kmh 15 and hours 5 give 60 * 5 / 15 = 20 minutes.
                int minutes = 60 * hours / kmh;
                var lines = new List<Picture>
                {
                    Facts.Line("q.bike.line.kmh", kmh.ToString(), hours.ToString()),
                };
                return Ask.WithNumbers(new Question
                {
                    PromptKey = "q.bike.ask.minutes",
                    Picture = Facts.Of(lines),
                    TimeLimit = clock,
                }.Because("q.why.bike_safety.minutes", kmh, hours, minutes),
                    minutes, new[] { kmh * hours, kmh / hours, minutes + 10, minutes * 2 },
                    4, random, false);
            }
        }
    }
}

public sealed class SleepMaker : QuestionMaker
{
    public override int Levels => 8;

    /// <summary>
    /// Five weekday keys, one fact line per night in the weekly tasks.
    /// </summary>
    private static readonly string[] Days = { "q.sleep.day.mon", "q.sleep.day.tue", "q.sleep.day.wed", "q.sleep.day.thu", "q.sleep.day.fri" };

    /// <summary>Minutes written as a duration: 9*60 is 9 h and 75 is 1 h 15 min.</summary>
    public static string Span(int minutes) => $"{minutes / 60} h" + (minutes % 60 == 0 ? "" : $" {minutes % 60} min");

    public override Question Make(int level, Random random)
    {
        // Maps level to task; levels 4 and 6 swap with 3 and 5. Index 0 never occurs for levels
        // from 1.
        int act = new[] { 0, 1, 2, 4, 3, 6, 5, 7, 8 }[level];
        // Only levels 7 and 8 are timed, and only tasks 3, 6, 7, 8 and the span task pass it on.
        int clock = level switch { 8 => 75, 7 => 60, _ => 0 };
        // The sleep-need line is shown only in tasks 3 and 6.
        Picture needLine = Facts.Line("q.sleep.line.need_range");
        // Times count minutes from midnight; a wake time past 1440 is on the next morning.
        const int day = 24 * 60;
        switch (act)
        {
            case 1:
            case 2:
            case 4:
            {
                // Task 1 uses whole hours, task 2 half hours and task 4 quarter hours.
                int step = act == 2 ? 30 : act == 1 ? 60 : 15;
                int bed, wake;
                // Task 1 leaves after one pass; task 2 redraws while both times are whole hours,
                // and task 4 also redraws while the span is a multiple of 30 minutes, so its
                // answer always has 15 or 45 minutes.
                do
                {
                    // Bedtimes run from 20:30 to 22:00 in steps of step; wake times run from 07:00
                    // to 08:00.
                    bed = 20 * 60 + 30 + Ask.Between(random, 0, 90 / step) * step;
                    wake = 31 * 60 + Ask.Between(random, 0, 60 / step) * step;
                    // Task 1 sets its own whole-hour times: bed 20:00 to 22:00 and wake 07:00 to
                    // 08:00.
                    if (act == 1) { bed = Ask.Between(random, 20, 22) * 60; wake = day + Ask.Between(random, 7, 8) * 60; }
                }
                while (act != 1 && ((bed % 60 == 0 && wake % 60 == 0) || (act == 4 && (wake - bed) % 30 == 0)));
                // Example for task 4: bed 21:15 (1275) and wake 07:30 (1890) give 615 minutes, 10
                // h 15 min, split into 165 before midnight and 450 after.
                int span = wake - bed;
                var lines = new List<Picture>
                {
                    Facts.Line("q.sleep.line.bed", RecipeText.Time(bed)),
                    Facts.Line("q.sleep.line.wake", RecipeText.Time(wake)),
                };
                // The span is split at midnight for the explanation: minutes before it plus
                // minutes after it.
                int asleep = day - bed;
                int awake = wake - day;
                // Example: bed 21:00 and wake 07:00 give 10 hours, with wrong choices 11, 9 and 21
                // - 7 = 14, the plain difference of clock hours.
                if (act == 1)
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.sleep.ask.hours",
                        Picture = Facts.Of(lines),
                    }.Because("q.why.sleep_habits.hours", RecipeText.Time(bed), asleep / 60,
                        RecipeText.Time(wake), awake / 60, span / 60),
                        span / 60, new[] { span / 60 + 1, span / 60 - 1, bed / 60 - (wake / 60 - 24) },
                        3, random, false);
                // Wrong spans are an hour, one step or half an hour away from the right one.
                Question spanQuestion = Ask.WithTexts(new Question
                {
                    PromptKey = "q.sleep.ask.span",
                    Picture = Facts.Of(lines),
                    TimeLimit = clock,
                }.Because("q.why.sleep_habits.span", RecipeText.Time(bed), Span(asleep),
                        RecipeText.Time(wake), Span(awake), Span(span)),
                    Span(span), new[] { Span(span + 60), Span(span - 60), Span(span + step), Span(span - step), Span(span + 30) },
                    4, random);
                // Adds typed forms of the span, so a written answer is accepted as well as a
                // picked one.
                AcceptSpan(spanQuestion, span);
                return spanQuestion;
            }
            case 3:
            case 6:
            {
                int hours, wake, bedtime;
                // Redraws until the bedtime falls between 20:30 and 22:00 and the wake time ends
                // in 15 or 45 minutes.
                do
                {
                    hours = Ask.Between(random, 9, 11);
                    wake = 6 * 60 + 30 + Ask.Between(random, 0, 6) * 15;
                    // Example: waking at 06:45 with 10 hours needed gives 1845 minutes, which
                    // RecipeText.Time gets as 20:45.
                    bedtime = wake - hours * 60 + day;
                }
                while (bedtime < 20 * 60 + 30 || bedtime > 22 * 60 || wake % 30 == 0);
                var lines = new List<Picture>
                {
                    needLine,
                    Facts.Line("q.sleep.line.hours", hours.ToString()),
                    Facts.Line("q.sleep.line.wake", RecipeText.Time(wake)),
                };
                // Task 6 starts the bedtime earlier by the minutes of screen time; task 3 has
                // none.
                int screens = act == 3 ? 0 : Ask.Pick(new[] { 30, 45, 60, 90 }, random);
                int answer = bedtime - screens;
                if (act == 6) lines.Add(Facts.Line("q.sleep.line.screens_min", screens.ToString()));
                var wrong = new List<string>();
                int[] nudges = act == 3 ? new[] { 60, -60, 30, -15 } : new[] { 0, -60, 60, 0, -15 };
                // For the screen task, the first wrong answer ignores the screen time, by adding
                // screens back.
                if (nudges[0] == 0) nudges[0] = screens;
                // The fourth wrong answer gets a nudge that is never 0, so it can't match the
                // answer.
                if (act != 3 && nudges[3] == 0) nudges[3] = screens == 60 ? 30 : 60 - screens;
                // Example for task 6: wake 06:45, 10 hours and 45 minutes of screens give bedtime
                // 20:45 and answer 20:00, with wrong choices 20:45, 19:00, 21:00, 20:15 and 19:45.
                foreach (int nudge in nudges) wrong.Add(RecipeText.Time(answer + nudge));
                Question bedtimeQuestion = Ask.WithTexts(new Question
                {
                    PromptKey = act == 3 ? "q.sleep.ask.bedtime" : "q.sleep.ask.screens",
                    Picture = Facts.Of(lines),
                    TimeLimit = clock,
                }.Because(act == 3 ? "q.why.sleep_habits.bedtime" : "q.why.sleep_habits.screens",
                    RecipeText.Time(wake), hours, RecipeText.Time(bedtime),
                    screens, RecipeText.Time(answer)),
                    RecipeText.Time(answer), wrong, 4, random);
                // The answer is passed in minutes counted from the previous midnight, the same
                // scale as the times shown.
                RecipeText.AcceptTime(bedtimeQuestion, answer);
                return bedtimeQuestion;
            }
            case 5:
            {
                var lines = new List<Picture>();
                int week = 0;
                var spans = new List<string>();
                foreach (string key in Days)
                {
                    // Bedtimes run from 20:30 to 22:30 and wake times from 06:30 to 08:00, in half
                    // hours, so each night lasts 8 h to 11 h 30 min.
                    int bed = 20 * 60 + 30 + Ask.Between(random, 0, 4) * 30;
                    int wake = 30 * 60 + 30 + Ask.Between(random, 0, 3) * 30;
                    // The week total is the sum of the five nights, and the spans list spells out
                    // that sum in the explanation.
                    week += wake - bed;
                    spans.Add(Span(wake - bed));
                    lines.Add(Facts.Line("q.sleep.line.night", Ask.Key(key), RecipeText.Time(bed), RecipeText.Time(wake)));
                }
                Question weekQuestion = new Question
                {
                    PromptKey = "q.sleep.ask.week",
                    Picture = Facts.Of(lines),
                }.Because("q.why.sleep_habits.week", string.Join(" + ", spans), Span(week));
                // The last wrong choice drops the minutes of the week total; when the total is
                // already whole hours it adds 90 minutes instead, so it never matches the answer.
                Question question = Ask.WithTexts(weekQuestion,
                    Span(week), new[] { Span(week + 30), Span(week - 30), Span(week + 60), Span(week - 60),
                        Span(week / 60 * 60) == Span(week) ? Span(week + 90) : Span(week / 60 * 60) },
                    4, random);
                AcceptSpan(question, week);
                return question;
            }
            default:
            {
                // Tasks 7 and 8 share this branch; the hours line is the sleep needed every night.
                int hours = Ask.Between(random, 9, 11);
                List<Picture> lines;
                int total;
                var beds = new HashSet<int>();
                var nights = new List<(int bed, int wake)>();
                var shortage = new List<int>();
                // Each pass rebuilds all five nights from empty lists and counters, so a rejected
                // week leaves nothing behind.
                do
                {
                    lines = new List<Picture> { Facts.Line("q.sleep.line.hours", hours.ToString()) };
                    total = 0; int shortNights = 0; int badly = 0;
                    beds.Clear();
                    nights.Clear();
                    shortage.Clear();
                    foreach (string key in Days)
                    {
                        int missing, bed, wake;
                        // Redraws a night until its bedtime lies between 20:00 and 22:30.
                        do
                        {
                            // Each night misses 0 to 75 minutes, or up to 90 on task 7, in
                            // 15-minute steps; the bedtime is worked out from it.
                            missing = Ask.Between(random, 0, (act == 7 ? 90 : 75) / 15) * 15;
                            wake = 30 * 60 + 30 + Ask.Between(random, 0, 6) * 15;
                            // Example: 10 hours needed, wake 07:15 (1875) and 30 minutes missing
                            // give bed 1305, 21:45, so the night lasts 9 h 30 min.
                            bed = wake - hours * 60 + missing;
                        }
                        while (bed < 20 * 60 || bed > 22 * 60 + 30);
                        total += missing;
                        if (missing > 0) shortNights++;
                        shortage.Add(missing);
                        beds.Add(bed);
                        nights.Add((bed, wake));
                        // Counts the times that are not on a half hour; task 7 wants one or two of
                        // them and task 8 at least three.
                        if (bed % 30 != 0) badly++;
                        if (wake % 30 != 0) badly++;
                        lines.Add(Facts.Line("q.sleep.line.night", Ask.Key(key), RecipeText.Time(bed), RecipeText.Time(wake)));
                    }
                    // Redraws the whole week until there are at least 3 different bedtimes, no
                    // night repeated more than twice, and the level's needs on short nights, total
                    // and off-half-hour times are met.
                    if (beds.Count >= 3 && !nights.Exists(n => nights.FindAll(m => m == n).Count > 2)
                        && (act == 7 ? shortNights >= 3 && total >= 90 && badly >= 1 && badly <= 2
                                     : shortNights >= 4 && total >= 120 && total % 30 != 0 && badly >= 3))
                        break;
                }
                while (true);
                var wrong = new List<int>();
                // The shortfalls are shuffled so the first and last, which are different nights,
                // change each time.
                var positive = shortage.FindAll(s => s > 0);
                Ask.Shuffle(positive, random);
                // positive is never empty, as the loop above needs at least three short nights.
                wrong.Add(total - positive[0]);
                // Example: a total of 135 with shuffled shortfalls 30, 60 and 45 gives wrong
                // choices 105 and 180.
                wrong.Add(total + positive[^1]);
                wrong.Add(total + 15);
                wrong.Add(total - 15);
                wrong.Add(total + 30);
                wrong.Add(total - 60);
                wrong.Add(total + 60);
                return Ask.WithNumbers(new Question
                {
                    PromptKey = "q.sleep.ask.missing",
                    Picture = Facts.Of(lines),
                    TimeLimit = clock,
                }.Because("q.why.sleep_habits.missing", hours, string.Join(" + ", shortage), total),
                    total, wrong, 4, random, false);
            }
        }
    }

    /// <summary>
    /// Adds typed answers for a duration in minutes: whole hours get plain forms, others get forms
    /// with hours and minutes, plus decimal and Spanish fraction words where the minutes allow.
    /// </summary>
    private static void AcceptSpan(Question question, int minutes)
    {
        int hours = minutes / 60;
        int rest = minutes % 60;
        // Whole hours get only the bare number forms, so 600 minutes accepts "10h", "10 horas" and
        // "10".
        if (rest == 0)
        {
            question.Accept.Add($"{hours}h");
            question.Accept.Add($"{hours} horas");
            question.Accept.Add($"{hours}");
            return;
        }
        // Example: 585 minutes gives "9:45", "9h 45min", "9h45", "9 h 45", the Spanish forms and
        // "9,75"; the minutes are padded to two digits only in the colon form.
        question.Accept.Add($"{hours}:{rest:00}");
        question.Accept.Add($"{hours}h {rest}min");
        question.Accept.Add($"{hours}h{rest}");
        question.Accept.Add($"{hours} h {rest}");
        question.Accept.Add($"{hours} horas {rest} minutos");
        question.Accept.Add($"{hours} horas y {rest} minutos");
        question.Accept.Add($"{hours} h y {rest} min");
        // The decimal part is 75, 5 or 25 only for 45, 30 or 15 minutes; other remainders add no
        // decimal form.
        string fraction = rest switch { 45 => "75", 30 => "5", 15 => "25", _ => null! };
        if (fraction is not null) question.Accept.Add($"{hours},{fraction}");
        // Only 30 and 15 minutes have a fraction word, so 45 minutes adds no such form.
        string half = rest switch { 30 => "media", 15 => "cuarto", _ => null! };
        if (half is not null) { question.Accept.Add($"{hours} y {half}"); question.Accept.Add($"{hours} horas y {half}"); }
    }
}
