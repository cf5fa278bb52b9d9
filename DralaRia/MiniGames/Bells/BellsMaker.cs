using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Bells;

/// <summary>One row to put in order: the notes as the child sees them after the shuffle. The
/// row is shuffled again while it still stands in order — a row that started in order would
/// teach nothing.</summary>
public sealed class BellsRound
{
    public List<int> Notes = new();
}

/// <summary>
/// Rows of bells to order, one level at a time. <list type="bullet">
/// <item>1–2 — three bells.</item>
/// <item>3–4 — four; 5–6 — five; 7 — six; 8 — seven.</item>
/// </list>
/// </summary>
public sealed class BellsMaker
{
    static readonly int[] Count = { 3, 3, 4, 4, 5, 5, 6, 7 };
    /// <summary>The least the notes may be apart.</summary>
    static readonly int[] Closest = { 4, 3, 3, 2, 2, 2, 1, 1 };
    /// <summary>The most the notes may be apart.</summary>
    static readonly int[] Widest = { 5, 4, 4, 3, 2, 2, 2, 1 };

    public int Levels => Count.Length;

    public BellsRound Make(int level, Random random)
    {
        // Out-of-range levels are clamped to 1–8.
        level = Math.Max(1, Math.Min(Levels, level));
        var row = level - 1;
        var round = new BellsRound();

        var note = 57 + random.Next(8);
        var notes = new List<int>();
        for (var i = 0; i < Count[row]; i++)
        {
            notes.Add(note);
            // Each note is Closest to Widest above the last, so the row is strictly rising and has
            // no repeated notes.
            note += Closest[row] + random.Next(Widest[row] - Closest[row] + 1);
        }
        // The shuffle is redone until the row is out of order; since notes are distinct and there
        // are at least three, some order always differs.
        do
        {
            round.Notes = new List<int>(notes);
            for (var i = round.Notes.Count - 1; i > 0; i--)
            {
                // Fisher–Yates: each swap partner is drawn from positions up to i, giving every
                // order the same chance.
                var j = random.Next(i + 1);
                (round.Notes[i], round.Notes[j]) = (round.Notes[j], round.Notes[i]);
            }
        } while (BellsGame.InOrder(round.Notes));
        return round;
    }
}
