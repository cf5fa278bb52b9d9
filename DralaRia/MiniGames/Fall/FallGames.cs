/*
 * Registers FallGame with the factory under fall.total; a null factory is skipped and returned as
 * null.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Fall
{
    /// <summary>The drop-the-blocks mini-game.</summary>
    public static class FallGames
    {
        public const string Kind = "fall.total";
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            factory?.Register(Kind, () => new FallGame(Kind));
            return factory;
        }
    }
}
