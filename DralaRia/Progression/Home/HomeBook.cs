using System;
using System.Collections.Generic;
using DralaRia.Progression.Work;

namespace DralaRia.Progression.Home
{
    /// <summary>
    /// What furnishings this child owns. There is nothing to equip: owning a piece is the
    /// whole of having it.
    /// </summary>
    public sealed class HomeBook
    {
        public event Action<string> Bought;
        public event Action Changed;

        readonly HashSet<string> _owned = new HashSet<string>(StringComparer.Ordinal);

        public IReadOnlyCollection<string> Owned => _owned;

        public bool Owns(string id) => id != null && _owned.Contains(id);

        /// <summary>
        /// Puts the owned ids back, skipping any that are empty.
        /// </summary>
        public void Load(IEnumerable<string> owned)
        {
            _owned.Clear();
            if (owned == null) return;
            foreach (var id in owned)
                if (!string.IsNullOrEmpty(id)) _owned.Add(id);
        }

        public HashSet<string> Save() => new HashSet<string>(_owned, StringComparer.Ordinal);

        public PurchaseResult Buy(string id, int price, WorkLedger coins)
        {
            // An owned piece gives AlreadyOwned before any coins are touched.
            if (Owns(id)) return PurchaseResult.AlreadyOwned;
            // An empty id, no ledger or too few coins all give NotEnoughCoins, and nothing is
            // added.
            if (string.IsNullOrEmpty(id) || coins == null || !coins.Spend(price)) return PurchaseResult.NotEnoughCoins;

            _owned.Add(id);
            // Bought fires before Changed, so a listener of either sees the piece already owned.
            Bought?.Invoke(id);
            Changed?.Invoke();
            return PurchaseResult.Bought;
        }
    }
}
