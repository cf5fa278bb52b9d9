/*
 * Adds the Mines game to a factory under MinesGame.Kind; a null factory is returned unchanged.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Mines
{
    public static class MinesGames
    {
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            factory?.Register(MinesGame.Kind, () => new MinesGame());
            return factory;
        }
    }
}
