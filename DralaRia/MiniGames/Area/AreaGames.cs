using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Area;

/// <summary>Registry entries for the area game - the id the catalogue uses.</summary>
public static class AreaGames
{
    /// <summary>Paint the shape and say how many squares it took.</summary>
    public const string Paint = "area.paint";

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // A null factory is handed back unchanged.
        if (factory == null) return factory!;
        factory.Register(Paint, () => new AreaGame(Paint));
        return factory;
    }
}
