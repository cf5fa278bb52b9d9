/*
 * Checks dialogue end to end. DialogueCatalog validates each graph, merges extensions, and reports
 * condition and effect types nothing has registered. A DialogueSession picks its entry node by
 * condition, shows only the choices whose conditions hold, runs effects when it enters a node or
 * takes a choice, and asks a named line source for written lines. Story wires the condition
 * evaluator, effect registry and line sources to one flag set and a one-mission tracker, so
 * conditions read what earlier effects changed. FlagSet's change events are checked last.
 */
using System;
using System.Collections.Generic;
using DralaRia.Core.Events;
using DralaRia.Core.Logging;
using DralaRia.Dialogue.Definitions;
using DralaRia.Dialogue.Runtime;
using DralaRia.Missions.Conditions;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;
using Newtonsoft.Json;
using Xunit;

namespace DralaRia.Tests.Dialogue
{
    public class DialogueTests
    {
        /// <summary>
        /// Bob starts at 'hello', unless m1 is active, when the entry sends him to 'busy'. 'hello'
        /// sets met.bob on arrival and offers a yes answer only while m1 is available; taking it
        /// starts m1.
        /// </summary>
        const string Bob = """
            { "id": "dlg.bob", "speakerKey": "npc.bob", "start": "hello",
              "entries": [ { "when": { "type": "missionActive", "target": "m1" }, "node": "busy" } ],
              "nodes": [
                { "id": "hello", "lineKey": "bob.hello", "effects": [ { "type": "setFlag", "target": "met.bob" } ],
                  "choices": [
                    { "textKey": "bob.yes", "next": "thanks", "when": { "type": "missionAvailable", "target": "m1" },
                      "effects": [ { "type": "startMission", "target": "m1" } ] },
                    { "textKey": "bob.no" } ] },
                { "id": "thanks", "lineKey": "bob.thanks" },
                { "id": "busy", "lineKey": "bob.busy" } ] }
            """;

        static DialogueDefinition Read(string json) => JsonConvert.DeserializeObject<DialogueDefinition>(json);

        /// <summary>Seat 0's conditions and effects, registered as 008 StoryServices does.</summary>
        sealed class Story : IConditionContext
        {
            /// <summary>
            /// Shared state for the 'flag' condition and the 'setFlag' effect.
            /// </summary>
            public readonly FlagSet Flags = new FlagSet();
            public readonly MissionTracker Missions;
            public readonly ConditionEvaluator Conditions = new ConditionEvaluator();
            public readonly DialogueEffects Effects = new DialogueEffects();
            public readonly DialogueLineSources Sources = new DialogueLineSources();

            public Story()
            {
                Missions = new MissionTracker(new[] { new MissionDefinition { Id = "m1", Objectives = { new ObjectiveDefinition { Id = "o1", Type = "Collect" } } } },
                    new EventBus(NullLog.Instance));
                Conditions.Register("flag", (c, context) => Flags.Has(c.Target));
                // Reads the status for player index 0, the same index the startMission effect
                // uses.
                Conditions.Register("missionActive", (c, context) => Missions.GetStatusFor(c.Target, 0) == MissionStatus.Active);
                // Checks first that the mission is defined, with a null target treated as empty,
                // so an unknown id counts as unavailable.
                Conditions.Register("missionAvailable", (c, context) => Missions.TryGetDefinition(c.Target ?? string.Empty, out MissionDefinition _) && Missions.IsAvailable(c.Target));
                Effects.Register("setFlag", e => Flags.Set(e.Target));
                Effects.Register("startMission", e => Missions.Start(e.Target, 0));
            }

            public DialogueSession Begin(DialogueDefinition dialogue)
            {
                // Begin is called here, so a returned session has already entered its first node
                // and run that node's effects.
                var session = new DialogueSession(dialogue, Conditions, this, Effects, Sources);
                session.Begin();
                return session;
            }

