/*
 * Checks EventBus: a subscriber receives events of its type until its subscription is disposed,
 * with MissionTracker publishing its mission events on the same bus, and a handler that throws is
 * logged while the other handlers still run.
 */
using System.Collections.Generic;
using DralaRia.Core.Events;
using DralaRia.Core.Logging;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;
using Xunit;

namespace DralaRia.Tests.Core
{
    public class EventBusTests
    {
        /// <summary>
        /// One collect objective that needs two apples, so a single signal gives progress 1 without
        /// completing the mission.
        /// </summary>
        static MissionDefinition Mission(string id) => new MissionDefinition
        {
            Id = id,
            Objectives = { new ObjectiveDefinition { Id = "o1", Type = "collect", Target = "apple", RequiredCount = 2 } },
        };

        [Fact]
        public void MissionEventsReachSubscriberUntilUnsubscribed()
        {
            var bus = new EventBus(NullLog.Instance);
            var tracker = new MissionTracker(new[] { Mission("m1"), Mission("m2") }, bus);
            var started = new List<string>();
            var progressed = new List<int>();
            var subscription = bus.Subscribe<MissionStartedEvent>(e => started.Add(e.MissionId));
            bus.Subscribe<ObjectiveProgressedEvent>(e => progressed.Add(e.Progress));

            tracker.Start("m1");
            tracker.Signal(new MissionSignal("collect", "apple"));
            // Disposing ends only the MissionStarted subscription; the progress handler stays
            // subscribed, and the start of m2 is not seen.
            subscription.Dispose();
            tracker.Start("m2");

            Assert.Equal(new[] { "m1" }, started);
            // One signal was sent, so progress is 1 of the 2 apples needed.
            Assert.Equal(new[] { 1 }, progressed);
        }

        [Fact]
        public void HandlerThatThrowsIsLoggedAndOthersStillRun()
        {
            var log = new ListLog();
            var bus = new EventBus(log);
            var seen = 0;
            // Throws on every call; the bus catches it, writes it to the log's Error, and still
            // calls the next handler.
            bus.Subscribe<MissionStartedEvent>(_ => throw new System.InvalidOperationException("boom"));
            bus.Subscribe<MissionStartedEvent>(_ => seen++);

            bus.Publish(new MissionStartedEvent("m1"));

            Assert.Equal(1, seen);
            Assert.Contains(log.Errors, line => line.Contains("boom"));
        }

        /// <summary>
        /// Keeps only error messages, so the test can search them for the exception text.
        /// </summary>
        sealed class ListLog : ILog
        {
            public readonly List<string> Errors = new List<string>();
            public void Info(string message) { }
            public void Warn(string message) { }
            public void Error(string message) => Errors.Add(message);
        }
    }
}
