using System.Collections.Generic;

namespace DralaRia.Missions.Definitions
{
    /// <summary>
    /// Something a mission's giver may require of the player before
    /// handing a mission over.
    ///
    /// <para>Conditions compose, so a requirement can be small without
    /// forcing a new class for every combination the story needs.</para>
    /// </summary>
    public sealed class ConditionDefinition
    {
        /// <summary>What kind of condition this is.</summary>
        public string Type { get; set; }

        /// <summary>
        /// What it is about: a route, one mode, a vehicle model.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// A count, where the condition is numeric.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// What a boy who comes back early is asked for.
        /// </summary>
        public string Objective { get; set; }

        /// <summary>Sub-conditions for conditions that combine others.</summary>
        public List<ConditionDefinition> Children { get; set; } =
            new List<ConditionDefinition>();
    }
}
