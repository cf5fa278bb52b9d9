namespace DralaRia.Content
{
    /// <summary>The kinds of road in the town.</summary>
    public enum RoadKind
    {
        /// <summary>
        /// The kinds are stored by name or number elsewhere, so new ones go at the end.
        /// </summary>
        InnerRing,
        OuterRing,
        Link
    }
}
