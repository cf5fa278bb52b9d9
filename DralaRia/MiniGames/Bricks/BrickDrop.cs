namespace DralaRia.MiniGames.Bricks
{
    /// <summary>One falling brick and what wins it.</summary>
    public sealed class BrickDrop
    {
        /// <summary>
        /// Label and Good mirror the catch fish; X and Y are the brick's place.
        /// </summary>
        public string Label { get; set; }
        public bool Good { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
