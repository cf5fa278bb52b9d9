using System;
using DralaRia.Content;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The far islands, each built with the shapes and the materials of the place it teaches.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        private void ChunnelIsland(BuiltIsland island, Transform theme)
        {
            var steel = _palette.Get(new Color(0.85f, 0.65f, 0.15f));
            var dark = _palette.Get(new Color(0.22f, 0.22f, 0.24f));
            var lining = _palette.Get(new Color(0.72f, 0.72f, 0.7f));

            // Calais side: one big bored tunnel with a cutter head in front of it, and two flags because it is the border where the two countries' soil meets
            // under the sea.
            var mouth = island.At(180f, 0.6f);
            var portal = Facing(theme, "TunnelMouth", island, mouth);
            // Beside reads the portal's transform each time it is called, so every call comes
            // after the 180° turn below and uses the turned frame.
            Vector3 Beside(float x, float z) => OnGround(portal.TransformPoint(new Vector3(x, 0f, z)));

            // A headwall over the arch makes it read as a doorway.
            portal.Rotate(0, 180, 0);
            Shapes.Solid(PrimitiveType.Cube, "Headwall", portal, new Vector3(0, 4f, -1f), new Vector3(14f, 8f, 2f), lining);
            Shapes.Visual(PrimitiveType.Cylinder, "Dark", portal, new Vector3(0, 3.6f, 0.02f), new Vector3(7.4f, 0.05f, 7.4f), _palette.Get(new Color(0.05f, 0.05f, 0.06f)), Quaternion.Euler(90, 0, 0));

            // One bore, with a cutter head turning in front of its shield.
            var borer = Shapes.Group("TunnelBorer", portal, new Vector3(0, 3.6f, 2.5f));
            Shapes.Solid(PrimitiveType.Cylinder, "Shield", borer.transform, Vector3.zero, new Vector3(7f, 3f, 7f), steel,
                Quaternion.Euler(90, 0, 0));
            // The cutter head is parented to the theme rather than under the portal, so the
            // spinning disc stays out of the group combined at line 46 and can still turn on its
            // own.
            var disc = Shapes.Group("CutterHead", theme, borer.transform.TransformPoint(new Vector3(0, 0, 3.1f)), borer.transform.rotation).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Disc", disc, Vector3.zero, new Vector3(7.2f, 0.15f, 7.2f), dark, Quaternion.Euler(90, 0, 0));
            // Each spoke is one bar through the centre, so six bars 30° apart give twelve arms
            // round the whole disc.
            for (var i = 0; i < 6; i++)
                Shapes.Visual(PrimitiveType.Cube, "Spoke", disc, new Vector3(0, 0, 0.18f),
                    new Vector3(0.6f, 7f, 0.2f), steel, Quaternion.Euler(0, 0, i * 30f));
            // Sixteen cutters at 22.5° cover the full 360°. Their radius cycles through 1.2, 2.1
            // and 3.0 with i % 3, so neighbouring cutters sit on different tracks.
            for (var i = 0; i < 16; i++)
                Shapes.Visual(PrimitiveType.Cylinder, "Cutter", disc, Quaternion.Euler(0, 0, i * 22.5f) * new Vector3(0f, 1.2f + i % 3 * 0.9f, 0.3f),
                    new Vector3(0.3f, 0.08f, 0.3f), _palette.Get(new Color(0.6f, 0.6f, 0.62f)), Quaternion.Euler(90, 0, 0));
            // Only the Z axis turns, which is the disc's axis after it took the borer's rotation.
            disc.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 0, 12);
            Batching.Combine(portal.gameObject);

            // Lining segments stacked beside the mouth, and wagons standing ready.
            for (var i = 0; i < 4; i++)
                Shapes.Solid(PrimitiveType.Cylinder, "Segment", theme, Beside(-8f, 4) + Vector3.up * (0.4f + i * 0.8f),
                    new Vector3(3f, 0.4f, 3f), lining);
            for (var i = 0; i < 3; i++)
                Shapes.Solid(PrimitiveType.Cube, "Wagon", theme, Beside(7f, 1f + i * 3.2f) + Vector3.up * 0.9f, new Vector3(1.8f, 1.2f, 2.8f),
                    _palette.Get(new Color(0.3f, 0.5f, 0.75f)), portal.rotation);

            // These clear the mouth and the approach in front of it, so later placement keeps away
            // from the tunnel.
            island.Take(mouth, 9f);
            island.Take(island.At(180f, 0.78f), 5f);

            // The flags either side of the bore: France's plain colours hoisted; Britain's field kept to the bit of it that can be drawn as simple flat bars.
            for (var side = -1; side <= 1; side += 2)
            {
                // Side -1 and +1 put the flags at 148° and 212°, either side of the mouth at 180°.
                var flagAt = island.At(180f + side * 32f, 0.5f);
                var flag = Facing(theme, side < 0 ? "FlagFrance" : "FlagUnitedKingdom", island, flagAt);
                Shapes.Solid(PrimitiveType.Cylinder, "Pole", flag, new Vector3(0, 3, 0), new Vector3(0.12f, 3, 0.12f), _palette.Get(GreyboxPalette.White));

                var cloth = Shapes.Group("Cloth", flag, new Vector3(0.95f, 5.3f, 0)).transform;
                if (side < 0)
                {
                    Color[] colours = { new Color(0, 0.14f, 0.58f), Color.white, new Color(0.93f, 0.16f, 0.22f) };
                    for (var stripe = 0; stripe < 3; stripe++)
                        Shapes.Visual(PrimitiveType.Cube, "Stripe", cloth, new Vector3(-0.6f + stripe * 0.6f, 0f, 0f),
                            new Vector3(0.6f, 1.2f, 0.03f), _palette.Get(colours[stripe]));
                }
                else
                {
                    var blue = _palette.Get(new Color(0f, 0.14f, 0.49f));
                    var red = _palette.Get(new Color(0.78f, 0.06f, 0.18f));
                    var white = _palette.Get(Color.white);
                    Shapes.Visual(PrimitiveType.Cube, "Field", cloth, Vector3.zero, new Vector3(1.8f, 1.2f, 0.03f), blue);
                    // The saltire runs from corner to corner under the cross, white with a thin red line along it.
                    var angle = Mathf.Atan2(1.2f, 1.8f) * Mathf.Rad2Deg;
                    // The saltire bars lie along the cloth's diagonals at Atan2(1.2, 1.8), about
                    // 33.7°, one tilted each way. They are drawn at z 0.01 and 0.02, above the
                    // field and below the cross at 0.03 and 0.04, so each layer shows over the one
                    // before it.
                    for (var side2 = -1; side2 <= 1; side2 += 2)
                    {
                        Shapes.Visual(PrimitiveType.Cube, "Saltire", cloth, new Vector3(0, 0, 0.01f), new Vector3(2.1f, 0.24f, 0.03f),
                            white, Quaternion.Euler(0, 0, side2 * angle));
                        Shapes.Visual(PrimitiveType.Cube, "SaltireRed", cloth, new Vector3(0, 0, 0.02f), new Vector3(2.1f, 0.08f, 0.03f),
                            red, Quaternion.Euler(0, 0, side2 * angle));
                    }
                    Shapes.Visual(PrimitiveType.Cube, "Cross", cloth, new Vector3(0, 0, 0.03f), new Vector3(1.8f, 0.4f, 0.03f), white);
                    Shapes.Visual(PrimitiveType.Cube, "Cross", cloth, new Vector3(0, 0, 0.03f), new Vector3(0.4f, 1.2f, 0.03f), white);
                    Shapes.Visual(PrimitiveType.Cube, "CrossRed", cloth, new Vector3(0, 0, 0.04f), new Vector3(1.8f, 0.24f, 0.03f), red);
                    Shapes.Visual(PrimitiveType.Cube, "CrossRed", cloth, new Vector3(0, 0, 0.04f), new Vector3(0.24f, 1.2f, 0.03f), red);
                }
                Batching.Combine(flag.gameObject);
                island.Take(flagAt, 1.5f);
            }
        }

        private void LavaTubesIsland(BuiltIsland island, Transform theme)
        {
            var dark = _palette.Get(new Color(0.2f, 0.19f, 0.2f));
            var shadow = _palette.Get(new Color(0.45f, 0.25f, 0.18f));
            // This walks the centre line of a tube in sections, swaying a little from side to side as it goes.
            var spine = Shapes.Group("LavaTube", theme, OnGround(island.Centre), Quaternion.LookRotation(island.Towards(150f))).transform;
            const int sections = 13;
            for (var i = 0; i < sections; i++)
            {
                // Sections 4 and 9 are skipped. The lake position further down repeats this loop's
                // formula with i = 9, so the sway, spacing and start must stay in step with lines
                // 113 and 114.
                if (i == 4 || i == 9)
                {
                    // Two sections are left open; the lake sits in the second gap.
                    continue;
                }
                var sideways = Mathf.Sin(i * 0.45f) * 4f;
                // Sections run along z from -16 up to -16 + 12 × 2.7 = 16.4.
                var at = new Vector3(sideways, 0f, -16f + i * 2.7f);
                var angle = Quaternion.Euler(0, Mathf.Cos(i * 0.45f) * 12f, 0);
                // The vault: seven slabs round the centre line, alternating in colour so the wall reads as striped rock.
                for (var side = 0; side < 7; side++)
                {
                    // The angles go from -90° to +90° in 30° steps, so the seven slabs make a half
                    // ring over the top and leave the floor open.
                    var around = -90f + side * 30f;
                    var level = angle * Quaternion.Euler(0, 0, around) * new Vector3(0, 3.6f, 0);
                    Shapes.Solid(PrimitiveType.Cube, "Vault", spine, at + level + Vector3.up * 0.4f,
                        new Vector3(2.2f, 0.9f, 3f), side % 2 == 0 ? dark : shadow, angle * Quaternion.Euler(0, 0, around));
                }
            }

            // A crater lake in the gap left at section nine.
            var lakeAt = new Vector3(Mathf.Sin(9 * 0.45f) * 4f, 0f, -16f + 9 * 2.7f);
            Shapes.Visual(PrimitiveType.Cylinder, "Lake", spine, lakeAt + new Vector3(0, 0.05f, 0), new Vector3(3.2f, 0.02f, 2.4f),
                _palette.Get(new Color(0.15f, 0.6f, 0.7f)));
            for (var i = 0; i < 6; i++)
                Shapes.Visual(PrimitiveType.Sphere, "Crab", spine,
                    lakeAt + new Vector3(-1f + i * 0.4f, 0.09f, i % 2 * 0.5f - 0.2f), new Vector3(0.12f, 0.05f, 0.1f),
                    _palette.Get(GreyboxPalette.White));
            Batching.Combine(spine.gameObject);

            // The tube's line is kept clear; then lumps of basalt where the flow has spilled out.
            for (var z = -16f; z <= 18f; z += 5f)
                island.Take(spine.TransformPoint(new Vector3(0, 0, z)), 5.5f);
            // The generator is seeded from the island's seed, so the same island gets the same
            // lumps on every build, as long as the order of the NextDouble calls stays the same.
            var random = new System.Random(island.Data.Seed);
            for (var i = 0; i < 10; i++)
            {
                var spot = island.At(100f + (float)random.NextDouble() * 160f, 0.45f + 0.35f * (float)random.NextDouble());
                // A blocked spot is skipped, not retried, so fewer than ten lumps may appear.
                if (!island.IsFree(spot, 1.8f))
                {
                    continue;
                }
                Shapes.Solid(PrimitiveType.Sphere, "Lava", theme, OnGround(spot),
                    new Vector3(1.6f, 0.7f, 1.2f) * (0.7f + (float)random.NextDouble()), dark,
                    Quaternion.Euler(0, (float)random.NextDouble() * 360f, 0));
                island.Take(spot, 1.6f);
            }
        }

        private void GlowwormsIsland(BuiltIsland island, Transform theme)
        {
            // The glowworm grotto: a roof dome lit by its own glowworms, a stream along the middle of the floor, a boat, and tree ferns outside.
            var grotto = Grotto(theme, island, island.Centre, 10f, new Color(0.4f, 0.38f, 0.36f));
            var glowing = _palette.Get(new Color(0.35f, 0.95f, 1f), glow: true);
            var silk = _palette.Get(new Color(0.75f, 0.9f, 0.95f));
            // Seeded from the island, so the grotto looks the same on every build.
            var random = new System.Random(island.Data.Seed);
            for (var i = 0; i < 140; i++)
            {
                // Spread evenly under the roof, every fourth one with a thread of silk hanging below it.
                var angle = (float)random.NextDouble() * Mathf.PI * 2f;
                // Taking the square root of the random number spreads the points evenly over the
                // disc's area instead of bunching them at the centre.
                var radial = 7.5f * Mathf.Sqrt((float)random.NextDouble());
                var x = Mathf.Cos(angle) * radial;
                // The -1 shift matches the river's z of -1, so the glowworms centre over the
                // stream.
                var z = Mathf.Sin(angle) * radial - 1f;
                // Each glowworm sits 0.08 below the roof height at its own radius, so it hangs
                // just under the dome.
                var y = GrottoRoof(radial) - 0.08f;
                Shapes.Visual(PrimitiveType.Cube, "Glow", grotto, new Vector3(x, y, z), Vector3.one * 0.09f, glowing);
                if (i % 4 == 0)
                    Shapes.Visual(PrimitiveType.Cube, "Thread", grotto, new Vector3(x, y - 0.35f, z),
                        new Vector3(0.015f, 0.7f, 0.015f), silk);
            }
            Shapes.Visual(PrimitiveType.Cube, "River", grotto, new Vector3(0, 0.06f, -1), new Vector3(3.5f, 0.02f, 13f),
                _palette.Get(new Color(0.06f, 0.12f, 0.2f)));
            // A small boat waiting on the black water.
            SmallBoat(grotto, "Boat", new Vector3(0.3f, 0.05f, 1.5f), Quaternion.identity, 3.6f,
                new Color(0.55f, 0.4f, 0.25f), mast: false);
            Batching.Combine(grotto.gameObject);

            // Tree ferns round the grotto, bright against the dark rock behind them.
            for (var i = 0; i < 6; i++)
            {
                var spot = island.At(90f + i * 30f, 0.62f);
                if (!island.IsFree(spot, 2.2f))
                {
                    continue;
                }
                var tree = Facing(theme, "TreeFern", island, spot);
                Shapes.Solid(PrimitiveType.Cylinder, "Trunk", tree, new Vector3(0, 1.5f, 0), new Vector3(0.3f, 1.5f, 0.3f),
                    _palette.Get(new Color(0.35f, 0.25f, 0.18f)));
                // A crown of seven long fronds, each drooping out from the top of the trunk, so the tree reads as palm-like.
                for (var frond = 0; frond < 7; frond++)
                {
                    // Seven fronds at 51° apart make 357°, nearly a full, even crown.
                    var turn = Quaternion.Euler(0, frond * 51f, 0);
                    Shapes.Visual(PrimitiveType.Cube, "Frond", tree, new Vector3(0, 3f, 0) + turn * new Vector3(0, 0f, 1.1f),
                        new Vector3(0.5f, 0.04f, 2.2f), _palette.Get(new Color(0.25f, 0.5f, 0.2f)), turn * Quaternion.Euler(18, 0, 0));
                }
                Batching.Combine(tree.gameObject);
                island.Take(spot, 2.2f);
            }
        }

        private void CappadociaIsland(BuiltIsland island, Transform theme)
        {
            var tuff = new Color(0.86f, 0.74f, 0.58f);
            var rustyTop = new Color(0.55f, 0.45f, 0.38f);
            var darkWood = _palette.Get(new Color(0.18f, 0.13f, 0.1f));

            // Fairy chimneys: a lathed cone of tuff with a darker cap, a door, and one or two windows depending on its height.
            Vector2[] tuffProfile = { new Vector2(1f, 0f), new Vector2(0.85f, 0.35f), new Vector2(0.55f, 0.75f), new Vector2(0.38f, 1f), new Vector2(0f, 1f) };
            // Each entry gives the angle round the island, the distance outward and the height of
            // the cone.
            foreach (var (angle, rim, height) in new[] { (150f, 0.35f, 9f), (185f, 0.45f, 12f), (215f, 0.3f, 8f), (160f, 0.65f, 7f), (245f, 0.55f, 10f), (200f, 0.68f, 6f) })
            {
                var at = island.At(angle, rim);
                var chimney = Facing(theme, "FairyChimney", island, at);
                Lathed(chimney, "Cone", Vector3.zero, "FairyChimney", tuffProfile, 9, new Vector3(2.6f, height, 2.6f), _palette.Get(tuff), true);
                Shapes.Visual(PrimitiveType.Sphere, "Cap", chimney, new Vector3(0, height + 0.4f, 0), new Vector3(2.6f, 1.2f, 2.6f),
                    _palette.Get(rustyTop), default, smooth: true);
                Shapes.Visual(PrimitiveType.Cube, "Door", chimney, new Vector3(0, 0.9f, 2.45f), new Vector3(0.9f, 1.8f, 0.3f), darkWood);
                Shapes.Visual(PrimitiveType.Cube, "Window", chimney, new Vector3(0.4f, height * 0.45f, 1.95f), new Vector3(0.5f, 0.6f, 0.3f), darkWood);
                // Only the chimneys taller than 8 get a second window, which here means those of
                // height 9, 12 and 10.
                if (height > 8f)
                    Shapes.Visual(PrimitiveType.Cube, "Window", chimney, new Vector3(-0.3f, height * 0.62f, 1.65f),
                        new Vector3(0.45f, 0.5f, 0.3f), darkWood);
                Batching.Combine(chimney.gameObject);
                island.Take(at, 3f);
            }

            // The underground city's doorway in the rock, with its rolling millstone beside it.
            var boss = island.At(90f, 0.42f);
            var city = Facing(theme, "UndergroundCity", island, boss);
            Shapes.Solid(PrimitiveType.Sphere, "Rock", city, new Vector3(0, 1.2f, -0.8f), new Vector3(6f, 4f, 4f), _palette.Get(tuff));
            Shapes.Visual(PrimitiveType.Cube, "Doorway", city, new Vector3(0, 1.1f, 1.18f), new Vector3(1.6f, 2.2f, 0.1f), darkWood);
            Shapes.Visual(PrimitiveType.Cylinder, "Millstone", city, new Vector3(1.6f, 1f, 1.2f), new Vector3(2f, 0.25f, 2f),
                _palette.Get(new Color(0.7f, 0.62f, 0.5f)), Quaternion.Euler(90, 0, 0));
            // The name on a board hanging from a post, the way a shop names itself: dark letters in heavy relief on a pale face.
            var shop = Shapes.Group("Board", city, new Vector3(-2.4f, 0f, 1.6f));
            Shapes.Solid(PrimitiveType.Cylinder, "Post", shop.transform, new Vector3(0, 0.8f, 0), new Vector3(0.1f, 0.8f, 0.1f), darkWood);
            Shapes.Bevel("Sign", shop.transform, new Vector3(0, 1.7f, 0), new Vector3(2.2f, 0.6f, 0.08f), 0.02f,
                _palette.Get(new Color(0.96f, 0.9f, 0.75f)), solid: true);
            Shapes.ExtrudedLabel(_context.Text.Get("cappadocia.city"), shop.transform, new Vector3(0, 1.7f, 0.06f), 0.22f,
                face: new Color(0.3f, 0.2f, 0.12f), side: new Color(0.2f, 0.13f, 0.08f), depth: 0.02f, font: _context.Fonts.Heavy, facesPositiveZ: true);
            Batching.Combine(city.gameObject);
            island.Take(boss, 4f);

            // Four balloons up and drifting: each one a little different from its neighbour so they are not a parade.
            Color[] cloth = { new Color(0.9f, 0.25f, 0.2f), new Color(0.98f, 0.75f, 0.2f), new Color(0.3f, 0.55f, 0.9f),
                              new Color(0.55f, 0.8f, 0.35f) };
            for (var i = 0; i < 4; i++)
            {
                // The balloons float at heights of 22, 27, 32 and 37, and their bob speeds run
                // from 0.30 to 0.51, so no two rise and fall together.
                var spot = island.At(130f + i * 40f, 0.5f) + Vector3.up * (22f + i * 5f);
                var balloon = Shapes.Group("Balloon", theme, spot);
                Shapes.Visual(PrimitiveType.Sphere, "Envelope", balloon.transform, new Vector3(0, 3f, 0), new Vector3(5f, 6f, 5f),
                    _palette.Get(cloth[i]), default, smooth: true);
                Shapes.Visual(PrimitiveType.Cube, "Basket", balloon.transform, new Vector3(0, -1f, 0), new Vector3(1.2f, 0.9f, 1.2f),
                    _palette.Get(new Color(0.55f, 0.38f, 0.2f)));
                var spin = balloon.AddComponent<Spinner>();
                spin.degreesPerSecond = new Vector3(0, 2f, 0);
                spin.bobAmplitude = 1.5f;
                spin.bobSpeed = 0.3f + i * 0.07f;
            }
        }

        private static float CenoteHeight(BuiltIsland island, float u)
        {
            // Between the rim and the water the ground eases down into the pool along a smoothstep, so there is no lip on the way.
            const float rock = 0.38f;
            const float water = 0.1f;
            // With rock above water, InverseLerp gives 0 for u ≥ 0.38 and 1 for u ≤ 0.1. The
            // smoothstep on the next line flattens both ends; at u = 0.24 the value is 0.5, so the
            // height there is halfway between the hill and -4.5.
            var settled = Mathf.InverseLerp(rock, water, u);
            settled = settled * settled * (3f - 2f * settled);
            return Mathf.Lerp(Hill(island, u), -4.5f, settled);
        }

        private void CenotesIsland(BuiltIsland island, Transform theme)
        {
            // The cenote: a ring of limestone round a sunken pool, steps down towards the water, and a step pyramid on the rise.
            var stone = _palette.Get(GreyboxPalette.Wood);
            var leaves = _palette.Get(new Color(0.25f, 0.5f, 0.2f));
            var limestone = _palette.Get(new Color(0.8f, 0.76f, 0.66f));

            // The middle is kept clear for the pool.
            island.Take(island.Centre, island.Coast * 0.4f);

            // A limestone rim round the pool, with ferns on the rock beside it.
            for (var i = 0; i < 14; i++)
            {
                // Fourteen rocks at 25° steps run from 200° to 525°, which wraps round to 165°.
                // That leaves a gap between 165° and 200°, where the steps at 180° come down.
                var angle = 200f + i * 25f;
                var at = island.At(angle, 0.4f);
                Shapes.Solid(PrimitiveType.Sphere, "RimRock", theme, OnGround(at), new Vector3(3f, 1.6f, 2.4f), limestone,
                    Quaternion.LookRotation(island.Towards(angle)));
                Shapes.Visual(PrimitiveType.Sphere, "Fern", theme, OnGround(island.At(angle + 12.5f, 0.41f)), new Vector3(1.4f, 0.8f, 1.4f),
                    leaves, smooth: true);
            }

            // Limestone steps from the rim down towards the pool, stopping a little under the water line, and a deck at the bottom.
            var outside = island.At(180f, 0.4f);
            var inside = island.At(180f, 0.26f);
            var steps = Shapes.Group("Steps", theme, Vector3.zero);
            // The float step gives about twelve stairs, from 0 to 0.99. The loop stops at the
            // first stair whose ground lies more than 0.1 below sea level.
            for (var step = 0f; step <= 1f; step += 0.09f)
            {
                var point = OnGround(Vector3.Lerp(outside, inside, step));
                if (point.y < SeaLevel - 0.1f)
                {
                    break;
                }
                Shapes.Bevel("Step", steps.transform, point + Vector3.up * 0.05f, new Vector3(2.4f, 0.15f, 0.7f), 0.03f, stone, true,
                    Quaternion.LookRotation(island.Towards(180f)));
            }
            // A factor of 1.1 carries the deck a little past the inside point, beyond the last
            // stair.
            var landing = Vector3.Lerp(outside, inside, 1.1f);
            Shapes.Bevel("Deck", steps.transform, new Vector3(landing.x, SeaLevel + JettyDeck, landing.z), new Vector3(3f, 0.2f, 2f), 0.03f,
                stone, true, Quaternion.LookRotation(island.Towards(180f)));
            Batching.Combine(steps.gameObject);

            // A Maya step pyramid: four tiers, each smaller than the one below, and a temple on top.
            var temple = island.At(220f, 0.64f);
            var pyramid = Facing(theme, "Pyramid", island, temple);
            for (var i = 0; i < 4; i++)
            {
                // The tier widths are 8, 6.2, 4.4 and 2.6, and their tops reach 1.2, 2.4, 3.6 and
                // 4.8. The temple's centre at 5.6 with half-height 0.8 puts it right on top of the
                // highest tier.
                Shapes.Solid(PrimitiveType.Cube, "Tier", pyramid, new Vector3(0, 0.6f + i * 1.2f, 0),
                    new Vector3(8 - i * 1.8f, 1.2f, 8 - i * 1.8f), _palette.Get(new Color(0.82f, 0.78f, 0.68f)));
            }
            Shapes.Solid(PrimitiveType.Cube, "Temple", pyramid, new Vector3(0, 5.6f, 0), new Vector3(1.8f, 1.6f, 1.8f),
                _palette.Get(new Color(0.75f, 0.7f, 0.6f)));
            Shapes.Visual(PrimitiveType.Cube, "Door", pyramid, new Vector3(0, 5.4f, 0.91f), new Vector3(0.6f, 1f, 0.02f),
                _palette.Get(new Color(0.15f, 0.12f, 0.1f)));
            Batching.Combine(pyramid.gameObject);
            island.Take(temple, 5.5f);
        }

        // A point on a circle of the given radius round the centre, at the given angle.
        private static Vector3 OnRing(float radius, float degrees)
        {
            var angle = degrees * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
        }

        /// <summary>
        /// A spot in a prize's own little yard beside the garage, measured from the garage in the direction it faces the plaza.
        /// </summary>
        private static Vector3 PrizeBackYard(float x, float z) => GarageAt + FacingPlaza(GarageAt) * new Vector3(x, 0f, z);

        private static Quaternion FacingPlaza(Vector3 position)
        {
            var towards = new Vector3(-position.x, 0f, -position.z);
            // A spot at or very near the centre has no direction to the plaza, and LookRotation
            // would be given a zero vector, so identity is used instead.
            return towards.sqrMagnitude > 0.01f ? Quaternion.LookRotation(towards.normalized) : Quaternion.identity;
        }

        /// <summary>Whether a spot on the city ring is too crowded for decoration to stand there.</summary>
        /// <param name="spot">Where.</param>
        /// <param name="margin">How much room it needs around it.</param>
        private bool Crowded(Vector3 spot, float margin)
        {
            // Height is dropped, so every distance in this check is measured flat on the ground.
            var flat = new Vector3(spot.x, 0, spot.z);
            var radius = flat.magnitude;
            // Too close to the pitch in the middle, or out on the ring road.
            if (radius < PitchLength + margin || radius > RingRoad - RoadTile / 2f - margin)
            {
                return true;
            }

            foreach (var (start, length) in PathTargets)
            {
                var along = new Vector3(start.x, 0, start.z).normalized;
                var project = Vector3.Dot(flat, along);
                // A path counts from the centre out to start.magnitude - length. Spots whose
                // projection falls behind the centre or past that end plus the margin are ignored.
                var end = start.magnitude - length;
                if (project < 0 || project > end + margin)
                {
                    continue;
                }

                // The spot is crowded if it lies within 1.6 plus the margin of the path's centre
                // line.
                if ((flat - along * project).magnitude < 1.6f + margin)
                {
                    return true;
                }
            }

            foreach (var (location, reach) in Footprints)
            {
                if ((flat - location).magnitude < reach + margin)
                {
                    return true;
                }
            }

            return false;
        }

        public WorldMaps AddMaps()
        {
            var maps = _root.gameObject.AddComponent<WorldMaps>();
            // The maps are given the island wall's radius plus 8.
            maps.Init(_context, _sun, _dayCycle != null ? _dayCycle.gameObject : null, _farWorlds, _island.WallAt + 8f);
            return maps;
        }

        private Vector3 SouthQuarterAt => At(_rings.SouthPavement.Item1, _rings.SouthPavement.Item2);
    }
}
