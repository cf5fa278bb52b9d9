namespace DralaRia.MiniGames.Definitions
{
    /// <summary>
    /// A word a child is shown a scene for.
    /// </summary>
    public sealed class WordImage
    {
        public string English { get; set; }
        public string Spanish { get; set; }
        public string Keyword { get; set; }
        /// <summary>
        /// Starts at 1 when not set.
        /// </summary>
        public int Level { get; set; } = 1;
        public string Sound { get; set; }
        public string Scene { get; set; }
    }
}
