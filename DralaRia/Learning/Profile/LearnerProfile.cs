using System.Collections.Generic;
using DralaRia.Learning.Skills;

namespace DralaRia.Learning.Profile
{
    /// <summary>
    /// The child's learning state, per skill. Unknown is absence rather than a zero
    /// score.
    /// </summary>
    public sealed class LearnerProfile
    {
        /// <summary>Keyed by SkillId.Value; flat, so aggregation lives in queries.</summary>
        public Dictionary<string, SkillEstimate> Skills { get; set; } = new Dictionary<string, SkillEstimate>();

        /// <summary>
        /// Absence means never assessed; nothing is created here.
        /// </summary>
        public bool TryGet(SkillId id, out SkillEstimate estimate) => Skills.TryGetValue(id.Value, out estimate);

        public SkillEstimate GetOrCreate(SkillId id, double initialSkill)
        {
            if (!Skills.TryGetValue(id.Value, out var estimate))
            {
                estimate = new SkillEstimate { EstimatedSkill = initialSkill };
                // Keys come from a SkillId, so PracticedDisciplines can rebuild a SkillId from
                // each key; a hand-written key that fails SkillId rules makes it throw.
                Skills.Add(id.Value, estimate);
            }
            return estimate;
        }

        /// <summary>Disciplines the child has been assessed in.</summary>
        public HashSet<string> PracticedDisciplines(int minAttempts = 1)
        {
            var disciplines = new HashSet<string>();
            foreach (var pair in Skills)
            {
                // Keeps only skills with at least minAttempts updates.
                if (pair.Value.AttemptCount >= minAttempts)
                    disciplines.Add(new SkillId(pair.Key).Discipline);
            }
            return disciplines;
        }
    }

    public sealed class SkillEstimate
    {
        /// <summary>
        /// Both history lists are trimmed to this many entries, oldest first.
        /// </summary>
        public const int HistoryLength = 10;

        /// <summary>Skill estimate on the logistic success curve.</summary>
        public double EstimatedSkill { get; set; }

        /// <summary>0..1; grows with evidence and shrinks later update steps.</summary>
        public double Confidence { get; set; }

        public System.DateTime? LastAssessmentUtc { get; set; }

        public int AttemptCount { get; set; }

        /// <summary>Smoothed skill change per attempt.</summary>
        public double LearningVelocity { get; set; }

        public List<double> RecentPerformance { get; set; } = new List<double>();

        public List<double> DifficultyHistory { get; set; } = new List<double>();

        public double RecentAverage()
        {
            // With no results this returns 0, the same value as all failures.
            if (RecentPerformance.Count == 0) return 0;
            double sum = 0;
            foreach (var v in RecentPerformance) sum += v;
            return sum / RecentPerformance.Count;
        }

        internal static void PushBounded(List<double> list, double value)
        {
            list.Add(value);
            while (list.Count > HistoryLength) list.RemoveAt(0);
        }
    }
}
