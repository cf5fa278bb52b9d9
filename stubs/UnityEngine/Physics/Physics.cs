// Stand-in for the Unity engine: the Physics queries, answered by PhysicsWorld against the
// colliders' shapes (boxes, spheres, capsules and triangle meshes).
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = -5;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>Shapes are read from the transforms at each query, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        /// <summary>Mesh shapes are built on first use; baking ahead has nothing to do (and is safe from any thread).</summary>
        public static void BakeMesh(int meshID, bool convex) { }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) =>
            PhysicsWorld.IgnoreCollision(collider1, collider2, ignore);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        /// <summary>
        /// The hits come back sorted nearest first, which Unity does not promise for RaycastAll,
        /// whose result order is undefined.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        /// <summary>
        /// Since the list is sorted, a results array that is too short keeps the nearest hits, and
        /// its entries past the returned count are left as they were; Unity gives no such ordering.
        /// </summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(PhysicsWorld.CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(PhysicsWorld.CastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            return PhysicsWorld.Cast(start, 0f, d, d.magnitude, layerMask, queryTriggerInteraction, out _);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Overlap(Query.Sphere(position, radius), layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(PhysicsWorld.Overlap(Query.Sphere(position, radius), layerMask, queryTriggerInteraction), results);

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(PhysicsWorld.Overlap(Query.Capsule(point0, point1, radius), layerMask, queryTriggerInteraction), results);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Overlap(Query.Box(center, halfExtents, orientation), layerMask, queryTriggerInteraction).ToArray();

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Overlap(Query.Box(center, halfExtents, orientation), layermask, queryTriggerInteraction, 1).Count > 0;

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layermask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Overlap(Query.Capsule(start, end, radius), layermask, queryTriggerInteraction, 1).Count > 0;

        static int Fill<T>(List<T> found, T[] results)
        {
            int n = System.Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }
    }
}
