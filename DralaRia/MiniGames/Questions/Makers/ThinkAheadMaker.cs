using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Thinking ahead: tic-tac-toe on levels 1–4 and the take-away sticks
    /// game on levels 5–8.
    /// </summary>
    public sealed class ThinkAheadMaker : QuestionMaker
    {
        /// <summary>
        /// Token.Make(0, 0) is the same value as CheckersMaker.RedMan.
        /// </summary>
        public static readonly int BlueCross = Token.Make(5, 1);
        public static readonly int RedRing = Token.Make(0, 0);

        public override int Levels => 8;

        /// <summary>
        /// Cells are numbered 0–8 row by row across the 3-by-3 board.
        /// </summary>
        public static readonly int[][] Lines =
        {
            new[] {0, 1, 2}, new[] {3, 4, 5}, new[] {6, 7, 8},   // across
            new[] {0, 3, 6}, new[] {1, 4, 7}, new[] {2, 5, 8},   // down
            new[] {0, 4, 8}, new[] {2, 4, 6}                      // the two corners
        };

        /// <summary>Whether one side owns a line outright.</summary>
        public static int Winner(int[] cells)
        {
            foreach (int[] line in Lines)
            {
                // A cross is 1 and a ring is -1, so only three of one kind add up to ±3.
                int sum = cells[line[0]] + cells[line[1]] + cells[line[2]];
                if (sum == 3) return 1;
                if (sum == -3) return -1;
            }
            return 0;
        }

        /// <summary>The spots where a side would make a line this move.</summary>
        public static List<int> WinsNow(int[] cells, int side)
        {
            var wins = new List<int>();
            for (int n = 0; n < 9; n++)
            {
                if (cells[n] != 0) continue;
                // The board is changed in place to try each move and put back after, so the
                // caller's array comes back the same.
                cells[n] = side;
                if (Winner(cells) == side) wins.Add(n);
                cells[n] = 0;
            }
            return wins;
        }

        /// <summary>
        /// Who wins from here with best play: <c>1</c>, <c>-1</c> or <c>0</c>.
        /// </summary>
        public static int Value(int[] cells, int side)
        {
            int won = Winner(cells);
            if (won != 0) return won;
            // Starting from -2·side, worse than any real result, so the first move always replaces
            // it.
            int best = -2 * side;
            bool moved = false;
            for (int n = 0; n < 9; n++)
            {
                if (cells[n] != 0) continue;
                moved = true;
                cells[n] = side;
                // Plain minimax over the whole tree with no pruning; it is small enough on a
                // 3-by-3 board.
                int after = Value(cells, -side);
                cells[n] = 0;
                best = side == 1 ? Math.Max(best, after) : Math.Min(best, after);
            }
            // With no empty square and no winner the game is a draw, 0.
            return moved ? best : 0;
        }

        /// <summary>
        /// The empty squares where a cross forces a win, whatever the other
        /// side replies.
        /// </summary>
        public static List<int> SureWins(int[] cells)
        {
            var sure = new List<int>();
            for (int n = 0; n < 9; n++)
            {
                if (cells[n] != 0) continue;
                cells[n] = 1;
                // The move counts only if the best value with the ring to reply is still 1,
                // meaning every ring reply loses.
                if (Value(cells, -1) == 1) sure.Add(n);
                cells[n] = 0;
            }
            return sure;
        }

        public override Question Make(int level, Random random) =>
            level <= 4 ? ThreeInARow(level, random) : Sticks(level, random);

        /// <summary>
        /// Levels 1–4: tic-tac-toe. Level 1 has one winning square to find,
        /// level 2 one losing square to block, level 3 a win to take while the
        /// other side threatens too, and level 4 has no win or block on the
        /// board at all, so only a square which ends in a win no matter what
        /// the other side does is the answer.
        /// </summary>
        private static Question ThreeInARow(int level, Random random)
        {
            var cells = new int[9];
            List<int> theirWins;
            int right;
            string prompt, why;
            object[] parts;
            // Random boards are drawn until one fits the level; 'continue' throws the board away
            // and draws a new one.
            while (true)
            {
                Array.Clear(cells, 0, cells.Length);
                bool ringFirst = random.Next(2) == 0;
                // How many marks are already on the board; either side may
                // have begun, and the cross is always the one to move.
                int from = level == 4
                    ? Ask.Between(random, 2, 6)
                    : Ask.Between(random, 4, 6);
                // The number of marks is made odd when the ring began and even when the cross
                // began, so the next move is always the cross; from 6 this can reach 7.
                if (ringFirst && from % 2 == 0) from++;
                if (!ringFirst && from % 2 == 1) from++;
                int side = ringFirst ? -1 : 1;
                foreach (int spot in Ask.Distinct(random, 9, from))
                {
                    cells[spot] = side;
                    side = -side;
                }
                // Boards already won are dropped, and so are full boards with nothing left to
                // play.
                if (Winner(cells) != 0 || from == 9) continue;

                var yourWins = WinsNow(cells, 1);
                theirWins = WinsNow(cells, -1);
                if (level == 1)
                {
                    if (yourWins.Count != 1) continue;
                    right = yourWins[0];
                    prompt = "q.ttt.ask.win"; why = "q.why.ttt.win";
                    parts = new object[] {Square(right), Line(cells, right, 1)};
                }
                else if (level == 2)
                {
                    // Level 2 needs the cross to have no win of its own, so blocking is the best
                    // move.
                    if (yourWins.Count != 0 || theirWins.Count != 1) continue;
                    right = theirWins[0];
                    prompt = "q.ttt.ask.block"; why = "q.why.ttt.block";
                    parts = new object[] {Square(right), Line(cells, right, -1)};
                }
                else if (level == 3)
                {
                    // Level 3 needs the ring to threaten as well, so the pupil must see that
                    // winning comes ahead of blocking.
                    if (yourWins.Count != 1 || theirWins.Count == 0) continue;
                    right = yourWins[0];
                    prompt = "q.ttt.ask.win"; why = "q.why.ttt.win_first";
                    parts = new object[] {Square(right), Line(cells, right, 1)};
                }
                else
                {
                    if (yourWins.Count != 0 || theirWins.Count != 0) continue;
                    // Level 4: nothing to win or block at once, so the answer
                    // is the one square that forces a win.
                    var sure = SureWins(cells);
                    // A board with two forcing squares would have two right answers, so only a
                    // single one is kept.
                    if (sure.Count != 1) continue;
                    right = sure[0];
                    prompt = "q.ttt.ask.sure";
                    parts = Plan(cells, right);
                    // Boards whose forcing plan cannot be spelled out are dropped.
                    if (parts == null) continue;
                    // A three-part plan is a fork at once; the five-part one is threat, forced
                    // block, then fork.
                    why = parts.Length == 3 ? "q.why.ttt.fork" : "q.why.ttt.forced";
                }
                break;
            }

            // Wrong answers: the other side's winning squares and every empty square.
            var answers = new List<int>();
            // Their winning squares are empty too, so they appear twice in answers; the Contains
            // check below removes the doubles.
            answers.AddRange(theirWins);
            for (int n = 0; n < 9; n++)
                if (cells[n] == 0) answers.Add(n);
            var wrong = new List<string>();
            foreach (int spot in answers)
                if (spot != right && !wrong.Contains(CodeRobot.Square(spot, 3))) wrong.Add(CodeRobot.Square(spot, 3));

            // Crosses and rings drawn in their own colours, with the squares labelled.
            var shown = new int[9];
            for (int n = 0; n < 9; n++)
                shown[n] = cells[n] == 1 ? BlueCross : cells[n] == -1 ? RedRing : -2;
            var board = Picture.GridOf(3, shown, GridMode.Tokens);
            board.Labels = true;

            var question = new Question { PromptKey = prompt, Picture = board }
                .Because(why, parts);
            var result = Ask.WithTexts(question, CodeRobot.Square(right, 3), wrong,
                Math.Min(level == 1 ? 3 : 4, wrong.Count + 1), random);
            result.Accept.Add(CodeRobot.SquareBackwards(right, 3));
            return result;
        }

        private static string Square(int spot) => CodeRobot.Square(spot, 3);

        /// <summary>
        /// How a forcing square wins: the fork it makes at once, or the threat
        /// it makes, the block the other side must play and the later fork.
        /// Null when there is neither.
        /// </summary>
        private static object[] Plan(int[] cells, int right)
        {
            // Works on a copy, so the question's board stays as it was.
            int[] after = (int[])cells.Clone();
            after[right] = 1;
            var threats = WinsNow(after, 1);
            if (threats.Count < 2)
            {
                // A move with no threat at all cannot be explained as a fork or a forced line, so
                // there is no plan.
                if (threats.Count != 1) return null;
                // The ring has to block the single threat; the crosses' follow-up is then looked
                // for after that block.
                after[threats[0]] = -1;
                foreach (int leg in SureWins(after))
                {
                    after[leg] = 1;
                    var replies = WinsNow(after, 1);
                    after[leg] = 0;
                    // The first follow-up that makes two threats at once is used as the fork in
                    // the explanation.
                    if (replies.Count >= 2)
                        return new object[]
                            {Square(right), Square(threats[0]), Square(leg), Square(replies[0]), Square(replies[1])};
                }
            }
            return threats.Count >= 2
                ? new object[] {Square(right), Square(threats[0]), Square(threats[1])}
                : null;
        }

        /// <summary>Spells out the line through a spot, for the explanation: "A1, A2, A3".</summary>
        private static string Line(int[] cells, int spot, int side)
        {
            foreach (int[] line in Lines)
            {
                // Only lines through the spot are checked, and it wins if the other two squares
                // belong to the side.
                if (Array.IndexOf(line, spot) < 0) continue;
                bool whole = true;
                foreach (int n in line)
                    if (n != spot && cells[n] != side) whole = false;
                if (whole) return Square(line[0]) + ", " + Square(line[1]) + ", " + Square(line[2]);
            }
            // Callers ask only for a spot they have shown to win or block, so reaching this point
            // means the board does not match.
            throw new InvalidOperationException("No line through " + spot);
        }

        /// <summary>
        /// Levels 5–8: the take-away sticks game. The pupil says how many
        /// sticks to take to keep the win; the heap grows and the most that may
        /// be taken rises with the level, and on level 8 whoever takes the
        /// last stick loses.
        /// </summary>
        private static Question Sticks(int level, Random random)
        {
            // The most that may be taken: 2 on level 5, 3 on level 6, and 3 or 4 on levels 7 and
            // 8.
            int take = level == 5 ? 2 : level == 6 ? 3 : Ask.Between(random, 3, 4);
            bool lastLoses = level == 8;
            int asked, left;
            do
            {
                // Heap sizes: 5–10 on level 5, 8–15 on level 6, 8–20 on levels 7 and 8.
                asked = Ask.Between(random, level == 5 ? 5 : 8, level == 6 ? 15 : level == 5 ? 10 : 20);
                // The winning move leaves a multiple of take+1; when the last stick loses it
                // leaves one more than that. For example, take 3 and heap 10 gives 10 % 4 = 2, so
                // take 2 and leave 8.
                int remainder = lastLoses ? (asked - 1) % (take + 1) : asked % (take + 1);
                // A remainder of 0 is a losing heap with no right move, so a new heap is drawn.
                if (remainder == 0) continue;
                left = remainder;
                break;
            } while (true);

            var wrong = new List<int>();
            // The wrong answers are every other legal take from 1 up to the limit.
            for (int n = 1; n <= take; n++) if (n != left) wrong.Add(n);

            // The winning move leaves the other side a losing count.
            return Ask.WithNumbers(
                new Question
                {
                    PromptKey = "q.nim.ask",
                    Picture = Facts.Of(new List<Picture>
                    {
                        Facts.Line("q.nim.line.count", asked.ToString()),
                        Facts.Line("q.nim.line.take", take.ToString()),
                        Facts.Line(lastLoses ? "q.nim.line.last_loses" : "q.nim.line.last_wins"),
                        Facts.Line("q.nim.line.you")
                    }),
                    // Levels 7 and 8 are under a clock.
                    TimeLimit = level < 7 ? 0 : level == 7 ? 30 : 25
                }.Because(lastLoses ? "q.why.nim.last_loses" : "q.why.nim.last_wins", asked, left, asked - left, take + 1),
                left, wrong, take, random);
        }
    }

    /// <summary>
    /// Turning number words back into numbers: one word on levels 1–3, two
    /// words joined into one code on level 4, and three or four words under a
    /// clock on levels 5–7.
    /// </summary>
    public sealed class CodeReverseMaker : QuestionMaker
    {
        /// <summary>How each number is written in words.</summary>
        private readonly NumberWords _words;

        public CodeReverseMaker(NumberWords words)
        {
            _words = words ?? throw new ArgumentNullException(nameof(words));
        }

        public override int Levels => 7;

        public override Question Make(int level, Random random)
        {
            if (level > 4) return Many(level, random);

            int number;

            // Level 4: two numbers said in words, to be joined into one code.
            if (level == 4)
            {
                int down = Ask.Between(random, 10, 99);
                int up = Ask.Between(random, 10, 99);
                int code = down * 100 + up;
                return Ask.WithNumbers(
                    new Question
                    {
                        PromptKey = "q.code_reverse.two",
                        Picture = Picture.TextOf(_words.Word(down) + " + " + _words.Word(up))
                    }.Because("q.why.code_reverse.words", Each(down, up), code),
                    code, new[] {up * 100 + down, code + 1, code - 1, code + 10, code - 10, Swap(down) * 100 + up}, 4, random);
            }

            number = level == 1 ? Ask.Between(random, 0, 9)
                : level == 2 ? Ask.Between(random, 10, 39)
                : Ask.Between(random, 10, 99);

            var distractors = new List<int> {number + 1, number - 1, number + 10, number - 10};
            if (number >= 10) distractors.Insert(0, Swap(number));

            var question = new Question
            {
                PromptKey = "q.code_reverse.ask",
                Picture = Picture.TextOf(_words.Word(number))
            }.Because("q.why.code_reverse.letters", _words.Word(number), Sounds(_words.Word(number)), number);
            return Ask.WithNumbers(question, number, distractors, level == 1 ? 3 : 4, random);
        }

        /// <summary>Levels 5–7: a line of number words, which becomes one long number.</summary>
        private Question Many(int level, Random random)
        {
            int count = level == 5 ? 3 : 4;
            var numbers = new int[count];
            var names = new string[count];
            for (int n = 0; n < count; n++)
            {
                numbers[n] = Ask.Between(random, 10, 99);
                names[n] = _words.Word(numbers[n]);
            }
            int right = Join(numbers);

            var wrong = new List<int> {right + 1, right - 1, right + 100, right - 100};
            for (int k = 0; k + 1 < count; k++)
            {
                int[] swap = (int[])numbers.Clone();
                (swap[k], swap[k + 1]) = (swap[k + 1], swap[k]);
                wrong.Insert(0, Join(swap));
            }
            int[] turned = (int[])numbers.Clone();
            int one = random.Next(count);
            if (Swap(turned[one]) >= 10) turned[one] = Swap(turned[one]);
            wrong.Insert(0, Join(turned));

            return Ask.WithNumbers(
                new Question { PromptKey = "q.code_reverse.many", Picture = Picture.TextOf(string.Join(" + ", names)),
                    TimeLimit = level == 5 ? 15 : level == 6 ? 10 : 6 }.Because("q.why.code_reverse.words", Each(numbers),
                    right), right, wrong, 4, random);
        }

        /// <summary>Each word with the number it stands for, joined by dots.</summary>
        private string Each(params int[] parts)
        {
            var joined = new List<string>();
            foreach (int number in parts) joined.Add(_words.Word(number) + " = " + number);
            return string.Join(" · ", joined);
        }

        /// <summary>
        /// The code's digit for each sound of a word; "ch" and "rr" count as
        /// one sound, and sounds without a single digit are left out.
        /// </summary>
        private static string Sounds(string word)
        {
            var sounds = new List<string>();
            string lower = word.ToLowerInvariant();
            for (int n = 0; n < lower.Length;)
            {
                string key = n + 1 < lower.Length &&
                    ((lower[n] == 'c' && lower[n + 1] == 'h') || (lower[n] == 'r' && lower[n + 1] == 'r'))
                    ? lower.Substring(n, 2) : lower.Substring(n, 1);
                string value;
                try
                {
                    value = PhoneticCode.Digits(key + (key == "c" ? "a" : ""));
                }
                catch (FormatException)
                {
                    n += key.Length;
                    continue;
                }
                if (value.Length == 1)
                    sounds.Add(key.ToUpperInvariant() + " = " + value);
                n += key.Length;
            }
            return string.Join(", ", sounds);
        }

        private static int Join(int[] parts)
        {
            int result = 0;
            foreach (int number in parts) result = result * 100 + number;
            return result;
        }

        /// <summary>34 becomes 43.</summary>
        private static int Swap(int number) => (number % 10) * 10 + number / 10;
    }

    /// <summary>
    /// A number is shown for a moment and must then be picked out from near
    /// misses. Each level adds a digit and shortens the look.
    /// </summary>
    public sealed class NumberFlashMaker : QuestionMaker
    {
        public override int Levels => 14;

        public override Question Make(int level, Random random)
        {
            int length = level + 2;
            char[] digits = new char[length];
            for (int n = 0; n < length; n++)
                digits[n] = (char)('0' + (n == 0 ? Ask.Between(random, 1, 9) : random.Next(10)));

            string right = new string(digits);

            // Twelve near misses: every other one swaps two neighbouring
            // digits, the rest change a single digit.
            var distractors = new List<string>();
            for (int n = 0; n < 12; n++)
            {
                char[] changed = (char[])digits.Clone();
                if (n % 2 == 0)
                {
                    int at = Ask.Between(random, 1, length - 1);
                    (changed[at - 1], changed[at]) = (changed[at], changed[at - 1]);
                }
                else
                {
                    int at = Ask.Between(random, 1, length - 1);
                    changed[at] = (char)('0' + (changed[at] - '0' + 1 + random.Next(9)) % 10);
                }
                distractors.Add(Group(new string(changed)));
            }

            return Ask.WithTexts(new Question
            {
                PromptKey = "q.number_flash.ask",
                StudyKey = "q.number_flash.look",
                StudySeconds = level <= 7 ? Math.Max(.5, 1.4 - .12 * level)
                    : Math.Max(.15, .56 - .06 * (level - 7)),
                StudyPicture = Picture.TextOf(Group(right)) }
                .Because(length > 3 ? "q.why.number_flash.groups" : "q.why.number_flash", Group(right)),
                Group(right), distractors, 4, random);
        }

        /// <summary>
        /// The digits in groups of three from the right, "3 450 271", so the
        /// eye can take them in at a glance.
        /// </summary>
        private static string Group(string digits)
        {
            var groups = new List<string>();
            for (int start = digits.Length; start > 0; start -= 3)
                groups.Insert(0, digits.Substring(Math.Max(0, start - 3), start - Math.Max(0, start - 3)));
            return string.Join(" ", groups);
        }
    }
}
