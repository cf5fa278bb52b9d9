/*
 * Dresses three island themes (glacier, volcano, jungle) with greybox geometry, plus a penguin
 * helper used by the glacier theme. Each builder places fixed set pieces at island.At positions
 * given by an angle and a fraction. Areas are claimed with island.Take, and the random scatter
 * loops test island.IsFree first and skip any spot that fails. Static groups are merged with
 * Batching.Combine once filled, while animated pieces get Spinner or other components and stay
 * separate. The order of placement decides what avoids what, so reordering sections changes the
 * layouts.
 */
using DralaRia.Game.PhysicsTools;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        private void GlacierIsland(BuiltIsland island, Transform theme)
        {
            // Seeding from the island data makes the layout repeatable for a seed, but every rng
            // call draws from one shared sequence, so adding or removing a draw anywhere shifts
            // every later random choice.
            System.Random rng = new System.Random(island.Data.Seed);
            Color[] tones =
            {
                new Color(0.72f, 0.88f, 0.98f), new Color(0.6f, 0.82f, 0.96f),
                new Color(0.85f, 0.94f, 1f)
            };

            // Сераки — блоки разной высоты и наклона, но не на линии ледяной горки.
            Transform seracs = Shapes.Group("Seracs", theme).transform;
            // Sixteen attempts, not sixteen seracs: rejected spots are skipped, not retried.
            for (int i = 0; i < 16; i++)
            {
                // The first argument is drawn over 0–360 and the fraction over 0.12–0.62.
                Vector3 at = island.At((float)rng.NextDouble() * 360f, 0.12f + 0.5f * (float)rng.NextDouble());
                // The slide's corridor is only reserved further down, so this angle test is what
                // keeps seracs off it: spots within 25° of the slide's 200° heading are rejected.
                if (!island.IsFree(at, 2.5f) || Vector3.Angle(Flat(at - island.Centre), island.Towards(200f)) < 25f)
                {
                    continue;
                }

                // Heights span 2.5–6.5; the centre is raised by height/2 − 0.4, so each block
                // sinks 0.4 into the ground, e.g. height 4 gives centre 1.6 above ground.
                float height = 2.5f + 4f * (float)rng.NextDouble();
                Vector3 size = new Vector3(1.5f + 1.5f * (float)rng.NextDouble(), height,
                    1.4f + 1.4f * (float)rng.NextDouble());
                // rng.Next(-8, 8) yields −8 to 7, giving a slight random tilt; tones cycle by
                // index, not randomly.
                Shapes.Bevel("Serac", seracs, OnGround(at) + Vector3.up * (height / 2f - 0.4f), size,
                    0.25f, _palette.Get(tones[i % tones.Length]), true,
                    Quaternion.Euler(rng.Next(-8, 8), rng.Next(360), rng.Next(-8, 8)));
                island.Take(at, 2f);
            }

            // Combining runs only after the loop, once every serac exists under the group.
            Batching.Combine(seracs.gameObject);

            // Ледяная горка: скользкая поверхность от центра острова к краю.
            Vector3 rooftop = OnGround(island.At(200f, 0.1f)) + Vector3.up * 0.15f;
            // The slide runs along the 200° heading from fraction 0.1 to 0.72, both ends lifted
            // 0.15 above ground.
            Vector3 bottom = OnGround(island.At(200f, 0.72f)) + Vector3.up * 0.15f;
            Vector3 down = bottom - rooftop;
            // Length is down.magnitude + 1, overhanging each end by 0.5; LookRotation on the full
            // 3D direction tilts the slab to follow the slope, not just turn it.
            GameObject slide = Shapes.Bevel("IceSlide", theme, (rooftop + bottom) / 2f,
                new Vector3(2.4f, 0.3f, down.magnitude + 1f), 0.08f,
                _palette.Get(new Color(0.55f, 0.85f, 1f)), true,
                Quaternion.LookRotation(down.normalized));
            PhysicsCompat.SetSurface(slide.GetComponent<Collider>(), 0.02f, 0f, true, false);

            // Борта по обе стороны горки.
            for (int side = -1; side <= 1; side += 2)
            {
                // Parented to the slide, so the ±1.3 side offsets follow its rotation and tilt.
                Shapes.Solid(PrimitiveType.Cube, "SlideEdge", slide.transform,
                    new Vector3(side * 1.3f, 0.3f, 0f),
                    new Vector3(0.2f, 0.4f, down.magnitude + 1f), _palette.Get(GreyboxPalette.White));
            }

            // Reserves six points along the slide, each with radius 2.5, so the penguin, snowball
            // and later scatter checks avoid the run.
            for (float s = 0f; s <= 1f; s += 0.2f)
            {
                island.Take(Vector3.Lerp(rooftop, bottom, s), 2.5f);
            }

            // Иглу: купол, входной туннель, тёмный проём и венцы.
            Vector3 cairn = island.At(60f, 0.62f);
            // Sunk 0.3 and turned to face the point island.At(0f, 1f), which sets the local +Z
            // that the tunnel and doorway offsets use.
            Transform den = Shapes.Group("Igloo", theme, OnGround(cairn) + Vector3.down * 0.3f,
                Quaternion.LookRotation(Flat(island.At(0f, 1f) - cairn))).transform;
            Material snow = _palette.Get(new Color(0.95f, 0.98f, 1f));
            Shapes.Solid(PrimitiveType.Sphere, "Dome", den, Vector3.zero,
                new Vector3(5f, 4.4f, 5f), snow);
            // Rotated 90° about X so the cylinder lies along +Z, reaching out of the 5-wide dome
            // as the entrance tunnel.
            Shapes.Solid(PrimitiveType.Cylinder, "Tunnel", den, new Vector3(0f, 0.3f, 2.6f),
                new Vector3(1.8f, 0.8f, 1.8f), snow, Quaternion.Euler(90f, 0f, 0f));

            // Sits at z 3.42, slightly beyond the tunnel, as a thin dark disc.
            Shapes.Visual(PrimitiveType.Sphere, "Doorway", den, new Vector3(0f, 0.55f, 3.42f),
                new Vector3(1.1f, 1.2f, 0.1f),
                _palette.Get(new Color(0.25f, 0.35f, 0.5f)));

            // Три венца, сужающихся к макушке.
            for (int tier = 1; tier < 4; tier++)
            {
                // Tiers 1–3 give heights 0.55, 1.1 and 1.65 with diameters 4.62, 4.22 and 3.82,
                // narrowing toward the top.
                Shapes.Visual(PrimitiveType.Cylinder, "Course", den, new Vector3(0f, tier * 0.55f, 0f),
                    new Vector3(5.02f - tier * 0.4f, 0.02f,
                        5.02f - tier * 0.4f), _palette.Get(new Color(0.82f, 0.9f, 0.98f)));
            }

            // Reserved after the igloo is built, radius 4.
            island.Take(cairn, 4f);

            for (int i = 0; i < 7; i++)
            {
                // Angles step by 9 from −60 with up to 4 random, covering about −60 to −2, at
                // fractions 0.8–0.9.
                Vector3 at = island.At(-60f + i * 9f + (float)rng.NextDouble() * 4f, 0.8f + 0.1f * (float)rng.NextDouble());
                if (!island.IsFree(at, 0.8f))
                {
                    continue;
                }

                // Scale 0.8–1.1; the integer yaw also sets the penguin's bob speed.
                Penguin(theme, OnGround(at), rng.Next(360), 0.8f + 0.3f * (float)rng.NextDouble());
                island.Take(at, 0.8f);
            }

            // Снежки разложены дугой у края острова.
            for (int i = 0; i < 10; i++)
            {
                // Angles 30 to 93 in steps of 7 form the arc, at fractions 0.72–0.84.
                Vector3 at = island.At(30f + i * 7f, 0.72f + 0.12f * (float)rng.NextDouble());
                if (!island.IsFree(at, 0.6f))
                {
                    continue;
                }

                GameObject ball = Shapes.Solid(PrimitiveType.Sphere, "Snowball", theme,
                    OnGround(at) + Vector3.up * 0.4f, Vector3.one * 0.55f, snow);
                // No Take follows here, unlike the other scatter loops.
                IslandProp(ball, 0.6f, 0.15f, "prop.snowball");
            }
        }

        // Пингвин — тушка, брюшко, голова, клюв, глаза, ласты и лапы, слегка покачивающиеся.
        private void Penguin(Transform parent, Vector3 position, float yaw, float scale)
        {
            // Scale is set on the root, so every part offset below is in unscaled units and scaled
            // with it.
            Transform root = Shapes.Group("Penguin", parent, position, Quaternion.Euler(0f, yaw, 0f)).transform;
            root.localScale = Vector3.one * scale;

            Material tuxedo = _palette.Get(new Color(0.12f, 0.13f, 0.18f));
            Material white = _palette.Get(GreyboxPalette.White);
            Material beak = _palette.Get(new Color(1f, 0.6f, 0.15f));

            Transform body = Shapes.Group("Body", root, Vector3.zero).transform;
            Shapes.Visual(PrimitiveType.Capsule, "Back", body, new Vector3(0, 0.55f, 0), new Vector3(0.6f, 0.5f, 0.55f), tuxedo, null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Belly", body, new Vector3(0, 0.5f, 0.12f), new Vector3(0.48f, 0.75f, 0.4f), white, null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Head", body, new Vector3(0, 1.08f, 0.02f), Vector3.one * 0.42f, tuxedo, null, true);
            Shapes.Visual(PrimitiveType.Cube, "Beak", body, new Vector3(0, 1.05f, 0.25f), new Vector3(0.1f, 0.07f, 0.2f), beak);

            // side −1 and +1 mirror eyes, flippers and feet; flippers splay ±15° about Z.
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Eye", body, new Vector3(side * 0.09f, 1.14f, 0.18f), Vector3.one * 0.07f, white, null, true);
                Shapes.Visual(PrimitiveType.Cube, "Flipper", body, new Vector3(side * 0.31f, 0.6f, 0), new Vector3(0.06f, 0.42f, 0.2f), tuxedo, Quaternion.Euler(0, 0, side * 15f));
                Shapes.Visual(PrimitiveType.Cube, "Foot", body, new Vector3(side * 0.1f, 0.03f, 0.12f), new Vector3(0.14f, 0.05f, 0.22f), beak);
            }

            // The Spinner sits on Body rather than the root, so the bob moves the parts relative
            // to the root's placement.
            Spinner wobble = body.gameObject.AddComponent<Spinner>();
            // Zero rotation rate: the penguin only bobs and does not spin.
            wobble.degreesPerSecond = Vector3.zero;
            wobble.bobAmplitude = 0.04f;
            // yaw is a whole number from 0–359, so yaw % 3 is 0, 1 or 2 and speeds are 3, 4 or 5;
            // e.g. yaw 100 gives 4, so neighbours bob out of step.
            wobble.bobSpeed = 3f + yaw % 3f;
        }

        // Вулкан: лава в кратере, свечение, дым, лавовые потоки по склону и хижина с предупреждением.
        private void VolcanoIsland(BuiltIsland island, Transform theme)
        {
            // The crater height comes from the cone top: centre raised by coneHeight − 5 + 0.25.
            float coneHeight = VolcanoTop(island);
            Vector3 crater = island.Centre + Vector3.up * (coneHeight - 5f + 0.25f);
            // The true argument requests a separate material variant from the palette, shared by
            // the crater pool and the flow glow strips.
            Material lava = _palette.Get(new Color(1f, 0.42f, 0.08f), true);

            Shapes.Visual(PrimitiveType.Cylinder, "Lava", theme, crater,
                new Vector3(island.Coast * 0.3f, 0.08f, island.Coast * 0.3f), lava);
            // A squashed sphere that bobs 0.15 on its own Spinner.
            Shapes.Visual(PrimitiveType.Sphere, "LavaBubble", theme, crater + new Vector3(1f, 0.2f, -0.6f),
                new Vector3(1.2f, 0.5f, 1.2f), _palette.Get(new Color(1f, 0.75f, 0.2f), true)).AddComponent<Spinner>().bobAmplitude = 0.15f;

            // The light is built directly instead of through Shapes; parenting with
            // worldPositionStays false and then setting the world position puts it 2 above the
            // crater.
            Light glow = new GameObject("CraterGlow").AddComponent<Light>();
            glow.transform.SetParent(theme, false);
            glow.transform.position = crater + Vector3.up * 2f;
            glow.type = LightType.Point;
            glow.color = new Color(1f, 0.5f, 0.2f);
            glow.range = 16f;
            glow.intensity = 2f;

            // Дым над жерлом.
            Shapes.Group("Smoke", theme, crater + Vector3.up * 1f)
                .AddComponent<SmokePuffs>().Init(10, 16f, 3.2f, 1.4f,
                    _palette.Get(new Color(0.55f, 0.53f, 0.52f)));

            // Три извилистых лавовых потока вниз по склону.
            Transform flows = Shapes.Group("LavaFlows", theme).transform;
            // Three headings on one flank; each flow is a chain of short segments.
            foreach (float angle in new[] { 160f, 200f, 235f })
            {
                // s steps by 0.06 from 0.24 while below 0.86, about eleven segments per flow from
                // a to the next sample b.
                for (float s = 0.24f; s < 0.86f; s += 0.06f)
                {
                    // The heading wobbles by sin(s·9)·6, at most ±6°; e.g. at s 0.24 sin(2.16) ≈
                    // 0.83, so the 160° flow sits near 165°.
                    Vector3 a = OnGround(island.At(angle + Mathf.Sin(s * 9f) * 6f, s));
                    // b uses the same formula one step on, so each segment ends where the next
                    // begins.
                    Vector3 b = OnGround(island.At(angle + Mathf.Sin((s + 0.06f) * 9f) * 6f, s + 0.06f));
                    Vector3 between = b - a;
                    Quaternion rotation = Quaternion.LookRotation(between.normalized);
                    // Each piece is 0.4 longer than its gap, overlapping neighbours to cover seams
                    // at bends; a dark 2.4-wide crust lies 0.06 above ground.
                    Shapes.Visual(PrimitiveType.Cube, "Flow", flows, (a + b) / 2f + Vector3.up * 0.06f,
                        new Vector3(2.4f, 0.12f, between.magnitude + 0.4f), _palette.Get(new Color(0.16f, 0.13f, 0.13f)), rotation);
                    // A 0.4-wide lava strip 0.07 above the crust's centre runs down its middle.
                    Shapes.Visual(PrimitiveType.Cube, "Glow", flows, (a + b) / 2f + Vector3.up * 0.13f,
                        new Vector3(0.4f, 0.04f, between.magnitude + 0.4f), lava, rotation);
                }
            }
            // Only after both loops, so all three flows merge in one combine.
            Batching.Combine(flows.gameObject);

            // Near the coast at −55°, turned to face island.At(0f, 1f).
            Vector3 hutAt = island.At(-55f, 0.94f);
            Transform hut = Shapes.Group("Hut", theme, OnGround(hutAt),
                Quaternion.LookRotation(Flat(island.At(0f, 1f) - hutAt))).transform;
            // Walls 2.8 tall centred at 1.4 stand on the ground; the roof at 2.95 sits on their
            // top edge.
            Shapes.Bevel("Walls", hut, new Vector3(0, 1.4f, 0), new Vector3(4f, 2.8f, 3.2f), 0.1f,
                _palette.Get(new Color(0.95f, 0.6f, 0.2f)), true);
            Shapes.Bevel("Roof", hut, new Vector3(0, 2.95f, 0), new Vector3(4.4f, 0.3f, 3.6f), 0.08f,
                _palette.Get(GreyboxPalette.Dark), true);
            // Depth 3.2 puts the front face at z 1.6, so the door at 1.62 stands just proud of it.
            Shapes.Visual(PrimitiveType.Cube, "Door", hut, new Vector3(0, 1f, 1.62f), new Vector3(1f, 2f, 0.06f), _palette.Get(GreyboxPalette.Dark));
            Shapes.Visual(PrimitiveType.Cylinder, "Mast", hut, new Vector3(1.6f, 4.5f, -1f), new Vector3(0.1f, 1.6f, 0.1f), _palette.Get(GreyboxPalette.White));
            Shapes.Visual(PrimitiveType.Sphere, "Beacon", hut, new Vector3(1.6f, 6.2f, -1f), Vector3.one * 0.3f, _palette.Get(new Color(1f, 0.2f, 0.2f), true));

            // Offset in the hut's local frame, so it turns with the hut and is merged by the hut's
            // combine.
            Transform hazard = Shapes.Group("Warning", hut, new Vector3(-3.5f, 0f, 1.5f)).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Post", hazard, new Vector3(0f, 0.9f, 0f), new Vector3(0.12f, 0.9f, 0.12f), _palette.Get(GreyboxPalette.Dark));
            // A 45° turn about Z makes the square board a diamond; the "!" label sits 0.05 in
            // front of it.
            Shapes.Visual(PrimitiveType.Cube, "Board", hazard, new Vector3(0f, 2.1f, 0f), new Vector3(1f, 1f, 0.06f), _palette.Get(new Color(1f, 0.85f, 0.1f)), Quaternion.Euler(0f, 0f, 45f));
            Shapes.ExtrudedLabel("!", hazard, new Vector3(0f, 2.05f, 0.05f), 0.9f, GreyboxPalette.Dark, GreyboxPalette.Dark, 0.03f, _context.Fonts.Heavy, true);
            // Combined only after the warning sign, which is a child of the hut, is finished.
            Batching.Combine(hut.gameObject);
            island.Take(hutAt, 5f);

            // Runs last, after the hut's area is reserved.
            CoastRocks(island, theme, 18, new Color(0.2f, 0.19f, 0.2f));
        }

        private void JungleIsland(BuiltIsland island, Transform theme)
        {
            Material water = _palette.Get(GreyboxPalette.Water, true);
            // Same seeding as the glacier: one sequence shared by undergrowth, parrots and trees
            // in that order.
            System.Random rng = new System.Random(island.Data.Seed);

            // Водопад стекает по склону в пруд.
            Vector3 stream = OnGround(island.At(150f, 0.24f));
            // The fall runs along the 150° heading from fraction 0.24 to 0.5, with the pond at its
            // foot.
            Vector3 foot = OnGround(island.At(150f, 0.5f));
            Shapes.Visual(PrimitiveType.Cylinder, "Pond", theme, foot + Vector3.up * 0.08f, new Vector3(7f, 0.05f, 7f), water);

            Vector3 down = foot - stream;
            // Unlike the slide, this slab has no extra length; it is raised 0.4 above the midpoint
            // and tilted along the slope.
            Shapes.Visual(PrimitiveType.Cube, "Waterfall", theme, (stream + foot) / 2f + Vector3.up * 0.4f,
                new Vector3(2.6f, 0.25f, down.magnitude), water, Quaternion.LookRotation(down.normalized)).AddComponent<SeaSwell>().Init(0.05f, 3f, 0f);
            for (int i = 0; i < 6; i++)
            {
                // Six spray spheres in a row along world X from −1.2 to 1.3, moved 1.5 toward the
                // stream horizontally; sizes alternate 0.6 and 0.9 by i % 2.
                Shapes.Visual(PrimitiveType.Sphere, "Spray", theme, foot + new Vector3(-1.2f + i * 0.5f,
                    0.35f, 0f) + Flat(stream - foot).normalized * 1.5f, Vector3.one * (0.6f + i % 2 * 0.3f),
                    _palette.Get(new Color(0.92f, 0.97f, 1f)));
            }

            // 0.25 adds up exactly in float, so five points along the fall are reserved, each
            // radius 4.
            for (float s = 0f; s <= 1f; s += 0.25f)
            {
                island.Take(Vector3.Lerp(stream, foot, s), 4f);
            }

            Vector3 houseAt = island.At(60f, 0.55f);
            Transform house = Shapes.Group("Treehouse", theme, OnGround(houseAt),
                Quaternion.LookRotation(Flat(island.At(0f, 1f) - houseAt))).transform;
            Material wood = _palette.Get(GreyboxPalette.Wood);
            Material posts = _palette.Get(new Color(0.45f, 0.3f, 0.18f));
            for (int x = -1; x <= 1; x += 2)
            {
                for (int z = -1; z <= 1; z += 2)
                {
                    // Four stilts at (±2, ±2); 2.7 tall centred at 1.7, they reach 3.05 and stop
                    // below the floor at 4.4.
                    Shapes.Solid(PrimitiveType.Cylinder, "Stilt", house, new Vector3(x * 2f, 1.7f, z * 2f), new Vector3(0.5f, 2.7f, 0.5f), posts);
                }
            }

            Shapes.Bevel("Floor", house, new Vector3(0f, 4.4f, 0f), new Vector3(5.6f, 0.3f, 5.6f), 0.05f, wood, true);
            Shapes.Bevel("BackWall", house, new Vector3(0f, 5.7f, -2.6f), new Vector3(5.2f, 2.4f, 0.2f), 0.05f, wood, true);
            for (int side = -1; side <= 1; side += 2)
            {
                // Side walls span z −2.6 to 1.4, meeting the back wall and leaving the +Z front
                // open.
                Shapes.Bevel("SideWall", house, new Vector3(side * 2.6f, 5.7f, -0.6f), new Vector3(0.2f, 2.4f, 4f), 0.05f, wood, true);
            }

            Shapes.Visual(PrimitiveType.Sphere, "ThatchRoof", house, new Vector3(0f, 7.4f, -0.4f), new Vector3(7f, 2.2f, 7f), _palette.Get(new Color(0.85f, 0.7f, 0.35f)));
            for (int step = 0; step < 10; step++)
            {
                // Ten steps climb 0.44 each, from 0.2 to 4.16 just below the floor, moving from z
                // 2.6 to −1.9 at x 3.6, outside the 2.8 floor half-width.
                Shapes.Bevel("Step", house, new Vector3(3.6f, 0.2f + step * 4.4f / 10f, 2.6f - step * 0.5f), new Vector3(1.6f, 0.2f, 0.6f), 0.03f, wood, true);
            }

            for (int i = 0; i < 5; i++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Vine", house, new Vector3(-2.7f + i * 1.3f, 3.2f, 2.8f), new Vector3(0.08f, 1.2f, 0.08f), _palette.Get(new Color(0.2f, 0.55f, 0.2f)));
            }

            // Stilts, floor, walls, roof, steps and vines merge together.
            Batching.Combine(house.gameObject);
            island.Take(houseAt, 5.5f);

            Transform undergrowth = Shapes.Group("Undergrowth", theme).transform;
            Color[] greens = { new Color(0.15f, 0.55f, 0.22f), new Color(0.25f, 0.68f, 0.25f), new Color(0.1f, 0.45f, 0.25f) };
            // Forty attempts, each checked at radius 1, but clumps never reserve space, so they
            // can crowd each other.
            for (int i = 0; i < 40; i++)
            {
                Vector3 at = island.At((float)rng.NextDouble() * 360f, 0.2f + 0.7f * (float)rng.NextDouble());
                if (!island.IsFree(at, 1f))
                {
                    continue;
                }

                Vector3 ground = OnGround(at);
                for (int blade = 0; blade < 3; blade++)
                {
                    // Three leaves 120° apart, the whole clump turned by i·17°; colour index (i +
                    // blade) % 3 gives each clump all three greens, e.g. clump 2 starts at 34°
                    // with index 2.
                    Shapes.Visual(PrimitiveType.Sphere, "Leaf", undergrowth,
                        ground + Quaternion.Euler(0f, blade * 120f + i * 17f, 0f) * new Vector3(0f, 0.35f, 0.6f),
                        new Vector3(0.9f, 0.12f, 1.8f), _palette.Get(greens[(i + blade) % 3]),
                        Quaternion.Euler(-25f, blade * 120f + i * 17f, 0f));
                }
            }
            Batching.Combine(undergrowth.gameObject);

            Color[] feathers = { new Color(0.95f, 0.2f, 0.2f), new Color(0.2f, 0.5f, 1f), new Color(1f, 0.85f, 0.1f), new Color(0.2f, 0.85f, 0.4f) };
            for (int i = 0; i < 8; i++)
            {
                // Headings i·45 + 10 spread the eight parrots evenly, 3–5 above ground at
                // fractions 0.4–0.8; they skip the IsFree and Take checks.
                Vector3 at = OnGround(island.At(i * 45f + 10f, 0.4f + 0.4f * (float)rng.NextDouble())) + Vector3.up * (3f + 2f * (float)rng.NextDouble());
                Transform parrot = Shapes.Group("Parrot", theme, at, Quaternion.Euler(0f, rng.Next(360), 0f)).transform;
                Material feather = _palette.Get(feathers[i % feathers.Length]);
                Shapes.Visual(PrimitiveType.Sphere, "Body", parrot, Vector3.zero, new Vector3(0.35f, 0.5f, 0.35f), feather, null, true);
                Shapes.Visual(PrimitiveType.Sphere, "Head", parrot, new Vector3(0, 0.32f, 0.05f), Vector3.one * 0.26f, feather, null, true);
                Shapes.Visual(PrimitiveType.Cube, "Beak", parrot, new Vector3(0, 0.3f, 0.18f), new Vector3(0.07f, 0.08f, 0.12f), _palette.Get(GreyboxPalette.Dark));
                // The tail takes the next feather colour, so it never matches the body.
                Shapes.Visual(PrimitiveType.Cube, "Tail", parrot, new Vector3(0, -0.35f, -0.1f), new Vector3(0.12f, 0.45f, 0.05f), _palette.Get(feathers[(i + 1) % feathers.Length]), Quaternion.Euler(-20f, 0f, 0f));
                Spinner fly = parrot.gameObject.AddComponent<Spinner>();
                // Each parrot turns about Y a little faster than the last, from 25 to 53 °/s, with
                // bob speed from 2 to 4.1.
                fly.degreesPerSecond = new Vector3(0f, 25f + i * 4f, 0f);
                fly.bobAmplitude = 0.2f;
                fly.bobSpeed = 2f + i * 0.3f;
            }

            // Trees come last, so they avoid the waterfall corridor, treehouse and earlier trees;
            // the free test uses 2.5 while each tree reserves only 2.
            for (int i = 0; i < 14; i++)
            {
                Vector3 at = island.At((float)rng.NextDouble() * 360f, 0.3f + 0.55f * (float)rng.NextDouble());
                if (!island.IsFree(at, 2.5f))
                {
                    continue;
                }

                Tree(OnGround(at), 1.2f + 0.3f * (float)rng.NextDouble());
                island.Take(at, 2f);
            }
        }
    }
}
