/*
 * Builds recycling quiz questions from the shared item list in SkillGameContent, picking the
 * question shape from the requested level. Levels 1 and 2 ask for an item's bin from a fixed list
 * of bins. Levels 3 and 5 ask the same thing with the wrong bins drawn from Mistakes. Level 4 asks
 * which item goes in a named bin. Any other level asks which item does not belong in a bin. Every
 * question gets a reason from Explain, keyed by the correct item's bin and its look-alike bin.
 */
namespace DralaRia.MiniGames.Questions.Makers
{
    using System;
    using System.Collections.Generic;
    using DralaRia.Learning;
    using DralaRia.MiniGames.Definitions;

    public sealed class RecycleMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        /// <summary>
        /// Fixed answer lists for levels 1 and 2; their order is the order shown and sets the index
        /// of the right answer.
        /// </summary>
        private static readonly string[] Three = { "yellow", "blue", "green" };
        private static readonly string[] Five = { "yellow", "blue", "green", "brown", "grey" };

        public RecycleMaker(SkillGameContent content)
        {
            if (content == null) throw new ArgumentNullException("content");
            _content = content;
        }

        /// <summary>
        /// Level 6 has no case of its own and is handled by the default branch.
        /// </summary>
        public override int Levels { get { return 6; } }

        public static string BinKey(string bin) { return "q.bin." + bin; }
        public static string ToBinKey(string bin) { return "q.bin.to." + bin; }

        /// <summary>
        /// Lists the wrong bins for an item, most tempting first: its look-alike bin, then grey,
        /// yellow, blue, green, brown, clean, with no repeats. For Bin "blue" and Looks "yellow"
        /// this gives yellow, grey, green, brown, clean. Level 4 depends on this order because it
        /// treats the first three entries as close mistakes.
        /// </summary>
        public static string[] Mistakes(RecycleItem item)
        {
            List<string> pools = new List<string>();
            if (!string.IsNullOrEmpty(item.Looks)) pools.Add(item.Looks);
            foreach (string bin in new[] { "grey", "yellow", "blue", "green", "brown", "clean" })
                if (!pools.Contains(bin)) pools.Add(bin);
            // "clean" is not offered as a wrong bin for pharmacy or grey items.
            if (item.Bin == "pharmacy") pools.Remove("clean");
            if (item.Bin == "grey") pools.Remove("clean");
            // This also removes the look-alike entry when Looks equals Bin.
            pools.Remove(item.Bin);
            return pools.ToArray();
        }

        public static Question Explain(Question question, RecycleItem item)
        {
            // Builds the reason key from the bin, plus "_" and the look-alike bin when one is set.
            // For example, blue with yellow gives "q.why.recycling.blue_yellow". The item text is
            // passed as the reason's argument.
            return question.Because("q.why.recycling." + item.Bin + (string.IsNullOrEmpty(item.Looks) ? string.Empty : "_" + item.Looks), item.Text);
        }

