/*
 * Registers a factory entry that builds a fresh clock game for the kind below.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.ClockStop;

public static class ClockStopGames
{
    public const string Kind = "clockstop.time";

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // A null factory registers nothing and comes back as null.
        factory?.Register(Kind, () => new ClockStopGame(Kind));
        return factory!;
    }
}
