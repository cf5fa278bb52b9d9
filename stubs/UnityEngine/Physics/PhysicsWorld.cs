// Stand-in for the Unity engine: the physics world (first cut: registry only).
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandIn
{
    internal static class PhysicsWorld
    {
        static readonly List<Collider> s_Colliders = new List<Collider>();
        static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static readonly List<Joint> s_Joints = new List<Joint>();

        internal static void Add(Collider c) => s_Colliders.Add(c);
        internal static void Remove(Collider c) => s_Colliders.Remove(c);
        internal static void Add(Rigidbody b) => s_Bodies.Add(b);
        internal static void Remove(Rigidbody b) => s_Bodies.Remove(b);
        internal static void Add(Joint j) => s_Joints.Add(j);
        internal static void Remove(Joint j) => s_Joints.Remove(j);
        internal static void TransformMoved(Transform t) { }
        internal static void IgnoreCollision(Collider a, Collider b, bool ignore) { }

        internal static void Step(float dt) { }

        internal static bool Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction qti, out RaycastHit hit)
        {
            hit = default;
            return false;
        }

        internal static List<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction qti) =>
            new List<RaycastHit>();

        internal static List<Collider> Overlap(Query q, int mask, QueryTriggerInteraction qti, int limit = int.MaxValue) => new List<Collider>();
    }

    internal sealed class Query
    {
        internal static Query Sphere(Vector3 c, float r) => new Query();
        internal static Query Capsule(Vector3 a, Vector3 b, float r) => new Query();
        internal static Query Box(Vector3 c, Vector3 half, Quaternion q) => new Query();
    }

    internal sealed class Shape
    {
        internal static Shape Of(Collider c) => new Shape();
        internal static void Changed(Collider c) { }
        internal Bounds Bounds => new Bounds();
        internal Vector3 Closest(Vector3 p, out Vector3 normal) { normal = Vector3.up; return p; }
    }
}