        public override Question Make(int level, System.Random random)
        {
            List<RecycleItem> items = _content.RecycleItems;
            switch (level)
            {
                case 1:
                case 2:
                {
                    string[] bins = level == 1 ? Three : Five;
                    // Only items of the same level whose bin appears in the shown list can be
                    // chosen, so the right answer always has an index in bins.
                    RecycleItem item = Ask.Pick(items.FindAll(i => i.Level == level && Array.IndexOf(bins, i.Bin) >= 0), random);
                    string[] names = Array.ConvertAll(bins, BinKey);
                    // The right answer is the item's position in bins, and the names are the bin
                    // keys in that same order.
                    return Ask.WithFixedTexts(Explain(
                        new Question
                        {
                            PromptKey = "q.recycle.ask",
                            Picture = Picture.TextOf(item.Text),
                            ChooseOnly = true
                        }, item), Array.IndexOf(bins, item.Bin), names);
                }

                case 3:
                case 5:
                {
                    // Level 3 uses level-2 items whose bin is outside yellow, blue and green.
                    // Level 5 uses level-3 items and adds a 15-second limit.
                    RecycleItem item = Ask.Pick(items.FindAll(i => level == 3 ? i.Level == 2 && Array.IndexOf(Three, i.Bin) < 0 : i.Level == 3), random);
                    Question question = new Question
                    {
                        PromptKey = "q.recycle.ask",
                        Picture = Picture.TextOf(item.Text),
                        ChooseOnly = true,
                        TimeLimit = level == 5 ? 15 : 0
                    };
                    List<string> mistakes = new List<string>();
                    string[] pools = Mistakes(item);
                    for (int i = 0; i < pools.Length; i++) mistakes.Add(BinKey(pools[i]));
                    return Ask.WithTexts(Explain(question, item), BinKey(item.Bin), mistakes, 5, random);
                }

                case 4:
                {
                    string bin = Ask.Pick(SkillGameContent.Bins, random);
                    // The right item must belong to the chosen bin and be at level 2 or below.
                    RecycleItem right = Ask.Pick(items.FindAll(i => i.Bin == bin && i.Level <= 2), random);
                    // Items from other bins that look like the chosen bin are the strongest
                    // distractors.
                    List<RecycleItem> looks = items.FindAll(i => i.Bin != bin && i.Looks == bin);
                    // Cousins are easy items from bins ranked among the right item's first three
                    // mistakes, excluding items already counted as look-alikes.
                    List<RecycleItem> cousins = items.FindAll(i => i.Bin != bin && i.Looks != bin && i.Level <= 2 && Array.IndexOf(Mistakes(right), i.Bin) >= 0 && Array.IndexOf(Mistakes(right), i.Bin) < 3);
                    Ask.Shuffle(looks, random);
                    Ask.Shuffle(cousins, random);
                    // Wrong texts are ordered: up to two look-alikes, then cousins, then every
                    // item from another bin as filler.
                    List<string> mistakes = looks.GetRange(0, Math.Min(2, looks.Count)).ConvertAll(i => i.Text);
                    mistakes.AddRange(cousins.ConvertAll(i => i.Text));
                    mistakes.AddRange(items.FindAll(i => i.Bin != bin).ConvertAll(i => i.Text));
                    return Ask.WithTexts(Explain(
                        new Question
                        {
                            PromptKey = "q.recycle.ask.which",
                            PromptArgs = new[] { Ask.Key(ToBinKey(bin)) },
                            ChooseOnly = true
                        }, right), right.Text, mistakes, 5, random);
                }

                default:
                {
                    List<string> bins = new List<string>();
                    for (int b = 0; b < SkillGameContent.Bins.Length; b++)
                    {
                        string test = SkillGameContent.Bins[b];
                        // A bin qualifies if it is not "clean", at least one item looks like it,
                        // and it holds at least three items, so there is always an odd one out and
                        // enough real members to offer.
                        if (test != "clean" && items.Exists(i => i.Looks == test) && items.FindAll(o => o.Bin == test).Count >= 3) bins.Add(test);
                    }
                    string bin = Ask.Pick(bins, random);
                    // The answer is the look-alike item, and its reason explains where it really
                    // goes.
                    RecycleItem wrongBin = Ask.Pick(items.FindAll(i => i.Looks == bin), random);
                    List<RecycleItem> clean = items.FindAll(i => i.Bin == bin);
                    Ask.Shuffle(clean, random);
                    // Shuffling before sorting randomizes the order of items with equal levels,
                    // while the sort puts the highest-level members first among the wrong texts.
                    clean.Sort((a, b) => b.Level.CompareTo(a.Level));
                    return Ask.WithTexts(Explain(
                        new Question
                        {
                            PromptKey = "q.recycle.ask.not",
                            PromptArgs = new[] { Ask.Key(ToBinKey(bin)) },
                            ChooseOnly = true,
                            TimeLimit = 15
                        }, wrongBin), wrongBin.Text, clean.ConvertAll(i => i.Text), 5, random);
                }
            }
        }
    }
}
