using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// Remembering blocks: colours in a grid, then picking that board out from boards with one block changed.
public sealed class PixelMemoryMaker : QuestionMaker
{
    public override int Levels => 10;

    public override Question Make(int level, Random random)
    {
        // Small grids first (lighter memory load), 4×4 at levels 3 and 4, then as wide as the level.
        var board = level <= 2 ? 3 : level <= 4 ? 4 : level;
        var palette = Ask.Distinct(random, 8, level <= 1 ? 2 : level <= 6 ? 3 : 4);
        // Cells hold 0 for empty or 1 plus a palette colour, so colour 0 stays apart from empty;
        // about a third of cells are left empty.
        var grid = new int[board * board];
        for (var i = 0; i < grid.Length; i++)
            grid[i] = random.Next(3) == 0 ? 0 : 1 + palette[random.Next(palette.Count)];
        var picture = Picture.GridOf(board, grid, GridMode.Colors);

        // The same board with one block changed for each version — honest distractors.
        var versions = new List<Picture>();
        for (var v = 0; v < 8; v++)
        {
            // Each version starts from a copy, so only one cell differs from the studied board;
            // two versions may still pick the same change.
            var changed = (int[])grid.Clone();
            var cell = random.Next(changed.Length);
            var was = changed[cell];
            // An empty cell gets the first colour, a coloured cell is emptied half the time,
            // otherwise it takes the next palette colour, wrapping round.
            changed[cell] = was == 0
                ? 1 + palette[0] // somewhere that was empty
                : random.Next(2) == 0
                    ? 0
                    : 1 + palette[(palette.IndexOf(was - 1) + 1) % palette.Count];
            versions.Add(Picture.GridOf(board, changed, GridMode.Colors));
        }

        // A fact for each colour used, then the empty cells.
        var facts = new List<object>();
        foreach (var color in palette)
        {
            // Cells store 1 plus the colour, hence the comparison with 1 + color.
            var howMany = Array.FindAll(grid, c => c == 1 + color).Length;
            if (howMany > 0)
            {
                facts.Add(Ask.Key(Token.ColorKey(color)));
                facts.Add(howMany);
            }
        }
        // The empty count always goes last, so the why-key suffix (facts.Count - 1) / 2 is the
        // number of colours present; two colours give five facts and suffix 2.
        facts.Add(Array.FindAll(grid, c => c == 0).Length);

        return Ask.WithPictures(new Question
        {
            PromptKey = "q.pixel_memory.ask", StudyKey = "q.pixel_memory.look",
            StudySeconds = level <= 5 ? Math.Max(2.5, 2.0 + board - 0.3 * level) : Math.Max(1, 5.5 - 0.9 * (level - 5)),
            StudyPicture = picture
        }.Because("q.why.pixel_memory." + ((facts.Count - 1) / 2), facts.ToArray()), picture, versions, 4, random);
    }
}

/// Finding the colour that goes in a gap in a repeating pattern.
public sealed class PatternTilesMaker : QuestionMaker
{
    public override int Levels => 9;

    public override Question Make(int level, Random random)
    {
        // The motif grows with the level, and so does the number of colours.
        var (width, height) = level switch
        {
            1 => (1, 2), 2 => (2, 2), 3 => (1, 3), 4 => (2, 3), 5 => (3, 3), 6 => (3, 4), 7 => (4, 4), 8 => (4, 5), _ => (5, 5)
        };
        // Level 1 gives 2 colours, level 9 gives 6; the cap of 8 matches the colour range.
        var colors = Ask.Distinct(random, 8, Math.Min(8, 2 + level / 2));
        var motif = new int[width * height];
        do
        {
            for (var i = 0; i < motif.Length; i++) motif[i] = colors[random.Next(colors.Count)];
        } while (Plain(motif)); // one colour alone is not a pattern

        // A line holds three motif heights when the height is 2, otherwise two; height 3 gives
        // lines of 6.
        var lineLength = height * (height == 2 ? 3 : 2);
        // Strips repeat the motif width three times when it is 1, otherwise twice, so each motif
        // column shows up at least twice.
        var stripCount = width * (width == 1 ? 3 : 2);
        var strip = new int[stripCount * lineLength];
        for (var pass = 0; pass < stripCount; pass++)
            for (var cell = 0; cell < lineLength; cell++)
                strip[pass * lineLength + cell] = 1 + motif[pass % width * height + cell % height];
        var gap = random.Next(strip.Length);
        var hidden = strip[gap] - 1;
        strip[gap] = -1;
        // Whether a full repetition follows the gap on its line.
        var sawTheStart = gap % lineLength + height < lineLength;

        var options = new List<Picture>();
        foreach (var color in colors)
            if (color != hidden) options.Add(Picture.TokensOf(Token.Make(1, color)));
        // This colour may also be in the pattern's colours or be the hidden colour's neighbour;
        // only colours other than the hidden one are added above it.
        options.Add(Picture.TokensOf(Token.Make(1, (hidden + 3) % 8))); // a colour shifted from the gap's
        return Ask.WithPictures(new Question
        {
            PromptKey = "q.pattern_tiles.ask", Picture = Picture.GridOf(lineLength, strip, GridMode.Colors),
            TimeLimit = level <= 5 ? 0 : 15.0 - 3 * (level - 6)
        }.Because(sawTheStart ? "q.why.pattern_tiles.right" : "q.why.pattern_tiles.left", height, Ask.Key(Token.ColorKey(hidden))),
            Picture.TokensOf(Token.Make(1, hidden)), options, 4, random);
    }

