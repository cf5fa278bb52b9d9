/*
 * Builds the greybox parts for one block of cosmetic looks by matching a look id and adding
 * cylinders, spheres and cubes to the given Kit. Each matched id lays out its parts with fixed
 * numbers, often mirrored through a -1/+1 loop or spread around a circle with sine and cosine, and
 * then returns true. Colours are passed either as plain Color values or as values fetched from the
 * GreyboxPalette, and the Kit calls accept both. Any id not matched here is handed to
 * BuildPrizeThirdRingChapter3, so the result is whatever the first builder in that chain that
 * knows the id returns.
 */
using UnityEngine;
using DralaRia.Game.World;

namespace DralaRia.Game.Player
{
    public static partial class CosmeticLooks
    {
        /// <summary>
        /// Gives true for every id matched below; for any other id it returns exactly what
        /// BuildPrizeThirdRingChapter3 returns, so a false can only come from further down the
        /// chain.
        /// </summary>
        static bool BuildPrizeThirdRingChapter2(string look, Kit k, GreyboxPalette palette)
        {
            // A C# switch on a string matches case-sensitively and exactly, so an id in different
            // case, or a null look, goes to the default branch and on to the next builder.
            switch (look)
            {
                case "gala_top_hat":
                    // All three cylinders share the same first three numbers, so they stack on one
                    // axis: a wide thin disc, a taller narrow body, and a band at 0.505 that is
                    // just wider than the 0.5 body so it shows around it.
                    k.Cyl(Ink, 0f, 0.22f, -0.01f, 0.8f, 0.012f, 0.8f, 0f);
                    k.Cyl(Ink, 0f, 0.42f, -0.01f, 0.5f, 0.2f, 0.5f, 0f);
                    k.Cyl(Garnet, 0f, 0.27f, -0.01f, 0.505f, 0.04f, 0.505f, 0f);
                    return true;
                case "baker_hat":
                    k.Cyl(Chalk, 0f, 0.2f, -0.01f, 0.66f, 0.07f, 0.66f, 0f);
                    k.Sphere(Chalk, 0f, 0.34f, -0.01f, 0.7f, 0.26f, 0.7f);
                    // This cube has a third number of 0.33, well past the -0.01 used by the cap
                    // pieces, so it sits off the centre on the positive-z side.
                    k.Cube(new Color(0.85f, 0.65f, 0.4f), 0f, 0.2f, 0.33f, 0.12f, 0.06f, 0.01f, 0f);
                    return true;
                case "fair_wool_hat":
                case "animation_wool_hat":
                    // One case body serves two ids; this colour and the later ternaries pick per
                    // id, and the if below adds the parts that only one of them has.
                    var woolHat = look == "fair_wool_hat" ? new Color(0.9f, 0.45f, 0.2f) : new Color(0.35f, 0.65f, 0.75f);
                    k.Sphere(woolHat, 0f, 0.14f, -0.01f, 0.68f, 0.5f, 0.68f);
                    // The brim band reuses the hat colour darkened by 20% toward black, so it
                    // follows whichever colour was picked above.
                    k.Cyl(Color.Lerp(woolHat, Color.black, 0.2f), 0f, 0.12f, -0.01f, 0.69f, 0.05f, 0.69f, 0f);
                    k.Sphere(look == "fair_wool_hat" ? Lemon : Cream, 0f, 0.42f, -0.01f, 0.16f, 0.16f, 0.16f);
                    // Parts for this id are layered at z values 0.315 and 0.32, slightly apart so
                    // they do not share a plane.
                    if (look == "animation_wool_hat")
                    {
                        k.Sphere(new Color(1f, 0.6f, 0.3f), 0f, 0.26f, 0.315f, 0.06f, 0.06f, 0.02f);
                        k.Cube(new Color(0.4f, 0.75f, 0.35f), 0f, 0.19f, 0.32f, 0.06f, 0.08f, 0.02f, 0f);
                        k.Cube(new Color(0.4f, 0.75f, 0.35f), 0f, 0.2f, 0.32f, 0.14f, 0.02f, 0.02f, 0f, 0f, 15f);
                    }
                    else
                    {
                        // Stacked rings for the other id: band 0 is Lemon at y 0.2 with width
                        // 0.66, band 1 is Cream at 0.26 with 0.62, and band 2 is Lemon at 0.32
                        // with 0.58, so each ring is higher and narrower to follow the rounded
                        // top.
                        for (int band = 0; band < 3; band++)
                            k.Cyl(band % 2 == 0 ? Lemon : Cream, 0f, 0.2f + band * 0.06f, -0.01f,
                                0.66f - band * 0.04f, 0.012f, 0.66f - band * 0.04f, 0f);
                    }
                    return true;
                case "felt_press_hat":
                    // The first two cylinders share one colour and form a wide thin brim under a
                    // narrower crown; the darker cube on top and the Ink band complete the shape.
                    k.Cyl(new Color(0.45f, 0.38f, 0.3f), 0f, 0.22f, -0.01f, 0.86f, 0.012f, 0.86f, 0f);
                    k.Cyl(new Color(0.45f, 0.38f, 0.3f), 0f, 0.33f, -0.01f, 0.52f, 0.11f, 0.52f, 0f);
                    k.Cube(new Color(0.35f, 0.29f, 0.22f), 0f, 0.44f, -0.01f, 0.06f, 0.02f, 0.4f, 0f);
                    k.Cyl(Ink, 0f, 0.25f, -0.01f, 0.525f, 0.03f, 0.525f, 0f);
                    // A small Cream card placed off centre at x 0.2 and turned by 50 degrees,
                    // tucked into the band.
                    k.Cube(Cream, 0.2f, 0.28f, 0.17f, 0.09f, 0.12f, 0.01f, 0f, 50f);
                    return true;
                case "rowing_bandana":
                    k.Sphere(new Color(0.85f, 0.2f, 0.25f), 0f, 0.12f, -0.01f, 0.66f, 0.42f, 0.66f);
                    // Six dots spaced 60 degrees apart starting at 30, so they fall at 30, 90,
                    // 150, 210, 270 and 330 degrees on a circle of 0.24 around the cap centre; the
                    // -0.01 keeps that circle on the same centre the bandana sphere uses.
                    for (int d = 0; d < 6; d++)
                    {
                        float a = (d * 60f + 30f) * Mathf.Deg2Rad;
                        k.Sphere(Chalk, Mathf.Sin(a) * 0.24f, 0.2f, Mathf.Cos(a) * 0.24f - 0.01f, 0.04f, 0.04f, 0.04f);
                    }
                    // The knot and the two tails sit at negative z, the side opposite the
                    // positive-z front details used elsewhere in this block.
                    k.Sphere(new Color(0.85f, 0.2f, 0.25f), 0f, 0.1f, -0.33f, 0.1f, 0.08f, 0.08f);
                    // tail is -1 then 1, so the two tails mirror each other in x (-0.05 and 0.05)
                    // and in their last angle (-20 and 20 degrees).
                    for (int tail = -1; tail <= 1; tail += 2)
                        k.Cube(new Color(0.85f, 0.2f, 0.25f), tail * 0.05f, 0.02f, -0.36f, 0.05f, 0.14f, 0.02f,
                            0f, 0f, tail * 20f);
                    return true;
                case "quill_poet_hat":
                    // The beret sphere is offset 0.04 in x to lean to one side.
                    k.Sphere(Garnet, 0.04f, 0.24f, 0f, 0.72f, 0.16f, 0.7f);
                    k.Cyl(Garnet, 0f, 0.2f, 0f, 0.58f, 0.03f, 0.58f, 0f);
                    // The feather and its Ink tip share the same 25 degree angle so the tip stays
                    // lined up along the feather.
                    k.Cube(Cream, -0.24f, 0.36f, -0.05f, 0.04f, 0.3f, 0.01f, 0f, 0f, 25f);
                    k.Cube(Ink, -0.18f, 0.24f, -0.05f, 0.012f, 0.06f, 0.012f, 0f, 0f, 25f);
                    return true;
                case "checkers_crown":
                    k.Cyl(new Color(0.85f, 0.65f, 0.35f), 0f, 0.25f, -0.01f, 0.6f, 0.08f, 0.6f, 0f);
                    // Eight points at 45 degree steps on a circle of 0.29; each cube also gets p *
                    // 45 as its second angle so it turns to face outward with the circle, and its
                    // final 45 degree angle sets it on its corner.
                    for (int p = 0; p < 8; p++)
                    {
                        float a = p * 45f * Mathf.Deg2Rad;
                        k.Cube(new Color(0.85f, 0.65f, 0.35f),
                            Mathf.Sin(a) * 0.29f, 0.37f, Mathf.Cos(a) * 0.29f - 0.01f,
                            0.1f, 0.1f, 0.02f, 0f, p * 45f, 45f);
                        // Discs sit slightly further out at 0.305 so they lie outside the band,
                        // alternating Ink for even p and Tomato for odd p.
                        k.Cyl(p % 2 == 0 ? Ink : Tomato,
                            Mathf.Sin(a) * 0.305f, 0.25f, Mathf.Cos(a) * 0.305f - 0.01f,
                            0.07f, 0.006f, 0.07f, 90f, p * 45f);
                    }
                    return true;
                case "spoon_cap":
                    // PeakCap draws the shared cap shape first; the spoon handle and bowl are then
                    // added on top of it.
                    PeakCap(k, new Color(0.95f, 0.55f, 0.2f), Chalk);
                    k.Cube(new Color(0.72f, 0.74f, 0.8f), 0f, 0.2f, 0.3f, 0.03f, 0.14f, 0.01f, -20f);
                    k.Sphere(new Color(0.72f, 0.74f, 0.8f), 0f, 0.3f, 0.27f, 0.08f, 0.1f, 0.02f);
                    return true;
                case "nursing_cap":
                    // All three cubes share the -20 degree first angle so the cross stays flush on
                    // the tilted cap; the two Tomato cubes swap width and height to form the two
                    // arms of the cross.
                    k.Cube(Chalk, 0f, 0.28f, 0.08f, 0.42f, 0.12f, 0.2f, -20f);
                    k.Cube(Tomato, 0f, 0.3f, 0.19f, 0.1f, 0.03f, 0.01f, -20f);
                    k.Cube(Tomato, 0f, 0.3f, 0.19f, 0.03f, 0.1f, 0.01f, -20f);
                    return true;
                case "white_peak_cap":
                    PeakCap(k, Chalk, Chalk);
                    k.Cyl(Ink, 0f, 0.32f, -0.01f, 0.05f, 0.01f, 0.05f, 0f);
                    return true;
                case "ranger_straw_hat":
                case "beekeeping_hat":
                    // Both ids share the hat shape; only the colours differ, and the beekeeping id
                    // adds the veil panels below.
                    var straw = look == "ranger_straw_hat" ? Straw : Chalk;
                    k.Cyl(straw, 0f, 0.22f, 0f, 0.96f, 0.015f, 0.96f, 0f);
                    k.Cyl(straw, 0f, 0.32f, 0f, 0.54f, 0.1f, 0.54f, 0f);
                    k.Cyl(look == "ranger_straw_hat" ? Grass : Lemon, 0f, 0.25f, 0f, 0.55f, 0.03f, 0.55f, 0f);
                    if (look == "beekeeping_hat")
                    {
                        // The veil colour is fetched from the palette once, outside the loop, so
                        // all five panels are given the same value.
                        var mat = palette.Get(new Color(0.55f, 0.58f, 0.6f));
                        // Panels are placed at 90, 135, 180, 225 and 270 degrees on a circle of
                        // 0.44; at 90 that gives x 0.44, z 0 and at 180 gives x 0, z -0.44, so the
                        // three 45-degree steps around positive z (315, 0 and 45 degrees) are left
                        // without a panel.
                        for (int mesh = 0; mesh < 5; mesh++)
                        {
                            float a = (90f + mesh * 45f) * Mathf.Deg2Rad;
                            k.Cube(mat, Mathf.Sin(a) * 0.44f, 0.05f, Mathf.Cos(a) * 0.44f,
                                0.36f, 0.32f, 0.01f, 0f, 90f + mesh * 45f);
                        }
                    }
                    return true;
                case "rooster_cap":
                    PeakCap(k, new Color(0.95f, 0.85f, 0.6f), new Color(0.95f, 0.65f, 0.2f));
                    // Three comb lobes step from z -0.12 through -0.02 to 0.08, and only the
                    // middle one is raised by 0.03 so the comb peaks in the centre.
                    for (int comb = 0; comb < 3; comb++)
                        k.Sphere(Tomato, 0f, 0.33f + (comb == 1 ? 0.03f : 0f),
                            -0.12f + comb * 0.1f, 0.06f, 0.12f, 0.1f);
                    return true;
                case "accountant_glasses":
                case "press_glasses":
                case "screen_glasses":
                case "cyber_detective_glasses":
                case "loupe_glasses":
                    // Frame colour per id: nested ternaries end in a brown default, which only
                    // loupe_glasses reaches among the five matched ids.
                    var frame = look == "accountant_glasses" ? Coin : look == "press_glasses" ? Ink
                        : look == "screen_glasses" ? Sky : look == "cyber_detective_glasses" ? new Color(0.15f, 0.2f, 0.18f)
                        : new Color(0.45f, 0.28f, 0.15f);
                    // Two of the ids fetch their lens colour with the extra true argument; the
                    // other three share the same plain light-blue lens.
                    var lens = look == "screen_glasses" ? palette.Get(new Color(0.75f, 0.85f, 1f), true)
                        : look == "cyber_detective_glasses" ? palette.Get(new Color(0.35f, 1f, 0.45f), true)
                        : palette.Get(new Color(0.85f, 0.93f, 1f));
                    // s is -1 then 1, placing one lens at x -0.11 and one at 0.11; the lens sits
                    // slightly further out in z than the frame (0.307 or 0.31 against 0.3) so it
                    // shows in front of it.
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // Only press_glasses uses square cube lenses; all the others use round
                        // cylinders turned 90 degrees to face forward.
                        if (look == "press_glasses")
                        {
                            k.Cube(frame, s * 0.11f, 0.04f, 0.3f, 0.17f, 0.12f, 0.012f, 0f);
                            k.Cube(lens, s * 0.11f, 0.04f, 0.307f, 0.14f, 0.09f, 0.006f, 0f);
                        }
                        else
                        {
                            k.Cyl(frame, s * 0.11f, 0.04f, 0.3f, 0.16f, 0.012f, 0.16f, 90f);
                            k.Cyl(lens, s * 0.11f, 0.04f, 0.31f, 0.13f, 0.008f, 0.13f, 90f);
                        }
                    }
                    // The bridge joins the two lenses across the centre.
                    k.Cube(frame, 0f, 0.05f, 0.31f, 0.06f, 0.015f, 0.01f, 0f);
                    if (look == "loupe_glasses")
                        k.Cyl(frame, 0.11f, 0.04f, 0.36f, 0.08f, 0.05f, 0.08f, 90f);
                    return true;
                case "sleep_mask":
                    k.Cyl(new Color(0.55f, 0.4f, 0.75f), 0f, 0.15f, -0.01f, 0.64f, 0.03f, 0.64f, 0f);
                    // The strap ring and the eye panel share one colour; the panel and both
                    // closed-eye lines keep the -15 degree tilt so they stay flush with each
                    // other.
                    k.Cube(new Color(0.55f, 0.4f, 0.75f), 0f, 0.17f, 0.29f, 0.32f, 0.1f, 0.02f, -15f);
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(Cream, s * 0.07f, 0.17f, 0.302f, 0.07f, 0.012f, 0.004f, -15f, 0f, s * 10f);
                    return true;
                case "sport_sunglasses":
                    k.Cube(new Color(0.9f, 0.3f, 0.2f), 0f, 0.05f, 0.3f, 0.38f, 0.05f, 0.012f);
                    k.Cube(palette.Get(new Color(0.2f, 0.3f, 0.45f)), 0f, 0.04f, 0.31f, 0.36f, 0.08f, 0.006f);
                    // Side arms at x -0.2 and 0.2 run back in z from the lens bar.
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(new Color(0.9f, 0.3f, 0.2f), s * 0.2f, 0.05f, 0.18f, 0.012f, 0.03f, 0.24f);
                    return true;
                case "astronomy_glasses":
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // Each lens frame is two identical cubes, one turned 45 degrees, which
                        // together give an eight-pointed outline around the round lens.
                        k.Cube(Navy, s * 0.11f, 0.04f, 0.3f, 0.13f, 0.13f, 0.012f, 0f, 0f, 45f);
                        k.Cube(Navy, s * 0.11f, 0.04f, 0.3f, 0.13f, 0.13f, 0.012f, 0f);
                        k.Cyl(palette.Get(new Color(0.8f, 0.85f, 1f)), s * 0.11f, 0.04f, 0.31f, 0.11f, 0.008f, 0.11f, 90f);
                        // A small star sits just outside each lens at x -0.18 and 0.18, above the
                        // lens centre.
                        k.Sphere(palette.Get(new Color(1f, 0.9f, 0.45f), true), s * 0.18f, 0.11f, 0.31f, 0.03f, 0.03f, 0.01f);
                    }
                    k.Cube(Navy, 0f, 0.05f, 0.31f, 0.06f, 0.015f, 0.01f, 0f);
                    return true;
                case "golden_savings_scarf":
                case "neighbourhood_scarf":
                case "blue_stripe_scarf":
                case "green_leaf_scarf":
                    // Both ternary chains are ordered the same way, so each id gets its own main
                    // colour and its own stripe colour.
                    var scarf = look == "golden_savings_scarf" ? Coin : look == "neighbourhood_scarf"
                        ? new Color(0.2f, 0.45f, 0.75f) : look == "blue_stripe_scarf" ? Chalk : Leaf;
                    var stripe = look == "golden_savings_scarf" ? new Color(0.95f, 0.65f, 0.15f)
                        : look == "neighbourhood_scarf" ? Lemon : look == "blue_stripe_scarf" ? Sky
                        : new Color(0.2f, 0.5f, 0.25f);
                    // A ring around the neck and a hanging tail; stripes below are laid on the
                    // tail using the same -12 and 8 degree angles so they follow it.
                    k.Cyl(scarf, 0f, 0.02f, 0f, 0.55f, 0.05f, 0.55f, 0f);
                    k.Cube(scarf, 0.1f, -0.14f, 0.24f, 0.1f, 0.26f, 0.04f, -12f, 0f, 8f);
                    // Three marks step down from y -0.06 by 0.08 each (-0.06, -0.14, -0.22); the
                    // leaf id uses small 45-degree squares while the others use wide flat bars.
                    for (int strip = 0; strip < 3; strip++)
                    {
                        if (look == "green_leaf_scarf")
                            k.Cube(stripe, 0.1f, -0.06f - strip * 0.08f, 0.262f, 0.05f, 0.05f, 0.01f, -12f, 0f, 45f);
                        else
                            k.Cube(stripe, 0.1f, -0.06f - strip * 0.08f, 0.262f, 0.1f, 0.025f, 0.01f, -12f, 0f, 8f);
                    }
                    if (look == "golden_savings_scarf")
                        k.Cyl(Coin, -0.1f, 0f, 0.27f, 0.06f, 0.006f, 0.06f, 90f);
                    return true;
                case "crest_tie":
                case "wise_owl_tie":
                    var tie = look == "crest_tie" ? new Color(0.15f, 0.3f, 0.65f) : new Color(0.45f, 0.3f, 0.2f);
                    // The knot sits above the blade, and the blade's -8 degree tilt is repeated on
                    // the crest pieces so they stay flush with it.
                    k.Cube(tie, 0f, -0.02f, 0.26f, 0.06f, 0.05f, 0.03f);
                    k.Cube(tie, 0f, -0.14f, 0.27f, 0.08f, 0.2f, 0.015f, -8f);
                    if (look == "crest_tie")
                    {
                        k.Cube(Coin, 0f, -0.13f, 0.282f, 0.05f, 0.05f, 0.004f, -8f);
                        // The crest layers are stacked at z 0.282 and 0.285 so the Tomato piece
                        // shows on top of the Coin piece.
                        k.Cube(Tomato, 0f, -0.125f, 0.285f, 0.02f, 0.03f, 0.004f, -8f);
                    }
                    else
                    {
                        k.Sphere(new Color(0.75f, 0.55f, 0.35f), 0f, -0.13f, 0.282f, 0.06f, 0.07f, 0.006f);
                        // ew mirrors the two owl eyes to x -0.015 and 0.015, placed just in front
                        // of the owl face at z 0.286.
                        for (int ew = -1; ew <= 1; ew += 2)
                            k.Sphere(Lemon, ew * 0.015f, -0.115f, 0.286f, 0.022f, 0.022f, 0.004f);
                    }
                    return true;
                case "press_check_neckerchief":
                case "film_stripe_neckerchief":
                    var kerchief = look == "press_check_neckerchief" ? new Color(0.6f, 0.6f, 0.62f) : Ink;
                    k.Cyl(kerchief, 0f, 0.02f, 0f, 0.53f, 0.04f, 0.53f, 0f);
                    // The knot cube is turned 45 degrees in its last angle so the kerchief hangs
                    // as a point, and all marks share its -15 degree tilt.
                    k.Cube(kerchief, 0f, -0.07f, 0.24f, 0.18f, 0.16f, 0.03f, -15f, 0f, 45f);
                    for (int mark = 0; mark < 3; mark++)
                    {
                        // Check marks form a V: mark 0 at x -0.04, y -0.06; mark 1 at x 0, y
                        // -0.10; mark 2 at x 0.04, y -0.06, since mark % 2 only lowers the middle
                        // one.
                        if (look == "press_check_neckerchief")
                            k.Cube(Cream, (mark - 1) * 0.04f, -0.06f - (mark % 2) * 0.04f, 0.258f,
                                0.025f, 0.025f, 0.006f, -15f);
                        else
                            k.Cube(Chalk, 0f, -0.04f - mark * 0.04f, 0.258f, 0.1f - mark * 0.025f, 0.012f, 0.006f, -15f);
                    }
                    return true;
                case "poet_stripe_bow_tie":
                case "tournament_bow_tie":
                    var bowTie = look == "poet_stripe_bow_tie" ? new Color(0.3f, 0.5f, 0.8f) : Ink;
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // Each wing sits at x -0.06 or 0.06 and is tilted -15 or 15 degrees, so
                        // the pair mirror each other around the knot.
                        k.Cube(bowTie, s * 0.06f, -0.02f, 0.25f, 0.1f, 0.08f, 0.03f, 0f, 0f, s * 15f);
                        if (look == "poet_stripe_bow_tie")
                            k.Cube(Cream, s * 0.06f, -0.02f, 0.266f, 0.02f, 0.08f, 0.004f, 0f, 0f, s * 15f);
                    }
                    // The centre knot is drawn last at x 0 and covers the inner ends of both
                    // wings.
                    k.Sphere(look == "poet_stripe_bow_tie" ? Cream : new Color(0.3f, 0.3f, 0.34f), 0f, -0.02f, 0.26f, 0.05f, 0.05f, 0.04f);
                    return true;
                case "mime_gloves":
                    // These pieces have x and z at 0, so the shape is centred and any mirroring to
                    // left and right has to come from the caller.
                    k.Sphere(Chalk, 0f, -0.43f, 0f, 0.18f, 0.2f, 0.17f);
                    k.Cyl(Chalk, 0f, -0.33f, 0f, 0.2f, 0.04f, 0.2f, 0f);
                    return true;
                case "cyclist_gloves":
                    k.Sphere(Ink, 0f, -0.43f, 0f, 0.18f, 0.2f, 0.17f);
                    // The cuff band and the back-of-hand patch share one colour; the patch sits at
                    // z 0.088, just outside the glove sphere.
                    k.Cyl(HiVis, 0f, -0.35f, 0f, 0.19f, 0.025f, 0.19f, 0f);
                    k.Cube(HiVis, 0f, -0.43f, 0.088f, 0.1f, 0.06f, 0.006f, 0f);
                    return true;
                case "arrow_wristbands":
                    k.Cyl(HiVis, 0f, -0.34f, 0f, 0.18f, 0.04f, 0.18f, 0f);
                    // A short bar plus two short strokes at -40 and 40 degrees, both at x 0.035,
                    // form an arrow head on the right end of the bar.
                    k.Cube(Chalk, 0f, -0.34f, 0.091f, 0.06f, 0.015f, 0.004f, 0f);
                    k.Cube(Chalk, 0.035f, -0.33f, 0.091f, 0.03f, 0.012f, 0.004f, 0f, 0f, -40f);
                    k.Cube(Chalk, 0.035f, -0.35f, 0.091f, 0.03f, 0.012f, 0.004f, 0f, 0f, 40f);
                    return true;
                case "light_running_shoes":
                    k.Cube(Sky, 0f, -0.06f, 0.05f, 0.21f, 0.06f, 0.32f);
                    k.Cube(Chalk, 0f, -0.085f, 0.05f, 0.215f, 0.015f, 0.325f);
                    // Indexes 0, 2 and 4 of RainbowBands are used, stepping by two, so that array
                    // needs at least five entries; stripes sit at z -0.06, 0.04 and 0.14 along the
                    // sole.
                    for (int band = 0; band < 3; band++)
                        k.Cube(palette.Get(RainbowBands[band * 2], true), 0f, -0.085f, -0.06f + band * 0.1f,
                            0.22f, 0.012f, 0.04f);
                    return true;
                case "green_rain_boots":
                case "farm_wellies":
                    // Both ids share the foot block and shaft; only the body and trim colours
                    // differ.
                    var boot = look == "green_rain_boots" ? Leaf : new Color(0.3f, 0.3f, 0.32f);
                    k.Cube(boot, 0f, -0.06f, 0.05f, 0.21f, 0.06f, 0.32f);
                    k.Cyl(boot, 0f, 0.06f, 0f, 0.21f, 0.1f, 0.21f, 0f);
                    k.Cyl(look == "green_rain_boots" ? Lemon : Tomato, 0f, 0.15f, 0f, 0.215f, 0.015f, 0.215f, 0f);
                    return true;
                case "comedy_cape":
                    // Six squares in a two-wide grid: even bands go to x -0.09 and odd to 0.09,
                    // and band / 2 uses integer division, giving rows at y 0.12, -0.05 and -0.22;
                    // the colour index wraps with % so a shorter array repeats.
                    for (int band = 0; band < 6; band++)
                        k.Cube(RainbowBands[band % RainbowBands.Length],
                            band % 2 == 0 ? -0.09f : 0.09f, 0.12f - (band / 2) * 0.17f, -0.33f,
                            0.18f, 0.18f, 0.02f);
                    // The collar ring is drawn slightly wider in x (0.4) than in z (0.36) to fit
                    // the body.
                    k.Cyl(Chalk, 0f, 0.24f, 0f, 0.4f, 0.04f, 0.36f, 0f);
                    return true;
                case "treasury_waistcoat":
                case "chess_diamond_vest":
                    var vest = look == "treasury_waistcoat" ? new Color(0.25f, 0.27f, 0.32f)
                        : new Color(0.55f, 0.15f, 0.2f);
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // Each vest panel sits at x -0.14 or 0.14 and is turned -15 or 15 degrees;
                        // the decorations reuse s * 15 so they stay flush with their panel.
                        k.Cube(vest, s * 0.14f, 0f, 0f, 0.14f, 0.5f, 0.04f, 0f, s * 15f);
                        for (int stud = 0; stud < 3; stud++)
                        {
                            // For the waistcoat, three thin pinstripes per panel at offsets -0.04,
                            // 0 and 0.04; otherwise three diamonds per panel at y 0.15, 0.03 and
                            // -0.09, alternating Cream and Ink.
                            if (look == "treasury_waistcoat")
                                k.Cube(Cream, s * 0.14f + (stud - 1) * 0.04f, 0f, 0.022f,
                                    0.01f, 0.48f, 0.004f, 0f, s * 15f);
                            else
                                k.Cube(stud % 2 == 0 ? Cream : Ink, s * 0.14f, 0.15f - stud * 0.12f, 0.023f,
                                    0.07f, 0.07f, 0.004f, 0f, s * 15f, 45f);
                        }
                    }
                    if (look == "treasury_waistcoat")
                        k.Cube(Coin, 0.12f, 0.08f, 0.04f, 0.1f, 0.012f, 0.004f, 0f, 0f, -20f);
                    return true;
                case "coding_hi_vis_vest":
                    for (int s = -1; s <= 1; s += 2)
                    {
                        k.Cube(HiVis, s * 0.14f, 0f, 0f, 0.14f, 0.5f, 0.04f, 0f, s * 15f);
                        // Two reflective strips per panel at y 0.06 and -0.10, fetched with the
                        // extra true argument like the other bright pieces in this block.
                        for (int reflector = 0; reflector < 2; reflector++)
                            k.Cube(palette.Get(new Color(0.9f, 0.95f, 0.95f), true), s * 0.14f,
                                0.06f - reflector * 0.16f, 0.023f, 0.15f, 0.03f, 0.004f, 0f, s * 15f);
                    }
                    // A single pocket tag on one side, turned 15 degrees with the panel on that
                    // side.
                    k.Cube(Ink, 0.13f, 0.17f, 0.04f, 0.08f, 0.04f, 0.004f, 0f, 15f);
                    return true;
                case "voter_badge":
                    // The badge is three layers on one spot, each a little further out in z
                    // (0.035, 0.04, 0.042) so later layers show on top.
                    k.Cyl(Coin, 0.12f, 0.12f, 0.035f, 0.1f, 0.006f, 0.1f, 90f);
                    k.Cube(new Color(0.2f, 0.4f, 0.8f), 0.12f, 0.12f, 0.04f, 0.04f, 0.05f, 0.004f);
                    k.Cube(Chalk, 0.12f, 0.14f, 0.042f, 0.025f, 0.008f, 0.003f);
                    return true;
                case "market_tshirt":
                    // Four awning stripes at x -0.09, -0.03, 0.03 and 0.09, alternating Tomato and
                    // Cream, with three fruits below at x -0.06, 0 and 0.06 where only the middle
                    // one is Lemon.
                    for (int stall = 0; stall < 4; stall++)
                        k.Cube(stall % 2 == 0 ? Tomato : Cream, -0.09f + stall * 0.06f, 0.1f, 0.03f, 0.06f, 0.05f, 0.005f);
                    for (int fruit = 0; fruit < 3; fruit++)
                        k.Sphere(fruit == 1 ? Lemon : Tomato, -0.06f + fruit * 0.06f, 0f, 0.032f, 0.05f, 0.05f, 0.006f);
                    return true;
                case "idea_tshirt":
                    // A bulb sphere fetched with the extra true argument, and a small Ink base
                    // just below it.
                    k.Sphere(palette.Get(new Color(1f, 0.95f, 0.6f), true), 0f, 0.06f, 0.03f, 0.12f, 0.14f, 0.006f);
                    k.Cube(Ink, 0f, -0.04f, 0.03f, 0.06f, 0.05f, 0.006f);
                    return true;
                case "pencil_jacket":
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(Ink, s * 0.03f, -0.02f, 0.03f, 0.01f, 0.5f, 0.006f);
                    k.Cube(new Color(0.95f, 0.6f, 0.65f), 0.12f, 0.12f, 0.032f, 0.06f, 0.04f, 0.004f);
                    k.Cube(new Color(0.85f, 0.65f, 0.4f), 0.12f, 0.05f, 0.032f, 0.06f, 0.1f, 0.004f);
                    return true;
                case "circuit_raincoat":
                    // Hood draws the shared hood first; the Coin traces are then added over the
                    // chest.
                    Hood(k, new Color(0.2f, 0.5f, 0.35f));
                    // Traces step across at x -0.06, -0.02, 0.02 and 0.06, and odd ones are
                    // dropped by 0.06, giving a staggered pattern.
                    for (int wire = 0; wire < 4; wire++)
                        k.Cube(Coin, -0.06f + wire * 0.04f, 0.04f - (wire % 2) * 0.06f, 0.03f, 0.012f, 0.14f, 0.004f);
                    k.Cube(Ink, 0f, 0f, 0.032f, 0.08f, 0.06f, 0.004f);
                    return true;
                case "shield_jacket":
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(Chalk, s * 0.03f, -0.02f, 0.03f, 0.01f, 0.5f, 0.006f);
                    // A square on top and a 45-degree square below at the same x of 0.12 form one
                    // crest shape together.
                    k.Cube(Sky, 0.12f, 0.08f, 0.032f, 0.09f, 0.08f, 0.004f);
                    k.Cube(Sky, 0.12f, 0.03f, 0.032f, 0.06f, 0.06f, 0.004f, 0f, 0f, 45f);
                    return true;
                case "regatta_tank_top":
                case "regatta_sweatshirt":
                    var sail = look == "regatta_tank_top" ? Navy : Chalk;
                    // The mast cube is turned -35 then 35 degrees and each sail piece moves to x
                    // -0.07 or 0.07 with it, so the two sides mirror.
                    for (int s = -1; s <= 1; s += 2)
                    {
                        k.Cube(sail, 0f, 0.02f, 0.03f, 0.018f, 0.24f, 0.005f, 0f, 0f, s * 35f);
                        k.Cube(sail, s * 0.07f, 0.12f, 0.031f, 0.04f, 0.07f, 0.005f, 0f, 0f, s * 35f);
                    }
                    if (look == "regatta_sweatshirt")
                        Hood(k, Navy);
                    return true;
                case "verse_tshirt":
                    // Four text lines step down by 0.05 from y 0.1; odd lines shift right by 0.02
                    // and are 0.04 shorter, so lines alternate between 0.16 and 0.12 wide.
                    for (int line = 0; line < 4; line++)
                        k.Cube(Ink, -0.02f + (line % 2) * 0.02f, 0.1f - line * 0.05f, 0.03f,
                            0.16f - (line % 2) * 0.04f, 0.015f, 0.005f);
                    k.Cube(Garnet, 0.12f, -0.06f, 0.031f, 0.02f, 0.1f, 0.005f, 0f, 0f, -30f);
                    return true;
                case "chef_jacket":
                    // Two columns of three buttons at x -0.05 and 0.05, stepping down from y 0.12
                    // by 0.1.
                    for (int s = -1; s <= 1; s += 2)
                        for (int button = 0; button < 3; button++)
                            k.Sphere(Ink, s * 0.05f, 0.12f - button * 0.1f, 0.035f, 0.03f, 0.03f, 0.01f);
                    k.Cyl(Chalk, 0f, 0.24f, 0f, 0.38f, 0.03f, 0.34f, 0f);
                    return true;
                case "green_garden_apron":
                    // Apron draws the shared apron shape; the two small pieces are placed at z
                    // 0.05 to sit on it.
                    Apron(k, new Color(0.3f, 0.55f, 0.3f));
                    k.Sphere(Tomato, -0.06f, 0.06f, 0.05f, 0.05f, 0.05f, 0.006f);
                    k.Cube(HiVis, 0.06f, 0.06f, 0.05f, 0.02f, 0.06f, 0.006f, 0f, 0f, 15f);
                    return true;
                case "lifeguard_bum_bag":
                    // A belt ring around the waist with the pouch at x 0.06; the two Chalk cubes
                    // on the pouch swap width and height to form a cross.
                    k.Cube(Ink, 0f, -0.24f, 0f, 0.36f, 0.04f, 0.34f);
                    k.Cube(Tomato, 0.06f, -0.24f, 0.07f, 0.2f, 0.1f, 0.08f);
                    k.Cube(Chalk, 0.06f, -0.24f, 0.112f, 0.06f, 0.02f, 0.004f);
                    k.Cube(Chalk, 0.06f, -0.24f, 0.112f, 0.02f, 0.06f, 0.004f);
                    return true;
                case "basketball_shorts":
                    // Three horizontal bars at y -0.14, -0.18 and -0.22 plus one upright bar at x
                    // 0.025 spanning them, laid over the waist band.
                    k.Cube(Chalk, 0f, -0.27f, 0.03f, 0.3f, 0.03f, 0.006f);
                    k.Cube(Chalk, 0f, -0.14f, 0.032f, 0.06f, 0.012f, 0.004f);
                    k.Cube(Chalk, 0f, -0.18f, 0.032f, 0.05f, 0.012f, 0.004f);
                    k.Cube(Chalk, 0f, -0.22f, 0.032f, 0.06f, 0.012f, 0.004f);
                    k.Cube(Chalk, 0.025f, -0.18f, 0.032f, 0.012f, 0.08f, 0.004f);
                    return true;
                case "moon_phases_tshirt":
                    // Five discs at x -0.12, -0.06, 0, 0.06 and 0.12; the first four each get an
                    // overlay shifted left by that phase's entry, and the fifth is left whole
                    // because the array has only four entries.
                    var bites = new[] { 0f, 0.018f, 0.03f, 0.042f };
                    for (int phase = 0; phase < 5; phase++)
                    {
                        float x = -0.12f + phase * 0.06f;
                        k.Sphere(Cream, x, 0.06f, 0.03f, 0.05f, 0.05f, 0.005f);
                        if (phase < bites.Length)
                            k.Sphere(Night, x - bites[phase], 0.06f, 0.032f, 0.05f, 0.052f, 0.005f);
                    }
                    return true;
                case "crescent_moon_pyjamas":
                case "owl_pyjamas":
                    // Three buttons run down the centre for both ids before the patterns are
                    // added.
                    for (int spot = 0; spot < 3; spot++)
                        k.Sphere(Cream, 0f, 0.12f - spot * 0.1f, 0.035f, 0.025f, 0.025f, 0.01f);
                    for (int pair = 0; pair < 4; pair++)
                    {
                        // Four patterns in a 2 by 2 grid: pair 0 at (-0.1, 0.1), pair 1 at (0.1,
                        // 0.1), pair 2 at (-0.1, -0.04) and pair 3 at (0.1, -0.04), using integer
                        // division for the row.
                        var x = (pair % 2 == 0 ? -1 : 1) * 0.1f;
                        var y = 0.1f - (pair / 2) * 0.14f;
                        if (look == "crescent_moon_pyjamas")
                        {
                            k.Sphere(Lemon, x, y, 0.03f, 0.06f, 0.06f, 0.005f);
                            // A blue disc shifted up and right over the Lemon disc leaves only a
                            // crescent of the Lemon one showing.
                            k.Sphere(new Color(0.45f, 0.55f, 0.85f), x + 0.02f, y + 0.01f, 0.032f, 0.05f, 0.05f, 0.005f);
                        }
                        else
                        {
                            k.Sphere(new Color(0.55f, 0.4f, 0.25f), x, y, 0.03f, 0.06f, 0.07f, 0.005f);
                            for (int eye = -1; eye <= 1; eye += 2)
                                k.Sphere(Cream, x + eye * 0.014f, y + 0.012f, 0.033f, 0.02f, 0.02f, 0.004f);
                        }
                    }
                    return true;
                case "film_reel_tshirt":
                    k.Cyl(Ink, 0f, 0.05f, 0.03f, 0.18f, 0.004f, 0.18f, 90f);
                    // Five holes spaced 72 degrees apart on a circle of 0.05 around the reel
                    // centre at y 0.05; Sin feeds the x offset and Cos the y offset, so spoke 0
                    // sits straight above the centre.
                    for (int spoke = 0; spoke < 5; spoke++)
                    {
                        var a = spoke * 72f * Mathf.Deg2Rad;
                        k.Cyl(Cream, Mathf.Sin(a) * 0.05f, 0.05f + Mathf.Cos(a) * 0.05f, 0.033f,
                            0.035f, 0.003f, 0.035f, 90f);
                    }
                    // A tilted strip of film trails off to one side below the reel.
                    k.Cube(Ink, 0.06f, -0.08f, 0.031f, 0.18f, 0.04f, 0.005f, 0f, 0f, -15f);
                    return true;
                case "study_hall_sweatshirt":
                    Hood(k, new Color(0.45f, 0.3f, 0.6f));
                    // A Cream book shape with a thin upright strip of the hood colour down its
                    // centre as the spine.
                    k.Cube(Cream, 0f, 0.06f, 0.03f, 0.16f, 0.1f, 0.005f);
                    k.Cube(new Color(0.45f, 0.3f, 0.6f), 0f, 0.06f, 0.032f, 0.01f, 0.1f, 0.004f);
                    return true;
                default:
                    // Any id not matched above is handed on; its result becomes the result of this
                    // method.
                    return BuildPrizeThirdRingChapter3(look, k, palette);
            }
        }
    }
}
