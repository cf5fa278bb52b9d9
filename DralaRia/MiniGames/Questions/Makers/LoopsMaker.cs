/*
 * Builds counting questions for eight levels from short programs made of repeat blocks: squares
 * moved, a counter's final value, how many repeats reach a goal, and which way a robot ends up
 * facing. Each level draws a few random numbers, computes the answer with plain arithmetic, and
 * writes the program from the CodeWords templates. It then pairs the answer with distractors built
 * from common slips, such as adding instead of multiplying or counting one repeat too many. The
 * private helpers only format text, and nested loops come from passing one Repeat string into
 * another.
 */
namespace DralaRia.MiniGames.Questions.Makers
{
    using DralaRia.MiniGames.Definitions;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Questions about repeats and about loops hiding inside loops.
    /// </summary>
    public sealed class LoopsMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        /// <param name="content">The game's text and code vocabulary.</param>
        public LoopsMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => 8;

        /// <summary>
        /// Fills the CodeWords.Repeat template with the count and the block's parts joined by
        /// CodeWords.Join. A part may itself be a Repeat string, which is how nested loops are
        /// written.
        /// </summary>
        private string Repeat(int times, params string[] block)
        {
            return string.Format(
                _content.CodeWords.Repeat,
                times,
                string.Join(_content.CodeWords.Join, block));
        }

        private string Forward(int count)
        {
            return string.Format(_content.CodeWords.Forward, count);
        }

        private string Add(int count)
        {
            return string.Format(_content.CodeWords.Add, count);
        }

        private string Subtract(int count)
        {
            return string.Format(_content.CodeWords.Subtract, count);
        }

        private static Picture Program(params Picture[] lines)
        {
            return Picture.LinesOf(lines);
        }

        /// <summary>
        /// Numbers a program line through the q.code.step text key.
        /// </summary>
        private static Picture Step(int number, string text)
        {
            return Facts.Line("q.code.step", number.ToString(), text);
        }

        /// <inheritdoc />
        public override Question Make(int level, Random random)
        {
            CodeWords code = _content.CodeWords;
            // Only levels 6, 7 and 8 put this time limit on their question; levels 1 to 5 set
            // none.
            double clock = Facts.Clock(level, 7, 40, 10);

            switch (level)
            {
                case 1:
                {
                    // The answer is times × count. With times 3 and count 2 the answer is 6, and
                    // the distractors are 5, 8 and 4: adding instead of multiplying, one repeat
                    // too many, and one too few.
                    int times = Ask.Between(random, 2, 4);
                    int count = Ask.Between(random, 1, 3);
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.loops.ask.squares",
                        Picture = Program(Step(1, Repeat(times, Forward(count))))
                    }.Because("q.why.loops.repeat", times, count, times * count), times * count,
                        new[] { times + count, times * count + count, times * count - count },
                        3, random);
                }

