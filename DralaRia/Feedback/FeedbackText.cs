using System;
using System.Text;

namespace DralaRia.Feedback
{
    /// <summary>
    /// What the feedback text does when someone presses a key: a pure
    /// transformation. The screen only feeds whatever arrived and takes
    /// back the result.
    /// </summary>
    public static class FeedbackText
    {
        /// <summary>Backspace.</summary>
        public const char Erase = '\u0008';

        /// <summary>Enter: the report goes.</summary>
        public const char Send = '\n';

        public static string Apply(string text, string typed, out bool sendRequested)
        {
            sendRequested = false;
            var builder = new StringBuilder(text ?? string.Empty);
            if (string.IsNullOrEmpty(typed))
            {
                return builder.ToString();
            }
            foreach (var key in typed)
            {
                if (key == Erase)
                {
                    if (builder.Length > 0)
                    {
                        // Only what is already in the buffer is erased; an erase past the start
                        // does nothing.
                        builder.Length--;
                    }
                    continue;
                }
                // Enter characters are never put into the text, and a key that follows still
                // counts after the request.
                if (key == Send || key == '\r')
                {
                    sendRequested = true;
                    continue;
                }
                // Characters past the limit are dropped quietly; Erase and Enter still work.
                if (!char.IsControl(key) && builder.Length < FeedbackRules.MaxTextLength)
                {
                    builder.Append(key);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Letters are lowercase, and upper only where they start a
        /// sentence: the start of the text or after ".", "?", "!", "¿" or "¡".
        /// Anything that is not a letter is passed through.
        /// </summary>
        public static char Letter(string text, char key)
        {
            if (!char.IsLetter(key))
            {
                return key;
            }
            return StartsSentence(text) ? char.ToUpperInvariant(key) : char.ToLowerInvariant(key);
        }

        private static bool StartsSentence(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }
            for (var i = text.Length - 1; i >= 0; i--)
            {
                var character = text[i];
                // Only plain spaces are skipped; after a line break the last letter decides.
                if (character == ' ')
                {
                    continue;
                }
                // Sentence ends, and the opening marks that also start one.
                return character == '.' || character == '?' || character == '!'
                    || character == '¿' || character == '¡';
            }
            // Text that is only spaces counts as a sentence start.
            return true;
        }
    }
}
