/*
 * Builds the worlds of the past: scene methods fill a theme transform with primitives for a polar
 * camp, a Paris boulevard, Vienna and London, and the rest of the code places and streams each
 * era. BuildEras reads a catalogue from a text resource and hands each world to BuildEra, yielding
 * once per world. BuildEra puts the world on its grid plot, registers its time machine landing,
 * anchor and discovery, and lays a waiting floor. It then gives _farWorlds a pair of callbacks
 * that build the content when a player comes near and destroy it when they leave. The content is
 * built in a fixed order, with the ground first, then the water, then everything that stands on
 * them.
 */
namespace DralaRia.Game.World;

/// <summary>
/// The worlds of the past: their plots on the map, their loading when a player
/// comes near, their ground, and the scenery of several of the eras.
/// </summary>
public sealed partial class ZenvovanCityBuilder
{
    /// <summary>A camp on the ice: tent, sledges, dogs, skis and a ring of flags.</summary>
    private void SouthPoleWorld(UnityEngine.Transform theme)
    {
        var red = new UnityEngine.Color(0.75f, 0.12f, 0.15f);
        var camp = new UnityEngine.Vector3(0f, 0f, 20f);
        EraCone(theme, "Tent", camp, 3.4f, 4.6f, new UnityEngine.Color(0.35f, 0.33f, 0.3f), 8, true, 0f);
        Shapes.Visual(UnityEngine.PrimitiveType.Cube, "TentDoor", theme,
            camp + new UnityEngine.Vector3(0f, 0.7f, -2.7f), new(0.9f, 1.4f, 0.1f),
            _palette.Get(GreyboxPalette.Dark, false), UnityEngine.Quaternion.Euler(-36f, 0f, 0f));
        // The first flag is raised 4.6 above the camp centre, the same 4.6 passed to the tent
        // cone.
        EraFlag(theme, camp + new UnityEngine.Vector3(0f, 4.6f, 0f), 2.6f, red, Snow, true);
        EraFlag(theme, camp + new UnityEngine.Vector3(10f, 0f, 6f), 4f, red, Snow, true);

        // Four sledges at x -16, -7, 2 and 11, each turned 10 degrees more than the one before (0,
        // 10, 20, 30).
        for (var i = 0; i < 4; i++)
        {
            var sledge = Shapes.Group("Sledge", theme, new UnityEngine.Vector3(-16f + i * 9f, 0f, 2f),
                UnityEngine.Quaternion.Euler(0f, 10f * i, 0f)).transform;
            // Side takes only -1 and 1, giving the two runners at local x ±0.5; parts parented to
            // the sledge follow its position and turn.
            for (var side = -1; side <= 1; side += 2)
            {
                Shapes.Solid(UnityEngine.PrimitiveType.Cube, "Runner", sledge,
                    new(side * 0.5f, 0.08f, 0f), new(0.08f, 0.16f, 3.6f), _palette.Get(Timber, false));
            }
            Shapes.Solid(UnityEngine.PrimitiveType.Cube, "Bed", sledge,
                new(0f, 0.35f, 0f), new(1.2f, 0.1f, 3f), _palette.Get(Timber, false));
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Load", sledge,
                new(0f, 0.7f, 0f), new(1f, 0.6f, 2.4f),
                _palette.Get(new UnityEngine.Color(0.55f, 0.45f, 0.3f), false));
        }

        for (var i = 0; i < 6; i++)
        {
            // Six dogs at x -12 to 8 in steps of 4, each facing i times 60 degrees; their centre
            // is converted to world space with TransformPoint, while their positions stay in theme
            // space.
            IslandAnimal(theme, "pets.dog", new UnityEngine.Vector3(-12f + i * 4f, 0f, -9f), i * 60f,
                theme.TransformPoint(new UnityEngine.Vector3(0f, 0f, -9f)), new UnityEngine.Vector2(16f, 5f),
                theme.eulerAngles.y, 0.9f);
        }

        for (var i = 0; i < 5; i++)
        {
            // Five skis 0.5 apart, tilted about z by (i - 2) times 4, so -8, -4, 0, 4 and 8
            // degrees: a fan around the middle upright ski.
            Shapes.Solid(UnityEngine.PrimitiveType.Cube, "Ski", theme,
                new(8f + i * 0.5f, 1f, 24f), new(0.1f, 2f, 0.04f),
                _palette.Get(new UnityEngine.Color(0.55f, 0.35f, 0.2f), false),
                UnityEngine.Quaternion.Euler(0f, 0f, (i - 2) * 4f));
        }

