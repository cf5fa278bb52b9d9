using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Questions.Makers;

namespace DralaRia.MiniGames.Order
{
    /// <summary>
    /// Puts words in alphabetical order.
    ///
    /// Latin letters come in the same order in English and Spanish, so knowing the rule lets
    /// someone from anywhere sort any list, whatever language it is in. ñ is the one letter that
    /// sits between n and o, so it is filed as n~ here, and ll is taken as two letters.
    ///
    /// The shared start of the words says why the order came out that way, and at the top levels
    /// it is the thing that makes the job hard, since long runs of words only differ on the
    /// second or third letter.
    /// </summary>
    public sealed class AlphabetOrderMaker : OrderMaker
    {
        private readonly List<string> _words = new List<string>();

        // The previous run, so a new one brings new words.
        private readonly HashSet<string> _last = new HashSet<string>(StringComparer.Ordinal);

        public AlphabetOrderMaker(IEnumerable<string> words)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (string w in words)
            {
                // Words under three or over eleven characters are dropped before anything else, so
                // no empty or null entry reaches the key or the sort.
                if (string.IsNullOrEmpty(w) || w.Length < 3 || w.Length > 11) continue;
                string low = w.ToLowerInvariant();
                bool alpha = true;
                foreach (char c in low) alpha &= char.IsLetter(c);
                // Duplicates are judged by the sort key, not the spelling, so two words differing
                // only by an accent keep the first one seen.
                if (!alpha || !seen.Add(Key(low))) continue;
                _words.Add(low);
            }

            // Forty survivors after filtering is the floor; the check counts kept words, not the
            // words passed in.
            if (_words.Count < 40)
                throw new ArgumentException("Too few words for the alphabet game.");
        }

        public override int Levels => 8;

        public override OrderPuzzle Make(int level, Random random)
        {
            // Three words at the bottom, seven at the top.
            int count = level switch { 1 => 3, 2 => 4, 3 => 5, 4 => 4, 5 => 5, 6 => 6, 7 => 5, _ => 7 };

            // No shared start, then one shared letter, then two at the top.
            int shared = level <= 3 ? 0 : level <= 6 ? 1 : 2;

            var puzzle = new OrderPuzzle
            {
                PromptKey = "order.alphabet.ask",

                // Lower levels have no pressure at all, and the clock does not come on until
                // six, so the fall off after is felt.
                TimeLimit = level >= 6 ? 45 - 5 * (level - 6) : 0
            };

            // A run can come up short when the words at hand share few beginnings.
            List<string> picked = null;
            // Each try draws a new seed word, so a seed whose shared start has too few partners is
            // simply passed over.
            for (int attempt = 0; attempt < 200 && picked == null; attempt++)
                picked = Pick(random, count, shared);
            // 200 tries is plenty, but one more fallback keeps the game from stopping.
            picked ??= Pick(random, count, 0) ?? new List<string>(_words.GetRange(0, count));

            _last.Clear();
            // Remembered before sorting; the next run skips these words, so two runs in a row
            // never share a word unless the fallback kicks in.
            _last.UnionWith(picked);

            // Sorting compares keys ordinally, so accented letters sort as plain ones and ñ, as
            // n~, lands after every n followed by a letter.
            picked.Sort(delegate (string a, string b) { return string.CompareOrdinal(Key(a), Key(b)); });

            puzzle.Items.AddRange(picked);

            string start = SharedStart(picked);
            // An empty shared start picks the plain explanation, which is the usual case at levels
            // 1 to 3.
            puzzle.WhyKey = start.Length > 0 ? "q.why.order.alphabet.shared" : "q.why.order.alphabet";
            puzzle.WhyArgs = new[] { string.Join(", ", picked), start };
            return puzzle;
        }

        // The letters every word starts with in the order it is worked out in, spelled as it is
        // written, with n~ read back as ñ.
        private static string SharedStart(List<string> words)
        {
            // The common prefix of the keys shrinks word by word; with all words different at the
            // first letter it ends empty.
            string first = Key(words[0]);
            foreach (string w in words)
            {
                string k = Key(w);
                int n = 0;
                while (n < first.Length && n < k.Length && first[n] == k[n]) n++;
                first = first.Substring(0, n);
            }

            // n~ counts as one letter, so a run of words in ñ shares it and a run shared alongside
            // one that ends in n plain does not.
            if (first.EndsWith("n", StringComparison.Ordinal))
            {
                // Counts the words whose key goes on with ~ right after the shared part, that is,
                // those spelling ñ there.
                int third = 0;
                foreach (string w in words)
                {
                    string k = Key(w);
                    if (k.Length > first.Length && k[first.Length] == '~') third++;
                }

                // All of them in ñ adds the ~ so the ñ is kept whole; only some of them means the
                // shared n is not really shared and is dropped.
                if (third == words.Count) first += "~";
                else if (third > 0) first = first.Substring(0, first.Length - 1);
            }

            // The key is turned back into spelling only for ñ; other accents stay lost, so the
            // shared start reads without them.
            return first.Replace("n~", "ñ");
        }

        // A run of words all about the same shared letters, or of all different first letters.
        private List<string> Pick(Random random, int count, int shared)
        {
            string seed = _words[random.Next(_words.Count)];
            // The prefix is kept at least one letter shorter than the seed's key, leaving a next
            // letter to tell words apart.
            string letters = shared == 0 ? null : Key(seed).Substring(0, Math.Min(shared, seed.Length - 1));

            var pool = new List<string>();
            var taken = new HashSet<char>();
            foreach (string w in _words)
            {
                string k = Key(w);
                if (letters != null && !k.StartsWith(letters, StringComparison.Ordinal)) continue;
                if (_last.Contains(w)) continue;

                // The letter just after the shared prefix, or a space for a word that is nothing
                // but the prefix.
                char head = k.Length > (letters?.Length ?? 0) ? k[letters?.Length ?? 0] : ' ';
                // Without a shared prefix each first letter is taken once, so every word in the
                // run starts differently.
                if (letters == null && !taken.Add(k[0])) continue;
                // With one, each letter after it is taken once, so the order is settled right at
                // that letter.
                if (letters != null && !taken.Add(head)) continue;
                pool.Add(w);
            }

            // Too few candidates returns null, and Make tries again with a new seed.
            if (pool.Count < count) return null;

            // Fisher-Yates shuffle of the whole pool, then the first count words are kept.
            for (int i = pool.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (pool[i], pool[j]) = (pool[j], pool[i]);
            }
            return pool.GetRange(0, count);
        }

        // ll is taken as two letters, so it sorts with the l words; n~ for ñ.
        public static string Key(string word)
        {
            var s = new System.Text.StringBuilder();
            string low = word.ToLowerInvariant();
            for (int i = 0; i < low.Length; i++)
            {
                char c = low[i];
                switch (c)
                {
                    case 'á': s.Append('a'); break;
                    case 'é': s.Append('e'); break;
                    case 'í': s.Append('i'); break;
                    case 'ó': s.Append('o'); break;
                    case 'ú': case 'ü': s.Append('u'); break;
                    case 'ñ': s.Append("n~"); break;
                    default: s.Append(c); break;
                }
            }
            return s.ToString();
        }
    }
}
