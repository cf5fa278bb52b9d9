/*
 * Registers the Water Jugs game under "jug.pour". Each factory call makes a new JugGame, and a
 * null factory returns null without registering.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Jug
{
    /// <summary>Registration for the Water Jugs game.</summary>
    public static class JugGames
    {
        public const string Pour = "jug.pour";

        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory == null) return null;
            factory.Register(Pour, () => new JugGame(Pour));
            return factory;
        }
    }
}
