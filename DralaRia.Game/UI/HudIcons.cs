using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.UI;

/// <summary>
/// Real images behind the menus' words: one wordless picture per prompt, loaded from
/// <c>Assets/Resources/ZenvovanIcons</c> and cached. A prompt key that matches none of the
/// known prefixes gets the sparkle.
/// </summary>
public static class HudIcons
{
    public const string Default = "star";

    private const string Folder = "ZenvovanIcons/";

    public static Texture2D Get(string id)
    {
        // An empty id returns null without touching the cache, which could not store a null key.
        if (string.IsNullOrEmpty(id)) { return null; }
        // A failed load caches null as well, so a missing picture is looked up only once per id.
        if (!Cache.TryGetValue(id, out var texture))
        {
            texture = Resources.Load<Texture2D>(Folder + id);
            Cache[id] = texture;
        }
        return texture;
    }

    /// <summary>The picture for whatever the player is looking at: a prompt key names what act it asks of them.</summary>
    public static string ForPrompt(string key)
    {
        if (string.IsNullOrEmpty(key)) { return null; }
        // The first match wins, so a longer prefix must stay above any shorter one it starts with,
        // as prompt.garden_harvest sits above prompt.garden. The comparison is ordinal, so the
        // culture never changes a match.
        foreach (var (prefix, icon) in Prompts) { if (key.StartsWith(prefix, StringComparison.Ordinal)) { return icon; } }
        // Unmatched keys get "sparkle", not Default.
        return "sparkle";
    }

    private static readonly Dictionary<string, Texture2D> Cache = new();

    /// <summary>
    /// "prompt.ride." and "prompt.ride_" differ only in the separator and lead to different
    /// pictures.
    /// </summary>
    private static readonly (string prefix, string icon)[] Prompts =
    {
        ("prompt.talk", "talk"),
        ("prompt.job", "coin"),
        ("prompt.pet", "paw"),
        ("prompt.fish", "fish"),
        ("prompt.photo", "camera"),
        ("prompt.telescope", "moon"),
        ("prompt.sleep", "moon"),
        ("prompt.garden_harvest", "coin"),
        ("prompt.garden_water", "rain"),
        ("prompt.garden", "sparkle"),
        ("prompt.boat", "car"),
        ("prompt.booth", "shirt"),
        ("prompt.button", "button"),
        ("prompt.car_locked", "lock"),
        ("prompt.car_unlock", "key"),
        ("prompt.locked_door", "lock"),
        ("prompt.activity_locked", "lock"),
        ("prompt.ring_bell", "bell"),
        ("prompt.seat_leave", "exit"),
        ("prompt.leave_building", "exit"),
        ("prompt.enter_building", "door"),
        ("prompt.cargo", "door"),
        ("prompt.time", "clock"),
        ("prompt.activity", "puzzle"),
        ("prompt.play_activity", "puzzle"),
        ("prompt.drive", "car"),
        ("prompt.fly", "heli"),
        ("prompt.generator", "gear"),
        ("prompt.brain", "gear"),
        ("prompt.concert", "music"),
        ("prompt.read_clue", "info"),
        ("prompt.ride.", "car"),
        ("prompt.ride_", "paw"),
        ("prompt.rocket", "star"),
        ("prompt.grab", "hand"),
        ("prompt.drag", "hand"),
        ("prompt.holding", "hand"),
    };
}
