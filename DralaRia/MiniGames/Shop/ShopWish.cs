namespace DralaRia.MiniGames.Shop
{
    /// <summary>What a wish asks about an item.</summary>
    public enum ShopWishKind
    {
        Color,       // that colour
        NotColor,    // any other colour
        Size,        // that size
        NotSize,     // any other size
        Budget,      // the price is at most this
    }

    /// <summary>A wish the item being slid must satisfy.</summary>
    public struct ShopWish
    {
        public ShopWishKind Kind;
        /// <summary>
        /// The meaning of Value depends on Kind.
        /// </summary>
        public int Value;   // a colour or size index, or a price

        public bool Matches(ShopItem item) => Kind switch
        {
            ShopWishKind.Color => item.Color == Value,
            ShopWishKind.NotColor => item.Color != Value,
            ShopWishKind.Size => item.Size == Value,
            ShopWishKind.NotSize => item.Size != Value,
            _ => item.Price <= Value,
        };
    }
}
