/*
 * Turns a cosmetic look id into coloured primitives (spheres, cylinders and cubes) added through
 * the Kit passed in, and reports whether the id was recognised. Prize ids that no case here
 * matches pass on to BuildPrizeThirdRing, so prize lookup is a chain of switches. Gadget ids that
 * no case matches end with false. Gadgets with parts that are hidden or turned on their own (the
 * umbrella canopy, the cap rotor) build those parts into separate groups, each filled by its own
 * Kit. BodyColours is a separate lookup that returns plain shirt or trouser colours instead of
 * building shapes.
 */
using DralaRia.Game.World;
using DralaRia.Progression;
using UnityEngine;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// Visual half of the cosmetics system: every look the player can wear is built here
    /// out of simple toy shapes (rounded cubes, spheres, cylinders) rather than shipped
    /// mesh assets. Adding a look means one more <c>case</c> here.
    /// </summary>
    public static partial class CosmeticLooks
    {
        /// <summary>Prize looks: hats, goggles, shirts, coats, packs, gloves and shoes.</summary>
        static bool BuildPrizeChapter4(string look, Kit k, GreyboxPalette palette)
        {
            // Each case adds its pieces and returns true. An id that matches no case drops out of
            // the switch to the BuildPrizeThirdRing call at the end, and that result is returned
            // as is.
            switch (look)
            {
                // The or pattern lets both helmets share one block. The shell, ring and ridge are
                // common to both, and only the colour and the extra pieces below depend on which
                // id came in.
                case "yellow_hard_hat" or "exploration_helmet":
                {
                    // Yellow for the hard hat, sandy tan otherwise. Since this case admits only
                    // two ids, otherwise always means the exploration helmet.
                    var shell = look == "yellow_hard_hat" ? new Color(1f, 0.82f, 0.1f) : new Color(0.85f, 0.78f, 0.6f);
                    k.Sphere(shell, 0f, 0.15f, 0f, 0.7f, 0.44f, 0.7f);
                    k.Cyl(shell, 0f, 0.12f, 0.02f, 0.8f, 0.015f, 0.82f);
                    k.Cube(shell, 0f, 0.36f, 0f, 0.08f, 0.04f, 0.6f);
                    // Only the explorer's helmet gets the leather band, the dark lamp housing and
                    // its bright lens. The lens has a larger third value than the housing (0.36
                    // against 0.32), so it sits just in front of it.
                    if (look == "exploration_helmet")
                    {
                        k.Cyl(Leather, 0f, 0.16f, 0f, 0.705f, 0.03f, 0.705f); // brim
                        k.Cyl(Ink, 0f, 0.26f, 0.32f, 0.14f, 0.04f, 0.14f, 80f);
                        k.Cyl(palette.Get(new Color(1f, 0.95f, 0.7f), true), 0f, 0.265f, 0.36f, 0.1f, 0.005f, 0.1f, 80f);
                    }
                    return true;
                }
                case "storyteller_hat":
                {
                    // A tall indigo cone with a gold ball at the tip.
                    var hat = new Color(0.25f, 0.2f, 0.55f);
                    // The cone is three cylinders, each narrower and higher than the last (0.66,
                    // 0.46, 0.26 wide at 0.2, 0.36, 0.5). The top one is shifted sideways and
                    // tilted, and the gold ball at x 0.18 follows that lean past the top piece's
                    // 0.08.
                    k.Cyl(hat, 0f, 0.2f, 0f, 0.66f, 0.06f, 0.66f);
                    k.Cyl(hat, 0f, 0.36f, -0.02f, 0.46f, 0.12f, 0.46f, -8f);
                    k.Cyl(hat, 0.08f, 0.5f, -0.04f, 0.26f, 0.08f, 0.26f, -10f, 0f, -25f);
                    k.Sphere(palette.Get(new Color(1f, 0.85f, 0.3f), true), 0.18f, 0.56f, -0.05f, 0.1f, 0.1f, 0.1f);
                    // Four small stars spaced 90 degrees apart, offset by 20 degrees from the
                    // axes. For s = 0, a is 20°, giving sin 20° × 0.24 ≈ 0.082 and cos 20° × 0.24
                    // ≈ 0.226. The other three fall at 110°, 200° and 290°.
                    for (int s = 0; s < 4; s++)
                    {
                        float a = (s * 90 + 20) * Mathf.Deg2Rad;
                        k.Sphere(palette.Get(new Color(1f, 0.9f, 0.4f), true), Mathf.Sin(a) * 0.24f, 0.33f,
                            Mathf.Cos(a) * 0.24f, 0.05f, 0.05f, 0.05f);
                    }
                    return true;
                }
                case "star_garden_hat":
                {
                    // Straw hat with a garden of stars ringed around it.
                    k.Cyl(Straw, 0f, 0.2f, 0f, 0.95f, 0.015f, 0.95f);
                    k.Cyl(Straw, 0f, 0.29f, 0f, 0.52f, 0.09f, 0.52f);
                    k.Cyl(new Color(0.3f, 0.65f, 0.35f), 0f, 0.23f, 0f, 0.53f, 0.03f, 0.53f);
                    // Three stars on an arc at -50, 0 and 50 degrees. For i = 1 the angle is zero,
                    // so that star sits at x 0, z 0.27. The same angle is passed again as the
                    // middle rotation value, so each star turns to follow the arc.
                    for (int i = 0; i < 3; i++)
                    {
                        float a = (i * 50f - 50f) * Mathf.Deg2Rad;
                        k.Cube(palette.Get(new Color(1f, 0.85f, 0.25f), true), Mathf.Sin(a) * 0.27f, 0.24f,
                            Mathf.Cos(a) * 0.27f, 0.07f, 0.07f, 0.01f, 0f, i * 50f - 50f, 45f);
                    }
                    k.Sphere(new Color(0.9f, 0.25f, 0.2f), -0.2f, 0.3f, 0.15f, 0.08f, 0.08f, 0.08f);
                    return true;
                }
                case "old_train_cap":
                {
                    // Station-master cap: dark with a red band, brim and a gold cap badge.
                    k.Cyl(Ink, 0f, 0.25f, -0.01f, 0.62f, 0.09f, 0.62f);
                    k.Cyl(new Color(0.75f, 0.15f, 0.15f), 0f, 0.2f, -0.01f, 0.625f, 0.025f, 0.625f);
                    k.Cube(Ink, 0f, 0.15f, 0.3f, 0.38f, 0.03f, 0.16f, -10f);
                    k.Cube(new Color(1f, 0.8f, 0.25f), 0f, 0.26f, 0.31f, 0.1f, 0.06f, 0.01f);
                    return true;
                }
                case "aviator_goggles":
                {
                    // Leather strap across the brow with two round glass lenses.
                    k.Cyl(Leather, 0f, 0.1f, 0f, 0.66f, 0.035f, 0.66f);
                    // i takes only -1 and 1, so the body runs twice and mirrors each eye at x
                    // ±0.11. Each eye is a leather rim, a brass ring and tinted glass, placed a
                    // little further out each time (0.29, 0.33, 0.34) so the inner pieces show
                    // over the outer.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cyl(Leather, i * 0.11f, 0.08f, 0.29f, 0.18f, 0.05f, 0.18f, 90f);
                        k.Cyl(new Color(0.75f, 0.6f, 0.3f), i * 0.11f, 0.08f, 0.33f, 0.15f, 0.01f, 0.15f, 90f);
                        k.Cyl(palette.Get(new Color(0.6f, 0.85f, 1f), true), i * 0.11f, 0.08f, 0.34f, 0.12f, 0.005f, 0.12f, 90f);
                    }
                    return true;
                }
                case "pilot_scarf":
                {
                    // Cream scarf: a wrap at the neck, a tail hanging down the front.
                    k.Cyl(Cream, 0f, 0.02f, 0f, 0.55f, 0.06f, 0.55f);
                    k.Cube(Cream, 0.12f, -0.12f, 0.24f, 0.1f, 0.24f, 0.03f, -10f, 0f, 10f);
                    k.Cube(Cream, -0.18f, 0f, -0.2f, 0.1f, 0.06f, 0.4f, 0f, 30f, 20f); // around the other side
                    return true;
                }
                case "red_bow_tie":
                {
                    // Two bow loops mirrored by i = -1 and 1. The last rotation value i × 15 tilts
                    // them opposite ways, -15 and 15 degrees, on either side of the darker knot
                    // sphere.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cube(new Color(0.85f, 0.12f, 0.15f), i * 0.06f, -0.02f, 0.25f, 0.1f, 0.08f, 0.03f, 0f, 0f, i * 15f);
                    }
                    k.Sphere(new Color(0.65f, 0.08f, 0.1f), 0f, -0.02f, 0.26f, 0.05f, 0.05f, 0.04f);
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Sphere(Cream, i * 0.07f, -0.015f, 0.268f, 0.02f, 0.02f, 0.005f); // polka dots
                    }
                    return true;
                }
                case "reflective_jacket":
                {
                    // Hi-vis panels down the chest with pale reflective stripes.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        // Each chest panel is mirrored and turned by i × 15 degrees. Its two
                        // stripes reuse the same x and the same turn, so they lie along their
                        // panel. They are stepped 0.14 apart (y -0.12 and 0.02) and placed in
                        // front of the panel at 0.04.
                        k.Cube(HiVis, i * 0.14f, -0.04f, 0.01f, 0.13f, 0.55f, 0.05f, 0f, i * 15f, 0f);
                        for (int s = 0; s < 2; s++)
                        {
                            k.Cube(palette.Get(new Color(0.9f, 0.95f, 0.95f), true), i * 0.14f, -0.12f + s * 0.14f, 0.04f,
                                0.13f, 0.035f, 0.004f, 0f, i * 15f, 0f);
                        }
                    }
                    return true;
                }
                case "regatta_raincoat":
                {
                    // Bright red coat, a navy band across the chest.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        // The panels use the same mirrored x ±0.14 and ±15-degree turn as the
                        // hi-vis jacket, so the coats sit on the body alike; only colours and
                        // extras differ.
                        k.Cube(new Color(0.85f, 0.15f, 0.2f), i * 0.14f, -0.04f, 0.01f, 0.13f, 0.55f, 0.05f, 0f, i * 15f, 0f);
                    }
                    k.Cube(Navy, 0f, 0.14f, 0.04f, 0.34f, 0.06f, 0.01f);
                    k.Cube(Cream, 0f, -0.02f, 0.04f, 0.012f, 0.42f, 0.006f); // button seam
                    k.Sphere(new Color(0.85f, 0.15f, 0.2f), 0f, 0.26f, -0.26f, 0.4f, 0.14f, 0.12f); // hood
                    return true;
                }
                case "polar_anorak":
                {
                    // Orange quilted coat with a fleece hood of its own behind the head.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        // These panels are a little thicker than the other coats' (0.14 and 0.06
                        // against 0.13 and 0.05). The zip below is moved out to 0.045 to stay in
                        // front of them.
                        k.Cube(new Color(0.9f, 0.3f, 0.15f), i * 0.14f, -0.04f, 0.01f, 0.14f, 0.55f, 0.06f, 0f, i * 15f, 0f);
                    }
                    k.Sphere(new Color(0.9f, 0.3f, 0.15f), 0f, 0.24f, -0.26f, 0.46f, 0.18f, 0.16f);
                    k.Cyl(Cream, 0f, 0.27f, -0.24f, 0.44f, 0.04f, 0.2f, 70f); // fleece trim
                    k.Cube(Ink, 0f, -0.02f, 0.045f, 0.012f, 0.45f, 0.006f); // zip
                    return true;
                }
                case "polka_dot_shirt":
                {
                    // Warm rainbow dots scattered over the chest.
                    for (int i = 0; i < 12; i++)
                    {
                        // Twelve dots in four columns and three rows. i % 4 picks the column and
                        // the integer division i / 4 picks the row, while odd i rise 0.02 to
                        // stagger them. For i = 5, x = -0.11 + 0.075 = -0.035 and y = 0.1 - 0.08 +
                        // 0.02 = 0.04. The colour index i × 3 is wrapped by the modulo, so it
                        // stays inside any non-empty RainbowBands.
                        k.Sphere(RainbowBands[i * 3 % RainbowBands.Length],
                            -0.11f + (i % 4) * 0.075f, 0.1f - (i / 4) * 0.08f + (i % 2) * 0.02f,
                            0.03f, 0.045f, 0.045f, 0.006f);
                    }
                    return true;
                }
                case "embroidered_coat":
                {
                    // Navy coat with gold trim and little gold embroideries.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        // For each side this adds a panel, then four gold buttons at x ±0.09
                        // stepping 0.09 down from y 0.12, then a gold trim strip at x ±0.19 turned
                        // with its panel.
                        k.Cube(new Color(0.2f, 0.3f, 0.6f), i * 0.15f, -0.08f, 0.01f, 0.13f, 0.6f, 0.05f, 0f, i * 15f, 0f);
                        for (int s = 0; s < 4; s++)
                        {
                            k.Sphere(new Color(1f, 0.8f, 0.25f), i * 0.09f, 0.12f - s * 0.09f, 0.04f, 0.03f, 0.03f, 0.01f);
                        }
                        k.Cube(new Color(1f, 0.8f, 0.25f), i * 0.19f, -0.05f, 0.042f, 0.015f, 0.4f, 0.004f, 0f, i * 15f, 0f);
                    }
                    // Three stacked shirt-front pieces that narrow by 0.02 each (0.12, 0.10, 0.08)
                    // as they step down 0.04.
                    for (int s = 0; s < 3; s++)
                    {
                        k.Cube(Cream, 0f, 0.14f - s * 0.04f, 0.045f, 0.12f - s * 0.02f, 0.03f, 0.01f); // shirt front
                    }
                    return true;
                }
                case "flamenco_shirt":
                {
                    // Cream frills with red trim at the hem.
                    for (int i = 0; i < 10; i++)
                    {
                        // Ten frills in rows of four. (i / 4 % 2) shifts only the middle row, by
                        // half a step of 0.035. i = 6 lands at x = -0.1 + 0.14 + 0.035 = 0.075, y
                        // = 0.02. The last row holds only i = 8 and 9.
                        k.Sphere(Cream, -0.1f + (i % 4) * 0.07f + (i / 4 % 2) * 0.035f,
                            0.1f - (i / 4) * 0.08f, 0.03f, 0.05f, 0.05f, 0.006f);
                    }
                    for (int s = 0; s < 3; s++)
                    {
                        // Three hem bands, each 0.04 lower, 0.04 wider and 0.01 further out than
                        // the one before, so the bands widen toward the bottom.
                        k.Cube(new Color(0.85f, 0.15f, 0.18f), 0f, -0.22f - s * 0.04f, 0.04f + s * 0.01f, 0.36f + s * 0.04f, 0.04f, 0.03f);
                    }
                    return true;
                }
                case "star_pyjamas":
                {
                    // Stars on the front and a crescent above the heart.
                    for (int i = 0; i < 6; i++)
                    {
                        // Six stars in three columns and two rows, each cube turned 45 degrees on
                        // its last axis. i = 4 gives x = -0.1 + 0.1 = 0 and y = 0.1 - 0.12 =
                        // -0.02.
                        k.Cube(palette.Get(new Color(1f, 0.88f, 0.35f), true), -0.1f + (i % 3) * 0.1f,
                            0.1f - (i / 3) * 0.12f + (i % 2) * 0.03f, 0.03f, 0.05f, 0.05f, 0.005f, 0f, 0f, 45f);
                    }
                    // The crescent comes from overlap. The navy disc is slightly smaller, shifted
                    // 0.02 across and 0.01 up from the cream one, and has a larger third value, so
                    // it covers part of the cream disc.
                    k.Sphere(Cream, 0.08f, 0.02f, 0.032f, 0.08f, 0.08f, 0.005f);
                    k.Sphere(Navy, 0.1f, 0.03f, 0.034f, 0.07f, 0.07f, 0.005f); // the crescent notch
                    return true;
                }
                case "hiking_backpack":
                {
                    // A soft green pack on the back: body, one pocket, two straps and a rolled mat.
                    var pack = new Color(0.25f, 0.55f, 0.35f);
                    k.Cube(pack, 0f, 0f, -0.36f, 0.32f, 0.42f, 0.16f);
                    // Color.Lerp toward black darkens the pack green. At 0.25, (0.25, 0.55, 0.35)
                    // becomes about (0.19, 0.41, 0.26); the straps' 0.3 gives (0.175, 0.385,
                    // 0.245). Flap, pocket and straps each get their own shade, and alpha stays 1.
                    k.Cube(Color.Lerp(pack, Color.black, 0.25f), 0f, 0.2f, -0.36f, 0.33f, 0.06f, 0.17f); // top flap
                    k.Cube(Color.Lerp(pack, Color.black, 0.2f), 0f, -0.1f, -0.45f, 0.24f, 0.16f, 0.05f); // pocket
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cube(Color.Lerp(pack, Color.black, 0.3f), i * 0.1f, 0.12f, -0.1f, 0.04f, 0.04f, 0.42f); // strap
                    }
                    k.Cyl(new Color(0.95f, 0.6f, 0.2f), 0f, -0.25f, -0.38f, 0.12f, 0.18f, 0.12f, 0f, 0f, 90f); // rolled mat
                    return true;
                }
                case "site_gloves":
                {
                    // One work glove, yellow with a grey cuff.
                    k.Sphere(new Color(0.95f, 0.75f, 0.2f), 0f, -0.43f, 0f, 0.18f, 0.2f, 0.17f);
                    k.Cyl(new Color(0.3f, 0.32f, 0.35f), 0f, -0.35f, 0f, 0.19f, 0.03f, 0.19f);
                    return true;
                }
                case "bead_bracelet":
                {
                    // Nine beads at 40-degree steps make a full 360-degree ring. i = 2 gives a =
                    // 80°, x ≈ 0.013, z ≈ 0.074. Colours cycle through RainbowBands by i % length.
                    for (int i = 0; i < 9; i++)
                    {
                        float a = i * 40f * Mathf.Deg2Rad;
                        k.Sphere(RainbowBands[i % RainbowBands.Length], Mathf.Cos(a) * 0.075f, -0.36f,
                            Mathf.Sin(a) * 0.075f, 0.035f, 0.035f, 0.035f);
                    }
                    return true;
                }
                case "ballet_slippers":
                {
                    // Soft pink shoes with ribbon bands and a bow at the toe.
                    k.Sphere(new Color(0.98f, 0.75f, 0.8f), 0f, -0.07f, 0.06f, 0.19f, 0.09f, 0.3f);
                    // Two ribbon bands 0.05 apart, at y -0.02 and 0.03, in the same pink as the
                    // shoe.
                    for (int i = 0; i < 2; i++)
                    {
                        k.Cyl(new Color(0.98f, 0.75f, 0.8f), 0f, -0.02f + i * 0.05f, 0f, 0.17f, 0.006f, 0.17f);
                    }
                    k.Sphere(new Color(0.95f, 0.6f, 0.7f), 0f, -0.05f, 0.14f, 0.06f, 0.03f, 0.03f);
                    return true;
                }
            }
            return BuildPrizeThirdRing(look, k, palette);
        }

        static bool BuildGadget(string look, Kit k, GreyboxPalette palette)
        {
            switch (look)
            {
                case "glide_umbrella":
                {
                    // Carried furled over the shoulder; the open canopy is built hidden above the head.
                    var furled = Shapes.Group(FurledPart, k.Parent, Vector3.zero).transform;
                    var spear = new Kit(furled, palette);
                    spear.Cyl(Ink, 0f, 0.12f, -0.36f, 0.025f, 0.42f, 0.025f, 0f, 0f, 12f);
                    spear.Cyl(Coral, 0.02f, 0.2f, -0.37f, 0.11f, 0.2f, 0.11f, 0f, 0f, 12f);
                    spear.Cyl(Cream, 0.02f, 0.2f, -0.37f, 0.115f, 0.04f, 0.115f, 0f, 0f, 12f);
                    spear.Cyl(Brass, -0.07f, -0.3f, -0.36f, 0.06f, 0.05f, 0.06f, 0f, 0f, 90f); // the ferrule
                    spear.Cube(new Color(0.3f, 0.2f, 0.15f), 0f, 0.1f, -0.33f, 0.03f, 0.03f, 0.08f);

                    // The canopy gets its own group, offset 1.05 up and 0.15 back, and every
                    // canopy coordinate below is relative to that point.
                    var canopy = Shapes.Group(CanopyPart, k.Parent, new Vector3(0f, 1.05f, -0.15f)).transform;
                    var spread = new Kit(canopy, palette);
                    // Eight panels at 45-degree steps alternate Coral and Cream by i % 2. Each
                    // panel's centre is (0, -0.08, 0.34) turned about the vertical axis by its
                    // angle. For i = 3 (135°) it lands near (0.24, -0.08, -0.24). A brass tip sits
                    // further out on the same turn, from (0, -0.15, 0.62).
                    const int eight = 8;
                    for (int i = 0; i < eight; i++)
                    {
                        float angle = i * 45f;
                        var rot = Quaternion.Euler(0f, angle, 0f);
                        var end = rot * new Vector3(0f, -0.08f, 0.34f);
                        var panel = spread.Cube(i % 2 == 0 ? Coral : Cream, end.x, end.y, end.z,
                            0.5f, 0.03f, 0.62f, 24f, angle, 0f);
                        // The panel's local rotation is set directly to the same yaw followed by a
                        // 24-degree tilt, so its facing matches the direction its centre was moved
                        // in.
                        panel.transform.localRotation = rot * Quaternion.Euler(24f, 0f, 0f);
                        var control = rot * new Vector3(0f, -0.15f, 0.62f);
                        spread.Sphere(Brass, control.x, control.y, control.z, 0.05f, 0.05f, 0.05f);
                    }
                    spread.Sphere(Brass, 0f, 0.07f, 0f, 0.09f, 0.12f, 0.09f); // the collar
                    spread.Cyl(Ink, 0f, -0.55f, 0f, 0.03f, 0.55f, 0.03f); // the rod
                    // Deactivating the group hides every canopy piece at once: panels, tips,
                    // collar and rod. The furled group stays active.
                    canopy.gameObject.SetActive(false);
                    return true;
                }
                case "feather_boots":
                {
                    k.Cube(Cream, 0f, -0.03f, 0.05f, 0.23f, 0.15f, 0.33f);
                    k.Cube(palette.Get(GadgetSky, true), 0f, -0.11f, 0.05f, 0.24f, 0.03f, 0.34f);
                    // For each mirrored side there is a white feather and a tinted one a little
                    // further out. The tinted one is turned more steeply (i × -32 against i × -20
                    // degrees).
                    for (int i = -1; i <= 1; i += 2)
                    {
                        // A little feather up each calf.
                        k.Cube(Color.white, i * 0.13f, 0.03f, -0.05f, 0.02f, 0.08f, 0.18f, 0f, i * 12f, i * -20f);
                        k.Cube(palette.Get(GadgetSky, true), i * 0.14f, 0.07f, -0.1f, 0.02f, 0.05f, 0.12f, 0f, i * 12f, i * -32f);
                    }
                    return true;
                }
                case "titan_gloves":
                {
                    k.Sphere(new Color(0.85f, 0.18f, 0.18f), 0f, -0.45f, 0f, 0.24f, 0.24f, 0.22f);
                    k.Cyl(Brass, 0f, -0.34f, 0f, 0.2f, 0.04f, 0.2f);
                    // This loop steps -1, 0, 1, unlike the mirrored loops, so it makes three
                    // knuckles at x -0.06, 0 and 0.06.
                    for (int i = -1; i <= 1; i++)
                    {
                        k.Sphere(Brass, i * 0.06f, -0.5f, 0.1f, 0.05f, 0.05f, 0.04f); // knuckles
                    }
                    return true;
                }
                case "secret_glasses":
                {
                    // The lenses are mirrored at x ±0.11. Each is a brass ring with a violet disc
                    // just in front of it (0.312 against 0.3). Below, a brass bridge joins them
                    // and a thin dark stem holds a violet ball above.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cyl(Brass, i * 0.11f, 0.04f, 0.3f, 0.18f, 0.014f, 0.18f, 90f);
                        k.Cyl(palette.Get(Violet, true), i * 0.11f, 0.04f, 0.312f, 0.15f, 0.008f, 0.15f, 90f);
                    }
                    k.Cube(Brass, 0f, 0.05f, 0.31f, 0.06f, 0.02f, 0.02f);
                    k.Cyl(Ink, 0f, 0.13f, 0.3f, 0.012f, 0.06f, 0.012f);
                    k.Sphere(palette.Get(Violet, true), 0f, 0.2f, 0.3f, 0.04f, 0.04f, 0.04f);
                    return true;
                }
                case "whirl_cap":
                {
                    PeakCap(k, GadgetSky, Coral);
                    // The axle on top; the rotor part above it is the one that spins.
                    k.Cyl(Brass, 0f, 0.38f, 0f, 0.03f, 0.06f, 0.03f);
                    // The rotor lives in its own group 0.45 up, just above the axle. Its sphere at
                    // the group origin is the hub, and the blades at x ±0.17 are symmetric about
                    // it, so turning the group turns them about the hub. The two blades have
                    // opposite 12-degree pitch and different colours.
                    var roter = Shapes.Group(RotorPart, k.Parent, new Vector3(0f, 0.45f, 0f)).transform;
                    var blades = new Kit(roter, palette);
                    blades.Sphere(Brass, 0f, 0f, 0f, 0.06f, 0.04f, 0.06f);
                    blades.Cube(Coral, 0.17f, 0f, 0f, 0.3f, 0.015f, 0.07f, 12f);
                    blades.Cube(new Color(1f, 0.85f, 0.25f), -0.17f, 0f, 0f, 0.3f, 0.015f, 0.07f, -12f);
                    return true;
                }
                case "clue_compass":
                {
                    // A brass compass on a chest cord with a red needle.
                    k.Cyl(new Color(0.35f, 0.25f, 0.18f), 0f, 0.02f, 0f, 0.53f, 0.012f, 0.53f);
                    k.Cyl(Brass, 0f, -0.16f, 0.27f, 0.13f, 0.02f, 0.13f, 80f);
                    k.Cyl(Cream, 0f, -0.16f, 0.29f, 0.1f, 0.006f, 0.1f, 80f);
                    // The needle is two thin cubes with the same -10 tilt: a red half above the
                    // centre at y -0.14 and a dark half below at y -0.185.
                    k.Cube(new Color(0.9f, 0.15f, 0.15f), 0f, -0.14f, 0.296f, 0.012f, 0.05f, 0.004f, -10f);
                    k.Cube(Ink, 0f, -0.185f, 0.292f, 0.012f, 0.04f, 0.004f, -10f);
                    return true;
                }
                case "dolphin_band":
                {
                    // A blue band with a grey fin turned -25 degrees and a small pale bead beside
                    // it.
                    k.Cyl(new Color(0.15f, 0.55f, 0.85f), 0f, -0.36f, 0f, 0.18f, 0.035f, 0.18f);
                    k.Cube(new Color(0.55f, 0.62f, 0.7f), 0.08f, -0.33f, 0f, 0.02f, 0.06f, 0.05f, 0f, 0f, -25f);
                    k.Sphere(palette.Get(new Color(0.7f, 0.95f, 1f), true), 0.09f, -0.38f, 0.04f, 0.03f, 0.03f, 0.03f);
                    return true;
                }
                case "rewind_watch":
                {
                    // The strap is flat around the wrist. The brass case and the pale face are
                    // turned 90 degrees, with the face 0.013 further out. A single dark hand
                    // turned 40 degrees sits on the face, and a brass crown sits above the case at
                    // y -0.29.
                    k.Cyl(new Color(0.2f, 0.6f, 0.45f), 0f, -0.36f, 0f, 0.18f, 0.03f, 0.18f);
                    k.Cyl(Brass, 0f, -0.36f, 0.095f, 0.12f, 0.02f, 0.12f, 90f);
                    k.Cyl(palette.Get(new Color(0.6f, 1f, 0.8f), true), 0f, -0.36f, 0.108f, 0.095f, 0.006f, 0.095f, 90f);
                    k.Cube(Ink, -0.015f, -0.345f, 0.114f, 0.01f, 0.04f, 0.004f, 0f, 0f, 40f);
                    k.Sphere(Brass, 0f, -0.29f, 0.095f, 0.025f, 0.025f, 0.025f);
                    return true;
                }
                case "portal_belt":
                {
                    // A dark belt loop with a brass buckle and a violet disc on its front. The two
                    // side studs at x ±0.15 are written out rather than looped.
                    k.Cube(Ink, 0f, -0.26f, -0.14f, 0.36f, 0.06f, 0.34f);
                    k.Cyl(Brass, 0f, -0.26f, 0.035f, 0.13f, 0.02f, 0.13f, 90f);
                    k.Cyl(palette.Get(Violet, true), 0f, -0.26f, 0.05f, 0.09f, 0.006f, 0.09f, 90f);
                    k.Cube(Brass, 0.15f, -0.26f, 0.025f, 0.04f, 0.04f, 0.02f);
                    k.Cube(Brass, -0.15f, -0.26f, 0.025f, 0.04f, 0.04f, 0.02f);
                    return true;
                }
                case "frost_boots":
                {
                    // Chunky ice boots: pale body, a glitter sole and a little snow dusting the toes.
                    var frost = new Color(0.6f, 0.85f, 1f);
                    // The body and sole repeat the feather boots' sizes and places, with a white
                    // cuff added on top.
                    k.Cube(frost, 0f, -0.03f, 0.05f, 0.23f, 0.15f, 0.33f);
                    k.Cube(Color.white, 0f, 0.07f, 0f, 0.25f, 0.07f, 0.25f);
                    k.Cube(palette.Get(new Color(0.75f, 0.95f, 1f), true), 0f, -0.11f, 0.05f, 0.24f, 0.03f, 0.34f);
                    // Steps -1, 0, 1 for three small diamonds at x -0.07, 0 and 0.07 along the
                    // toe.
                    for (int i = -1; i <= 1; i++)
                    {
                        k.Cube(Color.white, i * 0.07f, -0.02f, 0.225f, 0.03f, 0.06f, 0.02f, 0f, 0f, 45f);
                    }
                    return true;
                }
                case "pocket_pack":
                {
                    // A soft navy pack with one round pocket and little stars on it.
                    var pack = new Color(0.16f, 0.2f, 0.45f);
                    k.Sphere(pack, 0f, 0f, -0.37f, 0.34f, 0.4f, 0.2f);
                    k.Sphere(palette.Get(Violet, true), 0f, 0.05f, -0.46f, 0.2f, 0.2f, 0.04f); // pocket
                    // Four stars in a 2×2 grid. i % 2 picks x -0.06 or 0.06, and i / 2 picks y
                    // 0.12 or 0. The straps below match the hiking backpack's size and shade.
                    for (int i = 0; i < 4; i++)
                    {
                        k.Sphere(palette.Get(new Color(1f, 0.95f, 0.6f), true), -0.06f + (i % 2) * 0.12f,
                            0.12f - (i / 2) * 0.12f, -0.48f, 0.025f, 0.025f, 0.02f);
                    }
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cube(Color.Lerp(pack, Color.black, 0.3f), i * 0.1f, 0.12f, -0.1f, 0.04f, 0.04f, 0.42f);
                    }
                    return true;
                }
                case "regroup_whistle":
                {
                    // A red toy whistle on a cord around the neck.
                    k.Cyl(new Color(0.35f, 0.25f, 0.18f), 0f, 0.02f, 0f, 0.53f, 0.012f, 0.53f);
                    k.Cyl(new Color(0.9f, 0.2f, 0.2f), 0f, -0.16f, 0.29f, 0.07f, 0.06f, 0.07f, 0f, 0f, 90f);
                    k.Cube(Brass, 0.07f, -0.16f, 0.29f, 0.05f, 0.04f, 0.05f);
                    k.Sphere(Cream, -0.02f, -0.16f, 0.33f, 0.025f, 0.025f, 0.01f);
                    k.Sphere(Cream, 0.02f, -0.16f, 0.33f, 0.025f, 0.025f, 0.01f);
                    return true;
                }
            }
            // An id that none of the gadget cases knows ends here with false. Unlike the prize
            // switch, there is no further stage to try.
            return false;
        }

        /// <summary>
        /// True with the shirt colour for a shirt look; for the two trouser styles, false with
        /// the trouser colour set. Other looks are handed on to the remaining table.
        /// </summary>
        public static bool BodyColours(string look, out Color shirt, out Color? trousers)
        {
            // Out parameters must be assigned on every path, so trousers starts as null. Every
            // shirt case, and any id sent on to BodyColoursMore, leaves it null; only the two
            // trouser cases overwrite it.
            trousers = null;
            // Shirt cases set the colour and return true at once. Ids can share a colour:
            // abc_shirt and rainbow_shirt both give Cream.
            switch (look)
            {
                case "gym_shirt": shirt = new Color(0.25f, 0.64f, 0.3f); return true;
                case "abc_shirt": shirt = Cream; return true;
                case "skeleton_shirt": shirt = new Color(0.15f, 0.15f, 0.18f); return true;
                case "rainbow_shirt": shirt = Cream; return true;
                case "staff_shirt": shirt = new Color(0.6f, 0.8f, 0.95f); return true;
                case "hello_shirt": shirt = new Color(0.85f, 0.2f, 0.22f); return true;
                case "zennebex_hoodie": shirt = new Color(0.1f, 0.4f, 0.75f); return true;
                case "emotions_shirt": shirt = new Color(1f, 0.85f, 0.35f); return true;
                case "rainbow_hoodie": shirt = new Color(0.55f, 0.35f, 0.85f); return true;
                case "blue_overalls":
                    // shirt must still be assigned, so it gets default. The false return is what
                    // marks it as not meant to be used for these looks.
                    shirt = default;
                    trousers = new Color(0.2f, 0.35f, 0.75f);
                    return false;
                case "basketball_shorts":
                    shirt = default;
                    trousers = new Color(0.85f, 0.22f, 0.2f);
                    return false;
            }
            // Any other id goes to BodyColoursMore, and its return value and shirt colour are
            // passed back unchanged, with trousers still null.
            return BodyColoursMore(look, out shirt);
        }
    }
}
