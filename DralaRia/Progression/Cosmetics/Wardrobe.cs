/*
 * Tracks which cosmetics each numbered seat owns and wears, checked against the catalogue given at
 * construction. A seat owns an id if it is in the shared set, which always holds the starters, or
 * in that seat's own set. Wearing is a per-seat map from slot to id, so one item per slot. The
 * mutators raise Changed only when they alter something. Load and the Save methods use maps keyed
 * by seat number as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DralaRia.Progression.Cosmetics
{
    /// <summary>
    /// What each seat owns and wears. Some things are owned by everyone: the starters and
    /// whatever was loaded as shared. Other things are owned by one seat only. Each seat
    /// wears at most one thing per slot.
    /// </summary>
    public sealed class Wardrobe
    {
        readonly CosmeticCatalog _catalog;
        readonly HashSet<string> _owned = new HashSet<string>(StringComparer.Ordinal);
        readonly Dictionary<int, HashSet<string>> _ownedBySeat = new Dictionary<int, HashSet<string>>();
        /// <summary>
        /// Seat adds an empty map for any seat it is asked about, so even reads such as WornIn add
        /// an entry here.
        /// </summary>
        readonly Dictionary<int, Dictionary<string, string>> _worn = new Dictionary<int, Dictionary<string, string>>();

        public Wardrobe(CosmeticCatalog catalog)
        {
            _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
            GrantStarters();
        }

        public event Action Changed;

        public CosmeticCatalog Catalog => _catalog;

        public IEnumerable<CosmeticDefinition> Owned(int seat)
        {
            foreach (var cosmetic in _catalog.All)
                if (Owns(seat, cosmetic.Id)) yield return cosmetic;
        }

        public bool Owns(int seat, string id) =>
            id != null && (_owned.Contains(id) || _ownedBySeat.TryGetValue(seat, out var mine) && mine.Contains(id));

        public bool Grant(int seat, string id)
        {
            // Unknown ids and ids already owned, shared or not, return false without raising
            // Changed, so granting a starter always fails.
            if (!_catalog.Contains(id) || Owns(seat, id)) return false;

            if (!_ownedBySeat.TryGetValue(seat, out var mine))
                _ownedBySeat[seat] = mine = new HashSet<string>(StringComparer.Ordinal);
            mine.Add(id);
            Changed?.Invoke();
            return true;
        }

        public string WornIn(int seat, string slot) => slot != null && Seat(seat).TryGetValue(slot, out var id) ? id : null;

        public bool IsWorn(int seat, string id) => _catalog.TryGet(id, out var cosmetic) && WornIn(seat, cosmetic.Slot) == id;

        public IEnumerable<CosmeticDefinition> WornBy(int seat)
        {
            foreach (var id in Seat(seat).Values)
                if (_catalog.TryGet(id, out var cosmetic)) yield return cosmetic;
        }

        public bool PutOn(int seat, string id)
        {
            if (!Owns(seat, id) || !_catalog.TryGet(id, out var cosmetic)) return false;

            var slots = Seat(seat);
            // Putting on the id already in its slot does nothing; anything else there is replaced,
            // e.g. with A worn, putting on B from the same slot leaves only B.
            if (slots.TryGetValue(cosmetic.Slot, out var current) && current == id) return false;

            slots[cosmetic.Slot] = id;
            Changed?.Invoke();
            return true;
        }

        public bool TakeOff(int seat, string slot)
        {
            if (slot == null || !Seat(seat).Remove(slot)) return false;
            Changed?.Invoke();
            return true;
        }

        public bool Toggle(int seat, string id)
        {
            if (!_catalog.TryGet(id, out var cosmetic)) return false;
            // Takes off only when this id is the one worn in its slot; otherwise it tries PutOn,
            // which fails if the seat does not own it.
            return IsWorn(seat, id) ? TakeOff(seat, cosmetic.Slot) : PutOn(seat, id);
        }

        /// <summary>
        /// Puts the wardrobe back. Ids the catalogue does not know are dropped. A worn item is
        /// kept only if the seat owns it and it is in its own slot.
        /// </summary>
        public void Load(IEnumerable<string> owned, IDictionary<string, Dictionary<string, string>> worn, IDictionary<string, HashSet<string>> ownedBySeat = null)
        {
            _owned.Clear();
            _ownedBySeat.Clear();
            _worn.Clear();
            // Starters are granted again after clearing, so they stay owned even if the saved
            // shared set leaves them out.
            GrantStarters();

            if (owned != null)
                foreach (var id in owned)
                    if (_catalog.Contains(id)) _owned.Add(id);

            if (ownedBySeat != null)
                foreach (var entry in ownedBySeat)
                {
                    if (!int.TryParse(entry.Key, out var seat) || entry.Value == null) continue;

                    var mine = new HashSet<string>(StringComparer.Ordinal);
                    foreach (var id in entry.Value)
                        if (_catalog.Contains(id)) mine.Add(id);
                    _ownedBySeat[seat] = mine;
                }

            // Worn items are read last because the ownership check below relies on the owned sets
            // just rebuilt.
            if (worn == null) return;

            foreach (var entry in worn)
            {
                if (!int.TryParse(entry.Key, out var seat) || entry.Value == null) continue;

                var slots = new Dictionary<string, string>(StringComparer.Ordinal);
                // An entry is kept only if the seat owns it and the catalogue puts it in the slot
                // it was saved under; an id saved in another slot is dropped, not moved.
                foreach (var slot in entry.Value)
                    if (Owns(seat, slot.Value) && _catalog.TryGet(slot.Value, out var cosmetic) && cosmetic.Slot == slot.Key)
                        slots[slot.Key] = slot.Value;
                _worn[seat] = slots;
            }
        }

        public HashSet<string> SaveOwned() => new HashSet<string>(_owned);

        public Dictionary<string, HashSet<string>> SaveOwnedBySeat()
        {
            var data = new Dictionary<string, HashSet<string>>();
            // Seat numbers become invariant-culture text for Load to parse back, and each set is
            // copied.
            foreach (var seat in _ownedBySeat)
                data[seat.Key.ToString(CultureInfo.InvariantCulture)] = new HashSet<string>(seat.Value);
            return data;
        }

        public Dictionary<string, Dictionary<string, string>> SaveWorn()
        {
            var data = new Dictionary<string, Dictionary<string, string>>();
            foreach (var seat in _worn)
                data[seat.Key.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, string>(seat.Value);
            return data;
        }

        void GrantStarters()
        {
            foreach (var cosmetic in _catalog.All)
                if (cosmetic.Starter) _owned.Add(cosmetic.Id);
        }

        /// <summary>
        /// Returns the live slot map, so callers write into it directly.
        /// </summary>
        Dictionary<string, string> Seat(int seat)
        {
            if (_worn.TryGetValue(seat, out var slots)) return slots;

            slots = new Dictionary<string, string>(StringComparer.Ordinal);
            _worn[seat] = slots;
            return slots;
        }
    }
}
