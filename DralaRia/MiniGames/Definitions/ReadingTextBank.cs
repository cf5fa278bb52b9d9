using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Definitions
{
    /// <summary>One question about a text, with its options; the answer must be one of them.</summary>
    public sealed class ReadingQuestion
    {
        public string Question { get; set; }
        public string Answer { get; set; }
        public List<string> Options { get; set; } = new List<string>();
    }

    /// <summary>
    /// One short text to read, with questions about what was read.
    /// </summary>
    public sealed class ReadingText
    {
        public string Id { get; set; }

        /// <summary>How hard the text is, 1 or more.</summary>
        public int Difficulty { get; set; } = 1;

        /// <summary>Shown above the text.</summary>
        public string Title { get; set; }

        /// <summary>The whole text, as one string.</summary>
        public string Text { get; set; }

        public List<ReadingQuestion> Questions { get; set; } = new List<ReadingQuestion>();
    }

    /// <summary>
    /// The texts to read, validated as they are added: id, text, at least two questions, each with
    /// the right answer among three or four options, none of them repeated.
    /// </summary>
    public sealed class ReadingTextBank
    {
        /// <summary>The fewest questions a text needs.</summary>
        public const int QuestionsPerText = 2;

        private readonly List<ReadingText> _texts = new List<ReadingText>();

        /// <summary>The biggest <see cref="ReadingText.Difficulty"/> added so far.</summary>
        public int MaxDifficulty { get; private set; }

        public IReadOnlyList<ReadingText> Texts => _texts;
        public int Count => _texts.Count;

        public void Add(ReadingText text)
        {
            if (text == null || string.IsNullOrWhiteSpace(text.Id))
            {
                throw new FormatException("A reading text needs an id.");
            }
            if (string.IsNullOrWhiteSpace(text.Text))
            {
                throw new FormatException("Reading text '" + text.Id + "' has no text.");
            }
            if (text.Difficulty < 1)
            {
                throw new FormatException("Reading text '" + text.Id + "' needs a difficulty of 1 or more.");
            }
            if (text.Questions == null || text.Questions.Count < QuestionsPerText)
            {
                throw new FormatException(string.Format(
                    "Reading text '{0}' needs {1} questions.", text.Id, QuestionsPerText));
            }
            foreach (ReadingQuestion question in text.Questions)
            {
                if (question == null || string.IsNullOrWhiteSpace(question.Question))
                {
                    throw new FormatException("Reading text '" + text.Id + "' has an empty question.");
                }
                // A question takes three or four options, no more and no fewer.
                if (question.Options == null || question.Options.Count < 3 || question.Options.Count > 4)
                {
                    throw new FormatException("Reading text '" + text.Id + "': '" + question.Question
                        + "' needs three or four options.");
                }
                // Options are compared trimmed and ignoring case, so "Sol" and " sol" count as a
                // repeat.
                HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string option in question.Options)
                {
                    if (string.IsNullOrWhiteSpace(option) || !seen.Add(option.Trim()))
                    {
                        throw new FormatException("Reading text '" + text.Id + "': '" + question.Question
                            + "' has an empty or repeated option.");
                    }
                }
                // The answer must match an option exactly, case and spaces included, unlike the
                // repeat check above.
                if (question.Answer == null || !question.Options.Contains(question.Answer))
                {
                    throw new FormatException("Reading text '" + text.Id + "': the answer to '" + question.Question
                        + "' is not among its options.");
                }
            }
            // The id is checked last, so every other mistake in a text is reported first.
            foreach (ReadingText existing in _texts)
            {
                if (string.Equals(existing.Id, text.Id, StringComparison.Ordinal))
                {
                    throw new FormatException("Reading text '" + text.Id + "' is listed twice.");
                }
            }
            _texts.Add(text);
            // Grows only when a text is added; it stays 0 while the bank is empty.
            MaxDifficulty = Math.Max(MaxDifficulty, text.Difficulty);
        }
    }
}
