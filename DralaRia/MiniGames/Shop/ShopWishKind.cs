/*
 * Wishes a shopper can state: colour, size, either negated, or budget.
 */
namespace DralaRia.MiniGames.Shop
{
    public enum ShopWishKind { Color, NotColor, Size, NotSize, Budget }
}