            /// <summary>
            /// These context members return fixed answers; only IsMissionCompleted reads real
            /// state.
            /// </summary>
            public int AdventureStars => 0;
            public int PracticedDisciplineCount => 0;
            public bool IsMissionCompleted(string missionId) => Missions.GetStatus(missionId) == MissionStatus.Completed;
            public bool HasUnlock(string unlockId) => false;
            public bool HasDiscovered(string locationId) => false;
        }

        [Fact]
        public void CatalogLoadsExtendsAndReportsUnknownTypes()
        {
            var catalog = new DialogueCatalog();
            catalog.Add(Read(Bob));
            // Merges into the existing dlg.bob. As the asserts show, the extension's entries go
            // before the old ones, its node is appended, and its start is ignored.
            catalog.AddOrExtend(Read("""
                { "id": "dlg.bob", "start": "party",
                  "entries": [ { "when": { "type": "weather", "target": "sun" }, "node": "party" } ],
                  "nodes": [ { "id": "party", "lineKey": "bob.party", "effects": [ { "type": "dance" } ] } ] }
                """));
            var story = new Story();

            var bob = catalog.Get("dlg.bob");
            Assert.Equal("hello", bob.Start);
            Assert.Equal(new[] { "party", "busy" }, bob.Entries.ConvertAll(e => e.Node));
            Assert.Equal(4, bob.Nodes.Count);
            // Each unregistered type is listed with its dialogue id, conditions before effects.
            Assert.Equal(new[] { "Dialogue 'dlg.bob': unknown condition 'weather'.", "Dialogue 'dlg.bob': unknown effect 'dance'." },
                catalog.FindUnknownTypes(story.Effects, story.Conditions));
        }

        [Fact]
        public void BrokenGraphsAreRefusedAndLeaveTheCatalogAsItWas()
        {
            var catalog = new DialogueCatalog();
            catalog.Add(Read(Bob));

            // Adding an id that is already in the catalog is refused.
            Assert.Throws<FormatException>(() => catalog.Add(Read(Bob)));
            // An extension that reuses an existing node id is refused.
            Assert.Throws<FormatException>(() => catalog.AddOrExtend(Read("""{ "id": "dlg.bob", "nodes": [ { "id": "hello", "lineKey": "mod.hello" } ] }""")));
            // A next that names a node that does not exist is refused.
            Assert.Throws<FormatException>(() => catalog.Add(Read("""{ "id": "dlg.ann", "start": "a", "nodes": [ { "id": "a", "lineKey": "x", "next": "gone" } ] }""")));
            // A node without a lineKey is refused.
            Assert.Throws<FormatException>(() => catalog.Add(Read("""{ "id": "dlg.ann", "start": "a", "nodes": [ { "id": "a" } ] }""")));

            // After the refusals the catalog still holds the original three nodes and no dlg.ann.
            Assert.Equal(3, catalog.Get("dlg.bob").Nodes.Count);
            Assert.Equal("bob.hello", catalog.Get("dlg.bob").Nodes[0].LineKey);
            Assert.False(catalog.Contains("dlg.ann"));
        }

        [Fact]
        public void ConversationPicksItsEntryChoosesAndAppliesEffects()
        {
            var story = new Story();
            var session = story.Begin(Read(Bob));

            Assert.Equal("bob.hello", session.LineKey);
            Assert.Equal("npc.bob", session.SpeakerKey);
            // Entering 'hello' has already run its setFlag effect.
            Assert.True(story.Flags.Has("met.bob"));
            // Both answers show because m1 is still available.
            Assert.Equal(2, session.Choices.Count);
            // While answers are waiting, Advance returns false, so an answer must be chosen.
            Assert.False(session.Advance());
            // Choosing the first answer runs startMission, then moves to 'thanks'.
            Assert.True(session.Choose(0));
            Assert.Equal(MissionStatus.Active, story.Missions.GetStatus("m1"));
            Assert.Equal("bob.thanks", session.LineKey);
            Assert.True(session.IsLastLine);
            // 'thanks' has no next, so Advance on the last line ends the session and returns true.
            Assert.True(session.Advance());
            Assert.True(session.IsFinished);

            // m1 is now active, so a new session enters at 'busy' instead of 'hello'.
            Assert.Equal("bob.busy", story.Begin(Read(Bob)).LineKey);
        }

