/*
 * Builds, for each seat, a condition evaluator and an effect registry whose handlers read and
 * change the shared story progress, and starts dialogue sessions with the set belonging to the
 * requesting seat. Sets are built lazily in For and cached, so each seat's handlers are registered
 * once. Seat 0's set is built in the constructor and also answers mission requirement checks and
 * the scan for dialogue types no handler knows. Flags, items and the backpack are shared by all
 * seats, while mission status, start, resume and signals are passed the seat. AddMissions can add
 * missions and dialogues later and then repeats the scan.
 */
using System.Collections.Generic;
using DralaRia.Core.Events;
using DralaRia.Core.Logging;
using DralaRia.Dialogue.Definitions;
using DralaRia.Dialogue.Runtime;
using DralaRia.Game.World;
using DralaRia.Missions.Conditions;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;

namespace DralaRia.Game.Story
{
    /// <summary>
    /// Holds the dialogues and wires their conditions and effects to the story's progress,
    /// one set per seat, so each player follows their own missions.
    /// </summary>
    public sealed class StoryServices
    {
        private readonly DialogueCatalog _dialogues;
        private readonly ConditionEvaluator _conditions;
        private readonly DialogueEffects _effects;
        private readonly IEventBus _events;
        private readonly ILog _log;
        /// <summary>
        /// Holds one cached condition and effect pair per seat, filled by For.
        /// </summary>
        private readonly Dictionary<int, (ConditionEvaluator, DialogueEffects)> _bySeat = new Dictionary<int, (ConditionEvaluator, DialogueEffects)>();

        /// <summary>
        /// Gifts count as given through story flags, so Backpack reads and records its given state
        /// in the same flag store that setFlag and the flag condition use.
        /// </summary>
        public static string GivenFlag(string giftId) => "gift_given." + giftId;

        public ItemDrops Items { get; } = new ItemDrops();

        public DialogueLineSources LineSources { get; } = new DialogueLineSources();

        public StoryProgress Progress { get; }

        public Backpack Backpack { get; }

        public StoryServices(DialogueCatalog dialogues, StoryProgress progress, IEventBus events, ILog log)
        {
            _dialogues = dialogues ?? new DialogueCatalog();
            Progress = progress;
            _events = events;
            _log = log;
            Backpack = new Backpack(progress.Missions, id => progress.Flags.Has(GivenFlag(id)), id => progress.Flags.Set(GivenFlag(id)));
            (_conditions, _effects) = For(0);
            // Requirement checks always use seat 0's conditions, so any seat-dependent condition
            // inside a requirement answers for seat 0.
            progress.Missions.RequirementCheck = condition => _conditions.Evaluate(condition, progress);
            foreach (string problem in _dialogues.FindUnknownTypes(_effects, _conditions)) log.Error(problem);
        }

        private (ConditionEvaluator, DialogueEffects) For(int seat)
        {
            if (_bySeat.TryGetValue(seat, out (ConditionEvaluator, DialogueEffects) known)) return known;
            StoryProgress progress = Progress;
            MissionTracker missions = progress.Missions;
            IEventBus events = _events;
            ConditionEvaluator conditions = new ConditionEvaluator();
            DialogueEffects effects = new DialogueEffects();

            // Flag conditions ignore the seat, while every mission condition below passes the seat
            // to the tracker.
            conditions.Register("flag", (c, context) => progress.Flags.Has(c.Target));
            conditions.Register("missionActive", (c, context) => missions.GetStatusFor(c.Target, seat) == MissionStatus.Active);
            conditions.Register("missionPaused", (c, context) => missions.GetStatusFor(c.Target, seat) == MissionStatus.Paused);
            conditions.Register("otherMissionActive", (c, context) => missions.IsAnotherMissionActive(c.Target, seat));
            // True only when the mission is the one this seat follows and the objective is active
            // within it.
            conditions.Register("objectiveActive", (c, context) => missions.FollowedMission(seat) == c.Target && missions.IsObjectiveActive(c.Target, c.Objective));
            // A null target is looked up as an empty string, and a mission with no definition is
            // never reported as available.
            conditions.Register("missionAvailable", (c, context) => missions.TryGetDefinition(c.Target ?? string.Empty, out MissionDefinition _) && missions.IsAvailable(c.Target));
            conditions.Register("missionWaiting", (c, context) => missions.TryGetDefinition(c.Target ?? string.Empty, out MissionDefinition _) && missions.IsWaitingOnRequirement(c.Target));
            // Ignores the condition's target; true whenever the backpack has a next gift.
            conditions.Register("hasGift", (c, context) => Backpack.NextGift() != null);

            effects.Register("setFlag", e => progress.Flags.Set(e.Target));
            effects.Register("clearFlag", e => progress.Flags.Clear(e.Target));
            effects.Register("startMission", e => missions.Start(e.Target, seat));
            effects.Register("resumeMission", e => missions.Resume(e.Target, seat));
            effects.Register("signal", e => missions.Signal(new MissionSignal(e.Signal, e.Target, e.Value), seat));
            effects.Register("grantUnlock", e => events.Publish(new UnlockGrantedEvent(e.Target)));
            effects.Register("guide", e => events.Publish(new GuideRequestedEvent(e.Target)));
            // Publishes a default event and does not use the effect's target.
            effects.Register("report", e => events.Publish(default(FeedbackRequestedEvent)));
            effects.Register("giveGift", e =>
            {
                PrizeDefinition gift = Backpack.GiveNext();
                // Nothing is published when the backpack has no gift left to give.
                if (gift != null) events.Publish(new GiftGivenEvent(gift.Id, e.Target));
            });
            effects.Register("giveItem", e =>
            {
                // An item with no registered drop is only warned about, and the effect does
                // nothing.
                if (!Items.Has(e.Target))
                {
                    _log.Warn("Nothing in the world gives item '" + e.Target + "'.");
                    return;
                }
                Items.Drop(e.Target);
            });

            (ConditionEvaluator, DialogueEffects) built = (conditions, effects);
            _bySeat[seat] = built;
            return built;
        }

        public void AddMissions(IEnumerable<MissionDefinition> missions, IEnumerable<DialogueDefinition> dialogues)
        {
            try
            {
                Progress.Missions.AddDefinitions(missions);
            }
            catch (System.ArgumentException e)
            {
                _log.Error("Building missions: " + e.Message);
                // An error in the mission definitions skips every dialogue passed in the same
                // call.
                return;
            }
            foreach (DialogueDefinition dialogue in dialogues)
            {
                try
                {
                    _dialogues.AddOrExtend(dialogue);
                }
                catch (System.FormatException e)
                {
                    // A dialogue that fails to parse is logged and skipped, while the rest are
                    // still added.
                    _log.Error("Building missions: " + e.Message);
                }
            }
            foreach (string problem in _dialogues.FindUnknownTypes(_effects, _conditions)) _log.Error(problem);
        }

        public bool HasDialogue(string dialogueId) => _dialogues.Contains(dialogueId);

        public DialogueSession Begin(string dialogueId, int seat = 0)
        {
            if (!_dialogues.Contains(dialogueId))
            {
                _log.Error("Unknown dialogue '" + dialogueId + "'.");
                // Returns null for an unknown id, so callers must check the result.
                return null;
            }
            (ConditionEvaluator conditions, DialogueEffects effects) = For(seat < 0 ? 0 : seat);
            DialogueSession session = new DialogueSession(_dialogues.Get(dialogueId), conditions, Progress, effects, LineSources);
            session.Begin();
            return session;
        }
    }
}
