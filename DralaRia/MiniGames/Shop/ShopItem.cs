namespace DralaRia.MiniGames.Shop
{
    /// <summary>One item in the shop: a colour, a size and a price.</summary>
    public sealed class ShopItem
    {
        public int Color { get; set; }
        public int Size { get; set; }
        public int Price { get; set; }
    }
}
