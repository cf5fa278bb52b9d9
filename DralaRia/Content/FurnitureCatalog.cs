using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>
    /// One piece of furniture a learner can buy for their plot. Keyed by id:
    /// furniture.&lt;name&gt;.
    /// </summary>
    public sealed class FurnitureItem
    {
        public string Id { get; set; }
        public string NameKey { get; set; }
        public string Model { get; set; }
        public int Price { get; set; }

        /// <summary>Offsets and turn of the piece.</summary>
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float Yaw { get; set; }
    }

    public sealed class FurnitureCatalog
    {
        public static FurnitureCatalog Empty => new FurnitureCatalog();

        private readonly List<FurnitureItem> _items = new List<FurnitureItem>();
        public IReadOnlyList<FurnitureItem> Items => _items;

        public FurnitureItem Find(string id) => _items.Find(i => i.Id == id);

        public void Add(FurnitureItem item)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.Id) || !item.Id.StartsWith("furniture.", StringComparison.Ordinal))
            {
                throw new FormatException("A piece of furniture needs an id (furniture.<name>).");
            }

            if (Find(item.Id) != null)
            {
                throw new FormatException("Two pieces are '" + item.Id + "'.");
            }

            if (string.IsNullOrWhiteSpace(item.NameKey) || string.IsNullOrWhiteSpace(item.Model))
            {
                throw new FormatException("'" + item.Id + "' needs a name and a model.");
            }

            if (item.Price < 1)
            {
                throw new FormatException("'" + item.Id + "' must cost something.");
            }

            // More than the room's half width along X or half depth along Z is outside the room.
            if (Math.Abs(item.X) > HomeRoom.HalfWidth || Math.Abs(item.Z) > HomeRoom.HalfDepth)
            {
                throw new FormatException("'" + item.Id + "' is outside the room.");
            }

            _items.Add(item);
        }
    }

    /// <summary>Reads data/content/furniture.json. Raises FormatException on what does not parse.</summary>
    public static class FurnitureLoader
    {
        public static FurnitureCatalog Load(string json)
        {
            var root = JsonConvert.DeserializeObject<File>(json);
            if (root == null)
            {
                throw new FormatException("furniture.json is empty.");
            }

            var catalog = new FurnitureCatalog();
            // A missing "furniture" key gives an empty catalogue.
            foreach (var item in root.Furniture ?? new List<FurnitureItem>())
            {
                catalog.Add(item);
            }

            return catalog;
        }

        private sealed class File
        {
            public int Version { get; set; }
            public List<FurnitureItem> Furniture { get; set; }
        }
    }

    /// <summary>
    /// The standing places inside a building. A slot is a name, not coordinates;
    /// the world looks up what a slot means in its own size.
    /// </summary>
    public static class InteriorSlots
    {
        public const string Centre = "centre";
        public const string CornerNorthWest = "corner_nw";
        public const string CornerNorthEast = "corner_ne";
        public const string CornerSouthWest = "corner_sw";
        public const string CornerSouthEast = "corner_se";

        public const string SouthLeft = "south_left";
        public const string SouthRight = "south_right";

        // On the walls.
        public const string WallNorthLeft = "wall_n_left";
        public const string WallNorthRight = "wall_n_right";
        public const string WallSouthLeft = "wall_s_left";
        public const string WallSouthRight = "wall_s_right";
        public const string WallEast = "wall_e";
        public const string WallWest = "wall_w";

        public const string SouthDoorLeft = "south_door_left";
        public const string SouthDoorRight = "south_door_right";

        public const string FloorSouthWest = "floor_sw";
        public const string FloorSouthEast = "floor_se";
        public const string CentreLeft = "centre_left";
        public const string CentreRight = "centre_right";
        public const string BackLeft = "back_left";
        public const string BackRight = "back_right";

        // Hanging from the ceiling.
        public const string Ceiling = "ceiling";
        public const string CeilingWest = "ceiling_w";
        public const string CeilingEast = "ceiling_e";

        public static readonly IReadOnlyList<string> All = new[]
        {
            Centre, CornerNorthWest, CornerNorthEast, CornerSouthWest, CornerSouthEast,
            SouthLeft, SouthRight, WallNorthLeft, WallNorthRight, WallSouthLeft, WallSouthRight, WallEast, WallWest,
            SouthDoorLeft, SouthDoorRight, FloorSouthWest, FloorSouthEast, CentreLeft, CentreRight,
            BackLeft, BackRight, Ceiling, CeilingWest, CeilingEast
        };

        /// <summary>
        /// IsWall is decided by the "wall_" prefix, not by membership in All.
        /// </summary>
        public static bool IsWall(string slot) => slot != null && slot.StartsWith("wall_", StringComparison.Ordinal);

        /// <summary>
        /// The match is by prefix, so "ceiling_w" and "ceiling_e" count as ceiling slots, as would
        /// any unknown name starting "ceiling".
        /// </summary>
        public static bool IsCeiling(string slot) => slot != null && slot.StartsWith(Ceiling, StringComparison.Ordinal);

        /// <summary>On the floor, where the room is walked through.</summary>
        public static bool IsFloor(string slot) => slot != null && !IsWall(slot) && !IsCeiling(slot);
    }

    /// <summary>
    /// One thing placed in an interior. A slot is a name like InteriorSlots, not
    /// coordinates: the world looks up what the slot means in its own size.
    /// </summary>
    public sealed class InteriorProp
    {
        public string Model { get; set; }
        public string Slot { get; set; }
        public float Turn { get; set; }
        /// <summary>
        /// The scale defaults to 1 when the JSON leaves it out.
        /// </summary>
        public float Scale { get; set; } = 1f;
    }
}
