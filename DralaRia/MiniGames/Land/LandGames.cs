using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Land;

public static class LandGames
{
    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        if (factory is null)
        {
            // A null factory is passed back as null instead of throwing.
            return null!;
        }

        // Interest on sweets: one whole sum fences off its share of the park.
        factory.Register(LandGame.Kind_, () => new LandGame(LandGame.Kind_));
        return factory;
    }
}
