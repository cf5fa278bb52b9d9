/*
 * Turns reported activity results into per-skill estimates on a logistic success curve, and turns
 * those estimates back into a suggested difficulty. RecordResult scores the result once, then for
 * each weighted skill compares that score with the success the curve predicted at the played
 * difficulty. It moves the estimate by a step that shrinks as confidence grows, and appends to the
 * estimate's bounded histories. Recommend reads the same SkillEstimate state from the profile: it
 * inverts the curve to find the difficulty expected to give TargetSuccess, then shifts it by Nudge
 * once enough recent results exist.
 */
using System;
using System.Collections.Generic;
using DralaRia.Core.Events;
using DralaRia.Core.Services;
using DralaRia.Learning.Activities;
using DralaRia.Learning.Profile;
using DralaRia.Learning.Skills;

namespace DralaRia.Learning.Adaptive
{
    /// <summary>What one skill moved during a result.</summary>
    public readonly struct SkillUpdate
    {
        public readonly SkillId Skill;
        public readonly double Before;
        public readonly double After;

        public SkillUpdate(SkillId skill, double before, double after)
        {
            Skill = skill;
            Before = before;
            After = after;
        }
    }

    public readonly struct SkillUpdatedEvent : IGameEvent
    {
        public readonly SkillId Skill;
        public readonly double Before;
        public readonly double After;

        public SkillUpdatedEvent(SkillId skill, double before, double after)
        {
            Skill = skill;
            Before = before;
            After = after;
        }
    }

    public sealed class ZoneAdaptiveEngine : IAdaptiveEngine
    {
        private readonly AdaptiveSettings _settings;
        private readonly IClock _clock;

        public ZoneAdaptiveEngine(AdaptiveSettings settings, IClock clock)
        {
            _settings = settings ?? new AdaptiveSettings();
            _clock = clock ?? new SystemClock();
        }

        /// <summary>
        /// Gives 0.5 when difficulty equals skill and falls as difficulty rises; with Scale 10, a
        /// problem 10 above the skill gives 1/(1+e) ≈ 0.27.
        /// </summary>
        public double ExpectedSuccess(double skill, double difficulty) =>
            1.0 / (1.0 + Math.Exp((difficulty - skill) / _settings.Scale));

        /// <summary>
        /// Each hint costs HintPenalty, and negative hint counts count as zero: accuracy 0.9 with 2
        /// hints and the default 0.1 penalty scores 0.7.
        /// </summary>
        public double Performance(ActivityResult result) =>
            Clamp01(Clamp01(result.Accuracy) - _settings.HintPenalty * Math.Max(0, result.HintsUsed));

        public IReadOnlyList<SkillUpdate> RecordResult(LearnerProfile profile, ActivityResult result)
        {
            if (profile == null) throw new ArgumentNullException(nameof(profile));
            if (result == null) throw new ArgumentNullException(nameof(result));

            var updates = new List<SkillUpdate>(result.Skills.Count);
            var perf = Performance(result);
            // Scales both the step and the confidence gain, so an abandoned attempt moves the
            // estimate a quarter as far by default.
            var evidence = result.Outcome == ActivityOutcome.Abandoned
                ? _settings.AbandonedEvidenceWeight
                : 1.0;

            foreach (var sw in result.Skills)
            {
                // Creates the estimate at InitialSkill on first sight, so recording adds profile
                // entries; a new estimate has Confidence 0 and so takes the full MaxStep.
                var est = profile.GetOrCreate(sw.Skill, _settings.InitialSkill);
                var before = est.EstimatedSkill;
                var expected = ExpectedSuccess(before, result.Difficulty);

                // The step shrinks from MaxStep towards MinStep as confidence grows.
                var step = Lerp(_settings.MaxStep, _settings.MinStep, est.Confidence)
                           * Clamp01(sw.Weight) * evidence * (perf - expected);
                // With defaults, a new estimate at 20 played at difficulty 20 expects 0.5; a score
                // of 0.8 gives a step of 12 × 0.3 = 3.6, while 0.2 gives −3.6, halved here to
                // −1.8.
                if (step < 0) step *= _settings.DownwardDamping;

                // The stored estimate and the reported After are the clamped value, not before +
                // step.
                var after = Clamp(before + step, _settings.MinSkill, _settings.MaxSkill);
                est.EstimatedSkill = after;
                est.AttemptCount++;
                // Closes a fraction of the remaining gap to 1: on completed results confidence
                // goes 0, 0.12, 0.2256 with the default gain.
                est.Confidence = Math.Min(1.0, est.Confidence
                    + (1.0 - est.Confidence) * _settings.ConfidenceGainPerAttempt * evidence);
                est.LastAssessmentUtc = _clock.UtcNow;

                // Exponential moving average of the change actually applied after clamping.
                est.LearningVelocity = Lerp(est.LearningVelocity, after - before, _settings.VelocitySmoothing);
                // An abandoned attempt enters the history as 0 whatever its accuracy, which pulls
                // Recommend towards Decrease.
                SkillEstimate.PushBounded(est.RecentPerformance,
                    result.Outcome == ActivityOutcome.Abandoned ? 0.0 : perf);
                SkillEstimate.PushBounded(est.DifficultyHistory, result.Difficulty);

                updates.Add(new SkillUpdate(sw.Skill, before, after));
            }
            // One entry per item in result.Skills; an empty list changes nothing, and a skill
            // listed twice is updated twice in turn.
            return updates;
        }

