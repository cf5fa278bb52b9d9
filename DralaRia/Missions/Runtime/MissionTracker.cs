using System;
using System.Collections.Generic;
using DralaRia.Core.Events;
using DralaRia.Missions.Definitions;

namespace DralaRia.Missions.Runtime
{
    /// <summary>
    /// The whole flow of a level: what has to be done
    /// before what, and what is done now.
    /// </summary>
    public sealed class MissionTracker
    {
        private readonly IEventBus _events;
        private readonly Dictionary<string, MissionDefinition> _definitions =
            new Dictionary<string, MissionDefinition>();
        private string _active;
        /// <summary>
        /// Starts at 0 while the cache starts at -1, so the first query always builds the cache.
        /// </summary>
        private int _version;
        private readonly Dictionary<string, MissionState> _states =
            new Dictionary<string, MissionState>();
        /// <summary>
        /// States whose mission is not defined yet; AddDefinitions moves them into _states when the
        /// definition arrives.
        /// </summary>
        private readonly Dictionary<string, MissionState> _pending =
            new Dictionary<string, MissionState>();
        /// <summary>
        /// Definition order as added: 0 for the first, 1 for the next. It decides which active
        /// mission is first and how paused ones sort.
        /// </summary>
        private readonly Dictionary<string, int> _order =
            new Dictionary<string, int>();

        // The questions the screens and the ground ask every frame. Each
        // is derived from the states and the definitions, which change
        // rarely and are read many times a frame,
        // so they are kept and thrown away when either changes.
        private readonly Dictionary<string, List<MissionDefinition>> _byGiver =
            new Dictionary<string, List<MissionDefinition>>();
        private readonly HashSet<string> _won = new HashSet<string>();
        private readonly List<PrizeDefinition> _wonInOrder = new List<PrizeDefinition>();
        private readonly List<string> _paused = new List<string>();
        private readonly Dictionary<int, string> _followed =
            new Dictionary<int, string>();
        private int _cachedVersion = -1;

        public MissionTracker(
            IEnumerable<MissionDefinition> definitions,
            IEventBus events)
        {
            _events = events ?? throw new ArgumentNullException(nameof(events));

            foreach (var definition in definitions)
            {
                // Dictionary.Add throws on a repeated id; unlike AddDefinitions, a null id here is
                // not checked first.
                _definitions.Add(definition.Id, definition);
                Index(definition);
            }
        }

        /// <summary>Moves on every change not announced on the event bus.</summary>
        public int Version => _version;

        private void Index(MissionDefinition definition)
        {
            // Assigned before the giver check, so missions without a giver still have an order for
            // sorting.
            _order[definition.Id] = _order.Count;
            if (string.IsNullOrEmpty(definition.Giver)) return;

            if (!_byGiver.TryGetValue(definition.Giver, out var list))
                _byGiver[definition.Giver] = list = new List<MissionDefinition>();
            list.Add(definition);
        }

        private void Changed()
        {
            _version++;
        }

        private void Refresh()
        {
            // Anything that changes states without calling Changed leaves these caches stale until
            // the next Changed.
            if (_cachedVersion == _version) return;
            _cachedVersion = _version;

            _active = null;
            _paused.Clear();
            _followed.Clear();
            foreach (var state in _states.Values)
            {
                if (state.Status == MissionStatus.Active)
                {
                    // Of several active missions, the one defined earliest wins, whatever order
                    // the dictionary yields.
                    if (_active == null
                        || _order[state.MissionId] < _order[_active])
                    {
                        _active = state.MissionId;
                    }

                    // One mission can be asked through two seats at
                    // once, and then it is followed from both.
                    // KeepOneActive stops one seat doing two.
                    foreach (var seat in state.Seats)
                    {
                        // If two active missions share a seat, the last one visited wins;
                        // KeepOneActive keeps that from happening.
                        _followed[seat] = state.MissionId;
                    }
                }
                else if (state.Status == MissionStatus.Paused)
                {
                    _paused.Add(state.MissionId);
                }
            }
            _paused.Sort((a, b) => _order[a].CompareTo(_order[b]));

            _won.Clear();
            _wonInOrder.Clear();
            foreach (var definition in _definitions.Values)
            {
                // Walks definitions in insertion order, so prizes come out in the order missions
                // were defined, with duplicates kept.
                if (GetStatus(definition.Id) != MissionStatus.Completed)
                    continue;
                foreach (var prize in definition.Prizes)
                {
                    _won.Add(prize.Id);
                    _wonInOrder.Add(prize);
                }
            }
        }

