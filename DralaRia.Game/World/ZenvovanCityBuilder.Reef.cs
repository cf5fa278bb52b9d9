/*
 * Dresses three themed islands (reef, farm and desert) by stacking primitive shapes under group
 * transforms that hang from the theme transform, and by spawning art pieces. Each feature is
 * placed by a bearing and radius fraction through island.At, snapped to the terrain with OnGround,
 * and then reserved with island.Take; the desert cacti check island.IsFree, so they stay clear of
 * those reservations. Every random choice comes from a System.Random seeded with island.Data.Seed,
 * so a seed rebuilds the same layout only while the order of draws stays the same. Several static
 * groups are merged with Batching.Combine once all their children exist, while the moving fish
 * schools, buoys and windmill sails get a Spinner and are left unmerged.
 */
using System;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Turns the authored island data into a playable DralaRia city built from greybox
    /// primitives and art pieces.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        // ------------------------------------------------------------------ Reef
        // A beach hut on the south shore, a small sandcastle, coral gardens under the water
        // round the island (clear of the boat lane), circling fish schools and bobbing buoys
        // marking the deep water offshore.

        void ReefIsland(BuiltIsland island, Transform theme)
        {
            // Only the coral loop draws from this generator, and each attempt consumes two values
            // whether it is kept or not, so adding a draw earlier would move every coral.
            var rng = new System.Random(island.Data.Seed);
            // Fixed water-surface height. Buoys float exactly at it, and fish schools hang between
            // 1.6 and 2.8 below it.
            const float tide = -0.6f;
            float coast = island.Coast;

            // beach hut (exit Beach1 south shore 90 deg)
            var at = island.At(90f, 0.45f);
            // The hut's forward axis points from its spot toward island.At(0f, 1f), flattened by
            // Flat before LookRotation.
            var hut = Shapes.Group("BeachHut", theme, OnGround(at),
                Quaternion.LookRotation(Flat(island.At(0f, 1f) - at)))
                .transform;
            // One material is shared by the four posts and the floor.
            var chair = _palette.Get(new Color(0.85f, 0.65f, 0.4f));
            // sx and sz each take only -1 and 1, so the four posts sit at the corners (±1.8, ±1.8)
            // of the floor.
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                    Shapes.Solid(PrimitiveType.Cylinder, "Post", hut,
                        new Vector3(sx * 1.8f, 1.3f, sz * 1.8f), new Vector3(0.22f, 1.3f, 0.22f), chair);
            Shapes.Bevel("Floor", hut, new Vector3(0f, 0.25f, 0f), new Vector3(4.2f, 0.2f, 4.2f), 0.04f, chair);
            Shapes.Visual(PrimitiveType.Sphere, "Straw", hut, new Vector3(0f, 2.9f, 0f),
                new Vector3(6f, 1.8f, 6f), _palette.Get(new Color(0.95f, 0.8f, 0.45f)));
            Shapes.Bevel("Counter", hut, new Vector3(0f, 0.9f, 1.7f), new Vector3(3.4f, 1f, 0.5f),
                0.05f, _palette.Get(new Color(0.2f, 0.7f, 0.85f)));
            // This runs after every hut child has been added, so the posts, floor, straw roof and
            // counter are all merged.
            Batching.Combine(hut.gameObject);
            island.Take(at, 4.5f);

            // the small castle in the sand
            const float tower = 0.3f;
            // The bearing -50 and fraction 0.85 put the castle well out from the hut at 90 and
            // 0.45.
            var sand = island.At(-50f, 0.85f);
            var castle = OnGround(sand);
            // Each tower turns by i × 90 degrees about the castle centre. For example, i = 1
            // rotates (0, 0.3, 0.6) to (0.6, 0.3, 0), which gives a square of four towers 0.6 from
            // the middle.
            for (int i = 0; i < 4; i++)
                IslandProp(Shapes.Solid(PrimitiveType.Cylinder, "SandTower", theme,
                    castle + Quaternion.Euler(0f, i * 90f, 0f) * new Vector3(0f, tower, 0.6f),
                    new Vector3(0.5f, tower, 0.5f),
                    _palette.Get(new Color(0.95f, 0.82f, 0.55f))), 1f, 0.05f, "prop.sand_tower");
            island.Take(castle, 1.5f);

            // coral gardens under the water round the shore
            var rocks = Shapes.Group("Corals", theme).transform;
            // Colour follows i % 5 while the shape follows i % 3, so a colour and shape pairing
            // repeats only every 15 attempts.
            var colours = new[]
            {
                new Color(1f, 0.45f, 0.6f), new Color(1f, 0.6f, 0.2f),
                new Color(0.7f, 0.4f, 0.95f), new Color(1f, 0.9f, 0.3f),
                new Color(0.3f, 0.9f, 0.75f)
            };
            // 70 is the number of attempts, not of corals. Rejected attempts are not retried, so
            // the final count depends on the seed.
            for (int i = 0; i < 70; i++)
            {
                float bearing = (float)rng.NextDouble() * 360f;
                // DeltaAngle gives the shortest signed gap to bearing 0. A bearing of 350 gives a
                // gap of 10 and is skipped, while 20 is kept, which leaves a 28-degree lane free
                // of coral.
                if (Mathf.Abs(Mathf.DeltaAngle(bearing, 0f)) < 14) continue;
                // The distance passed to PointAt ranges from coast + 7 to coast + 25, which keeps
                // every coral inside the buoy ring at coast + 27.
                var spot = island.Shape.PointAt(island.Centre + island.Towards(bearing),
                    coast + 7f + 18f * (float)rng.NextDouble());
                spot = OnGround(spot);
                // Only sea floor at least 1.2 below SeaLevel keeps a coral, so none breaks the
                // surface in shallow water.
                if (spot.y > SeaLevel - 1.2f) continue;
                var c = _palette.Get(colours[i % colours.Length]);
                switch (i % 3)
                {
                    case 0:
                        Shapes.Visual(PrimitiveType.Sphere, "BrainCoral", rocks,
                            spot + Vector3.up * 0.3f, new Vector3(1.2f, 0.8f, 1.2f), c);
                        break;
                    case 1:
                        // Four branches ring the spot at 90-degree steps, with an extra i degrees
                        // so neighbouring corals are not aligned. Each branch is tipped 20 degrees
                        // about its own X axis to splay outward.
                        for (int b = 0; b < 4; b++)
                            Shapes.Visual(PrimitiveType.Cylinder, "Branch", rocks,
                                spot + Quaternion.Euler(0f, b * 90f + i, 0f) * new Vector3(0f, 0.6f, 0.25f),
                                new Vector3(0.18f, 0.6f, 0.18f), c,
                                Quaternion.Euler(0f, b * 90f + i, 0f) * Quaternion.Euler(20f, 0, 0));
                        break;
                    case 2:
                        // The 80-degree pitch stands the thin disc almost upright, and the yaw of
                        // i × 23 varies which way each fan faces.
                        Shapes.Visual(PrimitiveType.Cylinder, "Fan", rocks,
                            spot + Vector3.up * 0.7f, new Vector3(1.4f, 0.05f, 1.4f), c,
                            Quaternion.Euler(80f, i * 23f, 0f));
                        break;
                }
            }
            Batching.Combine(rocks.gameObject);

            // fish schools drifting in formation
            var fishColours = new[]
            {
                new Color(1f, 0.55f, 0.1f), new Color(0.2f, 0.6f, 1f),
                new Color(1f, 0.9f, 0.2f), new Color(0.95f, 0.3f, 0.5f)
            };
            // No random draws are used here. Seven bearings of 25 + i × 48 (25, 73, … 313) spread
            // the schools around the island at coast + 14.
            for (int i = 0; i < 7; i++)
            {
                var pos = island.Shape.PointAt(island.Centre + island.Towards(25f + i * 48f),
                    coast + 14f);
                // With tide at -0.6, i % 3 gives depths of -2.2, -2.8 and -3.4, so adjacent
                // schools sit at different levels.
                pos.y = tide - 1.6f - (i % 3) * 0.6f;
                var school = Shapes.Group("FishSchool", theme, pos).transform;
                var fish = _palette.Get(fishColours[i % fishColours.Length]);
                for (int f = 0; f < 7; f++)
                {
                    // Fish are spaced 51 degrees apart, so seven of them span 357 degrees. Height
                    // steps by f % 3 (0, 0.3 or 0.6) and radius alternates by f % 2 (2.5 or 3.3).
                    var spot = Quaternion.Euler(0f, f * 51f, 0f)
                               * new Vector3(0f, (f % 3) * 0.3f, 2.5f + (f % 2) * 0.8f);
                    // The extra 90 degrees of yaw turns each fish sideways to its radius, so it
                    // points along the circle that the school's spin drives it round.
                    var body = Shapes.Group("Fish", school, spot,
                        Quaternion.Euler(0f, f * 51f + 90f, 0f)).transform;
                    Shapes.Visual(PrimitiveType.Sphere, "Body", body, Vector3.zero,
                        new Vector3(0.18f, 0.28f, 0.5f), fish, null, true);
                    Shapes.Visual(PrimitiveType.Cube, "Tail", body, new Vector3(0f, 0f, -0.3f),
                        new Vector3(0.04f, 0.26f, 0.16f), fish);
                }
                // Even schools turn one way and odd schools the other, at 20 + 3i degrees per
                // second. For example, i = 3 gives -29.
                school.gameObject.AddComponent<Spinner>().degreesPerSecond =
                    new Vector3(0f, (i % 2 == 0 ? 1f : -1f) * (20f + i * 3f), 0f);
            }

            // buoys marking the deep water offshore
            for (int i = 0; i < 10; i++)
            {
                // Ten buoys at bearings 20 + i × 34 (20 up to 326) mark a ring beyond the corals.
                var spot = island.Shape.PointAt(island.Centre + island.Towards(20f + i * 34f),
                    coast + 27f);
                // The height is set to tide rather than to the ground, so each buoy floats at the
                // surface over deep water.
                var buoy = Shapes.Group("Buoy", theme, new Vector3(spot.x, tide, spot.z)).transform;
                Shapes.Visual(PrimitiveType.Sphere, "Float", buoy, Vector3.zero, Vector3.one * 0.8f,
                    _palette.Get(i % 2 == 0 ? new Color(1f, 0.3f, 0.25f) : GreyboxPalette.White));
                Shapes.Visual(PrimitiveType.Cylinder, "Top", buoy, new Vector3(0f, 0.6f, 0f),
                    new Vector3(0.12f, 0.3f, 0.12f), _palette.Get(GreyboxPalette.Dark));
                // A zero rotation rate leaves only the bob. Bob speed rises from 1.2 to 2.1 across
                // the ring, so the buoys move out of step.
                var bob = buoy.gameObject.AddComponent<Spinner>();
                bob.degreesPerSecond = Vector3.zero;
                bob.bobAmplitude = 0.1f;
                bob.bobSpeed = 1.2f + i * 0.1f;
            }
        }

        // ------------------------------------------------------------------ Farm
        // Barn and silo at the summit, a windmill with turning sails, three crop fields, a
        // paddock of animals and a row of hay bales.

        void FarmIsland(BuiltIsland island, Transform theme)
        {
            // Summit returns the transform that the barn, silo and later reservations are measured
            // from.
            var farm = Summit(island, theme, "Farmyard");

            // ----- the farmyard hub - barn and silo by the bus stop
            var red = new Color(0.78f, 0.2f, 0.17f);
            var cream = GreyboxPalette.White;
            var barn = Shapes.Group("Barn", farm, new Vector3(-4f, 0f, -6f)).transform;
            // Cottage is given the barn group's world position and rotation, which come from the
            // local offset (-4, 0, -6) under the farmyard.
            Cottage(barn, barn.position, barn.rotation, new Vector3(10f, 5f, 8f), red,
                new Color(0.35f, 0.25f, 0.2f));
            // i takes only -1 and 1, giving two doors at x ±1.2. Each door has a cream cross
            // brace, rolled ±34 degrees and set slightly further forward (4.08 against 4.04) so it
            // draws in front of the door.
            for (int i = -1; i <= 1; i += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "BarnDoor", barn,
                    new Vector3(i * 1.2f, 1.7f, 4.04f), new Vector3(2.3f, 3.4f, 0.06f), _palette.Get(red));
                Shapes.Visual(PrimitiveType.Cube, "Cross", barn, new Vector3(i * 1.2f, 1.7f, 4.08f),
                    new Vector3(0.2f, 4f, 0.04f), _palette.Get(cream), Quaternion.Euler(0f, 0f, i * 34f));
            }
            Shapes.Solid(PrimitiveType.Cylinder, "Silo", farm, new Vector3(4f, 4.5f, -8f),
                new Vector3(4f, 4.5f, 4f), _palette.Get(new Color(0.85f, 0.85f, 0.88f)));
            Shapes.Visual(PrimitiveType.Sphere, "SiloTop", farm, new Vector3(4f, 9f, -8f),
                new Vector3(4.1f, 2.4f, 4.1f), _palette.Get(new Color(0.6f, 0.62f, 0.68f)));
            // TransformPoint converts the same local offsets used for the barn and silo, so the
            // reservations follow the farmyard however Summit placed and turned it.
            island.Take(farm.TransformPoint(new Vector3(-4f, 0f, -6f)), 7f);
            island.Take(farm.TransformPoint(new Vector3(4f, 0f, -8f)), 3f);

            // ----- the windmill, facing the island centre
            var millPos = island.At(130f, 0.5f);
            // The mill faces the island centre, so the sail hub at local z 1.9 is on the side
            // toward the centre.
            var mill = Shapes.Group("Windmill", theme, OnGround(millPos),
                Quaternion.LookRotation(Flat(island.Centre - millPos))).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Tower", mill, new Vector3(0f, 3.5f, 0f),
                new Vector3(3.4f, 3.5f, 3.4f), _palette.Get(new Color(0.96f, 0.93f, 0.85f)));
            Shapes.Visual(PrimitiveType.Sphere, "Cap", mill, new Vector3(0f, 7.2f, 0f),
                new Vector3(3.6f, 2f, 3.6f), _palette.Get(red));
            var sails = Shapes.Group("Sails", mill, new Vector3(0f, 6.6f, 1.9f)).transform;
            for (int i = 0; i < 4; i++)
            {
                // The same rotation turns both the offset and the piece, so each arm and sail
                // extends outward from the hub at quarter turns.
                var rot = Quaternion.Euler(0f, 0f, i * 90f);
                Shapes.Visual(PrimitiveType.Cube, "Arm", sails, rot * new Vector3(0f, 2.2f, 0f),
                    new Vector3(0.18f, 4.4f, 0.1f), _palette.Get(new Color(0.45f, 0.3f, 0.18f)), rot);
                Shapes.Visual(PrimitiveType.Cube, "Sail", sails, rot * new Vector3(0.45f, 2.6f, 0.02f),
                    new Vector3(0.8f, 3.2f, 0.04f), _palette.Get(cream), rot);
            }
            // The Spinner turns the whole sails group about its local Z, which is the axis
            // pointing toward the island centre.
            sails.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 0f, 40f);
            island.Take(millPos, 3.5f);

            // ----- crop fields, each a soil bed with rows of crops in its own colour
            var bedColours = new[]
            {
                new Color(0.95f, 0.8f, 0.25f), new Color(0.35f, 0.7f, 0.25f), new Color(0.95f, 0.5f, 0.2f)
            };
            // Three fields sit at bearings -120, -88 and -56 on the same radius fraction. Each bed
            // takes its crop colour from bedColours[i].
            for (int i = 0; i < 3; i++)
            {
                var at = island.At(-120f + i * 32f, 0.55f);
                // The 0.02 lift keeps the soil slab just above the ground surface.
                var rise = OnGround(at) + Vector3.up * 0.02f;
                var bed = Shapes.Group("Field", theme, rise,
                    Quaternion.LookRotation(Flat(island.Centre - at))).transform;
                Shapes.Visual(PrimitiveType.Cube, "Soil", bed, Vector3.zero,
                    new Vector3(8f, 0.1f, 8f), _palette.Get(new Color(0.5f, 0.33f, 0.2f)));
                // The grid is 5 by 6, so each field has 30 crops: x runs from -3.2 to 3.2 in steps
                // of 1.6, and z from -3 to 3 in steps of 1.2.
                for (int x = 0; x < 5; x++)
                {
                    for (int z = 0; z < 6; z++)
                    {
                        Shapes.Visual(PrimitiveType.Cube, "Crop", bed,
                            new Vector3(-3.2f + x * 1.6f, 0.35f, -3f + z * 1.2f), new Vector3(0.6f, 0.6f, 0.6f),
                            _palette.Get(bedColours[i]), Quaternion.Euler(0f, 45f, 0f));
                    }
                }
                Batching.Combine(bed.gameObject);
                island.Take(at, 6f);
            }

            // ----- the animal paddock, and hay bales further out
            var penPos = island.At(60f, 0.5f);
            var pen = OnGround(penPos);
            // These are half extents. Rails stand runZ from the centre and are 2 × runX long, so
            // the pen is 14 by 12.
            var penSize = new Vector2(7f, 6f);
            var penTurn = Quaternion.LookRotation(Flat(island.Centre - penPos));
            var penGroup = Shapes.Group("Paddock", theme, pen, penTurn).transform;
            var fence = _palette.Get(cream);
            for (int i = 0; i < 4; i++)
            {
                // Odd sides swap the half extents, because the side rotation turns the length axis
                // 90 degrees.
                var runX = i % 2 == 0 ? penSize.x : penSize.y;
                var runZ = i % 2 == 0 ? penSize.y : penSize.x;
                var side = Quaternion.Euler(0f, i * 90f, 0f);
                for (int h = 0; h < 2; h++)
                    Shapes.Solid(PrimitiveType.Cube, "Rail", penGroup,
                        side * new Vector3(0f, 0.45f + h * 0.45f, runZ), new Vector3(2f * runX, 0.12f, 0.12f),
                        fence, side);
                // Posts step 2.5 from -runX. For runX = 7 they land at -7, -4.5, -2, 0.5, 3 and
                // 5.5, because the next step, 8, is past 7.01; the 0.01 tolerance admits an end
                // post only when the length divides evenly.
                for (float at = -runX; at <= runX + 0.01f; at += 2.5f)
                    Shapes.Solid(PrimitiveType.Cube, "Post", penGroup,
                        side * new Vector3(at, 0.55f, runZ), new Vector3(0.18f, 1.1f, 0.18f), fence, side);
            }
            Batching.Combine(penGroup.gameObject);
            island.Take(penPos, 9f);

            // the stock, each placed a touch inside the post line
            var animals = new[]
            {
                "pets.cow", "pets.cow", "pets.pig", "pets.pig",
                "pets.chick", "pets.chick", "pets.chick", "pets.bunny", "pets.dog"
            };
            // This generator uses the same seed as the other islands but is separate, so the herd
            // layout depends only on the seed and the animal list.
            var herdRng = new System.Random(island.Data.Seed);
            for (int i = 0; i < animals.Length; i++)
            {
                // Offsets stay within ±5.5 on x and ±4.5 on z before the pen rotation is applied,
                // keeping each animal 1.5 inside the rails.
                var where = pen + penTurn * new Vector3(
                    (float)(herdRng.NextDouble() * 2 - 1) * (penSize.x - 1.5f), 0.05f,
                    (float)(herdRng.NextDouble() * 2 - 1) * (penSize.y - 1.5f));
                // Each animal also gets the pen centre, bounds one unit smaller than penSize, and
                // the pen yaw. Chicks pass 1.1 as the last argument and all other animals pass
                // 0.7.
                IslandAnimal(theme, animals[i], where, herdRng.Next(360), pen,
                    new Vector2(penSize.x - 1f, penSize.y - 1f), penTurn.eulerAngles.y,
                    animals[i] == "pets.chick" ? 1.1f : 0.7f);
            }
            // Four bales sit 4 degrees apart from bearing 30, lifted by their 0.6 half height.
            // They are rolled 90 degrees about Z so each cylinder lies on its side.
            for (int i = 0; i < 4; i++)
            {
                IslandProp(Shapes.Solid(PrimitiveType.Cylinder, "Hay", theme,
                    OnGround(island.At(30f + i * 4f, 0.78f)) + Vector3.up * 0.6f, new Vector3(1.2f, 0.6f, 1.2f),
                    _palette.Get(new Color(0.95f, 0.82f, 0.4f)),
                    Quaternion.Euler(0f, 0f, 90f)), 8f, 0.05f, "prop.hay_bale");
            }
        }

        // ------------------------------------------------------------------ Desert
        // An oasis ringed by palms, three tents with rugs at their doorways, an adobe trading
        // house with an upper storey, a sandstone arch and scattered cacti.

        void DesertIsland(BuiltIsland island, Transform theme)
        {
            // Only the cactus loop at the end draws from this generator.
            var rng = new System.Random(island.Data.Seed);

            // wading pool and shade around it
            var waterPos = OnGround(island.At(160f, 0.35f));
            // The water disc sits 0.05 above the wider grass disc (9 against 13 across), so the
            // grass shows as a ring around the water.
            Shapes.Visual(PrimitiveType.Cylinder, "Oasis", theme, waterPos + Vector3.up * 0.25f,
                new Vector3(9f, 0.05f, 9f), _palette.Get(new Color(0.15f, 0.7f, 0.85f), true));
            Shapes.Visual(PrimitiveType.Cylinder, "OasisGrass", theme, waterPos + Vector3.up * 0.2f,
                new Vector3(13f, 0.05f, 13f), _palette.Get(new Color(0.45f, 0.72f, 0.3f)));
            island.Take(waterPos, 6.5f);
            // Seven palms stand 51 degrees apart, 7.5 from the water's centre.
            for (int i = 0; i < 7; i++)
            {
                var at = OnGround(waterPos + Quaternion.Euler(0f, i * 51f, 0f) * Vector3.forward * 7.5f);
                // Pick chooses an art piece by index i. Spawn may return null, so the wind
                // registration is guarded, but the footprint is reserved either way.
                var palm = _art.Spawn(_art.Pick("palms", i), theme, at, i * 40f,
                    ArtCollision.Tree, 1f);
                if (palm != null) _wind.Add(palm.Visual, 1.4f, 1.1f);
                island.Take(at, 1.5f);
            }

            // tents along the hillside
            var tent = new[]
            {
                new Color(0.85f, 0.3f, 0.25f), new Color(0.95f, 0.75f, 0.35f),
                new Color(0.3f, 0.45f, 0.75f)
            };
            // Tents sit at bearings 40, 70 and 100, each facing the island centre.
            for (int i = 0; i < 3; i++)
            {
                var at = island.At(40f + i * 30f, 0.55f);
                var pitched = Shapes.Group("Tent", theme, OnGround(at),
                    Quaternion.LookRotation(Flat(island.Centre - at))).transform;
                // The rug at the doorway uses tent[(i + 1) % 3], the next tent's colour, so tent 2
                // gets tent 0's red.
                var cloth = _palette.Get(tent[i]);
                // side is -1 or 1, giving two cloth panels 1.3 either side with mirrored 35-degree
                // rolls.
                for (int side = -1; side <= 1; side += 2)
                    Shapes.Solid(PrimitiveType.Cube, "Cloth", pitched,
                        new Vector3(side * 1.3f, 1.2f, 0f), new Vector3(0.1f, 3f, 4f), cloth,
                        Quaternion.Euler(0f, 0f, side * 35f));
                Shapes.Visual(PrimitiveType.Cylinder, "Pole", pitched, new Vector3(0f, 1.3f, 2.1f),
                    new Vector3(0.1f, 1.3f, 0.1f), _palette.Get(new Color(0.45f, 0.3f, 0.18f)));
                // a rug inside the doorway
                Shapes.Visual(PrimitiveType.Cube, "Rug", pitched, new Vector3(0f, 0.03f, 2.8f),
                    new Vector3(2.4f, 0.04f, 1.6f), _palette.Get(tent[(i + 1) % 3]));
                island.Take(at, 3f);
            }

            // trading house at the north of the highland, rising into a loft behind the bus stop
            var housePos = island.At(-70f, 0.5f);
            // The house is lowered 0.3 so its base is buried rather than floating on sloped
            // ground.
            var house = Shapes.Group("AdobeHouse", theme, OnGround(housePos) + Vector3.down * 0.3f,
                Quaternion.LookRotation(Flat(island.Centre - housePos))).transform;
            var clay = _palette.Get(new Color(0.85f, 0.6f, 0.4f));
            Shapes.Bevel("Walls", house, new Vector3(0f, 1.8f, 0f), new Vector3(6f, 3.6f, 5f), 0.3f, clay);
            // The upper storey is offset by (-1, -0.8), making it smaller than the walls and set
            // off-centre over them.
            Shapes.Bevel("Upper", house, new Vector3(-1f, 4.2f, -0.8f), new Vector3(3f, 1.6f, 3f), 0.25f, clay);
            Shapes.Visual(PrimitiveType.Cube, "Door", house, new Vector3(0.8f, 1.2f, 2.52f),
                new Vector3(1.1f, 2.2f, 0.06f), _palette.Get(new Color(0.3f, 0.5f, 0.8f)));
            Shapes.Visual(PrimitiveType.Cube, "Window", house, new Vector3(-1.6f, 2.2f, 2.52f),
                new Vector3(0.7f, 0.7f, 0.06f), _palette.Get(GreyboxPalette.Dark));
            // Beam x positions are -2.2, -0.8, 0.6 and 2.0. The 90-degree pitch lays each cylinder
            // along Z, poking out of the front wall.
            for (int i = 0; i < 4; i++)
                Shapes.Visual(PrimitiveType.Cylinder, "Beam", house,
                    new Vector3(-2.2f + i * 1.4f, 3.3f, 2.6f), new Vector3(0.14f, 0.3f, 0.14f),
                    _palette.Get(new Color(0.45f, 0.3f, 0.18f)), Quaternion.Euler(90f, 0f, 0f));
            Batching.Combine(house.gameObject);
            island.Take(housePos, 4.5f);

            // sandstone arch on the small mesa to the south
            var archPos = island.At(-140f, 0.3f);
            var arch = Shapes.Group("StoneArch", theme, OnGround(archPos),
                Quaternion.LookRotation(Flat(island.Centre - archPos))).transform;
            var stone = _palette.Get(new Color(0.8f, 0.5f, 0.32f));
            // side is -1 or 1. The legs stand 2.4 either side of centre with mirrored 6-degree
            // tilts under the top block.
            for (int side = -1; side <= 1; side += 2)
                Shapes.Bevel("Leg", arch, new Vector3(side * 2.4f, 2.2f, 0f),
                    new Vector3(1.6f, 4.8f, 1.8f), 0.4f, stone, true, Quaternion.Euler(0f, 0f, side * -6f));
            Shapes.Bevel("Top", arch, new Vector3(0f, 4.9f, 0f), new Vector3(6.8f, 1.4f, 1.9f), 0.4f, stone);
            Batching.Combine(arch.gameObject);
            island.Take(archPos, 4f);

            // cacti scattered over the mesa top, clear of tents and the house
            for (int i = 0; i < 14; i++)
            {
                // A random bearing and a radius fraction between 0.25 and 0.85 are drawn on every
                // attempt, whether or not the cactus is placed.
                var spot = island.At((float)rng.NextDouble() * 360, 0.25f + 0.6f * (float)rng.NextDouble());
                // A spot within 1.2 of any reservation (palms, tents, house, arch, earlier cacti)
                // is dropped without a retry. The scale and yaw draws are then skipped too, which
                // shifts every later draw.
                if (!island.IsFree(spot, 1.2f)) continue;
                IslandCactus(theme, OnGround(spot), 0.8f + 0.6f * (float)rng.NextDouble(), rng.Next(360));
                // Reserving each cactus keeps the next ones from overlapping it.
                island.Take(spot, 1f);
            }
        }

        /// <summary>A small three-armed cactus standing on its footprint.</summary>
        void IslandCactus(Transform parent, Vector3 position, float scale, int yaw)
        {
            var plant = Shapes.Group("Cactus", parent, position, Quaternion.Euler(0f, yaw, 0f)).transform;
            // Scaling the group scales every child piece with it, so all arm offsets stay in
            // proportion.
            plant.localScale = Vector3.one * scale;
            var green = _palette.Get(new Color(0.36f, 0.62f, 0.3f));
            Shapes.Solid(PrimitiveType.Capsule, "Trunk", plant, new Vector3(0f, 1.4f, 0f),
                new Vector3(0.7f, 1.4f, 0.7f), green);
            for (int side = -1; side <= 1; side += 2)
            {
                // The left arm starts at 1.2 and the right at 1.7, so the cactus is lopsided on
                // purpose.
                float h = side < 0 ? 1.2f : 1.7f;
                // The horizontal piece is rolled 90 degrees about Z to lie flat. The upright piece
                // sits above its outer end at x ±0.8 and h + 0.45, which makes an L-shaped arm.
                Shapes.Visual(PrimitiveType.Capsule, "ArmOut", plant, new Vector3(side * 0.55f, h, 0f),
                    new Vector3(0.4f, 0.3f, 0.4f), green, Quaternion.Euler(0f, 0f, 90f), true);
                Shapes.Visual(PrimitiveType.Capsule, "ArmUp", plant, new Vector3(side * 0.8f, h + 0.45f, 0f),
                    new Vector3(0.4f, 0.45f, 0.4f), green, null, true);
            }
        }
    }
}
