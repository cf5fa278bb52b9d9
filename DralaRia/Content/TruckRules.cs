namespace DralaRia.Content
{
    /// <summary>
    /// The truck task: the bay's grid and the most crates a task may ask for.
    /// </summary>
    public static class TruckRules
    {
        /// <summary>
        /// Across also serves as the fewest crates and the shortest easier tune in TaskEase.
        /// </summary>
        public const int Across = 3, Along = 2, MaxCrates = 12;
    }
}