        /// <summary>Read-only view for UI/saving.</summary>
        public IEnumerable<MissionState> States
        {
            get
            {
                foreach (var s in _states.Values)
                {
                    yield return s;
                }

                // Pending states are listed too, so a save written now keeps missions this game
                // does not know.
                foreach (var s in _pending.Values)
                {
                    yield return s;
                }
            }
        }

        /// <summary>
        /// Whether the player's position meets a mission's condition.
        /// The missions read what a player is doing — names, the car,
        /// spots — and the game owns those, so it is asked here.
        /// </summary>
        public Func<ConditionDefinition, bool> RequirementCheck { get; set; }

        /// <summary>
        /// Adds missions while the game is running. The game keeps its
        /// missions in the scene, so the tracker must know them.
        /// States that were loaded before a definition arrived are
        /// matched up here, and any that name a mission the game has
        /// never heard of are left waiting rather than lost.
        /// </summary>
        public void AddDefinitions(IEnumerable<MissionDefinition> definitions)
        {
            foreach (var definition in definitions)
            {
                // Checked per definition; those before a bad one are already added when the
                // exception is thrown.
                if (definition?.Id == null)
                {
                    throw new ArgumentException("A mission has no id.");
                }

                if (_definitions.ContainsKey(definition.Id))
                {
                    throw new ArgumentException(
                        "Mission '" + definition.Id + "' is defined twice.");
                }

                _definitions.Add(definition.Id, definition);
                Index(definition);

                if (_pending.TryGetValue(definition.Id, out var pending))
                {
                    _pending.Remove(definition.Id);
                    // The loaded state replaces any state already kept for this id.
                    _states[definition.Id] = pending;
                }
            }

            // Seats and the active rule are re-applied now that pending states may have joined.
            KeepOneActive();
        }

        public IEnumerable<MissionDefinition> Definitions => _definitions.Values;

        public bool TryGetDefinition(
            string missionId,
            out MissionDefinition definition)
        {
            definition = null;
            return missionId != null && _definitions.TryGetValue(missionId, out definition);
        }

        /// <summary>The first active mission in order, or null.
        /// Each player's own is asked with <see cref="FollowedMission"/>.</summary>
        public string FirstActiveMission()
        {
            Refresh();
            return _active;
        }

        /// <summary>What this seat is following, or null.</summary>
        public string FollowedMission(int seat = 0)
        {
            Refresh();
            return _followed.TryGetValue(seat, out var id) ? id : null;
        }

        /// <summary>
        /// How the mission shows to this seat. Started either way, but
        /// a player can only follow one at a time, so any mission
        /// another seat is following is paused to them.
        /// </summary>
        public MissionStatus GetStatusFor(string missionId, int seat)
        {
            // GetStatus would throw on a null key, so null is looked up as the empty id and reads
            // as not started.
            var status = GetStatus(missionId ?? string.Empty);
            if (status != MissionStatus.Active) return status;
            // An active mission this seat does not follow shows as paused to it, even though its
            // stored status is Active.
            return FollowedMission(seat) == missionId
                ? MissionStatus.Active : MissionStatus.Paused;
        }

        public IReadOnlyList<string> PausedMissions()
        {
            Refresh();
            // The cached list itself; it is cleared and refilled on the next Refresh after a
            // change.
            return _paused;
        }

        public bool IsAnotherMissionActive(string missionId, int seat = 0)
        {
            string followed = FollowedMission(seat);
            return followed != null && followed != missionId;
        }

        public int GetProgress(string missionId, string objectiveId)
        {
            return missionId != null
                   && _states.TryGetValue(missionId, out var state)
                   && objectiveId != null
                   && state.ObjectiveProgress.TryGetValue(objectiveId, out var p)
                ? p : 0;
        }

