/*
 * Builds two themed scenes from primitive shapes under a theme transform: a Roman village and a
 * prehistoric plain. Positions given to Shapes and the Era helpers are local to the theme. Cottage
 * is the exception and receives a world point and rotation. RomeWorld lays out the road, wall,
 * forum, temple, crane, cottages, props and groves, then builds the bridge through RomanBridge.
 * DinosaurWorld scatters ferns from a fixed seed, then adds trees, a nest and circling fliers, and
 * creates each animal through DinosaurAt. The wall and bridge groups are passed to
 * Batching.Combine only after all their children are created.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        private void RomeWorld(Transform theme)
        {
            Color stone = new Color(0.82f, 0.76f, 0.64f), dark = new Color(0.62f, 0.6f, 0.58f);
            // The road along the village spine, with slab joints across it.
            Shapes.Visual(PrimitiveType.Cube, "Road", theme, new Vector3(0, 0.02f, -7), new Vector3(6.0f, 0.04f, 86), _palette.Get(dark));
            // Joints start at z = -49 and step 1.2 while z is below 36, so they stay within the
            // road, which spans z -50 to 36 (centre -7, length 86).
            for (float z = -49; z < 36; z += 1.2f)
            {
                Shapes.Visual(PrimitiveType.Cube, "Slab", theme, new Vector3(0, 0.045f, z), new Vector3(5.6f, 0.01f, 0.06f),
                    _palette.Get(new Color(0.48f, 0.46f, 0.44f)));
            }
            // A milestone at the edge of the road, and a chariot beside it.
            Transform milestone = Shapes.Group("Milestone", theme, new Vector3(TubeWidth, 0, -48)).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Stone", milestone, new Vector3(0, 1f, 0), new Vector3(0.7f, 1f, 0.7f),
                _palette.Get(stone));
            Shapes.ExtrudedLabel("M P I", milestone, new Vector3(-0.36f, 1.3f, 0), 0.22f,
                new Color(0.35f, 0.3f, 0.25f), new Color(0.3f, 0.25f, 0.2f), 0.02f, _context.Fonts.Heavy, true);
            _vehicles.Chariot(theme, new Vector3(-9, 0, -50), 0);
            // City wall with a gate tower either side and an arch between them.
            Transform wall = Shapes.Group("Wall", theme, new Vector3(0, 0, -40)).transform;
            // side takes -1 and then 1, mirroring each piece about x = 0. Each 60-wide wall block
            // is centred at ±34, so it spans 4 to 64. The 4-wide towers at ±5 span 3 to 7,
            // overlapping the wall ends and leaving a 6 m opening from x -3 to 3.
            for (int side = -1; side <= 1; side += 2)
            {
                EraBlock(wall, "Wall", new Vector3(side * 34, 0, 0), new Vector3(60f, 6.0f, 2.0f), stone);
                EraBlock(wall, "GateTower", new Vector3(side * 5, 0, 0), new Vector3(4, 9, 4), stone);
                // Fifteen merlons per side sit at x = ±(6 + 4m), from 6 to 62. Each is 0.8 tall
                // and centred at 6.4, so it runs from 6.0 to 6.8.
                for (int m = 0; m < 15; m++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Merlon", wall, new Vector3(side * (6f + m * 4), 6.4f, 0),
                        new Vector3(1.6f, 0.8f, 2f), _palette.Get(stone));
                }
            }
            // The 6.2-wide arch is slightly wider than the 6 m gap between the towers, so it
            // overlaps both tower faces.
            EraBlock(wall, "Arch", new Vector3(0, 6, 0), new Vector3(6.2f, 3, 4), stone);
            // This runs after every wall, tower, merlon and arch piece has been created under the
            // group.
            Batching.Combine(wall.gameObject);
            // A paved square with a temple on a raised podium, its columns and boards on poles.
            Vector3 square = new Vector3(-18, 0, 6);
            Shapes.Visual(PrimitiveType.Cube, "ForumPaving", theme, square + new Vector3(0, 0.03f, 0), new Vector3(26, 0.04f, PlatformLength),
                _palette.Get(new Color(0.85f, 0.82f, 0.76f)));
            // The 90° yaw makes the temple's local z axis, along which the podium, steps and
            // column rows are laid out, run along the theme's x axis.
            Transform temple = Shapes.Group("Temple", theme, square + new Vector3(-4, 0, 6), Quaternion.Euler(0, 90, 0)).transform;
            // Podium and steps.
            EraBlock(temple, "Podium", Vector3.zero, new Vector3(CoastMargin, 2, 18), stone);
            EraBlock(temple, "Steps", new Vector3(0, 0, 10), new Vector3(8, 1, 2), stone);
            // The loops walk a 4 by 5 grid: x from -4.5 to 4.5 in steps of 3, and z from -7 to 7
            // in steps of 3.5. The skip below drops the eight slots with i of 1 or 2 and j above
            // 0. That leaves twelve columns: the whole j = 0 row plus both outer lines.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    if (i > 0 && i < 3 && j > 0)
                    {
                        continue;
                    }
                    // Where (i + j) % 3 is 2, the column gets 3 instead of 7. Among the twelve
                    // kept slots this happens only at (2,0), (0,2) and (3,2).
                    bool onFront = (i + j) % 3 != 2;
                    EraColumn(temple, new Vector3(-4.5f + i * 3, 2, -7 + j * 3.5f), onFront ? 7 : 3, 0.45f, Marble);
                }
            }
            for (int i = 0; i < 4; i++)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "Pole", temple, new Vector3(6.6f, 5.5f, -6 + i * 3.5f),
                    new Vector3(0.18f, 3.5f, 0.18f), _palette.Get(Timber));
                Shapes.Solid(PrimitiveType.Cube, "Board", temple, new Vector3(6.2f, 5f, -0.75f), new Vector3(1, RailGradient, 11.5f),
                    _palette.Get(Timber));
            }
            // A timber treadwheel crane beside the square.
            Transform crane = Shapes.Group("Crane", theme, square + new Vector3(8, 0, -8)).transform;
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "Leg", crane, new Vector3(side * 1.6f, 4f, 0),
                    new Vector3(0.25f, 4.2f, 0.25f), _palette.Get(Timber), Quaternion.Euler(0, 0, side * -12));
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Jib", crane, new Vector3(0, 7.8f, 1.5f),
                new Vector3(0.2f, 2.5f, 0.2f), _palette.Get(Timber), Quaternion.Euler(60, 0, 0));
            // The wheel group sits at the wheel's centre, so the Spinner added below turns the rim
            // and spokes about that point.
            Transform wheel = Shapes.Group("Treadwheel", crane, new Vector3(0, 2.2f, -1.2f)).transform;
            // Rolling the cylinder 90° about z lays its axis along x, which is the axis the
            // Spinner turns.
            Shapes.Visual(PrimitiveType.Cylinder, "Wheel", wheel, Vector3.zero, new Vector3(4f, 0.6f, 4f),
                _palette.Get(new Color(0.65f, 0.45f, 0.28f)), Quaternion.Euler(0, 0, 90));
            // Six spokes sit at 30° steps from 0 to 150. Each passes through the centre, so
            // together they show twelve arms 30° apart. At 3.9 long they fit inside the 4 m wheel.
            for (int i = 0; i < 6; i++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Spoke", wheel, Vector3.zero, new Vector3(0.65f, 3.9f, 0.12f), _palette.Get(Timber),
                    Quaternion.Euler(i * 30, 0, 0));
            }
            wheel.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(PitchLength, 0, 0);
            // Rope and load hang from the jib.
            Shapes.Visual(PrimitiveType.Cube, "Rope", crane, new Vector3(0, 6.2f, 3.6f), new Vector3(0.05f, 4, 0.05f),
                _palette.Get(new Color(0.75f, 0.65f, 0.45f)));
            EraBlock(crane, "Load", new Vector3(0, 3.6f, 3.6f), new Vector3(1.2f, 0.8f, 0.8f), Marble);

            // Cottages along the lane with red tiled roofs.
            for (int i = 0; i < 6; i++)
            {
                // Even i go east and odd i go west. i / 2 is integer division, so each east–west
                // pair shares a row index of 0, 1 or 2.
                bool east = i % 2 == 0;
                // East sites step out by CoastMargin per row from x 16, and west sites by 12 per
                // row from x -40. Both step 6 in z from -22; for example, i = 3 gives x -52, z
                // -16.
                Vector3 site = new Vector3(east ? 16 + i / 2 * CoastMargin : -40 + i / 2 * -12, 0, -22 + i / 2 * 6);
                // Cottage takes a world point and rotation, so the site is converted with
                // TransformPoint and the yaw is composed after theme.rotation. East cottages turn
                // -90° and west ones +90°.
                Cottage(theme, theme.TransformPoint(site), theme.rotation * Quaternion.Euler(0, east ? -90 : 90, 0),
                    new Vector3(8, TubeHeight, 7), new Color(0.96f, 0.93f, 0.86f), RoofTile);
            }
            // Amphorae lined up in the square, and the river bridge.
            for (int i = 0; i < 4; i++)
            {
                // Four amphorae stand in a row 0.8 apart, from z 2 to 4.4 relative to the square.
                EraProp(theme, PrimitiveType.Sphere, square + new Vector3(10, 0.45f, 2 + i * 0.8f),
                    new Vector3(0.5f, 0.75f, 0.5f), new Color(0.75f, 0.42f, 0.25f), 2, "prop.amphora");
            }
            RomanBridge(theme, stone);
            // A grove past the north end, and a second one on the west side.
            EraTrees(theme, "trees", 26, new Vector3(0, 0, 92), new Vector2(100, 18), 901, 8);
            EraTrees(theme, "trees", 18, new Vector3(-75, 0, -10), new Vector2(PlatformLength, 40), 902);
        }

        /// <summary>
        /// A stone bridge with five arches: a deck with a parapet either side, a ramp down from each end,
        /// and piers under the deck.
        /// </summary>
        private void RomanBridge(Transform theme, Color stone)
        {
            // Every part below is local to this group, which sits at z 61 in theme space.
            Transform span = Shapes.Group("Bridge", theme, new Vector3(0, 0, 61)).transform;
            // One material is fetched here and shared by the deck, parapets and ramps.
            Material pale = _palette.Get(stone);
            Shapes.Bevel("Deck", span, new Vector3(0, 2.1f, 0), new Vector3(6.0f, 0.6f, PlatformLength), 0.06f, pale);
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "Parapet", span, new Vector3(side * 2.85f, 2.85f, 0), new Vector3(0.3f, 0.9f, PlatformLength), pale);
                // A 10 m ramp from each end of the deck down to the ground.
                const float ramp = 10f;
                // Each ramp climbs 2.4 over its 10 m run, so atan2(2.4, 10) gives a pitch of about
                // 13.5°.
                float gradient = Mathf.Atan2(2.4f, ramp) * Mathf.Rad2Deg;
                // Each ramp is centred at z ±19.8 (15 + 5 - 0.2) and is 10.6 long, so it reaches
                // from 14.5 to 25.1. Pitching by side * gradient about x lowers the outer end on
                // both sides, because a positive x rotation tips local +z downward.
                Shapes.Bevel("Ramp", span, new Vector3(0, 0.95f, side * (15 + ramp / 2f - 0.2f)), new Vector3(6.0f, 0.5f, ramp + 0.6f), 0.05f, pale,
                    true, Quaternion.Euler(side * gradient, 0, 0));
            }
            // p runs from 0 to 5 inclusive, giving six piers 4.8 apart at z -12, -7.2, -2.4, 2.4,
            // 7.2 and 12.
            for (int p = 0; p <= 5; p++)
            {
                float z = -12 + p * 24f / 5;
                EraBlock(span, "Pier", new Vector3(0, SeaLevel, z), new Vector3(6.2f, 2.4f, 1.4f), stone);
                // The last pier has no gap beyond it, so five arch positions are made.
                if (p == 5)
                {
                    continue;
                }
                // Each arch sits halfway to the next pier; for example, -12 + 2.4 = -9.6.
                float arch = z + 12f / 5;
                for (int side = -1; side <= 1; side += 2)
                {
                    // A thin cylinder rolled 90° about z becomes a disc facing along x. Placed at
                    // x ±3.05, it sits just outside the 6 m deck's sides.
                    Shapes.Visual(
                        PrimitiveType.Cylinder, "Arch", span, new Vector3(side * 3.05f, 0.9f, arch), new Vector3(TubeHeight, 0.06f, TubeHeight),
                        _palette.Get(new Color(0.3f, 0.28f, 0.26f)), Quaternion.Euler(0, 0, 90));
                }
            }
            Batching.Combine(span.gameObject);
        }

        private void DinosaurWorld(Transform theme)
        {
            // The fixed seed gives the same fern layout on every build. Each try draws two doubles
            // for the site, and each kept fern then draws three more doubles and one Next. Adding
            // or reordering any draw therefore shifts every later fern.
            System.Random scatter = new System.Random(6800);
            for (int i = 0; i < 90; i++)
            {
                // x falls between -105 and 105, and z starts at -50 and spans ExpectedParts.
                Vector3 site = new Vector3((float)(scatter.NextDouble() * 2 - 1) * 105, 0,
                    -50 + (float)(scatter.NextDouble() * ExpectedParts));
                // Keep the ferns out of two reserved strips.
                if ((site.z > 40f && site.z < 44f + 18f) || (Mathf.Abs(site.x) < 10 && site.z < -40f))
                {
                    // A rejected site is dropped rather than redrawn, so fewer than 90 ferns may
                    // be made. Rejected sites are those with z between 40 and 62, and those with
                    // |x| below 10 south of z -40.
                    continue;
                }
                Color green = Color.Lerp(new Color(0.25f, 0.55f, 0.2f), new Color(0.45f, 0.7f, 0.25f), (float)scatter.NextDouble());
                EraCone(theme, "Fern", site, 1f + (float)scatter.NextDouble(), 0.8f + (float)scatter.NextDouble() * 0.8f, green, 5, solid: false,
                    yaw: scatter.Next(360));
            }
            // A pine forest on the west side, and a second copse to the north-east.
            EraTrees(theme, "pines", 22, new Vector3(-80, 0, 0), new Vector2(SprintLength, 45), 6801);
            EraTrees(theme, "pines", 16, new Vector3(70, 0, 90), new Vector2(35, 18), 6802);
            // Magnolias with white and pink flowers.
            for (int i = 0; i < 8; i++)
            {
                // Eight trees stand at x -30 to 33, 9 apart, with z cycling through -30, -24 and
                // -18 by i % 3.
                Vector3 site = new Vector3(-30 + i * 9, 0, -30 + (i % 3 * 6));
                Shapes.Solid(PrimitiveType.Cylinder, "MagnoliaTrunk", theme, site + Vector3.up * 1.5f, new Vector3(0.35f, 1.5f, 0.35f),
                    _palette.Get(new Color(0.45f, 0.32f, 0.22f)));
                Shapes.Visual(PrimitiveType.Sphere, "MagnoliaCrown", theme, site + Vector3.up * 3.6f, new Vector3(3f, 2.2f, 3f),
                    _palette.Get(new Color(0.3f, 0.55f, 0.3f)));
                // Five flowers sit 72° apart around the crown, and each tree's ring is turned a
                // further 20°. Each flower is 1.4 out and 0.6 up from the crown centre; even
                // petals are white and odd ones pink.
                for (int petal = 0; petal < 5; petal++)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Flower", theme, site + Vector3.up * 3.6f +
                        Quaternion.Euler(0, petal * 72 + (float)i * 20, 0) * new Vector3(0, 0.6f, 1.4f), Vector3.one * 0.45f,
                        _palette.Get(petal % 2 == 0 ? new Color(0.98f, 0.92f, 0.95f) : new Color(0.95f, 0.6f, 0.75f)));
                }
            }
            // A nest with eggs out on the plain.
            Vector3 egg = new Vector3(26, 0, -36);
            Shapes.Solid(PrimitiveType.Cylinder, "Nest", theme, egg + Vector3.up * 0.2f, new Vector3(3f, 0.2f, 3f), _palette.Get(new Color(0.55f, 0.42f, 0.28f)));
            for (int i = 0; i < 5; i++)
            {
                // Five eggs sit 72° apart on a ring of radius 0.7, raised 0.6 above the nest
                // point.
                EraProp(theme, PrimitiveType.Sphere, egg + Quaternion.Euler(0, i * 72, 0) * new Vector3(0, 0.6f, 0.7f),
                    new Vector3(0.4f, 0.55f, 0.4f), new Color(0.9f, 0.85f, 0.7f), 0.8f, "prop.dinosaur_egg");
            }
            // Dinosaurs, each wandering its own patch.
            for (int i = 0; i < 3; i++)
            {
                // Three triceratops start at (30, 10), (38, 14) and (46, 18) and share one wander
                // area.
                DinosaurAt(theme, Dinosaur.Triceratops, new Vector3(30 + i * 8, 0, 10 + i * 4), new Vector3(InnerRing, 0, SecretClearOfBoats), new Vector2(22f, SecretClearOfBoats), 0.4f);
            }
            for (int i = 0; i < 4; i++)
            {
                DinosaurAt(theme, Dinosaur.Edmontosaurus, new Vector3(-50 + i * 10, 0, 32), new Vector3(-35f, 0, 32), new Vector2(PlatformLength, 5f), 0.5f);
            }
            DinosaurAt(theme, Dinosaur.Ankylosaurus, new Vector3(-55, 0, -24), new Vector3(-50f, 0, -22), new Vector2(CoastMargin, CoastMargin), JettyDeck);
            DinosaurAt(theme, Dinosaur.Tyrannosaurus, new Vector3(0, 0, 86), new Vector3(0, 0, 84), new Vector2(55f, CoastMargin), 0.7f);
            // Quetzalcoatlus pterosaurs on circular flight paths overhead (the spinning group is the orbit itself).
            for (int wing = 0; wing < 2; wing++)
            {
                GameObject orbit = Shapes.Group("PterosaurCircle", theme, new Vector3(-10 + wing * 40, 28f + wing * 6f, 30f));
                // The group turns about its own y axis, carrying the flier placed below around a
                // circle of radius 24 or 32. The two orbits spin in opposite directions, at 14 and
                // 10 degrees per second.
                orbit.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, wing == 0 ? 14f : -10f, 0);
                Transform flier = Shapes.Group("Quetzalcoatlus", orbit.transform, new Vector3(24f + wing * 8f, 0, 0),
                    Quaternion.Euler(0, wing == 0 ? 0 : 180, 0)).transform;
                Material hide = _palette.Get(new Color(0.75f, 0.45f, 0.3f));
                // Body, wings, neck, beak and crest; the whole flier bobs up and down.
                Shapes.Visual(PrimitiveType.Sphere, "Body", flier, Vector3.zero, new Vector3(0.8f, 0.8f, 2.4f), hide);
                for (int side = -1; side <= 1; side += 2)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Wing", flier, new Vector3(side * 2.6f, RailGradient, 0),
                        new Vector3(5f, 0.06f, 1.6f), _palette.Get(new Color(0.85f, 0.6f, 0.4f)), Quaternion.Euler(0, 0, side * -8));
                }
                Shapes.Visual(PrimitiveType.Cube, "Neck", flier, new Vector3(0, 0.3f, 1.8f), new Vector3(0.25f, 0.25f, 1.6f), hide);
                Shapes.Visual(PrimitiveType.Cube, "Beak", flier, new Vector3(0, 0.3f, 3.3f), new Vector3(0.18f, 0.3f, 1.6f), _palette.Get(new Color(0.9f, 0.8f, 0.5f)));
                Shapes.Visual(PrimitiveType.Cube, "Crest", flier, new Vector3(0, 0.75f, 2.4f), new Vector3(0.08f, 0.7f, 0.9f), _palette.Get(new Color(0.85f, 0.25f, 0.2f)));
                Spinner flap = flier.gameObject.AddComponent<Spinner>();
                // With zero rotation this Spinner only bobs the flier; the circling comes from the
                // orbit group above it.
                flap.degreesPerSecond = Vector3.zero;
                flap.bobAmplitude = 1.2f;
                flap.bobSpeed = 0.6f;
            }
        }

        /// <summary>
        /// One prehistoric animal: a pivot turned by its position, a model under it, a box collider over
        /// its bulk and a rigidbody, wandering a patch of the theme given in the theme's local space.
        /// </summary>
        private void DinosaurAt(Transform theme, Dinosaur kind, Vector3 position, Vector3 areaCentre, Vector2 areaHalf, float speed)
        {
            // The yaw is position.x * 37 taken through C#'s float %, which keeps the sign. For
            // example, x = 38 gives 1406 % 360 = 326°, x = -55 gives -2035 % 360 = -235°, and x =
            // 30 gives 30°.
            GameObject root = Shapes.Group(kind.ToString(), theme, position, Quaternion.Euler(0, position.x * 37 % 360, 0));
            Transform model = Shapes.Group("Model", root.transform).transform;
            (float length, float height) bulk = DinosaurModel(model, kind);
            BoxCollider liftable = root.AddComponent<BoxCollider>();
            liftable.center = new Vector3(0, bulk.height / 2, 0);
            // DinosaurModel returns the length and height. The box is centred at half the height,
            // 0.35 × length wide and 0.7 × length deep. For example, length 10 and height 4 give a
            // size of (3.5, 4, 7) centred at y 2.
            liftable.size = new Vector3(bulk.length * 0.35f, bulk.height, bulk.length * 0.7f);
            root.AddComponent<Rigidbody>();
            // areaCentre is converted here from theme space to world space, while areaHalf is
            // passed as given along with the theme's world yaw.
            root.AddComponent<AreaWanderer>().Init(null, theme.TransformPoint(areaCentre), areaHalf, theme.eulerAngles.y, speed, model, 0.06f);
        }
    }
}
