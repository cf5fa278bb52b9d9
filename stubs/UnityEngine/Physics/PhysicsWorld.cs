// Stand-in for the Unity engine: the physics world, as far as the game's flow needs it.
// Queries (rays, sphere casts, overlaps) test the colliders' shapes. Each fixed step moves the
// rigidbodies (MovePosition/MoveRotation, gravity, forces, velocity, damping, constraints),
// pushes dynamic bodies out of the colliders they sink into (so they rest on the ground and stop
// at walls), holds locked joints to their connected body, and sends the trigger and collision
// messages. Nothing is more precise than that: no real inertia, friction is a simple drag on
// the ground, and bodies are spheres along their boxes and capsules when they touch.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal sealed class Query
    {
        internal enum Kind { Sphere, Capsule, Box }
        internal Kind kind;
        internal Vector3 a, b, half;
        internal float r;
        internal Quaternion rot;
        internal Bounds bounds;

        internal static Query Sphere(Vector3 c, float r) =>
            new Query { kind = Kind.Sphere, a = c, r = r, bounds = new Bounds(c, Vector3.one * r * 2f) };

        internal static Query Capsule(Vector3 a, Vector3 b, float r)
        {
            var q = new Query { kind = Kind.Capsule, a = a, b = b, r = r, bounds = new Bounds(a, Vector3.zero) };
            q.bounds.Encapsulate(b);
            q.bounds.Expand(r * 2f);
            return q;
        }

        internal static Query Box(Vector3 c, Vector3 half, Quaternion rot) =>
            new Query
            {
                kind = Kind.Box, a = c, half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z)), rot = rot,
                bounds = Renderer.WorldBounds(new Bounds(Vector3.zero, half * 2f), Matrix4x4.TRS(c, rot, Vector3.one)),
            };
    }

    internal static class PhysicsWorld
    {
        static readonly HashSet<Collider> s_Colliders = new HashSet<Collider>();
        static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static readonly List<Joint> s_Joints = new List<Joint>();
        static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();
        static HashSet<(Collider, Collider)> s_Triggers = new HashSet<(Collider, Collider)>();
        static Dictionary<(Collider, Collider), Collision> s_Contacts = new Dictionary<(Collider, Collider), Collision>();
        static readonly Dictionary<Rigidbody, int> s_Still = new Dictionary<Rigidbody, int>();

        internal static void Add(Collider c)
        {
            s_Colliders.Add(c);
            c.gameObject.m_ColliderCount++;
            s_Stale.Add(c);
        }

        internal static void Remove(Collider c)
        {
            if (!s_Colliders.Remove(c)) return;
            c.gameObject.m_ColliderCount--;
            s_Stale.Remove(c);
            Unlink(c);
        }

        // ------------------------------------------------------------ the grid
        // Colliders sit in the cells of a 16 m grid over x and z that their bounds cover (a very
        // large one in a list of its own). A collider whose transform or settings changed is put
        // back in its cells before the next query.

        const float CellSize = 16f;
        static readonly HashSet<Collider> s_Stale = new HashSet<Collider>();
        static readonly Dictionary<long, List<Collider>> s_Cells = new Dictionary<long, List<Collider>>();
        static readonly List<Collider> s_Large = new List<Collider>();
        static int s_QueryStamp;

        internal static void MarkStale(GameObject go)
        {
            foreach (var c in go.m_Components)
                if (c is Collider collider && !collider.m_Destroyed) s_Stale.Add(collider);
        }

        internal static void MarkStale(Collider c)
        {
            if (s_Colliders.Contains(c)) s_Stale.Add(c);
        }

        static long Key(int x, int z) => ((long)x << 32) ^ (uint)z;

        static void Unlink(Collider c)
        {
            if (c.m_InLarge) { s_Large.Remove(c); c.m_InLarge = false; }
            if (!c.m_InCells) return;
            var (x0, x1, z0, z1) = c.m_Cells;
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                    if (s_Cells.TryGetValue(Key(x, z), out var list)) list.Remove(c);
            c.m_InCells = false;
        }

        static (int, int, int, int) Range(Bounds b) =>
            ((int)Math.Floor(b.min.x / CellSize), (int)Math.Floor(b.max.x / CellSize), (int)Math.Floor(b.min.z / CellSize), (int)Math.Floor(b.max.z / CellSize));

        static void Flush()
        {
            if (s_Stale.Count == 0) return;
            var stale = new Collider[s_Stale.Count];
            s_Stale.CopyTo(stale);
            s_Stale.Clear();
            foreach (var c in stale)
            {
                if (c.m_Destroyed || c.m_GameObject == null) { Unlink(c); continue; }
                var (x0, x1, z0, z1) = Range(Shape.Of(c).Bounds);
                // Most moves (a turning fan) stay in the same cells.
                if (c.m_InCells && c.m_Cells == (x0, x1, z0, z1)) continue;
                Unlink(c);
                if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > 64) { s_Large.Add(c); c.m_InLarge = true; continue; }
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                    {
                        if (!s_Cells.TryGetValue(Key(x, z), out var list)) s_Cells[Key(x, z)] = list = new List<Collider>();
                        list.Add(c);
                    }
                c.m_Cells = (x0, x1, z0, z1);
                c.m_InCells = true;
            }
        }

        /// <summary>The colliders whose cells meet the box (each once); their shapes are checked by the caller.</summary>
        static List<Collider> Near(Bounds area)
        {
            Flush();
            var found = new List<Collider>();
            if (++s_QueryStamp == int.MaxValue) s_QueryStamp = 1;
            foreach (var c in s_Large)
                if (c.m_QueryStamp != s_QueryStamp) { c.m_QueryStamp = s_QueryStamp; found.Add(c); }
            var (x0, x1, z0, z1) = Range(area);
            if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > 4096)
            {
                foreach (var c in s_Colliders)
                    if (c.m_QueryStamp != s_QueryStamp) { c.m_QueryStamp = s_QueryStamp; found.Add(c); }
                return found;
            }
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                    if (s_Cells.TryGetValue(Key(x, z), out var list))
                        foreach (var c in list)
                            if (c.m_QueryStamp != s_QueryStamp) { c.m_QueryStamp = s_QueryStamp; found.Add(c); }
            return found;
        }
        internal static void Add(Rigidbody b) => s_Bodies.Add(b);
        internal static void Remove(Rigidbody b) { s_Bodies.Remove(b); s_Still.Remove(b); }
        internal static void Add(Joint j) => s_Joints.Add(j);
        internal static void Remove(Joint j) => s_Joints.Remove(j);

        /// <summary>Someone moved a transform: a body asleep there wakes up.</summary>
        internal static void TransformMoved(Transform t)
        {
            if (s_Bodies.Count == 0 || t.m_GameObject == null) return;
            Rigidbody body = t.m_GameObject.GetComponent<Rigidbody>();
            if (body != null) body.m_Sleeping = false;
        }



        static (int, int) Pair(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        internal static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (a == null || b == null) return;
            if (ignore) s_Ignored.Add(Pair(a, b)); else s_Ignored.Remove(Pair(a, b));
        }

        /// <summary>
        /// UseGlobal is treated like Collide here, so triggers are hit unless Ignore is passed;
        /// Unity reads Physics.queriesHitTriggers for UseGlobal, which this code has no counterpart
        /// for.
        /// </summary>
        static bool Passes(Collider c, int mask, QueryTriggerInteraction qti) =>
            c.Live && ((1 << c.gameObject.layer) & mask) != 0 && !(c.isTrigger && qti == QueryTriggerInteraction.Ignore);

        // ------------------------------------------------------------ queries

        internal static bool Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction qti, out RaycastHit hit)
        {
            List<RaycastHit> all = CastAll(origin, radius, direction, maxDistance, mask, qti, nearestOnly: true);
            hit = all.Count > 0 ? all[0] : default;
            return all.Count > 0;
        }

        internal static List<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction qti) =>
            CastAll(origin, radius, direction, maxDistance, mask, qti, false);

        static List<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction qti, bool nearestOnly)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits;
            Vector3 dir = direction.normalized;
            // Casts reach at most 100000 units, even when maxDistance is infinite, while Unity's
            // casts have no such cap.
            float reach = Math.Min(maxDistance, 1e5f);
            var sweep = new Bounds(origin, Vector3.one * radius * 2f);
            sweep.Encapsulate(origin + dir * reach);
            sweep.Expand(radius * 2f + 0.01f);
            foreach (var c in Near(sweep))
            {
                if (!Passes(c, mask, qti)) continue;
                Shape s = Shape.Of(c);
                if (!s.Bounds.Intersects(sweep)) continue;
                float distance;
                Vector3 normal, point;
                if (radius <= 0f)
                {
                    if (!s.Ray(origin, dir, reach, out distance, out normal)) continue;
                    point = origin + dir * distance;
                }
                else
                {
                    if (!s.March(origin, radius, dir, reach, null, out distance, out normal, out bool started)) continue;
                    // As in Unity, a shape overlapping at the start gives distance 0, a zero point
                    // and the normal against the sweep.
                    if (started) { point = Vector3.zero; normal = -dir; distance = 0f; }
                    else point = s.Closest(origin + dir * distance, out _);
                }
                hits.Add(new RaycastHit { m_Collider = c, m_Distance = distance, m_Normal = normal, m_Point = point });
            }
            hits.Sort((x, y) => x.m_Distance.CompareTo(y.m_Distance));
            if (nearestOnly && hits.Count > 1) hits.RemoveRange(1, hits.Count - 1);
            return hits;
        }

        internal static List<Collider> Overlap(Query q, int mask, QueryTriggerInteraction qti, int limit = int.MaxValue)
        {
            var found = new List<Collider>();
            foreach (var c in Near(q.bounds))
            {
                if (found.Count >= limit) break;
                if (!Passes(c, mask, qti)) continue;
                Shape s = Shape.Of(c);
                if (!s.Bounds.Intersects(q.bounds)) continue;
                if (Overlaps(s, q)) found.Add(c);
            }
            return found;
        }

        static bool Overlaps(Shape s, Query q)
        {
            switch (q.kind)
            {
                case Query.Kind.Sphere:
                    return s.Distance(q.a, s.kind == Shape.Kind.Mesh ? s.Candidates(q.bounds) : null) <= q.r;
                case Query.Kind.Capsule:
                    {
                        List<int> near = s.kind == Shape.Kind.Mesh ? s.Candidates(q.bounds) : null;
                        if (s.kind == Shape.Kind.Sphere) return (Shape.OnSegment(q.a, q.b, s.center) - s.center).magnitude <= q.r + s.radius;
                        // A capsule query is tested at no more than 16 points along its segment. A
                        // long, thin capsule can leave gaps between those points, and a small
                        // shape there is missed where Unity's exact test would report it.
                        int n = Math.Min(16, (int)Math.Ceiling((q.b - q.a).magnitude / Math.Max(0.05f, q.r * 0.5f)) + 1);
                        for (int i = 0; i < n; i++)
                            if (s.Distance(Vector3.Lerp(q.a, q.b, n == 1 ? 0f : i / (float)(n - 1)), near) <= q.r) return true;
                        return false;
                    }
                default:
                    return BoxOverlaps(s, q);
            }
        }

        static Vector3[] BoxCorners(Vector3 c, Vector3 h, Quaternion r)
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = c + r * new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
            return corners;
        }

        static bool BoxOverlaps(Shape s, Query q)
        {
            Quaternion inv = Quaternion.Inverse(q.rot);
            switch (s.kind)
            {
                case Shape.Kind.Sphere:
                    return DistanceToBox(s.center, q, inv) <= s.radius;
                case Shape.Kind.Capsule:
                    for (int i = 0; i <= 8; i++)
                        if (DistanceToBox(Vector3.Lerp(s.p0, s.p1, i / 8f), q, inv) <= s.radius) return true;
                    return false;
                case Shape.Kind.Box:
                    {
                        Vector3[] a = BoxCorners(q.a, q.half, q.rot), b = BoxCorners(s.center, s.half, s.rotation);
                        var axes = new List<Vector3>();
                        Vector3[] ea = { q.rot * Vector3.right, q.rot * Vector3.up, q.rot * Vector3.forward };
                        Vector3[] eb = { s.rotation * Vector3.right, s.rotation * Vector3.up, s.rotation * Vector3.forward };
                        axes.AddRange(ea);
                        axes.AddRange(eb);
                        foreach (var x in ea) foreach (var y in eb) axes.Add(Vector3.Cross(x, y));
                        return Separated(a, b, axes) == false;
                    }
                default:
                    {
                        Vector3[] box = BoxCorners(q.a, q.half, q.rot);
                        Vector3[] ea = { q.rot * Vector3.right, q.rot * Vector3.up, q.rot * Vector3.forward };
                        foreach (int i in s.Candidates(q.bounds))
                        {
                            Vector3[] tri = { s.tris[i], s.tris[i + 1], s.tris[i + 2] };
                            var axes = new List<Vector3>(ea) { Vector3.Cross(tri[1] - tri[0], tri[2] - tri[0]) };
                            foreach (var x in ea)
                            {
                                axes.Add(Vector3.Cross(x, tri[1] - tri[0]));
                                axes.Add(Vector3.Cross(x, tri[2] - tri[1]));
                                axes.Add(Vector3.Cross(x, tri[0] - tri[2]));
                            }
                            if (!Separated(box, tri, axes)) return true;
                        }
                        return false;
                    }
            }
        }

        static float DistanceToBox(Vector3 p, Query q, Quaternion inv)
        {
            Vector3 local = inv * (p - q.a);
            var clamped = new Vector3(Mathf.Clamp(local.x, -q.half.x, q.half.x), Mathf.Clamp(local.y, -q.half.y, q.half.y), Mathf.Clamp(local.z, -q.half.z, q.half.z));
            return (local - clamped).magnitude;
        }

        /// <summary>True when some axis keeps the two point sets apart (the separating axis test).</summary>
        static bool Separated(Vector3[] a, Vector3[] b, List<Vector3> axes)
        {
            foreach (var axis in axes)
            {
                if (axis.sqrMagnitude < 1e-10f) continue;
                float minA = float.MaxValue, maxA = float.MinValue, minB = float.MaxValue, maxB = float.MinValue;
                foreach (var p in a) { float d = Vector3.Dot(p, axis); minA = Math.Min(minA, d); maxA = Math.Max(maxA, d); }
                foreach (var p in b) { float d = Vector3.Dot(p, axis); minB = Math.Min(minB, d); maxB = Math.Max(maxB, d); }
                if (maxA < minB || maxB < minA) return true;
            }
            return false;
        }

        // ------------------------------------------------------------ the fixed step

        internal static void Step(float dt)
        {
            Vector3 g = Physics.gravity;
            Rigidbody[] bodies = s_Bodies.ToArray();
            foreach (var body in bodies)
            {
                if (body.m_Destroyed || !body.gameObject.activeInHierarchy) continue;
                Transform t = body.transform;
                if (body.m_MovePosition.HasValue) { t.position = body.m_MovePosition.Value; body.m_MovePosition = null; body.m_Sleeping = false; }
                if (body.m_MoveRotation.HasValue) { t.rotation = body.m_MoveRotation.Value; body.m_MoveRotation = null; }
                if (body.isKinematic || body.m_Sleeping) { body.m_Force = Vector3.zero; body.m_Torque = Vector3.zero; continue; }

                Vector3 v = body.m_Velocity;
                if (body.useGravity) v += g * dt;
                v += body.m_Force / body.mass * dt;
                v *= 1f / (1f + body.linearDamping * dt);
                // Torque is divided by mass instead of by the inertia tensor that Unity uses, so
                // the same torque turns a long box as fast as a sphere of equal mass.
                Vector3 w = body.m_AngularVelocity + body.m_Torque / body.mass * dt;
                w *= 1f / (1f + body.angularDamping * dt);
                if (w.magnitude > body.maxAngularVelocity) w = w.normalized * body.maxAngularVelocity;
                RigidbodyConstraints k = body.constraints;
                if (body.freezeRotation || (k & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation) w = Vector3.zero;
                if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
                if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
                if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
                if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                body.m_Velocity = v;
                body.m_AngularVelocity = w;
                body.m_Force = Vector3.zero;
                body.m_Torque = Vector3.zero;

                t.position += Sweep(body, v * dt);
                float turn = w.magnitude * dt * Mathf.Rad2Deg;
                if (turn > 1e-5f) t.rotation = Quaternion.AngleAxis(turn, w.normalized) * t.rotation;
            }

            var contacts = new Dictionary<(Collider, Collider), Collision>();
            foreach (var body in bodies)
            {
                if (body.m_Destroyed || body.isKinematic || body.m_Sleeping || !body.gameObject.activeInHierarchy) continue;
                Resolve(body, dt, contacts);
                Settle(body);
            }
            HoldJoints(dt);
            SendCollisions(contacts);
            SendTriggers();
        }

        /// <summary>The body's solid colliders, as spheres: one for a sphere, a row for a capsule, a grid for a box.</summary>
        static List<(Collider, Vector3, float)> Spheres(Rigidbody body)
        {
            var spheres = new List<(Collider, Vector3, float)>();
            foreach (var c in body.GetComponentsInChildren<Collider>())
            {
                if (!c.Live || c.isTrigger || c.attachedRigidbody != body) continue;
                AddSpheres(c, spheres);
            }
            return spheres;
        }

        static void AddSpheres(Collider c, List<(Collider, Vector3, float)> spheres)
        {
            Shape s = Shape.Of(c);
            switch (s.kind)
            {
                case Shape.Kind.Sphere:
                    spheres.Add((c, s.center, s.radius));
                    break;
                case Shape.Kind.Capsule:
                    {
                        float len = (s.p1 - s.p0).magnitude;
                        int n = Math.Max(1, Math.Min(8, (int)Math.Ceiling(len / Math.Max(0.01f, s.radius)) + 1));
                        for (int i = 0; i < n; i++) spheres.Add((c, Vector3.Lerp(s.p0, s.p1, n == 1 ? 0.5f : i / (float)(n - 1)), s.radius));
                        break;
                    }
                case Shape.Kind.Box:
                    {
                        float r = Math.Max(0.01f, Math.Min(s.half.x, Math.Min(s.half.y, s.half.z)));
                        int nx = Count(s.half.x, r), ny = Count(s.half.y, r), nz = Count(s.half.z, r);
                        for (int x = 0; x < nx; x++)
                            for (int y = 0; y < ny; y++)
                                for (int z = 0; z < nz; z++)
                                {
                                    var local = new Vector3(Along(s.half.x, r, x, nx), Along(s.half.y, r, y, ny), Along(s.half.z, r, z, nz));
                                    spheres.Add((c, s.center + s.rotation * local, r));
                                }
                        break;
                    }
                default:
                    {
                        Bounds b = s.Bounds;
                        float r = Math.Max(0.01f, Math.Min(b.extents.x, Math.Min(b.extents.y, b.extents.z)));
                        spheres.Add((c, b.center, r));
                        break;
                    }
            }
        }

        static int Count(float half, float r) => Math.Min(4, Math.Max(1, (int)Math.Ceiling((half - r) * 2f / (r * 1.5f)) + 1));
        static float Along(float half, float r, int i, int n) => n == 1 ? 0f : -(half - r) + (half - r) * 2f * i / (n - 1);

        /// <summary>
        /// A fast body stops where its spheres first meet a solid collider on the way (a little
        /// inside it, so the contact is felt), rather than passing through thin ground.
        /// </summary>
        static Vector3 Sweep(Rigidbody body, Vector3 delta)
        {
            float length = delta.magnitude;
            List<(Collider, Vector3, float)> spheres = Spheres(body);
            if (spheres.Count == 0) return delta;
            float smallest = float.MaxValue;
            foreach (var (_, _, r) in spheres) smallest = Math.Min(smallest, r);
            if (length < smallest * 0.5f) return delta;
            Vector3 dir = delta / length;
            float allowed = length;
            foreach (var (own, p, r) in spheres)
            {
                var swept = new Bounds(p, Vector3.one * r * 2f);
                swept.Encapsulate(p + delta);
                swept.Expand(r);
                foreach (var other in Near(swept))
                {
                    if (!other.Live || other.isTrigger || other.attachedRigidbody == body) continue;
                    if (s_Ignored.Count > 0 && s_Ignored.Contains(Pair(own, other))) continue;
                    Shape s = Shape.Of(other);
                    if (!s.Bounds.Intersects(swept)) continue;
                    if (s.March(p, r, dir, allowed, null, out float d, out _, out bool started) && !started) allowed = Math.Min(allowed, d);
                }
            }
            return dir * Math.Min(length, allowed + 0.02f);
        }

        /// <summary>Pushes the body out of every solid collider it sinks into and takes away the speed into them.</summary>
        static void Resolve(Rigidbody body, float dt, Dictionary<(Collider, Collider), Collision> contacts)
        {
            Transform t = body.transform;
            for (int pass = 0; pass < 3; pass++)
            {
                List<(Collider, Vector3, float)> spheres = Spheres(body);
                if (spheres.Count == 0) return;
                var area = new Bounds(spheres[0].Item2, Vector3.zero);
                foreach (var (_, p, r) in spheres) { area.Encapsulate(p + Vector3.one * r); area.Encapsulate(p - Vector3.one * r); }
                Vector3 push = Vector3.zero;
                bool any = false;
                foreach (var other in Near(area))
                {
                    if (!other.Live || other.isTrigger) continue;
                    Rigidbody otherBody = other.attachedRigidbody;
                    if (otherBody == body) continue;
                    Shape s = Shape.Of(other);
                    if (!s.Bounds.Intersects(area)) continue;
                    List<int> near = s.kind == Shape.Kind.Mesh ? s.Candidates(area) : null;
                    if (near != null && near.Count == 0) continue;
                    float deepest = 0f;
                    Vector3 normal = Vector3.up, point = Vector3.zero;
                    Collider mine = null;
                    foreach (var (own, p, r) in spheres)
                    {
                        if (s_Ignored.Count > 0 && s_Ignored.Contains(Pair(own, other))) continue;
                        Vector3 q = s.Closest(p, out Vector3 n, out bool inside, near);
                        float dist = (p - q).magnitude;
                        float depth = inside ? r + dist : r - dist;
                        if (depth > deepest) { deepest = depth; normal = n; point = q; mine = own; }
                    }
                    if (mine == null) continue;
                    any = true;
                    bool otherMoves = otherBody != null && !otherBody.isKinematic;
                    float share = otherMoves ? otherBody.mass / (body.mass + otherBody.mass) : 1f;
                    Vector3 correction = normal * deepest * share;
                    if (Math.Abs(correction.x) > Math.Abs(push.x)) push.x = correction.x;
                    if (Math.Abs(correction.y) > Math.Abs(push.y)) push.y = correction.y;
                    if (Math.Abs(correction.z) > Math.Abs(push.z)) push.z = correction.z;

                    Vector3 otherVelocity = otherBody != null ? otherBody.m_Velocity : Vector3.zero;
                    Vector3 relative = body.m_Velocity - otherVelocity;
                    float into = Vector3.Dot(relative, normal);
                    if (into < 0f)
                    {
                        // All speed into the contact is removed, and bounciness is never read, so
                        // nothing bounces here, while Unity sends part of that speed back
                        // according to the materials' bounciness.
                        body.m_Velocity -= normal * into * share;
                        if (otherMoves)
                        {
                            otherBody.m_Velocity += normal * into * (1f - share);
                            otherBody.m_Sleeping = false;
                        }
                        if (normal.y > 0.5f) Friction(body, mine, other, dt);
                    }
                    // Each pair gets a single contact point, taken from the deepest sphere in the
                    // first pass, where Unity may report several contacts for one collision.
                    if (pass == 0 && !contacts.ContainsKey((mine, other)))
                        contacts[(mine, other)] = new Collision
                        {
                            m_Collider = other,
                            m_Rigidbody = otherBody,
                            m_RelativeVelocity = otherVelocity - (body.m_Velocity + normal * Math.Max(0f, -into)),
                            m_Contacts = new[] { new ContactPoint { m_Point = point, m_Normal = normal } },
                        };
                }
                if (!any || push.sqrMagnitude < 1e-10f) return;
                // The push moves the body along every axis, FreezePosition constraints included,
                // so a contact can shift a body along a frozen axis, which Unity's solver does not
                // do.
                t.position += push;
            }
        }

        /// <summary>A drag along the ground, from the materials' friction (0.6 without one).</summary>
        static void Friction(Rigidbody body, Collider mine, Collider other, float dt)
        {
            float a = mine.sharedMaterial != null ? mine.sharedMaterial.dynamicFriction : 0.6f;
            float b = other.sharedMaterial != null ? other.sharedMaterial.dynamicFriction : 0.6f;
            // The first collider's material picks the combine mode. Unity instead, when the two
            // modes differ, uses the one with the higher priority, in the order Average, Minimum,
            // Multiply, Maximum.
            PhysicsMaterialCombine mode = mine.sharedMaterial?.frictionCombine ?? other.sharedMaterial?.frictionCombine ?? PhysicsMaterialCombine.Average;
            // Multiply falls back to the average here, unlike Unity, which multiplies the two
            // values. With 0.4 and 0.6 this gives 0.5 where Unity gives 0.24.
            float mu = mode == PhysicsMaterialCombine.Minimum ? Math.Min(a, b) : mode == PhysicsMaterialCombine.Maximum ? Math.Max(a, b) : (a + b) * 0.5f;
            Vector3 v = body.m_Velocity;
            var along = new Vector3(v.x, 0f, v.z);
            float speed = along.magnitude;
            if (speed < 1e-5f) return;
            // Only dynamic friction is used, and it is scaled by gravity, not by the contact's
            // normal force, so staticFriction never holds a body still on a slope as it can in
            // Unity.
            float drop = Math.Min(speed, mu * Physics.gravity.magnitude * dt);
            body.m_Velocity -= along / speed * drop;
        }

        /// <summary>A body that has hardly moved for a second goes to sleep until something wakes it.</summary>
        static void Settle(Rigidbody body)
        {
            // Both limits are fixed: a speed of 0.05 (0.0025 squared) held for 50 steps in a row.
            // Rigidbody.sleepThreshold, which Unity compares with the body's mass-normalized
            // kinetic energy, is not read.
            if (body.m_Velocity.sqrMagnitude < 0.0025f && body.m_AngularVelocity.sqrMagnitude < 0.0025f)
            {
                s_Still.TryGetValue(body, out int still);
                if (++still >= 50) { body.m_Sleeping = true; body.m_Velocity = Vector3.zero; body.m_AngularVelocity = Vector3.zero; still = 0; }
                s_Still[body] = still;
            }
            else s_Still.Remove(body);
        }

        /// <summary>
        /// A joint holds its anchor on the connected anchor (on the connected body, or in the world)
        /// along each locked axis, and a joint whose turns are all locked keeps the turn it had
        /// against the connected body when it was made. A pull beyond breakForce breaks it.
        /// </summary>
        static void HoldJoints(float dt)
        {
            foreach (var joint in s_Joints.ToArray())
            {
                if (joint.m_Destroyed || !joint.gameObject.activeInHierarchy) continue;
                Rigidbody own = joint.GetComponent<Rigidbody>();
                Rigidbody to = joint.connectedBody;
                if (own == null) continue;
                Transform t = own.transform;
                Quaternion toRotation = to != null ? to.transform.rotation : Quaternion.identity;
                if (!joint.m_HasPose || !ReferenceEquals(joint.m_PoseBody, to))
                {
                    joint.m_HasPose = true;
                    joint.m_PoseBody = to;
                    joint.m_Steps = 0;
                    joint.m_LocalRotation = Quaternion.Inverse(toRotation) * t.rotation;
                    if (joint.autoConfigureConnectedAnchor)
                    {
                        Vector3 here = t.TransformPoint(joint.anchor);
                        joint.connectedAnchor = to != null ? to.transform.InverseTransformPoint(here) : here;
                    }
                }
                joint.m_Steps++;

                var configurable = joint as ConfigurableJoint;
                Vector3 target = to != null ? to.transform.TransformPoint(joint.connectedAnchor) : joint.connectedAnchor;
                Vector3 error = target - t.TransformPoint(joint.anchor);
                Vector3 toVelocity = to != null ? to.m_Velocity : Vector3.zero;
                if (configurable != null)
                {
                    // Only the locked axes of the joint's frame are held.
                    Vector3 x = t.rotation * joint.axis.normalized;
                    Vector3 y = t.rotation * configurable.secondaryAxis.normalized;
                    Vector3 z = Vector3.Cross(x, y).normalized;
                    y = Vector3.Cross(z, x).normalized;
                    Vector3 held = Vector3.zero, relative = own.m_Velocity - toVelocity, keep = own.m_Velocity;
                    // Only Locked axes are held; a Limited axis moves as freely as a Free one
                    // here, while Unity keeps a Limited axis within its linear limit.
                    if (configurable.xMotion == ConfigurableJointMotion.Locked) { held += x * Vector3.Dot(error, x); keep -= x * Vector3.Dot(relative, x); }
                    if (configurable.yMotion == ConfigurableJointMotion.Locked) { held += y * Vector3.Dot(error, y); keep -= y * Vector3.Dot(relative, y); }
                    if (configurable.zMotion == ConfigurableJointMotion.Locked) { held += z * Vector3.Dot(error, z); keep -= z * Vector3.Dot(relative, z); }
                    error = held;
                    if (!own.isKinematic) own.m_Velocity = keep;
                }
                else if (!own.isKinematic) own.m_Velocity = toVelocity;

                // The first steps pull the body onto the anchor; only later pulls count toward breaking.
                if (joint.m_Steps > 10 && error.magnitude * own.mass / (dt * dt) > joint.breakForce)
                {
                    // The joint is destroyed without sending OnJointBreak, a message Unity sends
                    // to the joint's game object when a joint breaks.
                    Object.Destroy(joint);
                    continue;
                }
                if (error.sqrMagnitude > 1e-12f && !own.isKinematic)
                {
                    t.position += error;
                    own.m_Sleeping = false;
                }
                if (configurable != null && configurable.RotationLocked && !own.isKinematic)
                {
                    t.rotation = toRotation * joint.m_LocalRotation;
                    own.m_AngularVelocity = to != null ? to.m_AngularVelocity : Vector3.zero;
                }
            }
        }

        static void SendCollisions(Dictionary<(Collider, Collider), Collision> now)
        {
            Dictionary<(Collider, Collider), Collision> before = s_Contacts;
            s_Contacts = now;
            foreach (var pair in now)
            {
                bool stay = before.ContainsKey(pair.Key);
                Deliver(pair.Key.Item1, pair.Key.Item2, pair.Value, stay ? (Func<MessageTable, Action<MonoBehaviour, Collision>>)(m => m.OnCollisionStay) : m => m.OnCollisionEnter);
            }
            foreach (var pair in before)
                if (!now.ContainsKey(pair.Key) && pair.Key.Item1.Live && pair.Key.Item2.Live)
                    Deliver(pair.Key.Item1, pair.Key.Item2, pair.Value, m => m.OnCollisionExit);
        }

        static void Deliver(Collider mine, Collider other, Collision forMine, Func<MessageTable, Action<MonoBehaviour, Collision>> pick)
        {
            Rigidbody myBody = mine.attachedRigidbody;
            ToBoth(mine, myBody, pick, forMine);
            var forOther = new Collision
            {
                m_Collider = mine,
                m_Rigidbody = myBody,
                m_RelativeVelocity = -forMine.m_RelativeVelocity,
                m_Contacts = Array.ConvertAll(forMine.m_Contacts, c => new ContactPoint { m_Point = c.m_Point, m_Normal = -c.m_Normal }),
            };
            ToBoth(other, other.attachedRigidbody, pick, forOther);
        }

        static void ToBoth(Collider c, Rigidbody body, Func<MessageTable, Action<MonoBehaviour, Collision>> pick, Collision collision)
        {
            Engine.SendToScripts(c.gameObject, pick, collision);
            if (body != null && body.gameObject != c.gameObject) Engine.SendToScripts(body.gameObject, pick, collision);
        }

        static void SendTriggers()
        {
            var now = new HashSet<(Collider, Collider)>();
            var movers = new List<Collider>();
            foreach (var body in s_Bodies.ToArray())
            {
                if (body.m_Destroyed || !body.gameObject.activeInHierarchy) continue;
                foreach (var c in body.GetComponentsInChildren<Collider>())
                    if (c.Live && c.attachedRigidbody == body) movers.Add(c);
            }
            foreach (var mover in movers)
            {
                Rigidbody moverBody = mover.attachedRigidbody;
                Bounds bounds = Shape.Of(mover).Bounds;
                List<(Collider, Vector3, float)> spheres = null;
                foreach (var other in Near(bounds))
                {
                    if (ReferenceEquals(other, mover) || !other.Live) continue;
                    // The mover meets a trigger, or (being a trigger) a collider that stands still.
                    Collider trigger;
                    if (other.isTrigger) trigger = other;
                    else if (mover.isTrigger && other.attachedRigidbody == null) trigger = mover;
                    else continue;
                    Collider entering = ReferenceEquals(trigger, mover) ? other : mover;
                    if (trigger.attachedRigidbody != null && trigger.attachedRigidbody == entering.attachedRigidbody) continue;
                    if (now.Contains((trigger, entering))) continue;
                    Shape s = Shape.Of(other);
                    if (!s.Bounds.Intersects(bounds)) continue;
                    if (spheres == null) { spheres = new List<(Collider, Vector3, float)>(); AddSpheres(mover, spheres); }
                    List<int> near = s.kind == Shape.Kind.Mesh ? s.Candidates(bounds) : null;
                    foreach (var (_, p, r) in spheres)
                        if (s.Distance(p, near) <= r) { now.Add((trigger, entering)); break; }
                }
            }
            HashSet<(Collider, Collider)> before = s_Triggers;
            s_Triggers = now;
            foreach (var pair in now)
                Tell(pair, before.Contains(pair) ? (Func<MessageTable, Action<MonoBehaviour, Collider>>)(m => m.OnTriggerStay) : m => m.OnTriggerEnter);
            foreach (var pair in before)
                if (!now.Contains(pair) && pair.Item1.Live && pair.Item2.Live) Tell(pair, m => m.OnTriggerExit);
        }

        static void Tell((Collider trigger, Collider other) pair, Func<MessageTable, Action<MonoBehaviour, Collider>> pick)
        {
            Send(pair.trigger, pair.other, pick);
            Send(pair.other, pair.trigger, pick);
        }

        static void Send(Collider to, Collider other, Func<MessageTable, Action<MonoBehaviour, Collider>> pick)
        {
            if (!to.Live) return;
            Engine.SendToScripts(to.gameObject, pick, other);
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) Engine.SendToScripts(body.gameObject, pick, other);
        }
    }
}
