/*
 * Registers FlowGame under its Kind when a factory is given, and returns the factory.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Flow;

/// <summary>Registers the flow game.</summary>
public static class FlowGames
{
    public static MiniGameFactory? Register(MiniGameFactory? factory)
    {
        factory?.Register(FlowGame.Kind, () => new FlowGame());
        return factory;
    }
}
