/*
 * Registers each snake game in the kind table with a mini-game factory under "snake." plus its
 * key; the registered builder makes a new game with a new order maker each time it runs.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Snake
{
    public static class SnakeGames
    {
        public const string Prefix = "snake.";

        /// <summary>The snake game per kind name - today just "numbers".</summary>
        public static Dictionary<string, Func<OrderMaker>> All() => new(StringComparer.Ordinal)
        {
            ["numbers"] = () => new NumbersOrderMaker(),
        };

        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory is null) return null!;
            foreach (var pair in All())
            {
                string kind = Prefix + pair.Key;
                // Locals declared inside the loop give each registered lambda its own kind and
                // maker function.
                var make = pair.Value;
                factory.Register(kind, () => new SnakeGame(kind, make()));
            }
            return factory;
        }
    }
}
