/*
 * Registers the one merge game under MergeGame.Kind; a null factory comes back as null.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Merge
{
    public static class MergeGames
    {
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            factory?.Register(MergeGame.Kind, () => new MergeGame());
            return factory;
        }
    }
}
