using System.Collections.Generic;
using DralaRia.Game.Sounds;
using UnityEngine;

namespace DralaRia.Game.UI;

/// <summary>
/// One-shot 2D sounds played from the shared sound library. The same sound asked for again
/// within its guard time is skipped, so a repeated trigger does not stack.
/// </summary>
public static class ArtSound
{
    public static DralaRia.Game.Sounds.SoundLibrary Library;

    public static void Play(string id, float volume = 1f, float pitch = 1f, float guard = 0.06f)
    {
        // With no library loaded, nothing is played and no time is recorded.
        if (Library == null) { return; }
        // Debounced per id on unscaled time, so it holds while the game is paused too.
        var now = Time.unscaledTime;
        // The time is stored even when the library lacks the id, so a missing sound is debounced
        // the same way.
        if (Last.TryGetValue(id, out var at) && now - at < guard) { return; }
        Last[id] = now;
        if (Library.Has(id)) { Library.Play2D(id, volume, pitch); }
    }

    /// <summary>
    /// Holds one entry per distinct id ever played and is never cleared.
    /// </summary>
    private static readonly Dictionary<string, float> Last = new();
}
