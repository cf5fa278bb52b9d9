using System;
using System.Collections.Generic;

namespace DralaRia.Content
{
    /// <summary>
    ///     What a minigame's ledger slug names, where that can be said from
    ///     the model's own inputs: a station attachment's place wins, and
    ///     otherwise the activity's own prefix is looked up in the data it
    ///     is an instance of.
    /// </summary>
    public static class MinigamePlaces
    {
        public const string WestPrefix = "activity.west_";
        public const string WestPlace = "place.old_west";

        /// <param name="stationPlace">
        ///     The station a socket took an item into, if that is how the
        ///     activity was opened. Read first, ahead of the prefix.
        /// </param>
        public static string Of(string activityId, string stationPlace, BuildingMissionCatalog missions)
        {
            // A station place always wins, even over a prefix that matches.
            if (!string.IsNullOrEmpty(stationPlace))
            {
                return stationPlace;
            }

            if (string.IsNullOrEmpty(activityId))
            {
                return null;
            }

            if (missions != null)
            {
                // The first mission whose prefix matches wins, so overlapping prefixes depend on
                // the catalogue's order.
                foreach (var building in missions.Buildings)
                {
                    if (!string.IsNullOrEmpty(building.ActivityPrefix)
                        && activityId.StartsWith(building.ActivityPrefix, StringComparison.Ordinal))
                    {
                        return building.Place;
                    }
                }
            }

            // Without a matching mission, the west prefix still maps to its place; any other
            // activity has none.
            return activityId.StartsWith(WestPrefix, StringComparison.Ordinal)
                ? WestPlace
                : null;
        }
    }

    /// <summary>
    /// The nudges worth having, each stated once.
    /// </summary>
    public static class CollectionNudges
    {
        /// <summary>
        /// The smallest shelf that is allowed to nudge at all, below which a child
        /// can already see what is left and there is nothing to discover.
        /// </summary>
        public const int SmallestShelf = 3;

        /// <summary>
        /// A price counts as near only when the coins reach at least this share of it; 80 coins is
        /// near a price of 100 but 79 is not.
        /// </summary>
        public const float NearlyAffordable = 0.8f;

        /// <summary>
        /// Whether a shelf is one slot from finished and big enough to say so.
        /// </summary>
        public static bool OneToGo(CollectionShelf shelf)
        {
            return shelf != null && shelf.Total >= SmallestShelf && shelf.Missing == 1;
        }

        /// <summary>
        /// Whether this particular result is the one worth remarking on: only
        /// the transition, so repeating an action that left the shelf on one
        /// does not congratulate the child again.
        /// </summary>
        public static bool JustReachedOne(int? before, int now)
        {
            // Coming from unknown counts as no transition, so a first reading of one stays quiet.
            return now == 1 && before.HasValue && before.Value > 1;
        }

        /// <summary>
        /// How many coins stand between the child and the nearest thing they
        /// have not got, or zero when there is nothing sensible to be near.
        /// </summary>
        public static int CoinsShort(
            int coins, IEnumerable<(string ItemId, int Price)> notOwned, out string closest)
        {
            closest = null;
            var cheapest = int.MaxValue;
            foreach (var (itemId, price) in notOwned)
            {
                // A price the child can already pay is no near miss, and one that is
                // miles away is a door rather than a near miss.
                if (price <= coins || coins < price * NearlyAffordable)
                {
                    continue;
                }

                if (price < cheapest)
                {
                    cheapest = price;
                    closest = itemId;
                }
            }

            // Among near prices the cheapest wins; ties keep the first item seen.
            return closest == null ? 0 : cheapest - coins;
        }

        public static int Pages(int slots, int perPage)
        {
            // Rounds up and shows at least one page: 10 slots at 4 a page gives 3, 0 slots gives
            // 1, and a page size of zero or less gives 1.
            return perPage > 0 ? Math.Max(1, (slots + perPage - 1) / perPage) : 1;
        }
    }
}
