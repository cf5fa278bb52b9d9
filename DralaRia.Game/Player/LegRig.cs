using UnityEngine;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// The joints of one leg of a character.
    /// </summary>
    public readonly struct LegRig
    {
        /// <summary>
        /// Joints run from the hip down to the ankle.
        /// </summary>
        public readonly Transform Hip;
        public readonly Transform Knee;
        public readonly Transform Ankle;

        /// <summary>
        /// The struct is read-only, so the joints are fixed once built.
        /// </summary>
        public LegRig(Transform hip, Transform knee, Transform ankle)
        {
            Hip = hip;
            Knee = knee;
            Ankle = ankle;
        }
    }
}
