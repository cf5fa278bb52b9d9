// Stand-in for the Unity engine: GameObject.CreatePrimitive. The primitive gets its mesh, a
// MeshRenderer with the default material, and the matching collider, with Unity's sizes
// (a unit cube and sphere, a capsule and cylinder 2 high, a 10 x 10 plane, a unit quad).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Primitives
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_Meshes = new Dictionary<PrimitiveType, Mesh>();

        internal static GameObject Create(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = MeshFor(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }

        static Mesh MeshFor(PrimitiveType type)
        {
            lock (s_Meshes)
            {
                if (s_Meshes.TryGetValue(type, out Mesh mesh)) return mesh;
                var v = new List<Vector3>();
                var n = new List<Vector3>();
                var uv = new List<Vector2>();
                var t = new List<int>();
                switch (type)
                {
                    case PrimitiveType.Cube: Box(v, n, uv, t); break;
                    case PrimitiveType.Sphere: Round(v, n, uv, t, 0.5f, 0f, 24, 16); break;
                    case PrimitiveType.Capsule: Round(v, n, uv, t, 0.5f, 0.5f, 24, 16); break;
                    case PrimitiveType.Cylinder: Cylinder(v, n, uv, t, 24); break;
                    // A single quad here. Unity's plane has the same 10 by 10 size but is split
                    // into a 10 by 10 grid of quads with 121 vertices.
                    case PrimitiveType.Plane: Grid(v, n, uv, t, 10f); break;
                    default: Grid(v, n, uv, t, 1f, true); break;
                }
                mesh = new Mesh { name = type.ToString() };
                mesh.SetVertices(v);
                mesh.SetNormals(n);
                mesh.SetUVs(0, uv);
                mesh.SetTriangles(t, 0);
                s_Meshes[type] = mesh;
                return mesh;
            }
        }

        static void Quad(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> t, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal)
        {
            int i = v.Count;
            v.Add(a); v.Add(b); v.Add(c); v.Add(d);
            for (int k = 0; k < 4; k++) n.Add(normal);
            uv.Add(new Vector2(0f, 0f)); uv.Add(new Vector2(0f, 1f)); uv.Add(new Vector2(1f, 1f)); uv.Add(new Vector2(1f, 0f));
            // Clockwise seen from the side the normal points to, as Unity's front faces are.
            t.Add(i); t.Add(i + 1); t.Add(i + 2);
            t.Add(i); t.Add(i + 2); t.Add(i + 3);
        }

        static void Box(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> t)
        {
            Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (var normal in axes)
            {
                Vector3 up = Math.Abs(normal.y) > 0.5f ? Vector3.forward : Vector3.up;
                Vector3 side = Vector3.Cross(normal, up);
                Vector3 c = normal * 0.5f;
                Vector3 su = up * 0.5f, ss = side * 0.5f;
                Quad(v, n, uv, t, c - ss - su, c - ss + su, c + ss + su, c + ss - su, normal);
            }
        }

        /// <summary>A sphere of the radius, stretched by half (0 for a sphere) up and down into a capsule.</summary>
        static void Round(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> t, float radius, float half, int around, int rings)
        {
            for (int r = 0; r <= rings; r++)
            {
                float lat = Mathf.PI * r / rings - Mathf.PI / 2f;
                float y = Mathf.Sin(lat), ring = Mathf.Cos(lat);
                float shift = r < rings / 2 ? -half : r > rings / 2 ? half : 0f;
                for (int a = 0; a <= around; a++)
                {
                    float lon = 2f * Mathf.PI * a / around;
                    var normal = new Vector3(Mathf.Cos(lon) * ring, y, Mathf.Sin(lon) * ring);
                    v.Add(normal * radius + new Vector3(0f, shift, 0f));
                    n.Add(normal);
                    uv.Add(new Vector2(a / (float)around, r / (float)rings));
                }
            }
            Strips(t, around, rings);
        }

        static void Strips(List<int> t, int around, int rows)
        {
            for (int r = 0; r < rows; r++)
                for (int a = 0; a < around; a++)
                {
                    int i = r * (around + 1) + a, j = i + around + 1;
                    t.Add(i); t.Add(j); t.Add(i + 1);
                    t.Add(i + 1); t.Add(j); t.Add(j + 1);
                }
        }

        static void Cylinder(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> t, int around)
        {
            for (int r = 0; r <= 1; r++)
                for (int a = 0; a <= around; a++)
                {
                    float lon = 2f * Mathf.PI * a / around;
                    var normal = new Vector3(Mathf.Cos(lon), 0f, Mathf.Sin(lon));
                    v.Add(normal * 0.5f + new Vector3(0f, r == 0 ? -1f : 1f, 0f));
                    n.Add(normal);
                    uv.Add(new Vector2(a / (float)around, r));
                }
            Strips(t, around, 1);
            foreach (float y in new[] { -1f, 1f })
            {
                int centre = v.Count;
                v.Add(new Vector3(0f, y, 0f)); n.Add(new Vector3(0f, y, 0f)); uv.Add(new Vector2(0.5f, 0.5f));
                for (int a = 0; a <= around; a++)
                {
                    float lon = 2f * Mathf.PI * a / around;
                    v.Add(new Vector3(Mathf.Cos(lon) * 0.5f, y, Mathf.Sin(lon) * 0.5f));
                    n.Add(new Vector3(0f, y, 0f));
                    uv.Add(new Vector2(0.5f + Mathf.Cos(lon) * 0.5f, 0.5f + Mathf.Sin(lon) * 0.5f));
                }
                for (int a = 0; a < around; a++)
                {
                    if (y > 0f) { t.Add(centre); t.Add(centre + a + 2); t.Add(centre + a + 1); }
                    else { t.Add(centre); t.Add(centre + a + 1); t.Add(centre + a + 2); }
                }
            }
        }

        static void Grid(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> t, float size, bool facingBack = false)
        {
            float h = size / 2f;
            if (facingBack)
                Quad(v, n, uv, t, new Vector3(-h, -h, 0f), new Vector3(-h, h, 0f), new Vector3(h, h, 0f), new Vector3(h, -h, 0f), Vector3.back);
            else
                Quad(v, n, uv, t, new Vector3(-h, 0f, -h), new Vector3(-h, 0f, h), new Vector3(h, 0f, h), new Vector3(h, 0f, -h), Vector3.up);
        }
    }
}
