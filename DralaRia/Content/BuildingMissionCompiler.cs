/*
 * Compiles a catalog of buildings and their missions into mission definitions and dialogue
 * definitions. Missions walks each building's chain in Number order and makes every compiled
 * mission wait on the one before it through After. Dialogues emits one giver dialogue per
 * building, plus one clue or thanks dialogue per mission that is not external. External missions
 * produce no output of their own, but they still count as the predecessor of the next mission. The
 * key and id helpers are used both when building definitions and in KeysOf, so the localisation
 * keys listed there match the ones the definitions reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DralaRia.Dialogue.Definitions;
using DralaRia.MiniGames.Definitions;
using DralaRia.Missions.Definitions;

namespace DralaRia.Content
{
    /// <summary>
    /// This compiler is the translation layer: one catalog of buildings and
    /// missions, compiled into ordinary mission and dialogue definitions.
    /// </summary>
    public static class BuildingMissionCompiler
    {
        /// <summary>
        /// Objective ids. Game objectives become "game" plus their one-based position in Games, and
        /// a skipped game still uses up its number: with the second of three games unplayable the
        /// ids are game1 and game3.
        /// </summary>
        public const string GameStepPrefix = "game";
        public const string FetchStep = "fetch";
        public const string ClueStep = "clue";
        public const string AnswerStep = "answer";
        /// <summary>The signal the correct answer sends to the giver; the
        /// answer objective listens for it.</summary>
        public const string AnswerSignal = "Answer";
        /// <summary>
        /// The one unlock that WaitingKey maps to a fixed key instead of appending it.
        /// </summary>
        public const string TimeMachineUnlock = "zone.old_west";

        /// <summary>
        /// Used both as the showcase node's id and as the Next target of the showcase choice, so
        /// the two always agree.
        /// </summary>
        public const string ShowcaseNode = "bm_showcase";

        /// <summary>
        /// For activity "x" this gives "bm.play.x", the objective description key and one of the
        /// keys in KeysOf.
        /// </summary>
        public static string PlayKey(string activityId) => "bm.play." + activityId;

        public static string GiverKey(string buildingId, string line)
            => "bm." + buildingId + "." + line;

        /// <summary>
        /// The hello node sets this flag and the hello entry tests it. It is keyed on the giver's
        /// id, not the building's.
        /// </summary>
        public static string MetFlag(MissionBuilding building)
            => "met." + building.Giver.Id;

        /// <summary>
        /// For TimeMachineUnlock this gives "bm.waiting.old_west", a key listed in SharedKeys. Any
        /// other unlock u gives "bm.waiting." + u.
        /// </summary>
        public static string WaitingKey(string unlock)
            => unlock == TimeMachineUnlock ? "bm.waiting.old_west" : "bm.waiting." + unlock;

        /// <summary>
        /// A mission that needs TimeMachineUnlock and is itself placed in an era gets the shared
        /// time-machine line. Every other mission falls back to the key for its unlock.
        /// </summary>
        public static string WaitingKey(BuildingMission mission)
            => mission.Requires == TimeMachineUnlock && IsInThePast(mission)
                ? "bm.waiting.time_machine"
                : WaitingKey(mission.Requires);

        public static bool IsInThePast(BuildingMission mission)
        {
            // The spot comes from the fetch step if there is one, otherwise from the know step.
            // With no step, no spot or no anchor, the result is false.
            var anchor = (mission.Fetch?.At ?? mission.Know?.At)?.Anchor;
            return anchor != null && anchor.StartsWith(BuildingMissionAnchors.EraPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// When playable is null, every game is kept. Otherwise only activities for which playable
        /// returns true become objectives.
        /// </summary>
        public static List<MissionDefinition> Missions(
            BuildingMissionCatalog catalog,
            ActivityCatalog activities,
            Func<string, bool> playable = null)
        {
            var list = new List<MissionDefinition>();
            foreach (var building in catalog.Buildings)
            {
                // Reset for each building, so After never links missions from different buildings.
                string previous = null;
                foreach (var mission in catalog.ChainOf(building.Id))
                {
                    if (mission.External == null)
                    {
                        list.Add(Mission(catalog, building, mission, previous, activities, playable));
                    }
                    // Updated for external missions too. The next compiled mission then waits on
                    // the external id, because Id returns External when it is set.
                    previous = mission.Id;
                }
            }
            return list;
        }

        static MissionDefinition Mission(
            BuildingMissionCatalog catalog,
            MissionBuilding building,
            BuildingMission mission,
            string previous,
            ActivityCatalog activities,
            Func<string, bool> playable)
        {
            // For Building "b" and Number 3, Key is "bm.b.03", so TitleKey is "bm.b.03.title" and
            // RewardId is "reward.bm.b.03".
            var definition = new MissionDefinition
            {
                Id = mission.Id,
                TitleKey = mission.Key + ".title",
                Giver = building.Giver.Id,
                Sequential = true,
                RewardId = "reward." + mission.Key,
            };
            if (previous != null)
            {
                definition.After.Add(previous);
            }
            // Prerequisite mission ids are copied as they stand.
            definition.Needs.AddRange(mission.Needs);
            if (!string.IsNullOrEmpty(mission.Requires))
            {
                // An empty or null Requires adds no unlock condition.
                definition.Requires = new ConditionDefinition { Type = "hasUnlock", Target = mission.Requires };
            }
            for (int i = 0; i < mission.Games.Count; i++)
            {
                var activity = mission.Games[i];
                // Dropped games still advance i, so the numbering of later game ids stays tied to
                // their position in Games.
                if (playable != null && !playable(activity))
                {
                    continue;
                }
                // Each game reports with the signal declared on the activity,
                // falling back to the plain mini-game completion.
                var signal = activities != null && activities.TryGet(activity, out var definitionOfActivity) && !string.IsNullOrEmpty(definitionOfActivity.MissionSignal)
                    ? definitionOfActivity.MissionSignal
                    : "CompleteMiniGame";
                definition.Objectives.Add(new ObjectiveDefinition
                {
                    Id = GameStepPrefix + (i + 1).ToString("0", CultureInfo.InvariantCulture),
                    Type = signal,
                    Target = activity,
                    DescriptionKey = PlayKey(activity),
                });
            }
            // Objectives are appended in a fixed sequence: games, then the world task, then either
            // the fetch step or the clue and answer steps.
            if (mission.Task != null)
            {
                definition.Objectives.Add(new ObjectiveDefinition
                {
                    Id = "task",
                    Type = "Interact",
                    Target = WorldTaskKinds.TaskId(mission),
                    DescriptionKey = WorldTaskKinds.DescriptionKey(mission.Task.Kind),
                });
            }
            // With a fetch step, the mission ends in a single Deliver of ItemId. Any mission
            // without a fetch step gets the clue and answer pair, even if Know is null.
            if (mission.Fetch != null)
            {
                definition.Objectives.Add(new ObjectiveDefinition
                {
                    Id = FetchStep,
                    Type = "Deliver",
                    Target = mission.ItemId,
                    DescriptionKey = mission.Key + ".obj",
                });
            }
            else
            {
                definition.Objectives.Add(new ObjectiveDefinition
                {
                    Id = ClueStep,
                    Type = "Interact",
                    Target = mission.ClueId,
                    DescriptionKey = mission.Key + ".obj",
                });
                // Targets the giver id, which is the same target the correct-answer choice in
                // AddMissionNodes signals.
                definition.Objectives.Add(new ObjectiveDefinition
                {
                    Id = AnswerStep,
                    Type = AnswerSignal,
                    Target = building.Giver.Id,
                    DescriptionKey = GiverKey(building.Id, "answer_step"),
                });
            }
            // A Reward that is null or matches no prize adds nothing.
            var prize = catalog.Prize(mission.Reward);
            if (prize != null)
            {
                definition.Prizes.Add(new PrizeDefinition { Kind = prize.Kind, Id = prize.Id, NameKey = prize.NameKey });
                // Only prizes of kind "wear" are also granted as reward items. Every kind is
                // listed in Prizes.
                if (prize.Kind == "wear")
                {
                    definition.RewardItems.Add(prize.Id);
                }
            }
            return definition;
        }

        /// <summary>
        /// Each building gets a giver dialogue, even when its chain is empty or fully external.
        /// Each compiled mission then gets a clue dialogue if it has a know step, or a thanks
        /// dialogue otherwise.
        /// </summary>
        public static List<DialogueDefinition> Dialogues(BuildingMissionCatalog catalog)
        {
            var list = new List<DialogueDefinition>();
            foreach (var building in catalog.Buildings)
            {
                var chain = catalog.ChainOf(building.Id);
                list.Add(GiverDialogue(catalog, building, chain));
                foreach (var mission in chain)
                {
                    if (mission.External != null)
                    {
                        continue;
                    }
                    if (mission.Know != null)
                    {
                        list.Add(new DialogueDefinition
                        {
                            Id = mission.ClueDialogue,
                            SpeakerKey = ClueNameKey(mission.Know.Clue),
                            Start = "read",
                            Nodes =
                            {
                                new DialogueNode { Id = "read", LineKey = mission.Key + ".clue" },
                            },
                        });
                    }
                    else
                    {
                        list.Add(new DialogueDefinition
                        {
                            Id = mission.ThanksDialogue,
                            SpeakerKey = building.Giver.NameKey,
                            Start = "thanks",
                            Nodes =
                            {
                                new DialogueNode { Id = "thanks", LineKey = mission.Key + ".thanks" },
                            },
                        });
                    }
                }
            }
            return list;
        }

        public static string ClueNameKey(string clue) => "clue." + clue + ".name";

        /// <summary>
        /// Objective is left null unless a specific objective of the mission is being tested.
        /// </summary>
        static ConditionDefinition When(string type, string target, string objective = null)
            => new ConditionDefinition { Type = type, Target = target, Objective = objective };

        static ConditionDefinition Not(ConditionDefinition child)
            => new ConditionDefinition { Type = "not", Children = { child } };

        /// <summary>
        /// For Number 3 and part "offer" this gives "bm_03_offer". Numbers of 100 or more print all
        /// their digits.
        /// </summary>
        static string Node(BuildingMission mission, string part)
            => "bm_" + mission.Number.ToString("00", CultureInfo.InvariantCulture) + "_" + part;

        /// <summary>
        /// Builds one building's giver dialogue. Entries map a condition to a start node, and the
        /// nodes hold the lines, choices and effects for every compiled mission in the chain.
        /// </summary>
        static DialogueDefinition GiverDialogue(
            BuildingMissionCatalog catalog,
            MissionBuilding building,
            List<BuildingMission> chain)
        {
            var giver = building.Giver;
            var definition = new DialogueDefinition
            {
                Id = giver.Dialogue,
                SpeakerKey = giver.NameKey,
                Start = "bm_idle",
            };
            // Only compiled missions get entries and nodes. The full chain is still needed for
            // preMet and for the done entry.
            var missions = chain.FindAll(m => m.External == null);
            // A room whose first mission belongs to an earlier story: that giver
            // is already met, so she gets no hello entry and no hello node.
            bool preMet = chain.Count > 0 && chain[0].External != null;

            // Entries are appended grouped by kind in this fixed sequence: paused, ask, where,
            // active, hello, offer, waiting, done.
            foreach (var mission in missions)
            {
                definition.Entries.Add(new DialogueEntry { When = When("missionPaused", mission.Id), Node = Node(mission, "paused") });
            }

            foreach (var mission in missions)
            {
                if (mission.Know != null)
                {
                    // Only know missions have an ask entry. It matches while the answer objective
                    // is active.
                    definition.Entries.Add(new DialogueEntry { When = When("objectiveActive", mission.Id, AnswerStep), Node = Node(mission, "ask") });
                }
            }
            foreach (var mission in missions)
            {
                // Matches while the mission's first non-game step is active: fetch for fetch
                // missions, clue for the rest.
                definition.Entries.Add(new DialogueEntry
                {
                    When = When("objectiveActive", mission.Id, mission.Fetch != null ? FetchStep : ClueStep),
                    Node = Node(mission, "where"),
                });
            }
            foreach (var mission in missions)
            {
                // Every active mission shares the one games-hint node.
                definition.Entries.Add(new DialogueEntry { When = When("missionActive", mission.Id), Node = "bm_games" });
            }
            if (!preMet)
            {
                // Matches until the giver's met flag is set.
                definition.Entries.Add(new DialogueEntry { When = Not(When("flag", MetFlag(building))), Node = "bm_hello" });
            }
            foreach (var mission in missions)
            {
                definition.Entries.Add(new DialogueEntry { When = When("missionAvailable", mission.Id), Node = Node(mission, "offer") });
            }
            foreach (var mission in missions)
            {
                if (!string.IsNullOrEmpty(mission.Requires))
                {
                    definition.Entries.Add(new DialogueEntry { When = When("missionWaiting", mission.Id), Node = Node(mission, "waiting") });
                }
            }
            // Keyed on the last mission of the whole chain, which may be an external one.
            if (chain.Count > 0)
            {
                definition.Entries.Add(new DialogueEntry { When = When("missionCompleted", chain[chain.Count - 1].Id), Node = "bm_done" });
            }

            var nodes = definition.Nodes;
            nodes.Add(new DialogueNode { Id = "bm_idle", LineKey = GiverKey(building.Id, "idle") });
            nodes.Add(new DialogueNode { Id = "bm_done", LineKey = GiverKey(building.Id, "done") });
            nodes.Add(new DialogueNode { Id = "bm_games", LineKey = "bm.hint.games" });
            nodes.Add(new DialogueNode { Id = "bm_bye", LineKey = "bm.bye" });
            nodes.Add(new DialogueNode { Id = "bm_stay", LineKey = "mission.switch.stay" });

            BuildingMission showcase = BuildingShowcase.Pick(catalog, building.Id);
            bool worn = showcase != null && BuildingShowcase.IsWorn(catalog.Prize(showcase.Reward)?.StandIn);

            // Builds a fresh choice on every call, so each node gets its own instance. The choice
            // is hidden once the showcase mission is completed, and the function returns null when
            // the building has no showcase.
            DialogueChoice AskShowcase()
            {
                if (showcase == null)
                {
                    return null;
                }
                return new DialogueChoice
                {
                    TextKey = worn ? "bm.choice.showcase_worn" : "bm.choice.showcase",
                    Next = ShowcaseNode,
                    When = Not(When("missionCompleted", showcase.Id)),
                };
            }

            if (showcase != null)
            {
                // The showcase node is added only when the showcase choice can exist, so no choice
                // points at a missing node.
                nodes.Add(new DialogueNode { Id = ShowcaseNode, LineKey = "bm.showcase", Source = BuildingShowcase.Source(building.Id) });
            }
            if (!preMet)
            {
                // Shows one "tell me" choice per mission that is currently available, then the
                // showcase choice, then a bye choice with no Next.
                var hello = new DialogueNode { Id = "bm_hello", LineKey = GiverKey(building.Id, "hello") };
                hello.Effects.Add(new DialogueEffect { Type = "setFlag", Target = MetFlag(building) });
                foreach (var mission in missions)
                {
                    hello.Choices.Add(new DialogueChoice { TextKey = "bm.choice.tell_me", Next = Node(mission, "offer"), When = When("missionAvailable", mission.Id) });
                }
                if (showcase != null)
                {
                    hello.Choices.Add(AskShowcase());
                }
                hello.Choices.Add(new DialogueChoice { TextKey = "common.choice.bye" });
                nodes.Add(hello);
            }

            foreach (var mission in missions)
            {
                // Each mission's offer node gets its own showcase choice, or null when there is no
                // showcase.
                AddMissionNodes(nodes, building, mission, AskShowcase());
            }
            return definition;
        }

        /// <summary>
        /// Adds the offer, accept, switch, pause and resume nodes, the where node, the waiting node
        /// when Requires is set, and for know missions the question with its right and wrong
        /// answers.
        /// </summary>
        static void AddMissionNodes(List<DialogueNode> nodes, MissionBuilding building, BuildingMission mission, DialogueChoice askShowcase)
        {
            // True while some mission other than this one is active. It is used to route between a
            // direct start and a switch warning.
            var busy = When("otherMissionActive", mission.Id);

            var offer = new DialogueNode { Id = Node(mission, "offer"), LineKey = mission.Key + ".offer" };
            // Both accept choices share one text. Exactly one is shown, depending on whether
            // another mission is active.
            offer.Choices.Add(new DialogueChoice { TextKey = "bm.choice.accept", Next = Node(mission, "accept"), When = Not(busy) });
            offer.Choices.Add(new DialogueChoice { TextKey = "bm.choice.accept", Next = Node(mission, "switch"), When = When("otherMissionActive", mission.Id) });
            offer.Choices.Add(new DialogueChoice { TextKey = "mission.choice.not_now", Next = "bm_bye" });
            if (askShowcase != null)
            {
                offer.Choices.Add(askShowcase);
            }
            nodes.Add(offer);
            // Only this node carries the startMission effect. Both the direct path and the
            // confirmed switch reach it.
            var accept = new DialogueNode { Id = Node(mission, "accept"), LineKey = "bm.accept" };
            accept.Effects.Add(new DialogueEffect { Type = "startMission", Target = mission.Id });
            nodes.Add(accept);
            // Declining the switch goes to the shared stay line, and confirming goes on to accept.
            nodes.Add(new DialogueNode { Id = Node(mission, "switch"), LineKey = "mission.switch.warning", Choices =
            {
                new DialogueChoice { TextKey = "mission.choice.switch_no", Next = "bm_stay" },
                new DialogueChoice { TextKey = "mission.choice.switch_yes", Next = Node(mission, "accept") },
            } });

            // Mirrors the offer flow, but resumes the mission: a direct resume, a resume behind a
            // switch warning, or not now.
            nodes.Add(new DialogueNode { Id = Node(mission, "paused"), LineKey = "mission.paused.hello", Choices =
            {
                new DialogueChoice { TextKey = "mission.choice.carry_on", Next = Node(mission, "resumed"), When = Not(When("otherMissionActive", mission.Id)) },
                new DialogueChoice { TextKey = "mission.choice.carry_on", Next = Node(mission, "resume_switch"), When = When("otherMissionActive", mission.Id) },
                new DialogueChoice { TextKey = "mission.choice.not_now", Next = "bm_stay" },
            } });
            nodes.Add(new DialogueNode { Id = Node(mission, "resume_switch"), LineKey = "mission.switch.warning", Choices =
            {
                new DialogueChoice { TextKey = "mission.choice.switch_no", Next = "bm_stay" },
                new DialogueChoice { TextKey = "mission.choice.switch_yes", Next = Node(mission, "resumed") },
            } });
            var resumed = new DialogueNode { Id = Node(mission, "resumed"), LineKey = "mission.resumed.line" };
            resumed.Effects.Add(new DialogueEffect { Type = "resumeMission", Target = mission.Id });
            nodes.Add(resumed);

            // Other nodes lead back here: "look again" and the wrong-answer node.
            nodes.Add(new DialogueNode { Id = Node(mission, "where"), LineKey = mission.Key + ".where" });
            if (!string.IsNullOrEmpty(mission.Requires))
            {
                // Added under the same Requires test as the waiting entry, so that entry always
                // has a node.
                nodes.Add(new DialogueNode { Id = Node(mission, "waiting"), LineKey = WaitingKey(mission) });
            }
            // Missions without a know step need no question nodes.
            if (mission.Know == null)
            {
                return;
            }
            var ask = new DialogueNode { Id = Node(mission, "ask"), LineKey = mission.Key + ".question" };
            // Answers are zero-based. With Answers 3 and Correct 1, choice 1 leads to right,
            // choices 0 and 2 lead to wrong, and "look again" follows as index 3.
            for (int i = 0; i < mission.Know.Answers; i++)
            {
                ask.Choices.Add(new DialogueChoice { TextKey = AnswerKey(mission, i), Next = Node(mission, i == mission.Know.Correct ? "right" : "wrong") });
            }
            ask.Choices.Add(new DialogueChoice { TextKey = "bm.choice.look_again", Next = Node(mission, "where") });
            // The signal lands on the correct answer choice itself.
            ask.Choices[mission.Know.Correct].Effects.Add(new DialogueEffect { Type = "signal", Signal = AnswerSignal, Target = building.Giver.Id });
            nodes.Add(ask);
            nodes.Add(new DialogueNode { Id = Node(mission, "right"), LineKey = mission.Key + ".thanks" });
            // After the wrong line, the dialogue continues to the where node so the player can
            // look again.
            nodes.Add(new DialogueNode { Id = Node(mission, "wrong"), LineKey = "bm.wrong", Next = Node(mission, "where") });
        }

        /// <summary>
        /// For Key "bm.b.03" and index 2 this gives "bm.b.03.answer.2".
        /// </summary>
        public static string AnswerKey(BuildingMission mission, int index)
            => mission.Key + ".answer." + index.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Lists the mission-specific localisation keys the compiled definitions reference. Giver
        /// lines built with GiverKey and the SharedKeys are not included, and external missions
        /// yield nothing.
        /// </summary>
        public static IEnumerable<string> KeysOf(BuildingMission mission)
        {
            if (mission.External != null)
            {
                yield break;
            }
            foreach (var line in new[] { "title", "offer", "where", "thanks", "obj" })
            {
                yield return mission.Key + "." + line;
            }
            foreach (var activity in mission.Games)
            {
                yield return PlayKey(activity);
            }
            if (mission.Fetch != null)
            {
                yield return mission.Key + ".item";
            }
            // The same Requires test as for the waiting node, so the same key is produced.
            if (!string.IsNullOrEmpty(mission.Requires))
            {
                yield return WaitingKey(mission);
            }
            if (mission.Know == null)
            {
                yield break;
            }
            // Know missions also need the clue text, the question, the clue's display name and one
            // key per answer.
            yield return mission.Key + ".clue";
            yield return mission.Key + ".question";
            yield return ClueNameKey(mission.Know.Clue);
            for (int a = 0; a < mission.Know.Answers; a++)
            {
                yield return AnswerKey(mission, a);
            }
        }

        /// <summary>Lines shared by every building.</summary>
        public static readonly string[] SharedKeys =
        {
            "bm.accept", "bm.bye", "bm.hint.games", "bm.wrong",
            "bm.choice.accept", "bm.choice.tell_me", "bm.choice.look_again",
            "bm.waiting.old_west", "bm.waiting.time_machine",
            "mission.switch.warning", "mission.choice.switch_yes", "mission.choice.switch_no", "mission.switch.stay",
            "mission.paused.hello", "mission.choice.carry_on", "mission.choice.not_now", "mission.resumed.line",
            "common.choice.bye",
            "bm.choice.showcase", "bm.choice.showcase_worn", "bm.showcase",
        };

        /// <summary>
        /// Condition type names. The first nine are the ones the giver dialogue builds through When
        /// and Not.
        /// </summary>
        public static readonly string[] ConditionTypes =
        {
            "not", "flag", "missionPaused", "otherMissionActive", "objectiveActive", "missionActive",
            "missionAvailable", "missionWaiting", "missionCompleted", "all",
        };

        /// <summary>
        /// The four effect types this compiler puts on dialogue nodes and choices.
        /// </summary>
        public static readonly string[] EffectTypes =
        {
            "startMission", "resumeMission", "signal", "setFlag",
        };
    }
}
