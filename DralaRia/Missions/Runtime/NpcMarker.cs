namespace DralaRia.Missions.Runtime
{
    /// <summary>
    /// What stands above an NPC's head: a mark for
    /// a mission on offer, another for the one in hand.
    ///
    /// <para>
    /// Computed by asking the tracker, not stored — an NPC never has to
    /// be told that a mission happened to be looking at him.
    /// </para>
    /// </summary>
    public enum NpcMarker
    {
        /// <summary>Nothing to say.</summary>
        None,
        /// <summary>The mission in hand concerns this boy — he is to be
        /// spoken to.</summary>
        MissionStep,
        /// <summary>There is a mission on offer here.</summary>
        NewMission,
        /// <summary>Something was set aside here and can be taken up again.</summary>
        PausedMission,
    }
}
