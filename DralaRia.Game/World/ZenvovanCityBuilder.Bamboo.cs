/*
 * Builds two themed islands for the partial city builder, plus a panda model used on one of them.
 * Each island method parents primitive shapes under the island's theme or summit transform, takes
 * its materials from the shared _palette, and attaches GeyserSpout, SmokePuffs or Spinner
 * components for motion. After a feature is placed, island.Take reserves ground around it, and
 * later features call island.IsFree and skip any spot already claimed, so the order of placement
 * decides which features survive when spots overlap. BambooIsland draws its grove layout from a
 * Random seeded with the island's seed, so the same seed gives the same grove.
 */
using System;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>Hot Springs &amp; Mudpots (Earth Science): a geyser, hot pools, mud pots and a
        /// boardwalk with a sign.</summary>
        void GeyserIsland(BuiltIsland island, Transform theme)
        {
            // The steam material is shared by the geyser's spray drops and by every SmokePuffs
            // cloud below, and the glowing water is shared by the summit pool and every hot pool.
            var sand = _palette.Get(new Color(0.9f, 0.88f, 0.82f));
            var water = _palette.Get(new Color(0.25f, 0.85f, 0.95f), glow: true);
            var steam = _palette.Get(new Color(0.95f, 0.96f, 0.98f));
            // A geyser vent: a water column plus a spray of drops around it (GeyserSpout).
            Transform Geyser(Transform mound)
            {
                // The jet sits 1.3 up the mound, which is the top of the rim: a cylinder primitive
                // is 2 units tall, so the rim's y scale of 0.3 centred at 1.0 spans 0.7 to 1.3.
                var spout = Shapes.Group("Jet", mound, new Vector3(0f, 1.3f, 0f)).transform;
                var column = Shapes.Visual(PrimitiveType.Cylinder, "Column", spout, Vector3.zero, new Vector3(1.6f, 1f, 1.6f),
                    _palette.Get(new Color(0.85f, 0.95f, 1f), glow: true)).transform;
                var drops = Shapes.Group("Spray", spout, Vector3.zero).transform;
                // Six drops are spaced 60 degrees apart on a 1.4 ring, and i % 2 alternates their
                // size between 1.4 and 2.0.
                for (int i = 0; i < 6; i++)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Drop", drops,
                        Quaternion.Euler(0f, i * 60f, 0f) * new Vector3(0f, 0f, 1.4f), Vector3.one * (1.4f + (i % 2) * 0.6f), steam);
                }
                // The positional 20f is the height, as the small jet's call below shows by name.
                // That jet passes offset 4 where this one passes 0.
                spout.gameObject.AddComponent<GeyserSpout>().Init(column, drops, 20f, quiet: 18f, burst: 7f, offset: 0f);
                return spout;
            }

            // The island: sand mound, glowing pool, the geyser and its steam.
            var mound = Summit(island, theme, "Geyser");
            // The mound spans -0.2 to 1.0 and the rim 0.7 to 1.3, so the pool at 1.32 lies just on
            // the rim's top face and stays visible.
            Shapes.Solid(PrimitiveType.Cylinder, "Mound", mound, new Vector3(0f, 0.4f, 0f), new Vector3(9f, 0.6f, 9f), sand);
            Shapes.Solid(PrimitiveType.Cylinder, "Rim", mound, new Vector3(0f, 1f, 0f), new Vector3(5f, 0.3f, 5f), sand);
            Shapes.Visual(PrimitiveType.Cylinder, "Pool", mound, new Vector3(0f, 1.32f, 0f), new Vector3(3.8f, 0.02f, 3.8f), water);
            Geyser(mound);
            Shapes.Group("Steam", mound, new Vector3(0f, 1.4f, 0f)).AddComponent<SmokePuffs>()
                .Init(count: 5, height: 5f, size: 1.4f, speed: 0.25f, material: steam);
            // Reserving a radius of 7 around the centre keeps the pools, pots and boardwalk, which
            // all test IsFree, off the summit.
            island.Take(island.Centre, 7f);

            // Hot pools dotted around the grounds, each with its own steam, colour and (for one)
            // a gentle little jet, so the island reads as geothermal rather than scattered rings.
            var poolTints = new[] { new Color(0.95f, 0.75f, 0.2f), new Color(0.9f, 0.5f, 0.2f), new Color(0.6f, 0.75f, 0.3f) };
            // The pool index advances only when a pool is actually built, so tint cycling, steam
            // speed and the pool == 2 jet follow the built pools rather than the spots. If the 40
            // degree spot is blocked, for example, the 95 degree spot becomes pool 0.
            int pool = 0;
            foreach (var spot in new (float angle, float radius, float scale)[]
            {
                (40f, 0.42f, 5f), (95f, 0.5f, 4f), (-45f, 0.45f, 5.5f), (-100f, 0.55f, 4f), (140f, 0.38f, 3.5f), (-140f, 0.4f, 4.5f)
            })
            {
                var centre = island.At(spot.angle, spot.radius);
                // The clearance checked is scale/2 + 1, but the Take below reserves scale/2 + 1.5.
                // For scale 5 that is 3.5 checked and 4 reserved, so each pool keeps a margin from
                // the next one.
                if (!island.IsFree(centre, spot.scale / 2f + 1f)) continue;
                var pit = Shapes.Group("HotPool", theme, OnGround(centre)).transform;
                // The rim is 1.2 wider than the water and sits just below it, so a tinted ring
                // shows around the water's edge.
                Shapes.Visual(PrimitiveType.Cylinder, "Rim", pit, new Vector3(0f, 0.04f, 0f),
                    new Vector3(spot.scale + 1.2f, 0.04f, spot.scale + 1.2f), _palette.Get(poolTints[pool % poolTints.Length]));
                Shapes.Visual(PrimitiveType.Cylinder, "Water", pit, new Vector3(0f, 0.07f, 0f),
                    new Vector3(spot.scale, 0.04f, spot.scale), water);
                Shapes.Group("Steam", pit, new Vector3(0f, 0.1f, 0f)).AddComponent<SmokePuffs>()
                    .Init(count: 3, height: 3f, size: spot.scale * 0.25f, speed: 0.2f + pool * 0.03f, material: steam);
                if (pool == 2)
                {
                    // A small jet in the third pool.
                    var spring = Shapes.Group("SmallJet", pit, new Vector3(0f, 0.1f, 0f)).transform;
                    var column = Shapes.Visual(PrimitiveType.Cylinder, "Column", spring, Vector3.zero, new Vector3(0.7f, 1f, 0.7f),
                        _palette.Get(new Color(0.85f, 0.95f, 1f), glow: true)).transform;
                    var drops = Shapes.Group("Spray", spring, Vector3.zero).transform;
                    Shapes.Visual(PrimitiveType.Sphere, "Drop", drops, Vector3.zero, Vector3.one * 1.2f, steam);
                    spring.gameObject.AddComponent<GeyserSpout>().Init(column, drops, height: 7f, quiet: 7f, burst: 3.5f, offset: 4f);
                }
                island.Take(centre, spot.scale / 2f + 1.5f);
                pool += 1;
            }

            // Mud pots: shallow, sticky, bubbling.
            for (int i = 0; i < 3; i++)
            {
                // The three pots fall at angles -15, 3 and 21 on the same radius, and any spot
                // already taken is skipped.
                var pit = island.At(-15f + i * 18f, 0.58f);
                if (!island.IsFree(pit, 2f)) continue;
                var pot = Shapes.Group("MudPot", theme, OnGround(pit)).transform;
                Shapes.Visual(PrimitiveType.Cylinder, "Mud", pot, new Vector3(0f, 0.05f, 0f), new Vector3(2.6f, 0.05f, 2.6f),
                    _palette.Get(new Color(0.45f, 0.36f, 0.3f)));
                for (int b = 0; b < 3; b++)
                {
                    // The bubble offsets work out to x = -0.5, 0, 0.5 and z = -0.2, 0.2, -0.2, a
                    // small zigzag across the mud.
                    var bubble = Shapes.Visual(PrimitiveType.Sphere, "Bubble", pot,
                        new Vector3(-0.5f + b * 0.5f, 0.1f, (b % 2) * 0.4f - 0.2f), Vector3.one * 0.35f, _palette.Get(new Color(0.55f, 0.45f, 0.38f))).AddComponent<Spinner>();
                    // Spinner is used here only to bob: it gets no rotation, an amplitude of 0.12
                    // and speeds of 3, 4 and 5, so the bubbles rise out of step.
                    bubble.degreesPerSecond = Vector3.zero;
                    bubble.bobAmplitude = 0.12f;
                    bubble.bobSpeed = 3f + b;
                }
                island.Take(pit, 2f);
            }

            // Boardwalk to the jetty.
            var from = island.At(0f, 0.7f);
            // From lies at radius 0.7 and to at radius 0.2 along angle 0. The group sits at their
            // midpoint, raised by JettyDeck and turned to look along from→to, so the planks laid
            // on local z run the length of the walk.
            var to = island.At(0f, 0.2f);
            var path = Shapes.Group("Boardwalk", theme, OnGround((from + to) / 2f) + Vector3.up * JettyDeck,
                Quaternion.LookRotation(Flat(to - from).normalized)).transform;
            float length = Flat(to - from).magnitude;
            // Planks start at -length/2 and step by 1.2; each is 1.1 deep, leaving a 0.1 gap
            // between boards.
            for (float z = -length / 2f; z < length / 2f; z += 1.2f)
            {
                Shapes.Bevel("Plank", path, new Vector3(0f, 0f, z), new Vector3(2f, 0.12f, 1.1f), 0.03f,
                    _palette.Get(GreyboxPalette.Wood));
            }

            // A sign beside the inland end of the boardwalk, facing the city.
            var quizDock = Shapes.Group("Warning", theme, OnGround(from) + island.Towards(90f) * 2.2f,
                Quaternion.LookRotation(island.ToCity)).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Post", quizDock, new Vector3(0f, 0.9f, 0f), new Vector3(0.14f, 0.9f, 0.14f), _palette.Get(GreyboxPalette.Dark));
            Shapes.Bevel("Board", quizDock, new Vector3(0f, 1.9f, 0f), new Vector3(3.4f, 0.7f, 0.1f), 0.03f,
                _palette.Get(new Color(1f, 0.85f, 0.2f)));
            // The label sits at z 0.07, just in front of the board's face at 0.05 (the board is
            // 0.1 thick), and its text comes from the "island.geyser.sign" key.
            Shapes.ExtrudedLabel(_context.Text.Get("island.geyser.sign"), quizDock, new Vector3(0f, 1.9f, 0.07f), 0.24f,
                new Color(0.15f, 0.1f, 0.05f), new Color(0.1f, 0.08f, 0.04f), 0.02f, _context.Fonts.Heavy);

            // Circles of radius 1.8 are reserved at steps of 0.2 along from→to after everything
            // else here is placed, so later placements that consult IsFree keep off the boardwalk.
            for (float t = 0f; t <= 1f; t += 0.2f) island.Take(Vector3.Lerp(from, to, t), 1.8f);
            // A coast of rock and pebble: the landscape ends in the water instead of a soft blob.
            CoastRocks(island, theme, 16, new Color(0.35f, 0.33f, 0.32f));
        }

        /// <summary>Taiko &amp; Hanami (World Cultures): a pagoda, stone lanterns, a bamboo grove
        /// and pandas, two wandering and one sitting.</summary>
        void BambooIsland(BuiltIsland island, Transform theme)
        {
            // A pagoda: three tiers, each narrower, with eaves under every roof, a gilt spire with
            // a pearl, and a wooden ramp up the side to the first floor.
            var rng = new System.Random(island.Data.Seed);
            // The rng created above drives only the bamboo grove; the pagoda and lanterns use
            // fixed numbers.
            var vermilion = _palette.Get(new Color(0.78f, 0.18f, 0.15f));
            var rooftile = _palette.Get(new Color(0.15f, 0.35f, 0.3f));
            var gold = _palette.Get(new Color(0.95f, 0.75f, 0.25f));

            var pagoda = Summit(island, theme, "Pagoda");
            for (int tier = 0; tier < 3; tier++)
            {
                // Each tier stands TubeHeight above the last, and span shrinks 3.6, 2.8, 2.0, so
                // the floors are 8.2, 6.6 and 5.0 wide.
                float bottom = tier * TubeHeight;
                float span = 3.6f - tier * 0.8f;
                // Floor.
                Shapes.Solid(PrimitiveType.Cube, "Floor", pagoda, new Vector3(0f, bottom + 0.2f, 0f), new Vector3(span * 2f + 1f, 0.4f, span * 2f + 1f),
                    _palette.Get(new Color(0.55f, 0.4f, 0.3f)));
                // Corner posts carry the roof.
                for (int sx = -1; sx <= 1; sx += 2)
                {
                    for (int sz = -1; sz <= 1; sz += 2)
                    {
                        // Four pillars stand at (±span, ±span). Each is 2.6 tall and centred at
                        // bottom + 1.7, so it runs from the floor's top at 0.4 to 3.0, just under
                        // the roof at 3.1.
                        Shapes.Solid(PrimitiveType.Cylinder, "Pillar", pagoda, new Vector3(sx * span, bottom + 1.7f, sz * span), new Vector3(0.4f, 1.3f, 0.4f), vermilion);
                    }
                }
                // Walls on the upper tiers.
                if (tier > 0)
                {
                    // The ground tier is left open. Upper tiers get walls 0.2 inside the pillar
                    // line on each side (span*2 - 0.4).
                    Shapes.Visual(PrimitiveType.Cube, "Walls", pagoda, new Vector3(0f, bottom + 1.6f, 0f), new Vector3(span * 2f - 0.4f, 2.4f, span * 2f - 0.4f),
                        _palette.Get(new Color(0.95f, 0.9f, 0.8f)));
                }
                // Roof with a tilted eave at each corner.
                Shapes.Bevel("Roof", pagoda, new Vector3(0f, bottom + 3.1f, 0f), new Vector3(span * 2f + 3f, 0.35f, span * 2f + 3f),
                    0.12f, rooftile);
                for (int side = 0; side < 4; side++)
                {
                    // Rotating by 45 plus a multiple of 90 degrees points at the roof's diagonals.
                    // The distance (span + 1.5) * 1.38 is close to √2 times the roof's half-width,
                    // which for tier 0 gives 5.1 * 1.38 ≈ 7.04, placing each eave at a corner,
                    // tilted 25 degrees.
                    var rotation = Quaternion.Euler(0f, 45f + side * 90f, 0f);
                    Shapes.Visual(PrimitiveType.Cube, "Eave", pagoda, rotation * new Vector3(0f, bottom + 3.35f, (span + 1.5f) * 1.38f),
                        new Vector3(0.4f, 0.25f, 1.2f), rooftile, rotation * Quaternion.Euler(-25f, 0f, 0f));
                }
            }
            // Gilt spire and pearl.
            Shapes.Visual(PrimitiveType.Cylinder, "Spire", pagoda, new Vector3(0f, 11.6f, 0f), new Vector3(0.25f, 1.6f, 0.25f), gold);
            // The spire spans 10.0 to 13.2, so the pearl at 13.3 caps its tip.
            Shapes.Visual(PrimitiveType.Sphere, "Pearl", pagoda, new Vector3(0f, 13.3f, 0f), Vector3.one * 0.5f, gold);
            // A sloped wooden ramp up the side so visitors can reach the first deck.
            Shapes.Solid(PrimitiveType.Cube, "Ramp", pagoda, new Vector3(5.2f, 1.75f, -1f), new Vector3(1.8f, 0.25f, 9.4f),
                _palette.Get(new Color(0.55f, 0.4f, 0.3f)), Quaternion.Euler(-22f, 0f, 0f));
            // Fold the static greybox pieces into a few shared meshes.
            Batching.Combine(pagoda.gameObject);
            // The radius of 8 reserved here keeps the bamboo clumps and pandas clear of the pagoda
            // and its ramp.
            island.Take(island.Centre, 8f);

            // Stone lanterns (toro) around the landscape gardens.
            for (int i = 0; i < 4; i++)
            {
                // Integer division pairs the lanterns: i = 0 and 1 sit at radius JettyDeck, i = 2
                // and 3 sit 0.2 further out, and i % 2 alternates their angle between -18 and 18.
                var spot = island.At(-18f + (i % 2) * 36f, JettyDeck + (i / 2) * 0.2f);
                var lanternModel = Shapes.Group("StoneLantern", theme, OnGround(spot)).transform;
                var stone = _palette.Get(new Color(0.65f, 0.65f, 0.62f));
                Shapes.Solid(PrimitiveType.Cylinder, "Foot", lanternModel, new Vector3(0f, 0.5f, 0f), new Vector3(0.35f, 0.5f, 0.35f), stone);
                Shapes.Visual(PrimitiveType.Cube, "Light", lanternModel, new Vector3(0f, 1.25f, 0f), new Vector3(0.6f, 0.5f, 0.6f), _palette.Get(new Color(1f, 0.85f, 0.5f), glow: true));
                Shapes.Visual(PrimitiveType.Cube, "Cap", lanternModel, new Vector3(0f, 1.62f, 0f), new Vector3(0.95f, 0.22f, 0.95f), stone, Quaternion.Euler(0f, 45f, 0f));
                island.Take(spot, 0.8f);
            }

            // A grove of bamboo clumps scattered around the island. The green runs through
            // several tints, so the grove isn't one tone.
            var bambooTints = new[] { new Color(0.45f, 0.72f, 0.25f), new Color(0.35f, 0.62f, 0.22f), new Color(0.55f, 0.75f, 0.3f) };
            // Every cane, ring and leaf cap goes into one group at the origin, so that
            // Batching.Combine can merge the whole grove afterwards.
            var bambooField = Shapes.Group("Bamboo", theme, Vector3.zero).transform;
            for (int stack = 0; stack < 14; stack++)
            {
                // The angle steps of 25.7 degrees spread 14 clumps almost exactly around a full
                // turn (14 × 25.7 = 359.8). The radius draw happens before the IsFree test, but a
                // skipped clump draws none of its pole values, so one skip shifts the random
                // values that every later clump receives.
                var anchor = island.At(stack * 25.7f + 10f, 0.4f + 0.38f * (float)rng.NextDouble());
                if (!island.IsFree(anchor, 2.6f)) continue;
                for (int pole = 0; pole < 11; pole++)
                {
                    // Each pole is scattered up to ±2 from the anchor on x and z, and its base is
                    // dropped onto the ground.
                    var jitter = new Vector3((float)rng.NextDouble() * 4f - 2f, 0f, (float)rng.NextDouble() * 4f - 2f);
                    var basePoint = OnGround(anchor + jitter);
                    // Heights run from 6 to 10, and the lean is up to ±4 degrees about both x and
                    // z.
                    float height = 6f + (float)rng.NextDouble() * 4f;
                    var lean = Quaternion.Euler(((float)rng.NextDouble() * 8f) - 4f, 0f, ((float)rng.NextDouble() * 8f) - 4f);
                    var stem = _palette.Get(bambooTints[rng.Next(bambooTints.Length)]);
                    // The centre is set half the height up along the leaned axis, and the y scale
                    // is height/2 because the cylinder primitive is 2 tall, so each cane's base
                    // rests on basePoint.
                    Shapes.Visual(PrimitiveType.Cylinder, "Cane", bambooField, basePoint + lean * new Vector3(0f, height / 2f, 0f),
                        new Vector3(0.22f, height / 2f, 0.22f), stem, lean);
                    // Node rings sit at a quarter, a half and three quarters of the height, tilted
                    // with the cane.
                    for (int node = 1; node < 4; node++)
                    {
                        Shapes.Visual(PrimitiveType.Cylinder, "Ring", bambooField,
                            basePoint + lean * new Vector3(0f, height * node / 4f, 0f), new Vector3(0.26f, 0.04f, 0.26f),
                            _palette.Get(new Color(0.3f, 0.48f, 0.18f)), lean);
                    }
                    // The leaf cap is placed at the leaned tip but keeps no lean rotation of its
                    // own.
                    Shapes.Visual(PrimitiveType.Sphere, "Leaves", bambooField,
                        basePoint + lean * new Vector3(0f, height, 0f), new Vector3(1.6f, 0.9f, 1.6f), _palette.Get(new Color(0.3f, 0.6f, 0.25f)));
                }
                // Each clump of poles reads as solid grove: one wide capsule hems players in
                // instead of letting them slip between shafts.
                var clump = Shapes.Group("GroveSolid", theme, OnGround(anchor) + Vector3.up * 2f);
                // The collider is the group's only component. It is centred 2 up with a height of
                // 4, so it spans from the ground to 4, and the 2.8 Take reserves a little more
                // than the 2.6 tested.
                var capsule = clump.AddComponent<CapsuleCollider>();
                capsule.radius = 1.8f;
                capsule.height = 4f;
                island.Take(anchor, 2.8f);
            }
            // Fold the grove's canes into a few shared meshes.
            Batching.Combine(bambooField.gameObject);

            // Two wandering pandas and one sitting panda.
            var coast = new Vector2(island.Coast * 0.35f, island.Coast * 0.35f);
            // Both wandering pandas get this same point at angle 0, radius 0.45, along with the
            // coast vector.
            var beachEdge = island.At(0f, 0.45f);
            for (int i = 0; i < 2; i++)
            {
                // The pandas start at -40 degrees and at -40 + InteriorSpacing, and the lambda
                // builds each one's model in the standing pose.
                WanderingBeast(theme, "Panda", island.At(-40f + i * InteriorSpacing, 0.45f), beachEdge, coast, 0.45f, 0.04f,
                    model => Panda(model, sitting: false));
            }
            // The sitting panda is placed at 30 degrees, 0.66. Its reservation uses the
            // transform's position after Facing has placed it.
            var sittingPanda = Facing(theme, "SittingPanda", island, island.At(30f, 0.66f));
            Panda(sittingPanda, sitting: true);
            island.Take(sittingPanda.position, 1.5f);
        }

        /// <summary>Builds a greybox panda on <paramref name="model"/>, facing local +Z, either
        /// sitting or standing on four legs. Returns the model's size.</summary>
        Vector3 Panda(Transform model, bool sitting)
        {
            var cream = _palette.Get(new Color(0.96f, 0.95f, 0.92f));
            var black = _palette.Get(new Color(0.1f, 0.1f, 0.12f));
            if (sitting)
            {
                // A sitting panda.
                Shapes.Visual(PrimitiveType.Sphere, "Body", model, new Vector3(0f, 0.7f, 0f), new Vector3(1.1f, 1.3f, 1f), cream, null, true);
                Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 1.55f, 0.1f), new Vector3(0.75f, 0.68f, 0.7f), cream, null, true);
                // The side loop mirrors each leg, arm, ear and patch across x = 0.
                for (int side = -1; side <= 1; side += 2)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Leg", model, new Vector3(side * 0.35f, 0.25f, 0.45f), new Vector3(0.4f, 0.35f, 0.6f), black, null, true);
                    Shapes.Visual(PrimitiveType.Sphere, "Arm", model, new Vector3(side * 0.42f, 0.95f, 0.38f), new Vector3(0.3f, 0.6f, 0.3f), black, Quaternion.Euler(-40f, 0f, 0f), true);
                    Shapes.Visual(PrimitiveType.Sphere, "Ear", model, new Vector3(side * 0.28f, 1.88f, 0.05f), Vector3.one * 0.22f, black, null, true);
                    Shapes.Visual(PrimitiveType.Sphere, "Patch", model, new Vector3(side * 0.15f, 1.6f, 0.4f), new Vector3(0.17f, 0.2f, 0.06f), black, null, true);
                }
                Shapes.Visual(PrimitiveType.Sphere, "Nose", model, new Vector3(0f, 1.45f, 0.45f), Vector3.one * 0.1f, black);
                // A bamboo cane resting against him.
                Shapes.Visual(PrimitiveType.Cylinder, "Cane", model, new Vector3(0.05f, 1.2f, 0.6f), new Vector3(0.08f, 0.8f, 0.08f),
                    _palette.Get(new Color(0.45f, 0.72f, 0.25f)), Quaternion.Euler(20f, 0f, -30f));
                // The sitting pose returns an upright size, 1.1 wide by 2 tall. The standing pose
                // below returns one that is longer in z, since the model faces +Z.
                return new Vector3(1.1f, 2f, 1.1f);
            }

            // A panda standing on all fours.
            Shapes.Visual(PrimitiveType.Sphere, "Body", model, new Vector3(0f, 0.75f, 0f), new Vector3(1.05f, 0.95f, 1.6f), cream, null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Shoulders", model, new Vector3(0f, 0.8f, 0.25f), new Vector3(1.1f, 0.6f, 0.6f), black, null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 1.05f, 0.95f), new Vector3(0.75f, 0.68f, 0.7f), cream, null, true);
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Ear", model, new Vector3(side * 0.28f, 1.38f, 0.9f), Vector3.one * 0.22f, black, null, true);
                Shapes.Visual(PrimitiveType.Sphere, "Patch", model, new Vector3(side * 0.15f, 1.1f, 1.27f), new Vector3(0.17f, 0.2f, 0.06f), black, null, true);
                // Together with side, this loop puts one leg at each of the four corners (±0.32,
                // ±0.45).
                for (int end = -1; end <= 1; end += 2)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Leg", model, new Vector3(side * 0.32f, 0.25f, end * 0.45f), new Vector3(0.32f, 0.25f, 0.32f), black, null, true);
                }
            }
            Shapes.Visual(PrimitiveType.Sphere, "Nose", model, new Vector3(0f, 0.98f, 1.3f), Vector3.one * 0.1f, black);
            // This size is about the same as the body sphere's scale, lengthened slightly in z to
            // take in the head.
            return new Vector3(1f, 1.4f, 1.8f);
        }
    }
}
