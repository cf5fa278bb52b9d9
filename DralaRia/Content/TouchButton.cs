namespace DralaRia.Content
{
    /// <summary>The on-screen touch buttons.</summary>
    public enum TouchButton
    {
        /// <summary>
        /// Used as set members and dictionary keys for the laid-out buttons.
        /// </summary>
        Jump, Use, Grab, Gadget, Menu, Map, Back, ZoomIn, ZoomOut, Crouch,
    }
}
