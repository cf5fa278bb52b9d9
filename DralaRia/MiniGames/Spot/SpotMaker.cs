using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Questions.Makers;

namespace DralaRia.MiniGames.Spot;

/// <summary>One object a round hides somewhere: the cell it sits in, the name the sentence speaks for it, and the line that explains where it sits.</summary>
public sealed class SpotTarget
{
    /// <summary>The square it sits in, counted from the top left, row by row.</summary>
    public int Cell;
    /// <summary>What the sentence calls it.</summary>
    public string Name = null!;
    /// <summary>The arguments of its name.</summary>
    public string[] Args = null!;
    /// <summary>The key of the line that says where it sits.</summary>
    public string? WhyKey;
    /// <summary>The arguments of that line: its column, its row and its name.</summary>
    public string[] WhyArgs = Array.Empty<string>();
}

/// <summary>One round of a spotting game: a board of cells with labelled columns and rows, and the objects hidden in it.</summary>
public sealed class SpotRound
{
    /// <summary>How many squares across the board.</summary>
    public int Columns;
    public int Rows = 1;
    public int Cells => Columns * Rows;
    /// <summary>Every object the round hides, one cell each. No cell holds two.</summary>
    public readonly List<SpotTarget> Targets = new();
    /// <summary>The key of the question the round asks.</summary>
    public string PromptKey = null!;
    /// <summary>What the board's headings are read off as, one after the other, A, B, C.</summary>
    public string[] ColumnLabels = Array.Empty<string>();
    public string[] RowLabels = Array.Empty<string>();
    public bool Line;
    /// <summary>The square the cursor starts on, minus one when none is set.</summary>
    public int Start = -1;
}

/// <summary>Turns a level into a <see cref="SpotRound"/> by drawing its numbers. <see cref="Levels"/> says how many levels the maker has.</summary>
public abstract class SpotMaker
{
    public abstract int Levels { get; }
    public abstract SpotRound Make(int level, Random random);

    /// <summary><paramref name="count"/> distinct values below <paramref name="below"/> for which <paramref name="allowed"/> is true, in random order.</summary>
    protected static List<int> Pick(Random random, int below, int count, Func<int, bool> allowed)
    {
        // This is a Fisher-Yates shuffle of the allowed values; fewer than count of them gives a
        // shorter list.
        var pool = Enumerable.Range(0, below).Where(allowed).ToList();
        for (int i = pool.Count - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            (pool[i], pool[j]) = (pool[j], pool[i]);
        }
        return pool.Take(count).ToList();
    }
}

/// <summary>
/// Hides treasure in a square board that grows with the level, from 4 by 4 up to 10 by 10, with more holes on the bigger boards. Each hole is named by its place on the board.
/// </summary>
public sealed class TreasureSpotMaker : SpotMaker
{
    public override int Levels => Sides.Length;

    public override SpotRound Make(int level, Random random)
    {
        level = Math.Max(1, Math.Min(Levels, level));
        int side = Sides[level - 1];
        var round = new SpotRound
        {
            Columns = side, Rows = side,
            PromptKey = "spot.treasure.ask",
            ColumnLabels = Enumerable.Range(0, side).Select(i => ((char)('A' + i)).ToString()).ToArray(),
            RowLabels = Enumerable.Range(1, side).Select(i => i.ToString()).ToArray(),
        };
        // A new hole shares neither a column nor a row with the hole put down before it.
        var holes = new List<int>();
        // Every cell in random order, so holes are taken as they come until there are enough.
        foreach (int cell in Pick(random, side * side, side * side, c => true))
        {
            if (holes.Count == Digs[level - 1]) break;
            // Each hole is checked only against the one before it, so holes further apart can
            // still share a row or column.
            if (holes.Count == 0 || (cell % side != holes[holes.Count - 1] % side && cell / side != holes[holes.Count - 1] / side))
                holes.Add(cell);
        }
        foreach (int cell in holes)
        {
            // Every hole is spoken as its place on the board.
            string name = CoordinatesMaker.Name(cell, side);
            round.Targets.Add(new SpotTarget { Cell = cell, Name = name,
                WhyKey = "q.why.spot.cell",
                WhyArgs = new[] { round.ColumnLabels[cell % side], round.RowLabels[cell / side], name } });
        }
        return round;
    }

    // Per level: the side of the board, and how many holes are hidden in it.
    private static readonly int[] Sides = { 4, 5, 6, 7, 8, 9, 10 };
    /// <summary>
    /// Digs must stay lined up with Sides, and no longer, since the level is clamped to the count
    /// of Sides.
    /// </summary>
    private static readonly int[] Digs = { 2, 2, 3, 3, 4, 4, 5 };
}
