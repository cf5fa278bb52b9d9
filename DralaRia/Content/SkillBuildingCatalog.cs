/*
 * Builds a validated list of skill buildings and the groups they belong to. Any bad entry is
 * rejected with a FormatException, so content errors show up at load time. Groups must be
 * registered through AddGroup before any building that names them, because Add looks up each
 * building's group among the groups already present. Add checks a building's ids, names, size,
 * angle, roof, emblem, colours, stations and giver, and appends it only after all checks pass.
 * ParseColour turns the same #RRGGBB strings into channel values from 0 to 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DralaRia.Content
{
    /// <summary>
    /// The buildings in each game's corner of the city, what each is called, and the game inside —
    /// checked, because a mistake here is a whole street the player cannot reach.
    /// </summary>
    public sealed class SkillBuildingCatalog
    {
        /// <summary>
        /// Kept in the order added. The uniqueness of ids, names and giver ids is checked by linear
        /// scans over this list, not by an index.
        /// </summary>
        private readonly List<SkillBuilding> _buildings = new List<SkillBuilding>();
        private readonly List<SkillBuildingGroup> _groups = new List<SkillBuildingGroup>();

        /// <summary>
        /// Returns a fresh instance on each read, so buildings added to one Empty catalog never
        /// appear in another.
        /// </summary>
        public static SkillBuildingCatalog Empty
        {
            get { return new SkillBuildingCatalog(); }
        }

        public IReadOnlyList<SkillBuilding> Buildings
        {
            get { return _buildings; }
        }

        public IReadOnlyList<SkillBuildingGroup> Groups
        {
            get { return _groups; }
        }

        // The roofs and the emblems a building may have.
        public static readonly string[] Roofs = { "flat", "gable" };

        public static readonly string[] Emblems =
            { "none", "dome", "flag", "antenna", "chimney", "tower", "clock" };

        public void AddGroup(SkillBuildingGroup group)
        {
            if (group == null || string.IsNullOrWhiteSpace(group.Id) || string.IsNullOrWhiteSpace(group.LabelKey))
            {
                throw new FormatException("A skill building group needs an id and a label.");
            }

            // Ids are compared with ==, so matching is ordinal and case-sensitive: two ids that
            // differ only in case both pass.
            if (_groups.Exists(g => g.Id == group.Id))
            {
                throw new FormatException("Two skill building groups are called '" + group.Id + "'.");
            }

            _groups.Add(group);
        }

        public void Add(SkillBuilding building)
        {
            // The id must start with the exact prefix "location."; because the comparison is
            // ordinal, "Location.x" fails.
            if (building == null || string.IsNullOrWhiteSpace(building.Id) || !building.Id.StartsWith("location.", StringComparison.Ordinal))
            {
                throw new FormatException("A skill building needs a place id (location.<name>).");
            }

            var id = building.Id;
            if (_buildings.Exists(b => b.Id == id))
            {
                throw new FormatException("Two skill buildings are '" + id + "'.");
            }

            // Display names must be unique, not just ids, and they are compared case-sensitively.
            if (string.IsNullOrWhiteSpace(building.Name) || _buildings.Exists(b => b.Name == building.Name))
            {
                throw new FormatException("Skill building '" + id + "' needs a name of its own.");
            }

            if (string.IsNullOrWhiteSpace(building.NameKey) || string.IsNullOrWhiteSpace(building.SkillKey))
            {
                throw new FormatException("Skill building '" + id + "' needs a name and a skill text.");
            }

            // Only groups that were already added count here, which is why a loader must add every
            // group before the first building.
            if (!_groups.Exists(g => g.Id == building.Group))
            {
                throw new FormatException("Skill building '" + id + "' is in an unknown group '" + building.Group + "'.");
            }

            // The range is half-open: 0 and 359.9 pass, but 360 is rejected.
            if (building.Angle < 0f || building.Angle >= 360f)
            {
                throw new FormatException("Skill building '" + id + "': its angle goes from 0 to 360.");
            }

            // The minimums are inclusive: a width and depth of exactly 6 and a height of exactly 4
            // are allowed.
            if (building.Width < 6f || building.Depth < 6f || building.Height < 4f)
            {
                throw new FormatException("Skill building '" + id + "' is too small.");
            }

            // A null or unlisted roof gives an index of -1 and is rejected; unlike the emblem, the
            // roof has no fallback to a default.
            if (Array.IndexOf(Roofs, building.Roof) < 0)
            {
                throw new FormatException("Skill building '" + id + "': roof '" + building.Roof + "' is not flat or gable.");
            }

            if (Array.IndexOf(Emblems, building.Emblem ?? "none") < 0)
            {
                throw new FormatException("Skill building '" + id + "': unknown emblem '" + building.Emblem + "'.");
            }

            // The wall, trim, roof and accent colours must all pass IsColour, and the first bad
            // one is named in the message.
            foreach (var colour in new[] { building.Wall, building.Trim, building.RoofColor, building.Accent })
            {
                if (!IsColour(colour))
                {
                    throw new FormatException("Skill building '" + id + "': '" + colour + "' is not a #RRGGBB colour.");
                }
            }

            if (building.Stations == null || building.Stations.Count == 0)
            {
                throw new FormatException("Skill building '" + id + "' needs at least one game to come.");
            }

            // A missing giver throws here, before any of its fields are read.
            var giver = building.Giver
                        ?? throw new FormatException("Skill building '" + id + "' needs someone at its door.");
            if (string.IsNullOrWhiteSpace(giver.Id) || !giver.Id.StartsWith("npc.", StringComparison.Ordinal)
                                                    || string.IsNullOrWhiteSpace(giver.NameKey)
                                                    || string.IsNullOrWhiteSpace(giver.Dialogue)
                                                    || !giver.Dialogue.StartsWith("dlg.", StringComparison.Ordinal))
            {
                throw new FormatException("Skill building '" + id + "': its giver needs an npc id, a name and a dialogue.");
            }

            // Every building already in the list passed the giver check above, so b.Giver is not
            // null here. One npc id can stand at only one building.
            if (_buildings.Exists(b => b.Giver.Id == giver.Id))
            {
                throw new FormatException("'" + giver.Id + "' already stands at another building.");
            }

            foreach (var colour in new[] { giver.Body, giver.Skin, giver.Hair, giver.Trousers })
            {
                if (!IsColour(colour))
                {
                    throw new FormatException("Skill building '" + id + "': its giver's '" + colour + "' is not a #RRGGBB colour.");
                }
            }

            // Both bounds are inclusive: 0.8 and 1.3 pass.
            if (giver.Height < 0.8f || giver.Height > 1.3f)
            {
                throw new FormatException("Skill building '" + id + "': its giver is too small or too tall.");
            }

            // This is reached only after every check has passed, so a rejected building never
            // partly enters the catalog.
            _buildings.Add(building);
        }

        public SkillBuilding Find(string id)
        {
            return _buildings.Find(b => b.Id == id);
        }

        /// <summary>
        /// Placement is left to the rings; the catalog supplies only the building's angle, width
        /// and depth.
        /// </summary>
        public Plot PlotOf(SkillBuilding building, CityRings rings)
        {
            return rings.PlotOf(building.Angle, building.Width, building.Depth);
        }

        public static (float r, float g, float b) ParseColour(string colour)
        {
            if (!IsColour(colour))
            {
                throw new FormatException("'" + colour + "' is not a #RRGGBB colour.");
            }

            // Example: "#FF8000" parses to 0xFF8000, giving r = 255/255 = 1, g = 128/255 ≈ 0.502
            // and b = 0.
            var value = int.Parse(colour.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return ((value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
        }

        /// <summary>
        /// Requires '#' followed by exactly six characters that parse as hexadecimal: "#12345"
        /// fails on length, and "#GG0000" fails the parse.
        /// </summary>
        private static bool IsColour(string colour)
        {
            if (colour == null || colour.Length != 7 || colour[0] != '#')
            {
                return false;
            }

            return int.TryParse(colour.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);
        }
    }
}
