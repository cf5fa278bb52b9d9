using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Applies the held skins to a spawned whole, then folds its static geometry into few meshes.
    /// </summary>
    public static class Batching
    {
        /// <summary>Folds a generated site into statically-batched meshes.</summary>
        public static void Combine(GameObject root)
        {
            // Skins are applied before combining; once combined, static batching fixes the meshes
            // in place.
            SurfaceSkins.Dress(root);
            using (LoadTimes.Scope scope = LoadTimes.Measure("StaticBatching"))
                StaticBatchingUtility.Combine(root);
        }
    }
}
