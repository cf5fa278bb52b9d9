namespace DralaRia.MiniGames.Whack
{
    /// <summary>
    /// One mole in a hole: which prompt it is holding and how long it has been up.
    /// </summary>
    public sealed class Mole
    {
        public int Item { get; set; }
        /// <summary>
        /// Age counts up from zero each tick; the mole goes down once Age reaches Up.
        /// </summary>
        public double Age { get; set; }
        public double Up { get; set; }
    }
}
