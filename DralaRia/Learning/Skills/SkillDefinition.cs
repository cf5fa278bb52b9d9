using System.Collections.Generic;

namespace DralaRia.Learning.Skills
{
    /// <summary>
    /// The top level of the skill tree: a discipline and the skills below it.
    /// </summary>
    public sealed class DisciplineDefinition
    {
        /// <summary>
        /// A single segment of lowercase letters, digits or underscores; dots are rejected by
        /// SkillCatalog.AddDiscipline.
        /// </summary>
        public string Id { get; set; }
        public string NameKey { get; set; }
        public List<SkillDefinition> Skills { get; set; } = new List<SkillDefinition>();
    }

    public sealed class SkillDefinition
    {
        /// <summary>
        /// One segment, joined to the parent's path with a dot; it must not be empty.
        /// </summary>
        public string Id { get; set; }
        public string NameKey { get; set; }
        public List<SkillDefinition> Skills { get; set; } = new List<SkillDefinition>();
    }
}
