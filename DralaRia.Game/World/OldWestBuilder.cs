/*
 * Builds a greybox western town under a caller-supplied root by running a fixed chain of private
 * builders from Build. Build first creates the town group and stores it in _town. Every later step
 * parents its geometry, physics props, wandering animals, NPCs, mission items and discovery zones
 * to _town, and each one dereferences it with !, so none may run before Build has set it.
 * Positions are authored in town-local space, and calls that need world space convert them through
 * _town.TransformPoint. Seeded System.Random instances make the ranch animals and desert scatter
 * come out identical on every build. The time machine step fills MachineShow and MachineConsole
 * for outside readers.
 */
using System;
using System.Linq;
using DralaRia.Core;
using DralaRia.Feedback;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using DralaRia.Missions;
using DralaRia.MiniGames;
using DralaRia.Persistence;
using DralaRia.Progression;
using UnityEngine;

namespace DralaRia.Game.World;

/// <summary>
/// The Old West, greybox edition: a dusty main street, church, ranch,
/// railway station, gold mine, water tower, desert with cacti and
/// tumbleweeds, mesa skyline and saddled horses at the rails.
/// </summary>
public sealed class OldWestBuilder
{
    /// <summary>
    /// The invisible walls sit at ±(Edge + 3) = ±143. The cactus and rock scatter stays within ±132
    /// and ±134, inside them, and the mesa ring starts at a radius of 148, beyond them.
    /// </summary>
    private const float Edge = 140f;    // reachable playground borders

    /// <summary>
    /// Both stay null until Build reaches its TimeMachine step, which assigns them. A second Build
    /// replaces them with the new machine's parts.
    /// </summary>
    public TimeTravelShow? MachineShow { get; private set; }
    public TimeMachine? MachineConsole { get; private set; }

    /// <summary>
    /// Shared by the collectible nuggets and the hidden display nuggets on the scale, because both
    /// are drawn through NuggetParts.
    /// </summary>
    private static readonly Color GoldColor = new(1.00f, 0.80f, 0.20f);
    /// <summary>True away from the town, the ranch, the station and the mine.</summary>
    private static bool OpenDesert(Vector3 p)
    {
        // p is in town-local space. For example, (10, 0, 0) falls in the street band (|x| < 24,
        // -74 < z < 96) and returns false, while (100, 0, -100) misses all four boxes and returns
        // true.
        if (Mathf.Abs(p.x) < 24f && p.z > -74f && p.z < 96f) return false;     // main street and church
        // This band spans every x, so no scatter lands anywhere on the cross street between z 42
        // and 58.
        if (Mathf.Abs(p.z - 50f) < 8f) return false;                            // cross street
        // This box covers the corral (x -61..-35, z 12..32) and the barn behind it, which reaches
        // z 42.
        if (p.x > -66f && p.x < -26f && p.z > 4f && p.z < 50f) return false;     // ranch
        // The station, platform and mine sit in this box. The railway itself runs the full z range
        // at x 72, so outside z 10..120 only its own geometry marks it.
        if (p.x > 40f && p.x < 80f && p.z > 10f && p.z < 120f) return false;     // station and mine
        return true;
    }
    /// <summary>
    /// Shared tones used by several builders. Each one is turned into a renderable value through
    /// _palette.Get before it is passed to Shapes.
    /// </summary>
    private static readonly Color Sand = new(0.93f, 0.78f, 0.52f);
    private static readonly Color Dirt = new(0.82f, 0.62f, 0.40f);
    private static readonly Color Plank = new(0.66f, 0.43f, 0.25f);
    private static readonly Color DarkPlank = new(0.45f, 0.28f, 0.16f);
    private static readonly Color Cactus = new(0.36f, 0.62f, 0.30f);
    private static readonly Color Mesa = new(0.82f, 0.42f, 0.25f);
    private static readonly Color Brass = new(0.90f, 0.70f, 0.30f);

    /// <summary>
    /// Lies at z -52, ten units north of MachinePosition and just south of where the main street
    /// strip ends at z -54.
    /// </summary>
    public static readonly Vector3 ArrivalOffset = new(0f, 0.1f, -52f);
    /// <summary>The time machine stands south of the main street's end.</summary>
    private static readonly Vector3 MachinePosition = new(0f, 0f, -62f);

    /// <summary>
    /// Builder dependencies come from the context once, in the constructor. They are not re-read
    /// later.
    /// </summary>
    private readonly GameContext _context;
    private readonly GreyboxPalette _palette;
    private readonly VehicleBuilder _vehicles;
    /// <summary>
    /// The ! only silences the nullable warning. When context.Fonts is null, _font is null, and it
    /// is still passed unchanged to every ExtrudedLabel call.
    /// </summary>
    private readonly Font _font;
    /// <summary>
    /// This is null until Build runs. After that it is the parent of everything this class creates.
    /// </summary>
    private Transform? _town;

    public OldWestBuilder(GameContext context, VehicleBuilder vehicles)
    {
        _context = context;
        _palette = context.Palette;
        _vehicles = vehicles;
        _font = context.Fonts?.Heavy!;
    }

    /// <summary>
    /// Creates a new "OldWest" group at centre under root and builds every part into it. The order
    /// only matters in that _town must be assigned first. Calling Build again makes a second
    /// complete town and repoints _town and the time machine properties to it.
    /// </summary>
    public Transform Build(Transform root, Vector3 centre)
    {
        _town = Shapes.Group("OldWest", root, centre).transform;
        Ground();
        Streets();
        MainStreet();
        Church(new Vector3(0f, 0f, 84f));
        WaterTower(new Vector3(14f, 0f, 37f));
        Ranch(new Vector3(-48f, 0f, 22f));
        Station(new Vector3(66f, 0f, 30f));
        Mine(new Vector3(55f, 0f, 100f));
        Horses();
        Desert();
        People();
        Townsfolk();
        TimeMachine(MachinePosition);
        // This discovery zone covers the arrival area, 16×6×10 at z -46, between the time machine
        // and the south end of the street.
        Discovery("location.old_west", "place.old_west", new Vector3(0f, 0f, -46f), new Vector3(16f, 6f, 10f));
        return _town;
    }

    // --- ground & desert ------------------------------------------------

    private void Ground()
    {
        // Desert floor fills the whole inner playground,
        Shapes.Solid(PrimitiveType.Cube, "Desert", _town!, new Vector3(0f, -0.5f, 0f),
            new Vector3(320f, 1f, 320f), _palette.Get(Sand));

        // one invisible wall at the old west’s edge.
        Wall(new Vector3(0f, 10f, Edge + 3f),  new Vector3(Edge * 2f + 10f, 20f, 1f));
        // Each wall is 290 long (2 × 140 + 10) and sits 3 beyond Edge. Its ends therefore reach
        // ±145 and overlap the perpendicular walls at ±143, leaving no corner gaps.
        Wall(new Vector3(0f, 10f, -Edge - 3f), new Vector3(Edge * 2f + 10f, 20f, 1f));
        Wall(new Vector3(Edge + 3f, 10f, 0f),  new Vector3(1f, 20f, Edge * 2f + 10f));
        Wall(new Vector3(-Edge - 3f, 10f, 0f), new Vector3(1f, 20f, Edge * 2f + 10f));
    }

    /// <summary>
    /// A boundary is only a group with a BoxCollider of the given size plus NoGrip. No visible mesh
    /// is added, so the wall blocks movement without being seen.
    /// </summary>
    private void Wall(Vector3 position, Vector3 size)
    {
        var go = Shapes.Group("WorldBounds", _town!, position);
        go.AddComponent<BoxCollider>().size = size;
        go.AddComponent<NoGrip>();
    }

    /// <summary>
    /// The three dirt strips use slightly different heights (0.01, 0.011, 0.012) so that where they
    /// overlap they never share a plane. The main strip covers z -54..82.
    /// </summary>
    private void Streets()
    {
        var dirt = _palette.Get(Dirt);
        // The boardwalks below are Solid, while these strips are Visual, and they are each only
        // 0.02 thick over the desert floor.
        Shapes.Visual(PrimitiveType.Cube, "MainStreet", _town!, new Vector3(0f, 0.01f, 14f),
            new Vector3(10f, 0.02f, 136f), dirt);
        // Wooden sidewalks beside the street.
        for (int side = -1; side <= 1; side += 2)
            Shapes.Solid(PrimitiveType.Cube, "Boardwalk", _town!, new Vector3(side * 6.2f, 0.1f, 6f),
                new Vector3(2.2f, 0.2f, 66f), _palette.Get(Plank));
        // Track out to the desert, and down to the mine.
        Shapes.Visual(PrimitiveType.Cube, "CrossStreet", _town!, new Vector3(0f, 0.012f, 50f),
            new Vector3(150f, 0.02f, 8f), dirt);
        Shapes.Visual(PrimitiveType.Cube, "MineTrail", _town!, new Vector3(55f, 0.011f, 70f),
            new Vector3(6f, 0.02f, 40f), dirt);
    }

    // --- main street buildings -------------------------------------------

