using System;
using DralaRia.Content;

namespace DralaRia.Progression.Sky
{
    /// <summary>
    /// The world's weather over the hours that pass it: clear spells, covers of cloud,
    /// short showers, and after a shower a rainbow for a while.
    /// </summary>
    public sealed class WeatherForecast
    {
        /// <summary>Hours a rainbow is on after the rain that made it.</summary>
        public const float RainbowHours = 1.2f;

        public const float ShowerHours = 0.5f;

        /// <summary>Hours after a shower before another may come.</summary>
        public const float HoursBetweenShowers = 23.5f;

        private readonly Random _random;
        private float _left;
        /// <summary>
        /// float.MaxValue stands for "no rain yet". It is never increased and it passes the
        /// HoursBetweenShowers test, so the first shower may come from any cloudy spell.
        /// </summary>
        private float _sinceRain = float.MaxValue;

        public WeatherForecast(int seed)
        {
            // The same seed gives the same run of weather.
            _random = new Random(seed);
            Now = Weather.Clear;
            _left = Length(Weather.Clear);
        }

        public Weather Now { get; private set; }

        /// <summary>True for a short while after a shower, while it is not raining.</summary>
        public bool Rainbow => Now != Weather.Rain && _sinceRain < RainbowHours;

        public float HoursLeft => _left;

        /// <summary>Keep the weather going for the given hours; true if it changed.</summary>
        public bool Advance(float hours)
        {
            if (hours <= 0f) return false;

            if (_sinceRain < float.MaxValue) _sinceRain += hours;
            // Only one change happens per call; hours left over past the end of a spell are
            // dropped, not carried into the next one.
            _left -= hours;
            if (_left > 0f) return false;

            Weather was = Now;
            Now = Next(Now);
            _left = Length(Now);
            // The clock restarts when rain ends. The rainbow then shows for 1.2 hours, and the
            // next shower needs 23.5 hours from the end of this one.
            if (was == Weather.Rain) _sinceRain = 0f;
            return true;
        }

        /// <summary>
        /// What follows what: clear slides under cloud, cloud may build into rain and rain
        /// mostly clears.
        /// </summary>
        private Weather Next(Weather now)
        {
            switch (now)
            {
                case Weather.Clear:
                    return Weather.Cloudy;

                case Weather.Cloudy:
                    // A shower only once enough hours have passed since the last, so rain
                    // never comes back to back.
                    return _sinceRain >= HoursBetweenShowers && _random.NextDouble() < 0.45
                        ? Weather.Rain : Weather.Clear;

                default:
                    // After rain: clear 60% of the time, otherwise cloudy.
                    return _random.NextDouble() < 0.6 ? Weather.Clear : Weather.Cloudy;
            }
        }

        private float Length(Weather weather)
        {
            double roll = _random.NextDouble();
            switch (weather)
            {
                // Clear spells last 3 to 6 hours and cloudy ones 2 to 4.
                case Weather.Clear: return 3f + 3f * (float)roll;
                case Weather.Cloudy: return 2f + 2f * (float)roll;
                default: return ShowerHours;
            }
        }
    }
}
