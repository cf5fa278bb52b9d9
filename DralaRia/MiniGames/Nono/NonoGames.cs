/*
 * Adds the picture puzzle to a factory under NonoGame.Kind; a null factory is returned unchanged.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Nono
{
    public static class NonoGames
    {
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            factory?.Register(NonoGame.Kind, () => new NonoGame());
            return factory;
        }
    }
}