    private void MainStreet()
    {
        // Buildings on the west side use x = -11 and those on the east use x = 11. Western turns
        // each one by the sign of x so its front faces the street.
        Saloon(new Vector3(-11f, 0f, -20f));
        // Pass a size of (width along the facade, height, depth) and a localisation key for the
        // sign. The method returns the building transform so callers can add front details in its
        // local space.
        Western("Hotel", "place.west_hotel", new Vector3(-11f, 0f, -6f), new Vector3(10f, 8.5f, 8f),
            new Color(0.95f, 0.85f, 0.60f), new Color(0.55f, 0.30f, 0.20f));
        GeneralStore(new Vector3(-11f, 0f, 8f));
        Western("Barber", "place.west_barber", new Vector3(-11f, 0f, 20f), new Vector3(7f, 4.5f, 6f),
            new Color(0.95f, 0.95f, 0.95f), new Color(0.85f, 0.2f, 0.2f));
        Bank(new Vector3(-11f, 0f, 32f));

        SheriffOffice(new Vector3(11f, 0f, -20f));
        Western("PostOffice", "place.west_post", new Vector3(11f, 0f, -7f), new Vector3(8f, 4.8f, 7f),
            new Color(0.6f, 0.75f, 0.55f), new Color(0.95f, 0.92f, 0.8f));
        Western("Blacksmith", "place.west_blacksmith", new Vector3(11f, 0f, 6f), new Vector3(9f, 5f, 7f),
            new Color(0.5f, 0.45f, 0.45f), new Color(0.95f, 0.55f, 0.2f));
        Western("Stable", "place.west_stable", new Vector3(11f, 0f, 21f), new Vector3(12f, 6f, 9f),
            new Color(0.72f, 0.3f, 0.22f), new Color(0.98f, 0.95f, 0.88f));
    }

    /// <summary>
    /// Main Street facade: a colored wall, a false-front board on top,
    /// a wooden sign board with the name, porch beam with two posts,
    /// a wood-framed welcoming window either side of the door, and wood
    /// siding bands across the wall.
    /// </summary>
    private Transform Western(string name, string signKey, Vector3 position, Vector3 size,
        Color wall, Color trim)
    {
        // Faces the street whichever side it sits on.
        var rotation = position.x < 0 ? Quaternion.Euler(0f, 90f, 0f) : Quaternion.Euler(0f, -90f, 0f);
        // A yaw of +90 maps local +z onto +x and a yaw of -90 maps it onto -x. That means frontZ =
        // size.z/2 is always the face toward the street centre, and every detail below is offset
        // from frontZ.
        var go = Shapes.Group(name, _town!, position, rotation);
        // Everything that belongs on the facade is placed at frontZ plus a small margin, from 0.01
        // to 0.12. This keeps the thin boards from sinking into the beveled wall.
        var frontZ = size.z / 2f;

        var wallMat = _palette.Get(wall);
        var trimMat = _palette.Get(trim);
        // The wall box is centred at half its height so its base rests on y = 0.
        Shapes.Bevel("Walls", go.transform, new Vector3(0f, size.y / 2f, 0f), size, 0.12f, wallMat);
        // The roof slab overhangs by 0.2 on each side and is shifted 0.4 back, away from the
        // facade.
        Shapes.Bevel("Roof", go.transform, new Vector3(0f, size.y + 0.15f, -0.4f),
            new Vector3(size.x + 0.4f, 0.3f, size.z + 0.4f), 0.10f, _palette.Get(DarkPlank));

        // Horizontal siding bands read as wooden planks across the wall.
        for (float band = 0.6f; band < size.y; band += 0.8f)
        {
            // Bands start at 0.6 and step by 0.8 while below the wall height. For size.y = 5 that
            // gives six boards, at 0.6, 1.4, 2.2, 3.0, 3.8 and 4.6.
            Shapes.Visual(PrimitiveType.Cube, "Board", go.transform,
                new Vector3(0f, band, frontZ + 0.01f), new Vector3(size.x - 0.2f, 0.05f, 0.02f), trimMat);
        }

        // False-front board above the wall, with beveled corners so no hard
        // elbow pokes out over the eaves, and a slightly wider cap on top.
        float topY = size.y + 2.4f;
        // The false front spans from the wall top up to topY = size.y + 2.4. Its centre is the
        // midpoint, its height is the 2.4 difference, and it sits 0.1 behind frontZ.
        Shapes.Bevel("FalseFront", go.transform, new Vector3(0f, (size.y + topY) / 2f, frontZ - 0.1f),
            new Vector3(size.x, topY - size.y, 0.25f), 0.06f, wallMat);
        // The cap is 0.3 wider than the facade and sits just above topY. The final false argument
        // is also passed for the sign board and the mine sign.
        Shapes.Bevel("FrontCap", go.transform, new Vector3(0f, topY + 0.12f, frontZ - 0.1f),
            new Vector3(size.x + 0.3f, 0.25f, 0.4f), 0.06f, trimMat, false);

        // The sign: a wooden board fixed across the facade with the
        // building's name on it, readable as you walk up the street.
        Shapes.Bevel("SignBoard", go.transform, new Vector3(0f, size.y + 1.1f, frontZ + 0.06f),
            new Vector3(size.x * 0.75f, 1.3f, 0.10f), 0.05f, _palette.Get(new Color(0.96f, 0.90f, 0.75f)), false);
        // The label text is looked up by signKey through _context.Text. It sits at frontZ + 0.12,
        // in front of the 0.10-thick sign board centred at frontZ + 0.06.
        Shapes.ExtrudedLabel(_context.Text.Get(signKey), go.transform,
            new Vector3(0f, size.y + 1.1f, frontZ + 0.12f),
            0.9f, DarkPlank, Color.Lerp(DarkPlank, Color.black, 0.3f), 0.05f, _font, true);

        // Door.
        Shapes.Visual(PrimitiveType.Cube, "Door", go.transform,
            new Vector3(0f, 1.3f, frontZ + 0.02f), new Vector3(1.6f, 2.6f, 0.04f), _palette.Get(new Color(0.22f, 0.14f, 0.10f)));

        // Two wood-framed welcoming windows either side of the door.
        for (int side = -1; side <= 1; side += 2)
        {
            // Windows sit at ±0.3 of the facade width, so a 10-wide hotel gets them at ±3, on
            // either side of the 1.6-wide door.
            Shapes.Visual(PrimitiveType.Cube, "Window", go.transform,
                new Vector3(side * size.x * 0.3f, 1.8f, frontZ + 0.03f), new Vector3(1.3f, 1.2f, 0.04f), _palette.Get(new Color(1f, 0.85f, 0.55f), true));
            // Each sill is 0.2 wider than its window and is placed just under the window's lower
            // edge at 1.2.
            Shapes.Visual(PrimitiveType.Cube, "Sill", go.transform,
                new Vector3(side * size.x * 0.3f, 1.15f, frontZ + 0.08f), new Vector3(1.5f, 0.1f, 0.12f), trimMat);
        }

        // Porch beam over the door, with two posts at its ends.
        Shapes.Bevel("PorchRoof", go.transform, new Vector3(0f, 3.1f, frontZ + 1.1f),
            new Vector3(size.x, 0.15f, 2.2f), 0.04f, _palette.Get(DarkPlank), true, Quaternion.Euler(8f, 0f, 0f));
        // Unity's cylinder is 2 units tall, so a y scale of 1.55 centred at 1.55 spans 0..3.1 and
        // meets the porch beam at 3.1. The posts stand at frontZ + 2, near the outer edge of the
        // 2.2-deep porch, and are inset 0.3 from the facade ends.
        for (int side = -1; side <= 1; side += 2)
            Shapes.Solid(PrimitiveType.Cylinder, "Post", go.transform,
                new Vector3(side * (size.x / 2f - 0.3f), 1.55f, frontZ + 2.00f), new Vector3(0.18f, 1.55f, 0.18f), trimMat);

        // Returning the transform lets Saloon, Bank and SheriffOffice add extras in the same
        // street-facing local space.
        return go.transform;
    }

    /// <summary>
    /// Builds on the Western facade, adding swing doors, a balcony, a discovery zone and barrels.
    /// The doors and balcony use the facade's local space, while the discovery zone and barrels use
    /// town space.
    /// </summary>
    private void Saloon(Vector3 position)
    {
        var size = new Vector3(11f, 6.5f, 8f);
        var go = Western("Saloon", "place.old_west_saloon", position, size,
            new Color(0.78f, 0.36f, 0.25f), new Color(0.98f, 0.85f, 0.60f));
        // This must match what Western used, so the added parts line up with its front face.
        float frontZ = size.z / 2f;

        // Swinging half-doors.
        for (int side = -1; side <= 1; side += 2)
            Shapes.Visual(PrimitiveType.Cube, "SwingDoor", go.transform,
                new Vector3(side * 0.42f, 1.5f, frontZ + 0.12f), new Vector3(0.78f, 1.1f, 0.06f),
                _palette.Get(new Color(0.95f, 0.80f, 0.50f)));

        // Balcony above the porch, with a railing.
        Shapes.Bevel("Balcony", go.transform, new Vector3(0f, 4f, frontZ + 0.7f), new Vector3(size.x - 1f, 0.15f, 1.4f), 0.04f, _palette.Get(Plank), true);
        // Nine rails spaced (11 - 2)/8 = 1.125 apart run from -4.5 to 4.5. This places one rail at
        // each end of the 10-wide balcony.
        for (int i = 0; i < 9; i++)
            Shapes.Visual(PrimitiveType.Cube, "Rail", go.transform,
                new Vector3(-size.x / 2 + 1f + i * (size.x - 2) / 8f, 4.45f, frontZ + 1.35f), new Vector3(0.08f, 0.8f, 0.08f), _palette.Get(DarkPlank));

        // The zone is in town space. Offsetting by +4 in x brings it from x -11 toward the street,
        // to x -7. Because the building is turned 90°, its 11-unit width runs along z, which is
        // why size.x becomes the zone's depth.
        Discovery("location.old_west_saloon", "place.old_west_saloon", position + new Vector3(4f, 0f, 0f),
            new Vector3(6f, 4f, size.x));

        // Barrels out front for atmosphere.
        Barrels(position + new Vector3(4.4f, 0.2f, -size.x / 2f + 0.6f), 3);
    }

