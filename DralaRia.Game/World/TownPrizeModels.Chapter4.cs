/*
 * Builds small prize models for the town out of primitive shapes placed through a Kit, one static
 * builder per model, each laying out fixed positions, sizes and colours around the model's origin.
 * BuildThirdRing maps a model key string to its builder and returns true once one has run; any
 * other key goes to BuildThirdRingChapter2, whose answer it returns. Builders that need more than
 * the Kit also take the parent transform, palette, font and a text lookup. Labels go through
 * Shapes.Label with a key such as town.label.welcome. Moving parts are built on a Shapes.Group
 * child that carries a Spinner, with a second Kit bound to that child so everything placed through
 * it turns together.
 */
using UnityEngine;

namespace DralaRia.Game.World
{
    public static partial class TownPrizeModels
    {
        private static void LunarModule(Kit k)
        {
            // Gold here is used only for the descent stage below; the upper cabin is Metal.
            var gold = new Color(0.95f, 0.75f, 0.25f);
            k.Solid(PrimitiveType.Cube, new Color(0.45f, 0.45f, 0.5f), 0, 0.1f, 0, 2.6f, 0.2f, 2.6f);
            k.Solid(PrimitiveType.Cube, gold, 0, 1.0f, 0, 1.2f, 0.7f, 1.2f);
            // The i and j loops each take only -1 and 1, giving the four corners (±0.85 for legs,
            // ±1.05 for foot pads).
            for (var i = -1; i <= 1; i += 2)
            {
                for (var j = -1; j <= 1; j += 2)
                {
                    // The trailing values flip sign with j and i, so each corner leg gets its own
                    // mirrored tilt rather than all four leaning the same way.
                    k.Cube(Metal, i * 0.85f, 0.6f, j * 0.85f, 0.06f, 0.95f, 0.06f, j * -25f, 0, i * 25f);
                    k.Cyl(Metal, i * 1.05f, 0.23f, j * 1.05f, 0.3f, 0.03f, 0.3f);
                }
            }

            k.Solid(PrimitiveType.Cube, Metal, 0, 1.75f, 0, 1.0f, 0.8f, 1.0f);
            k.Cube(Dark, 0, 1.85f, 0.51f, 0.32f, 0.26f, 0.02f);
            k.Cube(Metal, 0, 1.45f, 0.7f, 0.5f, 0.06f, 0.4f);
            // The communications dish on a short mast.
            k.Cyl(Paper, 0.3f, 2.3f, -0.2f, 0.4f, 0.03f, 0.4f, 30f);
            k.Cyl(Metal, 0.3f, 2.25f, -0.2f, 0.04f, 0.1f, 0.04f);
            k.Cyl(Metal, -1.0f, 0.95f, 0.9f, 0.03f, 0.75f, 0.03f);
            // Three flag stripes stepping down by 0.1: i=0 red at 1.6, i=1 Paper at 1.5, i=2 red
            // at 1.4, hung beside the mast at x -1.0.
            for (var i = 0; i < 3; i++)
            {
                k.Cube(i % 2 == 0 ? new Color(0.85f, 0.15f, 0.15f) : Paper,
                    -0.78f, 1.6f - i * 0.1f, 0.9f, 0.42f, 0.1f, 0.01f);
            }
        }

        private static void VegetableGarden(Kit k)
        {
            // Two beds at z -0.75 and +0.75; the sign of row also picks what grows in each bed.
            for (var row = -1; row <= 1; row += 2)
            {
                k.Solid(PrimitiveType.Cube, Wood, 0, 0.2f, row * 0.75f, 2.6f, 0.4f, 0.9f);
                k.Cube(new Color(0.4f, 0.27f, 0.18f), 0, 0.41f, row * 0.75f, 2.5f, 0.02f, 0.8f);
                for (var i = 0; i < 5; i++)
                {
                    // Five plants per bed at x = -1, -0.5, 0, 0.5, 1.
                    var x = -1f + i * 0.5f;
                    // The bed at negative z gets round leafy heads, the other gets stems with
                    // fruit.
                    if (row < 0)
                    {
                        k.Sphere(new Color(0.45f, 0.78f, 0.35f), x, 0.5f, row * 0.75f, 0.32f, 0.2f, 0.32f);
                    }
                    else
                    {
                        // A stem with leaves and a red fruit.
                        k.Cyl(Wood, x, 0.75f, row * 0.75f, 0.03f, 0.35f, 0.03f);
                        k.Sphere(Leaves, x, 0.7f, row * 0.75f, 0.24f, 0.4f, 0.24f);
                        // The fruit is nudged 0.08 right and 0.1 forward so it shows beside the
                        // leaf sphere instead of inside it.
                        k.Sphere(new Color(0.9f, 0.2f, 0.15f), x + 0.08f, 0.62f, row * 0.75f + 0.1f, 0.1f, 0.1f, 0.1f);
                    }
                }
            }

            // Stakes along both sides of the beds.
            for (var x = -1; x <= 1; x += 2)
            {
                for (var i = 0; i < 5; i++)
                {
                    // x takes -1 and 1, putting stakes at ±1.5; z runs -1.2 to 1.2 in 0.6 steps,
                    // so five per side and ten in all.
                    k.Cube(Paper, x * 1.5f, 0.3f, -1.2f + i * 0.6f, 0.05f, 0.6f, 0.05f);
                }
            }
            // A little watering can by the middle strip.
            k.Cyl(new Color(0.3f, 0.6f, 0.85f), 1f, 0.55f, 1.35f, 0.2f, 0.12f, 0.2f);
        }

