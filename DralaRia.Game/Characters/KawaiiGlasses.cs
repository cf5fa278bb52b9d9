/*
 * Builds a pair of glasses as procedural meshes under the given transform. For each eye it makes a
 * closed rim tube from a style outline, an open temple tube curving back along the side and, for
 * the "sun" style with a lens material, a filled lens. A bridge tube then joins the inner edges of
 * the rims. Outline gives flat offsets in metres around an eye centre, OnSphere wraps them onto a
 * sphere of radius Rf centred on the parent's origin, Tube sweeps a ring of vertices along each
 * point list, and Part gives every mesh its own child object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.Characters
{
    // Glasses for the kawaii characters, built as meshes that curl over the eyes and the temples.
    // They are a part of the body, so they come with it and walk along.
    //
    // Half the width of the rim, in millimetres:
    //   Sun          54
    //   Squares      52
    //   Star         61
    //   Anything else 50
    public static class KawaiiGlasses
    {
        private const float Rf = 0.217f; // to the rim's middle, a little over the head
        /// <summary>
        /// Eye centre as arc lengths on the sphere; x is mirrored per side by Build, so the eyes
        /// sit at ±0.07.
        /// </summary>
        private const float EyeX = 0.07f;
        private const float EyeY = -0.048f;
        /// <summary>
        /// Rim and Arm are tube radii in metres for the rims and temples; the bridge uses 0.8 ×
        /// Rim.
        /// </summary>
        private const float Rim = 0.0085f;
        private const float Arm = 0.006f;
        /// <summary>
        /// Around is the number of outline points per rim or lens; TubeSides the vertices per tube
        /// ring, so a rim has 40 × 8 = 320 vertices.
        /// </summary>
        private const int Around = 40;
        private const int TubeSides = 8;

        public static GameObject Build(Transform parent, string style, Material frame, Material lens)
        {
            var root = new GameObject("KawaiiGlasses").transform;
            root.SetParent(parent, false);
            var size = Size(style);
            // side runs -1 then 1, mirroring every horizontal offset for the two eyes.
            for (var side = -1; side <= 1; side += 2)
            {
                var ring = new List<Vector3>();
                foreach (var p in Outline(style))
                    ring.Add(OnSphere(side * EyeX + p.x, EyeY + p.y, Rf));
                Part(root, "Rim", Tube(ring, true, Rim), frame);
                Part(root, "Temple", Tube(Temple(side, size), false, Arm), frame);
                // Only the sun style gets a lens, and only when a lens material is given.
                if (style == "sun" && lens != null)
                    Part(root, "Lens", Disc(side, style), lens);
            }
            var bridge = new List<Vector3>();
            // Default style: 0.07 − 0.05 = 0.02, the inner edge of each rim, so the bridge spans x
            // from −0.02 to 0.02.
            var separation = EyeX - size; // between the two ring edges
            // i runs 0..TubeSides, giving 9 points; y arches from −0.038 at the ends to −0.030 at
            // t = 0.5, and Rf + 0.002 lifts it just outside the rims' centre line.
            for (var i = 0; i <= TubeSides; i++)
            {
                var t = i / (float)TubeSides;
                bridge.Add(OnSphere(-separation + 2f * separation * t, -0.038f + 0.008f * Mathf.Sin(Mathf.PI * t),
                    Rf + 0.002f));
            }
            Part(root, "Bridge", Tube(bridge, false, Rim * 0.8f), frame);
            return root.gameObject;
        }

        // Half the horizontal diameter of the rim
        private static float Size(string style)
        {
            switch (style)
            {
                case "sun": return 0.054f;
                case "square": return 0.052f;
                case "star": return 0.061f;
                default: return 0.05f;
            }
        }

        // A height/angle position on the front of a sphere
        private static Vector3 OnSphere(float x, float y, float r)
        {
            // x and y are arc lengths, so dividing by r gives longitude and latitude; x = 0.07 at
            // r = 0.217 gives a ≈ 0.323 rad, a point about 0.069 across and 0.206 forward.
            var a = x / r;
            var b = y / r;
            return new Vector3(r * Mathf.Sin(a) * Mathf.Cos(b), r * Mathf.Sin(b), r * Mathf.Cos(a) * Mathf.Cos(b));
        }

        // Outline points around (0,0), in metres
        private static List<Vector2> Outline(string style)
        {
            var list = new List<Vector2>(Around);
            for (var i = 0; i < Around; i++)
            {
                var a = 2f * Mathf.PI * i / Around;
                var c = Mathf.Cos(a);
                var s = Mathf.Sin(a);
                switch (style)
                {
                    case "square":
                        // Taking the square root of |cos| and |sin| pushes points toward the
                        // corners; at 45° the point is (0.0437, 0.0378) instead of a circle's
                        // (0.035, 0.032).
                        list.Add(new Vector2(0.052f * Mathf.Sign(c) * Mathf.Sqrt(Mathf.Abs(c)),
                            0.045f * Mathf.Sign(s) * Mathf.Sqrt(Mathf.Abs(s))));
                        break;
                    case "star":
                        // point is 1 at the top and every 72° from it, 0 halfway between; r runs
                        // 0.03 to 0.064, and the tip at 18° reaches 0.064 × cos 18° ≈ 0.061,
                        // Size's star value.
                        var point = (Mathf.Cos(5f * (a - Mathf.PI / 2f)) + 1f) / 2f;
                        var r = 0.03f + 0.034f * Mathf.Pow(point, 1.6f);
                        list.Add(new Vector2(r * c, r * s));
                        break;
                    case "sun":
                        list.Add(new Vector2(0.054f * c, 0.0497f * s));
                        break;
                    default:
                        list.Add(new Vector2(0.05f * c, 0.05f * s));
                        break;
                }
            }
            return list;
        }

        // The curl that runs out to the ear
        private static List<Vector3> Temple(int side, float size)
        {
            var list = new List<Vector3>();
            // Default style: startX = 0.07 + 0.05 − 0.004 = 0.116, so startAngle ≈ 0.535 rad.
            var startX = EyeX + size - 0.004f; // back of the rim
            var startY = -0.036f;
            var startAngle = startX / Rf;
            const float endAngle = 1.6057029322041118f; // The point behind the ear
            for (var i = 0; i <= 9; i++)
            {
                var t = i / 9f;
                var angle = startAngle + (endAngle - startAngle) * t;
                // Drops a little towards the ear end.
                var y = startY - 0.01f * t * t;
                var r = Rf + 0.012f * t; // only a little further out than the eyes
                // x is the latitude angle, like OnSphere's b; r grows from 0.217 to 0.229 so the
                // arm stands off the head, and only the horizontal term is mirrored by side.
                var x = y / r;
                list.Add(new Vector3(side * r * Mathf.Sin(angle) * Mathf.Cos(x), r * Mathf.Sin(x),
                    r * Mathf.Cos(angle) * Mathf.Cos(x)));
            }
            return list;
        }

        // The lens of the shades: filled, on the front of the eye
        private static Mesh Disc(int side, string style)
        {
            var r = Rf - 0.003f;
            var outline = Outline(style);
            // Vertex 0 is the eye centre, the outline follows; Rf − 0.003 places the lens just
            // inside the rim.
            var vertices = new List<Vector3> { OnSphere(side * EyeX, EyeY, r) };
            foreach (var p in outline)
                vertices.Add(OnSphere(side * EyeX + p.x, EyeY + p.y, r));
            var triangles = new List<int>();
            for (var i = 0; i < outline.Count; i++)
            {
                // A fan around the centre; the last triangle is (0, 40, 1), wrapping back to the
                // first outline vertex.
                triangles.Add(0);
                triangles.Add(i + 1);
                triangles.Add((i + 1) % outline.Count + 1);
            }
            var mesh = new Mesh { name = "KawaiiLens" };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // A pipe along a line
        private static Mesh Tube(List<Vector3> path, bool closed, float radius)
        {
            var n = path.Count;
            var vertices = new List<Vector3>(n * TubeSides);
            var normals = new List<Vector3>(n * TubeSides);
            for (var ring = 0; ring < n; ring++)
            {
                // Closed paths wrap around for neighbours; open ones clamp, so the end rings use a
                // one-sided direction.
                var before = path[closed ? (ring - 1 + n) % n : Mathf.Max(0, ring - 1)];
                var after = path[closed ? (ring + 1) % n : Mathf.Min(n - 1, ring + 1)];
                var forward = (after - before).normalized;
                // Outward is the point's direction from the origin, the sphere centre all paths
                // sit near; u and v are then perpendicular to forward and span each ring.
                var outward = path[ring].normalized;
                var u = Vector3.Cross(forward, outward).normalized;
                var v = Vector3.Cross(u, forward).normalized;
                for (var side = 0; side < TubeSides; side++)
                {
                    var angle = 2f * Mathf.PI * side / TubeSides;
                    var d = Mathf.Cos(angle) * u + Mathf.Sin(angle) * v;
                    vertices.Add(path[ring] + d * radius);
                    normals.Add(d);
                }
            }
            var triangles = new List<int>();
            // A closed path joins its last ring back to the first through the % n below; an open
            // one stops one ring short.
            var last = closed ? n : n - 1;
            for (var ring = 0; ring < last; ring++)
            {
                var next = (ring + 1) % n;
                for (var side = 0; side < TubeSides; side++)
                {
                    var right = (side + 1) % TubeSides;
                    // Index ring × TubeSides + side matches the order the vertices were added.
                    int Add(int r, int s) { return r * TubeSides + s; }
                    triangles.Add(Add(ring, side)); triangles.Add(Add(next, side)); triangles.Add(Add(ring, right));
                    triangles.Add(Add(ring, right)); triangles.Add(Add(next, side)); triangles.Add(Add(next, right));
                }
            }
            var mesh = new Mesh { name = "KawaiiGlassesTube" };
            mesh.SetVertices(vertices);
            // Each normal is the unit offset d from the tube axis, so normals are not recalculated
            // here.
            mesh.SetNormals(normals);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Wraps a mesh in a child of root with a shared material and shadow casting off.
        /// </summary>
        private static void Part(Transform root, string name, Mesh mesh, Material material)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = material;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }
}
