using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.FoodChain;

/// <summary>Registers the food-chain game so the shell can build it by id.</summary>
public static class FoodChainGames
{
    public const string Kind = "foodchain.roam";

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // A null factory is passed back as null without registering.
        factory?.Register(Kind, () => new FoodChainGame(Kind));
        return factory;
    }
}
