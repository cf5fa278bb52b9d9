using System;
using System.Collections.Generic;
using DralaRia.Learning;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// A robot on a grid, a goal to reach, and pictures of arrow programs to
    /// choose between. The right one is the shortest path to the goal; the
    /// others are changed copies of it that hit a wall, leave the board or
    /// stop somewhere else.
    /// </summary>
    public sealed class RobotMaker : QuestionMaker
    {
        public const int Left = 0;
        public const int Right = 1;
        public const int Up = 2;
        public const int Down = 3;

        /// <summary>
        /// Token codes; Reaches and ShortestPath tell walls apart from other cells by comparing
        /// against WallToken.
        /// </summary>
        public static readonly int RobotToken = Token.Make(0, 2, false);
        public static readonly int GoalToken = Token.Make(4, 3, false);
        public static readonly int WallToken = Token.Make(1, 8, false);

        // 1: 3×3 board; 2-3: 4×4; 4-5: 5×5; 6-8: as wide as the level. No
        //    walls on 1-2, then two more each level up to 6, then 14 and 20.
        //    Levels 7 and 8 have a time limit.
        public override int Levels
        {
            get
            {
                return 8;
            }
        }

        public override Question Make(int level, Random random)
        {
            // Levels 6 to 8 use the level number as the board side, giving boards of 6×6 to 8×8.
            int size = level == 1 ? 3 : level <= 3 ? 4 : level <= 5 ? 5 : level;
            // Level 3 has two walls and level 6 eight; level 7 has 14 and level 8 has 20.
            int walls = level <= 2 ? 0 : level <= 6 ? (level - 2) * 2 : 14 + 6 * (level - 7);
            int maximum = level <= 6 ? 9 : 11;
            // The path must have at least this many steps: 3 on level 1 and 6 from level 4 to
            // level 6; on 7 and 8 it equals the level.
            int minimum = level <= 6 ? Math.Min(2 + level, 6) : level;
            int attempt = 0;

            // Random layouts until one has a path of the wanted length; after
            // fifty tries a shorter one will do.
            while (true)
            {
                int[] cells = new int[size * size];

                for (int i = 0; i < cells.Length; i++)
                {
                    // Any value other than WallToken counts as open floor for the path search.
                    cells[i] = -2;
                }

                // A shuffled list of every cell, so start, goal and walls never share a cell; the
                // board must hold 2 + walls cells.
                List<int> picked = Ask.Distinct(random, cells.Length, cells.Length);
                int start = picked[0];
                int goal = picked[1];

                for (int i = 0; i < walls; i++)
                {
                    cells[picked[2 + i]] = WallToken;
                }

                cells[start] = RobotToken;
                cells[goal] = GoalToken;

                List<int> found = ShortestPath(cells, size, start, goal);

                // Tries again when the goal is walled off, the path is too long, or, before fifty
                // tries, too short. A path too long is never accepted, so the loop only ends on a
                // layout that fits.
                if (found != null && found.Count >= 2 && found.Count <= maximum && (attempt >= 50 || found.Count >= minimum))
                {
                    List<Picture> choices = new List<Picture>();

                    // Wrong programs made by changing the right one; any that
                    // still reach the goal are left out.
                    for (int i = 0; choices.Count < 6 && i < 200; i++)
                    {
                        List<int> mutated = Mutate(found, random);

                        if (!Reaches(cells, size, start, goal, mutated))
                        {
                            choices.Add(Picture.Of(PictureKind.Arrows, mutated.ToArray()));
                        }
                    }

                    if (choices.Count >= 3)
                    {
                        Question question = new Question
                        {
                            PromptKey = "q.robot.ask",
                            Picture = Picture.GridOf(size, cells, GridMode.Tokens),
                            TimeLimit = level <= 6 ? 0 : level == 7 ? 20 : 12,
                        }.Because(walls > 0 ? "q.why.robot.walls" : "q.why.robot.open", Runs(found));

                        // Three choices on the first level, four after that.
                        return Ask.WithPictures(question, Picture.Of(PictureKind.Arrows, found.ToArray()), choices, level == 1 ? 3 : 4, random);
                    }
                }

                attempt++;
            }
        }

        // The program as runs of equal steps, such as "2 →, 1 ↓".
        private static string Runs(List<int> path)
        {
            string[] arrow = new string[] { "←", "→", "↑", "↓" };
            List<string> runs = new List<string>();

            for (int start = 0; start < path.Count; )
            {
                int end = start;

                while (end < path.Count && path[end] == path[start])
                {
                    end++;
                }

                runs.Add((end - start) + " " + arrow[path[start]]);
                start = end;
            }

            return string.Join(", ", runs);
        }

        private static List<int> Mutate(List<int> path, Random random)
        {
            List<int> copy = new List<int>(path);

            switch (random.Next(4))
            {
                case 0:
                    // One step changed at random.
                    copy[random.Next(copy.Count)] = random.Next(4);
                    break;

                case 1:
                    // Two adjacent steps the wrong way round.
                    int at = random.Next(copy.Count - 1);
                    int swap = copy[at];
                    copy[at] = copy[at + 1];
                    copy[at + 1] = swap;
                    break;

                case 2:
                    // Forgot a step, so it stops one short of the goal.
                    copy.RemoveAt(copy.Count - 1);
                    break;

                default:
                    // Every step turned the opposite way.
                    for (int i = 0; i < copy.Count; i++)
                    {
                        if (copy[i] == Left || copy[i] == Right)
                        {
                            // Left and Right are 0 and 1, so 1 - x swaps them.
                            copy[i] = 1 - copy[i];
                        }
                        else
                        {
                            copy[i] = copy[i] == Up ? Down : Up;
                        }
                    }
                    break;
            }

            return copy;
        }

        /// <summary>Whether the program ends on the goal without crossing a wall or leaving the board.</summary>
        public static bool Reaches(int[] cells, int size, int start, int goal, IReadOnlyList<int> program)
        {
            int at = start;

            foreach (int move in program)
            {
                int next = Step(at, size, move);

                if (next < 0 || cells[next] == WallToken)
                {
                    return false;
                }

                at = next;
            }

            return at == goal;
        }

        private static int Step(int at, int size, int move)
        {
            int column = at % size;
            int row = at / size;

            if (move == Left)
            {
                column--;
            }
            else if (move == Right)
            {
                column++;
            }
            else if (move == Up)
            {
                row--;
            }
            else
            {
                row++;
            }

            // -1 means off the board; checked before the index is built, so a step off the left
            // edge does not wrap to the row above.
            return column < 0 || row < 0 || column >= size || row >= size ? -1 : row * size + column;
        }

        private static List<int> ShortestPath(int[] cells, int size, int start, int goal)
        {
            int[] previous = new int[cells.Length];
            int[] arrow = new int[cells.Length];

            for (int i = 0; i < previous.Length; i++)
            {
                // -2 means not reached yet; -1 marks the start, which has no cell before it.
                previous[i] = -2;
            }

            previous[start] = -1;

            Queue<int> todo = new Queue<int>();
            todo.Enqueue(start);

            while (todo.Count > 0)
            {
                int at = todo.Dequeue();

                // Breadth-first search, so the goal is first reached by a fewest-step route and
                // the search can stop there.
                if (at == goal)
                {
                    break;
                }

                for (int move = 0; move < 4; move++)
                {
                    int next = Step(at, size, move);

                    if (next >= 0 && previous[next] == -2 && cells[next] != WallToken)
                    {
                        previous[next] = at;
                        arrow[next] = move;
                        todo.Enqueue(next);
                    }
                }
            }

            // No path around the walls; the caller then draws a new board.
            if (previous[goal] == -2)
            {
                return null;
            }

            List<int> path = new List<int>();

            // Walks back from the goal along previous; Insert(0, ...) puts the arrows back in
            // order from start to goal.
            for (int at = goal; at != start; at = previous[at])
            {
                path.Insert(0, arrow[at]);
            }

            return path;
        }
    }
}
