/*
 * Builds greybox cosmetic accessories out of primitive shapes placed at fixed offsets under an
 * anchor transform. Build maps a look name to a dedicated builder, and any name it does not list
 * goes on to BuildPrize, whose answer it returns. Each builder asks the palette for materials by
 * colour plus a boolean flag, then places parts through Shapes.Visual or Shapes.Group.
 * BuildPrizeThirdRingChapter4 builds a further set of prize looks through a Kit helper and sends
 * any name it does not recognise on to BuildGadget, so false can only come from further down that
 * chain.
 */
using UnityEngine;
using DralaRia.Game.World;

namespace DralaRia.Game.Player {
public static partial class CosmeticLooks {
    // Returns true when the given look has a procedural builder.
    public static bool Build(string look, Transform anchor, GreyboxPalette palette) {
        // Matching is exact and case-sensitive; a null look matches no case and also takes the
        // default branch.
        switch (look) {
            case "cap": Cap(anchor, palette); return true;
            case "headlamp": Headlamp(anchor, palette); return true;
            case "cowboy": Cowboy(anchor, palette); return true;
            // Sheriff reuses the cowboy geometry with darker felt and dent colours, then adds a
            // badge on the front of the crown.
            case "sheriff":
                Cowboy(anchor, palette, new Color(0.18f, 0.16f, 0.17f), new Color(0.12f, 0.10f, 0.1f));
                // The badge material is requested with the flag set to true, unlike the felt,
                // which uses false.
                var tin = palette.Get(new Color(1f, 0.82f, 0.25f), true);
                // Both cubes sit at the same point, and the second is rolled 45 degrees about z,
                // so two overlapping squares form an eight-pointed star.
                for (int i = 0; i < 2; i++) {
                    Shapes.Visual(PrimitiveType.Cube, "Star", anchor, new Vector3(0f, 0.31f, 0.27f),
                        new Vector3(0.12f, 0.12f, 0.02f), tin, Quaternion.Euler(-10f, 0f, i * 45f));
                }
                return true;
            case "headphones": Headphones(anchor, palette); return true;
            case "chef": Chef(anchor, palette); return true;
            case "paramedic": Paramedic(anchor, palette); return true;
            case "pilot": Pilot(anchor, palette); return true;
            case "police": Police(anchor, palette); return true;
            case "builder": HardHat(anchor, palette); return true;
            case "golden_loupe": GoldenLoupe(anchor, palette); return true;
            case "idea_bulb": IdeaBulb(anchor, palette); return true;
            default: return BuildPrize(look, anchor, palette);
        }
    }

    /// <summary>
    /// A sphere squashed to 0.40 height makes the crown; the visor cube is pushed forward to z 0.31
    /// and tipped -8 degrees about x.
    /// </summary>
    private static void Cap(Transform anchor, GreyboxPalette palette) {
        var red = palette.Get(CapColor, false);
        Shapes.Visual(PrimitiveType.Sphere, "Cap", anchor, new Vector3(0f, 0.12f, -0.01f),
            new Vector3(0.67f, 0.40f, 0.67f), red, null, true);
        Shapes.Visual(PrimitiveType.Cube, "CapVisor", anchor, new Vector3(0f, 0.11f, 0.31f),
            new Vector3(0.42f, 0.04f, 0.26f), red, Quaternion.Euler(-8f, 0f, 0f), true);
    }

    /// <summary>
    /// Supplies the default brown felt and dent colours for the plain cowboy look.
    /// </summary>
    private static void Cowboy(Transform anchor, GreyboxPalette palette) {
        Cowboy(anchor, palette, new Color(0.62f, 0.4f, 0.22f), new Color(0.5f, 0.31f, 0.16f));
    }

