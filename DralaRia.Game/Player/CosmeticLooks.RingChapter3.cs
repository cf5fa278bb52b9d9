/*
 * Maps cosmetic look strings to a shirt colour and to primitive shapes added to a Kit, as one link
 * in a chain of lookups. Each method switches on the look. A match either sets the colour or adds
 * the shapes, then returns true. An unmatched look is passed to the next chapter's method of the
 * same kind. The colour chain ends in BodyColoursThirdRingChapter4, which returns false. Looks
 * listed in both switches, such as the tunics and the 1868 coat, draw their main pieces in the
 * same colour the colour lookup returns for them.
 */
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Player
{
    public static partial class CosmeticLooks
    {
        /// <summary>
        /// Returns true with the shirt colour for eight looks and otherwise defers to
        /// BodyColoursThirdRingChapter4. Matching is exact and case-sensitive. A null look matches
        /// no case, so it also falls through to that method.
        /// </summary>
        private static bool BodyColoursThirdRingChapter3(string look, out Color shirt)
        {
            switch (look)
            {
                case "greek_border_tunic":
                    shirt = Linen;
                    return true;
                case "lydian_tunic":
                    shirt = Saffron;
                    return true;
                case "athens_white_tunic":
                    shirt = Chalk;
                    return true;
                case "red_roman_tunic":
                    shirt = Tomato;
                    return true;
                case "shipboard_shirt_1492":
                    shirt = Linen;
                    return true;
                case "tank_top_1896":
                    shirt = Chalk;
                    return true;
                case "old_striped_swimsuit":
                    shirt = Navy;
                    return true;
                case "long_coat_1868":
                    // This literal is repeated for the coat panels in BuildPrizeThirdRingChapter3,
                    // so a change here needs the same change there for the body and coat to match.
                    shirt = new Color(0.3f, 0.22f, 0.18f);
                    return true;
            }
            return BodyColoursThirdRingChapter4(look, out shirt);
        }

        /// <summary>
        /// Adds the shapes for a look to k and returns true when this chapter handles it. The
        /// default case hands the look to BuildPrizeThirdRingChapter4, and that call's result is
        /// returned. palette is used only for a few colours, passed through palette.Get.
        /// </summary>
        private static bool BuildPrizeThirdRingChapter3(string look, Kit k, GreyboxPalette palette)
        {
            switch (look)
            {
                case "florentine_velvet_hat":
                    k.Sphere(Garnet, 0.05f, 0.24f, -0.02f, 0.74f, 0.2f, 0.72f);
                    k.Cyl(Coin, 0f, 0.2f, -0.01f, 0.6f, 0.025f, 0.6f);
                    return true;
                case "kite_brim_hat":
                    k.Cyl(Straw, 0f, 0.22f, 0f, 0.96f, 0.015f, 0.96f);
                    k.Cyl(Straw, 0f, 0.32f, 0f, 0.54f, 0.1f, 0.54f);
                    k.Cyl(Sky, 0f, 0.25f, 0f, 0.55f, 0.03f, 0.55f);
                    k.Cube(Tomato, 0.22f, 0.34f, 0.2f, 0.12f, 0.12f, 0.01f, 0f, 40f, 45f);
                    // Three small cubes alternate Lemon and Sky. Each one steps +0.02 in the first
                    // coordinate argument and -0.05 in the second, so i=2 lands at 0.28, 0.15.
                    for (int i = 0; i < 3; i++)
                    {
                        k.Cube(i % 2 == 0 ? Lemon : Sky, 0.24f + i * 0.02f, 0.25f - i * 0.05f, 0.24f, 0.04f, 0.025f, 0.006f, 0f, 40f, 30f);
                    }

                    return true;
                case "top_hat_1812":
                    k.Cyl(Felt, 0f, 0.2f, 0f, 0.78f, 0.015f, 0.78f);
                    k.Cyl(Felt, 0f, 0.43f, 0f, 0.5f, 0.22f, 0.5f);
                    k.Cyl(new Color(0.2f, 0.35f, 0.25f), 0f, 0.26f, 0f, 0.505f, 0.04f, 0.505f);
                    return true;
                case "printer_paper_hat":
                    k.Cube(Cream, 0f, 0.25f, -0.01f, 0.6f, 0.12f, 0.6f);
                    k.Cube(Cream, 0f, 0.34f, -0.01f, 0.5f, 0.06f, 0.5f);
                    // Three ink marks are spaced 0.1 apart in the first coordinate, at -0.1, 0 and
                    // 0.1.
                    for (int i = 0; i < 3; i++)
                    {
                        k.Cube(Ink, -0.1f + i * 0.1f, 0.25f, 0.292f, 0.08f, 0.01f, 0.004f);
                    }

                    return true;
                case "telegraph_visor":
                    k.Cyl(Ink, 0f, 0.18f, -0.01f, 0.64f, 0.025f, 0.64f);
                    k.Cube(palette.Get(new Color(0.3f, 0.75f, 0.45f)), 0f, 0.18f, 0.36f, 0.4f, 0.015f, 0.2f, -15f, 0f, 0f);
                    return true;
                case "quarry_wool_cap":
                    k.Sphere(Wool, 0f, 0.14f, -0.01f, 0.68f, 0.5f, 0.68f);
                    // Lerp with t=0.2 toward black scales Wool's RGB channels to 80%, giving a
                    // darker band from the same base colour.
                    k.Cyl(Color.Lerp(Wool, Color.black, 0.2f), 0f, 0.12f, -0.01f, 0.69f, 0.05f, 0.69f);
                    return true;
                case "silk_turban":
                    // Four stacked bands, each 0.07 higher and 0.08 narrower than the last, with
                    // alternating colour and a last rotation argument of +6 or -6. For example,
                    // i=3 gives height 0.35 and width 0.46.
                    for (int i = 0; i < 4; i++)
                    {
                        k.Cyl(i % 2 == 0 ? Saffron : Garnet, 0f, 0.14f + i * 0.07f, -0.01f, 0.7f - i * 0.08f, 0.04f, 0.7f - i * 0.08f, 0f, 0f, i % 2 == 0 ? 6f : -6f);
                    }

                    k.Sphere(Coin, 0f, 0.24f, 0.33f, 0.07f, 0.07f, 0.03f);
                    return true;
                case "chinampa_straw_hat":
                    k.Cyl(Straw, 0f, 0.22f, 0f, 1f, 0.015f, 1f);
                    k.Cyl(Straw, 0f, 0.3f, 0f, 0.5f, 0.08f, 0.5f);
                    k.Cyl(Straw, 0f, 0.4f, 0f, 0.3f, 0.04f, 0.3f);
                    k.Cyl(new Color(0.85f, 0.3f, 0.5f), 0f, 0.25f, 0f, 0.51f, 0.025f, 0.51f);
                    return true;
                case "scutari_white_cap":
                    k.Sphere(Chalk, 0f, 0.16f, -0.05f, 0.66f, 0.42f, 0.62f);
                    k.Cyl(Chalk, 0f, 0.1f, -0.01f, 0.67f, 0.03f, 0.67f);
                    return true;
                case "astronomy_cap_1610":
                    k.Sphere(Night, 0f, 0.16f, -0.01f, 0.68f, 0.42f, 0.68f);
                    k.Cyl(Coin, 0f, 0.13f, -0.01f, 0.69f, 0.03f, 0.69f);
                    for (int i = 0; i < 4; i++)
                    {
                        // The angles are 30, 120, 210 and 300 degrees, which places four dots on a
                        // circle of radius 0.25. For i=0, sin 30° = 0.5 gives x = 0.125, and cos
                        // 30° ≈ 0.866 gives z ≈ 0.2165 - 0.01 ≈ 0.207.
                        float a = (i * 90f + 30f) * Mathf.Deg2Rad;
                        k.Sphere(palette.Get(Lemon, true), Mathf.Sin(a) * 0.25f, 0.27f, Mathf.Cos(a) * 0.25f - 0.01f, 0.04f, 0.04f, 0.04f);
                    }

                    return true;
                case "bowler_hat_1895":
                    k.Cyl(Felt, 0f, 0.2f, 0f, 0.74f, 0.015f, 0.74f);
                    k.Sphere(Felt, 0f, 0.28f, 0f, 0.56f, 0.3f, 0.56f);
                    k.Cyl(Garnet, 0f, 0.23f, 0f, 0.565f, 0.025f, 0.565f);
                    return true;
                case "student_cap":
                    k.Sphere(Navy, 0f, 0.14f, -0.01f, 0.66f, 0.36f, 0.66f);
                    k.Cube(Ink, 0f, 0.31f, -0.01f, 0.56f, 0.03f, 0.56f, 0f, 45f, 0f);
                    k.Cube(Coin, 0.2f, 0.2f, 0.18f, 0.012f, 0.18f, 0.012f);
                    return true;
                case "green_rim_sunglasses":
                    // i takes only -1 and 1, so the frame and lens are mirrored at ±0.11 on the
                    // first coordinate. The single cube after the loop bridges them at zero.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cyl(Leaf, i * 0.11f, 0.04f, 0.3f, 0.16f, 0.012f, 0.16f, 90f, 0f, 0f);
                        k.Cyl(palette.Get(new Color(0.2f, 0.3f, 0.25f), false), i * 0.11f, 0.04f, 0.31f, 0.13f, 0.008f, 0.13f, 90f, 0f, 0f);
                    }

                    k.Cube(Leaf, 0f, 0.05f, 0.31f, 0.06f, 0.015f, 0.01f);
                    return true;
                case "barter_bead_necklace":
                case "seed_necklace":
                    // Both necklaces share one layout: nine beads at angles from -80° to 80° in
                    // 20° steps. The middle bead (i=4, angle 0) sits at x 0, y -0.06, z 0.25. The
                    // barter necklace cycles RainbowBands with a modulo, so it wraps for any band
                    // count. The seed necklace alternates two browns.
                    for (int i = 0; i < 9; i++)
                    {
                        float a = (i - 4) * 20f * Mathf.Deg2Rad;
                        Color bead = look == "barter_bead_necklace" ? RainbowBands[i % RainbowBands.Length] : i % 2 == 0 ? new Color(0.55f, 0.35f, 0.2f) : new Color(0.85f, 0.7f, 0.4f);
                        k.Sphere(bead, Mathf.Sin(a) * 0.24f, -0.02f - Mathf.Cos(a) * 0.04f, Mathf.Cos(a) * 0.25f, 0.05f, 0.05f, 0.05f);
                    }

                    return true;
                case "colour_neckerchief":
                case "egyptian_linen_scarf":
                    // The colour is chosen once so the ring and the hanging cube always match for
                    // each of the two looks.
                    Color scarf = look == "colour_neckerchief" ? Sky : Linen;
                    k.Cyl(scarf, 0f, 0.02f, 0f, 0.53f, 0.04f, 0.53f);
                    k.Cube(scarf, 0f, -0.07f, 0.24f, 0.18f, 0.16f, 0.03f, -15f, 0f, 45f);
                    if (look == "colour_neckerchief")
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            // Indexes 0, 2 and 4 are read, so RainbowBands must hold at least five
                            // entries here. Each stripe is 0.04 lower and 0.025 narrower than the
                            // one above.
                            k.Cube(RainbowBands[i * 2], 0f, -0.04f - i * 0.04f, 0.258f, 0.1f - i * 0.025f, 0.012f, 0.006f, -15f, 0f, 0f);
                        }
                    }
                    else
                    {
                        k.Cyl(Saffron, 0f, 0.02f, 0f, 0.535f, 0.01f, 0.535f);
                    }

                    return true;
                case "patterned_knit_scarf":
                    // A neck ring plus one tilted hanging end. The pattern loop below reuses the
                    // end's first two rotation values so its diamonds lie on the same slope.
                    k.Cyl(Tomato, 0f, 0.02f, 0f, 0.55f, 0.05f, 0.55f);
                    k.Cube(Tomato, 0.1f, -0.14f, 0.24f, 0.1f, 0.26f, 0.04f, -12f, 0f, 8f);
                    for (int i = 0; i < 3; i++)
                    {
                        k.Cube(i % 2 == 0 ? Cream : Lemon, 0.1f, -0.06f - i * 0.08f, 0.262f, 0.05f, 0.05f, 0.01f, -12f, 0f, 45f);
                    }

                    return true;
                case "white_lace_collar":
                    k.Cyl(Chalk, 0f, 0.01f, 0f, 0.62f, 0.02f, 0.56f);
                    // Nine lobes from -72° to 72° in 18° steps trace an ellipse with radius 0.3 on
                    // the first axis and 0.27 on the third. This makes the collar slightly wider
                    // than it is deep.
                    for (int i = 0; i < 9; i++)
                    {
                        float a = (i - 4) * 18f * Mathf.Deg2Rad;
                        k.Sphere(Chalk, Mathf.Sin(a) * 0.3f, -0.01f, Mathf.Cos(a) * 0.27f, 0.06f, 0.03f, 0.06f);
                    }

                    return true;
                case "greek_leather_sandals":
                    k.Cube(Leather, 0f, -0.08f, 0.05f, 0.2f, 0.025f, 0.3f);
                    k.Cube(Leather, 0f, -0.05f, 0.14f, 0.04f, 0.03f, 0.12f);
                    // Four straps rise 0.04 apart, alternating a tilt of +8 and -8 on the last
                    // rotation argument so they cross.
                    for (int i = 0; i < 4; i++)
                    {
                        k.Cyl(Leather, 0f, -0.03f + i * 0.04f, 0f, 0.17f, 0.008f, 0.17f, 0f, 0f, i % 2 == 0 ? 8f : -8f);
                    }

                    return true;
                case "greek_border_tunic":
                case "athens_white_tunic":
                case "red_roman_tunic":
                case "lydian_tunic":
                    // The base colour for each tunic equals the shirt colour
                    // BodyColoursThirdRingChapter3 returns for it. In the border chain,
                    // athens_white_tunic is the look that falls through to Sky.
                    Color tunicBase = look == "red_roman_tunic" ? Tomato : look == "lydian_tunic" ? Saffron : look == "athens_white_tunic" ? Chalk : Linen;
                    Color tunicBorder = look == "greek_border_tunic" ? Navy : look == "red_roman_tunic" ? Coin : look == "lydian_tunic" ? Purple : Sky;
                    k.Cube(tunicBase, 0f, -0.25f, 0.02f, 0.34f, 0.2f, 0.04f);
                    k.Cyl(tunicBase, 0f, -0.44f, 0f, 0.185f, 0.012f, 0.185f);
                    k.Cube(tunicBorder, 0f, -0.34f, 0.042f, 0.34f, 0.025f, 0.005f);
                    if (look == "greek_border_tunic")
                    {
                        // Five narrow Navy marks are spaced 0.06 apart, from -0.12 to 0.12, just
                        // above the border strip.
                        for (int i = 0; i < 5; i++)
                        {
                            k.Cube(Navy, -0.12f + i * 0.06f, -0.31f, 0.043f, 0.012f, 0.03f, 0.004f);
                        }
                    }

                    if (look == "athens_white_tunic")
                    {
                        k.Cube(tunicBorder, -0.1f, 0.12f, 0.03f, 0.04f, 0.3f, 0.005f, 0f, 0f, -20f);
                    }

                    if (look == "lydian_tunic")
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            k.Sphere(Coin, -0.09f + i * 0.06f, 0.12f, 0.032f, 0.035f, 0.035f, 0.006f);
                        }
                    }

                    if (look == "red_roman_tunic")
                    {
                        k.Cube(Leather, 0f, -0.14f, 0.035f, 0.34f, 0.04f, 0.006f);
                    }

                    return true;
                case "shipboard_shirt_1492":
                    k.Cube(Ink, 0f, 0.1f, 0.031f, 0.01f, 0.14f, 0.005f);
                    // The two laces are mirrored by i = -1 and 1, which also flips their rotation
                    // between -30 and 30.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cube(Leather, i * 0.02f, 0.08f, 0.032f, 0.02f, 0.008f, 0.004f, 0f, 0f, i * 30f);
                    }

                    k.Cube(Leather, 0f, -0.2f, 0.033f, 0.34f, 0.04f, 0.006f);
                    return true;
                case "tank_top_1896":
                    k.Cube(Navy, 0f, 0f, 0.031f, 0.34f, 0.04f, 0.005f);
                    k.Cube(Navy, 0f, 0.08f, 0.031f, 0.06f, 0.06f, 0.005f);
                    return true;
                case "old_striped_swimsuit":
                    // Five chalk stripes run from 0.12 down to -0.16 in 0.07 steps. They are laid
                    // over a body that BodyColoursThirdRingChapter3 colours Navy.
                    for (int i = 0; i < 5; i++)
                    {
                        k.Cube(Chalk, 0f, 0.12f - i * 0.07f, 0.03f, 0.34f, 0.025f, 0.005f);
                    }

                    k.Cube(Navy, 0f, -0.3f, 0.02f, 0.34f, 0.14f, 0.04f);
                    return true;
                case "long_coat_1868":
                    // Two mirrored coat panels, each tilted 12 on the second rotation argument in
                    // opposite directions. Each panel carries three buttons at ±0.05 and heights
                    // 0.12, 0.02 and -0.08, six in total.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cube(new Color(0.3f, 0.22f, 0.18f), i * 0.13f, -0.12f, 0.01f, 0.13f, 0.7f, 0.04f, 0f, i * 12f);
                        for (int b = 0; b < 3; b++)
                        {
                            k.Sphere(Coin, i * 0.05f, 0.12f - b * 0.1f, 0.035f, 0.025f, 0.025f, 0.01f);
                        }
                    }

                    return true;
                case "victorian_check_waistcoat":
                case "silk_waistcoat_1826":
                case "builders_leather_vest":
                    // builders_leather_vest is the look that falls through to Leather in this
                    // chain.
                    Color wc = look == "victorian_check_waistcoat" ? new Color(0.55f, 0.45f, 0.3f) : look == "silk_waistcoat_1826" ? new Color(0.2f, 0.4f, 0.4f) : Leather;
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cube(wc, i * 0.14f, 0f, 0f, 0.14f, 0.5f, 0.04f, 0f, i * 15f, 0f);
                        if (look == "victorian_check_waistcoat")
                        {
                            for (int j = 0; j < 4; j++)
                            {
                                k.Cube(Ink, i * 0.14f, 0.15f - j * 0.1f, 0.022f, 0.14f, 0.012f, 0.004f, 0f, i * 15f, 0f);
                            }

                            k.Cube(Ink, i * 0.14f, 0f, 0.023f, 0.012f, 0.5f, 0.004f, 0f, i * 15f, 0f);
                        }
                        else if (look == "silk_waistcoat_1826")
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                k.Sphere(Coin, i * 0.07f, 0.12f - j * 0.1f, 0.03f, 0.025f, 0.025f, 0.01f);
                            }
                        }
                        else
                        {
                            // A pocket 20% darker than Leather is placed lower on each vest panel.
                            k.Cube(Color.Lerp(Leather, Color.black, 0.2f), i * 0.14f, -0.1f, 0.023f, 0.1f, 0.08f, 0.006f, 0f, i * 15f);
                        }
                    }

                    return true;
                case "inky_print_apron":
                case "long_apron_1847":
                case "pocket_garden_apron":
                    // Apron receives the chosen base colour first. Each look then adds its own
                    // detail on top.
                    Apron(k, look == "inky_print_apron" ? Cream : look == "long_apron_1847" ? Chalk : Moss);
                    if (look == "inky_print_apron")
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // Integer precedence makes i % 2 * 0.12 alternate between 0 and 0.12,
                            // so the ink blots zigzag between heights 0.05 and -0.07.
                            k.Sphere(Ink, -0.1f + i * 0.07f, 0.05f - i % 2 * 0.12f, 0.05f, 0.04f, 0.03f, 0.006f);
                        }
                    }
                    else if (look == "long_apron_1847")
                    {
                        k.Cube(Chalk, 0f, -0.35f, 0.03f, 0.3f, 0.2f, 0.03f);
                    }
                    else
                    {
                        for (int i = -1; i <= 1; i += 2)
                        {
                            // Lerp with t=0.25 keeps 75% of Moss's RGB, giving two darker mirrored
                            // pockets at ±0.08.
                            k.Cube(Color.Lerp(Moss, Color.black, 0.25f), i * 0.08f, -0.03f, 0.05f, 0.1f, 0.09f, 0.006f);
                        }
                    }

                    return true;
                case "fair_wool_cape":
                case "la_mancha_cape":
                case "chess_crown_cape":
                case "roman_travel_cape":
                case "velvet_cape_1609":
                case "hooded_wool_cape":
                    // hooded_wool_cape is the look that falls through to Wool in this chain.
                    Color cape = look == "fair_wool_cape" ? new Color(0.55f, 0.35f, 0.2f) : look == "la_mancha_cape" ? new Color(0.45f, 0.4f, 0.32f) : look == "chess_crown_cape" ? Ink : look == "roman_travel_cape" ? new Color(0.65f, 0.25f, 0.2f) : look == "velvet_cape_1609" ? Night : Wool;
                    k.Cube(cape, 0f, -0.15f, -0.2f, 0.5f, 0.75f, 0.03f);
                    k.Cyl(cape, 0f, 0.2f, -0.05f, 0.5f, 0.03f, 0.36f);
                    // The three wool capes get a Leather clasp. The other three get Coin.
                    k.Sphere(look == "fair_wool_cape" || look == "la_mancha_cape" || look == "hooded_wool_cape" ? Leather : Coin, 0f, 0.17f, 0.14f, 0.05f, 0.05f, 0.02f);
                    if (look == "hooded_wool_cape")
                    {
                        Hood(k, Wool);
                    }

                    if (look == "chess_crown_cape")
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            // i / 2 is integer division, so rows drop 0.18 per pair while odd
                            // squares shift right and up 0.09. The result is y 0.08 and 0.17, then
                            // -0.1 and -0.01, then -0.28 and -0.19, giving a staggered pattern.
                            k.Cube(Cream, i % 2 == 0 ? -0.09f : 0.09f, 0.08f - i / 2 * 0.18f + i % 2 * 0.09f, -0.218f, 0.09f, 0.09f, 0.006f);
                        }
                    }

                    if (look == "velvet_cape_1609")
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // Four star dots sit 0.1 apart from -0.15 to 0.15, alternating between
                            // heights -0.1 and -0.25.
                            k.Sphere(palette.Get(Lemon, true), -0.15f + i * 0.1f, -0.1f - i % 2 * 0.15f, -0.218f, 0.04f, 0.04f, 0.006f);
                        }
                    }

                    if (look == "roman_travel_cape")
                    {
                        k.Cube(Coin, 0f, -0.48f, -0.218f, 0.5f, 0.03f, 0.006f);
                    }

                    return true;
                default:
                    // Any look not listed above is handed to the next chapter's builder.
                    return BuildPrizeThirdRingChapter4(look, k, palette);
            }
        }

        /// <summary>
        /// The last link of the colour chain. A look it does not list returns false, so callers
        /// must check the result before using shirt.
        /// </summary>
        private static bool BodyColoursThirdRingChapter4(string look, out Color shirt)
        {
            switch (look)
            {
                case "sequin_jacket":
                    shirt = Purple;
                    return true;
                case "blue_savings_jacket":
                    shirt = Sky;
                    return true;
                case "patched_overalls":
                    shirt = Denim;
                    return true;
                case "sea_explorer_overalls":
                    shirt = Sea;
                    return true;
                case "press_yellow_raincoat":
                    shirt = Lemon;
                    return true;
                case "expedition_anorak":
                    shirt = Tomato;
                    return true;
                case "red_wetsuit":
                    shirt = Tomato;
                    return true;
                case "green_wetsuit":
                    shirt = Leaf;
                    return true;
                case "cycling_jersey":
                    shirt = Sky;
                    return true;
                case "reflective_raincoat":
                    shirt = HiVis;
                    return true;
                case "green_work_overalls":
                    shirt = Moss;
                    return true;
                case "blue_astronaut_suit":
                    shirt = Navy;
                    return true;
                case "star_director_jacket":
                    shirt = Ink;
                    return true;
            }
            // The out parameter must be assigned before returning. default gives a Color with all
            // four channels at zero.
            shirt = default;
            return false;
        }
    }
}
