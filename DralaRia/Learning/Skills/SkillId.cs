/*
 * Identifies a skill by its dotted path and derives the skill tree from the string alone: the
 * discipline, the parent and containment are read from the dots. The constructor runs IsValid, so
 * every constructed instance holds a well-formed path. Equality and hashing use ordinal string
 * comparison, so instances can serve as dictionary keys.
 */
using System;

namespace DralaRia.Learning.Skills
{
    /// <summary>
    /// A skill is named by its full dotted path: "muveltseg.olvasas.szoosszevonas".
    /// Depth is unlimited; segments are lowercase letters, digits and underscores.
    /// </summary>
    public readonly struct SkillId : IEquatable<SkillId>
    {
        public readonly string Value;

        public SkillId(string value)
        {
            // Rejects null, empty, uppercase and empty segments; "a..b", ".a", "a." and "Abc" all
            // throw.
            if (!IsValid(value))
                throw new ArgumentException($"Invalid skill id '{value}'.", nameof(value));
            Value = value;
        }

        /// <summary>Top segment.</summary>
        public string Discipline
        {
            get
            {
                var i = Value.IndexOf('.');
                // "a.b.c" yields "a"; an id without dots is its own discipline.
                return i < 0 ? Value : Value.Substring(0, i);
            }
        }

        public bool IsDiscipline => Value.IndexOf('.') < 0;

        public bool HasParent => !IsDiscipline;

        public SkillId Parent
        {
            get
            {
                // Cuts at the last dot, so "a.b.c" has parent "a.b"; a prefix of a valid path is
                // itself valid.
                var i = Value.LastIndexOf('.');
                if (i < 0) throw new InvalidOperationException($"'{Value}' is a discipline and has no parent.");
                return new SkillId(Value.Substring(0, i));
            }
        }

        /// <summary>True for the skill itself and anything below it.</summary>
        public bool IsWithin(SkillId other) =>
            Value == other.Value || Value.StartsWith(other.Value + ".", StringComparison.Ordinal);

        public static bool IsValid(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            var segmentLength = 0;
            foreach (var c in value)
            {
                if (c == '.')
                {
                    // An empty segment here means a leading or doubled dot.
                    if (segmentLength == 0) return false;
                    segmentLength = 0;
                    continue;
                }
                if (!((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '_'))
                    return false;
                segmentLength++;
            }
            // Rejects a trailing dot.
            return segmentLength > 0;
        }

        public bool Equals(SkillId other) =>
            string.Equals(Value, other.Value, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is SkillId other && Equals(other);

        /// <summary>
        /// Also covers default(SkillId), whose Value is null because no constructor ran.
        /// </summary>
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        public override string ToString() => Value;

        public static bool operator ==(SkillId a, SkillId b) => a.Equals(b);
        public static bool operator !=(SkillId a, SkillId b) => !a.Equals(b);
    }
}
