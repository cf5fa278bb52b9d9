using System;
using System.Collections.Generic;
using DralaRia.Dialogue.Definitions;

namespace DralaRia.Dialogue.Runtime
{
    /// <summary>
    /// Where a line comes from when the author would rather not write it down: a
    /// registered source, named by the node, writes the line when it is shown.
    /// </summary>
    public sealed class DialogueLineSources
    {
        /// <summary>
        /// Names are matched ignoring case, like effect types.
        /// </summary>
        private readonly Dictionary<string, Func<DialogueNode, string>> _sources =
            new Dictionary<string, Func<DialogueNode, string>>(StringComparer.OrdinalIgnoreCase);

        public void Register(string source, Func<DialogueNode, string> write)
        {
            if (string.IsNullOrEmpty(source)) throw new ArgumentException("Source name is required.", nameof(source));
            _sources[source] = write ?? throw new ArgumentNullException(nameof(write));
        }

        /// <summary>The line this node speaks, or null when it had no source.</summary>
        public string Write(DialogueNode node)
        {
            // An unregistered source gives null as well, the same as no source, so the key is
            // shown.
            if (node?.Source == null || !_sources.TryGetValue(node.Source, out var write)) return null;
            return write(node);
        }
    }
}
