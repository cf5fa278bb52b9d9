/*
 * Maps a cosmetic look name to what it puts on the character. BodyColoursMore and
 * BodyColoursChapter3 give the shirt colour for body looks, and BuildPrizeMore adds the look's
 * shapes to a Kit through Cube, Cyl and Sphere calls, using shared colours such as Cream, Ink,
 * Straw and RainbowBands. Each method is one link in a chain: a name it does not list goes through
 * its default case to the next set, and the first set that lists the name decides the answer.
 * Every matched look returns true. The eight body looks listed here for colour also have geometry
 * cases in BuildPrizeMore, so one name yields both a shirt tint and its chest or coat details.
 */
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// The greybox wardrobe: every cosmetic prize look is built from primitives on the kit,
    /// and body looks also give the shirt colour they put on the character.
    /// </summary>
    public static partial class CosmeticLooks
    {
        /// <summary>
        /// Public constants, so any code that names these parts can share one spelling instead of
        /// repeating the literal.
        /// </summary>
        public const string CanopyPart = "Canopy";
        public const string FurledPart = "Furled";
        public const string RotorPart = "Rotor";

        // Shirt colour a body look puts on the kit; other looks fall through to the next set.
        private static bool BodyColoursMore(string look, out Color shirt)
        {
            // The first case that matches wins, and shirt is assigned on every path, including the
            // delegated one, as an out parameter requires.
            switch (look)
            {
                case "pizza_shirt": shirt = new Color(1f, 0.85f, 0.45f); return true;
                case "striped_swimsuit": shirt = new Color(0.2f, 0.45f, 0.85f); return true;
                case "lab_coat": shirt = Color.white; return true;
                case "olympic_tunic": shirt = Cream; return true;
                case "safari_shirt": shirt = new Color(0.78f, 0.7f, 0.5f); return true;
                case "pixel_shirt": shirt = new Color(0.25f, 0.27f, 0.33f); return true;
                case "rock_jacket": shirt = new Color(0.12f, 0.12f, 0.14f); return true;
                case "yellow_raincoat": shirt = new Color(1f, 0.85f, 0.15f); return true;
                // A look not listed here gets both its return value and its shirt from
                // BodyColoursChapter3, which passes names it does not list on to
                // BodyColoursChapter4 in the same way.
                default: return BodyColoursChapter3(look, out shirt);
            }
        }

        /// <summary>
        /// Adds primitives to k for the named look and returns true. A name it does not list
        /// reaches the default case without any shapes added here, and the result then comes from
        /// BuildPrizeChapter3. Shape calls take either a Color or a Material from palette.Get, so
        /// the same Kit methods serve both.
        /// </summary>
        private static bool BuildPrizeMore(string look, Kit k, GreyboxPalette palette)
        {
            switch (look)
            {
                case "numbers_chef_hat":
                    // White puffed chef's hat with a row of coloured stamps.
                    k.Cyl(Color.white, 0f, 0.2f, 0f, 0.6f, 0.06f, 0.6f);
                    k.Cyl(Color.white, 0f, 0.36f, 0f, 0.5f, 0.12f, 0.5f);
                    k.Sphere(Color.white, 0f, 0.5f, 0f, 0.62f, 0.26f, 0.62f);
                    // Four stamps in a row: i = 0..3 gives x of -0.12, -0.04, 0.04 and 0.12,
                    // centred on the hat, and colour indices 0, 2, 4 and 6, each taken modulo the
                    // band count so a short RainbowBands array still stays in range.
                    for (int i = 0; i < 4; i++)
                        k.Cube(RainbowBands[i * 2 % RainbowBands.Length], -0.12f + i * 0.08f, 0.36f, 0.25f, 0.05f, 0.07f, 0.01f);
                    return true;
                case "propeller_cap":
                    // Red and blue cap with a propeller on top.
                    PeakCap(k, new Color(0.95f, 0.3f, 0.3f), new Color(0.2f, 0.45f, 0.9f));
                    k.Cyl(Ink, 0f, 0.35f, 0f, 0.03f, 0.06f, 0.03f);
                    // Two blades on the same hub, the first turned 15 degrees and the second 105,
                    // so they cross at a right angle.
                    for (int i = 0; i < 2; i++)
                        k.Cube(i == 0 ? new Color(1f, 0.85f, 0.2f) : new Color(0.3f, 0.8f, 0.35f), 0f, 0.42f, 0f, 0.5f, 0.012f, 0.07f, 0f, i * 90f + 15f, 0f);
                    return true;
                case "captain_cap":
                    // White cap with a dark band, visor and a gold badge.
                    k.Cyl(Color.white, 0f, 0.24f, -0.01f, 0.66f, 0.07f, 0.66f);
                    // The dark band is drawn narrower than the white crown above it, and the visor
                    // is tilted down by 10 degrees at the front.
                    k.Cyl(Ink, 0f, 0.15f, 0f, 0.62f, 0.035f, 0.62f);
                    k.Cube(Ink, 0f, 0.13f, 0.3f, 0.4f, 0.03f, 0.18f, -10f);
                    // Unlike the plain colours, the badge takes a Material from the palette with
                    // the flag set to true.
                    k.Cube(palette.Get(new Color(1f, 0.8f, 0.25f), true), 0f, 0.22f, 0.32f, 0.12f, 0.08f, 0.01f);
                    return true;
                case "book_helmet":
                    // Blue dome with coloured covers and cream pages around the front.
                    k.Sphere(new Color(0.3f, 0.55f, 0.85f), 0f, 0.13f, 0f, 0.68f, 0.44f, 0.68f);
                    for (int j = 0; j < 3; j++)
                    {
                        // j = 0, 1, 2 gives angles of -50, 0 and 50 degrees. Sin and cos of these
                        // place each book around the front of the dome, and the same angle turns
                        // the cube so it faces outward.
                        float a = (j - 1) * 50f * Mathf.Deg2Rad;
                        // RainbowBands[j * 2] reads indices 0, 2 and 4 with no modulo, so this
                        // look needs at least five bands.
                        k.Cube(RainbowBands[j * 2], Mathf.Sin(a) * 0.32f, 0.22f, Mathf.Cos(a) * 0.3f, 0.1f, 0.12f, 0.01f, -20f, (j - 1) * 50f, 0f);
                        // The cream page uses the cover's angle but a slightly larger radius,
                        // 0.325 against 0.32, so it sits just in front of its cover.
                        k.Cube(Cream, Mathf.Sin(a) * 0.325f, 0.22f, Mathf.Cos(a) * 0.305f, 0.008f, 0.1f, 0.012f, -20f, (j - 1) * 50f, 0f);
                    }
                    k.Cube(Ink, 0f, 0.03f, 0.28f, 0.4f, 0.03f, 0.12f, 0f, 0f, 0f);
                    return true;
                case "volcano_cap":
                    // Dark cap with glowing lava flaps.
                    PeakCap(k, new Color(0.45f, 0.35f, 0.3f), new Color(0.45f, 0.35f, 0.3f));
                    k.Cube(new Color(0.35f, 0.3f, 0.28f), 0f, 0.27f, 0.26f, 0.16f, 0.1f, 0.01f, -45f, 0f, 0f);
                    // The two lava flaps take palette materials with the flag set, while the cap
                    // and flap body stay plain colours. All three share the -45 degree tilt, so
                    // they lie on the same slope.
                    k.Cube(palette.Get(new Color(1f, 0.45f, 0.1f), true), 0f, 0.31f, 0.23f, 0.06f, 0.05f, 0.01f, -45f, 0f, 0f);
                    k.Cube(palette.Get(new Color(1f, 0.45f, 0.1f), true), 0.03f, 0.26f, 0.27f, 0.02f, 0.08f, 0.01f, -45f, 0f, -20f);
                    return true;
                case "pilgrim_hat":
                    // Wide-brimmed brown hat with a cream shell badge.
                    k.Cyl(new Color(0.4f, 0.3f, 0.2f), 0f, 0.2f, 0f, 1f, 0.02f, 1f);
                    k.Sphere(new Color(0.4f, 0.3f, 0.2f), 0f, 0.27f, 0f, 0.58f, 0.24f, 0.58f);
                    k.Cube(new Color(0.4f, 0.3f, 0.2f), 0f, 0.3f, 0.45f, 0.3f, 0.02f, 0.2f, -60f, 0f, 0f);
                    k.Sphere(Cream, 0f, 0.33f, 0.52f, 0.14f, 0.12f, 0.03f);
                    // Five shell ribs: m = 0..4 spreads them from x -0.04 to 0.04 and turns each
                    // by (m - 2) * 12, giving -24, -12, 0, 12 and 24 degrees, a fan centred on the
                    // middle rib.
                    for (int m = 0; m < 5; m++)
                        k.Cube(new Color(0.85f, 0.75f, 0.6f), -0.04f + m * 0.02f, 0.33f, 0.54f, 0.008f, 0.1f, 0.01f, 0f, 0f, (m - 2) * 12f);
                    return true;
                case "knight_helmet":
                    // Round helm with an eye slit, breathing slots and a red plume.
                    k.Sphere(new Color(0.72f, 0.74f, 0.8f), 0f, 0.05f, 0f, 0.72f, 0.72f, 0.72f);
                    k.Cube(Ink, 0f, 0.02f, 0.33f, 0.4f, 0.04f, 0.04f);
                    // Four breathing slots below the eye slit, at x -0.12, -0.04, 0.04 and 0.12.
                    for (int n = 0; n < 4; n++)
                        k.Cube(Ink, -0.12f + n * 0.08f, -0.08f, 0.33f, 0.02f, 0.1f, 0.04f);
                    k.Cube(new Color(0.85f, 0.2f, 0.2f), 0f, 0.42f, -0.05f, 0.05f, 0.14f, 0.36f, 0f, 0f, 0f);
                    return true;
                case "straw_sailor_hat":
                    // Straw hat with a blue band and ribbon.
                    k.Cyl(Straw, 0f, 0.2f, 0f, 0.86f, 0.015f, 0.86f);
                    k.Cyl(Straw, 0f, 0.28f, 0f, 0.56f, 0.08f, 0.56f);
                    // The band is sized 0.57 against the crown's 0.56, so it shows around the
                    // crown.
                    k.Cyl(new Color(0.15f, 0.3f, 0.65f), 0f, 0.23f, 0f, 0.57f, 0.025f, 0.57f);
                    k.Cube(new Color(0.15f, 0.3f, 0.65f), 0.05f, 0.18f, -0.3f, 0.04f, 0.14f, 0.01f, 0f, 0f, 12f);
                    return true;
                case "squares_cap":
                    // Cream cap with a ring of coloured squares around it.
                    PeakCap(k, Cream, new Color(0.2f, 0.45f, 0.9f));
                    // Six squares at 60-degree steps around a ring of radius 0.3, each turned to
                    // the same angle. RainbowBands[p] reads indices 0 to 5 directly, so at least
                    // six bands are needed.
                    for (int p = 0; p < 6; p++)
                    {
                        float a = p * 60f * Mathf.Deg2Rad;
                        k.Cube(RainbowBands[p], Mathf.Sin(a) * 0.3f, 0.2f, Mathf.Cos(a) * 0.3f, 0.09f, 0.09f, 0.01f, 0f, p * 60f, 0f);
                    }
                    return true;
                case "quick_visor":
                    // Blue visor band and brim with two cream dots.
                    k.Cyl(new Color(0.2f, 0.65f, 0.95f), 0f, 0.13f, 0f, 0.66f, 0.04f, 0.66f);
                    k.Cube(palette.Get(new Color(0.4f, 0.85f, 1f), true), 0f, 0.11f, 0.36f, 0.44f, 0.03f, 0.22f, -12f, 0f, 0f);
                    // The loop runs only for r = -1 and r = 1, which mirrors the two dots at x =
                    // -0.09 and 0.09. The same pattern is used for all left and right pairs below.
                    for (int r = -1; r <= 1; r += 2)
                        k.Sphere(Cream, r * 0.09f, 0.19f, 0.31f, 0.08f, 0.05f, 0.02f);
                    return true;
                case "reporter_hat":
                    // Khaki hat with a dark band and a press card.
                    k.Cyl(new Color(0.55f, 0.5f, 0.45f), 0f, 0.2f, 0f, 0.82f, 0.015f, 0.82f);
                    k.Cyl(new Color(0.55f, 0.5f, 0.45f), 0f, 0.3f, 0f, 0.56f, 0.1f, 0.56f);
                    k.Cyl(Ink, 0f, 0.23f, 0f, 0.57f, 0.03f, 0.57f);
                    k.Cube(Cream, 0.2f, 0.3f, 0.2f, 0.1f, 0.14f, 0.01f, 0f, 45f, 8f);
                    return true;
                case "straw_cowboy_hat":
                    // Wide straw brim with a leather band.
                    k.Cyl(Straw, 0f, 0.2f, 0f, 1f, 0.02f, 1f);
                    // Two upturned brim edges at x = -0.45 and 0.45, rolled by -30 and 30 degrees
                    // so both curl upward.
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(Straw, s * 0.45f, 0.25f, 0f, 0.14f, 0.02f, 0.6f, 0f, 0f, s * 30f);
                    k.Cyl(Straw, 0f, 0.32f, 0f, 0.52f, 0.12f, 0.52f);
                    k.Cube(Straw, 0f, 0.45f, 0f, 0.1f, 0.02f, 0.4f, 0f, 0f, 0f);
                    k.Cyl(new Color(0.55f, 0.35f, 0.2f), 0f, 0.24f, 0f, 0.53f, 0.03f, 0.53f);
                    return true;
                case "inventor_goggles":
                    // Brass goggles on a strap with tinted lenses.
                    k.Cyl(new Color(0.45f, 0.3f, 0.18f), 0f, 0.06f, 0f, 0.66f, 0.03f, 0.66f);
                    // Each eyepiece is a brass ring plus a thinner, slightly forward lens from the
                    // palette. Both are turned 90 degrees about x, so they face forward.
                    for (int t = -1; t <= 1; t += 2)
                    {
                        k.Cyl(new Color(0.75f, 0.55f, 0.25f), t * 0.11f, 0.06f, 0.29f, 0.17f, 0.04f, 0.17f, 90f, 0f, 0f);
                        k.Cyl(palette.Get(new Color(0.6f, 0.95f, 0.6f), true), t * 0.11f, 0.06f, 0.33f, 0.13f, 0.005f, 0.13f, 90f, 0f, 0f);
                    }
                    return true;
                case "round_glasses":
                case "explorer_sunglasses":
                case "colour_sunglasses":
                    // The three glasses looks share one set of geometry. Only the rim and lens
                    // choices differ: brown, green or white rims, with colour_sunglasses falling
                    // to white as the last branch.
                    Color rim = look == "round_glasses" ? new Color(0.55f, 0.35f, 0.2f)
                        : look == "explorer_sunglasses" ? new Color(0.3f, 0.45f, 0.3f) : Color.white;
                    for (int u = -1; u <= 1; u += 2)
                    {
                        k.Cyl(rim, u * 0.11f, 0.04f, 0.3f, 0.16f, 0.012f, 0.16f, 90f, 0f, 0f);
                        // The explorer lens is the only one fetched with the flag false.
                        // colour_sunglasses picks per side: u = -1 gives the pink left lens and u
                        // = 1 the yellow right lens.
                        Material lens = look == "round_glasses" ? palette.Get(new Color(0.85f, 0.95f, 1f), true)
                            : look == "explorer_sunglasses" ? palette.Get(new Color(0.12f, 0.12f, 0.15f), false)
                            : palette.Get(u < 0 ? new Color(1f, 0.4f, 0.75f) : new Color(1f, 0.85f, 0.2f), true);
                        k.Cyl(lens, u * 0.11f, 0.04f, 0.307f, 0.13f, 0.008f, 0.13f, 90f, 0f, 0f);
                        // Temple arms sit further out, at x = ±0.24, and run back along z. The
                        // single bridge after the loop joins the two rims at the centre.
                        k.Cube(rim, u * 0.24f, 0.05f, 0.18f, 0.015f, 0.015f, 0.24f);
                    }
                    k.Cube(rim, 0f, 0.05f, 0.31f, 0.06f, 0.015f, 0.015f);
                    return true;
                case "bandana_print":
                case "bandana_red":
                    // Bandana around the neck with a dotted front.
                    Color bandanaPart = look == "bandana_red" ? new Color(0.85f, 0.15f, 0.15f) : new Color(0.2f, 0.4f, 0.75f);
                    k.Cyl(bandanaPart, 0f, 0.02f, 0f, 0.53f, 0.04f, 0.53f);
                    k.Cube(bandanaPart, 0f, -0.08f, 0.24f, 0.22f, 0.22f, 0.03f, -15f, 0f, 45f);
                    // w % 3 picks the column and w / 3 the row, so w = 0..4 gives three dots
                    // across the top at x -0.06, 0 and 0.06, and two below at -0.06 and 0, lowered
                    // by 0.07.
                    for (int w = 0; w < 5; w++)
                        k.Sphere(Cream, -0.06f + w % 3 * 0.06f, -0.04f - w / 3 * 0.07f, 0.262f, 0.025f, 0.025f, 0.008f);
                    return true;
                case "notes_scarf":
                    // Dark scarf with white music notes on it.
                    k.Cyl(new Color(0.15f, 0.15f, 0.2f), 0f, 0.02f, 0f, 0.55f, 0.05f, 0.55f);
                    k.Cube(new Color(0.15f, 0.15f, 0.2f), 0.1f, -0.13f, 0.24f, 0.1f, 0.24f, 0.04f, -12f, 0f, 8f);
                    // Each note is a head sphere plus a thin stem cube offset to its right,
                    // repeated three times down the scarf at 0.07 steps.
                    for (int x = 0; x < 3; x++)
                    {
                        k.Sphere(UnityEngine.Color.white, 0.1f, -0.06f - x * 0.07f, 0.265f, 0.035f, 0.025f, 0.01f);
                        k.Cube(UnityEngine.Color.white, 0.118f, -0.035f - x * 0.07f, 0.265f, 0.006f, 0.05f, 0.008f);
                    }
                    return true;
                case "egypt_collar":
                    // Three rings of lapis, gold and jade beads around the neck.
                    Color[] beads = { new Color(0.15f, 0.4f, 0.8f), new Color(1f, 0.8f, 0.25f), new Color(0.3f, 0.7f, 0.65f) };
                    // Three rings of eleven beads: z = -5..5 spans -75 to 75 degrees in 15-degree
                    // steps across the front. Each outer ring grows the radius by 0.035 (0.25,
                    // 0.285, 0.32) and drops by 0.035, giving 33 beads in all.
                    for (int y = 0; y < 3; y++)
                        for (int z = -5; z <= 5; z++)
                        {
                            float a = z * 15f * Mathf.Deg2Rad;
                            float radius = 0.25f + y * 0.035f;
                            k.Sphere(beads[y], Mathf.Sin(a) * radius, -0.02f - y * 0.035f, Mathf.Cos(a) * radius, 0.04f, 0.035f, 0.03f);
                        }
                    return true;
                case "desert_scarf":
                    // Sand-coloured scarf with a rust band.
                    k.Cyl(new Color(0.9f, 0.8f, 0.6f), 0f, 0.03f, 0f, 0.58f, 0.07f, 0.58f);
                    // The rust band uses the scarf's height but a slightly larger size, 0.585
                    // against 0.58, so it shows as a stripe on the sand cylinder.
                    k.Cyl(new Color(0.75f, 0.45f, 0.25f), 0f, 0.03f, 0f, 0.585f, 0.015f, 0.585f);
                    k.Cube(new Color(0.9f, 0.8f, 0.6f), -0.12f, -0.15f, 0.22f, 0.12f, 0.28f, 0.04f, -10f, 0f, -8f);
                    return true;
                case "pizza_shirt":
                    // Pizza on the chest: crust, sauce, cuts and pepperoni.
                    k.Cyl(new Color(0.85f, 0.55f, 0.25f), 0f, 0.03f, 0.03f, 0.24f, 0.005f, 0.24f, 90f);
                    k.Cyl(new Color(0.95f, 0.3f, 0.2f), 0f, 0.03f, 0.034f, 0.2f, 0.004f, 0.2f, 90f);
                    // Two cuts at 0 and 90 degrees cross at the centre, splitting the pizza into
                    // quarters.
                    for (int i = 0; i < 2; i++)
                        k.Cube(Cream, 0f, 0.03f, 0.038f, 0.21f, 0.008f, 0.004f, 0f, 0f, i * 90f);
                    // One slice of pepperoni per quarter: even i gives x -0.045 and odd i gives
                    // 0.045, while i < 2 lowers y to -0.015 and i >= 2 raises it to 0.075.
                    for (int i = 0; i < 4; i++)
                        k.Sphere(new Color(0.75f, 0.15f, 0.12f), (i % 2 == 0 ? -1 : 1) * 0.045f, 0.03f + (i < 2 ? -1 : 1) * 0.045f, 0.04f, 0.03f, 0.03f, 0.006f);
                    return true;
                case "striped_apron":
                    Apron(k, Cream);
                    // Five vertical stripes, 0.06 apart, from x -0.12 to 0.12 across the apron.
                    for (int i = 0; i < 5; i++)
                        k.Cube(new Color(0.25f, 0.5f, 0.85f), -0.12f + i * 0.06f, -0.05f, 0.048f, 0.025f, 0.42f, 0.004f);
                    return true;
                case "striped_swimsuit":
                    // The blue of the suit comes from the shirt colour in BodyColoursMore. These
                    // five white bars, stepping down from y 0.12 to -0.16, only add the stripes.
                    for (int i = 0; i < 5; i++)
                        k.Cube(UnityEngine.Color.white, 0f, 0.12f - i * 0.07f, 0.03f, 0.34f, 0.025f, 0.005f);
                    return true;
                case "check_vest":
                    // Two mirrored front panels, yawed by -15 and 15 degrees. Each gets four gold
                    // checks across it and one gold line down it, all drawn with the panel's
                    // rotation so they stay on its surface.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cube(new Color(0.5f, 0.3f, 0.2f), i * 0.14f, 0f, 0f, 0.14f, 0.5f, 0.04f, 0f, i * 15f, 0f);
                        for (int j = 0; j < 4; j++)
                            k.Cube(new Color(0.85f, 0.7f, 0.3f), i * 0.14f, 0.15f - j * 0.1f, 0.022f, 0.14f, 0.012f, 0.004f, 0f, i * 15f, 0f);
                        k.Cube(new Color(0.85f, 0.7f, 0.3f), i * 0.14f, 0f, 0.023f, 0.012f, 0.5f, 0.004f, 0f, i * 15f, 0f);
                    }
                    return true;
                case "lab_coat":
                    // Long white coat with a blue pocket and a pen.
                    for (int i = -1; i <= 1; i += 2)
                        k.Cube(UnityEngine.Color.white, i * 0.13f, -0.08f, 0.01f, 0.13f, 0.62f, 0.04f, 0f, i * 12f, 0f);
                    // The coat's white comes from both the shirt colour and the two front panels
                    // above. The pocket and the pen drawn over it sit at the right chest.
                    k.Cube(new UnityEngine.Color(0.3f, 0.5f, 0.85f), 0.12f, 0.08f, 0.04f, 0.07f, 0.06f, 0.005f);
                    k.Cube(Ink, 0.1f, 0.12f, 0.042f, 0.008f, 0.06f, 0.004f);
                    return true;
                case "olympic_tunic":
                    // Cream cloth skirt with a gold belt and sash.
                    k.Cube(Cream, 0f, -0.25f, 0.02f, 0.34f, 0.2f, 0.04f, 0f, 0f, 0f);
                    k.Cube(new Color(0.85f, 0.65f, 0.25f), 0f, -0.08f, 0.035f, 0.34f, 0.03f, 0.005f);
                    k.Cube(new Color(0.85f, 0.65f, 0.25f), -0.1f, 0.12f, 0.03f, 0.04f, 0.3f, 0.005f, 0f, 0f, -20f);
                    return true;
                case "safari_shirt":
                    // Two chest pockets, each a patch with a darker flap above it, plus a button
                    // strip down the centre.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cube(new Color(0.65f, 0.58f, 0.4f), i * 0.09f, 0.07f, 0.03f, 0.09f, 0.08f, 0.01f);
                        k.Cube(new Color(0.55f, 0.48f, 0.32f), i * 0.09f, 0.11f, 0.034f, 0.09f, 0.025f, 0.006f);
                    }
                    k.Cube(new Color(0.55f, 0.48f, 0.32f), 0f, -0.05f, 0.032f, 0.01f, 0.36f, 0.004f);
                    return true;
                case "pixel_shirt":
                    // A 4 by 4 grid: i % 4 is the column and i / 4 the row. For example, i = 5 is
                    // column 1, row 1, at x -0.03, y 0.05, with colour index 16 taken modulo the
                    // band count.
                    for (int i = 0; i < 16; i++)
                        k.Cube(RainbowBands[(i * 3 + i / 4) % RainbowBands.Length], -0.09f + i % 4 * 0.06f, 0.11f - i / 4 * 0.06f, 0.03f, 0.055f, 0.055f, 0.005f);
                    return true;
                case "rock_jacket":
                    // Black lapel panels mirrored on each side, each with three silver studs. A
                    // tilted badge from the palette follows after the loop.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cube(new Color(0.08f, 0.08f, 0.1f), i * 0.15f, -0.02f, 0.01f, 0.13f, 0.55f, 0.05f, 0f, i * 15f, 0f);
                        for (int j = 0; j < 3; j++)
                            k.Sphere(new Color(0.8f, 0.82f, 0.88f), i * 0.11f, 0.12f - j * 0.1f, 0.045f, 0.02f, 0.02f, 0.01f);
                    }
                    k.Cube(palette.Get(new Color(1f, 0.3f, 0.3f), true), 0f, 0.05f, 0.03f, 0.08f, 0.12f, 0.004f, 0f, 0f, 20f);
                    return true;
                case "yellow_raincoat":
                    for (int i = -1; i <= 1; i += 2)
                        k.Cube(new Color(1f, 0.82f, 0.1f), i * 0.13f, -0.1f, 0.01f, 0.14f, 0.66f, 0.05f, 0f, i * 10f, 0f);
                    // Three dark buttons down the front at y 0.1, -0.02 and -0.14.
                    for (int i = 0; i < 3; i++)
                        k.Cyl(Ink, 0.03f, 0.1f - i * 0.12f, 0.04f, 0.035f, 0.004f, 0.035f, 90f, 0f, 0f);
                    // Hood adds the raincoat's hood in the coat's yellow.
                    Hood(k, new Color(1f, 0.82f, 0.1f));
                    return true;
                case "stamps_backpack":
                case "sky_backpack":
                    // A pack on the back with a pouch and two straps.
                    Color part = look == "sky_backpack" ? new Color(0.45f, 0.75f, 0.95f) : new Color(0.75f, 0.55f, 0.35f);
                    k.Cube(part, 0f, 0f, -0.36f, 0.3f, 0.36f, 0.14f);
                    // The pouch is darkened 20 percent toward black and the straps 30 percent, so
                    // both follow whichever base colour was chosen.
                    k.Cube(Color.Lerp(part, UnityEngine.Color.black, 0.2f), 0f, -0.08f, -0.44f, 0.22f, 0.14f, 0.04f); // pouch
                    for (int i = -1; i <= 1; i += 2)
                        k.Cube(UnityEngine.Color.Lerp(part, UnityEngine.Color.black, 0.3f), i * 0.1f, 0.12f, -0.1f, 0.04f, 0.04f, 0.42f);
                    // Only the stamps backpack adds three stamps. Each has a cream backing and a
                    // smaller coloured face from bands 0, 2 and 4, placed slightly further back on
                    // z.
                    if (look == "stamps_backpack")
                        for (int i = 0; i < 3; i++)
                        {
                            k.Cube(Cream, -0.08f + i * 0.08f, 0.1f, -0.432f, 0.06f, 0.07f, 0.004f);
                            k.Cube(RainbowBands[i * 2], -0.08f + i * 0.08f, 0.1f, -0.436f, 0.045f, 0.055f, 0.004f);
                        }
                    return true;
                case "shell_bracelet":
                    // A ring of shells around one wrist.
                    for (int i = 0; i < 6; i++)
                    {
                        // Six shells at 60-degree steps on a small ring of radius 0.075, with even
                        // i pink and odd i cream, so the two colours alternate.
                        float a = i * 60f * Mathf.Deg2Rad;
                        k.Sphere(i % 2 == 0 ? new Color(1f, 0.85f, 0.75f) : Cream, Mathf.Cos(a) * 0.075f, -0.36f, Mathf.Sin(a) * 0.075f, 0.045f, 0.035f, 0.035f);
                    }
                    return true;
                case "wool_gloves":
                    // The mitten sphere has two cream cuffs, one at the wrist and one lower and
                    // slightly wider.
                    k.Sphere(new Color(0.85f, 0.25f, 0.3f), 0f, -0.43f, 0f, 0.18f, 0.2f, 0.17f);
                    k.Cyl(Cream, 0f, -0.35f, 0f, 0.17f, 0.03f, 0.17f);
                    k.Cyl(Cream, 0f, -0.44f, 0f, 0.185f, 0.012f, 0.185f);
                    return true;
                case "roman_sandals":
                    // Leather sole with straps around the foot.
                    k.Cube(new Color(0.55f, 0.38f, 0.22f), 0f, -0.08f, 0.05f, 0.2f, 0.025f, 0.3f);
                    // Three straps stacked 0.05 apart, from y -0.02 to 0.08, above the sole.
                    for (int i = 0; i < 3; i++)
                        k.Cyl(new Color(0.55f, 0.38f, 0.22f), 0f, -0.02f + i * 0.05f, 0f, 0.17f, 0.008f, 0.17f);
                    return true;
                case "sport_sneakers":
                case "comfy_shoes":
                    // Both shoe looks use the same shapes: sport_sneakers is white with red trim,
                    // and comfy_shoes is light blue with cream trim. The two side stripes mirror
                    // at x = ±0.106.
                    Color body = look == "sport_sneakers" ? UnityEngine.Color.white : new Color(0.55f, 0.75f, 0.95f);
                    Color accent = look == "sport_sneakers" ? new Color(0.9f, 0.25f, 0.25f) : Cream;
                    k.Cube(body, 0f, -0.06f, 0.05f, 0.21f, 0.06f, 0.32f);
                    k.Cube(accent, 0f, -0.085f, 0.05f, 0.215f, 0.015f, 0.325f);
                    k.Cube(accent, 0.106f, -0.05f, 0.06f, 0.005f, 0.03f, 0.14f);
                    k.Cube(accent, -0.106f, -0.05f, 0.06f, 0.005f, 0.03f, 0.14f);
                    return true;
                default:
                    // BuildPrizeChapter3 decides the result for any look not matched above.
                    return BuildPrizeChapter3(look, k, palette);
            }
        }

        /// <summary>
        /// Colour set for the next group of body looks, reached only when BodyColoursMore does not
        /// list the name. It follows the same rule of first match wins, with the out value always
        /// set.
        /// </summary>
        private static bool BodyColoursChapter3(string look, out Color shirt)
        {
            switch (look)
            {
                case "pi_shirt": shirt = new Color(0.25f, 0.45f, 0.85f); return true;
                // colour_squares_shirt and sport_tunic both share the Cream tint that
                // olympic_tunic uses.
                case "colour_squares_shirt": shirt = Cream; return true;
                case "courier_jacket": shirt = new Color(0.95f, 0.55f, 0.15f); return true;
                case "sport_tunic": shirt = Cream; return true;
                case "scribe_shirt": shirt = new Color(0.85f, 0.78f, 0.62f); return true;
                case "volcano_jacket": shirt = new Color(0.3f, 0.28f, 0.3f); return true;
                case "biker_jacket": shirt = new Color(0.15f, 0.15f, 0.17f); return true;
                // Names not listed in either set are passed to BodyColoursChapter4, which supplies
                // both the return value and the shirt.
                default: return BodyColoursChapter4(look, out shirt);
            }
        }
    }
}
