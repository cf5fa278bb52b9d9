/*
 * Generates the sky's procedural meshes: a flat ring, a dome of star squares and a box of crossed
 * rain streaks. It also wraps any finished mesh in a renderer object that neither casts nor
 * receives shadows. Each generator gathers positions and indices in lists, using TwoSidedQuad to
 * append both faces of every quad. It then passes them to Build, which picks the index width and
 * computes normals and bounds. The seeded generators produce the same layout each time they get
 * the same seed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.Sky
{
    // Procedural sky geometry: rings, the star field and the rain. Everything here is plain
    // indexed triangles.
    public static class SkyMeshes
    {
        // A flat two-sided ring in the plane where x maps to right and y to up; callers turn
        // the ring as they need it.
        public static Mesh Annulus(float inner, float outer, int segments, float fromDegrees = 0f, float toDegrees = 360f)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int i = 0; i <= segments; i++)
            {
                // With the default 0 to 360 range, the last pair of vertices lands on the first,
                // leaving a seam of duplicate, unwelded vertices.
                var angle = Mathf.Deg2Rad * Mathf.Lerp(fromDegrees, toDegrees, i / (float)segments);
                var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                vertices.Add(direction * inner);
                vertices.Add(direction * outer);
            }
            // This is the vertex count of one face, two per angle step: 64 segments give 130 here
            // and 260 after the copy.
            var half = vertices.Count;
            // The back face gets its own copy of every vertex, so RecalculateNormals does not
            // average front and back triangles that would otherwise share vertices.
            vertices.AddRange(vertices.ToArray());
            for (int i = 0; i < segments; i++)
            {
                var v = i * 2;
                // Front quad between steps i and i+1: inner i, outer i, outer i+1, then inner i,
                // outer i+1, inner i+1.
                triangles.AddRange(new[] { v, v + 1, v + 3, v, v + 3, v + 2 });
                v += half;
                // The same quad on the copied vertices, with the winding reversed so that it faces
                // the other way.
                triangles.AddRange(new[] { v, v + 3, v + 1, v, v + 2, v + 3 });
            }
            return Build("Annulus", vertices, triangles);
        }

        // Stars drawn as two-sided quads on the upper hemisphere, facing the dome centre,
        // never one-pixel specks: a speck under MSAA can vanish between frames, a small square cannot.
        public static Mesh StarField(int count, float radius, int seed)
        {
            var random = new System.Random(seed);
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int i = 0; i < count; i++)
            {
                // A height uniform in [0.06, 1] spreads the stars evenly over the sphere's area,
                // down to just above the horizon.
                var height = 0.06f + 0.94f * (float)random.NextDouble();
                var angle = (float)random.NextDouble() * Mathf.PI * 2f;
                // This is the horizontal radius at that height, which keeps the point on a sphere
                // of the given radius.
                var spread = Mathf.Sqrt(1f - height * height);
                var position = new Vector3(Mathf.Cos(angle) * spread, height, Mathf.Sin(angle) * spread) * radius;
                // About 12% of stars are large, with sizes in [1.8, 2.4); the rest fall in [0.8,
                // 1.4).
                var size = (random.NextDouble() < 0.12 ? 1.8f : 0.8f) + (float)random.NextDouble() * 0.6f;
                // Forward points at the dome centre, so right and up span a square tangent to the
                // dome.
                var facing = Quaternion.LookRotation(-position.normalized);
                var right = facing * Vector3.right * size * 0.5f;
                var up = facing * Vector3.up * size * 0.5f;
                TwoSidedQuad(vertices, triangles, position - right - up, position + right - up, position + right + up, position - right + up);
            }
            return Build("Stars", vertices, triangles);
        }

        // Each drop is an X of two quads, so it reads from any angle.
        public static Mesh RainStreaks(int count, Vector3 box, int seed)
        {
            var random = new System.Random(seed);
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int i = 0; i < count; i++)
            {
                // Drops fill a box that is centred on x and z and rises from 0 to box.y.
                var origin = new Vector3(
                    ((float)random.NextDouble() - 0.5f) * box.x,
                    (float)random.NextDouble() * box.y,
                    ((float)random.NextDouble() - 0.5f) * box.z);
                // Two quads at right angles, each 0.05 wide and rising 0.75 from the origin, give
                // 16 vertices per drop.
                foreach (var sideways in new[] { Vector3.right, Vector3.forward })
                {
                    var half = sideways * 0.025f;
                    TwoSidedQuad(vertices, triangles, origin - half, origin + half, origin + half + Vector3.up * 0.75f, origin - half + Vector3.up * 0.75f);
                }
            }
            return Build("Rain", vertices, triangles);
        }

        private static void TwoSidedQuad(List<Vector3> vertices, List<int> triangles, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            var start = vertices.Count;
            // Each corner is stored twice: the first four vertices belong to the front face and
            // the last four to the back.
            vertices.AddRange(new[] { a, b, c, d, a, b, c, d });
            // The front triangles wind a, c, b and a, d, c; the back copies wind a, b, c and a, c,
            // d, so the two faces point opposite ways.
            triangles.AddRange(new[] { start, start + 2, start + 1, start, start + 3, start + 2, start + 4, start + 5, start + 6, start + 4, start + 6, start + 7 });
        }

        private static Mesh Build(string name, List<Vector3> vertices, List<int> triangles)
        {
            var mesh = new Mesh { name = name };
            // 16-bit indices reach at most 65535 vertices. Either 8126 stars (8 vertices each) or
            // 4063 drops (16 each) make 65008 vertices and switch to 32-bit.
            if (vertices.Count > 65000)
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            // Normals are computed from the triangles just set, so this call must follow
            // SetTriangles.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        public static GameObject Show(string name, Transform parent, Mesh mesh, Material material)
        {
            var obj = new GameObject(name);
            // Passing false keeps the local position at zero, so the mesh sits in its parent's
            // space.
            obj.transform.SetParent(parent, false);
            obj.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = obj.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return obj;
        }
    }
}
