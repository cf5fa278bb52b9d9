/*
 * Builds three themed islands for the city: a mangrove lagoon, a stepped pyramid with ruins, and a
 * fossil dig. Each builder takes a BuiltIsland and a theme transform and places Unity primitives
 * through the Shapes helpers, with colours taken from _palette. Free-standing pieces are usually
 * tested with island.IsFree and then reserved with island.Take, so whatever runs earlier claims
 * its ground first. Each finished group goes to Batching.Combine only after all of its children
 * exist. Random choices come from a System.Random seeded with island.Data.Seed, so the same seed
 * repeats the same layout.
 */
namespace DralaRia.Game.World
{
    using DralaRia.Content;
    using UnityEngine;

    public sealed partial class ZenvovanCityBuilder
    {
        // ------------------------------------------------- LAGOON

        private void MangroveIsland(BuiltIsland island, Transform theme)
        {
            // Only the mangrove loop draws from this generator; the lagoons, boardwalk and
            // flamingos use fixed angles and offsets.
            var rng = new System.Random(island.Data.Seed);
            var water = _palette.Get(new Color(0.3f, 0.65f, 0.6f), true);
            var bark = _palette.Get(new Color(0.4f, 0.3f, 0.22f), false);
            var leaves = new[] { _palette.Get(new Color(0.18f, 0.48f, 0.25f), false), _palette.Get(new Color(0.25f, 0.55f, 0.28f), false) };

            // Lagoons: low translucent discs on the water.
            var lagoons = new[] { (40f, 0.45f, 9f), (-40f, 0.5f, 10f), (120f, 0.4f, 7f), (-120f, 0.42f, 8f), (0f, 0.15f, 6f) };
            // Each tuple holds an angle in degrees, a radial fraction for island.At, and a size;
            // the flamingos below reuse the first four entries. Lagoons are tested with IsFree but
            // never reserved with Take.
            foreach (var (angle, y, r) in lagoons)
            {
                var pos = island.At(angle, y);
                // The free test uses half the size as its radius. A lagoon skipped here still gets
                // flamingos later.
                if (!island.IsFree(pos, r / 2)) continue;
                // The disc is lifted 0.04 above the ground point. Scaling to r by r*0.8 and
                // turning it by the placement angle makes an ellipse that lies along its bearing.
                Shapes.Visual(PrimitiveType.Cylinder, "Lagoon", theme, OnGround(pos) + Vector3.up * 0.04f,
                    new Vector3(r, 0.04f, r * 0.8f), water, Quaternion.Euler(0, angle, 0));
            }

            var grove = Shapes.Group("Mangroves", theme).transform;
            var placed = 0;
            // Runs at most 120 attempts and stops after 30 trees. A rejected spot still uses up
            // its attempt and its random draws, so crowded islands get fewer trees.
            for (var i = 0; i < 120 && placed < 30; i++)
            {
                // Attempts 0, 3, 6 and so on aim for the rim band 0.85–1.05, and the rest land in
                // 0.25–0.8. For example, i = 3 with a draw of 0.5 gives 0.95.
                var rim = i % 3 == 0 ? 0.85f + 0.2f * (float)rng.NextDouble() : 0.25f + 0.55f * (float)rng.NextDouble();
                var pos = island.At((float)rng.NextDouble() * 360f, rim);
                if (!island.IsFree(pos, 2.5f)) continue;
                var ground = OnGround(pos);
                // This works out to a trunk base at max(ground.y, -0.6) + 1.4, so a trunk never
                // starts below 0.8. Ground at y = -2 gives a depth of 2.8; ground at or above -0.6
                // gives 1.4.
                var depth = Mathf.Max(0, -0.6f - ground.y) + 1.4f;
                var crownAt = ground + Vector3.up * depth;

                // Propped roots leaning out of the mud under the trunk, the way a mangrove holds the water at bay.
                for (var r = 0; r < 6; r++)
                {
                    // Six roots sit 60° apart. Adding i*7° turns each tree's fan, so neighbouring
                    // trees don't line up.
                    var dir = Quaternion.Euler(0, r * 60f + i * 7f, 0) * Vector3.forward;
                    // Tilts each root from vertical toward up*depth + dir*1.3. Shallow ground
                    // therefore leans roots further out than deep mud.
                    var lean = Quaternion.FromToRotation(Vector3.up, (Vector3.up * depth + dir * 1.3f).normalized);
                    // The root's centre sits 0.65 out at half depth. A y scale of depth/2 + 0.15
                    // makes it reach a little past both ground and crown base, given Unity's
                    // two-unit primitive cylinder.
                    Shapes.Visual(PrimitiveType.Cylinder, "Root", grove, ground + dir * 0.65f + Vector3.up * depth / 2,
                        new Vector3(0.12f, depth / 2 + 0.15f, 0.12f), bark, lean);
                }

                // Height lies between 2.5 and 4. With the centre at height/2 and a y scale of
                // height/2, the trunk spans from crownAt to crownAt + height.
                var height = 2.5f + 1.5f * (float)rng.NextDouble();
                Shapes.Visual(PrimitiveType.Cylinder, "Trunk", grove, crownAt + Vector3.up * height / 2,
                    new Vector3(0.3f, height / 2, 0.3f), bark);
                // The crown sits 0.8 above the trunk top. It alternates between the two leaf
                // colours by attempt index, not by tree count.
                Shapes.Visual(PrimitiveType.Sphere, "Crown", grove, crownAt + Vector3.up * (height + 0.8f),
                    new Vector3(4, 2.6f, 4), leaves[i % 2]);

                // One capsule solid per tree, spanning roots and trunk.
                var solid = Shapes.Group("TreeSolid", theme, crownAt + Vector3.up * height / 2).AddComponent<CapsuleCollider>();
                solid.radius = 0.6f;
                solid.height = height + depth;
                // Reserves 2.4 around the tree, so later IsFree(…, 2.5f) tests in this loop reject
                // overlapping spots.
                island.Take(pos, 2.4f);
                placed++;
            }
            // Runs once, after every root, trunk and crown of all trees has been parented to
            // grove.
            Batching.Combine(grove.gameObject);

            // The mangrove-board boardwalk: three deck runs, post every third board.
            var wood = _palette.Get(GreyboxPalette.Wood, false);
            var rail = _palette.Get(new Color(0.45f, 0.3f, 0.18f), false);
            // Four waypoints, each an angle and a radial fraction, make three straight deck runs.
            var waypoints = new[] { island.At(-10, 0.66f), island.At(10, 0.3f), island.At(-50, 0.2f), island.At(-40, 0.42f) };
            for (var s = 0; s < waypoints.Length - 1; s++)
            {
                var from = waypoints[s];
                var to = waypoints[s + 1];
                var run = Flat(to - from).magnitude;
                // Centring the group at the midpoint and facing it along the segment puts the run
                // on local z from -run/2 to run/2.
                var walk = Shapes.Group("Boardwalk", theme, (from + to) / 2, Quaternion.LookRotation(Flat(to - from).normalized)).transform;
                // Planks go every 1.2 from one end, and the last one lands at or before run/2. For
                // example, run 7 gives -3.5, -2.3, -1.1, 0.1, 1.3 and 2.5, which is six planks.
                // Each plank is 1.25 deep, so neighbours overlap by 0.05.
                for (float along = -run / 2; along <= run / 2; along += 1.2f)
                {
                    // Converts the local slot to world space so the terrain can be sampled under
                    // each plank. The plank then uses ground + 0.6 as its local y.
                    var p = walk.TransformPoint(new Vector3(0, 0, along));
                    var deckY = GroundAt(p.x, p.z) + 0.6f;
                    Shapes.Bevel("Plank", walk, new Vector3(0, deckY, along), new Vector3(2.2f, 0.12f, 1.25f), 0.03f, wood);
                    // Places a post where along/1.2 rounds to a multiple of three. With run 7 the
                    // ratios -2.92, -1.92, -0.92, 0.08, 1.08 and 2.08 round to -3, -2, -1, 0, 1
                    // and 2, so the first and fourth planks get posts.
                    if (Mathf.RoundToInt(along / 1.2f) % 3 == 0)
                    {
                        foreach (var side in new[] { -1f, 1f })
                            Shapes.Visual(PrimitiveType.Cylinder, "Post", walk, new Vector3(side * 1f, deckY - 0.3f, along),
                                new Vector3(0.14f, 0.6f, 0.14f), rail);
                    }
                }
                Batching.Combine(walk.gameObject);
                // Reserves circles of radius 2 at t = 0, 0.2, … along the segment. This happens
                // after the planks are laid, so it only affects later IsFree tests on this island.
                for (float t = 0f; t <= 1f; t += 0.2f) island.Take(Vector3.Lerp(from, to, t), 2f);
            }

            // Pink flamingos on toothpick legs wading by the lagoons.
            for (var f = 0; f < 9; f++)
            {
                // Nine birds cycle through the first four lagoons, so lagoon 0 gets three birds (f
                // = 0, 4, 8), the others get two each, and the fifth lagoon gets none. Each bird
                // sits size*0.3 from its lagoon's centre, in a direction turned 97° per bird.
                // Placement ignores IsFree.
                var (angle, rim, size) = lagoons[f % 4];
                var pos = island.At(angle, rim)
                        + Quaternion.Euler(0, f * 97f, 0) * Vector3.forward * (size * 0.3f);
                var bird = Shapes.Group("Flamingo", theme, OnGround(pos), Quaternion.Euler(0, f * 53f, 0)).transform;
                var pink = _palette.Get(new Color(1f, 0.55f, 0.6f), false);
                Shapes.Visual(PrimitiveType.Cylinder, "Leg", bird, new Vector3(0, 0.55f, 0), new Vector3(0.05f, 0.55f, 0.05f), pink);
                Shapes.Visual(PrimitiveType.Sphere, "Body", bird, new Vector3(0, 1.2f, 0), new Vector3(0.45f, 0.4f, 0.7f), pink, smooth: true);
                Shapes.Visual(PrimitiveType.Cylinder, "Neck", bird, new Vector3(0, 1.6f, 0.25f), new Vector3(0.07f, 0.38f, 0.07f), pink, Quaternion.Euler(15, 0, 0));
                Shapes.Visual(PrimitiveType.Sphere, "Head", bird, new Vector3(0, 1.98f, 0.36f), Vector3.one * 0.16f, pink, smooth: true);
                Shapes.Visual(PrimitiveType.Cube, "Beak", bird, new Vector3(0, 1.94f, 0.48f), new Vector3(0.05f, 0.06f, 0.16f), _palette.Get(GreyboxPalette.Dark, false), Quaternion.Euler(30, 0, 0));
                // Yaw speed runs from 6 to 14 degrees per second and bob speed from 1.0 to 1.8, so
                // no two birds move in step.
                var float_ = bird.gameObject.AddComponent<Spinner>();
                float_.degreesPerSecond = new Vector3(0, 6f + f, 0); float_.bobAmplitude = 0.03f; float_.bobSpeed = 1f + f * 0.1f;
            }
        }

