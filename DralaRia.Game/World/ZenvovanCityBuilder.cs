/*
 * Builds the terrain, shoreline and wildlife of the archipelago around the city.
 * `BuildArchipelagoIsland` registers an island's shape with the sea, then runs the per-island
 * steps (ground, jetty, helipad, keeper, theme, discovery zone), timing each one through
 * `LoadTimes`. Ground height comes from `IslandHeight`, which shapes a hill by theme inside the
 * coast and falls back to the shared beach and shelf curve outside it. `IslandGroundMesh` samples
 * that height on a grid into a faceted render mesh with land, rock and sand submeshes, plus a
 * smooth collider mesh. `GroundAt` answers height queries from `_builtIslands` first, then from
 * the mainland shape held by `_sea`; wandering animals use it to follow the ground.
 */
using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using UnityEngine;
using UnityEngine.Rendering;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Animals;
using DralaRia.Game.Characters;
using DralaRia.Game.Sky;
using DralaRia.Game.Vehicles;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Builds the playable ZenvovanCity and the islands around it from code.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        private const string ArchipelagoResource = "ZenvovanContent/archipelago";
        /// <summary>
        /// Spacing in world units between height samples of every archipelago island's ground grid;
        /// halving it roughly quadruples the vertex count of each island mesh.
        /// </summary>
        private const float IslandGridStep = 3f;
        private const float SeaFloorY = -8.1f;
        private const float JettyLength = 22f;
        private const float JettyDeckY = 0.45f;
        private TimeMachine _cityTimeMachine;
        private readonly TimeWorlds _timeWorlds;
        private const int PresentYear = 2026;
        private TimeTravelShow _cityTimeShow;
        private const string BuildingMissionsResource = "ZenvovanContent/building_missions";
        private BuildingMissionCatalog _buildingMissions;
        private const int BuriedPerIsland = 3;
        private const string EraWorldsResource = "ZenvovanContent/era_worlds";
        private const float EraEdge = 115f;
        private const int EraPlotsPerRow = 6;
        private const float EraPlotSpacing = 800f;
        private const float EraWaterDepth = 0.6f;
        private const float EraWaterSurface = -0.22f;
        private const float FerryLength = 16f;
        private const float FerryAlongside = 4.3f;
        private const float StageLength = 16f;
        private const float StageWidth = 3f;
        private const float MinePierPast = 22f;
        private FerryPlan _ferry;
        private const string FarmId = "location.farm";
        private const string GardenResource = "ZenvovanContent/garden";
        private const float CityGateRadius = 330f;
        private const float JettyDeck = 0.25f;
        private const float JettyWidth = 3f;
        private const string HarbourId = "location.harbour";
        private const float HomeHalfStretch = 7f;
        private const string InteriorThemesResource = "ZenvovanContent/interior_themes";
        private InteriorDecor _interiorDecor;
        private InteriorThemeCatalog _interiorThemes;
        private const float InteriorSpacing = 80f;
        private int _interiors;
        /// <summary>
        /// World height of the sea surface; the foam rings, the turtle and the dolphins are placed
        /// at this height.
        /// </summary>
        private const float SeaLevel = -0.6f;
        private const float SeaBeyondReach = 300f;
        private const float GridStep = 4f;
        private Sea _sea;
        private const float AtollLagoon = 0.45f;
        private const float TerraceStep = 1.5f;
        private const float InnerRing = 42f;
        private const float OuterRing = 74f;
        private const float SmallBayStep = 2.1f;
        private const float LargeBayStep = 3f;
        private Dictionary<string, Vector3> _bays;
        private const string ShelterBeside = "location.farm";
        private const float RailOnGround = 0.3f;
        private const float RailOnViaduct = 13.6f;
        private const float BoatClearance = 12.5f;
        private const float RailGradient = 0.1f;
        private const float PlatformLength = 30f;
        private const float PlatformAside = 3f;
        private const float PlatformWidth = 3f;
        private const float PlatformRise = 0.55f;
        private const float RailStep = 3f;
        private RailwayPlan _railway;
        private const float TrainLength = 28.6f;
        private Vector3? _cityStationAt;
        private TrainRun.Car[] _lastCars;
        private Seat[] _lastSeats;
        private Transform[] _lastWheels;
        private const int SecretsPerPlace = 3;
        private const float SecretReach = 1.5f;
        private const float SecretClearOfBoats = 14f;
        private const float ShowcaseAcross = 4.7f;
        private const float ShowcaseOut = 0.6f;
        private const string ObservatoryId = "location.observatory";
        private const string SkyResource = "ZenvovanContent/sky";
        private DayCycle _dayCycle;
        private Light _sun;
        private const string SportsCentreId = "location.sports_centre";
        private const string SportsResource = "ZenvovanContent/sports";
        private const float PitchLength = 20f;
        private const float PitchWidth = 11f;
        private const float SprintLength = 25f;
        private const string IslandResource = "ZenvovanContent/island";
        private const string CityRingsResource = "ZenvovanContent/city_rings";
        private const string SkillBuildingsResource = "ZenvovanContent/skill_buildings";
        private const float CoastMargin = 12f;
        private const float TubeWidth = 4.2f;
        private const float TubeHeight = 3.4f;
        private const float TubeWall = 0.3f;
        private const float TubeStep = 2f;
        private const float TubeClimb = 0.36f;
        private const float PortalInland = 5f;

        private readonly GameContext _context;
        private readonly GreyboxPalette _palette;
        private readonly ArtLibrary _art;
        private readonly LandmarkBuilder _landmarks;
        private Transform _root;
        private WindSway _wind;
        private LivelyProps _lively;
        private VehicleBuilder _vehicles;
        private StreetFurniture _furniture;
        private FarWorlds _farWorlds;
        private const float FarWorldHalf = 260f;
        private const float ExpectedParts = 160f;
        private int _parts;

        // ---------------------------------------------------------------- Animals

        private void BuildWildlife()
        {
            // An empty catalog returns before anything is built, so no Wildlife group is created
            // either.
            AnimalCatalog catalog = AnimalAlbum.LoadCatalog(_context);
            if (catalog.Animals.Count == 0) return;

            // A shape matching the main island's coast, beach end and shelf end, with power 6, no
            // wobble and seed 0; it is used only to find the ground height for the crabs below.
            IslandShape coast = new IslandShape(
                Vector3.zero, _island.Coast, _island.BeachEnd, _island.ShelfEnd, 6f, 0f, 0);
            float cityRim = (_rings.ThirdRingFront + 11f + _rings.OuterRoad - _rings.RoadTile / 2f) / 2f;
            Transform wildlife = Shapes.Group("Wildlife", _root, Vector3.zero).transform;

            // The three trailing numbers are the wander radius, the speed and the photo reach, in
            // the order the Animal helper takes them.
            Animal(catalog, "animal.rabbit", wildlife, AnimalMotion.Wander,
                OnSquare(18f, cityRim), 3.5f, 1.4f, 5f);
            Animal(catalog, "animal.rabbit", wildlife, AnimalMotion.Wander,
                OnSquare(198f, cityRim), 3.5f, 1.4f, 5f);
            Animal(catalog, "animal.hedgehog", wildlife, AnimalMotion.Wander,
                OnSquare(108f, cityRim), 2.5f, 0.35f, 4f);
            Animal(catalog, "animal.squirrel", wildlife, AnimalMotion.Wander,
                OnSquare(288f, cityRim), 3f, 1.8f, 5f);

            // Butterflies at three bearings on the same rim, lifted 1.3 units so they flutter
            // above the ground.
            foreach (float bearing in new[] { 54f, 162f, 342f })
            {
                Animal(catalog, "animal.butterfly", wildlife, AnimalMotion.Flutter,
                    OnSquare(bearing, cityRim) + Vector3.up * 1.3f, 2.5f, 1.2f, 4f);
            }

            // Crabs on the shore just past the coast line.
            foreach (float degrees in new[] { 205f, 318f })
            {
                // Four units past the coast line, so the crabs sit on the beach rather than on the
                // grass.
                Vector3 shore = OnIsland(degrees, _island.Coast + 4f);
                // The sample point starts at y = 0, so its height must be set from the coast
                // shape; otherwise a crab could float above or sink into the beach slope.
                shore.y = GroundHeight(coast, shore.x, shore.z);
                Animal(catalog, "animal.crab", wildlife, AnimalMotion.Wander,
                    shore, 1.2f, 0.5f, 4f);
            }

            // Gulls circle over the coast and the harbour.
            Animal(catalog, "animal.seagull", wildlife, AnimalMotion.Soar,
                OnIsland(SeaBeyondReach, _island.Coast + 8f) + Vector3.up * 7f, 9f, 5f, 12f);
            // The second gull circles a point 6 degrees round from the harbour bearing, 6 units
            // past the beach end and 6 units up.
            Animal(catalog, "animal.seagull", wildlife, AnimalMotion.Soar,
                OnIsland(_island.HarbourAngle + 6f, _island.BeachEnd + 6f) + Vector3.up * 6f, 7f, 4.5f, 11f);

            // A turtle swims at the sea surface.
            Animal(catalog, "animal.turtle", wildlife, AnimalMotion.Swim,
                OnIsland(322f, _island.BeachEnd + 10f) + Vector3.up * SeaLevel,
                5f, 0.8f, 9f);

            // Two dolphins out past the harbour, sharing one centre.
            Vector3 shoal = OnIsland(_island.HarbourAngle, _island.BeachEnd + 30f) + Vector3.up * SeaLevel;
            // Both dolphins share the shoal centre but use different radii and speeds, so their
            // paths do not overlap in step.
            Animal(catalog, "animal.dolphin", wildlife, AnimalMotion.Leap, shoal, 9f, 4f, 16f);
            Animal(catalog, "animal.dolphin", wildlife, AnimalMotion.Leap, shoal, 11f, 4.6f, 16f);
        }

        /// <summary>Adds one enriched wild animal, if the catalog holds it.</summary>
        private void Animal(AnimalCatalog catalog, string id, Transform parent,
            AnimalMotion motion, Vector3 centre, float radius, float speed, float photoReach)
        {
            // An id missing from the catalog is skipped without an error, so removing an animal
            // from content never breaks the build.
            WildAnimal animal = catalog.Find(id);
            if (animal is null) return;

            // The group is placed at the animal's centre, and IslandAnimal receives that same
            // centre as the point it moves around.
            GameObject go = Shapes.Group(id, parent, centre);
            go.AddComponent<IslandAnimal>().Init(
                _context, animal, catalog, motion, centre, radius, speed, photoReach);

            // Only wandering animals whose object carries an AreaWanderer get a ground function;
            // flying and swimming motions keep the height they were given.
            if (motion == AnimalMotion.Wander && go.TryGetComponent(out AreaWanderer wander))
            {
                // The method group is handed over, so every later height query goes through
                // GroundAt, covering the islands as well as the mainland.
                wander.Ground = GroundAt;  // Wanderers follow the height of the ground.
            }
        }

        /// <summary>A compass bearing laid out around a square of the given size.</summary>
        private static Vector3 OnSquare(float degrees, float size)
        {
            // Angles run from +x toward +z in the ground plane.
            float radians = degrees * Mathf.Deg2Rad;
            float cos = Mathf.Cos(radians);
            float sin = Mathf.Sin(radians);
            // Dividing by the larger of |cos| and |sin| pushes the unit direction out to the edge
            // of a square with half-width size. For example, at 0° the point is (size, 0, 0), and
            // at 45° it is the corner (size, 0, size).
            float scale = size / Mathf.Max(Mathf.Abs(cos), Mathf.Abs(sin));
            return new Vector3(cos * scale, 0f, sin * scale);
        }

        private void BuildSeaFloor()
        {
            float reach = _island.SeaReach;
            // A cube 1 unit thick centred at -8.6, so its top face lies at -8.1. It spans twice
            // the sea reach on each side and is tinted 35% of the way from sand toward sea blue.
            Shapes.Solid(PrimitiveType.Cube, "SeaFloor", _root, new Vector3(0f, -8.6f, 0f),
                new Vector3(2f * reach, 1f, 2f * reach),
                _palette.Get(Color.Lerp(Sand, SeaBlue, 0.35f), false));
        }

        /// <summary>The height of the ground at a point, on an island's shelf or the mainland's.</summary>
        private float GroundAt(float x, float z)
        {
            // The first island whose shelf contains the point wins, so where shelves overlap, the
            // order of _builtIslands decides the height.
            foreach (BuiltIsland island in _builtIslands)
            {
                if (island.Shape.Measure(x, z) < island.Shape.ShelfEnd)
                {
                    return IslandHeight(island, x, z);
                }
            }

            // Before the sea exists there is no mainland shape to ask, so flat ground at 0 is
            // returned.
            if (_sea == null)
            {
                return 0f;
            }

            return GroundHeight(_sea.Island, x, z);
        }

        /// <summary>
        /// Keeps x and z and replaces y with the ground height there.
        /// </summary>
        private Vector3 OnGround(Vector3 point)
        {
            return new Vector3(point.x, GroundAt(point.x, point.z), point.z);
        }

        private static BuiltIsland ShapeOf(Transform group, ArchipelagoIsland data)
        {
            (double east, double north) = data.Centre;
            // The content's east and north coordinates become world x and z.
            Vector3 centre = new Vector3((float)east, 0f, (float)north);

            // ToCity is the unit direction from the island toward the world origin. An island
            // centred exactly at the origin would get a zero vector here.
            return new BuiltIsland
            {
                Data = data,
                Centre = centre,
                ToCity = (-centre).normalized,
                Shape = new IslandShape(centre, data.Coast, data.BeachEnd, data.ShelfEnd,
                    data.Power, data.Wobble, data.Seed),
                Root = Shapes.Group("Island_" + Short(data.Id), group, Vector3.zero).transform,
            };
        }

        private void BuildArchipelagoIsland(BuiltIsland island)
        {
            ArchipelagoIsland data = island.Data;
            Vector3 centre = island.Centre;
            // The shape is added to the sea before any building, so the sea already knows this
            // island when the later steps run.
            _sea?.AddIsland(island.Shape);

            using (LoadTimes.Measure("island.IslandGround"))
            {
                IslandGround(island);
            }

            using (LoadTimes.Measure("island.IslandJetty"))
            {
                IslandJetty(island);
            }

            using (LoadTimes.Measure("island.IslandHelipad"))
            {
                IslandHelipad(island);
            }

            using (LoadTimes.Measure("island.IslandKeeper"))
            {
                IslandKeeper(island);
            }

            using (LoadTimes.Measure("island.BuildIslandTheme"))
            {
                BuildIslandTheme(island);
            }

            string name = _context.Text.Get(data.NameKey);
            // A square footprint a little wider than the island's diameter, widened further by its
            // wobble. For example, coast 40 and wobble 0.1 give 2.2 × 40 × 1.1 = 96.8.
            float span = 2.2f * data.Coast * (1f + data.Wobble);

            using (LoadTimes.Measure("island.Discovery"))
            {
                // The discovery box is centred 2 units below sea level at the island centre and is
                // 40 units tall, so it reaches from below the beach to well above the land.
                Discovery(island.Root, data.Id, data.NameKey, centre + Vector3.up * -2f,
                    new Vector3(span, 40f, span));
            }

            _context.Log.Info($"Archipelago: {name} at ({centre.x:0}, {centre.z:0}).");
        }

        private static Vector3 Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }

        /// <summary>The last part of a dotted id.</summary>
        private static string Short(string id)
        {
            // LastIndexOf returns -1 when there is no dot, so the whole id is returned unchanged.
            return id.Substring(id.LastIndexOf('.') + 1);
        }

        /// <summary>The height of an island's ground, shaped by its theme inside the coast.</summary>
        private static float IslandHeight(BuiltIsland island, float x, float z)
        {
            IslandShape shape = island.Shape;
            float distance = shape.Measure(x, z);
            // Beyond the coast, every theme shares the same beach and shelf fall-off, so
            // neighbouring islands meet the sea floor alike.
            if (distance > shape.Coast)
            {
                return GroundHeight(shape, x, z);
            }

            // u is 0 at the centre and 1 at the coast line.
            float u = distance / shape.Coast;
            switch (island.Theme)
            {
                case "volcano":
                {
                    float top = VolcanoTop(island);
                    // The outer tenth inside the coast stays flat at 0 as a shore strip.
                    if (u > 0.9f)
                    {
                        return 0f;
                    }

                    if (u > 0.2f)
                    {
                        // Between u = 0.9 and u = 0.2 the slope rises with power 1.25, reaching
                        // exactly the top height at u = 0.2, where the crater takes over.
                        return top * Mathf.Pow((0.9f - u) / 0.7f, 1.25f);
                    }

                    // The crater sinks into the summit.
                    float crater = Mathf.InverseLerp(0.2f, 0.08f, u);
                    return top - 5f * crater * crater * (3f - 2f * crater);
                }
                case "desert":
                {
                    // A product of a sine and a cosine with slanted frequencies, so the dune
                    // ridges run across the island rather than along an axis.
                    float dunes = Mathf.Sin(x * 0.21f + z * 0.07f) * Mathf.Cos(z * 0.17f - x * 0.05f);
                    // The dune height of up to 1.2 units is full at u of 0.6 or less and fades to
                    // nothing at u = 0.85, which keeps the beach smooth.
                    return Hill(island, u) + 1.2f * Mathf.Abs(dunes) * Mathf.Clamp01((0.85f - u) / 0.25f);
                }
                case "terraces":
                    // The plain hill is computed first and then stepped into terraces.
                    return TerracedHill(Hill(island, u));
                case "atoll":
                    return AtollHeight(island, u);
                case "cenotes":
                    return CenoteHeight(island, u);
                default:
                    return Hill(island, u);
            }
        }

        private static float Hill(BuiltIsland island, float u)
        {
            float plateau = Plateau(island.Theme);
            // t is 0 at u = 0.75 and reaches 1 at the theme's plateau radius; the plateau must
            // stay below 0.75 or the division breaks. For example, plateau 0.35 and u = 0.55 give
            // t = 0.5, and the smoothstep then gives half the hill height.
            float t = Mathf.Clamp01((0.75f - u) / (0.75f - plateau));
            return island.Data.Hill * t * t * (3f - 2f * t);
        }

        /// <summary>How far out from the centre an island of this theme stays flat on top.</summary>
        private static float Plateau(string theme)
        {
            // A value is the fraction of the coast radius that stays at full hill height; any
            // theme not listed gets 0.18.
            return theme switch
            {
                "castle" => 0.46f,
                "observatory" => 0.3f,
                "farm" => 0.35f,
                "reef" => 0.3f,
                "lighthouse" => 0.22f,
                "mine" => 0.1f,
                "geyser" => 0.3f,
                "bamboo" => 0.26f,
                "terraces" => 0.08f,
                "savanna" => 0.4f,
                "mangrove" => 0.4f,
                "ruins" => 0.34f,
                "fossils" => 0.32f,
                "bees" => 0.4f,
                "pirates" => 0.3f,
                "fishing" => 0.4f,
                "shipyard" => 0.42f,
                "turtles" => 0.4f,
                "whales" => 0.24f,
                "seals" => 0.3f,
                "ocean_lab" => 0.4f,
                "salt" => 0.55f,
                "sailing" => 0.36f,
                "crystals" => 0.32f,
                "caves" => 0.32f,
                "ants" => 0.22f,
                "glowworms" => 0.32f,
                "chunnel" => 0.2f,
                "cappadocia" => 0.5f,
                "cenotes" => 0.42f,
                "meerkats" => 0.4f,
                "moai" => 0.25f,
                "galapagos" => 0.3f,
                "madagascar" => 0.5f,
                "torii" => 0.3f,
                "komodo" => 0.2f,
                "aurora" => 0.4f,
                "saint_michel" => 0.12f,
                _ => 0.18f,
            };
        }

        private static float VolcanoTop(BuiltIsland island)
        {
            // The summit height scales with island size; for example, coast 50 gives a top at 21
            // units.
            return island.Coast * 0.42f;
        }

        private void IslandGround(BuiltIsland island)
        {
            IslandShape shape = island.Shape;
            Mesh collider = island.ColliderMesh;
            // A ground mesh built earlier is reused along with its stored collider mesh; otherwise
            // both meshes are built here, and the out parameter replaces the stored collider.
            Mesh mesh = island.GroundMesh ?? IslandGroundMesh(island, out collider);

            GameObject ground = new GameObject("Ground");
            ground.transform.SetParent(island.Root, false);
            ground.AddComponent<MeshFilter>().sharedMesh = mesh;

            Color land = ColourOf(island.Data.Ground);
            Color rock = RockColour(island.Theme);
            // Volcanic themes get a dark beach and icy themes a pale one; every other theme uses
            // sand.
            Color beach = island.Theme == "volcano" || island.Theme == "lava_tubes"
                ? new Color(0.36f, 0.34f, 0.33f)
                : island.Theme == "glacier" || island.Theme == "aurora"
                    ? new Color(0.86f, 0.9f, 0.93f)
                    : Sand;

            using (LoadTimes.Measure("island.GroundMaterials"))
            {
                // The material order must match the submesh order from IslandGroundMesh: 0 is
                // land, 1 is rock, 2 is sand.
                ground.AddComponent<MeshRenderer>().sharedMaterials = new[]
                {
                    _palette.Ground(land), _palette.Ground(rock), _palette.Ground(beach),
                };
            }

            using (LoadTimes.Measure("island.GroundCollider"))
            {
                ground.AddComponent<MeshCollider>().sharedMesh = collider;
            }

            GameObject foam = new GameObject("Foam");
            foam.transform.SetParent(island.Root, false);
            // Placed 0.03 above the sea surface so the ring shows on top of the water instead of
            // flickering into it.
            foam.transform.localPosition = new Vector3(0f, SeaLevel + 0.03f, 0f);
            foam.AddComponent<MeshFilter>().sharedMesh = FoamRing(shape, WaterlineSize(shape));
            foam.AddComponent<MeshRenderer>().sharedMaterial = _palette.Get(new Color(0.92f, 0.97f, 1f), false);
            // The last argument grows by 0.1 per seed step, so each island's swell setting differs
            // with its seed.
            foam.AddComponent<SeaSwell>().Init(0.05f, 0.7f, 0.4f + island.Data.Seed * 0.1f);
        }

        /// <summary>
        /// The island's ground as a grid of faceted triangles, sorted into land, rock and sand,
        /// and a smooth shared-corner mesh for its collider. Cells lying wholly on the sea floor
        /// are left out.
        /// </summary>
        private static Mesh IslandGroundMesh(BuiltIsland island, out Mesh collider)
        {
            IslandShape shape = island.Shape;
            // Reach is rounded up to a whole number of grid steps so the grid edges fall on sample
            // points. For example, reach 100 and step 3 give half 102, then 68 cells and 69 × 69
            // samples.
            float half = Mathf.Ceil((float)island.Data.Reach / IslandGridStep) * IslandGridStep;
            int cells = Mathf.RoundToInt(2f * half / IslandGridStep);
            Vector3 origin = new Vector3(island.Centre.x - half, 0f, island.Centre.z - half);

            // Every height is sampled once here, so IslandHeight runs (cells + 1)² times, not once
            // per triangle corner.
            float[,] heights = new float[cells + 1, cells + 1];
            for (int i = 0; i <= cells; i++)
            {
                for (int j = 0; j <= cells; j++)
                {
                    heights[i, j] = IslandHeight(island, origin.x + i * IslandGridStep, origin.z + j * IslandGridStep);
                }
            }

            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> land = new List<int>();
            List<int> rock = new List<int>();
            List<int> sand = new List<int>();

            // -1 marks a corner that is not yet in the collider's vertex list; SolidCorner fills
            // it in on first use, so neighbouring collider triangles share vertices.
            int[,] cornerIndex = new int[cells + 1, cells + 1];
            for (int i = 0; i <= cells; i++)
            {
                for (int j = 0; j <= cells; j++)
                {
                    cornerIndex[i, j] = -1;
                }
            }

            List<Vector3> solidCorners = new List<Vector3>();
            List<int> solid = new List<int>();

            Vector3 Corner(int x, int z)
            {
                return new Vector3(origin.x + x * IslandGridStep, heights[x, z], origin.z + z * IslandGridStep);
            }

            int SolidCorner(int x, int z)
            {
                if (cornerIndex[x, z] >= 0)
                {
                    return cornerIndex[x, z];
                }

                cornerIndex[x, z] = solidCorners.Count;
                solidCorners.Add(Corner(x, z));
                return cornerIndex[x, z];
            }

            // Winding is made to match AddTriangle: whenever the cross product points down, two
            // corners are swapped, so both meshes face upward.
            void AddSolid(int x1, int z1, int x2, int z2, int x3, int z3)
            {
                int first = SolidCorner(x1, z1);
                int second = SolidCorner(x2, z2);
                int third = SolidCorner(x3, z3);
                if (Vector3.Cross(solidCorners[second] - solidCorners[first],
                        solidCorners[third] - solidCorners[first]).y < 0f)
                {
                    (second, third) = (third, second);
                }

                solid.Add(first);
                solid.Add(second);
                solid.Add(third);
            }

            // Each render triangle gets its own three vertices and one flat normal, which gives
            // the faceted look. This needs six vertices per cell, where the collider needs about
            // one.
            void AddTriangle(Vector3 first, Vector3 second, Vector3 third)
            {
                Vector3 normal = Vector3.Cross(second - first, third - first).normalized;
                if (normal.y < 0f)
                {
                    (second, third) = (third, second);
                    normal = -normal;
                }

                Vector3 middle = (first + second + third) / 3f;
                // A triangle whose centre is well inside the coast and above the waterline counts
                // as land, or as rock when the normal's y is below 0.8 (steeper than about 37°);
                // everything else is sand.
                List<int> target = shape.Measure(middle.x, middle.z) < shape.Coast - 0.5f && middle.y > -0.05f
                    ? (normal.y < 0.8f ? rock : land)
                    : sand;

                int start = vertices.Count;
                vertices.Add(first);
                vertices.Add(second);
                vertices.Add(third);
                normals.Add(normal);
                normals.Add(normal);
                normals.Add(normal);
                // UVs are world x and z divided by 32, so the texture repeats every 32 units and
                // lines up across neighbouring cells and islands.
                uvs.Add(new Vector2(first.x, first.z) / 32f);
                uvs.Add(new Vector2(second.x, second.z) / 32f);
                uvs.Add(new Vector2(third.x, third.z) / 32f);
                target.Add(start);
                target.Add(start + 1);
                target.Add(start + 2);
            }

            for (int x = 0; x < cells; x++)
            {
                for (int z = 0; z < cells; z++)
                {
                    Vector3 p00 = Corner(x, z);
                    Vector3 p01 = Corner(x, z + 1);
                    Vector3 p11 = Corner(x + 1, z + 1);
                    Vector3 p10 = Corner(x + 1, z);
                    // Cells with all four corners near the sea floor top (-8.1) are dropped from
                    // both meshes, since the sea floor cube already covers them.
                    if (p00.y < -7.9f && p01.y < -7.9f && p11.y < -7.9f && p10.y < -7.9f)
                    {
                        continue;
                    }

                    // The diagonal alternates so the facets do not all lean one way.
                    if ((x + z) % 2 == 0)
                    {
                        AddTriangle(p00, p01, p11);
                        AddTriangle(p00, p11, p10);
                        AddSolid(x, z, x, z + 1, x + 1, z + 1);
                        AddSolid(x, z, x + 1, z + 1, x + 1, z);
                    }
                    else
                    {
                        AddTriangle(p00, p01, p10);
                        AddTriangle(p01, p11, p10);
                        AddSolid(x, z, x, z + 1, x + 1, z);
                        AddSolid(x, z + 1, x + 1, z + 1, x + 1, z);
                    }
                }
            }

            // 32-bit indices are needed because 16-bit ones cap at 65,535 vertices; a 110 × 110
            // cell grid already needs 72,600 render vertices.
            collider = new Mesh
            {
                name = "IslandCollider_" + Short(island.Data.Id),
                indexFormat = IndexFormat.UInt32,
            };
            collider.SetVertices(solidCorners);
            collider.SetTriangles(solid, 0);
            collider.RecalculateBounds();

            Mesh mesh = new Mesh
            {
                name = "Island_" + Short(island.Data.Id),
                indexFormat = IndexFormat.UInt32,
            };
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uvs);
            mesh.subMeshCount = 3;
            mesh.SetTriangles(land, 0);
            mesh.SetTriangles(rock, 1);
            mesh.SetTriangles(sand, 2);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Collects the instance ids on the calling thread, then bakes every mesh for non-convex
        /// collision across worker threads with Physics.BakeMesh. Assigning these meshes to
        /// MeshColliders afterwards can then reuse the baked data instead of baking each one on the
        /// main thread.
        /// </summary>
        private static void BakeColliders(List<Mesh> meshes)
        {
            int[] ids = new int[meshes.Count];
            for (int i = 0; i < meshes.Count; i += 1)
            {
                ids[i] = meshes[i].GetInstanceID();
            }

            System.Threading.Tasks.Parallel.For(0, ids.Length, i => Physics.BakeMesh(ids[i], false));
        }

        private static Color RockColour(string theme)
        {
            // Themes not listed get a neutral grey rock.
            return theme switch
            {
                "volcano" => new Color(0.24f, 0.22f, 0.22f),
                "glacier" => new Color(0.62f, 0.8f, 0.92f),
                "desert" => new Color(0.82f, 0.55f, 0.35f),
                "mine" => new Color(0.42f, 0.38f, 0.35f),
                "geyser" => new Color(0.6f, 0.52f, 0.42f),
                "terraces" => new Color(0.55f, 0.42f, 0.28f),
                "fossils" => new Color(0.78f, 0.64f, 0.45f),
                "whales" => new Color(0.5f, 0.5f, 0.48f),
                "seals" => new Color(0.46f, 0.47f, 0.5f),
                "pirates" => new Color(0.62f, 0.55f, 0.45f),
                "lava_tubes" => new Color(0.2f, 0.19f, 0.2f),
                "crystals" => new Color(0.66f, 0.52f, 0.38f),
                "cappadocia" => new Color(0.8f, 0.68f, 0.52f),
                "meerkats" => new Color(0.72f, 0.58f, 0.4f),
                "outback" => new Color(0.66f, 0.3f, 0.16f),
                "galapagos" => new Color(0.26f, 0.25f, 0.25f),
                "saint_michel" => new Color(0.55f, 0.54f, 0.52f),
                "aurora" => new Color(0.7f, 0.74f, 0.78f),
                _ => new Color(0.58f, 0.56f, 0.55f),
            };
        }
    }
}
