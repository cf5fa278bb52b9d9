using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DralaRia.Content
{
    // Joins a preposition with the article that follows it, where the language contracts
    // the two: Spanish 'de el' becomes 'del', Catalan 'per a el' becomes 'per al', French
    // 'à le' becomes 'au', Portuguese 'em a' becomes 'na', Italian 'di il' becomes 'del'.
    // Only the places marked with Mark are joined; the marks are taken out afterwards.
    public static class Contractions
    {
        /// <summary>
        /// The mark placed before an article that may be joined with the preposition before it.
        /// Every mark is removed from the text once the rules have been applied.
        /// </summary>
        public const char Mark = '\u0001';

        /// <summary>
        /// This is the same character as Mark, held as a string so that String.Replace can strip
        /// it.
        /// </summary>
        private const string MarkText = "\u0001";

        /// <summary>
        /// The set has fewer upper-case accented vowels than lower-case ones, so an upper-case word
        /// starting with a missing letter such as Â or Ì is not treated as a vowel.
        /// </summary>
        private const string Vowel = "aeiouàáâèéêìíîòóôùúûAEIOUÀÁÈÉÍÒÓÚ";

        /// <summary>Every rule, in the order it is applied: 'per a el', not 'per al', so the longer joins go first.</summary>
        private static readonly Dictionary<string, (Regex Rule, string Replacement)[]> Rules = new Dictionary<string, (Regex Rule, string Replacement)[]>
        {
            ["es"] = new[] { Rule(@"\b([Aa]) \u0001el ", "$1l "), Rule(@"\b([Dd])e \u0001el ", "$1el ") },
            ["ca"] = new[]
            {
                Rule(@"\b([Pp])er a \u0001el ", "$1er al "),
                Rule(@"\b([Pp])er a \u0001els ", "$1er als "),
                Rule(@"\b([Pp])er \u0001el ", "$1el "),
                Rule(@"\b([Pp])er \u0001els ", "$1els "),
                Rule(@"\b([Aa]) \u0001el ", "$1l "),
                Rule(@"\b([Aa]) \u0001els ", "$1ls "),
                Rule(@"\b([Dd])e \u0001el ", "$1el "),
                Rule(@"\b([Dd])e \u0001els ", "$1els "),
                Rule(@"\b([Dd])e \u0001(?=h?[" + Vowel + @"])(?![iuIU][" + Vowel + @"])(?!h[iuIU][" + Vowel + "])", "$1'")
            },
            ["fr"] = new[]
            {
                Rule(@"\b([Dd])e \u0001le ", "$1u "),
                Rule(@"\b([Dd])e \u0001les ", "$1es "),
                Rule(@"\b([Àà]) \u0001le ", "au "),
                Rule(@"\b([Àà]) \u0001les ", "aux "),
                Rule(@"\b([Dd])e \u0001(?=[" + Vowel + "])", "$1'"),
                Rule(@"\b([Qq])ue \u0001(?=[" + Vowel + "])", "$1u'")
            },
            ["pt"] = new[]
            {
                Rule(@"\b([Dd])e \u0001(o|a|os|as) ", "$1$2 "),
                Rule(@"\b([Ee])m \u0001o ", "no "),
                Rule(@"\b([Ee])m \u0001a ", "na "),
                Rule(@"\b([Ee])m \u0001os ", "nos "),
                Rule(@"\b([Ee])m \u0001as ", "nas "),
                Rule(@"\b([Pp])or \u0001o ", "$1elo "),
                Rule(@"\b([Pp])or \u0001a ", "$1ela "),
                Rule(@"\b([Pp])or \u0001os ", "$1elos "),
                Rule(@"\b([Pp])or \u0001as ", "$1elas "),
                Rule(@"\b([Aa]) \u0001o ", "$1o "),
                Rule(@"\b([Aa]) \u0001os ", "$1os "),
                Rule(@"\b[Aa] \u0001a ", "à "),
                Rule(@"\b[Aa] \u0001as ", "às ")
            },
            ["it"] = Italian()
        };

        public static string Apply(string language, string text)
        {
            // Text with no mark is returned exactly as given, including null.
            if (string.IsNullOrEmpty(text) || text.IndexOf(Mark) < 0)
            {
                return text;
            }

            // For an unknown or null language no rule runs, but the marks are still removed, so
            // the words are left apart.
            if (language != null && Rules.TryGetValue(language, out var rules))
            {
                // The rules run in array order, each over the output of the one before, so a
                // shorter rule placed earlier could take text meant for a longer one.
                foreach (var (rule, replacement) in rules)
                {
                    text = rule.Replace(text, replacement);
                }
            }

            return text.Replace(MarkText, string.Empty);
        }

        /// <summary>
        /// CultureInvariant keeps the [Aa] and [Dd] classes from changing with the thread's
        /// culture.
        /// </summary>
        private static (Regex, string) Rule(string pattern, string replacement) =>
            (new Regex(pattern, RegexOptions.CultureInvariant), replacement);

        // Italian joins 'di', 'a', 'da', 'in' and 'su' with every definite article:
        // one rule for each pair, in lower case only.
        private static (Regex Rule, string Replacement)[] Italian()
        {
            // Each pair is a preposition and the stem its joined form begins with: "in il" becomes
            // "ne"+"l " = "nel ".
            var preps = new[] { ("di", "de"), ("a", "a"), ("da", "da"), ("in", "ne"), ("su", "su") };
            var articles = new[]
            {
                ("il ", "l "), ("lo ", "llo "), ("la ", "lla "), ("l'", "ll'"),
                ("i ", "i "), ("gli ", "gli "), ("le ", "lle ")
            };

            var rules = new List<(Regex Rule, string Replacement)>();
            foreach (var (prep, fused) in preps)
            {
                foreach (var (article, replacement) in articles)
                {
                    // The article is escaped because "l'" carries an apostrophe. The preposition
                    // has no capture group, so a capitalised "Di" is never joined.
                    rules.Add(Rule(@"\b" + prep + " \u0001" + Regex.Escape(article), fused + replacement));
                }
            }

            return rules.ToArray();
        }
    }
}
