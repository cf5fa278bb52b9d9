/*
 * Registers one orbit game per set name in Sets under "orbit." plus the name, using questions from
 * the bank. A set is registered only if the bank holds it and a BankCatchMaker built from it
 * reports Usable; a null factory or bank registers nothing.
 */
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Orbit
{
    public static class OrbitGames
    {
        public static readonly string[] Sets = { "planets" };

        public static MiniGameFactory Register(MiniGameFactory factory, QuestionBank bank)
        {
            if (factory is not null && bank is not null)
                foreach (var which in Sets)
                    if (bank.TryGet(which, out var set))
                    {
                        var chosen = set;
                        var kind = "orbit." + which;
                        // This maker is only checked for Usable; the registered lambda builds a
                        // fresh maker for each new game.
                        if (new BankCatchMaker(chosen, true).Usable)
                            factory.Register(kind, () => new OrbitGame(kind, new BankCatchMaker(chosen, true)));
                    }

            return factory;
        }
    }
}
