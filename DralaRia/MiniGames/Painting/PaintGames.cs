/*
 * Registers one painting game kind with the factory, whose builder makes a new PaintGame with its
 * own PaintMaker each call.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Painting;

public static class PaintGames
{
    public const string WarmCool = "paint.warm_cool";

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // A null factory is returned as null, not thrown on.
        if (factory == null) return null;

        factory.Register(WarmCool, () =>
            new PaintGame(WarmCool, new PaintMaker()));

        return factory;
    }
}
