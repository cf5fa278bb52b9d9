/*
 * Holds cosmetic definitions keyed by id under ordinal comparison, and also in the order they were
 * added, which is the order All returns. Add rejects a null cosmetic, a missing id or slot, and a
 * duplicate id; Contains and TryGet treat a null id as absent.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.Progression.Cosmetics
{
    /// <summary>The cosmetics a build of the game knows by name.</summary>
    public sealed class CosmeticCatalog
    {
        readonly Dictionary<string, CosmeticDefinition> _byId = new Dictionary<string, CosmeticDefinition>(StringComparer.Ordinal);
        readonly List<CosmeticDefinition> _ordered = new List<CosmeticDefinition>();

        public IReadOnlyList<CosmeticDefinition> All => _ordered;

        public void Add(CosmeticDefinition cosmetic)
        {
            if (cosmetic == null) throw new ArgumentNullException(nameof(cosmetic));
            if (string.IsNullOrEmpty(cosmetic.Id)) throw new FormatException("A cosmetic has no id.");
            if (string.IsNullOrEmpty(cosmetic.Slot)) throw new FormatException($"Cosmetic '{cosmetic.Id}' has no slot.");
            // The duplicate check comes before either collection is written, so a rejected
            // cosmetic leaves the map and the list in step.
            if (_byId.ContainsKey(cosmetic.Id)) throw new FormatException($"Duplicate cosmetic id '{cosmetic.Id}'.");
            _byId.Add(cosmetic.Id, cosmetic);
            _ordered.Add(cosmetic);
        }

        public bool Contains(string id) => id != null && _byId.ContainsKey(id);

        public bool TryGet(string id, out CosmeticDefinition cosmetic)
        {
            cosmetic = null;
            return id != null && _byId.TryGetValue(id, out cosmetic);
        }
    }
}
