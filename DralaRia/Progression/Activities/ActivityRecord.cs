/*
 * Keeps each seat's activity progress in memory, keyed first by seat number and then by activity
 * id compared ordinally: which activities are passed, the run length asked of each, the last
 * standing at each card and which items have been offered. Writers build a seat's inner map or set
 * the first time it is touched and ignore null or empty ids. Changed is raised by run-length,
 * standing and offer edits, and Passed only by Record. Load and the Save methods turn seat numbers
 * into invariant-culture strings and back, and standings travel as six-int arrays whose order
 * SaveStandings and Load share.
 */
namespace DralaRia.Progression.Activities
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The votes a seat has cast about the play screen: likes, dislikes and skips.
    /// </summary>
    public readonly struct VoteTally
    {
        public readonly int Likes;
        public readonly int Dislikes;
        public readonly int Skipped;

        public VoteTally(int likes, int dislikes, int skipped)
        {
            Likes = likes;
            Dislikes = dislikes;
            Skipped = skipped;
        }
    }

    /// <summary>
    /// How a seat stands in an activity: the level it plays at and the
    /// pressure on its run length.
    /// </summary>
    public readonly struct ActivityStanding
    {
        public readonly int Level;
        public readonly int Pressure;

        // The last run at this card: how many right out of how many.
        public readonly int LastCorrect;
        public readonly int LastQuestions;

        // The best run a seat has ever put at a card — its winning streak, and
        // its best star count out of three. Absent where an old save never
        // wrote it, which loads as zero — the same a fresh card gives.
        public readonly int BestStreak;
        public readonly int BestStars;

        /// <summary>
        /// Only the best-run fields are clamped: a bestStreak of -2 stores 0, and a bestStars of 5
        /// stores 3 while -1 stores 0. The optional parameters let four-value saves load with both
        /// best fields at zero.
        /// </summary>
        public ActivityStanding(
            int level,
            int pressure,
            int lastCorrect,
            int lastQuestions,
            int bestStreak = 0,
            int bestStars = 0)
        {
            Level = level;
            Pressure = pressure;
            LastCorrect = lastCorrect;
            LastQuestions = lastQuestions;
            BestStreak = Math.Max(0, bestStreak);
            BestStars = Math.Max(0, Math.Min(3, bestStars));
        }

        /// <summary>
        /// A default standing has LastQuestions 0, so the value Standing returns for an unplayed
        /// card reads as not played.
        /// </summary>
        public bool HasPlayed => LastQuestions > 0;

        /// <summary>
        /// The stars a run earns: none for a run not passed, three
        /// for a flawless run, otherwise one below the midpoint between the
        /// pass mark and a full score and two from there up.
        /// </summary>
        public static int StarsFor(int correct, int steps, int needed, bool passed)
        {
            // A failed run or one with no steps earns nothing, so the midpoint test below never
            // runs on an empty run.
            if (!passed || steps <= 0)
            {
                return 0;
            }

            // Doubling correct and comparing it with needed plus steps tests against their
            // midpoint without integer division. With needed 6 and steps 10 the midpoint is 8: 7
            // right gives 14 < 16 and one star, 8 right gives 16 and two stars, and 10 right skips
            // this line for three.
            if (correct < steps) return correct * 2 < needed + steps ? 1 : 2;
            return 3;
        }
    }

    /// <summary>
    /// Which activities each seat has passed, with its run lengths, standings
    /// and the items it has been offered, for the save.
    /// </summary>
    public sealed class ActivityRecord
    {
        /// <summary>
        /// Its keys are also what Seats lists, so a seat with only run lengths, standings or offers
        /// does not appear there.
        /// </summary>
        private readonly Dictionary<int, HashSet<string>> _passed = new Dictionary<int, HashSet<string>>();

        // The run length each seat has been asked to go to, per activity.
        private readonly Dictionary<int, Dictionary<string, int>> _runLengths =
            new Dictionary<int, Dictionary<string, int>>();

        // How this seat last stood at each card — see ActivityStanding.
        private readonly Dictionary<int, Dictionary<string, ActivityStanding>> _standings =
            new Dictionary<int, Dictionary<string, ActivityStanding>>();

        // The items each seat has been offered under each activity.
        private readonly Dictionary<int, Dictionary<string, HashSet<string>>> _offered =
            new Dictionary<int, Dictionary<string, HashSet<string>>>();

        /// <summary>The seats this record holds work for, for the save.</summary>
        public IEnumerable<int> Seats => _passed.Keys;

        /// <summary>
        /// Raised after a run length or standing is stored, after an item is newly offered and
        /// after an activity's offers are forgotten. Record and RecordQuietly do not raise it,
        /// while Load stores standings through SetStanding and so raises it once per loaded
        /// standing.
        /// </summary>
        public event Action Changed;

        /// <summary>
        /// Raised by Record with the seat and id, and only when that id was not already passed for
        /// that seat.
        /// </summary>
        public event Action<int, string> Passed;

        /// <summary>
        /// A null id, or a seat with no set yet, reads as not passed.
        /// </summary>
        public bool HasPassed(int seat, string activityId) =>
            activityId != null && _passed.TryGetValue(seat, out HashSet<string> set) && set.Contains(activityId);

        public bool Record(int seat, string activityId)
        {
            if (string.IsNullOrEmpty(activityId))
            {
                return false;
            }

            if (!_passed.TryGetValue(seat, out HashSet<string> set))
            {
                set = new HashSet<string>(StringComparer.Ordinal);
                _passed[seat] = set;
            }

            // HashSet.Add returns false for an id already present, so a repeat pass returns false
            // and raises no event.
            if (!set.Add(activityId))
            {
                return false;
            }

            Passed?.Invoke(seat, activityId);
            return true;
        }

        /// <summary>The activities still outstanding, in the listed order.</summary>
        public List<string> Missing(int seat, IEnumerable<string> required)
        {
            var missing = new List<string>();
            // Duplicates in required are listed once, at their first position: for A, B, A with B
            // passed, the result is just A. A null id counts as not passed and is also listed
            // once.
            foreach (string activityId in required)
            {
                if (!HasPassed(seat, activityId) && !missing.Contains(activityId))
                {
                    missing.Add(activityId);
                }
            }

            return missing;
        }

        /// <summary>The run length a seat is playing at, or <paramref name="fallback"/> where none is.</summary>
        public int RunLength(int seat, string activityId, int fallback)
        {
            // Returns fallback for a null id, an unknown seat or an activity never set for that
            // seat; a stored value, even zero, wins over fallback.
            if (activityId != null
                && _runLengths.TryGetValue(seat, out Dictionary<string, int> lengths)
                && lengths.TryGetValue(activityId, out int length))
            {
                return length;
            }

            return fallback;
        }

        public void SetRunLength(int seat, string activityId, int length)
        {
            if (string.IsNullOrEmpty(activityId))
            {
                return;
            }

            if (!_runLengths.TryGetValue(seat, out Dictionary<string, int> lengths))
            {
                lengths = new Dictionary<string, int>(StringComparer.Ordinal);
                _runLengths[seat] = lengths;
            }

            // Overwrites any earlier length and raises Changed even when the value is the same.
            lengths[activityId] = length;
            Changed?.Invoke();
        }

        /// <summary>How a seat stands at a card, or nothing where they have not played it.</summary>
        public ActivityStanding Standing(int seat, string activityId)
        {
            if (activityId != null
                && _standings.TryGetValue(seat, out Dictionary<string, ActivityStanding> standings)
                && standings.TryGetValue(activityId, out ActivityStanding standing))
            {
                return standing;
            }

            // default is a standing of all zeros, so HasPlayed is false and both best fields read
            // as zero.
            return default;
        }

        public void SetStanding(int seat, string activityId, ActivityStanding standing)
        {
            if (string.IsNullOrEmpty(activityId))
            {
                return;
            }

            if (!_standings.TryGetValue(seat, out Dictionary<string, ActivityStanding> standings))
            {
                standings = new Dictionary<string, ActivityStanding>(StringComparer.Ordinal);
                _standings[seat] = standings;
            }

            // Replaces the whole standing, so a caller that wants to keep the best streak and
            // stars must carry them over in the value it passes.
            standings[activityId] = standing;
            Changed?.Invoke();
        }

        /// <summary>Whether an item has already been offered to a seat under an activity.</summary>
        public bool WasOffered(int seat, string activityId, string itemId)
        {
            // Each step of the chain stops early with false: a null id, a seat never offered
            // anything, or an activity with no set.
            return activityId != null
                && itemId != null
                && _offered.TryGetValue(seat, out var byActivity)
                && byActivity.TryGetValue(activityId, out var items)
                && items.Contains(itemId);
        }

        public void Offer(int seat, string activityId, string itemId)
        {
            if (string.IsNullOrEmpty(activityId) || string.IsNullOrEmpty(itemId))
            {
                return;
            }

            if (!_offered.TryGetValue(seat, out var byActivity))
            {
                byActivity = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
                _offered[seat] = byActivity;
            }

            if (!byActivity.TryGetValue(activityId, out var items))
            {
                items = new HashSet<string>(StringComparer.Ordinal);
                byActivity[activityId] = items;
            }

            // Changed fires only when the item is new for this seat and activity, so offering the
            // same item again is silent.
            if (items.Add(itemId))
            {
                Changed?.Invoke();
            }
        }

        public int OfferedCount(int seat, string activityId)
        {
            return activityId != null
                && _offered.TryGetValue(seat, out var byActivity)
                && byActivity.TryGetValue(activityId, out var items)
                ? items.Count
                : 0;
        }

        public void ForgetOffered(int seat, string activityId)
        {
            // Drops the whole set for the activity, so OfferedCount falls to zero and the items
            // can be offered again. Changed fires only if there was a set to remove.
            if (activityId != null
                && _offered.TryGetValue(seat, out var byActivity)
                && byActivity.Remove(activityId))
            {
                Changed?.Invoke();
            }
        }

        public void LoadOffered(
            IDictionary<string, Dictionary<string, HashSet<string>>> offered)
        {
            // Clears before the null check, so loading null leaves no offers at all; no Changed is
            // raised.
            _offered.Clear();
            if (offered == null)
            {
                return;
            }

            foreach (var seat in offered)
            {
                // Seat keys that do not parse as integers, and null seat maps, are skipped rather
                // than failing the load.
                if (!TrySeat(seat.Key, out int seatNumber) || seat.Value == null)
                {
                    continue;
                }

                var byActivity = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
                foreach (var activity in seat.Value)
                {
                    if (!string.IsNullOrEmpty(activity.Key) && activity.Value != null)
                    {
                        // Each kept set is copied with an ordinal comparer, so later edits do not
                        // reach the caller's data.
                        byActivity[activity.Key] = new HashSet<string>(activity.Value, StringComparer.Ordinal);
                    }
                }

                _offered[seatNumber] = byActivity;
            }
        }

        public Dictionary<string, Dictionary<string, HashSet<string>>> SaveOffered()
        {
            var saved = new Dictionary<string, Dictionary<string, HashSet<string>>>();
            foreach (var seat in _offered)
            {
                var byActivity = new Dictionary<string, HashSet<string>>();
                foreach (var activity in seat.Value)
                {
                    // Empty item sets are left out, and a seat whose sets are all empty is left
                    // out entirely, so the save holds only real offers.
                    if (activity.Value.Count > 0)
                    {
                        byActivity[activity.Key] = new HashSet<string>(activity.Value);
                    }
                }

                if (byActivity.Count > 0)
                {
                    saved[seat.Key.ToString(CultureInfo.InvariantCulture)] = byActivity;
                }
            }

            return saved;
        }

        /// <summary>Records a finished activity without announcing it.</summary>
        public bool RecordQuietly(int seat, string activityId)
        {
            // Same storage as Record without the Passed event; it still returns true only for a
            // new pass.
            if (string.IsNullOrEmpty(activityId))
            {
                return false;
            }

            if (!_passed.TryGetValue(seat, out HashSet<string> set))
            {
                set = new HashSet<string>(StringComparer.Ordinal);
                _passed[seat] = set;
            }

            return set.Add(activityId);
        }

        public bool AnyonePassed(string activityId)
        {
            foreach (HashSet<string> set in _passed.Values)
            {
                if (set.Contains(activityId))
                {
                    return true;
                }
            }

            return false;
        }

        public void Load(
            IDictionary<string, HashSet<string>> saved,
            IDictionary<string, Dictionary<string, int>> runLengths = null,
            IDictionary<string, Dictionary<string, int[]>> standings = null)
        {
            // All three tables are cleared first, so an argument left null leaves its table empty.
            // Offers are not touched here; they load through LoadOffered.
            _passed.Clear();
            _runLengths.Clear();
            _standings.Clear();
            if (standings != null)
            {
                foreach (KeyValuePair<string, Dictionary<string, int[]>> seat in standings)
                {
                    // Standings go in through SetStanding, which skips null or empty activity ids.
                    if (!TrySeat(seat.Key, out int seatNumber) || seat.Value == null) continue;
                    foreach (KeyValuePair<string, int[]> standing in seat.Value)
                    {
                        // Arrays shorter than four are skipped. A fifth or sixth entry, absent in
                        // older saves, loads as zero, and the constructor clamps both.
                        if (standing.Value == null || standing.Value.Length < 4) continue;
                        SetStanding(seatNumber, standing.Key, new ActivityStanding(
                            standing.Value[0], standing.Value[1], standing.Value[2], standing.Value[3],
                            standing.Value.Length >= 5 ? standing.Value[4] : 0,
                            standing.Value.Length >= 6 ? standing.Value[5] : 0));
                    }
                }
            }

            if (saved != null)
            {
                foreach (KeyValuePair<string, HashSet<string>> seat in saved)
                {
                    if (TrySeat(seat.Key, out int seatNumber) && seat.Value != null)
                    {
                        // Each seat's set is copied with an ordinal comparer, matching the sets
                        // Record builds.
                        _passed[seatNumber] = new HashSet<string>(seat.Value, StringComparer.Ordinal);
                    }
                }
            }

            if (runLengths != null)
            {
                foreach (KeyValuePair<string, Dictionary<string, int>> seat in runLengths)
                {
                    if (TrySeat(seat.Key, out int seatNumber) && seat.Value != null)
                    {
                        // Run lengths are copied as saved, with no range check on the values.
                        _runLengths[seatNumber] = new Dictionary<string, int>(seat.Value, StringComparer.Ordinal);
                    }
                }
            }
        }

        public Dictionary<string, Dictionary<string, int>> SaveRunLengths()
        {
            var saved = new Dictionary<string, Dictionary<string, int>>();
            foreach (KeyValuePair<int, Dictionary<string, int>> seat in _runLengths)
            {
                // Each seat's map is copied, so callers can change the result without touching the
                // record.
                saved[seat.Key.ToString(CultureInfo.InvariantCulture)] =
                    new Dictionary<string, int>(seat.Value);
            }

            return saved;
        }

        public Dictionary<string, Dictionary<string, int[]>> SaveStandings()
        {
            var saved = new Dictionary<string, Dictionary<string, int[]>>();
            foreach (KeyValuePair<int, Dictionary<string, ActivityStanding>> seat in _standings)
            {
                var seatStandings = new Dictionary<string, int[]>();
                foreach (KeyValuePair<string, ActivityStanding> standing in seat.Value)
                {
                    // This order must match the indices Load reads: level, pressure, last correct,
                    // last questions, best streak, best stars.
                    seatStandings[standing.Key] = new[]
                    {
                        standing.Value.Level, standing.Value.Pressure, standing.Value.LastCorrect,
                        standing.Value.LastQuestions, standing.Value.BestStreak, standing.Value.BestStars,
                    };
                }

                saved[seat.Key.ToString(CultureInfo.InvariantCulture)] = seatStandings;
            }

            return saved;
        }

        /// <summary>
        /// NumberStyles.Integer accepts surrounding whitespace and a leading sign, so " 2 " gives
        /// seat 2 and "-1" gives seat -1; a key such as "two" fails and its seat is skipped.
        /// </summary>
        private static bool TrySeat(string key, out int seat) =>
            int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out seat);

        public Dictionary<string, HashSet<string>> Save()
        {
            var saved = new Dictionary<string, HashSet<string>>();
            foreach (KeyValuePair<int, HashSet<string>> seat in _passed)
            {
                // Seat numbers become invariant-culture strings, the form TrySeat reads back.
                saved[seat.Key.ToString(CultureInfo.InvariantCulture)] = new HashSet<string>(seat.Value);
            }

            return saved;
        }
    }
}
