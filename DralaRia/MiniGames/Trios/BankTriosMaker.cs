using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Trios
{
    /// <summary>
    /// Trios over a question bank: one family per distinct answer, with the words quoted in that
    /// answer's prompts as the things of that family. A prompt with nothing quoted, or a tied
    /// item, is left out. Only the first four answers can become families, and each needs at least
    /// <see cref="MostFew"/> things.
    /// </summary>
    public sealed class BankTriosMaker : TriosMaker
    {
        /// <summary>The fewest distinct things a family needs to be kept.</summary>
        public const int MostFew = 6;

        /// <summary>The longest quoted word a thing takes.</summary>
        public const int MostLetters = 12;

        private readonly List<string> _names = new List<string>();
        private readonly List<List<string>> _things = new List<List<string>>();

        public BankTriosMaker(BankSet set)
        {
            if (set == null) return;

            var answers = new List<string>();
            var grouped = new List<List<string>>();
            var seen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var twice = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var item in set.Items)
            {
                var word = item.Tied ? null : Quoted(item.Prompt);
                if (word == null || string.IsNullOrWhiteSpace(item.Answer)) continue;

                // Words are compared ignoring case, so "Run" and "run" are one word and only the
                // first spelling is kept.
                if (seen.TryGetValue(word, out var first))
                {
                    // The same word under two answers belongs to neither.
                    if (first != item.Answer) twice.Add(word);
                    continue;
                }

                seen[word] = item.Answer;

                // A word that opens its sentence is lower-cased, except in the first family.
                var lead = answers.IndexOf(item.Answer);
                // lead is -1 for a new answer, which still counts as not the first family; while
                // no family exists yet nothing is lowered.
                if (lead != 0 && answers.Count > 0 && word.Length > 1 && Opens(item.Show, word))
                    word = char.ToLowerInvariant(word[0]) + word.Substring(1);

                if (lead < 0)
                {
                    answers.Add(item.Answer);
                    grouped.Add(new List<string>());
                    lead = answers.Count - 1;
                }
                grouped[lead].Add(word);
            }

            // At most four families, taken from the first answers.
            for (var i = 0; i < answers.Count && i < 4; i++)
            {
                grouped[i].RemoveAll(twice.Contains);
                // A family below six things is skipped, so fewer than four families can remain and
                // their order follows the first answers.
                if (grouped[i].Count < MostFew) continue;
                _names.Add(answers[i]);
                _things.Add(grouped[i]);
            }
        }

        /// <summary>
        /// At least three families are needed, since boards from level 3 up use three.
        /// </summary>
        public bool Usable => _names.Count >= 3;

        public override int Levels => 8;

        /// <summary>Two families up to level 2, three up to level 5, four above - never more than
        /// there are.</summary>
        public override int Families(int level)
            => System.Math.Min(_names.Count, level <= 2 ? 2 : level <= 5 ? 3 : 4);

        public override string Name(int family) => family < 0 || family >= _names.Count ? string.Empty : _names[family];

        public override string Thing(int family, Random random, ICollection<string> onBoard)
        {
            var things = _things[family];
            if (onBoard != null && onBoard.Count > 0)
            {
                var free = things.FindAll(t => !onBoard.Contains(t));
                // When every thing of the family is already on the board, one is drawn anyway, so
                // duplicates can appear.
                if (free.Count > 0) return free[random.Next(free.Count)];
            }
            return things[random.Next(things.Count)];
        }

        private static bool Opens(string sentence, string word)
        {
            if (string.IsNullOrEmpty(sentence)) return false;
            var start = 0;
            while (start < sentence.Length && !char.IsLetter(sentence[start])) start++;
            return string.CompareOrdinal(sentence, start, word, 0, word.Length) == 0;
        }

        private static readonly char[][] Quotes =
        {
            new[] { '«', '»' }, new[] { '“', '”' }, new[] { '„', '“' }, new[] { '"', '"' },
        };

        /// <summary>The shortest word quoted in a prompt, or null when nothing is quoted or the
        /// word is longer than <see cref="MostLetters"/>.</summary>
        public static string Quoted(string prompt)
        {
            if (string.IsNullOrEmpty(prompt)) return null;

            string word = null;
            foreach (var pair in Quotes)
            {
                var from = 0;
                while (from < prompt.Length)
                {
                    var open = prompt.IndexOf(pair[0], from);
                    if (open < 0) break;
                    var close = prompt.IndexOf(pair[1], open + 1);
                    if (close < 0) break;
                    var inside = prompt.Substring(open + 1, close - open - 1).Trim();
                    // Among all quoted spans of every quote style, the shortest wins; on a tie the
                    // earlier one is kept.
                    if (inside.Length > 0 && (word == null || inside.Length < word.Length)) word = inside;
                    from = close + 1;
                }
            }
            // A shortest word over twelve letters drops the prompt rather than falling back to a
            // longer one.
            return word != null && word.Length <= MostLetters ? word : null;
        }
    }
}
