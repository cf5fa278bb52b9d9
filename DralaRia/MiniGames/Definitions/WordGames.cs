using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Definitions
{
    /// <summary>
    /// The words the word games use: words to sort into sounds, and words that go together to
    /// rhyme.
    /// </summary>
    public sealed class WordGames
    {
        private readonly List<string> _words = new List<string>();
        private readonly HashSet<string> _seen = new HashSet<string>(StringComparer.Ordinal);
        private readonly List<IReadOnlyList<string>> _rhymes = new List<IReadOnlyList<string>>();
        private readonly HashSet<string> _rhyming = new HashSet<string>(StringComparer.Ordinal);

        public IReadOnlyList<string> Words => _words;
        public IReadOnlyList<IReadOnlyList<string>> Rhymes => _rhymes;

        public void AddWord(string word)
        {
            var w = word?.Trim();
            // Surrounding spaces are trimmed before the checks, and the trimmed word is what gets
            // stored.
            if (string.IsNullOrEmpty(w) || w.IndexOf(' ') >= 0) throw new FormatException($"Word '{word}' is empty or has spaces.");
            // Duplicates are found by exact ordinal match, so "Sol" and "sol" are both accepted.
            if (!_seen.Add(w)) throw new FormatException($"Word '{w}' is listed twice.");
            _words.Add(w);
        }

        /// <summary>
        /// A group of words that all rhyme with one another. A word may not be in two groups: a group
        /// is a rhyme sound, and a word rhymes with one sound.
        /// </summary>
        public void AddRhymes(IEnumerable<string> group)
        {
            var words = new List<string>();
            foreach (var raw in group ?? Array.Empty<string>())
            {
                var w = raw?.Trim();
                if (string.IsNullOrEmpty(w)) throw new FormatException("A rhyme group has an empty word.");
                // A word is recorded as soon as it is read, so a group that then fails still keeps
                // its earlier words and they cannot be used again. The same word twice in one
                // group is also rejected.
                if (!_rhyming.Add(w)) throw new FormatException($"Rhyme word '{w}' is in two groups.");
                words.Add(w);
            }
            // A null group counts as empty and fails here.
            if (words.Count < 2) throw new FormatException("A rhyme group needs two words or more.");
            _rhymes.Add(words);
        }
    }
}
