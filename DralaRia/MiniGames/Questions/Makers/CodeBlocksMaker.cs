/*
 * Builds a question that asks which square a robot ends on after a random program on an open grid.
 * The level sets the grid size and the number of forward moves. Programs are drawn until
 * CodeRobot.RandomProgram returns one, and CodeRobot.Run gives the true end square. Misreadings of
 * the same program then supply the first distractors: screen-relative turns, swapped or dropped
 * turns, a miscounted last move, and the start square. The remaining squares of the grid follow
 * them.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>Code Blocks — read the program and find the square where the robot ends.</summary>
    public sealed class CodeBlocksMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        public CodeBlocksMaker(SkillGameContent content) => _content = content ?? throw new ArgumentNullException(nameof(content));

        public override int Levels => 8;

        public override Question Make(int level, Random random)
        {
            // Indexed by level - 1: level 1 is a 4 by 4 grid with one forward move, and level 8 is
            // a 6 by 6 grid with six.
            int[] sizes = { 4, 4, 5, 5, 6, 6, 6, 6 };
            int[] moves = { 1, 2, 3, 3, 4, 5, 5, 6 };
            var n = sizes[level - 1];
            var words = _content.CodeWords;
            List<CodeRobot.Step> program;
            int start;
            int facing;
            // Each failed draw tries a fresh start and heading, because RandomProgram returns null
            // after its own 60 tries.
            do
            {
                start = random.Next(n * n);
                facing = random.Next(4);
                // Null walls means an open grid, and from level 5 on the program may contain
                // U-turns.
                program = CodeRobot.RandomProgram(n, null, start, facing, moves[level - 1], level >= 5, random);
            } while (program == null);
            var end = CodeRobot.Run(n, null, start, facing, program);

            var candidates = new List<int> { ScreenTurns(n, start, facing, program) };   // turns read as screen directions
            // left and right swapped
            candidates.Add(CodeRobot.Run(n, null, start, facing, program.ConvertAll(SwapTurns)));
            candidates.Add(CodeRobot.Run(n, null, start, facing, program.FindAll(s => s.Kind == CodeRobot.Forward)));   // turns left out
            // Only the last forward move is miscounted; a count that walks off the map makes Run
            // return -1, and that candidate is dropped below.
            var last = program.FindLastIndex(s => s.Kind == CodeRobot.Forward);
            foreach (var delta in new[] { 1, -1 })   // one step too many, one too few
            {
                var miscount = new List<CodeRobot.Step>(program);
                miscount[last] = new CodeRobot.Step(CodeRobot.Forward, program[last].Count + delta);
                candidates.Add(CodeRobot.Run(n, null, start, facing, miscount));
            }
            candidates.Add(start);   // the start square
            var texts = new List<string>();
            foreach (var spot in candidates)
                if (spot >= 0 && spot != end) texts.Add(CodeRobot.Square(spot, n));
            Ask.Shuffle(texts, random);
            // Every other square follows the shuffled misreadings in random order, giving a full
            // supply of wrong answers.
            foreach (var spot in Ask.Distinct(random, n * n, n * n))
                if (spot != end) texts.Add(CodeRobot.Square(spot, n));

            var lines = new List<Picture> { Facts.Line("q.code.facing", Ask.Key(CodeRobot.DirectionKey(facing))) };
            lines.AddRange(CodeRobot.Lines(program, words));
            var question = Ask.WithTexts(new Question
            {
                PromptKey = "q.code.ask.where", Picture = Picture.RowOf(CodeRobot.Grid(n, start, -1, null), Facts.Of(lines)),
                TimeLimit = Facts.Clock(level, 7, 45, 15)
            }.Because("q.why.code_blocks.path", CodeRobot.Trace(n, start, facing, program)),
                CodeRobot.Square(end, n), texts, level == 1 ? 3 : 4, random);
            // The row-first spelling is accepted too: end square 7 on a grid of 4 is D2, so 2D
            // also counts.
            question.Accept.Add(CodeRobot.SquareBackwards(end, n));
            return question;
        }

        private static CodeRobot.Step SwapTurns(CodeRobot.Step step)
            => step.Kind == CodeRobot.TurnRight ? new CodeRobot.Step(CodeRobot.TurnLeft)
             : step.Kind == CodeRobot.TurnLeft ? new CodeRobot.Step(CodeRobot.TurnRight) : step;

        /// <summary>Where the program ends if a right turn means facing right on screen and a left turn facing left; −1 off the map.</summary>
        private static int ScreenTurns(int size, int start, int facing, List<CodeRobot.Step> program)
        {
            // Turns set an absolute screen heading instead of rotating, and each forward move
            // jumps its whole count, so only the final square is checked against the edges.
            var x = start % size;
            var y = start / size;
            var dir = facing;
            foreach (var step in program)
            {
                if (step.Kind == CodeRobot.TurnRight) { dir = CodeRobot.East; continue; }
                if (step.Kind == CodeRobot.TurnLeft) { dir = CodeRobot.West; continue; }
                x += CodeRobot.Dx[dir] * step.Count;
                y += CodeRobot.Dy[dir] * step.Count;
            }
            return x >= 0 && y >= 0 && x < size && y < size ? y * size + x : -1;
        }
    }
}
