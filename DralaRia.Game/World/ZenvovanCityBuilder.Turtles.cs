/*
 * Themes three islands (turtles, whales and seals) and builds the turtle and seal models they use.
 * Each island method places its props by bearing on the island or offshore, and asks island.IsFree
 * before most fixed props. After building one, it calls island.Take so later props keep clear of
 * it. Fixed prop groups are merged with Batching.Combine once all their parts exist. Moving pieces
 * instead get a Spinner or a GeyserSpout on their own group. SeaTurtle and Seal build a model
 * under a given transform, scaled evenly about its origin, and return a fixed authored size.
 */
using System;
using DralaRia.Feedback;
using DralaRia.Learning.Adaptive;
using DralaRia.MiniGames;
using DralaRia.Stats;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Builds, from code, a small sandbox archipelago, themed per island.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>Turtle nests, wandering turtles, a cottage with a pool and turtles swimming offshore.</summary>
        private void TurtlesIsland(BuiltIsland island, Transform theme)
        {
            Material wood = _palette.Get(GreyboxPalette.Wood);
            Material sand = _palette.Get(new Color(0.93f, 0.82f, 0.58f));
            // Tries six nests at bearings 150, 164, … 220; a blocked spot is skipped rather than
            // moved, so fewer than six nests can appear.
            for (int i = 0; i < 6; i++)
            {
                var centre = island.At(150f + i * 14f, 0.9f);
                if (!island.IsFree(centre, 1.6f)) continue;
                Transform nest = Shapes.Group("Nest", theme, OnGround(centre)).transform;
                Shapes.Visual(PrimitiveType.Sphere, "Mound", nest, Vector3.zero, new Vector3(1.4f, 0.5f, 1.4f), sand);
                // Each pass turns a fence rail and a corner post by 90°, closing a square 2.2 wide
                // around the mound. For f = 1, the rail offset (0, 0.3, 1.1) turns to (1.1, 0.3,
                // 0), and the post at (1.1, 0.25, 1.1) turns to (1.1, 0.25, -1.1).
                for (int f = 0; f < 4; f++)
                {
                    Quaternion facing = Quaternion.Euler(0f, f * 90f, 0f);
                    Shapes.Visual(PrimitiveType.Cube, "Fence", nest, facing * new Vector3(0f, 0.3f, 1.1f),
                        new Vector3(2.2f, 0.05f, 0.05f), wood, facing);
                    Shapes.Visual(PrimitiveType.Cube, "FencePost", nest, facing * new Vector3(1.1f, 0.25f, 1.1f),
                        new Vector3(0.08f, 0.5f, 0.08f), wood);
                }
                Shapes.Visual(PrimitiveType.Cylinder, "Stake", nest, new Vector3(0.9f, 0.5f, 0.9f),
                    new Vector3(0.05f, 0.5f, 0.05f), wood);
                Shapes.Visual(PrimitiveType.Cube, "Flag", nest, new Vector3(1.05f, 0.9f, 0.9f),
                    new Vector3(0.3f, 0.2f, 0.02f), _palette.Get(new Color(1f, 0.55f, 0.1f)));
                // Called only after the mound, the fences, the stake and the flag are all parented
                // to the nest.
                Batching.Combine(nest.gameObject);
                // Reserves the same 1.6 radius that IsFree checked above, so a later nest cannot
                // overlap this one.
                island.Take(centre, 1.6f);
            }

            // Wild turtles wandering the shore.
            Vector3 shoreHome = island.At(190f, 0.88f);
            // Three full-size turtles start at bearings 170, 190 and 210, and all share the one
            // home point at bearing 190.
            for (int i = 0; i < 3; i++)
            {
                WanderingBeast(theme, "SeaTurtle", island.At(170f + i * 20f, 0.85f), shoreHome,
                    new Vector2(6f, 6f), 0.15f, 0f,
                    m => SeaTurtle(m, 1f));
            }
            // A little group by the water's edge.
            for (int i = 0; i < 6; i++)
            {
                // Six quarter-scale turtles start at bearings 200 to 230, six apart, and their
                // home is just off the coast at bearing 205.
                WanderingBeast(theme, "BabyTurtle", island.At(200f + i * 6f, 0.95f), OffCoast(island, 205f, 1f),
                    new Vector2(3f, 3f), 0.3f, 0f,
                    m => SeaTurtle(m, 0.25f));
            }
            // A cottage with a pool, a turtle turning slowly in the water.
            Vector3 pool = island.At(-70f, 0.5f);
            // The free check uses a radius of 6, wider than the two areas reserved below, so both
            // the cottage and the basin fit in ground that was free.
            if (island.IsFree(pool, 6f))
            {
                // Flattening before normalising keeps the rotation level, so the cottage faces the
                // island centre without tilting up or down the slope.
                Quaternion along = Quaternion.LookRotation(Flat(island.Centre - pool).normalized);
                Cottage(theme, OnGround(pool), along, new Vector3(5f, 3f, 4f), new Color(0.95f, 0.95f, 0.9f),
                    new Color(0.2f, 0.6f, 0.55f));
                // Rotating (0, 0, 5.5) by along puts the basin 5.5 units further toward the island
                // centre, in front of the cottage.
                var basin = OnGround(pool + along * new Vector3(0f, 0f, 5.5f));
                // A Unity cylinder is 2 units tall at scale 1, so a Y scale of 0.35 centred 0.35
                // up spans the ground to 0.7. The water just below sits at 0.71, on top of the
                // wall.
                Shapes.Solid(PrimitiveType.Cylinder, "PoolWall", theme, basin + Vector3.up * 0.35f,
                    new Vector3(4.4f, 0.35f, 4.4f), _palette.Get(new Color(0.85f, 0.85f, 0.8f)));
                Shapes.Visual(PrimitiveType.Cylinder, "PoolWater", theme, basin + Vector3.up * 0.71f,
                    new Vector3(3.9f, 0.02f, 3.9f), _palette.Get(new Color(0.3f, 0.7f, 0.85f), glow: true));
                // The floater sits 0.6 off the basin centre and at a height of 0.62, putting the
                // turtle on the water surface.
                Transform floater = Shapes.Group("PoolTurtle", theme, basin + new Vector3(0.6f, 0.3f + 0.32f, 0f)).transform;
                SeaTurtle(floater, 0.6f);
                // The Spinner sits on the floater itself, so the turtle turns at 12 on the Y axis
                // about its own pivot.
                floater.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 12f, 0f);
                // Two separate reservations: the cottage spot with radius 4 and the basin with
                // radius 2.5.
                island.Take(pool, 4f);
                island.Take(basin, 2.5f);
            }
            // Swimming past offshore.
            for (int i = 0; i < 4; i++)
            {
                // Each pivot sits 18 off the coast at bearings 120, 165, 210 and 255, and 2.2
                // below the origin height.
                Transform glider = Shapes.Group("SwimmingTurtles", theme,
                    OffCoast(island, 120f + i * 45f, 18f) + Vector3.up * -2.2f).transform;
                // The turtle sits 5 units out from the pivot and is yawed -90°, so its nose lies
                // across the radius. When the pivot turns, the turtle sweeps a circle of radius 5,
                // lying side-on to the centre.
                Transform turtle = Shapes.Group("Turtle", glider, new Vector3(0f, 0f, 5f), Quaternion.Euler(0f, -90f, 0f)).transform;
                SeaTurtle(turtle, 0.9f);
                // The turn rates are 9, 11, 13 and 15, so the four turtles drift out of step.
                glider.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 9f + i * 2f, 0f);
            }
        }

        /// <summary>
        /// A green sea turtle, nose pointing +Z. Returns the authored size so the caller can sit it
        /// on the ground or float it in the water; it is not measured after the fact.
        /// </summary>
        private Vector3 SeaTurtle(Transform model, float scale)
        {
            Material shell = _palette.Get(new Color(0.42f, 0.36f, 0.2f));
            Material dark = _palette.Get(new Color(0.45f, 0.55f, 0.4f));
            // Every offset and size is multiplied by scale, so the model grows about its own
            // origin. The shell's height is the JettyDeck constant times scale.
            Shapes.Visual(PrimitiveType.Sphere, "Shell", model, new Vector3(0f, JettyDeck, 0f) * scale,
                new Vector3(1.1f, 0.45f, 1.3f) * scale, shell, localRotation: null, smooth: true);
            Shapes.Visual(PrimitiveType.Sphere, "Belly", model, new Vector3(0f, 0.12f, 0f) * scale,
                new Vector3(1.0f, 0.2f, 1.2f) * scale, _palette.Get(new Color(0.85f, 0.8f, 0.6f)), localRotation: null, smooth: true);
            Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 0.22f, 0.78f) * scale,
                new Vector3(0.32f, 0.28f, 0.4f) * scale, dark, localRotation: null, smooth: true);
            // side takes only -1 and +1. It mirrors each flipper's X offset and its yaw, so the
            // left and right flippers are symmetric.
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Flipper", model, new Vector3(side * 0.62f, 0.12f, 0.35f) * scale,
                    new Vector3(0.6f, 0.06f, 0.24f) * scale, dark, Quaternion.Euler(0f, side * -25f, 0f));
                Shapes.Visual(PrimitiveType.Cube, "BackFlipper", model, new Vector3(side * 0.4f, 0.1f, -0.6f) * scale,
                    new Vector3(0.3f, 0.05f, 0.2f) * scale, dark, Quaternion.Euler(0f, side * 30f, 0f));
            }
            // The size is fixed, not measured from the parts. At scale 0.25 it gives (0.35, 0.125,
            // 0.425).
            return new Vector3(1.4f, 0.5f, 1.7f) * scale;
        }

        // ----- Whales ------------------------------------------------------------------------

        /// <summary>
        /// A lookout on the summit, a whale skeleton on the shore and whales surfacing offshore.
        /// </summary>
        private void WhalesIsland(BuiltIsland island, Transform theme)
        {
            Material wood = _palette.Get(GreyboxPalette.Wood);
            Material iron = _palette.Get(new Color(0.2f, 0.2f, 0.22f));

            // A tower at the top of the hill, a scope pointed at the sea.
            Transform lookout = Summit(island, theme, "Lookout");
            // After this half turn, the ladder opening and the stairs below face the other way
            // from where they were built.
            lookout.Rotate(0f, 180f, 0f);
            // Four legs sit at the corners (±2, ±2). Each is centred 1.5 up with a Y scale of 1.5,
            // so it reaches a height of 3, where the platform sits.
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                    Shapes.Solid(PrimitiveType.Cylinder, "Leg", lookout, new Vector3(sx * 2f, 1.5f, sz * 2f),
                        new Vector3(0.3f, 1.5f, 0.3f), wood);
            Shapes.Bevel("Platform", lookout, new Vector3(0f, 3f, 0f), new Vector3(5f, JettyDeck, 5f), 0.05f, wood, true);
            for (int i = 0; i < 4; i++)
            {
                var turn = Quaternion.Euler(0f, i * 90f, 0f);
                // With i = 2, the turn takes (0, 3.7, 2.45) to (0, 3.7, -2.45). That is the -Z
                // side, where the stairs are, so it is left open.
                if (i != 2) // ladder opening at the back
                    Shapes.Solid(PrimitiveType.Cube, "Rail", lookout, turn * new Vector3(0f, 3.7f, 2.45f),
                        new Vector3(5f, RailGradient, RailGradient), wood, turn);
            }
            // Tilted -27° about X and centred at z = -5, the stairs run from the ground up toward
            // the open rail side of the platform.
            Shapes.Solid(PrimitiveType.Cube, "Stairs", lookout, new Vector3(0f, 1.5f, -5f),
                new Vector3(1.6f, 0.2f, 6.6f), wood, Quaternion.Euler(-27f, 0f, 0f));
            Transform scope = Shapes.Group("Telescope", lookout, new Vector3(1.2f, 3.1f, 1.6f)).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Stand", scope, new Vector3(0f, 0.6f, 0f), new Vector3(0.08f, 0.6f, 0.08f), iron);
            Shapes.Visual(PrimitiveType.Cylinder, "Tube", scope, new Vector3(0f, 1.3f, 0.2f), new Vector3(0.22f, 0.5f, 0.22f),
                _palette.Get(new Color(0.75f, 0.6f, 0.25f)), Quaternion.Euler(75f, 0f, 0f), smooth: true);
            // Merges the legs, platform, rails, stairs and telescope, all of which were created
            // above.
            Batching.Combine(lookout.gameObject);
            // Reserves radius 6 around the island centre for the lookout.
            island.Take(island.Centre, 6f);

            // The stranding: a whale skeleton on the sand, washed up.
            Vector3 stranding = island.At(-75f, 0.58f);
            if (island.IsFree(stranding, 7f))
            {
                Transform bones = Facing(theme, "WhaleSkeleton", island, stranding);
                bones.Rotate(0f, 90f, 0f);
                Material bone = _palette.Get(new Color(0.93f, 0.9f, 0.82f));
                // The 16 vertebrae run from z = -6 to z = 5.25, 0.75 apart. Height and size both
                // shrink by 0.04 for each step away from index 6. Index 6 is full size at a height
                // of 0.9; index 15 is 0.64 of full size at 0.54; index 0 is 0.76 of full size at
                // 0.66.
                for (int i = 0; i < 16; i++)
                    Shapes.Visual(PrimitiveType.Sphere, "Vertebra", bones, new Vector3(0f, 0.9f - Mathf.Abs(i - 6) * 0.04f, -6f + i * 0.75f),
                        new Vector3(0.55f, 0.5f, 0.5f) * (1f - Mathf.Abs(i - 6) * 0.04f), bone, smooth: true);
                // Seven pairs of ribs run from z = -1.5 to z = 3.0, each leaning 55° outward on
                // its own side.
                for (int i = 0; i < 7; i++)
                    for (int side = -1; side <= 1; side += 2)
                        Shapes.Visual(PrimitiveType.Cylinder, "Rib", bones, new Vector3(side * 0.9f, 0.6f, -1.5f + i * 0.75f),
                            new Vector3(0.12f, 1f, 0.12f), bone, Quaternion.Euler(0f, 0f, side * 55f));
                // Two jaw cylinders lie forward at z = 6.3, splayed ±8° so they open away from
                // each other.
                for (int side = -1; side <= 1; side += 2)
                    Shapes.Visual(PrimitiveType.Cylinder, "Jaw", bones, new Vector3(side * 0.7f, 0.3f, 6.3f),
                        new Vector3(0.2f, 2.2f, 0.2f), bone, Quaternion.Euler(90f, side * -8f, 0f));
                // The base is 15 long, covering z -7.5 to 7.5, past both the first vertebra and
                // the jaw.
                Shapes.Solid(PrimitiveType.Cube, "Base", bones, new Vector3(0f, 0.1f, 0f),
                    new Vector3(3.2f, 0.2f, 15f), _palette.Get(GreyboxPalette.Stone));
                Batching.Combine(bones.gameObject);
                // Reserves 7.5 here, a little more than the 7 that was checked.
                island.Take(stranding, 7.5f);
            }

            // The whales: each lies offshore at a bearing and distance, rising and falling and
            // blowing in its own rhythm.
            Material hull = _palette.Get(new Color(0.3f, 0.36f, 0.45f));
            Material belly = _palette.Get(new Color(0.75f, 0.78f, 0.8f));
            Material spray = _palette.Get(new Color(0.9f, 0.96f, 1f), glow: true);
            // Each entry pairs a bearing with a distance off the coast; one whale is built per
            // entry.
            var orbits = new[] { (bearing: 150f, distance: 30f), (bearing: 205f, distance: 32f), (bearing: 255f, distance: 28f) };
            for (int i = 0; i < orbits.Length; i++)
            {
                // Only start.x and start.z are used below. The whale is then set at a fixed height
                // of -1.2, whatever the coast height is.
                Vector3 start = OffCoast(island, orbits[i].bearing, orbits[i].distance);
                // The body faces along the coast; the blow rides above its back.
                Transform orbit = Shapes.Group("Whale", theme, new Vector3(start.x, -1.2f, start.z),
                    Quaternion.LookRotation(island.Towards(orbits[i].bearing + 90f))).transform;
                // The model is a child of the orbit group, and the blow is a sibling of it. That
                // is what lets the body's Spinner move the model without moving the blow.
                Transform body = Shapes.Group("Model", orbit, Vector3.zero).transform;
                Shapes.Visual(PrimitiveType.Sphere, "Body", body, Vector3.zero, new Vector3(3f, 2.2f, 11f), hull, smooth: true);
                Shapes.Visual(PrimitiveType.Sphere, "Belly", body, new Vector3(0f, -0.5f, 0.5f),
                    new Vector3(2.6f, 1.4f, 9f), belly, smooth: true);
                Shapes.Visual(PrimitiveType.Cube, "Fin", body, new Vector3(0f, 0.95f, -2.5f), new Vector3(0.15f, 0.6f, 0.9f), hull,
                    Quaternion.Euler(-30f, 0f, 0f));
                for (int side = -1; side <= 1; side += 2)
                    Shapes.Visual(PrimitiveType.Cube, "Fluke", body, new Vector3(side * 1.1f, 0.2f, -6.2f),
                        new Vector3(2.2f, 0.12f, 1f), hull, Quaternion.Euler(0f, side * PitchLength, 0f));
                // Only the model rises and falls; the blow stays where it is.
                var travel = body.gameObject.AddComponent<Spinner>();
                // With no rotation set, this Spinner only bobs the body.
                travel.degreesPerSecond = Vector3.zero;
                travel.bobAmplitude = 0.35f;
                // The bob speeds are 0.4, 0.47 and 0.54, so the three whales rise out of step.
                travel.bobSpeed = 0.4f + i * 0.07f;
                Transform blow = Shapes.Group("Blow", orbit, new Vector3(0f, 1.1f, 3.2f)).transform;
                Transform column = Shapes.Visual(PrimitiveType.Cylinder, "Column", blow, Vector3.zero,
                    new Vector3(0.5f, 1f, 0.5f), spray).transform;
                Transform droplets = Shapes.Group("Spray", blow, Vector3.zero).transform;
                for (int d = 0; d < 4; d++)
                    Shapes.Visual(PrimitiveType.Sphere, "Drop", droplets,
                        Quaternion.Euler(0f, d * 90f, 0f) * new Vector3(0f, 0f, 0.6f), Vector3.one * 1.1f, spray);
                // Of the GeyserSpout values, only the fourth (9, 11, 13) and the last (0, 3.3,
                // 6.6) change from whale to whale.
                blow.gameObject.AddComponent<GeyserSpout>().Init(column, droplets, 5f, 9f + i * 2f, 2.5f, i * 3.3f);
            }

            // The gull group sits 22 above the island centre and is given a count of 3.
            Gulls(theme, island.Centre + Vector3.up * 22f, 3, 16f, 12f);
        }


        /// <summary>Seals on rocks off the coast, a watch hut on stilts and a rope along the shore.</summary>
        private void SealsIsland(BuiltIsland island, Transform theme)
        {
            // One rock colour serves both the coast rocks and the seal rock material, so they
            // match.
            Color stone = RockColour(island.Theme);
            Material rock = _palette.Get(stone);
            CoastRocks(island, theme, 40, stone);

            // The random source is seeded from the island's seed, so the same seed gives the same
            // seal layout. The order of random calls matters, though. A blocked spot skips the
            // draws after its distance draw, which shifts every later seal.
            var random = new System.Random(island.Data.Seed);
            for (int i = 0; i < 9; i++)
            {
                // Tries nine bearings, from 140 to 228, eleven apart.
                float bearing = 140f + i * 11f;
                // A little way off the coast.
                var position = OffCoast(island, bearing, 1f + (float)random.NextDouble() * 3f);
                if (!island.IsFree(position, 2.5f)) continue;
                var spot = OnGround(position);
                Transform outcrop = Shapes.Group("SealRock", theme, spot,
                    Quaternion.Euler(0f, random.Next(360), 0f)).transform;
                // The rock rises from the ground to just above the water line, and never less than 0.3.
                float freeboard = Mathf.Max(0.3f, 0.19999999f - spot.y);
                // Centring the cube at half the freeboard makes it span the ground spot up to the
                // freeboard. The seal is then set on its top.
                Shapes.Solid(PrimitiveType.Cube, "Rock", outcrop, new Vector3(0f, freeboard / 2f, 0f),
                    new Vector3(3.2f, freeboard, 2.4f), rock, Quaternion.Euler(0f, 0f, 4f));
                Transform seal = Shapes.Group("Seal", outcrop, new Vector3(0f, freeboard, 0f),
                    Quaternion.Euler(0f, random.Next(360), 0f)).transform;
                Seal(seal, 0.85f + (float)random.NextDouble() * 0.3f);
                // Seals 0, 3 and 6 get the bobbing Spinner, unless they were skipped as blocked.
                if (i % 3 == 0)
                {
                    // Every third seal turns slowly and bobs.
                    var nibble = seal.gameObject.AddComponent<Spinner>();
                    nibble.degreesPerSecond = new Vector3(0f, 6f, 0f);
                    nibble.bobAmplitude = 0.04f;
                    nibble.bobSpeed = 2f;
                }
                island.Take(position, 2.5f);
            }

            // A watch hut on stilts.
            Vector3 hut = island.At(-85f, 0.6f);
            if (island.IsFree(hut, 4f))
            {
                // The hut faces the island, then turns 180°, so the window and ladder side point
                // the other way.
                Transform look = Facing(theme, "WatchHut", island, hut);
                look.Rotate(0f, 180f, 0f);
                Material timber = _palette.Get(new Color(0.55f, 0.4f, 0.28f));
                // Four stilts sit at (±1.5, ±1.5), each reaching up to 2.4, where the floor sits.
                for (int sx = -1; sx <= 1; sx += 2)
                    for (int sz = -1; sz <= 1; sz += 2)
                        Shapes.Solid(PrimitiveType.Cylinder, "Stilt", look, new Vector3(sx * 1.5f, 1.2f, sz * 1.5f),
                            new Vector3(0.22f, 1.2f, 0.22f), timber);
                Shapes.Bevel("Floor", look, new Vector3(0f, 2.4f, 0f), new Vector3(3.6f, 0.2f, 3.6f), 0.04f, timber, true);
                Shapes.Bevel("Walls", look, new Vector3(0f, 3.4f, -0.6f), new Vector3(3.4f, 1.8f, 2.2f), 0.05f, timber, true);
                Shapes.Visual(PrimitiveType.Cube, "Roof", look, new Vector3(0f, 4.45f, 0f),
                    new Vector3(4f, 0.2f, 4f), _palette.Get(new Color(0.3f, 0.35f, 0.4f)));
                Shapes.Visual(PrimitiveType.Cube, "Window", look, new Vector3(0f, 3.6f, 0.52f),
                    new Vector3(2.6f, 0.6f, 0.04f), _palette.Get(new Color(1f, 0.9f, 0.6f), glow: true));
                // The ladder is tilted 33° at z = 3.4 and reaches down from the floor to the
                // ground.
                Shapes.Solid(PrimitiveType.Cube, "Ladder", look, new Vector3(0f, 1.2f, 3.4f),
                    new Vector3(1.2f, 0.15f, 4.4f), timber, Quaternion.Euler(33f, 0f, 0f));
                Batching.Combine(look.gameObject);
                island.Take(hut, 4f);
            }

            // A rope along the shore, strung between posts.
            Material posts = _palette.Get(new Color(0.5f, 0.36f, 0.22f));
            Material rope = _palette.Get(new Color(0.85f, 0.75f, 0.55f));

            // Holds the last post that was placed. It is cleared at each blocked spot, so no rope
            // spans a gap.
            Vector3? previous = null;
            // Up to twelve posts, at bearings 135 to 245, ten apart.
            for (float bearing = 135f; bearing <= 245f; bearing += 10f)
            {
                var p = island.At(bearing, 0.78f);
                if (!island.IsFree(p, 0.6f)) { previous = null; continue; }
                var g = OnGround(p);
                Shapes.Solid(PrimitiveType.Cylinder, "RopePost", theme, g + Vector3.up * 0.5f,
                    new Vector3(0.14f, 0.5f, 0.14f), posts);
                if (previous.HasValue)
                {
                    var span = g - previous.Value;
                    // The rope is a thin cube centred between the two posts, 0.85 up. Its Z scale
                    // is the distance between them, and LookRotation turns that length to run from
                    // post to post.
                    Shapes.Visual(PrimitiveType.Cube, "Rope", theme, (g + previous.Value) / 2f + Vector3.up * 0.85f,
                        new Vector3(0.04f, 0.04f, span.magnitude), rope, Quaternion.LookRotation(span.normalized));
                }
                previous = g;
                island.Take(p, 0.6f);
            }

            // The gull group sits 14 above the shore at bearing 190 and is given a count of 5.
            Gulls(theme, island.At(190f, 1.0f) + Vector3.up * 14f, 5, 10f, 18f);
        }

        /// <summary>A harbour seal: grey, lazing. Longer than it is wide.</summary>
        private Vector3 Seal(Transform model, float scale)
        {
            Material fur = _palette.Get(new Color(0.48f, 0.5f, 0.53f));
            Material shadow = _palette.Get(new Color(0.32f, 0.33f, 0.36f));
            Material eye = _palette.Get(new Color(0.05f, 0.05f, 0.06f));
            // A Unity capsule is 2 units tall at scale 1. Turned 90° about X, a Y scale of 0.9
            // makes the body lie along Z, 1.8 long.
            Shapes.Visual(PrimitiveType.Capsule, "Body", model, new Vector3(0f, 0.38f, 0f) * scale,
                new Vector3(0.75f, 0.9f, 0.7f) * scale, fur, Quaternion.Euler(90f, 0f, 0f), smooth: true);
            Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 0.7f, 0.9f) * scale,
                new Vector3(0.45f, 0.42f, 0.5f) * scale, fur, smooth: true);
            Shapes.Visual(PrimitiveType.Sphere, "Nose", model, new Vector3(0f, 0.65f, 1.15f) * scale,
                new Vector3(0.12f, 0.1f, 0.1f) * scale, eye, smooth: true);
            // side takes only -1 and +1, mirroring the eyes, the front flippers and the two tail
            // halves.
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Eye", model, new Vector3(side * 0.13f, 0.78f, 1.1f) * scale,
                    Vector3.one * 0.07f * scale, eye);
                Shapes.Visual(PrimitiveType.Cube, "Flipper", model, new Vector3(side * 0.42f, 0.12f, 0.45f) * scale,
                    new Vector3(0.35f, 0.05f, 0.18f) * scale, fur, Quaternion.Euler(0f, side * -30f, 0f));
                Shapes.Visual(PrimitiveType.Cube, "Tail", model, new Vector3(side * 0.15f, 0.1f, -0.95f) * scale,
                    new Vector3(0.18f, 0.05f, 0.35f) * scale, fur, Quaternion.Euler(0f, side * SprintLength, 0f));
            }
            // The four spots alternate sides: x is +0.3, -0.3, +0.3, -0.3, and z steps from -0.4
            // to 0.35.
            for (int i = 0; i < 4; i++)
                Shapes.Visual(PrimitiveType.Sphere, "Spot", model,
                    new Vector3((i % 2 == 0 ? 1f : -1f) * 0.3f, 0.6f, -0.4f + i * 0.25f) * scale,
                    Vector3.one * 0.12f * scale, shadow);
            // Like SeaTurtle, the size is authored, not measured. At scale 1 the seal is 2.2 long
            // along Z.
            return new Vector3(0.8f, 0.9f, 2.2f) * scale;
        }
    }
}
