/*
 * Registers the hunt game under "hunt.tokens". Each factory call builds a new HuntGame with its
 * own HuntMaker, and a null factory returns null without registering.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Hunt
{
    /// <summary>Registration for the Hunting tokens game.</summary>
    public static class HuntGames
    {
        public const string Tokens = "hunt.tokens";

        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory == null) return null;
            factory.Register(Tokens, () => new HuntGame(Tokens, new HuntMaker()));
            return factory;
        }
    }
}
