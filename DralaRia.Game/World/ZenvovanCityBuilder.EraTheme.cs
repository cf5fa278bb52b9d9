/*
 * Builds per-era scenery for the city builder. BuildEraTheme makes a "Theme_" group under the root
 * and hands it to one world builder chosen by the era's theme string. EraFolkArea gives a fixed
 * position and half-size for a numbered area in each theme. EraHill, EraFence and EraField are
 * shared helpers that place a hill, a fenced enclosure or a crop field under a parent. SpacePiece
 * and PolarPiece put small props at a spot, using a pick value to choose the variant and a shared
 * System.Random to vary sizes and angles. All materials come from _palette.Get keyed by colour,
 * and fences and fields are merged with Batching.Combine once all their pieces exist.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Stats;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Places one surface prop at spot: a cluster of boulders when pick is below 55, otherwise
        /// a flat crater made of a rim disc and a darker inner disc. Every size is drawn from the
        /// shared random in a fixed order, so reordering these calls changes the layout produced by
        /// a given seed.
        /// </summary>
        private void SpacePiece(Transform spot, int pick, System.Random random, Color ground)
        {
            // Shade is the ground colour moved 18% of the way toward black. It colours the crater
            // hollow and is the starting tint for the boulders.
            Color shade = Color.Lerp(ground, Color.black, 0.18f);
            if (pick < 55)
            {
                for (int i = 0; i < 2 + random.Next(3); i++)
                {
                    // NextDouble is in [0, 1), so each boulder's base size lies between 0.5 and
                    // just under 2.1.
                    float size = 0.5f + 1.6f * (float)random.NextDouble();
                    // Boulders step 0.9 along x from -1 and alternate between z 0 and z 0.9, so
                    // they stagger instead of lining up. Each boulder's colour moves from the
                    // shade toward white by RailGradient times its index.
                    Shapes.Solid(PrimitiveType.Sphere, "Boulder", spot,
                        new Vector3(-1f + i * 0.9f, size * JettyDeck, i % 2 * 0.9f),
                        new Vector3(size, size * 0.65f, size * 0.85f),
                        _palette.Get(Color.Lerp(shade, Color.white, RailGradient * i), false));
                }
                return;
            }

            // The rim radius falls between 2.5 and just under 4.5.
            float radius = 2.5f + 2f * (float)random.NextDouble();
            // A Unity cylinder primitive is 2 units tall, so a y scale of 0.06 centred at 0.06
            // gives a disc that runs from 0 to 0.12. The x and z scale is the diameter, which is
            // twice the radius.
            Shapes.Visual(PrimitiveType.Cylinder, "Rim", spot, new Vector3(0f, 0.06f, 0f),
                new Vector3(radius * 2f, 0.06f, radius * 2f),
                _palette.Get(Color.Lerp(ground, Color.white, 0.12f), false));
            // The hollow is 75% of the rim's diameter. A y scale of 0.04 centred at 0.09 spans
            // 0.05 to 0.13, so its top sits just above the rim's top at 0.12 and stays visible
            // instead of being buried inside the rim.
            Shapes.Visual(PrimitiveType.Cylinder, "Hollow", spot, new Vector3(0f, 0.09f, 0f),
                new Vector3(radius * 1.5f, 0.04f, radius * 1.5f),
                _palette.Get(shade, false));
        }

        /// <summary>
        /// Places one icy prop at spot: two snow drifts when pick is below 60, otherwise three
        /// tilted ice blocks. Sizes and angles come from the shared random.
        /// </summary>
        private void PolarPiece(Transform spot, int pick, System.Random random)
        {
            if (pick < 60)
            {
                for (int i = 0; i < 2; i++)
                {
                    // Drifts are squashed spheres. Next(3) returns 0 to 2, so each drift is 3 to 5
                    // wide, 1.2 high and 2.2 deep. The second drift is offset by (1.4, 0, 0.6) so
                    // the two overlap into one mound.
                    Shapes.Solid(PrimitiveType.Sphere, "Drift", spot, new Vector3(i * 1.4f, 0f, i * 0.6f),
                        new Vector3(3f + random.Next(3), 1.2f, 2.2f),
                        _palette.Get(new Color(0.96f, 0.97f, 1f), false));
                }
                return;
            }

            for (int i = 0; i < 3; i++)
            {
                // The three cubes sit 0.9 apart along x with alternating z. Each gets its own
                // uniform scale of 0.8 to just under 1.3, a yaw of 0 to 359 degrees, and a tilt of
                // up to 29 degrees on x and z.
                Shapes.Solid(PrimitiveType.Cube, "Ice", spot, new Vector3(-0.9f + i * 0.9f, 0.5f, i % 2 * 0.7f),
                    Vector3.one * (0.8f + 0.5f * (float)random.NextDouble()),
                    _palette.Get(new Color(0.7f, 0.85f, 0.95f), false),
                    Quaternion.Euler(random.Next(30), random.Next(360), random.Next(30)));
            }
        }

        /// <summary>
        /// The theme group is created before the switch, so a theme string with no matching case
        /// still leaves an empty "Theme_" group under root. Each builder gets that group as its
        /// parent.
        /// </summary>
        private void BuildEraTheme(Transform root, EraWorld world)
        {
            Transform theme = Shapes.Group("Theme_" + world.Theme, root, Vector3.zero).transform;
            switch (world.Theme)
            {
                case "prehistory": PrehistoryWorld(theme); break;
                case "egypt": EgyptWorld(theme); break;
                case "greece": GreeceWorld(theme); break;
                case "rome": RomeWorld(theme); break;
                case "medieval": MedievalWorld(theme); break;
                case "al_andalus": AlAndalusWorld(theme); break;
                case "palos_1492": PalosWorld(theme); break;
                case "industrial": IndustrialWorld(theme); break;
                case "syracuse": SyracuseWorld(theme); break;
                case "florence": FlorenceWorld(theme); break;
                case "alexandria": AlexandriaWorld(theme); break;
                case "silk_road": SilkRoadWorld(theme); break;
                case "south_pole": SouthPoleWorld(theme); break;
                case "paris_1874": ParisWorld(theme); break;
                case "vienna_mozart": ViennaWorld(theme); break;
                case "london_1851": LondonWorld(theme); break;
                case "dinosaurs": DinosaurWorld(theme); break;
                case "young_earth": YoungEarthWorld(theme); break;
                case "mainz_1455": MainzWorld(theme); break;
                case "madrid_1605": MadridWorld(theme); break;
                case "venice_1609": VeniceWorld(theme); break;
                case "paris_1895": Paris1895World(theme); break;
                case "london_1928": London1928World(theme); break;
                case "athens_1896": AthensWorld(theme); break;
                case "tenochtitlan": TenochtitlanWorld(theme); break;
                case "london_1843": London1843World(theme); break;
                case "athens_agora": AthensAgoraWorld(theme); break;
                case "epidaurus": EpidaurusWorld(theme); break;
                case "sardis": SardisWorld(theme); break;
                case "india_chess": IndiaChessWorld(theme); break;
                case "segovia": SegoviaWorld(theme); break;
                case "ostia": OstiaWorld(theme); break;
                case "toledo_1283": Toledo1283World(theme); break;
                case "lyon_1804": Lyon1804World(theme); break;
                case "cadiz_1812": Cadiz1812World(theme); break;
                case "vienna_1847": Vienna1847World(theme); break;
                case "scutari_1854": Scutari1854World(theme); break;
                case "london_1868": London1868World(theme); break;
                case "space_station": SpaceStationWorld(theme); break;
                case "mars": MarsWorld(theme); break;
                case "medina_1504": Medina1504World(theme); break;
                case "chengdu_1024": Chengdu1024World(theme); break;
                case "strasbourg_1604": Strasbourg1604World(theme); break;
                case "niepce_1826": Niepce1826World(theme); break;
                case "salamanca_1254": Salamanca1254World(theme); break;
                case "glasgow_1765": Glasgow1765World(theme); break;
                case "memphis": MemphisWorld(theme); break;
                case "moon_base": MoonBaseWorld(theme); break;
                case "lyon_1894": Lyon1894World(theme); break;
            }
        }

        /// <summary>
        /// Returns where the numbered area sits for a theme, plus its half-size. Every theme lists
        /// three positions, and themes with no case, such as "industrial", use the default list.
        /// </summary>
        private static (Vector3 centre, Vector2 half) EraFolkArea(string theme, int index)
        {
            Vector3[] spots;
            switch (theme)
            {
                case "prehistory":
                    spots = new[] { new Vector3(40f, 0f, -2f), new Vector3(-30f, 0f, 2f), new Vector3(-8f, 0f, 62f) };
                    break;
                case "egypt":
                    spots = new[] { new Vector3(-12f, 0f, -16f), new Vector3(28f, 0f, 40f), new Vector3(26f, 0f, -8f) };
                    break;
                case "greece":
                    spots = new[] { new Vector3(-48f, 0f, 10f), new Vector3(PlatformLength, 0f, -4f), new Vector3(-12f, 0f, PitchLength) };
                    break;
                case "rome":
                    spots = new[] { new Vector3(0f, 0f, 2f), new Vector3(-20f, 0f, -4f), new Vector3(0f, 0f, -52f) };
                    break;
                case "medieval":
                    spots = new[] { new Vector3(-56f, 0f, 10f), new Vector3(8f, 0f, 6f), new Vector3(-8f, 0f, -26f) };
                    break;
                case "al_andalus":
                    spots = new[] { new Vector3(SecretClearOfBoats, 0f, 60f), new Vector3(-32f, 0f, 0f), new Vector3(10f, 0f, -22f) };
                    break;
                case "palos_1492":
                    spots = new[] { new Vector3(-20f, 0f, 0f), new Vector3(46f, 0f, -26f), new Vector3(-18f, 0f, 16f) };
                    break;
                case "syracuse":
                    spots = new[] { new Vector3(4f, 0f, 2f), new Vector3(PlatformLength, 0f, -36f), new Vector3(-26f, 0f, 10f) };
                    break;
                case "florence":
                    spots = new[] { new Vector3(-26f, 0f, -24f), new Vector3(10f, 0f, 22f), new Vector3(-12f, 0f, 8f) };
                    break;
                case "alexandria":
                    spots = new[] { new Vector3(10f, 0f, -12f), new Vector3(-28f, 0f, SecretClearOfBoats), new Vector3(-10f, 0f, 48f) };
                    break;
                case "silk_road":
                    spots = new[] { new Vector3(-50f, 0f, -2f), new Vector3(-8f, 0f, 18f), new Vector3(10f, 0f, 28f) };
                    break;
                case "south_pole":
                    spots = new[] { new Vector3(-8f, 0f, SecretClearOfBoats), new Vector3(-4f, 0f, -2f), new Vector3(SecretClearOfBoats, 0f, CoastMargin) };
                    break;
                case "paris_1874":
                    spots = new[] { new Vector3(-30f, 0f, 60f), new Vector3(0f, 0f, PlatformLength), new Vector3(0f, 0f, -10f) };
                    break;
                case "vienna_mozart":
                    spots = new[] { new Vector3(4f, 0f, PlatformLength), new Vector3(10f, 0f, 48f), new Vector3(-6f, 0f, -30f) };
                    break;
                case "london_1851":
                    spots = new[] { new Vector3(-30f, 0f, 2f), new Vector3(0f, 0f, -36f), new Vector3(40f, 0f, OuterRing) };
                    break;
                case "dinosaurs":
                    spots = new[] { new Vector3(10f, 0f, -20f), new Vector3(-10f, 0f, 4f), new Vector3(10f, 0f, 24f) };
                    break;
                case "mainz_1455":
                    spots = new[] { new Vector3(0f, 0f, -6f), new Vector3(10f, 0f, PlatformLength), new Vector3(-6f, 0f, 2f) };
                    break;
                case "madrid_1605":
                    spots = new[] { new Vector3(-10f, 0f, -6f), new Vector3(40f, 0f, PlatformLength), new Vector3(10f, 0f, SecretClearOfBoats) };
                    break;
                case "venice_1609":
                    spots = new[] { new Vector3(10f, 0f, SecretClearOfBoats), new Vector3(-30f, 0f, -48f), new Vector3(PitchLength, 0f, PlatformLength) };
                    break;
                case "paris_1895":
                    spots = new[] { new Vector3(0f, 0f, SecretClearOfBoats), new Vector3(10f, 0f, -16f), new Vector3(0f, 0f, 36f) };
                    break;
                case "london_1928":
                    spots = new[] { new Vector3(-20f, 0f, 22f), new Vector3(-30f, 0f, 22f), new Vector3(4f, 0f, 4f) };
                    break;
                case "athens_1896":
                    spots = new[] { new Vector3(0f, 0f, 46f), new Vector3(0f, 0f, 0f), new Vector3(8f, 0f, PitchLength) };
                    break;
                case "tenochtitlan":
                    spots = new[] { new Vector3(-10f, 0f, 10f), new Vector3(10f, 0f, -4f), new Vector3(-20f, 0f, -8f) };
                    break;
                case "london_1843":
                    spots = new[] { new Vector3(-6f, 0f, 2f), new Vector3(-20f, 0f, 2f), new Vector3(10f, 0f, 24f) };
                    break;
                case "athens_agora":
                    spots = new[] { new Vector3(-40f, 0f, 40f), new Vector3(0f, 0f, 4f), new Vector3(-14f, 0f, PitchLength) };
                    break;
                case "epidaurus":
                    spots = new[] { new Vector3(CoastMargin, 0f, 22f), new Vector3(0f, 0f, 40f), new Vector3(-50f, 0f, 6f) };
                    break;
                case "sardis":
                    spots = new[] { new Vector3(-20f, 0f, 7f), new Vector3(24f, 0f, -6f), new Vector3(4f, 0f, 24f) };
                    break;
                case "india_chess":
                    spots = new[] { new Vector3(-10f, 0f, 16f), new Vector3(-34f, 0f, -6f), new Vector3(36f, 0f, -14f) };
                    break;
                case "segovia":
                    spots = new[] { new Vector3(-26f, 0f, -2f), new Vector3(SecretClearOfBoats, 0f, PlatformLength), new Vector3(0f, 0f, -20f) };
                    break;
                case "ostia":
                    spots = new[] { new Vector3(10f, 0f, InnerRing), new Vector3(PitchLength, 0f, -4f), new Vector3(-20f, 0f, 2f) };
                    break;
                case "toledo_1283":
                    spots = new[] { new Vector3(-14f, 0f, 22f), new Vector3(-4f, 0f, 22f), new Vector3(SecretClearOfBoats, 0f, -2f) };
                    break;
                case "lyon_1804":
                    spots = new[] { new Vector3(-3f, 0f, 29f), new Vector3(4f, 0f, 27f), new Vector3(0f, 0f, -20f) };
                    break;
                case "cadiz_1812":
                    spots = new[] { new Vector3(SecretClearOfBoats, 0f, 24f), new Vector3(-20f, 0f, 4f), new Vector3(-30f, 0f, PlatformLength) };
                    break;
                case "vienna_1847":
                    spots = new[] { new Vector3(-4f, 0f, 24f), new Vector3(6f, 0f, 24f), new Vector3(40f, 0f, -16f) };
                    break;
                case "scutari_1854":
                    spots = new[] { new Vector3(0f, 0f, 8f), new Vector3(-8f, 0f, 8f), new Vector3(0f, 0f, -12f) };
                    break;
                case "london_1868":
                    spots = new[] { new Vector3(4f, 0f, -10f), new Vector3(CoastMargin, 0f, 8f), new Vector3(16f, 0f, -28f) };
                    break;
                case "space_station":
                    spots = new[] { new Vector3(0f, 0f, -30f), new Vector3(0f, 0f, 10f), new Vector3(0f, 0f, 40f) };
                    break;
                case "mars":
                    spots = new[] { new Vector3(-30f, 0f, 18f), new Vector3(-46f, 0f, 48f), new Vector3(PlatformLength, 0f, -6f) };
                    break;
                case "medina_1504":
                    spots = new[] { new Vector3(-10f, 0f, 6f), new Vector3(8f, 0f, 16f), new Vector3(SecretClearOfBoats, 0f, 0f) };
                    break;
                case "chengdu_1024":
                    spots = new[] { new Vector3(-10f, 0f, 10f), new Vector3(6f, 0f, 24f), new Vector3(PitchLength, 0f, -12f) };
                    break;
                case "strasbourg_1604":
                    spots = new[] { new Vector3(-14f, 0f, PitchLength), new Vector3(-8f, 0f, PitchLength), new Vector3(SecretClearOfBoats, 0f, 0f) };
                    break;
                case "niepce_1826":
                    spots = new[] { new Vector3(2f, 0f, 18f), new Vector3(-4f, 0f, 4f), new Vector3(8f, 0f, 4f) };
                    break;
                case "salamanca_1254":
                    spots = new[] { new Vector3(-12f, 0f, 22f), new Vector3(-4f, 0f, 22f), new Vector3(16f, 0f, -4f) };
                    break;
                case "glasgow_1765":
                    spots = new[] { new Vector3(-14f, 0f, PitchLength), new Vector3(0f, 0f, 38f), new Vector3(28f, 0f, -6f) };
                    break;
                case "memphis":
                    spots = new[] { new Vector3(8f, 0f, 4f), new Vector3(-10f, 0f, 0f), new Vector3(0f, 0f, -18f) };
                    break;
                case "moon_base":
                    spots = new[] { new Vector3(10f, 0f, 8f), new Vector3(-20f, 0f, SecretClearOfBoats), new Vector3(40f, 0f, -6f) };
                    break;
                case "lyon_1894":
                    spots = new[] { new Vector3(-16f, 0f, PitchLength), new Vector3(SecretClearOfBoats, 0f, 18f), new Vector3(4f, 0f, -6f) };
                    break;
                case "young_earth":
                    spots = new[] { new Vector3(-12f, 0f, -14f), new Vector3(16f, 0f, PitchLength), new Vector3(48f, 0f, -12f) };
                    break;
                default:
                    spots = new[] { new Vector3(0f, 0f, PlatformLength), new Vector3(-45f, 0f, -16f), new Vector3(60f, 0f, 0f) };
                    break;
            }
            // Index wraps with modulo, so index 4 picks the second position (4 % 3 = 1). A
            // negative index gives a negative remainder and throws on the array access. The
            // half-size is always (6, 5), which is a 12 by 10 area.
            return (spots[index % spots.Length], new Vector2(6f, 5f));
        }

        /// <summary>
        /// Builds a truncated cone hill. The mesh is requested from LowPoly.Shape under the key
        /// "EraHill" and built from a lathed profile. The per-hill size comes from the transform
        /// scale, so the unit mesh itself stays unchanged.
        /// </summary>
        private GameObject EraHill(Transform parent, string name, Vector3 position, float radius, float height, Color colour)
        {
            Mesh mesh = LowPoly.Shape("EraHill", () =>
            {
                // Profile points, in order: the axis at the base, out to 1 at the base, in to 0.3
                // at height 1, and back to the axis at the top. This gives a unit-high shape whose
                // top is 30% as wide as its base.
                List<Vector2> profile = new List<Vector2>
                {
                    new Vector2(0f, 0f),
                    new Vector2(1f, 0f),
                    new Vector2(0.3f, 1f),
                    new Vector2(0f, 1f),
                };
                // The profile is revolved with 10 segments, which keeps the hill low-poly.
                return LowPoly.Lathe(profile, 10);
            });

            GameObject hill = Shapes.Group(name, parent, position);
            // The x and z scale is the radius and the y scale is the height. With radius 8 and
            // height 3, the base spans 8 out from the centre and the top 2.4.
            hill.transform.localScale = new Vector3(radius, height, radius);
            hill.AddComponent<MeshFilter>().sharedMesh = mesh;
            hill.AddComponent<MeshRenderer>().sharedMaterial = _palette.Get(colour, false);
            // The collider uses the same mesh, so its shape matches what is drawn. It is marked
            // convex, which Unity requires for mesh colliders that interact with non-kinematic
            // rigidbodies. The hull of this shape is the shape itself.
            MeshCollider collider = hill.AddComponent<MeshCollider>();
            collider.sharedMesh = mesh;
            collider.convex = true;
            return hill;
        }

        /// <summary>
        /// Builds a rectangular post-and-rail fence around centre with a gateway in the middle of
        /// the front side. Corner positions are local to the fence group.
        /// </summary>
        private void EraFence(Transform parent, Vector3 centre, Vector2 half, Color colour)
        {
            Transform fence = Shapes.Group("Fence", parent, centre).transform;
            Material material = _palette.Get(colour, false);
            // The corners run in order around the rectangle. Side 0 goes from corner 0 to corner 1
            // along the front edge at -half.y, and the % 4 step closes the loop from corner 3 back
            // to corner 0.
            Vector3[] corners =
            {
                new Vector3(-half.x, 0f, -half.y),
                new Vector3(half.x, 0f, -half.y),
                new Vector3(half.x, 0f, half.y),
                new Vector3(-half.x, 0f, half.y),
            };

            for (int side = 0; side < 4; side++)
            {
                Vector3 from = corners[side];
                Vector3 to = corners[(side + 1) % 4];
                float length = (to - from).magnitude;

                // The side is split into spans of at most 2.5, and p <= posts places posts + 1
                // posts, including both ends. Adjacent sides each place a post at their shared
                // corner. With half (6, 5), the front is 12 long, giving 5 spans and 6 posts at x
                // = -6, -3.6, -1.2, 1.2, 3.6 and 6.
                int posts = Mathf.CeilToInt(length / 2.5f);
                for (int p = 0; p <= posts; p++)
                {
                    Vector3 at = Vector3.Lerp(from, to, (float)p / posts);
                    // Posts on the front side within 1.6 of the centre are skipped, which leaves
                    // the gateway open. In the example above, the posts at -1.2 and 1.2 are
                    // dropped.
                    if (side == 0 && Mathf.Abs(at.x) < 1.6f)
                    {
                        continue;
                    }
                    Shapes.Solid(PrimitiveType.Cube, "Post", fence, at + Vector3.up * 0.6f, new Vector3(0.18f, 1.2f, 0.18f), material);
                }

                // Facing turns a rail's local z to run along the side. The front side does not use
                // it, because its rails are sized along x directly.
                Quaternion facing = Quaternion.LookRotation((to - from).normalized);
                if (side == 0)
                {
                    // The front gets two rail runs, one on each side of the gateway. Each run
                    // covers from 1.6 out to the corner. With half.x 6, span is 4.4 and the runs
                    // are centred at x = -3.8 and 3.8.
                    for (int dir = -1; dir <= 1; dir += 2)
                    {
                        float span = half.x - 1.6f;
                        Vector3 mid = new Vector3(dir * (1.6f + span / 2f), 0f, -half.y);
                        for (int r = 0; r < 2; r++)
                        {
                            // Rails are set at heights 0.45 and 0.9, below the 1.2-high posts.
                            Shapes.Solid(PrimitiveType.Cube, "Rail", fence, mid + Vector3.up * (0.45f + r * 0.45f), new Vector3(span, RailGradient, 0.08f), material);
                        }
                    }
                }
                else
                {
                    for (int r = 0; r < 2; r++)
                    {
                        // Rails on the other sides sit at the side's midpoint and are scaled to
                        // its full length along local z, then rotated by facing.
                        Shapes.Solid(PrimitiveType.Cube, "Rail", fence, (from + to) / 2f + Vector3.up * (0.45f + r * 0.45f), new Vector3(0.08f, RailGradient, length), material, facing);
                    }
                }
            }

            // Batching.Combine runs only after every post and rail has been added under the group,
            // so the combined result includes all of them.
            Batching.Combine(fence.gameObject);
        }

        /// <summary>
        /// Builds a crop field: a thin soil slab covering the whole area, plus parallel crop rows
        /// running along z. The rows and slab are merged at the end.
        /// </summary>
        private void EraField(Transform parent, Vector3 centre, Vector2 half, Color crop, float height)
        {
            Transform field = Shapes.Group("Field", parent, centre).transform;
            // A Unity cube primitive is 1 unit and centred on its position. A y scale of 0.02
            // centred at 0.01 makes a slab from 0 to 0.02.
            Shapes.Visual(PrimitiveType.Cube, "Soil", field, new Vector3(0f, 0.01f, 0f),
                new Vector3(half.x * 2f, 0.02f, half.y * 2f),
                _palette.Get(new Color(0.48f, 0.34f, 0.22f), false));
            // Rows are 0.7 wide on a 1.4 pitch, so there is a 0.7 furrow between rows. With half.x
            // 6, rows sit at x = -5.3, -3.9 and so on up to 5.9, which makes nine rows.
            for (float x = -half.x + 0.7f; x < half.x; x += 1.4f)
            {
                // Each row is centred at height / 2 so that its base rests on the ground. It is
                // 0.6 shorter than the field depth, which leaves 0.3 of soil at each end.
                Shapes.Visual(PrimitiveType.Cube, "Row", field, new Vector3(x, height / 2f, 0f),
                    new Vector3(0.7f, height, half.y * 2f - 0.6f),
                    _palette.Get(crop, false));
            }
            // The merge runs after all rows exist, matching the order used for the fence.
            Batching.Combine(field.gameObject);
        }
    }
}
