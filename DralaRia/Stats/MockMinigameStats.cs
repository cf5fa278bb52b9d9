/*
 * Serves the dashboard contract from scripted rows instead of live counters. Set replaces any row
 * with the same id by a copy, keeps the list in ordinal id order and raises Changed. Snapshot
 * hands out further copies, so no caller can alter the stored rows.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.Stats
{
    /// <summary>IMinigameStats provider for tests and screenshots: scripted rows, no files or clock.</summary>
    public sealed class MockMinigameStats : IMinigameStats
    {
        /// <summary>
        /// Kept sorted ordinally by ActivityId after every Set, the same row order the recorder's
        /// snapshot uses.
        /// </summary>
        private readonly List<MinigameActivityStats> _activities = new List<MinigameActivityStats>();

        public MockMinigameStats(string gameVersion = "0.0-mock")
        {
            GameVersion = gameVersion ?? "";
        }

        public string GameVersion { get; set; }

        public event Action Changed;

        public MockMinigameStats Set(MinigameActivityStats stats)
        {
            // A null row or empty id throws here, whereas the recorder silently ignores an empty
            // id.
            if (stats == null || string.IsNullOrEmpty(stats.ActivityId))
                throw new ArgumentException("An activity id is needed.", nameof(stats));
            // Removing first keeps one row per id: setting the same id twice leaves only the
            // second row.
            _activities.RemoveAll(a => a.ActivityId == stats.ActivityId);
            // Stores a copy, so later edits to the caller's object do not reach this provider.
            _activities.Add(stats.Copy());
            _activities.Sort((a, b) => string.CompareOrdinal(a.ActivityId, b.ActivityId));
            Changed?.Invoke();
            return this;
        }

        public void Clear()
        {
            _activities.Clear();
            Changed?.Invoke();
        }

        public MinigameStatsSnapshot Snapshot()
        {
            var snapshot = new MinigameStatsSnapshot { GameVersion = GameVersion };
            // Copies again, so a screen that edits a snapshot row leaves the scripted data
            // unchanged.
            foreach (var activity in _activities) snapshot.Activities.Add(activity.Copy());
            return snapshot;
        }

        /// <summary>A plausible first term: one title played often and loved, one disliked, one started and abandoned.</summary>
        public static MockMinigameStats Sample(string gameVersion = "0.46")
        {
            // Each Set returns this, so the calls chain; the rows end up ordered clock, coins,
            // fractions.
            return new MockMinigameStats(gameVersion)
                .Set(new MinigameActivityStats
                {
                    ActivityId = "activity.academy.coins", Likes = 2, Dislikes = 0, Skipped = 1,
                    Opened = 31, SessionsStarted = 27, SessionsFinished = 24, Passed = 19, Failed = 5,
                    Abandoned = 2, BestLevel = 12, AverageSessionSeconds = 184.5, LastPlayed = "2026-10-17"
                })
                .Set(new MinigameActivityStats
                {
                    ActivityId = "activity.academy.fractions", Likes = 0, Dislikes = 2, Skipped = 0,
                    Opened = 9, SessionsStarted = 5, SessionsFinished = 2, Passed = 0, Failed = 2,
                    Abandoned = 3, BestLevel = 3, AverageSessionSeconds = 61.2, LastPlayed = "2026-10-12"
                })
                .Set(new MinigameActivityStats
                {
                    ActivityId = "activity.academy.clock",
                    Opened = 3, SessionsStarted = 1, SessionsFinished = 0, Abandoned = 1,
                    AverageSessionSeconds = 22.0, LastPlayed = "2026-10-15"
                });
        }
    }
}