    private static bool Plain(int[] motif)
    {
        foreach (var color in motif) if (color != motif[0]) return false;
        return true;
    }
}

/// Which colour is the complement of another: first a primary and its opposite, then other pairs,
/// then the same questions under a clock.
public sealed class ComplementaryMaker : QuestionMaker
{
    /// The pairs, with the level from which each is asked: 1 for a primary and its complement,
    /// 3 for the others.
    private static readonly (int, int, int)[] Pairs =
    {
        (0xE53935, 0x43A047, 1), (0x1E63D6, 0xFB8C00, 1), (0xFDD835, 0x8E24AA, 1),
        (0xFFB300, 0x5E35B1, 3), (0xF4511E, 0x00897B, 3), (0xC2185B, 0xC0CA33, 3)
    };

    public override int Levels => 7;

    public override Question Make(int level, Random random)
    {
        // From 5 on, a question of the first four levels with a clock on it.
        if (level > 4)
        {
            // The recursion only ever asks for levels 1 to 4, so it ends after one step.
            var hurried = Make(1 + random.Next(4), random);
            hurried.TimeLimit = level == 6 ? 2.5 : level == 5 ? 4 : 1.5; // shorter from 5 to 7
            return hurried;
        }
        var kinds = new List<(int, int, int)>();
        foreach (var pair in Pairs)
            if (pair.Item3 <= (level <= 2 ? 1 : 3) && (level != 3 || pair.Item3 == 3)) kinds.Add(pair);
        var chosen = Ask.Pick(kinds, random);
        var chosenFirst = random.Next(2) == 0;
        var asked = chosenFirst ? chosen.Item2 : chosen.Item1;
        var given = chosenFirst ? chosen.Item1 : chosen.Item2;

        // Options are the other colours of all the pairs.
        var options = new List<Picture>();
        foreach (var pair in Pairs)
        {
            if (pair.Item1 != asked && pair.Item1 != given) options.Add(Paint.Swatch(pair.Item1));
            if (pair.Item2 != asked && pair.Item2 != given) options.Add(Paint.Swatch(pair.Item2));
        }
        Ask.Shuffle(options, random);
        var question = new Question { PromptKey = "q.complementary.ask", Picture = Paint.Swatch(asked) };
        if (chosen.Item3 == 1)
        {
            var primary = Paint.Primary(asked) ? asked : given;
            // The primaries here must match the first colours of the level-1 pairs so that others
            // holds exactly two names.
            var others = Array.FindAll(new[] { 0xE53935, 0xFDD835, 0x1E63D6 }, c => c != primary);
            question.Because(Paint.Primary(asked) ? "q.why.complementary.primary" : "q.why.complementary.secondary",
                Paint.Name(asked), Paint.Name(given), Paint.Name(others[0]), Paint.Name(others[1]));
        }
        else question.Because("q.why.complementary.between", Paint.Name(asked), Paint.Name(given));
        // Level 1 offers three answers, later levels four.
        return Ask.WithPictures(question, Paint.Swatch(given), options, level == 1 ? 3 : 4, random);
    }
}
