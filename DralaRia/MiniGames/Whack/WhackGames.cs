/*
 * Pairs each catch round maker with a kind such as "whack.fractions" and registers, on the given
 * factory, a way to build a fresh WhackGame of that kind.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Whack
{
    /// <summary>Registers <see cref="WhackGame"/> for every catch round maker.</summary>
    public static class WhackGames
    {
        public const string Prefix = "whack.";

        /// <summary>
        /// A new dictionary on each call, with ordinal keys, so key case matters.
        /// </summary>
        public static Dictionary<string, Func<CatchMaker>> All() => new Dictionary<string, Func<CatchMaker>>(StringComparer.Ordinal)
        {
            ["fractions"] = () => new FractionsCatchMaker(),
            ["english"] = () => new EnglishCatchMaker(),
        };

        /// <returns>The factory, for chaining.</returns>
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            // A null factory is passed back as null, with nothing registered.
            if (factory == null) return null;
            foreach (var entry in All())
            {
                var kind = Prefix + entry.Key;
                var make = entry.Value;
                // Each game built calls the maker factory again, so no two games share a maker.
                factory.Register(kind, () => new WhackGame(kind, make()));
            }
            return factory;
        }
    }
}