        for (var i = 0; i < 9; i++)
        {
            // A three-by-three stack: i % 3 picks the column and i / 3 (integer division) the
            // layer; for example i = 5 gives x -8 + 2 × 0.9 = -6.2 and y 0.3 + 0.6 = 0.9.
            EraProp(theme, UnityEngine.PrimitiveType.Cube,
                new UnityEngine.Vector3(-8f + i % 3 * 0.9f, 0.3f + i / 3 * 0.6f, 26f),
                new UnityEngine.Vector3(0.85f, 0.55f, 0.55f), Snow, 6f, "prop.snow_block");
        }
        EraProp(theme, UnityEngine.PrimitiveType.Cube, new UnityEngine.Vector3(4f, 0.25f, 14f),
            new UnityEngine.Vector3(0.8f, 0.5f, 0.5f), new UnityEngine.Color(0.45f, 0.3f, 0.2f), 3f,
            "prop.sextant_box");

        // A ring of dark flags around the camp.
        var dark = new UnityEngine.Color(0.1f, 0.1f, 0.12f);
        for (var i = 0; i < 8; i++)
        {
            // The offset is rotated first and the camp is added after, so the eight flags ring the
            // camp at radius 40, one every 45 degrees.
            EraFlag(theme, UnityEngine.Quaternion.Euler(0f, i * 45f, 0f) * new UnityEngine.Vector3(0f, 0f, 40f) + camp,
                3f, dark, dark, false);
        }

