using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DralaRia.MiniGames.Questions
{
    /// <summary>
    /// The keyboard an answer is typed on, and how a typed answer is checked against
    /// the answers a question accepts.
    /// </summary>
    public static class Typing
    {
        /// <summary>
        /// Answers longer than this, or with more words than MaxWords, are not offered for typing.
        /// </summary>
        public const int MaxLength = 24;
        public const int MaxWords = 4;

        /// <summary>The keys that erase a letter and send the answer.</summary>
        public const char Erase = '\b';
        public const char Send = '\n';

        /// <summary>The keys offered for an answer that is a number.</summary>
        public const string NumberKeys = "1234567890,:-";

        /// <summary>
        /// The last two rows, digits and then space, erase and send, close every keyboard.
        /// </summary>
        private static readonly string[] Spanish = { "ABCDEFGHIJ", "KLMNÑOPQRS", "TUVWXYZ'-", "ÁÉÍÓÚÜ.,",
            "1234567890", " \b\n" };

        public static string Language { get; private set; } = "es";
        public static string[] Rows { get; private set; } = Spanish;

        /// <summary>
        /// The letter rows of each language, with its own accented letters on a line of
        /// their own. A language not listed here is typed on the Spanish rows.
        /// </summary>
        private static readonly Dictionary<string, string[]> Letters = new()
        {
            ["en"] = new[] { "ABCDEFGHIJ", "KLMNOPQRS", "TUVWXYZ'-", ".,:" },
            ["id"] = new[] { "ABCDEFGHIJ", "KLMNOPQRS", "TUVWXYZ'-", ".,:" },
            ["sw"] = new[] { "ABCDEFGHIJ", "KLMNOPQRS", "TUVWXYZ'-", ".,:" },
            ["ca"] = new[] { "ABCDEFGHIJ", "KLMNOPQRS", "TUVWXYZ'-", "ÀÇÉÈÍÒÓÚ.," },
            ["fr"] = new[] { "ABCDEFGHIJ", "KLMNOPQRS", "TUVWXYZ'-", "ÀÂÇÉÈÊÎÔÙ.," },
            ["it"] = new[] { "ABCDEFGHIJ", "KLMNOPQRS", "TUVWXYZ'-", "ÀÈÉÌÒÙ.," },
            ["pt"] = new[] { "ABCDEFGHIJ", "KLMNOPQRS", "TUVWXYZ'-", "ÃÂÇÉÊÓÔÕ.," },
            ["de"] = new[] { "ABCDEFGHIJ", "KLMNOPQRS", "TUVWXYZ'-", "ÄÖÜß.," },
            ["tr"] = new[] { "ABCÇDEFGĞH", "IİJKLMNOÖP", "RSŞTUÜVYZ", "QWX'-.," },
            ["vi"] = new[] { "ABCDĐEFGHI", "JKLMNOPQRS", "TUVWXYZ'-", "ĂÂÊÔƠƯ.," },
            ["ru"] = new[] { "АБВГДЕЁЖЗИ", "ЙКЛМНОПРСТ", "УФХЦЧШЩЪЫЬ", "ЭЮЯ'-.," }
        };

        public static void UseLanguage(string language)
        {
            // The language is kept even when it has no rows of its own and Spanish rows are used.
            Language = language ?? "es";
            if (language == null || !Letters.TryGetValue(language, out var own))
            {
                Rows = Spanish;
                return;
            }
            /// The digits and the space, erase and send keys are the same in every language.
            var rows = new List<string>(own);
            rows.Add("1234567890");
            rows.Add(" \b\n");
            Rows = rows.ToArray();
        }

        /// <summary>
        /// A column past the end of a row gives its last key; the row itself is not clamped.
        /// </summary>
        public static char KeyAt(int row, int column) => Rows[row][Math.Min(column, Rows[row].Length - 1)];

        /// <summary>
        /// The keyboard a question is typed with, which for a number is the number keys
        /// rather than the whole one.
        /// </summary>
        public static string[] RowsFor(string answer) => IsNumber(answer) ? new[] { NumberKeys, " \b\n" } : Rows;

        /// <summary>
        /// An answer that is a number: digits, with nothing but spaces, points, commas,
        /// colons and hyphens among them.
        /// </summary>
        public static bool IsNumber(string answer)
        {
            if (string.IsNullOrEmpty(answer))
            {
                return false;
            }
            var digits = 0;
            foreach (var c in answer)
            {
                if (char.IsDigit(c))
                {
                    digits++;
                    continue;
                }
                if (" .,:-".IndexOf(c) < 0)
                {
                    return false;
                }
            }
            return digits > 0;
        }

        /// <summary>
        /// The height the typing area takes, in layout units: the answer line, the typed
        /// answer once there is one, and the key rows.
        /// </summary>
        public static float TypingHeight(int keyRows, bool answered) =>
            74f + (answered ? 52f : 0f) + 16f + keyRows * 46f;

        /// <summary>
        /// The scale that keeps the typing area within the room left on the screen, never
        /// below half size and never above full size.
        /// </summary>
        public static float TypingScale(float bodyHeight, int keyRows, bool answered, bool picture)
        {
            // The room left below the prompt and the picture. With a body of 1000 and no picture,
            // 1000 - 218 - 20 - 40 = 722 against a typing height of 366 for six rows, so the scale
            // is 1.
            var room = bodyHeight - 218f - 20f - (picture ? bodyHeight * 0.38f : 40f);
            return Math.Max(0.5f, Math.Min(1f, room / TypingHeight(keyRows, answered)));
        }

        /// <summary>
        /// Whether an answer can be typed: short enough, not a key or a template, not too
        /// many words, and every letter on the current keyboard.
        /// </summary>
        public static bool CanType(string answer)
        {
            if (string.IsNullOrWhiteSpace(answer) || answer.Length > MaxLength)
            {
                return false;
            }
            // Text that starts with "q." or "@", or holds a brace, is a key or a template and not
            // an answer.
            if (answer.StartsWith("q.", StringComparison.Ordinal) || answer.StartsWith("@", StringComparison.Ordinal) ||
                answer.IndexOf('{') >= 0)
            {
                return false;
            }
            /// A number written with spaces between its groups is not limited to the
            /// number of words.
            if (!IsDigitRow(answer) && answer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length > MaxWords)
            {
                return false;
            }
            foreach (var c in answer)
            {
                if (!char.IsLetterOrDigit(c) && " '-.,:".IndexOf(c) < 0)
                {
                    return false;
                }
            }
            // Accents are dropped before the keyboard check, so É is looked for as E and ß as SS.
            var text = Normalize(answer, false).ToUpperInvariant();
            foreach (var c in text)
            {
                // Spaces and marks are filled in by WithGaps and need no key.
                if (IsBox(c) && !OnKeyboard(c))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool OnKeyboard(char c)
        {
            foreach (var row in Rows)
            {
                if (row.IndexOf(c) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A box, rather than the space drawn between words.</summary>
        public static bool IsBox(char c) => char.IsLetterOrDigit(c);

        /// <summary>
        /// What the answer line shows: the letters typed so far, followed by the spaces
        /// and marks the answer puts before its next letter, so that they need not be typed.
        /// </summary>
        public static string WithGaps(string typed, string answer)
        {
            if (string.IsNullOrEmpty(answer) || typed == null || typed.Length >= answer.Length)
            {
                return typed;
            }
            /// Nothing is added once the typing has left the answer.
            if (WithoutAccents(answer.Substring(0, typed.Length).ToLowerInvariant()) !=
                WithoutAccents(typed.ToLowerInvariant()))
            {
                return typed;
            }
            var next = typed.Length;
            while (next < answer.Length && !IsBox(answer[next]))
            {
                next++;
            }
            // Marks only at the end of the answer are left for the child to type or skip.
            if (next == typed.Length || next == answer.Length)
            {
                return typed;
            }
            return typed + answer.Substring(typed.Length, next - typed.Length).ToLowerInvariant();
        }

        /// <summary>
        /// The text as answers are compared: trimmed of surrounding punctuation, lower case,
        /// with a typographic apostrophe made straight, runs of spaces made one, and accents
        /// dropped unless they are tested.
        /// </summary>
        public static string Normalize(string text, bool strictAccents)
        {
            if (text == null)
            {
                return string.Empty;
            }
            // Only the ends are trimmed: inner points and commas, as in "3,5", stay.
            var t = text.Trim().Trim('.', ',', '¿', '?', '¡', '!').ToLowerInvariant().Replace('’', '\'');
            var sb = new StringBuilder();
            foreach (var c in t)
            {
                // Drops leading spaces and keeps one space from each run; TrimEnd then drops a
                // trailing one.
                if (c != ' ' || sb.Length != 0 && sb[sb.Length - 1] != ' ')
                {
                    sb.Append(c);
                }
            }
            var result = sb.ToString().TrimEnd();
            return strictAccents ? result : WithoutAccents(result);
        }

        /// <summary>
        /// The text without the marks added to its letters, keeping ñ as a letter of its own.
        /// </summary>
        private static string WithoutAccents(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                // Only lower-case ñ is kept, which is enough because Normalize lowers the case
                // first.
                if (c == 'ñ')
                {
                    sb.Append(c);
                    continue;
                }
                /// The dotless i of Turkish and the sharp s of German do not decompose,
                /// so they are written as i and ss.
                if (c == '\u0131')
                {
                    sb.Append('i');
                    continue;
                }
                if (c == '\u00DF')
                {
                    sb.Append("ss");
                    continue;
                }
                // FormD splits a letter from its marks, and the marks are then left out.
                foreach (var p in c.ToString().Normalize(NormalizationForm.FormD))
                {
                    if (CharUnicodeInfo.GetUnicodeCategory(p) != UnicodeCategory.NonSpacingMark)
                    {
                        sb.Append(p);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Digits, with nothing but spaces among them.
        /// </summary>
        public static bool IsDigitRow(string text)
        {
            var digits = 0;
            foreach (var c in text)
            {
                if (char.IsDigit(c))
                {
                    digits++;
                }
                else if (c != ' ')
                {
                    return false;
                }
            }
            return digits > 0;
        }

        /// <summary>
        /// Whether what was typed is one of the answers a question recognises. Capitals do
        /// not matter, and neither do the spaces and points written between a number's groups.
        /// </summary>
        public static bool Matches(string typed, string answer, IEnumerable<string> accepted, bool strictAccents)
        {
            var given = Normalize(typed, strictAccents);
            if (given.Length == 0)
            {
                return false;
            }
            if (Same(given, answer, strictAccents))
            {
                return true;
            }
            if (accepted != null)
            {
                foreach (var a in accepted)
                {
                    if (Same(given, a, strictAccents))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool Same(string given, string answer, bool strictAccents)
        {
            var written = Normalize(answer, strictAccents);
            if (given == written)
            {
                return true;
            }
            /// A number compares on its digits alone, so that spaces and points between
            /// its groups do not count against the child.
            if (IsDigitRow(written))
            {
                // "1.000" or "1 000" typed against "1000" both compare as 1000.
                var anotherDigits = given.Replace(" ", string.Empty).Replace(".", string.Empty);
                if (IsDigitRow(anotherDigits))
                {
                    return anotherDigits == written.Replace(" ", string.Empty);
                }
            }
            /// A text that carries a number also compares without spaces and with points
            /// read as commas.
            if (!HasDigit(written))
            {
                return false;
            }
            // "3.5" typed against "3,5" matches, as does "12 : 30" against "12:30".
            return Compact(given) == Compact(written);
        }

        /// <summary>The text without spaces and with points read as commas.</summary>
        private static string Compact(string text) =>
            text.Replace(" ", string.Empty).Replace('.', ',');

        private static bool HasDigit(string text)
        {
            foreach (var c in text)
            {
                if (char.IsDigit(c))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
