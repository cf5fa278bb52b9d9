/*
 * Collects quiz words through Add, which throws FormatException for a missing word or text, a
 * level below 1, or English repeating another's ignoring case; otherwise it appends the word and
 * raises MaxLevel.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Definitions
{
    /// <summary>
    /// The words the quiz asks, with a level each.
    /// </summary>
    public sealed class WordBank
    {
        private readonly List<QuizWord> _words = new List<QuizWord>();

        public IReadOnlyList<QuizWord> Words => _words;
        public int Count => _words.Count;
        public int MaxLevel { get; private set; }

        public void Add(QuizWord word)
        {
            if (word == null || string.IsNullOrWhiteSpace(word.English) || string.IsNullOrWhiteSpace(word.Spanish))
                throw new FormatException("A quiz word needs its English and Spanish.");
            if (word.Level < 1) throw new FormatException($"Quiz word '{word.English}' needs a level of 1 or more.");
            // Each Add scans every held word, so finding a duplicate costs time linear in the
            // bank's size.
            foreach (var other in _words)
                if (string.Equals(other.English, word.English, StringComparison.OrdinalIgnoreCase))
                    throw new FormatException($"Quiz word '{word.English}' is listed twice.");
            _words.Add(word);
            // MaxLevel is 0 while empty; adding levels 2 then 1 leaves it 2.
            MaxLevel = Math.Max(MaxLevel, word.Level);
        }
    }
}
