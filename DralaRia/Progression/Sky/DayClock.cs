using System;

namespace DralaRia.Progression.Sky
{
    /// <summary>
    /// The day's position and how fast it goes, turned into where the sun and moon are.
    /// </summary>
    public sealed class DayClock
    {
        /// <summary>Clock hours of sunrise and sunset.</summary>
        public const float Sunrise = 5.5f;

        public const float Sunset = 20.5f;

        /// <summary>Where a new day starts.</summary>
        public const float StartHour = 9f;

        /// <summary>Clock hours the day moves on per real second, by day and by night.</summary>
        public const float DayRate = 1f / 60f;

        /// <summary>
        /// Night runs twice as fast as day: the 15 light hours take 900 real seconds and the 9 dark
        /// ones 270.
        /// </summary>
        public const float NightRate = 1f / 30f;

        /// <summary>Clock hours per real second while hurrying to an hour.</summary>
        public const float HurryRate = 1.6f;

        /// <summary>Hours either side of sunrise and sunset over which the light changes.</summary>
        private const float Twilight = 1f;

        /// <summary>Clock hour, from 0 up to 24.</summary>
        public float Hour { get; private set; } = StartHour;

        private float? _hurryTo;

        public bool Hurrying => _hurryTo.HasValue;

        /// <summary>Light from 0 at night to 1 in full day, easing around dawn and dusk.</summary>
        public float Daylight
        {
            get
            {
                // The change spans two hours, one either side, hence the division by 2. At 5:30 t
                // is 0.5 and Daylight is 0.5.
                if (Hour < Sunrise - Twilight || Hour > Sunset + Twilight) return 0f;
                if (Hour < Sunrise + Twilight) return Smooth((Hour - (Sunrise - Twilight)) / 2f);
                if (Hour > Sunset - Twilight) return Smooth(((Sunset + Twilight) - Hour) / 2f);
                return 1f;
            }
        }

        /// <summary>True while it is dark.</summary>
        public bool IsNight => Hour >= Sunset + 0.5f || Hour < Sunrise - 0.5f;

        /// <summary>
        /// IsNight starts half an hour after sunset and ends half an hour before sunrise. Between
        /// 20:30 and 21:00, and between 5:00 and 5:30, neither IsDay nor IsNight is true.
        /// </summary>
        public bool IsDay => Hour >= Sunrise && Hour < Sunset;

        /// <summary>The clock time as hours and minutes.</summary>
        public string Text
        {
            get
            {
                // The modulo keeps a value that rounds to 24:00 showing as 00:00. For example,
                // 13.75 shows as 13:45.
                int minutes = (int)(Hour * 60f) % 1440;
                return (minutes / 60).ToString("00") + ":" + (minutes % 60).ToString("00");
            }
        }

        /// <summary>The day as the sun crosses it: up in the east at sunrise, over the top,
        /// down into the west at sunset.</summary>
        public (float Elevation, float Azimuth) Sun()
        {
            if (IsDayArc(Hour))
            {
                float t = (Hour - Sunrise) / (Sunset - Sunrise);
                // The sun peaks at 62° halfway through the day arc, at 13:00, moving from azimuth
                // 90 in the east to 270 in the west.
                return (62f * (float)Math.Sin(Math.PI * t), 90f + 180f * t);
            }

            float night = NightProgress(Hour);
            // Below the horizon, the azimuth carries on from 270 to 450, which is 90 again, so the
            // sun rises where it set out from.
            return (-40f * (float)Math.Sin(Math.PI * night), 270f + 180f * night);
        }

        /// <summary>The moon opposite the sun across the night.</summary>
        public (float Elevation, float Azimuth) Moon()
        {
            if (IsDayArc(Hour))
            {
                float t = (Hour - Sunrise) / (Sunset - Sunrise);
                return (-40f * (float)Math.Sin(Math.PI * t), 270f + 180f * t);
            }

            float night = NightProgress(Hour);
            return (55f * (float)Math.Sin(Math.PI * night), 90f + 180f * night);
        }

        /// <summary>Carry on from where the day was left. Returns clock hours advanced.</summary>
        public float Advance(float seconds)
        {
            if (seconds <= 0f) return 0f;

            // The rate is picked once per call, so a long step that crosses sunrise or sunset
            // keeps the earlier rate for all of it.
            float rate = _hurryTo.HasValue ? HurryRate : IsDayArc(Hour) ? DayRate : NightRate;
            float advanced = seconds * rate;

            if (_hurryTo.HasValue)
            {
                float wanted = HoursUntil(_hurryTo.Value);
                // Caps the step so hurrying stops exactly on the target hour instead of passing
                // it.
                if (advanced >= wanted)
                {
                    advanced = wanted;
                    _hurryTo = null;
                }
            }

            Hour = Wrap(Hour + advanced);
            return advanced;
        }

        /// <summary>Run the day through to a given hour, ahead of its own pace.</summary>
        public void HurryTo(float hour)
        {
            hour = Wrap(hour);
            // A target less than 0.01 hours ahead is ignored. A target just behind the current
            // hour means nearly 24 hours of hurrying.
            if (HoursUntil(hour) > 0.01f) _hurryTo = hour;
        }

        public void Load(float hour)
        {
            // An hour outside 0 up to 24 falls back to StartHour. Any hurry in progress is
            // dropped.
            Hour = float.IsNaN(hour) || float.IsInfinity(hour) || hour < 0f || hour >= 24f
                 ? StartHour : hour;
            _hurryTo = null;
        }

        /// <summary>Clock hours ahead of now to a given hour, going on its way round.</summary>
        public float HoursUntil(float hour)
        {
            float left = Wrap(hour) - Hour;
            return left < 0f ? left + 24f : left;
        }

        private static bool IsDayArc(float hour)
        {
            return hour >= Sunrise && hour < Sunset;
        }

        /// <summary>Where in the night the hour falls, 0 just after sunset to 1 at sunrise.</summary>
        private static float NightProgress(float hour)
        {
            float since = hour >= Sunset ? hour - Sunset : hour + 24f - Sunset;
            // The night is 9 hours long: at 1:00, since is 4.5 and progress is 0.5.
            return since / (24f - (Sunset - Sunrise));
        }

        private static float Wrap(float hour)
        {
            // In C# the remainder keeps the sign of the hour, so a negative result needs 24 added.
            hour %= 24f;
            return hour < 0f ? hour + 24f : hour;
        }

        private static float Smooth(float t)
        {
            t = Math.Max(0f, Math.Min(1f, t));
            return t * t * (3f - 2f * t);
        }
    }
}
