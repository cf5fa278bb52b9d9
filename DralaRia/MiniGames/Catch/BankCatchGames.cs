using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Defend;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Whack;

namespace DralaRia.MiniGames.Catch
{
    /// <summary>The word games' places in the factory: one game kind per engine per question set.
    /// A set that can fill its courses becomes one of them — a catch game, a whack game, and a
    /// defend game; a set too small or too low-level to fill whole courses is answered at the boat,
    /// so it is registered only there.</summary>
    public static class BankCatchGames
    {
        /// <summary>The problem makers that become catch games.</summary>
        public static readonly string[] Problems = new[] { "word_problems" };

        /// <summary>The question sets that become catch games — all twelve, so each is played on
        /// the water as well as at the boat.</summary>
        public static readonly string[] Sets =
        {
            "fair_play", "coexistence", "audience", "voice", "hoax", "rights_duties",
            "headlines", "signs", "explain_product", "animal_care", "framing", "en_dialogue"
        };

        /// <summary>The sets that also become whack games.</summary>
        public static readonly string[] WhackSets = { "voice", "coexistence", "animal_care", "framing" };

        /// <summary>The sets that also become defend games.</summary>
        public static readonly string[] DefendSets = { "en_dialogue", "audience", "explain_product", "rights_duties", "hoax", "signs", "fair_play" };

        /// <summary>The problem makers that become defend games.</summary>
        public static readonly string[] DefendProblems = { "continents", "float_sink", "problem_idea" };

        /// <summary>The fact sets that become whack games.</summary>
        public static readonly string[] FactWhackSets = { "rome", "world_animals", "painters", "synonyms", "human_body" };

        /// <summary>The fact sets that become defend games.</summary>
        public static readonly string[] FactDefendSets = { "egypt", "art_history", "word_families", "food_origin", "constellations" };

        /// <summary>The problem makers that become whack games.</summary>
        public static readonly string[] WhackProblems = { "rhymes" };

        /// <summary>Registers problem games: a catch, whack or defend game for every maker named in
        /// the matching list. The game kind is what tells them apart.</summary>
        public static MiniGameFactory RegisterProblems(MiniGameFactory factory, System.Collections.Generic.IDictionary<string, Func<QuestionMaker>> makers)
        {
            if (factory == null || makers == null)
            {
                return factory;
            }
            // A maker missing from the dictionary is skipped, so its game kind is simply never
            // registered.
            foreach (string bank in Problems)
            {
                if (!makers.TryGetValue(bank, out Func<QuestionMaker> make))
                {
                    continue;
                }
                string kind = "catch." + bank;
                // The maker is built inside the lambda, so each game created gets a fresh question
                // maker.
                factory.Register(kind, () => new CatchGame(kind, new QuestionCatchMaker(make())));
            }
            foreach (string bank in WhackProblems)
            {
                if (!makers.TryGetValue(bank, out Func<QuestionMaker> make))
                {
                    continue;
                }
                string kind = "whack." + bank;
                factory.Register(kind, () => new WhackGame(kind, new QuestionCatchMaker(make())));
            }
            foreach (string bank in DefendProblems)
            {
                if (!makers.TryGetValue(bank, out Func<QuestionMaker> make))
                {
                    continue;
                }
                string kind = "defend." + bank;
                factory.Register(kind, () => new DefendGame(kind, new QuestionCatchMaker(make()), true));
            }
            return factory;
        }

        /// <summary>Registers games: a catch game for every bank that can fill one, and a whack
        /// game where the bank is tall enough. The set itself is made when its game is rung up.</summary>
        public static MiniGameFactory Register(MiniGameFactory factory, QuestionBank bank)
        {
            if (factory == null || bank == null)
            {
                return factory;
            }
            foreach (BankSet set in bank.Sets)
            {
                // A fact set in both whack and defend lists becomes a whack game only, since
                // problem wins.
                bool problem = Array.IndexOf(FactWhackSets, set.Id) >= 0;
                if (!problem && Array.IndexOf(FactDefendSets, set.Id) < 0)
                {
                    continue;
                }
                string kind = (problem ? "whack." : "defend.") + set.Id;
                // Copied into a local of its own so each registered lambda keeps its own set.
                BankSet copy = set;
                // This maker is built only to test Usable; the games get new ones when they are
                // rung up.
                if (!new BankCatchMaker(copy, true).Usable)
                {
                    // One history per kind, created at registration and shared by every game of
                    // that kind made later, so repeats are avoided across plays.
                    var tally0 = new QuestionHistory(400);
                    factory.Register(kind, () => new ChoiceGame(kind, new BankMaker(copy), tally0));
                    continue;
                }
                if (problem)
                {
                    factory.Register(kind, () => new WhackGame(kind, new BankCatchMaker(copy, true)));
                }
                else
                {
                    factory.Register(kind, () => new DefendGame(kind, new BankCatchMaker(copy, true), true));
                }
            }
            foreach (string id in Sets)
            {
                BankSet set = null;
                // No break: if two sets share an id, the last one wins.
                foreach (BankSet candidate in bank.Sets)
                {
                    if (candidate.Id == id)
                    {
                        set = candidate;
                    }
                }
                if (set == null)
                {
                    continue;
                }
                string kind = "catch." + id;
                BankSet chosen = set;
                // Whether the set fills a course decides both the catch game and its whack or
                // defend sibling below.
                bool filled = new BankCatchMaker(chosen).Usable;
                if (filled)
                {
                    factory.Register(kind, () => new CatchGame(kind, new BankCatchMaker(chosen)));
                }
                else
                {
                    var tally = new QuestionHistory(400);
                    factory.Register(kind, () => new ChoiceGame(kind, new BankMaker(chosen), tally));
                }
                bool whacked = Array.IndexOf(WhackSets, id) >= 0;
                bool defended = Array.IndexOf(DefendSets, id) >= 0;
                if (whacked || defended)
                {
                    // A set in both WhackSets and DefendSets gets only the whack kind.
                    string other = (whacked ? "whack." : "defend.") + id;
                    if (filled && whacked)
                    {
                        factory.Register(other, () => new WhackGame(other, new BankCatchMaker(chosen)));
                    }
                    else if (filled)
                    {
                        factory.Register(other, () => new DefendGame(other, new BankCatchMaker(chosen), true));
                    }
                    else
                    {
                        // A set too small for a whole course is answered at the boat.
                        var tally = new QuestionHistory(400);
                        factory.Register(other, () => new ChoiceGame(other, new BankMaker(chosen), tally));
                    }
                }
            }
            return factory;
        }
    }
}
