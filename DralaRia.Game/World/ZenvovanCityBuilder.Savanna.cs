/*
 * Builds two island themes out of primitive shapes: flooded rice terraces with stilt houses, and a
 * savanna with acacias, a waterhole, termite mounds, a lookout and grazing animals. Each theme
 * method seeds System.Random from the island's seed, so the same seed reproduces the same layout
 * as long as the order of random draws is unchanged. Every placement checks island.IsFree before
 * building and calls island.Take afterwards with a similar radius. Groups with many pieces are
 * passed to Batching.Combine once all their children exist. The animal methods are handed to
 * WanderingBeast as delegates; each adds its parts under the given transform and returns a fixed
 * size vector.
 */
using System;
using DralaRia.Core;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>Flooded rice paddies, stilt houses, a water buffalo and a scarecrow.</summary>
        private void TerracesIsland(BuiltIsland island, Transform theme)
        {
            // Seeding from island.Data.Seed makes the paddy layout repeatable; any extra or
            // reordered NextDouble call shifts every later paddy.
            var rng = new System.Random(island.Data.Seed);
            var water = _palette.Get(new UnityEngine.Color(0.45f, 0.75f, 0.85f), true);

            var paddies = Shapes.Group("Paddies", theme).transform;
            var stages = new[]
            {
                _palette.Get(new UnityEngine.Color(0.55f, 0.82f, 0.30f), false),
                _palette.Get(new UnityEngine.Color(0.7f, 0.85f, 0.35f), false)
            };
            // Up to 260 random tries, stopping early at 70 paddies, so a crowded or sloping island
            // ends with fewer paddies instead of looping forever.
            int count = 0;
            for (int attempt = 0; attempt < 260 && count < 70; attempt++)
            {
                // A random angle from 0 to 360 and a fraction from 0.12 to 0.72, which keeps
                // paddies off the very middle and the outer edge.
                var spot = island.At((float)rng.NextDouble() * 360f, 0.12f + (float)rng.NextDouble() * 0.6f);
                if (!island.IsFree(spot, 1.7f)) continue;
                var haunch = OnGround(spot);

                // A paddy needs flat ground: the loop ends at the first corner that fails, and the
                // spot is then dropped.
                bool level = true;
                for (int side = 0; side < 4 && level; side++)
                {
                    // Samples four diagonal points 1.8 units out, at 45, 135, 225 and 315 degrees;
                    // each must be within 0.05 of the centre's ground height.
                    var beside = spot + UnityEngine.Quaternion.Euler(0f, side * 90f + 45f, 0f) * UnityEngine.Vector3.forward * 1.8f;
                    level = UnityEngine.Mathf.Abs(GroundAt(beside.x, beside.z) - haunch.y) < 0.05f;
                }
                if (!level) continue;

                // Turns the paddy toward the island centre on the flat plane. Within 0.1 units of
                // the centre (squared length 0.01) the direction would be near zero, so it falls
                // back to forward to avoid a degenerate LookRotation.
                var heading = UnityEngine.Quaternion.LookRotation(Flat(island.Centre - spot).sqrMagnitude > 0.01f
                    ? Flat(island.Centre - spot).normalized : UnityEngine.Vector3.forward);

                Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Water", paddies,
                    haunch + UnityEngine.Vector3.up * 0.04f, new UnityEngine.Vector3(2.4f, 0.04f, 2.4f), water, heading);
                for (int row = -1; row <= 1; row++)
                for (int col = -1; col <= 1; col++)
                {
                    // A 3 by 3 grid of rice stalks, 0.75 apart and rotated with the paddy. (row +
                    // col + 2) % 2 alternates the two greens in a checkerboard; the +2 keeps the
                    // sum non-negative, because C# % on a negative value gives a negative index
                    // (row = -1, col = 0 would give -1).
                    Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Rice", paddies,
                        haunch + heading * new UnityEngine.Vector3(row * 0.75f, 0.25f, col * 0.75f),
                        new UnityEngine.Vector3(0.15f, 0.5f, 0.15f), stages[(row + col + 2) % 2], heading);
                }
                // Takes a radius of 1.6 after testing 1.7, so neighbouring paddies can sit
                // slightly closer than the test distance.
                island.Take(spot, 1.6f);
                count++;
            }
            // Runs once, after the loop, so every paddy and rice stalk is already parented under
            // the group.
            Batching.Combine(paddies.gameObject);

            // Three stilt houses: one in the middle, two out toward the edge.
            var straw = new UnityEngine.Color(0.82f, 0.66f, 0.35f);
            var buildings = new (float angle, float fromCentre)[]
            {
                (0f, 0f), (70f, 0.7f), (-70f, 0.72f)
            };
            // Only the outer huts are checked with IsFree; the centre hut, at fromCentre 0, is
            // always built.
            foreach (var (angle, fromCentre) in buildings)
            {
                // Exact comparison against 0f is fine here because the value is the literal from
                // the table above.
                var ground = fromCentre == 0f ? island.Centre : island.At(angle, fromCentre);
                if (fromCentre > 0f && !island.IsFree(ground, 3f)) continue;

                // Face the middle of the island: a raised hut, on poles.
                var hut = Facing(theme, "StiltHouse", island, fromCentre == 0f ? island.At(0f, 0.05f) : ground);
                // For the centre hut a point slightly off the centre is passed to Facing, since
                // the direction from the centre to itself would be zero. The position is then
                // reset to the ground under the real spot.
                hut.position = OnGround(ground);

                var timber = _palette.Get(new UnityEngine.Color(0.5f, 0.33f, 0.2f), false);
                // Four stilts at the ±1.4 corners. A cylinder with y-scale 0.9 centred at 0.9
                // spans 0 to 1.8, which meets the bottom of the floor slab (1.9 ± 0.1).
                for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                    Shapes.Solid(UnityEngine.PrimitiveType.Cylinder, "Stilt", hut,
                        new UnityEngine.Vector3(sx * 1.4f, 0.9f, sz * 1.4f), new UnityEngine.Vector3(0.25f, 0.9f, 0.25f), timber);
                Shapes.Bevel("Floor", hut, new UnityEngine.Vector3(0f, 1.9f, 0f), new UnityEngine.Vector3(3.6f, 0.2f, 3.6f), 0.04f, timber);
                // The walls are centred at 2.9 with height 1.8, so they span 2.0 to 3.8 and sit on
                // top of the floor.
                Shapes.Bevel("Walls", hut, new UnityEngine.Vector3(0f, 2.9f, 0f), new UnityEngine.Vector3(3f, 1.8f, 3f), 0.04f,
                    _palette.Get(new UnityEngine.Color(0.62f, 0.45f, 0.28f), false));
                // The door sits at z 1.52, just outside the 1.5 half-depth of the walls, so it
                // shows on the front face.
                Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Door", hut, new UnityEngine.Vector3(0f, 2.6f, 1.52f), new UnityEngine.Vector3(0.8f, 1.3f, 0.05f),
                    _palette.Get(GreyboxPalette.Dark, false));
                // Two roof slabs on opposite sides (s = -1 and 1), each tilted by ±52 degrees
                // about x so they meet in a ridge.
                for (int s = -1; s <= 1; s += 2)
                    Shapes.Bevel("Roof", hut, new UnityEngine.Vector3(0f, ShowcaseAcross, s * 1.05f), new UnityEngine.Vector3(4f, 0.25f, 3f), 0.06f,
                        _palette.Get(straw, false), localRotation: UnityEngine.Quaternion.Euler(s * 52f, 0f, 0f));
                // The ladder is tilted -28 degrees and set 2.5 out in front, leaning from the
                // ground up to the floor.
                Shapes.Solid(UnityEngine.PrimitiveType.Cube, "Ladder", hut, new UnityEngine.Vector3(0f, 0.95f, 2.5f), new UnityEngine.Vector3(0.9f, SmallBayStep, 0.12f),
                    timber, UnityEngine.Quaternion.Euler(-28f, 0f, 0f));
                Batching.Combine(hut.gameObject);

                // Takes 3.2 after testing 3, which gives each hut a slightly wider reserved area
                // than its check.
                island.Take(ground, 3.2f);
            }

            // A water buffalo wallowing, and a scarecrow on the high edge.
            var wallow = island.At(120f, 0.72f);
            // The same point is passed as both start and wander centre, so the buffalo roams a 4
            // by 4 area around where it starts.
            WanderingBeast(theme, "WaterBuffalo", wallow, wallow, new UnityEngine.Vector2(4f, 4f), 0.35f, 0.03f, Buffalo);
            island.Take(wallow, 4f);

            // The scarecrow stands at -120 degrees, mirroring the buffalo at 120 degrees.
            var scarecrow = island.At(-120f, 0.62f);
            var scare = Facing(theme, "Scarecrow", island, scarecrow);
            Shapes.Solid(UnityEngine.PrimitiveType.Cylinder, "Pole", scare, new UnityEngine.Vector3(0f, 1.1f, 0f), new UnityEngine.Vector3(0.12f, 1.1f, 0.12f),
                _palette.Get(GreyboxPalette.Wood, false));
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Arms", scare, new UnityEngine.Vector3(0f, 1.5f, 0f), new UnityEngine.Vector3(1.8f, RailGradient, RailGradient),
                _palette.Get(GreyboxPalette.Wood, false));
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Shirt", scare, new UnityEngine.Vector3(0f, 1.35f, 0f), new UnityEngine.Vector3(0.8f, 0.7f, 0.3f),
                _palette.Get(new UnityEngine.Color(0.3f, 0.45f, 0.75f), false));
            Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Head", scare, new UnityEngine.Vector3(0f, 2.05f, 0f), UnityEngine.Vector3.one * 0.4f, _palette.Get(straw, false));
            Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Hat", scare, new UnityEngine.Vector3(0f, 2.28f, 0f), new UnityEngine.Vector3(0.9f, 0.08f, 0.9f),
                _palette.Get(new UnityEngine.Color(0.9f, 0.78f, 0.45f), false));
            island.Take(scarecrow, 1f);
        }

        /// <summary>Smooth rounded silhouette in block language: a long round back and a short wide head.</summary>
        private UnityEngine.Vector3 Buffalo(Transform model)
        {
            var dark = _palette.Get(new UnityEngine.Color(0.3f, 0.29f, 0.3f), false);
            var horn = _palette.Get(new UnityEngine.Color(0.85f, 0.8f, 0.7f), false);
            // Scaled spheres give the rounded body and head; the head at z 1.35 overlaps the front
            // of the 2.4-long body.
            Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Body", model, new UnityEngine.Vector3(0f, 1.15f, 0f), new UnityEngine.Vector3(1.3f, 1.1f, 2.4f), dark, smooth: true);
            Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Head", model, new UnityEngine.Vector3(0f, 1.1f, 1.35f), new UnityEngine.Vector3(0.6f, 0.6f, 0.8f), dark, smooth: true);
            for (int s = -1; s <= 1; s += 2)
            {
                // Each pass of s handles one side: one horn rotated by s * -70 degrees about z so
                // the pair splays outward, plus that side's front and back legs through l.
                Shapes.Visual(UnityEngine.PrimitiveType.Capsule, "Horn", model, new UnityEngine.Vector3(s * 0.55f, 1.45f, 1.2f), new UnityEngine.Vector3(0.15f, 0.45f, 0.15f), horn,
                    localRotation: UnityEngine.Quaternion.Euler(0f, 0f, s * -70f));
                for (int l = -1; l <= 1; l += 2)
                    Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Leg", model, new UnityEngine.Vector3(s * 0.4f, 0.4f, l * 0.75f), new UnityEngine.Vector3(0.28f, 0.4f, 0.28f), dark, smooth: true);
            }
            // A fixed vector that roughly matches the model's width (body 1.3), height (horns near
            // 1.8) and length (tail to snout near 2.8).
            return new UnityEngine.Vector3(1.3f, 1.8f, 2.8f);
        }

        /// <summary>
        /// Acacias standing in the grass, a waterhole, termite mounds, a hide to watch from, and grazing animals.
        /// </summary>
        private void SavannaIsland(BuiltIsland island, Transform theme)
        {
            // Seeded the same way as the terraces, so the acacia layout depends on the draw order
            // below.
            var rng = new System.Random(island.Data.Seed);

            // Acacia leaves spread wide and flat: a long thin cap on a forked trunk.
            var bark = _palette.Get(new UnityEngine.Color(0.42f, 0.3f, 0.2f), false);
            // Indexed with i % 2, which alternates by loop index, not by tree actually placed.
            var leaf = new[] { _palette.Get(new UnityEngine.Color(0.42f, 0.58f, 0.25f), false), _palette.Get(new UnityEngine.Color(0.5f, 0.62f, 0.28f), false) };
            var acacia = Shapes.Group("Acacias", theme).transform;
            for (int i = 0; i < 24; i++)
            {
                // Each attempt draws an angle and a fraction from 0.2 to 0.85; occupied spots are
                // skipped before the height and crown draws, so skips change how many numbers are
                // used afterwards.
                var spot = island.At((float)rng.NextDouble() * 360f, 0.2f + (float)rng.NextDouble() * 0.65f);
                if (!island.IsFree(spot, 3.5f)) continue;
                var haunch = OnGround(spot);
                // Trees are 4 to 6 tall.
                float height = 4f + (float)rng.NextDouble() * 2f;
                // A cylinder centred at height/2 with y-scale height/2 spans the ground to the
                // top. For height 5: centre 2.5, scale 2.5, top at 5.
                Shapes.Solid(UnityEngine.PrimitiveType.Cylinder, "Trunk", acacia, haunch + UnityEngine.Vector3.up * height / 2f, new UnityEngine.Vector3(0.35f, height / 2f, 0.35f), bark);
                for (int s = -1; s <= 1; s += 2)
                    Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Fork", acacia, haunch + new UnityEngine.Vector3(s * 0.6f, height - 0.2f, 0f), new UnityEngine.Vector3(0.2f, 0.9f, 0.2f), bark,
                        localRotation: UnityEngine.Quaternion.Euler(0f, 0f, s * -35f));
                // The crown sits 0.6 above the trunk top and is 6.5 to 8.5 wide by 5.5 deep with
                // 0.45 thickness, which gives the flat spreading cap.
                Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Crown", acacia, haunch + UnityEngine.Vector3.up * (height + 0.6f), new UnityEngine.Vector3(6.5f + (float)rng.NextDouble() * 2f, 0.45f, 5.5f), leaf[i % 2]);
                island.Take(spot, 3f);
                if (acacia.childCount > 120) break;
            }
            Batching.Combine(acacia.gameObject);

            // A waterhole where the animals come down, and a mud bath beside it.
            var hole = island.At(-30f, 0.35f);
            Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Waterhole", theme, OnGround(hole) + UnityEngine.Vector3.up * 0.04f, new UnityEngine.Vector3(9f, 0.04f, 6f),
                _palette.Get(new UnityEngine.Color(0.35f, 0.6f, 0.75f), true));
            // The mud disc is larger (11 by 8) and sits lower (0.02) than the water (9 by 6 at
            // 0.04), so it shows as a rim around the waterhole.
            Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Mud", theme, OnGround(hole) + UnityEngine.Vector3.up * 0.02f, new UnityEngine.Vector3(11f, 0.03f, 8f), _palette.Get(new UnityEngine.Color(0.55f, 0.42f, 0.28f), false));
            island.Take(hole, 5.5f);

            // Termite mounds out toward the edge, skipping the side at 180 degrees.
            for (int i = 0; i < 4; i++)
            {
                // Candidate angles are 60, 100, 140 and 180, at fractions 0.6, 0.7, 0.6 and 0.7.
                var spot = island.At(60f + i * 40f, 0.6f + (i % 2) * 0.1f);
                // DeltaAngle removes the 180-degree candidate (difference 0), while 140
                // (difference 40) stays, so at most three mounds are built.
                if (!island.IsFree(spot, 1.5f) || Mathf.Abs(Mathf.DeltaAngle(60f + i * 40f, 180f)) < 30f) continue;
                // A capsule with y-scale 1.5 is 3 tall; centred 1.2 up, it spans -0.3 to 2.7,
                // which sinks its base slightly into the ground.
                Shapes.Solid(UnityEngine.PrimitiveType.Capsule, "TermiteMound", theme, OnGround(spot) + UnityEngine.Vector3.up * 1.2f, new UnityEngine.Vector3(1.4f, 1.5f, 1.4f),
                    _palette.Get(new UnityEngine.Color(0.75f, 0.5f, 0.3f), false));
                island.Take(spot, 1.2f);
            }

            // A lookout hide on posts: walk up the slope and watch the waterhole from above.
            var hide = island.At(InteriorSpacing, 0.7f);
            var lookout = Facing(theme, "Lookout", island, hide);
            var timber = _palette.Get(GreyboxPalette.Wood, false);
            // Four posts at the ±1.6 corners span 0 to 3.2, the height of the deck.
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sz = -1; sz <= 1; sz += 2)
                Shapes.Solid(UnityEngine.PrimitiveType.Cylinder, "Stilt", lookout, new UnityEngine.Vector3(sx * 1.6f, 1.6f, sz * 1.6f), new UnityEngine.Vector3(0.25f, 1.6f, 0.25f), timber);
            Shapes.Bevel("Deck", lookout, new UnityEngine.Vector3(0f, 3.2f, 0f), new UnityEngine.Vector3(4f, 0.2f, 4f), 0.04f, timber);
            // Rails at 90, 180 and 270 degrees cover three sides and leave local +z open, which is
            // where the ramp meets the deck. For s = 0 the rotation turns (0, 3.8, 1.95) into a
            // rail at x 1.95.
            for (int s = 0; s < 3; s++)
            {
                var rot = UnityEngine.Quaternion.Euler(0f, s * 90f + 90f, 0f);
                Shapes.Solid(UnityEngine.PrimitiveType.Cube, "Rail", lookout, rot * new UnityEngine.Vector3(0f, 3.8f, 1.95f), new UnityEngine.Vector3(4f, 0.1f, 0.1f), timber, rot);
            }
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Roof", lookout, new UnityEngine.Vector3(0f, 5.4f, 0f), new UnityEngine.Vector3(4.6f, 0.2f, 4.6f),
                _palette.Get(new UnityEngine.Color(0.85f, 0.7f, 0.35f), false));
            for (int s = -1; s <= 1; s += 2)
                Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "RoofPost", lookout, new UnityEngine.Vector3(s * 1.8f, FerryAlongside, -1.8f), new UnityEngine.Vector3(0.12f, 1.1f, 0.12f), timber);
            // The ramp is 8.4 long, tilted 22.5 degrees, and centred 6 out along +z, running from
            // the open side of the deck down to the ground.
            Shapes.Solid(UnityEngine.PrimitiveType.Cube, "Ramp", lookout, new UnityEngine.Vector3(0f, 1.6f, 6f), new UnityEngine.Vector3(1.6f, 0.2f, 8.4f), timber, UnityEngine.Quaternion.Euler(22.5f, 0f, 0f));
            Batching.Combine(lookout.gameObject);
            island.Take(hide, 4f);
            // TransformPoint turns the ramp's local centre into a world point after Facing has
            // placed the lookout, so the ramp's foot is also kept clear.
            island.Take(lookout.TransformPoint(new UnityEngine.Vector3(0f, 0f, 6f)), 2.5f);

            // Wander only so far: they graze the middle of the savanna.
            var grazing = island.At(0f, 0.3f);
            // Every grazer shares one wander centre, 0.3 of the way out at angle 0, and a square
            // area 0.4 of the coast value on each axis.
            var pasture = new UnityEngine.Vector2(island.Coast * 0.4f, island.Coast * 0.4f);
            // Giraffes start 120 degrees apart, offset by PitchLength; elephants start at 70 and
            // 250 degrees; zebras start at 45, 135, 225 and 315 degrees.
            for (int i = 0; i < 3; i++)
                WanderingBeast(theme, "Giraffe", island.At(i * 120f + PitchLength, 0.4f), grazing, pasture, 0.5f, 0.02f, Giraffe);
            for (int i = 0; i < 2; i++)
                WanderingBeast(theme, "Elephant", island.At(i * 180f + 70f, 0.35f), grazing, pasture, 0.35f, 0.02f, Elephant);
            for (int i = 0; i < 4; i++)
                WanderingBeast(theme, "Zebra", island.At(i * 90f + 45f, 0.45f), grazing, pasture, 0.8f, 0.04f, Zebra);
        }

        /// <summary>Sculpted giraffe: legs, long neck, small head, spotted sides, tail.</summary>
        private UnityEngine.Vector3 Giraffe(Transform model)
        {
            var hide = _palette.Get(new UnityEngine.Color(0.92f, 0.72f, 0.35f), false);
            var spot = _palette.Get(new UnityEngine.Color(0.55f, 0.32f, 0.15f), false);
            // Legs centred at 0.95 with y-scale 0.95 span 0 to 1.9, and the body (2.3 ± 0.55)
            // starts at 1.75, so it overlaps the legs' tops.
            Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Body", model, new UnityEngine.Vector3(0f, 2.3f, 0f), new UnityEngine.Vector3(1f, 1.1f, 2f), hide, smooth: true);
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sz = -1; sz <= 1; sz += 2)
                Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Leg", model, new UnityEngine.Vector3(sx * 0.3f, 0.95f, sz * 0.65f), new UnityEngine.Vector3(0.18f, 0.95f, 0.18f), hide, smooth: true);
            // A 25-degree tilt about x leans the neck forward toward the head at z 1.55.
            var tip = UnityEngine.Quaternion.Euler(25f, 0f, 0f);
            Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Neck", model, new UnityEngine.Vector3(0f, 3.6f, 0.95f), new UnityEngine.Vector3(0.32f, 1.3f, 0.32f), hide, tip, smooth: true);
            Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Head", model, new UnityEngine.Vector3(0f, 4.85f, 1.55f), new UnityEngine.Vector3(0.38f, 0.38f, 0.75f), hide, smooth: true);
            for (int s = -1; s <= 1; s += 2)
                Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Horn", model, new UnityEngine.Vector3(s * RailGradient, 5.12f, 1.4f), new UnityEngine.Vector3(0.07f, 0.13f, 0.07f), spot);
            // Dark patches down the flanks.
            for (int i = 0; i < 10; i++)
                Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Spot", model,
                    new UnityEngine.Vector3(((i % 2 == 0) ? 1f : -1f) * 0.45f, SmallBayStep + (i % 3) * JettyDeck, -0.7f + i * 0.15f),
                    new UnityEngine.Vector3(0.12f, 0.22f, 0.22f), spot);
            Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Tail", model, new UnityEngine.Vector3(0f, SmallBayStep, -1.05f), new UnityEngine.Vector3(0.05f, 0.45f, 0.05f), spot,
                localRotation: UnityEngine.Quaternion.Euler(-20f, 0f, 0f));
            // A fixed vector matching the body width 1, the horn tops near 5.2 and a length of
            // about 2.4.
            return new UnityEngine.Vector3(1f, 5.2f, 2.4f);
        }

        /// <summary>Sculpted elephant: barrel body, ears like shields, trunk, tusks.</summary>
        private UnityEngine.Vector3 Elephant(Transform model)
        {
            var skin = _palette.Get(new UnityEngine.Color(0.55f, 0.55f, 0.58f), false);
            var tusk = _palette.Get(new UnityEngine.Color(0.96f, 0.93f, 0.85f), false);
            // The body is the largest piece (2.2 by 2 by 3.2); legs, ears and tusks are mirrored
            // through sx below.
            Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Body", model, new UnityEngine.Vector3(0f, 2f, 0f), new UnityEngine.Vector3(2.2f, 2f, 3.2f), skin, smooth: true);
            for (int sx = -1; sx <= 1; sx += 2)
            {
                for (int sz = -1; sz <= 1; sz += 2)
                    Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Leg", model, new UnityEngine.Vector3(sx * 0.65f, 0.65f, sz * 0.95f), new UnityEngine.Vector3(0.6f, 0.65f, 0.6f), skin, smooth: true);
                // Each ear is turned about y by sx * SprintLength, so the two ears rotate in
                // opposite directions.
                Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Ear", model, new UnityEngine.Vector3(sx * 0.85f, 2.5f, 1.6f), new UnityEngine.Vector3(0.15f, 1.3f, 1f), skin,
                    localRotation: UnityEngine.Quaternion.Euler(0f, sx * SprintLength, 0f), smooth: true);
                Shapes.Visual(UnityEngine.PrimitiveType.Capsule, "Tusk", model, new UnityEngine.Vector3(sx * 0.3f, 1.55f, 2.35f), new UnityEngine.Vector3(0.12f, 0.4f, 0.12f), tusk,
                    localRotation: UnityEngine.Quaternion.Euler(60f, 0f, 0f));
            }
            // The head at z 1.85 overlaps the front of the body, and the trunk segments start just
            // ahead of it at z 2.4.
            Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Head", model, new UnityEngine.Vector3(0f, 2.4f, 1.85f), new UnityEngine.Vector3(1.3f, 1.3f, 1.2f), skin, smooth: true);
            // The trunk steps down away from the head rather than dropping straight.
            for (int i = 0; i < 4; i++)
                Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Trunk", model, new UnityEngine.Vector3(0f, 1.8f - i * 0.4f, 2.4f + i * 0.04f),
                    new UnityEngine.Vector3(TubeClimb - i * 0.04f, 0.22f, TubeClimb - i * 0.04f), skin, smooth: true);
            // A fixed vector matching the body width 2.2 and a length of about 3.6 from the tail
            // to the tusks.
            return new UnityEngine.Vector3(2.2f, 3.1f, 3.6f);
        }

        /// <summary>Sculpted zebra: striped barrel body, legs, neck with a mane, head and dark muzzle.</summary>
        private UnityEngine.Vector3 Zebra(Transform model)
        {
            var coat = _palette.Get(new UnityEngine.Color(0.95f, 0.95f, 0.93f), false);
            var stripe = _palette.Get(new UnityEngine.Color(0.08f, 0.08f, 0.1f), false);
            // The stripes below are cubes 0.82 across, just wider than this 0.8 body sphere, so
            // their edges show through its surface.
            Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Body", model, new UnityEngine.Vector3(0f, 1.15f, 0f), new UnityEngine.Vector3(0.8f, 0.8f, 1.7f), coat, smooth: true);
            // Stripes wrap the barrel.
            for (int i = 0; i < 6; i++)
                Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Stripe", model,
                    new UnityEngine.Vector3(0f, 1.15f, -0.65f + i * 0.26f), new UnityEngine.Vector3(0.82f, 0.82f, 0.07f), stripe);
            // Six stripes run from z -0.65 to 0.65 in steps of 0.26; the four legs use x ±0.22 and
            // z ±PlatformRise and span 0 to 0.8.
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sz = -1; sz <= 1; sz += 2)
                Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Leg", model, new UnityEngine.Vector3(sx * 0.22f, 0.4f, sz * PlatformRise), new UnityEngine.Vector3(0.14f, 0.4f, 0.14f), coat, smooth: true);
            // The neck and the mane share the same 35-degree tilt so the mane stays along the
            // neck's top.
            Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Neck", model, new UnityEngine.Vector3(0f, 1.55f, 0.85f), new UnityEngine.Vector3(0.28f, 0.4f, 0.28f), coat, UnityEngine.Quaternion.Euler(35f, 0f, 0f), smooth: true);
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Mane", model, new UnityEngine.Vector3(0f, 1.75f, 0.8f), new UnityEngine.Vector3(0.06f, 0.2f, 0.6f), stripe, UnityEngine.Quaternion.Euler(35f, 0f, 0f));
            Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Head", model, new UnityEngine.Vector3(0f, 1.85f, 1.15f), new UnityEngine.Vector3(0.3f, 0.32f, 0.6f), coat, smooth: true);
            Shapes.Visual(UnityEngine.PrimitiveType.Sphere, "Muzzle", model, new UnityEngine.Vector3(0f, 1.8f, 1.42f), new UnityEngine.Vector3(0.22f, 0.22f, 0.2f), stripe, smooth: true);
            // A fixed vector matching the body width 0.8, a height of about 2 at the head, and a
            // length of about 2.
            return new UnityEngine.Vector3(0.8f, 2f, 2f);
        }
    }
}