        for (var side = -1; side <= 1; side += 2)
        {
            // Two strips 1.2 apart, centred on x -20, turned 25 degrees and lifted 0.01 so they
            // lie just above the ground.
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "SkiTrack", theme,
                new(side * 0.6f - 20f, 0.01f, -30f), new(0.15f, 0.02f, 90f),
                _palette.Get(new UnityEngine.Color(0.8f, 0.86f, 0.92f), false),
                UnityEngine.Quaternion.Euler(0f, 25f, 0f));
        }

        for (var i = 0; i < 14; i++)
        {
            // Fourteen drifts from x -90 to 92; i % 3 cycles their depth through z 60, 74 and 88,
            // and y -0.5 sinks their base.
            EraCone(theme, "Drift", new UnityEngine.Vector3(-90f + i * 14f, -0.5f, 60f + i % 3 * 14f),
                6f, 2f, Snow, 6, true, i * 37f);
        }
    }

    /// <summary>A tree-lined boulevard with its houses, a photographer's studio, cafés and painters by the river.</summary>
    private void ParisWorld(UnityEngine.Transform theme)
    {
        var stone = new UnityEngine.Color(0.94f, 0.88f, 0.74f);
        var slate = new UnityEngine.Color(0.45f, 0.5f, 0.58f);
        Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Boulevard", theme,
            new(0f, 0.02f, 10f), new(18f, 0.04f, 120f),
            _palette.Get(new UnityEngine.Color(0.62f, 0.6f, 0.56f), false));

        // Z runs -40, -28, … 56 (nine rows) and both sides are set, so there are 18 lamp posts and
        // up to 18 trees.
        for (var z = -40f; z <= 60f; z += 12f)
        for (var side = -1; side <= 1; side += 2)
        {
            EraLamp(theme, new UnityEngine.Vector3(side * 10f, 0f, z));
            // With no _art the key is null and no tree is spawned; the seed differs per spot, for
            // example z -40 on side -1 gives -40 - 31 + 200 = 129.
            var key = _art?.Pick("trees", (int)z + side * 31 + 200);
            var tree = key != null
                ? _art.Spawn(key, theme, new UnityEngine.Vector3(side * 12.5f, 0f, z + 6f), z * 7f, ArtCollision.Tree, 0.7f)
                : null;
            // Only a tree that was actually spawned is handed to the wind.
            if (tree != null) _wind.Add(tree.Visual, 1.4f, 1.1f);
        }

        for (var side = -1; side <= 1; side += 2)
        for (var i = 0; i < 6; i++)
        {
            // Six houses per side at z -36 to 49 in steps of 17; the two rows are turned opposite
            // ways, and each balcony sits 7.2 from its house centre toward the boulevard, at
            // height 6.2.
            var at = new UnityEngine.Vector3(side * 24f, 0f, -36f + i * 17f);
            EraHouse(theme, at, new UnityEngine.Vector3(16f, 15f, 14f), side * -90f, stone, slate, 5);
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Balcony", theme,
                at + new UnityEngine.Vector3(-side * 7.2f, 6.2f, 0f), new(0.6f, 0.15f, 12f),
                _palette.Get(Iron, false));
        }

        var studio = new UnityEngine.Vector3(-17f, 0f, 30f);
        Shapes.Bevel("NadarSign", theme, studio + new UnityEngine.Vector3(0f, 9f, 0f), new(0.3f, 2f, 9f), 0.05f,
            _palette.Get(new UnityEngine.Color(0.85f, 0.15f, 0.12f), false), false);
        // The label sits 0.2 in front of the sign in x, and its returned transform is turned 90
        // degrees so the text runs along the sign's 9-long side.
        Shapes.ExtrudedLabel("NADAR", theme, studio + new UnityEngine.Vector3(0.2f, 9f, 0f), 1.2f, Snow,
            new UnityEngine.Color(0.8f, 0.8f, 0.8f), 0.05f, _context.Fonts.Heavy, true).localRotation =
            UnityEngine.Quaternion.Euler(0f, 90f, 0f);

        for (var i = 0; i < 6; i++)
        {
            // Two columns (x 13.6 and 15.5) by three rows (z 4, 7.5 and 11), all under the awning
            // that spans z 1.5 to 13.5.
            EraCafeTable(theme, new UnityEngine.Vector3(13.6f + i % 2 * 1.9f, 0f, 4f + i / 2 * 3.5f));
        }
        Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Awning", theme,
            new(15f, 3.4f, 7.5f), new(4f, 0.15f, 12f),
            _palette.Get(new UnityEngine.Color(0.75f, 0.2f, 0.2f), false),
            UnityEngine.Quaternion.Euler(0f, 0f, -10f));
        // Centred at y -0.3 with height 0.6, the embankment's top lies at ground level along the
        // river edge, z 67 to 70.
        Shapes.Solid(UnityEngine.PrimitiveType.Cube, "Embankment", theme,
            new(0f, -0.3f, 68.5f), new(230f, 0.6f, 3f), _palette.Get(stone, false));

        var paints = new[]
        {
            new UnityEngine.Color(0.95f, 0.6f, 0.35f),
            new UnityEngine.Color(0.6f, 0.75f, 0.9f),
            new UnityEngine.Color(0.85f, 0.75f, 0.9f),
        };
        for (var i = 0; i < 3; i++)
        {
            // Easels at x -40, -10 and 20, each given its own paint colour.
            EraEasel(theme, new UnityEngine.Vector3(-40f + i * 30f, 0f, 64f), 0f, paints[i],
                new UnityEngine.Color(0.3f, 0.45f, 0.65f));
        }
        for (var i = 0; i < 4; i++)
        {
            // The four tubes lie by the first easel; paints[i % 3] makes the fourth tube reuse the
            // first colour.
            EraProp(theme, UnityEngine.PrimitiveType.Cylinder, new UnityEngine.Vector3(-42f + i * 0.4f, 0.1f, 62f),
                new UnityEngine.Vector3(0.12f, 0.1f, 0.12f), paints[i % 3], 0.2f, "prop.paint_tube");
        }
    }

    /// <summary>A cathedral with its patterned roof, a theatre, a café, pastel houses and carriages.</summary>
    private void ViennaWorld(UnityEngine.Transform theme)
    {
        var pastels = new[]
        {
            new UnityEngine.Color(0.98f, 0.85f, 0.55f),
            new UnityEngine.Color(0.95f, 0.8f, 0.82f),
            new UnityEngine.Color(0.8f, 0.9f, 0.82f),
            new UnityEngine.Color(0.98f, 0.93f, 0.8f),
        };
        var cathedral = new UnityEngine.Vector3(-45f, 0f, 40f);
        EraBlock(theme, "Nave", cathedral, new UnityEngine.Vector3(20f, 16f, 50f),
            new UnityEngine.Color(0.8f, 0.76f, 0.66f), 0f, true);

        // The square root of 244 = 10² + 12² (about 15.62) is the length of a slope that rises 12
        // over a run of 10. The tilt of about 50 degrees matches atan(12 / 10). Each panel's
        // centre (x ±5, y 22) is the midpoint between the nave's eave (x ±10, y 16) and the ridge
        // (x 0, y 28).
        var slope = UnityEngine.Mathf.Sqrt(244f);
        for (var side = -1; side <= 1; side += 2)
        {
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Roof", theme,
                cathedral + new UnityEngine.Vector3(side * 5f, 22f, 0f), new(slope, 0.4f, 50f),
                _palette.Get(new UnityEngine.Color(0.85f, 0.7f, 0.25f), false),
                UnityEngine.Quaternion.Euler(0f, 0f, -side * 50f));
            // Six stripes per side at z -20 to 20; the tilt is applied after a 30 degree yaw, so
            // each stripe lies in the roof plane but slanted. The slightly larger offset and
            // thickness lift the stripes above the roof surface.
            for (var z = -20; z <= 20; z += 8)
            {
                Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Zigzag", theme,
                    cathedral + new UnityEngine.Vector3(side * 5.2f, 22.3f, z), new(slope * 0.8f, 0.42f, 2f),
                    _palette.Get(new UnityEngine.Color(0.15f, 0.45f, 0.35f), false),
                    UnityEngine.Quaternion.Euler(0f, 0f, -side * 50f) * UnityEngine.Quaternion.Euler(0f, 30f, 0f));
            }
        }
        EraBlock(theme, "Tower", cathedral + new UnityEngine.Vector3(14f, 0f, 8f), new UnityEngine.Vector3(9f, 46f, 9f),
            new UnityEngine.Color(0.78f, 0.74f, 0.64f), 0f, true);
        // The spire's base is at 46, the tower's height, on the same x and z as the tower.
        EraCone(theme, "Spire", cathedral + new UnityEngine.Vector3(14f, 46f, 8f), 5.5f, 40f,
            new UnityEngine.Color(0.78f, 0.74f, 0.64f), 8, false, 0f);

        var theatre = new UnityEngine.Vector3(32f, 0f, 30f);
        EraBlock(theme, "Theatre", theatre, new UnityEngine.Vector3(24f, 12f, 20f), pastels[0], 0f, true);
        EraCone(theme, "TheatreRoof", theatre + UnityEngine.Vector3.up * 12f, 15f, 4f,
            new UnityEngine.Color(0.5f, 0.35f, 0.3f), 4, false, 45f);
        // Three columns at z -5, 0 and 5, just outside the theatre's west face at x -12 (half of
        // its 24 width); the door sits at -12.05 on that face.
        for (var i = -1; i <= 1; i++)
        {
            EraColumn(theme, theatre + new UnityEngine.Vector3(-12.6f, 0f, i * 5f), 7f, 0.5f, Marble);
        }
        Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Door", theme,
            theatre + new UnityEngine.Vector3(-12.05f, 1.5f, 0f), new(0.1f, 3f, 2.4f),
            _palette.Get(GreyboxPalette.Dark, false));
        EraSign(theme, theatre + new UnityEngine.Vector3(-16f, 0f, -8f), -90f, "era.vienna.poster",
            new UnityEngine.Color(0.2f, 0.15f, 0.35f), new UnityEngine.Color(1f, 0.85f, 0.4f));

        EraHouse(theme, new UnityEngine.Vector3(-6f, 0f, -14f), new UnityEngine.Vector3(14f, 9f, 10f), 90f,
            pastels[3], new UnityEngine.Color(0.45f, 0.5f, 0.55f), 2);
        for (var i = 0; i < 4; i++)
        {
            EraCafeTable(theme, new UnityEngine.Vector3(4f, 0f, -20f + i * 3.5f));
        }
        for (var i = 0; i < 6; i++)
        {
            // Six houses from x -20 to 50; i % pastels.Length cycles through the colours 0, 1, 2,
            // 3, 0, 1.
            EraHouse(theme, new UnityEngine.Vector3(-20f + i * 14f, 0f, 74f), new UnityEngine.Vector3(12f, 12f, 10f),
                180f, pastels[i % pastels.Length], RoofTile, 3);
        }

        for (var i = 0; i < 2; i++)
        {
            var carriage = Shapes.Group("Carriage", theme, new UnityEngine.Vector3(10f, 0f, 14f + i * 9f)).transform;
            // The first carriage is blue and the second is red.
            Shapes.Bevel("Cab", carriage, new(0f, 1.6f, 0f), new(1.8f, 1.6f, 2.6f), 0.15f,
                _palette.Get(i == 0
                    ? new UnityEngine.Color(0.2f, 0.25f, 0.45f)
                    : new UnityEngine.Color(0.45f, 0.15f, 0.2f), false), true);
            // Wheels sit at the four (±1, ±1) corners; turning the cylinder 90 degrees about z
            // lays its axis along x.
            for (var x = -1; x <= 1; x += 2)
            for (var z = -1; z <= 1; z += 2)
            {
                Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Wheel", carriage,
                    new(x * 1f, 0.6f, z * 1f), new(1.2f, 0.06f, 1.2f),
                    _palette.Get(new UnityEngine.Color(0.85f, 0.65f, 0.25f), false),
                    UnityEngine.Quaternion.Euler(0f, 0f, 90f));
            }
        }

        EraTrees(theme, "trees", 14, new UnityEngine.Vector3(70f, 0f, -30f), new UnityEngine.Vector2(25f, 30f), 1601, 0f);
    }

    /// <summary>A glass exhibition palace, a park with its lake, an omnibus and a clock tower in scaffolding.</summary>
    private void LondonWorld(UnityEngine.Transform theme)
    {
        var palace = new UnityEngine.Vector3(0f, 0f, 40f);
        // Three blocks share one centre, each narrower and deeper than the last but taller, so
        // they stack into tiers up to height 20.
        foreach (var size in new[]
                 {
                     new UnityEngine.Vector3(110f, 8f, 34f),
                     new UnityEngine.Vector3(100f, 14f, 22f),
                     new UnityEngine.Vector3(90f, 20f, 10f),
                 })
        {
            EraBlock(theme, "Glass", palace, size, Glass, 0f, true);
        }
        // X runs -54 to 54 in steps of 4, giving 28 ribs; z -17.05 puts them just in front of the
        // lowest tier's face (half of its 34 depth).
        for (var x = -54f; x <= 54f; x += 4f)
        {
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Rib", theme,
                palace + new UnityEngine.Vector3(x, 4f, -17.05f), new(0.2f, 8f, 0.1f), _palette.Get(Iron, false));
        }
        Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Beam", theme,
            palace + new UnityEngine.Vector3(0f, 8f, -17.05f), new(110f, 0.3f, 0.12f), _palette.Get(Iron, false));
        // A cylinder turned 90 degrees about x lies along z, giving a barrel over the middle of
        // the roof at height 20.
        Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Transept", theme,
            palace + new UnityEngine.Vector3(0f, 20f, 0f), new(22f, 18f, 22f), _palette.Get(Glass, false),
            UnityEngine.Quaternion.Euler(90f, 0f, 0f));
        Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Entrance", theme,
            palace + new UnityEngine.Vector3(0f, 2.5f, -17.1f), new(6f, 5f, 0.1f),
            _palette.Get(GreyboxPalette.Dark, false));
        // Six flags along the top, leaving the middle free where the barrel stands.
        foreach (var x in new[] { -42f, -30f, -18f, 18f, 30f, 42f })
        {
            EraFlag(theme, palace + new UnityEngine.Vector3(x, 20f, 0f), 4f,
                new UnityEngine.Color(0.15f, 0.25f, 0.55f), new UnityEngine.Color(0.8f, 0.15f, 0.2f), true);
        }

        Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Serpentine", theme,
            new(-75f, 0.02f, -30f), new(24f, 0.02f, 50f),
            _palette.Get(new UnityEngine.Color(0.3f, 0.5f, 0.6f), false));
        // Z takes -50, -38, -26, -14 and -2, giving five pairs of lamps six either side of the
        // path.
        for (var z = -50f; z <= 10f; z += 12f)
        for (var side = -1; side <= 1; side += 2)
        {
            EraLamp(theme, new UnityEngine.Vector3(side * 6f, 0f, z));
        }
        // The two groves use different seeds, 1701 and 1702, so their placements differ.
        EraTrees(theme, "trees", 26, new UnityEngine.Vector3(60f, 0f, -30f), new UnityEngine.Vector2(40f, 30f), 1701, 0f);
        EraTrees(theme, "trees", 10, new UnityEngine.Vector3(-40f, 0f, -40f), new UnityEngine.Vector2(15f, 25f), 1702, 0f);

        var omnibus = Shapes.Group("Omnibus", theme, new UnityEngine.Vector3(14f, 0f, -24f)).transform;
        Shapes.Bevel("Body", omnibus, new(0f, 1.8f, 0f), new(2.2f, 2f, 5f), 0.15f,
            _palette.Get(new UnityEngine.Color(0.2f, 0.45f, 0.3f), false), true);
        Shapes.Visual(UnityEngine.PrimitiveType.Cube, "TopSeats", omnibus,
            new(0f, 3f, 0f), new(1.6f, 0.4f, 4.6f), _palette.Get(Timber, false));
        for (var x = -1; x <= 1; x += 2)
        for (var z = -1; z <= 1; z += 2)
        {
            Shapes.Visual(UnityEngine.PrimitiveType.Cylinder, "Wheel", omnibus,
                new(x * 1.15f, 0.7f, z * 1.6f), new(1.4f, 0.06f, 1.4f),
                _palette.Get(new UnityEngine.Color(0.6f, 0.15f, 0.15f), false),
                UnityEngine.Quaternion.Euler(0f, 0f, 90f));
        }

        var clock = new UnityEngine.Vector3(80f, 0f, 90f);
        EraBlock(theme, "ClockTower", clock, new UnityEngine.Vector3(10f, 40f, 10f),
            new UnityEngine.Color(0.85f, 0.78f, 0.55f), 0f, true);
        // Planks at y 4, 10, … 34; the strict < 40 keeps the last one below the tower's top.
        for (var y = 4f; y < 40f; y += 6f)
        {
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "Scaffold", theme,
                clock + new UnityEngine.Vector3(0f, y, -5.8f), new(12f, 0.2f, 1f), _palette.Get(Timber, false));
        }
        for (var side = -1; side <= 1; side += 2)
        {
            // Poles 40 tall, centred at y 20, so they reach from the ground to 40, standing at x
            // ±6, the ends of the 12-wide planks.
            Shapes.Visual(UnityEngine.PrimitiveType.Cube, "ScaffoldPole", theme,
                clock + new UnityEngine.Vector3(side * 6f, 20f, -6f), new(0.25f, 40f, 0.25f), _palette.Get(Timber, false));
        }
    }

    /// <summary>
    /// Slots fill rows of EraPlotsPerRow: slot % EraPlotsPerRow steps west in -x from -1600, and
    /// slot / EraPlotsPerRow steps in +z from 1000. The slot EraPlotsPerRow + 1 is therefore one
    /// spacing west of, and one spacing beyond, slot 0.
    /// </summary>
    private static UnityEngine.Vector3 EraCentre(int slot) => new(
        -1600f - EraPlotSpacing * (slot % EraPlotsPerRow),
        0f,
        1000f + EraPlotSpacing * (slot / EraPlotsPerRow));

    /// <summary>Builds every era in the catalogue, one per step.</summary>
    private System.Collections.Generic.IEnumerable<float> BuildEras()
    {
        // Without _timeWorlds nothing is built and the sequence ends empty.
        if (_timeWorlds == null)
        {
            yield break;
        }

        var text = UnityEngine.Resources.Load<UnityEngine.TextAsset>(EraWorldsResource);
        if (text == null)
        {
            _context.Log.Warn("No era_worlds.json: the time machines only know " +
                "the city and the Old West.");
            yield break;
        }

        DralaRia.Content.EraWorldCatalog catalog;
        // Only a FormatException is caught and logged; any other exception from the loader reaches
        // the caller. In both cases the Eras group is not made.
        try
        {
            catalog = DralaRia.Content.EraWorldLoader.Load(text.text, _timeWorlds.Trips);
        }
        catch (System.FormatException e)
        {
            _context.Log.Error("era_worlds.json: " + e.Message);
            yield break;
        }

        var group = Shapes.Group("Eras", _root).transform;

        foreach (var world in catalog.Worlds)
        {
            BuildEra(group, world);
            // Yielding after each world lets the caller spread the building over several steps.
            yield return 0f;
        }
    }

    private void BuildEra(UnityEngine.Transform group, DralaRia.Content.EraWorld world)
    {
        // The era root sits at its slot's plot centre; every point below is local to it.
        var root = Shapes.Group("Era_" + world.Id, group, EraCentre(world.Slot)).transform;

        // The era's own time machine; a trip to this era lands at its arrival point.
        TimeTravelShow show;
        TimeMachine machine;
        using (LoadTimes.Measure("era.EraTimeMachine")) (show, machine) = EraTimeMachine(root, world);
        // The arrival point is turned into world space before the landing is stored under the
        // world's id.
        _timeWorlds.Add(world.Id, new TimeWorlds.Landing(
            root.TransformPoint(EraArrivalAt), 0f, show));
        // The machine is given the worlds only after this era's landing has been added.
        machine.SetWorlds(_timeWorlds);

        // Anchors are keyed by location id, so a second world with the same id replaces the first.
        _eraAnchors[world.LocationId] = new UnityEngine.Pose(
            root.TransformPoint(EraAnchorAt), root.rotation);
        Discovery(root, world.LocationId, world.NameKey,
            new(0f, 0f, -66f), new(20f, 6f, 10f));

        // A floor that holds a player up while the world itself is not loaded.
        var floor = Shapes.Group("WaitingFloor", root, new UnityEngine.Vector3(0f, -0.5f, 0f));
        // The box is 390 across with its top at y 0 (centre -0.5, height 1), matching the ±195
        // extent of the ground laid later.
        var floorBox = floor.AddComponent<UnityEngine.BoxCollider>();
        floorBox.size = new UnityEngine.Vector3(390f, 1f, 390f);

        // The world itself is built when a player comes near and dropped again
        // when they leave.
        UnityEngine.Transform content = null;
        // Both callbacks share content: the first turns the waiting floor off before building, and
        // the second destroys the built world and turns the floor back on. An unload with nothing
        // built only turns the floor back on.
        _farWorlds.Add(root, root.position, new(FarWorldHalf, FarWorldHalf),
            () =>
            {
                var begun = UnityEngine.Time.realtimeSinceStartup;
                floorBox.enabled = false;
                content = Shapes.Group("World", root).transform;
                BuildEraContent(content, world);
                SurfaceSkins.Dress(content.gameObject);
                // Timing uses real time since startup, so the logged seconds cover all of the
                // build, dressing, trimming and map adoption.
                RenderBudget.Trim(content);
                var maps = _root != null ? _root.GetComponent<WorldMaps>() : null;
                if (maps != null) maps.Adopt(content);
                _context.Log.Info(string.Format("World of the past '{0}' built in " +
                    "{1:0.00} s.", world.Id,
                    UnityEngine.Time.realtimeSinceStartup - begun));
            },
            () =>
            {
                if (content != null) UnityEngine.Object.Destroy(content.gameObject);
                content = null;
                floorBox.enabled = true;
            });
    }

    /// <summary>The tradition one era is dressed in, after its own ground.</summary>
    private void BuildEraContent(UnityEngine.Transform root, DralaRia.Content.EraWorld world)
    {
        // The water rectangles are worked out once and shared by ground, water, life and secrets,
        // so all of them agree on where water lies.
        var waters = EraWaters(world.Theme);

        // The ground first, carved around each water's footprint.
        using (LoadTimes.Measure("era.EraGround")) EraGround(root, world, waters);
        using (LoadTimes.Measure("era.EraWater"))
            foreach (var water in waters) EraWater(root, water, EraWaterDepthOf(world.Theme));

        using (LoadTimes.Measure("era.EraGuide")) EraGuide(root, world);
        using (LoadTimes.Measure("era.BuildEraTheme")) BuildEraTheme(root, world);
        using (LoadTimes.Measure("era.EraLife")) EraLife(root, world, waters);
        using (LoadTimes.Measure("era.EraFolk")) EraFolk(root, world);
        using (LoadTimes.Measure("era.EraSecrets")) EraSecrets(root, world, waters);
    }

    /// <summary>
    /// The era's ground, carved around its waters, walled in on four sides and
    /// ringed by distant hills.
    /// </summary>
    private void EraGround(UnityEngine.Transform root, DralaRia.Content.EraWorld world,
        System.Collections.Generic.IList<UnityEngine.Rect> waters)
    {
        var colour = ColourOf(world.Ground);

        // The ground is cut into cells along the edges of every water, and only
        // the cells outside the water are laid.
        var xs = new System.Collections.Generic.List<float> { -195f, 195f };
        var zs = new System.Collections.Generic.List<float> { -195f, 195f };
        foreach (var water in waters)
        {
            xs.Add(UnityEngine.Mathf.Clamp(water.xMin, -195f, 195f));
            xs.Add(UnityEngine.Mathf.Clamp(water.xMax, -195f, 195f));
            zs.Add(UnityEngine.Mathf.Clamp(water.yMin, -195f, 195f));
            zs.Add(UnityEngine.Mathf.Clamp(water.yMax, -195f, 195f));
        }
        // Sorting turns the edges into grid lines; a duplicate edge gives a zero-width cell, which
        // the next check skips.
        xs.Sort();
        zs.Sort();

        var land = Shapes.Group("Ground", root).transform;
        for (var column = 0; column < xs.Count - 1; column++)
        for (var row = 0; row < zs.Count - 1; row++)
        {
            var cell = UnityEngine.Rect.MinMaxRect(xs[column], zs[row], xs[column + 1], zs[row + 1]);
            if (cell.width < 0.01f || cell.height < 0.01f) continue;
            var under = false;
            // Cell edges line up with every water edge, so a cell lies wholly inside or wholly
            // outside a water, and testing its centre is enough. For example, one water spanning x
            // -20 to 20 and z 0 to 40 gives 3 × 3 cells, and only the middle one is left out.
            foreach (var water in waters) if (water.Contains(cell.center)) under = true;
            if (under) continue;

            Shapes.Solid(UnityEngine.PrimitiveType.Cube, "Land", land,
                new(cell.center.x, -0.5f, cell.center.y), new(cell.width, 1f, cell.height),
                _palette.Ground(colour, cell.size));
        }
        Batching.Combine(land.gameObject);

        // Four walls at ±118, each 238 long, close the plot well inside the 390 ground.
        EraWall(root, new(0f, 10f, 118f), new(238f, 20f, 1f));
        EraWall(root, new(0f, 10f, -118f), new(238f, 20f, 1f));
        EraWall(root, new(118f, 10f, 0f), new(1f, 20f, 238f));
        EraWall(root, new(-118f, 10f, 0f), new(1f, 20f, 238f));

        // A ring of distant hills in the era's own tone, seeded by its slot.
        var skyline = Shapes.Group("Skyline", root).transform;
        var (tone, height, edges) = EraSkyline(world.Theme, colour);
        // The seed depends only on the slot (slot 2 gives 207), so the same hills come back on
        // every load; reordering the draws below would change them.
        var rng = new System.Random(world.Slot * 97 + 13);
        for (var i = 0; i < 64; i++)
        {
            // Bearings step 5.625 degrees apart, plus up to 4 degrees of jitter.
            var bearing = i * 360f / 64f + (float)rng.NextDouble() * 4f;
            var outward = UnityEngine.Quaternion.Euler(0f, bearing, 0f) * UnityEngine.Vector3.forward;
            // Dividing by the larger of |x| and |z| puts the hills on a square rather than a
            // circle, at 127 to 157 along the main axis and past the walls. At 45 degrees, 127 /
            // 0.707 ≈ 179.6 gives x = z = 127.
            var reach = (127f + 30f * (float)rng.NextDouble()) /
                UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(outward.x), UnityEngine.Mathf.Abs(outward.z));
            // Fold (0.6 to 1.4) scales both cone sizes, and shade moves the tone up to 12% toward
            // white.
            var fold = 0.6f + (float)rng.NextDouble() * 0.8f;
            var shade = UnityEngine.Color.Lerp(tone, UnityEngine.Color.white,
                (float)rng.NextDouble() * 0.12f);
            EraCone(skyline, "Hill", outward * reach,
                height * 0.9f * fold + 8f, height * fold, shade, edges, false,
                rng.Next(360));
        }
        Batching.Combine(skyline.gameObject);
    }
}
