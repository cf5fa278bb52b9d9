using System;

namespace DralaRia.Content
{
    /// <summary>
    /// How big menu text is drawn. The size follows the window's height, and the text shrinks further on a
    /// narrow window so that the rows do not run off the sides.
    /// </summary>
    public static class UiScale
    {
        public const float ReferenceHeight = 1080f;
        /// <summary>Narrowest width the HUD layout fits on; narrower windows shrink instead of clipping.</summary>
        public const float HudMinWidth = 820f;
        /// <summary>Narrowest width the intro/title row fits on.</summary>
        public const float IntroMinWidth = 760f;
        /// <summary>Reference height for touch decal sizes.</summary>
        public const float TouchReferenceHeight = 900f;

        /// <summary>
        /// Smaller of height/referenceHeight and width/minWidth. At 1920x1080 with min 820 it is 1;
        /// at 700x1080 it is about 0.85. A minWidth of zero or less scales by height only.
        /// </summary>
        public static float Of(float width, float height, float minWidth, float referenceHeight = ReferenceHeight)
        {
            float byHeight = Math.Max(1f, height) / referenceHeight;
            if (minWidth <= 0f) return byHeight;
            return Math.Min(byHeight, Math.Max(1f, width) / minWidth);
        }
    }
}
