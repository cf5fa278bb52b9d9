using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>
    /// How long a run is, how many correct answers pass it, and what length
    /// the next run takes.
    /// </summary>
    public static class RunPlan
    {
        public const int DefaultLength = 10;
        
        public const int MinLength = 2;
        public const int MaxLength = 100;
        
        /// <summary>How many steps lie between two pushes to a higher level.</summary>
        public const int PushEvery = 4;
        
        /// <summary>
        /// How many correct to pass - half the steps, rounded up.
        /// </summary>
        public static int PassMark(int length)
        {
            // Example: 10 steps need 5, 7 need 4; zero or negative lengths count as one and need
            // 1.
            return (Math.Max(1, length) + 1) / 2;
        }
        
        /// <summary>The search round's length: half the length, at least one.</summary>
        public static int SearchSteps(int length)
        {
            return Math.Max(1, length / 2);
        }
        
        /// <summary>
        /// The next run's length: two more after a pass, the same after a
        /// fail, or as many as were answered when the run stopped early; always
        /// between two and <paramref name="max"/>.
        /// </summary>
        public static int Next(int length, bool finished, bool passed, int answered, int max = 10)
        {
            length = Clamp(length, max);
            if (finished)
            {
                return passed ? Clamp(length + 2, max) : length;
            }
            
            // An early stop with no answers keeps the length; otherwise the answered count becomes
            // the next length, clamped up to at least two.
            return answered <= 0 ? length : Clamp(answered, max);
        }
        
        /// <summary>The index of the preset nearest to a number of steps.</summary>
        public static int ChoiceIndex(int length)
        {
            return ChoiceIndex(length, QuestionChoices);
        }
        public static int ChoiceIndex(int length, int[] choices)
        {
            var best = 0;
            // Ties keep the earlier preset: for 15 among 10 and 25, 10 is nearer; for a true tie
            // the lower index wins. An empty array still returns 0.
            for (var i = 1; i < choices.Length; i++)
            {
                if (Math.Abs(choices[i] - length) < Math.Abs(choices[best] - length))
                {
                    best = i;
                }
            }
            
            return best;
        }
        
        #region Testing backdoors
        
        /// <summary>
        /// When above zero, a run resumes at this level, with no pressure,
        /// instead of its own saved progress.
        /// </summary>
        public static int TestLevel { get; set; }
        
        /// <summary>
        /// The setup values a run of <paramref name="length"/> steps takes:
        /// its pass mark, its search round, one wave and a push every
        /// <see cref="PushEvery"/> steps.
        /// 
        /// <paramref name="resumeLevel"/>, from the run's saved progress, is
        /// passed on with <paramref name="resumePressure"/> when above zero.
        /// </summary>
        public static Dictionary<string, double> Overrides(int length, int resumeLevel = 0, int resumePressure = 0)
        {
            // A positive TestLevel replaces any saved progress and resets its pressure to zero.
            if (TestLevel > 0)
            {
                resumeLevel = TestLevel;
                resumePressure = 0;
            }
            
            length = Math.Max(1, length);
            
            var overrides = new Dictionary<string, double>(StringComparer.Ordinal)
            {
                { "steps", length },
                { "passCorrect", PassMark(length) },
                { "searchSteps", Math.Min(DefaultLength, SearchSteps(length)) },
                { "waves", 1.0 },
                { "pushEvery", PushEvery }
            };
            if (resumeLevel > 0)
            {
                overrides["resumeLevel"] = resumeLevel;
                overrides["resumePressure"] = resumePressure;
            }
            
            return overrides;
        }
        
        #endregion
        
        static int Clamp(int length, int max)
        {
            // The floor is two even when max is below two, so the result is always at least two.
            return Math.Max(2, Math.Min(Math.Max(2, max), length));
        }
        
        /// <summary>
        /// The step counts a run may be set to.
        /// </summary>
        public static readonly int[] QuestionChoices = { 10, 25, 50, 75, 100 };
        public static readonly int[] TestChoices = { 1, 3, 5, 8, 10, 25, 50, 75, 100 };
    }
}
