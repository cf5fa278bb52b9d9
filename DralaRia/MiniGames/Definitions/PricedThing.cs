namespace DralaRia.MiniGames.Definitions
{
    /// <summary>
    /// Something to buy: its word for one and for many, whether it is feminine, and the range
    /// its price is picked from.
    /// </summary>
    public sealed class PricedThing
    {
        public string One { get; set; }
        public string Many { get; set; }
        public bool Feminine { get; set; }

        /// <summary>
        /// The range a price is picked from; nothing here checks that Min is at most Max.
        /// </summary>
        public int Min { get; set; }
        public int Max { get; set; }

        /// <summary>What one of it costs, when the list gives a fixed price.</summary>
        public string Each { get; set; }
    }

    /// <summary>One word with its masculine and feminine form.</summary>
    public sealed class Gendered
    {
        public string M { get; set; }
        public string F { get; set; }

        /// <summary>
        /// True gives F and false gives M; either may be null if it was never set.
        /// </summary>
        public string For(bool feminine)
        {
            return feminine ? F : M;
        }
    }

    /// <summary>
    /// A kind of thing in the shop, with its word for one and whether it is feminine.
    /// <see cref="Min"/> and <see cref="Max"/> bound how many of the kind a question may add.
    /// </summary>
    public sealed class ShopKind
    {
        public string Name { get; set; }
        public string One { get; set; }
        public bool Feminine { get; set; }
        /// <summary>
        /// Bounds how many of this kind a question may add; nothing here checks them.
        /// </summary>
        public int Min { get; set; }
        public int Max { get; set; }
    }

    /// <summary>
    /// Something to sort as a need or a want.
    /// </summary>
    public sealed class NeedOrWant
    {
        public string Text { get; set; }
        public bool Need { get; set; }

        /// <summary>The level it belongs to, 1 by default.</summary>
        public int Level { get; set; } = 1;
    }
}
