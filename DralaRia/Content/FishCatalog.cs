/*
 * FishLoader deserializes the fish list and passes each species, in file order, to
 * FishCatalog.Add, which rejects a bad or repeated entry with a FormatException and otherwise
 * appends it. Pick then walks that same order, spending one caller-supplied roll against the
 * species weights and a second roll against the chosen species' length range, so equal rolls
 * always give the same catch.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>
    /// One fish of the lake: its length range and a fact about it.
    /// Keyed by id: fish.&lt;name&gt;.
    /// </summary>
    public sealed class FishSpecies
    {
        public string Id { get; set; }
        public string NameKey { get; set; }
        public string FactKey { get; set; }
        public int MinCm { get; set; }
        public int MaxCm { get; set; }
        /// <summary>
        /// A relative share in Pick, not a percentage: weights 3 and 1 give the first species three
        /// catches in four.
        /// </summary>
        public int Weight { get; set; }

        /// <summary>The species' colour: #rrggbb.</summary>
        public string Colour { get; set; }
    }

    public sealed class FishCatalog
    {
        /// <summary>
        /// A property, so each read builds a fresh catalogue and adding to one never changes
        /// another.
        /// </summary>
        public static FishCatalog Empty => new FishCatalog();

        private readonly List<FishSpecies> _species = new List<FishSpecies>();
        public IReadOnlyList<FishSpecies> Species => _species;

        public FishSpecies Find(string id) => _species.Find(s => s.Id == id);

        public void Add(FishSpecies fish)
        {
            if (fish == null || string.IsNullOrWhiteSpace(fish.Id) || !fish.Id.StartsWith("fish.", StringComparison.Ordinal))
            {
                throw new FormatException("A fish needs an id (fish.<name>).");
            }

            if (Find(fish.Id) != null)
            {
                throw new FormatException("Two fish are '" + fish.Id + "'.");
            }

            if (string.IsNullOrWhiteSpace(fish.NameKey) || string.IsNullOrWhiteSpace(fish.FactKey))
            {
                throw new FormatException("'" + fish.Id + "' needs a name and a fact.");
            }

            // Both bounds are inclusive, so MinCm equal to MaxCm gives a fish of one fixed length.
            if (fish.MinCm < 1 || fish.MaxCm < fish.MinCm)
            {
                throw new FormatException("'" + fish.Id + "': sizes go from minCm up to maxCm.");
            }

            if (fish.Weight < 1)
            {
                throw new FormatException("'" + fish.Id + "' needs a weight.");
            }

            if (fish.Colour == null || fish.Colour.Length != 7 || fish.Colour[0] != '#')
            {
                throw new FormatException("'" + fish.Id + "': colour as #rrggbb.");
            }

            _species.Add(fish);
        }

        /// <summary>
        /// The species a pull on the line brought up: weighted, so a carp is not as
        /// common as a guppy. Rolls are passed in, so the catch is deterministic under
        /// any seed the caller gives it.
        /// </summary>
        public (FishSpecies Species, int LengthCm) Pick(double roll, double sizeRoll)
        {
            if (_species.Count == 0)
            {
                return (null, 0);
            }

            var total = 0;
            foreach (var fish in _species)
            {
                total += fish.Weight;
            }

            // With weights 3 and 1 the total is 4: roll 0.8 gives 3.2, not below 3, so 3 is
            // subtracted and 0.2, below 1, picks the second species.
            var pick = roll * total;
            foreach (var fish in _species)
            {
                if (pick < fish.Weight)
                {
                    return (fish, Size(fish, sizeRoll));
                }

                pick -= fish.Weight;
            }

            // Reached when roll * total is not below the total, such as roll 1.0; the last species
            // is used then.
            var last = _species[_species.Count - 1];
            return (last, Size(last, sizeRoll));
        }

        private static int Size(FishSpecies fish, double roll)
        {
            // The roll is clamped to 0..0.999 and scaled over MaxCm - MinCm + 1 values: for 10 to
            // 20 cm, roll 0.5 gives 10 + 5 = 15, and roll 1.0 gives 10 + floor(10.989) = 20.
            return fish.MinCm + (int)Math.Floor(Math.Max(0, Math.Min(0.999, roll)) * (fish.MaxCm - fish.MinCm + 1));
        }
    }

    /// <summary>
    /// Reads data/content/fish.json. Raises FormatException on what does not parse.
    /// </summary>
    public static class FishLoader
    {
        public static FishCatalog Load(string json)
        {
            var root = JsonConvert.DeserializeObject<File>(json);
            if (root == null)
            {
                throw new FormatException("fish.json is empty.");
            }

            var catalog = new FishCatalog();
            // A missing fish key leaves the list null, which loads as an empty catalogue.
            foreach (var fish in root.Fish ?? new List<FishSpecies>())
            {
                catalog.Add(fish);
            }

            return catalog;
        }

        private sealed class File
        {
            public int Version { get; set; }
            public List<FishSpecies> Fish { get; set; }
        }
    }
}
