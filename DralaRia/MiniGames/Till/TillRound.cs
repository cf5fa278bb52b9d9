using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Till;

/// <summary>
/// One till round: what is owed, what is paid, the target to make and the drawer to make it from.
/// </summary>
public sealed class TillRound
{
    /// <summary>Whether there is change to give.</summary>
    public bool Change;
    /// <summary>What is owed.</summary>
    public int Price;
    public int Paid;
    public int Target;
    /// <summary>How many ways there are to make the target.</summary>
    public int Places;
    /// <summary>Whether the hand of fewest coins is the one wanted.</summary>
    public bool Fewest;
    public List<int> Drawer = new();
}
