/*
 * Pairs each of the three spot makers with a name and registers, for each, a builder that makes a
 * SpotGame under the prefixed name.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Spot;

/// <summary>
/// The spot games: spot.treasure, spot.line and spot.compass, each registered under the
/// prefix and its name.
/// </summary>
public static class SpotGames
{
    public const string Prefix = "spot.";

    public static Dictionary<string, Func<SpotMaker>> All() => new(StringComparer.Ordinal)
    {
        ["treasure"] = () => new TreasureSpotMaker(),
        ["line"] = () => new LineSpotMaker(),
        ["compass"] = () => new CompassSpotMaker(),
    };

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // A null factory registers nothing and returns null rather than throwing.
        if (factory == null)
            return null!;

        foreach (var entry in All())
        {
            var kind = Prefix + entry.Key;
            var make = entry.Value;
            // Each call of this builder runs make(), so games built from it never share a maker or
            // its state.
            factory.Register(kind, () => new SpotGame(kind, make()));
        }

        return factory;
    }
}
