using System.Collections.Generic;
using System.Linq;

namespace DralaRia.MiniGames.Spell;

/// <summary>
/// One word to spell: the answer, the tray of letters to pick from, whether the letters
/// go in order, and how many misses the word allows.
/// </summary>
public sealed class SpellRound
{
    /// <summary>
    /// Marks that may sit inside an answer but are not letters and are not counted as such.
    /// </summary>
    public const string Signs = "'’-·";

    public string Prompt { get; set; }
    public string Show { get; set; }
    public string Stripes { get; set; }
    public string Answer { get; set; }
    public char[] Tray { get; set; }
    public List<string> Colors { get; set; } = new();
    /// <summary>
    /// Letters counts only char.IsLetter, so the signs are skipped when letters are placed in
    /// order.
    /// </summary>
    public bool Ordered { get; set; }               // false: holes are filled in any order

    /// <summary>The answer without its joining marks, in the order they are written.</summary>
    public string Letters => new(Answer.Where(char.IsLetter).ToArray());

    /// <summary>
    /// Misses allowed per word; reaching this many ends the word as wrong.
    /// </summary>
    public int Lives { get; set; }

    /// <summary>The explanation key shown after a wrong answer; none when empty.</summary>
    public string? Why { get; set; }
}
