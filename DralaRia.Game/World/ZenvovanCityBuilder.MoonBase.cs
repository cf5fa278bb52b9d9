/*
 * Builds six period scenes as greybox geometry, each under the theme transform passed to its
 * method. Every method places its buildings, workshop rooms, props, signs and scenery at fixed
 * coordinates. It does this through the class's shared Era* helpers and the Shapes primitives, and
 * takes colours from _palette.Get. The only shared state is the _palette and _vehicles members,
 * and no method calls another here, so the scenes can be built in any order. The moon-base rocks
 * come from a fixed-seed generator, so they land in the same place on every build.
 */
using DralaRia.Content;
using DralaRia.Core;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        private void Strasbourg1604World(Transform theme)
        {
            // Anchor for the post-house group; the stable, horses, mail bags and sign are all
            // placed as offsets from it, so moving this one vector moves the whole group.
            Vector3 post = new Vector3(22f, 0f, 20f);
            EraHouse(theme, post, new Vector3(14f, 8f, 10f), 180f, Plaster, RoofTile, 2);
            EraBlock(theme, "Stable", post + new Vector3(12f, 0f, 0f),
                new Vector3(8f, 4f, 9f), Timber, 0f, true);
            // Two horses at x offsets 8 and 10.5 from the post, both facing 180 degrees; the first
            // is brown and the second pale, with the same dark second colour for both.
            for (int horse = 0; horse < 2; horse++)
            {
                _vehicles.Horse(theme, post + new Vector3(8f + horse * 2.5f, 0f, -8f), 180f,
                    horse == 0 ? new Color(0.35f, 0.22f, 0.12f) : new Color(0.85f, 0.8f, 0.72f),
                    new Color(0.15f, 0.1f, 0.08f));
            }
            // The night-ride story modelled in props: mail bags.
            for (int i = 0; i < 4; i++)
            {
                // Four mail bags in a row at x offsets -4, -3, -2 and -1 from the post, each
                // raised 0.35 on y, matching the 0.35 y scale.
                EraProp(theme, PrimitiveType.Capsule,
                    post + new Vector3(-4f + i * 1f, 0.35f, -7f),
                    new Vector3(0.5f, 0.35f, 0.5f), new Color(0.6f, 0.45f, 0.3f),
                    2f, "prop.mail_bag");
            }
            EraSign(theme, post + new Vector3(-8f, 0f, -8f), 0f,
                "era.strasbourg_1604.post", new Color(0.85f, 0.65f, 0.15f), GreyboxPalette.Dark);

            // Practice room: the 1604 printing press.
            Vector3 press = new Vector3(-16f, 0f, 22f);
            EraWorkshop(theme, press, new Vector2(12f, 8f), 4.5f, Plaster, RoofTile);
            EraPress(theme, press + new Vector3(-2f, 0f, 0f), 0f);
            EraTableOf(theme, press + new Vector3(3f, 0f, 0f), new Vector3(2f, 0.9f, 1.2f),
                PrimitiveType.Cube, new Vector3(0.45f, 0.03f, 0.32f),
                Ivory, 8, "prop.newspaper");
            EraSign(theme, press + new Vector3(0f, 0f, -7f), 0f,
                "era.strasbourg_1604.press", new Color(0.2f, 0.3f, 0.5f), Ivory);

            // Reference street: half-timbered houses.
            Material beam = _palette.Get(new Color(0.35f, 0.2f, 0.12f), false);
            // Six houses spaced 18 apart on x, from -50 to 40, all on the line z = 58;
            // even-indexed houses use Plaster and odd ones a warmer cream, so neighbours
            // alternate.
            for (int i = 0; i < 6; i++)
            {
                Vector3 house = new Vector3(-50f + i * 18f, 0f, 58f);
                EraHouse(theme, house, new Vector3(10f, 10f, 8f), 180f,
                    i % 2 == 0 ? Plaster : new Color(0.95f, 0.85f, 0.7f), RoofTile, 3);
                // Three upright beams at brace = -1, 0 and 1, set TubeHeight either side of the
                // house centre, plus one horizontal beam below. The z offset of -4.03 sits just
                // past half the 8-unit house depth, so the timbers lie on the front face instead
                // of inside the wall.
                for (int brace = -1; brace <= 1; brace++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Beam", theme,
                        house + new Vector3(brace * TubeHeight, 5f, -4.03f),
                        new Vector3(0.3f, 10f, 0.06f), beam);
                }
                Shapes.Visual(PrimitiveType.Cube, "Beam", theme,
                    house + new Vector3(0f, 5f, -4.03f), new Vector3(10f, 0.3f, 0.06f), beam);
            }

            // Reference cathedral: nave, front, tower and spire in pink sandstone.
            Vector3 cathedral = new Vector3(60f, 0f, 96f);
            Color sandstone = new Color(0.78f, 0.5f, 0.45f);
            // The nave, front, tower and spire share one sandstone colour and the cathedral
            // anchor. The tower is raised 40, the front's height, and the spire 60, front plus
            // tower, so each piece stacks on the one below.
            EraBlock(theme, "Nave", cathedral + new Vector3(0f, 0f, 10f),
                new Vector3(16f, 20f, 30f), sandstone, 0f, true);
            EraBlock(theme, "Front", cathedral + new Vector3(0f, 0f, -8f),
                new Vector3(20f, 40f, 8f), sandstone, 0f, true);
            EraBlock(theme, "Tower", cathedral + new Vector3(-6f, 40f, -8f),
                new Vector3(7f, 20f, 7f), sandstone, 0f, true);
            EraCone(theme, "Spire", cathedral + new Vector3(-6f, 60f, -8f), 4f, 22f,
                sandstone, 8, false, 0f);
            // Ten trees in a 20 by 20 area around (-60, 0, -20); the fixed integer argument
            // differs in every tree call in this class.
            EraTrees(theme, "trees", 10, new Vector3(-60f, 0f, -20f), new Vector2(20f, 20f), 4301, 0f);
        }

        private void Niepce1826World(Transform theme)
        {
            Vector3 loft = new Vector3(0f, 0f, 34f);
            EraHouse(theme, loft, new Vector3(16f, 9f, 10f), 180f,
                new Color(0.93f, 0.88f, 0.75f), Slate, 2);
            // Shared origin for the window, camera case and lens. The y of 10.2 puts it above the
            // house's 9-unit wall height, and the z of -5.4 puts it past half the 10-unit depth,
            // in front of the face.
            Vector3 windowBase = loft + new Vector3(2f, 10.2f, -5.4f);
            // dark loft-window opening
            Shapes.Visual(PrimitiveType.Cube, "AtticWindow", theme,
                windowBase + new Vector3(0f, 0f, 0.35f), new Vector3(1.2f, 1f, 0.1f),
                _palette.Get(GreyboxPalette.Dark, false));
            // the camera obscura: darkened case with a lens at its front
            Shapes.Visual(PrimitiveType.Cube, "CameraObscura", theme,
                windowBase + new Vector3(0f, 0f, 0f), new Vector3(0.7f, 0.6f, 0.9f),
                _palette.Get(Timber, false));
            // The Euler(90, 0, 0) turn lays the cylinder on its side so its round face points
            // along z. Its -0.55 z offset puts it just beyond the front of the 0.9-deep camera
            // case.
            Shapes.Visual(PrimitiveType.Cylinder, "Lens", theme,
                windowBase + new Vector3(0f, 0f, -0.55f), new Vector3(0.25f, 0.1f, 0.25f),
                _palette.Get(Brass, false), Quaternion.Euler(90f, 0f, 0f));
            // Reference farmhouse: pigeon house, barn and bakehouse.
            Vector3 pigeon = new Vector3(-14f, 0f, 12f);
            EraBlock(theme, "PigeonHouse", pigeon, new Vector3(4f, 8f, 4f),
                Whitewash, 0f, true);
            // The pigeon-house roof cone starts at y = 8, the top of the 8-high block, with radius
            // 3.2 over the 4-wide block. It is built with 4 sides and passed 45 as its final
            // argument.
            EraCone(theme, "PigeonRoof", pigeon + Vector3.up * 8f, 3.2f, 3f,
                Slate, 4, false, 45f);
            EraBlock(theme, "Barn", new Vector3(12f, 0f, 12f), new Vector3(12f, 6f, 8f),
                new Color(0.82f, 0.75f, 0.6f), 0f, true);
            EraBlock(theme, "Bakehouse", new Vector3(22f, 0f, 26f), new Vector3(6f, 4f, 6f),
                Whitewash, 0f, true);
            // A single tree by the farmhouse.
            EraTrees(theme, "trees", 1, new Vector3(-4f, 0f, 14f), new Vector2(0.5f, 0.5f), 4401, 0f);
            // Table with meal props.
            EraBlock(theme, "Table", new Vector3(-6f, 0f, 2f), new Vector3(2f, 0.9f, 1f),
                Timber, 0f, true);
            // The plate and the oil bottle are placed by absolute coordinates, not offsets from
            // the table. If the table at (-6, 0, 2) moves, these two must move with it. The
            // plate's y of 0.93 is just above the table's 0.9 height.
            EraProp(theme, PrimitiveType.Cube,
                new Vector3(-6.4f, 0.93f, 2f), new Vector3(0.2f, 0.02f, 0.165f),
                new Color(0.6f, 0.6f, 0.62f), 0.3f, "prop.pewter_plate");
            EraProp(theme, PrimitiveType.Cylinder,
                new Vector3(-5.5f, 1.05f, 2f), new Vector3(0.12f, 0.14f, 0.12f),
                new Color(0.6f, 0.45f, 0.75f), 0.2f, "prop.lavender_oil");
            // Wider world: a lavender field (west) and a wheat field (east).
            EraField(theme, new Vector3(-50f, 0f, -20f), new Vector2(16f, 12f),
                new Color(0.6f, 0.45f, 0.75f), 0.6f);
            EraField(theme, new Vector3(50f, 0f, -10f), new Vector2(18f, 16f),
                new Color(0.35f, 0.55f, 0.25f), 1.2f);
            // Tree line along the north edge.
            EraTrees(theme, "trees", 14, new Vector3(0f, 0f, 75f), new Vector2(60f, 12f), 4402, 0f);
        }

        /// <summary>
        /// Lays out a lecture room, a small library, a church and six stone houses, each group from
        /// its own anchor vector.
        /// </summary>
        private void Salamanca1254World(Transform theme)
        {
            // Practice room: a chair, a lectern and benches.
            Vector3 lesson = new Vector3(-10f, 0f, 24f);
            EraWorkshop(theme, lesson, new Vector2(20f, 10f), 5f, GoldenStone, RoofTile);
            EraBlock(theme, "Chair", lesson + new Vector3(0f, 0f, 3.5f), new Vector3(2f, 1.2f, 1.6f),
                Timber, 0f, true);
            EraBlock(theme, "Lectern", lesson + new Vector3(0f, 1.2f, 2.6f),
                new Vector3(1f, 1f, 0.4f), Timber, 0f, true);
            // Three benches at z offsets 0.5, -1 and -2.5 from the lesson anchor, each 12 long.
            // They stand in front of the chair at +3.5 and the lectern at +2.6.
            for (int aisle = 0; aisle < 3; aisle++)
            {
                EraBlock(theme, "Bench", lesson + new Vector3(0f, 0f, 0.5f - aisle * 1.5f),
                    new Vector3(12f, 0.45f, 0.5f), Timber, 0f, true);
            }
            EraRoomLight(theme, lesson + new Vector3(0f, 4f, 0f),
                new Color(1f, 0.9f, 0.75f), 12f);
            EraSign(theme, lesson + new Vector3(0f, 0f, -9f), 0f,
                "era.salamanca_1254.school", new Color(0.55f, 0.15f, 0.2f), new Color(0.98f, 0.85f, 0.4f));

            // Second scene: the library with its shelves of books.
            Vector3 library = new Vector3(18f, 0f, 2f);
            EraWorkshop(theme, library, new Vector2(8f, 6f), 4f, GoldenStone, RoofTile);
            EraBlock(theme, "Shelves", library + new Vector3(0f, 0f, 2.2f),
                new Vector3(6f, 2.6f, 0.6f), Timber, 0f, true);
            // Eight books spaced 0.75 apart on x, from -2.6 to 2.65, within the 6-wide shelves.
            // Odd-numbered books are lifted by 0.9, to y 2.25 instead of 1.35, giving two levels,
            // and the two colours alternate in step with them.
            for (int book = 0; book < 8; book++)
            {
                EraProp(theme, PrimitiveType.Cube,
                    library + new Vector3(-2.6f + book * 0.75f, 1.35f + (book % 2) * 0.9f, 1.85f),
                    new Vector3(0.5f, 0.6f, 0.12f),
                    book % 2 == 0 ? new Color(0.55f, 0.2f, 0.15f) : new Color(0.4f, 0.3f, 0.15f),
                    0.6f, "prop.book");
            }

            // Reference church: nave, crossing and tower.
            Vector3 church = new Vector3(40f, 0f, 48f);
            EraBlock(theme, "Nave", church, new Vector3(14f, 14f, 30f), GoldenStone, 0f, true);
            // The crossing sits at y = 14 on top of the 14-high nave, and the tower cone at y =
            // 20, on top of the 6-high crossing.
            EraBlock(theme, "Crossing", church + new Vector3(0f, 14f, 4f), new Vector3(8f, 6f, 8f),
                GoldenStone, 0f, true);
            EraCone(theme, "TorreDelGallo", church + new Vector3(0f, 20f, 4f), 5f, 7f,
                new Color(0.65f, 0.6f, 0.55f), 8, false, 0f);
            // stone houses
            for (int i = 0; i < 6; i++)
            {
                // i % 3 picks the column and i / 3 the row. That gives x = -50, -34 or -18 and z =
                // -20 for i 0 to 2, or z = 40 for i 3 to 5, so the houses form a 3 by 2 grid.
                EraHouse(theme, new Vector3(-50f + (i % 3) * 16f, 0f, -20f + (i / 3) * 60f),
                    new Vector3(10f, 6f, 8f), 0f, GoldenStone, RoofTile, 2);
            }
            EraTrees(theme, "trees", 10, new Vector3(60f, 0f, -20f), new Vector2(20f, 20f), 4501, 0f);
        }

        private void Glasgow1765World(Transform theme)
        {
            // Long college front with a steeple and spire, then a row of ten windows on its face.
            Vector3 college = new Vector3(0f, 0f, 56f);
            EraBlock(theme, "College", college, new Vector3(44f, 11f, 10f), Granite, 0f, true);
            EraBlock(theme, "Steeple", college + new Vector3(0f, 0f, -6f), new Vector3(6f, 24f, 6f),
                Granite, 0f, true);
            EraCone(theme, "Spire", college + new Vector3(0f, 24f, -6f), 3.4f, 10f,
                Slate, 8, false, 0f);
            // Ten windows spaced 4.4 apart on x, from -20 to 19.6, along the 44-wide front. The z
            // of -5.03 puts them just past half the 10-unit depth.
            for (int i = 0; i < 10; i++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Window", theme,
                    college + new Vector3(-20f + i * 4.4f, 6f, -5.03f),
                    new Vector3(1.4f, 2.2f, 0.06f),
                    _palette.Get(new Color(0.3f, 0.35f, 0.4f), false));
            }
            // Practice room: boiler over its fire, cylinder and beam, and the
            // cold-water tub with its condenser.
            Vector3 workshop = new Vector3(-14f, 0f, 22f);
            EraWorkshop(theme, workshop, new Vector2(14f, 8f), 4.5f, Granite, Slate);
            // The fire, cylinder, beam post and beam are all offsets from this point, so they stay
            // grouped around the boiler.
            Vector3 boilerPlace = workshop + new Vector3(-3f, 0f, 0.5f);
            Shapes.Solid(PrimitiveType.Cylinder, "Boiler", theme,
                boilerPlace + Vector3.up * 0.9f, new Vector3(1.2f, 0.5f, 1.2f),
                _palette.Get(Bronze, false));
            EraFire(theme, boilerPlace + new Vector3(0f, 0f, -1.4f));
            // the cylinder beside the boiler
            Shapes.Solid(PrimitiveType.Cylinder, "Cylinder", theme,
                boilerPlace + new Vector3(1.2f, 1.6f, 0f), new Vector3(0.5f, 0.6f, 0.5f),
                _palette.Get(Brass, false));
            // the beam on its post
            Shapes.Solid(PrimitiveType.Cube, "BeamPost", theme,
                boilerPlace + new Vector3(2.4f, 1.3f, 0f), new Vector3(0.25f, 2.6f, 0.25f),
                _palette.Get(Timber, false));
            // The beam sits at y 2.7 on the 2.6-tall post and is tilted 8 degrees about z. It is a
            // visual only, whereas the boiler, cylinder and post use Shapes.Solid.
            Shapes.Visual(PrimitiveType.Cube, "Beam", theme,
                boilerPlace + new Vector3(2.4f, 2.7f, 0f), new Vector3(3f, 0.18f, 0.18f),
                _palette.Get(Timber, false), Quaternion.Euler(0f, 0f, 8f));
            // a timber tub of water with the condenser in it
            Vector3 coldTub = workshop + new Vector3(3f, 0f, 0.5f);
            Shapes.Solid(PrimitiveType.Cylinder, "ColdTub", theme,
                coldTub + Vector3.up * 0.4f, new Vector3(1.2f, 0.4f, 1.2f),
                _palette.Get(Timber, false));
            // The water disc's y of 0.81 sits just above the tub's 0.4 offset plus 0.4 height
            // scale. The condenser then rises from 0.9, above the water.
            Shapes.Visual(PrimitiveType.Cylinder, "Water", theme,
                coldTub + Vector3.up * 0.81f, new Vector3(1.1f, 0.01f, 1.1f),
                _palette.Get(new Color(0.3f, 0.55f, 0.75f), false));
            Shapes.Visual(PrimitiveType.Cylinder, "Condenser", theme,
                coldTub + Vector3.up * 0.9f, new Vector3(0.3f, 0.4f, 0.3f),
                _palette.Get(Brass, false));
            // A single pipe centred between the boiler side and the tub side of the workshop, 4.6
            // long on x.
            Shapes.Visual(PrimitiveType.Cube, "Pipe", theme, workshop + new Vector3(0f, 1.8f, 0.5f),
                new Vector3(4.6f, 0.1f, 0.1f), _palette.Get(Brass, false));
            EraTableOf(theme, workshop + new Vector3(4.5f, 0f, 2.5f), new Vector3(2.4f, 0.9f, 1f),
                PrimitiveType.Cylinder, new Vector3(0.12f, 0.25f, 0.12f), Brass,
                4, "prop.instrument");
            EraSign(theme, workshop + new Vector3(0f, 0f, -7f), 0f,
                "era.glasgow_1765.workshop", new Color(0.15f, 0.25f, 0.45f), Ivory);
            // a coal heap with loose coal beside it
            EraCone(theme, "CoalHeap", new Vector3(30f, 0f, 2f), 3f, 2f, Coal, 7, true, 0f);
            // Three coal lumps at x 26, 27 and 28, set beside the coal heap at (30, 0, 2).
            for (int i = 0; i < 3; i++)
            {
                EraProp(theme, PrimitiveType.Capsule, new Vector3(26f + i, 0.4f, -2f),
                    new Vector3(0.6f, 0.4f, 0.6f), Coal, 6f, "prop.coal");
            }
            EraTrees(theme, "trees", 16, new Vector3(50f, 0f, 40f), new Vector2(20f, 25f), 4601, 0f);
        }

        private void MemphisWorld(Transform theme)
        {
            // Reference temple: pylon gateway, colonnade and roof.
            Vector3 temple = new Vector3(0f, 0f, 44f);
            // side takes only -1 and 1 because it steps by 2, so two pylons stand at x = -8 and +8
            // with the gateway gap between them.
            for (int side = -1; side <= 1; side += 2)
            {
                EraBlock(theme, "Pylon", temple + new Vector3(side * 8f, 0f, 0f),
                    new Vector3(11f, 15f, 5f), Limestone, 0f, true);
            }
            // The loop named row varies x over -6, -2, 2 and 6, and the one named column varies z
            // over 8, 13 and 18. The result is twelve columns under the roof, which sits at y = 9,
            // the columns' height.
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    EraColumn(theme, temple + new Vector3(-6f + row * 4f, 0f, 8f + column * 5f),
                        9f, 0.9f, Limestone);
                }
            }
            EraBlock(theme, "Roof", temple + new Vector3(0f, 9f, 13f),
                new Vector3(16f, 1f, 14f), Limestone, 0f, false);
            EraSign(theme, new Vector3(-10f, 0f, 22f), 0f,
                "era.memphis.temple", new Color(0.2f, 0.45f, 0.7f), new Color(0.98f, 0.85f, 0.4f));

            // Practice room: a dark stele with rows of writing, chisels and papyrus rolls.
            Vector3 door = new Vector3(6f, 0f, 10f);
            EraBlock(theme, "Stele", door, new Vector3(1.2f, 1.8f, 0.3f),
                new Color(0.25f, 0.25f, 0.28f), 0f, true);
            // Nine writing strips in three groups. Their y is 1.55 - row * 0.5 - cell * 0.13, so
            // row 0 gives 1.55, 1.42 and 1.29, and row 1 starts at 1.05. Row 0 strips are 0.8 wide
            // and the rest 1. The z of -0.16 puts them just past half the stele's 0.3 depth.
            for (int row = 0; row < 3; row++)
            {
                for (int cell = 0; cell < 3; cell++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Writing", theme,
                        door + new Vector3(0f, 1.55f - row * 0.5f - cell * 0.13f, -0.16f),
                        new Vector3(row == 0 ? 0.8f : 1f, 0.05f, 0.02f),
                        _palette.Get(new Color(0.55f, 0.55f, 0.58f), false));
                }
            }
            EraTableOf(theme, door + new Vector3(3f, 0f, 0f), new Vector3(2f, 0.9f, 1f),
                PrimitiveType.Cube, new Vector3(0.06f, 0.06f, 0.3f),
                Bronze, 3, "prop.chisel");
            EraTableOf(theme, new Vector3(-10f, 0f, 4f), new Vector3(2f, 0.9f, 1f),
                PrimitiveType.Cylinder, new Vector3(0.12f, 0.3f, 0.12f),
                new Color(0.9f, 0.85f, 0.65f), 4, "prop.papyrus_roll");

            // step pyramid backdrop in the distance
            Vector3 pyramid = new Vector3(-80f, 0f, 80f);
            // Six steps, each 4 high and raised by step * 4, so they stack without gaps. The
            // footprint shrinks by 5.5 on x and 4.5 on z per step, from 36 by 30 at step 0 to 8.5
            // by 7.5 at step 5.
            for (int step = 0; step < 6; step++)
            {
                EraBlock(theme, "Step", pyramid + Vector3.up * (step * 4f),
                    new Vector3(36f - step * 5.5f, 4f, 30f - step * 4.5f),
                    new Color(0.85f, 0.75f, 0.55f), 0f, true);
            }
            // A belt of palms along the east edge.
            EraTrees(theme, "palms", 14, new Vector3(34f, 0f, 0f), new Vector2(6f, 60f), 4701, 0f);
        }

        /// <summary>
        /// Builds two domes, a sign, a 3D-printer workshop, a crater, a panel field, a rover and
        /// scattered rocks.
        /// </summary>
        private void MoonBaseWorld(Transform theme)
        {
            Color dustWhite = new Color(0.93f, 0.93f, 0.92f);
            // domes
            for (int side = -1; side <= 1; side += 2)
            {
                // The domes stand at x = -22 and +22. Each airlock is offset -8.5 in z, about half
                // the 16-unit dome width. The door at -10.02 lies just past the 3-deep airlock's
                // front.
                Vector3 at = new Vector3(side * 22f, 0f, 34f);
                Shapes.Solid(PrimitiveType.Sphere, "Dome", theme, at, new Vector3(16f, 10f, 16f),
                    _palette.Get(Color.Lerp(MoonGrey, Color.white, 0.1f), false));
                EraBlock(theme, "Airlock", at + new Vector3(0f, 0f, -8.5f),
                    new Vector3(3f, 3f, 3f), dustWhite, 0f, true);
                Shapes.Visual(PrimitiveType.Cube, "Door", theme, at + new Vector3(0f, 1.3f, -10.02f),
                    new Vector3(1.4f, 2.2f, 0.06f), _palette.Get(new Color(0.95f, 0.6f, 0.2f), false));
            }
            EraSign(theme, new Vector3(-8f, 0f, 16f), 0f,
                "era.moon_base.base", new Color(0.15f, 0.3f, 0.6f), Snow);
            // Practice room: the printer under its gantries, its nozzle, and a printed
            // wall beside it.
            Vector3 printer = new Vector3(8f, 0f, 14f);
            // Two gantry posts at x = -3 and +3, 5 tall and centred at y = 2.5. The top bar at y =
            // 5 is 6.4 wide, enough to span both.
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "Gantry", theme,
                    printer + new Vector3(side * 3f, 2.5f, 0f),
                    new Vector3(0.25f, 5f, 0.25f), _palette.Get(Iron, false));
            }
            Shapes.Visual(PrimitiveType.Cube, "GantryTop", theme, printer + Vector3.up * 5f,
                new Vector3(6.4f, 0.25f, 0.25f), _palette.Get(Iron, false));
            Shapes.Visual(PrimitiveType.Cube, "Nozzle", theme, printer + new Vector3(0.6f, 3.4f, 0f),
                new Vector3(0.3f, 1f, 0.3f), _palette.Get(new Color(0.95f, 0.6f, 0.2f), false));
            EraBlock(theme, "PrintedWall", printer, new Vector3(5f, 2.6f, 0.8f),
                Color.Lerp(MoonGrey, Color.black, 0.15f), 0f, true);
            // crater rim: a ring of cone segments
            Vector3 crater = new Vector3(-50f, 0f, 64f);
            // Eighteen cone segments, each rotated a further 20 degrees, so they close a full
            // 360-degree ring of radius 18 around the crater centre. Step 0 sits at z +18 and step
            // 9 at z -18. The last argument grows by 13 per segment, so neighbouring segments are
            // not identical.
            for (int step = 0; step < 18; step++)
            {
                EraCone(theme, "Rim", crater + Quaternion.Euler(0f, step * 20f, 0f) * new Vector3(0f, 0f, 18f),
                    6f, 4f, MoonGrey, 6, true, step * 13f);
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Shadow", theme, crater + Vector3.up * 0.02f,
                new Vector3(32f, 0.02f, 32f), _palette.Get(new Color(0.2f, 0.2f, 0.23f), false));
            // Five ice patches at x -6, -3, 0, 3 and 6 from the crater centre. Their z alternates
            // between -2 and +2 as i is even or odd.
            for (int i = 0; i < 5; i++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Ice", theme,
                    crater + new Vector3(-6f + i * 3f, 0.05f, (i % 2) * 4f - 2f),
                    new Vector3(3f, 0.04f, 2f), _palette.Get(new Color(0.85f, 0.92f, 1f), false));
            }
            // panel field on masts
            for (int i = 0; i < 6; i++)
            {
                // Same 3 by 2 grid pattern as the stone houses: x = 44, 50 or 56 and z = -24 or
                // -14. Each panel sits at y 6.5, above its 6-high mast.
                Vector3 mast = new Vector3(44f + (i % 3) * 6f, 0f, -24f + (i / 3) * 10f);
                Shapes.Solid(PrimitiveType.Cylinder, "Mast", theme, mast + Vector3.up * 3f,
                    new Vector3(0.25f, 3f, 0.25f), _palette.Get(Iron, false));
                Shapes.Visual(PrimitiveType.Cube, "Panel", theme, mast + Vector3.up * 6.5f,
                    new Vector3(4f, 5f, 0.1f), _palette.Get(new Color(0.12f, 0.2f, 0.45f), false));
            }
            // rover
            Transform rover = Shapes.Group("Rover", theme, new Vector3(-16f, 0f, -10f),
                Quaternion.Euler(0f, -20f, 0f)).transform;
            Shapes.Bevel("Body", rover, Vector3.up, new Vector3(2.4f, 0.8f, 3.4f), 0.1f,
                _palette.Get(dustWhite, false), true);
            // Four wheels at local (±1.4, 0.5, ±1.2). The 90-degree turn about z lays each
            // cylinder on its side so it rolls along x.
            for (int wheel = -1; wheel <= 1; wheel += 2)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Wheel", rover,
                        new Vector3(wheel * 1.4f, 0.5f, side * 1.2f), new Vector3(1f, 0.15f, 1f),
                        _palette.Get(Iron, false), Quaternion.Euler(0f, 0f, 90f));
                }
            }
            // rocks scattered around the base, clear of the central strip in front of it
            System.Random random = new System.Random(4801);
            for (int rock = 0; rock < 20; rock++)
            {
                // x spans -100 to 100 and z spans -30 to 100. For example, draws of 0.55 and 0.1
                // give x = 10 and z = -17.
                Vector3 at = new Vector3(((float)random.NextDouble() * 2f - 1f) * 100f, 0f,
                    -30f + (float)random.NextDouble() * 130f);
                // Rocks with |x| < 14 and z < 0 are dropped, which keeps the strip in front of the
                // base clear. The example above, at x = 10 and z = -17, is dropped, so fewer than
                // 20 rocks may appear. A dropped rock skips its remaining four draws, which shifts
                // the numbers used by every rock after it.
                if (Mathf.Abs(at.x) < 14f && at.z < 0f)
                {
                    continue;
                }
                // Width falls between 0.6 and 2.2 and height between 0.4 and 1.6. The shade
                // darkens MoonGrey by up to 30 percent, and the final argument is a whole number
                // from 0 to 359.
                EraCone(theme, "Rock", at, 0.6f + (float)random.NextDouble() * 1.6f,
                    0.4f + (float)random.NextDouble() * 1.2f,
                    Color.Lerp(MoonGrey, Color.black, (float)random.NextDouble() * 0.3f),
                    5, true, random.Next(360));
            }
        }
    }
}
