using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Piano
{
    /// <summary>The piano mini-game &#8212; hear a tune, play it back on the keys.</summary>
    public static class PianoGames
    {
        public const string Tune = "piano.tune";
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory == null) return null;
            // Each game made gets its own PianoMaker.
            factory.Register(Tune, () => new PianoGame(Tune, new PianoMaker()));
            return factory;
        }
    }
}