        [Fact]
        public void ChoicesFollowTheirConditionsAndBadMovesAreRefused()
        {
            var story = new Story();
            // m1 is started and then signalled, which leaves it neither active (the 'busy' entry
            // is skipped) nor available (the yes answer is hidden).
            story.Missions.Start("m1");
            story.Missions.Signal(new MissionSignal("Collect", "anything"));
            var session = story.Begin(Read(Bob));

            // Only 'bob.no' is left, at index 0.
            Assert.Equal("bob.no", Assert.Single(session.Choices).TextKey);
            // An index past the shown answers is refused with false, as is a negative one.
            Assert.False(session.Choose(1));
            Assert.False(session.Choose(-1));
            // A session can only be begun once.
            Assert.Throws<InvalidOperationException>(() => session.Begin());
            Assert.True(session.Choose(0));
            // 'bob.no' has no next, so choosing it ends the talk.
            Assert.True(session.IsFinished);
            Assert.Null(session.LineKey);
            Assert.False(session.Advance());

            var unknown = Read("""{ "id": "d", "start": "a", "nodes": [ { "id": "a", "lineKey": "x", "effects": [ { "type": "explode" } ] } ] }""");
            // An effect type with no registration throws as soon as its node is entered, during
            // Begin.
            Assert.Throws<InvalidOperationException>(() => story.Begin(unknown));
        }

        [Fact]
        public void NamedLineSourceWritesTheLineBeforeTheNodesEffects()
        {
            var story = new Story();
            // Returns a different line once 'told' is set, to show whether the line is written
            // before or after the node's effects.
            story.Sources.Register("joke", node => story.Flags.Has("told") ? "again?" : "Why did the fish blush?");
            var dialogue = Read("""
                { "id": "d", "start": "a", "nodes": [
                  { "id": "a", "lineKey": "x", "source": "JOKE", "next": "b", "effects": [ { "type": "setFlag", "target": "told" } ] },
                  { "id": "b", "lineKey": "y", "source": "nobody" } ] }
                """);

            // The node names its source 'JOKE', yet the source registered as 'joke' is used, so
            // names match ignoring case.
            var session = story.Begin(dialogue);
            // The first line came out while 'told' was still unset, so the source writes before
            // the node's setFlag runs.
            Assert.Equal("Why did the fish blush?", session.WrittenLine);
            session.Advance();
            // 'nobody' is not registered, so no line is written and the node's lineKey is used.
            Assert.Null(session.WrittenLine);
            Assert.Equal("y", session.LineKey);
        }

        [Fact]
        public void FlagsChangeOnlyWhenTheSetDoesAndLoadReplacesThemQuietly()
        {
            var flags = new FlagSet();
            var changes = 0;
            flags.Changed += () => changes++;

            // Set returns true only when the flag was not there before.
            Assert.True(flags.Set("met.bob"));
            Assert.False(flags.Set("met.bob"));
            // An empty name is ignored.
            Assert.False(flags.Set(""));
            // Flag names are case-sensitive.
            Assert.False(flags.Has("MET.BOB"));
            Assert.True(flags.Clear("met.bob"));
            Assert.False(flags.Clear("met.bob"));
            // Load replaces the whole set, drops empty, null and repeated names, and does not
            // raise Changed.
            flags.Load(new[] { "a", "", null, "a", "b" });

            // Only the first Set and the first Clear changed the set.
            Assert.Equal(2, changes);
            Assert.Equal(new HashSet<string> { "a", "b" }, new HashSet<string>(flags.All));
        }
    }
}
