using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>One kind of pet in the shop.</summary>
    public sealed class PetKind
    {
        /// <summary>Gets the stable identifier.</summary>
        public string Id { get; set; }

        /// <summary>Gets the localisation key of the species.</summary>
        public string NameKey { get; set; }

        /// <summary>Gets the prop model it stands in the shop as.</summary>
        public string Model { get; set; }

        /// <summary>Gets the names a pet of this kind is given.</summary>
        public List<string> Names { get; set; } = new List<string>();
    }

    /// <summary>One trick a pet can do, for charm.</summary>
    public sealed class PetTrick
    {
        /// <summary>Gets the stable identifier.</summary>
        public string Id { get; set; }

        /// <summary>Gets the localisation key of the name.</summary>
        public string NameKey { get; set; }
    }

    /// <summary>The pets, and the tricks they can be taught.</summary>
    public sealed class PetCatalog
    {
        /// <summary>
        /// Kinds and tricks are held separately; a trick is not tied to any kind.
        /// </summary>
        private readonly List<PetKind> _kinds = new List<PetKind>();
        private readonly List<PetTrick> _tricks = new List<PetTrick>();

        /// <summary>Every kind of pet.</summary>
        public IReadOnlyList<PetKind> Kinds => _kinds;

        /// <summary>Every trick.</summary>
        public IReadOnlyList<PetTrick> Tricks => _tricks;

        /// <summary>None: the catalogue a place has before its content is read.</summary>
        public static PetCatalog Empty => new PetCatalog();

        /// <summary>Gets a kind of pet by id, or none.</summary>
        public PetKind Find(string id) => _kinds.Find(k => k.Id == id);

        /// <summary>Checks a kind of pet and holds it.</summary>
        public void Add(PetKind kind)
        {
            // A null kind or a blank id is refused before Id is used.
            if (kind == null || string.IsNullOrWhiteSpace(kind.Id)) throw new FormatException("A pet needs an id.");
            // Ids are compared exactly and case-sensitively; a repeat throws.
            if (Find(kind.Id) != null) throw new FormatException("Two pets are '" + kind.Id + "'.");
            if (string.IsNullOrWhiteSpace(kind.NameKey) || string.IsNullOrWhiteSpace(kind.Model))
                throw new FormatException("Pet '" + kind.Id + "' needs a name and a model.");
            // There must be at least one name, and every name must be non-blank.
            if (kind.Names == null || kind.Names.Count == 0 || kind.Names.Exists(string.IsNullOrWhiteSpace))
                throw new FormatException("Pet '" + kind.Id + "' needs names to pick from.");
            _kinds.Add(kind);
        }

        /// <summary>The tricks that may be taught.</summary>
        public static readonly string[] KnownTricks =
        {
            "sit", "paw", "spin", "jump", "bow", "play_dead", "roll_over", "dance"
        };

        /// <summary>Checks a trick and holds it.</summary>
        public void Add(PetTrick trick)
        {
            // The trick id must be one of KnownTricks exactly, so a null id is refused. The ?.
            // keeps the message from throwing on a null trick.
            if (trick == null || Array.IndexOf(KnownTricks, trick.Id) < 0) throw new FormatException("Unknown trick '" + trick?.Id + "'.");
            // Each trick may be listed only once.
            if (_tricks.Exists(t => t.Id == trick.Id)) throw new FormatException("The trick '" + trick.Id + "' is there twice.");
            if (string.IsNullOrWhiteSpace(trick.NameKey)) throw new FormatException("Trick '" + trick.Id + "' needs a name.");
            _tricks.Add(trick);
        }
    }

    /// <summary>Reads pets.json.</summary>
    public static class PetsLoader
    {
        private sealed class File
        {
            public int Version { get; set; }
            public List<PetKind> Pets { get; set; }
            public List<PetTrick> Tricks { get; set; }
        }

        /// <summary>Parses and checks the pets.</summary>
        public static PetCatalog Load(string json)
        {
            // JSON text "null" is refused; missing lists load as empty.
            File file = JsonConvert.DeserializeObject<File>(json) ?? throw new FormatException("pets.json is empty.");
            var catalog = new PetCatalog();
            // The first invalid pet or trick aborts the whole load.
            foreach (PetKind kind in file.Pets ?? new List<PetKind>()) catalog.Add(kind);
            foreach (PetTrick trick in file.Tricks ?? new List<PetTrick>()) catalog.Add(trick);
            return catalog;
        }
    }
}