        // ------------------------------------------------- CHAOS ISLAND

        private void RuinsIsland(BuiltIsland island, Transform theme)
        {
            var stone = new Color(0.7f, 0.68f, 0.6f);
            var moss = new Color(0.55f, 0.6f, 0.45f);
            // Tiers, stairway and temple are all parented to the returned hill, so the single
            // combine below covers them.
            var hill = Summit(island, theme, "Pyramid");
            for (var i = 0; i < 5; i++)
            {
                // Half-widths are 9.5, 7.8, 6.1, 4.4 and 2.7, and the tier centres sit at 0.7, 2.7
                // and so on up to 8.7. Tier 4's top is therefore 9.7, which matches mesaH. Colours
                // alternate between plain and mossy stone.
                var w = 9.5f - i * 1.7f;
                Shapes.Bevel("Tier" + i, hill, new Vector3(0, 2 * (i + 0.5f) - 0.3f, 0), new Vector3(2 * w, 2, 2 * w), 0.1f,
                    _palette.Get(i % 2 == 0 ? stone : Color.Lerp(stone, moss, 0.4f), false));
            }

            // A stepped stairway up the south face, from the top tier's edge down past the base.
            const float mesaH = 9.7f, mesaR = 9.5f;
            // topR = 2.7 is the top tier's half-width, and run = 7.4. The slope is atan2(9.7,
            // 7.4), about 52.7°, and the slab is about 12.2 long. Changing the tier step or count
            // means changing these constants too.
            const float topR = mesaR - 4 * 1.7f;
            const float run = mesaR - topR + 0.6f;
            var slope = Mathf.Atan2(mesaH, run) * Mathf.Rad2Deg;
            var slab = Mathf.Sqrt(mesaH * mesaH + run * run);
            // Centred at mid-height and midway along the run, shifted back 0.3. Tilting by the
            // slope about x drops the slab's +z end toward the base.
            Shapes.Solid(PrimitiveType.Cube, "Stairway", hill, new Vector3(0, mesaH / 2, topR + run / 2 - 0.3f),
                new Vector3(3.6f, 0.3f, slab), _palette.Get(new Color(0.78f, 0.75f, 0.66f), false), Quaternion.Euler(slope, 0, 0));
            for (var s = 0; s < 18; s++)
            {
                // Step s sits at the midpoint fraction (s + 0.5)/18, on the same line as the slab
                // plus 0.12. For example, s = 0 gives frac ≈ 0.028, y ≈ 9.55 and z ≈ 2.6.
                var frac = (s + 0.5f) / 18f;
                Shapes.Visual(PrimitiveType.Cube, "Step", hill, new Vector3(0, mesaH * (1 - frac) + 0.12f, topR + run * frac - 0.3f),
                    new Vector3(3.6f, 0.08f, 0.3f), _palette.Get(new Color(0.6f, 0.58f, 0.5f), false));
            }

            // The temple on top: two walls, a back, a lintel, and the crest on the face.
            var temple = Shapes.Group("Temple", hill, new Vector3(0, mesaH, -0.5f)).transform;
            foreach (var side in new[] { -1f, 1f })
                Shapes.Solid(PrimitiveType.Cube, "Wall", temple, new Vector3(side * 1.9f, 1.4f, 0), new Vector3(1.4f, 2.8f, 4), _palette.Get(stone, false));
            Shapes.Solid(PrimitiveType.Cube, "Back", temple, new Vector3(0, 1.4f, -1.6f), new Vector3(2.4f, 2.8f, 0.8f), _palette.Get(stone, false));
            Shapes.Solid(PrimitiveType.Cube, "Lintel", temple, new Vector3(0, 3.2f, 0), new Vector3(5.2f, 0.8f, 4.2f), _palette.Get(stone, false));
            Shapes.Visual(PrimitiveType.Cube, "Crest", temple, new Vector3(0, 4.3f, -0.6f), new Vector3(3.6f, 1.4f, 0.4f), _palette.Get(new Color(0.75f, 0.35f, 0.25f), false));
            Batching.Combine(hill.gameObject);
            // Radius 11 covers the base half-width of 9.5 plus a margin.
            island.Take(island.Centre, 11);

            // A row of carved stelae, each turned about, then the ball court.
            var glyph = _palette.Get(new Color(0.5f, 0.48f, 0.42f), false);
            for (var i = 0; i < 4; i++)
            {
                // Stelae stand at -30°, -10°, 10° and 30°, each one skipped if it is blocked.
                var pos = island.At(-30 + i * 20, 0.45f);
                if (!island.IsFree(pos, 1.2f)) continue;
                var stela = Facing(theme, "Stela", island, pos);
                // The glyphs sit at local z = 0.24, just in front of the slab's 0.225 half-depth.
                // The 180° turn flips which way that carved face points.
                stela.Rotate(0, 180, 0);
                Shapes.Solid(PrimitiveType.Cube, "Stone", stela, new Vector3(0, 1.3f, 0), new Vector3(1.2f, 2.6f, 0.45f), _palette.Get(stone, false));
                for (var g = 0; g < 3; g++)
                    Shapes.Visual(PrimitiveType.Cube, "Glyph", stela, new Vector3(0, 0.6f + g * 0.7f, 0.24f), new Vector3(0.8f, 0.5f, 0.04f), glyph);
                island.Take(pos, 1.2f);
            }
            // The court is placed without an IsFree test; it only reserves its ground afterwards.
            var ballCourt = island.At(-90f, 0.55f);
            var court = Facing(theme, "BallCourt", island, ballCourt);
            court.Rotate(0, 90, 0);
            foreach (var side in new[] { -1f, 1f })
            {
                // Banks lean 18° each way about z. Rings turned 90° about z stand on edge, with
                // their faces toward the court's centre line.
                Shapes.Solid(PrimitiveType.Cube, "Bank", court, new Vector3(side * 3.6f, 1, 0), new Vector3(2.4f, 2, 12), _palette.Get(stone, false), Quaternion.Euler(0, 0, side * 18));
                Shapes.Solid(PrimitiveType.Cylinder, "Ring", court, new Vector3(side * 2.4f, 2.6f, 0), new Vector3(1.1f, 0.12f, 1.1f), _palette.Get(Color.Lerp(stone, moss, 0.5f), false), Quaternion.Euler(0, 0, 90));
            }
            Shapes.Visual(PrimitiveType.Cube, "Floor", court, new Vector3(0, 0.02f, 0), new Vector3(5, 0.04f, 12), _palette.Get(new Color(0.85f, 0.78f, 0.6f), false));
            // The ball is parented to theme, not court, so its world position comes from
            // court.TransformPoint.
            IslandProp(Shapes.Solid(PrimitiveType.Sphere, "RubberBall", theme, court.TransformPoint(new Vector3(0, 0.5f, 2)), Vector3.one * 0.6f, _palette.Get(new Color(0.18f, 0.15f, 0.12f), false)),
                2f, 0.7f, "prop.rubber_ball");
            island.Take(ballCourt, 7);

            // Fallen columns along the outer ring.
            var rng = new System.Random(island.Data.Seed);
            for (var i = 0; i < 5; i++)
            {
                // Columns sit at 60°, 82°, … up to 148°. A blocked spot skips both of its draws,
                // which moves the colours of the columns after it.
                var pos = island.At(60 + i * 22, 0.6f);
                if (!island.IsFree(pos, 2)) continue;
                // Turning 90° about x lays the cylinder on its side, at a random yaw.
                Shapes.Solid(PrimitiveType.Cylinder, "FallenColumn", theme, OnGround(pos) + Vector3.up * 0.5f,
                    new Vector3(1, 1.4f, 1), _palette.Get(Color.Lerp(stone, moss, (float)rng.NextDouble()), false),
                    Quaternion.Euler(90, rng.Next(360), 0));
                island.Take(pos, 1.6f);
            }
        }

