/*
 * Two question makers build robot-program puzzles on a size-by-size grid: one changes a single
 * step of a randomly built route and asks which step is wrong, the other hides one step and asks
 * what it was. Both draw a start cell and a facing, get a program and its visited cells from
 * CodeRobot.RandomProgram, take the last visited cell as the goal, and add walls. They then keep
 * redrawing until the puzzle has exactly one answer, which they check by running candidate steps
 * through CodeRobot.Run. GuideRobotMaker reuses FindBugMaker's per-level tables and its Candidates
 * list, so changing those changes both makers.
 */
namespace DralaRia.MiniGames.Questions.Makers
{
    using DralaRia.MiniGames.Definitions;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Questions about code with a mistake in it.
    /// </summary>
    public sealed class FindBugMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        /// <param name="content">The game's text and code vocabulary.</param>
        public FindBugMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => 8;

        /// <summary>
        /// Per-level tables, indexed by level - 1 for levels 1 to 8: the grid side length, the
        /// Forwards value passed to CodeRobot.RandomProgram, and how many walls CodeRobot.Walls is
        /// asked for. Each table must keep at least Levels entries.
        /// </summary>
        internal static readonly int[] Sizes = { 4, 4, 5, 5, 5, 6, 6, 6 };
        internal static readonly int[] Forwards = { 2, 2, 2, 3, 3, 4, 4, 5 };
        internal static readonly int[] WallCounts = { 0, 0, 2, 3, 4, 5, 6, 7 };

        /// <summary>
        /// Lists every step a puzzle may use: the two turn kinds (1 and 2, with count 0) and a kind
        /// 0 forward step for each count from 1 to size - 1. For size 4 this gives five steps:
        /// (1,0), (2,0), (0,1), (0,2), (0,3).
        /// </summary>
        internal static List<CodeRobot.Step> Candidates(int size)
        {
            List<CodeRobot.Step> options = new List<CodeRobot.Step> { new CodeRobot.Step(1, 0), new CodeRobot.Step(2, 0) };

            for (int count = 1; count < size; count++)
            {
                options.Add(new CodeRobot.Step(0, count));
            }

            return options;
        }

        /// <summary>
        /// The steps that, changed to another step, make the program reach the goal.
        /// </summary>
        public static List<int> Fixable(int size, bool[] walls, int start, int facing, int goal, IReadOnlyList<CodeRobot.Step> program)
        {
            // Holds zero-based step indexes in increasing order. Make accepts the puzzle only when
            // this holds exactly one index.
            List<int> places = new List<int>();

            for (int index = 0; index < program.Count; index++)
            {
                // Tries every candidate except the step already there, so the cost is at most
                // program.Count × (size + 1) robot runs, for example 25 runs for 5 steps on a
                // 4-grid.
                foreach (CodeRobot.Step option in Candidates(size))
                {
                    if (option.Equals(program[index]))
                    {
                        continue;
                    }

                    // Copies the program with only this index replaced, so the caller's list stays
                    // unchanged between trials.
                    List<CodeRobot.Step> trial = new List<CodeRobot.Step>(program) { [index] = option };

                    if (CodeRobot.Run(size, walls, start, facing, trial) == goal)
                    {
                        places.Add(index);
                        // One working replacement is enough to mark this index, and stopping here
                        // keeps each index in the list once.
                        break;
                    }
                }
            }

            return places;
        }

