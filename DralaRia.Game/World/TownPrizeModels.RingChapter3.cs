/*
 * Maps a model name to a routine that builds one prize model out of primitive shapes through the
 * Kit, and passes any name it does not handle to BuildThirdRingChapter4. Each builder makes a
 * fixed series of Kit calls: Solid with a Unity primitive type, or the Cube, Cyl and Sphere
 * helpers. Each call gets a colour, a centre position, a size and, where needed, rotation angles
 * in degrees. Shared colours such as Wood, Stone3, Dark and Paper are used directly, and the
 * GreyboxPalette is handed only to the builders whose calls take it. Ring layouts such as seats,
 * clock ticks, gear teeth, cipher letters and arch stones place each piece with Sin and Cos of its
 * angle, and most of them turn the piece by the same angle so it lines up with the ring.
 */
using DralaRia.Content;
using UnityEngine;

namespace DralaRia.Game.World
{
    public static partial class TownPrizeModels
    {
        /// <summary>
        /// Returns true for every name listed in the switch. For any other name, the result comes
        /// entirely from BuildThirdRingChapter4. Matching is exact and case-sensitive, so
        /// "Windmill" would not reach the windmill case.
        /// </summary>
        static bool BuildThirdRingChapter3(string model, Kit k, GreyboxPalette palette)
        {
            switch (model)
            {
                case "mask_lantern":
                    MaskLantern(k, palette);
                    return true;
                case "open_air_theatre":
                    OpenAirTheatre(k);
                    return true;
                case "arcade_benches":
                    ArcadeBenches(k);
                    return true;
                case "fair_stalls":
                    FairStalls(k);
                    return true;
                case "stone_bench":
                    StoneBench(k);
                    return true;
                case "coin_museum":
                    CoinMuseum(k);
                    return true;
                case "kite_hut":
                    KiteHut(k);
                    return true;
                case "kite_masts":
                    KiteMasts(k);
                    return true;
                case "gear_clock":
                    GearClock(k);
                    return true;
                case "jacquard_loom":
                    JacquardLoom(k);
                    return true;
                case "constitution_plaque":
                    ConstitutionPlaque(k);
                    return true;
                case "council_room":
                    CouncilRoom(k);
                    return true;
                case "old_press":
                    OldPress(k);
                    return true;
                case "newspaper_archive":
                    NewspaperArchive(k);
                    return true;
                case "cipher_wheel":
                    CipherWheel(k);
                    return true;
                case "secret_messages":
                    SecretMessages(k);
                    return true;
                case "stone_arch":
                    StoneArch(k);
                    return true;
                case "stone_watchtower":
                    StoneWatchtower(k);
                    return true;
                case "windmill":
                    Windmill(k);
                    return true;
                case "book_fair":
                    BookFair(k);
                    return true;
                case "games_book_case":
                    GamesBookCase(k, palette);
                    return true;
                case "giant_chess":
                    GiantChess(k);
                    return true;
                case "chocolate_kiosk":
                    ChocolateKiosk(k);
                    return true;
                case "wood_oven":
                    WoodOven(k, palette);
                    return true;
                case "rest_garden":
                    RestGarden(k);
                    return true;
                case "finish_arch":
                    FinishArch(k);
                    return true;
                case "outdoor_pool":
                    OutdoorPool(k, palette);
                    return true;
                case "oak_wood":
                    OakWood(k);
                    return true;
                case "milestone":
                    Milestone(k);
                    return true;
                case "road_circuit":
                    RoadCircuit(k, palette);
                    return true;
                case "shaduf":
                    Shaduf(k, palette);
                    return true;
                case "granary":
                    Granary(k);
                    return true;
                case "big_telescope":
                    BigTelescope(k);
                    return true;
                case "camera_obscura":
                    CameraObscura(k, palette);
                    return true;
                case "plaza_cinema":
                    PlazaCinema(k, palette);
                    return true;
                case "outdoor_library":
                    OutdoorLibrary(k);
                    return true;
                default:
                    return BuildThirdRingChapter4(model, k, palette);
            }
        }

