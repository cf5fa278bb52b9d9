using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Area;

/// <summary>A task on the graph paper: a rectangle to draw, and what it must measure.</summary>
public sealed class AreaTask
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public bool[] Stains { get; set; } = [];

    /// <summary>What the child is asked for - zero where that measure is not asked.</summary>
    public int Area { get; set; }
    public int Perimeter { get; set; }

    /// <summary>The paper's size in squares.</summary>
    public int Columns { get; set; }
    public int Rows { get; set; }

    /// <summary>
    /// Squares off the paper count as unstained.
    /// </summary>
    public bool Stained(int x, int y)
        => x >= 0 && y >= 0 && x < Columns && y < Rows && Stains[y * Columns + x];

    /// <summary>Whether a square of this size, at this corner, is clear of all the paint.</summary>
    public bool Free(int x, int y, int width, int height)
    {
        // Any part off the paper makes the rectangle not free.
        if (x < 0 || y < 0 || width < 1 || height < 1 || x + width > Columns || y + height > Rows)
            return false;
        for (int j = y; j < y + height; j++)
            for (int i = x; i < x + width; i++)
                if (Stains[j * Columns + i]) return false;
        return true;
    }

    /// <summary>Whether the child's rectangle has every measure that was asked for.</summary>
    public bool Fits(int width, int height)
        => (Area == 0 || width * height == Area) && (Perimeter == 0 || 2 * (width + height) == Perimeter);
}

/// <summary>
/// Squared paper, and squares on it.
/// </summary>
public static class AreaMaker
{
    /// <summary>The number of levels.</summary>
    public const int Levels = 8;

    public static AreaTask Make(int level, Random random, AreaTask? before = null)
    {
        level = Math.Max(1, Math.Min(Levels, level));
        AreaTask? made = null;
        // Up to 60 drafts to differ from the previous task; if every one matches, the last one is
        // used anyway.
        for (int tries = 0; tries < 60; tries++)
        {
            made = Draft(level, random);
            if (before == null || made.Area != before.Area || made.Perimeter != before.Perimeter) break;
        }
        return made!;
    }

    private static AreaTask Draft(int level, Random random)
    {
        // Levels 3 to 7 use 8 columns; only the top level gets 9.
        int columns = level switch { 1 => 6, 2 => 7, < Levels => 8, _ => 9 };
        int rows = level switch { 1 => 4, <= 3 => 5, _ => 6 };
        int least = level == 1 ? 1 : 2;
        // The ranges are set per level; level 5 alone allows areas down to 4.
        int smallest = level switch { 1 => 2, 2 => 6, 5 => 4, _ => 10 };
        int biggest = level switch { 1 => 8, 2 => 15, _ => 30 };
        int width, height;
        do
        {
            width = random.Next(least, columns + 1);
            height = random.Next(least, rows + 1);
        }
        // Redrawn until the area is in range and the rectangle is smaller than the whole paper.
        while (width * height < smallest || width * height > biggest
            || (width == columns && height == rows));
        var task = new AreaTask
        {
            Columns = columns,
            Rows = rows,
            Stains = new bool[columns * rows],
            Width = width,
            Height = height,
            X = random.Next(columns - width + 1),
            Y = random.Next(rows - height + 1),
            Area = level == 5 ? 0 : width * height,
            Perimeter = level >= 5 ? 2 * (width + height) : 0,
        };
        // Levels 4, 7 and 8 have stains; the rest have none.
        int stains = level switch { 8 => 6, 7 => 4, 4 => 3, _ => 0 };
        var free = new List<int>();
        for (int i = 0; i < columns * rows; i++)
        {
            int cx = i % columns;
            int cy = i / columns;
            // Stains are only put outside the rectangle itself, so the intended answer is always
            // paintable.
            if (cx < task.X || cx >= task.X + width || cy < task.Y || cy >= task.Y + height)
                free.Add(i);
        }
        // Removing each chosen square means no square is stained twice.
        for (int n = 0; n < stains && free.Count > 0; n++)
        {
            int k = random.Next(free.Count);
            task.Stains[free[k]] = true;
            free.RemoveAt(k);
        }
        return task;
    }
}
