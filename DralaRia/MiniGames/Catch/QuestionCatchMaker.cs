using System;
using System.Linq;

namespace DralaRia.MiniGames.Catch
{
    /// <summary>A question maker on the water: every question is "choose one" with plain options,
    /// no pictures, no study. The right option is a fish; the fish ride the same belt as the
    /// handwritten makers ride, so catching, missing and difficulty all behave the same.
    /// Questions the water cannot show — pictures, studying, odd option counts — are drawn again.</summary>
    public sealed class QuestionCatchMaker : CatchMaker
    {
        private readonly Questions.QuestionMaker _inner;

        /// <summary>Wraps a question maker.</summary>
        public QuestionCatchMaker(Questions.QuestionMaker inner)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        /// <summary>How many levels the wrapped maker knows — pressure stops there.</summary>
        public override int Levels => _inner.Levels;

        /// <summary>True when the water can show the question as it stands, and more than one option.</summary>
        public static bool Fits(Questions.Question question) =>
            question != null && question.Options != null && question.OptionPictures == null && question.Picture == null
            && question.StudySeconds <= 0 && question.Options.Count >= 2
            && question.Answer >= 0 && question.Answer < question.Options.Count
            && question.Options.Distinct().Count() == question.Options.Count;

        /// <summary>Draws questions until one fits the water, then lays its options on the fish.</summary>
        public override CatchRound Make(int level, Random random)
        {
            // Out-of-range levels are clamped into 1..Levels rather than refused, so level 0 plays
            // as 1 and level 50 plays as the top level.
            level = Math.Max(1, Math.Min(Levels, level));
            // At most forty draws; a maker that never yields a fitting question ends in the
            // exception below instead of looping forever.
            for (int attempt = 0; attempt < 40; attempt++)
            {
                Questions.Question question = _inner.Make(level, random);
                if (!Fits(question))
                {
                    continue;
                }
                var round = new CatchRound
                {
                    PromptKey = question.PromptKey,
                    PromptArgs = question.PromptArgs ?? Array.Empty<string>(),
                    WhyKey = question.WhyKey,
                    WhyArgs = question.WhyArgs ?? Array.Empty<string>()
                };
                // Only the first six options become fish; Fits guarantees the answer index is in
                // range, but an answer past the sixth option is cut off here.
                for (int i = 0; i < question.Options.Count && round.Fish.Count < 6; i++)
                {
                    round.Fish.Add(new CatchFish { Label = question.Options[i], Good = i == question.Answer });
                }
                // Covers the answer that fell beyond the six-fish cap: the round is drawn again
                // rather than shown with no right fish.
                if (!round.Fish.Exists(f => f.Good))
                {
                    continue;
                }
                // Any label longer than nine characters widens the whole round.
                round.Wide = round.Fish.Exists(f => f.Label.Length > 9);
                if (string.IsNullOrEmpty(round.WhyKey))
                {
                    // A question without its own reason still explains the mistake, by naming the
                    // right option.
                    round.WhyKey = "q.why.catch.bank";
                    round.WhyArgs = new[] { question.Options[question.Answer] };
                }
                // Mixed last, after Good is set, so the right fish's place in the list says
                // nothing about the answer.
                Shoal.Mix(round.Fish, random);
                return round;
            }
            throw new InvalidOperationException($"No question that fits the water at level {level}");
        }
    }
}