        // The planetarium dome with a slowly turning constellation.
        private static void Planetarium(Kit k, Transform parent, GreyboxPalette palette, Font font,
            System.Func<string, string> text)
        {
            // The drum base and the dome below share the 4.6 footprint; the dark ring at 2.02 is
            // slightly wider (4.7) so it shows at the seam.
            k.Solid(PrimitiveType.Cylinder, new Color(0.3f, 0.35f, 0.6f), 0, 1f, 0, 4.6f, 1f, 4.6f);
            k.Sphere(Paper, 0, 2.0f, 0, 4.6f, 3.2f, 4.6f);
            k.Cyl(Dark, 0, 2.02f, 0, 4.7f, 0.06f, 4.7f);
            // Doorway, lintel, and the name sign.
            k.Cube(Dark, 0, 0.9f, 2.25f, 1.0f, 1.8f, 0.2f);
            k.Cube(new Color(0.3f, 0.35f, 0.6f), 0, 2.3f, 2.2f, 2.2f, 0.4f, 0.3f);
            Shapes.Label(text("town.label.planetarium"), parent, new Vector3(0, 2.3f, 2.36f),
                0.13f, Color.white, true, font);

            // A little spinning constellation under the dome.
            var spin = Shapes.Group("Stars", parent, new Vector3(0, 4.2f, 0));
            // A y rate of 12 turns the stars a tenth as fast as the record in RecordPlayer, which
            // uses 120.
            spin.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 12f, 0);
            // Kit on the spinning group, so the stars below are positioned relative to it and turn
            // with it instead of staying put with the dome.
            var sk = new Kit(spin.transform, palette);
            for (var i = 0; i < 5; i++)
            {
                // Stars sit 72 degrees apart on a 0.9 radius: i=0 lands at (0.9, 0, 0), i=1 at
                // about (0.28, 0.1, 0.86); odd i are raised 0.1, so the ring zigzags.
                var r = i * 72f * Mathf.Deg2Rad;
                sk.Sphere(palette.Get(new Color(1f, 0.9f, 0.4f), glow: true),
                    Mathf.Cos(r) * 0.9f, 0.1f * (i % 2), Mathf.Sin(r) * 0.9f, 0.22f, 0.22f, 0.22f);
            }
        }

