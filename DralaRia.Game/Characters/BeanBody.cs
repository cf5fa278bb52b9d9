using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.Characters
{
    // A rounded bean-shaped body: a capsule of a given height that tapers from a bottom
    // radius to a top radius, with clothes below and a skin cap above.
    public static class BeanBody
    {
        /// <summary>
        /// Around the axis: 28 vertices per ring. Each end cap has CapRings + 1 rings, and the side
        /// adds SideRings - 1 rings between them.
        /// </summary>
        const int Segments = 28;
        const int CapRings = 9;
        const int SideRings = 6;

        /// <summary>
        /// One bean: a capsule of `height` (radius `bottomRadius`→`topRadius`) with the
        /// part above `skinFrom` of the height in `skin` and the rest in `clothes`.
        /// </summary>
        public static GameObject Create(string name, Transform parent, float baseY,
            float height, float bottomRadius, float topRadius, float skinFrom, Material clothes, Material skin)
        {
            var bean = new GameObject(name);
            bean.transform.SetParent(parent, false);
            bean.transform.localPosition = new Vector3(0f, baseY, 0f);
            bean.AddComponent<MeshFilter>().sharedMesh = Mesh(height, bottomRadius, topRadius, skinFrom);
            bean.AddComponent<MeshRenderer>().sharedMaterials = new[] { clothes, skin };
            return bean;
        }

        /// <summary>New proportions for a placed bean: its mesh is rebuilt rather than scaled.</summary>
        public static void Reshape(GameObject bean, float height, float bottomRadius, float topRadius, float skinFrom)
        {
            var filter = bean != null ? bean.GetComponent<MeshFilter>() : null;
            if (filter != null)
                filter.sharedMesh = Mesh(height, bottomRadius, topRadius, skinFrom);
        }

        /// <summary>A bean's *outer* radius at height `y`. Between rings the profile is
        /// chord-straight, as the hull is.</summary>
        public static float RadiusAt(float y, float height, float bottomRadius, float topRadius)
        {
            var profile = Profile(height, bottomRadius, topRadius);
            // Below the base this gives the first point's radius, which is 0 after `Profile` pins
            // that point to the axis.
            if (y <= profile[0].y) return profile[0].x;
            for (var i = 1; i < profile.Count; i++)
                if (y <= profile[i].y)
                {
                    var t = Mathf.InverseLerp(profile[i - 1].y, profile[i].y, y);
                    return Mathf.Lerp(profile[i - 1].x, profile[i].x, t);
                }
            // Above the crown the radius is zero.
            return 0f;
        }

        static readonly Dictionary<string, Mesh> Cache = new Dictionary<string, Mesh>();

        static Mesh Mesh(float height, float bottomRadius, float topRadius, float skinFrom)
        {
            // Rounded to 3 decimals, so near-equal proportions share one mesh. Cached meshes are
            // shared by every bean and are never freed.
            var key = $"{height:F3}/{bottomRadius:F3}/{topRadius:F3}/{skinFrom:F3}";
            if (Cache.TryGetValue(key, out var cached)) return cached;
            var profile = Profile(height, bottomRadius, topRadius);
            var normals = ProfileNormals(profile); // sphere-tapered at the ends
            var skinY = height * skinFrom;
            var vertices = new List<Vector3>();
            var meshNormals = new List<Vector3>();
            var cloth = new List<int>();
            var skin = new List<int>();
            // A doubled ring exactly at the skin boundary, so the line between clothes and
            // skin sits at the requested height instead of on the nearest profile ring.
            var cap = new List<(Vector2 p, Vector2 n, bool skin)>();
            for (var i = 0; i < profile.Count; i++)
            {
                // Fires only where the profile crosses `skinY` rising. With `skinFrom` ≤ 0 or ≥ 1
                // there is no seam and the body is all skin or all clothes.
                if (i > 0 && profile[i - 1].y < skinY && profile[i].y >= skinY)
                {
                    var t = Mathf.InverseLerp(profile[i - 1].y, profile[i].y, skinY);
                    var point = Vector2.Lerp(profile[i - 1], profile[i], t);
                    var normal = Vector2.Lerp(normals[i - 1], normals[i], t).normalized;
                    cap.Add((point, normal, false));
                    cap.Add((point, normal, true));
                }
                // A ring exactly at `skinY` counts as skin.
                cap.Add((profile[i], normals[i], profile[i].y >= skinY));
            }
            foreach (var (point, normal, isSkin) in cap)
            {
                for (var s = 0; s < Segments; s++)
                {
                    var angle = s * Mathf.PI * 2f / Segments;
                    var cos = Mathf.Cos(angle);
                    var sin = Mathf.Sin(angle);
                    vertices.Add(new Vector3(cos * point.x, point.y, sin * point.x));
                    meshNormals.Add(new Vector3(cos * normal.x, normal.y, sin * normal.x).normalized);
                }
            }
            for (var ring = 0; ring < cap.Count - 1; ring++)
            {
                // The two copies of the seam ring share a position but sit in different submeshes,
                // so no faces join them and each material ends sharply.
                if (cap[ring].skin != cap[ring + 1].skin) continue; // no faces across the seam
                var list = cap[ring].skin ? skin : cloth;
                var from = ring * Segments;
                var to = from + Segments;
                for (var s = 0; s < Segments; s++)
                {
                    // Wraps the last segment back to the first to close the ring; the seam at
                    // angle 0 shares its vertices.
                    var next = (s + 1) % Segments;
                    list.Add(from + s); list.Add(to + s); list.Add(to + next);
                    list.Add(from + s); list.Add(to + next); list.Add(from + next);
                }
            }
            var mesh = new Mesh { name = "Bean" };
            mesh.SetVertices(vertices);
            mesh.SetNormals(meshNormals);
            // Submesh 0 is clothes and submesh 1 is skin, in the same order as the materials in
            // `Create`.
            mesh.subMeshCount = 2;
            mesh.SetTriangles(cloth, 0);
            mesh.SetTriangles(skin, 1);
            mesh.RecalculateBounds();
            Cache[key] = mesh;
            return mesh;
        }

        static List<Vector2> Profile(float height, float bottomRadius, float topRadius)
        {
            var points = new List<Vector2>();
            for (var i = 0; i <= CapRings; i++)
            {
                var angle = -Mathf.PI / 2f + i * Mathf.PI / 2f / CapRings;
                points.Add(new Vector2(Mathf.Cos(angle) * bottomRadius,
                    bottomRadius + Mathf.Sin(angle) * bottomRadius));
            }
            var sideStart = bottomRadius;
            var sideEnd = height - topRadius;
            // Only the inner side rings are made here; the cap loops supply the two ends. The side
            // swells by up to 0.025 mid-way, for instance 0.025 × sin(π/2) at t = 0.5.
            for (var i = 1; i < SideRings; i++)
            {
                var t = i / (float)SideRings;
                var bulge = Mathf.Sin(t * Mathf.PI) * 0.025f;
                points.Add(new Vector2(Mathf.Lerp(bottomRadius, topRadius, t) + bulge,
                    Mathf.Lerp(sideStart, sideEnd, t)));
            }
            for (var i = 0; i <= CapRings; i++)
            {
                var angle = i * Mathf.PI / 2f / CapRings;
                points.Add(new Vector2(Mathf.Cos(angle) * topRadius,
                    sideEnd + Mathf.Sin(angle) * topRadius));
            }
            // The base and crown points are pinned onto the axis at y = 0 and y = height, which
            // closes both ends.
            points[0] = new Vector2(0f, 0f);
            points[points.Count - 1] = new Vector2(0f, height);
            return points;
        }

        /// <summary>The profile's normals: perpendicular to the neighbouring points, straight
        /// down at the ground and straight up at the crown.</summary>
        static List<Vector2> ProfileNormals(List<Vector2> profile)
        {
            var normals = new List<Vector2>(profile.Count);
            for (var i = 0; i < profile.Count; i++)
            {
                var before = profile[Mathf.Max(0, i - 1)];
                var after = profile[Mathf.Min(profile.Count - 1, i + 1)];
                var tangent = (after - before).normalized;
                // The tangent turned −90°: outward, since the profile climbs upward.
                normals.Add(new Vector2(tangent.y, -tangent.x));
            }
            normals[0] = Vector2.down;
            normals[normals.Count - 1] = Vector2.up;
            return normals;
        }
    }
}
