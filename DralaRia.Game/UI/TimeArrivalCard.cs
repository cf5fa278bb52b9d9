/*
 * Keeps one trip card on screen for a set time: Show stores the trip, its pairs and words and sets
 * Until, and IsShowing compares the clock against Until.
 */
using DralaRia.Content;

namespace DralaRia.Game.UI;

public sealed class TimeArrivalCard
{
    public TimeTrip Trip { get; private set; }
    public string[] Pairs { get; private set; }
    public string[] Words { get; private set; }
    public float ShownAt { get; private set; }
    public float Until { get; private set; }

    public bool IsShowing(float now) => Trip != null && now < Until;

    public void Show(TimeTrip trip, string[] words, float now, float seconds)
    {
        Trip = trip;
        Pairs = trip.Pairs();
        Words = words;
        ShownAt = now;
        Until = now + seconds;
    }

    /// <summary>
    /// Zeroing Until ends showing for any non-negative clock, while Trip stays set.
    /// </summary>
    public void Hide() { Until = 0f; }
}
