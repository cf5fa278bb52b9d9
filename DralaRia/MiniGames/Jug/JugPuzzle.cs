/*
 * Plain data holder for a jug puzzle: jug capacities, a target amount, two move counts and a list
 * of int arrays.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Jug;

public sealed class JugPuzzle
{
    public int[] Capacities { get; set; } = Array.Empty<int>();
    public int Target { get; set; }

    public int Shortest { get; set; }

    public int Moves { get; set; }

    public List<int[]> Way { get; } = new();
}
