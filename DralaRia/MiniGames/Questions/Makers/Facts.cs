using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>Helpers for the pictures and clocks of the makers in this folder.</summary>
internal static class Facts
{
    /// <summary>One line of picture text, from its key and arguments.</summary>
    public static Picture Line(string key, params string?[] args) => Picture.TextOf(key, args);

    /// <summary>The picture that holds every line an item has.</summary>
    public static Picture Of(List<Picture> lines) => Picture.LinesOf(lines.ToArray());

    /// <summary>No time limit before level 'from'; from there 'top', shortening by 'drop' for each further level, but never below 8.</summary>
    public static double Clock(int level, int from, double top, double drop) => level < from ? 0 : Math.Max(8, top - drop * (level - from));
}