        // The timeline wall: coloured bands along an axis, each with a small
        // item in front.
        private static void TimelineWall(Kit k, Transform parent, Font font,
            System.Func<string, string> text)
        {
            // Two posts at x -2.1 and +2.1, just inside the 4.2 wide card.
            for (var x = -1; x <= 1; x += 2)
            {
                k.Solid(PrimitiveType.Cube, Wood, x * 2.1f, 0.9f, 0, 0.12f, 1.8f, 0.12f);
            }

            k.Cube(Paper, 0, 1.2f, 0, 4.2f, 1.1f, 0.06f); // the wall card
            Shapes.Label(text("town.label.timeline"), parent, new Vector3(0, 1.6f, 0.04f),
                0.12f, Dark, true, font);
            // The axis sits at y 1.15, the same height as the ticks drawn in the loop below.
            k.Cube(Dark, 0, 1.15f, 0.035f, 4.0f, 0.04f, 0.01f); // timeline axis

            var bands = new[]
            {
                new Color(0.6f, 0.45f, 0.3f), new Color(0.95f, 0.8f, 0.4f),
                new Color(0.9f, 0.9f, 0.85f), new Color(0.45f, 0.5f, 0.6f),
                new Color(0.3f, 0.55f, 0.75f), new Color(0.35f, 0.35f, 0.38f),
            };
            // Six bands 0.667 apart: x = -1.67, -1.0, -0.34, 0.33, 1.0, 1.67, so their outer edges
            // stay within the 4.0 long axis.
            for (var i = 0; i < bands.Length; i++)
            {
                var x = -1.67f + i * 0.667f;
                k.Cube(bands[i], x, 0.95f, 0.035f, 0.62f, 0.32f, 0.01f); // band
                k.Sphere(Dark, x, 1.15f, 0.04f, 0.08f, 0.08f, 0.02f); // tick
            }
            // These six items reuse the band centres (-1.67 up to 1.67), one per band, each at
            // depth 0.045 so it sits in front of the band plane at 0.035.
            k.Cube(new Color(0.95f, 0.45f, 0.15f), -1.67f, 0.95f, 0.045f, 0.12f, 0.12f, 0.01f, 0, 0, 45f);
            k.Cube(new Color(0.75f, 0.55f, 0.25f), -1.0f, 0.92f, 0.045f, 0.18f, 0.18f, 0.01f, 0, 0, 45f);
            k.Cube(Paper, -0.33f, 0.95f, 0.045f, 0.06f, 0.24f, 0.01f);
            k.Cube(new Color(0.3f, 0.32f, 0.36f), 0.33f, 0.95f, 0.045f, 0.14f, 0.22f, 0.01f);
            k.Cube(Paper, 1.00f, 0.97f, 0.045f, 0.16f, 0.18f, 0.01f, 0, 0, 10f);
            k.Cyl(Dark, 1.67f, 0.95f, 0.045f, 0.2f, 0.005f, 0.2f, 90f);
        }

        // A world map board with stylised continents.
        private static void WorldMap(Kit k)
        {
            // Posts at ±2.2 frame the 4.5 wide board.
            for (var x = -1; x <= 1; x += 2)
            {
                k.Solid(PrimitiveType.Cube, Wood, x * 2.2f, 1.25f, 0, 0.14f, 2.5f, 0.14f);
            }

            // Depth layering keeps faces from overlapping: board at z 0, sea at 0.045, land at
            // 0.05, the dot at 0.06.
            k.Cube(Wood, 0, 1.55f, 0, 4.5f, 2.1f, 0.08f);
            k.Cube(new Color(0.3f, 0.6f, 0.9f), 0, 1.55f, 0.045f, 4.3f, 1.9f, 0.01f); // the sea
            var land = new Color(0.45f, 0.72f, 0.38f);
            var sand = new Color(0.85f, 0.75f, 0.5f);
            k.Cube(land, -1.35f, 2.0f, 0.05f, 0.9f, 0.7f, 0.01f, 0, 0, -10f); // north America
            k.Cube(land, -1.05f, 1.2f, 0.05f, 0.45f, 0.8f, 0.01f, 0, 0, 15f); // south America
            k.Cube(land, -0.05f, 2.15f, 0.05f, 0.45f, 0.35f, 0.01f); // Greenland tip
            k.Cube(sand, 0, 1.5f, 0.05f, 0.55f, 0.75f, 0.01f); // Africa
            k.Cube(land, 0.95f, 2.05f, 0.05f, 1.2f, 0.65f, 0.01f); // Eurasia
            k.Cube(sand, 1.55f, 1.0f, 0.05f, 0.5f, 0.35f, 0.01f); // Australia
            k.Cube(Paper, 0, 0.72f, 0.05f, 3.6f, 0.16f, 0.01f); // a stylised coast line
            k.Sphere(new Color(0.95f, 0.3f, 0.3f), -0.1f, 1.95f, 0.06f, 0.1f, 0.1f, 0.02f); // Iceland dot
        }

