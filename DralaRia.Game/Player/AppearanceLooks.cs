/*
 * Builds a character's hair, glasses and neckwear by adding simple shapes under a given transform,
 * picking the pieces from a style string. Hair first tries a ready model through ModelKit.Place
 * when no hat is worn and a palette is given. If that is skipped or returns null, it lays a cap
 * sphere and then adds the style's own pieces. The underHat flag drops or lowers pieces that would
 * show through a hat. Glasses draw each lens rim with Outline, then a temple bar per side and one
 * bridge. Neckwear takes its colours from the palette and places pieces around the neck transform.
 */
using System.Collections.Generic;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Player;

/// <summary>The hair, glasses and neckwear looks, each built from simple shapes.</summary>
public static class AppearanceLooks
{
    /// <summary>
    /// Null, empty and "none" add nothing. Every other string, including unknown ones, reaches the
    /// primitive build unless the model path succeeds.
    /// </summary>
    public static void Hair(string? style, Transform anchor, Material hair, bool underHat, GreyboxPalette? palette = null)
    {
        if (string.IsNullOrEmpty(style) || style == "none")
        {
            return;
        }
        // A null result from Place falls through to the primitive build below. So a style with no
        // model still gets shapes instead of a bare head.
        if (!underHat && palette is not null)
        {
            var placed = ModelKit.Place($"hair_{style}", anchor, palette, new Dictionary<string, Material> { ["hair"] = hair });
            if (placed is not null)
            {
                return;
            }
        }
        // A plain cap for the short styles.
        if (style is "buzz" or "undercut")
        {
            // Buzz and undercut get this lower, flatter cap whether or not a hat is worn.
            Shapes.Visual(PrimitiveType.Sphere, "HairCap", anchor, new Vector3(0f, 0.08f, -0.05f), new Vector3(0.645f, 0.52f, 0.665f), hair);
        }
        else if (style != "mohawk")
        {
            // Every other style except mohawk gets this cap, including styles that match no case
            // below. Under a hat it sits lower and flatter (height 0.05 instead of 0.11) so it
            // stays inside the hat. Mohawk gets no cap, so its crest rises from the bare head.
            Shapes.Visual(PrimitiveType.Sphere, "HairCap", anchor, new Vector3(0f, underHat ? 0.05f : 0.11f, -0.06f), underHat ? new Vector3(0.665f, 0.5f, 0.69f) : new Vector3(0.67f, 0.58f, 0.7f), hair);
        }

        // Styles with no underHat check (curly, long, ponytail, fringe, slick, twists, braids and
        // the surfer locks) still show their pieces under a hat. An unknown style matches no case
        // and keeps only the cap.
        switch (style)
        {
            case "spiky":
                if (!underHat)
                {
                    for (var i = 0; i < 7; i++)
                    {
                        // For i from 0 to 6, roll runs -66, -44, … 66, a fan that is symmetric
                        // about the middle spike. Pitch alternates between -25 and -5 degrees. The
                        // spike's position is the same rotation applied to an upward offset, so
                        // each capsule points out along its own axis.
                        var roll = (i - 3) * 22f;
                        var rot = Quaternion.Euler(-25f + (i % 2) * 20f, 0f, -roll);
                        Shapes.Visual(PrimitiveType.Capsule, "Spike", anchor,
                            rot * new Vector3(0f, 0.33f, 0f) + new Vector3(0f, 0f, -0.04f),
                            new Vector3(0.1f, 0.11f, 0.1f), hair, rot);
                    }
                }
                break;
            case "curly":
                for (var i = 0; i < 12; i++)
                {
                    var ring = i * 30f;
                    var tilt = i % 2 == 0 ? -35f : -65f;
                    var dir = Quaternion.Euler(tilt, ring + 90f, 0f) * Vector3.forward;
                    // Directions are spread every 30 degrees around the head. Any that lean toward
                    // the face (z above 0.45) are turned 180 degrees about the vertical, which
                    // moves those curls to the back and keeps the forehead clear.
                    if (dir.z > 0.45f) dir = Quaternion.Euler(0f, 180f, 0f) * dir;
                    Shapes.Visual(PrimitiveType.Sphere, "Curl", anchor, dir * 0.3f + new Vector3(0f, 0.04f, -0.02f),
                        Vector3.one * 0.19f, hair);
                }
                break;
            case "long":
                Shapes.Visual(PrimitiveType.Sphere, "HairBack", anchor, new Vector3(0f, -0.14f, -0.17f), new Vector3(0.62f, 0.66f, 0.34f), hair);
                // Side runs -1 then 1, mirroring each piece left and right. The same loop shape is
                // used for every paired piece below.
                for (var side = -1; side <= 1; side += 2)
                    Shapes.Visual(PrimitiveType.Capsule, "Lock", anchor, new Vector3(side * 0.27f, -0.12f, -0.02f), new Vector3(0.14f, 0.2f, 0.14f), hair);
                break;
            case "ponytail":
                Shapes.Visual(PrimitiveType.Sphere, "TailKnot", anchor, new Vector3(0f, 0.12f, -0.33f), Vector3.one * 0.15f, hair);
                Shapes.Visual(PrimitiveType.Capsule, "Tail", anchor, new Vector3(0f, -0.06f, -0.4f), new Vector3(0.14f, 0.18f, 0.14f), hair, Quaternion.Euler(-15f, 0f, 0f));
                break;
            case "buns":
                if (underHat) break;
                for (var side = -1; side <= 1; side += 2)
                    Shapes.Visual(PrimitiveType.Sphere, "Bun", anchor, new Vector3(side * 0.2f, 0.27f, -0.06f), Vector3.one * 0.2f, hair);
                break;
            case "mohawk":
                if (underHat) break;
                for (var i = 0; i < 6; i++)
                {
                    // Lean runs -40, -18, 4, 26, 48, 70 degrees. Each cube gets the same rotation
                    // as its position, so every plate stands out from the skull along the crest
                    // line.
                    var lean = -40f + i * 22f;
                    var pos = Quaternion.Euler(lean, 0f, 0f) * new Vector3(0f, 0.32f, 0f);
                    Shapes.Visual(PrimitiveType.Cube, "Crest", anchor, pos, new Vector3(0.06f, 0.14f, 0.1f), hair, Quaternion.Euler(lean, 0f, 0f));
                }
                break;
            case "quiff":
                if (underHat) break;
                Shapes.Visual(PrimitiveType.Sphere, "Quiff", anchor, new Vector3(0f, 0.34f, 0.13f), new Vector3(0.36f, 0.2f, 0.28f), hair, Quaternion.Euler(-28f, 0f, 0f));
                break;
            case "curly_quiff":
                if (underHat) break;
                // Curls pulled up off the forehead instead of dropping down it.
                for (var i = 0; i < 6; i++)
                {
                    // For i from 0 to 5, swirl is -1, 0, 1, -1, 0, 1 and rise is 0, 0, 0, 1, 1, 1
                    // by integer division. The second row of three sits 0.03 higher, 0.1 further
                    // back and 0.01 smaller.
                    var swirl = i % 3 - 1;
                    var rise = i / 3;
                    Shapes.Visual(PrimitiveType.Sphere, "Curl", anchor,
                        new Vector3(swirl * 0.11f, 0.35f + rise * 0.03f, 0.17f - rise * 0.1f),
                        Vector3.one * (0.15f - rise * 0.01f), hair);
                }
                break;
            case "curly_short":
                for (var row = 0; row < 2; row++)
                {
                    // Row 0 places 9 curls every 40 degrees at a 40 degree tilt. Row 1 places 6
                    // curls every 60 degrees at a 68 degree tilt, offset by 20 degrees and nearer
                    // the crown.
                    var tilt = row == 0 ? 40f : 68f;
                    var count = row == 0 ? 9 : 6;
                    for (var i = 0; i < count; i++)
                    {
                        var ring = i * 360f / count + row * 20f;
                        var dir = Quaternion.Euler(0f, ring, 0f) * (Quaternion.Euler(-tilt, 0f, 0f) * Vector3.forward);
                        // Front-facing curls in the lower row are skipped to leave the face open.
                        // Under a hat the upper row is dropped entirely.
                        if (row == 0 && dir.z > 0.3f) continue;
                        if (underHat && row == 1) continue;
                        Shapes.Visual(PrimitiveType.Sphere, "Curl", anchor, dir * 0.31f + new Vector3(0f, 0.06f, -0.04f), Vector3.one * 0.13f, hair);
                    }
                }
                if (!underHat)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Curl", anchor, new Vector3(0f, 0.4f, -0.04f), Vector3.one * 0.14f, hair);
                }
                break;
            case "afro":
                if (underHat) break;
                Shapes.Visual(PrimitiveType.Sphere, "Afro", anchor, new Vector3(0f, 0.19f, -0.12f), new Vector3(0.86f, 0.74f, 0.84f), hair);
                break;
            case "side_part":
                if (underHat) break;
                Shapes.Visual(PrimitiveType.Sphere, "Sweep", anchor, new Vector3(0.06f, 0.33f, 0.09f), new Vector3(0.44f, 0.15f, 0.34f), hair, Quaternion.Euler(-20f, 0f, -14f));
                break;
            case "fringe":
                Shapes.Visual(PrimitiveType.Sphere, "Fringe", anchor, new Vector3(0f, 0.25f, 0.19f), new Vector3(0.56f, 0.15f, 0.2f), hair, Quaternion.Euler(-25f, 0f, 0f));
                break;
            case "messy":
                // Messy hair sticks in every direction.
                if (underHat) break;
                for (var i = 0; i < 9; i++)
                {
                    // Ring runs 15, 55, … 335 degrees and tilt cycles through 55, 65 and 75. Each
                    // tuft is placed along the unrolled direction. Its up axis is then aimed along
                    // that direction rolled 20 degrees one way or the other, so neighbouring tufts
                    // lean apart.
                    var ring = i * 40f + 15f;
                    var tilt = 55f + (i % 3) * 10f;
                    var dir = Quaternion.Euler(0f, ring, 0f) * (Quaternion.Euler(-tilt, 0f, 0f) * Vector3.forward);
                    var angle = Quaternion.AngleAxis(i % 2 == 0 ? 20f : -20f, Vector3.forward) * dir;
                    Shapes.Visual(PrimitiveType.Capsule, "Tuft", anchor, dir * 0.32f + new Vector3(0f, 0.06f, -0.05f), new Vector3(0.08f, 0.08f, 0.08f), hair, Quaternion.FromToRotation(Vector3.up, angle));
                }
                break;
            case "slick":
                // A close wet crop, pulled back off the forehead.
                Shapes.Visual(PrimitiveType.Sphere, "Slick", anchor, new Vector3(0f, 0.08f, -0.13f), new Vector3(0.66f, 0.52f, 0.66f), hair);
                break;
            case "surfer":
                // Enough behind the ears to push out under the cap in the wind.
                for (var side = -1; side <= 1; side += 2)
                    Shapes.Visual(PrimitiveType.Sphere, "SideLock", anchor, new Vector3(side * 0.26f, 0.02f, -0.07f), new Vector3(0.2f, 0.36f, 0.3f), hair);
                Shapes.Visual(PrimitiveType.Sphere, "BackLock", anchor, new Vector3(0f, -0.02f, -0.2f), new Vector3(0.6f, 0.42f, 0.34f), hair);
                if (!underHat)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Sweep", anchor, new Vector3(-0.08f, 0.3f, 0.15f), new Vector3(0.42f, 0.14f, 0.26f), hair, Quaternion.Euler(-30f, 0f, 18f));
                }
                break;
            case "undercut":
                // A square top left long, swept back off the forehead.
                if (underHat) break;
                Shapes.Visual(PrimitiveType.Sphere, "Top", anchor, new Vector3(0f, 0.33f, 0.02f), new Vector3(0.5f, 0.2f, 0.58f), hair, Quaternion.Euler(-10f, 0f, 0f));
                break;
            case "cowlick":
                if (underHat) break;
                Shapes.Visual(PrimitiveType.Capsule, "Cowlick", anchor, new Vector3(0.03f, 0.43f, -0.1f), new Vector3(0.07f, 0.09f, 0.07f), hair, Quaternion.Euler(-35f, 0f, -20f));
                break;
            case "twists":
                // Short twists radiating all round the crown.
                for (var i = 0; i < 9; i++)
                {
                    // Ring runs from 90 to 270 degrees in 22.5 degree steps. Turning forward by 90
                    // degrees gives +x, by 180 gives -z, and by 270 gives -x. So the twists cover
                    // the sides and back but never the face.
                    var ring = 90f + i * 22.5f;
                    var dir = Quaternion.Euler(0f, ring, 0f) * Vector3.forward;
                    Shapes.Visual(PrimitiveType.Capsule, "Twist", anchor, dir * 0.31f + new Vector3(0f, -0.05f, -0.04f), new Vector3(0.08f, 0.13f, 0.08f), hair);
                }
                break;
            case "braids":
                for (var side = -1; side <= 1; side += 2)
                    for (var seg = 0; seg < 4; seg++)
                    {
                        // One clear step off the head so the braids read as braided, not welded.
                        var y = -0.06f - seg * 0.09f;
                        Shapes.Visual(PrimitiveType.Sphere, "Braid", anchor,
                            new Vector3(side * (0.24f - seg * 0.01f), y, -0.12f + seg * 0.01f),
                            Vector3.one * (0.12f - seg * 0.012f), hair);
                    }
                break;
        }
    }

    /// <summary>
    /// Used only by the necklace beads.
    /// </summary>
    private static readonly Color Gold = new(1f, 0.8f, 0.25f);

    /// <summary>A pair of glasses worn in front of the face.</summary>
    public static void Glasses(string? style, Transform anchor, GreyboxPalette palette)
    {
        if (string.IsNullOrEmpty(style) || style == "none")
        {
            return;
        }
        // Star frames are pink. Every other style uses the palette's dark colour.
        var frames = palette.Get(style == "star" ? new Color(1f, 0.35f, 0.65f) : GreyboxPalette.Dark);
        for (var side = -1; side <= 1; side += 2)
        {
            // Lens centre for this side, 0.11 either side of the middle.
            var eye = new Vector3(side * 0.11f, 0.035f, 0.37f);
            switch (style)
            {
                case "square":
                    // With Outline's half-step offset, a 45 degree turn puts the four bars at 90,
                    // 180, 270 and 360 degrees, which gives level top and bottom edges. The star
                    // below overlays this square on a zero-turn diamond (bars at 45, 135, 225 and
                    // 315 degrees), giving an eight-pointed shape.
                    Outline(anchor, eye, 0.085f, 4, 45f, 0.018f, frames);
                    break;
                case "star":
                    Outline(anchor, eye, 0.08f, 4, 0f, 0.018f, frames);
                    Outline(anchor, eye, 0.08f, 4, 45f, 0.018f, frames);
                    break;
                case "sun":
                    // Flat disc lenses, right at the face.
                    Shapes.Visual(PrimitiveType.Cylinder, "Lens", anchor, eye, new Vector3(0.15f, 0.008f, 0.13f),
                        palette.Get(new Color(0.12f, 0.12f, 0.16f)), Quaternion.Euler(90f, 0f, 0f));
                    Outline(anchor, eye, 0.078f, 12, 0f, 0.018f, frames);
                    break;
                default: // round
                    // Any style not matched above, including unknown strings, gets round 12-sided
                    // frames.
                    Outline(anchor, eye, 0.075f, 12, 0f, 0.018f, frames);
                    break;
            }
            // Temple bar looping back over the ear, kept clear of the hair above it.
            Shapes.Visual(PrimitiveType.Cube, "Temple", anchor,
                new Vector3(side * 0.29f, 0.045f, 0.17f), new Vector3(0.02f, 0.02f, 0.36f), frames,
                Quaternion.Euler(0f, side * -24f, 0f));
        }

        // Bridge between the lenses.
        Shapes.Visual(PrimitiveType.Cube, "Bridge", anchor, new Vector3(0f, 0.045f, 0.37f), new Vector3(0.07f, 0.02f, 0.02f), frames);
    }

    /// <summary>A ring of the given bar's thickness, rotated so every bar keeps meeting its
    /// neighbours however few sides the shape has.</summary>
    private static void Outline(Transform anchor, Vector3 centre, float radius, int sides, float turn, float bar, Material material)
    {
        // Each bar is the side of a regular polygon drawn around a circle of this radius, plus one
        // bar thickness so the corners overlap. For example, radius 0.085 with 4 sides gives
        // 2·0.085·tan(45°)+0.018 = 0.188, and radius 0.075 with 12 sides gives about 0.058. Sides
        // must be at least 3, because 2 makes the tangent blow up and 0 divides by zero.
        var barLength = 2f * radius * Mathf.Tan(Mathf.PI / sides) + bar;
        for (var i = 0; i < sides; i++)
        {
            // The half-step puts each bar at the midpoint between two corners. Rotating by the
            // same angle about z turns the bar's long y axis tangent to the ring at that point.
            var angle = turn + (i + 0.5f) * 360f / sides;
            var offset = Quaternion.Euler(0f, 0f, angle) * new Vector3(radius, 0f, 0f);
            Shapes.Visual(PrimitiveType.Cube, "Rim", anchor, centre + offset, new Vector3(bar, barLength, bar),
                material, Quaternion.Euler(0f, 0f, angle));
        }
    }

    /// <summary>Something to wear around the neck.</summary>
    public static void Neckwear(string? style, Transform neck, GreyboxPalette palette)
    {
        // Null or unknown styles match no case and add nothing, so no early return is needed.
        switch (style)
        {
            case "bowtie":
                var red = palette.Get(new Color(0.9f, 0.2f, 0.3f));
                for (var side = -1; side <= 1; side += 2)
                {
                    // The two halves sit 0.055 either side of the centre, tilted 20 degrees in
                    // opposite directions. The knot goes slightly in front of them at z 0.265 so
                    // it covers the join.
                    Shapes.Visual(PrimitiveType.Cube, "Bow", neck, new Vector3(side * 0.055f, 0f, 0.25f),
                        new Vector3(0.09f, 0.08f, 0.04f), red, Quaternion.Euler(0f, 0f, side * 20f));
                }
                Shapes.Visual(PrimitiveType.Sphere, "Knot", neck, new Vector3(0f, 0f, 0.265f), Vector3.one * 0.045f, red);
                break;
            case "scarf":
                var scarf = palette.Get(new Color(0.95f, 0.35f, 0.3f));
                // A flat wide cylinder wraps the neck, and a tilted slab hangs off one side in
                // front as the loose end.
                Shapes.Visual(PrimitiveType.Cylinder, "Scarf", neck, new Vector3(0f, 0.02f, 0f),
                    new Vector3(0.54f, 0.05f, 0.54f), scarf);
                Shapes.Visual(PrimitiveType.Cube, "ScarfEnd", neck, new Vector3(0.1f, -0.13f, 0.22f),
                    new Vector3(0.1f, 0.24f, 0.04f), scarf, Quaternion.Euler(-12f, 0f, 8f));
                break;
            case "necklace":
                var gold = palette.Get(Gold);
                // Nine beads, with i from -4 to 4, are spaced 16 degrees apart on a 0.25 arc
                // across the front, spanning -64 to 64 degrees. Height is -0.03 minus
                // cos(1.4a)·0.03. That is -0.06 at the centre and about -0.03 at the ends, where
                // 1.4·64 ≈ 90 degrees, so the string dips in the middle. The centre bead is also
                // larger.
                for (var i = -4; i <= 4; i++)
                {
                    var a = i * 16f * Mathf.Deg2Rad;
                    var pos = new Vector3(Mathf.Sin(a) * 0.25f, -0.03f - Mathf.Cos(a * 1.4f) * 0.03f, Mathf.Cos(a) * 0.25f);
                    Shapes.Visual(PrimitiveType.Sphere, "Bead", neck, pos, Vector3.one * (i == 0 ? 0.06f : 0.035f), gold);
                }
                break;
        }
    }
}
