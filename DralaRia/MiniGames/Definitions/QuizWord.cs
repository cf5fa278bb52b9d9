namespace DralaRia.MiniGames.Definitions
{
    /// <summary>
    /// A word the quiz asks: what it means in English, how to say it in Spanish, and at which level
    /// a child meets it.
    /// </summary>
    public sealed class QuizWord
    {
        public string English { get; set; }
        public string Spanish { get; set; }
        /// <summary>
        /// Starts at 1; WordBank rejects values below 1.
        /// </summary>
        public int Level { get; set; } = 1;
    }
}