        public bool IsObjectiveComplete(string missionId, string objectiveId)
        {
            if (!_definitions.TryGetValue(missionId ?? string.Empty, out var definition))
                return false;

            foreach (var objective in definition.Objectives)
            {
                if (objective.Id == objectiveId)
                {
                    // With duplicate objective ids, only the first one is checked.
                    return GetProgress(missionId, objectiveId)
                           >= objective.RequiredCount;
                }
            }

            return false;
        }

        public bool IsObjectiveActive(string missionId, string objectiveId)
        {
            foreach (var active in ActiveObjectives(missionId))
            {
                if (active.Id == objectiveId) return true;
            }
            return false;
        }

        public bool Accepts(MissionSignal signal, int seat = -1)
        {
            foreach (var pair in _states)
            {
                // A negative seat means any seat may match.
                if (seat >= 0 && !pair.Value.Seats.Contains(seat)) continue;
                foreach (var objective in ActiveObjectives(pair.Key))
                {
                    if (Matches(objective, signal)) return true;
                }
            }
            return false;
        }

        /// <summary>Replaces the current state, for loading a save.</summary>
        public void Load(IEnumerable<MissionState> states)
        {
            _states.Clear();
            _pending.Clear();
            foreach (var state in states)
            {
                // States without an id are dropped; null collections from an older save are filled
                // so later code need not check.
                if (state == null || state.MissionId == null) continue;
                state.ObjectiveProgress ??= new Dictionary<string, int>();
                state.StoredItems ??= new Dictionary<string, int>();
                state.Seats ??= new List<int>();
                if (_definitions.ContainsKey(state.MissionId))
                {
                    _states[state.MissionId] = state;
                }
                else
                {
                    // A save made when the game knew more missions
                    // than it does now. Holding the state is what
                    // keeps those missions where the player left
                    // them when the game has them again.
                    _pending[state.MissionId] = state;
                }
            }

            KeepOneActive();
        }

        /// <summary>
        /// A player is one boy and can follow one mission. Older saves
        /// could name two at once, so the second waits,
        /// rather than being left to notice it cannot finish. A mission
        /// with a seat keeps his; one with none takes the first seat.
        /// </summary>
        private void KeepOneActive()
        {
            // Copied so statuses can be changed while walking in definition order.
            var active = new List<MissionState>(_states.Values);
            active.Sort((a, b) => _order[a.MissionId].CompareTo(_order[b.MissionId]));

            var taken = new HashSet<int>();
            foreach (var state in active)
            {
                if (state.Status != MissionStatus.Active)
                {
                    state.Seats.Clear();
                    continue;
                }
                // A mission with no seat is given seat 0, then loses it if an earlier mission
                // already has it.
                if (state.Seats.Count == 0) state.Seats.Add(0);
                // A seat claimed by an earlier mission is removed here. For example, missions A
                // then B both on seat 0: A keeps it, B ends with no seats and is paused.
                state.Seats.RemoveAll(seat => !taken.Add(seat));
                if (state.Seats.Count == 0)
                    state.Status = MissionStatus.Paused;
            }
            // Always bumps the version, even when nothing moved, so caches rebuild after any load
            // or add.
            Changed();
        }

        /// <summary>
        /// True when every mission this one follows has finished and
        /// every prize it needs has been won.
        /// </summary>
        public bool IsChainReady(string missionId)
        {
            if (!_definitions.TryGetValue(
                    missionId ?? string.Empty,
                    out var definition))
            {
                return false;
            }

            foreach (var requiredId in definition.After)
            {
                // An unknown id in After never reads Completed, so the mission is never ready.
                if (GetStatus(requiredId) != MissionStatus.Completed)
                {
                    return false;
                }
            }

            foreach (var prizeId in definition.Needs)
            {
                if (!HasPrize(prizeId)) return false;
            }
            return true;
        }

