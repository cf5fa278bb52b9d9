/*
 * Counts photographs per animal id, compared ordinally; an animal with no key has never been
 * photographed. Photograph adds one, raises Changed and reports whether it was the first. Load
 * replaces the counts without raising Changed, and Save returns a copy.
 */
namespace DralaRia.Progression.Animals
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Photographs taken of the animals: by animal, a first time or
    /// not, how many.
    /// </summary>
    public sealed class AnimalBook
    {
        private readonly Dictionary<string, int> _photos = new Dictionary<string, int>(StringComparer.Ordinal);

        public event Action Changed;

        public IReadOnlyDictionary<string, int> Photos => _photos;

        public bool Has(string animal) => animal != null && _photos.ContainsKey(animal);

        public int Count(string animal) =>
            animal != null && _photos.TryGetValue(animal, out int count) ? count : 0;

        public bool Photograph(string animal)
        {
            if (string.IsNullOrEmpty(animal))
            {
                return false;
            }

            // Read before the write, because afterwards the key always exists. Count reads 0 for a
            // new animal, so the first photo stores 1.
            bool first = !_photos.ContainsKey(animal);
            _photos[animal] = Count(animal) + 1;
            Changed?.Invoke();
            return first;
        }

        public void Load(IDictionary<string, int> photos)
        {
            _photos.Clear();
            if (photos == null)
            {
                return;
            }

            foreach (KeyValuePair<string, int> p in photos)
            {
                // Empty keys and counts of zero or less are dropped, so every stored count is at
                // least 1 and Has agrees with Count.
                if (!string.IsNullOrEmpty(p.Key) && p.Value > 0)
                {
                    _photos[p.Key] = p.Value;
                }
            }
        }

        public Dictionary<string, int> Save() =>
            new Dictionary<string, int>(_photos, StringComparer.Ordinal);
    }
}
