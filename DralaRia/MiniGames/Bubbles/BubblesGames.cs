using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Bubbles
{
    /// <summary>The bubbles game's place in the factory.</summary>
    public static class BubblesGames
    {
        /// <summary>Registers the fillers game for a factory; a community with too few talks has no
        /// game to offer and the button simply never appears.</summary>
        public static MiniGameFactory Register(MiniGameFactory factory, SkillGameContent content)
        {
            // Without talks or fillers NewRound could not draw one, so the game is never
            // registered.
            if (factory == null || content == null || content.Talks.Count == 0 || content.Fillers.Count == 0)
            {
                return factory;
            }
            factory.Register(BubblesGame.GameKind, () => new BubblesGame(content));
            return factory;
        }
    }
}
