/*
 * Registers one cave game kind per listed bank set that the bank holds and whose maker is usable;
 * each registration builds a new CaveGame and maker every time it is created.
 */
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Cave
{
    public static class CaveGames
    {
        /// <summary>
        /// The question bank sets registered as cave games, each under its own
        /// cave.* kind.
        /// </summary>
        public static readonly string[] Sets =
        {
            "rivers_mountains", "who_was", "living_things", "en_categories",
        };

        public static MiniGameFactory Register(MiniGameFactory factory, QuestionBank bank)
        {
            if (factory == null || bank == null) return factory;
            foreach (string name in Sets)
            {
                BankSet chosen;
                if (!bank.TryGet(name, out chosen)) continue;
                string kind = CaveGame.Prefix + name;
                // A throwaway maker only tests usability; missing or unusable sets are skipped
                // without error.
                if (!new BankCatchMaker(chosen, true).Usable) continue;
                // kind and chosen are declared inside the loop, so each lambda keeps its own set.
                factory.Register(kind, () => new CaveGame(kind, new BankCatchMaker(chosen, true)));
            }
            return factory;
        }
    }
}
