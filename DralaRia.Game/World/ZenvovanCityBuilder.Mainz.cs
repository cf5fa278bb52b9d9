/*
 * Builds the scenery for five themed settings. Each method takes a parent Transform and fills it
 * with buildings, workshop interiors, props and landscape. The Era* helpers lay out larger pieces
 * such as houses, blocks, cones, trees and hills. Shapes lays out single primitives and groups,
 * and every colour goes through _palette.Get. Layouts are fixed arithmetic on anchor vectors and
 * loop indices, so the same call always places the same objects. The methods share only the
 * palette and the class's constants, and nothing here makes one depend on another having run.
 */
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Learning;
using DralaRia.MiniGames;
using DralaRia.Online;
using DralaRia.Persistence;
using DralaRia.Progression;
using DralaRia.Stats;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Lays out a print workshop around the anchor dom: two presses, a tilted type case and
        /// drying lines of sheets. Around it go two facing rows of half-timbered houses, a brick
        /// church with twin towers, a riverbank strip and a tree cluster.
        /// </summary>
        private void MainzWorld(Transform theme)
        {
            Vector3 dom = new Vector3(0f, 0f, 10f);
            EraWorkshop(theme, dom, new Vector2(18f, 10f), 4.5f, Plaster, RoofTile);
            EraPress(theme, dom + new Vector3(-4f, 0f, 1f), 180f);
            EraPress(theme, dom + new Vector3(2f, 0f, 1f), 180f);
            // The case is turned 180° like the presses, so its children below use offsets local to
            // the case.
            GameObject typeCase = Shapes.Group("TypeCase", theme, dom + new Vector3(6.5f, 0f, 3f), Quaternion.Euler(0f, 180f, 0f));
            Shapes.Solid(PrimitiveType.Cube, "Stand", typeCase.transform, new Vector3(0f, 0.6f, 0f), new Vector3(1.6f, 1.2f, 0.8f), _palette.Get(Timber));
            // The tray is tilted -25° about x, and each letter block below gets the same tilt so
            // they lie in the tray's plane.
            Shapes.Visual(PrimitiveType.Cube, "Tray", typeCase.transform, new Vector3(0f, 1.35f, 0f),
                new Vector3(1.6f, 0.08f, 1f), _palette.Get(new Color(0.4f, 0.28f, 0.16f)), Quaternion.Euler(-25f, 0f, 0f));
            // Builds a 6 by 4 grid of letter blocks. Columns run x = -0.65 to 0.65 (c=5 gives
            // -0.65+1.3), centred on the 1.6-wide tray. Rows step 0.22 back in z and RailGradient
            // up in y to follow the slope.
            for (int c = 0; c < 6; c++)
            {
                for (int r = 0; r < 4; r++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Letters", typeCase.transform, new Vector3(-0.65f + c * 0.26f, 1.4f + r * RailGradient, -0.35f + r * 0.22f),
                        new Vector3(0.2f, 0.03f, 0.17f), _palette.Get(new Color(PlatformRise, PlatformRise, 0.58f)), Quaternion.Euler(-25f, 0f, 0f));
                }
            }
            for (int l = 0; l < 2; l++)
            {
                // Unity's cylinder primitive is 2 units tall, so a y scale of 8 gives a 16-unit
                // line. Rolling it 90° about z lays it along x. The two lines sit at z offsets 2
                // and 4.
                Shapes.Visual(PrimitiveType.Cylinder, "Line", theme, dom + new Vector3(0f, TubeHeight, 2f + l * 2f), new Vector3(0.02f, 8f, 0.02f),
                    _palette.Get(Timber), Quaternion.Euler(0f, 0f, 90f));
                for (int s = 0; s < 10; s++)
                {
                    // Ten sheets per line, at x offsets -7 to 6.5 (s=9 gives -7+13.5), at y 3 on
                    // the same z as their line.
                    Shapes.Visual(PrimitiveType.Cube, "Sheet", theme, dom + new Vector3(-7f + s * 1.5f, 3f, 2f + l * 2f), new Vector3(0.7f, 0.8f, 0.02f), _palette.Get(Ivory));
                }
            }
            for (int s = 0; s < 4; s++)
            {
                // Four printed pages in a row at x offsets -7, -6.1, -5.2 and -4.3, all under the
                // same prop key.
                EraProp(theme, PrimitiveType.Cube, dom + new Vector3(-7f + s * 0.9f, RailGradient, -3f),
                    new Vector3(0.5f, 0.12f, 0.7f), Ivory, 0.6f, "prop.printed_page");
            }

            Material halfTimber = _palette.Get(new Color(0.3f, 0.2f, 0.14f));
            // side takes only -1 and 1, mirroring one row of five houses to each side of x = 0.
            // They sit at x = ±22, z = -40, -27, -14, -1 and 12.
            for (int side = -1; side <= 1; side += 2)
            {
                for (int s = 0; s < 5; s++)
                {
                    Vector3 frontage = new Vector3(side * 22f, 0f, -40f + s * 13f);
                    // side * -90 turns the row at x = -22 by 90° and the row at x = 22 by -90°, so
                    // the two rows are rotated opposite ways.
                    EraHouse(theme, frontage, new Vector3(10f, 8f, 9f), side * -90f, Plaster, RoofTile, 2);
                    // A half-timbered lattice, so each wharf is not a bare box.
                    for (int b = -1; b <= 1; b++)
                    {
                        // The offset -side * 4.53 moves toward x = 0, just past half of the 9-unit
                        // depth passed to EraHouse. Three upright beams at z -3.4, 0 and 3.4 span
                        // y 0 to 8, matching the house height of 8.
                        Shapes.Visual(PrimitiveType.Cube, "Beam", theme, frontage + new Vector3(-side * 4.53f, 4f, b * 3.4f), new Vector3(0.06f, 8f, 0.3f), halfTimber);
                    }
                    // A single horizontal beam, 10 long in z at height 4, crosses the three
                    // uprights.
                    Shapes.Visual(PrimitiveType.Cube, "Beam", theme, frontage + new Vector3(-side * 4.53f, 4f, 0f), new Vector3(0.06f, 0.3f, 10f), halfTimber);
                }
            }

            // The towers sit 19 units either side of the nave centre along z. The nave is 34 deep,
            // so the 10-deep towers start inside its 17-unit half-length at each end.
            Vector3 minster = new Vector3(InnerRing, 0f, 44f);
            Color brickRust = new Color(0.72f, 0.38f, 0.3f);
            EraBlock(theme, "Nave", minster, new Vector3(16f, 16f, 34f), brickRust);
            for (int side = -1; side <= 1; side += 2)
            {
                EraBlock(theme, "Tower", minster + new Vector3(0f, 0f, side * 19f), new Vector3(10f, PlatformLength, 10f), brickRust);
                // The roof goes at y = PlatformLength, the same value used as the tower height, so
                // the cone starts where the tower block's height ends.
                EraCone(theme, "TowerRoof", minster + new Vector3(0f, PlatformLength, side * 19f), 6f, 10f, new Color(0.35f, 0.5f, 0.45f), 8);
            }
            // A 0.6-tall cube centred at y -0.3 puts its top at y 0. It spans x -115 to 115 and z
            // 72 to 75.
            Shapes.Solid(PrimitiveType.Cube, "Riverbank", theme, new Vector3(0f, -0.3f, 73.5f), new Vector3(230f, 0.6f, 3f), _palette.Get(new Color(0.6f, 0.58f, 0.54f)));
            EraTrees(theme, "trees", 12, new Vector3(-70f, 0f, PlatformLength), new Vector2(SprintLength, PlatformLength), 1901, 0f);
        }

        /// <summary>
        /// Lays out a press shop with a bookseller's counter and a grid of whitewashed houses.
        /// Further out come an inn with benches and a hill with four windmills whose sails are set
        /// spinning.
        /// </summary>
        private void MadridWorld(Transform theme)
        {
            Vector3 taller = new Vector3(-18f, 0f, 8f);
            EraWorkshop(theme, taller, new Vector2(16f, 10f), 4.5f, Plaster, RoofTile);
            EraPress(theme, taller + new Vector3(-3f, 0f, 1f), 180f);
            EraSign(theme, taller + new Vector3(0f, 0f, -8f), 180f, "era.madrid_1605.press", new Color(PlatformRise, 0.15f, 0.15f), new Color(1f, 0.9f, 0.6f));
            Shapes.Solid(PrimitiveType.Cube, "Counter", theme, taller + new Vector3(3.5f, 0.5f, -1f), new Vector3(4f, 1f, 1.2f), _palette.Get(Timber));
            // Six books in two rows of three: i % 3 picks the column and i / 3 the row. For
            // example, i=4 goes to x offset 3 and y 1.45, above the counter top at y 1.0 (centre
            // 0.5 plus half of height 1).
            for (int i = 0; i < 6; i++)
            {
                EraProp(theme, PrimitiveType.Cube, taller + new Vector3(2f + (i % 3) * 1f, 1.15f + (i / 3) * 0.3f, -1f),
                    new Vector3(0.6f, JettyDeck, 0.85f), new Color(0.75f, 0.6f, 0.4f), 0.8f, "prop.quijote_book");
            }

            Color sand = new Color(0.95f, 0.85f, 0.65f);
            for (int plaza = 0; plaza < 6; plaza++)
            {
                // plaza % 3 and plaza / 3 give a 3 by 2 grid with SecretClearOfBoats as the
                // spacing in both x and z.
                EraHouse(theme, new Vector3(-40f + (plaza % 3) * SecretClearOfBoats, 0f, 36f + (plaza / 3) * SecretClearOfBoats), new Vector3(PitchWidth, 6f, 9f), 180f, Whitewash, RoofTile, 2);
            }
            for (int p = 0; p < 3; p++)
            {
                // Three more houses at x 22 and z -30, -17 and -4, turned -90°.
                EraHouse(theme, new Vector3(22f, 0f, -30f + p * 13f), new Vector3(PitchWidth, 6f, 9f), -90f, Whitewash, RoofTile, 2);
            }
            EraHouse(theme, new Vector3(10f, 0f, PlatformLength), new Vector3(SecretClearOfBoats, 5f, 10f), 180f, sand, RoofTile, 1);
            for (int t = 0; t < 4; t++)
            {
                Vector3 tableAt = new Vector3(4f + t * 4f, 0f, PitchLength);
                Shapes.Solid(PrimitiveType.Cube, "InnTable", theme, tableAt + Vector3.up * 0.75f, new Vector3(2.0f, RailGradient, 1f), _palette.Get(Timber));
                // bench is only -1 or 1, so there is one bench 0.9 in front of each table and one
                // behind it.
                for (int bench = -1; bench <= 1; bench += 2)
                {
                    Shapes.Solid(PrimitiveType.Cube, "Bench", theme, tableAt + new Vector3(0f, 0.4f, bench * 0.9f), new Vector3(2f, RailGradient, 0.35f), _palette.Get(Timber));
                }
            }
            Vector3 hillAt = new Vector3(50f, 0f, 72f);
            EraHill(theme, "ManchaHill", hillAt, 34f, 9f, new Color(0.78f, 0.7f, 0.45f));
            for (int m = 0; m < 4; m++)
            {
                // Each mill stands at the hill anchor raised 9, the same value given to EraHill,
                // then pushed 6 out along a direction turned m*90 + PitchLength degrees about y.
                // That spaces the four mills a quarter turn apart on a ring.
                Vector3 millAt = hillAt + new Vector3(0f, 9f, 0f) + Quaternion.Euler(0f, m * 90f + PitchLength, 0f) * new Vector3(0f, 0f, 6f);
                Shapes.Solid(PrimitiveType.Cylinder, "Mill", theme, millAt + Vector3.up * 3.5f, new Vector3(3f, 3.5f, 3f), _palette.Get(Whitewash));
                EraCone(theme, "MillCap", millAt + Vector3.up * 7f, 1.8f, 2f, new Color(JettyDeck, JettyDeck, 0.28f), 8);
                GameObject hub = Shapes.Group("Sails", theme, millAt + new Vector3(0f, 6f, -1.7f));
                // The turning part is a child of the hub group, so its Spinner rotates the arms
                // relative to the hub's placement. degreesPerSecond grows by 6 per mill (m*6), so
                // the four mills get different values.
                GameObject wheel = Shapes.Group("Turning", hub.transform);
                wheel.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 0f, PlatformLength + m * 6f);
                for (int arm = 0; arm < 4; arm++)
                {
                    // Each arm's centre is rotated by twist and set at 2.6 up, so a 5.2-long arm
                    // reaches from the hub outward. The sail is shifted 0.45 sideways and spans
                    // 1.4 to 5.0 along the arm.
                    Quaternion twist = Quaternion.Euler(0f, 0f, arm * 90f);
                    Shapes.Visual(PrimitiveType.Cube, "Arm", wheel.transform, twist * new Vector3(0f, 2.6f, 0f), new Vector3(0.15f, 5.2f, RailGradient), _palette.Get(Timber), twist);
                    Shapes.Visual(PrimitiveType.Cube, "Sail", wheel.transform, twist * new Vector3(0.45f, 3.2f, 0f), new Vector3(0.8f, 3.6f, 0.04f), _palette.Get(Sailcloth), twist);
                }
            }
            EraTrees(theme, "trees", 10, new Vector3(-70f, 0f, -30f), new Vector2(SprintLength, SprintLength), 2001, 0f);
        }

        /// <summary>
        /// Lays out a stacked brick bell tower, a palace on a colonnade, an observatory with tripod
        /// telescope and lenses, and a stone bridge. Around them go three gondolas and two rows of
        /// stucco houses in cycling colours.
        /// </summary>
        private void VeniceWorld(Transform theme)
        {
            Color campanileBrick = new Color(0.72f, TubeClimb, 0.26f);
            Vector3 campanile = new Vector3(PitchLength, 0f, InnerRing);
            // The tower pieces stack by height. The 50-tall shaft ends at 50, the 7-tall belfry at
            // 57 and the 5-tall attic at 62, which is where the spire starts.
            EraBlock(theme, "Campanile", campanile, new Vector3(10f, 50f, 10f), campanileBrick);
            EraBlock(theme, "Belfry", campanile + Vector3.up * 50f, new Vector3(PitchWidth, 7f, PitchWidth), Limestone);
            EraBlock(theme, "Attic", campanile + Vector3.up * 57f, new Vector3(9f, 5f, 9f), campanileBrick);
            EraCone(theme, "Spire", campanile + Vector3.up * 62f, 6f, CoastMargin, new Color(0.35f, 0.6f, 0.5f), 4, false, 45f);
            Shapes.Visual(PrimitiveType.Sphere, "Angel", theme, campanile + Vector3.up * 74.5f, Vector3.one * 1.2f, _palette.Get(new Color(0.95f, 0.75f, 0.3f), true));

            Vector3 coast = new Vector3(46f, 0f, 6f);
            EraBlock(theme, "Palace", coast + new Vector3(0f, 6f, 0f), new Vector3(16f, 10f, 40f), new Color(0.95f, 0.85f, 0.85f));
            // Nine columns at z offsets -18 to 18 (col=8 gives -18+36), at x -8.6, just outside
            // the upper block's 8-unit half-width. They stand 6 tall, matching the y 6 at which
            // the upper block is placed.
            for (int col = 0; col < 9; col++)
            {
                EraColumn(theme, coast + new Vector3(-8.6f, 0f, -18f + col * 4.5f), 6f, 0.45f, Limestone);
            }
            // A second, lower block is shifted 1 in x, 6 tall under the upper block, and reuses
            // the name "Palace".
            EraBlock(theme, "Palace", coast + new Vector3(1f, 0f, 0f), new Vector3(SecretClearOfBoats, 6f, 40f), new Color(0.9f, 0.8f, 0.78f));

            Vector3 observatory = new Vector3(6f, 0f, PitchLength);
            for (int leg = 0; leg < 3; leg++)
            {
                // Three legs 120° apart, each pushed 0.35 from the centre in its own turned frame
                // and then tilted -15° there, so they splay outward evenly.
                Shapes.Solid(PrimitiveType.Cylinder, "TripodLeg", theme, observatory + Quaternion.Euler(0f, leg * 120f, 0f) * new Vector3(0f, 0.75f, 0.35f),
                    new Vector3(0.08f, 0.8f, 0.08f), _palette.Get(Timber), Quaternion.Euler(0f, leg * 120f, 0f) * Quaternion.Euler(-15f, 0f, 0f));
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Telescope", theme, observatory + new Vector3(0f, 1.7f, 0.3f),
                new Vector3(0.18f, 0.7f, 0.18f), _palette.Get(new Color(0.6f, 0.3f, 0.2f)), Quaternion.Euler(60f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cylinder, "Eyepiece", theme, observatory + new Vector3(0f, 1.38f, -0.32f), new Vector3(RailGradient, 0.08f, RailGradient), _palette.Get(Bronze), Quaternion.Euler(60f, 0f, 0f));
            Shapes.Solid(PrimitiveType.Cube, "LensTable", theme, observatory + new Vector3(3f, 0.8f, 0f), new Vector3(2f, RailGradient, 1f), _palette.Get(Timber));
            // Three lenses at x offsets 2.4, 2.9 and 3.4, over the lens table centred at x 3.
            for (int l = 0; l < 3; l++)
            {
                EraProp(theme, PrimitiveType.Cylinder, observatory + new Vector3(2.4f + l * 0.5f, 0.9f, 0f), new Vector3(0.3f, 0.03f, 0.3f), Glass, 0.2f, "prop.lens");
            }

            GameObject bridge = Shapes.Group("Bridge", theme, new Vector3(-14f, 0f, PitchLength));
            Shapes.Solid(PrimitiveType.Cube, "Deck", bridge.transform, new Vector3(0f, 0.4f, 0f), new Vector3(16f, 0.4f, 5f), _palette.Get(Limestone));
            for (int side = -1; side <= 1; side += 2)
            {
                // The parapets at z ±2.4 stay within the 5-wide deck, whose edges are at ±2.5.
                Shapes.Solid(PrimitiveType.Cube, "Parapet", bridge.transform, new Vector3(0f, 1.1f, side * 2.4f), new Vector3(16f, 1f, 0.3f), _palette.Get(Limestone));
            }
            // The gondolas share the bridge's x of -14 and sit at y -0.2, at z -20, -6 and 40.
            foreach (float z in new[] { -20f, -6f, 40f })
            {
                GameObject gondola = Shapes.Group("Gondola", theme, new Vector3(-14f, -0.2f, z));
                Shapes.Solid(PrimitiveType.Cube, "Hull", gondola.transform, Vector3.zero, new Vector3(1.4f, 0.5f, 8f), _palette.Get(GreyboxPalette.Dark));
                Shapes.Visual(PrimitiveType.Cube, "Prow", gondola.transform, new Vector3(0f, 0.6f, 3.8f), new Vector3(RailGradient, 1f, 0.6f), _palette.Get(new Color(0.75f, 0.75f, 0.78f)));
                Shapes.Visual(PrimitiveType.Cube, "Seat", gondola.transform, new Vector3(0f, 0.35f, 0f), new Vector3(1.1f, 0.2f, 1.4f), _palette.Get(new Color(0.7f, 0.2f, 0.2f)));
            }

            Color[] stuccoColours = { new Color(0.95f, 0.7f, 0.45f), new Color(0.9f, 0.5f, 0.45f), new Color(0.98f, 0.85f, PlatformRise), new Color(0.85f, 0.6f, 0.6f) };
            for (int c = 0; c < 7; c++)
            {
                // c % 4 cycles the four colours along seven houses, so for example c=5 uses the
                // second colour. The (s + 1) below starts the second row one colour further on.
                EraHouse(theme, new Vector3(-28f, 0f, -40f + c * SecretClearOfBoats), new Vector3(CoastMargin, 10f, 9f), 90f, stuccoColours[c % stuccoColours.Length], RoofTile, 3);
            }
            for (int s = 0; s < 4; s++)
            {
                EraHouse(theme, new Vector3(s * 13f, 0f, 62f), new Vector3(PitchWidth, 10f, 9f), 180f, stuccoColours[(s + 1) % stuccoColours.Length], RoofTile, 3);
            }
        }

        /// <summary>
        /// Lays out a five-tier stepped temple with twin stairs and two shrines, a grid of market
        /// mats with crop heaps and crop props, and six long raised beds with fields and willows.
        /// Canoes and a block of houses complete the scene.
        /// </summary>
        private void TenochtitlanWorld(Transform theme)
        {
            Color stone = new Color(0.85f, 0.8f, 0.7f);
            Vector3 templo = new Vector3(-22f, 0f, 58f);
            // Tier t starts at y 5t with footprint 40 - 6t, giving widths 40, 34, 28, 22 and 16.
            // The top of the last tier is at y 25.
            for (int tier = 0; tier < 5; tier++)
            {
                EraBlock(theme, "Tier", templo + Vector3.up * tier * 5f, new Vector3(40f - tier * 6f, 5f, 40f - tier * 6f), stone);
            }
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "Stair", theme, templo + new Vector3(side * 4f, BoatClearance, -16f), new Vector3(6f, 0.6f, PlatformLength),
                    _palette.Get(new Color(0.75f, 0.7f, 0.62f)), Quaternion.Euler(-40f, 0f, 0f));
                // The shrine on the negative side gets a different colour from the one on the
                // positive side.
                Color shrineColour = side < 0 ? new Color(JettyDeck, 0.45f, 0.8f) : new Color(0.8f, 0.2f, 0.18f);
                EraBlock(theme, "Shrine", templo + new Vector3(side * 4.5f, SprintLength, 2f), new Vector3(7f, 6f, 8f), shrineColour);
                // The shrine is 8 deep around z 2, so its front face is at z -2. The door at -2.05
                // sits just in front of that face.
                Shapes.Visual(PrimitiveType.Cube, "ShrineDoor", theme, templo + new Vector3(side * 4.5f, 27f, -2.05f), new Vector3(2f, 3.5f, RailGradient), _palette.Get(GreyboxPalette.Dark));
            }

            Shapes.Solid(PrimitiveType.Cube, "Bridge", theme, new Vector3(0f, 0.2f, 24f), new Vector3(8f, 0.4f, PitchWidth), _palette.Get(Timber));
            // The colour and prop arrays both have six entries and are indexed by the same bed %
            // length. Each bed's heap colour therefore matches its prop key, and the two arrays
            // must stay the same length and order to keep that pairing.
            Color[] chinampaCrops = { new Color(0.95f, 0.8f, JettyDeck), new Color(0.4f, JettyDeck, 0.15f), new Color(0.85f, 0.2f, 0.15f), new Color(0.3f, 0.6f, JettyDeck), new Color(0.95f, 0.5f, 0.15f), new Color(0.6f, 0.3f, 0.6f) };
            string[] cropProps = { "prop.maize", "prop.cacao", "prop.tomato", "prop.chilli", "prop.squash", "prop.beans" };
            for (int bed = 0; bed < 12; bed++)
            {
                // A 4 by 3 grid of mats: bed % 4 steps x by 6 and bed / 4 steps z by 7. For
                // example, bed=9 goes to x offset 6 and z -10.
                Vector3 frontage = new Vector3(SecretClearOfBoats + (bed % 4) * 6f, 0f, -24f + (bed / 4) * 7f);
                Shapes.Visual(PrimitiveType.Cube, "Mat", theme, frontage + Vector3.up * 0.02f,
                    new Vector3(3.6f, 0.03f, 2.6f), _palette.Get(new Color(0.85f, 0.72f, 0.45f)));
                EraCone(theme, "Heap", frontage, 1f, 0.7f, chinampaCrops[bed % chinampaCrops.Length], 7, true);
                for (int k = 0; k < 2; k++)
                {
                    EraProp(theme, PrimitiveType.Sphere, frontage + new Vector3(1.2f, 0.2f, SeaLevel + k * 1.2f), Vector3.one * 0.35f,
                        chinampaCrops[bed % chinampaCrops.Length], 0.4f, cropProps[bed % cropProps.Length]);
                }
            }
            for (int c = 0; c < 6; c++)
            {
                Vector3 chinampa = new Vector3(55f + c * 10f, 0f, 10f);
                Shapes.Solid(PrimitiveType.Cube, "Chinampa", theme, chinampa + new Vector3(0f, SeaLevel, 0f), new Vector3(6f, 1.2f, 90f), _palette.Get(new Color(0.42f, 0.32f, 0.22f)));
                // Even-indexed beds get the first colour and 1.4, odd ones the second colour and
                // 0.5, so neighbouring beds alternate.
                EraField(theme, chinampa, new Vector2(2.6f, 40f), c % 2 == 0 ? new Color(0.45f, 0.7f, JettyDeck) : new Color(0.95f, 0.65f, 0.2f), c % 2 == 0 ? 1.4f : 0.5f);

                for (int tree = 0; tree < 4; tree++)
                {
                    // Four willows per bed at z offsets -35, -12, 11 and 34, inside the bed's
                    // 90-unit length (±45).
                    Shapes.Solid(PrimitiveType.Cylinder, "Willow", theme, chinampa + new Vector3(-3f, 2f, -35f + tree * 23f), new Vector3(0.3f, 2f, 0.3f), _palette.Get(new Color(0.45f, 0.35f, JettyDeck)));
                }
            }

            for (int boat = 0; boat < 4; boat++)
            {
                // The first two canoes are turned 90° and sit at z 24, with x starting at -40 and
                // stepping by PlatformLength. The other two are unturned at z -45, with x starting
                // at 60 and stepping by PitchLength.
                GameObject canoe = Shapes.Group("Canoe", theme,
                    new Vector3(boat < 2 ? -40f + boat * PlatformLength : 60f + (boat - 2) * PitchLength, -0.25f, boat < 2 ? 24f : -45f),
                    Quaternion.Euler(0f, boat < 2 ? 90f : 0f, 0f));
                Shapes.Solid(PrimitiveType.Cylinder, "Hull", canoe.transform, Vector3.zero, new Vector3(1f, 0.4f, 5f), _palette.Get(new Color(0.5f, 0.32f, 0.2f)));
            }

            for (int h = 0; h < 6; h++)
            {
                // A 3 by 2 grid of plain blocks, spaced CoastMargin in x and SecretClearOfBoats in
                // z.
                EraBlock(theme, "House", new Vector3(-50f + (h % 3) * CoastMargin, 0f, -30f + (h / 3) * SecretClearOfBoats), new Vector3(9f, 4f, 8f), Whitewash);
            }
        }

        /// <summary>
        /// Lays out two rows of terraced houses, a furnished workshop with a geared calculating
        /// machine, a crank and cards on a table, two lines of street lamps and a two-wheeled cab.
        /// </summary>
        private void London1843World(Transform theme)
        {
            for (int house = 0; house < 6; house++)
            {
                // house % 2 alternates between Brick and a second reddish colour along the row.
                EraHouse(theme, new Vector3(-40f + house * SecretClearOfBoats, 0f, 44f), new Vector3(CoastMargin, CoastMargin, 10f), 180f, house % 2 == 0 ? Brick : new Color(0.75f, 0.45f, 0.35f), Slate, 3);
            }
            for (int p = 0; p < 4; p++)
            {
                EraHouse(theme, new Vector3(36f, 0f, -36f + p * SecretClearOfBoats), new Vector3(CoastMargin, CoastMargin, 10f), -90f, Brick, Slate, 3);
            }

            Vector3 lovelaceAt = new Vector3(-14f, 0f, SecretClearOfBoats);
            EraWorkshop(theme, lovelaceAt, new Vector2(18f, CoastMargin), 5f, new Color(0.85f, 0.75f, 0.6f), Slate);
            Shapes.Visual(PrimitiveType.Cube, "Carpet", theme, lovelaceAt + Vector3.up * 0.02f, new Vector3(SecretClearOfBoats, 0.02f, 9f), _palette.Get(new Color(PlatformRise, 0.15f, 0.2f)));
            GameObject engine = Shapes.Group("DifferenceEngine", theme, lovelaceAt + new Vector3(-2f, 0f, 3f));
            Shapes.Solid(PrimitiveType.Cube, "Base", engine.transform, new Vector3(0f, 0.3f, 0f), new Vector3(4.6f, 0.6f, 1.6f), _palette.Get(new Color(0.3f, 0.3f, 0.32f)));
            Shapes.Visual(PrimitiveType.Cube, "Top", engine.transform, new Vector3(0f, 2.9f, 0f), new Vector3(4.6f, 0.15f, 1.6f), _palette.Get(Bronze));
            // Seven shafts at x -1.8 to 1.8 (column=6 gives -1.8+3.6), each carrying six wheels
            // from y 0.9 to 2.55, below the top plate at y 2.9.
            for (int column = 0; column < 7; column++)
            {
                float x = -1.8f + column * 0.6f;
                Shapes.Visual(PrimitiveType.Cylinder, "Shaft", engine.transform, new Vector3(x, 1.75f, 0f), new Vector3(0.06f, 1.1f, 0.06f), _palette.Get(Iron));
                for (int wheel = 0; wheel < 6; wheel++)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Wheel", engine.transform, new Vector3(x, 0.9f + wheel * 0.33f, 0f), new Vector3(0.48f, 0.05f, 0.48f), _palette.Get(Bronze));
                }
            }
            for (int side = -1; side <= 1; side += 2)
            {
                // The pillars at x ±2.2 stay inside the base's 2.3 half-width.
                Shapes.Solid(PrimitiveType.Cylinder, "Pillar", engine.transform, new Vector3(side * 2.2f, 1.75f, 0f), new Vector3(0.15f, 1.15f, 0.15f), _palette.Get(Iron));
            }
            GameObject handle = Shapes.Group("Handle", engine.transform, new Vector3(2.5f, 2.9f, 0f));
            // The Spinner goes on the handle group at x 2.5, past the end of the machine, and the
            // crank is its child. Setting only the x component of degreesPerSecond makes x the
            // axis given.
            handle.AddComponent<Spinner>().degreesPerSecond = new Vector3(40f, 0f, 0f);
            Shapes.Visual(PrimitiveType.Cube, "Crank", handle.transform, new Vector3(RailGradient, JettyDeck, 0f), new Vector3(0.08f, 0.5f, 0.08f), _palette.Get(Iron));
            Shapes.Solid(PrimitiveType.Cube, "Table", theme, lovelaceAt + new Vector3(4.5f, 0.8f, 1f), new Vector3(3f, RailGradient, 1.4f), _palette.Get(Timber));
            for (int card = 0; card < 4; card++)
            {
                EraProp(theme, PrimitiveType.Cube, lovelaceAt + new Vector3(3.5f + card * 0.6f, 0.9f, 1f), new Vector3(0.5f, 0.02f, JettyDeck), new Color(0.9f, 0.82f, 0.6f), RailGradient, "prop.punched_card");
            }
            EraProp(theme, PrimitiveType.Cube, lovelaceAt + new Vector3(5.6f, 0.92f, 1.3f), new Vector3(0.6f, 0.06f, 0.8f), Ivory, 0.3f, "prop.engine_plans");

            // Lamps are placed in pairs at x = ±8, starting at z -50 and stepping by CoastMargin
            // while z stays at or below -2.
            for (float z = -50f; z <= -2f; z += CoastMargin)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    EraLamp(theme, new Vector3(side * 8f, 0f, z));
                }
            }

            GameObject cab = Shapes.Group("HansomCab", theme, new Vector3(SecretClearOfBoats, 0f, -14f));
            Shapes.Bevel("Cab", cab.transform, new Vector3(0f, 1.7f, 0f), new Vector3(1.6f, 1.6f, 1.8f), 0.15f, _palette.Get(new Color(0.15f, 0.2f, 0.15f)));
            for (int side = -1; side <= 1; side += 2)
            {
                // Rolling the cylinder 90° about z turns its axis to x. Its 1.8 diameter, centred
                // at y 0.9, reaches down to y 0.
                Shapes.Visual(PrimitiveType.Cylinder, "Wheel", cab.transform, new Vector3(side * 1f, 0.9f, 0f), new Vector3(1.8f, 0.05f, 1.8f), _palette.Get(new Color(0.6f, 0.15f, 0.15f)), Quaternion.Euler(0f, 0f, 90f));
            }
            for (int side = -1; side <= 1; side += 2)
            {
                // The two shafts at x ±0.6 start at z 2.4 and, being 3 long, span z 0.9 to 3.9
                // ahead of the cab.
                Shapes.Visual(PrimitiveType.Cube, "Shaft", cab.transform, new Vector3(side * 0.6f, 0.9f, 2.4f), new Vector3(0.08f, 0.08f, 3f), _palette.Get(Timber));
            }
        }
    }
}