    /// <summary>
    /// Parts go from the brim at y 0.2 up to the dent at 0.52; the band at 0.24 is slightly wider
    /// than the crown (0.54 against 0.52) so it shows around it.
    /// </summary>
    private static void Cowboy(Transform anchor, GreyboxPalette palette, Color feltColor, Color dentColor) {
        var felt = palette.Get(feltColor, false);
        Shapes.Visual(PrimitiveType.Cylinder, "Brim", anchor, new Vector3(0f, 0.2f, 0f),
            new Vector3(0.95f, 0.02f, 0.85f), felt, null, true);
        // side takes only -1 and then 1, mirroring both the x offset and the roll: the left piece
        // sits at x -0.43 rolled -35 degrees, the right at 0.43 rolled 35.
        for (int side = -1; side <= 1; side += 2) {
            Shapes.Visual(PrimitiveType.Cube, "BrimUp", anchor, new Vector3(side * 0.43f, 0.25f, 0f),
                new Vector3(0.14f, 0.025f, 0.6f), felt, Quaternion.Euler(0f, 0f, side * 35f), true);
        }
        Shapes.Visual(PrimitiveType.Cylinder, "Crown", anchor, new Vector3(0f, 0.33f, 0f),
            new Vector3(0.52f, 0.14f, 0.5f), felt, null, true);
        Shapes.Visual(PrimitiveType.Sphere, "Top", anchor, new Vector3(0f, 0.46f, 0f),
            new Vector3(0.5f, 0.14f, 0.46f), felt, null, true);
        Shapes.Visual(PrimitiveType.Cube, "Dent", anchor, new Vector3(0f, 0.52f, 0f),
            new Vector3(0.06f, 0.05f, 0.34f), palette.Get(dentColor, false), null, true);
        Shapes.Visual(PrimitiveType.Cylinder, "Band", anchor, new Vector3(0f, 0.24f, 0f),
            new Vector3(0.54f, 0.035f, 0.52f), palette.Get(new Color(0.2f, 0.15f, 0.12f), false), null, true);
    }

    private static void Headphones(Transform anchor, GreyboxPalette palette) {
        var pink = palette.Get(new Color(0.95f, 0.3f, 0.55f), false);
        var earcup = palette.Get(new Color(0.2f, 0.2f, 0.26f), false);
        int segments = 7;
        for (int i = 0; i < segments; i++) {
            // Lerp over i/(segments-1) spreads the angles evenly from -80 to 80 degrees inclusive,
            // about 26.7 degrees apart, so segments must stay at 2 or more. Sin gives x and cos
            // gives y, so i=3 lands at 0 degrees, straight up at (0, 0.37). Rolling by -ang keeps
            // each block along the arc.
            float ang = Mathf.Lerp(-80f, 80f, i / (float)(segments - 1)) * Mathf.Deg2Rad;
            Shapes.Visual(PrimitiveType.Cube, "Band", anchor,
                new Vector3(Mathf.Sin(ang) * 0.35f, Mathf.Cos(ang) * 0.35f + 0.02f, -0.02f),
                new Vector3(0.12f, 0.05f, 0.1f), pink, Quaternion.Euler(0f, 0f, -ang * Mathf.Rad2Deg), true);
        }
        // The cups sit at x ±0.33 and the pads slightly further out at ±0.38; rolling 90 degrees
        // about z turns each cylinder's axis sideways.
        for (int side = -1; side <= 1; side += 2) {
            Shapes.Visual(PrimitiveType.Cylinder, "Cup", anchor, new Vector3(side * 0.33f, 0.02f, -0.02f),
                new Vector3(0.22f, 0.06f, 0.22f), earcup, Quaternion.Euler(0f, 0f, 90f), true);
            Shapes.Visual(PrimitiveType.Cylinder, "Pad", anchor, new Vector3(side * 0.38f, 0.02f, -0.02f),
                new Vector3(0.18f, 0.02f, 0.18f), pink, Quaternion.Euler(0f, 0f, 90f), true);
        }
    }

