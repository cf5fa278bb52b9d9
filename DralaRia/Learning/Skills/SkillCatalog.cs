using System;
using System.Collections.Generic;

namespace DralaRia.Learning.Skills
{
    /// <summary>
    /// The game's skill tree. The root of the tree is the set of disciplines
    /// (olvasas, szamtan, ...); dots separate the levels, so id and containment
    /// are derived from the ids themselves rather than stored as a parent link.
    /// Names are i18n keys.
    /// </summary>
    public sealed class SkillCatalog
    {
        /// <summary>
        /// Holds every node of the tree, disciplines included; a null name key is stored as the
        /// id's own value.
        /// </summary>
        private readonly Dictionary<SkillId, string> _nameKeys = new Dictionary<SkillId, string>();
        private readonly List<SkillId> _disciplines = new List<SkillId>();

        public IReadOnlyList<SkillId> Disciplines => _disciplines;
        public IEnumerable<SkillId> AllSkills => _nameKeys.Keys;

        public void AddDiscipline(DisciplineDefinition discipline)
        {
            if (discipline == null) throw new ArgumentNullException(nameof(discipline));

            var id = new SkillId(discipline.Id);
            // A discipline id must be a single segment, since its children are built by appending
            // ".child" to it.
            if (!id.IsDiscipline)
                throw new ArgumentException($"Discipline id '{discipline.Id}' must not contain dots.");

            Add(id, discipline.NameKey);
            // The discipline is added to the map before its children, so a duplicate discipline id
            // throws before any child is added.
            _disciplines.Add(id);
            AddChildren(id, discipline.Skills);
        }

        public bool Contains(SkillId id) => _nameKeys.ContainsKey(id);

        public string GetNameKey(SkillId id) =>
            _nameKeys.TryGetValue(id, out var key) ? key : null;

        /// <summary>Direct children only; deeper levels are reached level by level.</summary>
        public IEnumerable<SkillId> GetChildren(SkillId parent)
        {
            // Scans every skill on each call, so the cost grows with the whole catalog rather than
            // with the child count.
            foreach (var id in _nameKeys.Keys)
            {
                if (id.HasParent && id.Parent == parent)
                    yield return id;
            }
        }

        private void AddChildren(SkillId parent, List<SkillDefinition> skills)
        {
            if (skills == null) return;
            foreach (var skill in skills)
            {
                // Child ids are full paths, so the same short id under two different parents does
                // not collide; a segment that breaks SkillId rules throws here.
                var id = new SkillId(parent.Value + "." + skill.Id);
                Add(id, skill.NameKey);
                AddChildren(id, skill.Skills);
            }
        }

        private void Add(SkillId id, string nameKey)
        {
            // A duplicate throws partway through AddDiscipline, leaving the entries already added
            // in place.
            if (_nameKeys.ContainsKey(id))
                throw new InvalidOperationException($"Duplicate skill id '{id}'.");
            _nameKeys.Add(id, nameKey ?? id.Value);
        }
    }
}
