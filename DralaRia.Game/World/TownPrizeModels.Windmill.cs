/*
 * Builds greybox models for town prizes out of simple primitives placed through a Kit. Each
 * builder makes a fixed set of Solid, Cube, Cyl and Sphere calls on that Kit, with colours from
 * shared fields or local arrays, and some take a GreyboxPalette to get Materials from a Color.
 * BuildThirdRingChapter4 turns a string key into a call to the matching builder. The builders keep
 * no state between calls, so each model depends only on the Kit and palette it is given.
 */
using UnityEngine;

namespace DralaRia.Game.World
{
    public static partial class TownPrizeModels
    {
        /// <summary>
        /// Builds a drum-shaped mill: a solid cylinder body, a stepped roof, a door and window, a
        /// hub at y 3.2 and four sails with their cloths.
        /// </summary>
        static void Windmill(Kit k)
        {
            k.Solid(PrimitiveType.Cylinder, Paper, 0f, 1.6f, 0f,
                2.2f, 1.6f, 2.2f);
            // Four stacked rings, each 0.22 higher and 0.55 narrower than the last, so band 0 sits
            // at y 3.3 with width 2.3 and band 3 at y 3.96 with width 0.65.
            for (int band = 0; band < 4; band++)
            {
                k.Cyl(Dark, 0f, 3.3f + band * 0.22f, 0f, 2.3f - band * 0.55f,
                    0.11f, 2.3f - band * 0.55f);
            }
            k.Cube(new Color(0.25f, 0.4f, 0.75f), 0f, 0.7f, 1.1f, 0.7f, 1.4f, 0.05f);
            // Window, raised to 2.2 and turned 30 degrees by the first angle argument; the door
            // above it has no rotation.
            k.Cube(new Color(0.25f, 0.4f, 0.75f), 0.6f, 2.2f, 0.95f, 0.3f, 0.4f, 0.05f, 0f, 30f);
            k.Cyl(Wood, 0f, 3.2f, 1.2f, 0.18f, 0.2f, 0.18f,
                90f);
            // Sails at 45, 135, 225 and 315 degrees around the hub. For a = 0 the arm centre is
            // sin(45)*1.1 ≈ 0.78 across and 3.2 + cos(45)*1.1 ≈ 3.98 up, and it is rolled by
            // -angle so that it points out from the hub.
            for (int a = 0; a < 4; a++)
            {
                float angle = 45f + a * 90f;
                float r = angle * Mathf.Deg2Rad;
                k.Cube(Wood,
                    Mathf.Sin(r) * 1.1f, 3.2f + Mathf.Cos(r) * 1.1f, 1.38f,
                    0.07f, 2.2f, 0.05f, 0f, 0f, -angle);
                // The cloth sits 1.25 out along the arm and moves 0.18 along the perpendicular
                // (cos r, -sin r), so it lies beside the arm rather than on top of it. For a = 0
                // that gives about x 1.01, y 3.96.
                k.Cube(new Color(0.95f, 0.93f, 0.85f),
                    Mathf.Sin(r) * 1.25f + Mathf.Cos(r) * 0.18f,
                    3.2f + Mathf.Cos(r) * 1.25f - Mathf.Sin(r) * 0.18f, 1.4f,
                    0.32f, 1.5f, 0.01f, 0f, 0f, -angle);
            }
        }

        /// <summary>
        /// Builds three book stalls in a row. Each has a body, a dark opening, a peaked canopy, a
        /// shelf of four books and a sign.
        /// </summary>
        static void BookFair(Kit k)
        {
            Color[] canopies =
            {
                new Color(0.85f, 0.3f, 0.3f),
                new Color(0.3f, 0.55f, 0.85f),
                new Color(0.35f, 0.65f, 0.4f)
            };
            Color[] books =
            {
                new Color(0.95f, 0.75f, 0.25f), new Color(0.6f, 0.35f, 0.75f),
                new Color(0.3f, 0.6f, 0.8f), new Color(0.9f, 0.4f, 0.3f)
            };
            // Stall centres fall at x -1.5, 0 and 1.5, which is 1.5 apart, while each body is 1.35
            // wide.
            for (int i = 0; i < 3; i++)
            {
                float x = -1.5f + i * 1.5f;
                k.Solid(PrimitiveType.Cube, Paper, x, 1f, -0.3f,
                    1.35f, 2f, 0.9f);
                // The body spans z -0.75 to 0.15, so this panel at 0.155 and the sign at 0.16 sit
                // just in front of the front face.
                k.Cube(Dark, x, 1.3f, 0.155f, 1.1f, 0.8f, 0.01f);
                // Two canopy halves, offset ±0.36 and tilted +28 and -28 degrees, meet to form a
                // ridge over the stall.
                k.Cube(canopies[i], x - 0.36f, 2.18f, -0.3f, 0.82f, 0.08f, 1.05f, 0f, 0f, 28f);
                k.Cube(canopies[i], x + 0.36f, 2.18f, -0.3f, 0.82f, 0.08f, 1.05f, 0f, 0f, -28f);
                k.Cube(Wood, x, 0.85f, 0.35f, 1.3f, 0.06f, 0.4f);
                for (int b = 0; b < 4; b++)
                {
                    // The (i + b) % 4 index shifts the book colours by one for each stall, so no
                    // two stalls show the same order. The y angle b * 7 turns each book a bit more
                    // than the one before it.
                    k.Cube(books[(i + b) % 4],
                        x - 0.45f + b * 0.3f, 0.9f, 0.35f,
                        0.22f, 0.04f, 0.3f, 0f, b * 7f, 0f);
                }
                k.Cube(Paper, x, 1.85f, 0.16f, 0.9f, 0.18f, 0.01f);
            }
        }

