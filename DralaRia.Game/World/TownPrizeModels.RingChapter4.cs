/*
 * Builds town reward props out of many small primitive pieces set at fixed local offsets. Each
 * builder takes a Kit, plus the GreyboxPalette when a colour must go through palette.Get, and
 * keeps no state beyond its locals. Build is the public entry: it wraps parent and palette in one
 * Kit, switches on the model name to a builder and returns true, or else passes the same Kit and
 * arguments to BuildMore and returns its answer. Repeated parts come from loops whose counter
 * either steps a position or acts as a mirroring sign of -1 and +1.
 */
using System;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Reward props for earned hub islands: more of the town's daily moments, each small
    /// and colourful.
    /// </summary>
    public static partial class TownPrizeModels
    {
        /// <summary>
        /// Three stalls sit at sx = -1.6, 0 and 1.6, so the 1.4-wide counters leave 0.2 gaps. The
        /// stall index both moves the stall and picks its goods: jewels[0] as flat cubes for stall
        /// 0, and jewels[1] and jewels[2] as round goods for the other two.
        /// </summary>
        private static void DockMarket(Kit k)
        {
            Color[] jewels = { new Color(0.75f, 0.8f, 0.85f), new Color(0.85f, 0.6f, 0.3f), new Color(0.95f, 0.55f, 0.2f) };
            for (int s = 0; s < 3; s++)
            {
                float sx = -1.6f + s * 1.6f;
                k.Solid(PrimitiveType.Cube, Wood, sx, 0.45f, 0f, 1.4f, 0.9f, 0.8f);
                k.Cube(Color.Lerp(Wood, Color.white, 0.25f), sx, 0.92f, 0f, 1.46f, 0.05f, 0.86f);
                // Rear posts at z -0.35 are 1.1 tall and centred at 1.45, so they top out at 2.0.
                // Front posts are 0.8 tall and centred at 1.3, so they reach 1.7, which matches
                // the -12 degree awning.
                for (int l = -1; l <= 1; l += 2)
                {
                    k.Cube(Wood, sx + l * 0.66f, 1.45f, -0.35f, 0.07f, 1.1f, 0.07f);
                    k.Cube(Wood, sx + l * 0.66f, 1.3f, 0.35f, 0.07f, 0.8f, 0.07f);
                }
                // Five 0.28-wide strips starting at sx - 0.56 cover sx ± 0.7, the full counter
                // width, and alternate SeaBlue and Paper.
                for (int a = 0; a < 5; a++)
                {
                    k.Cube(a % 2 == 0 ? SeaBlue : Paper, sx - 0.56f + a * 0.28f, 1.8f, 0f, 0.28f, 0.04f, 1f, -12f);
                }
                k.Cube(Wood, sx, 1.02f, 0.05f, 1.1f, 0.14f, 0.55f);
                for (int j = 0; j < 4; j++)
                {
                    if (s == 0)
                    {
                        k.Cube(jewels[0], sx - 0.36f + j * 0.24f, 1.12f, 0.05f, 0.08f, 0.06f, 0.4f);
                    }
                    else
                    {
                        k.Sphere(jewels[s], sx - 0.36f + j * 0.24f, 1.14f, 0.05f, 0.2f, 0.16f, 0.2f);
                    }
                }
                k.Cube(Paper, sx, 0.6f, 0.41f, 0.6f, 0.3f, 0.02f);
            }
        }

        /// <summary>
        /// Band s is centred at 0.6 + 0.6s with a y-scale of 0.3. Against Unity's two-unit cylinder
        /// that makes each band 0.6 tall, so the five bands stack without gaps from 0.3 to 3.3,
        /// under the gallery at 3.35. Their diameter narrows by 0.08 per band, from 0.9 to 0.58.
        /// </summary>
        private static void PierLight(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cylinder, Dark, 0f, 0.15f, 0f, 1f, 0.15f, 1f);
            for (int s = 0; s < 5; s++)
            {
                float d = 0.9f - s * 0.08f;
                k.Solid(PrimitiveType.Cylinder, s % 2 == 0 ? Paper : Signal, 0f, 0.6f + s * 0.6f, 0f, d, 0.3f, d);
            }
            k.Cyl(Dark, 0f, 3.35f, 0f, 0.8f, 0.05f, 0.8f);
            k.Cyl(palette.Get(new Color(1f, 0.9f, 0.5f), true), 0f, 3.65f, 0f, 0.5f, 0.25f, 0.5f);
            k.Sphere(Signal, 0f, 4f, 0f, 0.6f, 0.4f, 0.6f);
            k.Cube(Dark, 0f, 1.2f, 0.45f, 0.3f, 0.6f, 0.04f);
            // Eight railing bars stand at 45 degree steps on a 0.38 ring: s = 0 gives (0, 0.38) in
            // x and z, and s = 2 gives (0.38, 0).
            for (int s = 0; s < 8; s++)
            {
                float a = s * 45f * Mathf.Deg2Rad;
                k.Cube(Dark, Mathf.Sin(a) * 0.38f, 3.55f, Mathf.Cos(a) * 0.38f, 0.03f, 0.35f, 0.03f);
            }
        }

        /// <summary>
        /// Six posts stand two per row, with rows at z 0, -7 and -14 and sides at x ±1.3. The arm
        /// and globe are offset by -side so they reach toward the centre line, which puts the globe
        /// at x ±1.0.
        /// </summary>
        private static void PierLamps(Kit k, GreyboxPalette palette)
        {
            for (int r = 0; r < 3; r++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    float px = side * 1.3f;
                    float pz = -r * 7f;
                    k.Solid(PrimitiveType.Cylinder, Dark, px, 1.2f, pz, 0.1f, 1.2f, 0.1f);
                    k.Cube(Dark, px - side * 0.15f, 2.42f, pz, 0.35f, 0.05f, 0.08f);
                    k.Sphere(palette.Get(new Color(1f, 0.95f, 0.7f), true), px - side * 0.3f, 2.3f, pz, 0.22f, 0.22f, 0.22f);
                    k.Cube(SeaBlue, px, 2.6f, pz, 0.5f, 0.03f, 0.35f, 20f);
                    k.Cube(Metal, px, 2.585f, pz, 0.52f, 0.02f, 0.37f, 20f);
                }
            }
        }

        /// <summary>
        /// The posts rise to 2.5, just under the roof at 2.55. The four ribs at x -0.85, -0.28,
        /// 0.29 and 0.86 share the roof's -10 degree tilt, so they lie along it.
        /// </summary>
        private static void ChargingStation(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cube, Asphalt, 0f, 0.05f, 0f, 2.2f, 0.1f, 1.6f);
            for (int side = -1; side <= 1; side += 2)
            {
                k.Cube(Metal, side * 0.95f, 1.3f, -0.6f, 0.08f, 2.4f, 0.08f);
            }
            k.Cube(SeaBlue, 0f, 2.55f, -0.2f, 2.3f, 0.06f, 1.4f, -10f);
            for (int r = 0; r < 4; r++)
            {
                k.Cube(Metal, -0.85f + r * 0.57f, 2.59f, -0.2f, 0.02f, 0.02f, 1.4f, -10f);
            }
            // The box front is at -0.2 + 0.175 = -0.025, so the screen and the Leaves marks at
            // -0.02 and -0.01 sit just proud of it.
            k.Solid(PrimitiveType.Cube, Paper, 0f, 0.75f, -0.2f, 0.6f, 1.3f, 0.35f);
            k.Cube(palette.Get(new Color(0.4f, 1f, 0.55f), true), 0f, 1.1f, -0.02f, 0.4f, 0.3f, 0.02f);
            k.Cube(Leaves, 0f, 1.2f, -0.01f, 0.12f, 0.06f, 0.02f);
            k.Cube(Leaves, 0f, 0.6f, -0.02f, 0.5f, 0.06f, 0.02f);
            for (int r = 0; r < 3; r++)
            {
                k.Cyl(Dark, 0.38f, 0.5f + r * 0.08f, -0.2f, 0.25f, 0.015f, 0.25f);
            }
            k.Cube(Dark, 0.4f, 0.85f, -0.05f, 0.08f, 0.14f, 0.08f);
        }

        /// <summary>
        /// Two mirrored anchors stand at x ±3.2. Each ramp is pushed outward by s * 0.7 and tilted
        /// s * 20 degrees, so the two ramps face away from each other.
        /// </summary>
        private static void RopeBridge(Kit k)
        {
            for (int s = -1; s <= 1; s += 2)
            {
                float x = s * 3.2f;
                k.Solid(PrimitiveType.Cube, Wood, x, 0.3f, 0f, 0.8f, 0.6f, 1.4f);
                for (int l = -1; l <= 1; l += 2)
                {
                    k.Solid(PrimitiveType.Cylinder, Wood, x, 0.85f, l * 0.6f, 0.14f, 0.85f, 0.14f);
                }
                k.Cube(Wood, x, 1.66f, 0f, 0.12f, 0.12f, 1.34f);
                k.Cube(Wood, x + s * 0.7f, 0.15f, 0f, 0.7f, 0.3f, 0.9f, 0f, 0f, s * 20f);
            }
            // The loop runs from 0 to Steps inclusive, giving eleven planks 0.56 apart from -2.8
            // to 2.8. The value named z feeds the x argument, so the deck spans along x between
            // the anchors.
            const int Steps = 10;
            for (int l = 0; l <= Steps; l++)
            {
                float z = -2.8f + l * (5.6f / Steps);
                float t = z / 3.2f;
                // With t = z / 3.2 the sag is parabolic: the centre plank sits at 0.32, and the
                // end planks (t² ≈ 0.766) sit at about 0.55.
                float y = 0.62f - (1f - t * t) * 0.3f;
                k.Cube(Color.Lerp(Wood, Color.white, 0.15f), z, y, 0f, 0.3f, 0.05f, 1f);
            }
            const int Rope = 12;
            for (int ropeSide = -1; ropeSide <= 1; ropeSide += 2)
            {
                for (int l = 0; l < Rope; l++)
                {
                    // Each rope has twelve segments centred in equal slices of -3.2..3.2, with l =
                    // 0 at -2.93. Each segment is 0.02 longer than its slice so neighbours
                    // overlap. The rope curve runs from 1.1 at mid-span to 1.4 at the posts.
                    float z = -3.2f + (l + 0.5f) * (6.4f / Rope);
                    float t = z / 3.2f;
                    float y = 1.4f - (1f - t * t) * 0.3f;
                    k.Cube(new Color(0.85f, 0.75f, 0.55f), z, y, ropeSide * 0.6f, 6.4f / Rope + 0.02f, 0.04f, 0.04f);
                    // Hangers hang from even segments only. Each is 0.75 long and centred 0.38
                    // below the rope, so at mid-span it reaches about 0.35, just above the deck.
                    if (l % 2 == 0)
                    {
                        k.Cube(new Color(0.85f, 0.75f, 0.55f), z, y - 0.38f, ropeSide * 0.6f, 0.02f, 0.75f, 0.02f);
                    }
                }
            }
        }

        private static void NewsMailbox(Kit k)
        {
            k.Solid(PrimitiveType.Cylinder, Dark, 0f, 0.5f, 0f, 0.14f, 0.5f, 0.14f);
            k.Solid(PrimitiveType.Cube, SeaBlue, 0f, 1.25f, 0f, 0.7f, 0.6f, 0.5f);
            k.Cyl(SeaBlue, 0f, 1.55f, 0f, 0.5f, 0.35f, 0.5f, 0f, 0f, 90f);
            k.Cube(Dark, 0f, 1.42f, 0.26f, 0.4f, 0.04f, 0.02f);
            k.Cube(Paper, 0f, 1.15f, 0.26f, 0.36f, 0.26f, 0.01f);
            // Row 0 is wider and four times thicker than the other lines. All four lines sit at z
            // 0.266, in front of the panel at 0.26.
            for (int r = 0; r < 4; r++)
            {
                k.Cube(Dark, 0f, 1.24f - r * 0.06f, 0.266f, r == 0 ? 0.28f : 0.24f, r == 0 ? 0.04f : 0.015f, 0.005f);
            }
        }

        /// <summary>
        /// Each leg is tipped 3 degrees on two axes, with signs taken from its corner (b * -3 and a
        /// * 3), so each of the four leans according to its own corner.
        /// </summary>
        private static void PierAntenna(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cube, Dark, 0f, 0.15f, 0f, 1.2f, 0.3f, 1.2f);
            for (int a = -1; a <= 1; a += 2)
            {
                for (int b = -1; b <= 1; b += 2)
                {
                    k.Cube(Metal, a * 0.3f, 2.6f, b * 0.3f, 0.06f, 4.8f, 0.06f, b * -3f, 0f, a * 3f);
                }
            }
            // There are nine tiers, 0.5 apart from y 0.6, and the square side w shrinks by 0.04
            // per tier, from 0.62 to 0.30. The +z bar alternates between +25 and -25 degrees by
            // tier, which forms a zigzag brace.
            for (int r = 0; r < 9; r++)
            {
                float y = 0.6f + r * 0.5f;
                float w = 0.62f - r * 0.04f;
                k.Cube(Metal, 0f, y, w / 2f, w, 0.04f, 0.04f, 0f, 0f, r % 2 == 0 ? 25f : -25f);
                k.Cube(Metal, 0f, y, -w / 2f, w, 0.04f, 0.04f);
                k.Cube(Metal, w / 2f, y, 0f, 0.04f, 0.04f, w);
                k.Cube(Metal, -w / 2f, y, 0f, 0.04f, 0.04f, w);
            }
            k.Cyl(Paper, 0.25f, 3.8f, 0.25f, 0.7f, 0.05f, 0.7f, 70f, 45f, 0f);
            k.Cyl(Dark, 0f, 5.2f, 0f, 0.04f, 0.2f, 0.04f);
            k.Sphere(palette.Get(Signal, true), 0f, 5.45f, 0f, 0.18f, 0.18f, 0.18f);
        }

        /// <summary>
        /// The stone storey spans 0 to 1 and the wooden one 1 to 1.8. The roof halves at x ±0.85
        /// tilt by s * -50 so they meet in a ridge, and each carries a Snow slab 0.08 higher.
        /// </summary>
        private static void MountainHut(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cube, Stone3, 0f, 0.5f, 0f, 2.8f, 1f, 2.4f);
            k.Solid(PrimitiveType.Cube, Wood, 0f, 1.4f, 0f, 2.8f, 0.8f, 2.4f);
            for (int s = -1; s <= 1; s += 2)
            {
                k.Cube(Dark, s * 0.85f, 2.35f, 0f, 1.9f, 0.12f, 2.8f, 0f, 0f, s * -50f);
                k.Cube(Snow, s * 0.86f, 2.43f, 0f, 1.7f, 0.05f, 2.7f, 0f, 0f, s * -50f);
            }
            k.Cube(Wood, 0f, 2.1f, 1.21f, 1.6f, 0.9f, 0.02f);
            k.Cube(Signal, 0f, 0.75f, 1.21f, 0.7f, 1.4f, 0.04f);
            k.Sphere(Gold, 0.22f, 0.75f, 1.24f, 0.06f, 0.06f, 0.04f);
            k.Cube(palette.Get(new Color(1f, 0.85f, 0.5f), true), 0.9f, 1.4f, 1.21f, 0.5f, 0.4f, 0.02f);
            k.Cube(Dark, 0.9f, 1.4f, 1.22f, 0.04f, 0.4f, 0.02f);
            k.Solid(PrimitiveType.Cube, Stone3, -0.8f, 2.8f, -0.5f, 0.4f, 1.2f, 0.4f);
            k.Cube(Snow, -0.8f, 3.42f, -0.5f, 0.46f, 0.06f, 0.46f);
            k.Cube(Wood, 0f, 0.2f, 1.6f, 1.2f, 0.1f, 0.4f);
        }

        private static void LegendsCorner(Kit k)
        {
            Color[] colors = { new Color(0.75f, 0.25f, 0.25f), new Color(0.25f, 0.45f, 0.75f), new Color(0.3f, 0.6f, 0.35f), new Color(0.9f, 0.7f, 0.25f) };
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.5f, -0.5f, 1.6f, 1f, 0.35f);
            for (int r = 0; r < 2; r++)
            {
                // Two shelves hold nine books each, from x -0.64 to 0.64. Adding the row to the
                // colour index shifts the pattern by one, so books stacked in the same column
                // never share a colour.
                for (int b = 0; b < 9; b++)
                {
                    k.Cube(colors[(b + r) % colors.Length], -0.64f + b * 0.16f, 0.27f + r * 0.45f, -0.4f, 0.12f, 0.32f, 0.22f);
                }
            }
            k.Cube(Velvet, 0f, 0.02f, 0.35f, 1.8f, 0.02f, 1.2f);
            for (int s = -1; s <= 1; s += 2)
            {
                k.Sphere(s < 0 ? Velvet : SeaBlue, s * 0.45f, 0.14f, 0.45f, 0.55f, 0.24f, 0.55f);
            }
            k.Cube(Wood, 0.95f, 0.7f, 0.3f, 0.06f, 1.4f, 0.06f);
            k.Cube(SeaBlue, 0.95f, 1.2f, 0.34f, 0.7f, 0.5f, 0.03f);
            for (int r = 0; r < 4; r++)
            {
                // r % 2 picks the column (x 0.75 or 1.1), and the integer division r / 2 picks the
                // row (y 1.1 or 1.3).
                k.Sphere(Sand4, 0.75f + r % 2 * 0.35f, 1.1f + r / 2 * 0.2f, 0.36f, 0.12f, 0.08f, 0.02f);
            }
            k.Sphere(Signal, -0.4f, 1.15f, -0.45f, 0.3f, 0.22f, 0.22f);
            k.Sphere(Signal, -0.2f, 1.25f, -0.45f, 0.16f, 0.16f, 0.16f);
            k.Cube(Gold, -0.42f, 1.3f, -0.45f, 0.3f, 0.02f, 0.18f, 0f, 0f, 30f);
            k.Cube(Signal, -0.62f, 1.12f, -0.45f, 0.2f, 0.06f, 0.06f, 0f, 0f, -25f);
        }

        private static void FruitStand(Kit k)
        {
            Color[] fruit = { new Color(0.98f, 0.85f, 0.25f), new Color(1f, 0.6f, 0.2f), new Color(0.85f, 0.65f, 0.2f), new Color(0.45f, 0.3f, 0.2f) };
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.4f, 0f, 2f, 0.8f, 0.9f);
            for (int s = 0; s < 4; s++)
            {
                // Crate centres are -0.72, -0.24, 0.24 and 0.72, each holding three fruit 0.12
                // apart. Crate 0 gets elongated fruit and the others get round ones.
                float x = -0.72f + s * 0.48f;
                k.Cube(Color.Lerp(Wood, Color.white, 0.2f), x, 0.9f, 0.05f, 0.42f, 0.2f, 0.6f, -12f);
                for (int r = 0; r < 3; r++)
                {
                    k.Sphere(fruit[s], x - 0.12f + r * 0.12f, 1.02f, 0.05f, s == 0 ? 0.2f : 0.15f, s == 0 ? 0.08f : 0.15f, s == 0 ? 0.08f : 0.15f);
                }
            }
            k.Cyl(Dark, 0.9f, 1.3f, -0.3f, 0.06f, 1.3f, 0.06f);
            // Eight panels circle the pole at radius 0.55. Each is turned s * 45 degrees so its
            // long side follows its own spoke.
            for (int s = 0; s < 8; s++)
            {
                k.Cube(s % 2 == 0 ? Signal : Paper, 0.9f + Mathf.Sin(s * 45f * Mathf.Deg2Rad) * 0.55f, 2.45f, -0.3f + Mathf.Cos(s * 45f * Mathf.Deg2Rad) * 0.55f, 0.45f, 0.04f, 1.1f, 0f, s * 45f);
            }
            k.Cube(Paper, 0f, 0.5f, 0.46f, 0.9f, 0.3f, 0.02f);
        }

        private static void LifeguardPost(Kit k)
        {
            for (int a = -1; a <= 1; a += 2)
            {
                for (int b = -1; b <= 1; b += 2)
                {
                    k.Solid(PrimitiveType.Cube, Paper, a * 0.55f, 1f, b * 0.45f, 0.1f, 2f, 0.1f);
                }
            }
            k.Solid(PrimitiveType.Cube, Signal, 0f, 2.05f, 0f, 1.3f, 0.1f, 1.1f);
            k.Cube(Signal, 0f, 2.5f, -0.5f, 1.2f, 0.8f, 0.08f);
            k.Cube(Paper, 0f, 2.35f, 0.15f, 0.9f, 0.3f, 0.6f);
            for (int s = -1; s <= 1; s += 2)
            {
                k.Cube(Paper, s * 0.6f, 2.35f, 0f, 0.06f, 0.06f, 1f);
            }
            // Six rungs run 0.32 apart from y 0.3 to 1.9. The 2.1-long rails are tilted -15
            // degrees, so the ladder leans against the platform.
            for (int r = 0; r < 6; r++)
            {
                k.Cube(Wood, 0f, 0.3f + r * 0.32f, 0.85f, 0.6f, 0.05f, 0.08f);
            }
            for (int s = -1; s <= 1; s += 2)
            {
                k.Cube(Wood, s * 0.3f, 1f, 0.75f, 0.06f, 2.1f, 0.06f, -15f);
            }
            k.Cyl(Dark, 0.6f, 3f, -0.5f, 0.04f, 1f, 0.04f);
            k.Cube(Signal, 0.85f, 3.75f, -0.5f, 0.5f, 0.35f, 0.02f);
            k.Cyl(new Color(1f, 0.5f, 0.2f), -0.66f, 1.4f, 0f, 0.5f, 0.06f, 0.5f, 0f, 0f, 90f);
            k.Cyl(Paper, -0.67f, 1.4f, 0f, 0.3f, 0.065f, 0.3f, 0f, 0f, 90f);
        }

        /// <summary>
        /// The slope drops 1.8 over 6, so deg = atan2(1.8, 6) ≈ 16.7 degrees and length = sqrt(6² +
        /// 1.8²) = sqrt(39.24) ≈ 6.26. That slanted length is used by the snow and by both edge
        /// boards.
        /// </summary>
        private static void SkiSlope(Kit k)
        {
            float deg = Mathf.Atan2(1.8f, 6f) * Mathf.Rad2Deg;
            float length = Mathf.Sqrt(39.24f);
            k.Cube(Snow, 0f, 0.98f, 0f, 2.4f, 0.12f, length, -deg);
            for (int r = 0; r < 12; r++)
            {
                float z = (r - 5.5f) * 6f / 12f;
                float y = 1.05f - (r - 5.5f) * 1.8f / 12f;
                k.Cube(new Color(0.85f, 0.88f, 0.92f), 0f, y, -z, 2.3f, 0.01f, 0.05f, -deg);
            }
            for (int s = -1; s <= 1; s += 2)
            {
                k.Cube(Leaves, s * 1.22f, 1.1f, 0f, 0.08f, 0.2f, length, -deg);
                const int Ticks = 4;
                for (int r = 0; r < Ticks; r++)
                {
                    // Support z values are 2.8, 0.8, -1.2 and -3.2. The formula h = 1.8 * (3 - z)
                    // / 6 gives 0.06, 0.66, 1.26 and 1.86. The check drops the first, and each
                    // kept post is centred at h / 2 so it stands on the ground.
                    float z = 3f - r * 6f / (Ticks - 1) - 0.2f;
                    float h = 1.8f * (3f - z) / 6f;
                    if (h > 0.1f)
                    {
                        k.Solid(PrimitiveType.Cube, Metal, s * 1.1f, h / 2f, z, 0.1f, h, 0.1f);
                    }
                }
            }
            // Six steps each rise 0.3 and move 0.36 toward -z, from (0.15, -2.4) to (1.65, -4.2).
            // The top step sits just under the platform at 1.75.
            k.Solid(PrimitiveType.Cube, Wood, 0f, 1.75f, -3.6f, 2.4f, 0.1f, 1.2f);
            for (int r = 0; r < 6; r++)
            {
                k.Solid(PrimitiveType.Cube, Wood, 1.65f, 0.15f + r * 0.3f, -2.4f - r * 0.36f, 0.8f, 0.08f, 0.36f);
            }
            for (int s = -1; s <= 1; s += 2)
            {
                k.Cube(Signal, s * 1.3f, 0.6f, 3.3f, 0.06f, 1.2f, 0.06f);
            }
        }

        private static void BirdHide(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.9f, 0f, 3f, 1.8f, 1.6f);
            k.Cube(Leaves, 0f, 1.95f, 0f, 3.3f, 0.12f, 1.9f, 8f);
            for (int r = 0; r < 3; r++)
            {
                k.Cube(Dark, -1f + r, 1.35f, -0.81f, 0.6f, 0.15f, 0.02f);
            }
            k.Cube(Dark, 0.9f, 0.75f, 0.81f, 0.6f, 1.4f, 0.02f);
            // Two Paper birds sit on the roof at x -0.8 and 0.3. Each has wings at l = ±1 tilted l
            // * 15 degrees and an orange beak 0.17 ahead.
            for (int s = 0; s < 2; s++)
            {
                float x = -0.8f + s * 1.1f;
                k.Sphere(Paper, x, 2.15f, 0f, 0.3f, 0.16f, 0.16f);
                for (int l = -1; l <= 1; l += 2)
                {
                    k.Cube(Paper, x, 2.2f, l * 0.18f, 0.12f, 0.03f, 0.3f, l * 15f);
                }
                k.Cube(new Color(1f, 0.7f, 0.2f), x + 0.17f, 2.16f, 0f, 0.1f, 0.03f, 0.04f);
            }
            k.Cube(Paper, -0.5f, 0.9f, 0.82f, 0.9f, 0.5f, 0.02f);
            k.Sphere(Dark, -0.5f, 0.92f, 0.835f, 0.3f, 0.12f, 0.01f);
        }

        private static void Orchard(Kit k)
        {
            Color[] colors = { new Color(1f, 0.6f, 0.15f), new Color(1f, 0.92f, 0.3f), new Color(0.85f, 0.2f, 0.2f) };
            for (int s = 0; s < 3; s++)
            {
                float x = -2.4f + s * 2.4f;
                k.Cyl(new Color(0.45f, 0.3f, 0.18f), x, 0.05f, 0f, 1f, 0.05f, 1f);
                k.Solid(PrimitiveType.Cylinder, new Color(0.45f, 0.3f, 0.2f), x, 0.8f, 0f, 0.18f, 0.8f, 0.18f);
                k.Sphere(Leaves, x, 2.1f, 0f, 1.7f, 1.5f, 1.7f);
                for (int r = 0; r < 6; r++)
                {
                    // Six fruits sit at 60 degree steps on a 0.72 ring, with the odd ones 0.35
                    // higher. The tree index picks their colour.
                    float d = r * 60f * Mathf.Deg2Rad;
                    k.Sphere(colors[s], x + Mathf.Sin(d) * 0.72f, 2f + r % 2 * 0.35f, Mathf.Cos(d) * 0.72f, 0.18f, 0.18f, 0.18f);
                }
            }
        }

        private static void EarthMural(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cube, Stone3, 0f, 1.3f, 0f, 4.2f, 2.6f, 0.3f);
            k.Cube(new Color(0.06f, 0.07f, 0.15f), 0f, 1.35f, 0.16f, 3.9f, 2.3f, 0.02f);
            k.Cyl(SeaBlue, 0.3f, 1.45f, 0.18f, 1.5f, 0.01f, 1.5f, 90f);
            k.Sphere(Leaves, 0.05f, 1.6f, 0.185f, 0.5f, 0.35f, 0.01f);
            k.Sphere(new Color(0.8f, 0.65f, 0.4f), 0.55f, 1.2f, 0.185f, 0.4f, 0.5f, 0.01f);
            for (int r = 0; r < 3; r++)
            {
                k.Sphere(Paper, -0.1f + r * 0.35f, 1.9f - r * 0.35f, 0.19f, 0.5f, 0.12f, 0.01f);
            }
            k.Cyl(new Color(0.75f, 0.75f, 0.75f), 0f, 0.15f, 0.18f, 3.9f, 0.01f, 0.9f, 90f);
            // Because % binds before +, x = -1.8 + (s * 0.73 mod 3.6) and y = 0.9 + (s * 0.37 mod
            // 1.6), so positions wrap inside the panel. For example, s = 5 gives 3.65 mod 3.6 =
            // 0.05, so x ≈ -1.75 and y = 1.15.
            for (int s = 0; s < 12; s++)
            {
                float x = -1.8f + s * 0.73f % 3.6f;
                float y = 0.9f + s * 0.37f % 1.6f;
                // Stars inside a square of half-width 0.85 around the disc at (0.3, 1.45) are
                // dropped. s = 2 gives (-0.34, 1.64), inside on both axes, so it is skipped. s = 1
                // gives x -1.07, outside, so it is drawn.
                if (Mathf.Abs(x - 0.3f) < 0.85f && Mathf.Abs(y - 1.45f) < 0.85f)
                {
                    continue;
                }
                k.Sphere(palette.Get(new Color(1f, 0.95f, 0.75f), true), x, y, 0.18f, 0.06f, 0.06f, 0.01f);
            }
            k.Cube(Stone3, 0f, 2.66f, 0f, 4.3f, 0.1f, 0.4f);
        }

        private static void OutdoorClassroom(Kit k)
        {
            for (int s = -1; s <= 1; s += 2)
            {
                k.Solid(PrimitiveType.Cube, Wood, s * 1.1f, 0.9f, -1.6f, 0.1f, 1.8f, 0.1f);
            }
            // The board sits 0.02 in front of its wooden backing, and the chalk lines sit 0.025
            // further out. The lines are at y 1.45, 1.2 and 1.45, because r % 2 lowers the middle
            // one.
            k.Cube(new Color(0.15f, 0.3f, 0.22f), 0f, 1.3f, -1.58f, 2f, 0.9f, 0.04f);
            k.Cube(Wood, 0f, 1.3f, -1.6f, 2.1f, 1f, 0.03f);
            for (int r = 0; r < 3; r++)
            {
                k.Cube(Paper, -0.6f + r * 0.5f, 1.45f - r % 2 * 0.25f, -1.555f, 0.3f, 0.03f, 0.01f);
            }
            for (int r = 0; r < 3; r++)
            {
                float z = -0.2f + r * 0.9f;
                k.Solid(PrimitiveType.Cube, Wood, 0f, 0.4f, z, 2.2f, 0.08f, 0.35f);
                for (int s = -1; s <= 1; s += 2)
                {
                    k.Cube(Wood, s * 0.9f, 0.2f, z, 0.08f, 0.4f, 0.3f);
                }
            }
            for (int s = -1; s <= 1; s += 2)
            {
                for (int l = -1; l <= 1; l += 2)
                {
                    // Poles stand at x ±1.5 and at z -1.2 or 1.6, from l * 1.4 + 0.2. The SeaBlue
                    // strip at z 1.6 lines up with the front pair.
                    k.Solid(PrimitiveType.Cylinder, Dark, s * 1.5f, 1.25f, l * 1.4f + 0.2f, 0.06f, 1.25f, 0.06f);
                }
            }
            k.Cube(Paper, 0f, 2.5f, 0.2f, 3.1f, 0.03f, 2.9f, 4f);
            k.Cube(SeaBlue, 0f, 2.49f, 1.6f, 3.1f, 0.12f, 0.04f);
        }

        /// <summary>Builds a reward model by name; names not listed here go on to the further builders.</summary>
        public static bool Build(string model, Transform parent, GreyboxPalette palette, Font font, Func<string, string> text)
        {
            // One Kit per call serves every builder that takes one. SweeperRobot and HouseNumbers
            // get parent instead, and StoryMailbox and WordBoard also receive font and text.
            Kit k = new Kit(parent, palette);
            switch (model)
            {
                case "clock_post": ClockPost(k, palette); return true;
                case "bags_stall": BagsStall(k); return true;
                case "album_lectern": Lectern(k, new Color(0.35f, 0.6f, 0.8f), true); return true;
                case "photo_frame_board": PhotoBoard(k); return true;
                case "sweeper_robot": SweeperRobot(parent, palette); return true;
                case "traffic_light": TrafficLight(k, palette); return true;
                case "drinking_fountain": DrinkingFountain(k, palette); return true;
                case "hedge_maze": HedgeMaze(k); return true;
                case "story_mailbox": StoryMailbox(k, parent, font, text); return true;
                case "reading_bench": ReadingBench(k); return true;
                case "reading_lamp": ReadingLamp(k, palette); return true;
                // One ShowCase builder serves both cases, and its flag picks the fossil case
                // (true) or the flint case (false).
                case "fossil_case": ShowCase(k, palette, true); return true;
                case "flint_case": ShowCase(k, palette, false); return true;
                case "writing_desk": WritingDesk(k); return true;
                case "sundial": Sundial(k); return true;
                case "island_map": IslandMap(k); return true;
                case "rainbow_arch": RainbowArch(k); return true;
                case "easels": Easels(k); return true;
                case "chime": Chime(k, parent, palette); return true;
                case "music_stands": MusicStands(k); return true;
                case "stage": Stage(k, palette); return true;
                case "tea_table": TeaTable(k); return true;
                case "word_board": WordBoard(k, parent, font, text); return true;
                case "house_numbers": HouseNumbers(parent, palette, font); return true;
                case "calm_tree": CalmTree(k); return true;
                case "hammock": Hammock(k); return true;
                // Any other name, null included, goes to BuildMore with the same Kit, and Build
                // returns its result.
                default: return BuildMore(model, k, parent, palette, font, text);
            }
        }

        /// <summary>
        /// The post spans 0 to 3. Two dials sit back to back at z ±0.12, each a Dark rim turned 90
        /// degrees with a Paper face 0.07 further out, carrying its own marks and two fixed hands.
        /// </summary>
        private static void ClockPost(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cylinder, Dark, 0f, 1.5f, 0f, 0.22f, 1.5f, 0.22f);
            k.Cyl(Dark, 0f, 0.1f, 0f, 0.7f, 0.1f, 0.7f);
            for (int side = -1; side <= 1; side += 2)
            {
                k.Cyl(Dark, 0f, 3.3f, side * 0.12f, 1f, 0.06f, 1f, 90f);
                k.Cyl(Paper, 0f, 3.3f, side * 0.19f, 0.86f, 0.01f, 0.86f, 90f);
                // Twelve marks sit at 30 degree steps on a 0.36 ring around (0, 3.3): r = 0 is at
                // the top and r = 3 at the right. Each mark turns -r * 30 degrees so it follows
                // the radius, and r % 3 == 0 doubles the length of marks 0, 3, 6 and 9.
                for (int r = 0; r < 12; r++)
                {
                    float a = r * 30f * Mathf.Deg2Rad;
                    k.Cube(Dark, Mathf.Sin(a) * 0.36f, 3.3f + Mathf.Cos(a) * 0.36f, side * 0.2f, 0.04f, r % 3 == 0 ? 0.1f : 0.05f, 0.01f, 0f, 0f, -r * 30f);
                }
                k.Cube(Dark, -0.1f, 3.38f, side * 0.21f, 0.04f, 0.22f, 0.01f, 0f, 0f, 60f);
                k.Cube(Dark, 0.12f, 3.42f, side * 0.21f, 0.03f, 0.3f, 0.01f, 0f, 0f, -30f);
            }
            k.Sphere(palette.Get(new Color(1f, 0.82f, 0.25f), true), 0f, 3.9f, 0f, 0.2f, 0.2f, 0.2f);
        }
    }
}
