using System;
using System.Collections.Generic;
using System.Globalization;
using DralaRia.Progression.Activities;
using Newtonsoft.Json;

namespace DralaRia.Stats
{
    /// <summary>
    /// Counts how each minigame is played, for the adult dashboard. Presentation code calls
    /// <see cref="Opened"/>, <see cref="RoundStarted"/>, <see cref="RoundFinished"/> and
    /// <see cref="RoundAbandoned"/>; the recorder owns the numbers, the snapshot and the small
    /// cache. It listens to the existing vote tracker because votes are progression
    /// history, not presentation state.
    /// </summary>
    public sealed class MinigameStatsRecorder : IMinigameStats
    {
        /// <summary>
        /// The invariant culture and this fixed pattern keep saved and cached dates comparable and
        /// parseable, whatever locale the device runs in.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd";
        private const int FileVersion = 1;

        /// <summary>No real game round is measured in centuries; a bad clock still must not poison averages.</summary>
        public const double MaxRoundSeconds = 2 * 60 * 60;

        private readonly string _gameVersion;
        private readonly GameVotes _votes;
        private readonly Func<DateTime> _now;
        private readonly Dictionary<string, Counters> _games =
            new Dictionary<string, Counters>(StringComparer.Ordinal);

        /// <param name="votes">Optional so minigames can be measured without the progression scene.</param>
        /// <param name="now">Injected clock: lets a test cross midnight and keep "today" honest.</param>
        public MinigameStatsRecorder(string gameVersion,
                                     GameVotes votes = null,
                                     Func<DateTime> now = null)
        {
            _gameVersion = gameVersion ?? "";
            _votes = votes;
            _now = now ?? (() => DateTime.Now);
            // Votes raise only Changed, never CountersChanged, so listeners to CountersChanged see
            // play activity alone.
            if (_votes != null) _votes.Changed += () => Changed?.Invoke();
        }

        /// <summary>Fires only when a play counter moves, not for every vote.</summary>
        public event Action CountersChanged;

        public event Action Changed;

        public void Opened(string activityId)
        {
            // A null or empty id is ignored rather than thrown, so a round with no id never
            // reaches the counters.
            var game = For(activityId); if (game == null) return;
            game.Opened++;
            Touch();
        }

        public void RoundStarted(string activityId)
        {
            var game = For(activityId); if (game == null) return;
            game.Started++;
            // A round that is started but never finished or abandoned still marks the day as
            // played.
            game.LastPlayed = Today();
            Touch();
        }

        public void RoundFinished(string activityId, bool passed, double seconds, int level = 0)
        {
            var game = For(activityId); if (game == null) return;
            game.Finished++;
            // Every finished round lands in exactly one of Passed or Failed, so Passed + Failed
            // equals Finished for counts built here.
            if (passed) game.Passed++; else game.Failed++;
            Timed(game, seconds, level);
        }

        public void RoundAbandoned(string activityId, double seconds, int level = 0)
        {
            var game = For(activityId); if (game == null) return;
            game.Abandoned++;
            Timed(game, seconds, level);
        }

        /// <summary>Every title that is either played or voted gets a row, sorted for a stable screen.</summary>
        public MinigameStatsSnapshot Snapshot()
        {
            // The ordinal sorted set gives the dashboard the same row order on every device, and a
            // game both played and voted appears only once.
            var ids = new SortedSet<string>(_games.Keys, StringComparer.Ordinal);
            if (_votes != null) ids.UnionWith(_votes.VotedGames());

            var snapshot = new MinigameStatsSnapshot { GameVersion = _gameVersion };
            foreach (var id in ids)
            {
                var row = new MinigameActivityStats { ActivityId = id };
                if (_votes != null)
                {
                    var votes = _votes.Tally(id);
                    row.Likes = votes.Likes;
                    row.Dislikes = votes.Dislikes;
                    row.Skipped = votes.Skipped;
                }
                // A title with votes but no play keeps zero counters, a null best level and a null
                // last-played date.
                if (_games.TryGetValue(id, out var game))
                {
                    row.Opened = game.Opened;
                    row.SessionsStarted = game.Started;
                    row.SessionsFinished = game.Finished;
                    row.Passed = game.Passed;
                    row.Failed = game.Failed;
                    row.Abandoned = game.Abandoned;
                    // Zero means no level was reported, so it is shown as null, not as level 0.
                    row.BestLevel = game.BestLevel > 0 ? game.BestLevel : (int?)null;
                    // The average divides by timed rounds, not by finished rounds. For example 3
                    // timed rounds totalling 185 seconds give 61.7; with no timed round it is 0.
                    row.AverageSessionSeconds = game.TimedRounds > 0
                        ? Math.Round(game.Seconds / game.TimedRounds, 1) : 0.0;
                    row.LastPlayed = string.IsNullOrEmpty(game.LastPlayed) ? null : game.LastPlayed;
                }
                snapshot.Activities.Add(row);
            }
            return snapshot;
        }

