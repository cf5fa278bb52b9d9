using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;


namespace DralaRia.Game.World
{
    /// <summary>
    /// Low poly primitives. A cylinder of 5000 triangles with flat
    /// shading is what made the scene look like a wobbly ball; ten sides with
    /// flat normals reads right from the street. Curved stuff (the ball, eyes,
    /// bushes) asks for a lathe of its own side count. The meshes are shared, so
    /// every tree, ball and node in the game is one mesh with many renderers.
    /// </summary>
    public static class LowPoly
    {
        const int CylinderSides = 10;
        const int SphereSides = 12;
        const int SphereRings = 7;
        const int CapsuleCapRings = 3;

        /// <summary>
        /// Keyed by shape name; a cached mesh that Unity has since destroyed compares equal to null
        /// and is built again.
        /// </summary>
        static readonly Dictionary<string, Mesh> Cache = new Dictionary<string, Mesh>();


        public static Mesh For(PrimitiveType type)
        {
            switch (type)
            {
                case PrimitiveType.Cylinder: return Cylinder();
                case PrimitiveType.Sphere: return Sphere();
                case PrimitiveType.Capsule: return Capsule();
                default: return null;
            }
        }

        public static Mesh Cylinder()
        {
            return Cached("Cylinder", () =>
            {
                List<Vector2> profile = new List<Vector2>();
                profile.Add(new Vector2(0, -1));
                profile.Add(new Vector2(0.5f, -1));
                profile.Add(new Vector2(0.5f, 1));
                profile.Add(new Vector2(0, 1));
                return Lathe(profile, CylinderSides);
            });
        }

        public static Mesh Sphere()
        {
            return Cached("Sphere", () =>
            {
                List<Vector2> profile = new List<Vector2>();
                for (int i = 0; i <= SphereRings; i++)
                {
                    // Angles run from -PI/2 to +PI/2 in SphereRings steps, so the profile starts
                    // and ends at radius zero, closing both poles.
                    float a = -Mathf.PI / 2 + Mathf.PI * i / SphereRings;
                    profile.Add(new Vector2(Mathf.Cos(a) * 0.5f, Mathf.Sin(a) * 0.5f));
                }
                return Lathe(profile, SphereSides);
            });
        }

        public static Mesh Capsule()
        {
            return Cached("Capsule", () =>
            {
                List<Vector2> profile = new List<Vector2>();
                for (int i = 0; i <= CapsuleCapRings; i++)
                {
                    // Lower cap: a quarter turn from -PI/2 to 0, centred at y -0.5, ending at
                    // radius 0.5 where the straight side begins.
                    float a = -Mathf.PI / 2 + Mathf.PI / 2 * i / CapsuleCapRings;
                    profile.Add(new Vector2(Mathf.Cos(a) * 0.5f, -0.5f + Mathf.Sin(a) * 0.5f));
                }
                for (int i = 0; i <= CapsuleCapRings; i++)
                {
                    // Upper cap: a quarter turn from 0 to PI/2 centred at y 0.5; the side between
                    // the caps comes from joining the two profile halves.
                    float a = Mathf.PI / 2 * i / CapsuleCapRings;
                    profile.Add(new Vector2(Mathf.Cos(a) * 0.5f, 0.5f + Mathf.Sin(a) * 0.5f));
                }
                return Lathe(profile, CylinderSides);
            });
        }

        /// <summary>The little two-triangle pennant a carried object is shown by.</summary>
        public static Mesh Pennant()
        {
            return Cached("Pennant", () =>
            {
                Vector3 a = new Vector3(-0.22f, 0, 0);
                Vector3 b = new Vector3(0.22f, 0, 0);
                Vector3 c = new Vector3(0, -0.45f, 0);
                List<Vector3> v = new List<Vector3>();
                List<int> t = new List<int>();
                AddTriangle(v, t, a, b, c);
                // The same triangle wound the other way, so the pennant shows from both sides.
                AddTriangle(v, t, a, c, b);
                return Finish(v, t, "Pennant");
            });
        }

        /// <summary>
        /// Surface of revolution around +Y, with flat face normals. The profile is
        /// a polyline of (radius, height); radius zero closes a cap.
        /// </summary>
        public static Mesh Lathe(IList<Vector2> profile, int sides)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            for (int seg = 0; seg < profile.Count - 1; seg++)
            {
                Vector2 lower = profile[seg];
                Vector2 upper = profile[seg + 1];
                for (int i = 0; i < sides; i++)
                {
                    // With CylinderSides 10 each step is 36 degrees; the last "next" is a full
                    // turn, matching angle 0 on the first.
                    float angle = i * Mathf.PI * 2 / sides;
                    float next = (i + 1) * Mathf.PI * 2 / sides;
                    Vector3 a = Ring(lower, angle);
                    Vector3 b = Ring(lower, next);
                    Vector3 c = Ring(upper, angle);
                    Vector3 d = Ring(upper, next);
                    // A zero-radius ring collapses a and b to one point, so this triangle would be
                    // degenerate; skipping it lets radius zero close a cap.
                    if (lower.x > 0.00001f) AddTriangle(vertices, triangles, a, c, b);
                    // Same for the upper ring: with c and d on the axis, only the lower triangle
                    // is kept.
                    if (upper.x > 0.00001f) AddTriangle(vertices, triangles, b, c, d);
                }
            }
            return Finish(vertices, triangles, "LowPolyLathe");
        }

