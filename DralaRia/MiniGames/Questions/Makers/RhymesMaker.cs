/*
 * Each kept word's rhyme is worked out once in the constructor, stored per word and grouped with
 * the other words that share it. Make takes two different words from one such group as the shown
 * word and the answer. Decoys are words whose rhyme does not sound like theirs, with harder kinds
 * added as the level rises. A draw is retried up to 500 times before Make gives up with an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Which of several written words rhymes with the one shown.
    /// The easy levels keep to short words; from level four a word with the same last letters but another rhyme is among the choices, from level five
    /// words with the same vowels as well, and a time limit.
    /// The rhyme of each word is worked out from its stressed syllable.
    /// </summary>
    public sealed class RhymesMaker : QuestionMaker
    {
        private readonly List<ListedWord> _words = new List<ListedWord>();
        private readonly Dictionary<string, List<ListedWord>> _byRhyme = new Dictionary<string, List<ListedWord>>(StringComparer.Ordinal);
        private readonly Dictionary<ListedWord, string> _rhyme = new Dictionary<ListedWord, string>();

        public RhymesMaker(WordList list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            foreach (ListedWord item in list.Words)
            {
                // words of kind 'o' and longer words ending in y are left out
                if (item.Kind == 'o' || (item.Syllables.Count > 1 && item.Text.EndsWith("y", StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                string rhyme = Rhyme.Of(item);
                _words.Add(item);
                _rhyme[item] = rhyme;

                // Words are grouped by the exact rhyme string, so a group only ever holds words
                // whose rhymes match letter for letter after accents are dropped.
                if (!_byRhyme.TryGetValue(rhyme, out List<ListedWord> sharing))
                {
                    _byRhyme[rhyme] = sharing = new List<ListedWord>();
                }

                sharing.Add(item);
            }
        }

        public override int Levels => 7;

        public override Question Make(int level, Random random)
        {
            int[] wrong = { 3, 4, 4, 5, 5, 6, 6 };              // choices in all, including the right one
            int[] timeLimit = { 0, 0, 0, 0, 25, 18, 12 };       // seconds to pick from level five up

            // A group needs two words so a distinct pair can be drawn. At levels one and two it
            // also needs a word of at most two syllables, though the pair drawn can still fail the
            // length check below and force a retry.
            List<List<ListedWord>> usable = _byRhyme.Values.Where(g => g.Count >= 2 && (level > 2 || g.Any(w => w.Syllables.Count <= 2))).ToList();

            for (int attempt = 0; attempt < 500; attempt++)
            {
                List<ListedWord> group = Ask.Pick(usable, random);
                List<int> pair = Ask.Distinct(random, group.Count, 2);
                ListedWord asked = group[pair[0]];
                ListedWord right = group[pair[1]];

                // At the easy levels the shown word may have at most two syllables and the answer
                // at most three.
                if (level <= 2 && (asked.Syllables.Count > 2 || right.Syllables.Count > 3))
                {
                    continue;
                }

                string rhyme = _rhyme[asked];
                string vowels = Rhyme.Vowels(rhyme);
                // Look-alike decoys end in the same two plain letters as the shown word but differ
                // in both rhyme and vowels, so spelling alone cannot give the answer.
                List<ListedWord> sameEnding = _words.Where(w => _rhyme[w] != rhyme && Rhyme.Vowels(_rhyme[w]) != vowels && Ending(w.Text, 2) == Ending(asked.Text, 2)).ToList();
                // Decoys with the same vowels are kept only if they do not sound alike. A word
                // differing only by b/v or a silent h would really rhyme, so it is never offered
                // as wrong.
                List<ListedWord> sameStress = _words.Where(w => Rhyme.Vowels(_rhyme[w]) == vowels && !Rhyme.SoundsAlike(_rhyme[w], rhyme)).ToList();
                List<ListedWord> otherStress = _words.Where(w => Rhyme.Vowels(_rhyme[w]) != vowels && !Rhyme.SoundsAlike(_rhyme[w], rhyme)).ToList();

                List<string> texts = new List<string>();

                if (level >= 4)
                {
                    texts.AddRange(Some(sameEnding, 1, random));
                }

                if (level >= 5)
                {
                    texts.AddRange(Some(sameStress, level == 5 ? 1 : 2, random));
                }

                texts.AddRange(Some(otherStress, 6, random));
                // The lists can overlap, so the check below counts distinct texts. At level five,
                // for example, five choices need four distinct decoys.
                texts.RemoveAll(w => w == asked.Text || w == right.Text);

                if (texts.Distinct().Count() < wrong[level - 1] - 1)
                {
                    continue;
                }

                Question question = new Question
                {
                    PromptKey = level >= 5 ? "q.rhyme.ask.full" : "q.rhyme.ask",
                    PromptArgs = new[] { asked.Text },
                    ChooseOnly = true,
                    TimeLimit = timeLimit[level - 1]
                };

                // The rhyme keeps one letter per written letter, so its length picks out the same
                // ending in the written word, accents included.
                question.Because(level >= 5 ? "q.why.rhymes.full" : "q.why.rhymes.stressed", asked.Text, right.Text, asked.Text.Substring(asked.Text.Length - rhyme.Length));
                return Ask.WithTexts(question, right.Text, texts, wrong[level - 1], random);
            }

            throw new InvalidOperationException("No rhyme found.");
        }

        /// <summary>
        /// Yields the texts at randomly chosen, distinct indices of the list.
        /// </summary>
        private static IEnumerable<string> Some(List<ListedWord> words, int count, Random random)
        {
            foreach (int index in Ask.Distinct(random, words.Count, count))
            {
                yield return words[index].Text;
            }
        }

        /// <summary>
        /// Gives the last letters in lower case without accents, e.g. "café" with two letters gives
        /// "fe".
        /// </summary>
        private static string Ending(string text, int letters)
        {
            string end = text.Length <= letters ? text : text.Substring(text.Length - letters);
            return Rhyme.Plain(end);
        }
    }
}
