namespace DralaRia.Missions.Definitions
{
    public sealed class ObjectiveDefinition
    {
        public string Id { get; set; }

        /// <summary>
        /// TalkTo, Collect, EnterBuilding, ReachBus, or any other type
        /// string — never enum-ize this.
        /// </summary>
        public string Type { get; set; }

        /// <summary>Context key, e.g. "ValleyMuseum" or "BasketballCourt".</summary>
        public string Target { get; set; }

        /// <summary>How many progress increments complete this objective.</summary>
        public int RequiredCount { get; set; } = 1;

        /// <summary>
        /// Localization key of what the objective is called, where it
        /// stands in the world like a poster.
        /// </summary>
        public string DescriptionKey { get; set; }
    }
}
