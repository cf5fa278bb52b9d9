using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Bells;

/// <summary>Registry entries for the bells game - the id the catalogue uses.</summary>
public static class BellsGames
{
    /// <summary>Put rungs in order, from the smallest to the largest sound.</summary>
    public const string Sort = "bells.sort";

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // A null factory is handed straight back rather than registering anything.
        if (factory == null) return factory!;
        // Each game made gets its own maker.
        factory.Register(Sort, () => new BellsGame(Sort, new BellsMaker()));
        return factory;
    }
}
