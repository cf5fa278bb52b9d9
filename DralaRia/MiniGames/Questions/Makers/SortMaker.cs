namespace DralaRia.MiniGames.Questions.Makers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DralaRia.MiniGames.Definitions;

    /// <summary>
    /// Makes “share or not?” questions. Levels 1–3 ask about one item of that level. Levels 4/5 ask
    /// which of several items from level 2/3 is the one of the asked kind. Level 6 shows two
    /// alternatives that read alike, one good for sharing and one not, and asks which is which.
    /// </summary>
    public sealed class SortMaker : QuestionMaker
    {
        private readonly IReadOnlyList<SortItem> _items;
        private readonly string _ask;
        private readonly string _yes;
        private readonly string _no;
        private readonly string _whichYes;
        private readonly string _whichNo;
        private readonly string _why;

        public SortMaker(IReadOnlyList<SortItem> items, string ask, string yes, string no, string whichYes, string whichNo, string why = "q.why.share_or_not")
        {
            // The parts of a reason key are joined onto this, as ".yes", ".no", ".pair_yes" or
            // ".pair_no".
            _why = why;
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _ask = ask;
            _yes = yes;
            _no = no;
            _whichYes = whichYes;
            _whichNo = whichNo;
        }

        public override int Levels => 6;

        /// <summary>How many words two phrases start with in common.</summary>
        private static int Same(string one, string other)
        {
            // Words are split on single spaces only, so "put  it" and "put it" share no first
            // word.
            string[] a = one.Split(' '), b = other.Split(' ');
            int same = 0;
            while (same < a.Length && same < b.Length && a[same] == b[same]) same++;
            return same;
        }

        public override Question Make(int level, Random random)
        {
            List<SortItem> all = new List<SortItem>(_items);

            // Levels 1 to 3 also take any level below 1, which then finds no items of its own.
            if (level <= 3)
            {
                // Picking the kind first keeps yes and no items about even, however many of each
                // the level holds.
                bool yes = random.Next(2) == 0;
                List<SortItem> shown = all.FindAll(i => i.Level == level && i.Yes == yes);

                // A level made of one kind only has nothing of the other kind; any item of that
                // level is shown then.
                SortItem item = Ask.Pick(shown.Count > 0 ? shown : all.FindAll(i => i.Level == level), random);
                Question question = new Question
                {
                    PromptKey = _ask,
                    Picture = Picture.TextOf(item.Text),
                    ChooseOnly = true,
                }.Because(_why + (item.Yes ? ".yes" : ".no"), item.Text);
                // The yes text is always option 0 and the no text option 1, so a right answer of 0
                // means the item is fine to share.
                return Ask.WithFixedTexts(question, item.Yes ? 0 : 1, _yes, _no);
            }

            bool findYes = random.Next(2) == 0;

            if (level == 6)
            {
                // Two alternatives that mean nearly the same thing — “throw it away” and
                // “recycle it”, “put it back” and “give it to staff” — one is good for sharing, the
                // other is not, and the two read alike. Only level 4 items are used here.
                SortItem pick = Ask.Pick(all.FindAll(i => i.Level == 4 && i.Yes == findYes), random);
                // Each level 4 item is expected to have a partner of the other kind with the same
                // Pair; if none exists, twin is null and its text below fails.
                SortItem twin = all.Find(i => i.Level == 4 && i.Pair == pick.Pair && i.Yes != findYes);

                List<string> options = all.FindAll(i => i.Level == 4 && i.Yes != findYes && i != twin)
                    .ConvertAll(i => i.Text);
                Ask.Shuffle(options, random);
                // The shuffle first, then a stable sort, keeps items that share as many first
                // words with the pick in random order among themselves.
                options = new List<string>(options.OrderByDescending(t => Same(t, pick.Text)));
                // The twin goes first so it is among the options kept, with the look-alikes after
                // it.
                options.Insert(0, twin.Text);
                return Ask.WithTexts(new Question { PromptKey = findYes ? _whichYes : _whichNo, ChooseOnly = true, TimeLimit = 20 }
                    .Because(_why + (findYes ? ".pair_yes" : ".pair_no"), pick.Text, twin.Text), pick.Text, options, 4, random);
            }

            // Level 4 draws from level 2 items and shows three options; level 5 draws from level 3
            // and shows four.
            int of = level == 4 ? 2 : 3;
            SortItem target = Ask.Pick(all.FindAll(i => i.Level == of && i.Yes == findYes), random);
            List<string> others = all.FindAll(i => i.Level == of && i.Yes != findYes).ConvertAll(i => i.Text);
            Ask.Shuffle(others, random);

            // Level 5 shows more, so there are more of the other kind to pick out.
            Question final = new Question { PromptKey = findYes ? _whichYes : _whichNo, ChooseOnly = true }
                .Because(_why + (findYes ? ".yes" : ".no"), target.Text);
            return Ask.WithTexts(final, target.Text, others, level == 4 ? 3 : 4, random);
        }
    }
}