    /// <summary>
    /// The crates and the coin activity go straight into town space, on the street side of the
    /// store at x -11.
    /// </summary>
    private void GeneralStore(Vector3 position)
    {
        // The crates' x offset of size.x/2 + 0.1 = 4.6 puts them at x -6.4, on the west boardwalk
        // in front of the store.
        var size = new Vector3(9f, 5f, 7f);
        // Crate i = 0 lands at z offset -2, i = 1 at -1.1, and i = 2 back at -2 but 0.7 higher, so
        // the third crate sits on top of the first.
        Western("GeneralStore", "place.general_store", position, size, new Color(0.55f, 0.68f, 0.78f), new Color(0.95f, 0.95f, 0.9f));
        // Crates out front.
        for (int i = 0; i < 3; i++)
            Crate(position + new Vector3(size.x / 2f + 0.1f, 0.65f + (i == 2 ? 0.7f : 0f), -2f + (i % 2) * 0.9f),
                new Color(0.80f, 0.60f, 0.38f), "prop.crate");
        // A coin-counting stand out front.
        Activity("activity.west_store", "activity.coins.title", position + new Vector3(8f, 0f, 2.4f),
                 new Color(1f, 0.82f, 0.25f));
    }

    /// <summary>
    /// The bank, with two stone columns out front and the gold scale beside it.
    /// </summary>
    private void Bank(Vector3 position)
    {
        // Town-space offsets place the gold scale at x -3.2, z 29.4, out in the street beside the
        // bank.
        var size = new Vector3(9f, 5.5f, 8f);
        // The columns are in the facade's local space, ±1.4 from centre and 0.3 in front of the
        // wall, flanking the door.
        var go = Western("Bank", "place.west_bank", position, size, new Color(0.75f, 0.72f, 0.66f), new Color(0.30f, 0.45f, 0.35f));
        for (int side = -1; side <= 1; side += 2)
            Shapes.Solid(PrimitiveType.Cylinder, "Column", go.transform,
                new Vector3(side * 1.4f, 1.6f, size.z / 2f + 0.3f), new Vector3(0.45f, 1.6f, 0.45f), _palette.Get(new Color(0.9f, 0.88f, 0.82f)));

        // Brass scale where the gold nuggets from the mine are weighed in.
        GoldScale(position + new Vector3(7.8f, 0f, -2.6f));
    }

    /// <summary>
    /// Adds a badge and barrels to the Western facade. The barrels are placed in town space on the
    /// east boardwalk.
    /// </summary>
    private void SheriffOffice(Vector3 position)
    {
        var size = new Vector3(9f, 5.2f, 7f);
        // The facade is 7 deep, so the star sits 0.12 in front of the wall at 3.5 and high on the
        // wall, above the door.
        var go = Western("SheriffOffice", "place.sheriff", position, size, new Color(0.85f, 0.75f, 0.55f), new Color(0.45f, 0.30f, 0.20f));
        // Gold star badge on the front, two layers turned against each other.
        var star = _palette.Get(new Color(1f, 0.82f, 0.25f), true);
        // The first layer is unrotated and the second is turned 45°. Together the two squares read
        // as an eight-pointed star.
        for (int layer = 0; layer < 2; layer++)
            Shapes.Visual(PrimitiveType.Cube, "Star", go.transform,
                new Vector3(0f, 3.4f, size.z / 2f + 0.12f), new Vector3(0.7f, 0.7f, 0.06f), star, Quaternion.Euler(0f, 0f, layer * 45f));
        // The offset of -4.4 in x brings the barrels from x 11 to 6.6. Their z of size.x/2 - 0.6 =
        // 3.9 sets them toward the north end of the office front.
        Barrels(position + new Vector3(-4.4f, 0.2f, size.x / 2f - 0.6f), 2);
    }

    // --- church, ranch, station and mine ---------------------------------

    private void Church(Vector3 position)
    {
        // The church is yawed 180°, so its local +z front faces south down the main street. The
        // door at local z 6.5 therefore ends up at world z 77.5.
        var church = Shapes.Group("Church", _town!, position, Quaternion.Euler(0f, 180f, 0f)).transform;
        var white = _palette.Get(new Color(0.97f, 0.96f, 0.92f));
        var roof = _palette.Get(new Color(0.45f, 0.30f, 0.25f));
        var size = new Vector3(9f, 6f, 13f);
        // The walls are 9 wide, 6 high and 13 long. The windows below sit at ±4.52, just outside
        // the 4.5 half-width.
        Shapes.Bevel("Walls", church, new Vector3(0f, size.y / 2f, 0f), size, 0.12f, white);
        // Two slabs shifted ±2.4 and tilted by ∓35° about z meet above the walls to form a pitched
        // roof.
        for (int side = -1; side <= 1; side += 2)
            Shapes.Bevel("Roof", church, new Vector3(side * 2.4f, size.y + 1.4f, 0f),
                new Vector3(6f, 0.3f, size.z + 0.6f), 0.08f, roof, true, Quaternion.Euler(0f, 0f, -side * 35f));

        // Tower over the door, with belfry, spire and cross.
        Shapes.Bevel("Tower", church, new Vector3(0f, size.y + 2.5f, size.z / 2f - 1.5f), new Vector3(3f, 5f, 3f), 0.08f, white);
        // The belfry opening is a thin dark panel flush with the front face at local z 6.5. It
        // lies within the tower's front face, which reaches 6.5.
        Shapes.Visual(PrimitiveType.Cube, "Belfry", church, new Vector3(0f, size.y + 3.6f, size.z / 2f),
            new Vector3(1.6f, 1.6f, 0.05f), _palette.Get(GreyboxPalette.Dark));
        Shapes.Visual(PrimitiveType.Cylinder, "Spire", church, new Vector3(0f, size.y + 6.5f, size.z / 2f - 1.5f),
            new Vector3(2.4f, 1.6f, 2.4f), roof);
        Shapes.Visual(PrimitiveType.Cube, "CrossBar", church, new Vector3(0f, size.y + 8.8f, size.z / 2f - 1.5f),
            new Vector3(0.15f, 1.2f, 0.15f), _palette.Get(Brass));
        Shapes.Visual(PrimitiveType.Cube, "Door", church, new Vector3(0f, 1.5f, size.z / 2f + 0.02f),
            new Vector3(2f, 3f, 0.05f), _palette.Get(new Color(0.5f, 0.3f, 0.18f)));
        for (int side = -1; side <= 1; side += 2)
            Shapes.Visual(PrimitiveType.Cube, "Window", church, new Vector3(side * 4.52f, 3.2f, 0f),
                new Vector3(0.05f, 2.2f, 1.2f), _palette.Get(new Color(0.55f, 0.75f, 1f), true));

        // A bell frame in front of the door; the bell swings when rung.
        var frame = Shapes.Group("BellFrame", _town!, position + new Vector3(0f, 0f, -11f)).transform;
        var wood = _palette.Get(DarkPlank);
        for (int side = -1; side <= 1; side += 2)
            Shapes.Solid(PrimitiveType.Cube, "Post", frame, new Vector3(side * 1.1f, 1.6f, 0f),
                new Vector3(0.25f, 3.2f, 0.25f), wood);
        Shapes.Solid(PrimitiveType.Cube, "Beam", frame, new Vector3(0f, 3.3f, 0f), new Vector3(2.6f, 0.3f, 0.35f), wood);

        // The Swing group's pivot sits just under the beam at 3.1, and the bell parts hang below
        // it. Turning this one group swings the bell about the beam.
        var swing = Shapes.Group("Swing", frame, new Vector3(0f, 3.1f, 0f)).transform;
        var bronze = _palette.Get(new Color(0.85f, 0.62f, 0.30f));
        Shapes.Visual(PrimitiveType.Cylinder, "Bell", swing, new Vector3(0f, -0.55f, 0f),
            new Vector3(0.8f, 0.4f, 0.8f), bronze, null, true);
        Shapes.Visual(PrimitiveType.Sphere, "BellTop", swing, new Vector3(0f, -0.2f, 0f),
            new Vector3(0.75f, 0.45f, 0.75f), bronze, null, true);
        Shapes.Visual(PrimitiveType.Sphere, "Clapper", swing, new Vector3(0f, -1f, 0f),
            Vector3.one * 0.18f, _palette.Get(GreyboxPalette.Dark));

        // The rope's collider runs from ground level to 2.4 high between the posts. It is the
        // interaction volume, and it hands the swing transform to Bell.Init.
        var rope = Shapes.Group("BellRope", frame, new Vector3(0f, 1.2f, 0f));
        rope.AddComponent<BoxCollider>().size = new Vector3(2f, 2.4f, 0.8f);
        rope.AddComponent<Bell>().Init("object.west_bell", swing);

        // The zone lies one unit beyond the bell frame, toward the street, at z 72.
        Discovery("location.west_church", "place.west_church", position + new Vector3(0f, 0f, -12f),
            new Vector3(14f, 6f, 10f));
    }

