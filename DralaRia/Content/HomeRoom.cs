namespace DralaRia.Content
{
    /// <summary>
    /// The start room's size: half its width and depth, and its height.
    /// </summary>
    public static class HomeRoom
    {
        /// <summary>
        /// In world units; the room spans 16 by 12 and is 4.2 high.
        /// </summary>
        public const float HalfWidth = 8f, HalfDepth = 6f, Height = 4.2f;
    }
}
