using System;
using System.Collections.Generic;

namespace DralaRia.Game.Story
{
    /// <summary>Drops an item by its id: each item registers the drop that removes it, so callers
    /// need not know who holds it.</summary>
    public sealed class ItemDrops
    {
        public void Register(string itemId, Func<bool> drop)
        {
            if (string.IsNullOrEmpty(itemId)) throw new ArgumentException("An item drop needs an item id.", nameof(itemId));
            // Registering the same id again replaces the earlier drop. Ids are matched exactly and
            // are case sensitive.
            _drops[itemId] = drop ?? throw new ArgumentNullException(nameof(drop));
        }

        public bool Has(string itemId) => itemId != null && _drops.ContainsKey(itemId);

        /// <summary>
        /// False for a null or unknown id; otherwise the result is whatever the registered drop
        /// returns.
        /// </summary>
        public bool Drop(string itemId) => itemId != null && _drops.TryGetValue(itemId, out var drop) && drop();

        private readonly Dictionary<string, Func<bool>> _drops = new Dictionary<string, Func<bool>>(StringComparer.Ordinal);
    }
}
