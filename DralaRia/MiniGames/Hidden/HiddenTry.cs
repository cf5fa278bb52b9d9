namespace DralaRia.MiniGames.Hidden
{
    /// <summary>The game's memory for the current puzzle: the hidden letters and the kid's marks.</summary>
    public sealed class HiddenTry
    {
        /// <summary>The hidden word; the kid sees underscores, never this.</summary>
        public string Letters { get; set; }

        /// <summary>The kid's marks per letter.</summary>
        public int[] Marks { get; set; }
    }
}
