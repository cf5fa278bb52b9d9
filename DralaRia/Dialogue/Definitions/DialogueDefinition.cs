using System.Collections.Generic;
using DralaRia.Missions.Definitions;

namespace DralaRia.Dialogue.Definitions
{
    /// <summary>
    /// One conversation: a graph of named nodes, each leading to a node or to a branch.
    /// Which of a dialogue's entry points is played depends on their conditions.
    /// </summary>
    public sealed class DialogueDefinition
    {
        public string Id { get; set; }

        /// <summary>Localisation key for the speaker; shown above the line and never in it.</summary>
        public string SpeakerKey { get; set; }

        /// <summary>Entry points, checked in order; the first whose condition holds is played.</summary>
        public List<DialogueEntry> Entries { get; set; } = new List<DialogueEntry>();

        /// <summary>The node played when no entry's condition holds.</summary>
        public string Start { get; set; }

        public List<DialogueNode> Nodes { get; set; } = new List<DialogueNode>();
    }

    public sealed class DialogueEntry
    {
        /// <summary>What must be true for this entry to be the one played.</summary>
        public ConditionDefinition When { get; set; }

        /// <summary>The node played when it is.</summary>
        public string Node { get; set; }
    }

    public sealed class DialogueNode
    {
        public string Id { get; set; }

        /// <summary>Who speaks here; when absent, the dialogue's SpeakerKey is used.</summary>
        public string SpeakerKey { get; set; }

        /// <summary>The localisation key of the line; the renderer translates it.</summary>
        public string LineKey { get; set; }

        /// <summary>
        /// The name of a registered line source that writes this node's line when it is
        /// shown; otherwise null.
        /// </summary>
        public string Source { get; set; }

        /// <summary>The node that follows when there are no choices; null ends the conversation.</summary>
        public string Next { get; set; }

        /// <summary>The choices, in order; only those whose condition holds are offered.</summary>
        public List<DialogueChoice> Choices { get; set; } = new List<DialogueChoice>();

        /// <summary>Effects applied when the node is shown.</summary>
        public List<DialogueEffect> Effects { get; set; } = new List<DialogueEffect>();
    }

    public sealed class DialogueChoice
    {
        /// <summary>The option's text, as a key: this is what the player was offered.</summary>
        public string TextKey { get; set; }

        /// <summary>
        /// Null ends the conversation when this choice is taken.
        /// </summary>
        public string Next { get; set; }
        /// <summary>
        /// Null leaves it to the condition evaluator whether the choice is offered.
        /// </summary>
        public ConditionDefinition When { get; set; }
        /// <summary>
        /// Applied when the choice is taken, before the next node is entered.
        /// </summary>
        public List<DialogueEffect> Effects { get; set; } = new List<DialogueEffect>();
    }

    /// <summary>Something a line or a choice does, applied by the effect type registered for it.</summary>
    public sealed class DialogueEffect
    {
        /// <summary>The registered effect type that applies this.</summary>
        public string Type { get; set; }

        /// <summary>
        /// What Target, Value and Signal mean is up to the effect type that applies them.
        /// </summary>
        public string Target { get; set; }
        public int Value { get; set; }

        public string Signal { get; set; }
    }
}
