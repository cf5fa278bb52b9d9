using DralaRia.Content;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The box the campus is built in: out to the world's walls on every side, from the sea floor
    /// up to the ground the buildings and the parked cars stand on.
    /// </summary>
    public static class CampusFrame
    {
        /// <summary>Half the mainland's width, as the island layout has it unless its file says otherwise.</summary>
        private static readonly float Half = new IslandLayout().WorldHalf;

        /// <summary>The top corner. Its height is the ground level, so a point below it lies under the
        /// ground or the water.</summary>
        public static readonly Vector3 Max = new Vector3(Half, 0f, Half);
    }
}
