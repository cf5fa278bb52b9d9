using System.Collections.Generic;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>
    /// Objective result of one mini-game.
    /// </summary>
    public readonly struct MiniGameScore
    {
        /// <summary>
        /// Accuracy in the 0 to 1 range.
        /// </summary>
        public readonly double Accuracy;

        /// <summary>
        /// Count of incorrect answers.
        /// </summary>
        public readonly int Errors;

        /// <summary>
        /// Hints used during the attempt.
        /// </summary>
        public readonly int HintsUsed;

        /// <summary>
        /// Repetitions the mini-game observed.
        /// </summary>
        public readonly int Repetitions;

        /// <summary>
        /// Error categories observed by the mini-game.
        /// </summary>
        public readonly IReadOnlyList<string> ErrorTypes;

        /// <summary>
        /// Supplies the worth-in-reach for <see cref="ActivitySession"/>.
        /// </summary>
        /// <remarks>
        /// The share of the level range reached, <see cref="LimitFinder.LimitShare"/>; -1 when the
        /// game does not measure one.
        /// </remarks>
        public readonly double LimitShare;

        /// <summary>
        /// Creates an objective score.
        /// </summary>
        public MiniGameScore(
            double accuracy,
            int errors,
            int hintsUsed = 0,
            int repetitions = 0,
            IReadOnlyList<string> errorTypes = null,
            double limitShare = -1)
        {
            // A limit share of -1 tells the session to report the session difficulty instead of a
            // share of the range.
            LimitShare = limitShare;
            Accuracy = accuracy;
            Errors = errors;
            HintsUsed = hintsUsed;
            Repetitions = repetitions;
            // Error types are never null, so callers can copy them without a check.
            ErrorTypes = errorTypes ?? System.Array.Empty<string>();
        }
    }
}