        /// <summary>
        /// A 10 by 5 grid of tiles 0.5 apart across and 0.48 up, pressed onto the front face of a
        /// 5.0 by 2.6 wall.
        /// </summary>
        private static void ColourMural(Kit k)
        {
            k.Solid(PrimitiveType.Cube, new Color(0.9f, 0.88f, 0.84f), 0, 1.3f, 0, 5.0f, 2.6f, 0.3f);
            for (var cx = 0; cx < 10; cx++)
            {
                for (var cy = 0; cy < 5; cy++)
                {
                    // x runs from -2.25 to 2.25 and y from 0.4 to 2.32, centring the ten columns
                    // on the wall.
                    var x = -2.25f + cx * 0.5f;
                    var y = 0.4f + cy * 0.48f;
                    Color color;
                    // Measured in grid cells from (6.5, 3.2): cell (6, 3) is 0.54 away and turns
                    // gold, (5, 2) is 1.92 away and does not. Rows 0 and 1 are at least 2.2 away,
                    // so the gold test never takes them.
                    if (new Vector2(cx - 6.5f, cy - 3.2f).magnitude < 1.6f)
                    {
                        color = new Color(1f, 0.8f, 0.2f); // the golden centre
                    }
                    else if (cy < 2)
                    {
                        // The bottom two rows alternate two blues in a checker by cell parity.
                        color = (cx + cy) % 2 == 0 ? new Color(0.2f, 0.5f, 0.9f) : new Color(0.3f, 0.75f, 0.9f);
                    }
                    else
                    {
                        // The remaining cells cycle through Bright by (cx * 3 + cy), so
                        // neighbouring cells get differing entries; the modulo keeps any Bright
                        // length in range.
                        color = Bright[(cx * 3 + cy) % Bright.Length];
                    }

                    k.Cube(color, x, y, 0.16f, 0.46f, 0.44f, 0.01f);
                }
            }

            // Paint pots along the front.
            for (var i = 0; i < 3; i++)
            {
                k.Cyl(Metal, -1.2f + i * 0.5f, 0.12f, 0.5f, 0.22f, 0.12f, 0.22f); // pot
                // Bright[i * 2] reads entries 0, 2 and 4, so Bright must hold at least five
                // colours.
                k.Cyl(Bright[i * 2], -1.2f + i * 0.5f, 0.245f, 0.5f, 0.2f, 0.01f, 0.2f); // paint
            }
        }

        private static void AudienceBenches(Kit k)
        {
            // Two rows of two benches: row 0 red at offset 0, row 1 blue 1.3 further back, with x
            // at ±0.85.
            for (var row = 0; row < 2; row++)
            {
                for (var x = -1; x <= 1; x += 2)
                {
                    Bench(k, x * 0.85f, -row * 1.3f, 1.5f,
                        row == 0 ? new Color(0.75f, 0.3f, 0.35f) : new Color(0.3f, 0.45f, 0.75f));
                }
            }
        }

