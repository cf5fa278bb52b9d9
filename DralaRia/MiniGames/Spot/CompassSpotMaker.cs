using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Questions;

namespace DralaRia.MiniGames.Spot;

/// <summary>
/// A walk around the board. The pupil is told where to walk - "2 cells up" - and has to
/// click the cell he ends on; then the next leg of the walk is asked for from there.
/// </summary>
public sealed class CompassSpotMaker : SpotMaker
{
    // The eight compass points, clockwise from north.
    private static readonly (int X, int Y)[] Steps =
    {
        (0, -1), (1, -1), (1, 0), (1, 1), (0, 1), (-1, 1), (-1, 0), (-1, -1),
    };

    /// <summary>
    /// Board side per level; Legs gives the walk length per level, and both must be as long as each
    /// other.
    /// </summary>
    private static readonly int[] Sides = { 5, 5, 6, 6, 7, 7, 8, 9 };
    private static readonly int[] Legs = { 2, 2, 2, 3, 3, 4, 4, 5 };

    // North and south first, then the four straight points, then all eight.
    private static int[] Points(int level) => level switch
    {
        1 => new[] { 0, 4 },
        2 => new[] { 0, 2, 4, 6 },
        _ => new[] { 0, 1, 2, 3, 4, 5, 6, 7 },
    };

    /// <summary>The last level.</summary>
    public override int Levels => Sides.Length;

    /// <summary>
    /// Grows a walk from a random start: each leg is a point and a distance of two to four
    /// cells that stays on the board and never lands on a cell visited before. A walk that
    /// gets stuck is started again, up to a limit of attempts.
    /// </summary>
    public override SpotRound Make(int level, Random random)
    {
        level = Math.Max(1, Math.Min(Levels, level));
        var size = Sides[level - 1];
        var points = Points(level);

        // No upper bound here: the loop ends only through the return below.
        for (var attempt = 0; ; attempt++)
        {
            // The start is a random cell index, row-major: cell = y * size + x.
            var round = new SpotRound { Columns = size, Rows = size, PromptKey = "spot.compass.ask", Start = random.Next(size * size) };
            var seen = new HashSet<int> { round.Start };
            var here = round.Start;

            while (round.Targets.Count < Legs[level - 1])
            {
                var options = new List<(int Step, int Distance, int Cell)>();

                foreach (var step in points)
                    for (var d = 2; d <= 4; d++)
                    {
                        // Cell index to column and row, then moved d cells along the chosen point.
                        var x = here % size + Steps[step].X * d;
                        var y = here / size + Steps[step].Y * d;

                        // Distance 2 to 4 only, inside the board and onto an unvisited cell, so
                        // every answer is a distinct cell that differs from the start.
                        if (x >= 0 && x < size && y >= 0 && y < size && !seen.Contains(y * size + x))
                            options.Add((step, d, y * size + x));
                    }

                if (options.Count == 0)
                    break;                       // a dead end; start again, on another square

                // The same array is used as the prompt and the explanation, so both name the same
                // distance and direction.
                var go = options[random.Next(options.Count)];
                var question = new[] { go.Distance.ToString(), Ask.Key("q.dir." + go.Step) };

                round.Targets.Add(new SpotTarget
                {
                    Cell = go.Cell,
                    Name = "q.dir." + go.Step,
                    Args = question,
                    WhyKey = "q.why.spot.compass",
                    WhyArgs = question,
                });

                seen.Add(go.Cell);
                here = go.Cell;
            }

            // After more than 200 failed attempts a shorter walk is returned rather than looping
            // for ever; it still has at least one leg only if the start had any move.
            if (round.Targets.Count == Legs[level - 1] || attempt > 200)
                return round;
        }
    }
}
