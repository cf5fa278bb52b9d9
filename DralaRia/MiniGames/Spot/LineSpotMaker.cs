using System;
using System.Linq;
using DralaRia.MiniGames.Questions;

namespace DralaRia.MiniGames.Spot;

/// <summary>
/// A number line with gaps. The number at each mark is written by <see cref="Ask.Number"/>,
/// with a true minus sign. Only every few marks carry a label; the pupil finds the others.
/// </summary>
public sealed class LineSpotMaker : SpotMaker
{
    // min, max, step, label interval, ask scale (passed to Ask.Number).
    private static readonly int[][] Shapes =
    {
        new[] { 0, 10, 1, 1, 1 },
        new[] { 0, 20, 1, 5, 1 },
        new[] { 0, 100, 10, 50, 1 },
        new[] { 0, 100, 5, 25, 1 },
        new[] { 0, 1000, 50, 500, 1 },
        new[] { -10, 10, 1, 5, 1 },
        new[] { 0, 20, 1, 10, 10 },
        new[] { -50, 50, 5, 50, 1 },
        new[] { 0, 100, 5, 50, 100 },
        new[] { -1000, 1000, 100, 1000, 1 },
    };

    /// <summary>
    /// How many marks each level asks for, one entry per shape; it must be as long as Shapes.
    /// </summary>
    private static readonly int[] Jumps = { 2, 2, 3, 3, 3, 3, 3, 4, 4, 4 };

    /// <summary>The last level.</summary>
    public override int Levels => Shapes.Length;

    /// <summary>
    /// Picks the marks to find. From the second level on none of them is a labelled mark.
    /// A wrong answer is explained by counting steps up from the labelled mark below it.
    /// </summary>
    public override SpotRound Make(int level, Random random)
    {
        // Out-of-range levels are clamped, so level 0 plays as level 1 and anything past the end
        // as the last shape.
        level = Math.Max(1, Math.Min(Levels, level));
        var shape = Shapes[level - 1];
        var min = shape[0];
        var last = shape[1];
        var step = shape[2];
        var label = shape[3];
        var scale = shape[4];
        // Marks from min to last inclusive: 0 to 100 in steps of 5 gives 21 cells.
        var cells = (last - min) / step + 1;

        // Ask.Number writes a hyphen for negatives; it is swapped for the minus sign so labels and
        // answers read alike.
        string Mark(int value) => Ask.Number(value, scale).Replace("-", "−"); // a true minus sign

        var round = new SpotRound
        {
            Columns = cells,
            Rows = 1,
            Line = true,
            PromptKey = "spot.line.ask",
            ColumnLabels = Enumerable.Range(0, cells)
                .Select(i => i % (label / step) == 0 ? Mark(min + i * step) : string.Empty)
                .ToArray(),
        };

        // On level 1 labelled marks may be asked for too; after that only unlabelled ones, so the
        // answer is never printed on the line.
        foreach (var cell in Pick(random, cells, Jumps[level - 1],
            m => level == 1 || m % (label / step) != 0))
        {
            var value = min + cell * step;
            var target = new SpotTarget { Cell = cell, Name = Mark(value) };

            // Only reachable on level 1, where a labelled mark can be a target.
            if (cell % (label / step) == 0)
            {
                target.WhyKey = "q.why.spot.line.on";
                target.WhyArgs = new[] { Mark(value) };
            }
            else
            {
                // The labelled cell at or below this one: cell 13 with a label every 5 cells gives
                // 10, three steps back.
                var mark = cell - cell % (label / step);
                target.WhyKey = "q.why.spot.line";
                target.WhyArgs = new[] { Mark(step), Mark(value), (cell - mark).ToString(), Mark(min + mark * step) };
            }

            round.Targets.Add(target);
        }

        return round;
    }
}
