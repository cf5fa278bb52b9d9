using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// Rule switching: a character arrives and you choose which box it goes in — by colour or by
/// shape, as the prompt says.
public sealed class SwitchRuleMaker : QuestionMaker
{
    public override int Levels => 16;

    /// How many boxes to file into; more of them at higher levels.
    public static int BoxesAt(int level) => level < 10 ? level < 7 ? 2 : 3 : 4;

    /// <summary>
    /// Level 1 gives 6 seconds and level 15 on gives 2.5.
    /// </summary>
    public static double LightAt(int level) => Math.Max(2.5, 6.0 - 0.25 * (Math.Max(1, level) - 1));

    public override Question Make(int level, Random random)
    {
        var boxes = BoxesAt(level);
        var colors = Ask.Distinct(random, 8, boxes);
        var shapes = Ask.Distinct(random, 6, boxes); // one shape to a box
        var boxOptions = new List<Picture>();
        for (var i = 0; i < boxes; i++) boxOptions.Add(Picture.TokensOf(Token.Make(shapes[i], colors[i])));
        // Level 1 always sorts by colour, level 2 always by shape, and from 3 on either rule half
        // the time.
        var byColor = level == 1 || level >= 3 && random.Next(2) == 0;
        var ofColor = random.Next(boxes);
        // From level 4 on the shape's box always differs from the colour's; below that, half the time.
        var ofShape = level >= 4 || random.Next(2) == 0 ? (ofColor + 1 + random.Next(boxes - 1)) % boxes : ofColor;
        // From level 12 on, half the characters are drawn small.
        var character = Token.Make(shapes[ofShape], colors[ofColor], level >= 12 && random.Next(2) == 0);
        return new Question
        {
            PromptKey = byColor ? "q.switch_rule.color" : "q.switch_rule.shape",
            Picture = Picture.TokensOf(character), OptionPictures = boxOptions, Answer = byColor ? ofColor : ofShape,
            LightSeconds = LightAt(level)
        }.Because(byColor ? "q.why.switch_rule.color" : "q.why.switch_rule.shape", byColor ? TokenWhy.Color(character) : Ask.Key(Token.ShapeKey(Token.ShapeOf(character))));
    }
}
