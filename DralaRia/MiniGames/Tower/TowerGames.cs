using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Order;

namespace DralaRia.MiniGames.Tower;

/// <summary>Registers Tower games for the order sets they suit, under tower.*.</summary>
public static class TowerGames
{
    /// <summary>The order sets played as Tower.</summary>
    public static readonly string[] Sets = { "planets", "shades" };

    /// <summary>Registers a Tower game for each set that has an order maker.</summary>
    public static MiniGameFactory? Register(MiniGameFactory? factory)
    {
        // With no factory there is nothing to register into.
        if (factory == null) return null;

        // Builds every order maker; a listed set with none is skipped.
        var makers = OrderGames.All(null, null, null);
        foreach (var set in Sets)
        {
            if (!makers.TryGetValue(set, out var make)) continue;

            var kind = TowerGame.Prefix + set;
            // A fresh maker is made for each game.
            factory.Register(kind, () => new TowerGame(kind, make()));
        }

        return factory;
    }
}
