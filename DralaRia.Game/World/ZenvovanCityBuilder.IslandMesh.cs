/*
 * Builds an island's terrain mesh and offshore foam ring, scatters beach props, and hands each
 * named island theme to a builder that assembles its focal piece from primitive shapes. IslandMesh
 * samples GroundHeight once per grid corner, then emits flat-shaded triangles sorted into a grass
 * submesh and a sand submesh. BuildIslandTheme matches the theme string to a builder, falling back
 * through train, harbour and outer themes. The theme builders anchor their group with Summit so
 * the town-facing side is local +Z. They merge static parts with Batching.Combine, keep spinning
 * parts in separate groups, and pass each occupied spot to island.Take; all materials come from
 * the shared _palette.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Builds the readable playable city block: harbour, roads, hub zones,
    /// polished low-poly focal pieces and life scatter.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// The island as a faceted grid: grass inside the coast and above the water, sand on the rim
        /// and below it. One set of corners drives every face so neighbouring faces meet exactly.
        /// </summary>
        private static Mesh IslandMesh(IslandShape shape, float gridHalf)
        {
            // Cells are 4 units wide and span counts them per side, e.g. gridHalf 100 gives span
            // 50 and 51 corners per side; if 2 * gridHalf is not a multiple of 4, rounding lets
            // the far edge miss +gridHalf slightly.
            const float Cell = 4f;
            int span = Mathf.RoundToInt(2f * gridHalf / Cell);

            // Heights are cached per corner, indexed [x, z], so GroundHeight runs (span + 1)^2
            // times rather than once per triangle vertex.
            float[,] heights = new float[span + 1, span + 1];
            for (int x = 0; x <= span; x++)
            {
                for (int z = 0; z <= span; z++)
                {
                    heights[x, z] = GroundHeight(shape, -gridHalf + x * Cell, -gridHalf + z * Cell);
                }
            }

            // No vertex is shared: each triangle adds three vertices carrying its own normal,
            // which gives the hard facets and costs six vertices per cell.
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<int> grassTriangles = new List<int>();
            List<int> sandTriangles = new List<int>();

            // Maps a grid index to world space, with x index to world x and z index to world z, so
            // index 0 lies at -gridHalf.
            Vector3 Corner(int x, int z)
            {
                return new Vector3(-gridHalf + x * Cell, heights[x, z], -gridHalf + z * Cell);
            }

            void Triangle(Vector3 a, Vector3 b, Vector3 c)
            {
                // The cross product of the two edges is the facet normal; a flat cell wound a, b,
                // c as the loop below orders it yields +Y, so the flip only catches faces the
                // winding tilts downward.
                Vector3 face = Vector3.Cross(b - a, c - a).normalized;
                // Turn every face upward, so a wrongly wound face can never make the island see-through down to the sea.
                if (face.y < 0f)
                {
                    // Swapping b and c reverses the winding so the rendered front face agrees with
                    // the negated normal.
                    Vector3 spare = b;
                    b = c;
                    c = spare;
                    face = -face;
                }

                // The centroid alone picks the material, so a face straddling the coast goes
                // wholly to one side.
                Vector3 centre = (a + b + c) / 3f;

                // Faces inside the coast and above the water are grass; everything else takes the sand.
                bool topping = shape.Measure(centre.x, centre.z) < shape.Coast - 0.5f && centre.y > -0.05f;
                // Example: a face centred at Measure = Coast - 1 and height 0.3 is grass; one at
                // Coast - 0.2 or at height -0.1 is sand.
                List<int> target = topping ? grassTriangles : sandTriangles;
                // at is the index of the first of the three vertices about to be appended, so the
                // indices go only into the chosen submesh list.
                int at = vertices.Count;
                vertices.Add(a);
                vertices.Add(b);
                vertices.Add(c);
                normals.Add(face);
                normals.Add(face);
                normals.Add(face);
                target.Add(at);
                target.Add(at + 1);
                target.Add(at + 2);
            }

            for (int x = 0; x < span; x++)
            {
                for (int z = 0; z < span; z++)
                {
                    // The four corners go round the cell: a at (x, z), b at (x, z + 1), c at (x +
                    // 1, z + 1), d at (x + 1, z).
                    Vector3 a = Corner(x, z);
                    Vector3 b = Corner(x, z + 1);
                    Vector3 c = Corner(x + 1, z + 1);
                    Vector3 d = Corner(x + 1, z);

                    // Alternate the diagonal so neither way is the 'correct' one.
                    if ((x + z) % 2 == 0)
                    {
                        // Even cells split along a–c and odd cells along b–d, a checkerboard; e.g.
                        // cell (0, 0) uses a–c and cell (0, 1) uses b–d.
                        Triangle(a, b, c);
                        Triangle(a, c, d);
                    }
                    else
                    {
                        Triangle(a, b, d);
                        Triangle(b, c, d);
                    }
                }
            }

            // 32-bit indices are needed once 6 * span^2 passes 65535, e.g. span 50 gives 15000
            // vertices but span 105 gives 66150.
            Mesh mesh = new Mesh
            {
                name = "Island",
                indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
            };
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);

            // Planar UVs from world x and z divided by 32 repeat a texture every 32 units,
            // ignoring height, so steep faces stretch it.
            List<Vector2> uv = new List<Vector2>(vertices.Count);
            foreach (Vector3 vertex in vertices)
            {
                uv.Add(new Vector2(vertex.x, vertex.z) / 32f);
            }

            mesh.SetUVs(0, uv);
            // Submesh 0 holds grass and 1 holds sand, so a renderer's material array has to list
            // them in that order.
            mesh.subMeshCount = 2;
            mesh.SetTriangles(grassTriangles, 0);
            mesh.SetTriangles(sandTriangles, 1);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// A ring just offshore where the inner water meets the open sea. Two verts per step on a
        /// jittered radius, so the foam breaks up instead of drawing a ruler line at the coast.
        /// </summary>
        private static Mesh FoamRing(IslandShape shape, float waterline)
        {
            // 240 steps is 1.5 degrees each; the loop runs 241 times so a last pair lands at angle
            // 2π and closes the band.
            const int Steps = 240;
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            for (int i = 0; i <= Steps; i++)
            {
                float angle = i * Mathf.PI * 2f / Steps;
                // The wobble swings ±0.35 over 23 cycles round the ring, and both edges take the
                // same offset, so the band stays 1.5 wide (from -0.4 to +1.1 around waterline).
                float wobble = Mathf.Sin(angle * 23f) * 0.35f;
                // Each step adds an inner vertex at index 2i and an outer one at 2i + 1.
                vertices.Add(shape.PointAtAngle(angle, waterline - 0.4f + wobble));
                vertices.Add(shape.PointAtAngle(angle, waterline + 1.1f + wobble));

                // The final pair has no next pair to join, so breaking here stops the indices at +
                // 2 and at + 3 from pointing past the list.
                if (i == Steps)
                {
                    break;
                }

                int at = i * 2;
                // Two triangles make a quad from this pair to the next one.
                triangles.AddRange(new[] { at, at + 2, at + 1, at + 1, at + 2, at + 3 });
            }

            Mesh mesh = new Mesh { name = "Foam" };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            // Every normal points straight up, so the band shades as a flat strip.
            Vector3[] normals = new Vector3[vertices.Count];
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = Vector3.up;
            }

            mesh.normals = normals;
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Tiny props along the southern beach, well clear of any road.
        /// </summary>
        private void BuildBeach(IslandShape shape)
        {
            // Every beach prop parents to one group under _root at the origin.
            Transform beach = Shapes.Group("Beach", _root, Vector3.zero).transform;
            Color[] cloths =
            {
                new Color(0.95f, 0.35f, 0.3f), new Color(1.0f, 0.8f, 0.25f),
                new Color(0.3f, 0.7f, 0.95f), new Color(0.45f, 0.8f, 0.45f)
            };

            // Parasols and towels bunched on the southern sand.
            for (int i = 0; i < 10; i++)
            {
                // Ten spots fan symmetrically about -π/2: i = 0 gives -0.3375 rad offset and i = 9
                // gives +0.3375.
                float angle = -Mathf.PI / 2f + (i - 4.5f) * 0.075f;
                // Odd spots sit 1.6 further out than even ones (Coast + 4.8 against Coast + 3.2),
                // making two staggered rows.
                Vector3 spot = shape.PointAtAngle(angle, shape.Coast + 3.2f + (i % 2) * 1.6f);
                // Snapping y to GroundHeight keeps each prop resting on the sand.
                spot.y = GroundHeight(shape, spot.x, spot.z);
                // Cloth colours cycle every four spots, and the towel uses index i + 2, so it
                // never matches its own parasol.
                Color cloth = cloths[i % cloths.Length];
                // A Unity cylinder is two units tall, so y scale 1.2 raised by 1.2 puts the
                // 2.4-tall pole's base on the ground.
                Shapes.Solid(PrimitiveType.Cylinder, "ParasolPole", beach, spot + new Vector3(0f, 1.2f, 0f), new Vector3(0.08f, 1.2f, 0.08f), _palette.Get(GreyboxPalette.White));
                Shapes.Visual(PrimitiveType.Cylinder, "Parasol", beach, spot + new Vector3(0f, 2.35f, 0f), new Vector3(2.6f, 0.12f, 2.6f), _palette.Get(cloth));
                // Each towel is yawed by i * 17 degrees so the row doesn't line up.
                Shapes.Visual(PrimitiveType.Cube, "Towel", beach, spot + new Vector3(0.9f, 0.03f, 0.4f), new Vector3(0.9f, 0.04f, 1.8f), _palette.Get(cloths[(i + 2) % cloths.Length]),
                    Quaternion.Euler(0f, i * 17f, 0f));
            }

            // One small lifeguard tower, turned to watch the water.
            Vector3 tower = shape.PointAtAngle(-Mathf.PI / 2f + 0.48f, shape.Coast + 4f);
            // The tower's angle offset of 0.48 lies outside the parasol fan's 0.3375, and it
            // stands at Coast + 4.
            tower.y = GroundHeight(shape, tower.x, tower.z);
            // The 180-degree yaw turns the whole tower group; its legs, deck and hut are placed in
            // this rotated local space.
            Transform lifeguard = Shapes.Group("LifeguardTower", beach, tower, Quaternion.Euler(0f, 180f, 0f)).transform;
            // The two loops step -1 and +1, giving four legs at (±0.8, ±0.8).
            for (int x = -1; x <= 1; x += 2)
            {
                for (int z = -1; z <= 1; z += 2)
                {
                    Shapes.Solid(PrimitiveType.Cube, "Leg", lifeguard, new Vector3(x * 0.8f, 1.2f, z * 0.8f), new Vector3(0.14f, 2.4f, 0.14f), _palette.Get(GreyboxPalette.White));
                }
            }
            Shapes.Solid(PrimitiveType.Cube, "Deck", lifeguard, new Vector3(0f, 2.45f, 0f), new Vector3(2f, 0.14f, 2f), _palette.Get(GreyboxPalette.Wood));
            Shapes.Visual(PrimitiveType.Cube, "Hut", lifeguard, new Vector3(0f, 3.2f, 0.3f), new Vector3(1.8f, 1.3f, 1.2f), _palette.Get(new Color(0.95f, 0.3f, 0.28f)));
            Shapes.Visual(PrimitiveType.Cube, "Roof", lifeguard, new Vector3(0f, 3.95f, 0.2f), new Vector3(2.2f, 0.14f, 1.8f), _palette.Get(GreyboxPalette.White));
            // The ladder sits on the local -Z side and leans 15 degrees about x.
            Shapes.Solid(PrimitiveType.Cube, "Ladder", lifeguard, new Vector3(0f, 1.2f, -1.1f), new Vector3(0.6f, 2.5f, 0.08f), _palette.Get(GreyboxPalette.Wood),
                Quaternion.Euler(-15f, 0f, 0f));
        }

        /// <summary>
        /// The back half of an island named in the theme: usually the focal piece.
        /// </summary>
        private void BuildIslandTheme(BuiltIsland island)
        {
            // Named "Theme_" plus the theme string and parented to the island's root.
            Transform theme = Shapes.Group("Theme_" + island.Theme, island.Root, Vector3.zero).transform;
            // Matching is exact and case-sensitive; any other string, including null, goes to
            // default.
            switch (island.Theme)
            {
                case "lighthouse": LighthouseIsland(island, theme); break;
                case "castle": CastleIsland(island, theme); break;
                case "observatory": ObservatoryIsland(island, theme); break;
                case "glacier": GlacierIsland(island, theme); break;
                case "volcano": VolcanoIsland(island, theme); break;
                case "jungle": JungleIsland(island, theme); break;
                case "reef": ReefIsland(island, theme); break;
                case "farm": FarmIsland(island, theme); break;
                case "desert": DesertIsland(island, theme); break;
                case "future": FutureIsland(island, theme); break;
                default:
                    // Short-circuiting makes the order matter: harbour runs only if train returned
                    // false, and the outer theme only if both did.
                    if (!BuildTrainIslandTheme(island, theme) && !BuildHarbourIslandTheme(island, theme))
                    {
                        BuildOuterIslandTheme(island, theme);
                    }

                    break;
            }
        }

        /// <summary>
        /// Centres a theme's group on the summit and turns it so local +Z points back across the water.
        /// </summary>
        private Transform Summit(BuiltIsland island, Transform parent, string name)
        {
            // The group stands on the ground at the island centre, so each builder puts
            // town-facing parts such as doors at positive local Z.
            return Shapes.Group(name, parent, OnGround(island.Centre), Quaternion.LookRotation(island.ToCity)).transform;
        }

        private void LighthouseIsland(BuiltIsland island, Transform theme)
        {
            Transform tower = Summit(island, theme, "Lighthouse");
            Material white = _palette.Get(GreyboxPalette.White);
            Material red = _palette.Get(new Color(0.9f, 0.18f, 0.2f));
            Material dark = _palette.Get(GreyboxPalette.Dark);

            // Six striped rings with barely any taper, so the body stays chunky rather than a spike.
            for (int ring = 0; ring < 6; ring++)
            {
                // Radius narrows 0.16 per ring, 2.5 to 1.7; centres run from 0.65 to 12.15 and
                // each ring is 2.3 tall, so ring 5's top meets deck at 13.3 and ring 0 sinks 0.5
                // below the summit.
                float radius = Mathf.Lerp(2.5f, 1.7f, ring / 5f);
                Shapes.Solid(PrimitiveType.Cylinder, "Ring" + ring, tower, new Vector3(0f, -0.5f + 2.3f * (ring + 0.5f), 0f),
                    new Vector3(radius * 2f, 1.15f, radius * 2f), ring % 2 == 0 ? white : red);
            }

            // A gallery deck ringed by posts and a rail.
            float deck = 13.3f;
            Shapes.Solid(PrimitiveType.Cylinder, "Gallery", tower, new Vector3(0f, deck + 0.12f, 0f),
                new Vector3(5f, 0.12f, 5f), dark);
            // Sixteen posts 22.5 degrees apart at radius 2.35, just inside the gallery's 2.5
            // radius.
            for (int slat = 0; slat < 16; slat++)
            {
                Shapes.Visual(PrimitiveType.Cube, "RailPost", tower, Quaternion.Euler(0f, slat * 22.5f, 0f) * new Vector3(0f, deck + 0.6f, 2.35f),
                    new Vector3(0.08f, 0.9f, 0.08f), dark);
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Rail", tower, new Vector3(0f, deck + 1.05f, 0f),
                new Vector3(4.8f, 0.04f, 4.8f), dark);

            // The glowing lantern with its cap and knob on top.
            Shapes.Visual(PrimitiveType.Cylinder, "Lantern", tower, new Vector3(0f, deck + 1.2f, 0f),
                new Vector3(2.4f, 1f, 2.4f), _palette.Get(new Color(1f, 0.92f, 0.55f), glow: true));
            Shapes.Visual(PrimitiveType.Sphere, "Cap", tower, new Vector3(0f, deck + 2.45f, 0f), new Vector3(2.9f, 1.4f, 2.9f), red);
            Shapes.Visual(PrimitiveType.Sphere, "Knob", tower, new Vector3(0f, deck + 3.25f, 0f), Vector3.one * 0.45f, dark);

            // A door facing the town, and small windows on every other ring.
            Shapes.Visual(PrimitiveType.Cube, "Door", tower, new Vector3(0f, 1.1f, 2.45f), new Vector3(1.2f, 2.2f, 0.2f),
                _palette.Get(new Color(0.25f, 0.4f, 0.65f)));
            // Windows go on rings 1, 3 and 5 at each ring's own radius on +Z, 0.02 in so the
            // 0.1-deep cube still shows through the surface.
            for (int window = 1; window < 6; window += 2)
            {
                float radius = Mathf.Lerp(2.5f, 1.7f, window / 5f);
                Shapes.Visual(PrimitiveType.Cube, "Window" + window, tower, new Vector3(0f, -0.5f + 2.3f * (window + 0.5f), radius - 0.02f),
                    new Vector3(0.5f, 0.8f, 0.1f), dark);
            }
            // Combining happens before the beam exists, and the beam parents to tower.parent, so
            // the spinning parts stay out of the merged mesh.
            Batching.Combine(tower.gameObject);

            // A beam of two shafts that spins at lantern height.
            Transform beamRoot = Shapes.Group("Beam", tower.parent, tower.TransformPoint(new Vector3(0f, deck + 1.2f, 0f)))
                .transform;
            Material beam = _palette.Get(new Color(1f, 0.95f, 0.65f), glow: true);
            for (int arm = -1; arm <= 1; arm += 2)
            {
                // Each 16-long shaft is centred 9 out, spanning 1 to 17 from the pivot, which
                // leaves the lantern itself clear.
                Shapes.Visual(PrimitiveType.Cube, "Shaft", beamRoot, new Vector3(0f, 0f, arm * 9f), new Vector3(0.5f, 0.5f, 16f), beam);
            }
            // 45 degrees per second is one full sweep every 8 seconds.
            beamRoot.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 45f, 0f);

            Light light = new GameObject("LanternLight").AddComponent<Light>();
            // Passing false keeps the local zero position, so the light sits at the pivot; as a
            // point light it is unaffected by the spin.
            light.transform.SetParent(beamRoot, false);
            light.type = LightType.Point;
            light.color = new Color(1f, 0.9f, 0.6f);
            light.range = 14f;
            light.intensity = 1.6f;
            // The lighthouse's centre and 4 go to island.Take, as each later piece here passes its
            // own spot and size.
            island.Take(island.Centre, 4f);

            // A keeper's cottage facing the tower.
            Vector3 spotL = island.At(70f, 0.7f);
            // The cottage is rotated to look from its spot back toward the island centre, i.e. at
            // the tower.
            Cottage(theme, OnGround(spotL), Quaternion.LookRotation(Flat(island.Centre - spotL)),
                new Vector3(6f, 3.2f, 5f), GreyboxPalette.White, new Color(0.25f, 0.45f, 0.75f));
            island.Take(spotL, 5f);

            // Rocks along the shore.
            CoastRocks(island, theme, 12, new Color(0.55f, 0.55f, 0.58f));
        }

        private void CastleIsland(BuiltIsland island, Transform theme)
        {
            Transform castle = Summit(island, theme, "Castle");
            Material stone = _palette.Get(new Color(0.78f, 0.74f, 0.66f));
            Material darkStone = _palette.Get(new Color(0.6f, 0.56f, 0.5f));
            Material banner = _palette.Get(new Color(0.25f, 0.35f, 0.75f));

            // A square curtain wall with the gate in the side facing the town.
            for (int side = 0; side < 4; side++)
            {
                Quaternion turn = Quaternion.Euler(0f, side * 90f, 0f);
                if (side == 0)
                {
                    // Each gate leg is 8.8 long centred at ±6.6, spanning 2.2 to 11 from the
                    // middle, which leaves a 4.4 gap and ends flush with the 22-long walls on the
                    // other sides.
                    const float gate = 8.8f;
                    for (int leg = -1; leg <= 1; leg += 2)
                    {
                        Wall(castle, turn * new Vector3(leg * (gate / 2f + 2.2f), 0f, PitchWidth), turn, gate, 5f, 1.2f, stone);
                    }

                    // A broad lintel over the gate and the portcullis it hangs behind.
                    Shapes.Solid(PrimitiveType.Cube, "GateTop", castle, turn * new Vector3(0f, 4.2f, PitchWidth), new Vector3(4.8f, 1.6f, 1.2f), darkStone, turn);
                    for (int bar = 0; bar < 5; bar++)
                    {
                        Shapes.Visual(PrimitiveType.Cube, "Portcullis", castle, turn * new Vector3(-1.7f + bar * 0.85f, 3.2f, 11.3f),
                            new Vector3(0.12f, 1.6f, 0.12f), _palette.Get(GreyboxPalette.Dark), turn);
                    }
                }
                else
                {
                    Wall(castle, turn * new Vector3(0f, 0f, PitchWidth), turn, 22f, 5f, 1.2f, stone);
                }
            }

            // Round towers with rounded roofs on the corners.
            for (int tower = 0; tower < 4; tower++)
            {
                // Radius PitchWidth * 1.414 at 45 degrees lands near (±PitchWidth, ±PitchWidth),
                // the corners where the walls meet.
                Vector3 corner = Quaternion.Euler(0f, 45f + tower * 90f, 0f) * new Vector3(0f, 0f, PitchWidth * 1.414f);
                // Cylinder y scale 4.75 gives a 9.5-tall tower from -2 to 7.5, with its roof
                // sphere centred at 7.8.
                Shapes.Solid(PrimitiveType.Cylinder, "Tower", castle, corner + new Vector3(0f, 2.75f, 0f), new Vector3(5f, 4.75f, 5f), stone);
                Shapes.Visual(PrimitiveType.Sphere, "TowerRoof", castle, corner + new Vector3(0f, 7.8f, 0f), new Vector3(5.4f, 4.2f, 5.4f), banner);
            }

            // A bevelled keep towards the back of the yard, with battlements and a flag.
            Vector3 hall = new Vector3(0f, 0f, -3.85f);
            Shapes.Bevel("Keep", castle, hall + new Vector3(0f, 4.5f, 0f), new Vector3(8f, 10f, 7f), 0.2f, darkStone);
            // Each pass adds four merlons: six steps along x (1.36 apart on z = ±3.2) and six
            // along z (1.04 apart on x = ±3.7), 24 in all.
            for (int battlement = 0; battlement < 6; battlement++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    Shapes.Solid(PrimitiveType.Cube, "Merlon", castle, hall + new Vector3(-3.4f + battlement * 1.36f, 10f, side * 3.2f),
                        new Vector3(0.7f, 0.9f, 0.6f), darkStone);
                    Shapes.Solid(PrimitiveType.Cube, "Merlon", castle, hall + new Vector3(side * 3.7f, 10f, -2.6f + battlement * 1.04f),
                        new Vector3(0.6f, 0.9f, 0.7f), darkStone);
                }
            }
            Shapes.Visual(PrimitiveType.Cube, "KeepDoor", castle, hall + new Vector3(0f, 1.3f, 3.52f), new Vector3(1.8f, 2.6f, 0.1f),
                _palette.Get(new Color(0.4f, 0.25f, 0.15f)));
            for (int window = -1; window <= 1; window += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "KeepWindow", castle, hall + new Vector3(window * 2f, 6.5f, 3.52f), new Vector3(0.5f, 1.2f, 0.1f),
                    _palette.Get(GreyboxPalette.Dark));
            }
            Shapes.Visual(PrimitiveType.Cylinder, "FlagPole", castle, hall + new Vector3(0f, 12.5f, 0f), new Vector3(0.15f, 2.5f, 0.15f), _palette.Get(GreyboxPalette.White));
            Shapes.Visual(PrimitiveType.Cube, "Flag", castle, hall + new Vector3(1f, 14.2f, 0f), new Vector3(1.9f, 1.1f, 0.06f), _palette.Get(new Color(0.95f, 0.25f, 0.25f)));

            // A well in the yard.
            Shapes.Solid(PrimitiveType.Cylinder, "Well", castle, new Vector3(5f, 0.45f, 4f), new Vector3(2f, 0.5f, 2f), darkStone);
            Shapes.Visual(PrimitiveType.Cylinder, "WellWater", castle, new Vector3(5f, 0.9f, 4f), new Vector3(1.6f, 0.02f, 1.6f), _palette.Get(GreyboxPalette.Water));
            // Combining comes before the barrels, which parent to theme and so stay outside the
            // merged castle.
            Batching.Combine(castle.gameObject);

            // A row of barrels in the yard.
            for (int i = 0; i < 3; i++)
            {
                // TransformPoint keeps the barrel row in the yard whatever way the castle faces.
                Barrel(theme, castle.TransformPoint(new Vector3(-6f + i * 0.9f, 0.5f, 5.5f)));
            }

            island.Take(island.Centre, PitchLength * 0.88f);

            // A cobbled path from the gate down to the landing, following the ground.
            Vector3 shore = castle.TransformPoint(new Vector3(0f, 0f, 12f));
            Vector3 landing = island.At(0f, 0.84f);
            Transform cobbles = Shapes.Group("CastlePath", theme, Vector3.zero).transform;
            for (float t = 0f; t < 1f; t += 0.1f)
            {
                // Both ends are ground-snapped, so each slab follows the slope; its length is
                // padded by 0.3 so neighbours overlap without gaps, and LookRotation tilts it
                // along the step.
                Vector3 a = OnGround(Vector3.Lerp(shore, landing, t));
                Vector3 b = OnGround(Vector3.Lerp(shore, landing, t + 0.1f));
                Vector3 step = b - a;
                Shapes.Visual(PrimitiveType.Cube, "Cobbles", cobbles, (a + b) / 2f + Vector3.up * 0.05f,
                    new Vector3(3f, 0.06f, step.magnitude + 0.3f), darkStone, Quaternion.LookRotation(step.normalized));
            }
            Batching.Combine(cobbles.gameObject);

            CoastRocks(island, theme, 6, new Color(0.6f, 0.58f, 0.55f));
        }

        /// <summary>
        /// A wall reaching down to the lowest ground beneath it, so it never hangs clear of the slope,
        /// topped with a row of merlons.
        /// </summary>
        private void Wall(Transform castle, Vector3 middle, Quaternion turn, float length, float height, float thick,
            Material material)
        {
            // Starting at 0 means the base never rises above the castle's own level; five samples,
            // t = -0.5 to 0.5 in quarters, run along the wall's length.
            float lowest = 0f;
            for (float t = -0.5f; t <= 0.5f; t += 0.25f)
            {
                Vector3 at = castle.TransformPoint(middle + turn * new Vector3(t * length, 0f, 0f));
                // Ground height is taken relative to castle.position.y, because the wall is built
                // in castle space.
                lowest = Mathf.Min(lowest, GroundAt(at.x, at.z) - castle.position.y);
            }

            // Example: lowest -1.4 gives base_ -2.0, so a height-5 wall gets a cube centred at 1.5
            // and 7 tall, spanning -2 to 5.
            float base_ = lowest - 0.6f;
            Shapes.Solid(PrimitiveType.Cube, "Wall", castle, middle + new Vector3(0f, (height + base_) / 2f, 0f),
                new Vector3(length, height - base_, thick), material, turn);
            // Merlon count rounds down, e.g. 22 gives 13 and 8.8 gives 5, spaced 1.6 apart
            // starting 0.8 in from one end.
            int merlons = Mathf.FloorToInt(length / 1.6f);
            for (int i = 0; i < merlons; i++)
            {
                Shapes.Solid(PrimitiveType.Cube, "Merlon", castle, middle + turn * new Vector3(-length / 2f + 0.8f + i * 1.6f, height + 0.45f, 0f),
                    new Vector3(0.8f, 0.9f, thick), material, turn);
            }
        }

        private void ObservatoryIsland(BuiltIsland island, Transform theme)
        {
            Transform domic = Summit(island, theme, "Observatory");
            Material white = _palette.Get(GreyboxPalette.White);
            Material metal = _palette.Get(new Color(0.75f, 0.78f, 0.84f));

            // The drum holds the door facing the town and a coloured band under the dome.
            Shapes.Solid(PrimitiveType.Cylinder, "Drum", domic, new Vector3(0f, 2f, 0f), new Vector3(9f, 2f, 9f), white);
            Shapes.Visual(PrimitiveType.Cube, "Door", domic, new Vector3(0f, 1.2f, 4.45f), new Vector3(1.4f, 2.4f, 0.2f), _palette.Get(new Color(0.2f, 0.25f, 0.5f)));
            Shapes.Visual(PrimitiveType.Cylinder, "Band", domic, new Vector3(0f, 4.05f, 0f), new Vector3(9.3f, 0.1f, 9.3f), _palette.Get(new Color(0.25f, 0.3f, 0.65f)));
            // Combining the drum first keeps the dome group, parented to theme, free to spin on
            // its own.
            Batching.Combine(domic.gameObject);

            // The hemisphere slowly sweeps; the telescope and its slit turn with it.
            Transform dome = Shapes.Group("Dome", theme, domic.TransformPoint(new Vector3(0f, 4f, 0f)), domic.rotation).transform;
            Shapes.Visual(PrimitiveType.Sphere, "Shell", dome, Vector3.zero, new Vector3(9.2f, 8f, 9.2f), metal);
            Shapes.Visual(PrimitiveType.Cube, "Slit", dome, new Vector3(0f, 2.2f, 2.6f), new Vector3(1.3f, 3.6f, 1.6f), _palette.Get(GreyboxPalette.Dark), Quaternion.Euler(-40f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cylinder, "Telescope", dome, new Vector3(0f, 2.6f, 2.9f), new Vector3(0.7f, 1.6f, 0.7f), white, Quaternion.Euler(50f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cylinder, "Lens", dome, new Vector3(0f, 3.62f, 4.1f), new Vector3(0.75f, 0.05f, 0.75f), _palette.Get(new Color(0.55f, 0.85f, 1f), glow: true),
                Quaternion.Euler(50f, 0f, 0f));
            // 6 degrees per second is one full turn per minute.
            dome.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 6f, 0f);

            // An invisible sphere gives the spinning dome its collider.
            GameObject mass = Shapes.Solid(PrimitiveType.Sphere, "DomeSolid", domic, new Vector3(0f, 4f, 0f), Vector3.one * 8.6f, metal);
            mass.GetComponent<Renderer>().enabled = false;

            // A smaller radio dish off to one side.
            Transform dish = Shapes.Group("Dish", theme, OnGround(island.At(140f, 0.3f)), domic.rotation).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Mast", dish, new Vector3(0f, 1.6f, 0f), new Vector3(0.4f, 1.6f, 0.4f), white);
            Shapes.Visual(PrimitiveType.Sphere, "Bowl", dish, new Vector3(0f, 3.5f, 0f), new Vector3(4.2f, 1f, 4.2f), white, Quaternion.Euler(-35f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cylinder, "Feed", dish, new Vector3(0f, 4.4f, 0.6f), new Vector3(0.12f, 1f, 0.12f), metal,
                Quaternion.Euler(-35f, 0f, 0f));
            Batching.Combine(dish.gameObject);
            island.Take(dish.position, 3f);

            // A spotting scope on a tripod.
            Transform spyGear = Shapes.Group("Spyglass", theme, OnGround(island.At(-40f, 0.3f)), domic.rotation).transform;
            for (int leg = 0; leg < 3; leg++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Leg", spyGear, Quaternion.Euler(0f, leg * 120f, 0f) * new Vector3(0f, 0.6f, 0.3f),
                    new Vector3(0.06f, 0.65f, 0.06f), _palette.Get(GreyboxPalette.Dark), Quaternion.Euler(0f, leg * 120f, 0f) * Quaternion.Euler(20f, 0f, 0f));
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Tube", spyGear, new Vector3(0f, 1.4f, 0.2f), new Vector3(0.22f, 0.6f, 0.22f), _palette.Get(new Color(0.85f, 0.6f, 0.25f)),
                Quaternion.Euler(60f, 0f, 0f));
            island.Take(spyGear.position, 1.5f);
            // Each piece's spot goes to island.Take: the dish with 3, the scope with 1.5, and the
            // centre with 7.
            island.Take(island.Centre, 7f);
            CoastRocks(island, theme, 6, new Color(0.58f, 0.56f, 0.6f));
        }
    }
}
