/*
 * Readonly structs the mission tracker publishes on its event bus for each mission change: start,
 * objective progress, completion, pause, resume and stored items. They carry only ids and counts,
 * so listeners ask the tracker for the rest.
 */
using DralaRia.Core.Events;

namespace DralaRia.Missions.Runtime
{
    public readonly struct MissionStartedEvent : IGameEvent
    {
        public readonly string MissionId;
        public MissionStartedEvent(string missionId) { MissionId = missionId; }
    }

    public readonly struct ObjectiveProgressedEvent : IGameEvent
    {
        public readonly string MissionId;
        public readonly string ObjectiveId;
        public readonly int Progress;
        public readonly int Required;

        public ObjectiveProgressedEvent(
            string missionId,
            string objectiveId,
            int progress,
            int required)
        {
            MissionId = missionId;
            ObjectiveId = objectiveId;
            Progress = progress;
            Required = required;
        }

        /// <summary>
        /// Signal clamps Progress to Required before publishing; with Required 3, progress 2 and a
        /// signal of 5, Progress is 3 and this is true.
        /// </summary>
        public bool IsComplete => Progress >= Required;
    }

    public readonly struct MissionCompletedEvent : IGameEvent
    {
        public readonly string MissionId;
        /// <summary>
        /// Copied from the definition's RewardId, so it is null when the mission names no reward.
        /// </summary>
        public readonly string RewardId;

        public MissionCompletedEvent(string missionId, string rewardId)
        {
            MissionId = missionId;
            RewardId = rewardId;
        }
    }

    /// <summary>A mission has been set aside.</summary>
    public readonly struct MissionPausedEvent : IGameEvent
    {
        public readonly string MissionId;
        public MissionPausedEvent(string missionId) { MissionId = missionId; }
    }

    /// <summary>A paused mission has been taken up again.</summary>
    public readonly struct MissionResumedEvent : IGameEvent
    {
        public readonly string MissionId;
        public MissionResumedEvent(string missionId) { MissionId = missionId; }
    }

    /// <summary>The items stored for a mission have changed.</summary>
    public readonly struct MissionItemsStoredEvent : IGameEvent
    {
        /// <summary>
        /// Published both when an item is stored and when stored ones are taken back, so the count
        /// may have fallen.
        /// </summary>
        public readonly string MissionId;
        public MissionItemsStoredEvent(string missionId) { MissionId = missionId; }
    }
}
