using UnityEngine;

namespace DralaRia.Game.PhysicsTools
{
    /// <summary>
    /// The few physics accessors that were renamed between Unity versions. Everything that positions or
    /// pushes a rigidbody goes through here. The linear replacements are backwards-compatible; the
    /// damping and material ones are NOT, so those used the old names and would not build on Unity 6.
    /// </summary>
    public static class PhysicsCompat
    {
        /// <summary>Formerly Rigidbody.velocity.</summary>
        public static Vector3 GetVelocity(this Rigidbody body) => body.linearVelocity;

        /// <summary>Formerly Rigidbody.velocity. Kept so existing writes still compile unchanged.</summary>
        public static void SetVelocity(this Rigidbody body, Vector3 velocity) => body.linearVelocity = velocity;

        /// <summary>Formerly Rigidbody.drag and Rigidbody.angularDrag.</summary>
        public static void SetDamping(this Rigidbody body, float linear, float angular)
        {
            body.linearDamping = linear;
            body.angularDamping = angular;
        }

        /// <summary>Formerly PhysicMaterial plus Collider.material.
        /// Second argument was the surface bounciness — kept so existing call sites compile unchanged.
        /// The two flags add the CombineMode.Minimum / CombineMode.Maximum behaviour the old material had:
        /// when the other collider's combine mode is higher it takes over, which made a member sticky on
        /// anything else. Decorations follow it but must keep sliding.</summary>
        public static void SetSurface(this Collider collider, float friction, float bounciness,
            bool minimumFriction = false, bool maximumBounce = false)
        {
            // Each call makes a new material for this one collider, so colliders never share a
            // surface.
            var material = new PhysicsMaterial(collider.name + "_Surface");
            // Minimum wins over any other collider's mode, so this collider keeps its low friction
            // against anything.
            material.frictionCombine = minimumFriction ? PhysicsMaterialCombine.Minimum : PhysicsMaterialCombine.Average;
            // Maximum wins over Average, so the bounce stays at the highest value of the pair.
            material.bounceCombine = maximumBounce ? PhysicsMaterialCombine.Maximum : PhysicsMaterialCombine.Average;
            material.dynamicFriction = friction;
            material.staticFriction = friction;
            material.bounciness = bounciness;
            // Assigned as the shared material so no per-collider copy is made of it.
            collider.sharedMaterial = material;
        }
    }
}
