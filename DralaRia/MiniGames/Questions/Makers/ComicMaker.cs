/*
 * Builds comic-strip questions: a comic's panels (only the first three at level 3) go onto a
 * board, extra panels from another comic in the same group are mixed in, and the board is shuffled
 * and labelled with letters. Levels 1 and 2 ask which letter is the first panel or the intruder.
 * The other levels go through Ordered, which works out the right letter sequence and builds wrong
 * orders from it. Levels 6 to 8 show the panels one at a time and add a time limit.
 */
namespace DralaRia.MiniGames.Questions.Makers
{
    using System;
    using System.Collections.Generic;
    using DralaRia.MiniGames.Definitions;

    /// <summary>
    /// Questions about a comic strip whose panels are shown shuffled.
    /// </summary>
    public sealed class ComicMaker : QuestionMaker
    {
        /// <summary>
        /// Make looks up another comic with the same Group as the picked one and reads its Panels,
        /// so every comic needs such a partner.
        /// </summary>
        private readonly SkillGameContent _content;

        public ComicMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => 8;

        /// <summary>
        /// Index 0 gives "A" and 2 gives "C"; a board position and its letter always match.
        /// </summary>
        public static string Letter(int i)
        {
            return ((char)('A' + i)).ToString();
        }

        /// <summary>How many panels that do not belong are mixed in.</summary>
        public static int Intruders(int level)
        {
            // Level 8 adds two intruders, levels 2, 5 and 7 add one, and the rest add none; the
            // partner comic must have at least that many panels.
            return level == 8 ? 2 : level == 2 || level == 5 || level == 7 ? 1 : 0;
        }

        public override Question Make(int level, Random random)
        {
            Comic comic = Ask.Pick(_content.Comics, random);
            List<string> panels = new List<string>(comic.Panels);
            // Level 3 needs comics with at least three panels.
            if (level == 3) panels = panels.GetRange(0, 3);

            List<string> board = new List<string>(panels);
            List<string> intruders = new List<string>(_content.Comics.Find(c => c.Group == comic.Group && c != comic).Panels);
            // Shuffling first makes the intruders taken from the front a random choice;
            // intruders[0] is always one of the added panels when any are added.
            Ask.Shuffle(intruders, random);
            board.AddRange(intruders.GetRange(0, Intruders(level)));

            // Shuffle again while the first two panels are already in their places.
            do { Ask.Shuffle(board, random); } while (board.IndexOf(panels[0]) == 0 && board.IndexOf(panels[1]) == 1);

            // Each board position is shown with its letter, so later answers can be given as
            // letters.
            List<Picture> shown = new List<Picture>();
            for (int i = 0; i < board.Count; i++) shown.Add(Facts.Line("q.comic.panel", Letter(i), board[i]));
            string[] letters = new string[board.Count];
            for (int i = 0; i < letters.Length; i++) letters[i] = Letter(i);

            switch (level)
            {
                case 1:
                    // The right option is the board index of the story's first panel, and that
                    // index matches its letter in the option list.
                    return Ask.WithFixedTexts(new Question
                    {
                        PromptKey = "q.comic.ask.first",
                        Picture = Facts.Of(shown),
                    }.Because("q.why.comic.first", Letter(board.IndexOf(panels[0])), Quote(panels[0])),
                        board.IndexOf(panels[0]), letters);

                case 2:
                    return Ask.WithFixedTexts(new Question
                    {
                        PromptKey = "q.comic.ask.intruder",
                        Picture = Facts.Of(shown),
                    }.Because("q.why.comic.intruder", Letter(board.IndexOf(intruders[0])), Quote(intruders[0])),
                        board.IndexOf(intruders[0]), letters);

                case 6:
                case 7:
                case 8:
                    // Level 8 shows each panel for 5 units instead of 6 and allows 40 seconds
                    // instead of 45.
                    string asked = level == 8 ? "q.comic.ask.order_memory_two" : level == 7 ? "q.comic.ask.order_memory_four" : "q.comic.ask.order_memory";
                    return Ordered(new Question { PromptKey = asked, TimeLimit = level == 8 ? 40 : 45 }
                        .StudyOneByOne("q.comic.look", shown, level == 8 ? 5 : 6), board, panels, random);

                default:
                    // The other levels put the panels in order with the strip in view; level 5
                    // alone gives it a minute.
                    string asking = level == 5 ? "q.comic.ask.order_four" : level == 3 ? "q.comic.ask.order_three" : "q.comic.ask.order";
                    return Ordered(new Question { PromptKey = asking, Picture = Facts.Of(shown), TimeLimit = level == 5 ? 60 : 0 }, board, panels, random);
            }
        }

