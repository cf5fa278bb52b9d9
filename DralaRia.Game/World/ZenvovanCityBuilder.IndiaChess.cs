/*
 * Builds six period scenes, each laid out by one `...World` method: a Greek theatre and sanctuary,
 * a Lydian mint and bazaar, a palace with a giant chess board, a Roman aqueduct with a crane, a
 * port with lighthouse and mill, and a school with a chess table. Each method takes a theme
 * transform as the parent and places primitives at fixed coordinates, through the class's shared
 * helpers (`EraBlock`, `EraProp`, `EraSign`, `EraTrees`, `Shapes`) and its `_palette` of
 * materials. `EraElephant` is a helper that only the chess palace uses. The elephant and the
 * aqueduct are built under their own group, then passed to `Batching.Combine` once every part
 * exists.
 */
using DralaRia.Dialogue;
using DralaRia.Learning;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        private void EpidaurusWorld(Transform theme)
        {
            // The orchestra, thymele, tiers and skene are all offset from this point, so moving it
            // moves the theatre. The sign and the sacred half use absolute coordinates and stay
            // put.
            Vector3 pitch = new Vector3(0, 0, 40);

            // A Unity cylinder is 2 units tall at scale 1, so a y scale of 0.02 makes a 0.04-thick
            // disc. Centred at y 0.02, it spans ground level to 0.04.
            Shapes.Visual(PrimitiveType.Cylinder, "Orchestra", theme, pitch + Vector3.up * 0.02f,
                new Vector3(20, 0.02f, 20), _palette.Get(new Color(0.86f, 0.78f, 0.60f)));

            // thymele
            EraBlock(theme, "Thymele", pitch, new Vector3(1f, 0.8f, 1), Limestone);

            // cavea - ten tiers
            EraTiers(theme, pitch, 12f, 10, 0.6f, 210f, Limestone);

            // skene - the backdrop building that hides the acting.
            Vector3 skeneAt = pitch + new Vector3(0, 0, -15);
            // The skene sits at z 25 (40 - 15), and its wall block is pushed a further 2 back to z
            // 23.
            EraBlock(theme, "Skene", skeneAt + new Vector3(0, 0, -2),
                new Vector3(20, 5, 3), Limestone);
            // The colonnade runs 18 units across, from x -9 to 9, one unit in front of `skeneAt`.
            EraColonnade(theme, skeneAt + new Vector3(-9, 0, 1), skeneAt + new Vector3(9, 0, 1), 8, 3f, 0.25f, Limestone);
            EraTableOf(theme, skeneAt + new Vector3(12, 0, -1), new Vector3(2, 0.9f, 1), PrimitiveType.Sphere,
                new Vector3(0.4f, 0.5f, 0.15f), Linen, 4, "prop.theatre_mask");

            // The theatre sign is not relative to `pitch`, so it lands at z -30 whatever the
            // orchestra's position.
            EraSign(theme, new Vector3(10, 0, -30), 0, "era.epidaurus.theatre",
                new Color(0.45f, 0.30f, 0.20f), Marble);

            // The sacred half: temple, abaton and its colonnade.
            EraTemple(theme, new Vector3(-50, 0, -12), new Vector2(10f, 18f), 5f, Limestone, RoofTile, true);
            // The abaton and its colonnade share x -50 with the temple, and the colonnade spans
            // the 24 units from -62 to -38 at z 20.
            EraBlock(theme, "Abaton", new Vector3(-50, 0, 24), new Vector3(26, 4, 6), Whitewash);
            EraColonnade(theme, new Vector3(-62, 0, 20), new Vector3(-38, 0, 20), 9, 3.6f, 0.25f, Limestone);
            // Each scene passes a different number as the last `EraTrees` argument: 2801, 2901,
            // 3001, 3101, 3301.
            EraTrees(theme, "trees", 18, new Vector3(55, 0, -10), new Vector2(25, 50), 2801);
        }

        private void SardisWorld(Transform theme)
        {
            // the mint
            Vector3 mint = new Vector3(-20, 0, 10);
            // The mint workshop, fire, anvils, coin table and sign are all placed relative to
            // `mint`, at (-20, 0, 10).
            EraWorkshop(theme, mint, new Vector2(14, 8), 4f, Mud, RoofTile);
            EraFire(theme, mint + new Vector3(4, 0, 2));
            // Two anvils, at x offsets -4 and -1 from the mint.
            for (int i = 0; i < 2; i++)
            {
                EraBlock(theme, "Anvil", mint + new Vector3(-4 + i * 3, 0, 1),
                    new Vector3(0.8f, 0.9f, 0.8f), Iron);
            }
            // electrum coins
            EraTableOf(theme, mint + new Vector3(-1, 0, 3), new Vector3(3, 0.9f, 1.2f), PrimitiveType.Cylinder,
                new Vector3(0.25f, 0.02f, 0.25f), new Color(0.92f, 0.78f, 0.40f), 8, "prop.electrum_coin");
            EraSign(theme, mint + new Vector3(0, 0, -9), 0, "era.sardis.mint",
                new Color(0.45f, 0.25f, 0.35f), new Color(0.95f, 0.8f, 0.4f));

            // Five fleeces lie in a row at x 28, at z -20, -14, -8, -2 and 4. Each is turned a
            // further 23 degrees (0, 23, 46, 69, 92), so they don't look stamped.
            for (int i = 0; i < 5; i++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Fleece", theme,
                    new Vector3(28, 0.05f, -20 + i * 6), new Vector3(1.4f, 0.08f, 1.0f),
                    _palette.Get(Ivory), Quaternion.Euler(0, i * 23, 0));
            }

            // bazaar
            Color[] awnings = { new Color(0.6f, 0.25f, 0.45f), new Color(0.85f, 0.6f, 0.2f), new Color(0.25f, 0.45f, 0.6f) };
            // The loop bound must match the length of `awnings`: stall i takes `awnings[i]`. The
            // stalls stand at x -6, 1 and 8, all turned 180 degrees.
            for (int i = 0; i < 3; i++)
            {
                StreetStall(theme, new Vector3(-6 + i * 7, 0, 30), 180, awnings[i]);
            }
            // The six houses form a 3 by 2 grid. `i % 3` picks the column (x -50, -38, -26) and
            // the colour step (0, 0.15, 0.30 of the way from mud to ivory). `i / 3` picks the row
            // (z 30 or 44).
            for (int i = 0; i < 6; i++)
                EraBlock(theme, "House", new Vector3(-50 + (i % 3) * 12, 0, 30 + (i / 3) * 14),
                         new Vector3(7f, 3.5f, 6f), Color.Lerp(Mud, Ivory, 0.15f * (i % 3)));

            // acropolis
            Vector3 citadel = new Vector3(-60, 0, 85);
            EraHill(theme, "Citadel", citadel, 36f, 30f, new Color(0.7f, 0.6f, 0.45f));
            // The palace is lifted by the same 30 that is passed to `EraHill`.
            EraBlock(theme, "Palace", citadel + Vector3.up * 30f, new Vector3(14, 6, 10),
                Limestone);

            // The trees are scattered around (60, 0, 30) over a 12 by 50 area.
            EraTrees(theme, "trees", 10, new Vector3(60, 0, 30), new Vector2(12, 50), 2901);
        }

        private void IndiaChessWorld(Transform theme)
        {
            Vector3 palace = new Vector3(0, 0, 40);
            // The platform is 1.2 high. That height recurs below as the base of the columns, the
            // roof and the chess board.
            EraBlock(theme, "Platform", palace, new Vector3(40, 1.2f, 30), Sandstone);
            // Two steps lead up the front. The lower, 0.4-high step lies farther out (offset
            // -16.2) and the 0.8-high one closer (-15.5).
            EraBlock(theme, "Step", palace + new Vector3(0, 0, -16.2f), new Vector3(8, 0.4f, 1.2f), Sandstone);
            EraBlock(theme, "Step", palace + new Vector3(0, 0, -15.5f), new Vector3(8, 0.8f, 0.8f), Sandstone);

            // columns round the edge and a flat roof
            for (int ix = 0; ix < 5; ix++)
            {
                // Walks a 5 by 4 grid: x -16, -8, 0, 8, 16 and z -7, 0, 7, 14 relative to the
                // palace.
                for (int iz = 0; iz < 4; iz++)
                {
                    // Keeps only grid points on the outer ring. Of the 20 points, the 3 by 2
                    // interior is skipped, which leaves 14 columns. Since `ix` and `iz` never
                    // leave their ranges, `<= 0` and `>= 4` mean the first and last index.
                    if (ix <= 0 || ix >= 4 || iz <= 0 || iz >= 3)
                    {
                        // The columns stand on the platform top (y 1.2) and are 5 tall.
                        EraColumn(theme, palace + new Vector3(-16 + ix * 8, 1.2f, -10 + iz * 7 + 3),
                            5f, 0.4f, Sandstone);
                    }
                }
            }
            // The roof sits at y 6.2, the platform's 1.2 plus the 5 of the columns. Its z offset
            // of 3 centres it over the column rows, which span z -7 to 14.
            EraBlock(theme, "Roof", palace + new Vector3(0, 6.2f, 3),
                new Vector3(34, 0.8f, 23), Sandstone, 0, false);
            // Three domes, at x -11, 0 and 11, sit on the roof at y 7.2.
            for (int i = -1; i <= 1; i++)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Dome", theme,
                    palace + new Vector3(i * 11, 7.2f, 3), new Vector3(6, 5, 6),
                    _palette.Get(Whitewash));
            }

            EraSign(theme, palace + new Vector3(12, 0, -18), 0, "era.india_chess.palace",
                new Color(0.70f, 0.25f, 0.30f), new Color(0.98f, 0.85f, 0.40f));

            // the board, raised onto the platform
            Vector3 board = palace + new Vector3(0, 1.2f, 0);
            // Eight squares at a 1.3 pitch cover 10.4 units, so the 10.6 board leaves a thin rim.
            // The squares are 1.22 wide, so 0.08 gaps of dark board show between them.
            Shapes.Visual(PrimitiveType.Cube, "Board", theme,
                board + Vector3.up * 0.01f, new Vector3(10.6f, 0.02f, 10.6f),
                _palette.Get(new Color(0.35f, 0.20f, 0.12f)));
            for (int ix = 0; ix < 8; ix++)
            {
                for (int iz = 0; iz < 8; iz++)
                {
                    // The square centres run from (0 - 3.5) * 1.3 = -4.55 to (7 - 3.5) * 1.3 =
                    // 4.55 on both axes.
                    Shapes.Visual(PrimitiveType.Cube, "Square", theme,
                        board + new Vector3((ix - 3.5f) * 1.3f, 0.025f, (iz - 3.5f) * 1.3f),
                        new Vector3(1.22f, 0.02f, 1.22f),
                        _palette.Get(new Color(0.93f, 0.82f, 0.60f)));
                }
            }
            // `heights` and `shapes` are read per file index `i`, so both must keep 8 entries.
            // They are mirror-symmetric, so the two outer files match, and so on inward.
            float[] heights = { 0.45f, 0.55f, 0.60f, 0.70f, 0.85f, 0.60f, 0.55f, 0.45f };
            PrimitiveType[] shapes = { PrimitiveType.Cube, PrimitiveType.Capsule, PrimitiveType.Sphere, PrimitiveType.Cylinder,
                                       PrimitiveType.Cylinder, PrimitiveType.Sphere, PrimitiveType.Capsule, PrimitiveType.Cube };
            // `side` takes only -1 (ivory) and +1 (red). It flips the z of both ranks, so the two
            // armies face each other.
            for (int side = -1; side <= 1; side += 2)
            {
                Color c = side < 0 ? Ivory : new Color(0.65f, 0.15f, 0.12f);
                for (int i = 0; i < 8; i++)
                {
                    float x = (i - 3.5f) * 1.3f;
                    // Pawns stand at z = side * 2.5 * 1.3 = ±3.25, the centres of the second and
                    // seventh rows. A cylinder with y scale 0.25 is 0.5 tall, so centred at 0.3 it
                    // rests 0.05 above the board.
                    EraProp(theme, PrimitiveType.Cylinder, board + new Vector3(x, 0.3f, side * 2.5f * 1.3f),
                            new Vector3(0.45f, 0.25f, 0.45f), c, 0.5f, "prop.chess_piece");
                    // A Unity cylinder is twice as tall as its y scale, so its scale is halved to
                    // make it `heights[i]` tall. For example, 0.70 becomes a y scale of 0.35.
                    Vector3 scale = shapes[i] == PrimitiveType.Cylinder
                        ? new Vector3(0.6f, heights[i] / 2, 0.6f) : new Vector3(0.6f, heights[i], 0.6f);
                    // Back-rank pieces sit at z = ±3.5 * 1.3 = ±4.55, the edge rows. The y of
                    // `heights[i] / 2 + 0.06` lifts the piece's centre by half its height plus a
                    // small gap above the board.
                    EraProp(theme, shapes[i],
                        board + new Vector3(x, heights[i] / 2 + 0.06f, side * 3.5f * 1.3f), scale, c, 0.8f, "prop.chess_piece");
                }
            }

            EraElephant(theme, new Vector3(-36, 0, 2), 60);
            EraElephant(theme, new Vector3(-44, 0, 14), 100);
            // Three camels stand on a diagonal, at x 36, 37.5, 39 and z -6, -1.5, 3, each turned
            // 20 degrees.
            for (int i = 0; i < 3; i++)
                _vehicles.Camel(theme, new Vector3(36 + i * 1.5f, 0, -6 + i * 4.5f), 20);

            // Four bales stand in a row along z (-8, -6.8, -5.6, -4.4). A y of 0.4 is half their
            // 0.8 height, so they rest on the ground.
            for (int i = 0; i < 4; i++)
                EraProp(theme, PrimitiveType.Cube, new Vector3(30, 0.4f, -8 + i * 1.2f), new Vector3(1, 0.8f, 0.9f),
                        new Color(0.75f, 0.6f, 0.40f), 8f, "prop.bale");

            EraTrees(theme, "palms", 16, new Vector3(-60, 0, -20), new Vector2(20, 40), 3001);
        }

        /// <summary>
        /// Builds one elephant inside a group that is turned by `yaw` about the vertical axis, so
        /// every part below uses local coordinates with the head toward +z. Body and legs go
        /// through `Shapes.Solid`; head, ears, trunk, tusks and blanket go through `Shapes.Visual`.
        /// The group is combined last.
        /// </summary>
        private void EraElephant(Transform parent, Vector3 position, float yaw)
        {
            Transform e = Shapes.Group("Elephant", parent, position, Quaternion.Euler(0, yaw, 0)).transform;
            Material skin = _palette.Get(new Color(0.55f, 0.53f, 0.52f));

            // The body sphere is 2.2 tall, centred at 2.3, so it spans y 1.2 to 3.4. That overlaps
            // the leg tops at 1.5, so no gap shows.
            Shapes.Solid(PrimitiveType.Sphere, "Body", e, new Vector3(0, 2.3f, 0), new Vector3(2.4f, 2.2f, 3.6f), skin);
            // The nested ±1 loops place four legs at x ±0.7 and z ±1.1. A cylinder with y scale
            // 0.75 is 1.5 tall, so centred at 0.75 it stands on the ground.
            for (int dx = -1; dx <= 1; dx += 2)
            {
                for (int dz = -1; dz <= 1; dz += 2)
                {
                    Shapes.Solid(PrimitiveType.Cylinder, "Leg", e, new Vector3(dx * 0.7f, 0.75f, dz * 1.1f),
                        new Vector3(0.6f, 0.75f, 0.6f), skin);
                }
            }
            Shapes.Visual(PrimitiveType.Sphere, "Head", e, new Vector3(0, 2.9f, 1.9f), new Vector3(1.5f, 1.5f, 1.4f), skin);
            // The ears are mirrored: `s` flips both their x position and their 20-degree turn.
            for (int s = -1; s <= 1; s += 2)
                Shapes.Visual(PrimitiveType.Cube, "Ear", e, new Vector3(s * 0.85f, 2.9f, 1.6f),
                    new Vector3(0.08f, 1.2f, 1f), skin, Quaternion.Euler(0, s * 20, 0));
            // The trunk hangs ahead of and below the head, tipped 10 degrees about x. The tusks
            // below are pitched 70 degrees, so they point mostly forward.
            Shapes.Visual(PrimitiveType.Cylinder, "Trunk", e, new Vector3(0, 1.7f, 2.55f),
                new Vector3(0.35f, 0.9f, 0.35f), skin, Quaternion.Euler(10, 0, 0));
            for (int s = -1; s <= 1; s += 2)
                Shapes.Visual(PrimitiveType.Cylinder, "Tusk", e, new Vector3(s * 0.35f, 2.3f, 2.6f),
                    new Vector3(0.1f, 0.35f, 0.1f), _palette.Get(Ivory), Quaternion.Euler(70, 0, 0));

            // The blanket sits at y 3.45, just above the body's top at 3.4.
            Shapes.Visual(PrimitiveType.Cube, "Blanket", e, new Vector3(0, 3.45f, -0.2f),
                new Vector3(1.8f, 0.1f, 1.8f), _palette.Get(new Color(0.75f, 0.2f, 0.25f)));
            // Called after every part is created, so all of them are under the group when it is
            // combined.
            Batching.Combine(e.gameObject);
        }

        private void SegoviaWorld(Transform theme)
        {
            // The real upright aqueduct: piers under a parabolic profile, an arch
            // between each pair, a lower arch where the span is tall, and the
            // water channel on top.
            Transform aq = Shapes.Group("Aqueduct", theme, new Vector3(0, 0, 40)).transform;
            // The stride is 5 from -102.5 to 102.5, which gives 42 piers. Halves and whole numbers
            // are exact in floats, so the last x is exactly 102.5.
            for (float x = -102.5f; x <= 102.5f; x += 5f)
            {
                // This is a parabola with 12100 = 110 squared. For example, at x = 0 the height is
                // 28.5, and at x = ±102.5 it is 6 + 22.5 * 0.1317 ≈ 8.96.
                float height = 6f + 22.5f * (1f - x * x / 12100f);
                EraBlock(aq, "Pier", new Vector3(x, 0, 0), new Vector3(2.4f, height, 2.4f), Granite);
                // The last pier has no right-hand neighbour, so the loop stops before adding an
                // arch. That leaves 41 arches.
                if (x + 5f > 102.5f) break;
                Vector3 at = new Vector3(x + 2.5f, 0, 0);
                // This must stay the same formula as `height`, just evaluated at the next pier's
                // x.
                float nextHeight = 6f + 22.5f * (1f - (x + 5f) * (x + 5f) / 12100f);
                // Each arch takes the lower of its two piers, so it never rises above the shorter
                // one.
                float top = Mathf.Min(height, nextHeight);
                // The arch is 1.6 thick and centred 0.8 below `top`, so its upper face is flush
                // with the pier top.
                Shapes.Visual(PrimitiveType.Cube, "Arch", aq, at + Vector3.up * (top - 0.8f), new Vector3(5, 1.6f, 2.4f), _palette.Get(Granite));
                // The second tier appears only between piers whose lower one exceeds 16. For
                // example, the span from 72.5 to 77.5 has `top` ≈ 17.33 and gets one; the span
                // from 77.5 to 82.5 has `top` ≈ 15.84 and doesn't.
                if (top > 16f)
                {
                    Shapes.Visual(PrimitiveType.Cube, "LowerArch", aq, at + Vector3.up * (top * 0.5f), new Vector3(5, 1.4f, 2.4f), _palette.Get(Granite));
                }
                // The channel is 0.6 tall and centred 0.3 above `top`, so it sits on the arch. At
                // 1.2 wide it is half the pier depth.
                Shapes.Visual(PrimitiveType.Cube, "Channel", aq, at + Vector3.up * (top + 0.3f), new Vector3(5, 0.6f, 1.2f),
                    _palette.Get(Color.Lerp(Granite, Color.black, 0.15f)));
            }
            Batching.Combine(aq.gameObject);

            EraSign(theme, new Vector3(-8, 0, -30), 0, "era.segovia.aqueduct",
                new Color(0.55f, 0.20f, 0.15f), Ivory);
            // The road is 90 long along z, centred at -5, so it spans z -50 to 40.
            Shapes.Visual(PrimitiveType.Cube, "Road", theme, new Vector3(0, 0.02f, -5), new Vector3(5, 0.03f, 90),
                _palette.Get(new Color(0.56f, 0.54f, 0.50f)));
            EraColumn(theme, new Vector3(4, 0, -20), 2.2f, 0.35f, Granite);

            // the treadwheel crane that does the raising
            Vector3 crane = new Vector3(-30, 0, 10);
            // Two masts, mirrored by `s`: each stands 1.2 to the side and is tilted 8 degrees, the
            // two in opposite directions.
            for (int s = -1; s <= 1; s += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "Mast", theme, crane + new Vector3(s * 1.2f, 4, 0), new Vector3(0.3f, 8, 0.3f),
                    _palette.Get(Timber), Quaternion.Euler(0, 0, -s * 8));
            }
            Shapes.Visual(PrimitiveType.Cube, "Jib", theme, crane + new Vector3(0, 8, 2), new Vector3(0.3f, 0.3f, 5), _palette.Get(Timber));
            Transform wheel = Shapes.Group("Treadwheel", theme, crane + new Vector3(0, 3.2f, -2)).transform;
            // The cylinder is turned 90 degrees about z, so its axis lies along the group's x. The
            // 12 degrees per second is therefore set on x of the unrotated group, which is the
            // axle.
            Shapes.Visual(PrimitiveType.Cylinder, "Wheel", wheel, Vector3.zero, new Vector3(6, 0.6f, 6),
                _palette.Get(Color.Lerp(Timber, Color.white, 0.15f)), Quaternion.Euler(0, 0, 90));
            wheel.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(12, 0, 0);

            for (int i = 0; i < 4; i++)
            {
                // The blocks are laid at x -24, -21.4, -18.8 and -16.2, with the last `EraBlock`
                // argument stepping by 7.
                Vector3 blockAt = new Vector3(-24 + i * 2.6f, 0, 2);
                EraBlock(theme, "GraniteBlock", blockAt, new Vector3(2, 1, 1.2f), Granite, i * 7);
                for (int s = -1; s <= 1; s += 2)
                {
                    // Two dark patches, 0.4 either side of centre, lie at y 1.01, just above the
                    // top of the 1-high block.
                    Shapes.Visual(PrimitiveType.Cube, "TongHole", theme,
                        blockAt + new Vector3(s * 0.4f, 1.01f, 0), new Vector3(0.12f, 0.02f, 0.12f),
                        _palette.Get(GreyboxPalette.Dark));
                }
            }
            // The houses form a 4 by 2 grid: x -50, -20, 10, 40 and z 70 or 86.
            for (int i = 0; i < 8; i++)
                EraHouse(theme, new Vector3(-50 + (i % 4) * 30, 0, 70 + (i / 4) * 16), new Vector3(9, 5, 7), 180,
                         Whitewash, RoofTile, 1);

            EraTrees(theme, "trees", 14, new Vector3(60, 0, -20), new Vector2(30, 25), 3101);
        }

        private void OstiaWorld(Transform theme)
        {
            Shapes.Visual(PrimitiveType.Cube, "Quay", theme, new Vector3(0, 0.02f, 47), new Vector3(230, 0.05f, 6), _palette.Get(Limestone));
            // Nine bollards from x -40 to 40. A y scale of 0.4 gives a 0.8-tall cylinder, so
            // centred at 0.4 it stands on the ground.
            for (float x = -40; x <= 40; x += 10)
                Shapes.Solid(PrimitiveType.Cylinder, "Bollard", theme, new Vector3(x, 0.4f, 49), new Vector3(0.5f, 0.4f, 0.5f), _palette.Get(Granite));
            Ship(theme, new Vector3(-20, 0, 58), 18, 6, 1, false, -1);
            Ship(theme, new Vector3(30, 0, 62), 14, 5, 1, false, 0);
            Amphoras(theme, new Vector3(-6, 0, 38), 12, 3201);
            Amphoras(theme, new Vector3(10, 0, 40), 8, 3202);
            EraSign(theme, new Vector3(8, 0, 30), 0, "era.ostia.port", new Color(0.55f, 0.20f, 0.15f), Ivory);

            // The lighthouse: a tower on a mole, the fire at the top.
            Vector3 light = new Vector3(70, 0, 92);
            // The stack chains by height: the mole's top is -1.4 + 1.6 = 0.2, and each tier's y is
            // the previous y plus its height (0.2 + 10 = 10.2, 10.2 + 8 = 18.2, 18.2 + 5 = 23.2).
            // The fire sits at 23.2. Changing one height means shifting every y above it.
            EraBlock(theme, "Mole", light + Vector3.down * 1.4f, new Vector3(14, 1.6f, 14), Limestone);
            EraBlock(theme, "Lighthouse1", light + Vector3.up * 0.2f, new Vector3(8, 10, 8), Limestone);
            EraBlock(theme, "Lighthouse2", light + Vector3.up * 10.2f, new Vector3(6, 8, 6), Limestone);
            EraBlock(theme, "Lighthouse3", light + Vector3.up * 18.2f, new Vector3(4, 5, 4), Limestone);
            EraFire(theme, light + Vector3.up * 23.2f);
            // warehouse bays with five doors each
            for (int i = 0; i < 2; i++)
            {
                // Two warehouses 30 wide at x -50 and -16, leaving a 4-unit gap between them.
                Vector3 wh = new Vector3(-50 + i * 34, 0, 14);
                EraBlock(theme, "Horrea", wh, new Vector3(30, 7, 14), Brick);
                // The doors sit at x offsets -12 to 12, six apart. At z -7.02 they sit just in
                // front of the face 7 from the centre of the 14-deep block.
                for (int d = 0; d < 5; d++)
                    Shapes.Visual(PrimitiveType.Cube, "Door", theme, wh + new Vector3(-12 + d * 6, 1.5f, -7.02f),
                        new Vector3(2, 3, 0.06f), _palette.Get(GreyboxPalette.Dark));
            }
            // the mill
            Vector3 mill = new Vector3(24, 0, 2);
            // The base cylinder is 0.8 tall and stands on the ground, so the cone starts at its
            // top, y 0.8.
            Shapes.Solid(PrimitiveType.Cylinder, "MillBase", theme, mill + Vector3.up * 0.4f, new Vector3(2.2f, 0.4f, 2.2f), _palette.Get(Granite));
            EraCone(theme, "Meta", mill + Vector3.up * 0.8f, 0.9f, 1.2f, new Color(0.45f, 0.43f, 0.42f), 8, true, 0);
            Shapes.Visual(PrimitiveType.Cylinder, "Catillus", theme, mill + Vector3.up * 1.6f, new Vector3(1.6f, 0.5f, 1.6f), _palette.Get(new Color(0.45f, 0.43f, 0.42f)));
            // The 4-long bar passes through the upper stone at the same height, 1.6.
            Shapes.Visual(PrimitiveType.Cube, "Bar", theme, mill + Vector3.up * 1.6f, new Vector3(4, 0.15f, 0.15f), _palette.Get(Timber));
            for (int i = 0; i < 3; i++)
                EraProp(theme, PrimitiveType.Capsule, mill + new Vector3(3, 0.45f, -1 + i * 0.9f), new Vector3(0.6f, 0.45f, 0.6f), Ivory, 6f, "prop.flour_sack");

            // A row of four houses at x -40, -26, -12 and 2.
            for (int i = 0; i < 4; i++)
                EraHouse(theme, new Vector3(-40 + i * 14, 0, -24), new Vector3(10, 6, 8), 0, new Color(0.85f, 0.6f, 0.45f), RoofTile, 2);
        }

        private void Toledo1283World(Transform theme)
        {
            // the school: desks with open books and inkwells, shelves behind
            Vector3 school = new Vector3(-10, 0, 22);
            EraWorkshop(theme, school, new Vector2(20, 10), 5f, Whitewash, RoofTile);
            for (int i = 0; i < 4; i++)
            {
                // The desks lie 4.6 apart, at x offsets -7, -2.4, 2.2 and 6.8.
                Vector3 desk = school + new Vector3(-7 + i * 4.6f, 0, 0);
                EraBlock(theme, "Desk", desk, new Vector3(1.8f, 0.85f, 1), Timber);
                // The open books tilt alternately +4 and -4 degrees about z, by desk parity.
                Shapes.Visual(PrimitiveType.Cube, "Book", theme, desk + new Vector3(0, 0.9f, 0),
                    new Vector3(0.8f, 0.04f, 0.55f), _palette.Get(Ivory), Quaternion.Euler(0, 0, i % 2 == 0 ? 4 : -4));
                EraProp(theme, PrimitiveType.Cylinder, desk + new Vector3(0.65f, 0.95f, 0.2f), new Vector3(0.12f, 0.06f, 0.12f),
                        GreyboxPalette.Dark, 0.2f, "prop.inkwell");
            }
            EraBlock(theme, "Shelves", school + new Vector3(0, 0, 4.2f), new Vector3(14, 3, 0.8f), Timber);
            // Fourteen books span x -6.5 to 6.5 across the 14-wide shelves. `i % 2` alternates
            // their height between 1.6 and 2.6, and `i % 3` cycles three cover colours.
            for (int i = 0; i < 14; i++)
            {
                Color cover = i % 3 == 0 ? new Color(0.55f, 0.20f, 0.15f)
                    : i % 3 == 1 ? new Color(0.20f, 0.30f, 0.50f) : new Color(0.40f, 0.30f, 0.15f);
                // z 3.75 places the books just in front of the shelf face, which is 0.4 in front
                // of its 4.2 centre at 3.8.
                Shapes.Visual(PrimitiveType.Cube, "Books", theme, school + new Vector3(-6.5f + i, 1.6f + (i % 2), 3.75f),
                    new Vector3(0.8f, 0.6f, 0.1f), _palette.Get(cover));
            }
            EraSign(theme, school + new Vector3(0, 0, -9), 0, "era.toledo_1283.school",
                new Color(0.45f, 0.20f, 0.40f), new Color(0.98f, 0.85f, 0.40f));

            // a chess table with two stools
            Vector3 chess = new Vector3(14, 0, -8);
            EraBlock(theme, "ChessTable", chess, new Vector3(1.4f, 0.8f, 1.4f), Timber);
            // A 0.15 pitch over 8 squares gives a 1.2 board on the 1.4 table. y 0.81 lifts it just
            // over the 0.8 table top. `(ix + iz) % 2` alternates light and dark.
            for (int ix = 0; ix < 8; ix++)
            {
                for (int iz = 0; iz < 8; iz++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Square", theme,
                        chess + new Vector3((ix - 3.5f) * 0.15f, 0.81f, (iz - 3.5f) * 0.15f),
                        new Vector3(0.15f, 0.01f, 0.15f),
                        _palette.Get((ix + iz) % 2 == 0 ? Ivory : new Color(0.25f, 0.15f, 0.10f)));
                }
            }
            // Six pieces at x -0.5 to 0.5, 0.2 apart. Even `i` are ivory, on the -0.45 side; odd
            // `i` are red, on the +0.45 side.
            for (int i = 0; i < 6; i++)
                EraProp(theme, PrimitiveType.Cylinder, chess + new Vector3(-0.5f + i * 0.2f, 0.88f, i % 2 == 0 ? -0.45f : 0.45f),
                        new Vector3(0.09f, 0.06f, 0.09f), i % 2 == 0 ? Ivory : new Color(0.65f, 0.15f, 0.12f), 0.1f, "prop.chess_piece");
            // One stool on each side, 1.3 out along z, matching the sides the pieces are split
            // between.
            for (int side = -1; side <= 1; side += 2)
                EraBlock(theme, "Stool", chess + new Vector3(0, 0, side * 1.3f), new Vector3(0.5f, 0.45f, 0.5f), Timber);

            for (int i = 0; i < 6; i++)
            {
                // The first three houses go to x -44, the rest to x 44, with z -24, -8, 8 from `i
                // % 3`. `side * -90` turns the left row by 90 and the right row by -90.
                int side = i < 3 ? -1 : 1;
                EraHouse(theme, new Vector3(side * 44, 0, -24 + (i % 3) * 16), new Vector3(10, 6, 8), side * -90, Whitewash, RoofTile, 2);
            }
            Cathedral(theme, new Vector3(40, 0, 40));
            EraTrees(theme, "trees", 10, new Vector3(-60, 0, 60), new Vector2(20, 12), 3301);
        }
    }
}
