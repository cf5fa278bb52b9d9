/*
 * Builds the scenery for themed islands: the futuristic island, the airport and moai far-island
 * themes, and shared props such as cottages, coast rocks, barrels, physics props, wandering
 * animals and signboards. Each builder works on a BuiltIsland and a theme transform, places
 * primitives through Shapes under named groups, then merges each finished static group with
 * Batching.Combine. Ground is reserved with island.Take once a piece is placed, and optional
 * pieces first ask island.IsFree. That makes build order significant, because a check only sees
 * areas taken before it. BuildFarIslandTheme picks a theme builder from the island's theme string.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>FUTURE: glowing towers, light paths, solar fields, wind turbines and
        /// hovering drones.</summary>
        private void FutureIsland(BuiltIsland island, Transform theme)
        {
            // Palette entries are fetched once and shared by every piece below; the glow flag
            // requests the glowing variant of a colour.
            var white = _palette.Get(GreyboxPalette.White);
            var glow = _palette.Get(new Color(.45f, .9f, 1f), glow: true);
            var amber = _palette.Get(new Color(.75f, .55f, 1f), glow: true);

            var towers = Summit(island, theme, "Towers");
            // Three towers, each with a light on top and rings going up them.
            float[] heights = { 16f, 22f, 12f };
            for (int i = 0; i < 3; i++)
            {
                // Rotating (0, 0, 5) about Y by 30°, 150° and 270° sets the three towers on a
                // circle of radius 5 around the group origin.
                var at = Quaternion.Euler(0f, i * 120f + 30f, 0f) * new Vector3(0f, 0f, 5f);
                // A Unity cylinder primitive is two units tall, so a Y scale of height/2 gives the
                // full height and a centre at height/2 puts the base at zero. Tower 1, for
                // example, is 22 tall with its centre at 11. Widths shrink by .4 per tower: 3.6,
                // 3.2, 2.8.
                Shapes.Solid(PrimitiveType.Cylinder, "Tower", towers, at + new Vector3(0f, heights[i] / 2f, 0f),
                    new Vector3(3.6f - i * .4f, heights[i] / 2f, 3.6f - i * .4f), white);
                // The sphere floats .6 above the tower top, and only the middle tower (i == 1)
                // takes amber instead of glow.
                Shapes.Visual(PrimitiveType.Sphere, "Top", towers, at + new Vector3(0f, heights[i] + .6f, 0f),
                    Vector3.one * (3.4f - i * .4f), i == 1 ? amber : glow);
                // Rings sit at quarter heights, so a 16-tall tower gets rings at 4, 8 and 12. Each
                // ring is .8 wider than its tower so it stands proud of the surface.
                for (int ring = 1; ring <= 3; ring++)
                    Shapes.Visual(PrimitiveType.Cylinder, "Ring", towers,
                        at + new Vector3(0f, heights[i] * ring / 4f, 0f),
                        new Vector3(4.4f - i * .4f, .12f, 4.4f - i * .4f), glow);
            }
            // Combining only after all three towers exist batches them as one group.
            Batching.Combine(towers.gameObject);
            // Reserves radius 9 around the centre so later IsFree checks on this island skip the
            // tower cluster.
            island.Take(island.Centre, 9f);

            // Light paths running outwards, each with a glowing strip.
            var paths = Shapes.Group("LightPaths", theme).transform;
            // Six paths at 60° steps, each running from the point At gives for JettyDeck out to
            // the point at .85.
            for (int i = 0; i < 6; i++)
            {
                var jetty = island.At(i * 60f, JettyDeck);
                var deck = island.At(i * 60f, .85f);
                // The difference vector sets both the path's length (its magnitude) and its
                // heading (LookRotation aligns the cube's local Z with it). The cube is centred
                // midway between the two ends.
                var between = Flat(deck - jetty);
                Shapes.Visual(PrimitiveType.Cube, "Path", paths, (jetty + deck) / 2f + Vector3.up * .03f,
                    new Vector3(1.6f, .04f, between.magnitude), _palette.Get(new Color(.85f, .9f, .95f)),
                    Quaternion.LookRotation(between.normalized));
                // The glow strip uses JettyDeck as its width and is raised above the path's centre
                // so the two surfaces don't share a plane.
                Shapes.Visual(PrimitiveType.Cube, "Glow", paths, (jetty + deck) / 2f + Vector3.up * .06f,
                    new Vector3(JettyDeck, .03f, between.magnitude), glow,
                    Quaternion.LookRotation(between.normalized));
            }
            Batching.Combine(paths.gameObject);

            // Solar fields wherever there is room for them.
            var cell = _palette.Get(new Color(.15f, .25f, .6f));
            // Three candidate bearings; a field is built only where a radius-4 circle is still
            // free, so zero to three fields may appear.
            foreach (float bearing in new[] { 90f, 150f, 210f })
            {
                var at = island.At(bearing, .6f);
                if (!island.IsFree(at, 4f)) continue;
                // The field is turned to face the island centre, so its rows run relative to that
                // direction rather than to world axes.
                var field = Shapes.Group("SolarField", theme, OnGround(at),
                    Quaternion.LookRotation(Flat(island.Centre - at))).transform;
                for (int row = 0; row < 3; row++)
                    for (int col = 0; col < 3; col++)
                    {
                        // A 3×3 grid centred on the group origin: x at -2.6, 0, 2.6 and z at -2.4,
                        // 0, 2.4.
                        var cellAt = new Vector3(-2.6f + col * 2.6f, 0f, -2.4f + row * 2.4f);
                        // Each leg spans y 0 to 1 (scale .5 on a two-unit cylinder), and the panel
                        // at 1.05 rests on it, tilted 28° about local X.
                        Shapes.Visual(PrimitiveType.Cylinder, "Leg", field, cellAt + new Vector3(0f, .5f, 0f), new Vector3(.1f, .5f, .1f), white);
                        Shapes.Solid(PrimitiveType.Cube, "Panel", field, cellAt + new Vector3(0f, 1.05f, 0f),
                            new Vector3(2.3f, .08f, 1.6f), cell, Quaternion.Euler(-28f, 0f, 0f));
                    }
                Batching.Combine(field.gameObject);
                // Reserves radius 5 around the finished field.
                island.Take(at, 5f);
            }

            // Wind turbines facing the city.
            foreach (float bearing in new[] { 60f, 250f, 300f })
            {
                // Turbines stand near the rim at .82 and face island.ToCity, with up to three
                // built depending on free space.
                var at = island.At(bearing, .82f);
                if (!island.IsFree(at, 2f)) continue;
                var turbine = Shapes.Group("WindTurbine", theme, OnGround(at),
                    Quaternion.LookRotation(island.ToCity)).transform;
                // The mast spans y 0 to 14, and the nacelle at 14.2 sits just on top of it.
                Shapes.Solid(PrimitiveType.Cylinder, "Mast", turbine, new Vector3(0f, 7f, 0f), new Vector3(.6f, 7f, .6f), white);
                Shapes.Visual(PrimitiveType.Capsule, "Nacelle", turbine, new Vector3(0f, 14.2f, 0f),
                    new Vector3(.8f, .9f, .8f), white, Quaternion.Euler(90f, 0f, 0f), true);
                // The rotor hub is one unit along the group's +Z, the side facing the city.
                var rotor = Shapes.Group("Rotor", turbine, new Vector3(0f, 14.2f, 1f)).transform;
                for (int blade = 0; blade < 3; blade++)
                {
                    // Blades are 120° apart about Z. Each is offset by 2.6, half its 5.2 length,
                    // so its root lies at the hub.
                    var spin = Quaternion.Euler(0f, 0f, blade * 120f);
                    Shapes.Visual(PrimitiveType.Cube, "Blade", rotor, spin * new Vector3(0f, 2.6f, 0f),
                        new Vector3(.45f, 5.2f, .08f), white, spin);
                }
                rotor.gameObject.AddComponent<Spinner>().degreesPerSecond =
                    new Vector3(0f, 0f, 60f + bearing % 20f); // a different pace each, so they do not lock together
                island.Take(at, 2f);
            }

            // Drones in a loose ring: little lights with prop arms.
            for (int i = 0; i < 6; i++)
            {
                // Drones sit at bearings 30°, 90° … 330° at fraction .45. Their heights above
                // ground cycle 3, 4, 5 via i % 3.
                var at = OnGround(island.At(i * 60f + 30f, .45f)) + new Vector3(0f, 3f + i % 3, 0f);
                var drone = Shapes.Group("Drone", theme, at).transform;
                // Even-indexed drones glow, odd ones use amber.
                Shapes.Visual(PrimitiveType.Sphere, "Core", drone, Vector3.zero, Vector3.one * .5f,
                    i % 2 == 0 ? glow : amber, null, true);
                // Four prop discs at 45°, 135°, 225° and 315°, each .45 out from the core and .12
                // above it.
                for (int arm = 0; arm < 4; arm++)
                    Shapes.Visual(PrimitiveType.Cylinder, "Prop", drone,
                        Quaternion.Euler(0f, arm * 90f + 45f, 0f) * new Vector3(0f, .12f, .45f),
                        new Vector3(.35f, .02f, .35f), white);
                // Each drone turns 90°/s about Y and bobs .4 units. bobSpeed runs 1.5, 1.7 … 2.5,
                // so no two drones bob at the same rate.
                var spinner = drone.gameObject.AddComponent<Spinner>();
                spinner.degreesPerSecond = new Vector3(0f, 90f, 0f);
                spinner.bobAmplitude = .4f;
                spinner.bobSpeed = 1.5f + i * .2f;
            }
        }

        // ------------------------------------------------------------------ props, seaside
        private void Cottage(Transform parent, Vector3 position, Quaternion rotation, Vector3 size,
            Color wall, Color roof)
        {
            // Placing the group first lets every part below be given in cottage-local space.
            var cottage = Shapes.Group("Cottage", parent).transform;
            cottage.SetPositionAndRotation(position, rotation);
            // The walls are .6 taller than size.y and centred .3 lower. That sinks their base to
            // -.6 while keeping the top at size.y, where the roof starts.
            Shapes.Bevel("Walls", cottage, new Vector3(0f, size.y / 2f - .3f, 0f),
                size + new Vector3(0f, .6f, 0f), .1f, _palette.Get(wall));
            // A gabled roof: two pitches meeting along the ridge.
            float rise = size.z * .36f;
            // Each roof slab spans the hypotenuse of the rise and half the depth. For size.z = 6,
            // rise = 2.16, pitch = √(2.16² + 3²) ≈ 3.70 and angle ≈ 35.8°. Because rise is always
            // .36 of the depth, that angle is the same for every size.
            float pitch = Mathf.Sqrt(rise * rise + size.z * size.z / 4f);
            float angle = Mathf.Atan2(rise, size.z / 2f) * Mathf.Rad2Deg;
            // The two slabs are centred a quarter depth either side and halfway up the rise, then
            // tilted by ±angle so they meet at the ridge. The extra .6 width and .5 length give
            // the eaves an overhang.
            for (int side = -1; side <= 1; side += 2)
                Shapes.Bevel("Roof", cottage, new Vector3(0f, size.y + rise / 2f, side * size.z / 4f),
                    new Vector3(size.x + .6f, .25f, pitch + .5f), .06f, _palette.Get(roof),
                    localRotation: Quaternion.Euler(side * angle, 0f, 0f));
            // The door and windows sit .02 proud of the front wall face at size.z/2.
            Shapes.Visual(PrimitiveType.Cube, "Door", cottage, new Vector3(0f, 1.05f, size.z / 2f + .02f),
                new Vector3(1.1f, 2.1f, .05f), _palette.Get(new Color(.35f, .22f, .14f)));
            for (int side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Cube, "Window", cottage,
                    new Vector3(side * size.x * .3f, size.y * .55f, size.z / 2f + .02f),
                    new Vector3(.9f, .8f, .05f), _palette.Get(new Color(1f, .88f, .55f), glow: true));
            Batching.Combine(cottage.gameObject);
        }

        private void CoastRocks(BuiltIsland island, Transform parent, int count, Color colour)
        {
            // Seeding from the island seed makes the same island get the same rocks on every
            // build.
            var rand = new System.Random(island.Data.Seed + 5);
            var group = Shapes.Group("CoastRocks", parent).transform;
            for (int i = 0; i < count; i++)
            {
                float bearing = (float)rand.NextDouble() * 360f;
                // Rejected bearings are not retried, so count is an upper limit rather than the
                // number of rocks placed.
                if (Mathf.Abs(Mathf.DeltaAngle(bearing, 0f)) < 18f) continue; // keep the jetty approach clear
                // The distance passed to PointAt lies between Coast + 1 and Coast + 7 along the
                // chosen bearing.
                var at = island.Shape.PointAt(island.Centre + island.Towards(bearing),
                    island.Coast + 1f + (float)rand.NextDouble() * 6f);
                if (!island.IsFree(at, 1.5f)) continue;
                // Sizes run from .9 to 2.7. The rock is .75 of its size tall and is lifted by a
                // quarter of its size.
                float size = .9f + (float)rand.NextDouble() * 1.8f;
                // rand.Next(25) yields 0–24, so rocks tilt up to 24° on X and Z with any yaw.
                Shapes.Solid(PrimitiveType.Cube, "Rock", group, OnGround(at) + Vector3.up * size * .25f,
                    new Vector3(size, size * .75f, size * .9f),
                    _palette.Get(Color.Lerp(colour, Color.white, .15f * (float)rand.NextDouble())),
                    Quaternion.Euler((float)rand.Next(25), (float)rand.Next(360), (float)rand.Next(25)));
            }
            Batching.Combine(group.gameObject);
        }

        private void Barrel(Transform parent, Vector3 position)
        {
            // The barrel is .9 tall. Hoops are its children, so their local ±.55 and 1.03 width
            // are scaled by the barrel and land just wider than it, near the ends.
            var go = Shapes.Solid(PrimitiveType.Cylinder, "Barrel", parent, position,
                new Vector3(.65f, .45f, .65f), _palette.Get(new Color(.66f, .43f, .25f)));
            for (int side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Cylinder, "Hoop", go.transform, new Vector3(0f, side * .55f, 0f),
                    new Vector3(1.03f, .06f, 1.03f), _palette.Get(GreyboxPalette.Dark));
            // A barrel weighs 6 and barely bounces at .05.
            IslandProp(go, 6f, .05f, "prop.barrel");
        }

        /// <summary>
        /// Expects go to already carry a Collider, since the surface settings are applied to
        /// GetComponent&lt;Collider&gt;(). maximumBounce is only enabled for bounciness above .3,
        /// and the prop can be grabbed but not lifted.
        /// </summary>
        private static void IslandProp(GameObject go, float mass, float bounciness, string id)
        {
            var body = go.AddComponent<Rigidbody>();
            body.mass = mass;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            PhysicsCompat.SetDamping(body, .05f, .3f);
            PhysicsCompat.SetSurface(go.GetComponent<Collider>(), .55f, bounciness, maximumBounce: bounciness > .3f);
            go.AddComponent<Grabbable>().Init(id, liftable: false);
        }

        private void IslandAnimal(Transform parent, string modelId, Vector3 position, float yaw,
            Vector3 areaCentre, Vector2 areaHalf, float areaYaw, float speed)
        {
            // Without an art source no animal is built at all.
            if (_art == null) return;
            var go = Shapes.Group("Animal", parent, position, Quaternion.Euler(0f, yaw, 0f));
            var piece = _art.Spawn(modelId, go.transform, Vector3.zero, 0f, ArtCollision.None);
            // If the model can't be spawned, the empty group is destroyed so no bare collider-less
            // object is left behind.
            if (piece == null) { UnityEngine.Object.Destroy(go); return; }
            var size = piece.WorldSize;
            // The box collider covers 80% of the model's footprint and its full height, with its
            // base at the group's pivot.
            var body = go.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, size.y / 2f, 0f);
            body.size = new Vector3(size.x * .8f, size.y, size.z * .8f);
            go.AddComponent<Rigidbody>();
            var wander = go.AddComponent<AreaWanderer>();
            // The wanderer roams the rectangle given by areaCentre, areaHalf and areaYaw at the
            // given speed. Ground is pointed at GroundAt for height lookups.
            wander.Init(null, areaCentre, areaHalf, areaYaw, speed, piece.Root, RailGradient);
            wander.Ground = GroundAt;
        }

        /// <summary>
        /// The switch on the theme string is case-sensitive. It returns true after building a known
        /// theme and false, building nothing, for any other string.
        /// </summary>
        private bool BuildFarIslandTheme(BuiltIsland island, Transform theme)
        {
            switch (island.Theme)
            {
                case "airport": AirportIsland(island, theme); return true;
                case "moai": MoaiIsland(island, theme); return true;
                case "galapagos": GalapagosIsland(island, theme); return true;
                case "madagascar": MadagascarIsland(island, theme); return true;
                case "outback": OutbackIsland(island, theme); return true;
                case "torii": ToriiIsland(island, theme); return true;
                case "tulips": TulipsIsland(island, theme); return true;
                case "komodo": KomodoIsland(island, theme); return true;
                case "aurora": AuroraIsland(island, theme); return true;
                case "saint_michel": SaintMichelIsland(island, theme); return true;
                default: return false;
            }
        }

        /// <summary>
        /// Post spans y 0 to 1.6 with the sign centred at 1.7. The label sits .06 forward, just in
        /// front of the sign's face at .04.
        /// </summary>
        private void Board(Transform parent, Vector3 at, string key)
        {
            var board = Shapes.Group("Board", parent, at).transform;
            var wood = _palette.Get(new Color(.3f, .2f, .12f));
            Shapes.Solid(PrimitiveType.Cylinder, "Post", board, new Vector3(0f, .8f, 0f), new Vector3(.1f, .8f, .1f), wood);
            Shapes.Bevel("Sign", board, new Vector3(0f, 1.7f, 0f), new Vector3(2.4f, .6f, .08f), .02f,
                _palette.Get(new Color(.96f, .9f, .75f)));
            Shapes.ExtrudedLabel(_context.Text.Get(key), board, new Vector3(0f, 1.7f, .06f), .22f,
                new Color(.3f, .2f, .12f), new Color(.2f, .13f, .08f), .02f, _context.Fonts.Heavy);
        }

        private void AirportIsland(BuiltIsland island, Transform theme)
        {
            // The runway group is oriented along island.Towards(50f), so all runway coordinates
            // below are along and across the strip.
            var asphalt = _palette.Get(new Color(.24f, .25f, .27f));
            var paint = _palette.Get(GreyboxPalette.White);

            // The runway, lit at night along both edges.
            var runway = Shapes.Group("Runway", theme, OnGround(island.Centre),
                Quaternion.LookRotation(island.Towards(50f))).transform;
            // Asphalt is 10 wide and 70 long, spanning z -35 to 35.
            Shapes.Visual(PrimitiveType.Cube, "Asphalt", runway, new Vector3(0f, .03f, 0f),
                new Vector3(10f, .04f, 70f), asphalt);
            // Dashes start at -25 and step by 6, giving nine at -25, -19 … 23. The next value, 29,
            // fails the < 26 test.
            for (float z = -25f; z < 26f; z += 6f)
                Shapes.Visual(PrimitiveType.Cube, "CentreLine", runway, new Vector3(0f, .06f, z),
                    new Vector3(.3f, .02f, 3f), paint);
            // Six threshold bars per end at x -3.75 to 3.75 in 1.5 steps, each centred 32 from the
            // middle.
            foreach (int end in new[] { -1, 1 })
                for (int i = 0; i < 6; i++)
                    Shapes.Visual(PrimitiveType.Cube, "Threshold", runway, new Vector3(-3.75f + i * 1.5f,
                        .06f, end * 32f), new Vector3(.7f, .02f, 4f), paint);
            var lights = _palette.Get(new Color(1f, .85f, .4f), glow: true);
            // Eleven light positions per edge (z -35 to 35 in steps of 7), set at x ±5.3, just
            // outside the 5-unit half-width.
            for (float z = -35f; z <= 35f; z += 7f)
                foreach (int side in new[] { -1, 1 })
                    Shapes.Visual(PrimitiveType.Cube, "EdgeLight", runway, new Vector3(side * 5.3f, .12f, z),
                        Vector3.one * .22f, lights);
            // The following loop reserves eleven overlapping radius-6 circles at 7-unit steps
            // along the centre line. TransformPoint carries them through the runway's rotation
            // into island space.
            Batching.Combine(runway.gameObject);
            // Mark the strip so nothing ground-level grows into it.
            for (float z = -35f; z <= 35f; z += 7f) island.Take(runway.TransformPoint(new Vector3(0f, 0f, z)), 6f);

            // A small hangar on the grass overlooking the runway.
            var hangarAt = island.At(165f, .6f);
            var hangar = Facing(theme, "Hangar", island, hangarAt);
            var grey = _palette.Get(new Color(.75f, .77f, .8f));
            // Side walls stand at x ±7 and the back wall at z -6, leaving the +Z side open as the
            // doorway.
            foreach (int side in new[] { -1, 1 })
                Shapes.Solid(PrimitiveType.Cube, "Wall", hangar, new Vector3(side * 7f, 2.5f, 0f),
                    new Vector3(.3f, 5f, 12f), grey);
            Shapes.Solid(PrimitiveType.Cube, "Back", hangar, new Vector3(0f, 2.5f, -6f),
                new Vector3(14.3f, 5f, .3f), grey);
            // Rotated 90° about X, the cylinder's axis runs along Z, about 12 long. Centred at y
            // 5, only its upper half shows above the walls as a vaulted roof.
            Shapes.Solid(PrimitiveType.Cylinder, "Roof", hangar, new Vector3(0f, 5f, 0f),
                new Vector3(14.3f, 6f, 5f), grey, Quaternion.Euler(90f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cube, "Floor", hangar, new Vector3(0f, .04f, 0f),
                new Vector3(13.6f, .05f, 11.6f), _palette.Get(new Color(.55f, .56f, .58f)));
            // The board stands just outside the front-left corner of the hangar.
            Board(hangar, new Vector3(-8.5f, 0f, 6.5f), "airport.hangar");
            Batching.Combine(hangar.gameObject);
            island.Take(hangarAt, 9f);

            // A little plane on the grass in front of the hangar.
            var loopAt = island.At(165f, .4f);
            // On the same bearing as the hangar but nearer the centre (.4 versus .6), so the plane
            // sits in front of it.
            var loop = Facing(theme, "LightPlane", island, loopAt);
            LightPlane(loop, new Color(.85f, .15f, .15f));
            island.Take(loopAt, 5.5f);

            // Control tower, tall enough to wave at.
            var towerAt = island.At(-95f, .5f);
            var tower = Facing(theme, "ControlTower", island, towerAt);
            // The shaft spans y 0 to 10, the glowing cab 10 to 12.4, then the cap at 12.6. The
            // mast runs 12.8 to 15.2, topped by the beacon at 15.3.
            Shapes.Solid(PrimitiveType.Cylinder, "Shaft", tower, new Vector3(0f, 5f, 0f), new Vector3(3f, 5f, 3f),
                _palette.Get(new Color(.92f, .9f, .86f)));
            Shapes.Solid(PrimitiveType.Cylinder, "Cab", tower, new Vector3(0f, 11.2f, 0f), new Vector3(5f, 1.2f, 5f),
                _palette.Get(new Color(.35f, .6f, .75f), glow: true));
            Shapes.Solid(PrimitiveType.Cylinder, "Top", tower, new Vector3(0f, 12.6f, 0f), new Vector3(5.6f, .2f, 5.6f),
                _palette.Get(new Color(.3f, .3f, .32f)));
            Shapes.Visual(PrimitiveType.Cylinder, "Mast", tower, new Vector3(0f, 14f, 0f), new Vector3(.1f, 1.2f, .1f),
                _palette.Get(new Color(.3f, .3f, .32f)));
            Shapes.Visual(PrimitiveType.Sphere, "Beacon", tower, new Vector3(0f, 15.3f, 0f), Vector3.one * .4f,
                _palette.Get(new Color(1f, .2f, .15f), glow: true));
            Board(tower, new Vector3(0f, 0f, 2.6f), "airport.tower");
            Batching.Combine(tower.gameObject);
            island.Take(towerAt, 4f);

            // A striped windsock.
            var sockAt = island.At(20f, .55f);
            var sock = Facing(theme, "Windsock", island, sockAt);
            Shapes.Solid(PrimitiveType.Cylinder, "Pole", sock, new Vector3(0f, 2.5f, 0f), new Vector3(.12f, 2.5f, .12f), paint);
            var stripe = _palette.Get(new Color(1f, .45f, .1f));
            // Each ring steps .5 outward, drops .08 and narrows by .12. Tilted 85° about Z they
            // form a tapering, nearly horizontal sock with alternating colours.
            for (int i = 0; i < 4; i++)
                Shapes.Visual(PrimitiveType.Cylinder, "Ring", sock, new Vector3(.45f + i * .5f, 4.8f - i * .08f, 0f),
                    new Vector3(.7f - i * .12f, .25f, .7f - i * .12f),
                    i % 2 == 0 ? stripe : paint, Quaternion.Euler(0f, 0f, 85f));
            Batching.Combine(sock.gameObject);
            island.Take(sockAt, 1.5f);
        }

        private void LightPlane(Transform plane, Color colour)
        {
            var body = _palette.Get(colour);
            var paint = _palette.Get(GreyboxPalette.White);
            var dark = _palette.Get(new Color(.15f, .15f, .17f));
            // Everything is headed along +Z so it lines up with the island's "towards the city".
            Shapes.Solid(PrimitiveType.Capsule, "Fuselage", plane, new Vector3(0f, 1.5f, 0f),
                new Vector3(1.3f, 3.3f, 1.4f), paint, Quaternion.Euler(90f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Sphere, "Canopy", plane, new Vector3(0f, 2.15f, .6f),
                new Vector3(1f, .7f, 1.6f), _palette.Get(new Color(.55f, .75f, .9f)), null, true);
            Shapes.Solid(PrimitiveType.Cube, "Wing", plane, new Vector3(0f, 1.1f, .4f), new Vector3(9f, .14f, 1.5f), body);
            Shapes.Visual(PrimitiveType.Cube, "Stabiliser", plane, new Vector3(0f, 1.8f, -2.9f),
                new Vector3(3.2f, .1f, .8f), body);
            Shapes.Visual(PrimitiveType.Cube, "Fin", plane, new Vector3(0f, 2.5f, -3f), new Vector3(.1f, 1.4f, .9f), body);
            Shapes.Visual(PrimitiveType.Cube, "Stripe", plane, new Vector3(0f, 1.5f, 0f),
                new Vector3(1.32f, .18f, 5f), body);
            // The propeller at the nose.
            var prop = Shapes.Group("Propeller", plane, new Vector3(0f, 1.5f, 3.35f)).transform;
            Shapes.Visual(PrimitiveType.Sphere, "Spinner", prop, Vector3.zero, Vector3.one * .45f, body, null, true);
            // A single static blade tilted 30°. Unlike the turbine rotors, nothing spins it.
            Shapes.Visual(PrimitiveType.Cube, "Blade", prop, new Vector3(0f, 0f, .1f), new Vector3(.18f, 2.2f, .06f), dark,
                Quaternion.Euler(0f, 0f, 30f));
            // Little wheels under the wings and the nose.
            foreach (var at in new[] { new Vector3(-1.3f, .5f, .5f), new Vector3(1.3f, .5f, .5f), new Vector3(0f, .5f, 2.6f) })
            {
                // Each leg rises from its wheel point. The wheel is turned 90° about Z so its axle
                // runs sideways.
                Shapes.Visual(PrimitiveType.Cylinder, "Leg", plane, at + new Vector3(0f, .15f, 0f), new Vector3(.08f, .35f, .08f), dark);
                Shapes.Visual(PrimitiveType.Cylinder, "Wheel", plane, at + new Vector3(0f, -.2f, 0f), new Vector3(.6f, .1f, .6f), dark,
                    Quaternion.Euler(0f, 0f, 90f));
            }
            Batching.Combine(plane.gameObject);
        }

        private void MoaiIsland(BuiltIsland island, Transform theme)
        {
            var stone = new Color(.42f, .4f, .37f);
            var plate = _palette.Get(new Color(.55f, .52f, .48f));

            // The ahu: a long stone platform with moai set along it.
            var ahu = island.At(180f, .66f);
            var ahuGroup = Facing(theme, "Ahu", island, ahu);
            // The platform is 19 long and 1 tall, and the moai are placed on its top at y 1.
            Shapes.Solid(PrimitiveType.Cube, "Platform", ahuGroup, new Vector3(0f, .5f, 0f),
                new Vector3(19f, 1f, 3.2f), plate);
            // Seven moai at x -7.8 to 7.8 in 2.6 steps. The third argument cycles 1, 1.08, 1.16,
            // and hats go on indices 2 and 5.
            for (int i = 0; i < 7; i++)
                Moai(ahuGroup, new Vector3(-7.8f + i * 2.6f, 1f, 0f), 1f + (i % 3) * .08f,
                    hat: i == 2 || i == 5, stone);
            Batching.Combine(ahuGroup.gameObject);
            island.Take(ahu, 10f);

            // A quarry with figures turned away and sunk part way into the ground.
            for (int i = 0; i < 4; i++)
            {
                // Four quarry figures at bearings 60°, 82°, 104° and 126°, all at TubeClimb.
                var at = island.At(60f + i * 22f, TubeClimb);
                var bay = Facing(theme, "QuarryMoai", island, at);
                // Turning 180° faces each figure away from the direction Facing gave it. The
                // second rotation then leans them -8°, -3°, 2° and 7° about local X.
                bay.Rotate(0f, 180f, 0f);
                bay.Rotate(-8f + i * 5f, 0f, 0f);
                // The figure is set 1.6 below the group origin so it sits part way into the
                // ground.
                Moai(bay, new Vector3(0f, -1.6f, 0f), .95f, hat: false, stone);
                Batching.Combine(bay.gameObject);
                island.Take(at, 2f);
            }
        }
    }
}