    private static void Chef(Transform anchor, GreyboxPalette palette) {
        var white = palette.Get(GreyboxPalette.White, false);
        Shapes.Visual(PrimitiveType.Cylinder, "Band", anchor, new Vector3(0f, 0.2f, -0.03f),
            new Vector3(0.7f, 0.1f, 0.7f), white, null, true);
        Shapes.Visual(PrimitiveType.Cylinder, "Tall", anchor, new Vector3(0f, 0.36f, -0.02f),
            new Vector3(0.6f, 0.1f, 0.6f), white, null, true);
        int puffs = 5;
        for (int i = 0; i < puffs; i++) {
            // Five puffs 72 degrees apart circle the y axis at radius 0.15. For example, i=1 gives
            // x = sin 72° × 0.15 ≈ 0.143 and z = cos 72° × 0.15 − 0.01 ≈ 0.036.
            float ang = i * (360f / puffs) * Mathf.Deg2Rad;
            Shapes.Visual(PrimitiveType.Sphere, "Puff", anchor,
                new Vector3(Mathf.Sin(ang) * 0.15f, 0.5f, Mathf.Cos(ang) * 0.15f - 0.01f),
                Vector3.one * 0.3f, white, null, true);
        }
        Shapes.Visual(PrimitiveType.Sphere, "PuffTop", anchor, new Vector3(0f, 0.58f, -0.01f),
            new Vector3(0.36f, 0.26f, 0.36f), white, null, true);
    }

    /// <summary>
    /// Uses the same crown and visor geometry as Cap, with a white crown and a red visor.
    /// </summary>
    private static void Paramedic(Transform anchor, GreyboxPalette palette) {
        var white = palette.Get(GreyboxPalette.White, false);
        var red = palette.Get(new Color(0.9f, 0.15f, 0.15f), false);
        Shapes.Visual(PrimitiveType.Sphere, "Cap", anchor, new Vector3(0f, 0.12f, -0.01f),
            new Vector3(0.67f, 0.40f, 0.67f), white, null, true);
        Shapes.Visual(PrimitiveType.Cube, "CapVisor", anchor, new Vector3(0f, 0.11f, 0.31f),
            new Vector3(0.42f, 0.04f, 0.26f), red, Quaternion.Euler(-8f, 0f, 0f), true);
        // Both bars are placed at zero offset inside one group tilted -35 degrees about x, so the
        // cross lies flat on the sloping cap front and only the group needs positioning.
        var cross = Shapes.Group("Cross", anchor, new Vector3(0f, 0.25f, 0.26f), Quaternion.Euler(-35f, 0f, 0f));
        Shapes.Visual(PrimitiveType.Cube, "CrossV", cross.transform, Vector3.zero,
            new Vector3(0.05f, 0.15f, 0.02f), red, null, true);
        Shapes.Visual(PrimitiveType.Cube, "CrossH", cross.transform, Vector3.zero,
            new Vector3(0.15f, 0.05f, 0.02f), red, null, true);
    }

