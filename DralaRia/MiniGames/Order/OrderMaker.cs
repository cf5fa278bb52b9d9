using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Order;

/// <summary>One Puzzle: items to put in order, with its prompt and
/// explanation.</summary>
public sealed class OrderPuzzle
{
    /// <summary>
    /// Items, PromptArgs and WhyArgs start empty rather than null; Values starts null.
    /// </summary>
    public OrderPuzzle() { }

    /// <summary>The question's key.</summary>
    public string PromptKey { get; set; }
    public string[] PromptArgs { get; set; } = Array.Empty<string>();

    /// <summary>The items to put in an order.</summary>
    public List<string> Items { get; set; } = new List<string>();

    /// <summary>The values the items are ordered by.</summary>
    public List<string> Values { get; set; }
    /// <summary>The key those values are shown under.</summary>
    public string ValueKey { get; set; }

    /// <summary>The explanation shown when the order is missed.</summary>
    public string WhyKey { get; set; }

    /// <summary>The clock this one is put on, in seconds.</summary>
    public double TimeLimit { get; set; }

    public bool Strip { get; set; }

    /// <summary>What WhyKey takes as its arguments.</summary>
    public string[] WhyArgs { get; set; } = Array.Empty<string>();
}

public abstract class OrderMaker
{
    /// <summary>The number of levels.</summary>
    public abstract int Levels { get; }

    /// <summary>A Puzzle at the given level.</summary>
    public abstract OrderPuzzle Make(int level, Random random);
}
