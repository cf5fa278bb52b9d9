using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Safe
{
    /// <summary>Registers the code memory game.</summary>
    public static class SafeGames
    {
        /// <summary>Identifier of the game.</summary>
        public const string Code = "safe.code";

        /// <summary>Adds the code game to the factory.</summary>
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory == null) return null;
            // Each created game gets its own maker, so games made by the factory share no state.
            factory.Register(Code, () => new SafeGame(Code, new SafeMaker()));
            return factory;
        }
    }
}
