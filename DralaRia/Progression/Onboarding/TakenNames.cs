/*
 * Holds the character names already in use, stored as NameRules.Key results and filled by the
 * constructor or Add, so that IsTaken can answer whether a key is in use.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.Progression.Onboarding
{
    /// <summary>
    /// Names already answered to, in any letters.
    /// </summary>
    public sealed class TakenNames : ICharacterNames
    {
        private readonly HashSet<string> _keys = new HashSet<string>(StringComparer.Ordinal);

        public TakenNames(IEnumerable<string> names = null)
        {
            if (names == null) return;
            foreach (string name in names) Add(name);
        }

        public void Add(string name)
        {
            string key = NameRules.Key(name);
            // A name whose key comes out empty is not stored.
            if (key.Length > 0) _keys.Add(key);
        }

        public bool IsTaken(string key)
        {
            // This expects a key, not a raw name. The key is matched exactly as given, with
            // ordinal comparison, and null is never taken.
            return key != null && _keys.Contains(key);
        }
    }
}
