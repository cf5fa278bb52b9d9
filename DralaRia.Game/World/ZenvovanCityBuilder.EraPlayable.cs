/*
 * Builds era-themed scenes under a supplied theme transform by placing primitive shapes and
 * helper-built blocks, signs, lamps, props, hills and trees at fixed offsets. The four world
 * methods each lay out one scene. The smaller helpers (colonnade, temple, table of props,
 * amphoras, seat tiers, room light) build repeated structures from a few parameters. All materials
 * go through the shared _palette lookup, and labels use _context fonts. Random placement uses
 * fixed seeds or seeds derived from position, so repeated builds give the same layout.
 */
using System;
using DralaRia.Content;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Lays out a boulevard lined with lamps and houses, an open-fronted café hall set up for a
        /// screening, and a four-legged lattice tower.
        /// </summary>
        private void Paris1895World(Transform theme)
        {
            Color stone = new Color(0.94f, 0.88f, 0.74f);
            Color cream = new Color(0.45f, 0.5f, 0.58f);
            // The strip is 110 long (22 × 5) and centred on the origin, so it spans z -55 to 55
            // and covers the lamp rows below, which run from -46 to 50.
            Shapes.Visual(PrimitiveType.Cube, "Boulevard", theme, new Vector3(0f, 0.02f, 0f),
                new Vector3(18f, 0.04f, 22f * 5f), _palette.Get(new Color(0.62f, 0.6f, 0.56f)));
            // The side loop yields only -1 and 1 because it steps by 2, giving one lamp at x = ±10
            // per z step; how many steps fit between -46 and 50 depends on CoastMargin.
            for (float z = -46f; z <= 50f; z += CoastMargin)
                for (int side = -1; side <= 1; side += 2)
                    EraLamp(theme, new Vector3(side * 10f, 0f, z));

            // Six houses at x = -24, with z at -40, -23, -6, 11, 28 and 45.
            for (int i = 0; i < 6; i++)
                EraHouse(theme, new Vector3(-24f, 0f, -40f + i * 17f),
                    new Vector3(16f, 15f, SecretClearOfBoats), 90f, stone, cream, floors: 5);

            Vector3 cafe = new Vector3(24f, 0f, 6f);
            // The hall has a back wall at +7 and side walls at z = ±8 but no wall on the -x side;
            // the label, sign and tables sit on that open side.
            EraBlock(theme, "HallBack", cafe + new Vector3(7f, 0f, 0f), new Vector3(0.6f, 6f, 16f), stone);
            for (int side = -1; side <= 1; side += 2)
                EraBlock(theme, "HallSide", cafe + new Vector3(0f, 0f, side * 8f), new Vector3(14.6f, 6f, 0.6f), stone);
            EraBlock(theme, "HallRoof", cafe + new Vector3(0f, 6f, 0f), new Vector3(15.4f, 0.4f, 17f), cream, solid: false);
            // At y 6.9 the label sits just above the roof top (6 + 0.4) on the open side, turned
            // -90° to face -x.
            Shapes.ExtrudedLabel("GRAND CAFÉ", theme, cafe + new Vector3(-7.2f, 6.9f, 0f), 1f,
                new Color(0.95f, 0.8f, 0.35f), new Color(0.6f, 0.45f, 0.2f), depth: 0.05f, font: _context.Fonts.Heavy)
                .localRotation = Quaternion.Euler(0f, -90f, 0f);
            // The screen at x 6.6 sits just in front of the back wall, whose 0.6 thickness puts
            // its inner face at 6.7.
            Shapes.Visual(PrimitiveType.Cube, "Screen", theme, cafe + new Vector3(6.6f, 3f, 0f),
                new Vector3(0.05f, 3f, 5f), _palette.Get(Color.white, glow: true));
            // A 5 by 6 seat grid. Rows step -1.4 in x from 3.8 to -1.8, and columns step 1.6 in z
            // from -4 to 4. Each back is offset -0.25 in x, on the side away from the screen.
            for (int row = 0; row < 5; row++)
                for (int col = 0; col < 6; col++)
                {
                    Vector3 seat = cafe + new Vector3(3.8f - row * 1.4f, 0f, -4f + col * 1.6f);
                    Shapes.Solid(PrimitiveType.Cube, "Chair", theme, seat + Vector3.up * 0.45f,
                        new Vector3(0.5f, 0.06f, 0.5f), _palette.Get(new Color(0.55f, 0.15f, 0.2f)));
                    Shapes.Visual(PrimitiveType.Cube, "ChairBack", theme, seat + new Vector3(-0.25f, 0.75f, 0f),
                        new Vector3(0.05f, 0.6f, 0.5f), _palette.Get(new Color(0.55f, 0.15f, 0.2f)));
                }
            // The position named screen is actually where the projector goes, at x -5.5, behind
            // the last seat row at -1.8.
            Vector3 screen = cafe + new Vector3(-5.5f, 0f, 0f);
            Shapes.Solid(PrimitiveType.Cube, "ProjectorStand", theme, screen + Vector3.up * 0.6f,
                new Vector3(0.7f, 1.2f, 0.7f), _palette.Get(Timber));
            // The body's centre at 1.45 equals the stand's top (1.2) plus half the body's 0.5
            // height, so the body rests on the stand.
            Shapes.Solid(PrimitiveType.Cube, "Cinematographe", theme, screen + Vector3.up * 1.45f,
                new Vector3(0.6f, 0.5f, 0.45f), _palette.Get(new Color(0.55f, 0.35f, 0.2f)));
            // The beam is centred 6 past the projector and is 12 long, so relative to the café it
            // runs from x -5.5 to 6.5 and ends at the screen; a 7° roll about z tilts it.
            Shapes.Visual(PrimitiveType.Cube, "LightBeam", theme, screen + new Vector3(6f, 2.2f, 0f),
                new Vector3(12f, 0.25f, 0.25f), _palette.Get(new Color(1f, 0.97f, 0.85f), glow: true),
                Quaternion.Euler(0f, 0f, 7f));
            EraSign(theme, cafe + new Vector3(-10f, 0f, -10f), -90f, "era.paris_1895.poster",
                new Color(0.15f, 0.15f, 0.2f), new Color(1f, 0.85f, 0.4f));
            EraCafeTable(theme, cafe + new Vector3(-10f, 0f, 2f));
            EraCafeTable(theme, cafe + new Vector3(-10f, 0f, 6f));

            Vector3 tower = new Vector3(60f, 0f, 88f);
            Color iron = new Color(0.55f, 0.38f, 0.25f);
            // Legs face 45°, 135°, 225° and 315° and sit 9 out from the axis.
            for (int lattice = 0; lattice < 4; lattice++)
            {
                Quaternion facing = Quaternion.Euler(0f, lattice * 90f + 45f, 0f);
                // Rotating by facing after the -20° pitch tilts each leg in its own frame, so the
                // top leans toward the tower axis, away from the leg's outward offset.
                Shapes.Solid(PrimitiveType.Cube, "Leg", theme, tower + facing * new Vector3(0f, CoastMargin, 9f),
                    new Vector3(2.4f, 26f, 2.4f), _palette.Get(iron),
                    facing * Quaternion.Euler(-20f, 0f, 0f));
            }
            EraBlock(theme, "FirstFloor", tower + Vector3.up * 22f, new Vector3(SecretClearOfBoats, 2f, SecretClearOfBoats), iron, solid: false);
            for (int lattice = 0; lattice < 4; lattice++)
            {
                Quaternion facing = Quaternion.Euler(0f, lattice * 90f + 45f, 0f);
                // Upper legs sit 2.6 out at height 36, with a gentler -8° lean inward.
                Shapes.Visual(PrimitiveType.Cube, "Upper", theme, tower + facing * new Vector3(0f, 36f, 2.6f),
                    new Vector3(1.4f, 28f, 1.4f), _palette.Get(iron), facing * Quaternion.Euler(-8f, 0f, 0f));
            }
            EraBlock(theme, "SecondFloor", tower + Vector3.up * 48f, new Vector3(6f, 1.5f, 6f), iron, solid: false);
            EraCone(theme, "Top", tower + Vector3.up * 49.5f, 2.2f, 26f, iron, solid: false);
        }

        /// <summary>
        /// Lays out a running track with straight and curved stepped seating, a finish line, flags,
        /// entrance pillars, and a hill topped by a columned building.
        /// </summary>
        private void AthensWorld(Transform theme)
        {
            Color marble = Marble;
            Color clay = new Color(0.82f, 0.6f, 0.42f);
            Shapes.Visual(PrimitiveType.Cube, "Track", theme, new Vector3(0f, 0.02f, PlatformLength),
                new Vector3(PlatformLength, 0.04f, 22f * 5f), _palette.Get(clay));
            for (int row = 0; row < 6; row++)
            {
                // Each row steps 2 outward and grows 1 taller: row 0 is 1 high at radius 17, row 5
                // is 6 high at radius 27.
                float rise = 2f * row;
                for (int side = -1; side <= 1; side += 2)
                    EraBlock(theme, "Seats", new Vector3(side * (17f + rise), 0f, 22f),
                        new Vector3(2.2f, 1f + row * 1f, 96f), marble);
                // Curved ends: discrete wedges approximating a half-annulus.
                for (int wedge = 0; wedge <= 12; wedge++)
                {
                    // Thirteen wedges from -90° to 90° in 15° steps form a half circle toward +z.
                    // At -90° and 90° the rotated offset is (∓radius, 0, 0), which lines up with
                    // the straight rows at x = ±radius.
                    float angle = -90f + wedge * 15f;
                    float radius = 17f + rise;
                    Vector3 at = new Vector3(0f, 0f, 70f) +
                        Quaternion.Euler(0f, angle, 0f) * new Vector3(0f, 0f, radius);
                    // Each wedge is as wide as one 15° arc (2πr/24) plus 0.4 overlap to close
                    // gaps; for radius 17 that is about 4.45 + 0.4 = 4.85.
                    EraBlock(theme, "CurveSeats", at, new Vector3(2f * radius * Mathf.PI / 24f + 0.4f,
                        1f + row * 1f, 2.2f), marble, yaw: angle);
                }
            }
            Shapes.Visual(PrimitiveType.Cube, "FinishLine", theme, new Vector3(0f, 0.05f, 50f),
                new Vector3(PlatformLength, 0.04f, 0.6f), _palette.Get(Color.white));
            Color purple = new Color(0.1f, 0.35f, 0.75f);
            // Even i go to x -26 and odd i to x 26. Integer division i / 2 gives 0, 0, 1, 1, 2, 2,
            // so there are three facing pairs spaced PlatformLength apart in z.
            for (int i = 0; i < 6; i++)
                EraFlag(theme, new Vector3(i % 2 == 0 ? -26f : 26f, 6f, -10f + (i / 2) * PlatformLength),
                    4f, purple, Snow);
            for (int side = -1; side <= 1; side += 2)
                EraBlock(theme, "Propylaea", new Vector3(side * CoastMargin, 0f, -24f), new Vector3(3f, 6f, 3f), marble);

            Vector3 hill = new Vector3(-70f, 0f, 70f);
            EraHill(theme, "Acropolis", hill, 34f, 14f, new Color(0.72f, 0.65f, 0.5f));
            // The summit height matches the 14 passed to EraHill for the hill.
            Vector3 summit = hill + Vector3.up * 14f;
            EraBlock(theme, "Stylobate", summit, new Vector3(9f, 0.8f, 18f), Limestone);
            // Two rows of six columns at x = ±3.8, with z from -7.5 to 7.5 in steps of 3. They
            // stand on the 0.8 stylobate and are 5 tall, so their tops reach 5.8, where the roof
            // is placed.
            for (int side = -1; side <= 1; side += 2)
                for (int i = 0; i < 6; i++)
                    EraColumn(theme, summit + new Vector3(side * 3.8f, 0.8f, -7.5f + i * 3f), 5f, 0.4f, Limestone);
            EraBlock(theme, "Roof", summit + Vector3.up * 5.8f, new Vector3(9f, 1f, 18f), Limestone, solid: false);
            EraTrees(theme, "trees", 14, new Vector3(70f, 0f, 0f), new Vector2(SprintLength, 50f), 2401, 0f);
        }

        /// <summary>
        /// Lays out a brick hospital with windows, a lab of benches with microscopes and dishes,
        /// street vehicles, a telephone box, lamps and a clock tower.
        /// </summary>
        private void London1928World(Transform theme)
        {
            Vector3 hospital = new Vector3(-20f, 0f, PlatformLength);
            EraBlock(theme, "Hospital", hospital + new Vector3(0f, 5f, 4f),
                new Vector3(34f, SecretClearOfBoats, SecretClearOfBoats), Brick);
            // A 3 by 8 window grid: x from -14 to 14 in steps of 4, y at 7, 11 and 15.
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 8; col++)
                    Shapes.Visual(PrimitiveType.Cube, "Window", theme,
                        hospital + new Vector3(-14f + col * 4f, 7f + row * 4f, -3.05f), new Vector3(1.6f, 2f, 0.06f),
                        _palette.Get(new Color(0.85f, 0.9f, 0.95f)));
            EraSign(theme, hospital + new Vector3(10f, 0f, -12f), 180f, "era.london_1928.hospital",
                new Color(0.15f, JettyDeck, 0.45f), Snow);
            EraWorkshop(theme, hospital + new Vector3(0f, 0f, 4f), new Vector2(34f, SecretClearOfBoats), 5f,
                new Color(0.9f, 0.88f, 0.82f), Brick);
            for (int i = 0; i < 3; i++)
            {
                // Benches sit at x -10, -2 and 6 relative to the hospital. On each, the microscope
                // is at -1.5 and the four dishes run from 0.2 to 2.0 in x.
                Vector3 micro = hospital + new Vector3(-10f + i * 8f, 0f, 6f);
                Shapes.Solid(PrimitiveType.Cube, "Bench", theme, micro + Vector3.up * 0.9f,
                    new Vector3(5f, 0.1f, 1.6f), _palette.Get(new Color(0.3f, 0.3f, 0.32f)));
                Shapes.Solid(PrimitiveType.Cube, "BenchBase", theme, micro + Vector3.up * 0.42f,
                    new Vector3(4.8f, 0.85f, 1.4f), _palette.Get(Timber));
                Vector3 lens = micro + new Vector3(-1.5f, 0.95f, 0f);
                Shapes.Visual(PrimitiveType.Cube, "MicroscopeFoot", theme, lens + Vector3.up * 0.04f,
                    new Vector3(0.35f, 0.08f, 0.4f), _palette.Get(GreyboxPalette.Dark));
                Shapes.Visual(PrimitiveType.Cylinder, "MicroscopeTube", theme, lens + new Vector3(0f, 0.35f, 0.05f),
                    new Vector3(0.1f, 0.25f, 0.1f), _palette.Get(GreyboxPalette.Dark),
                    Quaternion.Euler(-15f, 0f, 0f));
                for (int dish = 0; dish < 4; dish++)
                {
                    Vector3 petri = micro + new Vector3(0.2f + dish * 0.6f, 1f, 0f);
                    IslandProp(Shapes.Solid(PrimitiveType.Cylinder, "Dish", theme, petri,
                        new Vector3(0.45f, 0.03f, 0.45f), _palette.Get(new Color(0.95f, 0.9f, 0.7f))),
                        0.2f, 0f, "prop.culture_dish");
                    // Only the third dish on the middle bench gets the mould disc, so exactly one
                    // of the twelve dishes is marked.
                    if (i == 1 && dish == 2)
                        Shapes.Visual(PrimitiveType.Cylinder, "Mould", theme, petri + Vector3.up * 0.04f,
                            new Vector3(0.18f, 0.01f, 0.18f), _palette.Get(new Color(0.45f, 0.7f, 0.35f)));
                }
            }
            Transform bus = Shapes.Group("DoubleDecker", theme, new Vector3(8f, 0f, -10f)).transform;
            Color red = new Color(0.8f, 0.12f, 0.12f);
            // The lower body spans y 0.5 to 2.7; the upper deck is shorter and set 0.3 back.
            Shapes.Bevel("Lower", bus, new Vector3(0f, 1.6f, 0f), new Vector3(2.4f, 2.2f, 8f), 0.2f, _palette.Get(red));
            Shapes.Bevel("Upper", bus, new Vector3(0f, 3.8f, -0.3f), new Vector3(2.4f, 2f, 7.4f), 0.2f, _palette.Get(red));
            for (int deck = 0; deck < 2; deck++)
                for (int side = -1; side <= 1; side += 2)
                    Shapes.Visual(PrimitiveType.Cube, "Windows", bus,
                        new Vector3(side * 1.22f, 2f + deck * 2.1f, -0.3f), new Vector3(0.04f, 0.8f, 6.4f),
                        _palette.Get(new Color(0.85f, 0.92f, 0.95f)));
            for (int side = -1; side <= 1; side += 2)
                for (int end = -1; end <= 1; end += 2)
                    Shapes.Visual(PrimitiveType.Cylinder, "Wheel", bus,
                        new Vector3(side * 1.15f, 0.5f, end * 2.8f), new Vector3(1f, 0.1f, 1f),
                        _palette.Get(GreyboxPalette.Dark), Quaternion.Euler(0f, 0f, 90f));
            Transform box = Shapes.Group("TelephoneBox", theme, new Vector3(SecretClearOfBoats, 0f, SecretClearOfBoats)).transform;
            Shapes.Solid(PrimitiveType.Cube, "Box", box, new Vector3(0f, 1.3f, 0f), new Vector3(1f, 2.6f, 1f), _palette.Get(red));
            // The dome's centre at 2.65 sits on the 2.6 top of the box.
            Shapes.Visual(PrimitiveType.Sphere, "Dome", box, new Vector3(0f, 2.65f, 0f), new Vector3(1.05f, 0.4f, 1.05f), _palette.Get(red));
            for (int taxi = 0; taxi < 2; taxi++)
            {
                Transform cab = Shapes.Group("Taxi", theme, new Vector3(-6f, 0f, -30f + taxi * 9f)).transform;
                Shapes.Bevel("Body", cab, new Vector3(0f, 0.9f, 0f), new Vector3(1.8f, 1f, 4f), 0.15f,
                    _palette.Get(new Color(0.12f, 0.12f, 0.14f)));
                Shapes.Bevel("Cabin", cab, new Vector3(0f, 1.8f, -0.4f), new Vector3(1.6f, 0.9f, 2f), 0.15f,
                    _palette.Get(new Color(0.12f, 0.12f, 0.14f)));
            }
            for (float z = -50f; z <= 10f; z += CoastMargin)
                EraLamp(theme, new Vector3(18f, 0f, z));

            Vector3 bridge = new Vector3(70f, 0f, InteriorSpacing);
            EraBlock(theme, "ClockTower", bridge, new Vector3(10f, 48f, 10f), new Color(0.85f, 0.78f, PlatformRise));
            for (int face = 0; face < 4; face++)
            {
                Quaternion turn = Quaternion.Euler(0f, face * 90f, 0f);
                // Each face is pushed 5.05 out along its turned -z, just past the tower's 5
                // half-width. The 90° pitch points the disc outward, and the four turns put one
                // disc on each side at height 40.
                Shapes.Visual(PrimitiveType.Cylinder, "ClockFace", theme,
                    bridge + Vector3.up * 40f + turn * new Vector3(0f, 0f, -5.05f), new Vector3(6f, 0.05f, 6f),
                    _palette.Get(new Color(1f, 0.97f, 0.85f), glow: true), turn * Quaternion.Euler(90f, 0f, 0f));
            }
            // The spire starts at 48, the tower block's full height.
            EraCone(theme, "ClockSpire", bridge + Vector3.up * 48f, 7f, SecretClearOfBoats, Slate, solid: false);
            EraTrees(theme, "trees", 12, new Vector3(-70f, 0f, -30f), new Vector2(SprintLength, SprintLength), 2301);
        }

        /// <summary>
        /// Places columns evenly from one point to the other, ends included, and lays one beam over
        /// their tops. For 14 columns from x -26 to 26 the spacing is 52 / 13 = 4. A single column
        /// goes at the midpoint, which also avoids dividing by columns - 1 = 0.
        /// </summary>
        private void EraColonnade(Transform parent, Vector3 from, Vector3 to, int columns, float height, float radius, Color colour)
        {
            for (int i = 0; i < columns; i++)
                EraColumn(parent, Vector3.Lerp(from, to, columns == 1 ? 0.5f : i / (float)(columns - 1)), height, radius, colour);
            Vector3 along = to - from;
            // The beam is 3 radii wide and overhangs each end by 1.5 radii. LookRotation aligns
            // its length with the from-to direction.
            Shapes.Visual(PrimitiveType.Cube, "Beam", parent, (from + to) / 2f + Vector3.up * (height + 0.3f),
                new Vector3(radius * 3f, 0.6f, along.magnitude + radius * 3f), _palette.Get(colour),
                Quaternion.LookRotation(along.normalized));
        }

        /// <summary>
        /// Builds a temple in its own group: steps, a stylobate and a perimeter of columns. When
        /// built is false, column heights are random and no cella, beam or roof is added.
        /// </summary>
        private void EraTemple(Transform parent, Vector3 centre, Vector2 size, float height, Color stone, Color roof, bool built = true)
        {
            Transform group = Shapes.Group("Temple", parent, centre).transform;
            EraBlock(group, "Steps", Vector3.zero, new Vector3(size.x + 2f, 0.5f, size.y + 2f), stone);
            EraBlock(group, "Stylobate", Vector3.up * 0.5f, new Vector3(size.x, 0.5f, size.y), stone);
            // Perimeter peristyle; in a ruin each column survives at a random
            // fraction of its full height.
            int across = Mathf.Max(2, Mathf.RoundToInt(size.x / 2.6f));
            // Column counts are about one per 2.6 units, with a minimum of 2 so the spacing
            // divisor (count - 1) is never zero. For 10 × 20 that gives 4 across and 8 along,
            // spaced 2.8 and about 2.63 apart, with 0.8 margins.
            int along = Mathf.Max(2, Mathf.RoundToInt(size.y / 2.6f));
            // The seed comes from the centre's position, so each placement gets its own but
            // repeatable ruin. The Acropolis call below passes centre (70, 16, 76), giving
            // round(490 + 76) = 566.
            System.Random rng = new System.Random(Mathf.RoundToInt(centre.x * 7f + centre.z));
            for (int i = 0; i < across; i++)
                for (int j = 0; j < along; j++)
                {
                    // Interior grid cells are skipped. For the 4 × 8 case this leaves 2·4 + 2·8 −
                    // 4 = 20 columns.
                    bool perimeter = i == 0 || i == across - 1 || j == 0 || j == along - 1;
                    if (!perimeter)
                        continue;
                    Vector3 column = new Vector3(-size.x / 2f + 0.8f + i * (size.x - 1.6f) / (across - 1),
                        1f, -size.y / 2f + 0.8f + j * (size.y - 1.6f) / (along - 1));
                    // Ruined heights range from 25% to 100% of full height. Random numbers are
                    // drawn only for ruins.
                    float columnHeight = built ? height : height * (0.25f + 0.75f * (float)rng.NextDouble());
                    EraColumn(group, column, columnHeight, 0.4f, stone);
                }
            if (!built)
                // A ruin keeps its steps; the roof is gone.
                return;
            // The cella is inset 2 on each side in x and 2.5 in z, inside the column ring.
            EraBlock(group, "Cella", Vector3.up, new Vector3(size.x - 4f, height, size.y - 5f), stone);
            EraBlock(group, "Beam", Vector3.up * (1f + height), new Vector3(size.x, 0.8f, size.y), stone, solid: false);
            // Low pitch: half-width over a modest rise.
            float roofRun = Mathf.Sqrt(size.x * size.x / 4f + 1.44f);
            // The rise of 1.2 over a half-width slope gives the run as the hypotenuse (1.44 =
            // 1.2²). For width 10 the run is √26.44 ≈ 5.14 and the pitch is about 13.5°. Each
            // panel is centred at ±width/4 and tilted toward the other so they meet at the ridge.
            float pitch = Mathf.Atan2(1.2f, size.x / 2f) * Mathf.Rad2Deg;
            for (int side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Cube, "Roof", group, new Vector3(side * size.x / 4f, height + 2.4f, 0f),
                    new Vector3(roofRun + 0.3f, 0.2f, size.y + 0.4f), _palette.Get(roof), Quaternion.Euler(0f, 0f, -side * pitch));
            // Only built temples reach this call; ruins return before it, so their parts stay
            // separate objects.
            Batching.Combine(group.gameObject);
        }

        /// <summary>
        /// Places a timber table and sets count props on it in rows of four.
        /// </summary>
        private void EraTableOf(Transform parent, Vector3 position, Vector3 size, PrimitiveType type, Vector3 scale,
            Color colour, int count, string id)
        {
            EraBlock(parent, "Table", position, size, Timber);
            for (int i = 0; i < count; i++)
            {
                // Four slots span the table length with 0.3 margins. On a table 3 long they fall
                // at -1.2, -0.4, 0.4 and 1.2.
                float along = -size.x / 2f + 0.3f + (i % 4) * (size.x - 0.6f) / 3f;
                // For indexes 0–7, i / 4 gives row 0 at -0.2 depth and row 1 at +0.2 depth; with
                // depth 1.4 that is ±0.28.
                float across = ((i / 4) - 0.5f) * size.z * 0.4f;
                EraProp(parent, type, position + new Vector3(along, size.y + scale.y + 0.02f, across), scale, colour, 0.2f, id);
            }
        }

        /// <summary>
        /// Places count amphora props in rows of four, spaced 0.8 in x and z.
        /// </summary>
        private void Amphoras(Transform parent, Vector3 centre, int count, int seed)
        {
            System.Random rng = new System.Random(seed);
            for (int i = 0; i < count; i++)
            {
                // Each gets up to 0.2 of seeded jitter in x and z. PlatformRise is used both for
                // the height offset and for the vertical scale.
                Vector3 at = centre + new Vector3((i % 4) * 0.8f, PlatformRise, (i / 4) * 0.8f) +
                    new Vector3((float)rng.NextDouble() * 0.2f, 0f, (float)rng.NextDouble() * 0.2f);
                EraProp(parent, PrimitiveType.Capsule, at, new Vector3(0.5f, PlatformRise, 0.5f), Terracotta, 4f, "prop.amphora");
            }
        }

        /// <summary>
        /// Builds curved seating tiers around a centre. arc is in degrees, each tier is 1.8 further
        /// out and rise taller than the one before, and the group is batched at the end.
        /// </summary>
        private void EraTiers(Transform parent, Vector3 centre, float inner, int tiers, float rise, float arc, Color stone)
        {
            Transform theatre = Shapes.Group("Tiers", parent, centre).transform;
            for (int tier = 0; tier < tiers; tier++)
            {
                float radius = inner + tier * 1.8f;
                // Seat count is the arc length divided by 2.2, rounded up. With inner 10 and arc
                // 180, the first tier is about 31.4 long and gets 15 seats.
                int seats = Mathf.CeilToInt(radius * arc * Mathf.Deg2Rad / 2.2f);
                for (int seat = 0; seat < seats; seat++)
                {
                    // Adding 0.5 centres each seat in its slot, so the tier is symmetric about
                    // angle 0.
                    float angle = -arc / 2f + (seat + 0.5f) * arc / seats;
                    Vector3 at = Quaternion.Euler(0f, angle, 0f) * new Vector3(0f, 0f, radius);
                    // Each seat is its slot's arc length plus 0.25 overlap; in the example that is
                    // 31.4 / 15 + 0.25 ≈ 2.34.
                    EraBlock(theatre, "Seats", at, new Vector3(radius * arc * Mathf.Deg2Rad / seats + 0.25f, rise * (tier + 1), 1.9f),
                        stone, yaw: angle);
                }
            }
            Batching.Combine(theatre.gameObject);
        }

        private void EraRoomLight(Transform parent, Vector3 position, Color colour, float range)
        {
            // Creates a point light under the parent. SetParent with false keeps the local
            // transform, so the position set next is relative to the parent.
            GameObject source = new GameObject("RoomLight");
            Light light = source.AddComponent<Light>();
            source.transform.SetParent(parent, false);
            source.transform.localPosition = position;
            light.type = LightType.Point;
            light.color = colour;
            light.range = range;
            light.intensity = 1.4f;
        }

        private void AthensAgoraWorld(Transform theme)
        {
            // The agora civic core: a square with a long stoa and market
            // stalls, then the Pnyx hill and the ruined temple on the Acropolis.
            Shapes.Visual(PrimitiveType.Cube, "Agora", theme, new Vector3(0f, 0.01f, 10f),
                new Vector3(60f, 0.02f, 50f), _palette.Get(new Color(0.85f, 0.8f, 0.68f)));
            Transform stoa = Shapes.Group("Stoa", theme, new Vector3(0f, 0f, 40f)).transform;
            EraBlock(stoa, "BackWall", new Vector3(0f, 0f, 3f), new Vector3(54f, 6f, 1.2f), Limestone);
            EraColonnade(stoa, new Vector3(-26f, 0f, -3f), new Vector3(26f, 0f, -3f), 14, 5.4f, 0.35f, Limestone);
            EraBlock(stoa, "Roof", new Vector3(0f, 6f, 0f), new Vector3(55f, 0.6f, 7.5f), RoofTile, solid: false);
            // The stall colours below are indexed by stall number, so the array's four entries
            // match the four loop passes.
            EraSign(theme, new Vector3(-8f, 0f, -34f), 0f, "era.athens_agora.agora", new Color(0.2f, 0.35f, 0.6f), Marble);
            Color[] awnings =
            {
                new Color(0.75f, JettyDeck, 0.2f),
                new Color(0.2f, 0.4f, 0.7f),
                new Color(0.85f, 0.6f, 0.2f),
                new Color(0.3f, PlatformRise, 0.3f)
            };
            // Stalls start at x -18 and are spaced CoastMargin apart along x.
            for (int stall = 0; stall < 4; stall++)
                StreetStall(theme, new Vector3(-18f + stall * CoastMargin, 0f, -6f), 0f, awnings[stall]);
            Amphoras(theme, new Vector3(16f, 0f, 8f), 8, 2701);
            EraTableOf(theme, new Vector3(-14f, 0f, 14f), new Vector3(3f, 0.9f, 1.4f), PrimitiveType.Cube,
                new Vector3(0.3f, 0.04f, 0.22f), Terracotta, 8, "prop.ostrakon");

            Vector3 pnyx = new Vector3(-62f, 0f, 58f);
            EraHill(theme, "Pnyx", pnyx, 30f, 8f, new Color(0.62f, 0.6f, 0.42f));
            // The bema and its step sit at height 8, the height passed to EraHill for the Pnyx.
            EraBlock(theme, "Bema", pnyx + new Vector3(0f, 8f, 3f), new Vector3(4f, 1.2f, 3f), Limestone);
            EraBlock(theme, "BemaStep", pnyx + new Vector3(0f, 8f, 1f), new Vector3(2f, 0.6f, 1f), Limestone);
            EraSign(theme, new Vector3(-40f, 0f, 30f), 30f, "era.athens_agora.pnyx", new Color(0.2f, 0.35f, 0.6f), Marble);

            Vector3 summit = new Vector3(70f, 0f, 76f);
            EraHill(theme, "Acropolis", summit, 34f, 16f, new Color(0.72f, 0.65f, 0.5f));
            // Passing built: false places a seeded ruin at the 16-high summit, with random column
            // heights, no roof and no batching.
            EraTemple(theme, summit + Vector3.up * 16f, new Vector2(10f, 20f), 5f, Marble, RoofTile, built: false);
            // Six drums lie at x from -6 to 6 in steps of 2.4, each turned 30° more than the last.
            for (int drum = 0; drum < 6; drum++)
                EraBlock(theme, "Drum", summit + new Vector3(-6f + drum * 2.4f, 16f, -12f),
                    new Vector3(1.4f, 0.8f, 1.4f), Marble, yaw: drum * 30f);
            EraTrees(theme, "trees", 12, new Vector3(-70f, 0f, -30f), new Vector2(22f, 22f), 2702);
        }
    }
}
