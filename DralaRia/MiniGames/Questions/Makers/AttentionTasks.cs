using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// Spot the difference between two rows of tokens: pick the token that changed.
public sealed class SpotDifferenceMaker : QuestionMaker
{
    public const int LongestRow = 20;
    /// <summary>
    /// Levels run as far as the longest row, one level to each row length from 10 on.
    /// </summary>
    public override int Levels => LongestRow;

    public override Question Make(int level, Random random)
    {
        // Rows up to 9 long until level 10, then as long as the level.
        var length = level <= 10 ? Math.Min(9, 2 + level) : Math.Min(LongestRow, level);
        // One token more than the row, to use as a fully different replacement.
        var first = DistinctTokens(random, length + 1, level >= 5); // sizes from level 5 on
        var different = first[length];
        first.RemoveAt(length);
        var position = random.Next(length);
        var second = new List<int>(first);
        var original = first[position];
        // At first anything different counts; later it is told apart from the rest by its shape, its colour, its size.
        var kind = level <= 2 ? 0 : random.Next(level >= 5 ? 3 : 2);
        switch (kind)
        {
            case 0: second[position] = different; break;
            case 1: second[position] = Token.Make(Token.ShapeOf(original), Other(random, Token.ColorOf(original), 8), Token.IsSmall(original)); break;
            default: second[position] = Token.Make(Token.ShapeOf(original), Token.ColorOf(original), !Token.IsSmall(original)); break;
        }
        // A changed token must be new to the first row and found once only in the second, or the
        // answer would be unclear; else the spare token, which is new, is used.
        if (first.Contains(second[position]) || second.IndexOf(second[position]) != position) second[position] = different; // rather plain than a lie
        var everything = new List<int>(first);
        everything.AddRange(second);
        var wrongRows = new List<Picture>();
        // Wrong options are tokens of the second row from other positions, since the position of
        // the answer is left out.
        foreach (var candidate in Ask.Distinct(random, length, length))
            if (candidate != position) wrongRows.Add(Picture.TokensOf(second[candidate]));
        return Ask.WithPictures(new Question
        {
            PromptKey = "q.spot_difference.ask",
            // Both rows in one grid, the second under the first.
            Picture = Picture.GridOf(length, everything.ToArray(), GridMode.Tokens),
            TimeLimit = level <= 10 ? level >= 7 ? Math.Max(5, 22 - 1.5 * level) : 0 : Math.Max(1.5, 7 - 0.55 * (level - 10))
        }.Because(SpotWhy(original, second[position]), position + 1, TokenWhy.Shape(original), TokenWhy.Color(original), TokenWhy.Shape(second[position]), TokenWhy.Color(second[position])),
            Picture.TokensOf(second[position]), wrongRows, 4, random);
    }

    private static string SpotWhy(int old, int now)
        => Token.ShapeOf(old) != Token.ShapeOf(now) ? "q.why.spot_difference.token"
            : Token.ColorOf(old) != Token.ColorOf(now) ? "q.why.spot_difference.color"
            : Token.IsSmall(now) ? "q.why.spot_difference.smaller"
            : "q.why.spot_difference.bigger";

    /// Another value below count, never the one given.
    private static int Other(Random random, int value, int count) => (value + 1 + random.Next(count - 1)) % count;

    /// count distinct shape-and-colour tokens, in a shuffled order.
    internal static List<int> DistinctTokens(Random random, int count, bool sizes)
    {
        var chosen = new List<int>();
        // 48 values are 6 shapes times 8 colours, so the tokens differ in shape or colour whatever
        // the size.
        foreach (var value in Ask.Distinct(random, 48, count)) chosen.Add(Token.Make(value % 6, value / 6, sizes && random.Next(2) == 0));
        return chosen;
    }
}

/// Ink colours and colour words, told apart: say the ink, or from level 4 on sometimes the word.
public sealed class StroopMaker : QuestionMaker
{
    public override int Levels => 16;

