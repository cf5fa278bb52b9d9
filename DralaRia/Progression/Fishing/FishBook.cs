using System;
using System.Collections.Generic;

namespace DralaRia.Progression.Fishing
{
    /// <summary>
    /// What a child has caught: how many of each species, and the biggest of each species in
    /// centimetres.
    /// </summary>
    public sealed class FishBook
    {
        readonly Dictionary<string, int> _caught = new Dictionary<string, int>(StringComparer.Ordinal);
        readonly Dictionary<string, int> _biggest = new Dictionary<string, int>(StringComparer.Ordinal);

        public event Action Changed;

        public IReadOnlyDictionary<string, int> Caught => _caught;

        public int Count(string species) => species != null && _caught.TryGetValue(species, out var count) ? count : 0;

        /// <summary>The biggest of the species, in centimetres, or 0 for one never caught.</summary>
        public int Biggest(string species) => species != null && _biggest.TryGetValue(species, out var cm) ? cm : 0;

        public void Load(IDictionary<string, int> caught, IDictionary<string, int> biggest)
        {
            _caught.Clear();
            _biggest.Clear();

            if (caught != null)
                foreach (var entry in caught)
                    if (!string.IsNullOrEmpty(entry.Key) && entry.Value > 0) _caught[entry.Key] = entry.Value;

            if (biggest != null)
                foreach (var entry in biggest)
                    if (_caught.ContainsKey(entry.Key) && entry.Value > 0) _biggest[entry.Key] = entry.Value;
        }

        public Dictionary<string, int> SaveCaught() => new Dictionary<string, int>(_caught, StringComparer.Ordinal);
        public Dictionary<string, int> SaveBiggest() => new Dictionary<string, int>(_biggest, StringComparer.Ordinal);

        /// <summary>
        /// Counts a catch in. It returns true when the catch is a new species for them or beats
        /// their biggest of that species.
        /// </summary>
        public bool Record(string species, int cm)
        {
            if (string.IsNullOrEmpty(species) || cm <= 0) return false;

            var isNew = !_caught.ContainsKey(species);
            // Count is read before the new entry is used, so a first catch gives 1.
            _caught[species] = Count(species) + 1;

            // Biggest is 0 for a new species, so any first catch with a size above 0 is a record.
            var isRecord = cm > Biggest(species);
            if (isRecord) _biggest[species] = cm;

            Changed?.Invoke();
            return isNew || isRecord;
        }
    }
}
