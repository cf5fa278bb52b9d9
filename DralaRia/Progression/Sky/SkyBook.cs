using System;
using System.Collections.Generic;

namespace DralaRia.Progression.Sky
{
    /// <summary>
    /// What has been seen in the sky, and how often, so the least seen can be shown next.
    /// </summary>
    public sealed class SkyBook
    {
        private readonly Dictionary<string, int> _seen =
            new Dictionary<string, int>(StringComparer.Ordinal);

        public event Action Changed;

        public bool Has(string id)
        {
            return id != null && _seen.ContainsKey(id);
        }

        public int Count(string id)
        {
            return id != null && _seen.TryGetValue(id, out int times) ? times : 0;
        }

        public int Total => _seen.Count;

        /// <summary>Record a sighting; true when this is the first time it has been seen.</summary>
        public bool See(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;

            // Worked out before the write below, which always creates the entry.
            bool first = !_seen.ContainsKey(id);
            // Count reads 0 for an unseen id, so a first sighting stores 1.
            _seen[id] = Count(id) + 1;
            Changed?.Invoke();
            return first;
        }

        /// <summary>
        /// The next thing to look at out of an ordering: the first not yet seen, otherwise
        /// the one looked at least. Null if there is nothing to choose from.
        /// </summary>
        public string Next(IReadOnlyList<string> order)
        {
            if (order == null || order.Count == 0) return null;

            string least = null;
            int fewest = int.MaxValue;
            foreach (string id in order)
            {
                int times = Count(id);
                // Returns the first unseen id in order. Among seen ids, only a strictly smaller
                // count replaces the current choice, so ties go to the earliest one.
                if (times == 0) return id;
                if (times < fewest)
                {
                    fewest = times;
                    least = id;
                }
            }
            return least;
        }

        /// <summary>
        /// Replaces everything without raising Changed. Entries with an empty key or a count below
        /// 1 are dropped.
        /// </summary>
        public void Load(IDictionary<string, int> seen)
        {
            _seen.Clear();
            if (seen == null) return;
            foreach (KeyValuePair<string, int> entry in seen)
            {
                if (!string.IsNullOrEmpty(entry.Key) && entry.Value > 0)
                    _seen[entry.Key] = entry.Value;
            }
        }

        public Dictionary<string, int> Save()
        {
            // A copy, detached from the book.
            return new Dictionary<string, int>(_seen, StringComparer.Ordinal);
        }
    }
}
