/*
 * Builds three themed areas of the city (an Italian riverside town, a harbour library town and a
 * walled desert market) by placing primitives, lathed meshes and helper-made blocks, props,
 * houses, cones and trees under the theme transform each world method receives. Most placements
 * are fixed offsets from a few local anchor vectors, and every material comes from _palette by
 * colour. Several parts are stacked by height, with each piece's base set to the top of the piece
 * below, so changing one height means moving the pieces above it. EraMesh is the shared helper
 * that turns a unit-sized lathed mesh into a scaled, rendered object with an optional convex
 * collider.
 */
using System.Collections.Generic;
using DralaRia.Game.Interaction;
using DralaRia.Content;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Populates the city: themed worlds, each built out of the
    /// greybox asset parts against the same shared palette.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Builds the bridge first, then the cathedral group around cathedralCentre, the town hall
        /// around signoria, the workshop around workshop, and last the house rows and trees; stone
        /// and plaster are reused across these groups.
        /// </summary>
        private void FlorenceWorld(Transform theme)
        {
            var stone = new Color(0.82f, 0.74f, 0.58f);
            var plaster = new Color(0.9f, 0.72f, 0.45f);

            // The Ponte Vecchio bridge west to Oltrarno.
            Shapes.Solid(PrimitiveType.Cube, "Bridge", theme, new Vector3(0f, -0.1f, InnerRing + 21.5f),
                new Vector3(10f, 0.6f, 21f), _palette.Get(stone));
            // Pier runs -1, 0 and 1, so the three piers sit at z = InnerRing + 15.5, + 21.5 and +
            // 27.5, spread along the 21-long deck centred at InnerRing + 21.5 and hung below it at
            // y -0.9.
            for (int pier = -1; pier <= 1; pier++)
            {
                Shapes.Solid(PrimitiveType.Cube, "Pier", theme, new Vector3(0f, -0.9f, InnerRing + 21.5f + pier * 6f), new Vector3(9f, 1.2f, 1.6f), _palette.Get(stone));
            }
            // Stepping by 2 from -1 gives only -1 and 1, so there are two rows of shops at x = ±4
            // flanking the deck, four in each row; shop 0 sits at InnerRing + 14.5 and shop 3 at
            // InnerRing + 28.3, and even-numbered shops use plaster while odd ones use the other
            // colour.
            for (int side = -1; side <= 1; side += 2)
            {
                for (int shop = 0; shop < 4; shop++)
                {
                    EraBlock(theme, "BridgeShop", new Vector3(side * 4f, 0.2f, InnerRing + 14.5f + shop * 4.6f),
                        new Vector3(2f, 3f, TubeWidth), shop % 2 == 0 ? plaster : new Color(0.86f, PlatformRise, 0.35f), 0f, true);
                }
            }

            // Brunelleschi's dome: drum, round roof, lantern, and
            // the eight ribs that give it its shape, over the nave.
            Vector3 cathedralCentre = new Vector3(40f, 0f, 22f);
            EraBlock(theme, "Nave", cathedralCentre + new Vector3(0f, 0f, -24f),
                new Vector3(16f, SecretClearOfBoats, 34f), Marble);
            // The stripe is centred at x 8.05, just past the 8-unit half-width of the 16-wide
            // nave, so it lies on the nave's side face rather than inside it.
            Shapes.Visual(PrimitiveType.Cube, "Stripe", theme, cathedralCentre + new Vector3(8.05f, 9f, -24f),
                new Vector3(RailGradient, 1f, 34f), _palette.Get(new Color(0.3f, 0.5f, 0.35f)));
            // The profile is the outline of a unit square lathed with 8 segments, so the drum's
            // real size comes entirely from the scale EraMesh applies: 13 across and PitchLength
            // tall here.
            var drumMesh = LowPoly.Shape("EraDrum8", () => { var p = new List<Vector2> { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) }; return LowPoly.Lathe(p, 8); });
            // The profile runs from radius 1 at height 0 inward to radius 0 at height 1.04, so
            // with the 22 vertical scale used below the dome's tip rises about 22.9 above its
            // base.
            var domeMesh = LowPoly.Shape("EraDome8", () => { var p = new List<Vector2> { new Vector2(1f, 0f), new Vector2(0.92f, 0.45f), new Vector2(0.7f, 0.8f), new Vector2(0.35f, 1f), new Vector2(0f, 1.04f) }; return LowPoly.Lathe(p, 8); });
            EraMesh(theme, "Drum", cathedralCentre, new Vector3(13f, PitchLength, 13f), drumMesh, Marble);
            // The dome's base is raised by PitchLength because the drum mesh is one unit tall and
            // scaled by PitchLength, which puts the dome on the drum's top; passing false makes
            // EraMesh skip the collider.
            EraMesh(theme, "Dome", cathedralCentre + Vector3.up * PitchLength, new Vector3(13f, 22f, 13f), domeMesh,
                new Color(0.8f, 0.32f, 0.22f), false);
            // Rib k is turned to 22.5 + 45k degrees, so the eight ribs fall between the drum's
            // faces. Each sits 9.6 out along its turned z axis at height 30, and the rotation
            // tilts it by -32 degrees about x before the turn. That tilt leans the rib's top
            // toward the centre, following the dome's curve.
            for (int rib = 0; rib < 8; rib++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Rib", theme, cathedralCentre + Vector3.up * 30f
                    + Quaternion.Euler(0f, rib * 45f + 22.5f, 0f) * new Vector3(0f, 0f, 9.6f),
                    new Vector3(0.6f, 21f, 0.6f), _palette.Get(Marble),
                    Quaternion.Euler(0f, rib * 45f + 22.5f, 0f) * Quaternion.Euler(-32f, 0f, 0f));
            }
            // The lantern reuses the drum mesh at 2 by 4 by 2, so its base at 42.5 puts its top at
            // 46.5, exactly where the cone above starts.
            EraMesh(theme, "Lantern", cathedralCentre + Vector3.up * 42.5f, new Vector3(2f, 4f, 2f), drumMesh, Marble, false);
            EraCone(theme, "LanternTop", cathedralCentre + Vector3.up * 46.5f, 1.6f, 3f, new Color(0.95f, 0.75f, 0.3f), 8, false, 0f);

            // Giotto's bell tower and the Palazzo della Signoria.
            EraBlock(theme, "BellTower", cathedralCentre + new Vector3(-16f, 0f, -36f), new Vector3(7f, 44f, 7f), Marble);
            // The trim is 7.2 wide against the tower's 7, so a thin band shows around all four
            // sides at height 30.
            Shapes.Visual(PrimitiveType.Cube, "BellTowerTrim", theme, cathedralCentre + new Vector3(-16f, 30f, -36f),
                new Vector3(7.2f, 1f, 7.2f), _palette.Get(new Color(0.75f, 0.4f, 0.45f)));
            Vector3 signoria = new Vector3(-50f, 0f, 30f);
            // The hall parts stack: the tower starts at 18, the hall's height; the top block
            // starts at 44 = 18 + 26; and the spire starts at 47 = 44 + 3, all at the same z
            // offset of 4.
            EraBlock(theme, "TownHall", signoria, new Vector3(22f, 18f, 20f), stone);
            EraBlock(theme, "HallTower", signoria + new Vector3(0f, 18f, 4f), new Vector3(5f, 26f, 5f), stone);
            EraBlock(theme, "HallTop", signoria + new Vector3(0f, 44f, 4f), new Vector3(7f, 3f, 7f), stone);
            EraCone(theme, "HallSpire", signoria + new Vector3(0f, 47f, 4f), 2f, 4f,
                new Color(0.5f, 0.5f, 0.52f), 4, false, 45f);

            // Leonardo's workshop, and the flying machine.
            Vector3 workshop = new Vector3(-28f, 0f, -14f);
            // The back wall sits at z -7; the side walls at x ±9 are centred at z -1 and are 12.6
            // long. The 19.4 by 13.4 roof at the walls' height of 6 overlaps all three walls.
            EraBlock(theme, "BackWall", workshop + new Vector3(0f, 0f, -7f), new Vector3(18f, 6f, 0.6f), plaster);
            for (int wall = -1; wall <= 1; wall += 2)
            {
                EraBlock(theme, "SideWall", workshop + new Vector3(wall * 9f, 0f, -1f), new Vector3(0.6f, 6f, 12.6f), plaster);
            }
            EraBlock(theme, "Roof", workshop + new Vector3(0f, 6f, -1f), new Vector3(19.4f, 0.4f, 13.4f), RoofTile, 0f, false);
            // Easels holding unfinished paintings.
            EraEasel(theme, workshop + new Vector3(-4f, 0f, -2f), 180f, new Color(0.45f, PlatformRise, 0.45f), new Color(0.35f, JettyDeck, 0.18f));
            EraEasel(theme, workshop + new Vector3(3f, 0f, -3f), ExpectedParts, new Color(0.6f, 0.75f, 0.9f), new Color(0.5f, 0.6f, 0.35f));
            // The machine group hangs at y 4.4, below the 6-high roof. The Spinner is added to the
            // group root, so the body and both wings, as children, turn and bob together.
            var machine = Shapes.Group("FlyingMachine", theme, workshop + new Vector3(0f, 4.4f, -1f)).transform;
            Shapes.Visual(PrimitiveType.Cube, "Body", machine, Vector3.zero, new Vector3(0.3f, 0.3f, 3f), _palette.Get(Timber));
            for (int wing = -1; wing <= 1; wing += 2)
            {
                // The wings sit at x ±2.6 and are rolled by ±CoastMargin degrees about z, so the
                // left and right wings mirror each other.
                Shapes.Visual(PrimitiveType.Cube, "Wing", machine, new Vector3(wing * 2.6f, 0.2f, 0f),
                    new Vector3(5f, 0.05f, 1.8f), _palette.Get(Sailcloth), Quaternion.Euler(0f, 0f, wing * CoastMargin));
            }
            Spinner whirl = machine.gameObject.AddComponent<Spinner>();
            whirl.degreesPerSecond = new Vector3(0f, 6f, 0f);
            whirl.bobAmplitude = 0.15f;
            whirl.bobSpeed = 1.2f;
            Shapes.Solid(PrimitiveType.Cube, "Table", theme, workshop + new Vector3(6f, 0.8f, -5f), new Vector3(3f, RailGradient, 1.4f), _palette.Get(Timber));
            // Three notebooks sit at x offsets 5.2, 6.0 and 6.8 on the table centred at 6, raised
            // to 0.95 to rest on its top.
            for (int sheet = 0; sheet < 3; sheet++)
            {
                EraProp(theme, PrimitiveType.Cube, workshop + new Vector3(5.2f + sheet * 0.8f, 0.95f, -5f),
                    new Vector3(0.5f, RailGradient, 0.7f), Ivory, 0.5f, "prop.notebook");
            }

            // Red roof-tile houses in a crowded row.
            for (int house = 0; house < 6; house++)
            {
                // Six houses run from x -30 to 35 in steps of 13, alternating plaster and Ivory
                // walls, all turned 180 degrees.
                EraHouse(theme, new Vector3(-30f + house * 13f, 0f, 44f), new Vector3(10f, 8f, 8f), 180f, house % 2 == 0 ? plaster : Ivory, RoofTile, 2);
            }
            // The medieval wing, east over the Arno.
            for (int house = 0; house < 4; house++)
            {
                // house % 2 picks the column (70 or 70 + SecretClearOfBoats) and house / 2 picks
                // the row (z -30 or -14), laying the four houses out as a 2 by 2 grid; house 3,
                // for example, lands in the second column of the second row.
                EraHouse(theme, new Vector3(70f + (house % 2) * SecretClearOfBoats, 0f, -30f + (house / 2) * 16f),
                    new Vector3(10f, 8f, 8f), -90f, Ivory, RoofTile, 2);
            }
            EraTrees(theme, "trees", 10, new Vector3(-70f, 0f, -40f), new Vector2(SprintLength, 20f), 1201);
        }

        /// <summary>An era-generation object as a mesh, kept
        /// closed so it shades like the rest of the eras.</summary>
        private GameObject EraMesh(Transform parent, string name, Vector3 position, Vector3 scale, Mesh mesh, Color colour, bool solid = true)
        {
            // Scale is set on the group itself, so unit-sized lathed meshes take their final size
            // from the scale argument.
            GameObject group = Shapes.Group(name, parent, position);
            group.transform.localScale = scale;
            group.AddComponent<MeshFilter>().sharedMesh = mesh;
            group.AddComponent<MeshRenderer>().sharedMaterial = _palette.Get(colour);
            // The collider reuses the render mesh and is marked convex, so it covers the mesh's
            // convex hull; with solid false the object has no collider at all.
            if (solid) { MeshCollider c = group.AddComponent<MeshCollider>(); c.sharedMesh = mesh; c.convex = true; }
            return group;
        }

        /// <summary>
        /// Lays out the library around library, the sundial around sundial and the lighthouse
        /// around pharos, then the quay, the old-town houses and the palm groves.
        /// </summary>
        private void AlexandriaWorld(Transform theme)
        {
            Vector3 library = new Vector3(-28f, 0f, 14f);
            EraBlock(theme, "Steps", library + new Vector3(0f, 0f, -14f), new Vector3(44f, 0.8f, 6f), Limestone);
            // The side walls at x ±20.5 are 23 long and centred at z -1, so they reach z 10.5 and
            // overlap the back wall at z 10.
            EraBlock(theme, "BackWall", library + new Vector3(0f, 0f, 10f), new Vector3(InnerRing, 9f, 1f), Limestone);
            for (int wall = -1; wall <= 1; wall += 2)
            {
                EraBlock(theme, "SideWall", library + new Vector3(wall * 20.5f, 0f, -1f), new Vector3(1f, 9f, 23f), Limestone);
            }
            // Columns along the front.
            for (int column = 0; column < 10; column++)
            {
                // Ten columns run from x -18 to 18 in steps of 4, starting at y 0.8, the height of
                // the steps block.
                EraColumn(theme, library + new Vector3(-18f + column * 4f, 0.8f, -12f), 8.2f, 0.6f, Marble);
            }
            EraBlock(theme, "Roof", library + new Vector3(0f, 9f, -1.5f), new Vector3(43f, 1f, 24f), Limestone, 0f, false);
            // Shelves of scrolls. Each shelf rolls its scrolls into
            // ONE mesh, so the wall is 4 scroll draws instead of 128.
            for (int shelf = 0; shelf < 4; shelf++)
            {
                // Shelf roots sit at x -15, -5, 5 and 15. The case and scrolls are placed in the
                // root's local space, which keeps each shelf's contents together for the combine
                // step below.
                var shelfRoot = Shapes.Group("ScrollShelf", theme, library + new Vector3(-15f + shelf * 10f, 0f, 8.6f)).transform;
                Shapes.Solid(PrimitiveType.Cube, "Case", shelfRoot, new Vector3(0f, 2f, 0f), new Vector3(7f, 4f, 1.6f), _palette.Get(Timber));
                for (int slot = 0; slot < 4; slot++)
                {
                    for (int scroll = 0; scroll < 8; scroll++)
                    {
                        // Scroll x runs from -3 to 2.95, and y rises 0.95 per slot above
                        // PlatformRise. A z of -0.82 puts each scroll just in front of the case's
                        // face, which lies at half its 1.6 depth.
                        Shapes.Visual(PrimitiveType.Cylinder, "Scroll", shelfRoot, new Vector3(-3f + scroll * 0.85f, PlatformRise + slot * 0.95f, -0.82f),
                            new Vector3(0.3f, 0.05f, 0.3f), _palette.Get(Ivory), Quaternion.Euler(90f, 0f, 0f));
                    }
                }
                // Combine has to run after both inner loops, once all 32 scrolls of this shelf
                // exist under shelfRoot; otherwise any scroll added later would stay a separate
                // object.
                Batching.Combine(shelfRoot.gameObject);
            }
            // Reading tables, each with a scroll to pick up.
            for (int reading = 0; reading < 4; reading++)
            {
                // The table and its scroll share the same x, from -12 to 12 in steps of 8, and the
                // scroll sits at 1.1, above the table's surface.
                Shapes.Solid(PrimitiveType.Cube, "ReadingTable", theme, library + new Vector3(-12f + reading * 8f, 0.85f, 0f), new Vector3(3f, RailGradient, 1.4f), _palette.Get(Timber));
                EraProp(theme, PrimitiveType.Cylinder, library + new Vector3(-12f + reading * 8f, 1.1f, 0f),
                    new Vector3(0.3f, 0.35f, 0.3f), Ivory, 0.4f, "prop.scroll");
            }

            // A sundial, with a mark for each hour.
            Vector3 sundial = new Vector3(18f, 0f, -24f);
            // A Unity cylinder is 2 units tall before scaling, so the 0.15 y scale makes the dial
            // 0.3 thick with its top at 0.3, and the rod is 6 tall, running from 0 to 6.
            Shapes.Solid(PrimitiveType.Cylinder, "Dial", theme, sundial + Vector3.up * 0.15f, new Vector3(9f, 0.15f, 9f), _palette.Get(Marble));
            Shapes.Solid(PrimitiveType.Cylinder, "Rod", theme, sundial + Vector3.up * 3f, new Vector3(0.2f, 3f, 0.2f), _palette.Get(Timber));
            for (int hour = 0; hour < 12; hour++)
            {
                // Each hour mark is turned 30 degrees more than the last, placed 3.8 out and given
                // the same turn, so it points outward from the centre; y 0.31 sets it just above
                // the dial's top at 0.3.
                Shapes.Visual(PrimitiveType.Cube, "Mark", theme, sundial + Quaternion.Euler(0f, hour * 30f, 0f) * new Vector3(0f, 0.31f, 3.8f),
                    new Vector3(0.15f, 0.02f, 0.8f), _palette.Get(new Color(0.4f, 0.35f, 0.3f)), Quaternion.Euler(0f, hour * 30f, 0f));
            }

            // The harbour quay, with bollards and amphorae.
            Shapes.Solid(PrimitiveType.Cube, "Quay", theme, new Vector3(0f, -0.3f, 58f), new Vector3(230f, 0.6f, 4f), _palette.Get(Limestone));
            // The loop runs x = -60, -45, … 60, which places nine bollards on the quay at z 58.5
            // and nine amphorae 4 units east of each, at z 54, just off the quay's near edge at z
            // 56.
            for (float x = -60f; x <= 60f; x += 15f)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "Bollard", theme, new Vector3(x, 0.4f, 58.5f), new Vector3(0.6f, 0.4f, 0.6f), _palette.Get(Iron));
                EraProp(theme, PrimitiveType.Sphere, new Vector3(x + 4f, 0.4f, 54f),
                    new Vector3(0.45f, 0.65f, 0.45f), new Color(0.75f, 0.42f, JettyDeck), 2f, "prop.amphora");
            }

            // The Pharos on its island out in the bay.
            Vector3 pharos = new Vector3(40f, 0f, 96f);
            Shapes.Solid(PrimitiveType.Cube, "Island", theme, pharos + new Vector3(0f, SeaLevel, 0f), new Vector3(26f, 1.6f, 22f), _palette.Get(new Color(0.85f, 0.78f, 0.6f)));
            EraBlock(theme, "Lower", pharos + Vector3.up * 0.2f, new Vector3(SecretClearOfBoats, 30f, SecretClearOfBoats), Limestone);
            // The mesh uses the same name and square profile as the drum built in FlorenceWorld.
            var pharosMesh = LowPoly.Shape("EraDrum8", () => { var p = new List<Vector2> { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) }; return LowPoly.Lathe(p, 8); });
            // The tiers stack: the middle one starts at 30.2, the top of the 30-high lower block
            // raised by 0.2, and ends at 46.2. The cylinder centred at 50.2 with a y scale of 4
            // spans 46.2 to 54.2, and the 3.2-wide beacon at 55.5 sits on top of it.
            EraMesh(theme, "Middle", pharos + Vector3.up * 30.2f, new Vector3(5.5f, 16f, 5.5f), pharosMesh, Limestone);
            Shapes.Solid(PrimitiveType.Cylinder, "Upper", theme, pharos + Vector3.up * 50.2f, new Vector3(6f, 4f, 6f), _palette.Get(Limestone));
            Spinner beacon = Shapes.Visual(PrimitiveType.Sphere, "Beacon", theme, pharos + Vector3.up * 55.5f,
                Vector3.one * 3.2f, _palette.Get(new Color(1f, 0.6f, 0.2f), true)).gameObject.AddComponent<Spinner>();
            beacon.degreesPerSecond = new Vector3(0f, 40f, 0f);
            beacon.bobAmplitude = 0.3f;
            beacon.bobSpeed = 3f;
            Shapes.Group("Smoke", theme, pharos + Vector3.up * 57f).AddComponent<SmokePuffs>()
                .Init(5, CoastMargin, 2.2f, 1f, _palette.Get(new Color(0.75f, 0.75f, 0.78f)));

            // Two rows of flat limestone houses in the old town.
            for (int house = 0; house < 6; house++)
            {
                // house % 3 picks one of three columns, stepping by SecretClearOfBoats from
                // PlatformLength, and house / 3 picks row z 4 or 20, so the six houses form two
                // rows of three.
                EraHouse(theme, new Vector3(PlatformLength + (house % 3) * SecretClearOfBoats, 0f, 4f + (house / 3) * 16f),
                    new Vector3(10f, 5f, 8f), 180f, Limestone, Limestone, 1);
            }

            // Date palms west and east of the town.
            EraTrees(theme, "palms", 18, new Vector3(-60f, 0f, -40f), new Vector2(40f, 20f), 1301);
            // Each grove is given its own seed number (1301, 1302) along with its own count,
            // corner and size.
            EraTrees(theme, "palms", 8, new Vector3(70f, 0f, -40f), new Vector2(SprintLength, 20f), 1302);
        }

        /// <summary>
        /// Builds the walled ksar around ksar, with its gate, gallery, well and market props, then
        /// the camp, the camels, the oasis and the dunes outside.
        /// </summary>
        private void SilkRoadWorld(Transform theme)
        {
            var plaster = new Color(0.84f, 0.68f, 0.46f);
            Vector3 ksar = new Vector3(0f, 0f, 22f);
            // Ksar walls and corner towers.
            EraBlock(theme, "WallN", ksar + new Vector3(0f, 0f, 22f), new Vector3(46f, 7f, 2f), plaster);
            // Stepping by 2 gives only ±1, so each pass builds one side of the compound. The south
            // wall halves sit at x ±13 and are 18 wide, covering |x| from 4 to 22. That leaves an
            // 8-wide opening, edged by the gate piers at x ±4.
            for (int wall = -1; wall <= 1; wall += 2)
            {
                EraBlock(theme, "WallSide", ksar + new Vector3(wall * 22f, 0f, 0f), new Vector3(2f, 7f, 44f), plaster);
                EraBlock(theme, "WallS", ksar + new Vector3(wall * 26f / 2f, 0f, -22f), new Vector3(18f, 7f, 2f), plaster);
                EraBlock(theme, "GatePier", ksar + new Vector3(wall * 4f, 0f, -22f), new Vector3(2.5f, 11f, 3f), plaster);
                EraBlock(theme, "CornerTower", ksar + new Vector3(wall * 22f, 0f, -22f), new Vector3(4f, 9f, 4f), plaster);
                EraBlock(theme, "CornerTower", ksar + new Vector3(wall * 22f, 0f, 22f), new Vector3(4f, 9f, 4f), plaster);
            }
            // The gate: blue tiles over the passage.
            EraBlock(theme, "GateTop", ksar + new Vector3(0f, 8.5f, -22f), new Vector3(10.5f, 2.5f, 3f), plaster);
            // The gate top is centred on the wall at z -22 and is 3 deep, so its front face is at
            // -23.5; the tiles at -23.55 sit just in front of that face.
            Shapes.Visual(PrimitiveType.Cube, "GateTiles", theme, ksar + new Vector3(0f, 9.75f, -23.55f),
                new Vector3(8f, 1.6f, RailGradient), _palette.Get(new Color(0.2f, 0.5f, 0.75f)));
            // Second-storey shops and the gallery you walk along.
            for (int shop = 0; shop < 7; shop++)
            {
                // Room x runs from -15 to 15 in steps of 5. Each pier stands 2.5 to the left of
                // its room, so the seven piers fall between the rooms, at -17.5 to 12.5.
                float x = -15f + shop * 5f;
                EraBlock(theme, "Pier", ksar + new Vector3(x - 2.5f, 0f, 17f), new Vector3(1f, 4f, 1f), plaster);
                Shapes.Visual(PrimitiveType.Cube, "Room", theme, ksar + new Vector3(x, 1.6f, 20.95f), new Vector3(2.2f, 3.2f, RailGradient), _palette.Get(GreyboxPalette.Dark));
            }
            // The gallery sits at y 4, the height of the 4-tall piers it rests on.
            EraBlock(theme, "Gallery", ksar + new Vector3(0f, 4f, 19f), new Vector3(InnerRing, 0.6f, 5f), plaster, 0f, false);
            // A round well in the square.
            Shapes.Solid(PrimitiveType.Cylinder, "Well", theme, ksar + Vector3.up * 0.5f, new Vector3(3f, 0.5f, 3f), _palette.Get(new Color(0.65f, 0.6f, PlatformRise)));
            // The well cylinder is centred at 0.5 with a y scale of 0.5, which puts its rim at
            // 1.0, so the water at 0.95 sits just below the rim.
            Shapes.Visual(PrimitiveType.Cylinder, "WellWater", theme, ksar + Vector3.up * 0.95f, new Vector3(2.4f, 0.02f, 2.4f), _palette.Get(new Color(JettyDeck, 0.5f, 0.7f)));
            for (int post = -1; post <= 1; post += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "WellPost", theme, ksar + new Vector3(post * 1.4f, 1.6f, 0f), new Vector3(0.2f, 2.2f, 0.2f), _palette.Get(Timber));
            }
            Shapes.Visual(PrimitiveType.Cube, "WellBar", theme, ksar + new Vector3(0f, 2.7f, 0f), new Vector3(3f, 0.2f, 0.2f), _palette.Get(Timber));
            // Market stall props: silk and spice sacks.
            var silks = new[] { new Color(0.85f, 0.2f, 0.3f), new Color(0.95f, 0.75f, 0.2f), new Color(0.3f, 0.45f, 0.85f), new Color(0.3f, 0.7f, 0.45f), new Color(0.65f, 0.3f, 0.75f) };
            // bolt % 5 picks one of five columns 1.3 apart, and bolt / 5 stacks a second layer 0.7
            // higher; the colour cycles through the five silks, so bolt 5 matches bolt 0.
            for (int bolt = 0; bolt < 10; bolt++)
            {
                EraProp(theme, PrimitiveType.Cube, ksar + new Vector3(-12f + (bolt % 5) * 1.3f, 0.35f + (bolt / 5) * 0.7f, 8f),
                    new Vector3(1.2f, 0.6f, 0.8f), silks[bolt % silks.Length], 3f, "prop.silk");
            }
            var sacks = new[] { new Color(0.85f, 0.45f, 0.15f), new Color(0.7f, 0.15f, RailGradient), new Color(0.9f, 0.8f, 0.3f) };
            for (int sack = 0; sack < 6; sack++)
            {
                // The sacks form a 3 by 2 grid spaced 1.2 apart, and sack % 3 repeats the three
                // colours in each row.
                EraProp(theme, PrimitiveType.Cylinder, ksar + new Vector3(9f + (sack % 3) * 1.2f, 0.4f, 8f + (sack / 3) * 1.2f),
                    new Vector3(0.8f, 0.4f, 0.8f), sacks[sack % sacks.Length], 4f, "prop.spice_sack");
            }

            // A caravanserai camp outside: tents, camels, and an
            // oasis hedged with palms.
            var tents = new[] { new Color(0.95f, 0.9f, 0.8f), new Color(0.6f, 0.3f, JettyDeck), new Color(0.3f, 0.35f, PlatformRise) };
            for (int tent = 0; tent < 6; tent++)
            {
                // tent % 3 picks one of three columns 10 apart, and tent / 3 picks one of two rows
                // CoastMargin apart; each tent is turned 20 degrees more than the last.
                EraCone(theme, "Tent", new Vector3(-60f + (tent % 3) * 10f, 0f, -20f + (tent / 3) * CoastMargin),
                    3.2f, 3.6f, tents[tent % tents.Length], 6, true, tent * 20f);
            }

            _vehicles.Camel(theme, new Vector3(10f, 0f, -8f), -90f);
            _vehicles.Camel(theme, new Vector3(-42f, 0f, -30f), PlatformLength);
            Vector3 oasis = new Vector3(58f, 0f, 30f);
            Shapes.Visual(PrimitiveType.Cylinder, "Oasis", theme, oasis + Vector3.up * 0.02f,
                new Vector3(18f, 0.02f, CoastMargin), _palette.Get(new Color(JettyDeck, 0.6f, 0.75f)));
            EraTrees(theme, "palms", 10, oasis, new Vector2(SecretClearOfBoats, PitchWidth), 1401);

            // Dunes out past the walls.
            for (int dune = 0; dune < 8; dune++)
            {
                // The eight dunes run from x -80 to 74 in steps of 22, alternate between z 85 and
                // 95, and are sunk to y -2.
                EraCone(theme, "Dune", new Vector3(-80f + dune * 22f, -2f, 85f + (dune % 2) * 10f), SecretClearOfBoats, 6f,
                    new Color(0.9f, 0.75f, 0.5f), 7, true, dune * 30f);
            }
        }
    }
}
