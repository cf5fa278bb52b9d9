using System;

namespace DralaRia.Content
{
    /// <summary>
    /// Sound levels are stored as whole percents, always a multiple of 5.
    /// </summary>
    public static class VolumeLevels
    {
        public const int Max = 100;
        public const int Step = 5;

        public static int Move(int level, int steps) => Snap(level + steps * Step);
        /// <summary>
        /// Clamps to 0..100, then rounds to the nearest 5 with halves going up: 42 gives 40, 43
        /// gives 45.
        /// </summary>
        public static int Snap(int level) => (int)Math.Round(Math.Max(0, Math.Min(Max, level)) / (double)Step, MidpointRounding.AwayFromZero) * Step;
        /// <summary>
        /// A fraction 0..1 becomes a level: 0.33 gives 33, stored as 35.
        /// </summary>
        public static int AtFraction(float fraction) => Snap((int)Math.Round(fraction * Max));
        /// <summary>
        /// Tenths 0..10 become percents: 7 gives 70.
        /// </summary>
        public static int FromTenths(int tenths) => Snap(tenths * 10);

        /// <summary>
        /// Signed wheel steps for the sound screens; a tiny wheel movement is no step.
        /// </summary>
        public static int StepsFrom(float wheel) =>
            wheel > 0.01f ? 1 : wheel < -0.01f ? -1 : 0;
    }
}
