using System;

namespace DralaRia.Content
{
    /// <summary>The province's map arithmetic, with no engine types in it.</summary>
    public static class MapMath
    {
        /// <summary>The closest the cursor can be zoomed in.</summary>
        public const float MinSpan = 60f;

        /// <summary>The radius of the circle the minimap is drawn in.</summary>
        public const float MinimapRadius = 110f;

        /// <summary>One map tile's texture.</summary>
        public const int TilePixels = 512;

        /// <summary>How many detail levels there are.</summary>
        public const int MaxDetailLevel = 4;

        /// <summary>Gets a bearing kept between 0 and 360, since a bearing may be negative.</summary>
        public static float Normalise(float bearing)
        {
            // C# % keeps the sign: −30 % 360 = −30, shifted to 330. 720 becomes 0.
            float value = bearing % 360f;
            return value < 0f ? value + 360f : value;
        }

        /// <summary>
        /// Gets where a bearing sits on the dial, relative to the camera's yaw. At a camera yaw of 0
        /// the dial angle is the bearing itself.
        /// </summary>
        public static float DialAngle(float bearing, float cameraYaw) => Normalise(bearing - cameraYaw);

        /// <summary>Gets one of 8 bearings, 45° apart, a place's bearing falls on; N is 0, E is 2.</summary>
        public static int EighthOf(float bearing) => (int)Math.Round(Normalise(bearing) / 45f) % 8;

        /// <summary>Gets a point on the minimap turned by the camera's yaw into world directions.</summary>
        public static (float East, float North) MinimapToWorld(float x, float y, float cameraYaw)
        {
            // A rotation by the yaw; at yaw 0 the minimap x and y are east and north unchanged.
            float radians = cameraYaw * (float)Math.PI / 180f;
            float s = (float)Math.Sin(radians);
            float c = (float)Math.Cos(radians);
            // At yaw 90 the point (x, y) maps to (y, −x).
            return (x * c + y * s, -x * s + y * c);
        }

        /// <summary>Gets a world direction turned by the camera's yaw onto the minimap; the inverse of <see cref="MinimapToWorld"/>.</summary>
        public static (float X, float Y) WorldToMinimap(float east, float north, float cameraYaw)
        {
            float radians = cameraYaw * (float)Math.PI / 180f;
            float s = (float)Math.Sin(radians);
            float c = (float)Math.Cos(radians);
            // The transpose of the rotation above: at yaw 90, (e, n) maps to (−n, e), which undoes
            // (y, −x) back to (x, y).
            return (east * c - north * s, east * s + north * c);
        }

        /// <summary>
        /// Pulls a position outside a circle back onto its rim, keeping its direction. Returns whether
        /// the position was moved.
        /// </summary>
        public static bool ClampToCircle(ref float x, ref float y, float radius)
        {
            float distance = (float)Math.Sqrt(x * x + y * y);
            // The distance > 0 test guards the division below. A point already inside or on the
            // rim is left alone.
            if (distance <= radius || distance <= 0f) return false;
            // Scaling both axes by the same factor keeps the direction: (300, 400) with radius 100
            // becomes (60, 80).
            x *= radius / distance;
            y *= radius / distance;
            return true;
        }

        /// <summary>Gets the span the cursor shows after a number of zoom steps, held between the closest zoom and the sheet's span.</summary>
        public static float Zoom(float span, float steps, float sheetSpan)
        {
            // Each step multiplies by 0.6, so span 200 after 2 steps is 72. Negative steps zoom
            // out.
            float zoomed = span * (float)Math.Pow(0.6, steps);
            // sheetSpan is lifted to MinSpan first so the upper bound never falls below the lower
            // one.
            return Math.Max(MinSpan, Math.Min(Math.Max(MinSpan, sheetSpan), zoomed));
        }

        /// <summary>
        /// Gets where a cursor's centre goes so its view stays on the world: held in past the edge, or
        /// in the middle of the world when the view is wider than that.
        /// </summary>
        public static float ClampCentre(float centre, float min, float size, float view)
        {
            // When the view is wider than the world, the view is centred on the world.
            if (view >= size) return min + size / 2f;
            // Otherwise the centre stays half a view inside each edge: min 0, size 500, view 100
            // clamps the centre to 50..450.
            return Math.Max(min + view / 2f, Math.Min(min + size - view / 2f, centre));
        }

        /// <summary>Gets the span one tile of a detail level covers; each level halves the one before.</summary>
        public static float TileSpan(int level) => TilePixels / (1 << Math.Max(1, Math.Min(MaxDetailLevel, level)));

        /// <summary>
        /// Gets which detail level a view should be drawn from; 0 is the whole sheet and levels 1-4 are
        /// tiles of it. The sheet is used while it is sharp enough, otherwise the first level whose tiles
        /// are fine enough.
        /// </summary>
        public static int DetailLevel(float metresPerScreenPixel, float sheetMetresPerPixel)
        {
            // The whole sheet is used until the screen is 25% finer than the sheet's own pixels.
            if (metresPerScreenPixel >= sheetMetresPerPixel * 0.75f) return 0;
            for (int level = 1; level <= MaxDetailLevel; level++)
                if (TileSpan(level) / (float)TilePixels <= metresPerScreenPixel * 1.5f) return level;
            return MaxDetailLevel;
        }

        /// <summary>Gets the indices of the first and last tiles that meet a span.</summary>
        public static (int First, int Last) TileRange(float min, float max, float tileSpan)
        {
            // Floor, not a cast, so negative coordinates round down: −10 with 128 m tiles is tile
            // −1.
            int first = (int)Math.Floor(min / tileSpan);
            int last = (int)Math.Floor(max / tileSpan);
            // Last is kept at least First, so a reversed span still yields one tile.
            return (first, Math.Max(first, last));
        }

        /// <summary>The distance a place is from the centre of the map, in metres.</summary>
        public static float Distance(float east, float north) => (float)Math.Sqrt(east * east + north * north);

        /// <summary>
        /// Gets a distance as the dial reads it: in steps of 5 metres under 100 metres, of 10 under
        /// 1000 metres and of 50 beyond.
        /// </summary>
        public static int RoundedDistance(float metres)
        {
            // Math.Round rounds halves to even: 12.5 m gives 2.5, rounded to 2, so the dial reads
            // 10.
            if (metres < 100f) return (int)Math.Round(metres / 5f) * 5;
            if (metres < 1000f) return (int)Math.Round(metres / 10f) * 10;
            return (int)Math.Round(metres / 50f) * 50;
        }

        /// <summary>
        /// Gets how far a held arrow moves the cursor in a second as a fraction of what it covers: slow
        /// at first and steadily faster as the key stays down, up to all of it after a second.
        /// </summary>
        public static float CursorSpeed(float heldSeconds) => 0.35f + 0.65f * Math.Max(0f, Math.Min(1f, heldSeconds));

        /// <summary>
        /// Gets a view's centre moved just enough to keep the cursor within <paramref name="halfView"/>
        /// less <paramref name="margin"/> of it; while the cursor stays inside, the centre stays put.
        /// </summary>
        public static float FollowCursor(float centre, float cursor, float halfView, float margin)
        {
            // A margin larger than the half view gives zero reach, so the centre tracks the cursor
            // exactly.
            float reach = Math.Max(0f, halfView - margin);
            // The centre moves only by the overshoot, which leaves the cursor right on the reach
            // edge.
            if (cursor > centre + reach) return cursor - reach;
            if (cursor < centre - reach) return cursor + reach;
            return centre;
        }
    }
}
