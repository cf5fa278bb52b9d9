using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core.Events;
using DralaRia.Game.Activities;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using DralaRia.MiniGames.Definitions;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;
using DralaRia.Progression.Activities;
using DralaRia.Progression.Cosmetics;
using UnityEngine;

namespace DralaRia.Game.Story
{
    /// Feeds the world's actions into the shared mission tracker, announces
    /// mission progress and hands out mission rewards. Signals carry the seat of
    /// the player who caused them.
    public sealed class MissionBridge : IDisposable
    {
        /// Maps authored interaction verbs to mission signal names.
        static readonly Dictionary<string, string> SignalByVerb = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["talk"] = "TalkToNPC",
            ["interact"] = "Interact",
            ["deliver"] = "Deliver",
        };

        readonly IEventBus _events;
        readonly MissionTracker _missions;
        readonly Wardrobe _wardrobe;
        readonly ActivityRecord _record;
        readonly ActivityCatalog _activities;
        readonly LocalizationTable _text;
        readonly LocalPlayerRegistry _players;
        readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public MissionBridge(
            IEventBus events, MissionTracker missions, IEnumerable<MissionDefinition> definitions,
            Wardrobe wardrobe, ActivityRecord record, ActivityCatalog activities,
            LocalizationTable text, LocalPlayerRegistry players)
        {
            _events = events;
            _missions = missions;
            _wardrobe = wardrobe;
            // A missing record or catalog is replaced by an empty one so later lookups need no
            // null checks.
            _record = record ?? new ActivityRecord();
            _activities = activities ?? new ActivityCatalog();
            _text = text;
            _players = players;

            // Save files from before the activity record existed: credit the
            // activities behind objectives that are already done.
            foreach (MissionDefinition mission in _missions.Definitions)
                foreach (ObjectiveDefinition objective in mission.Objectives)
                    if (_activities.Contains(objective.Target) && !_record.AnyonePassed(objective.Target)
                        && (_missions.GetStatus(mission.Id) == MissionStatus.Completed || _missions.IsObjectiveComplete(mission.Id, objective.Id)))
                        _record.RecordQuietly(0, objective.Target);

            // Completed missions hand out any reward whose activities each seat has
            // already passed.
            foreach (MissionDefinition mission in _missions.Definitions)
                if (_missions.GetStatus(mission.Id) == MissionStatus.Completed)
                    foreach (int seat in new List<int>(_record.Seats))
                        TryReward(mission, seat, null, false);

            _record.Passed += OnActivityPassed;
            _subscriptions.Add(events.Subscribe<ActivityPassedEvent>(OnActivityRoundPassed));

            _subscriptions.Add(events.Subscribe<InteractedEvent>(e => _missions.Signal(SignalFor(e.Verb, e.InteractableId), e.Seat)));
            // Discoveries carry no seat, unlike interactions.
            _subscriptions.Add(events.Subscribe<LocationDiscoveredEvent>(e => _missions.Signal(new MissionSignal("Discover", e.LocationId, 1))));
            _subscriptions.Add(events.Subscribe<MissionStartedEvent>(OnStarted));
            _subscriptions.Add(events.Subscribe<MissionPausedEvent>(e => Announce("toast.mission_paused", Title(e.MissionId))));
            _subscriptions.Add(events.Subscribe<MissionResumedEvent>(e => Announce("toast.mission_resumed", Title(e.MissionId))));
            _subscriptions.Add(events.Subscribe<ObjectiveProgressedEvent>(OnObjective));
            _subscriptions.Add(events.Subscribe<MissionCompletedEvent>(OnCompleted));
        }

        public static string SignalFor(string verb)
        {
            // An unmapped verb is passed through unchanged as the signal name; matching ignores
            // case, so "Talk" gives "TalkToNPC".
            return verb != null && SignalByVerb.TryGetValue(verb, out string signal) ? signal : verb;
        }

        public static MissionSignal SignalFor(string verb, string target) => new MissionSignal(SignalFor(verb), target, 1);

        void OnStarted(MissionStartedEvent e)
        {
            Announce("toast.mission_started", Title(e.MissionId));
            if (!_missions.TryGetDefinition(e.MissionId, out MissionDefinition definition) || definition.Needs.Count == 0) return;

            // Name the machines a mission leans on, on everyone's screen.
            var names = new List<string>();
            foreach (string stand in definition.Needs) names.Add(_text.Get(stand + ".name"));
            _players.ToastAll(_text.Format("toast.mission_uses", string.Join(", ", names)), "hand");
        }

        void OnCompleted(MissionCompletedEvent e)
        {
            Announce("toast.mission_completed", Title(e.MissionId));
            if (!_missions.TryGetDefinition(e.MissionId, out MissionDefinition definition)) return;
            foreach (string unlock in definition.Unlocks) _events.Publish(new UnlockGrantedEvent(unlock));
            GrantRewards(definition);
            AnnouncePrizes(definition);
        }

