/*
 * Stores dialogues by id and checks each graph's structure before it is stored, so every
 * definition in the catalog has passed CheckGraph. AddOrExtend builds a new merged definition and
 * swaps it in only when that merged graph also passes, leaving the stored one untouched on
 * failure. FindUnknownTypes is a separate pass that checks type names against the effect and
 * condition registries, so it gives meaningful results only once those registries are filled. It
 * collects problems rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.Dialogue.Definitions;
using DralaRia.Missions.Conditions;
using DralaRia.Missions.Definitions;

namespace DralaRia.Dialogue.Runtime
{
    /// <summary>
    /// The dialogues a world knows. Each graph is checked when it is added, so a broken
    /// one is caught when a world is read rather than halfway through a conversation.
    /// </summary>
    public sealed class DialogueCatalog
    {
        /// <summary>
        /// Ordinal comparison, so ids that differ only in case are separate dialogues, unlike the
        /// case-insensitive effect and source registries.
        /// </summary>
        private readonly Dictionary<string, DialogueDefinition> _dialogues =
            new Dictionary<string, DialogueDefinition>(StringComparer.Ordinal);

        public IEnumerable<DialogueDefinition> All => _dialogues.Values;

        public void Add(DialogueDefinition dialogue)
        {
            if (dialogue == null) throw new ArgumentNullException(nameof(dialogue));
            // Also catches a null id, on which the dictionary lookup below would throw instead.
            if (string.IsNullOrEmpty(dialogue.Id)) throw new FormatException("A dialogue has no id.");
            if (_dialogues.ContainsKey(dialogue.Id))
                throw new FormatException($"Duplicate dialogue id '{dialogue.Id}'.");

            // The graph is checked before storing, so a rejected dialogue leaves the catalog
            // unchanged.
            CheckGraph(dialogue);
            _dialogues[dialogue.Id] = dialogue;
        }

        /// <summary>
        /// What a later mod adds: the dialogue itself, or more of it. New entries are
        /// tried before the existing ones and new nodes are added; a node already there
        /// cannot be replaced.
        /// </summary>
        public void AddOrExtend(DialogueDefinition dialogue)
        {
            if (dialogue == null) throw new ArgumentNullException(nameof(dialogue));
            if (!Contains(dialogue.Id))
            {
                Add(dialogue);
                return;
            }

            var current = _dialogues[dialogue.Id];
            // SpeakerKey and Start always come from the stored dialogue; those of the incoming one
            // are ignored.
            var merged = new DialogueDefinition { Id = current.Id, SpeakerKey = current.SpeakerKey, Start = current.Start };
            // New entries go first because the session plays the first entry whose condition
            // holds: stored [A] and added [B] give [B, A], so B wins when both hold.
            merged.Entries.AddRange(dialogue.Entries);
            merged.Entries.AddRange(current.Entries);
            merged.Nodes.AddRange(current.Nodes);
            // A node id that is already present makes CheckGraph throw, so the whole extension is
            // rejected rather than replacing that node.
            merged.Nodes.AddRange(dialogue.Nodes);

            CheckGraph(merged);
            // The merged lists are new, but the node and entry objects are shared with the
            // previous and incoming definitions.
            _dialogues[dialogue.Id] = merged;
        }

        public bool Contains(string id) => id != null && _dialogues.ContainsKey(id);

        public DialogueDefinition Get(string id)
        {
            if (id != null && _dialogues.TryGetValue(id, out var dialogue)) return dialogue;
            throw new KeyNotFoundException($"Unknown dialogue '{id}'.");
        }

        /// <summary>Effects and conditions this catalog refers to which nothing registered.</summary>
        public List<string> FindUnknownTypes(DialogueEffects effects, ConditionEvaluator conditions)
        {
            // An empty list means every effect and condition type was found.
            var problems = new List<string>();
            foreach (var dialogue in _dialogues.Values)
            {
                foreach (var entry in dialogue.Entries)
                    CheckCondition(dialogue.Id, entry.When, conditions, problems);

                foreach (var node in dialogue.Nodes)
                {
                    CheckEffects(dialogue.Id, node.Effects, effects, problems);
                    foreach (var choice in node.Choices)
                    {
                        CheckEffects(dialogue.Id, choice.Effects, effects, problems);
                        CheckCondition(dialogue.Id, choice.When, conditions, problems);
                    }
                }
            }
            return problems;
        }

        private static void CheckGraph(DialogueDefinition dialogue)
        {
            var ids = new HashSet<string>(StringComparer.Ordinal);

            void Link(string target, string from)
            {
                // A null target is accepted because a null Next ends the conversation. Start and
                // entry nodes are checked for emptiness separately, because null would pass here.
                if (target != null && !ids.Contains(target))
                    throw new FormatException($"Dialogue '{dialogue.Id}': {from} leads to '{target}', which does not exist.");
            }

            // Every id is collected before any link is checked, so a node may lead to one listed
            // after it.
            foreach (var node in dialogue.Nodes)
            {
                if (string.IsNullOrEmpty(node.Id)) throw new FormatException($"Dialogue '{dialogue.Id}' has a node with no id.");
                if (!ids.Add(node.Id)) throw new FormatException($"Dialogue '{dialogue.Id}' has two nodes '{node.Id}'.");
                if (string.IsNullOrEmpty(node.LineKey)) throw new FormatException($"Node '{dialogue.Id}/{node.Id}' has no line.");
            }

            if (string.IsNullOrEmpty(dialogue.Start)) throw new FormatException($"Dialogue '{dialogue.Id}' has no start node.");
            Link(dialogue.Start, "start");

            foreach (var entry in dialogue.Entries)
            {
                if (string.IsNullOrEmpty(entry.Node)) throw new FormatException($"Dialogue '{dialogue.Id}' has an entry with no node.");
                Link(entry.Node, "an entry");
            }

            foreach (var node in dialogue.Nodes)
            {
                Link(node.Next, $"node '{node.Id}'");
                foreach (var choice in node.Choices)
                {
                    if (string.IsNullOrEmpty(choice.TextKey)) throw new FormatException($"Node '{dialogue.Id}/{node.Id}' has a choice with no text.");
                    Link(choice.Next, $"a choice of '{node.Id}'");
                }
            }
        }

        private static void CheckEffects(
            string dialogueId, List<DialogueEffect> list, DialogueEffects effects, List<string> problems)
        {
            // An effect with a null Type is not known, so it is reported as unknown with an empty
            // name.
            foreach (var effect in list)
                if (!effects.IsKnown(effect.Type))
                    problems.Add($"Dialogue '{dialogueId}': unknown effect '{effect.Type}'.");
        }

        private static void CheckCondition(
            string dialogueId, ConditionDefinition condition, ConditionEvaluator conditions, List<string> problems)
        {
            // A null condition means there is nothing to check. Children are walked recursively,
            // so nested conditions are reported too.
            if (condition == null) return;
            if (!conditions.IsKnown(condition.Type))
                problems.Add($"Dialogue '{dialogueId}': unknown condition '{condition.Type}'.");
            foreach (var child in condition.Children) CheckCondition(dialogueId, child, conditions, problems);
        }
    }
}