        /// <inheritdoc />
        public override Question Make(int level, Random random)
        {
            // level must be 1 to 8 because it indexes the per-level tables directly.
            int size = Sizes[level - 1];
            CodeWords code = _content.CodeWords;

            // Draws whole puzzles until one passes every check below, and each rejected draw
            // starts over with a new start cell and facing.
            while (true)
            {
                int start = random.Next(size * size);
                int facing = random.Next(4);
                List<int> halfway = new List<int>();
                // Level 2 adds one to the Forwards value half the time. RandomProgram fills
                // halfway with cells, and a null program makes the loop draw again.
                List<CodeRobot.Step> broken = CodeRobot.RandomProgram(size, null, start, facing,
                        Forwards[level - 1] + (level == 2 && random.Next(2) == 0 ? 1 : 0), level >= 5, random, halfway);

                if (broken == null)
                {
                    continue;
                }

                // The last cell in halfway becomes the goal, so the unchanged program is the
                // reference the puzzle is built from.
                int goal = halfway[halfway.Count - 1];
                bool[] walls = CodeRobot.Walls(size, WallCounts[level - 1], halfway, random);
                // buggy is the zero-based index of the step to change, and players answer with
                // buggy + 1.
                int buggy = random.Next(broken.Count);
                List<CodeRobot.Step> program = new List<CodeRobot.Step>(broken);
                CodeRobot.Step was = broken[buggy];

                if (was.Kind == 0)
                {
                    // A forward step has its count moved by one. The count goes up when it is 1,
                    // so it never drops to 0, and otherwise goes up or down at random: count 3
                    // becomes 2 or 4, and count 1 becomes 2.
                    int count = was.Count == 1 || random.Next(2) == 0 ? was.Count + 1 : was.Count - 1;
                    program[buggy] = new CodeRobot.Step(0, count);
                }
                else
                {
                    // A turn is swapped for the other turn kind, 1 for 2 and 2 for 1.
                    program[buggy] = new CodeRobot.Step(was.Kind == 1 ? 2 : 1, 0);
                }

                // A change that still ends on the goal would leave nothing to find, so the draw is
                // thrown away.
                if (CodeRobot.Run(size, walls, start, facing, program) == goal)
                {
                    continue;
                }

                List<int> fixable = Fixable(size, walls, start, facing, goal, program);

                // Keeps only puzzles where the changed step is the one and only place whose
                // replacement reaches the goal, so the answer is unambiguous.
                if (fixable.Count != 1 || fixable[0] != buggy)
                {
                    continue;
                }

                List<int> choices = new List<int>();

                // The wrong answers are every other 1-based step number. For example, 5 steps with
                // buggy 2 give choices 1, 2, 4, 5 and the answer 3.
                for (int step = 1; step <= program.Count; step++)
                {
                    if (step != buggy + 1)
                    {
                        choices.Add(step);
                    }
                }

                // The code panel starts with the facing line, followed by the program lines. Here
                // -1 is passed as the index that GuideRobotMaker uses for its hidden step.
                List<Picture> code_lines = new List<Picture> { Facts.Line("q.code.facing", Ask.Key(CodeRobot.DirectionKey(facing))) };
                code_lines.AddRange(CodeRobot.Lines(program, code, -1));

                Question question = new Question
                {
                    PromptKey = "q.bug.ask",
                    Picture = Picture.RowOf(CodeRobot.Grid(size, start, goal, walls), Facts.Of(code_lines)),
                    TimeLimit = Facts.Clock(level, 7, 50, 15)
                };

                // The explanation quotes the unchanged step and traces the unchanged program. At
                // most four answers are shown, and fewer when the program is shorter.
                return Ask.WithNumbers(question.Because("q.why.find_bug.fix", buggy + 1, CodeRobot.Text(broken[buggy], code), CodeRobot.Trace(size, start, facing, broken)),
                    buggy + 1, choices, Math.Min(4, program.Count), random);
            }
        }
    }

    /// <summary>
    /// Questions about code with a step taken out, which has to be filled in again.
    /// </summary>
    public sealed class GuideRobotMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        /// <param name="content">The game's text and code vocabulary.</param>
        public GuideRobotMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => 8;

        /// <summary>
        /// Returns every candidate step of the asked group (kinds other than 0 when turn is true,
        /// kind 0 otherwise) that makes the program end on goal when placed at index gap. Make
        /// accepts a puzzle only when exactly one step fits.
        /// </summary>
        public static List<CodeRobot.Step> Fits(int size, bool[] walls, int start, int facing, int goal,
            IReadOnlyList<CodeRobot.Step> program, int gap, bool turn)
        {
            List<CodeRobot.Step> fits = new List<CodeRobot.Step>();

            foreach (CodeRobot.Step option in FindBugMaker.Candidates(size))
            {
                // Kind 0 is the forward kind, and a candidate is kept only when its group matches
                // turn.
                if ((option.Kind != 0) != turn)
                {
                    continue;
                }

                List<CodeRobot.Step> trial = new List<CodeRobot.Step>(program) { [gap] = option };

                if (CodeRobot.Run(size, walls, start, facing, trial) == goal)
                {
                    fits.Add(option);
                }
            }

            return fits;
        }

        /// <inheritdoc />
        public override Question Make(int level, Random random)
        {
            int size = FindBugMaker.Sizes[level - 1];
            CodeWords code = _content.CodeWords;

            while (true)
            {
                int start = random.Next(size * size);
                int facing = random.Next(4);
                List<int> halfway = new List<int>();
                // Built the same way as in FindBugMaker.Make, from the same per-level tables, and
                // a null program makes the loop draw again.
                List<CodeRobot.Step> program = CodeRobot.RandomProgram(size, null, start, facing,
                        FindBugMaker.Forwards[level - 1] + (level == 2 && random.Next(2) == 0 ? 1 : 0), level >= 5, random, halfway);

                if (program == null)
                {
                    continue;
                }

                int goal = halfway[halfway.Count - 1];
                bool[] walls = CodeRobot.Walls(size, FindBugMaker.WallCounts[level - 1], halfway, random);
                List<int> gaps = new List<int>();
                List<int> turns = new List<int>();

                // Sorts step indexes by kind as the names stand: kind 0 steps go into turns and
                // the other kinds into gaps. The choice below reads them crosswise, so a turn
                // question picks from gaps.
                for (int step = 0; step < program.Count; step++)
                {
                    (program[step].Kind == 0 ? turns : gaps).Add(step);
                }

                // A turn step is hidden one time in three, and only when the program has one;
                // otherwise a kind 0 step is hidden.
                bool turn = gaps.Count > 0 && random.Next(3) == 0;
                int missing = Ask.Pick(turn ? gaps : turns, random);

                // Redraws unless exactly one candidate of the right group fills the gap, so the
                // hidden step has a single answer.
                if (Fits(size, walls, start, facing, goal, program, missing, turn).Count != 1)
                {
                    continue;
                }

                List<Picture> code_lines = new List<Picture> { Facts.Line("q.code.facing", Ask.Key(CodeRobot.DirectionKey(facing))) };
                // missing is passed to CodeRobot.Lines as the index of the hidden step.
                code_lines.AddRange(CodeRobot.Lines(program, code, missing));

                Question question = new Question
                {
                    PromptKey = turn ? "q.guide.ask.turn" : "q.guide.ask.forward",
                    PromptArgs = new[] { (missing + 1).ToString() },
                    Picture = Picture.RowOf(CodeRobot.Grid(size, start, goal, walls), Facts.Of(code_lines)),
                    TimeLimit = Facts.Clock(level, 7, 50, 15)
                };
                // The explanation gives the 1-based position and the real step, and traces the
                // full program.
                question.Because("q.why.guide_robot.fill", missing + 1, CodeRobot.Text(program[missing], code),
                    CodeRobot.Trace(size, start, facing, program));

                if (turn)
                {
                    // Turn answers are two fixed texts. Kind 1 is answer index 0 (q.guide.right),
                    // and any other turn kind is index 1 (q.guide.left).
                    return Ask.WithFixedTexts(question, program[missing].Kind == 1 ? 0 : 1, "q.guide.right", "q.guide.left");
                }

                int count = program[missing].Count;
                List<int> numbers = new List<int>();

                // The wrong counts are every value from 1 to size except the real one.
                for (int option = 1; option <= size; option++)
                {
                    if (option != count)
                    {
                        numbers.Add(option);
                    }
                }

                // Orders the wrong counts by distance from the real count, so the nearest come
                // first. With count 3 on a 5-grid, 2 and 4 come before 1 and 5.
                numbers.Sort((a, b) => Math.Abs(a - count).CompareTo(Math.Abs(b - count)));
                // Level 1 shows three answers and later levels show four.
                return Ask.WithNumbers(question, count, numbers, level == 1 ? 3 : 4, random, false, 1);
            }
        }
    }
}
