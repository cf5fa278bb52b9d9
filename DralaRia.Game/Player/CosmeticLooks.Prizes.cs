/*
 * Turns a look id into a set of coloured primitive shapes on an anchor transform, and maps
 * shirt-type look ids to a chest colour. BuildPrize creates one Kit from the anchor and palette,
 * matches the id against its cases, and draws the pieces through Kit's Cube, Cyl and Sphere calls.
 * The shared shapes come from PeakCap, Apron and Hood. BuildPrize returns true for every id it
 * handles here; any other id goes on to BuildPrizeMore with the same Kit. BodyColoursThirdRing
 * follows the same pattern: it answers for its own ids and hands the rest on to
 * BodyColoursThirdRingChapter2.
 */
using DralaRia.Content;
using DralaRia.Game.World;
using DralaRia.Progression;
using UnityEngine;

namespace DralaRia.Game.Player
{
    public static partial class CosmeticLooks
    {
        // ------------------------------------------------------------------ PRIZES (torso+head)

        /// <summary>
        /// Builds the prize of <paramref name="look"/> on <paramref name="anchor"/>. Looks not
        /// handled here are passed on to <c>BuildPrizeMore</c>.
        /// </summary>
        private static bool BuildPrize(string look, Transform anchor, GreyboxPalette palette)
        {
            // One Kit is built before the switch and shared by every case, by the shape helpers
            // and by the BuildPrizeMore fallback, so an unhandled id reuses it rather than
            // building another.
            Kit k = new Kit(anchor, palette);
            // The match is an exact, case-sensitive string compare, so a null or misspelt id
            // matches no case and drops through to BuildPrizeMore at the end.
            switch (look)
            {
                // ---- HEADWEAR --------------------------------------------------------
                case "shop_cap":
                    // Glowing pieces get their colour through palette.Get with glow: true, while
                    // plain pieces pass a Color straight to the Kit call.
                    PeakCap(k, new Color(0.2f, 0.6f, 0.35f), Color.white);
                    k.Cyl(palette.Get(new Color(1f, 0.8f, 0.25f), glow: true), 0f, 0.27f, 0.25f, 0.12f, 0.01f, 0.12f, 60f);
                    return true;
                case "flash_cap":
                    PeakCap(k, new Color(0.15f, 0.2f, 0.3f), new Color(0.15f, 0.2f, 0.3f));
                    // The two glowing pieces are offset from each other and take opposite final
                    // angles, -25 and 25 degrees.
                    k.Cube(palette.Get(new Color(1f, 0.9f, 0.2f), glow: true), 0.02f, 0.30f, 0.24f, 0.04f, 0.10f, 0.01f, -40f, 0f, -25f);
                    k.Cube(palette.Get(new Color(1f, 0.9f, 0.2f), glow: true), -0.01f, 0.24f, 0.27f, 0.04f, 0.10f, 0.01f, -40f, 0f, 25f);
                    return true;
                case "mechanic_cap":
                    PeakCap(k, new Color(0.35f, 0.42f, 0.5f), new Color(0.85f, 0.15f, 0.15f));
                    k.Cube(new Color(0.75f, 0.77f, 0.82f), 0f, 0.28f, 0.25f, 0.03f, 0.12f, 0.01f, -45f, 0f, 30f);
                    return true;
                case "sport_headband":
                    // The white second cylinder is slightly wider (0.665 against 0.66) and much
                    // thinner than the red band, so it shows as a thin stripe round it.
                    k.Cyl(new Color(0.95f, 0.3f, 0.3f), 0f, 0.13f, 0f, 0.66f, 0.04f, 0.66f);
                    k.Cyl(Color.white, 0f, 0.13f, 0f, 0.665f, 0.012f, 0.665f);
                    return true;
                case "letters_cap":
                    PeakCap(k, new Color(0.55f, 0.42f, 0.8f), new Color(0.55f, 0.42f, 0.8f));
                    // The index i * 2 picks RainbowBands entries 0, 2 and 4, and the x position
                    // steps by 0.08 from -0.08, giving -0.08, 0 and 0.08.
                    for (int i = 0; i < 3; i++) // rainbow letter squares
                        k.Cube(RainbowBands[i * 2], -0.08f + i * 0.08f, 0.27f, 0.25f, 0.06f, 0.06f, 0.01f, -45f, 0f, 0f);
                    return true;
                case "paleo_hat":
                    k.Cyl(new Color(0.85f, 0.75f, 0.55f), 0f, 0.2f, 0f, 0.95f, 0.02f, 0.95f); // wide brim
                    k.Cyl(new Color(0.85f, 0.75f, 0.55f), 0f, 0.3f, 0f, 0.56f, 0.11f, 0.56f); // crown
                    k.Sphere(new Color(0.85f, 0.75f, 0.55f), 0f, 0.4f, 0f, 0.56f, 0.16f, 0.56f);
                    k.Cyl(new Color(0.45f, 0.3f, 0.18f), 0f, 0.23f, 0f, 0.58f, 0.03f, 0.58f); // band
                    return true;
                case "dig_helmet":
                    // The dome, rim, ridge and brim are all drawn with plain colours, with no
                    // palette glow.
                    k.Sphere(Color.white, 0f, 0.13f, 0f, 0.70f, 0.46f, 0.70f);
                    k.Cyl(Color.white, 0f, 0.07f, 0.02f, 0.82f, 0.018f, 0.82f);
                    k.Cube(new Color(0.55f, 0.35f, 0.2f), 0f, 0.33f, -0.02f, 0.08f, 0.06f, 0.52f);
                    k.Cube(new Color(0.55f, 0.35f, 0.2f), 0f, 0.24f, 0.31f, 0.16f, 0.10f, 0.02f, -20f, 0f, 0f); // big brim at the front
                    return true;
                case "explorer_cap":
                    PeakCap(k, new Color(0.3f, 0.5f, 0.35f), new Color(0.3f, 0.5f, 0.35f));
                    k.Cube(new Color(0.85f, 0.78f, 0.6f), 0f, 0f, -0.30f, 0.5f, 0.24f, 0.03f, 15f); // neck flap
                    return true;
                case "cat_cap":
                    PeakCap(k, new Color(0.95f, 0.6f, 0.75f), new Color(0.95f, 0.6f, 0.75f));
                    // The loop runs only for side = -1 and side = 1, so one call pair mirrors each
                    // ear to x = -0.18 and 0.18.
                    for (int side = -1; side <= 1; side += 2) // little ears over the brim
                    {
                        k.Cube(new Color(0.95f, 0.6f, 0.75f), side * 0.18f, 0.36f, 0f, 0.13f, 0.13f, 0.05f, 0f, 0f, 45f);
                        k.Cube(Cream, side * 0.18f, 0.36f, 0.026f, 0.07f, 0.07f, 0.01f, 0f, 0f, 45f); // inner ear
                    }
                    return true;

                // ---- EYEWEAR ---------------------------------------------------------
                case "safety_goggles":
                    k.Cyl(Ink, 0f, 0.05f, 0f, 0.66f, 0.03f, 0.66f); // band
                    k.Cube(palette.Get(new Color(0.75f, 0.92f, 1f), glow: true), 0f, 0.05f, 0.29f, 0.4f, 0.12f, 0.06f);
                    k.Cube(new Color(1f, 0.6f, 0.15f), 0f, 0.05f, 0.27f, 0.44f, 0.15f, 0.04f); // orange frame
                    return true;
                case "colour_glasses":
                    // The lens colour follows the sign of side: -1 gets the red lens and 1 the
                    // blue one, and both go through palette.Get for glow.
                    for (int side = -1; side <= 1; side += 2) // red/blue lens pair in white frames
                    {
                        k.Cyl(new Color(1f, 1f, 1f), side * 0.11f, 0.04f, 0.30f, 0.17f, 0.012f, 0.17f, 90f);
                        k.Cyl(palette.Get(side < 0 ? new Color(1f, 0.35f, 0.35f) : new Color(0.35f, 0.65f, 1f), glow: true),
                              side * 0.11f, 0.04f, 0.31f, 0.14f, 0.008f, 0.14f, 90f);
                    }
                    k.Cube(Color.white, 0f, 0.05f, 0.31f, 0.06f, 0.02f, 0.02f); // bridge
                    return true;

                // ---- SCARVES (round the neck) ---------------------------------------
                case "check_scarf":
                    // Twelve steps of 30 degrees cover the full 360, and the colour alternates on
                    // i % 2, giving six red and six blue squares.
                    for (int i = 0; i < 12; i++) // red/blue check squares round the neck
                    {
                        // Sin(a) and Cos(a), each times 0.25, place square i on a circle of radius
                        // 0.25. The same i * 30 degrees is also passed as the middle angle, so
                        // each square's turn tracks its place on the ring.
                        float a = i * 30f * Mathf.Deg2Rad;
                        k.Cube(i % 2 == 0 ? new Color(0.9f, 0.3f, 0.3f) : new Color(0.3f, 0.5f, 0.9f),
                               Mathf.Sin(a) * 0.25f, 0.02f, Mathf.Cos(a) * 0.25f, 0.14f, 0.1f, 0.06f, 0f, i * 30f, 0f);
                    }
                    // This loose end uses the same offsets and angles as the tails of the plain
                    // scarves below.
                    k.Cube(new Color(0.9f, 0.3f, 0.3f), 0.1f, -0.13f, 0.24f, 0.1f, 0.24f, 0.04f, -12f, 0f, 8f);
                    return true;
                case "letters_scarf":
                    k.Cyl(new Color(0.5f, 0.4f, 0.8f), 0f, 0.02f, 0f, 0.54f, 0.05f, 0.54f);
                    // The index i * 2 + 1 picks RainbowBands entries 1, 3 and 5, the ones
                    // letters_cap skips, and the squares step down from y = -0.06 by 0.08.
                    for (int i = 0; i < 3; i++)
                        k.Cube(RainbowBands[i * 2 + 1], 0.1f, -0.06f - i * 0.08f, 0.24f, 0.07f, 0.06f, 0.02f, -12f, 0f, 8f);
                    return true;
                case "warm_scarf":
                case "tartan_scarf":
                case "blue_scarf":
                    // The chained conditionals test warm_scarf, then tartan_scarf, and use the
                    // last branch for blue_scarf, the only other id that reaches this case.
                    Color scarf = look == "warm_scarf" ? new Color(1f, 0.5f, 0.15f)
                        : look == "tartan_scarf" ? new Color(0.75f, 0.12f, 0.15f) : new Color(0.45f, 0.65f, 0.95f);
                    Color stripe = look == "warm_scarf" ? new Color(0.9f, 0.2f, 0.2f)
                        : look == "tartan_scarf" ? new Color(0.1f, 0.4f, 0.2f) : new Color(0.75f, 0.85f, 1f);
                    k.Cyl(scarf, 0f, 0.02f, 0f, 0.55f, 0.05f, 0.55f);
                    // The stripe ring repeats the scarf ring at 0.555 against 0.55 in the same
                    // argument slots and only 0.015 high, so it sits just outside as a thin band.
                    k.Cyl(stripe, 0f, 0.02f, 0f, 0.555f, 0.015f, 0.555f);
                    k.Cube(scarf, 0.1f, -0.13f, 0.24f, 0.1f, 0.24f, 0.04f, -12f, 0f, 8f); // tail
                    k.Cube(stripe, 0.1f, -0.13f, 0.262f, 0.1f, 0.03f, 0.01f, -12f, 0f, 8f);
                    return true;
                case "shell_necklace":
                    // Nine shells run from i = -4 to 4 at 16 degree steps, spanning -64 to 64
                    // degrees around the front.
                    for (int i = -4; i <= 4; i++) // pink and cream shells
                    {
                        float a = i * 16f * Mathf.Deg2Rad;
                        // The y term makes the string sag in the middle. At i = 0, y = -0.03 -
                        // 0.03 = -0.06. At i = ±4, a is 64 degrees, a * 1.4 is about 89.6 degrees,
                        // and the cosine is near zero, so y stays close to -0.03.
                        Vector3 p = new Vector3(Mathf.Sin(a) * 0.25f, -0.03f - Mathf.Cos(a * 1.4f) * 0.03f, Mathf.Cos(a) * 0.25f);
                        // C#'s % keeps the sign of the left operand, so -3 % 2 is -1, not 0. Even
                        // indices, negative ones included, get the pink shell and odd ones get
                        // Cream. Only the centre shell, i = 0, gets the larger size.
                        k.Sphere(i % 2 == 0 ? new Color(1f, 0.8f, 0.7f) : Cream,
                                 p.x, p.y, p.z, i == 0 ? 0.07f : 0.045f, i == 0 ? 0.05f : 0.04f, 0.03f);
                    }
                    return true;
                case "note_bowtie":
                    // side is -1 or 1, so each bow mirrors in x and in its last angle (±20
                    // degrees) around the centre knot drawn after the loop.
                    for (int s = -1; s <= 1; s += 2) // two round note bows + a knot
                    {
                        k.Cube(Ink, s * 0.055f, 0f, 0.25f, 0.09f, 0.08f, 0.04f, 0f, 0f, s * 20f);
                        k.Sphere(Color.white, s * 0.06f, 0.01f, 0.272f, 0.025f, 0.025f, 0.01f); // note blob
                    }
                    k.Sphere(Ink, 0f, 0f, 0.265f, 0.045f, 0.045f, 0.045f);
                    return true;
                case "hieroglyph_pendant":
                    for (int i = -4; i <= 4; i++) // bead cord
                    {
                        // The cord follows the same sagging curve as shell_necklace, but every
                        // bead has the same colour and size.
                        float a = i * 16f * Mathf.Deg2Rad;
                        k.Sphere(new Color(0.2f, 0.45f, 0.75f), Mathf.Sin(a) * 0.25f,
                                 -0.03f - Mathf.Cos(a * 1.4f) * 0.03f, Mathf.Cos(a) * 0.25f, 0.03f, 0.03f, 0.03f);
                    }
                    // The tag goes through palette.Get for glow, and the strokes that follow sit
                    // at z = 0.279, just in front of the tag's 0.27.
                    k.Cube(palette.Get(new Color(1f, 0.8f, 0.25f), glow: true), 0f, -0.12f, 0.27f, 0.07f, 0.13f, 0.015f); // gold tag
                    for (int i = 0; i < 3; i++) // little hieroglyph strokes
                        k.Cube(Ink, 0f, -0.08f - i * 0.035f, 0.279f, 0.035f, 0.015f, 0.004f);
                    return true;

                // ---- BAGS ------------------------------------------------------------
                case "numbers_bag":
                    k.Cube(new Color(0.55f, 0.35f, 0.2f), 0f, 0.05f, 0.02f, 0.05f, 0.62f, 0.02f, 0f, 0f, 40f); // strap
                    k.Cube(new Color(0.95f, 0.75f, 0.2f), 0.24f, -0.24f, 0.06f, 0.22f, 0.18f, 0.08f); // bag
                    // The patches reuse RainbowBands 0, 2 and 4 at x = 0.18, 0.24 and 0.30, and
                    // their z of 0.105 puts them in front of the bag.
                    for (int i = 0; i < 3; i++) // number patches
                        k.Cube(RainbowBands[i * 2], 0.18f + i * 0.06f, -0.22f, 0.105f, 0.04f, 0.05f, 0.005f);
                    return true;

                // ---- WRISTBANDS ------------------------------------------------------
                case "striped_wristbands":
                    k.Cyl(Color.white, 0f, -0.36f, 0f, 0.17f, 0.035f, 0.17f);
                    // The blue ring has the white band's centre but is wider (0.175 against 0.17)
                    // and thinner, so it reads as a stripe.
                    k.Cyl(new Color(0.2f, 0.45f, 0.9f), 0f, -0.36f, 0f, 0.175f, 0.012f, 0.175f); // blue stripe
                    return true;
                case "colour_bracelet":
                    for (int i = 0; i < 6; i++) // rainbow beads round the sleeve
                    {
                        // Six steps of 60 degrees place beads 0 to 5 on a ring of radius 0.075,
                        // each taking RainbowBands entry i.
                        float a = i * 60f * Mathf.Deg2Rad;
                        k.Sphere(RainbowBands[i], Mathf.Cos(a) * 0.075f, -0.36f, Mathf.Sin(a) * 0.075f, 0.04f, 0.04f, 0.04f);
                    }
                    return true;
                case "dig_gloves":
                    // The glove is a sphere at y = -0.43 with a cuff cylinder at y = -0.35 above
                    // it.
                    k.Sphere(new Color(0.6f, 0.42f, 0.25f), 0f, -0.43f, 0f, 0.18f, 0.2f, 0.17f);
                    k.Cyl(new Color(0.5f, 0.33f, 0.2f), 0f, -0.35f, 0f, 0.17f, 0.03f, 0.17f);
                    return true;
                case "light_shoes":
                    // Both shoe pieces glow through the palette; the lace strip sits further
                    // forward and higher than the sole.
                    k.Cube(palette.Get(new Color(0.4f, 1f, 0.95f), glow: true), 0f, -0.07f, 0.05f, 0.21f, 0.03f, 0.31f);
                    k.Cube(palette.Get(new Color(1f, 0.4f, 0.8f), glow: true), 0f, -0.02f, 0.2f, 0.1f, 0.03f, 0.02f); // lace glow
                    return true;

                // ---- TORSO -----------------------------------------------------------
                case "numbers_apron": Apron(k, new Color(1f, 0.6f, 0.2f));
                    // RainbowBands 2, 4 and 6 are used here. Index 6 here and index i up to 6 in
                    // the rainbow shirt case mean RainbowBands must hold at least seven entries,
                    // or the lookup throws.
                    for (int i = 0; i < 3; i++) k.Cube(RainbowBands[i * 2 + 2], -0.07f + i * 0.07f, -0.12f, 0.06f, 0.05f, 0.06f, 0.005f);
                    return true;
                case "painter_apron": Apron(k, Cream);
                    // i % 3 gives the column and i / 3 (integer division) the row, so blobs 0 to 2
                    // sit at x = -0.1, 0 and 0.1 with y = 0.05, and blobs 3 and 4 sit at x = -0.1
                    // and 0 with y = -0.09.
                    for (int i = 0; i < 5; i++) k.Sphere(RainbowBands[i], -0.1f + (i % 3) * 0.1f, 0.05f - (i / 3) * 0.14f, 0.06f, 0.06f, 0.05f, 0.01f); // paint blobs
                    return true;
                case "cafe_apron": Apron(k, new Color(0.15f, 0.55f, 0.5f));
                    // The cup's O and its handle both sit at z = 0.06, in front of the apron body,
                    // which Apron draws at z = 0.03.
                    k.Cyl(Cream, 0f, -0.02f, 0.06f, 0.08f, 0.005f, 0.08f, 90f); // coffee-cup motif (O + handle)
                    k.Cube(Cream, 0.05f, -0.02f, 0.06f, 0.02f, 0.04f, 0.005f);
                    return true;
                case "blue_overalls":
                    // One colour is used for the bib and straps, while the pocket uses a darker
                    // blue with a small forward z so it sits on the bib.
                    k.Cube(new Color(0.2f, 0.35f, 0.75f), 0f, -0.08f, 0.02f, 0.3f, 0.30f, 0.04f); // bib
                    for (int side = -1; side <= 1; side += 2)
                    {
                        k.Cube(new Color(0.2f, 0.35f, 0.75f), side * 0.12f, 0.16f, 0f, 0.05f, 0.3f, 0.03f); // straps
                        k.Cyl(new Color(1f, 0.8f, 0.25f), side * 0.12f, 0.04f, 0.045f, 0.035f, 0.005f, 0.035f, 90f); // buttons
                    }
                    k.Cube(new Color(0.15f, 0.28f, 0.6f), 0f, -0.06f, 0.045f, 0.12f, 0.08f, 0.005f); // pocket
                    return true;
                case "cave_vest":
                case "pockets_vest":
                    // Two ids share this case. The colour picks the cave tone only for cave_vest,
                    // and the inner if draws pockets only for pockets_vest; every other pass of
                    // the loop draws the three buttons.
                    Color vest = look == "cave_vest" ? new Color(0.55f, 0.38f, 0.22f) : new Color(0.75f, 0.68f, 0.45f);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // Each half mirrors in x and in the middle angle (±15 degrees), so the two
                        // panels turn in opposite directions.
                        k.Cube(vest, side * 0.14f, 0f, 0f, 0.14f, 0.5f, 0.04f, 0f, side * 15f, 0f);
                        if (look == "pockets_vest")
                        {
                            // Color.Lerp 20% toward black darkens the pocket from the vest colour,
                            // as Apron does for its front pocket.
                            k.Cube(Color.Lerp(vest, Color.black, 0.2f), side * 0.14f, 0.08f, 0.03f, 0.09f, 0.08f, 0.01f, 0f, side * 15f, 0f);
                            k.Cube(Color.Lerp(vest, Color.black, 0.2f), side * 0.14f, -0.12f, 0.03f, 0.10f, 0.09f, 0.01f, 0f, side * 15f, 0f);
                        }
                        else
                            for (int i = 0; i < 3; i++) k.Sphere(new Color(0.35f, 0.24f, 0.14f), side * 0.14f, 0.15f - i * 0.15f, 0.03f, 0.05f, 0.05f, 0.02f); // buttons
                    }
                    return true;
                case "gym_shirt":
                    // The roundel's 90 degree angle matches the other flat disc motifs in this
                    // file, such as the coffee cup and emotions_shirt.
                    k.Cyl(Color.white, 0f, 0.06f, 0.03f, 0.16f, 0.005f, 0.16f, 90f); // roundel
                    k.Cube(new Color(0.25f, 0.64f, 0.3f), 0f, 0.06f, 0.035f, 0.10f, 0.03f, 0.004f, 0f, 0f, 30f); // blade
                    return true;
                case "abc_shirt":
                    // The grid is two rows of three. Square i takes column i % 3 and row i / 3,
                    // and its tilt alternates between 8 and -8 degrees on even and odd i.
                    for (int i = 0; i < 6; i++)
                        k.Cube(RainbowBands[i], -0.1f + (i % 3) * 0.1f, 0.08f - (i / 3) * 0.1f, 0.03f, 0.07f, 0.07f, 0.005f, 0f, 0f, (i % 2 == 0) ? 8f : -8f);
                    return true;
                case "skeleton_shirt":
                    // The rib bars shrink by 0.02 in width per step, from 0.26 at the top to 0.20
                    // at the fourth, and step down by 0.08 in y.
                    k.Cube(Cream, 0f, 0f, 0.03f, 0.04f, 0.42f, 0.005f); // spine
                    for (int i = 0; i < 4; i++) k.Cube(Cream, 0f, 0.14f - i * 0.08f, 0.03f, 0.26f - i * 0.02f, 0.03f, 0.005f); // rib bars
                    return true;
                case "rainbow_shirt":
                case "rainbow_hoodie":
                    // All seven RainbowBands entries, 0 to 6, are used top to bottom in 0.04 steps
                    // from y = 0.13. The hoodie id adds only the Hood on top of the same stripes.
                    for (int i = 0; i < 7; i++) k.Cube(RainbowBands[i], 0f, 0.13f - i * 0.04f, 0.03f, 0.34f, 0.035f, 0.005f);
                    if (look == "rainbow_hoodie") Hood(k, new Color(0.55f, 0.35f, 0.85f));
                    return true;
                case "staff_shirt":
                    // (i + 2) maps i = -2 to 2 onto 0 to 4, so the five lines sit at y = 0.10,
                    // 0.06, 0.02, -0.02 and -0.06.
                    for (int i = -2; i <= 2; i++) k.Cube(Ink, 0f, 0.10f - (i + 2) * 0.04f, 0.03f, 0.3f, 0.008f, 0.004f); // stave lines
                    k.Sphere(Ink, 0.05f, 0f, 0.035f, 0.05f, 0.04f, 0.01f); // note head
                    k.Cube(Ink, 0.074f, 0.06f, 0.035f, 0.01f, 0.12f, 0.004f);
                    return true;
                case "hello_shirt":
                    k.Cube(Color.white, 0f, 0.05f, 0.03f, 0.28f, 0.1f, 0.005f, 0f, 0f, 0f); // word card
                    // Five bars step by 0.05 from x = -0.1 to 0.1 across the card, at z = 0.034,
                    // just in front of the card's 0.03.
                    for (int i = 0; i < 5; i++) k.Cube(new Color(0.85f, 0.2f, 0.22f), -0.1f + i * 0.05f, 0.05f, 0.034f, 0.03f, 0.06f, 0.003f); // H-E-L-L-O bars
                    return true;
                case "zennebex_hoodie":
                    // Hood is drawn first in the same blue that fills the logo cut, and the pouch
                    // is that blue taken 25% toward black.
                    Hood(k, new Color(0.1f, 0.4f, 0.75f));
                    k.Cyl(Color.white, 0f, 0.05f, 0.03f, 0.14f, 0.005f, 0.14f, 90f); // C logo roundel
                    k.Cube(new Color(0.1f, 0.4f, 0.75f), 0f, 0.05f, 0.035f, 0.03f, 0.08f, 0.004f); // C missing its middle bar
                    k.Cube(Color.Lerp(new Color(0.1f, 0.4f, 0.75f), Color.black, 0.25f), 0f, -0.15f, 0.03f, 0.22f, 0.1f, 0.01f); // pouch pocket
                    return true;
                case "emotions_shirt":
                    // The array holds four colours, one for each pass of the loop below.
                    Color[] swatch = { new Color(1f, 0.6f, 0.15f), new Color(0.35f, 0.55f, 0.95f), new Color(0.6f, 0.4f, 0.85f), new Color(0.9f, 0.25f, 0.25f) };
                    for (int i = 0; i < 4; i++) // emotion swatch circles
                    {
                        // i % 2 picks x = -0.07 or 0.07 and i / 2 picks y = 0.10 or -0.04, giving
                        // a two-by-two grid.
                        float x = -0.07f + (i % 2) * 0.14f, y = 0.10f - (i / 2) * 0.14f;
                        k.Cyl(swatch[i], x, y, 0.03f, 0.10f, 0.005f, 0.10f, 90f);
                        k.Cube(Ink, x, y - 0.02f, 0.036f, 0.04f, 0.01f, 0.003f, 0f, 0f, (i == 1) ? 0f : 0f); // a little mouth
                    }
                    return true;
            }
            // Reached only when no case above matched. The result, and whether anything is drawn,
            // then depends entirely on BuildPrizeMore.
            return BuildPrizeMore(look, k, palette);
        }