        static void MaskLantern(Kit k, GreyboxPalette palette)
        {
            // A lantern with masks: round dark pole, gold/metal masks on
            // either side, a cube lamp and a roof cap.
            k.Solid(PrimitiveType.Cylinder, Dark, 0f, 0.12f, 0f, 0.4f, 0.12f, 0.4f, 0f);
            // The pole is centred at 1.4 with a y scale of 1.4. Unity's cylinder primitive is two
            // units tall, so the pole runs from 0 to 2.8 and ends just under the collar at 2.82.
            k.Solid(PrimitiveType.Cylinder, Dark, 0f, 1.4f, 0f, 0.1f, 1.4f, 0.1f, 0f);
            k.Cube(Dark, 0, 2.82f, 0, 0.42f, 0.04f, 0.42f, 0, 0, 0); // collar

            // Light inside the lamp.
            k.Cube(palette.Get(new Color(1f, 0.85f, 0.5f), true),
                0, 3.02f, 0, 0.32f, 0.36f, 0.32f, 0, 0, 0);
            // Turning the cap 45 degrees about the vertical axis sets its corners between the
            // lamp's corners.
            k.Cube(Dark, 0, 3.24f, 0, 0.44f, 0.08f, 0.44f, 0, 45f, 0); // roof cap

            // Two opposing masks, gold on one side metal on the other.
            for (int side = -1; side <= 1; side += 2)
            {
                // The loop runs only for side -1 and side 1, so the gold mask sits on the negative
                // x side and the metal one on the positive side.
                Color cage = side < 0 ? Gold : Metal;
                // The mask centre at ±0.32 lies just past the outer end of its arm. The arm spans
                // 0.02 to 0.22 from the pole.
                float ex = side * 0.32f;
                k.Cube(Dark, side * 0.12f, 2.30f, 0, 0.2f, 0.04f, 0.04f, 0, 0, 0);
                k.Sphere(cage, ex, 2.30f, 0.02f, 0.36f, 0.42f, 0.12f);
                foreach (int sy in new[] { -1, 1 })
                {
                    // The slant is sy * side * 15, so the eye slits on the two masks mirror each
                    // other. On the gold mask the left slit gets +15 and the right gets -15; on
                    // the metal mask the signs flip.
                    k.Cube(Dark, ex + sy * 0.08f, 2.36f, 0.08f, 0.08f, 0.04f, 0.01f, 0, 0, sy * side * 15f);
                }
                // The two mouths sit at slightly different heights, 2.20 and 2.18.
                k.Cube(Dark, ex, side < 0 ? 2.20f : 2.18f, 0.08f, 0.14f, 0.03f, 0.01f, 0, 0, 0);
                // The corner angle swaps sign between masks, so the two mouths slant in opposite
                // directions.
                k.Cube(Dark, ex - 0.06f, 2.21f, 0.08f, 0.04f, 0.03f, 0.01f, 0, 0,
                    side < 0 ? 30f : -30f);
                k.Cube(Dark, ex + 0.06f, 2.21f, 0.08f, 0.04f, 0.03f, 0.01f, 0, 0,
                    side < 0 ? -30f : 30f);
            }
        }

        static void OpenAirTheatre(Kit k)
        {
            // A stage box 3 wide, centred at z 1.7; the seating tiers curve around this same z.
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.15f, 1.7f, 3f, 0.3f, 1.2f);
            k.Cube(Velvet, 0, 0.31f, 2.1f, 2.6f, 0.02f, 0.3f);
            // Three stepped tiers. Their radii are 1.5, 2.1 and 2.7, and their heights are 0.2,
            // 0.4 and 0.6, so each row further out stands higher.
            for (int i = 0; i < 3; i++)
            {
                float radius = 1.5f + i * 0.6f;
                float h = 0.2f + i * 0.2f;
                // The loop covers eight blocks at -70, -50, …, 70. The bound of 70.1 makes sure
                // the last step at 70 is still drawn even if the repeated float additions drift
                // slightly.
                for (float a = -70f; a <= 70.1f; a += 20f)
                {
                    float rad = a * Mathf.Deg2Rad;
                    // Each block is as long as a 20-degree arc at its radius, plus 0.05 so
                    // neighbours overlap. For radius 1.5 that is 0.524 + 0.05 = 0.574.
                    float len = radius * 20f * Mathf.Deg2Rad + 0.05f;
                    // Each block is placed at 1.7 - cos·radius along z, so the rows bow away from
                    // the stage, and it is turned by -a to follow the curve. A centre height of
                    // h/2 keeps every tier standing on the ground.
                    k.Solid(PrimitiveType.Cube, Stone3,
                        Mathf.Sin(rad) * radius, h * 0.5f, 1.7f - Mathf.Cos(rad) * radius,
                        len, h, 0.58f, -a);
                }
            }
        }

