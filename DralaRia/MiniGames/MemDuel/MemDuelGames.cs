/*
 * Registers one Memory Duel game with the factory for each maker in All, under "memduel." plus the
 * maker's key, such as "memduel.times".
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Link;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.MemDuel
{
    public static class MemDuelGames
    {
        public const string Prefix = "memduel.";

        public static Dictionary<string, Func<LinkMaker>> All() => new Dictionary<string, Func<LinkMaker>>(StringComparer.Ordinal)
        {
            ["times"] = () => new TimesLinkMaker(),
            ["division"] = () => new DivisionLinkMaker(),
        };

        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory == null) return null;
            foreach (var entry in All())
            {
                var kind = Prefix + entry.Key;
                var make = entry.Value;
                // make() runs inside the lambda, so each created game gets its own new maker, and
                // kind is captured per loop pass.
                factory.Register(kind, () => new MemDuelGame(kind, make()));
            }
            return factory;
        }
    }
}
