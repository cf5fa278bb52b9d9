namespace DralaRia.MiniGames.Pieces {

    using DralaRia.MiniGames.Runtime;

    /// <summary>The pieces sorter &#8212; turn the piece and drop it into its hole.</summary>
    public static class PiecesGames {
        public const string Kind = "pieces.fit";

        public static MiniGameFactory Register(MiniGameFactory factory) {
            if (factory == null) return null;
            factory.Register(Kind, () => new PiecesGame());
            return factory;
        }
    }
}
