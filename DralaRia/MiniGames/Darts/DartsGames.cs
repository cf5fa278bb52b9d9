using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Darts
{
    /// <summary>
    /// Where the darts game is registered.
    /// </summary>
    public static class DartsGames
    {
        public const string Kind = "darts.zero";

        /// <summary>Register the darts game.</summary>
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            // A null factory is passed back as null without registering.
            factory?.Register(Kind, () => new DartsGame(Kind));
            return factory;
        }
    }
}
