/*
 * Builds a checked list of words from hyphen-split text and a kind letter. WordList.Add checks the
 * kind, ListedWord checks and joins the syllables, and a set of joined texts rejects repeats.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Definitions
{
    /// <summary>
    /// One word a list knows, split into syllables with '-', with its kind:
    /// 'n' noun, 'v' verb, 'a' adjective, 'o' other.
    /// </summary>
    public sealed class ListedWord
    {
        public ListedWord(string split, char kind)
        {
            // Only a plain space is rejected here. A leading, trailing or doubled hyphen becomes
            // an empty syllable, which throws below.
            if (string.IsNullOrWhiteSpace(split) || split.IndexOf(' ') >= 0)
                throw new FormatException($"Word '{split}' is empty or has spaces.");
            Syllables = split.Split('-');
            foreach (var syllable in Syllables)
                if (syllable.Length == 0)
                    throw new FormatException($"Word '{split}' has an empty syllable.");
            // For example, "ba-na-na" gives "banana".
            Text = string.Concat(Syllables);
            Split = split;
            Kind = kind;
        }

        public string Text { get; }
        public string Split { get; }
        public IReadOnlyList<string> Syllables { get; }
        public char Kind { get; }

        public bool IsNoun => Kind == 'n';
    }

    /// <summary>
    /// The words the games use.
    /// </summary>
    public sealed class WordList
    {
        private readonly List<ListedWord> _words = new();
        /// <summary>
        /// This holds joined texts, compared case-sensitively, so "ba-na-na" and "ban-ana" count as
        /// one word.
        /// </summary>
        private readonly HashSet<string> _seen = new(StringComparer.Ordinal);

        public IReadOnlyList<ListedWord> Words => _words;

        public void Add(string split, string kind)
        {
            // Only the first character of kind counts, so "noun" gives 'n'. Null or empty gives
            // 'o'.
            var k = string.IsNullOrEmpty(kind) ? 'o' : kind[0];
            if ("nvao".IndexOf(k) < 0)
                throw new FormatException($"Word '{split}' has an unknown kind '{kind}'.");
            var word = new ListedWord(split, k);
            // The word is built first, so a malformed word throws its own error before the repeat
            // check.
            if (!_seen.Add(word.Text))
                throw new FormatException($"Word '{word.Text}' is listed twice.");
            _words.Add(word);
        }

        /// <summary>The words whose kind is noun.</summary>
        public List<string> Nouns()
        {
            var nouns = new List<string>();
            foreach (var word in _words)
                if (word.IsNoun)
                    nouns.Add(word.Text);
            return nouns;
        }
    }
}
