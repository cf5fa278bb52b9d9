using System.Collections.Generic;
using DralaRia.Learning.Activities;
using DralaRia.Learning.Profile;
using DralaRia.Learning.Skills;

namespace DralaRia.Learning.Adaptive
{
    /// <summary>
    /// The direction Recommend chose relative to its base difficulty, not relative to the previous
    /// problem.
    /// </summary>
    public enum DifficultyAction
    {
        Maintain,
        Increase,
        Decrease
    }

    public readonly struct DifficultyRecommendation
    {
        /// <summary>
        /// Already clamped to MinSkill..MaxSkill.
        /// </summary>
        public readonly double Difficulty;
        public readonly DifficultyAction Action;
        /// <summary>
        /// Set only on the Decrease path.
        /// </summary>
        public readonly bool OfferSupport;

        public DifficultyRecommendation(double difficulty, DifficultyAction action, bool offerSupport)
        {
            Difficulty = difficulty;
            Action = action;
            OfferSupport = offerSupport;
        }
    }

    /// <summary>
    /// The adaptive port: activities report ActivityResults in, and ask Recommend for
    /// the two things they need — a problem's difficulty and whether to offer support.
    /// </summary>
    public interface IAdaptiveEngine
    {
        /// <summary>Apply one result; returns what each skill moved.</summary>
        IReadOnlyList<SkillUpdate> RecordResult(LearnerProfile profile, ActivityResult result);

        /// <summary>
        /// Reads the profile only; it changes nothing.
        /// </summary>
        DifficultyRecommendation Recommend(LearnerProfile profile, SkillId skill);
    }
}
