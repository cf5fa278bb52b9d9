using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Link
{
    /// <summary>Registers the link games with a mini game factory.</summary>
    public static class LinkGames
    {
        public const string English = "link.english";
        public const string Roman = "link.roman";
        /// <summary>Numbers, in English, joined to their figures.</summary>
        public const string EnglishNumbers = "link.en_numbers";
        /// <summary>Complementary colours, by the wheel.</summary>
        public const string Complementary = "link.complementary";
        /// <summary>Words joined to their pairs, from a given list.</summary>
        public const string WordPairs = "link.word_pairs";
        /// <summary>Multiplication joined to its product.</summary>
        public const string Times = "link.times";
        /// <summary>Division joined to its answer.</summary>
        public const string Division = "link.division";

        public static MiniGameFactory Register(MiniGameFactory factory, WordBank words)
        {
            // Returns the null factory unchanged so the call can be chained.
            if (factory == null) return factory;

            // The English game is registered only with a word bank of at least eight words.
            if (words != null && words.Count >= 8)
                factory.Register(English, () => new LinkGame(English,
                    new EnglishLinkMaker(words.Words), "q.why.english_quiz"));

            factory.Register(Roman, () => new LinkGame(Roman, new RomanLinkMaker(), null));
            factory.Register(EnglishNumbers, () => new LinkGame(EnglishNumbers, new EnglishNumbersLinkMaker(), "q.why.english_quiz"));
            factory.Register(Complementary, () => new LinkGame(Complementary, new ComplementaryLinkMaker(), null));
            factory.Register(Times, () => new LinkGame(Times, new TimesLinkMaker(), null));
            factory.Register(Division, () => new LinkGame(Division, new DivisionLinkMaker(), null));
            return factory;
        }

        /// <remarks>Claims itself only with enough words - one word and one match cannot make a round.</remarks>
        public static MiniGameFactory RegisterWordPairs(MiniGameFactory factory, IReadOnlyList<string> words)
        {
            // Fewer than sixteen words registers nothing.
            if (factory == null || words == null || words.Count < 16) return factory;
            factory.Register(WordPairs, () => new LinkGame(WordPairs, new WordPairsLinkMaker(words), null));
            return factory;
        }

        /// <summary>The question bank sets played as link games, with the two settings their maker takes.</summary>
        //                                            name,        shown, past-only
        public static readonly (string, bool, bool)[] BankSets =
        {
            ("antonyms",    false, false),
            ("en_opposites",false, false),
            ("en_past",     false, true),
            ("en_time",     true,  false),
        };

        /// <remarks>Each of <see cref="BankSets"/> found in the bank becomes a link game, or a choice game
        /// when it cannot make link rounds.</remarks>
        public static MiniGameFactory RegisterBank(MiniGameFactory factory, QuestionBank bank)
        {
            if (factory == null || bank == null) return factory;
            foreach (var (name, shown, pastOnly) in BankSets)
            {
                BankSet chosen = null;
                foreach (var set in bank.Sets)
                    if (set.Id == name) chosen = set;
                if (chosen == null) continue;

                string kind = "link." + name, ask = kind + ".ask";
                // This maker is built only to test Usable. Each game gets a fresh maker from the
                // factory.
                if (new BankLinkMaker(chosen, ask, shown, pastOnly).Usable)
                    factory.Register(kind, () => new LinkGame(kind,
                        new BankLinkMaker(chosen, ask, shown, pastOnly), null));
                else
                {
                    // Not joinable: asked as a choice game instead, its games sharing one history.
                    var history = new QuestionHistory(400);
                    factory.Register(kind, () => new ChoiceGame(kind, new BankMaker(chosen), history));
                }
            }
            return factory;
        }
    }
}
