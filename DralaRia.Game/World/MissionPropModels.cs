/*
 * Builds small greybox props out of cube, cylinder and sphere parts, and reports an axis-aligned
 * box for each prop's collider. Build is the public entry point. It wraps the parent and palette
 * in one Kit and matches the model name against its own cases. A name it does not match passes
 * down a fixed chain of five private batch methods, and each one hands the same Kit, colour,
 * palette and out parameter to the next in its default case. The last batch returns false with a
 * default Bounds when nothing matches. Known lists model names in blocks laid out in the same
 * order as the batches, and the static colours are shared by every batch.
 */
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Simple physical prop models built from primitives. Every model
    /// returns the bounds of its collider.
    /// </summary>
    public static class MissionPropModels
    {
        /// <summary>
        /// Fixed accent colours shared by all batches. They ignore the colour passed in, so a part
        /// drawn with one of them looks the same on every colour variant of a prop. Strap is used
        /// only by the suitcase straps, while Wood, Paper, Metal, Gold and Dark turn up throughout.
        /// </summary>
        static readonly Color Strap = new Color(0.5f, 0.32f, 0.18f);
        static readonly Color Wood = new Color(0.62f, 0.4f, 0.24f);
        /// <summary>
        /// Dark with a capital D is a fixed near-black. Each batch also declares a local dark,
        /// which is the caller's colour pulled thirty percent toward black. Swapping one for the
        /// other changes whether a part follows the prop's colour or stays the same on every
        /// variant.
        /// </summary>
        static readonly Color Dark = new Color(0.16f, 0.16f, 0.2f);
        static readonly Color Paper = new Color(0.98f, 0.96f, 0.9f);
        static readonly Color Metal = new Color(0.72f, 0.74f, 0.8f);
        static readonly Color Gold = new Color(1f, 0.8f, 0.25f);

        /// <summary>Second batch: peel through baskets. Other models go on to the next batch.</summary>
        static bool BuildMore(string model, Kit p, Color color, GreyboxPalette palette, out Bounds collider)
        {
            // body is what palette.Get returns with false, and it is used for the main parts. The
            // raw colour, dark, light and the static Colors are passed straight into the same Kit
            // methods for accents, so a part's first argument can be either kind.
            var body = palette.Get(color, false);
            // Tints are derived once per call and shared by every case. With color (1, 0.5, 0),
            // dark is (0.7, 0.35, 0) and light is (1, 0.7, 0.4). Color.Lerp clamps its factor, so
            // both always lie between the colour and black or white.
            var dark = Color.Lerp(color, Color.black, 0.3f);
            var light = Color.Lerp(color, Color.white, 0.4f);
            // Every case assigns collider before it draws, because C# requires an out parameter to
            // be set on each return path. A new case that returns without assigning it will not
            // compile. The string match is exact and case-sensitive, so "Peel" falls through to
            // the default.
            switch (model)
            {
                case "peel":
                    // The Kit calls take a centre first, then a size, then optional rotations in
                    // degrees. The peel's collider is 1.1 long in z, the longest in this batch,
                    // while its parts sit at z = 0.3 and z = -0.2.
                    collider = Box(0f, 0.03f, 0f, 0.36f, 0.06f, 1.1f);
                    p.Cube(body, 0f, 0.02f, 0.3f, 0.34f, 0.02f, 0.4f);
                    p.Cyl(body, 0f, 0.025f, -0.2f, 0.05f, 0.35f, 0.05f, 90f, 0f, 0f);
                    return true;
                case "jug":
                    // The collider's centre y of 0.2 is half its height of 0.40, so its bottom
                    // lies on y = 0. Nearly every prop here keeps that rule, which lets a caller
                    // rest any model on the parent's floor. The jug rim at y = 0.37 stays under
                    // the 0.4 top.
                    collider = Box(0f, 0.2f, 0f, 0.30f, 0.40f, 0.30f);
                    p.Cyl(body, 0f, 0.14f, 0f, 0.26f, 0.14f, 0.26f); // tapered-ish body
                    p.Cyl(body, 0f, 0.31f, 0f, 0.14f, 0.05f, 0.14f); // neck
                    p.Cyl(dark, 0f, 0.37f, 0f, 0.16f, 0.015f, 0.16f); // rim
                    p.Cube(dark, 0.15f, 0.22f, 0f, 0.03f, 0.16f, 0.03f); // handle
                    return true;
                case "bell":
                    collider = Box(0f, 0.08f, 0f, 0.20f, 0.16f, 0.20f);
                    p.Sphere(body, 0f, 0.07f, 0f, 0.18f, 0.12f, 0.18f); // dome
                    p.Cyl(dark, 0f, 0.015f, 0f, 0.19f, 0.015f, 0.19f); // rim plate
                    p.Cube(dark, 0f, 0.14f, 0f, 0.04f, 0.04f, 0.04f); // clapper nub
                    return true;
                case "propeller":
                    // Each blade is one bar centred on the hub. i * 90 + 20 gives turns of 20 and
                    // 110 degrees, so the two equal bars cross at right angles and show four blade
                    // tips. Both bars are 0.46 long, which fits inside the 0.5 square collider.
                    collider = Box(0f, 0.03f, 0f, 0.50f, 0.06f, 0.50f);
                    p.Cyl(Dark, 0f, 0.03f, 0f, 0.08f, 0.03f, 0.08f); // hub
                    for (int i = 0; i < 2; i++) // two long blades
                        p.Cube(body, 0f, 0.03f, 0f, 0.46f, 0.01f, 0.07f, 0f, i * 90f + 20f, 0f);
                    return true;
                case "battery":
                    // The terminals sit at x = -0.08 and 0.08. The plus terminal uses a fixed red
                    // rather than a tint of color, so it stays red on any battery colour, and the
                    // minus terminal uses Metal.
                    collider = Box(0f, 0.10f, 0f, 0.30f, 0.20f, 0.20f);
                    p.Cube(body, 0f, 0.09f, 0f, 0.28f, 0.18f, 0.18f);
                    p.Cube(Dark, 0f, 0.185f, 0f, 0.28f, 0.01f, 0.18f); // raised top face
                    p.Cyl(new Color(0.9f, 0.2f, 0.2f), -0.08f, 0.2f, 0f, 0.04f, 0.02f, 0.04f); // + terminal
                    p.Cyl(Metal, 0.08f, 0.2f, 0f, 0.04f, 0.02f, 0.04f); // - terminal
                    return true;
                case "weight":
                    collider = Box(0f, 0.08f, 0f, 0.20f, 0.16f, 0.20f);
                    p.Cyl(body, 0f, 0.06f, 0f, 0.18f, 0.06f, 0.18f); // disc
                    p.Cyl(body, 0f, 0.13f, 0f, 0.08f, 0.02f, 0.08f); // lift tab
                    p.Cube(dark, 0f, 0.155f, 0f, 0.08f, 0.02f, 0.02f); // grip
                    return true;
                case "camera":
                    collider = Box(0f, 0.06f, 0f, 0.16f, 0.12f, 0.12f);
                    p.Cube(body, 0f, 0.05f, 0f, 0.14f, 0.09f, 0.08f);
                    // The lens barrel and the front glass share the 90-degree first rotation and
                    // the centre (0, 0.05). The glass is 0.02 further forward in z, so it caps the
                    // barrel's front end. It is the only camera part drawn with palette.Get(...,
                    // true), the flag this file passes for parts its comments call glass, glossy
                    // or glowing.
                    p.Cyl(Dark, 0f, 0.05f, 0.05f, 0.06f, 0.02f, 0.06f, 90f, 0f, 0f); // lens barrel
                    p.Cyl(palette.Get(new Color(0.5f, 0.8f, 1f), true), 0f, 0.05f, 0.07f, 0.04f, 0.004f, 0.04f, 90f, 0f, 0f); // front glass
                    return true;
                case "antenna":
                    // The collider is 0.50 wide in x and only 0.16 deep, because the antenna is
                    // laid out along x, from the base at x = -0.2 to the red tip at x = 0.24.
                    collider = Box(0f, 0.04f, 0f, 0.50f, 0.08f, 0.16f);
                    p.Cube(Dark, -0.2f, 0.03f, 0f, 0.10f, 0.06f, 0.10f); // base
                    // The third rotation of 90 lays each rod along x. The rod centres fall at x =
                    // -0.1, 0.02 and 0.14, and their radii are 0.025, 0.02 and 0.015, so each step
                    // is both further out and thinner.
                    for (int i = 0; i < 3; i++) // three rods, thinning out
                        p.Cyl(body, -0.1f + i * 0.12f, 0.03f, 0f, 0.025f - i * 0.005f, 0.07f, 0.025f - i * 0.005f, 0f, 0f, 90f);
                    p.Sphere(new Color(0.9f, 0.2f, 0.2f), 0.24f, 0.03f, 0f, 0.04f, 0.04f, 0.04f); // red tip
                    return true;
                case "chalk":
                    collider = Box(0f, 0.03f, 0f, 0.30f, 0.06f, 0.20f);
                    // The array has five entries and the loop below runs exactly five times, so
                    // colors[i] never leaves range. The first stick always takes the caller's raw
                    // colour, and the other four are fixed.
                    var colors = new[] { color, new Color(1f, 0.9f, 0.3f), new Color(0.4f, 0.8f, 1f), new Color(0.5f, 0.9f, 0.4f), Color.white };
                    // Sticks sit at x = -0.1, -0.05, 0, 0.05 and 0.1, and (i % 2) * 0.03 puts z at
                    // 0, 0.03, 0, 0.03, 0. Every odd stick is nudged back to stagger the row.
                    for (int i = 0; i < 5; i++) // row of chalk sticks
                        p.Cyl(colors[i], -0.1f + i * 0.05f, 0.025f, (i % 2) * 0.03f, 0.04f, 0.08f, 0.04f, 90f, 0f, 0f);
                    return true;
                case "bucket":
                    collider = Box(0f, 0.15f, 0f, 0.30f, 0.30f, 0.30f);
                    p.Cyl(body, 0f, 0.13f, 0f, 0.26f, 0.13f, 0.26f);
                    p.Cyl(dark, 0f, 0.26f, 0f, 0.28f, 0.01f, 0.28f); // rim ring
                    // The lumps sit at x = -0.06, 0 and 0.06, with z at 0, 0.05 and 0, on the rim
                    // height of 0.27. They always use a fixed pale colour, not the bucket's
                    // colour.
                    for (int i = 0; i < 3; i++) // three lumps sticking up
                        p.Sphere(new Color(1f, 0.85f, 0.75f), -0.06f + i * 0.06f, 0.27f, (i % 2) * 0.05f, 0.07f, 0.04f, 0.06f);
                    p.Cube(Dark, 0f, 0.33f, 0f, 0.26f, 0.015f, 0.015f); // handle
                    return true;
                case "buoy":
                    collider = Box(0f, 0.15f, 0f, 0.30f, 0.30f, 0.30f);
                    p.Sphere(body, 0f, 0.13f, 0f, 0.28f, 0.26f, 0.28f); // drum
                    p.Cyl(Color.white, 0f, 0.13f, 0f, 0.285f, 0.02f, 0.285f); // white band
                    p.Cube(Dark, 0f, 0.28f, 0f, 0.03f, 0.06f, 0.03f); // mast
                    return true;
                case "storybook":
                    collider = Box(0f, 0.05f, 0f, 0.36f, 0.10f, 0.46f);
                    // The page block is 0.02 narrower than the cover and shifted +0.01 in x, so it
                    // stays inside one side. The cover edge strip at x = -0.165 sits on the other
                    // side. The gold picture's y of 0.092 is just above the cover's top at 0.09.
                    p.Cube(body, 0f, 0.045f, 0f, 0.34f, 0.09f, 0.44f); // bound spine
                    p.Cube(Paper, 0.01f, 0.045f, 0f, 0.32f, 0.07f, 0.42f); // page block
                    p.Cube(Gold, 0f, 0.092f, 0.05f, 0.16f, 0.004f, 0.12f); // gold picture on cover
                    p.Cube(dark, -0.165f, 0.045f, 0f, 0.02f, 0.092f, 0.44f); // cover edge
                    return true;
                case "envelope":
                    collider = Box(0f, 0.02f, 0f, 0.36f, 0.04f, 0.24f);
                    p.Cube(body, 0f, 0.012f, 0f, 0.34f, 0.022f, 0.22f);
                    // side takes only -1 and 1, which mirrors the two seams to x = ±0.08 with
                    // y-turns of ±32 degrees, so they lean toward each other. Their colour is a 12
                    // percent darkening, which reads fainter than the 30 percent dark local.
                    for (int side = -1; side <= 1; side += 2) // flap seams run to a point
                        p.Cube(Color.Lerp(color, Color.black, 0.12f), side * 0.08f, 0.025f, 0.04f, 0.2f, 0.004f, 0.012f, 0f, side * 32f, 0f);
                    p.Cube(new Color(0.85f, 0.2f, 0.2f), 0.12f, 0.026f, -0.06f, 0.05f, 0.004f, 0.05f); // red wax seal
                    return true;
                case "calendar":
                    collider = Box(0f, 0.02f, 0f, 0.36f, 0.04f, 0.42f);
                    // The calendar sheet is always Paper and ignores color. Only the missing body
                    // part and the fixed banner set it apart from a generic card.
                    p.Cube(Paper, 0f, 0.012f, 0f, 0.34f, 0.022f, 0.4f);
                    p.Cube(new Color(0.85f, 0.2f, 0.2f), 0f, 0.025f, 0.15f, 0.34f, 0.004f, 0.1f); // red banner
                    // i % 4 picks the column and i / 4 the row. Columns fall at x = -0.12, -0.04,
                    // 0.04 and 0.12, and rows at z = 0.05, -0.03 and -0.11. That makes a 4 by 3
                    // grid below the banner centred at z = 0.15.
                    for (int i = 0; i < 12; i++) // date grid
                        p.Cube(Dark, -0.12f + (i % 4) * 0.08f, 0.025f, 0.05f - (i / 4) * 0.08f, 0.04f, 0.004f, 0.04f);
                    return true;
                case "ice_cubes":
                    collider = Box(0f, 0.08f, 0f, 0.30f, 0.16f, 0.24f);
                    p.Cube(new Color(0.5f, 0.75f, 0.95f), 0f, 0.02f, 0f, 0.3f, 0.04f, 0.24f); // clear tray
                    // i % 2 picks left or right, and i / 2 picks the back row, which also shifts
                    // 0.04 left. The four blocks land at (-0.08, -0.05), (0.08, -0.05), (-0.12,
                    // 0.05) and (0.04, 0.05), turned 0, 20, 40 and 60 degrees.
                    for (int i = 0; i < 4; i++) // glossy blocks
                        p.Cube(palette.Get(color, true), -0.08f + (i % 2) * 0.16f - (i / 2) * 0.04f, 0.08f, (i / 2) * 0.1f - 0.05f, 0.08f, 0.08f, 0.08f, 0f, i * 20f, 0f);
                    return true;
                case "seeds":
                    collider = Box(0f, 0.08f, 0f, 0.24f, 0.16f, 0.18f);
                    p.Cube(new Color(0.85f, 0.72f, 0.5f), 0f, 0.07f, 0f, 0.22f, 0.14f, 0.16f); // jute bag
                    p.Cube(body, 0f, 0.08f, 0.081f, 0.14f, 0.08f, 0.004f); // paper label
                    // Three seeds sit at x = -0.05, 0 and 0.05 on y = 0.15, just above the bag's
                    // top. The bag is centred at 0.07 with a height of 0.14, so its top is at
                    // 0.14.
                    for (int i = 0; i < 3; i++) // spilled seeds
                        p.Sphere(new Color(0.45f, 0.3f, 0.15f), -0.05f + i * 0.05f, 0.15f, 0f, 0.03f, 0.02f, 0.03f);
                    return true;
                case "air_tank":
                    collider = Box(0f, 0.09f, 0f, 0.56f, 0.18f, 0.20f);
                    p.Cyl(body, 0f, 0.09f, 0f, 0.17f, 0.22f, 0.17f, 0f, 0f, 90f); // cylinder on its side
                    // side of -1 and 1 caps the horizontal cylinder at x = ±0.22 with spheres the
                    // same 0.17 across. The regulator at x = 0.3 then extends past the right cap,
                    // inside the collider's half-width of 0.28.
                    for (int side = -1; side <= 1; side += 2) // rounded ends
                        p.Sphere(body, side * 0.22f, 0.09f, 0f, 0.17f, 0.17f, 0.17f);
                    p.Cyl(Metal, 0.3f, 0.09f, 0f, 0.06f, 0.03f, 0.06f, 0f, 0f, 90f); // regulator
                    p.Cube(Dark, 0.33f, 0.14f, 0f, 0.02f, 0.06f, 0.06f); // gauge dial
                    return true;
                case "jar":
                    collider = Box(0f, 0.12f, 0f, 0.20f, 0.24f, 0.20f);
                    // The glass cylinder is drawn with the true flag and encloses a smaller
                    // body-coloured cylinder, 0.16 against 0.18, that sits lower. The lid uses the
                    // fixed Dark, not the tinted local.
                    p.Cyl(palette.Get(new Color(0.85f, 0.95f, 1f), true), 0f, 0.1f, 0f, 0.18f, 0.1f, 0.18f); // glass body
                    p.Cyl(body, 0f, 0.07f, 0f, 0.16f, 0.07f, 0.16f); // preserved blob inside
                    p.Cyl(Dark, 0f, 0.215f, 0f, 0.19f, 0.02f, 0.19f); // metal lid
                    return true;
                case "rock":
                    collider = Box(0f, 0.11f, 0f, 0.34f, 0.22f, 0.30f);
                    p.Sphere(body, 0f, 0.1f, 0f, 0.32f, 0.2f, 0.28f);
                    p.Sphere(dark, 0.06f, 0.16f, 0.03f, 0.16f, 0.1f, 0.14f); // shadowed lump on top
                    // Only this seam is drawn with the true flag and a fixed orange, so it stays
                    // the same on every rock colour. The dark lump above it is a tint of color.
                    p.Cube(palette.Get(new Color(1f, 0.45f, 0.1f), true), -0.05f, 0.19f, 0f, 0.12f, 0.005f, 0.02f, 0f, 30f, 0f); // glowing seam
                    return true;
                case "scarab":
                    collider = Box(0f, 0.05f, 0f, 0.20f, 0.10f, 0.26f);
                    p.Sphere(body, 0f, 0.04f, -0.02f, 0.18f, 0.08f, 0.2f); // wing case
                    p.Sphere(dark, 0f, 0.04f, 0.1f, 0.1f, 0.06f, 0.08f); // head
                    p.Cube(Gold, 0f, 0.08f, -0.02f, 0.01f, 0.004f, 0.18f); // shell seam
                    return true;
                case "wreath":
                    // The collider is only 0.08 tall, because every leaf lies flat at y = 0.03 on
                    // one ring.
                    collider = Box(0f, 0.04f, 0f, 0.34f, 0.08f, 0.34f);
                    // angle runs 0, 30, ... 330 degrees and is converted to radians only for Cos
                    // and Sin. The rotation argument stays in degrees. Twelve leaves on radius
                    // 0.13 close the ring, and i % 2 alternates the raw colour with light.
                    for (int i = 0; i < 12; i++) // flat ring of alternating leaf colours
                    {
                        float angle = i * 30f * Mathf.Deg2Rad;
                        p.Cube(i % 2 == 0 ? color : light, Mathf.Cos(angle) * 0.13f, 0.03f, Mathf.Sin(angle) * 0.13f, 0.08f, 0.02f, 0.04f, 0f, -i * 30f + 30f, 0f);
                    }
                    return true;
                case "stone_block":
                    collider = Box(0f, 0.12f, 0f, 0.40f, 0.24f, 0.26f);
                    // This cube uses exactly the collider's centre and size, (0, 0.12, 0) and
                    // (0.4, 0.24, 0.26). That is how the Box numbers and the Cube numbers line up
                    // for a single block.
                    p.Cube(body, 0f, 0.12f, 0f, 0.4f, 0.24f, 0.26f);
                    p.Cube(dark, 0f, 0.241f, 0f, 0.3f, 0.004f, 0.02f); // inlay line
                    return true;
                case "mask":
                    collider = Box(0f, 0.03f, 0f, 0.30f, 0.06f, 0.34f);
                    p.Sphere(body, 0f, 0.025f, 0f, 0.28f, 0.05f, 0.32f); // flat face
                    for (int side = -1; side <= 1; side += 2) // eye holes
                        p.Cyl(Dark, side * 0.06f, 0.05f, 0.05f, 0.06f, 0.004f, 0.04f);
                    p.Cube(Dark, 0f, 0.05f, -0.08f, 0.12f, 0.004f, 0.03f); // mouth
                    return true;
                case "castle_model":
                    collider = Box(0f, 0.16f, 0f, 0.40f, 0.32f, 0.40f);
                    p.Cube(body, 0f, 0.08f, 0f, 0.30f, 0.16f, 0.30f); // base block
                    // i % 2 chooses the x sign and i < 2 chooses the z sign. That puts the towers
                    // at (-0.15, -0.15), (0.15, -0.15), (-0.15, 0.15) and (0.15, 0.15), the four
                    // corners of the 0.30 base.
                    for (int i = 0; i < 4; i++) // corner towers
                    {
                        p.Cyl(body, (i % 2 == 0 ? -1 : 1) * 0.15f, 0.12f, (i < 2 ? -1 : 1) * 0.15f, 0.09f, 0.12f, 0.09f);
                    }
                    // This loop uses the same corner formula at y = 0.27, so each flag caps one
                    // tower. The flags are 0.10 across against the towers' 0.09.
                    for (int i = 0; i < 4; i++)
                        p.Cyl(new Color(0.85f, 0.2f, 0.2f), (i % 2 == 0 ? -1 : 1) * 0.15f, 0.27f, (i < 2 ? -1 : 1) * 0.15f, 0.10f, 0.03f, 0.1f); // flags
                    p.Cube(Dark, 0f, 0.05f, 0.151f, 0.08f, 0.1f, 0.004f); // gate
                    return true;
                case "quill":
                    collider = Box(0f, 0.05f, 0f, 0.40f, 0.10f, 0.20f);
                    p.Cyl(Dark, 0.1f, 0.05f, 0f, 0.1f, 0.05f, 0.1f); // hollow shaft near nib end
                    // The barbs and the spine share the centre x = -0.06 and the 15-degree turn,
                    // so the spine always runs down the middle of the feather. It is drawn with a
                    // 30 percent grey blend of color.
                    p.Cube(body, -0.06f, 0.03f, 0f, 0.28f, 0.01f, 0.07f, 0f, 15f, 0f); // feather barbs
                    p.Cube(Color.Lerp(color, Color.gray, 0.3f), -0.06f, 0.035f, 0f, 0.3f, 0.005f, 0.01f, 0f, 15f, 0f); // central spine
                    return true;
                case "bottle":
                    collider = Box(0f, 0.06f, 0f, 0.40f, 0.12f, 0.12f);
                    // The glass and the neck both take palette.Get(color, true). The rolled Paper
                    // message shares the glass's centre but is narrower, 0.06 against 0.11, so it
                    // lies inside the body.
                    p.Cyl(palette.Get(color, true), -0.03f, 0.06f, 0f, 0.11f, 0.12f, 0.11f, 0f, 0f, 90f); // glass
                    p.Cyl(palette.Get(color, true), 0.13f, 0.06f, 0f, 0.05f, 0.05f, 0.05f, 0f, 0f, 90f); // tapered neck
                    p.Cyl(Wood, 0.19f, 0.06f, 0f, 0.045f, 0.015f, 0.045f, 0f, 0f, 90f); // stopper
                    p.Cyl(Paper, -0.03f, 0.06f, 0f, 0.06f, 0.08f, 0.06f, 0f, 0f, 90f); // rolled message peeking out
                    return true;
                case "paper_lantern":
                    collider = Box(0f, 0.15f, 0f, 0.26f, 0.30f, 0.26f);
                    p.Sphere(palette.Get(color, true), 0f, 0.14f, 0f, 0.24f, 0.24f, 0.24f); // round paper globe
                    // side of -1 and 1 places the caps at y = 0.03 and 0.25, 0.11 below and above
                    // the globe's centre of 0.14.
                    for (int side = -1; side <= 1; side += 2) // top and bottom cap
                        p.Cyl(Dark, 0f, 0.14f + side * 0.11f, 0f, 0.12f, 0.01f, 0.12f);
                    p.Cube(Gold, 0f, 0.29f, 0f, 0.02f, 0.04f, 0.02f); // brass ring above
                    return true;
                case "butterfly":
                    collider = Box(0f, 0.03f, 0f, 0.36f, 0.06f, 0.28f);
                    // Each side draws an upper wing turned side * 15 degrees and a lower wing
                    // turned side * -15. The pairs splay in opposite directions, and the lower
                    // pair uses the lighter tint.
                    for (int side = -1; side <= 1; side += 2) // four wings: upper and lower pair each side
                    {
                        p.Cube(body, side * 0.09f, 0.02f, 0.04f, 0.16f, 0.006f, 0.14f, 0f, side * 15f, 0f);
                        p.Cube(light, side * 0.07f, 0.02f, -0.07f, 0.11f, 0.006f, 0.1f, 0f, side * -15f, 0f);
                    }
                    p.Cyl(Dark, 0f, 0.025f, 0f, 0.03f, 0.1f, 0.03f, 90f, 0f, 0f); // body
                    return true;
                case "chessboard":
                    collider = Box(0f, 0.02f, 0f, 0.26f, 0.04f, 0.26f);
                    p.Cube(Wood, 0f, 0.012f, 0f, 0.26f, 0.024f, 0.26f); // base
                    // Row r = i / 4 and column c = i % 4, and (i + i / 4) % 2 reduces to (r + c) %
                    // 2. A square is therefore Dark when row plus column is even. Row 0 is dark at
                    // columns 0 and 2, and row 1 at columns 1 and 3. Squares step 0.06 from -0.09
                    // to 0.09.
                    for (int i = 0; i < 16; i++) // checkered squares
                    {
                        if ((i + i / 4) % 2 == 0)
                            p.Cube(Dark, -0.09f + (i % 4) * 0.06f, 0.025f, -0.09f + (i / 4) * 0.06f, 0.06f, 0.004f, 0.06f);
                        else
                            p.Cube(body, -0.09f + (i % 4) * 0.06f, 0.025f, -0.09f + (i / 4) * 0.06f, 0.06f, 0.004f, 0.06f);
                    }
                    return true;
                case "tile":
                    collider = Box(0f, 0.02f, 0f, 0.20f, 0.04f, 0.20f);
                    // The tile and the glaze share the 20-degree turn. The glaze is offset 0.01 in
                    // x and sits 0.001 above the tile's top at 0.03.
                    p.Cube(body, 0f, 0.015f, 0f, 0.16f, 0.03f, 0.13f, 0f, 20f, 0f); // ceramic square tilted
                    p.Cube(light, 0.01f, 0.031f, 0f, 0.08f, 0.004f, 0.06f, 0f, 20f, 0f); // glaze inlay
                    return true;
                case "button_box":
                    collider = Box(0f, 0.06f, 0f, 0.30f, 0.12f, 0.24f);
                    p.Cube(body, 0f, 0.05f, 0f, 0.28f, 0.10f, 0.22f); // button tin
                    // Five colours serve eight buttons through i % buttonColors.Length. Buttons 0
                    // to 4 take colours 0 to 4, and buttons 5 to 7 repeat colours 0 to 2. The
                    // modulo keeps the index in range if the array changes size.
                    var buttonColors = new[] { new Color(0.9f, 0.2f, 0.2f), new Color(1f, 0.85f, 0.2f), new Color(0.3f, 0.6f, 1f), new Color(0.4f, 0.85f, 0.4f), new Color(0.75f, 0.4f, 0.9f) };
                    for (int i = 0; i < 8; i++) // two rows of buttons on top
                        p.Cyl(buttonColors[i % buttonColors.Length], -0.09f + (i % 4) * 0.06f, 0.105f, -0.04f + (i / 4) * 0.08f, 0.05f, 0.008f, 0.05f);
                    return true;
                case "paper_boat":
                    collider = Box(0f, 0.06f, 0f, 0.30f, 0.12f, 0.14f);
                    p.Cube(body, 0f, 0.025f, 0f, 0.22f, 0.05f, 0.10f); // hull
                    // side of -1 and 1 puts a flank at each end, x = ±0.12, tipped side * -35
                    // degrees on the third axis so both rise outward. The hull between them is
                    // 0.22 long.
                    for (int side = -1; side <= 1; side += 2) // two hull flanks rising at an angle
                        p.Cube(body, side * 0.12f, 0.04f, 0f, 0.07f, 0.04f, 0.1f, 0f, 0f, side * -35f);
                    p.Cube(body, 0f, 0.08f, 0f, 0.1f, 0.08f, 0.01f, 0f, 0f, 45f); // folded sail
                    return true;
                case "stencil":
                    collider = Box(0f, 0.02f, 0f, 0.40f, 0.04f, 0.30f);
                    p.Cube(body, 0f, 0.01f, 0f, 0.4f, 0.02f, 0.3f);
                    // Three letters sit at x = -0.12, 0 and 0.12. For each letter the inner loop
                    // draws the same square twice, once unturned and once turned 45 degrees, so
                    // the two overlap as an eight-pointed mark.
                    for (int i = 0; i < 3; i++)
                        for (int side = 0; side < 2; side++) // a pair of cut marks per letter
                            p.Cube(Dark, -0.12f + i * 0.12f, 0.022f, 0f, 0.07f, 0.004f, 0.07f, 0f, side * 45f, 0f);
                    return true;
                case "violin_string":
                    collider = Box(0f, 0.02f, 0f, 0.20f, 0.04f, 0.20f);
                    // The violin_string case draws a flat packet, not a string. A Paper square is
                    // topped by a body-coloured disc 0.12 across, and the second Paper disc, 0.1
                    // across and 0.002 higher, covers the middle of that disc so only an outer
                    // band of colour shows.
                    p.Cube(Paper, 0f, 0.01f, 0f, 0.18f, 0.02f, 0.18f); // blank face
                    p.Cyl(body, 0f, 0.025f, 0f, 0.12f, 0.004f, 0.12f); // wrapped coil of string
                    p.Cyl(Paper, 0f, 0.027f, 0f, 0.1f, 0.004f, 0.1f);
                    return true;
                case "cymbal":
                    collider = Box(0f, 0.04f, 0f, 0.44f, 0.08f, 0.44f);
                    p.Sphere(body, 0f, 0.03f, 0f, 0.42f, 0.05f, 0.42f); // flat brass disc
                    p.Cyl(dark, 0f, 0.055f, 0f, 0.06f, 0.012f, 0.06f); // hand grip
                    return true;
                case "sheet_music":
                    collider = Box(0f, 0.02f, 0f, 0.32f, 0.04f, 0.42f);
                    // The sheet and the staff lines share the 4-degree turn, but the note heads
                    // below are not turned. The staff lines fall at z = 0.12, 0.06, 0, -0.06 and
                    // -0.12.
                    p.Cube(body, 0f, 0.01f, 0f, 0.30f, 0.02f, 0.40f, 0f, 4f, 0f);
                    for (int i = 0; i < 5; i++) // five staff lines
                        p.Cube(Dark, 0f, 0.022f, 0.12f - i * 0.06f, 0.26f, 0.004f, 0.006f, 0f, 4f, 0f);
                    // The heads step 0.04 in x from -0.10 to 0.10, and i % 3 cycles z through
                    // 0.10, 0.05 and 0, so each run of three climbs down the staff.
                    for (int i = 0; i < 6; i++) // note heads along the staff
                        p.Sphere(Dark, -0.10f + i * 0.04f, 0.024f, 0.10f - (i % 3) * 0.05f, 0.025f, 0.008f, 0.02f);
                    return true;
                case "harmonica":
                    collider = Box(0f, 0.03f, 0f, 0.30f, 0.06f, 0.10f);
                    p.Cube(body, 0f, 0.025f, 0f, 0.28f, 0.05f, 0.08f); // body
                    p.Cube(Wood, 0f, 0.025f, 0.045f, 0.26f, 0.03f, 0.01f); // mouthpiece
                    // The eight reeds step 0.032 from x = -0.11 to 0.114, which keeps them within
                    // the 0.26 mouthpiece. They sit at z = 0.051, just in front of the mouthpiece
                    // face.
                    for (int i = 0; i < 8; i++) // row of metal reeds
                        p.Cube(Dark, -0.11f + i * 0.032f, 0.025f, 0.051f, 0.014f, 0.012f, 0.004f);
                    return true;
                case "cable":
                    collider = Box(0f, 0.04f, 0f, 0.34f, 0.08f, 0.34f);
                    // Each ring is 0.04 smaller and 0.015 higher than the last: radii 0.30, 0.26
                    // and 0.22, at y = 0.015, 0.03 and 0.045. The plug at x = 0.17 stays within
                    // the collider's half-width of 0.17.
                    for (int i = 0; i < 3; i++) // nested rings of braid
                        p.Cyl(body, 0f, 0.015f + i * 0.015f, 0f, 0.30f - i * 0.04f, 0.008f, 0.30f - i * 0.04f);
                    p.Cyl(Metal, 0.17f, 0.03f, 0f, 0.04f, 0.04f, 0.04f, 0f, 0f, 90f); // plug hanging at the rim
                    return true;
                case "alarm_clock":
                    collider = Box(0f, 0.12f, 0f, 0.26f, 0.24f, 0.14f);
                    p.Cyl(body, 0f, 0.12f, 0f, 0.20f, 0.04f, 0.20f, 90f, 0f, 0f); // drum case
                    p.Cyl(Paper, 0f, 0.12f, 0.042f, 0.16f, 0.004f, 0.16f, 90f, 0f, 0f); // dial face
                    p.Cube(Dark, 0f, 0.15f, 0.046f, 0.01f, 0.06f, 0.004f); // twelve-ish hand
                    p.Cube(Dark, 0.02f, 0.12f, 0.046f, 0.05f, 0.01f, 0.004f); // minute hand
                    // i takes -1 and 1. Each pass draws one Gold bell half at the top and one Dark
                    // foot at the bottom, both at x = ±0.07, so the clock always ends up with two
                    // of each.
                    for (int i = -1; i <= 1; i += 2) // bell halves on top, feet below
                    {
                        p.Sphere(Gold, i * 0.07f, 0.23f, 0f, 0.07f, 0.05f, 0.05f);
                        p.Cube(Dark, i * 0.07f, 0.02f, 0f, 0.02f, 0.04f, 0.02f);
                    }
                    return true;
                case "bookmark":
                    collider = Box(0f, 0.015f, 0f, 0.12f, 0.03f, 0.34f);
                    p.Cube(body, 0f, 0.006f, 0f, 0.08f, 0.012f, 0.3f); // ribbon strip
                    // The knot is turned 45 degrees into a diamond at z = 0.1. The thread at z =
                    // -0.17 overruns the 0.3 ribbon's end at -0.15 by design of the numbers,
                    // staying inside the collider's half-depth of 0.17.
                    p.Cube(Gold, 0f, 0.014f, 0.1f, 0.05f, 0.004f, 0.05f, 0f, 45f, 0f); // top tassel knot
                    p.Cube(dark, 0f, 0.008f, -0.17f, 0.01f, 0.006f, 0.06f); // tassel thread at the tail end
                    return true;
                case "license_plate":
                    collider = Box(0f, 0.02f, 0f, 0.50f, 0.04f, 0.14f);
                    p.Cube(body, 0f, 0.01f, 0f, 0.5f, 0.02f, 0.12f);
                    // The band at x = -0.22 and the strokes are fixed colours, so only the plate
                    // background follows color. The first stroke starts at x = -0.14, to the right
                    // of the band.
                    p.Cube(new Color(0.15f, 0.3f, 0.75f), -0.22f, 0.021f, 0f, 0.05f, 0.004f, 0.11f); // blue country band
                    // The strokes step 0.05 from x = -0.14 to 0.16, seven in all, each 0.025 wide
                    // with 0.025 gaps between them.
                    for (int i = 0; i < 7; i++) // number glyph strokes
                        p.Cube(Dark, -0.14f + i * 0.05f, 0.022f, 0f, 0.025f, 0.004f, 0.07f);
                    return true;
                case "ball":
                    collider = Box(0f, 0.12f, 0f, 0.24f, 0.24f, 0.24f);
                    p.Sphere(body, 0f, 0.12f, 0f, 0.24f, 0.24f, 0.24f);
                    // The seam ring is 0.245 across against the ball's 0.24, so it shows as a band
                    // around the middle. The 90-degree first rotation stands the ring upright.
                    p.Cyl(light, 0f, 0.12f, 0f, 0.245f, 0.015f, 0.245f, 90f, 0f, 0f); // seam ring
                    return true;
                case "flower_pot":
                    collider = Box(0f, 0.18f, 0f, 0.30f, 0.36f, 0.30f);
                    p.Cyl(new Color(0.75f, 0.4f, 0.25f), 0f, 0.09f, 0f, 0.24f, 0.09f, 0.24f); // terracotta
                    p.Cyl(new Color(0.35f, 0.25f, 0.15f), 0f, 0.18f, 0f, 0.22f, 0.005f, 0.22f); // soil rim
                    // Five stems at 72-degree steps close a full circle of radius 0.05. Stem 0
                    // sits at (0.05, 0), and stem 1 at about (0.015, 0.048). Each is topped by a
                    // body-coloured leaf cube at y = 0.32, while the stems themselves are a fixed
                    // green.
                    for (int i = 0; i < 5; i++) // stems with leaf tops
                    {
                        float angle = i * 72f * Mathf.Deg2Rad;
                        float x = Mathf.Cos(angle) * 0.05f;
                        float z = Mathf.Sin(angle) * 0.05f;
                        p.Cyl(new Color(0.35f, 0.6f, 0.35f), x, 0.24f, z, 0.015f, 0.06f, 0.015f);
                        p.Cube(body, x, 0.32f, z, 0.03f, 0.06f, 0.03f);
                    }
                    return true;
                case "baskets":
                    collider = Box(0f, 0.12f, 0f, 0.56f, 0.24f, 0.28f);
                    // side of -1 and 1 draws two identical baskets at x = ±0.14. Each has a body,
                    // a rim band at its top (0.185) and a handle. With a width of 0.26, the pair
                    // spans x from -0.27 to 0.27, inside the 0.56 collider.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        p.Cube(body, side * 0.14f, 0.09f, 0f, 0.26f, 0.18f, 0.26f); // wicker body
                        p.Cube(dark, side * 0.14f, 0.185f, 0f, 0.27f, 0.015f, 0.27f); // rim band
                        p.Cube(dark, side * 0.14f, 0.24f, 0f, 0.02f, 0.1f, 0.2f); // arched handle
                    }
                    return true;
                default:
                    // Unmatched names go on with the same arguments. Because earlier batches are
                    // tried first, a name already handled above would never reach a later case
                    // with the same string.
                    return BuildChapter3(model, p, color, palette, out collider);
            }
        }

        /// <summary>Third batch: hourglass through coins. Other models go on to the next batch.</summary>
        static bool BuildChapter3(string model, Kit p, Color color, GreyboxPalette palette, out Bounds collider)
        {
            // The tints are the same as in the previous batch, with light 40 percent toward white.
            // The two batches after this one raise light to 45 percent.
            var body = palette.Get(color, false);
            var dark = Color.Lerp(color, Color.black, 0.3f);
            var light = Color.Lerp(color, Color.white, 0.4f);
            switch (model)
            {
                case "hourglass":
                    collider = Box(0f, 0.17f, 0f, 0.22f, 0.34f, 0.22f);
                    // side 0 and 1 places the end plates at y = 0.015 and 0.325, both 0.22 across,
                    // so the frame is 0.34 tall, matching the collider.
                    for (int side = 0; side < 2; side++) // wooden end plates
                        p.Cyl(body, 0f, 0.015f + side * 0.31f, 0f, 0.22f, 0.015f, 0.22f);
                    // Posts at 0, 120 and 240 degrees on radius 0.09 land at about (0.09, 0),
                    // (-0.045, 0.078) and (-0.045, -0.078), spaced evenly around the glass.
                    for (int i = 0; i < 3; i++) // three posts
                    {
                        float angle = i * 120f * Mathf.Deg2Rad;
                        p.Cyl(body, Mathf.Cos(angle) * 0.09f, 0.17f, Mathf.Sin(angle) * 0.09f, 0.02f, 0.15f, 0.02f);
                    }
                    // One glass value, taken with the true flag, is fetched once and reused for
                    // both bulbs. The bulbs are centred at y = 0.1 and 0.24, 0.14 apart, and the
                    // sand pile is a fixed colour sitting low in the lower bulb.
                    var glass = palette.Get(new Color(0.85f, 0.95f, 1f), true);
                    p.Sphere(glass, 0f, 0.1f, 0f, 0.14f, 0.13f, 0.14f);
                    p.Sphere(glass, 0f, 0.24f, 0f, 0.14f, 0.13f, 0.14f);
                    p.Sphere(new Color(0.95f, 0.8f, 0.45f), 0f, 0.07f, 0f, 0.1f, 0.06f, 0.1f); // sand pile
                    return true;
                case "planet_model":
                    collider = Box(0f, 0.15f, 0f, 0.50f, 0.30f, 0.30f);
                    p.Cube(Wood, 0f, 0.015f, 0f, 0.5f, 0.03f, 0.2f); // display base
                    p.Sphere(palette.Get(new Color(1f, 0.75f, 0.2f), true), -0.18f, 0.14f, 0f, 0.14f, 0.14f, 0.14f); // sun corner model
                    var planets = new[] { new Color(0.6f, 0.55f, 0.5f), new Color(0.95f, 0.8f, 0.5f), new Color(0.25f, 0.5f, 0.9f), new Color(0.85f, 0.35f, 0.2f), new Color(0.85f, 0.65f, 0.45f) };
                    // The bound is planets.Length, so adding a colour adds a stand. Stands step
                    // 0.06 from x = -0.07, so the five current ones end at 0.17. Only index 4
                    // grows its sphere from 0.035 to 0.06. A sixth entry would sit at x = 0.23,
                    // near the collider's half-width of 0.25.
                    for (int i = 0; i < planets.Length; i++) // planets on wire stands
                    {
                        float x = -0.07f + i * 0.06f;
                        p.Cyl(Metal, x, 0.07f, 0f, 0.008f, 0.04f, 0.008f);
                        p.Sphere(planets[i], x, 0.13f, 0f, 0.035f + (i == 4 ? 0.025f : 0f), 0.035f + (i == 4 ? 0.025f : 0f), 0.035f + (i == 4 ? 0.025f : 0f));
                    }
                    return true;
                case "globe":
                    collider = Box(0f, 0.20f, 0f, 0.32f, 0.40f, 0.32f);
                    p.Cyl(Wood, 0f, 0.015f, 0f, 0.2f, 0.015f, 0.2f); // base
                    p.Cyl(Wood, 0f, 0.06f, 0f, 0.03f, 0.04f, 0.03f); // stem
                    p.Sphere(body, 0f, 0.24f, 0f, 0.28f, 0.28f, 0.28f); // globe ball
                    // The patches step 0.06 in x from -0.06 to 0.06. (i % 2) lifts the middle one
                    // by 0.04, and z falls 0.1, 0.07, 0.04. All use a fixed green, so only the
                    // ocean follows color.
                    for (int i = 0; i < 3; i++) // a few continent patches crossing the equator
                        p.Sphere(new Color(0.35f, 0.7f, 0.35f), -0.06f + i * 0.06f, 0.26f + (i % 2) * 0.04f, 0.1f - i * 0.03f, 0.1f, 0.08f, 0.08f);
                    // The ring is a thin box, 0.01 wide, turned 20 degrees on the third axis. Its
                    // 0.36 height and 0.33 depth are just larger than the 0.28 ball, so it stands
                    // clear of the sphere.
                    p.Cube(Metal, 0f, 0.24f, 0f, 0.01f, 0.36f, 0.33f, 0f, 0f, 20f); // tilted meridian ring
                    return true;
                case "patch":
                    collider = Box(0f, 0.02f, 0f, 0.30f, 0.04f, 0.30f);
                    p.Cyl(Color.white, 0f, 0.01f, 0f, 0.28f, 0.01f, 0.28f); // white backing border
                    p.Cyl(body, 0f, 0.02f, 0f, 0.24f, 0.005f, 0.24f);
                    p.Sphere(new Color(0.9f, 0.9f, 0.85f), -0.05f, 0.026f, 0.04f, 0.07f, 0.005f, 0.07f); // white bird on it
                    p.Cube(new Color(1f, 0.8f, 0.25f), 0.03f, 0.027f, -0.02f, 0.14f, 0.004f, 0.04f, 0f, 35f, 0f); // hook bill
                    return true;
                case "wax_seal":
                    collider = Box(0f, 0.06f, 0f, 0.16f, 0.12f, 0.16f);
                    p.Cyl(Wood, 0f, 0.06f, 0f, 0.05f, 0.05f, 0.05f); // handle stick
                    p.Sphere(Wood, 0f, 0.12f, 0f, 0.07f, 0.05f, 0.07f); // knob cap
                    p.Cyl(Gold, 0f, 0.012f, 0f, 0.1f, 0.012f, 0.1f); // brass plate
                    p.Cyl(body, 0.06f, 0.008f, 0.04f, 0.08f, 0.008f, 0.08f); // raised emblem dot
                    return true;
                case "rope_coil":
                    collider = Box(0f, 0.06f, 0f, 0.40f, 0.12f, 0.40f);
                    // The rings shrink 0.03 and rise 0.035 per step: 0.36 at y = 0.02, 0.33 at
                    // 0.055 and 0.30 at 0.09. The wooden drum is 0.14 across, so it stays inside
                    // them.
                    for (int i = 0; i < 3; i++) // stacked rings stepping slightly in
                        p.Cyl(body, 0f, 0.02f + i * 0.035f, 0f, 0.36f - i * 0.03f, 0.018f, 0.36f - i * 0.03f);
                    p.Cyl(Wood, 0f, 0.06f, 0f, 0.14f, 0.06f, 0.14f); // wooden drum
                    p.Sphere(dark, 0.17f, 0.1f, 0.05f, 0.08f, 0.07f, 0.08f); // tail end
                    return true;
                case "umbrella":
                    collider = Box(0f, 0.08f, 0f, 0.30f, 0.16f, 0.90f);
                    p.Cyl(Wood, 0f, 0.04f, 0f, 0.025f, 0.42f, 0.025f, 90f, 0f, 0f); // shaft and handle hook
                    // i % 2 alternates body with palette.Get(light, false), so the light panels
                    // pass through the palette like the body ones. Panel centres step 0.08 in z
                    // from 0.05 to 0.29 while their sizes shrink, tapering toward the tip.
                    for (int i = 0; i < 4; i++) // dome panels fanning out
                        p.Cyl(i % 2 == 0 ? body : palette.Get(light, false), 0f, 0.07f, 0.05f + i * 0.08f, 0.24f - i * 0.04f, 0.04f, 0.18f - i * 0.03f, 90f, 0f, 0f);
                    p.Cube(Wood, 0f, 0.04f, -0.44f, 0.03f, 0.03f, 0.08f); // ferrule
                    return true;
                case "palette":
                    collider = Box(0f, 0.02f, 0f, 0.44f, 0.04f, 0.34f);
                    p.Cyl(body, 0f, 0.012f, 0f, 0.42f, 0.012f, 0.32f); // oval board, long axis in Z
                    // The thumb hole is a 50 percent darkening of color, deeper than the 30
                    // percent dark local, at (-0.12, -0.06).
                    p.Cyl(Color.Lerp(color, Color.black, 0.5f), -0.12f, 0.026f, -0.06f, 0.06f, 0.004f, 0.06f); // thumb hole
                    // The five paint colours are fixed, and the loop below indexes them with i
                    // from 0 to 4, so the counts must stay equal.
                    var colors = new[] { new Color(0.9f, 0.2f, 0.2f), new Color(1f, 0.85f, 0.2f), new Color(0.2f, 0.5f, 0.95f), new Color(0.3f, 0.75f, 0.35f), Color.white };
                    // The angles are -20, 25, 70, 115 and 160 degrees, half a circle around the
                    // board. x uses radius 0.13 but z only 0.10, which follows the oval. At i = 0,
                    // x is about 0.122 and z about -0.034.
                    for (int i = 0; i < 5; i++) // paint blobs arranged around the edge
                    {
                        float angle = (i * 45f - 20f) * Mathf.Deg2Rad;
                        p.Sphere(colors[i], Mathf.Cos(angle) * 0.13f, 0.028f, Mathf.Sin(angle) * 0.10f, 0.05f, 0.015f, 0.05f);
                    }
                    p.Cube(Wood, 0.06f, 0.035f, -0.04f, 0.02f, 0.012f, 0.3f, 0f, -30f, 0f); // wooden brush
                    return true;
                case "paint_tube":
                    collider = Box(0f, 0.03f, 0f, 0.10f, 0.06f, 0.30f);
                    p.Cube(Metal, 0f, 0.03f, 0f, 0.08f, 0.05f, 0.22f); // squeezed tube body
                    p.Cube(body, 0f, 0.03f, 0.02f, 0.085f, 0.055f, 0.1f); // colour band
                    p.Cube(Metal, 0f, 0.03f, -0.12f, 0.09f, 0.01f, 0.03f); // crimped end
                    p.Cyl(Dark, 0f, 0.03f, 0.125f, 0.03f, 0.02f, 0.03f, 90f, 0f, 0f); // cap
                    return true;
                case "paper_star":
                    collider = Box(0f, 0.05f, 0f, 0.40f, 0.10f, 0.40f);
                    // Here x takes Sin and z takes Cos, the reverse of the palette case, so ribbon
                    // 0 sits at (0, 0.08). Each ribbon is turned i * 72 degrees, the same angle as
                    // its position, and 0.2 long in z.
                    for (int i = 0; i < 5; i++) // five folded ribbons fanning from the ring centre
                    {
                        float angle = i * 72f * Mathf.Deg2Rad;
                        p.Cube(body, Mathf.Sin(angle) * 0.08f, 0.04f, Mathf.Cos(angle) * 0.08f, 0.09f, 0.02f, 0.2f, 0f, i * 72f, 0f);
                    }
                    p.Cyl(body, 0f, 0.045f, 0f, 0.14f, 0.025f, 0.14f); // capital disc
                    p.Cube(Dark, 0f, 0.07f, 0f, 0.01f, 0.01f, 0.01f); // centre seal
                    return true;
                case "trumpet":
                    collider = Box(0f, 0.06f, 0f, 0.20f, 0.12f, 0.56f);
                    // The pipe, bell and rim all share the 90-degree first rotation, placing them
                    // along z from the pipe's centre at 0 to the rim at 0.26. The mouthpiece at z
                    // = -0.24 closes the other end, inside the collider's half-depth of 0.28.
                    p.Cyl(body, 0f, 0.05f, 0f, 0.035f, 0.22f, 0.035f, 90f, 0f, 0f); // straight pipe
                    p.Cyl(body, 0f, 0.05f, 0.22f, 0.07f, 0.04f, 0.07f, 90f, 0f, 0f); // bell
                    p.Cyl(body, 0f, 0.05f, 0.26f, 0.14f, 0.015f, 0.14f, 90f, 0f, 0f); // flared rim
                    p.Cube(body, 0f, 0.1f, -0.02f, 0.05f, 0.06f, 0.24f); // headcrook
                    // The valves step 0.05 in z from -0.08 to 0.02 on top of the headcrook. They
                    // pass light through palette.Get(..., false), unlike the raw light used by
                    // accents in other props.
                    for (int i = 0; i < 3; i++) // three valve buttons
                        p.Cyl(palette.Get(light, false), 0f, 0.14f, -0.08f + i * 0.05f, 0.018f, 0.02f, 0.018f);
                    p.Cyl(Metal, 0f, 0.05f, -0.24f, 0.04f, 0.02f, 0.04f, 90f, 0f, 0f); // mouthpiece
                    return true;
                case "piano_key":
                    collider = Box(0f, 0.04f, 0f, 0.14f, 0.08f, 0.50f);
                    p.Cube(body, 0f, 0.03f, 0f, 0.12f, 0.05f, 0.46f); // ivory-toned key
                    p.Cube(Wood, 0f, 0.015f, -0.14f, 0.1f, 0.03f, 0.2f); // jack base
                    p.Cube(Dark, 0.06f, 0.06f, -0.12f, 0.06f, 0.04f, 0.24f); // felt hammer
                    return true;
                case "rain_boots":
                    collider = Box(0f, 0.15f, 0f, 0.36f, 0.30f, 0.32f);
                    // side of -1 and 1 builds two boots at x = ±0.09. Each boot has four parts:
                    // shaft, foot pushed forward to z = 0.06, Dark sole and dark cuff near the
                    // shaft's top.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        p.Cube(body, side * 0.09f, 0.14f, -0.03f, 0.13f, 0.28f, 0.14f); // shaft
                        p.Cube(body, side * 0.09f, 0.04f, 0.06f, 0.13f, 0.08f, 0.2f); // foot
                        p.Cube(Dark, side * 0.09f, 0.005f, 0.02f, 0.135f, 0.01f, 0.28f); // sole
                        p.Cube(dark, side * 0.09f, 0.27f, -0.03f, 0.14f, 0.025f, 0.15f); // banded cuff
                    }
                    return true;
                case "bouquet":
                    collider = Box(0f, 0.08f, 0f, 0.26f, 0.16f, 0.50f);
                    // The stems step 0.02 in x from -0.03 to 0.03 and fan on the second rotation
                    // by (i - 1.5) * 6, giving -9, -3, 3 and 9 degrees, symmetric about the
                    // middle.
                    for (int i = 0; i < 4; i++) // tilted stems
                        p.Cyl(new Color(0.35f, 0.6f, 0.3f), -0.03f + i * 0.02f, 0.03f, -0.08f, 0.015f, 0.16f, 0.015f, 90f, (i - 1.5f) * 6f, 0f);
                    p.Cyl(Paper, 0f, 0.05f, -0.02f, 0.14f, 0.1f, 0.1f, 90f, 0f, 0f); // wrapping
                    // The blooms start and end with the raw colour and add a 50 percent lighter
                    // shade, so color sets two of the five.
                    var blooms = new[] { color, new Color(1f, 0.85f, 0.2f), Color.white, Color.Lerp(color, Color.white, 0.5f), color };
                    // i % 3 gives x = -0.08, 0 and 0.08, and i / 3 lifts the last two to y = 0.10.
                    // (i % 2) alternates z between 0.16 and 0.20. Bloom 0 lands at (-0.08, 0.07,
                    // 0.16) and bloom 4 at (0, 0.10, 0.16).
                    for (int i = 0; i < blooms.Length; i++) // blooms sitting out front of the wrap
                        p.Sphere(blooms[i], -0.08f + (i % 3) * 0.08f, 0.07f + (i / 3) * 0.03f, 0.16f + (i % 2) * 0.04f, 0.09f, 0.08f, 0.09f);
                    return true;
                case "bread_basket":
                    collider = Box(0f, 0.12f, 0f, 0.44f, 0.24f, 0.32f);
                    p.Cube(body, 0f, 0.07f, 0f, 0.42f, 0.14f, 0.30f); // wicker sides
                    p.Cube(Color.Lerp(color, Color.black, 0.3f), 0f, 0.14f, 0f, 0.43f, 0.015f, 0.31f); // rim line
                    // The loaves sit at x = -0.12, 0 and 0.12 with z = -0.02, 0.02 and -0.02. Each
                    // is 0.22 long in z and sits at y = 0.17, above the 0.14 rim.
                    for (int i = 0; i < 3; i++) // loaves
                        p.Sphere(new Color(0.85f, 0.6f, 0.3f), -0.12f + i * 0.12f, 0.17f, (i % 2) * 0.04f - 0.02f, 0.13f, 0.08f, 0.22f);
                    p.Cube(dark, 0f, 0.22f, 0f, 0.02f, 0.02f, 0.3f); // bar across the top
                    return true;
                case "pine_cones":
                    collider = Box(0f, 0.06f, 0f, 0.36f, 0.12f, 0.28f);
                    // The cones form a zigzag: x = -0.12, -0.04, 0.04 and 0.12, with z alternating
                    // -0.04 and 0.04. For each cone the inner loop wraps three dark rings at z -
                    // 0.035, z and z + 0.035 along its 0.11 length.
                    for (int i = 0; i < 4; i++) // cones with ribbed scales
                    {
                        float x = -0.12f + i * 0.08f;
                        float z = (i % 2) * 0.08f - 0.04f;
                        p.Sphere(body, x, 0.05f, z, 0.07f, 0.07f, 0.11f);
                        for (int r = 0; r < 3; r++)
                            p.Cyl(Color.Lerp(color, Color.black, 0.3f), x, 0.05f, z - 0.035f + r * 0.035f, 0.075f, 0.006f, 0.075f, 90f, 0f, 0f);
                    }
                    return true;
                case "coins":
                    collider = Box(0f, 0.04f, 0f, 0.30f, 0.08f, 0.24f);
                    // col = i % 3 gives x = -0.08, 0 and 0.08, and i / 3 stacks the second three
                    // at y = 0.024 on top of the first. Colour follows i % 2, not the layer, so
                    // each upper coin has the opposite colour from the one under it. Coin 0 is
                    // body and coin 3, above it, is copper.
                    for (int i = 0; i < 6; i++) // six flat coins, alternating gold and copper
                    {
                        int col = i % 3;
                        p.Cyl(i % 2 == 0 ? body : palette.Get(new Color(0.75f, 0.45f, 0.25f), false), -0.08f + col * 0.08f, 0.008f + (i / 3) * 0.016f, (col % 2) * 0.05f, 0.07f, 0.008f, 0.07f);
                    }
                    return true;
                default:
                    // The chain continues with the same arguments. Reaching the final false needs
                    // two more misses.
                    return BuildChapter4(model, p, color, palette, out collider);
            }
        }

        /// <summary>Fourth batch: windsock through small_sundial. Other models go on to the next batch.</summary>
        static bool BuildChapter4(string model, Kit p, Color color, GreyboxPalette palette, out Bounds collider)
        {
            var body = palette.Get(color, false);
            var dark = Color.Lerp(color, Color.black, 0.3f);
            // light is 45 percent toward white here, a little paler than the 40 percent in the
            // first two batches. The same colour therefore gives slightly lighter accents in this
            // batch and the next two.
            var light = Color.Lerp(color, Color.white, 0.45f);
            switch (model)
            {
                case "windsock":
                    // This is the only collider in this batch with its centre off zero in z. It is
                    // shifted 0.05 toward the stripes, which run from z = -0.02 to 0.22, away from
                    // the arm.
                    collider = Box(0f, 0.25f, 0.05f, 0.24f, 0.50f, 0.50f);
                    p.Cube(Wood, 0f, 0.015f, 0f, 0.22f, 0.03f, 0.22f); // pole base
                    p.Cyl(Metal, 0f, 0.25f, -0.08f, 0.025f, 0.23f, 0.025f); // yard arm
                    // The stripes alternate body and palette.Get(Color.white, false). They step
                    // 0.08 in z and shrink 0.025 per stripe, from 0.16 across to 0.085, which
                    // gives the tapered sock.
                    for (int i = 0; i < 4; i++) // tapering tube stripes
                        p.Cyl(i % 2 == 0 ? body : palette.Get(Color.white, false), 0f, 0.42f, -0.02f + i * 0.08f, 0.16f - i * 0.025f, 0.04f, 0.16f - i * 0.025f, 90f, 0f, 0f);
                    return true;
                case "suitcase":
                    collider = Box(0f, 0.20f, 0f, 0.50f, 0.40f, 0.20f);
                    p.Cube(body, 0f, 0.18f, 0f, 0.48f, 0.34f, 0.18f); // hard shell
                    // The trim is a hair larger than the shell, 0.485 against 0.48 wide, so its
                    // edge shows around the shell at the shell's centre height.
                    p.Cube(dark, 0f, 0.18f, 0f, 0.485f, 0.03f, 0.185f); // corner trim height
                    // i of -1 and 1 places the straps at x = ±0.12. They are 0.345 tall and 0.19
                    // deep, just over the shell, so they show wrapped around it in the fixed Strap
                    // colour.
                    for (int i = -1; i <= 1; i += 2) // two straps around the shell
                        p.Cube(Strap, i * 0.12f, 0.18f, 0f, 0.04f, 0.345f, 0.19f);
                    p.Cube(Dark, 0f, 0.38f, 0f, 0.14f, 0.03f, 0.04f); // handle grip
                    for (int i = -1; i <= 1; i += 2)
                        p.Cube(Dark, i * 0.06f, 0.36f, 0f, 0.02f, 0.04f, 0.03f); // handle posts
                    // Two wheels at x = ±0.2 sit at y = 0.01, below the shell, whose bottom is at
                    // 0.01.
                    for (int i = -1; i <= 1; i += 2)
                        p.Sphere(Dark, i * 0.2f, 0.01f, 0f, 0.04f, 0.03f, 0.04f); // wheels
                    return true;
                case "cooler":
                    collider = Box(0f, 0.17f, 0f, 0.46f, 0.34f, 0.30f);
                    p.Cube(body, 0f, 0.13f, 0f, 0.44f, 0.26f, 0.28f); // coloured cooler body
                    p.Cube(palette.Get(Color.white, false), 0f, 0.29f, 0f, 0.46f, 0.06f, 0.30f); // white lid
                    for (int i = -1; i <= 1; i += 2) // carry handle knuckles either side
                        p.Cube(Dark, i * 0.2f, 0.34f, 0f, 0.02f, 0.06f, 0.03f);
                    p.Cube(Dark, 0f, 0.37f, 0f, 0.42f, 0.02f, 0.03f); // handle bar
                    return true;
                case "gear":
                    collider = Box(0f, 0.04f, 0f, 0.44f, 0.08f, 0.44f);
                    p.Cyl(body, 0f, 0.04f, 0f, 0.34f, 0.035f, 0.34f); // gear disc
                    // Each tooth is a single bar centred on the hub, so ten bars at 18-degree
                    // steps cover only 0 to 162 degrees yet show twenty tooth ends. The bar is
                    // 0.43 long against the 0.34 disc, so each end pokes out 0.045, inside the
                    // 0.44 collider.
                    for (int i = 0; i < 10; i++) // teeth around the rim
                        p.Cube(body, 0f, 0.04f, 0f, 0.43f, 0.07f, 0.05f, 0f, i * 18f, 0f);
                    // The hub, the inner plate and the bore are stacked 0.001 apart in y, with
                    // slightly growing heights, so the later, higher disc shows on top. The bore
                    // repeats the hub's size.
                    p.Cyl(Dark, 0f, 0.041f, 0f, 0.08f, 0.037f, 0.08f); // hub
                    p.Cyl(dark, 0f, 0.042f, 0f, 0.2f, 0.036f, 0.2f); // inner plate
                    p.Cyl(Dark, 0f, 0.043f, 0f, 0.08f, 0.037f, 0.08f); // centre bore
                    return true;
                case "solar_panel":
                    collider = Box(0f, 0.12f, 0f, 0.48f, 0.24f, 0.34f);
                    p.Cube(Metal, 0f, 0.06f, -0.05f, 0.06f, 0.12f, 0.06f); // mast post
                    p.Cube(Metal, 0f, 0.15f, 0f, 0.46f, 0.02f, 0.32f, 25f, 0f, 0f); // tilted frame
                    // i % 3 gives x = -0.15, 0 and 0.15. i / 3 picks the row at z = -0.07 or 0.07,
                    // and drops row 0 to y = 0.129 while row 1 rises to 0.197. Every cell takes
                    // the frame's 25-degree tilt and the true flag with color.
                    for (int i = 0; i < 6; i++) // glossy cells in a grid
                        p.Cube(palette.Get(color, true), -0.15f + (i % 3) * 0.15f, 0.163f + (i / 3 == 0 ? -0.034f : 0.034f), -0.07f + (i / 3) * 0.14f, 0.13f, 0.005f, 0.12f, 25f, 0f, 0f);
                    return true;
                case "dome":
                    collider = Box(0f, 0.15f, 0f, 0.44f, 0.30f, 0.44f);
                    p.Cyl(Metal, 0f, 0.02f, 0f, 0.44f, 0.02f, 0.44f); // base ring
                    p.Sphere(new Color(0.55f, 0.35f, 0.25f), 0f, 0.05f, 0f, 0.2f, 0.06f, 0.2f); // dirt podium
                    p.Sphere(new Color(0.3f, 0.7f, 0.3f), 0f, 0.1f, 0f, 0.08f, 0.1f, 0.08f); // plant inside
                    // The dome sphere is drawn last, with the true flag and light. It is centred
                    // low at y = 0.04 and 0.48 tall, so it encloses the podium and the plant.
                    p.Sphere(palette.Get(light, true), 0f, 0.04f, 0f, 0.4f, 0.48f, 0.4f); // glass dome
                    return true;
                case "coal_shovel":
                    collider = Box(0f, 0.04f, 0f, 0.24f, 0.08f, 0.56f);
                    p.Cube(body, 0f, 0.02f, -0.15f, 0.22f, 0.02f, 0.24f); // blade scoop
                    // i of -1 and 1 puts the rim walls at x = ±0.105, at the edges of the 0.22
                    // blade.
                    for (int i = -1; i <= 1; i += 2) // raised rim walls
                        p.Cube(body, i * 0.105f, 0.045f, -0.15f, 0.01f, 0.05f, 0.24f);
                    p.Cyl(Wood, 0f, 0.04f, 0.12f, 0.035f, 0.15f, 0.035f, 90f, 0f, 0f); // handle rung
                    p.Cube(Wood, 0f, 0.04f, 0.27f, 0.12f, 0.03f, 0.03f); // grip bar across the end
                    // The lumps step 0.05 in x from -0.05 to 0.05, with z at -0.18, -0.13 and
                    // -0.18, all over the blade centred at z = -0.15.
                    for (int i = 0; i < 3; i++) // lumps of coal on the scoop
                        p.Sphere(Dark, -0.05f + i * 0.05f, 0.05f, -0.18f + (i % 2) * 0.05f, 0.06f, 0.05f, 0.06f);
                    return true;
                case "bulb":
                    collider = Box(0f, 0.14f, 0f, 0.20f, 0.28f, 0.20f);
                    p.Cyl(Metal, 0f, 0.04f, 0f, 0.09f, 0.04f, 0.09f); // screw base
                    // The bands sit at y = 0.02, 0.045 and 0.07 and are 0.095 across, just wider
                    // than the 0.09 base, so they show as rings on it.
                    for (int i = 0; i < 3; i++) // thread bands
                        p.Cyl(Dark, 0f, 0.02f + i * 0.025f, 0f, 0.095f, 0.004f, 0.095f);
                    p.Sphere(palette.Get(color, true), 0f, 0.17f, 0f, 0.18f, 0.2f, 0.18f); // glass globe
                    p.Cube(new Color(1f, 0.6f, 0.2f), 0f, 0.15f, 0f, 0.05f, 0.04f, 0.005f); // filament inside
                    return true;
                case "thermometer":
                    collider = Box(0f, 0.03f, 0f, 0.16f, 0.06f, 0.48f);
                    p.Cube(palette.Get(Color.white, false), 0f, 0.015f, 0f, 0.14f, 0.03f, 0.46f); // plastic backing plate along length
                    p.Cyl(Paper, 0f, 0.035f, 0.02f, 0.03f, 0.18f, 0.03f, 90f, 0f, 0f); // glass column tube
                    p.Sphere(body, 0f, 0.04f, -0.18f, 0.06f, 0.05f, 0.06f); // bottom bulb
                    p.Cyl(body, 0f, 0.04f, -0.12f, 0.02f, 0.06f, 0.02f, 90f, 0f, 0f); // stem
                    // The ticks step 0.04 in z from -0.14 to 0.14 at x = 0.035, beside the tube at
                    // x = 0, so they never cover it.
                    for (int i = 0; i < 8; i++) // degree tick marks
                        p.Cube(Dark, 0.035f, 0.031f, -0.14f + i * 0.04f, 0.03f, 0.003f, 0.005f);
                    p.Cube(new Color(0.3f, 0.55f, 0.95f), 0f, 0.031f, -0.06f, 0.12f, 0.003f, 0.008f); // mercury fill
                    return true;
                case "ballet_shoe":
                    collider = Box(0f, 0.06f, 0f, 0.14f, 0.12f, 0.32f);
                    p.Sphere(body, 0f, 0.05f, 0f, 0.12f, 0.08f, 0.30f); // low-heel body, long axis in Z
                    p.Sphere(light, 0f, 0.075f, -0.03f, 0.08f, 0.04f, 0.16f); // vamp over the top
                    p.Cube(body, 0f, 0.05f, 0.13f, 0.07f, 0.06f, 0.04f); // flat heel cap
                    // i of -1 and 1 places the ribbons at x = ±0.03, turned ±10 degrees so they
                    // cross over the vamp. They are body-coloured, not light.
                    for (int i = -1; i <= 1; i += 2) // ribbons over the top
                        p.Cube(body, i * 0.03f, 0.1f, -0.02f, 0.012f, 0.004f, 0.3f, 0f, i * 10f, 0f);
                    return true;
                case "music_box":
                    collider = Box(0f, 0.16f, 0f, 0.36f, 0.32f, 0.26f);
                    p.Cube(body, 0f, 0.08f, 0f, 0.34f, 0.16f, 0.24f); // painted base plate
                    p.Cube(Gold, 0f, 0.16f, 0f, 0.345f, 0.01f, 0.245f); // gold ledge
                    // The lid panel and its inlay share the -15 degree tilt. The inlay is 0.012
                    // further forward in z, past the panel's 0.01 half-thickness, so it shows on
                    // the front face.
                    p.Cube(body, 0f, 0.25f, -0.13f, 0.34f, 0.20f, 0.02f, -15f, 0f, 0f); // back panel of lid
                    p.Cube(palette.Get(new Color(0.85f, 0.95f, 1f), false), 0f, 0.25f, -0.118f, 0.28f, 0.15f, 0.004f, -15f, 0f, 0f); // glass inlay
                    p.Cyl(Gold, 0f, 0.17f, 0.02f, 0.08f, 0.01f, 0.08f); // dancer disc base
                    p.Cyl(Paper, 0f, 0.21f, 0.02f, 0.02f, 0.04f, 0.02f); // dancer body
                    p.Cyl(new Color(1f, 0.6f, 0.75f), 0f, 0.2f, 0.02f, 0.07f, 0.01f, 0.07f); // skirt
                    p.Sphere(Paper, 0f, 0.27f, 0.02f, 0.03f, 0.03f, 0.03f); // head
                    p.Cyl(Gold, 0.18f, 0.08f, 0f, 0.02f, 0.03f, 0.02f, 0f, 0f, 90f); // winding key on the side
                    return true;
                case "recorder":
                    collider = Box(0f, 0.08f, 0f, 0.44f, 0.16f, 0.30f);
                    p.Cube(body, 0f, 0.06f, 0f, 0.42f, 0.12f, 0.28f); // recorder body
                    // side of -1 and 1 places a reel at x = ±0.1. Each reel has a Metal hub
                    // slightly above it, and the tape strip at y = 0.126 runs between the pair.
                    for (int side = -1; side <= 1; side += 2) // tape reels with metal hubs
                    {
                        p.Cyl(Dark, side * 0.1f, 0.125f, -0.03f, 0.13f, 0.008f, 0.13f);
                        p.Cyl(Metal, side * 0.1f, 0.13f, -0.03f, 0.04f, 0.006f, 0.04f);
                    }
                    p.Cube(Dark, 0f, 0.126f, -0.03f, 0.1f, 0.004f, 0.02f); // tape between the reels
                    // The keys step 0.08 in x from -0.12 to 0.12. Only i == 0 is red and the rest
                    // are Metal, so the red key is always the leftmost.
                    for (int i = 0; i < 4; i++) // keys, the first one red
                        p.Cube(i == 0 ? new Color(0.85f, 0.2f, 0.2f) : Metal, -0.12f + i * 0.08f, 0.125f, 0.1f, 0.05f, 0.02f, 0.04f);
                    p.Cube(Metal, 0f, 0.06f, 0.141f, 0.3f, 0.06f, 0.004f); // front grille
                    p.Cube(Dark, 0f, 0.14f, -0.15f, 0.2f, 0.02f, 0.02f); // carry handle
                    return true;
                case "statuette":
                    collider = Box(0f, 0.22f, 0f, 0.22f, 0.44f, 0.22f);
                    p.Cube(new Color(0.55f, 0.5f, 0.45f), 0f, 0.04f, 0f, 0.2f, 0.08f, 0.2f); // stone plinth
                    p.Cyl(body, 0f, 0.2f, 0f, 0.1f, 0.12f, 0.08f); // tapering robe
                    p.Sphere(body, 0f, 0.36f, 0f, 0.08f, 0.09f, 0.08f); // head
                    p.Cube(body, 0.06f, 0.36f, 0f, 0.025f, 0.16f, 0.025f, 0f, 0f, -20f); // raised arm
                    p.Cube(body, -0.05f, 0.22f, 0f, 0.025f, 0.12f, 0.025f, 0f, 0f, 10f); // lowered arm
                    return true;
                case "small_sundial":
                    collider = Box(0f, 0.10f, 0f, 0.40f, 0.20f, 0.40f);
                    p.Cyl(new Color(0.75f, 0.72f, 0.66f), 0f, 0.03f, 0f, 0.38f, 0.03f, 0.38f); // stone plinth
                    p.Cyl(body, 0f, 0.062f, 0f, 0.34f, 0.004f, 0.34f); // dial face
                    // Pegs are at i * 30 degrees on radius 0.14, with x from Sin and z from Cos,
                    // so peg 0 is at (0, 0.14) and peg 3 at (0.14, 0). Each is turned by the same
                    // angle used for its position.
                    for (int i = 0; i < 12; i++) // ring of hour pegs
                        p.Cube(Dark, Mathf.Sin(i * 30f * Mathf.Deg2Rad) * 0.14f, 0.066f, Mathf.Cos(i * 30f * Mathf.Deg2Rad) * 0.14f, 0.01f, 0.003f, 0.035f, 0f, i * 30f, 0f);
                    p.Cube(Gold, 0f, 0.13f, 0f, 0.012f, 0.13f, 0.18f, -40f, 0f, 0f); // gnomon plate casting a shadow
                    return true;
                default:
                    // The chain continues with the same arguments, into the batch the summary
                    // below calls the fifth.
                    return BuildThirdRing(model, p, color, palette, out collider);
            }
        }

        /// <summary>Fifth batch: microphone through trophy. Other models go on to the last batch.</summary>
        static bool BuildThirdRing(string model, Kit p, Color color, GreyboxPalette palette, out Bounds collider)
        {
            var body = palette.Get(color, false);
            var dark = Color.Lerp(color, Color.black, 0.3f);
            var light = Color.Lerp(color, Color.white, 0.45f);
            switch (model)
            {
                case "microphone":
                    collider = Box(0f, 0.05f, 0f, 0.36f, 0.10f, 0.12f);
                    p.Cyl(body, -0.04f, 0.04f, 0f, 0.06f, 0.12f, 0.06f, 0f, 0f, 90f); // tapered handle
                    p.Cyl(Dark, 0.09f, 0.045f, 0f, 0.075f, 0.02f, 0.075f, 0f, 0f, 90f); // mesh body
                    p.Sphere(Metal, 0.14f, 0.05f, 0f, 0.1f, 0.1f, 0.1f); // foam head
                    return true;
                case "piggy_bank":
                    collider = Box(0f, 0.13f, 0f, 0.36f, 0.26f, 0.24f);
                    // The snout at x = 0.155 sits on the front of the 0.30 body, and the ears sit
                    // above it at x = 0.1.
                    p.Sphere(body, 0f, 0.13f, 0f, 0.30f, 0.20f, 0.20f); // chubby body
                    p.Cyl(dark, 0.155f, 0.13f, 0f, 0.07f, 0.02f, 0.07f, 0f, 0f, 90f); // snout disc
                    // i of -1 and 1 puts the ears at z = ±0.05. Both tip -20 degrees on the third
                    // axis.
                    for (int i = -1; i <= 1; i += 2) // little ears
                        p.Cube(dark, 0.1f, 0.23f, i * 0.05f, 0.04f, 0.05f, 0.02f, 0f, 0f, -20f);
                    // i < 2 chooses the x sign and i % 2 the z sign, so the feet land at (-0.08,
                    // -0.06), (-0.08, 0.06), (0.08, -0.06) and (0.08, 0.06).
                    for (int i = 0; i < 4; i++) // feet either side
                        p.Cyl(dark, (i < 2 ? -1 : 1) * 0.08f, 0.03f, (i % 2 == 0 ? -1 : 1) * 0.06f, 0.05f, 0.03f, 0.05f);
                    p.Cube(Dark, -0.02f, 0.231f, 0f, 0.07f, 0.004f, 0.012f, 0f, 0f, 0f); // coin slot on the back
                    return true;
                case "lemons":
                    collider = Box(0f, 0.10f, 0f, 0.40f, 0.20f, 0.30f);
                    p.Cube(Wood, 0f, 0.05f, 0f, 0.4f, 0.1f, 0.3f); // bowl-less crate
                    // i % 3 gives x = -0.12, 0 and 0.12, and i < 3 splits the two rows at z =
                    // -0.06 and 0.06. That gives six lemons in a 3 by 2 block on the crate's top.
                    for (int i = 0; i < 6; i++) // egg-shaped lemons
                        p.Sphere(body, -0.12f + (i % 3) * 0.12f, 0.13f, (i < 3 ? -0.06f : 0.06f), 0.11f, 0.1f, 0.11f);
                    return true;
                case "toy_robot":
                    collider = Box(0f, 0.2f, 0f, 0.30f, 0.40f, 0.16f);
                    p.Cube(body, 0f, 0.15f, 0f, 0.18f, 0.18f, 0.12f); // boxy body
                    p.Cube(light, 0f, 0.29f, 0f, 0.14f, 0.10f, 0.10f); // head
                    // Each pass of i = -1 and 1 draws one eye at x = ±0.035, one arm at ±0.12 and
                    // one leg at ±0.05. The eyes use a fixed light blue with the true flag, so
                    // they look the same on every robot colour.
                    for (int i = -1; i <= 1; i += 2) // glowing eyes, arms and legs
                    {
                        p.Cyl(palette.Get(new Color(0.4f, 0.85f, 1f), true), i * 0.035f, 0.3f, 0.051f, 0.025f, 0.004f, 0.025f, 90f, 0f, 0f);
                        p.Cube(dark, i * 0.12f, 0.16f, 0f, 0.04f, 0.14f, 0.04f);
                        p.Cube(Dark, i * 0.05f, 0.03f, 0.01f, 0.07f, 0.06f, 0.1f);
                    }
                    p.Cyl(Metal, 0f, 0.37f, 0f, 0.012f, 0.03f, 0.012f); // antenna post
                    p.Sphere(new Color(0.9f, 0.2f, 0.2f), 0f, 0.4f, 0f, 0.03f, 0.03f, 0.03f); // antenna bulb
                    return true;
                case "chess_piece":
                    collider = Box(0f, 0.15f, 0f, 0.14f, 0.30f, 0.14f);
                    p.Cyl(body, 0f, 0.02f, 0f, 0.13f, 0.02f, 0.13f); // round base
                    // The collar at y = 0.2 caps the stem, which spans 0.11 ± 0.08 if its height
                    // is read as a half-length. The top sphere and notch stack above to the
                    // collider's top at 0.30.
                    p.Cyl(body, 0f, 0.11f, 0f, 0.07f, 0.08f, 0.07f); // stem
                    p.Cyl(dark, 0f, 0.2f, 0f, 0.1f, 0.01f, 0.1f); // collar
                    p.Sphere(body, 0f, 0.24f, 0f, 0.08f, 0.07f, 0.08f); // top sphere
                    p.Cube(dark, 0f, 0.29f, 0f, 0.015f, 0.04f, 0.015f); // cross notch
                    return true;
                case "tablet":
                    collider = Box(0f, 0.015f, 0f, 0.36f, 0.03f, 0.26f);
                    p.Cube(body, 0f, 0.01f, 0f, 0.36f, 0.02f, 0.26f); // slim tablet body
                    // The screen is the only part here taken with the true flag. It sits 0.001
                    // above the body's top at 0.02.
                    p.Cube(palette.Get(new Color(0.25f, 0.45f, 0.65f), true), 0f, 0.021f, 0f, 0.3f, 0.003f, 0.21f); // lit screen
                    return true;
                case "toy_phone":
                    collider = Box(0f, 0.10f, 0f, 0.30f, 0.20f, 0.22f);
                    p.Cube(body, 0f, 0.05f, 0f, 0.26f, 0.10f, 0.20f); // flat base
                    p.Cyl(palette.Get(Color.white, false), 0f, 0.07f, 0.10f, 0.12f, 0.004f, 0.12f, 90f, 0f, 0f); // dial disc
                    p.Cube(dark, 0f, 0.13f, 0f, 0.28f, 0.04f, 0.06f); // handset bar
                    // i of -1 and 1 puts the handset ends at x = ±0.12, under the bar's ends.
                    for (int i = -1; i <= 1; i += 2)
                        p.Cube(dark, i * 0.12f, 0.115f, 0f, 0.06f, 0.05f, 0.08f); // handset ends
                    return true;
                case "glasses":
                    collider = Box(0f, 0.03f, 0f, 0.28f, 0.06f, 0.14f);
                    // side of -1 and 1 draws a rim, a lens and an angled temple on each side at x
                    // = ±0.065. The lens is slightly thicker, 0.011 against the rim's 0.01, so it
                    // fills the rim's face.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        p.Cyl(body, side * 0.065f, 0.03f, 0f, 0.11f, 0.01f, 0.11f, 90f, 0f, 0f); // lens rim
                        p.Cyl(palette.Get(new Color(0.8f, 0.9f, 0.95f), false), side * 0.065f, 0.03f, 0.002f, 0.09f, 0.011f, 0.09f, 90f, 0f, 0f); // glass lens
                        p.Cube(body, side * 0.05f, 0.02f, -0.05f, 0.1f, 0.01f, 0.01f, 0f, side * 10f, 0f); // angled temple
                    }
                    p.Cube(body, 0f, 0.04f, 0f, 0.03f, 0.01f, 0.01f); // bridge
                    return true;
                case "pencil":
                    collider = Box(0f, 0.03f, 0f, 0.42f, 0.06f, 0.06f);
                    // The pencil parts run along x by the 90-degree third rotation, from the
                    // eraser at x = -0.18 to the lead at 0.19, inside the collider's half-length
                    // of 0.21.
                    p.Cyl(body, 0f, 0.025f, 0f, 0.045f, 0.15f, 0.045f, 0f, 0f, 90f); // wooden shaft
                    p.Cyl(Wood, 0.165f, 0.025f, 0f, 0.035f, 0.02f, 0.035f, 0f, 0f, 90f); // wood collar
                    p.Cyl(Dark, 0.19f, 0.025f, 0f, 0.012f, 0.01f, 0.012f, 0f, 0f, 90f); // lead point
                    p.Cyl(Metal, -0.155f, 0.025f, 0f, 0.047f, 0.01f, 0.047f, 0f, 0f, 90f); // ferrule
                    p.Cyl(new Color(0.95f, 0.55f, 0.6f), -0.18f, 0.025f, 0f, 0.045f, 0.018f, 0.045f, 0f, 0f, 90f); // eraser
                    return true;
                case "bike_helmet":
                    collider = Box(0f, 0.11f, 0f, 0.32f, 0.22f, 0.38f);
                    p.Sphere(body, 0f, 0.06f, 0f, 0.30f, 0.26f, 0.36f); // rounded shell, long in Z
                    // The slats step 0.07 in x from -0.07 to 0.07, at y = 0.185 on the shell's
                    // top.
                    for (int i = 0; i < 3; i++) // three ventilation slats
                        p.Cube(Dark, -0.07f + i * 0.07f, 0.185f, 0f, 0.025f, 0.012f, 0.18f);
                    p.Cube(Dark, 0f, 0.005f, 0.05f, 0.24f, 0.01f, 0.02f); // chin strap root
                    return true;
                case "chef_hat":
                    collider = Box(0f, 0.15f, 0f, 0.30f, 0.30f, 0.30f);
                    p.Cyl(body, 0f, 0.05f, 0f, 0.22f, 0.05f, 0.22f); // band
                    p.Sphere(body, 0f, 0.17f, 0f, 0.30f, 0.20f, 0.30f); // puffed crown
                    // The brim shadow is 0.225 across, just over the 0.22 band, and made with a 25
                    // percent grey blend of color.
                    p.Cyl(Color.Lerp(color, Color.gray, 0.25f), 0f, 0.02f, 0f, 0.225f, 0.02f, 0.225f); // shadow under the brim
                    return true;
                case "spoon":
                    collider = Box(0f, 0.03f, 0f, 0.42f, 0.06f, 0.10f);
                    p.Cube(body, -0.05f, 0.015f, 0f, 0.28f, 0.02f, 0.03f); // flat handle
                    p.Sphere(body, 0.13f, 0.02f, 0f, 0.12f, 0.04f, 0.09f); // bowl
                    // The dark sphere is smaller than the bowl and 0.01 higher, so it shows as the
                    // hollow on top.
                    p.Sphere(dark, 0.13f, 0.03f, 0f, 0.09f, 0.02f, 0.065f); // hollow inside
                    return true;
                case "pot":
                    collider = Box(0f, 0.12f, 0f, 0.44f, 0.24f, 0.34f);
                    p.Cyl(body, 0f, 0.09f, 0f, 0.32f, 0.09f, 0.32f); // cooking pot
                    p.Cyl(dark, 0f, 0.185f, 0f, 0.33f, 0.008f, 0.33f); // rim ring
                    p.Sphere(Dark, 0f, 0.205f, 0f, 0.05f, 0.03f, 0.05f); // capped knob above
                    // i of -1 and 1 puts the handles at x = ±0.19. That is outside the pot's 0.32
                    // width and inside the collider's 0.22 half-width.
                    for (int i = -1; i <= 1; i += 2) // handle loops on both sides
                        p.Cube(Dark, i * 0.19f, 0.15f, 0f, 0.06f, 0.02f, 0.06f);
                    return true;
                case "soap":
                    collider = Box(0f, 0.04f, 0f, 0.20f, 0.08f, 0.14f);
                    p.Cube(body, 0f, 0.03f, 0f, 0.18f, 0.06f, 0.12f); // bar
                    // The bubbles step 0.04 in x from -0.04 to 0.04, with z at -0.01, 0.02 and
                    // -0.01, on top of the bar.
                    for (int i = 0; i < 3; i++) // foam bubbles piled on top
                        p.Sphere(palette.Get(Color.white, false), -0.04f + i * 0.04f, 0.07f, (i % 2) * 0.03f - 0.01f, 0.035f, 0.035f, 0.035f);
                    return true;
                case "toothbrush":
                    collider = Box(0f, 0.03f, 0f, 0.32f, 0.06f, 0.06f);
                    p.Cube(body, -0.02f, 0.015f, 0f, 0.26f, 0.02f, 0.03f); // handle
                    p.Cube(palette.Get(Color.white, false), 0.1f, 0.04f, 0f, 0.06f, 0.03f, 0.026f); // bristle head
                    return true;
                case "tripod":
                    collider = Box(0f, 0.05f, 0f, 0.50f, 0.10f, 0.14f);
                    // The legs sit at z = -0.035, 0 and 0.035. Only i == 1 is lifted 0.04, so the
                    // middle leg rides above the outer two. All lie along x through the 90-degree
                    // third rotation.
                    for (int i = 0; i < 3; i++) // three splayed legs
                        p.Cyl(body, 0f, 0.025f + (i == 1 ? 0.04f : 0f), (i - 1) * 0.035f, 0.025f, 0.22f, 0.025f, 0f, 0f, 90f);
                    p.Cube(Dark, 0.23f, 0.05f, 0f, 0.06f, 0.08f, 0.1f); // camera mount head end
                    return true;
                case "trophy":
                    collider = Box(0f, 0.17f, 0f, 0.28f, 0.34f, 0.20f);
                    p.Cube(Dark, 0f, 0.03f, 0f, 0.14f, 0.06f, 0.14f); // plinth
                    p.Cyl(body, 0f, 0.1f, 0f, 0.04f, 0.04f, 0.04f); // stem
                    p.Cyl(body, 0f, 0.22f, 0f, 0.16f, 0.08f, 0.16f); // cup bowl
                    // i of -1 and 1 places the handles at x = ±0.1 beside the cup.
                    for (int i = -1; i <= 1; i += 2) // handles
                        p.Cyl(body, i * 0.1f, 0.24f, 0f, 0.06f, 0.008f, 0.06f, 90f, 0f, 0f);
                    return true;
                default:
                    // The last batch is tried next. A miss there ends the chain with false.
                    return BuildThirdRingChapter2(model, p, color, palette, out collider);
            }
        }

        /// <summary>
        /// This is the last batch in the chain and it has no default case. Any name it does not
        /// match leaves the switch and falls to the final lines, which set a zero Bounds and return
        /// false. The tints are the same as in the two batches before it.
        /// </summary>
        static bool BuildThirdRingChapter2(string model, Kit p, Color color, GreyboxPalette palette, out Bounds collider)
        {
            var body = palette.Get(color, false);
            var dark = Color.Lerp(color, Color.black, 0.3f);
            var light = Color.Lerp(color, Color.white, 0.45f);
            switch (model)
            {
                case "funnel":
                    collider = Box(0f, 0.15f, 0f, 0.34f, 0.30f, 0.34f);
                    p.Cyl(body, 0f, 0.04f, 0f, 0.32f, 0.04f, 0.32f); // rim plate
                    p.Cyl(body, 0f, 0.12f, 0f, 0.22f, 0.05f, 0.22f); // tapered cone cylinder
                    p.Cyl(dark, 0f, 0.19f, 0f, 0.12f, 0.03f, 0.12f); // narrow throat
                    p.Cyl(dark, 0f, 0.26f, 0f, 0.06f, 0.05f, 0.06f); // spout nub
                    return true;
                case "swim_ring":
                    collider = Box(0f, 0.05f, 0f, 0.50f, 0.10f, 0.50f);
                    // Panels sit every 45 degrees on radius 0.18, with x from Sin and z from Cos,
                    // and each is turned to the same angle. Even panels take body and odd ones
                    // take white, giving four stripes of each.
                    for (int i = 0; i < 8; i++) // stripe panels around the ring
                        p.Cube(i % 2 == 0 ? body : palette.Get(Color.white, false), Mathf.Sin(i * 45f * Mathf.Deg2Rad) * 0.18f, 0.05f, Mathf.Cos(i * 45f * Mathf.Deg2Rad) * 0.18f, 0.16f, 0.09f, 0.11f, 0f, i * 45f, 0f);
                    p.Cyl(palette.Get(new Color(0.95f, 0.9f, 0.75f), false), 0f, 0.05f, 0f, 0.5f, 0.004f, 0.5f); // outer air-line ring
                    p.Cyl(palette.Get(new Color(0.55f, 0.75f, 0.95f), false), 0f, 0.052f, 0f, 0.22f, 0.006f, 0.22f); // inner seam
                    return true;
                case "pallet":
                    collider = Box(0f, 0.06f, 0f, 0.50f, 0.12f, 0.40f);
                    // This loop steps by 1, not 2, so i takes -1, 0 and 1. That gives three
                    // stringers, at z = -0.16, 0 and 0.16.
                    for (int i = -1; i <= 1; i++) // three stringers underneath
                        p.Cube(dark, 0f, 0.035f, i * 0.16f, 0.5f, 0.07f, 0.06f);
                    // The boards step 0.1 in x from -0.2 to 0.2 and are 0.08 wide, which leaves a
                    // 0.02 gap between neighbours.
                    for (int i = 0; i < 5; i++) // deck boards across
                        p.Cube(body, -0.2f + i * 0.1f, 0.085f, 0f, 0.08f, 0.03f, 0.4f);
                    return true;
                case "circuit_board":
                    collider = Box(0f, 0.03f, 0f, 0.36f, 0.06f, 0.26f);
                    p.Cube(body, 0f, 0.01f, 0f, 0.36f, 0.02f, 0.26f); // green substrate
                    p.Cube(Dark, -0.07f, 0.03f, 0f, 0.1f, 0.02f, 0.1f); // chip inset, black
                    p.Cube(Dark, 0.1f, 0.03f, -0.06f, 0.07f, 0.02f, 0.05f); // smaller chip
                    p.Cyl(palette.Get(new Color(0.95f, 0.3f, 0.25f), false), 0.1f, 0.04f, 0.06f, 0.04f, 0.02f, 0.04f); // led
                    p.Cyl(palette.Get(new Color(0.3f, 0.55f, 0.95f), false), 0.04f, 0.04f, 0.08f, 0.04f, 0.02f, 0.04f); // led
                    // Four Gold traces step 0.06 in z from -0.09 to 0.09 at y = 0.021, just above
                    // the board's top at 0.02.
                    for (int i = 0; i < 4; i++) // traces
                        p.Cube(Gold, 0.02f, 0.021f, -0.09f + i * 0.06f, 0.18f, 0.003f, 0.008f);
                    return true;
                case "watering_can":
                    collider = Box(0f, 0.15f, 0f, 0.50f, 0.30f, 0.22f);
                    p.Cyl(body, 0f, 0.1f, 0f, 0.2f, 0.1f, 0.2f); // tall barrel
                    // The spout and the rose both tilt -55 degrees on the third axis. The rose
                    // sits further along at (0.26, 0.21), so it caps the spout's end.
                    p.Cyl(body, 0.18f, 0.15f, 0f, 0.035f, 0.1f, 0.035f, 0f, 0f, -55f); // spout tube up front
                    p.Cyl(dark, 0.26f, 0.21f, 0f, 0.07f, 0.015f, 0.07f, 0f, 0f, -55f); // rose head at the tip
                    p.Cube(dark, -0.02f, 0.25f, 0f, 0.16f, 0.025f, 0.03f); // carry handle
                    p.Cube(dark, -0.09f, 0.21f, 0f, 0.025f, 0.08f, 0.03f); // handle standoff
                    return true;
                case "newspaper":
                    collider = Box(0f, 0.02f, 0f, 0.34f, 0.04f, 0.24f);
                    p.Cube(body, 0f, 0.012f, 0f, 0.34f, 0.024f, 0.24f); // folded broadsheet
                    p.Cube(Dark, 0f, 0.025f, -0.08f, 0.28f, 0.003f, 0.04f); // headline bar
                    p.Cube(palette.Get(new Color(0.55f, 0.6f, 0.7f), false), -0.08f, 0.025f, 0.03f, 0.1f, 0.003f, 0.08f); // photo block
                    // Four text lines step 0.03 in z from -0.01 to 0.08 at x = 0.07, beside the
                    // photo block at x = -0.08.
                    for (int i = 0; i < 4; i++) // text columns
                        p.Cube(palette.Get(new Color(0.6f, 0.6f, 0.62f), false), 0.07f, 0.025f, -0.01f + i * 0.03f, 0.14f, 0.003f, 0.01f);
                    return true;
                case "mouse":
                    collider = Box(0f, 0.03f, 0f, 0.30f, 0.06f, 0.14f);
                    p.Sphere(body, 0f, 0.025f, 0f, 0.16f, 0.06f, 0.1f); // body oval
                    p.Cube(dark, 0.05f, 0.05f, 0f, 0.006f, 0.006f, 0.08f); // button seam
                    p.Cyl(Dark, 0.045f, 0.052f, 0f, 0.016f, 0.004f, 0.016f, 90f, 0f, 0f); // scroll wheel on top
                    p.Cube(Dark, 0.13f, 0.006f, 0f, 0.1f, 0.012f, 0.012f); // cord
                    return true;
                case "carrots":
                    collider = Box(0f, 0.05f, 0f, 0.44f, 0.10f, 0.20f);
                    // i runs -1, 0 and 1 with step 1. Each pass draws a root, a tip and a frond at
                    // z = i * 0.05 or i * 0.06. Only i == 0 is raised 0.03, so the middle carrot
                    // lies on top of the outer two.
                    for (int i = -1; i <= 1; i++)
                    {
                        p.Cyl(body, 0.02f, 0.035f + (i == 0 ? 0.03f : 0f), i * 0.05f, 0.05f, 0.11f, 0.05f, 0f, i * 6f, 90f); // tapered roots
                        p.Cyl(dark, 0.14f, 0.035f + (i == 0 ? 0.03f : 0f), i * 0.05f, 0.025f, 0.03f, 0.025f, 0f, i * 6f, 90f); // root tips
                        p.Cube(palette.Get(new Color(0.3f, 0.65f, 0.25f), false), -0.15f, 0.04f + (i == 0 ? 0.03f : 0f), i * 0.06f, 0.12f, 0.02f, 0.04f, 0f, i * 15f, 0f); // frond wisps
                    }
                    return true;
                case "tray":
                    collider = Box(0f, 0.025f, 0f, 0.46f, 0.05f, 0.32f);
                    p.Cube(body, 0f, 0.008f, 0f, 0.42f, 0.016f, 0.3f); // thin board
                    // Each pass of i = -1 and 1 draws a side wall at x = ±0.205, an end wall at z
                    // = ±0.145 and a handhold at x = ±0.225, just outside the side wall.
                    for (int i = -1; i <= 1; i += 2) // raised walls on all sides and handholds at the ends
                    {
                        p.Cube(dark, i * 0.205f, 0.025f, 0f, 0.012f, 0.035f, 0.3f);
                        p.Cube(dark, 0f, 0.025f, i * 0.145f, 0.42f, 0.035f, 0.012f);
                        p.Cube(Dark, i * 0.225f, 0.035f, 0f, 0.03f, 0.012f, 0.12f);
                    }
                    return true;
                case "magnifier":
                    collider = Box(0f, 0.025f, 0f, 0.44f, 0.05f, 0.22f);
                    p.Cyl(body, 0.08f, 0.02f, 0f, 0.2f, 0.02f, 0.2f); // lens ring
                    p.Cyl(palette.Get(new Color(0.8f, 0.92f, 1f), false), 0.08f, 0.022f, 0f, 0.17f, 0.021f, 0.17f); // glass
                    p.Cube(Wood, -0.12f, 0.02f, 0f, 0.2f, 0.035f, 0.04f); // tapered wooden handle
                    return true;
                case "siren":
                    collider = Box(0f, 0.11f, 0f, 0.36f, 0.22f, 0.24f);
                    p.Cube(Dark, 0f, 0.025f, 0f, 0.3f, 0.05f, 0.2f); // base cradle
                    p.Sphere(palette.Get(color, true), 0f, 0.1f, 0f, 0.16f, 0.16f, 0.16f); // glowing lens film
                    p.Cyl(Metal, 0.12f, 0.08f, 0f, 0.07f, 0.05f, 0.07f, 0f, 0f, 90f); // toggle switch on the side
                    p.Cyl(Metal, 0.165f, 0.08f, 0f, 0.1f, 0.01f, 0.1f, 0f, 0f, 90f);
                    return true;
                case "rake":
                    collider = Box(0f, 0.03f, 0f, 0.60f, 0.06f, 0.30f);
                    p.Cube(Wood, -0.04f, 0.02f, 0f, 0.5f, 0.03f, 0.03f); // long wooden handle along X
                    p.Cube(body, 0.22f, 0.02f, 0f, 0.04f, 0.035f, 0.28f); // cross bar
                    // The tines step 0.05 in z from -0.125 to 0.125. They sit at x = 0.26, beyond
                    // the cross bar at 0.22.
                    for (int i = 0; i < 6; i++) // tines hanging off it
                        p.Cube(dark, 0.26f, 0.02f, -0.125f + i * 0.05f, 0.05f, 0.015f, 0.012f);
                    return true;
                case "flippers":
                    collider = Box(0f, 0.03f, 0f, 0.50f, 0.06f, 0.30f);
                    // i of -1 and 1 places each flipper's cup and blade at z = ±0.075.
                    for (int i = -1; i <= 1; i += 2) // two blades fanning from the ankle cup
                    {
                        p.Cube(dark, -0.12f, 0.03f, i * 0.075f, 0.16f, 0.05f, 0.1f); // footpocket cup
                        p.Cube(body, 0.08f, 0.012f, i * 0.075f, 0.28f, 0.015f, 0.13f); // tapering fin blade
                    }
                    return true;
                case "swim_cap":
                    collider = Box(0f, 0.07f, 0f, 0.24f, 0.14f, 0.26f);
                    p.Sphere(body, 0f, 0.04f, 0f, 0.22f, 0.18f, 0.25f); // silicone dome
                    p.Cube(light, 0f, 0.1f, 0f, 0.04f, 0.04f, 0.16f); // raised top seam
                    return true;
                case "pitchfork":
                    collider = Box(0f, 0.03f, 0f, 0.70f, 0.06f, 0.18f);
                    p.Cube(body, -0.06f, 0.02f, 0f, 0.5f, 0.03f, 0.03f); // handle pole along X
                    p.Cube(dark, 0.2f, 0.02f, 0f, 0.03f, 0.03f, 0.14f); // cross bar
                    // i runs -1, 0 and 1, placing the tines at z = -0.06, 0 and 0.06 along x =
                    // 0.28.
                    for (int i = -1; i <= 1; i++) // three tines off the end
                        p.Cube(dark, 0.28f, 0.02f, i * 0.06f, 0.16f, 0.02f, 0.016f);
                    return true;
                case "brush":
                    collider = Box(0f, 0.05f, 0f, 0.26f, 0.10f, 0.14f);
                    p.Cube(palette.Get(new Color(0.85f, 0.75f, 0.5f), false), 0f, 0.025f, 0f, 0.22f, 0.05f, 0.1f); // wooden back
                    p.Cube(body, 0f, 0.065f, 0f, 0.24f, 0.03f, 0.12f); // bristle block
                    p.Cube(Dark, 0f, 0.085f, 0f, 0.16f, 0.012f, 0.02f); // tuft line showing through cut
                    return true;
                case "hook":
                    collider = Box(0f, 0.04f, 0f, 0.36f, 0.08f, 0.20f);
                    p.Cyl(body, 0.04f, 0.03f, 0f, 0.14f, 0.025f, 0.14f); // downward-reaching tube
                    p.Cyl(palette.Get(new Color(0.25f, 0.25f, 0.28f), false), 0.04f, 0.031f, 0.02f, 0.08f, 0.026f, 0.08f); // rubber-tipped hook head
                    p.Cube(body, -0.06f, 0.03f, -0.05f, 0.1f, 0.04f, 0.035f); // back arm mount
                    // The screws step -0.04 in x from -0.14 to -0.22. (i % 2) turns only the
                    // middle one 90 degrees on the second axis.
                    for (int i = 0; i < 3; i++) // screws near the base
                        p.Cyl(Metal, -0.14f - i * 0.04f, 0.015f, -0.05f, 0.045f, 0.012f, 0.03f, 0f, (i % 2 == 0 ? 0f : 90f), 0f);
                    return true;
                case "bow_tie":
                    collider = Box(0f, 0.03f, 0f, 0.28f, 0.06f, 0.12f);
                    // i of -1 and 1 places the lobes at x = ±0.065, each turned ±8 degrees. The
                    // dark knot covers their inner ends.
                    for (int i = -1; i <= 1; i += 2) // lobes
                        p.Cube(body, i * 0.065f, 0.025f, 0f, 0.11f, 0.04f, 0.1f, 0f, i * 8f, 0f);
                    p.Cube(dark, 0f, 0.03f, 0f, 0.04f, 0.045f, 0.05f); // centre knot
                    return true;
            }
            // This is reached only when no batch in the chain matched the name. The collider is
            // then the all-zero Bounds, and false tells Build's caller that the model is unknown.
            // No case in the chain has added a part by this point.
            collider = default;
            return false;
        }

        /// <summary>
        /// Builds the prop <paramref name="model"/> under <paramref name="parent"/>
        /// and returns the bounds of its collider. Returns false for models
        /// that are not known.
        /// </summary>
        public static bool Build(string model, Transform parent, Color color, GreyboxPalette palette, out Bounds collider, string text = null, Font font = null)
        {
            // body and kit are created once. Both the local cases and the batches below draw with
            // this one kit, so every part of every model is placed under the same parent.
            var body = palette.Get(color, false);
            var kit = new Kit(parent, palette);
            // A null model string matches no case in a C# switch and goes to default. It then
            // passes down the whole chain and comes back false.
            switch (model)
            {
                case "notebook":
                    collider = Box(0f, 0.04f, 0f, 0.36f, 0.08f, 0.46f);
                    kit.Cube(body, 0f, 0.04f, 0f, 0.32f, 0.06f, 0.44f);
                    kit.Cube(Paper, 0.005f, 0.04f, 0f, 0.315f, 0.045f, 0.43f); // page block
                    kit.Cube(Paper, 0.02f, 0.072f, 0.06f, 0.18f, 0.004f, 0.1f); // sketch on the cover
                    // The rings step 0.072 in z from -0.18 to 0.18, six in all, symmetric about
                    // the middle. They sit at x = -0.165, the spine edge of the 0.32 cover.
                    for (int i = 0; i < 6; i++) // spiral rings down the spine
                        kit.Cyl(Dark, -0.165f, 0.04f, -0.18f + i * 0.072f, 0.05f, 0.012f, 0.05f, 90f, 0f, 0f);
                    return true;
                case "photo":
                    collider = Box(0f, 0.02f, 0f, 0.44f, 0.04f, 0.34f);
                    kit.Cube(Paper, 0f, 0.015f, 0f, 0.44f, 0.03f, 0.34f);
                    kit.Cube(body, 0f, 0.031f, 0.04f, 0.38f, 0.004f, 0.18f); // blue sky
                    kit.Cube(new Color(0.95f, 0.85f, 0.65f), 0f, 0.031f, -0.09f, 0.38f, 0.004f, 0.10f); // warm strip
                    kit.Cube(new Color(0.4f, 0.4f, 0.45f), 0.08f, 0.034f, -0.02f, 0.1f, 0.004f, 0.12f); // grey figure
                    return true;
                case "card":
                    collider = Box(0f, 0.02f, 0f, 0.40f, 0.04f, 0.30f);
                    kit.Cube(body, 0f, 0.012f, 0f, 0.40f, 0.024f, 0.30f);
                    // The lines step 0.06 in z from 0.09 to -0.09. (i % 2) shortens every second
                    // line from 0.28 to 0.20.
                    for (int i = 0; i < 4; i++) // text lines
                        kit.Cube(Dark, -0.03f, 0.026f, 0.09f - i * 0.06f, 0.28f - (i % 2) * 0.08f, 0.003f, 0.02f);
                    return true;
                case "map":
                    collider = Box(0f, 0.03f, 0f, 0.46f, 0.06f, 0.34f);
                    // Bands at x = -0.15, 0 and 0.15 rise 0.008 each, from y = 0.015 to 0.031.
                    // They alternate the raw colour with a 25 percent lighter one, and neither
                    // goes through the palette.
                    for (int i = 0; i < 3; i++) // bands low to high
                        kit.Cube(i % 2 == 0 ? color : Color.Lerp(color, Color.white, 0.25f), -0.15f + i * 0.15f, 0.015f + i * 0.008f, 0f, 0.15f, 0.02f, 0.34f);
                    kit.Cube(new Color(0.3f, 0.6f, 0.95f), 0.05f, 0.042f, 0.05f, 0.12f, 0.003f, 0.08f); // river
                    kit.Cube(new Color(0.85f, 0.15f, 0.15f), -0.12f, 0.044f, -0.07f, 0.04f, 0.003f, 0.04f); // mark
                    return true;
                case "scroll":
                    collider = Box(0f, 0.07f, 0f, 0.50f, 0.14f, 0.16f);
                    kit.Cyl(body, 0f, 0.07f, 0f, 0.13f, 0.21f, 0.13f, 0f, 0f, 90f); // rolled paper
                    for (int i = -1; i <= 1; i += 2) // wooden end rods
                        kit.Cyl(Wood, i * 0.23f, 0.07f, 0f, 0.05f, 0.03f, 0.05f, 0f, 0f, 90f);
                    kit.Cube(new Color(0.85f, 0.15f, 0.15f), 0f, 0.07f, 0f, 0.03f, 0.14f, 0.14f); // seal
                    return true;
                case "plaque":
                    collider = Box(0f, 0.025f, 0f, 0.36f, 0.05f, 0.26f);
                    kit.Cube(body, 0f, 0.02f, 0f, 0.36f, 0.04f, 0.26f);
                    kit.Cube(Dark, 0f, 0.042f, 0f, 0.20f, 0.004f, 0.1f); // inscription panel
                    // i % 2 chooses the x sign and i < 2 the z sign, so the nuts land at (±0.15,
                    // ±0.1), the four corners of the inscription panel.
                    for (int i = 0; i < 4; i++) // four mounting nuts
                        kit.Cyl(Metal, (i % 2 == 0 ? -1 : 1) * 0.15f, 0.042f, (i < 2 ? -1 : 1) * 0.1f, 0.025f, 0.005f, 0.025f);
                    return true;
                case "letter":
                    collider = Box(0f, 0.3f, 0f, 0.46f, 0.6f, 0.14f);
                    // The extruded text path needs both a font and non-empty text. Otherwise a
                    // plain slab stands in, the same 0.40 by 0.55 size. The collider is set before
                    // the branch, so it is identical on both paths. The label is made through
                    // Shapes with parent directly, not through kit.
                    if (font != null && !string.IsNullOrEmpty(text))
                        Shapes.ExtrudedLabel(text, parent, new Vector3(0f, 0.3f, 0f), 0.6f, color, Color.Lerp(color, Color.black, 0.4f), 0.1f, font, true);
                    else
                        kit.Cube(body, 0f, 0.3f, 0f, 0.40f, 0.55f, 0.1f);
                    return true;
                case "sign":
                    collider = Box(0f, 0.25f, 0f, 0.50f, 0.50f, 0.12f);
                    kit.Cube(Wood, 0f, 0.27f, 0f, 0.50f, 0.36f, 0.05f);
                    kit.Cube(body, 0f, 0.27f, 0.028f, 0.44f, 0.3f, 0.01f);
                    // The text rows step 0.08 down from y = 0.36 to 0.20. They sit at z = 0.035,
                    // just in front of the body-coloured face at 0.028.
                    for (int i = 0; i < 3; i++) // three text rows
                        kit.Cube(Dark, 0f, 0.36f - i * 0.08f, 0.035f, 0.32f, 0.025f, 0.005f);
                    kit.Cube(Wood, 0f, 0.05f, 0f, 0.3f, 0.1f, 0.12f); // foot
                    return true;
                case "box":
                    collider = Box(0f, 0.13f, 0f, 0.44f, 0.26f, 0.32f);
                    kit.Cube(body, 0f, 0.12f, 0f, 0.44f, 0.24f, 0.32f);
                    // The lid band is a 30 percent darkening of the raw colour. It is slightly
                    // larger than the box, 0.46 against 0.44 wide, so it overhangs at the top.
                    kit.Cube(Color.Lerp(color, Color.black, 0.3f), 0f, 0.245f, 0f, 0.46f, 0.02f, 0.34f); // deeper lid band
                    kit.Cube(Paper, 0f, 0.13f, 0.162f, 0.18f, 0.08f, 0.005f); // address tag
                    return true;
                case "screw_box":
                    collider = Box(0f, 0.15f, 0f, 0.50f, 0.30f, 0.30f);
                    kit.Cube(body, 0f, 0.10f, 0f, 0.50f, 0.20f, 0.28f);
                    kit.Cube(Dark, 0f, 0.20f, 0f, 0.52f, 0.02f, 0.30f); // lid overhang
                    kit.Cube(Dark, 0f, 0.28f, 0f, 0.24f, 0.03f, 0.04f); // lid tab
                    for (int i = -1; i <= 1; i += 2) // tab posts
                        kit.Cube(Dark, i * 0.11f, 0.24f, 0f, 0.03f, 0.08f, 0.04f);
                    // The screw heads step 0.12 in x from -0.18 to 0.18. z alternates 0.08 and
                    // -0.08, zigzagging across the lid.
                    for (int i = 0; i < 4; i++) // screw heads on the lid
                        kit.Cyl(Metal, -0.18f + i * 0.12f, 0.215f, (i % 2 == 0 ? 0.08f : -0.08f), 0.05f, 0.01f, 0.05f);
                    return true;
                case "chest":
                    collider = Box(0f, 0.18f, 0f, 0.56f, 0.36f, 0.36f);
                    kit.Cube(body, 0f, 0.12f, 0f, 0.56f, 0.24f, 0.36f);
                    kit.Cyl(body, 0f, 0.25f, 0f, 0.36f, 0.28f, 0.2f, 0f, 0f, 90f); // curved lid
                    // i of -1 and 1 puts the Gold bands at x = ±0.2. They are 0.37 tall and deep,
                    // slightly over the body and lid, so they show around both.
                    for (int i = -1; i <= 1; i += 2) // brass bands
                        kit.Cube(Gold, i * 0.2f, 0.18f, 0f, 0.04f, 0.37f, 0.37f);
                    kit.Cube(Gold, 0f, 0.2f, 0.19f, 0.1f, 0.12f, 0.03f); // lock plate
                    kit.Cube(Dark, 0f, 0.19f, 0.205f, 0.06f, 0.03f, 0.005f); // keyhole
                    return true;
                case "roll":
                    collider = Box(0f, 0.17f, 0f, 0.36f, 0.34f, 0.2f);
                    kit.Cyl(body, 0f, 0.17f, 0f, 0.32f, 0.08f, 0.32f, 90f, 0f, 0f);
                    for (int i = -1; i <= 1; i += 2) // a few sheets flopping over the end
                        kit.Cyl(Wood, 0f, 0.17f, i * 0.09f, 0.36f, 0.01f, 0.36f, 90f, 0f, 0f);
                    kit.Cyl(Dark, 0f, 0.17f, 0f, 0.08f, 0.1f, 0.08f, 90f, 0f, 0f); // core end
                    return true;
                case "wheel":
                    collider = Box(0f, 0.2f, 0f, 0.40f, 0.40f, 0.16f);
                    kit.Cyl(body, 0f, 0.2f, 0f, 0.40f, 0.07f, 0.40f, 90f, 0f, 0f);
                    kit.Cyl(Metal, 0f, 0.2f, 0f, 0.22f, 0.075f, 0.22f, 90f, 0f, 0f); // filigree rim
                    kit.Cyl(Dark, 0f, 0.2f, 0f, 0.07f, 0.08f, 0.07f, 90f, 0f, 0f); // spindle hole
                    return true;
                case "steering":
                    collider = Box(0f, 0.04f, 0f, 0.42f, 0.08f, 0.42f);
                    kit.Cyl(body, 0f, 0.03f, 0f, 0.4f, 0.025f, 0.4f); // wheel
                    kit.Cyl(Dark, 0f, 0.035f, 0f, 0.3f, 0.026f, 0.3f); // inner pad
                    // Each spoke is one bar through the hub. Turns of 0, 60 and 120 degrees show
                    // six arms evenly spaced at 60 degrees.
                    for (int i = 0; i < 3; i++) // spokes
                        kit.Cube(body, 0f, 0.04f, 0f, 0.36f, 0.02f, 0.04f, 0f, i * 60f, 0f);
                    kit.Cyl(body, 0f, 0.05f, 0f, 0.1f, 0.03f, 0.1f); // hub
                    return true;
                case "remote":
                    collider = Box(0f, 0.03f, 0f, 0.18f, 0.06f, 0.32f);
                    kit.Cube(body, 0f, 0.025f, 0f, 0.16f, 0.05f, 0.30f);
                    kit.Cyl(new Color(1f, 0.3f, 0.3f), 0f, 0.055f, 0.07f, 0.06f, 0.01f, 0.06f); // home button
                    // (i % 2) picks x = ±0.035 and i / 2 picks the rows at z = -0.03 and -0.09,
                    // giving a 2 by 2 key block below the home button.
                    for (int i = 0; i < 4; i++) // grid keys
                        kit.Cube(Dark, (i % 2 == 0 ? -1 : 1) * 0.035f, 0.053f, -0.03f - (i / 2) * 0.06f, 0.04f, 0.01f, 0.04f);
                    kit.Cyl(Dark, 0.05f, 0.1f, 0.13f, 0.015f, 0.06f, 0.015f); // antenna stub
                    return true;
                case "trolley":
                    collider = Box(0f, 0.2f, 0f, 0.42f, 0.40f, 0.64f);
                    kit.Cube(body, 0f, 0.2f, 0.05f, 0.4f, 0.12f, 0.44f); // basket
                    kit.Cyl(Dark, 0f, 0.1f, 0.28f, 0.2f, 0.04f, 0.2f, 0f, 0f, 90f); // handle bar
                    // i of -1 and 1 gives each side a rail at x = ±0.16, tilted -25 degrees on the
                    // first axis, plus an upright leg.
                    for (int i = -1; i <= 1; i += 2) // frame rails and legs
                    {
                        kit.Cube(Metal, i * 0.16f, 0.3f, -0.2f, 0.03f, 0.03f, 0.36f, -25f, 0f, 0f);
                        kit.Cube(Metal, i * 0.16f, 0.07f, -0.1f, 0.03f, 0.14f, 0.03f);
                    }
                    return true;
                case "scale":
                    collider = Box(0f, 0.12f, 0f, 0.34f, 0.24f, 0.30f);
                    kit.Cube(body, 0f, 0.07f, 0f, 0.30f, 0.14f, 0.26f); // base
                    kit.Cyl(Paper, 0f, 0.09f, 0.131f, 0.15f, 0.005f, 0.15f, 90f, 0f, 0f); // reading face
                    kit.Cube(new Color(0.85f, 0.15f, 0.15f), 0f, 0.11f, 0.135f, 0.01f, 0.06f, 0.004f); // pointer
                    kit.Cyl(Metal, 0f, 0.17f, 0f, 0.3f, 0.02f, 0.3f); // weigh platform
                    return true;
                case "bag":
                    collider = Box(0f, 0.17f, 0f, 0.36f, 0.34f, 0.14f);
                    kit.Cube(body, 0f, 0.15f, 0f, 0.34f, 0.30f, 0.12f);
                    // The bag's handle posts and bar use a 30 percent darkening of the raw colour.
                    // The posts at x = ±0.08 sit under the 0.19 bar's ends.
                    for (int i = -1; i <= 1; i += 2) // handle posts
                        kit.Cube(Color.Lerp(color, Color.black, 0.3f), i * 0.08f, 0.34f, 0f, 0.03f, 0.1f, 0.03f);
                    kit.Cube(Color.Lerp(color, Color.black, 0.3f), 0f, 0.39f, 0f, 0.19f, 0.03f, 0.03f); // handle bar
                    return true;
                case "purse":
                    collider = Box(0f, 0.08f, 0f, 0.24f, 0.16f, 0.08f);
                    kit.Cube(body, 0f, 0.07f, 0f, 0.22f, 0.13f, 0.07f);
                    for (int i = -1; i <= 1; i += 2) // clasp knobs on top
                        kit.Cyl(Gold, i * 0.04f, 0.15f, 0f, 0.03f, 0.02f, 0.03f);
                    return true;
                case "cloth":
                    collider = Box(0f, 0.02f, 0f, 0.36f, 0.04f, 0.36f);
                    kit.Cube(body, 0f, 0.012f, 0f, 0.34f, 0.024f, 0.34f, 0f, 20f, 0f);
                    kit.Cube(Color.Lerp(color, Color.white, 0.4f), 0.08f, 0.03f, 0.05f, 0.16f, 0.015f, 0.18f, 0f, 35f, 0f); // dust streak
                    return true;
                case "bowl":
                    collider = Box(0f, 0.07f, 0f, 0.30f, 0.14f, 0.30f);
                    kit.Sphere(new Color(0.55f, 0.5f, 0.45f), 0f, 0.07f, 0f, 0.30f, 0.14f, 0.30f); // shadow under the rim
                    kit.Cyl(body, 0f, 0.13f, 0f, 0.22f, 0.01f, 0.22f); // light fill
                    return true;
                case "can":
                    collider = Box(0f, 0.12f, 0f, 0.24f, 0.24f, 0.24f);
                    kit.Cyl(Metal, 0f, 0.1f, 0f, 0.22f, 0.1f, 0.22f);
                    kit.Cyl(body, 0f, 0.1f, 0f, 0.225f, 0.06f, 0.225f); // label band
                    kit.Cyl(body, 0f, 0.205f, 0f, 0.20f, 0.01f, 0.20f); // lid with pull tab
                    kit.Cube(Dark, 0f, 0.24f, 0f, 0.20f, 0.01f, 0.02f);
                    return true;
                case "cup":
                    collider = Box(0f, 0.08f, 0f, 0.20f, 0.16f, 0.16f);
                    kit.Cyl(Paper, 0f, 0.07f, 0f, 0.14f, 0.07f, 0.14f); // paper cup
                    kit.Cube(body, 0f, 0.08f, 0.072f, 0.08f, 0.06f, 0.005f); // label
                    kit.Cube(new Color(0.85f, 0.15f, 0.15f), 0f, 0.08f, 0.074f, 0.08f, 0.012f, 0.005f); // red stripe
                    kit.Cube(Paper, 0.09f, 0.07f, 0f, 0.03f, 0.08f, 0.02f); // postcard peeking out the side
                    return true;
                case "bone":
                    collider = Box(0f, 0.06f, 0f, 0.50f, 0.12f, 0.16f);
                    kit.Cyl(body, 0f, 0.06f, 0f, 0.07f, 0.18f, 0.07f, 0f, 0f, 90f); // shaft
                    // The two loops give four knuckles at (±0.2, ±0.04). That is a pair at each
                    // end of the shaft, 0.08 apart in z.
                    for (int i = -1; i <= 1; i += 2) // knuckles at both ends, small in Z
                        for (int j = -1; j <= 1; j += 2)
                            kit.Sphere(body, i * 0.2f, 0.06f, j * 0.04f, 0.1f, 0.1f, 0.1f);
                    return true;
                case "slab":
                    collider = Box(0f, 0.04f, 0f, 0.42f, 0.08f, 0.32f);
                    kit.Cube(new Color(0.7f, 0.66f, 0.6f), 0f, 0.04f, 0f, 0.42f, 0.08f, 0.32f); // blank stone
                    kit.Cube(body, 0f, 0.082f, 0f, 0.04f, 0.004f, 0.22f); // incised line
                    // For each of five rows at z = -0.08 to 0.08, side of -1 and 1 draws a bar at
                    // x = ±0.05 turned ±30 degrees. Each pair forms one chevron on the fixed grey
                    // stone.
                    for (int i = 0; i < 5; i++) // rows of chevrons
                        for (int side = -1; side <= 1; side += 2)
                            kit.Cube(body, side * 0.05f, 0.082f, -0.08f + i * 0.04f, 0.08f, 0.004f, 0.015f, 0f, side * 30f, 0f);
                    return true;
                case "flint":
                    collider = Box(0f, 0.03f, 0f, 0.16f, 0.06f, 0.24f);
                    kit.Cube(body, 0f, 0.025f, 0f, 0.12f, 0.04f, 0.16f, 0f, 45f, 0f); // jagged blade
                    kit.Cube(body, 0f, 0.025f, 0.08f, 0.06f, 0.035f, 0.08f, 0f, 45f, 0f); // buried core end
                    return true;
                case "shell":
                    collider = Box(0f, 0.06f, 0f, 0.26f, 0.12f, 0.24f);
                    kit.Sphere(body, 0f, 0.05f, 0f, 0.24f, 0.1f, 0.2f); // half-buried
                    for (int i = 0; i < 5; i++) // ribs fanning over the top
                        kit.Cube(Color.Lerp(color, Color.white, 0.4f), -0.08f + i * 0.04f, 0.09f, 0f, 0.012f, 0.02f, 0.16f, 0f, -20f + i * 10f, 0f);
                    return true;
                case "egg":
                    collider = Box(0f, 0.08f, 0f, 0.24f, 0.16f, 0.24f);
                    // The spheres sit at x = -0.06, 0 and 0.06 with z at 0, 0.05 and 0. The
                    // slightly darker egg above them is centred at y = 0.09.
                    for (int i = 0; i < 3; i++)
                        kit.Sphere(body, (i - 1) * 0.06f, 0.05f, (i % 2) * 0.05f, 0.14f, 0.1f, 0.12f); // pooled weight shadows
                    kit.Sphere(Color.Lerp(color, Color.black, 0.1f), 0f, 0.09f, 0f, 0.1f, 0.08f, 0.1f);
                    return true;
                case "stopwatch":
                    collider = Box(0f, 0.04f, 0f, 0.22f, 0.08f, 0.28f);
                    kit.Cyl(body, 0f, 0.03f, 0f, 0.2f, 0.03f, 0.2f, 0f, 0f, 0f); // pocket watch
                    kit.Cyl(Paper, 0f, 0.062f, 0f, 0.16f, 0.004f, 0.16f, 0f, 0f, 0f); // cream dial
                    kit.Cube(Dark, 0f, 0.066f, 0.03f, 0.01f, 0.004f, 0.07f, 0f, 0f, 0f); // hand
                    kit.Cyl(Metal, 0f, 0.03f, 0.12f, 0.05f, 0.025f, 0.05f, 90f, 0f, 0f); // stem and crown
                    return true;
                case "cones":
                    collider = Box(0f, 0.17f, 0f, 0.30f, 0.34f, 0.30f);
                    kit.Cube(Dark, 0f, 0.01f, 0f, 0.3f, 0.02f, 0.3f); // safety base
                    // The rings shrink 0.06 and rise 0.09 per step, from 0.24 at y = 0.07 to 0.12
                    // at 0.25. They alternate the raw colour with white.
                    for (int i = 0; i < 3; i++) // stacked torsos shrinking upwards
                        kit.Cyl(i % 2 == 0 ? color : Color.white, 0f, 0.07f + i * 0.09f, 0f, 0.24f - i * 0.06f, 0.05f, 0.24f - i * 0.06f);
                    return true;
                case "cube":
                    collider = Box(0f, 0.15f, 0f, 0.30f, 0.30f, 0.30f);
                    // small cubes whose corners poke out to each side
                    var cubeColors = new[] { color, new Color(1f, 0.85f, 0.2f), new Color(0.2f, 0.6f, 1f), new Color(0.3f, 0.8f, 0.35f) };
                    // x follows i % 2, y follows (i / 2) % 2 and z follows i < 4, covering all
                    // eight corners. Cubes 0.145 wide, centred ±0.075 from the middle, span
                    // -0.1475 to 0.1475, inside the 0.30 collider. The colour index (i + i / 4) %
                    // 4 gives 0, 1, 2, 3 for the first four and 1, 2, 3, 0 for the rest.
                    for (int i = 0; i < 8; i++)
                        kit.Cube(cubeColors[(i + i / 4) % cubeColors.Length], (i % 2 == 0 ? -1 : 1) * 0.075f, 0.075f + (i / 2 % 2) * 0.15f, (i < 4 ? -1 : 1) * 0.075f, 0.145f, 0.145f, 0.145f);
                    return true;
                case "flag":
                    collider = Box(0f, 0.03f, 0f, 0.70f, 0.06f, 0.30f);
                    kit.Cyl(Wood, 0f, 0.025f, 0f, 0.03f, 0.35f, 0.03f, 0f, 0f, 90f); // pole
                    // Unity's Color.grayscale weighs r, g and b by 0.299, 0.587 and 0.114. Black
                    // or a deep navy (0, 0, 0.5), at about 0.057, takes the checkered branch. Pure
                    // red, at 0.299, gets the plain banner.
                    if (color.grayscale < 0.2f) // black letterbox between white rectangles
                        for (int i = 0; i < 8; i++)
                            kit.Cube((i + i / 4) % 2 == 0 ? Dark : Color.white, 0.06f + i % 4 * 0.06f, 0.035f, -0.03f + i / 4 * 0.06f, 0.06f, 0.006f, 0.06f);
                    else
                        kit.Cube(body, 0.15f, 0.035f, 0f, 0.26f, 0.006f, 0.18f); // flowing banner
                    return true;
                case "balloon":
                    collider = Box(0f, 0.25f, 0f, 0.34f, 0.50f, 0.34f);
                    kit.Sphere(body, 0f, 0.32f, 0f, 0.32f, 0.38f, 0.32f);
                    kit.Cube(Dark, 0f, 0.07f, 0f, 0.01f, 0.14f, 0.01f); // string
                    kit.Cube(Dark, 0f, 0.01f, 0f, 0.1f, 0.02f, 0.1f); // weight tag
                    return true;
                case "plush":
                    collider = Box(0f, 0.15f, 0f, 0.26f, 0.30f, 0.34f);
                    kit.Sphere(body, 0f, 0.1f, -0.03f, 0.22f, 0.2f, 0.28f); // back squashes forward
                    kit.Sphere(body, 0f, 0.22f, 0.1f, 0.18f, 0.17f, 0.17f); // head leaning in
                    kit.Sphere(Dark, 0f, 0.21f, 0.19f, 0.05f, 0.04f, 0.04f); // nose
                    for (int side = -1; side <= 1; side += 2) // ears and eyes
                    {
                        kit.Sphere(Color.Lerp(color, Color.black, 0.3f), side * 0.08f, 0.24f, 0.08f, 0.06f, 0.12f, 0.04f);
                        kit.Sphere(Dark, side * 0.04f, 0.25f, 0.18f, 0.025f, 0.025f, 0.02f);
                    }
                    return true;
                case "cushion":
                    collider = Box(0f, 0.07f, 0f, 0.46f, 0.14f, 0.46f);
                    kit.Cube(body, 0f, 0.06f, 0f, 0.42f, 0.10f, 0.42f);
                    kit.Sphere(body, 0f, 0.09f, 0f, 0.44f, 0.08f, 0.44f); // bulging top
                    kit.Cyl(Color.Lerp(color, Color.white, 0.5f), 0f, 0.13f, 0f, 0.04f, 0.01f, 0.04f); // centre button
                    return true;
                case "whistle":
                    collider = Box(0f, 0.09f, 0f, 0.36f, 0.18f, 0.36f);
                    kit.Cyl(body, 0f, 0.09f, 0f, 0.16f, 0.09f, 0.16f, 0f, 0f, 90f); // hard tube
                    kit.Cube(body, 0.14f, 0.12f, 0f, 0.14f, 0.05f, 0.08f); // side chamber
                    kit.Cyl(Dark, 0.02f, 0.18f, 0f, 0.05f, 0.004f, 0.05f); // dark vent hole
                    kit.Cyl(new Color(0.85f, 0.18f, 0.22f), -0.08f, 0.01f, 0f, 0.3f, 0.01f, 0.3f); // lanyard loop
                    return true;
                case "flute":
                    collider = Box(0f, 0.03f, 0f, 0.50f, 0.06f, 0.08f);
                    kit.Cyl(body, 0f, 0.03f, 0f, 0.05f, 0.24f, 0.05f, 0f, 0f, 90f); // long tube
                    for (int i = 0; i < 6; i++) // key pads
                        kit.Cyl(Dark, -0.10f + i * 0.04f, 0.056f, 0f, 0.015f, 0.004f, 0.015f);
                    return true;
                case "spyglass":
                    collider = Box(0f, 0.05f, 0f, 0.56f, 0.10f, 0.10f);
                    kit.Cyl(body, -0.12f, 0.05f, 0f, 0.09f, 0.14f, 0.09f, 0f, 0f, 90f); // large eye end
                    kit.Cyl(Gold, 0.1f, 0.05f, 0f, 0.07f, 0.1f, 0.07f, 0f, 0f, 90f); // middle tube
                    kit.Cyl(Gold, 0.24f, 0.05f, 0f, 0.055f, 0.05f, 0.055f, 0f, 0f, 90f); // small end
                    return true;
                case "stick":
                    collider = Box(0f, 0.03f, 0f, 0.30f, 0.06f, 0.06f);
                    kit.Cyl(body, 0f, 0.025f, 0f, 0.045f, 0.13f, 0.045f, 0f, 0f, 90f); // round shaft
                    return true;
                case "oar":
                    collider = Box(0f, 0.04f, 0f, 0.30f, 0.08f, 1.40f);
                    kit.Cyl(body, 0f, 0.035f, -0.15f, 0.05f, 0.50f, 0.05f, 90f, 0f, 0f); // long loom
                    kit.Cube(body, 0f, 0.03f, 0.5f, 0.24f, 0.03f, 0.40f); // paddle blade
                    return true;
                case "disc":
                    collider = Box(0f, 0.03f, 0f, 0.42f, 0.06f, 0.42f);
                    kit.Cyl(body, 0f, 0.02f, 0f, 0.42f, 0.02f, 0.42f); // disc body
                    var discColors = new[] { new Color(0.9f, 0.2f, 0.2f), new Color(1f, 0.55f, 0.1f), new Color(1f, 0.9f, 0.2f), new Color(0.3f, 0.8f, 0.3f), new Color(0.2f, 0.5f, 1f), new Color(0.6f, 0.3f, 0.9f) };
                    // Every channel must exceed 0.9, so (1, 1, 1) gets the rainbow, but (0.95,
                    // 0.95, 0.85) gets the printed centre. In the rainbow, six strips 0.38 long
                    // through the centre, turned in 30-degree steps, show twelve rays.
                    if (color.r > 0.9f && color.g > 0.9f && color.b > 0.9f) // white disc = rainbow inlay
                        for (int i = 0; i < 6; i++)
                            kit.Cube(discColors[i], 0f, 0.042f, 0f, 0.07f, 0.004f, 0.38f, 0f, i * 30f, 0f);
                    else
                        kit.Cyl(Color.Lerp(color, Color.black, 0.2f), 0f, 0.042f, 0f, 0.3f, 0.004f, 0.3f); // centre printing
                    return true;
                case "lamp":
                    collider = Box(0f, 0.17f, 0f, 0.24f, 0.34f, 0.24f);
                    kit.Cyl(Dark, 0f, 0.02f, 0f, 0.22f, 0.02f, 0.22f); // weighted base
                    kit.Cyl(palette.Get(color, true), 0f, 0.15f, 0f, 0.18f, 0.11f, 0.18f); // glowing cone shade
                    kit.Cyl(Dark, 0f, 0.28f, 0f, 0.2f, 0.02f, 0.2f); // clip
                    kit.Cube(Dark, 0f, 0.33f, 0f, 0.12f, 0.02f, 0.02f); // neck arm
                    return true;
                case "helmet":
                    collider = Box(0f, 0.12f, 0f, 0.34f, 0.24f, 0.38f);
                    kit.Sphere(body, 0f, 0.08f, 0f, 0.32f, 0.3f, 0.36f);
                    // The studs fall at x = -0.08, 0 and 0.08, with z at 0.06, -0.04 and 0.06.
                    // Each is turned (90, 45, 0).
                    for (int i = 0; i < 3; i++) // cheek studs
                        kit.Cube(Gold, (i - 1) * 0.08f, 0.2f, 0.06f - (i % 2) * 0.1f, 0.05f, 0.05f, 0.01f, 90f, 45f, 0f);
                    return true;
                case "magnet":
                    collider = Box(0f, 0.04f, 0f, 0.34f, 0.08f, 0.32f);
                    kit.Cube(body, 0f, 0.04f, -0.1f, 0.34f, 0.08f, 0.10f); // yoke base strip
                    // i of -1 and 1 places each pole at x = ±0.12. A body block runs forward from
                    // the base strip, capped with a Metal face at z = 0.16.
                    for (int i = -1; i <= 1; i += 2) // the two field pucks at the ends
                    {
                        kit.Cube(body, i * 0.12f, 0.04f, 0.04f, 0.1f, 0.08f, 0.2f);
                        kit.Cube(Metal, i * 0.12f, 0.04f, 0.16f, 0.1f, 0.08f, 0.05f);
                    }
                    return true;
                case "hats":
                    collider = Box(0f, 0.15f, 0f, 0.40f, 0.30f, 0.40f);
                    kit.Cyl(body, 0f, 0.015f, 0f, 0.40f, 0.015f, 0.40f); // straw brim
                    kit.Cyl(body, 0f, 0.10f, 0f, 0.24f, 0.09f, 0.24f); // crown stack
                    kit.Cyl(new Color(0.3f, 0.45f, 0.85f), 0f, 0.2f, 0f, 0.20f, 0.01f, 0.20f); // band
                    kit.Cyl(new Color(0.3f, 0.45f, 0.85f), 0f, 0.25f, 0f, 0.12f, 0.05f, 0.12f); // top cone
                    return true;
                case "weathervane":
                    collider = Box(0f, 0.25f, 0f, 0.40f, 0.50f, 0.16f);
                    kit.Cyl(Dark, 0f, 0.02f, 0f, 0.16f, 0.02f, 0.16f); // base
                    kit.Cyl(Dark, 0f, 0.20f, 0f, 0.02f, 0.18f, 0.02f); // upright post
                    kit.Cube(body, 0f, 0.40f, 0f, 0.26f, 0.12f, 0.02f); // moving arrow body
                    kit.Cube(body, 0.11f, 0.48f, 0f, 0.07f, 0.09f, 0.02f); // arrow head
                    kit.Cube(new Color(0.85f, 0.15f, 0.15f), 0.13f, 0.54f, 0f, 0.04f, 0.04f, 0.02f); // red tip spearhead
                    kit.Cube(body, -0.14f, 0.47f, 0f, 0.06f, 0.14f, 0.02f, 0f, 0f, 25f); // vertical stabilizer fin
                    return true;
                case "leaf":
                    collider = Box(0f, 0.02f, 0f, 0.30f, 0.04f, 0.30f);
                    kit.Cube(body, 0f, 0.012f, 0f, 0.20f, 0.016f, 0.20f, 0f, 45f, 0f); // blade
                    kit.Cube(body, 0f, 0.012f, 0.06f, 0.12f, 0.016f, 0.12f, 0f, 45f, 0f); // lobe
                    kit.Cube(Color.Lerp(color, Color.black, 0.35f), 0f, 0.022f, 0f, 0.015f, 0.004f, 0.3f); // midrib
                    return true;
                case "canvas":
                    collider = Box(0f, 0.25f, 0f, 0.50f, 0.50f, 0.10f);
                    kit.Cube(Wood, 0f, 0.25f, -0.02f, 0.50f, 0.50f, 0.04f); // frame behind
                    kit.Cube(body, 0f, 0.25f, 0.005f, 0.46f, 0.46f, 0.02f); // blank canvas standing in front
                    kit.Cube(Wood, 0f, 0.03f, 0f, 0.3f, 0.06f, 0.10f); // kick brace foot
                    return true;
                case "stand":
                    collider = Box(0f, 0.04f, 0f, 0.40f, 0.08f, 0.60f);
                    kit.Cyl(body, 0f, 0.02f, -0.05f, 0.03f, 0.25f, 0.03f, 90f, 0f, 0f); // dowel axle
                    kit.Cube(body, 0f, 0.035f, 0.22f, 0.38f, 0.02f, 0.26f); // bottom wooden bar
                    // i of -1 and 1 spreads the stay arms to x = ±0.08 at z = -0.3, turned ±25
                    // degrees so they splay apart.
                    for (int i = -1; i <= 1; i += 2) // stay arms
                        kit.Cube(body, i * 0.08f, 0.02f, -0.3f, 0.02f, 0.02f, 0.2f, 0f, i * 25f, 0f);
                    return true;
                case "key":
                    collider = Box(0f, 0.03f, 0f, 0.36f, 0.06f, 0.14f);
                    kit.Cyl(body, -0.12f, 0.02f, 0f, 0.12f, 0.015f, 0.12f); // bow ring
                    kit.Cube(body, 0.05f, 0.02f, 0f, 0.22f, 0.03f, 0.03f); // shaft and tube
                    kit.Cube(body, 0.14f, 0.02f, -0.03f, 0.03f, 0.03f, 0.05f); // notched bit
                    kit.Cube(body, 0.09f, 0.02f, -0.03f, 0.03f, 0.03f, 0.04f, 0f, 0f, 0f);
                    return true;
                case "mirror":
                    collider = Box(0f, 0.03f, 0f, 0.26f, 0.06f, 0.44f);
                    kit.Cyl(body, 0f, 0.02f, 0.08f, 0.24f, 0.02f, 0.24f); // round silver foot
                    kit.Cyl(palette.Get(new Color(0.85f, 0.95f, 1f), true), 0f, 0.042f, 0.08f, 0.20f, 0.004f, 0.20f); // glass disc
                    kit.Cube(body, 0f, 0.02f, -0.12f, 0.05f, 0.03f, 0.20f); // slim handle
                    return true;
                default:
                    // Names not handled here start down the batch chain with the same kit. text
                    // and font are not passed on, so only this method's own cases can use them.
                    return BuildMore(model, kit, color, palette, out collider);
            }
        }

        /// <summary>
        /// This wraps Unity's Bounds constructor, which takes a centre and a full size, so the
        /// extents are half of w, h and d. For example, Box(0, 0.04, 0, 0.36, 0.08, 0.46) spans y
        /// from 0 to 0.08 and x from -0.18 to 0.18.
        /// </summary>
        static Bounds Box(float x, float y, float z, float w, float h, float d)
        {
            return new Bounds(new Vector3(x, y, z), new Vector3(w, h, d));
        }

        /// <summary>
        /// The blank lines split the names into five blocks, in the same order as Build and the
        /// four batches after it. Each name in a block has a case in the method of the same
        /// position. The array is public and readonly, so the reference is fixed while its entries
        /// can still be assigned.
        /// </summary>
        public static readonly string[] Known = {
            "notebook", "photo", "card", "map", "scroll", "plaque", "letter", "sign", "box",
            "screw_box", "chest", "roll", "wheel", "steering", "remote", "trolley", "scale",
            "bag", "purse", "cloth", "bowl", "can", "cup", "bone", "slab", "flint", "shell",
            "egg", "stopwatch", "cones", "cube", "flag", "balloon", "plush", "cushion",
            "whistle", "flute", "spyglass", "stick", "oar", "disc", "lamp", "helmet",
            "magnet", "hats", "weathervane", "leaf", "canvas", "stand", "key", "mirror",

            "peel", "jug", "bell", "propeller", "battery", "weight", "camera", "antenna",
            "chalk", "bucket", "buoy", "storybook", "envelope", "calendar", "ice_cubes",
            "seeds", "air_tank", "jar", "rock", "scarab", "wreath", "stone_block", "mask",
            "castle_model", "quill", "bottle", "paper_lantern", "butterfly", "chessboard",
            "tile", "button_box", "paper_boat", "stencil", "violin_string", "cymbal",
            "sheet_music", "harmonica", "cable", "alarm_clock", "bookmark", "license_plate",
            "ball", "flower_pot", "baskets",

            "hourglass", "planet_model", "globe", "patch", "wax_seal", "rope_coil", "umbrella",
            "palette", "paint_tube", "paper_star", "trumpet", "piano_key", "rain_boots",
            "bouquet", "bread_basket", "pine_cones", "coins",

            "windsock", "suitcase", "cooler", "gear", "solar_panel", "dome", "coal_shovel",
            "bulb", "thermometer", "ballet_shoe", "music_box", "recorder", "statuette",
            "small_sundial",

            "microphone", "piggy_bank", "lemons", "toy_robot", "chess_piece", "tablet",
            "toy_phone", "glasses", "pencil", "bike_helmet", "chef_hat", "spoon", "pot", "soap",
            "toothbrush", "tripod", "trophy",
        };
    }
}