        private static void RecordPlayer(Kit k, Transform parent, GreyboxPalette palette)
        {
            // A record player: a cabinet, lid, and a disc
            // turning under a tone arm.
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.4f, 0, 0.8f, 0.8f, 0.55f);
            k.Cube(new Color(0.5f, 0.3f, 0.18f), 0, 0.4f, 0.28f, 0.7f, 0.6f, 0.01f);
            k.Cube(new Color(0.85f, 0.2f, 0.2f), 0, 0.85f, 0, 0.7f, 0.1f, 0.5f); // lifted lid
            // The record group sits 0.08 left of the cabinet centre, leaving room on the right for
            // the tone arm.
            var spin = Shapes.Group("Record", parent, new Vector3(-0.08f, 0.91f, 0));
            spin.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 120f, 0);
            var sk = new Kit(spin.transform, palette);
            sk.Cyl(Dark, 0, 0, 0, 0.4f, 0.01f, 0.4f);
            sk.Cyl(new Color(1f, 0.8f, 0.25f), 0, 0.005f, 0, 0.12f, 0.01f, 0.12f); // paper centre label
            // A small Paper tab off-centre on the disc, so it sweeps round as the group turns.
            sk.Cube(Paper, 0.1f, 0.012f, 0, 0.06f, 0.004f, 0.02f);
            // The tone arm, reaching across from the right.
            k.Cube(Metal, 0.22f, 0.94f, 0.05f, 0.03f, 0.03f, 0.3f, 0, 20f, 0f);
            k.Cyl(new Color(1f, 0.8f, 0.25f), 0.25f, 1.05f, -0.15f, 0.05f, 0.15f, 0.05f); // its arch
            // The horn is built on the outer Kit, so it stays still while the record spins.
            k.Cyl(new Color(1f, 0.8f, 0.25f), 0.25f, 1.3f, -0.05f, 0.4f, 0.12f, 0.4f, 60f, 0f); // speaker horn
        }

        private static void WelcomeSign(Kit k, Transform parent, Font font, System.Func<string, string> text)
        {
            // Two posts at ±1.3 hold up the 2.9 wide banner.
            for (var x = -1; x <= 1; x += 2)
            {
                k.Solid(PrimitiveType.Cube, Wood, x * 1.3f, 1.2f, 0, 0.14f, 2.4f, 0.14f);
            }

            k.Cube(new Color(0.15f, 0.3f, 0.6f), 0, 2.0f, 0, 2.9f, 0.8f, 0.08f); // the banner
            // The Paper face is slightly smaller and 0.09 deep against the banner's 0.08, so a
            // blue border stays visible round it.
            k.Cube(Paper, 0, 2.0f, 0, 2.8f, 0.7f, 0.09f);
            Shapes.Label(text("town.label.welcome"), parent, new Vector3(0, 2.05f, 0.05f),
                0.2f, new Color(0.85f, 0.15f, 0.2f), true, font);
            Shapes.Label(text("town.label.hola"), parent, new Vector3(0, 1.78f, 0.05f),
                0.1f, new Color(0.15f, 0.3f, 0.6f), true, font);
            // Seven diamonds 0.4 apart from x -1.2 to 1.2; i % Bright.Length repeats colours if
            // Bright is shorter than seven.
            for (var i = 0; i < 7; i++)
            {
                k.Cube(Bright[i % Bright.Length], -1.2f + i * 0.4f, 2.5f, 0, 0.2f, 0.2f, 0.02f, 0, 0, 45f);
            }
        }

        // The memory palace: a colonnaded hall over plinths bearing treasures.
        private static void MemoryPalace(Kit k, Transform parent, GreyboxPalette palette, Font font,
            System.Func<string, string> text)
        {
            var plaster = new Color(0.94f, 0.92f, 0.88f);
            k.Solid(PrimitiveType.Cube, new Color(0.75f, 0.72f, 0.68f), 0, 0.15f, 0, 3.6f, 0.3f, 3.2f);
            // Four columns at the corners.
            for (var i = -1; i <= 1; i += 2)
            {
                for (var j = -1; j <= 1; j += 2)
                {
                    // Columns at (±1.5, ±1.3), inside the 3.6 by 3.2 floor slab.
                    k.Solid(PrimitiveType.Cylinder, plaster, i * 1.5f, 1.45f, j * 1.3f, 0.3f, 1.15f, 0.3f);
                }
            }

            k.Cube(plaster, 0, 2.7f, 0, 3.6f, 0.20f, 3.2f); // main roof slab
            for (var j = -1; j <= 1; j += 2)
            {
                // Rails at z ±1.55 with 0.1 depth reach the 1.6 edge of the 3.2 deep roof slab.
                k.Cube(plaster, 0, 2.95f, j * 1.55f, 3.6f, 0.4f, 0.1f); // side rails
            }

            k.Cube(plaster, 0, 3.05f, 0, 2.6f, 0.08f, 3.0f); // centre band
            k.Cube(new Color(0.75f, 0.3f, 0.3f), 0, 3.2f, 0, 1.9f, 0.08f, 3.0f); // the red strip on top

            // The title over the entrance.
            Shapes.Label(text("town.label.memory_palace"), parent, new Vector3(0, 2.95f, 1.62f),
                0.09f, Dark, true, font);

            // Five plinths around the floor, each bearing a treasure.
            var treasure = new[]
            {
                new Color(1f, 0.8f, 0.25f), new Color(0.3f, 0.6f, 0.95f),
                new Color(0.9f, 0.3f, 0.3f), new Color(0.35f, 0.75f, 0.4f),
                new Color(0.6f, 0.4f, 0.85f),
            };
            for (var i = 0; i < 5; i++)
            {
                // Plinths at x -1 to 1 in 0.5 steps, with z alternating -0.4 and +0.4 so they form
                // a zigzag.
                var x = -1f + i * 0.5f;
                var z = i % 2 == 0 ? -0.4f : 0.4f;
                k.Cube(plaster, x, 0.6f, z, 0.3f, 0.6f, 0.3f); // the plinth
                // Even i (0, 2, 4: gold, red, purple) get glowing spheres; odd i (blue, green) get
                // cubes turned 45 degrees.
                if (i % 2 == 0)
                {
                    k.Sphere(palette.Get(treasure[i], glow: true), x, 1.05f, z, 0.24f, 0.24f, 0.24f);
                }
                else
                {
                    k.Cube(treasure[i], x, 1.03f, z, 0.22f, 0.22f, 0.22f, 0, 45f, 0f);
                }
            }
        }

        // The mended bench with a basket of vegetables beside it.
        private static void MendedBench(Kit k)
        {
            Bench(k, 0, 0, 1.8f, new Color(0.35f, 0.65f, 0.45f));
            // A Paper strip tilted -8 along the bench.
            k.Cube(Paper, 0, 0.82f, -0.205f, 1.7f, 0.05f, 0.01f, -8f);
            for (var i = -1; i <= 1; i += 2)
            {
                // Two discs side by side above a square turned 45 degrees form a heart on the
                // strip.
                k.Sphere(new Color(0.9f, 0.3f, 0.4f), i * 0.06f, 0.88f, -0.2f, 0.13f, 0.13f, 0.02f);
            }

            k.Cube(new Color(0.9f, 0.3f, 0.4f), 0, 0.82f, -0.2f, 0.13f, 0.13f, 0.02f, 0, 0, 45f);
            // A basket of vegetables in the bright palette.
            k.Cyl(new Color(0.75f, 0.4f, 0.25f), 1.15f, 0.2f, 0, 0.36f, 0.2f, 0.36f); // the basket
            for (var i = 0; i < 5; i++)
            {
                // Five vegetables 72 degrees apart on a 0.1 radius around the basket centre at x
                // 1.15, using Bright[0] to Bright[4].
                var r = i * 72f * Mathf.Deg2Rad;
                k.Sphere(Bright[i], 1.15f + Mathf.Cos(r) * 0.1f, 0.48f, Mathf.Sin(r) * 0.1f, 0.14f, 0.14f, 0.14f);
            }

            // A flattened leafy sphere slightly lower than the vegetables, filling the basket.
            k.Sphere(Leaves, 1.15f, 0.42f, 0, 0.3f, 0.12f, 0.3f);
        }

        private static bool BuildThirdRing(string model, Kit k, GreyboxPalette palette)
        {
            // Keys match exactly; anything unlisted, including null, drops to the default branch.
            switch (model)
            {
                case "speaker_podium":
                    SpeakerPodium(k);
                    return true;
                case "market_awning":
                    MarketAwning(k);
                    return true;
                case "big_parasol":
                    BigParasol(k);
                    return true;
                case "robot_grid":
                    RobotGrid(k, palette);
                    return true;
                case "idea_box":
                    IdeaBox(k, palette);
                    return true;
                case "litter_bins":
                    LitterBins(k);
                    return true;
                case "news_kiosk":
                    NewsKiosk(k);
                    return true;
                case "safety_poster":
                    SafetyPoster(k);
                    return true;
                case "wooden_hut":
                    WoodenHut(k);
                    return true;
                case "chess_tables":
                    ChessTables(k);
                    return true;
                case "fruit_tree":
                    FruitTree(k);
                    return true;
                case "wash_basins":
                    WashBasins(k);
                    return true;
                case "football_goals":
                    FootballGoals(k);
                    return true;
                case "basketball_hoop":
                    BasketballHoop(k);
                    return true;
                case "recycling_bins":
                    RecyclingBins(k);
                    return true;
                case "battery_bin":
                    BatteryBin(k);
                    return true;
                case "zebra_crossing":
                    ZebraCrossing(k);
                    return true;
                case "shielded_lamps":
                    ShieldedLamps(k, palette);
                    return true;
                case "sky_loungers":
                    SkyLoungers(k);
                    return true;
                case "shadow_screen":
                    ShadowScreen(k, palette);
                    return true;
                default:
                    // The result here comes from the next lookup, so an unknown key can still
                    // return true there.
                    return BuildThirdRingChapter2(model, k, palette);
            }
        }

        // A wooden stage with a velvet carpet, a step, and a lectern with a
        // gold plaque.
        private static void SpeakerPodium(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.15f, 0, 2.2f, 0.3f, 1.6f);
            k.Cube(Velvet, 0, 0.305f, 0, 2f, 0.01f, 1.4f);
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.075f, 1f, 1f, 0.15f, 0.4f);
            // Lerping 20% toward black gives a darker wood for the lectern and its sloped top.
            k.Solid(PrimitiveType.Cube, Color.Lerp(Wood, Color.black, 0.2f), 0, 0.8f, -0.3f, 0.6f, 1f, 0.4f);
            k.Cube(Color.Lerp(Wood, Color.black, 0.2f), 0, 1.33f, -0.24f, 0.7f, 0.06f, 0.5f, -15f, 0);
            // The gold plaque at z -0.095 sits just in front of the lectern's front face at -0.1.
            k.Cube(new Color(1f, 0.78f, 0.3f), 0, 0.95f, -0.095f, 0.2f, 0.2f, 0.01f);
        }

        // Greengrocer: the striped awning with four fruit boxes under it.
        private static void MarketAwning(Kit k)
        {
            var red = new Color(0.85f, 0.2f, 0.2f);
            for (var i = 0; i < 4; i++)
            {
                // i % 2 picks the x side (±1.15) and i < 2 picks the z side (±0.55): i=0 (-1.15,
                // -0.55), 1 (1.15, -0.55), 2 (-1.15, 0.55), 3 (1.15, 0.55).
                k.Solid(PrimitiveType.Cylinder, Wood, (i % 2 == 0 ? -1 : 1) * 1.15f, 1.1f, i < 2 ? -0.55f : 0.55f, 0.08f, 1.1f, 0.08f);
            }

            for (var s = 0; s < 8; s++)
            {
                // Eight 0.3 wide stripes from x -1.05 to 1.05 alternate red and Paper, covering
                // 2.4 across.
                k.Cube(s % 2 == 0 ? red : Paper, -1.05f + s * 0.3f, 2.25f, 0.1f, 0.3f, 0.04f, 1.6f, -12f, 0, 0);
            }

            k.Solid(PrimitiveType.Cube, Wood, 0, 0.45f, 0, 2.2f, 0.9f, 0.9f);
            var fruits = new[] { new Color(1f, 0.85f, 0.2f), new Color(0.9f, 0.25f, 0.2f), new Color(1f, 0.6f, 0.15f), new Color(0.45f, 0.75f, 0.3f) };
            for (var b = 0; b < 4; b++)
            {
                // Four boxes 0.52 apart at x = -0.78, -0.26, 0.26, 0.78, each filled with the
                // fruit colour of the same index.
                var x = -0.78f + b * 0.52f;
                k.Cube(Color.Lerp(Wood, Color.white, 0.2f), x, 0.98f, 0.1f, 0.44f, 0.16f, 0.5f);
                for (var f = 0; f < 4; f++)
                {
                    // Integer f / 2 runs first, so fruit lands in a 2 by 2 grid: f=0 at (x-0.1,
                    // -0.03), f=1 at (x+0.1, -0.03), f=2 at (x-0.1, 0.21), f=3 at (x+0.1, 0.21).
                    k.Sphere(fruits[b], x - 0.1f + f % 2 * 0.2f, 1.08f, -0.03f + f / 2 * 0.24f, 0.16f, 0.15f, 0.16f);
                }
            }
        }

        // A tall yellow parasol over a table and stools.
        private static void BigParasol(Kit k)
        {
            var yellow = new Color(1f, 0.85f, 0.25f);
            k.Solid(PrimitiveType.Cylinder, Metal, 0, 1.2f, 0, 0.07f, 1.2f, 0.07f);
            k.Cyl(yellow, 0, 2.3f, 0, 3, 0.06f, 3);
            k.Cyl(Paper, 0, 2.38f, 0, 1.6f, 0.06f, 1.6f, 0, 0, 0);
            k.Sphere(yellow, 0, 2.46f, 0, 0.3f, 0.12f, 0.3f);
            k.Solid(PrimitiveType.Cylinder, Paper, 0, 0.72f, 0, 0.9f, 0.03f, 0.9f);
            k.Cube(Metal, 0, 0.35f, 0, 0.1f, 0.7f, 0.1f);
            // Two stools at x ±0.85, shifted 0.1 in z.
            for (var x = -1; x <= 1; x += 2)
            {
                k.Solid(PrimitiveType.Cylinder, Wood, x * 0.85f, 0.23f, 0.1f, 0.4f, 0.23f, 0.4f);
            }
        }

        // A 6x6 chequered floor with a green start tile, a red end tile,
        // and a little robot with glowing eyes on the start tile.
        private static void RobotGrid(Kit k, GreyboxPalette palette)
        {
            for (var gy = 0; gy < 36; gy++)
            {
                // gy % 6 is the column and integer gy / 6 the row; (c - 2.5) * 0.5 gives -1.25 to
                // 1.25. The value called y is passed as the z position.
                var x = (gy % 6 - 2.5f) * 0.5f;
                var y = (gy / 6 - 2.5f) * 0.5f;
                var color = (gy % 6 + gy / 6) % 2 == 0 ? new Color(0.88f, 0.92f, 0.96f) : new Color(0.55f, 0.75f, 0.9f);
                // gy 0 is the corner at (-1.25, -1.25), the start tile, and gy 35 the opposite
                // corner (1.25, 1.25), the end tile; both overwrite the checker colour.
                if (gy == 0)
                {
                    color = new Color(0.35f, 0.75f, 0.4f);
                }

                if (gy == 35)
                {
                    color = new Color(0.92f, 0.3f, 0.3f);
                }

                k.Cube(color, x, 0.02f, y, 0.47f, 0.04f, 0.47f);
            }

            // The same -1.25 for x and z puts the robot on the start tile.
            var robot = -1.25f;
            k.Cube(new Color(0.45f, 0.85f, 0.75f), robot, 0.16f, robot, 0.24f, 0.2f, 0.2f);
            k.Cube(Metal, robot, 0.33f, robot, 0.18f, 0.14f, 0.16f);
            for (var side = -1; side <= 1; side += 2)
            {
                // Eyes at ±0.045 and z offset 0.081, just past the head's front face at 0.08 given
                // its 0.16 depth.
                k.Cube(palette.Get(new Color(0.4f, 0.85f, 1f), glow: true), robot + side * 0.045f, 0.34f, robot + 0.081f, 0.04f, 0.04f, 0.004f);
            }
        }

        // A yellow idea box on a post, with a slot, a lid, and a glowing bulb
        // on top.
        private static void IdeaBox(Kit k, GreyboxPalette palette)
        {
            var gold = new Color(1f, 0.82f, 0.2f);
            k.Solid(PrimitiveType.Cylinder, Dark, 0, 0.5f, 0, 0.1f, 0.5f, 0.1f);
            k.Solid(PrimitiveType.Cube, gold, 0, 1.25f, 0, 0.6f, 0.5f, 0.4f);
            // The slot at z 0.201 sits just in front of the box's front face at 0.2.
            k.Cube(Dark, 0, 1.38f, 0.201f, 0.36f, 0.04f, 0.01f);
            // The lid is a darker gold and slightly larger than the box, so it overhangs on every
            // side.
            k.Cube(Color.Lerp(gold, Color.black, 0.25f), 0, 1.52f, 0, 0.64f, 0.04f, 0.44f);
            k.Sphere(palette.Get(new Color(1f, 0.95f, 0.6f), glow: true), 0, 1.7f, 0, 0.22f, 0.26f, 0.22f);
            k.Cyl(Metal, 0, 1.57f, 0, 0.1f, 0.03f, 0.1f);
        }

        // Three green bins under a rail between two posts.
        private static void LitterBins(Kit k)
        {
            var green = new Color(0.25f, 0.5f, 0.3f);
            k.Cube(Dark, 0, 0.95f, 0, 2f, 0.05f, 0.05f);
            for (var side = -1; side <= 1; side += 2)
            {
                k.Solid(PrimitiveType.Cylinder, Dark, side * 1f, 0.5f, 0, 0.06f, 0.5f, 0.06f);
            }

            // i runs -1, 0, 1, so the three bins sit at x -0.62, 0 and 0.62 between the posts at
            // ±1.
            for (var i = -1; i <= 1; i++)
            {
                k.Solid(PrimitiveType.Cylinder, green, i * 0.62f, 0.45f, 0.05f, 0.5f, 0.4f, 0.5f);
                k.Cyl(Color.Lerp(green, Color.black, 0.3f), i * 0.62f, 0.86f, 0.05f, 0.52f, 0.02f, 0.52f);
            }
        }

        // A green news kiosk with a window and newspapers on its counter.
        private static void NewsKiosk(Kit k)
        {
            var green = new Color(0.2f, 0.45f, 0.35f);
            // The body is centred at z -0.2 with 1.4 depth, so its front is at 0.5; the window at
            // 0.505 sits just in front of that.
            k.Solid(PrimitiveType.Cube, green, 0, 1.1f, -0.2f, 1.8f, 2.2f, 1.4f);
            k.Cube(Color.Lerp(green, Color.black, 0.3f), 0, 2.3f, 0, 2.2f, 0.12f, 2f);
            k.Cube(Color.Lerp(green, Color.black, 0.3f), 0, 2.5f, 0, 1.2f, 0.3f, 1.2f);
            k.Cube(new Color(0.75f, 0.85f, 0.9f), 0, 1.5f, 0.505f, 1.4f, 0.6f, 0.02f);
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.5f, 0.75f, 1.8f, 1f, 0.5f);
            for (var p = 0; p < 5; p++)
            {
                // The counter top is at y 1.0, so papers 0.08 tall centred at 1.04 rest on it;
                // five of them, 0.33 apart from x -0.66 to 0.66.
                k.Cube(Paper, -0.66f + p * 0.33f, 1.04f, 0.75f, 0.26f, 0.08f, 0.34f);
                // The dark strip at 1.085 sits just above each paper's top at 1.08.
                k.Cube(Dark, -0.66f + p * 0.33f, 1.085f, 0.68f, 0.2f, 0.004f, 0.06f);
            }
        }
    }
}
