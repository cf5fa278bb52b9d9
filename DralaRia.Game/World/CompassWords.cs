using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The compass, in words: which way and roughly how far.
    /// </summary>
    public static class CompassWords
    {
        /// <summary>The text key (dir.*) for the compass bearing to a target.</summary>
        public static string DirectionKey(Vector3 from, Vector3 to)
        {
            var d = to - from;
            // Atan2(x, z) gives clockwise degrees from +z, in -180..180.
            float angle = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;        // 0 = towards world north (+z), east = +x
            // Each key covers 45 degrees; the double modulo maps negatives, e.g. -90 gives -2,
            // then 6, west.
            return Keys[((Mathf.RoundToInt(angle / 45f) % 8) + 8) % 8];
        }

        /// <summary>The horizontal distance, rounded to the nearest five metres.</summary>
        public static int RoundedMetres(Vector3 from, Vector3 to)
        {
            var d = to - from;
            d.y = 0f;
            // Never below 5, so a target close by still reads as 5 metres; 12 m rounds to 10, 13 m
            // to 15.
            return Mathf.Max(5, Mathf.RoundToInt(d.magnitude / 5f) * 5);
        }

        private static readonly string[] Keys =
        {
            "dir.north", "dir.northeast", "dir.east", "dir.southeast",
            "dir.south", "dir.southwest", "dir.west", "dir.northwest"
        };
    }
}
