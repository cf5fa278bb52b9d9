using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Draughts jumps. Level 1 asks where a man lands, level 2 which red man it
    /// jumps over, levels 3 and 4 how many jumps the longest string has, level 5
    /// where that string ends and level 6 which blue man has the longest string.
    /// Level 7 repeats level 6 under the clock, and level 8 mixes levels 5 and 6.
    /// </summary>
    public sealed class CheckersMaker : QuestionMaker
    {
        public static readonly int BlueMan = Token.Make(0, 1);
        public static readonly int RedMan = Token.Make(0, 0);

        public override int Levels => 8;

        public override Question Make(int level, Random random)
        {
            // Level 7 repeats task 6; level 8 mixes tasks 5 and 6.
            int task = level == 8 ? Ask.Pick(new[] {5, 6}, random) : (level == 7 ? 6 : level);

            // The small 6-by-6 board for the first two levels, the full 8-by-8 after.
            int size = level <= 2 ? 6 : 8;

            // From level 7 the children work under a clock.
            double limit = Facts.Clock(level, 7, 45, 15);

            // How many red men stand on the board at each level.
            int[] counts = {2, 3, 3, 5, 6, 6, 7, 7};

            // Boards that give no usable question are thrown away and drawn again, so the loop
            // ends only once a task's checks all pass.
            while (true)
            {
                // Where a checker can stand: the dark squares, in random order.
                var darks = new List<int>();
                for (int n = 0; n < size * size; n++)
                    if (Draughts.Dark(n, size)) darks.Add(n);
                Ask.Shuffle(darks, random);

                // Task 6 compares three blue men; the others have one.
                int pieceLabels = task == 6 ? 3 : 1;

                // Blue men keep clear of the top two rows; the red ones take
                // the next dark squares.
                var blue = new HashSet<int>();
                var red = new HashSet<int>();
                int next = 0;
                // Blue men are placed before red ones, so red men take the dark squares left over
                // after the blue picks.
                for (int labelled = 0; labelled < pieceLabels; labelled++)
                {
                    while (next < darks.Count && darks[next] / size < 2) next++;
                    // When no dark square lies below the top two rows, blue ends up short and the
                    // board is redrawn further down.
                    if (next >= darks.Count) break;
                    blue.Add(darks[next++]);
                }
                for (int n = 0; n < counts[level - 1] && next < darks.Count; n++)
                    red.Add(darks[next++]);

                // Task 6 needs all three blue men; with fewer the board is drawn again.
                if (blue.Count < pieceLabels) continue;

                // The order of starts follows the HashSet, so which man counts as the first one is
                // not fixed by placement order.
                var starts = new List<int>(blue);
                int start = starts[0];
                List<List<int>> captures = Draughts.Captures(size, blue, red, start);

                switch (task)
                {
                    case 1:
                    case 2:
                    {
                        // Which single jump the man may make. Level 1 asks
                        // where it lands; level 2, which checker it jumps over.
                        if (captures.Count != 1 || captures[0].Count != 1) break;
                        int land = captures[0][0];
                        int over = Draughts.Between(start, land);

                        if (task == 1)
                        {
                            // Near misses: the jumped square, the two squares diagonally up from
                            // the start, and squares beside or above the landing; any that fall
                            // off the board are filtered out below.
                            var wrong = new List<int> {
                                over,
                                start - size - 1,
                                start - size + 1,
                                land - 2,
                                land + 2,
                                land - 2 * size
                            };
                            Question ask = new Question
                            {
                                PromptKey = "q.checkers.ask.land",
                                Picture = Board(size, blue, red)
                            }.Because("q.why.checkers.land", Sq(start, size), Sq(over, size), Sq(land, size));

                            return Spots(ask, land, wrong.FindAll(s => s >= 0 && s < size * size && s != land), size, 3, random);
                        }
                        else
                        {
                            // The which-red question offers every red man as a choice, so it needs
                            // at least three of them to fill the answers.
                            if (red.Count < 3) break;
                            Question ask = new Question
                            {
                                PromptKey = "q.checkers.ask.which_red",
                                Picture = Board(size, blue, red)
                            }.Because("q.why.checkers.which_red", Sq(over, size), Sq(land, size));

                            return Spots(ask, over, new List<int>(red), size, 4, random);
                        }
                    }

                    case 3:
                    case 4:
                    {
                        // How many jumps the longest string has: one or two on
                        // level 3, two or three on level 4.
                        int most = Draughts.Most(size, blue, red, start);
                        // Level 3 keeps strings of one or two jumps, and level 4 keeps strings of
                        // two or three.
                        if (most < (task == 3 ? 1 : 2) || most > (task == 3 ? 2 : 3))
                            break;

                        // Half of the one-jump boards on level 3 are thrown away, so that two-jump
                        // strings come up more often.
                        if (task == 3 && most == 1 && random.Next(2) == 0)
                            break;

                        return Ask.WithNumbers(
                            new Question
                            {
                                PromptKey = "q.checkers.ask.most",
                                Picture = Board(size, blue, red)
                            }.Because("q.why.checkers.most", Path(size, start, Longest(captures)), most),
                            most, new[] {most + 1, most - 1, most + 2}, 4, random);
                    }

                    case 5:
                    {
                        // Where the longest string ends, used only where that
                        // end is the only one.
                        int most = Draughts.Most(size, blue, red, start);
                        // A string of one jump is left out here, because then the end square is
                        // just the landing square.
                        if (most < 2) break;

                        var rivals = new HashSet<int>();
                        foreach (List<int> way in captures)
                            if (way.Count == most)
                            {
                                rivals.Add(way[way.Count - 1]);
                            }

                        // When two longest strings end on different squares, the question would
                        // have two right answers, so the board is dropped.
                        if (rivals.Count != 1) break;

                        int end = new List<int>(rivals)[0];
                        var wrongEnds = new List<int>();
                        // Wrong ends are the squares passed on any capture, together with the
                        // empty dark squares in rows above the start.
                        foreach (List<int> way in captures)
                            foreach (int spot in way)
                                if (spot != end) wrongEnds.Add(spot);

                        foreach (int spot in darks)
                            if (spot != end && !blue.Contains(spot) && !red.Contains(spot) &&
                                spot / size < start / size)
                                wrongEnds.Add(spot);

                        Question ask = new Question
                        {
                            PromptKey = "q.checkers.ask.end",
                            Picture = Board(size, blue, red),
                            TimeLimit = limit
                        }.Because("q.why.checkers.end", Path(size, start, Longest(captures)), most, Sq(end, size));
                        return Spots(ask, end, wrongEnds, size, 4, random);
                    }

                    default:
                    {
                        // Which blue man has the longest string of jumps; only
                        // a single clear winner with two jumps or more counts.
                        var blueJumps = new Dictionary<int, int>();
                        foreach (int man in starts)
                            blueJumps[man] = Draughts.Most(size, blue, red, man);

                        int best = -1;
                        int most = 0, ties = 0;
                        foreach (var item in blueJumps)
                        {
                            // A new highest value resets the tie count to one; an equal value adds
                            // a tie, so ties == 1 means one man leads alone.
                            if (item.Value > most) { most = item.Value; best = item.Key; ties = 1; }
                            else if (item.Value == most) ties++;
                        }
                        // A winner with fewer than two jumps, or a shared top value, is not a
                        // clear answer.
                        if (most < 2 || ties != 1) break;

                        var kept = starts.FindAll(m => m != best);
                        foreach (int man in red) kept.Add(man);

                        return Spots(
                            new Question
                            {
                                PromptKey = "q.checkers.ask.which_blue",
                                Picture = Board(size, blue, red),
                                TimeLimit = limit
                            }.Because("q.why.checkers.which_blue",
                                Sq(best, size), most,
                                Path(size, best, Longest(Draughts.Captures(size, blue, red, best)))),
                            best, kept, size, 3, random, starts.Count);
                    }
                }
            }
        }

        /// <summary>One square, in letters and numbers.</summary>
        private static string Sq(int spot, int size) => CodeRobot.Square(spot, size);

        /// <summary>The longest of the ways, the first one on a tie.</summary>
        private static List<int> Longest(List<List<int>> ways)
        {
            // Assumes at least one way is present; every caller has checked for a capture before
            // getting here.
            List<int> best = ways[0];
            foreach (List<int> way in ways)
                if (way.Count > best.Count) best = way;
            return best;
        }

        /// <summary>The squares a man passes, joined by arrows.</summary>
        private static string Path(int size, int from, List<int> way)
        {
            var squares = new List<string>();
            squares.Add(Sq(from, size));
            foreach (int spot in way) squares.Add(Sq(spot, size));
            return string.Join(" → ", squares);
        }

        /// <summary>Asks for one square among the wrong ones; the square may also be written back to front.</summary>
        private static Question Spots(Question question, int right, List<int> wrong, int size, int count,
            Random random, int? exactly = null)
        {
            var texts = new List<string>();
            foreach (int spot in wrong)
                if (spot != right) texts.Add(CodeRobot.Square(spot, size));
            Ask.WithTexts(question, CodeRobot.Square(right, size), texts, exactly ?? count, random);
            // The same square written back to front is also taken as right, added after the
            // choices are built.
            question.Accept.Add(CodeRobot.SquareBackwards(right, size));
            return question;
        }

        /// <summary>The board with its men, beside the two rules of the jump.</summary>
        private static Picture Board(int size, ICollection<int> blue, ICollection<int> red)
        {
            var cells = new int[size * size];
            for (int n = 0; n < cells.Length; n++)
                cells[n] = -2;
            foreach (int spot in blue) cells[spot] = BlueMan;
            // Red is written after blue, so on a square in both sets the red man is shown.
            foreach (int spot in red) cells[spot] = RedMan;

            Picture board = Picture.GridOf(size, cells, GridMode.Board);
            board.Labels = true;

            return Picture.RowOf(new[]
            {
                board,
                Facts.Of(new List<Picture>
                {
                    Facts.Line("q.checkers.rules.1"),
                    Facts.Line("q.checkers.rules.2")
                })
            });
        }
    }
}
