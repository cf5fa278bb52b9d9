using System;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Greybox models for the prize places: landmarks of famous times and
    /// inventions, and the chapter 4 places of the second learning theme.
    /// These only build the shapes.
    /// </summary>
    public static partial class TownPrizeModels
    {
        // — Times and inventions ———————————————————————————————————

        // Da Vinci's footbridge: beams laid along an arch, each cross-piece
        // tilted with the curve.
        static void LeonardoBridge(Kit k)
        {
            // Seven cross-pieces with t from 0 to 1 in steps of 1/6, so the first sits at z = -1.8
            // and the last at z = 1.8, and n must stay above 1 or the division by n - 1 fails.
            const int n = 7;
            for (var i = 0; i < n; i++)
            {
                var t = (float)i / (n - 1);
                var z = -1.8f + t * 3.6f;
                // The arch height follows a half sine: 0.25 at both ends, 1.15 at the middle (t =
                // 0.5).
                var y = 0.25f + Mathf.Sin(t * Mathf.PI) * 0.9f;
                // The tilt follows the slope of the arch: +35° at the near end, 0 at the top and
                // -35° at the far end, so each cross-piece lies with the curve.
                var lean = Mathf.Cos(t * Mathf.PI) * 35f;
                // The stringers.
                for (var s = -1; s <= 1; s += 2)
                    k.Solid(PrimitiveType.Cube, Wood, s * 0.55f, y, z, 0.14f, 0.14f, 1f, 0f);
                // The rotation is negated because a rising slope needs the cross-piece turned the
                // other way about x.
                k.Cube(new Color(0.55f, 0.36f, 0.2f), 0, y + 0.1f, z, 1.4f, 0.1f, 0.16f, -lean, 0, 0);
            }
            // The deck: short planks from side to side, rising then falling
            // with the arch — nothing steep, it is still a bridge to walk.
            for (var i = 0; i < 6; i++)
            {
                // Plank centres sit at the middle of six equal steps (t = 1/12, 3/12 … 11/12), so
                // no plank lands exactly on an end.
                var t = (i + 0.5f) / 6f;
                k.Solid(PrimitiveType.Cube, new Color(0.7f, 0.5f, 0.3f),
                    0, 0.15f + Mathf.Sin(t * Mathf.PI) * 0.95f, -1.5f + t * 3f, 1f, 0.08f, 0.55f, 0);
            }
        }

        // A running track: a red lane, white lane lines, the ends marked
        // across, and one hurdle.
        static void RunningTrack(Kit k)
        {
            // The lane lies just above the ground (centre 0.012, height 0.012), and each later
            // layer sits slightly higher (0.022, 0.023, 0.024) so the flat pieces do not flicker
            // against one another.
            k.Cube(new Color(0.75f, 0.3f, 0.25f), 0, 0.012f, 0, 2.4f, 0.012f, 7f, 0, 0, 0);
            // Four lines at x = -1.2, -0.4, 0.4 and 1.2 mark off three lanes 0.8 wide across the
            // 2.4-wide track.
            for (var i = 0; i < 4; i++)
                k.Cube(Paper, -1.2f + i * 0.8f, 0.022f, 0, 0.04f, 0.01f, 7f, 0, 0, 0);
            // The end marks at z = ±3.3 fall inside the 7-long lane, whose ends are at ±3.5.
            for (var s = -1; s <= 1; s += 2)
                k.Cube(Paper, 0, 0.023f, s * 3.3f, 2.4f, 0.01f, 0.08f, 0, 0, 0);
            // The start marks: a small square in each lane.
            for (var i = 0; i < 3; i++)
                k.Cube(Paper, -0.8f + i * 0.8f, 0.024f, -3f, 0.16f, 0.01f, 0.16f, 0, 0, 0);
            // One hurdle to stand by: two posts and a rail.
            for (var s = -1; s <= 1; s += 2)
                k.Solid(PrimitiveType.Cylinder, Dark, s * 1.3f, 0.6f, 3.3f, 0.06f, 0.6f, 0.06f, 0);
            // The rail sits at the top of the posts (post centre 0.6 plus half-height 0.6 gives
            // 1.2) and spans 2.6 so it overhangs posts set 2.6 apart.
            k.Cube(Paper, 0, 1.15f, 3.3f, 2.6f, 0.15f, 0.03f, 0, 0, 0);
        }

        // The discus thrower in marble: a plinth, the legs, the torso and
        // head, the two arms and the discus.
        static void Discobolus(Kit k)
        {
            // The plinth and its rim.
            k.Solid(PrimitiveType.Cube, Marble, 0, 0.4f, 0f, 1f, 0.8f, 1f, 0);
            // The rim is 15% darker than the plinth and the figure 5% darker, so the three marble
            // parts can be told apart.
            k.Cube(Color.Lerp(Marble, Color.black, 0.15f), 0, 0.82f, 0f, 1.1f, 0.06f, 1.1f, 0, 0, 0);
            var mt = Color.Lerp(Marble, Color.black, 0.05f);
            // The legs, angled apart.
            for (var s = -1; s <= 1; s += 2)
                k.Cyl(mt, s * 0.13f, 1.2f, s * 0.10f, 0.15f, 0.35f, 0.15f, s * 12f, 0, s * -8f);
            // The torso, the head and the two arms.
            k.Cyl(mt, 0f, 1.75f, 0f, 0.34f, 0.28f, 0.24f, 20f, 25f, 0f);
            // The pose depends on these fixed offsets and angles; moving the torso means moving
            // the head and both arms with it.
            k.Sphere(mt, 0.05f, 2.15f, 0.12f, 0.24f, 0.26f, 0.24f);
            k.Cyl(mt, -0.32f, 1.9f, -0.2f, 0.1f, 0.32f, 0.1f, 50f, 0, 50f);
            k.Cyl(mt, 0.30f, 1.65f, 0.18f, 0.10f, 0.25f, 0.10f, -30f, 0, -40f);
            // The discus, held up behind the head.
            k.Cyl(mt, -0.55f, 2.2f, -0.42f, 0.30f, 0.03f, 0.30f, 60f, 0, 30f);
        }

        // A star lookout: a wooden platform with a railing, a tripod and a
        // telescope pointed at the sky.
        static void StarLookout(Kit k, GreyboxPalette palette)
        {
            // The platform top is at 0.3, so the rail posts (centre 0.75, half-height 0.45) start
            // exactly on it and reach 1.2, where the rails sit.
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.15f, 0f, 2f, 0.3f, 2f, 0);
            for (var x = -1; x <= 1; x += 2)
                for (var z = -1; z <= 1; z += 2)
                    k.Solid(PrimitiveType.Cylinder, Dark, x * 0.95f, 0.75f, z * 0.95f, 0.06f, 0.45f, 0.06f, 0);
            for (var s = -1; s <= 1; s += 2)
            {
                // Each pass places one side rail along z and one along x, so the two passes give
                // all four sides.
                k.Cube(Dark, s * 0.95f, 1.2f, 0, 0.05f, 0.05f, 1.95f, 0, 0, 0);
                k.Cube(Dark, 0, 1.2f, s * 0.95f, 1.95f, 0.05f, 0.05f, 0, 0, 0);
            }
            // The tripod's three legs, then the telescope with its lit lens.
            for (var i = 0; i < 3; i++)
            {
                // Legs are 120° apart, and each is turned by its own angle a so its 15° lean
                // points outward from the centre.
                var a = i * 120f;
                k.Cube(Metal, Mathf.Sin(a * Mathf.Deg2Rad) * 0.2f, 0.8f, Mathf.Cos(a * Mathf.Deg2Rad) * 0.2f,
                    0.04f, 1f, 0.04f, 15f, a, 0);
            }
            k.Cyl(new Color(0.2f, 0.3f, 0.6f), 0, 1.4f, 0.1f, 0.16f, 0.45f, 0.16f, -55f, 0, 0);
            // The lens shares the telescope's -55° tilt and sits forward and up from it, so it
            // caps the tube's end.
            k.Cyl(palette.Get(new Color(0.7f, 0.85f, 1f), true), 0, 1.66f, 0.45f, 0.13f, 0.01f, 0.13f, -55f, 0, 0);
        }

        // A star map: a round board on two posts, dark inside, with a
        // constellation of lit stars joined by lines.
        static void StarMap(Kit k, GreyboxPalette palette)
        {
            for (var s = -1; s <= 1; s += 2)
                k.Solid(PrimitiveType.Cube, Wood, s * 0.6f, 0.75f, 0, 0.1f, 1.5f, 0.1f, 0);
            // Turning the flat cylinder 90° about x stands it up as a disc facing +z, and the
            // inner disc sits just in front of the rim.
            k.Cyl(new Color(0.85f, 0.7f, 0.35f), 0, 1.5f, 0f, 1.5f, 0.04f, 1.5f, 90, 0, 0);   // the rim
            k.Cyl(new Color(0.08f, 0.12f, 0.35f), 0, 1.5f, 0.045f, 1.36f, 0.01f, 1.36f, 90, 0, 0); // the night inside it
            var star = palette.Get(new Color(1f, 0.95f, 0.7f), true);
            // A constellation of eight stars in two strands.
            var pts = new[]
            {
                new Vector2(-0.40f, 0.30f), new Vector2(-0.20f, 0.40f), new Vector2(0.00f, 0.32f),
                new Vector2(0.15f, 0.15f), new Vector2(0.40f, 0.20f), new Vector2(0.3f, -0.2f),
                new Vector2(-0.1f, -0.3f), new Vector2(-0.35f, -0.15f),
            };
            // Stars are joined to the previous point, except at index 0 and index 5, where each of
            // the two strands begins; points 0–4 form one strand and 5–7 the other.
            for (var i = 0; i < pts.Length; i++)
            {
                var p = pts[i];
                // Stars at z 0.06 sit in front of the lines at 0.055, and both sit in front of the
                // board face.
                k.Sphere(star, p.x, 1.5f + p.y, 0.06f, 0.07f, 0.07f, 0.02f);
                if (i == 0 || i == 5) continue;
                var q = pts[i - 1];
                var mid = (q + p) * 0.5f;
                // A line from q to p is centred between them, as long as their distance and turned
                // about z by their angle, so it runs exactly from star to star.
                var angle = Mathf.Atan2(p.y - q.y, p.x - q.x) * Mathf.Rad2Deg;
                k.Cube(new Color(0.5f, 0.6f, 0.85f), mid.x, 1.5f + mid.y, 0.055f, Vector2.Distance(q, p), 0.01f, 0.005f,
                    0, 0, angle);
            }
        }

        // An Andalusi fountain: a star-shaped basin, tile panels round it
        // and a jet in the middle.
        static void AndalusiFountain(Kit k, GreyboxPalette palette)
        {
            // Tiles cycle through these four colours, so 16 panels give each colour four times.
            var tiles = new[] { new Color(0.15f, 0.45f, 0.8f), Paper, new Color(0.3f, 0.65f, 0.45f), new Color(0.95f, 0.75f, 0.25f) };
            // Two squares turned 45° apart make an eight-pointed basin, water on top.
            for (var i = 0; i < 2; i++)
                k.Solid(PrimitiveType.Cube, new Color(0.9f, 0.85f, 0.75f), 0f, 0.25f, 0f, 1.8f, 0.5f, 1.8f, i * 45f);
            // The water is a smaller pair of squares (1.5 against 1.8) just above the basin top at
            // 0.5, so a rim of stone shows round it.
            for (var i = 0; i < 2; i++)
                k.Cube(palette.Get(Water, true), 0f, 0.505f, 0f, 1.5f, 0.02f, 1.5f, 0f, i * 45f, 0f);
            // Sixteen tile panels on a ring around it, the colours in turn.
            for (var i = 0; i < 16; i++)
            {
                // 16 steps of 22.5° make a full circle; each panel is also turned by its own angle
                // so it faces outward.
                var a = i * 22.5f * Mathf.Deg2Rad;
                k.Cube(tiles[i % tiles.Length], Mathf.Sin(a) * 0.95f, 0.3f, Mathf.Cos(a) * 0.95f,
                    0.18f, 0.18f, 0.01f, 0f, i * 22.5f, 0);
            }
            // The jet.
            k.Cyl(new Color(0.9f, 0.85f, 0.75f), 0f, 0.65f, 0f, 0.2f, 0.15f, 0.2f, 0, 0, 0);
            // The water pieces of the jet come from the palette as lit materials, like the basin
            // water.
            k.Cyl(palette.Get(Water, true), 0f, 0.95f, 0f, 0.05f, 0.15f, 0.05f, 0, 0, 0);
            k.Sphere(palette.Get(Water, true), 0f, 1.12f, 0f, 0.16f, 0.08f, 0.16f);
        }

        // A water wheel over a small stream, with a channel below it and
        // bushes along the banks; the wheel turns.
        static void WaterWheel(Kit k, Transform parent, GreyboxPalette palette)
        {
            // The stream going under it.
            k.Cube(palette.Get(Water, true), 0f, 0.03f, 0f, 0.6f, 0.04f, 1.6f, 0, 0, 0);
            // The two beams that carry the axle across the stream.
            for (var x = -1; x <= 1; x += 2)
            {
                // Beams 1.8 tall centred at 0.9 stand on the ground and reach the axle height of 1
                // with room to spare.
                k.Solid(PrimitiveType.Cube, Wood, x * 0.45f, 0.9f, 0f, 0.12f, 1.8f, 0.2f, 0);
                // The low walls of the channel below the wheel.
                k.Cube(new Color(0.75f, 0.72f, 0.66f), x * 0.36f, 0.06f, 1.4f, 0.08f, 0.12f, 1.2f, 0, 0, 0);
            }
            // The channel water is 0.03 tall at 0.05, so it shows between the channel walls, which
            // reach 0.12.
            k.Cube(palette.Get(Water, true), 0f, 0.05f, 1.4f, 0.6f, 0.03f, 1.2f, 0, 0, 0); // the water in the channel
            // Bushes along both banks.
            for (var x = -1; x <= 1; x += 2)
                for (var i = 0; i < 4; i++)
                    k.Sphere(Leaves, x * 0.75f, 0.15f, 1f + i * 0.3f, 0.26f, 0.2f, 0.26f);
            // The wheel, turning on its own axle.
            var wheel = Shapes.Group("Wheel", parent, new Vector3(0f, 1f, 0f));
            // The turning parts are built under their own group so only they spin; pieces added
            // through k stay still.
            var spin = wheel.AddComponent<Spinner>();
            // Turning about x, because the wheel stands in the y–z plane.
            spin.degreesPerSecond = new Vector3(30f, 0f, 0f);
            var hk = new Kit(wheel.transform, palette);
            // The axle is turned 90° about z to lie along x, the spin axis.
            hk.Cyl(Dark, 0f, 0f, 0f, 0.14f, 0.4f, 0.14f, 0, 0, 90f);                       // the axle
            for (var i = 0; i < 8; i++)                                                      // the spokes and blades
            {
                var a = i * 45f * Mathf.Deg2Rad;
                // Eight spokes 45° apart; each is turned by minus its own angle about x so that it
                // points out from the axle to its position.
                hk.Cube(Wood, 0f, Mathf.Sin(a) * 0.42f, Mathf.Cos(a) * 0.42f, 0.06f, 0.06f, 0.84f, -(i * 45f), 0, 0);
                // The blades sit at radius 0.85, on the ends of the 0.84-long spokes, whose
                // centres are at 0.42.
                hk.Cube(new Color(0.55f, 0.36f, 0.2f), 0f, Mathf.Sin(a) * 0.85f, Mathf.Cos(a) * 0.85f,
                    0.4f, 0.16f, 0.12f, -(i * 45f), 0, 0);
            }
        }

        // A small wooden bridge: planks along a low arch, rail posts, and
        // rails sloping down at each end.
        static void WoodenBridge(Kit k)
        {
            const int n = 7;
            for (var i = 0; i < n; i++)
            {
                // The same seven-step arch as the large bridge, but lower: 0.1 at the ends and
                // 0.55 at the middle.
                var t = (float)i / (n - 1);
                var y = 0.1f + Mathf.Sin(t * Mathf.PI) * 0.45f;
                var z = -1.5f + t * 3f;
                // Each rail upright stands on its plank: its centre is 0.4 above the plank and its
                // half-height is 0.4.
                k.Solid(PrimitiveType.Cube, Wood, 0, y, z, 1.4f, 0.08f, 0.5f, 0);
                for (var s = -1; s <= 1; s += 2)
                    k.Cyl(Dark, s * 0.68f, y + 0.4f, z, 0.06f, 0.4f, 0.06f, 0, 0, 0);             // the rail uprights
            }
            // Each side has two rails, one per end (e = ±1), tilted 15° the opposite way at each
            // end so they slope down toward the ends.
            for (var s = -1; s <= 1; s += 2)
                for (var e = -1; e <= 1; e += 2)
                    k.Cube(new Color(0.55f, 0.36f, 0.2f), s * 0.68f, 0.92f, e * 0.75f, 0.06f, 0.06f, 1.6f, e * -15f, 0, 0);
        }

        // A sign board on two posts showing a seabed: blue water, swaying
        // weeds and three fish.
        static void SeabedSign(Kit k)
        {
            for (var s = -1; s <= 1; s += 2)
                k.Solid(PrimitiveType.Cube, Wood, s * 0.75f, 0.8f, 0, 0.1f, 1.6f, 0.1f, 0);
            // The board, the water and the weeds are stacked forward in z (0, 0.035, 0.042) so
            // each layer shows in front of the last.
            k.Cube(Wood, 0, 1.2f, 0, 1.7f, 1f, 0.06f, 0, 0, 0);
            k.Cube(new Color(0.2f, 0.45f, 0.75f), 0, 1.2f, 0.035f, 1.55f, 0.86f, 0.01f, 0, 0, 0);
            // Twelve weeds 0.12 apart, heights cycling through 0.30, 0.36 and 0.42, leaning ±8° in
            // turn to look as if they sway.
            for (var i = 0; i < 12; i++)
                k.Cube(new Color(0.25f, 0.6f, 0.3f), -0.66f + i * 0.12f, 0.95f, 0.042f,
                    0.05f, 0.3f + (i % 3) * 0.06f, 0.005f, 0, 0, i % 2 == 0 ? 8f : -8f);
            // Three flat fish, each a body and a tail.
            var cols = new[] { new Color(1f, 0.6f, 0.2f), new Color(1f, 0.85f, 0.25f), Paper };
            for (var i = 0; i < 3; i++)
            {
                // Every second fish sits 0.12 higher; each tail is 0.09 to the right of its body
                // and turned 45°.
                k.Sphere(cols[i], -0.4f + i * 0.4f, 1.35f + (i % 2) * 0.12f, 0.045f, 0.16f, 0.08f, 0.01f);
                k.Cube(cols[i], -0.31f + i * 0.4f, 1.35f + (i % 2) * 0.12f, 0.045f, 0.06f, 0.08f, 0.01f, 0, 0, 45f);
            }
        }

        // A copy of Las Meninas on an easel: the Infanta in the middle, four
        // figures round her, and a tall dark shape to one side.
        static void MeninasCopy(Kit k)
        {
            // The easel: two uprights and a back leg braced behind.
            for (var s = -1; s <= 1; s += 2)
                k.Solid(PrimitiveType.Cube, Wood, s * 0.55f, 0.85f, 0, 0.08f, 1.7f, 0.08f, 0);
            // The back leg stands 0.4 behind and leans back 15° to brace the easel.
            k.Cube(Wood, 0, 0.85f, -0.4f, 0.08f, 1.6f, 0.08f, -15f, 0, 0);
            // The frame and the dark canvas in it.
            k.Cube(new Color(0.8f, 0.62f, 0.25f), 0, 1.35f, 0.06f, 1.3f, 1.1f, 0.06f, 0, 0, 0);
            // Everything painted sits at z 0.1 or just below, in front of the canvas at 0.095,
            // which is in front of the frame.
            k.Cube(new Color(0.22f, 0.18f, 0.14f), 0, 1.35f, 0.095f, 1.16f, 0.96f, 0.01f, 0, 0, 0);
            // A small light patch up on the right.
            k.Cube(new Color(0.85f, 0.8f, 0.65f), 0.25f, 1.6f, 0.1f, 0.12f, 0.18f, 0.005f, 0, 0, 0);
            // What is painted on it: the Infanta's dress and head, the
            // figures around her.
            k.Sphere(new Color(0.9f, 0.88f, 0.8f), 0, 1.08f, 0.10f, 0.30f, 0.36f, 0.01f);
            k.Sphere(new Color(0.95f, 0.85f, 0.6f), 0, 1.33f, 0.10f, 0.1f, 0.12f, 0.01f);
            var figs = new[]
            {
                new Color(0.55f, 0.45f, 0.35f), new Color(0.75f, 0.65f, 0.55f),
                new Color(0.3f, 0.25f, 0.22f), new Color(0.6f, 0.5f, 0.4f),
            };
            for (var i = 0; i < 4; i++)
            {
                // Gives x = -0.35 and -0.49 on the left (i = 0, 1) and 0.32 and 0.46 on the right
                // (i = 2, 3).
                var x = (i < 2 ? -0.35f : 0.32f) + (i % 2) * 0.14f * (i < 2 ? -1 : 1);
                k.Sphere(figs[i], x, 1.05f, 0.10f, 0.14f, 0.30f, 0.01f);
                k.Sphere(new Color(0.9f, 0.78f, 0.62f), x, 1.25f, 0.10f, 0.06f, 0.07f, 0.01f);
            }
            // This is the tall dark shape to the left, above the heads.
            k.Cube(new Color(0.15f, 0.12f, 0.1f), -0.45f, 1.45f, 0.10f, 0.12f, 0.45f, 0.005f, 0, 0, 0);
        }

        // Star lanterns: five lit stars hanging from a line between two poles.
        static void StarLanterns(Kit k, GreyboxPalette palette)
        {
            // Two poles with a line between them.
            for (var s = -1; s <= 1; s += 2)
                k.Solid(PrimitiveType.Cylinder, Dark, s * 1.8f, 1.2f, 0, 0.08f, 1.2f, 0.08f, 0);
            // The line at 2.3 runs 3.6 long between poles set 3.6 apart.
            k.Cube(Dark, 0, 2.3f, 0, 3.6f, 0.02f, 0.02f, 0, 0, 0);
            var cols = new[] { new Color(0.9f, 0.15f, 0.15f), new Color(1f, 0.85f, 0.15f), new Color(0.15f, 0.35f, 0.85f), new Color(0.2f, 0.65f, 0.35f) };
            for (var i = 0; i < 5; i++)
            {
                // Five stars 0.7 apart, centred on x = 0.
                var x = (i - 2f) * 0.7f;
                // Stars hang 0.2 lower toward the middle: the sag uses (i + 0.5) / 5 along a half
                // sine.
                var y = 2.05f - Mathf.Sin((i + 0.5f) / 5f * Mathf.PI) * 0.2f;
                k.Cube(Dark, x, y + 0.15f, 0, 0.01f, 0.3f, 0.01f, 0, 0, 0);                   // the thread
                // Four colours for five stars, so the fifth repeats the first.
                var mat = palette.Get(cols[i % cols.Length], true);
                // Five thin bars turned 72° apart about z make the points of a star.
                for (var f = 0; f < 5; f++) k.Cube(mat, x, y, 0, 0.07f, 0.24f, 0.07f, 0, 0, f * 72f); // a star
                k.Sphere(mat, x, y, 0, 0.14f, 0.14f, 0.1f);
            }
        }

        // A station piano: dark, upright, the keyboard open and a stool in front.
        static void StationPiano(Kit k)
        {
            var wood = new Color(0.25f, 0.15f, 0.1f);
            k.Solid(PrimitiveType.Cube, wood, 0, 0.65f, -0.15f, 1.5f, 1.3f, 0.5f, 0);
            k.Cube(wood, 0, 0.72f, 0.2f, 1.5f, 0.06f, 0.3f, 0, 0, 0);                         // the keyboard flap, open
            k.Cube(Paper, 0, 0.76f, 0.22f, 1.36f, 0.02f, 0.22f, 0, 0, 0);
            // a handful of dark keys
            for (var i = 0; i < 10; i++)
                k.Cube(Dark, -0.55f + i * 0.12f + (i / 3) * 0.04f, 0.785f, 0.18f,
                    0.05f, 0.02f, 0.13f, 0, 0, 0);
            for (var x = -1; x <= 1; x += 2)
                k.Cube(wood, x * 0.7f, 0.35f, 0.25f, 0.06f, 0.7f, 0.06f, 0, 0, 0);                // the front legs
            k.Cube(Paper, 0, 1.05f, 0.11f, 0.4f, 0.28f, 0.01f, -10f, 0, 0);                        // the music sheet
            k.Solid(PrimitiveType.Cylinder, wood, 0, 0.25f, 0.8f, 0.4f, 0.25f, 0.4f, 0);           // the stool
            k.Cyl(new Color(0.75f, 0.2f, 0.2f), 0, 0.51f, 0.8f, 0.42f, 0.02f, 0.42f, 0, 0, 0);      // its cushion
        }

        // A bench under a slanted roof on four posts.
        static void CoveredBench(Kit k)
        {
            // The bench itself.
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.45f, 0f, 2f, 0.08f, 0.5f, 0);
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.75f, -0.24f, 2f, 0.5f, 0.06f, 0);
            // The two end supports are set 0.9 out, just inside the 2-wide seat.
            for (var s = -1; s <= 1; s += 2) k.Cube(Dark, s * 0.9f, 0.22f, 0f, 0.07f, 0.44f, 0.45f, 0, 0, 0);
            // The roof: four posts holding a canopy that juts out of the frame.
            for (var x = -1; x <= 1; x += 2)
                for (var z = -1; z <= 1; z += 2)
                    k.Solid(PrimitiveType.Cylinder, Wood, x * 1.15f, 1.1f, z * 0.45f - 0.05f, 0.08f, 1.1f, 0.08f, 0);
            // The roof is tilted 10° about x; the front board uses the same tilt so it stays along
            // the roof's edge.
            k.Cube(new Color(0.2f, 0.45f, 0.65f), 0, 2.25f, -0.05f, 2.6f, 0.08f, 1.3f, 10f, 0, 0);  // the slanted roof
            // A board along the roof's front edge.
            k.Cube(Paper, 0, 2.2f, 0.6f, 2.6f, 0.12f, 0.03f, 10f, 0, 0);
        }

        // The Calm Corner: a soft mat with a circle, three seats and a hedge
        // at the back.
        static void CalmCorner(Kit k)
        {
            // The mat, the circle and the inner disc are stacked (0.012, 0.022, 0.025) so the
            // inner disc leaves a 0.1-wide ring of paper showing.
            k.Cube(new Color(0.75f, 0.65f, 0.85f), 0, 0.012f, 0f, 2.2f, 0.012f, 1.8f, 0, 0, 0);    // the mat
            k.Cyl(Paper, 0, 0.022f, 0.15f, 0.9f, 0.004f, 0.9f, 0, 0, 0);                            // the calm circle
            k.Cyl(new Color(0.75f, 0.65f, 0.85f), 0, 0.025f, 0.15f, 0.8f, 0.004f, 0.8f, 0, 0, 0);
            var cols = new[] { new Color(0.8f, 0.58f, 0.85f), new Color(0.55f, 0.8f, 0.85f), new Color(0.95f, 0.8f, 0.5f) };
            for (var i = 0; i < 3; i++)                                                // soft blocks to sit on
                k.Solid(PrimitiveType.Cube, cols[i], -0.7f + i * 0.7f, 0.11f, -0.45f, 0.55f, 0.2f, 0.55f, 0);
            // A low wooden wall at the back with a hedge on it.
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.3f, -0.9f, 2.2f, 0.6f, 0.2f, 0);
            // Seven bushes 0.3 apart, from x = -0.9 to 0.9, along the wall's 2.2 width.
            for (var i = 0; i < 7; i++)
                k.Sphere(Leaves, -0.9f + i * 0.3f, 0.75f, -0.9f, 0.36f, 0.4f, 0.3f);
        }

        // — Chapter 4: the second learning theme's places ——————————

        static bool BuildChapter4(string model, Kit k, Transform parent, GreyboxPalette palette,
            Font font, Func<string, string> text)
        {
            // Returns true when the model name matches a place here; any other name goes to
            // BuildThirdRing, whose result decides.
            switch (model)
            {
                case "beach_bench": BeachBench(k); return true;
                case "street_signs": StreetSigns(k, parent, palette, font, text); return true;
                case "carousel_lights": CarouselLights(k, palette); return true;
                case "lighthouse": Lighthouse(k, parent, palette); return true;
                case "new_books": NewBooks(k, parent, font, text); return true;
                case "lunar_module": LunarModule(k); return true;
                case "vegetable_garden": VegetableGarden(k); return true;
                case "planetarium": Planetarium(k, parent, palette, font, text); return true;
                case "timeline_wall": TimelineWall(k, parent, font, text); return true;
                case "world_map": WorldMap(k); return true;
                case "colour_mural": ColourMural(k); return true;
                case "audience_benches": AudienceBenches(k); return true;
                case "record_player": RecordPlayer(k, parent, palette); return true;
                case "welcome_sign": WelcomeSign(k, parent, font, text); return true;
                case "memory_palace": MemoryPalace(k, parent, palette, font, text); return true;
                case "mended_bench": MendedBench(k); return true;
                default: return BuildThirdRing(model, k, palette);
            }
        }

        // A park bench: slatted seat, back and trestle ends.
        static void Bench(Kit k, float x, float z, float width, Color slats)
        {
            // Width is the full length; the trestles sit 0.12 in from each end.
            k.Solid(PrimitiveType.Cube, slats, x, 0.45f, z, width, 0.08f, 0.5f, 0); // the seat
            k.Cube(slats, x, 0.8f, z - 0.24f, width, 0.4f, 0.06f, -8f, 0, 0);       // the back
            for (var s = -1; s <= 1; s += 2)                                          // the trestles
                k.Cube(Dark, x + s * (width / 2 - 0.12f), 0.22f, z, 0.08f, 0.44f, 0.45f, 0, 0, 0);
        }

        static void BeachBench(Kit k)
        {
            Bench(k, 0, 0, 2f, new Color(0.3f, 0.65f, 0.85f));
            // four sheets of paper pinned along the back
            for (var i = 0; i < 4; i++)
                k.Cube(Paper, -0.75f + i * 0.5f, 0.8f, -0.205f, 0.2f, 0.3f, 0.01f, -8f, 0, 0);
        }

        // A signpost with two name plates, one above the other, turned a
        // quarter apart, each labelled on both faces.
        static void StreetSigns(Kit k, Transform parent, GreyboxPalette palette, Font font,
            Func<string, string> text)
        {
            k.Solid(PrimitiveType.Cylinder, Dark, 0, 1.25f, 0f, 0.1f, 1.25f, 0.1f, 0); // the post
            k.Sphere(Dark, 0, 2.52f, 0f, 0.14f, 0.1f, 0.14f);                            // the fixing
            var keys = new[] { "town.label.street_memory", "town.label.street_sea" };
            for (var i = 0; i < 2; i++)
            {
                // Each plate is its own group, set 0.45 lower and turned 90° more than the one
                // above, and the plate pieces are placed on that group.
                var plate = Shapes.Group("Plate" + i, parent, new Vector3(0, 2.15f - i * 0.45f, 0),
                    Quaternion.Euler(0, i * 90f, 0));
                var pk = new Kit(plate.transform, palette);
                pk.Cube(new Color(0.15f, 0.3f, 0.6f), 0.6f, 0f, 0f, 1.1f, 0.34f, 0.04f, 0, 0, 0);   // the frame
                pk.Cube(Paper, 0.6f, 0f, 0f, 1.04f, 0.28f, 0.045f, 0, 0, 0);
                // Frame, paper and face get thicker in turn (0.04, 0.045, 0.05), so the paper
                // shows as a border round the face.
                pk.Cube(new Color(0.15f, 0.3f, 0.6f), 0.6f, 0f, 0f, 1f, 0.24f, 0.05f, 0, 0, 0);    // the face
                // the label on both faces
                Shapes.Label(text(keys[i]), plate.transform, new Vector3(0.6f, 0f, 0.03f), 0.060f,
                    Color.white, true, font);
                // The second label sits behind the plate; its flag is the opposite of the front
                // one, so the text reads from the back too.
                Shapes.Label(text(keys[i]), plate.transform, new Vector3(0.6f, 0f, -0.03f), 0.060f,
                    Color.white, false, font);
            }
        }

        // Carousel lights: eight posts on a ring, a coloured light on each,
        // and strings of lights sagging between them.
        static void CarouselLights(Kit k, GreyboxPalette palette)
        {
            const int n = 8;
            for (var i = 0; i < n; i++)
            {
                // Posts start at 22.5° and are 45° apart; b is the next post's angle, so the last
                // string closes the ring back to the first.
                var a = (22.5f + i * 45f) * Mathf.Deg2Rad;
                var b = (22.5f + (i + 1) * 45f) * Mathf.Deg2Rad;
                var p = new Vector3(Mathf.Cos(a) * 2.75f, 2.6f, Mathf.Sin(a) * 2.75f);
                var q = new Vector3(Mathf.Cos(b) * 2.75f, 2.6f, Mathf.Sin(b) * 2.75f);
                k.Solid(PrimitiveType.Cylinder, Paper, p.x, 1.3f, p.z, 0.06f, 1.3f, 0.06f, 0); // the little posts
                k.Sphere(palette.Get(Bright[i % Bright.Length], true), p.x, 2.68f, p.z, 0.16f, 0.16f, 0.16f);
                // a string of lights along the arc between the posts
                for (var j = 1; j < 5; j++)
                {
                    var t = j / 5f;
                    // Four lights at fifths of the way between posts, hanging lower toward the
                    // middle, at most 0.3 below.
                    var at = Vector3.Lerp(p, q, t) + Vector3.down * (Mathf.Sin(t * Mathf.PI) * 0.3f);
                    // The light colours are offset by j so neighbouring lights differ.
                    k.Sphere(palette.Get(Bright[(i + j) % Bright.Length], true), at.x, at.y, at.z,
                        0.11f, 0.13f, 0.11f);
                }
            }
        }

        // A lighthouse on a round rock: a white tower with red bands, a
        // door, the lamp and a turning beam.
        static void Lighthouse(Kit k, Transform parent, GreyboxPalette palette)
        {
            // The tower is 5.4 tall, from 0.6 on the rock to 6.0, and the deck sits at 6.08.
            k.Solid(PrimitiveType.Cylinder, new Color(0.55f, 0.52f, 0.5f), 0, 0.3f, 0f, 2.8f, 0.3f, 2.8f, 0); // the rock
            k.Solid(PrimitiveType.Cylinder, Paper, 0, 3.3f, 0f, 1.6f, 2.7f, 1.6f, 0);                     // the tower
            for (var i = 0; i < 3; i++)
                k.Cyl(new Color(0.85f, 0.15f, 0.15f), 0, 1.6f + i * 1.6f, 0f, 1.62f, 0.3f, 1.62f, 0, 0, 0); // the red bands
            // The door is at z 0.79 against a tower radius of 0.8, so it sits on the surface.
            k.Cube(Dark, 0, 1.2f, 0.79f, 0.6f, 1.2f, 0.05f, 0, 0, 0);                                      // the door, dark inside
            k.Cyl(Dark, 0, 6.08f, 0f, 2.1f, 0.08f, 2.1f, 0, 0, 0);                                         // the deck
            k.Cyl(palette.Get(new Color(1f, 0.95f, 0.6f), true), 0, 6.55f, 0f, 1.1f, 0.4f, 1.1f, 0, 0, 0);  // the lamp
            k.Sphere(new Color(0.85f, 0.15f, 0.15f), 0, 7f, 0f, 1.4f, 0.6f, 1.4f);                          // the red roof
            // the beam: a bright arm turning slowly around the lamp
            var arm = Shapes.Group("Beam", parent, new Vector3(0, 6.55f, 0));
            var spin = arm.AddComponent<Spinner>();
            spin.degreesPerSecond = new Vector3(0, 60f, 0);
            var ak = new Kit(arm.transform, palette);
            // The arm is offset 1.6 along z, so turning about y sweeps it round the lamp instead
            // of spinning it in place.
            ak.Cube(palette.Get(new Color(1f, 0.97f, 0.75f), true), 0, 0f, 1.6f, 0.25f, 0.2f, 2.2f, 0, 0, 0);
        }

        // A cart of new books: a table with a shelf on it, two rows of
        // books and a label board on top.
        static void NewBooks(Kit k, Transform parent, Font font, Func<string, string> text)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.55f, 0f, 1.3f, 0.06f, 0.5f, 0);            // the table top
            k.Cube(Wood, 0, 0.95f, 0f, 1.3f, 0.05f, 0.5f, 0, 0, 0);                           // the upper shelf
            k.Cube(Wood, 0, 0.95f, -0.23f, 1.3f, 0.85f, 0.04f, 0, 0, 0);                      // the back of the case
            for (var s = -1; s <= 1; s += 2)
            {
                k.Cube(Wood, s * 0.63f, 0.95f, 0f, 0.04f, 0.85f, 0.5f, 0, 0, 0);              // the sides
                for (var e = -1; e <= 1; e += 2)
                    k.Cyl(Dark, s * 0.5f, 0.15f, e * 0.18f, 0.28f, 0.03f, 0.28f, 0, 0, 90);   // a wheel under each corner
            }
            k.Cube(Dark, 0, 0.35f, 0, 1.1f, 0.05f, 0.05f, 0, 0, 0);                           // a cross bar
            // two rows of books, one on the table top, one on the shelf
            for (var r = 0; r < 2; r++)
                for (var i = 0; i < 9; i++)
                {
                    // Heights vary from 0.26 to 0.35 in a fixed pattern; adding h/2 keeps every
                    // book's base on its shelf.
                    var h = 0.26f + ((i * 5 + r) % 4) * 0.03f;
                    k.Cube(Bright[(i + r * 2) % Bright.Length], -0.52f + i * 0.13f, 0.59f + r * 0.4f + h / 2, 0f, 0.1f, h, 0.3f, 0, 0, 0);
                }
            // the label board
            k.Cube(new Color(0.25f, 0.55f, 0.95f), 0, 1.5f, -0.2f, 0.9f, 0.24f, 0.04f, 0, 0, 0);
            // The label is placed on parent at the board's position, just in front of it.
            Shapes.Label(text("town.label.books"), parent, new Vector3(0, 1.5f, -0.175f), 0.12f, Color.white, true, font);
        }
    }
}
