using System;
using System.Collections.Generic;
using DralaRia.Dialogue.Definitions;

namespace DralaRia.Dialogue.Runtime
{
    /// <summary>
    /// What a line or a choice can do to the world, by effect type.
    ///
    /// Anything may register a type; nothing may take one away.
    /// </summary>
    public sealed class DialogueEffects
    {
        /// <summary>
        /// Ignoring case, so "SetFlag" and "setflag" are one type.
        /// </summary>
        private readonly Dictionary<string, Action<DialogueEffect>> _types =
            new Dictionary<string, Action<DialogueEffect>>(StringComparer.OrdinalIgnoreCase);

        public void Register(string type, Action<DialogueEffect> apply)
        {
            if (string.IsNullOrEmpty(type)) throw new ArgumentException("Effect type is required.", nameof(type));
            // Registering a type again replaces its action; nothing removes one.
            _types[type] = apply ?? throw new ArgumentNullException(nameof(apply));
        }

        public bool IsKnown(string type) => type != null && _types.ContainsKey(type);

        public void Apply(DialogueEffect effect)
        {
            // A null effect is skipped, but an unregistered type throws, midway through a node's
            // or a choice's effects.
            if (effect == null) return;
            // A null type is looked up as the empty string, which Register refuses, so it always
            // throws.
            if (!_types.TryGetValue(effect.Type ?? string.Empty, out var apply))
                throw new InvalidOperationException($"Unknown dialogue effect '{effect.Type}'.");
            apply(effect);
        }
    }
}
