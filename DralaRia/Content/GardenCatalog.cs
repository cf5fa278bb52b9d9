using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>
    /// One crop a learner can grow on their plot. Keyed by id: crop.&lt;name&gt;.
    /// </summary>
    public sealed class Crop
    {
        public string Id { get; set; }
        public string NameKey { get; set; }
        public string FactKey { get; set; }

        /// <summary>How long it takes to grow, in game hours.</summary>
        public float Hours { get; set; }

        /// <summary>Coins the learner earns when it is picked.</summary>
        public int Pay { get; set; }

        /// <summary>The size of the crop's leaves.</summary>
        public float LeafSize { get; set; } = 0.35f;

        /// <summary>How many fruits the plant carries, 1 to 8.</summary>
        public int Fruits { get; set; } = 1;

        public float FruitSize { get; set; } = 0.12f;
        public string Leaf { get; set; }
        public string Colour { get; set; }

        /// <summary>How high they hang, measured from the ground.</summary>
        public float FruitHeight { get; set; }

        /// <summary>A climbing plant: a stake with its vine round it.</summary>
        public bool Stake { get; set; }
    }

    public sealed class GardenCatalog
    {
        public static GardenCatalog Empty => new GardenCatalog();

        private readonly List<Crop> _crops = new List<Crop>();
        public IReadOnlyList<Crop> Crops => _crops;

        public Crop Find(string id) => _crops.Find(c => c.Id == id);

        /// <summary>
        /// An unknown id gives 0.01 hours, not 0, presumably so that callers dividing by the result
        /// never divide by zero.
        /// </summary>
        public float HoursOf(string id) => Find(id)?.Hours ?? 0.01f;

        public void Add(Crop crop)
        {
            if (crop == null || string.IsNullOrWhiteSpace(crop.Id) || !crop.Id.StartsWith("crop.", StringComparison.Ordinal))
            {
                throw new FormatException("A crop needs an id (crop.<name>).");
            }

            if (Find(crop.Id) != null)
            {
                throw new FormatException("Two crops are '" + crop.Id + "'.");
            }

            if (string.IsNullOrWhiteSpace(crop.NameKey) || string.IsNullOrWhiteSpace(crop.FactKey))
            {
                throw new FormatException("'" + crop.Id + "' needs a name and a fact.");
            }

            // The range is inclusive, 1 to 48; a fractional value such as 1.5 is allowed.
            if (crop.Hours < 1 || crop.Hours > 48)
            {
                throw new FormatException("'" + crop.Id + "': from 1 to 48 hours to grow.");
            }

            if (crop.Pay < 1 || crop.Pay > 50)
            {
                throw new FormatException("'" + crop.Id + "': pays from 1 to 50 coins.");
            }

            if (!IsColour(crop.Leaf) || !IsColour(crop.Colour))
            {
                throw new FormatException("'" + crop.Id + "': colours as #rrggbb.");
            }

            // FruitHeight and Stake are never checked.
            if (crop.Fruits < 1 || crop.Fruits > 8 || crop.FruitSize <= 0 || crop.FruitSize > 1.5f || crop.LeafSize <= 0 || crop.LeafSize > 1.5f)
            {
                throw new FormatException("'" + crop.Id + "': 1 to 8 fruits, sizes up to 1.5 m.");
            }

            _crops.Add(crop);
        }

        /// <summary>
        /// Only the length and the '#' are checked, not that the digits are hex.
        /// </summary>
        private static bool IsColour(string hex) => hex != null && hex.Length == 7 && hex[0] == '#';
    }

    /// <summary>Reads data/content/garden.json. Raises FormatException on what does not parse.</summary>
    public static class GardenLoader
    {
        public static GardenCatalog Load(string json)
        {
            var root = JsonConvert.DeserializeObject<File>(json);
            if (root == null)
            {
                throw new FormatException("garden.json is empty.");
            }

            var catalog = new GardenCatalog();
            // A missing "crops" key gives an empty catalogue.
            foreach (var crop in root.Crops ?? new List<Crop>())
            {
                catalog.Add(crop);
            }

            return catalog;
        }

        private sealed class File
        {
            public int Version { get; set; }
            public List<Crop> Crops { get; set; }
        }
    }
}
