using System;
using DralaRia.Content;
using DralaRia.Core;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Lays out ZenvovanCity in code. At this greybox stage the world is flat primitive
    /// shapes: that is deliberate, because the layout is the part being designed, and
    /// art replaces shape by shape later without touching this file's maths.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        private void SpaceStationWorld(Transform theme)
        {
            var hull = new Color(0.92f, 0.93f, 0.95f);
            var module = Shapes.Group("Module", theme).transform;

            // Hull: a long corridor with a side bay off each wall, closed by end
            // walls and a ceiling.
            for (int side = -1; side <= 1; side += 2)
            {
                // Corridor walls stop at z -5 and restart at z 5, which leaves a 10-unit doorway
                // into each side bay. The first wall spans -96 to -5 (91 long), the second 5 to 66
                // (61 long).
                EraBlock(module, "Wall", new Vector3(side * 12f, 0f, -50.5f), new Vector3(1f, 10f, 91f), hull, 0f);
                EraBlock(module, "Wall", new Vector3(side * 12f, 0f, 35.5f), new Vector3(1f, 10f, 61f), hull, 0f);
                for (int end = -1; end <= 1; end += 2)
                {
                    // Bay side walls run from x 12 to 40 (28 long, centred at ±26), and sit at z
                    // ±5 to line up with the doorway edges.
                    EraBlock(module, "SideWall", new Vector3(side * 26f, 0f, end * 5f), new Vector3(28f, 10f, 1f), hull, 0f);
                }
                // The bay end cap is 11 deep, so it covers z -5.5 to 5.5 and overlaps both bay
                // side walls.
                EraBlock(module, "SideEnd", new Vector3(side * 40f, 0f, 0f), new Vector3(1f, 10f, 11f), hull, 0f);
                EraBlock(module, "SideCeiling", new Vector3(side * 26f, 10f, 0f), new Vector3(28f, 0.6f, 11f), hull, 0f, solid: false);
            }
            EraBlock(module, "BackWall", new Vector3(0f, 0f, -96f), new Vector3(25f, 10f, 1f), hull, 0f);
            EraBlock(module, "FrontWall", new Vector3(0f, 0f, 66f), new Vector3(25f, 10f, 1f), hull, 0f);
            // The ceiling is 162 long, centred at z -15, so it spans exactly -96 to 66, back wall
            // to front wall. Its 25 width covers the corridor walls at x ±12.
            EraBlock(module, "Ceiling", new Vector3(0f, 10f, -15f), new Vector3(25f, 0.6f, 162f), hull, 0f, solid: false);

            // This gives ten bays, at z -88, -72 and on up to 56. The next step, 72, would pass
            // the front wall at 66.
            for (float z = -88f; z < 66f; z += 16f)
            {
                Shapes.Visual(PrimitiveType.Cube, "LightPanel", module, new Vector3(0, 9.95f, z), new Vector3(3f, 0.06f, 6f), _palette.Get(new Color(1f, 1f, 0.95f), true));
                // Each bay is lit by a cool overhead source.
                EraRoomLight(module, new Vector3(0f, 8.5f, z), new Color(0.95f, 0.97f, 1f), 22f);
                for (int side = -1; side <= 1; side += 2)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Handrail", module, new Vector3(side * 11.4f, 1.6f, z), new Vector3(0.08f, 0.08f, 6f), _palette.Get(new Color(0.95f, 0.75f, 0.2f)));
                }
            }
            // Earth seen through the front wall.
            for (int pane = -1; pane <= 1; pane++)
            {
                // The front wall's inner face is at z 65.5, so Earth at 65.48 sits just inside it.
                // Panes at x -6, 0 and 6, each 5 wide, span ±8.5 and stay within the walls at ±12.
                Shapes.Visual(PrimitiveType.Cube, "Earth", module, new Vector3(pane * 6f, 5f, 65.48f), new Vector3(5f, 5f, 0.04f), _palette.Get(new Color(0.15f, 0.4f, 0.8f), true));
                // Clouds sit at z 65.45, nearer the viewer than Earth at 65.48, so they draw over
                // it rather than fighting it for depth.
                Shapes.Visual(PrimitiveType.Cube, "Cloud", module, new Vector3(pane * 6f + 1f, 5.6f, 65.45f), new Vector3(2.4f, 1f, 0.04f), _palette.Get(Snow, true));
            }
            // Only children of the module are merged. The lab, gym and floating props are parented
            // to theme, so they stay separate objects.
            Batching.Combine(module.gameObject);

            // Lab bay off the module.
            var lab = new Vector3(28f, 0, 0);
            for (int rack = 0; rack < 4; rack++)
            {
                // Racks sit at x 20, 24.5, 29 and 33.5, along the bay's +z side, between the bay
                // walls at z ±5.
                var pos = lab + new Vector3(-8f + rack * 4.5f, 0, 3.6f);
                EraBlock(theme, "Rack", pos, new Vector3(3.6f, 3f, 1.2f), new Color(0.82f, 0.84f, 0.88f), 0f);
                // The rack is 1.2 deep, so its front face is 0.6 from centre. The screen at -0.62
                // sits just proud of that face.
                Shapes.Visual(PrimitiveType.Cube, "Screen", theme, pos + new Vector3(0, 2f, -0.62f), new Vector3(1.2f, 0.8f, 0.04f), _palette.Get(new Color(0.3f, 0.7f, 0.95f), true));
            }
            // Hydroponics: lettuce rows lit by growth lights.
            var grow = lab + new Vector3(4f, 0, -3.4f);
            EraBlock(theme, "PlantBox", grow, new Vector3(3f, 1f, 1.2f), hull, 0f);
            Shapes.Visual(PrimitiveType.Cube, "GrowLight", theme, grow + Vector3.up * 2.2f, new Vector3(3f, 0.1f, 1.2f), _palette.Get(new Color(0.95f, 0.4f, 0.8f), true));
            for (int plant = 0; plant < 5; plant++)
            {
                // Five heads run from x -1.2 to 1.2 in 0.6 steps, inside the 3-wide plant box.
                Shapes.Visual(PrimitiveType.Sphere, "Lettuce", theme, grow + new Vector3(-1.2f + plant * 0.6f, 1.15f, 0), new Vector3(0.45f, 0.35f, 0.45f), _palette.Get(new Color(0.55f, 0.15f, 0.25f)));
            }

            EraSign(theme, new Vector3(10f, 0, 9f), 90f, "era.space_station.lab", new Color(0.15f, 0.3f, 0.6f), Snow);

            // Gym: a treadmill and a hanging strap.
            var gym = new Vector3(-28f, 0, 0);
            EraBlock(theme, "Treadmill", gym, new Vector3(1.4f, 0.4f, 2.6f), new Color(JettyDeck, 0.27f, 0.3f), 0f);
            for (int strap = -1; strap <= 1; strap += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Strap", theme, gym + new Vector3(strap * 0.6f, 1.2f, 0), new Vector3(0.05f, 1.6f, 0.05f), _palette.Get(new Color(0.2f, 0.4f, 0.9f)));
            }

            // Environmental subsystem: a water recycler with pipes.
            var life = gym + new Vector3(-8f, 0, 3f);
            EraBlock(theme, "WaterRecycler", life, new Vector3(3f, 4f, 2f), new Color(0.82f, 0.84f, 0.88f), 0f);
            for (int pipe = 0; pipe < 3; pipe++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Pipe", theme, life + new Vector3(-1f + pipe, 4.5f, 0), new Vector3(0.2f, 0.5f, 0.2f), _palette.Get(new Color(0.3f, 0.6f, 0.9f)));
            }

            // Loose items floating along the corridor.
            var props = new[]
            {
                (PrimitiveType.Cube, new Vector3(0.4f, 0.3f, 0.5f), new Color(0.95f, 0.6f, 0.2f)),
                (PrimitiveType.Cylinder, new Vector3(0.2f, 0.15f, 0.2f), new Color(0.2f, 0.6f, 0.9f)),
                (PrimitiveType.Sphere, new Vector3(0.35f, 0.35f, 0.35f), new Color(0.9f, 0.2f, 0.25f)),
            };
            for (int i = 0; i < 9; i++)
            {
                var (type, scale, color) = props[i % props.Length];
                // Column (i % 3) gives x -6, 0 or 6, and it also picks the prop type, so each
                // column holds a single shape. Rows (i / 3) sit at z -40, -10 and 20. Height
                // alternates between 1.5 and 2.5.
                var go = Shapes.Solid(type, "Floating", theme, new Vector3(-6f + (i % 3) * 6f, 1.5f + (i % 2), -40f + (i / 3) * 30f), scale, _palette.Get(color));
                IslandProp(go, 0.4f, 0.3f, "prop.floating");
                var body = go.GetComponent<Rigidbody>();
                // With gravity off, the bodies keep whatever spin is set here. The multiplier (1 +
                // i % 3) is 1, 2 or 3, so neighbouring props turn at different rates.
                body.useGravity = false;
                body.angularVelocity = new Vector3(0.3f, 0.5f, 0.2f) * (1 + i % 3);
            }
        }

        // Mars, 2170
        // ---------------------------------------------------------------------
        // Twin habitat domes joined by a tunnel, a hydroponics greenhouse, a
        // solar array, a rover, a rocket pad and a scattered rock field.
        private void MarsWorld(Transform theme)
        {
            var steel = new Color(0.93f, 0.93f, 0.92f);

            // Domes and airlocks off the spine.
            for (int side = 0; side < 2; side++)
            {
                // Dome centres are at x 20 and 42. With a radius of 8, their facing edges are at
                // 28 and 34.
                var domeCentre = new Vector3(20f + side * 22f, 0f, 34f);
                Shapes.Solid(PrimitiveType.Sphere, "Habitat", theme, domeCentre, new Vector3(16f, 12f, 16f), _palette.Get(steel));
                // The airlock is centred 8.5 in front of the dome centre, and at 3 deep its front
                // face lands at -10. That is why the door below sits at -10.02.
                EraBlock(theme, "Airlock", domeCentre + new Vector3(0, 0, -8.5f), new Vector3(3f, 3f, 3f), new Color(0.8f, 0.8f, 0.82f), 0f);
                Shapes.Visual(PrimitiveType.Cube, "AirlockDoor", theme, domeCentre + new Vector3(0, 1.3f, -10.02f), new Vector3(1.4f, 2.2f, 0.06f), _palette.Get(new Color(0.95f, 0.6f, 0.2f)));
            }
            // A Unity cylinder is twice its y scale tall, so this tunnel is 10 long. Rotated 90°
            // about z it lies along x, spanning 26 to 36 and reaching 2 into each dome.
            Shapes.Solid(PrimitiveType.Cylinder, "Tunnel", theme, new Vector3(31f, 1.4f, 34f), new Vector3(2.6f, 5, 2.6f), _palette.Get(steel), Quaternion.Euler(0f, 0f, 90f));

            // Hydroponics annexe off the spine: workshop, beds and growth lights.
            var greenhouse = new Vector3(-30f, 0f, 20f);
            EraWorkshop(theme, greenhouse, new Vector2(20f, 10f), 4f, Glass, Glass);
            EraField(theme, greenhouse + new Vector3(-5, 0, 1), new Vector2(3.5f, 3f),
                new Color(0.3f, 0.6f, 0.25f), 0.5f);
            EraField(theme, greenhouse + new Vector3(4, 0, 1), new Vector2(3.5f, 3f),
                new Color(0.25f, 0.5f, 0.2f), 1.1f);
            for (int plant = 0; plant < 8; plant++)
            {
                // Two rows of four, at x 1.2 to 5.4 and z -1 and 1 from the greenhouse origin.
                EraProp(theme, PrimitiveType.Sphere,
                    greenhouse + new Vector3(1.2f + (plant % 4) * 1.4f, 1.3f, -1f + (plant / 4) * 2f),
                    Vector3.one * 0.25f, new Color(0.9f, 0.2f, 0.15f), 0.2f, "prop.tomato");
            }
            for (int light = 0; light < 3; light++)
            {
                Shapes.Visual(PrimitiveType.Cube, "GrowLight", theme,
                    greenhouse + new Vector3(-6f + light * 6f, 3.6f, 1f),
                    new Vector3(4f, 0.1f, 0.4f), _palette.Get(new Color(0.95f, 0.4f, 0.8f), true));
            }
            EraSign(theme, greenhouse + new Vector3(0, 0, -9f), 0f,
                "era.mars.greenhouse", new Color(0.2f, 0.45f, 0.25f), Snow);

            // Solar array off by the range.
            for (int panel = 0; panel < 4; panel++)
            {
                for (int foot = 0; foot < 4; foot++)
                {
                    // This is a 4 × 4 grid: x 44 to 62 in steps of 6, z -36 to -15 in steps of 7.
                    // Each post carries its own panel.
                    var onBase = new Vector3(44f + panel * 6f, 0f, -36f + foot * 7f);
                    Shapes.Solid(PrimitiveType.Cylinder, "PanelPost", theme, onBase + Vector3.up * 0.6f,
                        new Vector3(0.15f, 0.6f, 0.15f), _palette.Get(Iron));
                    Shapes.Visual(PrimitiveType.Cube, "Panel", theme, onBase + Vector3.up * 1.3f,
                        new Vector3(4.5f, 0.08f, 2.6f), _palette.Get(new Color(0.12f, 0.2f, 0.45f)), Quaternion.Euler(-25f, 0f, 0f));
                }
            }

            // Rover: a primitive stand-in under a bevelled body.
            var rover = Shapes.Group("Rover", theme, new Vector3(12f, 0f, -18f), Quaternion.Euler(0f, 30f, 0f)).transform;
            Shapes.Bevel("Body", rover, new Vector3(0, 1.0f, 0), new Vector3(2.2f, 0.8f, 3f), 0.1f, _palette.Get(steel), solid: true);
            // lr gives the two sides and ud gives three axle positions, so there are six wheels.
            // The 90° z rotation lays each cylinder's axis along x.
            for (int lr = -1; lr <= 1; lr += 2)
                for (int ud = -1; ud <= 1; ud++)
                    Shapes.Visual(PrimitiveType.Cylinder, "Wheel", rover, new Vector3(lr * 1.3f, 0.45f, ud * 1.2f), new Vector3(0.9f, 0.15f, 0.9f), _palette.Get(new Color(0.3f, 0.3f, 0.32f)), Quaternion.Euler(0, 0, 90));
            Shapes.Visual(PrimitiveType.Cylinder, "Mast", rover, new Vector3(0.6f, 2f, 1f), new Vector3(0.12f, 0.6f, 0.12f), _palette.Get(steel));
            Shapes.Visual(PrimitiveType.Cube, "Camera", rover, new Vector3(0.6f, 2.7f, 1f), new Vector3(0.5f, 0.3f, 0.3f), _palette.Get(new Color(0.3f, 0.3f, 0.32f)));

            // Rocket pad: body, cone nose and four legs.
            var pad = new Vector3(-60f, 0f, 64f);
            // A y scale of 12 makes the body 24 tall. Centred at 14, it spans 2 to 26, so the nose
            // at 26 sits on its top.
            Shapes.Solid(PrimitiveType.Cylinder, "Rocket", theme, pad + Vector3.up * 14f, new Vector3(6f, 12f, 6f), _palette.Get(new Color(0.8f, 0.8f, 0.82f)));
            EraCone(theme, "Nose", pad + Vector3.up * 26f, 3f, 6f, new Color(0.8f, 0.8f, 0.82f), 12, false, 0f);
            for (int leg = 0; leg < 4; leg++)
            {
                // The same yaw turns both the offset and the leg, so each leg sits on a diagonal
                // (45°, 135°, …) and tilts 20° outward.
                Shapes.Solid(PrimitiveType.Cube, "Leg", theme,
                    pad + Quaternion.Euler(0f, leg * 90f + 45f, 0f) * new Vector3(0f, 1.2f, 3.6f),
                    new Vector3(0.3f, 2.6f, 0.3f), _palette.Get(Iron),
                    Quaternion.Euler(0f, leg * 90f + 45f, 0f) * Quaternion.Euler(20f, 0f, 0f));
            }

            // Regolith: small rocks scattered around the base, seeded so the
            // field is the same frame to frame and every load.
            var canyon = new System.Random(4001);
            // Every draw from canyon advances the seeded sequence. Adding, removing or reordering
            // any NextDouble or Next call here reshuffles the whole field. A skipped spot still
            // uses up its two draws, so fewer than 24 rocks can appear.
            for (int rock = 0; rock < 24; rock++)
            {
                // x falls in [-100, 100) and z in [-40, 100).
                var spot = new Vector3(((float)canyon.NextDouble() * 2 - 1) * 100f, 0f,
                    -40f + (float)canyon.NextDouble() * 140f);
                // The quay runs down the -Z axis: never scatter rocks over it,
                // or a rock ends up on top of the boat.
                if (Mathf.Abs(spot.x) < 14f && spot.z < 0f) continue;
                EraCone(theme, "Rock", spot, 0.8f + (float)canyon.NextDouble() * 2f,
                    0.6f + (float)canyon.NextDouble() * 1.6f,
                    Color.Lerp(MarsRed, Color.black, (float)canyon.NextDouble() * 0.25f),
                    5, true, canyon.Next(360));
            }
        }

        // ---------------------------------------------------------------------
        // Chinese hall: a terrace plinth, painted walls behind a surrounding
        // column ring, and three stacked roof tiers.
        private void ChineseHall(Transform parent, Vector3 centre, Vector2 size, float height)
        {
            var hall = Shapes.Group("Hall", parent, centre).transform;
            var cinnabar = new Color(0.72f, 0.15f, 0.12f);
            var roofTile = new Color(0.25f, 0.27f, 0.3f);

            // Terrace plinth and the painted wall body.
            EraBlock(hall, "Base", Vector3.zero, new Vector3(size.x + 2f, 0.5f, size.y + 2f), Granite);
            // Each part is placed at the top of the one below it: walls at 0.5 on the 0.5 plinth,
            // and roof tiers at 0.5 + height, then + 0.6, then + 1.6. A change to one thickness
            // must move every part above it.
            EraBlock(hall, "Walls", Vector3.up * 0.5f, new Vector3(size.x - 2f, height, size.y - 2f), Whitewash);

            // Column ring around the wall line.
            for (int col = 0; col < 6; col++)
                for (int side = -1; side <= 1; side += 2)
                    Shapes.Solid(PrimitiveType.Cylinder, "Column", hall,
                        new Vector3(-size.x / 2f + 0.5f + col * (size.x - 1f) / 5f, 0.5f + height / 2f, side * (size.y / 2f - 0.5f)),
                        new Vector3(0.5f, height / 2f, 0.5f), _palette.Get(cinnabar));

            // Three-tier roof: wide eaves, then a smaller raised tier, then a
            // top tier capping the lot.
            EraBlock(hall, "Roof", Vector3.up * (0.5f + height), new Vector3(size.x + 4f, 0.6f, size.y + 4f), roofTile, solid: false);
            // UpperRoof starts 0.6 up, on top of the 0.6-thick eaves.
            EraBlock(hall, "UpperRoof", Vector3.up * (1.1f + height), new Vector3(size.x * 0.7f, 1.6f, size.y * 0.6f), cinnabar, solid: false);
            // TopRoof starts 1.6 above UpperRoof, on top of its 1.6 thickness.
            EraBlock(hall, "TopRoof", Vector3.up * (2.7f + height), new Vector3(size.x * 0.8f + 2f, 0.5f, size.y * 0.6f + 2f), roofTile, solid: false);

            // Shrink the pavilion's many tiny parts to one draw.
            Batching.Combine(hall.gameObject);
        }

        // Medina 1504
        // ---------------------------------------------------------------------
        // The trade fair square with cloth stalls, wool bales and market
        // scales, rows of houses either side, the church with its bell tower,
        // and the castle on its rise.
        // ---------------------------------------------------------------------
        private void Medina1504World(Transform theme)
        {
            // Main square before the hall.
            Shapes.Visual(PrimitiveType.Cube, "Square", theme, new Vector3(0f, 0.01f, 10f), new Vector3(70f, 0.02f, 50f), _palette.Get(new Color(0.78f, 0.7f, 0.52f)));

            // Dyed cloths rather than a single accent colour: at a glance the
            // Medina reads as the trade fair it was.
            var cloths = new[] { new Color(0.65f, 0.15f, 0.2f), new Color(0.85f, 0.75f, 0.3f), new Color(0.2f, 0.4f, 0.65f) };
            for (int row = 0; row < 3; row++)
            {
                for (int stall = 0; stall < 4; stall++)
                {
                    // Stalls sit at x -24, -8, 8 and 24, in rows at z -4, 8 and 20. Every stall in
                    // a row takes that row's cloth, so cloths needs at least one entry per row.
                    StreetStall(theme, new Vector3(-24f + stall * 16f, 0f, -4f + row * 12f), 0f, cloths[row]);
                }
            }
            // Bales of wool stacked where the wool merchants stood.
            for (int bale = 0; bale < 8; bale++)
            {
                // % and / bind tighter than *, so this gives a 4 × 2 stack: x 24 to 27.9 and z 22
                // and 23.3.
                EraProp(theme, PrimitiveType.Cube, new Vector3(24f + bale % 4 * 1.3f, 0.45f, 22f + bale / 4 * 1.3f),
                    new Vector3(1.1f, 0.9f, 1.0f), Ivory, 8f, "prop.wool_bale");
            }

            // Market scales in the middle of the square.
            var scales = new Vector3(16f, 0f, 2f);
            EraBlock(theme, "ScalesTable", scales, new Vector3(1.2f, 0.9f, 0.8f), Timber);
            Shapes.Visual(PrimitiveType.Cube, "ScalesBeam", theme, scales + Vector3.up * 1.5f, new Vector3(0.8f, 0.04f, 0.04f), _palette.Get(Bronze));
            for (int pan = -1; pan <= 1; pan += 2)
            {
                // Pans hang 0.3 below the beam at each end, 0.38 out on either side, just inside
                // the beam's 0.4 half-length.
                Shapes.Visual(PrimitiveType.Cylinder, "Pan", theme, scales + new Vector3(pan * 0.38f, 1.2f, 0), new Vector3(0.3f, 0.02f, 0.3f), _palette.Get(Bronze));
            }

            EraSign(theme, new Vector3(-8f, 0, -30f), 0f, "era.medina_1504.fair", new Color(0.55f, 0.15f, 0.2f), new Color(0.98f, 0.85f, 0.4f));
            // Two rows of houses, one on either side of the square.
            for (int house = 0; house < 8; house++)
            {
                // Houses 0 to 3 go on the -x street and 4 to 7 on the +x street, each at z -12, 1,
                // 14 and 27.
                var street = house < 4 ? -1 : 1;
                var pos = new Vector3(street * 44f, 0, -12f + house % 4 * 13f);
                // The yaw sign flips with the street, so the two rows are turned mirror-wise to
                // each other.
                EraHouse(theme, pos, new Vector3(11f, 8f, 8f), street * -90f, Plaster, RoofTile, 2);
                // The -street offset always puts the three pillars on the side nearer the square
                // (x 0).
                for (int pillar = -1; pillar <= 1; pillar++) EraColumn(theme, pos + new Vector3(-street * 5.5f, 0, pillar * 4f), 3f, 0.2f, Granite);
            }

            // The church and its bell tower.
            var llotja = new Vector3(30f, 0, 52f);
            EraBlock(theme, "SanAntolin", llotja, new Vector3(14f, 12f, 26f), GoldenStone);
            EraBlock(theme, "BellTower", llotja + new Vector3(-4f, 0, -14f), new Vector3(6f, 26f, 6f), GoldenStone);

            // The hill: a castle on the rise.
            var hinningls = new Vector3(-60f, 0, 72f);
            EraHill(theme, "MotaRise", hinningls, 30f, 5f, new Color(0.6f, 0.6f, 0.4f));
            // The castle is raised by the hill's 5 height, so it sits on top of the rise.
            var chapel = hinningls + Vector3.up * 5f;
            EraBlock(theme, "Walls", chapel, new Vector3(18f, 9f, 16f), Brick);
            // Offsets of ±9 and ±8 are half the 18 × 16 wall footprint, which puts a tower on each
            // corner.
            for (int tower = -1; tower <= 1; tower += 2)
                for (int corner = -1; corner <= 1; corner += 2)
                    EraBlock(theme, "Tower", chapel + new Vector3(tower * 9f, 0, corner * 8f), new Vector3(3.5f, 11f, 3.5f), Brick);
            EraBlock(theme, "Keep", chapel + new Vector3(4f, 0, 3f), new Vector3(8f, 22f, 8f), Color.Lerp(Brick, Color.black, 0.08f));

            // One clustered pass of trees.
            EraTrees(theme, "trees", 10, new Vector3(60f, 0, -30f), new Vector2(20f, 20f), 4101, 0f);
        }

        // Chengdu 1024
        // ---------------------------------------------------------------------
        // The exchange office hall with its cash table and seals, stacked iron
        // coins, market stalls and a tea table, a row of Money Market halls,
        // and a pagoda off to the north-east.
        private void Chengdu1024World(Transform theme)
        {
            // The office: a main hall with a cash table in front.
            var yard = new Vector3(0, 0, 36f);
            // The hall plinth is size + 2, so it is 14 deep and covers z 29 to 43. The cash table
            // at z 27 therefore stands just in front of it.
            ChineseHall(theme, yard, new Vector2(22f, 12f), 5f);
            // Cash table: paper money laid out with seals beside it.
            EraTableOf(theme, yard + new Vector3(0, 0, -9f), new Vector3(3f, 0.9f, 1.2f),
                PrimitiveType.Cube, new Vector3(0.4f, 0.01f, 0.25f), new Color(0.95f, 0.9f, 0.75f), 8, "prop.banknote");
            for (int plaque = 0; plaque < 4; plaque++)
                Shapes.Visual(PrimitiveType.Cylinder, "Seal", theme, yard + new Vector3(-1 + plaque * 0.6f, 0.95f, -9.3f), new Vector3(0.12f, 0.03f, 0.12f), _palette.Get(new Color(0.8f, 0.12f, 0.1f)));
            EraSign(theme, yard + new Vector3(8f, 0, -12f), 0f, "era.chengdu_1024.office", new Color(0.7f, 0.12f, 0.1f), new Color(0.98f, 0.85f, 0.4f));

            // Stacked iron coins out front.
            for (int coin = 0; coin < 6; coin++)
                EraProp(theme, PrimitiveType.Cylinder, new Vector3(-14f + (coin % 3) * 0.9f, 0.3f, 14f + (coin / 3) * 0.9f),
                    new Vector3(0.6f, 0.3f, 0.6f), Iron, 12f, "prop.iron_coins");
            var stallRow = new[] { new Color(0.75f, 0.2f, 0.15f), new Color(0.3f, 0.5f, 0.3f), new Color(0.85f, 0.65f, 0.2f) };
            for (int stall = 0; stall < 3; stall++)
            {
                StreetStall(theme, new Vector3(14f + stall * 7f, 0f, -6f), 0f, stallRow[stall]);
            }
            EraTableOf(theme, new Vector3(30f, 0f, 2f), new Vector3(2f, 0.9f, 1f),
                PrimitiveType.Cylinder, new Vector3(0.35f, 0.06f, 0.35f), new Color(0.35f, 0.25f, 0.15f), 6, "prop.tea_cake");

            // Money Market stalls: a row of low tiled buildings in their own
            // compound to the west.
            for (int shop = 0; shop < 4; shop++)
            {
                // Halls are 20 apart along z (-20, 0, 20, 40). Their plinths are 10 deep, which
                // leaves a 10-unit lane between neighbours.
                ChineseHall(theme, new Vector3(-50f, 0f, -20f + shop * 20f), new Vector2(12f, 8f), 3.5f);
            }

            // Pagoda: five shrinking storeys with eaves and a spire, well clear
            // of the cash square off to the north-east.
            var gate = new Vector3(60f, 0f, 50f);
            for (int storey = 0; storey < 5; storey++)
            {
                // Widths shrink by 1.4 per storey: 9, 7.6, 6.2, 4.8, 3.4. Starting at 9 keeps the
                // top storey positive, so a sixth storey would still be 2 wide.
                var huge = 9f - storey * 1.4f;
                EraBlock(theme, "Storey", gate + Vector3.up * (storey * 4.5f), new Vector3(huge, 3.8f, huge), Whitewash);
                // Each eave starts at the top of its 3.8-tall storey and overhangs by 1.5 on every
                // side. The storeys are 4.5 apart.
                EraBlock(theme, "Eaves", gate + Vector3.up * (storey * 4.5f + 3.8f), new Vector3(huge + 3f, 0.4f, huge + 3f), new Color(0.25f, 0.27f, 0.3f), solid: false);
            }
            EraCone(theme, "Spire", gate + Vector3.up * 22.7f, 1.2f, 5f, new Color(0.85f, 0.65f, 0.25f), 8, false, 0f);

            // The fixed seed lays the trees out the same way on every load. The scenes use seeds
            // 4101 and 4201, so the two groves differ.
            EraTrees(theme, "trees", 12, new Vector3(-20f, 0, 60f), new Vector2(30f, 8f), 4201, 0f);
        }
    }
}