        private bool RequirementMet(MissionDefinition definition)
        {
            // With no condition, or no game hook set, the requirement counts as met.
            return definition.Requires == null
                   || RequirementCheck == null
                   || RequirementCheck(definition.Requires);
        }

        /// <summary>Not done, not started, and ready to begin.</summary>
        public bool IsAvailable(string missionId)
        {
            // The indexer throws for an id with no definition, but IsChainReady is false first for
            // those, so it is never reached.
            return GetStatus(missionId ?? string.Empty) == MissionStatus.NotStarted
                   && IsChainReady(missionId)
                   && RequirementMet(_definitions[missionId]);
        }

        /// <summary>
        /// Ready in every way <i>but</i> the condition on the mission's
        /// own room. The giver's mark has to show there, so the player
        /// who needs a ready-made car goes to the garage to fetch one.
        /// </summary>
        public bool IsWaitingOnRequirement(string missionId)
        {
            return GetStatus(missionId ?? string.Empty) == MissionStatus.NotStarted
                   && IsChainReady(missionId)
                   && !RequirementMet(_definitions[missionId]);
        }

        public bool HasPrize(string prizeId)
        {
            if (string.IsNullOrEmpty(prizeId))
            {
                return false;
            }

            Refresh();
            return _won.Contains(prizeId);
        }

        /// <summary>
        /// Every prize the player has won, in the order the missions
        /// are defined. The backpack is this list minus the gifts
        /// already handed over.
        /// </summary>
        public IReadOnlyList<PrizeDefinition> WonPrizes()
        {
            Refresh();
            return _wonInOrder;
        }

        public MissionStatus GetStatus(string missionId)
        {
            return _states.TryGetValue(missionId, out var state)
                ? state.Status
                : MissionStatus.NotStarted;
        }

        /// <summary>
        /// Begins a mission. <paramref name="seat"/> is the player it
        /// begins for; whatever he was following is let go first.
        /// </summary>
        public bool Start(string missionId, int seat = 0)
        {
            // A null id throws ArgumentNullException from the dictionary rather than this message.
            if (!_definitions.ContainsKey(missionId))
            {
                throw new ArgumentException(
                    $"Unknown mission '{missionId}'.");
            }

            // A paused or completed mission cannot be started again; Resume is the only way back
            // for a paused one.
            if (GetStatus(missionId) != MissionStatus.NotStarted)
            {
                return false;
            }

            // The seat's current mission is let go first, so one seat never follows two.
            Leave(seat);
            _states[missionId] = new MissionState
            {
                MissionId = missionId,
                Status = MissionStatus.Active,
                Seats = { seat },
            };
            Changed();
            _events.Publish(new MissionStartedEvent(missionId));
            return true;
        }

        /// <summary>
        /// Takes up one that is paused — started by this player, or
        /// paused because another had hold of it.
        /// </summary>
        public bool Resume(string missionId, int seat = 0)
        {
            // Also true when another seat follows the mission, so two seats can share one active
            // mission.
            if (GetStatusFor(missionId, seat) != MissionStatus.Paused)
                return false;

            Leave(seat);
            var state = _states[missionId];
            // Resuming a mission someone else already follows leaves it Active and adds this seat
            // beside theirs.
            state.Status = MissionStatus.Active;
            state.Seats.Add(seat);
            Changed();
            _events.Publish(new MissionResumedEvent(missionId));
            return true;
        }

        /// <summary>
        /// Gives up an unfinished mission for now. The work already
        /// done stays done, and the mission stands where it was left to
        /// be taken up again with <see cref="Resume"/>.
        /// </summary>
        public bool Pause(string missionId)
        {
            if (GetStatus(missionId ?? string.Empty) != MissionStatus.Active)
            {
                return false;
            }

            _states[missionId].Status = MissionStatus.Paused;
            // Every seat following it loses it, not just the one that asked.
            _states[missionId].Seats.Clear();
            Changed();
            _events.Publish(new MissionPausedEvent(missionId));
            return true;
        }

