using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Street dressing: café terrace tables, chairs, tiled floors, park benches and flower patches.
    /// Materials come through <see cref="GreyboxPalette"/>, colliders are added where the player can
    /// reach, and flowers sway in the wind.
    /// </summary>
    public sealed class StreetFurniture
    {
        private readonly GreyboxPalette _palette;
        private readonly WindSway _wind;

        public StreetFurniture(GreyboxPalette palette, WindSway wind)
        {
            _palette = palette;
            _wind = wind;
        }

        private static readonly Color[] Petals =
        {
            new Color(1.00f, 0.35f, 0.45f), new Color(1.00f, 0.82f, 0.20f),
            new Color(0.65f, 0.45f, 1.00f), new Color(1.00f, 0.55f, 0.20f),
            new Color(0.98f, 0.98f, 1.00f), new Color(0.35f, 0.60f, 1.00f),
        };

        // ===================================================== café terrace

        /// <summary>
        /// One terrace table: a stone pedestal, a round off-white top, a tinted rim, colliders for the
        /// top and the column, and a simple parasol (pole, coloured dome, cream tip). Deliberately not
        /// <c>Grabbable</c> — tables stay put and the player walks around them.
        /// </summary>
        public Transform CafeTable(Transform parent, Vector3 position, Color parasol)
        {
            var root = Shapes.Group("CafeTable", parent, position).transform;
            var stone = _palette.Get(new Color(0.22f, 0.24f, 0.30f));

            // Lathe profile points are (radius, height) pairs; the column narrows to 0.045 between
            // heights 0.14 and 0.68.
            MeshPart("Pedestal", root, Vector3.zero,
                LowPoly.Shape("CafeTablePedestal", () => LowPoly.Lathe(new System.Collections.Generic.List<Vector2>
                {
                    new Vector2(0f, 0f), new Vector2(0.30f, 0f), new Vector2(0.30f, 0.03f),
                    new Vector2(0.08f, 0.09f), new Vector2(0.045f, 0.14f), new Vector2(0.045f, 0.68f),
                    new Vector2(0.12f, 0.73f), new Vector2(0f, 0.73f),
                }, sides: 10)), stone);
            Shapes.Visual(PrimitiveType.Cylinder, "Top", root, new Vector3(0f, 0.750f, 0f),
                new Vector3(0.95f, 0.02f, 0.95f), _palette.Get(GreyboxPalette.White));
            // The rim sits just under the top and is slightly wider, so only a thin coloured band
            // shows at the edge.
            Shapes.Visual(PrimitiveType.Cylinder, "Rim", root, new Vector3(0f, 0.735f, 0f),
                new Vector3(1.00f, 0.012f, 1.00f), _palette.Get(parasol));

            // Both colliders sit on the root, so the table moves and is hit as one body; none
            // covers the parasol, which is above reach.
            var top = root.gameObject.AddComponent<BoxCollider>();
            top.center = new Vector3(0f, 0.75f, 0f);
            top.size = new Vector3(0.9f, 0.05f, 0.9f);
            var column = root.gameObject.AddComponent<BoxCollider>();
            column.center = new Vector3(0f, 0.37f, 0f);
            // The column collider is taller than the gap to the top collider, so the two overlap
            // and leave no seam.
            column.size = new Vector3(0.12f, 0.74f, 0.12f);

            // The pole is centred at 1.40 with a cylinder half-height of 0.9, spanning 0.5 to 2.3,
            // through the dome that starts at 2.12.
            Shapes.Visual(PrimitiveType.Cylinder, "ParasolPole", root, new Vector3(0f, 1.40f, 0f), new Vector3(0.05f, 0.9f, 0.05f), _palette.Get(GreyboxPalette.White));
            MeshPart("Parasol", root, Vector3.zero,
                LowPoly.Shape("Parasol", () => LowPoly.Lathe(new System.Collections.Generic.List<Vector2>
                {
                    new Vector2(0f, 2.12f), new Vector2(1.25f, 2.05f), new Vector2(1.30f, 2.12f), new Vector2(0f, 2.60f),
                }, sides: 8)), _palette.Get(parasol));
            Shapes.Visual(PrimitiveType.Sphere, "ParasolTip", root, new Vector3(0f, 2.63f, 0f), Vector3.one * 0.10f, _palette.Get(GreyboxPalette.White));
            return root;
        }

        // ===================================================== chair

        /// <summary>
        /// A chair assembled from bevelled boxes: seat, tilted back and four legs.
        ///
        /// It carries a dynamic <see cref="Rigidbody"/> (mass 7, centre of mass low, heavy angular
        /// damping so it tips rather than spins) and starts asleep.
        ///
        /// <paramref name="worldPosition"/> is absolute, so the caller can place it without knowing
        /// the parent's frame. The chair is tagged as a prop (<c>prop.chair</c>) so it can be pushed.
        /// </summary>
        public void Chair(Transform parent, Vector3 worldPosition, float yaw, Color colour)
        {
            // The group is built at the parent's origin, then moved to the world position, so the
            // parent's offset does not shift the chair.
            var root = Shapes.Group("Chair", parent, Vector3.zero, Quaternion.Euler(0f, yaw, 0f)).transform;
            root.position = worldPosition;
            var wood = _palette.Get(colour);
            Shapes.Bevel("Seat", root, new Vector3(0f, 0.46f, 0f), new Vector3(0.46f, 0.06f, 0.46f), 0.02f, wood, solid: true);
            Shapes.Bevel("Back", root, new Vector3(0f, 0.74f, -0.21f), new Vector3(0.46f, 0.36f, 0.05f), 0.02f, wood,
                solid: true, localRotation: Quaternion.Euler(-6f, 0f, 0f));
            for (var sx = -1; sx <= 1; sx += 2)
            for (var sz = -1; sz <= 1; sz += 2)
                Shapes.Bevel("Leg", root, new Vector3(sx * 0.19f, 0.215f, sz * 0.19f), new Vector3(0.05f, 0.43f, 0.05f), 0.01f, wood, solid: true);

            // Heavy, so player pushes and ground jolts read as physical without flinging it.
            var rb = root.gameObject.AddComponent<Rigidbody>();
            rb.mass = 7f;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            // Low linear damping lets a push carry the chair; angular damping is fifteen times
            // higher to stop it spinning.
            PhysicsCompat.SetDamping(rb, 0.10f, 1.5f);
            // A low centre of mass, below the 0.46 seat, makes the chair right itself rather than
            // tumble.
            rb.centerOfMass = new Vector3(0f, 0.18f, 0f);
            rb.Sleep();   // parked, not kept warm — street furniture is at rest

            root.gameObject.AddComponent<Grabbable>().Init("prop.chair", false);
        }

        // ===================================================== tiled floor

        /// <summary>
        /// A checkerboard floor: square tiles in two tones, a grout base beneath them, and one box
        /// collider for the whole floor.
        /// </summary>
        public void TiledFloor(Transform parent, Vector3 centre, int across, int deep, float tile, float height, Color light, Color dark)
        {
            var root = Shapes.Group("TiledFloor", parent, centre).transform;
            var materials = new[] { _palette.Get(light), _palette.Get(dark) };
            // Tiles are centred on the group. For example, across 3 with tile 1 gives x positions
            // -1, 0 and 1.
            var origin = new Vector3(-(across - 1) * tile / 2f, height / 2f, -(deep - 1) * tile / 2f);
            for (var x = 0; x < across; x++)
            for (var z = 0; z < deep; z++)
                Shapes.Bevel("Tile", root, origin + new Vector3(x * tile, 0f, z * tile),
                    new Vector3(tile - 0.04f, height, tile - 0.04f), 0.02f, materials[(x + z) % 2], solid: false);
            // The grout is 0.02 shorter than the tiles and offset down by 0.01, so its top sits
            // 0.02 below the tile surface.
            Shapes.Visual(PrimitiveType.Cube, "Grout", root, new Vector3(0f, height / 2f - 0.01f, 0f),
                new Vector3(across * tile, height - 0.02f, deep * tile), _palette.Get(Color.Lerp(dark, Color.black, 0.25f)));
            // One collider covers the full tile area, so the player walks over the grout gaps
            // without catching.
            var floor = root.gameObject.AddComponent<BoxCollider>();
            floor.center = new Vector3(0f, height / 2f, 0f);
            floor.size = new Vector3(across * tile, height, deep * tile);
        }

        // ===================================================== benches

        /// <summary>A five-bar green bench: slats, back rails, cast arms. Wood-grey slats, green iron.</summary>
        public void Bench(Transform parent, Vector3 localPosition, Quaternion rotation)
        {
            var root = Shapes.Group("Bench", parent, localPosition, rotation).transform;
            var wood = _palette.Get(GreyboxPalette.Wood);
            var iron = _palette.Get(new Color(0.20f, 0.42f, 0.32f));
            // Only three seat slats are built here: at z -0.18, 0 and 0.18.
            for (var i = -1; i <= 1; i++)
                Shapes.Bevel("Slat", root, new Vector3(0f, 0.45f, i * 0.18f), new Vector3(2.0f, 0.06f, 0.15f), 0.02f, wood, solid: false);
            for (var i = 0; i < 2; i++)
                Shapes.Bevel("BackSlat", root, new Vector3(0f, 0.68f + i * 0.20f, -0.29f - i * 0.02f), new Vector3(2.0f, 0.13f, 0.05f), 0.02f, wood,
                    solid: false, localRotation: Quaternion.Euler(-8f, 0f, 0f));
            for (var side = -1; side <= 1; side += 2)
            {
                Shapes.Bevel("Side", root, new Vector3(side * 0.88f, 0.22f, 0f), new Vector3(0.07f, 0.44f, 0.55f), 0.02f, iron, solid: false);
                Shapes.Bevel("BackPost", root, new Vector3(side * 0.88f, 0.70f, -0.30f), new Vector3(0.07f, 0.55f, 0.06f), 0.02f, iron, solid: false);
                Shapes.Bevel("Armrest", root, new Vector3(side * 0.93f, 0.62f, 0.02f), new Vector3(0.10f, 0.05f, 0.50f), 0.02f, iron, solid: false);
            }
            // The collider is a solid block from the ground to seat height, with the arms and legs
            // left to it.
            var seat = root.gameObject.AddComponent<BoxCollider>();
            seat.center = new Vector3(0f, 0.25f, 0f);
            seat.size = new Vector3(2.0f, 0.50f, 0.60f);
            var back = root.gameObject.AddComponent<BoxCollider>();
            back.center = new Vector3(0f, 0.75f, -0.30f);
            back.size = new Vector3(2.0f, 0.50f, 0.08f);
        }

        // ===================================================== flower patches

        /// <summary>
        /// A cluster of stylised flowers: thin green stems topped by a faceted star of petals and a
        /// bright heart, a touch of wind sway each. Deterministic per seed so the street looks the
        /// same every visit.
        /// </summary>
        public void FlowerPatch(Transform parent, Vector3 position, int seed)
        {
            var root = Shapes.Group("Flowers", parent, position).transform;
            var stem = _palette.Get(new Color(0.20f, 0.62f, 0.25f));
            var heart = _palette.Get(new Color(1.00f, 0.85f, 0.25f));
            // System.Random with a fixed seed gives the same layout every time; UnityEngine.Random
            // would share global state with other code.
            var rng = new System.Random(seed);
            for (var i = 0; i < 6; i++)
            {
                // Angles are stepped about 1.1 rad apart with up to 1 rad of jitter, so the six
                // flowers spread around the centre without a regular ring.
                var angle = i * 1.10f + (float)rng.NextDouble();
                var radius = 0.15f + (float)rng.NextDouble() * 0.6f;
                var height = 0.32f + (float)rng.NextDouble() * 0.28f;
                var flower = Shapes.Group("Flower", root, new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius)).transform;
                // A swaying pivot at the base: the stem and head sit on it, so the wind tips the
                // whole flower about its root — otherwise a swing this small reads as nothing.
                var sway = Shapes.Group("Sway", flower, Vector3.zero).transform;
                Shapes.Visual(PrimitiveType.Cylinder, "Stem", sway, new Vector3(0f, height / 2f, 0f), new Vector3(0.035f, height / 2f, 0.035f), stem);
                Shapes.Visual(PrimitiveType.Sphere, "Leaf", sway, new Vector3(0.07f, height * 0.35f, 0f), new Vector3(0.14f, 0.03f, 0.07f), stem, Quaternion.Euler(0f, angle * Mathf.Rad2Deg, 25f));
                var head = Shapes.Group("Head", sway, new Vector3(0f, height, 0f), Quaternion.Euler(12f, angle * Mathf.Rad2Deg, 0f)).transform;
                head.localScale = Vector3.one * (0.26f + (float)rng.NextDouble() * 0.08f);
                // Odd-indexed flowers get six petals and even ones five. The colour index cycles
                // through the palette, offset by the seed, so neighbouring patches differ.
                MeshPart("Petals", head, Vector3.zero, LowPoly.Flower(petals: 5 + (i % 2)), _palette.Get(Petals[(seed + i) % Petals.Length]));
                Shapes.Visual(PrimitiveType.Sphere, "Heart", head, new Vector3(0f, 0.05f, 0f), new Vector3(0.28f, 0.16f, 0.28f), heart);
                // The sway pivot is registered rather than the flower group, so the flower keeps
                // its position while the wind rotates it.
                _wind.Add(sway, degrees: 8f, speed: 2.4f);
            }
        }

        // ===================================================== helpers

        /// <summary>A child holding a welded low-poly mesh renderer.</summary>
        private static void MeshPart(string name, Transform parent, Vector3 localPosition, Mesh mesh, Material material)
        {
            var go = Shapes.Group(name, parent, localPosition);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
        }
    }
}