        static void ArcadeBenches(Kit k)
        {
            Color awn = new Color(0.72f, 0.38f, 0.28f);
            for (int i = 0; i < 4; i++)
            {
                // Front row of four pillars at x -1.5, -0.5, 0.5 and 1.5. The next loop makes the
                // matching back row at z -0.7.
                k.Solid(PrimitiveType.Cube, Stone3, -1.5f + i * 1f, 1.10f, 0.6f, 0.24f, 2.2f, 0.24f);
            }
            for (int i = 0; i < 4; i++)
            {
                k.Solid(PrimitiveType.Cube, Stone3, -1.5f + i * 1f, 1.10f, -0.7f, 0.24f, 2.2f, 0.24f);
            }
            for (int i = 0; i < 3; i++)
            {
                // Each arch is centred midway between two neighbouring front pillars, at x -1, 0
                // and 1.
                float x = -1f + i * 1f;
                // Two blocks tilted +30 and -30 degrees lean toward each other to form each
                // pointed arch.
                k.Cube(Stone3, x - 0.3f, 2.05f, 0.6f, 0.36f, 0.12f, 0.24f, 0, 0, 30);
                k.Cube(Stone3, x + 0.3f, 2.05f, 0.6f, 0.36f, 0.12f, 0.24f, 0, 0, -30);
            }
            k.Cube(Stone3, 0, 2.3f, -0.05f, 3.3f, 0.2f, 1.6f);
            // An awning slightly wider than the roof, tipped 8 degrees about the x axis.
            k.Cube(awn, 0, 2.52f, -0.05f, 3.4f, 0.12f, 1.8f, -8f);
            for (int side = -1; side <= 1; side += 2)
            {
                // Two benches at x ±0.75. Each has a seat, a backrest set toward -z and two dark
                // legs at ±0.45 from the bench centre.
                float sx = side * 0.75f;
                k.Solid(PrimitiveType.Cube, Wood, sx, 0.42f, -0.05f, 1.1f, 0.06f, 0.4f);
                k.Cube(Wood, sx, 0.72f, -0.24f, 1.1f, 0.3f, 0.05f);
                foreach (int leg in new[] { -1, 1 })
                {
                    k.Cube(Dark, sx + leg * 0.45f, 0.2f, -0.05f, 0.06f, 0.4f, 0.36f);
                }
            }
        }

        static void FairStalls(Kit k)
        {
            Color[] tops = { new Color(0.85f, 0.25f, 0.25f), new Color(0.25f, 0.45f, 0.8f), new Color(0.3f, 0.65f, 0.35f) };
            Color[] produce = { new Color(0.95f, 0.75f, 0.3f), new Color(0.8f, 0.45f, 0.75f), new Color(0.95f, 0.5f, 0.2f) };
            for (int i = 0; i < 3; i++)
            {
                // Three stalls at x -1.5, 0 and 1.5.
                float x = -1.5f + i * 1.5f;
                k.Solid(PrimitiveType.Cube, Wood, x, 0.45f, 0.1f, 1.3f, 0.9f, 0.7f);
                k.Cube(Color.Lerp(Wood, Color.white, 0.2f), x, 0.92f, 0.1f, 1.36f, 0.05f, 0.76f);
                foreach (int side in new[] { -1, 1 })
                {
                    // The back posts, 1 tall at z -0.2, rise higher than the 0.7-tall front posts
                    // at z 0.4. That height difference matches the canopy strips' -15 degree tilt.
                    k.Cube(Wood, x + side * 0.62f, 1.4f, -0.2f, 0.06f, 1f, 0.06f);
                    k.Cube(Wood, x + side * 0.62f, 1.25f, 0.4f, 0.06f, 0.7f, 0.06f);
                }
                for (int f = 0; f < 4; f++)
                {
                    // Four canopy stripes, 0.33 apart, alternate between the stall's own colour
                    // (even f) and Paper.
                    k.Cube(f % 2 == 0 ? tops[i] : Paper, x - 0.49f + f * 0.33f, 1.72f, 0.12f, 0.33f, 0.04f, 0.95f, -15f);
                }
                for (int p = 0; p < 3; p++)
                {
                    // The produce index (i + p) % 3 rotates per stall, so stall 0 shows colours 0,
                    // 1, 2, stall 1 shows 1, 2, 0, and stall 2 shows 2, 0, 1.
                    k.Sphere(produce[(i + p) % 3], x - 0.4f + p * 0.4f, 1.02f, 0.2f, 0.22f, 0.16f, 0.22f);
                }
            }
        }

