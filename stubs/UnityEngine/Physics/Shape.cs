// Stand-in for the Unity engine: a collider's shape in world space, kept until its transform,
// settings or mesh change. Boxes, spheres and capsules are exact; a mesh collider is its
// triangles (a convex one is the box around its mesh), bucketed in a grid over x and z.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandIn
{
    internal sealed class Shape
    {
        internal enum Kind { Sphere, Box, Capsule, Mesh }

        internal Kind kind;
        internal Vector3 center;
        internal float radius;
        internal Vector3 p0, p1;
        internal Quaternion rotation = Quaternion.identity;
        internal Quaternion inverse = Quaternion.identity;
        internal Vector3 half;
        internal Vector3[] tris = new Vector3[0];
        internal Bounds Bounds;

        int m_Cells;
        float m_CellX, m_CellZ;
        List<int>[] m_Grid;
        int[] m_Seen;
        int m_Stamp;

        int m_TransformVersion = -1, m_SettingsVersion = -1, m_MeshVersion = -1;
        Transform m_Transform;

        internal static Shape Of(Collider c)
        {
            Shape s = c.m_Shape ??= new Shape();
            Transform t = c.transform;
            int meshVersion = c is MeshCollider mc && mc.sharedMesh != null ? mc.sharedMesh.m_Version : 0;
            if (!ReferenceEquals(s.m_Transform, t) || s.m_TransformVersion != t.m_Version || s.m_SettingsVersion != c.m_ShapeVersion || s.m_MeshVersion != meshVersion)
            {
                s.Build(c);
                s.m_Transform = t;
                s.m_TransformVersion = t.m_Version;
                s.m_SettingsVersion = c.m_ShapeVersion;
                s.m_MeshVersion = meshVersion;
            }
            return s;
        }

        internal static void Changed(Collider c)
        {
            c.m_ShapeVersion++;
            PhysicsWorld.MarkStale(c);
        }

        static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));

        void Build(Collider c)
        {
            Transform t = c.transform;
            Vector3 scale = t.lossyScale;
            rotation = t.rotation;
            inverse = Quaternion.Inverse(rotation);
            switch (c)
            {
                case SphereCollider s:
                    kind = Kind.Sphere;
                    center = t.TransformPoint(s.center);
                    radius = Math.Abs(s.radius) * Math.Max(Math.Abs(scale.x), MaxAbs(scale.y, scale.z));
                    Bounds = new Bounds(center, Vector3.one * radius * 2f);
                    break;
                case CapsuleCollider cap:
                    {
                        kind = Kind.Capsule;
                        center = t.TransformPoint(cap.center);
                        Vector3 axis = cap.direction == 0 ? Vector3.right : cap.direction == 2 ? Vector3.forward : Vector3.up;
                        float axisScale = cap.direction == 0 ? Math.Abs(scale.x) : cap.direction == 2 ? Math.Abs(scale.z) : Math.Abs(scale.y);
                        float sideScale = cap.direction == 0 ? MaxAbs(scale.y, scale.z) : cap.direction == 2 ? MaxAbs(scale.x, scale.y) : MaxAbs(scale.x, scale.z);
                        radius = Math.Abs(cap.radius) * sideScale;
                        float halfLine = Math.Max(0f, Math.Abs(cap.height) * axisScale * 0.5f - radius);
                        Vector3 w = rotation * axis * halfLine;
                        p0 = center - w;
                        p1 = center + w;
                        Bounds = new Bounds(center, Vector3.zero);
                        Bounds.SetMinMax(Vector3.Min(p0, p1) - Vector3.one * radius, Vector3.Max(p0, p1) + Vector3.one * radius);
                        break;
                    }
                case BoxCollider box:
                    SetBox(t.TransformPoint(box.center), Vector3.Scale(box.size, scale) * 0.5f);
                    break;
                case MeshCollider mesh:
                    {
                        Mesh m = mesh.sharedMesh;
                        // With no mesh, the collider becomes a zero-size box at the transform's
                        // position, so queries can still touch that one point; in Unity, a mesh
                        // collider without a mesh collides with nothing.
                        if (m == null) { SetBox(t.position, Vector3.zero); break; }
                        // A convex mesh collider becomes the oriented box around the mesh's local
                        // bounds, scaled by the transform, while Unity builds the mesh's convex
                        // hull; points in the box corners outside the hull therefore count as
                        // inside here.
                        if (mesh.convex || m.m_Vertices.Count == 0)
                        {
                            SetBox(t.TransformPoint(m.bounds.center), Vector3.Scale(m.bounds.size, scale) * 0.5f);
                            break;
                        }
                        kind = Kind.Mesh;
                        Matrix4x4 l2w = t.localToWorldMatrix;
                        var world = new Vector3[m.m_Vertices.Count];
                        for (int i = 0; i < world.Length; i++) world[i] = l2w.MultiplyPoint3x4(m.m_Vertices[i]);
                        var list = new List<Vector3>();
                        foreach (var sub in m.m_SubMeshes)
                            for (int i = 0; i + 2 < sub.Length; i += 3)
                            {
                                list.Add(world[sub[i]]); list.Add(world[sub[i + 1]]); list.Add(world[sub[i + 2]]);
                            }
                        tris = list.ToArray();
                        Vector3 min = Vector3.one * float.MaxValue, max = -Vector3.one * float.MaxValue;
                        foreach (var v in tris) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
                        if (tris.Length == 0) { min = max = t.position; }
                        Bounds = new Bounds(Vector3.zero, Vector3.zero);
                        Bounds.SetMinMax(min, max);
                        BuildGrid();
                        break;
                    }
            }
        }

        void SetBox(Vector3 c, Vector3 h)
        {
            kind = Kind.Box;
            center = c;
            half = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
            Bounds = Renderer.WorldBounds(new Bounds(Vector3.zero, half * 2f), Matrix4x4.TRS(c, rotation, Vector3.one));
        }

        // ------------------------------------------------------------ mesh grid

        void BuildGrid()
        {
            int count = tris.Length / 3;
            m_Cells = Math.Max(1, Math.Min(256, (int)Math.Sqrt(count / 8.0)));
            Vector3 size = Bounds.size;
            m_CellX = Math.Max(1e-4f, size.x / m_Cells);
            m_CellZ = Math.Max(1e-4f, size.z / m_Cells);
            m_Grid = new List<int>[m_Cells * m_Cells];
            m_Seen = new int[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 a = tris[i * 3], b = tris[i * 3 + 1], c = tris[i * 3 + 2];
                CellRange(Math.Min(a.x, Math.Min(b.x, c.x)), Math.Max(a.x, Math.Max(b.x, c.x)),
                    Math.Min(a.z, Math.Min(b.z, c.z)), Math.Max(a.z, Math.Max(b.z, c.z)), out int x0, out int x1, out int z0, out int z1);
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                        (m_Grid[x * m_Cells + z] ??= new List<int>()).Add(i);
            }
        }

        void CellRange(float minX, float maxX, float minZ, float maxZ, out int x0, out int x1, out int z0, out int z1)
        {
            Vector3 o = Bounds.min;
            x0 = Math.Max(0, Math.Min(m_Cells - 1, (int)Math.Floor((minX - o.x) / m_CellX)));
            x1 = Math.Max(0, Math.Min(m_Cells - 1, (int)Math.Floor((maxX - o.x) / m_CellX)));
            z0 = Math.Max(0, Math.Min(m_Cells - 1, (int)Math.Floor((minZ - o.z) / m_CellZ)));
            z1 = Math.Max(0, Math.Min(m_Cells - 1, (int)Math.Floor((maxZ - o.z) / m_CellZ)));
        }

        /// <summary>The triangles (their first index into tris) whose cells meet the box.</summary>
        internal List<int> Candidates(Bounds area)
        {
            var found = new List<int>();
            if (!area.Intersects(Bounds)) return found;
            Vector3 min = area.min, max = area.max;
            CellRange(min.x, max.x, min.z, max.z, out int x0, out int x1, out int z0, out int z1);
            if (++m_Stamp == int.MaxValue) { m_Stamp = 1; Array.Clear(m_Seen, 0, m_Seen.Length); }
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                {
                    List<int> cell = m_Grid[x * m_Cells + z];
                    if (cell == null) continue;
                    foreach (int i in cell)
                    {
                        if (m_Seen[i] == m_Stamp) continue;
                        m_Seen[i] = m_Stamp;
                        Vector3 a = tris[i * 3], b = tris[i * 3 + 1], c = tris[i * 3 + 2];
                        if (Math.Max(a.y, Math.Max(b.y, c.y)) < min.y || Math.Min(a.y, Math.Min(b.y, c.y)) > max.y) continue;
                        found.Add(i * 3);
                    }
                }
            return found;
        }

        // ------------------------------------------------------------ closest point and distance

        /// <summary>
        /// The point of the shape nearest p (p itself inside a solid shape) and the way out of the
        /// shape at that point.
        /// </summary>
        internal Vector3 Closest(Vector3 p, out Vector3 normal) => Closest(p, out normal, out _, null);

        internal Vector3 Closest(Vector3 p, out Vector3 normal, out bool inside, List<int> candidates)
        {
            inside = false;
            switch (kind)
            {
                case Kind.Sphere:
                    {
                        Vector3 d = p - center;
                        float m = d.magnitude;
                        normal = m > 1e-6f ? d / m : Vector3.up;
                        if (m <= radius) { inside = true; return p; }
                        return center + normal * radius;
                    }
                case Kind.Capsule:
                    {
                        Vector3 s = OnSegment(p0, p1, p);
                        Vector3 d = p - s;
                        float m = d.magnitude;
                        normal = m > 1e-6f ? d / m : Vector3.up;
                        if (m <= radius) { inside = true; return p; }
                        return s + normal * radius;
                    }
                case Kind.Box:
                    {
                        Vector3 local = inverse * (p - center);
                        var clamped = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
                        if (clamped == local)
                        {
                            inside = true;
                            // The nearest face gives the way out.
                            float dx = half.x - Math.Abs(local.x), dy = half.y - Math.Abs(local.y), dz = half.z - Math.Abs(local.z);
                            Vector3 n = dx <= dy && dx <= dz ? new Vector3(Math.Sign(local.x) == 0 ? 1 : Math.Sign(local.x), 0, 0)
                                : dy <= dz ? new Vector3(0, Math.Sign(local.y) == 0 ? 1 : Math.Sign(local.y), 0)
                                : new Vector3(0, 0, Math.Sign(local.z) == 0 ? 1 : Math.Sign(local.z));
                            normal = rotation * n;
                            return p;
                        }
                        Vector3 q = center + rotation * clamped;
                        normal = (p - q).normalized;
                        return q;
                    }
                default:
                    {
                        float best = float.MaxValue;
                        Vector3 bestPoint = p;
                        normal = Vector3.up;
                        var list = candidates ?? Candidates(new Bounds(p, Vector3.one * 2f));
                        if (candidates == null && list.Count == 0) list = AllTriangles();
                        foreach (int i in list)
                        {
                            Vector3 q = OnTriangle(p, tris[i], tris[i + 1], tris[i + 2]);
                            float d = (p - q).sqrMagnitude;
                            if (d < best)
                            {
                                best = d;
                                bestPoint = q;
                                // A mesh collider is two-sided, as Unity's: the way out is back to the
                                // side the point is on (the face's own side when it lies on the face).
                                Vector3 away = p - q;
                                normal = away.sqrMagnitude > 1e-10f ? away.normalized
                                    : Vector3.Cross(tris[i + 1] - tris[i], tris[i + 2] - tris[i]).normalized;
                            }
                        }
                        return bestPoint;
                    }
            }
        }

        List<int> AllTriangles()
        {
            var all = new List<int>(tris.Length / 3);
            for (int i = 0; i + 2 < tris.Length; i += 3) all.Add(i);
            return all;
        }

        /// <summary>How far p is from the shape: 0 or less inside it.</summary>
        internal float Distance(Vector3 p, List<int> candidates = null)
        {
            // No triangle near: the mesh is out of reach.
            if (kind == Kind.Mesh && candidates != null && candidates.Count == 0) return float.MaxValue;
            Vector3 q = Closest(p, out _, out bool inside, candidates);
            return inside ? 0f : (p - q).magnitude;
        }

        internal static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = Vector3.Dot(ab, ab);
            if (len < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        /// <summary>The point of triangle abc nearest p (Ericson, Real-Time Collision Detection 5.1.5).</summary>
        internal static Vector3 OnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        // ------------------------------------------------------------ rays

        /// <summary>Where a ray from origin first enters the shape (a ray starting inside a solid shape misses it).</summary>
        internal bool Ray(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = -dir;
            switch (kind)
            {
                case Kind.Sphere:
                    {
                        Vector3 m = origin - center;
                        float b = Vector3.Dot(m, dir), c = Vector3.Dot(m, m) - radius * radius;
                        if (c <= 0f) return false;
                        float disc = b * b - c;
                        if (b > 0f || disc < 0f) return false;
                        distance = -b - (float)Math.Sqrt(disc);
                        if (distance > maxDistance) return false;
                        normal = (origin + dir * distance - center).normalized;
                        return true;
                    }
                case Kind.Box:
                    {
                        Vector3 o = inverse * (origin - center), d = inverse * dir;
                        float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
                        int axis = -1;
                        for (int i = 0; i < 3; i++)
                        {
                            if (Math.Abs(d[i]) < 1e-9f)
                            {
                                if (o[i] < -half[i] || o[i] > half[i]) return false;
                                continue;
                            }
                            float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                            if (t1 > t2) (t1, t2) = (t2, t1);
                            if (t1 > tMin) { tMin = t1; axis = i; }
                            if (t2 < tMax) tMax = t2;
                            if (tMin > tMax) return false;
                        }
                        if (tMin < 0f || axis < 0 || tMin > maxDistance) return false;
                        distance = tMin;
                        var n = Vector3.zero;
                        n[axis] = d[axis] > 0f ? -1f : 1f;
                        normal = rotation * n;
                        return true;
                    }
                case Kind.Capsule:
                    // Unity intersects capsules exactly, but here rays use sphere tracing with a
                    // radius of 0. A hit can land up to about 1e-3 short of the surface, and a ray
                    // that grazes the capsule can use up the 96 steps and miss.
                    return March(origin, 0f, dir, maxDistance, null, out distance, out normal, out _);
                default:
                    {
                        // Triangles farther along the ray than 1e5 are never hit, even when
                        // maxDistance is infinite; Unity's raycasts have no such cap.
                        float reach = Math.Min(maxDistance, 1e5f);
                        var area = new Bounds(origin, Vector3.zero);
                        area.Encapsulate(origin + dir * reach);
                        float best = float.MaxValue;
                        foreach (int i in Candidates(area))
                        {
                            // RayTriangle tests the absolute determinant, so it accepts either
                            // winding and a ray hits a triangle from behind too. Unity's raycasts
                            // skip the back faces of mesh colliders unless
                            // Physics.queriesHitBackfaces is on.
                            if (!RayTriangle(origin, dir, tris[i], tris[i + 1], tris[i + 2], out float t) || t > reach || t >= best) continue;
                            best = t;
                            Vector3 face = Vector3.Cross(tris[i + 1] - tris[i], tris[i + 2] - tris[i]).normalized;
                            normal = Vector3.Dot(face, dir) > 0f ? -face : face;
                        }
                        if (best == float.MaxValue) return false;
                        distance = best;
                        return true;
                    }
            }
        }

        static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-10f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        /// <summary>
        /// Moves a sphere of the radius along the ray by the shape's distance until it touches
        /// (sphere tracing). started is true when it overlaps the shape before moving.
        /// </summary>
        internal bool March(Vector3 origin, float r, Vector3 dir, float maxDistance, List<int> candidates, out float distance, out Vector3 normal, out bool started)
        {
            distance = 0f;
            normal = -dir;
            started = false;
            if (kind == Kind.Mesh && candidates == null)
            {
                var area = new Bounds(origin, Vector3.one * r * 2f);
                area.Encapsulate(origin + dir * Math.Min(maxDistance, 1e5f));
                area.Expand(r * 2f);
                candidates = Candidates(area);
                if (candidates.Count == 0) return false;
            }
            float t = 0f;
            // Unity computes sweeps such as SphereCast and CapsuleCast exactly, but here a sweep
            // stops after 96 steps or once it is within 1e-3. A long cast that slides along a
            // surface can run out of steps and report no hit.
            for (int step = 0; step < 96; step++)
            {
                Vector3 p = origin + dir * t;
                Vector3 q = Closest(p, out Vector3 n, out bool inside, candidates);
                float d = (inside ? -(p - q).magnitude : (p - q).magnitude) - r;
                // When the sphere overlaps the shape before moving, this returns true with
                // distance 0 and started set; Unity's SphereCast does not report colliders that
                // the sphere starts out overlapping.
                if (step == 0 && (d <= 0f || inside)) { started = true; return true; }
                if (d < 1e-3f)
                {
                    distance = t;
                    normal = n;
                    return true;
                }
                t += d;
                if (t > maxDistance) return false;
            }
            return false;
        }

    }
}
