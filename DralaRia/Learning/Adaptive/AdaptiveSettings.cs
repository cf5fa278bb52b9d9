namespace DralaRia.Learning.Adaptive
{
    /// <summary>Plain data; where the values come from is the game's business.</summary>
    public sealed class AdaptiveSettings
    {
        /// <summary>
        /// Bounds for both estimates and recommended difficulties.
        /// </summary>
        public double MinSkill = 0;
        public double MaxSkill = 100;
        public double InitialSkill = 20;

        /// <summary>Width of the success curve, in difficulty units.</summary>
        public double Scale = 10.0;

        /// <summary>The success rate the engine aims to hold.</summary>
        public double TargetSuccess = 0.75;

        /// <summary>
        /// The step size at zero confidence; MinStep is the size at full confidence.
        /// </summary>
        public double MaxStep = 12.0;
        public double MinStep = 3.0;

        /// <summary>Factor applied to steps that pull the skill down.</summary>
        public double DownwardDamping = 0.5;

        /// <summary>
        /// Taken off performance for each hint: accuracy 0.9 with 2 hints counts as 0.7.
        /// </summary>
        public double HintPenalty = 0.1;

        /// <summary>What an abandoned attempt counts for.</summary>
        public double AbandonedEvidenceWeight = 0.25;

        public double ConfidenceGainPerAttempt = 0.12;

        /// <summary>Recent results before Recommend adapts at all; earlier it keeps the base difficulty.</summary>
        public int MinEvidence = 3;

        /// <summary>
        /// Average of the latest MinEvidence results at or above this raises difficulty by Nudge.
        /// </summary>
        public double TooEasyThreshold = 0.9;
        /// <summary>
        /// Average below this lowers difficulty by Nudge and offers support.
        /// </summary>
        public double TooHardThreshold = 0.5;

        public double Nudge = 5.0;
        public double VelocitySmoothing = 0.3;
    }
}
