/*
 * Describes the objects that can appear in the night sky and collects them in a catalog that
 * validates each one on Add, throwing a FormatException at the first bad entry. SkyLoader reads
 * the JSON with default Json.NET settings and passes each object to Add in file order. That order
 * is kept by Objects and reported by Order(). Stars carry points inside a square from -1 to 1,
 * plus lines that refer to those points by index, and Add checks each line against the point
 * count.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>One thing in the sky at night: the moon, the stars, a ringed planet.</summary>
    public sealed class SkyObject
    {
        public const string Moon = "moon";
        public const string Planet = "planet";
        public const string Ringed = "ringed";
        public const string Stars = "stars";

        public string Id { get; set; }

        public string NameKey { get; set; }

        public string FactKey { get; set; }

        public string Look { get; set; }

        public string Colour { get; set; }

        public string Bands { get; set; }

        /// <summary>Where the stars are: x, y and how bright, the y going up.</summary>
        public List<float[]> Points { get; set; } = new List<float[]>();

        /// <summary>Which stars each line joins.</summary>
        public List<int[]> Lines { get; set; } = new List<int[]>();
    }

    /// <summary>
    /// What is up there: the moon, the stars the player can point their phone at.
    /// The look of a place is the client's; the place and what it means are here, and checked,
    /// because a star where two stars should be joined is a constellation that never existed.
    /// </summary>
    public sealed class SkyCatalog
    {
        public IReadOnlyList<SkyObject> Objects
        {
            get { return _objects; }
        }

        public static SkyCatalog Empty
        {
            get { return new SkyCatalog(); }
        }

        /// <summary>
        /// A linear search that returns the first match, or null when the id is absent.
        /// </summary>
        public SkyObject Find(string id)
        {
            return _objects.Find(o => o.Id == id);
        }

        /// <summary>
        /// Returns the ids in insertion order as a new list on each call.
        /// </summary>
        public List<string> Order()
        {
            return _objects.ConvertAll(o => o.Id);
        }

        public void Add(SkyObject item)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.Id) || !item.Id.StartsWith("sky.", StringComparison.Ordinal))
            {
                throw new FormatException("Something in the sky needs an id (sky.<name>).");
            }

            if (Find(item.Id) != null)
            {
                throw new FormatException("Two things in the sky are '" + item.Id + "'.");
            }

            if (string.IsNullOrWhiteSpace(item.NameKey) || string.IsNullOrWhiteSpace(item.FactKey))
            {
                throw new FormatException("'" + item.Id + "' needs a name and a fact.");
            }

            // Matched case-sensitively against the four look constants on SkyObject.
            if (item.Look == null || !Looks.Contains(item.Look))
            {
                throw new FormatException("'" + item.Id + "': look is moon, planet, ringed or stars.");
            }

            // Bands is optional, but when present it must pass the same colour check as Colour.
            if (!IsColour(item.Colour) || (item.Bands != null && !IsColour(item.Bands)))
            {
                throw new FormatException("'" + item.Id + "': colours as #rrggbb.");
            }

            // A JSON null overrides the property initialisers, so both lists are restored here
            // before the loops below read them.
            item.Points = item.Points ?? new List<float[]>();
            item.Lines = item.Lines ?? new List<int[]>();

            // Only the stars look must have points; a moon or planet may have none.
            if (item.Look == SkyObject.Stars && item.Points.Count == 0)
            {
                throw new FormatException("'" + item.Id + "' needs its stars.");
            }

            foreach (var p in item.Points)
            {
                // Each point is [x, y, size], with x and y inclusive within -1..1 and size
                // strictly positive: [0, 1, 0.5] passes, while [0, 1.2, 0.5] and [0, 0, 0] fail.
                if (p == null || p.Length != 3 || Math.Abs(p[0]) > 1f || Math.Abs(p[1]) > 1f || p[2] <= 0f)
                {
                    throw new FormatException("'" + item.Id + "': each star is [x, y, size] with x and y from -1 to 1.");
                }
            }

            foreach (var line in item.Lines)
            {
                // Both indices must differ and fall below the point count: with three points, [0,
                // 2] passes, while [1, 1] and [0, 3] fail.
                if (line == null || line.Length != 2 || line[0] < 0 || line[1] < 0
                    || line[0] >= item.Points.Count || line[1] >= item.Points.Count || line[0] == line[1])
                {
                    throw new FormatException("'" + item.Id + "': each line joins two of its stars.");
                }
            }

            _objects.Add(item);
        }

        /// <summary>
        /// Accepts any seven-character string that starts with '#'.
        /// </summary>
        private static bool IsColour(string hex)
        {
            return hex != null && hex.Length == 7 && hex[0] == '#';
        }

        /// <summary>
        /// Runs before any Add, so Looks is filled even though it is declared after the methods
        /// that read it.
        /// </summary>
        static SkyCatalog()
        {
            Looks = new HashSet<string> { SkyObject.Moon, SkyObject.Planet, SkyObject.Ringed, SkyObject.Stars };
        }

        private static readonly HashSet<string> Looks;
        private readonly List<SkyObject> _objects = new List<SkyObject>();
    }

    public static class SkyLoader
    {
        public static SkyCatalog Load(string json)
        {
            // No serializer settings are passed here, so Json.NET defaults apply.
            var file = JsonConvert.DeserializeObject<File>(json);
            if (file == null)
            {
                throw new FormatException("sky.json is empty.");
            }

            var catalog = new SkyCatalog();
            // A file with no objects list yields an empty catalog rather than an error.
            foreach (var item in file.Objects ?? new List<SkyObject>())
            {
                catalog.Add(item);
            }

            return catalog;
        }

        private sealed class File
        {
            public int Version { get; set; }

            public List<SkyObject> Objects { get; set; }
        }
    }
}
