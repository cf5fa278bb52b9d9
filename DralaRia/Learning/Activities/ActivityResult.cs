using System.Collections.Generic;
using DralaRia.Learning.Skills;

namespace DralaRia.Learning.Activities
{
    /// <summary>
    /// How much a result counts for one skill an activity touched.
    /// </summary>
    public readonly struct SkillWeight
    {
        public readonly SkillId Skill;
        /// <summary>
        /// Clamped to 0..1 when applied; 0 leaves the estimate unchanged but still counts an
        /// attempt.
        /// </summary>
        public readonly double Weight;

        public SkillWeight(SkillId skill, double weight = 1.0)
        {
            Skill = skill;
            Weight = weight;
        }
    }

    public enum ActivityOutcome
    {
        Completed,
        Abandoned
    }

    /// <summary>
    /// The single result shape activities report. Performance is judged against
    /// Difficulty, the level the attempt was played at.
    /// </summary>
    public sealed class ActivityResult
    {
        public string ActivityId { get; set; }

        /// <summary>
        /// Judged on the same scale as EstimatedSkill; RecordResult does not clamp it.
        /// </summary>
        public double Difficulty { get; set; }

        public ActivityOutcome Outcome { get; set; }
        /// <summary>
        /// Clamped to 0..1 before use.
        /// </summary>
        public double Accuracy { get; set; }
        public double DurationSeconds { get; set; }
        /// <summary>
        /// Not read by the engine.
        /// </summary>
        public int Attempts { get; set; } = 1;
        public int Errors { get; set; }
        public int HintsUsed { get; set; }
        public int Repetitions { get; set; }

        public List<string> ErrorTypes { get; set; } = new List<string>();

        public List<SkillWeight> Skills { get; set; } = new List<SkillWeight>();
    }
}