    public override Question Make(int level, Random random)
    {
        var pair = Ask.Distinct(random, 8, 2);
        var word = pair[0];
        // Ink and word differ except in this case, since the pair is distinct.
        var ink = level == 1 && random.Next(2) == 0 ? word : pair[1]; // at level 1, half the time the ink is the word's own colour
        var sayTheWord = level >= 4 && random.Next(level >= 7 ? 2 : 3) == 0; // asking for the word only from level 4 on
        var answer = sayTheWord ? ink : word;
        var other = sayTheWord ? word : ink;
        var wrong = new List<string> { Token.ColorKey(other) };
        // Other wrong answers come from all eight colours, including the answer; whether repeats
        // are dropped is up to WithTexts.
        foreach (var extra in Ask.Distinct(random, 8, 8)) wrong.Add(Token.ColorKey(extra));
        return Ask.WithTexts(new Question
        {
            PromptKey = sayTheWord ? "q.stroop.word" : "q.stroop.ink",
            Picture = new Picture { Kind = PictureKind.ColorWord, Text = Token.ColorKey(ink), Values = new[] { word } },
            LightSeconds = LightAt(level)
        }.Because(sayTheWord ? "q.why.stroop.word" : ink == word ? "q.why.stroop.same" : "q.why.stroop.ink", Ask.Key(Token.ColorKey(ink)), Ask.Key(Token.ColorKey(word))), Token.ColorKey(answer), wrong, OptionsAt(level), random);
    }
    /// Six seconds at first, shorter with each level down to two and a half.
    public static double LightAt(int level) => Math.Max(2.5, 6.0 - 0.25 * (Math.Max(1, level) - 1));
    /// Three answers at first, four from level 3, up to six later.
    public static int OptionsAt(int level) => level <= 2 ? 3 : level <= 10 ? 4 : Math.Min(6, 4 + (level - 8) / 3);
}

/// A row of arrows, the middle one the point: do the others point another way.
public sealed class FlankerMaker : QuestionMaker
{
    public const int Left = 0, Right = 1, Up = 2, Down = 3;
    public override int Levels => 16;

    public override Question Make(int level, Random random)
    {
        // Two directions up to level 3, four from level 4 on.
        var choices = level >= 4 ? 4 : 2;
        // The direction values start Left, Right, Up, Down, so two choices are left and right
        // only.
        var correct = random.Next(choices);
        var span = level > 10 ? 11 : level >= 7 ? 9 : level >= 3 ? 7 : 5;
        // Level 1 always agrees; later, one time in three.
        var agreement = level == 1 || random.Next(3) == 0; // from level 2 on, agreement is the rarer
        // Above level 10 the flankers point any other way; below, the opposite way.
        var flankers = agreement ? correct : level > 10 ? (correct + 1 + random.Next(choices - 1)) % choices : Opposite(correct);
        var row = new int[span];
        for (var i = 0; i < span; i++) row[i] = flankers;
        row[span / 2] = correct; // the arrow in the middle is the point
        var options = new List<Picture>();
        for (var direction = 0; direction < choices; direction++) options.Add(Picture.Of(PictureKind.Arrows, direction)); // every direction in play offered
        return new Question
        {
            PromptKey = "q.flanker.ask", Picture = Picture.Of(PictureKind.Arrows, row), OptionPictures = options, Answer = correct,
            LightSeconds = LightAt(level)
        }.Because(agreement ? "q.why.flanker.same" : "q.why.flanker.other", Ask.Key("q.why.flanker.dir." + correct), Ask.Key("q.why.flanker.dir." + flankers));
    }
    /// Five seconds at first, shorter with each level down to two.
    public static double LightAt(int level) => Math.Max(2.0, 5.0 - 0.2 * (Math.Max(1, level) - 1));
    /// <summary>
    /// Flipping the low bit swaps Left with Right and Up with Down.
    /// </summary>
    private static int Opposite(int direction) => direction ^ 1;
}
