using System;
using System.Collections.Generic;
using System.Text;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// What a written word ends with once it is read aloud: a rhyme starts on the stressed vowel and runs to the end, letters that are not read count for nothing,
    /// and "ll" is read as "y".
    /// </summary>
    public static class Rhyme
    {
        /// <summary>The ending of a word from its stressed vowel on, without written accents.</summary>
        public static string Of(ListedWord word)
        {
            IReadOnlyList<string> syllables = word.Syllables;
            // Syllables are expected to spell the word exactly, since their lengths are summed to
            // find where the stressed one starts.
            int stressed = SpanishSyllables.Stressed(syllables);
            int start = 0;

            for (int i = 0; i < stressed; i++)
            {
                start += syllables[i].Length;
            }

            // For "canción" split as "can"/"ción" with the last one stressed: start 3, nucleus 2,
            // rhyme "on".
            return Plain(word.Text.Substring(start + Nucleus(syllables[stressed])));
        }

        /// <summary>The index of the stressed vowel in a syllable.</summary>
        public static int Nucleus(string syllable)
        {
            string text = syllable.ToLowerInvariant();
            List<int> vowels = new List<int>();

            for (int i = 0; i < text.Length; i++)
            {
                char letter = text[i];

                if ("aeiouáéíóúü".IndexOf(letter) >= 0)
                {
                    // the u of que, qui, gue and gui is not read
                    if (letter == 'u' && i > 0 && (text[i - 1] == 'q' || text[i - 1] == 'g') && i + 1 < text.Length && "eiéí".IndexOf(text[i + 1]) >= 0)
                    {
                        continue;
                    }

                    vowels.Add(i);
                }
                else if (letter == 'y' && i == text.Length - 1 && vowels.Count > 0)
                {
                    // a final y after a vowel is read as a vowel
                    vowels.Add(i);
                }
            }

            // A written accent decides the stress first.
            foreach (int vowel in vowels)
            {
                if ("áéíóú".IndexOf(text[vowel]) >= 0)
                {
                    return vowel;
                }
            }

            // Without an accent, a strong vowel a, e or o carries it over i and u.
            foreach (int vowel in vowels)
            {
                if ("aeo".IndexOf(text[vowel]) >= 0)
                {
                    return vowel;
                }
            }

            // only i, u and a final y are left: the second one carries the stress, unless it is the final y
            return vowels.Count < 2 || text[vowels[1]] == 'y' ? (vowels.Count > 0 ? vowels[0] : 0) : vowels[1];
        }

        /// <summary>The vowels of a rhyme, without an i or u that glides next to another vowel.</summary>
        public static string Vowels(string rhyme)
        {
            StringBuilder vowels = new StringBuilder();

            for (int i = 0; i < rhyme.Length; i++)
            {
                char letter = rhyme[i];

                if ("aeiou".IndexOf(letter) < 0)
                {
                    continue;
                }

                // an i or u next to another vowel, past the first letter, is a glide and is left out
                bool diphthongTail = (letter == 'i' || letter == 'u') && i > 0 && ("aeiou".IndexOf(rhyme[i - 1]) >= 0 || (i + 1 < rhyme.Length && "aeiou".IndexOf(rhyme[i + 1]) >= 0));

                // A glide in first place is still kept, so the rhyme's stressed vowel is never
                // lost.
                if (!diphthongTail || i == 0)
                {
                    vowels.Append(letter);
                }
            }

            return vowels.ToString();
        }

        /// <summary>Two rhymes sound the same: b and v, s, z and soft c, j and soft g, ll and y, and a silent h.</summary>
        public static bool SoundsAlike(string a, string b)
        {
            return Sound(a) == Sound(b);
        }

        private static string Sound(string text)
        {
            // Order matters: "qu" is turned to "k" before the bare "c" rule, and soft "ce"/"ci"
            // become s before any other c turns to k.
            string sound = text.Replace("ll", "y").Replace("v", "b").Replace("ch", "\u0001").Replace("h", string.Empty)
                .Replace("qu", "k").Replace("z", "s")
                .Replace("ce", "se").Replace("ci", "si").Replace("ge", "je").Replace("gi", "ji")
                .Replace("c", "k").Replace("gü", "gu").Replace("\u0001", "ch");

            // A final y sounds as i, so "hoy" and "oi" match.
            return sound.EndsWith("y", StringComparison.OrdinalIgnoreCase) ? sound.Substring(0, sound.Length - 1) + "i" : sound;
        }

        /// <summary>Lower case and without written accents, which are not read aloud.</summary>
        public static string Plain(string text)
        {
            StringBuilder plain = new StringBuilder();
            const string from = "áéíóú";
            const string to = "aeiou";

            foreach (char letter in text.ToLowerInvariant())
            {
                int accent = from.IndexOf(letter);
                // Only acute accents are dropped; ü and ñ stay as written.
                plain.Append(accent >= 0 ? to[accent] : letter);
            }

            return plain.ToString();
        }
    }
}
