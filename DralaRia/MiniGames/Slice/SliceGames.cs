using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Slice
{
    public static class SliceGames
    {
        public const string Prefix = "slice.";

        /// <summary>The slice game per kind name - today just "fractions".</summary>
        public static IReadOnlyDictionary<string, Func<CatchMaker>> All { get; } = new Dictionary<string, Func<CatchMaker>>(StringComparer.Ordinal)
        {
            ["fractions"] = () => new FractionsCatchMaker(),
        };

        /// <summary>Adds every slice game to the factory, one kind per entry.</summary>
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            // When no factory is given, null is returned.
            if (factory is null) return null!;
            foreach (var pair in All)
            {
                string kind = Prefix + pair.Key;
                var make = pair.Value;
                // Each game gets its own maker, because make() runs inside the game's factory.
                factory.Register(kind, () => new SliceGame(kind, make()));
            }
            return factory;
        }
    }
}