                case 2:
                {
                    int first = Ask.Between(random, 1, 4);
                    int times = Ask.Between(random, 2, 5);
                    int count = Ask.Between(random, 1, 4);
                    string turn = random.Next(2) == 0 ? code.Right : code.Left;
                    // The turn inside the repeat moves no squares, so only forward steps add up:
                    // first 2, times 3 and count 2 give 2 + 6 = 8.
                    int total = first + times * count;
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.loops.ask.squares",
                        Picture = Program(
                            Step(1, Forward(first)),
                            Step(2, Repeat(times, Forward(count), turn)))
                    }.Because("q.why.loops.before", first, count, times, times * count, total),
                        total,
                        new[] { times * count, first + count, (first + count) * times, total + count },
                        4, random);
                }

                // Levels 3 and 4 share these draws, except that level 4's upper bound for times is
                // one higher, and level 4 adds a subtraction inside the block.
                case 3:
                case 4:
                {
                    int start = Ask.Between(random, 0, 10);
                    int times = Ask.Between(random, 2, level == 3 ? 5 : 6);
                    int count = Ask.Between(random, 2, 9);
                    if (level == 3)
                    {
                        return Ask.WithNumbers(new Question
                        {
                            PromptKey = "q.loops.ask.counter",
                            Picture = Program(
                                Facts.Line("q.loops.line.start", start.ToString()),
                                Step(1, Repeat(times, Add(count))))
                        }.Because("q.why.loops.counter", start, count, times, times * count, start + times * count),
                            start + times * count,
                            new[] { times * count, start + count, start + times * count + count, start + times + count },
                            4, random);
                    }
                    else
                    {
                        // take stays below count, so each pass raises the counter by at least 1.
                        // Because count is at least 2, the range 1 to count - 1 is never empty.
                        int take = Ask.Between(random, 1, count - 1);
                        // For start 5, times 3, count 7 and take 2, the counter ends at 5 + 3 × 5
                        // = 20.
                        int result = start + times * (count - take);
                        return Ask.WithNumbers(new Question
                        {
                            PromptKey = "q.loops.ask.counter",
                            Picture = Program(
                                Facts.Line("q.loops.line.start", start.ToString()),
                                Step(1, Repeat(times, Add(count), Subtract(take))))
                        }.Because("q.why.loops.counter_take", start, count, take, count - take, times,
                            times * (count - take), result),
                            result,
                            new[] { start + times * count, start + count - take, result + count - take, start + times * (count + take) },
                            4, random);
                    }
                }

                case 5:
                {
                    // Half the questions have no leading forward line, in which case first is 0
                    // and the goal is an exact multiple of step.
                    int first = random.Next(2) == 0 ? 0 : Ask.Between(random, 1, 5);
                    int step = Ask.Between(random, 2, 5);
                    int times = Ask.Between(random, 2, 8);
                    int goal = first + times * step;
                    List<Picture> lines = new List<Picture>();
                    Question question;
                    lines.Add(Facts.Line("q.loops.line.goal", goal.ToString()));

                    if (first > 0)
                    {
                        lines.Add(Step(1, Forward(first)));
                    }

                    // lines.Count gives the repeat line its number: 1 when there is no leading
                    // step, and 2 when step 1 is the leading forward. The repeat count is written
                    // as code.Blank, the value being asked for.
                    lines.Add(Step(lines.Count, string.Format(code.Repeat, code.Blank, Forward(step))));
                    question = new Question
                    {
                        PromptKey = "q.loops.ask.times",
                        PromptArgs = new[] { code.Blank },
                        Picture = Facts.Of(lines)
                    };

                    // With a leading step, the explanation takes those squares off the goal first:
                    // goal 23, first 3 and step 4 give (23 - 3) / 4 = 5 repeats.
                    if (first > 0)
                    {
                        question.Because("q.why.loops.times_before", goal, first, goal - first, step, times);
                    }
                    else
                    {
                        question.Because("q.why.loops.times", goal, step, times);
                    }

                    return Ask.WithNumbers(question, times,
                        new[] { goal / step + (first > 0 ? 0 : 1), times + 1, times - 1, goal - step },
                        4, random);
                }

                case 6:
                {
                    int outer = Ask.Between(random, 2, 4);
                    int inner = Ask.Between(random, 2, 4);
                    int count = Ask.Between(random, 1, 3);
                    // Nested repeats multiply: outer 3, inner 2 and count 2 move 3 × 2 × 2 = 12
                    // squares.
                    int total = outer * inner * count;
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.loops.ask.squares",
                        Picture = Program(Step(1, Repeat(outer, Repeat(inner, Forward(count))))),
                        TimeLimit = clock
                    }.Because("q.why.loops.nested", inner, count, inner * count, outer, total),
                        total,
                        new[] { outer + inner + count, outer * inner + count, (outer + inner) * count, total + count },
                        4, random);
                }

                case 7:
                {
                    int facing = random.Next(4);
                    int turns = Ask.Between(random, 2, 7);
                    bool twice = random.Next(2) == 0;
                    bool right = random.Next(2) == 0;
                    // The mixed block turns right twice and left once, which is a net single right
                    // turn per repeat, so it counts like a plain right block.
                    string[] block = twice ? new[] { code.Right, code.Right, code.Left } : new[] { right ? code.Right : code.Left };
                    // Right turns count +1 and left turns count -1 on the direction index.
                    int net = twice || right ? turns : -turns;
                    // Adding 4 before the second modulo keeps the result in 0 to 3 when net is
                    // negative. For example, facing 1 with three lefts gives (1 - 3) % 4 = -2, and
                    // adding 4 then taking % 4 gives 2.
                    int end = ((facing + net) % 4 + 4) % 4;
                    List<string> wrong = new List<string>();

                    for (int d = 0; d < 4; d++)
                    {
                        wrong.Add("q.code.toward." + d);
                    }

                    Question question = new Question
                    {
                        PromptKey = "q.loops.ask.facing",
                        TimeLimit = clock,
                        Picture = Program(
                            Facts.Line("q.code.facing", Ask.Key(CodeRobot.DirectionKey(facing))),
                            Step(1, Repeat(turns, block)))
                    };
                    List<string> spins = new List<string>();

                    for (int n = 1; n <= turns; n++)
                    {
                        // Records the arrow after each repeat for the explanation, stepping one
                        // direction per pass in the sign of net.
                        spins.Add(CodeRobot.Arrows[((facing + (net > 0 ? n : -n)) % 4 + 4) % 4]);
                    }

                    string path = string.Join(" ", spins);

                    if (twice)
                    {
                        question.Because("q.why.loops.turn_mixed", Ask.Key(CodeRobot.DirectionKey(facing)), path,
                            Ask.Key(CodeRobot.DirectionKey(end)));
                    }
                    else
                    {
                        question.Because("q.why.loops.turn", Ask.Key(CodeRobot.DirectionKey(facing)),
                            Ask.Key(CodeRobot.DirectionKey(right ? 1 : 3)), path, Ask.Key(CodeRobot.DirectionKey(end)));
                    }

                    // The answer texts are the four q.code.toward keys in direction order, so the
                    // answer index is end itself.
                    return Ask.WithFixedTexts(question, end, wrong.ToArray());
                }

                // Level 8, and any level not listed above, lands here.
                default:
                {
                    int start = Ask.Between(random, 0, 10);
                    int outer = Ask.Between(random, 2, 4);
                    int inner = Ask.Between(random, 2, 3);
                    int skip = Ask.Between(random, 1, 3);
                    // count is built as inner × skip plus an extra 1 to 5. Each outer pass
                    // therefore nets that extra, and the counter never ends below start.
                    int count = inner * skip + Ask.Between(random, 1, 5);
                    // pad recovers that extra. Start 4, outer 3, inner 2, skip 2 and an extra 3
                    // give count 7, pad 3 and result 4 + 3 × 3 = 13.
                    int pad = count - inner * skip;
                    int result = start + outer * pad;
                    // The distractors model four slips: subtracting skip only once per pass,
                    // applying the inner subtractions only once overall, adding skip to the
                    // result, and counting a single outer pass.
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.loops.ask.counter",
                        TimeLimit = clock,
                        Picture = Program(
                            Facts.Line("q.loops.line.start", start.ToString()),
                            Step(1, Repeat(outer, Add(count), Repeat(inner, Subtract(skip)))))
                    }.Because("q.why.loops.nested_counter", start, count, inner, skip, pad, outer, outer * pad, result),
                        result,
                        new[] { start + outer * (count - skip), start + outer * count - inner * skip, result + skip, start + count - inner * skip },
                        4, random);
                }
            }
        }
    }
}
