namespace DralaRia.MiniGames.Hop
{
    /// <summary>A counting series with its steps left vacant.</summary>
    public sealed class HopSeries
    {
        public long[] Terms { get; set; }
        /// <summary>
        /// How many of the terms are shown to the child.
        /// </summary>
        public int Shown { get; set; }

        /// <summary>Why each step mistake happened, null where there is none.</summary>
        public string[] WhyKeys { get; set; }
        /// <summary>
        /// Matches WhyKeys place for place; the arguments for each key.
        /// </summary>
        public string[][] WhyArgs { get; set; }
    }
}