    /// <summary>
    /// Most Kit calls pass a raw colour; a few pass palette.Get results with the flag true instead.
    /// Looks that share geometry are grouped into one case, and the colour or extra parts are
    /// chosen with conditions on the look name.
    /// </summary>
    private static bool BuildPrizeThirdRingChapter4(string look, Kit k, GreyboxPalette palette) {
        switch (look) {
            case "floating_market_hat":
            case "farm_wide_hat":
            case "research_hat": {
                // The research hat gets a khaki brim with radius 0.86; the other two use Straw at
                // 1.02.
                Color brim = look == "research_hat" ? new Color(0.75f, 0.68f, 0.5f) : Straw;
                k.Cyl(brim, 0f, 0.22f, 0f, look == "research_hat" ? 0.86f : 1.02f, 0.015f, look == "research_hat" ? 0.86f : 1.02f);
                k.Cyl(brim, 0f, 0.31f, 0f, 0.52f, 0.09f, 0.52f);
                // Band colours: the market hat gets Tomato, the farm hat Leather, and the research
                // hat Moss. The band radius of 0.525 is just over the crown's 0.52.
                k.Cyl(look == "floating_market_hat" ? Tomato : look == "farm_wide_hat" ? Leather : Moss, 0f, 0.25f, 0f, 0.525f, 0.025f, 0.525f);
                if (look == "floating_market_hat") k.Sphere(Lemon, 0.22f, 0.27f, 0.12f, 0.08f, 0.08f, 0.08f);
                if (look == "research_hat") k.Cube(Leather, 0f, 0.1f, 0.3f, 0.5f, 0.01f, 0.01f);
                return true;
            }
            case "inventors_sailor_cap":
            case "writers_sailor_cap":
            case "green_sailor_cap": {
                // The green cap has Leaf fabric with Chalk trim; the other two have Chalk fabric
                // with Navy trim.
                Color fabric = look == "green_sailor_cap" ? Leaf : Chalk;
                k.Cyl(fabric, 0f, 0.2f, 0f, 0.66f, 0.07f, 0.66f);
                k.Cyl(fabric, 0f, 0.29f, 0f, 0.56f, 0.04f, 0.56f);
                k.Cyl(look == "green_sailor_cap" ? Chalk : Navy, 0f, 0.15f, 0f, 0.665f, 0.02f, 0.665f);
                if (look == "inventors_sailor_cap") k.Cyl(Steel, 0f, 0.22f, 0.33f, 0.1f, 0.01f, 0.1f, 90f);
                if (look == "writers_sailor_cap") k.Cube(Cream, 0.18f, 0.3f, 0.2f, 0.03f, 0.22f, 0.01f, 0f, 0f, -25f);
                return true;
            }
            case "council_sailor_cap":
            case "anchor_peaked_cap":
            case "long_visor_cap":
            case "lifeguard_red_cap":
                // Body and trim colours: council gets Navy/Ink, anchor Chalk/Ink, long visor
                // Ink/Ink, and lifeguard Tomato/Chalk.
                PeakCap(k, look == "council_sailor_cap" ? Navy : look == "anchor_peaked_cap" ? Chalk : look == "long_visor_cap" ? Ink : Tomato, look == "anchor_peaked_cap" || look == "council_sailor_cap" ? Ink : look == "long_visor_cap" ? Ink : Chalk);
                if (look == "long_visor_cap") k.Cube(Ink, 0f, 0.1f, 0.42f, 0.4f, 0.03f, 0.2f, -8f, 0f, 0f);
                // The badge is a vertical bar with crossbars at y 0.27 and 0.19. It is Navy on the
                // anchor cap and Coin on the council cap.
                if (look == "anchor_peaked_cap" || look == "council_sailor_cap") {
                    Color badge = look == "anchor_peaked_cap" ? Navy : Coin;
                    k.Cube(badge, 0f, 0.24f, 0.32f, 0.02f, 0.1f, 0.01f);
                    k.Cube(badge, 0f, 0.27f, 0.32f, 0.07f, 0.015f, 0.01f);
                    k.Cube(badge, 0f, 0.19f, 0.32f, 0.08f, 0.015f, 0.01f);
                }
                if (look == "lifeguard_red_cap") k.Cube(Chalk, 0f, 0.22f, 0.32f, 0.1f, 0.1f, 0.01f);
                return true;
            case "sailor_wool_hat":
            case "antenna_wool_hat":
            case "checked_wool_hat":
            case "earflap_hat": {
                Color wool = look == "sailor_wool_hat" ? Navy : look == "antenna_wool_hat" ? Purple : look == "checked_wool_hat" ? Ink : Tomato;
                k.Sphere(wool, 0f, 0.14f, -0.01f, 0.68f, 0.5f, 0.68f);
                // The rim is the wool colour moved 20 percent toward black, except on the checked
                // hat, which takes a Cream rim.
                k.Cyl(look == "checked_wool_hat" ? Cream : Color.Lerp(wool, Color.black, 0.2f), 0f, 0.12f, -0.01f, 0.69f, 0.05f, 0.69f);
                // Six cream squares sit every 60 degrees on radius 0.32, and each is yawed by its
                // own angle so it faces outward; i=0 sits at the front, z 0.32.
                if (look == "checked_wool_hat") for (int i = 0; i < 6; i++) {
                    float a = i * 60f * Mathf.Deg2Rad;
                    k.Cube(Cream, Mathf.Sin(a) * 0.32f, 0.22f, Mathf.Cos(a) * 0.32f, 0.08f, 0.08f, 0.01f, 0f, i * 60f, 0f);
                }
                if (look == "antenna_wool_hat") {
                    k.Cyl(Steel, 0f, 0.48f, -0.01f, 0.02f, 0.1f, 0.02f);
                    k.Sphere(palette.Get(Lemon, true), 0f, 0.6f, -0.01f, 0.06f, 0.06f, 0.06f);
                }
                if (look == "earflap_hat") for (int side = -1; side <= 1; side += 2) k.Cube(Cream, side * 0.33f, 0f, -0.01f, 0.04f, 0.2f, 0.18f);
                if (look == "sailor_wool_hat") k.Sphere(Chalk, 0f, 0.4f, -0.01f, 0.12f, 0.12f, 0.12f);
                return true;
            }
            case "writers_pirate_scarf":
                k.Sphere(Tomato, 0f, 0.16f, -0.02f, 0.68f, 0.4f, 0.68f);
                k.Cube(Tomato, 0.05f, 0.1f, -0.36f, 0.12f, 0.16f, 0.03f, 0f, 0f, 20f);
                // Five dots run across the front from x -0.2 to 0.2 in steps of 0.1.
                for (int i = 0; i < 5; i++) k.Sphere(Chalk, -0.2f + i * 0.1f, 0.24f, 0.31f, 0.04f, 0.04f, 0.01f);
                k.Cube(Cream, 0.3f, 0.26f, 0f, 0.025f, 0.2f, 0.01f, 0f, 0f, -20f);
                return true;
            case "star_chef_hat":
                k.Cyl(Chalk, 0f, 0.24f, 0f, 0.58f, 0.08f, 0.58f);
                k.Sphere(Chalk, 0f, 0.42f, 0f, 0.66f, 0.3f, 0.66f);
                // Three coin studs sit at x -0.12, 0 and 0.12.
                for (int i = 0; i < 3; i++) k.Sphere(Coin, -0.12f + i * 0.12f, 0.26f, 0.29f, 0.05f, 0.05f, 0.01f);
                return true;
            case "colour_swim_cap":
                // Reads RainbowBands entries 0 to 3, so the array needs at least four. The bands
                // narrow as they rise: i=1 sits at y 0.16 with radius 0.56, and i=3 at y 0.28 with
                // radius 0.36.
                k.Sphere(RainbowBands[0], 0f, 0.15f, -0.01f, 0.67f, 0.42f, 0.67f);
                for (int i = 1; i < 4; i++) k.Cyl(RainbowBands[i], 0f, 0.1f + i * 0.06f, -0.01f, 0.66f - i * 0.1f, 0.02f, 0.66f - i * 0.1f);
                return true;
            case "checked_gloves":
                // Negative y offsets place the glove parts below the anchor.
                k.Sphere(Ink, 0f, -0.43f, 0f, 0.18f, 0.2f, 0.17f);
                // Two cream checks sit diagonally, at (-0.04, -0.40) and (0.04, -0.47).
                for (int i = 0; i < 2; i++) k.Cube(Cream, i == 0 ? -0.04f : 0.04f, i == 0 ? -0.40f : -0.47f, 0.088f, 0.06f, 0.06f, 0.006f);
                k.Cyl(Cream, 0f, -0.35f, 0f, 0.19f, 0.03f, 0.19f);
                return true;
            case "stage_buckle_boots":
            case "report_hiking_boots": {
                Color boot = look == "stage_buckle_boots" ? Ink : new Color(0.45f, 0.32f, 0.2f);
                k.Cube(boot, 0f, -0.06f, 0.05f, 0.21f, 0.06f, 0.32f);
                k.Cyl(boot, 0f, 0.06f, 0f, 0.21f, 0.1f, 0.21f);
                // Stage boots get a coin buckle. Hiking boots get a dark sole slightly larger than
                // the boot (0.22 × 0.33 against 0.21 × 0.32) and three red lace bars at y -0.01,
                // 0.03 and 0.07.
                if (look == "stage_buckle_boots") k.Cube(Coin, 0f, 0.04f, 0.11f, 0.08f, 0.06f, 0.01f);
                else { k.Cube(Ink, 0f, -0.09f, 0.05f, 0.22f, 0.02f, 0.33f);
                    for (int i = 0; i < 3; i++) k.Cube(Tomato, 0f, -0.01f + i * 0.04f, 0.11f, 0.08f, 0.01f, 0.01f); }
                return true;
            }
            case "sequin_jacket":
            case "blue_savings_jacket":
            case "star_director_jacket": {
                Color jacket = look == "sequin_jacket" ? Purple : look == "blue_savings_jacket" ? Sky : Ink;
                for (int side = -1; side <= 1; side += 2) {
                    // Front panels are yawed ±12 degrees, and each lapel is the jacket colour
                    // darkened 25 percent, with a mirrored roll.
                    k.Cube(jacket, side * 0.13f, -0.05f, 0.01f, 0.13f, 0.55f, 0.04f, 0f, side * 12f, 0f);
                    k.Cube(Color.Lerp(jacket, Color.black, 0.25f), side * 0.06f, 0.14f, 0.03f, 0.05f, 0.14f, 0.006f, 0f, 0f, side * -20f);
                }
                // Even i gives a Coin sequin on the left, and odd i a Sky sequin on the right. The
                // x distance is 0.10 + (i%3)×0.04, and the integer i/2 lowers each pair by 0.08.
                // For example, i=5 lands at x 0.18, y -0.06.
                if (look == "sequin_jacket") for (int i = 0; i < 10; i++) k.Sphere(palette.Get(i % 2 == 0 ? Coin : Sky, true), (i % 2 == 0 ? -1 : 1) * (0.10f + i % 3 * 0.04f), 0.1f - i / 2 * 0.08f, 0.04f, 0.03f, 0.03f, 0.006f);
                if (look == "blue_savings_jacket") { k.Sphere(Coin, -0.12f, 0.1f, 0.04f, 0.06f, 0.06f, 0.01f); for (int i = 0; i < 3; i++) k.Sphere(Coin, 0.03f, 0.08f - i * 0.1f, 0.035f, 0.025f, 0.025f, 0.01f); }
                // Five diamonds step from x -0.12 to 0.12 in steps of 0.06, with y alternating
                // between -0.2 and -0.15.
                if (look == "star_director_jacket") for (int i = 0; i < 5; i++) k.Cube(Coin, -0.12f + i * 0.06f, -0.2f + (i % 2) * 0.05f, 0.04f, 0.04f, 0.04f, 0.006f, 0f, 0f, 45f);
                return true;
            }
            case "golden_pocket_watch":
                k.Cyl(Coin, 0.11f, -0.08f, 0.04f, 0.1f, 0.012f, 0.1f, 90f);
                k.Cyl(Chalk, 0.11f, -0.08f, 0.047f, 0.08f, 0.004f, 0.08f, 90f);
                k.Cube(Ink, 0.11f, -0.065f, 0.05f, 0.006f, 0.03f, 0.003f);
                // The chain is five beads stepping left 0.04 each from x 0.09, with y waving by
                // sin(i×0.8)×0.03.
                for (int i = 0; i < 5; i++) k.Sphere(Coin, 0.09f - i * 0.04f, -0.03f + Mathf.Sin(i * 0.8f) * 0.03f, 0.04f, 0.015f, 0.015f, 0.015f);
                return true;
            case "colour_life_vest":
            case "harbour_master_vest":
            case "network_vest":
            case "pencil_explorer_vest": {
                Color vest = look == "colour_life_vest" ? new Color(1f, 0.45f, 0.15f) : look == "harbour_master_vest" ? Navy : look == "network_vest" ? Sky : new Color(0.65f, 0.6f, 0.45f);
                for (int side = -1; side <= 1; side += 2) {
                    // The life vest panels are thicker (0.08 against 0.04) and a little shorter;
                    // all vest panels are yawed ±15 degrees.
                    k.Cube(vest, side * 0.13f, -0.02f, 0f, 0.15f, look == "colour_life_vest" ? 0.48f : 0.5f, look == "colour_life_vest" ? 0.08f : 0.04f, 0f, side * 15f, 0f);
                    if (look == "colour_life_vest") for (int i = 0; i < 2; i++) k.Cube(i == 0 ? Lemon : Sky, side * 0.13f, 0.08f - i * 0.16f, 0.045f, 0.15f, 0.03f, 0.006f, 0f, side * 15f, 0f);
                    if (look == "network_vest") k.Cube(Lemon, side * 0.13f, -0.1f, 0.025f, 0.15f, 0.025f, 0.004f, 0f, side * 15f, 0f);
                    // Pencil colours use index (i + side + 1) % RainbowBands.Length, so the left
                    // side takes bands 0 and 1 and the right side bands 2 and 3.
                    if (look == "pencil_explorer_vest") { k.Cube(Color.Lerp(vest, Color.black, 0.2f), side * 0.13f, -0.12f, 0.025f, 0.1f, 0.09f, 0.006f, 0f, side * 15f, 0f); for (int i = 0; i < 2; i++) k.Cube(RainbowBands[(i + (side + 1)) % RainbowBands.Length], side * (0.11f + i * 0.03f), 0.12f, 0.03f, 0.015f, 0.12f, 0.015f); }
                }
                if (look == "harbour_master_vest") { k.Cube(Coin, -0.11f, 0.1f, 0.03f, 0.07f, 0.04f, 0.006f); k.Cube(Chalk, 0f, -0.2f, 0.03f, 0.34f, 0.025f, 0.006f); }
                // Three lights run Tomato, Leaf, Tomato at x -0.1, -0.05 and 0.
                if (look == "network_vest") for (int i = 0; i < 3; i++) k.Cyl(i == 1 ? Leaf : Tomato, -0.1f + i * 0.05f, 0.1f, 0.03f, 0.02f, 0.006f, 0.02f, 90f);
                return true;
            }
            case "patched_overalls":
            case "sea_explorer_overalls":
            case "green_work_overalls": {
                Color denim = look == "patched_overalls" ? Denim : look == "sea_explorer_overalls" ? Sea : Moss;
                k.Cube(denim, 0f, -0.1f, 0.03f, 0.26f, 0.3f, 0.02f);
                // Each side gets a strap and a coin button at x ±0.1.
                for (int side = -1; side <= 1; side += 2) { k.Cube(denim, side * 0.1f, 0.12f, 0.025f, 0.04f, 0.18f, 0.01f); k.Sphere(Coin, side * 0.1f, 0.04f, 0.04f, 0.025f, 0.025f, 0.01f); }
                if (look == "patched_overalls") { k.Cube(Tomato, -0.06f, -0.15f, 0.042f, 0.07f, 0.07f, 0.004f); k.Cube(Lemon, 0.06f, -0.04f, 0.042f, 0.06f, 0.06f, 0.004f, 0f, 0f, 20f); }
                if (look == "sea_explorer_overalls") k.Cube(Lemon, 0f, -0.08f, 0.042f, 0.2f, 0.03f, 0.004f);
                if (look == "green_work_overalls") k.Cube(Color.Lerp(Moss, Color.black, 0.2f), 0f, -0.12f, 0.042f, 0.12f, 0.08f, 0.006f);
                return true;
            }
            case "press_yellow_raincoat":
            case "reflective_raincoat":
            case "expedition_anorak": {
                // The coat colour is shared by the panels and by Hood.
                Color coat = look == "press_yellow_raincoat" ? Lemon : look == "reflective_raincoat" ? HiVis : Tomato;
                for (int side = -1; side <= 1; side += 2) k.Cube(coat, side * 0.13f, -0.1f, 0.01f, 0.14f, 0.65f, 0.045f, 0f, side * 10f, 0f);
                Hood(k, coat);
                // Two reflective strips sit at y 0 and -0.18, both using flagged palette
                // materials.
                if (look == "reflective_raincoat") for (int i = 0; i < 2; i++) k.Cube(palette.Get(Chalk, true), 0f, 0f - i * 0.18f, 0.04f, 0.34f, 0.03f, 0.006f);
                if (look == "press_yellow_raincoat") k.Cube(Chalk, -0.11f, 0.1f, 0.04f, 0.08f, 0.05f, 0.006f);
                if (look == "expedition_anorak") { k.Cube(Ink, 0f, -0.1f, 0.04f, 0.015f, 0.6f, 0.006f); k.Cube(Chalk, -0.11f, 0.12f, 0.04f, 0.06f, 0.04f, 0.006f); }
                return true;
            }
            case "red_wetsuit":
            case "green_wetsuit":
                // The chosen colour only tints the side accents; the base panel and side seams
                // stay Neoprene.
                Color suit = look == "red_wetsuit" ? Tomato : Leaf;
                k.Cube(Neoprene, 0f, -0.18f, 0.025f, 0.34f, 0.22f, 0.02f);
                for (int side = -1; side <= 1; side += 2) k.Cube(Neoprene, side * 0.16f, 0f, 0.03f, 0.03f, 0.55f, 0.006f);
                k.Cube(Ink, 0f, 0.05f, 0.031f, 0.012f, 0.3f, 0.005f);
                for (int side = -1; side <= 1; side += 2) k.Cube(suit, side * 0.12f, 0.05f, 0.032f, 0.05f, 0.4f, 0.005f);
                return true;
            case "festival_blue_apron":
                Apron(k, Sky);
                // Four dots take RainbowBands entries 0 to 3, spaced 0.07 apart.
                for (int i = 0; i < 4; i++) k.Sphere(RainbowBands[i], -0.1f + i * 0.07f, 0.08f, 0.05f, 0.04f, 0.04f, 0.006f);
                return true;
            case "cycling_jersey":
                k.Cube(Lemon, 0f, 0f, 0.031f, 0.34f, 0.05f, 0.005f);
                k.Cube(Chalk, 0f, -0.06f, 0.031f, 0.34f, 0.02f, 0.005f);
                k.Cube(Ink, 0f, 0.1f, 0.031f, 0.01f, 0.12f, 0.005f);
                return true;
            case "astronaut_patch":
                k.Cyl(Navy, -0.11f, 0.1f, 0.035f, 0.11f, 0.005f, 0.11f, 90f);
                k.Sphere(Chalk, -0.11f, 0.1f, 0.04f, 0.04f, 0.04f, 0.005f);
                k.Cube(Tomato, -0.11f, 0.1f, 0.041f, 0.1f, 0.012f, 0.004f, 0f, 0f, 25f);
                return true;
            case "blue_astronaut_suit":
                k.Cube(Navy, 0f, -0.1f, 0.03f, 0.34f, 0.5f, 0.02f);
                k.Cube(Chalk, -0.1f, 0.1f, 0.043f, 0.1f, 0.06f, 0.006f);
                k.Cube(Tomato, 0.08f, 0.1f, 0.043f, 0.08f, 0.05f, 0.006f);
                k.Cube(Ink, 0f, -0.1f, 0.043f, 0.012f, 0.4f, 0.004f);
                k.Cube(Steel, 0f, -0.25f, 0.045f, 0.12f, 0.06f, 0.01f);
                return true;
        }
        // Any look this switch does not list is passed to BuildGadget, whose result becomes the
        // return value.
        return BuildGadget(look, k, palette);
    }
}
}