        /// <summary>
        /// Shared by six caps: a flattened sphere for the crown and a cube for the visor, whose
        /// crown and visor colours may match or differ.
        /// </summary>
        private static void PeakCap(Kit k, Color crown, Color visor)
        {
            k.Sphere(crown, 0f, 0.12f, -0.01f, 0.67f, 0.40f, 0.67f);
            k.Cube(visor, 0f, 0.11f, 0.31f, 0.42f, 0.04f, 0.26f, -8f); // forward peak (front is +z)
        }

        /// <summary>
        /// Shared by three aprons. The pocket is the cloth colour taken 20% toward black, and it
        /// sits at z = 0.05, in front of the drop at 0.03.
        /// </summary>
        private static void Apron(Kit k, Color cloth)
        {
            k.Cube(cloth, 0f, -0.05f, 0.03f, 0.3f, 0.42f, 0.03f);      // drop
            k.Cube(cloth, 0f, 0.2f, 0f, 0.2f, 0.06f, 0.02f);           // neckline bar
            k.Cube(Color.Lerp(cloth, Color.black, 0.2f), 0f, -0.14f, 0.05f, 0.18f, 0.10f, 0.006f); // front pocket
        }

        /// <summary>
        /// Adds a single sphere behind the neck, used by rainbow_hoodie and zennebex_hoodie.
        /// </summary>
        private static void Hood(Kit k, Color cloth)
        {
            k.Sphere(cloth, 0f, 0.22f, -0.30f, 0.36f, 0.20f, 0.16f); // back of the hood up at the neck
        }

