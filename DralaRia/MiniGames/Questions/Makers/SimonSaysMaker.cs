using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// Simon says: several colours, a command either way — and when it is not "Simon says",
/// the thing to do is nothing.
public sealed class SimonSaysMaker : QuestionMaker
{
    public override int Levels => 14;

    public override Question Make(int level, Random random)
    {
        // More colours as the level goes up, up to eight.
        var choices = level <= 8 ? Math.Min(6, level + 1) : Math.Min(8, level - 2);
        var colors = Ask.Distinct(random, 8, choices);
        var chosen = random.Next(choices);
        // "Simon says" comes more often from level 9 on.
        var says = random.NextDouble() < (level <= 8 ? 0.65 : Math.Min(0.85, 0.65 + 0.035 * (level - 8)));
        var options = new List<Picture>();
        foreach (var color in colors) options.Add(Picture.TokensOf(Token.Make(0, color)));
        return new Question
        {
            PromptKey = says ? "q.simon.says" : "q.simon.plain", PromptArgs = new[] { Ask.Key(Token.ColorKey(colors[chosen])) },
            OptionPictures = options, Answer = chosen, WaitIsRight = !says, LightSeconds = LightAt(level)
        }.Because(says ? "q.why.simon.says" : "q.why.simon.plain", Ask.Key(Token.ColorKey(colors[chosen])));
    }

    /// Three seconds at first, shorter with each level down to two.
    public static double LightAt(int level) => Math.Max(2.0, 3.0 - 0.08 * (Math.Max(1, level) - 1));
}
