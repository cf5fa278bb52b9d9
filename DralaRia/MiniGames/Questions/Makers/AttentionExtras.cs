using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// How many of one token there are in a field.
public sealed class CountTargetsMaker : QuestionMaker
{
    public override int Levels => 20;

    public override Question Make(int level, Random random)
    {
        // The field grows with the level.
        var (fieldWidth, fieldHeight) = level <= 10
            ? (Math.Min(9, 4 + level / 2), Math.Min(7, 3 + level / 2))
            : (9 + (level - 10) / 2, 7 + (level - 10) / 2);
        var grid = new int[fieldWidth * fieldHeight];
        var target = Token.Make(random.Next(6), random.Next(8)); // one shape in one colour
        // The upper bound keeps targets to half the cells; at level 1 a 4 by 3 field allows up to
        // 4.
        var howMany = Ask.Between(random, 2, Math.Min(grid.Length / 2, 3 + level)); // never more than half the field
        // The first howMany shuffled cells get targets, which puts them in random places and never
        // repeats a cell.
        var cells = Ask.Distinct(random, grid.Length, grid.Length); // a shuffling of the whole field
        for (var i = 0; i < grid.Length; i++)
        {
            var cell = cells[i];
            grid[cell] = i < howMany ? target : Distractor(random, target, level);
        }
        return Ask.WithNumbers(new Question
        {
            PromptKey = "q.count_targets.ask",
            Picture = Picture.RowOf(Picture.TokensOf(target), Picture.GridOf(fieldWidth, grid, GridMode.Tokens)),
            TimeLimit = level >= 5 ? Math.Max(5, 20 - level) : 0 // a clock from level 5 on
        }.Because("q.why.count_targets", TokenWhy.Shape(target), TokenWhy.Color(target), howMany),
            howMany, new[] { howMany + 1, howMany - 1, howMany + 2 }, 4, random, false, 1);
    }

    /// The higher the level, the more often a distractor shares the target's shape or colour.
    internal static int Distractor(Random random, int target, int level)
    {
        int roll, shape, color, result;
        do // the target itself never counts as a distractor
        {
            roll = random.Next(10);
            shape = random.Next(6);
            color = random.Next(8);
            // At level 10 or higher every roll matches the shape, so no distractor ever shares
            // only the colour; from level 5 on, every distractor shares something.
            if (roll < level) shape = Token.ShapeOf(target);
            else if (roll < 2 * level) color = Token.ColorOf(target);
            result = Token.Make(shape, color);
        } while (result == target);
        return result;
    }
}

/// Whether a field holds the target token: yes or no.
public sealed class VisualSearchMaker : QuestionMaker
{
    public override int Levels => 20;

    public override Question Make(int level, Random random)
    {
        var side = 3 + (level + 1) / 2; // the field grows with the level
        var grid = new int[side * side];
        var target = Token.Make(random.Next(6), random.Next(8));
        // Raising the level by 2 makes distractors look more like the target; Distractor never
        // gives the target itself, so it shows only if placed.
        for (var i = 0; i < grid.Length; i++) grid[i] = CountTargetsMaker.Distractor(random, target, level + 2);
        var isThere = random.Next(2) == 0; // there half the time
        // When the target is absent the spot is 0 and only feeds the why-line's row and column.
        var spot = isThere ? random.Next(grid.Length) : 0;
        if (isThere) grid[spot] = target;
        return Ask.WithFixedTexts(new Question
        {
            PromptKey = "q.visual_search.ask",
            // The target beside the field.
            Picture = Picture.RowOf(Picture.TokensOf(target), Picture.GridOf(side, grid, GridMode.Tokens)),
            TimeLimit = Math.Max(5, 11 - 0.6 * level)
        }.Because(isThere ? "q.why.visual_search.yes" : "q.why.visual_search.no", TokenWhy.Shape(target), TokenWhy.Color(target), spot / side + 1, spot % side + 1),
            isThere ? 0 : 1, "q.yes", "q.no");
    }
}

/// Which drawing below is the one above, turned — not at level 1, half round at level 2, then by
/// one to three quarter turns — against drawings of its mirror, and at first of something else.
public sealed class MentalRotationMaker : QuestionMaker
{
    public override int Levels => 14;

