using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Games;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>
    /// Factories for the original reading games, backed by the reading
    /// material packs.
    /// </summary>
    public static class ZennebexGames
    {
        /// <summary>
        /// Registers the reading games backed by the reading material
        /// packs.
        /// </summary>
        /// <param name="factory">Factory to complete.</param>
        /// <param name="texts">Reading texts corpus.</param>
        /// <param name="images">Word-image catalog.</param>
        /// <returns>The factory itself.</returns>
        public static MiniGameFactory Register(
            MiniGameFactory factory, ReadingTextBank texts, WordImageBank images)
        {
            if (factory == null) return null;
            // The reading games are only registered when there is text to show; without it those
            // kinds stay absent from the factory.
            if (texts != null && texts.Count > 0)
            {
                var passages = new List<string>();
                foreach (var text in texts.Texts) passages.Add(text.Text);
                factory.Register("word_flash", () => new WordFlashGame(passages));
                factory.Register("speed_reading", () => new SpeedReadGame(texts.Texts));
            }
            // The image game needs at least eight words; with fewer it is not offered at all.
            if (images != null && images.Count >= 8)
                factory.Register("word_images", () => new WordImageGame(images.Words));
            return factory;
        }
    }
}
