namespace DralaRia.Core.Events
{
    /// <summary>
    /// Marker for everything that travels on the event bus. Events are small readonly structs.
    /// </summary>
    public interface IGameEvent
    {
    }
}