        // ------------------------------------------------------------------ BODY COLOURS (chest)

        /// <summary>
        /// The chest colour of the shirt-class looks handled here; other looks are passed on to
        /// <c>BodyColoursThirdRingChapter2</c>.
        /// </summary>
        private static bool BodyColoursThirdRing(string look, out Color shirt)
        {
            // Every path sets shirt before returning, as the out parameter requires, including the
            // default, which passes it straight to the next lookup.
            switch (look)
            {
                // Several ids share a colour (knight_shirt, zebra_shirt and five_colours_shirt all
                // return Cream), so a colour alone does not identify the look.
                case "binary_shirt": shirt = Ink; return true;
                case "team_shirt": shirt = Sky; return true;           // pale blue
                case "knight_shirt": shirt = Cream; return true;
                case "rights_shirt": shirt = new Color(1f, 0.8f, 0.3f); return true;   // sunshine yellow
                case "lock_hoodie": shirt = new Color(0.45f, 0.48f, 0.55f); return true; // iron grey
                case "zebra_shirt": shirt = Cream; return true;
                case "health_coat": shirt = Color.white; return true;
                case "moon_pyjamas": shirt = new Color(0.6f, 0.75f, 0.95f); return true;
                case "football_shirt": shirt = new Color(0.85f, 0.2f, 0.2f); return true;
                case "five_colours_shirt": shirt = Cream; return true;
                case "big_dipper_hoodie": shirt = Navy; return true;
                // Any id not listed here, null included, gets both its colour and its true or
                // false result from BodyColoursThirdRingChapter2.
                default: return BodyColoursThirdRingChapter2(look, out shirt);
            }
        }
    }
}
