using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Frog;

/// <summary>Registers the frog game so the shell can build it by id.</summary>
public static class FrogGames
{
    /// <summary>The one frog game there is.</summary>
    public const string Hop = "frog.hop";

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // A missing factory is passed straight back as null; nothing is registered.
        if (factory == null) return null;

        // Each build gets its own maker, so games never share one.
        factory.Register(Hop, () => new FrogGame(Hop, new FrogMaker()));
        return factory;
    }
}
