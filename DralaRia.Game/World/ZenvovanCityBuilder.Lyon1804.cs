/*
 * Lays out greybox scenes for five historical eras, one method per era. Each method builds every
 * piece under the theme transform it is given, or under a group made beneath it. Positions come
 * from a local anchor vector plus offsets, and many sizes and coordinates reuse the partial
 * class's shared layout constants instead of literals. Colours pass through _palette.Get to become
 * materials, and the era methods call shared helpers for blocks, signs, houses, workshops and
 * trees. JacquardLoom is the one reusable piece here: the Lyon scene calls it twice, once with
 * cards and once without.
 */
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Dialogue;
using DralaRia.MiniGames;
using DralaRia.Persistence;
using DralaRia.Stats;
using DralaRia.Learning;
using DralaRia.Missions;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        // Lyon 1804: a silk workshop with two looms, a row of houses on each
        // side, a market of stalls and a table of cocoons, and trees beyond.

        void Lyon1804World(Transform theme)
        {
            // w anchors the workshop, and the looms, light and sign below are offsets from it, so
            // moving w moves the whole workshop together.
            Vector3 w = new(0f, 0f, PlatformLength);
            EraWorkshop(theme, w, new(18f, 10f), 6f, Plaster, Slate);
            // The two looms stand on either side of w, at x -4 with cards and x +4.5 without, so
            // both kinds are shown side by side.
            JacquardLoom(theme, w + new Vector3(-4f, 0, 0), true);
            JacquardLoom(theme, w + new Vector3(4.5f, 0, 0), false);
            EraRoomLight(theme, w + new Vector3(0, 5, 0), new(1f, 0.9f, 0.75f), SecretClearOfBoats);
            EraSign(theme, w + new Vector3(0, 0, -9f), 0f, "era.lyon_1804.workshop", new(0.5f, 0.15f, 0.3f), new(0.98f, 0.85f, 0.4f));

            Color[] colours = { new(0.93f, 0.78f, 0.55f), new(0.92f, 0.7f, 0.62f), new(0.95f, 0.88f, 0.7f) };
            for (int i = 0; i < 8; i++)
            {
                // Even i gets side -1 and odd i gets side +1, and i / 2 is integer division, so
                // each pair shares a z: i 0 and 1 sit at z -30, 2 and 3 at -12, 4 and 5 at 6, and
                // 6 and 7 at 24. The yaw side * -90 is 90 on the left and -90 on the right.
                // colours[i % 3] cycles the three plasters, so the two houses of a pair never
                // share a colour.
                int side = i % 2 == 0 ? -1 : 1;
                EraHouse(theme, new(side * PlatformLength, 0, -30f + i / 2 * 18f), new(CoastMargin, SecretClearOfBoats, 9), side * -90f, colours[i % 3], Slate, 4);
            }
            Vector3 m = new(0, 0, -14f);
            Color[] stalls = { new(0.75f, 0.15f, 0.3f), new(0.2f, 0.35f, 0.7f), new(0.95f, 0.75f, 0.2f) };
            for (int i = 0; i < 3; i++)
            {
                // The stalls sit at x -8, 0 and 8 from m, each turned 180 degrees, and take their
                // colours in the order of the stalls array.
                StreetStall(theme, m + new Vector3(-8f + i * 8, 0, 0), 180f, stalls[i]);
            }
            // The cocoon table stands past the right end of the stall row, at (10, 0, -6) from m,
            // and is given capsule shapes, their size, Ivory and a count of 8 tagged
            // "prop.cocoon".
            EraTableOf(theme, m + new Vector3(10, 0, -6), new(2.4f, 0.9f, 1.2f), PrimitiveType.Capsule,
                new(0.12f, RailGradient, 0.12f), Ivory, 8, "prop.cocoon");
            EraSign(theme, m + new Vector3(-12, 0, -4), 0f, "era.lyon_1804.market", new(0.2f, 0.3f, 0.5f), Ivory);
            EraTrees(theme, "trees", 12, new(64f, 0, -20f), new(16f, PlatformLength), 3401, 0f);
        }

        // A hand loom: a timber frame, the warp under tension and a bench in
        // front. With cards it is a Jacquard - the card chain is the whole trick
        // of it, a stored pattern, in 1804; without, a drawloom with its cords.

        void JacquardLoom(Transform parent, Vector3 position, bool cards)
        {
            // The group is named by kind, JacquardLoom or Drawloom, and every part below is placed
            // in coordinates local to it, so position moves the whole loom. Only the posts use
            // Shapes.Solid, and every other part uses Shapes.Visual.
            Transform loom = Shapes.Group(cards ? "JacquardLoom" : "Drawloom", parent, position).transform;
            Material timber = _palette.Get(Timber);
            // x and z each take only -1 and +1, which gives four corner posts at (±1.3, ±1.2).
            // Each post is 4 high and centred at y 2, which matches the top beams at y 4.
            for (int x = -1; x <= 1; x += 2)
            {
                for (int z = -1; z <= 1; z += 2)
                {
                    Shapes.Solid(PrimitiveType.Cube, "Post", loom, new Vector3(x * 1.3f, 2f, z * 1.2f), new Vector3(0.2f, 4, 0.2f), timber);
                }
            }
            // There is one top beam for each z side, joining a pair of posts, and its width of 2.8
            // reaches just past the posts at x ±1.3.
            for (int z = -1; z <= 1; z += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "TopBeam", loom, new Vector3(0, 4, z * 1.2f), new Vector3(2.8f, 0.2f, 0.2f), timber);
            }
            Shapes.Visual(PrimitiveType.Cube, "Bench", loom, new Vector3(0, 0.55f, -1.8f), new Vector3(1.6f, RailGradient, 0.4f), timber);
            Color[] warps = { new(0.75f, 0.15f, 0.3f), new(0.95f, 0.75f, 0.2f), new(0.2f, 0.35f, 0.7f) };
            // The eighteen threads step 0.13 apart from x -1.1, so the last one sits at -1.1 + 17
            // × 0.13 = 1.11, inside the posts. warps[i % 3] repeats the three colours in order
            // across the threads.
            for (int i = 0; i < 18; i++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Warp", loom, new Vector3(-1.1f + i * 0.13f, 1.4f, RailGradient), new Vector3(0.03f, 0.03f, 2.2f), _palette.Get(warps[i % 3]));
            }
            // The cloth lies at y 1.1, under the warp at y 1.4, and the four flowers at y 1.13
            // rest on its top at x -0.8, -0.25, 0.3 and 0.85.
            Shapes.Visual(PrimitiveType.Cube, "Cloth", loom, new Vector3(0, 1.1f, -1f), new Vector3(2.3f, 0.04f, 0.6f), _palette.Get(new(0.55f, 0.1f, 0.2f)));
            for (int i = 0; i < 4; i++)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Flower", loom, new Vector3(-0.8f + i * 0.55f, 1.13f, -1f), new Vector3(JettyDeck, 0.02f, JettyDeck), _palette.Get(new(0.98f, 0.85f, 0.4f)));
            }
            if (cards)
            {
                for (int i = 0; i < 10; i++)
                {
                    // Ten cards spaced 36 degrees apart make one full turn. Each card sits at y
                    // 4.6 + sin(a) × 0.5 and z cos(a) × 0.9, an ellipse above the frame, and is
                    // tilted by -i × 36 about x to follow the loop. Card 0 is at (0, 4.6, 0.9),
                    // and card 5, half a turn on, is at (0, 4.6, -0.9).
                    float a = i * 36f * Mathf.Deg2Rad;
                    Vector3 pos = new(0f, 4.6f + Mathf.Sin(a) * 0.5f, Mathf.Cos(a) * 0.9f);
                    Transform card = Shapes.Visual(PrimitiveType.Cube, "Card", loom, pos, new(1f, 0.02f, 0.3f),
                        _palette.Get(new(0.85f, 0.75f, 0.55f)), Quaternion.Euler(-i * 36f, 0, 0)).transform;
                    for (int h = 0; h < 4; h++)
                    {
                        // Card i gets a hole at slot h only where (i + h) % 3 is not 0, so the
                        // pattern shifts by one slot per card. Card 0 has holes in slots 1 and 2,
                        // card 1 in slots 0, 1 and 3, and card 2 in slots 0, 2 and 3.
                        if ((i + h) % 3 != 0)
                        {
                            // Each hole is placed under the card's transform, not the loom's, so
                            // it takes the card's place and tilt. Slot h sits at x -0.35 + h ×
                            // 0.23, which runs from -0.35 to 0.34.
                            Shapes.Visual(PrimitiveType.Cube, "Hole", card, new Vector3(-0.35f + h * 0.23f, 0.6f, 0f), new Vector3(0.08f, 1.2f, 0.3f), _palette.Get(GreyboxPalette.Dark));
                        }
                    }
                }
            }
            else
            {
                // Without cards, eight cords hang at x 1.6, just beyond the posts on the +x side,
                // spaced 0.25 in z from -0.9 to 0.85.
                for (int i = 0; i < 8; i++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Cord", loom, new Vector3(1.6f, 2.6f, -0.9f + i * 0.25f), new Vector3(0.02f, 2.8f, 0.02f), _palette.Get(Ivory));
                }
            }
            // Combine comes last, after every part is under the loom group, so nothing this method
            // builds is left out of it.
            Batching.Combine(loom.gameObject);
        }

        // Cadiz 1812: the Cortes in the Oratory, a white town of houses with
        // lookout towers, cannon on the sea wall and a print shop.

        void Cadiz1812World(Transform theme)
        {
            // The sea wall on both open sides: the city stands behind a wall,
            // not behind a beach.
            EraBlock(theme, "SeaWall", new Vector3(-43, 0, 5), new Vector3(2.4f, 3, 170), Limestone, solid: true);
            // This wall runs along x at z 83 and is 146 long, while the first runs along z at x
            // -43, so together they close two sides.
            EraBlock(theme, "SeaWallNorth", new Vector3(30, 0, 83), new Vector3(146, 3, 2.4f), Limestone, solid: true);

            // The four guns stand just inside the wall at x -40, at z -30, -12, 6 and 24. Each
            // carriage is 0.7 high and centred at 0.35, so it rests on the ground. Each cannon is
            // turned 90 degrees about z, so its cylinder lies on its side.
            for (int i = 0; i < 4; i++)
            {
                Vector3 c = new(-40f, 0, -30f + i * 18f);
                Shapes.Solid(PrimitiveType.Cube, "Carriage", theme, c + Vector3.up * 0.35f, new(1f, 0.7f, 1.4f), _palette.Get(Timber));
                Shapes.Visual(PrimitiveType.Cylinder, "Cannon", theme, c + new Vector3(SeaLevel, 0.85f, 0), new(0.4f, 1.1f, 0.4f), _palette.Get(Iron), Quaternion.Euler(0, 0, 90));
            }
            Ship(theme, new(-80f, 0, PitchLength), 22f, 7f, 3, false);
            Ship(theme, new(PitchLength, 0, 110f), 18f, 6f, 2, false);

            // The Oratory: a church with a dome, a flag by its door.
            Vector3 o = new(22f, 0, 44f);
            // The Oratory is 24 deep and centred on o, so its front face lies at z -12. The door
            // at -12.02 sits just outside that face, and the flag and sign stand further out at
            // -14 and -16.
            EraBlock(theme, "Oratory", o, new(16f, 10, 24f), Whitewash, solid: true);
            // The dome is centred at y 10, the top of the 10-high block, and is set 2 towards the
            // back.
            Shapes.Visual(PrimitiveType.Sphere, "Dome", theme, o + new Vector3(0f, 10f, 2f), new(9f, 8f, 9f), _palette.Get(new(0.92f, 0.85f, 0.65f)));
            Shapes.Visual(PrimitiveType.Cube, "Door", theme, o + new Vector3(0, 1.8f, -12.02f), new(2.4f, 3.6f, 0.06f), _palette.Get(GreyboxPalette.Dark));
            EraFlag(theme, o + new Vector3(-6f, 0, -14), 6f, new(0.8f, RailGradient, 0.15f), new(0.98f, 0.8f, RailGradient));
            EraSign(theme, o + new Vector3(5f, 0, -16), 0f, "era.cadiz_1812.cortes", new(0.65f, RailGradient, 0.15f), new(0.98f, 0.85f, 0.4f));
            for (int i = 0; i < 6; i++)
            {
                // This is a grid of six slots. i % 3 picks the column at x -24, -24 + PitchLength
                // or -24 + 2 × PitchLength, and i / 3 picks the row at z -24 or 46. Slot 4, the
                // middle of the second row, is left empty.
                Vector3 c = new(-24f + (i % 3) * PitchLength, 0, -24f + (i / 3) * 70f);
                if (i != 4)
                {
                    EraBlock(theme, "House", c, new(10, 8, 9), Whitewash, solid: true);
                    // Each tower starts at y 8, the top of its 8-high house. The house at i == 1
                    // gets a tower twice as tall, 9 against 4.5, in a colour of its own instead of
                    // Whitewash.
                    EraBlock(theme, "Tower", c + new Vector3(2.5f, 8f, 2), new(2.6f, i == 1 ? 9f : 4.5f, 2.6f), i == 1 ? new Color(0.98f, 0.92f, 0.8f) : Whitewash, solid: true);
                }
            }
            Vector3 w = new(-20f, 0, 6f);
            // The print shop puts the press 1.5 left of w and a table of eight newspapers 2.5
            // right of it, with the sign 6.5 in front.
            EraWorkshop(theme, w, new(10f, 7f), 4f, Whitewash, RoofTile);
            EraPress(theme, w + new Vector3(-1.5f, 0, 0));
            EraTableOf(theme, w + new Vector3(2.5f, 0, 0), new(2, 0.9f, 1.2f), PrimitiveType.Cube, new(0.45f, 0.03f, 0.32f), Ivory, 8, "prop.newspaper");
            EraSign(theme, w + new Vector3(0, 0, -6.5f), 0f, "era.cadiz_1812.press", new(0.2f, 0.3f, 0.5f), Ivory);
            EraTrees(theme, "palms", 10, new(50, 0, -30), new(PitchLength, PitchLength), 3501);
        }

        // Vienna 1847: the general hospital's wings around a court, a ward of
        // beds with basins of lime water and soap, a washing line, and the
        // Stephansdom tower behind.

        void Vienna1847World(Transform theme)
        {
            Color plaster = new(0.95f, 0.85f, 0.55f);
            Color roof = new(0.55f, 0.3f, 0.22f);
            // The main wing runs 70 wide along x at z 52, and the two side wings at x
            // ±PlatformLength close the court.
            EraBlock(theme, "Wing", new(0, 0, 52f), new(70, CoastMargin, CoastMargin), plaster, solid: true);
            for (int side = -1; side <= 1; side += 2)
            {
                EraBlock(theme, "SideWing", new(side * PlatformLength, 0, PlatformLength), new(10, CoastMargin, 32), plaster, solid: true);
            }
            // Three rows of 14 windows step 5 apart from x -32.5 to 32.5, inside the 70-wide wing,
            // at heights of 2, 5.6 and 9.2.
            for (int row = 0; row < 3; row++)
            {
                for (int i = 0; i < 14; i++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Window", theme, new Vector3(-32.5f + i * 5, 2 + row * 3.6f, 45.97f),
                        new Vector3(1.4f, 2, 0.06f), _palette.Get(new(0.3f, 0.35f, 0.4f)));
                }
            }
            EraSign(theme, new(-12, 0, 6), 0f, "era.vienna_1847.hospital", new(0.15f, JettyDeck, 0.2f), plaster);

            Vector3 ward = new(0, 0, 26f);
            EraWorkshop(theme, ward, new(24, 10), 4.5f, Linen, roof);
            for (int i = 0; i < 8; i++)
            {
                // The beds step 2.7 apart from x -9.5 to 9.4. Each pillow sits at y 0.65, just on
                // the 0.6-high bed, and is shifted 0.8 towards one end.
                Vector3 bc = ward + new Vector3(-9.5f + i * 2.7f, 0, 2.5f);
                EraBlock(theme, "Bed", bc, new(1.2f, 0.6f, 2.2f), Linen, solid: true);
                Shapes.Visual(PrimitiveType.Cube, "Pillow", theme, bc + new Vector3(0, 0.65f, 0.8f), new(0.9f, 0.12f, 0.4f), _palette.Get(Snow));
            }
            for (int i = 0; i < 3; i++)
            {
                // A stand under each basin: the basin does not float in the air.
                Vector3 bc = ward + new Vector3(-6 + i * 6, 0, -3);
                // The stands sit at x -6, 0 and 6 and are 0.9 high. The basin is centred at 0.98
                // and the lime water at 1.02, so each layer sits on the one below, and the soap is
                // offset to one side at the same height as the water.
                EraBlock(theme, "BasinStand", bc, new(0.8f, 0.9f, 0.6f), Timber, solid: true);
                Shapes.Visual(PrimitiveType.Cylinder, "Basin", theme, bc + Vector3.up * 0.98f, new(0.7f, 0.08f, 0.7f), _palette.Get(Snow));
                Shapes.Visual(PrimitiveType.Cylinder, "LimeWater", theme, bc + Vector3.up * 1.02f, new(0.6f, 0.02f, 0.6f), _palette.Get(new(0.85f, 0.95f, 0.88f)));
                EraProp(theme, PrimitiveType.Cube, bc + new Vector3(0.3f, 1.02f, 0.2f), new(0.15f, 0.06f, RailGradient),
                    new(0.95f, 0.9f, 0.7f), 0.2f, "prop.soap");
            }
            EraRoomLight(theme, ward + new Vector3(0f, 3.8f, 0), new(1f, 0.92f, 0.8f), SecretClearOfBoats);

            Vector3 sq = new(InnerRing, 0, -12f);
            // The poles stand at x ±5 from sq, so the 10-long rope spans exactly between them. The
            // four sheets are 2 wide at x -3.6, -1.2, 1.2 and 3.6, which leaves 0.4 gaps between
            // them and keeps them inside the poles.
            for (int s = -1; s <= 1; s += 2)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "Pole", theme, sq + new Vector3(s * 5, 1.1f, 0), new(0.12f, 1.1f, 0.12f), _palette.Get(Timber));
            }
            Shapes.Visual(PrimitiveType.Cube, "Rope", theme, sq + Vector3.up * SmallBayStep, new(10, 0.03f, 0.03f), _palette.Get(Ivory));
            for (int i = 0; i < 4; i++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Sheet", theme, sq + new Vector3(-3.6f + i * 2.4f, 1.4f, 0), new(2, 1.4f, 0.03f), _palette.Get(Linen));
            }

            Vector3 tw = new(-75f, 0, 90f);
            EraBlock(theme, "StephansdomTower", tw, new(9, 40, 9), new Color(0.55f, 0.52f, 0.48f), solid: true);
            // The spire starts 40 above tw, the top of the 40-high tower.
            EraCone(theme, "Spire", tw + Vector3.up * 40, 5.5f, PlatformLength, new(0.5f, 0.47f, 0.43f));
            EraTrees(theme, "trees", 8, new(0, 0, 10), new(PitchLength, 4), 3601, 6f);
        }

        // Scutari 1854: the barrack hospital - whitewashed wings around a court
        // with a tower at each corner, a ward of cots under one lamp, tubs, a
        // landing stage, and domed islands across the water.

        void Scutari1854World(Transform theme)
        {
            Color whitewash = new(0.9f, 0.86f, 0.76f);
            // origin anchors the whole hospital, and every wing, tower, room and tub below is an
            // offset from it.
            Vector3 origin = new(0, 0, PlatformLength);
            EraBlock(theme, "NorthWing", origin + new Vector3(0, 0, SprintLength), new(64, CoastMargin, 10), whitewash, solid: true);
            for (int s = -1; s <= 1; s += 2)
            {
                // The side wings are 10 wide at x ±27, covering 22 to 32 on each side. The front
                // wings are 29 wide at ±17.5 and reach from 3 to 32, which leaves a 6-wide opening
                // between x -3 and 3.
                EraBlock(theme, "SideWing", origin + new Vector3(s * 27f, 0, 0), new(10, CoastMargin, 40), whitewash, solid: true);
                EraBlock(theme, "FrontWing", origin + new Vector3(s * 17.5f, 0, -25f), new(29, CoastMargin, 10), whitewash, solid: true);
                for (int t = -1; t <= 1; t += 2)
                {
                    // s and t each take -1 and +1, so there are four towers at (±32,
                    // ±PlatformLength) from origin, each capped at y 18, the top of its 18-high
                    // block.
                    Vector3 tc = origin + new Vector3(s * 32, 0, t * PlatformLength);
                    EraBlock(theme, "Tower", tc, new(8, 18, 8), whitewash, solid: true);
                    EraCone(theme, "TowerCap", tc + Vector3.up * 18f, 5.5f, 6f, new(0.35f, 0.4f, 0.45f));
                }
            }
            EraSign(theme, origin + new Vector3(8, 0, -33), 0f, "era.scutari_1854.hospital", new(0.15f, 0.2f, 0.35f), Ivory);

            Vector3 room = origin + new Vector3(0, 0, CoastMargin);
            EraWorkshop(theme, room, new(36, 8), 4f, Linen, Slate);
            for (int i = 0; i < 10; i++)
            {
                // The ten cots step 3.3 apart from x -15 to 14.7, inside the 36-wide room.
                Vector3 bc = room + new Vector3(-15f + i * 3.3f, 0, 1.5f);
                EraBlock(theme, "Cot", bc, new(1.1f, 0.5f, 2), new(0.6f, PlatformRise, 0.45f), solid: true);
                Shapes.Visual(PrimitiveType.Cube, "Blanket", theme, bc + new Vector3(0, 0.52f, -0.2f), new(1f, 0.06f, 1.3f), _palette.Get(new(0.55f, 0.15f, 0.15f)));
            }
            Vector3 pole = room + new Vector3(4, 0, -2);
            Shapes.Solid(PrimitiveType.Cylinder, "LampStand", theme, pole + Vector3.up * 0.5f, new(0.3f, 0.5f, 0.3f), _palette.Get(Timber));
            // The lamp sits above its stand with a glowing material, and is passed to IslandProp
            // tagged "prop.lamp".
            IslandProp(Shapes.Solid(PrimitiveType.Cylinder, "Lamp", theme, pole + Vector3.up * 1.2f, new(JettyDeck, 0.2f, JettyDeck), _palette.Get(new(1f, 0.85f, 0.5f), glow: true)), 0.6f, 0f, "prop.lamp");
            EraRoomLight(theme, room + new Vector3(0f, TubeHeight, 0), new(1f, 0.85f, 0.65f), 16f);
            // A row of bathtubs in front of the ward.
            for (int i = 0; i < 3; i++)
            {
                // The three tubs sit at x -12, -9 and -6, at z -10 from origin.
                Shapes.Solid(PrimitiveType.Cylinder, "Tub", theme, origin + new Vector3(-12f + i * 3f, 0.4f, -10f), new(1.6f, 0.4f, 1.6f), _palette.Get(new(0.6f, 0.45f, 0.3f)));
            }
            Landing(theme, new(50, 0, -20), 8f, Timber);

            // Islands across the strait: a flat slab with a hall, a dome and two
            // minarets on each, which is all a greybox needs of them.
            for (int i = 0; i < 4; i++)
            {
                // The four islands sit at x 130, at z -60, -15, 30 and 75. The slab is lowered by
                // 1 and the hall is raised by 0.2, and only the slab is made solid, because the
                // hall gets no solid argument.
                Vector3 isle = new(130, 0, -60f + i * 45f);
                EraBlock(theme, "Island", isle + Vector3.down, new(PlatformLength, 1.2f, 24), new(0.55f, 0.6f, 0.4f), solid: true);
                EraBlock(theme, "Hall", isle + Vector3.up * 0.2f, new(18, 8, 18), whitewash);
                Shapes.Visual(PrimitiveType.Sphere, "Dome", theme, isle + Vector3.up * 8, new(SecretClearOfBoats, 10, SecretClearOfBoats), _palette.Get(new(0.55f, 0.6f, 0.65f)));
                for (int m = -1; m <= 1; m += 2)
                {
                    // The two minarets stand at x -8 from the island, one on each side in z at
                    // ±PitchWidth, with their caps at y 24.
                    Vector3 mn = isle + new Vector3(-8, 0, m * PitchWidth);
                    Shapes.Visual(PrimitiveType.Cylinder, "Minaret", theme, mn + Vector3.up * CoastMargin, new(1.4f, CoastMargin, 1.4f), _palette.Get(whitewash));
                    EraCone(theme, "MinaretCap", mn + Vector3.up * 24f, 1f, 4f, new(0.45f, 0.5f, 0.55f));
                }
            }
            EraTrees(theme, "trees", 10, new(-60, 0, -20), new(PitchLength, PlatformLength), 3701);
        }

        // London 1868: the Palace of Westminster with its clock tower, the
        // traffic signal at the corner, a horse omnibus, a brick row of houses
        // and gas lamps along the road.

        void London1868World(Transform theme)
        {
            Color stone = new(0.85f, 0.78f, 0.55f);
            // The Parliament block is 100 long along z and 18 high.
            EraBlock(theme, "Parliament", new(52f, 0, PlatformLength), new(14, 18, 100), stone, solid: true);
            // The skirt line of pinnacles on top, the victoria tower at the end.
            for (int i = 0; i < 12; i++)
            {
                // The twelve pinnacles sit at y 18, the top of the block, and step 8 apart from z
                // -15 to 73. Their x of 45.5 is 0.5 inside the block's edge at x 45.
                EraCone(theme, "Pinnacle", new(45.5f, 18f, -15 + i * 8), 0.8f, 4f, stone, 4);
            }
            EraBlock(theme, "VictoriaTower", new(52f, 0, 86f), new(14, 40, 14), stone, solid: true);

            Vector3 clock = new(52f, 0, -28f);
            EraBlock(theme, "ClockTower", clock, new(10, 48, 10), stone, solid: true);
            // The four clock faces, one on each side, lit.
            for (int f = 0; f < 4; f++)
            {
                // Each face yaws by f × 90, and its offset (0, 0, -5.05) turns with it: f 0 places
                // it on -z, f 1 on -x, f 2 on +z and f 3 on +x. Each face sits 0.05 outside the
                // 10-wide tower's walls at height 40. Multiplying facing by Euler(90, 0, 0) first
                // tips the flat cylinder upright, then turns it to its wall.
                Quaternion facing = Quaternion.Euler(0, f * 90f, 0);
                Shapes.Visual(PrimitiveType.Cylinder, "ClockFace", theme, clock + Vector3.up * 40f + facing * new Vector3(0, 0, -5.05f),
                    new(6, 0.05f, 6), _palette.Get(new(1f, 0.97f, 0.85f), glow: true), facing * Quaternion.Euler(90, 0, 0));
            }

            Color asphalt = new(0.35f, 0.32f, 0.3f);
            // The road is 190 long along z at x 22, raised to 0.02 so it sits just above the
            // ground.
            Shapes.Visual(PrimitiveType.Cube, "Road", theme, new Vector3(22, 0.02f, PitchLength), new Vector3(SecretClearOfBoats, 0.03f, 190), _palette.Get(asphalt));
            Shapes.Visual(PrimitiveType.Cube, "BridgeStreet", theme, new Vector3(-10, 0.02f, -20), new Vector3(InteriorSpacing, 0.03f, CoastMargin), _palette.Get(asphalt));

            // The traffic signal: a column on a base, semaphore arms and a gas
            // lantern with red and green glass.
            Vector3 sj = new(SecretClearOfBoats, 0, -12f);
            // The signal parts stack up the column from the base at 0.4 through the pillar at 3
            // and the gilding at 5.4 to the arms at 5.6 and the lantern at 6.3.
            Shapes.Solid(PrimitiveType.Cylinder, "Pillar", theme, sj + Vector3.up * 3, new(0.5f, 3, 0.5f), _palette.Get(new(0.15f, 0.35f, 0.22f)));
            Shapes.Visual(PrimitiveType.Cylinder, "Base", theme, sj + Vector3.up * 0.4f, new(1, 0.4f, 1), _palette.Get(new(0.15f, 0.35f, 0.22f)));
            Shapes.Visual(PrimitiveType.Cube, "Gilding", theme, sj + Vector3.up * 5.4f, new(0.6f, 0.2f, 0.6f), _palette.Get(new(0.9f, 0.7f, JettyDeck)));
            for (int s = -1; s <= 1; s += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Arm", theme, sj + new Vector3(s * 1.2f, 5.6f, 0), new Vector3(2f, JettyDeck, 0.06f), _palette.Get(new(0.8f, 0.12f, RailGradient)));
            }
            Shapes.Visual(PrimitiveType.Cube, "Lantern", theme, sj + Vector3.up * 6.3f, new Vector3(0.6f, 0.7f, 0.6f), _palette.Get(new(1f, JettyDeck, 0.2f), glow: true));
            // The green glass sits at z -0.31, just past the lantern's half-depth of 0.3, so it
            // shows on the lantern's -z face.
            Shapes.Visual(PrimitiveType.Cube, "GreenGlass", theme, sj + new Vector3(0f, 6.3f, -0.31f), new Vector3(0.3f, 0.3f, 0.02f), _palette.Get(new(0.3f, 0.9f, 0.4f), glow: true));

            Transform omni = Shapes.Group("Omnibus", theme, new(PitchLength, 0, SecretClearOfBoats)).transform;
            Color body = new(0.2f, 0.4f, 0.25f);
            // Every omnibus part is local to the group. Only the bevelled body is solid.
            Shapes.Bevel("Body", omni, new(0f, 1.8f, 0f), new(2.2f, 2f, 5f), 0.12f, _palette.Get(body), solid: true);
            Shapes.Visual(PrimitiveType.Cube, "RoofSeat", omni, new Vector3(0, 3.1f, 0), new Vector3(0.4f, 0.6f, 4.4f), _palette.Get(Timber));
            for (int s = -1; s <= 1; s += 2)
            {
                // The windows sit at x ±1.12, just outside the body's half-width of 1.1.
                Shapes.Visual(PrimitiveType.Cube, "Windows", omni, new Vector3(s * 1.12f, SmallBayStep, 0), new Vector3(0.04f, 0.7f, 4f), _palette.Get(new(0.85f, 0.9f, 0.85f)));
            }
            for (int s = -1; s <= 1; s += 2)
            {
                for (int e = -1; e <= 1; e += 2)
                {
                    // s and e give four wheels at (±1.15, ±1.8), each turned 90 degrees about z so
                    // its axle runs along x.
                    Shapes.Visual(PrimitiveType.Cylinder, "Wheel", omni, new Vector3(s * 1.15f, 0.7f, e * 1.8f), new Vector3(1.4f, 0.06f, 1.4f), _palette.Get(new(0.55f, 0.15f, RailGradient)), Quaternion.Euler(0, 0, 90));
                }
            }
            for (int p = -1; p <= 1; p += 2)
            {
                // The two horses stand side by side at x PitchLength ± 0.8, at z 19.5, both with
                // yaw 0.
                _vehicles.Horse(theme, new(PitchLength + p * 0.8f, 0, 19.5f), 0, new(0.4f, 0.26f, 0.15f), new(0.15f, RailGradient, 0.08f));
            }
            EraSign(theme, new(CoastMargin, 0, SecretClearOfBoats), 90f, "era.london_1868.omnibus", new(0.65f, 0.12f, RailGradient), Ivory);
            // A row of brick houses, and gas lamps along the road.
            for (int i = 0; i < 6; i++)
            {
                // The six houses line up at x -6, with z at -2 + i × SecretClearOfBoats, all
                // turned 90 degrees.
                EraHouse(theme, new(-6f, 0, -2 + i * SecretClearOfBoats), new(CoastMargin, 10, 8), 90f, Brick, Slate, 3);
            }
            // The lamps run along x PlatformLength from z -40, stepping SecretClearOfBoats, and
            // stop at the last step that is not past 60.
            for (float z = -40; z <= 60; z += SecretClearOfBoats)
            {
                EraLamp(theme, new(PlatformLength, 0, z));
            }
            // The broom lies on its side, turned 90 degrees about z, and is passed to IslandProp
            // tagged "prop.broom".
            IslandProp(Shapes.Solid(PrimitiveType.Cylinder, "Broom", theme, new(10, RailGradient, -24), new(0.08f, 0.8f, 0.08f), _palette.Get(Timber), Quaternion.Euler(0, 0, 90)), 0.8f, 0f, "prop.broom");
        }
    }
}
