using System;
using System.Collections.Generic;
using System.Text;

namespace DralaRia.MiniGames.Definitions
{
    /// <summary>
    /// The phonetic code in which every number becomes a word whose sounds answer its digits:
    /// 0 = r, rr; 1 = t; 2 = n; 3 = m; 4 = c; 5 = l; 6 = s; 7 = f; 8 = ch; 9 = b, v.
    /// Vowels, h, y, spaces, hyphens and exclamation marks are silent.
    /// c before e or i, ll and any other letter are not in the code, so they are a mistake.
    /// </summary>
    public static class PhoneticCode
    {
        /// <summary>The digits a word's sounds stand for, in order; letters without a sound are skipped.</summary>
        public static string Digits(string word)
        {
            StringBuilder digits = new StringBuilder();
            // The sound strings are only needed by Spelling; here only the digit of each is kept.
            foreach ((string sound, char digit) in Sounds(word))
            {
                digits.Append(digit);
            }
            return digits.ToString();
        }

        /// <summary>Sounds against the digits they stand for, so a wrong word can explain itself.</summary>
        public static List<(string sound, char digit)> Sounds(string word)
        {
            // Plain would otherwise fail on null with a less telling exception.
            if (word == null)
            {
                throw new ArgumentNullException(nameof(word));
            }
            string letters = Plain(word);
            List<(string, char)> sounds = new List<(string, char)>();
            // The loop moves on by one extra letter after a two-letter sound (rr, ch), so those
            // letters are read as one sound.
            for (int at = 0; at < letters.Length; at++)
            {
                char ch = letters[at];
                // '\0' stands for the end of the word, so a final r, c or l is checked against no
                // following letter.
                char next = at + 1 < letters.Length ? letters[at + 1] : '\0';
                switch (ch)
                {
                    case ' ':
                    case '!':
                    case '-':
                    case 'a':
                    case 'e':
                    case 'h':
                    case 'i':
                    case 'o':
                    case 'u':
                    case 'y':
                    // The inverted exclamation mark is silent too, so exclamations in either form
                    // are allowed.
                    case '¡':
                        break;
                    case 'r':
                        // "rr" counts as a single 0, so "perro" spells 90, not 900.
                        if (next == 'r')
                        {
                            sounds.Add(("rr", '0'));
                            at++;
                        }
                        else
                        {
                            sounds.Add(("r", '0'));
                        }
                        break;
                    case 't':
                        sounds.Add(("t", '1'));
                        break;
                    case 'n':
                        sounds.Add(("n", '2'));
                        break;
                    case 'm':
                        sounds.Add(("m", '3'));
                        break;
                    case 'c':
                        if (next == 'h')
                        {
                            sounds.Add(("ch", '8'));
                            at++;
                        }
                        else if (next == 'e' || next == 'i')
                        {
                            throw new FormatException("'" + word + "': c before e or i sounds like z, which is not in the code.");
                        }
                        else
                        {
                            sounds.Add(("c", '4'));
                        }
                        break;
                    case 'l':
                        if (next == 'l')
                        {
                            throw new FormatException("'" + word + "': ll is not in the code.");
                        }
                        sounds.Add(("l", '5'));
                        break;
                    case 's':
                        sounds.Add(("s", '6'));
                        break;
                    case 'f':
                        sounds.Add(("f", '7'));
                        break;
                    case 'b':
                    case 'v':
                        sounds.Add((ch.ToString(), '9'));
                        break;
                    // Any letter not named above, including ñ, q, z and digits, makes the word a
                    // mistake instead of going silent.
                    default:
                        throw new FormatException(string.Format(
                            "'{0}': the letter '{1}' is not in the code.", word, ch));
                }
            }
            return sounds;
        }

        /// <summary>The word with its sounds and digits, so a mistake can explain itself.</summary>
        public static string Spelling(string word)
        {
            List<(string sound, char digit)> sounds = Sounds(word);
            StringBuilder digits = new StringBuilder();
            List<string> parts = new List<string>();
            foreach ((string sound, char digit) in sounds)
            {
                digits.Append(digit);
                parts.Add(sound);
            }
            // For example, a word spelling 7 and 5 reads "75 = f + l → word".
            return digits + " = " + string.Join(" + ", parts) + " → " + word;
        }

        /// <summary>
        /// Lower case, accents off the vowels, so "león" reads as "leon" and every vowel stays silent.
        /// </summary>
        private static string Plain(string word)
        {
            StringBuilder clean = new StringBuilder(word.Length);
            // Lower case comes first, so accented capitals fold to the same plain vowels.
            string lower = word.ToLowerInvariant();
            for (int i = 0; i < lower.Length; i++)
            {
                char ch = lower[i];
                switch (ch)
                {
                    case 'á': clean.Append('a'); break;
                    case 'é': clean.Append('e'); break;
                    case 'í': clean.Append('i'); break;
                    case 'ó': clean.Append('o'); break;
                    // ü folds to u as well, so it stays silent like the other vowels.
                    case 'ú':
                    case 'ü': clean.Append('u'); break;
                    default: clean.Append(ch); break;
                }
            }
            return clean.ToString();
        }
    }
}