        /// <summary>
        /// Lets a player let go of whatever he is doing. It is put away
        /// only if he was last, and only if he is following it; a
        /// mission someone else is still on stays up.
        /// </summary>
        private void Leave(int seat)
        {
            string followed = FollowedMission(seat);
            if (followed == null) return;
            var state = _states[followed];

            // The last follower leaving pauses the mission; with more followers only this seat is
            // removed.
            if (state.Seats.Count <= 1)
            {
                Pause(followed);
                return;
            }
            state.Seats.Remove(seat);
            Changed();
        }

        // --- mission items ----------------------------------------------

        /// <summary>How many still have to be taken in to finish the objective.</summary>
        public int ItemsToPlace(string missionId, string objectiveId,
                                bool onlyOnItsStep = false)
        {
            if (GetStatus(missionId ?? string.Empty) != MissionStatus.Active)
            {
                return 0;
            }

            // Only on its own step, so holding things taken in for a
            // later objective does not count against this one.
            if (onlyOnItsStep && !IsObjectiveActive(missionId, objectiveId)) return 0;

            var objective = FindObjective(missionId, objectiveId);
            if (objective == null) return 0;
            // Never negative, even if progress exceeds the required count.
            return System.Math.Max(0, objective.RequiredCount
                                      - GetProgress(missionId, objectiveId));
        }

        /// <summary>Counts one carried item as already taken in.</summary>
        public void StoreItem(string missionId, string objectiveId)
        {
            if (objectiveId == null
                || !_states.TryGetValue(missionId ?? string.Empty, out var state)) return;

            // A missing entry starts at zero, so the first call stores 1.
            state.StoredItems.TryGetValue(objectiveId, out var stored);
            // Stored items are counted but never checked against the required count, and
            // completion clears them.
            state.StoredItems[objectiveId] = stored + 1;
            _events.Publish(new MissionItemsStoredEvent(missionId));
        }

        public int StoredItems(string missionId, string objectiveId)
        {
            return objectiveId != null
                   && _states.TryGetValue(missionId ?? string.Empty, out var state)
                   && state.StoredItems.TryGetValue(objectiveId, out var stored)
                ? stored : 0;
        }

        /// <summary>
        /// Gives the stored ones back so they can be taken in again.
        /// Returns how many were given back.
        /// </summary>
        public int TakeBackStoredItems(string missionId, string objectiveId)
        {
            int stored = StoredItems(missionId, objectiveId);
            // Nothing is taken back from a paused or completed mission; the stored count is then
            // kept.
            if (stored == 0 || GetStatus(missionId) != MissionStatus.Active) return 0;

            var state = _states[missionId];
            state.StoredItems.Remove(objectiveId);
            _events.Publish(new MissionItemsStoredEvent(missionId));
            // Reports at most what is still needed. For example, 5 stored with 2 still to place
            // gives back 2, though all 5 are cleared.
            return System.Math.Min(stored, ItemsToPlace(missionId, objectiveId));
        }

        private ObjectiveDefinition FindObjective(string missionId, string objectiveId)
        {
            if (objectiveId == null
                || !_definitions.TryGetValue(missionId ?? string.Empty, out var definition))
            {
                return null;
            }

            foreach (var objective in definition.Objectives)
            {
                if (objective.Id == objectiveId) return objective;
            }
            return null;
        }

