/*
 * Builds block-and-break timing questions. Make turns the level into a case, draws a block length
 * and a short break, and adds picture lines and an explanation. It then passes the right number or
 * time, with distractors, to Ask.WithNumbers or PlanMaker.TimeAnswer. Span gives the minutes from
 * start to finish of work cut into blocks, and Rests spells out the same breaks for the
 * explanation, so their loops must stay alike. Times are minutes from midnight, 16 * 60 being
 * 16:00.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// «Блоки и перерывы»: работа делится на блоки, между ними короткие перерывы,
    /// а на старших уровнях — длинный после каждого четвёртого блока.
    /// </summary>
    public sealed class FocusMaker : QuestionMaker
    {
        public override int Levels => 8;

        /// <summary>Все перерывы через « + »: тот же разрез, что в <see cref="Span"/>.</summary>
        private static string Rests(int work, int block, int rest, int every, int longRest)
        {
            // Adds one entry per gap between blocks, using the long break when every divides the
            // gap number: work 95, block 20, rest 5, every 4 and long 15 give "5 + 5 + 5 + 15".
            var values = new System.Collections.Generic.List<string>();
            for (int b = 1; b < (work + block - 1) / block; b++)
                values.Add((every > 0 && b % every == 0 ? longRest : rest).ToString());
            return string.Join(" + ", values.ToArray());
        }

        public static int Span(int work, int block, int rest, int every, int longRest)
        {
            // Blocks is work / block rounded up, and a break follows every block but the last.
            // Every = 0 switches long breaks off and, through &&, skips a modulo by zero. With the
            // numbers above this gives 5 blocks and 95 + 30 = 125.
            int blocks = (work + block - 1) / block;
            int total = work;
            for (int b = 1; b < blocks; b++) total += every > 0 && b % every == 0 ? longRest : rest;
            return total;
        }

        public override Question Make(int level, Random random)
        {
            // Level 7 runs the long-break finish case as 8 and level 8 runs the start-time default
            // case; other levels keep their number.
            int clean = level switch { 8 => 9, 7 => 8, _ => level };
            // TimeLimit for the last two levels, zero for the rest.
            int hours = level switch { 8 => 45, 7 => 50, _ => 0 };
            int step = clean >= 6 ? Ask.Pick(new[] { 20, 25 }, random) : Ask.Pick(new[] { 15, 20, 25, 30 }, random);
            int rest = Ask.Pick(new[] { 5, 10 }, random);
            var lines = new List<Picture>();
            lines.Add(Facts.Line("q.focus.line.block", step.ToString()));
            switch (clean) {
                case 1:
                {
                    // The cap keeps blocks × step at 120 or less, so step 30 allows at most 4
                    // blocks.
                    int blocks = Ask.Between(random, 2, Math.Min(6, 120 / step));
                    lines.Add(Facts.Line("q.focus.line.blocks", blocks.ToString()));
                    // With 4 blocks of 25 and rest 5 the answer is 100 and the distractors are
                    // 125, 75, 29 and 120; the last counts a break after every block.
                    return Ask.WithNumbers(new Question {
                        PromptKey = "q.focus.ask.work",
                        Picture = Facts.Of(lines)
                    }.Because("q.why.focus_blocks.work", blocks, step, blocks * step),
                        blocks * step, new[] { blocks * step + step, blocks * step - step, blocks + step, blocks * (step + rest) }, 4, random);
                }
                case 2:
                {
                    int blocks = Ask.Between(random, 2, Math.Min(6, 120 / step));
                    bool even = random.Next(4) == 0;
                    // About one task in four divides evenly. Otherwise the last block gets 5 to
                    // step − 5 minutes, so step 20 with 3 blocks gives work 45, 50 or 55, and the
                    // answer stays 3.
                    int work = even
                        ? blocks * step
                        : (blocks - 1) * step + Ask.Between(random, 1, step / 5 - 1) * 5;
                    lines.Add(Facts.Line("q.focus.line.task", work.ToString()));
                    if (!even) lines.Add(Facts.Line("q.focus.line.last"));
                    var q = new Question {
                        PromptKey = "q.focus.ask.blocks",
                        Picture = Facts.Of(lines)
                    };
                    if (even)
                        q.Because("q.why.focus_blocks.blocks_exact",
                            work, step, blocks);
                    else
                        q.Because("q.why.focus_blocks.blocks_part",
                            blocks - 1, step, (blocks - 1) * step, work, work - (blocks - 1) * step, blocks);
                    return Ask.WithNumbers(q, blocks,
                        Array.FindAll(new[] { blocks - 1, blocks + 1, blocks + 2 }, v => v > 0),
                        4, random);
                }
                case 3:
                case 4:
                {
                    int blocks = Ask.Between(random, 3, Math.Min(5, 120 / step));
                    lines.Add(Facts.Line("q.focus.line.rest", rest.ToString()));
                    lines.Add(Facts.Line("q.focus.line.blocks", blocks.ToString()));
                    // Breaks sit only between blocks: 4 blocks of 25 with rest 5 take 100 + 3 × 5
                    // = 115.
                    int total = blocks * step + (blocks - 1) * rest;
                    // Distractors: a break after every block, no breaks, or one break too many or
                    // too few.
                    int[] wrong = { blocks * (step + rest), blocks * step, total + rest, total - rest };
                    // Level 3 asks this total. Level 4 adds a start from 16:00 in 5-minute steps
                    // and asks the finish, shifting each wrong total by the same start.
                    if (clean == 3)
                        return Ask.WithNumbers(new Question {
                            PromptKey = "q.focus.ask.total",
                            Picture = Facts.Of(lines)
                        }.Because("q.why.focus_blocks.total",
                            blocks, step, blocks * step,
                            blocks - 1, rest, (blocks - 1) * rest, total),
                            total, wrong, 4, random);
                    int begin = 16 * 60 + Ask.Between(random, 0, 12) * 5;
                    lines.Add(Facts.Line("q.focus.line.start", RecipeText.Time(begin)));
                    var v = new List<int>();
                    foreach (int w in wrong) v.Add(begin + w);
                    return PlanMaker.TimeAnswer(new Question {
                        PromptKey = "q.focus.ask.finish",
                        Picture = Facts.Of(lines)
                    }.Because("q.why.focus_blocks.finish",
                        blocks, step, blocks * step,
                        blocks - 1, rest, (blocks - 1) * rest,
                        RecipeText.Time(begin), total, RecipeText.Time(begin + total)),
                        begin + total, v, random);
                }
                case 5:
                {
                    int after = Ask.Between(random, 2, 5);
                    // Extra is a multiple of 5 below step + rest, so one more break and block
                    // never fit. Step 20, rest 10 and after 3 use 80 minutes; extra 15 makes a
                    // 95-minute window with answer 3, while minutes / step, ignoring breaks, gives
                    // the distractor 4.
                    int extra = Ask.Between(random, 1, (step + rest) / 5 - 1) * 5;
                    int from = 16 * 60 + Ask.Between(random, 0, 6) * 10;
                    int until = from + after * step + (after - 1) * rest + extra;
                    lines.Add(Facts.Line("q.focus.line.rest", rest.ToString()));
                    lines.Add(Facts.Line("q.focus.line.until",
                        RecipeText.Time(from), RecipeText.Time(until)));
                    int minutes = until - from;
                    return Ask.WithNumbers(new Question {
                        PromptKey = "q.focus.ask.fit",
                        Picture = Facts.Of(lines)
                    }.Because("q.why.focus_blocks.fit",
                        minutes, after, step, after - 1, rest, after * step + (after - 1) * rest),
                        after, new[] { after + 1, after - 1, minutes / step }, 4, random);
                }
                case 6:
                case 7:
                case 8:
                {
                    // Level 7 adds a 15- or 20-minute long break after every fourth block; level 6
                    // gets every = 0 and no long breaks.
                    int longRest = clean >= 7 ? Ask.Pick(new[] { 15, 20 }, random) : 0;
                    int every = clean >= 7 ? 4 : 0;
                    int blocks;
                    int work;
                    // With long breaks, 5 or 6 blocks guarantee a fourth gap, while level 6 uses 3
                    // to 5 blocks. The last block runs 10 to step − 5 minutes, and the loop
                    // rejects work that is a whole number of blocks.
                    do {
                        blocks = clean >= 7 ? Ask.Between(random, 5, step == 20 ? 6 : 5) : Ask.Between(random, 3, 5);
                        work = (blocks - 1) * step + Ask.Between(random, 2, step / 5 - 1) * 5;
                    } while (work % step == 0);
                    // Starts from 15:30 in 10-minute steps, or for level 7 in 5-minute steps plus
                    // an optional 5.
                    int begin = 15 * 60 + 30 + Ask.Between(random, 0, 12) * (clean == 8 ? 5 : 10) + (clean == 8 ? 5 * Ask.Between(random, 0, 1) : 0);
                    // Step 20, rest 5, long 15 and work 95 give span 125, so a 15:30 start ends at
                    // 17:35.
                    int span = Span(work, step, rest, every, longRest);
                    lines.Add(Facts.Line("q.focus.line.rest", rest.ToString()));
                    if (every > 0) lines.Add(Facts.Line("q.focus.line.long", every.ToString(), longRest.ToString(), rest.ToString()));
                    lines.Add(Facts.Line("q.focus.line.task", work.ToString()));
                    lines.Add(Facts.Line("q.focus.line.last"));
                    lines.Add(Facts.Line("q.focus.line.start", RecipeText.Time(begin)));
                    int finish = begin + span;
                    // Distractors ignore breaks, count the last block as full, add or drop one
                    // break, count a short break as long, add an extra long break, or put a break
                    // after every block.
                    return PlanMaker.TimeAnswer(new Question {
                        PromptKey = "q.focus.ask.finish",
                        Picture = Facts.Of(lines), TimeLimit = hours
                    }.Because("q.why.focus_blocks.finish_last",
                        blocks, Rests(work, step, rest, every, longRest),
                        span - work, work, span,
                        RecipeText.Time(begin), RecipeText.Time(finish)),
                        finish, new[] { begin + work, begin + blocks * step + span - work, finish + rest, finish - rest, finish + longRest - rest, finish + longRest, begin + blocks * (step + rest) }, random);
                }
                default:
                {
                    int blocks;
                    int work;
                    do {
                        blocks = Ask.Between(random, 5, step == 20 ? 6 : 5);
                        work = (blocks - 1) * step + Ask.Between(random, 2, step / 5 - 1) * 5;
                    } while (work % step == 0);
                    // Level 8 runs the long-break case backwards, with long breaks fixed at 15.
                    // The end falls on a 5-minute mark from 19:00, and the answer is end − span.
                    int span = Span(work, step, rest, 4, 15);
                    int end = 19 * 60 + Ask.Between(random, 0, 11) * 5;
                    lines.Add(Facts.Line("q.focus.line.rest", rest.ToString()));
                    lines.Add(Facts.Line("q.focus.line.long", 4.ToString(), 15.ToString(), rest.ToString()));
                    lines.Add(Facts.Line("q.focus.line.task", work.ToString()));
                    lines.Add(Facts.Line("q.focus.line.last"));
                    lines.Add(Facts.Line("q.focus.line.end", RecipeText.Time(end)));
                    int begin = end - span;
                    // Distractors subtract only the work, misplace the long break by 15 − rest
                    // either way, shift by one short break, or put a break after every full block.
                    return PlanMaker.TimeAnswer(new Question {
                        PromptKey = "q.focus.ask.start",
                        Picture = Facts.Of(lines), TimeLimit = hours
                    }.Because("q.why.focus_blocks.start_last",
                        blocks, Rests(work, step, rest, 4, 15), span - work, work, span, RecipeText.Time(end), RecipeText.Time(begin)),
                        begin, new[] { end - work, begin + 15 - rest, begin - 15 + rest, begin - rest, begin + rest, end - blocks * (step + rest) }, random);
                }
            }
        }
    }
}
