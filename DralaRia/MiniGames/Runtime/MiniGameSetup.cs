using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>
    /// Difficulty and tuning handed to a game when it is created.
    /// </summary>
    public sealed class MiniGameSetup
    {
        private readonly Dictionary<string, double> _parameters;

        /// <summary>
        /// Creates a setup from an adaptive difficulty and extra parameters.
        /// </summary>
        /// <param name="difficulty">Difficulty in the activity's range.</param>
        /// <param name="parameters">Tuning values such as speeds, durations, or counts.</param>
        /// <param name="seed">Seed for any random generation inside the game.</param>
        public MiniGameSetup(
            double difficulty,
            IDictionary<string, double> parameters,
            int seed)
        {
            Difficulty = difficulty;
            Seed = seed;
            // The parameters are copied, so later changes to the caller's dictionary do not reach
            // a setup already made.
            _parameters = parameters != null
                ? new Dictionary<string, double>(parameters, StringComparer.Ordinal)
                : new Dictionary<string, double>(StringComparer.Ordinal);
        }

        /// <summary>
        /// Suggested difficulty.
        /// </summary>
        public double Difficulty { get; }

        /// <summary>
        /// Seed for deterministic randomness.
        /// </summary>
        public int Seed { get; }

        /// <summary>
        /// Returns a tuning value or a fallback.
        /// </summary>
        public double Get(string name, double fallback)
        {
            return _parameters.TryGetValue(name, out double value) ? value : fallback;
        }

        /// <summary>
        /// Returns a rounded tuning value clamped to a range.
        /// </summary>
        public int GetInt(string name, int fallback, int min, int max)
        {
            // The value is rounded before clamping, so 2.5 becomes 2 under the default banker's
            // rounding, then is held inside min to max.
            int value = (int)Math.Round(Get(name, fallback));
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
