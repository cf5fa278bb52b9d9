using System;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Warm and cool colours: whether one colour is warm or cool, and then finding the
    /// one warm (or cool) colour among the others. The levels above four ask against the
    /// clock.
    /// </summary>
	public sealed class WarmCoolMaker : QuestionMaker
	{
        public override int Levels => 7;

        public override Question Make(int level, Random random)
        {
            if (level > 4)
            {
                /// The levels above four ask the level 4 question against the clock.
                var timed = Make(4, random);
                // The limit is 3, 1.8 or 1 second for levels 5, 6 and 7.
                timed.TimeLimit = level == 5 ? 3 : level == 6 ? 1.8 : 1;
                return timed;
            }
            Picture home;
            bool toward;
            if (level <= 2)
            {
                var warm = random.Next(2) == 0;
                var hue = Hue(random, warm, level == 2);
                var question = new Question
                {
                    PromptKey = "q.warm_cool.ask",
                    Picture = Paint.Swatch(Paint.FromHsv(hue, 0.85, 0.92))
                }.Because(warm ? "q.why.warm_cool.warm" : "q.why.warm_cool.cool");
                return Ask.WithFixedTexts(question, warm ? 0 : 1, "q.warm", "q.cool");
            }
            /// One colour of the kind asked for, among colours of the other kind.
            toward = level == 3 ? random.Next(2) == 0 : random.Next(2) == 1;
            home = Paint.Swatch(Paint.FromHsv(Hue(random, toward, level == 4), 0.85, 0.92));
            var away_colors = new System.Collections.Generic.List<Picture>();
            for (var i = 0; i < 8; i++)
            {
                // The eight other colours are always of the other kind, so exactly one is right.
                away_colors.Add(Paint.Swatch(Paint.FromHsv(Hue(random, !toward, false), 0.85, 0.92)));
            }
            return Ask.WithPictures(new Question
            {
                PromptKey = toward ? "q.warm_cool.find_warm" : "q.warm_cool.find_cool"
            }.Because(toward ? "q.why.warm_cool.find_warm" : "q.why.warm_cool.find_cool"),
                home, away_colors, 4, random);
        }

        /// <summary>
        /// A warm or a cool hue; a close one lies near the line between warm and cool.
        /// </summary>
        private static double Hue(Random random, bool warm, bool close)
        {
            if (warm)
            {
                // Plain hues are 0 to 45 for warm and 185 to 235 for cool; the close ones sit near
                // the line between warm and cool.
                return close ? Ask.Pick(new[] { 340, 350, 50, 55 }, random) : random.Next(0, 46);
            }
            return close ? Ask.Pick(new[] { 160, 170, 250, 260 }, random) : random.Next(185, 236);
        }
    }

    /// <summary>
    /// Shades of one hue: the darker or lighter of two, or the darkest or lightest of
    /// four, with the shades drawing closer as the level rises. The higher levels are timed.
    /// </summary>
    public sealed class ShadesMaker : QuestionMaker
    {
        public override int Levels => 10;

        public override Question Make(int level, Random random)
        {
            var hue = random.Next(0, 360);
            var step = (new[] { 0.35, 0.25, 0.18, 0.12, 0.08, 0.06, 0.045, 0.035, 0.025, 0.018 })[level - 1];
            var ones = level <= 2 ? 2 : 4;
            var darker = random.Next(2) == 0;
            // The top shade is always 0.95. At level 1 the values are 0.6 and 0.95; at level 3
            // they run from 0.41 in steps of 0.18.
            var bottom = 0.95 - step * (ones - 1);
            var values = new System.Collections.Generic.List<double>();
            for (var i = 0; i < ones; i++)
            {
                values.Add(bottom + step * i);
            }
            var picked = darker ? values[0] : values[ones - 1];
            var distractors = new System.Collections.Generic.List<Picture>();
            foreach (var v in values)
            {
                // The values come from the same sums, so an exact comparison finds the picked one.
                if (v != picked)
                {
                    distractors.Add(Paint.Swatch(Paint.FromHsv(hue, 0.7, v)));
                }
            }
            return Ask.WithPictures(new Question
            {
                PromptKey = darker ? (ones == 2 ? "q.shades.darker" : "q.shades.darkest")
                    : (ones == 2 ? "q.shades.lighter" : "q.shades.lightest"),
                TimeLimit = level <= 5 ? 0 : 6 - (level - 6)
            }.Because(darker ? "q.why.shades.darker" : "q.why.shades.lighter"),
                Paint.Swatch(Paint.FromHsv(hue, 0.7, picked)), distractors, ones, random);
        }
    }
}