        static void StoneBench(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Stone3, 0, 0.43f, 0, 2.2f, 0.14f, 0.55f);
            foreach (int side in new[] { -1, 1 })
            {
                // The two supports are darkened 10 percent toward black so they stand apart from
                // the seat.
                k.Solid(PrimitiveType.Cube, Color.Lerp(Stone3, Color.black, 0.1f), side * 0.8f, 0.18f, 0, 0.35f, 0.36f, 0.45f);
            }
            // A thin strip darkened 15 percent along the seat's front edge.
            k.Cube(Color.Lerp(Stone3, Color.black, 0.15f), 0, 0.36f, 0.28f, 2.1f, 0.03f, 0.01f);
        }

        static void CoinMuseum(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Marble, 0, 0.1f, 0, 2.6f, 0.2f, 2f);
            k.Solid(PrimitiveType.Cube, Marble, 0, 1.3f, -0.85f, 2.4f, 2.2f, 0.2f);
            for (int c = 0; c < 4; c++)
            {
                // Four columns at x -1.05, -0.35, 0.35 and 1.05 along the front of the base.
                k.Solid(PrimitiveType.Cylinder, Marble, -1.05f + c * 0.7f, 1.2f, 0.75f, 0.22f, 1f, 0.22f);
            }
            k.Cube(Marble, 0, 2.30f, 0, 2.6f, 0.2f, 2f);
            k.Cube(Marble, 0, 2.55f, 0.9f, 1.9f, 0.5f, 0.12f);
            // Two slabs tilted ±20 degrees about z form a pitched roof above the flat slab.
            k.Cube(Marble, -0.6f, 2.6f, 0, 1.5f, 0.12f, 2f, 0, 0, 20f);
            k.Cube(Marble, 0.6f, 2.6f, 0, 1.5f, 0.12f, 2f, 0, 0, -20f);
            // The gold disc is turned 90 degrees to face forward. It sits at z 0.97, just in front
            // of the pediment face at 0.96.
            k.Cyl(Gold, 0, 2.55f, 0.97f, 0.4f, 0.02f, 0.4f, 90f);
            k.Cube(Wood, 0, 0.6f, -0.2f, 1.2f, 0.8f, 0.5f);
            // This colour carries alpha 0.6 and covers y 1.0 to 1.2 over the wooden case. The
            // coins below sit inside that span.
            k.Cube(new Color(0.75f, 0.9f, 0.95f, 0.6f), 0, 1.1f, -0.2f, 1.2f, 0.2f, 0.5f);
            for (int c = 0; c < 5; c++)
            {
                // Five coins 0.22 apart, from x -0.45 to 0.43, alternating Gold (even c) and
                // Metal.
                k.Cyl(c % 2 == 0 ? Gold : Metal, -0.45f + c * 0.22f, 1.02f, -0.2f, 0.12f, 0.01f, 0.12f);
            }
        }

        static void KiteHut(Kit k)
        {
            Color wall = new Color(0.4f, 0.7f, 0.85f);
            k.Solid(PrimitiveType.Cube, wall, 0, 1.1f, -0.2f, 2f, 2.2f, 1.4f);
            for (int w = 0; w < 6; w++)
            {
                // Six stripes on the wall's front face. The wall ends at z 0.5, so z 0.505 keeps
                // the stripes just in front of it.
                k.Cube(Paper, -0.85f + w * 0.34f, 1.1f, 0.505f, 0.04f, 2.2f, 0.01f);
            }
            k.Cube(new Color(0.85f, 0.3f, 0.3f), 0, 2.3f, -0.2f, 2.3f, 0.12f, 1.7f, -6f);
            k.Cube(Wood, 0, 0.95f, 0.65f, 1.4f, 0.06f, 0.3f);
            Color[] kiteTops = { new Color(1f, 0.8f, 0.2f), new Color(0.9f, 0.3f, 0.5f), new Color(0.4f, 0.75f, 0.35f) };
            // The counter is named k0 so it does not clash with the Kit parameter k.
            for (int k0 = 0; k0 < 3; k0++)
            {
                float kx = -0.6f + k0 * 0.6f;
                // Each kite is a square turned 45 degrees about z into a diamond, with a thin dark
                // string hanging below it.
                k.Cube(kiteTops[k0], kx, 1.65f, 0.53f, 0.34f, 0.34f, 0.02f, 0, 0, 45f);
                k.Cube(Dark, kx, 1.18f, 0.53f, 0.02f, 0.45f, 0.01f);
            }
        }

        static void KiteMasts(Kit k)
        {
            Color[] tops = { new Color(0.95f, 0.3f, 0.3f), new Color(0.25f, 0.55f, 0.9f), new Color(1f, 0.8f, 0.2f) };
            for (int m = 0; m < 3; m++)
            {
                float x = -1.2f + m * 1.2f;
                // Heights alternate with m % 2, giving 3.2, 3.7 and 3.2, so the middle mast stands
                // tallest.
                float height = 3.2f + (m % 2) * 0.5f;
                k.Solid(PrimitiveType.Cylinder, Paper, x, 0.15f, 0, 0.3f, 0.15f, 0.3f);
                // The pole is centred at half its height with y scale height/2. Since the cylinder
                // primitive is two units tall, the pole reaches exactly to height.
                k.Solid(PrimitiveType.Cylinder, Metal, x, height * 0.5f, 0, 0.07f, height * 0.5f, 0.07f);
                k.Cube(tops[m], x, height + 0.3f, 0.1f, 0.5f, 0.5f, 0.03f, 0, 0, 45f);
                k.Cube(Dark, x, height + 0.3f, 0.12f, 0.02f, 0.7f, 0.01f);
                // Four tail bows step down 0.22 each, zig-zag ±0.05 in x, and cycle through the
                // three colours starting from the mast's own.
                for (int l = 0; l < 4; l++)
                {
                    k.Cube(tops[(m + l) % 3],
                        x + (l % 2 == 0 ? 0.05f : -0.05f),
                        height - 0.2f - l * 0.22f, 0.1f, 0.12f, 0.06f, 0.02f, 0, 0, 30f);
                }
            }
        }

        static void GearClock(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Brick, 0, 1.3f, 0, 1.2f, 2.6f, 0.6f);
            // The face disc is turned 90 degrees to face forward, at z 0.31 just in front of the
            // brick tower's face at 0.3.
            k.Cyl(Paper, 0, 2.15f, 0.31f, 0.8f, 0.02f, 0.8f, 90f);
            for (int h = 0; h < 12; h++)
            {
                float rad = h * 30f * Mathf.Deg2Rad;
                // Twelve ticks, 30 degrees apart, at radius 0.33. Turning each by -h·30 lines it
                // up with the radius, so tick 3 lands at (0.33, 2.15) and lies sideways.
                k.Cube(Dark, Mathf.Sin(rad) * 0.33f, 2.15f + Mathf.Cos(rad) * 0.33f, 0.335f, 0.03f, 0.06f, 0.01f, 0, 0, -h * 30f);
            }
            // The long hand points straight up from the centre, reaching 2.39. The next cube is a
            // shorter hand pointing toward +x.
            k.Cube(Dark, 0, 2.27f, 0.34f, 0.03f, 0.24f, 0.01f, 0, 0, 0);
            k.Cube(Dark, 0.08f, 2.15f, 0.34f, 0.18f, 0.03f, 0.01f);
            // Three gears below the face. The first is largest, with 12 teeth, and the two smaller
            // ones have 8 each.
            Gear(k, -0.2f, 1.2f, 0.32f, 0.6f, 12);
            Gear(k, 0.3f, 1.42f, 0.32f, 0.36f, 8);
            Gear(k, 0.3f, 0.82f, 0.32f, 0.3f, 8);
            k.Cube(Dark, 0, 2.68f, 0, 1.4f, 0.16f, 0.8f);
        }

        /// <summary>A gear: round hub with teeth as small cubes ringing it.</summary>
        static void Gear(Kit k, float x, float y, float z, float size, int teeth)
        {
            // The hub disc has diameter size. The teeth ring it at 0.53·size, so they poke just
            // past its edge of 0.5·size.
            Color brass = new Color(0.85f, 0.68f, 0.3f);
            k.Cyl(brass, x, y, z, size, 0.03f, size, 90f);
            k.Cyl(Dark, x, y, z + 0.035f, size * 0.2f, 0.01f, size * 0.2f, 90f);
            for (int t = 0; t < teeth; t++)
            {
                // Teeth are spaced 360/teeth degrees apart; with 8 teeth that is 45 degrees. If
                // teeth is zero or negative, the loop never runs and only the hub is drawn.
                float rad = t * 360f / teeth * Mathf.Deg2Rad;
                k.Cube(brass, x + Mathf.Sin(rad) * size * 0.53f, y + Mathf.Cos(rad) * size * 0.53f, z,
                    0.07f, 0.08f, 0.05f, 0, 0, -t * 360f / teeth);
            }
        }

        static void JacquardLoom(Kit k)
        {
            // Four corner posts, at x ±0.8 and z ±0.45. The loop variable named y is used for the
            // z offset.
            for (int x = -1; x <= 1; x += 2)
            {
                for (int y = -1; y <= 1; y += 2)
                {
                    k.Solid(PrimitiveType.Cube, Wood, x * 0.8f, 1.1f, y * 0.45f, 0.1f, 2.2f, 0.1f);
                }
            }
            k.Cube(Wood, 0, 2.2f, 0, 1.7f, 0.1f, 1f);
            k.Cube(Wood, 0, 0.8f, 0.45f, 1.6f, 0.08f, 0.1f);
            k.Cube(Wood, 0, 0.8f, -0.45f, 1.6f, 0.08f, 0.1f);
            Color[] chain = { new Color(0.85f, 0.25f, 0.3f), new Color(0.95f, 0.8f, 0.3f), new Color(0.3f, 0.5f, 0.85f) };
            // Twelve warp threads, 0.12 apart from x -0.66 to 0.66, cycling through the three
            // chain colours.
            for (int c = 0; c < 12; c++)
            {
                k.Cube(chain[c % 3], -0.66f + c * 0.12f, 0.84f, 0f, 0.03f, 0.02f, 0.9f);
            }
            // Half-finished pattern on the beam.
            k.Cube(new Color(0.6f, 0.2f, 0.4f), 0, 0.86f, 0.25f, 1.4f, 0.02f, 0.35f);
            // Punch cards hanging at the side.
            for (int c = 0; c < 6; c++)
            {
                // Six cards hang down the side, 0.16 apart, starting at y 2.0.
                float cy = 2.0f - c * 0.16f;
                k.Cube(new Color(0.9f, 0.82f, 0.62f), 0.95f, cy, 0, 0.02f, 0.14f, 0.8f);
                for (int h = 0; h < 5; h++)
                {
                    // A hole is drawn only where (h + c) % 3 != 0, so the pattern shifts on each
                    // card. Card 0 gets holes at h = 1, 2 and 4, and card 1 at h = 0, 1 and 3.
                    if ((h + c) % 3 != 0)
                    {
                        // x 0.962 places each hole just outside the card's face at 0.95 + 0.01.
                        k.Cube(Dark, 0.962f, cy, -0.3f + h * 0.15f, 0.005f, 0.05f, 0.05f);
                    }
                }
            }
        }

        static void ConstitutionPlaque(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Stone3, 0, 0.1f, 0, 1.4f, 0.2f, 0.7f);
            k.Solid(PrimitiveType.Cube, Stone3, 0, 0.8f, 0, 1.1f, 1.2f, 0.35f);
            // The bronze plate at z 0.18 sits just in front of the block's face at 0.175. The
            // title bar and text lines sit at 0.192, in front of the plate.
            k.Cube(Bronze, 0, 0.9f, 0.18f, 0.85f, 0.7f, 0.02f);
            k.Cube(Color.Lerp(Bronze, Color.black, 0.35f), 0, 1.16f, 0.192f, 0.50f, 0.06f, 0.01f);
            for (int line = 0; line < 5; line++)
            {
                // Five text lines, 0.1 apart. Their lengths alternate between 0.68 and 0.58
                // through line % 2.
                k.Cube(Color.Lerp(Bronze, Color.black, 0.3f), 0, 1.02f - line * 0.1f, 0.192f,
                    0.68f - (line % 2) * 0.1f, 0.025f, 0.01f);
            }
        }

        static void CouncilRoom(Kit k)
        {
            Color wall = new Color(0.95f, 0.88f, 0.7f);
            k.Solid(PrimitiveType.Cube, Color.Lerp(Wood, Color.white, 0.2f), 0, 0.08f, 0, 3f, 0.16f, 2.4f);
            k.Solid(PrimitiveType.Cube, wall, 0, 1.3f, -1.1f, 3f, 2.4f, 0.2f);
            foreach (int side in new[] { -1, 1 })
            {
                k.Solid(PrimitiveType.Cube, wall, side * 1.4f, 1.3f, 0.95f, 0.2f, 2.4f, 0.2f);
            }
            k.Cube(Brick, 0, 2.6f, 0, 3.3f, 0.16f, 2.7f);
            // A red banner hung just in front of the back wall. The yellow band at z -0.985 is
            // drawn a hair further forward so it shows over the red.
            k.Cube(new Color(0.85f, 0.2f, 0.25f), 0, 1.9f, -0.99f, 0.6f, 0.4f, 0.01f);
            k.Cube(new Color(0.95f, 0.8f, 0.2f), 0, 1.9f, -0.985f, 0.6f, 0.13f, 0.01f);
            k.Solid(PrimitiveType.Cylinder, Wood, 0, 0.5f, 0, 1.2f, 0.04f, 1.2f);
            k.Cyl(Dark, 0, 0.33f, 0, 0.12f, 0.17f, 0.12f);
            Color[] seats = { new Color(0.95f, 0.4f, 0.35f), new Color(0.35f, 0.6f, 0.9f), new Color(0.45f, 0.75f, 0.4f), new Color(0.95f, 0.75f, 0.3f) };
            // Six seats, 60 degrees apart, at radius 0.85 around the table. With seats[s % 4],
            // seats 4 and 5 repeat the first two colours.
            for (int s = 0; s < 6; s++)
            {
                float a = s * 60f * Mathf.Deg2Rad;
                k.Cyl(seats[s % 4], Mathf.Sin(a) * 0.85f, 0.3f, Mathf.Cos(a) * 0.85f, 0.32f, 0.14f, 0.32f);
            }
        }

        static void OldPress(Kit k)
        {
            // Wooden frame, big screw and paper sheets.
            foreach (int side in new[] { -1, 1 })
            {
                k.Solid(PrimitiveType.Cube, Wood, side * 0.6f, 1.1f, 0, 0.18f, 2.2f, 0.22f);
            }
            k.Cube(Wood, 0, 2.1f, 0, 1.4f, 0.2f, 0.26f);
            k.Cube(Wood, 0, 1.55f, 0, 1.2f, 0.12f, 0.24f);
            k.Cyl(Wood, 0, 1.78f, 0, 0.14f, 0.22f, 0.14f);
            // The last angle, 90 degrees about z, turns this cylinder so the handle bar lies flat
            // across the screw.
            k.Cyl(Dark, 0, 1.75f, 0, 0.04f, 0.4f, 0.04f, 0, 0, 90f); // screw handle bar
            k.Cube(Wood, 0, 1.30f, 0, 0.6f, 0.08f, 0.5f);      // press plate
            // A one-unit cube centred at y 0.5, so its top is at 1.0. The inked plate at 1.01 and
            // the paper at 1.03 stack just above it.
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.5f, 0.2f, 1f, 1f, 1f); // press bed
            k.Cube(Dark, 0, 1.01f, 0.2f, 0.6f, 0.02f, 0.45f);  // inked plate
            k.Cube(Paper, 0, 1.03f, 0.5f, 0.42f, 0.01f, 0.32f);
            for (int l = 0; l < 4; l++)
            {
                k.Cube(Dark, 0, 1.04f, 0.4f + l * 0.06f, 0.3f, 0.005f, 0.02f);
            }
        }

        static void NewspaperArchive(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0, 1f, -0.5f, 2f, 2f, 0.5f);
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    Color issue = Color.Lerp(Paper, new Color(0.85f, 0.75f, 0.55f),
                        ((row + col) % 3) * 0.4f);
                    // The cabinet's front face is at z -0.25, so the issues are placed at -0.23,
                    // just in front. The shade steps with (row + col) % 3 through 0, 0.4 and 0.8,
                    // giving diagonal bands.
                    k.Cube(issue, -0.72f + col * 0.48f, 0.3f + row * 0.48f, -0.33f + 0.1f, 0.4f, 0.2f, 0.02f);
                }
            }
            // Reading table with an open sheet.
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.72f, 0.5f, 1.2f, 0.06f, 0.6f);
            foreach (int side in new[] { -1, 1 })
            {
                k.Cube(Dark, side * 0.5f, 0.35f, 0.5f, 0.06f, 0.7f, 0.5f);
            }
            k.Cube(Paper, 0, 0.76f, 0.5f, 0.7f, 0.01f, 0.45f);
            // A wide dark strip on the left of the sheet. The four shorter lines of the next loop
            // run down its right half.
            k.Cube(Dark, -0.17f, 0.77f, 0.38f, 0.3f, 0.005f, 0.06f);
            for (int l = 0; l < 4; l++)
            {
                k.Cube(Color.Lerp(Dark, Paper, 0.5f), 0.17f, 0.77f, 0.4f + l * 0.08f, 0.28f, 0.005f, 0.02f);
            }
        }

        static void CipherWheel(Kit k)
        {
            // Two concentric wheels of letters on a stone block.
            k.Solid(PrimitiveType.Cube, Stone3, 0, 0.2f, 0, 1.6f, 0.4f, 0.7f);
            foreach (int side in new[] { -1, 1 })
            {
                // The two legs tilt by side · -15 degrees, so they lean opposite ways.
                k.Cube(Dark, side * 0.5f, 0.9f, 0, 0.12f, 1.1f, 0.12f, 0, 0, side * -15f);
            }
            // The outer disc has radius 1 and the blue inner disc radius 0.675. Each is turned to
            // face forward and stacked slightly forward in z, with the gold hub in front of both.
            k.Cyl(new Color(0.95f, 0.88f, 0.65f), 0, 1.9f, 0, 2f, 0.06f, 2f, 90f);
            k.Cyl(new Color(0.35f, 0.55f, 0.85f), 0, 1.9f, 0.04f, 1.35f, 0.06f, 1.35f, 90f);
            k.Cyl(Gold, 0, 1.9f, 0.1f, 0.25f, 0.04f, 0.25f, 90f);
            for (int l = 0; l < 26; l++)
            {
                // The 26 marks are 360/26, about 13.85 degrees, apart. The dark marks at radius
                // 0.84 fall on the band of the outer disc outside the blue one, and the paper
                // marks at 0.55 fall on the inner disc.
                float a = l * 360f / 26f * Mathf.Deg2Rad;
                k.Cube(Dark, Mathf.Sin(a) * 0.84f, 1.9f + Mathf.Cos(a) * 0.84f, 0.065f,
                    0.06f, 0.1f, 0.01f, 0, 0, -l * 360f / 26f);
                k.Cube(Paper, Mathf.Sin(a) * 0.55f, 1.9f + Mathf.Cos(a) * 0.55f, 0.105f,
                    0.05f, 0.08f, 0.01f, 0, 0, -l * 360f / 26f);
            }
        }

        static void SecretMessages(Kit k)
        {
            // Board behind a table with letters, a cipher key card and notes.
            k.Cube(new Color(0.25f, 0.2f, 0.4f), 0, 1.2f, -0.6f, 2f, 2.4f, 0.06f);
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.72f, 0, 1.6f, 0.06f, 0.8f);
            foreach (int side in new[] { -1, 1 })
            {
                foreach (int z in new[] { -1, 1 })
                {
                    k.Cube(Dark, side * 0.7f, 0.35f, z * 0.32f, 0.06f, 0.7f, 0.06f);
                }
            }
            // Folded letters.
            k.Cyl(Wood, -0.45f, 0.8f, 0, 0.07f, 0.3f, 0.07f, 0, 0, 90f);
            for (int l = 0; l < 7; l++)
            {
                // Seven folded letters, 0.065 apart, each tilted 75 degrees about z so they lean
                // on their sides.
                k.Cyl(new Color(0.92f, 0.85f, 0.65f), -0.65f + l * 0.065f, 0.8f, 0, 0.085f, 0.015f, 0.085f, 0, 0, 75f);
            }
            // Cipher key card.
            k.Cyl(new Color(0.95f, 0.88f, 0.65f), 0.15f, 0.76f, 0, 0.4f, 0.01f, 0.4f);
            k.Cyl(new Color(0.35f, 0.55f, 0.85f), 0.15f, 0.775f, 0, 0.26f, 0.01f, 0.26f);
            for (int needle = 0; needle < 3; needle++)
            {
                // The three notes alternate x between 0.5 and 0.62 and step z by 0.18. Each is
                // raised 0.01 more than the last so overlaps don't fight, is turned needle · 12
                // degrees, and gets a red pin on top.
                float nx = 0.5f + (needle % 2) * 0.12f;
                float nz = -0.2f + needle * 0.18f;
                k.Cube(Paper, nx, 0.76f + needle * 0.01f, nz, 0.26f, 0.01f, 0.18f, 0, needle * 12f);
                k.Cyl(new Color(0.8f, 0.15f, 0.15f), nx, 0.775f + needle * 0.01f, nz, 0.06f, 0.01f, 0.06f);
            }
        }

        static void StoneArch(Kit k)
        {
            foreach (int side in new[] { -1, 1 })
            {
                k.Solid(PrimitiveType.Cube, Stone3, side * 1.3f, 1.10f, 0, 0.6f, 2.2f, 0.7f);
            }
            // Nine arch stones at angles from -90 to 90, 22.5 degrees apart, on a circle of radius
            // 1.3 centred at (0, 2.2). b = 0 lands on the left pillar's top at x -1.3, and b = 4
            // lands at the crown, y 3.5.
            for (int b = 0; b <= 8; b++)
            {
                float a = -90f + b * 22.5f;
                float rad = a * Mathf.Deg2Rad;
                // The crown stone (b = 4) is lightened 25 percent. The others alternate between
                // plain and 8 percent darker.
                Color blockColor = b == 4 ? Color.Lerp(Stone3, Color.white, 0.25f)
                    : Color.Lerp(Stone3, Color.black, (b % 2) * 0.08f);
                // Turning each stone by -a lines it up with its radius, so the stones fan around
                // the curve.
                k.Cube(blockColor, Mathf.Sin(rad) * 1.3f, 2.2f + Mathf.Cos(rad) * 1.3f,
                    0, 0.6f, 0.52f, 0.7f, 0, 0, -a);
            }
        }

        static void StoneWatchtower(Kit k)
        {
            // A cylinder with y scale 1.9 centred at 1.9 stands from the ground to 3.8 with radius
            // 0.9. The ledge at 3.85 overhangs it at radius 1.05.
            k.Solid(PrimitiveType.Cylinder, Stone3, 0, 1.9f, 0, 1.8f, 1.9f, 1.8f);
            k.Cyl(Color.Lerp(Stone3, Color.black, 0.1f), 0, 3.85f, 0, 2.1f, 0.08f, 2.1f);
            for (int a = 0; a < 8; a++)
            {
                float ang = a * 45f;
                float rad = ang * Mathf.Deg2Rad;
                // Eight battlement blocks, 45 degrees apart at radius 0.92. Each is turned by its
                // own angle about the vertical axis so it faces outward.
                k.Cube(Stone3, Mathf.Sin(rad) * 0.92f, 4.12f, Mathf.Cos(rad) * 0.92f,
                    0.36f, 0.4f, 0.22f, 0, ang, 0);
            }
            // A door and a window on the front face at z 0.9, where the tower's radius is.
            k.Cube(Dark, 0, 0.6f, 0.9f, 0.6f, 1.2f, 0.05f);
            k.Cube(Dark, 0, 2.6f, 0.9f, 0.18f, 0.4f, 0.04f);
            // (0.62, 0.66) lies about 0.905 from the axis at about 43 degrees, so turning this
            // window 45 degrees about y lays it roughly flat on the curved wall.
            k.Cube(Dark, 0.62f, 2.0f, 0.66f, 0.16f, 0.36f, 0.04f, 0, 45f, 0);
        }
    }
}
