// The islands around the mainland, read from Content/archipelago.json.

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>One island of the ring of islands.</summary>
    public sealed class ArchipelagoIsland
    {
        public string Id { get; set; }
        public string NameKey { get; set; }

        /// <summary>The island's ring, counting out from the mainland, starting at one.</summary>
        public int Ring { get; set; }
        /// <summary>The island's theme, one of <see cref="ArchipelagoThemes.All"/>.</summary>
        public string Theme { get; set; }
        /// <summary>Where the island is, in degrees round the city.</summary>
        public float Angle { get; set; }
        /// <summary>The distance from the city's shelf's edge to the island's centre, in metres.</summary>
        public float Offshore { get; set; }

        /// <summary>Where the island's beach ends, in metres out from the island's centre.</summary>
        public float BeachEnd { get { return Coast + ArchipelagoCatalog.BeachWidth; } }
        /// <summary>Where the island's shelf ends, in metres out from the island's centre.</summary>
        public float ShelfEnd { get { return Coast + ArchipelagoCatalog.ShelfWidth; } }

        /// <summary>The coast: where the water ends and the beach begins, in metres out from the island's centre.</summary>
        public float Coast { get; set; }
        /// <summary>How far the island's hill rises, in metres.</summary>
        public float Hill { get; set; }
        /// <summary>How the island's shape rises to its peak.</summary>
        public float Power { get; set; } = 2.6f;
        /// <summary>How much the island's edge goes in and out, as a fraction of its size.</summary>
        public float Wobble { get; set; } = 0.12f;
        /// <summary>The colour of the island's grass.</summary>
        public string Ground { get; set; } = "#6BA34D";
        /// <summary>The island's seed.</summary>
        public int Seed { get; set; }
        public SkillBuildingGiver Keeper { get; set; }

        /// <summary>How far from its centre the island's shelf reaches, in metres.</summary>
        public double Reach { get { return ShelfEnd * Math.Pow(2.0, 0.5 - 1.0 / Power) * (1.0 + Wobble); } }

        /// <summary>How far from its centre the dry land reaches, in metres.</summary>
        public double LandReach { get { return Coast * Math.Pow(2.0, 0.5 - 1.0 / Power) * (1.0 + Wobble); } }

        /// <summary>The island's centre, in metres from the city's middle, once <see cref="ArchipelagoCatalog.Check"/> has been given the city.</summary>
        [JsonIgnore]
        public ValueTuple<double, double> Centre { get; internal set; }

        /// <summary>The island's centre for a city: found from the angle the island is at and the reach of the city's shelf.</summary>
        public ValueTuple<double, double> CentreOff(IslandLayout city)
        {
            // Offshore counts from the city shelf's edge, so moving the city's shelf out moves
            // every island out with it.
            return IslandLayout.PointAt(Angle, city.ShelfEnd + Offshore);
        }
    }

    /// <summary>One bridge, joining two islands of the same ring.</summary>
    public sealed class ArchipelagoBridge
    {
        public string From { get; set; }
        public string To { get; set; }
    }

    /// <summary>The railway: a loop of stations on one ring and the station the line from the city runs to.</summary>
    public sealed class ArchipelagoRailway
    {
        public string CityLine { get; set; }
        public List<string> Loop { get; set; } = new List<string>();
        public int Trains { get; set; } = 3;
        public float Speed { get; set; } = 18f;
        public float Stop { get; set; } = 14f;
    }

    /// <summary>The ferries.</summary>
    public sealed class ArchipelagoFerry
    {
        public List<string> Loop { get; set; } = new List<string>();
        public int Boats { get; set; } = 3;
        public float Speed { get; set; } = 16f;
        public float Stop { get; set; } = 14f;
    }

    /// <summary>One tunnel, joining islands of neighbouring rings.</summary>
    public sealed class ArchipelagoTunnel
    {
        public string From { get; set; }
        public string To { get; set; }
    }

    /// <summary>The themes an island may have.</summary>
    public static class ArchipelagoThemes
    {
        public static readonly string[] All = { "lighthouse", "castle", "observatory", "glacier", "volcano", "jungle", "reef", "farm", "desert", "future", "mine", "sequoia", "geyser", "bamboo", "terraces", "savanna", "mangrove", "ruins", "fossils", "bees", "pirates", "fishing", "shipyard", "atoll", "turtles", "whales", "seals", "ocean_lab", "salt", "sailing", "crystals", "caves", "metro", "ants", "meerkats", "chunnel", "lava_tubes", "glowworms", "cappadocia", "cenotes", "airport", "moai", "galapagos", "madagascar", "outback", "torii", "tulips", "komodo", "aurora", "saint_michel" };

        public static bool IsKnown(string theme)
        {
            return Array.IndexOf(All, theme) >= 0;
        }
    }

    /// <summary>The ring of islands around the mainland, and all there is between them.</summary>
    public sealed class ArchipelagoCatalog
    {
        /// <summary>How wide an island's beach is, in metres.</summary>
        public const float BeachWidth = 14f;
        /// <summary>How wide an island's shelf is, in metres: the sea floor from its coast out to its own edge.</summary>
        public const float ShelfWidth = 30f;
        /// <summary>Kept between two islands' shelves and between an island's shelf and the city's.</summary>
        public const float Gap = 4f;
        /// <summary>Kept between an island's land and the edge of the helicopter's range.</summary>
        public const float FlyingMargin = 6f;
        /// <summary>The longest a bridge is allowed.</summary>
        public const double MaxBridge = 200;
        /// <summary>The longest a tunnel is allowed.</summary>
        public const double MaxTunnel = 300;
        /// <summary>The longest a leg of the railway is allowed.</summary>
        public const double MaxViaduct = 420;
        /// <summary>The longest a leg of the ferries' journey is allowed.</summary>
        public const double MaxFerryLeg = 520;
        /// <summary>
        /// One shared instance with mutable lists, so whatever is added to it is seen everywhere
        /// Empty is used.
        /// </summary>
        public static readonly ArchipelagoCatalog Empty = new ArchipelagoCatalog();

        public int Version { get; set; }
        public List<ArchipelagoIsland> Islands { get; set; } = new List<ArchipelagoIsland>();
        public List<ArchipelagoBridge> Bridges { get; set; } = new List<ArchipelagoBridge>();
        public List<ArchipelagoTunnel> Tunnels { get; set; } = new List<ArchipelagoTunnel>();
        public ArchipelagoRailway Railway { get; set; }
        public ArchipelagoFerry Ferry { get; set; }

        public ArchipelagoIsland Find(string id)
        {
            foreach (ArchipelagoIsland island in Islands)
            {
                if (island.Id == id)
                {
                    return island;
                }
            }
            return null;
        }

        /// <summary>Proves every island is well formed and placed clear of the city, the walls and one another, that bridges join islands of one ring, and that the railway, ferries and tunnels are sound.</summary>
        public void Check(IslandLayout city)
        {
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            // Each island is checked alone and gets its centre here, before the pairwise overlap
            // test that reads Centre.
            foreach (ArchipelagoIsland island in Islands)
            {
                if (string.IsNullOrWhiteSpace(island.Id) || string.IsNullOrWhiteSpace(island.NameKey))
                {
                    throw new FormatException("An island needs an id and a name.");
                }
                if (!seen.Add(island.Id))
                {
                    throw new FormatException("Island '" + island.Id + "' is there twice.");
                }
                if (!ArchipelagoThemes.IsKnown(island.Theme))
                {
                    throw new FormatException("Island '" + island.Id + "' has an unknown theme '" + island.Theme + "'.");
                }
                if (island.Ring < 1)
                {
                    throw new FormatException("Island '" + island.Id + "' needs a ring (1 or more).");
                }
                // Written as !(x >= n) so a NaN coast or power fails as well.
                if (!(island.Coast >= 12f) || !(island.Power >= 2f) || island.Wobble < 0f || island.Wobble > 0.3f || island.Hill < 0f || island.Hill > island.Coast * 0.6f)
                {
                    throw new FormatException("Island '" + island.Id + "': coast of at least 12 m, power 2 or more, wobble 0..0.3 and a hill lower than 0.6 of its coast.");
                }
                // Called only for the throw it makes on a badly formed colour; the value it
                // returns is not kept.
                SkillBuildingCatalog.ParseColour(island.Ground);
                SkillBuildingGiver keeper = island.Keeper;
                if (keeper == null || string.IsNullOrWhiteSpace(keeper.Id) || string.IsNullOrWhiteSpace(keeper.NameKey) || string.IsNullOrWhiteSpace(keeper.Dialogue))
                {
                    throw new FormatException("Island '" + island.Id + "' needs a keeper with an id, a name and a dialogue.");
                }
                island.Centre = island.CentreOff(city);
                ValueTuple<double, double> centre = island.Centre;
                double x = centre.Item1;
                double z = centre.Item2;
                // The gap is measured from the island's widest reach, its shelf with wobble, to
                // the city shelf's edge, plus Gap.
                if (IslandLayout.Measure(x, z) - island.Reach < city.ShelfEnd + Gap)
                {
                    throw new FormatException("Island '" + island.Id + "' is too close to the city: its sea floor reaches the city's.");
                }
                // Measured per axis, so the helicopter's range is taken as a square, and only dry
                // land has to fit inside it.
                if (Math.Abs(x) + island.LandReach > city.FlyingRange - FlyingMargin || Math.Abs(z) + island.LandReach > city.FlyingRange - FlyingMargin)
                {
                    throw new FormatException("Island '" + island.Id + "' is beyond the helicopter's reach (" + city.FlyingRange + " m): move the world's walls out (island.json).");
                }
                // The whole reach, shelf included, has to stay inside the walls, also per axis.
                if (Math.Abs(x) + island.Reach > city.WallAt || Math.Abs(z) + island.Reach > city.WallAt)
                {
                    throw new FormatException("Island '" + island.Id + "' reaches the world's walls (" + city.WallAt + " m).");
                }
            }
            for (int i = 0; i < Islands.Count; i++)
            {
                for (int j = i + 1; j < Islands.Count; j++)
                {
                    ArchipelagoIsland a = Islands[i];
                    ArchipelagoIsland b = Islands[j];
                    // Every pair is tried once, so n islands take n(n−1)/2 tests.
                    if (Distance(a, b) < a.Reach + b.Reach + Gap)
                    {
                        throw new FormatException("Islands '" + a.Id + "' and '" + b.Id + "' overlap.");
                    }
                }
            }
            foreach (ArchipelagoBridge bridge in Bridges)
            {
                ArchipelagoIsland from = Find(bridge.From);
                ArchipelagoIsland to = Find(bridge.To);
                // Ids that match no island and a bridge from an island to itself are refused
                // alike.
                if (from == null || to == null || from == to)
                {
                    throw new FormatException("A bridge joins two different islands ('" + bridge.From + "' to '" + bridge.To + "').");
                }
                if (from.Ring != to.Ring)
                {
                    throw new FormatException("The bridge from '" + from.Id + "' to '" + to.Id + "' joins two rings.");
                }
                if (BridgeLength(from, to) > MaxBridge)
                {
                    throw new FormatException("The bridge from '" + from.Id + "' to '" + to.Id + "' would be too long.");
                }
            }
            // Railway and ferries may be left out; tunnels are always checked, and an empty list
            // passes.
            if (Railway != null)
            {
                CheckRailway();
            }
            if (Ferry != null)
            {
                CheckFerry();
            }
            CheckTunnels();
        }

        /// <summary>Each tunnel joins two islands of neighbouring rings, no longer than a tunnel should be, and each island has one tunnel at most.</summary>
        private void CheckTunnels()
        {
            HashSet<string> joined = new HashSet<string>(StringComparer.Ordinal);
            foreach (ArchipelagoTunnel tunnel in Tunnels)
            {
                ArchipelagoIsland from = Find(tunnel.From);
                ArchipelagoIsland to = Find(tunnel.To);
                if (from == null || to == null || from == to)
                {
                    throw new FormatException("A tunnel joins two different islands ('" + tunnel.From + "' to '" + tunnel.To + "').");
                }
                if (Math.Abs(from.Ring - to.Ring) != 1)
                {
                    throw new FormatException("The tunnel from '" + from.Id + "' to '" + to.Id + "' joins two neighbouring rings.");
                }
                if (BridgeLength(from, to) > MaxTunnel)
                {
                    throw new FormatException("The tunnel from '" + from.Id + "' to '" + to.Id + "' would be too long.");
                }
                // Both ends join the set, so two tunnels that share any island are refused, even
                // where the shared island is the start of one and the end of the other.
                if (!joined.Add(from.Id) || !joined.Add(to.Id))
                {
                    throw new FormatException("Only one tunnel reaches each island ('" + from.Id + "' to '" + to.Id + "').");
                }
            }
        }

        private void CheckRailway()
        {
            CheckRound(Railway.Loop, true, MaxViaduct, "railway");
            // A missing city line becomes "", which no checked island id can be, so it fails here.
            if (!Railway.Loop.Contains(Railway.CityLine ?? ""))
            {
                throw new FormatException("The line from the city runs to a station of the loop.");
            }
            if (Railway.Trains < 1 || !(Railway.Speed >= 4f) || Railway.Stop < 4f)
            {
                throw new FormatException("The railway needs a train, a speed of 4 m/s or more and stops of 4 s or more.");
            }
        }

        private void CheckFerry()
        {
            // Unlike the railway, the ferry loop may span rings; only the count of rings is
            // limited after.
            HashSet<int> rings = CheckRound(Ferry.Loop, false, MaxFerryLeg, "ferry");
            if (Ferry.Boats < 1 || !(Ferry.Speed >= 4f) || Ferry.Stop < 4f)
            {
                throw new FormatException("The ferries need a boat, a speed of 4 m/s or more and stops of 4 s or more.");
            }
            // Ring numbers need not sit next to each other; rings 1 and 3 together pass.
            if (rings.Count > 2)
            {
                throw new FormatException("The ferries call at islands of two rings at most.");
            }
        }

        /// <summary>Proves a loop of islands goes once round the city, anticlockwise, with every stop nearby, and reports the rings it calls at.</summary>
        private HashSet<int> CheckRound(List<string> ids, bool oneRing, double longest, string what)
        {
            List<ArchipelagoIsland> loop = new List<ArchipelagoIsland>();
            HashSet<int> rings = new HashSet<int>();
            foreach (string id in ids)
            {
                ArchipelagoIsland island = Find(id);
                if (island == null)
                {
                    throw new FormatException("The " + what + " calls at an island that is not there ('" + id + "').");
                }
                if (loop.Contains(island))
                {
                    throw new FormatException("The " + what + " calls at '" + id + "' twice.");
                }
                if (oneRing && loop.Count > 0 && island.Ring != loop[0].Ring)
                {
                    throw new FormatException("The " + what + "'s loop stays in one ring.");
                }
                loop.Add(island);
                rings.Add(island.Ring);
            }
            // Duplicates are refused above, so three stops means three different islands.
            if (loop.Count < 3)
            {
                throw new FormatException("The " + what + "'s loop needs three stops or more.");
            }
            double turned = 0;
            for (int i = 0; i < loop.Count; i++)
            {
                ArchipelagoIsland a = loop[i];
                ArchipelagoIsland b = loop[(i + 1) % loop.Count];
                // The turn from a to b folded into 0..360, so a negative % result is handled: from
                // 350° to 10° gives 20°.
                double step = ((b.Angle - a.Angle) % 360 + 360) % 360;
                // A zero step, two stops at one angle, is refused, and so is a step of 90° or
                // more; a single leg can never go backward.
                if (step <= 0 || step >= 90)
                {
                    throw new FormatException("From '" + a.Id + "' the " + what + " goes on anticlockwise to a nearby island, not to '" + b.Id + "'.");
                }
                turned += step;
                if (BridgeLength(a, b) > longest)
                {
                    throw new FormatException("The " + what + "'s leg from '" + a.Id + "' to '" + b.Id + "' would be too long.");
                }
            }
            // Every step lies strictly between 0 and 90, so the total is a whole multiple of 360
            // and this demands exactly one lap, e.g. four stops at 0, 90, 180, 270 fail since each
            // step is 90.
            if (Math.Abs(turned - 360) > 0.01)
            {
                throw new FormatException("The " + what + "'s loop goes once round the city.");
            }
            return rings;
        }

        /// <summary>The distance between two islands' centres, in metres.</summary>
        public static double Distance(ArchipelagoIsland a, ArchipelagoIsland b)
        {
            ValueTuple<double, double> first = a.Centre;
            double ax = first.Item1;
            double az = first.Item2;
            ValueTuple<double, double> second = b.Centre;
            double bx = second.Item1;
            double bz = second.Item2;
            return Math.Sqrt((ax - bx) * (ax - bx) + (az - bz) * (az - bz));
        }

        /// <summary>The length of a crossing between two islands: from one coast to the other, plus a little at each end.</summary>
        public static double BridgeLength(ArchipelagoIsland a, ArchipelagoIsland b)
        {
            // Uses coasts, not reaches: centres 100 m apart with 20 m coasts give 100 − 40 + 8 =
            // 68 m.
            return Distance(a, b) - a.Coast - b.Coast + 8.0;
        }
    }

    /// <summary>Reads the archipelago's content.</summary>
    public static class ArchipelagoLoader
    {
        public static ArchipelagoCatalog Load(string json, IslandLayout city)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new FormatException("The archipelago content is empty.");
            }
            ArchipelagoCatalog content = JsonConvert.DeserializeObject<ArchipelagoCatalog>(json, Persistence.SaveSerializer.Settings);
            if (content == null)
            {
                throw new FormatException("The archipelago content could not be read.");
            }
            // With no city given, a default layout is used, so islands are still placed and
            // checked.
            content.Check(city ?? new IslandLayout());
            return content;
        }
    }
}
