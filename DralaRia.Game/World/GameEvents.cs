using DralaRia.Core.Events;

namespace DralaRia.Game.World;

/// <summary>The player used their interact control on something.</summary>
public readonly struct InteractedEvent : IGameEvent
{
    public readonly string InteractableId;
    public readonly string Verb;
    /// <summary>
    /// Minus one when the interaction concerns no particular seat.
    /// </summary>
    public readonly int Seat;

    public InteractedEvent(string interactableId, string verb, int seat = -1)
    {
        InteractableId = interactableId;
        Verb = verb;
        Seat = seat;
    }
}

/// <summary>A place in the learning map was found for the first time.</summary>
public readonly struct LocationDiscoveredEvent : IGameEvent
{
    public readonly string LocationId;
    /// <summary>
    /// A text key for the place's name, not the name itself.
    /// </summary>
    public readonly string NameKey;
    public LocationDiscoveredEvent(string locationId, string nameKey)
    {
        LocationId = locationId;
        NameKey = nameKey;
    }
}

/// <summary>A permanent unlock was granted.</summary>
public readonly struct UnlockGrantedEvent : IGameEvent
{
    public readonly string UnlockId;
    public UnlockGrantedEvent(string unlockId) => UnlockId = unlockId;
}

/// <summary>A gift was given to a character.</summary>
public readonly struct GiftGivenEvent : IGameEvent
{
    public readonly string GiftId;
    /// <summary>
    /// The id of the character given the gift.
    /// </summary>
    public readonly string To;
    public GiftGivenEvent(string giftId, string to)
    {
        GiftId = giftId;
        To = to;
    }
}

/// <summary>The player asked the place's guide to lead them somewhere.</summary>
public readonly struct GuideRequestedEvent : IGameEvent
{
    public readonly string PlaceId;
    public GuideRequestedEvent(string placeId) => PlaceId = placeId;
}

/// <summary>A character's line asked the player for a report (the dialogue effect "report").</summary>
public readonly struct FeedbackRequestedEvent : IGameEvent
{
}
