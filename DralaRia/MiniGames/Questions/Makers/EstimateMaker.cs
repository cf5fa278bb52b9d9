/*
 * Makes dot-estimation questions, each with a study picture and a study time in seconds: counting
 * a few dots, telling which of two groups has more, and naming a round number near a large count.
 * Make handles levels 1 to 7 and hands higher levels to Harder. Both draw a seed once and store it
 * in the study picture. Group ratios shrink and study times shorten as the level rises.
 * Round-number answers also accept typed values near the true count through AcceptAbout.
 */
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using System;

namespace DralaRia.MiniGames.Questions.Makers;

public sealed class EstimateMaker : QuestionMaker
{
    public override int Levels => 12;

    public override Question Make(int level, Random random)
    {
        int seed = random.Next(1, 100000);
        if (level > 7) return Harder(level, random, seed);
        int right;
        switch (level)
        {
            case 1:
            case 2:
                right = level == 1 ? Ask.Between(random, 1, 5) : Ask.Between(random, 5, 9);
                return Ask.WithNumbers(new Question { PromptKey = "q.estimate.count", StudyKey = "q.estimate.look", StudySeconds = level == 1 ? 1.5 : 1.2, StudyPicture = new Picture { Kind = PictureKind.Dots, Values = new[] { right }, Seed = seed } }.Because("q.why.estimate.count", right), right, new[] { right + 1, right - 1, right + 2 }, level == 1 ? 3 : 4, random);
            case 3:
            case 4:
            case 6:
                // The group ratio is 2 at level 3, 1.5 at level 4 and 1.25 at level 6. Math.Round
                // rounds halves to even, so 7 dots at level 4 give 10, not 11.
                double factor = level switch { 4 => 1.5, 3 => 2, _ => 1.25 };
                int small = Ask.Between(random, 6, 12), big = (int)Math.Round(small * factor);
                bool bigLeft = random.Next(2) == 0;
                int[] shots = bigLeft ? new[] { big, small } : new[] { small, big };
                Question left = new Question { PromptKey = "q.estimate.more", StudyKey = "q.estimate.look", StudySeconds = 1.2, StudyPicture = new Picture { Kind = PictureKind.Dots, Values = shots, Seed = seed } }.Because(bigLeft ? "q.why.estimate.left" : "q.why.estimate.right", big, small);
                // Answer index 0 means left, matching the key order.
                return Ask.WithFixedTexts(left, bigLeft ? 0 : 1, new[] { "q.left", "q.right" });
            default:
                int tens = level == 5 ? Ask.Between(random, 2, 5) : Ask.Between(random, 3, 10);
                // The real count is a multiple of ten give or take 2, and the answer is that
                // multiple: 38 dots answer 40.
                right = tens * 10 + Ask.Between(random, -2, 2);
                int rounded = tens * 10;
                // Distractors are half, double, and 30 either way, floored at 5. Typed values
                // within 5 of the real count also pass, such as 33 to 43 for 38.
                return Ask.WithTexts(new Question { PromptKey = "q.estimate.about", StudyKey = "q.estimate.look", StudySeconds = 1.5, StudyPicture = new Picture { Kind = PictureKind.Dots, Values = new[] { right }, Seed = seed } }.Because("q.why.estimate.about", right, rounded), rounded.ToString(), new[] { (rounded / 2).ToString(), (rounded * 2).ToString(), (rounded + 30).ToString(), Math.Max(5, rounded - 30).ToString() }, 4, random).AcceptAbout(rounded, right, 5);
        }
    }

    private static Question Harder(int level, Random random, int seed)
    {
        int right, near;
        switch (level)
        {
            case 9:
                right = 10 * Ask.Between(random, 8, 20);
                near = right + Ask.Between(random, -5, 5);
                // Level 9 shows 80 to 200 dots, off by up to 5 from the answer, and accepts typed
                // values within 10.
                return Ask.WithTexts(new Question { PromptKey = "q.estimate.about", StudyKey = "q.estimate.look", StudySeconds = 1.2, StudyPicture = new Picture { Kind = PictureKind.Dots, Values = new[] { near }, Seed = seed } }.Because("q.why.estimate.about", near, right), right.ToString(), new[] { (right + 20).ToString(), (right - 20).ToString(), (right + 40).ToString(), (right - 40).ToString() }, 4, random).AcceptAbout(right, near, 10);
            case 11:
                right = 10 * Ask.Between(random, 15, 25);
                near = right + Ask.Between(random, -5, 5);
                return Ask.WithTexts(new Question { PromptKey = "q.estimate.about", StudyKey = "q.estimate.look", StudySeconds = 0.8, StudyPicture = new Picture { Kind = PictureKind.Dots, Values = new[] { near }, Seed = seed } }.Because("q.why.estimate.about", near, right), right.ToString(), new[] { (right + 20).ToString(), (right - 20).ToString(), (right + 40).ToString(), (right - 40).ToString() }, 4, random).AcceptAbout(right, near, 10);
        }
        double ratio = level switch { 10 => 1.1, 8 => 1.15, _ => 1.06 };
        int calm = level == 8 ? Ask.Between(random, 15, 30) : Ask.Between(random, 30, 60);
        // The ratio is 1.15 at level 8, 1.1 at 10 and 1.06 at 12, so level 12 can pit 30 dots
        // against 32. Max keeps the two groups at least one apart.
        int more = Math.Max(calm + 1, (int)Math.Round(calm * ratio));
        bool moreLeft = random.Next(2) == 0;
        Question hard = new Question { PromptKey = "q.estimate.more", StudyKey = "q.estimate.look", StudySeconds = level == 10 ? 0.8 : level == 8 ? 1 : 0.6, StudyPicture = new Picture { Kind = PictureKind.Dots, Values = moreLeft ? new[] { more, calm } : new[] { calm, more }, Seed = seed } }.Because(moreLeft ? "q.why.estimate.left" : "q.why.estimate.right", more, calm);
        return Ask.WithFixedTexts(hard, moreLeft ? 0 : 1, new[] { "q.left", "q.right" });
    }
}
