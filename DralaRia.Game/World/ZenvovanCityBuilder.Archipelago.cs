/*
 * Builds the world environment in stages: sky, main island, then the archipelago, then trees
 * scattered on a spiral. BuildArchipelago loads a layout, shapes each island, reserves bridge
 * landing points and plans railway and ferry routes before any ground mesh exists. It then yields
 * once per island for ground meshes and again for island contents, so a caller stepping the
 * enumerator spreads that work out. Colliders are baked together between those two passes, and
 * bridges, railway, ferry, tunnels, secrets and coast trees follow. MeshBoxes collects box
 * geometry that Build merges into one mesh with one submesh per part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DralaRia.Content;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        private sealed partial class BuiltIsland
        {
            public readonly List<(Vector3, float)> Taken = new List<(Vector3, float)>();
        }

        private sealed class FerryPlan
        {
            public List<BuiltIsland> Islands;
            public Vector3[] Roots;
            public Vector3[] Boats;
            public bool[] OnLeft;
            public List<Vector3> Round;
            public int[] RoundStops;
        }

        private readonly struct RingGate
        {
            public readonly string Prize;
            public readonly string Place;
            public readonly int Mission;

            public RingGate(string prize, string place, int mission)
            {
                Prize = prize;
                Place = place;
                Mission = mission;
            }

            /// <summary>
            /// Appends ".name" to the prize, so a prize "x" yields the key "x.name".
            /// </summary>
            public string NameKey => Prize + ".name";
        }

        private sealed class RailwayPlan
        {
            public List<BuiltIsland> Islands;
            public List<Vector3> Loop;
            public int[] LoopStations;
            public List<Vector3> Line;
            public BuiltIsland LineIsland;
        }

        private sealed class MeshBoxes
        {
            /// <summary>
            /// One quad per direction, so every Box call adds 24 vertices and 36 triangle indices.
            /// </summary>
            private static readonly Vector3[] Faces =
            {
                Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back
            };

            public readonly List<Vector3> Vertices = new List<Vector3>();
            public readonly List<Vector3> Normals = new List<Vector3>();
            public readonly List<int> Triangles = new List<int>();

            /// <summary>
            /// Counts boxes by dividing by 24, which holds only while Box is the only thing adding
            /// vertices.
            /// </summary>
            public int Count => Vertices.Count / 24;

            public void Box(Vector3 centre, Quaternion rotation, Vector3 size)
            {
                var half = size / 2f;
                var corners = new[] { (-1f, -1f), (-1f, 1f), (1f, 1f), (1f, -1f) };

                foreach (var normal in Faces)
                {
                    // For the up and down faces a cross product with up would be zero, so right is
                    // used as the tangent there instead.
                    var tangent = normal == Vector3.up || normal == Vector3.down ? Vector3.right : Vector3.up;
                    var bitangent = Vector3.Cross(normal, tangent);
                    var start = Vertices.Count;

                    foreach (var (u, v) in corners)
                    {
                        // Example: for the right face the tangent is up and the bitangent is
                        // Cross(right, up) = forward, so corner (-1, -1) lands at (half.x,
                        // -half.y, -half.z) before rotation and offset.
                        var local = Vector3.Scale(normal + tangent * u + bitangent * v, half);
                        Vertices.Add(centre + rotation * local);
                        Normals.Add(rotation * normal);
                    }

                    // Indices are relative to this object's own vertex list; Build shifts them
                    // when parts are merged.
                    Triangles.AddRange(new[] { start, start + 2, start + 1, start, start + 3, start + 2 });
                }
            }

            public static Mesh Build(string name, params MeshBoxes[] parts)
            {
                var vertices = new List<Vector3>();
                var normals = new List<Vector3>();
                var offsets = new int[parts.Length];
                // 32-bit indices let the merged mesh go past 65535 vertices.
                var mesh = new Mesh { name = name, indexFormat = IndexFormat.UInt32 };

                for (var p = 0; p < parts.Length; p++)
                {
                    // Example: parts with 48 and 24 vertices get offsets 0 and 48, so the second
                    // part's index 0 becomes 48.
                    offsets[p] = vertices.Count;
                    vertices.AddRange(parts[p].Vertices);
                    normals.AddRange(parts[p].Normals);
                }

                mesh.SetVertices(vertices);
                mesh.SetNormals(normals);
                // One submesh per part, in argument order, so each part can be given its own
                // material slot.
                mesh.subMeshCount = parts.Length;

                for (var p = 0; p < parts.Length; p++)
                {
                    var triangles = new List<int>(parts[p].Triangles.Count);
                    foreach (var index in parts[p].Triangles)
                        triangles.Add(index + offsets[p]);
                    mesh.SetTriangles(triangles, p);
                }

                mesh.RecalculateBounds();
                return mesh;
            }
        }

        /// <summary>
        /// Sky and main island are built within one step; only the archipelago yields, and its
        /// steps are passed straight through.
        /// </summary>
        private IEnumerable<float> BuildEnvironment()
        {
            using (LoadTimes.Measure("environment.BuildSky"))
                BuildSky(WorldLighting.Apply(_root));

            using (LoadTimes.Measure("environment.BuildIsland"))
                BuildIsland();

            foreach (var step in BuildArchipelago())
                yield return step;

            var planted = 0;
            // Tries at most 400 candidate spots and stops once 46 trees are planted, whichever
            // comes first.
            for (var i = 0; i < 400 && planted < 46; i++)
            {
                // The square root spreads candidates evenly by area from radius 24 out to 24 +
                // OuterRing (i = 100 gives 24 + OuterRing × 0.5); each candidate turns by a
                // further 137.508.
                var spot = OnRing(24f + OuterRing * Mathf.Sqrt(i / 400f), i * 137.508f);
                if (Crowded(spot, 2f)) continue;

                using (LoadTimes.Measure("environment.Tree"))
                    Tree(spot, 0.9f + i % 4 * 0.12f);
                planted++;
            }
        }

        /// <remarks>
        /// In meerdere <b>delen</b>, zodat het bouwen niet in één lange frame gebeurt.
        /// </remarks>
        public IEnumerable<float> BuildArchipelago()
        {
            // A null layout falls back to an empty catalog, so the sea floor is still built and
            // the enumerator then ends without yielding.
            _archipelago = LoadLayout(ArchipelagoResource, LoadCatalog) ?? ArchipelagoCatalog.Empty;

            using (LoadTimes.Measure("archipelago.BuildSeaFloor"))
                BuildSeaFloor();

            if (_archipelago.Islands.Count == 0)
                yield break;

            var root = Shapes.Group("Archipelago", _root).transform;

            foreach (var island in _archipelago.Islands)
                _builtIslands.Add(ShapeOf(root, island));

            var crossings = new List<(BuiltIsland From, BuiltIsland To)>();
            foreach (var bridge in _archipelago.Bridges)
            {
                var from = _builtIslands.Find(island => island.Data.Id == bridge.From);
                var to   = _builtIslands.Find(island => island.Data.Id == bridge.To);
                // A bridge naming an island id that is not in the layout is skipped, with no
                // crossing and no reservation.
                if (from == null || to == null) continue;

                crossings.Add((from, to));
                // Each end reserves a point from PointAt toward the other island's centre at Coast
                // - 4, with 7; these reservations happen before the route planning below.
                from.Take(from.Shape.PointAt(to.Centre,  from.Coast - 4f), 7f);
                to.Take(to.Shape.PointAt(from.Centre, to.Coast - 4f), 7f);
            }

            // De routes eerst plannen, voordat de grondvormen worden gemaakt.
            using (LoadTimes.Measure("archipelago.PlanRailway")) PlanRailway();
            using (LoadTimes.Measure("archipelago.PlanFerry"))   PlanFerry();

            // Per eiland een frame, in plaats van alle eilanden in één frame.
            foreach (var island in _builtIslands)
            {
                using (LoadTimes.Measure("archipelago.IslandGroundMesh"))
                    island.GroundMesh = IslandGroundMesh(island, out island.ColliderMesh);
                yield return 0f;
            }

            // Daarna alle colliders in één keer, nu de grondmeshes bekend zijn.
            using (LoadTimes.Measure("archipelago.BakeColliders"))
                BakeColliders(_builtIslands.ConvertAll(island => island.ColliderMesh));

            // Ook hier per eiland een frame.
            foreach (var island in _builtIslands)
            {
                // The first island is timed under its own label, separate from the rest.
                using (LoadTimes.Measure(island == _builtIslands[0] ? "archipelago.FirstIsland" : "archipelago.BuildArchipelagoIsland"))
                    BuildArchipelagoIsland(island);
                yield return 0f;
            }

            // Bridges are built only after every island has been built.
            foreach (var (from, to) in crossings)
                Bridge(root, from, to);

            using (LoadTimes.Measure("archipelago.BuildRailway")) BuildRailway();
            using (LoadTimes.Measure("archipelago.BuildFerry"))   BuildFerry();

            using (LoadTimes.Measure("archipelago.BuildTunnels")) BuildTunnels();

            // Na de gebouwen, zodat de physics de nieuwe transforms kent.
            Physics.SyncTransforms();

            // Secrets are placed on every island before any coast trees are planted.
            foreach (var island in _builtIslands)
                IslandSecrets(island);
            foreach (var island in _builtIslands)
                IslandCoastTrees(island);
        }
    }
}
