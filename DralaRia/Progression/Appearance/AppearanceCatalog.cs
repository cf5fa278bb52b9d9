namespace DralaRia.Progression.Appearance
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// What can be put on each seat's models.
    ///
    /// A category carries its menu of options and the option each seat tends
    /// to wear. That last word is ADVISORY: every seat's options stay on the
    /// menu, the default only decides what a seat wears until it chooses.
    /// </summary>
    public sealed class AppearanceCategory
    {
        public string Id { get; set; }

        public string NameKey { get; set; }

        public List<AppearanceOption> Options { get; set; } = new List<AppearanceOption>();

        /// <summary>The option ids the family tends to wear, by seat.</summary>
        public List<string> SeatDefaults { get; set; } = new List<string>();

        /// <summary>The seat's own default where the menu carries it, else the first option.</summary>
        public AppearanceOption Default(int seat)
        {
            // A seat outside the list, or a listed id missing from the menu, falls back to the
            // first option; null only where the menu is empty.
            if (seat >= 0 && seat < SeatDefaults.Count)
            {
                AppearanceOption option = Find(SeatDefaults[seat]);
                if (option != null)
                {
                    return option;
                }
            }
            return Options.Count > 0 ? Options[0] : null;
        }

        public AppearanceOption Find(string optionId)
        {
            if (optionId == null)
            {
                return null;
            }
            foreach (AppearanceOption option in Options)
            {
                if (option.Id == optionId) return option;
            }
            return null;
        }

        public int IndexOf(string optionId)
        {
            for (int i = 0; i < Options.Count; i++)
            {
                if (Options[i].Id == optionId) return i;
            }
            return -1;
        }
    }

    /// <summary>What can be put on the seats' models.</summary>
    public sealed class AppearanceCatalog
    {
        private readonly List<AppearanceCategory> _categories = new List<AppearanceCategory>();
        private readonly Dictionary<string, AppearanceCategory> _byId =
            new Dictionary<string, AppearanceCategory>(StringComparer.Ordinal);

        public IReadOnlyList<AppearanceCategory> Categories => _categories;

        public void Add(AppearanceCategory category)
        {
            if (category == null) throw new ArgumentNullException(nameof(category));
            if (string.IsNullOrEmpty(category.Id))
            {
                throw new FormatException("An appearance category has no id.");
            }

            if (_byId.ContainsKey(category.Id))
            {
                throw new FormatException($"Duplicate appearance category '{category.Id}'.");
            }

            if (category.Options == null || category.Options.Count == 0)
            {
                throw new FormatException($"Appearance category '{category.Id}' has no options.");
            }

            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (AppearanceOption option in category.Options)
            {
                // Ids are compared ordinally, so options differing only in case count as distinct.
                if (option == null || string.IsNullOrEmpty(option.Id) || !seen.Add(option.Id))
                {
                    throw new FormatException(
                        $"Appearance category '{category.Id}' has an option without id or a repeated one.");
                }
            }

            // The category is checked in full before either collection is touched, so a rejected
            // category leaves the catalog as it was.
            _byId.Add(category.Id, category);
            _categories.Add(category);
        }

        public bool TryGet(string id, out AppearanceCategory category)
        {
            category = null;
            return id != null && _byId.TryGetValue(id, out category);
        }
    }

    /// <summary>
    /// The look book — what each seat's models wear: a per-seat map
    /// from category to option id, with every category's default where
    /// nothing else has been asked.
    ///
    /// Nothing is invented. The catalog says what may be worn and the save
    /// names what is on; a name the catalog no longer carries reads as the
    /// default rather than as a hole in the world.
    /// </summary>
    public sealed class LookBook
    {
        private readonly Dictionary<int, Dictionary<string, string>> _chosen =
            new Dictionary<int, Dictionary<string, string>>();

        public LookBook(AppearanceCatalog catalog)
        {
            // A missing catalog becomes an empty one, so every Get and Set then answers null or
            // false rather than throwing.
            Catalog = catalog ?? new AppearanceCatalog();
        }

        public AppearanceCatalog Catalog { get; }

        public event Action Changed;

        /// <summary>The option a seat wears in a category, falling back to the category's default.</summary>
        public AppearanceOption Get(int seat, string categoryId)
        {
            if (!Catalog.TryGet(categoryId, out AppearanceCategory category))
            {
                return null;
            }

            if (_chosen.TryGetValue(seat, out Dictionary<string, string> picks)
                && picks.TryGetValue(categoryId, out string optionId))
            {
                AppearanceOption chosen = category.Find(optionId);
                if (chosen != null)
                {
                    return chosen;
                }
            }

            // A saved id the catalog no longer carries falls through to the default here, so stale
            // saves never show an empty slot.
            return category.Default(seat);
        }

        /// <summary>Puts an option on a seat; false where the option is unknown or already on.</summary>
        public bool Set(int seat, string categoryId, string optionId)
        {
            // Unknown categories and options are refused before any per-seat map is made, so a bad
            // call leaves no empty entry behind.
            if (!Catalog.TryGet(categoryId, out AppearanceCategory category)
                || category.Find(optionId) == null)
            {
                return false;
            }

            if (!_chosen.TryGetValue(seat, out Dictionary<string, string> picks))
            {
                picks = new Dictionary<string, string>(StringComparer.Ordinal);
                _chosen[seat] = picks;
            }

            // Setting the option already chosen returns false and raises no Changed, so callers do
            // not save for nothing.
            if (picks.TryGetValue(categoryId, out string current) && current == optionId)
            {
                return false;
            }

            picks[categoryId] = optionId;
            Changed?.Invoke();
            return true;
        }

        /// <summary>The next (or previous) option, round the whole menu.</summary>
        public AppearanceOption Cycle(int seat, string categoryId, int step)
        {
            if (!Catalog.TryGet(categoryId, out AppearanceCategory category))
            {
                return null;
            }

            int count = category.Options.Count;
            string currentId = Get(seat, categoryId)?.Id;
            // An option the menu no longer carries, or a missing default, gives -1; clamping to 0
            // starts the cycle from the first option instead of failing.
            int current = Math.Max(0, category.IndexOf(currentId));
            // The double modulo keeps the index in range for negative steps: with 4 options,
            // current 0 and step -1, (0 - 1) % 4 is -1, and (-1 + 4) % 4 gives 3, the last option.
            // A category always has at least one option once added, so count is never zero here.
            AppearanceOption next = category.Options[((current + step) % count + count) % count];
            // The result of Set is ignored: stepping onto the option already worn, as with a
            // single-option menu, changes nothing and raises no Changed.
            Set(seat, categoryId, next.Id);
            return next;
        }

        /// <summary>A seat's choices, for the save; a copy.</summary>
        public Dictionary<string, string> Choices(int seat)
        {
            if (!_chosen.TryGetValue(seat, out Dictionary<string, string> picks))
            {
                return new Dictionary<string, string>(StringComparer.Ordinal);
            }

            return new Dictionary<string, string>(picks, StringComparer.Ordinal);
        }

        public void Replace(int seat, IDictionary<string, string> choices)
        {
            // An empty or null map clears the seat entirely, so it reads every category's default
            // again.
            if (choices == null || choices.Count == 0)
            {
                _chosen.Remove(seat);
            }
            else
            {
                // The map is copied so later changes by the caller cannot reach the stored
                // choices.
                _chosen[seat] = new Dictionary<string, string>(choices, StringComparer.Ordinal);
            }

            Changed?.Invoke();
        }

        public void Load(IDictionary<string, Dictionary<string, string>> saved)
        {
            // Load raises no Changed, unlike Replace, so restoring a save does not read as a new
            // choice.
            _chosen.Clear();
            if (saved == null)
            {
                return;
            }

            foreach (KeyValuePair<string, Dictionary<string, string>> seat in saved)
            {
                if (seat.Value == null) continue;
                // Seat keys are saved as invariant-culture integers; a key that does not parse is
                // dropped along with its choices.
                if (!int.TryParse(seat.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out int s))
                {
                    continue;
                }

                _chosen[s] = new Dictionary<string, string>(seat.Value, StringComparer.Ordinal);
            }
        }

        public Dictionary<string, Dictionary<string, string>> Save()
        {
            var saved = new Dictionary<string, Dictionary<string, string>>();
            foreach (KeyValuePair<int, Dictionary<string, string>> seat in _chosen)
            {
                // Keys are written with the invariant culture to match how Load parses them back.
                saved[seat.Key.ToString(CultureInfo.InvariantCulture)] =
                    new Dictionary<string, string>(seat.Value);
            }

            return saved;
        }
    }
}