        /// <summary>The private cache: a version number and the counters. No profile name enters, so
        /// deleting or renaming a profile leaves the history untouched.</summary>
        public string ExportJson()
        {
            // A sorted copy writes the games in a fixed order, so the same counters always produce
            // the same file text.
            return JsonConvert.SerializeObject(new FileData
            {
                Version = FileVersion,
                Games = new SortedDictionary<string, Counters>(_games, StringComparer.Ordinal)
            }, Formatting.Indented);
        }

        /// <summary>Replaces the counters with a cached copy. Missing or corrupt cache = empty history,
        /// never an exception: the adult screen must still open on day one.</summary>
        public void ImportJson(string json)
        {
            // Clearing first means every early return below leaves an empty history, never a mix
            // of old and new counters.
            _games.Clear();
            if (string.IsNullOrEmpty(json)) return;
            FileData data;
            try { data = JsonConvert.DeserializeObject<FileData>(json); }
            catch (JsonException) { return; }
            if (data?.Games == null) return;
            foreach (var item in data.Games)
            {
                // Entries without a key or a body are dropped one by one, so a single bad entry
                // costs only its own game.
                if (string.IsNullOrEmpty(item.Key) || item.Value == null) continue;
                _games[item.Key] = item.Value.Clean();
            }
        }

        private Counters For(string activityId)
        {
            if (string.IsNullOrEmpty(activityId)) return null;
            // Counters are created on first use, so any id passed in gets a row in the next
            // snapshot.
            if (!_games.TryGetValue(activityId, out var game)) _games[activityId] = game = new Counters();
            return game;
        }

        private void Timed(Counters game, double seconds, int level)
        {
            // NaN, zero and negative durations add nothing and do not count as timed rounds, so
            // they never pull the average down.
            if (!double.IsNaN(seconds) && seconds > 0)
            {
                // Each round adds at most MaxRoundSeconds, 7200 seconds; a 10-hour reading counts
                // as 2 hours.
                game.Seconds += Math.Min(seconds, MaxRoundSeconds);
                game.TimedRounds++;
            }
            // Best level only rises; a lower or zero level leaves it as it is.
            if (level > game.BestLevel) game.BestLevel = level;
            game.LastPlayed = Today();
            Touch();
        }

        private string Today()
        {
            return _now().ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// CountersChanged fires before Changed, so a listener on both sees the counter event
        /// first.
        /// </summary>
        private void Touch()
        {
            CountersChanged?.Invoke();
            Changed?.Invoke();
        }

        private sealed class FileData
        {
            [JsonProperty("version")] public int Version;
            [JsonProperty("games")] public SortedDictionary<string, Counters> Games;
        }

        private sealed class Counters
        {
            [JsonProperty("opened")] public int Opened;
            [JsonProperty("started")] public int Started;
            [JsonProperty("finished")] public int Finished;
            [JsonProperty("passed")] public int Passed;
            [JsonProperty("failed")] public int Failed;
            [JsonProperty("abandoned")] public int Abandoned;
            [JsonProperty("bestLevel")] public int BestLevel;
            [JsonProperty("seconds")] public double Seconds;
            [JsonProperty("timedRounds")] public int TimedRounds;
            [JsonProperty("lastPlayed")] public string LastPlayed;

            /// <summary>Hand-edited or old cache must not break the screen.</summary>
            public Counters Clean()
            {
                Opened = Math.Max(0, Opened);
                Started = Math.Max(0, Started);
                Finished = Math.Max(0, Finished);
                Passed = Math.Max(0, Passed);
                Failed = Math.Max(0, Failed);
                Abandoned = Math.Max(0, Abandoned);
                BestLevel = Math.Max(0, BestLevel);
                // A NaN or negative total becomes zero so averages stay finite; positive infinity
                // is left as it is.
                Seconds = double.IsNaN(Seconds) || Seconds < 0 ? 0.0 : Seconds;
                TimedRounds = Math.Max(0, TimedRounds);
                // A date not in yyyy-MM-dd form is dropped instead of being shown as text the
                // screen cannot read.
                if (LastPlayed != null
                    && !DateTime.TryParseExact(LastPlayed, DateFormat,
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out _)) LastPlayed = null;
                return this;
            }
        }
    }
}
