using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Link
{
    /// <summary>
    /// English words joined to their Spanish - words near the level first, each level's words before
    /// the ones seen lately. Past the words' top level the rounds keep the hardest words, and the top
    /// level adds two Spanish words with no partner.
    /// </summary>
    public sealed class EnglishLinkMaker : LinkMaker
    {
        /// <summary>How many levels run past the words' own top.</summary>
        public const int LevelsPastWords = 3;

        private readonly IReadOnlyList<QuizWord> _words;
        private readonly int _wordLevels = 1;
        private readonly Queue<QuizWord> _recent = new Queue<QuizWord>();   // don't repeat a recent word

        public EnglishLinkMaker(IReadOnlyList<QuizWord> words)
        {
            // Eight words fill the top level's six pairs and two extras.
            if (words == null || words.Count < 8)
                throw new ArgumentException("English links need at least eight words.", nameof(words));
            _words = words;
            foreach (var word in words) _wordLevels = Math.Max(_wordLevels, word.Level);
        }

        public override int Levels => _wordLevels + LevelsPastWords;

        public override LinkRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            int wordLevel = Math.Min(level, _wordLevels);
            // Level 1 deals 3 pairs, one more every two levels, six at most.
            int pairs = Math.Min(6, 3 + level / 2);
            int want = pairs + (level == Levels ? 2 : 0);

            // Mixed first, so the stable ordering below leaves each tier in random order.
            var candidates = new List<QuizWord>(_words);
            LinkRound.Mix(candidates, random);
            var chosen = new List<QuizWord>();
            foreach (var word in candidates.OrderBy(w => Math.Abs(w.Level - wordLevel)).ThenBy(w => _recent.Contains(w)))
            {
                if (chosen.Count == want) break;
                // Two words sharing either side would give one term two right matches.
                if (chosen.TrueForAll(c => !SameMeaning(c, word))) chosen.Add(word);
            }

            int take = Math.Min(pairs, chosen.Count);
            foreach (var word in chosen.Take(take)) _recent.Enqueue(word);
            // A small bank keeps fewer recent words, so it is never left with only recent ones.
            while (_recent.Count > Math.Max(0, Math.Min(12, _words.Count - 8))) _recent.Dequeue();

            return LinkRound.Of("link.english.ask",
                chosen.Take(take).Select(w => (w.English, w.Spanish)),
                chosen.Skip(take).Select(w => w.Spanish), random);
        }

        private static bool SameMeaning(QuizWord a, QuizWord b) =>
            string.Equals(a.Spanish, b.Spanish, StringComparison.OrdinalIgnoreCase)
            || string.Equals(a.English, b.English, StringComparison.OrdinalIgnoreCase);
    }
}
