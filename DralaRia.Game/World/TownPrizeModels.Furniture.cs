using System;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>The greybox furniture for the prize buildings in the town.
    /// Coordinates are local to each building's frame.</summary>
    public static partial class TownPrizeModels
    {
        /// <summary>Market: a handcart with a striped awning and three toys on show.</summary>
        static void BagsStall(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.45f, 0f, 1.6f, 0.9f, 0.6f);
            for (int side = -1; side <= 1; side += 2)
                k.Cube(Wood, side * 0.75f, 1.3f, -0.25f, 0.08f, 1f, 0.08f);
            // Five stripes, each 0.34 wide, run from x -0.68 to 0.68 and span 1.7. Even stripes
            // are red and odd ones white, so both ends are red.
            for (int i = 0; i < 5; i++)
                k.Cube(i % 2 == 0 ? new Color(0.95f, 0.35f, 0.3f) : Color.white,
                    -0.68f + i * 0.34f, 1.85f, 0f, 0.34f, 0.06f, 0.8f, rx: -12f);
            var toys = new[]
            {
                new Color(0.96f, 0.87f, 0.7f),
                new Color(0.6f, 0.8f, 0.55f),
                new Color(0.55f, 0.7f, 0.95f)
            };
            // toys holds three colours, so the loop bound must match its length. Each toy's thin
            // top piece sits 0.2 above the body at the same x.
            for (int i = 0; i < 3; i++)
            {
                k.Cube(toys[i], -0.5f + i * 0.5f, 1.05f, 0.05f, 0.34f, 0.3f, 0.1f);
                k.Cube(toys[i], -0.5f + i * 0.5f, 1.25f, 0.05f, 0.18f, 0.04f, 0.02f);
            }
        }

        /// <summary>Library/museum lectern: a tilted book, or a museum's photo album.</summary>
        static void Lectern(Kit k, Color cover, bool album)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.5f, 0f, 0.4f, 1f, 0.4f);
            k.Cube(Wood, 0f, 1.05f, 0f, 0.7f, 0.06f, 0.55f, rx: -20f);
            k.Cube(cover, 0f, 1.1f, 0f, 0.62f, 0.04f, 0.44f, rx: -20f);
            for (int side = -1; side <= 1; side += 2)
            {
                k.Cube(Paper, side * 0.15f, 1.13f, 0.01f, 0.28f, 0.02f, 0.4f, rx: -20f);
                // Plain books stop after the pages.
                if (!album) continue;
                // Photos appear only for an album. Each page gets two, and the colour shifts from
                // bluish to greenish between them.
                for (int j = 0; j < 2; j++)
                    k.Cube(new Color(0.4f + j * 0.3f, 0.6f, 0.9f - j * 0.3f),
                        side * 0.15f, 1.15f + j * 0.05f, 0.08f - j * 0.15f,
                        0.2f, 0.01f, 0.1f, rx: -20f);
            }
        }

        static void PhotoBoard(Kit k)
        {
            for (int side = -1; side <= 1; side += 2)
                k.Solid(PrimitiveType.Cube, Wood, side * 0.8f, 0.9f, 0f, 0.1f, 1.8f, 0.1f);
            k.Cube(new Color(0.85f, 0.7f, 0.45f), 0f, 1.3f, 0.02f, 1.6f, 1f, 0.05f);
            var frames = new[]
            {
                new Color(0.4f, 0.7f, 1f), new Color(1f, 0.85f, 0.4f), new Color(0.6f, 0.85f, 0.5f),
                new Color(0.95f, 0.55f, 0.65f), new Color(0.65f, 0.55f, 0.9f), new Color(0.55f, 0.85f, 0.85f)
            };
            for (int i = 0; i < 6; i++)
            {
                // The frames form a grid of three columns by two rows: x is -0.5, 0 or 0.5, and y
                // is 1.52 for i 0 to 2 and 1.07 for i 3 to 5.
                float x = -0.5f + (i % 3) * 0.5f;
                float y = 1.52f - (i / 3) * 0.45f;
                k.Cube(Paper, x, y, 0.05f, 0.4f, 0.32f, 0.01f, rz: i % 2 == 0 ? 3f : -4f);
                // The coloured frame sits 0.006 in front of its paper and shares its roll, so the
                // two tilt together.
                k.Cube(frames[i], x, y + 0.02f, 0.056f, 0.32f, 0.22f, 0.005f, rz: i % 2 == 0 ? 3f : -4f);
            }
        }

        /// <summary>Recycling Plant: a little sweeper robot circling the plinth.</summary>
        static void SweeperRobot(Transform parent, GreyboxPalette palette)
        {
            // An orbit arm spins the little robot around the plinth's edge.
            var orbit = Shapes.Group("Orbit", parent, Vector3.zero).transform;
            // The spin sits on the orbit group at the parent's origin, so turning it swings
            // everything under it in a circle.
            var spinner = orbit.gameObject.AddComponent<Spinner>();
            spinner.degreesPerSecond = new Vector3(0f, -14f, 0f);

            // The robot sits 9.3 out along the orbit group. At -14 degrees per second it takes 360
            // / 14, about 25.7 s, per lap. The 180 yaw turns it within its own frame.
            var kit = new Kit(Shapes.Group("Robot", orbit,
                new Vector3(9.3f, 0f, 0f), Quaternion.Euler(0f, 180f, 0f)).transform, palette);

            kit.Cyl(new Color(0.35f, 0.65f, 0.95f), 0f, 0.25f, 0f, 0.6f, 0.15f, 0.6f);
            kit.Sphere(Metal, 0f, 0.45f, 0f, 0.5f, 0.35f, 0.5f);
            // Big friendly eyes, and the brushes underneath.
            for (int side = -1; side <= 1; side += 2)
            {
                kit.Sphere(palette.Get(new Color(0.6f, 1f, 0.9f), true),
                    side * 0.1f, 0.52f, 0.2f, 0.09f, 0.09f, 0.05f);
                kit.Cyl(Dark, side * 0.3f, 0.12f, 0f, 0.22f, 0.04f, 0.22f, rz: 90f);
            }
            kit.Cube(new Color(1f, 0.8f, 0.25f), 0f, 0.05f, 0.38f, 0.5f, 0.08f, 0.12f);
            // The antenna.
            kit.Cyl(Dark, 0f, 0.8f, 0f, 0.03f, 0.15f, 0.03f);
            kit.Sphere(palette.Get(new Color(1f, 0.3f, 0.3f), true), 0f, 0.98f, 0f,
                0.08f, 0.08f, 0.08f);
        }

        /// <summary>Traffic: a full-size traffic light with a walk signal below.</summary>
        static void TrafficLight(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cylinder, Dark, 0f, 1.3f, 0f, 0.14f, 1.3f, 0.14f);
            k.Cube(Dark, 0f, 2.9f, 0f, 0.36f, 0.95f, 0.3f);
            var lit = new[] { new Color(1f, 0.25f, 0.2f), new Color(1f, 0.8f, 0.2f), new Color(0.3f, 0.95f, 0.4f) };
            for (int i = 0; i < 3; i++)
            {
                float y = 3.2f - i * 0.3f;
                // Lamps sit at y 3.2, 2.9 and 2.6, and each hood is 0.12 above its lamp. Only the
                // third colour (green) passes true.
                k.Cyl(palette.Get(lit[i], i == 2), 0f, y, 0.16f, 0.22f, 0.02f, 0.22f, rx: 90f);
                k.Cube(Dark, 0f, y + 0.12f, 0.2f, 0.26f, 0.02f, 0.1f);
            }
            k.Cube(Dark, 0f, 1.9f, 0.1f, 0.26f, 0.36f, 0.16f);
            // The walk signal reuses the green, lit[2], with true, so it matches the bottom lamp.
            k.Cube(palette.Get(lit[2], true), 0f, 1.9f, 0.185f, 0.06f, 0.2f, 0.01f);
        }

        /// <summary>Park: a drinking fountain.</summary>
        static void DrinkingFountain(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cylinder, GreyboxPalette.Stone, 0f, 0.45f, 0f, 0.4f, 0.45f, 0.4f);
            k.Cyl(GreyboxPalette.Stone, 0f, 0.95f, 0f, 0.6f, 0.06f, 0.6f);
            // The water surface uses false and the drip below uses true, so the two take different
            // palette entries for the same colour.
            k.Cyl(palette.Get(GreyboxPalette.Water, false), 0f, 1f, 0f, 0.5f, 0.01f, 0.5f);
            k.Cube(Metal, 0f, 1.12f, -0.15f, 0.05f, 0.18f, 0.05f); // the tap
            k.Cube(Metal, 0f, 1.2f, -0.09f, 0.05f, 0.05f, 0.14f);
            k.Sphere(palette.Get(GreyboxPalette.Water, true), 0f, 1.17f, 0.03f, 0.05f, 0.1f, 0.05f);
        }

        /// <summary>Park: a small hedge maze with a pink shape in the middle.</summary>
        static void HedgeMaze(Kit k)
        {
            var hedge = new Color(0.22f, 0.55f, 0.25f);
            // A square walled by hedges, with a gap in the middle of the north and south walls.
            k.Solid(PrimitiveType.Cube, hedge, -1.3f, 0.6f, 2.2f, 1.8f, 1.2f, 0.5f);
            k.Solid(PrimitiveType.Cube, hedge, 1.3f, 0.6f, 2.2f, 1.8f, 1.2f, 0.5f);
            k.Solid(PrimitiveType.Cube, hedge, -1.3f, 0.6f, -2.2f, 1.8f, 1.2f, 0.5f);
            k.Solid(PrimitiveType.Cube, hedge, 1.3f, 0.6f, -2.2f, 1.8f, 1.2f, 0.5f);
            k.Solid(PrimitiveType.Cube, hedge, -2.2f, 0.6f, 0f, 0.5f, 1.2f, 4.9f);
            k.Solid(PrimitiveType.Cube, hedge, 2.2f, 0.6f, 0f, 0.5f, 1.2f, 4.9f);
            // Two short walls break the view of the middle.
            k.Solid(PrimitiveType.Cube, hedge, -0.6f, 0.6f, 0.9f, 2.6f, 1.2f, 0.45f);
            // The two inner walls are offset in opposite directions in x and z, so there is no
            // straight line of sight to the middle.
            k.Solid(PrimitiveType.Cube, hedge, 0.6f, 0.6f, -0.9f, 2.6f, 1.2f, 0.45f);
            // The pink shape in the middle.
            k.Sphere(new Color(1f, 0.5f, 0.7f), 0f, 0.3f, 0f, 0.3f, 0.3f, 0.3f);
        }

        /// <summary>Library: a story mailbox with a letter in its flap and a label.</summary>
        static void StoryMailbox(Kit k, Transform parent, Font font, Func<string, string> text)
        {
            var red = new Color(0.9f, 0.3f, 0.25f);
            k.Solid(PrimitiveType.Cylinder, Dark, 0f, 0.5f, 0f, 0.12f, 0.5f, 0.12f);
            k.Solid(PrimitiveType.Cube, red, 0f, 1.25f, 0f, 0.7f, 0.5f, 0.5f);
            k.Cyl(red, 0f, 1.5f, 0f, 0.5f, 0.35f, 0.7f, rz: 90f); // the rounded top
            k.Cube(Dark, 0f, 1.32f, 0.26f, 0.4f, 0.04f, 0.01f); // the flap
            k.Cube(Paper, 0.05f, 1.36f, 0.27f, 0.22f, 0.12f, 0.01f, rz: 8f);
            // The label goes under the parent, not the kit, so its position is taken in the
            // parent's frame, on the box front below the flap.
            Shapes.Label(text("town.label.stories"), parent, new Vector3(0f, 1.12f, 0.26f),
                0.12f, Color.white, true, font);
        }

        /// <summary>Library: a reading bench with a few books put down at one end.</summary>
        static void ReadingBench(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.45f, 0f, 1.8f, 0.1f, 0.5f);
            k.Cube(Wood, 0f, 0.85f, -0.22f, 1.8f, 0.45f, 0.08f, rx: -10f);
            for (int side = -1; side <= 1; side += 2)
                k.Cube(Dark, side * 0.8f, 0.22f, 0f, 0.08f, 0.44f, 0.45f);
            // A small stack of books at one end.
            var books = new[] { new Color(0.9f, 0.3f, 0.3f), new Color(0.3f, 0.5f, 0.9f), new Color(1f, 0.8f, 0.25f) };
            for (int i = 0; i < 3; i++)
                k.Cube(books[i], 0.5f, 0.53f + i * 0.05f, 0f, 0.3f, 0.05f, 0.22f, ry: i * 12f);
        }

        /// <summary>The bench's lamp: a warm point light under the lampshade.</summary>
        static void ReadingLamp(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cylinder, Dark, 0f, 1.2f, 0f, 0.1f, 1.2f, 0.1f);
            k.Cyl(Dark, 0f, 0.05f, 0f, 0.5f, 0.05f, 0.5f);
            k.Cube(Dark, 0.3f, 2.35f, 0f, 0.6f, 0.05f, 0.05f); // the arm over the page
            k.Cyl(new Color(0.25f, 0.55f, 0.35f), 0.55f, 2.25f, 0f, 0.4f, 0.12f, 0.4f);
            k.Sphere(palette.Get(new Color(1f, 0.92f, 0.65f), true), 0.55f, 2.15f, 0f,
                0.18f, 0.12f, 0.18f);
            // worldPositionStays is false, so the localPosition below is in the building's frame,
            // under the lampshade at x 0.55.
            var light = new GameObject("ReadingLight").AddComponent<Light>();
            light.transform.SetParent(k.Parent, false);
            light.transform.localPosition = new Vector3(0.55f, 2f, 0f);
            light.type = LightType.Point;
            light.color = new Color(1f, 0.9f, 0.65f);
            light.range = 5f;
            light.intensity = 1.2f;
            light.shadows = LightShadows.None;
        }

        /// <summary>Museum: a glass show case on a solid wooden base, holding either
        /// a fossil or four small stones, with a paper label on the front.</summary>
        static void ShowCase(Kit k, GreyboxPalette palette, bool fossil)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.45f, 0f, 1f, 0.9f, 0.6f);
            // The glass colour is requested with true, unlike the plain Color passed for the inner
            // base.
            var glass = palette.Get(new Color(0.8f, 0.92f, 1f), true);
            k.Cube(glass, 0f, 1.15f, 0f, 0.96f, 0.5f, 0.56f);
            // The base under the glass, and what is on it.
            k.Cube(new Color(0.3f, 0.2f, 0.15f), 0f, 0.92f, 0f, 0.9f, 0.04f, 0.5f);
            if (fossil)
            {
                k.Cube(new Color(0.7f, 0.66f, 0.6f), 0f, 1f, 0f, 0.5f, 0.1f, 0.34f, rx: -20f);
                // The fossil has six pairs of ribs from z -0.1 to 0.1. They are splayed ±30
                // degrees and tilted -20 degrees to match the slab.
                for (int r = 0; r < 6; r++)
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(new Color(0.45f, 0.5f, 0.2f), s * 0.06f, 1.06f, -0.1f + r * 0.04f,
                            0.1f, 0.01f, 0.015f, rx: -20f, ry: s * 30f);
            }
            else
            {
                // The four stones sit at x -0.3, -0.1, 0.1 and 0.3.
                for (int i = 0; i < 4; i++)
                    k.Cube(new Color(0.55f, 0.55f, 0.58f), -0.3f + i * 0.2f, 0.97f, 0f,
                        0.08f, 0.03f, 0.14f, ry: 45f);
            }
            k.Cube(Paper, 0f, 0.7f, 0.31f, 0.4f, 0.12f, 0.01f);
        }

        /// <summary>Museum: a writing desk with three written pages and a pen.</summary>
        static void WritingDesk(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.7f, 0f, 1.2f, 0.06f, 0.6f);
            for (int end = -1; end <= 1; end += 2)
                for (int side = -1; side <= 1; side += 2)
                    k.Cube(Wood, side * 0.52f, 0.35f, end * 0.24f, 0.06f, 0.7f, 0.06f);
            var pages = new Color(0.75f, 0.55f, 0.38f);
            for (int i = 0; i < 3; i++)
            {
                // The pages fan out at -8, 0 and 8 degrees, at x -0.35, 0 and 0.35.
                k.Cube(pages, -0.35f + i * 0.35f, 0.76f, 0f, 0.22f, 0.04f, 0.3f,
                    ry: (i - 1) * 8f);
                // The lines run from z -0.09 to 0.09, inside the page's depth of 0.3. They are not
                // yawed with the page.
                for (int l = 0; l < 4; l++) // four lines of writing on each page
                    k.Cube(new Color(0.55f, 0.38f, 0.25f), -0.35f + i * 0.35f, 0.785f,
                        -0.09f + l * 0.06f, 0.14f, 0.005f, 0.015f);
            }
            k.Cube(Wood, 0.45f, 0.78f, 0.15f, 0.2f, 0.02f, 0.02f, ry: 30f); // the pen
        }

        /// <summary>Museum: a sundial on the lawn, with hour lines and a shadow-arm.</summary>
        static void Sundial(Kit k)
        {
            k.Solid(PrimitiveType.Cylinder, GreyboxPalette.Stone, 0f, 0.45f, 0f, 0.5f, 0.45f, 0.5f);
            k.Cyl(GreyboxPalette.Stone, 0f, 0.92f, 0f, 1.1f, 0.03f, 1.1f); // the dial plate
            k.Cyl(Paper, 0f, 0.95f, 0f, 1f, 0.005f, 1f);
            for (int i = 0; i < 12; i++) // the hour lines
            {
                // Sin feeds x and Cos feeds z, so hour 0 points along +z. A yaw of i * 30 then
                // turns each line to point out from the centre.
                float a = i * 30f * Mathf.Deg2Rad;
                k.Cube(Dark, Mathf.Sin(a) * 0.42f, 0.96f, Mathf.Cos(a) * 0.42f,
                    0.03f, 0.005f, 0.1f, ry: i * 30f);
            }
            k.Cube(new Color(0.75f, 0.55f, 0.25f), 0f, 1.1f, 0f, 0.04f, 0.3f, 0.5f);
        }

        /// <summary>Airport: a map of an island on a stand, with a ring of dots and a flag.</summary>
        static void IslandMap(Kit k)
        {
            for (int side = -1; side <= 1; side += 2)
                k.Solid(PrimitiveType.Cube, Wood, side * 1f, 0.9f, 0f, 0.12f, 1.8f, 0.12f);
            k.Cube(Wood, 0f, 1.35f, 0f, 2.1f, 1.3f, 0.06f);
            k.Cube(new Color(0.35f, 0.65f, 0.95f), 0f, 1.35f, 0.035f, 1.95f, 1.15f, 0.01f);
            k.Cube(new Color(0.95f, 0.88f, 0.6f), 0f, 1.35f, 0.04f, 1.4f, 0.95f, 0.01f);
            k.Cube(new Color(0.45f, 0.75f, 0.4f), 0f, 1.35f, 0.045f, 1.25f, 0.82f, 0.01f);
            k.Cyl(new Color(0.99f, 0.86f, 0.6f), 0f, 1.35f, 0.05f, 0.2f, 0.005f, 0.2f, 90f); // the island
            for (int i = 0; i < 12; i++) // a ring of dots around it
            {
                // The 15 degree offset puts the dots at 15, 45, 75 and so on degrees. The x and y
                // radii (0.32 and 0.25) make the ring an ellipse.
                float a = (i * 30f + 15f) * Mathf.Deg2Rad;
                k.Cube(new Color(0.9f, 0.4f, 0.4f),
                    Mathf.Cos(a) * 0.32f, 1.35f + Mathf.Sin(a) * 0.25f, 0.055f, 0.06f, 0.06f, 0.005f);
            }
            k.Cube(new Color(0.9f, 0.22f, 0.2f), 0.8f, 1.85f, 0.05f, 0.05f, 0.18f, 0.005f); // the flag
        }

        /// <summary>Train Station prize: a rainbow arch of seven bands on two bases.</summary>
        static void RainbowArch(Kit k)
        {
            for (int i = 0; i < 7; i++)
            {
                // The bands shrink inwards: band 0 has radius 2.6 and band 6 has 2.6 - 6 * 0.16 =
                // 1.64. The step of 0.16 is less than the block height of 0.2, so neighbouring
                // bands overlap and leave no gaps. Rainbow must hold at least seven colours.
                float radius = 2.6f - i * 0.16f;
                int segments = 12;
                for (int s = 0; s <= segments; s++)
                {
                    // Each band is 13 blocks, s = 0 to 12 inclusive, stepping 15 degrees from 0 to
                    // PI, so the first and last blocks sit at ground height on either side.
                    // Subtracting 90 from the roll lays each block along the curve; at the top (90
                    // degrees) the roll is 0 and the block lies flat.
                    float angle = s / (float)segments * Mathf.PI;
                    k.Cube(Rainbow[i],
                        Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f,
                        0.17f, 0.2f, 0.25f, rz: angle * Mathf.Rad2Deg - 90f);
                }
            }
            // The bases at x = ±2.1 sit near the middle of the band span, which runs from 1.64 to
            // 2.6, so both ends of every band land on a base.
            for (int side = -1; side <= 1; side += 2)
                k.Solid(PrimitiveType.Cube, Rainbow[0], side * 2.1f, 0.25f, 0f, 1f, 0.5f, 0.3f);
        }

        /// <summary>Art room: one easel with a picture clipped to it.</summary>
        static void Easel(Kit k, float x, float yaw, Color picture)
        {
            // Legs: two at the back (rear, splayed sideways), one at the front.
            var rot = Quaternion.Euler(0f, yaw, 0f);
            for (int side = -1; side <= 1; side += 2)
            {
                // The leg offset is turned by the easel's yaw, then only x is shifted, so every
                // easel stays centred on z = 0 along the strip.
                var o = rot * new Vector3(side * 0.3f, 0f, 0.1f);
                k.Cube(Wood, x + o.x, 0.75f, o.z, 0.05f, 1.5f, 0.05f, rx: -8f, ry: yaw,
                    rz: side * -6f);
            }
            var front = rot * new Vector3(0f, 0f, -0.35f);
            k.Cube(Wood, x + front.x, 0.7f, front.z, 0.05f, 1.4f, 0.05f, rx: 20f, ry: yaw);
            // A top bar, an easel back (tilted back), and the drawing clipped on it.
            var back = rot * new Vector3(0f, 0f, 0.15f);
            k.Cube(Wood, x + back.x, 0.75f, back.z, 0.7f, 0.05f, 0.08f, ry: yaw);
            k.Cube(Paper, x + back.x, 1.1f, back.z, 0.65f, 0.65f, 0.03f, rx: -8f, ry: yaw);
            // Scaling the back offset by 1.15 moves the picture a little further along the same
            // direction as the paper (z 0.15 becomes 0.1725), so it stays ahead of the paper
            // whatever the yaw.
            k.Cube(picture, x + back.x * 1.15f, 1.15f, back.z * 1.15f, 0.35f, 0.25f, 0.01f,
                rx: -8f, ry: yaw);
        }

        /// <summary>Art: three easels on a strip, turned slightly towards the middle,
        /// with paint pots in front.</summary>
        static void Easels(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.03f, -0.6f, 3.2f, 0.06f, 0.1f); // the strip the easels stand on
            Easel(k, -1.2f, yaw: 15f, new Color(0.3f, 0.6f, 0.95f));
            Easel(k, 0f, yaw: 0f, new Color(1f, 0.6f, 0.2f));
            Easel(k, 1.2f, yaw: -15f, new Color(0.45f, 0.8f, 0.4f));
            // Four paint pots, every second rainbow colour.
            for (int i = 0; i < 4; i++)
                k.Cyl(Rainbow[i * 2], -0.4f + i * 0.25f, 0.08f, 0.6f, 0.12f, 0.05f, 0.12f);
        }

        /// <summary>Music prize: a wind chime whose tubes bob gently.</summary>
        /// <param name="parent">The hall's root: the tubes HANG from it, so they bob.</param>
        static void Chime(Kit k, Transform parent, GreyboxPalette palette)
        {
            // A frame of two uprights and a crossbar.
            for (int side = -1; side <= 1; side += 2)
                k.Solid(PrimitiveType.Cube, Wood, side * 0.8f, 1.1f, 0f, 0.1f, 2.2f, 0.1f);
            k.Cube(Wood, 0f, 2.2f, 0f, 1.8f, 0.1f, 0.12f);
            // Seven tubes, each shorter than the last, all hanging from the same height.
            // The tubes bob gently without turning (Spinner).
            var tubes = Shapes.Group("Tubes", parent, new Vector3(0f, 2.15f, 0f));
            var bob = tubes.AddComponent<Spinner>();
            // A zero rate keeps the tubes from turning, so the Spinner only bobs them.
            bob.degreesPerSecond = Vector3.zero;
            bob.bobAmplitude = 0.02f;
            bob.bobSpeed = 1.3f;
            var kit = new Kit(tubes.transform, palette);
            for (int i = 0; i < 7; i++)
            {
                float length = 0.9f - i * 0.08f;
                kit.Cyl(palette.Get(Color.Lerp(Metal, Rainbow[i], 0.35f), false),
                    -0.6f + i * 0.2f, -0.1f - length / 2f, 0f, 0.07f, length / 2f, 0.07f);
            }
        }

        /// <summary>Music prize: three music stands.</summary>
        static void MusicStands(Kit k)
        {
            for (int i = 0; i < 3; i++)
            {
                float x = -1f + i * 1f;
                k.Solid(PrimitiveType.Cylinder, Dark, x, 0.55f, 0f, 0.05f, 0.55f, 0.05f);
                for (int leg = 0; leg < 3; leg++)
                {
                    float a = leg * 120f;
                    // Legs are spaced 120 degrees apart. The 0.2 offset is half of the 0.4 leg
                    // length, so each leg reaches from the post outwards.
                    var o = Quaternion.Euler(0f, a, 0f) * new Vector3(0f, 0f, 0.2f);
                    k.Cube(Dark, x + o.x, 0.05f, o.z, 0.03f, 0.03f, 0.4f, ry: a);
                }
                k.Cube(Dark, x, 1.15f, 0.05f, 0.5f, 0.35f, 0.02f, rx: -20f);
                k.Cube(Paper, x, 1.16f, 0.065f, 0.4f, 0.28f, 0.005f, rx: -20f);
                // Each line is 0.05 higher and 0.018 further back than the one before, which
                // follows the -20 degree tilt of the page.
                for (int line = 0; line < 4; line++)
                    k.Cube(Dark, x, 1.07f + line * 0.05f, 0.075f - line * 0.018f,
                        0.36f, 0.006f, 0.004f, rx: -20f);
            }
        }

        /// <summary>Music: a stage with a step, a curtained backdrop and a rail of
        /// coloured lights.</summary>
        static void Stage(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.3f, 0f, 5f, 0.6f, 3f);
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.15f, 1.8f, 1.6f, 0.3f, 0.6f); // the step
            // A backdrop wall with curtain stripes.
            k.Solid(PrimitiveType.Cube, new Color(0.55f, 0.15f, 0.2f), 0f, 1.9f, -1.4f, 5f, 2.6f, 0.2f);
            // Nine stripes run from x -2.2 to 2.2. At z -1.27 they sit just in front of the
            // backdrop's front face at -1.3.
            for (int i = 0; i < 9; i++)
                k.Cube(new Color(0.7f, 0.18f, 0.25f), -2.2f + i * 0.55f, 1.9f, -1.27f,
                    0.3f, 2.5f, 0.06f); // curtain stripes
            k.Cube(Dark, 0f, 3.3f, -1.3f, 5.2f, 0.2f, 0.4f, 0f); // the rail the lights hang from
            // This uses Rainbow[0] to Rainbow[5]. The lights run from x -2 to 2 in steps of 0.8,
            // under the rail.
            for (int i = 0; i < 6; i++)
                k.Sphere(palette.Get(Rainbow[i], true), -2f + i * 0.8f, 3.15f, -1.05f,
                    0.22f, 0.22f, 0.22f);
            // Two posts at the sides of the backdrop.
            for (int side = -1; side <= 1; side += 2)
                k.Solid(PrimitiveType.Cylinder, Dark, side * 2.4f, 1.8f, -1.3f, 0.15f, 1.8f, 0.15f);
        }

        /// <summary>Library: a little tea table with a kettle, four plates of cake, and
        /// four seats around it.</summary>
        static void TeaTable(Kit k)
        {
            k.Solid(PrimitiveType.Cylinder, Paper, 0f, 0.72f, 0f, 1.2f, 0.03f, 1.2f); // cloth top
            k.Cyl(Dark, 0f, 0.36f, 0f, 0.1f, 0.36f, 0.1f); // pedestal
            k.Cyl(Dark, 0f, 0.03f, 0f, 0.6f, 0.03f, 0.6f);
            // Kettle with its spout, plates of cake, and seats around the table.
            k.Sphere(new Color(0.3f, 0.45f, 0.85f), 0f, 0.86f, 0f, 0.26f, 0.22f, 0.26f);
            k.Cube(new Color(0.3f, 0.45f, 0.85f), 0.17f, 0.9f, 0f, 0.14f, 0.04f, 0.04f, rz: 30f);
            for (int i = 0; i < 4; i++)
            {
                // The plates sit at 45, 135, 225 and 315 degrees, radius 0.42. The seats use the
                // same angles at radius 1, so each seat faces its plate.
                float a = (i * 90f + 45f) * Mathf.Deg2Rad;
                float x = Mathf.Cos(a) * 0.42f, z = Mathf.Sin(a) * 0.42f;
                k.Cyl(Color.white, x, 0.75f, z, 0.18f, 0.008f, 0.18f); // plate
                k.Cyl(new Color(0.95f, 0.75f, 0.8f), x, 0.79f, z, 0.1f, 0.04f, 0.1f); // slice
                var bookPos = new Vector3(Mathf.Cos(a) * 1f, 0f, Mathf.Sin(a) * 1f);
                k.Solid(PrimitiveType.Cylinder, Wood, bookPos.x, 0.25f, bookPos.z, 0.45f, 0.25f, 0.45f);
            }
        }

        /// <summary>Library: a slate board with three greeting words.</summary>
        static void WordBoard(Kit k, Transform parent, Font font, Func<string, string> text)
        {
            for (int side = -1; side <= 1; side += 2)
                k.Solid(PrimitiveType.Cube, Wood, side * 0.75f, 0.8f, 0f, 0.08f, 1.6f, 0.3f, ry: side * 15f);
            k.Cube(Wood, 0f, 1.2f, 0f, 1.4f, 0.9f, 0.06f);
            k.Cube(new Color(0.15f, 0.3f, 0.22f), 0f, 1.2f, 0.035f, 1.3f, 0.8f, 0.01f); // slate
            // All three labels share z 0.045, just in front of the slate, and step down the board
            // from y 1.42.
            Shapes.Label(text("town.label.hello"), parent, new Vector3(0f, 1.42f, 0.045f), 0.22f, Color.white, true, font);
            Shapes.Label(text("town.label.hola"), parent, new Vector3(0f, 1.15f, 0.045f), 0.14f, new Color(1f, 0.85f, 0.4f), true, font);
            Shapes.Label(text("town.label.thank_you"), parent, new Vector3(0f, 0.95f, 0.045f), 0.14f, new Color(0.6f, 0.85f, 1f), true, font);
        }

        /// <summary>Four house number plates on posts: 12, 14, 16 and 18.</summary>
        static void HouseNumbers(Transform parent, GreyboxPalette palette, Font font)
        {
            var numbers = new[] { "12", "14", "16", "18" };
            var colours = new[]
            {
                new Color(0.25f, 0.45f, 0.85f), new Color(0.9f, 0.4f, 0.3f),
                new Color(0.3f, 0.7f, 0.45f), new Color(0.95f, 0.7f, 0.2f)
            };
            // numbers and colours are indexed together, so the two arrays must stay the same
            // length.
            for (int i = 0; i < numbers.Length; i++)
            {
                // The posts are 3 apart at x -4.5, -1.5, 1.5 and 4.5, centred on the parent. Each
                // group is named after its number, so the names differ.
                var root = Shapes.Group("Number" + numbers[i], parent,
                    new Vector3(-4.5f + i * 3f, 0f, 0f)).transform;
                var kit = new Kit(root, palette);
                kit.Solid(PrimitiveType.Cylinder, Dark, 0f, 0.5f, 0f, 0.06f, 0.5f, 0.06f);
                kit.Cube(colours[i], 0f, 1.1f, 0f, 0.5f, 0.35f, 0.04f);
                kit.Cube(Paper, 0f, 1.1f, 0.022f, 0.42f, 0.27f, 0.005f);
                // The label is parented to the post's root, so its position is in the post's
                // frame, 0.03 in front of the plate.
                Shapes.Label(numbers[i], root, new Vector3(0f, 1.1f, 0.03f), 0.22f, colours[i],
                    true, font);
            }
        }

        /// <summary>Park: a big tree — spheres of leaves, pink fruit, and a bench.</summary>
        static void CalmTree(Kit k)
        {
            k.Solid(PrimitiveType.Cylinder, new Color(0.45f, 0.3f, 0.2f), 0f, 1.4f, 0f, 0.45f, 1.4f, 0.45f);
            k.Sphere(Leaves, 0f, 3.6f, 0f, 3.2f, 2.6f, 3.2f);
            k.Sphere(new Color(0.3f, 0.7f, 0.32f), 0.9f, 3.2f, 0.6f, 1.8f, 1.6f, 1.8f);
            k.Sphere(new Color(0.2f, 0.55f, 0.25f), -0.8f, 3.3f, -0.5f, 1.9f, 1.7f, 1.9f);
            for (int i = 0; i < 6; i++)
            {
                // The fruit sit every 60 degrees, 1.4 out, with alternate ones raised by 0.5.
                float a = i * 60f * Mathf.Deg2Rad;
                k.Sphere(new Color(1f, 0.6f, 0.75f),
                    Mathf.Cos(a) * 1.4f, 3.4f + (i % 2) * 0.5f, Mathf.Sin(a) * 1.4f,
                    0.25f, 0.25f, 0.25f);
            }
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.22f, 1.2f, 1.6f, 0.08f, 0.4f); // bench
        }
    }
}
