using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Definitions
{
    /// <summary>
    /// A bank of word-image cards for the picture games: each card has an
    /// English word, its Spanish meaning, a keyword, a scene to draw it and a
    /// level. No word or meaning may be listed twice.
    /// </summary>
    public sealed class WordImageBank
    {
        private readonly List<WordImage> _words = new();

        public IReadOnlyList<WordImage> Words => _words;

        public int Count => _words.Count;

        /// <summary>The level of the hardest card in it.</summary>
        public int MaxLevel { get; private set; }

        /// <summary>
        /// Rejects a card missing any of its four texts, a level below 1, or an English word or
        /// Spanish meaning already in the bank, compared without case; a rejected card leaves the
        /// bank and MaxLevel unchanged.
        /// </summary>
        public void Add(WordImage word)
        {
            if (word == null
                || string.IsNullOrWhiteSpace(word.English) || string.IsNullOrWhiteSpace(word.Spanish)
                || string.IsNullOrWhiteSpace(word.Keyword) || string.IsNullOrWhiteSpace(word.Scene))
                throw new FormatException("A word-image card needs its English word, Spanish meaning, keyword and scene.");
            if (word.Level < 1)
                throw new FormatException($"Word-image card '{word.English}' needs a level of 1 or more.");
            foreach (var other in _words)
            {
                if (string.Equals(other.English, word.English, StringComparison.OrdinalIgnoreCase))
                    throw new FormatException($"Word-image card '{word.English}' is listed twice.");
                if (string.Equals(other.Spanish, word.Spanish, StringComparison.OrdinalIgnoreCase))
                    throw new FormatException(
                        $"Word-image cards '{other.English}' and '{word.English}' mean the same ('{word.Spanish}').");
            }
            _words.Add(word);
            // MaxLevel starts at 0, so it stays 0 while the bank is empty.
            MaxLevel = Math.Max(MaxLevel, word.Level);
        }
    }
}
