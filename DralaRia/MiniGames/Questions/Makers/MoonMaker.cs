/*
 * Builds moon-phase questions over a cycle of four phases numbered 0 to 3, where each week moves
 * the phase on by one. Make maps the level to a question kind through a fixed table and picks
 * today's phase at random. Each kind then adds its own picture lines and prompt. Walk writes the
 * why as the chain of phase names from today to the answer. Phase answers are picked from the
 * fixed Phases list by index through Ask.WithFixedTexts. The date kinds add whole weeks to a
 * random date with Calendar and answer through Calendar.DateAnswer.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    // The moon: a cycle of four phases, a week apart. The child walks the cycle
    // forwards and backwards, and works out the date on which a phase comes round.
    public sealed class MoonMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        public MoonMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels
        {
            get { return 8; }
        }

        /// <summary>
        /// The answer texts are in phase order, so an answer index equals the phase number.
        /// </summary>
        private static readonly string[] Phases =
            new string[] { PhaseKey(0), PhaseKey(1), PhaseKey(2), PhaseKey(3) };

        public static string PhaseKey(int phase)
        {
            return "q.moon.phase." + phase;
        }

        public static string NameKey(int phase)
        {
            return "q.moon.name." + phase;
        }

        public static string WeeksKey(int weeks)
        {
            return "q.moon.weeks." + weeks;
        }

        /// <summary>
        /// Adds one phase name per week, today's included, stepping forward or back, so 2 weeks
        /// give 3 names. With seen, the shape description comes first and the key gets the shape_
        /// prefix. The key ends in the week count, for example q.why.moon.back.2.
        /// </summary>
        private static Question Walk(Question question, int phase, int weeks, bool later, bool seen)
        {
            List <object> args = new List <object>();
            if (seen)
            {
                args.Add(Ask.Key("q.why.moon.shape." + phase));
            }
            for (int week = 0; week <= weeks; week++)
            {
                // The double modulo keeps the index in 0 to 3 when stepping back, because % keeps
                // the sign: phase 1 three weeks back is −2 % 4 = −2, then +4 = 2, then % 4 = 2.
                args.Add(Ask.Key(NameKey(((phase + (later ? week : -week)) % 4 + 4) % 4)));
            }
            return question.Because("q.why.moon." + (seen ? "shape_" : string.Empty) +
                (later ? "forward." : "back.") + weeks, args.ToArray());
        }

        public override Question Make(int level, Random random)
        {
            // The index is the level: level 1 is kind 1, 2 is kind 4, 3 is kind 2, 4 is kind 3, 5
            // is kind 7, 6 is kind 5, 7 is kind 6 and 8 is kind 8. Kinds 0, 5, 6 and 8 all take
            // the default branch.
            int kind = new int[] { 0, 1, 4, 2, 3, 7, 5, 6, 8 }[level];
            // Only levels 7 and 8 are timed, at 60 and 45; every other level gets 0.
            int clock = level == 8 ? 45 : level == 7 ? 60 : 0;
            int phase = Ask.Between(random, 0, 3);
            Picture intro = Facts.Line("q.moon.line.order");
            Picture week = Facts.Line("q.moon.line.week");
            List <Picture> lines = new List <Picture>(new Picture[] { intro });
            switch (kind)
            {
                case 1:
                {
                    // What a week from now looks like, or a week ago.
                    bool later = random.Next(2) == 0;
                    lines.Add(Facts.Line("q.moon.line.today", Ask.Key(NameKey(phase))));
                    // Adding 3 steps one phase back without going negative: the phase before phase
                    // 0 is 3.
                    return Ask.WithFixedTexts(Walk(new Question
                        {
                            PromptKey = later ? "q.moon.ask.next" : "q.moon.ask.before", Picture = Facts.Of(lines), ChooseOnly = true
                        }, phase, 1, later, false), (phase + (later ? 1 : 3)) % 4, Phases);
                }
                case 2:
                case 3:
                {
                    // Several weeks on or back: kind 2 only forward, kind 3 either
                    // way and further.
                    bool later = kind == 2 || random.Next(2) == 0;
                    // Kind 2 goes 1 to 3 weeks forward, while kind 3 goes 4 to 5 weeks forward or
                    // 2 to 5 weeks back.
                    int weeks = kind == 2 ? Ask.Between(random, 1, 3) : later ?
                        Ask.Between(random, 4, 5) : Ask.Between(random, 2, 5);
                    lines.Add(week);
                    lines.Add(Facts.Line("q.moon.line.today", Ask.Key(NameKey(phase))));
                    // A single week uses the _one prompt with no arguments; otherwise the week
                    // count is passed as a text key.
                    string prompt = (later ? "q.moon.ask.in_weeks" : "q.moon.ask.ago_weeks") +
                        (weeks == 1 ? "_one" : string.Empty);
                    // Going forward 5 from phase 2 gives 7 % 4 = 3, and the wrap also covers the
                    // backward steps.
                    int answer = ((phase + (later ? weeks : -weeks)) % 4 + 4) % 4;
                    Question question = new Question
                    {
                        PromptKey = prompt, PromptArgs = weeks == 1 ? new string[0] :
                        new string[] { Ask.Key(WeeksKey(weeks)) }, Picture = Facts.Of(lines), ChooseOnly = true
                    };
                    return Ask.WithFixedTexts(Walk(question, phase, weeks, later, false), answer, Phases);
                }
                case 4:
                {
                    // Given a shape: which phase it is, the next one, or the one before.
                    int asked = Ask.Between(random, 0, 2);
                    lines.Add(Facts.Line("q.moon.line.shape"));
                    lines.Add(Facts.Line("q.moon.see." + phase));
                    Question question = new Question
                    {
                        PromptKey = asked == 1 ? "q.moon.ask.next" : asked == 0 ?
                            "q.moon.ask.which" : "q.moon.ask.before",
                        Picture = Facts.Of(lines), ChooseOnly = true
                    };
                    // Naming the phase needs only the shape's why, while next and before walk one
                    // week from it. Walk's return value is dropped, and question itself is passed
                    // on.
                    if (asked == 0)
                    {
                        question.Because("q.why.moon.shape." + phase);
                    }
                    else
                    {
                        Walk(question, phase, 1, asked == 1, true);
                    }
                    // The offsets 0, 1 and 3 match which, next and before.
                    return Ask.WithFixedTexts(question, (phase + (asked == 1 ? 1 : asked == 0 ? 0 : 3)) % 4, Phases);
                }
                case 7:
                {
                    // Several weeks on or back, given a shape.
                    int weeks = Ask.Between(random, 1, 3);
                    bool later = random.Next(2) == 0;
                    lines.Add(week);
                    lines.Add(Facts.Line("q.moon.line.shape"));
                    lines.Add(Facts.Line("q.moon.see." + phase));
                    string prompt = (later ? "q.moon.ask.in_weeks" : "q.moon.ask.ago_weeks") +
                        (weeks == 1 ? "_one" : string.Empty);
                    Question question = new Question
                    {
                        PromptKey = prompt, PromptArgs = weeks == 1 ? new string[0] :
                        new string[] { Ask.Key(WeeksKey(weeks)) }, Picture = Facts.Of(lines), ChooseOnly = true
                    };
                    return Ask.WithFixedTexts(Walk(question, phase, weeks, later, true),
                        ((phase + (later ? weeks : -weeks)) % 4 + 4) % 4, Phases);
                }
                default:
                {
                    // The date of the phase some whole weeks ahead; kind 5 stays
                    // within the month, the others cross into the next one.
                    int weeks = Ask.Between(random, 2, 3);
                    int month, day;
                    System.ValueTuple<int, int> due;
                    // Random dates are drawn until the rollover matches the kind. Kind 5 redraws
                    // until the due date falls in the same month; the others redraw until it falls
                    // in a later month.
                    do
                    {
                        month = Ask.Between(random, 1, 12);
                        day = Ask.Between(random, 1, Calendar.MonthDays[month - 1]);
                        // Passing null uses Calendar's normal month lengths. The 30 and 31
                        // versions below are wrong answers that treat every month as that long.
                        due = Calendar.AddDays(day, month, 7 * weeks, null);
                    }
                    while ((kind == 5) != (due.Item2 == month));
                    lines.Add(week);
                    if (kind == 8)
                    {
                        lines.Add(Facts.Line("q.moon.line.shape"));
                        lines.Add(Facts.Line("q.moon.line.date", Calendar.Date(_content, day, month)));
                        lines.Add(Facts.Line("q.moon.see." + phase));
                    }
                    else
                    {
                        lines.Add(Facts.Line("q.moon.line.today_date", Calendar.Date(_content, day, month), Ask.Key(NameKey(phase))));
                    }
                    // When the month rolls over, the month's day count is shown so the child can
                    // carry the extra days.
                    if (due.Item2 != month)
                    {
                        lines.Add(Calendar.DaysLine(_content, month));
                    }
                    // Phases only step forward here, so no wrap for negatives is needed.
                    int then = (phase + weeks) % 4;
                    int gap = 7 * weeks;
                    List<object> args = new List<object>();
                    if (kind == 8)
                    {
                        args.Add(Ask.Key("q.why.moon.seen." + phase));
                    }
                    // The value day + gap is the raw sum before rollover: 25 March plus 14 days
                    // gives 39, and with 31 days in March the due date is 8 April.
                    args.AddRange(new object[] { Ask.Key(NameKey(phase)), Ask.Key(NameKey(then)), weeks,
                        gap, day, day + gap, Calendar.Date(_content, due.Item1, due.Item2) });
                    if (due.Item2 != month)
                    {
                        // A rollover adds the month's name, its length and the due day for the
                        // carry step.
                        args.AddRange(new object[] { _content.Months[month - 1],
                            Calendar.MonthDays[month - 1], due.Item1 });
                    }
                    // The wrong dates are counting with 30-day months, counting with 31-day
                    // months, keeping the old month after a rollover, and one week too many.
                    return Calendar.DateAnswer(new Question
                        {
                            PromptKey = "q.moon.ask.date", PromptArgs = new string[] { Ask.Key(NameKey(then)) },
                            Picture = Facts.Of(lines), TimeLimit = clock
                        }.Because("q.why.moon." + (kind == 8 ? "shape_" : string.Empty) +
                            (due.Item2 != month ? "date_month" : "date"), args.ToArray()), _content,
                        due, new System.ValueTuple<int, int>[] { Calendar.AddDays(day, month, 7 * weeks, m => 30),
                        Calendar.AddDays(day, month, 7 * weeks, m => 31),
                        new System.ValueTuple<int, int>(due.Item1, month),
                        Calendar.AddDays(day, month, 7 * (weeks + 1), null) }, random);
                }
            }
        }
    }
}