        /// <summary>
        /// Rebuild a mesh so every triangle owns its corners and carries its own
        /// face normal - Unity 6's ModelImporter will not generate flat normals
        /// when the file already holds them.
        /// </summary>
        public static Mesh Flatten(Mesh source)
        {
            Vector3[] verts = source.vertices;
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            Mesh mesh = new Mesh { name = source.name + " (flat)" };
            List<List<int>> parts = new List<List<int>>();
            for (int s = 0; s < source.subMeshCount; s++)
            {
                int[] tris = source.GetTriangles(s);
                List<int> part = new List<int>(tris.Length);
                for (int t = 0; t < tris.Length; t += 3)
                {
                    Vector3 a = verts[tris[t]], b = verts[tris[t + 1]], c = verts[tris[t + 2]];
                    // Every corner gets the face normal, because corners are no longer shared
                    // between triangles.
                    Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
                    foreach (Vector3 point in new[] { a, b, c })
                    {
                        part.Add(vertices.Count);
                        vertices.Add(point);
                        normals.Add(normal);
                    }
                }
                parts.Add(part);
            }
            // Past 65000 corners 16-bit indices cannot address every vertex, so the mesh switches
            // to 32-bit indices first.
            if (vertices.Count > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.subMeshCount = parts.Count;
            for (int s = 0; s < parts.Count; s++) mesh.SetTriangles(parts[s], s);
            mesh.RecalculateBounds();
            return mesh;
        }

        static Vector3 Ring(Vector2 point, float angle)
        {
            return new Vector3(Mathf.Cos(angle) * point.x, point.y, Mathf.Sin(angle) * point.x);
        }

        static void AddTriangle(List<Vector3> vertices, List<int> triangles, Vector3 a, Vector3 b, Vector3 c)
        {
            triangles.Add(vertices.Count); vertices.Add(a);
            triangles.Add(vertices.Count); vertices.Add(b);
            triangles.Add(vertices.Count); vertices.Add(c);
        }

        static Mesh Finish(List<Vector3> vertices, List<int> triangles, string name)
        {
            List<Vector3> normals = new List<Vector3>(vertices.Count);
            for (int t = 0; t < vertices.Count; t += 3)
            {
                // Relies on AddTriangle's layout: every three vertices in order form one triangle.
                Vector3 normal = Vector3.Cross(vertices[t + 1] - vertices[t], vertices[t + 2] - vertices[t]).normalized;
                normals.Add(normal); normals.Add(normal); normals.Add(normal);
            }
            // Face UVs: a colour usually is a handful of swatches, and a flat
            // shape is read from above rather than mapped like wallpaper.
            List<Vector2> uv = new List<Vector2>(vertices.Count);
            // Planar projection from above: x and z in -0.5..0.5 map to 0..1.
            foreach (Vector3 v in vertices) uv.Add(new Vector2(v.x + 0.5f, v.z + 0.5f));

            Mesh mesh = new Mesh { name = name };
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uv);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>A flat little flower of the given number of petals - friendlier than a crystal.</summary>
        public static Mesh Flower(int petals)
        {
            return Cached("Flower" + petals, () =>
            {
                List<Vector3> v = new List<Vector3>();
                List<int> t = new List<int>();
                // Each petal spans 0.55 of half its angular share, so for 5 petals about 20
                // degrees either side of its axis, leaving gaps.
                float spin = Mathf.PI / petals * 0.55f;
                for (int i = 0; i < petals; i++)
                {
                    float angle = i * Mathf.PI * 2 / petals;
                    Vector3 centre = Vector3.zero;
                    Vector3 near = new Vector3(Mathf.Cos(angle - spin), 0.03f, Mathf.Sin(angle - spin)) * 0.18f;
                    Vector3 far = new Vector3(Mathf.Cos(angle + spin), 0.03f, Mathf.Sin(angle + spin)) * 0.18f;
                    Vector3 tip = new Vector3(Mathf.Cos(angle) * 0.5f, 0.12f, Mathf.Sin(angle) * 0.5f);
                    // Both faces, so the petal reads from below as well.
                    AddTriangle(v, t, centre, tip, near);
                    AddTriangle(v, t, centre, far, tip);
                    AddTriangle(v, t, centre, near, tip);
                    AddTriangle(v, t, centre, tip, far);
                }
                return Finish(v, t, "Flower");
            });
        }

        /// <summary>Build once, share everywhere. The built mesh lives in the cache.</summary>
        public static Mesh Shape(string key, System.Func<Mesh> build)
        {
            return Cached(key, build);
        }

        static Mesh Cached(string key, System.Func<Mesh> build)
        {
            // A shape is built at most once per key while its mesh lives; every caller gets the
            // same instance, so editing it changes all users.
            if (Cache.TryGetValue(key, out Mesh mesh) && mesh != null) return mesh;
            mesh = build();
            // The name is overwritten here, so the name passed to Finish never survives a cached
            // build.
            mesh.name = "LowPoly" + key;
            Cache[key] = mesh;
            return mesh;
        }
    }
}
