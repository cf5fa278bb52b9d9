/*
 * Collects time trips from JSON into a catalog that allows at most one trip per year and keeps its
 * list sorted by year. Add validates each trip against TimeYears and the required text keys,
 * stores it in a year dictionary for ForYear, then re-sorts the list. CheckWords confirms that a
 * NumberWords source has a word for each two-digit pair of every trip's year. The loader shown
 * here does not call it, so a caller must do so separately.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.Persistence;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>
    /// The trips the time machines can take, one per year, kept in year order.
    /// </summary>
    public sealed class TimeTripCatalog
    {
        /// <summary>
        /// This list and _byYear hold the same trips, the list for ordered reading and the
        /// dictionary for lookup by year; Add writes to both.
        /// </summary>
        private readonly List<TimeTrip> _trips = new List<TimeTrip>();
        private readonly Dictionary<int, TimeTrip> _byYear = new Dictionary<int, TimeTrip>();

        public IReadOnlyList<TimeTrip> Trips
        {
            get { return _trips; }
        }

        public void Add(TimeTrip trip)
        {
            if (trip == null || string.IsNullOrWhiteSpace(trip.Id))
            {
                throw new FormatException("A time trip needs an id.");
            }

            // TimeYears.IsValid rejects 0 and -10000 and anything outside -19999 to 2999.
            if (!TimeYears.IsValid(trip.Year))
            {
                throw new FormatException("Time trip '" + trip.Id + "' needs a year from 9999 a. C. to 2999 (and never 0).");
            }

            if (string.IsNullOrWhiteSpace(trip.World) || string.IsNullOrWhiteSpace(trip.PlaceKey)
                                                      || string.IsNullOrWhiteSpace(trip.EventKey) || string.IsNullOrWhiteSpace(trip.StoryKey))
            {
                throw new FormatException("Time trip '" + trip.Id + "' needs a world, a place, an event and a story.");
            }

            // A repeated year is rejected before either collection changes, so the list and the
            // dictionary stay in step.
            if (_byYear.ContainsKey(trip.Year))
            {
                throw new FormatException(string.Format("Two time trips go to {0}.", trip.Year));
            }

            _byYear[trip.Year] = trip;
            _trips.Add(trip);
            // The list is re-sorted on each Add, so trips come out in year order whatever order
            // the file lists them: adding 1989 and then -500 gives [-500, 1989].
            _trips.Sort((a, b) => a.Year.CompareTo(b.Year));
        }

        /// <summary>The trip to this year, or null when there is none.</summary>
        public TimeTrip ForYear(int year)
        {
            // Returns null when no trip lands in that year.
            return _byYear.TryGetValue(year, out var trip) ? trip : null;
        }

        /// <summary>
        /// Checks that each digit pair of every trip's year has a number word.
        /// </summary>
        public void CheckWords(NumberWords words)
        {
            foreach (var trip in _trips)
            {
                // Pairs splits the four-digit amount: 1989 gives "19" and "89", and -10019 has an
                // amount of 19, giving "00" and "19".
                foreach (var pair in trip.Pairs())
                {
                    // The first pair without a word stops the check and names both the trip and
                    // the pair.
                    if (words.Pair(pair) == null)
                    {
                        throw new FormatException("Time trip '" + trip.Id + "': no number word for " + pair + ".");
                    }
                }
            }
        }
    }

    public static class TimeTripsLoader
    {
        public static TimeTripCatalog Load(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new FormatException("The time trips content is empty.");
            }

            // Content such as the literal null deserializes to null and is reported here.
            var file = JsonConvert.DeserializeObject<TimeTripsFile>(json, SaveSerializer.Settings)
                       ?? throw new FormatException("The time trips content could not be read.");

            var catalog = new TimeTripCatalog();
            foreach (var trip in file.Trips)
            {
                catalog.Add(trip);
            }

            // An empty trips list gets past Add with nothing to reject, so it is caught here.
            if (catalog.Trips.Count == 0)
            {
                throw new FormatException("The time machines need at least one trip.");
            }

            return catalog;
        }

        public sealed class TimeTripsFile
        {
            public int Version { get; set; }

            public List<TimeTrip> Trips { get; set; } = new List<TimeTrip>();
        }
    }
}
