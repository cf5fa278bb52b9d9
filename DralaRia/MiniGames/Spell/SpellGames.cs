using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Spell
{
    /// <summary>Turns the sets of a question bank into spelling games, "spell.&lt;set&gt;", and the ordered
    /// sets into "mix.&lt;set&gt;" games. A set the spelling can't use runs as a choice game instead;
    /// Spanish-only sets are skipped for every other language.</summary>
    public static class SpellGames
    {
        public const string Prefix = "spell.";
        /// <summary>The prefix of the games made from the ordered sets.</summary>
        public const string MixedPrefix = "mix.";

        public static readonly string[] Sets = new string[0];

        /// <summary>The sets asked in order.</summary>
        public static readonly string[] MixedSets = new string[0];

        public static MiniGameFactory Register(MiniGameFactory factory, QuestionBank bank, string language)
        {
            // With no factory or no bank nothing is registered, and the given factory (possibly
            // null) is handed back.
            if (factory is null || bank is null) return factory;
            // the ordered sets follow the plain ones
            foreach (string id in System.Linq.Enumerable.Concat(Sets, MixedSets))
            {
                // A set listed in both arrays is registered twice, and the second, ordered
                // registration comes last.
                bool ordered = Array.IndexOf(MixedSets, id) >= 0;
                // When two sets share an id, the last one in the bank is the one used.
                var set = new List<BankSet>(bank.Sets).FindLast(candidate => candidate.Id == id);
                if (set is null || (!QuestionGames.IsSpanish(language) && QuestionGames.SpanishOnlySets.Contains(id))) continue;
                string kind = (ordered ? MixedPrefix : Prefix) + id;
                if (new SpellMaker(set, language, ordered).Usable)
                {
                    // A fresh maker is built for each game; the one above only tests whether the
                    // set is usable.
                    factory.Register(kind, () => new SpellGame(kind, new SpellMaker(set, language, ordered)));
                    continue;
                }
                // A set the spelling can't use runs as a choice game instead.
                var history = new QuestionHistory(400);
                factory.Register(kind, () => new ChoiceGame(kind, new BankMaker(set), history));
            }
            return factory;
        }
    }
}