        /// <summary>
        /// Builds a low cabinet topped by a game board under a glass-coloured case. The board has
        /// an open book on one side and a small checkered patch on the other.
        /// </summary>
        static void GamesBookCase(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.45f, 0f,
                1.3f, 0.9f, 0.8f);
            // The body top is at 0.45 + 0.45 = 0.9, so the velvet at 0.91 and the pages at 0.94
            // rest on it.
            k.Cube(Velvet, 0f, 0.91f, 0f, 1.2f, 0.02f, 0.7f);
            // The two pages tilt +4 and -4 degrees about z, so they meet like an open book.
            k.Cube(Paper, -0.24f, 0.94f, 0f, 0.46f, 0.03f, 0.6f, 0f, 0f, 4f);
            k.Cube(Paper, 0.24f, 0.94f, 0f, 0.46f, 0.03f, 0.6f, 0f, 0f, -4f);
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    // Only cells where row + col is odd are drawn, which gives 8 dark squares out
                    // of 16. These lie at x 0.12 to 0.33 and z -0.1 to 0.11, and the gaps show the
                    // velvet beneath.
                    if ((row + col) % 2 == 0) continue;
                    k.Cube(Dark, 0.12f + col * 0.07f, 0.96f,
                        -0.1f + row * 0.07f, 0.07f, 0.005f, 0.07f);
                }
            }
            // Five thin red strips on the left page at z -0.2 to 0.16, spaced 0.09 apart.
            for (int i = 0; i < 5; i++)
            {
                k.Cube(new Color(0.6f, 0.2f, 0.2f), -0.24f, 0.96f,
                    -0.2f + i * 0.09f, 0.32f, 0.005f, 0.02f);
            }
            // A single Material from the palette is shared by all four case walls.
            Material cube = palette.Get(new Color(0.75f, 0.9f, 0.95f));
            k.Cube(cube, 0f, 1.2f, 0.36f, 1.24f, 0.56f, 0.02f);
            k.Cube(cube, 0f, 1.2f, -0.36f, 1.24f, 0.56f, 0.02f);
            // The side walls sit at x ±0.62, just inside the 1.3-wide body. The front and back
            // walls sit at z ±0.36.
            for (int side = -1; side <= 1; side += 2)
            {
                k.Cube(cube, side * 0.62f, 1.2f, 0f, 0.02f, 0.56f, 0.74f);
            }
            k.Cube(Wood, 0f, 1.5f, 0f, 1.3f, 0.04f, 0.8f);
        }

        /// <summary>
        /// Builds an 8 by 8 floor board with a darkened stone border and sixteen pieces, eight per
        /// colour.
        /// </summary>
        static void GiantChess(Kit k)
        {
            k.Cube(Color.Lerp(Stone3, Color.black, 0.3f), 0f, 0.02f, 0f,
                4.15f, 0.04f, 4.15f);
            for (int row = 0; row < 8; row++)
            {
                for (int col = 0; col < 8; col++)
                {
                    // Subtracting 3.5 centres the grid on the origin: col 0 maps to -1.75 and col
                    // 7 to 1.75. Marble goes where row + col is even.
                    k.Cube((row + col) % 2 == 0 ? Marble : Dark,
                        (col - 3.5f) * 0.5f, 0.045f, (row - 3.5f) * 0.5f,
                        0.5f, 0.01f, 0.5f);
                }
            }
            // The back-rank files used are 0, 3, 4 and 7. Entries i = 1 and 2, which are files 3
            // and 4, are built as royal pieces.
            int[] back = { 0, 3, 4, 7 };
            for (int i = 0; i < 4; i++)
            {
                // The back pieces sit at z -1.75 for Marble and 1.75 for Dark, the centres of the
                // outer rows.
                Piece(k, Marble, (back[i] - 3.5f) * 0.5f, -1.75f,
                    i == 1 || i == 2);
                Piece(k, Dark, (back[i] - 3.5f) * 0.5f, 1.75f,
                    i == 1 || i == 2);
                // The pawn x values are (i*2 + 0.5 - 3.5) * 0.5, which gives -1.5, -0.5, 0.5 and
                // 1.5 at z ±1.25.
                Piece(k, Marble, (i * 2 + 0.5f - 3.5f) * 0.5f, -1.25f, false);
                Piece(k, Dark, (i * 2 + 0.5f - 3.5f) * 0.5f, 1.25f, false);
            }
        }

        /// <summary>
        /// Builds one piece from a base, a body and a ball at (x, z). Royal pieces stand taller and
        /// carry a small cube on top.
        /// </summary>
        static void Piece(Kit k, Color colour, float x, float z, bool royal)
        {
            // Every height is measured from h. Royal: body at 0.5, ball at 0.96, cube at 1.16.
            // Plain: body at 0.34, ball at 0.64.
            float h = royal ? 0.42f : 0.26f;
            k.Solid(PrimitiveType.Cylinder, colour, x, 0.08f, z,
                0.36f, 0.04f, 0.36f);
            k.Cyl(colour, x, 0.08f + h, z, 0.2f, h, 0.2f);
            k.Sphere(colour, x, 0.12f + h * 2f, z, 0.24f, 0.24f, 0.24f);
            if (royal) k.Cube(colour, x, 0.32f + h * 2f, z, 0.08f, 0.2f, 0.08f);
        }

        /// <summary>
        /// Builds a kiosk with a dark serving hatch, a striped awning, a counter with four cups and
        /// a round emblem on a sign.
        /// </summary>
        static void ChocolateKiosk(Kit k)
        {
            Color wornPaint = new(0.45f, 0.27f, 0.17f);
            k.Solid(PrimitiveType.Cube, wornPaint, 0f, 1.1f, -0.2f,
                2.2f, 2.2f, 1.4f);
            k.Cube(Dark, 0f, 1.45f, 0.505f, 1.6f, 0.7f, 0.01f);
            // Six awning stripes 0.415 wide run from x -1.04 to 1.035 and alternate Paper with a
            // light brown. They are tilted -8 degrees by the first angle argument.
            for (int i = 0; i < 6; i++)
            {
                k.Cube(i % 2 == 0 ? Paper : new Color(0.75f, 0.45f, 0.3f),
                    -1.04f + i * 0.415f, 2.32f, 0.1f, 0.415f, 0.08f, 1.8f,
                    -8f);
            }
            k.Cube(Wood, 0f, 1f, 0.7f, 2f, 0.06f, 0.4f);
            for (int i = 0; i < 4; i++)
            {
                float x = -0.6f + i * 0.4f;
                // Each cup is a Paper cylinder with a thin worn-paint disc at 1.175 on top,
                // standing for its contents.
                k.Cyl(Paper, x, 1.1f, 0.7f, 0.14f, 0.07f, 0.14f);
                k.Cyl(wornPaint, x, 1.175f, 0.7f, 0.11f, 0.005f, 0.11f);
            }
            k.Cube(Paper, 0f, 2.7f, 0.4f, 1f, 0.4f, 0.05f);
            // The 90-degree angle turns the emblem disc to face forward, just in front of the sign
            // at z 0.43.
            k.Cyl(wornPaint, 0f, 2.7f, 0.43f, 0.18f, 0.01f, 0.18f, 90f);
        }

        /// <summary>
        /// Builds a stone plinth topped by a brick dome, with a dark mouth, a glow inside it, a
        /// lintel, a chimney and a log pile beside it.
        /// </summary>
        static void WoodOven(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cube, Stone3, 0f, 0.45f, 0f,
                1.8f, 0.9f, 1.6f);
            k.Sphere(Brick, 0f, 0.9f, -0.05f, 1.5f, 1.3f, 1.4f);
            k.Cube(Dark, 0f, 1.12f, 0.66f, 0.5f, 0.4f, 0.04f);
            // The fire Material is fetched with the second argument set to true, unlike the plain
            // Brick and Dark colours around it.
            Material fire = palette.Get(new Color(1f, 0.55f, 0.2f), true);
            k.Cube(fire, 0f, 1.02f, 0.62f, 0.36f, 0.14f, 0.04f);
            k.Cube(Brick, 0f, 1.4f, 0.68f, 0.6f, 0.08f, 0.12f);
            k.Cyl(Brick, 0.3f, 1.8f, -0.3f, 0.22f, 0.3f, 0.22f);
            // The log pile has 3, 2 and then 1 logs. Each row rises 0.15 and moves 0.08 in z,
            // which is half the 0.16 spacing, so every log rests in the gap between two below it.
            for (int row = 0; row < 3; row++)
            {
                for (int i = 0; i < 3 - row; i++)
                {
                    k.Cyl(Wood, 1.15f, 0.08f + row * 0.15f,
                        -0.4f + i * 0.16f + row * 0.08f, 0.14f, 0.3f, 0.14f,
                        0f, 0f, 90f);
                }
            }
        }

        /// <summary>
        /// Builds a lawn patch closed on three sides by hedges. Inside are a tree, a bench and a
        /// row of flowers at the open front.
        /// </summary>
        static void RestGarden(Kit k)
        {
            k.Cube(Lawn, 0f, 0.02f, 0f, 2.8f, 0.04f, 2.2f);
            // Side hedges at x ±1.3 and a back hedge at z -1 leave the front edge at z 1.1 open.
            for (int side = -1; side <= 1; side += 2)
            {
                k.Solid(PrimitiveType.Cube, Leaves, side * 1.3f, 0.3f, 0f,
                    0.25f, 0.6f, 2f);
            }
            k.Solid(PrimitiveType.Cube, Leaves, 0f, 0.3f, -1f,
                2.8f, 0.6f, 0.25f);
            k.Solid(PrimitiveType.Cylinder, Wood, -0.6f, 0.8f, -0.5f,
                0.18f, 0.8f, 0.18f);
            k.Sphere(Leaves, -0.6f, 1.9f, -0.5f, 1.3f, 1.1f, 1.3f);
            k.Solid(PrimitiveType.Cube, Wood, 0.4f, 0.42f, -0.55f,
                1.1f, 0.06f, 0.4f);
            k.Cube(Wood, 0.4f, 0.7f, -0.74f, 1.1f, 0.26f, 0.05f);
            // Bench legs at x -0.05 and 0.85, under the ends of a seat 1.1 wide centred at 0.4.
            for (int side = -1; side <= 1; side += 2)
            {
                k.Cube(Dark, 0.4f + side * 0.45f, 0.2f, -0.55f,
                    0.06f, 0.4f, 0.34f);
            }
            Color[] flowers =
            {
                new Color(0.95f, 0.45f, 0.6f), new Color(1f, 0.85f, 0.3f),
                new Color(0.7f, 0.55f, 0.95f), Paper
            };
            // Eight flowers from x -0.9 to 0.92 cycle through the four colours. i % 2 * 0.12 moves
            // every other flower 0.12 back, to z 0.87, which makes a zigzag.
            for (int i = 0; i < 8; i++)
            {
                k.Sphere(flowers[i % 4], -0.9f + i * 0.26f, 0.12f,
                    0.75f + i % 2 * 0.12f, 0.16f, 0.14f, 0.16f);
            }
        }

        /// <summary>
        /// Builds a red gateway of two posts and a beam, with a two-row checkered band on the beam
        /// and a matching checkered strip on the ground.
        /// </summary>
        static void FinishArch(Kit k)
        {
            Color start = new Color(0.9f, 0.25f, 0.2f);
            for (int side = -1; side <= 1; side += 2)
            {
                k.Solid(PrimitiveType.Cylinder, start, side * 1.6f, 1.3f, 0f,
                    0.4f, 1.3f, 0.4f);
            }
            k.Cube(start, 0f, 2.75f, 0f, 3.6f, 0.4f, 0.4f);
            // Twelve 0.25 squares from x -1.375 to 1.375 make a 3-wide band. The (i + band) parity
            // swaps colour on each row. At z 0.205 the band sits just past the beam face at 0.2.
            for (int i = 0; i < 12; i++)
            {
                for (int band = 0; band < 2; band++)
                {
                    k.Cube((i + band) % 2 == 0 ? Dark : Paper,
                        -1.375f + i * 0.25f, 2.68f + band * 0.15f, 0.205f,
                        0.25f, 0.15f, 0.01f);
                }
            }
            // The same 12 by 2 pattern laid flat at y 0.015, with its two rows at z -0.1 and 0.1
            // under the arch.
            for (int i = 0; i < 12; i++)
            {
                for (int band = 0; band < 2; band++)
                {
                    k.Cube((i + band) % 2 == 0 ? Dark : Paper,
                        -1.375f + i * 0.25f, 0.015f, -0.1f + band * 0.2f,
                        0.25f, 0.01f, 0.2f);
                }
            }
        }

        /// <summary>
        /// Builds a rectangular pool: four kerb walls, a water surface, two lines of floats and a
        /// two-part metal rail.
        /// </summary>
        static void OutdoorPool(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cube, Paper, 0f, 0.15f, -1.5f,
                4.4f, 0.3f, 0.3f);
            k.Solid(PrimitiveType.Cube, Paper, 0f, 0.15f, 1.5f,
                4.4f, 0.3f, 0.3f);
            for (int side = -1; side <= 1; side += 2)
            {
                // side * 4.4 * 0.5 puts the end walls at x ±2.2, the ends of the 4.4-long side
                // walls.
                k.Solid(PrimitiveType.Cube, Paper, side * 4.4f * 0.5f, 0.15f, 0f,
                    0.3f, 0.3f, 3.3f);
            }
            k.Cube(palette.Get(GreyboxPalette.Water), 0f, 0.22f, 0f,
                4.1f, 0.02f, 2.7f);
            // Two lines of 14 floats, x -1.95 to 1.95, at z ±0.45, alternating red and Paper.
            for (int side = -1; side <= 1; side += 2)
            {
                for (int i = 0; i < 14; i++)
                {
                    k.Sphere(i % 2 == 0 ? new Color(0.9f, 0.25f, 0.2f) : Paper,
                        -1.95f + i * 0.3f, 0.25f, side * 0.45f,
                        0.1f, 0.08f, 0.1f);
                }
            }
            // Rail uprights at x 1.5 and 1.9 near the kerb at z 1.5, each topped by a piece turned
            // 90 degrees.
            for (int side = -1; side <= 1; side += 2)
            {
                k.Cyl(Metal, 1.7f + side * 0.2f, 0.55f, 1.4f, 0.05f, 0.3f, 0.05f);
                k.Cyl(Metal, 1.7f + side * 0.2f, 0.82f, 1.5f, 0.05f, 0.12f, 0.05f,
                    90f);
            }
        }

        /// <summary>
        /// Builds a cluster of five trees at fixed trunk positions. Size and leaf shade vary with
        /// the index.
        /// </summary>
        static void OakWood(Kit k)
        {
            Color dark = new Color(0.2f, 0.42f, 0.24f);
            Vector3[] trunks =
            {
                new Vector3(0f, 0f, 1.1f), new Vector3(-1.4f, 0f, -0.2f),
                new Vector3(1.4f, 0f, 0f), new Vector3(-0.5f, 0f, -1.4f),
                new Vector3(0.8f, 0f, -1.5f)
            };
            for (int i = 0; i < trunks.Length; i++)
            {
                // i % 3 * 0.15 gives scales 1, 1.15, 1.3, 1, 1.15. Every trunk and canopy height
                // and size is multiplied by it, so each tree keeps the same proportions.
                float scale = 1f + i % 3 * 0.15f;
                Vector3 p = trunks[i];
                k.Solid(PrimitiveType.Cylinder, new Color(0.4f, 0.3f, 0.22f),
                    p.x, 0.7f * scale, p.z, 0.22f * scale, 0.7f * scale,
                    0.22f * scale);
                // Canopies alternate between the dark green and a 30 percent blend toward Leaves.
                k.Sphere(Color.Lerp(dark, Leaves, (i % 2) * 0.3f), p.x,
                    1.9f * scale, p.z, 1.5f * scale, 1.1f * scale, 1.5f * scale);
            }
        }

        /// <summary>
        /// Builds a stone post on a square base. It has a lighter cap and four engraved lines on
        /// its face.
        /// </summary>
        static void Milestone(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Stone3, 0f, 0.15f, 0f,
                0.8f, 0.3f, 0.8f);
            k.Solid(PrimitiveType.Cylinder, Stone3, 0f, 0.95f, 0f,
                0.55f, 0.65f, 0.55f);
            k.Cyl(Color.Lerp(Stone3, Color.white, 0.2f), 0f, 1.63f, 0f,
                0.6f, 0.04f, 0.6f);
            // The lines step down from y 1.35 by 0.12 each, and their widths alternate 0.32 and
            // 0.24. At z 0.276 they sit just outside the post radius of 0.275.
            for (int i = 0; i < 4; i++)
            {
                k.Cube(Color.Lerp(Stone3, Color.black, 0.4f), 0f,
                    1.35f - i * 0.12f, 0.276f, 0.32f - i % 2 * 0.08f,
                    0.04f, 0.01f);
            }
        }

        /// <summary>
        /// Builds a rectangular asphalt loop on a lawn, with centre dashes, four stripes across the
        /// right-hand strip, a round red sign and a three-lamp signal.
        /// </summary>
        static void RoadCircuit(Kit k, GreyboxPalette palette)
        {
            k.Cube(Lawn, 0f, 0.015f, 0f, 5f, 0.03f, 4f);
            k.Cube(Asphalt, 0f, 0.035f, 1.55f, 5f, 0.01f, 0.9f);
            k.Cube(Asphalt, 0f, 0.035f, -1.55f, 5f, 0.01f, 0.9f);
            for (int side = -1; side <= 1; side += 2)
            {
                k.Cube(Asphalt, side * 2.05f, 0.035f, 0f, 0.9f, 0.01f, 4f);
            }
            // Eight dashes on each long strip, from x -2.05 to 2.15 in steps of 0.6.
            for (int i = 0; i < 8; i++)
            {
                k.Cube(Paper, -2.05f + i * 0.6f, 0.042f, 1.55f,
                    0.3f, 0.005f, 0.06f);
                k.Cube(Paper, -2.05f + i * 0.6f, 0.042f, -1.55f,
                    0.3f, 0.005f, 0.06f);
            }
            for (int i = 0; i < 4; i++)
            {
                k.Cube(Paper, 2.05f, 0.043f, -0.45f + i * 0.3f,
                    0.72f, 0.005f, 0.15f);
            }
            k.Cyl(Metal, -1.2f, 0.6f, 0.6f, 0.05f, 0.6f, 0.05f);
            k.Cyl(new Color(0.85f, 0.15f, 0.15f), -1.2f, 1.3f, 0.6f, 0.4f,
                0.01f, 0.4f, 90f);
            k.Cube(Paper, -1.2f, 1.3f, 0.615f, 0.26f, 0.05f, 0.005f);
            k.Cyl(Metal, 1.2f, 0.7f, -0.6f, 0.06f, 0.7f, 0.06f);
            k.Cube(Dark, 1.2f, 1.6f, -0.6f, 0.2f, 0.5f, 0.16f);
            Color[] lights =
            {
                new Color(0.95f, 0.2f, 0.2f), new Color(1f, 0.8f, 0.2f),
                new Color(0.3f, 0.85f, 0.35f)
            };
            // Lamps fill from the top: lights[0] at 1.75, then 1.6, then 1.45. Each is fetched
            // with the second palette argument set to true.
            for (int i = 0; i < 3; i++)
            {
                k.Sphere(palette.Get(lights[i], true), 1.2f, 1.75f - i * 0.15f,
                    -0.51f, 0.1f, 0.1f, 0.04f);
            }
        }

        /// <summary>
        /// Builds a post and pivot carrying a long tilted arm, with a stone counterweight at one
        /// end and a bucket on a thin line at the other, beside a strip of water.
        /// </summary>
        static void Shaduf(Kit k, GreyboxPalette palette)
        {
            Color wornPaint = new(0.7f, 0.58f, 0.42f);
            k.Cube(wornPaint, 0f, 0.05f, 0.9f, 3.4f, 0.1f, 0.7f);
            k.Cube(palette.Get(GreyboxPalette.Water), 0f, 0.105f, 0.9f,
                3.2f, 0.01f, 0.45f);
            k.Solid(PrimitiveType.Cube, wornPaint, 0f, 0.8f, -0.2f,
                0.3f, 1.6f, 0.3f);
            k.Cyl(Wood, 0f, 1.75f, -0.2f, 0.12f, 0.12f, 0.12f, 90f);
            // The -78 degree tilt lays the 1.4 arm nearly flat across the pivot at 1.75.
            k.Cyl(Wood, 0f, 1.9f, 0.1f, 0.08f, 1.4f, 0.08f, -78f);
            k.Sphere(Stone3, 0f, 1.6f, -1.2f, 0.45f, 0.4f, 0.45f);
            k.Cube(Dark, 0f, 1.45f, 1.45f, 0.015f, 0.9f, 0.015f);
            k.Cyl(new Color(0.55f, 0.4f, 0.25f), 0f, 0.92f, 1.45f, 0.26f,
                0.12f, 0.26f);
        }

        /// <summary>
        /// Builds a red barn raised on six stone pads, with a pitched roof, a front gable, braced
        /// doors, a ramp and three grain heaps.
        /// </summary>
        static void Granary(Kit k)
        {
            Color red = new(0.68f, 0.22f, 0.18f);
            // Pads at x -1.4, 0 and 1.4 and at z -1.2 and 0.6, which is the body's z -0.3 ± 0.9.
            for (int i = -1; i <= 1; i++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    k.Solid(PrimitiveType.Cylinder, Stone3, i * 1.4f, 0.2f,
                        side * 0.9f - 0.3f, 0.3f, 0.2f, 0.3f);
                }
            }
            k.Solid(PrimitiveType.Cube, red, 0f, 1.5f, -0.3f,
                3.4f, 2.2f, 2.4f);
            for (int side = -1; side <= 1; side += 2)
            {
                // Roof slabs at x ±0.9, tilted by side * -32, so they slope down and away from the
                // ridge.
                k.Cube(Dark, side * 0.9f, 2.95f, -0.3f, 2.05f, 0.12f, 2.6f,
                    0f, 0f, side * -32f);
            }
            k.Cube(red, 0f, 2.8f, 0.89f, 1.6f, 0.6f, 0.02f, 0f, 0f, 45f);
            for (int side = -1; side <= 1; side += 2)
            {
                k.Cube(Color.Lerp(red, Color.black, 0.25f), side * 0.35f, 1.3f,
                    0.91f, 0.68f, 1.4f, 0.02f);
                // The brace angles of +62 and -62 degrees mirror each other across the two doors.
                k.Cube(Paper, side * 0.35f, 1.3f, 0.925f, 0.68f, 0.06f, 0.01f, 0f, 0f,
                    side * 62f);
            }
            k.Cube(Wood, 0f, 0.3f, 1.2f, 1.2f, 0.06f, 0.6f, -20f);
            Color grain = new(0.85f, 0.75f, 0.55f);
            // Heaps 0 and 1 sit side by side, and heap 2 repeats heap 0's spot 0.3 higher, on top
            // of it.
            for (int i = 0; i < 3; i++)
            {
                k.Sphere(grain, 1.25f + i % 2 * 0.2f, 0.25f + (i == 2 ? 0.3f : 0f),
                    1.15f - i % 2 * 0.35f, 0.45f, 0.5f, 0.4f);
            }
        }

        /// <summary>
        /// Builds a stone pier and mount holding a tube, with a lens ring, a small side tube and a
        /// rear piece, all tilted by the same 50 degrees, plus a wooden box behind it.
        /// </summary>
        static void BigTelescope(Kit k)
        {
            k.Solid(PrimitiveType.Cylinder, Stone3, 0f, 0.5f, 0f,
                0.6f, 0.5f, 0.6f);
            k.Cube(Dark, 0f, 1.1f, 0f, 0.3f, 0.2f, 0.3f);
            k.Cyl(Paper, 0f, 1.65f, 0.35f, 0.42f, 1.1f, 0.42f,
                50f);
            k.Cyl(Dark, 0f, 2.35f, 1.18f, 0.48f, 0.1f, 0.48f,
                50f);
            k.Cyl(Dark, 0.26f, 1.85f, 0.45f, 0.1f, 0.3f, 0.1f,
                50f);
            k.Cyl(Dark, 0f, 0.95f, -0.48f, 0.08f, 0.12f, 0.08f,
                50f);
            k.Cube(Wood, 0f, 0.15f, -0.9f, 0.6f, 0.3f, 0.4f);
        }

        /// <summary>
        /// Builds a dark stone cube with a four-step roof, a round lens on the front face, a velvet
        /// side panel and a Paper sign.
        /// </summary>
        static void CameraObscura(Kit k, GreyboxPalette palette)
        {
            Color stone = new(0.25f, 0.24f, 0.3f);
            k.Solid(PrimitiveType.Cube, stone, 0f, 1.2f, 0f,
                2.4f, 2.4f, 2.4f);
            k.Cube(Dark, 0f, 2.5f, 0f, 2.6f, 0.2f, 2.6f);
            // The roof tiers narrow by 0.5 as they rise: widths 2, 1.5, 1 and 0.5.
            for (int i = 0; i < 4; i++)
            {
                k.Cube(Dark, 0f, 2.7f + i * 0.18f, 0f,
                    2f - i * 0.5f, 0.18f, 2f - i * 0.5f);
            }
            k.Cyl(Wood, 0f, 1.6f, 1.25f, 0.4f, 0.06f, 0.4f, 90f);
            // The lens disc sits at z 1.32, in front of its wooden rim at 1.25, both turned 90
            // degrees to face forward.
            k.Cyl(palette.Get(new Color(0.75f, 0.9f, 0.95f), true),
                0f, 1.6f, 1.32f, 0.22f, 0.02f, 0.22f, 90f);
            k.Cube(Velvet, 1.21f, 0.95f, 0.4f, 0.02f, 1.9f, 0.8f);
            k.Cube(Paper, 0f, 0.6f, 1.21f, 1.4f, 0.3f, 0.01f);
        }

        /// <summary>
        /// Builds a framed screen with a velvet top strip, facing three rows of benches.
        /// </summary>
        static void PlazaCinema(Kit k, GreyboxPalette palette)
        {
            for (int side = -1; side <= 1; side += 2)
            {
                k.Solid(PrimitiveType.Cube, Dark, side * 2.2f, 1.6f, -1.3f,
                    0.2f, 3.2f, 0.25f);
            }
            k.Cube(Dark, 0f, 3.1f, -1.3f, 4.6f, 0.2f, 0.25f);
            k.Cube(Dark, 0f, 0.6f, -1.3f, 4.6f, 0.2f, 0.25f);
            // The screen is Paper fetched with the second palette argument set to true, unlike the
            // frame.
            k.Cube(palette.Get(Paper, true), 0f, 1.85f, -1.24f,
                4.2f, 2.3f, 0.04f);
            k.Cube(Velvet, 0f, 3.3f, -1.2f, 4.6f, 0.2f, 0.1f);
            // Bench rows at z 0.2, 1.05 and 1.9. Each row is 0.2 shorter than the last, and its
            // legs move 0.1 inward: ±1.1, ±1.0, ±0.9.
            for (int row = 0; row < 3; row++)
            {
                float z = 0.2f + row * 0.85f;
                k.Solid(PrimitiveType.Cube, Wood, 0f, 0.42f, z,
                    2.6f - row * 0.2f, 0.08f, 0.4f);
                for (int side = -1; side <= 1; side += 2)
                {
                    k.Cube(Dark, side * (1.1f - row * 0.1f), 0.2f, z,
                        0.08f, 0.4f, 0.34f);
                }
            }
        }

        /// <summary>
        /// Builds two roofed bookcases at x ±1.1 with a bench between them, and three round shapes
        /// in front coloured from the mugs array.
        /// </summary>
        static void OutdoorLibrary(Kit k)
        {
            Color[] books =
            {
                new Color(0.85f, 0.3f, 0.3f), new Color(0.3f, 0.55f, 0.85f),
                new Color(0.95f, 0.75f, 0.25f), new Color(0.4f, 0.7f, 0.4f),
                new Color(0.6f, 0.4f, 0.8f)
            };
            for (int side = -1; side <= 1; side += 2)
            {
                float x = side * 1.1f;
                k.Solid(PrimitiveType.Cube, Wood, x, 0.8f, -0.6f,
                    0.9f, 1.6f, 0.4f);
                k.Cube(Brick, x - 0.25f, 1.72f, -0.6f, 0.6f, 0.06f, 0.55f,
                    0f, 0f, 30f);
                k.Cube(Brick, x + 0.25f, 1.72f, -0.6f, 0.6f, 0.06f, 0.55f,
                    0f, 0f, -30f);
                for (int shelf = 0; shelf < 3; shelf++)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        // side + 1 is 0 or 2, so the right case's colour order is shifted by two
                        // from the left. Adding shelf shifts each shelf by one more, so the 15
                        // books per case cycle through all five colours.
                        k.Cube(books[(i + shelf + side + 1) % 5],
                            x - 0.32f + i * 0.16f, 0.4f + shelf * 0.45f,
                            -0.39f, 0.12f, 0.32f, 0.02f);
                    }
                }
            }
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.42f, -0.5f,
                1f, 0.06f, 0.4f);
            for (int side = -1; side <= 1; side += 2)
            {
                k.Cube(Dark, side * 0.4f, 0.2f, -0.5f, 0.06f, 0.4f, 0.34f);
            }
            Color[] mugs =
            {
                new Color(0.95f, 0.55f, 0.35f), new Color(0.45f, 0.65f, 0.9f),
                new Color(0.75f, 0.5f, 0.8f)
            };
            for (int i = 0; i < 3; i++)
            {
                k.Sphere(mugs[i], -0.8f + i * 0.8f, 0.15f, 0.6f,
                    0.6f, 0.3f, 0.6f);
            }
        }

        /// <summary>
        /// Matches model against a fixed set of keys, builds that model into k and returns true.
        /// Any other key, null included, builds nothing and returns false. The switch passes
        /// palette only to the builders that take it.
        /// </summary>
        static bool BuildThirdRingChapter4(string model, Kit k, GreyboxPalette palette)
        {
            switch (model)
            {
                case "dock_market": DockMarket(k); return true;
                case "pier_light": PierLight(k, palette); return true;
                case "pier_lamps": PierLamps(k, palette); return true;
                case "charging_station": ChargingStation(k, palette); return true;
                case "rope_bridge": RopeBridge(k); return true;
                case "news_mailbox": NewsMailbox(k); return true;
                case "pier_antenna": PierAntenna(k, palette); return true;
                case "mountain_hut": MountainHut(k, palette); return true;
                case "legends_corner": LegendsCorner(k); return true;
                case "fruit_stand": FruitStand(k); return true;
                case "lifeguard_post": LifeguardPost(k); return true;
                case "ski_slope": SkiSlope(k); return true;
                case "bird_hide": BirdHide(k); return true;
                case "orchard": Orchard(k); return true;
                case "earth_mural": EarthMural(k, palette); return true;
                case "outdoor_classroom": OutdoorClassroom(k); return true;
                default: return false;
            }
        }
    }
}
