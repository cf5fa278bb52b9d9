// The animals the park can keep, read from Content/animals.json.

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>One animal the park can keep: its name, a fact about it, its model, size and colour.</summary>
    public sealed class WildAnimal
    {
        /// <summary>
        /// Add accepts only a non-blank id that starts with "animal." (compared ordinally) and is
        /// not already in the catalog.
        /// </summary>
        public string Id { get; set; }
        public string NameKey { get; set; }
        public string FactKey { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// Defaults to 1 when the JSON leaves it out; Add accepts values above 0 up to and
        /// including 5.
        /// </summary>
        public float Scale { get; set; } = 1f;

        /// <summary>#rrggbb.</summary>
        public string Colour { get; set; }
    }

    /// <summary>The animals the park can keep.</summary>
    public sealed class AnimalCatalog
    {
        /// <summary>
        /// Animals appear in the order Add accepted them, which for a loaded catalog is their order
        /// in the file.
        /// </summary>
        public IReadOnlyList<WildAnimal> Animals
        {
            get { return _animals; }
        }

        /// <summary>
        /// A fresh instance on each read, so adding to one empty catalog never shows up in another.
        /// </summary>
        public static AnimalCatalog Empty
        {
            get { return new AnimalCatalog(); }
        }

        /// <summary>
        /// A linear search that returns the first animal whose id is equal (ordinal,
        /// case-sensitive), or null if none is.
        /// </summary>
        public WildAnimal Find(string id)
        {
            return _animals.Find(delegate(WildAnimal a) { return a.Id == id; });
        }

        public void Add(WildAnimal animal)
        {
            // The checks run in order and the first failure throws, so an animal with several
            // faults reports only the earliest one.
            if (animal == null || string.IsNullOrWhiteSpace(animal.Id) || !animal.Id.StartsWith("animal.", StringComparison.Ordinal))
            {
                throw new FormatException("An animal needs an id (animal.<name>).");
            }
            if (Find(animal.Id) != null)
            {
                throw new FormatException("Two animals are '" + animal.Id + "'.");
            }
            if (string.IsNullOrWhiteSpace(animal.NameKey) || string.IsNullOrWhiteSpace(animal.FactKey))
            {
                throw new FormatException("'" + animal.Id + "' needs a name and a fact.");
            }
            if (string.IsNullOrWhiteSpace(animal.Model))
            {
                throw new FormatException("'" + animal.Id + "' needs a model.");
            }
            if (animal.Scale <= 0f || animal.Scale > 5f)
            {
                throw new FormatException("'" + animal.Id + "': scale from 0 to 5.");
            }
            // Only the length and the leading '#' are tested, so "#6ba34d" passes here.
            if (animal.Colour == null || animal.Colour.Length != 7 || animal.Colour[0] != '#')
            {
                throw new FormatException("'" + animal.Id + "': colour as #rrggbb.");
            }
            _animals.Add(animal);
        }
        private readonly List<WildAnimal> _animals = new List<WildAnimal>();
    }

    /// <summary>Reads the animals.</summary>
    public static class AnimalsLoader
    {
        /// <summary>
        /// JSON that reads as null (such as "null") throws, a missing animals list gives an empty
        /// catalog, and the first invalid animal aborts the whole load.
        /// </summary>
        public static AnimalCatalog Load(string json)
        {
            File model = JsonConvert.DeserializeObject<File>(json);
            if (model == null)
            {
                throw new FormatException("animals.json is empty.");
            }
            AnimalCatalog catalog = new AnimalCatalog();
            foreach (WildAnimal animal in model.Animals ?? new List<WildAnimal>())
            {
                catalog.Add(animal);
            }
            return catalog;
        }

        private sealed class File
        {
            public int Version { get; set; }
            public List<WildAnimal> Animals { get; set; }
        }
    }
}