    public override Question Make(int level, Random random)
    {
        // The shape has more cells as the level goes up.
        var size = level <= 2 ? 4 : level <= 4 ? 5 : level <= 6 ? 6 : level <= 8 ? 7 : level - 1;
        List<(int X, int Y)> shape;
        do shape = Grow(random, size);
        while (SameUpToTurning(shape, Mirror(shape))); // a shape equal to its mirror would make the mirrors right too
        var colour = 1 + random.Next(8);
        var turns = level == 1 ? 0 : level == 2 ? 2 : 1 + random.Next(3);
        var picture = Draw(Turn(shape, turns), colour);
        var mirrored = Mirror(shape);
        var choices = new List<Picture>();
        // Four mirrored copies at every turn, in random order; all are wrong, since the shape is
        // not its own mirror.
        foreach (var option in Ask.Distinct(random, 4, 4)) choices.Add(Draw(Turn(mirrored, option), colour));
        if (level <= 2)
        {
            // and one more of something else
            List<(int X, int Y)> other;
            do other = Grow(random, size);
            while (SameUpToTurning(other, shape) || SameUpToTurning(other, mirrored));
            // At levels 1 and 2 a shape that is neither the shape nor its mirror is added.
            choices.Insert(1, Draw(other, colour));
        }
        var whyKey = turns == 0 ? "q.why.mental_rotation.same" : level <= 2 ? "q.why.mental_rotation.decoy" : "q.why.mental_rotation.turned";
        return Ask.WithPictures(new Question
        {
            PromptKey = "q.mental_rotation.ask", Picture = Draw(shape, colour),
            TimeLimit = level <= 8 ? level >= 4 ? Math.Max(7, 26 - 2.5 * level) : 0 : 5 // five seconds from 9 on
        }.Because(whyKey, Ask.Key(turns == 2 ? "q.why.mental_rotation.half" : "q.why.mental_rotation.quarter")),
            picture, choices, level == 1 ? 3 : 4, random);
    }

    /// A shape with size cells, each attached to one already there.
    internal static List<(int X, int Y)> Grow(Random random, int size)
    {
        // Cells can be picked again; a picked neighbour that is taken adds nothing, so the loop
        // goes on until size cells exist.
        var cells = new List<(int X, int Y)> { (0, 0) };
        while (cells.Count < size)
        {
            var from = cells[random.Next(cells.Count)];
            var next = random.Next(4) switch
            {
                0 => (from.X + 1, from.Y), 1 => (from.X - 1, from.Y), 2 => (from.X, from.Y + 1), _ => (from.X, from.Y - 1)
            };
            if (!cells.Contains(next)) cells.Add(next);
        }
        return Normalize(cells);
    }

    /// As seen after this many quarter turns.
    internal static List<(int X, int Y)> Turn(List<(int X, int Y)> cells, int quarterTurns)
    {
        var result = cells;
        // Turns are taken modulo 4; a negative count turns nothing.
        for (var i = 0; i < quarterTurns % 4; i++)
        {
            var turned = new List<(int X, int Y)>();
            // (x, y) to (-y, x) is one quarter turn; Normalize then moves the result back to start
            // at 0.
            foreach (var (x, y) in result) turned.Add((-y, x));
            result = Normalize(turned);
        }
        return result;
    }

    /// The same shape flipped, for the drawing that is the same shape from the other side.
    internal static List<(int X, int Y)> Mirror(List<(int X, int Y)> cells)
    {
        var flipped = new List<(int X, int Y)>();
        foreach (var (x, y) in cells) flipped.Add((-x, y));
        return Normalize(flipped);
    }

    /// Whether b is a turned.
    internal static bool SameUpToTurning(List<(int X, int Y)> a, List<(int X, int Y)> b)
    {
        var wanted = Key(b);
        // Only turns of a are tried; both arguments must be normalized for the keys to match.
        for (var quarter = 0; quarter < 4; quarter++) if (Key(Turn(a, quarter)) == wanted) return true;
        return false;
    }

    internal static Picture Draw(List<(int X, int Y)> cells, int color)
    {
        var width = 0;
        // The grid is square, as wide as the larger of the width and height.
        foreach (var (x, y) in cells) width = Math.Max(width, Math.Max(x, y) + 1);
        var grid = new int[width * width];
        foreach (var (x, y) in cells) grid[y * width + x] = color;
        return Picture.GridOf(width, grid, GridMode.Colors);
    }

    private static List<(int X, int Y)> Normalize(List<(int X, int Y)> cells)
    {
        var left = int.MaxValue; var top = int.MaxValue;
        foreach (var (x, y) in cells) { left = Math.Min(left, x); top = Math.Min(top, y); }
        var moved = new List<(int X, int Y)>();
        foreach (var (x, y) in cells) moved.Add((x - left, y - top)); // the corner always back at the top left
        moved.Sort(); // so that the same shape always compares equal
        return moved;
    }

    private static string Key(List<(int X, int Y)> cells) => string.Join(";", cells);
}
