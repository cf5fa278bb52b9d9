using System;
using System.Collections.Generic;

namespace DralaRia.Dialogue.Runtime
{
    /// <summary>
    /// The world's flags: what has been seen, read and done, kept in one place.
    /// </summary>
    public sealed class FlagSet
    {
        private readonly HashSet<string> _flags = new HashSet<string>(StringComparer.Ordinal);

        public event Action Changed;

        public IEnumerable<string> All => _flags;

        public bool Has(string flag) => flag != null && _flags.Contains(flag);

        /// <summary>True when this made it set; false when it was already set.</summary>
        public bool Set(string flag)
        {
            // Null and empty flags are refused; Changed fires only when the set really changes.
            if (string.IsNullOrEmpty(flag) || !_flags.Add(flag)) return false;
            Changed?.Invoke();
            return true;
        }

        public bool Clear(string flag)
        {
            // An empty flag is looked up like any other, but Set never stored one, so it returns
            // false.
            if (flag == null || !_flags.Remove(flag)) return false;
            Changed?.Invoke();
            return true;
        }

        public void Load(IEnumerable<string> flags)
        {
            // Load replaces the whole set and does not raise Changed; listeners must refresh
            // themselves after it.
            _flags.Clear();
            if (flags == null) return;
            // Empty flags are dropped and duplicates collapse.
            foreach (var flag in flags) if (!string.IsNullOrEmpty(flag)) _flags.Add(flag);
        }
    }
}