        // ------------------------------------------------- DINO ISLAND

        private void FossilsIsland(BuiltIsland island, Transform theme)
        {
            var bone = _palette.Get(new Color(0.93f, 0.88f, 0.75f), false);
            var earth = _palette.Get(new Color(0.8f, 0.66f, 0.45f), false);
            var pit = Summit(island, theme, "Dig");
            Shapes.Visual(PrimitiveType.Cube, "Pit", pit, new Vector3(0, 0.03f, 0), new Vector3(16, 0.06f, 10), earth);
            var sightline = _palette.Get(new Color(0.95f, 0.3f, 0.25f), false);
            // The loop variable z is used as the x coordinate. It gives nine strings from -8 to 8,
            // each with pegs at both long edges. The 8.01 bound keeps the last step despite float
            // drift.
            for (float z = -8f; z <= 8.01f; z += 2f)
            {
                Shapes.Visual(PrimitiveType.Cube, "StringZ", pit, new Vector3(z, 0.3f, 0), new Vector3(0.03f, 0.03f, 10), sightline);
                foreach (var side in new[] { -1f, 1f })
                    Shapes.Solid(PrimitiveType.Cube, "Peg", pit, new Vector3(z, 0.2f, side * 5), new Vector3(0.1f, 0.4f, 0.1f), _palette.Get(GreyboxPalette.Wood, false));
            }
            // Cross strings run at -5, -3, -1, 1, 3 and 5.
            for (float x = -5f; x <= 5.01f; x += 2f)
                Shapes.Visual(PrimitiveType.Cube, "StringX", pit, new Vector3(0, 0.3f, x), new Vector3(16, 0.03f, 0.03f), sightline);

            // The half-buried skeleton: twenty-two vertebrae along the arch.
            for (var i = 0; i < 22; i++)
            {
                // The variable y is used as the z coordinate. Vertebrae run x = -7 to 7 along
                // 2.2·sin(1.2πt) - 0.8, which starts at -0.8 (the skull's z) and ends near -2.09.
                // Size peaks at 0.55 mid-spine.
                var t = i / 21f;
                var x = Mathf.Lerp(-7, 7, t);
                var y = 2.2f * Mathf.Sin(t * Mathf.PI * 1.2f) - 0.8f;
                var r = Mathf.Lerp(0.25f, 0.55f, Mathf.Sin(t * Mathf.PI));
                Shapes.Visual(PrimitiveType.Sphere, "Vertebra", pit, new Vector3(x, 0.12f, y), new Vector3(r, r * 0.6f, r), bone, smooth: true);
                // Only i = 8 to 14 fall inside 0.35 < t < 0.7, so seven vertebrae get a pair of
                // ribs each, 14 ribs in all.
                if (t > 0.35f && t < 0.7f)
                    foreach (var side in new[] { -1f, 1f })
                        Shapes.Visual(PrimitiveType.Capsule, "Rib", pit, new Vector3(x, 0.1f, y + side * 0.9f),
                            new Vector3(0.12f, 0.8f, 0.12f), bone, Quaternion.Euler(90, 0, side * 10));
            }
            Shapes.Visual(PrimitiveType.Sphere, "Skull", pit, new Vector3(-7.5f, 0.15f, -0.8f), new Vector3(0.7f, 0.4f, 0.45f), bone, smooth: true);
            // Each leg bone's yaw is x*20°, so bones on opposite sides splay in different
            // directions.
            foreach (var (x, y) in new[] { (-1.5f, 1.8f), (1.5f, 2.6f), (-1f, -2.6f), (2f, -2.2f) })
                Shapes.Visual(PrimitiveType.Capsule, "LegBone", pit, new Vector3(x, 0.15f, y), new Vector3(0.3f, 1f, 0.3f), bone, Quaternion.Euler(90, x * 20, 0));
            Batching.Combine(pit.gameObject);
            // Reserves radius 9 around the centre, after the pit and skeleton are combined.
            island.Take(island.Centre, 9);

            // A mounted skeleton on its plinth.
            var bronto = island.At(60, 0.5f);
            var brontoHill = Facing(theme, "Skeleton", island, bronto);
            brontoHill.Rotate(0, 90, 0);
            Shapes.Solid(PrimitiveType.Cube, "Plinth", brontoHill, new Vector3(0, 0.3f, 0), new Vector3(3, 0.6f, 7), _palette.Get(new Color(0.55f, 0.5f, 0.45f), false));
            for (var i = 0; i < 16; i++)
            {
                var t = i / 15f;
                var z = Mathf.Lerp(-3, 2.6f, t);
                // The spine runs z = -3 to 2.6, at height 3 with a 0.6 hump. For t < 0.2 it dips
                // by up to 0.8, so the tail end starts at 2.2.
                var y = 3f + 0.6f * Mathf.Sin(t * Mathf.PI) - (t < 0.2f ? (0.2f - t) * 4 : 0);
                Shapes.Visual(PrimitiveType.Sphere, "Vertebra", brontoHill, new Vector3(0, y, z), Vector3.one * Mathf.Lerp(0.2f, 0.4f, Mathf.Sin(t * Mathf.PI)), bone, smooth: true);
            }
            // The skull sits at z = 3.2, just past the last vertebra at 2.6. The jaw is tipped 12°
            // below it.
            Shapes.Visual(PrimitiveType.Cube, "Skull", brontoHill, new Vector3(0, 3.6f, 3.2f), new Vector3(0.7f, 0.8f, 1.3f), bone);
            Shapes.Visual(PrimitiveType.Cube, "Jaw", brontoHill, new Vector3(0, 3.05f, 3.25f), new Vector3(0.6f, 0.2f, 1.1f), bone, Quaternion.Euler(12, 0, 0));
            foreach (var side in new[] { -1f, 1f })
            {
                Shapes.Visual(PrimitiveType.Capsule, "Thigh", brontoHill, new Vector3(side * 0.45f, 2.2f, 0.1f), new Vector3(0.3f, 0.75f, 0.3f), bone, Quaternion.Euler(-20, 0, 0));
                Shapes.Visual(PrimitiveType.Capsule, "Shin", brontoHill, new Vector3(side * 0.45f, 1.1f, 0.1f), new Vector3(0.22f, 0.65f, 0.22f), bone, Quaternion.Euler(15, 0, 0));
                Shapes.Visual(PrimitiveType.Capsule, "Arm", brontoHill, new Vector3(side * 0.35f, 2.9f, 2.1f), new Vector3(0.1f, 0.3f, 0.1f), bone, Quaternion.Euler(50, 0, 0));
                // Four ribs per side run from z = 0.6 to 1.65, each tipped 15° outward.
                for (var r = 0; r < 4; r++)
                    Shapes.Visual(PrimitiveType.Capsule, "Rib", brontoHill, new Vector3(side * 0.3f, 2.6f, 0.6f + r * 0.35f), new Vector3(0.07f, 0.45f, 0.07f), bone, Quaternion.Euler(0, 0, side * 15));
            }
            Batching.Combine(brontoHill.gameObject);
            island.Take(bronto, 4.5f);

            // Two tents beside the dig.
            var tentColors = new[] { new Color(0.95f, 0.75f, 0.3f), new Color(0.35f, 0.6f, 0.4f) };
            for (var ti = 0; ti < 2; ti++)
            {
                // Tents stand at -60° and -90°. A blocked spot drops its tent and keeps no
                // reservation.
                var pos = island.At(-60 - ti * 30, 0.62f);
                if (!island.IsFree(pos, 2.5f)) continue;
                var tent = Facing(theme, "Tent", island, pos);
                foreach (var side in new[] { -1f, 1f })
                    Shapes.Solid(PrimitiveType.Cube, "Canvas", tent, new Vector3(side * 0.85f, 0.95f, 0), new Vector3(0.08f, 2.3f, 3), _palette.Get(tentColors[ti], false), Quaternion.Euler(0, 0, side * 35));
                island.Take(pos, 2.5f);
            }

            // The finds table with the ammonite on it.
            var tablePos = island.At(-20f, 0.62f);
            var table = Facing(theme, "FindsTable", island, tablePos);
            Shapes.Solid(PrimitiveType.Cube, "Top", table, new Vector3(0, 0.9f, 0), new Vector3(2.4f, 0.1f, 1.1f), _palette.Get(GreyboxPalette.Wood, false));
            foreach (var side in new[] { -1f, 1f })
                foreach (var end in new[] { -1f, 1f })
                    Shapes.Solid(PrimitiveType.Cube, "Leg", table, new Vector3(side * 1.1f, 0.45f, end * 0.45f), new Vector3(0.08f, 0.9f, 0.08f), _palette.Get(GreyboxPalette.Wood, false));
            Shapes.Visual(PrimitiveType.Cylinder, "Ammonite", table, new Vector3(-0.6f, 1.0f, 0), new Vector3(0.5f, 0.05f, 0.5f), bone);
            Shapes.Visual(PrimitiveType.Cylinder, "Coil", table, new Vector3(-0.6f, 1.03f, 0), new Vector3(0.3f, 0.04f, 0.3f), _palette.Get(new Color(0.7f, 0.6f, 0.45f), false));
            Shapes.Visual(PrimitiveType.Cube, "Brush", table, new Vector3(0.4f, 0.98f, 0.1f), new Vector3(0.05f, 0.05f, 0.4f), _palette.Get(new Color(0.85f, 0.3f, 0.2f), false));
            Shapes.Visual(PrimitiveType.Cylinder, "Sieve", table, new Vector3(0.8f, 1.0f, -0.2f), new Vector3(0.6f, 0.05f, 0.6f), _palette.Get(GreyboxPalette.Dark, false));
            island.Take(tablePos, 2);

            // Rocks strewn along the coast.
            CoastRocks(island, theme, 12, new Color(0.7f, 0.6f, 0.48f));
        }
    }
}
