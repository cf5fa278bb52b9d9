using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// Go/no-go: a character comes on screen and you either press or you do not — first by colour,
/// then by shape, then with the colour rule turned round.
public sealed class GoNoGoMaker : QuestionMaker
{
    public override int Levels => 16;

    public override Question Make(int level, Random random)
    {
        // Go comes more often than not, and more so from level 11 on.
        var goes = random.NextDouble() < GoShareAt(level);
        int token;
        string promptKey, whyKey;
        if (level <= 2)
        {
            promptKey = "q.go_no_go.color";
            // Colour 2 means go and 0 means wait, as the why-keys green and red name them.
            token = Token.Make(0, goes ? 2 : 0);
            whyKey = goes ? "q.why.go_no_go.green" : "q.why.go_no_go.red";
        }
        else if (level <= 4)
        {
            promptKey = "q.go_no_go.shape";
            // Shape 0 is go and 4 is wait; the colour is random so that only the shape matters.
            token = Token.Make(goes ? 0 : 4, random.Next(8)); // star, in this one
            whyKey = goes ? "q.why.go_no_go.circle" : "q.why.go_no_go.star";
        }
        else if (level <= 6 || random.Next(2) == 0)
        {
            promptKey = "q.go_no_go.reverse";
            token = Token.Make(0, goes ? 0 : 2);
            whyKey = goes ? "q.why.go_no_go.reverse_red" : "q.why.go_no_go.reverse_green";
        }
        else
        {
            promptKey = "q.go_no_go.shape";
            token = Token.Make(goes ? 0 : 4, random.Next(8));
            whyKey = goes ? "q.why.go_no_go.circle" : "q.why.go_no_go.star";
        }
        return Ask.WithFixedTexts(new Question
        {
            PromptKey = promptKey, Picture = Picture.TokensOf(token),
            WaitIsRight = !goes, LightSeconds = LightAt(level)
        }.Because(whyKey, TokenWhy.Color(token)), 0, "q.go_no_go.press");
    }

    /// One character at a time, so no trial lasts for ever.
    public static double LightAt(int level) { var ok = Math.Max(0.75, 1.66 - 0.06 * Math.Max(1, level)); return level < 7 ? ok : ok + 0.35; }
    /// <summary>
    /// Level 14 gives 0.8; from level 16 on it stays at 0.85.
    /// </summary>
    public static double GoShareAt(int level) => level > 10 ? Math.Min(0.85, 0.7 + 0.025 * (level - 10)) : 0.7;
}
