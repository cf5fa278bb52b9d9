using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>What the inside of one kind of building looks like.</summary>
    public sealed class InteriorRoom
    {
        /// <summary>The place, as the world's buildings name it.</summary>
        public string Place { get; set; }

        /// <summary>The floor: wood, tiles, checker, carpet or stone. Anything else is rejected.</summary>
        public string Floor { get; set; } = "wood";

        /// <summary>The floor's colour.</summary>
        public string FloorColour { get; set; }

        /// <summary>The colour of the band beneath the walls, where there is one.</summary>
        public string Wainscot { get; set; }

        /// <summary>One accent colour, for the door and the trim.</summary>
        public string Accent { get; set; }

        /// <summary>The icons on the walls, by their names in the sketch family.</summary>
        public List<string> Doodles { get; set; } = new List<string>();

        /// <summary>The pieces, each in its own slot.</summary>
        public List<InteriorProp> Props { get; set; } = new List<InteriorProp>();
    }

    /// <summary>Every building's room, checked and held where the placing can be asked for it.</summary>
    public sealed class InteriorThemeCatalog
    {
        /// <summary>The floors a room can have.</summary>
        public static readonly IReadOnlyList<string> Floors = new[] { "wood", "tiles", "checker", "carpet", "stone" };

        /// <summary>
        /// Rooms are keyed by their exact place string, so lookups are ordinal and case-sensitive;
        /// "Bakery" and "bakery" are two different places.
        /// </summary>
        private readonly Dictionary<string, InteriorRoom> _rooms = new Dictionary<string, InteriorRoom>();

        /// <summary>Every room, in the order they were read.</summary>
        public IReadOnlyCollection<InteriorRoom> Rooms => _rooms.Values;

        /// <summary>Nothing: the catalogue a place has before its content is read.</summary>
        public static InteriorThemeCatalog Empty => new InteriorThemeCatalog();

        /// <summary>The room a place has, or none yet.</summary>
        public InteriorRoom Find(string place) =>
            place != null && _rooms.TryGetValue(place, out InteriorRoom room) ? room : null;

        /// <summary>Checks a room and holds it, so it cannot be read to be wrong.</summary>
        public void Add(InteriorRoom room)
        {
            // A null room or a blank place is refused first, because every later check and message
            // uses Place and the dictionary key cannot be null.
            if (room == null || string.IsNullOrWhiteSpace(room.Place))
                throw new FormatException("A room needs its building's place key.");
            // Duplicates are refused rather than overwritten, so the first room read for a place
            // is never silently replaced.
            if (_rooms.ContainsKey(room.Place))
                throw new FormatException("Two rooms for '" + room.Place + "'.");
            // The match is exact and case-sensitive, and a null Floor fails. Leaving floor out of
            // the JSON keeps the "wood" default.
            if (!Floors.Contains(room.Floor))
                throw new FormatException("'" + room.Place + "': the floor is one of " + string.Join(", ", Floors) + ".");
            // FloorColour is required, while Wainscot and Accent may be null or empty and are
            // checked only when given.
            if (!IsColour(room.FloorColour))
                throw new FormatException("'" + room.Place + "': floorColour as #rrggbb.");
            if (!string.IsNullOrEmpty(room.Wainscot) && !IsColour(room.Wainscot))
                throw new FormatException("'" + room.Place + "': wainscot as #rrggbb.");
            if (!string.IsNullOrEmpty(room.Accent) && !IsColour(room.Accent))
                throw new FormatException("'" + room.Place + "': accent as #rrggbb.");
            // A doodle must already be trimmed and lower case: " boat" fails the Trim side and
            // "Boat" fails the lower-case side. A null list counts as no doodles.
            foreach (string doodle in room.Doodles ?? new List<string>())
                if (string.IsNullOrWhiteSpace(doodle) || doodle.Trim() != doodle.ToLowerInvariant())
                    throw new FormatException("'" + room.Place + "': a doodle is an icon's name in lower case.");
            // Slot names seen so far in this room only; two rooms may each use the same slot.
            var slots = new HashSet<string>();
            foreach (InteriorProp prop in room.Props ?? new List<InteriorProp>())
            {
                if (prop == null || string.IsNullOrWhiteSpace(prop.Model)
                    || (!prop.Model.StartsWith("int_", StringComparison.Ordinal)
                        && !prop.Model.StartsWith("fur_", StringComparison.Ordinal)))
                    throw new FormatException("'" + room.Place + "': a prop's model is int_<name> or fur_<name>.");
                // The slot must be one of InteriorSlots.All, so a null slot is refused there.
                if (!InteriorSlots.All.Contains(prop.Slot))
                    throw new FormatException("'" + room.Place + "': '" + prop.Slot + "' is not a slot.");
                if (!slots.Add(prop.Slot))
                    throw new FormatException("'" + room.Place + "': two props in '" + prop.Slot + "'.");
                // Both bounds are inclusive, so 0.3 and 2.5 are accepted.
                if (prop.Scale < 0.3f || prop.Scale > 2.5f)
                    throw new FormatException("'" + room.Place + "': '" + prop.Model + "' scaled from 0.3 to 2.5.");
            }
            // The room is stored only after every check has passed, so a room that throws leaves
            // the catalogue unchanged.
            _rooms.Add(room.Place, room);
        }

        /// <summary>
        /// Only the shape is checked: exactly seven characters and a leading '#'.
        /// </summary>
        private static bool IsColour(string hex) => hex != null && hex.Length == 7 && hex[0] == '#';
    }

    /// <summary>Reads interior_themes.json.</summary>
    public static class InteriorThemeLoader
    {
        private sealed class File
        {
            public int Version { get; set; }
            public List<InteriorRoom> Rooms { get; set; }
        }

        /// <summary>Parses and checks the rooms.</summary>
        public static InteriorThemeCatalog Load(string json)
        {
            // JSON text "null" deserialises to null and is refused. A file without "rooms" gives
            // an empty catalogue.
            File file = JsonConvert.DeserializeObject<File>(json) ?? throw new FormatException("interior_themes.json is empty.");
            var catalog = new InteriorThemeCatalog();
            // The first bad room throws and abandons the whole load, so no partly filled catalogue
            // is returned.
            foreach (InteriorRoom room in file.Rooms ?? new List<InteriorRoom>()) catalog.Add(room);
            return catalog;
        }
    }
}
