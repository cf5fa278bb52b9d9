using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Games;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>Registers the reflection sets, one activity each.</summary>
    public static class HawkinsGames
    {
        /// <summary>Adds the reflection activities to the factory; absent without the writings.</summary>
        /// <param name="firstRound">
        /// Round the first game of each set starts at; random when not given. Each new game of a
        /// set takes the next round.
        /// </param>
        public static MiniGameFactory Register(
            MiniGameFactory factory, ReflectionBank reflections, int? firstRound = null)
        {
            if (factory == null || reflections == null) return factory;
            // Without a given round, sets start at a random round below 1000 each time this is
            // registered.
            int first = firstRound ?? new Random().Next(1000);
            var rounds = new Dictionary<string, int>(StringComparer.Ordinal);
            // Each set gets its own counter, and every new game of it takes the next round.
            foreach (var set in reflections.Sets)
            {
                // Each lambda captures its own copy of the set.
                var chosen = set;
                rounds[chosen.Id] = first;
                factory.Register(ReflectionGame.KindFor(chosen.Id), () => new ReflectionGame(chosen, rounds[chosen.Id]++));
            }
            return factory;
        }
    }
}
