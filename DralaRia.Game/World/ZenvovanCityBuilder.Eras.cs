/*
 * Lays out the scenery of three era islands: a prehistoric camp with a painted cave, an Egyptian
 * pyramid plateau by a reed-lined channel, and a Greek sprint track with an ash altar and tent
 * village. Each world method places everything in the theme transform's local space, measured from
 * a few anchor points such as the camp, the pyramid site or the track centre. The shared era
 * helpers build blocks, cones, fires, fields and trees, and the shared palette turns each colour
 * into a material. Groups of static pieces are handed to Batching.Combine once their parts are
 * built. Papyrus draws from a seeded System.Random, so a given seed gives the same reed layout on
 * each build.
 */
using System;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        #region Era builders — each era an island across the bay with its own landmark

        // A thin prop helper so era decoration reads top to bottom like the scenery.
        private void EraProp(Transform parent, PrimitiveType type, Vector3 position,
            Vector3 scale, Color colour, float mass, string id)
        {
            // Builds the shape with Shapes.Solid, passing no rotation, then hands it to IslandProp
            // with the caller's mass and id and a fixed 0.05.
            IslandProp(Shapes.Solid(type, "Prop", parent, position, scale,
                _palette.Get(colour), null), mass, 0.05f, id);
        }

        /// <summary>
        /// Everything here is placed relative to the camp point or to fixed offsets in the theme's
        /// local space, so moving the theme moves the whole settlement.
        /// </summary>
        private void PrehistoryWorld(Transform theme)
        {
            // The camp's fire, near the head of the island.
            Vector3 camp = new Vector3(0f, 0f, 8f);
            EraFire(theme, camp);

            // A ring of hide huts round the fire.
            for (int i = 0; i < 7; i++)
            {
                // The step of about 51.67° is wider than 360/7, so the seven huts span only 310°:
                // i=0 sits at 205° and i=6 at 515° (155°), leaving a 50° opening centred on 180°,
                // the -z side of the fire.
                float bearing = 205f + i * 51.666668f;
                // Rotating the forward vector (0,0,17) about the vertical axis by the bearing puts
                // each hut 17 units out from the fire.
                Vector3 at = camp + Quaternion.Euler(0f, bearing, 0f) * new Vector3(0f, 0f, 17f);
                // Sizes cycle 3, 3.4, 3.8, and bearing + 180 is the reverse of the outward
                // bearing, pointing each hut back along its radius towards the fire.
                EraHut(theme, at, 3f + (i % 3) * 0.4f, bearing + 180f, Mud, Thatch);
            }

            // Clay pots and a grinding stone by the fire.
            for (int i = 0; i < 6; i++)
            {
                // Six pots run from x -6 to -1.5 in 0.9 steps, with z alternating between -9 and
                // -8.4 so the row is not a straight line.
                EraProp(theme, PrimitiveType.Sphere, camp + new Vector3(-6f + i * 0.9f, 0.4f, -9f + (i % 2) * 0.6f),
                    new Vector3(0.6f, 0.8f, 0.6f), new Color(0.72f, 0.45f, 0.30f), 3f, "prop.clay_pot");
            }
            EraBlock(theme, "Quern", camp + new Vector3(7f, 0f, -8f), new Vector3(1.4f, 0.35f, 0.8f),
                new Color(0.55f, 0.53f, 0.50f), 0f, true);
            // Same offset as the quern, raised to 0.6, so the loose stone rests on top of the
            // quern block.
            EraProp(theme, PrimitiveType.Sphere, camp + new Vector3(7f, 0.6f, -8f),
                new Vector3(0.5f, 0.35f, 0.4f), new Color(0.62f, 0.6f, 0.56f), 4f, "prop.grinding_stone");
            for (int i = 0; i < 6; i++)
            {
                // Integer i / 3 stacks two layers of three logs (y 0.15 and 0.45), and i % 3
                // spaces each layer 0.32 apart in z. The 90° roll about z lays each cylinder on
                // its side, along x.
                Shapes.Solid(PrimitiveType.Cylinder, "Firewood", theme,
                    camp + new Vector3(-9f, 0.15f + (i / 3) * 0.3f, 4f + (i % 3) * 0.32f),
                    new Vector3(0.3f, 0.9f, 0.3f), _palette.Get(Timber), Quaternion.Euler(0f, 0f, 90f));
            }

            // Fields on the grass flank.
            EraField(theme, new Vector3(-36f, 0f, -12f), new Vector2(9f, 12f), Wheat, 0.9f);
            EraField(theme, new Vector3(-36f, 0f, 18f), new Vector2(9f, 12f), new Color(0.6f, 0.75f, 0.30f), 0.5f);
            EraField(theme, new Vector3(-58f, 0f, 3f), new Vector2(7f, 26f), Wheat, 0.9f);

            // Animals in a small pen beside the fields.
            Vector3 pen = new Vector3(42f, 0f, 14f);
            EraFence(theme, pen, new Vector2(11f, 9f), Timber);
            // Five animals spaced 3 apart from x -6 to 6 inside the pen, with headings 0, 70, 140,
            // 210 and 280 degrees.
            string[] beasts = { "pets.cow", "pets.cow", "pets.pig", "pets.hog", "pets.chick" };
            for (int i = 0; i < beasts.Length; i++)
            {
                // The pen centre is converted to world space with TransformPoint and passed with
                // the theme's world yaw, because the spawn point is in theme-local space. The 9 by
                // 7 area is smaller than the 11 by 9 fence.
                IslandAnimal(theme, beasts[i], pen + new Vector3(-6f + i * 3f, 0f, 2f),
                    i * 70f, theme.TransformPoint(pen), new Vector2(9f, 7f),
                    theme.eulerAngles.y, 0.7f);
            }

            // The painted cave behind the settlement: the back wall is a real cliff face.
            PaintedCave(theme, new Vector3(0f, 0f, 92f));

            // A landing and the dugout canoe moored at its end.
            Landing(theme, new Vector3(24f, 0f, -44f), 6f, Timber);
            // The landing's deck runs from its shore point out by its length, so 24 + 6 ends it at
            // x 30; the dugout sits 1.2 beyond that end.
            _vehicles.Boat(theme, VehicleBuilder.BoatKind.Dugout, new Vector3(31.2f, 0f, -44f),
                180f, EraWaterSurface, new Vector3(1.6f, 1f, 0f));

            // Forest on both flanks, pines behind.
            EraTrees(theme, "trees", 16, new Vector3(-92f, 0f, 0f), new Vector2(18f, 95f), 501, 0f);
            EraTrees(theme, "trees", 16, new Vector3(88f, 0f, -20f), new Vector2(22f, 75f), 503, 0f);
            EraTrees(theme, "pines", 18, new Vector3(70f, 0f, 72f), new Vector2(30f, 28f), 502, 0f);
        }

        /// <summary>
        /// Builds the cliff and cave under one group placed at the mouth, so every offset below is
        /// measured from the mouth.
        /// </summary>
        private void PaintedCave(Transform theme, Vector3 mouth)
        {
            Transform cliff = Shapes.Group("Cliff", theme, mouth).transform;

            // The rock face: flanking ridges either side of the mouth.
            Color rock = new Color(0.6f, 0.56f, 0.5f);
            Color shadow = new Color(0.32f, 0.28f, 0.26f);
            // The two faces sit at x ±20 and are 34 wide, so their inner edges stop at ±3, leaving
            // a 6-unit opening. The lintel below is 8 wide and overlaps each face by 1.
            EraBlock(cliff, "FaceWest", new Vector3(-20f, 0f, 6f), new Vector3(34f, 14f, 12f), rock, 4f);
            EraBlock(cliff, "FaceEast", new Vector3(20f, 0f, 6f), new Vector3(34f, 12f, 12f), rock, -6f);
            EraBlock(cliff, "Lintel", new Vector3(0f, 4.2f, 4f), new Vector3(8f, 9f, 8f), rock);
            EraCone(cliff, "Hill", new Vector3(0f, 0f, 34f), 30f, 22f,
                Color.Lerp(rock, new Color(0.35f, 0.50f, 0.30f), 0.5f), 7);

            // The cave itself, carved behind the mouth. Back wall is the rock back face.
            Transform cave = Shapes.Group("Cave", cliff, Vector3.zero).transform;
            // With the walls centred on x ±3 and 1.2 thick, their inner faces stand at ±2.4, which
            // fixes where the murals go.
            for (int side = -1; side <= 1; side += 2)
            {
                EraBlock(cave, "Wall", new Vector3(side * 3f, 0f, 9f), new Vector3(1.2f, 4.4f, 18f), shadow);
            }
            EraBlock(cave, "Roof", new Vector3(0f, 4.2f, 9f), new Vector3(7.4f, 1.2f, 18f), shadow);
            // Centred at z 18.6 and 1.2 deep, the back block's inner face is at z 18.0, where the
            // hand stencils are placed.
            EraBlock(cave, "Back", new Vector3(0f, 0f, 18.6f), new Vector3(7.4f, 4.4f, 1.2f), shadow);
            // A sand floor all the way in.
            Shapes.Visual(PrimitiveType.Cube, "Floor", cave, new Vector3(0f, 0.02f, 9f),
                new Vector3(5f, 0.04f, 18f), _palette.Get(new Color(0.4f, 0.34f, 0.3f)));
            // Runs after the walls, roof, back and floor exist, and before the murals, hands,
            // torch light and fire are added under the same group.
            Batching.Combine(cave.gameObject);

            // The painted wall: red-ochre bison down each side, hand stencils at the back,
            // lit by a torch and a low fire.
            Material ochre = _palette.Get(new Color(0.75f, 0.28f, 0.16f));
            Material mark = _palette.Get(new Color(0.12f, 0.1f, 0.1f));
            for (int side = -1; side <= 1; side += 2)
            {
                for (int i = 0; i < 2; i++)
                {
                    // Two bison per side: the first at height 2.1 and z 7, the second at 2.5 and z
                    // 13. x = ±2.38 puts them 0.02 in front of the inner wall faces at ±2.4.
                    Vector3 beast = new Vector3(side * 2.38f, 2.1f + i * 0.4f, 7f + i * 6f);
                    // A yaw of ±90° turns each flat shape's thin local z axis onto world x, so it
                    // lies flat against its side wall. A local z of -0.01 then points back into
                    // the cave on both sides, so the hump, head, horn and legs show in front of
                    // the body.
                    Quaternion facing = Quaternion.Euler(0f, side * 90f, 0f);
                    Transform mural = Shapes.Group("Bison", cave, beast, facing).transform;
                    Shapes.Visual(PrimitiveType.Sphere, "Body", mural, Vector3.zero,
                        new Vector3(1.6f, 0.8f, 0.05f), ochre);
                    Shapes.Visual(PrimitiveType.Sphere, "Hump", mural, new Vector3(0.45f, 0.3f, -0.01f),
                        new Vector3(0.8f, 0.6f, 0.05f), mark);
                    Shapes.Visual(PrimitiveType.Sphere, "Head", mural, new Vector3(0.95f, 0f, -0.01f),
                        new Vector3(0.45f, 0.4f, 0.05f), mark);
                    Shapes.Visual(PrimitiveType.Cube, "Horn", mural, new Vector3(1.05f, 0.25f, -0.01f),
                        new Vector3(0.08f, 0.3f, 0.04f), mark, Quaternion.Euler(0f, 0f, -30f));
                    // Four legs from local x -0.55 to 0.53, 0.36 apart.
                    for (int leg = 0; leg < 4; leg++)
                    {
                        Shapes.Visual(PrimitiveType.Cube, "Leg", mural,
                            new Vector3(-0.55f + leg * 0.36f, -0.5f, -0.01f),
                            new Vector3(0.1f, 0.45f, 0.04f), mark);
                    }
                }
            }
            // Seven stencils from x -1.5 to 1.5, at heights cycling 1.4, 1.75 and 2.1. z 17.97 is
            // 0.03 in front of the back wall's inner face. The 180° yaw turns them to face into
            // the cave, and odd ones tilt 12°.
            for (int i = 0; i < 7; i++)
            {
                Transform hand = Shapes.Group("Hand", cave,
                    new Vector3(-1.5f + i * 0.5f, 1.4f + (i % 3) * 0.35f, 17.97f),
                    Quaternion.Euler(0f, 180f, (i % 2) * 12f)).transform;
                Shapes.Visual(PrimitiveType.Sphere, "Palm", hand, Vector3.zero,
                    new Vector3(0.22f, 0.25f, 0.03f), ochre);
                // Four fingers from local x -0.08 to 0.085 above the palm, with the thumb angled
                // off to one side.
                for (int f = 0; f < 4; f++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Finger", hand,
                        new Vector3(-0.08f + f * 0.055f, 0.2f, 0f),
                        new Vector3(0.04f, 0.16f, 0.02f), ochre);
                }
                Shapes.Visual(PrimitiveType.Cube, "Thumb", hand, new Vector3(0.14f, 0.02f, 0f),
                    new Vector3(0.04f, 0.13f, 0.02f), ochre, Quaternion.Euler(0f, 0f, -50f));
            }
            var light = new GameObject("TorchLight").AddComponent<Light>();
            // Passing false keeps the local transform, and the local position is set right after,
            // so the light ends up 3 high at z 12 inside the cave.
            light.transform.SetParent(cave, false);
            light.transform.localPosition = new Vector3(0f, 3f, 12f);
            light.type = LightType.Point;
            light.color = new Color(1f, 0.65f, 0.35f);
            light.range = 12f;
            light.intensity = 1.8f;
            // The fire sits at the same z 12 as the torch light, directly below it.
            EraFire(cave, new Vector3(0f, 0f, 12f));
        }

        private void EgyptWorld(Transform theme)
        {
            // The Giza plateau: the great pyramid and three queens' pyramids.
            Vector3 site = new Vector3(-38f, 0f, 52f);
            // 70/√2 ≈ 49.5 is the centre-to-corner distance of a square 70 across, and 35 is its
            // half-width. So height = 35·tan 51.8° ≈ 44.5 makes each face rise at 51.8°.
            const float angle = 51.8f * Mathf.Deg2Rad;
            float side = 70f / Mathf.Sqrt(2f);
            float height = 35f * Mathf.Tan(angle);
            // Four sides rotated 45° set the square's edges square to the axes. The capstone below
            // starts 2.5 under the apex. By similar triangles its size is side·2.5/height ≈ 2.78,
            // enlarged by 1.06 to about 2.95 across and 2.65 tall, so it covers the tip.
            EraCone(theme, "GreatPyramid", site, side, height, Limestone, 4, true, 45f);
            // A gold capstone.
            EraCone(theme, "Capstone", site + Vector3.up * (height - 2.5f),
                side * 2.5f / height * 1.06f, 2.5f * 1.06f,
                new Color(1f, 0.82f, 0.30f), 4, false, 45f);
            // x +41 lies 6 beyond the pyramid's 35 half-width, so the 8-wide temple spans 37 to 45
            // and stands clear of the base.
            EraBlock(theme, "Temple", site + new Vector3(41f, 0f, 0f), new Vector3(8f, 4f, 14f), Limestone);
            for (int i = 0; i < 3; i++)
            {
                // Three small pyramids at z -22, -6 and 10, with size 10/√2·1.4 ≈ 9.9 and height
                // 9.
                EraCone(theme, "QueenPyramid", site + new Vector3(53f, 0f, -22f + i * 16f),
                    10f / Mathf.Sqrt(2f) * 1.4f, 9f, Color.Lerp(Limestone, Color.white, 0.1f), 4, true, 45f);
            }

            // A wooden sledge with a stone block beside the settlement.
            Vector3 stoneYard = new Vector3(-4f, 0f, -4f);
            // The sledge group is yawed -40°, so the runners, block, ropes and wet sand below all
            // turn together.
            Transform sledge = Shapes.Group("Sledge", theme, stoneYard, Quaternion.Euler(0f, -40f, 0f)).transform;
            for (int side2 = -1; side2 <= 1; side2 += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "Runner", sledge, new Vector3(side2 * 0.8f, 0.15f, 0f),
                    new Vector3(0.25f, 0.3f, 3.4f), _palette.Get(Timber));
            }
            EraBlock(sledge, "Block", new Vector3(0f, 0.3f, 0f), new Vector3(2f, 1.4f, 2.4f), Limestone);
            for (int side2 = -1; side2 <= 1; side2 += 2)
            {
                // Centred at z 4.5 and 6 long, each rope runs from 1.5 to 7.5 ahead of the sledge.
                Shapes.Visual(PrimitiveType.Cube, "Rope", sledge, new Vector3(side2 * 0.6f, 0.4f, 4.5f),
                    new Vector3(0.06f, 0.06f, 6f), _palette.Get(new Color(0.75f, 0.65f, 0.45f)));
            }
            // The wet sand the sledge came from.
            Shapes.Visual(PrimitiveType.Cube, "WetSand", sledge, new Vector3(0f, 0.01f, 3.2f),
                new Vector3(2.6f, 0.02f, 3f), _palette.Get(new Color(0.7f, 0.56f, 0.36f)));
            for (int i = 0; i < 3; i++)
            {
                EraProp(theme, PrimitiveType.Sphere, stoneYard + new Vector3(3f + i * 0.8f, 0.35f, -2f),
                    new Vector3(0.5f, 0.7f, 0.5f), new Color(0.80f, 0.50f, 0.32f), 3f, "prop.water_jar");
            }

            // Brick houses in rows: one combined mesh, real colliders.
            Transform village = Shapes.Group("Village", theme).transform;
            // Three rows of four houses: x from 10 to 29.5 in 6.5 steps and z at -48, -36 and -24.
            // Height alternates between 3 and 3.6, and the colour blend cycles through 0.35, 0.45
            // and 0.55.
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    Vector3 at = new Vector3(10f + col * 6.5f, 0f, (-48f + row * 12f));
                    Vector3 size = new Vector3(5f, 3f + ((col + row) % 2) * 0.6f, 6f);
                    EraBlock(village, "House", at, size,
                        Color.Lerp(Mud, Limestone, 0.35f + 0.1f * ((row + col) % 3)));
                    // Door and window sit 0.02 outside each house's -x face so they show in front
                    // of the wall rather than inside it.
                    Shapes.Visual(PrimitiveType.Cube, "Door", village,
                        at + new Vector3(-size.x / 2f - 0.02f, 0.9f, 0f), new Vector3(0.05f, 1.8f, 1f), _palette.Get(GreyboxPalette.Dark));
                    Shapes.Visual(PrimitiveType.Cube, "Window", village,
                        at + new Vector3(-size.x / 2f - 0.02f, 2.3f, 1.8f), new Vector3(0.05f, 0.5f, 0.7f), _palette.Get(GreyboxPalette.Dark));
                }
            }
            Batching.Combine(village.gameObject);

            // Fields along the Nile.
            EraField(theme, new Vector3(28f, 0f, 22f), new Vector2(6f, 10f), Wheat, 0.8f);
            EraField(theme, new Vector3(28f, 0f, 52f), new Vector2(6f, 12f), new Color(0.45f, 0.62f, 0.85f), 0.6f);
            EraField(theme, new Vector3(28f, 0f, 84f), new Vector2(6f, 12f), Wheat, 0.8f);

            // The papyrus banks, plus two papyrus rafts in the open channel.
            Papyrus(theme, 36.2f, 1f, 701, 5f);
            // The bed above runs at x 36.2 and this one at 63.8, leaving about 27.6 of open
            // channel. Only the first bed gets a gap, at z 5, the same z as the landing.
            Papyrus(theme, 63.8f, -1f, 702);
            PapyrusBoat(theme, new Vector3(50f, 0f, -40f), 0f);
            PapyrusBoat(theme, new Vector3(52f, 0f, 50f), 80f);

            // The landing for the crossing, and its boat at the jetty.
            Landing(theme, new Vector3(34f, 0f, 5f), 7.5f, Timber);
            // The landing runs from x 34 to 41.5, and the boat sits 1 beyond its end.
            _vehicles.Boat(theme, VehicleBuilder.BoatKind.Papyrus, new Vector3(42.5f, 0f, 5f),
                180f, EraWaterSurface, new Vector3(1.6f, 1f, 0f));

            // Palm groves either bank of the Nile.
            EraTrees(theme, "palms", 18, new Vector3(70f, 0f, 0f), new Vector2(4f, 105f), 703, 0f);
            EraTrees(theme, "palms", 14, new Vector3(94f, 0f, 0f), new Vector2(14f, 100f), 704, 0f);
            EraTrees(theme, "palms", 6, new Vector3(18f, 0f, -80f), new Vector2(12f, 8f), 705, 0f);
        }

        /// <summary>
        /// Lines a riverbank at x with reed stems every 1.6 along z from -115 to 115. towardsLand
        /// sets which way the stems scatter off the line. With the default NaN gap, Mathf.Abs(z -
        /// gap) is NaN and the comparison is false, so nothing is left out.
        /// </summary>
        private void Papyrus(Transform theme, float x, float towardsLand, int seed, float gap = float.NaN)
        {
            Transform bed = Shapes.Group("Papyrus", theme).transform;
            System.Random random = new System.Random(seed);
            Material stem = _palette.Get(new Color(0.35f, 0.62f, 0.30f));
            Material tuft = _palette.Get(new Color(0.55f, 0.75f, 0.30f));
            // NextDouble is drawn for the skip test before the gap test, so each slot consumes one
            // value even inside the gap. Slots with z within 2.5 of the gap, such as z 2.5 to 7.5
            // for a gap of 5, stay empty.
            for (float z = -115f; z < 115f; z += 1.6f)
            {
                // 1 in 4 stems skipped so the edge is ragged, and none in the gap.
                if (random.NextDouble() < 0.25f || Mathf.Abs(z - gap) < 2.5f)
                {
                    continue;
                }
                // Each stem moves up to 1.5 in x against towardsLand (for 36.2 and +1, between
                // 34.7 and 36.2) and up to 1 forward in z.
                Vector3 at = new Vector3(x - towardsLand * (float)random.NextDouble() * 1.5f, 0f,
                    z + (float)random.NextDouble());
                // Heights run from 1.6 to 2.8.
                float height = 1.6f + (float)random.NextDouble() * 1.2f;
                // A Unity cylinder is 2 units tall, so a y scale of height/2 gives the full
                // height. Centring at height/2 - 0.5 sinks the base 0.5 below the group, and the
                // tuft sits 0.1 above the top.
                Shapes.Visual(PrimitiveType.Cylinder, "Stem", bed, at + Vector3.up * (height / 2f - 0.5f),
                    new Vector3(0.08f, height / 2f, 0.08f), stem);
                Shapes.Visual(PrimitiveType.Sphere, "Tuft", bed, at + Vector3.up * (height - 0.4f),
                    new Vector3(0.6f, 0.35f, 0.6f), tuft);
            }
            Batching.Combine(bed.gameObject);
        }

        private void Landing(Transform theme, Vector3 shore, float length, Color wood)
        {
            // The deck starts at the shore point and extends along local +x by length, centred at
            // length/2, 2.4 wide, with its top at y 0.3.
            Transform pier = Shapes.Group("Landing", theme, shore).transform;
            Shapes.Solid(PrimitiveType.Cube, "Deck", pier, new Vector3(length / 2f, 0.2f, 0f),
                new Vector3(length, 0.2f, 2.4f), _palette.Get(wood));
            for (float x = 0.6f; x < length; x += 0.6f)
            {
                // Each plank line is 0.01 thick, centred at 0.305, so it lies on the deck's 0.3
                // top. Lines fall every 0.6 while x is below length.
                Shapes.Visual(PrimitiveType.Cube, "Plank", pier, new Vector3(x, 0.305f, 0f),
                    new Vector3(0.04f, 0.01f, 2.4f), _palette.Get(Color.Lerp(wood, Color.black, 0.3f)));
            }
            for (int side = -1; side <= 1; side += 2)
            {
                // Two posts at the outer end, 0.3 in from the tip at z ±1.05, inside the deck's
                // 1.2 half-width. A 0.9 scale on the 2-unit cylinder, centred at -0.3, spans y
                // -1.2 to 0.6.
                Shapes.Solid(PrimitiveType.Cylinder, "Post", pier, new Vector3(length - 0.3f, -0.3f, side * 1.05f),
                    new Vector3(0.22f, 0.9f, 0.22f), _palette.Get(Color.Lerp(wood, Color.black, 0.2f)));
            }
            Batching.Combine(pier.gameObject);
        }

        private void PapyrusBoat(Transform theme, Vector3 position, float yaw)
        {
            // A coiled papyrus raft; slack water only, so no collider.
            Transform boat = Shapes.Group("PapyrusBoat", theme, position + Vector3.up * -0.15f,
                Quaternion.Euler(0f, yaw, 0f)).transform;
            Material reeds = _palette.Get(new Color(0.85f, 0.72f, 0.40f));
            // The capsule's long axis is y, so scale 3.4 makes the hull 6.8 long, and the 90°
            // pitch lays it along z. The curls at z ±3.2 sit near its ends, pitched ±35° outward.
            Shapes.Visual(PrimitiveType.Capsule, "Hull", boat, Vector3.zero,
                new Vector3(1.4f, 3.4f, 0.8f), reeds, Quaternion.Euler(90f, 0f, 0f));
            // Upturned bow and stern of a traditional coil.
            for (int end = -1; end <= 1; end += 2)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Curl", boat, new Vector3(0f, 0.7f, end * 3.2f),
                    new Vector3(0.45f, 0.6f, 0.45f), reeds, Quaternion.Euler(end * 35f, 0f, 0f));
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Pole", boat, new Vector3(0.3f, 1.4f, -1f),
                new Vector3(0.06f, 1.6f, 0.06f), _palette.Get(Timber), Quaternion.Euler(0f, 0f, 15f));
            // The rotation rate is zeroed and only the bob fields are set, 0.06 at speed 1.1, so
            // the raft's motion comes from those two values.
            var spinner = boat.gameObject.AddComponent<Spinner>();
            spinner.degreesPerSecond = Vector3.zero;
            spinner.bobAmplitude = 0.06f;
            spinner.bobSpeed = 1.1f;
        }

        private void GreeceWorld(Transform theme)
        {
            // Olympia: the sprint track between its banks, the judges' stand at the
            // end of the track, the ash altar and a tent village.
            Vector3 track = new Vector3(-48f, 0f, 30f);

            // The sprint track itself: a hard-packed strip with grass banks either side.
            Shapes.Visual(PrimitiveType.Cube, "Track", theme, track + new Vector3(0f, 0.01f, 0f),
                new Vector3(12f, 0.02f, 130f), _palette.Get(new Color(0.78f, 0.62f, 0.42f)));
            // Banks centred at x ±11 and 8 wide span 7 to 15 either side, leaving 1 of ground
            // between each bank and the 12-wide track.
            for (int side = -1; side <= 1; side += 2)
            {
                EraBlock(theme, "Bank", track + new Vector3(side * 11f, 0f, 0f),
                    new Vector3(8f, 2.4f, 130f), new Color(0.55f, 0.62f, 0.36f));
            }

            // Starting lines and lane posts across both ends of the track.
            for (int end = -1; end <= 1; end += 2)
            {
                // Lines at z ±61 sit 4 inside the ends of the 130-long track. The lane posts below
                // run from x -5 to 5, 2.5 apart.
                Vector3 line = track + new Vector3(0f, 0f, end * 61f);
                Shapes.Visual(PrimitiveType.Cube, "StartLine", theme, line + Vector3.up * 0.03f,
                    new Vector3(12f, 0.04f, 0.6f), _palette.Get(Marble));
                for (int post = 0; post < 5; post++)
                {
                    Shapes.Solid(PrimitiveType.Cube, "LanePost", theme,
                        line + new Vector3(-5f + post * 2.5f, 0.6f, 0f),
                        new Vector3(0.2f, 1.2f, 0.2f), _palette.Get(Marble));
                }
            }

            // The judges' stand at the end of the track.
            Transform stand = Shapes.Group("JudgesStand", theme, track + new Vector3(10f, 2.4f, 52f)).transform;
            Shapes.Bevel("Floor", stand, new Vector3(0f, 0.2f, 0f), new Vector3(5f, 0.4f, 4f),
                0.05f, _palette.Get(Timber));
            for (int x = -1; x <= 1; x += 2)
            {
                for (int z = -1; z <= 1; z += 2)
                {
                    // Post cylinders centred at 1.6 with scale 1.2 span y 0.4 to 2.8, from the
                    // floor's 0.4 top up to the 0.2-thick awning centred at 2.9.
                    Shapes.Solid(PrimitiveType.Cylinder, "Post", stand, new Vector3(x * 2.2f, 1.6f, z * 1.7f),
                        new Vector3(0.2f, 1.2f, 0.2f), _palette.Get(Timber));
                }
            }
            Shapes.Bevel("Awning", stand, new Vector3(0f, 2.9f, 0f), new Vector3(5.6f, 0.2f, 4.6f),
                0.05f, _palette.Get(new Color(0.85f, 0.25f, 0.20f)), false);

            // The ash altar: a white plinth and an ash cone crowned with flame and smoke.
            Vector3 flame = new Vector3(14f, 0f, 36f);
            // Scale 0.6 on the 2-unit cylinder, centred at 0.6, spans 0 to 1.2. The ash cone is
            // placed at 1.2, on the plinth's top.
            Shapes.Solid(PrimitiveType.Cylinder, "AltarBase", theme, flame + Vector3.up * 0.6f,
                new Vector3(9f, 0.6f, 9f), _palette.Get(new Color(0.75f, 0.72f, 0.65f)));
            EraCone(theme, "Ash", flame + Vector3.up * 1.2f, 3.6f, 4f, new Color(0.62f, 0.60f, 0.58f), 8);
            EraFire(theme, flame + Vector3.up * 4.4f);
            var smoke = Shapes.Group("Smoke", theme, flame + Vector3.up * 5f).AddComponent<SmokePuffs>();
            smoke.Init(6, 10f, 1.8f, 1f, _palette.Get(new Color(0.8f, 0.8f, 0.82f)));

            // Sacred olive trees around the altar, each swaying gently.
            for (int i = 0; i < 10; i++)
            {
                // Ten trees 36° apart starting at 18°, at radii alternating between 16 and 22 from
                // the altar.
                Vector3 at = flame + Quaternion.Euler(0f, i * 36f + 18f, 0f)
                    * new Vector3(0f, 0f, 16f + (i % 2) * 6f);
                // With _art null, piece is null and no tree is spawned. Pick receives seeds 3, 10,
                // ... 66.
                string piece = _art?.Pick("trees", i * 7 + 3);
                ArtPiece tree = piece != null ? _art.Spawn(piece, theme, at, i * 40f, ArtCollision.Tree, 0.75f) : null;
                if (tree != null)
                {
                    // Only trees that actually spawned are registered with the wind.
                    _wind.Add(tree.Visual, 1.4f, 1.1f);
                }
            }

            // The athletes' tent village, back towards the river.
            Color[] drapes = { new Color(0.95f, 0.92f, 0.85f), new Color(0.85f, 0.3f, 0.25f), new Color(0.3f, 0.5f, 0.8f) };
            for (int i = 0; i < 6; i++)
            {
                // Two rows of three tents: x 18, 30 and 42, at z -30 and -16.
                Vector3 at = new Vector3(18f + (i % 3) * 12f, 0f, -30f + (i / 3) * 14f);
                Transform tent = Shapes.Group("Tent", theme, at, Quaternion.Euler(0f, 90f, 0f)).transform;
                Material cloth = _palette.Get(drapes[i % drapes.Length]);
                for (int side = -1; side <= 1; side += 2)
                {
                    // Each cloth panel leans 30° towards the other, so the pair forms a ridge
                    // shape under the pole. The pole's 2.1 scale on a 2-unit cylinder gives 4.2 of
                    // length, matching the 4-long cloth.
                    Shapes.Solid(PrimitiveType.Cube, "Cloth", tent, new Vector3(side * 1.3f, 1.25f, 0f),
                        new Vector3(0.08f, 3f, 4f), cloth, Quaternion.Euler(0f, 0f, side * -30f));
                }
                Shapes.Visual(PrimitiveType.Cylinder, "Ridge", tent, new Vector3(0f, 2.55f, 0f),
                    new Vector3(0.12f, 2.1f, 0.12f), _palette.Get(Timber), Quaternion.Euler(90f, 0f, 0f));
                // Tents 0, 2 and 4 get a stall, placed 4 to theme-local -x of the tent. It is
                // parented to the theme rather than the tent, so the tent's 90° turn does not
                // apply. The amphorae at y 1.25 sit on the 1-high stall.
                if (i % 2 == 0)
                {
                    EraBlock(theme, "Stall", at + new Vector3(-4f, 0f, 0f), new Vector3(1f, 1f, 3f), Timber);
                    // Amphorae props on stalls.
                    for (int pot = 0; pot < 3; pot++)
                    {
                        EraProp(theme, PrimitiveType.Sphere, at + new Vector3(-4f, 1.25f, -0.9f + pot * 0.9f),
                            new Vector3(0.45f, 0.6f, 0.45f), new Color(0.75f, 0.42f, 0.25f), 2f, "prop.amphora");
                    }
                }
            }

            // Trees filling out the approach.
            EraTrees(theme, "trees", 22, new Vector3(80f, 0f, 20f), new Vector2(25f, 85f), 801, 0f);
            EraTrees(theme, "trees", 10, new Vector3(5f, 0f, 102f), new Vector2(35f, 8f), 802, 0f);
        }
        #endregion
    }
}
