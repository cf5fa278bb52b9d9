using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>Robot Code's robot and its worlds — a little language of moves, and every way of running it.</summary>
    public static class CodeRobot
    {
        /// <summary>One move of the program — forward, or a turn.</summary>
        public readonly struct Step : IEquatable<Step>
        {
            public readonly int Kind;    // Forward, TurnRight, TurnLeft
            public readonly int Count;

            /// <summary>
            /// Turns always carry a count of 0, so two steps that turn the same way compare equal.
            /// </summary>
            public Step(int kind, int count = 0) { Kind = kind; Count = kind == Forward ? count : 0; }

            public bool Equals(Step other) => Kind == other.Kind && Count == other.Count;
            public override bool Equals(object obj) => obj is Step other && Equals(other);
            /// <summary>
            /// Counts below 100 keep this hash unique per step.
            /// </summary>
            public override int GetHashCode() => Kind * 100 + Count;
        }

        public const int Forward = 0, TurnRight = 1, TurnLeft = 2;

        /// <summary>Headings — up, then clockwise.</summary>
        public const int Up = 0, East = 1, Down = 2, West = 3;
        /// <summary>
        /// y grows downward: Up is −1 on the y axis, matching screen rows.
        /// </summary>
        public static readonly int[] Dx = { 0, 1, 0, -1 };
        public static readonly int[] Dy = { -1, 0, 1, 0 };
        public static readonly string[] Arrows = { "↑", "→", "↓", "←" };
        public static string DirectionKey(int facing) => "q.code.dir." + facing;

        public static string Text(Step step, CodeWords words)
        {
            switch (step.Kind)
            {
                case Forward: return string.Format(words.Forward, step.Count);
                case TurnRight: return words.Right;
                default: return words.Left;
            }
        }

        public static int Run(int size, bool[] walls, int start, int facing, IReadOnlyList<Step> program)
            => Run(size, walls, start, ref facing, program);

        /// <summary>The square the robot ends on, or −1 if a move walks off the map or into a wall.</summary>
        public static int Run(int size, bool[] walls, int start, ref int facing, IReadOnlyList<Step> program)
        {
            var x = start % size;
            var y = start / size;
            foreach (var step in program)
            {
                if (step.Kind == TurnRight) { facing = (facing + 1) % 4; continue; }
                // Adding 3 turns one quarter left without giving a negative remainder.
                if (step.Kind == TurnLeft) { facing = (facing + 3) % 4; continue; }
                for (var i = 0; i < step.Count; i++)
                {
                    x += Dx[facing];
                    y += Dy[facing];
                    // The check runs on every single square, not only the end of a move, so a path
                    // through a wall fails even when the move ends on an open square.
                    if (x < 0 || y < 0 || x >= size || y >= size || (walls != null && walls[y * size + x])) return -1;
                }
            }
            return y * size + x;
        }

        /// <summary>Squares ahead of the robot before a wall or the edge.</summary>
        public static int Room(int size, bool[] walls, int at, int facing)
        {
            var x = at % size;
            var y = at / size;
            var open = 0;
            while (true)
            {
                x += Dx[facing];
                y += Dy[facing];
                // open counts only the squares before the first blocked one, so 0 means the square
                // directly ahead is off the map or a wall.
                if (x < 0 || y < 0 || x >= size || y >= size || (walls != null && walls[y * size + x])) return open;
                open++;
            }
        }

        /// <summary>A random program of forward moves and turns that stays on the map and ends away from the start, or null; the squares it steps on go into visited.</summary>
        public static List<Step> RandomProgram(int size, bool[] walls, int start, int facing, int forwards, bool uTurns, Random random, List<int> visited = null)
        {
            // After sixty failed tries this returns null, and callers must draw again.
            for (var tries = 0; tries < 60; tries++)     // a run that ends home isn't an exercise
            {
                var program = new List<Step>();
                int at = start, head = facing;
                var cells = new List<int> { start };
                var ok = true;
                for (var i = 0; i < forwards && ok; i++)
                {
                    if (i > 0)
                    {
                        var turns = new List<Step>();
                        foreach (var side in new[] { TurnRight, TurnLeft })
                            if (Room(size, walls, at, side == TurnRight ? (head + 1) % 4 : (head + 3) % 4) > 0) turns.Add(new Step(side));
                        // One time in five, if there is room behind, the program makes two
                        // identical turns and goes back the way it came.
                        if (uTurns && random.Next(5) == 0 && Room(size, walls, at, (head + 2) % 4) > 0)
                        {
                            var side = random.Next(2) == 0 ? TurnRight : TurnLeft;
                            program.Add(new Step(side)); program.Add(new Step(side));
                            head = (head + 2) % 4;
                        }
                        else if (turns.Count > 0)
                        {
                            var turn = Ask.Pick(turns, random);
                            program.Add(turn);
                            head = turn.Kind == TurnRight ? (head + 1) % 4 : (head + 3) % 4;
                        }
                        else { ok = false; break; }
                    }
                    // Moves are capped at size−1 even on an open board.
                    var limit = Math.Min(Room(size, walls, at, head), size - 1);
                    if (limit == 0) { ok = false; break; }
                    var steps = Ask.Between(random, 1, limit);
                    program.Add(new Step(Forward, steps));
                    // The position uses the flat index. Room already kept each step on the map, so
                    // no row wrap can happen here.
                    for (var s = 0; s < steps; s++) { at += Dx[head] + Dy[head] * size; cells.Add(at); }
                }
                if (ok && at != start)
                {
                    // visited is filled only on success, so a null result leaves the caller's list
                    // unchanged.
                    visited?.Clear();
                    visited?.AddRange(cells);
                    return program;
                }
            }
            return null;
        }
        public static List<Picture> Lines(IReadOnlyList<Step> program, CodeWords words, int blank = -1)
        {
            var lines = new List<Picture>();
            for (var i = 0; i < program.Count; i++)
                lines.Add(Facts.Line("q.code.step", (i + 1).ToString(), i == blank ? words.Blank : Text(program[i], words)));
            return lines;
        }

        /// <summary>The world — the robot, its goal, and the walls the program has to get round.</summary>
        public static Picture Grid(int size, int start, int goal, bool[] walls)
        {
            var cells = new int[size * size];
            for (var i = 0; i < cells.Length; i++) cells[i] = walls != null && walls[i] ? RobotMaker.WallToken : -2;
            if (goal >= 0) cells[goal] = RobotMaker.GoalToken;
            // The robot is drawn last, so it covers a goal placed on the start square.
            cells[start] = RobotMaker.RobotToken;
            var picture = Picture.GridOf(size, cells, GridMode.Tokens);
            picture.Labels = true;   // squares carry their names — the question talks about squares
            return picture;
        }

        /// <summary>
        /// Columns become letters and rows become numbers starting from 1: on a 5-wide board, spot
        /// 7 is C2.
        /// </summary>
        public static string Square(int spot, int size) => ((char)('A' + spot % size)) + (spot / size + 1).ToString();

        /// <summary>The route itself, square by square — the map without the arrows.</summary>
        public static string Trace(int size, int start, int facing, IReadOnlyList<Step> program)
        {
            var x = start % size;
            var y = start / size;
            var path = new System.Text.StringBuilder(Square(start, size));
            foreach (var step in program)
            {
                if (step.Kind == TurnRight) { facing = (facing + 1) % 4; continue; }
                if (step.Kind == TurnLeft) { facing = (facing + 3) % 4; continue; }
                // A whole move is applied at once and no bounds are checked, so the program is
                // expected to stay on the map.
                x += Dx[facing] * step.Count;
                y += Dy[facing] * step.Count;
                path.Append(' ').Append(Arrows[facing]).Append(' ').Append(Square(y * size + x, size));
            }
            return path.ToString();
        }

        /// <summary>The square written row first, as "1A".</summary>
        public static string SquareBackwards(int spot, int size) => (spot / size + 1) + ((char)('A' + spot % size)).ToString();

        /// <summary>Scattered walls, kept clear of everything the program and the choices stand on.</summary>
        public static bool[] Walls(int size, int count, ICollection<int> keepFree, Random random)
        {
            var walls = new bool[size * size];
            var placed = 0;
            // Walls go onto squares in a random order, so the first count squares that are not in
            // keepFree get walls. Fewer walls are placed if too few squares are free.
            foreach (var cell in Ask.Distinct(random, size * size, size * size))
            {
                if (placed >= count) break;
                if (keepFree.Contains(cell)) continue;
                walls[cell] = true;
                placed++;
            }
            return walls;
        }
    }
}
