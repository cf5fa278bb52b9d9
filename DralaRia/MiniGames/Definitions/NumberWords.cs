using System;
using System.Collections.Generic;
using System.Globalization;

namespace DralaRia.MiniGames.Definitions
{
    /// <summary>
    /// The numbers of the memory system, each with the word whose sounds spell its digits in the
    /// phonetic code, plus the words for the pairs "00" to "09". Every word is checked as it is added.
    /// </summary>
    public sealed class NumberWords
    {
        /// <summary>The biggest number that has a word.</summary>
        public const int MaxNumber = 100;

        /// <summary>
        /// Indexed by the digit itself, so the array holds exactly the ten digits 0-9.
        /// </summary>
        private readonly CodeDigit[] _code = new CodeDigit[10];
        /// <summary>
        /// One slot per number from 0 to MaxNumber inclusive, hence the +1 (101 slots for 0-100).
        /// </summary>
        private readonly string[] _words = new string[MaxNumber + 1];
        private readonly string[] _pictures = new string[MaxNumber + 1];
        private readonly string[] _leadingZero = new string[10];
        /// <summary>
        /// Ignores case, so "Gato" and "gato" count as the same word, both for the duplicate check
        /// and for NumberOf.
        /// </summary>
        private readonly Dictionary<string, int> _byWord = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Adds the letters for one digit of the code; a second entry for the same digit is refused
        /// rather than replacing the first.
        /// </summary>
        public void AddCode(CodeDigit digit)
        {
            if (digit == null || digit.Digit < 0 || digit.Digit > 9 || string.IsNullOrWhiteSpace(digit.Letters))
            {
                throw new FormatException("A code digit needs a digit 0-9 and its letters.");
            }
            if (_code[digit.Digit] != null)
            {
                throw new FormatException(string.Format("Code digit {0} is listed twice.", digit.Digit));
            }
            _code[digit.Digit] = digit;
        }

        /// <summary>
        /// Checks range and duplicates before the spelling, so a number out of range never reaches
        /// Check and a refused word leaves nothing behind.
        /// </summary>
        public void Add(NumberWord word)
        {
            if (word == null || string.IsNullOrWhiteSpace(word.Word))
            {
                throw new FormatException("A number word needs its word.");
            }
            if (word.Number < 0 || word.Number > MaxNumber)
            {
                throw new FormatException(string.Format(
                    "Number word '{0}' needs a number from 0 to {1}.", word.Word, MaxNumber));
            }
            if (_words[word.Number] != null)
            {
                throw new FormatException(string.Format("Number {0} has two words.", word.Number));
            }
            // Check runs before the arrays are written, so a word that spells the wrong digits or
            // repeats an earlier word leaves this number free.
            Check(word.Word, word.Number.ToString(CultureInfo.InvariantCulture));
            _words[word.Number] = word.Word;
            _pictures[word.Number] = word.Picture;
        }

        /// <summary>
        /// Only pairs "00" to "09" come here; "10" and up are plain numbers held by
        /// Add(NumberWord).
        /// </summary>
        public void Add(PairWord word)
        {
            if (word == null || string.IsNullOrWhiteSpace(word.Word) || word.Pair == null || word.Pair.Length != 2
                || word.Pair[0] != '0' || !char.IsDigit(word.Pair[1]))
            {
                throw new FormatException("A leading-zero word needs a pair from \"00\" to \"09\" and its word.");
            }
            // The second character is a digit, so index falls in 0-9; "07" gives 7.
            int index = word.Pair[1] - '0';
            if (_leadingZero[index] != null)
            {
                throw new FormatException("Pair " + word.Pair + " has two words.");
            }
            Check(word.Word, word.Pair);
            _leadingZero[index] = word.Word;
        }

        public string Picture(int number)
        {
            return number >= 0 && number <= MaxNumber ? _pictures[number] : null;
        }

        /// <summary>The code letters a digit stands for, or null when it is not taught.</summary>
        public string Letters(int digit)
        {
            return digit >= 0 && digit <= 9 && _code[digit] != null ? _code[digit].Letters : null;
        }

        /// <summary>The word for a number from 0 to 100, or null when there is none.</summary>
        public string Word(int number)
        {
            return number >= 0 && number <= MaxNumber ? _words[number] : null;
        }

        /// <summary>The word of a two-digit pair such as "12", or null when there is none.</summary>
        public string Pair(string pair)
        {
            if (pair == null || pair.Length != 2 || !char.IsDigit(pair[0]) || !char.IsDigit(pair[1]))
            {
                return null;
            }
            // "07" and "7" differ in the code, since the leading zero is a sound of its own, so
            // these pairs have their own table.
            if (pair[0] == '0')
            {
                return _leadingZero[pair[1] - '0'];
            }
            // "42" reads as 4 * 10 + 2 = 42, always within 10-99 and so inside _words.
            return _words[(pair[0] - '0') * 10 + (pair[1] - '0')];
        }

        /// <summary>The number a word stands for, -1 when it is not one of them ("00"-"09" is -1).</summary>
        public int NumberOf(string word)
        {
            int number;
            // Null cannot go to TryGetValue, which would throw, so it gives -1 like an unknown
            // word.
            return word != null && _byWord.TryGetValue(word, out number) ? number : -1;
        }

        /// <summary>True once every code digit, number and leading-zero pair has its entry.</summary>
        public bool IsComplete
        {
            get
            {
                foreach (CodeDigit digit in _code)
                {
                    if (digit == null)
                    {
                        return false;
                    }
                }
                foreach (string word in _words)
                {
                    if (word == null)
                    {
                        return false;
                    }
                }
                foreach (string word in _leadingZero)
                {
                    if (word == null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Compares text, not numbers: "07" must spell two digits, zero then seven, and "7" only
        /// one.
        /// </summary>
        private void Check(string word, string digits)
        {
            string spelled = PhoneticCode.Digits(word);
            if (spelled != digits)
            {
                throw new FormatException("'" + word + "' spells " + spelled + " in the code, not " + digits + ".");
            }
            if (_byWord.ContainsKey(word))
            {
                throw new FormatException("'" + word + "' is listed twice.");
            }
            // The leading-zero pairs map to -1, since int.Parse("07") would give 7 and make them
            // look like the number 7.
            _byWord[word] = digits.Length == 2 && digits[0] == '0'
                ? -1
                : int.Parse(digits, CultureInfo.InvariantCulture);
        }
    }
}
