/*
 * Builds grey-box props for the city and its era worlds. Buried puts one dig spot in the world
 * with a hole, a dirt heap and a hidden box, and hands both parts to a BuriedFind.
 * BuildZennebexInstitute raises a landmark building with a book and spinning digits on its roof,
 * six interior stations and a discovery volume. EraLife picks a kind of scenery from the world's
 * theme. It then draws random spots from a generator seeded by the world slot and accepts each
 * spot only when the shared Free test passes, checking it against earlier spots and existing
 * colliders. For each accepted spot it calls TownPiece, WildPiece, SpacePiece or PolarPiece to
 * build one prop, using the same pick number that sized the spot.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.UI;
using UnityEngine;

namespace DralaRia.Game.World;

/// <summary>
///     Grey-box realisation of the Zenvovan City layout.
///     Every landmark and station is the real gameplay trigger it will be when final art arrives; button-box
///     visually, the future asset replaces the inside without touching the collider or the script.
/// </summary>
public sealed partial class ZenvovanCityBuilder
{
    /// <summary>One buried find: the hole marks the spot, the box is the treasure inside.</summary>
    private void Buried(Transform group, Vector3 ground, string id, int pick)
    {
        // The group is created at the parent's origin and then moved by setting its world
        // position, so ground is read as a world point whatever transform the parent group has.
        Transform spot = Shapes.Group($"Buried_{id}", group, Vector3.zero).transform;
        spot.position = ground;
        // Mathf.Abs keeps the index non-negative for any negative pick: a pick of -7 with five
        // items gives 7 % 5 = 2.
        string item = BuriedItems[Mathf.Abs(pick) % BuriedItems.Length];

        GameObject heap = Shapes.Group("Heap", spot);
        Material earthMat = _palette.Get(Earth, false);
        Shapes.Visual(PrimitiveType.Sphere, "Hole", heap.transform, new Vector3(0f, 0.01f, 0f),
            new Vector3(0.9f, 0.04f, 0.9f), _palette.Get(new Color(0.22f, 0.15f, 0.1f), false));
        Shapes.Visual(PrimitiveType.Sphere, "Earth", heap.transform, new Vector3(0.7f, 0.1f, 0.2f),
            new Vector3(0.8f, 0.35f, 0.7f), earthMat);
        Shapes.Visual(PrimitiveType.Sphere, "Earth", heap.transform, new Vector3(0.55f, 0.05f, -0.35f),
            new Vector3(0.5f, 0.22f, 0.45f), earthMat);
        GameObject thing = Shapes.Group("Thing", spot, Vector3.up * 0.30f);
        Shapes.Visual(PrimitiveType.Cube, "Box", thing.transform, Vector3.zero, new Vector3(0.36f, 0.26f, 0.26f),
            _palette.Get(new Color(0.55f, 0.36f, 0.18f), false));
        Shapes.Visual(PrimitiveType.Cube, "Band", thing.transform, Vector3.zero, new Vector3(0.38f, 0.06f, 0.28f),
            _palette.Get(new Color(1f, 0.82f, 0.25f), true));
        Shapes.Visual(PrimitiveType.Sphere, "Shine", thing.transform, new Vector3(0f, 0.2f, 0f), Vector3.one * 0.14f,
            _palette.Get(new Color(1f, 0.95f, 0.6f), true));

        // BuriedFind is given the heap and the box as separate objects along with the id and an
        // item key built from the chosen name.
        Shapes.Group("Find", spot).AddComponent<BuriedFind>().Init(_context, id, $"buried.item.{item}", heap,
            thing.gameObject);
    }

    /// <summary>
    ///     The Zennebex Institute: an open book on the roof with numbers swirling over it,
    ///     and six activity stations inside.
    /// </summary>
    private void BuildZennebexInstitute(Vector3 position)
    {
        Vector3 size = new Vector3(16f, 10f, 10f);
        LandmarkStyle style = new LandmarkStyle
        {
            Name = "ZennebexInstitute", NameKey = "place.zennebex_institute", Size = size, RoofShape = RoofShape.Flat,
            Lit = true, Door = true, WindowRows = 2,
            Wall = new Color(0.98f, 0.94f, 0.86f), Trim = new Color(0.14f, 0.45f, 0.60f),
            Roof = new Color(0.20f, 0.55f, 0.72f), Accent = new Color(1f, 0.56f, 0.20f)
        };
        Transform building = Building(position, style);
        // Half the depth puts this at the front wall: 10 / 2 = 5, so the bulb sits at z 5.5 and
        // the discovery volume is centred at z 9.
        float frontZ = size.z / 2f;

        // The book: two tilted halves over the roof, each a cover with pages and printed lines on top.
        GameObject book = Shapes.Group("Book", building, new Vector3(0f, size.y + 0.4f, 0f));
        Material cover = _palette.Get(style.Trim, false);
        Material page = _palette.Get(GreyboxPalette.White, false);
        // side takes only -1 and 1, so the two halves mirror each other: side -1 is rolled +14
        // degrees about Z and side 1 is rolled -14 degrees.
        for (int side = -1; side <= 1; side += 2)
        {
            Transform half = Shapes.Group("Half", book.transform, Vector3.zero,
                Quaternion.Euler(0f, 0f, side * -14f)).transform;
            Shapes.Visual(PrimitiveType.Cube, "Cover", half, new Vector3(side * 2.3f, 0f, 0f),
                new Vector3(4.6f, 0.2f, 6f), cover);
            Shapes.Visual(PrimitiveType.Cube, "Pages", half, new Vector3(side * 2.15f, JettyDeck, 0f),
                new Vector3(TubeWidth, 0.3f, 5.6f), page);
            for (int line = 0; line < 5; line++)
            {
                // Five printed lines per half, at z -2, -1, 0, 1 and 2 across the page.
                Shapes.Visual(PrimitiveType.Cube, "Line", half, new Vector3(side * 2.15f, 0.41f, -2f + line * 1f),
                    new Vector3(TubeHeight, 0.02f, 0.12f), _palette.Get(new Color(0.55f, 0.6f, 0.7f), false));
            }
        }

        // The numbers swirl around the book.
        string[] digits = { "7", "3", "1", "9" };
        for (int index = 0; index < digits.Length; index++)
        {
            // Quarter turns give 0, 90, 180 and 270 degrees. The digits sit on an ellipse 2.6 wide
            // in x and 1.8 deep in z, with heights alternating between 2.6 and 3.4. For example,
            // index 1 lands at about (0, 3.4, 1.8).
            float angle = index * Mathf.PI / 2f;
            GameObject digit = Shapes.Group($"Digit{digits[index]}", book.transform,
                new Vector3(Mathf.Cos(angle) * 2.6f,
                    2.6f + (index % 2) * 0.8f,
                    Mathf.Sin(angle) * 1.8f));
            Shapes.ExtrudedLabel(digits[index], digit.transform, Vector3.zero, 1.6f,
                index % 2 == 0 ? style.Accent : new Color(0.35f, 0.8f, 0.95f), style.Trim,
                JettyDeck, _context.Fonts.Heavy, true);
            Spinner spinner = digit.AddComponent<Spinner>();
            // Each digit turns faster than the one before: 40, 52, 64 and 76 degrees per second.
            spinner.degreesPerSecond = new Vector3(0f, 40f + index * 12f, 0f);
            spinner.bobAmplitude = JettyDeck;
        }

        // One warm bulb on the front wall.
        Shapes.Visual(PrimitiveType.Sphere, "Bulb", building,
            new Vector3(0f, 4.9f, frontZ + 0.5f), Vector3.one * 0.9f,
            _palette.Get(new Color(1f, 0.9f, 0.45f), true));
        Interior(building, size, style,
            new RoomStation("activity.zennebex_number_code", new Color(1f, 0.56f, 0.20f)),
            new RoomStation("activity.zennebex_number_memory", new Color(0.95f, 0.38f, 0.35f)),
            new RoomStation("activity.zennebex_schulte", new Color(0.35f, 0.75f, 0.45f)),
            new RoomStation("activity.zennebex_word_flash", new Color(0.3f, 0.65f, 0.95f)),
            new RoomStation("activity.zennebex_speed_reading", new Color(0.55f, 0.45f, 0.95f)),
            new RoomStation("activity.zennebex_word_images", new Color(0.95f, 0.45f, 0.75f)));
        // The trigger box sits in front of the door and is 22 wide, 4 high and 9 deep, which is 6
        // wider than the building.
        Discovery(building, "location.zennebex_institute", "place.zennebex_institute",
            new Vector3(0f, 0f, frontZ + 4f), new Vector3(size.x + 6f, 4f, 9f));
    }

    // ----------------------------------------------------------------------------------------------------------
    // Every world in the catalogue is its own place. The era's theme decides what kind of life
    // is scattered over it: a town, the wild, a mining outpost in space, a polar camp, or nothing at all.
    private static ZenvovanCityBuilder.EraLifeKind LifeOf(string theme)
    {
        // Themes are matched as exact, case-sensitive strings, so any spelling other than these
        // falls through to Town.
        switch (theme)
        {
            case "space_station":
                // The station's own modules are the scene; nothing is scattered around them.
                return EraLifeKind.None;
            case "moon_base": case "mars":
                return EraLifeKind.Space;
            case "south_pole":
                return EraLifeKind.Polar;
            case "dinosaurs": case "prehistory": case "young_earth":
                return EraLifeKind.Wild;
            default:
                // Anything else, including themes a future season adds, is assumed lived in.
                return EraLifeKind.Town;
        }
    }

    // Scatters the era's props over the free ground around the stop: spots inside the footprint, away from the
    // harbour, the dome, the water areas, each other and anything already built there.
    private void EraLife(Transform root, DralaRia.Content.EraWorld world, IList<Rect> waters)
    {
        // None leaves the world empty: no group, no street and no animals are created.
        EraLifeKind life = LifeOf(world.Theme);
        if (life == EraLifeKind.None)
        {
            return;
        }

        // Colliders placed earlier this frame must be known to the physics queries below.
        Physics.SyncTransforms();

        Transform group = Shapes.Group("Life", root).transform;
        // The seed depends only on the slot, so a slot always produces the same layout; slot 2
        // seeds 269. Every random draw below comes from this one generator, so adding or removing
        // a draw anywhere shifts every prop placed after it.
        System.Random random = new System.Random(world.Slot * 131 + 7);
        // Each entry is a circle in root-local XZ, with the local z stored as the Vector2's y.
        // Free reads this list, so every accepted spot has to be added to it.
        var placed = new List<(Vector2 at, float radius)>();

        // Free tests a circle in root-local coordinates and rejects it in this order: outside the
        // 109 square, in the harbour band, near the dome, near any water rectangle, too close to
        // an accepted spot, or overlapping any non-trigger collider.
        bool Free(Vector2 at, float radius)
        {
            if (Mathf.Abs(at.x) > 109f || Mathf.Abs(at.y) > 109f)
            {
                return false; // outside the footprint
            }

            // The harbour is a band south of z -52 that widens by the spot's radius on each side
            // of x = 0.
            if (Mathf.Abs(at.x) < CoastMargin + radius && at.y < -52f)
            {
                return false; // the harbour
            }

            var dome = at - new Vector2(-6f, -56f);

            // The dome is a circle of radius 9 centred at (-6, -56), grown by the spot radius so
            // the whole prop stays clear of it.
            if (dome.sqrMagnitude < (9f + radius) * (9f + radius))
            {
                return false; // the dome
            }

            foreach (Rect water in waters)
            {
                // Each water rectangle is inflated by the radius plus a 2-unit margin on every
                // side.
                if (at.x > water.xMin - radius - 2f && at.x < water.xMax + radius + 2f &&
                    at.y > water.yMin - radius - 2f && at.y < water.yMax + radius + 2f)
                {
                    return false; // the water areas
                }
            }

            foreach ((Vector2 p, float r) in placed)
            {
                // The dome variable is reused here for the distance to an earlier spot.
                dome = at - p;

                // Two spots need their radii plus 1.5 between centres; two 1.4 props must be at
                // least 4.3 apart.
                if (dome.sqrMagnitude < (radius + r + 1.5f) * (radius + r + 1.5f))
                {
                    return false;
                }
            }

            // Nothing already built may overlap the spot.
            return !Physics.CheckBox(root.TransformPoint(new Vector3(at.x, 1.6f, at.y)),
                new Vector3(radius, 1.3f, radius), root.rotation,
                Physics.AllLayers, QueryTriggerInteraction.Ignore);
        }

        if (life == EraLifeKind.Town)
        {
            // A paved street from the harbour up toward the square, tinted after the era's ground,
            // with lamp posts on both sides.
            Material asphalt = _palette.Get(Color.Lerp(ColourOf(world.Ground), new Color(0.78f, 0.74f, 0.66f), 0.75f), false);
            Material lampIron = _palette.Get(new Color(0.20f, 0.18f, 0.16f), false);
            Material lantern = _palette.Get(new Color(1f, 0.82f, 0.45f), true);

            // z runs from -62 to -10 in steps of 4, which gives 14 tiles whose centres run from z
            // -60 to -8. The tiles are 3.96 deep, so a narrow seam separates each one.
            for (float z = -62f; z < -6f; z += 4f)
            {
                var at = new Vector2(0f, z + 2f);

                // Past the harbour the street stops at the first tile that is not free.
                if (z > -52f && !Free(at, 2f))
                {
                    break;
                }

                Shapes.Visual(PrimitiveType.Cube, "Paving", group, new Vector3(0f, 0.015f, z + 2f),
                    new Vector3(4f, 0.03f, 3.96f), asphalt);

                // A pair of lamps on every third tile.
                if (Mathf.Repeat(z + 62f, 12f) <= 0.5f)
                {
                    for (int side = -1; side <= 1; side += 2)
                    {
                        Shapes.Solid(PrimitiveType.Cylinder, "LampPost", group,
                            new Vector3(side * 3f, 1.4f, z + 2f), new Vector3(0.14f, 1.4f, 0.14f), lampIron);
                        Shapes.Visual(PrimitiveType.Cube, "Lantern", group, new Vector3(side * 3f, 3f, z + 2f),
                            new Vector3(0.4f, 0.5f, 0.4f), lantern);
                    }

                    // Only lamp tiles north of the harbour are added to placed, as radius-3
                    // circles centred on the tile. The plain paving tiles are not added.
                    if (z > -52f)
                    {
                        placed.Add((at, 3f));
                    }
                }
            }
        }

        // The counts are targets and may not be reached: Space and Polar use the default of 30.
        int needed = life switch
        {
            EraLifeKind.Wild => 44,
            EraLifeKind.Town => 46,
            _ => 30
        };

        int done = 0;

        // The attempt budget is twelve tries per prop, for example 552 tries for a town. On
        // crowded ground the loop stops when the budget runs out, with fewer props than needed.
        for (int post = 0; post < needed * 12 && done < needed; post++)
        {
            float angle = (float)random.NextDouble() * Mathf.PI * 2f;
            // The square root pushes the range outward from the 18 inner edge: its median is about
            // 18 + 89 × 0.707 ≈ 81, and the largest range is 107. The Free footprint check then
            // trims whatever lands past 109.
            float range = 18f + 89f * Mathf.Sqrt((float)random.NextDouble());
            // Sin gives x and cos gives z, and the centre of the ring is shifted 10 units toward
            // negative z. Angle 0 gives (0, range - 10).
            var spot = new Vector2(Mathf.Sin(angle) * range, Mathf.Cos(angle) * range - 10f);
            int pick = random.Next(100);
            // pick is drawn once and serves both for the radius and for the piece kind. The 18
            // here must match the market-stall branch in TownPiece, which is the largest town prop
            // at 2.2.
            float radius = life == EraLifeKind.Town ? (pick < 18 ? 2.2f : 1.4f) : 1.8f;

            if (!Free(spot, radius))
            {
                continue;
            }

            // Each prop gets its own group at the spot, turned by a random whole number of degrees
            // about Y.
            GameObject pieceGroup = Shapes.Group("Spot", group, new Vector3(spot.x, 0f, spot.y),
                Quaternion.Euler(0f, random.Next(360), 0f));

            switch (life)
            {
                case EraLifeKind.Town:
                    TownPiece(pieceGroup.transform, pick, random);
                    break;
                case EraLifeKind.Wild:
                    WildPiece(pieceGroup.transform, pick, random, ColourOf(world.Ground));
                    break;
                case EraLifeKind.Space:
                    SpacePiece(pieceGroup.transform, pick, random, ColourOf(world.Ground));
                    break;
                // Polar is the only kind left here, because None has already returned.
                default:
                    PolarPiece(pieceGroup.transform, pick, random);
                    break;
            }

            placed.Add((spot, radius));
            done++;
        }

        // Combine runs after the street and every prop have been built under group. Anything added
        // to group later is not part of that call.
        Batching.Combine(group.gameObject);

        // A few chicks and a dog roam the town, kept out of the combined group so they can move.
        if (life == EraLifeKind.Town && _art != null)
        {
            Vector3 arrowAt = new Vector3(-9f, 0f, -36f);

            // The animals appear only when a radius-3 circle at their start point is free. The
            // chicks start at x -9, -7.5 and -6.
            if (Free(new Vector2(arrowAt.x, arrowAt.z), 3f))
            {
                Transform animalGroup = Shapes.Group("Animals", root).transform;
                for (int c = 0; c < 3; c++)
                {
                    IslandAnimal(animalGroup, "pets.chick", arrowAt + new Vector3(c * 1.5f, 0f, 0f),
                        c * 100f, root.TransformPoint(arrowAt), new Vector2(4f, 6f), root.eulerAngles.y, 1.1f);
                }

                IslandAnimal(animalGroup, "pets.dog", new Vector3(9f, 0f, -30f), 200f,
                    root.TransformPoint(new Vector3(9f, 0f, -30f)), new Vector2(4f, 8f), root.eulerAngles.y, 0.8f);
            }
        }
    }

    private void TownPiece(Transform spot, int pick, System.Random random)
    {
        Material timber = _palette.Get(new Color(0.55f, 0.38f, 0.22f), false);
        Material earth = _palette.Get(new Color(0.30f, 0.22f, 0.15f), false);
        Color[] canvasColours = { new Color(0.80f, 0.20f, 0.18f), new Color(0.20f, 0.45f, 0.75f), new Color(0.95f, 0.75f, 0.20f), new Color(0.25f, 0.60f, 0.35f), new Color(0.95f, 0.95f, 0.90f) };
        Color[] goodsColours = { new Color(0.95f, 0.50f, 0.15f), new Color(0.85f, 0.15f, 0.20f), new Color(0.90f, 0.85f, 0.30f), new Color(0.40f, 0.70f, 0.25f), new Color(0.60f, 0.35f, 0.60f) };

        // pick comes from Next(100), which gives 0 to 99. The shares are: stall 18, tree 20,
        // barrels 12, bench 12, cart 12, well 6, flowerbed 10, and lamppost 10 for 90 to 99.
        if (pick < 18)
        {
            // Market stall: a counter with goods, four poles and a striped awning.
            Shapes.Solid(PrimitiveType.Cube, "Counter", spot, new Vector3(0f, 0.5f, 0f), new Vector3(3f, 1f, 1.2f), timber);
            for (int g = 0; g < 6; g++)
            {
                // Six goods are spread from x -1.2 to 1.2 in steps of 0.48, with z alternating
                // between -0.15 and 0.15. The colour index wraps with % 5.
                Shapes.Visual(PrimitiveType.Sphere, "Goods", spot, new Vector3(-1.2f + g * 0.48f, 1.12f, (g % 2) * 0.3f - 0.15f),
                    Vector3.one * 0.32f, _palette.Get(goodsColours[(g + random.Next(5)) % 5]));
            }

            for (int side = -1; side <= 1; side += 2)
            {
                for (int depth = -1; depth <= 1; depth += 2)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Pole", spot, new Vector3(side * 1.45f, 1.2f, depth * 0.6f),
                        new Vector3(0.08f, 1.2f, 0.08f), earth);
                }
            }

            // One cloth colour per stall, striped with white.
            Color canvas = canvasColours[random.Next(5)];

            for (int post = 0; post < 4; post++)
            {
                // Four strips 0.8 wide, centred at x -1.2, -0.4, 0.4 and 1.2, cover -1.6 to 1.6
                // and alternate between the cloth colour and white. Each is tilted 10 degrees
                // about X.
                Shapes.Visual(PrimitiveType.Cube, "Awning", spot, new Vector3(-1.2f + post * 0.8f, 2.45f, 0f),
                    new Vector3(0.8f, 0.06f, 1.6f), _palette.Get(post % 2 == 0 ? canvas : Color.white), Quaternion.Euler(10f, 0f, 0f));
            }
        }
        else if (pick < 38)
        {
            // Tree in a stone planter.
            float scale = 0.85f + (float)random.NextDouble() * 0.4f;
            Shapes.Solid(PrimitiveType.Cylinder, "Planter", spot, new Vector3(0f, 0.30f, 0f), new Vector3(1.8f, 0.3f, 1.8f),
                _palette.Get(new Color(0.75f, 0.70f, 0.62f), false)); // stone
            Shapes.Solid(PrimitiveType.Cylinder, "Trunk", spot, new Vector3(0f, 1.6f * scale, 0f), new Vector3(0.3f, 1.4f * scale, 0.3f), timber);
            Shapes.Visual(PrimitiveType.Sphere, "Crown", spot, new Vector3(0f, 3.4f * scale, 0f), new Vector3(2.8f, 2.4f, 2.8f) * scale,
                _palette.Get(Color.Lerp(new Color(0.30f, 0.55f, 0.25f), new Color(0.45f, 0.65f, 0.30f), (float)random.NextDouble())), null, true);
        }
        else if (pick < 50)
        {
            // Barrels, stacked crates and a sack.
            for (int b = 0; b < 3; b++)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "Barrel", spot, new Vector3(-0.8f + b * 0.75f, 0.45f, 0f),
                    new Vector3(0.65f, 0.45f, 0.65f), _palette.Get(new Color(0.62f, 0.42f, 0.25f), false));
            }

            Shapes.Solid(PrimitiveType.Cube, "Crate", spot, new Vector3(0.2f, 0.35f, 0.9f), new Vector3(0.7f, 0.7f, 0.7f), timber);
            Shapes.Solid(PrimitiveType.Cube, "Crate", spot, new Vector3(0.2f, 1.05f, 0.9f), new Vector3(0.6f, 0.6f, 0.6f), timber, Quaternion.Euler(0f, 20f, 0f));
            Shapes.Visual(PrimitiveType.Sphere, "Sack", spot, new Vector3(-0.9f, 0.35f, 0.9f), new Vector3(0.7f, 0.7f, 0.6f), _palette.Get(new Color(0.85f, 0.78f, 0.60f), false));
        }
        else if (pick < 62)
        {
            // Park bench with a flowerpot at each end
            Shapes.Solid(PrimitiveType.Cube, "Seat", spot, new Vector3(0f, 0.45f, 0f), new Vector3(2f, 0.1f, 0.5f), timber);
            Shapes.Visual(PrimitiveType.Cube, "Back", spot, new Vector3(0f, 0.8f, -0.22f), new Vector3(2f, 0.5f, 0.08f), timber);
            for (int leg = -1; leg <= 1; leg += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Leg", spot, new Vector3(leg * 0.85f, 0.2f, 0f), new Vector3(0.1f, 0.4f, 0.45f), earth);
                Shapes.Solid(PrimitiveType.Cylinder, "Pot", spot, new Vector3(leg * 1.5f, 0.3f, 0f), new Vector3(0.6f, 0.3f, 0.6f), _palette.Get(new Color(0.75f, 0.40f, 0.25f), false));
                Shapes.Visual(PrimitiveType.Sphere, "Flowers", spot, new Vector3(leg * 1.5f, 0.75f, 0f), new Vector3(0.7f, 0.5f, 0.7f),
                    _palette.Get(goodsColours[random.Next(5)], false));
            }
        }
        else if (pick < 74)
        {
            // Cart with a load of goods
            Shapes.Solid(PrimitiveType.Cube, "Bed", spot, new Vector3(0f, 0.8f, 0f), new Vector3(1.4f, 0.5f, 2f), timber);
            for (int wheel = -1; wheel <= 1; wheel += 2)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Wheel", spot, new Vector3(wheel * 0.78f, 0.55f, -0.2f), new Vector3(1.1f, 0.06f, 1.1f), earth,
                    Quaternion.Euler(0f, 0f, 90f));
            }

            for (int shaft = -1; shaft <= 1; shaft += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Shaft", spot, new Vector3(shaft * 0.5f, 0.55f, 1.6f), new Vector3(0.08f, 0.08f, 1.6f), timber, Quaternion.Euler(15f, 0f, 0f));
            }

            for (int bundle = 0; bundle < 4; bundle++)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Load", spot,
                    new Vector3(-0.35f + (bundle % 2) * 0.7f, 1.2f, -0.4f + (bundle / 2) * 0.8f),
                    Vector3.one * 0.55f, _palette.Get(goodsColours[random.Next(5)]));
            }
        }
        else if (pick < 80)
        {
            // Well and bucket
            Shapes.Solid(PrimitiveType.Cylinder, "Wall", spot, new Vector3(0f, 0.45f, 0f), new Vector3(1.8f, 0.45f, 1.8f), _palette.Get(new Color(0.65f, 0.62f, 0.58f), false));
            Shapes.Visual(PrimitiveType.Cylinder, "Water", spot, new Vector3(0f, 0.86f, 0f), new Vector3(1.4f, 0.02f, 1.4f), _palette.Get(new Color(0.20f, 0.40f, 0.55f), false));
            for (int post = -1; post <= 1; post += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Post", spot, new Vector3(post * 0.85f, 1.5f, 0f), new Vector3(0.12f, 1.4f, 0.12f), timber);
            }

            Shapes.Visual(PrimitiveType.Cube, "Roof", spot, new Vector3(0f, 2.35f, 0f), new Vector3(2.2f, 0.12f, 1.4f), _palette.Get(new Color(0.65f, 0.30f, 0.20f), false));
            Shapes.Visual(PrimitiveType.Cylinder, "Bucket", spot, new Vector3(0f, 1.4f, 0f), new Vector3(0.35f, 0.18f, 0.35f), timber);
        }
        else if (pick < 90)
        {
            // Flowerbed
            for (int b = 0; b < 4; b++)
            {
                // Four bushes at x -1.5, -0.5, 0.5 and 1.5, over a bed 4.4 wide.
                Shapes.Visual(PrimitiveType.Sphere, "Bush", spot, new Vector3(-1.5f + b, 0.4f, 0f), new Vector3(1.1f, 0.8f, 1f), _palette.Get(new Color(0.30f, 0.55f, 0.28f), false));
            }

            for (int f = 0; f < 6; f++)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Flower", spot, new Vector3(-1.6f + f * 0.65f, 0.85f, 0.3f), Vector3.one * 0.22f,
                    _palette.Get(goodsColours[(f + random.Next(5)) % 5]));
            }

            Shapes.Solid(PrimitiveType.Cube, "Bed", spot, new Vector3(0f, 0.1f, 0f), new Vector3(4.4f, 0.2f, 1.4f), _palette.Get(new Color(0.42f, 0.30f, 0.20f), false));
        }
        else
        {
            // Lamppost
            Shapes.Solid(PrimitiveType.Cylinder, "Post", spot, new Vector3(0f, 1.5f, 0f), new Vector3(0.16f, 1.5f, 0.16f), earth);
            Shapes.Visual(PrimitiveType.Cube, "Lantern", spot, new Vector3(0f, 3.2f, 0f), new Vector3(0.45f, 0.55f, 0.45f), _palette.Get(new Color(1f, 0.82f, 0.45f), true));
        }
    }

    private void WildPiece(Transform spot, int pick, System.Random random, Color ground)
    {
        // Rocks, bushes with fronds, or a lone tree; the foliage is tinted toward the era's ground.
        Color towerTone = Color.Lerp(new Color(0.25f, 0.5f, 0.22f), ground, 0.25f);
        Material stone;

        // Rocks take picks 0 to 34, bushes 35 to 64 and lone trees 65 to 99.
        if (pick < 35)
        {
            // A cluster of tumbled rocks in the ground's own colour.
            stone = _palette.Get(Color.Lerp(new Color(0.50f, 0.48f, 0.45f), ground, 0.2f));

            for (int p = 0; p < 3; p++)
            {
                // The rock size runs from 0.8 to 2.2 and sets the height at which the rock is
                // placed. The three rocks sit at x -1, 0 and 1, with the middle one pushed back
                // 0.8 in z.
                float scaleP = 0.8f + 1.4f * (float)random.NextDouble();
                Shapes.Solid(PrimitiveType.Cube, "Rock", spot, new Vector3(-1f + p, scaleP * 0.3f, (p % 2) * 0.8f), new Vector3(scaleP, scaleP * 0.7f, scaleP * 0.9f), stone,
                    Quaternion.Euler(random.Next(20), random.Next(360), random.Next(20)));
            }
        }
        else if (pick < 65)
        {
            // Round bushes with a ring of fronds around them.
            for (int p = 0; p < 3; p++)
            {
                // The three bushes are lightened by 0, 8 and 16 percent toward white.
                Shapes.Visual(PrimitiveType.Sphere, "Bush", spot, new Vector3(-0.8f + p * 0.8f, 0.5f, (p % 2) * 0.6f), new Vector3(1.4f, 1f, 1.3f),
                    _palette.Get(Color.Lerp(towerTone, Color.white, 0.08f * p), false));
            }

            for (int q = 0; q < 6; q++)
            {
                // Rotating the offset by q × 60 degrees places six fronds in a ring of radius 1.2.
                // The same turn faces each frond outward, and the -30 degrees about X tilts it.
                Shapes.Visual(PrimitiveType.Cube, "Frond", spot, Quaternion.Euler(0f, q * 60f, 0f) * new Vector3(0f, 0.5f, 1.2f),
                    new Vector3(0.3f, 0.06f, 1.4f), _palette.Get(towerTone), Quaternion.Euler(0f, q * 60f, 0f) * Quaternion.Euler(-30f, 0f, 0f));
            }
        }
        else
        {
            // A lone tree: a tall trunk under a cone-shaped crown.
            float height = 4f + 3f * (float)random.NextDouble();
            Shapes.Solid(PrimitiveType.Cylinder, "Trunk", spot, new Vector3(0f, height / 2f, 0f), new Vector3(0.45f, height / 2f, 0.45f),
                _palette.Get(new Color(0.45f, 0.32f, 0.20f), false));
            EraCone(spot, "Crown", new Vector3(0f, height * 0.55f, 0f), 2.4f, height * 0.9f, towerTone, 6, false, 0f);
        }
    }
}
