using DralaRia.Learning;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Code;

/// <summary>One guess and the marks it got.</summary>
public sealed class CodeTry
{
    public int[] Digits { get; set; } = null!;
    public int InPlace { get; set; }
    public int Elsewhere { get; set; }
    /// <summary>
    /// Set by code outside this file.
    /// </summary>
    public int[] Marks { get; set; } = null!;
}