    /// <summary>
    /// The pen is 26 wide in x and 20 deep in z, so around centre (-48, 22) it spans x -61..-35 and
    /// z 12..32. The gate gap faces east, toward the town.
    /// </summary>
    private void Ranch(Vector3 centre)
    {
        // The barn, the hay, the roaming area and the discovery zone are all derived from pen.
        // Changing it moves all of them together.
        var pen = new Vector2(26f, 20f);
        Fence(centre, pen, true);

        // Red barn behind the corral.
        var barn = Shapes.Group("Barn", _town!, centre + new Vector3(0f, 0f, pen.y / 2f + 6f),
            Quaternion.Euler(0f, 180f, 0f)).transform;
        var red = _palette.Get(new Color(0.78f, 0.22f, 0.18f));
        var white = _palette.Get(new Color(0.98f, 0.96f, 0.90f));
        Shapes.Bevel("Walls", barn, new Vector3(0f, 3f, 0f), new Vector3(12f, 6f, 8f), 0.12f, red);
        for (int side = -1; side <= 1; side += 2)
            Shapes.Bevel("Roof", barn, new Vector3(side * 3.1f, 7.3f, 0f), new Vector3(7.6f, 0.3f, 8.6f), 0.08f,
                _palette.Get(new Color(0.35f, 0.30f, 0.30f)), true, Quaternion.Euler(0f, 0f, -side * 30f));
        Shapes.Visual(PrimitiveType.Cube, "Door", barn, new Vector3(0f, 2f, 4.02f), new Vector3(4f, 4f, 0.05f),
            _palette.Get(new Color(0.55f, 0.15f, 0.12f)));
        // The two strips are tilted ±45° across the door and form a white X.
        for (int side = -1; side <= 1; side += 2)
            Shapes.Visual(PrimitiveType.Cube, "DoorCross", barn, new Vector3(0f, 2f, 4.06f),
                new Vector3(0.2f, 5.6f, 0.04f), white, Quaternion.Euler(0f, 0f, side * 45f));
        Shapes.Visual(PrimitiveType.Cube, "Loft", barn, new Vector3(0f, 5.4f, 4.02f), new Vector3(1.6f, 1.2f, 0.05f),
            _palette.Get(GreyboxPalette.Dark));

        // Hay bales and a water trough inside the corral.
        for (int i = 0; i < 4; i++)
            Shapes.Solid(PrimitiveType.Cube, "Hay", _town!, centre + new Vector3(-8f + i * 1.7f, 0.45f, pen.y / 2f - 1.5f),
                new Vector3(1.5f, 0.9f, 1f), _palette.Get(new Color(0.95f, 0.82f, 0.40f)));
        // The water strip sits 0.01 above the trough top at 0.7 and is 0.3 narrower on each axis,
        // so it reads as water inside the trough.
        Shapes.Solid(PrimitiveType.Cube, "Trough", _town!, centre + new Vector3(6f, 0.35f, -6f),
            new Vector3(3f, 0.7f, 0.9f), _palette.Get(Plank));
        Shapes.Visual(PrimitiveType.Cube, "Water", _town!, centre + new Vector3(6f, 0.66f, -6f),
            new Vector3(2.7f, 0.05f, 0.6f), _palette.Get(new Color(0.4f, 0.7f, 1f), true));

        // Farm animals wandering the corral.
        var roam = new Vector2(pen.x / 2f - 2f, pen.y / 2f - 2.5f);
        var animals = new[] { "pets.cow", "pets.cow", "pets.cow", "pets.pig", "pets.pig", "pets.hog",
                              "pets.chick", "pets.chick", "pets.chick", "pets.chick", "pets.dog", "pets.bunny" };
        // The fixed seed makes animal spots and facings identical on every build. Each animal uses
        // exactly three draws: x, z and then yaw.
        var rng = new System.Random(1849);
        for (int i = 0; i < animals.Length; i++)
        {
            var spot = centre + new Vector3((float)(rng.NextDouble() * 2 - 1) * roam.x, 0f, (float)(rng.NextDouble() * 2 - 1) * roam.y);
            // Spots stay in town space because Animal parents to _town. The roaming centre is
            // converted to world space first. In the speed choice, the dog gets 2.2, chicks 1.1
            // and every other animal 0.7.
            Animal(animals[i], spot, rng.Next(360), _town!.TransformPoint(centre), roam,
                animals[i] == "pets.dog" ? 2.2f : animals[i] == "pets.chick" ? 1.1f : 0.7f);
        }

        var farmer = new NpcAppearance
        {
            Body = new Color(0.40f, 0.55f, 0.85f), Skin = new Color(0.97f, 0.80f, 0.66f),
            Hair = new Color(0.50f, 0.30f, 0.15f), Trousers = new Color(0.25f, 0.30f, 0.50f),
            Goggles = false, Height = 1.08f, Hat = "cowboy", Neck = "scarf",
        };
        // The farmer stands at x = centre.x + pen.x/2 + 2 = -33, z 18. That is two units outside
        // the east fence, just south of the gate gap at z 20..24, turned 90° from the town's yaw.
        NpcFactory.Create(_context, "npc.farmer", "npc.farmer.name", "dlg.farmer", farmer,
            _town!, _town!.TransformPoint(centre + new Vector3(pen.x / 2f + 2f, 0.02f, -4f)), _town.rotation * Quaternion.Euler(0f, 90f, 0f));

        // The zone is 4 larger than the pen in each direction, so it also triggers at the fence
        // line.
        Discovery("location.west_ranch", "place.west_ranch", centre, new Vector3(pen.x + 4f, 6f, pen.y + 4f));
    }

