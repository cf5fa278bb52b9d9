/*
 * Builds grey-box models for what a trailer carries and for prize accessories fitted to vehicles,
 * all from cube, sphere and cylinder primitives placed through a Kit. TrailerLoad and
 * PrizePartMore each switch on an exact, case-sensitive string key, add the primitives for a
 * matching key and return true. Any key they do not match is passed on to TrailerLoadChapter4 or
 * PrizePartChapter4, and that call's result is returned. Three static predicates sort ride keys
 * into water, air and display-only groups by fixed name lists.
 */
using DralaRia.Content;
using UnityEngine;
using P = UnityEngine.PrimitiveType;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Chapter 4 – Traffic Park on wheels: every stand-in vehicle (city cars & scooters,
    /// lorries, buses, motorbikes, a tram, a battery train, a tunnel-borer snail, a
    /// street-cleaning robot) and prize part (E-Scooter battery, Kart motor, Silver Paint
    /// Moto, Big Bike Basket) as a grey-box.
    /// </summary>
    public sealed partial class VehicleBuilder
    {
        /// <summary>Trailer carries — small boats and craft for show stalls.</summary>
        private bool TrailerLoad(Kit k, string kind, Color color)
        {
            // Shared tints, read once so each case can reuse them; spar is the load colour mixed
            // halfway toward white, so a red load gets a pink spar.
            Color dark = GreyboxPalette.Dark;
            Color white = GreyboxPalette.White;
            Color spar = Color.Lerp(color, Color.white, 0.5f);
            // Each case adds its own primitives and returns true right away, so only an unmatched
            // kind reaches the delegation at the end of the method.
            switch (kind)
            {
                // Board body, with a wide rounded nose sphere at z 1.0 and a smaller tail sphere
                // at z -1.2; the thin white stripe sits on top at y 0.505, and the dark block
                // below the tail is the fin.
                case "surfboard":
                    k.Solid(P.Cube, color, 0, 0.46f, -0.1f, 0.56f, 0.08f, 2.2f);
                    k.Sphere(color, 0, 0.46f, 1.0f, 0.56f, 0.08f, 0.7f);
                    k.Sphere(color, 0, 0.46f, -1.2f, 0.56f, 0.08f, 0.3f);
                    k.Cube(white, 0, 0.505f, 0, 0.06f, 0.01f, 2.2f);
                    k.Cube(dark, 0, 0.38f, -1.1f, 0.03f, 0.16f, 0.2f);
                    return true;
                case "steamboat":
                    k.Solid(P.Cube, color, 0, 0.65f, 0, 1f, 0.4f, 2.6f);
                    // The second cube, turned 45 degrees on the middle angle argument, is the
                    // diamond-shaped bow placed ahead of the hull at z 1.4; the felucca, caravel
                    // and sailboat hulls reuse this pattern.
                    k.Cube(color, 0, 0.65f, 1.4f, 0.7f, 0.38f, 0.5f, 0, 45, 0);
                    k.Cube(white, 0, 1.1f, -0.3f, 0.8f, 0.5f, 1.2f);
                    k.Cube(dark, 0, 1.38f, -0.3f, 0.9f, 0.06f, 1.3f);
                    k.Cyl(dark, 0, 1.85f, 0.1f, 0.22f, 0.45f, 0.22f);
                    k.Cyl(color, 0, 2.25f, 0.1f, 0.26f, 0.05f, 0.26f);
                    // s takes only -1 and +1, mirroring a wood paddle wheel onto each side of the
                    // hull at x ±0.58.
                    for (int s = -1; s <= 1; s += 2)
                    {
                        k.Cyl(GreyboxPalette.Wood, s * 0.58f, 0.8f, -0.1f, 0.8f, 0.08f, 0.8f, 0, 0, 90);
                        // Four dark blades per wheel, with the first angle argument stepped to 0,
                        // 45, 90 and 135 degrees.
                        for (int f = 0; f < 4; f++) k.Cube(dark, s * 0.64f, 0.8f, -0.1f, 0.03f, 0.78f, 0.06f, f * 45f, 0, 0);
                    }
                    return true;
                case "felucca":
                    k.Solid(P.Cube, color, 0, 0.62f, 0, 0.8f, 0.36f, 2.6f);
                    k.Cube(color, 0, 0.62f, 1.4f, 0.56f, 0.34f, 0.56f, 0, 45, 0);
                    k.Cyl(GreyboxPalette.Wood, 0, 1.5f, 0.6f, 0.07f, 0.75f, 0.07f);
                    // Long wood yard tilted -25 degrees on the first angle, crossing the mast; the
                    // cream cube beneath it is the sail, leaning 20 degrees.
                    k.Cube(GreyboxPalette.Wood, 0, 1.75f, 0, 0.05f, 0.05f, 2.8f, -25, 0, 0);
                    k.Cube(new Color(0.97f, 0.95f, 0.88f), 0, 1.35f, -0.05f, 0.02f, 1f, 1f, 20, 0, 0);
                    return true;
                case "bathyscaphe":
                    // The rotation is assigned after Solid returns, replacing whatever rotation it
                    // set, so the cylinder lies along z as the hull; the two spheres at z ±1.2
                    // then cap its ends.
                    k.Solid(P.Cylinder, color, 0, 1.25f, 0, 1f, 1.2f, 1f).transform.localRotation = Quaternion.Euler(90, 0, 0);
                    for (int g = -1; g <= 1; g += 2) k.Sphere(color, 0, 1.25f, g * 1.2f, 1f, 1f, 0.6f);
                    k.Cube(color, 0, 1.8f, 0, 0.4f, 0.2f, 0.6f);
                    // The stone sphere hangs below as the crew ball, with a window disc taken from
                    // the palette at its front (z 0.47) and a dark strut linking it up to the
                    // hull.
                    k.Solid(P.Sphere, GreyboxPalette.Stone, 0, 0.72f, 0.1f, 0.75f, 0.75f, 0.75f);
                    k.Cyl(_palette.Get(new Color(0.6f, 0.9f, 1f), true), 0, 0.72f, 0.47f, 0.24f, 0.02f, 0.24f, 90, 0, 0);
                    k.Cube(dark, 0, 1f, 0.1f, 0.1f, 0.3f, 0.1f);
                    return true;
                case "caravel":
                    k.Solid(P.Cube, color, 0, 0.7f, 0, 1f, 0.55f, 2.6f);
                    k.Cube(color, 0, 0.72f, 1.4f, 0.7f, 0.5f, 0.5f, 0, 45, 0);
                    k.Cube(color, 0, 1.12f, -1f, 1f, 0.3f, 0.7f);
                    k.Cube(GreyboxPalette.Wood, 0, 0.99f, 0.2f, 0.9f, 0.04f, 2f);
                    // Two masts: h 0 gives the main mast at z 0.55 with height factor spd 1, so
                    // the mast is centred at y 2.0 and the sail at 2.1; h 1 gives the mizzen at z
                    // -0.35 with spd 0.85, centred at 1.85. Sail height and the red cross's
                    // vertical bar scale with spd.
                    for (int h = 0; h < 2; h++)
                    {
                        float spn = h == 0 ? 0.55f : -0.35f;
                        float spd = h == 0 ? 1f : 0.85f;
                        k.Cyl(GreyboxPalette.Wood, 0, 1f + spd, spn, 0.07f, spd, 0.07f);
                        k.Cube(new Color(0.97f, 0.95f, 0.88f), 0, 1.1f + spd, spn + 0.05f, 0.9f, 0.9f * spd, 0.03f);
                        k.Cube(new Color(0.8f, 0.12f, 0.15f), 0, 1.1f + spd, spn + 0.07f, 0.12f, 0.6f * spd, 0.01f);
                        k.Cube(new Color(0.8f, 0.12f, 0.15f), 0, 1.15f + spd, spn + 0.07f, 0.5f, 0.12f, 0.01f);
                    }
                    // Bowsprit sticking forward past the bow at z 1.75, tilted -20 degrees.
                    k.Cube(GreyboxPalette.Wood, 0, 0.95f, 1.75f, 0.04f, 0.04f, 0.6f, -20, 0, 0);
                    return true;
                case "canoe":
                    k.Solid(P.Cube, color, 0, 0.58f, 0, 0.7f, 0.32f, 2.4f);
                    // l -1 and +1 put a 45-degree turned block at each end, z ±1.3, so the canoe
                    // is pointed both ways.
                    for (int l = -1; l <= 1; l += 2) k.Cube(color, 0, 0.62f, l * 1.3f, 0.48f, 0.36f, 0.48f, 0, 45, 0);
                    // Inner deck, darkened 45 percent toward black to read as the hollow of the
                    // hull.
                    k.Cube(Color.Lerp(color, Color.black, 0.45f), 0, 0.745f, 0, 0.56f, 0.01f, 2.2f);
                    // Three wood thwarts at z -0.7, 0 and 0.7.
                    for (int m = -1; m <= 1; m++) k.Cube(GreyboxPalette.Wood, 0, 0.72f, m * 0.7f, 0.66f, 0.04f, 0.12f);
                    return true;
                case "sailboat":
                    k.Solid(P.Cube, color, 0, 0.65f, 0, 1f, 0.45f, 2.6f);
                    k.Cube(color, 0, 0.67f, 1.4f, 0.7f, 0.42f, 0.5f, 0, 45, 0);
                    k.Cube(new Color(0.15f, 0.3f, 0.6f), 0, 0.48f, 0, 1.01f, 0.06f, 2.6f);
                    k.Cyl(GreyboxPalette.Stone, 0, 2f, 0.4f, 0.07f, 1.15f, 0.07f);
                    k.Cube(GreyboxPalette.Stone, 0, 1.05f, -0.2f, 0.05f, 0.05f, 1.3f);
                    k.Cube(white, 0, 1.75f, -0.05f, 0.02f, 1.2f, 0.9f, -20, 0, 0);
                    k.Cube(white, 0, 2.6f, 0.25f, 0.02f, 0.5f, 0.3f, -20, 0, 0);
                    return true;
                case "pedal_boat":
                    // Twin pontoons at x ±0.5, each with a rounded nose sphere, under a shared
                    // white deck.
                    for (int n = -1; n <= 1; n += 2)
                    {
                        k.Solid(P.Cube, color, n * 0.5f, 0.55f, 0, 0.4f, 0.3f, 2.4f);
                        k.Sphere(color, n * 0.5f, 0.55f, 1.2f, 0.4f, 0.3f, 0.5f);
                    }
                    k.Cube(white, 0, 0.75f, 0, 1.4f, 0.1f, 1.6f);
                    // Two yellow seats, each made of a base and a back, at x ±0.3.
                    for (int p = -1; p <= 1; p += 2) { k.Cube(new Color(1f, 0.85f, 0.2f), p * 0.3f, 0.9f, -0.1f, 0.5f, 0.2f, 0.5f); k.Cube(new Color(1f, 0.85f, 0.2f), p * 0.3f, 1.15f, -0.38f, 0.5f, 0.5f, 0.08f); }
                    // Dark paddle wheel across the stern at z -1, with 90 degrees on the last
                    // angle.
                    k.Cyl(dark, 0, 0.75f, -1f, 0.6f, 0.15f, 0.6f, 0, 0, 90);
                    k.Cube(white, 0, 1f, 0.65f, 0.08f, 0.4f, 0.08f, -20, 0, 0);
                    k.Cube(dark, 0, 1.2f, 0.72f, 0.5f, 0.05f, 0.05f, 0, 0, 0);
                    return true;
                case "hang_glider":
                    // Two wing halves at x ±0.6, swept by ±28 degrees on the middle angle, so
                    // together they form the delta.
                    for (int q = -1; q <= 1; q += 2) k.Cube(color, q * 0.6f, 1.75f, -0.1f, 0.85f, 0.03f, 2.2f, 0, q * 28, 0);
                    k.Cube(spar, 0, 1.78f, 0.2f, 0.1f, 0.03f, 2.4f);
                    // Side struts of the control frame lean ±20 degrees, and the bar at y 0.5
                    // joins their feet.
                    for (int r = -1; r <= 1; r += 2) k.Cube(GreyboxPalette.Stone, r * 0.45f, 1.1f, 0.2f, 0.04f, 1.3f, 0.04f, 0, 0, r * 20);
                    k.Cube(GreyboxPalette.Stone, 0, 0.5f, 0.2f, 1f, 0.04f, 0.04f);
                    k.Cube(dark, 0, 0.9f, -0.4f, 0.4f, 0.25f, 0.9f);
                    k.Solid(P.Cube, GreyboxPalette.Stone, 0, 0.45f, 0, 0.1f, 0.1f, 0.1f);
                    return true;
                case "paraglider":
                    // Seven canopy cells on an arc: ang runs -54 to 54 in 18-degree steps. For s
                    // 0, x = sin(-54°)·1.1 ≈ -0.89 and y = 0.85 + cos(-54°)·0.9 ≈ 1.38; for s 3, x
                    // is 0 and y is 1.75. Each cell gets -ang on its last angle, even cells take
                    // the load colour and odd ones spar.
                    for (int s = 0; s < 7; s++)
                    {
                        float ang = (s - 3) * 18f;
                        float rad = ang * Mathf.Deg2Rad;
                        k.Cube(s % 2 == 0 ? color : spar, Mathf.Sin(rad) * 1.1f, 0.85f + Mathf.Cos(rad) * 0.9f, 0, 0.36f, 0.08f, 1f, 0, 0, -ang);
                    }
                    // Two lines, one on each side, tilted by -22 times v so they slope down from
                    // the canopy toward the harness.
                    for (int v = -1; v <= 1; v += 2) k.Cube(GreyboxPalette.Stone, v * 0.45f, 1.05f, 0, 0.01f, 1.2f, 0.01f, 0, 0, v * -22);
                    k.Solid(P.Cube, dark, 0, 0.6f, 0, 0.5f, 0.35f, 0.5f);
                    k.Cube(color, 0, 0.85f, -0.2f, 0.5f, 0.4f, 0.1f);
                    return true;
                case "rocket":
                    // Body cylinder turned to lie along z as for the bathyscaphe, with a red nose
                    // sphere at z 1.0.
                    k.Solid(P.Cylinder, color, 0, 0.85f, -0.2f, 0.6f, 1.1f, 0.6f).transform.localRotation = Quaternion.Euler(90, 0, 0);
                    k.Sphere(new Color(0.9f, 0.2f, 0.2f), 0, 0.85f, 1.0f, 0.6f, 0.6f, 0.9f);
                    // Four fins at a = 45, 135, 225 and 315 degrees; for 45, x = y-offset =
                    // 0.38·sin 45° ≈ 0.27, so the fins sit on the diagonals around the body axis
                    // at y 0.85, near the tail at z -1.05.
                    for (int w = 0; w < 4; w++)
                    {
                        float a = w * 90f + 45f;
                        float rad = a * Mathf.Deg2Rad;
                        k.Cube(new Color(0.9f, 0.2f, 0.2f), Mathf.Sin(rad) * 0.38f, 0.85f + Mathf.Cos(rad) * 0.38f, -1.05f, 0.04f, 0.32f, 0.5f, 0, 0, -a);
                    }
                    k.Cyl(dark, 0, 0.85f, -1.35f, 0.4f, 0.1f, 0.4f, 90, 0, 0);
                    k.Cyl(_palette.Get(new Color(0.6f, 0.9f, 1f), true), 0, 1.13f, 0.45f, 0.2f, 0.02f, 0.2f, 0, 0, 0);
                    // Two wood cradle blocks at z ±0.6 hold the rocket above the trailer bed.
                    for (int z = -1; z <= 1; z += 2) k.Cube(GreyboxPalette.Wood, 0, 0.48f, z * 0.6f, 0.6f, 0.16f, 0.15f);
                    return true;
            }
            return TrailerLoadChapter4(k, kind, color);
        }

        /// <summary>More prize parts — accessories fitted to the vehicles.</summary>
        private bool PrizePartMore(Kit k, string fit, Color color, float length, float width, float height)
        {
            Color dark = GreyboxPalette.Dark;
            // Same contract as TrailerLoad: a matched fit returns true, any other key falls
            // through to the final delegation.
            switch (fit)
            {
                case "e_scooter/battery":
                    k.Cube(color, 0, 0.2f, -0.2f, 0.14f, 0.08f, 0.28f);
                    k.Cube(dark, 0, 0.245f, -0.2f, 0.14f, 0.01f, 0.28f);
                    k.Cube(_palette.Get(new Color(0.4f, 1f, 0.6f), true), 0, 0.25f, -0.1f, 0.06f, 0.01f, 0.03f);
                    return true;
                case "kart/motor":
                    k.Cube(color, 0, 0.45f, -0.6f, 0.4f, 0.22f, 0.22f);
                    // Four dark cooling fins at x -0.15, -0.05, 0.05 and 0.15 along the motor's
                    // top.
                    for (int i = 0; i < 4; i++) k.Cube(dark, -0.15f + i * 0.1f, 0.57f, -0.6f, 0.03f, 0.02f, 0.2f);
                    k.Cyl(_palette.Get(new Color(0.4f, 0.85f, 1f), true), 0.15f, 0.45f, -0.715f, 0.06f, 0.01f, 0.06f, 90, 0, 0);
                    return true;
                case "bike_basket/big_basket":
                    k.Cube(color, 0, 0.86f, 0.75f, 0.5f, 0.32f, 0.38f);
                    k.Cube(Color.Lerp(color, Color.black, 0.25f), 0, 1.03f, 0.75f, 0.52f, 0.03f, 0.4f);
                    k.Cube(color, 0, 0.8f, -0.55f, 0.4f, 0.22f, 0.3f);
                    return true;
                case "moto/silver_paint":
                    k.Cube(color, 0, 0.6f, 0.05f, 0.25f, 0.27f, 0.91f, -6, 0, 0);
                    k.Cube(GreyboxPalette.White, 0, 0.62f, 0.05f, 0.255f, 0.03f, 0.8f, -6, 0, 0);
                    k.Cube(color, 0, 0.7f, 0.68f, 0.18f, 0.04f, 0.3f, 15, 0, 0);
                    return true;
                case "moto/top_case":
                    k.Cube(dark, 0, 0.88f, -0.62f, 0.3f, 0.03f, 0.3f);
                    k.Cube(color, 0, 1.02f, -0.62f, 0.38f, 0.26f, 0.32f);
                    k.Cube(_palette.Get(new Color(1f, 0.3f, 0.25f), true), 0, 1.0f, -0.785f, 0.2f, 0.04f, 0.01f);
                    return true;
                case "kayak/oar":
                    k.Cyl(color, 0, 0.86f, 0.5f, 0.04f, 0.9f, 0.04f, 0, 0, 90);
                    // Blades at each end of the shaft, x ±0.95, each tilted by 10 degrees times p
                    // so they face opposite ways.
                    for (int p = -1; p <= 1; p += 2) k.Cube(color, p * 0.95f, 0.86f, 0.5f, 0.28f, 0.02f, 0.16f, 0, 0, p * 10);
                    return true;
                case "kayak/stickers":
                    for (int o = -1; o <= 1; o += 2)
                    {
                        // Four stickers per side at z -0.9, -0.3, 0.3 and 0.9; the white dot sits
                        // at 0.303, a hair further out than the sticker at 0.302, so it shows on
                        // top.
                        for (int s = 0; s < 4; s++)
                        {
                            float zed = -0.9f + s * 0.6f;
                            k.Cube(color, o * 0.302f, 0.58f, zed, 0.005f, 0.06f, 0.3f);
                            k.Sphere(GreyboxPalette.White, o * 0.303f, 0.62f, zed + 0.1f, 0.005f, 0.06f, 0.1f);
                        }
                    }
                    return true;
                case "car_van/flowers":
                case "car_van/notes":
                {
                    // Flowers and notes share the placement loop, and blooms picks which shape
                    // each spot gets.
                    bool blooms = fit == "car_van/flowers";
                    Color[] prize = { color, new Color(1f, 0.85f, 0.2f), new Color(0.6f, 0.4f, 0.9f), Color.white };
                    for (int side = -1; side <= 1; side += 2)
                    {
                        for (int sprig = 0; sprig < 5; sprig++)
                        {
                            // Positions scale with the vehicle size passed in: x sits just outside
                            // the side, y alternates between -0.4 and -0.55 of height by sprig
                            // parity, and z steps 0.17·length from -0.35·length. For length 4 the
                            // five spots lie at z -1.4, -0.72, -0.04, 0.64 and 1.32.
                            float sx = side * (width / 2f + 0.01f);
                            float sy = -height * (0.4f + (sprig % 2) * 0.15f);
                            float sz = -length * 0.35f + sprig * (length * 0.17f);
                            if (blooms)
                            {
                                // Petal colours cycle through the four prize entries by sprig % 4,
                                // so sprig 4 wraps back to the load colour; a yellow centre sits
                                // slightly further out.
                                k.Sphere(prize[sprig % prize.Length], sx, sy, sz, 0.01f, 0.32f, 0.32f);
                                k.Sphere(new Color(1f, 0.95f, 0.5f), sx + side * 0.005f, sy, sz, 0.01f, 0.12f, 0.12f);
                            }
                            else
                            {
                                /* music note on the van's side */
                                k.Sphere(color, sx, sy, sz, 0.01f, 0.14f, 0.2f);
                                k.Cube(color, sx, sy + 0.2f, sz + 0.08f, 0.01f, 0.4f, 0.04f);
                                // Only even sprigs (0, 2 and 4) get the flag, so the notes
                                // alternate between flagged and plain stems.
                                if (sprig % 2 == 0) k.Cube(color, sx, sy + 0.38f, sz + 0.16f, 0.01f, 0.05f, 0.18f);
                            }
                        }
                    }
                    return true;
                }
            }
            return PrizePartChapter4(k, fit, color, length, width, height);
        }

        /// <summary>
        /// Exact, case-sensitive matches on fixed names; a null or unlisted name gives false.
        /// </summary>
        private static bool IsWaterRideChapter4(string standIn) => standIn == "speedboat" || standIn == "studio_boat" || standIn == "river_boat" || standIn == "windsurf" || standIn == "sail_dinghy" || standIn == "catamaran";
        /// <summary>
        /// Nine air names, compared the same way as the water list.
        /// </summary>
        private static bool IsAirRideChapter4(string standIn) => standIn == "balloon" || standIn == "airship" || standIn == "glider" || standIn == "seaplane" || standIn == "biplane" || standIn == "jetpack" || standIn == "helicopter" || standIn == "light_plane" || standIn == "wingsuit";

        /// <summary>The ride stand-ins that aren't rideable vehicles — shown on display instead.</summary>
        public static bool IsShowRide(string standIn) => standIn == "zipline" || standIn == "tunnel_borer" || standIn == "rover"
            || standIn == "tractor" || standIn == "double_decker" || standIn == "steam_train" || standIn == "tram" || standIn == "snowmobile" || standIn == "bus" || standIn == "sledge" || standIn == "parade_float";
    }
}
