using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DralaRia.Feedback
{
    /// <summary>
    /// One test activity in the list: its id, where it sits, its engine
    /// (<c>game</c>), its title and where it is played from.
    /// </summary>
    public sealed class TestEntry
    {
        public string Id { get; set; }
        public string Spot { get; set; }
        public string Game { get; set; }
        public string Title { get; set; }
        public string Place { get; set; }
    }

    /// <summary>
    /// Searching for a test activity by what the person remembers about it:
    /// its title, place, id or engine, with no regard for accents or
    /// capitals. Pure logic.
    /// </summary>
    public static class TestSearch
    {
        /// <summary>
        /// The indices of the entries that contain every word of the query,
        /// in list order. The place counts as much as the title, and so do
        /// the id and the engine. Nothing written ⇒ all of them.
        /// </summary>
        public static List<int> Filter(IReadOnlyList<TestEntry> entries, string query)
        {
            var selected = new List<int>();
            if (entries == null)
            {
                return selected;
            }
            // Only spaces separate words; an empty query gives no words, so every non-null entry
            // matches.
            var words = Fold(query).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                if (entry == null)
                {
                    continue;
                }
                // Fields are joined with spaces, so a word can match across two fields, for
                // example the end of the title and the start of the place.
                var haystack = Fold(entry.Title + " " + entry.Place + " " + entry.Id + " " + entry.Game);
                var all = true;
                foreach (var word in words)
                {
                    // Both sides are folded the same way, so an ordinal comparison is enough.
                    if (haystack.IndexOf(word, StringComparison.Ordinal) < 0)
                    {
                        all = false;
                        break;
                    }
                }
                if (all)
                {
                    selected.Add(i);
                }
            }
            return selected;
        }

        /// <summary>
        /// The text without its accent marks and in lowercase: "Què" and
        /// "que" find the same entry. If the platform does not offer the
        /// normalisation this returns the text in lowercase alone.
        /// </summary>
        public static string Fold(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            try
            {
                var builder = new StringBuilder(text.Length);
                // Decompose: the marks become separate characters and are dropped.
                var decomposed = text.Normalize(NormalizationForm.FormD);
                for (var i = 0; i < decomposed.Length; i++)
                {
                    var c = decomposed[i];
                    if (CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                    {
                        builder.Append(char.ToLowerInvariant(c));
                    }
                }
                // Recomposition brings back characters that lost no mark, so the search text stays
                // in composed form.
                return builder.ToString().Normalize(NormalizationForm.FormC);
            }
            catch (Exception)
            {
                // The fallback keeps accents, so "Què" then no longer finds "que".
                return text.ToLowerInvariant();
            }
        }
    }
}