        /// Tells everyone about the mission's prizes, each with the icon of its
        /// kind.
        void AnnouncePrizes(MissionDefinition mission)
        {
            foreach (PrizeDefinition prize in mission.Prizes)
            {
                if (prize.Kind == "wear") continue; // reported where it is put on
                // Rides and parts show the car icon, town prizes the sparkle, every other kind the
                // gift.
                string icon = prize.Kind == "ride" || prize.Kind == "part" ? "car" : prize.Kind == "town" ? "sparkle" : "gift";
                _players.ToastAll(_text.Format("toast.prize." + prize.Kind, _text.Get(prize.NameKey)), icon);
            }
        }

        // --- Rewards ---------------------------------------------------------

        /// Grants the mission's dressing to every player in the room, because the
        /// objective belongs to them all.
        void GrantRewards(MissionDefinition mission)
        {
            foreach (LocalPlayer player in _players.All)
                if (player != null) TryReward(mission, player.Index, player, true);
        }

        /// An activity flagged as a mission sign is ticked off the player's own
        /// board exactly like a talk or an interaction is.
        void OnActivityRoundPassed(ActivityPassedEvent e)
        {
            if (string.IsNullOrEmpty(e.MissionSignal)) return;
            _missions.Signal(new MissionSignal(e.MissionSignal, e.ActivityId, 1), e.Seat);
        }

        /// A passed activity may be the last one a completed mission's reward was
        /// waiting for.
        void OnActivityPassed(int seat, string activityId)
        {
            LocalPlayer player = null;
            foreach (LocalPlayer candidate in _players.All)
                if (candidate != null && candidate.Index == seat) player = candidate;

            // Copied so the loop survives the definitions changing while rewards are granted.
            foreach (MissionDefinition mission in new List<MissionDefinition>(_missions.Definitions))
                if (_missions.GetStatus(mission.Id) == MissionStatus.Completed) TryReward(mission, seat, player, false);
        }

        /// Grants the mission's reward items once that player has passed every
        /// activity the mission names.
        void TryReward(MissionDefinition mission, int seat, LocalPlayer player, bool sayWhatIsMissing)
        {
            // Without a wardrobe or reward items there is nothing to grant, so no
            // missing-activities toast either.
            if (_wardrobe == null || mission.RewardItems.Count == 0) return;

            List<string> missing = _record.Missing(seat, RequiredActivities(mission));
            if (missing.Count > 0)
            {
                // A player arriving late should not stand beside someone wearing a
                // prize wondering why they have an empty closet, so say what is owed.
                if (sayWhatIsMissing && player != null)
                {
                    var names = new List<string>();
                    foreach (string activity in missing)
                        names.Add(_activities.TryGet(activity, out ActivityDefinition found) ? _text.Get(found.TitleKey) : activity);
                    player.Toasts.Push(_text.Format("toast.reward_needs_activities", string.Join(", ", names)), "gift");
                }
                return;
            }

            foreach (string itemId in mission.RewardItems)
            {
                // An item is handled if newly granted, or, when called on completion, already
                // owned; a reward already held is otherwise skipped so later passes do not put it
                // on again.
                if (!(_wardrobe.Grant(seat, itemId) || sayWhatIsMissing && _wardrobe.Owns(seat, itemId))
                    || !_wardrobe.Catalog.TryGet(itemId, out CosmeticDefinition item)) continue;

                _wardrobe.PutOn(seat, itemId);
                if (player == null) continue;

                player.Toasts.Push(_text.Format("toast.reward", _text.Get(item.NameKey)), "gift");
                // Tell what the gadget does, or else how to wear the reward.
                if (!string.IsNullOrEmpty(item.Power))
                    player.Toasts.Push(_text.Get(GadgetPowers.HowKey(item.Power)), "sparkle");
                else player.Toasts.Push(_text.Get("toast.reward_hint"), "shirt");
            }
        }

        IEnumerable<string> RequiredActivities(MissionDefinition mission)
        {
            foreach (ObjectiveDefinition objective in mission.Objectives)
                if (_activities.Contains(objective.Target)) yield return objective.Target;
        }

        void OnObjective(ObjectiveProgressedEvent e)
        {
            if (!e.IsComplete) return;
            if (!_missions.TryGetDefinition(e.MissionId, out MissionDefinition definition)) return;
            foreach (ObjectiveDefinition objective in definition.Objectives)
                if (objective.Id == e.ObjectiveId) Announce("toast.objective_done", _text.Get(objective.DescriptionKey));
        }

        string Title(string missionId)
        {
            // An unknown mission is shown by its raw id.
            return _missions.TryGetDefinition(missionId, out MissionDefinition definition) ? _text.Get(definition.TitleKey) : missionId;
        }

        /// The icon each mission toast carries, decided here once.
        static string AnnounceIcon(string key)
        {
            switch (key)
            {
                case "toast.mission_started": return "flag";
                case "toast.mission_paused": return "clock";
                case "toast.mission_resumed": return "flag";
                case "toast.objective_done": return "check";
                case "toast.mission_completed": return "trophy";
                // Keys not listed get a null icon.
                default: return null;
            }
        }

        void Announce(string key, string argument) =>
            _players.ToastAll(_text.Format(key, argument), AnnounceIcon(key));

        public void Dispose()
        {
            _record.Passed -= OnActivityPassed;
            foreach (IDisposable subscription in _subscriptions) subscription.Dispose();
            _subscriptions.Clear();
        }
    }
}
