/*
 * Exercises the mission tracker. Definitions are built in code, missions are started, paused and
 * resumed per mission and per seat, and MissionSignal values advance objectives whose type and
 * target match. The tests also cover the backpack over the tracker's prizes, NPC markers, saving
 * and loading MissionState lists through JSON, and the condition evaluator that gates missions
 * through RequirementCheck. A null bus is replaced by a fresh EventBus with NullLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.Core.Events;
using DralaRia.Core.Logging;
using DralaRia.Dialogue.Runtime;
using DralaRia.Missions.Conditions;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;
using Newtonsoft.Json;
using Xunit;

namespace DralaRia.Tests.Missions
{
    public class MissionTests
    {
        /// <summary>
        /// RequiredCount defaults to 1, so a single matching signal is enough for that objective.
        /// </summary>
        static ObjectiveDefinition Objective(string id, string type, string target, int count = 1) =>
            new ObjectiveDefinition { Id = id, Type = type, Target = target, RequiredCount = count };

        static MissionTracker Tracker(EventBus bus, params MissionDefinition[] missions) =>
            new MissionTracker(missions, bus ?? new EventBus(NullLog.Instance));

        /// <summary>
        /// A mission that needs two apples. The save, seat and chain tests share it.
        /// </summary>
        static MissionDefinition Simple(string id) =>
            new MissionDefinition { Id = id, Objectives = { Objective("o1", "Collect", "apple", 2) } };

        [Fact]
        public void MissionRunsThroughPauseAndSignalsToItsPrize()
        {
            var bus = new EventBus(NullLog.Instance);
            var tracker = Tracker(bus, new MissionDefinition
            {
                Id = "m1", RewardId = "r1",
                Objectives = { Objective("o1", "Collect", "apple", 2), Objective("o2", "TalkToNPC", "npc.bob") },
                Prizes = { new PrizeDefinition { Kind = PrizeKinds.Tool, Id = "net" } },
            });
            var rewards = new List<string>();
            bus.Subscribe<MissionCompletedEvent>(e => rewards.Add(e.RewardId));

            Assert.True(tracker.Start("m1"));
            // Type matching ignores case, and the signal sent while paused is not counted, so
            // progress stays at 1.
            tracker.Signal(new MissionSignal("collect", "apple"));
            Assert.True(tracker.Pause("m1"));
            tracker.Signal(new MissionSignal("Collect", "apple"));
            Assert.Equal(1, tracker.GetProgress("m1", "o1"));
            Assert.True(tracker.Resume("m1"));
            // The test expects o2 to stay at 0 while o1 is unfinished.
            tracker.Signal(new MissionSignal("TalkToNPC", "npc.bob"));
            Assert.Equal(0, tracker.GetProgress("m1", "o2"));
            // A count of 5 leaves o1 at its required 2, as the later progress check shows.
            tracker.Signal(new MissionSignal("Collect", "apple", 5));
            // The prize is held back until every objective is done.
            Assert.False(tracker.HasPrize("net"));
            tracker.Signal(new MissionSignal("TalkToNPC", "npc.bob"));

            Assert.Equal(MissionStatus.Completed, tracker.GetStatus("m1"));
            // MissionCompletedEvent is raised once and carries the mission's RewardId.
            Assert.Equal(new[] { "r1" }, rewards);
            Assert.Equal(2, tracker.GetProgress("m1", "o1"));
            Assert.True(tracker.HasPrize("net"));
            // A completed mission cannot be started again.
            Assert.False(tracker.Start("m1"));
        }

        [Fact]
        public void BackpackCarriesPrizesOnceAndRemembersGiftsGiven()
        {
            MissionDefinition Giving(string id) => new MissionDefinition
            {
                Id = id, Objectives = { Objective("o1", "Collect", "apple") },
                Prizes = { new PrizeDefinition { Kind = PrizeKinds.Gift, Id = "cake" }, new PrizeDefinition { Kind = PrizeKinds.Tool, Id = "net" } },
            };
            // m1 and m2 give the same gift and tool, and m3 gives a second gift.
            var tracker = Tracker(null, Giving("m1"), Giving("m2"),
                new MissionDefinition { Id = "m3", Objectives = { Objective("o1", "Find", "x") }, Prizes = { new PrizeDefinition { Kind = PrizeKinds.Gift, Id = "book" } } });
            // Gifts given are kept as story flags, as 008 StoryServices does.
            var flags = new FlagSet();
            // The backpack asks and records gifts given through the two callbacks. CaughtSource
            // adds caught items to what is carried.
            Backpack Open() => new Backpack(tracker, id => flags.Has("gift_given." + id), id => flags.Set("gift_given." + id))
            {
                CaughtSource = () => new[] { new PrizeDefinition { Kind = PrizeKinds.Fish, Id = "bug" } },
            };
            var backpack = Open();
            foreach (var id in new[] { "m1", "m2", "m3" })
            {
                tracker.Start(id);
                tracker.Signal(new MissionSignal("Collect", "apple"));
                tracker.Signal(new MissionSignal("Find", "x"));
            }

            // The tool appears once although two missions give it, followed by the caught item.
            // Gifts are likewise listed once each.
            Assert.Equal(new[] { "net", "bug" }, backpack.Carried().Select(p => p.Id));
            Assert.Equal(new[] { "cake", "book" }, backpack.Gifts().Select(p => p.Id));
            Assert.Equal("cake", backpack.GiveNext().Id);
            // Reloading the flags from their own list and opening a new backpack checks that gifts
            // given carry across instances.
            flags.Load(new List<string>(flags.All));
            var reopened = Open();
            Assert.Equal("book", reopened.GiveNext().Id);
            // Each gift is given only once. With both given, GiveNext returns null.
            Assert.Null(reopened.GiveNext());
            // Has covers given gifts and caught items, and an id never held is false.
            Assert.True(reopened.Has("cake") && reopened.Has("bug") && !reopened.Has("fish"));
        }

        [Fact]
        public void MarkersShowOfferStepAndPause()
        {
            var tracker = Tracker(null,
                // Content is written in camelCase; the talk signal 008 MissionBridge sends is "TalkToNPC".
                new MissionDefinition { Id = "m1", Giver = "npc.ann", Objectives = { Objective("o1", "talkToNpc", "npc.bob") } },
                new MissionDefinition { Id = "m2", Giver = "npc.ann", After = { "m1" }, Objectives = { Objective("o1", "Collect", "apple") } });

            // m2 waits on m1 through After, so the giver shows a new-mission marker for m1 only.
            // The objective's target shows none before the start.
            Assert.Equal(NpcMarker.NewMission, tracker.MarkerFor("npc.ann"));
            Assert.Equal(NpcMarker.None, tracker.MarkerFor("npc.bob"));
            tracker.Start("m1");
            // While m1 is active, the marker moves to the NPC its objective targets and the giver
            // shows none.
            Assert.Equal(NpcMarker.MissionStep, tracker.MarkerFor("npc.bob"));
            Assert.Equal(NpcMarker.None, tracker.MarkerFor("npc.ann"));
            tracker.Pause("m1");
            // Pausing moves the marker back to the giver as paused.
            Assert.Equal(NpcMarker.PausedMission, tracker.MarkerFor("npc.ann"));
            Assert.Equal(NpcMarker.None, tracker.MarkerFor("npc.bob"));
            tracker.Resume("m1");
            tracker.Signal(new MissionSignal("TalkToNPC", "npc.bob"));
            // Finishing m1 frees m2, so the giver offers again.
            Assert.Equal(NpcMarker.NewMission, tracker.MarkerFor("npc.ann"));
        }

        [Fact]
        public void StatesSaveAndLoadKeepingMissionsTheGameDoesNotKnowYet()
        {
            var tracker = Tracker(null, Simple("m1"), Simple("m2"));
            tracker.Start("m1");
            tracker.Signal(new MissionSignal("Collect", "apple"));
            tracker.Start("m2");
            // What 008 StoryProgress.WriteTo puts in the save, and Load reads back.
            var saved = JsonConvert.SerializeObject(new List<MissionState>(tracker.States));

            var loaded = Tracker(null, Simple("m2"));
            // The loaded tracker knows only m2 yet keeps m1's state, as the States count of 2
            // shows.
            loaded.Load(JsonConvert.DeserializeObject<List<MissionState>>(saved));
            Assert.Equal(MissionStatus.Active, loaded.GetStatus("m2"));
            Assert.Equal(2, loaded.States.Count());
            // Adding m1's definition later attaches the kept state. m1 had been paused when m2
            // started on the same seat.
            loaded.AddDefinitions(new[] { Simple("m1") });

            Assert.Equal(MissionStatus.Paused, loaded.GetStatus("m1"));
            Assert.Equal(1, loaded.GetProgress("m1", "o1"));
            Assert.Equal("m2", loaded.FollowedMission(0));
            // Resuming m1 takes seat 0 back and pauses m2, so one mission stays active per seat.
            Assert.True(loaded.Resume("m1"));
            Assert.Equal(MissionStatus.Paused, loaded.GetStatus("m2"));
        }

        [Fact]
        public void OlderSaveWithTwoActiveOnOneSeatKeepsTheFirst()
        {
            var tracker = Tracker(null, Simple("m1"), Simple("m2"), Simple("m3"));
            // Both m2 (no seats) and m1 (seat 0) are saved as active. The test expects m1 to stay
            // active and m2 to be paused, and the null entry does not stop the load.
            tracker.Load(new[]
            {
                new MissionState { MissionId = "m2", Status = MissionStatus.Active, Seats = null },
                new MissionState { MissionId = "m1", Status = MissionStatus.Active, Seats = { 0 } },
                new MissionState { MissionId = "m3", Status = MissionStatus.Active, Seats = { 1 } },
                null,
            });

            Assert.Equal(MissionStatus.Active, tracker.GetStatus("m1"));
            Assert.Equal(MissionStatus.Paused, tracker.GetStatus("m2"));
            Assert.Equal("m3", tracker.FollowedMission(1));
            // Status is per seat: m3 is active on seat 1 but paused for seat 0.
            Assert.Equal(MissionStatus.Paused, tracker.GetStatusFor("m3", 0));
            // A signal for seat 1 advances only the mission seat 1 follows.
            tracker.Signal(new MissionSignal("Collect", "apple"), 1);
            Assert.Equal(0, tracker.GetProgress("m1", "o1"));
            Assert.Equal(1, tracker.GetProgress("m3", "o1"));
        }

        [Fact]
        public void ConditionsEvaluateBuiltInAndRegisteredTypesAndGateMissions()
        {
            var flags = new FlagSet();
            var conditions = new ConditionEvaluator();
            // Extra condition types are registered by name with a delegate over the condition and
            // the context.
            conditions.Register("flag", (c, context) => flags.Has(c.Target));
            var world = new World { Stars = 3 };
            ConditionDefinition C(string type, string target = null, int value = 0, params ConditionDefinition[] children)
            {
                var c = new ConditionDefinition { Type = type, Target = target, Value = value };
                c.Children.AddRange(children);
                return c;
            }

            // A null condition counts as met.
            Assert.True(conditions.Evaluate(null, world));
            // Type names match without regard to case: "ALL" evaluates, and "FLAG" is known.
            Assert.True(conditions.Evaluate(C("ALL", null, 0, C("starsAtLeast", null, 3), C("not", null, 0, C("flag", "x"))), world));
            Assert.False(conditions.Evaluate(C("any"), world));
            Assert.False(conditions.Evaluate(C("not", null, 0, C("flag", "x"), C("flag", "y")), world));
            Assert.False(conditions.Evaluate(C("starsAtLeast", null, 4), world));
            Assert.True(conditions.IsKnown("FLAG"));
            // An unregistered type throws rather than evaluating to false.
            Assert.Throws<InvalidOperationException>(() => conditions.Evaluate(C("weather"), world));

            // A mission's requirement is judged as 008 StoryServices wires it.
            var tracker = Tracker(null, new MissionDefinition { Id = "m1", Requires = C("flag", "car"), Objectives = { Objective("o1", "Drive", null) } });
            // RequirementCheck hands the mission's Requires to the evaluator against the test
            // world.
            tracker.RequirementCheck = condition => conditions.Evaluate(condition, world);
            Assert.False(tracker.IsAvailable("m1"));
            // The mission counts as waiting on its requirement while the flag is unset.
            Assert.True(tracker.IsWaitingOnRequirement("m1"));
            flags.Set("car");
            Assert.True(tracker.IsAvailable("m1"));
        }

        [Fact]
        public void ChainsAndSeatsDecideWhatCanBeTakenUp()
        {
            var tracker = Tracker(null, Simple("m1"),
                new MissionDefinition { Id = "m2", After = { "m1" }, Needs = { "key" }, Objectives = { Objective("o1", "Open", "door") } },
                new MissionDefinition { Id = "m3", Prizes = { new PrizeDefinition { Kind = PrizeKinds.Tool, Id = "key" } }, Objectives = { Objective("o1", "Find", "key") } });

            // An unknown id throws rather than returning false.
            Assert.Throws<ArgumentException>(() => tracker.Start("nope"));
            tracker.Start("m1");
            tracker.Signal(new MissionSignal("Collect", "apple", 2));
            // m1 is done, but m2 still needs the key that is m3's prize.
            Assert.False(tracker.IsAvailable("m2"));
            tracker.Start("m3", 1);
            // m3 was started on seat 1. Resume on seat 0 returns true and takes it up for seat 0,
            // so the seat-0 signal completes it and gives the key.
            Assert.True(tracker.Resume("m3", 0));
            tracker.Signal(new MissionSignal("Find", "key"), 0);
            Assert.True(tracker.IsAvailable("m2"));

            tracker.Start("m2", 0);
            // m2 is active on seat 0, so another mission besides m1 is active there. Seat 1's m3
            // is complete, so that seat follows nothing.
            Assert.True(tracker.IsAnotherMissionActive("m1", 0));
            Assert.Null(tracker.FollowedMission(1));
            Assert.False(tracker.Resume("m2", 0));
        }

        /// <summary>
        /// A minimal condition context in which only the star count varies and every other query
        /// answers false or zero.
        /// </summary>
        sealed class World : IConditionContext
        {
            public int Stars;
            public int AdventureStars => Stars;
            public int PracticedDisciplineCount => 0;
            public bool IsMissionCompleted(string missionId) => false;
            public bool HasUnlock(string unlockId) => false;
            public bool HasDiscovered(string locationId) => false;
        }
    }
}
