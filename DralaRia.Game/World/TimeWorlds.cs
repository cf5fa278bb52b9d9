using DralaRia.Content;
using DralaRia.MiniGames.Definitions;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Where each time trip lands, with the trip catalogue and the number words used
    /// for the trips.
    /// </summary>
    public sealed class TimeWorlds
    {
        /// <summary>
        /// <paramref name="numbers"/> may be null, in which case a trip's own words are used.
        /// </summary>
        public TimeWorlds(TimeTripCatalog trips, NumberWords numbers)
        {
            Trips = trips;
            Numbers = numbers;
        }

        public TimeTripCatalog Trips { get; }

        public NumberWords Numbers { get; }

        readonly System.Collections.Generic.Dictionary<string, Landing> _landings
            = new System.Collections.Generic.Dictionary<string, Landing>();

        /// <summary>
        /// A second landing for the same world replaces the first.
        /// </summary>
        public void Add(string world, Landing landing) => _landings[world] = landing;

        public bool TryGet(string world, out Landing landing) => _landings.TryGetValue(world, out landing);

        /// <summary>
        /// The two number words of a trip, falling back to the trip's own words where
        /// there are none.
        /// </summary>
        public string[] WordsFor(TimeTrip trip)
        {
            var pair = trip.Pairs();
            // Each word falls back to the trip's own on its own, when there are no number words or
            // the lookup gives null.
            return new[] { Numbers?.Pair(pair[0]) ?? pair[0], Numbers?.Pair(pair[1]) ?? pair[1] };
        }

        /// <summary>Where a trip lands, and the time machine that goes with it.</summary>
        public readonly struct Landing
        {
            public readonly Vector3 Position;
            public readonly Quaternion Rotation;
            public readonly TimeTravelShow Machine;

            /// <summary>
            /// Only a turn about the upright axis is kept.
            /// </summary>
            public Landing(Vector3 position, float yaw, TimeTravelShow machine)
            {
                Position = position;
                Rotation = Quaternion.Euler(0, yaw, 0);
                Machine = machine;
            }
        }
    }
}
