namespace DralaRia.Progression.Cosmetics
{
    /// <summary>One thing a child can put on.</summary>
    public sealed class CosmeticDefinition
    {
        public string Id { get; set; }
        public string NameKey { get; set; }
        /// <summary>Which slot it is worn in.</summary>
        public string Slot { get; set; }
        public string Look { get; set; }
        /// <summary>True for the things every child owns from the start.</summary>
        public bool Starter { get; set; }
        /// <summary>
        /// Power is matched against the ids in GadgetPowers.
        /// </summary>
        public string Power { get; set; }
    }
}
