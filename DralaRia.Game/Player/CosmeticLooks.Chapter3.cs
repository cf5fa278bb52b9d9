/*
 * Builds cosmetic item models out of cubes, cylinders and spheres for a list of prize ids, and
 * gives the shirt colour for another list of ids. Both methods take part in chains. Each one
 * checks the id against its own cases and, if the id is not one of them, returns whatever the next
 * method in its chain returns (BuildPrizeChapter4 or BodyColoursThirdRing). Shared colours such as
 * Ink, Cream, Felt, Leather, RainbowBands, HiVis and Navy come from the other parts of the partial
 * class. Any part that the comments call glowing gets its colour from palette.Get(..., true).
 */
using DralaRia.Game.Player;
using DralaRia.Game.World;
using UnityEngine;
namespace DralaRia.Game.Player
{
    public static partial class CosmeticLooks
    {
        /// <summary>Headgear, neckwear, body gear and footwear for the chapter-3
        /// prizes. Hands ids it doesn't own on to the next set.</summary>
        private static bool BuildPrizeChapter3(string look, Kit k, GreyboxPalette palette)
        {
            // C# switches on strings by exact, case-sensitive match. An id that differs only in
            // case does not match any case here and drops to default, which passes it down the
            // chain.
            switch (look)
            {
                // ---------------------------------------- headgear
                case "engineering_cap":
                    // PeakCap builds the cap itself, using the first colour and the second colour.
                    // The lines after it only add the markings.
                    PeakCap(k, new Color(1f, 0.75f, 0.15f), new Color(0.2f, 0.3f, 0.5f));
                    // For i = 0 and 1 the last angle is 45° and then 135°, so the two thin Ink
                    // bars cross each other and form an X on the front of the cap.
                    for (int i = 0; i < 2; i++) k.Cube(Ink, 0f, 0.24f, 0.29f, 0.14f, 0.015f, 0.01f, 0f, 0f, i * 90f + 45f);
                    return true;
                case "wide_brim_hat":
                    k.Cyl(Straw, 0f, 0.2f, 0f, 1.1f, 0.015f, 1.1f, 0f, 0f, 0f);          // the brim, a wide flat disc
                    k.Cyl(Straw, 0f, 0.3f, 0f, 0.54f, 0.1f, 0.54f, 0f, 0f, 0f);          // a low round crown
                    // The welt's radius of 0.55 is slightly larger than the crown's 0.54, and its
                    // height of 0.23 lies between the brim at 0.2 and the crown at 0.3. This lets
                    // it show as a coloured ring around the base of the crown.
                    k.Cyl(new Color(0.85f, 0.35f, 0.25f), 0f, 0.23f, 0f, 0.55f, 0.03f, 0.55f, 0f, 0f, 0f); // the welt binding brim to crown
                    return true;
                case "train_driver_cap":
                    k.Cyl(new Color(0.25f, 0.35f, 0.6f), 0f, 0.24f, -0.01f, 0.64f, 0.08f, 0.64f, 0f, 0f, 0f);
                    // The four Cream stripes sit at y = 0.19, 0.23, 0.27 and 0.31. Their radius of
                    // 0.645 is a little larger than the band's 0.64, so they show on top of the
                    // band and are not hidden inside it.
                    for (int i = 0; i < 4; i++) k.Cyl(Cream, 0f, 0.19f + i * 0.04f, -0.01f, 0.645f, 0.006f, 0.645f, 0f, 0f, 0f);
                    k.Cube(new Color(0.25f, 0.35f, 0.6f), 0f, 0.15f, 0.3f, 0.38f, 0.03f, 0.16f, -10f, 0f, 0f); // the peak
                    return true;
                case "lamp_helmet":                // mining hat with a headlamp
                    k.Sphere(new Color(0.95f, 0.75f, 0.15f), 0f, 0.13f, 0f, 0.7f, 0.46f, 0.7f);
                    k.Cyl(new Color(0.95f, 0.75f, 0.15f), 0f, 0.1f, 0f, 0.78f, 0.015f, 0.78f, 0f, 0f, 0f);
                    k.Cyl(Ink, 0f, 0.26f, 0.31f, 0.14f, 0.04f, 0.14f, 90f, 0f, 0f);       // the lamp housing at the brim
                    // The lens is at z = 0.35, slightly in front of the housing at 0.31, so its
                    // face shows at the front of the lamp. Its colour comes from palette.Get with
                    // true, which is the same call used for every part the comments call glowing.
                    k.Cyl(palette.Get(new Color(1f, 0.95f, 0.7f), true), 0f, 0.26f, 0.35f, 0.11f, 0.005f, 0.11f, 90f, 0f, 0f);
                    return true;
                case "artist_beret":
                case "poet_beret":
                    // One case block serves two ids. The crown colour is chosen by comparing look
                    // directly, so any id that reaches this block and is not "artist_beret" gets
                    // the poet's blue.
                    Color beret = look == "artist_beret" ? new Color(0.75f, 0.15f, 0.2f) : new Color(0.15f, 0.2f, 0.4f);
                    k.Sphere(beret, 0.04f, 0.24f, 0f, 0.72f, 0.16f, 0.7f);               // soft round crown flopped to one side
                    k.Cyl(beret, 0f, 0.2f, 0f, 0.58f, 0.03f, 0.58f, 0f, 0f, 0f);
                    k.Cyl(beret, 0.04f, 0.33f, 0f, 0.04f, 0.03f, 0.04f, 0f, 0f, 0f);
                    // Only the poet's beret gets the quill. Both ids share the crown, the band and
                    // the small top nub above, and both return true.
                    if (look == "poet_beret")
                        k.Cube(Cream, -0.3f, 0.26f, 0f, 0.02f, 0.2f, 0.06f, 0f, 0f, 20f); // a quill along the brim
                    return true;
                case "florentine_hat":              // Renaissance cap with a plume
                    k.Cyl(new Color(0.55f, 0.12f, 0.15f), 0f, 0.22f, 0f, 0.7f, 0.06f, 0.7f, 0f, 0f, 0f);
                    k.Sphere(new Color(0.55f, 0.12f, 0.15f), 0f, 0.32f, -0.04f, 0.6f, 0.2f, 0.62f);
                    k.Cube(new Color(1f, 0.8f, 0.25f), 0.24f, 0.36f, 0.05f, 0.04f, 0.3f, 0.04f, 0f, 0f, -25f); // the plume sweeping back
                    return true;
                case "olive_crown":                // Greek sports wreath
                    for (int i = 0; i < 14; i++)
                    {
                        // 360f / 14 is float division, so each step is about 25.71°. Leaf 0 gets
                        // angle 0, leaf 7 gets 180°, and the result is turned into radians for Sin
                        // and Cos.
                        float a = i * (360f / 14) * Mathf.Deg2Rad;
                        // Leaf 0 lands at (0, 0.13, 0.31), which is the front. Leaf 7 lands at (0,
                        // 0.13, -0.31), which is the back. The same angle, given in degrees, is
                        // also passed as the leaf's y-rotation, so each leaf turns to follow the
                        // ring. The 30° tilt is the same for every leaf.
                        k.Cube(new Color(0.4f, 0.55f, 0.3f), Mathf.Sin(a) * 0.31f, 0.13f, Mathf.Cos(a) * 0.31f,
                            0.06f, 0.025f, 0.12f, 30f, i * (360f / 14), 0f);             // leaves fanned round the brow
                    }
                    k.Cyl(new Color(0.55f, 0.45f, 0.25f), 0f, 0.12f, 0f, 0.63f, 0.008f, 0.63f, 0f, 0f, 0f);
                    return true;
                case "astronaut_cap":
                    PeakCap(k, Color.white, new Color(0.15f, 0.25f, 0.55f));
                    k.Cyl(new Color(0.15f, 0.25f, 0.55f), 0f, 0.26f, 0.285f, 0.12f, 0.01f, 0.12f, 70f, 0f, 0f); // the badge on the front
                    k.Cube(new Color(0.9f, 0.2f, 0.2f), 0f, 0.27f, 0.29f, 0.1f, 0.012f, 0.012f, 0f, 0f, 20f);
                    return true;
                case "cabin_boy_cap":              // sailor cap with a pom
                    k.Sphere(new Color(0.2f, 0.25f, 0.45f), 0f, 0.22f, -0.02f, 0.64f, 0.26f, 0.64f);
                    k.Cyl(Cream, 0f, 0.15f, 0f, 0.63f, 0.025f, 0.63f, 0f, 0f, 0f);        // the band
                    k.Sphere(new Color(0.85f, 0.2f, 0.2f), 0f, 0.36f, -0.02f, 0.1f, 0.08f, 0.1f);
                    return true;
                case "mountaineer_hat":
                    k.Sphere(new Color(0.85f, 0.3f, 0.25f), 0f, 0.18f, 0f, 0.68f, 0.4f, 0.68f);
                    for (int i = 0; i < 3; i++)
                        k.Cyl(i % 2 == 0 ? Cream : new Color(0.25f, 0.45f, 0.75f), 0f, 0.1f + i * 0.05f, 0f,
                            0.69f - i * 0.02f, 0.02f, 0.69f - i * 0.02f, 0f, 0f, 0f);     // fleece colour-banding
                    k.Sphere(Cream, 0f, 0.4f, 0f, 0.16f, 0.16f, 0.16f);                  // a pom
                    return true;
                case "navigation_cap":
                    PeakCap(k, Cream, Ink);
                    k.Cyl(palette.Get(new Color(1f, 0.8f, 0.25f), true), 0f, 0.23f, 0.3f, 0.09f, 0.008f, 0.09f, 75f, 0f, 0f); // the crown star
                    // The z-angles 0°, 45°, 90° and 135° put four bars through the star's centre,
                    // which gives eight rays in all.
                    for (int i = 0; i < 4; i++) k.Cube(Ink, 0f, 0.23f, 0.305f, 0.11f, 0.008f, 0.008f, 0f, 0f, i * 45f); // star rays
                    return true;
                case "white_wig":                  // a judge's courtroom wig with curls at the sides
                    k.Sphere(Cream, 0f, 0.12f, -0.04f, 0.7f, 0.42f, 0.7f);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // side takes the values -1 and 1 and i takes the values 0 and 1. That
                        // gives four curls at x = ±0.33, each stacked at y = -0.02 and -0.12, so
                        // the curls on the two sides mirror each other.
                        for (int i = 0; i < 2; i++) k.Cyl(Cream, side * 0.33f, -0.02f - i * 0.1f, -0.02f, 0.1f, 0.06f, 0.1f, 0f, 0f, 90f);
                    }
                    k.Sphere(Cream, 0f, -0.05f, -0.34f, 0.14f, 0.18f, 0.12f);            // the pigtail at the nape
                    k.Cube(Ink, 0f, -0.16f, -0.36f, 0.12f, 0.06f, 0.02f, 0f, 0f, 0f);    // its ribbon tie
                    return true;
                case "bowler_hat":
                    k.Cyl(Felt, 0f, 0.2f, 0f, 0.74f, 0.015f, 0.74f, 0f, 0f, 0f);
                    k.Sphere(Felt, 0f, 0.28f, 0f, 0.56f, 0.3f, 0.56f);
                    // The band's radius of 0.565 is slightly larger than the crown's 0.56, so it
                    // shows as a ring around the crown and is not hidden inside it.
                    k.Cyl(new Color(0.3f, 0.3f, 0.32f), 0f, 0.23f, 0f, 0.565f, 0.025f, 0.565f, 0f, 0f, 0f); // the ribbon band
                    return true;
                case "victorian_top_hat":
                    k.Cyl(Felt, 0f, 0.2f, 0f, 0.76f, 0.015f, 0.76f, 0f, 0f, 0f);
                    k.Cyl(Felt, 0f, 0.42f, 0f, 0.5f, 0.22f, 0.5f, 0f, 0f, 0f);           // the tall crown
                    // The band's radius of 0.505 is slightly larger than the tall crown's 0.5, for
                    // the same reason as the bowler's band: it needs to show outside the crown.
                    k.Cyl(new Color(0.55f, 0.1f, 0.15f), 0f, 0.25f, 0f, 0.505f, 0.04f, 0.505f, 0f, 0f, 0f);
                    return true;

                // ----------------------------------------- necklace / neckwear
                case "conductor_bow_tie":
                    for (int side = -1; side <= 1; side += 2)
                        k.Cube(Ink, side * 0.06f, -0.02f, 0.25f, 0.1f, 0.08f, 0.03f, 0f, 0f, side * 15f); // two wings
                    k.Sphere(Ink, 0f, -0.02f, 0.26f, 0.05f, 0.05f, 0.04f);               // the knot
                    return true;
                case "artist_neckerchief":         // a loose scarf tied at the neck
                    k.Cyl(new Color(0.95f, 0.75f, 0.15f), 0f, 0.02f, 0f, 0.53f, 0.04f, 0.53f, 0f, 0f, 0f);
                    k.Cube(new Color(0.95f, 0.75f, 0.15f), 0.05f, -0.07f, 0.24f, 0.18f, 0.16f, 0.03f, -15f, 0f, 45f);
                    for (int i = 0; i < 3; i++)
                        k.Sphere(RainbowBands[i * 2], 0.02f + i * 0.03f, -0.05f - i * 0.03f, 0.262f, 0.03f, 0.03f, 0.008f);
                    return true;
                case "zennebex_scarf":              // a long blue scarf
                    Color scarf = new Color(0.1f, 0.4f, 0.75f);
                    k.Cyl(scarf, 0f, 0.02f, 0f, 0.56f, 0.06f, 0.56f, 0f, 0f, 0f);
                    k.Cube(scarf, -0.1f, -0.14f, 0.24f, 0.1f, 0.26f, 0.04f, -12f, 0f, -8f); // a long end hanging at the chest
                    // The three stripes copy the hanging end's x and its tilt of -12°, 0° and -8°,
                    // so they lie along the end. Their z of 0.262 keeps them just in front of the
                    // end's 0.24, and they are spaced 0.08 apart going down.
                    for (int i = 0; i < 3; i++) k.Cube(Cream, -0.1f, -0.06f - i * 0.08f, 0.262f, 0.1f, 0.02f, 0.01f, -12f, 0f, -8f);
                    return true;

                // ---------------------------------------- body gear
                case "pi_shirt":                   // a plain T-shirt with a pi sign
                    k.Cube(Cream, 0f, 0.1f, 0.03f, 0.18f, 0.03f, 0.005f, 0f, 0f, 0f);   // pi: the lintel...
                    for (int side = -1; side <= 1; side += 2)
                        k.Cube(Cream, side * 0.05f, 0.02f, 0.03f, 0.03f, 0.15f, 0.005f, 0f, 0f, side * -5f); // ...and two legs
                    return true;
                case "colour_squares_shirt":       // a grid of rainbow squares on the shirt
                    for (int i = 0; i < 9; i++)
                        k.Cube(RainbowBands[(i * 2) % RainbowBands.Length], -0.08f + (i % 3) * 0.08f,
                            0.09f - (i / 3) * 0.08f, 0.03f, 0.07f, 0.07f, 0.005f, 0f, 0f, 0f);
                    return true;
                case "courier_jacket":             // a bright jacket with a patch and a bag strap
                    for (int side = -1; side <= 1; side += 2)
                        k.Cube(new Color(0.95f, 0.55f, 0.15f), side * 0.14f, -0.04f, 0.01f, 0.13f, 0.55f, 0.05f, 0f, side * 15f, 0f);
                    k.Cube(Cream, -0.13f, 0.12f, 0.042f, 0.08f, 0.05f, 0.004f, 0f, 0f, 0f);       // a printed patch
                    // The red piece is half the size of the patch and sits at z = 0.045, slightly
                    // in front of the patch at 0.042, so it shows on top of the patch.
                    k.Cube(new Color(0.85f, 0.2f, 0.2f), -0.13f, 0.12f, 0.045f, 0.04f, 0.025f, 0.004f, 0f, 0f, 0f);
                    k.Cube(Leather, 0f, 0f, 0.035f, 0.04f, 0.6f, 0.01f, 0f, 0f, 35f);              // the bag's strap
                    return true;
                case "sport_tunic":                // Olympic tunic: white with blue bands
                    k.Cube(Cream, 0f, -0.25f, 0.02f, 0.34f, 0.2f, 0.04f, 0f, 0f, 0f);
                    k.Cube(new Color(0.25f, 0.45f, 0.85f), 0f, -0.15f, 0.035f, 0.34f, 0.03f, 0.005f, 0f, 0f, 0f);
                    k.Cube(new Color(0.25f, 0.45f, 0.85f), 0f, -0.34f, 0.035f, 0.34f, 0.02f, 0.005f, 0f, 0f, 0f);
                    return true;
                case "scribe_shirt":               // Babylonian scribe: plain robe, a stylus and tablet
                    k.Cube(Leather, 0f, -0.15f, 0.035f, 0.34f, 0.04f, 0.01f, 0f, 0f, 0f);          // belt
                    k.Cube(new Color(0.15f, 0.2f, 0.45f), 0.1f, 0.06f, 0.035f, 0.02f, 0.14f, 0.005f, 0f, 0f, -20f); // stylus
                    k.Cube(Cream, 0.12f, 0.12f, 0.038f, 0.04f, 0.06f, 0.004f, 0f, 0f, -20f);       // tablet held at the chest
                    return true;
                case "volcano_jacket":
                    for (int side = -1; side <= 1; side += 2)
                        k.Cube(new Color(0.3f, 0.28f, 0.3f), side * 0.14f, -0.04f, 0.01f, 0.13f, 0.55f, 0.05f, 0f, side * 15f, 0f);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        k.Cube(new Color(0.55f, 0.4f, 0.32f), side * 0.12f, 0.02f, 0.042f, 0.1f, 0.1f, 0.004f, 0f, 0f, 45f);
                        // For each side there is a brown diamond, which is a cube turned 45°
                        // around z, and a smaller glowing diamond placed 0.06 higher and a little
                        // further forward.
                        k.Cube(palette.Get(new Color(1f, 0.45f, 0.1f), true), side * 0.12f, 0.08f, 0.045f, 0.03f, 0.03f, 0.004f, 0f, 0f, 45f); // the glowing cone, up high
                    }
                    return true;
                case "silk_road_vest":
                    for (int side = -1; side <= 1; side += 2)
                    {
                        k.Cube(new Color(0.55f, 0.15f, 0.25f), side * 0.14f, 0f, 0f, 0.14f, 0.5f, 0.04f, 0f, side * 15f, 0f);
                        for (int i = 0; i < 4; i++)
                            k.Sphere(new Color(1f, 0.8f, 0.25f), side * 0.14f, 0.16f - i * 0.1f, 0.024f, 0.04f, 0.04f, 0.006f);
                    }
                    return true;
                case "storyteller_cape":           // a draped cape
                    k.Cube(new Color(0.4f, 0.2f, 0.55f), 0f, -0.15f, -0.2f, 0.5f, 0.75f, 0.03f, 0f, 0f, 0f);
                    k.Cyl(new Color(0.4f, 0.2f, 0.55f), 0f, 0.2f, -0.05f, 0.5f, 0.03f, 0.36f, 0f, 0f, 0f);
                    for (int i = 0; i < 4; i++)
                        k.Sphere(palette.Get(new Color(1f, 0.9f, 0.4f), true), -0.15f + i * 0.1f, -0.1f - (i % 2) * 0.15f, -0.218f, 0.05f, 0.05f, 0.006f); // glowing stars on the cape
                    k.Sphere(new Color(1f, 0.8f, 0.25f), 0f, 0.17f, 0.14f, 0.05f, 0.05f, 0.02f); // a clasp at the throat
                    return true;
                case "cook_apron":
                    // Apron draws the white apron. The two red pieces added afterwards sit at z =
                    // 0.05 on top of it.
                    Apron(k, Color.white);
                    k.Cube(new Color(0.85f, 0.2f, 0.2f), 0f, -0.15f, 0.05f, 0.14f, 0.1f, 0.004f, 0f, 0f, 0f);
                    k.Cube(new Color(0.85f, 0.2f, 0.2f), 0f, 0.12f, 0.05f, 0.18f, 0.015f, 0.004f, 0f, 0f, 0f);
                    return true;
                case "biker_jacket":
                    for (int side = -1; side <= 1; side += 2)
                    {
                        k.Cube(new Color(0.1f, 0.1f, 0.12f), side * 0.15f, -0.02f, 0.01f, 0.13f, 0.55f, 0.05f, 0f, side * 15f, 0f);
                        k.Cube(new Color(0.85f, 0.2f, 0.2f), side * 0.15f, 0.1f, 0.04f, 0.13f, 0.03f, 0.004f, 0f, side * 15f, 0f); // a stripe
                    }
                    k.Cube(new Color(0.75f, 0.77f, 0.82f), 0.03f, -0.02f, 0.04f, 0.012f, 0.5f, 0.006f, 0f, 0f, 0f); // the zip
                    return true;
                case "signet_ring":
                    k.Cyl(new Color(1f, 0.8f, 0.25f), 0.04f, -0.46f, 0.05f, 0.05f, 0.01f, 0.05f, 0f, 0f, 90f);    // the band, end-on
                    k.Cube(new Color(0.75f, 0.15f, 0.15f), 0.07f, -0.46f, 0.05f, 0.01f, 0.035f, 0.035f, 0f, 0f, 0f); // the stone, standing proud
                    return true;
                case "athlete_sandals":
                case "travel_sandals":
                    Color strap = look == "athlete_sandals" ? new Color(0.85f, 0.75f, 0.55f) : Leather;
                    k.Cube(Leather, 0f, -0.08f, 0.05f, 0.2f, 0.025f, 0.3f, 0f, 0f, 0f);    // flat sole
                    // Both kinds of sandal share the sole and these two cross straps, at z = 0.08
                    // and 0.16. Only the strap colour differs between the two ids.
                    for (int i = 0; i < 2; i++) k.Cube(strap, 0f, -0.05f, 0.08f + i * 0.08f, 0.2f, 0.02f, 0.03f, 0f, 0f, 0f);
                    // The for loop is the whole body of the if, so the else belongs to the if.
                    // Athlete sandals get three rings at y = -0.02, 0.03 and 0.08. Travel sandals
                    // get only the toe thong.
                    if (look == "athlete_sandals")
                        for (int i = 0; i < 3; i++) k.Cyl(strap, 0f, -0.02f + i * 0.05f, 0f, 0.17f, 0.008f, 0.17f, 0f, 0f, 0f);
                    else
                        k.Cube(strap, 0f, -0.03f, -0.06f, 0.18f, 0.06f, 0.02f, 0f, 0f, 0f); // the toe thong
                    return true;
                case "planet_sneakers":
                    k.Cube(new Color(0.12f, 0.15f, 0.35f), 0f, -0.06f, 0.05f, 0.21f, 0.06f, 0.32f, 0f, 0f, 0f);
                    k.Cube(Color.white, 0f, -0.085f, 0.05f, 0.215f, 0.015f, 0.325f, 0f, 0f, 0f); // the white sole
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // Planets at x = ±0.107 and rings at ±0.108 sit just beyond half of the
                        // shoe's 0.21 width. This puts each ring just outside its planet and the
                        // emblems just outside the shoe's sides.
                        k.Cyl(new Color(0.95f, 0.65f, 0.25f), side * 0.107f, -0.05f, 0.08f, 0.06f, 0.004f, 0.06f, 0f, 0f, 90f); // planet emblems either side
                        k.Cyl(new Color(0.9f, 0.85f, 0.6f), side * 0.108f, -0.05f, 0.08f, 0.09f, 0.002f, 0.02f, 0f, 0f, 90f); // a ring of saturn
                        k.Sphere(new Color(0.3f, 0.6f, 0.95f), side * 0.107f, -0.05f, -0.03f, 0.004f, 0.035f, 0.035f);
                    }
                    return true;
                case "dance_shoes":
                    k.Cube(Felt, 0f, -0.07f, 0.05f, 0.2f, 0.05f, 0.3f, 0f, 0f, 0f);
                    k.Cube(Felt, 0f, -0.1f, -0.07f, 0.08f, 0.04f, 0.06f, 0f, 0f, 0f);    // the toe cap
                    k.Cube(new Color(0.85f, 0.2f, 0.25f), 0f, -0.045f, 0.12f, 0.12f, 0.03f, 0.04f, 0f, 0f, 0f); // a vamp strap
                    return true;
                default:
                    // Hand off to the next set.
                    return BuildPrizeChapter4(look, k, palette);
            }
        }

        /// <summary>Body colours for the chapter-4 prize item clothing.</summary>
        private static bool BodyColoursChapter4(string look, out Color shirt)
        {
            // Each case assigns shirt before it returns true. C# requires an out parameter to be
            // assigned on every path, so an added case must set it too.
            switch (look)
            {
                case "reflective_jacket": shirt = HiVis; return true;
                case "regatta_raincoat": shirt = new Color(0.85f, 0.15f, 0.2f); return true;
                case "polar_anorak": shirt = new Color(0.9f, 0.3f, 0.15f); return true;
                case "polka_dot_shirt": shirt = Cream; return true;
                case "embroidered_coat": shirt = new Color(0.2f, 0.3f, 0.6f); return true;
                case "flamenco_shirt": shirt = new Color(0.85f, 0.15f, 0.18f); return true;
                case "star_pyjamas": shirt = Navy; return true;
                // Ids not listed here go to BodyColoursThirdRing. Both the colour and the true or
                // false result come from that method.
                default: return BodyColoursThirdRing(look, out shirt);
            }
        }
    }
}
