using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Drum
{
    /// <summary>The drums mini-game &#8212; hear a tune, play it back.</summary>
    public static class DrumGames
    {
        public const string Count = "drum.count";
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory == null) return null;
            // Each game made gets its own DrumMaker.
            factory.Register(Count, () => new DrumGame(Count, new DrumMaker()));
            return factory;
        }
    }
}
