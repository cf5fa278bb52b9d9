namespace DralaRia.Content
{
    /// <summary>
    ///     One slot on a shelf: a thing somebody could own, whether or not they do.
    ///     <see cref="NameKey" /> is a LOCALISATION KEY, not text: it is resolved at
    ///     display time, so any reader can show it in the current language.
    /// </summary>
    public sealed class CollectionSlot
    {
        public string Id;

        public string NameKey;

        public bool Owned;

        public string Photo;

        public string Picture;

        public string Tint;

        /// <summary>
        ///     The place the slot belongs to, or null when it has none.
        /// </summary>
        public string PlaceKey;
    }

    /// <summary>
    ///     A shelf seen from above: how many of its slots somebody owns.
    /// </summary>
    public sealed class CollectionShelf
    {
        public string Id;

        public string TitleKey;

        public string Icon;

        /// <summary>
        /// Slots only grow through Add here, which keeps ids unique.
        /// </summary>
        public readonly System.Collections.Generic.List<CollectionSlot> Slots = new System.Collections.Generic.List<CollectionSlot>();

        public int Total {
            get { return Slots.Count; }
        }

        /// <summary>
        /// Counted afresh on every read, so it always matches the slots.
        /// </summary>
        public int Owned {
            get {
                var count = 0;
                foreach (var slot in Slots)
                {
                    if (slot.Owned)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        public int Missing {
            get { return Total - Owned; }
        }

        public float Fill {
            // An empty shelf is empty rather than a division by zero.
            get { return Total == 0 ? 0f : (float)Owned / Total; }
        }

        /// <summary>
        ///     Idempotent by slot id.
        /// </summary>
        public void Add(string id, string nameKey, bool owned,
            string photo = null, string picture = null, string tint = null,
            string placeKey = null)
        {
            // A slot without an id is dropped silently.
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            foreach (var existing in Slots)
            {
                // A repeated id keeps the first slot; its owned state and pictures are not
                // updated.
                if (existing.Id == id)
                {
                    return;
                }
            }

            Slots.Add(new CollectionSlot
            {
                Id = id,
                NameKey = nameKey,
                Owned = owned,
                Photo = photo,
                Picture = picture,
                Tint = tint,
                PlaceKey = placeKey
            });
        }

        /// <summary>
        ///     Whether ANY slot carries a place.
        /// </summary>
        public bool HasPlaces
        {
            get { return Slots.Exists(slot => !string.IsNullOrEmpty(slot.PlaceKey)); }
        }
    }
}
