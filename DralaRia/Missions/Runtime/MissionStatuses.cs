namespace DralaRia.Missions.Runtime
{
    /// <summary>Where a mission sits in its lifecycle.</summary>
    public enum MissionStatus
    {
        /// <summary>
        /// Statuses a mission moves through; Paused sits beside Active and Completed.
        /// </summary>
        NotStarted,
        Active,
        Completed,
        Paused,
    }

    /// <summary>
    /// The state of a quest marker above an NPC's head.
    /// </summary>
    public enum NpcMarker
    {
        /// <summary>
        /// None means the character shows no marker.
        /// </summary>
        None,
        NewMission,
        MissionStep,
        PausedMission,
    }
}
