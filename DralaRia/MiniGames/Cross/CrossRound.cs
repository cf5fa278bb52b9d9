using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Cross
{
    /// <summary>
    /// One car on the road: which lane it is in and how fast, in lengths of the
    /// road a second. A negative speed is a car going the other way to most.
    /// </summary>
    public sealed class CrossCar
    {
        public int Lane { get; set; }
        public double Speed { get; set; }
        /// <summary>The time at which the car is in the middle of the road.</summary>
        public double At { get; set; }
        public bool Runner { get; set; }
    }

    /// <summary>
    /// One crossing to be asked about: the lights, if there are any, and the cars.
    /// </summary>
    public sealed class CrossRound
    {
        /// <summary>How many lanes the road has.</summary>
        public int Lanes { get; set; } = 1;
        /// <summary>Where along the road a stroller is crossing; negative when
        /// there isn't one.</summary>
        public double StrollerAt { get; set; } = -1;
        public bool Light { get; set; }
        public double Red { get; set; }
        public double Green { get; set; }
        public double Blink { get; set; }
        public double Period { get; set; }
        public bool Brake { get; set; }
        /// <summary>The cars on the road.</summary>
        public List<CrossCar> Cars { get; } = new();
        /// <summary>Where the person starts.</summary>
        public double PedestrianAt { get; set; }
        /// <summary>The speed limit of the road.</summary>
        public double Limit { get; set; }
        public int Kmh { get; set; }

        /// <summary>The lamp that is on at a moment.</summary>
        public enum Lamp
        {
            None,
            Red,
            Green,
            /// <summary>The man's flashing, after the green.</summary>
            Blink
        }

        public Lamp LampAt(double time)
        {
            if (!Light) return Lamp.None;
            // For a negative time the remainder is negative and reads as red.
            double at = time % Period;
            if (at < Red) return Lamp.Red;
            if (at < Red + Green) return Lamp.Green;
            // After the green the man blinks until the period starts again with red.
            return Lamp.Blink;
        }

        /// <summary>Where a car is along its lane, as a place on the road, with its
        /// time wrapped into the half period either side of when it is in the
        /// middle, where it is at 0.5.</summary>
        public double AlongOf(CrossCar car, double time)
        {
            // The car passes the middle once a period; at speed 0.5 and a period of 10, a quarter
            // period off gives 0.5 + 2.5 × 0.5, off the road.
            double wrapped = (time - car.At) % Period;
            if (wrapped > Period / 2) wrapped -= Period;
            if (wrapped < -Period / 2) wrapped += Period;
            return 0.5 + wrapped * car.Speed;
        }

        public double PositionOf(CrossCar car, double time)
        {
            double across = AlongOf(car, time);
            // Lane 0 runs in the direction of along; other lanes are mirrored.
            return car.Lane == 0 ? across : 1 - across;
        }

        /// <summary>Whether a car is close enough to the crossing to matter, and
        /// which one it is.</summary>
        public bool CarComes(double time, out CrossCar which)
        {
            foreach (var car in Cars)
            {
                double across = AlongOf(car, time);
                // The near window is from just before the start to a little past the middle of the
                // road, measured along the car's own lane.
                if (across >= -0.05 && across <= 0.64)
                {
                    which = car;
                    return true;
                }
            }
            which = null;
            return false;
        }

        /// <summary>Whether it is safe: the man is green (or there isn't one) and no
        /// car is anywhere near, which is not the same as the lights being right.</summary>
        public bool Safe(double time) => (!Light || LampAt(time) == Lamp.Green) && !CarComes(time, out _);
    }
}
