/*
 * Checks that one building's mission chain, written as JSON with single quotes and bare keys,
 * loads into a catalog and compiles into missions a MissionTracker can run to completion, along
 * with the dialogues they need. It also checks that the chain yields a showcase prize and that
 * each broken rule is refused with FormatException. Every catalog comes from Catalog, which wraps
 * the shared Building and Prizes strings around the mission entries given, so cases differ only in
 * their mission strings.
 */
using System;
using System.Linq;
using DralaRia.Content;
using DralaRia.Core.Events;
using DralaRia.Core.Logging;
using DralaRia.Dialogue.Runtime;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;
using Xunit;

namespace DralaRia.Tests.Content
{
    public class BuildingMissionTests
    {
        const string Spot = "{anchor:'location.garage', x:1, z:2}";
        const string Building = "{id:'garage', location:'location.garage', place:'place.garage', activityPrefix:'activity.garage',"
            + " giver:{id:'npc.mechanic', nameKey:'npc.mechanic.name', dialogue:'dlg.mechanic', stand:" + Spot + ", basket:" + Spot + "}}";
        const string Prizes = "prizes:[{id:'ride.rocket', kind:'ride', nameKey:'p.rocket', standIn:'rocket'}, {id:'wear.cap', kind:'wear', nameKey:'p.cap'},"
            + " {id:'ride.kart', kind:'ride', nameKey:'p.kart', standIn:'kart'}]";
        /// <summary>
        /// The accepted form of a balance task, weights 2 and 3 with target 5; the refusal test
        /// changes them to [2,4].
        /// </summary>
        const string First = "{building:'garage', number:1, games:['activity.a','activity.b'], fetch:{model:'spanner', at:" + Spot + "},"
            + " task:{kind:'balance', target:5, weights:[2,3]}, reward:'wear.cap'}";
        /// <summary>
        /// Only Second has a requirement, zone.old_west, which the first test turns into its
        /// waiting key, and a know block whose correct:1 is accepted where correct:3 is refused.
        /// </summary>
        const string Second = "{building:'garage', number:2, games:['activity.c','activity.d'], know:{clue:'sign', at:" + Spot + ", correct:1},"
            + " requires:'zone.old_west', reward:'ride.rocket'}";
        const string Third = "{building:'garage', number:3, games:['activity.a','activity.c'], fetch:{model:'wheel', at:" + Spot + "}, reward:'ride.kart'}";

        static BuildingMissionCatalog Catalog(string missions) =>
            BuildingMissionsLoader.Load("{version:1, buildings:[" + Building + "], " + Prizes + ", missions:[" + missions + "]}");

        [Fact]
        public void BuildingMissionsCompileIntoMissionsThatRunAndDialoguesThatHold()
        {
            // The missions are given out of order (3, 1, 2), yet the ids asserted below come back
            // as 01, 02, 03, so the compiled list follows mission number.
            var catalog = Catalog(Third + "," + First + "," + Second);
            var missions = BuildingMissionCompiler.Missions(catalog, null);
            var dialogues = new DialogueCatalog();
            foreach (var dialogue in BuildingMissionCompiler.Dialogues(catalog)) dialogues.Add(dialogue);
            var tracker = new MissionTracker(missions, new EventBus(NullLog.Instance));
            var first = catalog.ChainOf("garage")[0];

            Assert.Equal(new[] { "mission.bm.garage.01", "mission.bm.garage.02", "mission.bm.garage.03" }, missions.Select(m => m.Id));
            // First's two games become game1 and game2, followed by its task and then its fetch.
            Assert.Equal(new[] { "game1", "game2", "task", "fetch" }, missions[0].Objectives.Select(o => o.Id));
            Assert.Equal(new[] { "clue", "answer" }, missions[1].Objectives.Skip(2).Select(o => o.Id));
            Assert.True(dialogues.Contains("dlg.mechanic") && dialogues.Contains(first.ThanksDialogue) && dialogues.Contains("dlg.clue.bm.garage.02"));
            Assert.Equal("showcase.garage", dialogues.Get("dlg.mechanic").Nodes.Single(n => n.Id == BuildingMissionCompiler.ShowcaseNode).Source);

            Assert.True(tracker.Start(first.Id));
            tracker.Signal(new MissionSignal("CompleteMiniGame", "activity.a"));
            tracker.Signal(new MissionSignal("CompleteMiniGame", "activity.b"));
            // The signals follow the objective order above: both games, the task's Interact, then
            // delivering the fetched item; completion then grants First's reward, wear.cap.
            tracker.Signal(new MissionSignal("Interact", WorldTaskKinds.TaskId(first)));
            tracker.Signal(new MissionSignal("Deliver", first.ItemId));
            Assert.Equal(MissionStatus.Completed, tracker.GetStatus(first.Id));
            Assert.True(tracker.HasPrize("wear.cap"));

            // The check is true only for a hasUnlock of "no such unlock", so mission 02's
            // requirement counts as unmet and the mission waits.
            tracker.RequirementCheck = c => c.Type == "hasUnlock" && c.Target == "no such unlock";
            Assert.True(tracker.IsWaitingOnRequirement("mission.bm.garage.02"));
            Assert.Equal("bm.waiting.old_west", BuildingMissionCompiler.WaitingKey(catalog.ChainOf("garage")[1]));
        }

        [Fact]
        public void TheShowcaseIsTheBestRankedRide()
        {
            var catalog = Catalog(First + "," + Second + "," + Third);
            // Both rides are rewards here, rocket from mission 2 and kart from mission 3, and the
            // rocket's mission is picked; with First alone the only reward is the wearable cap,
            // and Pick gives null.
            Assert.Equal(2, BuildingShowcase.Pick(catalog, "garage").Number);
            Assert.Null(BuildingShowcase.Pick(Catalog(First), "garage"));
            Assert.True(BuildingShowcase.IsWorn("jetpack"));
        }

        [Fact]
        public void BrokenBuildingMissionsAreRefused()
        {
            Assert.Throws<FormatException>(() => Catalog(First + "," + First));
            Assert.Throws<FormatException>(() => Catalog(First.Replace("'activity.b'", "'activity.a'")));
            Assert.Throws<FormatException>(() => Catalog(First.Replace("weights:[2,3]", "weights:[2,4]")));
            Assert.Throws<FormatException>(() => Catalog(Second.Replace("correct:1", "correct:3")));
            Assert.Throws<FormatException>(() => Catalog(First.Replace("fetch:", "know:{clue:'x', at:" + Spot + "}, fetch:")));
            Assert.Throws<FormatException>(() => Catalog(First.Replace("'wear.cap'", "'wear.hat'")));
            // Replace touches only Third's fetch spot, since Building, with its own
            // location.garage, is joined in separately by Catalog.
            Assert.Throws<FormatException>(() => Catalog(Third.Replace("location.garage", "bay.wear.cap")));
        }
    }
}