        /// <summary>
        /// Trailing spaces are removed first so a final period still gets stripped: "He runs. "
        /// becomes "He runs".
        /// </summary>
        private static string Quote(string panel)
        {
            return panel.TrimEnd().TrimEnd('.');
        }

        /// <summary>“P-Q-R-S”, say, as somebody answers.</summary>
        public static string Example(int count)
        {
            // Starts at P, so Example(4) gives "P-Q-R-S".
            List<string> letters = new List<string>();
            for (int i = 0; i < count; i++) letters.Add(((char)('P' + i)).ToString());
            return string.Join("-", letters);
        }

        private static Question Ordered(Question question, List<string> shown, List<string> panels, Random random)
        {
            // right[i] is the board position of the i-th panel in story order; with positions 2,
            // 0, 1 the answer is "C-A-B".
            int[] right = new int[panels.Count];
            for (int i = 0; i < panels.Count; i++) right[i] = shown.IndexOf(panels[i]);
            string answer = Order(right);

            // Board positions that are not part of the story are the intruders, and their count
            // picks which explanation key is used.
            List<string> left = new List<string>();
            for (int i = 0; i < shown.Count; i++)
                if (Array.IndexOf(right, i) < 0) left.Add(Letter(i));
            string intro = left.Count == 0 ? "q.why.comic.order" : left.Count == 1 ? "q.why.comic.order_out" : "q.why.comic.order_out_two";
            question.Because(intro, answer, Letter(right[0]), Quote(panels[0]), Letter(right[right.Length - 1]), Quote(panels[panels.Count - 1]), left.Count > 0 ? left[0] : "", left.Count > 1 ? left[1] : "");

            // Swapping each adjacent pair gives one near miss per gap; "C-A-B" yields "A-C-B" and
            // "C-B-A".
            List<string> near = new List<string>();
            for (int i = 0; i < right.Length - 1; i++)
            {
                int[] order = (int[])right.Clone();
                (order[i], order[i + 1]) = (order[i + 1], order[i]);
                near.Add(Order(order));
            }
            // Moving one panel two or more places away: in "C-A-B", moving C from first to last
            // gives "A-B-C", and moving B from last to first gives "B-C-A".
            List<string> far = new List<string>();
            for (int i = 0; i < right.Length; i++)
                for (int j = 0; j < right.Length; j++)
                    if (Math.Abs(i - j) >= 2)
                    {
                        List<int> order = new List<int>(right);
                        int panel = order[i];
                        order.RemoveAt(i);
                        order.Insert(j, panel);
                        far.Add(Order(order.ToArray()));
                    }
            // Putting one intruder's letter into each slot in turn gives a sequence that uses a
            // panel from outside the story.
            List<string> intruding = new List<string>();
            for (int i = 0; i < shown.Count; i++)
            {
                if (Array.IndexOf(right, i) >= 0) continue;
                for (int j = 0; j < right.Length; j++)
                {
                    int[] order = (int[])right.Clone();
                    order[j] = i;
                    intruding.Add(Order(order));
                }
            }
            Ask.Shuffle(near, random);
            Ask.Shuffle(far, random);
            Ask.Shuffle(intruding, random);
            // Candidates are listed by priority: at most one intruder order, two near misses, then
            // every far order, then the near misses again.
            List<string> orders = new List<string>();
            orders.AddRange(intruding.GetRange(0, Math.Min(1, intruding.Count)));
            orders.AddRange(near.GetRange(0, Math.Min(2, near.Count)));
            orders.AddRange(far);
            orders.AddRange(near);
            Ask.WithTexts(question, answer, orders, 4, random);

            // The answer is also taken joined without dashes, with spaces, commas or
            // comma-plus-space.
            foreach (string separator in new[] { "", " ", ",", ", " })
                question.Accept.Add(answer.Replace("-", separator));
            // The example answer has as many letters as the story has panels.
            question.PromptArgs = new string[] { Example(panels.Count) };
            return question;
        }

        /// <summary>
        /// Turns board positions into a dashed letter string; {2, 0, 1} becomes "C-A-B".
        /// </summary>
        private static string Order(int[] order)
        {
            List<string> letters = new List<string>();
            foreach (int panel in order) letters.Add(Letter(panel));
            return string.Join("-", letters);
        }
    }
}
