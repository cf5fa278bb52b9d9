/*
 * Tests for MinigameStatsRecorder, which turns per-activity play events and GameVotes into a
 * MinigameStatsSnapshot. Each test drives the recorder with a fixed clock, then checks the
 * snapshot rows, the JSON export and import round trip, how bad input is clamped or dropped, which
 * events fire, and the camelCase, null-omitting JSON shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.Progression.Activities;
using DralaRia.Stats;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DralaRia.Tests.Stats
{
    public class MinigameStatsTests
    {
        /// <summary>
        /// Fixed clock passed to every recorder; the tests expect LastPlayed to be this value's
        /// calendar day in yyyy-MM-dd form, with the time of day dropped.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 10, 17, 23, 30, 0);

        /// <summary>Played the way 008 ActivityService counts a game: opened, two rounds, one finished and one abandoned.</summary>
        static MinigameStatsRecorder Played(GameVotes votes = null)
        {
            var stats = new MinigameStatsRecorder("0.46", votes, () => Day);
            stats.Opened("activity.coins");
            stats.RoundStarted("activity.coins");
            stats.RoundFinished("activity.coins", true, 30, 3);
            stats.RoundStarted("activity.coins");
            // The abandoned round still counts toward the timed rounds, so the average session
            // time is (30 + 10) / 2 = 20 seconds.
            stats.RoundAbandoned("activity.coins", 10);
            return stats;
        }

        [Fact]
        public void CountersAndVotesMakeTheSnapshot()
        {
            var votes = new GameVotes();
            votes.Vote(0, "activity.coins", true);
            votes.Vote(1, "activity.coins", false);
            votes.Skip(0, "activity.clock");

            var snapshot = Played(votes).Snapshot();

            Assert.Equal("0.46", snapshot.GameVersion);
            // Rows come back sorted by activity id, and a skip vote alone is enough to create a
            // row.
            Assert.Equal(new[] { "activity.clock", "activity.coins" }, snapshot.Activities.Select(a => a.ActivityId));
            var clock = snapshot.Activities[0];
            // The clock row was never played, so it has no best level and no last-played date.
            Assert.Equal((1, 0, null, null), (clock.Skipped, clock.Opened, clock.BestLevel, clock.LastPlayed));
            var coins = snapshot.Activities[1];
            Assert.Equal((1, 1, 0), (coins.Likes, coins.Dislikes, coins.Skipped));
            Assert.Equal((1, 2, 1, 1, 0, 1), (coins.Opened, coins.SessionsStarted, coins.SessionsFinished, coins.Passed, coins.Failed, coins.Abandoned));
            Assert.Equal(3, coins.BestLevel);
            Assert.Equal(20.0, coins.AverageSessionSeconds);
            Assert.Equal("2026-10-17", coins.LastPlayed);
        }

        [Fact]
        public void ExportedCountersImportIntoTheSameSnapshot()
        {
            // 008 MinigameStatsFile writes ExportJson whenever the counters change.
            var stats = new MinigameStatsRecorder("0.46", null, () => Day);
            string saved = null;
            // The handler exports after every counter change, so saved holds the state after the
            // last call.
            stats.CountersChanged += () => saved = stats.ExportJson();
            stats.Opened("activity.coins");
            stats.RoundFinished("activity.coins", false, 12.5, 2);

            var loaded = new MinigameStatsRecorder("0.46", null, () => Day);
            loaded.ImportJson(saved);
            Assert.Equal(stats.Snapshot().ToJson(), loaded.Snapshot().ToJson());
        }

        [Fact]
        public void BadCacheGivesAnEmptyOrCleanedHistory()
        {
            var stats = Played();
            // Unparseable JSON clears the history, including the counters recorded by Played.
            stats.ImportJson("{ not json");
            Assert.Empty(stats.Snapshot().Activities);
            stats.ImportJson("""
                { "version": 1, "games": { "activity.coins": { "opened": -4, "passed": 2, "seconds": "NaN", "timedRounds": 1,
                  "bestLevel": -1, "lastPlayed": "17/10/2026" }, "activity.none": null } }
                """);

            // The null activity entry is dropped. The negative count becomes 0, the NaN seconds
            // give an average of 0.0, and the negative level and the wrongly formatted date both
            // become null.
            var row = Assert.Single(stats.Snapshot().Activities);
            Assert.Equal((0, 2, null, 0.0, null), (row.Opened, row.Passed, row.BestLevel, row.AverageSessionSeconds, row.LastPlayed));
        }

        [Fact]
        public void RoundTimesAndLevelsAreKeptWithinBounds()
        {
            var stats = new MinigameStatsRecorder("0.46", null, () => Day);
            stats.RoundFinished("a", true, double.NaN, 5);
            stats.RoundFinished("a", true, -3, 2);
            // Ten hours is longer than the limit, so this round is clamped to MaxRoundSeconds.
            stats.RoundFinished("a", true, 10 * 60 * 60);
            stats.RoundAbandoned("a", 800);
            stats.Opened("");
            stats.RoundStarted(null);

            // The empty and null ids must add no row.
            var row = Assert.Single(stats.Snapshot().Activities);
            // The level still counts even though its round time was NaN.
            Assert.Equal(5, row.BestLevel);
            // Dividing by two means the NaN and negative times are left out of the timed rounds,
            // while the clamped round and the 800-second abandoned round are kept.
            Assert.Equal((MinigameStatsRecorder.MaxRoundSeconds + 800) / 2, row.AverageSessionSeconds);
        }

        [Fact]
        public void VotesRaiseChangedButNotCountersChanged()
        {
            var votes = new GameVotes();
            var stats = new MinigameStatsRecorder("0.46", votes, () => Day);
            var events = new List<string>();
            stats.CountersChanged += () => events.Add("counters");
            stats.Changed += () => events.Add("changed");

            votes.Vote(0, "a", true);
            stats.Opened("a");

            // A vote raises only Changed. Opened raises CountersChanged first and then Changed.
            Assert.Equal(new[] { "changed", "counters", "changed" }, events);
        }

        [Fact]
        public void SnapshotJsonHasTheShapeTheStatsUploadSends()
        {
            // 006 StatsUploader sends this text as is to PUT v1/stats/minigames; the client's JSON is
            // camelCase and leaves nulls out.
            var votes = new GameVotes();
            votes.Vote(0, "activity.clock", true);
            var json = JObject.Parse(Played(votes).Snapshot().ToJson());

            // The properties must appear in this order.
            Assert.Equal(new[] { "schemaVersion", "gameVersion", "activities" }, json.Properties().Select(p => p.Name));
            Assert.Equal(MinigameStatsSnapshot.CurrentSchemaVersion, (int)json["schemaVersion"]);
            var rows = (JArray)json["activities"];
            // The clock row leaves out bestLevel and lastPlayed because null values are omitted.
            Assert.Equal(new[] { "activityId", "likes", "dislikes", "skipped", "opened", "sessionsStarted", "sessionsFinished",
                "passed", "failed", "abandoned", "averageSessionSeconds" }, ((JObject)rows[0]).Properties().Select(p => p.Name));
            var played = (JObject)rows[1];
            Assert.Equal(JTokenType.Integer, played["bestLevel"].Type);
            // The average stays a float even when it is a whole number like 20.0.
            Assert.Equal(JTokenType.Float, played["averageSessionSeconds"].Type);
            Assert.Equal("2026-10-17", (string)played["lastPlayed"]);
            // FromJson reads the uploaded text back to the same average.
            Assert.Equal(20.0, MinigameStatsSnapshot.FromJson(json.ToString()).Activities[1].AverageSessionSeconds);
        }
    }
}
