namespace DralaRia.Progression.Garden
{
    /// <summary>Outcome of asking for a seed.</summary>
    public enum PlantResult
    {
        /// <summary>The seed is paid for and the plot is growing.</summary>
        Planted,

        /// <summary>No mission has been completed yet.</summary>
        NeedMission,

        /// <summary>A plant is already in the ground; a new seed has nowhere to go.</summary>
        Busy
    }
}
