using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Which of several written words rhymes with the one shown, taken from groups of words listed as rhyming.
    /// </summary>
    /// <remarks>
    /// Unlike <see cref="RhymesMaker" />, this maker never works out the rhyme of a word. Two words rhyme when they are in the same group,
    /// so the list has to already say which ones rhyme.
    /// </remarks>
    public sealed class RhymeGroupsMaker : QuestionMaker
    {
        private readonly List<IReadOnlyList<string>> _groups;

        public RhymeGroupsMaker(WordGames words)
        {
            if (words == null)
            {
                throw new ArgumentNullException(nameof(words));
            }

            _groups = words.Rhymes.ToList();

            // Four groups or more, so wrong words come from at least three other groups.
            if (_groups.Count < 4)
            {
                throw new ArgumentException("Rhymes need four groups or more.", nameof(words));
            }
        }

        public override int Levels => 7;

        public override Question Make(int level, Random random)
        {
            int[] wrong = { 3, 4, 4, 5, 5, 6, 6 };              // choices in all, including the right word
            int[] timeLimit = { 0, 0, 0, 0, 20, 15, 10 };       // seconds to pick from level five up

            int choices = wrong[level - 1];

            for (int attempt = 0; attempt < 500; attempt++)
            {
                int group = random.Next(_groups.Count);
                IReadOnlyList<string> rhymes = _groups[group];
                // Every group needs at least two words for an asked and a right word.
                List<int> pair = Ask.Distinct(random, rhymes.Count, 2);
                string asked = rhymes[pair[0]];
                string right = rhymes[pair[1]];

                // short words at the easy levels
                if (level <= 2 && (asked.Length > 6 || right.Length > 7))
                {
                    continue;
                }

                // the wrong words come from the other groups
                List<string> others = new List<string>();

                for (int other = 0; other < _groups.Count; other++)
                {
                    if (other != group)
                    {
                        // At levels one and two only wrong words up to seven letters are kept,
                        // matching the limit on the right word.
                        others.AddRange(_groups[other].Where(w => level > 2 || w.Length <= 7));
                    }
                }

                if (others.Count < choices - 1)
                {
                    continue;
                }

                List<string> texts = new List<string>();

                if (level >= 4)
                {
                    // A word with the same last two letters from another group looks like a rhyme
                    // but is not one.
                    List<string> sameEnding = others.Where(w => Ending(w) == Ending(asked)).ToList();

                    if (sameEnding.Count > 0)
                    {
                        texts.Add(Ask.Pick(sameEnding, random));
                    }
                }

                // Two extra draws beyond the choices cover the asked and right words and
                // duplicates removed next.
                foreach (int index in Ask.Distinct(random, others.Count, Math.Min(others.Count, choices + 2)))
                {
                    texts.Add(others[index]);
                }

                // A word listed in two groups could equal asked or right, so both are removed
                // along with repeats.
                texts = texts.Distinct().Where(w => w != asked && w != right).ToList();

                if (texts.Count < choices - 1)
                {
                    continue;
                }

                string shared = SameEnding(asked, right);

                Question question = new Question
                {
                    PromptKey = "q.rhyme.ask",
                    PromptArgs = new[] { asked },
                    ChooseOnly = true,
                    TimeLimit = timeLimit[level - 1]
                };

                // A shared ending of two letters or more is named in the explanation; otherwise
                // the rhyme is by sound only.
                question.Because(shared.Length >= 2 ? "q.why.rhymes.ending" : "q.why.rhymes.sound", asked, right, shared);
                return Ask.WithTexts(question, right, texts, choices, random);
            }

            throw new InvalidOperationException("No rhyme found.");
        }

        /// <summary>The letters the two words end in the same way, accents left aside.</summary>
        private static string SameEnding(string a, string b)
        {
            string plainA = Plain(a);
            string plainB = Plain(b);
            int same = 0;

            // Compared from the end on plain letters, so "café" and "fe" share "fe".
            while (same < plainA.Length && same < plainB.Length && plainA[plainA.Length - 1 - same] == plainB[plainB.Length - 1 - same])
            {
                same++;
            }

            // Plain keeps one letter per letter, so the count taken on plain text cuts the
            // original at the same place.
            return a.Substring(a.Length - same).ToLowerInvariant();
        }

        private static string Plain(string text)
        {
            char[] letters = text.ToLowerInvariant().ToCharArray();
            const string accented = "àáâäèéêëìíîïòóôöùúûü";
            const string plain = "aaaaeeeeiiiioooouuuu";

            for (int i = 0; i < letters.Length; i++)
            {
                int position = accented.IndexOf(letters[i]);

                if (position >= 0)
                {
                    letters[i] = plain[position];
                }
            }

            return new string(letters);
        }

        private static string Ending(string word)
        {
            string end = word.Length <= 2 ? word : word.Substring(word.Length - 2);
            return end.ToLowerInvariant();
        }
    }
}
