using System;
using System.Collections.Generic;

namespace DralaRia.Progression.Onboarding
{
    /// <summary>
    /// The first names the prologue recognises, and the hints the player is offered.
    /// </summary>
    public sealed class FirstNameList
    {
        private readonly HashSet<string> _names = new HashSet<string>(StringComparer.Ordinal);
        private readonly List<string> _suggestions = new List<string>();

        public int Count => _names.Count;

        public IReadOnlyList<string> Suggestions => _suggestions;

        public void Add(string name)
        {
            // Stored by NameRules.Key so Contains matches the same way whatever letters are typed.
            string key = NameRules.Key(name);
            if (key.Length > 0) _names.Add(key);
        }

        public void AddSuggestion(string word)
        {
            if (string.IsNullOrWhiteSpace(word)) return;
            // Hints keep their order and any duplicates, trimmed.
            _suggestions.Add(word.Trim());
        }

        /// <summary>
        /// Fold in what the chosen language adds: its names join the pool and, where it has
        /// its own hints, those replace the common ones.
        /// </summary>
        public void Merge(FirstNameList language)
        {
            if (language == null) return;

            _names.UnionWith(language._names);
            // Names always add to the pool. Hints are replaced only when the language has some of
            // its own.
            if (language._suggestions.Count > 0)
            {
                _suggestions.Clear();
                _suggestions.AddRange(language._suggestions);
            }
        }

        public bool Contains(string name)
        {
            return _names.Contains(NameRules.Key(name));
        }
    }
}
