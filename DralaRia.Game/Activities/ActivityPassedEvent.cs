/*
 * Carries an immutable record that the player in one seat finished one activity, along with a
 * mission signal string, as a game event.
 */
namespace DralaRia.Game.Activities
{
    /// <summary>A player finished an activity.</summary>
    public readonly struct ActivityPassedEvent : DralaRia.Core.Events.IGameEvent
    {
        public readonly int Seat;
        public readonly string ActivityId;
        public readonly string MissionSignal;
        public ActivityPassedEvent(int seat, string activityId, string missionSignal)
        { Seat = seat; ActivityId = activityId; MissionSignal = missionSignal; }
    }
}
