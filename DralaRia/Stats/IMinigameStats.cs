using System;

namespace DralaRia.Stats
{
    /// <summary>
    /// What the adult dashboard reads, kept as a contract so the screen can be tested with
    /// MockMinigameStats and shipped with the counting system swapped underneath it.
    /// </summary>
    public interface IMinigameStats
    {
        MinigameStatsSnapshot Snapshot();
        /// <summary>
        /// Fires for any change that can alter the next snapshot; the dashboard should call
        /// Snapshot again on it.
        /// </summary>
        event Action Changed;
    }
}
