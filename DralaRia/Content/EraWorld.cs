using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRia.Content
{
    /// <summary>One of the places a time trip can land.</summary>
    public sealed class EraWorld
    {
        public string Id { get; set; }
        public string NameKey { get; set; }

        /// <summary>One of EraThemes.All.</summary>
        public string Theme { get; set; }

        /// <summary>The world's plot; no two worlds share one.</summary>
        public int Slot { get; set; }

        /// <summary>The year of one of this world's own time trips.</summary>
        public int HomeYear { get; set; }

        /// <summary>The ground colour, as #rrggbb.</summary>
        public string Ground { get; set; } = "#8DBF5A";

        /// <summary>Who is at home there.</summary>
        public SkillBuildingGiver Guide { get; set; }

        /// <summary>The other people of the world.</summary>
        public List<SkillBuildingGiver> Folk { get; set; } = new List<SkillBuildingGiver>();

        /// <summary>
        /// This repeats EraWorldCatalog.LocationPrefix as a literal, so the two strings must stay
        /// the same.
        /// </summary>
        public string LocationId => "location.era." + Id;
    }

    /// <summary>The themes a world of the past may have.</summary>
    public static class EraThemes
    {
        /// <summary>Every known theme.</summary>
        public static readonly string[] All = { "prehistory", "egypt", "greece", "rome", "medieval", "al_andalus", "palos_1492", "industrial", "syracuse", "florence", "alexandria", "silk_road", "south_pole", "paris_1874", "vienna_mozart", "london_1851", "dinosaurs", "young_earth", "mainz_1455", "madrid_1605", "venice_1609", "paris_1895", "london_1928", "athens_1896", "tenochtitlan", "london_1843", "athens_agora", "epidaurus", "sardis", "india_chess", "segovia", "ostia", "toledo_1283", "lyon_1804", "cadiz_1812", "vienna_1847", "scutari_1854", "london_1868", "space_station", "mars", "medina_1504", "chengdu_1024", "strasbourg_1604", "niepce_1826", "salamanca_1254", "glasgow_1765", "memphis", "moon_base", "lyon_1894" };

        /// <summary>
        /// The match is exact and case-sensitive, and null is never known.
        /// </summary>
        public static bool IsKnown(string theme) => Array.IndexOf(All, theme) >= 0;
    }

    public sealed class EraWorldCatalog
    {
        /// <summary>The places built into the game: no catalogue world may use these ids.</summary>
        public static readonly string[] BuiltInWorlds = { "present", "old_west" };

        /// <summary>
        /// This is one shared instance, and its Worlds list is mutable.
        /// </summary>
        public static readonly EraWorldCatalog Empty = new EraWorldCatalog();

        /// <summary>The prefix of every world's location id.</summary>
        public const string LocationPrefix = "location.era.";

        public int Version { get; set; }
        public List<EraWorld> Worlds { get; set; } = new List<EraWorld>();

        /// <summary>
        /// This is a linear search with ordinal equality, and it returns the first world with that
        /// id, or null.
        /// </summary>
        public EraWorld Find(string id)
        {
            foreach (var world in Worlds)
            {
                if (world.Id == id)
                {
                    return world;
                }
            }

            return null;
        }

        /// <summary>
        /// The checks run in order and throw on the first fault, so later worlds go unchecked after
        /// an error.
        /// </summary>
        public void Check(TimeTripCatalog trips)
        {
            var ids = new HashSet<string>(StringComparer.Ordinal);
            var slots = new HashSet<int>();
            foreach (var world in Worlds)
            {
                if (string.IsNullOrWhiteSpace(world.Id) || string.IsNullOrWhiteSpace(world.NameKey))
                {
                    throw new FormatException("A world of the past needs an id and a name.");
                }

                // A world that takes a built-in id reports the same message as a repeated id.
                if (Array.IndexOf(BuiltInWorlds, world.Id) >= 0 || !ids.Add(world.Id))
                {
                    throw new FormatException("World '" + world.Id + "' is there twice.");
                }

                if (!EraThemes.IsKnown(world.Theme))
                {
                    throw new FormatException("World '" + world.Id + "' has an unknown theme '" + world.Theme + "'.");
                }

                // Slots must be 0 or more and unique, and the set is shared across all worlds.
                if (world.Slot < 0 || !slots.Add(world.Slot))
                {
                    throw new FormatException(string.Format("World '{0}' needs a plot of its own (slot {1}).", world.Id, world.Slot));
                }

                // Only the exception matters here: the parsed colour is discarded and the call
                // serves as validation.
                SkillBuildingCatalog.ParseColour(world.Ground);
                // CheckPerson rejects a null Guide, so every world must have one. A null Folk list
                // would throw NullReferenceException on the next line.
                CheckPerson(world, world.Guide);
                foreach (var person in world.Folk)
                {
                    CheckPerson(world, person);
                }

                // The home year must be a trip that goes to this world. Only checked when
                // the trips are given.
                if (trips != null)
                {
                    // When trips is null, HomeYear is not checked at all.
                    var home = trips.ForYear(world.HomeYear);
                    if (home == null || home.World != world.Id)
                    {
                        throw new FormatException(string.Format("World '{0}': its home year {1} must be one of its own trips.", world.Id, world.HomeYear));
                    }
                }
            }

            // And a trip to a world nobody builds is a door that opens nowhere.
            if (trips == null)
            {
                return;
            }

            // The ids set is complete only after the loop above, which is why this pass runs on
            // its own afterwards.
            foreach (var trip in trips.Trips)
            {
                if (Array.IndexOf(BuiltInWorlds, trip.World) < 0 && !ids.Contains(trip.World))
                {
                    throw new FormatException("Time trip '" + trip.Id + "' goes to a world nobody builds ('" + trip.World + "').");
                }
            }
        }

        private static void CheckPerson(EraWorld world, SkillBuildingGiver person)
        {
            if (person == null || string.IsNullOrWhiteSpace(person.Id) || string.IsNullOrWhiteSpace(person.NameKey)
                || string.IsNullOrWhiteSpace(person.Dialogue))
            {
                throw new FormatException("World '" + world.Id + "': everyone there needs an id, a name and a dialogue.");
            }
        }
    }
}
