using System;
using System.Collections.Generic;
using DralaRia.Dialogue.Definitions;
using DralaRia.Missions.Conditions;

namespace DralaRia.Dialogue.Runtime
{
    /// <summary>
    /// One conversation happening. It holds the position and the choices on offer;
    /// it draws nothing, so any renderer can run it.
    /// </summary>
    public sealed class DialogueSession
    {
        private readonly DialogueDefinition _dialogue;
        private readonly ConditionEvaluator _conditions;
        private readonly IConditionContext _context;
        private readonly DialogueEffects _effects;
        private readonly DialogueLineSources _sources;
        private readonly Dictionary<string, DialogueNode> _nodes = new Dictionary<string, DialogueNode>(StringComparer.Ordinal);
        private readonly List<DialogueChoice> _choices = new List<DialogueChoice>();

        public DialogueSession(
            DialogueDefinition dialogue, ConditionEvaluator conditions, IConditionContext context,
            DialogueEffects effects, DialogueLineSources sources = null)
        {
            _dialogue = dialogue ?? throw new ArgumentNullException(nameof(dialogue));
            _conditions = conditions ?? throw new ArgumentNullException(nameof(conditions));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _effects = effects ?? throw new ArgumentNullException(nameof(effects));
            _sources = sources;

            // Nodes are indexed once; a later entry with the same id would overwrite an earlier
            // one, though CheckGraph refuses that for dialogues added through the catalog.
            foreach (var node in dialogue.Nodes) _nodes[node.Id] = node;
        }

        public string DialogueId => _dialogue.Id;
        public DialogueNode Current { get; private set; }
        public bool IsFinished { get; private set; }

        /// <summary>Who speaks now: the node's own, or the dialogue's; null when no node is current.</summary>
        public string SpeakerKey => Current == null ? null : Current.SpeakerKey ?? _dialogue.SpeakerKey;

        /// <summary>The line to display (a key for the renderer to translate), or null.</summary>
        public string LineKey => Current?.LineKey;

        /// <summary>
        /// The line this node's source wrote, or null when the node has no source.
        /// Shown in place of the key.
        /// </summary>
        public string WrittenLine { get; private set; }

        /// <summary>The choices offered at the current node: only those whose condition holds.</summary>
        public IReadOnlyList<DialogueChoice> Choices => _choices;

        public bool HasChoices => _choices.Count > 0;
        /// <summary>
        /// Only Next is checked, so a last line is one whose Next is null even if the node it names
        /// would be missing.
        /// </summary>
        public bool IsLastLine => Current != null && !HasChoices && Current.Next == null;

        /// <summary>Pick the opening node and enter it.</summary>
        public void Begin()
        {
            // A session runs once; after End it cannot be begun again.
            if (Current != null || IsFinished) throw new InvalidOperationException("The conversation has already begun.");

            string start = _dialogue.Start;
            foreach (var entry in _dialogue.Entries)
            {
                // Entries are tried in order and the first whose condition holds wins; with none,
                // Start is used.
                if (_conditions.Evaluate(entry.When, _context)) { start = entry.Node; break; }
            }

            Enter(start);
        }

        /// <summary>
        /// Move on from a node with no choices. Returns false when the node needs a
        /// choice instead, or when no node is current.
        /// </summary>
        public bool Advance()
        {
            // A node with choices on offer needs Choose; a node whose choices all failed their
            // conditions can be advanced.
            if (Current == null || HasChoices) return false;
            Enter(Current.Next);
            return true;
        }

        /// <summary>
        /// Take the chosen branch. An index out of range returns false rather than
        /// crashing the conversation.
        /// </summary>
        public bool Choose(int index)
        {
            if (Current == null || index < 0 || index >= _choices.Count) return false;
            var choice = _choices[index];
            // The choice's effects run before the next node's own effects.
            foreach (var effect in choice.Effects) _effects.Apply(effect);
            Enter(choice.Next);
            return true;
        }

        public void End()
        {
            Current = null;
            WrittenLine = null;
            _choices.Clear();
            IsFinished = true;
        }

        private void Enter(string nodeId)
        {
            // Cleared first so nothing from the old node is left if entering ends the
            // conversation.
            _choices.Clear();
            WrittenLine = null;
            // A null or unknown id ends the conversation instead of throwing.
            if (nodeId == null || !_nodes.TryGetValue(nodeId, out var node)) { End(); return; }

            Current = node;
            // The line is written before effects run, so it sees the world as it was on arrival.
            WrittenLine = _sources?.Write(node);
            // Effects run again each time the node is entered, on every visit.
            foreach (var effect in node.Effects) _effects.Apply(effect);
            foreach (var choice in node.Choices)
                if (_conditions.Evaluate(choice.When, _context)) _choices.Add(choice);
        }
    }
}
