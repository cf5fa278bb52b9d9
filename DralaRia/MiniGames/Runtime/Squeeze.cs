using System;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>
    /// Time curves for reaction games: times shrink with a student's
    /// pressure, and clocked rounds follow a ramp of answer times.
    /// </summary>
    public static class Squeeze
    {
        /// <summary>Each step of pressure scales a time by this factor.</summary>
        public const double PerStep = 0.85;
        
        /// <summary>The shortest answer time, in seconds.</summary>
        public const double ShortestAnswer = 10.0;
        
        /// <summary>The answer time at the start of a ramp, in seconds.</summary>
        public const double FirstAnswer = 20.0;
        
        /// <summary>PerStep raised to the pressure.</summary>
        public static double Factor(int pressure)
        {
            // Example: pressure 2 gives 0.85² = 0.7225; negative pressure counts as zero, factor
            // 1.
            return Math.Pow(PerStep, Math.Max(0, pressure));
        }
        
        /// <summary>A time scaled by a student's pressure, never below the floor.</summary>
        public static double Seconds(double seconds, int pressure, double floor = 0.25)
        {
            return Math.Max(floor, seconds * Factor(pressure));
        }
        
        /// <summary>
        /// An answer time scaled by pressure, at least
        /// <see cref="ShortestAnswer"/>; zero stays zero (no clock).
        /// </summary>
        public static double Answer(double seconds, int pressure)
        {
            // Example: 20 s at pressure 3 gives 12.28 s; at pressure 5 it would be 8.87 s and is
            // raised to 10.
            return seconds <= 0 ? 0.0 : Math.Max(ShortestAnswer, seconds * Factor(pressure));
        }
        
        /// <summary>Whether a round is clocked at all: from the top level on.</summary>
        public static bool Clocked(int level, int top)
        {
            return level >= top;
        }
        
        /// <summary>
        /// A round's answer time: <see cref="FirstAnswer"/> on a clocked
        /// round, zero on an unclocked one.
        /// </summary>
        public static double Ramp(int level, int first, int top)
        {
            // The first parameter is unused here; the answer time is flat 20 s on every clocked
            // round.
            return !Clocked(level, top) ? 0.0 : FirstAnswer;
        }
        
        /// <summary>
        /// The reaction games' ramp: zero below <paramref name="first"/>, then
        /// from <see cref="FirstAnswer"/> down by up to
        /// <see cref="ShortestAnswer"/> at <paramref name="top"/>.
        /// </summary>
        public static double ReactionRamp(int level, int first, int top)
        {
            if (level < first)
            {
                return 0.0;
            }
            
            // Example: first 2, top 6, level 4 gives 20 − 10·0.5 = 15 s; from level 6 on it stays
            // 10 s. With top at or below first the ramp is flat 20 s.
            return top <= first
                ? FirstAnswer
                : FirstAnswer - ShortestAnswer * Math.Min(1.0, (double)(level - first) / (top - first));
        }
    }
}
