using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Archery
{
    /// <summary>Registers the archery game kinds.</summary>
    public static class ArcheryGames
    {
        /// <summary>
        /// Prepended to every key and fact set name to form the game kind.
        /// </summary>
        public const string Prefix = "archery.";

        /// <summary>The most letters an answer fits across one target, at a glance.</summary>
        public const int MostLetters = 24;

        /// <summary>Game kind -> maker, for the games that build their own questions.</summary>
        public static IReadOnlyDictionary<string, System.Func<QuestionMaker>> All { get; } =
            new Dictionary<string, System.Func<QuestionMaker>>(System.StringComparer.Ordinal)
            {
                ["centuries"] = () => new CenturiesMaker(),
            };

        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory == null) return null;

            foreach (var entry in All)
            {
                var kind = Prefix + entry.Key;
                var make = entry.Value;
                // Each registered kind builds a fresh maker per game, so no question state is
                // shared.
                factory.Register(kind, () => new ArcheryGame(kind, make()));
            }
            return factory;
        }

        /// <summary>
        /// The items worth aiming at: plain questions with a prompt, a short answer and at least
        /// two short wrong answers; items that show, study or use colours are left out.
        /// </summary>
        public static BankSet Short(BankSet set)
        {
            // The copy keeps only qualifying items; the original set is left unchanged.
            var copy = new BankSet { Id = set.Id, StrictAccents = set.StrictAccents };
            foreach (var item in set.Items)
            {
                if (item == null
                    || (!string.IsNullOrEmpty(item.Show) || !string.IsNullOrEmpty(item.Study) || item.Colors.Count > 0)
                    || string.IsNullOrWhiteSpace(item.Prompt)
                    || string.IsNullOrWhiteSpace(item.Answer) || item.Answer.Length > MostLetters
                    || item.Wrong == null || item.Wrong.Count < 2
                    || item.Wrong.Exists(w => string.IsNullOrWhiteSpace(w) || w.Length > MostLetters)) continue;
                copy.Items.Add(item);
            }
            return copy;
        }

        public static bool Usable(BankSet set)
        {
            var shortened = Short(set);
            // Needs 20 short items, at least 4 at level 1, so the opening levels have enough
            // variety.
            return shortened.Items.Count >= 20
                && shortened.Items.FindAll(i => i.Level == 1).Count >= 4;
        }

        /// <summary>
        /// Registers the built-in kinds and archery of each usable fact set in
        /// <paramref name="bank" />; sets that are missing or unusable are left out.
        /// </summary>
        public static MiniGameFactory Register(MiniGameFactory factory, QuestionBank bank)
        {
            // Built-in kinds are registered before the bank is checked, even when the bank is
            // null.
            Register(factory);
            if (factory == null || bank == null) return factory;

            foreach (var name in FactSets)
            {
                if (!bank.TryGet(name, out var given) || !Usable(given)) continue;
                var kind = Prefix + name;
                // The filtered set is captured once and shared by every game of this kind.
                var kept = Short(given);
                factory.Register(kind, () => new ArcheryGame(kind, new BankMaker(kept)));
            }
            return factory;
        }

        /// <summary>The fact sets tried for archery.</summary>
        public static readonly string[] FactSets = { "capitals", "riddles", "states", "en_sentences" };
    }
}
