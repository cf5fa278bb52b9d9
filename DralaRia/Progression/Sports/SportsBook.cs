using System;

namespace DralaRia.Progression.Sports
{
    /// <summary>
    /// What the player has done off the track and the pitch, kept as records rather than
    /// pay.
    /// </summary>
    public sealed class SportsBook
    {
        private int _fact;

        public int Goals { get; private set; }
        public int Baskets { get; private set; }

        /// <summary>Faster is better; 0 until a sprint has been timed.</summary>
        public float BestSprint { get; private set; }

        public event Action Changed;

        public void Goal()
        {
            Goals++;
            Changed?.Invoke();
        }

        public void Basket()
        {
            Baskets++;
            Changed?.Invoke();
        }

        /// <summary>Keep the time if it is the best yet; true when it is.</summary>
        public bool Sprint(float seconds)
        {
            if (seconds <= 0f || float.IsNaN(seconds) || float.IsInfinity(seconds)) return false;
            // A time equal to the best is not a new record.
            if (BestSprint > 0f && seconds >= BestSprint) return false;

            BestSprint = seconds;
            Changed?.Invoke();
            return true;
        }

        /// <summary>The next sports fact to show, cycling through the library.</summary>
        public int NextFact(int count)
        {
            if (count <= 0) return -1;
            // The modulo keeps the index in range even if count has shrunk since the last call:
            // with _fact at 7 and count 5 this gives 2.
            int index = _fact % count;
            _fact = (_fact + 1) % count;
            return index;
        }

        public void Load(int goals, int baskets, float bestSprint)
        {
            Goals = Math.Max(0, goals);
            Baskets = Math.Max(0, baskets);
            BestSprint = bestSprint > 0f && !float.IsNaN(bestSprint) && !float.IsInfinity(bestSprint)
                ? bestSprint : 0f;
            // Starts the fact cycle from the records, so a loaded game does not always open on
            // fact 0.
            _fact = Goals + Baskets;
        }

        /// <summary>Metres per second and kilometres per hour for a distance and a time.</summary>
        public static (float MetresPerSecond, int KilometresPerHour) Speed(float metres, float seconds)
        {
            // A zero or negative time gives zero speed rather than dividing by it.
            if (seconds <= 0f) return (0f, 0);
            // Rounded to one decimal first so both figures agree: 100 m in 12 s is 8.3 m/s, and
            // 8.3 × 3.6 = 29.88 shows as 30 km/h.
            float metresPerSecond = (float)Math.Round(metres / seconds, 1, MidpointRounding.AwayFromZero);
            return (metresPerSecond, (int)Math.Round(metresPerSecond * 3.6f, MidpointRounding.AwayFromZero));
        }
    }
}
