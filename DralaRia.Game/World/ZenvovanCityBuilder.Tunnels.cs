/*
 * Builds parts of the world from code: tunnels between islands, the central plaza and the English
 * café. Build drains the BuildInParts sequence in one call, and Part turns a running counter into
 * a progress value for that sequence. Tunnel samples a path over the terrain, raises it to a slope
 * limit, merges straight runs into box segments and emits one multi-material mesh with a collider,
 * then adds a mouth at each end and a gate at each end when the islands sit on different rings.
 * BuildPlaza and BuildEnglishCafe place primitives through the shared palette, and hook lamps,
 * buttons, NPCs, drops and discovery zones into other systems.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Cameras;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using UnityEngine;

namespace DralaRia.Game.World
{
    // Builds the open world in code: the plaza, the English café and the tunnels between islands.
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Starts as the empty catalog rather than null, so code that reads it before a catalog is
        /// assigned sees no islands instead of failing.
        /// </summary>
        private ArchipelagoCatalog _archipelago = ArchipelagoCatalog.Empty;
        private readonly List<BuiltIsland> _builtIslands = new List<BuiltIsland>();
        private readonly Dictionary<string, Pose> _islandAnchors = new Dictionary<string, Pose>();
        private readonly Dictionary<string, Pose> _eraAnchors = new Dictionary<string, Pose>();
        private readonly Dictionary<string, Transform> _halls = new Dictionary<string, Transform>();
        private readonly Dictionary<string, NpcCharacter> _givers = new Dictionary<string, NpcCharacter>();
        private IslandLayout _island = new IslandLayout();
        private CityRings _rings = CityRings.Default();
        private SkillBuildingCatalog _skillBuildings = SkillBuildingCatalog.Empty;
        private readonly List<(string, Vector3)> _thirdRingPlaces = new List<(string, Vector3)>();
        private readonly Dictionary<string, (Vector3 Position, Quaternion Rotation)> _thirdRingFrames = new Dictionary<string, (Vector3 Position, Quaternion Rotation)>();
        private readonly List<Plot> _ringPlots = new List<Plot>();
        private readonly List<(Vector3, Vector3)> _ringPaths = new List<(Vector3, Vector3)>();
        private readonly List<(Vector3, float, Vector3, Vector3)> _thirdRingPlots = new List<(Vector3, float, Vector3, Vector3)>();

        public ZenvovanCityBuilder(GameContext context, TimeWorlds timeWorlds)
        {
            _timeWorlds = timeWorlds;
            _context = context;
            _palette = context.Palette;
            _art = context.Art;
            _landmarks = new LandmarkBuilder(_palette, context.Fonts.Heavy);
        }

        /// <summary>
        /// The spawn sits 9 m along -Z from the origin, where the plaza is centred. That is inside
        /// the 15 m paving radius and outside the 3.5 m fountain basin, and the identity rotation
        /// faces +Z, toward the fountain.
        /// </summary>
        public Vector3 SpawnPosition => new Vector3(0f, 0.1f, -9f);

        public Quaternion SpawnRotation => Quaternion.identity;

        public Transform Root => _root;

        /// <summary>
        /// Each progress float yielded by BuildInParts is discarded; only the side effects matter
        /// here, and the root left in _root is returned.
        /// </summary>
        public Transform Build()
        {
            foreach (float _ in BuildInParts())
            {
            }
            return _root;
        }

        /// <summary>
        /// The counter is incremented before the division, so the first call already reports a
        /// share above zero. The value is capped at 0.99, so this step never reports the build as
        /// finished, even if more parts run than ExpectedParts counts.
        /// </summary>
        private float Part()
        {
            return Mathf.Min(0.99f, ++_parts / ExpectedParts);
        }

        /// <summary>
        /// Endpoints a and b come from the caller; from and to only supply ids for names, mouths,
        /// the ring check and the log.
        /// </summary>
        private void Tunnel(Transform group, BuiltIsland from, BuiltIsland to, Vector3 a, Vector3 b)
        {
            // The direction and length come from Flat(b - a). Side is the cross of world up with
            // forward, so a forward of +Z gives a side of +X.
            Vector3 run = Flat(b - a);
            float length = run.magnitude;
            Vector3 forward = run / length;
            Vector3 side = Vector3.Cross(Vector3.up, forward);
            // At least two samples are taken. With a TubeStep of 4 and a length of 50, count is
            // ceil(12.5) + 1 = 14, which gives a spacing of 50 / 13, about 3.85 m.
            int count = Mathf.Max(2, Mathf.CeilToInt(length / TubeStep) + 1);
            Vector3[] points = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 at = a + forward * (length * i / (count - 1));
                // Each sample checks the ground under the centre and just past each wall, 0.3 m
                // beyond half the width. It keeps the highest of these and the sea floor, then
                // lifts the point 0.05 m, so neither wall edge cuts into terrain.
                float floor = SeaFloorY;
                for (int s = -1; s <= 1; s++)
                {
                    Vector3 probe = at + side * (s * (TubeWidth / 2f + 0.3f));
                    floor = Mathf.Max(floor, GroundAt(probe.x, probe.z));
                }
                points[i] = new Vector3(at.x, floor + 0.05f, at.z);
            }

            // maxStep is the allowed height change between neighbours: the climb rate times the
            // sample spacing. The forward pass lifts points that fall too steeply after a high
            // one, and the backward pass lifts points before a high one. Both passes only raise
            // heights, so terrain clearance is kept. With maxStep 1, heights 0, 3, 0 become 0, 3,
            // 2 after the forward pass and 2, 3, 2 after the backward pass.
            float maxStep = TubeClimb * length / (count - 1);
            for (int i = 1; i < count; i++)
            {
                points[i].y = Mathf.Max(points[i].y, points[i - 1].y - maxStep);
            }
            for (int i = count - 2; i >= 0; i--)
            {
                points[i].y = Mathf.Max(points[i].y, points[i + 1].y - maxStep);
            }

            Transform tunnel = Shapes.Group("Tunnel_" + Short(from.Data.Id) + "_" + Short(to.Data.Id), group, Vector3.zero).transform;
            MeshBoxes shell = new MeshBoxes();
            MeshBoxes windows = new MeshBoxes();
            MeshBoxes lightStrip = new MeshBoxes();
            MeshBoxes ribs = new MeshBoxes();
            MeshBoxes piers = new MeshBoxes();
            float outer = TubeWidth + 0.6f;

            // Segments are grown greedily. From start, end advances while every interior sample
            // stays on the straight line to the candidate and the chord is at most 24 m. Adjacent
            // segments share their boundary sample because start becomes end.
            int start = 0;
            while (start < count - 1)
            {
                int end = start + 1;
                while (end + 1 < count && Straight(points, start, end + 1) && Vector3.Distance(points[start], points[end + 1]) <= 24f)
                {
                    end++;
                }
                Vector3 first = points[start];
                Vector3 last = points[end];
                Vector3 span = last - first;
                float spanLength = span.magnitude;
                // The rotation follows the segment's pitch as well as its heading. Depth adds 0.35
                // m beyond the span so that neighbouring boxes overlap at the joints.
                Quaternion turn = Quaternion.LookRotation(span / spanLength, Vector3.up);
                Vector3 middle = (first + last) / 2f;
                float depth = spanLength + 0.35f;

                // Maps segment-local offsets (x across, y up, z along) to world space around the
                // segment midpoint, so every box below is written in tunnel-local terms.
                void Add(MeshBoxes boxes, Vector3 local, Vector3 size) => boxes.Box(middle + turn * local, turn, size);

                // The floor and roof slabs sit just below 0 and just above TubeHeight. The two
                // side walls are placed at ±2.25 m.
                Add(shell, new Vector3(0f, -0.15f, 0f), new Vector3(outer, TubeWall, depth));
                Add(shell, new Vector3(0f, TubeHeight + 0.15f, 0f), new Vector3(outer, TubeWall, depth));
                for (int s = -1; s <= 1; s += 2)
                {
                    Add(shell, new Vector3(s * 4.5f / 2f, 1.7f, 0f), new Vector3(TubeWall, TubeHeight, depth));
                    // Windows are skipped on spans of 1.2 m or less, and are 0.8 m shorter than
                    // the span so that solid wall remains at both ends.
                    if (spanLength > 1.2f)
                    {
                        Add(windows, new Vector3(s * 4.5f / 2f, 1.768f, 0f), new Vector3(0.36f, 1.7f, spanLength - 0.8f));
                    }
                }
                Add(lightStrip, new Vector3(0f, TubeHeight - 0.03f, 0f), new Vector3(0.45f, 0.06f, Mathf.Max(0.2f, spanLength - 0.3f)));
                // Only called when a sea exists. It passes an oriented box around the tube
                // interior whose extents are half the width, height and depth plus small margins.
                _sea?.AddDry(middle + turn * new Vector3(0f, 1.7f, 0f), turn, new Vector3(TubeWidth / 2f + 0.1f, TubeHeight / 2f + 0.2f, depth / 2f));

                // Ribs are placed every 4 m from the segment's start; offset re-centres that
                // distance on the midpoint. Each rib is a top bar plus two side posts.
                for (float along = 0f; along < spanLength; along += 4f)
                {
                    Vector3 offset = new Vector3(0f, 0f, along - spanLength / 2f);
                    Add(ribs, offset + new Vector3(0f, 3.78f, 0f), new Vector3(outer + 0.3f, 0.16f, 0.35f));
                    for (int s = -1; s <= 1; s += 2)
                    {
                        Add(ribs, offset + new Vector3(s * (outer / 2f + 0.08f), 1.7f, 0f), new Vector3(0.16f, 4f, 0.35f));
                    }
                    Vector3 rib = middle + turn * offset;
                    float ground = GroundAt(rib.x, rib.z);
                    // Piers are added only where the tube's underside, 0.3 m below the floor line,
                    // clears the ground by at least 0.6 m. With a rib at y 5 and ground at 2, the
                    // gap is 2.7. Each pier is centred at y 3.35 and is 3.0 tall, so it overruns
                    // by 0.15 m at each end. The piers use the tunnel-wide horizontal side and
                    // stay upright whatever the pitch.
                    if (rib.y - 0.3f - ground >= 0.6f)
                    {
                        for (int s = -1; s <= 1; s += 2)
                        {
                            Vector3 foot = rib + side * (s * (outer / 2f - 0.4f));
                            piers.Box(new Vector3(foot.x, (ground + rib.y - 0.3f) / 2f, foot.z), Quaternion.identity, new Vector3(0.4f, rib.y - 0.3f - ground + 0.3f, 0.4f));
                        }
                    }
                }
                start = end;
            }

            // The five box sets become the submeshes of one mesh, in the same order as the five
            // materials below: shell, windows, light strip, ribs, piers. Reordering either list
            // mismatches the materials.
            GameObject tube = new GameObject("Tube");
            tube.transform.SetParent(tunnel, false);
            tube.AddComponent<MeshFilter>().sharedMesh = MeshBoxes.Build("Tunnel", new[] { shell, windows, lightStrip, ribs, piers });
            Material wall = _palette.Get(new Color(0.82f, 0.85f, 0.88f), false);
            tube.AddComponent<MeshRenderer>().sharedMaterials = new[]
            {
                wall,
                _palette.Get(new Color(0.25f, 0.6f, 0.85f), true),
                _palette.Get(new Color(1f, 0.95f, 0.8f), true),
                _palette.Get(new Color(0.3f, 0.34f, 0.4f), false),
                _palette.Get(GreyboxPalette.Stone, false)
            };
            // The collider is built only from the shell and piers, so windows, the light strip and
            // ribs add no collision.
            tube.AddComponent<MeshCollider>().sharedMesh = MeshBoxes.Build("TunnelShell", new[] { shell, piers });

            // Each mouth is given its own end sample and the sample next to it, so that it faces
            // away from the tube, and it is labelled with the island at the other end.
            TunnelMouth(tunnel, from, to, points[0], points[1]);
            TunnelMouth(tunnel, to, from, points[count - 1], points[count - 2]);
            // Tunnels that link islands on different rings get a gate at both ends.
            if (from.Data.Ring != to.Data.Ring)
            {
                ShutTunnel(tunnel, points[0], points[1]);
                ShutTunnel(tunnel, points[count - 1], points[count - 2]);
            }
            _context.Log.Info($"Archipelago: tunnel from {Short(from.Data.Id)} to {Short(to.Data.Id)}, {length:0} m.");
        }

        /// <summary>
        /// Only heights are compared, because the samples already lie on one horizontal line. Every
        /// sample strictly between the two ends must be within 0.08 m of the linear height between
        /// them. With adjacent indices the loop is empty and the result is true.
        /// </summary>
        private static bool Straight(Vector3[] points, int from, int to)
        {
            for (int i = from + 1; i < to; i++)
            {
                float t = (float)(i - from) / (to - from);
                if (Mathf.Abs(points[i].y - Mathf.Lerp(points[from].y, points[to].y, t)) > 0.08f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The gate group faces outward from the tube end. The shutter sits 0.4 m inside along
        /// local -Z and spans slightly more than the tube's cross-section.
        /// </summary>
        private void ShutTunnel(Transform tube, Vector3 end, Vector3 next)
        {
            Vector3 outward = Flat(end - next).normalized;
            Transform gate = Shapes.Group("Gate", tube, end, Quaternion.LookRotation(outward)).transform;
            Transform wall = Shapes.Group("Wall", gate, Vector3.zero).transform;
            Shapes.Solid(PrimitiveType.Cube, "Shutter", wall, new Vector3(0f, 1.7f, -0.4f), new Vector3(TubeWidth + 0.2f, TubeHeight + 0.2f, 0.25f), _palette.Get(new Color(0.55f, 0.58f, 0.62f), false));
            Material stripe = _palette.Get(new Color(0.98f, 0.8f, 0.15f), false);
            // Hazard stripes start at 0.6 m and repeat every 1.1 m while they stay below
            // TubeHeight.
            for (float y = 0.6f; y < TubeHeight; y += 1.1f)
            {
                Shapes.Visual(PrimitiveType.Cube, "Stripe", wall, new Vector3(0f, y, -0.25f), new Vector3(TubeWidth, 0.3f, 0.05f), stripe);
            }
            // The board stands 4 m outside the tube and receives the wall object along with
            // TunnelGate.
            GateBoard(gate, new Vector3(0f, 0f, 4f), Quaternion.identity, TunnelGate, new[] { wall.gameObject });
        }

        /// <summary>
        /// Builds the frame, label, ramp and lamps at one tube end in the mouth's local frame, with
        /// +Z pointing away from the tube.
        /// </summary>
        private void TunnelMouth(Transform tube, BuiltIsland island, BuiltIsland other, Vector3 end, Vector3 next)
        {
            Vector3 outward = Flat(end - next).normalized;
            Transform mouth = Shapes.Group("Mouth_" + Short(island.Data.Id), tube, end, Quaternion.LookRotation(outward)).transform;
            Material frame = _palette.Get(new Color(0.2f, 0.42f, 0.7f), false);
            float opening = TubeWidth + 0.6f;
            for (int s = -1; s <= 1; s += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "Pillar", mouth, new Vector3(s * (opening / 2f + 0.3f), 2f, 0.2f), new Vector3(0.6f, TubeHeight + 1.2f, 0.9f), frame);
            }
            Shapes.Solid(PrimitiveType.Cube, "Lintel", mouth, new Vector3(0f, 4.3f, 0.2f), new Vector3(opening + 1.8f, 1.1f, 0.9f), frame);
            // The label text is the localized "tunnel.to" format, filled with the localized name
            // of the island at the opposite end.
            Shapes.ExtrudedLabel(_context.Text.Format("tunnel.to", new object[] { _context.Text.Get(other.Data.NameKey) }), mouth, new Vector3(0f, 4.3f, 0.68f), 0.32f, Color.white, new Color(0.7f, 0.8f, 0.9f), 0.03f, _context.Fonts.Heavy, true);
            // The ramp is tilted 3 degrees about X and reaches 2.4 m outward from the mouth.
            Shapes.Bevel("Ramp", mouth, new Vector3(0f, -0.08f, 1.2f), new Vector3(TubeWidth, 0.16f, 2.4f), 0.03f, _palette.Get(GreyboxPalette.Stone, false), true, Quaternion.Euler(3f, 0f, 0f));
            for (int s = -1; s <= 1; s += 2)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Lamp", mouth, new Vector3(s * (opening / 2f + 0.3f), 5.15f, 0.2f), Vector3.one * 0.45f, _palette.Get(new Color(0.6f, 0.85f, 1f), true));
            }
            // Batching is run only after every child of the mouth has been created, so all of them
            // can be included.
            Batching.Combine(mouth.gameObject);
            // Take is called on this island twice: at the mouth with 6 and at a point 4 m outward
            // with 3.
            island.Take(end, 6f);
            island.Take(end + outward * 4f, 3f);
        }

        /// <summary>
        /// Everything is built around the world origin under one Plaza group. The fountain stack
        /// rises from the basin to the bowl, with a spinning, bobbing jet sphere on top.
        /// </summary>
        private void BuildPlaza()
        {
            Transform plaza = Shapes.Group("Plaza", _root, Vector3.zero).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Paving", plaza, new Vector3(0f, 0.03f, 0f), new Vector3(30f, 0.03f, 30f), _palette.Get(GreyboxPalette.Plaza, false));
            Shapes.Visual(PrimitiveType.Cylinder, "Ring", plaza, new Vector3(0f, 0.035f, 0f), new Vector3(20f, 0.03f, 20f), _palette.Get(new Color(0.95f, 0.85f, 0.65f), false));
            Discovery(plaza, "location.plaza", "place.plaza", Vector3.zero, new Vector3(26f, 4f, 26f));
            Shapes.Solid(PrimitiveType.Cylinder, "Basin", plaza, new Vector3(0f, 0.35f, 0f), new Vector3(7f, 0.35f, 7f), _palette.Get(GreyboxPalette.Stone, false));
            Shapes.Visual(PrimitiveType.Cylinder, "Water", plaza, new Vector3(0f, 0.71f, 0f), new Vector3(6.2f, 0.02f, 6.2f), _palette.Get(GreyboxPalette.Water, false));
            // The renderer is destroyed but the collider is kept, leaving an invisible solid
            // column over the water surface.
            Object.Destroy(Shapes.Solid(PrimitiveType.Cylinder, "WaterWall", plaza, new Vector3(0f, 1.6f, 0f), new Vector3(6.2f, 1.6f, 6.2f), _palette.Get(GreyboxPalette.Water, false)).GetComponent<MeshRenderer>());
            Shapes.Solid(PrimitiveType.Cylinder, "Column", plaza, new Vector3(0f, 1.3f, 0f), new Vector3(0.8f, 1.3f, 0.8f), _palette.Get(GreyboxPalette.Stone, false));
            Shapes.Solid(PrimitiveType.Cylinder, "Bowl", plaza, new Vector3(0f, 2.6f, 0f), new Vector3(2.6f, 0.15f, 2.6f), _palette.Get(GreyboxPalette.Stone, false));
            GameObject jet = Shapes.Visual(PrimitiveType.Sphere, "Jet", plaza, new Vector3(0f, 3.2f, 0f), new Vector3(0.9f, 1.1f, 0.9f), _palette.Get(GreyboxPalette.Water, true));
            Spinner jetSpin = jet.AddComponent<Spinner>();
            jetSpin.degreesPerSecond = new Vector3(0f, 40f, 0f);
            jetSpin.bobAmplitude = 0.25f;
            jetSpin.bobSpeed = 3f;

            // Eight lamp posts stand 13.5 m out, offset by half a step (22.5 degrees) so that none
            // lies on an axis. Benches sit at 82 percent of that radius, about 11.07 m, and face
            // the centre. Index 5, at 247.5 degrees, gets no bench.
            Light[] lights = new Light[8];
            for (int i = 0; i < 8; i++)
            {
                float angle = (i + 0.5f) * Mathf.PI * 2f / 8f;
                Vector3 position = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 13.5f;
                lights[i] = LampPost(plaza, position);
                if (i != 5)
                {
                    Bench(plaza, position * 0.82f, Quaternion.LookRotation(-position));
                }
            }
            // The same array that the button recolours is handed to the day cycle.
            _dayCycle.AddLamps(lights);

            // The press handler closes over colorIndex, the lamp array, the jet renderer and the
            // spinner. Each press cycles the index 0 to 1 to 2 to 3 and back to 0, swaps the jet
            // material, and uses the gentle 0.25 bob only for the base water colour. It also tints
            // every lamp 60 percent of the way from warm white toward the chosen colour.
            Transform button = Shapes.Group("FountainButton", plaza, new Vector3(4.6f, 0f, -2.4f)).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Base", button, new Vector3(0f, 0.25f, 0f), new Vector3(0.9f, 0.25f, 0.9f), _palette.Get(GreyboxPalette.Dark, false));
            Transform cap = Shapes.Visual(PrimitiveType.Cylinder, "Cap", button, new Vector3(0f, 0.5f, 0f), new Vector3(0.65f, 0.12f, 0.65f), _palette.Get(new Color(1f, 0.25f, 0.3f), true)).transform;
            Color[] colors = { GreyboxPalette.Water, new Color(1f, 0.5f, 0.8f), new Color(1f, 0.85f, 0.2f), new Color(0.5f, 1f, 0.5f) };
            int colorIndex = 0;
            Renderer jetRenderer = jet.GetComponent<Renderer>();
            button.gameObject.AddComponent<PressButton>().Init("button.fountain", cap, (Interactor presser) =>
            {
                colorIndex = (colorIndex + 1) % colors.Length;
                jetRenderer.sharedMaterial = _palette.Get(colors[colorIndex], true);
                jetSpin.bobAmplitude = colorIndex == 0 ? 0.25f : 0.6f;
                foreach (Light light in lights)
                {
                    light.color = Color.Lerp(new Color(1f, 0.85f, 0.6f), colors[colorIndex], 0.6f);
                }
                presser.Player.Toasts.Push(_context.Text.Get("button.fountain"), "sparkle");
            });

            WindRose(plaza);
            Vector3 booth = OnRing(13.2f, 240f);
            PhoneBooth(plaza, booth, Quaternion.LookRotation(-booth));

            // Six stones stand 60 degrees apart at 7.2 m, turned by 0.3 rad. Their heights cycle
            // through 0.35, 0.6 and 0.85. A Unity cylinder is two units tall, so a Y scale of half
            // the height, centred at half the height, rests the base on the ground.
            for (int k = 0; k < 6; k++)
            {
                float angle = k * Mathf.PI * 2f / 6f + 0.3f;
                Vector3 position = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 7.2f;
                float height = 0.35f + 0.25f * (k % 3);
                Shapes.Solid(PrimitiveType.Cylinder, "Stone" + k, plaza, position + Vector3.up * height * 0.5f, new Vector3(1.4f, height * 0.5f, 1.4f), _palette.Get(new Color(0.85f, 0.78f, 0.95f), false));
            }
        }

        /// <summary>
        /// Draws eight direction points around a 3.7 m inner radius, with flat wind names at 6 m
        /// and upright letters at 4.3 m for the even indices only. Index 0 is the red one, and
        /// bearings step 45 degrees from 90.
        /// </summary>
        private void WindRose(Transform plaza)
        {
            Transform rose = Shapes.Group("WindRose", plaza, Vector3.zero).transform;
            Color north = new Color(0.9f, 0.22f, 0.2f);
            Color cardinal = new Color(0.2f, 0.32f, 0.6f);
            Color between = new Color(0.55f, 0.6f, 0.7f);
            Color letter = new Color(0.98f, 0.95f, 0.85f);
            for (int i = 0; i < 8; i++)
            {
                float bearing = 90f - i * 45f;
                Vector3 direction = OnRing(1f, bearing);
                Quaternion facing = Quaternion.LookRotation(direction);
                bool main = i % 2 == 0;
                Color color = i == 0 ? north : main ? cardinal : between;
                float pointLength = main ? 1.6f : 1.1f;
                // Each bar starts at 3.7 m and is centred half its length further out. A square
                // turned 45 degrees at the bar's end forms a diamond tip.
                Shapes.Visual(PrimitiveType.Cube, "Point" + i, rose, direction * (3.7f + pointLength / 2f) + Vector3.up * 0.07f, new Vector3(main ? 0.45f : 0.3f, 0.02f, pointLength), _palette.Get(color, false), facing);
                float tip = main ? 0.6f : 0.42f;
                Shapes.Visual(PrimitiveType.Cube, "Tip" + i, rose, direction * (3.7f + pointLength) + Vector3.up * 0.07f, new Vector3(tip, 0.02f, tip), _palette.Get(color, false), facing * Quaternion.Euler(0f, 45f, 0f));
                Transform wind = Shapes.Group("Wind" + i, rose, direction * 6f + Vector3.up * 0.09f).transform;
                // The label's forward axis points up and its up axis points toward the centre, so
                // the text lies flat and reads from the middle.
                wind.localRotation = Quaternion.LookRotation(Vector3.up, -direction);
                Shapes.Label(_context.Text.Get("plaza.wind." + i), wind, Vector3.zero, main ? 0.5f : 0.4f, color == between ? GreyboxPalette.Dark : color, true, _context.Fonts.Heavy);
                if (main)
                {
                    Transform compass = Shapes.ExtrudedLabel(_context.Text.Get("plaza.compass." + i), rose, direction * 4.3f + Vector3.up * 1.15f, 1.4f, i == 0 ? north : letter, i == 0 ? Color.Lerp(north, Color.black, 0.5f) : cardinal, 0.18f, _context.Fonts.Heavy, true);
                    compass.localRotation = facing;
                    // Only the raised letters get this component, configured as view-clearing and
                    // linked.
                    NearCameraHide hide = compass.gameObject.AddComponent<NearCameraHide>();
                    hide.ClearsView = true;
                    hide.Linked = true;
                }
            }
        }

        /// <summary>
        /// The café is built as a landmark building, then an awning, a patio, furniture and an
        /// owner are added in front of its door side. An interior with two stations and a discovery
        /// zone covering the patio follow.
        /// </summary>
        private void BuildEnglishCafe(Vector3 position)
        {
            Vector3 size = new Vector3(11f, 6f, 8f);
            LandmarkStyle style = new LandmarkStyle
            {
                Name = "EnglishCafe",
                NameKey = "place.english_cafe",
                Size = size,
                RoofShape = RoofShape.Gable,
                Lit = true,
                Door = true,
                Wall = new Color(0.98f, 0.62f, 0.48f),
                Trim = new Color(0.62f, 0.25f, 0.24f),
                Roof = new Color(0.86f, 0.3f, 0.3f),
                Accent = new Color(0.25f, 0.62f, 0.55f)
            };
            Transform cafe = Building(position, style);
            for (int i = 0; i < 6; i++)
            {
                Color stripe = i % 2 == 0 ? GreyboxPalette.White : new Color(0.9f, 0.3f, 0.3f);
                // Six 1.84 m stripes are centred from -4.6 to 4.6, which together cover about the
                // 11 m width. They hang 1.1 m in front of the front face and are tilted -18
                // degrees.
                Shapes.Visual(PrimitiveType.Cube, "Awning" + i, cafe, new Vector3(-4.6f + i * 1.84f, 3.4f, size.z / 2f + 1.1f), new Vector3(1.84f, 0.12f, 2.4f), _palette.Get(stripe, false), Quaternion.Euler(-18f, 0f, 0f));
            }
            // Ten by six tiles of 1.2 m give a 12 m by 7.2 m patio, centred 4.2 m in front of the
            // front face.
            _furniture.TiledFloor(cafe, new Vector3(0f, 0f, size.z / 2f + 4.2f), 10, 6, 1.2f, 0.06f, new Color(0.93f, 0.84f, 0.72f), new Color(0.84f, 0.66f, 0.55f));

            Color[] tableColors = { new Color(0.25f, 0.62f, 0.55f), new Color(0.95f, 0.35f, 0.3f), new Color(1f, 0.8f, 0.25f) };
            Vector3[] tableSpots =
            {
                new Vector3(-4.3f, 0.06f, size.z / 2f + 3.4f),
                new Vector3(4.3f, 0.06f, size.z / 2f + 3.4f),
                new Vector3(-4.3f, 0.06f, size.z / 2f + 6.2f)
            };
            Transform firstTable = null;
            for (int i = 0; i < tableSpots.Length; i++)
            {
                Transform table = _furniture.CafeTable(cafe, tableSpots[i], tableColors[i]);
                for (int s = -1; s <= 1; s += 2)
                {
                    // Chairs are parented to the world root, not the café. For s = -1 they sit at
                    // local x -0.75 with yaw +90 from the table; for s = 1 they sit at +0.75 with
                    // yaw -90.
                    _furniture.Chair(_root, table.TransformPoint(new Vector3(s * 0.75f, 0.02f, 0f)), table.eulerAngles.y - s * 90f, tableColors[i]);
                }
                Prop(PrimitiveType.Cylinder, "Cup", table.TransformPoint(new Vector3(0.2f, 0.84f, 0.1f)), new Vector3(0.16f, 0.07f, 0.16f), new Color(0.95f, 0.95f, 1f), 0.3f, 0f, "prop.cup");
                // The first table is kept because both drop points below are placed on its top.
                if (i == 0)
                {
                    firstTable = table;
                }
            }

            NpcAppearance owner = new NpcAppearance
            {
                Body = new Color(0.25f, 0.62f, 0.55f),
                Skin = new Color(0.98f, 0.8f, 0.68f),
                Hair = new Color(0.72f, 0.3f, 0.15f),
                Goggles = false,
                Height = 1f,
                Hat = "chef"
            };
            // The owner stands in front of the door, 1.6 m out from the front face and offset to
            // one side, and takes the café's rotation.
            Vector3 ownerSpot = cafe.TransformPoint(new Vector3(-2.6f, 0.06f, size.z / 2f + 1.6f));
            NpcFactory.Create(_context, "npc.cafe_owner", "npc.cafe_owner.name", "dlg.cafe_owner", owner, _root, ownerSpot, cafe.rotation);
            RegisterPartDrop(firstTable.TransformPoint(new Vector3(-0.15f, 0.9f, -0.1f)));
            RegisterBlueGearDrop(firstTable.TransformPoint(new Vector3(0.2f, 0.9f, 0.2f)));
            Interior(cafe, size, style, new[]
            {
                new RoomStation("activity.english_cafe", new Color(1f, 0.55f, 0.4f)),
                new RoomStation("activity.english_cafe_words", new Color(0.3f, 0.75f, 0.6f))
            });
            // The discovery box is centred 4 m in front of the café and is 6 m wider than the
            // building, so the patio is inside it.
            Discovery(cafe, "location.english_cafe", "place.english_cafe", new Vector3(0f, 0f, size.z / 2f + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }
    }
}
