/*
 * Registers one FlapGame kind for each entry of All under the "flap." prefix, so "kinds" becomes
 * "flap.kinds". A null factory returns null and registers nothing.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Flap;

/// <summary>Registers the flap games: catch's answer makers, played through walls.</summary>
public static class FlapGames
{
    public const string Prefix = "flap.";

    public static MiniGameFactory? Register(MiniGameFactory? factory)
    {
        if (factory is null)
            return null;

        foreach (var pair in All)
        {
            var kind = Prefix + pair.Key;
            var maker = pair.Value;
            // The maker function is called on each creation, so every game gets its own
            // CatchMaker.
            factory.Register(kind, () => new FlapGame(kind, maker()));
        }

        return factory;
    }

    public static IReadOnlyDictionary<string, Func<CatchMaker>> All { get; } = new Dictionary<string, Func<CatchMaker>>(StringComparer.Ordinal)
    {
        ["kinds"] = () => new KindsCatchMaker(),
    };
}