        /// <summary>
        /// Aim for TargetSuccess. Until there are MinEvidence recent results nothing
        /// adapts; after that the average of the latest ones nudges the difficulty
        /// up or down.
        /// </summary>
        public DifficultyRecommendation Recommend(LearnerProfile profile, SkillId skill)
        {
            if (profile == null) throw new ArgumentNullException(nameof(profile));

            SkillEstimate est;
            // TryGet does not create an entry, so Recommend leaves the profile unchanged and falls
            // back to InitialSkill for unknown skills.
            profile.TryGet(skill, out est);
            var estimate = est?.EstimatedSkill ?? _settings.InitialSkill;
            // Keeps the logarithm below finite.
            var target = Clamp(_settings.TargetSuccess, 0.01, 0.99);
            // Inverts ExpectedSuccess: for target 0.75, ln(1/3) ≈ −1.10, so the base sits about 11
            // below the estimate with Scale 10.
            var baseDifficulty = estimate + _settings.Scale * Math.Log((1 - target) / target);

            if ((est?.RecentPerformance.Count ?? 0) < _settings.MinEvidence)
                return new DifficultyRecommendation(Clamp(baseDifficulty, _settings.MinSkill, _settings.MaxSkill),
                    DifficultyAction.Maintain, false);

            // Only the latest MinEvidence results count, not the whole history window.
            var recent = LastAverage(est.RecentPerformance, _settings.MinEvidence);
            if (recent >= _settings.TooEasyThreshold)
                return new DifficultyRecommendation(Clamp(baseDifficulty + _settings.Nudge, _settings.MinSkill, _settings.MaxSkill),
                    DifficultyAction.Increase, false);
            // Support is offered only when the difficulty goes down.
            if (recent < _settings.TooHardThreshold)
                return new DifficultyRecommendation(Clamp(baseDifficulty - _settings.Nudge, _settings.MinSkill, _settings.MaxSkill),
                    DifficultyAction.Decrease, true);
            return new DifficultyRecommendation(Clamp(baseDifficulty, _settings.MinSkill, _settings.MaxSkill),
                    DifficultyAction.Maintain, false);
        }

        /// <summary>
        /// Averages the last count values, or fewer if the list is shorter; an empty list gives 0.
        /// </summary>
        private static double LastAverage(List<double> values, int count)
        {
            var n = Math.Min(count, values.Count);
            double sum = 0;
            for (var i = values.Count - n; i < values.Count; i++) sum += values[i];
            return n == 0 ? 0 : sum / n;
        }

        /// <summary>
        /// t is clamped, so values outside 0..1 return an endpoint.
        /// </summary>
        private static double Lerp(double a, double b, double t) => a + (b - a) * Clamp01(t);
        private static double Clamp01(double v) => Clamp(v, 0, 1);
        private static double Clamp(double v, double min, double max) => v < min ? min : v > max ? max : v;
    }
}