    /// <summary>
    /// Spawns an art model inside a group and gives it a collider, a Rigidbody and an AreaWanderer.
    /// When _context.Art is null the method returns before creating anything.
    /// </summary>
    private void Animal(string modelId, Vector3 localPosition, float yaw, Vector3 areaCentre, Vector2 areaHalf, float speed)
    {
        var art = _context.Art;
        if (art == null) return;

        var go = Shapes.Group("Animal", _town!, localPosition, Quaternion.Euler(0f, yaw, 0f));
        var piece = art.Spawn(modelId, go.transform, Vector3.zero, 0f, ArtCollision.None, 1f);
        if (piece == null)
        {
            // When Spawn returns null, the empty group is removed, so no collider-only animal
            // remains. Object.Destroy defers removal to the end of the frame.
            UnityEngine.Object.Destroy(go);
            return;
        }

        // The collider is sized from the spawned model. Its footprint is 80% of the model's x and
        // z and its full height, centred at half height so its base rests on the ground.
        var size = piece.WorldSize;
        var box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, size.y / 2f, 0f);
        box.size = new Vector3(size.x * 0.8f, size.y, size.z * 0.8f);
        go.AddComponent<Rigidbody>();
        // The roaming centre and half-extents come from the caller, while the heading reference is
        // the town's world yaw.
        go.AddComponent<AreaWanderer>().Init(null, areaCentre, areaHalf, _town!.eulerAngles.y, speed, piece.Root, 0.1f);
    }

    /// <summary>
    /// Lays out a two-rail post fence around a rectangle in town space. When gate is true, it
    /// leaves a 4-wide opening in the middle of the +x side.
    /// </summary>
    private void Fence(Vector3 centre, Vector2 size, bool gate)
    {
        var wood = _palette.Get(Plank);
        var post = _palette.Get(DarkPlank);

        // Builds one straight run from 'from' to 'to'. LookRotation turns each rail's local z
        // along the run, so the length of the run becomes the rail's z scale.
        void Side(Vector3 from, Vector3 to)
        {
            float length = Vector3.Distance(from, to);
            var middle = (from + to) / 2f;
            var rotation = Quaternion.LookRotation(to - from);
            for (int rail = 0; rail < 2; rail++)
                Shapes.Solid(PrimitiveType.Cube, "Rail", _town!, middle + Vector3.up * (0.5f + rail * 0.45f),
                    new Vector3(0.1f, 0.12f, length), wood, rotation);
            // The post count rounds up, and the loop runs to i == posts inclusive, so both ends
            // get a post. A 26-long side gives ceil(8.67) = 9 intervals, which means 10 posts 2.89
            // apart. Corner posts are placed by both sides that meet there.
            int posts = Mathf.CeilToInt(length / 3f);
            for (int i = 0; i <= posts; i++)
                Shapes.Solid(PrimitiveType.Cube, "Post", _town!, Vector3.Lerp(from, to, (float)i / posts) + Vector3.up * 0.6f,
                    new Vector3(0.2f, 1.2f, 0.2f), post);
        }

        float halfX = size.x / 2f;
        float halfZ = size.y / 2f;
        Side(centre + new Vector3(-halfX, 0f, -halfZ), centre + new Vector3(halfX, 0f, -halfZ));
        Side(centre + new Vector3(-halfX, 0f, halfZ), centre + new Vector3(halfX, 0f, halfZ));
        Side(centre + new Vector3(-halfX, 0f, -halfZ), centre + new Vector3(-halfX, 0f, halfZ));
        // With a gate, the +x side is split at z -2 and +2 relative to centre. Each 8-long half
        // gets 3 intervals, which means 4 posts.
        if (gate)
        {
            // Leave a gap on the town side.
            Side(centre + new Vector3(halfX, 0f, -halfZ), centre + new Vector3(halfX, 0f, -2f));
            Side(centre + new Vector3(halfX, 0f, 2f), centre + new Vector3(halfX, 0f, halfZ));
        }
        else
        {
            Side(centre + new Vector3(halfX, 0f, -halfZ), centre + new Vector3(halfX, 0f, halfZ));
        }
    }

    /// <summary>
    /// Builds a straight railway across the whole desert at x 72, plus a platform, a station house,
    /// a parked train and a discovery zone, all in town space.
    /// </summary>
    private void Station(Vector3 position)
    {
        var dark = _palette.Get(GreyboxPalette.Dark);
        var sleeper = _palette.Get(DarkPlank);
        // The track runs 6 east of the station centre. The platform (x 66.5..70.5) sits between
        // the house and the rails at 71.25 and 72.75.
        float trackX = position.x + 6f;

        // Railway track running right across the desert.
        for (float z = -136f; z < 136f; z += 1.6f)
            Shapes.Visual(PrimitiveType.Cube, "Sleeper", _town!, new Vector3(trackX, 0.05f, z),
                new Vector3(2.6f, 0.1f, 0.4f), sleeper);
        // Each rail is one 272-long bar centred at z 0, matching the sleeper run from -136 to 136.
        // At 1.6 spacing that run holds 170 sleepers.
        for (int side = -1; side <= 1; side += 2)
            Shapes.Visual(PrimitiveType.Cube, "Rail", _town!, new Vector3(trackX + side * 0.75f, 0.15f, 0f),
                new Vector3(0.12f, 0.12f, 272f), _palette.Get(new Color(0.6f, 0.6f, 0.65f)));

        Shapes.Solid(PrimitiveType.Cube, "Platform", _town!, position + new Vector3(2.5f, 0.3f, 0f),
            new Vector3(4f, 0.6f, 26f), _palette.Get(Plank));

        // Station house with its name over the door.
        var house = Shapes.Group("StationHouse", _town!, position + new Vector3(-3f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f)).transform;
        Shapes.Bevel("Walls", house, new Vector3(0f, 2.2f, 0f), new Vector3(10f, 4.4f, 5f), 0.1f,
            _palette.Get(new Color(0.85f, 0.70f, 0.45f)));
        Shapes.Bevel("Roof", house, new Vector3(0f, 4.6f, 0.6f), new Vector3(11f, 0.3f, 7f), 0.08f,
            _palette.Get(new Color(0.30f, 0.45f, 0.35f)), true, Quaternion.Euler(-6f, 0f, 0f));
        Shapes.ExtrudedLabel(_context.Text.Get("place.west_station"), house, new Vector3(0f, 3.6f, 2.56f),
            0.7f, DarkPlank, Color.Lerp(DarkPlank, Color.black, 0.3f), 0.05f, _font, true);
        Shapes.Visual(PrimitiveType.Cube, "Door", house, new Vector3(0f, 1.2f, 2.52f), new Vector3(1.4f, 2.4f, 0.04f), dark);

        // Steam locomotive with two wagons waiting at the platform.
        var train = Shapes.Group("Train", _town!, new Vector3(trackX, 0.2f, position.z - 4f)).transform;
        var black = _palette.Get(new Color(0.15f, 0.15f, 0.18f));
        var red = _palette.Get(new Color(0.80f, 0.20f, 0.18f));
        // A 90° x-rotation lays the upright cylinder along z as a horizontal boiler.
        Shapes.Solid(PrimitiveType.Cylinder, "Boiler", train, new Vector3(0f, 1.8f, 3f),
            new Vector3(1.8f, 2.4f, 1.8f), black, Quaternion.Euler(90f, 0f, 0f));
        Shapes.Solid(PrimitiveType.Cube, "Cab", train, new Vector3(0f, 2.2f, -0.6f), new Vector3(2.4f, 2.8f, 2.2f), red);
        Shapes.Visual(PrimitiveType.Cylinder, "Chimney", train, new Vector3(0f, 3.4f, 4.6f), new Vector3(0.6f, 0.6f, 0.6f), black);
        Shapes.Visual(PrimitiveType.Cylinder, "Lamp", train, new Vector3(0f, 2.2f, 5.45f), new Vector3(0.5f, 0.1f, 0.5f),
            _palette.Get(new Color(1f, 0.9f, 0.5f), true), Quaternion.Euler(90f, 0f, 0f));
        Shapes.Visual(PrimitiveType.Cube, "Cowcatcher", train, new Vector3(0f, 0.5f, 5.3f), new Vector3(2f, 0.5f, 0.6f),
            red, Quaternion.Euler(30f, 0f, 0f));
        // There are four wheel pairs from z -0.8 to 4.0, 1.6 apart. A 90° z-rotation turns each
        // cylinder's axis across the track.
        for (int i = 0; i < 4; i++)
            for (int side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Cylinder, "Wheel", train, new Vector3(side * 1f, 0.55f, -0.8f + i * 1.6f),
                    new Vector3(1.1f, 0.1f, 1.1f), red, Quaternion.Euler(0f, 0f, 90f));
        // The wagons are centred at z -5 and -11, which leaves 0.8 between their 5.2-long bodies.
        // The first is blue and the second brown.
        for (int i = 0; i < 2; i++)
        {
            float z = -5f - i * 6f;
            Shapes.Solid(PrimitiveType.Cube, "Wagon", train, new Vector3(0f, 1.8f, z), new Vector3(2.4f, 2.4f, 5.2f),
                _palette.Get(i == 0 ? new Color(0.35f, 0.50f, 0.75f) : new Color(0.55f, 0.40f, 0.25f)));
            Shapes.Visual(PrimitiveType.Cube, "WagonRoof", train, new Vector3(0f, 3.1f, z), new Vector3(2.6f, 0.2f, 5.4f), black);
        }

        Discovery("location.west_station", "place.west_station", position, new Vector3(16f, 6f, 26f));
    }

    /// <summary>
    /// The mine is assembled in town space from several offset boxes, shaded in three rock tones.
    /// It includes a timbered mouth, a short cart track with a grabbable ore cart, and three
    /// mission nuggets.
    /// </summary>
    private void Mine(Vector3 position)
    {
        var rock = new[]
        {
            _palette.Get(Mesa),
            _palette.Get(Color.Lerp(Mesa, Sand, 0.35f)),
            _palette.Get(Color.Lerp(Mesa, Color.black, 0.15f)),
        };
        // Rocky hill the mine is dug into.
        var hills = new[]
        {
            (new Vector3(0f, 5f, 8f), new Vector3(30f, 10f, 14f)),
            (new Vector3(-12f, 3.5f, 2f), new Vector3(12f, 7f, 10f)),
            (new Vector3(12f, 4f, 3f), new Vector3(12f, 8f, 10f)),
            (new Vector3(0f, 9f, 12f), new Vector3(18f, 6f, 10f)),
            (new Vector3(-5f, 2f, -0.5f), new Vector3(5f, 4f, 3f)),
            (new Vector3(5.5f, 2.2f, -0.5f), new Vector3(5f, 4.4f, 3f)),
        };
        // Tones cycle through rock[i % 3]. The yaw uses integer math, i * 13 % 9, before
        // subtracting 4. For i = 0..5 that gives -4, 0, 4, -1, 3 and -2 degrees of wobble.
        for (int i = 0; i < hills.Length; i++)
        {
            var (offset, size) = hills[i];
            Shapes.Solid(PrimitiveType.Cube, "Hill", _town!, position + offset, size, rock[i % rock.Length],
                Quaternion.Euler(0f, i * 13 % 9 - 4f, 0f));
        }

        // Timbered mouth with a sign and two lanterns.
        var timber = _palette.Get(DarkPlank);
        // The dark panel is a flat face at z 0.95, in front of the low hill boxes around the
        // opening. It reads as the tunnel mouth.
        Shapes.Visual(PrimitiveType.Cube, "Mouth", _town!, position + new Vector3(0f, 1.9f, 0.95f),
            new Vector3(4f, 3.8f, 0.1f), _palette.Get(new Color(0.08f, 0.06f, 0.06f)));
        for (int side = -1; side <= 1; side += 2)
            Shapes.Solid(PrimitiveType.Cube, "Timber", _town!, position + new Vector3(side * 2.2f, 2f, 0.7f),
                new Vector3(0.45f, 4f, 0.45f), timber);
        Shapes.Solid(PrimitiveType.Cube, "Lintel", _town!, position + new Vector3(0f, 4.1f, 0.7f),
            new Vector3(5.2f, 0.5f, 0.5f), timber);
        Shapes.Bevel("Sign", _town!, position + new Vector3(0f, 4.9f, 0.5f), new Vector3(4f, 1f, 0.1f), 0.04f,
            _palette.Get(new Color(0.96f, 0.90f, 0.75f)), false);
        // This is the one label in the file with false as its final argument. It is placed at z
        // 0.44, on the side of the sign board facing the cart track.
        Shapes.ExtrudedLabel(_context.Text.Get("place.west_mine"), _town!, position + new Vector3(0f, 4.9f, 0.44f),
            0.6f, DarkPlank, Color.Lerp(DarkPlank, Color.black, 0.3f), 0.05f, _font, false);
        for (int side = -1; side <= 1; side += 2)
            Shapes.Visual(PrimitiveType.Cube, "Lantern", _town!, position + new Vector3(side * 2.2f, 3.2f, 0.3f),
                new Vector3(0.3f, 0.4f, 0.3f), _palette.Get(new Color(1f, 0.75f, 0.35f), true));

        // Cart track out of the mouth, with an ore cart on it.
        for (float z = -18f; z < 0.5f; z += 1.2f)
            Shapes.Visual(PrimitiveType.Cube, "Sleeper", _town!, position + new Vector3(0f, 0.05f, z),
                new Vector3(1.8f, 0.1f, 0.3f), timber);
        for (int side = -1; side <= 1; side += 2)
            Shapes.Visual(PrimitiveType.Cube, "Rail", _town!, position + new Vector3(side * 0.55f, 0.13f, -9f),
                new Vector3(0.1f, 0.1f, 19f), _palette.Get(new Color(0.6f, 0.6f, 0.65f)));
        // Shapes.Solid returns the object, so the ore lump becomes its child and moves with it.
        // Prop then makes it a 60-mass grabbable with no bounce.
        var cart = Shapes.Solid(PrimitiveType.Cube, "OreCart", _town!, position + new Vector3(0f, 0.75f, -6f),
            new Vector3(1.3f, 0.9f, 1.8f), _palette.Get(new Color(0.4f, 0.4f, 0.45f)));
        Shapes.Visual(PrimitiveType.Sphere, "Ore", cart.transform, new Vector3(0f, 0.5f, 0f),
            new Vector3(0.8f, 0.4f, 0.8f), _palette.Get(Color.Lerp(Mesa, Color.black, 0.3f)));
        // Nothing in this file creates this cart with the prop.ore_cart id anywhere else.
        Prop(cart, 60f, 0f, "prop.ore_cart");

        // The three spots are in town space. They are handed to MissionItems together with the
        // GoldNugget factory.
        GoldNuggets(new[]
        {
            position + new Vector3(-3.5f, 0.3f, -3f),
            position + new Vector3(4f, 0.3f, -8f),
            position + new Vector3(1.2f, 0.3f, 0.2f),
        });

        // The zone is centred 7 in front of the mouth, so it covers the cart track area.
        Discovery("location.west_mine", "place.west_mine", position + new Vector3(0f, 0f, -7f), new Vector3(16f, 6f, 14f));
    }

    // --- gold rush ---------------------------------------------------------

    private void GoldNuggets(Vector3[] spots) =>
        MissionItems.Create(_context, "mission.gold_rush", "find_gold", _town!, spots, GoldNugget, false);

    /// <summary>
    /// Factory handed to MissionItems.Create. It builds one grabbable nugget at a given town-space
    /// position and yaws it index × 50° so the nuggets do not look identical.
    /// </summary>
    private GameObject GoldNugget(int index, Vector3 position)
    {
        var go = Shapes.Group("GoldNugget", _town!, position, Quaternion.Euler(0f, index * 50f, 0f));
        NuggetParts(go.transform);
        // One box around the three lumps stands in for their combined shape. Its 0.45 × 0.3 × 0.4
        // roughly covers the largest lump's 0.36 × 0.24 × 0.3 plus the offset lumps.
        go.AddComponent<BoxCollider>().size = new Vector3(0.45f, 0.3f, 0.4f);
        var body = go.AddComponent<Rigidbody>();
        body.mass = 2f;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        PhysicsCompat.SetDamping(body, 0.05f, 0.4f);
        // The item id must match PowerBoxInput.ItemId in GoldScale for delivery to recognise the
        // nugget.
        go.AddComponent<Grabbable>().Init("item.gold_nugget", false);

        // A spinning glint above the nugget so it is easy to spot.
        var glint = Shapes.Visual(PrimitiveType.Cube, "Glint", go.transform, new Vector3(0f, 0.55f, 0f),
            Vector3.one * 0.12f, _palette.Get(new Color(1f, 0.95f, 0.6f), true), Quaternion.Euler(45f, 0f, 45f)).AddComponent<Spinner>();
        // The glint turns 180° per second about y and bobs by 0.08. It is a Visual child, so it
        // moves with the nugget when the nugget is carried.
        glint.degreesPerSecond = new Vector3(0f, 180f, 0f);
        glint.bobAmplitude = 0.08f;
        return go;
    }

    /// <summary>
    /// Adds the three gold spheres under parent. The live nuggets and the hidden ones on the scale
    /// share this call, so both look the same.
    /// </summary>
    private void NuggetParts(Transform parent)
    {
        var gold = _palette.Get(GoldColor, true);
        Shapes.Visual(PrimitiveType.Sphere, "Lump", parent, Vector3.zero, new Vector3(0.36f, 0.24f, 0.3f), gold);
        Shapes.Visual(PrimitiveType.Sphere, "Lump", parent, new Vector3(0.1f, 0.06f, 0.06f), new Vector3(0.22f, 0.2f, 0.2f), gold);
        Shapes.Visual(PrimitiveType.Sphere, "Lump", parent, new Vector3(-0.1f, 0.04f, -0.05f), new Vector3(0.2f, 0.16f, 0.18f), gold);
    }

    private void GoldScale(Vector3 position)
    {
        // The scale is yawed 90°, so its beam and pans run along the town's z axis. The weighed
        // nuggets are placed over the pan at local x 0.75.
        var scale = Shapes.Group("GoldScale", _town!, position, Quaternion.Euler(0f, 90f, 0f)).transform;
        var wood = _palette.Get(Plank);
        var brass = _palette.Get(Brass);
        Shapes.Bevel("Table", scale, new Vector3(0f, 0.85f, 0f), new Vector3(2.2f, 0.12f, 1.2f), 0.04f, wood);
        // Four legs at x ±0.95 and z ±0.5 sit under the corners of the 2.2 × 1.2 tabletop.
        for (int x = -1; x <= 1; x += 2)
            for (int z = -1; z <= 1; z += 2)
                Shapes.Solid(PrimitiveType.Cube, "Leg", scale, new Vector3(x * 0.95f, 0.4f, z * 0.5f),
                    new Vector3(0.12f, 0.8f, 0.12f), _palette.Get(DarkPlank));

        Shapes.Visual(PrimitiveType.Cylinder, "Stand", scale, new Vector3(0f, 1.4f, 0f), new Vector3(0.1f, 0.5f, 0.1f), brass);
        Shapes.Visual(PrimitiveType.Cube, "Beam", scale, new Vector3(0f, 1.9f, 0f), new Vector3(1.6f, 0.06f, 0.06f), brass);
        // Each side gets a string from 1.38 to 1.73 hanging from the beam at 1.9, with a flat pan
        // just below it at 1.18.
        for (int side = -1; side <= 1; side += 2)
        {
            Shapes.Visual(PrimitiveType.Cylinder, "String", scale, new Vector3(side * 0.75f, 1.55f, 0f),
                new Vector3(0.02f, 0.35f, 0.02f), brass);
            Shapes.Visual(PrimitiveType.Cylinder, "Pan", scale, new Vector3(side * 0.75f, 1.18f, 0f),
                new Vector3(0.6f, 0.03f, 0.6f), brass);
        }

        // Nuggets shown on the pan once they have been delivered.
        var weighed = new GameObject[3];
        // Three display nuggets sit at local x 0.59, 0.75 and 0.91, with z alternating 0, 0.1, 0.
        // They are shrunk to 0.6 and start inactive.
        for (int i = 0; i < weighed.Length; i++)
        {
            weighed[i] = Shapes.Group("Weighed", scale, new Vector3(0.75f + (i - 1) * 0.16f, 1.28f, i % 2 * 0.1f));
            weighed[i].transform.localScale = Vector3.one * 0.6f;
            NuggetParts(weighed[i].transform);
            weighed[i].SetActive(false);
        }

        // The slot's box collider is 2.6 × 1.4 × 1.8 and centred at 1.4, so it encloses the whole
        // top of the scale. This is the volume handed to PowerBox as the delivery slot.
        var slotGo = Shapes.Group("ScaleSlot", scale, new Vector3(0f, 1.4f, 0f));
        slotGo.AddComponent<BoxCollider>().size = new Vector3(2.6f, 1.4f, 1.8f);
        var slot = slotGo.AddComponent<DeliverySlot>();
        var inputs = new[]
        {
            new PowerBoxInput { ItemId = "item.gold_nugget", ObjectiveId = "find_gold", Models = weighed, NotNeededKey = "gold.not_needed" },
        };
        // Start and Waiting use the same prompt key.
        var texts = new PowerBoxTexts
        {
            Start = "prompt.scale_waiting", Waiting = "prompt.scale_waiting",
            Running = "prompt.scale_done", NotReady = "gold.scale_hint",
        };
        scale.gameObject.AddComponent<PowerBox>().Init(_context, "object.gold_scale", "mission.gold_rush", inputs, null, null, slot, texts);
    }

    // --- water tower and street life ------------------------------------

    private void WaterTower(Vector3 position)
    {
        // The legs are 2-unit cylinders scaled 3, so they stand 6 tall. The tank centred at 7.5
        // with a half-height of 1.5 spans 6 to 9, the hoops sit at 6.4, 7.5 and 8.6, and the lid
        // caps it at 9.3.
        var go = Shapes.Group("WaterTower", _town!, position);
        var wood = _palette.Get(DarkPlank);
        for (int x = -1; x <= 1; x += 2)
            for (int z = -1; z <= 1; z += 2)
                Shapes.Solid(PrimitiveType.Cylinder, "Leg", go.transform,
                    new Vector3(x * 1.4f, 3f, z * 1.4f), new Vector3(0.3f, 3f, 0.3f), wood);
        // Big round tank bound with iron hoops.
        Shapes.Solid(PrimitiveType.Cylinder, "Tank", go.transform, new Vector3(0f, 7.5f, 0f),
            new Vector3(4.4f, 1.5f, 4.4f), _palette.Get(Plank));
        for (int i = 0; i < 3; i++)
            Shapes.Visual(PrimitiveType.Cylinder, "Hoop", go.transform,
                new Vector3(0f, 6.4f + i * 1.1f, 0f), new Vector3(4.5f, 0.05f, 4.5f), _palette.Get(GreyboxPalette.Dark));
        Shapes.Visual(PrimitiveType.Cylinder, "Lid", go.transform, new Vector3(0f, 9.3f, 0f),
            new Vector3(4.8f, 0.3f, 4.8f), wood);
    }

    private void Desert()
    {
        // This seed is separate from the ranch's, so the desert layout does not depend on how many
        // animals are spawned. A rejected cactus point skips its scale and yaw draws, so every
        // later draw depends on which earlier points were rejected.
        var rng = new System.Random(1885);
        // Cacti scattered around — keep the main street, mine trail and church open.
        for (int i = 0; i < 90; i++)
        {
            // Fewer than 90 cacti are placed, because candidates where OpenDesert is false are
            // dropped. Accepted ones get a scale of 0.8 to 1.6 and a whole-degree yaw.
            var p = new Vector3((float)(rng.NextDouble() * 2 - 1) * 132f, 0f, (float)(rng.NextDouble() * 2 - 1) * 132f);
            // The fixed cacti below bypass OpenDesert and are placed beside the street. Their yaw
            // is derived from x, so for example -20 × 7 gives -140°.
            if (OpenDesert(p)) CactusAt(p, 0.8f + (float)rng.NextDouble() * 0.8f, rng.Next(360));
        }
        // A few right along the side of the trail, there for the looking.
        foreach (var p in new[] { new Vector3(-20f, 0f, -12f), new Vector3(20f, 0f, -14f),
                                   new Vector3(-22f, 0f, 36f), new Vector3(24f, 0f, 60f),
                                   new Vector3(-12f, 0f, -55f), new Vector3(14f, 0f, -58f) })
            CactusAt(p, 1.1f, (int)(p.x * 7));
        // Desert rocks for something solid to touch.
        for (int i = 0; i < 40; i++)
        {
            // Rocks are drawn over ±134, slightly wider than the cacti. Points inside the settled
            // areas are skipped without using further draws.
            var p = new Vector3((float)(rng.NextDouble() * 2 - 1) * 134f, 0f, (float)(rng.NextDouble() * 2 - 1) * 134f);
            if (!OpenDesert(p)) continue;
            // The size r is in 0.6..2.4. The box is r × 0.7r × 0.9r and centred at 0.3r, so its
            // base sits 0.05r below ground. With r = 2, the base is at -0.1.
            float r = 0.6f + (float)rng.NextDouble() * 1.8f;
            Shapes.Solid(PrimitiveType.Cube, "Rock", _town!, p + Vector3.up * r * 0.3f,
                new Vector3(r, r * 0.7f, r * 0.9f), _palette.Get(Color.Lerp(Mesa, Sand, (float)rng.NextDouble() * 0.6f)),
                Quaternion.Euler(rng.Next(20), rng.Next(360), rng.Next(20)));
        }
        // Mesa horizon: mesas around the whole desert so every edge has a landmark.
        for (int i = 0; i < 28; i++)
        {
            // Mesas are spaced 2π/28, about 12.9°, apart, starting at 0.2 rad. Their distance
            // cycles 148, 152, 156.
            float angle = i * Mathf.PI * 2f / 28f + 0.2f;
            float dist = 148f + (i % 3) * 4f;
            // The height is 10 plus (i·37) mod 12, with integer math, so it ranges over 10..21.
            // For example, i = 1 gives 11 and i = 2 gives 12. Lifting by height/2 puts each base
            // on the ground.
            float height = 10f + (i * 37) % 12;
            var pos = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * dist + Vector3.up * height / 2f;
            var mesa = Shapes.Solid(PrimitiveType.Cube, "Mesa", _town!, pos,
                new Vector3(26f + (i % 4) * 5f, height, 14f + (i % 3) * 5f), _palette.Get(i % 2 == 0 ? Mesa : Color.Lerp(Mesa, Sand, 0.3f)),
                Quaternion.Euler(0f, angle * Mathf.Rad2Deg + 90f, 0f));
            // A colored stripe wraps each mesa so the skyline cuts
            // against the sky instead of blending into it.
            Shapes.Visual(PrimitiveType.Cube, "Stripe", mesa.transform,
                new Vector3(0f, 0.2f, 0f), new Vector3(1.01f, 0.08f, 1.01f),
                _palette.Get(Color.Lerp(Mesa, Color.white, 0.3f)));
        }

        // Tumbleweeds on the main street, things to push around as you go by.
        for (int i = 0; i < 10; i++)
        {
            // The spread is x = -4 + (i mod 6)·1.7, which covers -4..4.5, and z = -36 + (i mod
            // 4)·16 + i. For example, i = 0 is at (-4, -36) and i = 5 at (4.5, -15), all on the
            // main street.
            var p = new Vector3(-4f + (i % 6) * 1.7f, 0.5f, -36f + (i % 4) * 16f + i);
            var weed = Shapes.Solid(PrimitiveType.Sphere, "Tumbleweed", _town!, p, Vector3.one * 0.9f,
                _palette.Get(new Color(0.72f, 0.58f, 0.36f)));
            // The three twigs are children of the sphere, so their 1.1 length is relative to its
            // 0.9 size, and they stick out past the surface. Each is rotated by a different
            // multiple of (60°, 45°, 30°).
            for (int s = 0; s < 3; s++)
                Shapes.Visual(PrimitiveType.Cube, "Twig", weed.transform, Vector3.zero,
                    new Vector3(1.1f, 0.06f, 0.06f), _palette.Get(new Color(0.55f, 0.42f, 0.25f)), Quaternion.Euler(s * 60f, s * 45f, s * 30f));
            // The light 0.6 mass and a bounciness of 0.5 make it the only prop here above Prop's
            // 0.3 threshold.
            Prop(weed, 0.6f, 0.5f, "prop.tumbleweed");
        }
    }

    private void CactusAt(Vector3 position, float scale, int yaw)
    {
        // The whole cactus is scaled through its group, so every part below uses unscaled local
        // numbers.
        var go = Shapes.Group("Cactus", _town!, position, Quaternion.Euler(0f, yaw, 0f));
        go.transform.localScale = Vector3.one * scale;
        var mat = _palette.Get(Cactus);
        // Unity's capsule is 2 units tall, so a y scale of 1.4 centred at 1.4 makes a 2.8-tall
        // trunk. The flower at 2.85 sits on its top.
        Shapes.Solid(PrimitiveType.Capsule, "Trunk", go.transform,
            new Vector3(0f, 1.4f, 0f), new Vector3(0.7f, 1.4f, 0.7f), mat);
        for (int side = -1; side <= 1; side += 2)
        {
            // The left arm sits lower, at 1.2, than the right at 1.7, so the cactus is not
            // symmetric. Each arm has a horizontal stub, rolled 90° about z, and an upright piece
            // 0.45 higher and further out.
            float armHeight = side < 0 ? 1.2f : 1.7f;
            Shapes.Visual(PrimitiveType.Capsule, "ArmOut", go.transform,
                new Vector3(side * 0.55f, armHeight, 0f), new Vector3(0.4f, 0.3f, 0.4f), mat, Quaternion.Euler(0f, 0f, 90f), true);
            Shapes.Visual(PrimitiveType.Capsule, "ArmUp", go.transform,
                new Vector3(side * 0.8f, armHeight + 0.45f, 0f), new Vector3(0.4f, 0.45f, 0.4f), mat, null, true);
        }
        // A flower on top.
        Shapes.Visual(PrimitiveType.Sphere, "Flower", go.transform, new Vector3(0f, 2.85f, 0f),
            Vector3.one * 0.3f, _palette.Get(new Color(1f, 0.45f, 0.6f)), null, true);
    }

    // --- horses ----------------------------------------------------------

    private void Horses()
    {
        // Coats cycle by spot index modulo 5, so spots 5 through 8 reuse the first four coats.
        var coats = new[]
        {
            (new Color(0.55f, 0.35f, 0.20f), new Color(0.20f, 0.13f, 0.08f)),  // chestnut, dark mane
            (new Color(0.92f, 0.90f, 0.86f), new Color(0.70f, 0.68f, 0.64f)),  // cream
            (new Color(0.25f, 0.18f, 0.14f), new Color(0.10f, 0.08f, 0.06f)),  // black
            (new Color(0.78f, 0.55f, 0.30f), new Color(0.95f, 0.90f, 0.75f)),  // buckskin, pale mane
            (new Color(0.60f, 0.60f, 0.62f), new Color(0.25f, 0.25f, 0.28f)),  // grey
        };
        // Each tuple holds a town-space position, a yaw and whether a hitching rail is added. The
        // first spot, near the arrival area, is the only one without a rail.
        var spots = new[]
        {
            // the main mount, then horses at the rails along the street
            (new Vector3(5f, 0f, -48f), 0f, false),
            (new Vector3(-3.4f, 0f, -24f), 0f, true), (new Vector3(-3.4f, 0f, -18f), 0f, true),
            (new Vector3(3.4f, 0f, -17f), 180f, true),
            (new Vector3(3.6f, 0f, 16f), 0f, true), (new Vector3(3.6f, 0f, 21f), 0f, true), (new Vector3(3.6f, 0f, 26f), 0f, true),
            // ranch corral
            (new Vector3(-31f, 0f, 14f), 0f, true), (new Vector3(-31f, 0f, 19f), 0f, true),
        };
        for (int i = 0; i < spots.Length; i++)
        {
            var (pos, yaw, rail) = spots[i];
            var (coat, mane) = coats[i % coats.Length];
            // Every horse is built by the shared VehicleBuilder, so its behaviour is defined
            // there, not here.
            _vehicles.Horse(_town!, pos, yaw, coat, mane);
            // The rail is pushed 1.3 further from the street centre by the sign of x. A horse at x
            // -3.4 gets its rail at -4.7 and one at 3.6 gets it at 4.9.
            if (rail) HitchingRail(pos + new Vector3(Mathf.Sign(pos.x) * 1.3f, 0f, 0f), yaw);
        }
    }

    /// <summary>
    /// Builds two posts along local z at ±1.3 and a bar across them. The bar is rotated 90° about x
    /// so it lies along z, and its half-height of 1.4 makes it 2.8 long, spanning both posts.
    /// </summary>
    private void HitchingRail(Vector3 position, float yaw)
    {
        var go = Shapes.Group("HitchingRail", _town!, position, Quaternion.Euler(0f, yaw, 0f));
        for (int side = -1; side <= 1; side += 2)
            Shapes.Solid(PrimitiveType.Cylinder, "Post", go.transform,
                new Vector3(0f, 0.55f, side * 1.3f), new Vector3(0.14f, 0.55f, 0.14f), _palette.Get(DarkPlank));
        Shapes.Solid(PrimitiveType.Cylinder, "Bar", go.transform, new Vector3(0f, 1.05f, 0f),
            new Vector3(0.1f, 1.4f, 0.1f), _palette.Get(Plank), Quaternion.Euler(90f, 0f, 0f));
    }

    /// <summary>
    /// Stands count barrels in a row along +z, 0.8 apart, starting at position. Each barrel is its
    /// own 6-mass grabbable prop.
    /// </summary>
    private void Barrels(Vector3 position, int count)
    {
        for (int i = 0; i < count; i++)
        {
            var barrel = Shapes.Solid(PrimitiveType.Cylinder, "Barrel", _town!, position + new Vector3(0f, 0.45f, i * 0.8f),
                new Vector3(0.65f, 0.45f, 0.65f), _palette.Get(Plank));
            // The hoops are children of the scaled barrel. Their ±0.55 offset and 1.03 radius
            // scale are relative to the barrel's own local space, just outside its surface.
            for (int hoop = -1; hoop <= 1; hoop += 2)
                Shapes.Visual(PrimitiveType.Cylinder, "Hoop", barrel.transform,
                    new Vector3(0f, hoop * 0.55f, 0f), new Vector3(1.03f, 0.06f, 1.03f), _palette.Get(GreyboxPalette.Dark));
            Prop(barrel, 6f, 0.05f, "prop.barrel");
        }
    }

    /// <summary>
    /// Creates one 0.7 cube of the given colour as a 4-mass grabbable prop under the given id.
    /// </summary>
    private void Crate(Vector3 position, Color color, string id)
    {
        var crate = Shapes.Solid(PrimitiveType.Cube, "Crate", _town!, position, Vector3.one * 0.7f, _palette.Get(color));
        Prop(crate, 4f, 0.05f, id);
    }

    /// <summary>
    /// Gives an object the common grabbable prop setup. It reads the Collider already on go, and
    /// every caller here passes an object built with Shapes.Solid. A bounciness above 0.3 also
    /// flips SetSurface's last flag, so a tumbleweed at 0.5 does and a barrel at 0.05 does not.
    /// </summary>
    private static void Prop(GameObject go, float mass, float bounciness, string id)
    {
        var body = go.AddComponent<Rigidbody>();
        body.mass = mass;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        PhysicsCompat.SetDamping(body, 0.05f, 0.3f);
        PhysicsCompat.SetSurface(go.GetComponent<Collider>(), 0.55f, bounciness, false, bounciness > 0.3f);
        go.AddComponent<Grabbable>().Init(id, false);
    }

    // --- people ------------------------------------------------------------

    private void People()
    {
        // The sheriff and the storekeeper.
        var sheriff = new NpcAppearance
        {
            Body = new Color(0.90f, 0.75f, 0.45f), Skin = new Color(0.96f, 0.78f, 0.64f),
            Hair = new Color(0.25f, 0.15f, 0.10f), Trousers = new Color(0.30f, 0.35f, 0.55f),
            Goggles = false, Height = 1.05f, Hat = "cowboy", Neck = "scarf",
        };
        // Positions are converted from town space to world space before they reach NpcFactory. The
        // sheriff stands on the east boardwalk at x 6.2, turned -90° to face the street.
        NpcFactory.Create(_context, "npc.sheriff", "npc.sheriff.name", "dlg.sheriff", sheriff,
            _town!, _town!.TransformPoint(new Vector3(6.2f, 0.2f, -13.5f)), _town.rotation * Quaternion.Euler(0f, -90f, 0f));

        var storekeeper = new NpcAppearance
        {
            Body = new Color(0.95f, 0.95f, 0.90f), Skin = new Color(0.98f, 0.80f, 0.68f),
            Hair = new Color(0.60f, 0.60f, 0.62f), Trousers = new Color(0.35f, 0.25f, 0.18f),
            Goggles = false, Height = 1.10f, Glasses = "round", Neck = "bowtie",
        };
        // The storekeeper stands on the west boardwalk at x -6.2, turned +90° to face the street.
        NpcFactory.Create(_context, "npc.storekeeper", "npc.storekeeper.name", "dlg.storekeeper", storekeeper,
            _town!, _town!.TransformPoint(new Vector3(-6.2f, 0.2f, 12.5f)), _town.rotation * Quaternion.Euler(0f, 90f, 0f));
    }

    /// <summary>
    /// Townsfolk strolling the streets, the church yard and the arrival area,
    /// each with a look mixed from a few shirts, skins, hairs and hats.
    /// </summary>
    private void Townsfolk()
    {
        // The pool arrays have different lengths (6, 5, 5, 6, 6). Combined with the different
        // multipliers below, neighbouring townsfolk rarely repeat the same combination.
        var shirts = new[]
        {
            new Color(0.85f, 0.30f, 0.25f), new Color(0.30f, 0.55f, 0.85f), new Color(0.95f, 0.85f, 0.55f),
            new Color(0.45f, 0.70f, 0.40f), new Color(0.75f, 0.45f, 0.75f), new Color(0.95f, 0.60f, 0.30f),
        };
        var skins = new[]
        {
            new Color(1f, 0.82f, 0.66f), new Color(0.62f, 0.42f, 0.30f), new Color(0.85f, 0.62f, 0.45f),
            new Color(0.45f, 0.30f, 0.22f), new Color(0.95f, 0.75f, 0.60f),
        };
        var hairs = new[]
        {
            new Color(0.20f, 0.13f, 0.08f), new Color(0.90f, 0.75f, 0.35f), new Color(0.10f, 0.08f, 0.08f),
            new Color(0.60f, 0.30f, 0.15f), new Color(0.85f, 0.85f, 0.88f),
        };
        var hats = new string?[] { "cowboy", null, "cowboy", "sheriff", null, "cowboy" };
        var necks = new string?[] { "scarf", null, "bowtie", null, "scarf", null };
        // Each area is a town-space centre plus half-extents. Assignment is round-robin, so with
        // 16 people the first four areas get three each and the last two get two each.
        var areas = new[]
        {
            (new Vector3(0f, 0f, -10f), new Vector2(3f, 16f)),
            (new Vector3(0f, 0f, 22f), new Vector2(3f, 14f)),
            (new Vector3(-30f, 0f, 50f), new Vector2(12f, 2.5f)),
            (new Vector3(30f, 0f, 50f), new Vector2(12f, 2.5f)),
            (new Vector3(0f, 0f, 66f), new Vector2(6f, 6f)),
            (new Vector3(0f, 0f, -36f), new Vector2(5f, 6f)),
        };

        // i selects every trait. For example, i = 1 gets shirt 1, skin 3 % 5 = 3, hair 7 % 5 = 2,
        // height 0.85 + 37 % 30 / 100 = 0.92, and no glasses; only i = 4, 9 and 14 wear round
        // glasses.
        for (int i = 0; i < 16; i++)
        {
            var (centre, half) = areas[i % areas.Length];
            var look = new NpcAppearance
            {
                Body = shirts[i % shirts.Length], Skin = skins[i * 3 % skins.Length], Hair = hairs[i * 7 % hairs.Length],
                Trousers = i % 3 == 0 ? new Color(0.30f, 0.35f, 0.55f) : new Color(0.40f, 0.28f, 0.20f),
                Goggles = false, Height = 0.85f + i * 37 % 30 / 100f,
                Hat = hats[i % hats.Length], Neck = necks[(i + 2) % necks.Length],
                Glasses = i % 5 == 4 ? "round" : null,
            };
            // Ids are unique per index, but the name and dialogue keys come from i % 6. People six
            // apart therefore share a name and dialogue.
            int kind = i % 6;
            // Each offset factor is (i·k mod 100)/50 - 1, which ranges from -1 to 0.98 of the
            // half-extent. For example, i = 2 gives 106 % 100 = 6 and a factor of -0.88 in x.
            var spot = centre + new Vector3((i * 53 % 100 / 50f - 1f) * half.x, 0.02f, (i * 71 % 100 / 50f - 1f) * half.y);
            var npc = NpcFactory.Create(_context, "npc.west_folk." + i, "npc.west_folk.name" + kind, "dlg.west_folk." + kind,
                look, _town!, _town!.TransformPoint(spot), _town.rotation * Quaternion.Euler(0f, i * 47f, 0f));
            // The wanderer receives the area centre in world space, and it receives the npc
            // itself, unlike the animals, which pass null.
            npc.gameObject.AddComponent<AreaWanderer>().Init(npc, _town.TransformPoint(centre), half, _town.eulerAngles.y, 1.2f, null, 0.12f);
        }
    }

    /// <summary>
    /// The time machine console south of the street, in wood and brass.
    /// </summary>
    private void TimeMachine(Vector3 position)
    {
        // The wood and brass tones reuse the street palette so the machine matches the town.
        var style = new TimeMachineStyle
        {
            Platform = Plank, Frame = DarkPlank, Accent = Brass,
            Portal = new Color(1f, 0.75f, 0.35f), Swirl = new Color(1f, 0.45f, 0.30f), Console = Brass,
        };
        // The returned parts supply both the show that is stored in MachineShow and the console
        // object the TimeMachine component is added to.
        var parts = TimeMachineBuilder.Build(_palette, _town!, position, Quaternion.identity, style);
        MachineShow = parts.Show;
        MachineConsole = parts.Console.AddComponent<TimeMachine>();
        MachineConsole.Init(_context, "object.time_machine_west", null,
            1869, parts.Show);

        Discovery("location.time_machine_west", "place.time_machine_west", position,
                  new Vector3(12f, 6f, 12f));
    }

    /// <summary>
    /// Thin wrapper that places an activity spot in town space using the shared activity prompt
    /// key.
    /// </summary>
    private void Activity(string activityId, string nameKey, Vector3 localPosition, Color color) =>
        ActivitySpot.Create(_context, _town!, activityId, nameKey, localPosition, color, "prompt.activity");

    /// <summary>
    /// Every zone is an empty group named after its location id. The BoxCollider is added at its
    /// default size, and the intended extent is passed to DiscoveryZone.Init together with the ids
    /// and name key.
    /// </summary>
    private void Discovery(string locationId, string nameKey, Vector3 localPosition, Vector3 size)
    {
        var go = Shapes.Group("Discovery_" + locationId, _town!, localPosition);
        go.AddComponent<BoxCollider>();
        go.AddComponent<DiscoveryZone>().Init(_context, locationId, nameKey, size);
    }
}
