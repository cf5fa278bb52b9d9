/*
 * Builds the scenery for some island kinds out of primitive shapes. BuildOuterIslandTheme matches
 * the island's theme string to a builder and hands any unmatched kind to BuildFarIslandTheme. The
 * builders share the _palette material lookup and the island's space bookkeeping: IsFree checks a
 * spot before building, and Take is called afterwards so later placements see the used ground. The
 * random generators here are seeded from island.Data.Seed, so the same island gets the same layout
 * each time. Grotto, Hanging and GrottoRoof build the cave shells and formations, and Bees makes
 * the spinning swarms for the meadow kind.
 */
using DralaRia.Core;
using DralaRia.Persistence;
using DralaRia.Progression;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        // 🐝 Bee kind — flower meadows with a few giant blooms and a row of hives with bees.
        private void BeesIsland(BuiltIsland island, Transform theme)
        {
            System.Random rng = new System.Random(island.Data.Seed);

            // Meadow — 5×7 blooms; one clearing has sunflowers (giants).
            (Color color, float height)[] meadow =
            {
                (new Color(0.62f,0.45f,0.85f),0.5f), (new Color(1f,0.82f,0.15f),1.4f),
                (new Color(0.9f,0.18f,0.2f),0.4f), (new Color(1f,0.6f,0.75f),0.45f)
            };
            for (int i = 0; i < 4; i++)
            {
                // The first argument works out to -110, -55, 50 and 105 for i = 0..3, because the
                // last two fields get an extra 50.
                var at = island.At(-110 + i * 55 + (i > 1 ? 50 : 0), 0.5f);
                // A field whose spot is taken is skipped, but the index still moves on, so
                // meadow[i] stays tied to its fixed position.
                if (!island.IsFree(at, 4f)) continue;
                var field = Facing(theme, "FlowerField", island, at);
                // Index 1 is the tall yellow entry (height 1.4), which the i == 1 branch below
                // turns into sunflowers.
                var (color, top) = meadow[i];
                var petal = _palette.Get(color);
                var stem = _palette.Get(new Color(0.3f, 0.6f, 0.25f));
                for (int dx = 0; dx < 5; dx++)
                    for (int dz = 0; dz < 7; dz++)
                    {
                        // Lays out a 5 × 7 grid: x runs -3.2 to 3.2 in 1.6 steps and z runs -3.6
                        // to 3.6 in 1.2 steps, centred on the field.
                        var p = new Vector3(-3.2f + dx * 1.6f, 0, -3.6f + dz * 1.2f);
                        // Unity's cylinder is 2 units tall, so a Y scale of top/2 centred at top/2
                        // gives a stem that runs from the ground up to height top.
                        Shapes.Visual(PrimitiveType.Cylinder, "Stem", field, p + Vector3.up * top / 2f,
                            new Vector3(0.06f, top / 2f, 0.06f), stem);
                        if (i == 1)
                        {
                            // The 70° X tilt stands the flat disc nearly upright, and the seed
                            // disc is pushed 0.03 further along Z so it sits in front of the
                            // petals.
                            Shapes.Visual(PrimitiveType.Cylinder, "Sunflower", field, p + Vector3.up * top,
                                new Vector3(0.6f, 0.04f, 0.6f), petal, Quaternion.Euler(70f, 0f, 0f));
                            Shapes.Visual(PrimitiveType.Cylinder, "Seeds", field, p + new Vector3(0f, top, 0.03f),
                                new Vector3(0.3f, 0.05f, 0.3f), _palette.Get(new Color(0.35f,0.22f,0.1f)),
                                Quaternion.Euler(70f, 0f, 0f));
                        }
                        else Shapes.Visual(PrimitiveType.Sphere, "Flower", field, p + Vector3.up * top,
                            new Vector3(0.35f, 0.3f, 0.35f), petal);
                    }
                // Runs only after all 35 blooms exist, so the whole field goes through it in one
                // call.
                Batching.Combine(field.gameObject);
                // This reserves a 5.5 radius, larger than the 4 checked above, so the next field
                // needs more room.
                island.Take(at, 5.5f);
            }

            // Apiary — a row of hives, each with a tiny door.
            var hiveRow = island.At(0, 0.3f);
            var apiary = Facing(theme, "Hives", island, hiveRow);
            // Turns the group a quarter turn after Facing has oriented it, so the row laid out
            // along local X ends up across the facing direction.
            apiary.Rotate(0f, 90f, 0f);
            var coats = new[] { new Color(1f,0.85f,0.35f), new Color(0.95f,0.95f,0.9f), new Color(0.55f,0.75f,0.95f) };
            for (int i = 0; i < 6; i++)
            {
                // Gives hive centres at -6.25, -3.75, -1.25, 1.25, 3.75 and 6.25, an even row
                // centred on the anchor.
                float dx = -6.25f + i * 2.5f;
                Shapes.Solid(PrimitiveType.Cube, "Stand", apiary, new Vector3(dx, 0.2f, 0), new Vector3(1f,0.4f,1f),
                    _palette.Get(GreyboxPalette.Wood));
                // Each box's colour comes from (i + box) % 3, so the two stacked boxes always
                // differ and the pair shifts from hive to hive; hive 2 gets coats 2 then 0.
                for (int box = 0; box < 2; box++)
                    Shapes.Bevel("Box", apiary, new Vector3(dx, 0.75f + box * 0.62f, 0), new Vector3(0.95f,0.6f,0.95f),
                        0.03f, _palette.Get(coats[(i + box) % coats.Length]));
                Shapes.Visual(PrimitiveType.Cube, "Lid", apiary, new Vector3(dx, 1.75f, 0), new Vector3(1.1f,0.12f,1.1f),
                    _palette.Get(new Color(0.55f,0.4f,0.28f)));
                // At z 0.48 the door stands just in front of the boxes' 0.475 half-depth.
                Shapes.Visual(PrimitiveType.Cube, "Door", apiary, new Vector3(dx, 0.5f, 0.48f), new Vector3(0.4f,0.06f,0.02f),
                    _palette.Get(GreyboxPalette.Dark));
                Bees(apiary, new Vector3(dx, 1.4f, 0), 3, i);
            }
            // The radius of 8 covers the row's half-length of 6.25 plus the stand width.
            island.Take(hiveRow, 8f);

            // Bees hovering over the field.
            for (int i = 0; i < 6; i++)
            {
                // This repeats the meadow position formula with i % 4, so swarms 0–3 go over
                // fields 0–3 and swarms 4 and 5 go over fields 0 and 1 again, whether or not those
                // fields were built.
                var at = OnGround(island.At(-110 + (i % 4) * 55 + (i % 4 > 1 ? 50 : 0), 0.5f)) + Vector3.up * 1.2f;
                // Seeds 10–15 keep these swarms' spin speeds apart from the hive swarms, which use
                // seeds 0–5.
                Bees(theme, at, 2, i + 10);
            }

            // Pollination lab — a honey store with a demonstration table.
            var honeyAt = island.At(-50f, 0.72f);
            var house = Facing(theme, "HoneyHouse", island, honeyAt);
            Cottage(theme, house.position, house.rotation, new Vector3(5f, 3.2f, 4.5f), new Color(1f, 0.85f, 0.4f),
                new Color(0.6f,0.35f,0.15f));
            // The table goes 3.6 units along the house's local Z, using the Facing transform as
            // the anchor.
            var tableAt = house.TransformPoint(new Vector3(0, 0, 3.6f));
            var table = Shapes.Group("HoneyTable", theme, tableAt, house.rotation);
            Shapes.Solid(PrimitiveType.Cube, "Top", table.transform, new Vector3(0, 0.85f, 0), new Vector3(2f,0.1f,0.8f), _palette.Get(GreyboxPalette.Wood));
            Shapes.Solid(PrimitiveType.Cube, "Legs", table.transform, new Vector3(0, 0.4f, 0), new Vector3(1.8f,0.8f,0.6f),
                _palette.Get(new Color(0.55f,0.38f,0.22f)));
            for (int i = 0; i < 3; i++)
            {
                // Jars are parented to theme, not to the table, so their world positions are
                // worked out through the table transform; the slots are x = -0.6, 0 and 0.6, and a
                // centre at 1.08 with half-height 0.17 puts each jar's base at 0.91, just on the
                // 0.9 tabletop.
                var jar = Shapes.Solid(PrimitiveType.Cylinder, "HoneyJar", theme,
                    table.transform.TransformPoint(new Vector3(-0.6f + i * 0.6f, 1.08f, 0)), new Vector3(0.28f,0.17f,0.28f),
                    _palette.Get(new Color(1f,0.65f,0.1f), true));
                // This is in the jar's local space, where the cylinder runs from -1 to 1, so y
                // 1.05 puts the slightly wider cap on the rim.
                Shapes.Visual(PrimitiveType.Cylinder, "Cap", jar.transform, new Vector3(0, 1.05f, 0), new Vector3(1.05f,0.15f,1.05f),
                    _palette.Get(new Color(0.85f,0.25f,0.2f)));
                IslandProp(jar, 1.0f, 0.05f, "prop.honey_jar");
            }
            island.Take(honeyAt, 4f);
            // The house and the table are reserved separately because the table stands 3.6 units
            // out from the house anchor.
            island.Take(tableAt, 1.5f);
        }

        /// <summary>
        /// Makes a swarm group that turns about Y, with count bees spaced evenly around it, each
        /// bobbing on its own.
        /// </summary>
        private void Bees(Transform parent, Vector3 at, int count, int seed)
        {
            var swarm = Shapes.Group("Bees", parent, at).transform;
            // Precedence gives 120 + ((seed * 17) % 80), a speed of 120–199 for non-negative
            // seeds; seed 3 gives 171 and seed 10 gives 130.
            swarm.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 120f + seed * 17 % 80, 0f);
            var amber = _palette.Get(new Color(1f,0.82f,0.1f));
            var dark = _palette.Get(new Color(0.08f,0.08f,0.08f));
            var wing = _palette.Get(new Color(0.9f,0.95f,1f));
            for (int i = 0; i < count; i++)
            {
                // With count 3 the bees sit at 0°, 120° and 240°.
                var angle = i * 360f / count;
                // Distance from the centre cycles through 0.7, 1.0 and 1.3 with i % 3, and height
                // alternates 0 and 0.3. The extra 90° turns each bee to face along its circle.
                var bee = Shapes.Group("Bee", swarm, Quaternion.Euler(0,angle,0) * new Vector3(0, 0.3f * (i % 2), 0.7f + 0.3f * (i % 3)),
                    Quaternion.Euler(0,angle + 90f,0)).transform;
                Shapes.Visual(PrimitiveType.Sphere, "Body", bee, Vector3.zero, new Vector3(0.12f,0.12f,0.2f), amber, null, true);
                Shapes.Visual(PrimitiveType.Cube, "Stripe", bee, Vector3.zero, new Vector3(0.13f,0.13f,0.04f), dark);
                for (int side = -1; side <= 1; side += 2)
                    Shapes.Visual(PrimitiveType.Sphere, "Wing", bee, new Vector3(side * 0.08f, 0.07f, 0f),
                        new Vector3(0.12f,0.02f,0.08f), wing);
                var spin = bee.gameObject.AddComponent<Spinner>();
                // With no rotation of its own, each bee only moves by bobbing; the circling comes
                // from the swarm's spinner.
                spin.degreesPerSecond = Vector3.zero;
                spin.bobAmplitude = 0.12f;
                // Each bee gets a different bob speed, so the swarm does not rise and fall in
                // step.
                spin.bobSpeed = 4f + i;
            }
        }

        /// <summary>Builds the outer kinds; any other kind falls through to <c>BuildFarIslandTheme</c>.</summary>
        private bool BuildOuterIslandTheme(BuiltIsland island, Transform theme)
        {
            // Matching is exact and case-sensitive, so a theme spelled any other way goes to the
            // default branch.
            switch (island.Theme)
            {
                case "crystals":   CrystalsIsland(island, theme); return true;
                case "caves":      CavesIsland(island, theme);    return true;
                case "metro":      MetroIsland(island, theme);    return true;
                case "ants":       AntsIsland(island, theme);     return true;
                case "meerkats":   MeerkatsIsland(island, theme); return true;
                case "chunnel":    ChunnelIsland(island, theme);  return true;
                case "lava_tubes": LavaTubesIsland(island, theme);return true;
                case "glowworms":  GlowwormsIsland(island, theme);return true;
                case "cappadocia": CappadociaIsland(island, theme);return true;
                case "cenotes":    CenotesIsland(island, theme);  return true;
                // Returns whatever the far-island builder reports for kinds not listed here.
                default:           return BuildFarIslandTheme(island, theme);
            }
        }

        /// <summary>A lathed, optionally collidable shape.</summary>
        private GameObject Lathed(Transform parent, string name, Vector3 at, string key, Vector2[] profile, int sides,
            Vector3 scale, Material material, bool solid = true)
        {
            // The lathe is wrapped in a lambda, so LowPoly.Lathe runs only when Shape calls it for
            // this key.
            var mesh = LowPoly.Shape(key, () => LowPoly.Lathe(profile, sides));
            var go = Shapes.Group(name, parent, at);
            // The scale goes on the holder object, so the mesh and any collider on it are scaled
            // together.
            go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            // Non-solid shapes get no collider.
            if (!solid) return go;
            var collider = go.AddComponent<MeshCollider>();
            collider.sharedMesh = mesh;
            // Marks the collider as convex, so Unity collides against the mesh's convex hull
            // rather than its exact shape.
            collider.convex = true;
            return go;
        }

        /// <summary>An upside-down cone hanging from a cave roof.</summary>
        private void Hanging(Transform parent, string name, Vector3 at, float radius, float length, Color colour)
        {
            var cone = EraCone(parent, name, at, radius, length, colour, 6, false);
            // Sets the whole local rotation rather than adding to it, so any rotation EraCone gave
            // the cone is replaced by the 180° X flip that points it down.
            cone.transform.localRotation = Quaternion.Euler(180f, 0f, 0f);
        }

        /// <summary>
        /// A walk-through cave shell — a ring of rock walls, a domed ceiling and a
        /// darkened floor.
        /// </summary>
        private Transform Grotto(Transform theme, BuiltIsland island, Vector3 at, float radius, Color rock)
        {
            var cave = Facing(theme, "Grotto", island, at);
            var stone = _palette.Get(rock);
            for (int i = 0; i < 9; i++)
            {
                // Nine walls from 50° to 310° in 32.5° steps leave a 100° gap from -50° to 50°,
                // which is the entrance.
                float angle = 50f + i * 32.5f;                       // open towards +Z
                var outward = Quaternion.Euler(0f, angle, 0f);
                // Each wall blob is centred radius out along its angle and 0.45·radius up, and
                // turned to face outward.
                Shapes.Solid(PrimitiveType.Sphere, "Wall", cave, outward * new Vector3(0, radius * 0.45f, radius),
                    new Vector3(radius * 0.9f, radius * 1.1f, radius * 0.5f), stone, outward);
            }
            // The flattened roof dome sits at 1.05·radius and is shifted 0.1·radius back, away
            // from the entrance.
            Shapes.Solid(PrimitiveType.Sphere, "Roof", cave, new Vector3(0, radius * 1.05f, -radius * 0.1f),
                new Vector3(radius * 2.3f, radius * 0.5f, radius * 2.1f), stone);
            // A cylinder of diameter 1 scaled to 1.9·radius gives a floor just inside the ring of
            // walls, tinted 35% toward black.
            Shapes.Visual(PrimitiveType.Cylinder, "Floor", cave, new Vector3(0, 0.03f, 0), new Vector3(radius * 1.9f, 0.03f, radius * 1.9f),
                _palette.Get(Color.Lerp(rock, Color.black, 0.35f)));
            // Reserves 1.5 beyond the shell radius, so nearby builders keep out of the walls.
            island.Take(at, radius + 1.5f);
            return cave;
        }

        /// <summary>Vault height at <c>r</c> metres from a grotto's centre.</summary>
        private static float GrottoRoof(float r) => 8f + 0.012f * r * r;

        // 💎 Crystals kind — a grotto of giant gems.
        private void CrystalsIsland(BuiltIsland island, Transform theme)
        {
            // The giant crystals are children of the grotto, so the Combine call below merges them
            // with its walls and roof.
            var cave = Grotto(theme, island, island.Centre, 9f, new Color(0.6f,0.45f,0.32f));
            var crystal = _palette.Get(new Color(0.95f,0.93f,0.8f), true);
            // The order of NextDouble calls fixes every crystal's size and pose for a seed;
            // inserting a call shifts every value after it.
            var rng = new System.Random(island.Data.Seed);
            // Cavern of giants.
            for (int i = 0; i < 9; i++)
            {
                // Heights fall between 7 and 12.
                float height = 7f + 5f * (float)rng.NextDouble();
                // Roots step along x from -5 to 5.4, rise 1–5 off the floor and spread -3 to 3 in
                // z.
                var root = new Vector3(-5f + 1.3f * i, 1f + 4f * (float)rng.NextDouble(), -3f + 6f * (float)rng.NextDouble());
                // A Z roll of 70–90° tips each tall cube close to horizontal, so the crystals lean
                // across the cavern.
                var tilt = Quaternion.Euler(-20f + 40f * (float)rng.NextDouble(), 30f + 120f * (float)rng.NextDouble(), 70f + 20f * (float)rng.NextDouble());
                Shapes.Visual(PrimitiveType.Cube, "GiantCrystal", cave, root, new Vector3(0.7f,height,0.7f), crystal, tilt);
            }
            Batching.Combine(cave.gameObject);
            // Prospector nooks with clusters on a rock.
            var colours = new[] { new Color(0.9f,0.92f,1f), new Color(0.65f,0.35f,0.9f), new Color(0.4f,0.85f,0.55f) };
            for (int i = 0; i < 6; i++)
            {
                // The six nook spots use first arguments 150 to 300 in steps of 30.
                var at = island.At(150f + i * 30f, 0.62f);
                if (!island.IsFree(at, 2f)) continue;
                var nook = Facing(theme, "Cluster", island, at);
                var mat = _palette.Get(colours[i % 3], true);
                for (int c = 0; c < 5; c++)
                    Shapes.Visual(PrimitiveType.Cube, "Crystal", nook, new Vector3((c - 2) * 0.3f, 0.5f, (c % 2) * 0.3f),
                        new Vector3(0.25f, 1f + c % 3 * 0.4f, 0.25f), mat,
                        Quaternion.Euler((c - 2) * 14f, c * 40f, (c % 2 == 0 ? 1 : -1) * 12f));
                Shapes.Solid(PrimitiveType.Sphere, "Rock", nook, new Vector3(0,0.15f,0), new Vector3(1.8f,0.6f,1.4f),
                    _palette.Get(new Color(0.55f,0.5f,0.45f)));
                Batching.Combine(nook.gameObject);
                // Reserves the same radius of 2 that was checked, so later nooks too close to this
                // one are skipped.
                island.Take(at, 2f);
            }
            // Cool-suit store.
            var storeAt = island.At(80f, 0.5f);
            var store = Facing(theme, "CoolSuit", island, storeAt);
            Shapes.Solid(PrimitiveType.Cube, "Locker", store, new Vector3(0,1,0), new Vector3(1.6f,2f,0.7f),
                _palette.Get(new Color(0.85f,0.88f,0.92f)));
            Shapes.Visual(PrimitiveType.Capsule, "Suit", store, new Vector3(0,1.1f,0.4f), new Vector3(0.6f,0.7f,0.3f),
                _palette.Get(new Color(1f,0.55f,0.15f)), null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Helmet", store, new Vector3(0,1.95f,0.4f), Vector3.one * 0.45f,
                _palette.Get(new Color(0.7f,0.85f,1f)), null, true);
            Batching.Combine(store.gameObject);
            island.Take(storeAt, 2f);
        }

        // 🐇 Caves kind — a warm-lit cavern hung with stalactites.
        private void CavesIsland(BuiltIsland island, Transform theme)
        {
            var rock = new Color(0.62f,0.58f,0.52f);
            var cave = Grotto(theme, island, island.Centre, 10f, rock);
            var formations = new Color(0.88f,0.84f,0.74f);
            var rng = new System.Random(island.Data.Seed);
            // Stalactites from the vault, stalagmites from the floor, all inside the shell.
            for (int i = 0; i < 18; i++)
            {
                // Angles are in radians for Cos and Sin, and the distance from the centre lies
                // between 1.5 and 7.5.
                float angle = (float)rng.NextDouble() * Mathf.PI * 2f, radius = 1.5f + 6f * (float)rng.NextDouble();
                // The -1 on z pulls formations toward the back, away from the grotto's open +Z
                // side.
                float x = Mathf.Cos(angle) * radius, z = Mathf.Sin(angle) * radius - 1f;
                float length = 1.2f + 2.2f * (float)rng.NextDouble();
                // The roof height uses the distance before the z shift, and it does not depend on
                // the grotto radius; 7.5 gives 8 + 0.012 × 56.25 ≈ 8.68, so tips start at about
                // 8.88.
                Hanging(cave, "Stalactite", new Vector3(x, GrottoRoof(radius) + 0.2f, z), 0.35f + 0.2f * (float)rng.NextDouble(), length, formations);
                // Even indices only, giving 9 stalagmites, each under its stalactite and 0.8 of
                // its length.
                if (i % 2 == 0) EraCone(cave, "Stalagmite", new Vector3(x, 0, z), 0.45f, length * 0.8f, formations, 6, true);
            }
            // Pool, rope coil and the warm lantern that lights it.
            Shapes.Visual(PrimitiveType.Cylinder, "Pool", cave, new Vector3(2.5f,0.06f,-5f), new Vector3(4f,0.02f,2.6f),
                _palette.Get(new Color(0.2f,0.45f,0.6f)));
            Shapes.Visual(PrimitiveType.Cylinder, "RopeCoil", cave, new Vector3(-3.5f,0.15f,3f), new Vector3(0.8f,0.12f,0.8f),
                _palette.Get(new Color(0.9f,0.6f,0.2f)));
            Shapes.Visual(PrimitiveType.Sphere, "Lamp", cave, new Vector3(-3,0.3f,3.6f), Vector3.one * 0.35f,
                _palette.Get(new Color(1f,0.9f,0.6f), true));
            // Runs before the bat colony is made, so the bats stay outside the merge and can still
            // be turned by the spinner.
            Batching.Combine(cave.gameObject);
            // Bats drifting across the cavern (one spinner turns the whole colony).
            var colony = Shapes.Group("Bats", cave, new Vector3(0, 6.5f, -1f)).transform;
            var bat = _palette.Get(new Color(0.08f,0.07f,0.08f));
            for (int i = 0; i < 7; i++)
            {
                // Seven 51° steps cover 357°, nearly a full circle.
                var angle = i * 51f;
                // Distance from the colony centre cycles 3, 4 and 5, and height alternates 0 and
                // 0.8.
                var glider = Shapes.Group("Bat", colony, Quaternion.Euler(0,angle,0) * new Vector3(3f + i % 3, i % 2 * 0.8f, 0),
                    Quaternion.Euler(0,angle,0)).transform;
                Shapes.Visual(PrimitiveType.Sphere, "Body", glider, Vector3.zero, new Vector3(0.18f,0.18f,0.3f), bat, null, true);
                for (int side = -1; side <= 1; side += 2)
                    Shapes.Visual(PrimitiveType.Cube, "Wing", glider, new Vector3(side * 0.28f, 0.04f, 0),
                        new Vector3(0.45f,0.02f,0.26f), bat, Quaternion.Euler(0,0,side * 20f));
            }
            colony.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 70, 0);
        }
    }
}
