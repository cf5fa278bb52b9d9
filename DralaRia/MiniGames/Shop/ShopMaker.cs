using System;
using System.Linq;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Shop
{
    /// <summary>
    /// Stocks a shelf and picks what the customer wants. The rule the player learns is all
    /// in here — read it once and you know the whole game:
    ///
    ///     a shelf has enough items, but never two of the same colour and size, nor two at the same price.
    ///     one customer is enough, his wishes map to exactly one item.
    /// </summary>
    public static class ShopMaker
    {
        /// <summary>
        /// Level numbers run from 1 to Levels; the two tables below hold one entry per level, so
        /// they must stay exactly this long.
        /// </summary>
        public const int Levels = 10;

        /// <summary>
        /// Items a shelf should hold at each level; level 1 wants 3, level 10 wants 6.
        /// </summary>
        static readonly int[] Shelf = { 3, 4, 4, 5, 5, 6, 6, 6, 6, 6 };
        /// <summary>
        /// Wishes a customer states at each level. From level 9 on there are four, the fourth being
        /// a second "not" for colour.
        /// </summary>
        static readonly int[] Wishes = { 1, 2, 2, 3, 3, 3, 3, 3, 4, 4 };

        public static int ShelfOf(int level)
        {
            // Clamps before indexing, so level 0 reads level 1 and level 12 reads level 10 rather
            // than throwing.
            return Shelf[Math.Max(1, Math.Min(Levels, level)) - 1];
        }

        public static int WishesOf(int level)
        {
            return Wishes[Math.Max(1, Math.Min(Levels, level)) - 1];
        }

        /// <summary>
        /// Adds items to the shelf until it holds as many as this level wants. No two share both
        /// colour and size, and no two share a price — otherwise the wish would not name one item only,
        /// the puzzle would be unsolvable, and the child is not to blame for that.
        /// </summary>
        public static void Stock(
            List<ShopItem> items, ShopKind kind, int level, int colors, int sizes, Random random)
        {
            var wanted = ShelfOf(level);

            // Stops after 2000 draws even if the shelf is short, since few colours, sizes or
            // prices can make the full count impossible; callers must cope with a shorter shelf.
            for (var guard = 0; guard < 2000 && items.Count < wanted; guard++)
            {
                // Levels 1 and 2 draw from at most the first four colours, later levels from at
                // most six, and never beyond what the content offers.
                var item = new ShopItem { Color = random.Next(Math.Min(colors, level <= 2 ? 4 : 6)), Size = random.Next(sizes) };

                // Each size gets its own band of prices, so bigger things cost more.
                var band = (kind.Max - kind.Min + 1) / Math.Max(1, sizes);
                // With a price range of 1 to 9 and three sizes the band is 3, so size 0 costs 1 to
                // 3, size 1 costs 4 to 6 and size 2 costs 7 to 9. Below two prices per size the
                // bands are dropped and any price in the range may come.
                item.Price = band >= 2
                    ? kind.Min + item.Size * band + random.Next(band)
                    : random.Next(kind.Min, kind.Max + 1);

                var taken = false;
                foreach (var other in items)
                {
                    // An item is turned away if it repeats both colour and size of another item,
                    // or if it repeats any other item's price.
                    taken = taken || other.Color == item.Color && other.Size == item.Size || other.Price == item.Price;
                }

                if (!taken)
                {
                    items.Add(item);
                }
            }
        }

        /// <summary>
        /// Finds a customer the child can answer. Picks one item on the shelf and makes wishes
        /// that point at it. Only that item may then qualify; if more would, ask again.
        /// </summary>
        public static bool Customer(
            List<ShopItem> items, int level, Random random,
            out int target, out List<ShopWish> wishes)
        {
            // Gives up after 400 tries and reports false, so the caller can restock the shelf
            // instead of looping forever.
            for (var tries = 0; tries < 400; tries++)
            {
                target = random.Next(items.Count);
                wishes = PickWishes(level, WishesOf(level), items[target], items, random);

                // Also fails when a wish was left empty, since Only then returns -1.
                if (Only(items, wishes) != target)
                {
                    continue;
                }

                // Every wish has to count: without any one of them, the item is no longer the
                // only one that fits.
                if (!EachNeeded(items, wishes))
                {
                    continue;
                }

                return true;
            }

            target = -1;
            wishes = null;
            return false;
        }

        static List<ShopWish> PickWishes(
            int level, int wanted, ShopItem target, List<ShopItem> items, Random random)
        {
            var picked = new List<ShopWish>();

            // Level 9 and up always open with a "not" colour; levels 3 to 8 do so one time in
            // three.
            var first = level >= 9 || level >= 3 && random.Next(3) == 0
                ? new ShopWish { Kind = ShopWishKind.NotColor, Value = Other(target.Color, items, true, random) }
                : new ShopWish { Kind = ShopWishKind.Color, Value = target.Color };
            picked.Add(first);

            var size = level >= 3 && random.Next(3) == 0
                ? new ShopWish { Kind = ShopWishKind.NotSize, Value = Other(target.Size, items, false, random) }
                : new ShopWish { Kind = ShopWishKind.Size, Value = target.Size };

            // The budget is the target price plus 0 to 2, so the target always fits it; cheaper
            // items fit it as well, which is why Only and EachNeeded must check the result.
            var budget = new ShopWish { Kind = ShopWishKind.Budget, Value = target.Price + random.Next(3) };

            // From level 3 on the size comes before the budget; below, the order is a coin toss.
            var inverted = level >= 3 || random.Next(2) == 0;

            if (wanted >= 2)
            {
                picked.Add(inverted ? size : budget);
            }

            if (wanted >= 3)
            {
                picked.Add(inverted ? budget : size);
            }

            if (wanted >= 4)
            {
                // A second "not" for colour; if it only repeats the first one, it is left empty
                // and the customer is drawn again.
                var second = new ShopWish { Kind = ShopWishKind.NotColor, Value = Other(target.Color, items, true, random) };
                // Two equal "not" wishes would make one of them removable, so the pair is marked
                // empty (-1) and Only rejects the whole customer.
                if (picked[0].Kind == ShopWishKind.NotColor && picked[0].Value == second.Value)
                {
                    second.Value = -1;
                }

                picked.Add(second);
            }

            return picked;
        }

        /// <summary>
        /// Another value the shelf has on offer, different from _not_; the next of three when
        /// the shelf has none.
        /// </summary>
        static int Other(int not, List<ShopItem> items, bool color, Random random)
        {
            var available = new List<int>();
            foreach (var item in items)
            {
                var value = color ? item.Color : item.Size;
                if (value != not)
                {
                    available.Add(value);
                }
            }

            // With an empty shelf, or one holding only the excluded value, this falls back to the
            // next value modulo 3, which may match nothing at all on the shelf.
            return available.Count > 0 ? available[random.Next(available.Count)] : (not + 1) % 3;
        }

        /// <summary>
        /// The single item that meets every wish, or -1 if there is not exactly one.
        /// </summary>
        public static int Only(List<ShopItem> items, List<ShopWish> wishes)
        {
            var found = -1;

            foreach (var wish in wishes)
            {
                // A single empty wish voids the whole customer, whichever items would otherwise
                // fit.
                if (wish.Value < 0) return -1; // a wish left empty
            }

            for (var i = 0; i < items.Count; i++)
            {
                var fits = true;
                foreach (var wish in wishes)
                {
                    fits = fits && wish.Matches(items[i]);
                    if (!fits) break;
                }

                if (fits)
                {
                    // A second matching item means the wishes are ambiguous, so the answer is -1
                    // rather than the first match.
                    if (found >= 0) return -1;
                    found = i;
                }
            }

            return found;
        }

        /// <summary>
        /// True if every wish is needed — taking any of them away leaves no single item it
        /// would name.
        /// </summary>
        public static bool EachNeeded(List<ShopItem> items, List<ShopWish> wishes)
        {
            for (var i = 0; i < wishes.Count; i++)
            {
                var fewer = new List<ShopWish>(wishes);
                fewer.RemoveAt(i);

                // With one wish removed there must be no unique match left; if one remains, the
                // removed wish was not needed.
                if (Only(items, fewer) >= 0) return false;
            }

            return true;
        }
    }
}
