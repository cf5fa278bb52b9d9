/*
 * Dresses building fronts with props chosen by location id, and links island pairs with tunnels.
 * BuildFacadeFeature puts every prop under one "FacadeFeature" group at the building's origin. The
 * front face sits at z = size.z / 2, so each prop is pushed a little further along +z towards the
 * street. Any id without its own case gets pennants in the style's colours, and the whole group is
 * passed to Batching.Combine once at the end. BuildTunnels needs Physics.SyncTransforms before its
 * overlap tests. For each catalogued pair it picks both ends with TunnelEnd, which tries angles
 * until TunnelBlocked finds a clear box, and then hands the ends to Tunnel.
 */
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        // A few large props on a building's front face that tell the stop
        // apart at walking distance, before its sign is read.
        private void BuildFacadeFeature(string id, Transform building, Vector3 size, LandmarkStyle style)
        {
            // The group is made before any case runs, so every prop from the switch ends up in the
            // one object that is combined at the end.
            var house = Shapes.Group("FacadeFeature", building, Vector3.zero).transform;

            var white = _palette.Get(GreyboxPalette.White);
            var ink = _palette.Get(GreyboxPalette.Dark);
            var gold = _palette.Get(new Color(1f, 0.78f, 0.22f));
            var trimMat = _palette.Get(style.Accent);
            // Offset to the right of the door for props set out on the ground. It is half the
            // width less 2, capped at 4.6: a width of 8 gives 2, and a width of 14 gives min(5,
            // 4.6) = 4.6. A building narrower than 4 gets a negative value, which puts these props
            // left of centre.
            var across = Mathf.Min(size.x * 0.5f - 2f, 4.6f);

            switch (id)
            {
                // Besides the curtains and the pelmet, the mask loop draws two layers on each side
                // at x = ±3.2. Part 0 is the face, gold on the left and white on the right. Part 1
                // is a dark eye strip 0.08 further out and shifted 0.1 to the left.
                case "location.speech_theatre":
                {
                    // Stage curtains either side of the door.
                    var curtain = _palette.Get(new Color(0.78f, 0.12f, 0.16f));
                    // side takes only the values -1 and 1, so each step mirrors one curtain and
                    // one tassel across the door.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        Shapes.Bevel("Curtain", house, new Vector3(side * 2.05f, 1.9f, size.z * 0.5f + 0.18f),
                            new Vector3(0.55f, 3.6f, 0.2f), 0.08f, curtain);
                        Shapes.Visual(PrimitiveType.Sphere, "Tassel", house, new Vector3(side * 1.85f, 1.6f, size.z * 0.5f + 0.32f),
                            new Vector3(0.22f, 0.32f, 0.16f), gold);
                    }
                    // A pelmet over the curtains.
                    Shapes.Bevel("Valance", house, new Vector3(0f, 3.85f, size.z * 0.5f + 0.2f),
                        new Vector3(4.7f, 0.45f, 0.24f), 0.08f, curtain);
                    // A comedy and a tragedy mask, both turned at the street.
                    for (int side = -1; side <= 1; side += 2)
                        for (int part = 0; part < 2; part++)
                            Shapes.Visual(PrimitiveType.Sphere, part == 0 ? "Mask" : "MaskEye",
                                house, new Vector3(side * 3.2f + (part == 0 ? 0f : -0.1f), 4.2f, size.z * 0.5f + 0.2f + part * 0.08f),
                                part == 0 ? new Vector3(0.8f, 0.95f, 0.15f) : new Vector3(0.36f, 0.12f, 0.06f),
                                part == 0 ? (side < 0 ? gold : white) : ink);
                    break;
                }
                case "location.market":
                {
                    // The stall: crates and what they sell, in colours that
                    // read without the label.
                    var counter = _palette.Get(new Color(0.78f, 0.55f, 0.32f));
                    // One ware colour per crate index, so each crate's fruit has a single colour.
                    var wares = new[] { new Color(0.95f, 0.25f, 0.2f), new Color(1f, 0.6f, 0.1f), new Color(0.55f, 0.8f, 0.25f) };
                    for (int w = 0; w < 3; w++)
                    {
                        // Crates step 1.1 to the left, starting 1 past across: with across = 4.6
                        // they sit at 5.6, 4.5 and 3.4.
                        var pos = new Vector3(across - w * 1.1f + 1f, 0.35f, size.z * 0.5f + 0.9f);
                        Shapes.Solid(PrimitiveType.Cube, "Crate", house, pos,
                            new Vector3(0.95f, 0.7f, 0.75f), counter);
                        // Four fruit per crate, with x offsets from -0.28 to 0.29 in steps of
                        // 0.19. z alternates between -0.08 and +0.08 so the row is staggered.
                        for (int i = 0; i < 4; i++)
                            Shapes.Visual(PrimitiveType.Sphere, "Fruit", house,
                                pos + new Vector3(-0.28f + i * 0.19f, 0.4f, (i % 2) * 0.16f - 0.08f),
                                Vector3.one * 0.24f, _palette.Get(wares[w]));
                    }
                    break;
                }
                case "location.team_room":
                {
                    // The same parapet pennants as the fallback, but in fixed blue and orange.
                    FrontPennants(house, size, new[] { new Color(0.2f, 0.55f, 1f), new Color(1f, 0.45f, 0.15f) });
                    break;
                }
                case "location.publishing_house":
                {
                    // A stack of books, each its own colour.
                    var books = new[] { new Color(0.3f, 0.5f, 0.9f), new Color(0.9f, 0.3f, 0.35f),
                        new Color(0.3f, 0.7f, 0.45f), new Color(1f, 0.75f, 0.2f) };
                    // Each book sits 0.34 higher than the last and shrinks by 0.12 in width and
                    // 0.06 in depth. The yaw i * 11 - 15 gives -15, -4, 7 and 18 degrees, so the
                    // stack twists as it rises.
                    for (int i = 0; i < books.Length; i++)
                    {
                        var pos = new Vector3(across, 0.18f + i * 0.34f, size.z * 0.5f + 0.9f);
                        Shapes.Solid(PrimitiveType.Cube, "Book", house, pos,
                            new Vector3(1.4f - i * 0.12f, 0.32f, 1f - i * 0.06f), _palette.Get(books[i]), Quaternion.Euler(0f, i * 11f - 15f, 0f));
                        // The pages use the book's rotation and are slightly smaller, so they stay
                        // aligned inside the cover at every angle.
                        Shapes.Visual(PrimitiveType.Cube, "Pages", house, pos + new Vector3(0f, 0f, 0.02f),
                            new Vector3(1.32f - i * 0.12f, 0.24f, 0.98f - i * 0.06f), white, Quaternion.Euler(0f, i * 11f - 15f, 0f));
                    }
                    break;
                }
                case "location.savings_bank":
                {
                    // The portico a bank carries: columns with their capitals
                    // and a coin for it.
                    var marble = _palette.Get(new Color(0.96f, 0.92f, 0.82f));
                    // Only i = -1 and i = 1 run, giving one column at each side of the door at x =
                    // ±2.1.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        // A Unity cylinder primitive is 2 units tall, so a y scale of 1.8 centred
                        // at 1.8 runs from the ground to 3.6. The capital at 3.65 therefore sits
                        // on its top.
                        Shapes.Visual(PrimitiveType.Cylinder, "Column", house, new Vector3(i * 2.1f, 1.8f, size.z * 0.5f + 0.4f),
                            new Vector3(0.55f, 1.8f, 0.55f), marble);
                        Shapes.Bevel("Capital", house, new Vector3(i * 2.1f, 3.65f, size.z * 0.5f + 0.4f),
                            new Vector3(0.85f, 0.2f, 0.85f), 0.05f, marble);
                    }
                    // Turning the cylinder 90 degrees about x points its flat face along z,
                    // towards the street.
                    Shapes.Visual(PrimitiveType.Cylinder, "Coin", house, new Vector3(0f, 4.6f, size.z * 0.5f + 0.15f),
                        new Vector3(1.3f, 0.08f, 1.3f), gold, Quaternion.Euler(90f, 0f, 0f));
                    // The label is 0.1 further out than the coin's centre so it shows on the
                    // coin's face.
                    Shapes.ExtrudedLabel("€", house, new Vector3(0f, 4.6f, size.z * 0.5f + 0.25f), 0.7f,
                        new Color(0.75f, 0.5f, 0.1f), new Color(0.6f, 0.4f, 0.1f), 0.04f, _context.Fonts?.Heavy, facesPositiveZ: true);
                    break;
                }
                case "location.idea_incubator":
                {
                    // A lit bulb over the door and a lemonade stand out front.
                    Shapes.Visual(PrimitiveType.Sphere, "Bulb", house, new Vector3(0f, 4.25f, size.z * 0.5f + 0.6f),
                        new Vector3(0.75f, 0.85f, 0.75f), _palette.Get(new Color(1f, 0.9f, 0.4f), glow: true));
                    Shapes.Visual(PrimitiveType.Cylinder, "BulbBase", house, new Vector3(0f, 3.75f, size.z * 0.5f + 0.6f),
                        new Vector3(0.4f, 0.15f, 0.4f), _palette.Get(new Color(0.7f, 0.72f, 0.78f)));
                    // The stand is 1 tall and centred at 0.5, so its top is at 1. The jug, 0.4
                    // tall and centred at 1.2, rests on it.
                    Shapes.Solid(PrimitiveType.Cube, "Stand", house, new Vector3(across, 0.5f, size.z * 0.5f + 1f),
                        new Vector3(1.4f, 1f, 0.7f), _palette.Get(new Color(1f, 0.92f, 0.35f)));
                    Shapes.Visual(PrimitiveType.Cylinder, "Jug", house, new Vector3(across - 0.3f, 1.2f, size.z * 0.5f + 1f),
                        new Vector3(0.3f, 0.2f, 0.3f), _palette.Get(new Color(1f, 0.95f, 0.55f)));
                    break;
                }
                case "location.coding_school":
                {
                    // A grid of glowing pixels going up either side of the door.
                    var px = _palette.Get(new Color(0.35f, 1f, 0.55f), glow: true);
                    // Each side of the door gets a 4-by-3 grid. Cells where row + col is even are
                    // lit, plus the whole top row: 2 + 1 + 2 + 3 = 8 pixels per side. Columns step
                    // outward from x = ±2.3.
                    for (int corner = -1; corner <= 1; corner += 2)
                        for (int row = 0; row < 4; row++)
                            for (int col = 0; col < 3; col++)
                                if ((row + col) % 2 == 0 || row == 3)
                                    Shapes.Visual(PrimitiveType.Cube, "Pixel", house,
                                        new Vector3(corner * (2.3f + col * 0.32f), 3f + row * 0.32f, size.z * 0.5f + 0.1f),
                                        new Vector3(0.26f, 0.26f, 0.06f), px);
                    break;
                }
                case "location.chess_club":
                {
                    // A chequered band along the front.
                    var dark = _palette.Get(new Color(0.15f, 0.15f, 0.18f));
                    // One 0.6 square per whole 0.6 of width. A width of 10 gives 16 squares,
                    // centred from -4.7 to 4.3.
                    int squares = Mathf.FloorToInt(size.x / 0.6f);
                    for (int i = 0; i < squares; i++)
                    {
                        float x = -size.x / 2f + 0.3f + i * 0.6f;
                        // Skipped squares keep their index, so the (i + row) parity lines up the
                        // same way on both sides of the gap.
                        if (Mathf.Abs(x) < 1.4f) continue; // the door stays clear
                        for (int row = 0; row < 2; row++)
                            Shapes.Visual(PrimitiveType.Cube, "Square", house,
                                new Vector3(x, 0.45f + row * 0.6f, size.z * 0.5f + 0.16f),
                                new Vector3(0.6f, 0.6f, 0.04f), (i + row) % 2 == 0 ? dark : white);
                    }
                    break;
                }
                case "location.town_hall":
                {
                    // A balcony over the porch and a pair of town flags.
                    var balcony = _palette.Get(Color.Lerp(style.Trim, GreyboxPalette.White, 0.5f));
                    // The balcony colour is halfway between the style's trim and white. The slab
                    // is 1.2 deep and centred 0.6 out, so its front edge is 1.2 from the wall.
                    Shapes.Bevel("Balcony", house, new Vector3(0f, 4.3f, size.z * 0.5f + 0.6f), new Vector3(3.6f, 0.25f, 1.2f), 0.06f, balcony, true);
                    // Nine balusters from x = -1.6 to 1.6 at 0.4 spacing, near the slab's front
                    // edge. At 0.6 tall and centred at 4.75, their tops reach 5.05, just under the
                    // rail at 5.1.
                    for (int i = -4; i <= 4; i++)
                        Shapes.Visual(PrimitiveType.Cylinder, "Baluster", house, new Vector3(i * 0.4f, 4.75f, size.z * 0.5f + 1.1f),
                            new Vector3(0.12f, 0.3f, 0.12f), balcony);
                    Shapes.Bevel("Rail", house, new Vector3(0f, 5.1f, size.z * 0.5f + 1.1f), new Vector3(3.6f, 0.12f, 0.2f), 0.03f, balcony);
                    var townFlags = new[] { new Color(0.85f, 0.15f, 0.2f), new Color(0.2f, 0.4f, 0.85f) };
                    // (i + 1) / 2 maps i = -1 to flag 0 and i = 1 to flag 1. Each flag is shifted
                    // a further 0.45 outward so it hangs away from the centre.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        Shapes.Visual(PrimitiveType.Cylinder, "FlagPole", house, new Vector3(i * 1.6f, 5.6f, size.z * 0.5f + 1.1f),
                            new Vector3(0.07f, 0.9f, 0.07f), white);
                        Shapes.Visual(PrimitiveType.Cube, "Flag", house, new Vector3(i * 1.6f + i * 0.45f, 6.15f, size.z * 0.5f + 1.1f),
                            new Vector3(0.9f, 0.6f, 0.04f), _palette.Get(townFlags[(i + 1) / 2]));
                    }
                    break;
                }
                // Two rolls lie on the ground at across and across - 1. The third sits above,
                // between them, at across - 0.5. The 90-degree turn about z lays each cylinder on
                // its side.
                case "location.newspaper":
                {
                    // A stack of rolled papers out front.
                    for (int i = 0; i < 3; i++)
                        Shapes.Solid(PrimitiveType.Cylinder, "PaperRoll", house,
                            new Vector3(across - (i == 2 ? 0.5f : i * 1f), i == 2 ? 1.25f : 0.45f, size.z * 0.5f + 1f),
                            new Vector3(0.9f, 0.6f, 0.9f), white, Quaternion.Euler(0f, 0f, 90f));
                    break;
                }
                case "location.cyber_school":
                {
                    // A shield with a padlock on it.
                    var cyber = _palette.Get(new Color(0.25f, 0.5f, 0.95f));
                    // A flattened sphere with a cube turned 45 degrees below it makes the shield's
                    // rounded top and pointed base. The gold lock and white shackle sit just in
                    // front of it.
                    Shapes.Visual(PrimitiveType.Sphere, "Shield", house, new Vector3(0f, 4.45f, size.z * 0.5f + 0.12f),
                        new Vector3(0.95f, 1.05f, 0.12f), cyber);
                    Shapes.Visual(PrimitiveType.Cube, "ShieldTip", house, new Vector3(0f, 4.05f, size.z * 0.5f + 0.12f),
                        new Vector3(0.6f, 0.6f, 0.12f), cyber, Quaternion.Euler(0f, 0f, 45f));
                    Shapes.Bevel("Lock", house, new Vector3(0f, 4.35f, size.z * 0.5f + 0.22f), new Vector3(0.38f, 0.32f, 0.08f), 0.04f, gold);
                    Shapes.Visual(PrimitiveType.Cube, "Shackle", house, new Vector3(0f, 4.6f, size.z * 0.5f + 0.2f),
                        new Vector3(0.26f, 0.24f, 0.06f), white);
                    break;
                }
                case "location.traffic_park":
                {
                    // A traffic light on its pole.
                    Shapes.Solid(PrimitiveType.Cylinder, "Pole", house, new Vector3(across, 1.5f, size.z * 0.5f + 1.2f),
                        new Vector3(0.16f, 1.5f, 0.16f), ink);
                    Shapes.Bevel("Head", house, new Vector3(across, 3.3f, size.z * 0.5f + 1.2f), new Vector3(0.55f, 1.4f, 0.45f), 0.08f, ink);
                    // Lamps go from top to bottom in array order: red at 3.72, amber at 3.30 and
                    // green at 2.88.
                    var lights = new[] { new Color(1f, 0.2f, 0.2f), new Color(1f, 0.75f, 0.1f), new Color(0.2f, 0.95f, 0.35f) };
                    for (int i = 0; i < 3; i++)
                        Shapes.Visual(PrimitiveType.Sphere, "Lamp", house, new Vector3(across, 3.72f - i * 0.42f, size.z * 0.5f + 1.44f),
                            new Vector3(0.3f, 0.3f, 0.08f), _palette.Get(lights[i], glow: true));
                    break;
                }
                case "location.kitchen":
                {
                    // Pots of herbs out on the front.
                    var pot = _palette.Get(new Color(0.8f, 0.42f, 0.25f));
                    var leaf = _palette.Get(new Color(0.3f, 0.68f, 0.3f));
                    // Four pots step 0.75 to the left from across + 0.6. Each pot's herbs sit 0.45
                    // above its centre.
                    for (int i = 0; i < 4; i++)
                    {
                        var pos = new Vector3(across + 0.6f - i * 0.75f, 0.3f, size.z * 0.5f + 0.7f);
                        Shapes.Visual(PrimitiveType.Cylinder, "Pot", house, pos, new Vector3(0.5f, 0.3f, 0.5f), pot);
                        Shapes.Visual(PrimitiveType.Sphere, "Herbs", house, pos + new Vector3(0f, 0.45f, 0f), new Vector3(0.55f, 0.5f, 0.55f), leaf);
                    }
                    break;
                }
                case "location.health_centre":
                {
                    // A glowing green cross.
                    var green = _palette.Get(new Color(0.2f, 0.9f, 0.45f), glow: true);
                    // The two bars share one centre and swap width and height, so together they
                    // form a plus sign.
                    Shapes.Bevel("CrossV", house, new Vector3(0f, 4.3f, size.z * 0.5f + 0.15f), new Vector3(0.36f, 1.05f, 0.14f), 0.05f, green);
                    Shapes.Bevel("CrossH", house, new Vector3(0f, 4.3f, size.z * 0.5f + 0.15f), new Vector3(1.05f, 0.36f, 0.14f), 0.05f, green);
                    break;
                }
                case "location.study_hall":
                {
                    // An hourglass: two bulbs between a pair of caps.
                    var frame = _palette.Get(new Color(1f, 0.82f, 0.45f));
                    var sand = _palette.Get(new Color(0.55f, 0.36f, 0.2f));
                    // The two caps are 0.9 apart, at 4.65 and 3.75. The two glass spheres fill the
                    // space between them at 4.4 and 4.0.
                    Shapes.Bevel("Top", house, new Vector3(0f, 4.65f, size.z * 0.5f + 0.2f), new Vector3(0.8f, 0.12f, 0.2f), 0.04f, sand);
                    Shapes.Bevel("Bottom", house, new Vector3(0f, 3.75f, size.z * 0.5f + 0.2f), new Vector3(0.8f, 0.12f, 0.2f), 0.04f, sand);
                    Shapes.Visual(PrimitiveType.Sphere, "GlassTop", house, new Vector3(0f, 4.4f, size.z * 0.5f + 0.2f),
                        new Vector3(0.52f, 0.46f, 0.14f), _palette.Get(new Color(0.85f, 0.93f, 1f)));
                    Shapes.Visual(PrimitiveType.Sphere, "GlassBottom", house, new Vector3(0f, 4f, size.z * 0.5f + 0.2f),
                        new Vector3(0.52f, 0.46f, 0.14f), frame);
                    break;
                }
                case "location.green_centre":
                {
                    // Three bins with their lids.
                    var bins = new[] { new Color(0.2f, 0.45f, 0.9f), new Color(1f, 0.8f, 0.15f), new Color(0.3f, 0.7f, 0.3f) };
                    // Bins step 0.9 to the left from across + 0.5. Each bin is 1.1 tall and
                    // centred at 0.55, so its top is 0.05 under the lid's centre.
                    for (int i = 0; i < 3; i++)
                    {
                        var pos = new Vector3(across + 0.5f - i * 0.9f, 0.55f, size.z * 0.5f + 0.8f);
                        Shapes.Solid(PrimitiveType.Cube, "Bin", house, pos, new Vector3(0.75f, 1.1f, 0.75f), _palette.Get(bins[i]));
                        // Each lid is its bin's colour blended 25% towards black, and a little
                        // wider than the bin.
                        Shapes.Visual(PrimitiveType.Cube, "Lid", house, pos + new Vector3(0f, 0.6f, 0f),
                            new Vector3(0.82f, 0.1f, 0.82f), _palette.Get(Color.Lerp(bins[i], Color.black, 0.25f)));
                    }
                    break;
                }
                case FarmId:
                {
                    // Bales by the barn.
                    var straw = _palette.Get(new Color(0.95f, 0.8f, 0.35f));
                    // Two bales lie on the ground, at across and across - 1.1. The third sits on
                    // top at across - 0.55. The 90-degree turn about x lays each bale's axis along
                    // z.
                    for (int i = 0; i < 3; i++)
                        Shapes.Solid(PrimitiveType.Cylinder, "Bale", house, new Vector3(across - (i == 2 ? 0.55f : i * 1.1f),
                            i == 2 ? 1.35f : 0.5f, size.z * 0.5f + 1f), new Vector3(1f, 0.55f, 1f), straw, Quaternion.Euler(90f, 0f, 0f));
                    break;
                }
                case ObservatoryId:
                {
                    // Glowing stars scattered over the front, clear of the door.
                    var star = _palette.Get(new Color(1f, 0.92f, 0.5f), glow: true);
                    // The fixed seed gives the same star layout on every build for buildings of
                    // equal size.
                    var rng = new System.Random(11);
                    for (int i = 0; i < 14; i++)
                    {
                        // x ranges over ±(size.x - 2) / 2, and y starts at 2.8 and can rise by up
                        // to size.y - 5.
                        float x = ((float)rng.NextDouble() - 0.5f) * (size.x - 2f);
                        float y = 2.8f + (float)rng.NextDouble() * (size.y - 5f);
                        // A star near the door is dropped, not redrawn, so fewer than 14 may
                        // appear. It still uses up its random number, so the stars after it land
                        // in the same places either way.
                        if (Mathf.Abs(x) < 2f && y < 4f) continue;
                        // Sizes run from 0.15 to 0.30. The 45-degree roll turns each square into a
                        // diamond.
                        float s = 0.15f + (float)rng.NextDouble() * 0.15f;
                        Shapes.Visual(PrimitiveType.Cube, "Star", house, new Vector3(x, y, size.z * 0.5f + 0.08f),
                            new Vector3(s, s, 0.04f), star, Quaternion.Euler(0f, 0f, 45f));
                    }
                    break;
                }
                case "location.film_studio":
                {
                    // A red carpet to the door, roped off and lit.
                    var carpet = _palette.Get(new Color(0.85f, 0.12f, 0.18f));
                    // The carpet is 3.6 deep and centred 2 out, so it runs from 0.2 to 3.8 in
                    // front of the wall.
                    Shapes.Visual(PrimitiveType.Cube, "Carpet", house, new Vector3(0f, 0.32f, size.z * 0.5f + 2f),
                        new Vector3(1.8f, 0.04f, 3.6f), carpet);
                    // Barriers along its edges, and a spotlight beside each.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // The posts stand at 1 and 3 out on each side. The 2-long rope centred at
                        // 2 spans exactly between them.
                        for (int i = 0; i < 2; i++)
                            Shapes.Visual(PrimitiveType.Cylinder, "Post", house, new Vector3(side * 1.2f, 0.75f, size.z * 0.5f + 1f + i * 2f),
                                new Vector3(0.1f, 0.45f, 0.1f), gold);
                        Shapes.Visual(PrimitiveType.Cube, "Rope", house, new Vector3(side * 1.2f, 1.1f, size.z * 0.5f + 2f),
                            new Vector3(0.06f, 0.06f, 2f), carpet);
                        // Spotlights stand further out at x = ±3.4, tilted 40 degrees about x. The
                        // glowing lens sits 0.35 up and 0.3 out along that tilt.
                        Shapes.Visual(PrimitiveType.Cylinder, "Spot", house, new Vector3(side * 3.4f, 0.9f, size.z * 0.5f + 1.2f),
                            new Vector3(0.6f, 0.5f, 0.6f), ink, Quaternion.Euler(-40f, 0f, 0f));
                        Shapes.Visual(PrimitiveType.Cylinder, "SpotGlass", house, new Vector3(side * 3.4f, 1.25f, size.z * 0.5f + 1.5f),
                            new Vector3(0.5f, 0.05f, 0.5f), _palette.Get(new Color(1f, 0.95f, 0.75f), glow: true), Quaternion.Euler(-40f, 0f, 0f));
                    }
                    break;
                }
                case SportsCentreId:
                {
                    // Sports centre pennants use fixed blue and white instead of the style's
                    // accent.
                    FrontPennants(house, size, new[] { new Color(0.2f, 0.55f, 1f), new Color(1f, 1f, 1f) });
                    break;
                }
                default:
                {
                    // A pennant string along the parapet, in the building's
                    // own colours - reads as civic without any art.
                    FrontPennants(house, size, new[] { style.Accent, GreyboxPalette.White });
                    break;
                }
            }

            // Runs once, after every case has added its props. Anything placed in the group after
            // this call is not included.
            Batching.Combine(house.gameObject);
        }

        // A pennant string strung along the parapet, the string a catenary.
        private void FrontPennants(Transform parent, Vector3 size, Color[] colours)
        {
            // Two runs at height 3.6, each starting 0.5 in from a wall edge and leaving x = ±1.9
            // clear over the door. A width of 10 gives runs from -4.5 to -1.9 and from 1.9 to 4.5.
            const float Y = 3.6f;
            float z = size.z * 0.5f + 0.25f;
            Pennants(parent, new Vector3(-size.x * 0.5f + 0.5f, Y, z), new Vector3(-1.9f, Y, z), colours);
            Pennants(parent, new Vector3(1.9f, Y, z), new Vector3(size.x * 0.5f - 0.5f, Y, z), colours);
        }

        private void Pennants(Transform parent, Vector3 from, Vector3 to, Color[] colours)
        {
            // Segment count is one per whole 0.7 of run length, never fewer than 3. A run of 2.6
            // gives floor(3.71) = 3.
            int count = Mathf.Max(3, Mathf.FloorToInt(Vector3.Distance(from, to) / 0.7f));
            var cord = _palette.Get(new Color(0.95f, 0.95f, 0.92f));
            // The loop visits count + 1 points, but only the first count points draw a segment,
            // each to the point after it.
            for (int i = 0; i <= count; i++)
            {
                float t = i / (float)count;
                // The sag is sin(t * pi) * 0.3. It is zero at both ends and 0.3 at the middle, so
                // the cord hangs in a smooth dip.
                Vector3 point = Vector3.Lerp(from, to, t) + Vector3.down * (Mathf.Sin(t * Mathf.PI) * 0.3f);
                if (i < count)
                {
                    Vector3 next = Vector3.Lerp(from, to, (i + 1) / (float)count)
                                   + Vector3.down * (Mathf.Sin((i + 1) / (float)count * Mathf.PI) * 0.3f);
                    Vector3 mid = (point + next) * 0.5f;
                    // A unit cube is stretched along x to the segment's length. It is then turned
                    // from the x axis onto the segment's direction, so consecutive cords meet end
                    // to end.
                    Shapes.Visual(PrimitiveType.Cube, "Cord", parent, mid,
                        new Vector3(Vector3.Distance(point, next), 0.03f, 0.03f), cord, Quaternion.FromToRotation(Vector3.right, next - point));
                    // Each pennant hangs 0.2 below its segment's midpoint, turned into a diamond.
                    // Colours cycle through the array by segment index.
                    Shapes.Visual(PrimitiveType.Cube, "Pennant", parent, mid + Vector3.down * 0.2f,
                        new Vector3(0.36f, 0.36f, 0.03f), _palette.Get(colours[i % colours.Length]), Quaternion.Euler(0f, 0f, 45f));
                }
            }
        }

        // One tunnel for each catalogued pair of islands, its two ends picked
        // on each island's coast facing the other.
        private void BuildTunnels()
        {
            // Returns before the "Tunnels" group is made, so no empty root is left behind.
            if (_archipelago.Tunnels.Count == 0) return;

            var root = Shapes.Group("Tunnels", _root, Vector3.zero).transform;
            // The overlap checks below must see the islands where they were
            // just placed.
            Physics.SyncTransforms();
            foreach (var data in _archipelago.Tunnels)
            {
                // An island id that matches no built island gives null, and that pair is skipped
                // without a tunnel.
                var from = _builtIslands.Find(i => i.Data.Id == data.From);
                var to = _builtIslands.Find(i => i.Data.Id == data.To);
                if (from == null || to == null) continue;

                // Both ends are chosen the same way, each on its own island and facing the other.
                Vector3 a = TunnelEnd(from, to);
                Vector3 b = TunnelEnd(to, from);
                Tunnel(root, from, to, a, b);
            }
        }

        // Swings out from the straight line to the other island, a few
        // degrees at a time to either side, until a coast point is free and
        // the tunnel's way out from it is clear.
        private Vector3 TunnelEnd(BuiltIsland island, BuiltIsland other)
        {
            // Unit direction from this island's centre towards the other's centre.
            Vector3 ray = Flat(other.Centre - island.Centre).normalized;
            // Offsets from 0 to 60 in steps of 6 degrees, tried on each side, nearest first: 0,
            // -6, +6, -12, +12 and so on up to ±60, 21 directions in all.
            for (float offset = 0f; offset <= 60f; offset += 6f)
                for (int side = -1; side <= 1; side += 2)
                {
                    // At zero offset both sides would give the same direction, so only one is
                    // tested.
                    if (offset == 0f && side > 0) continue;
                    Vector3 around = Quaternion.Euler(0f, side * offset, 0f) * ray;
                    Vector3 foot = island.Shape.PointAt(island.Centre + around, island.Coast - PortalInland);
                    // A spot is accepted only when the island reports it free within 6 and the
                    // tunnel's path out from it is clear.
                    if (island.IsFree(foot, 6f) && !TunnelBlocked(island, foot, other)) return foot;
                }
            _context.Log.Warn("Archipelago: no free way down to the sea for the tunnel on " + island.Data.Id
                + "; it goes the straight way.");
            // The fallback uses the straight direction without re-checking, so this end may
            // overlap whatever blocked every angle.
            return island.Shape.PointAt(island.Centre + ray, island.Coast - PortalInland);
        }

        private bool TunnelBlocked(BuiltIsland island, Vector3 spot, BuiltIsland other)
        {
            // Aims from the spot itself to the other island's centre, not from this island's
            // centre.
            Vector3 ray = Flat(other.Centre - spot).normalized;
            // Example: if ShelfEnd - Coast + PortalInland is 10, length is 10 * 1.4 + 4 = 18.
            float length = (island.Shape.ShelfEnd - island.Coast + PortalInland) * 1.4f + 4f;
            // Centred length / 2 - 2 ahead, so the box reaches 2 behind the spot and length - 2
            // ahead of it: from -2 to 16 for length 18.
            Vector3 centre = spot + ray * (length / 2f - 2f);
            Vector3 half = new Vector3(TubeWidth / 2f + 1.3f, TubeHeight + 3f, length / 2f);
            // Lifts the box so its bottom is 0.3 above SeaFloorY and the sea floor itself does not
            // count as a hit.
            centre.y = SeaFloorY + half.y + 0.3f;
            // The mask -1 tests every layer, and triggers are ignored. The results only reflect
            // islands placed this build because of the earlier Physics.SyncTransforms.
            foreach (var hit in Physics.OverlapBox(centre, half, Quaternion.LookRotation(ray), -1, QueryTriggerInteraction.Ignore))
            {
                string name = hit.gameObject.name;
                // Hits on objects named Ground, SeaFloor or Foam are expected around the coast and
                // are passed over. Any other collider blocks the spot.
                if (name == "Ground" || name == "SeaFloor" || name == "Foam") continue;
                return true;
            }
            return false;
        }
    }
}
