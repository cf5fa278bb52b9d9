using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// "How many filler words are in this text?". Up to level three the text stays on screen; from level four it is shown for a while and then hidden.
    /// The texts grow longer with the level, and the last two levels have a time limit.
    /// </summary>
    public sealed class FillersMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        public FillersMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => 9;

        public override Question Make(int level, Random random)
        {
            // Each table holds one entry per level, read at level - 1, so level must run from 1 to
            // Levels; level 3 gives up to 3 sentences with 2 to 5 fillers.
            int[] largest = { 1, 2, 3, 2, 3, 4, 5, 5, 6 };      // the most sentences per text
            int[] fillers = { 1, 1, 2, 1, 2, 3, 3, 4, 4 };      // fewest fillers to place
            int[] peek = { 2, 4, 5, 4, 5, 7, 8, 9, 10 };        // most fillers to place

            // Entries for levels one to three are zero and never read, since those levels keep the
            // text on screen.
            double[] seconds = { 0, 0, 0, 9, 11, 13, 14, 12, 11 };  // seconds to study the text from level four up

            List<string> talk = Ask.Pick(_content.Talks, random);
            // A talk shorter than the level's maximum is used whole, so from is then always 0.
            int sentences = Math.Min(largest[level - 1], talk.Count);
            // The upper bound is exclusive, so the window starting at from always ends inside the
            // talk; with 5 sentences and 3 wanted, from is 0, 1 or 2.
            int from = random.Next(talk.Count - sentences + 1);
            List<string> words = new List<string>();

            for (int i = from; i < from + sentences; i++)
            {
                words.AddRange(talk[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }

            List<string> placed = new List<string>();
            int asks = 0;
            // Fewer spots than the number drawn lower the count, so asks is the number actually
            // placed, not the one drawn.
            string text = WithFillers(words, Ask.Between(random, fillers[level - 1], peek[level - 1]), random, out asks, placed);

            Question question = new Question
            {
                PromptKey = level <= 3 ? "q.fillers.ask" : "q.fillers.ask.heard",
                TimeLimit = level >= 8 ? 30 - 6 * (level - 8) : 0
            };

            if (level <= 3)
            {
                question.Picture = Picture.TextOf(text);
            }
            else
            {
                question.StudyKey = "q.fillers.look";
                question.StudyPicture = Picture.TextOf(text);
                question.StudySeconds = seconds[level - 1];
            }

            if (asks == 0)
            {
                question.Because("q.why.fillers.none");
            }
            else
            {
                question.Because("q.why.fillers", asks, string.Join(", ",
                    placed.Distinct().Select(f => "«" + f + "»")));
            }

            // The count can be zero, so asks - 1 and asks - 2 may fall below zero; level one
            // offers three choices, the others four.
            return Ask.WithNumbers(question, asks, new[] { asks + 1, asks - 1, asks + 2, asks - 2 }, level == 1 ? 3 : 4, random);
        }

        /// <summary>The text with fillers in handed back, and how many were put in.</summary>
        public string WithFillers(List<string> words, int wanted, Random random, out int placed)
        {
            return WithFillers(words, wanted, random, out placed, null);
        }

        /// <summary>The text with fillers in handed back, how many were put in, and which ones.</summary>
        public string WithFillers(List<string> words, int wanted, Random random, out int placed, List<string> used)
        {
            // fillers go after a word, never after the last one nor after one that closes a sentence or a quote
            const string closing = ".?!:;»";
            List<int> spots = new List<int>();

            // The last word is skipped so a filler never ends the text; an empty word here would
            // throw on its last character.
            for (int i = 0; i < words.Count - 1; i++)
            {
                if (closing.IndexOf(words[i][words[i].Length - 1]) < 0)
                {
                    spots.Add(i);
                }
            }

            Ask.Shuffle(spots, random);

            // Taking from the shuffled spots gives distinct positions at random; a negative wanted
            // places nothing.
            HashSet<int> chosen = new HashSet<int>(spots.Take(Math.Max(0, wanted)));
            placed = chosen.Count;
            StringBuilder text = new StringBuilder();

            for (int i = 0; i < words.Count; i++)
            {
                if (i > 0)
                {
                    text.Append(' ');
                }

                if (!chosen.Contains(i))
                {
                    text.Append(words[i]);
                    continue;
                }

                string filler = Ask.Pick(_content.Fillers, random);
                used?.Add(filler);
                // A comma already on the word is dropped so the filler is framed by exactly one
                // comma on each side: "so, well, then".
                text.Append(words[i].TrimEnd(',')).Append(", ").Append(filler).Append(',');
            }

            return text.ToString();
        }
    }
}