        public IEnumerable<ObjectiveDefinition> ActiveObjectives(string missionId)
        {
            if (GetStatus(missionId) != MissionStatus.Active)
            {
                yield break;
            }

            var definition = _definitions[missionId];
            var state = _states[missionId];

            foreach (var objective in definition.Objectives)
            {
                // Done objectives are skipped whatever their order, so a sequential mission yields
                // the first unfinished one.
                if (IsObjectiveDone(state, objective))
                {
                    continue;
                }

                yield return objective;

                // A sequential mission offers only one objective at a time; otherwise every
                // unfinished one is offered.
                if (definition.Sequential)
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// What shows above an NPC's head. A player's own
        /// doings count only while someone is following them — a mission
        /// no seat follows must not decide the step mark.
        /// </summary>
        public NpcMarker MarkerFor(string npcId)
        {
            if (string.IsNullOrEmpty(npcId)) return NpcMarker.None;
            Refresh();

            // A step mark comes only from missions some seat follows; a followed talk step
            // outranks any giver mark.
            foreach (string missionId in _followed.Values)
            {
                foreach (var objective in ActiveObjectives(missionId))
                {
                    if (objective.Target != npcId) continue;
                    if (string.Equals(objective.Type, "TalkToNPC", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(objective.Type, "Speak", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(objective.Type, "Answer", StringComparison.OrdinalIgnoreCase))
                    {
                        return NpcMarker.MissionStep;
                    }
                }
            }

            if (!_byGiver.TryGetValue(npcId, out var given))
                return NpcMarker.None;
            foreach (var definition in given)
            {
                // A paused mission from this giver outranks a new one on offer.
                if (GetStatus(definition.Id) == MissionStatus.Paused)
                    return NpcMarker.PausedMission;
            }
            foreach (var definition in given)
            {
                if (IsAvailable(definition.Id)) return NpcMarker.NewMission;
            }
            return NpcMarker.None;
        }

        /// <summary>
        /// Records that something happened in the game. Progress is
        /// offered to every active mission; only the objective whose
        /// type and target both match receives it.
        /// </summary>
        public void Signal(MissionSignal signal)
        {
            Signal(signal, -1);
        }

        /// <summary>
        /// The mission only a seat who follows it may count against
        /// (<paramref name="seat"/> non-negative). A negative seat
        /// ignores whoever acted: anyone who does the thing has done it.
        /// </summary>
        public void Signal(MissionSignal signal, int seat)
        {
            // Copied because TryComplete and event handlers may change the states while this loop
            // runs.
            foreach (var missionId in new List<string>(_states.Keys))
            {
                var state = _states[missionId];
                if (state.Status != MissionStatus.Active) continue;
                if (seat >= 0 && !state.Seats.Contains(seat)) continue;
                // Copied so progress made while walking does not change which objectives this
                // signal reaches.
                foreach (var objective in new List<ObjectiveDefinition>(
                             ActiveObjectives(missionId)))
                {
                    if (!Matches(objective, signal)) continue;

                    state.ObjectiveProgress.TryGetValue(objective.Id, out var current);
                    // Each matching signal adds at least 1, capped at the required count. For
                    // example, progress 2 of 3 with amount 5 becomes 3.
                    current = Math.Min(
                        objective.RequiredCount,
                        current + Math.Max(1, signal.Amount));
                    state.ObjectiveProgress[objective.Id] = current;

                    _events.Publish(new ObjectiveProgressedEvent(
                        missionId,
                        objective.Id,
                        current,
                        objective.RequiredCount));
                }

                // Checked even when nothing matched, so a mission whose objectives are all already
                // met completes on any signal.
                TryComplete(missionId);
            }
        }

        private void TryComplete(string missionId)
        {
            var definition = _definitions[missionId];
            var state = _states[missionId];

            foreach (var objective in definition.Objectives)
            {
                if (!IsObjectiveDone(state, objective))
                {
                    return;
                }
            }

            // Completed is never undone here, so the mission cannot become active again.
            state.Status = MissionStatus.Completed;
            state.Seats.Clear();
            Changed();

            // What was carried away from the scene is used up.
            state.StoredItems.Clear();
            _events.Publish(new MissionCompletedEvent(missionId, definition.RewardId));
        }

        private static bool IsObjectiveDone(
            MissionState state,
            ObjectiveDefinition objective)
        {
            // With no progress entry an objective is undone, even if its required count is zero.
            return state.ObjectiveProgress.TryGetValue(objective.Id, out var p)
                   && p >= objective.RequiredCount;
        }

        private static bool Matches(
            ObjectiveDefinition objective,
            MissionSignal signal)
        {
            // Type is compared without case but target with case; an objective with no target
            // accepts any target.
            return string.Equals(
                       objective.Type,
                       signal.Type,
                       StringComparison.OrdinalIgnoreCase)
                   && (string.IsNullOrEmpty(objective.Target)
                       || string.Equals(
                           objective.Target,
                           signal.Target,
                           StringComparison.Ordinal));
        }
    }
}
