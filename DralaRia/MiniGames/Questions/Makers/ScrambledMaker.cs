using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// A word with its letters shuffled and written in capitals, to be put back in order.
    /// The words grow longer with the level, and the last levels have a time limit.
    /// </summary>
    public sealed class ScrambledMaker : QuestionMaker
    {
        /// <summary>The words to pick from.</summary>
        private readonly IReadOnlyList<string> _words;

        public ScrambledMaker(IReadOnlyList<string> words)
        {
            _words = words ?? throw new ArgumentNullException(nameof(words));
        }

        public override int Levels => 7;

        public override Question Make(int level, Random random)
        {
            (int low, int high) = level switch
            {
                1 => (3, 4),
                2 => (5, 5),
                3 => (6, 7),
                4 => (8, 20),
                5 => (10, 20),
                _ => (11, 20)
            };

            List<string> fit = new List<string>();

            foreach (string word in _words)
            {
                // Words with a space are never used, here or in the fallback, as the letters could
                // not be put back in one word.
                if (word.Length >= low && word.Length <= high && word.IndexOf(' ') < 0)
                {
                    fit.Add(word);
                }
            }

            // too few words of that length, drop back to any word
            if (fit.Count < 4)
            {
                foreach (string word in _words)
                {
                    if (word.IndexOf(' ') < 0 && !fit.Contains(word))
                    {
                        fit.Add(word);
                    }
                }
            }

            string right = Ask.Pick(fit, random);
            List<char> letters = new List<char>(right.ToUpperInvariant());
            string scrambled = right.ToUpperInvariant();

            // Up to 20 shuffles so the scramble differs from the word; a word with all letters
            // equal stays as it is.
            for (int attempt = 0; attempt < 20 && scrambled == right.ToUpperInvariant(); attempt++)
            {
                Ask.Shuffle(letters, random);
                scrambled = new string(letters.ToArray());
            }

            string rightLetters = Letters(right);
            List<string> texts = new List<string>();
            // Time limit is 7 seconds from level seven on, 20 at level five, 12 at level six, none
            // below.
            Question question = new Question { PromptKey = "q.scrambled.ask", Picture = Picture.TextOf(string.Join(" ", (scrambled.ToCharArray()))), TimeLimit = level switch { 6 => 12, 5 => 20, _ => 7 * (level > 4 ? 1 : 0) } };

            foreach (string word in _words)
            {
                // another word with the same letters is a right answer too
                if (word == right || word.IndexOf(' ') >= 0)
                {
                    continue;
                }

                // Same sorted letters, ignoring case, makes an anagram that is also accepted and
                // never shown as a wrong choice.
                if (Letters(word) == rightLetters)
                {
                    question.Accept.Add(word);
                }
                else if (Math.Abs(word.Length - right.Length) <= 1)
                {
                    texts.Add(word);
                }
            }

            Ask.Shuffle(texts, random);

            // words near the right one in length first
            texts.Sort((a, b) => Math.Abs(a.Length - right.Length).CompareTo(Math.Abs(b.Length - right.Length)));
            return Ask.WithTexts(question.Because("q.why.scrambled", string.Join(" ", (scrambled.ToCharArray())), right, char.ToUpperInvariant(right[0])), right, texts, 4, random);
        }

        /// <summary>The letters of a word, lower case and sorted.</summary>
        private static string Letters(string word)
        {
            char[] letters = word.ToLowerInvariant().ToCharArray();
            Array.Sort(letters);
            return new string(letters);
        }
    }
}
