/*
 * Generates and caches bevelled box meshes. Get clamps the radius and looks up a shared mesh by
 * rounded size and radius. Otherwise Build lays a 4 × 4 vertex grid on each of the six faces and
 * pushes the edge and corner rows onto a radius-wide cut around an inner box. The smooth result
 * goes through LowPoly.Flatten and is then destroyed, and only the flattened mesh is cached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A box whose edges and corners are cut as facets. Unity's box can do neither.
    /// </summary>
    public static class BevelBox
    {
        /// <summary>
        /// Keys are rounded to two decimals, so sizes that round alike share one mesh.
        /// </summary>
        private static readonly Dictionary<string, Mesh> Cache = new Dictionary<string, Mesh>();

        /// <summary>Facets across a cut edge; 1 cuts a single straight facet.</summary>
        private const int Segments = 1;

        /// <summary>Same size and radius, one shared mesh: the greybox reuses heavily.</summary>
        public static Mesh Get(Vector3 size, float radius)
        {
            float limit = Mathf.Min(size.x, Mathf.Min(size.y, size.z));
            // The radius must leave a flat strip on the thinnest side. For size (1, 0.5, 2) and
            // radius 0.4, it is capped at 0.249.
            radius = Mathf.Clamp(radius, 0.005f, limit * 0.5f - 0.001f);
            string key = string.Format("{0:0.00}|{1:0.00}|{2:0.00}|{3:0.00}", size.x, size.y, size.z, radius);
            // The null check also catches a cached mesh that has since been destroyed, which Unity
            // reports as null, and rebuilds it.
            if (Cache.TryGetValue(key, out Mesh cached) && cached != null)
                return cached;
            Mesh smooth = Build(size * 0.5f, radius);
            Mesh mesh = LowPoly.Flatten(smooth);
            Object.Destroy(smooth);
            mesh.name = "BevelBox " + key;
            Cache[key] = mesh;
            return mesh;
        }

        private static Mesh Build(Vector3 half, float radius)
        {
            // rect is the inner box whose surface, grown by the radius, gives the bevelled
            // outline.
            Vector3 rect = half - Vector3.one * radius;
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();

            for (int axis = 0; axis < 3; axis++)
            {
                int a = (axis + 1) % 3;
                int b = (axis + 2) % 3; // axis, a, b is right-handed, so (a, b) winds +axis outward
                float[] va = Coordinates(half[a], radius);
                float[] vb = Coordinates(half[b], radius);
                for (int side = -1; side <= 1; side += 2)
                {
                    int first = vertices.Count;
                    foreach (float p in vb)
                    {
                        foreach (float q in va)
                        {
                            Vector3 raw = Vector3.zero;
                            raw[axis] = side * half[axis];
                            raw[a] = q;
                            raw[b] = p;
                            Vector3 clamped = new Vector3(
                                Mathf.Clamp(raw.x, -rect.x, rect.x),
                                Mathf.Clamp(raw.y, -rect.y, rect.y),
                                Mathf.Clamp(raw.z, -rect.z, rect.z));
                            // Clamping to rect and stepping out along raw - clamped leaves
                            // face-interior points on the face, puts edge rows on a cut facet and
                            // puts corners on a corner facet. For example, with half 0.5 and
                            // radius 0.1, corner (0.5, 0.5, 0.5) clamps to 0.4 on each axis and
                            // lands 0.1 out along (1, 1, 1)/√3.
                            Vector3 normal = (raw - clamped).normalized;
                            vertices.Add(clamped + normal * radius);
                            normals.Add(normal);
                        }
                    }
                    Vector3 outward = Vector3.zero;
                    outward[axis] = side;
                    Vector3 along = Vector3.zero;
                    along[a] = 1f;
                    Vector3 across = Vector3.zero;
                    across[b] = 1f;
                    // Picks the triangle order from the face's orientation, so one loop serves
                    // both sides of each axis. For axis x, across × along is -x, so side +1 keeps
                    // the first order and side -1 flips it.
                    bool keep = Vector3.Dot(Vector3.Cross(across, along), outward) < 0f;

                    int stride = va.Length;
                    for (int j = 0; j < vb.Length - 1; j++)
                    {
                        for (int i = 0; i < stride - 1; i++)
                        {
                            // Rows follow vb and columns follow va, so one row step adds stride; 4
                            // columns give 3 × 3 quads per face.
                            int v00 = first + j * stride + i;
                            int v01 = v00 + stride;
                            int v11 = v01 + 1;
                            int v10 = v00 + 1;
                            if (keep)
                                triangles.AddRange(new[] { v00, v10, v11, v00, v11, v01 });
                            else
                                triangles.AddRange(new[] { v00, v01, v11, v00, v11, v10 });
                        }
                    }
                }
            }

            var mesh = new Mesh();
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>Vertex coordinates across half an extent, one per break line: the flat side plus
        /// Segments rows rounding out of each cut edge.</summary>
        private static float[] Coordinates(float half, float radius)
        {
            // The length of 4 holds 2 × (Segments + 1) entries, which fits only while Segments is
            // 1. For example, half 0.5 and radius 0.1 give -0.5, -0.4, 0.4 and 0.5.
            var result = new float[4];
            for (int u = 0; u <= Segments; u++)
            {
                result[u] = -half + radius * u / Segments;
                result[Segments + 1 + u] = half - radius + radius * u / Segments;
            }
            return result;
        }
    }
}
