/*
 * Builds day-plan questions over tasks drawn from the content's PlanTasks. Make draws task lengths
 * and a start time, then asks by level which due task comes first, how much free time remains,
 * when to start, or when to finish. At level 8 it asks what finish time remains after dropping the
 * latest-due tasks to meet a deadline. Fits runs the greedy dropping that level 8 checks its
 * puzzle against, Minutes and Rests write the sums shown in explanations, and TimeAnswer turns a
 * minute count into a time question with nearby wrong times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Задачи на план дня: с какого дела начать, сколько останется свободного
    /// времени, во сколько закончить или когда начать.
    /// </summary>
    public sealed class PlanMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        public PlanMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => 8;

        /// <summary>Ключ строки для дня срока.</summary>
        public static string DayKey(int day) => "q.plan.day." + day;

        /// <summary>Сколько дел на этом уровне: на втором два, до пятого три, дальше четыре.</summary>
        public static int TaskCount(int level) => level == 2 ? 2 : level < 5 ? 3 : 4;

        public override Question Make(int level, Random random)
        {
            // TimeLimit for the question; only levels 7 and 8 get a nonzero value.
            int score = level switch { 8 => 75, 7 => 50, _ => 0 };
            // Task lengths are multiples of this step.
            int step = level == 2 ? 10 : 5;
            int count = TaskCount(level);
            // Levels 1 and 8 draw only tasks marked School.
            bool school = level == 1 || level == 8;
            // From level 5 a 5-, 10- or 15-minute break goes between tasks.
            int rest = level >= 5 ? Ask.Pick(new[] { 5, 10, 15 }, random) : 0;

            List<(string Name, int Length)> tasks;
            int minutes;
            int start;
            // Level 3 redraws until the sum is not a whole number of hours and the finish lands in
            // a later hour than the start, so the addition must carry past the hour: 16:40 plus 50
            // minutes ends at 17:30.
            do {
                tasks = Pick(count, school, step, random);
                minutes = 0;
                foreach (var (_, length) in tasks) minutes += length;
                // Levels 1 and 2 start on a half hour from 16:00; later levels start on a 5-minute
                // mark inside the 16 o'clock hour.
                start = level <= 2 ? 16 * 60 + Ask.Between(random, 0, 4) * 30
                    : 16 * 60 + Ask.Between(random, 1, 11) * 5;
            } while (level == 3 && (minutes % 60 == 0 || (start + minutes) / 60 == start / 60));

            // Breaks come only between tasks: four tasks summing to 90 with rest 10 take 120.
            int total = minutes + rest * (count - 1);

            var lines = new List<Picture>();
            switch (level)
            {
                case 1:
                {
                    lines.Add(Facts.Line("q.plan.line.today"));
                    lines.Add(Facts.Line("q.plan.line.first"));
                    // Days come from Ask.Distinct shifted up by one, and the shown day key adds
                    // one more.
                    var days = Ask.Distinct(random, 4, count).ConvertAll(d => d + 1);
                    int first = 0;
                    for (int i = 0; i < count; i++) {
                        lines.Add(Facts.Line("q.plan.line.task_due", tasks[i].Item1, tasks[i].Item2.ToString(), Ask.Key(DayKey(days[i] + 1))));
                        // Strict < keeps the lowest index among equal days. The task due soonest
                        // is the answer, and every other task name is a wrong choice.
                        if (days[i] < days[first]) first = i;
                    }
                    var wrongTasks = new List<string>();
                    for (int i = 0; i < count; i++) if (i != first) wrongTasks.Add(tasks[i].Item1);
                    return Ask.WithTexts(new Question
                    {
                        PromptKey = "q.plan.ask.first",
                        Picture = Facts.Of(lines),
                        ChooseOnly = true
                    }.Because(
                        "q.why.plan_afternoon.first",
                        tasks[first].Item1, Ask.Key(DayKey(days[first] + 1))),
                        tasks[first].Item1, wrongTasks, count, random);
                }
                case 4:
                {
                    // Free time is a multiple of 5 from 10. Level 4 has no break, so total equals
                    // the task sum; distractors include the whole span end − start and the free
                    // time with the first task added back.
                    int free = Ask.Between(random, 2, 12) * 5;
                    int end = start + total + free;
                    lines.Add(Facts.Line("q.plan.line.start", RecipeText.Time(start)));
                    AddTasks(lines, tasks);
                    lines.Add(Facts.Line("q.plan.line.dinner", RecipeText.Time(end)));
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.plan.ask.free",
                        Picture = Facts.Of(lines)
                    }.Because(
                        "q.why.plan_afternoon.free",
                        Minutes(tasks), minutes, RecipeText.Time(start + total), RecipeText.Time(end),
                        free), free, new[] { free + 10, free - 10, free + 5, end - start, free + tasks[0].Item2 },
                        4, random);
                }
                case 7:
                {
                    // Runs backwards from the dinner time: 90 minutes of tasks and three 10-minute
                    // breaks before 18:15 mean a start at 16:15.
                    int end = start + total;
                    lines.Add(Facts.Line("q.plan.line.dinner", RecipeText.Time(end)));
                    AddTasks(lines, tasks);
                    lines.Add(Facts.Line("q.plan.line.rest", rest.ToString()));
                    return TimeAnswer(new Question
                    {
                        PromptKey = "q.plan.ask.start",
                        Picture = Facts.Of(lines),
                        TimeLimit = score
                    }.Because(
                        "q.why.plan_afternoon.start",
                        Minutes(tasks), minutes, Rests(count, rest, rest),
                        total - minutes, total, RecipeText.Time(end), RecipeText.Time(start)), start,
                        new[] { start + rest * (count - 1), start - rest, start + rest, end - minutes - rest * count, end - minutes },
                        random);
                }
                case 8:
                {
                    int[] days;
                    int hours, training;
                    int at;
                    do {
                        // Hours is how many tasks must be dropped, 1 or 2.
                        days = Ask.Distinct(random, 5, count).ToArray();
                        hours = Ask.Between(random, 1, 2);
                        var order = new List<int>();
                        for (int i = 0; i < count; i++) order.Add(i);
                        // Sorts latest due first, so the first hours entries are the tasks to
                        // drop.
                        order.Sort((x, y) => days[y].CompareTo(days[x]));
                        // Removing each dropped task together with one break leaves the kept tasks
                        // and the breaks between them.
                        int stays = total;
                        for (int i = 0; i < hours; i++) stays -= tasks[order[i]].Item2 + rest;
                        // Slack before training stays below what the last dropped task plus a
                        // break would need, and below 30, so that task cannot be put back.
                        int most = (Math.Min(tasks[order[hours - 1]].Item2 + rest, 30) / step) - 1;
                        training = start + stays + Ask.Between(random, 0, Math.Max(0, most)) * step;
                        // With lengths 30, 25, 20, 15 due on days 2, 0, 3, 1, rest 5 and start
                        // 16:10, total is 105. Dropping the 20-minute task leaves 80, so at is
                        // 17:30; with training at 17:40, Fits drops the same task and returns
                        // 17:30, which ends the loop.
                        at = start + stays;
                    } while (Fits(tasks, days, rest, start, training) != at);
                    lines.Add(Facts.Line("q.plan.line.today"));
                    lines.Add(Facts.Line("q.plan.line.start", RecipeText.Time(start)));
                    for (int i = 0; i < count; i++)
                        lines.Add(Facts.Line("q.plan.line.task_due", tasks[i].Item1, tasks[i].Item2.ToString(), Ask.Key(DayKey(days[i] + 1))));
                    lines.Add(Facts.Line("q.plan.line.rest", rest.ToString()));
                    lines.Add(Facts.Line("q.plan.line.dinner", RecipeText.Time(training)));
                    lines.Add(Facts.Line("q.plan.line.drop"));
                    int leave = 0;
                    // Leave is the soonest-due task; dropping it instead is one distractor.
                    for (int i = 1; i < count; i++) if (days[i] < days[leave]) leave = i;
                    var done = new List<int>();
                    for (int i = 0; i < count; i++) done.Add(i);
                    done.Sort((x, y) => days[x].CompareTo(days[y]));
                    // Done keeps the count − hours soonest-due tasks, the ones that stay in the
                    // plan.
                    done = done.GetRange(0, count - hours);
                    var tempting = new List<int> { start + Enumerable.Sum(done, i => tasks[i].Item2), at + rest, at - rest,
                        start + total - tasks[leave].Item2 - rest };
                    // Each mask marks the tasks to remove, and every choice removing exactly hours
                    // tasks adds its finish. Wrong drops become distractors, and the right one is
                    // skipped by TimeAnswer because it equals at.
                    for (int mask = 1; mask < 1 << count; mask++) {
                        var kept = Enumerable.ToList(Enumerable.Where(Enumerable.Range(0, count), i => (mask & (1 << i)) == 0));
                        if (kept.Count != 0 && count - kept.Count == hours)
                            tempting.Add(start + Enumerable.Sum(kept, i => tasks[i].Item2) + rest * (kept.Count - 1));
                    }
                    // Inserts the break between summands: "25 + 15 + 30" with rest 5 becomes "25 +
                    // 5 + 15 + 5 + 30".
                    string first = string.Join(" + ", Enumerable.ToArray(Enumerable.Select(done, i => tasks[i].Item2.ToString()))).Replace(" + ", " + " + rest + " + ");
                    string drop = string.Join(", ", Enumerable.ToArray(Enumerable.Select(Enumerable.Where(Enumerable.Range(0, count), i => !done.Contains(i)), i => "«" + tasks[i].Item1 + "»")));
                    // Wrong times after training are filtered here and again through latest =
                    // training.
                    return TimeAnswer(new Question
                    {
                        PromptKey = "q.plan.ask.finish",
                        Picture = Facts.Of(lines),
                        TimeLimit = score
                    }.Because("q.why.plan_afternoon.drop", drop, first, at - start, RecipeText.Time(at)), at, Enumerable.Where(tempting, t => t <= training), random, training);
                }
                default:
                {
                    lines.Add(Facts.Line("q.plan.line.start", RecipeText.Time(start)));
                    AddTasks(lines, tasks);
                    if (rest > 0) lines.Add(Facts.Line("q.plan.line.rest", rest.ToString()));
                    // Level 6 turns the second break into a snack of rest + 10 or 15 minutes. With
                    // 90 minutes of tasks, rest 10 and snack 25, the finish is 135 minutes after
                    // the start.
                    int snack = level == 6 ? rest + Ask.Pick(new[] { 10, 15 }, random) : 0;
                    if (snack > 0)
                    {
                        lines.Add(Facts.Line("q.plan.line.snack", snack.ToString(), rest.ToString()));
                        int at = start + total - rest + snack;
                        // Earliest = start + 1 drops wrong times at or before the start.
                        return TimeAnswer(new Question
                        {
                            PromptKey = "q.plan.ask.finish",
                            Picture = Facts.Of(lines),
                            TimeLimit = score
                        }.Because(
                            "q.why.plan_afternoon.finish_rest",
                            Minutes(tasks), minutes, Rests(count, rest, snack),
                            at - start - minutes, RecipeText.Time(start), at - start, RecipeText.Time(at)), at,
                            new[] { start + total, start + total + snack, start + minutes + snack, at - 60, at + rest },
                            random, earliest: start + 1);
                    }
                    int end = start + total;
                    var question = new Question
                    {
                        PromptKey = "q.plan.ask.finish",
                        Picture = Facts.Of(lines),
                        TimeLimit = score
                    };
                    // With breaks the explanation shows the break sum; otherwise it shows only the
                    // task sum.
                    if (rest > 0)
                        question.Because(
                            "q.why.plan_afternoon.finish_rest",
                            Minutes(tasks), minutes, Rests(count, rest, rest),
                            total - minutes, RecipeText.Time(start), total, RecipeText.Time(end));
                    else
                        question.Because(
                            "q.why.plan_afternoon.finish",
                            Minutes(tasks), minutes, RecipeText.Time(start), RecipeText.Time(end));
                    return TimeAnswer(question, end,
                        new[] { start + minutes, end + rest, end - 60, end - rest * count, start + tasks[0].Item2, end + 10, end - 10 },
                        random, earliest: start + 1);
                }
            }
        }

        /// <summary>
        /// Keeps tasks in due order and drops the latest-due one while Need passes training,
        /// stopping at one task or after most removals. It returns the finish minute of what
        /// remains. Need is recomputed at every check because it reads kept.
        /// </summary>
        public static int Fits(List<(string Name, int Length)> tasks, int[] days, int rest, int start, int training, int most = 4)
        {
            var kept = new List<int>();
            for (int i = 0; i < tasks.Count; i++) kept.Add(i);
            kept.Sort((x, y) => days[x].CompareTo(days[y]));
            for (int removed = 0; Need() > training && kept.Count > 1 && removed < most; removed++)
                kept.RemoveAt(kept.Count - 1);
            return Need();

            int Need()
            {
                int sum = start;
                foreach (int i in kept) sum += tasks[i].Length;
                // One break between each pair of kept tasks; Max keeps an empty list at start.
                return sum + rest * Math.Max(0, kept.Count - 1);
            }
        }

        private static string Minutes(List<(string Name, int Length)> tasks)
        {
            var values = new string[tasks.Count];
            for (int i = 0; i < tasks.Count; i++) values[i] = tasks[i].Length.ToString();
            return string.Join(" + ", values);
        }

        private static string Rests(int count, int rest, int snack)
        {
            var values = new List<string>();
            // Gives count − 1 gaps with the second one set to snack, so with two tasks snack never
            // appears: count 4, rest 10 and snack 25 give "10 + 25 + 10".
            for (int b = 1; b < count; b++) values.Add((b == 2 ? snack : rest).ToString());
            return string.Join(" + ", values.ToArray());
        }

        private static void AddTasks(List<Picture> lines, List<(string Name, int Length)> tasks)
        {
            foreach (var (name, length) in tasks)
                lines.Add(Facts.Line("q.plan.line.task", name, length.ToString()));
        }

        private List<(string Name, int Length)> Pick(int count, bool school, int step, Random random)
        {
            // Applies the School filter, shuffles, then takes tasks until count is reached; fewer
            // come back when fewer match.
            var list = _content.PlanTasks.FindAll(t => !school || t.School);
            Ask.Shuffle(list, random);
            var result = new List<(string Name, int Length)>();
            foreach (PlanTask task in list)
            {
                if (result.Count == count) break;
                // The length is a random multiple of step inside Min..Max, with low rounding Min
                // up and high rounding Max down: Min 12, Max 40 and step 5 give 15 to 40.
                int low = (task.Min + step - 1) / step;
                int high = task.Max / step;
                result.Add((task.Name, Ask.Between(random, low, high) * step));
            }
            return result;
        }

        /// <summary>
        /// Keeps tempting times other than right and inside earliest..latest, then adds right moved
        /// by ±5, ±15, +30, −10 and −20 where in range. The result of Ask.WithTexts is not used;
        /// the same question object is returned.
        /// </summary>
        public static Question TimeAnswer(Question question, int right, IEnumerable<int> tempting, Random random, int latest = int.MaxValue, int earliest = int.MinValue) {
            var wrong = new List<string>();
            foreach (int offset in tempting) {
                if (offset == right || offset > latest || offset < earliest) continue;
                wrong.Add(RecipeText.Time(offset));
            }
            foreach (int delta in new[] { 5, -5, 15, -15, 30, -10, -20 })
                if (right + delta <= latest && right + delta >= earliest) wrong.Add(RecipeText.Time(right + delta));
            Ask.WithTexts(question, RecipeText.Time(right), wrong, 4, random);
            RecipeText.AcceptTime(question, right);
            return question;
        }
    }
}
